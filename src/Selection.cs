using System;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel;
using System.Globalization;

namespace LibraGH.Integration
{
    /// <summary>
    /// Reads the identifier of the Select components.
    /// </summary>
    internal static class Selection
    {
        /// <summary>
        /// The index that an identifier names among count items: an integer is the index (the ID
        /// the painter shows), a double in [0,1] browses (index round(t·(count−1))), text is read
        /// as either, any other object is looked up by find. -1 when it names none.
        /// </summary>
        internal static int Index(object id, int count, Func<object, int> find)
        {
            id = GH_Converter.Unwrap(id);
            if (id is string s)
                id = int.TryParse(s, out int k) ? k : double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : (object)s;
            int i;
            if (id is int n) i = n;
            else if (id is double t) i = t >= 0 && t <= 1 ? (int)Math.Round(t * (count - 1), MidpointRounding.AwayFromZero) : t == Math.Floor(t) && Math.Abs(t) < int.MaxValue ? (int)t : -1;
            else i = find(id);
            return i >= 0 && i < count ? i : -1;
        }

        /// <summary>
        /// The indices that the identifier input (1) names: all of them when it has none, null
        /// when it names none.
        /// </summary>
        internal static List<int> Indices(IGH_DataAccess DA, int count, Func<object, int> find)
        {
            object id = null;
            if (!DA.GetData(1, ref id)) return Enumerable.Range(0, count).ToList();
            int i = Index(id, count, find);
            return i < 0 ? null : new List<int> { i };
        }
    }
}
