/*
 * Adds a single on-canvas button to model display components. The attributes stretch the component
 * body downward to make room for the button and draw it as "Run" or "Done" according to a boolean
 * the component holds. A left double-click inside the button flips that boolean and re-runs the
 * solve. The component saves the boolean under its own key.
 */
using System;
using System.Linq;

using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using Grasshopper.Kernel.Attributes;
using System.Drawing;
using System.Windows.Forms;
using static LibraLib.Model;



namespace LibraGH.Integration
{
    public abstract class OneButtonComponent : ModelDispComponent
    {
        private bool _toggleDataSource = false;
        public OneButtonComponent(string _componentName, string _nickname, string _description, ComponentCategory _subcategory, GH_Exposure _exposure, System.Drawing.Bitmap _icon)
            : base(_componentName, _nickname, _description, _subcategory, _exposure, _icon)
        {
        }
        /// <summary>
        /// Shared with the attributes, which read it to choose the button label and flip it on a
        /// double-click.
        /// </summary>
        public bool toggleDataSource { get => this._toggleDataSource; set => this._toggleDataSource = value; }

        public override void CreateAttributes()
        {
            m_attributes = new OneButtonComponentAttributes(this);
        }

        /// <summary>
        /// Lets the attributes re-run the solve right after the button flips the state.
        /// </summary>
        public void ForceExpireSolution()
        {
            ExpireSolution(true);
        }
        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("fa", this.toggleDataSource);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // No reset comes before the read, so a missing key keeps the current value, which is
            // false on a new component.
            reader.TryGetBoolean("fa", ref _toggleDataSource);
            return base.Read(reader);
        }
    }

    internal class OneButtonComponentAttributes : BaseComponentAttributes
    {
        public OneButtonComponentAttributes(GH_Component owner)
            : base(owner)
        {
        }
        private Rectangle ButtonBounds { get; set; }
        protected override void Layout()
        {
            base.Layout();
            // Example: a body 60 high becomes 91. The button band starts 31 above the new bottom,
            // that is at the old bottom, and is 30 high. Inflate(-2, -2) then shrinks it by 2 on
            // every side, leaving it 26 high and 4 narrower.
            Rectangle rec0 = GH_Convert.ToRectangle(this.Bounds);
            rec0.Height += 31;
            Rectangle rec1 = rec0;
            rec1.Y = rec1.Bottom - 31;
            rec1.Height = 30;
            rec1.Inflate(-2, -2);
            Bounds = rec0;
            ButtonBounds = rec1;
        }
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // The base attributes draw the body with the teal palette and restore the global
            // palette, so the button drawn on top on the Objects channel uses its own palette.
            base.Render(canvas, graphics, channel);
            if (channel == GH_CanvasChannel.Objects)
            {
                GH_Capsule capsule;
                // The cast finds a OneButtonComponent because that component's CreateAttributes
                // passes itself in.
                if ((Owner as OneButtonComponent).toggleDataSource)
                {
                    capsule = GH_Capsule.CreateTextCapsule(ButtonBounds, ButtonBounds, GH_Palette.White, "Done", 2, 0);
                    
                }
                else
                {
                    capsule = GH_Capsule.CreateTextCapsule(ButtonBounds, ButtonBounds, GH_Palette.Grey, "Run", 2, 0);
                }
                capsule.Render(graphics, Selected, Owner.Locked, false);
                // A capsule is made on every render and holds drawing resources, so it is disposed
                // right after use.
                capsule.Dispose();
            }
        }
        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only a left double-click inside the button toggles it. The event is passed on to the
            // base handler in every case, so normal canvas handling still follows.
            if (e.Clicks == 2 && e.Button == MouseButtons.Left)
            {
                if (((RectangleF)ButtonBounds).Contains(e.CanvasLocation))
                {
                    (Owner as OneButtonComponent).toggleDataSource = !(Owner as OneButtonComponent).toggleDataSource;
                    (Owner as OneButtonComponent).ForceExpireSolution();
                }
            }
            return base.RespondToMouseDown(sender, e);
        }
    }
}
