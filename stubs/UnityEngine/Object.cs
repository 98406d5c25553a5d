// Stand-in for Unity's Object, ScriptableObject, Resources and the hide flags (plain stand-in: no engine, nothing is drawn).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0,
        DontUnloadUnusedAsset = 32,
    }

    public enum FindObjectsSortMode
    {
        None,
    }

    public enum FindObjectsInactive
    {
        Exclude,
        Include,
    }

    public class Object
    {
        private static int s_nextId;

        // Bookkeeping, never copied by Instantiate.
        private readonly int m_instanceId = --s_nextId;
        internal bool m_destroyed;
        private string m_name = "";

        /// <summary>A component's name is its GameObject's.</summary>
        public string name
        {
            get => this is Component c && c.m_gameObject != null ? c.m_gameObject.name : m_name;
            set
            {
                if (this is Component c && c.m_gameObject != null) c.m_gameObject.name = value;
                else m_name = value ?? "";
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_instanceId;

        public override bool Equals(object other) => ReferenceEquals(this, other) || (other == null && m_destroyed);
        public override int GetHashCode() => m_instanceId;

        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        // Instantiate
        public static T Instantiate<T>(T original) where T : Object => (T)Copy.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Copy.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Copy.Instantiate(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Copy.Instantiate(original, null, true, position, rotation);

        // Destroy
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            // Outside a frame, a zero delay destroys the object here at once. Unity always defers
            // Destroy until after the current Update loop, and only DestroyImmediate acts at once
            // there.
            if (t <= 0f && !Scene.s_inFrame)
            {
                Scene.DestroyNow(obj);
                return;
            }
            // On the double clock: the float Time.time, rounded late the longer the clock runs, would put a delay of 0 a frame late.
            Scene.DestroyLater(obj, Time.s_time + Math.Max(0f, t));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            Scene.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if (go) go.transform.root.gameObject.m_keep = true;
        }

        // Finding
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            Scene.Found<T>(findObjectsInactive == FindObjectsInactive.Include).ToArray();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var made = (ScriptableObject)Activator.CreateInstance(type, true);
            Magic.Call(made, Magic.Awake);
            Magic.Call(made, Magic.OnEnable);
            return made;
        }
    }

    public static class Resources
    {
        /// <summary>Every live object of the type: scene objects, prefab assets, their components, and the shaders.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var found = new List<T>(Scene.Found<T>(true, assets: true));
            if (typeof(T).IsAssignableFrom(typeof(Shader)))
                found.AddRange(Shader.All.OfType<T>());
            return found.ToArray();
        }
    }
}
