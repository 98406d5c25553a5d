using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Staffs;

/// <summary>
/// Where an arc of crackle may run: along the staff's shaft, over the orb (or its ring), or linking
/// the top of the shaft to the orb. Also the jagging that makes each arc look like lightning.
/// </summary>
internal static class CrackleArcs
{
    public enum Kind { Shaft, Orb, Link }

    /// <summary>
    /// No RingRadius here, so orb arcs take the sphere case; NegativeRing sets one and runs around
    /// its ring.
    /// </summary>
    public static readonly CrackleShape StormOrb = new CrackleShape
    {
        ShaftFrom = -0.8f, ShaftTo = 0.7f, ShaftRadiusLow = 0.025f, ShaftRadiusHigh = 0.038f,
        Orb = new Vector3(0.005f, 0f, 0.885f), OrbRadius = 0.118f,
        ColourA = new Color(0.55f, 0.82f, 1f), ColourB = new Color(0.78f, 0.6f, 1f),
    };
    public static readonly CrackleShape NegativeRing = new CrackleShape
    {
        ShaftFrom = -0.8f, ShaftTo = 0.78f, ShaftRadiusLow = 0.022f, ShaftRadiusHigh = 0.026f,
        Orb = new Vector3(0f, 0f, 0.96f), OrbRadius = 0.09f, RingRadius = 0.086f,
        ColourA = new Color(0.72f, 0.4f, 1f), ColourB = new Color(0.88f, 0.66f, 1f),
    };

    /// <summary>Picks an arc kind from a roll: shaft arcs are the most common, links the rarest.</summary>
    public static Kind Pick(float roll) => roll < 0.58f ? Kind.Shaft : roll < 0.9f ? Kind.Orb : Kind.Link;

    /// <summary>
    /// Lays one arc across the staff. <paramref name="outward"/> is what the shaping works around:
    /// each point may be nudged along it, so the arc bulges out of the surface it runs over.
    /// </summary>
    public static void Lay(CrackleShape s, Kind kind, List<Vector3> path, List<Vector3> outward)
    {
        path.Clear();
        outward.Clear();
        switch (kind)
        {
            // A stretch of the shaft, twisting around it as it climbs.
            case Kind.Shaft:
            {
                float length = Random.Range(0.12f, 0.35f);
                // The arc runs length past start, so it ends at or below ShaftTo. For StormOrb,
                // start lies in [-0.8, 0.7 - length].
                float start = Random.Range(s.ShaftFrom, s.ShaftTo - length);
                // pitch is the starting angle around the shaft; bow twists the arc by up to 75°
                // either way over its length.
                float pitch = Random.Range(0f, 360f), bow = Random.Range(-75f, 75f);
                for (int i = 0; i < 9; i++)
                {
                    // The shaft runs along local z and its cross-section lies in x–y. u steps 0,
                    // 1/8 … 1 over the nine points.
                    float u = i / 8f, z = start + length * u, deg = (pitch + bow * u) * Mathf.Deg2Rad;
                    Vector3 dir = new Vector3(Mathf.Cos(deg), Mathf.Sin(deg), 0f);
                    path.Add(dir * (ShaftRadius(s, z) + Clear) + Vector3.forward * z);
                    outward.Add(dir);
                }
                break;
            }

            // Part of the way around the ring, in either direction.
            case Kind.Orb when s.RingRadius > 0f:
            {
                float start = Random.Range(0f, 360f), turn = Random.Range(40f, 130f) * (Random.value < 0.5f ? -1f : 1f);
                for (int i = 0; i < 10; i++)
                {
                    float deg = (start + turn * i / 9f) * Mathf.Deg2Rad;
                    Vector3 dir = new Vector3(Mathf.Cos(deg), 0f, Mathf.Sin(deg));
                    // The 0.004 stand-off keeps the arc just above the surface rather than inside
                    // it.
                    path.Add(s.Orb + dir * (s.RingRadius + 0.004f));
                    outward.Add(dir);
                }
                break;
            }

            // Sphere: land somewhere over its surface and arc away over it.
            case Kind.Orb:
            {
                Vector3 pole = Random.onUnitSphere;
                Vector3 side = Vector3.Cross(pole, Random.onUnitSphere).normalized;
                // When the two random directions are nearly parallel, the cross product vanishes
                // and normalized gives zero; the axis then comes from up instead.
                if (side.sqrMagnitude < 0.01f) side = Vector3.Cross(pole, Vector3.up).normalized;
                // The end is the pole turned 35–115° about side, so the arc spans that much of the
                // sphere.
                Vector3 end = Quaternion.AngleAxis(Random.Range(35f, 115f), side) * pole;
                for (int i = 0; i < 10; i++)
                {
                    Vector3 dir = Vector3.Slerp(pole, end, i / 9f).normalized;
                    path.Add(s.Orb + dir * (s.OrbRadius + 0.004f));
                    outward.Add(dir);
                }
                break;
            }

            // Link: from the top of the shaft across to the underside of the orb.
            default:
            {
                // The link leaves the shaft within 0.06 below its top.
                float z = s.ShaftTo - Random.Range(0f, 0.06f);
                float deg = Random.Range(0f, 360f) * Mathf.Deg2Rad;
                Vector3 dir = new Vector3(Mathf.Cos(deg), Mathf.Sin(deg), 0f);
                Vector3 source = dir * (ShaftRadius(s, z) + Clear) + Vector3.forward * z;
                // The landing point is 35–80% of the way from straight back (the orb's underside,
                // facing the shaft) toward the link's side.
                Vector3 face = Vector3.Slerp(Vector3.back, dir, Random.Range(0.35f, 0.8f)).normalized;
                Vector3 hit = s.Orb + face * (s.OrbRadius + 0.004f);
                for (int i = 0; i < 9; i++)
                {
                    float u = i / 8f;
                    path.Add(Vector3.Lerp(source, hit, u));
                    // Outward turns from the shaft's radial at the source to the orb's normal at
                    // the hit.
                    outward.Add(Vector3.Slerp(dir, face, u).normalized);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Bends the arc about its own path, pinning both ends so it still lands where it was laid,
    /// with the displacement largest mid-arc so it reads as a crease rather than a wobble.
    /// </summary>
    public static void Jag(List<Vector3> path, List<Vector3> outward, float spread, List<Vector3> into)
    {
        into.Clear();
        int n = path.Count;
        for (int i = 0; i < n; i++)
        {
            // The sine is zero at both ends, which pins them; it peaks at 1 mid-arc (i = 4 of 9).
            // This needs at least two points, otherwise it divides by zero.
            float amount = spread * Mathf.Sin(Mathf.PI * i / (n - 1));
            // At the ends the neighbour on one side is missing, so the difference is one-sided.
            Vector3 along = path[Mathf.Min(i + 1, n - 1)] - path[Mathf.Max(i - 1, 0)];
            Vector3 across = Vector3.Cross(outward[i], along).normalized; // sideways to the path, so the bend is not flat
            // The outward push is never negative, so the arc bulges away from the surface and
            // never into it; the sideways push goes either way.
            into.Add(path[i] + outward[i] * (Random.value * amount) + across * (Random.Range(-1f, 1f) * amount));
        }
    }

    /// <summary>How far the drawn arc may stray from its path: more over the orb than elsewhere.</summary>
    public static float Spread(Kind kind) => kind == Kind.Orb ? 0.02f : 0.008f;

    /// <summary>A random arc width between thin and thick.</summary>
    public static float Width(float roll) => Mathf.Lerp(0.012f, 0.022f, roll);

    /// <summary>
    /// InverseLerp clamps, so a z beyond either shaft end gets that end's radius.
    /// </summary>
    private static float ShaftRadius(CrackleShape s, float z) =>
        Mathf.Lerp(s.ShaftRadiusLow, s.ShaftRadiusHigh, Mathf.InverseLerp(s.ShaftFrom, s.ShaftTo, z));

    /// <summary>How far the arc stands off the shaft's surface.</summary>
    private const float Clear = 0.006f;
}
