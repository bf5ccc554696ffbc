// Stand-in for the host (Grasshopper): the objects of a document, their runtime messages,
// menus and serialization, and the plug-in's assembly information.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Kernel;

[Flags]
public enum GH_Exposure
{
    hidden = -1,
    primary = 2,
    secondary = 4,
    tertiary = 8,
    quarternary = 16,
    quinary = 32,
    senary = 64,
    septenary = 128,
    obscure = 65536
}

public enum GH_RuntimeMessageLevel { Blank, Remark, Warning, Error }
public enum GH_ParamAccess { item, list, tree }
public enum GH_ParamWireDisplay { @default, faint, hidden }
public enum GH_IconDisplayMode { application, name, icon }
public enum GH_GetterResult { success, cancel, accept }
public enum GH_ParameterSide { Input, Output }

public class GH_InstanceDescription
{
    public GH_InstanceDescription(string name, string nickname, string description, string category, string subcategory)
    {
        Name = name;
        NickName = nickname;
        Description = description;
        Category = category;
        SubCategory = subcategory;
    }
    public string Name { get; set; }
    public string NickName { get; set; }
    public string Description { get; set; }
    public string Category { get; set; }
    public string SubCategory { get; set; }
}

public interface IGH_DocumentObject
{
    string Name { get; set; }
    string NickName { get; set; }
    string Description { get; set; }
    string Category { get; set; }
    string SubCategory { get; set; }
    Guid InstanceGuid { get; }
    Guid ComponentGuid { get; }
    GH_Exposure Exposure { get; }
    IGH_Attributes Attributes { get; set; }
    void CreateAttributes();
    GH_Document OnPingDocument();
    void AddedToDocument(GH_Document document);
    void ExpireSolution(bool recompute);
    void AppendAdditionalMenuItems(ToolStripDropDown menu);
    bool Write(GH_IWriter writer);
    bool Read(GH_IReader reader);
}

public interface IGH_ActiveObject : IGH_DocumentObject
{
    bool Locked { get; set; }
    void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text);
    IList<string> RuntimeMessages(GH_RuntimeMessageLevel level);
    GH_RuntimeMessageLevel RuntimeMessageLevel { get; }
    void ClearRuntimeMessages();
    void ComputeData();
}

public abstract class GH_DocumentObject : IGH_DocumentObject
{
    protected IGH_Attributes m_attributes;
    internal GH_Document m_document;

    protected GH_DocumentObject(GH_InstanceDescription tag)
    {
        Name = tag.Name;
        NickName = tag.NickName;
        Description = tag.Description;
        Category = tag.Category;
        SubCategory = tag.SubCategory;
        InstanceGuid = Guid.NewGuid();
    }

    public string Name { get; set; }
    public string NickName { get; set; }
    public string Description { get; set; }
    public string Category { get; set; }
    public string SubCategory { get; set; }
    public Guid InstanceGuid { get; internal set; }
    /// <summary>
    /// This defaults to the type's GUID. In Grasshopper each object must supply its own fixed id by
    /// overriding it.
    /// </summary>
    public virtual Guid ComponentGuid => GetType().GUID;
    public virtual GH_Exposure Exposure => GH_Exposure.primary;
    protected virtual Bitmap Icon => null;
    public Bitmap Icon_24x24 => Icon;
    public GH_IconDisplayMode IconDisplayMode { get; set; } = GH_IconDisplayMode.application;
    public virtual IGH_Attributes Attributes { get => m_attributes; set => m_attributes = value; }

    public abstract void CreateAttributes();
    public virtual GH_Document OnPingDocument() => m_document;
    public virtual void AddedToDocument(GH_Document document) { }

    /// <summary>With recompute, the document this object belongs to solves again.</summary>
    public virtual void ExpireSolution(bool recompute)
    {
        // This only starts a new solution of the document. Grasshopper also clears the object's
        // data and expires every object downstream of it, even when recompute is false.
        if (recompute) OnPingDocument()?.NewSolution(false);
    }

    public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu) { }

    public virtual bool Write(GH_IWriter writer)
    {
        writer.SetGuid("InstanceGuid", InstanceGuid);
        writer.SetString("Name", Name);
        writer.SetString("NickName", NickName);
        writer.SetString("Description", Description);
        if (Attributes != null)
        {
            writer.SetDouble("PivotX", Attributes.Pivot.X);
            writer.SetDouble("PivotY", Attributes.Pivot.Y);
        }
        return true;
    }

    public virtual bool Read(GH_IReader reader)
    {
        InstanceGuid = reader.GetGuid("InstanceGuid");
        Name = reader.GetString("Name");
        NickName = reader.GetString("NickName");
        Description = reader.GetString("Description");
        if (Attributes != null && reader.ItemExists("PivotX"))
            Attributes.Pivot = new PointF((float)reader.GetDouble("PivotX"), (float)reader.GetDouble("PivotY"));
        return true;
    }

    public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text) => Menu_AppendItem(menu, text, null, true, false);

    public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked)
    {
        var item = new ToolStripMenuItem(text) { Enabled = enabled, Checked = @checked };
        if (click != null) item.Click += click;
        menu.Items.Add(item);
        return item;
    }

    public static bool Menu_AppendSeparator(ToolStrip menu)
    {
        menu.Items.Add(new ToolStripSeparator());
        return true;
    }

    /// <summary>Adds a text box and, after it, an "Apply" entry whose Click commits the box's text
    /// through textchanged.</summary>
    public static GH_MenuTextBox Menu_AppendTextItem(ToolStripDropDown menu, string text, GH_MenuTextBox.KeyDownEventHandler keydown, GH_MenuTextBox.TextChangedEventHandler textchanged, bool lockOnFocus)
    {
        var box = new GH_MenuTextBox(menu, text, lockOnFocus);
        if (keydown != null) box.KeyDown += keydown;
        if (textchanged != null) box.TextChanged += textchanged;
        // Grasshopper's text item adds no such Apply entry: only the text box goes into the menu,
        // and the handlers react to the box itself.
        var commit = new ToolStripMenuItem("Apply");
        commit.Click += (sender, e) => textchanged?.Invoke(box, box.Text);
        menu.Items.Add(commit);
        return box;
    }
}

public abstract class GH_ActiveObject : GH_DocumentObject, IGH_ActiveObject
{
    private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

    protected GH_ActiveObject(GH_InstanceDescription tag) : base(tag) { }

    public bool Locked { get; set; }

    public virtual void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
    {
        messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
    }

    public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => messages.Where(m => m.Key == level).Select(m => m.Value).ToList();

    public GH_RuntimeMessageLevel RuntimeMessageLevel => messages.Count == 0 ? GH_RuntimeMessageLevel.Blank : messages.Max(m => m.Key);

    public virtual void ClearRuntimeMessages() => messages.Clear();

    /// <summary>Called by the document once per solve, after every upstream object.</summary>
    public abstract void ComputeData();
}

public abstract class GH_AssemblyInfo
{
    public virtual string Name => null;
    public virtual string Version => null;
    public virtual Bitmap Icon => null;
    public virtual string Description => null;
    public virtual Guid Id => Guid.Empty;
    public virtual string AuthorName => null;
    public virtual string AuthorContact => null;
}

public interface IGH_PreviewArgs
{
    DisplayPipeline Display { get; }
}

public class GH_PreviewArgs : IGH_PreviewArgs
{
    public GH_PreviewArgs(DisplayPipeline display) { Display = display; }
    public DisplayPipeline Display { get; }
}

/// <summary>Goo that draws itself in the viewport preview.</summary>
public interface IGH_PreviewData
{
    BoundingBox ClippingBox { get; }
    void DrawViewportWires(GH_PreviewWireArgs args);
    void DrawViewportMeshes(GH_PreviewMeshArgs args);
}

public class GH_PreviewWireArgs
{
    public GH_PreviewWireArgs(DisplayPipeline pipeline, Color color, int thickness)
    {
        Pipeline = pipeline;
        Color = color;
        Thickness = thickness;
    }
    public DisplayPipeline Pipeline { get; }
    public Color Color { get; }
    public int Thickness { get; }
}

public class GH_PreviewMeshArgs
{
    public GH_PreviewMeshArgs(DisplayPipeline pipeline, DisplayMaterial material)
    {
        Pipeline = pipeline;
        Material = material;
    }
    public DisplayPipeline Pipeline { get; }
    public DisplayMaterial Material { get; }
}
