// Stand-in for the game's own assembly (Valheim's assembly_valheim): the network object store and its views.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>A hash that is the same on every run and machine (FNV-1a).</summary>
    public static int GetStableHashCode(this string str)
    {
        // FNV-1a gives other numbers than the game's own GetStableHashCode, so hashes made here,
        // such as the ZDOVars keys, won't match those in the game's data.
        uint hash = 2166136261;
        foreach (char c in str) hash = (hash ^ c) * 16777619;
        return (int)hash;
    }
}

public readonly struct ZDOID : IEquatable<ZDOID>
{
    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public long UserID { get; }
    public uint ID { get; }
    public bool IsNone() => UserID == 0 && ID == 0;
    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => UserID.GetHashCode() * 31 + (int)ID;
}

public static class ZDOVars
{
    public static readonly int s_items = "items".GetStableHashCode();
    public static readonly int s_timeOfDeath = "timeOfDeath".GetStableHashCode();
    public static readonly int s_owner = "owner".GetStableHashCode();
    public static readonly int s_ownerName = "ownerName".GetStableHashCode();
    public static readonly int s_inWater = "inWater".GetStableHashCode();
}

/// <summary>One networked object's data: its prefab, position and keyed values.</summary>
public class ZDO
{
    private readonly Dictionary<int, object> _values = new();
    private int _prefab;
    private Vector3 _position;
    internal bool m_valid = true;

    public ZDOID m_uid;
    public uint DataRevision { get; private set; }

    public bool IsValid() => m_valid;
    public int GetPrefab() => _prefab;
    public Vector3 GetPosition() => _position;
    public void SetPosition(Vector3 position) => _position = position;

    public void SetPrefab(int prefab)
    {
        _prefab = prefab;
        DataRevision++;
    }

    public void Set(int hash, long value) => SetValue(hash, value);
    public void Set(int hash, bool value) => SetValue(hash, value);
    public void Set(int hash, string value) => SetValue(hash, value);
    public void Set(int hash, byte[] value) => SetValue(hash, value);

    private void SetValue(int hash, object value)
    {
        _values[hash] = value;
        DataRevision++;
    }

    public long GetLong(int hash, long defaultValue = 0) => Get(hash, defaultValue);
    public bool GetBool(int hash, bool defaultValue = false) => Get(hash, defaultValue);
    public byte[] GetByteArray(int hash, byte[] defaultValue = null) => Get(hash, defaultValue);

    private T Get<T>(int hash, T defaultValue) => _values.TryGetValue(hash, out var value) && value is T typed ? typed : defaultValue;
}

/// <summary>The client's store of networked objects.</summary>
public class ZDOMan
{
    private const int ChunkSize = 32;
    private static long s_sessions;

    public static ZDOMan instance;

    private readonly long _session = ++s_sessions;
    private readonly List<ZDO> _zdos = new();
    private uint _nextId;

    internal ZDO CreateNewZDO(Vector3 position, int prefab)
    {
        var zdo = new ZDO { m_uid = new ZDOID(_session, ++_nextId) };
        zdo.SetPosition(position);
        zdo.SetPrefab(prefab);
        _zdos.Add(zdo);
        return zdo;
    }

    /// <summary>Removes the object's data, and the object with it where it is in the scene.</summary>
    public void DestroyZDO(ZDO zdo)
    {
        zdo.m_valid = false;
        _zdos.Remove(zdo);
        if (ZNetScene.instance != null && ZNetScene.instance.m_instances.TryGetValue(zdo, out var view))
        {
            ZNetScene.instance.m_instances.Remove(zdo);
            UnityEngine.Object.Destroy(view.gameObject);
        }
    }

    /// <summary>Walks the store a chunk per call from index, adding the prefab's objects; true once through.</summary>
    public bool GetAllZDOsWithPrefabIterative(string prefab, List<ZDO> zdos, ref int index)
    {
        int hash = prefab.GetStableHashCode();
        for (int end = Math.Min(index + ChunkSize, _zdos.Count); index < end; index++)
            if (_zdos[index].GetPrefab() == hash) zdos.Add(_zdos[index]);
        return index >= _zdos.Count;
    }
}

public class World
{
    public long m_uid;
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public static World World { get; internal set; }

    internal bool m_isServer = true;
    private double m_netTime;

    private void Awake()
    {
        instance = this;
        ZDOMan.instance = new ZDOMan();
    }

    private void Update() => m_netTime += Time.deltaTime;

    private void OnDestroy()
    {
        ZDOMan.instance = null;
        World = null;
    }

    public bool IsServer() => m_isServer;
    public double GetTimeSeconds() => m_netTime;
    internal void SetNetTime(double seconds) => m_netTime = seconds;

    /// <summary>Where the world is loaded around: the local player, else the camera.</summary>
    public Vector3 GetReferencePosition()
        => Player.m_localPlayer != null ? Player.m_localPlayer.transform.position
            : Utils.GetMainCamera() is { } camera && camera != null ? camera.transform.position : Vector3.zero;
}

/// <summary>Gives its object a ZDO in the store while it is in the scene; destroying either removes the other.</summary>
public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    private void Awake()
    {
        if (ZDOMan.instance is null) return;
        m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, Utils.GetPrefabName(gameObject).GetStableHashCode());
        if (ZNetScene.instance != null) ZNetScene.instance.m_instances[m_zdo] = this;
    }

    private void OnDestroy()
    {
        if (m_zdo == null) return;
        ZNetScene.instance?.m_instances.Remove(m_zdo);
        if (m_zdo.IsValid()) ZDOMan.instance?.DestroyZDO(m_zdo);
    }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null && m_zdo.IsValid();
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;

    public List<GameObject> m_prefabs = new();
    internal readonly Dictionary<ZDO, ZNetView> m_instances = new();

    private void Awake() => instance = this;

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p.name == name);

    public GameObject FindInstance(ZDOID id)
    {
        foreach (var pair in m_instances)
            if (pair.Key.m_uid.Equals(id)) return pair.Value.gameObject;
        return null;
    }

    /// <summary>
    /// Only calls Object.Destroy in this stub, leaving the ZDO to ZNetView.OnDestroy; the game's
    /// version first takes the object's ZDO out of m_instances and, where this client owns it, out
    /// of the store.
    /// </summary>
    public void Destroy(GameObject go) => UnityEngine.Object.Destroy(go);
}

/// <summary>A byte package, as the game saves and sends data.</summary>
public class ZPackage
{
    private readonly MemoryStream m_stream;
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage() : this(new byte[0]) { }

    public ZPackage(byte[] data)
    {
        m_stream = new MemoryStream();
        m_stream.Write(data, 0, data.Length);
        m_stream.Position = 0;
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public void Write(int data) => m_writer.Write(data);
    public void Write(string data) => m_writer.Write(data);
    public int ReadInt() => m_reader.ReadInt32();
    public string ReadString() => m_reader.ReadString();
    public byte[] GetArray() => m_stream.ToArray();
}
