/*
 * Builds a fixed list of staff definitions once, when the class is first initialized, so other
 * code can read it and register each one. Each entry is made by Staff, which sets the text, base,
 * light, ability, sheet and brightness, then adds a crafting cost looked up by id in Recipes, or
 * the shared Fallback cost when the id has no entry. Each cost entry is an item name, an amount
 * and a perLevel value, taken as written here. Some entries then pass through With, which attaches
 * a crackle shape or mote shapes. Fallback and Recipes must stay declared above All, because
 * static field initializers run in text order and All calls Staff, which reads both.
 */
using System.Collections.Generic;

namespace Staffs
{
    // All staffs, ready to register.
    internal static class StaffDefs
    {
        // Crafting cost used for any staff without its own recipe.
        private static readonly (string item, int amount, int perLevel)[] Fallback =
        {
            ("YggdrasilWood", 20, 10), ("Eitr", 16, 8), ("Crystal", 4, 2),
        };

        // Costs for the staffs that have one; the rest get the fallback.
        private static readonly Dictionary<string, (string item, int amount, int perLevel)[]> Recipes =
            new()
            {
                { "SkaStaffRiverreed", new[]
                    {
                        ("YggdrasilWood", 20, 10), ("Eitr", 24, 12), ("Crystal", 15, 5), ("TrophySGolem", 1, 0),
                    }
                },
                { "SkaStaffEmberglass", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 20, 10), ("SurtlingCore", 10, 5), ("TrophySurtling", 1, 0),
                    }
                },
                { "SkaStaffFrostspire", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 20, 10), ("FreezeGland", 10, 5), ("TrophyHatchling", 1, 0),
                    }
                },
                { "SkaStaffNightveil", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 20, 10), ("BoneFragments", 30, 10), ("TrophySkeleton", 2, 0),
                    }
                },
                { "SkaStaffOathstaff", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 20, 10), ("BlackMetal", 10, 5), ("GoblinTotem", 3, 1),
                    }
                },
                { "SkaStaffAncientroot", new[]
                    {
                        ("YggdrasilWood", 15, 5), ("Eitr", 20, 10), ("ElderBark", 20, 10), ("TrophyAbomination", 1, 0),
                    }
                },
                { "SkaStaffRelease", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 10, 5), ("Silver", 10, 5), ("Wisp", 5, 2),
                    }
                },
                { "SkaStaffStormcaller", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 16, 8), ("Thunderstone", 3, 1), ("BlackCore", 1, 1),
                    }
                },
                { "SkaStaffWeaversRod", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 16, 8), ("Ectoplasm", 10, 5), ("SurtlingCore", 4, 2),
                    }
                },
                { "SkaStaffCrystalfork", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 16, 8), ("FreezeGland", 8, 4), ("Crystal", 6, 3),
                    }
                },
                { "SkaStaffMushroomcap", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 16, 8), ("Ooze", 10, 5), ("Bloodbag", 10, 5),
                    }
                },
                { "SkaStaffGalewisp", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 20, 10), ("Crystal", 10, 5), ("MechanicalSpring", 2, 1),
                    }
                },
                { "SkaStaffVoidlens", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 16, 8), ("Carapace", 8, 4), ("BlackMetal", 8, 4),
                    }
                },
                { "SkaStaffStarforge", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 16, 8), ("Iron", 10, 5), ("BlackCore", 1, 1),
                    }
                },
                { "SkaStaffVerdantbloom", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 16, 8), ("RoyalJelly", 8, 4), ("Dandelion", 10, 5),
                    }
                },
                { "SkaStaffRunebinder", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 16, 8), ("MushroomMagecap", 10, 5),
                        ("MushroomJotunPuffs", 10, 5),
                    }
                },
                { "SkaStaffStoneheart", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 16, 8), ("Stone", 40, 20), ("Obsidian", 10, 5),
                    }
                },
                { "SkaStaffDawnbeacon", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 16, 8), ("Amber", 5, 2), ("SurtlingCore", 4, 2),
                    }
                },
                { "SkaStaffMoonbranch", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 16, 8), ("Silver", 10, 5), ("MushroomBlue", 5, 2),
                    }
                },
                { "SkaStaffTidebranch", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 20, 10), ("Thunderstone", 5, 2), ("Crystal", 6, 3),
                    }
                },
                { "SkaStaffTemplespire", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 20, 10), ("Crystal", 10, 5), ("AmberPearl", 3, 1),
                    }
                },
                { "SkaStaffSoullantern", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 16, 8), ("Wisp", 10, 5), ("Iron", 6, 3),
                    }
                },
                { "SkaStaffBirchlight", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 16, 8), ("Resin", 20, 10), ("Amber", 3, 1),
                    }
                },
                { "SkaStaffBloodthorn", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 16, 8), ("Thistle", 10, 5), ("Honey", 10, 5),
                    }
                },
                { "SkaStaffSproutstave", new[]
                    {
                        ("YggdrasilWood", 10, 5), ("Eitr", 16, 8), ("AncientSeed", 3, 1), ("BeechSeeds", 10, 5),
                    }
                },
            };

        /// <summary>
        /// The 25 definitions, kept in the order written here, which is the order anyone
        /// enumerating All receives them. Typing the field as IReadOnlyList gives callers no Add or
        /// Remove through it, and readonly stops it being reassigned. Each first argument is also
        /// the key into Recipes, so a misspelled id in either place quietly gives that staff the
        /// Fallback cost instead of its own; an id of "SkaStaffRelese", for example, would get
        /// YggdrasilWood 20, Eitr 16 and Crystal 4.
        /// </summary>
        public static readonly IReadOnlyList<StaffDef> All = new List<StaffDef>
        {
            Staff("SkaStaffFrostspire", "Staff of Drakes",
                "Crystalline focus of winter's power. It summons a great drake to fight for you; calling another sends the first away.",
                "StaffShield", "#8FDFFF", Ability.Drakes, "Frostspire"),
            Staff("SkaStaffEmberglass", "Staff of Demons",
                "A smouldering crystal cage. It summons a giant surtling to fight for you; calling another sends the first away.",
                "StaffShield", "#FF8A30", Ability.Demons, "Emberglass")
                .With(motes: StaffMotes.DemonFire),
            Staff("SkaStaffStormcaller", "Staff of Negative Energy",
                "Casts a bolt of purple lightning where you aim. Its second attack calls a bolt down on you that strikes every enemy around.",
                "StaffFireball", "#B79CFF", Ability.NegativeEnergy, "Stormcaller")
                .With(crackle: CrackleArcs.NegativeRing),
            Staff("SkaStaffTidebranch", "Staff of Storms",
                "Calls up a storm for a minute: thunder and rain, a blizzard in the cold, ash in the Ashlands. It must then gather its power for three minutes.",
                "StaffShield", "#5FC4FF", Ability.Storms, "Tidebranch")
                .With(crackle: CrackleArcs.StormOrb),
            Staff("SkaStaffStoneheart", "Staff of Stone",
                "A staff rooted in the deep earth. It raises a wall of rock where you look.",
                "StaffFireball", "#B4DC64", Ability.Stone, "Stoneheart")
                .With(motes: StaffMotes.StoneMist),
            Staff("SkaStaffGalewisp", "Staff of Time",
                "Slows time round you to a tenth of its speed for half a minute: creatures, arrows, falling things, rain and fire. Its second attack stops time round you for fifteen seconds. Then it must gather its power for two minutes.",
                "StaffShield", "#D2F2FF", Ability.Time, "Galewisp", 0.6f),
            Staff("SkaStaffDawnbeacon", "Staff of Sun",
                "A focus of pure light. It turns night to day around you for a while.",
                "StaffShield", "#FFDC82", Ability.Sun, "Dawnbeacon")
                .With(motes: StaffMotes.SunGlow),
            Staff("SkaStaffNightveil", "Staff of Undead",
                "A conduit for shadow and dusk. It raises a band of skeletons round you to fight at your side; calling another sends the first away.",
                "StaffShield", "#8C55FF", Ability.Undead, "Nightveil")
                .With(motes: StaffMotes.UndeadFire),
            Staff("SkaStaffVerdantbloom", "Staff of Peace",
                "A living staff that blossoms with magic. Every enemy within fifty metres lays down its anger for a minute. It must then gather its power for three.",
                "StaffShield", "#B4FF82", Ability.Peace, "Verdantbloom"),
            Staff("SkaStaffMoonbranch", "Staff of Night",
                "Guided by the moon's light. It turns day to night around you for a while.",
                "StaffShield", "#D2E1FF", Ability.Night, "Moonbranch"),
            Staff("SkaStaffRiverreed", "Staff of Golem",
                "Summons a massive stone golem to fight for you; calling another sends the first away.",
                "StaffShield", "#78D2FF", Ability.Golem, "Riverreed")
                .With(motes: StaffMotes.GolemFrost),
            Staff("SkaStaffSproutstave", "Staff of Life",
                "New growth with latent power. It makes the sapling you aim at grow up at once.",
                "StaffShield", "#A0FF6E", Ability.Life, "Sproutstave"),
            Staff("SkaStaffBloodthorn", "Staff of Roses",
                "Beauty and barbs entwined. It draws a healing circle on the ground that mends you and every ally standing in it.",
                "StaffShield", "#FF4658", Ability.Roses, "Bloodthorn"),
            Staff("SkaStaffBirchlight", "Staff of Light",
                "A woodland focus that carries a gentle glow. It hangs a beacon of light high above you that lights the land around.",
                "StaffShield", "#FFC878", Ability.Light, "Birchlight"),
            Staff("SkaStaffMushroomcap", "Staff of Illness",
                "Nurtured in shadowed groves. It lays a circle of sickness round you that poisons every enemy in it for a minute. It must then gather its power for three.",
                "StaffShield", "#A582FF", Ability.Illness, "Mushroomcap")
                .With(motes: StaffMotes.IllnessMotes),
            Staff("SkaStaffAncientroot", "Staff of Wood",
                "A remnant of an elder tree. Where its shot lands an abomination rises to fight for you; calling another sends the first away.",
                "StaffFireball", "#FFB450", Ability.Wood, "Ancientroot"),
            Staff("SkaStaffRunebinder", "Staff of Confusion",
                "Inscribed to unsettle the mind. Every enemy within twenty-five metres turns on its fellows for a minute. It must then gather its power for three.",
                "StaffShield", "#6EC8FF", Ability.Confusion, "Runebinder"),
            Staff("SkaStaffStarforge", "Staff of Gravity",
                "A miniature cosmos in balance. It draws every enemy round the spot you look at into its middle and holds them there.",
                "StaffFireball", "#BEDCFF", Ability.Gravity, "Starforge"),
            Staff("SkaStaffSoullantern", "Soul Lantern Staff",
                "A vessel for wandering spirits. It clears the mist of the Mistlands far around you for a minute, then must gather its power for two.",
                "StaffShield", "#78F0DC", Ability.Lantern, "Soullantern"),
            Staff("SkaStaffOathstaff", "Staff of Hordes",
                "A ceremonial staff of vows and memory. Where its shot lands a band of fulings appears to fight for you; calling another sends the first away.",
                "StaffFireball", "#FFD282", Ability.Hordes, "Oathstaff"),
            Staff("SkaStaffCrystalfork", "Staff of Hail",
                "A multi-faceted conduit of power. Where its shot lands a ball of ice falls from the sky and bursts in frost, and may freeze what it catches.",
                "StaffFireball", "#96AAFF", Ability.Hail, "Crystalfork"),
            Staff("SkaStaffVoidlens", "Staff of Force",
                "A focus that peers beyond. It throws every enemy near you far away from you.",
                "StaffShield", "#C878FF", Ability.Force, "Voidlens"),
            Staff("SkaStaffTemplespire", "Staff of Clarity",
                "A relic of an older faith. It clears the sky for three minutes, whatever the land, then must gather its power for five.",
                "StaffShield", "#8CF5E6", Ability.Clarity, "Templespire"),
            Staff("SkaStaffWeaversRod", "Staff of Darkness",
                "Intertwines spells and fates. It shoots purple embers that burn, and wound with spirit and lightning.",
                "StaffFireball", "#DCA0FF", Ability.Darkness, "Weaver's Rod"),
            Staff("SkaStaffRelease", "Staff of Release",
                "A ring of cold steel with a wisp adrift in it. It sends every summoned creature near you back where it came from.",
                "StaffShield", "#6EB4FF", Ability.Release, "Release", 0.5f),
        };

        /// <summary>
        /// Creates one definition from positional values: the parameter named stood is stored in
        /// Base and light in Light. When ability, sheet or brightness are left out they default to
        /// Ability.None, an empty sheet and 1; of the entries above, only Galewisp (0.6) and
        /// Release (0.5) pass a brightness. Every staff in All goes through this method, so a field
        /// that every definition needs belongs here rather than in With.
        /// </summary>
        private static StaffDef Staff(string id, string name, string description, string stood,
                string light, Ability ability = Ability.None, string sheet = "", float brightness = 1f)
        {
            // Text and look come straight from the arguments; Recipe is not set in the initializer
            // but filled on the next step, once the id is known.
            var def = new StaffDef
            {
                Id = id, Name = name, Description = description, Base = stood, Light = light,
                Ability = ability, Sheet = sheet, Brightness = brightness,
            };
            // TryGetValue on the id picks the staff's own tuple array when one exists, otherwise
            // the shared Fallback array. For "SkaStaffStormcaller" that adds four entries:
            // YggdrasilWood 10/5, Eitr 16/8, Thunderstone 3/1 and BlackCore 1/1; an id with no key
            // adds the three fallback entries, 20/10, 16/8 and 4/2. The match is exact and
            // case-sensitive, since Recipes uses the default string comparer. Keys in Recipes must
            // be unique: a duplicate makes its collection initializer throw while the class
            // initializes, and All then cannot be read.
            def.Recipe.AddRange(Recipes.TryGetValue(id, out var r) ? r : Fallback);
            // Crackle and Motes are not set here; With adds them for the entries that need them.
            return def;
        }

        /// <summary>
        /// Extension method, private to this class, that decorates a definition already made by
        /// Staff and returns it so the call can be chained inside the list initializer. Both
        /// arguments are optional, and the entries above pass either crackle or motes by name,
        /// never both. Because crackle is written whether or not it was given, a second With call
        /// on the same definition would reset an earlier crackle to null unless it passed one
        /// again, while its motes would add to those already there, so give everything in one call.
        /// </summary>
        private static StaffDef With(this StaffDef def, CrackleShape? crackle = null,
            params MoteShape[] motes)
        {
            // Nullable so that an entry adding only motes, such as Emberglass, leaves Crackle null
            // rather than getting some shape it did not ask for.
            def.Crackle = crackle;
            // When no motes are given, params supplies an empty array and nothing is added, which
            // is the case for Stormcaller and Tidebranch. Motes are appended to what the
            // definition already holds, never replacing it.
            def.Motes.AddRange(motes);
            // Returns def so the chained call yields the decorated definition as the list entry.
            return def;
        }
    }
}
