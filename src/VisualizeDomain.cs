using Grasshopper.Kernel;
using LibraGH.Properties;
using LibraLib;
using System;

namespace LibraGH.Integration
{
    /// <summary>
    /// Takes a Domain plus optional display settings (thickness, hatch scale, hatch rotation) and
    /// hands them to the inherited painter. The painter's Init is called on each solve before
    /// BuildDomain. The component has no outputs; its effect goes through the painter. Without a
    /// domain input it returns early, while an empty domain raises an error but is still passed on.
    /// </summary>
    public class VisualizeDomain : DomainDispComponent
    {
        public VisualizeDomain()
          : base("Visualize Domain", "VisualizeDomain",
            "Visualize a domain",
              ComponentCategory.Domain, GH_Exposure.secondary, Resources.icon_visualize_domain)
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Domain", "Domain", "Domain to visualize", GH_ParamAccess.item);
            // The defaults registered here (3, 3 and 0.25) are repeated as local initial values in
            // SolveInstance, so changing one place means changing both.
            pManager.AddIntegerParameter("Segments' Thickness", "Thickness", "The segments' thickness", GH_ParamAccess.item, 3);
            pManager.AddNumberParameter("Hatch scale", "HatchScale", "The hatch scale", GH_ParamAccess.item, 3);
            pManager.AddNumberParameter("Hatch rotation", "HatchRotation", "The hatch rotation in radians", GH_ParamAccess.item, 0.25);

            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[3].Optional = true;

            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[1].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[2].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[3].WireDisplay = GH_ParamWireDisplay.faint;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Domain domain = new Domain();

            // These locals keep their initial values when an optional input is not connected,
            // because GetData leaves the ref unchanged on failure.
            int thickness = 3;
            double hscale = 3;
            double hrotation = 0.25;

            // INPUT
            if (!DA.GetData(0, ref domain)) return;

            // The error does not stop the method, so an empty domain still reaches
            // painter.BuildDomain.
            if (domain.IsEmpty)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The domain is empty. Nothing to visualize");
            }

            // INPUT OPTIONAL PARAMS
            DA.GetData(1, ref thickness);
            DA.GetData(2, ref hscale);
            DA.GetData(3, ref hrotation);

            // APPEARANCE PARAMS
            painter.Init();
            // Init runs first so that BuildDomain works on a freshly initialised painter on each
            // solve.
            painter.BuildDomain(domain, thickness, hscale, hrotation);
        }
        public override Guid ComponentGuid
        {
            get { return new Guid("AC66B916-C1AA-4D4F-8B3D-D5737BCC47D1"); }
        }
    }
}
