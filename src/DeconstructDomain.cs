using Grasshopper.Kernel;
using LibraGH.Properties;
using LibraLib;
using System;
using System.Linq;

namespace LibraGH.Integration
{
    /// <summary>
    /// Splits a Domain back into six lists: included and excluded points, segments and regions.
    /// These are read from the Domain's PointsIn, PointsOut, SegmentsIn, SegmentsOut, FlatRegionsIn
    /// and FlatRegionsOut members. All six outputs are hidden so that the canvas preview does not
    /// draw them.
    /// </summary>
    public class DeconstructDomain : BaseComponent
    {
        /// <summary>
        /// Initializes a new instance of the DeconstructDomain class.
        /// </summary>
        public DeconstructDomain()
          : base("Deconstruct Domain", "DeconstructDomain",
            "Deconstruct a domain of any type",
              ComponentCategory.Domain, GH_Exposure.primary, Resources.icon_deconstruct_domain)
        {
        }

        
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Domain", "Domain", "The constructed domain", GH_ParamAccess.item);

            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points In", "PtsIn", "Get all the points included into the domain", GH_ParamAccess.list);
            pManager.AddPointParameter("Points Out", "PtsOut", "Get all the points excluded from the domain", GH_ParamAccess.list);
            pManager.AddLineParameter("Segments In", "SegsIn", "Get all the segments included into the domain", GH_ParamAccess.list);
            pManager.AddLineParameter("Segments Out", "SegsOut", "Get all the segments excluded from the domain", GH_ParamAccess.list);
            pManager.AddCurveParameter("Regions In", "RegionsIn", "Get all the (closed) regions included into the domain", GH_ParamAccess.list);
            pManager.AddCurveParameter("Regions Out", "RegionsOut", "Get all the (closed) regions excluded from the domain", GH_ParamAccess.list);

            // Hiding outputs 0 to 5 turns off their preview; any output added later would need its
            // own HideParameter call to match.
            pManager.HideParameter(0);
            pManager.HideParameter(1);
            pManager.HideParameter(2);
            pManager.HideParameter(3);
            pManager.HideParameter(4);
            pManager.HideParameter(5);
        }

     
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // If no domain arrives, GetData's result is ignored and this default-constructed
            // Domain is what gets unpacked.
            Domain domain = new Domain(); 
            DA.GetData(0, ref domain);

            // Each SetDataList index must match the registration order in RegisterInputParams'
            // counterpart above: points, then segments, then regions, with the inclusion list
            // before the exclusion list each time.
            DA.SetDataList(0, domain.PointsIn);
            DA.SetDataList(1, domain.PointsOut);
            DA.SetDataList(2, domain.SegmentsIn);
            DA.SetDataList(3, domain.SegmentsOut);
            DA.SetDataList(4, domain.FlatRegionsIn);
            DA.SetDataList(5, domain.FlatRegionsOut);
        }

        public override Guid ComponentGuid
        {
            get { return new Guid("EE9681D1-5777-4AFC-8C19-A7F258C740D9"); }
        }
    }
}
