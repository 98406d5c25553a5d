// Stand-in for Valheim's ZoneSystem and Heightmap: solid heights and biomes (plain stand-in; see README).
//
// The world is flat: the ground (made in WorldContent.cs) is a box on layer "terrain" whose top is at y = 0, 20 km
// across, centred on the origin. The biome map goes by the horizontal distance r from the origin and by the quadrant:
//   r < 1000 m                Meadows
//   1000 m <= r < 2000 m      Black Forest
//   2000 m <= r < 6000 m      by quadrant: x >= 0, z >= 0 Mountain;  x < 0, z >= 0 Mistlands;
//                                          x < 0,  z < 0  Swamp;     x >= 0, z < 0  Plains
//   r >= 6000 m               z >= 0 Deep North;  z < 0 Ashlands
// (so the Mountain is at e.g. 3000, 3000 and the Mistlands at -3000, 3000). There is no Ocean on the map.
using System;
using UnityEngine;

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;

    // The ground and what stands on it: rocks and walls (static_solid) and built pieces.
    private static readonly int s_solidMask = LayerMask.GetMask("terrain", "static_solid", "piece");

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// The height of the top of what is solid at <paramref name="p"/>'s x and z, looked for from
    /// <paramref name="heightMargin"/> metres above the point down to as far below it; false (and the point's own
    /// height) when nothing is there.
    /// </summary>
    public bool GetSolidHeight(Vector3 p, out float height, int heightMargin = 1000)
    {
        Vector3 from = p + Vector3.up * heightMargin;
        if (Physics.Raycast(from, Vector3.down, out RaycastHit hit, heightMargin * 2f, s_solidMask, QueryTriggerInteraction.Ignore))
        {
            height = hit.point.y;
            return true;
        }
        height = p.y;
        return false;
    }

    public float GetSolidHeight(Vector3 p)
    {
        GetSolidHeight(p, out float height);
        return height;
    }
}

public class Heightmap
{
    [Flags]
    public enum Biome
    {
        None = 0,
        Meadows = 1,
        Swamp = 2,
        Mountain = 4,
        BlackForest = 8,
        Plains = 16,
        AshLands = 32,
        DeepNorth = 64,
        Ocean = 256,
        Mistlands = 512,
    }

    /// <summary>The biome at a point, by the map at the top of this file.</summary>
    public static Biome FindBiome(Vector3 point)
    {
        float r = new Vector2(point.x, point.z).magnitude;
        if (r < 1000f)
        {
            return Biome.Meadows;
        }
        if (r < 2000f)
        {
            return Biome.BlackForest;
        }
        if (r < 6000f)
        {
            return point.z >= 0f ? (point.x >= 0f ? Biome.Mountain : Biome.Mistlands) : (point.x < 0f ? Biome.Swamp : Biome.Plains);
        }
        return point.z >= 0f ? Biome.DeepNorth : Biome.AshLands;
    }
}
