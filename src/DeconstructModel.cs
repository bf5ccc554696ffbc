/*
 * Unpacks a model wire into three lists: nodes, forces and bars. The input is read as a generic
 * wrapper so that either a Model or a ModelGoo can be accepted. Both kinds are passed to a Model
 * constructor, and the three output lists are read from that new object rather than from the
 * incoming value.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using LibraGH.Properties;
using LibraLib;
using System;

namespace LibraGH.Integration;

public class DeconstructModel : BaseComponent
{
    public DeconstructModel() : base(
        "Deconstruct Model",
        "DeconstructModel",
        "Deconstruct the model into its components",
        ComponentCategory.Model,
        GH_Exposure.primary,
        Resources.icon_deconstruct_model
    )
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddGenericParameter("Model", "Model", "The model to deconstruct", GH_ParamAccess.item);
        // Faint wire display only changes how the incoming connection is drawn on the canvas.
        pManager.Param(0).WireDisplay = GH_ParamWireDisplay.faint;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Nodes", "Nodes", "All nodes (form, topo, and force diagrams) in the model", GH_ParamAccess.list);
        pManager.AddGenericParameter("Forces", "Forces", "All forces in the form diagram", GH_ParamAccess.list);
        pManager.AddGenericParameter("Bars", "Bars", "All bars in the form diagram", GH_ParamAccess.list);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        Model copy = null;

        GH_ObjectWrapper goo = new GH_ObjectWrapper();

        // A missing input, or one that is neither a Model nor a ModelGoo, is reported as an error.
        if (DA.GetData(0, ref goo))
        {
            // ScriptVariable unwraps the wrapper into the object it holds, so the type tests below
            // see the actual value rather than the GH_ObjectWrapper.
            var value = goo.ScriptVariable();
            if (value is Model model)
            {
                copy = new Model(model);
            }
            else if (value is ModelGoo modelGoo)
            {
                copy = new Model(modelGoo);
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is not valid.");
                return;
            }
        }
        else
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is not valid.");
            return;
        }

        // Output indices follow the registration order: 0 nodes, 1 forces, 2 bars.
        DA.SetDataList(0, copy.Nodes);
        DA.SetDataList(1, copy.Forces);
        DA.SetDataList(2, copy.Bars);
    }

    public override Guid ComponentGuid => new Guid("ee228cba-0992-4946-85f6-75072d26e901");
}
