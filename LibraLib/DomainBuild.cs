using System;
using System.Collections.Generic;
using System.Linq;
using GeometryLib;
using Rhino.Geometry;
using NG = NetTopologySuite.Geometries;

namespace LibraLib;

/// <summary>
/// The domains of a force set: where a new node gives each entropy rate, the part of it whose new
/// bars stay inside the design domain, and that part cut by a constraint.
/// </summary>
public static class DomainBuild
{
    /// <summary>The index of a rate in the domain arrays (Convergent, Stationary, Divergent).</summary>
    internal static int Index(EntropyRate rate)
    {
        switch (rate)
        {
            case EntropyRate.Stationary: return 1;
            case EntropyRate.Divergent: return 2;
            case EntropyRate.Convergent:
            case EntropyRate.er_finite_conditions:
            case EntropyRate.er_infinite_conditions: return 0;
            default: return -1;
        }
    }

    /// <summary>
    /// Fills set.EntropyRateDomain: Convergent the crossing X of the lines of action (out when X
    /// is outside) or their common line; Stationary the lines clipped to the design domain;
    /// Divergent the design regions.
    /// </summary>
    public static void EntropyRateDomain(ForceSet set, EntropyRate rate, Domain design)
    {
        var empty = new Domain();
        if (set.IsNull())
        {
            set.EntropyRateDomain[0] = set.EntropyRateDomain[1] = set.EntropyRateDomain[2] = empty;
            return;
        }
        var area = design.Area;
        var lines = set.Forces.Select(f => Region.ClipLine(area, f.Anchor, f.Value)).ToList();
        Domain conv = empty, stat;
        if (set.Count == 2 && set.IsCollinear())
        {
            conv = Segments(lines[0]);
            stat = empty;
        }
        else
        {
            Point3d x = set.Crossing();
            if (x.IsValid)
            {
                bool inside = design.IsPtInside(x, false);
                conv = new Domain(inside ? new[] { x } : new Point3d[0], inside ? new Point3d[0] : new[] { x }, new LineCurve[0], new LineCurve[0], new Curve[0], new Curve[0], false);
            }
            stat = Segments(lines.SelectMany(l => l));
        }
        set.EntropyRateDomain[0] = conv;
        set.EntropyRateDomain[1] = stat;
        set.EntropyRateDomain[2] = new Domain(new Point3d[0], new Point3d[0], new LineCurve[0], new LineCurve[0], design.FlatRegionsIn, design.FlatRegionsOut, false);
    }

    /// <summary>
    /// Fills set.ConstructabilityDomain: the parts of the entropy rate domains whose new bars
    /// Ai–N stay inside the design domain (cut by the visibility polygon of each anchor).
    /// </summary>
    public static void ConstructDomain(ForceSet set, EntropyRate rate, Domain design)
    {
        if (set.EntropyRateDomain.Any(d => d == null)) EntropyRateDomain(set, rate, design);
        if (set.IsNull())
        {
            set.ConstructabilityDomain[0] = set.ConstructabilityDomain[1] = set.ConstructabilityDomain[2] = new Domain();
            return;
        }
        // The part of the design domain seen from every anchor.
        NG.Geometry seen = null;
        foreach (var a in set.Anchors()) seen = seen == null ? design.Visibility(a) : Region.Polygons(seen.Intersection(design.Visibility(a)));
        for (int i = 0; i < 3; i++) set.ConstructabilityDomain[i] = Cut(set.EntropyRateDomain[i], seen);
    }

    private static Domain Cut(Domain d, NG.Geometry seen)
    {
        var pts = d.PointsIn.Where(p => Region.Distance(seen, p) <= Geometry.Tolerance).ToArray();
        var segs = d.SegmentsIn.SelectMany(s => Region.Clip(seen, s.PointAtStart, s.PointAtEnd)).ToArray();
        Curve[] shells = new Curve[0], holes = new Curve[0];
        // A region domain is the design domain, which holds what is seen.
        if (d.FlatRegionsIn.Length > 0) Region.Outlines(seen, out shells, out holes);
        return new Domain(pts, d.PointsOut, segs, new LineCurve[0], shells, holes, false);
    }

    /// <summary>
    /// The constructability domain of the rate cut by the constraint (er_domain: the design
    /// domain itself); kept on the set for GetFinalPoint.
    /// </summary>
    public static Domain ConstrainedDomain(ForceSet set, EntropyRate rate, Domain design, TransformationConstraint constraint)
    {
        Domain result;
        int index = Index(rate);
        if (rate == EntropyRate.er_domain) result = design;
        else if (set == null || set.IsNull() || index < 0) result = new Domain();
        else
        {
            if (set.ConstructabilityDomain.Any(d => d == null)) ConstructDomain(set, rate, design);
            result = Constrain(set.ConstructabilityDomain[index], set.Anchors(), constraint);
        }
        if (set != null) set.Constrained[rate] = result;
        return result;
    }

    private static Domain Constrain(Domain d, List<Point3d> anchors, TransformationConstraint c)
    {
        if (c == null || c.Type == ConstraintType.Undefined) return d;
        double tol = Geometry.Tolerance;
        var none = new LineCurve[0];
        if (c.Type == ConstraintType.BoundedBarLengths)
        {
            NG.Geometry ring = null;
            foreach (var a in anchors)
            {
                var annulus = Region.Disk(a, c.maxLength).Difference(Region.Disk(a, c.minLength));
                ring = ring == null ? annulus : ring.Intersection(annulus);
            }
            ring = Region.Polygons(ring);
            var pts = d.PointsIn.Where(p => anchors.All(a => p.DistanceTo(a) >= c.minLength - tol && p.DistanceTo(a) <= c.maxLength + tol)).ToArray();
            var segs = d.SegmentsIn.SelectMany(s => Region.Clip(ring, s.PointAtStart, s.PointAtEnd)).ToArray();
            Curve[] shells = new Curve[0], holes = new Curve[0];
            if (d.FlatRegionsIn.Length > 0) Region.Outlines(Region.Polygons(d.Area.Intersection(ring)), out shells, out holes);
            return new Domain(pts, new Point3d[0], segs, none, shells, holes, false);
        }
        // Predefined bars: every new bar length is one of the lengths.
        var lengths = c.predefinedLengths;
        bool Fits(Point3d p) => anchors.All(a => lengths.Any(l => Math.Abs(p.DistanceTo(a) - l) <= tol));
        var points = d.PointsIn.Where(Fits).ToList();
        foreach (var s in d.SegmentsIn)
            foreach (var a in anchors)
                foreach (double l in lengths)
                    points.AddRange(CircleSegment(a, l, s.PointAtStart, s.PointAtEnd).Where(Fits));
        var arcs = new List<LineCurve>();
        if (d.FlatRegionsIn.Length > 0)
        {
            var inside = d.BufferedArea;
            if (anchors.Count == 1)
            {
                foreach (double l in lengths)
                {
                    if (l <= 0) continue;
                    var circle = Enumerable.Range(0, 361).Select(k => anchors[0] + l * new Vector3d(Math.Cos(k * Math.PI / 180), Math.Sin(k * Math.PI / 180), 0)).ToList();
                    for (int k = 0; k < 360; k++) arcs.AddRange(Region.Clip(inside, circle[k], circle[k + 1]));
                }
            }
            else
            {
                foreach (double l1 in lengths)
                    foreach (double l2 in lengths)
                        points.AddRange(CircleCircle(anchors[0], l1, anchors[1], l2).Where(p => Region.Distance(d.Area, p) <= tol));
            }
        }
        return new Domain(Distinct(points).ToArray(), new Point3d[0], arcs.ToArray(), none, new Curve[0], new Curve[0], false);
    }

    private static IEnumerable<Point3d> Distinct(IEnumerable<Point3d> pts)
    {
        var result = new List<Point3d>();
        foreach (var p in pts)
            if (!result.Any(q => q.DistanceTo(p) < Geometry.Tolerance)) result.Add(p);
        return result;
    }

    private static IEnumerable<Point3d> CircleSegment(Point3d c, double r, Point3d a, Point3d b)
    {
        Vector3d d = b - a, w = a - c;
        double qa = d * d, qb = 2 * (w * d), qc = w * w - r * r, disc = qb * qb - 4 * qa * qc;
        if (qa == 0 || disc < 0) yield break;
        foreach (double t in new[] { (-qb - Math.Sqrt(disc)) / (2 * qa), (-qb + Math.Sqrt(disc)) / (2 * qa) })
            if (t >= -1e-9 && t <= 1 + 1e-9) yield return a + t * d;
    }

    private static IEnumerable<Point3d> CircleCircle(Point3d c1, double r1, Point3d c2, double r2)
    {
        Vector3d d = c2 - c1;
        double dist = d.Length;
        if (dist == 0 || dist > r1 + r2 + 1e-9 || dist < Math.Abs(r1 - r2) - 1e-9) yield break;
        double a = (r1 * r1 - r2 * r2 + dist * dist) / (2 * dist), h = Math.Sqrt(Math.Max(0, r1 * r1 - a * a));
        Point3d m = c1 + a / dist * d;
        var perp = new Vector3d(-d.Y / dist, d.X / dist, 0);
        yield return m + h * perp;
        if (h > 1e-9) yield return m - h * perp;
    }

    private static Domain Segments(IEnumerable<LineCurve> segs) => new Domain(new Point3d[0], new Point3d[0], segs.ToArray(), new LineCurve[0], new Curve[0], new Curve[0], false);
}
