using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Staffs;

internal static class Targets
{
    /// <summary>True if <paramref name="target"/> is something a spell of the player's should hit.
    /// With <paramref name="bosses"/> false, bosses are always left out.</summary>
    public static bool IsEnemy(Player player, Character target, bool bosses = true)
    {
        if (target == null || target == player || target.IsDead()) return false;
        if (target.IsBoss() && !bosses) return false;
        // Another player counts only when both sides have PvP on.
        return target.IsPlayer()
            ? player.IsPVPEnabled() && target.IsPVPEnabled()
            : BaseAI.IsEnemy(player, target);
    }

    public static List<Character> EnemiesNear(Player player, Vector3 centre, float radius, bool bosses = true)
    {
        List<Character> all = new List<Character>();
        // The wider gather plus the radius subtraction below lets a large character count once its
        // edge, not its centre, is within range.
        Character.GetCharactersInRange(centre, radius + 6f, all);
        return all.Where(target => IsEnemy(player, target, bosses) && Vector3.Distance(target.transform.position, centre) - target.GetRadius() <= radius).ToList();
    }
}
