/*
 * Turns a rule choice, a clearance and a rule-specific third input into a list of NodePlacement
 * objects. When first added with unwired inputs, it attaches a value list of the rule names and a
 * clearance slider. SolveInstance records the chosen rule in nodePrule and schedules CallBack.
 * CallBack then reshapes the inputs so that only a Point, a t list, a Seed or no third input
 * follows the first two, and re-solves. The third input is read at index 2 and recognised by its
 * nickname, so SolveInstance, CallBack and the Create methods must agree on these names.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using LibraLib;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using GeometryLib;
using GH_IO.Serialization;
using LibraGH.Properties;
using Grasshopper.Kernel.Special;
using Grasshopper;

namespace LibraGH.Integration
{
    public class ConstructNodePlacementRule : BaseComponent, IGH_VariableParameterComponent
    {
        NodePlacement nodePlacementObj = new NodePlacement();
        /// <summary>
        /// Written by SolveInstance and read by CallBack after the solution ends; it decides which
        /// third input CallBack builds.
        /// </summary>
        NodePlacementRule nodePrule = NodePlacementRule.Undefined;

        public ConstructNodePlacementRule()
          : base("Construct Node Placement Rule", "NodePRule",
              "Construct a node placement rule",
              ComponentCategory.Transform, GH_Exposure.primary, Resources.icon_node_placement_rule)
        { }

        public override void AddedToDocument(GH_Document document)
        {
            // Only empty inputs get a default source, so inputs already wired are left alone.
            if (Params.Input[0].SourceCount == 0)
            {
                Attributes.ExpireLayout();
                Attributes.PerformLayout();
                var valueList = new GH_ValueList();
                valueList.ListItems.Clear();
                var i = 0;
                // Values run 0, 1, 2… over the names in declaration order, with Undefined skipped.
                // For example, if Undefined were the third of five names, the fourth name would
                // get value 2. SolveInstance passes this value to
                // TransformationHelper.RemapNodePlacementRule to get the rule back.
                foreach (var item in Enum.GetNames(typeof(NodePlacementRule)))
                {
                    if (item != "Undefined")
                    {
                        valueList.ListItems.Add(new GH_ValueListItem(item, i.ToString()));
                        i++;
                    }

                }
                valueList.CreateAttributes();
                valueList.NickName = "Node Placement Rule";
                // Inserted at index 1 of the document's objects, unlike the slider below, which
                // goes to the end.
                document.AddObject(valueList, false, 1);
                Params.Input[0].AddSource(valueList);
                var pivot = Params.Input[0].Attributes.Pivot;

                valueList.Attributes.Pivot = new System.Drawing.PointF(pivot.X - 181, pivot.Y - 11);
            }

            if (Params.Input[1].SourceCount == 0)
            {
                Attributes.ExpireLayout();
                Attributes.PerformLayout();
                var number = new GH_NumberSlider();
                number.CreateAttributes();
                document.AddObject(number, false, int.MaxValue);
                Params.Input[1].AddSource(number);
                // Range and decimals are set before the value, so 0.025 falls inside the 0 to 1
                // range and is shown at three decimals.
                number.Slider.Minimum = 0;
                number.Slider.Maximum = 1;
                number.Slider.DecimalPlaces = 3;
                number.SetSliderValue((decimal)0.025);
                var pivot = Params.Input[1].Attributes.Pivot;
                number.Attributes.Pivot = new System.Drawing.PointF(pivot.X - 294, pivot.Y - 10);
            }

            base.AddedToDocument(document);

        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            
            // Only these two inputs are fixed; a third input at index 2 is added and swapped by
            // CallBack.
            pManager.AddIntegerParameter("Node placement rule ID", "index", "The node placement rule ID", GH_ParamAccess.item);
            pManager.AddNumberParameter("min distance to model", "Clearance", "The minimum distance to the existing structure", GH_ParamAccess.item);
            pManager[1].Optional = true;
            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[1].WireDisplay = GH_ParamWireDisplay.faint;

        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            // List access because NormalParameter and P_Q_Connect can give one NodePlacement per
            // value of the third input.
            pManager.AddGenericParameter("Node placement rule", "Rule:NodeP", "The node placement rule as object", GH_ParamAccess.list);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // Reset on each solve so a failed read leaves Undefined rather than the previous rule.
            nodePrule = NodePlacementRule.Undefined;

            int ruleIndex;
            // The upper bound leaves Undefined out: an index that maps to no rule is an error, as
            // CallBack would otherwise re-solve for ever.
            if (GH_Converter.TryGetItem(DA, 0, out ruleIndex) && ruleIndex >= 0 && ruleIndex < Enum.GetNames(typeof(NodePlacementRule)).Length - 1)
            {
                nodePrule = TransformationHelper.RemapNodePlacementRule(ruleIndex);
                if (nodePrule == NodePlacementRule.P_Q_Connect)
                {
                    // A single line means the note has not been added yet, so repeated solves
                    // don't append it again.
                    if (this.Message.Split('\n').Length == 1)
                    {
                        this.Message += "\nEntR=ignored, ForceI=ignored\nKeep \"Clean Model\" OFF";
                    }
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The node placement rule is not valid.");
                return;
            }

            if (!GH_Converter.TryGetItem(DA, 1, out double minClr))
            {
                // Without a clearance value, Geometry.Tolerance is used.
                minClr = Geometry.Tolerance;
            }

            // CallBack is scheduled before input 2 is read, because the inputs are changed after
            // this solution rather than during it. On the first solve after switching rules, input
            // 2 may still be missing or of the old kind; CallBack replaces it and re-solves.
            var doc = OnPingDocument();
            doc.ScheduleSolution(0, CallBack);

            var np = new List<NodePlacement>();

            // A valid rule that none of the branches below handle outputs an empty list.
            if (nodePrule == NodePlacementRule.RandomUniform)
            {
                int seed;
                if (GH_Converter.TryGetItem(DA, 2, out seed))
                {
                    np.Add(new NodePlacement(minClr, seed));
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The node palcement rule is not valid.");
                    return;
                }

            }
            else if (nodePrule == NodePlacementRule.NormalParameter)
            {
                List<double> tValues;
                // Each t value gives its own NodePlacement; for example, t = {0.25, 0.5} outputs
                // two.
                if (GH_Converter.TryGetList(DA, 2, out tValues))
                {
                    foreach (var tValue in tValues)
                    {
                        np.Add(new NodePlacement(nodePrule, minClr, tValue));
                    }
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The node placement rule is not valid.");
                    return;
                }
            }
            else if (nodePrule == NodePlacementRule.P_Q_Connect)
            {
                List<double> angles;
                if (GH_Converter.TryGetList(DA, 2, out angles))
                {
                    foreach (var angle in angles)
                    {
                        double angleModified = double.NaN;
                        // Angles are clamped to 0.111111–0.888889, i.e. 20/180 and 160/180 as
                        // named in the warnings. For example, 0.05 becomes 0.111111 with a
                        // warning, 0.95 becomes 0.888889, and 0.5 passes unchanged.
                        if (angle < 0.111111)
                        {
                            angleModified = 0.111111;
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"The angle is too small and it is therefore limited to 20 degrees (or 0.11 radians).");
                        }
                        else if (angle > 0.888889)
                        {
                            angleModified = 0.888889;
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"The angle is too large and it is therefore limited to 160 degrees (or 0.88 radians).");
                        }
                        else
                        {
                            angleModified = angle;
                        }
                        np.Add(new NodePlacement(nodePrule, minClr, angleModified));
                    }
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The node placement rule is not valid.");
                    return;
                }
            }
            else if (nodePrule == NodePlacementRule.UserDefinedPoint)
            {
                Point3d userdefinedPoint;
                if (GH_Converter.TryGetItem(DA, 2, out userdefinedPoint))
                {
                    // Checking the count and nickname stops a leftover t or Seed input from being
                    // read as a point before CallBack swaps it.
                    if (Params.Input.Count == 3 && Params.Input[2].NickName == "Point")
                        np.Add(new NodePlacement(userdefinedPoint));
                    else
                    {
                        AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The node placement rule and the number of input values do not match.");
                        return;
                    }
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The node placement rule is not valid.");
                    return;
                }

            }
            else if (nodePrule == NodePlacementRule.P_Q_BoundaryConnection || nodePrule == NodePlacementRule.Random || nodePrule == NodePlacementRule.end_node)
            {
                // These rules need no third input; a leftover one from a previous rule gives an
                // error until CallBack removes it.
                if (Params.Input.Count == 2)
                {
                    np.Add(new NodePlacement(nodePrule, minClr));
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The node palcement rule is not valid.");
                    return;
                }
            }
            else if (nodePrule == NodePlacementRule.EntasisRemove)
            {
                // Same requirement as above: exactly the two fixed inputs.
                if (Params.Input.Count == 2)
                {
                    np.Add(new NodePlacement(nodePrule, minClr));
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The node palcement rule is not valid.");
                    return;
                }
            }

            DA.SetDataList(0, np);
        }

        /// <summary>
        /// Fixed identity that saved documents use for this component type.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("8d2e9ba4-fa99-4eeb-9b7b-64ed19ffc67c"); }
        }

        /// <summary>
        /// Runs after the scheduled solution and makes the inputs match nodePrule. When the right
        /// third input, or none, is already there, it returns without expiring, which stops the
        /// solve–schedule–re-solve cycle. Otherwise it drops every input above index 1 and adds the
        /// required one at index 2.
        /// </summary>
        public void CallBack(GH_Document gH_Document)
        {


            if (nodePrule == NodePlacementRule.UserDefinedPoint)
            {
                if (Params.Input.Count == 3 && Params.Input[2].NickName == "Point")
                    return;

                // Removing from the last index down keeps the remaining indices valid while the
                // list shrinks.
                for (int i = Params.Input.Count - 1; i > 1; i--)
                {
                    this.Params.UnregisterInputParameter(this.Params.Input[i]);
                    Params.OnParametersChanged();
                }
                Params.RegisterInputParam(CreatePtParameter(GH_ParameterSide.Input, 2));
            }
            else if (nodePrule == NodePlacementRule.NormalParameter || nodePrule == NodePlacementRule.P_Q_Connect)
            {
                if ((Params.Input.Count == 3 && Params.Input[2].NickName == "t"))
                    return;


                for (int i = Params.Input.Count - 1; i > 1; i--)
                {
                    this.Params.UnregisterInputParameter(this.Params.Input[i]);
                    Params.OnParametersChanged();
                }
                Params.RegisterInputParam(CreateTParameter(GH_ParameterSide.Input, 2));
            }
            else if (nodePrule == NodePlacementRule.RandomUniform)
            {
                if (Params.Input.Count == 3 && Params.Input[2].NickName == "Seed")
                    return;

                for (int i = Params.Input.Count - 1; i > 1; i--)
                {
                    this.Params.UnregisterInputParameter(this.Params.Input[i]);
                    Params.OnParametersChanged();
                }
                Params.RegisterInputParam(CreateRandomSeed(GH_ParameterSide.Input, 2));
            }
            else if (nodePrule == NodePlacementRule.P_Q_BoundaryConnection || nodePrule == NodePlacementRule.EntasisRemove || nodePrule == NodePlacementRule.Random || nodePrule == NodePlacementRule.end_node)
            {
                if (Params.Input.Count == 2)
                    return;
                for (int i = Params.Input.Count - 1; i > 1; i--)
                {
                    this.Params.UnregisterInputParameter(this.Params.Input[i]);
                    Params.OnParametersChanged();
                }
            }



            // Reached when no branch returned early. ExpireSolution(true) then re-solves, and that
            // solve schedules CallBack again, which now returns early.
            Params.OnParametersChanged();
            this.VariableParameterMaintenance();
            this.ExpireSolution(true);
        }
        /// <summary>
        /// Returning false for both keeps users from adding or removing inputs on the canvas,
        /// leaving all changes to the inputs to CallBack.
        /// </summary>
        public bool CanInsertParameter(GH_ParameterSide side, int index)
        {
            return false;
        }

        public bool CanRemoveParameter(GH_ParameterSide side, int index)
        {
            return false;
        }
        public bool DestroyParameter(GH_ParameterSide side, int index)
        {
            return true;
        }

        /// <summary>
        /// Returns null because inputs are never inserted through the interface; CallBack builds
        /// them with the methods below.
        /// </summary>
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            return null;
        }

        public IGH_Param CreatePtParameter(GH_ParameterSide side, int index)
        {
            var myParam = new Grasshopper.Kernel.Parameters.Param_Point();
            myParam.Name = "New Point";
            // CallBack and SolveInstance find this input by the nickname "Point", and the t and
            // Seed inputs by theirs. Renaming any of them makes CallBack rebuild that input on
            // every pass and re-solve without end.
            myParam.NickName = "Point";
            myParam.Description = "The user-selected location of the new introduced node as cartesian-coordinates";
            myParam.Access = GH_ParamAccess.item;
            // Optional lets the component solve with this input unconnected, leaving SolveInstance
            // to report the missing value.
            myParam.Optional = true;

            return myParam;
        }
        public IGH_Param CreateTParameter(GH_ParameterSide side, int index)
        {
            var myParam = new Grasshopper.Kernel.Parameters.Param_Number();
            myParam.Name = "tParam";
            myParam.NickName = "t";
            myParam.Description = "The user-defined t-parameter in the specified (constrained) domain as heterogeneous-coordinates [0,1]";
            // List access because each t value, or each angle under P_Q_Connect, yields its own
            // NodePlacement.
            myParam.Access = GH_ParamAccess.list;
            myParam.Optional = true;

            return myParam;
        }

        public IGH_Param CreateRandomSeed(GH_ParameterSide side, int index)
        {
            var myParam = new Grasshopper.Kernel.Parameters.Param_Integer();
            myParam.Name = "Seed Number";
            myParam.NickName = "Seed";
            myParam.Description = "The random policy's seed number (as integer)";
            myParam.Access = GH_ParamAccess.item;
            myParam.Optional = true;
            return myParam;
        }

        /// <summary>
        /// Empty; CallBack still calls it after reshaping the inputs.
        /// </summary>
        public void VariableParameterMaintenance()
        {

        }


    }
}
