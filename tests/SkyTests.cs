/*
 * Tests for the sky and area staffs (Time, Storms, Clarity, Roses, Soul Lantern, Light, Night and
 * Sun), each run against a fresh World driven by console commands. A test sets staff options with
 * world.Set, runs commands and waits through world.Run, then checks the world directly: creature
 * speed and animator speed, weather and wind from EnvMan, mist particles, lights, day fraction and
 * the log text. The helpers at the top read that state. The timings in each test are sums of the
 * waits after a cast, measured against the durations the test configures.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>Jobs 14 to 17, 20, 25 and 28: Time, Storms and Clarity, Roses, Soul Lantern, Light, Night and Sun, and their messages.</summary>
    public class SkyTests
    {
        /// <summary>
        /// The active environment's name. The storm and clarity tests compare it with weather names
        /// such as "ThunderStorm", "Clear" or "Snow".
        /// </summary>
        private static string Weather => EnvMan.instance.GetCurrentEnvironment().m_name;

        /// <summary>
        /// Matches on a name prefix, so instance names with a suffix still count. The match is
        /// case-sensitive, so "Bow" does not also catch "bow_projectile".
        /// </summary>
        private static List<GameObject> Made(string name) => StandIn.SceneObjects.Where(o => o.name.StartsWith(name)).ToList();

        /// <summary>
        /// Horizontal speed only. The y component is dropped so that falling or settling does not
        /// count as walking.
        /// </summary>
        private static float Speed(Character c)
        {
            Vector3 v = c.GetComponent<Rigidbody>().linearVelocity;
            return new Vector3(v.x, 0f, v.z).magnitude;
        }

        /// <summary>
        /// The time bubble scales this value along with movement, so it is 1 at normal speed, 0.1
        /// when slowed and near 0 when stopped.
        /// </summary>
        private static float Anim(Character c) => c.GetComponent<Animator>().speed;

        /// <summary>A creature spawned 18 m behind the player (at z = -18), which walks toward it.</summary>
        private static Character Spawn(World world, string prefab, float x = 0f, float z = -20f)
        {
            // The player steps to (x, z) to spawn, then goes back to the origin so casts start
            // from there. The new creature is taken as the last entry of GetAllCharacters, which
            // relies on the newest character being listed last.
            world.Run($"goto {x} {z}", "spawn " + prefab, "goto 0 0");
            return Character.GetAllCharacters().Last();
        }

        /// <summary>
        /// SlowSeconds is 2, so the final "wait 2" plus the earlier "wait 0.5" puts the check 2.5 s
        /// after the cast, past the slow's end.
        /// </summary>
        [Fact]
        public void TimeSlowsAGreydwarfWalkingTowardThePlayerToATenthAndLetsItGoWhenTheBubbleEnds()
        {
            using var world = new World();
            world.Set("Staff of Time", "SlowSeconds", 2f);
            world.Run("devcommands", "skastaffs give Staff of Time", "equip Staff of Time");
            Character dwarf = Spawn(world, "Greydwarf");
            // Gives the Greydwarf half a second to start walking, so there is a real baseline
            // speed to compare the slowed speed with.
            world.Run("wait 0.5");
            float walking = Speed(dwarf);
            Assert.True(walking > 1f);

            world.Run("attack", "wait 0.5");
            Assert.Contains("Staff of Time: time at 10% within 30 m of the caster for 2 s.", world.Log);
            // The slowed speed must be a tenth of the recorded one to two decimal places. For
            // example, walking at 3.0 gives 0.30.
            Assert.Equal(walking * 0.1f, Speed(dwarf), 2);
            Assert.Equal(0.1f, Anim(dwarf), 3);

            world.Run("wait 2");
            Assert.Equal(walking, Speed(dwarf), 1);
            Assert.Equal(1f, Anim(dwarf));
        }

        /// <summary>
        /// The stop lasts 3 s. Cooldown 0 lets the secondary be cast again at the end, and
        /// FreezeBosses starts false so Eikthyr first keeps moving.
        /// </summary>
        [Fact]
        public void TimeStopHoldsAGreydwarfAndAnArrowButNotABossUnlessSetAndAllRunsAgainAfter()
        {
            using var world = new World();
            world.Set("Staff of Time", "StopSeconds", 3f);
            world.Set("Staff of Time", "FreezeBosses", false);
            world.Set("Staff of Time", "Cooldown", 0f);
            // The player spawns a bow, picks it up a step ahead and returns, so it can shoot an
            // arrow into the stopped bubble later. The pickup line in the output proves it holds
            // the bow.
            string picked = world.Run("devcommands", "spawn Bow", "wait 1", "goto 0 2", "pickup", "goto 0 0", "skastaffs give Staff of Time", "equip Staff of Time");
            Assert.Contains("[host] picked up Crude bow", picked);
            Character dwarf = Spawn(world, "Greydwarf");
            // Eikthyr stands 25 m away, inside the 30 m bubble. Only the boss exception keeps it
            // moving.
            Character boss = Spawn(world, "Eikthyr", 25f, 0f);

            world.Run("secondary", "wait 1");
            Assert.Contains("Staff of Time: time stopped within 30 m of the caster for 3 s, bosses excepted.", world.Log);
            Assert.Equal(0f, Speed(dwarf));
            Assert.True(Anim(dwarf) < 0.01f);
            Assert.True(Speed(boss) > 1f);
            Assert.Equal(1f, Anim(boss));

            // Facing 180 shoots back toward the Greydwarf behind the player.
            // Made("bow_projectile") must then find exactly one arrow, and its position must not
            // change over the next second.
            world.Run("equip Bow", "look 180", "attack", "wait 0.5");
            Vector3 arrow = Made("bow_projectile").Single().transform.position;
            world.Run("wait 1");
            Assert.Equal(arrow, Made("bow_projectile").Single().transform.position);
            // The Greydwarf's health is unchanged while the arrow hangs in the bubble.
            Assert.Equal(40f, dwarf.GetHealth());

            // The bubble ends: the Greydwarf walks and the arrow flies on into it.
            world.Run("wait 1.5");
            // The stop is over: the waits since the secondary add up to 1 + 0.5 + 1 + 1.5 = 4 s,
            // more than the 3 s set. The arrow has flown on into the Greydwarf and is gone.
            Assert.Empty(Made("bow_projectile"));
            Assert.True(dwarf.GetHealth() < 40f);
            Assert.Equal(1f, Anim(dwarf));
            Vector3 was = dwarf.transform.position;
            world.Run("wait 1");
            Assert.NotEqual(was, dwarf.transform.position);

            // With bosses allowed, the boss is held too.
            world.Set("Staff of Time", "FreezeBosses", true);
            // The boss is moved to 20 m so it is inside the bubble. The stop is then cast again,
            // now with FreezeBosses on, which the zero cooldown allows.
            boss.transform.position = new Vector3(20f, 0f, 0f);
            world.Run("equip Staff of Time", "secondary", "wait 1");
            Vector3 held = boss.transform.position;
            world.Run("wait 0.5");
            Assert.Equal(held, boss.transform.position);
            Assert.True(Anim(boss) < 0.01f);
        }

        /// <summary>
        /// The stop lasts 2 s, and PlayerShots off leaves the player's own arrows outside the hold.
        /// </summary>
        [Fact]
        public void TimeStopHoldsLooseBodiesTheLakeAndLooksButPlayersShotsOnlyIfSet()
        {
            using var world = new World();
            world.Set("Staff of Time", "StopSeconds", 2f);
            world.Set("Staff of Time", "PlayerShots", false);
            // The first bow is picked up, so only a second bow dropped from 20 m high is left
            // loose. The stop is cast while that bow is still in the air.
            world.Run("devcommands", "goto 60 60", "spawn Bow", "wait 1", "goto 60 62", "pickup", "skastaffs give Staff of Time",
                      "goto 60 60 20", "spawn Bow", "goto 60 60", "equip Staff of Time", "secondary", "wait 1");
            // The bow picked up earlier is no longer a scene object, so this finds only the
            // falling one.
            GameObject falling = Made("Bow").Single();
            Material water = Object.FindObjectsByType<WaterVolume>(FindObjectsSortMode.None).Single().m_waterSurface.material;
            // Records the bow's height and the water shader's time. Both must stay frozen while
            // the stop lasts.
            float height = falling.transform.position.y, clock = water.GetFloat("_WaterTime");
            // The particles of the bubble itself. The stop sets their simulation speed to 0 and
            // puts it back to 1 afterwards.
            ParticleSystem motes = Made("SkaStaffs_rising").Single().GetComponent<ParticleSystem>();
            world.Run("equip Bow", "attack", "wait 0.5");

            Assert.True(height > 15f);
            Assert.Equal(height, falling.transform.position.y);
            Assert.Equal(clock, water.GetFloat("_WaterTime"));
            Assert.Equal(0f, motes.main.simulationSpeed);
            // A player's arrow is not held when PlayerShots is off: it is far beyond the bubble already.
            Assert.True(Vector3.Distance(Made("bow_projectile").Single().transform.position, world.Player.transform.position) > 5f);

            // The waits after the cast add up to 1 + 0.5 + 3 = 4.5 s, past the 2 s stop. By then
            // the bow has landed near y 0.1 and the water clock has caught up with Time.time to
            // within 0.1 s.
            world.Run("wait 3");
            Assert.Equal(0.1f, falling.transform.position.y, 0.05f);
            Assert.Equal(Time.time, water.GetFloat("_WaterTime"), 0.1f);
            Assert.Equal(1f, motes.main.simulationSpeed);
        }

        /// <summary>
        /// The storm lasts 8 s, with a bolt about every second.
        /// </summary>
        [Fact]
        public void StormsHoldsThunderWindAndBoltsNearItsCasterAndGivesTheWeatherBack()
        {
            using var world = new World();
            world.Set("Staff of Storms", "Seconds", 8f);
            world.Set("Staff of Storms", "LightningEvery", 1f);
            world.Run("devcommands", "skastaffs give Staff of Storms", "equip Staff of Storms", "attack", "wait 0.5");
            Assert.Contains("Staff of Storms: weather set to 'ThunderStorm' in the Meadows.", world.Log);
            Assert.Equal("ThunderStorm", Weather);
            Assert.Equal(1f, EnvMan.instance.GetWindIntensity());
            // Samples 15 times, 0.2 s apart (3 s in all), and keeps the highest count of bolts
            // that carry a Light. Bolts come and go, so a single sample could miss them. Passing
            // the Light as the Count predicate uses Unity's implicit bool conversion.
            int bolts = 0;
            for (int i = 0; i < 15; i++)
            {
                world.Run("wait 0.2");
                bolts = Mathf.Max(bolts, Made("SkaStaffs_bolt").Count(b => b.GetComponentInChildren<Light>()));
            }
            Assert.True(bolts > 0);

            // 500 m away, the casting spot's weather no longer applies: the default "Clear" and a
            // wind of 0.25 come back. The storm returns once the player walks back.
            world.Run("goto 500 0", "wait 1.2");
            Assert.Equal("Clear", Weather);
            Assert.Equal(0.25f, EnvMan.instance.GetWindIntensity());
            world.Run("goto 0 0", "wait 1.2");
            Assert.Equal("ThunderStorm", Weather);

            // The waits since the cast add up to 0.5 + 3 + 1.2 + 1.2 + 4 = 9.9 s, past the 8 s
            // set, so the storm has ended and the weather is handed back.
            world.Run("wait 4");
            Assert.Contains("Staff of Storms: its weather is over.", world.Log);
            Assert.Equal("Clear", Weather);
            Assert.Equal(0.25f, EnvMan.instance.GetWindIntensity());
        }

        [Fact]
        public void StormsPicksItsWeatherByBiomeClaritySetsClearAndBothAreRefusedAbove3000m()
        {
            using var world = new World();
            world.Run("devcommands", "skastaffs give Staff of Storms", "skastaffs give Staff of Clarity");
            // At a height of 3500 m both staffs refuse to cast, each with its own message. No "was
            // called" line appears, and the player gets no status effect from either attempt.
            string refused = world.Run("equip Staff of Clarity", "goto 0 0 3500", "attack", "wait 0.7",
                                       "equip Staff of Storms", "goto 0 0 3500", "attack", "wait 0.7");
            Assert.Contains("There is no sky to clear from here", refused);
            Assert.Contains("There is no sky to call a storm from here", refused);
            Assert.DoesNotContain("was called", refused);
            Assert.Empty(world.Player.GetSEMan().GetStatusEffects());

            // The zero cooldown and a refill of eitr let the storm be cast twice in a row at the
            // cold spot.
            world.Set("Staff of Storms", "Cooldown", 0f);
            world.Player.AddEitr(1000f);
            // At (3000, 3000) the storm uses the cold weather, "SnowStorm". The next cast names a
            // cold weather that does not exist and gets "ThunderStorm" instead.
            world.Run("goto 3000 3000", "attack", "wait 1.2");
            Assert.Equal("SnowStorm", Weather);
            // A cold weather the game does not have falls back to the thunder.
            world.Set("Staff of Storms", "ColdWeather", "NoSuchWeather");
            world.Run("attack", "wait 1.2");
            Assert.Equal("ThunderStorm", Weather);

            // At (-3000, 3000) the log names the Mistlands, and Clarity sets "Clear" there.
            world.Run("goto -3000 3000", "equip Staff of Clarity", "attack", "wait 1.2");
            Assert.Contains("Staff of Clarity: weather set to 'Clear' in the Mistlands.", world.Log);
            Assert.Equal("Clear", Weather);
        }

        /// <summary>
        /// The circle gives 200 health over 10 s, which is 20 per second. Starting from 40, the
        /// player reaches 60 after one tick and 80 after two, then is capped at 100. The log
        /// reports 60 given, that is 100 - 40.
        /// </summary>
        [Fact]
        public void RosesHealsAHurtPlayerOnceASecondAndLogsWhatItGave()
        {
            using var world = new World();
            world.Run("devcommands", "skastaffs give Staff of Roses", "equip Staff of Roses");
            world.Player.SetHealth(40f);
            // Half a second after the cast no tick has come yet, so health is still 40.
            world.Run("attack", "wait 0.5");
            Assert.Contains("Staff of Roses: a healing circle of 12 m, 200 health over 10 s.", world.Log);
            Assert.Equal(40f, world.Player.GetHealth());
            world.Run("wait 1");
            Assert.Equal(60f, world.Player.GetHealth(), 1);
            world.Run("wait 1");
            Assert.Equal(80f, world.Player.GetHealth(), 1);
            world.Run("wait 9");
            Assert.Equal(100f, world.Player.GetHealth());
            Assert.Contains("Staff of Roses: the circle gave 60 health here.", world.Log);
            // After 0.5 + 1 + 1 + 9 = 11.5 s the 10 s circle has ended and its object is gone.
            Assert.Empty(Made("SkaStaffs_roses"));
        }

        [Fact]
        public void SoulLanternPushesTheMistOutOfItsRadiusInTheMistlandsOnly()
        {
            using var world = new World();
            world.Set("Soul Lantern Staff", "Radius", 30f);
            world.Set("Soul Lantern Staff", "Cooldown", 0f);
            world.Run("devcommands", "skastaffs give Soul Lantern Staff", "equip Soul Lantern Staff", "goto -3000 3000", "wait 0.5");
            ParticleSystem mist = ParticleMist.instance.m_ps;
            // Counts the mist particles closer than r to the player. It copies the live particles
            // out of the system first, because they can only be read through GetParticles.
            int Within(float r)
            {
                var all = new ParticleSystem.Particle[mist.particleCount];
                mist.GetParticles(all, all.Length);
                return all.Count(p => Vector3.Distance(p.position, world.Player.transform.position) < r);
            }
            // Checks the mist is really around the player before the cast, so the later counts
            // show a change.
            Assert.True(Within(20f) > 50);

            world.Run("attack", "wait 1");
            Assert.Contains("mist cleared for 30 m for 60 s, moving with", world.Log);
            Assert.Contains("pushed back over 3 s.", world.Log);
            // One second into the 3 s push, the centre is thinner than the edge.
            Assert.True(Within(10f) < Within(30f));
            world.Run("wait 3");
            // After the push ends, nothing is left inside 29 m (just under the 30 m radius), but
            // mist still exists further out.
            Assert.Equal(0, Within(29f));
            Assert.True(mist.particleCount > 0);

            // At the origin there is no mist to clear, and the staff says so.
            world.Run("goto 0 0", "wait 1", "attack", "wait 1");
            Assert.Contains("mist in the air not found (none here, or not the Mistlands).", world.Log);
        }

        /// <summary>
        /// The beacon lasts 6 s. Intensity rises to 1.5, holds, then fades before the beacon is
        /// removed.
        /// </summary>
        [Fact]
        public void LightHangsABeaconAboveThePlayerThatBrightensHoldsFadesAndGoes()
        {
            using var world = new World();
            world.Set("Staff of Light", "Seconds", 6f);
            world.Run("devcommands", "skastaffs give Staff of Light", "equip Staff of Light", "attack", "wait 0.5");
            // Finds the beacon among the player's child lights by its name prefix. SingleOrDefault
            // returns null once the beacon is destroyed.
            Light Beacon() => world.Player.GetComponentsInChildren<Light>().SingleOrDefault(l => l.name.StartsWith("SkaStaffs_beacon"));
            // The beacon hangs 15 m above the player standing at the origin.
            Assert.Equal(new Vector3(0f, 15f, 0f), Beacon().transform.position);
            float rising = Beacon().intensity;
            Assert.InRange(rising, 0.01f, 1.4f);
            world.Run("wait 1");
            Assert.Equal(1.5f, Beacon().intensity);
            Assert.Contains("light SkaStaffs_beacon_", world.Run("show"));
            // At 4.5 s after the cast the beacon is fading. At 6.5 s it has been removed.
            world.Run("wait 3");
            Assert.InRange(Beacon().intensity, 0.01f, 1.4f);
            world.Run("wait 2");
            Assert.Null(Beacon());
        }

        /// <summary>
        /// A night of 8 s. The sky fades from the world's time down to midnight, holds there, then
        /// fades back.
        /// </summary>
        [Fact]
        public void NightFadesToMidnightAndBackAndSunToNoonButNotIndoors()
        {
            using var world = new World();
            world.Set("Staff of Night", "Seconds", 8f);
            world.Run("devcommands", "skastaffs give Staff of Night", "skastaffs give Staff of Sun", "equip Staff of Night", "attack", "wait 1.5");
            float fading = EnvMan.instance.GetDayFraction();
            // 1.5 s in, the day fraction is falling from 0.3 toward 0. The log writes 0.3 as 0.3 ×
            // 24 = 7.2 h.
            Assert.InRange(fading, 0.01f, 0.29f);
            Assert.Contains("Staff of Night: the sky here turns from 7.2 h to midnight.", world.Log);
            world.Run("wait 5");
            Assert.Equal(0f, EnvMan.instance.GetDayFraction());
            // The waits since the cast add up to 1.5 + 5 + 8 = 14.5 s, past the 8 s night, so the
            // sky is back at the world's 0.3.
            world.Run("wait 8");
            Assert.Contains("Staff of Night: the sky here is the world's own again.", world.Log);
            Assert.Equal(0.3f, EnvMan.instance.GetDayFraction(), 0.01f);

            world.Run("equip Staff of Sun", "attack", "wait 6");
            Assert.Equal(0.5f, EnvMan.instance.GetDayFraction());
            // Walking 400 m away leaves the Sun's area, so the day fraction there is the world's
            // own 0.3.
            world.Run("goto 400 0", "wait 6");
            Assert.Equal(0.3f, EnvMan.instance.GetDayFraction(), 0.01f);

            // The Night staff is refused at 3500 m height with its own message.
            Assert.Contains("There is no sky to darken from here", world.Run("equip Staff of Night", "goto 0 0 3500", "attack", "wait 1"));
        }

        /// <summary>
        /// Time is cast twice (attack and secondary), which needs the zero cooldown. The Deer and
        /// sapling spawned first give the creature and sapling staffs a target.
        /// </summary>
        [Fact]
        public void EveryMessageACastSendsIsReceivedAndShown()
        {
            using var world = new World();
            world.Set("Staff of Time", "Cooldown", 0f);
            world.Run("devcommands", "skastaffs give all", "goto 0 -8", "spawn Deer", "goto 0 0", "spawn Beech_Sapling");
            var casts = new (string Staff, string Attack, string Shows)[]
            {
                ("Staff of Negative Energy", "attack", "SkaStaffs_bolt"), ("Staff of Negative Energy", "secondary", "SkaStaffs_ring"),
                ("Staff of Life", "attack", "SkaStaffs_ring"), ("Staff of Golem", "attack", "SkaStaffs_ring"),
                ("Staff of Release", "attack", "SkaStaffs_burst"), ("Staff of Storms", "attack", "ThunderStorm"),
                ("Staff of Clarity", "attack", "SkaStaffs_ring"), ("Staff of Roses", "attack", "SkaStaffs_roses"),
                ("Soul Lantern Staff", "attack", "SkaStaffs_ring"), ("Staff of Force", "attack", "SkaStaffs_ring"),
                ("Staff of Light", "attack", "SkaStaffs_beacon"), ("Staff of Stone", "attack", "SkaStaffs_ring"),
                ("Staff of Gravity", "attack", "SkaStaffs_gravity"), ("Staff of Darkness", "attack", "SkaStaffs_burst"),
                ("Staff of Peace", "attack", "SkaStaffs_ring"), ("Staff of Illness", "attack", "SkaStaffs_ring"),
                ("Staff of Night", "attack", "SkaStaffs_ring"), ("Staff of Sun", "attack", "SkaStaffs_ring"),
                ("Staff of Hail", "attack", "SkaStaffs_ring"), ("Staff of Time", "attack", "SkaStaffs_ring"), ("Staff of Time", "secondary", "SkaStaffs_ring"),
            };
            foreach (var cast in casts)
            {
                // Snapshots the scene so that only the objects this cast creates are compared with
                // the expected name.
                HashSet<GameObject> before = StandIn.SceneObjects.ToHashSet();
                world.Player.AddEitr(1000f);
                // Eitr is refilled before every cast so no staff fails for want of it. Hail gets 1
                // s instead of 0.3 s, since its ice does not appear at once.
                world.Run("equip " + cast.Staff, cast.Attack, cast.Staff.EndsWith("Hail") ? "wait 1" : "wait 0.3");
                // What a cast shows can be a new scene object, a light on the player (the beacon)
                // or the weather name (the storm), so all three are searched for the expected
                // prefix.
                IEnumerable<string> shown = StandIn.SceneObjects.Where(o => !before.Contains(o)).Select(o => o.name)
                    .Concat(world.Player.GetComponentsInChildren<Light>().Select(l => l.name)).Append(Weather);
                Assert.True(shown.Any(name => name.StartsWith(cast.Shows)), $"{cast.Staff} ({cast.Attack}) showed {string.Join(", ", shown)}");
                // The extra half second lets each cast finish before the next snapshot.
                world.Run("wait 0.5");
            }
            // No message from any of the casts may have failed to read.
            Assert.DoesNotContain("could not be read", world.Log);
        }
        /// <summary>
        /// A 20 s slow and a 1 s stop, with cooldown 0 so the stop can follow the slow at once.
        /// </summary>
        [Fact]
        public void TimeBubbleTravelsWithItsCasterSparesPlayersAndWhatIsBeyondItAndANewCastReplacesTheOld()
        {
            using var world = new World();
            world.Set("Staff of Time", "SlowSeconds", 20f);
            world.Set("Staff of Time", "StopSeconds", 1f);
            world.Set("Staff of Time", "Cooldown", 0f);
            world.Run("devcommands", "skastaffs give Staff of Time", "equip Staff of Time");
            // The Greydwarf starts at z -48, beyond the 30 m bubble, so it is not slowed at first.
            // The player's own animator stays at 1 as well.
            Character dwarf = Spawn(world, "Greydwarf", 0f, -48f);
            world.Run("attack", "wait 0.8");
            Assert.Equal(1f, Anim(dwarf));
            Assert.Equal(1f, world.Player.GetComponent<Animator>().speed);

            // At z -30 the caster is close enough that the Greydwarf falls inside the bubble,
            // which moved with the caster, and is slowed.
            world.Run("goto 0 -30", "wait 0.1");
            Assert.Equal(0.1f, Anim(dwarf), 3);

            // The stop replaces the slow, so when it is over the world runs at full speed.
            world.Run("secondary", "wait 0.5");
            Assert.True(Anim(dwarf) < 0.01f);
            // The stop ended after 1 s and the 20 s slow does not come back, so the Greydwarf's
            // animator is at 1, not 0.1.
            world.Run("wait 1");
            Assert.Equal(1f, Anim(dwarf));
        }

        /// <summary>
        /// With FullWind off the wind stays at 0.25, and with ExtraLightning off no bolts appear
        /// over 10 × 0.2 = 2 s, although LightningEvery is 0.5.
        /// </summary>
        [Fact]
        public void StormWithoutWindOrLightningAndClarityWithAWeatherTheGameLacks()
        {
            using var world = new World();
            world.Set("Staff of Storms", "FullWind", false);
            world.Set("Staff of Storms", "ExtraLightning", false);
            world.Set("Staff of Storms", "LightningEvery", 0.5f);
            world.Set("Staff of Clarity", "Weather", "NoSuchWeather");
            world.Run("devcommands", "skastaffs give Staff of Storms", "skastaffs give Staff of Clarity", "equip Staff of Storms", "attack");
            for (int i = 0; i < 10; i++)
            {
                world.Run("wait 0.2");
                Assert.Empty(Made("SkaStaffs_bolt"));
            }
            Assert.Equal("ThunderStorm", Weather);
            Assert.Equal(0.25f, EnvMan.instance.GetWindIntensity());

            // Clarity asks for a weather the game does not have. The call is logged, but no
            // "weather set" line follows, and the cold spot keeps its own "Snow".
            world.Run("goto 3000 3000", "equip Staff of Clarity", "attack", "wait 1.5");
            Assert.Contains("Staff of Clarity: clear weather was called", world.Log);
            Assert.DoesNotContain("Staff of Clarity: weather set", world.Log);
            Assert.Equal("Snow", Weather);
        }

        /// <summary>
        /// Everyone starts at half health. Only the tamed skeleton (4 m one way) and the player may
        /// be healed, not the wild Deer (4 m the other way).
        /// </summary>
        [Fact]
        public void RosesHealsTamedCreaturesInsideButNotWildOnesNorThePlayerOutside()
        {
            using var world = new World();
            world.Run("devcommands", "skastaffs give Staff of Roses", "equip Staff of Roses", "look 90");
            Character tamed = Spawn(world, "Skeleton_Friendly", 0f, 4f), wild = Spawn(world, "Deer", 0f, -4f);
            foreach (Character c in new[] { tamed, wild, world.Player }) { c.SetHealth(c.GetMaxHealth() / 2f); }
            world.Run("attack", "wait 1.5");
            Assert.True(tamed.GetHealth() > tamed.GetMaxHealth() / 2f);
            Assert.Equal(wild.GetMaxHealth() / 2f, wild.GetHealth());
            float health = world.Player.GetHealth();
            // The player started at half health and has been healed above 50.
            Assert.True(health > 50f);
            // 20 m away is outside the 12 m circle, so the player's health no longer changes.
            world.Run("goto 20 0", "wait 2");
            Assert.Equal(health, world.Player.GetHealth());
        }

        /// <summary>
        /// PushSeconds 0 removes the mist at once instead of pushing it, and Seconds 2 lets it
        /// return 2.8 s after the cast.
        /// </summary>
        [Fact]
        public void SoulLanternWithoutPushTimeClearsTheMistAtOnceAndItComesBackAfter()
        {
            using var world = new World();
            world.Set("Soul Lantern Staff", "PushSeconds", 0f);
            world.Set("Soul Lantern Staff", "Seconds", 2f);
            world.Run("devcommands", "skastaffs give Soul Lantern Staff", "equip Soul Lantern Staff", "goto -3000 3000", "wait 0.5");
            world.Run("attack", "wait 0.3");
            Assert.Contains("mist in the air removed.", world.Log);
            Assert.Equal(0, ParticleMist.instance.m_ps.particleCount);
            world.Run("wait 2.5");
            Assert.True(ParticleMist.instance.m_ps.particleCount > 0);
        }

        [Fact]
        public void NightGoesToTheNearerMidnightAndGivesTheSkyBackIndoors()
        {
            using var world = new World();
            // The cast comes after a 400 s wait. The log reads 12.5 h, a fraction near 0.52, and
            // from there the nearer midnight is the end of the day, so the fraction goes to 1, not
            // 0.
            world.Run("devcommands", "skastaffs give Staff of Night", "equip Staff of Night", "wait 400", "attack", "wait 6");
            Assert.Contains("the sky here turns from 12.5 h to midnight.", world.Log);
            Assert.Equal(1f, EnvMan.instance.GetDayFraction());
            // Above 3500 m the sky is given back: the world's own fraction, about 0.52.
            world.Run("goto 0 0 3500", "wait 6");
            Assert.Equal(0.52f, EnvMan.instance.GetDayFraction(), 0.01f);

            // Back under the night, another player calls the sun 400 m away: that call replaces this one, and the
            // sky here is the world's own again.
            world.Run("goto 0 0", "wait 6");
            Assert.Equal(1f, EnvMan.instance.GetDayFraction());
            var call = new ZPackage();
            // The first field is the int value of the "Sun" member of the nested enum
            // Staffs.Net+Kind, found by reflection. A position and a float follow, in the order
            // the routed call reads them.
            call.Write((int)System.Enum.Parse(typeof(Staffs.StaffsPlugin).Assembly.GetType("Staffs.Net+Kind"), "Sun"));
            call.Write(new Vector3(400f, 0f, 0f));
            call.Write(120f);
            ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "PridaNia_Ability", call);
            world.Run("wait 1");
            // The Sun call at (400, 0, 0) replaced the night here, so the sky is the world's
            // again. The 0.53 is 0.52 plus the time passed since.
            Assert.Equal(0.53f, EnvMan.instance.GetDayFraction(), 0.01f);
        }
    }
}
