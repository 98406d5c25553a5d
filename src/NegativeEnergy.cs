/*
 * Casts the staff's two attacks and draws them. CastBolt and Strike pick targets, damage them with
 * a HitData built by Hit, and send a network message that carries only positions, a radius and a
 * hit flag. ShowBolt and ShowStrike take values of that shape and spawn the bolts, ground ring and
 * configured effects. StaffHead gives the bolt a visible start at the staff's tip, and the raycast
 * layer mask is static state filled on the first cast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Staffs;

internal static class NegativeEnergy
{
    private static int s_mask;

    /// <summary>
    /// A bolt from the eye along the aim: the first enemy or object within range takes the staff's
    /// damage, and every client is told to draw the bolt from the staff's head.
    /// </summary>
    public static bool CastBolt(Player player, ItemDrop.ItemData weapon)
    {
        // Zero means the mask is not built yet, so the layer names are looked up only once.
        if (s_mask == 0)
        {
            s_mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid",
                "terrain", "character", "character_net", "character_ghost", "hitbox", "character_noenv", "vehicle");
        }

        Vector3 eye = player.GetEyePoint();
        Vector3 dir = player.GetAimDir(eye).normalized;
        float range = Settings.BoltRange.Value;
        Vector3 end = eye + dir * range;
        IDestructible struck = null;
        // Hits are sorted nearest first, because RaycastAll returns them in no set order and the
        // bolt must stop at the closest thing that counts.
        foreach (RaycastHit hit in Physics.RaycastAll(eye, dir, range, s_mask, QueryTriggerInteraction.Ignore).OrderBy(h => h.distance))
        {
            Character character = hit.collider.GetComponentInParent<Character>();
            if (character == player) continue;                  // never the caster
            // A collider with no Character stops the bolt as a solid object. A character that
            // IsEnemy rejects, such as an ally or a dead body, lets the bolt continue.
            if (character == null || Targets.IsEnemy(player, character, bosses: true))
            {
                // The first enemy or object stops the bolt; friends are passed through.
                end = hit.point;
                // The bolt can stop on an object that is not an IDestructible, such as terrain.
                // Then struck stays null and nothing takes damage, but the drawn bolt still ends
                // at that hit point.
                struck = character != null ? character : hit.collider.GetComponentInParent<IDestructible>();
                break;
            }
        }

        struck?.Damage(Hit(player, weapon, end, dir, 1f, 40f));

        // The visible start is the staff tip when it can be found, and otherwise 0.6 m ahead of
        // the eye along the aim.
        Net.Send(Net.Kind.Bolt, package => { package.Write(StaffHead(player, eye + dir * 0.6f)); package.Write(end); package.Write(struck != null); });
        return true;
    }

    /// <summary>A strike from the sky at the player's feet: every enemy within the radius is hit and staggered.</summary>
    public static bool Strike(Player player, ItemDrop.ItemData weapon)
    {
        Vector3 centre = player.transform.position;
        float radius = Settings.StrikeRadius.Value;
        List<Character> targets = Targets.EnemiesNear(player, centre, radius);
        foreach (Character target in targets)
        {
            Vector3 away = target.transform.position - centre;
            away.y = 0f;
            // The push is horizontal, away from the centre. A target within 0.1 m of the centre
            // gives no usable direction, so it is pushed along the player's facing instead.
            if (away.sqrMagnitude > 0.01f) away.Normalize(); else away = player.transform.forward;
            HitData hit = Hit(player, weapon, target.GetCenterPoint(), away, Settings.StrikeDamageFactor.Value, 70f);
            hit.m_staggerMultiplier = 3f;
            target.Damage(hit);
        }
        Net.Send(Net.Kind.Strike, package => { package.Write(centre); package.Write(radius); });
        StaffsPlugin.Log.LogInfo($"Staff of Negative Energy: the bolt from the sky hit {targets.Count} enemy(ies) within {radius:0.#} m.");
        return true;
    }

    /// <summary>The staff's damage, scaled by the factor and the caster's skill, as a ranged hit that cannot be blocked or dodged.</summary>
    private static HitData Hit(Player player, ItemDrop.ItemData weapon, Vector3 point, Vector3 dir, float factor, float push)
    {
        HitData hit = new HitData
        {
            m_point = point, m_dir = dir, m_pushForce = push, m_blockable = false, m_dodgeable = false,
            m_ranged = true, m_skill = weapon.m_shared.m_skillType, m_hitType = HitData.HitType.PlayerHit, m_damage = weapon.GetDamage()
        };
        // The weapon's damage is scaled in place. For example, a factor of 1 and a rolled skill
        // factor of 0.8 give 80% of the weapon's damage.
        hit.m_damage.Modify(factor * player.GetRandomSkillFactor(weapon.m_shared.m_skillType));
        hit.SetAttacker(player);
        return hit;
    }

    internal static Vector3 StaffHead(Player player, Vector3 fallback)
    {
        VisEquipment vis = player.GetComponent<VisEquipment>();
        Transform hand = vis ? vis.m_rightHand : null;
        // The staff is taken as the right hand's last child, and 0.95 along its local z is the
        // head. Without VisEquipment, a right hand or any child, the fallback is used.
        return hand && hand.childCount > 0 ? hand.GetChild(hand.childCount - 1).TransformPoint(new Vector3(0f, 0f, 0.95f)) : fallback;
    }

    public static void ShowBolt(Vector3 from, Vector3 to, bool struck)
    {
        Bolt.Spawn(from, to, 0.3f, 0.3f, Vfx.Purple, 0.5f, struck ? 3.5f : 0f, 9f);
        Bolt.Spawn(from, to, 0.1f, 0.22f, Color.Lerp(Vfx.Purple, Color.white, 0.65f), 0.3f, 0f);
        Vfx.PlayGameEffect(Settings.BoltEffects.Value, from, Quaternion.identity, 12f);
        if (!struck) return;
        // On a hit, four short sparks fly from the end point in random directions, each 0.6 to 1.4
        // m long.
        for (int i = 0; i < 4; i++) Bolt.Spawn(to, to + UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(0.6f, 1.4f), 0.1f, 0.25f, Vfx.Purple, 0.25f, 0f);
        Vfx.PlayGameEffect(Settings.BoltHitEffects.Value, to, Quaternion.identity, 12f);
    }

    public static void ShowStrike(Vector3 centre, float radius)
    {
        Vector3 ground = Vfx.OnGround(centre);
        Vector2 offset = UnityEngine.Random.insideUnitCircle * 7f;
        // The bolt starts 48 m above the ground point, shifted sideways by up to 7 m so it comes
        // down at a slant.
        Vector3 top = ground + new Vector3(offset.x, 48f, offset.y);
        Bolt.Spawn(top, ground, 1.3f, 0.5f, Vfx.Purple, 2.6f, 8f, Mathf.Max(30f, radius * 3f));
        Bolt.Spawn(top, ground, 0.45f, 0.4f, Color.Lerp(Vfx.Purple, Color.white, 0.7f), 1.6f, 0f);
        GroundRing.Spawn(ground, radius, 0.8f, Vfx.Purple, 0.6f, 0.3f);
        for (int i = 0; i < 9; i++)
        {
            // Nine spokes are spaced evenly around the ring, and each is jittered by up to 0.3 of
            // a slot, which is about 12 degrees.
            float angle = 2f * Mathf.PI * (i + UnityEngine.Random.Range(-0.3f, 0.3f)) / 9f;
            Vector3 target = Vfx.OnGround(ground + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * radius);
            Bolt.Spawn(ground + Vector3.up * 0.3f, target + Vector3.up * 0.3f, 0.18f, 0.45f, Vfx.Purple, 0.7f, 0f);
        }
        // The configured strike effects at the point of impact.
        Vfx.PlayGameEffect(Settings.StrikeEffects.Value, ground, Quaternion.identity, 12f);
    }
}
