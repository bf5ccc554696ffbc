using System;
using System.Collections.Generic;
using System.Linq;
using GeometryLib;
using Rhino.Geometry;
using NG = NetTopologySuite.Geometries;

namespace LibraLib;

/// <summary>
/// Points, segments and closed planar regions, each either included (In) or excluded (Out).
/// </summary>
[Serializable]
public class Domain
{
    public Point3d[] PointsIn { get; }
    public Point3d[] PointsOut { get; }
    public LineCurve[] SegmentsIn { get; }
    public LineCurve[] SegmentsOut { get; }
    public Curve[] FlatRegionsIn { get; }
    public Curve[] FlatRegionsOut { get; }

    [NonSerialized] private NG.Geometry area, buffered;

    [NonSerialized] private Dictionary<Point3d, NG.Geometry> seen;

    /// <summary>The part of the area seen from the point (its visibility polygon), computed once.</summary>
    internal NG.Geometry Visibility(Point3d a)
    {
        seen ??= new Dictionary<Point3d, NG.Geometry>();
        if (!seen.TryGetValue(a, out var g)) seen[a] = g = Region.Visibility(Area, a);
        return g;
    }

    /// <summary>The candidate points of node placement, sampled once.</summary>
    [NonSerialized] internal List<Point3d> Candidates;

    public Domain() : this(new Point3d[0], new Point3d[0], new LineCurve[0], new LineCurve[0], new Curve[0], new Curve[0], false) { }

    /// <summary>With flatten, the regions are projected onto the world XY plane.</summary>
    public Domain(Point3d[] pointsIn, Point3d[] pointsOut, LineCurve[] segmentsIn, LineCurve[] segmentsOut, Curve[] regionsIn, Curve[] regionsOut, bool flatten)
    {
        PointsIn = pointsIn;
        PointsOut = pointsOut;
        SegmentsIn = segmentsIn;
        SegmentsOut = segmentsOut;
        FlatRegionsIn = flatten ? regionsIn.Select(Flat).ToArray() : regionsIn;
        FlatRegionsOut = flatten ? regionsOut.Select(Flat).ToArray() : regionsOut;
    }

    private static Curve Flat(Curve c)
    {
        var copy = c.DuplicateCurve();
        copy.Transform(Transform.PlanarProjection(Plane.WorldXY));
        return copy;
    }

    public bool IsEmpty => PointsIn.Length == 0 && SegmentsIn.Length == 0 && FlatRegionsIn.Length == 0;

    public double BBoxDiagonal
    {
        get
        {
            var box = new BoundingBox(PointsIn);
            foreach (var s in SegmentsIn) box.Union(s.GetBoundingBox(true));
            foreach (var r in FlatRegionsIn) box.Union(r.GetBoundingBox(true));
            return box.IsValid ? box.Diagonal.Length : 0;
        }
    }

    /// <summary>The regions in minus the regions out, as a planar area.</summary>
    public NG.Geometry Area => area ??= Region.Area(FlatRegionsIn, FlatRegionsOut);

    /// <summary>The area grown by the tolerance, for tests of points and segments on its boundary.</summary>
    public NG.Geometry BufferedArea => buffered ??= Area.Buffer(Geometry.Tolerance);

    /// <summary>
    /// Inside an in region and outside every out region, or on an in point or segment; strict
    /// leaves the region boundaries out.
    /// </summary>
    public bool IsPtInside(Point3d pt, bool strict)
    {
        if (PointsIn.Any(p => p.DistanceTo(pt) <= Geometry.Tolerance)) return true;
        if (SegmentsIn.Any(s => s.Line.DistanceTo(pt, true) <= Geometry.Tolerance)) return true;
        if (FlatRegionsIn.Length == 0 || Area.IsEmpty) return false;
        var p = Region.Factory.CreatePoint(Region.C(pt));
        if (!strict) return Area.Distance(p) <= Geometry.Tolerance;
        return Area.Contains(p) && Area.Boundary.Distance(p) > Geometry.Tolerance;
    }

    /// <summary>True when the point lies on the boundary of the regions.</summary>
    internal bool IsOnBoundary(Point3d pt) => !Area.IsEmpty && Area.Boundary.Distance(Region.Factory.CreatePoint(Region.C(pt))) <= Geometry.Tolerance;

    public override string ToString() => $"Domain ({PointsIn.Length} points, {SegmentsIn.Length} segments, {FlatRegionsIn.Length} regions in; {FlatRegionsOut.Length} regions out)";
}
