/*
 * A BepInEx plugin that sets up the staffs. Awake binds the settings and registers the abilities.
 * It then patches the Harmony hooks and loads the embedded asset bundle. If the bundle loads, it
 * adds the translations and waits for the game's own prefabs before building the items, then adds
 * the console command and, if asked, the diagnostics component. Update and FixedUpdate drive the
 * per-frame and per-physics-step work of the effects. The settings are kept in static fields so
 * that code outside this class can read them without an instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Staffs
{
    /// <summary>
    /// Staffs: a set of staffs, each an effect the game does not have: raising the dead, walls of stone,
    /// storms of rain and lightning, shields, night that never ends, a god's golden hand and a god's
    /// black one.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class StaffsPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony instance id in AddHooks.
        /// </summary>
        public const string PluginGuid = "com.lanbevio.valheim.staffs";
        public const string PluginName = "Ska's Staffs";
        public const string PluginVersion = "1.1.16";

        private const string BundleName = "staffs";

        /// <summary>
        /// Set at the start of Awake and null before that.
        /// </summary>
        internal static ManualLogSource Log;

        // --- Settings ---------------------------------------------------------------------------------------------

        internal static ConfigEntry<float> GlowStrength;
        internal static ConfigEntry<float> LightIntensity;
        internal static ConfigEntry<float> LightRange;
        internal static ConfigEntry<string> ImportedShader;
        internal static ConfigEntry<float> CrackleRate;
        internal static ConfigEntry<bool> HeadEffects;
        private ConfigEntry<bool> _useGameShader;
        private ConfigEntry<bool> _diagnostics;

        /// <summary>
        /// Kept so that AddItems, which runs later, can build the prefabs from it.
        /// </summary>
        private AssetBundle _bundle;

        private void Awake()
        {
            // Set first so that every later step can log.
            Log = Logger;
            GlowStrength = Config.Bind("Look", "GlowStrength", 1.5f,
                "How brightly the lit parts of a staff glow (crystals, flame, runes): 1 is the colour as painted, higher glows more and " +
                "blooms, 0 switches the glow off. Takes effect on the next launch.");
            LightIntensity = Config.Bind("Look", "LightIntensity", 0.9f,
                "How bright the small coloured light in a staff's head is. The vanilla staffs use 1.5. 0 gives the staffs no light at all. " +
                "Takes effect on the next launch.");
            LightRange = Config.Bind("Look", "LightRange", 3f,
                "How far that light reaches, in metres. The vanilla staffs use 3. Takes effect on the next launch.");
            ImportedShader = Config.Bind("Look", "ImportedShader", "Weapon",
                "How a staff modelled elsewhere (with normal and metal maps, such as the Staff of Demons) is drawn. Weapon: with the game's own " +
                "weapon shader, lit like every other weapon. Standard: with the game's copy of the Standard shader, as the code-made staffs " +
                "are. Takes effect on the next launch.");
            CrackleRate = Config.Bind("Look", "CrackleRate", 16f,
                "How many arcs of lightning a second run over the Staff of Storms' and the Staff of Negative Energy's shaft and head, on " +
                "average. 0 for none. Takes effect on the next launch.");
            HeadEffects = Config.Bind("Look", "HeadEffects", true,
                "Effects on the heads of some staffs: flames on the Staffs of Demons and Undead, a mist on the Staffs of Stone and Golem, a " +
                "glow on the Staff of Sun, rising motes on the Staff of Illness. Takes effect on the next launch.");
            _useGameShader = Config.Bind("Debug", "UseGameShader", true,
                "Render the models with the game's own copy of their shader. Turn off to use the shader compiled into the mod's asset " +
                "bundle instead. Only for comparing the two while testing. Takes effect on the next launch.");
            _diagnostics = Config.Bind("Debug", "Diagnostics", false,
                "Write test lines to the log: what is in the character's right hand each time it changes, which way it points and how big " +
                "it is. Takes effect on the next launch.");
            Settings.Bind(Config);

            // Unlike the two calls below, this call has no try, so an exception here ends Awake
            // before the hooks and the bundle.
            Abilities.Register();
            // A failure here is logged and Awake goes on, so the other staffs still load without
            // these effects.
            try { TimeFreeze.Register(); Minds.Register(); }
            catch (Exception e)
            {
                Log.LogError("The effects of the Staffs of Time, Peace and Confusion could not be set up: " + e);
            }
            // The hooks are patched before the bundle is loaded, so they are in place even when no
            // staffs can be added.
            AddHooks();

            _bundle = AssetUtils.LoadAssetBundleFromResources(BundleName);
            if (!_bundle)
            {
                Log.LogError("The asset bundle could not be loaded, so no staffs were added. If the log just above " +
                             "mentions the Unity version, the bundle was built with an editor the game cannot read.");
                // Returning here skips the translations, the items, the console command and the
                // diagnostics.
                return;
            }
            Log.LogInfo("Asset bundle loaded: " + _bundle.GetAllAssetNames().Length + " assets.");

            AddTranslations();
            // The items can only be built once the game's own prefabs exist, because
            // FindGameShader reads those prefabs.
            PrefabManager.OnVanillaPrefabsAvailable += AddItems;
            CommandManager.Instance.AddConsoleCommand(new StaffsCommand());

            if (_diagnostics.Value)
            {
                // Added to the plugin's own GameObject, so it updates for as long as the plugin
                // does.
                gameObject.AddComponent<StaffDiagnostics>();
            }
        }

        /// <summary>
        /// Patches each hook class on its own, so that a failure in one does not take the others down.
        /// </summary>
        private void AddHooks()
        {
            Harmony harmony = new Harmony(PluginGuid);
            int patched = 0, failed = 0;
            // Only the nested types of Abilities and TimeBubble are searched, and only those with
            // HarmonyPatch directly on the class are patched, because inherit is false.
            foreach (System.Type type in typeof(Abilities).GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic)
                .Concat(typeof(TimeBubble).GetNestedTypes(BindingFlags.Public | BindingFlags.NonPublic)))
            {
                if (type.GetCustomAttributes(typeof(HarmonyPatch), false).Length == 0) { continue; }
                // If a class throws, it is counted as failed and the loop goes on to the next
                // class.
                try { harmony.CreateClassProcessor(type).Patch(); patched++; }
                catch (Exception e)
                {
                    failed++;
                    Log.LogError($"The hook {type.Name} could not be added, so part of an ability will not work: {e.Message}");
                }
            }
            Log.LogInfo($"Ability hooks: {patched} added, {failed} failed.");
        }

        private void Update()
        {
            // These run every frame in this fixed order, whether or not any staff is in use.
            Storm.Tick();
            Night.Tick();
            Summons.Tick();
            TimeBubble.Update();
        }

        private void FixedUpdate()
        {
            // Runs once per physics step, apart from the per-frame TimeBubble.Update.
            TimeBubble.FixedUpdate();
        }

        /// <summary>
        /// The names on a staff's tooltip and in the inventory, taken from <see cref="StaffDefs"/>.
        /// </summary>
        private static void AddTranslations()
        {
            Dictionary<string, string> translations = new Dictionary<string, string>();
            foreach (StaffDef def in StaffDefs.All)
            {
                // The indexer is used, so two definitions sharing a token do not throw; the later
                // one wins.
                translations[def.NameToken] = def.Name;
                translations[def.DescriptionToken] = def.Description;
            }
            // Only English text is added.
            LocalizationManager.Instance.GetLocalization().AddTranslation("English", translations);
        }

        private void AddItems()
        {
            // It removes itself from the event, so the items are built only once even if the event
            // fires again.
            PrefabManager.OnVanillaPrefabsAvailable -= AddItems;
            // Left null when the setting is off or neither helmet uses the shader, and passed on
            // to StaffFactory.Add as null.
            Shader gameShader = _useGameShader.Value ? FindGameShader("Standard") : null;
            if (_useGameShader.Value && !gameShader)
            {
                Log.LogWarning("The game's copy of the Standard shader was not found; the staffs use the bundle's own.");
            }
            // The wall is made before the staffs, in its own try, so a failure here does not stop
            // the staffs from being added.
            try { StoneWall.MakePrefab(); }
            catch (Exception e) { Log.LogError($"The Staff of Stone's wall could not be made: {e}"); }
            int made = 0;
            foreach (StaffDef def in StaffDefs.All)
            {
                // Each staff has its own try, so one bad definition costs only that staff. With
                // ten definitions and one failure, the log reads "9 of 10".
                try { StaffFactory.Add(_bundle, def, gameShader); made++; }
                catch (Exception e) { Log.LogError($"{def.Id} was not added: {e}"); }
            }
            Log.LogInfo($"{made} of {StaffDefs.All.Count} staffs added.");
        }

        /// <summary>
        /// A shader the game itself uses, taken from the materials of two of its helmets.
        /// </summary>
        private static Shader FindGameShader(string name)
        {
            // The two helmets are searched in order and the first matching shader wins. A prefab
            // that is missing is skipped.
            foreach (string prefab in new[] { "HelmetRootCrown", "HelmetCrownofValheim" })
            {
                GameObject helmet = PrefabManager.Instance.GetPrefab(prefab);
                if (!helmet) { continue; }
                // Inactive children are included, so renderers on disabled parts are searched too.
                foreach (Renderer renderer in helmet.GetComponentsInChildren<Renderer>(true))
                {
                    foreach (Material material in renderer.sharedMaterials)
                    {
                        // The name must match exactly. Null materials and null shaders are passed
                        // over.
                        if (material && material.shader && material.shader.name == name) { return material.shader; }
                    }
                }
            }
            // Null when neither helmet exists or neither uses a shader of that name.
            return null;
        }
    }
}
