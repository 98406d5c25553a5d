// Stand-in for Unity's GameObject and LayerMask (plain stand-in: no engine, nothing is drawn).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        /// <summary>A prefab asset's root (StandIn.NewPrefab): it and everything under it is outside the scene.</summary>
        internal bool m_asset;
        /// <summary>Kept by DontDestroyOnLoad through StandIn.Clear.</summary>
        internal bool m_keep;
        private readonly Transform m_transform;

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            Attach(m_transform);
            Scene.Register(this);
        }

        public Transform transform => m_transform;

        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31 and reports an error for
        /// anything else.
        /// </summary>
        public int layer { get; set; }

        /// <summary>
        /// Any string is accepted here, unlike Unity, which throws when a tag that is not defined
        /// in the project is assigned.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        internal bool CompareTag(string tag) => this.tag == tag;

        public bool activeSelf => m_activeSelf;

        internal bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return true;
            }
        }

        /// <summary>Outside the scene: under a prefab asset's root.</summary>
        internal bool IsAsset => m_transform.root.m_gameObject.m_asset;

        /// <summary>In the scene and active: its components get their calls.</summary>
        internal bool IsLive => !m_destroyed && !IsAsset && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (value == m_activeSelf) return;
            bool was = IsLive;
            m_activeSelf = value;
            bool now = IsLive;
            if (!was && now) Scene.Wake(this);
            else if (was && !now) Scene.Sleep(this);
        }

        internal void Attach(Component component)
        {
            component.m_gameObject = this;
            m_components.Add(component);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        private Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return null;
            var component = (Component)Activator.CreateInstance(componentType, true);
            Attach(component);
            // A particle system always comes with its renderer.
            if (component is ParticleSystem && GetComponent<ParticleSystemRenderer>() == null)
                Attach(new ParticleSystemRenderer());
            if (IsLive) Scene.Wake(this);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
                if (c is T t) return t;
            return default;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (T found in InChildren<T>(this, includeInactive))
                return found;
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive) => InChildren<T>(this, includeInactive).ToArray();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        internal T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_transform; t != null; t = t.m_parent)
            {
                GameObject go = t.m_gameObject;
                if (!includeInactive && !go.activeInHierarchy) continue;
                T found = go.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>Depth first, the object itself first; inactive objects (and what is under them) skipped unless asked for.</summary>
        private static IEnumerable<T> InChildren<T>(GameObject go, bool includeInactive)
        {
            if (!includeInactive && !go.activeInHierarchy) yield break;
            foreach (Component c in go.m_components.ToArray())
                if (c is T t && !c.m_destroyed) yield return t;
            foreach (Transform child in go.m_transform.m_children.ToArray())
                foreach (T t in InChildren<T>(child.m_gameObject, includeInactive))
                    yield return t;
        }
    }

    /// <summary>The layer names are fixed here.</summary>
    public struct LayerMask
    {
        private static readonly string[] s_names = new string[32];

        static LayerMask()
        {
            s_names[0] = "Default";
            s_names[8] = "piece";
            s_names[9] = "character";
            s_names[10] = "piece_nonsolid";
            s_names[11] = "terrain";
            s_names[12] = "item";
            s_names[13] = "character_trigger";
            s_names[14] = "static_solid";
            s_names[15] = "Default_small";
            s_names[16] = "character_net";
            s_names[17] = "character_ghost";
            s_names[18] = "hitbox";
            s_names[19] = "character_noenv";
            s_names[20] = "vehicle";
            s_names[21] = "viewblock";
            s_names[22] = "water";
            s_names[23] = "smoke";
            s_names[24] = "pathblocker";
            s_names[25] = "WaterVolume";
            s_names[26] = "weapon";
            s_names[27] = "blocker";
            s_names[28] = "effect";
            s_names[29] = "skybox";
            s_names[30] = "UI";
        }

        public static int NameToLayer(string layerName) => Array.IndexOf(s_names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
