/*
 * Picks bars out of a model and outputs them with their names, end nodes, lengths and force
 * magnitudes, drawing the picked bars through the inherited painter. SolveInstance hands the
 * identifier input to Selection.Indices with a matcher built on SameBar. It then uses the returned
 * indices for all outputs, the drawing and the labels. A Show Bar Labels menu flag, saved with the
 * document, switches the labels and re-runs the solve.
 */
using System;
using Grasshopper.Kernel;
using LibraLib;
using System.Linq;
using GeometryLib;

namespace LibraGH.Integration
{
    public class SelectBar : ModelDispComponent
    {
        /// <summary>
        /// This is on by default, and Read falls back to true when the saved file has no value for
        /// it.
        /// </summary>
        private bool show_bar_labels = true;       
        public SelectBar() : base("Select Bar", "SelectBar", "Select a bar", ComponentCategory.Model, GH_Exposure.secondary, Properties.Resources.icon_select_bar)
        {      
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Model", "Model", "The Model from which the bar must be retrieved", GH_ParamAccess.item);
            pManager.AddGenericParameter("Identifier", "i", "The identifier of the bar to be retrieved: a browsing double between 0 and 1, the visualized ID as integer, or the object itself) ", GH_ParamAccess.item);
            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[1].WireDisplay = GH_ParamWireDisplay.faint;
            // The identifier is optional so that an empty input can stand for every bar.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // Every output is a list in the same order as the selected indices, so entries at the
            // same position across outputs belong to one bar.
            pManager.AddGenericParameter("Bar object", "BarObj", "The retrieved bar", GH_ParamAccess.list);
            pManager.AddTextParameter("Bar name", "Name", "The name of the bar", GH_ParamAccess.list);
            pManager.AddGenericParameter("Start node object", "StartNodeObj", "The start node object connected by the bar", GH_ParamAccess.list);
            pManager.AddGenericParameter("End node object", "EndNodeObj", "The end node object connected by the bar", GH_ParamAccess.list);
            pManager.AddNumberParameter("Length", "Length", "The length of the bar", GH_ParamAccess.list);
            pManager.AddNumberParameter("Force magnitude", "Magnitude", "The force magnitude in the bar, positive if the bar is in compression, negative otherwise.", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!DA.TryGetItem(0, out Model model)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is not valid."); return; }

            // No identifier selects every bar.
            var bars = model.Bars.ToList();
            // The matcher finds a Bar object by geometry through SameBar, not by reference, and
            // returns -1 for any other object; FindIndex returns the first bar that matches.
            var ids = Selection.Indices(DA, bars.Count, o => o is Bar b ? bars.FindIndex(x => SameBar(x, b)) : -1);
            // A null result ends the solve with an error before any output is set or anything is
            // drawn.
            if (ids == null) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The bar identifier is not valid or out of range."); return; }

            var selected = ids.Select(i => bars[i]).ToList();
            DA.SetDataList(0, selected);
            DA.SetDataList(1, selected.Select(b => b.Name));
            DA.SetDataList(2, selected.Select(b => b.StartNode));
            DA.SetDataList(3, selected.Select(b => b.EndNode));
            DA.SetDataList(4, selected.Select(b => b.Length));
            DA.SetDataList(5, selected.Select(b => b.ForceMagnitude));

            painter.Init();
            foreach (int i in ids)
            {
                painter.BuildBar(bars[i], true);
                // The label number is i, the bar's position in model.Bars, and labels are drawn
                // only while the menu flag is on.
                if (show_bar_labels) painter.BuildBarId(i, bars[i]);
            }
        }

        /// <summary>
        /// A bar of a copy of the model matches by its end points.
        /// </summary>
        internal static bool SameBar(Bar a, Bar b)
        {
            // Bars match in either orientation, since both pairings of ends are tried and each
            // distance must be below Geometry.Tolerance. For example, a bar from (0,0,0) to
            // (1,0,0) matches one from (1,0,0) to (0,0,0).
            double t = Geometry.Tolerance;
            return (a.StartNode.Coord.DistanceTo(b.StartNode.Coord) < t && a.EndNode.Coord.DistanceTo(b.EndNode.Coord) < t)
                || (a.StartNode.Coord.DistanceTo(b.EndNode.Coord) < t && a.EndNode.Coord.DistanceTo(b.StartNode.Coord) < t);
        }

        public override Guid ComponentGuid => new Guid("EDE8D082-0501-4C4F-985C-0B34C77D5C5E");

        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            // The base call adds the standard component entries first.
            base.AppendAdditionalMenuItems(menu);

            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Show Bar Labels", new EventHandler(ShowBarLabelsHandler), true, show_bar_labels);
        }

        /// <summary>
        /// A Serialization event handler. For serializing variables that we want to remember between sessions.
        /// </summary>
        /// <param name="writer"></param>
        /// <returns></returns>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("Show Bar Labels", show_bar_labels);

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
            show_bar_labels = true;

            reader.TryGetBoolean("Show Bar Labels", ref show_bar_labels);

            return base.Read(reader);
        }

        //===========================================================================
        // Handlers
        //===========================================================================

        /// <summary>
        /// Handles the Show Bar Labels context menu click event.
        /// </summary>

        protected void ShowBarLabelsHandler(object sender, EventArgs e)
        {
            // The flip re-runs the solve, so labels appear or vanish at once.
            show_bar_labels = !show_bar_labels;
            this.ExpireSolution(true);
        }
    }
}
