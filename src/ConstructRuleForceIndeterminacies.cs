/*
 * Turns a rule index into force-indeterminacies objects and changes its own inputs to suit the
 * chosen rule. When first placed with input 0 unwired, it adds a value list of the
 * ForceIndeterminaciesRule names other than Undefined, numbered from zero. SolveInstance validates
 * the index, stores the rule in a field and schedules CallBack. It then reads the extra inputs
 * that rule needs: a seed and an absolute value for Random, or a number list read in pairs for
 * Defined. CallBack runs after the solution, replaces every input after the first with the ones
 * the stored rule needs, and expires the solution so it runs again on those inputs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using LibraLib;
using GalapagosComponents;

namespace LibraGH.Integration
{
    /// <summary>
    /// Component to construct a force indeterminacies rule
    /// </summary>
    public class ConstructRuleForceIndeterminacies : BaseComponent, IGH_VariableParameterComponent
    { 
        /// <summary>
        /// Holds the rule from the last valid index so that CallBack, which runs outside
        /// SolveInstance, knows which inputs to build.
        /// </summary>
        private ForceIndeterminaciesRule forceIrule = ForceIndeterminaciesRule.Undefined;

        /// <summary>
        /// Constructor
        /// </summary>
        public ConstructRuleForceIndeterminacies()
          : base("Construct Force Indeterminacies Rule", "ForceIRule", "Construct a force indeterminacies rule", ComponentCategory.Transform,GH_Exposure.primary, LibraGH.Properties.Resources.icon_indeterminacies_rule) { }

        /// <summary>
        /// On document added, a force indeterminacies rule dropdown will automatically replace the regular parameter
        /// </summary>
        /// <param name="document">Document</param>
        public override void AddedToDocument(GH_Document document)
        {
            // The dropdown is only created when input 0 has no source, so an existing connection
            // is kept.
            if (Params.Input[0].SourceCount == 0)
            {
                this.Attributes.ExpireLayout();
                this.Attributes.PerformLayout();
                GH_ValueList menu = new GH_ValueList();
                
                menu.ListItems.Clear();
                int i = 0;
                // i only advances for kept names, so item values run from 0 with no gap wherever
                // Undefined sits in the enum, matching the range SolveInstance accepts.
                foreach (string name in Enum.GetNames(typeof(ForceIndeterminaciesRule)))
                {
                    if (name != "Undefined")
                    {
                        menu.ListItems.Add(new GH_ValueListItem(name, i.ToString()));
                        i++;
                    }
                }
                menu.CreateAttributes();
                menu.NickName = "Force Indeterminacies Rule";
                document.AddObject(menu, false, 1);
                Params.Input[0].AddSource(menu);
                var p = Params.Input[0].Attributes.Pivot;
                // Places the menu 208 units left of and 11 units above the input grip.
                menu.Attributes.Pivot = new PointF(p.X - 208, p.Y - 11);
            }
            base.AddedToDocument(document); 
        }

        /// <summary>
        /// Register input parameters
        /// </summary>
        /// <param name="pManager">Input paramter manager</param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Only this input is registered up front; the rule-specific inputs at index 1 and
            // above are added later by CallBack.
            pManager.AddIntegerParameter("Force indeterminacies rule ID", "index", "The force indeterminacies rule ID", GH_ParamAccess.item);
            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
        }

        /// <summary>
        /// Register output parameters
        /// </summary>
        /// <param name="pManager">Output paramter manager</param>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // List access, because Defined outputs one object per value pair while Random outputs
            // a single object.
            pManager.AddGenericParameter("Force indeterminacies rule", "Rule:ForceI", "The force indeterminacies rule as object", GH_ParamAccess.list);
        }

        /// <summary>
        /// Solve Instance
        /// </summary>
        /// <param name="DA">Data access</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // An integer read succeeds for the dropdown's values; other data falls through to the
            // text attempt below.
            if (GH_Converter.TryGetItem<int>(DA, 0, out int index))
            {
                // The upper bound leaves Undefined out, so it equals the number of items in the
                // dropdown.
                if (index >= 0 && index < Enum.GetNames(typeof(ForceIndeterminaciesRule)).Length - 1)
                {
                    forceIrule = TransformationHelper.RemapForceIndeterminaciesRule(index);
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The force indeterminacies rule is not valid.");
                    return;
                }
            }
            else
            {
                // When the input cannot be read as an integer it is tried as text; unparsable text
                // leaves result null, which fails the range check.
                if (GH_Converter.TryGetItem<string>(DA, 0, out string data))
                {
                    int? result = null;
                    if (int.TryParse(data, out int d))
                        result = d;
                    if (result >= 0 && result < Enum.GetNames(typeof(ForceIndeterminaciesRule)).Length - 1)  
                    {
                        forceIrule = TransformationHelper.RemapForceIndeterminaciesRule(result);
                    }
                    else
                    { 
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The force indeterminacies rule is not valid.");
                        return;
                    }
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The force indeterminacies rule is not valid.");
                    return;
                }
            }

            // Inputs are not changed during this solve. ScheduleSolution with a zero delay runs
            // CallBack after the current solution ends, where the inputs are rebuilt.
            GH_Document doc = OnPingDocument();
            doc.ScheduleSolution(0, CallBack);

            // This runs on the current inputs, so after a rule change it can first report an
            // error: choosing Random while the Defined layout (2 inputs) is present ends at the
            // error below until CallBack rebuilds the inputs and the solution runs again.
            if (forceIrule == ForceIndeterminaciesRule.Random)
            {
                if (Params.Input.Count == 3)
                {
                    // Seed and Absolute are both optional, so if either is empty the error is
                    // raised and no output is set.
                    if (GH_Converter.TryGetItem<int>(DA, 1, out int seed) && GH_Converter.TryGetItem<double>(DA, 2, out double absValue))
                    {
                        // Only the magnitude is kept, so -5 and 5 give the same object.
                        DA.SetData(0, new ForceIndeterminacies(seed, Math.Abs(absValue)));
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The seed or the absolute value is not valid.");
                    }
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The seed or the absolute value is not valid.");
                }
            }
            else if (forceIrule == ForceIndeterminaciesRule.Defined)
            {
                List<ForceIndeterminacies> forceIndeterminacies = new List<ForceIndeterminacies>();
                if (GH_Converter.TryGetList<double>(DA, 1, out List<double> data))
                {
                    if (data.Count >= 2)
                    {
                        // Values are taken in consecutive pairs. With 5 values, two objects are
                        // built from indices 0–1 and 2–3, and the fifth value is ignored.
                        for (int i = 0; i < data.Count/2; i++)
                        {
                            forceIndeterminacies.Add(new ForceIndeterminacies(data[2*i], data[2*i+1]));
                        }
                        DA.SetDataList(0, forceIndeterminacies);
                    }
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The minimum number of force indeterminacies is 2. \nWARNING #1: At least two values (genes) are required.\nWARNING #2: The minimum and maximum values (bounds) are highly recommended to be equal in absolute value (e.g. [-a,a]");
                    }
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The force indeterminacies input is not valid\nThe force indeterminacies are defined via a GenePool component.\nWARNING #1: At least three values (genes) are required.\nWARNING #2: The minimum and maximum values (bounds) are highly recommended to be equal in absolute value (e.g. [-a,a])");
                }
            }
        }

        /// <summary>
        /// Component Guid
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("1d0a5378-1003-4a33-987c-1cd3b2033387"); } }

        #region Variable Method
        public void CallBack(GH_Document GH_Document)
        {
            // Returns early when the inputs already match the rule. Without this, each solve would
            // rebuild the inputs and expire again, repeating without end.
            if (forceIrule == ForceIndeterminaciesRule.Random)
            {
                if (Params.Input.Count == 3)
                    if (Params.Input[1].NickName == "Seed" && Params.Input[2].NickName == "Absolute") return;
                
                // Removes from the last input down to index 1, so removals do not shift inputs not
                // yet visited and the rule input at index 0 is kept.
                for ( int i = Params.Input.Count -1; i >0; i--)
                {
                    Params.UnregisterInputParameter(Params.Input[i]);
                    Params.OnParametersChanged();
                }

                // Seed goes to index 1 and Absolute to index 2, the positions SolveInstance reads
                // for Random.
                Params.RegisterInputParam(CreateParameter(GH_ParameterSide.Input, 1));
                Params.RegisterInputParam(CreateAbsoluteParameter(GH_ParameterSide.Input, 2));
            }
            else if ( forceIrule == ForceIndeterminaciesRule.Defined)
            {
                // Only an input named Forces at index 1 counts as the Defined layout already being
                // in place.
                if (Params.Input.Count == 2)
                    if (Params.Input[1].NickName == "Forces") return;

                for (int i = Params.Input.Count - 1; i > 0; i--)
                {
                    Params.UnregisterInputParameter(Params.Input[i]);
                    Params.OnParametersChanged();
                }

                // The gene-pool input supplies the number list that SolveInstance reads in pairs.
                Params.RegisterInputParam(CreateGenesPoolParameter(GH_ParameterSide.Input, 1));      
            }

            // Notifies Grasshopper of the new inputs and expires the solution, so SolveInstance
            // runs again with them.
            Params.OnParametersChanged();
            VariableParameterMaintenance();
            ExpireSolution(true);

        }
        /// <summary>
        /// Users cannot add inputs from the interface; only CallBack changes them.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            return false;
        }
        /// <summary>
        /// Users cannot remove inputs from the interface either.
        /// </summary>
        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            return false;
        }
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }
        /// <summary>
        /// Used by CallBack to build the seed input; side and index are not used.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            Param_Integer param = new Param_Integer();
            param.Name = $"Seed";
            param.NickName = $"Seed";
            param.Description = $"The seed number for randomness";
            param.Access = GH_ParamAccess.item;
            param.Optional = true;
            return param;
        }

        /// <summary>
        /// Builds the magnitude input that the Random rule reads at index 2; Math.Abs is applied to
        /// its value.
        /// </summary>
        public IGH_Param CreateAbsoluteParameter(GH_ParameterSide side, int index)
        {
            Param_Number param = new Param_Number();
            param.Name = $"Absolute";
            param.NickName = $"Absolute";
            param.Description = $"The absolute value of the force magnitude";
            param.Access = GH_ParamAccess.item;
            param.Optional = true;

            return param;
        }
        public IGH_Param CreateMagnitude1Parameter(GH_ParameterSide side, int index)
        {
            Param_Number param = new Param_Number();
            param.Name = $"N1";
            param.NickName = $"N1";
            param.Description = $"The N1 force magnitude";
            param.Access = GH_ParamAccess.item;
            param.Optional = true;
            return param;
        }

        public IGH_Param CreateMagnitude2Parameter(GH_ParameterSide side, int index)
        {
            Param_Number param = new Param_Number();
            param.Name = $"N2";
            param.NickName = $"N2";
            param.Description = $"The N2 force magnitude";
            param.Access = GH_ParamAccess.item;
            param.Optional = true;
            return param;
        }

        public IGH_Param CreateMagnitude3Parameter(GH_ParameterSide side, int index)
        {
            Param_Number param = new Param_Number();
            param.Name = $"N3";
            param.NickName = $"N3";
            param.Description = $"The N3 force magnitude";
            param.Access = GH_ParamAccess.item;
            param.Optional = true;
            return param;
        }

        public IGH_Param CreateGenesPoolParameter(GH_ParameterSide side, int index)
        {
            GalapagosGeneListObject param = new GalapagosGeneListObject();
            param.Name = $"Genes";
            param.NickName = $"Forces";
            param.Description = $"The genes pool for force indeterminacies. The minimum number of force indeterminacies is 2. \nWARNING #1: At least two values (genes) are required.\nWARNING #2: The minimum and maximum values (bounds) are highly recommended to be equal in absolute value (e.g. [-a,a]";
            param.Access = GH_ParamAccess.list;
            // Unlike Seed and Absolute this input is required, since Defined has no fallback
            // values.
            param.Optional = false;
            return param;
        }
        public void VariableParameterMaintenance()
        {
        }
        #endregion
    }
}
