using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Jotunn.Entities;
using Jotunn.Managers;

namespace Staffs
{
    // The peace or confusion a staff puts on a creature, as a status effect so the game carries
    // and saves it with the creature.
    public class SE_Mind : StatusEffect
    {
        public bool m_confused;

        private float _nextCalm;

        public override void Setup(Character character)
        {
            // The time is set before base.Setup and comes from this game's settings.
            m_ttl = m_confused ? Settings.ConfusionSeconds.Value : Settings.PeaceSeconds.Value;
            base.Setup(character);
            Minds.Hold(character, this);
            // The target is cleared at once, without waiting for the first once-a-second clearing.
            Minds.ForgetTarget(character);
        }

        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);

            // A creature at peace has its target cleared every second.
            if (m_confused || m_character == null || Time.time < _nextCalm) { return; }
            _nextCalm = Time.time + 1f;
            Minds.ForgetTarget(m_character);
        }

        public override void Stop()
        {
            // Stop and OnDestroy may both run for one effect. The second Forget finds the entry
            // gone and does nothing.
            Minds.Forget(m_character, this);
            base.Stop();
        }

        public override void OnDestroy()
        {
            // An effect that is destroyed without being stopped is forgotten as well.
            Minds.Forget(m_character, this);
            base.OnDestroy();
        }

    }

    internal static class Minds
    {
        private static SE_Mind s_peace;
        private static SE_Mind s_confusion;

        /// <summary>
        /// Both stay null when the lookup fails, and ForgetTarget then does nothing.
        /// </summary>
        private static AccessTools.FieldRef<MonsterAI, Character> s_targetCreature;
        private static AccessTools.FieldRef<MonsterAI, StaticTarget> s_targetStatic;

        // Every creature a staff holds right now, kept by the effects themselves.
        private static readonly Dictionary<Character, SE_Mind> s_held = new Dictionary<Character, SE_Mind>();

        public static void Register()
        {
            // Registered with ItemManager so they can be added by name hash to creatures other
            // games own.
            s_peace = ScriptableObject.CreateInstance<SE_Mind>();
            s_peace.name = "SkaStaffs_Peace";
            s_peace.m_name = "At peace";
            s_peace.m_confused = false;
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(s_peace, false));

            s_confusion = ScriptableObject.CreateInstance<SE_Mind>();
            s_confusion.name = "SkaStaffs_Confusion";
            s_confusion.m_name = "Confused";
            s_confusion.m_confused = true;
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(s_confusion, false));

            try
            {
                s_targetCreature = AccessTools.FieldRefAccess<MonsterAI, Character>("m_targetCreature");
                s_targetStatic = AccessTools.FieldRefAccess<MonsterAI, StaticTarget>("m_targetStatic");
            }
            catch (Exception error)
            {
                StaffsPlugin.Log.LogWarning("A creature's target cannot be cleared in this game version (" + error.Message +
                    "); the Staffs of Peace and Confusion take a few seconds longer to show.");
            }
        }

        public static bool Cast(Player player, bool confuse)
        {
            string label = confuse ? "Staff of Confusion" : "Staff of Peace";
            SE_Mind effect = confuse ? s_confusion : s_peace;
            // Null until Register has run.
            if (effect == null) { return false; }

            // Centred on the caster.
            Vector3 centre = player.transform.position;
            float radius = confuse ? Settings.ConfusionRadius.Value : Settings.PeaceRadius.Value;
            bool bosses = confuse ? Settings.ConfusionBosses.Value : Settings.PeaceBosses.Value;

            int elsewhere = 0;
            List<Character> given = Targets.EnemiesNear(player, centre, radius, bosses);
            foreach (Character character in given)
            {
                SEMan man = character.GetSEMan();
                // An owned creature swaps the opposite effect for this one; one owned by another
                // player's game is handed the effect by name.
                if (character.IsOwner())
                {
                    // The opposite effect is removed first, so a creature is never at peace and
                    // confused at once.
                    man.RemoveStatusEffect((confuse ? s_peace : s_confusion).NameHash(), true);
                    man.AddStatusEffect(effect, true);
                }
                else
                {
                    man.AddStatusEffect(effect.NameHash(), true);
                    // Counts the creatures run by other games, for the log.
                    elsewhere++;
                }
            }

            Net.Send(Net.Kind.Mind, package =>
            {
                package.Write(centre);
                package.Write(radius);
                package.Write(confuse);
            });

            player.Message(MessageHud.MessageType.Center, given.Count == 0 ? "No enemy is near"
                : confuse ? given.Count + " turn on each other" : given.Count + " lay down their anger");
            StaffsPlugin.Log.LogInfo(label + ": " + given.Count + " enemy(ies) within " + radius.ToString("0.#") + " m " +
                (confuse ? "confused" : "at peace") + " for " + (confuse ? Settings.ConfusionSeconds.Value : Settings.PeaceSeconds.Value).ToString("0.#") + " s" +
                (given.Count > 0 ? " (" + string.Join(", ", given.GetRange(0, Math.Min(given.Count, 8)).ConvertAll(
                    enemy => enemy.name.Replace("(Clone)", ""))) + (given.Count > 8 ? ", ..." : "") + ")" : "") +
                (elsewhere > 0 ? "; " + elsewhere + " of them run by another player's game, which needs the mod too." : "."));
            return true;
        }

        // The visual effect of a cast.
        public static void Show(Vector3 centre, float radius, bool confuse)
        {
            Color colour = confuse ? new Color(1f, 0.45f, 0.85f) : new Color(1f, 0.95f, 0.8f);
            Vector3 ground = Vfx.OnGround(centre);

            GroundRing.Spawn(ground, radius, 1.8f, colour, 0.7f, 0.8f);
            GroundRing.Spawn(ground, radius, 5f, colour, 0.3f, 0f);
            Vfx.RisingLights(ground, Mathf.Min(radius, 6f), 1.8f, colour, 50f);

            Vfx.PlayGameEffect(confuse ? Settings.ConfusionEffects.Value : Settings.PeaceEffects.Value,
                ground, Quaternion.identity, 12f);
        }

        // The effects add themselves when set up and remove themselves when stopped or destroyed.

        internal static void Hold(Character character, SE_Mind effect)
        {
            // A newer effect on the same creature replaces the older one here.
            if (character != null) { s_held[character] = effect; }
        }

        internal static void Forget(Character character, SE_Mind effect)
        {
            // Only the effect that is registered for the creature removes it; an older one that
            // was replaced leaves the newer one in place.
            if (character == null) { return; }
            if (s_held.TryGetValue(character, out SE_Mind holding) && holding == effect) { s_held.Remove(character); }
        }

        // Clears the target a creature is after, so it stops attacking at once.
        internal static void ForgetTarget(Character character)
        {
            try
            {
                MonsterAI monster = character.GetBaseAI() as MonsterAI;
                if (monster == null || s_targetCreature == null || s_targetStatic == null) { return; }

                s_targetCreature(monster) = null;
                s_targetStatic(monster) = null;
            }
            catch (Exception)
            {
            }
        }

        public static bool IsAtPeace(Character character)
        {
            // The count check skips the lookup when nothing is held.
            return s_held.Count > 0 && character != null && s_held.TryGetValue(character, out SE_Mind being) && !being.m_confused;
        }

        // Decides whether a sees b as an enemy while either of them is held.
        public static void Judge(Character a, Character b, ref bool enemy)
        {
            // A creature is never judged against itself, and with nothing held the result is left
            // as it is.
            if (s_held.Count == 0 || a == null || b == null || a == b) { return; }

            bool heldA = s_held.TryGetValue(a, out SE_Mind beingA);
            bool heldB = s_held.TryGetValue(b, out SE_Mind beingB);
            if (!heldA && !heldB) { return; }

            if (heldA && !beingA.m_confused) { enemy = false; return; } // at peace
            if (heldB && !beingB.m_confused && !heldA) { return; }      // the other still fights

            // Confusion: wild creatures fight each other, and a confused one leaves players and
            // tamed creatures alone.
            bool creatureA = !a.IsPlayer() && !a.IsTamed();
            bool creatureB = !b.IsPlayer() && !b.IsTamed();
            // Two wild creatures fight when either is confused, even ones that are normally
            // allies.
            if (creatureA && creatureB) { enemy = true; }
            else if (heldA) { enemy = false; }
        }
    }
}
