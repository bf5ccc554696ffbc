// Stand-in for the host (Grasshopper): components, their parameter lists and the data access
// a solve hands to SolveInstance.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Kernel;

public interface IGH_Component : IGH_ActiveObject
{
    GH_ComponentParamServer Params { get; }
    string Message { get; set; }
}

public interface IGH_VariableParameterComponent
{
    bool CanInsertParameter(GH_ParameterSide side, int index);
    bool CanRemoveParameter(GH_ParameterSide side, int index);
    IGH_Param CreateParameter(GH_ParameterSide side, int index);
    bool DestroyParameter(GH_ParameterSide side, int index);
    void VariableParameterMaintenance();
}

/// <summary>
/// Only these five calls are declared here. Grasshopper's data access also offers tree input and
/// the iteration counter, among others.
/// </summary>
public interface IGH_DataAccess
{
    bool GetData<T>(int index, ref T destination);
    bool GetDataList<T>(int index, List<T> list);
    bool SetData(int paramIndex, object data);
    bool SetDataList(int paramIndex, IEnumerable data);
    bool SetDataTree(int paramIndex, IGH_DataTree tree);
}

public abstract class GH_Component : GH_ActiveObject, IGH_Component
{
    private static readonly Color PreviewColour = Color.FromArgb(150, 0, 0);

    /// <summary>Registers the inputs and outputs, as Grasshopper does on construction.</summary>
    protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        : base(new GH_InstanceDescription(name, nickname, description, category, subCategory))
    {
        Params = new GH_ComponentParamServer(this);
        RegisterInputParams(new GH_InputParamManager(this));
        RegisterOutputParams(new GH_OutputParamManager(this));
    }

    public GH_ComponentParamServer Params { get; }
    public string Message { get; set; }

    protected abstract void RegisterInputParams(GH_InputParamManager pManager);
    protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
    protected abstract void SolveInstance(IGH_DataAccess DA);
    protected virtual void BeforeSolveInstance() { }
    protected virtual void AfterSolveInstance() { }

    public override void CreateAttributes() => m_attributes = new GH_ComponentAttributes(this);

    /// <summary>Collects the inputs and solves once; a required input without data skips the
    /// solve with a warning, and an exception becomes an error message.</summary>
    public override void ComputeData()
    {
        ClearRuntimeMessages();
        foreach (var output in Params.Output) output.ClearData();
        foreach (var input in Params.Input) input.CollectData();
        var missing = Params.Input.Where(p => !p.Optional && p.VolatileData.DataCount == 0).ToList();
        foreach (var input in missing)
            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"Input parameter {input.NickName} failed to collect data");
        if (missing.Count > 0) return;
        try
        {
            BeforeSolveInstance();
            // SolveInstance runs a single time per solve in this stub, with every item of every
            // input visible at once. Grasshopper instead calls it once per iteration, matching
            // item and list inputs across their data.
            SolveInstance(new GH_DataAccess(this));
            AfterSolveInstance();
        }
        catch (Exception e)
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Solution exception: {e.GetType().Name}: {e.Message}");
        }
    }

    public override void AppendAdditionalMenuItems(ToolStripDropDown menu) => AppendAdditionalComponentMenuItems(menu);
    protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }

    /// <summary>The geometry of the outputs that are not hidden.</summary>
    private IEnumerable<IGH_Goo> PreviewData() => Params.Output.Where(p => !p.Hidden).SelectMany(p => p.VolatileData.AllData(true));

    public virtual BoundingBox ClippingBox
    {
        get
        {
            var box = BoundingBox.Empty;
            foreach (var data in PreviewData().OfType<IGH_PreviewData>()) box.Union(data.ClippingBox);
            return box;
        }
    }

    public virtual void DrawViewportWires(IGH_PreviewArgs args)
    {
        // The preview methods draw every state in one fixed colour, thickness and material.
        // Grasshopper takes wire colour, thickness and shading material from the preview args, so
        // selected components draw differently.
        var wireArgs = new GH_PreviewWireArgs(args.Display, PreviewColour, 1);
        foreach (var data in PreviewData().OfType<IGH_PreviewData>()) data.DrawViewportWires(wireArgs);
    }

    public virtual void DrawViewportMeshes(IGH_PreviewArgs args)
    {
        var meshArgs = new GH_PreviewMeshArgs(args.Display, new DisplayMaterial { Diffuse = PreviewColour });
        foreach (var data in PreviewData().OfType<IGH_PreviewData>()) data.DrawViewportMeshes(meshArgs);
    }

    public virtual void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
    {
        // Only points, lines and non-null curves are baked, and any other goo is skipped.
        // Grasshopper bakes every output item that knows how to bake itself.
        foreach (var goo in PreviewData())
        {
            if (goo is GH_Point p) obj_ids.Add(doc.Objects.AddPoint(p.Value));
            else if (goo is GH_Line l) obj_ids.Add(doc.Objects.AddLine(l.Value));
            else if (goo is GH_Curve c && c.Value != null) obj_ids.Add(doc.Objects.AddCurve(c.Value));
        }
    }

    public override bool Write(GH_IWriter writer)
    {
        base.Write(writer);
        WriteParams(writer, "Input", Params.Input);
        WriteParams(writer, "Output", Params.Output);
        return true;
    }

    public override bool Read(GH_IReader reader)
    {
        base.Read(reader);
        ReadParams(reader, "Input", Params.Input);
        ReadParams(reader, "Output", Params.Output);
        return true;
    }

    private static void WriteParams(GH_IWriter writer, string side, List<IGH_Param> parameters)
    {
        writer.SetInt32(side + "Count", parameters.Count);
        for (int i = 0; i < parameters.Count; i++)
        {
            var chunk = writer.CreateChunk(side, i);
            chunk.SetString("TypeName", parameters[i].GetType().AssemblyQualifiedName);
            parameters[i].Write(chunk);
        }
    }

    /// <summary>Reads the saved parameters; ones of another type or count (variable parameters)
    /// are created anew by type.</summary>
    private void ReadParams(GH_IReader reader, string side, List<IGH_Param> parameters)
    {
        int count = reader.GetInt32(side + "Count");
        for (int i = 0; i < count; i++)
        {
            var chunk = reader.FindChunk(side, i);
            var type = GH_Convert.FindType(chunk.GetString("TypeName"));
            if (i >= parameters.Count || parameters[i].GetType() != type)
            {
                var param = (IGH_Param)Activator.CreateInstance(type);
                Params.Link(param);
                if (i < parameters.Count) parameters[i] = param;
                else parameters.Add(param);
            }
            parameters[i].Read(chunk);
        }
        if (parameters.Count > count) parameters.RemoveRange(count, parameters.Count - count);
    }

    public class GH_InputParamManager : GH_ParamManager
    {
        internal GH_InputParamManager(GH_Component owner) : base(owner, owner.Params.Input) { }
    }

    public class GH_OutputParamManager : GH_ParamManager
    {
        internal GH_OutputParamManager(GH_Component owner) : base(owner, owner.Params.Output) { }
    }

    public abstract class GH_ParamManager
    {
        private readonly GH_Component owner;
        private readonly List<IGH_Param> side;

        internal GH_ParamManager(GH_Component owner, List<IGH_Param> side)
        {
            this.owner = owner;
            this.side = side;
        }

        public IGH_Param this[int index] => side[index];
        public IGH_Param Param(int index) => side[index];
        public void HideParameter(int index) => side[index].Hidden = true;

        private int Add<G>(GH_PersistentParam<G> param, string name, string nickname, string description, GH_ParamAccess access, object defaultValue = null) where G : class, IGH_Goo
        {
            param.Name = name;
            param.NickName = nickname;
            param.Description = description;
            param.Access = access;
            if (defaultValue != null) param.SetPersistentData(defaultValue);
            owner.Params.Link(param);
            side.Add(param);
            return side.Count - 1;
        }

        public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_GenericObject(), name, nickname, description, access);
        public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Integer(), name, nickname, description, access);
        public int AddIntegerParameter(string name, string nickname, string description, GH_ParamAccess access, int defaultValue) => Add(new Param_Integer(), name, nickname, description, access, defaultValue);
        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Number(), name, nickname, description, access);
        public int AddNumberParameter(string name, string nickname, string description, GH_ParamAccess access, double defaultValue) => Add(new Param_Number(), name, nickname, description, access, defaultValue);
        public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_String(), name, nickname, description, access);
        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Boolean(), name, nickname, description, access);
        public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool defaultValue) => Add(new Param_Boolean(), name, nickname, description, access, defaultValue);
        public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Point(), name, nickname, description, access);
        public int AddVectorParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Vector(), name, nickname, description, access);
        public int AddCurveParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Curve(), name, nickname, description, access);
        public int AddLineParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Line(), name, nickname, description, access);
        public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Plane(), name, nickname, description, access);
        public int AddPlaneParameter(string name, string nickname, string description, GH_ParamAccess access, Plane defaultValue) => Add(new Param_Plane(), name, nickname, description, access, defaultValue);
        public int AddMatrixParameter(string name, string nickname, string description, GH_ParamAccess access) => Add(new Param_Matrix(), name, nickname, description, access);
    }
}

public class GH_ComponentParamServer
{
    private readonly GH_Component owner;

    internal GH_ComponentParamServer(GH_Component owner) { this.owner = owner; }

    public List<IGH_Param> Input { get; } = new List<IGH_Param>();
    public List<IGH_Param> Output { get; } = new List<IGH_Param>();

    /// <summary>Makes the parameter part of the component (its attributes point to the owner).</summary>
    internal void Link(IGH_Param param) => param.Attributes = new GH_LinkedParamAttributes(param, owner);

    public bool RegisterInputParam(IGH_Param param)
    {
        Link(param);
        Input.Add(param);
        return true;
    }

    public bool UnregisterInputParameter(IGH_Param param)
    {
        param.RemoveAllSources();
        return Input.Remove(param);
    }

    public void OnParametersChanged() => owner.Attributes?.ExpireLayout();
}

/// <summary>Item access reads the first item, list access the whole list.</summary>
internal class GH_DataAccess : IGH_DataAccess
{
    /// <summary>
    /// Item and list outputs all go to this single branch {0}. Grasshopper derives each output path
    /// from the inputs of the current iteration, giving one branch per input branch.
    /// </summary>
    private static readonly GH_Path Root = new GH_Path(0);
    private readonly GH_Component component;

    public GH_DataAccess(GH_Component component) { this.component = component; }

    private List<IGH_Goo> Input(int index) =>
        index >= 0 && index < component.Params.Input.Count ? component.Params.Input[index].VolatileData.AllData(false) : new List<IGH_Goo>();

    private bool Cast<T>(IGH_Goo goo, out T value)
    {
        if (GH_Convert.TryCast(goo, out value)) return true;
        component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {goo.TypeName} to {typeof(T).Name}");
        return false;
    }

    /// <summary>
    /// This always reads the first item of the input, whatever the input's structure or access. In
    /// Grasshopper the item read is the one matched to the current iteration.
    /// </summary>
    public bool GetData<T>(int index, ref T destination)
    {
        var data = Input(index);
        if (data.Count == 0 || data[0] == null || !Cast(data[0], out T value)) return false;
        destination = value;
        return true;
    }

    public bool GetDataList<T>(int index, List<T> list)
    {
        var data = Input(index);
        foreach (var goo in data)
            if (goo != null && Cast(goo, out T value))
                list.Add(value);
        return data.Count > 0;
    }

    private IGH_Param Output(int index)
    {
        var param = index >= 0 && index < component.Params.Output.Count ? component.Params.Output[index] : null;
        param?.ClearData();
        return param;
    }

    private bool Add(IGH_Param param, GH_Path path, object data)
    {
        if (param.AddVolatileData(path, 0, data)) return true;
        component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Output {param.NickName}: data conversion failed from {data.GetType().Name}");
        return false;
    }

    public bool SetData(int paramIndex, object data)
    {
        var param = Output(paramIndex);
        return param != null && Add(param, Root, data);
    }

    public bool SetDataList(int paramIndex, IEnumerable data)
    {
        var param = Output(paramIndex);
        if (param == null || data == null) return false;
        foreach (var item in data) Add(param, Root, item);
        return true;
    }

    public bool SetDataTree(int paramIndex, IGH_DataTree tree)
    {
        var param = Output(paramIndex);
        if (param == null || tree == null) return false;
        for (int b = 0; b < tree.BranchCount; b++)
        {
            param.VolatileData.EnsurePath(tree.Path(b));
            foreach (var item in tree.Branch(b))
                Add(param, tree.Path(b), item);
        }
        return true;
    }
}
