using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace LibraGH.Integration
{
    /// <summary>
    /// Data access helpers: read an input as a given type, unwrapping goo (ModelGoo gives its
    /// Model) and converting numbers and text; and turn nested lists into data trees.
    /// </summary>
    public static class GH_Converter
    {
        /// <summary>
        /// Reads the first item of an input as T; false when the input has no data or the item
        /// does not convert (an integer from text "3", a number from an integer, text from a
        /// number...).
        /// </summary>
        public static bool TryGetItem<T>(this IGH_DataAccess da, int index, out T referenceValue)
        {
            referenceValue = default;
            object data = null;
            return da.GetData(index, ref data) && TryConvert(data, out referenceValue);
        }

        /// <summary>
        /// Reads a whole list input as T; false when it has no data or an item does not convert.
        /// </summary>
        public static bool TryGetList<T>(this IGH_DataAccess da, int index, out List<T> list)
        {
            list = new List<T>();
            var data = new List<object>();
            if (!da.GetDataList(index, data)) return false;
            foreach (var item in data)
            {
                if (!TryConvert(item, out T value)) return false;
                list.Add(value);
            }
            return true;
        }

        /// <summary>
        /// One branch per inner list or array, in order: {0}, {1}, ...
        /// </summary>
        public static DataTree<T> ToDataTree<T>(this IEnumerable<IEnumerable<T>> lists)
        {
            var tree = new DataTree<T>();
            int i = 0;
            foreach (var list in lists)
            {
                tree.AddRange(list ?? Enumerable.Empty<T>(), new GH_Path(i++));
            }
            return tree;
        }

        /// <summary>
        /// The value inside wrappers and goo (GH_ObjectWrapper, GH_Number, ModelGoo...).
        /// </summary>
        internal static object Unwrap(object data)
        {
            for (int i = 0; i < 4 && data is IGH_Goo; i++)
            {
                var value = data.GetType().GetProperties().FirstOrDefault(p => p.Name == "Value" && p.GetIndexParameters().Length == 0)?.GetValue(data);
                if (value == null || ReferenceEquals(value, data)) break;
                data = value;
            }
            return data;
        }

        private static bool TryConvert<T>(object data, out T value)
        {
            value = default;
            if (!(data is T))
                data = Unwrap(data);
            if (data is T t)
            {
                value = t;
                return true;
            }
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (data == null || !(data is IConvertible) || !(type == typeof(string) || type == typeof(int) || type == typeof(double) || type == typeof(bool)))
                return false;
            try
            {
                value = (T)Convert.ChangeType(data, type, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return false;
            }
        }
    }
}
