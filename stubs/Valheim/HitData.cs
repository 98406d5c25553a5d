// Stand-in for the game Valheim's HitData and its DamageTypes, and the IDestructible interface
// (plain stand-in: no resistances; see README).
using UnityEngine;

/// <summary>Something a hit can damage: a character, a rock, a tree.</summary>
public interface IDestructible
{
    void Damage(HitData hit);
}

/// <summary>One hit: its damage by type, where and which way it lands, its push and stagger.</summary>
public class HitData
{
    public enum HitType
    {
        Undefined,
        EnemyHit,
        PlayerHit,
        Fall,
        Impact,
        Self,
    }

    [System.Serializable]
    public struct DamageTypes
    {
        public float m_damage;
        public float m_blunt;
        public float m_slash;
        public float m_pierce;
        public float m_chop;
        public float m_pickaxe;
        public float m_fire;
        public float m_frost;
        public float m_lightning;
        public float m_poison;
        public float m_spirit;

        public void Modify(float multiplier)
        {
            m_damage *= multiplier;
            m_blunt *= multiplier;
            m_slash *= multiplier;
            m_pierce *= multiplier;
            m_chop *= multiplier;
            m_pickaxe *= multiplier;
            m_fire *= multiplier;
            m_frost *= multiplier;
            m_lightning *= multiplier;
            m_poison *= multiplier;
            m_spirit *= multiplier;
        }

        public void Add(DamageTypes other, int multiplier = 1)
        {
            m_damage += other.m_damage * multiplier;
            m_blunt += other.m_blunt * multiplier;
            m_slash += other.m_slash * multiplier;
            m_pierce += other.m_pierce * multiplier;
            m_chop += other.m_chop * multiplier;
            m_pickaxe += other.m_pickaxe * multiplier;
            m_fire += other.m_fire * multiplier;
            m_frost += other.m_frost * multiplier;
            m_lightning += other.m_lightning * multiplier;
            m_poison += other.m_poison * multiplier;
            m_spirit += other.m_spirit * multiplier;
        }

        /// <summary>What a character loses: every type but the tool damages (chop, pickaxe).</summary>
        public float GetTotalDamage()
        {
            return m_damage + m_blunt + m_slash + m_pierce + m_fire + m_frost + m_lightning + m_poison + m_spirit;
        }
    }

    public DamageTypes m_damage;
    public Vector3 m_point;
    public Vector3 m_dir;
    public float m_pushForce;
    public float m_staggerMultiplier = 1f;
    public bool m_blockable;
    public bool m_dodgeable;
    public bool m_ranged;
    public Skills.SkillType m_skill;
    public HitType m_hitType;

    private Character m_attacker;

    public void SetAttacker(Character attacker)
    {
        m_attacker = attacker;
    }

    public Character GetAttacker()
    {
        return m_attacker;
    }

    public float GetTotalDamage()
    {
        return m_damage.GetTotalDamage();
    }
}
