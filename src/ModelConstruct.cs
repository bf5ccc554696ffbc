/*
 * Sorts a model's bars into stock and custom ones and reports the share of stock bars. A bar
 * counts as stock when its length lies within the geometry tolerance of any length listed in a
 * PredefinedBars transformation constraint. Only lengths are compared. Both the model and the
 * constraint must be read before any output is set. The ratio divides the stock count by the
 * model's bar count and is rounded to three decimals.
 */
using GeometryLib;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using LibraGH.Properties;
using LibraLib;
using System;
using System.Collections.Generic;

namespace LibraGH.Integration;

public class ModelConstruct : BaseComponent
{
    public ModelConstruct() : base(
        "Model Construct",
        "ModelConstruct",
        "Get bar constructability metrics",
        ComponentCategory.Model,
        GH_Exposure.quarternary,
        Resources.icon_question
    )
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddGenericParameter("Model", "Model", "A model object", GH_ParamAccess.item);
        pManager.AddGenericParameter("Transformation constraint", "Constraint", "Constraint related to the policy transformations", GH_ParamAccess.item);
        pManager.Param(0).WireDisplay = GH_ParamWireDisplay.faint;
        pManager.Param(1).WireDisplay = GH_ParamWireDisplay.faint;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Custom Bars", "CustomBars", "The custom bars (either due to length, or capacity or both", GH_ParamAccess.list);
        pManager.AddGenericParameter("Predefined Bars", "PredefinedBars", "The predefined bars (length and capacity are considered by the provided lists", GH_ParamAccess.list);
        pManager.AddNumberParameter("Custom-made Ratio", "Ratio", "The ratio between predefined bars over total number of bars", GH_ParamAccess.item);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        Model model;
        if (!GH_Converter.TryGetItem(DA, 0, out model))
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is not valid.");
            return;
        }

        TransformationConstraint constraint;
        // A missing constraint, or any type other than PredefinedBars, stops the solve with an
        // error.
        if (GH_Converter.TryGetItem(DA, 1, out constraint))
        {
            if (constraint.Type != ConstraintType.PredefinedBars)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Bar constructability metrics can only be provided for \"{nameof(ConstraintType.PredefinedBars)}\" Transformation Constraints.");
                return;
            }
        }
        else
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The transformation constraint is not valid.");
            return;
        }

        List<Bar> customBars = new List<Bar>();
        List<Bar> predefinedBars = new List<Bar>();

        foreach (var bar in model.Bars)
        {
            // Set when the bar matches a stock length, so a false value marks a custom bar.
            bool isPredefinedBar = false;

            // Lengths are tried in list order and the first one within tolerance wins; the break
            // keeps a bar from being added twice when two stock lengths lie close together.
            foreach (double length in constraint.predefinedLengths)
            {
                // The absolute difference absorbs floating-point noise: with a stock length of
                // 2.0, a bar whose length differs from 2.0 by less than Geometry.Tolerance, above
                // or below, counts as stock.
                if (Math.Abs(bar.Length - length) < Geometry.Tolerance)
                {
                    predefinedBars.Add(bar);
                    isPredefinedBar = true;
                    break;
                }
            }

            if (!isPredefinedBar)
                customBars.Add(bar);
        }

        DA.SetDataList(0, customBars);
        DA.SetDataList(1, predefinedBars);

        // The cast to double avoids integer division; for example, 2 stock bars out of 3 gives
        // 0.6666…, which is output as 0.667.
        double ratio = (double)predefinedBars.Count / model.NumberBars;

        DA.SetData(2, Math.Round(ratio, 3));
    }

    public override Guid ComponentGuid => new Guid("20A5E197-4DF3-4764-847D-EABE5F9B5D12");
}
