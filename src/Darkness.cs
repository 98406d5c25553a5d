using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace Staffs
{
    internal static class Darkness
    {
        public static bool Cast(Player player, ItemDrop.ItemData weapon)
        {
            Vector3 eye = player.GetEyePoint();
            Vector3 ahead = player.GetAimDir(eye).normalized;

            Skills.SkillType skill = weapon.m_shared.m_skillType;

            // Between 1 and 9 embers, whatever the settings say.
            int count = Mathf.Clamp(Settings.DarknessEmbers.Value, 1, 9);
            float spread = Settings.DarknessSpread.Value;
            for (int ember = 0; ember < count; ember++)
            {
                // A single ember flies straight; more are fanned evenly across the spread.
                Vector3 way = Quaternion.AngleAxis(
                    count == 1 ? 0f : spread * ((float)ember / (count - 1) - 0.5f), Vector3.up)
                    * Quaternion.AngleAxis(UnityEngine.Random.Range(-1.2f, 1.2f), player.transform.right)
                    * ahead;

                // Each ember carries the staff's damage with its own roll of the skill factor.
                HitData.DamageTypes damage = weapon.GetDamage();
                damage.Modify(player.GetRandomSkillFactor(skill));

                // With landWhenSpent false, an ember that flies its 4 s without hitting anything
                // goes out and deals no damage.
                Ember.Shoot(player, way, Vfx.Dark, Settings.DarknessSpeed.Value, Settings.DarknessDrop.Value, 0.55f, false,
                    (point, flight, struck, collider) => Burst(player, damage, skill, point, flight, struck, collider));
            }

            Vfx.PlayGameEffect(Settings.DarknessEffects.Value,
                eye + ahead * 0.6f, Quaternion.identity, 12f);

            return true;
        }

        // Where an ember lands it bursts, striking every enemy near it and whatever it hit.
        private static void Burst(Player caster, HitData.DamageTypes damage, Skills.SkillType skill,
            Vector3 point, Vector3 flight, Character struck, Collider collider)
        {
            HitData HitOn(Vector3 at)
            {
                HitData hit = new HitData
                {
                    m_point = at,
                    m_dir = flight,
                    m_pushForce = 20f,
                    m_blockable = true,
                    m_dodgeable = true,
                    m_ranged = true,
                    m_skill = skill,
                    m_hitType = HitData.HitType.PlayerHit,
                    m_damage = damage
                };
                hit.SetAttacker(caster);
                return hit;
            }

            // A set, so a struck creature that is also within the burst is hit only once. Bosses
            // are included.
            HashSet<Character> shaken = new HashSet<Character>(Targets.EnemiesNear(caster, point, Settings.DarknessBurst.Value, true));

            // The creature the ember hit is always part of the burst.
            if (struck != null)
            {
                shaken.Add(struck);
            }
            foreach (Character enemy in shaken)
            {
                // Each target gets its own hit, aimed at its centre.
                enemy.Damage(HitOn(enemy.GetCenterPoint()));
            }

            // What the ember struck that is not a creature is damaged too.
            if (struck == null && collider != null)
            {
                IDestructible other = collider.GetComponentInParent<IDestructible>();
                other?.Damage(HitOn(point));
            }

            // Only the point goes to the others, for showing the burst.
            Net.Send(Net.Kind.EmberHit, package => package.Write(point));
        }

        // The visual effect of a burst.
        public static void ShowBurst(Vector3 at)
        {
            Vfx.Burst(at, Vfx.Dark, 36, 6f, 0.3f);
            Bolt.Spawn(at, at + UnityEngine.Random.onUnitSphere * 1.2f, 0.1f, 0.25f, Vfx.Purple, 0.30f, 2.5f, 7f);
            Bolt.Spawn(at, at + UnityEngine.Random.onUnitSphere * 1.2f, 0.08f, 0.25f, Vfx.Purple, 0.30f, 0f, 10f);
            Vfx.PlayGameEffect(Settings.DarknessHitEffects.Value, at, Quaternion.identity, 12f);
        }
    }

    // A glowing shot flown by a staff: it moves and falls on its own, and hands what it meets to
    // the callback it was shot with.
    internal sealed class Ember : MonoBehaviour
    {
        // The layers a shot can hit.
        private static int s_mask;

        private Vector3 _velocity;
        private float _drop;
        private float _age;
        private bool _landWhenSpent;
        private Player _caster;
        private Landing _onLand;

        // The landing is handed the direction of flight along with what was hit.
        public delegate void Landing(Vector3 point, Vector3 flight, Character struck, Collider collider);

        public static void Shoot(Player caster, Vector3 way, Color colour, float speed, float drop,
            float size, bool landWhenSpent, Landing onLand)
        {
            way = way.normalized;
            Vector3 from = NegativeEnergy.StaffHead(caster, caster.GetEyePoint() + way * 0.6f);

            // This game flies the shot that counts.
            Launch(from, way, colour, speed, drop, size, caster, landWhenSpent, onLand);

            // The other players' games fly a copy of it for show.
            long id = caster.GetPlayerID();
            // The caster's id is sent so the caster's own game can skip the copy.
            Net.Send(Net.Kind.Ember, package =>
            {
                package.Write(id);
                package.Write(from);
                package.Write(way);
                package.Write(new Vector3(colour.r, colour.g, colour.b));
                package.Write(speed);
                package.Write(drop);
                package.Write(size);
            });
        }

        // Another player's shot: flown the same way from the same place, but it does nothing where it lands.
        public static void Show(long caster, Vector3 from, Vector3 way, Vector3 colour, float speed, float drop, float size)
        {
            // The caster's game already flies the real shot.
            if (Player.m_localPlayer && Player.m_localPlayer.GetPlayerID() == caster) { return; }

            // No caster and no callback, so the copy never deals damage.
            Launch(from, way, new Color(colour.x, colour.y, colour.z), speed, drop, size, null, false, null);
        }

        private static void Launch(Vector3 from, Vector3 way, Color colour, float speed, float drop,
            float size, Player caster, bool landWhenSpent, Landing onLand)
        {
            // The mask is built once, on the first shot; zero marks it as not yet built.
            if (s_mask == 0)
            {
                s_mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid",
                    "terrain", "character", "character_net", "character_ghost", "hitbox", "character_noenv", "vehicle");
            }

            GameObject ember = new GameObject("SkaStaffs_ember") { transform = { position = from } };
            Ember flying = ember.AddComponent<Ember>();
            flying._velocity = way.normalized * speed;
            flying._drop = drop;
            flying._caster = caster;
            flying._landWhenSpent = landWhenSpent;
            flying._onLand = onLand;

            Vfx.Glow(ember.transform, colour, size, 26f);
            Vfx.Trail(ember.transform, colour, size * 0.9f);
            Light light = ember.AddComponent<Light>();
            light.type = LightType.Point;
            light.color = colour;
            light.range = 6f;
            light.intensity = 1.6f;
            light.shadows = LightShadows.None;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            _age += dt;
            // Four seconds is the longest a shot flies.
            if (_age > 4f)
            {
                // Spent in the air: either it lands on the ground beneath it, or it simply goes out.
                if (_landWhenSpent) { Land(Vfx.OnGround(transform.position), null, null); }
                else { Destroy(gameObject); }
                return;
            }

            Vector3 step = _velocity * dt;
            float stepLength = step.magnitude;
            // A shot with no speed does not sweep; it only starts to drop.
            if (stepLength > 0.0001f)
            {
                // Everything along this step, nearest first; the shot stops at the first thing it may hit.
                RaycastHit[] hits = Physics.SphereCastAll(transform.position, 0.12f, step / stepLength, stepLength, s_mask, QueryTriggerInteraction.Ignore);
                Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
                foreach (RaycastHit hit in hits)
                {
                    Character struck = hit.collider.GetComponentInParent<Character>();
                    if (_caster != null)
                    {
                        // Never the caster, and no creature that is not the caster's enemy.
                        if (struck == _caster) { continue; }
                        // A creature that is not the caster's enemy does not stop the shot, which
                        // flies through it.
                        if (struck != null && !Targets.IsEnemy(_caster, struck, true)) { continue; }
                    }
                    else if (struck != null && struck.IsPlayer())
                    {
                        // A copy shown for another player's shot passes through players.
                        continue;
                    }

                    // A hit at distance zero overlapped the sphere at the start, where the
                    // reported point is not usable, so the shot's own position is used.
                    Vector3 point = hit.distance <= 0f ? transform.position : hit.point;
                    Land(point, struck, hit.collider);
                    return;
                }
            }

            transform.position += step;
            // The drop is applied after the move, so it bends the path from the next frame on.
            _velocity += Vector3.down * (_drop * dt);
        }

        private void Land(Vector3 point, Character struck, Collider collider)
        {
            // Unity destroys the object at the end of the frame, so its fields stay readable for
            // the callback below.
            Destroy(gameObject);

            // A copy shown for another player's shot has nothing to do where it lands.
            if (_caster == null || !_caster || _onLand == null) { return; }

            // A failing callback is logged instead of being thrown out of Update.
            try { _onLand(point, _velocity.normalized, struck, collider); }
            catch (Exception error) { StaffsPlugin.Log.LogError("A staff's shot failed where it landed: " + error); }
        }
    }
}
