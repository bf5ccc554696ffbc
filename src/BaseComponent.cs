using System;

using Grasshopper.Kernel;
using Rhino.Geometry;
using Grasshopper.Kernel.Types;
using System.Drawing;
using Grasshopper.GUI;
using Grasshopper.Kernel.Attributes;
using static LibraLib.Model;
using Grasshopper.GUI.Canvas;

namespace LibraGH.Integration
{
    /// <summary>
    /// Common base that puts components in the LibraGH tab, stores the exposure and icon, and
    /// installs custom attributes.
    /// </summary>
    public abstract class BaseComponent : GH_Component
    {
        /// <summary>
        /// The exposure starts hidden, and the constructor always replaces it.
        /// </summary>
        private readonly GH_Exposure exposure = GH_Exposure.hidden;
        private readonly Bitmap icon = null;

        public BaseComponent(string _componentName, string _nickname, string _description, ComponentCategory _subcategory, GH_Exposure _exposure, Bitmap _icon)
            : base(_componentName, _nickname, _description, "LibraGH", _subcategory.ToString())
        {
            this.exposure = _exposure;
            this.icon = _icon;

            IconDisplayMode = GH_IconDisplayMode.icon;
        }
        protected override void BeforeSolveInstance()
        {
            base.BeforeSolveInstance();
            // Each solve shows the plugin version in the component message bar.
            var info = new LibraGHInfo();
            Message = info.Version;
        }

        public override void CreateAttributes()
        {
            m_attributes = new BaseComponentAttributes(this);
        }

        public override GH_Exposure Exposure => this.exposure;
        protected override Bitmap Icon => this.icon;
    }

    internal class BaseComponentAttributes : GH_ComponentAttributes
    {
        internal BaseComponentAttributes(IGH_Component component)
            : base(component)
        {
        }
        /// <summary>
        /// On the Objects channel, where the body is drawn, the standard palette is swapped to a
        /// teal fill around the base render and then restored. Because the skin is global,
        /// skipping the restore would recolour every other component.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            //Identify current canvas drawing channel
            if (channel == GH_CanvasChannel.Objects)
            {
                // Store a variable that indicates default render colors.
                var palette = GH_Skin.palette_normal_standard;

                // Overwrite default render colors
                GH_Skin.palette_normal_standard = new GH_PaletteStyle(
                    System.Drawing.Color.FromArgb(115, 173, 175),
                    System.Drawing.Color.Black,
                    System.Drawing.Color.Black);

                base.Render(canvas, graphics, channel);

                // Reset default render colors.
                GH_Skin.palette_normal_standard = palette;
            }
            else
            {
                // Any other channel is drawn normally.
                base.Render(canvas, graphics, channel);
            }
        }

    }

}
