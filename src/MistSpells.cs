/*
 * Holds two staff spells. SoulLantern.Cast sends the caster's ID, position and lantern settings
 * with Net.Kind.Lantern. Begin builds a GameObject with a spherical particle force field and a
 * Demister, attaches it to the caster when that player is found, and destroys it after the given
 * seconds. If the mist particle system can be read from ParticleMist's private m_ps field,
 * MistPush widens the field each frame and relocates the particles behind its front, or the system
 * is cleared at once. ForcePush.Cast hits nearby enemies with a horizontal push scaled by their
 * mass and sends the centre and radius with Net.Kind.Force.
 */
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace Staffs;

/// <summary>The light that moves with you and keeps the mist off you.</summary>
internal static class SoulLantern
{
    public static bool Cast(Player player)
    {
        var caster = player.GetPlayerID();
        var at = player.transform.position;
        Net.Send(Net.Kind.Lantern, p =>
        {
            p.Write(caster);
            p.Write(at);
            p.Write(Settings.LanternRadius.Value);
            p.Write(Settings.LanternSeconds.Value);
            p.Write(Settings.LanternPushSeconds.Value);
        });
        return true;
    }

    /// <summary>
    /// Clears the mist around <paramref name="at"/> for <paramref name="seconds"/>, moving with the
    /// caster while he is in the session and staying where he stood otherwise. The mist in the air
    /// is pushed back out of the circle over <paramref name="push"/> seconds, or cleared at once
    /// when that is zero.
    /// </summary>
    public static void Begin(long caster, Vector3 at, float radius, float seconds, float push)
    {
        // A zero or negative radius or duration creates nothing.
        if (radius <= 0 || seconds <= 0) return;
        var host = new GameObject("SkaStaffs_lantern");
        // The caster is found by player ID among the players this peer knows; when he is absent,
        // the lantern stays at the cast position.
        var holder = Player.GetAllPlayers().FirstOrDefault(player => player && player.GetPlayerID() == caster);
        if (holder)
        {
            // Parenting without keeping world position and then setting local position up puts the
            // host one metre above the holder, following him.
            host.transform.SetParent(holder.transform, false);
            host.transform.localPosition = Vector3.up;
        }
        else host.transform.position = at + Vector3.up;

        var field = host.AddComponent<ParticleSystemForceField>();
        field.shape = ParticleSystemForceFieldShape.Sphere;
        field.startRange = 0f;
        // With a push time the range starts at 1 m and MistPush widens it; without one it covers
        // the full radius at once. The negative gravity makes the field push particles away from
        // its centre instead of pulling them in.
        field.endRange = push > 0f ? 1f : radius;
        field.gravity = new ParticleSystem.MinMaxCurve(-1f);

        host.AddComponent<Demister>();

        // The delayed Destroy removes the host together with the field, the Demister and any
        // MistPush after the given seconds.
        Object.Destroy(host, seconds);

        ParticleSystem sky = null;
        try
        {
            // m_ps is read by reflection; a missing instance or field, or a value that is not a
            // ParticleSystem, leaves sky null, and an exception is only logged.
            var instance = ParticleMist.instance;
            if (instance) sky = AccessTools.Field(typeof(ParticleMist), "m_ps")?.GetValue(instance)
                as ParticleSystem;
        }
        catch (System.Exception exception)
        {
            StaffsPlugin.Log.LogWarning("Soul Lantern Staff: the mist in the air could not be found (" + exception.Message + "); it thins out by itself in a few seconds.");
        }

        bool thinning = sky != null;
        if (sky != null)
        {
            // MistPush lives on the host and takes over the field's endRange until the push is
            // done.
            if (push > 0) host.AddComponent<MistPush>().Set(field, sky, radius, push);
            else sky.Clear();
        }

        var glow = new Color(0.45f, 1f, 0.9f);
        var ground = Vfx.OnGround(at);
        // The ring is capped at 40 m even when the radius is larger.
        GroundRing.Spawn(ground, Mathf.Min(radius, 40f), 2.5f, glow, baseAlpha: 0.7f, grow: 1.8f);
        Vfx.RisingLights(ground, 4f, 2f, glow, 50f);
        Vfx.PlayGameEffect(Settings.LanternEffects.Value, ground, Quaternion.identity, 12f);
        StaffsPlugin.Log.LogInfo(
            $"Soul Lantern Staff: mist cleared for {radius:0} m for {seconds:0} s, " +
            (holder ? "moving with " + holder.GetPlayerName() : "fixed where it was cast") +
            "; mist in the air " + (!thinning ? "not found (none here, or not the Mistlands)" :
            push > 0f ? $"pushed back over {push:0.#} s" : "removed") + ".");
    }
}

/// <summary>
/// Walks the mist in the air back out of the circle: every frame the edge moves further out,
/// up to the radius, and the particles inside it are carried to the edge.
/// </summary>
internal sealed class MistPush : MonoBehaviour
{
    private ParticleSystemForceField _field;
    private ParticleSystem _mist;
    /// <summary>
    /// Reused particle buffer that starts empty and is enlarged in Carry when needed.
    /// </summary>
    private ParticleSystem.Particle[] _particles = new ParticleSystem.Particle[0];
    private float _radius, _seconds, _age, _front;

    public void Set(ParticleSystemForceField field, ParticleSystem mist, float radius,
                    float seconds)
    {
        _field = field;
        _mist = mist;
        _radius = radius;
        // The 0.1 s floor keeps the division in LateUpdate away from zero.
        _seconds = Mathf.Max(0.1f, seconds);
    }

    private void LateUpdate()
    {
        // Unity's null check also catches a destroyed field or mist system, for example after the
        // host's delayed Destroy, and the component then removes itself.
        if (_field == null || _mist == null)
        {
            Destroy(this);
            return;
        }
        var before = _front;
        _age += Time.deltaTime;
        var t = Mathf.Clamp01(_age / _seconds);
        // Cubic ease-out with a 1 m floor: the front moves fast at first and slows near the
        // radius. For example, radius 30 and push 3 s give 30 × (1 − 0.5³) = 26.25 m at 1.5 s.
        _front = Mathf.Max(1f, _radius * (1f - Mathf.Pow(1f - t, 3f)));
        _field.endRange = _front;
        // The speed is this frame's advance of the front divided by the frame time, guarded
        // against a zero deltaTime; on the first frame before is 0, so the jump to the first front
        // counts as movement.
        Carry(Mathf.Max(0f, _front - before) / Mathf.Max(Time.deltaTime, 0.001f));
        // At the end the field is set to the full radius and only this component goes; the host
        // and field remain until their own Destroy.
        if (t >= 1f)
        {
            _field.endRange = _radius;
            Destroy(this);
        }
    }

    /// <summary>
    /// Moves every mist particle behind the moving edge of the circle to just outside it, sends
    /// it outward at the edge's speed and shortens what is left of its life.
    /// </summary>
    private void Carry(float speed)
    {
        var count = _mist.particleCount;
        if (count == 0) return;
        // Grown to the next power of two so small increases do not reallocate, for example 300
        // particles gives 512.
        if (_particles.Length < count) _particles = new ParticleSystem.Particle[Mathf.NextPowerOfTwo(count)];
        count = _mist.GetParticles(_particles, count);
        // With local simulation, particle positions are in the mist system's space, so they are
        // turned into world space to compare with the centre and turned back before writing.
        bool local = _mist.main.simulationSpace == ParticleSystemSimulationSpace.Local;
        var source = _mist.transform;
        var centre = transform.position;
        bool moved = false;
        for (int i = 0; i < count; i++)
        {
            var point = local ? source.TransformPoint(_particles[i].position) : _particles[i].position;
            var offset = point - centre;
            var distance = offset.magnitude;
            if (distance >= _front) continue;
            // A particle at the centre gets a random direction instead of dividing by a near-zero
            // distance.
            var outward = distance > 0.01f ? offset / distance : Random.onUnitSphere;
            // Placed 0 to 1.5 m beyond the front and sent outward at 60% of the front's speed,
            // with that speed first capped at 60.
            var placed = centre + outward * (_front + Random.Range(0f, 1.5f));
            var pushed = outward * Mathf.Min(speed, 60f) * 0.6f;
            _particles[i].position = local ? source.InverseTransformPoint(placed) : placed;
            _particles[i].velocity = local ? source.InverseTransformDirection(pushed) : pushed;
            // Remaining life is capped at 2.5 s, so relocated mist fades soon.
            _particles[i].remainingLifetime = Mathf.Min(_particles[i].remainingLifetime, 2.5f);
            moved = true;
        }
        // Written back only when at least one particle changed.
        if (moved) _mist.SetParticles(_particles, count);
    }
}

/// <summary>Pushes everything near with a force that carries the mass of the thing being pushed.</summary>
internal static class ForcePush
{
    public static bool Cast(Player player)
    {
        var centre = player.transform.position;
        var radius = Settings.ForceRadius.Value;
        var distance = Settings.ForceDistance.Value;
        // Bosses are included only when ForceBosses is set; which enemies qualify is decided by
        // Targets.EnemiesNear.
        var enemies = Targets.EnemiesNear(player, centre, radius, Settings.ForceBosses.Value);
        foreach (var enemy in enemies)
        {
            var push = enemy.transform.position - centre;
            push.y = 0;
            // The push is flattened to the ground plane, and an enemy standing on the centre is
            // pushed along the player's facing.
            push = push.sqrMagnitude > 1e-4f ? push.normalized : player.transform.forward;
            var hit = new HitData
            {
                m_point = enemy.GetCenterPoint(),
                m_dir = push,
                m_pushForce = 2f * distance * enemy.GetMass(),
                m_staggerMultiplier = Settings.ForceStagger.Value ? 100f : 0f,
                m_blockable = false, m_dodgeable = false, m_ranged = true,
                m_hitType = HitData.HitType.PlayerHit
            };
            hit.SetAttacker(player);
            enemy.Damage(hit);
        }
        Net.Send(Net.Kind.Force, p => { p.Write(centre); p.Write(radius); });
        // The log names at most eight enemies and adds an ellipsis when there are more.
        StaffsPlugin.Log.LogInfo($"Staff of Force: {enemies.Count} enemy(ies) within {radius:0.#} m thrown {distance:0.#} m" +
            (enemies.Count > 0 ? " (" + string.Join(", ", enemies.Take(8).Select(enemy =>
                enemy.name.Replace("(Clone)", "") + " mass " + enemy.GetMass().ToString("0.#"))) + (enemies.Count > 8 ? ", ..." : "") + ")." : "."));
        return true;
    }

    public static void Show(Vector3 centre, float radius)
    {
        var colour = new Color(0.8f, 0.55f, 1f);
        var ground = Vfx.OnGround(centre);
        GroundRing.Spawn(ground, radius, 0.7f, colour, baseAlpha: 0.9f, grow: 0.35f);
        GroundRing.Spawn(ground, radius * 0.7f, 0.8f, Color.Lerp(colour, Color.white, 0.5f),
            baseAlpha: 0.4f, grow: 0.45f);
        Vfx.PlayGameEffect(Settings.ForceEffects.Value, ground, Quaternion.identity, 12f);
    }
}
