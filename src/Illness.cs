/*
 * Cast stores the weapon's damage, scaled by a random skill factor, in static fields. It then
 * sends the circle's centre, radius and duration together with the caster's ID. Begin builds the
 * visible circle wherever it runs, but gives it the damage only when the local player is the
 * caster, so on other clients the SickCircle is visual only. The statics link the two calls: Begin
 * reads whatever the last Cast stored.
 */
using UnityEngine;

namespace Staffs
{
    // Staff of Illness: a circle of creeping plague that poisons with the weapon's own damage.
    internal static class Illness
    {
        static HitData.DamageTypes s_damage;
        static Skills.SkillType s_skill;

        public static bool Cast(Player player, ItemDrop.ItemData weapon)
        {
            s_damage = weapon.GetDamage();
            s_damage.Modify(player.GetRandomSkillFactor(weapon.m_shared.m_skillType));
            s_skill = weapon.m_shared.m_skillType;
            long caster = player.GetPlayerID();
            Vector3 centre = player.transform.position;
            Net.Send(Net.Kind.Illness, package => { package.Write(caster); package.Write(centre); package.Write(Settings.IllnessRadius.Value); package.Write(Settings.IllnessSeconds.Value); });
            StaffsPlugin.Log.LogInfo("Staff of Illness: a circle of " + Settings.IllnessRadius.Value.ToString("0.#") + " m for " + Settings.IllnessSeconds.Value.ToString("0") + " s, " + s_damage.m_poison.ToString("0") + " poison every " + Settings.IllnessEvery.Value.ToString("0.#") + " s.");
            return true;
        }

        public static void Begin(long caster, Vector3 centre, float radius, float seconds)
        {
            // A zero or negative radius or duration makes no circle at all.
            if (radius <= 0f || seconds <= 0f) return;
            Vector3 ground = Vfx.OnGround(centre);
            GameObject ward = new("PridaNia_illness") { transform = { position = ground } };
            SickCircle circle = ward.AddComponent<SickCircle>();
            circle.Radius = radius;
            circle.Seconds = seconds;
            Player me = Player.m_localPlayer;
            // Only the caster's own client gets Caster set. Everywhere else, SickCircle never
            // deals damage.
            if (me && me.GetPlayerID() == caster)
            {
                circle.Caster = me;
                circle.Damage = s_damage;
                circle.Skill = s_skill;
            }
            GroundRing.Spawn(ground, radius, seconds + 0.5f, Vfx.Sickly, 0.5f);
            GroundRing.Spawn(ground, radius * 0.6f, seconds + 0.5f, new Color(0.55f, 0.3f, 0.85f), 0.25f);
            GroundRing.Spawn(ground, radius, 1.2f, Vfx.Sickly, 0.8f, 0.6f);
            // The number of lights grows with the circle's area. Radius 10 gives 25, which is
            // raised to 30; radius 20 gives 100; radius 30 gives 225, which is capped at 160.
            Vfx.RisingLights(ground, radius, seconds, Vfx.Sickly, Mathf.Clamp(radius * radius * 0.25f, 30f, 160f));
            Vfx.PlayGameEffect(Settings.IllnessEffects.Value, ground, Quaternion.identity);
        }
    }

    // A patch of creeping plague that poisons the enemies inside it at an interval, and leaves when it runs out of time.
    internal sealed class SickCircle : MonoBehaviour
    {
        public float Radius;
        public float Seconds;
        public Player Caster;
        public HitData.DamageTypes Damage;
        public Skills.SkillType Skill;
        /// <summary>
        /// The first pulse comes 0.3 s after the circle appears.
        /// </summary>
        float _age, _nextBeat = 0.3f;
        int _poisoned;

        void Update()
        {
            _age += Time.deltaTime;
            if (_age > Seconds)
            {
                // This is written only where Caster was set, which is the caster's client.
                if (Caster != null) StaffsPlugin.Log.LogInfo("Staff of Illness: the circle is gone; it poisoned " + _poisoned + " time(s).");
                Destroy(gameObject);
                return;
            }
            if (Caster == null || !Caster || _age < _nextBeat) return;
            // Adding to the schedule, rather than to the age, keeps the pulses evenly spaced: with
            // IllnessEvery at 2 they fall at 0.3, 2.3 and 4.3 s. The interval is never less than
            // 0.5 s.
            _nextBeat += Mathf.Max(0.5f, Settings.IllnessEvery.Value);
            foreach (Character victim in Targets.EnemiesNear(Caster, transform.position, Radius, Settings.IllnessBosses.Value))
            {
                // The hit has no push and no stagger, so the plague only deals damage.
                HitData hit = new() { m_point = victim.GetCenterPoint(), m_dir = Vector3.up, m_pushForce = 0f, m_staggerMultiplier = 0f, m_blockable = false, m_dodgeable = false, m_ranged = true, m_skill = Skill, m_hitType = HitData.HitType.PlayerHit };
                hit.m_damage = Damage;
                hit.SetAttacker(Caster);
                victim.Damage(hit);
                // This counts hits, not distinct enemies, so one enemy caught in three pulses
                // counts three times.
                _poisoned++;
            }
        }
    }
}
