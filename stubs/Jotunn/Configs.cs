// Small working replacement for Jotunn's configs: ItemConfig (an item's name, description, crafting station and
// requirements, from which CustomItem builds its recipe) and the CraftingStations names.
using System.Collections.Generic;

namespace Jotunn.Configs
{
    public class ItemConfig
    {
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>The prefab name of the station the item is crafted at; empty for none.</summary>
        public string CraftingStation { get; set; }

        internal List<(string item, int amount, int amountPerLevel)> Requirements { get; } =
            new List<(string item, int amount, int amountPerLevel)>();

        public void AddRequirement(string item, int amount, int amountPerLevel = 0)
        {
            Requirements.Add((item, amount, amountPerLevel));
        }
    }

    /// <summary>
    /// The prefab names of the game's crafting stations.
    /// </summary>
    public static class CraftingStations
    {
        public const string GaldrTable = "piece_magetable";
    }
}
