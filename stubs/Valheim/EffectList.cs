// Stand-in for Valheim's EffectList: the prefabs an effect is made of (plain stand-in; see README).
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class EffectList
{
    [Serializable]
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    /// <summary>A copy of each enabled prefab at the spot, under <paramref name="baseParent"/> when given, scaled.</summary>
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f)
    {
        List<GameObject> made = new List<GameObject>();
        foreach (EffectData effect in m_effectPrefabs)
        {
            if (effect == null || !effect.m_enabled || !effect.m_prefab)
            {
                continue;
            }
            GameObject copy = UnityEngine.Object.Instantiate(effect.m_prefab, basePos, baseRot);
            if (baseParent)
            {
                copy.transform.SetParent(baseParent, true);
            }
            copy.transform.localScale *= scale;
            made.Add(copy);
        }
        return made.ToArray();
    }
}
