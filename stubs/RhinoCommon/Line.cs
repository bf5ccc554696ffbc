// Stand-in for the host (Rhino): lines, circles, arcs, polylines and bounding boxes of RhinoCommon.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry;

[Serializable]
public struct Line
{
    public Point3d From { get; set; }
    public Point3d To { get; set; }

    public Line(Point3d from, Point3d to) : this() { From = from; To = to; }
    public Line(Point3d start, Vector3d span) : this(start, start + span) { }

    public Vector3d Direction => To - From;
    public double Length => From.DistanceTo(To);
    public bool IsValid => From.IsValid && To.IsValid && From != To;
    public BoundingBox BoundingBox => new BoundingBox(new[] { From, To });

    /// <summary>From at 0, To at 1.</summary>
    public Point3d PointAt(double t) => From + Direction * t;

    /// <summary>Parameter of the closest point on the infinite line.</summary>
    public double ClosestParameter(Point3d testPoint)
    {
        Vector3d d = Direction;
        double len2 = d.SquareLength;
        return len2 <= 0 ? 0 : ((testPoint - From) * d) / len2;
    }

    public Point3d ClosestPoint(Point3d testPoint, bool limitToFiniteSegment)
    {
        double t = ClosestParameter(testPoint);
        if (limitToFiniteSegment) t = Math.Max(0, Math.Min(1, t));
        return PointAt(t);
    }

    public double DistanceTo(Point3d testPoint, bool limitToFiniteSegment) => testPoint.DistanceTo(ClosestPoint(testPoint, limitToFiniteSegment));

    public void Flip() { Point3d a = From; From = To; To = a; }

    public bool Transform(Transform xform) { From = xform * From; To = xform * To; return true; }

    public NurbsCurve ToNurbsCurve() => new NurbsCurve(new Polyline(new[] { From, To }));

    public override string ToString() => $"{From} -> {To}";
}

[Serializable]
public struct Circle
{
    public Plane Plane { get; set; }
    public double Radius { get; set; }

    public Circle(Plane plane, double radius) : this() { Plane = plane; Radius = radius; }
    /// <summary>A circle parallel to the world XY plane.</summary>
    public Circle(Point3d center, double radius) : this(new Plane(center, Vector3d.ZAxis), radius) { }

    public Point3d Center => Plane.Origin;
    public Vector3d Normal => Plane.ZAxis;
    public bool IsValid => Plane.IsValid && Radius > 0;
    public BoundingBox BoundingBox => new Arc(this, 2 * Math.PI).BoundingBox();

    /// <summary>t is an angle in radians from the plane's X axis.</summary>
    public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));
}

/// <summary>A circular arc: counter-clockwise about its plane's normal over AngleDomain (radians).</summary>
[Serializable]
public struct Arc
{
    public Plane Plane { get; set; }
    public double Radius { get; set; }
    public Interval AngleDomain { get; set; }

    public Arc(Plane plane, double radius, double angleRadians) : this()
    {
        Plane = plane; Radius = radius; AngleDomain = new Interval(0, angleRadians);
    }

    public Arc(Circle circle, double angleRadians) : this(circle.Plane, circle.Radius, angleRadians) { }

    /// <summary>The arc from start through interior to end.</summary>
    public Arc(Point3d startPoint, Point3d pointOnInterior, Point3d endPoint) : this()
    {
        Vector3d ab = pointOnInterior - startPoint, ac = endPoint - startPoint;
        Vector3d n = Vector3d.CrossProduct(ab, ac);
        double n2 = n.SquareLength;
        // Circumcentre of the triangle start, interior, end.
        Vector3d toCenter = (Vector3d.CrossProduct(n, ab) * ac.SquareLength + Vector3d.CrossProduct(ac, n) * ab.SquareLength) / (2 * n2);
        Point3d center = startPoint + toCenter;
        Plane = new Plane(center, startPoint - center, Vector3d.CrossProduct(n, startPoint - center));
        Radius = toCenter.Length;
        Vector3d ce = endPoint - center;
        double angle = Math.Atan2(ce * Plane.YAxis, ce * Plane.XAxis);
        if (angle <= 0) angle += 2 * Math.PI;
        AngleDomain = new Interval(0, angle);
    }

    public Point3d Center => Plane.Origin;
    public double Angle => AngleDomain.Length;
    public double Length => Math.Abs(Angle * Radius);
    public bool IsCircle => Math.Abs(Math.Abs(Angle) - 2 * Math.PI) <= RhinoMath.ZeroTolerance;
    public bool IsValid => Plane.IsValid && Radius > 0 && Angle > 0 && Angle <= 2 * Math.PI + RhinoMath.ZeroTolerance;
    public Point3d StartPoint => PointAt(AngleDomain.T0);
    public Point3d MidPoint => PointAt(AngleDomain.Mid);
    public Point3d EndPoint => PointAt(AngleDomain.T1);

    /// <summary>t is an angle in radians in AngleDomain.</summary>
    public Point3d PointAt(double t) => Plane.PointAt(Radius * Math.Cos(t), Radius * Math.Sin(t));

    public BoundingBox BoundingBox()
    {
        var box = new BoundingBox(new[] { StartPoint, EndPoint });
        Vector3d x = Plane.XAxis, y = Plane.YAxis;
        double[][] comps = { new[] { x.X, y.X }, new[] { x.Y, y.Y }, new[] { x.Z, y.Z } };
        foreach (double[] c in comps)
        {
            // Each world coordinate is extreme where the angle points along (c0, c1) or against it.
            double a = Math.Atan2(c[1], c[0]);
            for (int k = -2; k <= 3; k++)
            {
                double t = a + k * Math.PI;
                if (t > AngleDomain.T0 && t < AngleDomain.T1) box.Union(PointAt(t));
            }
        }
        return box;
    }

    public bool Transform(Transform xform)
    {
        Point3d s = xform * StartPoint, m = xform * MidPoint, e = xform * EndPoint;
        if (IsCircle)
        {
            Plane p = Plane;
            p.Transform(xform);
            this = new Arc(p, s.DistanceTo(p.Origin), Angle);
            return true;
        }
        this = new Arc(s, m, e);
        return IsValid;
    }
}

[Serializable]
public struct BoundingBox
{
    public Point3d Min { get; set; }
    public Point3d Max { get; set; }

    public BoundingBox(Point3d min, Point3d max) : this() { Min = min; Max = max; }

    public BoundingBox(IEnumerable<Point3d> points) : this()
    {
        this = Empty;
        foreach (Point3d p in points) Union(p);
    }

    public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));

    public bool IsValid => Min.IsValid && Max.IsValid && Min.X <= Max.X && Min.Y <= Max.Y && Min.Z <= Max.Z;
    public Point3d Center => 0.5 * (Min + Max);
    public Vector3d Diagonal => Max - Min;

    /// <summary>Normalized parameters: (0,0,0) is Min, (1,1,1) is Max.</summary>
    public Point3d PointAt(double tx, double ty, double tz)
    {
        return new Point3d(Min.X + tx * (Max.X - Min.X), Min.Y + ty * (Max.Y - Min.Y), Min.Z + tz * (Max.Z - Min.Z));
    }

    public bool Contains(Point3d point, bool strict = false)
    {
        if (!IsValid || !point.IsValid) return false;
        if (strict)
            return point.X > Min.X && point.X < Max.X && point.Y > Min.Y && point.Y < Max.Y && point.Z > Min.Z && point.Z < Max.Z;
        return point.X >= Min.X && point.X <= Max.X && point.Y >= Min.Y && point.Y <= Max.Y && point.Z >= Min.Z && point.Z <= Max.Z;
    }

    /// <summary>Grows this box to hold the other; invalid boxes count as empty.</summary>
    public void Union(BoundingBox other)
    {
        if (!other.IsValid) return;
        if (!IsValid) { this = other; return; }
        Min = new Point3d(Math.Min(Min.X, other.Min.X), Math.Min(Min.Y, other.Min.Y), Math.Min(Min.Z, other.Min.Z));
        Max = new Point3d(Math.Max(Max.X, other.Max.X), Math.Max(Max.Y, other.Max.Y), Math.Max(Max.Z, other.Max.Z));
    }

    public void Union(Point3d point)
    {
        if (point.IsValid) Union(new BoundingBox(point, point));
    }

    public static BoundingBox Union(BoundingBox a, BoundingBox b)
    {
        a.Union(b);
        return a;
    }

    public override string ToString() => $"{Min} - {Max}";
}

/// <summary>An ordered list of points; closed when it has at least 4 points and ends where it starts.</summary>
[Serializable]
public class Polyline : List<Point3d>
{
    /// <summary>
    /// RhinoCommon's Polyline derives from Point3dList, while this one derives from
    /// List&lt;Point3d&gt;, so only List&lt;Point3d&gt; members and the members declared here
    /// exist.
    /// </summary>
    public Polyline() { }
    public Polyline(IEnumerable<Point3d> points) : base(points) { }

    public Point3d First => this[0];
    public Point3d Last => this[Count - 1];
    public int SegmentCount => Math.Max(0, Count - 1);
    public bool IsClosed => Count >= 4 && First.DistanceTo(Last) <= RhinoMath.ZeroTolerance;
    public bool IsValid => Count >= 2 && this.All(p => p.IsValid);
    public double Length => Enumerable.Range(0, SegmentCount).Sum(i => this[i].DistanceTo(this[i + 1]));
    public BoundingBox BoundingBox => new BoundingBox(this);

    public Line SegmentAt(int index) => new Line(this[index], this[index + 1]);

    /// <summary>t runs from 0 at the first point to Count - 1 at the last.</summary>
    public Point3d PointAt(double t)
    {
        int i = Math.Max(0, Math.Min(SegmentCount - 1, (int)Math.Floor(t)));
        return SegmentCount == 0 ? First : SegmentAt(i).PointAt(t - i);
    }

    public Polyline Duplicate() => new Polyline(this);

    public NurbsCurve ToNurbsCurve() => new NurbsCurve(Duplicate());
    public PolylineCurve ToPolylineCurve() => new PolylineCurve(this);
}
