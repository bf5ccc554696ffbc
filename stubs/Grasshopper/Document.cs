// Stand-in for the host (Grasshopper): the document, which holds the objects, solves them in
// wire order, runs scheduled callbacks and is written to and read from a file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GH_IO.Serialization;

namespace Grasshopper.Kernel;

public class GH_Document
{
    public delegate void GH_ScheduleDelegate(GH_Document doc);

    /// <summary>Callbacks that expire the solution make another round, at most this many in all
    /// (Grasshopper itself would keep recomputing).</summary>
    public const int MaxSolutionRounds = 10;

    private readonly List<IGH_DocumentObject> objects = new List<IGH_DocumentObject>();
    private readonly List<GH_ScheduleDelegate> scheduled = new List<GH_ScheduleDelegate>();
    private bool running;
    private bool again;

    public IList<IGH_DocumentObject> Objects => objects.AsReadOnly();
    public int ObjectCount => objects.Count;

    /// <summary>Inserts the object at index (the end when out of range), gives it attributes when
    /// it has none and calls AddedToDocument; update solves the document.</summary>
    public bool AddObject(IGH_DocumentObject obj, bool update, int index = -1)
    {
        if (obj == null || objects.Contains(obj)) return false;
        ((GH_DocumentObject)obj).m_document = this;
        if (obj.Attributes == null) obj.CreateAttributes();
        obj.Attributes.PerformLayout();
        objects.Insert(index < 0 || index > objects.Count ? objects.Count : index, obj);
        obj.AddedToDocument(this);
        if (update) NewSolution(false);
        return true;
    }

    /// <summary>The object with that id; unless topLevelOnly, also the parameters of components.</summary>
    public IGH_DocumentObject FindObject(Guid id, bool topLevelOnly)
    {
        foreach (var obj in objects)
        {
            if (obj.InstanceGuid == id) return obj;
            if (!topLevelOnly && obj is IGH_Component component)
            {
                var param = component.Params.Input.Concat(component.Params.Output).FirstOrDefault(p => p.InstanceGuid == id);
                if (param != null) return param;
            }
        }
        return null;
    }

    /// <summary>Solves every object once, upstream first; then runs the scheduled callbacks and,
    /// when something expired the solution meanwhile, solves again.</summary>
    public void NewSolution(bool expireAllObjects)
    {
        if (running)
        {
            again = true;
            return;
        }
        running = true;
        try
        {
            for (int round = 0; round < MaxSolutionRounds; round++)
            {
                again = false;
                foreach (var obj in SolutionOrder().Where(o => !o.Locked)) obj.ComputeData();
                var callbacks = scheduled.ToList();
                scheduled.Clear();
                foreach (var callback in callbacks) callback(this);
                if (!again) break;
            }
        }
        finally
        {
            running = false;
            scheduled.Clear();
        }
    }

    /// <summary>During a solve the callback runs after it; otherwise at once, followed by a solve.</summary>
    public void ScheduleSolution(int delay, GH_ScheduleDelegate callback)
    {
        if (running)
        {
            if (callback != null) scheduled.Add(callback);
            return;
        }
        callback?.Invoke(this);
        NewSolution(false);
    }

    /// <summary>The active objects, each after the objects its inputs are wired to.</summary>
    private List<IGH_ActiveObject> SolutionOrder()
    {
        var owners = new Dictionary<IGH_Param, IGH_DocumentObject>();
        foreach (var obj in objects)
        {
            if (obj is IGH_Component component)
                foreach (var param in component.Params.Input.Concat(component.Params.Output)) owners[param] = obj;
            else if (obj is IGH_Param param)
                owners[param] = obj;
        }
        var order = new List<IGH_ActiveObject>();
        var visited = new HashSet<IGH_DocumentObject>();
        void Visit(IGH_DocumentObject obj)
        {
            if (!visited.Add(obj)) return;
            var inputs = obj is IGH_Component component ? component.Params.Input : obj is IGH_Param param ? new List<IGH_Param> { param } : new List<IGH_Param>();
            foreach (var source in inputs.SelectMany(p => p.Sources))
                if (owners.TryGetValue(source, out var upstream)) Visit(upstream);
            if (obj is IGH_ActiveObject active) order.Add(active);
        }
        foreach (var obj in objects) Visit(obj);
        return order;
    }

    private IEnumerable<IGH_Param> AllParams() =>
        objects.SelectMany(o => o is IGH_Component c ? c.Params.Input.Concat(c.Params.Output) : o is IGH_Param p ? new[] { p } : Enumerable.Empty<IGH_Param>());

    /// <summary>Each object in a chunk of its own (type name and what the object writes), then the wires.</summary>
    public bool Write(GH_IWriter writer)
    {
        writer.SetInt32("ObjectCount", objects.Count);
        for (int i = 0; i < objects.Count; i++)
        {
            var chunk = writer.CreateChunk("Object", i);
            chunk.SetString("TypeName", objects[i].GetType().AssemblyQualifiedName);
            objects[i].Write(chunk);
        }
        var wires = AllParams().SelectMany(target => target.Sources.Select(source => (source, target))).ToList();
        writer.SetInt32("WireCount", wires.Count);
        for (int i = 0; i < wires.Count; i++)
        {
            writer.SetGuid("WireSource" + i, wires[i].source.InstanceGuid);
            writer.SetGuid("WireTarget" + i, wires[i].target.InstanceGuid);
        }
        return true;
    }

    /// <summary>Creates the objects by type, reads them, restores the wires, then calls
    /// AddedToDocument on each, as on opening a file.</summary>
    public bool Read(GH_IReader reader)
    {
        for (int i = 0; i < reader.GetInt32("ObjectCount"); i++)
        {
            var chunk = reader.FindChunk("Object", i);
            var obj = (GH_DocumentObject)Activator.CreateInstance(GH_Convert.FindType(chunk.GetString("TypeName")));
            obj.m_document = this;
            obj.CreateAttributes();
            obj.Read(chunk);
            objects.Add(obj);
        }
        for (int i = 0; i < reader.GetInt32("WireCount"); i++)
        {
            var source = FindObject(reader.GetGuid("WireSource" + i), false) as IGH_Param;
            var target = FindObject(reader.GetGuid("WireTarget" + i), false) as IGH_Param;
            target?.AddSource(source);
        }
        foreach (var obj in objects.ToList())
        {
            obj.Attributes.PerformLayout();
            obj.AddedToDocument(this);
        }
        return true;
    }
}

/// <summary>Saves a document to a file and opens one.</summary>
public class GH_DocumentIO
{
    public GH_DocumentIO() { }
    public GH_DocumentIO(GH_Document document) { Document = document; }

    public GH_Document Document { get; private set; }

    public bool SaveQuiet(string path)
    {
        var archive = new GH_LooseChunk("Archive");
        Document.Write(archive.CreateChunk("Definition"));
        File.WriteAllBytes(path, archive.Serialize_Binary());
        return true;
    }

    public bool Open(string path)
    {
        var archive = new GH_LooseChunk("Archive");
        archive.Deserialize_Binary(File.ReadAllBytes(path));
        Document = new GH_Document();
        return Document.Read(archive.FindChunk("Definition"));
    }
}
