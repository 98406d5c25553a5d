/*
 * Drives a World through console lines given to Run and checks the skastaffs command, giving
 * staffs, the diagnostics log, a held staff's model, light and crackle arcs, and what casting
 * costs. Helpers read the inventory as display names, build a world with one staff given and
 * equipped, gather the hand's "crackle" line renderers, and test for the status effect that marks
 * a staff as recharging. Each test opens its own World and disposes of it through using. The
 * diagnostics test is the exception: it launches twice in one temporary root, so the edited
 * setting is read at launch.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Jobs 3 to 7: the console command, giving staffs, the diagnostics log, a staff in hand, and casting.</summary>
    public class PlayerTests
    {
        /// <summary>
        /// Names are localized, so tests compare against the display names that the command prints
        /// and not against tokens.
        /// </summary>
        private static string[] Inventory(World world) =>
            world.Player.GetInventory().GetAllItems().Select(i => Localization.instance.Localize(i.m_shared.m_name)).ToArray();

        /// <summary>
        /// "devcommands" has to run first, because without it "skastaffs give" is refused as a
        /// cheat.
        /// </summary>
        private static World Holding(string staff)
        {
            var world = new World();
            world.Run("devcommands", "skastaffs give " + staff, "equip " + staff);
            return world;
        }

        /// <summary>
        /// The true argument also returns inactive children, so hidden arcs still count; only
        /// objects named "crackle" are taken as arcs.
        /// </summary>
        private static LineRenderer[] Arcs(World world) => world.Player.GetComponent<VisEquipment>().m_rightHand
            .GetComponentsInChildren<LineRenderer>(true).Where(line => line.name == "crackle").ToArray();

        /// <summary>
        /// A staff counts as recharging while the player carries a status effect whose m_name
        /// equals the staff's display name.
        /// </summary>
        private static bool Recharging(World world, string staff) =>
            world.Player.GetSEMan().GetStatusEffects().Any(effect => effect.m_name == staff);

        [Fact]
        public void SkastaffsListsTheStaffs()
        {
            using var world = new World();
            string output = world.Run("skastaffs");
            // Captures the comma-separated list between "PluginName: " and the ". 'skastaffs give"
            // hint, then splits it on ", ".
            string[] names = Regex.Match(output, $@"\[console\] {Regex.Escape(Staffs.StaffsPlugin.PluginName)}: (.*?)\. 'skastaffs give").Groups[1].Value.Split(", ");
            Assert.Equal(25, names.Distinct().Count());
            Assert.Contains("Staff of Stone", names);
            Assert.Contains("Soul Lantern Staff", names);
        }

        [Fact]
        public void GiveAllNeedsDevcommandsThenFillsTheInventory()
        {
            using var world = new World();
            // Before devcommands the give is refused and the inventory stays empty.
            Assert.Contains("'skastaffs give' is a cheat: type 'devcommands' first.", world.Run("skastaffs give all"));
            Assert.Empty(Inventory(world));

            string output = world.Run("devcommands", "skastaffs give all");
            Assert.Contains("[console] Added: Staff of Drakes, ", output);
            Assert.Equal(25, Inventory(world).Distinct().Count());
        }

        [Fact]
        public void GiveMatchesNameIdOrSheetInAnyFormAndReportsNoMatchNoRoomAndNoPlayer()
        {
            using var world = new World();
            world.Run("devcommands");
            // Matching ignores case and punctuation, and also accepts an item id
            // (skastafftidebranch) or a sheet name (Temple Spire).
            Assert.Contains("[console] Added: Staff of Stone.", world.Run("skastaffs give staff-of STONE!"));
            Assert.Contains("[console] Added: Staff of Storms.", world.Run("skastaffs give skastafftidebranch"));
            Assert.Contains("[console] Added: Staff of Clarity.", world.Run("skastaffs give Temple Spire"));
            Assert.Equal(new[] { "Staff of Stone", "Staff of Storms", "Staff of Clarity" }, Inventory(world));

            // The two unknown names each get the no-match reply, while a bare "give" prints the
            // staff list instead.
            string output = world.Run("skastaffs give nothing", "skastaffs give ?!", "skastaffs give");
            Assert.Equal(2, Regex.Matches(output, "No staff of that name. Type 'skastaffs' for the list.").Count);
            Assert.Contains($"[console] {Staffs.StaffsPlugin.PluginName}: Staff of Drakes,", output);
            Assert.Equal(3, Inventory(world).Length);

            // 3 + 25 + 4 fill the 32 slots: the last staffs of the second 'all' find no room, one at a time.
            output = world.Run("skastaffs give all", "skastaffs give all");
            Assert.Equal(32, Inventory(world).Length);
            Assert.Contains("[console] Added: Staff of Drakes, Staff of Demons, Staff of Negative Energy, Staff of Storms.", output);
            Assert.Contains("[console] No room in the inventory for: Staff of Stone, ", output);
            // A summary line sums up the second "all": 4 given and 21 with no room.
            Assert.Contains("Console: gave 4 staff(s); no room for 21.", output);
            Assert.Contains("[console] No room in the inventory for: Staff of Light.", world.Run("skastaffs give Staff of Light"));

            // Once the player object is destroyed, give reports that there is no character.
            Object.DestroyImmediate(world.Player.gameObject);
            Assert.Contains("[console] Enter a world with a character first.", world.Run("skastaffs give all"));
        }

        [Fact]
        public void DiagnosticsLogsTheRightHandOnEachChangeWhenSetAtLaunch()
        {
            string root = Directory.CreateTempSubdirectory("staffs-diagnostics-").FullName;
            string[] lines = { "devcommands", "skastaffs give all", "equip Staff of Light", "wait 1.5", "equip Staff of Demons", "wait 1.5" };
            // Diagnostics is false in the settings written at first launch, so this run logs no
            // "[test]" line.
            Assert.DoesNotContain("[test]", World.Launch(root, lines));

            string config = LoadTests.Config(root);
            File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), @"^Diagnostics = false", "Diagnostics = true", RegexOptions.Multiline));
            string output = World.Launch(root, lines);
            // There is exactly one right-hand line per equip, so two in all, each logged within
            // its 1.5 s wait.
            Assert.Equal(2, Regex.Matches(output, @"\[test\] Right hand: ").Count);
            Assert.Matches(@"\[test\] Right hand: SkaStaffBirchlight on joint 'RightHand' as 'attach\(Clone\)', 1 renderer\(s\) \(visual:Standard\);.*light on, range 3\.0\.", output);
            Assert.Matches(@"\[test\] Right hand: SkaStaffEmberglass .*motes_fire:", output);
        }

        [Fact]
        public void AStaffInHandHasItsModelLightAndComingAndGoingCrackle()
        {
            using var world = Holding("Staff of Storms");
            Transform held = world.Player.GetComponent<VisEquipment>().m_rightHand.GetChild(0);
            Assert.NotNull(held.GetComponentInChildren<MeshRenderer>());
            Light light = held.GetComponentInChildren<Light>();
            // Staff of Storms's light is compared to 3 decimal places: intensity 0.9 and range 3.
            Assert.Equal(0.9f, light.intensity, 3);
            Assert.Equal(3f, light.range, 3);

            // An arc lives a few frames: within 40 frames some arc has shown and gone again.
            var shown = new HashSet<int>();
            bool gone = false;
            for (int frame = 0; frame < 40; frame++)
            {
                world.Run("wait 0.02");
                LineRenderer[] arcs = Arcs(world);
                for (int i = 0; i < arcs.Length; i++)
                {
                    if (arcs[i].enabled) { shown.Add(i); }
                    else { gone |= shown.Contains(i); }
                }
            }
            // After 40 waits of 0.02 s (0.8 s) the hand still holds all 8 arcs; gone became true
            // once an arc index seen enabled was later seen disabled.
            Assert.Equal(8, Arcs(world).Length);
            Assert.True(gone);
            Assert.Matches(@"right hand: attach\(Clone\) \(visual\), light 0\.9 range 3, crackle arcs \d of 8 showing", world.Run("show"));
        }

        [Fact]
        public void OnlyAFireHeadFlickersTheLightAndOnlyLightningStaffsCrackle()
        {
            using var world = Holding("Staff of Demons");
            Light light = world.Player.GetComponent<VisEquipment>().m_rightHand.GetComponentInChildren<Light>();
            var seen = new HashSet<float>();
            // Five samples 0.1 s apart; more than one distinct value shows that the light
            // flickers, and every sample stays within 0.67 to 0.95.
            for (int frame = 0; frame < 5; frame++) { world.Run("wait 0.1"); seen.Add(light.intensity); }
            Assert.True(seen.Count > 1);
            Assert.All(seen, intensity => Assert.InRange(intensity, 0.67f, 0.95f));
            Assert.Empty(Arcs(world));
            Assert.Contains("head effect motes_fire playing", world.Run("show"));

            world.Run("skastaffs give Staff of Sun", "equip Staff of Sun", "wait 0.5");
            light = world.Player.GetComponent<VisEquipment>().m_rightHand.GetComponentInChildren<Light>();
            // Staff of Sun's light holds a steady 0.9 after half a second, and that staff has no
            // arcs.
            Assert.Equal(0.9f, light.intensity, 3);
            Assert.Empty(Arcs(world));
        }

        [Fact]
        public void AnAttackCastsPaysEitrWearsTheStaffAndRaisesItsSkill()
        {
            using var world = Holding("Staff of Light");
            string output = world.Run("attack", "wait 1");
            Assert.Contains("Staff of Light: a beacon 15 m above the caster", output);
            // One cast leaves 180 eitr and takes one point of durability from 200 to 199; only
            // ElementalMagic rises, and BloodMagic stays at 0.
            Assert.Equal(180f, world.Player.GetEitr(), 3);
            Assert.Equal(199f, world.Player.GetCurrentWeapon().m_durability, 3);
            Assert.True(world.Player.GetSkillLevel(Skills.SkillType.ElementalMagic) > 0f);
            Assert.Equal(0f, world.Player.GetSkillLevel(Skills.SkillType.BloodMagic));
        }

        [Fact]
        public void ARechargingStaffRefusesACastAtNoCostUntilItsEffectEnds()
        {
            using var world = Holding("Staff of Clarity");
            // The cooldown is set to 2 s, so the test can wait it out below.
            world.Set("Staff of Clarity", "Cooldown", 2f);
            world.Run("attack", "wait 1");
            Assert.True(Recharging(world, "Staff of Clarity"));
            Assert.Equal(150f, world.Player.GetEitr(), 3);
            Assert.Equal(199f, world.Player.GetCurrentWeapon().m_durability, 3);

            string output = world.Run("attack");
            // The refused cast reports the time left, does not start, and costs nothing: eitr
            // stays at 150.
            Assert.Contains("[message] Staff of Clarity is recharging: 2 s", output);
            Assert.Contains("[host] the attack did not start", output);
            Assert.Equal(150f, world.Player.GetEitr(), 3);

            world.Run("wait 2");
            Assert.False(Recharging(world, "Staff of Clarity"));
            Assert.DoesNotContain("did not start", world.Run("attack", "wait 1"));
            Assert.True(Recharging(world, "Staff of Clarity"));
            // The second real cast wears the staff again, from 199 to 198.
            Assert.Equal(198f, world.Player.GetCurrentWeapon().m_durability, 3);
        }

        [Fact]
        public void TooLittleEitrStartsNoAttackAndACastThatDoesNothingCostsNoRecharge()
        {
            using var world = Holding("Staff of Light");
            // Leaves too little eitr for Staff of Light, so its attack never starts: there is no
            // beacon and no wear.
            world.Player.UseEitr(190f);
            string output = world.Run("attack", "wait 1");
            Assert.Contains("[message] Not enough eitr", output);
            Assert.Contains("[host] the attack did not start", output);
            Assert.DoesNotContain("a beacon", output);
            Assert.Equal(200f, world.Player.GetCurrentWeapon().m_durability, 3);

            // Indoors the Staff of Clarity has no sky to clear: its eitr is spent, but it starts no recharge, wear or skill.
            world.Player.AddEitr(200f);
            world.Run("skastaffs give Staff of Clarity", "equip Staff of Clarity", "goto 0 0 3500");
            Assert.Contains("[message] There is no sky to clear from here", world.Run("attack", "wait 1"));
            Assert.False(Recharging(world, "Staff of Clarity"));
            Assert.Equal(200f, world.Player.GetCurrentWeapon().m_durability, 3);
            Assert.Equal(0f, world.Player.GetSkillLevel(Skills.SkillType.ElementalMagic));

            // A cooldown set to 0 turns the recharge off.
            world.Set("Staff of Clarity", "Cooldown", 0f);
            // Back at 0 0 the cast works and wears the staff to 199, and with Cooldown 0 no
            // recharging effect appears.
            world.Run("goto 0 0", "attack", "wait 1");
            Assert.Equal(199f, world.Player.GetCurrentWeapon().m_durability, 3);
            Assert.False(Recharging(world, "Staff of Clarity"));
        }
    }
}
