// Stand-in for Valheim's WaterVolume: a body of water whose surface ripples by a global water clock
// (plain stand-in; see README). The world's one lake is made in WorldContent.cs.
using System.Runtime.CompilerServices;
using UnityEngine;

public class WaterVolume : MonoBehaviour
{
    // The global water clock: the game's time, read by every surface's "_WaterTime".
    private static float s_waterTime;

    private static readonly int s_waterTimeId = Shader.PropertyToID("_WaterTime");

    public MeshRenderer m_waterSurface;

    private void Update()
    {
        s_waterTime = Time.time;
        UpdateMaterials();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateMaterials()
    {
        if (m_waterSurface)
        {
            m_waterSurface.material.SetFloat(s_waterTimeId, s_waterTime);
        }
    }
}
