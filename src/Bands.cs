/*
 * Each cast turns settings into creatures through Summons.Spawn. Horde and Wood fire an ember and
 * spawn at the point its callback receives, then play the seed effect at the eye. Undead spawns at
 * the caster's feet at once.
 */
using UnityEngine;

namespace Staffs
{
    // Staff of Horde: an ember that raises a band of creatures where it lands.
    internal static class Bands
    {
        public static bool CastHordes(Player player, StaffDef def)
        {
            // The count is clamped to 1..30, so a HordeCount of 50 raises 30 and 0 raises 1.
            // Taming follows HordeTame.
            Ember.Shoot(player, player.GetAimDir(player.GetEyePoint()), new Color(1f, 0.72f, 0.3f), 26f, 9f, 0.5f, true,
                (point, flight, struck, collider) => Summons.Spawn(player, def, Settings.HordeCreature.Value, Settings.HordeStars.Value, Settings.HordeSize.Value, point, Mathf.Clamp(Settings.HordeCount.Value, 1, 30), Settings.HordeTame.Value));
            Vfx.PlayGameEffect(Settings.SeedEffects.Value, player.GetEyePoint(), Quaternion.identity);
            // Returns true whatever the spawn later does, because the spawn's result is discarded
            // inside the callback.
            return true;
        }

        // Staff of Wood: an ember that raises one tamed creature where it lands.
        public static bool CastWood(Player player, StaffDef def)
        {
            Ember.Shoot(player, player.GetAimDir(player.GetEyePoint()), new Color(0.45f, 1f, 0.4f), 26f, 9f, 0.5f, true,
                (point, flight, struck, collider) => Summons.Spawn(player, def, Settings.WoodCreature.Value, Settings.WoodStars.Value, Settings.WoodSize.Value, point, 1, true));
            Vfx.PlayGameEffect(Settings.SeedEffects.Value, player.GetEyePoint(), Quaternion.identity);
            return true;
        }

        public static bool CastUndead(Player player, StaffDef def)
        {
            // Unlike the ember casts, this passes Summons.Spawn's own result back as the cast's
            // result.
            return Summons.Spawn(player, def, Settings.UndeadCreature.Value, Settings.UndeadStars.Value, Settings.UndeadSize.Value, player.transform.position, Mathf.Clamp(Settings.UndeadCount.Value, 1, 30), true);
        }

    }
}
