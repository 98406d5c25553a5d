namespace Staffs
{
    /// <summary>
    /// What a staff casts. <see cref="StaffDefs"/> gives each staff one, and <see cref="Abilities"/> switches on it
    /// to cast and to pick a cooldown. None is a staff that only swings as its base weapon does. The names show in
    /// the log and in each recharge effect's name, so renaming one renames those too.
    /// </summary>
    internal enum Ability
    {
        None,
        Drakes,         // Frostspire: a great drake fights for you
        Demons,         // Emberglass: a giant surtling
        NegativeEnergy, // Stormcaller: a bolt where you aim, or a strike round you
        Storms,         // Tidebranch: a storm for a minute
        Stone,          // Stoneheart: a wall of rock
        Time,           // Galewisp: time slowed, or stopped, round you
        Sun,            // Dawnbeacon: night turned to day
        Undead,         // Nightveil: a band of skeletons
        Peace,          // Verdantbloom: enemies lay down their anger
        Night,          // Moonbranch: day turned to night
        Golem,          // Riverreed: a stone golem
        Life,           // Sproutstave: a sapling grown at once
        Roses,          // Bloodthorn: a healing circle
        Light,          // Birchlight: a beacon hung above you
        Illness,        // Mushroomcap: a circle of poison
        Wood,           // Ancientroot: an abomination
        Confusion,      // Runebinder: enemies turn on each other
        Gravity,        // Starforge: enemies drawn into a well
        Lantern,        // Soullantern: the Mistlands' mist cleared
        Hordes,         // Oathstaff: a band of fulings
        Hail,           // Crystalfork: a ball of ice from the sky
        Force,          // Voidlens: enemies thrown away
        Clarity,        // Templespire: a clear sky
        Darkness,       // Weaver's Rod: burning purple embers
        Release,        // Release: summoned creatures sent away
    }
}
