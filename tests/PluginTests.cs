/*
 * Drives each LibraGH component through a real Grasshopper document and checks its outputs,
 * runtime errors and preview draw calls. Add wires sources to inputs by position and then places
 * the object, Val attaches internalized values, and Solve runs a solution. Data, Item, Errors and
 * Drawn read the results back. Grow chains the four rule components, Construct Policy and Apply
 * Transformation: it solves once so the helper slider and value lists exist and the variable
 * inputs take their shape, then sets values and double-clicks. Tests that save and reopen a file
 * replace doc, so every helper after that acts on the reopened document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using LibraGH.Integration;
using LibraLib;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Xunit;

namespace LibraGH.Tests;

/// <summary>
/// The plug-in's jobs, each driven on a stand-in document as Grasshopper would: components are
/// dropped on the canvas, wired, given values, solved, and their outputs, messages and preview read.
/// </summary>
public class PluginTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every fact starts from its own empty document;
    /// the field is reassigned by the tests that reopen a saved file.
    /// </summary>
    GH_Document doc = new GH_Document();

    /// <summary>
    /// Code that reaches the document through the active canvas now sees the same document the
    /// tests add to and read from.
    /// </summary>
    public PluginTests() { Instances.ActiveCanvas.Document = doc; }

    // ---- helpers -------------------------------------------------------------------------

    static Point3d P(double x, double y) => new Point3d(x, y, 0);
    /// <summary>
    /// A force is a line from its point of application along its vector; F(2, 5, 1, 0) runs from
    /// (2,5) to (3,5), so its magnitude is 1.
    /// </summary>
    static Line F(double x, double y, double fx, double fy) => new Line(P(x, y), new Vector3d(fx, fy, 0));

    /// <summary>
    /// Takes flat x,y pairs; an odd trailing value is dropped by the integer division, and calling
    /// it with no values throws at pts[0].
    /// </summary>
    static Curve Poly(params double[] xy)
    {
        // Pair i is read from xy[2i] and xy[2i+1]; Poly(0, 0, 10, 0) gives the points (0,0) and
        // (10,0).
        var pts = Enumerable.Range(0, xy.Length / 2).Select(i => P(xy[2 * i], xy[2 * i + 1])).ToList();
        // Repeating the first point makes the polyline end where it starts, so three pairs already
        // give a closed triangle.
        pts.Add(pts[0]);
        return new PolylineCurve(pts);
    }

    /// <summary>
    /// A 10 by 10 square from the origin; every force used by Opposed and Loads lies inside it, at
    /// y = 5 with x between 2 and 8.
    /// </summary>
    static Curve Square() => Poly(0, 0, 10, 0, 10, 10, 0, 10);

    /// <summary>A parameter that passes on one empty item, as Grasshopper does for a value it cannot convert.</summary>
    class EmptyItem : Param_Integer
    {
        /// <summary>
        /// After ClearData, adding null on path {0} leaves one branch holding one null item rather
        /// than no data, so the downstream component actually runs on an empty value.
        /// </summary>
        public override void CollectData() { ClearData(); VolatileData.Add(null, new GH_Path(0)); }
    }

    /// <summary>Wires the sources (null = none) to the inputs in order, then drops the object on the
    /// canvas, so inputs left free get the helpers (sliders, value lists) the component adds.</summary>
    T Add<T>(T obj, params IGH_Param[] sources) where T : IGH_DocumentObject
    {
        // Only components take sources; for a bare parameter the array is ignored. Source i goes
        // to input i, so a null keeps later positions aligned while leaving that input free, as
        // input 0 of Construct Policy is in Grow.
        if (obj is GH_Component c)
            for (int i = 0; i < sources.Length; i++)
                if (sources[i] != null) c.Params.Input[i].AddSource(sources[i]);
        // The false flag only adds the object and solves nothing; each test triggers computation
        // explicitly through Solve.
        doc.AddObject(obj, false);
        return obj;
    }

    /// <summary>A floating parameter holding the values (internalized data), on the canvas.</summary>
    IGH_Param Val<G>(GH_PersistentParam<G> param, params object[] values) where G : class, IGH_Goo
    {
        // Each value becomes one persistent item. The values are typed as object, so a test can
        // feed a foreign type, such as a string into a model input, to provoke the component's
        // error.
        param.SetPersistentData(values);
        return Add(param);
    }

    /// <summary>Sets the persistent data of a component's (variable) input.</summary>
    static void Set(GH_Component c, int input, params object[] values) =>
        c.Params.Input[input].GetType().GetMethod("SetPersistentData").Invoke(c.Params.Input[input], new object[] { values });

    /// <summary>Selects an item of the value list the component placed on an input.</summary>
    static void Pick(GH_Component c, int input, int item) => ((GH_ValueList)c.Params.Input[input].Sources[0]).SelectItem(item);

    /// <summary>
    /// Passing false expires nothing extra: objects added or changed since the last call are
    /// computed and the rest keep their data.
    /// </summary>
    void Solve() => doc.NewSolution(false);

    /// <summary>
    /// Returns the output parameter so it can serve directly as a source for the next component.
    /// </summary>
    static IGH_Param O(GH_Component c, int output = 0) => c.Params.Output[output];

    /// <summary>
    /// Flattens all branches in order, skipping nulls. Wrapped plug-in objects are unwrapped, and
    /// other goo give their ScriptVariable (a GH_Number gives a double), so assertions compare
    /// plain values.
    /// </summary>
    static List<object> Data(GH_Component c, int output = 0) =>
        c.Params.Output[output].VolatileData.AllData(true).Select(g => g is GH_ObjectWrapper w ? w.Value : g.ScriptVariable()).ToList();

    /// <summary>
    /// Single throws unless there is exactly one item, so Item also checks the count; the cast
    /// throws if the stored type differs, for example an int read as double.
    /// </summary>
    static T Item<T>(GH_Component c, int output = 0) => (T)Data(c, output).Single();

    /// <summary>
    /// An empty result means the component raised no error-level message, which is what
    /// MistakesAreReported rules out.
    /// </summary>
    static string Errors(IGH_ActiveObject c) => string.Join("|", c.RuntimeMessages(GH_RuntimeMessageLevel.Error));

    static List<DrawCall> Drawn(GH_Component c)
    {
        // Calls collects one record per draw call, with its kind, colour, thickness and geometry,
        // which the tests filter and count.
        var pipeline = new DisplayPipeline();
        // Only the wire pass is drawn, so anything a component paints in its mesh pass does not
        // show up here.
        c.DrawViewportWires(new GH_PreviewArgs(pipeline));
        return pipeline.Calls;
    }

    static void Click(GH_Component c, double fromBottom, int clicks)
    {
        // Bounds are in canvas units; the press lands at the horizontal centre, fromBottom units
        // above the lower edge.
        var b = c.Attributes.Bounds;
        // No canvas is passed, only a left-button event; two clicks at 16 units up is what Grow's
        // summary calls pressing Run.
        c.Attributes.RespondToMouseDown(null, new GH_CanvasMouseEvent(new PointF(b.X + b.Width / 2, b.Bottom - (float)fromBottom), MouseButtons.Left, clicks));
    }

    /// <summary>The context menu entry with that text (searched in sub-menus too).</summary>
    static ToolStripMenuItem Menu(GH_Component c, string text)
    {
        // A fresh menu is built on every call, so toggled state has to live in the component, not
        // in the menu.
        var menu = new ToolStripDropDownMenu();
        c.AppendAdditionalMenuItems(menu);
        // Single throws if no item in the menu's item list has that text, or if more than one
        // does.
        return menu.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
    }

    /// <summary>
    /// Wires the region curves into Construct Domain; with no curves the parameter holds no data,
    /// which the domain mistake case relies on.
    /// </summary>
    ConstructDomain Domain(params Curve[] regions) => Add(new ConstructDomain(), Val(new Param_Curve(), regions));

    /// <summary>
    /// Forces are cast to object because Val takes an object array; the domain is always Square.
    /// </summary>
    BuildModel Build(params Line[] forces) => Add(new BuildModel(), O(Domain(Square())), Val(new Param_Line(), forces.Cast<object>().ToArray()));

    /// <summary>Two equal forces on one line pointing at each other.</summary>
    BuildModel Opposed() => Build(F(2, 5, 1, 0), F(8, 5, -1, 0));

    /// <summary>Two downward loads.</summary>
    BuildModel Loads() => Build(F(3, 5, 0, -1), F(7, 5, 0, -1));

    /// <summary>The four rule components (force_set selection of the given type, the node rule),
    /// Construct Policy and Apply Transformation with Run pressed.</summary>
    ApplyTransformation Grow(BuildModel model, int type, int nodeRule, int iterations = 1)
    {
        // The force-selection rule's value lists: input 0 gets item 2 (the force_set selection)
        // and input 1 gets the caller's type.
        var fs = Add(new ConstructRuleForceSelection());
        Pick(fs, 0, 2);
        Pick(fs, 1, type);
        // Input 0's value list chooses the node placement rule by index.
        var np = Add(new ConstructNodePlacementRule());
        Pick(np, 0, nodeRule);
        var fi = Add(new ConstructRuleForceIndeterminacies());
        var ct = Add(new ConstructTransformationConstraints());
        // Rules go into policy inputs 1 to 4 in order; input 0 stays free so the component adds
        // its own helper there.
        var policy = Add(new ConstructPolicy(), null, O(fs), O(np), O(fi), O(ct));
        // Input 0 (iterations) is left free so it gets the slider that is set on the next line;
        // input 1 takes the model and input 2 the policy.
        var apply = Add(new ApplyTransformation(), null, O(model), O(policy));
        ((GH_NumberSlider)apply.Params.Input[0].Sources[0]).SetSliderValue(iterations);
        // This first solve creates the helpers and reshapes the variable inputs of fi and ct, so
        // the Set calls below write into inputs that exist.
        Solve();
        Set(fi, 1, 1);
        Set(fi, 2, 0.0);
        Set(ct, 1, 0.0);
        Set(ct, 2, 100.0);
        // The double-click happens after all values are set, so Apply Transformation runs with the
        // finished policy.
        Click(apply, 16, 2);
        return apply;
    }

    // ---- jobs ----------------------------------------------------------------------------

    [Fact]
    public void LibraryLoads()
    {
        // Creating the info object checks that the assembly's plug-in description loads and
        // reports its name.
        var info = new LibraGHInfo();
        Assert.Equal("LibraGH", info.Name);
        // Takes every concrete document object in the assembly; each needs a parameterless
        // constructor, or CreateInstance throws.
        var types = typeof(LibraGHInfo).Assembly.GetTypes().Where(t => typeof(GH_DocumentObject).IsAssignableFrom(t) && !t.IsAbstract).ToList();
        var objects = types.Select(t => (GH_DocumentObject)Activator.CreateInstance(t)).ToList();
        // 28 is the number of such types; adding or removing a component or parameter changes it.
        Assert.Equal(28, objects.Count);
        // CreateAttributes is called only to show that building each object's attributes does not
        // throw.
        Assert.All(objects, o => { Assert.Equal("LibraGH", o.Category); Assert.NotNull(o.Icon_24x24); o.CreateAttributes(); });
        // The distinct count equals the object count only if no two objects share a ComponentGuid.
        Assert.Equal(objects.Count, objects.Select(o => o.ComponentGuid).Distinct().Count());
    }

    [Fact]
    public void ConstructDomain()
    {
        // A square and a triangle closed by Poly give two flat regions.
        var domain = Domain(Square(), Poly(20, 0, 30, 0, 30, 10));
        Solve();
        var d = Item<Domain>(domain);
        Assert.Equal(2, d.FlatRegionsIn.Length);
        Assert.True(d.IsPtInside(P(5, 5), true));
        // Both regions are made of straight segments, so the message reports zero curved segments.
        Assert.EndsWith("0x curved segment(s)", domain.Message);
    }

    [Fact]
    public void DeconstructDomain()
    {
        // With a single square region, output 4 holds one item and output 0 none.
        var de = Add(new DeconstructDomain(), O(Domain(Square())));
        Solve();
        Assert.Single(Data(de, 4));
        Assert.Empty(Data(de, 0));
    }

    [Fact]
    public void VisualizeDomain()
    {
        var viz = Add(new VisualizeDomain(), O(Domain(Square())));
        Solve();
        var calls = Drawn(viz);
        Assert.Contains(calls, c => c.Kind == "DrawHatch");
        // The outline is drawn as a curve with thickness 2, on top of a hatch.
        Assert.Contains(calls, c => c.Kind == "DrawCurve" && c.Thickness == 2);
    }

    [Fact]
    public void CurveConvexity()
    {
        var convex = Add(new CurveConvexity(), Val(new Param_Curve(), Square()));
        // The vertex (5,5) dents the square inward, so this outline is not convex.
        var notConvex = Add(new CurveConvexity(), Val(new Param_Curve(), Poly(0, 0, 10, 0, 10, 10, 5, 5, 0, 10)));
        Solve();
        Assert.True(Item<bool>(convex));
        Assert.False(Item<bool>(notConvex));
    }

    [Fact]
    public void BuildModel()
    {
        // Two forces give two nodes and two interim forces; the preview draws four arrowheads for
        // them.
        var build = Opposed();
        Solve();
        var model = Item<Model>(build);
        Assert.Equal(2, model.Nodes.Count);
        Assert.Equal(2, model.NumberInterimForces);
        Assert.Equal(4, Drawn(build).Count(c => c.Kind == "DrawArrowHead"));
    }

    [Fact]
    public void InternalizedModelSurvivesSaveAndReopen()
    {
        var param = Add(new ModelParam());
        param.AddSource(O(Opposed()));
        Solve();
        // InternalizeData copies the current data into the parameter and drops its source, as the
        // SourceCount check after reopening confirms.
        param.InternalizeData();
        Add(new ModelMetrics(), param);
        // GetTempFileName creates an empty file, which SaveQuiet then overwrites with the
        // document.
        string path = Path.GetTempFileName();
        new GH_DocumentIO(doc).SaveQuiet(path);

        var io = new GH_DocumentIO();
        Assert.True(io.Open(path));
        // The canvas and the field both switch to the reopened document, so Solve and the lookups
        // below act on it.
        Instances.ActiveCanvas.Document = doc = io.Document;
        Solve();
        Assert.Equal(0, doc.Objects.OfType<ModelParam>().Single().SourceCount);
        var metrics = doc.Objects.OfType<ModelMetrics>().Single();
        // Outputs 3 and 5 both report 2, the counts the model had before saving.
        Assert.Equal(2, Item<int>(metrics, 3));
        Assert.Equal(2, Item<int>(metrics, 5));
    }

    [Fact]
    public void DeconstructModel()
    {
        var de = Add(new DeconstructModel(), O(Opposed()));
        Solve();
        Assert.Equal(2, Data(de, 0).Count);
        Assert.Equal(4, Data(de, 1).Count);
        Assert.Empty(Data(de, 2));

        // A string where a model is expected must produce the exact error text checked below.
        var notAModel = Add(new DeconstructModel(), Val(new Param_String(), "no model"));
        Solve();
        Assert.Equal("The model input is not valid.", Errors(notAModel));
    }

    [Fact]
    public void ModelMetrics()
    {
        // One iteration of Grow on Opposed closes the two forces with one bar.
        var metrics = Add(new ModelMetrics(), O(Grow(Opposed(), 1, 0)));
        Solve();
        Assert.Contains("# of bars: 1", Item<string>(metrics));
        // Output 1 is 6: the bar runs from (2,5) to (8,5).
        Assert.Equal(6.0, Item<double>(metrics, 1), 6);
        // No interim forces remain once the bar is placed.
        Assert.Equal(0, Item<int>(metrics, 5));
    }

    [Fact]
    public void ModelSpiderGraph()
    {
        var spider = Add(new ModelSpiderGraph(), O(Grow(Opposed(), 1, 0)));
        Solve();
        Assert.Equal(13, Data(spider, 0).Count);
        Assert.Equal(16, Data(spider, 2).Count);
        Assert.Equal(16, Drawn(spider).Count(c => c.Kind == "Draw3dText"));
    }

    [Fact]
    public void ModelNetwork()
    {
        var net = Add(new ModelAsNetwork(), O(Grow(Opposed(), 1, 0)));
        Solve();
        // Output 1 lists one value per force, 1 and 1.
        Assert.Equal(new object[] { 1, 1 }, Data(net, 1));
        Assert.Equal(2, net.Params.Output[4].VolatileData.BranchCount);
        // 6 is again the bar length, from x = 2 to x = 8.
        Assert.Equal(6.0, Item<double>(net, 3), 6);
        Assert.False(string.IsNullOrEmpty(Item<string>(net, 15)));
    }

    [Fact]
    public void ModelEquilibriumAnalysis()
    {
        var apply = Grow(Opposed(), 1, 0);
        var eq = Add(new ModelEquilibriumAnalysis(), O(apply));
        Solve();
        // The reported force equals the bar's own magnitude, which is 1, the size of each unit
        // force from F.
        Assert.Equal(Item<Model>(apply).Bars[0].ForceMagnitude, Item<double>(eq, 1), 6);
        Assert.Equal(1.0, Item<double>(eq, 1), 6);
    }

    [Fact]
    public void ModelGeometry()
    {
        var apply = Grow(Opposed(), 1, 0);
        var plain = Add(new ModelGeometry(), O(apply));
        // The plane passes through the origin with the X axis as normal, so it is the YZ plane and
        // mirrors x to −x.
        var mirrored = Add(new ModelGeometry(), O(apply), Val(new Param_Plane(), new Plane(P(0, 0), Vector3d.XAxis)));
        Solve();
        Assert.Single(Data(plain, 3));
        Assert.Empty(Data(plain, 4));
        Assert.Equal(2, Data(mirrored, 3).Count);
        // Mirroring the bar from x = 2 to 8 gives one ending at x = −2, which this finds among
        // output 3's two curves.
        Assert.Contains(Data(mirrored, 3).Cast<Curve>(), c => Math.Abs(c.PointAtStart.X + 2) < 1e-9 || Math.Abs(c.PointAtEnd.X + 2) < 1e-9);
        // Output 0 holds two circles of radius 0.25.
        Assert.Equal(2, Data(plain, 0).OfType<Circle>().Count(c => Math.Abs(c.Radius - 0.25) < 1e-9));
        Assert.Equal(2, Data(plain, 1).Count);
    }

    [Fact]
    public void ModelConstruct()
    {
        var ct = Add(new ConstructTransformationConstraints());
        // Picking item 1 turns input 1 into predefinedLengths once solved, so the Set below fills
        // the reshaped input.
        Pick(ct, 0, 1);
        Solve();
        Set(ct, 1, 6.0, 3.0);
        var apply = Grow(Opposed(), 1, 0);
        var construct = Add(new ModelConstruct(), O(apply), O(ct));
        // A string instead of a constraint has to raise the error checked at the end.
        var noConstraint = Add(new ModelConstruct(), O(apply), Val(new Param_String(), "x"));
        Solve();
        Assert.Single(Data(construct, 1));
        Assert.Equal(1.0, Item<double>(construct, 2));
        Assert.Equal("The transformation constraint is not valid.", Errors(noConstraint));
    }

    [Fact]
    public void ModelHistory()
    {
        // Loads, with type 0, node rule 5 and two iterations, leaves a history whose output 6 has
        // two items and output 8 two branches.
        var history = Add(new ModelHistory(), O(Grow(Loads(), 0, 5, 2)));
        Solve();
        Assert.Equal(2, Data(history, 6).Count);
        Assert.Equal(2, history.Params.Output[8].VolatileData.BranchCount);
        Assert.All(Data(history, 5), s => Assert.IsType<ForceSet>(s));
    }

    [Fact]
    public void ModelUndo()
    {
        var apply = Grow(Loads(), 0, 5, 2);
        // Undoing one of two steps returns the model after the first step.
        var undo = Add(new ModelUndo(), O(apply), Val(new Param_Integer(), 1));
        Solve();
        var two = Item<Model>(apply);
        var one = Item<Model>(undo);
        Assert.Equal(2, two.NumberBars);
        Assert.Equal(1, one.NumberBars);
        Assert.Equal(1, one.NumberInterimForces);
        // The remaining bar is the same one the first step placed, with the same midpoint.
        Assert.Equal(two.Bars[0].MidPoint, one.Bars[0].MidPoint);
        // The message reports how many steps can be undone, two here.
        Assert.Contains("max Undo(s): 2", undo.Message);
    }

    [Fact]
    public void SelectNode()
    {
        var build = Opposed();
        var all = Add(new SelectNode(), O(build));
        var byId = Add(new SelectNode(), O(build), Val(new Param_Integer(), 1));
        // A number browses the nodes and an integer selects one by id; both 1 and 1.0 pick the
        // node at (8,5).
        var browse = Add(new SelectNode(), O(build), Val(new Param_Number(), 1.0));
        // The text "0" selects the node at (2,5).
        var byText = Add(new SelectNode(), O(build), Val(new Param_String(), "0"));
        Solve();
        Assert.Equal(2, Data(all).Count);
        Assert.Equal(P(8, 5), Item<Point3d>(byId, 2));
        Assert.Equal(P(8, 5), Item<Point3d>(browse, 2));
        Assert.Equal(P(2, 5), Item<Point3d>(byText, 2));
        var dot = Drawn(byId).Single();
        Assert.Equal("DrawDot", dot.Kind);
        Assert.Equal(PainterModel.Highlight_Color, dot.Color);
        // The dot's two colours must differ.
        Assert.NotEqual(dot.Colors[0], dot.Colors[1]);
    }

    [Fact]
    public void SelectBar()
    {
        var apply = Grow(Opposed(), 1, 0);
        var select = Add(new SelectBar(), O(apply), Val(new Param_Integer(), 0));
        // Selecting by the bar object from Deconstruct Model's output 2 yields exactly one item.
        var byObject = Add(new SelectBar(), O(apply), O(Add(new DeconstructModel(), O(apply)), 2));
        Solve();
        // Output 4 is the bar length of 6, and output 5 the force of 1.
        Assert.Equal(6.0, Item<double>(select, 4), 6);
        Assert.Equal(1.0, Item<double>(select, 5), 6);
        Assert.Single(Data(byObject));
        var calls = Drawn(select);
        Assert.Contains(calls, c => c.Kind == "DrawLine" && c.Color == PainterModel.Highlight_Color);
        Assert.Contains(calls, c => c.Kind == "DrawDot" && ((TextDot)c.Geometry).Text == "0");
    }

    [Fact]
    public void SelectForce()
    {
        var build = Opposed();
        var select = Add(new SelectForce(), O(build), Val(new Param_Integer(), 1));
        var browse = Add(new SelectForce(), O(build), Val(new Param_Number(), 0.0));
        Solve();
        // Force 1 is the one at (8,5), pointing in −X; browsing with 0.0 reaches force 0 at (2,5).
        Assert.Equal(P(8, 5), Item<Node>(select, 2).Coord);
        Assert.Equal(-Vector3d.XAxis, Item<Vector3d>(select, 3));
        Assert.Equal(P(2, 5), Item<Node>(browse, 2).Coord);
        Assert.Contains(Drawn(select), c => c.Kind == "DrawArrowHead" && c.Color == PainterModel.Highlight_Color);
    }

    [Fact]
    public void SelectBarAndReplace()
    {
        var apply = Grow(Opposed(), 1, 0);
        // With index 0 the bar is removed, and its two forces return as interim forces; with no
        // index the model keeps its one bar.
        var replace = Add(new DeconstructBar(), O(apply), Val(new Param_Integer(), 0));
        var unchanged = Add(new DeconstructBar(), O(apply));
        Solve();
        var model = Item<Model>(replace);
        Assert.Equal(0, model.NumberBars);
        Assert.Equal(2, model.NumberInterimForces);
        Assert.Equal(1, Item<Model>(unchanged).NumberBars);
        // Two dots are drawn.
        Assert.Equal(2, Drawn(replace).Count(c => c.Kind == "DrawDot"));
    }

    [Fact]
    public void InsertNode()
    {
        // A plane at (5,2) places a third node between the forces.
        var insert = Add(new NodeInsertion(), O(Opposed()), Val(new Param_Plane(), new Plane(P(5, 2), Vector3d.ZAxis)));
        Solve();
        var model = Item<Model>(insert);
        Assert.Equal(3, model.Nodes.Count);
        Assert.Equal(5, model.NumberInterimForces);
        // Temp[2] is the force with magnitude 0.5.
        Assert.Equal(0.5, model.GetForce(model.Temp[2]).Magnitude, 6);
    }

    [Fact]
    public void RuleComponentsReshapeTheirInputs()
    {
        var fs = Add(new ConstructRuleForceSelection());
        var np = Add(new ConstructNodePlacementRule());
        var fi = Add(new ConstructRuleForceIndeterminacies());
        var ct = Add(new ConstructTransformationConstraints());
        Solve();
        // Before any pick, input 4 of the force selection is named Seed and the node placement
        // rule has two inputs.
        Assert.Equal("Seed", fs.Params.Input[4].NickName);
        Assert.Equal(2, np.Params.Input.Count);
        Assert.IsType<NodePlacement>(Data(np).Single());
        Assert.Equal(new[] { "index", "Seed", "Absolute" }, fi.Params.Input.Select(p => p.NickName));
        Assert.Equal(new[] { "index", "minLength", "maxLength" }, ct.Params.Input.Select(p => p.NickName));

        // Picking item 1 (item 2 for node placement) and solving rebuilds each component's
        // variable inputs.
        Pick(fs, 0, 1);
        Pick(np, 0, 2);
        Pick(fi, 0, 1);
        Pick(ct, 0, 1);
        Solve();
        Assert.Equal("Point", fs.Params.Input[4].NickName);
        Assert.Equal("t", np.Params.Input[2].NickName);
        Assert.IsType<GalapagosComponents.GalapagosGeneListObject>(fi.Params.Input[1]);
        Assert.Equal("predefinedLengths", ct.Params.Input[1].NickName);

        // Two t values give two placements, and five indeterminacy values give two rules.
        Set(np, 2, 0.2, 0.8);
        Set(fi, 1, 1.0, -1.0, 2.0, -2.0, 3.0);
        Solve();
        Assert.Equal(2, Data(np).Count);
        Assert.Equal(2, Data(fi).Count);
        Assert.IsType<ForceSelection>(Data(fs).Single());
    }

    [Fact]
    public void RuleInputsThatNameNoRule()
    {
        // The empty item from EmptyItem must be rejected, not treated as rule 0.
        var empty = Add(new ConstructRuleForceIndeterminacies(), Add(new EmptyItem()));
        // Index 2 is past the last constraint, so the component reports an error.
        var pastTheLast = Add(new ConstructTransformationConstraints(), Val(new Param_Integer(), 2));
        // An unfilled boolean on input 3 still yields a selection, using a default flip.
        var noFlip = Add(new ConstructRuleForceSelection(), Val(new Param_Integer(), 2), null, null, Add(new Param_Boolean()));
        Solve();
        Assert.Equal("The force indeterminacies rule is not valid.", Errors(empty));
        Assert.Equal("The transformation constraint is not valid.", Errors(pastTheLast));
        Assert.IsType<ForceSelection>(Data(noFlip).Single());
    }

    [Fact]
    public void ConstructPolicy()
    {
        // −1 and 1 give Convergent and Divergent; they are ordered by enum value before comparing.
        var policy = Add(new ConstructPolicy(), Val(new Param_Integer(), -1, 1),
            Val(new Param_GenericObject(), new ForceSelection(ForceSelectionRule.force_set, ForceSetType.Binomial, TopologicalConfiguration.Inbetween, false)),
            Val(new Param_GenericObject(), new NodePlacement(NodePlacementRule.Random)),
            Val(new Param_GenericObject(), new ForceIndeterminacies(0.0, 0.0)));
        Solve();
        var policies = Data(policy).Cast<Policy>().ToList();
        Assert.Equal(new[] { EntropyRate.Convergent, EntropyRate.Divergent }, policies.Select(p => p.entR).OrderBy(r => r).ToArray());

        // Nulls leave inputs 1 and 2 free; both rules then default to Random.
        var defaults = Add(new ConstructPolicy(), Val(new Param_Integer(), 1), null, null, Val(new Param_GenericObject(), new ForceIndeterminacies(0.0, 0.0)));
        Solve();
        Assert.Equal(NodePlacementRule.Random, Item<Policy>(defaults).nodeP.nodePlacementRule);
        Assert.Equal(ForceSelectionRule.Random, Item<Policy>(defaults).forceS.forceSelectionRule);
    }

    [Fact]
    public void ApplyTransformation()
    {
        var apply = Grow(Opposed(), 1, 0);
        var model = Item<Model>(apply);
        Assert.Equal(1, model.NumberBars);
        Assert.True(model.Bars[0].IsInCompression);
        // The bar uses up both interim forces, so none remain.
        Assert.Equal(0, model.NumberInterimForces);
        Assert.Equal("", Errors(apply));
        // Three lines are drawn in the wire pass.
        Assert.Equal(3, Drawn(apply).Count(c => c.Kind == "DrawLine"));
        var pipeline = new DisplayPipeline();
        apply.DrawViewportWires(new GH_PreviewArgs(pipeline));
        Assert.Equal(DepthMode.Neutral, pipeline.DepthMode);

        // Reuses apply's model and policy sources, with −1 iterations, which must produce the
        // iterations error.
        var minusOne = Add(new ApplyTransformation(), Val(new Param_Integer(), -1), apply.Params.Input[1].Sources[0], apply.Params.Input[2].Sources[0]);
        // Set to the value the Run click in Grow leaves; SettingsAreSavedWithTheDocument reads it
        // back as true after reopening.
        minusOne.toggleDataSource = true;
        Solve();
        Assert.Equal("The number of iterations is not valid.", Errors(minusOne));

        // The canvas draws wires, then objects: the body is teal and the Done button shows on it.
        var b = apply.Attributes.Bounds;
        // One extra pixel each way keeps the bottom and right edges inside the bitmap.
        using var bitmap = new Bitmap((int)b.Width + 1, (int)b.Height + 1);
        using (var graphics = Graphics.FromImage(bitmap))
        {
            // Shifting by the bounds' corner puts the object's top-left at the bitmap origin.
            graphics.TranslateTransform(-b.X, -b.Y);
            var canvas = new GH_Canvas { Graphics = graphics };
            apply.Attributes.RenderToCanvas(canvas, GH_CanvasChannel.Wires);
            apply.Attributes.RenderToCanvas(canvas, GH_CanvasChannel.Objects);
        }
        Assert.Equal(Color.FromArgb(115, 173, 175).ToArgb(), bitmap.GetPixel((int)b.Width / 2, 10).ToArgb());
        // This probe sits 16 units above the bottom, the same spot Click presses.
        Assert.Equal(GH_Skin.palette_white_standard.Fill.ToArgb(), bitmap.GetPixel(8, (int)b.Height - 16).ToArgb());

        // The menu toggle adds a dot labelled "0" for the bar.
        Menu(apply, "Show Bar Labels").PerformClick();
        Assert.Contains(Drawn(apply), c => c.Kind == "DrawDot" && ((TextDot)c.Geometry).Text == "0");

        // A second double-click at the same spot clears the output and shows the input forces
        // again; Build Model keeps its two interim forces.
        Click(apply, 16, 2);
        Assert.Null(Data(apply).SingleOrDefault());
        Assert.Equal(2, Item<Model>((GH_Component)doc.Objects.OfType<BuildModel>().Single()).NumberInterimForces);
        Assert.Contains(Drawn(apply), c => c.Kind == "DrawArrowHead");
    }

    [Fact]
    public void ForceSetDomains()
    {
        var build = Loads();
        var history = Add(new ModelHistory(), O(Grow(Loads(), 0, 5)), Val(new Param_Integer(), 1));
        // Input 0 is left free for the value list; input 1 takes the separate Loads model and
        // input 2 the force sets from the history's output 5.
        var fsd = Add(new ForceSetDomains(), null, O(build), O(history, 5));
        Pick(fsd, 0, 1);
        Solve();
        Assert.True(Item<bool>(fsd));
        Assert.IsType<Domain>(Data(fsd, 1).Single());
        Assert.Empty(Drawn(fsd));

        // Clicks at two heights on the body turn on the preview; the first shows curves with
        // thickness 3.
        Click(fsd, 78, 1);
        Assert.Contains(Drawn(fsd), c => c.Kind == "DrawCurve" && c.Thickness == 3);
        Click(fsd, 47, 1);
        Assert.True(Drawn(fsd).Count > 1);

        var item = Menu(fsd, "Segment thickness (as integer)");
        // Entry 1 applies the value typed in entry 0; with nothing typed the thickness stays 3.
        item.DropDownItems[1].PerformClick();
        Assert.All(Drawn(fsd).Where(c => c.Kind == "DrawCurve" && c.Geometry is LineCurve), c => Assert.Equal(3, c.Thickness));
        ((ToolStripTextBox)item.DropDownItems[0]).Text = "7";
        item.DropDownItems[1].PerformClick();
        Assert.All(Drawn(fsd).Where(c => c.Kind == "DrawCurve" && c.Geometry is LineCurve), c => Assert.Equal(7, c.Thickness));

        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // de-DE reads a comma as the decimal mark. The expected thickness of 5 means "4.6" is read
        // with a point as decimal mark and rounded.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        ((ToolStripTextBox)item.DropDownItems[0]).Text = "4.6";
        item.DropDownItems[1].PerformClick();
        // The culture is restored before asserting, so a failed assertion cannot leave de-DE on
        // the thread.
        System.Globalization.CultureInfo.CurrentCulture = culture;
        Assert.All(Drawn(fsd).Where(c => c.Kind == "DrawCurve" && c.Geometry is LineCurve), c => Assert.Equal(5, c.Thickness));
    }

    [Fact]
    public void AutomaticPlacement()
    {
        var auto = Add(new AutomaticPlacement());
        // The component places a button on its input 0; nothing is created while the button is up.
        var button = (GH_ButtonObject)auto.Params.Input[0].Sources[0];
        Solve();
        Assert.Empty(doc.Objects.OfType<ApplyTransformation>());
        // Solving with the button down builds the chain; releasing it afterwards keeps later
        // solves from repeating that.
        button.ButtonDown = true;
        Solve();
        button.ButtonDown = false;
        var apply = doc.Objects.OfType<ApplyTransformation>().Single();
        var policy = doc.Objects.OfType<ConstructPolicy>().Single();
        Assert.Same(O(policy), apply.Params.Input[2].Sources.Single());
        // Four of the policy's inputs after the first are each wired to one source, and the policy
        // is added to a group.
        Assert.Equal(4, policy.Params.Input.Skip(1).Count(p => p.SourceCount == 1));
        Assert.Contains(policy.InstanceGuid, doc.Objects.OfType<GH_Group>().Single().ObjectIDs);
    }

    [Fact]
    public void SettingsAreSavedWithTheDocument()
    {
        var apply = Grow(Opposed(), 1, 0);
        // The label toggles are switched off before saving; after reopening, neither component
        // draws dots.
        Menu(apply, "Show Node Labels").PerformClick();
        var node = Add(new SelectNode(), O(apply));
        Menu(node, "Show Node Labels").PerformClick();
        string path = Path.GetTempFileName();
        new GH_DocumentIO(doc).SaveQuiet(path);

        var io = new GH_DocumentIO();
        io.Open(path);
        Instances.ActiveCanvas.Document = doc = io.Document;
        Solve();
        apply = doc.Objects.OfType<ApplyTransformation>().Single();
        // Reopening keeps the Run state and the one-bar model.
        Assert.True(apply.toggleDataSource);
        Assert.Equal(1, Item<Model>(apply).NumberBars);
        Assert.DoesNotContain(Drawn(apply), c => c.Kind == "DrawDot");
        Assert.Empty(Drawn(doc.Objects.OfType<SelectNode>().Single()));
    }

    [Fact]
    public void Baking()
    {
        var build = Opposed();
        var viz = Add(new VisualizeDomain(), O(doc.Objects.OfType<ConstructDomain>().Single()));
        Solve();
        var ids = new List<Guid>();
        build.BakeGeometry(RhinoDoc.ActiveDoc, ids);
        // Opposed bakes six objects, two of them text dots; the first gets the force colour.
        Assert.Equal(6, ids.Count);
        Assert.Equal(2, ids.Count(id => RhinoDoc.ActiveDoc.Objects.Find(id).Geometry is TextDot));
        Assert.Equal(PainterModel.Force_Color, RhinoDoc.ActiveDoc.Objects.Find(ids[0]).Attributes.ObjectColor);
        ids.Clear();
        viz.BakeGeometry(RhinoDoc.ActiveDoc, ids);
        // The domain preview bakes its hatch too.
        Assert.Contains(ids, id => RhinoDoc.ActiveDoc.Objects.Find(id).Geometry is Hatch);
    }

    // ---- harmless mistakes, one per family -----------------------------------------------

    [Theory]
    [InlineData("domain")]
    [InlineData("build")]
    [InlineData("model")]
    [InlineData("rule")]
    [InlineData("policy")]
    [InlineData("apply")]
    [InlineData("select")]
    [InlineData("insert")]
    [InlineData("forceset")]
    public void MistakesAreReported(string family)
    {
        // A generic "x" stands where a policy or force set is expected.
        var any = Val(new Param_GenericObject(), "x");
        // Each family gets one input that is wrong: no regions, a force outside the square (x =
        // 12), a string as model, rule index 8, mismatched policy lists, −5 iterations, a bar
        // index on a model without bars, a plane outside the domain, and a bad force set.
        GH_Component c = family switch
        {
            "domain" => Add(new VisualizeDomain(), O(Domain())),
            "build" => Add(new BuildModel(), O(Domain(Square())), Val(new Param_Line(), F(12, 5, 1, 0))),
            "model" => Add(new ModelMetrics(), Val(new Param_String(), "no model")),
            "rule" => Add(new ConstructNodePlacementRule(), Val(new Param_Integer(), 8)),
            "policy" => Add(new ConstructPolicy(), Val(new Param_Integer(), -1, 0), Val(new Param_GenericObject(), 1, 2, 3), Val(new Param_GenericObject(), 1, 2), Val(new Param_GenericObject(), new ForceIndeterminacies(0.0, 0.0), new ForceIndeterminacies(0.0, 0.0))),
            "apply" => Add(new ApplyTransformation(), Val(new Param_Integer(), -5), O(Opposed()), any),
            "select" => Add(new SelectBar(), O(Opposed()), Val(new Param_Integer(), 0)),
            "insert" => Add(new NodeInsertion(), O(Opposed()), Val(new Param_Plane(), new Plane(P(15, 5), Vector3d.ZAxis))),
            _ => Add(new ForceSetDomains(), Val(new Param_Integer(), 5), O(Opposed()), any),
        };
        Solve();
        // Every case must raise at least one error-level message, not just warnings.
        Assert.NotEqual("", Errors(c));
    }
}
