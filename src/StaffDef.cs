using System.Collections.Generic;
using Jotunn.Configs;

namespace Staffs
{
    // One staff: its id, texts, base weapon, icon look and recipe.
    internal sealed class StaffDef
    {
        // What the staff casts.
        public Ability Ability { get; set; }
        /// <summary>
        /// The text tokens come from this: an Id of "Abc" gives "item_abc" and
        /// "item_abc_description".
        /// </summary>
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        // The weapon this staff is based on.
        public string Base { get; set; } = "StaffFireball";
        public string Sheet { get; set; } = "";
        public float Brightness { get; set; } = 1f;
        public string Light { get; set; } = "";
        // The crackle around the icon, if any.
        public CrackleShape? Crackle { get; set; }
        /// <summary>
        /// Get-only, so it is filled in place.
        /// </summary>
        public List<MoteShape> Motes { get; } = new();
        // The crafting station and the recipe: item, amount and amount per level.
        public string CraftingStation { get; set; } = CraftingStations.GaldrTable;
        /// <summary>
        /// Empty unless set.
        /// </summary>
        public List<(string item, int amount, int perLevel)> Recipe { get; set; } = new();
        public string NameToken => "item_" + Id.ToLowerInvariant();
        public string DescriptionToken => NameToken + "_description";
    }
}
