/*
 * Keeps the time-slowing and time-stopping bubbles that players cast, and applies them to
 * everything near them on each client. Begin sends a cast over the network, and Receive stores it
 * in s_casts, one per caster. Update rebuilds s_bubbles from the live casts every frame, moving
 * each bubble with its living caster. The Harmony patches on the game's update loops, speed mods,
 * projectiles and water read only s_bubbles, through At, For, Within and ShotFactor, and scale the
 * delta or speed each thing gets. FixedUpdate handles rigidbodies and Looks handles particles,
 * loose animators and sounds; the dictionaries keep original values so that each thing is put back
 * once the list empties or no longer covers it.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Staffs
{
    /// <summary>
    ///     While the Staff of Time is up, the world round its caster runs slowly, or stands still.
    ///
    ///     <para>
    ///         Most of what moves in Valheim is ticked from a few central loops in <c>MonoUpdatersExtra</c>, so the
    ///         slow is applied there, scaling the delta each consumer is given:
    ///     </para>
    ///
    ///     <list type="bullet">
    ///         <item><c>UpdateAI</c>   - the thinking of every creature.</item>
    ///         <item><c>CustomFixedUpdate</c>   - characters, area effects, fish and birds.</item>
    ///         <item><c>CustomUpdate</c>    - smoke.</item>
    ///         <item><c>SEMan.ApplyStatusEffectSpeedMods</c>   - how fast a creature walks and runs.</item>
    ///         <item><c>Projectile.FixedUpdate</c> - a shot coasts slowly while it is in the bubble, and is put back
    ///             the instant it leaves. See <see cref="TimeBubble.Projectile_FixedUpdate_Patch"/>.</item>
    ///         <item><c>WaterVolume.UpdateMaterials</c> - the surface's ripples, driven by the <c>_WaterTime</c>
    ///             shader value.</item>
    ///     </list>
    ///     <para>
    ///         The <b>physics</b> is done here on the physics clock — a creature by countering part of its gravity
    ///         (or pinning it when time stands still), and a loose body by scaling its velocity and gravity.
    ///         Particles, animators and sounds near the camera are slowed by <see cref="Looks"/>.
    ///     </para>
    ///     <para>What the bubble does NOT touch:</para>
    ///     <list type="bullet">
    ///         <item>its own caster, or another player;</item>
    ///         <item>bosses, unless the settings allow it.</item>
    ///     </list>
    /// </summary>
    internal static class TimeBubble
    {
        /// <summary>
        /// Casts as received, one per caster. They last across frames and are dropped once
        /// Time.time reaches their Ends.
        /// </summary>
        private static readonly List<Cast> s_casts = new List<Cast>();
        /// <summary>
        /// Rebuilt from s_casts on every Update. Every patch and helper reads only this list, so
        /// when it is empty nothing in the world is slowed.
        /// </summary>
        private static readonly List<Bubble> s_bubbles = new List<Bubble>();

        /// <remarks>A <c>Field</c>+<c>GetValue</c> is a hashtable lookup and a boxing per enemy per refresh;
        /// the <c>FieldRef</c> is a raw read.</remarks>
        private static readonly AccessTools.FieldRef<BaseAI, Character> s_aiCharacter = AccessTools.FieldRefAccess<BaseAI, Character>("m_character");

        /// <remarks>An animator's speed as the game set it, and the speed the bubble last set it to: a speed that
        /// is not ours is a change of the game's and is taken as the new one.</remarks>
        private sealed class Tempo
        {
            /// <summary>
            /// The animator this record slowed. ReleaseTempo restores it through this reference
            /// without going back through the character.
            /// </summary>
            public Animator Animator;
            public float GameSpeed = 1f;
            /// <summary>
            /// -1 means the bubble has not set a speed yet. Every check tests SetSpeed &gt; 0
            /// first, so a fresh record never counts as matching the animator's speed.
            /// </summary>
            public float SetSpeed = -1f;
        }

        /// <summary>A body slowed or frozen while its bubble lasts.</summary>
        private sealed class HeldBody
        {
            public Rigidbody Body;
            /// <summary>
            /// The constraints from before freezing, which Unpin and Free put back.
            /// </summary>
            public RigidbodyConstraints Constraints;
            public bool Frozen;
            /// <summary>
            /// Velocity and Spin are stored at full speed, with the applied factor divided out,
            /// while the body is frozen.
            /// </summary>
            public Vector3 Velocity;
            public Vector3 Spin;
            /// <summary>
            /// The factor currently baked into the body's velocity; 1 means the velocity is
            /// untouched.
            /// </summary>
            public float Applied = 1f;
        }

        /// <remarks>The factor a shot's velocity and gravity were last scaled by.</remarks>
        private sealed class HeldShot
        {
            /// <summary>
            /// Starts at 1, so the first rescale by a factor f uses the ratio f / 1.
            /// </summary>
            public float Applied = 1f;
        }

        /// <summary>
        ///     A lake's own water clock: it advances by the slowed delta while a bubble covers it, and catches up
        ///     with the global clock once it no longer does.
        /// </summary>
        private sealed class HeldWater
        {
            /// <summary>
            /// The value written to the lake's shader in place of the global clock.
            /// </summary>
            public float Time;
            /// <summary>
            /// The global clock at the previous update; the difference from it is this update's
            /// delta.
            /// </summary>
            public float LastGlobal;
        }

        /// <summary>
        /// False whenever Update found no live casts, and also when it cleared the list because the
        /// other mod holds time.
        /// </summary>
        public static bool Active { get { return s_bubbles.Count > 0; } }

        /// <summary>
        /// One record per character whose animator the bubble has slowed.
        /// </summary>
        private static readonly Dictionary<Character, Tempo> s_tempo = new Dictionary<Character, Tempo>();

        /// <summary>
        /// Owned creatures the bubble has slowed or pinned, keyed by character.
        /// </summary>
        private static readonly Dictionary<Character, HeldBody> s_creatures = new Dictionary<Character, HeldBody>();
        /// <summary>
        /// Loose rigidbodies found by FindBodies, keyed by body.
        /// </summary>
        private static readonly Dictionary<Rigidbody, HeldBody> s_bodies = new Dictionary<Rigidbody, HeldBody>();
        /// <summary>
        /// A shared buffer for OverlapSphereNonAlloc. A sphere that holds more colliders than this
        /// reports only the first 1024.
        /// </summary>
        private static readonly Collider[] s_hits = new Collider[1024];

        private static readonly Dictionary<Projectile, HeldShot> s_shots = new Dictionary<Projectile, HeldShot>();
        /// <summary>
        /// The projectile's private velocity and owner, read and written by ref with no boxing.
        /// </summary>
        private static readonly AccessTools.FieldRef<Projectile, Vector3> s_shotVelocity = AccessTools.FieldRefAccess<Projectile, Vector3>("m_vel");
        private static readonly AccessTools.FieldRef<Projectile, Character> s_shotOwner = AccessTools.FieldRefAccess<Projectile, Character>("m_owner");

        private static readonly Dictionary<WaterVolume, HeldWater> s_water = new Dictionary<WaterVolume, HeldWater>();

        /// <summary>
        /// The game's static water clock, read by reflection. If it is not found this is null, and
        /// the water patch then leaves every lake to the game.
        /// </summary>
        private static readonly FieldInfo s_waterTime = AccessTools.Field(typeof(WaterVolume), "s_waterTime");

        /// <summary>
        /// The shader property id, looked up once rather than by name on every write.
        /// </summary>
        private static readonly int s_waterTimeId = Shader.PropertyToID("_WaterTime");

        /// <summary>
        /// The Time.time after which FindBodies scans for loose bodies again.
        /// </summary>
        private static float s_nextScan;
        /// <summary>
        /// The Time.time after which destroyed shots are purged from s_shots again.
        /// </summary>
        private static float s_nextShotTidy;

        /// <summary>
        /// A cast as received. Factor 0 means time stops, and Ends is an absolute Time.time on this
        /// client.
        /// </summary>
        private sealed class Cast
        {
            public long Caster;
            public Vector3 Centre;
            public float Radius;
            public float Factor;
            public float Ends;
            public bool Bosses;
            public bool PlayerShots;
        }

        #region Lifetime
        public static bool CastSlow(Player player)
        {
            return Begin(player, false);
        }

        public static bool CastStop(Player player)
        {
            return Begin(player, true);
        }

        /// <summary>
        /// Reads the settings and sends the cast. Nothing here adds to s_casts; only Receive does
        /// that.
        /// </summary>
        private static bool Begin(Player player, bool stop)
        {
            long caster = player.GetPlayerID();
            Vector3 centre = player.transform.position;
            float radius = stop ? Settings.TimeStopRadius.Value : Settings.TimeSlowRadius.Value;
            float seconds = stop ? Settings.TimeStopSeconds.Value : Settings.TimeSlowSeconds.Value;
            // A slow setting of 25 gives 0.25, 0 is clamped up to 0.01, and 150 is clamped down to
            // 0.99. A slow therefore never turns into a stop or into no effect, and only a stop
            // uses 0.
            float factor = stop ? 0f : Mathf.Clamp(Settings.TimeSlowSpeed.Value / 100f, 0.01f, 0.99f);
            bool bosses = Settings.TimeBosses.Value;
            bool shots = Settings.TimePlayerShots.Value;

            // The values are written in this order: caster, centre, radius, seconds, factor,
            // bosses, shots. They must be read back in the same order to match Receive's
            // parameters.
            Net.Send(
                stop ? Net.Kind.TimeStop : Net.Kind.TimeSlow,
                package =>
                {
                    package.Write(caster);
                    package.Write(centre);
                    package.Write(radius);
                    package.Write(seconds);
                    package.Write(factor);
                    package.Write(bosses);
                    package.Write(shots);
                });

            player.Message(MessageHud.MessageType.Center, stop ? "Time stands still round you" : "The world slows to a crawl round you", 0, null, false);

            StaffsPlugin.Log.LogInfo(stop
                ? $"Staff of Time: time stopped within {radius:0} m of the caster for {seconds:0} s{(bosses ? "" : ", bosses excepted")}."
                : $"Staff of Time: time at {factor * 100f:0.#}% within {radius:0} m of the caster for {seconds:0} s{(bosses ? "" : ", bosses excepted")}.");

            return true;
        }

        /// <summary>
        /// Builds a cast from the network values and plays the visuals at its ground point.
        /// </summary>
        public static void Receive(long caster, Vector3 at, float radius, float seconds, float factor, bool bosses, bool shots)
        {
            // A cast with zero or negative radius or duration is ignored and shows no effects.
            if (radius <= 0f || seconds <= 0f)
            {
                return;
            }

            // Any earlier cast by the same caster is replaced, so one caster holds at most one
            // bubble. A new stop therefore overrides a running slow.
            s_casts.RemoveAll(cast => cast.Caster == caster);
            // Ends is counted from this client's clock, so each client times the duration itself.
            s_casts.Add(new Cast { Caster = caster, Centre = at, Radius = radius, Factor = factor, Ends = Time.time + seconds, Bosses = bosses, PlayerShots = shots });

            // Null if the caster is not loaded on this client. The long ring is then given no
            // transform to follow.
            Player player = Player.GetAllPlayers().FirstOrDefault(p => p && p.GetPlayerID() == caster);

            Vector3 ground = Vfx.OnGround(at);
            // Factor 0, a stop, uses the ice colour; any slow uses a pale blue.
            Color colour = factor <= 0f ? Vfx.Ice : new Color(0.75f, 0.9f, 1f);

            // A short flash at the cast, then a ring that travels with the caster for as long as the bubble lasts.
            GroundRing.Spawn(ground, radius, 1.4f, colour, 0.8f, 0.9f, null);
            // This ring lasts for the whole bubble.
            GroundRing.Spawn(ground, radius, seconds, colour, 0.25f, 0f, player ? player.transform : null);
            Vfx.RisingLights(ground, Mathf.Min(radius, 6f), 1.5f, colour, 50f);
            Vfx.PlayGameEffect(Settings.TimeEffects.Value, ground, Quaternion.identity, 12f);
        }

        /// <summary>
        /// Clears only the casts and bubbles. Held bodies, animators, shots and water then go back
        /// on their own next FixedUpdate, Looks.Update and patch call, since each of them restores
        /// its state once s_bubbles is empty.
        /// </summary>
        public static void Reset()
        {
            s_casts.Clear();
            s_bubbles.Clear();
        }
        #endregion

        #region The bookkeeping
        /// <summary>
        /// Runs every frame. s_bubbles is emptied first, so a frame with no live cast leaves no
        /// bubble behind.
        /// </summary>
        public static void Update()
        {
            s_bubbles.Clear();

            if (s_casts.Count > 0)
            {
                // Expired casts are removed before the bubbles are built, so a bubble never
                // outlasts Ends.
                s_casts.RemoveAll(cast => Time.time >= cast.Ends);

                foreach (Cast cast in s_casts)
                {
                    // The caster is looked up by id every frame. If they are gone or dead, the
                    // bubble stays where it last was.
                    Player holder = Player.GetAllPlayers().FirstOrDefault(p => p && p.GetPlayerID() == cast.Caster);

                    // The bubble travels with its caster.
                    if (holder && !holder.IsDead())
                    {
                        cast.Centre = holder.transform.position;
                    }

                    // Each Bubble is a fresh copy of the cast's current values, made each frame.
                    s_bubbles.Add(new Bubble { Centre = cast.Centre, Radius = cast.Radius, Factor = cast.Factor, Bosses = cast.Bosses, PlayerShots = cast.PlayerShots });
                }

                // While Rings of Power holds time or gravity itself, this mod's bubbles wait.
                if (s_bubbles.Count > 0 && RingsHaveTime())
                {
                    s_bubbles.Clear();
                }
            }

            // Runs even with no casts, so Looks can restore whatever it slowed.
            Looks.Update();
        }
        #endregion

        #region Another mod's time
        private static bool s_ringsLooked;
        private static Func<bool> s_ringsTime;
        private static Func<bool> s_ringsGravity;

        /// <summary>
        /// Builds a delegate for a static bool property, public or not, found by type name. It
        /// returns null when the type or getter is missing or the return type is not bool. A
        /// reflection failure is logged and also gives null.
        /// </summary>
        private static Func<bool> StaticBool(string typeName, string propertyName)
        {
            try
            {
                return AccessTools.TypeByName(typeName)?.GetProperty(propertyName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetGetMethod(true) is MethodInfo get && get.ReturnType == typeof(bool)
                    ? (Func<bool>) Delegate.CreateDelegate(typeof(Func<bool>), get)
                    : null;
            }
            catch (Exception error)
            {
                StaffsPlugin.Log.LogWarning($"Rings of Power's {typeName}.{propertyName} could not be read ({error.Message}); the two mods may slow the same creature twice.");
                return null;
            }
        }

        /// <summary>
        ///     Whether Rings of Power has one of its own time bubbles or its Gravity on. Read by reflection, so this
        ///     mod does not fault on a build that has neither.
        /// </summary>
        private static bool RingsHaveTime()
        {
            // The lookup runs once. s_ringsLooked stays true even if neither property was found,
            // so a missing mod costs nothing later.
            if (!s_ringsLooked)
            {
                s_ringsLooked = true;
                s_ringsTime = StaticBool("RingsOfPower.TimeField", "Active");
                s_ringsGravity = StaticBool("RingsOfPower.Levitation", "AnyHeld");

                // The notice is logged only when the TimeField property was found.
                if (s_ringsTime is not null)
                {
                    StaffsPlugin.Log.LogInfo("Rings of Power is here: while one of its time bubbles or its Gravity is on, the Staff of Time's bubbles wait.");
                }
            }

            try
            {
                // Either property being true holds this mod's bubbles back.
                return (s_ringsTime is not null && s_ringsTime()) || (s_ringsGravity is not null && s_ringsGravity());
            }
            catch (Exception)
            {
                // A property that throws is not asked again.
                s_ringsGravity = null;
                s_ringsTime = null;

                return false;
            }
        }
        #endregion

        #region The ticker

        /// <summary>
        /// A per-frame snapshot of a cast, holding just what the factor lookups need.
        /// </summary>
        private struct Bubble
        {
            public Vector3 Centre;
            public float Radius;
            public float Factor;
            public bool Bosses;
            public bool PlayerShots;
        }

        /// <summary>The slowest factor of all bubbles that hold the point; a boss only counts bubbles that include bosses.</summary>
        public static float At(Vector3 point, bool boss = false)
        {
            // Starts at 1, so a point outside every bubble runs at full speed. The comparison uses
            // squared distance, so no square root is taken. With a 0.3 slow and a stop
            // overlapping, a point in both gets 0.
            float result = 1f;

            foreach (Bubble bubble in s_bubbles)
            {
                if (boss && !bubble.Bosses)
                {
                    continue;
                }

                if ((point - bubble.Centre).sqrMagnitude <= bubble.Radius * bubble.Radius && bubble.Factor < result)
                {
                    result = bubble.Factor;
                }
            }

            return result;
        }

        /// <summary>The factor a creature runs at; players are never slowed.</summary>
        public static float For(Character character)
        {
            // An empty bubble list, a destroyed character or a player gives 1. For anything else,
            // the boss flag decides which bubbles count.
            if (s_bubbles.Count == 0 || !character || character.IsPlayer())
            {
                return 1f;
            }

            return At(character.transform.position, character.IsBoss());
        }

        /// <summary>
        /// Like At, but Bounds.SqrDistance measures to the nearest point of the box. A lake
        /// therefore counts as soon as any part of its surface bounds reaches a bubble. There is no
        /// boss rule here.
        /// </summary>
        private static float Within(Bounds bounds)
        {
            float result = 1f;

            foreach (Bubble bubble in s_bubbles)
            {
                if (bounds.SqrDistance(bubble.Centre) <= bubble.Radius * bubble.Radius && bubble.Factor < result)
                {
                    result = bubble.Factor;
                }
            }

            return result;
        }

        /// <summary>
        /// True when the point is within a bubble's radius plus distance. Looks uses this with 60
        /// m, so the camera counts as near while it is within 60 m of a bubble's edge.
        /// </summary>
        private static bool Near(Vector3 point, float distance)
        {
            foreach (Bubble bubble in s_bubbles)
            {
                float reach = bubble.Radius + distance;

                if ((point - bubble.Centre).sqrMagnitude <= reach * reach)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gives the factor for the kinds of updater the bubble slows; any other kind runs at 1.
        /// Each case checks for a destroyed object first.
        /// </summary>
        private static float FactorOf(IMonoUpdater item)
        {
            switch (item)
            {
                case Character character:
                    return character ? For(character) : 1f;
                case Aoe aoe:
                    return aoe ? At(aoe.transform.position) : 1f;
                case Fish fish:
                    return fish ? At(fish.transform.position) : 1f;
                case RandomFlyingBird bird:
                    return bird ? At(bird.transform.position) : 1f;
                default:
                    return 1f;
            }
        }

        /// <summary>
        /// While bubbles exist, this replaces the game's AI loop and hands each AI a scaled delta.
        /// With no bubbles it lets the original run.
        /// </summary>
        [HarmonyPatch(typeof(MonoUpdatersExtra), "UpdateAI")]
        private static class MonoUpdatersExtra_UpdateAI_Patch
        {
            private static bool Prefix(List<IUpdateAI> container, List<IUpdateAI> source, float deltaTime, bool __runOriginal)
            {
                // Another prefix has already skipped the original, so this one skips it as well.
                if (!__runOriginal)
                {
                    return false;
                }

                if (s_bubbles.Count == 0)
                {
                    return true;
                }

                // The loop walks a copy in container rather than source, and empties container
                // afterwards so it is empty for the next call.
                container.AddRange(source);

                foreach (IUpdateAI updater in container)
                {
                    // Anything that is not a live BaseAI runs at 1. For a BaseAI, the character it
                    // drives decides the factor, so players and bosses follow For's rules.
                    float factor = updater is BaseAI ai && ai ? For(s_aiCharacter(ai)) : 1f;

                    // A stopped AI is not called at all. A slowed one gets the scaled delta: 0.02
                    // s at 0.25 becomes 0.005 s.
                    if (factor > 0f)
                    {
                        updater.UpdateAI(deltaTime * factor);
                    }
                }

                container.Clear();

                return false;
            }
        }

        /// <summary>
        /// The same pattern as the AI loop, for the fixed-step updaters FactorOf knows.
        /// </summary>
        [HarmonyPatch(typeof(MonoUpdatersExtra), "CustomFixedUpdate")]
        private static class MonoUpdatersExtra_CustomFixedUpdate_Patch
        {
            private static bool Prefix(List<IMonoUpdater> container, List<IMonoUpdater> source, float deltaTime, bool __runOriginal)
            {
                if (!__runOriginal)
                {
                    return false;
                }

                if (s_bubbles.Count == 0)
                {
                    return true;
                }

                container.AddRange(source);

                foreach (IMonoUpdater updater in container)
                {
                    float factor = FactorOf(updater);

                    if (factor > 0f)
                    {
                        updater.CustomFixedUpdate(deltaTime * factor);
                    }
                }

                container.Clear();

                return false;
            }
        }

        /// <summary>
        /// The same pattern for per-frame updaters; only smoke is slowed.
        /// </summary>
        [HarmonyPatch(typeof(MonoUpdatersExtra), "CustomUpdate")]
        private static class MonoUpdatersExtra_CustomUpdate_Patch
        {
            private static bool Prefix(List<IMonoUpdater> container, List<IMonoUpdater> source, float deltaTime, float time, bool __runOriginal)
            {
                if (!__runOriginal)
                {
                    return false;
                }

                if (s_bubbles.Count == 0)
                {
                    return true;
                }

                container.AddRange(source);

                foreach (IMonoUpdater updater in container)
                {
                    float factor = updater is Smoke smoke && smoke ? At(smoke.transform.position) : 1f;

                    if (factor > 0f)
                    {
                        // Only the delta is scaled. The time argument is passed through unchanged.
                        updater.CustomUpdate(deltaTime * factor, time);
                    }
                }

                container.Clear();

                return false;
            }
        }

        /// <summary>
        /// Scales the final movement speed after the status effects have been applied to it.
        /// </summary>
        [HarmonyPatch(typeof(SEMan), "ApplyStatusEffectSpeedMods")]
        private static class SEMan_ApplyStatusEffectSpeedMods_Patch
        {
            private static void Postfix(Character ___m_character, ref float speed)
            {
                if (s_bubbles.Count == 0)
                {
                    return;
                }

                float factor = For(___m_character);

                // For gives players 1, so their speed is never touched. A stop gives 0, and the
                // speed becomes 0.
                if (factor < 1f)
                {
                    speed *= factor;
                }
            }
        }
        #endregion

        #region Speed

        /// <summary>
        ///     Before the game updates a character's animator: puts back the speed the game had set, if the animator
        ///     still runs at the speed the bubble set.
        /// </summary>
        public static void BeforeAnimation(Character character, Animator animator)
        {
            // Does nothing while no animator is slowed.
            if (s_tempo.Count == 0 || character is null || !animator)
            {
                return;
            }

            // The speed is put back only if the animator still runs at the speed the bubble set. A
            // different speed means the game changed it, and that change is kept.
            if (s_tempo.TryGetValue(character, out Tempo tempo) && tempo.SetSpeed > 0f && Mathf.Approximately(animator.speed, tempo.SetSpeed))
            {
                animator.speed = tempo.GameSpeed;
            }
        }

        /// <summary>
        ///     After it: slows the animator by the bubble's factor, keeping the speed the game set so it can be given
        ///     back.
        /// </summary>
        public static void AfterAnimation(Character character, Animator animator)
        {
            // Slows the animator after the game's update and records the game's speed so it can be
            // given back.
            if (character is null || !animator)
            {
                return;
            }

            if (s_bubbles.Count == 0 && s_tempo.Count == 0)
            {
                return;
            }

            // Only a character this client owns is slowed; any other gets 1.
            float factor = character.IsOwner() ? For(character) : 1f;

            if (factor >= 1f)
            {
                // The record is dropped without a restore, since BeforeAnimation has already put
                // GameSpeed back if the speed was still the bubble's.
                s_tempo.Remove(character);
                return;
            }

            float speed = animator.speed;

            // A speed the game set below 0.01 is left alone.
            if (speed < 0.01f)
            {
                return;
            }

            if (!s_tempo.TryGetValue(character, out Tempo tempo))
            {
                s_tempo[character] = tempo = new Tempo { Animator = animator };
            }

            // The animator still runs at the bubble's speed, so it was not restored this frame,
            // and it is not slowed a second time.
            if (tempo.SetSpeed > 0f && Mathf.Approximately(speed, tempo.SetSpeed))
            {
                return;
            }

            tempo.GameSpeed = speed;
            // With a game speed of 1.2 and factor 0.25, the speed is 0.3. With speed 1 and factor
            // 0.01 it is raised to the 0.02 floor. A stop sets 0.001.
            tempo.SetSpeed = factor <= 0f ? 0.001f : Mathf.Max(0.02f, speed * factor);
            animator.speed = tempo.SetSpeed;
        }

        /// <summary>Puts every animator the bubble slowed back to the speed the game set it to.</summary>
        private static void ReleaseTempo()
        {
            // Only animators still at the bubble's speed are restored. One the game has since
            // changed keeps the game's value.
            foreach (KeyValuePair<Character, Tempo> entry in s_tempo)
            {
                Tempo tempo = entry.Value;

                if (tempo.Animator && tempo.SetSpeed > 0f && Mathf.Approximately(tempo.Animator.speed, tempo.SetSpeed))
                {
                    tempo.Animator.speed = tempo.GameSpeed;
                }
            }

            s_tempo.Clear();
        }
        #endregion

        #region The bodies

        /// <summary>
        ///     Called on every PHYSICS frame: gravity runs on the physics clock, so slowing the animator alone would
        ///     leave a creature falling at full speed.
        /// </summary>
        public static void FixedUpdate()
        {
            // With no bubbles, everything held is let go and the method returns. Otherwise
            // creatures are handled each step, loose bodies are rescanned every 0.25 s, and the
            // held bodies are handled each step.
            if (s_bubbles.Count == 0)
            {
                if (s_creatures.Count > 0 || s_bodies.Count > 0)
                {
                    ReleaseBodies();
                }

                if (s_tempo.Count > 0)
                {
                    ReleaseTempo();
                }

                return;
            }

            Creatures();

            if (Time.time >= s_nextScan)
            {
                // A scan at Time.time 10 schedules the next one for 10.25. Bodies found between
                // scans are picked up on the next scan.
                s_nextScan = Time.time + 0.25f;
                FindBodies();
            }

            Bodies();
        }

        /// <summary>
        ///     Every character but the players: pinned while time stands still, and with part of its gravity
        ///     countered while it is slowed.
        /// </summary>
        private static void Creatures()
        {
            // Players are skipped, and so are characters another client owns, since their physics
            // runs on that client.
            foreach (Character character in Character.GetAllCharacters())
            {
                if (!character || character.IsPlayer() || !character.IsOwner())
                {
                    continue;
                }

                float factor = For(character);

                // held is null for a creature that is not yet tracked.
                s_creatures.TryGetValue(character, out HeldBody held);

                // A creature that has left every bubble is unpinned and forgotten.
                if (factor >= 1f)
                {
                    if (held != null)
                    {
                        Unpin(held);
                        s_creatures.Remove(character);
                    }

                    continue;
                }

                if (held == null)
                {
                    // A creature without a rigidbody is not tracked, so it is tried again on the
                    // next step.
                    Rigidbody rigidbody = character.GetComponent<Rigidbody>();

                    if (!rigidbody)
                    {
                        continue;
                    }

                    s_creatures[character] = held = new HeldBody { Body = rigidbody, Constraints = rigidbody.constraints };
                }

                Rigidbody body = held.Body;

                // Kinematic bodies are not moved by physics, so neither pinning nor
                // counter-gravity applies to them.
                if (!body || body.isKinematic)
                {
                    continue;
                }

                if (factor <= 0f)
                {
                    // The constraints are saved only on the first stopped step; later steps just
                    // zero the velocities again.
                    if (!held.Frozen)
                    {
                        held.Constraints = body.constraints;
                        held.Frozen = true;
                    }

                    body.constraints = RigidbodyConstraints.FreezeAll;
                    body.linearVelocity = Vector3.zero;
                    body.angularVelocity = Vector3.zero;
                }
                else
                {
                    // A creature that moves from a stop into a slow bubble gets its constraints
                    // back.
                    Unpin(held);

                    // A fall slowed by the factor needs gravity scaled by its square.
                    if (body.useGravity && !character.IsOnGround())
                    {
                        // At factor 0.5 the counter-force is 0.75 g, which leaves 0.25 g.
                        // Creatures on the ground are not pushed.
                        body.AddForce(Physics.gravity * -(1f - (factor * factor)), ForceMode.Acceleration);
                    }
                }
            }

            // Destroyed characters compare equal to null. They are collected first and removed
            // after the loop, since the dictionary cannot change while it is being enumerated.
            foreach (Character character in s_creatures.Keys.Where(character => character == null).ToList())
            {
                s_creatures.Remove(character);
            }
        }

        /// <summary>
        /// Puts back the saved constraints only if the creature was pinned. Velocity is not
        /// restored, because pinning zeroed it.
        /// </summary>
        private static void Unpin(HeldBody held)
        {
            if (!held.Frozen)
            {
                return;
            }

            held.Frozen = false;

            if (held.Body)
            {
                held.Body.constraints = held.Constraints;
            }
        }

        /// <summary>
        ///     Loose bodies inside a bubble: not characters, ships or carts, and only those this client owns.
        /// </summary>
        private static void FindBodies()
        {
            // Each bubble's sphere is queried, ignoring triggers. Already-tracked or kinematic
            // bodies are skipped, as are bodies under a character, ship or cart. Characters are
            // handled by Creatures.
            foreach (Bubble bubble in s_bubbles)
            {
                int count = Physics.OverlapSphereNonAlloc(bubble.Centre, bubble.Radius, s_hits, Physics.AllLayers, QueryTriggerInteraction.Ignore);

                for (int i = 0; i < count; i++)
                {
                    Rigidbody body = s_hits[i].attachedRigidbody;

                    if (!body || body.isKinematic || s_bodies.ContainsKey(body) ||
                        body.GetComponentInParent<Character>() || body.GetComponentInParent<Ship>() || body.GetComponentInParent<Vagon>())
                    {
                        continue;
                    }

                    ZNetView view = body.GetComponentInParent<ZNetView>();

                    // A body with no ZNetView, or one whose valid view this client owns, is
                    // tracked.
                    if (!view || (view.IsValid() && view.IsOwner()))
                    {
                        s_bodies[body] = new HeldBody { Body = body, Constraints = body.constraints };
                    }
                }
            }
        }

        /// <summary>
        /// Runs each physics step for every tracked body and drops the bodies that no longer need
        /// holding.
        /// </summary>
        private static void Bodies()
        {
            List<Rigidbody> gone = new List<Rigidbody>();

            foreach (KeyValuePair<Rigidbody, HeldBody> entry in s_bodies)
            {
                Rigidbody body = entry.Key;
                HeldBody held = entry.Value;

                // A destroyed or kinematic body is freed and dropped.
                if (!body || body.isKinematic)
                {
                    Free(held);
                    gone.Add(body);
                    continue;
                }

                // Loose bodies use At with no boss rule.
                float factor = At(body.position);

                if (factor <= 0f)
                {
                    // With Applied 0.5 and a velocity of 2, the stored velocity is 4.
                    if (!held.Frozen)
                    {
                        // Kept at full speed, so it comes back as it was.
                        held.Velocity = body.linearVelocity / held.Applied;
                        held.Spin = body.angularVelocity / held.Applied;
                        held.Constraints = body.constraints;
                        held.Frozen = true;
                        body.constraints = RigidbodyConstraints.FreezeAll;
                    }

                    body.linearVelocity = Vector3.zero;
                    body.angularVelocity = Vector3.zero;
                }
                else if (factor < 1f)
                {
                    // Coming out of a stop into a slow, the constraints are restored and the
                    // velocity is set to the stored full speed times the factor.
                    if (held.Frozen)
                    {
                        held.Frozen = false;
                        body.constraints = held.Constraints;
                        body.linearVelocity = held.Velocity * factor;
                        body.angularVelocity = held.Spin * factor;
                        held.Applied = factor;
                    }
                    else if (!Mathf.Approximately(factor, held.Applied))
                    {
                        // Going from 0.5 to 0.25 gives a ratio of 0.5, so a body moving 4 m/s (8
                        // at full speed) drops to 2, which is 8 × 0.25.
                        float ratio = factor / held.Applied;

                        body.linearVelocity *= ratio;
                        body.angularVelocity *= ratio;
                        held.Applied = factor;
                    }

                    // Only awake bodies that use gravity get the counter-force, which is scaled by
                    // the square of the factor, as for creatures.
                    if (body.useGravity && !body.IsSleeping())
                    {
                        body.AddForce(Physics.gravity * -(1f - (factor * factor)), ForceMode.Acceleration);
                    }
                }
                else
                {
                    // A body that has left every bubble gets its full speed back and is dropped.
                    Free(held);
                    gone.Add(body);
                }
            }

            foreach (Rigidbody body in gone)
            {
                s_bodies.Remove(body);
            }
        }

        /// <summary>Puts a body back the way the world had it, at full speed.</summary>
        private static void Free(HeldBody held)
        {
            // A frozen body gets its constraints and stored full-speed velocity back. A slowed one
            // has Applied divided out, so 2 m/s at 0.25 becomes 8.
            Rigidbody body = held.Body;

            if (!body)
            {
                return;
            }

            if (held.Frozen)
            {
                body.constraints = held.Constraints;

                if (!body.isKinematic)
                {
                    body.linearVelocity = held.Velocity;
                    body.angularVelocity = held.Spin;
                }
            }
            else if (!body.isKinematic && held.Applied > 0f && held.Applied < 1f)
            {
                body.linearVelocity /= held.Applied;
                body.angularVelocity /= held.Applied;
            }

            // The record is reset so it holds no factor, even if it is kept.
            held.Frozen = false;
            held.Applied = 1f;
        }

        /// <summary>
        /// Creatures are only unpinned. Loose bodies are also brought back to full speed.
        /// </summary>
        private static void ReleaseBodies()
        {
            foreach (HeldBody held in s_creatures.Values)
            {
                Unpin(held);
            }

            s_creatures.Clear();

            foreach (HeldBody held in s_bodies.Values)
            {
                Free(held);
            }

            s_bodies.Clear();
        }
        #endregion

        #region Projectiles

        /// <summary>The factor a shot runs at; a player's shot only counts bubbles that include players' shots.</summary>
        private static float ShotFactor(Projectile shot)
        {
            // A shot with no owner does not count as a player's, so every bubble applies to it.
            Character owner = s_shotOwner(shot);
            bool fromPlayer = owner && owner.IsPlayer();
            Vector3 position = shot.transform.position;
            float result = 1f;

            foreach (Bubble bubble in s_bubbles)
            {
                if (fromPlayer && !bubble.PlayerShots)
                {
                    continue;
                }

                if ((position - bubble.Centre).sqrMagnitude <= bubble.Radius * bubble.Radius && bubble.Factor < result)
                {
                    result = bubble.Factor;
                }
            }

            return result;
        }

        /// <summary>
        /// Purges destroyed shots at most every 5 s, and only when a new shot starts being tracked.
        /// </summary>
        private static void TidyShots()
        {
            if (Time.time < s_nextShotTidy)
            {
                return;
            }

            s_nextShotTidy = Time.time + 5f;

            foreach (Projectile shot in s_shots.Keys.Where(shot => shot == null).ToList())
            {
                s_shots.Remove(shot);
            }
        }

        /// <summary>
        ///     A shot's velocity is scaled by the factor and its gravity by the square, so it follows the same arc
        ///     more slowly; its time to live is stretched to match.
        /// </summary>
        [HarmonyPatch(typeof(Projectile), "FixedUpdate")]
        private static class Projectile_FixedUpdate_Patch
        {
            /// <summary>
            /// Hands the shot's record to the postfix only while the shot is slowed.
            /// </summary>
            private static bool Prefix(Projectile __instance, bool __runOriginal, out HeldShot __state)
            {
                __state = null;

                if (!__runOriginal)
                {
                    return false;
                }

                // With no bubbles and no tracked shots, the game runs untouched.
                if (s_bubbles.Count == 0 && s_shots.Count == 0)
                {
                    return true;
                }

                // With no bubbles left, the factor is 1, so tracked shots are scaled back up and
                // released below.
                float factor = s_bubbles.Count > 0 ? ShotFactor(__instance) : 1f;

                s_shots.TryGetValue(__instance, out HeldShot held);

                if (held == null)
                {
                    // An untracked shot outside every bubble is not tracked at all.
                    if (factor >= 1f)
                    {
                        return true;
                    }

                    s_shots[__instance] = held = new HeldShot();
                    TidyShots();
                }

                if (factor <= 0f)
                {
                    // A stopped shot skips FixedUpdate entirely, so it neither moves nor ages.
                    // Applied is kept, so the next rescale starts from it.
                    return false;
                }

                if (!Mathf.Approximately(factor, held.Applied))
                {
                    // From 1 to 0.5, the velocity is halved and gravity quartered. Back from 0.5
                    // to 1, the ratio is 2: the velocity doubles and gravity grows fourfold.
                    float ratio = factor / held.Applied;
                    ref Vector3 velocity = ref s_shotVelocity(__instance);

                    velocity *= ratio;
                    __instance.m_gravity *= ratio * ratio;
                    held.Applied = factor;
                }

                // A shot back at full speed is untracked.
                if (factor >= 1f)
                {
                    s_shots.Remove(__instance);
                    return true;
                }

                __state = held;

                return true;
            }

            private static void Postfix(Projectile __instance, HeldShot __state)
            {
                if (__state != null && __instance && __instance.m_ttl > 0f)
                {
                    // Adds back (1 - factor) of a physics step. At factor 0.25 and a 0.02 s step,
                    // that is 0.015 s.
                    __instance.m_ttl += Time.fixedDeltaTime * (1f - __state.Applied);
                }
            }
        }
        #endregion

        #region Water

        [HarmonyPatch(typeof(WaterVolume), "UpdateMaterials")]
        private static class WaterVolume_UpdateMaterials_Patch
        {
            /// <summary>
            /// Drives a slowed lake's ripple clock by itself, and hands the lake back to the game
            /// once its clock has caught up.
            /// </summary>
            private static bool Prefix(WaterVolume __instance, bool __runOriginal)
            {
                if (!__runOriginal)
                {
                    return false;
                }

                // The game runs as usual when nothing is slowed or held, or when the clock field
                // could not be found.
                if ((s_bubbles.Count == 0 && s_water.Count == 0) || s_waterTime == null)
                {
                    return true;
                }

                MeshRenderer surface = __instance.m_waterSurface;

                if (!surface)
                {
                    return true;
                }

                float factor = s_bubbles.Count > 0 ? Within(surface.bounds) : 1f;

                s_water.TryGetValue(__instance, out HeldWater held);

                // An untracked lake outside every bubble is left to the game.
                if (factor >= 1f && held == null)
                {
                    return true;
                }

                float global = (float) s_waterTime.GetValue(null);

                if (held == null)
                {
                    // A new lake clock starts level with the global one.
                    s_water[__instance] = held = new HeldWater { Time = global, LastGlobal = global };
                }

                // The delta is clamped to 0–1 s, so a clock that goes backwards adds nothing and a
                // jump adds at most 1.
                float delta = Mathf.Clamp(global - held.LastGlobal, 0f, 1f);
                held.LastGlobal = global;

                if (factor < 1f)
                {
                    held.Time += delta * factor;
                }
                else
                {
                    // Catches up with the global clock, then lets the game drive it again.
                    held.Time += delta * 3f;

                    // The clock gains 3 × delta while the global gains 1 × delta, so a 2 s lag
                    // closes after 1 s. After that the lake is dropped and the game writes its own
                    // time.
                    if (held.Time >= global)
                    {
                        s_water.Remove(__instance);
                        return true;
                    }
                }

                // The original is then skipped so it does not overwrite this value.
                surface.material.SetFloat(s_waterTimeId, held.Time);

                return false;
            }
        }
        #endregion

        #region Looks

        /// <summary>
        ///     Particles, animators not on a character, and spatial sounds inside a bubble, slowed while the camera
        ///     is near one. Anything on a player is left alone.
        /// </summary>
        private static class Looks
        {
            /// <summary>
            /// The scene is scanned every 0.5 s.
            /// </summary>
            private const float Every = 0.5f;
            /// <summary>
            /// The camera must be within this many metres of a bubble's edge.
            /// </summary>
            private const float CameraReach = 60f;

            private static float s_next;

            /// <summary>
            /// These hold each object's speed or pitch from before the bubble touched it.
            /// </summary>
            private static readonly Dictionary<ParticleSystem, float> s_particles = new Dictionary<ParticleSystem, float>();
            private static readonly Dictionary<Animator, float> s_animators = new Dictionary<Animator, float>();
            private static readonly Dictionary<AudioSource, float> s_sounds = new Dictionary<AudioSource, float>();
            /// <summary>
            /// Sounds this code paused, so only those are unpaused later.
            /// </summary>
            private static readonly HashSet<AudioSource> s_paused = new HashSet<AudioSource>();
            /// <summary>
            /// Cached by instance id. An entry is never rechecked, only cleared once the cache
            /// grows past 20000 entries.
            /// </summary>
            private static readonly Dictionary<int, bool> s_onPlayer = new Dictionary<int, bool>();
            private static readonly Dictionary<int, bool> s_onCharacter = new Dictionary<int, bool>();

            public static void Update()
            {
                // Whether anything is currently slowed and would need restoring.
                bool holding = s_particles.Count > 0 || s_animators.Count > 0 || s_sounds.Count > 0;

                if (s_bubbles.Count == 0)
                {
                    if (holding)
                    {
                        RestoreAll();
                    }

                    return;
                }

                if (Time.time < s_next)
                {
                    return;
                }

                s_next = Time.time + Every;

                Camera camera = Utils.GetMainCamera();

                if (!camera)
                {
                    return;
                }

                // Once the camera is far from every bubble, everything is restored.
                if (!Near(camera.transform.position, CameraReach))
                {
                    if (holding)
                    {
                        RestoreAll();
                    }

                    return;
                }

                // Every active particle system is scanned. The original speed is captured once and
                // each scan scales from it, so 1.0 at 0.25 stays 0.25 instead of compounding.
                foreach (ParticleSystem system in UnityEngine.Object.FindObjectsByType<ParticleSystem>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
                {
                    if (OnPlayer(system))
                    {
                        continue;
                    }

                    float factor = At(system.transform.position);
                    bool known = s_particles.TryGetValue(system, out float original);

                    if (factor >= 1f)
                    {
                        if (known)
                        {
                            Speed(system, original);
                            s_particles.Remove(system);
                        }
                    }
                    else
                    {
                        if (!known)
                        {
                            s_particles[system] = original = system.main.simulationSpeed;
                        }

                        Speed(system, original * factor);
                    }
                }

                // Animators on characters are skipped here, since AfterAnimation handles those.
                foreach (Animator animator in UnityEngine.Object.FindObjectsByType<Animator>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
                {
                    if (OnCharacter(animator))
                    {
                        continue;
                    }

                    float factor = At(animator.transform.position);
                    bool known = s_animators.TryGetValue(animator, out float original);

                    if (factor >= 1f)
                    {
                        if (known)
                        {
                            animator.speed = original;
                            s_animators.Remove(animator);
                        }
                    }
                    else
                    {
                        if (!known)
                        {
                            s_animators[animator] = original = animator.speed;
                        }

                        animator.speed = original * factor;
                    }
                }

                if (Settings.TimeSlowSounds.Value)
                {
                    foreach (AudioSource sound in UnityEngine.Object.FindObjectsByType<AudioSource>(FindObjectsInactive.Exclude, FindObjectsSortMode.None))
                    {
                        // Mostly 2D sounds are skipped, along with any sound on a player.
                        if (sound.spatialBlend < 0.5f || OnPlayer(sound))
                        {
                            continue;
                        }

                        float factor = At(sound.transform.position);
                        bool known = s_sounds.TryGetValue(sound, out float pitch);

                        if (factor >= 1f)
                        {
                            if (known)
                            {
                                Restore(sound, pitch);
                                s_sounds.Remove(sound);
                            }
                        }
                        else
                        {
                            if (!known)
                            {
                                s_sounds[sound] = pitch = sound.pitch;
                            }

                            // A stop pauses only sounds that are playing.
                            if (factor <= 0f)
                            {
                                if (sound.isPlaying)
                                {
                                    sound.Pause();
                                    s_paused.Add(sound);
                                }
                            }
                            else
                            {
                                // A sound that moves from a stop into a slow is unpaused.
                                if (s_paused.Remove(sound))
                                {
                                    sound.UnPause();
                                }

                                // The pitch floor is 0.05, so a pitch of 1 at factor 0.01 becomes
                                // 0.05.
                                sound.pitch = Mathf.Max(0.05f, pitch * factor);
                            }
                        }
                    }
                }

                Tidy();
            }

            /// <summary>
            /// MainModule is a struct, but setting a value through the copy still reaches the
            /// system.
            /// </summary>
            private static void Speed(ParticleSystem system, float speed)
            {
                ParticleSystem.MainModule main = system.main;
                main.simulationSpeed = speed;
            }

            /// <summary>
            /// Restores the pitch, and unpauses the sound only if this code paused it.
            /// </summary>
            private static void Restore(AudioSource sound, float pitch)
            {
                sound.pitch = pitch;

                if (s_paused.Remove(sound))
                {
                    sound.UnPause();
                }
            }

            private static bool OnPlayer(Component thing)
            {
                int id = thing.GetInstanceID();

                if (!s_onPlayer.TryGetValue(id, out bool result))
                {
                    s_onPlayer[id] = result = thing.GetComponentInParent<Player>() != null;
                }

                return result;
            }

            private static bool OnCharacter(Component thing)
            {
                int id = thing.GetInstanceID();

                if (!s_onCharacter.TryGetValue(id, out bool result))
                {
                    s_onCharacter[id] = result = thing.GetComponentInParent<Character>() != null;
                }

                return result;
            }

            /// <summary>
            /// Destroyed objects are skipped; all records are cleared afterwards.
            /// </summary>
            private static void RestoreAll()
            {
                foreach (KeyValuePair<ParticleSystem, float> entry in s_particles)
                {
                    if (entry.Key)
                    {
                        Speed(entry.Key, entry.Value);
                    }
                }

                foreach (KeyValuePair<Animator, float> entry in s_animators)
                {
                    if (entry.Key)
                    {
                        entry.Key.speed = entry.Value;
                    }
                }

                foreach (KeyValuePair<AudioSource, float> entry in s_sounds)
                {
                    if (entry.Key)
                    {
                        Restore(entry.Key, entry.Value);
                    }
                }

                s_particles.Clear();
                s_animators.Clear();
                s_sounds.Clear();
                s_paused.Clear();
            }

            /// <summary>
            /// Drops destroyed objects from every record, and clears each cache once it holds more
            /// than 20000 entries.
            /// </summary>
            private static void Tidy()
            {
                RemoveGone(s_particles);
                RemoveGone(s_animators);
                RemoveGone(s_sounds);
                s_paused.RemoveWhere(sound => sound == null);

                if (s_onPlayer.Count > 20000)
                {
                    s_onPlayer.Clear();
                }

                if (s_onCharacter.Count > 20000)
                {
                    s_onCharacter.Clear();
                }
            }

            /// <summary>
            /// Destroyed keys compare equal to null. They are listed first and then removed, since
            /// the dictionary cannot change while it is being enumerated.
            /// </summary>
            private static void RemoveGone<T>(Dictionary<T, float> held) where T : UnityEngine.Object
            {
                foreach (T key in held.Keys.Where(key => key == null).ToList())
                {
                    held.Remove(key);
                }
            }
        }
        #endregion
    }
}
