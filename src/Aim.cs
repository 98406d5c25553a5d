/*
 * Finds where a player's reach ends: a look-direction ray hit, if it lies within reach measured
 * flat from the player's feet, else the point reach metres out horizontally, set down onto the
 * ground.
 */
using UnityEngine;

namespace Staffs
{
    /// <summary>Where a player's reach ends: on what they are looking at, else out where they are looking on the ground.</summary>
    internal static class Aim
    {
        private static int s_solid;

        public static Vector3 Spot(Player player, float reach)
        {
            if (s_solid == 0)
                s_solid = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "vehicle");
            Vector3 eye = player.GetEyePoint();
            Vector3 dir = player.GetLookDir();
            if (Physics.Raycast(eye, dir, out RaycastHit hit, reach + 3f, s_solid, QueryTriggerInteraction.Ignore))
            {
                Vector3 flat = hit.point - player.transform.position;
                flat.y = 0f;
                if (flat.magnitude <= reach)
                    return hit.point;
            }
            Vector3 horizontal = new Vector3(dir.x, 0f, dir.z);
            // Looking nearly straight up or down leaves almost no horizontal part, so the body's
            // forward stands in.
            horizontal = horizontal.sqrMagnitude > 0.0001f ? horizontal.normalized : player.transform.forward;
            return Vfx.OnGround(player.transform.position + horizontal * reach);
        }
    }
}
