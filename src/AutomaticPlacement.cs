/*
 * Places a ready-wired set of policy-building components on the canvas when its Boolean input is
 * true. When first added with nothing connected, it attaches a button to its only input, so
 * pressing the button drives SolveInstance. Each solve with a true input creates the four rule
 * components and ConstructPolicy, and feeds their first outputs into policy inputs 1 to 4. It then
 * connects the policy to ApplyTransformation and wraps the rule and policy components, with their
 * input sources, in a group. Positions are fixed offsets from this component's input pivot, so the
 * new set appears beside it.
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Special;
using LibraGH.Properties;
using System;
using System.Collections.Generic;

namespace LibraGH.Integration
{
    public class AutomaticPlacement : BaseComponent
    {
        /// <summary>
        /// Set from the active canvas on each triggered solve rather than from the document passed
        /// to AddedToDocument; all new objects and the group are added to it.
        /// </summary>
        GH_Document GrasshopperDocument;

        public AutomaticPlacement()
          : base("Automatic Placement", "AutomaticPlacement",
              "Automatic placement of the necessary components to construct a policy",
              ComponentCategory.Transform, GH_Exposure.quarternary, Resources.icon_automatic_placement_24x24)
        { }


        public override void AddedToDocument(GH_Document document)
        {

            // An input that already has a source is left as it is, so no second button is added.
            if (base.Params.Input[0].SourceCount == 0)
            {
                // Layout is refreshed first so the input pivot read below reflects the component's
                // current placement.
                Attributes.ExpireLayout();
                Attributes.PerformLayout();
                var buttonObject = new GH_ButtonObject();
                buttonObject.CreateAttributes();
                document.AddObject(buttonObject, false, int.MaxValue);
                Params.Input[0].AddSource(buttonObject);
                var pivot = Params.Input[0].Attributes.Pivot;
                // These offsets put the button 141 units left of the input grip and 11 units above
                // it.
                buttonObject.Attributes.Pivot = new System.Drawing.PointF(pivot.X - 141, pivot.Y - 11);
                buttonObject.Attributes.ExpireLayout();
            }
            base.AddedToDocument(document);
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddBooleanParameter("Add a new set of parameters to construct a anew policy", "Go!", "Automatic placement of components", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            bool go = false;
            DA.GetData(0, ref go);
            // Nothing tracks earlier runs, so every solve with a true input adds another full set
            // of components and another group.
            if (go)
            {
                GrasshopperDocument = Grasshopper.Instances.ActiveCanvas.Document;
                var pivot = Params.Input[0].Attributes.Pivot;
                var forceSelection = new ConstructRuleForceSelection();
                forceSelection.CreateAttributes();
                forceSelection.Attributes.Pivot = new System.Drawing.PointF(pivot.X + 20, pivot.Y + 120);
                GrasshopperDocument.AddObject(forceSelection, false, int.MaxValue);

                var nodePlacementRule = new ConstructNodePlacementRule();
                nodePlacementRule.CreateAttributes();
                nodePlacementRule.Attributes.Pivot = new System.Drawing.PointF(pivot.X + 20, pivot.Y + 245);
                GrasshopperDocument.AddObject(nodePlacementRule, false, int.MaxValue);

                var forceIndeterminacies = new ConstructRuleForceIndeterminacies();
                forceIndeterminacies.CreateAttributes();
                forceIndeterminacies.Attributes.Pivot = new System.Drawing.PointF(pivot.X + 24, pivot.Y + 355);
                GrasshopperDocument.AddObject(forceIndeterminacies, false, int.MaxValue);

                var transformationConstraints = new ConstructTransformationConstraints();
                transformationConstraints.CreateAttributes();
                transformationConstraints.Attributes.Pivot = new System.Drawing.PointF(pivot.X + 3, pivot.Y + 465);
                GrasshopperDocument.AddObject(transformationConstraints, false, int.MaxValue);

                var policy = new ConstructPolicy();
                policy.CreateAttributes();
                policy.Attributes.Pivot = new System.Drawing.PointF(pivot.X + 480, pivot.Y + 295);
                GrasshopperDocument.AddObject(policy, false, int.MaxValue);
                // Input 0 of the policy is not wired here; inputs 1 to 4 take the first output of
                // each rule component, in this order.
                policy.Params.Input[1].AddSource(forceSelection.Params.Output[0]);
                policy.Params.Input[2].AddSource(nodePlacementRule.Params.Output[0]);
                policy.Params.Input[3].AddSource(forceIndeterminacies.Params.Output[0]);
                policy.Params.Input[4].AddSource(transformationConstraints.Params.Output[0]);

                var applyPolicy = new ApplyTransformation();
                applyPolicy.CreateAttributes();
                applyPolicy.Attributes.Pivot = new System.Drawing.PointF(pivot.X + 850, pivot.Y + 275);
                GrasshopperDocument.AddObject(applyPolicy, false, int.MaxValue);
                // ApplyTransformation is wired only on input 2 and is left out of the group below.
                applyPolicy.Params.Input[2].AddSource(policy.Params.Output[0]);

                //Grouping all components
                List<Guid> groupMembers = new List<Guid> { forceSelection.InstanceGuid, nodePlacementRule.InstanceGuid, forceIndeterminacies.InstanceGuid, transformationConstraints.InstanceGuid, policy.InstanceGuid };
                // Adds the GUIDs of whatever feeds each input, such as the value list and slider
                // that ConstructNodePlacementRule attaches when added to the document, so those
                // land inside the group too.
                foreach (var input in forceSelection.Params.Input)
                {
                    foreach (var source in input.Sources)
                    {
                        groupMembers.Add(source.InstanceGuid);
                    }
                }
                foreach (var input in nodePlacementRule.Params.Input)
                {
                    foreach (var source in input.Sources)
                    {
                        groupMembers.Add(source.InstanceGuid);
                    }
                }
                foreach (var input in forceIndeterminacies.Params.Input)
                {
                    foreach (var source in input.Sources)
                    {
                        groupMembers.Add(source.InstanceGuid);
                    }
                }
                foreach (var input in transformationConstraints.Params.Input)
                {
                    foreach (var source in input.Sources)
                    {
                        groupMembers.Add(source.InstanceGuid);
                    }
                }
                // For the policy, these sources are the rule outputs wired just above.
                foreach (var input in policy.Params.Input)
                {
                    foreach (var source in input.Sources)
                    {
                        groupMembers.Add(source.InstanceGuid);
                    }
                }
                var group = new GH_Group();
                group.NickName = "Transformation Policy Parameters";
                group.Colour = System.Drawing.Color.FromArgb(150, 255, 255, 255);

                // The group goes to the end of the document's object list, using the current count
                // as its index.
                GrasshopperDocument.AddObject(group, false, GrasshopperDocument.ObjectCount);
                for (int i = 0; i < groupMembers.Count; i++)
                {
                    // Any exception from adding a member is swallowed, so the remaining GUIDs are
                    // still tried.
                    try
                    {
                        group.AddObject(groupMembers[i]);
                    }
                    catch
                    { }
                }

                // Clears the group's cached data after its members changed.
                group.ExpireCaches();
            }
        }


        /// <summary>
        /// Fixed identity that saved documents use to find this component type; changing it orphans
        /// existing instances.
        /// </summary>
        public override Guid ComponentGuid
        {
            get { return new Guid("DE968745-0462-42DE-AC62-7BB574CE0B69"); }
        }

    }

}
