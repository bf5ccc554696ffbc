using System;
using System.Collections.Generic;
using System.Linq;
using GeometryLib;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace LibraLib;

/// <summary>
/// One (monomial) or two (binomial) interim forces, kept as anchored vectors so that a set applies
/// to any model holding forces at the same anchors with the same vectors.
/// </summary>
[Serializable]
public class ForceSet
{
    public List<Vector> Forces { get; } = new List<Vector>();
    public List<Node> Nodes { get; } = new List<Node>();

    /// <summary>Convergent, Stationary and Divergent domains.</summary>
    public Domain[] EntropyRateDomain { get; } = new Domain[3];
    public Domain[] ConstructabilityDomain { get; } = new Domain[3];

    /// <summary>The constrained domain per rate, as ConstrainedDomain leaves it for GetFinalPoint.</summary>
    internal Dictionary<EntropyRate, Domain> Constrained { get; } = new Dictionary<EntropyRate, Domain>();

    public ForceSet() { }

    /// <summary>The interim forces at the given indices of model.Forces, in that order.</summary>
    public ForceSet(Model model, IEnumerable<int> forceIndices)
    {
        foreach (int k in forceIndices)
        {
            Force f = model.Forces[k];
            Forces.Add(new Vector(f.AnchorPoint, f.Vector));
            Nodes.Add(f.Node);
        }
    }

    /// <summary>A copy of the forces without the computed domains.</summary>
    public ForceSet(ForceSet other)
    {
        if (other == null) return;
        Forces.AddRange(other.Forces);
        Nodes.AddRange(other.Nodes);
    }

    public bool IsNull() => Forces.Count == 0;

    public int Count => Forces.Count;

    /// <summary>The node of the first force (a node at Point3d.Unset when empty).</summary>
    public Node Point1 => Nodes.Count > 0 ? Nodes[0] : new Node("", Point3d.Unset);

    /// <summary>The distinct anchors, in order.</summary>
    internal List<Point3d> Anchors()
    {
        var result = new List<Point3d>();
        foreach (var f in Forces)
            if (!result.Any(a => a.DistanceTo(f.Anchor) < Geometry.Tolerance)) result.Add(f.Anchor);
        return result;
    }

    /// <summary>The crossing of the two lines of action of a binomial at two anchors, else Unset.</summary>
    internal Point3d Crossing()
    {
        if (Count != 2 || Anchors().Count != 2) return Point3d.Unset;
        var l1 = new Line(Forces[0].Anchor, Forces[0].Value);
        var l2 = new Line(Forces[1].Anchor, Forces[1].Value);
        if (Math.Abs(Geometry.Cross(Geometry.Unit(l1.Direction), Geometry.Unit(l2.Direction))) < 1e-9) return Point3d.Unset;
        if (!Intersection.LineLine(l1, l2, out double a, out _)) return Point3d.Unset;
        return l1.PointAt(a);
    }

    /// <summary>A binomial whose two lines of action coincide.</summary>
    internal bool IsCollinear()
    {
        if (Count != 2 || Forces.Any(f => f.Value.IsZero)) return false;
        Vector3d d1 = Geometry.Unit(Forces[0].Value), d2 = Geometry.Unit(Forces[1].Value);
        return Math.Abs(Geometry.Cross(d1, d2)) < 1e-9 && Geometry.DistanceToLine(Forces[1].Anchor, Forces[0].Anchor, d1) < Geometry.Tolerance;
    }

    /// <summary>True when the point lies on the line of action of force i.</summary>
    internal bool OnLine(int i, Point3d p) => !Forces[i].Value.IsZero && Geometry.DistanceToLine(p, Forces[i].Anchor, Forces[i].Value) < Geometry.Tolerance;

    /// <summary>The lines cross at X inside the domain, with the two new bars inside it.</summary>
    internal bool FiniteCondition(Domain design)
    {
        Point3d x = Crossing();
        if (!x.IsValid || !design.IsPtInside(x, false)) return false;
        return Forces.All(f => Region.SegmentInside(design.BufferedArea, f.Anchor, x));
    }

    /// <summary>Collinear opposite forces f1 = −f2 at two anchors, the bar A1–A2 inside the domain.</summary>
    internal bool InfiniteCondition(Domain design)
    {
        if (!IsCollinear() || Anchors().Count != 2) return false;
        if ((Forces[0].Value + Forces[1].Value).Length > Geometry.Tolerance * Math.Max(1, Forces[0].Value.Length)) return false;
        return Region.SegmentInside(design.BufferedArea, Forces[0].Anchor, Forces[1].Anchor);
    }

    public override string ToString()
    {
        if (IsNull()) return "ForceSet (empty)";
        return $"ForceSet ({(Count == 1 ? "monomial" : "binomial")}: {string.Join("; ", Forces.Select(f => $"{f.Value} at {f.Anchor}"))})";
    }
}
