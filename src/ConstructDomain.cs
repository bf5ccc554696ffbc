/*
 * Builds a LibraLib Domain from two optional lists of curves: regions to include and regions to
 * exclude. It counts curved segments across both lists, reports an error when more than one
 * exclusion region is given, and outputs a domain that holds only the supplied regions. Each run
 * appends the curved-segment total to the component message, and adds a warning when that total is
 * above zero.
 */
using Grasshopper.Kernel;
using LibraGH.Properties;
using LibraLib;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LibraGH.Integration
{
    public class ConstructDomain : BaseComponent
    {
        /// <summary>
        /// Initializes a new instance of the ConstructDomain class.
        /// </summary>
        public ConstructDomain()
          : base("Construct Domain", "ConstructDomain",
            "Construct a domain of any type",
              ComponentCategory.Domain, GH_Exposure.primary, Resources.icon_build_domain)
        {
        }
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddCurveParameter("Regions In", "RegionsIn", "Get all the (closed) regions included into the domain", GH_ParamAccess.list);
            pManager.AddCurveParameter("Regions Out", "RegionsOut", "Get the (closed) region excluded from the domain. WARNING: Only one", GH_ParamAccess.list);

            // Both inputs are optional, so with nothing connected the component still outputs a
            // Domain whose two region arrays are empty.
            pManager[0].Optional = true;
            pManager[1].Optional = true;

            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[1].WireDisplay = GH_ParamWireDisplay.faint;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Domain", "Domain", "The constructed domain", GH_ParamAccess.item);
        }


        protected override void SolveInstance(IGH_DataAccess DA)
        {
            List<Curve> RegionsIn = new List<Curve>();
            List<Curve> RegionsOut = new List<Curve>();
            int noCurvedSegs = 0;
            DA.GetDataList(0, RegionsIn);
            // The count from GeometryLib.Geometry.noCurvedSegs is summed over every curve in both
            // lists; for example, inclusion curves returning 1 and 0 plus an exclusion curve
            // returning 2 give a total of 3.
            foreach (Curve c in RegionsIn)
            {
                noCurvedSegs += GeometryLib.Geometry.noCurvedSegs(c);
            }
            DA.GetDataList(1, RegionsOut);
            foreach (Curve c in RegionsOut)
            {
                noCurvedSegs += GeometryLib.Geometry.noCurvedSegs(c);
            }
            // This check only raises the error; it does not return, so the domain below is still
            // built and output with every exclusion curve.
            if (RegionsOut.Count > 1)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Currently, this release does not support more than one voids");
            }
            // Points and segments are passed as empty arrays, so the domain carries only the two
            // region lists, in inclusion then exclusion order.
            DA.SetData(0, new Domain(new Point3d[0], new Point3d[0], new LineCurve[0], new LineCurve[0], RegionsIn.ToArray(), RegionsOut.ToArray(), true));
            Message = Message + "\n" + noCurvedSegs.ToString() + "x curved segment(s)";

            if (noCurvedSegs > 0)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There are " + noCurvedSegs.ToString() + "x curved segment(s) among the provided regions. Reconsider and/or try to tesselate the relevant curves. Use the LibraGH provided component if necessary.");
            }
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("485C3396-971A-431E-B3D7-36E402555ED6"); }
        }
    }
}
