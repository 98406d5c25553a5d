// Stand-in for the game Valheim's content: the items, creatures, player, effects and crafting station that the
// plugin copies, summons and casts at, made as prefab assets (plain stand-in: boxes and capsules; see README).
using System.Collections.Generic;
using UnityEngine;

public static partial class StandInWorld
{
    /// <summary>Every game prefab, items included; each ZNetScene that wakes takes them all.</summary>
    public static readonly List<GameObject> Prefabs = new List<GameObject>();

    private static bool s_made;

    static partial void MakeWorldContent();

    /// <summary>Once per process: the game's content as prefab assets, its items in a lasting ObjectDB.</summary>
    public static void MakeContent()
    {
        if (s_made)
        {
            return;
        }
        s_made = true;

        GameObject db = new GameObject("_ObjectDB");
        Object.DontDestroyOnLoad(db);
        ObjectDB objectDB = db.AddComponent<ObjectDB>();

        // The game's staffs, whose copies the plugin's staffs are.
        GameObject fireball = Projectile("staff_fireball_projectile", 2f, 0.3f);
        Item(objectDB, "StaffFireball", "$item_stafffireball", "Staff of embers", ItemDrop.ItemData.ItemType.TwoHandedWeapon,
             Skills.SkillType.ElementalMagic, "Standard", shared =>
             {
                 shared.m_damages.m_fire = 75f;
                 shared.m_damagesPerLevel.m_fire = 10f;
                 shared.m_aiAttackRange = 20f;
                 shared.m_attack = new Attack
                 {
                     m_attackType = Attack.AttackType.Projectile,
                     m_attackAnimation = "staff_fireball",
                     m_attackEitr = 35f,
                     m_attackProjectile = fireball,
                     m_projectileVel = 25f,
                 };
             });
        Item(objectDB, "StaffShield", "$item_staffshield", "Staff of protection", ItemDrop.ItemData.ItemType.TwoHandedWeapon,
             Skills.SkillType.BloodMagic, "Standard", shared =>
             {
                 // Its ward is not made here: the attack only wears the staff.
                 shared.m_attack = new Attack { m_attackType = Attack.AttackType.None, m_attackAnimation = "staff_shield", m_attackEitr = 60f };
             });
        Item(objectDB, "StaffGreenRoots", "$item_staffgreenroots", "Staff of the wild", ItemDrop.ItemData.ItemType.TwoHandedWeapon,
             Skills.SkillType.BloodMagic, "Standard", shared =>
             {
                 // Its roots are not made here: the attack only wears the staff.
                 shared.m_attack = new Attack { m_attackType = Attack.AttackType.None, m_attackAnimation = "staff_summon", m_attackEitr = 40f };
             });

        // What the plugin takes the game's shaders from.
        Item(objectDB, "SpearBronze", "$item_spear_bronze", "Bronze spear", ItemDrop.ItemData.ItemType.OneHandedWeapon,
             Skills.SkillType.Spears, "Custom/Creature", shared =>
             {
                 shared.m_damages.m_pierce = 35f;
                 shared.m_attack = new Attack { m_attackType = Attack.AttackType.Horizontal, m_attackAnimation = "spear_poke", m_attackStamina = 10f, m_attackRange = 2.3f, m_attackAngle = 30f };
             });
        Item(objectDB, "HelmetRootCrown", "$item_helmet_rootcrown", "Root mask", ItemDrop.ItemData.ItemType.Helmet,
             Skills.SkillType.None, "Standard", shared => { });
        GameObject arrow = Projectile("bow_projectile", 5f, 0f);
        Item(objectDB, "Bow", "$item_bow", "Crude bow", ItemDrop.ItemData.ItemType.Bow, Skills.SkillType.Bows, "Standard", shared =>
        {
            shared.m_damages.m_pierce = 22f;
            shared.m_aiAttackRange = 30f;
            shared.m_attack = new Attack
            {
                m_attackType = Attack.AttackType.Projectile,
                m_attackAnimation = "bow_fire",
                m_attackStamina = 10f,
                m_attackProjectile = arrow,
                m_projectileVel = 50f,
            };
        });
        Effect("vfx_StaffShield", "Particles/Standard Unlit2");
        Station("piece_magetable", "$piece_magetable", "Galdr table");

        // The creatures: those the settings name, the game's own summons, something to cast at, an animal and a boss.
        Creature("Goblin", "$enemy_goblin", "Fuling", Character.Faction.PlainsMonsters, 175f, 0.5f, 2f, 80f, 2f, 6f,
                 Weapon("Goblin_sword", 0f, 40f, 0f, 2f), false);
        Creature("Abomination", "$enemy_abomination", "Abomination", Character.Faction.ForestMonsters, 800f, 1.4f, 4f, 400f, 1.5f, 4f,
                 Weapon("Abomination_attack", 60f, 0f, 0f, 3f), false);
        Creature("Skeleton", "$enemy_skeleton", "Skeleton", Character.Faction.Undead, 60f, 0.4f, 1.8f, 50f, 2f, 5f,
                 Weapon("skeleton_sword", 0f, 20f, 0f, 1.8f), true);
        Creature("Hatchling", "$enemy_drake", "Drake", Character.Faction.MountainMonsters, 100f, 0.8f, 1.5f, 60f, 2f, 6f,
                 Weapon("hatchling_spit", 0f, 0f, 30f, 2f), false);
        Creature("StoneGolem", "$enemy_stonegolem", "Stone golem", Character.Faction.MountainMonsters, 800f, 1.2f, 5f, 600f, 1.5f, 3f,
                 Weapon("StoneGolem_clubs", 80f, 0f, 0f, 3f), true);
        Creature("Surtling", "$enemy_surtling", "Surtling", Character.Faction.Demon, 120f, 0.5f, 1.5f, 40f, 2f, 5f,
                 Weapon("Surtling_fire", 0f, 0f, 25f, 1.8f), false);
        Creature("Skeleton_Friendly", "$enemy_skeleton", "Skeleton", Character.Faction.Undead, 60f, 0.4f, 1.8f, 50f, 2f, 5f,
                 Weapon("skeleton_sword_friendly", 0f, 20f, 0f, 1.8f), false).m_tamed = true;
        Creature("Troll_Summoned", "$enemy_troll", "Troll", Character.Faction.ForestMonsters, 600f, 1.2f, 5f, 500f, 2f, 6f,
                 Weapon("troll_summoned_punch", 70f, 0f, 0f, 3f), false).m_tamed = true;
        Creature("Greydwarf", "$enemy_greydwarf", "Greydwarf", Character.Faction.ForestMonsters, 40f, 0.5f, 1.8f, 50f, 2f, 5f,
                 Weapon("Greydwarf_attack", 0f, 10f, 0f, 1.8f), false);
        Creature("Eikthyr", "$enemy_eikthyr", "Eikthyr", Character.Faction.Boss, 500f, 1.5f, 3.5f, 500f, 2f, 6f,
                 Weapon("Eikthyr_antler", 20f, 0f, 0f, 3f), false).m_boss = true;
        Animal("Deer", "$enemy_deer", "Deer", 10f);

        PlayerPrefab();
        Localization.instance.AddWord("player", "Player");

        MakeWorldContent();
    }

    // ------------------------------------------------------------------ items

    private static GameObject Item(ObjectDB db, string name, string token, string word, ItemDrop.ItemData.ItemType type,
                                   Skills.SkillType skill, string shader, System.Action<ItemDrop.ItemData.SharedData> set)
    {
        GameObject prefab = StandIn.NewPrefab(name);
        prefab.layer = LayerMask.NameToLayer("item");
        BoxCollider box = prefab.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 0f, 0.8f);
        box.size = new Vector3(0.2f, 0.2f, 1.6f);
        prefab.AddComponent<Rigidbody>();

        // The model held in the hand: a stick running 1.6 m along +z from the grip.
        GameObject attach = Child(prefab.transform, "attach");
        GameObject model = Child(attach.transform, "model");
        model.layer = prefab.layer;
        model.AddComponent<MeshFilter>().sharedMesh = MakeBox(name, new Vector3(-0.03f, -0.03f, 0f), new Vector3(0.03f, 0.03f, 1.6f));
        model.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find(shader)) { name = name + "_mat" };

        ItemDrop drop = prefab.AddComponent<ItemDrop>();
        ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
        shared.m_name = token;
        shared.m_itemType = type;
        shared.m_skillType = skill;
        shared.m_useDurability = type != ItemDrop.ItemData.ItemType.Helmet;
        shared.m_maxDurability = 200f;
        set(shared);
        drop.m_itemData.m_durability = shared.m_maxDurability;
        drop.m_itemData.m_dropPrefab = prefab;

        Localization.instance.AddWord(token, word);
        db.m_items.Add(prefab);
        Prefabs.Add(prefab);
        return prefab;
    }

    private static GameObject Projectile(string name, float gravity, float radius)
    {
        GameObject prefab = StandIn.NewPrefab(name);
        prefab.AddComponent<ZNetView>();
        Projectile projectile = prefab.AddComponent<Projectile>();
        projectile.m_gravity = gravity;
        projectile.m_rayRadius = radius;
        projectile.m_ttl = 4f;
        Prefabs.Add(prefab);
        return prefab;
    }

    private static void Effect(string name, string shader)
    {
        GameObject prefab = StandIn.NewPrefab(name);
        prefab.layer = LayerMask.NameToLayer("effect");
        prefab.AddComponent<ParticleSystem>();
        ParticleSystemRenderer renderer = prefab.GetComponent<ParticleSystemRenderer>() ?? prefab.AddComponent<ParticleSystemRenderer>();
        renderer.sharedMaterial = new Material(Shader.Find(shader)) { name = name + "_mat" };
        Prefabs.Add(prefab);
    }

    private static void Station(string name, string token, string word)
    {
        GameObject prefab = StandIn.NewPrefab(name);
        prefab.layer = LayerMask.NameToLayer("piece");
        prefab.AddComponent<ZNetView>();
        BoxCollider box = prefab.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 0.5f, 0f);
        box.size = new Vector3(2f, 1f, 1f);
        prefab.AddComponent<Piece>().m_name = token;
        prefab.AddComponent<CraftingStation>().m_name = token;
        Localization.instance.AddWord(token, word);
        Prefabs.Add(prefab);
    }

    /// <summary>A creature's own weapon: a melee blow of these damages that reaches this far.</summary>
    private static GameObject Weapon(string name, float blunt, float slash, float fire, float range)
    {
        GameObject prefab = StandIn.NewPrefab(name);
        ItemDrop drop = prefab.AddComponent<ItemDrop>();
        ItemDrop.ItemData.SharedData shared = drop.m_itemData.m_shared;
        shared.m_name = "$item_" + name.ToLowerInvariant();
        shared.m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon;
        shared.m_damages.m_blunt = blunt;
        shared.m_damages.m_slash = slash;
        shared.m_damages.m_fire = fire;
        shared.m_attackForce = 20f;
        shared.m_aiAttackRange = range;
        shared.m_aiAttackInterval = 2f;
        shared.m_attack = new Attack { m_attackType = Attack.AttackType.Horizontal, m_attackAnimation = "attack", m_attackRange = range + 0.3f, m_attackAngle = 90f };
        drop.m_itemData.m_dropPrefab = prefab;
        Prefabs.Add(prefab);
        return prefab;
    }

    // ------------------------------------------------------------------ characters

    /// <summary>The body every character has: network view, rigidbody, capsule, animator and eye.</summary>
    private static GameObject Body(string name, float radius, float height, float mass)
    {
        GameObject prefab = StandIn.NewPrefab(name);
        prefab.layer = LayerMask.NameToLayer("character");
        prefab.AddComponent<ZNetView>();
        Rigidbody body = prefab.AddComponent<Rigidbody>();
        body.mass = mass;
        body.constraints = RigidbodyConstraints.FreezeRotation;
        CapsuleCollider capsule = prefab.AddComponent<CapsuleCollider>();
        capsule.radius = radius;
        capsule.height = height;
        capsule.center = new Vector3(0f, height / 2f, 0f);
        prefab.AddComponent<Animator>();
        prefab.AddComponent<CharacterAnimEvent>();
        Child(prefab.transform, "Eye").transform.localPosition = new Vector3(0f, height * 0.9f, 0f);
        return prefab;
    }

    private static void Hand(GameObject prefab, float height)
    {
        GameObject hand = Child(prefab.transform, "RightHand");
        hand.transform.localPosition = new Vector3(0.3f, height * 0.55f, 0.25f);
        // The held thing's +z points up and a little forward.
        hand.transform.localRotation = Quaternion.Euler(-70f, 0f, 0f);
        prefab.AddComponent<VisEquipment>().m_rightHand = hand.transform;
    }

    private static T Setup<T>(GameObject prefab, string token, string word, Character.Faction faction, float health, float walk, float run)
        where T : Character
    {
        T character = prefab.AddComponent<T>();
        character.m_name = token;
        character.m_faction = faction;
        character.m_health = health;
        character.m_walkSpeed = walk;
        character.m_runSpeed = run;
        character.m_eye = prefab.transform.Find("Eye");
        Localization.instance.AddWord(token, word);
        return character;
    }

    private static Humanoid Creature(string name, string token, string word, Character.Faction faction, float health, float radius,
                                     float height, float mass, float walk, float run, GameObject weapon, bool sleeping)
    {
        GameObject prefab = Body(name, radius, height, mass);
        Hand(prefab, height);
        Humanoid humanoid = Setup<Humanoid>(prefab, token, word, faction, health, walk, run);
        humanoid.m_defaultItems = new[] { weapon };
        prefab.AddComponent<MonsterAI>().m_sleeping = sleeping;
        Prefabs.Add(prefab);
        return humanoid;
    }

    private static void Animal(string name, string token, string word, float health)
    {
        GameObject prefab = Body(name, 0.5f, 1.5f, 40f);
        Setup<Character>(prefab, token, word, Character.Faction.AnimalsVeg, health, 2f, 7f);
        prefab.AddComponent<AnimalAI>();
        Prefabs.Add(prefab);
    }

    private static void PlayerPrefab()
    {
        GameObject prefab = Body("Player", 0.4f, 1.85f, 70f);
        Hand(prefab, 1.85f);
        Player player = Setup<Player>(prefab, "$player", "Player", Character.Faction.Players, 100f, 2f, 7f);
        player.m_staggerDamageFactor = 0.4f;
        Prefabs.Add(prefab);
    }

    // ------------------------------------------------------------------ parts

    private static GameObject Child(Transform parent, string name)
    {
        GameObject child = new GameObject(name);
        child.transform.SetParent(parent, false);
        return child;
    }

    /// <summary>A readable box mesh between two corners.</summary>
    private static Mesh MakeBox(string name, Vector3 min, Vector3 max)
    {
        // Only the eight corner vertices are set and no triangles, so each item's model has bounds
        // but draws no faces, unlike the game's own item models.
        Vector3[] corners = new Vector3[8];
        for (int i = 0; i < 8; i++)
        {
            corners[i] = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
        }
        Mesh mesh = new Mesh { name = name, vertices = corners };
        mesh.RecalculateBounds();
        return mesh;
    }
}
