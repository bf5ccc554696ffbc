// Stand-in for the host (Grasshopper's GH_IO): named values in nested chunks, kept in memory and
// written to or read from a byte array (a plain binary format of this stand-in).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GH_IO.Serialization;

public interface GH_IWriter
{
    void SetBoolean(string name, bool value);
    void SetInt32(string name, int value);
    void SetDouble(string name, double value);
    void SetString(string name, string value);
    void SetByteArray(string name, byte[] value);
    void SetGuid(string name, Guid value);
    GH_IWriter CreateChunk(string name);
    GH_IWriter CreateChunk(string name, int index);
}

public interface GH_IReader
{
    bool ItemExists(string name);
    bool GetBoolean(string name);
    int GetInt32(string name);
    double GetDouble(string name);
    string GetString(string name);
    byte[] GetByteArray(string name);
    Guid GetGuid(string name);
    bool TryGetBoolean(string name, ref bool value);
    bool TryGetInt32(string name, ref int value);
    bool TryGetDouble(string name, ref double value);
    bool TryGetString(string name, ref string value);
    GH_IReader FindChunk(string name);
    GH_IReader FindChunk(string name, int index);
}

/// <summary>
/// A chunk of named values and child chunks. Both writer and reader; Serialize_Binary and
/// Deserialize_Binary turn the whole tree into bytes and back.
/// </summary>
public class GH_LooseChunk : GH_IWriter, GH_IReader
{
    private readonly Dictionary<string, object> items = new Dictionary<string, object>();
    private readonly List<GH_LooseChunk> chunks = new List<GH_LooseChunk>();

    public GH_LooseChunk(string name) : this(name, -1) { }
    private GH_LooseChunk(string name, int index)
    {
        Name = name;
        Index = index;
    }

    public string Name { get; }
    public int Index { get; }
    public int ItemCount => items.Count;

    public void SetBoolean(string name, bool value) => items[name] = value;
    public void SetInt32(string name, int value) => items[name] = value;
    public void SetDouble(string name, double value) => items[name] = value;
    public void SetString(string name, string value) => items[name] = value;
    public void SetByteArray(string name, byte[] value) => items[name] = value;
    public void SetGuid(string name, Guid value) => items[name] = value;
    public GH_IWriter CreateChunk(string name) => CreateChunk(name, -1);
    public GH_IWriter CreateChunk(string name, int index)
    {
        var chunk = new GH_LooseChunk(name, index);
        chunks.Add(chunk);
        return chunk;
    }

    public bool ItemExists(string name) => items.ContainsKey(name);
    private T Get<T>(string name)
    {
        if (!items.TryGetValue(name, out var value) || !(value is T))
            throw new KeyNotFoundException($"Chunk {Name} has no {typeof(T).Name} item named {name}");
        return (T)value;
    }
    public bool GetBoolean(string name) => Get<bool>(name);
    public int GetInt32(string name) => Get<int>(name);
    public double GetDouble(string name) => Get<double>(name);
    public string GetString(string name) => items.TryGetValue(name, out var value) && value == null ? null : Get<string>(name);
    public byte[] GetByteArray(string name) => Get<byte[]>(name);
    public Guid GetGuid(string name) => Get<Guid>(name);
    private bool TryGet<T>(string name, ref T value)
    {
        if (!items.TryGetValue(name, out var v) || !(v is T)) return false;
        value = (T)v;
        return true;
    }
    public bool TryGetBoolean(string name, ref bool value) => TryGet(name, ref value);
    public bool TryGetInt32(string name, ref int value) => TryGet(name, ref value);
    public bool TryGetDouble(string name, ref double value) => TryGet(name, ref value);
    public bool TryGetString(string name, ref string value) => TryGet(name, ref value);
    public GH_IReader FindChunk(string name) => chunks.FirstOrDefault(c => c.Name == name);
    public GH_IReader FindChunk(string name, int index) => chunks.FirstOrDefault(c => c.Name == name && c.Index == index);

    public byte[] Serialize_Binary()
    {
        using var stream = new MemoryStream();
        using (var w = new BinaryWriter(stream))
            Write(w);
        return stream.ToArray();
    }

    public void Deserialize_Binary(byte[] data)
    {
        items.Clear();
        chunks.Clear();
        using var r = new BinaryReader(new MemoryStream(data));
        Read(r);
    }

    private void Write(BinaryWriter w)
    {
        w.Write(items.Count);
        foreach (var item in items)
        {
            w.Write(item.Key);
            switch (item.Value)
            {
                case bool b: w.Write((byte)0); w.Write(b); break;
                case int i: w.Write((byte)1); w.Write(i); break;
                case double d: w.Write((byte)2); w.Write(d); break;
                case string s: w.Write((byte)3); w.Write(s); break;
                case byte[] a: w.Write((byte)4); w.Write(a.Length); w.Write(a); break;
                case Guid g: w.Write((byte)5); w.Write(g.ToByteArray()); break;
                default: w.Write((byte)6); break;
            }
        }
        w.Write(chunks.Count);
        foreach (var chunk in chunks)
        {
            w.Write(chunk.Name);
            w.Write(chunk.Index);
            chunk.Write(w);
        }
    }

    private void Read(BinaryReader r)
    {
        int count = r.ReadInt32();
        for (int k = 0; k < count; k++)
        {
            string key = r.ReadString();
            switch (r.ReadByte())
            {
                case 0: items[key] = r.ReadBoolean(); break;
                case 1: items[key] = r.ReadInt32(); break;
                case 2: items[key] = r.ReadDouble(); break;
                case 3: items[key] = r.ReadString(); break;
                case 4: items[key] = r.ReadBytes(r.ReadInt32()); break;
                case 5: items[key] = new Guid(r.ReadBytes(16)); break;
                default: items[key] = null; break;
            }
        }
        count = r.ReadInt32();
        for (int k = 0; k < count; k++)
        {
            var chunk = new GH_LooseChunk(r.ReadString(), r.ReadInt32());
            chunk.Read(r);
            chunks.Add(chunk);
        }
    }
}
