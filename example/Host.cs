/*
 * Runs a scripted session of the game. Load builds the content and adds StaffsPlugin once per
 * process. Enter puts a local player in a fresh world and records which scene objects exist at
 * that moment. Run then takes one typed line at a time: it handles the line itself or passes it to
 * the game console. Show turns the current state into text and uses the record from Enter so that
 * it lists only objects made afterwards. Call Load before Enter, and Enter before Show or any
 * player command, because these read Player.m_localPlayer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using BepInEx;
using Jotunn.Managers;
using Staffs;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Plays the part of BepInEx and the game: makes the world and its content, adds the plugin as BepInEx does,
    /// enters a world with a local player, and carries out one typed line at a time.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Typed numbers are parsed with this culture, so they always use a dot as the decimal
        /// point. The string.Format parts of Show and V also print with it, but the $-interpolated
        /// numbers in Show follow the current culture.
        /// </summary>
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>
        /// Set only by Load. Load tests it with Unity's bool conversion, so a destroyed plugin
        /// counts as not loaded.
        /// </summary>
        public static StaffsPlugin Plugin { get; private set; }

        /// <summary>
        /// Once per process: the game's content, then the plugin on its own object (its Awake runs at once), then
        /// the event that tells it the game's prefabs are there. The settings file goes under <paramref name="gameRoot"/>.
        /// </summary>
        public static void Load(string gameRoot)
        {
            // While the plugin is alive, a repeat call does nothing, so the content and the
            // manager object are never made twice.
            if (Plugin) { return; }
            // This is set before AddComponent because the plugin's Awake runs inside that call and
            // looks for its settings under this root.
            Paths.GameRootPath = gameRoot;
            // The content is made first, so it already exists when Awake and the prefab event run.
            StandInWorld.MakeContent();
            var manager = new GameObject("BepInEx_Manager");
            // DontDestroyOnLoad marks the object to be kept through StandIn.Clear, so the plugin
            // outlives world changes.
            Object.DontDestroyOnLoad(manager);
            Plugin = manager.AddComponent<StaffsPlugin>();
            // This is raised after AddComponent, so the plugin has already been through Awake when
            // it learns that the prefabs are there.
            PrefabManager.Instance.StandInVanillaPrefabsAvailable();
        }

        /// <summary>A freshly entered world with a new local player at the origin.</summary>
        public static Player Enter()
        {
            Player player = StandInWorld.Enter(Vector3.zero);
            // Records everything in the scene right after entering, the player and the world
            // included, and Show leaves all of it out. Each call to Enter replaces the record.
            s_entered = new HashSet<GameObject>(StandIn.SceneObjects);
            return player;
        }

        private static HashSet<GameObject> s_entered = new HashSet<GameObject>();

        /// <summary>Carries out one line: a console command, a player's action, <c>wait</c> or <c>show</c>.</summary>
        public static void Run(string line)
        {
            // A null separator array splits on any white space, and empty entries are dropped, so
            // runs of spaces or tabs count as one gap.
            string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            // Blank lines, and lines whose first word starts with #, are ignored.
            if (words.Length == 0 || words[0].StartsWith("#")) { return; }
            Player player = Player.m_localPlayer;
            // Only the command word is lowered for matching. The arguments keep their case, and
            // the default case passes on the original trimmed line.
            switch (words[0].ToLowerInvariant())
            {
                case "wait":
                    // With no number, the step is 1.
                    StandIn.Step(Number(words, 1, 1f));
                    return;
                case "show":
                    System.Console.Write(Show());
                    return;
                case "equip":
                    // The remaining words are joined with single spaces, so extra spaces inside
                    // the name do not matter.
                    Equip(player, string.Join(" ", words.Skip(1)));
                    return;
                case "attack":
                case "secondary":
                    // The flag is true only when the word is exactly "secondary" in lower case. A
                    // false return just prints a note.
                    if (!player.StartAttack(null, words[0] == "secondary"))
                    {
                        System.Console.WriteLine("[host] the attack did not start");
                    }
                    return;
                case "look":
                    // Yaw turns the body about the vertical axis, while pitch only tilts the look
                    // direction, and a positive pitch looks down. For example, "look 90 10" leaves
                    // the body facing +x and gives a look direction of about (0.98, -0.17, 0).
                    float yaw = Number(words, 1, 0f), pitch = Number(words, 2, 0f);
                    player.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
                    player.SetLookDir(Quaternion.Euler(pitch, yaw, 0f) * Vector3.forward);
                    return;
                case "pickup":
                    PickUp(player);
                    return;
                case "reload":
                    ZNetScene.instance.StandInReload();
                    return;
                case "goto":
                    // x and z come from the first two numbers. y is the third number when one is
                    // given; otherwise it is the solid height at that spot, so "goto 10 -5" stands
                    // the player on the ground at (10, h, -5).
                    Vector3 to = new Vector3(Number(words, 1, 0f), 0f, Number(words, 2, 0f));
                    to.y = words.Length > 3 ? Number(words, 3, 0f) : ZoneSystem.instance.GetSolidHeight(to);
                    player.transform.position = to;
                    return;
                default:
                    // Any other line goes to the console trimmed but otherwise unchanged.
                    Console.instance.TryRunCommand(line.Trim());
                    return;
            }
        }

        /// <summary>
        /// A missing word gives the fallback. A word that is present must parse in the invariant
        /// culture ("2.5", not "2,5"), or float.Parse throws a FormatException.
        /// </summary>
        private static float Number(string[] words, int index, float fallback) =>
            words.Length > index ? float.Parse(words[index], Inv) : fallback;

        private static void Equip(Player player, string name)
        {
            string wanted = name.Trim();
            // Picks the first item, in inventory order, whose localized display name or drop
            // prefab name equals the text, ignoring case. An item with no drop prefab can match
            // only by its display name.
            ItemDrop.ItemData item = player.GetInventory().GetAllItems().FirstOrDefault(i =>
                string.Equals(Localization.instance.Localize(i.m_shared.m_name), wanted, StringComparison.OrdinalIgnoreCase) ||
                (i.m_dropPrefab && string.Equals(i.m_dropPrefab.name, wanted, StringComparison.OrdinalIgnoreCase)));
            if (item == null)
            {
                System.Console.WriteLine($"[host] no '{wanted}' in the inventory");
                return;
            }
            player.EquipItem(item);
        }

        /// <summary>The player's interact key on the nearest item lying within 3 m: it goes into the inventory.</summary>
        private static void PickUp(Player player)
        {
            // Only drops with no parent are considered, so items held by a character or attached
            // to another object are skipped.
            ItemDrop drop = Object.FindObjectsByType<ItemDrop>(FindObjectsSortMode.None)
                .Where(d => !d.transform.parent && Vector3.Distance(d.transform.position, player.transform.position) < 3f)
                .OrderBy(d => Vector3.Distance(d.transform.position, player.transform.position)).FirstOrDefault();
            // The inventory gets one new item, built from the prefab whose name is the drop's name
            // without "(Clone)". If there is no drop, or AddItem fails, the drop stays in the
            // world.
            if (!drop || !player.GetInventory().AddItem(ObjectDB.instance.GetItemPrefab(drop.name.Replace("(Clone)", "")), 1))
            {
                System.Console.WriteLine("[host] nothing to pick up");
                return;
            }
            System.Console.WriteLine($"[host] picked up {Localization.instance.Localize(drop.m_itemData.m_shared.m_name)}");
            // The drop is destroyed only after the add succeeds, so a failed pickup never loses
            // it.
            Object.Destroy(drop.gameObject);
        }

        /// <summary>What the screen would show, as text.</summary>
        public static string Show()
        {
            var text = new StringBuilder();
            Player player = Player.m_localPlayer;
            ItemDrop.ItemData hand = player.GetCurrentWeapon();
            text.AppendLine($"player at {V(player.transform.position)}: health {player.GetHealth():0.#} of {player.GetMaxHealth():0.#}, " +
                            $"eitr {player.GetEitr():0.#} of {player.GetMaxEitr():0.#}, in hand " +
                            (hand != null ? $"{Localization.instance.Localize(hand.m_shared.m_name)} (durability {hand.m_durability:0.#})" : "nothing"));
            text.AppendLine($"  skills: Elemental Magic {player.GetSkillLevel(Skills.SkillType.ElementalMagic):0}, " +
                            $"Blood Magic {player.GetSkillLevel(Skills.SkillType.BloodMagic):0}; effects: {Effects(player)}");
            text.AppendLine("  inventory: " + string.Join(", ", player.GetInventory().GetAllItems()
                .Select(i => Localization.instance.Localize(i.m_shared.m_name))));
            // What the right hand holds: the model's parts, its light, how many crackle arcs show this frame, its head effects.
            foreach (Transform part in player.GetComponent<VisEquipment>().m_rightHand)
            {
                // Enumerating m_rightHand walks its direct children, giving one line per attached
                // model. The light and particle lookups skip inactive objects. The arc search
                // passes true, so hidden arcs are counted and only the enabled ones are reported
                // as showing.
                Light light = part.GetComponentInChildren<Light>();
                LineRenderer[] arcs = part.GetComponentsInChildren<LineRenderer>(true).Where(l => l.name == "crackle").ToArray();
                text.AppendLine($"  right hand: {part.name} ({string.Join(", ", part.GetComponentsInChildren<MeshRenderer>().Select(r => r.name))})" +
                                (light ? string.Format(Inv, ", light {0:0.##} range {1:0.#}", light.intensity, light.range) : ", no light") +
                                (arcs.Length > 0 ? $", crackle arcs {arcs.Count(l => l.enabled)} of {arcs.Length} showing" : "") +
                                string.Concat(part.GetComponentsInChildren<ParticleSystem>().Select(p => $", head effect {p.name}{(p.isPlaying ? " playing" : "")}")));
            }
            foreach (Character character in Character.GetAllCharacters())
            {
                // Characters more than 60 m from the player are left out, and so is the player.
                if (character == player || Vector3.Distance(character.transform.position, player.transform.position) > 60f) { continue; }
                MonsterAI ai = character.GetComponent<MonsterAI>();
                // A creature without MonsterAI shows neither a follow target nor a target.
                GameObject follows = ai ? ai.GetFollowTarget() : null;
                Character targets = ai ? ai.GetTargetCreature() : null;
                text.AppendLine($"{Localization.instance.Localize(character.m_name)} at {V(character.transform.position)}: " +
                                $"health {character.GetHealth():0.#} of {character.GetMaxHealth():0.#}, level {character.GetLevel()}, " +
                                $"{EnemyHud.instance.StandInStars(character)} star(s) shown{(character.IsTamed() ? ", tamed" : "")}, " +
                                $"size {character.transform.localScale.x:0.##}" + (character.IsStaggering() ? ", staggered" : "") +
                                (follows ? $", follows {follows.name}" : "") + (targets ? $", targets {Localization.instance.Localize(targets.m_name)}" : "") +
                                $"; effects: {Effects(character)}");
                Rigidbody body = character.GetComponent<Rigidbody>();
                Animator animator = character.GetComponentInChildren<Animator>();
                // Only characters that have both a Rigidbody and an Animator get this line. Speed
                // is taken in the horizontal plane, so a velocity of (3, -9, 4) reads 5 m/s.
                if (body && animator)
                {
                    text.AppendLine(string.Format(Inv, "  moving {0:0.##} m/s, animation speed {1:0.###}",
                                                  new Vector3(body.linearVelocity.x, 0f, body.linearVelocity.z).magnitude, animator.speed));
                }
            }
            // What the staffs put in the world: everything made since the world was entered that is not a character.
            foreach (var made in StandIn.SceneObjects.Where(o => !s_entered.Contains(o) && !o.GetComponent<Character>()).GroupBy(o => o.name))
            {
                // Objects are grouped by name, so ten copies of one effect print once, as x10,
                // with the first copy's position and light.
                GameObject first = made.First();
                Light light = first.GetComponentInChildren<Light>();
                text.AppendLine($"object {made.Key} x{made.Count()} at {V(first.transform.position)}" +
                                (light ? string.Format(Inv, ", light {0:0.##} at {1}", light.intensity, V(light.transform.position)) : ""));
            }
            // What the staffs hung on the player: a light that moves with it.
            foreach (Transform part in player.transform)
            {
                // Lists only direct children of the player that carry a Light on themselves.
                Light light = part.GetComponent<Light>();
                if (light)
                {
                    text.AppendLine(string.Format(Inv, "light {0} over the player: {1:0.##} at {2}, range {3:0.#}", part.name, light.intensity, V(part.position), light.range));
                }
            }
            EnvMan env = EnvMan.instance;
            // With no current environment, the ?. prints an empty name instead of throwing.
            text.AppendLine($"weather {env.GetCurrentEnvironment()?.m_name} in the {env.GetCurrentBiome()}, wind {env.GetWindIntensity():0.##} " +
                            $"toward {V(env.GetWindDir())}, time of day {env.GetDayFraction():0.###}" +
                            (ParticleMist.instance ? $", mist particles {ParticleMist.instance.m_ps.particleCount}" : ""));
            return text.ToString();
        }

        private static string Effects(Character character)
        {
            // A character with no status effects reads "none".
            List<StatusEffect> effects = character.GetSEMan().GetStatusEffects();
            return effects.Count == 0 ? "none" :
                string.Join(", ", effects.Select(e => $"{Localization.instance.Localize(e.m_name)} ({e.GetRemaningTime():0.#} s left)"));
        }

        /// <summary>
        /// Prints one decimal, drops a trailing zero and uses the invariant culture: (1.24, 0, -3)
        /// prints as (1.2, 0, -3).
        /// </summary>
        private static string V(Vector3 v) => string.Format(Inv, "({0:0.#}, {1:0.#}, {2:0.#})", v.x, v.y, v.z);
    }
}
