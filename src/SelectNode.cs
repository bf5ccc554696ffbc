/*
 * Picks nodes out of a model and outputs them with their names and positions, highlighting them
 * through the inherited painter. SolveInstance passes the identifier to Selection.Indices with a
 * matcher that finds a Node object by its coordinates, then outputs the nodes at the returned
 * indices. A Show Node Labels menu flag, saved with the document, decides whether the picked nodes
 * are drawn at all.
 */
using System;
using Rhino.Geometry;
using Grasshopper.Kernel;
using LibraLib;
using System.Linq;
using GeometryLib;

namespace LibraGH.Integration
{
    public class SelectNode : ModelDispComponent
    {
        /// <summary>
        /// This is on by default, and Read falls back to true when the key is missing.
        /// </summary>
        private bool show_node_labels = true;        
        public SelectNode() : base("Select Node", "SelectNode", "Select a node", ComponentCategory.Model, GH_Exposure.secondary, Properties.Resources.icon_question)
        {
         
        }

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter("Model", "Model", "The Model from which the node must be retrieved", GH_ParamAccess.item);
            pManager.AddGenericParameter("Identifier", "i", "The identifier of the node to be retrieved: a browsing double between 0 and 1, the visualized ID as integer, or the object itself) ", GH_ParamAccess.item);
            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[1].WireDisplay = GH_ParamWireDisplay.faint;
            // The identifier is optional so that an empty input can stand for every node.
            pManager[1].Optional = true;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Node object", "NodeObj", "The retrieved node", GH_ParamAccess.list);
            pManager.AddTextParameter("Node name", "Name", "The name of the node", GH_ParamAccess.list);
            pManager.AddPointParameter("Point", "Point", "The position of the node", GH_ParamAccess.list);
            // The Point output is hidden from the viewport preview.
            pManager.HideParameter(2);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!DA.TryGetItem(0, out Model model)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is not valid."); return; }

            // No identifier selects every node.
            var nodes = model.Nodes.ToList();
            // Nodes match by coordinates alone: the first node within Geometry.Tolerance of the
            // given one wins, and any non-Node object maps to -1.
            var ids = Selection.Indices(DA, nodes.Count, o => o is Node n ? nodes.FindIndex(x => x.Coord.DistanceTo(n.Coord) < Geometry.Tolerance) : -1);
            // A null result ends the solve with an error before any output is set.
            if (ids == null) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The node identifier is not valid or out of range."); return; }

            var selected = ids.Select(i => nodes[i]).ToList();
            DA.SetDataList(0, selected);
            DA.SetDataList(1, selected.Select(n => n.Name));
            DA.SetDataList(2, selected.Select(n => n.Coord));

            painter.Init();
            // Drawing depends on the label flag: with it off, nothing is built after Init, so no
            // node is highlighted.
            if (show_node_labels)
                foreach (var node in selected) painter.BuildSelectedNode(node, true);
        }

        public override Guid ComponentGuid => new Guid("390B5836-7B95-43FA-A863-D7D27FBCC7AE");

        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            // The base call adds the standard component entries first.
            base.AppendAdditionalMenuItems(menu);

            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Show Node Labels", new EventHandler(ShowNodeLabelsHandler), true, show_node_labels);
        }

        /// <summary>
        /// A Serialization event handler. For serializing variables that we want to remember between sessions.
        /// </summary>
        /// <param name="writer"></param>
        /// <returns></returns>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("Show Node Labels", show_node_labels);

            return base.Write(writer);
        }

        /// <summary>
        /// The deserialization event handler, reads in the information the component has serialized in the previous Write() event, and gives that to the current component.
        /// </summary>
        /// <param name="reader"></param>
        /// <returns></returns>
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // The default is set before reading, so a file without the key gives true.
            show_node_labels = true;

            reader.TryGetBoolean("Show Node Labels", ref show_node_labels);

            return base.Read(reader);
        }

        //===========================================================================
        // Handlers
        //===========================================================================

        /// <summary>
        /// Handles the Show Node Labels context menu click event.
        /// </summary>

        protected void ShowNodeLabelsHandler(object sender, EventArgs e)
        {
            // The flip re-runs the solve so the highlighting updates at once.
            show_node_labels = !show_node_labels;
            this.ExpireSolution(true);
        }
    }
}
