/*
 * Ties a PainterDomain to the component's preview cycle. The painter is cleared before each solve,
 * its bounding box widens the clipping box, and its contents are drawn with the viewport wires and
 * baked on request.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;
using Grasshopper.Kernel;
using Rhino;
using System.Drawing;
using Grasshopper.GUI;
using System.Windows.Forms;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI.Canvas;

namespace LibraGH.Integration
{
    public abstract class DomainDispComponent : BaseComponent
    {
        // Visualization Management
        protected PainterDomain painter;
        public DomainDispComponent(string _componentName, string _nickname, string _description, ComponentCategory _subcategory, GH_Exposure _exposure, Bitmap _icon)
            : base(_componentName, _nickname, _description, _subcategory, _exposure, _icon)
        {
            this.painter = new PainterDomain();
        }
        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            this.painter.Clear();
        }

        /// <summary>
        /// The union keeps painter geometry that lies outside the base geometry from being clipped
        /// out of the viewport.
        /// </summary>
        public override BoundingBox ClippingBox => BoundingBox.Union(base.ClippingBox, this.painter.BoundingBox);
        public override void DrawViewportWires(IGH_PreviewArgs args)
        {
            base.DrawViewportWires(args);
            this.painter.Draw(args);
        }
        /// <summary>
        /// Baking goes only through the painter; the base bake is not called.
        /// </summary>
        public override void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            this.painter.Bake(doc, obj_ids);
        }
    }
}
