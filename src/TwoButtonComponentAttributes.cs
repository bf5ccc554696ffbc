using System;
using System.Drawing;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using Rhino;
using Rhino.Geometry;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using GalapagosComponents;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;

namespace LibraGH.Integration
{
    /// <summary>
    /// The owner must be a TwoButtonComponent, even though the constructor accepts any
    /// GH_Component. Render and mouse handling cast to it and would throw otherwise.
    /// </summary>
    class TwoButtonComponentAttributes : BaseComponentAttributes
    {
        public TwoButtonComponentAttributes(GH_Component owner) : base(owner)
        { }

        private Rectangle[] ButtonBounds { get; set; }

        /// laying out the ui buttons
        protected override void Layout()
        {
            base.Layout();
            Rectangle rec0 = GH_Convert.ToRectangle(Bounds);
            // Grows the node by 95 pixels to make room for three button rows under the normal
            // body.
            rec0.Height += 95; // + buttom
            Bounds = rec0;
            ButtonBounds = new Rectangle[3];
            for (int i = 2; i >= 0; i--)
            {
                Rectangle x1 = rec0;
                // Button i sits 31*(i+1) above the bottom, so index 2 is the top button and index
                // 0 the bottom one. The three 31-pixel rows use 93 of the 95 added pixels.
                x1.Y = x1.Bottom - 31 * (i + 1);
                x1.Height = 30;
                // Shrinks each 30-pixel row by 2 on every side, leaving 26-pixel buttons with a
                // 4-pixel gap between neighbours.
                x1.Inflate(-2, -2);
                ButtonBounds[i] = x1;
            }
        }

        /// <param name="canvas">Canvas that is doing the rendering.</param>
        /// <param name="graphics">An initialised Graphics context.</param>
        /// <param name="channel">Rendering channel; the buttons are drawn in GH_CanvasChannel.Objects.</param>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            if (channel == GH_CanvasChannel.Objects)
            {
                GH_Capsule b;
                // Black means the range is shown, and the label names what a click will do next.
                if (((TwoButtonComponent)this.Owner).VizDomainEntR == true)
                {
                    b = GH_Capsule.CreateTextCapsule(ButtonBounds[2],ButtonBounds[2],GH_Palette.Black,"Hide Entropy Rate Domain",2,0);
                } else
                {
                    b = GH_Capsule.CreateTextCapsule(ButtonBounds[2], ButtonBounds[2], GH_Palette.Grey, "Show Entropy Rate Domain", 2, 0);
                }
                GH_Capsule c;
                if (((TwoButtonComponent)this.Owner).VizDomainConstruct == true)
                {
                    c = GH_Capsule.CreateTextCapsule(ButtonBounds[1], ButtonBounds[1], GH_Palette.Black, "Hide Constructability Domain", 2, 0);
                } else
                {
                    c = GH_Capsule.CreateTextCapsule(ButtonBounds[1], ButtonBounds[1], GH_Palette.Grey, "Show Constructability Domain", 2, 0);
                }
                GH_Capsule b1;
                if (((TwoButtonComponent)this.Owner).VizDomainConstrained == true)
                {
                    b1 = GH_Capsule.CreateTextCapsule(ButtonBounds[0], ButtonBounds[0], GH_Palette.Black, "Hide Constrained Domain", 2, 0);
                } else
                {
                    b1 = GH_Capsule.CreateTextCapsule(ButtonBounds[0], ButtonBounds[0], GH_Palette.Grey, "Show Constrained Domain", 2, 0);
                }
                b.Render(graphics, Selected, Owner.Locked, false);
                c.Render(graphics, Selected, Owner.Locked, false);
                b1.Render(graphics, Selected, Owner.Locked, false);
                // Capsules are created on every render, so each one is disposed straight after
                // drawing.
                b.Dispose();
                c.Dispose();
                b1.Dispose();
            }
        }

        /// <param name="sender">Canvas that is handling the event.</param>
        /// <param name="e">Event data.</param>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Clicks == 1)
            {
                if (e.Button == MouseButtons.Left)
                {
                    RectangleF x1 = ButtonBounds[2];
                    RectangleF x2 = ButtonBounds[1];
                    RectangleF x3 = ButtonBounds[0];
                    // Each button is tested separately. Because the rectangles do not overlap, one
                    // click flips at most one setting.
                    if (x1.Contains(e.CanvasLocation))
                    {
                        ((TwoButtonComponent)this.Owner).VizDomainEntR = !((TwoButtonComponent)this.Owner).VizDomainEntR;
                        ((TwoButtonComponent)this.Owner).ForceExpireSolution();
                    }
                    if (x2.Contains(e.CanvasLocation))
                    {
                        ((TwoButtonComponent)this.Owner).VizDomainConstruct = !((TwoButtonComponent)this.Owner).VizDomainConstruct;
                        ((TwoButtonComponent)this.Owner).ForceExpireSolution();
                    }
                    if (x3.Contains(e.CanvasLocation))
                    {
                        ((TwoButtonComponent)this.Owner).VizDomainConstrained = !((TwoButtonComponent)this.Owner).VizDomainConstrained;
                        ((TwoButtonComponent)this.Owner).ForceExpireSolution();
                    }
                }
            }
            // The base response is returned even after a toggle, so the event is not marked as
            // handled here.
            return base.RespondToMouseDown(sender, e);
        }


    }
}
