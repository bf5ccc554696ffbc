/*
 * Builds one ForceSelection per rule index, all sharing a force-set type and topological
 * configuration, each with its own flip flag. When the component is placed, AddedToDocument wires
 * value lists and a toggle into any of the first four inputs that has no source. Each
 * SolveInstance validates and remaps the inputs, pairs rules with flip flags, schedules CallBack,
 * and emits a ForceSelection for each rule that fits the current input layout. CallBack runs after
 * the solution and reshapes the optional fifth input (a point or a seed) to fit the forceSrule
 * field. It expires the component again only when the layout changed, so solving and reshaping
 * alternate until they agree.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using LibraGH.Properties;
using LibraLib;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LibraGH.Integration
{
    /// <summary>
    /// Inputs beyond index 3 are added and removed only in code by CallBack, because
    /// CanInsertParameter and CanRemoveParameter refuse changes made on the canvas.
    /// </summary>
    public class ConstructRuleForceSelection : BaseComponent, IGH_VariableParameterComponent
  {
    // member variables
    ForceSelectionRule forceSrule = ForceSelectionRule.Undefined;
    /// <summary>
    /// config and type keep their last valid value between solves, because they are only
    /// overwritten after a range check passes; every ForceSelection built in one solve shares them.
    /// </summary>
    TopologicalConfiguration config = TopologicalConfiguration.Undefined;
    ForceSetType type = ForceSetType.Undefined;

    /// <summary>
    /// Initializes a new instance of the ConstructRuleForceSelection class.
    /// </summary>
    public ConstructRuleForceSelection()
      : base("Construct Force Selection Rule", "ForceSRule",
          "Construct a force selection rule",
          ComponentCategory.Transform, GH_Exposure.secondary, Resources.icon_force_selection_rule)
    {
    }

    /// <summary>
    /// Runs when the component is placed. Each of the first four inputs that has no source gets a
    /// generated value list or toggle, wired in and placed to the left of its grip; inputs that
    /// already have sources are left untouched.
    /// </summary>
    public override void AddedToDocument(GH_Document document)
    {
      // Force Selection Rule 
      if (Params.Input[0].SourceCount == 0)
      {
        // Layout is refreshed first so that the input pivot read further down reflects the current
        // grip positions.
        Attributes.ExpireLayout();
        Attributes.PerformLayout();

        GH_ValueList valueList = new GH_ValueList();
        valueList.ListItems.Clear();
        // j counts only the kept names, so item values run 0, 1, 2 without gaps even when skipped
        // names sit between them; SolveInstance turns these compact indices back into rules
        // through RemapForceSelectionRule.
        int j = 0;
        foreach (var item in Enum.GetNames(typeof(ForceSelectionRule)))
        {
          // Names excluded here never appear in the dropdown, so they cannot be chosen from the
          // generated list.
          if (item != "Undefined" && item != "ClosestToBoundary" && item != "FurthestToBoundary" && item != "IndexExplicit" && item != "ManuallyExplicit")
          {
            valueList.ListItems.Add(new GH_ValueListItem(item, j.ToString()));
            j++;
          }
        }
        valueList.CreateAttributes();
        valueList.NickName = "Force(s) Selection Rule";
        document.AddObject(valueList, false, int.MaxValue);
        Params.Input[0].AddSource(valueList);

        PointF pivot = Params.Input[0].Attributes.Pivot;
        valueList.Attributes.Pivot = new PointF(pivot.X - 238, pivot.Y - 11);
      }

      // Force Set Type 
      if (Params.Input[1].SourceCount == 0)
      {
        Attributes.ExpireLayout();
        Attributes.PerformLayout();

        GH_ValueList valueList = new GH_ValueList();
        valueList.ListItems.Clear();
        // Only two entries are offered, with values 0 and 1, both inside the range that
        // SolveInstance checks for input 1.
        valueList.ListItems.Add(new GH_ValueListItem("Monomial", "0"));
        valueList.ListItems.Add(new GH_ValueListItem("Binomial", "1"));
        valueList.CreateAttributes();
        valueList.NickName = "Type of Force Set";
        document.AddObject(valueList, false, 1);
        Params.Input[1].AddSource(valueList);

        PointF pivot = Params.Input[1].Attributes.Pivot;
        valueList.Attributes.Pivot = new PointF(pivot.X - 142, pivot.Y - 11);
      }

      // Topological Configuration
      if (Params.Input[2].SourceCount == 0)
      {
        Attributes.ExpireLayout();
        Attributes.PerformLayout();

        GH_ValueList valueList = new GH_ValueList();
        valueList.ListItems.Clear();
        // Values 0 and 1 fall inside the range that SolveInstance checks for input 2 before
        // remapping.
        valueList.ListItems.Add(new GH_ValueListItem("Inbetween", "0"));
        valueList.ListItems.Add(new GH_ValueListItem("Peripheral", "1"));
        valueList.CreateAttributes();
        valueList.NickName = "Topological Configuration";
        document.AddObject(valueList, false, 1);
        Params.Input[2].AddSource(valueList);

        PointF pivot = Params.Input[2].Attributes.Pivot;
        valueList.Attributes.Pivot = new PointF(pivot.X - 144 , pivot.Y - 11);
      }

      // Binomial Flip
      if (Params.Input[3].SourceCount == 0)
      {
        Attributes.ExpireLayout();
        Attributes.PerformLayout();

        // The toggle feeds Flip a single boolean, which SolveInstance repeats across every rule in
        // the list.
        GH_BooleanToggle valueBool = new GH_BooleanToggle();
        document.AddObject(valueBool, false, int.MaxValue);
        Params.Input[3].AddSource(valueBool);

        PointF pivot = Params.Input[3].Attributes.Pivot;
        valueBool.Attributes.Pivot = new PointF(pivot.X - 161, pivot.Y - 11);
      }

        base.AddedToDocument(document);
    }


    /// <summary>
    /// Registers all the input parameters for this component.
    /// </summary>
    protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
          // List access: each integer in the list becomes one ForceSelection in the output.
          pManager.AddIntegerParameter("Force selection rule ID", "index", "The force selection rule ID", GH_ParamAccess.list);
          // Item access with a default of 0, so an unwired input still resolves to index 0.
          pManager.AddIntegerParameter("Type of force set", "Type", "The type force set [0: monomial, 1: binomial, 2: trinomial]", GH_ParamAccess.item, 0);
          pManager.AddIntegerParameter("Topological Configuration", "TopoConfig", "The topological configuration [0: inbetween, 1: peripheral, 2: central]", GH_ParamAccess.item,0);
          // List access lets each rule carry its own flip; a single value is broadcast to all
          // rules in SolveInstance.
          pManager.AddBooleanParameter("Flip forces order", "Flip", "Swaps the involved forces of Binomials" , GH_ParamAccess.list, false);

          pManager[0].WireDisplay = GH_ParamWireDisplay.hidden;
          pManager[1].WireDisplay = GH_ParamWireDisplay.hidden;
          pManager[2].WireDisplay = GH_ParamWireDisplay.hidden;
          pManager[3].WireDisplay = GH_ParamWireDisplay.hidden;
          // Optional, so an unwired Flip does not block the solve.
          pManager[3].Optional = true;

        }

    /// <summary>
    /// Registers all the output parameters for this component.
    /// </summary>
    protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Force selection rule", "Rule:ForceS", "The force selection rule as object", GH_ParamAccess.item);
        }

    /// <summary>
    /// This is the method that actually does the work.
    /// </summary>
    protected override void SolveInstance(IGH_DataAccess DA)
    {
      // create a null-rule
      forceSrule = ForceSelectionRule.Undefined;

      // user input 0 => force selection rule
      List<ForceSelectionRule> rules = new List<ForceSelectionRule>();
      List<int> listInt;
      if (DA.TryGetList(0, out listInt))
      {
        foreach (var item in listInt)
        {
          // The range check leaves Undefined out, so only indices that map to a rule pass; an
          // Undefined rule would make CallBack re-solve for ever.
          if (item >= 0 && item < Enum.GetNames(typeof(ForceSelectionRule)).Length-1)
          {
            rules.Add(TransformationHelper.RemapForceSelectionRule(item));
          }
          else
          {
            // One bad index aborts the whole solve, so nothing is output and CallBack is not
            // scheduled.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The force selection rule is not valid.");
            return;
          }
        }
      }
      else
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The force selection rule is not valid.");
        return;
      }

      // user input 1 => typeOfForceSet
      int typeOfForceSet = 0;
      // Input 1 is read as an int first; if that read fails, it is read as a string and parsed.
      if (DA.TryGetItem(1, out int resultType))
      {
        // The accepted range is 0 to the count of ForceSetType names minus one, inclusive.
        if (resultType >= 0 && resultType <= Enum.GetNames(typeof(ForceSetType)).Length-1)
        {
          type = TransformationHelper.RemapForceSetType(resultType);
        }
        else
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The type of force set input is not valid.");
          return;
        }
      }
      else if (DA.TryGetItem(1, out string resultTypeStr))
      {
        // When parsing fails, int.TryParse sets typeOfForceSet to 0, so unparsable text falls back
        // to index 0 instead of raising an error.
        int.TryParse(resultTypeStr, out typeOfForceSet);
        if (typeOfForceSet >= 0 && typeOfForceSet <= Enum.GetNames(typeof(ForceSetType)).Length - 1)
        {
          type = TransformationHelper.RemapForceSetType(typeOfForceSet);
        }
        else
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The type of force set input is not valid.");
          return;
        }
      }
      else
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The type of force set input is not valid.");
        return;
      }

      // user input 2 => topological configuration
      int topoConfig = 0;
      if (DA.TryGetItem(2, out int resultConfig))
      {
        if (resultConfig >= 0 && resultConfig <= Enum.GetNames(typeof(TopologicalConfiguration)).Length-1)
        {
          config = TransformationHelper.RemapTopologicalConfiguration(resultConfig);
        }
        else
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The topological configuration input is not valid.");
          return;
        }
      }
      else if (DA.TryGetItem(2, out string resultConfigStr))
      {
        // As with input 1, unparsable text becomes 0 and passes the range check.
        int.TryParse(resultConfigStr, out topoConfig);
        if (topoConfig >= 0 && topoConfig <= Enum.GetNames(typeof(TopologicalConfiguration)).Length - 1)
        {
          config = TransformationHelper.RemapTopologicalConfiguration(topoConfig);
        }
        else
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The topological configuration input is not valid.");
          return;
        }
      }
      else
      {
        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The configuration input is not valid.");
        return;
      }

      // check add. input for binomials: bool; an empty Flip input keeps its default, false
      List<bool> flipOrder = new List<bool> { false };
      // Only a successful read replaces the default list holding one false.
      if (DA.TryGetList(3, out List<bool> inputFlipOrder))
      {
        flipOrder = inputFlipOrder;
      }

      // Broadcasts whichever side holds a single value. Rules [A, B, C] with flips [true] become
      // flips [true, true, true], and rules [A] with flips [true, false] become rules [A, A];
      // counts such as 2 and 3 are rejected. An empty rule list matches no branch, and the loop
      // then outputs an empty list.
      if (flipOrder.Count != rules.Count)
      {
        if (flipOrder.Count == 1 && rules.Count > 1)
        {
          flipOrder = Enumerable.Repeat(flipOrder[0], rules.Count).ToList();
        }
        else if (flipOrder.Count > 1 && rules.Count == 1)
        {
          rules = Enumerable.Repeat(rules[0], flipOrder.Count).ToList();
        }
        else if (flipOrder.Count > 1 && rules.Count > 1 && flipOrder.Count != rules.Count)
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The number of 'Flip' and 'index' values must be identical.");
          return;
        }
      }

      // callback
      GH_Document doc = OnPingDocument();
      // CallBack runs after this solution and reads forceSrule, which by then holds the last rule
      // processed in the loop below. The extra input is therefore chosen by the last rule in the
      // list.
      doc.ScheduleSolution(0, CallBack);


      List<ForceSelection> forceSs = new List<ForceSelection>();
      for (int i = 0; i < rules.Count; i++)
      {
        // Stored in the field rather than a local so that CallBack can see it.
        forceSrule = rules[i];

        if (forceSrule == ForceSelectionRule.ClosestToPoint)
        {
          // Until CallBack has added the fifth input, ClosestToPoint entries produce nothing; the
          // re-solve triggered by CallBack fills them in.
          if (Params.Input.Count == 5)
          {
            // call additional input for point coordinates (x,y,z)
            Point3d pt = new Point3d();
            // An empty Point input leaves pt at the default Point3d, the origin.
            if (DA.TryGetItem(4, out Point3d resultPt))
            {
              pt = resultPt;
            }

            forceSs.Add(new ForceSelection(type, config, pt, flipOrder[i]));
          }
        }
        else if (rules[i] == ForceSelectionRule.Random)
        {
          // call additional input for integer seed value
          int intSeed = 0;
          // This branch does not check the input count; when input 4 yields no integer, the seed
          // stays 0.
          if (DA.TryGetItem(4, out int resultSeed))
          {
            intSeed = resultSeed;
          }
          forceSs.Add(new ForceSelection(rules[i], type, config, intSeed, flipOrder[i]));

        }
        else if (Params.Input.Count == 4)
        {
          forceSs.Add(new ForceSelection(rules[i], type, config, flipOrder[i]));
        }
      }
      DA.SetDataList(0, forceSs);

    }

    /// <summary>
    /// Gets the unique ID for this component.
    /// </summary>
    public override Guid ComponentGuid
        {
            get { return new Guid("11f0995d-56ab-4263-8e1d-c31a88386a95"); }
        }

    /// <summary>
    /// CallBack method that updates the additional input parameters after a solution
    /// </summary>
    public void CallBack(GH_Document gH_Document)
    {
      // Each branch compares the current inputs with what forceSrule needs and returns early when
      // they already match. These early returns end the solve-callback cycle, because every other
      // path expires the solution again.
      if (forceSrule == ForceSelectionRule.ClosestToPoint)
      {
        // Relies on the NickName set in CreatePtParameter; if that name changes, this check never
        // matches and the input is rebuilt on every callback.
        if (Params.Input.Count == 5 && Params.Input[4].NickName == "Point") return;

        // Removes inputs from the last one down to index 4, so the indices of the remaining inputs
        // stay valid during removal.
        for (int i = Params.Input.Count - 1; i > 3; i--)
        {
          Params.UnregisterInputParameter(Params.Input[i]);
          Params.OnParametersChanged();
        }
        Params.RegisterInputParam(CreatePtParameter(GH_ParameterSide.Input, 4));
      }
      else if (forceSrule == ForceSelectionRule.Random)
      {
        // Matches the NickName set in CreateRandomSeed.
        if (Params.Input.Count == 5 && Params.Input[4].NickName == "Seed") return;

        for (int i = Params.Input.Count - 1; i > 3; i--)
        {
          Params.UnregisterInputParameter(Params.Input[i]);
          Params.OnParametersChanged();
        }
        Params.RegisterInputParam(CreateRandomSeed(GH_ParameterSide.Input, 4));
      }
      else if (forceSrule != ForceSelectionRule.Undefined)
      {
        // Any other defined rule needs exactly the four base inputs, so any extra input is
        // stripped.
        if (Params.Input.Count == 4) return;

        for (int i = Params.Input.Count - 1; i > 3; i--)
        {
          Params.UnregisterInputParameter(Params.Input[i]);
          Params.OnParametersChanged();
        }
      }


      // Reached after a layout change, or directly when forceSrule is Undefined;
      // ExpireSolution(true) then re-solves with the current inputs.
      Params.OnParametersChanged();
      VariableParameterMaintenance();
      ExpireSolution(true);

    }

    /// <summary>
    /// Returning false here and in CanRemoveParameter keeps users from adding or removing inputs on
    /// the canvas.
    /// </summary>
    public bool CanInsertParameter(GH_ParameterSide side, int index)
    {
      return false;
    }
    public bool CanRemoveParameter(GH_ParameterSide side, int index)
    {
      return false;
    }
    public IGH_Param CreateParameter(GH_ParameterSide side, int index)
    {
      return null;
    }
    public bool DestroyParameter(GH_ParameterSide side, int index)
    {
      return true;
    }
    /// <summary>
    /// side and index are ignored; the position comes from the order of registration in CallBack.
    /// </summary>
    public IGH_Param CreatePtParameter(GH_ParameterSide side, int index)
    {
      Param_Point param = new Param_Point();

      param.Name = "New Point";
      param.NickName = "Point";
      param.Description = "The user-selected location of the new introduced node as cartesian-coordinates";
      param.Access = GH_ParamAccess.item;
      // Optional, so an empty Point input does not stop the solve; SolveInstance then uses the
      // origin.
      param.Optional = true;

      return param;
    }

    public IGH_Param CreateRandomSeed(GH_ParameterSide side, int index)
    {
      Param_Integer param = new Param_Integer();

      param.Name = "Seed Number";
      param.NickName = "Seed";
      param.Description = "The random policy's seed number (as integer)";
      param.Access = GH_ParamAccess.item;
      // Optional, so an empty Seed input leaves the seed at 0 in SolveInstance.
      param.Optional = true;

      return param;
    }
    public void VariableParameterMaintenance()
    { 
    }

  }
}
