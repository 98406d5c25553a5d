// Small working replacement for Jotunn's managers: PrefabManager, ItemManager, LocalizationManager, CommandManager
// and RenderManager. Registrations are kept here and put into the game's ObjectDB, each ZNetScene that wakes
// (through the Valheim stand-in's ZNetScene.StandInAwake), Localization and the console's commands.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Entities;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Jotunn.Managers
{
    /// <summary>
    /// The plugin's own prefabs and a lookup that falls through to the game's.
    /// </summary>
    public class PrefabManager
    {
        private static PrefabManager s_instance;

        // The plugin's prefabs by name: those added with AddPrefab and the items added with ItemManager.AddItem.
        private readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();
        private readonly List<CustomPrefab> _added = new List<CustomPrefab>();
        // Copies made by CreateClonedPrefab live under this prefab asset, so they are assets too: no Awake, no Update,
        // and not swept away when a new world is entered.
        private GameObject _container;

        private PrefabManager()
        {
            ZNetScene.StandInAwake += scene =>
            {
                foreach (CustomPrefab prefab in _added) { AddToScene(scene, prefab.Prefab); }
            };
        }

        public static PrefabManager Instance => s_instance ?? (s_instance = new PrefabManager());

        /// <summary>Raised once the game's own prefabs can be looked up (by the host, through StandInVanillaPrefabsAvailable).</summary>
        public static event Action OnVanillaPrefabsAvailable;

        /// <summary>
        /// Stand-in only: the host calls it once the game's content is made. Registers what was added before the
        /// ObjectDB existed, then raises OnVanillaPrefabsAvailable, each handler on its own.
        /// </summary>
        public void StandInVanillaPrefabsAvailable()
        {
            ItemManager.Instance.Register();
            foreach (Action handler in OnVanillaPrefabsAvailable?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try { handler(); }
                catch (Exception e) { Main.Log.LogError($"A handler of OnVanillaPrefabsAvailable failed: {e}"); }
            }
        }

        /// <summary>
        /// The plugin's own prefab of that name, else the current ZNetScene's, the ObjectDB's, or the game's content's.
        /// </summary>
        public GameObject GetPrefab(string name)
        {
            if (string.IsNullOrEmpty(name)) { return null; }
            if (_prefabs.TryGetValue(name, out GameObject own) && own) { return own; }
            GameObject found = null;
            if (ZNetScene.instance) { found = ZNetScene.instance.GetPrefab(name); }
            if (!found && ObjectDB.instance) { found = ObjectDB.instance.GetItemPrefab(name); }
            if (!found && StandInWorld.Prefabs != null) { found = StandInWorld.Prefabs.FirstOrDefault(prefab => prefab && prefab.name == name); }
            return found;
        }

        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            GameObject basePrefab = GetPrefab(baseName);
            if (!basePrefab)
            {
                Main.Log.LogWarning($"{name} cannot be cloned: the game has no prefab named {baseName}.");
                return null;
            }
            return CreateClonedPrefab(name, basePrefab);
        }

        /// <summary>
        /// A prefab-asset copy of the given object, named <paramref name="name"/>. It is not added anywhere.
        /// </summary>
        public GameObject CreateClonedPrefab(string name, GameObject baseObject)
        {
            if (!_container) { _container = StandIn.NewPrefab("Jotunn_PrefabContainer"); }
            GameObject copy = Object.Instantiate(baseObject, _container.transform);
            copy.name = name;
            return copy;
        }

        /// <summary>
        /// Adds the prefab to the current ZNetScene and to every one that wakes from now on.
        /// </summary>
        public void AddPrefab(CustomPrefab customPrefab)
        {
            if (customPrefab == null || !customPrefab.Prefab)
            {
                Main.Log.LogError("A prefab without a GameObject cannot be added.");
                return;
            }
            string name = customPrefab.Prefab.name;
            if (_prefabs.ContainsKey(name))
            {
                Main.Log.LogWarning($"A prefab named {name} was added already; the new one is ignored.");
                return;
            }
            _prefabs[name] = customPrefab.Prefab;
            _added.Add(customPrefab);
            if (ZNetScene.instance) { AddToScene(ZNetScene.instance, customPrefab.Prefab); }
        }

        internal bool Has(string name) => _prefabs.ContainsKey(name);

        internal void Remember(GameObject prefab) => _prefabs[prefab.name] = prefab;

        internal static void AddToScene(ZNetScene scene, GameObject prefab)
        {
            int hash = prefab.name.GetStableHashCode();
            if (scene.m_namedPrefabs.ContainsKey(hash)) { return; }
            scene.m_prefabs.Add(prefab);
            scene.m_namedPrefabs[hash] = prefab;
        }
    }

    /// <summary>
    /// The plugin's items (with their recipes) and status effects, put into the ObjectDB at once and into each
    /// ZNetScene that wakes.
    /// </summary>
    public class ItemManager
    {
        private static ItemManager s_instance;

        private readonly List<CustomItem> _items = new List<CustomItem>();
        private readonly List<CustomStatusEffect> _statusEffects = new List<CustomStatusEffect>();

        private ItemManager()
        {
            ZNetScene.StandInAwake += scene =>
            {
                Register();
                foreach (CustomItem item in _items) { PrefabManager.AddToScene(scene, item.ItemPrefab); }
            };
        }

        public static ItemManager Instance => s_instance ?? (s_instance = new ItemManager());

        public bool AddItem(CustomItem customItem)
        {
            if (customItem == null || !customItem.ItemPrefab)
            {
                Main.Log.LogError("An item without a prefab cannot be added.");
                return false;
            }
            string name = customItem.ItemPrefab.name;
            if (PrefabManager.Instance.Has(name))
            {
                Main.Log.LogWarning($"An item or prefab named {name} was added already; the new one is ignored.");
                return false;
            }
            _items.Add(customItem);
            PrefabManager.Instance.Remember(customItem.ItemPrefab);
            Register();
            if (ZNetScene.instance) { PrefabManager.AddToScene(ZNetScene.instance, customItem.ItemPrefab); }
            return true;
        }

        public bool AddStatusEffect(CustomStatusEffect customStatusEffect)
        {
            if (customStatusEffect == null || !customStatusEffect.StatusEffect)
            {
                Main.Log.LogError("A status effect that is missing cannot be added.");
                return false;
            }
            string name = customStatusEffect.StatusEffect.name;
            if (_statusEffects.Any(added => added.StatusEffect.name == name))
            {
                Main.Log.LogWarning($"A status effect named {name} was added already; the new one is ignored.");
                return false;
            }
            _statusEffects.Add(customStatusEffect);
            Register();
            return true;
        }

        /// <summary>
        /// Puts every item, recipe and status effect into the ObjectDB, if there is one, unless it is there already.
        /// </summary>
        internal void Register()
        {
            ObjectDB db = ObjectDB.instance;
            if (!db) { return; }
            foreach (CustomItem item in _items)
            {
                if (!db.m_items.Contains(item.ItemPrefab)) { db.m_items.Add(item.ItemPrefab); }
                if (item.Recipe && !db.m_recipes.Contains(item.Recipe)) { db.m_recipes.Add(item.Recipe); }
            }
            foreach (CustomStatusEffect effect in _statusEffects)
            {
                if (!db.m_StatusEffects.Contains(effect.StatusEffect)) { db.m_StatusEffects.Add(effect.StatusEffect); }
            }
        }
    }

    /// <summary>
    /// The plugins' translations. The English words are put into the game's Localization, and into it again when a
    /// new world brings a new one.
    /// </summary>
    public class LocalizationManager
    {
        internal const string DefaultLanguage = "English";

        private static LocalizationManager s_instance;

        private readonly CustomLocalization _localization = new CustomLocalization();
        // The Localization the words were last put into.
        private Localization _filled;

        private LocalizationManager()
        {
            ZNetScene.StandInAwake += scene =>
            {
                if (!ReferenceEquals(Localization.instance, _filled)) { Apply(_localization.Words(DefaultLanguage)); }
            };
        }

        public static LocalizationManager Instance => s_instance ?? (s_instance = new LocalizationManager());

        public CustomLocalization GetLocalization() => _localization;

        internal void Apply(IEnumerable<KeyValuePair<string, string>> words)
        {
            Localization localization = Localization.instance;
            if (localization == null) { return; }
            if (!ReferenceEquals(localization, _filled))
            {
                // A new Localization gets every word, not only the new ones.
                _filled = localization;
                words = _localization.Words(DefaultLanguage);
            }
            foreach (KeyValuePair<string, string> word in words)
            {
                localization.AddWord(word.Key, word.Value);
            }
        }
    }

    /// <summary>
    /// The plugins' console commands, registered with the game's console (Terminal.commands), again after a new
    /// world if the console lost them.
    /// </summary>
    public class CommandManager
    {
        private static CommandManager s_instance;

        private readonly List<ConsoleCommand> _commands = new List<ConsoleCommand>();

        private CommandManager()
        {
            ZNetScene.StandInAwake += scene =>
            {
                foreach (ConsoleCommand command in _commands.Where(command => !Terminal.commands.ContainsKey(command.Name.ToLowerInvariant())))
                {
                    Register(command);
                }
            };
        }

        public static CommandManager Instance => s_instance ?? (s_instance = new CommandManager());

        public void AddConsoleCommand(ConsoleCommand cmd)
        {
            if (_commands.Any(command => string.Equals(command.Name, cmd.Name, StringComparison.OrdinalIgnoreCase)))
            {
                Main.Log.LogWarning($"A console command named {cmd.Name} was added already; the new one is ignored.");
                return;
            }
            _commands.Add(cmd);
            Register(cmd);
        }

        private static void Register(ConsoleCommand command)
        {
            // The game's arguments start with the command itself; Run gets only the words after it.
            new Terminal.ConsoleCommand(command.Name, command.Help, args => command.Run(args.Args.Skip(1).ToArray()));
        }
    }

    /// <summary>
    /// Icons rendered from a model. Nothing is drawn in the stand-in: a render gives a blank sprite named after the
    /// target.
    /// </summary>
    public class RenderManager
    {
        private static RenderManager s_instance;

        public static RenderManager Instance => s_instance ?? (s_instance = new RenderManager());

        public Sprite Render(RenderRequest renderRequest)
        {
            if (renderRequest == null || !renderRequest.Target)
            {
                throw new ArgumentException("A render request needs a target.");
            }
            Sprite sprite = Sprite.Create(new Texture2D(RenderRequest.Size, RenderRequest.Size), new Rect(0f, 0f, RenderRequest.Size, RenderRequest.Size),
                new Vector2(0.5f, 0.5f));
            sprite.name = renderRequest.Target.name;
            return sprite;
        }

        /// <summary>
        /// What to render, turned by Rotation, seen from DistanceMultiplier times the distance that fits it in view.
        /// </summary>
        public class RenderRequest
        {
            internal const int Size = 128;

            public RenderRequest(GameObject target)
            {
                Target = target;
            }

            public GameObject Target { get; }
            public Quaternion Rotation { get; set; } = Quaternion.identity;
            public float DistanceMultiplier { get; set; } = 1f;
        }
    }
}
