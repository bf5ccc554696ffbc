/*
 * Runs a static equilibrium solve on a model and returns its bars together with the solver's axial
 * force values. A Graph built from the input Model supplies both the bar curves and the solver
 * output, so the two lists come from the same graph. The sign convention is the one stated on the
 * output: positive for compression, negative for tension.
 */
using GeometryLib;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using LibraLib;
using Rhino.Geometry;
using GalapagosComponents;
using LibraGH.Properties;

using System;
using System.Linq;

namespace LibraGH.Integration;

public class ModelEquilibriumAnalysis : BaseComponent
{
    public ModelEquilibriumAnalysis() : base(
        "Model Equilibrium Analysis",
        "ModelEquilibriumAnalysis",
        "Static equilibrium analysis of model",
        ComponentCategory.Model,
        GH_Exposure.quarternary,
        Resources.icon_question
    )
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddGenericParameter("Model", "Model", "A model object", GH_ParamAccess.item);
        pManager.Param(0).WireDisplay = GH_ParamWireDisplay.faint;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddCurveParameter("Bars", "Bars", "The bars of the model", GH_ParamAccess.list);
        pManager.AddNumberParameter("Axial forces", "Forces", "The axial forces of the model ['+' for compression, '-' for tension]", GH_ParamAccess.list);

        // The bar curves are hidden from the viewport preview but still go to downstream
        // components.
        pManager.HideParameter(0);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        if (!GH_Converter.TryGetItem(DA, 0, out Model model))
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is not valid.");
            return;
        }

        var graph = new Graph(model);

        // Only the line geometry in Item1 is used; the weights in Item2 are dropped here.
        DA.SetDataList(0, graph.Bars().Item1.ToList());
        DA.SetDataList(1, graph.StaticEquilbriumSolver());
    }

    public override Guid ComponentGuid => new Guid("B7D747AB-6A5B-435E-AE3D-30C9DE3063DC");
}
