using Grasshopper.Kernel;
using LibraGH.Properties;
using Rhino.Geometry;
using System;

namespace LibraGH.Integration
{
    /// <summary>
    /// Reports whether a single curve is convex, using GeometryLib.Geometry.IsConvex. It also
    /// counts the curve's curved segments with GeometryLib.Geometry.noCurvedSegs. That count is
    /// appended to the component message and raises a warning when it is nonzero, because the
    /// convexity answer is not assured for curved input.
    /// </summary>
    public class CurveConvexity : BaseComponent
    {
        /// <summary>
        /// Initializes a new instance of the CurveConvexity class.
        /// </summary>
        public CurveConvexity()
          : base("Curve Convexity", "CurveConvexity",
            "Check curve convexity",
              ComponentCategory.Domain, GH_Exposure.tertiary, Resources.icon_question)
        {
        }


        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Curve", "Curve", "The curve to check for convexity", GH_ParamAccess.item);

            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddBooleanParameter("IsConvex", "IsConvex", "The curve is convex", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Starting from an empty LineCurve means crv is never null when GetData fails; the
            // return value is not checked, so convexity is then computed on that empty curve.
            Curve crv = new LineCurve();
            DA.GetData(0, ref crv);
            int noCurvedSegs = GeometryLib.Geometry.noCurvedSegs(crv);
            // The result is set before the curved-segment warning is raised, so a warning never
            // suppresses the output.
            DA.SetData(0, GeometryLib.Geometry.IsConvex(crv));
            Message = Message + "\n" + noCurvedSegs.ToString() + "x curved segment(s)";

            if (noCurvedSegs > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There are " + noCurvedSegs.ToString() + "x curved segment(s) in the provided curve. The accuracy of the query is not ensured. Reconsider and/or try to tesselate the provided curve. Use the LibraGH provided component if necessary.");
            }
        }


        public override Guid ComponentGuid
        {
            get { return new Guid("7910C0F4-DE9F-4E4E-B882-C0E3CCC48CDD"); }
        }
    }
}
