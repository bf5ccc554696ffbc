/*
 * Runs a chosen number of transformation steps on a new model built from the incoming one, using
 * one policy per step, then outputs that model and draws it through the inherited painter.
 * SolveInstance reads the iteration count and fits the policy list to it. For each step it selects
 * a force set, finds a node point, records the step and applies it. It stops early with a warning
 * when a step cannot be built. When the inherited button toggle is off, the input model is only
 * drawn and the output is null. Context-menu flags, saved by Write and restored by Read, choose
 * the selection priority, the labels drawn and the clean option, and each click re-runs the solve.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;
using GeometryLib;
using System;
using LibraLib;
using System.Collections.Generic;
using Grasshopper.Kernel.Special;
using System.Drawing;
using LibraGH.Properties;
using GH_IO.Serialization;
using System.Windows.Forms;

namespace LibraGH.Integration
{
    public class ApplyTransformation : OneButtonComponent
    {       
        /// <summary>
        /// These are the menu-driven options. The two priority flags are flipped together by their
        /// handlers, so they start and stay opposite; only prioritize_entropy_rate is read when
        /// solving. The bar-label and axial-force-label handlers keep those two flags from both
        /// being on.
        /// </summary>
        private bool prioritize_forceset = true, prioritize_entropy_rate = false, show_node_labels = true, show_force_labels = false, show_bar_labels = false, show_magni_labels = false, clean_model = false;

        public ApplyTransformation() : base("Apply Transformation Policy", "Transform", "Apply transformation policy onto an interim model", ComponentCategory.Transform, GH_Exposure.tertiary, Properties.Resources.icon_apply_transformation)
        {
          
        }

        public override void AddedToDocument(GH_Document document)
        {
            // A slider is created only when nothing is wired into Iterations; a component whose
            // Iterations input already has a source keeps it.
            if (Params.Input[0].SourceCount == 0)
            {
                // The layout is refreshed first so that the input pivot read below holds its
                // current position.
                Attributes.ExpireLayout();
                Attributes.PerformLayout();
                var sld = new GH_NumberSlider();
                sld.CreateAttributes();
                document.AddObject(sld, false, Int32.MaxValue);
                Params.Input[0].AddSource(sld);
                // The slider offers whole numbers from 1 to 10 and starts at 1, which matches the
                // Iterations default.
                sld.Slider.Minimum = 1;
                sld.Slider.Maximum = 10;
                sld.Slider.DecimalPlaces = 0;
                sld.SetSliderValue(1);
                var pivot = Params.Input[0].Attributes.Pivot;
                // Places the slider 224 units left of and 10 units above the Iterations grip,
                // beside the component.
                sld.Attributes.Pivot = new PointF(pivot.X - 224f, pivot.Y - 10f);
            }            
            base.AddedToDocument(document);
        }
       
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            // Iterations is optional and defaults to 1. Policy is a list, so one policy can serve
            // every step or each step can have its own.
            pManager.AddIntegerParameter("Iterations", "iter", "Number of iterations to transform the model for", GH_ParamAccess.item,1);
            pManager.AddGenericParameter("Model", "Model", "A model object", GH_ParamAccess.item);
            pManager.AddGenericParameter("Policy", "Policy", "The transformation policy", GH_ParamAccess.list);
            pManager[0].Optional = true;
            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[1].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[2].WireDisplay = GH_ParamWireDisplay.faint;
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter("Model", "Model", "The transformed model", GH_ParamAccess.item);
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            // This stays null when neither reading below succeeds. Then none of the count
            // comparisons with the policy total hold, the list of policies to run stays empty, and
            // the new model is output with no step applied.
            int? iter_num = null;
            // The menu priority only matters for policies whose rule is neither entropy_rate nor
            // force_set, where it is passed to GetFinalForceSets.
            LibraLib.TransformationPriority tp = prioritize_entropy_rate ? LibraLib.TransformationPriority.entropy_rate : LibraLib.TransformationPriority.force_set;
            if (DA.TryGetItem(0, out int? iter))
            {
                // Values of 0 and above are accepted; anything below 0 is rejected with an error
                // and stops the solve.
                if (iter >= 0)
                {
                    iter_num = iter;
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The number of iterations is not valid.");
                    return;
                }
            }
            else if (DA.TryGetItem(0, out string iterstr))
            {
                int iterGet;
                // int.TryParse sets iterGet to 0 when the text is not a whole number, so such text
                // runs zero iterations instead of raising an error.
                int.TryParse(iterstr, out iterGet);
                if (iterGet >= 0)
                {
                    iter_num = iterGet;
                }
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The number of iterations is not valid.");
                    return;
                }
            }
            if (DA.TryGetItem(1, out Model model))
            {
                // This is the inherited button state: when it is off, the else branch below
                // outputs null and just draws the input model.
                if (toggleDataSource)
                {
                    List<GH_ObjectWrapper> policy_list = new List<GH_ObjectWrapper>();
                    if (DA.GetDataList(2, policy_list))
                    {
                        List<LibraLib.Policy> input_policies = new List<LibraLib.Policy>();
                        foreach (var item in policy_list)
                        {
                            // Items that are not Policy objects are skipped without a message, and
                            // a new Policy is built from each accepted one.
                            object policy = item.ScriptVariable();
                            if (policy is LibraLib.Policy)
                            {
                                input_policies.Add(new LibraLib.Policy((LibraLib.Policy)policy));
                            }
                        }
                        // The solve stops only when no item at all was a Policy; a list mixing
                        // policies with other objects still runs.
                        if (input_policies.Count == 0)
                        {
                            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The policy input is not valid.");
                            return;
                        }
                        List<LibraLib.Policy> actual_policy_list = new List<LibraLib.Policy>();
                        // Every step is applied to this Model built from the input, and this model
                        // is what gets output.
                        var copy_model = new Model(model);
                        // Fits the policies to the count. Equal counts use them in order. Fewer
                        // policies repeat the first one for every step: 2 policies with iter 5 run
                        // the first policy 5 times and ignore the second. More policies keep only
                        // the first iter of them. An iter of 0 gives an empty list.
                        if (input_policies.Count == iter_num)
                        {
                            actual_policy_list = input_policies;
                        }
                        else if (input_policies.Count < iter_num)
                        {
                            for (int i = 0; i < iter_num; i++)
                            {
                                // Each repetition is a new Policy built from the first policy's
                                // parts, so the steps do not share one instance.
                                actual_policy_list.Add(new LibraLib.Policy(input_policies[0].forceS, input_policies[0].nodeP, input_policies[0].forceI, input_policies[0].entR, input_policies[0].constraint));
                            }
                        }
                        else if (input_policies.Count > iter_num)
                        {
                            actual_policy_list = input_policies.GetRange(0, iter_num.Value);
                        }

                        foreach (var policy in actual_policy_list)
                        {
                            // Selection, placement and indeterminacy objects are built anew for
                            // each step, because nodeP gets its selectedPoint written below and is
                            // handed on to the transformation.
                            var forceS = new LibraLib.ForceSelection(policy.forceS);
                            var nodeP = new LibraLib.NodePlacement(policy.nodeP);
                            var forceI = new LibraLib.ForceIndeterminacies(policy.forceI);
                            var constraint = policy.constraint;
                            LibraLib.EntropyRate entR = policy.entR;
                            // Once the model has no interim forces left, the remaining policies
                            // are skipped and the steps done so far are output.
                            if (copy_model.NumberInterimForces > 0)
                            {
                                ForceSet selected_force_set = new ForceSet();
                                LibraLib.EntropyRate applied_entropy_rate = LibraLib.EntropyRate.Unset;
                               
                                // An entropy_rate rule takes the force set already held by the
                                // selection and the policy's own entropy rate as they are, with no
                                // search.
                                if (forceS.forceSelectionRule == ForceSelectionRule.entropy_rate)
                                {
                                    selected_force_set = forceS.forceSet;
                                    applied_entropy_rate = entR;
                                    // The note that the priority option is ignored is appended
                                    // only while Message is still one line, so later steps and
                                    // solves do not add it again.
                                    if(Message.Split('\n').Length == 1)
                                    {
                                        Message += "\n\"Prioritize Entropy Rate\"\nignored";
                                    }
                                }                               
                                else if (forceS.forceSelectionRule == ForceSelectionRule.force_set)
                                {
                                    // A force_set rule asks the selection for one explicit force
                                    // set and entropy rate; null means nothing fits the rules and
                                    // constraints.
                                    var results = forceS.GetFinalForceSet_Explicit(copy_model, nodeP, constraint, entR);
                                    if (results != null)
                                    {
                                        selected_force_set = results.Item1;
                                        applied_entropy_rate = results.Item2;
                                        if (Message.Split('\n').Length == 1)
                                        {
                                            Message += "\n\"Prioritize Entropy Rate\"\nignored";
                                        }
                                    }
                                    else
                                    {
                                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There is no policy that can be built for the defined rules and constraints.");
                                        // This break ends the loop but not the solve, so the steps
                                        // applied so far are still output and drawn along with the
                                        // warning.
                                        break;
                                    }
                                }
                                else
                                {
                                    // Any other rule searches the force sets using the menu
                                    // priority tp; unlike the two branches above, the priority
                                    // option counts here.
                                    var results = forceS.GetFinalForceSets(copy_model, nodeP, constraint, tp, entR);
                                    if (results != null)
                                    {
                                        selected_force_set = results.Item1;
                                        applied_entropy_rate = results.Item2;
                                    }
                                    else
                                    {
                                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There is no policy that can be built for the defined rules and constraints.");
                                        break;
                                    }
                                }
                                Point3d final_node_point = Point3d.Unset;
                                // For er_infinite_conditions and er_finite_conditions no node
                                // point is sought, and final_node_point stays Unset when it is
                                // recorded and applied.
                                if (applied_entropy_rate == LibraLib.EntropyRate.er_infinite_conditions || applied_entropy_rate == LibraLib.EntropyRate.er_finite_conditions)
                                {

                                }
                                else if (nodeP.nodePlacementRule == NodePlacementRule.end_node)
                                {
                                    // Under the end_node rule the new node is the first point of
                                    // the selected force set, and the placement object remembers
                                    // it.
                                    final_node_point = selected_force_set.Point1.Coord;
                                    nodeP.selectedPoint = final_node_point;
                                }
                                else
                                {
                                    final_node_point = nodeP.GetFinalPoint(copy_model, selected_force_set, applied_entropy_rate, constraint);

                                    // While no point is found, the entropy rate is downgraded one
                                    // step at a time and the constrained domain is rebuilt for it.
                                    // The loop ends when a point turns up or the rate reaches
                                    // er_domain, even if that rate still yields no point.
                                    while (final_node_point == Point3d.Unset && applied_entropy_rate != LibraLib.EntropyRate.er_domain)
                                    {
                                        applied_entropy_rate = TransformationHelper.DowngradeEntropyRate(applied_entropy_rate);
                                        DomainBuild.ConstrainedDomain(selected_force_set, applied_entropy_rate, copy_model.DesignDomain, constraint);
                                        final_node_point = nodeP.GetFinalPoint(copy_model, selected_force_set, applied_entropy_rate, constraint);
                                    }
                                    if (final_node_point != Point3d.Unset)
                                    {
                                        nodeP.selectedPoint = final_node_point;
                                    }
                                    else
                                    {
                                        AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "There is no policy that can be built for the defined rules and constraints.");
                                        break;
                                    }
                                }
                                // The history entry uses the entropy rate actually applied, after
                                // any downgrade, and is written before the model is changed.
                                copy_model.UpdatePoliciesHistory(new LibraLib.PolicyHistory(policy, selected_force_set, final_node_point, applied_entropy_rate));
                                // The Clean Model menu flag takes effect here, on each applied
                                // step.
                                LibraLib.TransformationHelper.ApplyTransformation(copy_model, selected_force_set, final_node_point, applied_entropy_rate, forceI.force_magnitudes, nodeP,clean_model);
                            }
                            else
                            {
                                break;
                            }
                        }
                        DA.SetData(0, copy_model);
                        // Init comes before every BuildModel here; the menu flags choose which
                        // labels annotate the output model.
                        painter.Init();
                        painter.BuildModel(copy_model, show_node_labels, show_force_labels, show_bar_labels, show_magni_labels);
                    }
                }
                else
                {
                    DA.SetData(0, null);
                    painter.Init();
                    painter.BuildModel(model, show_node_labels, show_force_labels, show_bar_labels, show_magni_labels);
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is not valid.");
            }
        }
      
        public override Guid ComponentGuid => new Guid("8c497ac8-c11a-4b9b-92f8-e3793c21ac74");      

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            // The base call adds the standard component entries first.
            base.AppendAdditionalMenuItems(menu);

            Menu_AppendSeparator(menu);
            // The two priority items read separate flags, but the handlers flip both, so with the
            // defaults one is checked and the other is not.
            Menu_AppendItem(menu, "Prioritize ForceSet", new EventHandler(PrioritizeForcesetHandler), true, prioritize_forceset);
            Menu_AppendItem(menu, "Prioritize Entropy Rate", new EventHandler(PrioritizeERHandler), true, prioritize_entropy_rate);
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Show Node Labels", new EventHandler(ShowNodeLabelsHandler), true, show_node_labels);
            Menu_AppendItem(menu, "Show (Interim) Force Labels", new EventHandler(ShowForceLabelsHandler), true, show_force_labels);
            Menu_AppendSeparator(menu);
            // The bar-label and axial-force-label items exclude each other through their handlers.
            Menu_AppendItem(menu, "Show Bar Labels", new EventHandler(ShowBarLabelsHandler), true, show_bar_labels);
            Menu_AppendItem(menu, "Show Axial Force Labels", new EventHandler(ShowAxialForceLabelsHandler), true, show_magni_labels);
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Clean Model", new EventHandler(CleanModelHandler), true, clean_model);
        }
        /// <summary>
        /// These keys must match the ones Read looks up; the base call comes last so the
        /// component's standard data is saved too.
        /// </summary>
        public override bool Write(GH_IWriter writer)
        {
            writer.SetBoolean("Prioritize ForceSet", prioritize_forceset);
            writer.SetBoolean("Prioritize Entropy Rate", prioritize_entropy_rate);
            writer.SetBoolean("Show Node Labels", show_node_labels);
            writer.SetBoolean("Show (Interim) Force Labels", show_force_labels);
            writer.SetBoolean("Show Bar Labels", show_bar_labels);
            writer.SetBoolean("Show Axial Force Labels", show_magni_labels);
            writer.SetBoolean("Clean Model", clean_model);
          
            return base.Write(writer);
        }

        public override bool Read(GH_IReader reader)
        {
            // The defaults are set first, so any key the file lacks ends at its default instead of
            // keeping the value from before the read.
            prioritize_forceset = true;
            prioritize_entropy_rate = false;
            show_node_labels = true;
            show_force_labels = false;
            show_bar_labels = false;
            show_magni_labels = false;
            clean_model = false;
            reader.TryGetBoolean("Prioritize ForceSet", ref prioritize_forceset);
            reader.TryGetBoolean("Prioritize Entropy Rate", ref prioritize_entropy_rate);
            reader.TryGetBoolean("Show Node Labels", ref show_node_labels);
            reader.TryGetBoolean("Show (Interim) Force Labels", ref show_force_labels);
            reader.TryGetBoolean("Show Bar Labels", ref show_bar_labels);
            reader.TryGetBoolean("Show Axial Force Labels", ref show_magni_labels);
            reader.TryGetBoolean("Clean Model", ref clean_model);
            return base.Read(reader);
        }

        //===========================================================================
        // Handlers
        //===========================================================================
        /// <summary>
        /// Handles the Prioritize Forceset context menu click event.
        /// </summary>
        protected void PrioritizeForcesetHandler(object sender, EventArgs e)
        {
            // Flips both flags so they swap: from the defaults, one click leaves force set off and
            // entropy rate on.
            prioritize_forceset = !prioritize_forceset;
            prioritize_entropy_rate = !prioritize_entropy_rate;
            // Expiring the solution re-runs SolveInstance so the new priority takes effect at
            // once.
            this.ExpireSolution(true);
        }
        /// <summary>
        /// Handles the Prioritize Entropy Rate context menu click event.
        /// </summary>
        protected void PrioritizeERHandler(object sender, EventArgs e)
        {
            // This is the same swap as the force-set handler, so clicking either item moves
            // between the two priorities.
            prioritize_entropy_rate = !prioritize_entropy_rate;
            prioritize_forceset = !prioritize_forceset;
            this.ExpireSolution(true);
        }
       
        /// <summary>
        /// Handles the Show Node Labels context menu click event.
        /// </summary>
        protected void ShowNodeLabelsHandler(object sender, EventArgs e)
        {
            show_node_labels = !show_node_labels;
            this.ExpireSolution(true);
        }      
        /// <summary>
        /// Handles the Show Force Labels context menu click event.
        /// </summary>
        protected void ShowForceLabelsHandler(object sender, EventArgs e)
        {
            show_force_labels = !show_force_labels;
            this.ExpireSolution(true);
        }
        /// <summary>
        /// Handles the Show Bar Labels context menu click event.
        /// </summary>
        protected void ShowBarLabelsHandler(object sender, EventArgs e)
        {
            show_bar_labels = !show_bar_labels;
            // Turning bar labels on switches axial force labels off; turning them off leaves the
            // other flag as it is.
            if (show_bar_labels) { show_magni_labels = false; }
            this.ExpireSolution(true);
        }
        /// <summary>
        /// Handles the Show Axial Force Labels context menu click event.
        /// </summary>
        protected void ShowAxialForceLabelsHandler(object sender, EventArgs e)
        {
            show_magni_labels = !show_magni_labels;
            // This mirrors the bar-label handler: switching axial force labels on turns bar labels
            // off.
            if(show_magni_labels) { show_bar_labels = false; }
            this.ExpireSolution(true);
        }
        /// <summary>
        /// Handles the Clean Model context menu click event.
        /// </summary>
        protected void CleanModelHandler(object sender, EventArgs e)
        {
            // The new value is passed to the transformation at each step when the solve re-runs.
            clean_model = !clean_model;
            this.ExpireSolution(true);
        }
    }   
}
