using System.Linq;
using UnityEngine;

namespace Staffs
{
  /// <summary>
  /// Sets the weather around a cast: a thunder storm from the Staff of Storms, clear weather from the Staff of Clarity,
  /// kept there while it lasts, with wind and occasional bolts for a storm. One state shared by both staffs: a cast by
  /// either one sets it; overlapping casts simply take the most recent one.
  /// </summary>
  internal static class Storm
  {
    private static bool s_active;
    private static bool s_wind;
    private static bool s_clear;
    private static Vector3 s_centre;
    private static float s_until;
    private static float s_nextCheck;
    private static float s_nextBolt;
    /// <summary>
    /// An empty string means no environment is forced by this class.
    /// </summary>
    private static string s_forced = "";

    /// <summary>Called from ZNetScene.Awake: a forced weather does not outlive the world it was set in.</summary>
    public static void Reset()
    {
      // Only the active, wind and forced state are cleared. Tick does nothing until Begin runs
      // again.
      s_active = false;
      s_wind = false;
      s_forced = "";
    }

    private static string Staff => s_clear ? "Staff of Clarity" : "Staff of Storms";
    private static float Reach => s_clear ? Settings.ClarityRadius.Value : Settings.StormRadius.Value;

    /// <summary>Called on the caster when the Staff of Clarity's attack has its effect: clear weather, for a while.</summary>
    public static bool CastClear(Player player)
    {
      if (player.InInterior())
      {
        player.Message(MessageHud.MessageType.Center, "There is no sky to clear from here");
        return false;
      }
      var centre = player.transform.position;
      var seconds = Settings.ClaritySeconds.Value;
      // The caster only sends the message. The weather itself starts in Begin wherever the message
      // is handled.
      Net.Send(Net.Kind.Clarity, package =>
      {
        package.Write(centre);
        package.Write(seconds);
      });
      return true;
    }

    /// <summary>Called on the caster when the Staff of Storms' attack has its effect.</summary>
    public static bool Cast(Player player)
    {
      if (player.InInterior())
      {
        player.Message(MessageHud.MessageType.Center, "There is no sky to call a storm from here");
        return false;
      }
      var centre = player.transform.position;
      var seconds = Settings.StormSeconds.Value;
      Net.Send(Net.Kind.Storm, package =>
      {
        package.Write(centre);
        package.Write(seconds);
      });
      return true;
    }

    /// <summary>The storm itself, everywhere it is cast.</summary>
    public static void Begin(Vector3 centre, float seconds, bool clear)
    {
      // A new cast first gives back the wind of the one before. The forced environment is replaced
      // on the next check.
      if (s_wind && EnvMan.instance)
      {
        EnvMan.instance.ResetDebugWind();
      }
      s_wind = false;
      s_clear = clear;
      s_centre = centre;
      s_until = Time.time + seconds;
      s_active = true;
      // Zero makes the first Tick force the weather at once.
      s_nextCheck = 0f;
      // The first bolt comes after half the interval, which is at least 0.5 s. A setting of 10
      // gives 5 s.
      s_nextBolt = Time.time + Mathf.Max(0.5f, Settings.StormLightningEvery.Value) * 0.5f;

      var player = Player.m_localPlayer;
      if (clear)
      {
        var ground = Vfx.OnGround(centre);
        GroundRing.Spawn(ground, 20f, 2f, new Color(1f, 0.92f, 0.6f), 0.6f, 1.2f);
        Vfx.RisingLights(ground, 5f, 2f, new Color(1f, 0.92f, 0.6f), 50f);
        Vfx.PlayGameEffect(Settings.ClarityEffects.Value, ground, Quaternion.identity);
      }
      else if (player && Utils.DistanceXZ(player.transform.position, centre) < Settings.StormRadius.Value)
      {
        Vfx.PlayGameEffect(Settings.StormEffects.Value, player.transform.position + Vector3.up * 20f, Quaternion.identity);
      }
      StaffsPlugin.Log.LogInfo(Staff + ": " + (clear ? "clear weather" : "a storm") + " was called at " + centre.x.ToString("0") + ", " +
        centre.z.ToString("0") + " for " + seconds.ToString("0") + " s.");
    }

    /// <summary>
    /// Run while a weather is standing: it holds the weather and wind while the local player is within reach, gives
    /// them back when the player leaves or the time is up, and lets bolts fall around the player during a storm.
    /// </summary>
    public static void Tick()
    {
      if (!s_active)
      {
        return;
      }

      var weather = EnvMan.instance;
      var player = Player.m_localPlayer;
      var spent = Time.time >= s_until;

      // The weather is held only while the local player is outdoors and within reach horizontally.
      var within = !spent && weather && player && !player.InInterior() &&
        Utils.DistanceXZ(player.transform.position, s_centre) < Reach;
      if (!within)
      {
        // Leaving the area gives the weather back but keeps the cast active, so returning before
        // the time is up forces it again.
        Release();
        if (spent)
        {
          s_active = false;
          StaffsPlugin.Log.LogInfo(Staff + ": its weather is over.");
        }
        return;
      }

      if (Time.time >= s_nextCheck)
      {
        s_nextCheck = Time.time + 1f;
        var chosenWeather = Pick(weather);
        // An empty pick leaves whatever is currently forced.
        if (chosenWeather != s_forced && chosenWeather.Length > 0)
        {
          weather.SetForceEnvironment(chosenWeather);
          s_forced = chosenWeather;
          StaffsPlugin.Log.LogInfo(Staff + ": weather set to '" + chosenWeather + "' in the " + weather.GetCurrentBiome() + ".");
        }
        if (!s_clear && Settings.StormWind.Value && !s_wind)
        {
          weather.SetDebugWind(Random.Range(0f, 360f), 1f);
          s_wind = true;
        }
      }

      // Bolts fall only while the forced weather is one of the thunder names.
      if (!s_clear && Settings.StormLightning.Value && Time.time >= s_nextBolt && Thunders(s_forced))
      {
        // Each later gap is a random 0.5 to 1.5 times the interval: a setting of 10 gives 5 to 15
        // s.
        s_nextBolt = Time.time + Mathf.Max(0.5f, Settings.StormLightningEvery.Value) * Random.Range(0.5f, 1.5f);
        // A bolt lands 14 to 70 m from the player in a random horizontal direction.
        var ray = Random.insideUnitCircle.normalized * Random.Range(14f, 70f);
        var ground = Vfx.OnGround(player.transform.position + new Vector3(ray.x, 0f, ray.y));
        var lean = Random.insideUnitCircle * 12f;
        // A bolt starts 90 m up and up to 12 m to the side of where it lands.
        var from = ground + new Vector3(lean.x, 90f, lean.y);
        Bolt.Spawn(from, ground, 1.6f, 0.45f, Vfx.Storm, 4f, 9f, 120f);
        Bolt.Spawn(from, ground, 0.5f, 0.35f, Color.white, 2.5f, 0f, 10f);
        Vfx.PlayGameEffect(Settings.StormEffects.Value, ground, Quaternion.identity);
      }
    }

    // Gives the weather and the wind back to the game.
    private static void Release()
    {
      var weather = EnvMan.instance;
      if (s_forced.Length > 0)
      {
        if (weather)
        {
          weather.SetForceEnvironment("");
        }
        s_forced = "";
      }
      if (s_wind)
      {
        if (weather)
        {
          weather.ResetDebugWind();
        }
        s_wind = false;
      }
    }

    // The first configured weather the game knows: clear weather, or a storm that suits the biome with thunder as a fallback.
    private static string Pick(EnvMan weather)
    {
      var biome = weather.GetCurrentBiome();
      string wanted;
      if (s_clear)
      {
        wanted = Settings.ClarityWeather.Value;
      }
      else if (biome == Heightmap.Biome.AshLands)
      {
        wanted = Settings.StormAsh.Value;
      }
      else if (biome == Heightmap.Biome.Mountain || biome == Heightmap.Biome.DeepNorth)
      {
        wanted = Settings.StormCold.Value;
      }
      else
      {
        wanted = Settings.StormThunder.Value;
      }

      // Storms try their biome list, then the thunder list. Clear weather tries only its own list.
      // The first name EnvMan knows wins.
      foreach (var part in (s_clear ? wanted : wanted + "," + Settings.StormThunder.Value).Split(','))
      {
        var name = part.Trim();
        if (name.Length > 0 && weather.m_environments.Any(environment => environment.m_name == name))
        {
          return name;
        }
      }
      return "";
    }

    private static bool Thunders(string weather)
    {
      // The weather must match a trimmed thunder name exactly, and the match is case-sensitive.
      return weather.Length > 0 && Settings.StormThunder.Value.Split(',').Any(name => name.Trim() == weather);
    }
  }
}
