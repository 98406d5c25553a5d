// Stand-in for the game Valheim's attacks and shots: Attack and Projectile
// (plain stand-in: costs, melee hits in front, projectiles that fly, fall and hit; see README).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>One attack of a weapon: what it costs, and what it does when its blow lands or its shot leaves.</summary>
[Serializable]
public class Attack
{
    public enum AttackType
    {
        Horizontal,
        Vertical,
        Projectile,
        None,
        Area,
        TriggerProjectile,
    }

    public AttackType m_attackType;
    /// <summary>The animation it plays; an attack without one cannot be made.</summary>
    public string m_attackAnimation = "";
    public string m_chargeAnimationBool = "";
    public bool m_loopingAttack;
    public bool m_bowDraw;
    public bool m_requiresReload;

    public float m_attackStamina;
    public float m_attackEitr;
    public float m_attackHealth;
    public float m_attackHealthPercentage;
    /// <summary>When set, the costs are paid at each trigger instead of at the start.</summary>
    public bool m_perBurstResourceUsage;

    public float m_damageMultiplier = 1f;
    public float m_forceMultiplier = 1f;
    public float m_staggerMultiplier = 1f;
    public float m_raiseSkillAmount = 1f;

    // Melee: what is within this reach and angle in front is hit.
    public float m_attackRange = 1.5f;
    public float m_attackHeight = 1f;
    public float m_attackOffset;
    public float m_attackRayWidth;
    public float m_attackAngle = 90f;

    // Projectile: this many shots, this many times, at this speed.
    public GameObject m_attackProjectile;
    public float m_projectileVel = 10f;
    public int m_projectiles = 1;
    public int m_projectileBursts = 1;

    [NonSerialized]
    public Humanoid m_character;
    [NonSerialized]
    public ItemDrop.ItemData m_weapon;

    private static readonly Collider[] s_found = new Collider[256];
    private static int s_meleeMask;

    public Attack Clone()
    {
        return (Attack) MemberwiseClone();
    }

    /// <summary>Begins the attack: pays its eitr, stamina and health, and refuses without enough.</summary>
    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public bool Start(Humanoid character, Rigidbody body, CharacterAnimEvent animEvent, VisEquipment visEquipment, ItemDrop.ItemData weapon)
    {
        // In Valheim, Start also sets off the attack's animation, and an animation event later
        // calls OnAttackTrigger. This stub plays nothing and ignores body, animEvent and
        // visEquipment, so the blow lands only when something calls OnAttackTrigger.
        m_character = character;
        m_weapon = weapon;
        if (m_perBurstResourceUsage)
        {
            return HaveResources();
        }
        if (!HaveResources())
        {
            return false;
        }
        PayResources();
        return true;
    }

    private float HealthCost()
    {
        return m_attackHealth + m_character.GetMaxHealth() * m_attackHealthPercentage / 100f;
    }

    private bool HaveResources()
    {
        if (m_character is Player player)
        {
            if (m_attackEitr > 0f && !player.HaveEitr(m_attackEitr))
            {
                player.Message(MessageHud.MessageType.Center, "Not enough eitr");
                return false;
            }
            if (m_attackStamina > 0f && !player.HaveStamina(m_attackStamina))
            {
                player.Message(MessageHud.MessageType.Center, "Not enough stamina");
                return false;
            }
        }
        float health = HealthCost();
        if (health > 0f && m_character.GetHealth() <= health)
        {
            m_character.Message(MessageHud.MessageType.Center, "Not enough health");
            return false;
        }
        return true;
    }

    private void PayResources()
    {
        if (m_character is Player player)
        {
            player.UseEitr(m_attackEitr);
            player.UseStamina(m_attackStamina);
        }
        float health = HealthCost();
        if (health > 0f)
        {
            m_character.SetHealth(m_character.GetHealth() - health);
        }
    }

    /// <summary>The moment the blow lands or the shot leaves: wears the weapon, then hits or fires.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnAttackTrigger()
    {
        if (!m_character || m_character.IsDead() || m_weapon == null)
        {
            return;
        }
        if (m_perBurstResourceUsage)
        {
            if (!HaveResources())
            {
                return;
            }
            PayResources();
        }
        if (m_character.IsPlayer() && m_weapon.m_shared.m_useDurability)
        {
            m_weapon.m_durability = Mathf.Max(0f, m_weapon.m_durability - m_weapon.m_shared.m_useDurabilityDrain * Game.m_durabilityRate);
        }
        switch (m_attackType)
        {
            case AttackType.Horizontal:
            case AttackType.Vertical:
                DoMeleeAttack();
                break;
            case AttackType.Projectile:
            case AttackType.TriggerProjectile:
                for (int burst = 0; burst < Mathf.Max(1, m_projectileBursts); burst++)
                {
                    FireProjectileBurst();
                }
                break;
        }
    }

    /// <summary>The weapon's damage, raised by the attacker's level (half again a level) and rolled on its skill.</summary>
    private HitData NewHit(Vector3 point, Vector3 dir)
    {
        HitData.DamageTypes damage = m_weapon.GetDamage();
        damage.Modify(m_damageMultiplier * (1f + 0.5f * (m_character.GetLevel() - 1)));
        damage.Modify(m_character.GetRandomSkillFactor(m_weapon.m_shared.m_skillType));
        HitData hit = new HitData
        {
            m_damage = damage,
            m_point = point,
            m_dir = dir,
            m_pushForce = m_weapon.m_shared.m_attackForce * m_forceMultiplier,
            m_staggerMultiplier = m_staggerMultiplier,
            m_skill = m_weapon.m_shared.m_skillType,
            m_blockable = true,
            m_dodgeable = true,
            m_hitType = m_character.IsPlayer() ? HitData.HitType.PlayerHit : HitData.HitType.EnemyHit,
        };
        hit.SetAttacker(m_character);
        return hit;
    }

    /// <summary>Hits every enemy, and everything else that can be damaged, within reach and angle in front.</summary>
    private void DoMeleeAttack()
    {
        Vector3 origin = m_character.transform.position;
        Vector3 forward = m_character.transform.forward;
        float reach = m_attackRange + m_character.GetRadius();
        bool hitAny = false;

        foreach (Character target in new List<Character>(Character.GetAllCharacters()))
        {
            if (!target || target == m_character || target.IsDead() || !BaseAI.IsEnemy(m_character, target))
            {
                continue;
            }
            if (InFront(origin, forward, target.transform.position, reach + target.GetRadius()))
            {
                target.Damage(NewHit(target.GetCenterPoint(), forward));
                hitAny = true;
            }
        }

        if (s_meleeMask == 0)
        {
            s_meleeMask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid", "vehicle", "hitbox");
        }
        HashSet<IDestructible> done = new HashSet<IDestructible>();
        int count = Physics.OverlapSphereNonAlloc(origin + Vector3.up * m_attackHeight, reach + 2f, s_found, s_meleeMask, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < count; i++)
        {
            Collider found = s_found[i];
            if (!found || found.GetComponentInParent<Character>())
            {
                continue;
            }
            IDestructible other = found.GetComponentInParent<IDestructible>();
            if (other == null || !done.Add(other))
            {
                continue;
            }
            Vector3 point = found.bounds.center;
            if (InFront(origin, forward, point, reach + found.bounds.extents.magnitude))
            {
                other.Damage(NewHit(point, forward));
                hitAny = true;
            }
        }

        if (hitAny)
        {
            m_character.RaiseSkill(m_weapon.m_shared.m_skillType, m_raiseSkillAmount);
        }
    }

    private bool InFront(Vector3 origin, Vector3 forward, Vector3 point, float reach)
    {
        Vector3 to = point - origin;
        to.y = 0f;
        if (to.magnitude > reach)
        {
            return false;
        }
        forward.y = 0f;
        return to.magnitude < 0.3f || Vector3.Angle(forward, to) <= m_attackAngle * 0.5f;
    }

    /// <summary>The attack's shots leave from before the eye, along the aim.</summary>
    private void FireProjectileBurst()
    {
        if (!m_attackProjectile)
        {
            return;
        }
        Vector3 eye = m_character.GetEyePoint();
        Vector3 aim = m_character is Player player ? player.GetAimDir(eye) : m_character.GetLookDir();
        aim = aim.sqrMagnitude > 0.0001f ? aim.normalized : m_character.transform.forward;
        Vector3 from = eye + aim * (0.5f + m_character.GetRadius());
        for (int i = 0; i < Mathf.Max(1, m_projectiles); i++)
        {
            GameObject shot = UnityEngine.Object.Instantiate(m_attackProjectile, from, Quaternion.LookRotation(aim));
            Projectile projectile = shot.GetComponent<Projectile>();
            if (projectile)
            {
                projectile.Setup(m_character, aim * m_projectileVel, -1f, NewHit(from, aim), m_weapon, null);
            }
        }
        m_character.RaiseSkill(m_weapon.m_shared.m_skillType, m_raiseSkillAmount);
    }
}

/// <summary>A shot: it flies, falls by its gravity, and hits the first thing in its path with its damage.</summary>
public class Projectile : MonoBehaviour
{
    public HitData.DamageTypes m_damage;
    public float m_attackForce;
    /// <summary>How fast it falls, in m/s².</summary>
    public float m_gravity;
    /// <summary>Seconds it flies before it is gone.</summary>
    public float m_ttl = 4f;
    public float m_rayRadius;

    private Vector3 m_vel;
    private Character m_owner;
    private Skills.SkillType m_skill;
    private bool m_didHit;

    private static int s_mask;

    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_vel = velocity;
        if (hitData != null)
        {
            m_damage = hitData.m_damage;
            m_attackForce = hitData.m_pushForce;
            m_skill = hitData.m_skill;
        }
        if (velocity.sqrMagnitude > 0.0001f)
        {
            transform.rotation = Quaternion.LookRotation(velocity);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FixedUpdate()
    {
        if (m_didHit)
        {
            return;
        }
        if (s_mask == 0)
        {
            s_mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "piece_nonsolid", "terrain",
                                       "character", "character_net", "character_ghost", "hitbox", "character_noenv", "vehicle");
        }
        float dt = Time.fixedDeltaTime;
        m_vel += Vector3.down * (m_gravity * dt);
        Vector3 from = transform.position;
        Vector3 step = m_vel * dt;
        float length = step.magnitude;
        if (length > 0.0001f)
        {
            Vector3 dir = step / length;
            RaycastHit[] hits = m_rayRadius > 0f
                ? Physics.SphereCastAll(from, m_rayRadius, dir, length, s_mask, QueryTriggerInteraction.Ignore)
                : Physics.RaycastAll(from, dir, length, s_mask, QueryTriggerInteraction.Ignore);
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (RaycastHit hit in hits)
            {
                if (!hit.collider || (m_owner && hit.collider.GetComponentInParent<Character>() == m_owner))
                {
                    continue;
                }
                OnHit(hit.collider, hit.distance > 0f ? hit.point : from);
                return;
            }
            transform.position = from + step;
            transform.rotation = Quaternion.LookRotation(dir);
        }
        m_ttl -= dt;
        if (m_ttl <= 0f)
        {
            Remove();
        }
    }

    private void OnHit(Collider collider, Vector3 point)
    {
        m_didHit = true;
        transform.position = point;
        IDestructible struck = collider.GetComponentInParent<IDestructible>();
        Character character = struck as Character;
        if (struck != null && (!character || !m_owner || BaseAI.IsEnemy(m_owner, character)))
        {
            HitData hit = new HitData
            {
                m_damage = m_damage,
                m_point = point,
                m_dir = m_vel.normalized,
                m_pushForce = m_attackForce,
                m_skill = m_skill,
                m_ranged = true,
                m_blockable = true,
                m_dodgeable = true,
                m_hitType = m_owner && m_owner.IsPlayer() ? HitData.HitType.PlayerHit : HitData.HitType.EnemyHit,
            };
            hit.SetAttacker(m_owner);
            struck.Damage(hit);
        }
        Remove();
    }

    private void Remove()
    {
        if (ZNetScene.instance && GetComponent<ZNetView>())
        {
            ZNetScene.instance.Destroy(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
