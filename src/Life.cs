/*
 * Grows the plant the player is aiming at by one stage. Cast gets a Plant from Aimed, which tries
 * the hovered object first, then a raycast aim point, then the player's own position through
 * Nearest. It checks the plant's status, claims network ownership and calls Grow. On success it
 * sends the position with Net.Kind.Life and logs the old and new names. Show draws the green ring,
 * lights and configured effect at a ground point, and every failure messages the player and
 * returns false.
 */
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace Staffs;

/// <summary>Grow whatever sapling the player is aiming at by one stage.</summary>
internal static class Life
{
    /// <summary>
    /// Static buffer shared by every Nearest call; OverlapSphereNonAlloc fills at most 64
    /// colliders, so in a crowded spot any beyond that are not examined.
    /// </summary>
    private static readonly Collider[] s_found = new Collider[64];

    public static bool Cast(Player player)
    {
        var sapling = Aimed(player);
        if (sapling == null)
        {
            player.Message(MessageHud.MessageType.Center, "No sapling there to grow");
            return false;
        }
        var view = sapling.GetComponent<ZNetView>();
        if (!view || !view.IsValid()) return false;

        sapling.UpdateHealth(1000);
        // Only a plant whose status reads Healthy after UpdateHealth is grown; any other status
        // becomes a message through Why and is logged.
        if (sapling.GetStatus() != Plant.Status.Healthy)
        {
            player.Message(MessageHud.MessageType.Center, "It cannot grow here: " + Why(sapling.GetStatus()));
            StaffsPlugin.Log.LogInfo($"Staff of Life: {sapling.name.Replace("(Clone)", "")} was not grown: {sapling.GetStatus()}.");
            return false;
        }
        // Position and old name are taken before Grow, so the network message and the log use the
        // sapling's values rather than the grown object's.
        var spot = sapling.transform.position;
        var was = sapling.name.Replace("(Clone)", "");
        // This peer claims the sapling's network object before Grow runs on it.
        view.ClaimOwnership();
        var grown = sapling.Grow();
        if (grown == null)
        {
            player.Message(MessageHud.MessageType.Center, "It would not grow");
            return false;
        }
        // Only the position is sent, and only after Grow returned an object; a null result has
        // already returned false.
        Net.Send(Net.Kind.Life, p => p.Write(spot));
        StaffsPlugin.Log.LogInfo($"Staff of Life: {was} grew into {grown.name.Replace("(Clone)", "")} at {spot.x:0}, {spot.y:0}, {spot.z:0}.");
        return true;
    }

    /// <summary>What the player is actually aiming at: the sapling itself if its box was hit, or
    /// the nearest one to the aim point at long reach and to where they stand at close range.</summary>
    private static Plant Aimed(Player player)
    {
        var hover = player.GetHoverObject();
        var hovered = hover ? hover.GetComponentInParent<Plant>() : null;
        if (hovered != null) return hovered;

        // Fallback when the hovered object has no Plant: the ray stops at the first solid hit
        // within LifeReach on these layers, and a miss uses a point along the look direction at
        // LifeReach capped to 5 m, so a reach of 20 gives a point 5 m ahead.
        var eye = player.GetEyePoint();
        var look = player.GetLookDir();
        var reach = Settings.LifeReach.Value;
        var mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece",
            "piece_nonsolid", "terrain");
        var where = Physics.Raycast(eye, look, out var hit, reach, mask, QueryTriggerInteraction.Ignore)
            ? hit.point : eye + look * Mathf.Min(reach, 5f);

        // A plant within 3.5 m of the aim point wins; only when there is none is a 5 m sphere
        // around the player's feet searched.
        return Nearest(where, 3.5f) ?? Nearest(player.transform.position, 5f);
    }

    private static Plant Nearest(Vector3 point, float within)
    {
        Plant found = null;
        float best = float.MaxValue;
        // All layers and trigger colliders are searched, so any collider with a Plant in its
        // parent chain counts; distance is measured from the plant's transform, not from the
        // collider.
        int count = Physics.OverlapSphereNonAlloc(point, within, s_found, Physics.AllLayers,
            QueryTriggerInteraction.Collide);
        for (int i = 0; i < count; i++)
        {
            var candidate = s_found[i].GetComponentInParent<Plant>();
            if (candidate == null) continue;
            var distance = Vector3.Distance(candidate.transform.position, point);
            // Strict less-than keeps the first of equally distant plants, and a plant reached
            // through several colliders is simply compared again.
            if (distance >= best) continue;
            found = candidate;
            best = distance;
        }
        return found;
    }

    /// <summary>
    /// Any status without a phrase here falls to the generic wording.
    /// </summary>
    private static string Why(Plant.Status status) => status switch
    {
        Plant.Status.NoSun => "it needs open sky",
        Plant.Status.NotEnoughSpace => "it needs more room",
        Plant.Status.WrongBiome => "this is the wrong land for it",
        Plant.Status.NotCultivated => "it needs tilled soil",
        Plant.Status.NoAttachPiece => "it needs something to climb",
        Plant.Status.TooHot => "it is too hot",
        Plant.Status.TooCold => "it is too cold",
        _ => "something is wrong with it"
    };

    public static void Show(Vector3 at)
    {
        var ground = Vfx.OnGround(at);
        GroundRing.Spawn(ground, 2.5f, 1.4f, Vfx.Green, baseAlpha: 0.4f, grow: 0.6f);
        Vfx.RisingLights(ground, 2.5f, 1.6f, Vfx.Green, 70f);
        Vfx.PlayGameEffect(Settings.LifeEffects.Value, ground, Quaternion.identity, 12f);
    }
}
