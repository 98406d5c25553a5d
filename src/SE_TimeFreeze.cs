using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Staffs
{
  /// <summary>
  /// Stops a character where it stands: nothing walks, swings or casts until the time runs out. Its movement is held
  /// still and its animator is slowed to a near stop, so it is seen to be held right where it was.
  /// </summary>
  public class SE_TimeFreeze : StatusEffect
  {
    private const float Stopped = 0.001f; // a zero speed makes an animator refuse to play, so it is nearly one

    private Animator _animator;
    private Rigidbody _body;
    private float _gameSpeed = 1f; // the speed the animation played at before it was stopped
    /// <summary>
    /// This is set once the animator has been slowed, so Release knows there is a speed to give
    /// back.
    /// </summary>
    private bool _holding;

    public bool m_hail; // the hail's freeze has a duration of its own

    public override void Setup(Character character)
    {
      // The duration is read from the config at each setup, so a changed setting takes effect on
      // the next freeze.
      m_ttl = m_hail ? Settings.HailFreezeSeconds.Value : Settings.TimeSeconds.Value;

      // It keeps the look of Frost where there is one, so it reads as the same kind of thing.
      m_startEffects = TimeFreeze.Look();

      base.Setup(character);
      _body = character.GetComponent<Rigidbody>();
      // The effect is registered after base.Setup, so the animation hooks and IsHeld find this
      // effect for the character.
      TimeFreeze.Hold(character, this);
    }

    public override void UpdateStatusEffect(float dt)
    {
      base.UpdateStatusEffect(dt);
      if (!m_character)
      {
        return;
      }

      // Movement input is cleared on every update, not once, because the character's own logic
      // would set it again.
      m_character.SetMoveDir(Vector3.zero);
      if (_body && !_body.isKinematic)
      {
        var velocity = _body.linearVelocity;
        // A flying character stays in the air where it is; any other may still fall but not move otherwise.
        _body.linearVelocity = m_character.IsFlying() ? Vector3.zero : new Vector3(0f, Mathf.Min(velocity.y, 0f), 0f);
        _body.angularVelocity = Vector3.zero;
      }
    }

    // A second anchor, in case anything asks the status effect for its speed rather than the character for theirs.
    public override void ModifySpeed(float baseSpeed, ref float speed, Character character, Vector3 dir)
    {
      speed = 0f;
    }

    public override void Stop()
    {
      // Both Stop and OnDestroy release. A second call does nothing, because _holding is cleared
      // and Forget checks the holder.
      Release();
      base.Stop();
    }

    public override void OnDestroy()
    {
      Release();
      base.OnDestroy();
    }

    internal void BeforeAnimation(Animator animator)
    {
      // The real speed is restored only if the animator is still at the stopped value. A speed set
      // by anything else is left alone.
      if (_holding && Mathf.Approximately(animator.speed, Stopped))
      {
        animator.speed = _gameSpeed; // give the animator its real speed back for the moment it is updated
      }
    }

    internal void AfterAnimation(Animator animator)
    {
      var played = animator.speed;
      if (Mathf.Approximately(played, Stopped))
      {
        return; // already stopped; the stopped speed must not be remembered as the real one
      }
      // Speeds under 0.01 are never remembered, so _gameSpeed keeps the last real speed, or 1 by
      // default.
      if (played >= 0.01f)
      {
        _gameSpeed = played; // remember the last real speed before it is stopped
      }

      _animator = animator;
      // This pairs with BeforeAnimation, so any speed the game sets between two updates is seen
      // here before it is stopped again.
      animator.speed = Stopped;
      _holding = true;
    }

    private void Release()
    {
      TimeFreeze.Forget(m_character, this);
      // As in BeforeAnimation, the speed is given back only if it is still the stopped value.
      if (_animator && _holding && Mathf.Approximately(_animator.speed, Stopped))
      {
        _animator.speed = _gameSpeed;
      }
      _holding = false;
      _animator = null;
    }
  }

  /// <summary>The freeze effects: one for the Staff of Time, and the one a fireball's hail leaves.</summary>
  internal static class TimeFreeze
  {
    // Who is frozen right now, and the status effect that froze them.
    private static readonly Dictionary<Character, SE_TimeFreeze> s_held = new Dictionary<Character, SE_TimeFreeze>();
    /// <summary>
    /// The AIs of held characters are kept so IsHeld can answer from a BaseAI alone.
    /// </summary>
    private static readonly HashSet<BaseAI> s_minds = new HashSet<BaseAI>();

    private static SE_TimeFreeze s_effect;
    private static SE_TimeFreeze s_hail;
    private static EffectList s_look;

    public static void Register()
    {
      s_effect = ScriptableObject.CreateInstance<SE_TimeFreeze>();
      s_effect.name = "PridaNia_TimeFreeze";
      s_effect.m_name = "Frozen in time";
      s_effect.m_tooltip = "Time has stopped for you.";
      s_effect.m_ttl = Settings.TimeSeconds.Value;
      // The effect is registered with Jotunn so its name hash resolves on every client when it is
      // added by hash.
      Jotunn.Managers.ItemManager.Instance.AddStatusEffect(new Jotunn.Entities.CustomStatusEffect(s_effect, false));

      s_hail = ScriptableObject.CreateInstance<SE_TimeFreeze>();
      s_hail.name = "PridaNia_HailFreeze";
      s_hail.m_name = "Frozen solid";
      s_hail.m_tooltip = "You are frozen where you stand.";
      s_hail.m_hail = true;
      s_hail.m_ttl = Settings.HailFreezeSeconds.Value;
      Jotunn.Managers.ItemManager.Instance.AddStatusEffect(new Jotunn.Entities.CustomStatusEffect(s_hail, false));
    }

    public static void Freeze(Character target, bool hail)
    {
      var effect = hail ? s_hail : s_effect;
      if (!effect || !target)
      {
        return;
      }

      // The owner adds the effect directly. Passing true asks for its time to start over if it is
      // already running.
      if (target.IsOwner())
      {
        target.GetSEMan().AddStatusEffect(effect, true);
        return;
      }

      // somebody else's character; it is added by its name
      target.GetSEMan().AddStatusEffect(effect.NameHash(), true);
    }

    /// <summary>The ground the freeze covers: a pale ring and a rising sheet of shimmer.</summary>
    public static void Show(Vector3 centre, float radius)
    {
      var where = Vfx.OnGround(centre);
      GroundRing.Spawn(where, radius, 1.6f, Vfx.Ice, 0.7f, 0.7f);
      GroundRing.Spawn(where, radius, 5f, Vfx.Ice, 0.3f, 0f);
      Vfx.RisingLights(where, Mathf.Min(radius, 6f), 1.5f, Vfx.Ice, 50f);
      Vfx.PlayGameEffect(Settings.TimeEffects.Value, where, Quaternion.identity);
    }

    /// <summary>Before a character's animator is updated: a frozen character's effect gives it its real speed back.</summary>
    public static void BeforeAnimation(Character character, Animator animator)
    {
      if (s_held.Count == 0 || character is null || !animator)
      {
        return;
      }

      if (s_held.TryGetValue(character, out var effect))
      {
        effect.BeforeAnimation(animator);
      }
    }

    public static void AfterAnimation(Character character, Animator animator)
    {
      if (s_held.Count == 0 || character is null || !animator)
      {
        return;
      }

      if (s_held.TryGetValue(character, out var effect))
      {
        effect.AfterAnimation(animator);
      }
    }

    /// <summary>Called by the status effect itself when it is set up on a character.</summary>
    internal static void Hold(Character character, SE_TimeFreeze effect)
    {
      if (character is null)
      {
        return;
      }

      // A later freeze replaces the holder. Forget then ignores the release of the earlier effect.
      s_held[character] = effect;
      var mind = character.GetBaseAI();
      if (mind)
      {
        s_minds.Add(mind);
      }
    }

    /// <summary>Called by the status effect when it stops, before it can let the time flow again.</summary>
    internal static void Forget(Character character, SE_TimeFreeze effect)
    {
      if (character is null)
      {
        return;
      }

      if (!s_held.TryGetValue(character, out var held) || held != effect)
      {
        return; // another effect holds that character now, or it was already forgotten
      }

      s_held.Remove(character);
      // AIs that were destroyed, or whose character is no longer held, are dropped.
      s_minds.RemoveWhere(mind => !mind || !s_held.ContainsKey(mind.GetComponent<Character>()));
    }

    public static bool IsHeld(BaseAI mind)
    {
      return s_minds.Count > 0 && s_minds.Contains(mind);
    }

    public static bool Holds(Character character)
    {
      return s_held.Count > 0 && !(character is null) && s_held.ContainsKey(character);
    }

    /// <summary>The look of Frost, found once and remembered; where there is none, it is nothing at all to add.</summary>
    internal static EffectList Look()
    {
      if (s_look != null)
      {
        return s_look;
      }

      var frost = ObjectDB.instance ? ObjectDB.instance.GetStatusEffect(SEMan.s_statusEffectFrost) : null;
      // The result is cached even when it is an empty list.
      s_look = frost && frost.m_startEffects != null ? frost.m_startEffects : new EffectList();
      return s_look;
    }

  }
}
