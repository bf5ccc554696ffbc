// Stand-in for the host (Rhino): the document, its tables and the math helpers of RhinoCommon.
// One document exists from the start; baking records the objects in its object table.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
    public static class RhinoMath
    {
        public const double UnsetValue = -1.23432101234321e+308;
        public const double ZeroTolerance = 2.3283064365386963e-10;
        public const double SqrtEpsilon = 1.490116119385e-8;
        public const double DefaultAngleTolerance = Math.PI / 180.0;

        public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;
        public static bool EpsilonEquals(double x, double y, double epsilon) => Math.Abs(x - y) <= epsilon || x == y;
        /// <summary>False for NaN, infinity and the unset value.</summary>
        public static bool IsValidDouble(double x) => !double.IsNaN(x) && !double.IsInfinity(x) && Math.Abs(x) < 1.23432101234321e+308;
    }

    public class RhinoDoc
    {
        /// <summary>
        /// This stub always holds one fixed document, so ActiveDoc is never null. In RhinoCommon,
        /// ActiveDoc can be null when no document is open.
        /// </summary>
        public static RhinoDoc ActiveDoc { get; } = new RhinoDoc();

        public double ModelAbsoluteTolerance { get; set; } = 0.001;
        public HatchPatternTable HatchPatterns { get; } = new HatchPatternTable();
        public ViewTable Views { get; } = new ViewTable();
        public ObjectTable Objects { get; } = new ObjectTable();

        private RhinoDoc() { }
    }
}

namespace Rhino.DocObjects
{
    public enum TextHorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    public enum ObjectColorSource
    {
        ColorFromLayer,
        ColorFromObject
    }

    public class ObjectAttributes
    {
        public Color ObjectColor { get; set; } = Color.Black;
        public ObjectColorSource ColorSource { get; set; } = ObjectColorSource.ColorFromLayer;
    }

    /// <summary>A baked object: its id, its geometry (a copy) and its attributes.</summary>
    public class RhinoObject
    {
        public Guid Id { get; internal set; }
        public object Geometry { get; internal set; }
        public ObjectAttributes Attributes { get; internal set; }
    }

    public class HatchPattern
    {
        public string Name { get; internal set; }
        public int Index { get; internal set; }
    }
}

namespace Rhino.DocObjects.Tables
{
    public class HatchPatternTable : IEnumerable<HatchPattern>
    {
        private readonly List<HatchPattern> patterns = new List<HatchPattern>
        {
            new HatchPattern { Name = "Solid", Index = 0 },
            new HatchPattern { Name = "Hatch1", Index = 1 }
        };

        public int Count => patterns.Count;
        public HatchPattern this[int index] => patterns[index];

        /// <summary>The index of the pattern with that name (case-insensitive), -1 when none.</summary>
        public int Find(string name, bool ignoreDeletedPatterns)
        {
            // The ignoreDeletedPatterns argument is not read here; every listed pattern is
            // searched by name.
            return patterns.FindIndex(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<HatchPattern> GetEnumerator() => patterns.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ViewTable
    {
        public RhinoView ActiveView { get; } = new RhinoView();
    }

    public class RhinoView
    {
        public RhinoViewport ActiveViewport { get; } = new RhinoViewport();
        public int RedrawCount { get; private set; }
        /// <summary>
        /// This stub only counts calls in RedrawCount; it does not redraw anything as Rhino does.
        /// </summary>
        public void Redraw() { RedrawCount++; }
    }

    /// <summary>The top view: the camera looks down the world Z axis.</summary>
    public class RhinoViewport
    {
        /// <summary>
        /// This stub always reports a top-view camera. In Rhino the direction follows the actual
        /// viewport camera and changes when the view is turned.
        /// </summary>
        public Vector3d CameraDirection { get; private set; } = new Vector3d(0, 0, -1);
    }

    /// <summary>The document's objects; each Add… stores a copy of the geometry and returns a new id.</summary>
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        private readonly List<RhinoObject> objects = new List<RhinoObject>();

        public int Count => objects.Count;
        public RhinoObject Find(Guid id) => objects.FirstOrDefault(o => o.Id == id);

        private Guid Add(object geometry, ObjectAttributes attributes)
        {
            if (geometry is GeometryBase g) geometry = g.Duplicate();
            var obj = new RhinoObject { Id = Guid.NewGuid(), Geometry = geometry, Attributes = attributes ?? new ObjectAttributes() };
            objects.Add(obj);
            return obj.Id;
        }

        public Guid AddPoint(Point3d point, ObjectAttributes attributes = null) => Add(point, attributes);
        public Guid AddLine(Line line, ObjectAttributes attributes = null) => Add(line, attributes);
        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes = null) => Add(mesh, attributes);
        public Guid AddArc(Arc arc, ObjectAttributes attributes = null) => Add(arc, attributes);
        public Guid AddCurve(Curve curve, ObjectAttributes attributes = null) => Add(curve, attributes);
        public Guid AddTextDot(TextDot dot, ObjectAttributes attributes = null) => Add(dot, attributes);
        public Guid AddHatch(Hatch hatch, ObjectAttributes attributes = null) => Add(hatch, attributes);

        public IEnumerator<RhinoObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
