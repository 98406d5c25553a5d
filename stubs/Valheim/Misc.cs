// Stand-in for the game Valheim's LightLod, DropOnDestroyed and RandomFlyingBird (plain stand-in: markers the plugin
// looks for by type; see README).
using UnityEngine;

/// <summary>In the game it dims a light with distance; here it only marks the light.</summary>
public class LightLod : MonoBehaviour
{
}

/// <summary>In the game it drops loot when its object breaks; the stand-in's things drop nothing.</summary>
public class DropOnDestroyed : MonoBehaviour
{
}

/// <summary>A bird circling overhead; the stand-in world has none.</summary>
public class RandomFlyingBird : MonoBehaviour
{
}
