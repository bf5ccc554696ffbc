/*
 * Exposes a model's recorded transformation history as Grasshopper outputs: one output per field
 * of a PolicyHistory entry, plus the matching entry of ForcesHistory. SolveInstance reads the
 * model and an iteration index, then picks one of two modes. An index from 1 to
 * PoliciesHistory.Count returns that single entry, and any other index, including the default -1,
 * returns every entry. In full mode the per-entry arrays of force magnitudes and force vectors are
 * turned into data trees, in the order of PoliciesHistory.Keys. Both modes read PoliciesHistory
 * and ForcesHistory with the same key, so the two collections must hold the same keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GUI = Grasshopper.GUI;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using GeometryLib;
using LibraLib;
using LibraGH.Properties;

namespace LibraGH.Integration
{
  public class ModelHistory : BaseComponent
  {
    public ModelHistory() : base("Model History", "ModelHistory", "Extract transformation history", ComponentCategory.Model, GH_Exposure.quarternary, Resources.icon_model_history) { }

    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager) {
      pManager.AddGenericParameter("Model", "Model", "A model object", GH_ParamAccess.item);
      // The default of -1 lies outside the accepted range, so leaving this input unset selects the
      // full-history mode.
      pManager.AddIntegerParameter("Iteration", "i", "The iteration whose information I am looking for", GH_ParamAccess.item, -1);
      pManager[0].WireDisplay = GH_ParamWireDisplay.hidden;
      pManager[1].WireDisplay = GH_ParamWireDisplay.hidden;
    }

    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager) {
      pManager.AddGenericParameter("Force selection Rule", "Rule:ForceS", "The force(s) selection rule at the respective iteration", GH_ParamAccess.list);
      pManager.AddGenericParameter("Node placement Rule", "Rule:NodeP", "The node placement rule at the respective iteration", GH_ParamAccess.list);
      pManager.AddGenericParameter("Force indeterminacies Rule", "Rule:ForceI", "The force indeterminacies rule at the respective iteration", GH_ParamAccess.list);
      pManager.AddGenericParameter("Entropy rate", "Rule:EntR(des)", "The desired entropy rate at the respective iteration", GH_ParamAccess.list);
      pManager.AddGenericParameter("Entropy rate", "Rule:EntR(app)", "The applied entropy rate at the respective iteration", GH_ParamAccess.list);
      pManager.AddGenericParameter("Force Set", "ForceSet", "The selected force set at the respective iteration", GH_ParamAccess.list);
      pManager.AddPointParameter("Introduced Point", "Point", "The location of the introduced point at the respective iteration", GH_ParamAccess.list);
      pManager.AddGenericParameter("Force indeterminacies", "ForceIndeterminacies", "The selected force indeterminacies at the respective iteration", GH_ParamAccess.tree);
      pManager.AddGenericParameter("Force vectors", "Force", "The force vectors at the respective iteration", GH_ParamAccess.tree);
      // Only the introduced-point output is hidden, so its points are not drawn in the viewport
      // preview unless the user enables them.
      pManager.HideParameter(6);
    }

    protected override void SolveInstance(IGH_DataAccess DA) {
      if (!DA.TryGetItem(0, out Model model)) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is not valid."); return; }

      int index = 0;
      // If no value can be read, index keeps 0, which also selects the full history.
      DA.GetData(1, ref index);

      // set history at index i
      if (index > 0 && index <= model.PoliciesHistory.Count) {

        // The range check treats keys as starting at 1. With five entries, i = 3 returns entry 3,
        // while i = 0 or i = 6 falls through to the full history.
        PolicyHistory encoding = model.PoliciesHistory[index];
        DA.SetData(0, encoding.forceS);
        DA.SetData(1, encoding.nodeP);
        DA.SetData(2, encoding.forceI);
        DA.SetData(3, encoding.entR);
        DA.SetData(4, encoding.EntR_Applied);
        DA.SetData(5, encoding.Forceset);
        DA.SetData(6, encoding.Point);
        // Outputs 7 and 8 are tree parameters but receive flat lists here, holding the magnitudes
        // and force vectors of this one iteration.
        DA.SetDataList(7, encoding.forceI.force_magnitudes);
        DA.SetDataList(8, model.ForcesHistory[index]);

        // set full history
      } else {
        List<ForceSelection> allRulesI = new List<ForceSelection>();
        List<NodePlacement> allRulesII = new List<NodePlacement>();
        List<ForceIndeterminacies> allRulesIII = new List<ForceIndeterminacies>();
        List<ForceSet> allForceSets = new List<ForceSet>();
        List<Point3d> allPoints = new List<Point3d>();
        List<EntropyRate> allEntRates = new List<EntropyRate>();
        List<EntropyRate> allAppliedEntRates = new List<EntropyRate>();
        List<double[]> allForceMagnitudes = new List<double[]>();
        List<Vector[]> allForceVectors = new List<Vector[]>();

        // When PoliciesHistory is null, every list stays empty and all outputs are set to empty
        // collections.
        if (model.PoliciesHistory != null) { 
          foreach (int i in model.PoliciesHistory.Keys) {

            PolicyHistory encoding = model.PoliciesHistory[i];
            allRulesI.Add(encoding.forceS);
            allRulesII.Add(encoding.nodeP);
            allRulesIII.Add(encoding.forceI);
            allForceSets.Add(encoding.Forceset);
            allPoints.Add(encoding.Point);
            allEntRates.Add(encoding.entR);
            allAppliedEntRates.Add(encoding.EntR_Applied);
            // Magnitudes come from each entry's force indeterminacies rule, the same source output
            // 7 uses in single-entry mode.
            allForceMagnitudes.Add(encoding.forceI.force_magnitudes);
            allForceVectors.Add(model.ForcesHistory[i]);
          }
        }
        DA.SetDataList(0, allRulesI);
        DA.SetDataList(1, allRulesII);
        DA.SetDataList(2, allRulesIII);
        DA.SetDataList(3, allEntRates);
        DA.SetDataList(4, allAppliedEntRates);
        DA.SetDataList(5, allForceSets);
        DA.SetDataList(6, allPoints);

        // ToDataTree is needed here because outputs 7 and 8 are tree parameters and each history
        // entry contributes a whole array rather than a single item.
        DA.SetDataTree(7, allForceMagnitudes.ToDataTree());
        DA.SetDataTree(8, allForceVectors.ToDataTree());
      }     
    }

    public override Guid ComponentGuid { get { return new Guid("2a61e8a6-8cb5-40e9-be98-10445aa17904"); } }
  }
}
