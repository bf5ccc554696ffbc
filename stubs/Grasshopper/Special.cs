// Stand-in for the host (Grasshopper, Galapagos): the special canvas objects that supply values
// (slider, value list, toggle, button, gene pool) and groups.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.GUI.Base;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.GUI.Base
{
    /// <summary>The range and value of a slider; Value reads clamped to the range and rounded.</summary>
    public class GH_SliderBase
    {
        private decimal value = 0.25m;
        public decimal Minimum { get; set; } = 0;
        public decimal Maximum { get; set; } = 1;
        public int DecimalPlaces { get; set; } = 3;

        public decimal Value
        {
            get => Math.Round(Math.Min(Maximum, Math.Max(Minimum, value)), DecimalPlaces, MidpointRounding.AwayFromZero);
            set => this.value = value;
        }
    }
}

namespace Grasshopper.Kernel.Special
{
    public class GH_NumberSlider : GH_Param<GH_Number>
    {
        public GH_NumberSlider() : base(new GH_InstanceDescription("Number Slider", "Slider", "Numeric slider for single values", "Params", "Input")) { }

        public GH_SliderBase Slider { get; } = new GH_SliderBase();
        public decimal CurrentValue => Slider.Value;
        public void SetSliderValue(decimal value) => Slider.Value = value;

        public override void CollectData()
        {
            ClearData();
            AddVolatileData(new GH_Path(0), 0, (double)CurrentValue);
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetString("Minimum", Slider.Minimum.ToString(CultureInfo.InvariantCulture));
            writer.SetString("Maximum", Slider.Maximum.ToString(CultureInfo.InvariantCulture));
            writer.SetString("Value", Slider.Value.ToString(CultureInfo.InvariantCulture));
            writer.SetInt32("DecimalPlaces", Slider.DecimalPlaces);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            Slider.Minimum = decimal.Parse(reader.GetString("Minimum"), CultureInfo.InvariantCulture);
            Slider.Maximum = decimal.Parse(reader.GetString("Maximum"), CultureInfo.InvariantCulture);
            Slider.Value = decimal.Parse(reader.GetString("Value"), CultureInfo.InvariantCulture);
            Slider.DecimalPlaces = reader.GetInt32("DecimalPlaces");
            return true;
        }
    }

    public class GH_ValueListItem
    {
        public GH_ValueListItem(string name, string expression)
        {
            Name = name;
            Expression = expression;
        }

        public string Name { get; set; }
        public string Expression { get; set; }
        public bool Selected { get; set; }

        /// <summary>The expression's value: an integer, a number, a boolean or (quoted or not) text.</summary>
        public IGH_Goo Value
        {
            get
            {
                string e = Expression.Trim();
                if (int.TryParse(e, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return new GH_Integer(i);
                if (double.TryParse(e, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return new GH_Number(d);
                if (bool.TryParse(e, out bool b)) return new GH_Boolean(b);
                return new GH_String(e.Length > 1 && e[0] == '"' && e[e.Length - 1] == '"' ? e.Substring(1, e.Length - 2) : e);
            }
        }
    }

    /// <summary>Outputs the value of the selected item (the first item when none is selected).</summary>
    public class GH_ValueList : GH_Param<IGH_Goo>
    {
        public GH_ValueList() : base(new GH_InstanceDescription("Value List", "List", "Provides a list of preset values to choose from", "Params", "Input")) { }

        public List<GH_ValueListItem> ListItems { get; } = new List<GH_ValueListItem>();
        public GH_ValueListItem FirstSelectedItem => ListItems.FirstOrDefault(i => i.Selected) ?? ListItems.FirstOrDefault();

        public void SelectItem(int index)
        {
            for (int i = 0; i < ListItems.Count; i++) ListItems[i].Selected = i == index;
        }

        public override void CollectData()
        {
            ClearData();
            if (FirstSelectedItem != null) AddVolatileData(new GH_Path(0), 0, FirstSelectedItem.Value);
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetInt32("ItemCount", ListItems.Count);
            for (int i = 0; i < ListItems.Count; i++)
            {
                var chunk = writer.CreateChunk("Item", i);
                chunk.SetString("Name", ListItems[i].Name);
                chunk.SetString("Expression", ListItems[i].Expression);
                chunk.SetBoolean("Selected", ListItems[i].Selected);
            }
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            ListItems.Clear();
            for (int i = 0; i < reader.GetInt32("ItemCount"); i++)
            {
                var chunk = reader.FindChunk("Item", i);
                ListItems.Add(new GH_ValueListItem(chunk.GetString("Name"), chunk.GetString("Expression")) { Selected = chunk.GetBoolean("Selected") });
            }
            return true;
        }
    }

    public class GH_BooleanToggle : GH_Param<GH_Boolean>
    {
        public GH_BooleanToggle() : base(new GH_InstanceDescription("Boolean Toggle", "Toggle", "Boolean (true/false) toggle", "Params", "Input")) { }

        public bool Value { get; set; }

        public override void CollectData()
        {
            ClearData();
            AddVolatileData(new GH_Path(0), 0, Value);
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetBoolean("ToggleValue", Value);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            Value = reader.GetBoolean("ToggleValue");
            return true;
        }
    }

    /// <summary>Outputs true while the button is down, false otherwise.</summary>
    public class GH_ButtonObject : GH_Param<GH_Boolean>
    {
        public GH_ButtonObject() : base(new GH_InstanceDescription("Button", "Button", "Button object with two values", "Params", "Input")) { }

        public bool ButtonDown { get; set; }

        public override void CollectData()
        {
            ClearData();
            AddVolatileData(new GH_Path(0), 0, ButtonDown);
        }
    }

    public class GH_Group : GH_DocumentObject
    {
        public GH_Group() : base(new GH_InstanceDescription("Group", "Group", "A group of objects", "Params", "Util")) { }

        public Color Colour { get; set; } = Color.FromArgb(150, 170, 135, 255);
        public List<Guid> ObjectIDs { get; } = new List<Guid>();

        public void AddObject(Guid id)
        {
            if (!ObjectIDs.Contains(id)) ObjectIDs.Add(id);
        }

        public void ExpireCaches() => Attributes?.ExpireLayout();
        public override void CreateAttributes() => m_attributes = new GH_GroupAttributes(this);

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetInt32("Colour", Colour.ToArgb());
            writer.SetInt32("ObjectCount", ObjectIDs.Count);
            for (int i = 0; i < ObjectIDs.Count; i++) writer.SetGuid("Object" + i, ObjectIDs[i]);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            Colour = Color.FromArgb(reader.GetInt32("Colour"));
            ObjectIDs.Clear();
            for (int i = 0; i < reader.GetInt32("ObjectCount"); i++) ObjectIDs.Add(reader.GetGuid("Object" + i));
            return true;
        }
    }
}

namespace GalapagosComponents
{
    /// <summary>The gene pool: a list of numbers (genes), wired or persistent.</summary>
    public class GalapagosGeneListObject : GH_PersistentParam<GH_Number>
    {
        public GalapagosGeneListObject() : base(new GH_InstanceDescription("Gene Pool", "Genome", "Contains a collection of genes (i.e. variables)", "Params", "Util")) { }
    }
}
