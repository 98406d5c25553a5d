/*
 * Turns staff items into casters of custom abilities by patching the game's attack flow. Register
 * builds a lookup from item name token to StaffDef and binds an accessor for the game's
 * secondary-attack flag. Configure rewrites each staff's attacks into single eitr-priced casts,
 * and AddRecharge builds one status effect per ability that serves as its cooldown timer. At run
 * time, the Attack.Start prefix turns away casts that are still recharging. The OnAttackTrigger
 * prefix then replaces the game's projectile with Use, which dispatches to the ability's handler
 * and, on success, starts the recharge, wears the staff and raises its skill. The remaining
 * patches reset ability state when a scene starts and apply stilling, peace, enmity, size and
 * extra health-bar stars.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace Staffs
{
    internal static class Abilities
    {
        /// <summary>
        /// Keyed by the staff's name token with a leading "$", matched against the item's
        /// m_shared.m_name in TryGet, so a staff is recognised only when its item name is exactly
        /// that token. A second def with the same token overwrites the first.
        /// </summary>
        private static readonly Dictionary<string, StaffDef> s_byToken = new Dictionary<string, StaffDef>();
        /// <summary>
        /// One recharge effect per ability, filled by AddRecharge. An ability with no entry never
        /// blocks a cast and never starts a recharge.
        /// </summary>
        private static readonly Dictionary<Ability, StatusEffect> s_recharging = new Dictionary<Ability, StatusEffect>();

        /// <summary>
        /// Whether the strike that is being launched is the weapon's secondary attack.
        /// </summary>
        private static AccessTools.FieldRef<Humanoid, bool> s_isSecondary;

        /// <summary>
        /// Fills the token lookup from every StaffDef and binds the secondary-attack flag. If the
        /// field cannot be bound, s_isSecondary stays null and OnAttackTrigger treats every strike
        /// as the first attack.
        /// </summary>
        public static void Register()
        {
            foreach (StaffDef def in StaffDefs.All)
            {
                s_byToken["$" + def.NameToken] = def;
            }

            try
            {
                s_isSecondary = AccessTools.FieldRefAccess<Humanoid, bool>("m_currentAttackIsSecondary");
            }
            catch (Exception e)
            {
                StaffsPlugin.Log.LogWarning("The second attack cannot be told from the first in this game version (" +
                                            e.Message + "); the Staffs of Negative Energy and Time only cast their " +
                                            "first attack.");
            }
        }

        /// <summary>
        /// Returns false for a null weapon, null shared data, an unknown name, or a def whose
        /// Ability is None. In the last case def is still set although the result is false, so
        /// callers must check the result rather than def.
        /// </summary>
        public static bool TryGet(ItemDrop.ItemData weapon, out StaffDef def)
        {
            def = null;
            return weapon != null && weapon.m_shared != null &&
                   s_byToken.TryGetValue(weapon.m_shared.m_name, out def) && def.Ability != Ability.None;
        }

        /// <summary>
        /// Makes a staff's attacks into casts, each with its own cost and animation, and sets the skill and
        /// damage of the staff.
        /// </summary>
        public static void Configure(StaffDef def, ItemDrop.ItemData.SharedData shared)
        {
            // A staff without an ability keeps its base item's attacks, damage and skill
            // untouched.
            if (def.Ability == Ability.None)
            {
                return;
            }

            // Damage and per-level damage are cleared first, so only the types that a case below
            // sets remain; for example Hail ends with frost damage only.
            shared.m_damages = default(HitData.DamageTypes);
            shared.m_damagesPerLevel = default(HitData.DamageTypes);
            shared.m_attackStatusEffect = null;
            // A blank secondary attack replaces the base item's one; only NegativeEnergy and Time
            // give it a real cast below.
            shared.m_secondaryAttack = new Attack();

            // Each case picks the skill, any damage, the vanilla staff whose animation is borrowed
            // and the eitr cost. The settings are read here and copied into the shared data, so a
            // changed value only reaches the item when Configure runs again.
            switch (def.Ability)
            {
                case Ability.NegativeEnergy:
                    shared.m_skillType = Skills.SkillType.ElementalMagic;
                    shared.m_damages.m_lightning = Settings.BoltDamage.Value;
                    shared.m_damagesPerLevel.m_lightning = Settings.BoltDamagePerLevel.Value;
                    shared.m_attack = Launched("StaffFireball", Settings.BoltEitr.Value);
                    shared.m_secondaryAttack = Launched("StaffShield", Settings.StrikeEitr.Value);
                    break;
                case Ability.Golem:
                    shared.m_skillType = Skills.SkillType.BloodMagic;
                    shared.m_attack = Launched("StaffGreenRoots", Settings.GolemEitr.Value);
                    break;
                case Ability.Demons:
                    shared.m_skillType = Skills.SkillType.BloodMagic;
                    shared.m_attack = Launched("StaffGreenRoots", Settings.DemonEitr.Value);
                    break;
                case Ability.Time:
                    shared.m_skillType = Skills.SkillType.ElementalMagic;
                    shared.m_attack = Launched("StaffShield", Settings.TimeSlowEitr.Value);
                    shared.m_secondaryAttack = Launched("StaffFireball", Settings.TimeStopEitr.Value);
                    break;
                case Ability.Storms:
                    shared.m_skillType = Skills.SkillType.ElementalMagic;
                    shared.m_attack = Launched("StaffShield", Settings.StormEitr.Value);
                    break;
                case Ability.Roses:
                    shared.m_skillType = Skills.SkillType.BloodMagic;
                    shared.m_attack = Launched("StaffShield", Settings.RosesEitr.Value);
                    break;
                case Ability.Lantern:
                    shared.m_skillType = Skills.SkillType.ElementalMagic;
                    shared.m_attack = Launched("StaffShield", Settings.LanternEitr.Value);
                    break;
                case Ability.Clarity:
                    shared.m_skillType = Skills.SkillType.ElementalMagic;
                    shared.m_attack = Launched("StaffShield", Settings.ClarityEitr.Value);
                    break;
                case Ability.Force:
                    shared.m_skillType = Skills.SkillType.ElementalMagic;
                    shared.m_attack = Launched("StaffShield", Settings.ForceEitr.Value);
                    break;
                case Ability.Life:
                    shared.m_skillType = Skills.SkillType.BloodMagic;
                    shared.m_attack = Launched("StaffGreenRoots", Settings.LifeEitr.Value);
                    break;
                case Ability.Light:
                    shared.m_skillType = Skills.SkillType.ElementalMagic;
                    shared.m_attack = Launched("StaffShield", Settings.BeaconEitr.Value);
                    break;
                case Ability.Drakes:
                    shared.m_skillType = Skills.SkillType.BloodMagic;
                    shared.m_attack = Launched("StaffGreenRoots", Settings.DrakeEitr.Value);
                    break;
                case Ability.Gravity:
                    shared.m_skillType = Skills.SkillType.ElementalMagic;
                    shared.m_attack = Launched("StaffFireball", Settings.GravityEitr.Value);
                    break;
                case Ability.Darkness:
                    shared.m_skillType = Skills.SkillType.ElementalMagic;
                    shared.m_damages.m_fire = Settings.DarknessFire.Value;
                    shared.m_damages.m_spirit = Settings.DarknessSpirit.Value;
                    shared.m_damages.m_lightning = Settings.DarknessLightning.Value;
                    // The chained assignment gives fire, spirit and lightning the same per-level
                    // gain.
                    shared.m_damagesPerLevel.m_fire = shared.m_damagesPerLevel.m_spirit =
                        shared.m_damagesPerLevel.m_lightning = Settings.DarknessPerLevel.Value;
                    shared.m_attack = Launched("StaffFireball", Settings.DarknessEitr.Value);
                    break;
                case Ability.Peace:
                    shared.m_skillType = Skills.SkillType.BloodMagic;
                    shared.m_attack = Launched("StaffShield", Settings.PeaceEitr.Value);
                    break;
                case Ability.Stone:
                    shared.m_skillType = Skills.SkillType.ElementalMagic;
                    shared.m_attack = Launched("StaffFireball", Settings.StoneEitr.Value);
                    break;
                case Ability.Confusion:
                    shared.m_skillType = Skills.SkillType.BloodMagic;
                    shared.m_attack = Launched("StaffShield", Settings.ConfusionEitr.Value);
                    break;
                case Ability.Hordes:
                    shared.m_skillType = Skills.SkillType.BloodMagic;
                    shared.m_attack = Launched("StaffFireball", Settings.HordeEitr.Value);
                    break;
                case Ability.Wood:
                    shared.m_skillType = Skills.SkillType.BloodMagic;
                    shared.m_attack = Launched("StaffFireball", Settings.WoodEitr.Value);
                    break;
                case Ability.Undead:
                    shared.m_skillType = Skills.SkillType.BloodMagic;
                    shared.m_attack = Launched("StaffGreenRoots", Settings.UndeadEitr.Value);
                    break;
                case Ability.Night:
                    shared.m_skillType = Skills.SkillType.ElementalMagic;
                    shared.m_attack = Launched("StaffShield", Settings.NightEitr.Value);
                    break;
                case Ability.Sun:
                    shared.m_skillType = Skills.SkillType.ElementalMagic;
                    shared.m_attack = Launched("StaffShield", Settings.SunEitr.Value);
                    break;
                case Ability.Release:
                    shared.m_skillType = Skills.SkillType.BloodMagic;
                    shared.m_attack = Launched("StaffShield", Settings.ReleaseEitr.Value);
                    break;
                case Ability.Hail:
                    shared.m_skillType = Skills.SkillType.ElementalMagic;
                    shared.m_damages.m_frost = Settings.HailFrost.Value;
                    shared.m_damagesPerLevel.m_frost = Settings.HailFrostPerLevel.Value;
                    shared.m_attack = Launched("StaffFireball", Settings.HailEitr.Value);
                    break;
                case Ability.Illness:
                    shared.m_skillType = Skills.SkillType.ElementalMagic;
                    shared.m_damages.m_poison = Settings.IllnessPoison.Value;
                    shared.m_damagesPerLevel.m_poison = Settings.IllnessPoisonPerLevel.Value;
                    shared.m_attack = Launched("StaffShield", Settings.IllnessEitr.Value);
                    break;
            }

            // Takes a Clone of the named vanilla staff's primary attack. If that prefab or its
            // ItemDrop is missing, it clones shared.m_attack as it stands at that moment: for
            // NegativeEnergy's second call, that is the attack the first call has just built, not
            // the base item's.
            Attack Launched(string animationOf, float eitr)
            {
                GameObject source = PrefabManager.Instance.GetPrefab(animationOf);
                ItemDrop sourceDrop = source ? source.GetComponent<ItemDrop>() : null;
                Attack copy = (sourceDrop ? sourceDrop.m_itemData.m_shared.m_attack : shared.m_attack).Clone();
                if (!sourceDrop)
                {
                    StaffsPlugin.Log.LogWarning($"{def.Id}: the vanilla staff {animationOf} was not found, so it keeps the cast animation of {def.Base}.");
                }

                // Only eitr is charged, and the attack is one plain projectile burst with no
                // looping, charge, bow draw or reload, so each press yields a single trigger.
                copy.m_attackType = Attack.AttackType.Projectile;
                // A negative setting is clamped, so an eitr cost of -5 becomes 0.
                copy.m_attackEitr = Mathf.Max(0f, eitr);
                copy.m_attackStamina = 0f;
                copy.m_attackHealth = 0f;
                copy.m_attackHealthPercentage = 0f;
                copy.m_perBurstResourceUsage = false;
                copy.m_projectileBursts = 1;
                copy.m_loopingAttack = false;
                copy.m_chargeAnimationBool = "";
                copy.m_bowDraw = false;
                copy.m_requiresReload = false;

                return copy;
            }
        }

        /// <summary>
        /// The effect the player keeps while the staff recharges, named for its ability.
        /// </summary>
        public static void AddRecharge(StaffDef def, Sprite icon)
        {
            if (def.Ability == Ability.None)
            {
                return;
            }

            StatusEffect recharge = ScriptableObject.CreateInstance<StatusEffect>();
            // The name is unique per ability, and its hash is what RechargeLeft uses to find the
            // player's running copy.
            recharge.name = "PridaNia_Recharging_" + def.Ability;
            // The same display name as the staff, so the timer under the effect bar names the staff.
            recharge.m_name = def.Name;
            recharge.m_tooltip = def.Name + " is gathering its power again.";
            recharge.m_icon = icon;
            // Until a cast gives it the seconds of the staff's reload.
            recharge.m_ttl = 1f;

            // Calling this again for the same ability replaces the earlier effect in the lookup.
            s_recharging[def.Ability] = recharge;
        }

        /// <summary>
        /// The reload that the staff gets after it is cast, in seconds.
        /// </summary>
        private static float RechargeSeconds(Ability ability)
        {
            // Only these ten abilities have a cooldown. Every other ability returns 0, so
            // StartRecharge does nothing for it and it can be cast again at once.
            switch (ability)
            {
                case Ability.Time: return Settings.TimeCooldown.Value;
                case Ability.Storms: return Settings.StormCooldown.Value;
                case Ability.Lantern: return Settings.LanternCooldown.Value;
                case Ability.Clarity: return Settings.ClarityCooldown.Value;
                case Ability.Peace: return Settings.PeaceCooldown.Value;
                case Ability.Confusion: return Settings.ConfusionCooldown.Value;
                case Ability.Illness: return Settings.IllnessCooldown.Value;
                case Ability.Night: return Settings.NightCooldown.Value;
                case Ability.Sun: return Settings.SunCooldown.Value;
                case Ability.Release: return Settings.ReleaseCooldown.Value;
            }

            return 0f;
        }

        /// <summary>
        /// How long the staff has yet to recharge, in seconds.
        /// </summary>
        private static float RechargeLeft(Player player, StaffDef def)
        {
            StatusEffect recharge;
            if (!s_recharging.TryGetValue(def.Ability, out recharge))
            {
                return 0f;
            }

            // Looks up the player's running copy by name hash. Without one the result is 0, and a
            // negative remaining time is also clamped to 0, so the cast is allowed.
            StatusEffect active = player.GetSEMan().GetStatusEffect(recharge.NameHash());
            return active != null ? Mathf.Max(0f, active.GetRemaningTime()) : 0f;
        }

        /// <summary>
        /// Starts the staff's reload.
        /// </summary>
        private static void StartRecharge(Player player, StaffDef def)
        {
            float seconds = RechargeSeconds(def.Ability);
            StatusEffect recharge;
            // A cooldown of zero or less, or an ability without a recharge effect, starts nothing.
            if (seconds <= 0f || !s_recharging.TryGetValue(def.Ability, out recharge))
            {
                return;
            }

            // The ttl is set on the instance that the status-effect manager returns, not on the
            // template, which keeps its 1 second. With TimeCooldown at 30, that copy lives 30 s
            // and RechargeLeft counts down from 30.
            StatusEffect active = player.GetSEMan().AddStatusEffect(recharge, true);
            if (active != null)
            {
                active.m_ttl = seconds;
            }
        }

        /// <summary>
        /// Dispatches to the ability's handler, each of which reports whether it actually cast.
        /// Recharge, wear and skill gain follow only a successful cast; an unknown ability or None
        /// returns at once.
        /// </summary>
        private static void Use(Player player, StaffDef def, ItemDrop.ItemData weapon, bool secondary)
        {
            bool cast;
            switch (def.Ability)
            {
                case Ability.NegativeEnergy:
                    // On this staff the second attack strikes and the first fires a bolt.
                    cast = secondary ? NegativeEnergy.Strike(player, weapon) : NegativeEnergy.CastBolt(player, weapon);
                    break;

                case Ability.Golem:
                    cast = Summons.Cast(player, def, Settings.GolemCreature.Value, Settings.GolemStars.Value,
                                        Settings.GolemSize.Value);
                    break;

                case Ability.Demons:
                    cast = Summons.Cast(player, def, Settings.DemonCreature.Value, Settings.DemonStars.Value,
                                        Settings.DemonSize.Value);
                    break;

                case Ability.Time:
                    // The second attack stops time and the first only slows it.
                    cast = secondary ? TimeBubble.CastStop(player) : TimeBubble.CastSlow(player);
                    break;

                case Ability.Storms:
                    cast = Storm.Cast(player);
                    break;

                case Ability.Roses:
                    cast = Roses.Cast(player);
                    break;

                case Ability.Lantern:
                    cast = SoulLantern.Cast(player);
                    break;

                case Ability.Clarity:
                    cast = Storm.CastClear(player);
                    break;

                case Ability.Force:
                    cast = ForcePush.Cast(player);
                    break;

                case Ability.Life:
                    cast = Life.Cast(player);
                    break;

                case Ability.Light:
                    cast = Beacon.Cast(player);
                    break;

                case Ability.Drakes:
                    cast = Summons.Cast(player, def, Settings.DrakeCreature.Value, Settings.DrakeStars.Value,
                                        Settings.DrakeSize.Value);
                    break;

                case Ability.Gravity:
                    cast = Gravity.Cast(player);
                    break;

                case Ability.Darkness:
                    cast = Darkness.Cast(player, weapon);
                    break;

                case Ability.Peace:
                    // Peace and Confusion share Minds.Cast and differ only in the confuse flag.
                    cast = Minds.Cast(player, confuse: false);
                    break;

                case Ability.Stone:
                    cast = StoneWall.Cast(player);
                    break;

                case Ability.Confusion:
                    cast = Minds.Cast(player, confuse: true);
                    break;

                case Ability.Illness:
                    cast = Illness.Cast(player, weapon);
                    break;

                case Ability.Hordes:
                    cast = Bands.CastHordes(player, def);
                    break;

                case Ability.Wood:
                    cast = Bands.CastWood(player, def);
                    break;

                case Ability.Undead:
                    cast = Bands.CastUndead(player, def);
                    break;

                case Ability.Night:
                    cast = Night.Cast(player, day: false);
                    break;

                case Ability.Sun:
                    cast = Night.Cast(player, day: true);
                    break;

                case Ability.Release:
                    cast = Summons.Release(player);
                    break;

                case Ability.Hail:
                    cast = Hail.Cast(player, weapon);
                    break;

                default:
                    return;
            }

            // A handler that declined to cast costs no recharge, durability or skill gain.
            if (!cast)
            {
                return;
            }

            StartRecharge(player, def);

            // The staff wears away, and it is this staff's kind of magic that is being worked with it.
            if (weapon.m_shared.m_useDurability)
            {
                // The drain is scaled by the game's global durability rate; with a drain of 1 and
                // a rate of 1, each cast takes 1 point.
                weapon.m_durability -= weapon.m_shared.m_useDurabilityDrain * Game.m_durabilityRate;
            }

            // The skill is the one Configure set for this staff, Elemental or Blood magic.
            player.RaiseSkill(weapon.m_shared.m_skillType);
        }

        [HarmonyPatch(typeof(Attack), nameof(Attack.Start))]
        private static class Attack_Start_Patch
        {
            /// <summary>
            /// A cast that is still recharging is turned away, so a second cast cannot be made until the
            /// recharge has finished.
            /// </summary>
            private static bool Prefix(Humanoid character, ItemDrop.ItemData weapon, ref bool __result)
            {
                StaffDef def;
                // Only the local player's own staff casts are gated here. Other characters and
                // other weapons start their attacks as usual.
                if (!(character is Player player) || player != Player.m_localPlayer || !TryGet(weapon, out def))
                {
                    return true;
                }

                // The message rounds up, so 0.2 s left shows as 1 s.
                float left = RechargeLeft(player, def);
                if (left > 0f)
                {
                    player.Message(MessageHud.MessageType.Center,
                                   $"{def.Name} is recharging: {Mathf.CeilToInt(left)} s");
                    // Setting __result to false and skipping the original keeps the attack from
                    // starting at all.
                    __result = false;
                    return false;
                }

                // Release only calls back: if there is nothing to recall, the cast would do nothing, so it
                // is not begun.
                if (def.Ability == Ability.Release && !Summons.AnyToRelease(player))
                {
                    player.Message(MessageHud.MessageType.Center,
                                   $"No summoned creature within {Settings.ReleaseRadius.Value:0} m");
                    __result = false;
                    return false;
                }

                return true;
            }
        }

        [HarmonyPatch(typeof(Attack), "OnAttackTrigger")]
        private static class Attack_OnAttackTrigger_Patch
        {
            /// <summary>
            /// The staff's ability is cast here. Returning false keeps the game from launching a projectile
            /// at all.
            /// </summary>
            private static bool Prefix(Humanoid ___m_character, ItemDrop.ItemData ___m_weapon)
            {
                StaffDef def;
                // Weapons that are not staffs with an ability launch their projectiles as usual.
                if (!TryGet(___m_weapon, out def))
                {
                    return true;
                }

                // A staff strike by another player or a non-player launches nothing and casts
                // nothing here, because only the caster's own client runs Use; what that client
                // does reaches the others through Net.
                if (!(___m_character is Player player) || player != Player.m_localPlayer)
                {
                    return false;
                }

                // A staggered player's strike is dropped without a cast.
                if (player.IsStaggering())
                {
                    return false;
                }

                // Defaults to the first attack when the accessor is missing or throws while being
                // read.
                bool secondary = false;
                try
                {
                    if (s_isSecondary != null)
                    {
                        secondary = s_isSecondary(player);
                    }
                }
                catch (Exception)
                {
                    secondary = false;
                }

                // A failing handler is logged, and the patch still returns false, so no game
                // projectile appears in its place.
                try
                {
                    Use(player, def, ___m_weapon, secondary);
                }
                catch (Exception e)
                {
                    StaffsPlugin.Log.LogError($"{def.Name} failed: {e}");
                }

                // Never a projectile of the game's: everything that these weapons do is done by the handler
                // above.
                return false;
            }
        }

        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        private static class ZNetScene_Awake_Patch
        {
            private static void Postfix()
            {
                // Registers the RPC as each scene starts, because ZRoutedRpc exists by then; the
                // ability states are reset in the same pass.
                Net.Register();
                // A world that was left with a spell cast is not to be found with one.
                TimeBubble.Reset();
                Storm.Reset();
                Night.Reset();
                Summons.Reset();
            }
        }

        [HarmonyPatch(typeof(Character), "Awake")]
        private static class Character_Awake_Patch
        {
            /// <summary>
            /// Grows or shrinks a creature that a staff has summoned.
            /// </summary>
            private static void Postfix(Character __instance)
            {
                // Runs for every character that wakes; Summons.ApplySize decides which ones are
                // affected.
                Summons.ApplySize(__instance);
            }
        }

        /// <summary>
        /// A creature that has been stilled does not think.
        /// </summary>
        [HarmonyPatch(typeof(MonsterAI), "UpdateAI")]
        private static class MonsterAI_UpdateAI_Patch
        {
            private static bool Prefix(MonsterAI __instance, ref bool __result)
            {
                // A creature that TimeFreeze holds skips the game's AI update, which is reported
                // as handled by setting __result to true.
                if (!TimeFreeze.IsHeld(__instance))
                {
                    return true;
                }

                __result = true;
                return false;
            }
        }

        /// <summary>
        /// And neither does an animal that has been stilled.
        /// </summary>
        [HarmonyPatch(typeof(AnimalAI), "UpdateAI")]
        private static class AnimalAI_UpdateAI_Patch
        {
            private static bool Prefix(AnimalAI __instance, ref bool __result)
            {
                // The same skip for animals: their AI update is bypassed while TimeFreeze holds
                // them.
                if (!TimeFreeze.IsHeld(__instance))
                {
                    return true;
                }

                __result = true;
                return false;
            }
        }

        /// <summary>
        /// The animation of a creature that is stilled, or inside a time bubble, is held around the game's
        /// own pass; the bubble is left alone for a creature that is stilled.
        /// </summary>
        [HarmonyPatch(typeof(CharacterAnimEvent), "CustomFixedUpdate")]
        private static class CharacterAnimEvent_CustomFixedUpdate_Patch
        {
            private static void Prefix(Character ___m_character, Animator ___m_animator)
            {
                // The freeze is applied before the bubble in the prefix, and the postfix undoes
                // them in the same order.
                TimeFreeze.BeforeAnimation(___m_character, ___m_animator);
                TimeBubble.BeforeAnimation(___m_character, ___m_animator);
            }

            private static void Postfix(Character ___m_character, Animator ___m_animator)
            {
                TimeFreeze.AfterAnimation(___m_character, ___m_animator);
                // For a creature that the freeze holds, the bubble's after-step is skipped, so its
                // state is left as the prefix found it.
                if (!TimeFreeze.Holds(___m_character))
                {
                    TimeBubble.AfterAnimation(___m_character, ___m_animator);
                }
            }
        }

        /// <summary>
        /// Whether two creatures are enemies is left to the minds that a staff has laid hold of.
        /// </summary>
        [HarmonyPatch(typeof(BaseAI), nameof(BaseAI.IsEnemy), typeof(Character), typeof(Character))]
        private static class BaseAI_IsEnemy_Patch
        {
            private static void Postfix(Character a, Character b, ref bool __result)
            {
                // Runs after the game's own verdict, and Minds.Judge may overwrite it.
                Minds.Judge(a, b, ref __result);
            }
        }

        /// <summary>
        /// A creature at peace does not so much as make an attack.
        /// </summary>
        [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack))]
        private static class Humanoid_StartAttack_Patch
        {
            private static bool Prefix(Humanoid __instance, ref bool __result)
            {
                // A creature at peace gets false and the attack is never started.
                if (!Minds.IsAtPeace(__instance))
                {
                    return true;
                }

                __result = false;
                return false;
            }
        }

        /// <summary>
        /// A summoned creature of a high level wears more stars over its health bar than the game shows,
        /// up to five.
        /// </summary>
        [HarmonyPatch(typeof(EnemyHud), "ShowHud")]
        private static class EnemyHud_ShowHud_Patch
        {
            private static void Postfix(Character c, object ___m_huds)
            {
                try
                {
                    // Only summons of level 4 or more get the row; level is stars plus one, so
                    // level 4 shows 3 stars.
                    if (c == null || c.GetLevel() < 4 || !Summons.IsSummon(c))
                    {
                        return;
                    }

                    IDictionary huds = ___m_huds as IDictionary;
                    if (huds == null || !huds.Contains(c))
                    {
                        return;
                    }

                    object hud = huds[c];
                    // The hud entry's type is reached by reflection, and a missing m_gui field or
                    // value ends the method quietly.
                    FieldInfo guiField = AccessTools.Field(hud.GetType(), "m_gui");
                    GameObject gui = guiField?.GetValue(hud) as GameObject;
                    // Once per bar.
                    if (!gui || gui.transform.Find("ska_stars"))
                    {
                        return;
                    }

                    // The game's two-star row is copied.
                    Transform row = gui.transform.Find("level_3");
                    if (!row || row.childCount < 2)
                    {
                        return;
                    }

                    GameObject shown = UnityEngine.Object.Instantiate(row.gameObject, row.parent);
                    shown.name = "ska_stars";
                    shown.SetActive(true);

                    Transform first = shown.transform.GetChild(0);
                    Transform second = shown.transform.GetChild(1);
                    Vector3 step = second.localPosition - first.localPosition;
                    // Capped at 5 stars. At level 5 there are 4 stars: the copied row already has
                    // two, and the loop adds stars at first + 2·step and first + 3·step.
                    int stars = Mathf.Min(c.GetLevel() - 1, 5);
                    for (int i = 2; i < stars; i++)
                    {
                        Transform star = UnityEngine.Object.Instantiate(second.gameObject, shown.transform)
                                                           .transform;
                        star.localPosition = first.localPosition + step * i;
                    }

                    // And the whole row centred again.
                    foreach (Transform part in shown.transform)
                    {
                        // Each star shifts back by half the added width; at 4 stars that is
                        // step·(4−2)/2, exactly one step, which centres the row.
                        part.localPosition -= step * (stars - 2) / 2f;
                    }
                }
                catch (Exception e)
                {
                    // Any failure here is logged and the bar is left as the game drew it.
                    StaffsPlugin.Log.LogWarning("The stars over a summoned creature could not be drawn: " + e.Message);
                }
            }
        }
    }
}
