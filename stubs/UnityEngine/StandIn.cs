// Stand-in for Unity's player loop and scene: the host steps the game through StandIn (plain stand-in: no engine, nothing is drawn).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace UnityEngine
{
    /// <summary>The stand-in's own API, which the host calls: prefab assets, stepping the game, clearing the world.</summary>
    public static class StandIn
    {
        public const float FrameSeconds = 0.02f;

        /// <summary>A GameObject asset outside the scene: nothing under it gets Awake, Start or updates.</summary>
        public static GameObject NewPrefab(string name)
        {
            return new GameObject(name) { m_asset = true };
        }

        /// <summary>Runs the game for that long, frame by frame.</summary>
        public static void Step(float seconds)
        {
            int frames = (int)Math.Round(seconds / FrameSeconds);
            if (frames == 0 && seconds > 0f) frames = 1;
            for (int i = 0; i < frames; i++) Scene.Frame();
        }

        /// <summary>Destroys every scene object at once, except those kept by DontDestroyOnLoad.</summary>
        public static void Clear()
        {
            foreach (GameObject root in SceneObjects.ToList())
                if (!root.m_keep) Scene.DestroyNow(root);
        }

        /// <summary>The live root objects of the scene.</summary>
        public static IEnumerable<GameObject> SceneObjects =>
            Scene.s_objects.Where(go => !go.m_destroyed && go.transform.m_parent == null && !go.m_asset).ToList();
    }

    /// <summary>The scene's bookkeeping: every live GameObject (assets too), waking, frames and destruction.</summary>
    internal static class Scene
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        private static readonly List<(Object Target, double Due)> s_doomed = new List<(Object, double)>();
        internal static bool s_inFrame;

        internal static void Register(GameObject go) => s_objects.Add(go);

        internal static IEnumerable<T> Found<T>(bool includeInactive, bool assets = false)
        {
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go.m_destroyed) continue;
                if (!assets && go.IsAsset) continue;
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) yield return g;
                foreach (Component c in go.m_components.ToArray())
                    if (c is T t && !c.m_destroyed) yield return t;
            }
        }

        /// <summary>Awake (once) and OnEnable for every component of a live object and its live children, in hierarchy order.</summary>
        internal static void Wake(GameObject go)
        {
            if (!go.IsLive) return;
            foreach (Component c in go.m_components.ToArray())
            {
                if (c.m_destroyed || !go.IsLive) return;
                if (!c.m_awoken)
                {
                    c.m_awoken = true;
                    Magic.Call(c, Magic.Awake);
                }
                if (!c.m_destroyed && go.IsLive && c.IsEnabled && !c.m_onEnabled)
                {
                    c.m_onEnabled = true;
                    Magic.Call(c, Magic.OnEnable);
                }
            }
            foreach (Transform child in go.transform.m_children.ToArray())
                if (child.m_gameObject.m_activeSelf) Wake(child.m_gameObject);
        }

        /// <summary>OnDisable for every enabled component of an object that stopped being live, and under it.</summary>
        internal static void Sleep(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (c.m_onEnabled && !c.m_destroyed)
                {
                    c.m_onEnabled = false;
                    Magic.Call(c, Magic.OnDisable);
                }
            }
            foreach (Transform child in go.transform.m_children.ToArray())
                Sleep(child.m_gameObject);
        }

        /// <summary>One frame: the clock, Start, FixedUpdate, physics, Update, LateUpdate, then due destruction.</summary>
        internal static void Frame()
        {
            // Unity runs FixedUpdate on its own fixed timestep, none or several times in a
            // rendered frame, and Update once a frame with a varying deltaTime. In this stub every
            // frame moves the clock by exactly FrameSeconds and runs Start, FixedUpdate, physics,
            // Update and LateUpdate once each.
            Time.Advance(StandIn.FrameSeconds);
            s_inFrame = true;
            try
            {
                foreach (Component c in Live())
                {
                    if (c.m_started || !Running(c)) continue;
                    c.m_started = true;
                    Magic.Call(c, Magic.Start);
                }
                Run(Magic.FixedUpdate);
                Physics.Simulate(Time.fixedDeltaTime);
                Run(Magic.Update);
                Run(Magic.LateUpdate);
            }
            finally
            {
                s_inFrame = false;
            }
            DestroyDue();
        }

        private static void Run(int method)
        {
            foreach (Component c in Live())
                if (c.m_started && Running(c)) Magic.Call(c, method);
        }

        private static bool Running(Component c) => !c.m_destroyed && c.m_awoken && c.IsEnabled && c.m_gameObject.IsLive;

        private static List<Component> Live()
        {
            var live = new List<Component>();
            foreach (GameObject go in s_objects.ToArray())
            {
                if (!go.IsLive) continue;
                foreach (Component c in go.m_components)
                    if (Magic.HasAny(c.GetType()) && Running(c)) live.Add(c);
            }
            return live;
        }

        internal static void DestroyLater(Object target, double due) => s_doomed.Add((target, due));

        private static void DestroyDue()
        {
            double now = Time.s_time + 1e-6;
            List<(Object Target, double Due)> due = s_doomed.Where(d => d.Due <= now).ToList();
            if (due.Count == 0) return;
            s_doomed.RemoveAll(d => d.Due <= now);
            foreach ((Object target, double _) in due)
                if (target) DestroyNow(target);
        }

        internal static void DestroyNow(Object target)
        {
            if (target.m_destroyed) return;
            switch (target)
            {
                case GameObject go:
                    go.transform.m_parent?.m_children.Remove(go.transform);
                    go.transform.m_parent = null;
                    DestroyTree(go);
                    break;
                // When Destroy is given a Transform, Unity logs an error and leaves the transform
                // in place. This stub ignores it silently.
                case Transform _:
                    // A transform goes only with its object.
                    break;
                case Component c:
                    if (c.m_onEnabled)
                    {
                        c.m_onEnabled = false;
                        Magic.Call(c, Magic.OnDisable);
                    }
                    if (c.m_awoken) Magic.Call(c, Magic.OnDestroy);
                    c.m_destroyed = true;
                    c.m_gameObject?.m_components.Remove(c);
                    break;
                case ScriptableObject so:
                    Magic.Call(so, Magic.OnDisable);
                    Magic.Call(so, Magic.OnDestroy);
                    so.m_destroyed = true;
                    break;
                default:
                    target.m_destroyed = true;
                    break;
            }
        }

        private static void DestroyTree(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (c.m_onEnabled && !c.m_destroyed)
                {
                    c.m_onEnabled = false;
                    Magic.Call(c, Magic.OnDisable);
                }
            }
            foreach (Component c in go.m_components.ToArray())
            {
                if (c.m_awoken && !c.m_destroyed) Magic.Call(c, Magic.OnDestroy);
                c.m_destroyed = true;
            }
            go.m_destroyed = true;
            s_objects.Remove(go);
            foreach (Transform child in go.transform.m_children.ToArray())
                DestroyTree(child.m_gameObject);
        }
    }

    /// <summary>Unity's "magic" methods, found by name on each component type (and its base classes).</summary>
    internal static class Magic
    {
        internal const int Awake = 0, OnEnable = 1, Start = 2, FixedUpdate = 3, Update = 4, LateUpdate = 5, OnDisable = 6, OnDestroy = 7;
        /// <summary>
        /// Magic calls only these eight methods by name. Unity also calls others, such as
        /// OnValidate, OnApplicationQuit and the trigger and collision messages.
        /// </summary>
        private static readonly string[] s_names = { "Awake", "OnEnable", "Start", "FixedUpdate", "Update", "LateUpdate", "OnDisable", "OnDestroy" };
        private static readonly Dictionary<Type, MethodInfo[]> s_methods = new Dictionary<Type, MethodInfo[]>();

        private static MethodInfo[] Of(Type type)
        {
            if (s_methods.TryGetValue(type, out MethodInfo[] methods)) return methods;
            methods = new MethodInfo[s_names.Length];
            for (int i = 0; i < s_names.Length; i++)
            {
                for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(s_names[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                    // Only void methods count here, so an IEnumerator Start is never run. Unity
                    // runs such a Start as a coroutine.
                    if (m != null && !m.IsAbstract && m.ReturnType == typeof(void))
                    {
                        methods[i] = m;
                        break;
                    }
                }
            }
            s_methods[type] = methods;
            return methods;
        }

        internal static bool HasAny(Type type)
        {
            MethodInfo[] m = Of(type);
            return m[Start] != null || m[FixedUpdate] != null || m[Update] != null || m[LateUpdate] != null;
        }

        internal static void Call(Object target, int which)
        {
            MethodInfo method = Of(target.GetType())[which];
            if (method == null) return;
            try
            {
                method.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }
    }

    /// <summary>Instantiate: a deep copy of a hierarchy, references inside it remapped to the copies.</summary>
    internal static class Copy
    {
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            switch (original)
            {
                case GameObject go:
                    return Place(go, parent, worldPositionStays, position, rotation);
                case Component c:
                {
                    GameObject copy = Place(c.gameObject, parent, worldPositionStays, position, rotation);
                    return copy.m_components[c.gameObject.m_components.IndexOf(c)];
                }
                case Material m:
                    return new Material(m) { name = m.name + "(Clone)" };
                default:
                {
                    Object copy = Create(original.GetType());
                    var map = new Dictionary<Object, Object> { [original] = copy };
                    CopyFields(original, copy, typeof(Object), map);
                    copy.name = original.name + "(Clone)";
                    if (copy is ScriptableObject)
                    {
                        Magic.Call(copy, Magic.Awake);
                        Magic.Call(copy, Magic.OnEnable);
                    }
                    return copy;
                }
            }
        }

        private static GameObject Place(GameObject original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Clone(original, map);
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, pair.Value, typeof(Component), map);
            copy.name = original.name + "(Clone)";
            Transform t = copy.transform;
            if (position.HasValue)
            {
                t.SetParentQuietly(parent);
                t.position = position.Value;
                t.rotation = rotation ?? Quaternion.identity;
            }
            else if (parent == null || worldPositionStays)
            {
                t.m_localPosition = original.transform.position;
                t.m_localRotation = original.transform.rotation;
                t.SetParentQuietly(null);
                if (parent != null)
                {
                    t.SetParentQuietly(parent);
                    t.position = original.transform.position;
                    t.rotation = original.transform.rotation;
                }
            }
            else
            {
                t.SetParentQuietly(parent);
            }
            if (copy.IsLive) Scene.Wake(copy);
            return copy;
        }

        /// <summary>The objects and components, made bare (constructors run), with their transforms set; fields come after.</summary>
        private static GameObject Clone(GameObject from, Dictionary<Object, Object> map)
        {
            var to = new GameObject(from.name) { layer = from.layer, tag = from.tag, hideFlags = from.hideFlags };
            to.m_activeSelf = from.m_activeSelf;
            map[from] = to;
            map[from.transform] = to.transform;
            to.transform.m_localPosition = from.transform.m_localPosition;
            to.transform.m_localRotation = from.transform.m_localRotation;
            to.transform.m_localScale = from.transform.m_localScale;
            foreach (Component c in from.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var made = (Component)Create(c.GetType());
                made.hideFlags = c.hideFlags;
                to.Attach(made);
                map[c] = made;
            }
            foreach (Transform child in from.transform.m_children)
            {
                GameObject made = Clone(child.m_gameObject, map);
                made.transform.m_parent = to.transform;
                to.transform.m_children.Add(made.transform);
            }
            return to;
        }

        private static Object Create(Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? (Object)ctor.Invoke(null) : (Object)FormatterServices.GetUninitializedObject(type);
        }

        /// <summary>Every instance field declared below <paramref name="stop"/> (whose own fields are bookkeeping).</summary>
        private static void CopyFields(object from, object to, Type stop, Dictionary<Object, Object> map)
        {
            // Every instance field is copied here, private and [NonSerialized] ones too. Unity's
            // Instantiate copies only serialized fields (public or [SerializeField], and not
            // [NonSerialized]), and leaves the rest as the copy's constructor and field
            // initializers made them.
            for (Type t = from.GetType(); t != null && t != stop && t != typeof(Object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(from);
                    // Like Unity, which does not keep them: the copy's own dictionaries and sets, as its constructor made them.
                    if (value != null && IsUnkeptCollection(value.GetType()) && f.GetValue(to) != null) continue;
                    f.SetValue(to, Remap(value, map, 0));
                }
        }

        private static object Remap(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return value;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || depth > 10) return value;
            if (value is Array array)
            {
                Type element = type.GetElementType();
                var copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (object item in (System.Collections.IList)value) list.Add(Remap(item, map, depth + 1));
                return list;
            }
            // A reference to a class that is not [Serializable] is shared with the copy here.
            // Unity does not serialize such a field, so in Unity the copy keeps whatever its
            // constructor gave it.
            if (!IsOwnSerializable(type)) return value;
            if (type.IsValueType)
            {
                // The boxed value is already a copy of its own.
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    f.SetValue(value, Remap(f.GetValue(value), map, depth + 1));
                return value;
            }
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            object made = ctor != null ? ctor.Invoke(null) : FormatterServices.GetUninitializedObject(type);
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(made, Remap(f.GetValue(value), map, depth + 1));
            return made;
        }

        private static bool IsUnkeptCollection(Type type) =>
            type.Namespace == "System.Collections.Generic" && !(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>));

        /// <summary>A [Serializable] class or struct of the game's, a mod's or Unity's own (not the runtime's, such as delegates or dictionaries).</summary>
        private static bool IsOwnSerializable(Type type)
        {
            if (!type.IsDefined(typeof(SerializableAttribute), false)) return false;
            string ns = type.Namespace ?? "";
            return !(ns == "System" || ns.StartsWith("System.") || ns.StartsWith("Microsoft."));
        }
    }
}
