/*
 * Builds a list of transformation policies from an entropy-rate list, optional lists of
 * force-selection, node-placement and force-indeterminacies rules, and one optional constraint.
 * When first placed with its first input unwired, it creates a value list of three entropy rates
 * and wires it in. SolveInstance reads the inputs in order and turns each item into a new library
 * object, using a random rule for a missing or unrecognized selection or placement. It then pairs
 * the lists element by element when their lengths allow, and otherwise passes them to
 * Policy.GetPolicies. It reports an error when several entropy rates meet other lists of unequal
 * lengths, none of them of length one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using LibraLib;


namespace LibraGH.Integration
{
    /// <summary>
    /// Component to construct transformation policy
    /// </summary>
    public class ConstructPolicy : BaseComponent
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ConstructPolicy()
          : base("Construct Transformation Policy", "Policy", "Construct a transformation policy", ComponentCategory.Transform,GH_Exposure.secondary, LibraGH.Properties.Resources.icon_transformation_policy) { }

        /// <summary>
        /// On document added, an entropy rate dropdown will automatically replace the regular parameter
        /// </summary>
        /// <param name="document">Document</param>
        public override void AddedToDocument(GH_Document document)
        {
            // The menu is only created when nothing is wired into the entropy-rate input, so an
            // existing connection is left as it is.
            if (Params.Input[0].SourceCount == 0)
            {
                // Recomputes the component layout so that the input pivot read further down, which
                // positions the menu, reflects the component's current placement.
                this.Attributes.ExpireLayout();
                this.Attributes.PerformLayout();

                GH_ValueList menu = new GH_ValueList();
                menu.ListItems.Clear();
                // Values are strings, which the integer input converts, so Convergence, Stagnation
                // and Divergence arrive as -1, 0 and 1, matching the input description.
                menu.ListItems.Add(new GH_ValueListItem("Convergence", "-1"));
                menu.ListItems.Add(new GH_ValueListItem("Stagnation", "0"));
                menu.ListItems.Add(new GH_ValueListItem("Divergence", "1"));
                menu.CreateAttributes();
                menu.NickName = "Entropy Rate";
                document.AddObject(menu, false, int.MaxValue);
                // Wiring the menu into input 0 gives it a source, so this block is skipped
                // afterwards.
                Params.Input[0].AddSource(menu);
                var p = Params.Input[0].Attributes.Pivot;
                // Places the menu 180 units left of and 11 units above the input's grip, so it
                // sits just beside the wire it feeds.
                menu.Attributes.Pivot = new PointF(p.X - 180, p.Y - 11);
            }
            // The base method runs after the menu is wired, whether or not a menu was created.
            base.AddedToDocument(document);
        }
        /// <summary>
        /// Register input parameters
        /// </summary>
        /// <param name="pManager">Input paramter manager</param>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // List access: each integer becomes one entropy rate, and the number of rates drives
            // how policies are combined below.
            pManager.AddIntegerParameter("Entropy Rate", "EntR", "The intented entropy rate [-1: convergence, 0: stagnation, 1: divergence]", GH_ParamAccess.list);
            pManager.AddGenericParameter("Force selection Rule/Forces Set", "Rule:ForceS/ForceSet", "Implicit/Explicit force(s) selection and topological configuration. If no value is provided, a random selection of forces will be created", GH_ParamAccess.list);
            pManager.AddGenericParameter("Node placement Rule/Point", "Rule:NodeP/Point", "Implicit/Explicit placement of new node. If no value is provided, a random point will be generated", GH_ParamAccess.list);
            pManager.AddGenericParameter("Force Indeterminacies Rule/Axial forces", "Rule:ForceI", "Implicit/Explicit set of force indeterminacies.", GH_ParamAccess.list);
            pManager.AddGenericParameter("Transformation constraint", "Rule:Constraint", "Constraint related to the policy transformations", GH_ParamAccess.item);
            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[1].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[2].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[3].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[4].WireDisplay = GH_ParamWireDisplay.faint;
            // Inputs 0 (entropy rate) and 3 (force indeterminacies) stay required, while the
            // others may be left empty and get defaults in SolveInstance.
            pManager[1].Optional = true;
            pManager[2].Optional = true;
            pManager[4].Optional = true;
        }

        /// <summary>
        /// Register output parameters
        /// </summary>
        /// <param name="pManager">Output paramter manager</param>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Policy", "Policy", "The transformation policy", GH_ParamAccess.list);
        }

        /// <summary>
        /// Solve Instance
        /// </summary>
        /// <param name="DA">Data access</param>
        protected override void SolveInstance(IGH_DataAccess DA)
        {

            //Set entropy rates
            List<EntropyRate> entrates = new List<EntropyRate>();
            // Without a readable entropy-rate list the solve stops with an error and sets no
            // output.
            if (GH_Converter.TryGetList<int>(DA, 0, out List<int> gEntR))
            {
                foreach (int entR in gEntR)
                {
                    // Values are passed to the remap helper unchecked; no range test happens here.
                    entrates.Add(TransformationHelper.RemapEntropyRate(entR));
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The entropy rate has no input");
                return;
            }

            //Set forceSelection rule
            List<ForceSelection> forceSelections = new List<ForceSelection>();
            List<GH_ObjectWrapper> gForceSrule = new List<GH_ObjectWrapper>();
            // When input 1 gives no data, a single random selection is used, so count2 becomes 1
            // and that selection is shared by every policy.
            if (DA.GetDataList(1, gForceSrule))
            {
                foreach (GH_ObjectWrapper gfs in gForceSrule)
                {
                    // ScriptVariable unwraps the Grasshopper wrapper so the underlying library
                    // object can be type-tested.
                    object value = gfs.ScriptVariable();
                    if (value is ForceSelection)
                    {
                        // A new ForceSelection is built from the incoming one instead of passing
                        // the upstream instance on.
                        forceSelections.Add(new ForceSelection((ForceSelection)value));
                    }
                    else if (value is ForceSet)
                    {
                        forceSelections.Add(new ForceSelection((ForceSet)value));
                        // The warning is added once per explicit force set in the list.
                        base.AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, $"The eligibility of the provided forceset is the user's responsibility.");
                    }
                    else
                    {
                        // Unrecognized items become random selections rather than being dropped,
                        // so count2 always equals the number of items received.
                        forceSelections.Add(new ForceSelection(ForceSelectionRule.Random, ForceSetType.Stochastic, TopologicalConfiguration.Random, false));
                    }
                }
            }
            else
            {
                forceSelections.Add(new ForceSelection(ForceSelectionRule.Random, ForceSetType.Stochastic, TopologicalConfiguration.Random, false));
            }

            //Set node placement rule
            List<NodePlacement> nodePlacements = new List<NodePlacement>();
            List<GH_ObjectWrapper> gNodePlacements = new List<GH_ObjectWrapper>();
            if (DA.GetDataList(2, gNodePlacements))
            {
                foreach (GH_ObjectWrapper gnp in gNodePlacements)
                {
                    object value = gnp.ScriptVariable();
                    if (value is NodePlacement)
                    {
                        nodePlacements.Add(new NodePlacement((NodePlacement)value));
                    }
                    else if (value is GH_Point)
                    {
                        // A point becomes an explicit placement for the new node.
                        Point3d point = ((GH_Point)value).Value;
                        nodePlacements.Add(new NodePlacement(point));
                    }
                    else if (value is double)
                    {
                        // A number is truncated toward zero before the range check, so 2.7 is
                        // treated as rule 2; the valid range leaves Undefined out, so it is 0 to
                        // the number of NodePlacementRule names minus two.
                        if ((int)(double)value >= 0 && (int)(double)value < Enum.GetNames(typeof(NodePlacementRule)).Length - 1)
                        {
                            // Example: an input of 1.9 is cast to 1 and becomes rule index 1.
                            nodePlacements.Add(new NodePlacement(TransformationHelper.RemapNodePlacementRule((int)(double)value)));
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The node placement rule is not valid.");
                            // A single invalid item ends the whole solve with no output, even if
                            // earlier items were valid.
                            return;
                        }
                    }
                    else if (value is string)
                    {
                        int result = 0;
                        int? gNPRule = null;
                        // A string that does not parse leaves gNPRule null, so non-numeric text
                        // raises the error.
                        if (int.TryParse((string)value, out result))
                            gNPRule = result;
                        // Both comparisons on a null int? are false, which is how unparsable text
                        // reaches the error branch.
                        if (gNPRule >= 0 && gNPRule < Enum.GetNames(typeof(NodePlacementRule)).Length - 1)
                        {
                            nodePlacements.Add(new NodePlacement(TransformationHelper.RemapNodePlacementRule(gNPRule)));
                        }
                        else
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The node placement rule is not valid.");
                            return;
                        }
                    }
                    else
                    {
                        // Any other value type becomes a random placement, so count3 matches the
                        // number of items received.
                        nodePlacements.Add(new NodePlacement(NodePlacementRule.Random));
                    }
                }
            }
            else
            {
                nodePlacements.Add(new NodePlacement(NodePlacementRule.Random));
            }

            // Set force indeterminacies rule 
            List<ForceIndeterminacies> forceIndeterminacies = new List<ForceIndeterminacies>();
            List<GH_ObjectWrapper> gForceIndeterminaciesRules = new List<GH_ObjectWrapper>();
            // Items that are not ForceIndeterminacies are skipped without a default or warning, so
            // count4 can be smaller than the number of items received, and with no data it stays
            // 0.
            if (DA.GetDataList(3, gForceIndeterminaciesRules))
            {
                foreach (GH_ObjectWrapper gfi in gForceIndeterminaciesRules)
                {
                    object value = gfi.ScriptVariable();
                    if (value is ForceIndeterminacies)
                    {
                        forceIndeterminacies.Add(new ForceIndeterminacies((ForceIndeterminacies)value));
                    }
                }
            }

            //Constraint
            GH_ObjectWrapper gConstraint = new GH_ObjectWrapper();
            // A default constraint is used when input 4 is empty or holds another type.
            TransformationConstraint constraint = new TransformationConstraint();
            if (DA.GetData(4, ref gConstraint))
            {
                object value = gConstraint.ScriptVariable();
                if(value is TransformationConstraint)
                {
                    constraint = new TransformationConstraint((TransformationConstraint)value);
                }
            }

            //Set policies
            int count1 = entrates.Count;
            int count2 = forceSelections.Count;
            int count3 = nodePlacements.Count;
            int count4 = forceIndeterminacies.Count;

            List<Policy> policies = new List<Policy>();

            // Equal lengths pair element by element: three rates, selections, placements and
            // indeterminacies give three policies, the i-th using the i-th item of each list.
            if (count4 == count1 && count2 == count1 && count3 == count1)
            {
                for (int i = 0; i < count1; i++)
                {
                    policies.Add(new Policy(forceSelections[i], nodePlacements[i], forceIndeterminacies[i], entrates[i], constraint));
                }

            }
            else
            {
                // One entropy rate is shared by every policy built in this branch.
                if(count1 == 1)
                {
                    // Example counts 1, 4, 4, 4 zip the three other lists into four policies.
                    if (count4 == count3 && count2 == count3 && count2 > 1 && count3 > 1 && count4 > 1)
                    {
                        for (int i = 0; i < count2; i++)
                        {
                            policies.Add(new Policy(forceSelections[i], nodePlacements[i], forceIndeterminacies[i], entrates[0], constraint));
                        }
                    }
                    else if (count4 == 1)
                    {
                        // A single force-indeterminacies entry is shared. Counts 1, 3, 3, 1 zip
                        // selections and placements into three policies.
                        if (count2 == count3)
                        {
                            for (int i = 0; i < count2; i++)
                            {
                                policies.Add(new Policy(forceSelections[i], nodePlacements[i], forceIndeterminacies[0], entrates[0], constraint));
                            }
                        }
                        else
                        {
                            // Selections and placements differ in length, so the combination is
                            // left to GetPolicies.
                            policies = Policy.GetPolicies(count1, count2, count3, count4, entrates, forceSelections, nodePlacements, forceIndeterminacies, constraint);
                        }
                    }
                    else if (count3 == 1)
                    {
                        // A single placement is shared while selections and indeterminacies zip,
                        // e.g. counts 1, 2, 1, 2 give two policies.
                        if (count2 == count4)
                        {
                            for (int i = 0; i < count4; i++)
                            {
                                policies.Add(new Policy(forceSelections[i], nodePlacements[0], forceIndeterminacies[i], entrates[0], constraint));
                            }
                        }
                        else
                        {
                            policies = Policy.GetPolicies(count1, count2, count3, count4, entrates, forceSelections, nodePlacements, forceIndeterminacies, constraint);
                        }
                    }
                    else if (count2 == 1)
                    {
                        // A single selection is shared while placements and indeterminacies zip,
                        // e.g. counts 1, 1, 3, 3 give three policies.
                        if (count3 == count4)
                        {
                            for (int i = 0; i < count3; i++)
                            {
                                policies.Add(new Policy(forceSelections[0], nodePlacements[i], forceIndeterminacies[i], entrates[0], constraint));
                            }
                        }
                        else
                        {
                            policies = Policy.GetPolicies(count1, count2, count3, count4, entrates, forceSelections, nodePlacements, forceIndeterminacies, constraint);
                        }
                    }
                    else if (count4 == 1 && count3 == 1)
                    {
                        for (int i = 0; i < count2; i++)
                        {
                            policies.Add(new Policy(forceSelections[i], nodePlacements[0], forceIndeterminacies[0], entrates[0], constraint));
                        }
                    }
                    else if (count2 == 1 && count4 == 1)
                    {
                        for (int i = 0; i < count3; i++)
                        {
                            policies.Add(new Policy(forceSelections[0], nodePlacements[i], forceIndeterminacies[0], entrates[0], constraint));
                        }
                    }
                    else if (count2 == 1 && count3 == 1)
                    {
                        for (int i = 0; i < count4; i++)
                        {
                            policies.Add(new Policy(forceSelections[0], nodePlacements[0], forceIndeterminacies[i], entrates[0], constraint));
                        }
                    }
                    else
                    {
                        // Reached with one rate when none of the other lists has length one and
                        // they are not all equal, e.g. counts 1, 2, 3, 4, or when count4 is 0.
                        policies = Policy.GetPolicies(count1, count2, count3, count4, entrates, forceSelections, nodePlacements, forceIndeterminacies, constraint);
                    }
                }
                else if (count2 == 1 || count3 == 1 || count4 == 1)
                {
                    // Several entropy rates with at least one other list of length one, e.g.
                    // counts 2, 1, 2, 2, are combined by GetPolicies.
                    policies = Policy.GetPolicies(count1, count2, count3, count4, entrates, forceSelections, nodePlacements, forceIndeterminacies, constraint);
                }
                else
                {
                    // Example: counts 2, 3, 3, 3 reach this error because no list has length one
                    // and the lengths differ.
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"The number of entR, ForceS, NodeP and ForceI must be identical");
                    return;
                }
            }

            // The list is empty only if every count was 0 in the first branch, which cannot happen
            // here since an entropy rate read as a list is required.
            DA.SetDataList(0, policies);
        }

        /// <summary>
        /// Component Guid
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("19e4d115-89e7-4d12-9e8e-932c735df602"); } }
    }

}
