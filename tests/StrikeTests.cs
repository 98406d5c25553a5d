/*
 * Tests for the staffs that strike enemies and shape the ground, each run in a fresh World driven
 * by console commands. Creatures are spawned along the z axis by moving the player between spawns,
 * so their order and distances along the aim line are known. A test then casts with attack or
 * secondary and checks health, stagger, status effects, positions and the log or "show" output.
 * Helpers find creatures by prefab in spawn order, find scene objects by name prefix, and measure
 * distance on the ground plane.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Jobs 8, 18, 19, 21, 22, 24, 26 and 27: the staffs that strike and shape the world (Negative Energy, Force, Life,
    /// Gravity, Darkness, Stone, Hail, Illness), cast at Greydwarfs spawned in front of the player.
    /// </summary>
    public class StrikeTests
    {
        /// <summary>
        /// Turns on dev commands, then gives and equips the staff. This must come before any
        /// "attack" in a test.
        /// </summary>
        private static void Hold(World world, string staff) =>
            world.Run("devcommands", "skastaffs give " + staff, "equip " + staff);

        /// <summary>The creatures of that prefab, in the order they were spawned.</summary>
        private static Character[] All(string prefab) =>
            Character.GetAllCharacters().Where(c => c && c.name.StartsWith(prefab)).ToArray();

        /// <summary>
        /// Single throws unless exactly one Greydwarf is alive, which doubles as a check on the
        /// setup.
        /// </summary>
        private static Character Greydwarf() => All("Greydwarf").Single();

        /// <summary>
        /// Returns null when nothing matches, which the tests use to check that something is gone.
        /// </summary>
        private static GameObject Made(string name) => StandIn.SceneObjects.FirstOrDefault(o => o.name.StartsWith(name));

        /// <summary>
        /// Drops height so that a creature standing on uneven ground still compares equal to a spot
        /// on the map.
        /// </summary>
        private static float Flat(Vector3 a, Vector3 b) => Vector3.Distance(new Vector3(a.x, 0f, a.z), new Vector3(b.x, 0f, b.z));

        [Fact]
        public void NegativeEnergyBoltHurtsTheFirstEnemyOnTheAimAndNothingInTheSky()
        {
            using var world = new World();
            Hold(world, "Staff of Negative Energy");
            // The far Greydwarf is spawned from the origin and the near one from 3 m back. The
            // player then stands at z -6, so both are on the aim line with the near one first.
            world.Run("spawn Greydwarf 1 3", "goto 0 -3", "spawn Greydwarf 1 3", "goto 0 -6");
            Character far = All("Greydwarf")[0], near = All("Greydwarf")[1];

            world.Run("attack", "wait 0.7");
            // The bolt stops at the first enemy: the near one loses at least 40 health, and the
            // far one is untouched.
            Assert.InRange(near.GetHealth(), 1f, 120f - 40f);
            Assert.Equal(120f, far.GetHealth());

            float left = near.GetHealth();
            // Aiming up into the sky hits nothing, so the near Greydwarf keeps its remaining
            // health.
            world.Run("look 0 -60", "attack", "wait 0.7");
            Assert.Equal(left, near.GetHealth());
            Assert.Equal(120f, far.GetHealth());
            Assert.Equal(160f, world.Player.GetEitr(), 0.5f);
        }

        [Fact]
        public void NegativeEnergyStrikeHurtsAndStaggersEveryEnemyWithinItsRadius()
        {
            using var world = new World();
            Hold(world, "Staff of Negative Energy");
            // One Greydwarf is spawned from z -20 and the rest from the origin. Only the origin
            // ones are inside 8 m of the player at 0.
            world.Run("goto 0 -20", "spawn Greydwarf 1 3", "goto 0 0", "spawn Greydwarf 2 3");
            Character[] all = All("Greydwarf");

            string log = world.Run("secondary", "wait 0.4");
            Assert.Contains("Staff of Negative Energy: the bolt from the sky hit 2 enemy(ies) within 8 m.", log);
            // Skip(1) leaves the Greydwarfs spawned from the origin, the two the log counts. The
            // first, spawned far away, stays whole and unstaggered.
            Assert.All(all.Skip(1), near => Assert.True(near.GetHealth() < 120f && near.IsStaggering()));
            Assert.Equal(120f, all[0].GetHealth());
            Assert.False(all[0].IsStaggering());
            // The "show" listing marks a staggered creature.
            Assert.Contains(", staggered", world.Run("show"));
        }

        [Fact]
        public void ForceThrowsEnemiesAwayFromTheCasterAndLogsTheirMasses()
        {
            using var world = new World();
            Hold(world, "Staff of Force");
            world.Run("spawn Greydwarf 1 3", "goto 0 -3");
            Character greydwarf = Greydwarf();

            string log = world.Run("attack", "wait 1");
            Assert.Contains("Staff of Force: 1 enemy(ies) within 15 m thrown 12 m (Greydwarf mass 50).", log);
            // The Greydwarf ends up more than 10 m beyond the player along z, in line with the 12
            // m throw. It takes no damage.
            Assert.True(greydwarf.transform.position.z - world.Player.transform.position.z > 10f);
            Assert.True(greydwarf.IsStaggering());
            Assert.Equal(120f, greydwarf.GetHealth());
        }

        [Fact]
        public void ForceLeavesBossesAndStaggerAsSet()
        {
            using var world = new World();
            world.Set("Staff of Force", "ThrowBosses", false);
            world.Set("Staff of Force", "Stagger", false);
            Hold(world, "Staff of Force");
            // Eikthyr stands at the origin, one Greydwarf is spawned from z -3, and another from z
            // -32. The player ends at z -6, so the far Greydwarf is outside the 15 m radius and
            // only the near one is thrown.
            world.Run("spawn Eikthyr", "goto 0 -3", "spawn Greydwarf 1 3", "goto 0 -32", "spawn Greydwarf 1 3", "goto 0 -6");

            string log = world.Run("attack", "wait 1");
            Assert.Contains("Staff of Force: 1 enemy(ies) within 15 m thrown 12 m (Greydwarf mass 50).", log);
            Assert.False(All("Greydwarf")[0].IsStaggering());
            // With Stagger off the thrown Greydwarf is not staggered, but it still moved out past
            // z 4.
            Assert.True(All("Greydwarf")[0].transform.position.z > 4f);
        }

        [Fact]
        public void GravityHoldsTheCreaturesNearTheAimedSpotAndTheyDoNotWalk()
        {
            using var world = new World();
            Hold(world, "Staff of Gravity");
            world.Run("spawn Greydwarf 1 3", "look 0 10");
            Character greydwarf = Greydwarf();

            string log = world.Run("attack", "wait 3");
            // Reads the x and z of the well's centre from the log, as whole numbers. The y is
            // skipped.
            Match well = Regex.Match(log, @"Staff of Gravity: a well of 10 m at (-?\d+), -?\d+, (-?\d+) for 10 s; this game holds 1 creature\(s\) \(Greydwarf\)\.");
            Assert.True(well.Success, log);
            var spot = new Vector3(int.Parse(well.Groups[1].Value), 0f, int.Parse(well.Groups[2].Value));
            Assert.True(spot.z > 7f);
            // The held Greydwarf has been pulled to within 1.6 m of the well on the ground plane.
            Assert.InRange(Flat(greydwarf.transform.position, spot), 0f, 1.6f);
            Assert.Contains(greydwarf.GetSEMan().GetStatusEffects(), e => e.m_name == "Held by gravity");

            Vector3 held = greydwarf.transform.position;
            world.Run("wait 2");
            // Two seconds later it has moved less than 5 cm, so it does not walk while held.
            Assert.InRange(Flat(greydwarf.transform.position, held), 0f, 0.05f);
        }

        [Fact]
        public void GravityLeavesBossesWhenSetAndWhatIsOutsideItsRadius()
        {
            using var world = new World();
            world.Set("Staff of Gravity", "HoldBosses", false);
            Hold(world, "Staff of Gravity");
            // Eikthyr and one Greydwarf stand at the origin, and a second Greydwarf is spawned
            // from z -30, outside the 10 m well. The player itself gets no effect either.
            world.Run("spawn Eikthyr", "spawn Greydwarf 1 3", "goto 0 -30", "spawn Greydwarf 1 3", "goto 0 0", "look 0 10");

            string log = world.Run("attack", "wait 0.5");
            Assert.Contains("this game holds 1 creature(s) (Greydwarf).", log);
            Assert.Empty(All("Eikthyr")[0].GetSEMan().GetStatusEffects());
            Assert.Empty(All("Greydwarf")[1].GetSEMan().GetStatusEffects());
            Assert.Empty(world.Player.GetSEMan().GetStatusEffects());
        }

        [Fact]
        public void DarknessEmbersBurstWhereTheyHitAndHurtTheEnemy()
        {
            using var world = new World();
            Hold(world, "Staff of Darkness");
            world.Run("spawn Greydwarf 1 3", "goto 0 -5", "look 0 5");

            string shown = world.Run("attack", "wait 1", "show");
            // Three bursts in the "show" listing is the Darkness staff's default number of embers.
            Assert.Contains("object SkaStaffs_burst x3", shown);
            Assert.True(Greydwarf().GetHealth() < 120f);
        }

        [Fact]
        public void DarknessBurstHurtsEnemiesNearItAndAnEmberIntoTheSkyNothing()
        {
            using var world = new World();
            world.Set("Staff of Darkness", "Embers", 1);
            world.Set("Staff of Darkness", "BurstRadius", 4f);
            Hold(world, "Staff of Darkness");
            // Greydwarfs are spawned from x 0, 3 and 14. With one ember and a 4 m burst, the first
            // two are hurt and the one 14 m off is not.
            world.Run("spawn Greydwarf 1 3", "goto 3 0", "spawn Greydwarf 1 3", "goto 14 0", "spawn Greydwarf 1 3", "goto 0 -5", "look 0 5");
            Character[] all = All("Greydwarf");

            string shown = world.Run("attack", "wait 0.7", "show");
            Assert.Contains("object SkaStaffs_burst x1", shown);
            Assert.True(all[0].GetHealth() < 120f && all[1].GetHealth() < 120f);
            Assert.Equal(120f, all[2].GetHealth());

            float[] was = all.Select(c => c.GetHealth()).ToArray();
            // An ember fired up into the sky leaves every health as it was.
            world.Run("look 0 -60", "attack", "wait 1");
            Assert.Equal(was, all.Select(c => c.GetHealth()).ToArray());
        }

        [Fact]
        public void StoneRaisesAWallWhereThePlayerLooksThatRisesStandsAndCrumbles()
        {
            using var world = new World();
            world.Set("Staff of Stone", "Seconds", 20f);
            Hold(world, "Staff of Stone");

            // Looking 20° down puts the aim on the ground 5 m ahead, where the log places the
            // wall.
            string log = world.Run("look 0 20", "attack", "wait 0.4");
            Assert.Contains("Staff of Stone: a wall 5 x 1 x 3 m at 0, 0, 5, stretched by 1.25, 1.13, 0.5; it stands for 20 s.", log);
            GameObject wall = Made("SkaStaffs_StoneWall");
            Assert.InRange(wall.transform.position.z, 4f, 5f);
            // The wall starts below ground and rises. After 1 s it stands at y -0.4 and blocks a
            // ray from the player's eyes.
            Assert.True(wall.transform.position.y < -1f);

            world.Run("wait 1");
            Assert.Equal(-0.4f, wall.transform.position.y, 0.01f);
            Assert.Contains(Physics.RaycastAll(world.Player.GetEyePoint(), Vector3.forward, 10f), hit => hit.collider.gameObject == wall);

            // At 18.4 s after the cast the wall still stands. At 21.4 s, past the 20 s set, it has
            // been destroyed, so Unity's bool check is false.
            world.Run("wait 17");
            Assert.True(wall);
            world.Run("wait 3");
            Assert.False(wall);
        }

        [Fact]
        public void StoneWithNoRockFromTheStartFindsNoRockToRaise()
        {
            // The first launch creates the config in a temporary root. The multiline regex then
            // points its "Rock" line at a rock that does not exist, and a second launch reads that
            // file at start.
            string root = Directory.CreateTempSubdirectory("staffs-stone-").FullName;
            World.Launch(root);
            string config = LoadTests.Config(root);
            File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), @"^Rock = .*$", "Rock = NoSuchRock", RegexOptions.Multiline));

            string output = World.Launch(root, "devcommands", "skastaffs give Staff of Stone", "equip Staff of Stone", "attack", "wait 1", "show");
            Assert.Contains("Staff of Stone: none of the rocks named in the settings (NoSuchRock) exists; the staff does nothing.", output);
            Assert.Contains("[message] The staff finds no rock to raise", output);
            Assert.DoesNotContain("SkaStaffs_StoneWall", output);
        }

        [Fact]
        public void HailFallsAfterItsDelayAndAFrozenEnemyNeitherMovesNorThinks()
        {
            using var world = new World();
            // A freeze chance of 100 makes the Greydwarf always freeze, so the freeze itself can
            // be tested.
            world.Set("Staff of Hail", "FreezeChance", 100f);
            Hold(world, "Staff of Hail");
            world.Run("spawn Greydwarf 1 3", "goto 0 -1", "look 0 40");
            Character greydwarf = Greydwarf();

            // One second after the cast the hail has not fallen yet: no damage. Within the next
            // 0.8 s it lands.
            world.Run("attack", "wait 1");
            Assert.Equal(120f, greydwarf.GetHealth());
            string log = world.Run("wait 0.8");
            Assert.Matches(@"Staff of Hail: the ice burst over 10 m; 1 enemy\(ies\) hit for \d+ frost, 1 frozen for 5 s \(Greydwarf\)\.", log);
            Assert.True(greydwarf.GetHealth() < 120f);
            Assert.Contains(greydwarf.GetSEMan().GetStatusEffects(), e => e.m_name == "Frozen solid");

            Vector3 at = greydwarf.transform.position;
            float health = world.Player.GetHealth();
            // The player steps right next to the frozen Greydwarf. For 3 s it neither moves nor
            // attacks.
            world.Run("goto 0 0.5", "wait 3");
            Assert.InRange(Vector3.Distance(greydwarf.transform.position, at), 0f, 0.01f);
            Assert.Equal(health, world.Player.GetHealth());

            // By now the 5 s freeze is over: its status effect is gone, and the Greydwarf strikes
            // the player.
            world.Run("wait 3");
            Assert.Empty(greydwarf.GetSEMan().GetStatusEffects());
            Assert.True(world.Player.GetHealth() < health);
        }

        [Fact]
        public void HailFreezesByChanceAndNeverBossesUnlessSet()
        {
            using var world = new World();
            world.Set("Staff of Hail", "FreezeChance", 0f);
            Hold(world, "Staff of Hail");
            world.Run("spawn Greydwarf 1 3", "goto 0 -1", "look 0 40");
            string log = world.Run("attack", "wait 2");
            Assert.Contains("1 enemy(ies) hit for", log);
            Assert.Contains("0 frozen for 5 s (Greydwarf).", log);

            // A second World tests a boss. Even with a 100% chance Eikthyr is not frozen, but it
            // still takes damage.
            using var boss = new World();
            boss.Set("Staff of Hail", "FreezeChance", 100f);
            Hold(boss, "Staff of Hail");
            boss.Run("spawn Eikthyr", "goto 0 -1", "look 0 40");
            log = boss.Run("attack", "wait 2");
            Assert.Contains("0 frozen for 5 s (Eikthyr).", log);
            Assert.True(All("Eikthyr")[0].GetHealth() < 500f);
        }

        [Fact]
        public void IllnessPoisonsTheEnemiesInItsCircleEvery2SecondsAndCountsIt()
        {
            using var world = new World();
            world.Set("Staff of Illness", "Seconds", 5f);
            Hold(world, "Staff of Illness");
            // Greydwarfs spawned from the origin and from z -20. The player ends at z -6, so both
            // are inside the 25 m circle. All(...)[1] is the one spawned from z -20.
            world.Run("spawn Greydwarf 1 3", "goto 0 -20", "spawn Greydwarf 1 3", "goto 0 -6");
            Character near = All("Greydwarf")[1];

            string log = world.Run("attack", "wait 1");
            Assert.Matches(@"Staff of Illness: a circle of 25 m for 5 s, \d+ poison every 2 s\.", log);
            float once = near.GetHealth();
            Assert.True(once < 120f);
            // One second after the first tick no new poison has landed. The next lands about 2 s
            // after the first.
            world.Run("wait 1");
            Assert.Equal(once, near.GetHealth());
            world.Run("wait 1");
            Assert.True(near.GetHealth() < once);

            log = world.Run("wait 3");
            // Six counts fits three ticks over 5 s on each of the two Greydwarfs.
            Assert.Contains("Staff of Illness: the circle is gone; it poisoned 6 time(s).", log);
        }

        [Fact]
        public void IllnessLeavesBossesWhenSetAndWhatIsOutsideTheCircle()
        {
            using var world = new World();
            world.Set("Staff of Illness", "PoisonBosses", false);
            world.Set("Staff of Illness", "Radius", 5f);
            world.Set("Staff of Illness", "Seconds", 1f);
            Hold(world, "Staff of Illness");
            // Eikthyr stands at the origin, outside the poison because PoisonBosses is off. The
            // Greydwarf is spawned from z -20, beyond the 5 m radius, so nothing is poisoned.
            world.Run("spawn Eikthyr", "goto 0 -20", "spawn Greydwarf 1 3", "goto 0 0");

            string log = world.Run("attack", "wait 1.5");
            Assert.Contains("Staff of Illness: the circle is gone; it poisoned 0 time(s).", log);
            Assert.Equal(500f, All("Eikthyr")[0].GetHealth());
            Assert.Equal(120f, Greydwarf().GetHealth());
        }

        [Fact]
        public void LifeGrowsTheAimedSaplingAndWithNoneSaysSo()
        {
            using var world = new World();
            Hold(world, "Staff of Life");
            world.Run("spawn Beech_Sapling");
            // The sapling lands 2 m in front of the player, where the staff aims.
            Assert.Equal(new Vector3(0f, 0f, 2f), Made("Beech_Sapling").transform.position);

            string log = world.Run("attack", "wait 0.7");
            Assert.Contains("Staff of Life: Beech_Sapling grew into Beech1 at 0, 0, 2.", log);
            Assert.Null(Made("Beech_Sapling"));
            Assert.Equal(new Vector3(0f, 0f, 2f), Made("Beech1").transform.position);
            // A successful growth wears the staff below 200 durability.
            float durability = world.Player.GetCurrentWeapon().m_durability;
            Assert.True(durability < 200f);

            // With nothing left to grow, the cast only shows a message and costs no durability.
            log = world.Run("attack", "wait 0.7");
            Assert.Contains("[message] No sapling there to grow", log);
            Assert.Equal(durability, world.Player.GetCurrentWeapon().m_durability);
        }

        [Fact]
        public void LifeSaysWhyASaplingCannotGrow()
        {
            using var world = new World();
            Hold(world, "Staff of Life");
            // At (3000, 3000) the biome is wrong for a beech. The reason is both shown to the
            // player and logged by name.
            string log = world.Run("goto 3000 3000", "spawn Beech_Sapling", "attack", "wait 0.7");
            Assert.Contains("[message] It cannot grow here: this is the wrong land for it", log);
            Assert.Contains("Staff of Life: Beech_Sapling was not grown: WrongBiome.", log);

            // A rock 3 m beyond the sapling leaves it no room to grow, so no Beech1 appears.
            log = world.Run("goto 0 100", "spawn Rock_3", "goto 0 97", "spawn Beech_Sapling", "look 0 30", "attack", "wait 0.7");
            Assert.Contains("[message] It cannot grow here: it needs more room", log);
            Assert.Null(Made("Beech1"));
        }

        [Fact]
        public void TheBoltAndTheStrikePassOverFriends()
        {
            using var world = new World();
            Hold(world, "Staff of Negative Energy");
            // The enemy is spawned from z 18, and the friend from z -3, which then stands first on
            // the aim line from z -6. Taming the friend makes the bolt pass over it and hit the
            // enemy behind.
            world.Run("goto 0 18", "spawn Greydwarf 1 3", "goto 0 -3", "spawn Greydwarf 1 3", "goto 0 -6");
            Character enemy = All("Greydwarf")[0], friend = All("Greydwarf")[1];
            friend.SetTamed(true);

            world.Run("attack", "wait 0.7");
            Assert.True(enemy.GetHealth() < 120f);
            Assert.Equal(120f, friend.GetHealth());

            // The enemy is far outside 8 m and the tamed one is skipped, so the strike counts no
            // enemies.
            string log = world.Run("secondary", "wait 0.4");
            Assert.Contains("the bolt from the sky hit 0 enemy(ies) within 8 m.", log);
            Assert.Equal(120f, friend.GetHealth());
        }
    }
}
