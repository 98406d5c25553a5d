// Stand-in for Valheim's EnvMan and EnvSetup: the weather, the wind and the time of day (plain stand-in; see README).
//
// The current environment is the forced one when one is set and known, otherwise the default of the biome the local
// player stands in (each EnvSetup names the biomes it is the default of; see WorldContent.cs: Meadows, Black Forest,
// Swamp, Plains and Ocean "Clear", Mistlands "Twilight_Clear", Mountain and Deep North "Snow", Ashlands
// "Ashlands_ashrain"). A day lasts m_dayLengthSec (1800 s); a new world starts at a day fraction of 0.3 (07:12), and
// the clock stands still while a debug time of day holds the sky. The wind is the debug wind when one is set,
// otherwise a steady breeze: intensity 0.25 blowing towards +z.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EnvSetup
{
    public string m_name = "";

    // Stand-in only: the biomes where this is the weather when none is forced.
    public Heightmap.Biome m_defaultFor;
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;

    public List<EnvSetup> m_environments = new List<EnvSetup>();

    public float m_dayLengthSec = 1800f;

    public bool m_debugTimeOfDay;
    public float m_debugTime = 0.5f;

    public string m_forceEnv = "";

    private bool m_debugWind;
    private float m_debugWindAngle;
    private float m_debugWindIntensity;

    // Seconds of world time since the first midnight.
    private double m_totalSeconds;

    private const float StartFraction = 0.3f;
    private const float BreezeIntensity = 0.25f;

    private void Awake()
    {
        instance = this;
        m_totalSeconds = StartFraction * m_dayLengthSec;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    private void Update()
    {
        if (!m_debugTimeOfDay)
        {
            m_totalSeconds += Time.deltaTime;
        }
    }

    /// <summary>0 at midnight, 0.5 at noon.</summary>
    public float GetDayFraction()
    {
        return m_debugTimeOfDay ? m_debugTime : (float)(m_totalSeconds % m_dayLengthSec / m_dayLengthSec);
    }

    /// <summary>The biome of the local player (Meadows without one).</summary>
    public Heightmap.Biome GetCurrentBiome()
    {
        Player player = Player.m_localPlayer;
        return Heightmap.FindBiome(player ? player.transform.position : Vector3.zero);
    }

    public EnvSetup GetCurrentEnvironment()
    {
        EnvSetup forced = string.IsNullOrEmpty(m_forceEnv) ? null : m_environments.Find(env => env.m_name == m_forceEnv);
        if (forced != null)
        {
            return forced;
        }
        Heightmap.Biome biome = GetCurrentBiome();
        return m_environments.Find(env => (env.m_defaultFor & biome) != 0) ?? (m_environments.Count > 0 ? m_environments[0] : null);
    }

    /// <summary>An empty name gives the weather back to the biome.</summary>
    public void SetForceEnvironment(string env)
    {
        m_forceEnv = env ?? "";
    }

    /// <summary>The wind blows towards <paramref name="angle"/> degrees (0 is +z, 90 is +x) at an intensity of 0 to 1.</summary>
    public void SetDebugWind(float angle, float intensity)
    {
        m_debugWind = true;
        m_debugWindAngle = angle;
        m_debugWindIntensity = Mathf.Clamp01(intensity);
    }

    public void ResetDebugWind()
    {
        m_debugWind = false;
    }

    /// <summary>The direction the wind blows towards.</summary>
    public Vector3 GetWindDir()
    {
        return m_debugWind ? Quaternion.Euler(0f, m_debugWindAngle, 0f) * Vector3.forward : Vector3.forward;
    }

    public float GetWindIntensity()
    {
        return m_debugWind ? m_debugWindIntensity : BreezeIntensity;
    }
}
