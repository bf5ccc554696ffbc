/*
 * Picks interim forces out of a model and outputs them with their names, anchor nodes, directions
 * and magnitudes, drawing the picked forces through the inherited painter. The candidates are the
 * forces that model.GetForce returns for each entry of model.Temp, in that order. SolveInstance
 * passes the identifier to Selection.Indices with a matcher that finds a Force object by its
 * anchor and force vector. The returned indices then drive the outputs, the drawing and the
 * labels. A Show (Interim) Force Labels menu flag, saved with the document, switches the labels.
 */
using System;
using Rhino.Geometry;
using GeometryLib;
using Grasshopper.Kernel;
using LibraLib;
using Rhino.Display;
using System.Linq;

namespace LibraGH.Integration
{
    public class SelectForce : ModelDispComponent
    {
        /// <summary>
        /// This is on by default; Read falls back to true when the key is absent.
        /// </summary>
        private bool show_force_labels = true;
        
        public SelectForce() : base("Select Force", "SelectForce", "Retrieves a force from the Form Diagram", ComponentCategory.Model, GH_Exposure.secondary, Properties.Resources.icon_select_force)
        {
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Model", "Model", "The Model from which the force must be retrieved", GH_ParamAccess.item);
            pManager.AddGenericParameter("Identifier", "i", "The identifier of the force to be retrieved: a browsing double between 0 and 1, the visualized ID as integer, or the object itself) ", GH_ParamAccess.item);
            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[1].WireDisplay = GH_ParamWireDisplay.faint;
            // The identifier is optional so that an empty input can stand for every interim force.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Force object", "ForceObj", "The retrieved force", GH_ParamAccess.list);
            pManager.AddTextParameter("Force name", "Name", "The name of the force", GH_ParamAccess.list);
            pManager.AddGenericParameter("Anchor node object", "NodeObj", "The node object where the force is anchored to", GH_ParamAccess.list);
            pManager.AddVectorParameter("Force direction", "Direction", "The direction vector of the force", GH_ParamAccess.list);
            pManager.AddNumberParameter("Force magnitude", "Magnitude", "The force magnitude as an absolute value", GH_ParamAccess.list);
            // The anchor node output is hidden from the viewport preview.
            pManager.HideParameter(2);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!DA.TryGetItem(0, out Model model)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is not valid."); return; }

            // The IDs are positions in Temp, as the painter labels the interim forces; no
            // identifier selects every interim force.
            var forces = model.Temp.Select(k => model.GetForce(k)).ToList();
            // A Force matches when its anchor point lies within tolerance and its magnitude times
            // direction equals the candidate's within tolerance. So magnitude 2 along (1,0,0) and
            // magnitude 1 along (2,0,0) both give (2,0,0) and match. Any other object maps to -1.
            var ids = Selection.Indices(DA, forces.Count, o => o is Force f ? forces.FindIndex(x => x.AnchorPoint.DistanceTo(f.AnchorPoint) < Geometry.Tolerance && (x.Magnitude * x.Direction - f.Magnitude * f.Direction).Length < Geometry.Tolerance) : -1);
            // A null result ends the solve with an error before any output is set.
            if (ids == null) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The force identifier is not valid or out of range."); return; }

            // All outputs follow the order of ids, so entries at one position across the lists
            // describe the same force.
            var selected = ids.Select(i => forces[i]).ToList();
            DA.SetDataList(0, selected);
            DA.SetDataList(1, selected.Select(f => f.Name));
            DA.SetDataList(2, selected.Select(f => f.Node));
            DA.SetDataList(3, selected.Select(f => f.Direction));
            DA.SetDataList(4, selected.Select(f => f.Magnitude));

            painter.Init();
            foreach (int i in ids)
            {
                painter.BuildForce(forces[i], true);
                // The label number i is the force's position in Temp, and labels are drawn only
                // while the menu flag is on.
                if (show_force_labels) painter.BuildForceId(i, forces[i]);
            }
        }

        public override Guid ComponentGuid => new Guid("87a1889c-6b50-402e-afdd-34a1d252994d");

        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            // The base call adds the standard component entries first.
            base.AppendAdditionalMenuItems(menu);

            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Show (Interim) Force Labels", new EventHandler(ShowForceLabelsHandler), true, show_force_labels);
        }

        /// <summary>
        /// A Serialization event handler. For serializing variables that we want to remember between sessions.
        /// </summary>
        /// <param name="writer"></param>
        /// <returns></returns>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("Show (Interim) Force Labels", show_force_labels);

            return base.Write(writer);
        }

        /// <summary>
        /// The deserialization event handler, reads in the information the component has serialized in the previous Write() event, and gives that to the current component.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // The default is set before reading, so a missing key gives true.
            show_force_labels = true;

            reader.TryGetBoolean("Show (Interim) Force Labels", ref show_force_labels);

            return base.Read(reader);
        }

        //===========================================================================
        // Handlers
        //===========================================================================

        /// <summary>
        /// Handles the Show Force Labels context menu click event.
        /// </summary>

        protected void ShowForceLabelsHandler(object sender, EventArgs e)
        {
            // The flip re-runs the solve so the labels update at once.
            show_force_labels = !show_force_labels;
            this.ExpireSolution(true);
        }
    }
}
