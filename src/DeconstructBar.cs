/*
 * Takes a model and an optional bar identifier, resolves the identifier to a position in the
 * model's bar list, and outputs a new model built from the original and that bar. Without an
 * identifier the model passes through unchanged. Either way, the output model goes to the
 * inherited painter together with four label flags. The context menu toggles those flags, each
 * toggle re-runs the solve, and the flags are saved and restored with the document.
 */
using System;
using System.Linq;

using Grasshopper.Kernel;
using Rhino.Geometry;
using LibraLib;
using GeometryLib;

namespace LibraGH.Integration
{
    /// <summary>
    /// Component with a model input and an optional bar identifier input; it replaces the bar by
    /// its axial actions and draws the model with four label toggles.
    /// </summary>
    public class DeconstructBar : ModelDispComponent
    {
        /// <summary>
        /// Label flags read by SolveInstance when it builds the preview. Bar labels start on and
        /// axial force labels start off; the menu handlers, not these fields, keep those two from
        /// being on together.
        /// </summary>
        private bool show_node_labels = true;
        private bool show_force_labels = false;
        private bool show_bar_labels = true;
        private bool show_magni_labels = false;
        public DeconstructBar()
            : base(_componentName : "Select Bar & Replace",
                   _nickname      : "SelectReplaceBar",
                   _description   : "Select and bar and replace",
                   _subcategory   : ComponentCategory.Transform,
                   _exposure      : GH_Exposure.quinary,
                   _icon          : Properties.Resources.icon_question)
        {
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(name: "Model",
                                         nickname: "Model", 
                                         description: "The Model from which the bar must be retrieved",
                                         access: GH_ParamAccess.item);

            pManager.AddGenericParameter(name: "Bar Identifier",
                                         nickname: "ID",
                                         description: "The bar identifier to be selected and replaced by " +
                                         "axial forces: a browsing double between 0 and 1, the visualized ID as integer, or the object itself) ",
                                         access: GH_ParamAccess.item);

            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[1].WireDisplay = GH_ParamWireDisplay.faint;
            // Because the identifier is optional, leaving it unwired makes GetData return false,
            // so the model goes out untouched instead of the solve failing.
            pManager[1].Optional = true;
        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(name: "Model",
                                         nickname: "Model",
                                         description: "The Model whose bar has been deconstructed",
                                         access: GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            if (!DA.TryGetItem(0, out Model model)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is not valid."); return; }

            // No identifier leaves the model unchanged; otherwise the bar is replaced by its two
            // axial actions as interim forces at its ends.
            object id = null;
            if (DA.GetData(1, ref id))
            {
                // The bars are copied to a list so the resolved index can address them and
                // FindIndex can search them.
                var bars = model.Bars.ToList();
                // The lambda covers an identifier that is a bar object: it returns the index of
                // the first listed bar that SelectBar.SameBar matches, or -1 when none matches or
                // the object is not a Bar. Other identifiers are resolved by Selection.Index
                // against the bar count.
                int i = Selection.Index(id, bars.Count, o => o is Bar b ? bars.FindIndex(x => SelectBar.SameBar(x, b)) : -1);
                // A negative index stops the solve before SetData, so this run outputs no model.
                if (i < 0) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The bar identifier is not valid or out of range."); return; }
                model = new Model(model, bars[i]);
            }
            DA.SetData(0, model);

            // The painter draws the output model, not the input one.
            painter.Init();
            painter.BuildModel(model, show_node_labels, show_force_labels, show_bar_labels, show_magni_labels);
        }

        /// <summary>
        /// Fixed identity that saved documents use to find this component; it must stay unchanged.
        /// </summary>
        public override Guid ComponentGuid => new Guid("A92B70B3-090A-49F3-A586-3A6E806ADC58"); 
        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            // The base call adds the standard component entries first.
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            
            // Each item is checkable, shows its flag's current state, and calls the matching
            // handler below.
            Menu_AppendItem(menu, "Show Node Labels", new EventHandler(this.ShowNodeLabelsHandler), true, this.show_node_labels);
            Menu_AppendItem(menu, "Show (Interim) Force Labels", new EventHandler(this.ShowForceLabelsHandler), true, this.show_force_labels);

            Menu_AppendSeparator(menu);

            Menu_AppendItem(menu, "Show Bar Labels", new EventHandler(this.ShowBarLabelsHandler), true, this.show_bar_labels);
            Menu_AppendItem(menu, "Show Axial Force Labels", new EventHandler(this.ShowAxialForceLabelsHandler), true, this.show_magni_labels);
        }

        /// <summary>
        /// These keys must match the ones Read looks up, or a saved flag is not found on load.
        /// </summary>
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("Show Node Labels", show_node_labels);
            writer.SetBoolean("Show (Interim) Force Labels", show_force_labels);
            writer.SetBoolean("Show Bar Labels", show_bar_labels);
            writer.SetBoolean("Show Axial Force Labels", show_magni_labels);
            
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // TryGetBoolean leaves a ref unchanged when its key is absent, so these resets become
            // the values for missing keys. A file without the bar-label key therefore loads with
            // bar labels off, while a new component starts with them on.
            this.show_node_labels = true;
            this.show_force_labels = false;
            this.show_bar_labels = false;
            this.show_magni_labels = false;
            
            reader.TryGetBoolean("Show Node Labels", ref this.show_node_labels);
            reader.TryGetBoolean("Show (Interim) Force Labels", ref this.show_force_labels);
            reader.TryGetBoolean("Show Bar Labels", ref this.show_bar_labels);
            reader.TryGetBoolean("Show Axial Force Labels", ref this.show_magni_labels);
            
            return base.Read(reader);
        }

        protected void ShowNodeLabelsHandler(Object sender, EventArgs e)
        {
            this.show_node_labels = !this.show_node_labels;
            // ExpireSolution(true) re-runs SolveInstance, which rebuilds the preview with the
            // changed flag.
            this.ExpireSolution(true);
        }
        protected void ShowForceLabelsHandler(Object sender, EventArgs e)
        {
            this.show_force_labels = !this.show_force_labels;
            this.ExpireSolution(true);
        }
        protected void ShowBarLabelsHandler(Object sender, EventArgs e)
        {
            this.show_bar_labels = !this.show_bar_labels;
            // Switching bar labels on turns axial force labels off; switching them off leaves both
            // off.
            if (this.show_bar_labels)
                this.show_magni_labels = false;
            this.ExpireSolution(true);
        }
        protected void ShowAxialForceLabelsHandler(Object sender, EventArgs e)
        {
            this.show_magni_labels = !this.show_magni_labels;
            // Mirror of the bar-label handler, so after any click at most one of the two bar label
            // kinds is on.
            if (this.show_magni_labels)
                this.show_bar_labels = false;
            this.ExpireSolution(true);
        }
        
    }
}
