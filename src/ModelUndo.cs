/*
 * Rebuilds a model as it stood a given number of transformations back and previews it with
 * optional labels. SolveInstance wraps the input in a new Model built from it and reads a step
 * count. It then either passes that model on unchanged, or replays the earlier part of its history
 * onto a fresh model built from the same design domain and initial forces. The four label flags
 * are toggled from the context menu and saved and restored through Write and Read. They are handed
 * to the painter inherited from ModelDispComponent each time the preview is rebuilt.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Rhino.Display;
using Rhino.Geometry;
using GH_IO.Serialization;
using GUI = Grasshopper.GUI;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using LibraLib;
using LibraGH.Properties;

namespace LibraGH.Integration
{
  /// <summary>
  /// Undo a given amount of transformation to achieve the desired model state.
  /// </summary>
  public class ModelUndo : ModelDispComponent
  {
    #region Properties

    /// <summary>
    /// These defaults match the reset in Read, so a file saved without these keys opens with node
    /// labels on and the other labels off.
    /// </summary>
    private bool show_node_labels = true;
    private bool show_force_labels = false;
    private bool show_bar_labels = false;
    private bool show_magni_labels = false;

    #endregion


    #region Constructor

    public ModelUndo() : base("Model Undo", "UndoModel", "Undo transformations on model", ComponentCategory.Model, GH_Exposure.tertiary, Resources.icon_undo_model) { }

    #endregion
    

    #region GHA Methods

    /// <summary>
    /// Register all input parameters of the component.
    /// </summary>
    /// <param name="pManager"> The grasshopper component input manager. </param>
    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager) {

      pManager.AddGenericParameter("Model", "Model", "The model to undo", GH_ParamAccess.item);
      pManager.AddIntegerParameter("Step", "Step", "The number of steps to undo", GH_ParamAccess.item);

      pManager[1].Optional = true;
      pManager[0].WireDisplay = GH_ParamWireDisplay.hidden;
      pManager[1].WireDisplay = GH_ParamWireDisplay.hidden;
    }

    /// <summary>
    /// Register all output parameters of the component.
    /// </summary>
    /// <param name="pManager"> The grasshopper component output manager. </param>
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) {
      pManager.AddGenericParameter("Model", "Model", "The updated model (or just a copy of it if Step=0)", GH_ParamAccess.item);
    }

    /// <summary>
    /// Solve instance method - undo previous transformations
    /// </summary>
    /// <param name="DA">The Data Access of the grasshopper component.</param>
    protected override void SolveInstance(IGH_DataAccess DA) {
      // initialize
      Model model = null;

      // data input 0
      var gh_typ = new GH_ObjectWrapper();
      if (DA.GetData(0, ref gh_typ)) {
        // ScriptVariable unwraps the input, so the model may arrive either as a bare Model or as
        // ModelGoo. Any other type leaves model null and triggers the error below.
        var variable = gh_typ.ScriptVariable();
        if (variable is Model) model = new Model((Model)variable);
        else if (variable is ModelGoo) model = new Model((ModelGoo)variable);
      }
      else {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is not valid.");
        return;
      }
      if (model == null) {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is not valid.");
        return;
      }
      // The maximum equals the number of history entries, since undoing all of them leaves only
      // the initial state.
      Message += "\nmax Undo(s): " + model.PoliciesHistory.Count.ToString(); // display the max. number of undos

      // number of steps to undo (data input 1)
      int steps = 0;
      // Step accepts an integer or text. Text that does not parse leaves steps at 0, which outputs
      // the model unchanged.
      if (DA.TryGetItem(1, out int _steps)) steps = _steps;
      else if (DA.TryGetItem(1, out string _text)) int.TryParse(_text, out steps);
      
      // create path
      if (steps <= 0) {
        DA.SetData(0, model);
        painter.Init(); // clear previous preview information
        painter.BuildModel(model, show_node_labels, show_force_labels, show_bar_labels, show_magni_labels);
      }
      else {
        // create model at state i 
        Model updatedModel = new Model(model.DesignDomain, model.InitialForces);
        // N is how many history entries to keep: with 5 entries and Step = 2, N = 3 and entries 1
        // to 3 are replayed. If Step is 5 or more, N is zero or negative, the loop never runs, and
        // the result holds only the design domain and initial forces.
        int N = model.PoliciesHistory.Count - steps;
        for (int i = 1; i < N + 1; i++) {
          // For each entry the policy and rebuild information are recorded before UpdateModel
          // applies that entry's forces, force set and point. Each entry builds on the state the
          // previous one left, so entries are replayed in increasing key order.
          updatedModel.UpdatePoliciesHistory(model.PoliciesHistory[i]);
          updatedModel.UpdateRebuildInfo(model.ForcesHistory[i]);
          updatedModel.UpdateModel(model.ForcesHistory[i], model.PoliciesHistory[i].Forceset, model.PoliciesHistory[i].Point);
        }

        // set output data
        DA.SetData(0, updatedModel);
        painter.Init(); // clear previous preview information
        painter.BuildModel(updatedModel, show_node_labels, show_force_labels, show_bar_labels, show_magni_labels);
      }

    }

    public override Guid ComponentGuid { get { return new Guid("75947463-1e2d-454a-90d8-f276ef56d6ff"); } }

    #endregion


    #region Additional UI
    public override void AppendAdditionalMenuItems(ToolStripDropDown menu) {
      base.AppendAdditionalMenuItems(menu);

      GH_DocumentObject.Menu_AppendSeparator(menu);
      GH_DocumentObject.Menu_AppendItem(menu, "Show Node Labels", ShowNodeLabelsHandler, true, show_node_labels);
      GH_DocumentObject.Menu_AppendItem(menu, "Show (Interim) Force Labels", ShowForceLabelsHandler, true, show_force_labels);

      GH_DocumentObject.Menu_AppendSeparator(menu);
      GH_DocumentObject.Menu_AppendItem(menu, "Show Bar Labels", ShowBarLabelsHandler, true, show_bar_labels);
      GH_DocumentObject.Menu_AppendItem(menu, "Show Axial Force Labels", ShowAxialForceLabelsHandler, true, show_magni_labels);
    }

    /// <summary>
    /// The keys written here must match those read in Read, or the saved settings are lost and fall
    /// back to defaults when the file is reopened.
    /// </summary>
    public override bool Write(GH_IWriter writer) {
      writer.SetBoolean("Show Node Labels", show_node_labels);
      writer.SetBoolean("Show (Interim) Force Labels", show_force_labels);
      writer.SetBoolean("Show Bar Labels", show_bar_labels);
      writer.SetBoolean("Show Axial Force Labels", show_magni_labels);
      return base.Write(writer);
    }

    public override bool Read(GH_IReader reader) {
      // Resetting first means any key missing from the file keeps its default value instead of
      // whatever this instance held before.
      show_node_labels = true; show_force_labels = false; show_bar_labels = false; show_magni_labels = false;
      reader.TryGetBoolean("Show Node Labels", ref show_node_labels);
      reader.TryGetBoolean("Show (Interim) Force Labels", ref show_force_labels);
      reader.TryGetBoolean("Show Bar Labels", ref show_bar_labels);
      reader.TryGetBoolean("Show Axial Force Labels", ref show_magni_labels);
      return base.Read(reader);
    }

    protected void ShowNodeLabelsHandler(Object sender, EventArgs e) {
      show_node_labels = !show_node_labels;
      // ExpireSolution(true) reruns SolveInstance, which rebuilds the preview with the new flag.
      ExpireSolution(true);
    }

    protected void ShowForceLabelsHandler(Object sender, EventArgs e) {
      show_force_labels = !show_force_labels;
      ExpireSolution(true);
    }

    protected void ShowBarLabelsHandler(Object sender, EventArgs e) {
      show_bar_labels = !show_bar_labels;
      // Bar labels and axial force labels exclude each other: switching one on switches the other
      // off, while switching one off leaves the other as it is.
      if (show_bar_labels) show_magni_labels = false;
      ExpireSolution(true);
    }

    protected void ShowAxialForceLabelsHandler(Object sender, EventArgs e) {
      show_magni_labels = !show_magni_labels;
      if (show_magni_labels) show_bar_labels = false;
      ExpireSolution(true);
    }
    #endregion
  }
}
