/*
 * Adds three toggle buttons to the bottom of a component on the Grasshopper canvas, each showing
 * or hiding one domain on the owning TwoButtonComponent. Layout grows the component and works out
 * the button rectangles, which Render and RespondToMouseDown both read. Render draws each button
 * from its owner flag, and a single left click flips that flag. Layout must run before either of
 * the other two, because ButtonBounds stays null until then.
 */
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
    class TwoButtonComponentAttributes : BaseComponentAttributes
    {
        public TwoButtonComponentAttributes(GH_Component owner) : base(owner)
        { }

        /// <summary>
        /// Index 0 is the constrained button, 1 the constructability button and 2 the entropy rate
        /// button. Layout fills this array, and Render and RespondToMouseDown read it.
        /// </summary>
        private Rectangle[] ButtonBounds { get; set; }

        /// laying out the ui buttons
        protected override void Layout()
        {
            base.Layout();
            Rectangle bounds = GH_Convert.ToRectangle(Bounds);
            // Three 31-pixel rows take 93 pixels, so adding 95 leaves 2 spare pixels above the top
            // button.
            bounds.Height += 95;
            Bounds = bounds;
            ButtonBounds = new Rectangle[3];
            // Each button sits 31*(i+1) pixels above the new bottom edge. Index 0 ends up lowest,
            // at bottom-31, and index 2 highest, at bottom-93.
            for (int i = 2; i >= 0; i--)
            {
                Rectangle button = bounds;
                button.Y = button.Bottom - 31 * (i + 1);
                button.Height = 30;
                // Shrinks each side by 2, so a 30-pixel slot becomes a 26-pixel button with a gap
                // between neighbours.
                button.Inflate(-2, -2);
                ButtonBounds[i] = button;
            }
        }

        /// <param name="canvas">Canvas that is doing the rendering.</param>
        /// <param name="graphics">An initialised Graphics context.</param>
        /// <param name="channel">Rendering channel; the buttons are drawn in GH_CanvasChannel.Objects.</param>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            base.Render(canvas, graphics, channel);
            // The capsules are drawn only in the Objects channel, so they appear once per redraw
            // on top of the base body.
            if (channel == GH_CanvasChannel.Objects)
            {
                GH_Capsule entropyRateButton;
                // A set flag draws a black capsule offering "Hide", and a clear flag draws a grey
                // one offering "Show". The label therefore names the action the next click will
                // take.
                if (((TwoButtonComponent)this.Owner).VizDomainEntR == true)
                {
                    entropyRateButton = GH_Capsule.CreateTextCapsule(ButtonBounds[2],ButtonBounds[2],GH_Palette.Black,"Hide Entropy Rate Domain",2,0);
                } else
                {
                    entropyRateButton = GH_Capsule.CreateTextCapsule(ButtonBounds[2], ButtonBounds[2], GH_Palette.Grey, "Show Entropy Rate Domain", 2, 0);
                }
                GH_Capsule constructabilityButton;
                if (((TwoButtonComponent)this.Owner).VizDomainConstruct == true)
                {
                    constructabilityButton = GH_Capsule.CreateTextCapsule(ButtonBounds[1], ButtonBounds[1], GH_Palette.Black, "Hide Constructability Domain", 2, 0);
                } else
                {
                    constructabilityButton = GH_Capsule.CreateTextCapsule(ButtonBounds[1], ButtonBounds[1], GH_Palette.Grey, "Show Constructability Domain", 2, 0);
                }
                GH_Capsule constrainedButton;
                if (((TwoButtonComponent)this.Owner).VizDomainConstrained == true)
                {
                    constrainedButton = GH_Capsule.CreateTextCapsule(ButtonBounds[0], ButtonBounds[0], GH_Palette.Black, "Hide Constrained Domain", 2, 0);
                } else
                {
                    constrainedButton = GH_Capsule.CreateTextCapsule(ButtonBounds[0], ButtonBounds[0], GH_Palette.Grey, "Show Constrained Domain", 2, 0);
                }
                entropyRateButton.Render(graphics, Selected, Owner.Locked, false);
                constructabilityButton.Render(graphics, Selected, Owner.Locked, false);
                constrainedButton.Render(graphics, Selected, Owner.Locked, false);
                // Each capsule is made again on every Render call, so it is disposed as soon as it
                // has been drawn.
                entropyRateButton.Dispose();
                constructabilityButton.Dispose();
                constrainedButton.Dispose();
            }
        }

        /// <param name="sender">Canvas that is handling the event.</param>
        /// <param name="e">Event data.</param>
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only a single left click toggles anything. Double clicks and other buttons fall
            // straight through to the base handler.
            if (e.Clicks == 1)
            {
                if (e.Button == MouseButtons.Left)
                {
                    RectangleF entropyRateBounds = ButtonBounds[2];
                    RectangleF constructabilityBounds = ButtonBounds[1];
                    RectangleF constrainedBounds = ButtonBounds[0];
                    // The three checks run one after another rather than as else-if. Since the
                    // rectangles do not overlap, a click hits at most one of them.
                    if (entropyRateBounds.Contains(e.CanvasLocation))
                    {
                        ((TwoButtonComponent)this.Owner).VizDomainEntR = !((TwoButtonComponent)this.Owner).VizDomainEntR;
                        ((TwoButtonComponent)this.Owner).ForceExpireSolution();
                    }
                    if (constructabilityBounds.Contains(e.CanvasLocation))
                    {
                        ((TwoButtonComponent)this.Owner).VizDomainConstruct = !((TwoButtonComponent)this.Owner).VizDomainConstruct;
                        ((TwoButtonComponent)this.Owner).ForceExpireSolution();
                    }
                    if (constrainedBounds.Contains(e.CanvasLocation))
                    {
                        ((TwoButtonComponent)this.Owner).VizDomainConstrained = !((TwoButtonComponent)this.Owner).VizDomainConstrained;
                        ((TwoButtonComponent)this.Owner).ForceExpireSolution();
                    }
                }
            }
            // The event is always handed to the base class, so the usual selection and drag
            // handling still happen after a toggle.
            return base.RespondToMouseDown(sender, e);
        }


    }
}
