/*
 * Inserts a node into a model at a plane's origin, loaded by a fan of equal forces spread evenly
 * about the plane's Z axis, and outputs the resulting model. When the component is placed on the
 * canvas, it wires default sliders into any unconnected magnitude, force count or angle input.
 * SolveInstance reads and checks the inputs in order, stopping at the first invalid one. It then
 * builds the load vectors, constructs the new model and hands it to the painter with the label
 * flags. The menu flips those flags, each flip re-running the solve, and Write and Read keep them
 * in the document.
 */
using Grasshopper.Kernel;
using Rhino.Geometry;
using System;
using LibraLib;
using System.Collections.Generic;
using GeometryLib;
using Grasshopper.Kernel.Special;

namespace LibraGH.Integration
{
    public class NodeInsertion : ModelDispComponent
    {
        /// <summary>
        /// Preview label flags; only node labels start on. The bar and axial force label handlers
        /// keep those two from being on together.
        /// </summary>
        private bool show_node_labels = true;
        private bool show_force_labels = false;
        private bool show_bar_labels = false;
        private bool show_magni_labels = false;
        private bool clean_model = false;
        public NodeInsertion()
            : base(_componentName : "Insert Node",
                   _nickname      : "InsertNoden",
                   _description   : "Insert Node",
                   _subcategory   : ComponentCategory.Transform,
                   _exposure      :  GH_Exposure.quinary,
                   _icon          : Properties.Resources.icon_question)
        {
        }
        public override void AddedToDocument(GH_Document document)
        {
            // Each of inputs 2, 3 and 4 that has no source gets a new number slider, which is
            // added to the document, wired in and placed to the left of the input. This gives a
            // fresh component usable values; inputs that are already wired are left alone.
            if (this.Params.Input[2].SourceCount == 0)
            {
                // Layout is refreshed first so the input attributes have a current pivot to place
                // the slider against.
                this.Attributes.ExpireLayout();
                this.Attributes.PerformLayout();

                var scaleslider = new GH_NumberSlider();
                scaleslider.CreateAttributes();
                // The slider has to be in the document before AddSource links it to the input.
                document.AddObject(scaleslider, false, int.MaxValue);
                this.Params.Input[2].AddSource(scaleslider);

                // Magnitude slider: 0 to 1 with three decimals, starting at 0.5. The range is set
                // before the value so that 0.5 falls inside it.
                scaleslider.Slider.Minimum = 0;
                scaleslider.Slider.Maximum = 1;
                scaleslider.Slider.DecimalPlaces = 3;
                scaleslider.SetSliderValue(new decimal(0.5));

                System.Drawing.PointF pivot = Params.Input[2].Attributes.Pivot;
                // The slider's pivot is set 243 units left of and 10 above the input's pivot; the
                // other two sliders use their own horizontal offsets.
                scaleslider.Attributes.Pivot = new System.Drawing.PointF(pivot.X - 243, pivot.Y - 10);
            }
            if (this.Params.Input[3].SourceCount == 0)
            {
                this.Attributes.ExpireLayout();
                this.Attributes.PerformLayout();

                var forcesSlider = new GH_NumberSlider();
                forcesSlider.CreateAttributes();
                document.AddObject(forcesSlider, false, int.MaxValue);
                this.Params.Input[3].AddSource(forcesSlider);

                // Force count slider: whole numbers from 2 to 8, starting at 3, the same range
                // SolveInstance accepts.
                forcesSlider.Slider.Minimum = 2;
                forcesSlider.Slider.Maximum = 8;
                forcesSlider.Slider.DecimalPlaces = 0;
                forcesSlider.SetSliderValue(3);

                System.Drawing.PointF pivot = Params.Input[3].Attributes.Pivot;
                forcesSlider.Attributes.Pivot = new System.Drawing.PointF(pivot.X - 221, pivot.Y - 10);
            }
            if (this.Params.Input[4].SourceCount == 0)
            {
                this.Attributes.ExpireLayout();
                this.Attributes.PerformLayout();

                var angleSlider = new GH_NumberSlider();
                angleSlider.CreateAttributes();
                document.AddObject(angleSlider, false, int.MaxValue);
                this.Params.Input[4].AddSource(angleSlider);

                // Angle slider: whole degrees from 0 to 180, starting at 0. SolveInstance only
                // requires a non-negative angle, so wired values above 180 still pass.
                angleSlider.Slider.Minimum = 0;
                angleSlider.Slider.Maximum = 180;
                angleSlider.Slider.DecimalPlaces = 0;
                angleSlider.SetSliderValue(0);

                System.Drawing.PointF pivot = Params.Input[4].Attributes.Pivot;
                angleSlider.Attributes.Pivot = new System.Drawing.PointF(pivot.X - 218, pivot.Y - 10);
            }

            base.AddedToDocument(document);
        }
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(name: "Model",
                                         nickname: "Model",
                                         description: "The Model from which the bar must be retrieved",
                                         access: GH_ParamAccess.item);

            // Only the plane's origin and axes are used. The origin is the node position, XAxis
            // gives the first force's direction before the angle is applied, and ZAxis is the axis
            // the forces turn about.
            pManager.AddPlaneParameter(name: "Location",
                                       nickname: "Location",
                                       description: "The location of the node to introduce as a plane",
                                       access: GH_ParamAccess.item);
            
            // The magnitude scales every force equally, and SolveInstance applies no range check
            // to it.
            pManager.AddNumberParameter(name: "Magnitude",
                                        nickname: "Magnitude",
                                        description: "The force magnitude",
                                        access: GH_ParamAccess.item);

            pManager.AddIntegerParameter(name: "Forces",
                                        nickname: "Forces",
                                        description: "The number of forces",
                                        access: GH_ParamAccess.item,
                                        defaultValue:2);

            pManager.AddIntegerParameter(name: "Angle",
                                        nickname: "Angle",
                                        description: "The angle of forces (assuming 0 is axis X of the plane)",
                                        access: GH_ParamAccess.item,
                                        defaultValue:0);

            pManager[0].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[1].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[2].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[3].WireDisplay = GH_ParamWireDisplay.faint;
            pManager[4].WireDisplay = GH_ParamWireDisplay.faint;
            // Inputs 3 and 4 are optional, so when unwired they fall back to their registered
            // defaults of 2 and 0.
            pManager[3].Optional = true;
            pManager[4].Optional = true;


        }
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(name: "Model",
                                         nickname: "Model",
                                         description: "The transformed model",
                                         access: GH_ParamAccess.item);
        }
        protected override void SolveInstance(IGH_DataAccess DA)
        {
            //Grab model
            if(!GH_Converter.TryGetItem(da             : DA,
                                        index          : 0,
                                        referenceValue : out Model model))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is not valid.");
                return;
            }

            //Grab plane
            if(!GH_Converter.TryGetItem(DA, 
                                        1, 
                                        out Plane plane))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The plane input is not valid.");
                return;
            }

            //Is the plane valid?
            if(!model.DesignDomain.IsPtInside(plane.Origin,false))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The origin point of the plane input mst be included in the model design domain.");
                return;
            }

            //Grab scale factor
            if(!GH_Converter.TryGetItem(DA, 2, out double magnitude))
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The scale factor is not valid.");
                return;
            }
            // Null means the force count has not been read yet. If both attempts below fail the
            // solve stops with an error.
            int? numberOfForces = null;
            //Grab the number of forces
            if (GH_Converter.TryGetItem(DA, 3, out int? nofv))   // Try as a value type (in case it is a slider)
            {
                if (nofv >= 2 && nofv <= 8)                      // If inside the valid range
                    numberOfForces = nofv.Value;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The number of forces is not valid. Make sure you provide at least 2 and less than or equal to 8");
                    return;
                }
            }
            else if (GH_Converter.TryGetItem(DA, 3, out string nofs))    //If the number of forces is not a slider
            {
                // Text that does not parse leaves res at 0, which is below 2 and reported as
                // invalid. For example, "5" passes, while "9" and "x" fail.
                int.TryParse(nofs, out int res);                       //Try as a string
                if (res >= 2 && res <= 8)                              //If inside the valid range
                    numberOfForces = res;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The number of forces is not valid.");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The number of forces is not valid.");
                return;
            }
            // Unlike the force count, the angle has only a lower bound. For example, 270 is
            // accepted and turns the whole fan by that many degrees.
            int? angle = null;
            //Grab the angle (in degrees), as a slider
            if (GH_Converter.TryGetItem(DA, 4, out int? ang))
            {
                if (ang >= 0)
                    angle = ang.Value;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The angle input is not valid.");
                    return;
                }
            }
            //Grab the angle (in degrees) as a string
            else if (GH_Converter.TryGetItem(DA, 4, out string angs))
            {
                // Text that does not parse leaves angr at 0, which passes the check, so such text
                // is taken as an angle of 0.
                int.TryParse(angs, out int angr);
                if (angr >= 0)
                    angle = angr;
                else
                {
                    AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The angle input is not valid.");
                    return;
                }
            }
            else
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The angle input is not valid.");
                return;
            }

            // The first force is the plane's X axis scaled by the magnitude and turned about the
            // plane's Z axis by the input angle, converted from degrees to radians. With magnitude
            // 0.5 and angle 0, it is half the X axis.
            var first_load = magnitude * Geometry.RotateVec(plane.XAxis, plane.ZAxis, AlgebraRoutines.ToRadians(angle.Value));
            List<Vector3d> loads = new List<Vector3d>();

            // Forces are spaced evenly over a full turn. For 3 forces, angle_rad is 2π/3 (about
            // 2.094), so the loads sit at 0, 120 and 240 degrees from the first; equal magnitudes
            // at even spacing sum to zero.
            double angle_rad = (2 * Math.PI) / numberOfForces.Value;
            // The checks above guarantee this loop runs between 2 and 8 times.
            for(int i = 0; i < numberOfForces;i++)
            {
                var rotated = Geometry.RotateVec(first_load, plane.ZAxis, i * angle_rad);
                loads.Add(rotated);
            }

            // Create (Solve) the new model
            Model transformed_model = new Model(model, plane.Origin, loads);

            // The output is set first; the painter then shows this new model, not the input one.
            DA.SetData(0, transformed_model);

            // Draw the model
            painter.Init();
            painter.BuildModel(transformed_model, show_node_labels, show_force_labels, show_bar_labels, show_magni_labels);

        }

        /// <summary>
        /// Fixed identity that saved documents use to find this component; it must stay unchanged.
        /// </summary>
        public override Guid ComponentGuid => new Guid("F37EF6D3-5E7C-4236-8A11-D9E3B90F369A");

        public override void AppendAdditionalMenuItems(System.Windows.Forms.ToolStripDropDown menu)
        {
            base.AppendAdditionalMenuItems(menu);
            Menu_AppendSeparator(menu);
            
            // Same label entries as DeconstructBar, plus a Clean Model toggle; each check mark
            // shows its flag's current state.
            Menu_AppendItem(menu, "Show Node Labels", new EventHandler(this.ShowNodeLabelsHandler), true, this.show_node_labels);
            Menu_AppendItem(menu, "Show (Interim) Force Labels", new EventHandler(this.ShowForceLabelsHandler), true, this.show_force_labels);

            Menu_AppendSeparator(menu);

            Menu_AppendItem(menu, "Show Bar Labels", new EventHandler(this.ShowBarLabelsHandler), true, this.show_bar_labels);
            Menu_AppendItem(menu, "Show Axial Force Labels", new EventHandler(this.ShowAxialForceLabelsHandler), true, this.show_magni_labels);
            Menu_AppendSeparator(menu);
            Menu_AppendItem(menu, "Clean Model", new EventHandler(this.CleanModelHandler), true, this.clean_model);
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            // These keys must match the ones Read looks up, Clean Model included.
            writer.SetBoolean("Show Node Labels", show_node_labels);
            writer.SetBoolean("Show (Interim) Force Labels", show_force_labels);
            writer.SetBoolean("Show Bar Labels", show_bar_labels);
            writer.SetBoolean("Show Axial Force Labels", show_magni_labels);
            writer.SetBoolean("Clean Model", clean_model);
            return base.Write(writer);
        }
        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // TryGetBoolean leaves a ref unchanged when its key is absent, so any missing key
            // loads with the value set here.
            this.show_node_labels = true;
            this.show_force_labels = false;
            this.show_bar_labels = false;
            this.show_magni_labels = false;
            this.clean_model = false;
            reader.TryGetBoolean("Show Node Labels", ref this.show_node_labels);
            reader.TryGetBoolean("Show (Interim) Force Labels", ref this.show_force_labels);
            reader.TryGetBoolean("Show Bar Labels", ref this.show_bar_labels);
            reader.TryGetBoolean("Show Axial Force Labels", ref this.show_magni_labels);
            reader.TryGetBoolean("Clean Model", ref this.clean_model);
            return base.Read(reader);
        }

        protected void ShowNodeLabelsHandler(Object sender, EventArgs e)
        {
            this.show_node_labels = !this.show_node_labels;
            this.ExpireSolution(true);
        }
        protected void ShowForceLabelsHandler(Object sender, EventArgs e)
        {
            this.show_force_labels = !this.show_force_labels;
            this.ExpireSolution(true);
        }
        protected void ShowBarLabelsHandler(Object sender, EventArgs e)
        {
            this.show_bar_labels = !this.show_bar_labels;
            // Bar and axial force labels are exclusive: switching one on switches the other off.
            if (this.show_bar_labels)
                this.show_magni_labels = false;
            this.ExpireSolution(true);
        }
        protected void ShowAxialForceLabelsHandler(Object sender, EventArgs e)
        {
            this.show_magni_labels = !this.show_magni_labels;
            if (this.show_magni_labels)
                this.show_bar_labels = false;
            this.ExpireSolution(true);
        }
        protected void CleanModelHandler(Object sender, EventArgs e)
        {
            this.clean_model = !this.clean_model;
            // Every toggle re-runs the solve so the preview reflects the new flag.
            this.ExpireSolution(true);
        }
       
    }
}
