/*
 * Builds a model from a design domain and a list of lines, then draws it. A missing or empty
 * domain, any line shorter than the tolerance, or any anchor outside the domain stops the solve
 * with an error and no output. Every line becomes a force anchored at its start whose vector is
 * its direction. The resulting Model goes to the output and to the painter.
 */
using System;
using System.Collections.Generic;
using GeometryLib;
using Grasshopper.Kernel;
using LibraGH.Properties;
using LibraLib;
using Rhino.Geometry;

namespace LibraGH.Integration
{
    /// <summary>
    /// Builds a model from a design domain and initial forces given as lines (start = anchor,
    /// vector = force) and draws it.
    /// </summary>
    public class BuildModel : ModelDispComponent
    {
        public BuildModel()
            : base("Build Model", "BuildModel", "Build a model from a design domain and initial forces", ComponentCategory.Model, GH_Exposure.primary, Resources.icon_build_model)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Domain", "Domain", "The design domain", GH_ParamAccess.item);
            pManager.AddLineParameter("Forces", "Forces", "The initial forces as lines: the start is the anchor, the line vector the force", GH_ParamAccess.list);
            // Both inputs draw their incoming wires faintly on the canvas.
            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[1].WireDisplay = GH_ParamWireDisplay.faint;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Model", "Model", "The model", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // TryGetItem unwraps goo such as ModelGoo. It returns false when the input has no data
            // or the item is not a Domain, so domain is never null past this point.
            if (!DA.TryGetItem(0, out Domain domain) || domain.IsEmpty)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The domain input is not valid or empty.");
                return;
            }

            var lines = new List<Line>();
            // The success flag is ignored, so an unwired or empty Forces input yields a model with
            // no forces.
            DA.GetDataList(1, lines);
            var forces = new List<Vector>();
            foreach (Line line in lines)
            {
                // A single bad line rejects the whole list. For example, the line (2,5)–(4,5) has
                // length 2 and passes if (2,5) lies inside the domain.
                if (line.Length < Geometry.Tolerance || !domain.IsPtInside(line.From, false))
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Every force needs a length and an anchor inside the design domain.");
                    return;
                }
                // Direction is To − From, so the line (2,5)–(4,5) becomes the force (2,0,0) at
                // anchor (2,5).
                forces.Add(new Vector(line.From, line.Direction));
            }

            var model = new Model(domain, forces);
            DA.SetData(0, model);

            // The painter is reset and rebuilt only on a successful solve; the early error returns
            // leave it unchanged.
            painter.Init();
            painter.BuildModel(model);
        }

        /// <summary>
        /// A fixed Guid keeps saved definitions pointing to this component type.
        /// </summary>
        public override Guid ComponentGuid => new Guid("F069D0C1-DB4F-4FEB-8A5F-EB47792BC6B0");
    }
}
