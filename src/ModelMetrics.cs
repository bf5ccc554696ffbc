/*
 * Reports a model's summary metrics both as one multi-line text and as separate numeric outputs.
 * SolveInstance reads the model's ModelMetrics tuple and flattens it into a double array whose
 * indices drive both the text and the individual outputs. The interim force count is read
 * separately from NumberInterimForces rather than from the tuple.
 */
using System;

using GUI = Grasshopper.GUI;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using GeometryLib;
using LibraLib;
using LibraGH.Properties;
using Rhino;

namespace LibraGH.Integration
{
  public class ModelMetrics : BaseComponent
  {
    public ModelMetrics() : base("Model Metrics (text)", "ModelMetrics", "The model metrics as text", ComponentCategory.Model, GH_Exposure.quarternary, Resources.icon_model_metrics) { }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager) {
      pManager.AddGenericParameter("Model", "Model", "A model object", GH_ParamAccess.item);
      pManager[0].WireDisplay = GH_ParamWireDisplay.hidden;
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) {
      pManager.AddTextParameter("Metrics", "AllMetrics", "Model metrics", GH_ParamAccess.item);
      pManager.AddNumberParameter("Static action", "StaticAction", "The model's static action", GH_ParamAccess.item);
      pManager.AddIntegerParameter("Number of bars", "#Bars", "The number of bars", GH_ParamAccess.item);
      pManager.AddIntegerParameter("Number of nodes", "#Nodes", "The number of nodes", GH_ParamAccess.item);
      pManager.AddIntegerParameter("Number of intersecting bars", "#IntersectBars", "The number of intersecting bars", GH_ParamAccess.item);
      pManager.AddIntegerParameter("Number of interim forces", "#InterimForces", "The number of interim forces", GH_ParamAccess.item);
      pManager.AddNumberParameter("Min bar length", "minLength", "The minimum bar length", GH_ParamAccess.item);
      pManager.AddNumberParameter("Max bar length", "maxLength", "The maximum bar length", GH_ParamAccess.item);
      pManager.AddNumberParameter("Min force magnitude", "minForce", "The minimum force magnitude (absolute value)", GH_ParamAccess.item);
      pManager.AddNumberParameter("Max force magnitude", "maxForce", "The maximum force magnitude (absolute value)", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA) {
      if (!DA.TryGetItem(0, out Model model)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is not valid."); return; }

      // The code maps Item1 to Item3 to the bar, node and intersection outputs, and Item4 to
      // static action. It takes the first two entries of Item5 and Item6 as the minimum and
      // maximum bar length and force magnitude, so both arrays must hold at least two values.
      Tuple<int, int, int, double, double[], double[], double> data = model.ModelMetrics;

      // Counts sit at indices 0 to 2, static action at 3, the length range at 4 and 5, and the
      // force range at 6 and 7. Changing an index here means updating both the report and the
      // SetData calls below.
      double[] metrics = new double[] { data.Item1, data.Item2, data.Item3, data.Item4, data.Item5[0], data.Item5[1], data.Item6[0], data.Item6[1], data.Item7 };
      // Counts pass through double before ToString, so a whole count such as 12 still prints as
      // "12". The static action goes to its own output but is not part of this text.
      string report = "Model summary: " +
        "\n# of bars: " + metrics[0].ToString() +
        "\n# of nodes: " + metrics[1].ToString() +
        "\n# of bar intersections: " + metrics[2].ToString() +
        "\n# of interim forces: " + model.NumberInterimForces.ToString() +
        "\nbar lengths: [" + metrics[4].ToString() + ", " + metrics[5].ToString() + "]" +
        "\nforce magnitude: [" + metrics[6].ToString() + ", " + metrics[7].ToString() + "]";

      DA.SetData(0, report);
      DA.SetData(1, metrics[3]);
      // Outputs 2 to 4 are integer parameters fed with double values from the array, while output
      // 5 takes its integer count straight from the model.
      DA.SetData(2, metrics[0]);
      DA.SetData(3, metrics[1]);
      DA.SetData(4, metrics[2]);
      DA.SetData(5, model.NumberInterimForces);
      DA.SetData(6, metrics[4]);
      DA.SetData(7, metrics[5]);
      DA.SetData(8, metrics[6]);
      DA.SetData(9, metrics[7]);
    }

    public override Guid ComponentGuid { get { return new Guid("87f25ef8-7950-4de7-8203-8b9b59506a38"); } }
  }
}
