// Stand-in for the game Valheim's status effects: StatusEffect and SEMan (plain stand-in; see README).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>A timed effect on a character; SEMan puts a copy of the template on the character and ticks it.</summary>
public class StatusEffect : ScriptableObject
{
    public string m_name = "";
    public string m_tooltip = "";
    public Sprite m_icon;
    /// <summary>Seconds it lasts; 0 or less: until it is removed.</summary>
    public float m_ttl;
    public EffectList m_startEffects = new EffectList();

    [System.NonSerialized]
    public Character m_character;
    [System.NonSerialized]
    public float m_time;

    public int NameHash()
    {
        return name.GetStableHashCode();
    }

    /// <summary>A copy of this template, under the template's own name.</summary>
    public StatusEffect Clone()
    {
        StatusEffect copy = Instantiate(this);
        copy.name = name;
        copy.m_character = null;
        copy.m_time = 0f;
        return copy;
    }

    public virtual void Setup(Character character)
    {
        m_character = character;
    }

    public virtual void UpdateStatusEffect(float dt)
    {
        m_time += dt;
    }

    public virtual bool IsDone()
    {
        return m_ttl > 0f && m_time > m_ttl;
    }

    public virtual void Stop()
    {
    }

    public virtual void OnDestroy()
    {
    }

    public virtual void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
    {
    }

    public void ResetTime()
    {
        m_time = 0f;
    }

    public float GetRemaningTime()
    {
        return m_ttl - m_time;
    }
}

/// <summary>A character's status effects: added as copies, ticked each physics step, ended at their time.</summary>
public class SEMan
{
    public static readonly int s_statusEffectFrost = "Frost".GetStableHashCode();

    protected readonly Character m_character;
    protected readonly List<StatusEffect> m_statusEffects = new List<StatusEffect>();
    private readonly List<StatusEffect> m_removed = new List<StatusEffect>();

    public SEMan(Character character, ZNetView nview)
    {
        m_character = character;
    }

    /// <summary>A copy of the template on this character; one already there has its time restarted when asked.</summary>
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        if (statusEffect == null)
        {
            return null;
        }
        StatusEffect existing = GetStatusEffect(statusEffect.NameHash());
        if (existing != null)
        {
            if (resetTime)
            {
                existing.ResetTime();
            }
            return existing;
        }
        StatusEffect copy = statusEffect.Clone();
        m_statusEffects.Add(copy);
        copy.Setup(m_character);
        return copy;
    }

    /// <summary>By name: the template is looked up in ObjectDB.</summary>
    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f)
    {
        StatusEffect template = ObjectDB.instance ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        return template != null ? AddStatusEffect(template, resetTime, itemLevel, skillLevel) : null;
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        StatusEffect effect = GetStatusEffect(nameHash);
        if (effect == null)
        {
            return false;
        }
        Remove(effect);
        return true;
    }

    public void RemoveAllStatusEffects(bool quiet = false)
    {
        foreach (StatusEffect effect in new List<StatusEffect>(m_statusEffects))
        {
            Remove(effect);
        }
    }

    private void Remove(StatusEffect effect)
    {
        m_statusEffects.Remove(effect);
        effect.Stop();
        Object.Destroy(effect);
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect effect in m_statusEffects)
        {
            if (effect && effect.NameHash() == nameHash)
            {
                return effect;
            }
        }
        return null;
    }

    public List<StatusEffect> GetStatusEffects()
    {
        return m_statusEffects;
    }

    /// <summary>Ticks every effect and ends those whose time is up.</summary>
    public void Update(float dt)
    {
        foreach (StatusEffect effect in new List<StatusEffect>(m_statusEffects))
        {
            if (!m_statusEffects.Contains(effect))
            {
                continue;
            }
            effect.UpdateStatusEffect(dt);
            if (effect.IsDone())
            {
                m_removed.Add(effect);
            }
        }
        foreach (StatusEffect effect in m_removed)
        {
            if (m_statusEffects.Contains(effect))
            {
                Remove(effect);
            }
        }
        m_removed.Clear();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyStatusEffectSpeedMods(ref float speed, Vector3 dir)
    {
        float baseSpeed = speed;
        foreach (StatusEffect effect in m_statusEffects)
        {
            effect.ModifySpeed(baseSpeed, ref speed, m_character, dir);
        }
    }
}
