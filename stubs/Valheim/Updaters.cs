// Stand-in for the game Valheim's central update loops: MonoUpdaters, MonoUpdatersExtra and IMonoUpdater
// (plain stand-in: one object ticks every live updater each frame; see README).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>Something ticked by MonoUpdaters instead of by its own FixedUpdate and Update.</summary>
public interface IMonoUpdater
{
    void CustomFixedUpdate(float deltaTime)
    {
    }

    void CustomUpdate(float deltaTime, float time)
    {
    }
}

/// <summary>
/// Ticks the live updaters each frame: the minds (s_updateAI) and s_customFixedUpdate on the physics step,
/// s_customUpdate on the frame. An updater adds itself when enabled and takes itself out when disabled.
/// </summary>
public class MonoUpdaters : MonoBehaviour
{
    public static readonly List<IUpdateAI> s_updateAI = new List<IUpdateAI>();
    public static readonly List<IMonoUpdater> s_customFixedUpdate = new List<IMonoUpdater>();
    public static readonly List<IMonoUpdater> s_customUpdate = new List<IMonoUpdater>();

    private readonly List<IUpdateAI> m_updateAIContainer = new List<IUpdateAI>();
    private readonly List<IMonoUpdater> m_container = new List<IMonoUpdater>();

    private void FixedUpdate()
    {
        float deltaTime = Time.fixedDeltaTime;
        MonoUpdatersExtra.UpdateAI(m_updateAIContainer, s_updateAI, deltaTime);
        MonoUpdatersExtra.CustomFixedUpdate(m_container, s_customFixedUpdate, deltaTime);
    }

    private void Update()
    {
        MonoUpdatersExtra.CustomUpdate(m_container, s_customUpdate, Time.deltaTime, Time.time);
    }
}

/// <summary>The loops themselves: each works on a copy (container) of the live list (source), so an updater may come or go meanwhile.</summary>
public static class MonoUpdatersExtra
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void UpdateAI(List<IUpdateAI> container, List<IUpdateAI> source, float deltaTime)
    {
        container.AddRange(source);
        foreach (IUpdateAI updater in container)
        {
            updater.UpdateAI(deltaTime);
        }
        container.Clear();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void CustomFixedUpdate(List<IMonoUpdater> container, List<IMonoUpdater> source, float deltaTime)
    {
        container.AddRange(source);
        foreach (IMonoUpdater updater in container)
        {
            updater.CustomFixedUpdate(deltaTime);
        }
        container.Clear();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void CustomUpdate(List<IMonoUpdater> container, List<IMonoUpdater> source, float deltaTime, float time)
    {
        container.AddRange(source);
        foreach (IMonoUpdater updater in container)
        {
            updater.CustomUpdate(deltaTime, time);
        }
        container.Clear();
    }
}
