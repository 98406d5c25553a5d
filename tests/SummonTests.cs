/*
 * Drives a test world through console-style commands ("devcommands", "skastaffs give", "goto",
 * "spawn", "wait", "reload") and checks what each summoning staff reports and what it leaves in
 * the scene. Every test builds its own World, gives the staffs, then casts through Cast, which
 * adds eitr, equips, attacks and waits in that order. All and Follows read the result back:
 * spawned characters by prefab name, and the object each one follows. Settings changed with
 * world.Set apply from the next cast on.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Jobs 9 to 13 and 23: the summoning staffs, Release, the summons' upkeep, and Peace and Confusion.</summary>
    public class SummonTests
    {
        /// <summary>
        /// Unity names a spawned copy "Prefab(Clone)", so matching prefab + "(" keeps "Skeleton"
        /// from also picking up "Skeleton_Friendly". The "c &amp;&amp;" test uses Unity's bool
        /// conversion to skip destroyed characters.
        /// </summary>
        private static List<Character> All(string prefab) =>
            Character.GetAllCharacters().Where(c => c && c.name.StartsWith(prefab + "(")).ToList();

        /// <summary>
        /// Assumes the character has a MonsterAI; GetComponent gives null otherwise and the call
        /// would throw.
        /// </summary>
        private static GameObject Follows(Character c) => c.GetComponent<MonsterAI>().GetFollowTarget();

        /// <summary>Equips the staff and casts it with eitr to spare, then lets the game run.</summary>
        private static string Cast(World world, string staff, float seconds = 2f, string attack = "attack")
        {
            // Adds 200 eitr first, so a shortage never blocks the cast the test wants to see.
            world.Player.AddEitr(200f);
            // Formats with the invariant culture so that 1.5 is passed as "1.5", not "1,5", on any
            // machine.
            return world.Run("equip " + staff, attack, "wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        [Fact]
        public void GolemIsOneTameLevelledSizedFollowerAndASecondCastSendsTheFirstAway()
        {
            using var world = new World();
            world.Run("devcommands", "skastaffs give Staff of Golem");
            // Four stars for level 5: the expected report counts stars as level minus one.
            Assert.Contains("Staff of Golem: summoned 1 StoneGolem at 0, 0, 5: 4 star(s) (level 5), 2 times its size, health 4000 each, " +
                            "tame and following the caster.", Cast(world, "Staff of Golem"));
            Character golem = Assert.Single(All("StoneGolem"));
            Assert.True(golem.IsTamed());
            Assert.Equal(5, golem.GetLevel());
            // Compares to three decimal places, since scaled floats need not be exact.
            Assert.Equal(2f, golem.transform.localScale.x, 3);
            Assert.Equal(world.Player.gameObject, Follows(golem));
            // StandInStars reports the stars the staff gave, here 4, which is more than the game
            // shows on its own.
            Assert.Equal(4, EnemyHud.instance.StandInStars(golem));

            // Moving 20 m off and waiting 4 s checks that the golem keeps up, ending within 12 m.
            world.Run("goto 20 0", "wait 4");
            Assert.True(Vector3.Distance(golem.transform.position, world.Player.transform.position) < 12f);

            Cast(world, "Staff of Golem");
            // A destroyed Unity object converts to false, so this checks that the second cast
            // removed the first golem.
            Assert.False(golem);
            Character second = Assert.Single(All("StoneGolem"));
            // The new golem appears near the caster, who now stands near x = 20.
            Assert.True(second.transform.position.x > 15f);
        }

        [Fact]
        public void DemonsAndDrakesRaiseTheirCreaturesAndEachStaffSendsAwayOnlyItsOwn()
        {
            using var world = new World();
            world.Run("devcommands", "skastaffs give Staff of Demons", "skastaffs give Staff of Drakes");
            Assert.Contains("Staff of Demons: summoned 1 Surtling at 0, 0, 6: 3 star(s) (level 4), 3 times its size", Cast(world, "Staff of Demons"));
            Assert.Contains("Staff of Drakes: summoned 1 Hatchling at 0, 0, 6: 2 star(s) (level 3), 2.5 times its size", Cast(world, "Staff of Drakes"));
            Character demon = Assert.Single(All("Surtling")), drake = Assert.Single(All("Hatchling"));
            Assert.True(demon.IsTamed() && drake.IsTamed());
            Assert.Equal(world.Player.gameObject, Follows(demon));
            Assert.Equal(2.5f, drake.transform.localScale.x, 3);
            Assert.Equal(3, EnemyHud.instance.StandInStars(demon));
            Assert.Equal(2, EnemyHud.instance.StandInStars(drake));

            // A second Drakes cast replaces the drake and leaves the Demons' creature.
            Cast(world, "Staff of Drakes");
            // The drake from the first cast is gone, yet exactly one Hatchling remains, so it was
            // replaced rather than added to.
            Assert.False(drake);
            Assert.Single(All("Hatchling"));
            Assert.True(demon);
        }

        [Fact]
        public void AnUnknownCreatureIsReportedCostsNoWearOrSkillAndKeepsTheOldSummon()
        {
            using var world = new World();
            world.Run("devcommands", "skastaffs give Staff of Golem");
            Cast(world, "Staff of Golem");
            Character golem = Assert.Single(All("StoneGolem"));
            ItemDrop.ItemData staff = world.Player.GetCurrentWeapon();
            // Durability and Blood Magic skill are taken before the failing cast so they can be
            // compared after it.
            float durability = staff.m_durability, skill = world.Player.GetSkillLevel(Skills.SkillType.BloodMagic);

            world.Set("Staff of Golem", "Creature", "NoSuchThing");
            string output = Cast(world, "Staff of Golem");
            // The player gets a message, and a separate log line names the missing prefab.
            Assert.Contains("[message] Staff of Golem: the game has no creature named 'NoSuchThing'.", output);
            Assert.Contains("no creature prefab named 'NoSuchThing'", output);
            Assert.Equal(durability, staff.m_durability);
            Assert.Equal(skill, world.Player.GetSkillLevel(Skills.SkillType.BloodMagic));
            Assert.True(golem);
        }

        [Fact]
        public void HordesRaiseTheBandWhereTheShotLandsTameOrWild()
        {
            using var world = new World();
            // "look 0 20" aims along the z axis, so the shot lands at 0, 0, 5 and the band rises
            // there.
            world.Run("devcommands", "skastaffs give Staff of Hordes", "look 0 20");
            Assert.Contains("Staff of Hordes: summoned 6 Goblin at 0, 0, 5: 2 star(s) (level 3), 1 times its size, health 525 each, tame and following the caster.",
                            Cast(world, "Staff of Hordes", 3f));
            List<Character> band = All("Goblin");
            Assert.Equal(6, band.Count);
            Assert.All(band, goblin => Assert.True(goblin.IsTamed() && Follows(goblin) == world.Player.gameObject));

            // Wild ones: a new cast sends the tame band away; the wild band goes for the caster.
            world.Set("Staff of Hordes", "Tame", false);
            Assert.Contains("summoned 6 Goblin at 0, 0, 5: 2 star(s) (level 3), 1 times its size, health 525 each, wild.", Cast(world, "Staff of Hordes", 3f));
            // Every goblin of the tame band is destroyed by the new cast, even though the new band
            // is wild.
            Assert.All(band, goblin => Assert.False(goblin));
            band = All("Goblin");
            Assert.Equal(6, band.Count);
            Assert.All(band, goblin => Assert.False(goblin.IsTamed()));
            // Wild goblins attack the caster, so the player is hurt by the end of the wait.
            Assert.True(world.Player.GetHealth() < world.Player.GetMaxHealth());
        }

        [Fact]
        public void WoodRaisesOneTamedAbominationWhereTheShotLands()
        {
            using var world = new World();
            world.Run("devcommands", "skastaffs give Staff of Wood", "look 0 20");
            Assert.Contains("Staff of Wood: summoned 1 Abomination at 0, 0, 5: 2 star(s) (level 3)", Cast(world, "Staff of Wood", 3f));
            Character abomination = Assert.Single(All("Abomination"));
            Assert.True(abomination.IsTamed());
            Assert.Equal(world.Player.gameObject, Follows(abomination));
        }

        [Fact]
        public void UndeadRaisesTwelveSkeletonsRoundTheCaster()
        {
            using var world = new World();
            world.Run("devcommands", "skastaffs give Staff of Undead");
            // Skeletons rise round the caster at the origin, not where a shot lands.
            Assert.Contains("Staff of Undead: summoned 12 Skeleton at 0, 0, 0: 0 star(s) (level 1)", Cast(world, "Staff of Undead", 1f));
            List<Character> band = All("Skeleton");
            Assert.Equal(12, band.Count);
            // Each skeleton stands 2.5 to 4 m from the caster, a ring rather than a single spot.
            Assert.All(band, skeleton => Assert.InRange(Vector3.Distance(skeleton.transform.position, Vector3.zero), 2.5f, 4f));
            Assert.All(band, skeleton => Assert.True(skeleton.IsTamed()));
        }

        [Fact]
        public void ReleaseSendsAwayTheSummonsAndNamedGameSummonsNearAndIsRefusedWithNone()
        {
            using var world = new World();
            world.Run("devcommands", "skastaffs give Staff of Golem", "skastaffs give Staff of Drakes", "skastaffs give Staff of Release");
            Cast(world, "Staff of Golem");
            // The drake is raised 40 m away, beyond Release's 25 m reach from the origin.
            world.Run("goto 40 0");
            Cast(world, "Staff of Drakes");
            // Skeleton_Friendly is the game's own summon, spawned beside the caster and the golem.
            world.Run("goto 0 0", "spawn Skeleton_Friendly");
            // The golem and the game's own summon go; the drake, 40 m off, stays.
            Assert.Contains("Staff of Release: 2 summoned creature(s) within 25 m sent away (StoneGolem, Skeleton_Friendly).",
                            Cast(world, "Staff of Release", 1f));
            Assert.Empty(All("StoneGolem"));
            Assert.Empty(All("Skeleton_Friendly"));
            Assert.Single(All("Hatchling"));

            // Only the caster's own: the game's summon stays, and with none left the cast is refused.
            world.Set("Staff of Release", "OnlyOwn", true);
            // Back beside the drake, a second game summon is spawned so OnlyOwn can be seen to
            // spare it.
            world.Run("goto 40 0", "spawn Skeleton_Friendly");
            Assert.Contains("(Hatchling).", Cast(world, "Staff of Release", 1f));
            Assert.Single(All("Skeleton_Friendly"));
            // Nothing of the caster's own is left within 25 m, so this cast is refused.
            string output = Cast(world, "Staff of Release", 1f);
            Assert.Contains("[message] No summoned creature within 25 m", output);
            Assert.Contains("[host] the attack did not start", output);
        }

        [Fact]
        public void ASummonLoadedAgainKeepsItsSizeStarsAndStretchedAttackAndFollowsItsCasterAgain()
        {
            using var world = new World();
            // A wild golem of level 5 is spawned 40 m away as a yardstick for the summon's attack
            // range.
            world.Run("devcommands", "skastaffs give Staff of Golem", "goto -40 0", "spawn StoneGolem 1 5", "wait 0.1");
            Character wild = Assert.Single(All("StoneGolem"));
            // A wild creature of level 5 shows only the game's two stars.
            Assert.Equal(2, EnemyHud.instance.StandInStars(wild));
            world.Run("goto 0 0");
            Cast(world, "Staff of Golem");
            Character golem = All("StoneGolem").Single(c => c != wild);
            // The wild golem's AI range is the unscaled value the summon's two-times-size weapon
            // is compared to.
            float range = ((Humanoid)wild).GetCurrentWeapon().m_shared.m_aiAttackRange;
            ItemDrop.ItemData weapon = ((Humanoid)golem).GetCurrentWeapon();
            Assert.Equal(2f * range, weapon.m_shared.m_aiAttackRange, 3);
            // The attack's own reach is expected to be twice (range + 0.3); with a range of 3 that
            // is 6.6.
            Assert.Equal(2f * (range + 0.3f), weapon.m_shared.m_attack.m_attackRange, 3);

            // "reload" destroys the live objects and loads them again, so the old reference turns
            // false.
            world.Run("goto 20 0", "reload");
            Assert.False(golem);
            // The wild golem is still there, so the reloaded summon is picked out by being tame.
            golem = Assert.Single(All("StoneGolem"), c => c.IsTamed());
            Assert.Equal(2f, golem.transform.localScale.x, 3);
            // Right after loading, the summon follows nobody; four seconds later it follows the
            // caster again.
            Assert.Null(Follows(golem));
            world.Run("wait 4");
            Assert.Equal(world.Player.gameObject, Follows(golem));
            Assert.Equal(4, EnemyHud.instance.StandInStars(golem));
            // It has walked towards the caster, who stands at x = 20.
            Assert.True(golem.transform.position.x > 4f);
            Assert.Equal(2f * range, ((Humanoid)golem).GetCurrentWeapon().m_shared.m_aiAttackRange, 3);

            // Five stars at most: five stars is level 6.
            world.Set("Staff of Golem", "Stars", 5);
            Cast(world, "Staff of Golem");
            Assert.Equal(5, EnemyHud.instance.StandInStars(All("StoneGolem").Single(c => c.IsTamed())));
        }

        [Fact]
        public void PeaceStopsTheAttackersAndConfusionTurnsThemOnEachOther()
        {
            // A world with no enemies, where Peace has nothing to calm and reports so.
            using (var empty = new World())
            {
                empty.Run("devcommands", "skastaffs give Staff of Peace");
                Assert.Contains("[message] No enemy is near", Cast(empty, "Staff of Peace", 1f));
            }

            using var world = new World();
            // Waiting 3 s lets the two greydwarfs hurt the player before Peace is cast.
            world.Run("devcommands", "skastaffs give Staff of Peace", "skastaffs give Staff of Confusion", "spawn Greydwarf 2", "wait 3");
            Assert.True(world.Player.GetHealth() < 100f);
            Assert.Contains("[message] 2 lay down their anger", Cast(world, "Staff of Peace", 1f));
            float health = world.Player.GetHealth();
            world.Run("wait 5");
            // Five seconds after Peace the player has lost no health, so the attackers stopped.
            Assert.Equal(health, world.Player.GetHealth());

            // The band is taken before Confusion so the checks below look at these same two.
            List<Character> greydwarfs = All("Greydwarf");
            Assert.Contains("[message] 2 turn on each other", Cast(world, "Staff of Confusion", 6f));
            Assert.All(greydwarfs, g => Assert.True(g.GetHealth() < g.GetMaxHealth()));
            // Each greydwarf's target is one of the band, so they are fighting each other, not the
            // player.
            Assert.All(greydwarfs, g => Assert.Contains(g.GetComponent<MonsterAI>().GetTargetCreature(), greydwarfs));
        }
    }
}
