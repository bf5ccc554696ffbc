// Stand-in for the host (Rhino): the curve types of RhinoCommon. Every curve is made of simple
// pieces (straight lines and circular arcs), which gives evaluation, length, segments and
// tessellation.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry;

[Serializable]
public abstract class GeometryBase
{
    public abstract BoundingBox GetBoundingBox(bool accurate);
    public abstract bool Transform(Transform xform);
    public virtual GeometryBase Duplicate() => (GeometryBase)MemberwiseClone();
}

[Serializable]
public abstract class Curve : GeometryBase
{
    public abstract Interval Domain { get; }
    public abstract Point3d PointAt(double t);
    public abstract bool Reverse();

    /// <summary>The simple pieces (LineCurve or ArcCurve) with the part of Domain each one covers.</summary>
    internal abstract List<(Interval span, Curve piece)> Pieces();

    public Point3d PointAtStart => PointAt(Domain.T0);
    public Point3d PointAtEnd => PointAt(Domain.T1);
    public virtual bool IsClosed => PointAtStart.DistanceTo(PointAtEnd) <= RhinoMath.ZeroTolerance && Pieces().Count > 1 && !IsLinear();
    public bool IsValid => Domain.Length > 0 && Pieces().All(p => p.piece.GetLength() > 0);

    public Curve DuplicateCurve() => (Curve)Duplicate();

    /// <summary>The straight segments and arcs that make up the curve, as new curves.</summary>
    public virtual Curve[] DuplicateSegments() => Pieces().Select(p => p.piece.DuplicateCurve()).ToArray();

    public virtual double GetLength() => Pieces().Sum(p => p.piece.GetLength());

    /// <summary>True when every point of the curve lies within tolerance of the line from start to end.</summary>
    public bool IsLinear(double tolerance = RhinoMath.ZeroTolerance)
    {
        var line = new Line(PointAtStart, PointAtEnd);
        if (line.Length <= tolerance) return false;
        return ToPolyline(tolerance, 0, 0, 0).ToPolylineOnly().All(p => line.DistanceTo(p, true) <= tolerance);
    }

    public override BoundingBox GetBoundingBox(bool accurate)
    {
        var box = BoundingBox.Empty;
        foreach (var p in Pieces()) box.Union(p.piece.GetBoundingBox(accurate));
        return box;
    }

    /// <summary>
    /// Tessellates the curve: straight pieces keep their ends, arcs are divided so that no step
    /// turns more than angleTolerance (radians, 0 = unused), sags more than tolerance (0 = unused)
    /// or is longer than maximumLength (0 = unused). minimumLength is not used.
    /// </summary>
    public PolylineCurve ToPolyline(double tolerance, double angleTolerance, double minimumLength, double maximumLength)
    {
        var pts = new Polyline { PointAtStart };
        foreach (var (_, piece) in Pieces())
        {
            int n = 1;
            double len = piece.GetLength();
            if (piece is ArcCurve arc)
            {
                double angle = Math.Abs(arc.Arc.Angle), r = Math.Abs(arc.Arc.Radius);
                n = (int)Math.Ceiling(angle / (0.5 * Math.PI));
                if (angleTolerance > 0) n = Math.Max(n, (int)Math.Ceiling(angle / angleTolerance));
                if (tolerance > 0 && tolerance < r) n = Math.Max(n, (int)Math.Ceiling(angle / (2 * Math.Acos(1 - tolerance / r))));
            }
            if (maximumLength > 0) n = Math.Max(n, (int)Math.Ceiling(len / maximumLength));
            n = Math.Max(1, Math.Min(n, 100000));
            Interval d = piece.Domain;
            for (int i = 1; i <= n; i++) pts.Add(piece.PointAt(d.ParameterAt((double)i / n)));
        }
        return new PolylineCurve(pts);
    }

    // Evaluates a curve made of several pieces: t is mapped linearly onto the piece whose span holds it.
    internal static Point3d PointAtPieces(List<(Interval span, Curve piece)> pieces, double t)
    {
        var hit = pieces.FirstOrDefault(p => t <= p.span.T1);
        if (hit.piece == null) hit = pieces[pieces.Count - 1];
        return hit.piece.PointAt(hit.piece.Domain.ParameterAt(hit.span.NormalizedParameterAt(t)));
    }
}

[Serializable]
public class LineCurve : Curve
{
    public Line Line { get; set; }

    public LineCurve() { }
    public LineCurve(Line line) { Line = line; }
    public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }

    /// <summary>From 0 at the start to the line's length at the end.</summary>
    public override Interval Domain => new Interval(0, Line.Length);
    public override Point3d PointAt(double t) => Line.Length > 0 ? Line.PointAt(t / Line.Length) : Line.From;
    public override bool IsClosed => false;
    public override double GetLength() => Line.Length;
    public override bool Reverse() { Line = new Line(Line.To, Line.From); return true; }
    public override bool Transform(Transform xform) { Line = new Line(xform * Line.From, xform * Line.To); return true; }
    public override BoundingBox GetBoundingBox(bool accurate) => Line.BoundingBox;
    internal override List<(Interval span, Curve piece)> Pieces() => new List<(Interval, Curve)> { (Domain, this) };
}

[Serializable]
public class ArcCurve : Curve
{
    public Arc Arc { get; set; }

    public ArcCurve(Arc arc) { Arc = arc; }
    public ArcCurve(Circle circle) : this(new Arc(circle, 2 * Math.PI)) { }

    public double Radius => Arc.Radius;

    /// <summary>The arc's angle domain in radians.</summary>
    public override Interval Domain => Arc.AngleDomain;
    public override Point3d PointAt(double t) => Arc.PointAt(t);
    public override bool IsClosed => Arc.IsCircle;
    public override double GetLength() => Arc.Length;

    public override bool Reverse()
    {
        Arc a = Arc;
        Plane p = a.Plane;
        // Flipping the normal and turning the X axis to the old end runs the same arc backwards.
        Point3d end = a.EndPoint;
        Arc = new Arc(new Plane(p.Origin, end - p.Origin, Vector3d.CrossProduct(end - p.Origin, p.ZAxis)), a.Radius, a.Angle);
        return true;
    }

    public override bool Transform(Transform xform) { Arc a = Arc; bool ok = a.Transform(xform); Arc = a; return ok; }
    public override BoundingBox GetBoundingBox(bool accurate) => Arc.BoundingBox();
    internal override List<(Interval span, Curve piece)> Pieces() => new List<(Interval, Curve)> { (Domain, this) };
}

/// <summary>A polyline as a curve; its domain runs from 0 to PointCount - 1.</summary>
[Serializable]
public class PolylineCurve : Curve
{
    private Polyline points;

    public PolylineCurve() { points = new Polyline(); }
    public PolylineCurve(IEnumerable<Point3d> points) { this.points = new Polyline(points); }

    public int PointCount => points.Count;
    public Point3d Point(int index) => points[index];

    internal Polyline ToPolylineOnly() => points;

    public override Interval Domain => new Interval(0, Math.Max(0, points.Count - 1));
    public override Point3d PointAt(double t) => points.PointAt(t);
    public override bool IsClosed => points.IsClosed;
    public override bool Reverse() { points.Reverse(); return true; }
    public override bool Transform(Transform xform) { for (int i = 0; i < points.Count; i++) points[i] = xform * points[i]; return true; }
    public override GeometryBase Duplicate() => new PolylineCurve(points);
    internal override List<(Interval span, Curve piece)> Pieces() => LinePieces(points);

    internal static List<(Interval span, Curve piece)> LinePieces(Polyline pts)
    {
        return Enumerable.Range(0, pts.SegmentCount).Select(i => (new Interval(i, i + 1), (Curve)new LineCurve(pts[i], pts[i + 1]))).ToList();
    }
}

/// <summary>Only degree 1 (a polyline through its control points) is supported; domain 0 to PointCount - 1.</summary>
[Serializable]
public class NurbsCurve : Curve
{
    private Polyline points;

    internal NurbsCurve(Polyline controlPoints) { points = controlPoints; }

    public int Degree => 1;

    public override Interval Domain => new Interval(0, Math.Max(0, points.Count - 1));
    public override Point3d PointAt(double t) => points.PointAt(t);
    public override bool IsClosed => points.IsClosed;
    public override bool Reverse() { points.Reverse(); return true; }
    public override bool Transform(Transform xform) { for (int i = 0; i < points.Count; i++) points[i] = xform * points[i]; return true; }
    public override GeometryBase Duplicate() => new NurbsCurve(points.Duplicate());
    internal override List<(Interval span, Curve piece)> Pieces() => PolylineCurve.LinePieces(points);
}
