// Small working replacement for Jotunn's entities: CustomItem (a named prefab-asset copy of a game item with its
// recipe), CustomPrefab, CustomStatusEffect, CustomLocalization and ConsoleCommand.
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Managers;
using UnityEngine;

namespace Jotunn.Entities
{
    /// <summary>
    /// An item made from a copy of a game item: renamed, given the config's name and description tokens, and a recipe
    /// for the config's crafting station and requirements. Added to the game by ItemManager.AddItem.
    /// </summary>
    public class CustomItem
    {
        // Stations and requirement items the game lacks, made once as blank prefab assets of that name.
        private static readonly Dictionary<string, GameObject> s_standIns = new Dictionary<string, GameObject>();

        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            GameObject basePrefab = PrefabManager.Instance.GetPrefab(basePrefabName);
            if (!basePrefab)
            {
                Main.Log.LogError($"The item {name} cannot be made: the game has no prefab named {basePrefabName}.");
                return;
            }
            ItemPrefab = PrefabManager.Instance.CreateClonedPrefab(name, basePrefab);
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            if (!ItemDrop)
            {
                Main.Log.LogError($"The item {name} cannot be made: {basePrefabName} is not an item.");
                ItemPrefab = null;
                return;
            }
            ItemDrop.ItemData.SharedData shared = ItemDrop.m_itemData.m_shared;
            if (itemConfig.Name != null) { shared.m_name = itemConfig.Name; }
            if (itemConfig.Description != null) { shared.m_description = itemConfig.Description; }
            Recipe = MakeRecipe(name, itemConfig);
        }

        public GameObject ItemPrefab { get; }

        public ItemDrop ItemDrop { get; }

        internal Recipe Recipe { get; }

        private Recipe MakeRecipe(string name, ItemConfig config)
        {
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + name;
            recipe.m_item = ItemDrop;
            recipe.m_amount = 1;
            recipe.m_enabled = true;
            if (!string.IsNullOrEmpty(config.CraftingStation))
            {
                GameObject station = PrefabManager.Instance.GetPrefab(config.CraftingStation);
                recipe.m_craftingStation = station && station.GetComponent<CraftingStation>()
                    ? station.GetComponent<CraftingStation>()
                    : StandInPrefab<CraftingStation>(config.CraftingStation);
            }
            recipe.m_resources = config.Requirements.Select(requirement => new Piece.Requirement
            {
                m_resItem = PrefabManager.Instance.GetPrefab(requirement.item) is GameObject item && item.GetComponent<ItemDrop>()
                    ? item.GetComponent<ItemDrop>()
                    : StandInPrefab<ItemDrop>(requirement.item),
                m_amount = requirement.amount,
                m_amountPerLevel = requirement.amountPerLevel,
            }).ToArray();
            return recipe;
        }

        /// <summary>
        /// A blank prefab asset of that name holding the component, for a station or material the game does not have,
        /// so that the recipe still names it.
        /// </summary>
        private static T StandInPrefab<T>(string name) where T : Component
        {
            if (!s_standIns.TryGetValue(name, out GameObject prefab) || !prefab)
            {
                prefab = StandIn.NewPrefab(name);
                s_standIns[name] = prefab;
            }
            return prefab.GetComponent<T>() ?? prefab.AddComponent<T>();
        }
    }

    /// <summary>
    /// A prefab of the plugin's own, added to every ZNetScene by PrefabManager.AddPrefab.
    /// </summary>
    public class CustomPrefab
    {
        public CustomPrefab(GameObject prefab, bool fixReference)
        {
            Prefab = prefab;
        }

        public GameObject Prefab { get; }
    }

    /// <summary>
    /// A status effect of the plugin's own, added to the ObjectDB by ItemManager.AddStatusEffect.
    /// </summary>
    public class CustomStatusEffect
    {
        public CustomStatusEffect(StatusEffect statusEffect, bool fixReference)
        {
            StatusEffect = statusEffect;
        }

        public StatusEffect StatusEffect { get; }
    }

    /// <summary>
    /// A plugin's translations, by language, then by token (without the $).
    /// </summary>
    public class CustomLocalization
    {
        private readonly Dictionary<string, Dictionary<string, string>> _languages = new Dictionary<string, Dictionary<string, string>>();

        public void AddTranslation(string language, Dictionary<string, string> translations)
        {
            if (!_languages.TryGetValue(language, out Dictionary<string, string> words))
            {
                words = new Dictionary<string, string>();
                _languages[language] = words;
            }
            foreach (KeyValuePair<string, string> word in translations)
            {
                words[word.Key] = word.Value;
            }
            if (language == LocalizationManager.DefaultLanguage)
            {
                LocalizationManager.Instance.Apply(translations);
            }
        }

        internal IReadOnlyDictionary<string, string> Words(string language)
        {
            return _languages.TryGetValue(language, out Dictionary<string, string> words) ? words : new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// A game-console command: its name, its help line, and what it does with the words typed after it.
    /// </summary>
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }

        public abstract string Help { get; }

        public abstract void Run(string[] args);

        /// <summary>Words offered after the command name.</summary>
        public virtual List<string> CommandOptionList() => new List<string>();
    }
}
