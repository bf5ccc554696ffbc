/*
 * Draws a model's metrics as a spider graph in a chosen plane and returns the graph lines, the
 * metrics polyline and the legend text. SolveInstance gathers the model and six layout inputs,
 * then flattens eight values from ModelMetrics into an array. It passes these, with per-metric
 * weights and the design domain's bounding-box diagonal, to SpiderGraph.BuildSpiderGraph. The
 * returned tuple is then turned into Rhino curves: each Item1 array becomes a polyline, each Item2
 * array becomes a line, and Item3 becomes the metrics polyline.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using GUI = Grasshopper.GUI;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using GeometryLib;
using LibraLib;
using LibraGH.Properties;

namespace LibraGH.Integration
{
  public class ModelSpiderGraph : BaseComponent
  {
    public ModelSpiderGraph() : base("Model Metrics (spider graph)", "ModelSpiderGraph", "The model metrics represented as spider graph", ComponentCategory.Model, GH_Exposure.quarternary, Resources.icon_spider_graph) { }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager) {
      pManager.AddGenericParameter("Model", "Model", "A model object", GH_ParamAccess.item);
      pManager.AddPlaneParameter("Plane", "GraphPlane", "The spider graph plane", GH_ParamAccess.item, Plane.WorldXY);
      // Weights has no default value, so when it is left unconnected SolveInstance fills it with
      // one weight per metric.
      pManager.AddNumberParameter("Weights", "GraphWeight", "The weight values for the spider graph", GH_ParamAccess.list);
      pManager.AddNumberParameter("Scale", "GraphScale", "Scale the spider graph", GH_ParamAccess.item, 1);
      pManager.AddNumberParameter("Height", "TextHeight", "Height; spider graph legend", GH_ParamAccess.item, 1.0);
      pManager.AddNumberParameter("VerticalDistance", "VerticalDistance", "The vertical distance between the graph and the titles", GH_ParamAccess.item, 1.0);
      pManager.AddNumberParameter("RadialDistance", "RadialDistance", "The radial distance between the graph and the titles", GH_ParamAccess.item, 1.0);

      // Inputs 3 to 6 also carry defaults. Their TryGetItem calls below therefore fail only when a
      // supplied value cannot be read, not when the input is left unconnected.
      pManager[2].Optional = true;
      pManager[3].Optional = true;
      pManager[4].Optional = true;
      pManager[5].Optional = true;
      pManager[6].Optional = true;

      pManager[0].WireDisplay = GH_ParamWireDisplay.hidden;
      pManager[1].WireDisplay = GH_ParamWireDisplay.hidden;
      pManager[2].WireDisplay = GH_ParamWireDisplay.hidden;
      pManager[3].WireDisplay = GH_ParamWireDisplay.hidden;
      pManager[4].WireDisplay = GH_ParamWireDisplay.hidden;
      pManager[5].WireDisplay = GH_ParamWireDisplay.hidden;
      pManager[6].WireDisplay = GH_ParamWireDisplay.hidden;
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) {
      pManager.AddCurveParameter("GraphLines", "Graph", "The metrics graph", GH_ParamAccess.list);
      pManager.AddCurveParameter("MetricsLine", "Metrics", "The metrics line", GH_ParamAccess.item);
      pManager.AddGenericParameter("Text", "Text", "The legend text", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA) {

      if (!DA.TryGetItem(0, out Model model)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is not valid."); return; }
      if (!DA.TryGetItem(1, out Plane plane)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The plane input is not valid."); return; }
      // The fallback holds eight ones, one per entry of the metrics array built below, giving
      // every metric the same weight.
      if (!DA.TryGetList(2, out List<double> weight)) { weight = new List<double>() { 1, 1, 1, 1, 1, 1, 1, 1}; }
      if (!DA.TryGetItem(3, out double scale)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The scale factor is not valid."); return; }
      if (!DA.TryGetItem(4, out double height)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The height is not valid."); return; }
      if (!DA.TryGetItem(5, out double vertical)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The vertical distance is not valid."); return; }
      if (!DA.TryGetItem(6, out double radial)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The radial distance is not valid."); return; }
      
      // get model metrics
      Tuple<int, int, int, double, double[], double[], double> data = model.ModelMetrics;
      // Unlike the text metrics component, Item7 is left out, so eight values are graphed: three
      // counts, static action, and the min and max of bar length and of force magnitude.
      double[] metrics = new double[] { data.Item1, data.Item2, data.Item3, data.Item4, data.Item5[0], data.Item5[1], data.Item6[0], data.Item6[1] };

      // buid spider graph
      Tuple<Point3d[][], Point3d[][], Point3d[], TextGoo[], List<TextEntity>> graph = SpiderGraph.BuildSpiderGraph(metrics, weight.ToArray(), plane, model.DesignDomain.BBoxDiagonal, scale, height, vertical, radial);

      // set lines and text
      List<Curve> lines = new List<Curve>();
      // Each point array in Item1 becomes one open polyline in the graph output.
      foreach (Point3d[] points in graph.Item1)
        lines.Add(new Polyline(points).ToNurbsCurve());
      // Only the first two points of each Item2 array are used, so every array there needs at
      // least two points.
      foreach (Point3d[] points in graph.Item2)
        lines.Add(new LineCurve(points[0], points[1]));
      // Item3 becomes the single metrics curve on output 1, with its vertices in the order of the
      // returned points.
      Curve polyline = new Polyline(graph.Item3).ToNurbsCurve();

      DA.SetDataList(0, lines);
      DA.SetData(1, polyline);
      DA.SetDataList(2, graph.Item4);
    }

    public override Guid ComponentGuid { get { return new Guid("65d652d4-c619-4397-aecb-ba159deafa0b"); } }

  }

}
