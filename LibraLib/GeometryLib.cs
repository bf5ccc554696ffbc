/*
 * Gives the shared tolerance, small vector and plane routines, a least-squares solver and planar
 * region tools, all working in the world XY plane. Region turns Rhino curves into NetTopologySuite
 * polygons by tessellating them, combines them into an area, clips segments against it and lists
 * its outlines. Visibility builds the part of an area seen from a point by casting a fan of rays;
 * Cast walks each ray through the area's edges with a point-in-area locator. Coordinates pass
 * through C, which drops Z, and P, which sets Z to 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Algorithm.Locate;
using NetTopologySuite.Geometries.Utilities;
using Rhino;
using Rhino.Geometry;
using NG = NetTopologySuite.Geometries;

namespace GeometryLib;

/// <summary>
/// Planar geometry helpers; everything lies in the world XY plane.
/// </summary>
public static class Geometry
{
    /// <summary>
    /// Shared distance threshold for point, segment and boundary tests, and the shortest piece Clip
    /// keeps.
    /// </summary>
    public const double Tolerance = 0.001;

    /// <summary>The number of segments of the curve that are not straight.</summary>
    public static int noCurvedSegs(Curve curve)
    {
        // A segment counts as curved only when it is neither a LineCurve nor linear within the
        // tolerance.
        return curve.DuplicateSegments().Count(s => !(s is LineCurve) && !s.IsLinear(Tolerance));
    }

    /// <summary>True for a closed curve that turns one way only, once around.</summary>
    public static bool IsConvex(Curve curve)
    {
        if (curve == null || !curve.IsClosed) return false;
        var pts = Region.Tessellate(curve);
        // The last polyline point is dropped so that the indices below wrap with % n.
        pts.RemoveAt(pts.Count - 1);
        int n = pts.Count, sign = 0;
        double turn = 0;
        for (int i = 0; i < n; i++)
        {
            Vector3d a = pts[(i + 1) % n] - pts[i], b = pts[(i + 2) % n] - pts[(i + 1) % n];
            double cross = a.X * b.Y - a.Y * b.X;
            // Nearly straight steps are skipped; the threshold scales with both edge lengths, so
            // these steps neither set the sign nor add to the turn.
            if (Math.Abs(cross) <= 1e-12 * a.Length * b.Length) continue;
            int s = Math.Sign(cross);
            if (sign != 0 && s != sign) return false;
            sign = s;
            // Atan2(cross, dot) is the signed turn at a vertex; a square gives four turns of π/2,
            // summing to 2π, while a loop that turns one way but winds twice sums to 4π and fails.
            turn += Math.Atan2(cross, a * b);
        }
        // sign stays 0 when no turn counted, so a degenerate loop is not convex.
        return sign != 0 && Math.Abs(Math.Abs(turn) - 2 * Math.PI) < 1e-6;
    }

    /// <summary>{a, b, c, d} of a x + b y + c z + d = 0 with (a, b, c) the unit normal.</summary>
    public static double[] PlaneAsEquation(Plane plane)
    {
        Vector3d n = plane.ZAxis;
        n.Unitize();
        // The last term makes the origin satisfy the equation: normal (0,0,1) through (0,0,5)
        // gives {0,0,1,-5}.
        return new[] { n.X, n.Y, n.Z, -(n * (Vector3d)plane.Origin) };
    }

    public static Point3d MirrorPt(Point3d pt, double[] eq)
    {
        // With a unit normal, d is the signed distance; (0,0,7) against {0,0,1,-5} gives d = 2 and
        // the mirror (0,0,3).
        double d = eq[0] * pt.X + eq[1] * pt.Y + eq[2] * pt.Z + eq[3];
        return new Point3d(pt.X - 2 * d * eq[0], pt.Y - 2 * d * eq[1], pt.Z - 2 * d * eq[2]);
    }

    public static Vector3d RotateVec(Vector3d v, Vector3d axis, double radians)
    {
        var r = new Vector3d(v);
        r.Rotate(radians, axis);
        return r;
    }

    /// <summary>
    /// The Z component of the cross product; positive when b turns counterclockwise from a.
    /// </summary>
    internal static double Cross(Vector3d a, Vector3d b) => a.X * b.Y - a.Y * b.X;

    internal static Vector3d Unit(Vector3d v)
    {
        // v is a struct copy, so the caller's vector is left as it was.
        v.Unitize();
        return v;
    }

    /// <summary>Distance from a point to the infinite line through a with direction d.</summary>
    internal static double DistanceToLine(Point3d p, Point3d a, Vector3d d) => new Line(a, d).DistanceTo(p, false);
}

public static class AlgebraRoutines
{
    /// <summary>
    /// Math.Round rounds halves to even by default: Round(2.5, 0) is 2.
    /// </summary>
    public static double Round(double value, int digits) => Math.Round(value, digits);

    public static double ToRadians(double degrees) => degrees * Math.PI / 180.0;

    /// <summary>
    /// The least-squares solution x of rows·x = b (normal equations, Gauss-Jordan with partial
    /// pivoting); unknowns without a pivot stay 0.
    /// </summary>
    internal static double[] LeastSquares(double[][] rows, double[] b)
    {
        // The unknown count comes from the first row; no rows give an empty result.
        int n = rows.Length == 0 ? 0 : rows[0].Length;
        var a = new double[n, n + 1];
        double scale = 0;
        // Builds the normal equations AᵀA x = Aᵀb as an n by n+1 augmented matrix; scale, the
        // largest diagonal, makes the pivot threshold relative.
        for (int i = 0; i < n; i++)
        {
            for (int j = 0; j < n; j++)
                for (int k = 0; k < rows.Length; k++) a[i, j] += rows[k][i] * rows[k][j];
            for (int k = 0; k < rows.Length; k++) a[i, n] += rows[k][i] * b[k];
            scale = Math.Max(scale, Math.Abs(a[i, i]));
        }
        var x = new double[n];
        var pivotRow = new int[n];
        int row = 0;
        for (int c = 0; c < n; c++)
        {
            pivotRow[c] = -1;
            int best = row;
            for (int r = row; r < n; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[best, c])) best = r;
            // A column without a usable pivot is skipped and row is not advanced, so its unknown
            // stays 0.
            if (row >= n || Math.Abs(a[best, c]) <= 1e-12 * Math.Max(scale, 1e-300)) continue;
            for (int j = 0; j <= n; j++) { double t = a[row, j]; a[row, j] = a[best, j]; a[best, j] = t; }
            double p = a[row, c];
            // The pivot row is scaled to a leading 1, then the column is cleared from every other
            // row, so no back substitution is needed.
            for (int j = 0; j <= n; j++) a[row, j] /= p;
            for (int r = 0; r < n; r++)
            {
                if (r == row || a[r, c] == 0) continue;
                double f = a[r, c];
                for (int j = 0; j <= n; j++) a[r, j] -= f * a[row, j];
            }
            pivotRow[c] = row++;
        }
        // Each pivoted unknown reads its row's right-hand column; rows {1},{1} with b {1,3} give
        // 2x = 4, so x = 2, the mean.
        for (int c = 0; c < n; c++) x[c] = pivotRow[c] < 0 ? 0 : a[pivotRow[c], n];
        return x;
    }
}

/// <summary>
/// Planar regions on NetTopologySuite: curves are tessellated to polygons.
/// </summary>
public static class Region
{
    public static readonly NG.GeometryFactory Factory = new NG.GeometryFactory();

    /// <summary>
    /// Z is dropped; P returns points with Z = 0.
    /// </summary>
    public static NG.Coordinate C(Point3d p) => new NG.Coordinate(p.X, p.Y);

    public static Point3d P(NG.Coordinate c) => new Point3d(c.X, c.Y, 0);

    /// <summary>Points of the curve, arcs divided in steps of at most 2 degrees.</summary>
    public static List<Point3d> Tessellate(Curve curve)
    {
        var pl = curve.ToPolyline(0, Math.PI / 90, 0, 0);
        return Enumerable.Range(0, pl.PointCount).Select(pl.Point).ToList();
    }

    public static NG.Geometry Polygon(Curve curve)
    {
        var coords = Tessellate(curve).Select(C).ToList();
        // An open tessellation is closed; a ring needs at least four coordinates, a triangle plus
        // its closing point, else the polygon is empty.
        if (!coords[0].Equals2D(coords[coords.Count - 1])) coords.Add(coords[0].Copy());
        if (coords.Count < 4) return Factory.CreatePolygon();
        // GeometryFixer repairs a self-crossing ring, which may yield several polygons.
        return GeometryFixer.Fix(Factory.CreatePolygon(coords.ToArray()));
    }

    /// <summary>The union of the in regions minus the union of the out regions.</summary>
    public static NG.Geometry Area(IEnumerable<Curve> ins, IEnumerable<Curve> outs)
    {
        // Starting from an empty polygon makes no in regions give an empty area.
        NG.Geometry area = Factory.CreatePolygon();
        foreach (var c in ins) area = area.Union(Polygon(c));
        foreach (var c in outs) area = area.Difference(Polygon(c));
        // Overlay results can hold lines or points; only the polygons are kept.
        return Polygons(area);
    }

    /// <summary>Only the polygonal part of a geometry.</summary>
    public static NG.Geometry Polygons(NG.Geometry g)
    {
        // Nested collections are flattened one level; polygons of area 1e-12 or less are dropped
        // as slivers.
        var polys = Enumerable.Range(0, g.NumGeometries).Select(g.GetGeometryN)
            .SelectMany(x => x is NG.GeometryCollection gc ? Enumerable.Range(0, gc.NumGeometries).Select(gc.GetGeometryN) : new[] { x })
            .OfType<NG.Polygon>().Where(p => p.Area > 1e-12).ToArray();
        // A single polygon is returned as is, otherwise a multipolygon, which may be empty.
        return polys.Length == 1 ? polys[0] : Factory.CreateMultiPolygon(polys);
    }

    /// <summary>The outer rings (in) and holes (out) of an area as closed polyline curves.</summary>
    public static void Outlines(NG.Geometry area, out Curve[] shells, out Curve[] holes)
    {
        var s = new List<Curve>();
        var h = new List<Curve>();
        for (int i = 0; i < area.NumGeometries; i++)
        {
            if (!(area.GetGeometryN(i) is NG.Polygon p) || p.IsEmpty) continue;
            s.Add(new PolylineCurve(p.ExteriorRing.Coordinates.Select(P)));
            h.AddRange(p.InteriorRings.Select(r => (Curve)new PolylineCurve(r.Coordinates.Select(P))));
        }
        shells = s.ToArray();
        holes = h.ToArray();
    }

    /// <summary>The straight pieces of the segment a-b that lie in the geometry.</summary>
    public static List<LineCurve> Clip(NG.Geometry area, Point3d a, Point3d b)
    {
        var line = Factory.CreateLineString(new[] { C(a), C(b) });
        // The intersection may hold several lines and isolated points; points and pieces no longer
        // than the tolerance are dropped.
        var cut = area.Intersection(line);
        var result = new List<LineCurve>();
        for (int i = 0; i < cut.NumGeometries; i++)
        {
            if (cut.GetGeometryN(i) is NG.LineString ls && ls.Length > Geometry.Tolerance)
            {
                Point3d p = P(ls.StartPoint.Coordinate), q = P(ls.EndPoint.Coordinate);
                // Keep the direction of a-b.
                result.Add((q - p) * (b - a) >= 0 ? new LineCurve(p, q) : new LineCurve(q, p));
            }
        }
        // Sorting by distance from a puts the pieces in order along a-b.
        return result.OrderBy(l => l.PointAtStart.DistanceTo(a)).ToList();
    }

    /// <summary>The whole line through a with direction d, clipped to the area.</summary>
    public static List<LineCurve> ClipLine(NG.Geometry area, Point3d a, Vector3d d)
    {
        if (area.IsEmpty || d.IsZero) return new List<LineCurve>();
        var env = area.EnvelopeInternal;
        // r exceeds the distance from a to any point of the envelope: a 3 by 4 envelope centred on
        // a gives r = 5 + 0 + 1 = 6, so a ± r·d spans the whole area.
        double r = Math.Sqrt(env.Width * env.Width + env.Height * env.Height) + a.DistanceTo(new Point3d(env.Centre.X, env.Centre.Y, 0)) + 1;
        d = Geometry.Unit(d);
        return Clip(area, a - r * d, a + r * d);
    }

    /// <summary>
    /// An empty geometry gives MaxValue so that tolerance tests against it fail.
    /// </summary>
    public static double Distance(NG.Geometry g, Point3d p) => g.IsEmpty ? double.MaxValue : g.Distance(Factory.CreatePoint(C(p)));

    /// <summary>True when the segment a-b stays within tolerance of the area.</summary>
    public static bool SegmentInside(NG.Geometry bufferedArea, Point3d a, Point3d b)
    {
        // A degenerate segment is tested as a point; Covers accepts points on the boundary.
        if (a.DistanceTo(b) < Geometry.Tolerance) return bufferedArea.Covers(Factory.CreatePoint(C(a)));
        return bufferedArea.Covers(Factory.CreateLineString(new[] { C(a), C(b) }));
    }

    public static NG.Geometry Disk(Point3d c, double r)
    {
        if (r <= 0) return Factory.CreatePolygon();
        // Buffer vertices lie on the circle, so the polygon sits just inside the true disk.
        return Factory.CreatePoint(C(c)).Buffer(r, 90);
    }

    /// <summary>
    /// The part of the area seen from a: rays from a, at most 1 degree apart and also towards
    /// every vertex of the area, each running until it leaves the area.
    /// </summary>
    public static NG.Geometry Visibility(NG.Geometry area, Point3d a)
    {
        if (area.IsEmpty) return area;
        var origin = C(a);
        var locator = new IndexedPointInAreaLocator(area);
        // An origin outside the area is moved to the nearest area point when within the tolerance;
        // farther away nothing is seen.
        if (locator.Locate(origin) == NG.Location.Exterior)
        {
            var near = NetTopologySuite.Operation.Distance.DistanceOp.NearestPoints(area, Factory.CreatePoint(origin))[0];
            if (near.Distance(origin) > Geometry.Tolerance) return Factory.CreatePolygon();
            origin = near;
        }
        var segs = new List<(NG.Coordinate p, NG.Coordinate q)>();
        var verts = new List<NG.Coordinate>();
        for (int i = 0; i < area.NumGeometries; i++)
        {
            // Every part is cast to a polygon; each ring edge and its start vertex are collected.
            var poly = (NG.Polygon)area.GetGeometryN(i);
            foreach (var ring in new[] { poly.ExteriorRing }.Concat(poly.InteriorRings))
            {
                var cs = ring.Coordinates;
                for (int k = 0; k + 1 < cs.Length; k++)
                {
                    segs.Add((cs[k], cs[k + 1]));
                    verts.Add(cs[k]);
                }
            }
        }
        var env = area.EnvelopeInternal;
        // Twice the envelope diagonal plus the origin's offset lets every ray get past the whole
        // area.
        double reach = 2 * (Math.Sqrt(env.Width * env.Width + env.Height * env.Height) + origin.Distance(env.Centre)) + 1;
        var angles = Enumerable.Range(0, 360).Select(k => k * Math.PI / 180).ToList();
        foreach (var v in verts)
        {
            if (v.Distance(origin) < 1e-9) continue;
            double ang = Math.Atan2(v.Y - origin.Y, v.X - origin.X);
            // Rays just either side of each vertex catch the jump where the view slips past a
            // corner.
            angles.Add(ang - 1e-6);
            angles.Add(ang + 1e-6);
        }
        var ring2 = new List<NG.Coordinate>();
        // Angles are wrapped into [0, 2π) and sorted, so the hits form the ring in angular order.
        foreach (double ang in angles.Select(x => (x % (2 * Math.PI) + 2 * Math.PI) % (2 * Math.PI)).OrderBy(x => x))
        {
            var hit = Cast(origin, Math.Cos(ang), Math.Sin(ang), reach, segs, locator);
            if (ring2.Count == 0 || !ring2[ring2.Count - 1].Equals2D(hit, 1e-9)) ring2.Add(hit);
        }
        // Repeated hits would give zero-length edges; the closing duplicate is removed before the
        // ring is closed explicitly.
        if (ring2.Count > 1 && ring2[0].Equals2D(ring2[ring2.Count - 1], 1e-9)) ring2.RemoveAt(ring2.Count - 1);
        if (ring2.Count < 3) return Factory.CreatePolygon();
        ring2.Add(ring2[0].Copy());
        var vis = GeometryFixer.Fix(Factory.CreatePolygon(ring2.ToArray()));
        // Intersecting with the area trims the fan polygon where its straight edges cut across
        // holes or outside.
        return Polygons(vis.Intersection(area));
    }

    private static NG.Coordinate Cast(NG.Coordinate o, double dx, double dy, double reach, List<(NG.Coordinate p, NG.Coordinate q)> segs, IndexedPointInAreaLocator locator)
    {
        // Candidate stops along the ray: its start, its reach and each edge crossing.
        var ts = new List<double> { 0, reach };
        foreach (var (p, q) in segs)
        {
            double ex = q.X - p.X, ey = q.Y - p.Y, wx = p.X - o.X, wy = p.Y - o.Y;
            double den = dx * ey - dy * ex;
            if (Math.Abs(den) < 1e-12)
            {
                // Collinear with the ray: its ends are where the ray may turn outside.
                if (Math.Abs(wx * dy - wy * dx) < 1e-9)
                {
                    ts.Add(wx * dx + wy * dy);
                    ts.Add((q.X - o.X) * dx + (q.Y - o.Y) * dy);
                }
                continue;
            }
            // t is the distance along the ray, s the position along the edge; s within [0, 1]
            // means the ray meets the edge.
            double t = (wx * ey - wy * ex) / den, s = (wx * dy - wy * dx) / den;
            if (s >= -1e-9 && s <= 1 + 1e-9) ts.Add(t);
        }
        ts = ts.Where(t => t >= 0 && t <= reach).OrderBy(t => t).ToList();
        double far = 0;
        // Between consecutive stops the ray is wholly in or out, so one midpoint test decides each
        // interval; the walk stops at the first outside one.
        for (int i = 0; i + 1 < ts.Count; i++)
        {
            if (ts[i + 1] - ts[i] < 1e-9) continue;
            double mid = 0.5 * (ts[i] + ts[i + 1]);
            if (locator.Locate(new NG.Coordinate(o.X + mid * dx, o.Y + mid * dy)) == NG.Location.Exterior) break;
            far = ts[i + 1];
        }
        // far is the end of the last inside interval, or the origin itself when the first interval
        // lies outside.
        return new NG.Coordinate(o.X + far * dx, o.Y + far * dy);
    }
}
