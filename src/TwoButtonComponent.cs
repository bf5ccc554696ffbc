/*
 * Holds three visualisation flags for domain display components and keeps them across saves. The
 * flags are exposed as public properties, and a public ForceExpireSolution re-runs the solve, for
 * use by the component's attributes class.
 */
using Grasshopper.Kernel;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI;
using Grasshopper.Kernel.Attributes;
using System.Drawing;
using System.Windows.Forms;

namespace LibraGH.Integration
{
    public abstract class TwoButtonComponent : DomainDispComponent
    {
        /// <summary>
        /// All three start off and are saved as toggle1, toggle2 and toggle3, in that order.
        /// </summary>
        private bool _vizDomainEntR = false;
        private bool _vizDomainConstruct = false;
        private bool _vizDomainConstrained = false;


        public TwoButtonComponent(string _componentName, string _nickname, string _description, ComponentCategory _subcategory, GH_Exposure _exposure, System.Drawing.Bitmap _icon)
            : base(_componentName, _nickname, _description, _subcategory, _exposure, _icon)
        {
        }

        public bool VizDomainEntR { get => _vizDomainEntR; set => _vizDomainEntR = value; }
        public bool VizDomainConstruct { get => _vizDomainConstruct; set => _vizDomainConstruct = value; }
        public bool VizDomainConstrained { get => _vizDomainConstrained; set => _vizDomainConstrained = value; }

        public override void CreateAttributes()
        {
            m_attributes = new TwoButtonComponentAttributes(this);
        }
        public void ForceExpireSolution()
        {
            ExpireSolution(true);
        }

        public override bool Write(GH_IO.Serialization.GH_IWriter writer)
        {
            writer.SetBoolean("toggle1", VizDomainEntR);
            writer.SetBoolean("toggle2", VizDomainConstruct);
            writer.SetBoolean("toggle3", VizDomainConstrained);
            return base.Write(writer);
        }

        public override bool Read(GH_IO.Serialization.GH_IReader reader)
        {
            // Each key is read on its own; a missing key leaves its flag at the current value
            // instead of resetting it.
            reader.TryGetBoolean("toggle1", ref _vizDomainEntR);
            reader.TryGetBoolean("toggle2", ref _vizDomainConstruct);
            reader.TryGetBoolean("toggle3", ref _vizDomainConstrained);
            return base.Read(reader);
        }
    }

}
