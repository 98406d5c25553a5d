// Stand-in for the world part of Valheim's content and scene: the rock Rock_3, the sapling Beech_Sapling and the tree
// Beech1, the environments, and in each entered world the weather, the zone system, the ground, the lake, the mist
// and the camera (plain stand-in; see README).
//
// The ground: a flat box on layer "terrain", 20 km across, its top at y = 0, centred on the origin (the biomes are
// mapped in Zones.cs). The lake: a WaterVolume 30 x 30 m whose surface is at y = 0, centred at x = 60, z = 60.
using System.Collections.Generic;
using UnityEngine;

public static partial class StandInWorld
{
    private static readonly List<EnvSetup> s_environments = new List<EnvSetup>();

    static partial void MakeWorldContent()
    {
        // Every weather the plugin's settings name, each the default of the biomes given.
        const Heightmap.Biome Mild = Heightmap.Biome.Meadows | Heightmap.Biome.BlackForest | Heightmap.Biome.Swamp |
            Heightmap.Biome.Plains | Heightmap.Biome.Ocean;
        AddEnvironment("Clear", Mild);
        AddEnvironment("Twilight_Clear", Heightmap.Biome.Mistlands);
        AddEnvironment("ThunderStorm", Heightmap.Biome.None);
        AddEnvironment("Snow", Heightmap.Biome.Mountain | Heightmap.Biome.DeepNorth);
        AddEnvironment("SnowStorm", Heightmap.Biome.None);
        AddEnvironment("Twilight_SnowStorm", Heightmap.Biome.None);
        AddEnvironment("Ashlands_ashrain", Heightmap.Biome.AshLands);
        AddEnvironment("Ashlands_storm", Heightmap.Biome.None);
        AddEnvironment("Ashlands_CinderRain", Heightmap.Biome.None);

        Prefabs.Add(Rock());
        GameObject tree = Tree();
        Prefabs.Add(tree);
        Prefabs.Add(Sapling(tree));
    }

    static partial void EnterWorld()
    {
        new GameObject("_EnvMan").AddComponent<EnvMan>().m_environments.AddRange(s_environments);
        new GameObject("_ZoneSystem").AddComponent<ZoneSystem>();

        GameObject ground = new GameObject("Terrain") { layer = LayerMask.NameToLayer("terrain") };
        BoxCollider floor = ground.AddComponent<BoxCollider>();
        floor.size = new Vector3(20000f, 100f, 20000f);
        floor.center = new Vector3(0f, -50f, 0f);

        Lake(new Vector3(60f, 0f, 60f), 30f);

        GameObject mist = new GameObject("_ParticleMist");
        mist.AddComponent<ParticleSystem>();
        mist.AddComponent<ParticleMist>();

        GameObject camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        camera.AddComponent<GameCamera>();
    }

    private static void AddEnvironment(string name, Heightmap.Biome defaultFor)
    {
        s_environments.Add(new EnvSetup { m_name = name, m_defaultFor = defaultFor });
    }

    // A breakable rock 4 m long, 3 m high and 2 m deep, standing on its pivot.
    private static GameObject Rock()
    {
        GameObject rock = StandIn.NewPrefab("Rock_3");
        rock.layer = LayerMask.NameToLayer("static_solid");
        rock.AddComponent<ZNetView>();
        rock.AddComponent<Destructible>().m_health = 500f;
        Vector3 min = new Vector3(-2f, 0f, -1f), max = new Vector3(2f, 3f, 1f);
        BoxCollider box = rock.AddComponent<BoxCollider>();
        box.center = (min + max) * 0.5f;
        box.size = max - min;
        rock.AddComponent<MeshFilter>().sharedMesh = MakeBox("Rock_3", min, max);
        rock.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "rock" };
        return rock;
    }

    // A beech, 12 m high.
    private static GameObject Tree()
    {
        GameObject tree = StandIn.NewPrefab("Beech1");
        tree.AddComponent<ZNetView>();
        BoxCollider trunk = tree.AddComponent<BoxCollider>();
        trunk.center = new Vector3(0f, 6f, 0f);
        trunk.size = new Vector3(1f, 12f, 1f);
        return tree;
    }

    private static GameObject Sapling(GameObject grown)
    {
        GameObject sapling = StandIn.NewPrefab("Beech_Sapling");
        sapling.layer = LayerMask.NameToLayer("piece_nonsolid");
        sapling.AddComponent<ZNetView>();
        Plant plant = sapling.AddComponent<Plant>();
        plant.m_grownPrefabs = new[] { grown };
        plant.m_growTime = 3000f;
        plant.m_growRadius = 2f;
        plant.m_biome = Heightmap.Biome.Meadows | Heightmap.Biome.BlackForest;
        BoxCollider stem = sapling.AddComponent<BoxCollider>();
        stem.center = new Vector3(0f, 0.5f, 0f);
        stem.size = new Vector3(0.4f, 1f, 0.4f);
        return sapling;
    }

    private static void Lake(Vector3 centre, float size)
    {
        GameObject lake = new GameObject("Lake") { layer = LayerMask.NameToLayer("WaterVolume") };
        lake.transform.position = centre;
        BoxCollider volume = lake.AddComponent<BoxCollider>();
        volume.isTrigger = true;
        volume.center = new Vector3(0f, -1f, 0f);
        volume.size = new Vector3(size, 2f, size);

        GameObject surface = new GameObject("WaterSurface");
        surface.transform.SetParent(lake.transform, false);
        surface.AddComponent<MeshFilter>().sharedMesh = MakeBox("WaterSurface", new Vector3(-size / 2f, 0f, -size / 2f), new Vector3(size / 2f, 0f, size / 2f));
        MeshRenderer renderer = surface.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = new Material(Shader.Find("Custom/Water")) { name = "water" };

        lake.AddComponent<WaterVolume>().m_waterSurface = renderer;
    }
}
