// Stand-in for the host (Grasshopper): attributes, the canvas shape of an object: its pivot,
// bounds and layout, its rendering per canvas channel and its answer to mouse clicks.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Special;

namespace Grasshopper.Kernel
{
    public interface IGH_Attributes
    {
        IGH_DocumentObject DocObject { get; }
        PointF Pivot { get; set; }
        RectangleF Bounds { get; set; }
        bool Selected { get; set; }
        void ExpireLayout();
        void PerformLayout();
        void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel);
        /// <summary>
        /// This interface has only a mouse-down handler, unlike Grasshopper, whose attributes also
        /// respond to double clicks, mouse moves and mouse ups.
        /// </summary>
        GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e);
    }

    public abstract class GH_Attributes<T> : IGH_Attributes where T : class, IGH_DocumentObject
    {
        private PointF pivot;
        private bool layoutExpired = true;

        protected GH_Attributes(T owner) { Owner = owner; }

        public T Owner { get; }
        public IGH_DocumentObject DocObject => Owner;
        public bool Selected { get; set; }
        public virtual RectangleF Bounds { get; set; }

        public virtual PointF Pivot
        {
            get => pivot;
            set
            {
                pivot = value;
                layoutExpired = true;
            }
        }

        public void ExpireLayout() => layoutExpired = true;

        public void PerformLayout()
        {
            Layout();
            layoutExpired = false;
        }

        /// <summary>A box 100 wide and 20 high around the pivot.</summary>
        protected virtual void Layout() => Bounds = new RectangleF(Pivot.X - 50, Pivot.Y - 10, 100, 20);

        /// <summary>Lays out when needed, then renders into canvas.Graphics.</summary>
        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel)
        {
            if (layoutExpired) PerformLayout();
            Render(canvas, canvas.Graphics, channel);
        }

        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects) return;
            var box = GH_Convert.ToRectangle(Bounds);
            using var capsule = GH_Capsule.CreateTextCapsule(box, box, GH_Palette.Normal, Owner.NickName, 3, 0);
            capsule.Render(graphics, Selected, false, false);
        }

        public virtual GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
    }
}

namespace Grasshopper.Kernel.Attributes
{
    /// <summary>A parameter on its own on the canvas.</summary>
    public class GH_FloatingParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_FloatingParamAttributes(IGH_Param owner) : base(owner) { }
    }

    /// <summary>A parameter of a component; the component's layout places it.</summary>
    public class GH_LinkedParamAttributes : GH_Attributes<IGH_Param>
    {
        public GH_LinkedParamAttributes(IGH_Param owner, IGH_Component parent) : base(owner) { ParentObject = parent; }
        public IGH_Component ParentObject { get; }
        protected override void Layout() { }
    }

    /// <summary>Inputs down the left side, outputs down the right, one 20 high row each.</summary>
    public class GH_ComponentAttributes : GH_Attributes<IGH_Component>
    {
        private const float ParamWidth = 40;

        public GH_ComponentAttributes(IGH_Component component) : base(component) { }

        protected override void Layout()
        {
            int rows = Math.Max(Owner.Params.Input.Count, Owner.Params.Output.Count);
            // The width here is fixed at 120 units for every component, whereas Grasshopper widens
            // components and their parameter columns to fit the nicknames.
            float width = 2 * ParamWidth + 40, height = Math.Max(40, 20 * rows);
            Bounds = new RectangleF(Pivot.X - width / 2, Pivot.Y - height / 2, width, height);
            LayoutParams(Owner.Params.Input, Bounds.Left);
            LayoutParams(Owner.Params.Output, Bounds.Right - ParamWidth);
        }

        private void LayoutParams(List<IGH_Param> parameters, float x)
        {
            for (int i = 0; i < parameters.Count; i++)
            {
                float h = Bounds.Height / parameters.Count;
                var box = new RectangleF(x, Bounds.Top + i * h, ParamWidth, h);
                parameters[i].Attributes.Bounds = box;
                parameters[i].Attributes.Pivot = new PointF(box.X + box.Width / 2, box.Y + box.Height / 2);
            }
        }

        /// <summary>Wires: a line from each source to its input. Objects: the body in the palette of
        /// its state (GH_Skin), the parameter names and the message below.</summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel == GH_CanvasChannel.Wires)
            {
                foreach (var input in Owner.Params.Input.Where(p => p.WireDisplay != GH_ParamWireDisplay.hidden))
                {
                    bool faint = input.WireDisplay == GH_ParamWireDisplay.faint;
                    using var pen = new Pen(faint ? Color.FromArgb(60, Color.Black) : Color.Black, faint ? 1 : 3);
                    foreach (var source in input.Sources.Where(s => s.Attributes != null))
                    {
                        var from = source.Attributes.Bounds;
                        var to = input.Attributes.Bounds;
                        // Each wire is a straight line here, unlike Grasshopper, which draws wires
                        // as curves.
                        graphics.DrawLine(pen, from.Right, from.Top + from.Height / 2, to.Left, to.Top + to.Height / 2);
                    }
                }
            }
            else if (channel == GH_CanvasChannel.Objects)
            {
                var level = Owner.RuntimeMessageLevel;
                var palette = level == GH_RuntimeMessageLevel.Error ? GH_Palette.Error : level == GH_RuntimeMessageLevel.Warning ? GH_Palette.Warning : GH_Palette.Normal;
                var box = GH_Convert.ToRectangle(Bounds);
                var body = new Rectangle(box.X + (int)ParamWidth, box.Y, box.Width - 2 * (int)ParamWidth, box.Height);
                using (var capsule = GH_Capsule.CreateTextCapsule(box, body, palette, Owner.NickName, 3, 0))
                    capsule.Render(graphics, Selected, Owner.Locked, false);
                var textColour = GH_Skin.Style(Owner.Locked ? GH_Palette.Locked : palette).Text;
                foreach (var param in Owner.Params.Input.Concat(Owner.Params.Output))
                    GH_Capsule.DrawText(graphics, param.NickName, param.Attributes.Bounds, textColour);
                GH_Capsule.DrawText(graphics, Owner.Message, new RectangleF(Bounds.X, Bounds.Bottom, Bounds.Width, 20), Color.Black);
            }
        }
    }

    /// <summary>A box around the group's objects, filled with its colour.</summary>
    public class GH_GroupAttributes : GH_Attributes<GH_Group>
    {
        public GH_GroupAttributes(GH_Group owner) : base(owner) { }

        protected override void Layout()
        {
            var document = Owner.OnPingDocument();
            var boxes = Owner.ObjectIDs.Select(id => document?.FindObject(id, true)?.Attributes).Where(a => a != null).Select(a => a.Bounds).ToList();
            if (boxes.Count == 0)
            {
                base.Layout();
                return;
            }
            var box = boxes.Aggregate(RectangleF.Union);
            box.Inflate(10, 10);
            Bounds = box;
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Groups) return;
            using var brush = new SolidBrush(Owner.Colour);
            graphics.FillRectangle(brush, Bounds);
            GH_Capsule.DrawText(graphics, Owner.NickName, new RectangleF(Bounds.X, Bounds.Y, Bounds.Width, 15), Color.Black);
        }
    }
}
