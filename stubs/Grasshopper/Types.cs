// Stand-in for the host (Grasshopper): goo, the wrappers that carry data along the wires, and
// the conversions between them.
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>
    /// IGH_Goo in Grasshopper also declares IsValidWhyNot and EmitProxy; this stub leaves both out,
    /// so goo written against it cannot give a reason for being invalid or offer a proxy.
    /// </summary>
    public interface IGH_Goo
    {
        bool IsValid { get; }
        string TypeName { get; }
        string TypeDescription { get; }
        IGH_Goo Duplicate();
        bool CastFrom(object source);
        bool CastTo<Q>(ref Q target);
        object ScriptVariable();
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        protected T m_value;

        protected GH_Goo() { }
        protected GH_Goo(T internal_data) { m_value = internal_data; }
        protected GH_Goo(GH_Goo<T> other) { m_value = other.m_value; }

        public virtual T Value { get => m_value; set => m_value = value; }
        public abstract bool IsValid { get; }
        public abstract string TypeName { get; }
        public abstract string TypeDescription { get; }
        public abstract IGH_Goo Duplicate();
        public abstract override string ToString();
        public virtual bool CastFrom(object source) => false;

        public virtual bool CastTo<Q>(ref Q target)
        {
            if (!(m_value is Q value)) return false;
            target = value;
            return true;
        }

        public virtual object ScriptVariable() => m_value;

        /// <summary>Stores the value as a BinaryFormatter byte array (the geometry types are serializable).</summary>
        public virtual bool Write(GH_IWriter writer)
        {
            if (m_value == null) return true;
            using var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, m_value);
            writer.SetByteArray("Value", stream.ToArray());
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            if (!reader.ItemExists("Value")) return true;
            using var stream = new MemoryStream(reader.GetByteArray("Value"));
            m_value = (T)new BinaryFormatter().Deserialize(stream);
            return true;
        }
    }

    /// <summary>Any object on a generic wire.</summary>
    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper() { }
        public GH_ObjectWrapper(object data) : base(data) { }
        public override bool IsValid => m_value != null;
        public override string TypeName => m_value is IGH_Goo goo ? goo.TypeName : m_value?.GetType().Name ?? "Null";
        public override string TypeDescription => "A wrapped object";
        public override IGH_Goo Duplicate() => new GH_ObjectWrapper(m_value);
        public override string ToString() => m_value?.ToString() ?? "Null";
        public override bool CastFrom(object source)
        {
            m_value = source;
            return source != null;
        }

        /// <summary>Number, integer, text and boolean goo as their value; anything else as it is.</summary>
        public override object ScriptVariable()
        {
            switch (m_value)
            {
                case GH_Number n: return n.Value;
                case GH_Integer i: return i.Value;
                case GH_String s: return s.Value;
                case GH_Boolean b: return b.Value;
                default: return m_value;
            }
        }
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number() { }
        public GH_Number(double value) : base(value) { }
        public override bool IsValid => true;
        public override string TypeName => "Number";
        public override string TypeDescription => "A double precision floating point number";
        public override IGH_Goo Duplicate() => new GH_Number(m_value);
        public override string ToString() => m_value.ToString(CultureInfo.InvariantCulture);
        public override bool CastFrom(object source)
        {
            switch (GH_Convert.Unwrap(source))
            {
                case double d: m_value = d; return true;
                case int i: m_value = i; return true;
                case float f: m_value = f; return true;
                case decimal m: m_value = (double)m; return true;
                case bool b: m_value = b ? 1 : 0; return true;
                case string s: return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out m_value);
                default: return false;
            }
        }
    }

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer() { }
        public GH_Integer(int value) : base(value) { }
        public override bool IsValid => true;
        public override string TypeName => "Integer";
        public override string TypeDescription => "A 32-bit signed integer";
        public override IGH_Goo Duplicate() => new GH_Integer(m_value);
        public override string ToString() => m_value.ToString(CultureInfo.InvariantCulture);
        public override bool CastFrom(object source)
        {
            var number = new GH_Number();
            if (GH_Convert.Unwrap(source) is int i) m_value = i;
            else if (number.CastFrom(source) && Math.Abs(number.Value) <= int.MaxValue) m_value = (int)Math.Round(number.Value, MidpointRounding.AwayFromZero);
            else return false;
            return true;
        }
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String() { }
        public GH_String(string value) : base(value) { }
        public override bool IsValid => m_value != null;
        public override string TypeName => "Text";
        public override string TypeDescription => "A piece of text";
        public override IGH_Goo Duplicate() => new GH_String(m_value);
        public override string ToString() => m_value ?? "Null";
        public override bool CastFrom(object source)
        {
            var value = GH_Convert.Unwrap(source);
            if (value == null) return false;
            m_value = value is IConvertible c ? c.ToString(CultureInfo.InvariantCulture) : value.ToString();
            return true;
        }
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean() { }
        public GH_Boolean(bool value) : base(value) { }
        public override bool IsValid => true;
        public override string TypeName => "Boolean";
        public override string TypeDescription => "A true or false value";
        public override IGH_Goo Duplicate() => new GH_Boolean(m_value);
        public override string ToString() => m_value ? "True" : "False";
        public override bool CastFrom(object source)
        {
            var value = GH_Convert.Unwrap(source);
            var number = new GH_Number();
            if (value is bool b) m_value = b;
            else if (value is string s && bool.TryParse(s, out b)) m_value = b;
            else if (number.CastFrom(value)) m_value = number.Value != 0;
            else return false;
            return true;
        }
    }

    public class GH_Point : GH_Goo<Point3d>, IGH_PreviewData
    {
        public BoundingBox ClippingBox => new BoundingBox(m_value, m_value);
        public void DrawViewportWires(GH_PreviewWireArgs args) => args.Pipeline.DrawPoint(m_value, args.Color);
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
        public GH_Point() { }
        public GH_Point(Point3d value) : base(value) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Point";
        public override string TypeDescription => "A 3D point";
        public override IGH_Goo Duplicate() => new GH_Point(m_value);
        public override string ToString() => m_value.ToString();
        public override bool CastFrom(object source)
        {
            if (!(GH_Convert.Unwrap(source) is Point3d p)) return false;
            m_value = p;
            return true;
        }
    }

    public class GH_Vector : GH_Goo<Vector3d>
    {
        public GH_Vector() { }
        public GH_Vector(Vector3d value) : base(value) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Vector";
        public override string TypeDescription => "A 3D vector";
        public override IGH_Goo Duplicate() => new GH_Vector(m_value);
        public override string ToString() => m_value.ToString();
        public override bool CastFrom(object source)
        {
            if (!(GH_Convert.Unwrap(source) is Vector3d v)) return false;
            m_value = v;
            return true;
        }
    }

    public class GH_Curve : GH_Goo<Curve>, IGH_PreviewData
    {
        public BoundingBox ClippingBox => m_value?.GetBoundingBox(true) ?? BoundingBox.Empty;
        public void DrawViewportWires(GH_PreviewWireArgs args) { if (m_value != null) args.Pipeline.DrawCurve(m_value, args.Color, args.Thickness); }
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
        public GH_Curve() { }
        public GH_Curve(Curve value) : base(value) { }
        public override bool IsValid => m_value != null && m_value.IsValid;
        public override string TypeName => "Curve";
        public override string TypeDescription => "A curve";
        public override IGH_Goo Duplicate() => new GH_Curve(m_value?.DuplicateCurve());
        public override string ToString() => m_value == null ? "Null curve" : m_value.GetType().Name;
        public override bool CastFrom(object source)
        {
            switch (GH_Convert.Unwrap(source))
            {
                case Curve c: m_value = c; return true;
                case Line l: m_value = new LineCurve(l); return true;
                case Polyline p: m_value = new PolylineCurve(p); return true;
                case Circle c: m_value = new ArcCurve(c); return true;
                case Arc a: m_value = new ArcCurve(a); return true;
                default: return false;
            }
        }
    }

    public class GH_Line : GH_Goo<Line>, IGH_PreviewData
    {
        public BoundingBox ClippingBox => m_value.BoundingBox;
        public void DrawViewportWires(GH_PreviewWireArgs args) => args.Pipeline.DrawLine(m_value, args.Color, args.Thickness);
        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
        public GH_Line() { }
        public GH_Line(Line value) : base(value) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Line";
        public override string TypeDescription => "A straight line segment";
        public override IGH_Goo Duplicate() => new GH_Line(m_value);
        public override string ToString() => m_value.ToString();
        public override bool CastFrom(object source)
        {
            switch (GH_Convert.Unwrap(source))
            {
                case Line l: m_value = l; return true;
                case LineCurve c: m_value = c.Line; return true;
                case Curve c when c.IsLinear(): m_value = new Line(c.PointAtStart, c.PointAtEnd); return true;
                default: return false;
            }
        }
    }

    public class GH_Plane : GH_Goo<Plane>
    {
        public GH_Plane() { }
        public GH_Plane(Plane value) : base(value) { }
        public override bool IsValid => m_value.IsValid;
        public override string TypeName => "Plane";
        public override string TypeDescription => "A 3D plane";
        public override IGH_Goo Duplicate() => new GH_Plane(m_value);
        public override string ToString() => m_value.ToString();
        public override bool CastFrom(object source)
        {
            if (!(GH_Convert.Unwrap(source) is Plane p)) return false;
            m_value = p;
            return true;
        }
    }

    public class GH_Matrix : GH_Goo<Matrix>
    {
        public GH_Matrix() { }
        public GH_Matrix(Matrix value) : base(value) { }
        public override bool IsValid => m_value != null;
        public override string TypeName => "Matrix";
        public override string TypeDescription => "A two-dimensional matrix";
        public override IGH_Goo Duplicate() => new GH_Matrix(m_value);
        public override string ToString() => m_value?.ToString() ?? "Null matrix";
        public override bool CastFrom(object source)
        {
            if (!(GH_Convert.Unwrap(source) is Matrix m)) return false;
            m_value = m;
            return true;
        }
    }
}

namespace Grasshopper.Kernel
{
    public static class GH_Convert
    {
        public static Rectangle ToRectangle(RectangleF rectangle) => Rectangle.Round(rectangle);

        /// <summary>The goo for a value: numbers, integers, text, booleans and geometry get their
        /// own goo, other objects a GH_ObjectWrapper; goo stays as it is.</summary>
        public static IGH_Goo ToGoo(object data)
        {
            switch (data)
            {
                case null: return null;
                case IGH_Goo goo: return goo;
                case double d: return new GH_Number(d);
                case float f: return new GH_Number(f);
                case int i: return new GH_Integer(i);
                case string s: return new GH_String(s);
                case bool b: return new GH_Boolean(b);
                case Point3d p: return new GH_Point(p);
                case Vector3d v: return new GH_Vector(v);
                case Curve c: return new GH_Curve(c);
                case Line l: return new GH_Line(l);
                case Plane p: return new GH_Plane(p);
                case Matrix m: return new GH_Matrix(m);
                default: return new GH_ObjectWrapper(data);
            }
        }

        /// <summary>The plain value inside (possibly nested) goo.</summary>
        internal static object Unwrap(object data)
        {
            while (data is IGH_Goo goo)
            {
                object inner = goo is GH_ObjectWrapper wrapper ? wrapper.Value : goo.ScriptVariable();
                if (ReferenceEquals(inner, data)) break;
                data = inner;
            }
            return data;
        }

        /// <summary>The goo that carries values of a plain type, or null.</summary>
        private static IGH_Goo Carrier(Type type)
        {
            if (type == typeof(double)) return new GH_Number();
            if (type == typeof(int)) return new GH_Integer();
            if (type == typeof(string)) return new GH_String();
            if (type == typeof(bool)) return new GH_Boolean();
            if (type == typeof(Point3d)) return new GH_Point();
            if (type == typeof(Vector3d)) return new GH_Vector();
            if (typeof(Curve).IsAssignableFrom(type)) return new GH_Curve();
            if (type == typeof(Line)) return new GH_Line();
            if (type == typeof(Plane)) return new GH_Plane();
            if (type == typeof(Matrix)) return new GH_Matrix();
            return null;
        }

        /// <summary>Converts goo to the type a component asks for (goo or plain value).</summary>
        internal static bool TryCast<T>(IGH_Goo goo, out T value)
        {
            value = default;
            if (goo is T same) { value = same; return true; }
            if (typeof(T) == typeof(GH_ObjectWrapper)) { value = (T)(object)new GH_ObjectWrapper(goo); return true; }
            object raw = Unwrap(goo);
            if (raw is T plain) { value = plain; return true; }
            if (typeof(IGH_Goo).IsAssignableFrom(typeof(T)) && !typeof(T).IsAbstract && !typeof(T).IsInterface)
            {
                var target = (IGH_Goo)Activator.CreateInstance(typeof(T));
                if (target.CastFrom(raw) || target.CastFrom(goo)) { value = (T)target; return true; }
            }
            if (goo.CastTo(ref value)) return true;
            var carrier = Carrier(typeof(T));
            if (carrier != null && carrier.CastFrom(raw) && carrier.ScriptVariable() is T converted) { value = converted; return true; }
            return false;
        }

        /// <summary>Finds a type by the name a document stored, also in assemblies loaded from files.</summary>
        internal static Type FindType(string assemblyQualifiedName)
        {
            var type = Type.GetType(assemblyQualifiedName, false);
            if (type != null) return type;
            string fullName = assemblyQualifiedName.Split(',')[0];
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(fullName, false);
                if (type != null) return type;
            }
            throw new TypeLoadException("Cannot find type " + assemblyQualifiedName);
        }
    }
}
