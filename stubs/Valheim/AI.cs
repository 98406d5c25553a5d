// Stand-in for the game Valheim's creature minds: BaseAI, MonsterAI, AnimalAI, IUpdateAI and StaticTarget
// (plain stand-in: factions, sleeping, following, chasing and attacking, fleeing and wandering; see README).
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>Something thought about once a physics step by MonoUpdaters.</summary>
public interface IUpdateAI
{
    bool UpdateAI(float deltaTime);
}

/// <summary>Something a creature could attack that is not a character (a building, a cart).</summary>
public class StaticTarget : MonoBehaviour
{
}

/// <summary>A creature's mind: who its enemies are, and how it moves where it wants to go.</summary>
public class BaseAI : MonoBehaviour, IUpdateAI
{
    public float m_viewRange = 30f;
    public float m_randomMoveRange = 10f;

    protected Character m_character;
    protected ZNetView m_nview;
    protected Vector3 m_spawnPoint;

    private void Awake()
    {
        m_character = GetComponent<Character>();
        m_nview = GetComponent<ZNetView>();
        m_spawnPoint = transform.position;
        OnAwake();
    }

    private void OnEnable()
    {
        MonoUpdaters.s_updateAI.Add(this);
    }

    private void OnDisable()
    {
        MonoUpdaters.s_updateAI.Remove(this);
    }

    private void OnDestroy()
    {
        MonoUpdaters.s_updateAI.Remove(this);
    }

    protected virtual void OnAwake()
    {
    }

    /// <summary>
    /// Different factions are enemies; tamed creatures side with the players; two players only when both have PvP on.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsEnemy(Character a, Character b)
    {
        if (a == null || b == null || a == b)
        {
            return false;
        }
        if (a.IsPlayer() && b.IsPlayer())
        {
            return a.IsPVPEnabled() && b.IsPVPEnabled();
        }
        Character.Faction factionA = a.IsTamed() ? Character.Faction.Players : a.GetFaction();
        Character.Faction factionB = b.IsTamed() ? Character.Faction.Players : b.GetFaction();
        return factionA != factionB;
    }

    /// <summary>False when there is nothing to think for: no valid object, or a dead body.</summary>
    public virtual bool UpdateAI(float deltaTime)
    {
        return this && m_nview != null && m_nview.IsValid() && m_character && !m_character.IsDead();
    }

    /// <summary>Called when its character is hit.</summary>
    public virtual void OnDamaged(Character attacker)
    {
    }

    /// <summary>The nearest living enemy within the range.</summary>
    protected Character FindEnemy(float range)
    {
        Character best = null;
        float bestDistance = range;
        foreach (Character other in Character.GetAllCharacters())
        {
            if (!other || other == m_character || other.IsDead())
            {
                continue;
            }
            float distance = Vector3.Distance(other.transform.position, transform.position);
            if (distance <= bestDistance && IsEnemy(m_character, other))
            {
                best = other;
                bestDistance = distance;
            }
        }
        return best;
    }

    protected void MoveTowards(Vector3 point, bool run)
    {
        Vector3 dir = point - transform.position;
        dir.y = 0f;
        m_character.SetMoveDir(dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.zero);
        m_character.SetRun(run);
    }

    protected void StopMoving()
    {
        m_character.SetMoveDir(Vector3.zero);
    }

    protected void LookAt(Vector3 point)
    {
        m_character.SetLookDir(point - m_character.GetEyePoint());
    }

    protected static float DistanceXZ(Vector3 a, Vector3 b)
    {
        a.y = 0f;
        b.y = 0f;
        return Vector3.Distance(a, b);
    }
}

/// <summary>
/// A monster's mind: asleep until woken; awake, it chases and attacks its nearest enemy with the weapon it holds,
/// and else keeps near the one it follows.
/// </summary>
public class MonsterAI : BaseAI
{
    /// <summary>Whether it lies asleep; an enemy within the wake-up range, a hit or RPC_Wakeup wakes it.</summary>
    public bool m_sleeping;
    public float m_wakeupRange = 5f;

    private static readonly int s_sleepingKey = "sleeping".GetStableHashCode();

    protected Character m_targetCreature;
    protected StaticTarget m_targetStatic;

    private GameObject m_follow;
    private float m_updateTargetTimer;
    /// <summary>Time since its last attack, on its own (possibly slowed) clock.</summary>
    private float m_timeSinceAttack;

    protected override void OnAwake()
    {
        m_targetCreature = null;
        m_targetStatic = null;
        m_follow = null;
        m_timeSinceAttack = 1000f;
        if (m_nview)
        {
            m_sleeping = m_nview.IsValid() ? m_nview.GetZDO().GetInt(s_sleepingKey, m_sleeping ? 1 : 0) != 0 : m_sleeping;
            m_nview.Register("RPC_Wakeup", RPC_Wakeup);
        }
    }

    private void RPC_Wakeup(long sender)
    {
        Wakeup();
    }

    public void Wakeup()
    {
        m_sleeping = false;
        m_nview?.GetZDO()?.Set(s_sleepingKey, 0);
    }

    public void SetFollowTarget(GameObject go)
    {
        m_follow = go;
    }

    public GameObject GetFollowTarget()
    {
        return m_follow;
    }

    public Character GetTargetCreature()
    {
        return m_targetCreature;
    }

    public override void OnDamaged(Character attacker)
    {
        Wakeup();
        if (attacker && IsEnemy(m_character, attacker))
        {
            m_targetCreature = attacker;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool UpdateAI(float dt)
    {
        if (!base.UpdateAI(dt))
        {
            return false;
        }
        if (m_sleeping)
        {
            StopMoving();
            if (FindEnemy(m_wakeupRange))
            {
                Wakeup();
            }
            return true;
        }

        if (m_targetCreature && (m_targetCreature.IsDead() || !IsEnemy(m_character, m_targetCreature) ||
                                 Vector3.Distance(m_targetCreature.transform.position, transform.position) > m_viewRange * 1.5f))
        {
            m_targetCreature = null;
        }
        m_updateTargetTimer -= dt;
        m_timeSinceAttack += dt;
        if (m_updateTargetTimer <= 0f)
        {
            m_updateTargetTimer = 1f;
            Character nearest = FindEnemy(m_viewRange);
            if (nearest)
            {
                m_targetCreature = nearest;
            }
        }

        Humanoid humanoid = m_character as Humanoid;
        if (m_targetCreature && humanoid)
        {
            ItemDrop.ItemData weapon = humanoid.GetCurrentWeapon();
            float range = weapon != null ? weapon.m_shared.m_aiAttackRange : 0f;
            float gap = DistanceXZ(m_targetCreature.transform.position, transform.position) - m_targetCreature.GetRadius() - m_character.GetRadius();
            if (weapon == null || gap > range)
            {
                MoveTowards(m_targetCreature.transform.position, true);
            }
            else
            {
                StopMoving();
                LookAt(m_targetCreature.GetCenterPoint());
                if (!humanoid.InAttack() && m_timeSinceAttack >= weapon.m_shared.m_aiAttackInterval &&
                    humanoid.StartAttack(m_targetCreature, false))
                {
                    m_timeSinceAttack = 0f;
                }
            }
            return true;
        }

        if (m_follow)
        {
            float distance = DistanceXZ(m_follow.transform.position, transform.position);
            if (distance > 3f + m_character.GetRadius())
            {
                MoveTowards(m_follow.transform.position, distance > 10f);
            }
            else
            {
                StopMoving();
            }
            return true;
        }

        StopMoving();
        return true;
    }
}

/// <summary>An animal's mind: it runs from its enemies, and else wanders about where it was born.</summary>
public class AnimalAI : BaseAI
{
    public float m_fleeRange = 15f;

    private Vector3 m_wanderTarget;
    private float m_wanderTimer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override bool UpdateAI(float dt)
    {
        if (!base.UpdateAI(dt))
        {
            return false;
        }
        Character threat = FindEnemy(m_fleeRange);
        if (threat)
        {
            MoveTowards(transform.position * 2f - threat.transform.position, true);
            return true;
        }
        m_wanderTimer -= dt;
        if (m_wanderTimer <= 0f)
        {
            m_wanderTimer = Random.Range(3f, 6f);
            Vector2 step = Random.insideUnitCircle * m_randomMoveRange;
            m_wanderTarget = m_spawnPoint + new Vector3(step.x, 0f, step.y);
        }
        if (DistanceXZ(m_wanderTarget, transform.position) > 1f)
        {
            MoveTowards(m_wanderTarget, false);
        }
        else
        {
            StopMoving();
        }
        return true;
    }
}
