using System;
using System.Collections.Generic;
using UnityEngine;
using Jotunn.Entities;
using Jotunn.Managers;

namespace Staffs
{
    // Holds a creature at the well: it cannot walk, and it is pulled toward the well's centre.
    public class SE_GravityWell : StatusEffect
    {
        public Vector3 m_centre;
        public float m_pull = 9f;

        private Rigidbody _body;

        public override void Setup(Character character)
        {
            base.Setup(character);
            _body = character.GetComponent<Rigidbody>();
        }

        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);

            if (m_character == null) { return; }

            // No movement of its own.
            m_character.SetMoveDir(Vector3.zero);

            bool flying = m_character.IsFlying();

            // The rigidbody's position where there is one, as that is what carries the creature.
            Vector3 at = _body != null ? _body.position : m_character.transform.position;
            Vector3 to = m_centre - at;

            // A creature on the ground is pulled sideways only; a flying one in every direction.
            if (!flying) { to.y = 0f; }

            float distance = to.magnitude;
            // The pull stops once the creature is within its own radius plus 0.4 m of the centre.
            float reach = 0.4f + m_character.GetRadius();
            if (distance > reach)
            {
                // Pulled no further than the edge of its body, and no faster than the pull.
                at += to / distance * Mathf.Min(distance - reach, m_pull * dt);
                if (_body != null) { _body.position = at; }
                else { m_character.transform.position = at; }
            }

            // A flying creature hangs still; one on the ground keeps only its fall.
            if (_body != null && !_body.isKinematic)
            {
                Vector3 velocity = _body.linearVelocity;
                _body.linearVelocity = flying
                    ? Vector3.zero
                    : new Vector3(0f, Mathf.Min(velocity.y, 0f), 0f);
            }
        }

        public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
        {
            // Every speed is zero while the effect lasts, whatever the base speed.
            speed = 0f;
        }
    }

    internal static class Gravity
    {
        // One effect template; the game adds a copy of it to each creature.
        private static SE_GravityWell s_effect;

        public static bool Cast(Player player)
        {
            Vector3 spot = Aim.Spot(player, Settings.GravityReach.Value);
            // The caster's radius, time and boss setting travel with the cast.
            Net.Send(Net.Kind.Gravity, package =>
            {
                package.Write(spot);
                package.Write(Settings.GravityRadius.Value);
                package.Write(Settings.GravitySeconds.Value);
                package.Write(Settings.GravityBosses.Value);
            });
            return true;
        }

        // Each game holds the creatures it owns.
        public static void Begin(Vector3 spot, float radius, float seconds, bool bosses)
        {
            // The template is made on first use and reused for every later well.
            if (s_effect == null)
            {
                s_effect = ScriptableObject.CreateInstance<SE_GravityWell>();
                s_effect.name = "SkaStaffs_GravityWell";
                s_effect.m_name = "Held by gravity";
            }

            List<string> held = new List<string>();
            foreach (Character character in Character.GetAllCharacters())
            {
                // Players, tamed creatures and dead creatures are never held.
                if (!character || character.IsPlayer() || character.IsTamed() || character.IsDead())
                {
                    continue;
                }
                // A creature is only moved by the game that owns it.
                if (!character.IsOwner()) { continue; }
                if (character.IsBoss() && !bosses) { continue; }

                // Measured from the creature's edge rather than its centre.
                if (Vector3.Distance(character.transform.position, spot) - character.GetRadius() > radius) { continue; }

                SE_GravityWell well = character.GetSEMan().AddStatusEffect(s_effect, true) as SE_GravityWell;
                if (well == null) { continue; }

                // The centre and time go on the copy the creature received, not on the template.
                well.m_centre = spot;
                well.m_ttl = seconds;
                held.Add(character.name.Replace("(Clone)", ""));
            }
            Vector3 ground = Vfx.OnGround(spot);
            GroundRing.Spawn(ground, radius, seconds, Vfx.Dark, 0.35f);
            GroundRing.Spawn(ground, radius * 0.5f, seconds, Vfx.Dark, 0.2f);
            // A brief brighter ring that contracts as the well opens.
            GroundRing.Spawn(ground, radius, 0.8f, Color.Lerp(Vfx.Dark, Color.white, 0.4f), 0.7f, 0.4f);

            GameObject marker = new GameObject("SkaStaffs_gravity") { transform = { position = ground + Vector3.up * 1.2f } };
            Vfx.Glow(marker.transform, Vfx.Dark, 1.2f, 18f);
            // The glow lasts exactly as long as the well.
            UnityEngine.Object.Destroy(marker, seconds);

            Vfx.PlayGameEffect(Settings.GravityEffects.Value, ground, Quaternion.identity, 12f);

            StaffsPlugin.Log.LogInfo("Staff of Gravity: a well of " + radius.ToString("0.#") + " m at " + spot.x.ToString("0") + ", " +
                spot.y.ToString("0") + ", " + spot.z.ToString("0") + " for " + seconds.ToString("0.#") + " s; this game holds " + held.Count + " creature(s)" +
                (held.Count > 0 ? " (" + string.Join(", ", held.GetRange(0, Math.Min(held.Count, 8))) +
                    (held.Count > 8 ? ", ..." : "") + ")." : "."));
        }
    }
}
