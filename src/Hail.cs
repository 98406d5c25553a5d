/*
 * Cast takes the weapon's damage, scaled by a random skill factor, and then fires an ember. Where
 * the ember lands, the ground point, radius and delay are sent over Net, and a HailStrike object
 * is left to deal the hit after that delay. Show builds what players see: a HailMeteor that falls
 * onto the point over the delay, with a warning ring, glow, trail and light. HailMeteor only
 * draws, and all damage and freezing happen in HailStrike.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Staffs
{
    // Staff of Hail: an ember marks the spot, a meteor falls on it, and the burst hits and may freeze the enemies around it.
    internal static class Hail
    {
        public static bool Cast(Player player, ItemDrop.ItemData weapon)
        {
            HitData.DamageTypes damage = weapon.GetDamage();
            // The skill factor is rolled once per cast, so every enemy in the burst takes the same
            // damage.
            damage.Modify(player.GetRandomSkillFactor(weapon.m_shared.m_skillType));
            Skills.SkillType skill = weapon.m_shared.m_skillType;
            Ember.Shoot(player, player.GetAimDir(player.GetEyePoint()), Vfx.Ice, 30f, 7f, 0.45f, true,
                (point, flight, struck, collider) =>
                {
                    Vector3 ground = Vfx.OnGround(point);
                    float radius = Settings.HailRadius.Value;
                    // The delay has a floor of 0.3 s, so a HailDelay of 0 becomes 0.3.
                    float delay = Mathf.Max(0.3f, Settings.HailDelay.Value);
                    // The values are written in the order ground, radius, delay, which is the same
                    // order as Show's parameters.
                    Net.Send(Net.Kind.Hail, package => { package.Write(ground); package.Write(radius); package.Write(delay); });
                    // The strike waits out the same delay that was sent, so its hit lines up with
                    // a meteor shown with that delay.
                    GameObject strike = new("PridaNia_hailstrike") { transform = { position = ground } };
                    HailStrike pending = strike.AddComponent<HailStrike>();
                    pending.Caster = player;
                    pending.Damage = damage;
                    pending.Skill = skill;
                    pending.Radius = radius;
                    pending.Delay = delay;
                });
            Vfx.PlayGameEffect(Settings.SeedEffects.Value, player.GetEyePoint(), Quaternion.identity);
            return true;
        }

        // The falling meteor and its warning ring.
        public static void Show(Vector3 ground, float radius, float delay)
        {
            GameObject sky = new("PridaNia_hail");
            Vector2 skew = Random.insideUnitCircle * 14f;
            // The meteor starts 55 m above the target and up to 14 m off to the side, so it comes
            // in at a slant.
            sky.transform.position = ground + new Vector3(skew.x, 55f, skew.y);
            HailMeteor meteor = sky.AddComponent<HailMeteor>();
            meteor.From = sky.transform.position;
            meteor.To = ground;
            meteor.Seconds = delay;
            meteor.Radius = radius;
            Vfx.Glow(sky.transform, Vfx.Ice, 2.4f, 30f);
            Vfx.Trail(sky.transform, Vfx.Ice, 2.2f);
            Light glow = sky.AddComponent<Light>();
            glow.type = LightType.Point;
            glow.color = Vfx.Ice;
            glow.range = 30f;
            glow.intensity = 3f;
            glow.shadows = LightShadows.None;
            // The ring lasts 0.2 s longer than the fall, so it is still there when the meteor
            // lands.
            GroundRing.Spawn(ground, radius, delay + 0.2f, Vfx.Ice, 0.25f);
            Vfx.PlayGameEffect(Settings.HailFallEffects.Value, ground, Quaternion.identity);
        }
    }

    // A meteor falling on a warning ring.
    internal sealed class HailMeteor : MonoBehaviour
    {
        public Vector3 From, To;
        public float Seconds, Radius;
        float _age;

        void Update()
        {
            _age += Time.deltaTime;
            // Squaring t makes the fall speed up. Halfway through the time, the meteor has covered
            // only a quarter of the path.
            float t = Mathf.Clamp01(_age / Seconds);
            transform.position = Vector3.Lerp(From, To, t * t);
            // Only the frame that reaches the target plays the impact and destroys the meteor. The
            // impact is visual only.
            if (t < 1f) return;
            Vfx.Burst(To + Vector3.up * 0.5f, Vfx.Ice, 90, 14f, 0.5f);
            Vfx.Burst(To + Vector3.up * 0.5f, Color.white, 40, 7f, 0.3f);
            GroundRing.Spawn(To, Radius, 0.9f, Vfx.Ice, 0.9f, 0.3f);
            GroundRing.Spawn(To, Radius * 0.6f, 1.1f, Color.Lerp(Vfx.Ice, Color.white, 0.6f), 0.45f, 0.4f);
            Vfx.RisingLights(To, Radius * 0.7f, 1.2f, Vfx.Ice, 90f);
            Bolt.Spawn(To + Vector3.up * 0.2f, To + Vector3.up * 6f, 0.5f, 0.3f, Vfx.Ice, 0.8f, 6f, Mathf.Max(20f, Radius * 2.5f));
            Vfx.PlayGameEffect(Settings.HailHitEffects.Value, To, Quaternion.identity);
            Destroy(gameObject);
        }
    }

    // The burst does the damage and the freezing. The weapon's damage is captured when the cast lands and the hit is dealt here, by the caster.
    internal sealed class HailStrike : MonoBehaviour
    {
        public Player Caster;
        public HitData.DamageTypes Damage;
        public Skills.SkillType Skill;
        public float Radius, Delay;
        float _age;

        void Update()
        {
            _age += Time.deltaTime;
            if (_age < Delay) return;
            // The strike is destroyed before anything else, so it fires at most once and is still
            // removed when the caster is gone.
            Destroy(gameObject);
            if (Caster == null || !Caster) return;
            Vector3 point = transform.position;
            List<Character> struck = Targets.EnemiesNear(Caster, point, Radius, true);
            int frozen = 0;
            foreach (Character victim in struck)
            {
                Vector3 outward = victim.transform.position - point;
                outward.y = 0f;
                // An enemy within 0.1 m of the centre, measured horizontally, has no usable
                // outward direction, so it is pushed along world forward instead.
                outward = outward.sqrMagnitude > 0.01f ? outward.normalized : Vector3.forward;
                HitData hit = new() { m_point = victim.GetCenterPoint(), m_dir = outward, m_pushForce = 50f, m_staggerMultiplier = 2f, m_blockable = false, m_dodgeable = false, m_ranged = true, m_skill = Skill, m_hitType = HitData.HitType.PlayerHit };
                hit.m_damage = Damage;
                hit.SetAttacker(Caster);
                victim.Damage(hit);
                // Bosses still take the damage above. Only the freeze is skipped, unless
                // HailFreezeBosses is on.
                if (victim.IsBoss() && !Settings.HailFreezeBosses.Value) continue;
                // HailFreezeChance is a percent. With 25, a roll of 0.2 gives 20, which is below
                // 25, so the enemy freezes.
                if (Random.value * 100f >= Settings.HailFreezeChance.Value) continue;
                TimeFreeze.Freeze(victim, true);
                frozen++;
            }
            // The log names at most eight enemies, with the (Clone) suffix removed, and adds an
            // ellipsis when there are more.
            StaffsPlugin.Log.LogInfo("Staff of Hail: the ice burst over " + Radius.ToString("0.#") + " m; " + struck.Count + " enemy(ies) hit for " + Damage.m_frost.ToString("0") + " frost, " + frozen + " frozen for " + Settings.HailFreezeSeconds.Value.ToString("0.#") + " s" + (struck.Count > 0 ? " (" + string.Join(", ", struck.Take(8).Select(enemy => enemy.name.Replace("(Clone)", ""))) + (struck.Count > 8 ? ", ..." : "") + ")." : "."));
        }
    }
}
