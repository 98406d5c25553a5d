using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace Staffs
{
  /// <summary>
  /// The Summon Staff's little army. Every creature it raises is kept in a list here, and a summoned creature's
  /// size, owner and which staff raised it are written to its own ZDO so that everybody sees the same creature.
  /// </summary>
  internal static class Summons
  {
    // The keys under which a summoned creature remembers its size, who called it and from what staff. Kept in the
    // ZDO, so every client sees the same creature the same size.
    private static readonly int s_sizeKey = "PridaNia_size".GetStableHashCode();
    private static readonly int s_ownerKey = "PridaNia_owner".GetStableHashCode();
    private static readonly int s_staffKey = "PridaNia_staff".GetStableHashCode();

    private static readonly HashSet<Character> s_summons = new HashSet<Character>();
    private static readonly HashSet<ItemDrop.ItemData> s_sized = new HashSet<ItemDrop.ItemData>();

    // Copies an item's shared data, so a summoned creature's stretched attack is its own.
    private static readonly MethodInfo s_copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.NonPublic | BindingFlags.Instance);

    private static float s_nextTick;

    /// <summary>Called on ZNetScene.Awake to forget the previous world's army.</summary>
    public static void Reset()
    {
      s_summons.Clear();
      s_sized.Clear();
    }

    public static bool IsSummon(Character character) => s_summons.Contains(character);

    // ------------------------------------ summoning ------------------------------------

    /// <summary>Called on the caster when the Summon Staff's attack has its effect.</summary>
    public static bool Cast(Player player, StaffDef def, string creature, int stars, float size)
    {
      // The creature's centre is placed further ahead for larger sizes, so it does not appear on
      // top of the caster. For size 2 it is 2.5 + 2.4 = 4.9 m in front.
      var centre = player.transform.position + player.transform.forward * (2.5f + 1.2f * size);
      return Spawn(player, def, creature, stars, size, centre, 1, true);
    }

    /// <summary>Puts the army together: a new army puts the old one in the earth, the rest are raised around a ring.</summary>
    public static bool Spawn(Player player, StaffDef def, string creature, int stars, float size, Vector3 centre, int count, bool tame)
    {
      var prefab = ZNetScene.instance ? ZNetScene.instance.GetPrefab(creature.Trim()) : null;
      if (!prefab || !prefab.GetComponent<Character>())
      {
        player.Message(MessageHud.MessageType.Center, def.Name + ": the game has no creature named '" + creature + "'.");
        StaffsPlugin.Log.LogWarning(def.Name + ": no creature prefab named '" + creature + "'. Set another in the config file.");
        return false;
      }

      // A new army puts the old one back into the earth (but not another caster's army).
      var owner = player.GetPlayerID();
      // This is a copy, because the loop removes entries from s_summons while it walks them.
      var held = s_summons.ToList();
      foreach (var condemned in held)
      {
        var condemnedView = condemned ? condemned.GetComponent<ZNetView>() : null;
        if (!condemnedView || !condemnedView.IsValid())
        {
          continue;
        }
        var condemnedZDO = condemnedView.GetZDO();
        // Only this caster's creatures from this same staff id are removed. Other casters' armies
        // stay, and so do armies from this caster's other summon staffs.
        if (condemnedZDO.GetLong(s_ownerKey, 0) != owner || condemnedZDO.GetString(s_staffKey, "") != def.Id)
        {
          continue;
        }

        var releasedFrom = condemned.transform.position;
        var releasedSize = condemnedZDO.GetFloat(s_sizeKey, 1f);
        // Ownership is claimed before the destroy, so the networked object is removed by this
        // client for everyone.
        condemnedView.ClaimOwnership();
        ZNetScene.instance.Destroy(condemned.gameObject);
        s_summons.Remove(condemned);
        // The Summon visual is also played where each removed creature stood, at its recorded
        // size.
        Net.Send(Net.Kind.Summon, package =>
        {
          package.Write(releasedFrom);
          package.Write(releasedSize);
        });
      }

      var facing = player.transform.forward;
      // A single creature stands on the centre itself. Otherwise the ring grows with the count:
      // for 4 creatures it is 1.5 + 1.2 = 2.7 m.
      var arc = count <= 1 ? 0f : 1.5f + 0.3f * count;
      var made = 0;
      var health = 0f;
      for (var i = 0; i < count; i++)
      {
        // The bearings are spread evenly around the ring, so 4 creatures sit at 0°, 90°, 180° and
        // 270°.
        var bearing = 2 * Mathf.PI * i / Mathf.Max(1, count);
        var spot = Vfx.OnGround(centre + new Vector3(Mathf.Cos(bearing), 0f, Mathf.Sin(bearing)) * arc);

        var creatureObject = Object.Instantiate(prefab, spot, Quaternion.LookRotation(facing));
        var asCharacter = creatureObject.GetComponent<Character>();
        var view = creatureObject.GetComponent<ZNetView>();
        // An object that came up without a character or a valid ZDO is thrown away and does not
        // count as made.
        if (!asCharacter || !view || !view.IsValid())
        {
          Object.Destroy(creatureObject);
          continue;
        }

        // Size, owner and staff go into the ZDO, so ApplySize on other clients and the release
        // checks read the same values.
        var zdo = view.GetZDO();
        zdo.Set(s_sizeKey, size);
        zdo.Set(s_ownerKey, owner);
        zdo.Set(s_staffKey, def.Id);
        creatureObject.transform.localScale = Vector3.one * size;

        s_summons.Add(asCharacter);
        // Zero stars give level 1 and two stars give level 3. A negative star count still gives
        // level 1.
        asCharacter.SetLevel(Mathf.Max(1, stars + 1)); // each star is one more level on top of one
        if (tame)
        {
          asCharacter.SetTamed(true); // tame, so it wants nothing of anybody else
        }
        asCharacter.SetHealth(asCharacter.GetMaxHealth());
        // This is the last creature's maximum health. It is used only in the log line.
        health = asCharacter.GetMaxHealth();

        var ai = creatureObject.GetComponent<MonsterAI>();
        if (ai)
        {
          view.InvokeRPC("RPC_Wakeup"); // or it sleeps where it stands
          if (tame)
          {
            ai.SetFollowTarget(player.gameObject); // and it answers only to its caster
          }
        }

        made++;
      }

      // By this point the old army is already gone, so a failed summon still leaves the caster
      // with none.
      if (made == 0)
      {
        StaffsPlugin.Log.LogWarning(def.Name + ": '" + creature + "' could not be put in the world.");
        return false;
      }

      var middle = Vfx.OnGround(centre);
      // A single creature's reach is its size. For a ring it is the ring radius over 1.2: 4
      // creatures give 2.7 / 1.2 = 2.25.
      var reach = Mathf.Max(size, arc / 1.2f);
      // The receiving side reads the second float as the size for the arrival ring.
      Net.Send(Net.Kind.Summon, package =>
      {
        package.Write(middle);
        package.Write(reach);
      });

      StaffsPlugin.Log.LogInfo(def.Name + ": summoned " + made + " " + creature + " at " + middle.x.ToString("0") + ", " +
        middle.y.ToString("0") + ", " + middle.z.ToString("0") + ": " + stars + " star(s) (level " + Mathf.Max(1, stars + 1) + "), " +
        size.ToString("0.##") + " times its size, health " + health.ToString("0") + " each, " + (tame ? "tame and following the caster" : "wild") + ".");
      return true;
    }

    /// <summary>The creatures the staff could call away from this player: own army, or the named ones nearby.</summary>
    private static List<Character> Releasable(Player player)
    {
      var at = player.transform.position;
      var radius = Settings.ReleaseRadius.Value;
      var own = Settings.ReleaseOnlyOwn.Value;
      var owner = player.GetPlayerID();
      // With only-own set, no names are used. Otherwise the setting is a comma list, and blank
      // entries are dropped.
      var named = own ? new string[0]
        : Settings.ReleaseAlso.Value.Split(',').Select(name => name.Trim()).Where(name => name.Length > 0).ToArray();

      var claimed = new List<Character>();
      foreach (var character in Character.GetAllCharacters())
      {
        if (!character || character.IsPlayer() || character.IsDead() || Utils.DistanceXZ(character.transform.position, at) > radius)
        {
          continue;
        }

        var view = character.GetComponent<ZNetView>();
        if (!view || !view.IsValid())
        {
          continue;
        }

        var zdo = view.GetZDO();
        // A size above zero marks a summoned creature of any caster. Creatures without the key
        // read 0.
        if (zdo.GetFloat(s_sizeKey, 0f) > 0f)
        {
          // When only-own is off, every summoned creature in range is taken, whoever its owner is.
          if (own && zdo.GetLong(s_ownerKey, 0) != owner)
          {
            continue; // somebody else's army
          }
        }
        else if (!named.Contains(character.name.Replace("(Clone)", ""), System.StringComparer.OrdinalIgnoreCase))
        {
          continue;
        }

        claimed.Add(character);
      }

      return claimed;
    }

    /// <summary>True when the staff could call something away from this player.</summary>
    public static bool AnyToRelease(Player player) => Releasable(player).Count > 0;

    /// <summary>Called on the caster when the Staff of Release is used: the creatures nearby are sent away.</summary>
    public static bool Release(Player player)
    {
      var at = player.transform.position;
      var radius = Settings.ReleaseRadius.Value;
      var gone = new List<(Vector3 Where, float Size)>();
      var names = new List<string>();
      foreach (var character in Releasable(player))
      {
        var view = character.GetComponent<ZNetView>();
        // The size is at least 1 for the visuals. Named creatures that were never summoned read
        // the default of 1.
        gone.Add((character.GetCenterPoint(), Mathf.Max(1f, view.GetZDO().GetFloat(s_sizeKey, 1f))));
        names.Add(character.name.Replace("(Clone)", ""));
        view.ClaimOwnership();
        ZNetScene.instance.Destroy(character.gameObject);
        s_summons.Remove(character);
      }

      if (gone.Count == 0)
      {
        player.Message(MessageHud.MessageType.Center, "No summoned creature within " + radius.ToString("0") + " m");
        return false;
      }

      // The layout is centre, radius, count, then one position and size per creature. ShowRelease
      // reads it in exactly this order.
      Net.Send(Net.Kind.Release, package =>
      {
        package.Write(at);
        package.Write(radius);
        package.Write(gone.Count);
        foreach (var released in gone)
        {
          package.Write(released.Where);
          package.Write(released.Size);
        }
      });

      StaffsPlugin.Log.LogInfo("Staff of Release: " + gone.Count + " summoned creature(s) within " + radius.ToString("0.#") +
        " m sent away (" + string.Join(", ", names.GroupBy(name => name).Select(group =>
          group.Count() > 1 ? group.Count() + " " + group.Key : group.Key)) + ").");
      return true;
    }

    /// <summary>A ring on the ground and a burst of light at every creature the staff takes away, at every client.</summary>
    public static void ShowRelease(ZPackage package)
    {
      var at = package.ReadVector3();
      var radius = package.ReadSingle();
      // The count is capped at 200 and floored at 0, which limits the work one message can cause.
      var count = Mathf.Clamp(package.ReadInt(), 0, 200);

      var glow = new Color(0.4f, 0.7f, 1f);
      var ground = Vfx.OnGround(at);
      GroundRing.Spawn(ground, radius, 0.9f, glow, 0.6f, 0.5f);
      Vfx.PlayGameEffect(Settings.ReleaseEffects.Value, ground, Quaternion.identity);

      for (var done = 0; done < count; done++)
      {
        var spot = package.ReadVector3();
        var size = package.ReadSingle();
        Vfx.Burst(spot, glow, 40, 2.5f + size, 0.3f + 0.1f * size);
        Vfx.RisingLights(Vfx.OnGround(spot), Mathf.Max(0.8f, size * 0.8f), 1.2f, glow, 50f);
        // Only the first 12 creatures get the game effect. Everyone beyond that still gets the
        // burst and the lights.
        if (done < 12)
        {
          Vfx.PlayGameEffect(Settings.ReleaseGoneEffects.Value, spot, Quaternion.identity);
        }
      }
    }

    // ------------------------------------ size upkeep ------------------------------------

    /// <summary>Called when a character object appears here; a summoned creature remembers its size in its own ZDO.</summary>
    public static void ApplySize(Character character)
    {
      var view = character.GetComponent<ZNetView>();
      if (!view || !view.IsValid())
      {
        return;
      }
      var size = view.GetZDO().GetFloat(s_sizeKey, 0f);
      // A character without the size key is not a summon and is left untouched.
      if (size <= 0f)
      {
        return;
      }
      character.transform.localScale = Vector3.one * size;
      // Every client registers the summons it loads, so Tick can find the ones this client comes
      // to own.
      s_summons.Add(character);
    }

    /// <summary>
    /// Once a second: a summoned creature's attack is stretched to its size (so it still meets its target), and a
    /// creature that has lost its caller is put back on the caller.
    /// </summary>
    public static void Tick()
    {
      // The pass runs at most once a second, and not at all while no summons are known.
      if (s_summons.Count == 0 || Time.time < s_nextTick)
      {
        return;
      }

      s_nextTick = Time.time + 1f;
      // Destroyed creatures compare as null in Unity. They are dropped first, because RemoveWhere
      // cannot run inside the foreach.
      s_summons.RemoveWhere(summon => !summon);
      foreach (var summon in s_summons)
      {
        var view = summon.GetComponent<ZNetView>();
        // Only the owning client changes a creature, so one client does the work, not all of them.
        if (!view || !view.IsValid() || !view.IsOwner())
        {
          continue;
        }

        var zdo = view.GetZDO();
        var size = zdo.GetFloat(s_sizeKey, 1f);

        // A creature fights with whatever it is carrying, and that is never resized by its size; stretch its attacks
        // to fit the size it is drawn at, once, so the enlarged creature also hits what it chases.
        if (summon is Humanoid humanoid && size > 1.05f)
        {
          foreach (var weapon in humanoid.GetInventory().GetAllItems())
          {
            Resize(weapon, size);
          }
        }

        var ai = summon.GetComponent<MonsterAI>();
        // The caster is looked up again only for a tame creature with a MonsterAI that has lost
        // its follow target.
        if (!ai || ai.GetFollowTarget() || !summon.IsTamed())
        {
          continue;
        }

        var owner = zdo.GetLong(s_ownerKey, 0);
        // This finds the caster only when that player is loaded on this client. Otherwise it is
        // tried again on the next pass.
        var caster = Player.GetAllPlayers().FirstOrDefault(player => player && player.GetPlayerID() == owner);
        if (caster)
        {
          ai.SetFollowTarget(caster.gameObject);
        }
      }
    }

    /// <summary>The creature's own attack, made to reach and carry further by the size it was drawn at.</summary>
    private static void Resize(ItemDrop.ItemData item, float size)
    {
      // The item is marked before the copy. An item whose stretch threw an exception is therefore
      // never tried again.
      if (item?.m_shared == null || s_copy == null || !s_sized.Add(item))
      {
        return; // already done for this item
      }

      try
      {
        // MemberwiseClone is shallow, so the copy still points at the original Attack objects.
        // Stretch replaces those with clones.
        var shared = (ItemDrop.ItemData.SharedData)s_copy.Invoke(item.m_shared, null);
        shared.m_aiAttackRange *= size;
        if (shared.m_aiAttackRangeMin > 0f)
        {
          shared.m_aiAttackRangeMin *= size;
        }
        shared.m_attack = Stretch(shared.m_attack, size);
        shared.m_secondaryAttack = Stretch(shared.m_secondaryAttack, size);

        // An instance of its own, so its shared data does not change for every other creature of that kind.
        item.m_shared = shared;
      }
      catch (System.Exception exception)
      {
        StaffsPlugin.Log.LogWarning("A summoned creature's attack '" + item.m_shared.m_name + "' could not be made to fit its size: " + exception.Message);
      }
    }

    private static Attack Stretch(Attack attack, float size)
    {
      if (attack == null)
      {
        return attack;
      }

      // This is a clone, so the Attack shared with other creatures of the kind keeps its range.
      var copy = attack.Clone();
      copy.m_attackRange *= size;
      copy.m_attackHeight *= size;
      copy.m_attackOffset *= size;
      copy.m_attackRayWidth *= size;
      return copy;
    }

    // ------------------------------------ visuals ------------------------------------

    /// <summary>A ring and rising lights on the spot where a summoned creature appears, at every client.</summary>
    public static void ShowArrival(Vector3 at, float size)
    {
      var spot = Vfx.OnGround(at);
      // The ring is at least 1.5 m across; size 2 gives 2.4 m.
      var radius = Mathf.Max(1.5f, size * 1.2f);
      GroundRing.Spawn(spot, radius, 1.2f, new Color(1f, 0.55f, 0.25f), 0.35f, 0.5f);
      Vfx.RisingLights(spot, radius, 1.2f, new Color(1f, 0.6f, 0.3f), 60f);
      Vfx.PlayGameEffect(Settings.SummonEffects.Value, spot, Quaternion.identity);
    }
  }
}
