using System;
using System.Collections.Generic;
using System.Linq;
using GeometryLib;
using Rhino.Geometry;

namespace LibraLib;

/// <summary>
/// The force selection rule: which force sets of a model are candidates, in which order.
/// </summary>
[Serializable]
public class ForceSelection
{
    public ForceSelectionRule forceSelectionRule;
    public ForceSetType forceSetType;
    public TopologicalConfiguration topologicalConfiguration;
    public bool flip;
    public int seed;
    public Point3d point = Point3d.Unset;
    public ForceSet forceSet = new ForceSet();

    public ForceSelection(ForceSelectionRule rule, ForceSetType type, TopologicalConfiguration config, bool flip)
    {
        forceSelectionRule = rule;
        forceSetType = type;
        topologicalConfiguration = config;
        this.flip = flip;
    }

    /// <summary>Random order by a generator seeded with the seed.</summary>
    public ForceSelection(ForceSelectionRule rule, ForceSetType type, TopologicalConfiguration config, int seed, bool flip) : this(rule, type, config, flip)
    {
        this.seed = seed;
    }

    /// <summary>ClosestToPoint: by distance from the point to the centroid of the set's anchors.</summary>
    public ForceSelection(ForceSetType type, TopologicalConfiguration config, Point3d point, bool flip) : this(ForceSelectionRule.ClosestToPoint, type, config, flip)
    {
        this.point = point;
    }

    /// <summary>An explicit force set, applied as given.</summary>
    public ForceSelection(ForceSet set) : this(ForceSelectionRule.entropy_rate, set.Count == 2 ? ForceSetType.Binomial : ForceSetType.Monomial, TopologicalConfiguration.Undefined, false)
    {
        forceSet = set;
    }

    public ForceSelection(ForceSelection other) : this(other.forceSelectionRule, other.forceSetType, other.topologicalConfiguration, other.seed, other.flip)
    {
        point = other.point;
        forceSet = new ForceSet(other.forceSet);
    }

    /// <summary>The candidate force sets of the model, ordered by the rule.</summary>
    public List<ForceSet> Candidates(Model model)
    {
        if (forceSelectionRule == ForceSelectionRule.entropy_rate && !forceSet.IsNull()) return new List<ForceSet> { forceSet };
        var temp = model.Temp;
        int n = temp.Count;
        var sets = new List<ForceSet>();
        if (forceSetType != ForceSetType.Binomial)
            sets.AddRange(temp.Select(k => new ForceSet(model, new[] { k })));
        if (forceSetType != ForceSetType.Monomial)
        {
            // Inbetween: the cyclic neighbours (k, k+1); Peripheral: the other pairs; else all pairs.
            var pairs = new List<(int, int)>();
            if (topologicalConfiguration == TopologicalConfiguration.Inbetween)
                pairs.AddRange(Enumerable.Range(0, n == 2 ? 1 : n < 2 ? 0 : n).Select(k => (k, (k + 1) % n)));
            else
                for (int i = 0; i < n; i++)
                    for (int j = i + 1; j < n; j++)
                        if (topologicalConfiguration != TopologicalConfiguration.Peripheral || (j != i + 1 && !(i == 0 && j == n - 1)))
                            pairs.Add((i, j));
            sets.AddRange(pairs.Select(p => new ForceSet(model, flip ? new[] { temp[p.Item2], temp[p.Item1] } : new[] { temp[p.Item1], temp[p.Item2] })));
        }
        switch (forceSelectionRule)
        {
            case ForceSelectionRule.Random:
                var rnd = new Random(seed);
                for (int i = sets.Count - 1; i > 0; i--)
                {
                    int j = rnd.Next(i + 1);
                    (sets[i], sets[j]) = (sets[j], sets[i]);
                }
                return sets;
            case ForceSelectionRule.ClosestToPoint:
                return sets.OrderBy(s => point.DistanceTo(new Point3d(s.Forces.Average(f => f.Anchor.X), s.Forces.Average(f => f.Anchor.Y), s.Forces.Average(f => f.Anchor.Z)))).ToList();
            default:
                return sets;
        }
    }

    /// <summary>
    /// force_set priority: the first candidate, its rate downgraded until a node can be placed;
    /// entropy_rate priority: the first candidate feasible at the wanted rate, else as force_set.
    /// Null when nothing is feasible.
    /// </summary>
    public Tuple<ForceSet, EntropyRate> GetFinalForceSets(Model model, NodePlacement nodeP, TransformationConstraint constraint, TransformationPriority priority, EntropyRate rate)
    {
        var sets = Candidates(model);
        if (priority == TransformationPriority.entropy_rate)
        {
            foreach (var set in sets)
            {
                var r = Wanted(set, rate, model.DesignDomain);
                if (Feasible(model, set, r, nodeP, constraint)) return Tuple.Create(set, r);
            }
        }
        return sets.Count == 0 ? null : Downgrade(model, sets[0], nodeP, constraint, rate);
    }

    /// <summary>As GetFinalForceSets with force_set priority (for the force_set rule: the candidates as listed).</summary>
    public Tuple<ForceSet, EntropyRate> GetFinalForceSet_Explicit(Model model, NodePlacement nodeP, TransformationConstraint constraint, EntropyRate rate)
    {
        var sets = Candidates(model);
        return sets.Count == 0 ? null : Downgrade(model, sets[0], nodeP, constraint, rate);
    }

    private static Tuple<ForceSet, EntropyRate> Downgrade(Model model, ForceSet set, NodePlacement nodeP, TransformationConstraint constraint, EntropyRate rate)
    {
        var r = Wanted(set, rate, model.DesignDomain);
        while (!Feasible(model, set, r, nodeP, constraint))
        {
            if (r == EntropyRate.er_domain) return null;
            r = TransformationHelper.DowngradeEntropyRate(r);
        }
        return Tuple.Create(set, r);
    }

    /// <summary>A wanted Convergent on a binomial becomes er_finite/er_infinite_conditions when their condition holds.</summary>
    internal static EntropyRate Wanted(ForceSet set, EntropyRate rate, Domain design)
    {
        if (rate != EntropyRate.Convergent || set.Count != 2) return rate;
        if (set.FiniteCondition(design)) return EntropyRate.er_finite_conditions;
        if (set.InfiniteCondition(design)) return EntropyRate.er_infinite_conditions;
        return rate;
    }

    internal static bool Feasible(Model model, ForceSet set, EntropyRate rate, NodePlacement nodeP, TransformationConstraint constraint)
    {
        if (rate == EntropyRate.er_finite_conditions) return set.FiniteCondition(model.DesignDomain);
        if (rate == EntropyRate.er_infinite_conditions) return set.InfiniteCondition(model.DesignDomain);
        return nodeP.GetFinalPoint(model, set, rate, constraint) != Point3d.Unset;
    }

    public override string ToString() => $"ForceSelection {forceSelectionRule} ({forceSetType}, {topologicalConfiguration}{(flip ? ", flipped" : "")})";
}

/// <summary>
/// The node placement rule: where in the constrained domain of a force set the new node goes.
/// </summary>
[Serializable]
public class NodePlacement
{
    public NodePlacementRule nodePlacementRule;
    public Point3d selectedPoint = Point3d.Unset;
    public double clearance = Geometry.Tolerance;
    /// <summary>The t of NormalParameter or the angle (as a fraction of 180°) of P_Q_Connect.</summary>
    public double parameter;
    public int seed;
    public Point3d userPoint = Point3d.Unset;

    public NodePlacement() { }

    public NodePlacement(NodePlacementRule rule)
    {
        nodePlacementRule = rule;
    }

    public NodePlacement(NodePlacementRule rule, double clearance) : this(rule)
    {
        this.clearance = clearance;
    }

    public NodePlacement(NodePlacementRule rule, double clearance, double parameter) : this(rule, clearance)
    {
        this.parameter = parameter;
    }

    /// <summary>RandomUniform with a seed.</summary>
    public NodePlacement(double clearance, int seed) : this(NodePlacementRule.RandomUniform, clearance)
    {
        this.seed = seed;
    }

    public NodePlacement(Point3d point) : this(NodePlacementRule.UserDefinedPoint)
    {
        userPoint = point;
    }

    public NodePlacement(NodePlacement other)
    {
        nodePlacementRule = other.nodePlacementRule;
        selectedPoint = other.selectedPoint;
        clearance = other.clearance;
        parameter = other.parameter;
        seed = other.seed;
        userPoint = other.userPoint;
    }

    /// <summary>
    /// The new node for the set at the rate, from the set's constrained domain (computed when the
    /// set has none); Point3d.Unset when there is none.
    /// </summary>
    public Point3d GetFinalPoint(Model model, ForceSet set, EntropyRate rate, TransformationConstraint constraint)
    {
        if (set == null || set.IsNull()) return Point3d.Unset;
        if (nodePlacementRule == NodePlacementRule.end_node) return set.Anchors().Count > 1 ? set.Point1.Coord : Point3d.Unset;
        if (nodePlacementRule == NodePlacementRule.P_Q_Connect) return Connect(model, set);
        if (!set.Constrained.TryGetValue(rate, out Domain domain)) domain = DomainBuild.ConstrainedDomain(set, rate, model.DesignDomain, constraint);
        if (nodePlacementRule == NodePlacementRule.UserDefinedPoint) return domain.IsPtInside(userPoint, false) ? userPoint : Point3d.Unset;

        var points = Candidates(domain).Where(p => Fits(set, rate, p) && Clear(model, p)).ToList();
        if (nodePlacementRule == NodePlacementRule.P_Q_BoundaryConnection) points = points.Where(model.DesignDomain.IsOnBoundary).ToList();
        if (points.Count == 0) return Point3d.Unset;
        Point3d first = set.Point1.Coord;
        switch (nodePlacementRule)
        {
            case NodePlacementRule.Random: return points[new Random().Next(points.Count)];
            case NodePlacementRule.RandomUniform: return points[new Random(seed).Next(points.Count)];
            case NodePlacementRule.NormalParameter: return points[(int)Math.Round(Math.Max(0, Math.Min(1, parameter)) * (points.Count - 1))];
            case NodePlacementRule.EntasisRemove:
            case NodePlacementRule.P_Q_BoundaryConnection: return points.OrderBy(p => p.DistanceTo(first)).First();
            default: return points[0];
        }
    }

    /// <summary>The points of the domain, points along its segments, then a grid over its regions and their outlines.</summary>
    internal static List<Point3d> Candidates(Domain domain) => domain.Candidates ??= Sample(domain);

    private static List<Point3d> Sample(Domain domain)
    {
        var result = new List<Point3d>(domain.PointsIn);
        double step = domain.BBoxDiagonal / 50;
        if (step <= 0) return result;
        result.AddRange(domain.SegmentsIn.SelectMany(s => Along(s.PointAtStart, s.PointAtEnd, step)));
        if (domain.FlatRegionsIn.Length == 0) return result;
        var env = domain.Area.EnvelopeInternal;
        var locator = new NetTopologySuite.Algorithm.Locate.IndexedPointInAreaLocator(domain.Area);
        for (double y = env.MinY; y <= env.MaxY + 1e-9; y += step)
            for (double x = env.MinX; x <= env.MaxX + 1e-9; x += step)
                if (locator.Locate(new NetTopologySuite.Geometries.Coordinate(x, y)) == NetTopologySuite.Geometries.Location.Interior)
                    result.Add(new Point3d(x, y, 0));
        foreach (var region in domain.FlatRegionsIn.Concat(domain.FlatRegionsOut))
        {
            var pts = Region.Tessellate(region);
            for (int i = 0; i + 1 < pts.Count; i++)
                if (pts[i].DistanceTo(pts[i + 1]) > 0) result.AddRange(Along(pts[i], pts[i + 1], step));
        }
        return result;
    }

    private static IEnumerable<Point3d> Along(Point3d a, Point3d b, double step)
    {
        int n = Math.Max(1, (int)Math.Ceiling(a.DistanceTo(b) / step));
        return Enumerable.Range(0, n + 1).Select(i => a + (double)i / n * (b - a));
    }

    /// <summary>Drops points that give another rate: on every line for Stationary, on any line for Divergent.</summary>
    private static bool Fits(ForceSet set, EntropyRate rate, Point3d p)
    {
        var on = Enumerable.Range(0, set.Count).Select(i => set.OnLine(i, p) || set.Forces[i].Anchor.DistanceTo(p) < Geometry.Tolerance).ToList();
        if (rate == EntropyRate.Divergent) return !on.Any(x => x);
        if (rate == EntropyRate.Stationary && set.Count == 2) return !on.All(x => x);
        return true;
    }

    /// <summary>At least the clearance away from every node and bar.</summary>
    private bool Clear(Model model, Point3d p)
    {
        return model.Nodes.All(n => n.Coord.DistanceTo(p) >= clearance)
            && model.Bars.All(b => new Line(b.StartNode.Coord, b.EndNode.Coord).DistanceTo(p, true) >= clearance);
    }

    /// <summary>
    /// The point N on the line of action of the resultant of a binomial where the angle A1–N–A2
    /// is parameter·180°, inside the design domain with its bars; downstream of the resultant
    /// first, nearest the chord A1–A2.
    /// </summary>
    private Point3d Connect(Model model, ForceSet set)
    {
        var anchors = set.Anchors();
        if (set.Count != 2 || anchors.Count != 2) return Point3d.Unset;
        Point3d a1 = anchors[0], a2 = anchors[1];
        Vector3d r = set.Forces[0].Value + set.Forces[1].Value;
        if (r.Length < Geometry.Tolerance) return Point3d.Unset;
        // Points P of the resultant's line satisfy P × R = A1 × f1 + A2 × f2.
        double moment = Geometry.Cross((Vector3d)set.Forces[0].Anchor, set.Forces[0].Value) + Geometry.Cross((Vector3d)set.Forces[1].Anchor, set.Forces[1].Value);
        var p0 = new Point3d(moment * r.Y / r.SquareLength, -moment * r.X / r.SquareLength, 0);
        double theta = Math.Max(0, Math.Min(1, parameter)) * Math.PI;
        double Angle(Point3d n)
        {
            Vector3d u = a1 - n, v = a2 - n;
            return Math.Atan2(Math.Abs(Geometry.Cross(u, v)), u * v) - theta;
        }
        var roots = new List<Point3d>();
        foreach (var seg in Region.ClipLine(model.DesignDomain.Area, p0, r))
        {
            const int steps = 400;
            Point3d s0 = seg.PointAtStart, s1 = seg.PointAtEnd;
            Point3d At(double t) => s0 + t * (s1 - s0);
            for (int k = 0; k < steps; k++)
            {
                double t0 = (double)k / steps, t1 = (double)(k + 1) / steps, h0 = Angle(At(t0)), h1 = Angle(At(t1));
                if (Math.Sign(h0) == Math.Sign(h1)) continue;
                for (int it = 0; it < 60; it++)
                {
                    double tm = 0.5 * (t0 + t1), hm = Angle(At(tm));
                    if (Math.Sign(hm) == Math.Sign(h0)) { t0 = tm; h0 = hm; } else t1 = tm;
                }
                roots.Add(At(0.5 * (t0 + t1)));
            }
        }
        Point3d mid = 0.5 * (a1 + a2);
        var ok = roots.Where(n => Clear(model, n) && Region.SegmentInside(model.DesignDomain.BufferedArea, a1, n) && Region.SegmentInside(model.DesignDomain.BufferedArea, a2, n))
            .OrderBy(n => (n - mid) * r > 0 ? 0 : 1).ThenBy(n => n.DistanceTo(mid)).ToList();
        return ok.Count > 0 ? ok[0] : Point3d.Unset;
    }

    public override string ToString() => $"NodePlacement {nodePlacementRule}" + (nodePlacementRule == NodePlacementRule.UserDefinedPoint ? $" ({userPoint})" : "");
}
