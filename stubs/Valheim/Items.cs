// Stand-in for the game Valheim's items and crafting: ItemDrop (ItemData, SharedData), Inventory, ObjectDB,
// Recipe, Piece, CraftingStation and Game (plain stand-in; see README).
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>An item lying in the world, and the data of the item it is.</summary>
public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    [Serializable]
    public class ItemData
    {
        public enum ItemType
        {
            None = 0,
            Material = 1,
            Consumable = 2,
            OneHandedWeapon = 3,
            Bow = 4,
            Shield = 5,
            Helmet = 6,
            Chest = 7,
            Ammo = 9,
            Customization = 10,
            Legs = 11,
            Hands = 12,
            Trophy = 13,
            TwoHandedWeapon = 14,
            Torch = 15,
            Misc = 16,
            Shoulder = 17,
            Utility = 18,
            Tool = 19,
            Attach_Atgeir = 20,
            Fish = 21,
            TwoHandedWeaponLeft = 22,
            AmmoNonEquipable = 23,
            Trinket = 24,
        }

        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public SharedData m_shared = new SharedData();
        /// <summary>The prefab it was made from (its name picks the model held in the hand).</summary>
        public GameObject m_dropPrefab;

        /// <summary>A copy that shares the shared data, as every item of a kind does.</summary>
        public ItemData Clone()
        {
            return (ItemData) MemberwiseClone();
        }

        public bool IsWeapon()
        {
            switch (m_shared.m_itemType)
            {
                case ItemType.OneHandedWeapon:
                case ItemType.Bow:
                case ItemType.TwoHandedWeapon:
                case ItemType.TwoHandedWeaponLeft:
                case ItemType.Torch:
                case ItemType.Tool:
                case ItemType.Attach_Atgeir:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>The damage at its quality: each level above the first adds the per-level damage.</summary>
        public HitData.DamageTypes GetDamage()
        {
            HitData.DamageTypes damage = m_shared.m_damages;
            damage.Add(m_shared.m_damagesPerLevel, Mathf.Max(0, m_quality - 1));
            return damage;
        }

        public float GetMaxDurability()
        {
            return m_shared.m_maxDurability + Mathf.Max(0, m_quality - 1) * m_shared.m_durabilityPerLevel;
        }

        /// <summary>What every item of a kind has in common.</summary>
        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Misc;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;

            public bool m_useDurability;
            public float m_useDurabilityDrain = 1f;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;

            public Skills.SkillType m_skillType = Skills.SkillType.None;
            public HitData.DamageTypes m_damages;
            public HitData.DamageTypes m_damagesPerLevel;
            public float m_attackForce = 30f;
            public Attack m_attack = new Attack();
            public Attack m_secondaryAttack = new Attack();
            public StatusEffect m_attackStatusEffect;

            /// <summary>How near a creature comes before it attacks with it, and how often.</summary>
            public float m_aiAttackRange = 2f;
            public float m_aiAttackRangeMin;
            public float m_aiAttackInterval = 2f;
        }
    }
}

/// <summary>What a character carries: a grid of slots, each holding one item or one stack.</summary>
public class Inventory
{
    private readonly int m_width;
    private readonly int m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(string name, Sprite bkg, int w, int h)
    {
        m_width = w;
        m_height = h;
    }

    public List<ItemDrop.ItemData> GetAllItems()
    {
        return m_inventory;
    }

    public int GetEmptySlots()
    {
        return m_width * m_height - m_inventory.Count;
    }

    public bool ContainsItem(ItemDrop.ItemData item)
    {
        return m_inventory.Contains(item);
    }

    /// <summary>Room on the stacks of that kind already carried, plus the empty slots.</summary>
    public bool CanAddItem(ItemDrop.ItemData item, int stack = -1)
    {
        if (item == null)
        {
            return false;
        }
        if (stack <= 0)
        {
            stack = item.m_stack;
        }
        int maxStack = Mathf.Max(1, item.m_shared.m_maxStackSize);
        int room = GetEmptySlots() * maxStack;
        foreach (ItemDrop.ItemData held in m_inventory)
        {
            if (held.m_shared.m_name == item.m_shared.m_name && held.m_quality == item.m_quality)
            {
                room += Mathf.Max(0, maxStack - held.m_stack);
            }
        }
        return room >= stack;
    }

    public bool CanAddItem(GameObject prefab, int stack = -1)
    {
        ItemDrop drop = prefab ? prefab.GetComponent<ItemDrop>() : null;
        return drop && CanAddItem(drop.m_itemData, stack);
    }

    /// <summary>A new item of the prefab's kind, with full durability.</summary>
    public bool AddItem(GameObject prefab, int amount)
    {
        ItemDrop drop = prefab ? prefab.GetComponent<ItemDrop>() : null;
        if (!drop || amount <= 0 || !CanAddItem(drop.m_itemData, amount))
        {
            return false;
        }
        ItemDrop.ItemData item = drop.m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = amount;
        item.m_durability = item.GetMaxDurability();
        return AddItem(item);
    }

    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item))
        {
            return false;
        }
        int maxStack = Mathf.Max(1, item.m_shared.m_maxStackSize);
        int left = item.m_stack;
        foreach (ItemDrop.ItemData held in m_inventory)
        {
            if (left > 0 && held != item && held.m_shared.m_name == item.m_shared.m_name && held.m_quality == item.m_quality && held.m_stack < maxStack)
            {
                int moved = Mathf.Min(left, maxStack - held.m_stack);
                held.m_stack += moved;
                left -= moved;
            }
        }
        while (left > 0)
        {
            ItemDrop.ItemData slot = left == item.m_stack ? item : item.Clone();
            slot.m_stack = Mathf.Min(left, maxStack);
            left -= slot.m_stack;
            m_inventory.Add(slot);
        }
        return true;
    }
}

/// <summary>The game's item, recipe and status effect registers.</summary>
public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    private void Awake()
    {
        instance = this;
    }

    public GameObject GetItemPrefab(string name)
    {
        return m_items.Find(item => item && item.name == name);
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        return m_StatusEffects.Find(effect => effect && effect.NameHash() == nameHash);
    }
}

/// <summary>How an item is made: where, and from what.</summary>
public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public CraftingStation m_craftingStation;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

/// <summary>Something built; here only its name and what building it takes.</summary>
public class Piece : MonoBehaviour
{
    public string m_name = "";

    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
    }
}

/// <summary>A workbench that recipes name.</summary>
public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

/// <summary>The game's own settings.</summary>
public class Game : MonoBehaviour
{
    public static float m_durabilityRate = 1f;
}
