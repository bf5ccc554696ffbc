/*
 * Builds a TransformationConstraint from a constraint index, together with extra inputs that
 * depend on the chosen type. On placement, a value list is wired into the index input if it has no
 * source. SolveInstance validates and remaps the index into the transfConstraint field, schedules
 * CallBack, and reads bounds or a length list only when the inputs already have the matching
 * shape; otherwise it outputs a default constraint. CallBack, running after the solution, rebuilds
 * the inputs after index 0 to suit transfConstraint and expires the solution when they changed, so
 * the component re-solves with the new inputs.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using LibraGH.Properties;
using LibraLib;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace LibraGH.Integration
{
    /// <summary>
    /// Extra inputs are changed only in code by CallBack; CanInsertParameter and CanRemoveParameter
    /// refuse edits made on the canvas.
    /// </summary>
    public class ConstructTransformationConstraints : BaseComponent, IGH_VariableParameterComponent
    {
        // member variables
        ConstraintType transfConstraint = ConstraintType.Undefined;
        
        /// <summary>
        /// Initializes a new instance of the ConstructTransformationConstraints class.
        /// </summary>
        public ConstructTransformationConstraints()
      : base("Construct Transformation Constraint", "Constraint",
          "Construct a transformation constraint",
          ComponentCategory.Transform, GH_Exposure.secondary, Resources.icon_constraints)
        {
        }

        /// <summary>
        /// An unwired input 0 gets a value list offering the two constraint types as 0 and 1, wired
        /// in and placed to the left of its grip.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            // Transformation Constraint 
            if (Params.Input[0].SourceCount == 0)
            {
                // Layout is refreshed so that the input pivot read below is current.
                Attributes.ExpireLayout();
                Attributes.PerformLayout();

                GH_ValueList valueList = new GH_ValueList();
                valueList.ListItems.Clear();
                valueList.ListItems.Add(new GH_ValueListItem("BoundedBarLengths", "0"));
                valueList.ListItems.Add(new GH_ValueListItem("PredefinedBars", "1"));

                valueList.CreateAttributes();
                valueList.NickName = "Transformation Constraint";
                document.AddObject(valueList, false, int.MaxValue);
                Params.Input[0].AddSource(valueList);

                PointF pivot = Params.Input[0].Attributes.Pivot;
                valueList.Attributes.Pivot = new PointF(pivot.X - 186, pivot.Y - 11);
            }

            base.AddedToDocument(document);
        }


        /// <summary>
        /// Registers all the input parameters for this component.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Item access: one constraint is built per solve.
            pManager.AddIntegerParameter("Transformation constraint ID", "index", "The type of transformation constraint that is requested", GH_ParamAccess.item);
            pManager[0].WireDisplay = GH_ParamWireDisplay.hidden;

        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Transformation constraint", "Rule:Constraint", "Constraint related to the policy transformation", GH_ParamAccess.item);
        }

        /// <summary>
        /// This is the method that actually does the work.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // create a null-rule
            transfConstraint = ConstraintType.Undefined;

            // user input 
            if (DA.TryGetItem(0, out int id))
            {
                // Only ids that map to a constraint type are accepted; Undefined would make
                // CallBack re-solve for ever.
                if (id >= 0 && id < Enum.GetNames(typeof(ConstraintType)).Length - 1)
                {
                    transfConstraint = TransformationHelper.RemapTransformationConstraint(id);
                }
                else
                {
                    // A bad id returns before CallBack is scheduled, so the extra inputs stay as
                    // they are.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The transformation constraint is not valid.");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The transformation constraint is not valid.");
                return;
            }
            
            // callback
            GH_Document doc = OnPingDocument();
            // CallBack runs after this solution and reshapes the inputs to match transfConstraint.
            doc.ScheduleSolution(0, CallBack);


            // default constraints
            TransformationConstraint constraints = new TransformationConstraint();

            // Each case reads its extra inputs only when the input count fits its layout. On the
            // first solve after a type change the count does not fit yet, so the default
            // constraint is output and the re-solve from CallBack supplies the real one. A type
            // with no case here also outputs the default.
            switch (transfConstraint) 
            {
                case ConstraintType.BoundedBarLengths:
                    // call additional inputs for the minimum and maximum lengths
                    if (Params.Input.Count == 3)
                    {                            
                        // Both bounds are required; an empty minLength or maxLength gives an error
                        // even though those inputs are optional. The values are passed on as
                        // given, without being ordered.
                        if (DA.TryGetItem(1, out double minLengthInput) && DA.TryGetItem(2, out double maxLengthInput))
                        {
                            constraints = new TransformationConstraint(ConstraintType.BoundedBarLengths, minLengthInput, maxLengthInput);
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The minimum and maximum lengths are not valid.");
                            return;
                        }
                    }
                    break;
                case ConstraintType.PredefinedBars:
                    // call additional input for the predefined lengths
                    if (Params.Input.Count == 2)
                    {
                        if (DA.TryGetList(1, out List<double> predefinedLengths))
                        {
                            // Sorted ascending before construction, so lengths [3.0, 1.5, 2.0] are
                            // stored as [1.5, 2.0, 3.0].
                            var sortedLengths = predefinedLengths.OrderBy(n => n).ToList();
                            constraints = new TransformationConstraint(sortedLengths);  
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The provided inputs are not valid.");
                            return;
                        }
                    }
                    break;            
            }

            // add data to output
            DA.SetData(0, constraints);
        }

        /// <summary>
        /// Gets the unique ID for this component.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("de072a7d-57ed-4046-96ab-dd087d3ca6f7"); }
        }

        /// <summary>
        /// CallBack method that updates the additional input parameters after a solution
        /// </summary>
        public void CallBack(GH_Document gH_Document)
        {
            // The early returns fire when the inputs already match by count and NickName, which
            // ends the cycle; every other path falls through to ExpireSolution and re-solves.
            if (transfConstraint == ConstraintType.BoundedBarLengths)
            {
                // Depends on the NickNames set in CreateMinLengthParameter and
                // CreateMaxLengthParameter; changing them would defeat this check.
                if (Params.Input.Count == 3 && Params.Input[1].NickName == "minLength" && Params.Input[2].NickName == "maxLength") return;

                // Removes every input after index 0, last one first, so the indices stay valid
                // during removal.
                for (int i =Params.Input.Count -1; i > 0; i--)
                {
                    Params.UnregisterInputParameter(Params.Input[i]);
                    Params.OnParametersChanged();
                }

                // Registration order places min at index 1 and max at index 2, matching the reads
                // in SolveInstance.
                Params.RegisterInputParam(CreateMinLengthParameter(GH_ParameterSide.Input, 1));
                Params.RegisterInputParam(CreateMaxLengthParameter(GH_ParameterSide.Input, 2));
            }
            else if (transfConstraint == ConstraintType.PredefinedBars)
            {
                // Matches the NickName set in CreatePredefinedLengths.
                if (Params.Input.Count == 2 && Params.Input[1].NickName == "predefinedLengths") return;

                for (int i = Params.Input.Count - 1; i > 0; i--)
                {
                    Params.UnregisterInputParameter(Params.Input[i]);
                    Params.OnParametersChanged();
                }
                Params.RegisterInputParam(CreatePredefinedLengths(GH_ParameterSide.Input, 1));

            }

            // Reached after a reshape, or when transfConstraint matches neither case above.
            Params.OnParametersChanged();
            VariableParameterMaintenance();
            ExpireSolution(true);

        }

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
        public IGH_Param CreateParameter(GH_ParameterSide side, int index)
        {
            return null;
        }
        /// <summary>
        /// side and index are ignored; the position comes from the registration order in CallBack.
        /// </summary>
        public IGH_Param CreateMinLengthParameter(GH_ParameterSide side, int index)
        {
            Param_Number param = new Param_Number();

            param.Name = "minimum Length";
            param.NickName = "minLength";
            param.Description = "The minimum length for the introduced bars";
            param.Access = GH_ParamAccess.item;
            param.Optional = true;

            return param;
        }

        public IGH_Param CreateMaxLengthParameter(GH_ParameterSide side, int index)
        {
            Param_Number param = new Param_Number();

            param.Name = "maximum Length";
            param.NickName = "maxLength";
            param.Description = "The maximum length for the introduced bars";
            param.Access = GH_ParamAccess.item;
            param.Optional = true;

            return param;
        }

        public IGH_Param CreatePredefinedLengths(GH_ParameterSide side, int index)
        {
            Param_Number param = new Param_Number();

            param.Name = "predefined barLengths";
            param.NickName = "predefinedLengths";
            param.Description = "The list of predefined bar lengths";
            // List access, matching the TryGetList read of input 1 in SolveInstance.
            param.Access = GH_ParamAccess.list;
            param.Optional = true;

            return param;
        }



        public void VariableParameterMaintenance()
        {
        }

    }
}
