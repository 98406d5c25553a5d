/*
 * Launches the plugin in a fresh temporary game root through World.Launch and checks the startup
 * log and the settings file written there. The first test counts the ability hooks, the asset
 * bundle, the staffs and the settings lines, then opens a World to check that the status effects
 * and the skastaffs console command are registered. The second test edits the file between two
 * launches, so that the next launch must read the edits and clamp any value out of range.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>Jobs 1 and 2: the plugin loads in the host, and its settings file is written, read and clamped.</summary>
    public class LoadTests
    {
        /// <summary>
        /// Settings file under a launch root, BepInEx/config/&lt;PluginGuid&gt;.cfg; PlayerTests
        /// also uses it to switch Diagnostics on between launches.
        /// </summary>
        internal static string Config(string root) => Path.Combine(root, "BepInEx", "config", Staffs.StaffsPlugin.PluginGuid + ".cfg");

        [Fact]
        public void LoadAddsHooksStaffsEffectsCommandAndSettings()
        {
            string root = Directory.CreateTempSubdirectory("staffs-load-").FullName;
            string output = World.Launch(root);
            Assert.Contains("Ability hooks: 16 added, 0 failed.", output);
            Assert.Contains("Asset bundle loaded: 25 assets.", output);
            Assert.Contains("the wall is a copy of 'Rock_3'", output);
            Assert.Equal(25, Regex.Matches(output, @"Added SkaStaff\w+ \(.*light #[0-9A-F]{6} at .*icon rendered, recipe YggdrasilWood \d+").Count);
            Assert.Contains("25 of 25 staffs added.", output);
            string file = File.ReadAllText(Config(root));
            // Multiline makes ^ match after every newline, so each "Name = " settings line counts
            // once and section headers are not counted.
            Assert.Equal(180, Regex.Matches(file, @"^\w+ = ", RegexOptions.Multiline).Count);
            Assert.Contains("[Staff of Hordes]", file);

            using var world = new World();
            Assert.All(new[] { "PridaNia_TimeFreeze", "PridaNia_HailFreeze", "SkaStaffs_Peace", "SkaStaffs_Confusion" },
                name => Assert.Contains(ObjectDB.instance.m_StatusEffects, effect => effect.name == name));
            Assert.True(Terminal.commands.ContainsKey("skastaffs"));
        }

        [Fact]
        public void EditedSettingsAreUsedOnTheNextLaunchAndClamped()
        {
            string root = Directory.CreateTempSubdirectory("staffs-settings-").FullName;
            World.Launch(root);
            string file = File.ReadAllText(Config(root));
            file = Regex.Replace(file, @"^LightIntensity = .*$", "LightIntensity = 0", RegexOptions.Multiline);
            // Sets Count under the Staff of Hordes section to 99, so that the next launch has a
            // value above its limit to clamp.
            file = Regex.Replace(file, @"(\[Staff of Hordes\][^\[]*?)^Count = .*$", "${1}Count = 99", RegexOptions.Multiline | RegexOptions.Singleline);
            File.WriteAllText(Config(root), file);

            string output = World.Launch(root);
            // A LightIntensity of 0 shows as "light none" on every one of the 25 "Added" lines.
            Assert.Equal(25, output.Split('\n').Count(line => line.Contains("Added SkaStaff") && line.Contains("light none")));
            // After the second launch the file itself holds 30, so the clamped value is written
            // back to the file and not only used.
            Assert.Matches(@"\[Staff of Hordes\][^\[]*Count = 30", File.ReadAllText(Config(root)));
        }
    }
}
