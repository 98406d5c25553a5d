// Stand-in for the game Valheim's networking: ZNet, ZRoutedRpc, ZPackage, ZNetView, ZDO and ZNetScene
// (plain stand-in: one local peer, every routed call is delivered on this machine at once; see README).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>The game's stable string hash, the key of every ZDO value and prefab.</summary>
public static class StringExtensionMethods
{
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash1 = 5381;
            int hash2 = hash1;
            for (int i = 0; i < str.Length && str[i] != '\0'; i += 2)
            {
                hash1 = ((hash1 << 5) + hash1) ^ str[i];
                if (i == str.Length - 1 || str[i + 1] == '\0')
                {
                    break;
                }
                hash2 = ((hash2 << 5) + hash2) ^ str[i + 1];
            }
            return hash1 + hash2 * 1566083941;
        }
    }
}

/// <summary>The session: one local peer whose clock is the game's clock.</summary>
public class ZNet : MonoBehaviour
{
    public static ZNet instance;

    private static readonly DateTime s_epoch = new DateTime(2000, 1, 1);

    private readonly long m_uid = 1;

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public long GetUID()
    {
        return m_uid;
    }

    public DateTime GetTime()
    {
        return s_epoch + TimeSpan.FromSeconds(Time.time);
    }
}

/// <summary>A message written value by value; the receiver reads its own copy in the same order.</summary>
public class ZPackage
{
    private MemoryStream m_stream = new MemoryStream();
    private BinaryWriter m_writer;
    private BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public ZPackage(byte[] data) : this()
    {
        m_writer.Write(data);
        m_stream.Position = 0;
    }

    public void Write(int data) { m_writer.Write(data); }
    public void Write(long data) { m_writer.Write(data); }
    public void Write(float data) { m_writer.Write(data); }
    public void Write(bool data) { m_writer.Write(data); }

    public void Write(Vector3 data)
    {
        m_writer.Write(data.x);
        m_writer.Write(data.y);
        m_writer.Write(data.z);
    }

    public int ReadInt() { return m_reader.ReadInt32(); }
    public long ReadLong() { return m_reader.ReadInt64(); }
    public float ReadSingle() { return m_reader.ReadSingle(); }
    public bool ReadBool() { return m_reader.ReadBoolean(); }

    public Vector3 ReadVector3()
    {
        float x = m_reader.ReadSingle();
        float y = m_reader.ReadSingle();
        float z = m_reader.ReadSingle();
        return new Vector3(x, y, z);
    }

    public byte[] GetArray()
    {
        m_writer.Flush();
        return m_stream.ToArray();
    }

    public int GetPos()
    {
        return (int) m_stream.Position;
    }

    public int Size()
    {
        m_writer.Flush();
        return (int) m_stream.Length;
    }
}

/// <summary>Routed calls by name; with one peer, every call reaches the handler registered here at once.</summary>
public class ZRoutedRpc
{
    public static ZRoutedRpc instance;

    public const long Everybody = 0L;

    private readonly Dictionary<int, Delegate> m_functions = new Dictionary<int, Delegate>();

    public ZRoutedRpc()
    {
        instance = this;
    }

    public void Register<T>(string name, Action<long, T> f)
    {
        m_functions[name.GetStableHashCode()] = f;
    }

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        // Everybody, or this peer: either way the handler is here.
        if (!m_functions.TryGetValue(methodName.GetStableHashCode(), out Delegate handler))
        {
            return;
        }
        long sender = ZNet.instance ? ZNet.instance.GetUID() : 0L;
        handler.DynamicInvoke(Arguments(sender, parameters));
    }

    /// <summary>The sender first, then the parameters as the receiver gets them: a package is read from a copy.</summary>
    internal static object[] Arguments(long sender, object[] parameters)
    {
        object[] arguments = new object[parameters.Length + 1];
        arguments[0] = sender;
        for (int i = 0; i < parameters.Length; i++)
        {
            arguments[i + 1] = parameters[i] is ZPackage package ? new ZPackage(package.GetArray()) : parameters[i];
        }
        return arguments;
    }
}

/// <summary>A networked object's shared values, kept by key hash.</summary>
public class ZDO
{
    private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();

    public int m_prefab;

    private T Get<T>(int hash, T defaultValue)
    {
        return m_values.TryGetValue(hash, out object value) && value is T typed ? typed : defaultValue;
    }

    public void Set(int hash, float value) { m_values[hash] = value; }
    public void Set(int hash, int value) { m_values[hash] = value; }
    public void Set(int hash, long value) { m_values[hash] = value; }
    public void Set(int hash, string value) { m_values[hash] = value; }

    public float GetFloat(int hash, float defaultValue = 0f) { return Get(hash, defaultValue); }
    public int GetInt(int hash, int defaultValue = 0) { return Get(hash, defaultValue); }
    public long GetLong(int hash, long defaultValue = 0L) { return Get(hash, defaultValue); }
    public string GetString(int hash, string defaultValue = "") { return Get(hash, defaultValue); }

    public int GetPrefab()
    {
        return m_prefab;
    }
}

/// <summary>An object's place in the session: its ZDO, ownership (always this peer) and its own RPCs.</summary>
public class ZNetView : MonoBehaviour
{
    /// <summary>While set, new objects get no ZDO: they stay local and invalid.</summary>
    public static bool m_forceDisableInit;

    /// <summary>While set, the next view to wake takes this ZDO (an object made again from its values) instead of a new one.</summary>
    internal static ZDO m_initZDO;

    public bool m_syncInitialScale;

    // Made per object (not in a field initializer), so a copy never shares its prefab's table.
    private ZDO m_zdo;
    private Dictionary<int, Delegate> m_functions;

    private void Awake()
    {
        if (m_forceDisableInit)
        {
            return;
        }
        m_zdo = m_initZDO ?? new ZDO
        {
            m_prefab = PrefabName(gameObject.name).GetStableHashCode(),
        };
        if (ZNetScene.instance)
        {
            ZNetScene.instance.AddInstance(this);
        }
    }

    private void OnDestroy()
    {
        if (ZNetScene.instance)
        {
            ZNetScene.instance.RemoveInstance(this);
        }
        m_zdo = null;
    }

    internal static string PrefabName(string name)
    {
        int clone = name.IndexOf("(Clone)", StringComparison.Ordinal);
        return clone >= 0 ? name.Substring(0, clone) : name;
    }

    public bool IsValid()
    {
        return m_zdo != null;
    }

    public ZDO GetZDO()
    {
        return m_zdo;
    }

    public bool IsOwner()
    {
        return m_zdo != null;
    }

    public void ClaimOwnership()
    {
        // One peer: this machine already owns every object.
    }

    public void SetLocalScale(Vector3 scale)
    {
        transform.localScale = scale;
    }

    public void Destroy()
    {
        if (ZNetScene.instance)
        {
            ZNetScene.instance.Destroy(gameObject);
        }
        else
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }

    public void Register(string name, Action<long> f)
    {
        Functions()[name.GetStableHashCode()] = f;
    }

    private Dictionary<int, Delegate> Functions()
    {
        return m_functions ?? (m_functions = new Dictionary<int, Delegate>());
    }

    public void InvokeRPC(string method, params object[] parameters)
    {
        if (m_zdo == null || !Functions().TryGetValue(method.GetStableHashCode(), out Delegate handler))
        {
            return;
        }
        long sender = ZNet.instance ? ZNet.instance.GetUID() : 0L;
        handler.DynamicInvoke(ZRoutedRpc.Arguments(sender, parameters));
    }
}

/// <summary>The scene's prefabs by name hash, and the networked objects spawned from them.</summary>
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    /// <summary>Stand-in only: raised while a scene wakes, before the rest of Awake, so Jotunn adds its prefabs.</summary>
    public static event Action<ZNetScene> StandInAwake;

    public List<GameObject> m_prefabs = new List<GameObject>();
    public Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    private readonly List<ZNetView> m_instances = new List<ZNetView>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        foreach (GameObject prefab in StandInWorld.Prefabs)
        {
            if (!prefab)
            {
                continue;
            }
            m_prefabs.Add(prefab);
            m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
        }
        StandInAwake?.Invoke(this);
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public GameObject GetPrefab(string name)
    {
        return GetPrefab(name.GetStableHashCode());
    }

    public GameObject GetPrefab(int hash)
    {
        return m_namedPrefabs.TryGetValue(hash, out GameObject prefab) ? prefab : null;
    }

    public void Destroy(GameObject go)
    {
        ZNetView view = go ? go.GetComponent<ZNetView>() : null;
        if (view)
        {
            RemoveInstance(view);
        }
        UnityEngine.Object.Destroy(go);
    }

    /// <summary>The live networked objects.</summary>
    public List<ZNetView> GetInstances()
    {
        m_instances.RemoveAll(view => !view);
        return m_instances;
    }

    /// <summary>
    /// Stand-in only: the area is left and entered again. Every creature (not the players) is unloaded, its ZDO kept,
    /// and made again from its prefab and ZDO where it stood, as the game does with what comes back into range.
    /// </summary>
    public void StandInReload()
    {
        foreach (ZNetView view in GetInstances().ToArray())
        {
            GameObject prefab = GetPrefab(view.GetZDO().GetPrefab());
            if (!prefab || !view.GetComponent<Character>() || view.GetComponent<Player>())
            {
                continue;
            }
            ZDO zdo = view.GetZDO();
            Vector3 at = view.transform.position;
            Quaternion rotation = view.transform.rotation;
            UnityEngine.Object.Destroy(view.gameObject);
            ZNetView.m_initZDO = zdo;
            try { UnityEngine.Object.Instantiate(prefab, at, rotation); }
            finally { ZNetView.m_initZDO = null; }
        }
    }

    internal void AddInstance(ZNetView view)
    {
        m_instances.Add(view);
    }

    internal void RemoveInstance(ZNetView view)
    {
        m_instances.Remove(view);
    }
}
