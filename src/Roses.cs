/*
 * Roses.Cast sends the centre and the configured radius, heal and duration with Net.Kind.Roses and
 * logs them. Begin takes those values, places a HealingCircle at a ground point and draws its
 * rings, lights and effect. HealingCircle counts its own time and beats once per whole second up
 * to the rounded duration. Each beat heals the local player and the tamed creatures this peer owns
 * that are inside. Half a second after the duration it logs the total given and destroys itself.
 */
using HarmonyLib;
using UnityEngine;

namespace Staffs;

/// <summary>The healing circle: once a second, every friendly creature inside it is healed.</summary>
internal static class Roses
{
    public static bool Cast(Player player)
    {
        var centre = player.transform.position;
        Net.Send(Net.Kind.Roses, p =>
        {
            p.Write(centre);
            p.Write(Settings.RosesRadius.Value);
            p.Write(Settings.RosesHeal.Value);
            p.Write(Settings.RosesSeconds.Value);
        });
        StaffsPlugin.Log.LogInfo($"Staff of Roses: a healing circle of {Settings.RosesRadius.Value:0.#} m, {Settings.RosesHeal.Value:0} health over {Settings.RosesSeconds.Value:0.#} s.");
        return true;
    }

    /// <summary>The circle and what it does, for every peer. One beat a second, so it is cheap.</summary>
    public static void Begin(Vector3 centre, float radius, float heal, float seconds)
    {
        // A zero or negative duration or radius creates nothing.
        if (seconds <= 0f || radius <= 0f) return;
        var at = Vfx.OnGround(centre);
        var circle = new GameObject("SkaStaffs_roses") { transform = { position = at } }.AddComponent<HealingCircle>();
        circle.Radius = radius;
        circle.Heal = heal;
        circle.Seconds = seconds;
        GroundRing.Spawn(at, radius, seconds + 0.5f, Vfx.Green, baseAlpha: 0.5f, grow: 0f);
        GroundRing.Spawn(at, radius * 0.55f, seconds + 0.5f, new Color(0.3f, 0.9f, 0.4f),
            baseAlpha: 0.2f, grow: 0f);
        GroundRing.Spawn(at, radius, 1f, Vfx.Green, baseAlpha: 0.8f, grow: 0.5f);
        // The number of lights follows the area: radius squared clamped to 30–220, so an 8 m
        // radius gives 64.
        Vfx.RisingLights(at, radius, seconds, Vfx.Green, Mathf.Clamp(radius * radius, 30f, 220f));
        Vfx.PlayGameEffect(Settings.RosesEffects.Value, at, Quaternion.identity, 12f);
    }
}

/// <summary>
/// Ticks once a second: the local player and the tamed creatures this peer owns that are still
/// within the radius get <see cref="Heal"/> spread over the time it lasts.
/// </summary>
internal sealed class HealingCircle : MonoBehaviour
{
    public float Radius, Heal, Seconds;
    /// <summary>
    /// The first beat comes one second after the circle appears.
    /// </summary>
    private float _age, _nextBeat = 1f;
    private int _beats;
    private float _given;

    private void Update()
    {
        _age += Time.deltaTime;
        // The beat count is the rounded duration, and each beat gives Heal divided by that count;
        // Heal 100 over 4.6 s gives 5 beats of 20. A duration under 0.5 s rounds to no beats at
        // all.
        if (_age >= _nextBeat && _beats < Mathf.RoundToInt(Seconds))
        {
            _nextBeat += 1f;
            _beats++;
            Beat(Heal / Mathf.Max(1f, Mathf.Round(Seconds)));
        }
        // The object lives half a second past the duration, as long as the lasting rings drawn by
        // Begin.
        if (_age <= Seconds + 0.5f) return;
        if (_given > 0f)
            StaffsPlugin.Log.LogInfo($"Staff of Roses: the circle gave {_given:0} health here.");
        Destroy(gameObject);
    }

    private void Beat(float amount)
    {
        var centre = transform.position;
        var player = Player.m_localPlayer;
        if (player && !player.IsDead() && Inside(player, centre)) Give(player, amount);
        foreach (var character in Character.GetAllCharacters())
        {
            if (!character || character.IsPlayer() || character.IsDead()) continue;
            // Only tamed creatures whose network object this peer owns are healed here.
            if (!character.IsTamed() || !character.IsOwner()) continue;
            if (Inside(character, centre)) Give(character, amount);
        }
    }

    private bool Inside(Character character, Vector3 centre) =>
        Utils.DistanceXZ(character.transform.position, centre) <= Radius
        && Mathf.Abs(character.transform.position.y - centre.y) < Radius;

    private void Give(Character character, float amount)
    {
        var missing = character.GetMaxHealth() - character.GetHealth();
        // Characters missing half a point or less are skipped, and the heal is capped at the
        // missing health, so _given counts only health actually restored.
        if (missing <= 0.5f) return;
        character.Heal(Mathf.Min(amount, missing), true);
        _given += Mathf.Min(amount, missing);
    }
}
