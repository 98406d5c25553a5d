/*
 * Declares the mod's user-editable settings as static ConfigEntry fields, and Bind registers every
 * one of them with a BepInEx ConfigFile under one section per staff, each with a default and a
 * description for players. The fields stay null until Bind has run, so Bind must be called with
 * the plugin's config file before any other code reads .Value from them. Each entry is found in
 * the file by its section and key strings, not by the field name, so a saved value is picked up
 * again only while both strings stay the same. Some int and float entries carry an
 * AcceptableValueRange, which BepInEx uses to clamp out-of-range values. The others have no range
 * attached.
 */
using BepInEx.Configuration;
using Jotunn.Configs;
using Jotunn.Managers;
using Jotunn.Utils;

namespace Staffs
{
	/// <summary>
	/// Static, so each field is one process-wide slot shared by all the staff code, and the
	/// ConfigEntry object Bind puts there stays for the life of the process. Code that reads .Value
	/// at the moment of use sees a setting changed later. Code that copies the value once keeps its
	/// copy.
	/// </summary>
	internal static class Settings
	{
		/// <summary>
		/// The fields fall into loose groups by staff, but neither their order nor their names
		/// decide where they are stored. Each field's section and key come only from its Bind call,
		/// and several names differ from their keys: StormThunder is key Weather, GravityBosses is
		/// HoldBosses, SeedEffects is ShotEffects, and every Beacon field sits in the Staff of
		/// Light section.
		/// </summary>
		public static ConfigEntry<float> BoltDamage;
		public static ConfigEntry<float> BoltDamagePerLevel;
		public static ConfigEntry<float> BoltRange;
		public static ConfigEntry<float> BoltEitr;
		/// <summary>
		/// A multiplier rather than an amount of damage. With the defaults, the descriptions give
		/// the second attack 120 × 1.5 = 180 lightning damage before skill and upgrades.
		/// </summary>
		public static ConfigEntry<float> StrikeDamageFactor;
		public static ConfigEntry<float> StrikeRadius;
		public static ConfigEntry<float> StrikeEitr;
		/// <summary>
		/// Effect entries hold one string of comma-separated prefab names, not a list type.
		/// Splitting it into names is left to whatever code reads it.
		/// </summary>
		public static ConfigEntry<string> BoltEffects;
		public static ConfigEntry<string> BoltHitEffects;
		public static ConfigEntry<string> StrikeEffects;
		/// <summary>
		/// Creature names are plain strings, so nothing in this class checks that the game has a
		/// prefab of that name.
		/// </summary>
		public static ConfigEntry<string> GolemCreature;
		public static ConfigEntry<string> DemonCreature;
		public static ConfigEntry<string> SummonEffects;
		/// <summary>
		/// Every int field in this class is given an AcceptableValueRange in Bind. For star counts
		/// it runs from 0 to 5.
		/// </summary>
		public static ConfigEntry<int> GolemStars;
		public static ConfigEntry<int> DemonStars;
		public static ConfigEntry<float> GolemSize;
		public static ConfigEntry<float> DemonSize;
		public static ConfigEntry<float> GolemEitr;
		public static ConfigEntry<float> DemonEitr;
		public static ConfigEntry<float> TimeSeconds;
		public static ConfigEntry<float> TimeCooldown;
		/// <summary>
		/// Stored as a percent of normal speed from 1 to 90, so 10 means time in the bubble runs at
		/// a tenth. A reader wanting a factor divides by 100.
		/// </summary>
		public static ConfigEntry<float> TimeSlowSpeed;
		public static ConfigEntry<float> TimeSlowRadius;
		public static ConfigEntry<float> TimeSlowSeconds;
		public static ConfigEntry<float> TimeSlowEitr;
		public static ConfigEntry<float> TimeStopRadius;
		public static ConfigEntry<float> TimeStopSeconds;
		public static ConfigEntry<float> TimeStopEitr;
		public static ConfigEntry<bool> TimeBosses;
		public static ConfigEntry<bool> TimePlayerShots;
		public static ConfigEntry<bool> TimeSlowSounds;
		/// <summary>
		/// Declared among the Time fields, but bound in the Soul Lantern Staff section next to the
		/// other Lantern entries.
		/// </summary>
		public static ConfigEntry<float> LanternPushSeconds;
		public static ConfigEntry<string> TimeEffects;
		/// <summary>
		/// Storm weather is split into three name entries by region (StormThunder, StormCold,
		/// StormAsh), each bound as its own key. That lets the file give one region a different
		/// weather without touching the others.
		/// </summary>
		public static ConfigEntry<float> StormSeconds;
		public static ConfigEntry<float> StormCooldown;
		public static ConfigEntry<float> StormEitr;
		public static ConfigEntry<float> StormRadius;
		public static ConfigEntry<string> StormThunder;
		public static ConfigEntry<string> StormCold;
		public static ConfigEntry<string> StormAsh;
		public static ConfigEntry<string> StormEffects;
		public static ConfigEntry<bool> StormWind;
		public static ConfigEntry<bool> StormLightning;
		public static ConfigEntry<float> RosesRadius;
		public static ConfigEntry<float> RosesHeal;
		public static ConfigEntry<float> RosesSeconds;
		public static ConfigEntry<float> RosesEitr;
		public static ConfigEntry<string> RosesEffects;
		public static ConfigEntry<float> LanternRadius;
		public static ConfigEntry<float> LanternSeconds;
		public static ConfigEntry<float> LanternCooldown;
		public static ConfigEntry<float> LanternEitr;
		public static ConfigEntry<string> LanternEffects;
		public static ConfigEntry<float> ClaritySeconds;
		public static ConfigEntry<float> ClarityCooldown;
		public static ConfigEntry<float> ClarityEitr;
		public static ConfigEntry<float> ClarityRadius;
		public static ConfigEntry<string> ClarityWeather;
		public static ConfigEntry<string> ClarityEffects;
		public static ConfigEntry<float> ForceRadius;
		public static ConfigEntry<float> ForceDistance;
		public static ConfigEntry<float> ForceEitr;
		public static ConfigEntry<bool> ForceStagger;
		public static ConfigEntry<bool> ForceBosses;
		public static ConfigEntry<string> ForceEffects;
		public static ConfigEntry<float> LifeReach;
		public static ConfigEntry<float> LifeEitr;
		public static ConfigEntry<string> LifeEffects;
		/// <summary>
		/// Declared after the Life fields, but bound in the Staff of Storms section beside
		/// StormLightning, whose bolts it times.
		/// </summary>
		public static ConfigEntry<float> StormLightningEvery;
		/// <summary>
		/// Horde, Wood and Undead entries go to three separate sections. Wood has no Count entry
		/// and Undead has no Tame entry, so only the Horde creatures have a tame switch in this
		/// file.
		/// </summary>
		public static ConfigEntry<string> HordeCreature;
		public static ConfigEntry<string> WoodCreature;
		public static ConfigEntry<string> UndeadCreature;
		public static ConfigEntry<string> SeedEffects;
		public static ConfigEntry<int> HordeCount;
		public static ConfigEntry<int> HordeStars;
		public static ConfigEntry<int> WoodStars;
		public static ConfigEntry<int> UndeadCount;
		public static ConfigEntry<int> UndeadStars;
		public static ConfigEntry<float> HordeSize;
		public static ConfigEntry<float> HordeEitr;
		public static ConfigEntry<float> WoodSize;
		public static ConfigEntry<float> WoodEitr;
		public static ConfigEntry<float> UndeadSize;
		public static ConfigEntry<float> UndeadEitr;
		public static ConfigEntry<bool> HordeTame;
		/// <summary>
		/// Night and Sun take the same six settings with the same defaults, bound in two separate
		/// sections so each can be tuned alone.
		/// </summary>
		public static ConfigEntry<float> NightSeconds;
		public static ConfigEntry<float> NightRadius;
		public static ConfigEntry<float> NightFade;
		public static ConfigEntry<float> NightCooldown;
		public static ConfigEntry<float> NightEitr;
		public static ConfigEntry<string> NightEffects;
		public static ConfigEntry<float> SunSeconds;
		public static ConfigEntry<float> SunRadius;
		public static ConfigEntry<float> SunFade;
		public static ConfigEntry<float> SunCooldown;
		public static ConfigEntry<float> SunEitr;
		public static ConfigEntry<string> SunEffects;
		/// <summary>
		/// ReleaseOnlyOwn and ReleaseAlso together decide which summoned creatures the Release
		/// staff counts.
		/// </summary>
		public static ConfigEntry<float> ReleaseRadius;
		public static ConfigEntry<float> ReleaseCooldown;
		public static ConfigEntry<float> ReleaseEitr;
		public static ConfigEntry<bool> ReleaseOnlyOwn;
		public static ConfigEntry<string> ReleaseAlso;
		public static ConfigEntry<string> ReleaseEffects;
		public static ConfigEntry<string> ReleaseGoneEffects;
		/// <summary>
		/// Hail damage follows the base-plus-per-upgrade shape described at its Bind call.
		/// </summary>
		public static ConfigEntry<float> HailFrost;
		public static ConfigEntry<float> HailFrostPerLevel;
		public static ConfigEntry<float> HailRadius;
		public static ConfigEntry<float> HailDelay;
		public static ConfigEntry<float> HailFreezeChance;
		public static ConfigEntry<float> HailFreezeSeconds;
		public static ConfigEntry<float> HailEitr;
		public static ConfigEntry<bool> HailFreezeBosses;
		public static ConfigEntry<string> HailFallEffects;
		public static ConfigEntry<string> HailHitEffects;
		public static ConfigEntry<float> BeaconSeconds;
		public static ConfigEntry<float> BeaconHeight;
		public static ConfigEntry<float> BeaconRange;
		public static ConfigEntry<float> BeaconBrightness;
		public static ConfigEntry<float> BeaconEitr;
		public static ConfigEntry<string> BeaconEffects;
		public static ConfigEntry<string> DrakeCreature;
		public static ConfigEntry<int> DrakeStars;
		public static ConfigEntry<float> DrakeSize;
		public static ConfigEntry<float> DrakeEitr;
		public static ConfigEntry<float> GravityRadius;
		public static ConfigEntry<float> GravitySeconds;
		public static ConfigEntry<float> GravityReach;
		public static ConfigEntry<float> GravityEitr;
		public static ConfigEntry<bool> GravityBosses;
		public static ConfigEntry<string> GravityEffects;
		public static ConfigEntry<float> DarknessFire;
		public static ConfigEntry<float> DarknessSpirit;
		public static ConfigEntry<float> DarknessLightning;
		public static ConfigEntry<float> DarknessPerLevel;
		public static ConfigEntry<float> DarknessSpeed;
		public static ConfigEntry<float> DarknessDrop;
		public static ConfigEntry<float> DarknessBurst;
		public static ConfigEntry<float> DarknessSpread;
		public static ConfigEntry<float> DarknessEitr;
		public static ConfigEntry<int> DarknessEmbers;
		public static ConfigEntry<string> DarknessEffects;
		public static ConfigEntry<string> DarknessHitEffects;
		public static ConfigEntry<float> PeaceRadius;
		public static ConfigEntry<float> PeaceSeconds;
		public static ConfigEntry<float> PeaceCooldown;
		public static ConfigEntry<float> PeaceEitr;
		public static ConfigEntry<bool> PeaceBosses;
		public static ConfigEntry<string> PeaceEffects;
		public static ConfigEntry<float> ConfusionRadius;
		public static ConfigEntry<float> ConfusionSeconds;
		public static ConfigEntry<float> ConfusionCooldown;
		public static ConfigEntry<float> ConfusionEitr;
		public static ConfigEntry<bool> ConfusionBosses;
		public static ConfigEntry<string> ConfusionEffects;
		public static ConfigEntry<float> StoneLength;
		public static ConfigEntry<float> StoneDepth;
		public static ConfigEntry<float> StoneHeight;
		public static ConfigEntry<float> StoneReach;
		public static ConfigEntry<float> StoneSeconds;
		public static ConfigEntry<float> StoneHealth;
		public static ConfigEntry<float> StoneEitr;
		public static ConfigEntry<string> StoneRock;
		public static ConfigEntry<string> StoneEffects;
		public static ConfigEntry<float> IllnessRadius;
		public static ConfigEntry<float> IllnessSeconds;
		public static ConfigEntry<float> IllnessCooldown;
		public static ConfigEntry<float> IllnessEvery;
		public static ConfigEntry<float> IllnessPoison;
		public static ConfigEntry<float> IllnessPoisonPerLevel;
		public static ConfigEntry<float> IllnessEitr;
		public static ConfigEntry<bool> IllnessBosses;
		public static ConfigEntry<string> IllnessEffects;

		/// <summary>
		/// Registers every field with the given file, one block per section. For each call, BepInEx
		/// reads any value already saved under that section and key, or uses the default when there
		/// is none. The order of calls only sets the order the entries are created. A call for a
		/// section and key that already exist in the file object gives back the entry already made,
		/// so running this again does not create new entries.
		/// </summary>
		public static void Bind(ConfigFile config)
		{
			// The type of the default literal picks the ConfigEntry type: string here, int for the
			// 6 below, float for 1.0f. Changing a default to a literal of another type, such as 90
			// for 90f, makes Bind return a different ConfigEntry type, and the assignment to the
			// float field no longer compiles.
			HordeCreature = config.Bind("Staff of Hordes", "Creature", "Goblin", "Prefab name of the creature the staff calls up where its shot lands. Goblin is the game's name for the fuling.");
			// Overloads taking a ConfigDescription attach an AcceptableValueRange, and BepInEx
			// clamps a loaded or set value into it. A Count of 0 in the file becomes 1, and 45
			// becomes 30. The range is also written into the file's comment for that key.
			HordeCount = config.Bind("Staff of Hordes", "Count", 6, new ConfigDescription("How many of them.", new AcceptableValueRange<int>(1, 30)));
			// Stars are bounded from 0 to 5. Under the description's rule that the game's level is
			// stars plus one, that covers levels 1 to 6.
			HordeStars = config.Bind("Staff of Hordes", "Stars", 2, new ConfigDescription("Their stars. Two stars is what the game calls level 3.", new AcceptableValueRange<int>(0, 5)));
			// Size is a multiple of normal scale bounded from 0.5 to 6, so a file value of 10 is
			// clamped to 6 and 0.2 is raised to 0.5.
			HordeSize = config.Bind("Staff of Hordes", "Size", 1.0f, new ConfigDescription("How many times their normal size they are.", new AcceptableValueRange<float>(0.5f, 6f)));
			// A plain string description carries no range. For a bool that changes nothing, since
			// true and false are the only values.
			HordeTame = config.Bind("Staff of Hordes", "Tame", true, "Whether they are tame and fight for the caster. Off: they are wild, and fight the caster too.");
			// Eitr costs have no range, so the file may hold any float, negative ones included.
			// Every staff's cost key is named Eitr except the two of Negative Energy (BoltEitr,
			// StrikeEitr) and the two of Time (SlowEitr, StopEitr).
			HordeEitr = config.Bind("Staff of Hordes", "Eitr", 90f, "Eitr the spell costs. Takes effect on the next launch.");
			// Bound only in this section, though its description ties it to the Wood and Hail
			// staffs as well. Neither of those sections has a ShotEffects key of its own.
			SeedEffects = config.Bind("Staff of Hordes", "ShotEffects", "sfx_firestaff_launch,sfx_imp_fireball_launch",
				"Game effect played at the staff when the Staffs of Hordes, Wood or Hail shoot: the first of these names that the game has. 'none' for nothing.");

			// Wood has no Count key, and its descriptions speak of a single creature.
			WoodCreature = config.Bind("Staff of Wood", "Creature", "Abomination", "Prefab name of the creature the staff calls up where its shot lands.");
			WoodStars = config.Bind("Staff of Wood", "Stars", 2, new ConfigDescription("Its stars. Two stars is what the game calls level 3.", new AcceptableValueRange<int>(0, 5)));
			WoodSize = config.Bind("Staff of Wood", "Size", 1.0f, new ConfigDescription("How many times its normal size it is.", new AcceptableValueRange<float>(0.5f, 6f)));
			WoodEitr = config.Bind("Staff of Wood", "Eitr", 90f, "Eitr the spell costs. Takes effect on the next launch.");

			// Undead defaults to 12 creatures at 0 stars, where Hordes gives 6 at 2 stars. Both
			// counts share the 1 to 30 bound.
			UndeadCreature = config.Bind("Staff of Undead", "Creature", "Skeleton", "Prefab name of the creature the staff calls up round the caster.");
			UndeadCount = config.Bind("Staff of Undead", "Count", 12, new ConfigDescription("How many of them.", new AcceptableValueRange<int>(1, 30)));
			UndeadStars = config.Bind("Staff of Undead", "Stars", 0, new ConfigDescription("Their stars.", new AcceptableValueRange<int>(0, 5)));
			UndeadSize = config.Bind("Staff of Undead", "Size", 1.0f, new ConfigDescription("How many times their normal size they are.", new AcceptableValueRange<float>(0.5f, 6f)));
			UndeadEitr = config.Bind("Staff of Undead", "Eitr", 100f, "Eitr the spell costs. Takes effect on the next launch.");

			// The Night and Sun blocks mirror each other key for key and default for default.
			NightSeconds = config.Bind("Staff of Night", "Seconds", 120f, "How long the night lasts.");
			NightRadius = config.Bind("Staff of Night", "Radius", 300f, "It is night for everyone within this many metres of where the staff was used.");
			NightFade = config.Bind("Staff of Night", "Fade", 5f, "Seconds the sky takes to turn to night.");
			// Night, Sun and Release default to a cooldown of 0. Peace, Confusion, Illness and
			// Storms default to 180, Lantern and Time to 120, and Clarity to 300.
			NightCooldown = config.Bind("Staff of Night", "Cooldown", 0f, "Seconds before the staff can be used again. 0: at once.");
			NightEitr = config.Bind("Staff of Night", "Eitr", 40f, "Eitr the spell costs. Takes effect on the next launch.");
			NightEffects = config.Bind("Staff of Night", "CastEffects", "fx_shield_start,sfx_dverger_heal_finish", "Game effect played at the caster.");

			SunSeconds = config.Bind("Staff of Sun", "Seconds", 120f, "How long the day lasts.");
			SunRadius = config.Bind("Staff of Sun", "Radius", 300f, "It is day for everyone within this many metres of where the staff was used.");
			SunFade = config.Bind("Staff of Sun", "Fade", 5f, "Seconds the sky takes to turn to day.");
			SunCooldown = config.Bind("Staff of Sun", "Cooldown", 0f, "Seconds before the staff can be used again. 0: at once.");
			SunEitr = config.Bind("Staff of Sun", "Eitr", 40f, "Eitr the spell costs. Takes effect on the next launch.");
			SunEffects = config.Bind("Staff of Sun", "CastEffects", "fx_shield_start,sfx_dverger_heal_finish", "Game effect played at the caster: the first of these names that the game has. 'none' for nothing.");

			// Radius is taken round the caster. Which summons inside it count is decided by the
			// next two keys.
			ReleaseRadius = config.Bind("Staff of Release", "Radius", 25f, "Summoned creatures within this many metres of the caster are sent away. Measured along the ground, so one flying overhead counts.");
			// Per its description, turning this on also spares the creatures named in
			// AlsoCreatures, so the two keys do not act independently.
			ReleaseOnlyOwn = config.Bind("Staff of Release", "OnlyOwn", false, "Off: every creature summoned with one of these staffs goes, whoever called it. On: only the caster's own, and none of the game's.");
			// A single comma-separated string of prefab names from the game's own summoning
			// staffs, in the same form as the effect lists.
			ReleaseAlso = config.Bind("Staff of Release", "AlsoCreatures", "Skeleton_Friendly,Troll_Summoned", "Creatures of the game's own summoning staffs that are sent away too, by prefab name. Empty for none.");
			ReleaseCooldown = config.Bind("Staff of Release", "Cooldown", 0f, "Seconds before the staff can be used again. 0: at once.");
			ReleaseEitr = config.Bind("Staff of Release", "Eitr", 20f, "Eitr the spell costs. Takes effect on the next launch.");
			ReleaseEffects = config.Bind("Staff of Release", "CastEffects", "fx_shield_start,sfx_dverger_heal_finish", "Game effect played at the caster: the first of these names that the game has. 'none' for nothing.");
			ReleaseGoneEffects = config.Bind("Staff of Release", "GoneEffects", "fx_summon_skeleton_spawn,fx_summon_start", "Game effect played where each creature was. 'none' for nothing.");

			// Damage entries with a PerLevel partner are, as the descriptions state, a base plus
			// one step per upgrade. Hail at its defaults gives 90 with no upgrades and 90 + 3 × 9
			// = 117 after three, before Elemental Magic scaling. The same shape holds for Bolt
			// (120 base, 12 per upgrade), Darkness (3 per damage type) and Illness (25 base, 3 per
			// upgrade).
			HailFrost = config.Bind("Staff of Hail", "FrostDamage", 90f, "Frost damage of the burst, before the caster's Elemental Magic skill. Frost slows what it hits, as it does in the game. Takes effect on the next launch.");
			HailFrostPerLevel = config.Bind("Staff of Hail", "FrostDamagePerLevel", 9f, "Added by each upgrade of the staff. Takes effect on the next launch.");
			HailRadius = config.Bind("Staff of Hail", "Radius", 10f, "Radius of the burst, in metres.");
			HailDelay = config.Bind("Staff of Hail", "Delay", 1.2f, "Seconds between the shot landing and the ice arriving.");
			// A percent clamped to the range 0 to 100, so 150 in the file becomes 100. A reader
			// wanting a probability divides by 100.
			HailFreezeChance = config.Bind("Staff of Hail", "FreezeChance", 50f, new ConfigDescription("Chance, in percent, that an enemy in the burst is frozen where it stands.", new AcceptableValueRange<float>(0f, 100f)));
			HailFreezeSeconds = config.Bind("Staff of Hail", "FreezeSeconds", 5f, "How long a frozen enemy stays frozen.");
			HailFreezeBosses = config.Bind("Staff of Hail", "FreezeBosses", false, "Whether bosses can be frozen by it. They take the frost damage either way.");
			HailEitr = config.Bind("Staff of Hail", "Eitr", 45f, "Eitr the spell costs. Takes effect on the next launch.");
			HailFallEffects = config.Bind("Staff of Hail", "FallEffects", "sfx_dverger_ice_projectile_start", "Game effect played as the ice starts to fall.");
			HailHitEffects = config.Bind("Staff of Hail", "HitEffects", "sfx_ice_destroyed", "Game effect played where the ice bursts.");

			// Bound in the Staff of Light section, although the fields are named Beacon.
			// Brightness and Range are plain floats with no bound.
			BeaconSeconds = config.Bind("Staff of Light", "Seconds", 180f, "How long the light hangs above the caster. Casting again starts it afresh.");
			BeaconHeight = config.Bind("Staff of Light", "Height", 15f, "How far above the caster the light hangs, in metres.");
			BeaconRange = config.Bind("Staff of Light", "Range", 60f, "How far the light reaches, in metres.");
			BeaconBrightness = config.Bind("Staff of Light", "Brightness", 1.5f, "How bright the light is. A torch in the game is about 1.5.");
			BeaconEitr = config.Bind("Staff of Light", "Eitr", 20f, "Eitr the spell costs. Takes effect on the next launch.");
			BeaconEffects = config.Bind("Staff of Light", "CastEffects", "fx_shield_start,sfx_dverger_heal_finish", "Game effect played at the caster when the light is made: the first of these names that the game has. 'none' for nothing.");

			// Drake defaults differ from the other single summons: size 2.5 at 2 stars, against
			// Golem's 2 at 4 stars and Demon's 3 at 3 stars.
			DrakeCreature = config.Bind("Staff of Drakes", "Creature", "Hatchling", "Prefab name of the creature the staff summons. Hatchling is the game's name for the drake.");
			DrakeStars = config.Bind("Staff of Drakes", "Stars", 2, new ConfigDescription("Stars of the summoned creature. Two stars is what the game calls level 3.", new AcceptableValueRange<int>(0, 5)));
			DrakeSize = config.Bind("Staff of Drakes", "Size", 2.5f, new ConfigDescription("How many times its normal size the creature is.", new AcceptableValueRange<float>(0.5f, 6f)));
			DrakeEitr = config.Bind("Staff of Drakes", "Eitr", 80f, "Eitr the summoning costs. Takes effect on the next launch.");

			// Radius is measured from the chosen spot, and Reach from the caster. With the
			// defaults, an enemy up to 30 + 10 = 40 metres from the caster may be drawn in.
			GravityRadius = config.Bind("Staff of Gravity", "Radius", 10f, "Enemies within this many metres of the spot are drawn in.");
			GravitySeconds = config.Bind("Staff of Gravity", "Seconds", 10f, "How long they are held in the middle.");
			GravityReach = config.Bind("Staff of Gravity", "Reach", 30f, "How far from the caster the spot may be, in metres.");
			GravityBosses = config.Bind("Staff of Gravity", "HoldBosses", true, "Whether bosses are drawn in too.");
			GravityEitr = config.Bind("Staff of Gravity", "Eitr", 40f, "Eitr the spell costs. Takes effect on the next launch.");
			GravityEffects = config.Bind("Staff of Gravity", "CastEffects", "fx_shield_start,sfx_stonegolem_attack_wosh", "Game effect played at the spot.");

			// Darkness damage is counted per ember and split over three types. At the defaults,
			// one ember carries 30 + 20 + 20 = 70 before skill, and three embers carry 210 if all
			// of them hit one enemy. DamagePerLevel adds 3 to each type, so each upgrade adds 9
			// per ember.
			DarknessFire = config.Bind("Staff of Darkness", "FireDamage", 30f, "Fire damage of one ember, before the caster's Elemental Magic skill. Fire burns on after the hit, as it does in the game. Takes effect on the next launch.");
			DarknessSpirit = config.Bind("Staff of Darkness", "SpiritDamage", 20f, "Spirit damage of one ember. Takes effect on the next launch.");
			DarknessLightning = config.Bind("Staff of Darkness", "LightningDamage", 20f, "Lightning damage of one ember. Takes effect on the next launch.");
			DarknessPerLevel = config.Bind("Staff of Darkness", "DamagePerLevel", 3f, "Added to each of the three by each upgrade of the staff. Takes effect on the next launch.");
			// Clamped to the range 1 to 9. Since Eitr is charged per cast, more embers raise the
			// damage of a cast without raising its cost.
			DarknessEmbers = config.Bind("Staff of Darkness", "Embers", 3, new ConfigDescription("How many embers one cast shoots.", new AcceptableValueRange<int>(1, 9)));
			DarknessSpread = config.Bind("Staff of Darkness", "Spread", 10f, "The angle the embers of one cast fan out over, in degrees.");
			DarknessSpeed = config.Bind("Staff of Darkness", "Speed", 28f, "How fast an ember flies, in metres a second.");
			// Compared in its description with 9.8, the usual pull in metres per second squared.
			// Taken as a constant pull, an ember fired level has dropped 0.5 × 4 × 1² = 2 metres
			// after one second, by which time it has flown 28 metres at the default speed.
			DarknessDrop = config.Bind("Staff of Darkness", "Drop", 4f, "How hard an ember is pulled down as it flies. The world's own pull is 9.8.");
			DarknessBurst = config.Bind("Staff of Darkness", "BurstRadius", 2f, "Enemies within this many metres of where an ember lands are hurt by it.");
			DarknessEitr = config.Bind("Staff of Darkness", "Eitr", 15f, "Eitr one cast costs. Takes effect on the next launch.");
			DarknessEffects = config.Bind("Staff of Darkness", "CastEffects", "sfx_firestaff_launch,sfx_imp_fireball_launch", "Game effect played at the staff when it is cast.");
			DarknessHitEffects = config.Bind("Staff of Darkness", "HitEffects", "sfx_imp_fireball_explode,sfx_stafforbofahri_explosion", "Game effect played where an ember lands.");

			// Peace and Confusion share one shape: a radius round the caster, a duration, a
			// cooldown, a boss switch, a cost and effects. The boss switches have different key
			// names across staffs: CalmBosses, ConfuseBosses, HoldBosses, ThrowBosses,
			// PoisonBosses and FreezeBosses.
			PeaceRadius = config.Bind("Staff of Peace", "Radius", 50f, "Enemies within this many metres of the caster lay down their anger.");
			PeaceSeconds = config.Bind("Staff of Peace", "Seconds", 60f, "How long they stay at peace.");
			PeaceCooldown = config.Bind("Staff of Peace", "Cooldown", 180f, "Seconds before the staff can be used again.");
			PeaceBosses = config.Bind("Staff of Peace", "CalmBosses", true, "Whether bosses are calmed too.");
			PeaceEitr = config.Bind("Staff of Peace", "Eitr", 60f, "Eitr the spell costs. Takes effect on the next launch.");
			PeaceEffects = config.Bind("Staff of Peace", "CastEffects", "sfx_dverger_heal_finish,fx_shield_start", "Game effect played at the caster.");

			ConfusionRadius = config.Bind("Staff of Confusion", "Radius", 25f, "Enemies within this many metres of the caster turn on each other.");
			ConfusionSeconds = config.Bind("Staff of Confusion", "Seconds", 60f, "How long they stay confused.");
			ConfusionCooldown = config.Bind("Staff of Confusion", "Cooldown", 180f, "Seconds before the staff can be used again.");
			ConfusionBosses = config.Bind("Staff of Confusion", "ConfuseBosses", true, "Whether bosses are confused too.");
			ConfusionEitr = config.Bind("Staff of Confusion", "Eitr", 60f, "Eitr the spell costs. Takes effect on the next launch.");
			ConfusionEffects = config.Bind("Staff of Confusion", "CastEffects", "fx_shield_start,sfx_dverger_heal_start", "Game effect played at the caster.");

			// Length, Depth and Height give a wall of 5 × 1 × 3 metres by default. Reach limits
			// how far from the caster it may stand.
			StoneLength = config.Bind("Staff of Stone", "Length", 5f, "How long the wall is from side to side, in metres.");
			StoneDepth = config.Bind("Staff of Stone", "Depth", 1f, "How thick the wall is, in metres.");
			StoneHeight = config.Bind("Staff of Stone", "Height", 3f, "How high the wall stands above the ground, in metres.");
			StoneReach = config.Bind("Staff of Stone", "Reach", 25f, "How far from the caster the wall may be raised, in metres.");
			// Here 0 is a special value meaning the wall has no time limit, not a zero-length
			// life.
			StoneSeconds = config.Bind("Staff of Stone", "Seconds", 0f, "How long a wall stands before it goes by itself. 0: until it is broken.");
			StoneHealth = config.Bind("Staff of Stone", "Health", 300f, "How much damage a wall takes before it breaks. It gives nothing when it breaks. Takes effect on the next launch.");
			// Names a game prefab to copy, as one comma-separated string of fallback names.
			StoneRock = config.Bind("Staff of Stone", "Rock", "Rock_3,rock_mistlands1,HeathRockPillar", "The game's rock the wall is a copy of: the first of these names that the game has. Takes effect on the next launch.");
			StoneEitr = config.Bind("Staff of Stone", "Eitr", 30f, "Eitr the spell costs. Takes effect on the next launch.");
			StoneEffects = config.Bind("Staff of Stone", "CastEffects", "sfx_rock_destroyed,sfx_rock_hit", "Game effect played where the wall rises.");

			// At the defaults the circle lasts 60 seconds and poisons every 2 seconds, so an enemy
			// that stays inside the whole time is poisoned 60 / 2 = 30 times.
			IllnessRadius = config.Bind("Staff of Illness", "Radius", 25f, "Radius of the circle of sickness, in metres.");
			IllnessSeconds = config.Bind("Staff of Illness", "Seconds", 60f, "How long the circle lasts.");
			IllnessCooldown = config.Bind("Staff of Illness", "Cooldown", 180f, "Seconds before the staff can be used again.");
			IllnessEvery = config.Bind("Staff of Illness", "Every", 2f, "Every this many seconds, each enemy in the circle is poisoned anew.");
			IllnessPoison = config.Bind("Staff of Illness", "Poison", 25f, "Poison damage each time, before the caster's Elemental Magic skill. Poison works over some seconds, as it does in the game. Takes effect on the next launch.");
			IllnessPoisonPerLevel = config.Bind("Staff of Illness", "PoisonPerLevel", 3f, "Added by each upgrade of the staff. Takes effect on the next launch.");
			IllnessBosses = config.Bind("Staff of Illness", "PoisonBosses", true, "Whether bosses are poisoned too.");
			IllnessEitr = config.Bind("Staff of Illness", "Eitr", 50f, "Eitr the spell costs. Takes effect on the next launch.");
			IllnessEffects = config.Bind("Staff of Illness", "CastEffects", "sfx_Poison_Start,sfx_skeleton_poison_verse_attack", "Game effect played at the caster.");

			// PushSeconds, declared among the Time fields, is bound in this block. At the defaults
			// the clearing reaches 200 metres in 3 seconds, about 67 metres a second if it grows
			// at an even pace.
			LanternRadius = config.Bind("Soul Lantern Staff", "Radius", 200f, "The mist is cleared for this many metres round the caster, and the clearing moves with them.");
			LanternSeconds = config.Bind("Soul Lantern Staff", "Seconds", 60f, "How long the mist stays away.");
			LanternPushSeconds = config.Bind("Soul Lantern Staff", "PushSeconds", 3f, "How long the mist takes to be pushed back from the caster to the edge of the clearing. 0 clears it at once, as before 1.1.16.");
			LanternCooldown = config.Bind("Soul Lantern Staff", "Cooldown", 120f, "Seconds before the staff can be used again.");
			LanternEitr = config.Bind("Soul Lantern Staff", "Eitr", 40f, "Eitr the spell costs. Takes effect on the next launch.");
			LanternEffects = config.Bind("Soul Lantern Staff", "CastEffects", "sfx_demister_start,fx_shield_start", "Game effect played at the caster when the mist is cleared: the first of these names that the game has. 'none' for nothing.");

			// The Weather key here holds weather names rather than effect names, in the same
			// comma-separated form as the storm weather keys.
			ClaritySeconds = config.Bind("Staff of Clarity", "Seconds", 180f, "How long the weather stays clear.");
			ClarityCooldown = config.Bind("Staff of Clarity", "Cooldown", 300f, "Seconds before the staff can be used again.");
			ClarityEitr = config.Bind("Staff of Clarity", "Eitr", 50f, "Eitr the spell costs. Takes effect on the next launch.");
			ClarityRadius = config.Bind("Staff of Clarity", "Radius", 300f, "The weather is clear for everyone within this many metres of where the staff was used.");
			ClarityWeather = config.Bind("Staff of Clarity", "Weather", "Clear,Twilight_Clear", "The game's name for clear weather: the first of these names that the game has.");
			ClarityEffects = config.Bind("Staff of Clarity", "CastEffects", "fx_shield_start,sfx_dverger_heal_finish", "Game effect played at the caster when the sky is cleared.");

			// With the defaults, an enemy at the edge of the 15-metre radius that is thrown the
			// full 12 metres ends up about 27 metres from the caster.
			ForceRadius = config.Bind("Staff of Force", "Radius", 15f, "Enemies within this many metres of the caster are thrown.");
			ForceDistance = config.Bind("Staff of Force", "Distance", 12f, "How far they are thrown, in metres, straight away from the caster. A little over the 10 asked for, since rough ground stops some short.");
			ForceStagger = config.Bind("Staff of Force", "Stagger", true, "Whether the thrown enemies are staggered as well.");
			ForceBosses = config.Bind("Staff of Force", "ThrowBosses", true, "Whether bosses are thrown too.");
			ForceEitr = config.Bind("Staff of Force", "Eitr", 30f, "Eitr the spell costs. Takes effect on the next launch.");
			ForceEffects = config.Bind("Staff of Force", "CastEffects", "fx_shield_start,sfx_stonegolem_attack_hit", "Game effect played at the caster when the force goes out.");

			// Life has only a reach, a cost and an effect. It has no duration, cooldown or radius
			// key.
			LifeReach = config.Bind("Staff of Life", "Reach", 12f, "How far away, in metres, the sapling aimed at may be.");
			LifeEitr = config.Bind("Staff of Life", "Eitr", 30f, "Eitr the spell costs. Takes effect on the next launch.");
			LifeEffects = config.Bind("Staff of Life", "CastEffects", "sfx_greydwarf_shaman_heal,sfx_dverger_heal_start", "Game effect played at the plant as it grows.");

			// Every key in this section is prefixed Bolt or Strike because the section holds both
			// attacks of one staff. Strike has no damage of its own and scales the bolt's damage
			// through StrikeDamageFactor.
			BoltDamage = config.Bind("Staff of Negative Energy", "BoltDamage", 120f, "Lightning damage of the bolt, before the caster's Elemental Magic skill. It is the staff's own damage, so it shows on the item. Takes effect on the next launch.");
			BoltDamagePerLevel = config.Bind("Staff of Negative Energy", "BoltDamagePerLevel", 12f, "Lightning damage added by each upgrade of the staff. Takes effect on the next launch.");
			BoltRange = config.Bind("Staff of Negative Energy", "BoltRange", 45f, "How far the bolt reaches, in metres.");
			BoltEitr = config.Bind("Staff of Negative Energy", "BoltEitr", 20f, "Eitr one bolt costs. Takes effect on the next launch.");
			StrikeDamageFactor = config.Bind("Staff of Negative Energy", "StrikeDamageFactor", 1.5f, "The bolt called down on the caster (second attack) does the staff's damage times this, to every enemy in its circle.");
			StrikeRadius = config.Bind("Staff of Negative Energy", "StrikeRadius", 8f, "Radius of that circle, in metres.");
			StrikeEitr = config.Bind("Staff of Negative Energy", "StrikeEitr", 50f, "Eitr the second attack costs. Takes effect on the next launch.");
			BoltEffects = config.Bind("Staff of Negative Energy", "BoltEffects", "sfx_staff_lightning_fire,sfx_StaffLightning_fire", "Game effect played at the staff when a bolt is cast: the first of these names that the game has. 'none' for nothing.");
			BoltHitEffects = config.Bind("Staff of Negative Energy", "BoltHitEffects", "fx_chainlightning_hit,sfx_weapons_lightning_impact", "Game effect played where the bolt lands.");
			StrikeEffects = config.Bind("Staff of Negative Energy", "StrikeEffects", "sfx_staffthunderblood_thunder,sfx_thunder", "Game effect played where the bolt from the sky lands.");

			// Golem and Demon each get creature, stars, size and cost keys in their own sections.
			// The effect for both is bound only once, as SummonEffects under Staff of Demons.
			GolemCreature = config.Bind("Staff of Golem", "Creature", "StoneGolem", "Prefab name of the creature the staff summons.");
			// Per this description, each star adds the base health once more and half the base
			// damage. The default of 4 stars therefore means 1 + 4 = 5 times base health and 1 + 4
			// × 0.5 = 3 times base damage.
			GolemStars = config.Bind("Staff of Golem", "Stars", 4, new ConfigDescription("Stars of the summoned creature. The game itself has none above 2; each star adds the creature's base health again and half its damage.", new AcceptableValueRange<int>(0, 5)));
			GolemSize = config.Bind("Staff of Golem", "Size", 2f, new ConfigDescription("How many times its normal size the creature is.", new AcceptableValueRange<float>(0.5f, 6f)));
			GolemEitr = config.Bind("Staff of Golem", "Eitr", 100f, "Eitr the summoning costs. Takes effect on the next launch.");
			DemonCreature = config.Bind("Staff of Demons", "Creature", "Surtling", "Prefab name of the creature the staff summons.");
			DemonStars = config.Bind("Staff of Demons", "Stars", 3, new ConfigDescription("Stars of the summoned creature.", new AcceptableValueRange<int>(0, 5)));
			DemonSize = config.Bind("Staff of Demons", "Size", 3f, new ConfigDescription("How many times its normal size the creature is.", new AcceptableValueRange<float>(0.5f, 6f)));
			DemonEitr = config.Bind("Staff of Demons", "Eitr", 80f, "Eitr the summoning costs. Takes effect on the next launch.");
			SummonEffects = config.Bind("Staff of Demons", "SummonEffects", "fx_summon_skeleton_spawn,fx_summon_start", "Game effect played where a creature is summoned or sent away, for both summoning staffs.");

			// The two Time attacks are kept apart by Slow and Stop key prefixes within one
			// section. They share the Cooldown, FreezeBosses, PlayerShots, SlowSounds and
			// CastEffects keys.
			TimeSlowSpeed = config.Bind("Staff of Time", "SlowSpeed", 10f, new ConfigDescription("Attack: how fast time runs in the bubble, in percent of normal; 10 is ten seconds of the bubble to one of yours.", new AcceptableValueRange<float>(1f, 90f)));
			TimeSlowRadius = config.Bind("Staff of Time", "SlowRadius", 30f, "Attack: time slows within this many metres of the caster, the bubble moving with them.");
			TimeSlowSeconds = config.Bind("Staff of Time", "SlowSeconds", 30f, "Attack: how long time stays slow.");
			TimeSlowEitr = config.Bind("Staff of Time", "SlowEitr", 60f, "Eitr the attack costs. Takes effect on the next launch.");
			TimeStopRadius = config.Bind("Staff of Time", "StopRadius", 30f, "Second attack: time stops within this many metres of the caster, the bubble moving with them.");
			TimeStopSeconds = config.Bind("Staff of Time", "StopSeconds", 15f, "Second attack: how long time stays stopped.");
			TimeStopEitr = config.Bind("Staff of Time", "StopEitr", 80f, "Eitr the second attack costs. Takes effect on the next launch.");
			TimeCooldown = config.Bind("Staff of Time", "Cooldown", 120f, "Seconds before the staff can be used again, after either attack.");
			TimeBosses = config.Bind("Staff of Time", "FreezeBosses", true, "Whether bosses are slowed and stopped too.");
			TimePlayerShots = config.Bind("Staff of Time", "PlayerShots", true, "Whether players' arrows and spells slow and stop in the bubble too, the caster's own among them. Creatures' always do.");
			TimeSlowSounds = config.Bind("Staff of Time", "SlowSounds", true, "Sounds in the bubble slow down too, and stop where time stops. Only on this computer.");
			// Bound under the plain key Seconds, yet it is not the length of either attack, which
			// SlowSeconds and StopSeconds set. It is how long the freeze status effect named in
			// the description lasts.
			TimeSeconds = config.Bind("Staff of Time", "Seconds", 30f, "How long a creature frozen by the status effect PridaNia_TimeFreeze stays frozen. The staff no longer uses it since 1.1.16; kept for creatures frozen by an older version.");
			TimeEffects = config.Bind("Staff of Time", "CastEffects", "fx_shield_start_frost,sfx_stafffrostorbs_cast", "Game effect played at the caster when time slows or stops.");

			// Since LightningEvery is an average, a 60-second storm at the defaults brings about
			// 60 / 10 = 6 of the show bolts.
			StormSeconds = config.Bind("Staff of Storms", "Seconds", 60f, "How long the storm lasts.");
			StormCooldown = config.Bind("Staff of Storms", "Cooldown", 180f, "Seconds before the staff can be used again.");
			StormEitr = config.Bind("Staff of Storms", "Eitr", 60f, "Eitr the spell costs. Takes effect on the next launch.");
			StormRadius = config.Bind("Staff of Storms", "Radius", 300f, "The storm is over everyone within this many metres of where it was called.");
			// The key Weather feeds the field StormThunder. ColdWeather and AshlandsWeather hold
			// the regional variants, with lists of fallbacks as defaults.
			StormThunder = config.Bind("Staff of Storms", "Weather", "ThunderStorm", "The game's name for the weather of the storm, where it is neither cold nor the Ashlands. The first of these names that the game has.");
			StormCold = config.Bind("Staff of Storms", "ColdWeather", "SnowStorm,Twilight_SnowStorm,Snow", "The weather in the Mountain and the Deep North.");
			StormAsh = config.Bind("Staff of Storms", "AshlandsWeather", "Ashlands_storm,Ashlands_CinderRain,Ashlands_ashrain", "The weather in the Ashlands.");
			StormWind = config.Bind("Staff of Storms", "FullWind", true, "Whether the wind blows at full strength for as long as the storm lasts.");
			StormLightning = config.Bind("Staff of Storms", "ExtraLightning", true, "Whether bolts of lightning come down round the players every few seconds while it thunders. They are for show and hurt nobody.");
			StormLightningEvery = config.Bind("Staff of Storms", "LightningEvery", 10f, "Seconds between those bolts, on average. It was 2.5 before 0.4.0.");
			StormEffects = config.Bind("Staff of Storms", "ThunderEffects", "sfx_staffthunderblood_thunder,sfx_staffthunderblood_cast", "Game effect played with each of those bolts, and when the storm is called.");

			// Heal is a total over the whole duration, not a rate. At the defaults that is 200
			// over 10 seconds, 20 a second on average for someone who stays the full time.
			RosesRadius = config.Bind("Staff of Roses", "Radius", 12f, "Radius of the healing circle, in metres.");
			RosesHeal = config.Bind("Staff of Roses", "Heal", 200f, "Health the circle gives back, in all, to each one standing in it for its whole time.");
			RosesSeconds = config.Bind("Staff of Roses", "Seconds", 10f, "How long the circle lasts.");
			RosesEitr = config.Bind("Staff of Roses", "Eitr", 50f, "Eitr the spell costs. Takes effect on the next launch.");
			RosesEffects = config.Bind("Staff of Roses", "CastEffects", "sfx_dverger_heal_start,sfx_greydwarf_shaman_heal", "Game effect played at the caster when the circle is made.");
		}
	}
}
