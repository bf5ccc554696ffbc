/*
 * Reads an entropy rate code, a model and a force set, has DomainBuild compute the force set's
 * entropy-rate domain for the model's design domain, and outputs a validity flag with both
 * domains. It builds the constructability domain only when the entropy-rate domain is non-empty.
 * The chosen rate selects one slot of the force set's domain arrays. Drawing goes through the base
 * class's painter, gated by its two visualization flags and styled by thickness, hatch scale and
 * hatch rotation fields that the context menu edits and Write/Read persist. AddedToDocument wires
 * a three-item value list into the rate input when that input is unwired.
 */
#region Using directives

using System;
using System.Drawing;

using Grasshopper.Kernel;
using Rhino.Geometry;

using GalapagosComponents;
using LibraLib;
using System.Windows.Forms;
using Grasshopper.GUI;
using Rhino;
using System.Globalization;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Parameters;
#endregion

namespace LibraGH.Integration
{
    /// <summary>
    /// The ForceSetDomains component provides the entropy rate and constructability domains of a force set
    /// </summary>
    public class ForceSetDomains : TwoButtonComponent
    {
        #region Fields / Declarations / Properties

        /// <summary>
        /// Rate from the last accepted input; stays Unset until a solve gets a valid code, and
        /// keeps its earlier value when a later solve stops at an invalid code.
        /// </summary>
        private EntropyRate eR = EntropyRate.Unset;
        /// <summary>
        /// Overwritten by every solve that reads input 2; the domains are read back from this
        /// object after the DomainBuild calls.
        /// </summary>
        private ForceSet forceSet;
        /// <summary>
        /// Drawing settings passed unchanged to every painter.BuildDomain call; these defaults are
        /// the same literals Read restores, so the two places must stay in step.
        /// </summary>
        private int segThickness = 3;
        private double hatchScale = 3.0;
        private double hatchRotation = 0.25;
        /// <summary>
        /// Pending menu text, replaced on every edit and parsed only when the matching commit item
        /// is clicked; null until its box is edited.
        /// </summary>
        private string segThicknessString;
        private string hatchScaleString;
        private string hatchRotationString;
        #endregion

        #region Component Setup
        /// <summary>
        /// Initializes the ForcesSetDomain component.
        /// </summary>
        public ForceSetDomains()
        : base("Force Set Domains", "ForceSetDomains", "Get the domains of a force set", ComponentCategory.ForceSet, GH_Exposure.primary, Properties.Resources.icon_forceset_domain)
        {
        }

        /// <summary>
        /// Used to add a value list on initialization.
        /// </summary>
        public override void AddedToDocument(GH_Document document)
        {
            // Only an input without a source gets a list, so an input that is already wired gets
            // no second list.
            if (Params.Input[0].SourceCount == 0)
            {
                // update layout
                Attributes.ExpireLayout();
                // Layout runs first so the input's pivot, read below to place the list, matches
                // the component's current position.
                Attributes.PerformLayout();

                // list construction
                GH_ValueList entropyRateList = new GH_ValueList();
                // Item values are the text forms of the codes -1, 0 and 1, which is exactly the
                // range SolveInstance accepts.
                entropyRateList.ListItems.Clear();
                entropyRateList.ListItems.Add(new GH_ValueListItem("Convergence", "-1"));
                entropyRateList.ListItems.Add(new GH_ValueListItem("Stagnation", "0"));
                entropyRateList.ListItems.Add(new GH_ValueListItem("Divergence", "1"));
                entropyRateList.CreateAttributes();
                entropyRateList.NickName = "Entropy Rate";
                // The list is added to the document before it is wired, so AddSource links two
                // objects of the same document.
                document.AddObject(entropyRateList, false);
                Params.Input[0].AddSource(entropyRateList);

                // positioning
                var inputParameterLocation = Params.Input[0].Attributes.Pivot;
                // Places the list 150 units left of and 11 above the input grip: an input pivot at
                // (400, 200) puts the list at (250, 189).
                entropyRateList.Attributes.Pivot = new PointF(inputParameterLocation.X - 150, inputParameterLocation.Y - 11);
            }
            base.AddedToDocument(document);
        }
        #endregion

        #region Input sockets, Output sockets

        /// <summary>
        /// Set up all input parameters.
        /// </summary>
        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {
            // Default -1 makes convergence the rate when nothing is wired.
            pManager.AddIntegerParameter("Entropy Rate", "EntR", "The intented entropy rate [-1: convergence, 0: stagnation, 1: divergence]", GH_ParamAccess.item, -1);
            pManager.AddGenericParameter("Model", "Model", "The model including the domain and the forces", GH_ParamAccess.item);
            pManager.AddGenericParameter("Force Set", "ForceSet", "The selected force set", GH_ParamAccess.item);

            // adapt wire display
            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[1].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[2].WireDisplay = GH_ParamWireDisplay.faint;
        }

        /// <summary>
        /// Set up all output parameters.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            // Output 0 is true only when the entropy-rate domain for the chosen rate is non-empty.
            pManager.AddBooleanParameter("Is Valid", "bool", "True if the force set is valid", GH_ParamAccess.item);
            pManager.AddGenericParameter("Entropy rate Domain", "DomEnt", "The force set entropy rate domain", GH_ParamAccess.item);
            pManager.AddGenericParameter("Constructability Domain", "DomCon", "The force set constructability domain", GH_ParamAccess.item);
        }
        #endregion

        #region Main method
        /// <summary>
        /// Main method collecting output from calculations performed inside this component.
        /// </summary>
        protected override void SolveInstance(IGH_DataAccess DA)
        {            
            //  _______________________________________________
            // |                                               |
            // | Input gathering                               |
            // |_______________________________________________|
            //
            if (GH_Converter.TryGetItem<int>(DA, 0, out int k))
            {
                // Codes outside -1..1 stop the solve with an error before the model is read; in
                // range, RemapEntropyRate turns the code into the enum used by the switches below.
                if (k >= -1 && k <= 1) { eR = TransformationHelper.RemapEntropyRate(k); }
                else { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The entropy rate input is not valid."); return; }
            }
            else { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The entropy rate input is not valid."); return; }

            if (!GH_Converter.TryGetItem<Model>(DA, 1, out Model model))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is not valid.");
                return;
            }
            // A failed read returns with no output set; a successful one stores the force set in
            // the field.
            if (!GH_Converter.TryGetItem(DA, 2, out forceSet)) { this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The given forceset is not valid"); return; }
            // A null force set skips everything below, so no output is written and no message is
            // raised.
            if (!forceSet.IsNull())
            {
                // Must run before the switch, which reads the chosen slot of
                // forceSet.EntropyRateDomain right after.
                DomainBuild.EntropyRateDomain(forceSet, eR, model.DesignDomain);
                Domain DomainEntR = new Domain();
                Domain DomainConst = new Domain();
                // Slots are ordered 0 convergent, 1 stationary, 2 divergent; a rate matching none
                // of these cases leaves the default Domain.
                switch (eR)
                {
                    case EntropyRate.Convergent:
                        DomainEntR = forceSet.EntropyRateDomain[0];
                        break;
                    case EntropyRate.Divergent:
                        DomainEntR = forceSet.EntropyRateDomain[2];
                        break;
                    case EntropyRate.Stationary:
                        DomainEntR = forceSet.EntropyRateDomain[1];
                        break;
                }
                if (!DomainEntR.IsEmpty)
                {
                    // Built only for a non-empty entropy-rate domain, and read back using the same
                    // slot order.
                    DomainBuild.ConstructDomain(forceSet, eR, model.DesignDomain);
                    switch (eR)
                    {
                        case EntropyRate.Convergent:
                            DomainConst = forceSet.ConstructabilityDomain[0];
                            break;
                        case EntropyRate.Divergent:
                            DomainConst = forceSet.ConstructabilityDomain[2];
                            break;
                        case EntropyRate.Stationary:
                            DomainConst = forceSet.ConstructabilityDomain[1];
                            break;
                    }
                    DA.SetData(0, true);
                    DA.SetData(1, DomainEntR);
                    DA.SetData(2, DomainConst);
                }
                else
                {
                    // to make sure nothing is flowing out
                    DA.SetData(0, false);
                    DA.SetData(1, null);
                    DA.SetData(2, null);
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "The entropy rate domain for the created force set is empty");
                }

                // Drawing runs after either branch. With an empty entropy-rate domain, the painter
                // gets that empty domain and a default DomainConst, because ConstructDomain was
                // not called. Init is called before each set of BuildDomain calls, and with both
                // flags off the painter is not touched.
                if (VizDomainEntR && VizDomainConstruct)
                {
                    painter.Init();
                    painter.BuildDomain(DomainEntR, segThickness, hatchScale, hatchRotation);
                    painter.BuildDomain(DomainConst, segThickness, hatchScale, hatchRotation);
                }
                else if (VizDomainEntR == true && VizDomainConstruct == false)
                {
                    painter.Init();
                    painter.BuildDomain(DomainEntR, segThickness, hatchScale, hatchRotation);
                }
                else if (VizDomainEntR == false && VizDomainConstruct == true)
                {
                    painter.Init();
                    painter.BuildDomain(DomainConst, segThickness, hatchScale, hatchRotation);
                }
            }

        }

        #endregion
        #region Additional UI methods
        /// <summary>
        /// Adds three editable boxes after the base items; each box only records its text, and
        /// clicking the item at index 1 of its dropdown runs the matching commit.
        /// </summary>
        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);

            Menu_AppendSeparator(menu);


            ToolStripMenuItem segThicknessMenuItem = Menu_AppendItem(menu, "Segment thickness (as integer)");
            Menu_AppendTextItem(segThicknessMenuItem.DropDown, segThickness.ToString(CultureInfo.InvariantCulture), null, SegThicknessTextChanged, true);
            segThicknessMenuItem.DropDownItems[1].Click += CommitSegThickness;

            Menu_AppendSeparator(menu);


            ToolStripMenuItem hatchScaleMenuItem = Menu_AppendItem(menu, "Hatch scale (as double)");
            Menu_AppendTextItem(hatchScaleMenuItem.DropDown, hatchScale.ToString(CultureInfo.InvariantCulture), null, HatchScaleTextChanged, true);
            hatchScaleMenuItem.DropDownItems[1].Click += CommitHatchScale;

            ToolStripMenuItem hatchRotationMenuItem = Menu_AppendItem(menu, "Hatch rotation (in radians)");
            Menu_AppendTextItem(hatchRotationMenuItem.DropDown, hatchRotation.ToString(CultureInfo.InvariantCulture), null, HatchRotationTextChanged, true);
            hatchRotationMenuItem.DropDownItems[1].Click += CommitHatchRotation;
        }

        private void SegThicknessTextChanged(GH_MenuTextBox sender, string newText)
        {
            segThicknessString = newText;
        }

        private void HatchScaleTextChanged(GH_MenuTextBox sender, string newText)
        {
            hatchScaleString = newText;
        }

        private void HatchRotationTextChanged(GH_MenuTextBox sender, string newText)
        {
            hatchRotationString = newText;
        }

        private void CommitSegThickness(object sender, EventArgs e)
        {
            // Text is read with the invariant culture, as the box shows it; a commit without an
            // edit or with text that is no number changes nothing. A value with a fraction passes
            // this check but is then rounded by ToInt32, so "3.4" stays 3 and still triggers a
            // recompute.
            if (!double.TryParse(segThicknessString, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) || RhinoMath.EpsilonEquals(value, segThickness, double.Epsilon)) return;
            // Convert.ToInt32 rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4; a value
            // beyond the int range throws OverflowException.
            segThickness = Convert.ToInt32(value);
            ExpireSolution(true);
        }

        private void CommitHatchScale(object sender, EventArgs e)
        {
            // The parsed value is taken as it is, with no range limit, so zero or negative scales
            // reach the painter.
            if (!double.TryParse(hatchScaleString, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) || RhinoMath.EpsilonEquals(value, hatchScale, double.Epsilon)) return;
            hatchScale = value;
            // The new value only reaches the painter through the next SolveInstance, which this
            // expiry triggers.
            ExpireSolution(true);
        }

        private void CommitHatchRotation(object sender, EventArgs e)
        {
            // The value is taken as radians, so the default 0.25 is about 14.3 degrees.
            if (!double.TryParse(hatchRotationString, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) || RhinoMath.EpsilonEquals(value, hatchRotation, double.Epsilon)) return;
            hatchRotation = value;
            ExpireSolution(true);
        }
        #region Serialization
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // Keys equal the menu labels; Read must use the same strings or the saved values are
            // not found.
            writer.SetInt32("Segment thickness (as integer)", segThickness);
            writer.SetDouble("Hatch scale (as double)", hatchScale);
            writer.SetDouble("Hatch rotation (in radians)", hatchRotation);
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Defaults are set before each TryGet, which leaves the field unchanged when a key is
            // absent, so a file without these keys yields 3, 3.0 and 0.25.
            segThickness = 3;
            hatchScale = 3.0;
            hatchRotation = 0.25;

            reader.TryGetInt32("Segment thickness (as integer)", ref segThickness);
            reader.TryGetDouble("Hatch scale (as double)", ref hatchScale);
            reader.TryGetDouble("Hatch rotation (in radians)", ref hatchRotation);

            return base.Read(reader);
        }
        #endregion
        #endregion
        #region Component Guid

        /// <summary>
        /// Gets the unique ID for this component.
        /// </summary>
        public override Guid ComponentGuid
        {
            // Saved documents find the component by this value, so it must stay constant.
            get { return new Guid("7b3ab840-9a96-4b1f-b5f1-0b55ccde27bf"); }
        }
        #endregion
    }
}
