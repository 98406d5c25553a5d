using UnityEngine;

namespace Staffs
{
    // Staff of Night and Staff of Sun: one machine, because day and night are the same kind of time of day.
    internal static class Night
    {
        /// <summary>
        /// One call at a time on this client. A new Begin replaces the previous one.
        /// </summary>
        static bool s_active;
        static bool s_holding;
        static bool s_day;     // the sun's, or the night's
        static Vector3 s_centre;
        static float s_until;
        static float s_blend;
        static float s_from, s_target;
        static string Staff => s_day ? "Staff of Sun" : "Staff of Night";

        // Releases a held time of day and stops the call.
        public static void Reset()
        {
            // The override is cleared only when this class set it.
            if (s_holding && EnvMan.instance) EnvMan.instance.m_debugTimeOfDay = false;
            s_active = s_holding = false;
            s_blend = 0f;
        }

        public static bool Cast(Player player, bool day)
        {
            // Indoors there is no sky to change, so the cast is refused.
            if (player.InInterior())
            {
                player.Message(MessageHud.MessageType.Center, day ? "There is no sky to light from here" : "There is no sky to darken from here");
                return false;
            }
            Vector3 centre = player.transform.position;
            float seconds = day ? Settings.SunSeconds.Value : Settings.NightSeconds.Value;
            Net.Send(day ? Net.Kind.Sun : Net.Kind.Night, package => { package.Write(centre); package.Write(seconds); });
            return true;
        }

        public static void Begin(Vector3 centre, float seconds, bool day)
        {
            // A sky still held stays held: the first tick takes it over from there, or lets it go
            // at once when the player is not near the new call.
            s_blend = 0f;
            s_day = day;
            s_centre = centre;
            // The duration counts from when the message arrives on this client.
            s_until = Time.time + seconds;
            s_active = true;
            Color glow = day ? new Color(1f, 0.85f, 0.4f) : new Color(0.35f, 0.4f, 0.95f);
            Vector3 ground = Vfx.OnGround(centre);
            GroundRing.Spawn(ground, 20f, 2.5f, glow, 0.6f, 1.5f);
            Vfx.RisingLights(ground, 5f, 2f, glow, 50f);
            Vfx.PlayGameEffect(day ? Settings.SunEffects.Value : Settings.NightEffects.Value, ground, Quaternion.identity);
            StaffsPlugin.Log.LogInfo(Staff + ": " + (day ? "day" : "night") + " was called at " + centre.x.ToString("0") + ", " + centre.z.ToString("0") + " for " + seconds.ToString("0") + " s.");
        }

        public static void Tick()
        {
            if (!s_active) return;
            EnvMan environment = EnvMan.instance;
            Player me = Player.m_localPlayer;
            if (!environment)
            {
                // Without an environment the call is dropped without touching the sky.
                s_active = s_holding = false;
                s_blend = 0f;
                return;
            }
            bool expired = Time.time >= s_until;
            float radius = s_day ? Settings.SunRadius.Value : Settings.NightRadius.Value;
            // Height is ignored. Leaving the radius, going indoors or running out of time all
            // count as not near.
            bool near = !expired && me && !me.InInterior() && Utils.DistanceXZ(me.transform.position, s_centre) < radius;
            if (near && (!s_holding || s_blend <= 0f))
            {
                // Captured once on entering, or when a new call begins. Stepping out and back in
                // before the fade ends keeps the old start and the current blend.
                s_from = environment.GetDayFraction();
                // The sun goes to noon; the night goes to the nearer midnight.
                s_target = s_day ? 0.5f : s_from < 0.5f ? 0f : 1f;
                s_holding = true;
                StaffsPlugin.Log.LogInfo(Staff + ": the sky here turns from " + (s_from * 24f).ToString("0.0") + " h to " + (s_day ? "noon" : "midnight") + ".");
            }
            if (s_holding)
            {
                // Never under 0.5 s. A 2 s fade takes the blend from 0 to 1 in 2 s.
                float fade = Mathf.Max(0.5f, s_day ? Settings.SunFade.Value : Settings.NightFade.Value);
                s_blend = Mathf.MoveTowards(s_blend, near ? 1f : 0f, Time.deltaTime / fade);
                if (near || s_blend > 0f)
                {
                    // Hold the time of day at the blend between where the sky was and the target.
                    environment.m_debugTimeOfDay = true;
                    // From 0.3 toward noon at 0.5, a blend of 0.5 gives 0.4, which is 09:36.
                    environment.m_debugTime = Mathf.Lerp(s_from, s_target, Mathf.SmoothStep(0f, 1f, s_blend));
                }
                else
                {
                    // Released only once the blend has faded back to zero, so the sky never snaps
                    // back.
                    environment.m_debugTimeOfDay = false;
                    s_holding = false;
                    StaffsPlugin.Log.LogInfo(Staff + ": the sky here is the world's own again.");
                }
            }
            // Once expired and released, the call is over.
            if (expired && !s_holding) s_active = false;
        }
    }
}
