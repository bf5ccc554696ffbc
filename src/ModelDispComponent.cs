/*
 * Gives model components a PainterModel that is cleared before every solve and filled during
 * SolveInstance by subclasses such as DeconstructBar and NodeInsertion. The painter is drawn after
 * the base wires and baked in place of the base bake, and its bounding box is merged into the
 * clipping box so the drawn model stays visible.
 */
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;


using System.Windows.Forms;
using Grasshopper.Kernel;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;

namespace LibraGH.Integration
{
    public abstract class ModelDispComponent : BaseComponent
    {
        // Visualization Management
        protected PainterModel painter;
        public ModelDispComponent(string _componentName, string _nickname, string _description, ComponentCategory _subcategory, GH_Exposure _exposure, System.Drawing.Bitmap _icon)
            : base(_componentName, _nickname, _description, _subcategory, _exposure, _icon)
        {
            painter = new PainterModel();
        }
        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            // Clearing here means a solve that stops on an error, before BuildModel, leaves no
            // stale model in the preview.
            painter.Clear();
        }

        public override BoundingBox ClippingBox => BoundingBox.Union(base.ClippingBox, painter.BoundingBox);
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);
            painter.Draw(args);
        }
        public override void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            painter.Bake(doc, obj_ids);
        }
    }
}
