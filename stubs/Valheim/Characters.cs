// Stand-in for the game Valheim's characters: Character, Humanoid, Player, Skills, VisEquipment and
// CharacterAnimEvent (plain stand-in: health, levels, damage, push, stagger, death and movement; see README).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>Anything that lives: health by level, status effects, damage, push, stagger, death, and walking where it is told.</summary>
public class Character : MonoBehaviour, IDestructible, IMonoUpdater
{
    public enum Faction
    {
        Players,
        AnimalsVeg,
        ForestMonsters,
        Undead,
        Demon,
        MountainMonsters,
        SeaMonsters,
        PlainsMonsters,
        Boss,
        MistlandsMonsters,
        Dverger,
        PlayerSpawned,
    }

    private static readonly List<Character> s_characters = new List<Character>();
    // Kept in the ZDO, as the game does, so a character made again from it keeps them.
    private static readonly int s_levelKey = "level".GetStableHashCode();
    private static readonly int s_tamedKey = "tamed".GetStableHashCode();

    /// <summary>A name token such as "$enemy_greydwarf", shown through Localization.</summary>
    public string m_name = "";
    public Faction m_faction = Faction.AnimalsVeg;
    public bool m_boss;
    /// <summary>Health at level 1; each level above adds it again.</summary>
    public float m_health = 10f;
    public float m_walkSpeed = 2f;
    public float m_runSpeed = 5f;
    /// <summary>The share of its maximum health that the stagger damage must reach to stagger it.</summary>
    public float m_staggerDamageFactor = 0.3f;
    public bool m_flying;
    /// <summary>Whether it comes into the world tame (the game's own summons).</summary>
    public bool m_tamed;
    public Transform m_eye;

    protected ZNetView m_nview;
    protected Rigidbody m_body;
    protected Collider m_collider;
    protected BaseAI m_baseAI;
    protected SEMan m_seman;
    protected Vector3 m_lookDir = Vector3.forward;

    private int m_level = 1;
    private float m_currentHealth;
    protected bool m_dead;
    private Vector3 m_moveDir;
    private bool m_run;
    private Vector3 m_pushVelocity;
    private float m_staggerDamage;
    private float m_staggerTimer;

    private const float StaggerSeconds = 1f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
        m_collider = GetComponent<Collider>();
        m_baseAI = GetComponent<BaseAI>();
        m_seman = new SEMan(this, m_nview);
        m_lookDir = transform.forward;
        if (m_nview != null && m_nview.IsValid())
        {
            m_level = m_nview.GetZDO().GetInt(s_levelKey, m_level);
            m_tamed = m_nview.GetZDO().GetInt(s_tamedKey, m_tamed ? 1 : 0) != 0;
        }
        m_currentHealth = GetMaxHealth();
        s_characters.Add(this);
        OnAwake();
    }

    private void OnEnable()
    {
        MonoUpdaters.s_customFixedUpdate.Add(this);
    }

    private void OnDisable()
    {
        MonoUpdaters.s_customFixedUpdate.Remove(this);
    }

    private void OnDestroy()
    {
        s_characters.Remove(this);
        MonoUpdaters.s_customFixedUpdate.Remove(this);
        m_seman?.RemoveAllStatusEffects(true);
        OnDestroyed();
    }

    /// <summary>What a kind of character adds to waking.</summary>
    protected virtual void OnAwake()
    {
    }

    protected virtual void OnDestroyed()
    {
    }

    public static List<Character> GetAllCharacters()
    {
        return s_characters;
    }

    public static void GetCharactersInRange(Vector3 point, float radius, List<Character> characters)
    {
        foreach (Character character in s_characters)
        {
            if (character && Vector3.Distance(character.transform.position, point) < radius)
            {
                characters.Add(character);
            }
        }
    }

    // ------------------------------------------------------------------ the frame

    public virtual void CustomFixedUpdate(float fixedDeltaTime)
    {
        if (!this || m_nview == null || !m_nview.IsValid() || IsDead())
        {
            return;
        }
        if (m_staggerTimer > 0f)
        {
            m_staggerTimer -= fixedDeltaTime;
        }
        // Stagger damage wears off over five seconds.
        m_staggerDamage = Mathf.Max(0f, m_staggerDamage - GetMaxHealth() * m_staggerDamageFactor * 0.2f * fixedDeltaTime);
        UpdateMotion(fixedDeltaTime);
        // The status effects come after the character's own motion, so what they set on its body stands.
        m_seman.Update(fixedDeltaTime);
    }

    /// <summary>Walks or runs along the move direction at the speed the status effects leave, and carries any push.</summary>
    private void UpdateMotion(float dt)
    {
        Vector3 dir = IsStaggering() ? Vector3.zero : m_moveDir;
        if (!m_flying)
        {
            dir.y = 0f;
        }
        if (dir.sqrMagnitude > 1f)
        {
            dir.Normalize();
        }
        float speed = m_run ? m_runSpeed : m_walkSpeed;
        m_seman.ApplyStatusEffectSpeedMods(ref speed, dir);
        Vector3 velocity = dir * speed + m_pushVelocity;
        // A push dies away at a rate of 2 a second, so it carries half its speed in metres.
        m_pushVelocity -= m_pushVelocity * Mathf.Min(1f, 2f * dt);
        if (m_pushVelocity.sqrMagnitude < 0.0001f)
        {
            m_pushVelocity = Vector3.zero;
        }
        if (m_body && !m_body.isKinematic)
        {
            Vector3 current = m_body.linearVelocity;
            m_body.linearVelocity = new Vector3(velocity.x, m_flying ? velocity.y : current.y, velocity.z);
        }
        else
        {
            transform.position += velocity * dt;
        }
        if (!IsPlayer() && dir.sqrMagnitude > 0.0001f)
        {
            Vector3 flat = new Vector3(dir.x, 0f, dir.z);
            if (flat.sqrMagnitude > 0.0001f)
            {
                transform.rotation = Quaternion.LookRotation(flat);
            }
        }
    }

    // ------------------------------------------------------------------ damage

    public virtual void Damage(HitData hit)
    {
        if (!this || IsDead() || m_nview == null || !m_nview.IsValid())
        {
            return;
        }
        if (m_baseAI)
        {
            m_baseAI.OnDamaged(hit.GetAttacker());
        }
        float damage = hit.GetTotalDamage();
        float mass = GetMass();
        if (hit.m_pushForce > 0f)
        {
            Vector3 dir = hit.m_dir;
            dir.y = 0f;
            if (dir.sqrMagnitude > 0.0001f)
            {
                m_pushVelocity += dir.normalized * (hit.m_pushForce / mass);
            }
        }
        // The push counts towards a stagger as well as the damage.
        m_staggerDamage += (damage + hit.m_pushForce / mass) * hit.m_staggerMultiplier;
        if (m_staggerDamage > 0f && m_staggerDamage >= GetMaxHealth() * m_staggerDamageFactor)
        {
            m_staggerDamage = 0f;
            Stagger(-hit.m_dir);
        }
        if (damage <= 0f)
        {
            return;
        }
        m_currentHealth -= damage;
        if (m_currentHealth <= 0f)
        {
            m_currentHealth = 0f;
            OnDeath();
        }
    }

    protected virtual void OnDeath()
    {
        m_dead = true;
        if (ZNetScene.instance)
        {
            ZNetScene.instance.Destroy(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public void Stagger(Vector3 forceDirection)
    {
        m_staggerTimer = StaggerSeconds;
        OnStagger();
    }

    protected virtual void OnStagger()
    {
    }

    public bool IsStaggering()
    {
        return m_staggerTimer > 0f;
    }

    public bool IsDead()
    {
        return m_dead;
    }

    public void Heal(float hp, bool showText = true)
    {
        if (IsDead() || hp <= 0f)
        {
            return;
        }
        m_currentHealth = Mathf.Min(GetMaxHealth(), m_currentHealth + hp);
    }

    public float GetHealth()
    {
        return m_currentHealth;
    }

    public float GetMaxHealth()
    {
        return m_health * m_level;
    }

    public void SetHealth(float health)
    {
        m_currentHealth = Mathf.Clamp(health, 0f, GetMaxHealth());
        if (m_currentHealth <= 0f && !IsDead())
        {
            OnDeath();
        }
    }

    // ------------------------------------------------------------------ who it is

    public int GetLevel()
    {
        return m_level;
    }

    /// <summary>A new level: a character at full health stays at full health.</summary>
    public void SetLevel(int level)
    {
        bool full = m_currentHealth >= GetMaxHealth();
        m_level = Mathf.Max(1, level);
        m_nview?.GetZDO()?.Set(s_levelKey, m_level);
        m_currentHealth = full ? GetMaxHealth() : Mathf.Min(m_currentHealth, GetMaxHealth());
    }

    public bool IsTamed()
    {
        return m_tamed;
    }

    public void SetTamed(bool tamed)
    {
        m_tamed = tamed;
        m_nview?.GetZDO()?.Set(s_tamedKey, tamed ? 1 : 0);
    }

    public virtual bool IsPlayer()
    {
        return false;
    }

    public virtual bool IsPVPEnabled()
    {
        return false;
    }

    public bool IsBoss()
    {
        return m_boss;
    }

    public Faction GetFaction()
    {
        return m_faction;
    }

    public SEMan GetSEMan()
    {
        return m_seman;
    }

    public BaseAI GetBaseAI()
    {
        return m_baseAI;
    }

    public bool IsOwner()
    {
        return m_nview != null && m_nview.IsValid() && m_nview.IsOwner();
    }

    public bool InInterior()
    {
        return transform.position.y > 3000f;
    }

    // ------------------------------------------------------------------ body and motion

    public bool IsFlying()
    {
        return m_flying;
    }

    public bool IsOnGround()
    {
        int mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "vehicle");
        return Physics.Raycast(transform.position + Vector3.up * 0.3f, Vector3.down, 0.5f, mask, QueryTriggerInteraction.Ignore);
    }

    public void SetMoveDir(Vector3 dir)
    {
        m_moveDir = dir;
    }

    public void SetRun(bool run)
    {
        m_run = run;
    }

    public Vector3 GetLookDir()
    {
        return m_lookDir;
    }

    /// <summary>Looks that way; the body turns to face it across the ground.</summary>
    public void SetLookDir(Vector3 dir, float transitionTime = 0f)
    {
        if (dir.sqrMagnitude < 0.0001f)
        {
            return;
        }
        m_lookDir = dir.normalized;
        Vector3 flat = new Vector3(dir.x, 0f, dir.z);
        if (flat.sqrMagnitude > 0.0001f)
        {
            transform.rotation = Quaternion.LookRotation(flat.normalized);
        }
    }

    public float GetMass()
    {
        return m_body ? m_body.mass : 1f;
    }

    public float GetRadius()
    {
        float scale = transform.lossyScale.x;
        if (m_collider is CapsuleCollider capsule)
        {
            return capsule.radius * scale;
        }
        return 0.5f * scale;
    }

    public float GetHeight()
    {
        return (m_collider is CapsuleCollider capsule ? capsule.height : 1.8f) * transform.lossyScale.y;
    }

    public Vector3 GetCenterPoint()
    {
        return transform.position + Vector3.up * (GetHeight() * 0.5f);
    }

    public Vector3 GetEyePoint()
    {
        return m_eye ? m_eye.position : transform.position + Vector3.up * (GetHeight() * 0.9f);
    }

    // ------------------------------------------------------------------ what players have

    public virtual void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
    }

    public virtual float GetSkillFactor(Skills.SkillType skill)
    {
        return 0f;
    }

    /// <summary>A roll that grows with the skill: 0.4 to 0.6 untrained, 1 at skill 100.</summary>
    public float GetRandomSkillFactor(Skills.SkillType skill)
    {
        float factor = GetSkillFactor(skill);
        return Random.Range(Mathf.Lerp(0.4f, 1f, factor), Mathf.Lerp(0.6f, 1f, factor));
    }

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool localize = true)
    {
    }
}

/// <summary>A character that carries things and fights with what it holds in its right hand.</summary>
public class Humanoid : Character
{
    /// <summary>What it comes into the world with; the first weapon is held.</summary>
    public GameObject[] m_defaultItems = new GameObject[0];

    protected Inventory m_inventory;
    protected VisEquipment m_visEquipment;
    protected CharacterAnimEvent m_animEvent;
    protected ItemDrop.ItemData m_rightItem;
    protected ItemDrop.ItemData m_helmetItem;
    protected Attack m_currentAttack;
    protected bool m_currentAttackIsSecondary;

    private float m_attackClock;
    private bool m_attackTriggered;

    /// <summary>When, in the attack's animation, the blow lands or the shot leaves; and when the animation ends.</summary>
    private const float AttackTriggerTime = 0.25f;
    private const float AttackLength = 0.6f;

    protected override void OnAwake()
    {
        m_inventory = new Inventory("Inventory", null, 8, 4);
        m_visEquipment = GetComponent<VisEquipment>();
        m_animEvent = GetComponentInChildren<CharacterAnimEvent>();
        m_rightItem = null;
        m_helmetItem = null;
        m_currentAttack = null;
        foreach (GameObject prefab in m_defaultItems)
        {
            if (!prefab)
            {
                continue;
            }
            ItemDrop.ItemData item = m_inventory.AddItem(prefab, 1) ? m_inventory.GetAllItems()[m_inventory.GetAllItems().Count - 1] : null;
            if (item != null && m_rightItem == null && item.IsWeapon())
            {
                EquipItem(item, false);
            }
        }
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    public ItemDrop.ItemData GetCurrentWeapon()
    {
        return m_rightItem;
    }

    /// <summary>Holds a weapon in the right hand, or wears a helmet; the item must be in the inventory.</summary>
    public bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !m_inventory.ContainsItem(item))
        {
            return false;
        }
        if (item.IsWeapon())
        {
            if (m_rightItem != null)
            {
                UnequipItem(m_rightItem, false);
            }
            m_rightItem = item;
        }
        else if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Helmet)
        {
            if (m_helmetItem != null)
            {
                UnequipItem(m_helmetItem, false);
            }
            m_helmetItem = item;
        }
        else
        {
            return false;
        }
        SetupVisEquipment();
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null)
        {
            return;
        }
        if (item == m_rightItem)
        {
            m_rightItem = null;
        }
        else if (item == m_helmetItem)
        {
            m_helmetItem = null;
        }
        else
        {
            return;
        }
        SetupVisEquipment();
    }

    private void SetupVisEquipment()
    {
        if (m_visEquipment)
        {
            m_visEquipment.SetRightItem(m_rightItem != null && m_rightItem.m_dropPrefab ? m_rightItem.m_dropPrefab.name : "");
        }
    }

    // ------------------------------------------------------------------ attacking

    /// <summary>Starts an attack with the weapon in hand; refused while another runs, while staggered or dead.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        if (IsDead() || IsStaggering() || InAttack())
        {
            return false;
        }
        ItemDrop.ItemData weapon = GetCurrentWeapon();
        if (weapon == null)
        {
            return false;
        }
        Attack template = secondaryAttack ? weapon.m_shared.m_secondaryAttack : weapon.m_shared.m_attack;
        if (template == null || string.IsNullOrEmpty(template.m_attackAnimation))
        {
            return false;
        }
        Attack attack = template.Clone();
        m_currentAttackIsSecondary = secondaryAttack;
        if (!attack.Start(this, m_body, m_animEvent, m_visEquipment, weapon))
        {
            return false;
        }
        m_currentAttack = attack;
        m_attackClock = 0f;
        m_attackTriggered = false;
        return true;
    }

    public bool InAttack()
    {
        return m_currentAttack != null;
    }

    /// <summary>The attack's animation plays on by this much animation time.</summary>
    internal void AdvanceAttack(float step)
    {
        if (m_currentAttack != null)
        {
            m_attackClock += step;
        }
    }

    /// <summary>The attack's animation events that its animation time has reached: the trigger, then the end.</summary>
    internal void AttackEvents()
    {
        if (m_currentAttack == null)
        {
            return;
        }
        if (!m_attackTriggered && m_attackClock >= AttackTriggerTime)
        {
            m_attackTriggered = true;
            Attack attack = m_currentAttack;
            attack.OnAttackTrigger();
        }
        if (m_attackClock >= AttackLength)
        {
            m_currentAttack = null;
        }
    }

    protected override void OnStagger()
    {
        // A stagger breaks off the attack under way.
        m_currentAttack = null;
    }

    public override void CustomFixedUpdate(float fixedDeltaTime)
    {
        base.CustomFixedUpdate(fixedDeltaTime);
        // Without an animation the attack runs on the physics clock.
        if (!m_animEvent)
        {
            AdvanceAttack(fixedDeltaTime);
            AttackEvents();
        }
    }
}

/// <summary>A player: eitr and stamina that come back, skills, PvP, messages on the screen, and where it looks.</summary>
public class Player : Humanoid
{
    public static Player m_localPlayer;

    private static readonly List<Player> s_players = new List<Player>();
    private static long s_nextPlayerID = 1;

    public string m_playerName = "Stranger";
    public float m_maxEitr = 200f;
    /// <summary>Eitr and stamina come back this much a second, once this long has passed since they were used.</summary>
    public float m_eitrRegen = 5f;
    public float m_eitrRegenDelay = 2f;
    public float m_maxStamina = 100f;
    public float m_staminaRegen = 10f;
    public float m_staminaRegenDelay = 1f;

    private float m_eitr;
    private float m_stamina;
    private float m_eitrRegenTimer;
    private float m_staminaRegenTimer;
    private long m_playerID;
    private bool m_pvp;
    private Skills m_skills;

    protected override void OnAwake()
    {
        base.OnAwake();
        m_eitr = m_maxEitr;
        m_stamina = m_maxStamina;
        m_playerID = s_nextPlayerID++;
        m_skills = new Skills();
        s_players.Add(this);
    }

    protected override void OnDestroyed()
    {
        s_players.Remove(this);
        if (m_localPlayer == this)
        {
            m_localPlayer = null;
        }
    }

    public static List<Player> GetAllPlayers()
    {
        return s_players;
    }

    public override bool IsPlayer()
    {
        return true;
    }

    public long GetPlayerID()
    {
        return m_playerID;
    }

    public string GetPlayerName()
    {
        return m_playerName;
    }

    public override void CustomFixedUpdate(float fixedDeltaTime)
    {
        base.CustomFixedUpdate(fixedDeltaTime);
        if (IsDead())
        {
            return;
        }
        m_eitrRegenTimer += fixedDeltaTime;
        m_staminaRegenTimer += fixedDeltaTime;
        if (m_eitrRegenTimer >= m_eitrRegenDelay)
        {
            m_eitr = Mathf.Min(m_maxEitr, m_eitr + m_eitrRegen * fixedDeltaTime);
        }
        if (m_staminaRegenTimer >= m_staminaRegenDelay)
        {
            m_stamina = Mathf.Min(m_maxStamina, m_stamina + m_staminaRegen * fixedDeltaTime);
        }
    }

    /// <summary>A player is not removed when it dies; it lies dead.</summary>
    protected override void OnDeath()
    {
        m_dead = true;
        Message(MessageHud.MessageType.Center, "You died");
    }

    // ------------------------------------------------------------------ eitr and stamina

    public float GetEitr()
    {
        return m_eitr;
    }

    public float GetMaxEitr()
    {
        return m_maxEitr;
    }

    public bool HaveEitr(float amount = 0f)
    {
        return m_eitr >= amount;
    }

    public void UseEitr(float v)
    {
        if (v <= 0f)
        {
            return;
        }
        m_eitr = Mathf.Max(0f, m_eitr - v);
        m_eitrRegenTimer = 0f;
    }

    public void AddEitr(float v)
    {
        m_eitr = Mathf.Clamp(m_eitr + v, 0f, m_maxEitr);
    }

    public bool HaveStamina(float amount = 0f)
    {
        return m_stamina >= amount;
    }

    public void UseStamina(float v)
    {
        if (v <= 0f)
        {
            return;
        }
        m_stamina = Mathf.Max(0f, m_stamina - v);
        m_staminaRegenTimer = 0f;
    }

    // ------------------------------------------------------------------ skills

    public override void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
        m_skills.RaiseSkill(skill, value);
    }

    public override float GetSkillFactor(Skills.SkillType skill)
    {
        return m_skills.GetSkillFactor(skill);
    }

    public float GetSkillLevel(Skills.SkillType skill)
    {
        return m_skills.GetSkillLevel(skill);
    }

    // ------------------------------------------------------------------ the rest

    public override bool IsPVPEnabled()
    {
        return m_pvp;
    }

    /// <summary>What the screen shows the player: printed as "[message] text".</summary>
    public override void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null, bool localize = true)
    {
        string text = localize ? Localization.instance.Localize(msg) : msg;
        if (MessageHud.instance)
        {
            MessageHud.instance.ShowMessage(type, text);
        }
        else
        {
            System.Console.Out.WriteLine("[message] " + text);
        }
    }

    /// <summary>Where a shot from that point goes: along the look.</summary>
    public Vector3 GetAimDir(Vector3 fromPoint)
    {
        return GetLookDir();
    }

    /// <summary>What is under the crosshair, within 5 m of the eye.</summary>
    public GameObject GetHoverObject()
    {
        RaycastHit[] hits = Physics.RaycastAll(GetEyePoint(), GetLookDir(), 5f, ~0, QueryTriggerInteraction.Ignore);
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
        foreach (RaycastHit hit in hits)
        {
            if (hit.collider && hit.collider.GetComponentInParent<Player>() != this)
            {
                return hit.collider.gameObject;
            }
        }
        return null;
    }
}

/// <summary>A player's skills: each raise counts towards the next level; level L needs L + 1 raises.</summary>
public class Skills
{
    public enum SkillType
    {
        None = 0,
        Swords = 1,
        Knives = 2,
        Clubs = 3,
        Polearms = 4,
        Spears = 5,
        Blocking = 6,
        Axes = 7,
        Bows = 8,
        ElementalMagic = 9,
        BloodMagic = 10,
        Unarmed = 11,
        Pickaxes = 12,
        WoodCutting = 13,
        Crossbows = 14,
        Jump = 100,
        Sneak = 101,
        Run = 102,
        Swim = 103,
        Fishing = 104,
        Ride = 110,
        All = 999,
    }

    public class Skill
    {
        public float m_level;
        public float m_accumulator;

        public float GetNextLevelRequirement()
        {
            return m_level + 1f;
        }
    }

    private readonly Dictionary<SkillType, Skill> m_skillData = new Dictionary<SkillType, Skill>();

    public Skill GetSkill(SkillType skillType)
    {
        if (!m_skillData.TryGetValue(skillType, out Skill skill))
        {
            skill = new Skill();
            m_skillData[skillType] = skill;
        }
        return skill;
    }

    public void RaiseSkill(SkillType skillType, float factor = 1f)
    {
        if (skillType == SkillType.None || factor <= 0f)
        {
            return;
        }
        Skill skill = GetSkill(skillType);
        skill.m_accumulator += factor;
        while (skill.m_level < 100f && skill.m_accumulator >= skill.GetNextLevelRequirement())
        {
            skill.m_accumulator -= skill.GetNextLevelRequirement();
            skill.m_level += 1f;
        }
    }

    public float GetSkillLevel(SkillType skillType)
    {
        return m_skillData.TryGetValue(skillType, out Skill skill) ? skill.m_level : 0f;
    }

    public float GetSkillFactor(SkillType skillType)
    {
        return Mathf.Clamp01(GetSkillLevel(skillType) / 100f);
    }
}

/// <summary>What a character is seen to hold: the held item's model (the prefab's "attach" copied) in the right hand.</summary>
public class VisEquipment : MonoBehaviour
{
    public Transform m_rightHand;

    private string m_rightItem = "";
    private GameObject m_rightItemInstance;

    public void SetRightItem(string name)
    {
        name = name ?? "";
        if (name == m_rightItem && (name.Length == 0 || m_rightItemInstance))
        {
            return;
        }
        m_rightItem = name;
        if (m_rightItemInstance)
        {
            DestroyImmediate(m_rightItemInstance);
        }
        m_rightItemInstance = null;
        if (name.Length == 0 || !m_rightHand)
        {
            return;
        }
        GameObject prefab = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(name) : null;
        if (!prefab && ZNetScene.instance)
        {
            prefab = ZNetScene.instance.GetPrefab(name);
        }
        Transform attach = prefab ? prefab.transform.Find("attach") : null;
        if (!attach)
        {
            return;
        }
        m_rightItemInstance = Instantiate(attach.gameObject, m_rightHand, false);
        m_rightItemInstance.transform.localPosition = Vector3.zero;
        m_rightItemInstance.transform.localRotation = Quaternion.identity;
        m_rightItemInstance.SetActive(true);
    }
}

/// <summary>
/// A character's animation: each frame it plays on at the animator's speed; each physics step the game's pass sends
/// the character the animation events its animation has reached (an attack's trigger, then its end).
/// </summary>
public class CharacterAnimEvent : MonoBehaviour, IMonoUpdater
{
    private Character m_character;
    private Animator m_animator;

    private void Awake()
    {
        m_character = GetComponentInParent<Character>();
        m_animator = GetComponent<Animator>();
    }

    private void OnEnable()
    {
        MonoUpdaters.s_customFixedUpdate.Add(this);
    }

    private void OnDisable()
    {
        MonoUpdaters.s_customFixedUpdate.Remove(this);
    }

    private void OnDestroy()
    {
        MonoUpdaters.s_customFixedUpdate.Remove(this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CustomFixedUpdate(float fixedDeltaTime)
    {
        if (this && m_character is Humanoid humanoid && !m_character.IsDead())
        {
            humanoid.AttackEvents();
        }
    }

    private void Update()
    {
        if (m_character is Humanoid humanoid && !m_character.IsDead())
        {
            humanoid.AdvanceAttack(Time.deltaTime * (m_animator ? m_animator.speed : 1f));
        }
    }
}
