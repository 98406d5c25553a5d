/*
 * Raises a temporary warm point light above a caster. Cast does not build the light. It sends the
 * caster's id, position and configured duration as a Light message, logs the setup and reports
 * success. Begin takes those same three values, removes any beacon of that caster, and builds the
 * light, its glowing motes, a ring of rising lights and a game effect. BeaconLight then sets the
 * light's brightness each frame until it destroys its own object.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Staffs
{
    /// <summary>The Staff of Light's beacon: a light raised above the caster that brightens and fades over its duration.</summary>
    internal static class Beacon
    {
        public static bool Cast(Player player)
        {
            long caster = player.GetPlayerID();
            Vector3 at = player.transform.position;
            Net.Send(Net.Kind.Light, package =>
            {
                package.Write(caster);
                package.Write(at);
                package.Write(Settings.BeaconSeconds.Value);
            });
            StaffsPlugin.Log.LogInfo($"Staff of Light: a beacon {Settings.BeaconHeight.Value:0.#} m above the caster for {Settings.BeaconSeconds.Value:0} s, reaching {Settings.BeaconRange.Value:0} m.");
            return true;
        }

        public static void Begin(long caster, Vector3 at, float seconds)
        {
            if (seconds <= 0f) return;
            // The same beacon, re-lit: anything still there of this player's is removed before the new one is built.
            string name = "SkaStaffs_beacon_" + caster;
            foreach (BeaconLight old in UnityEngine.Object.FindObjectsByType<BeaconLight>(FindObjectsSortMode.None))
                if (old.name == name)
                    UnityEngine.Object.Destroy(old.gameObject);
            var go = new GameObject(name);
            // Above whoever is holding it, following them; where they stood if they are not found.
            float height = Settings.BeaconHeight.Value;
            Player holder = Player.GetAllPlayers().FirstOrDefault(player => player && player.GetPlayerID() == caster);
            if (holder)
            {
                // Parented with a local offset so the light follows the holder as they move; at is
                // then used only for the ground effects and the game effect.
                go.transform.SetParent(holder.transform, false);
                go.transform.localPosition = Vector3.up * height;
            }
            else
                go.transform.position = at + Vector3.up * height;
            var light = go.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = Vfx.Warm;
            light.range = Settings.BeaconRange.Value;
            light.intensity = 0f;
            light.shadows = LightShadows.None;
            var grow = go.AddComponent<BeaconLight>();
            grow.Seconds = seconds;
            grow.Peak = Settings.BeaconBrightness.Value;
            Vfx.Glow(go.transform, Vfx.Warm, 1.5f, 16f);
            Vfx.Glow(go.transform, Color.Lerp(Vfx.Warm, Color.white, 0.6f), 0.7f, 24f);
            Vfx.RisingLights(Vfx.OnGround(at), 2f, 1.2f, Vfx.Warm, 50f);
            Vfx.PlayGameEffect(Settings.BeaconEffects.Value, at, Quaternion.identity, 12f);
        }
    }

    /// <summary>
    /// Counts its own age and destroys its object once Seconds have passed. Awake reads the Light
    /// on the same object, so the Light must be added before this component, as Begin does.
    /// </summary>
    internal sealed class BeaconLight : MonoBehaviour
    {
        public float Seconds;
        public float Peak;
        private Light _light;
        private float _age;

        private void Awake() => _light = GetComponent<Light>();

        private void Update()
        {
            _age += Time.deltaTime;
            if (_age >= Seconds)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            // Brightness ramps up over the first second and down over the last three. With Seconds
            // 10 and Peak 2: at age 0.5 it is 2 × 0.5 × 1 = 1, at age 5 it is 2, and at age 8.5 it
            // is 2 × 1 × 0.5 = 1.
            _light.intensity = Peak * Mathf.Clamp01(_age) * Mathf.Clamp01((Seconds - _age) / 3f);
        }
    }
}
