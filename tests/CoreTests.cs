/*
 * Builds small force models on a 10 × 10 square and checks the core grammar, analysis and rule
 * code against hand-worked numbers. Models are made from flat number arrays. Steps are applied the
 * way Apply Transformation does it: the policy history is recorded first, then
 * TransformationHelper.ApplyTransformation runs. Imbalance then checks that every node is still in
 * equilibrium. Other tests cover the static solver, the metrics, replay from the stored histories,
 * the binary round-trip of ModelGoo, the DomainBuild domains, and the selection, placement and
 * downgrade rules. Tests share no state, but Steps within one test act on the same model in
 * sequence, so their order matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeometryLib;
using GH_IO.Serialization;
using LibraLib;
using Rhino.Geometry;
using Xunit;

namespace LibraGH.Tests;

/// <summary>The rules of the core (LibraLib, GeometryLib).</summary>
public class CoreTests
{
    // ---- helpers -------------------------------------------------------------------------

    static Point3d P(double x, double y) => new Point3d(x, y, 0);

    /// <summary>A domain of one closed polygon given as x, y pairs.</summary>
    static Domain Poly(params double[] xy)
    {
        // Pairs xy[2i], xy[2i+1] become points, so Poly(0, 0, 10, 0, 10, 10, 0, 10) gives the four
        // square corners; an odd trailing value is dropped by the integer division.
        var pts = Enumerable.Range(0, xy.Length / 2).Select(i => P(xy[2 * i], xy[2 * i + 1])).ToList();
        // Repeating the first point closes the polyline.
        pts.Add(pts[0]);
        // The outline goes in as the fifth argument; all point, line and other curve arrays are
        // empty.
        return new Domain(new Point3d[0], new Point3d[0], new LineCurve[0], new LineCurve[0], new Curve[] { new PolylineCurve(pts) }, new Curve[0], true);
    }

    /// <summary>
    /// The default design domain of Build(f), with corners (0, 0) and (10, 10).
    /// </summary>
    static Domain Square() => Poly(0, 0, 10, 0, 10, 10, 0, 10);

    /// <summary>A model on the 10 x 10 square; forces as x, y, fx, fy groups.</summary>
    static Model Build(params double[] f) => Build(Square(), f);

    /// <summary>
    /// Every four values give one force: anchor (x, y) and vector (fx, fy, 0). For example,
    /// Build(5, 10, 0, -1) is one downward unit force on the top edge; trailing values short of
    /// four are dropped.
    /// </summary>
    static Model Build(Domain d, params double[] f) =>
        new Model(d, Enumerable.Range(0, f.Length / 4).Select(i => new Vector(P(f[4 * i], f[4 * i + 1]), new Vector3d(f[4 * i + 2], f[4 * i + 3], 0))));

    /// <summary>The interim forces at the given positions in Temp.</summary>
    static ForceSet Set(Model m, params int[] positions) => new ForceSet(m, positions.Select(i => m.Temp[i]));

    /// <summary>The largest |Σ external + Σ bar actions − Σ interim| over the nodes.</summary>
    static double Imbalance(Model m)
    {
        // Starting at zero means a model without nodes reports no imbalance.
        double worst = 0;
        foreach (var n in m.Nodes)
        {
            Vector3d sum = Vector3d.Zero;
            // A force in Temp is interim and is subtracted; any other force on the node is added.
            for (int k = 0; k < m.Forces.Count; k++)
                if (m.Forces[k].Node == n) sum += (m.Temp.Contains(k) ? -1 : 1) * m.Forces[k].Vector;
            // Each bar ending at n adds its action on that node; bars elsewhere are filtered out.
            foreach (var b in m.Bars.Where(b => b.StartNode == n || b.EndNode == n)) sum += b.ActionOn(n);
            // The residual's length is kept, so the worst node sets the result.
            worst = Math.Max(worst, sum.Length);
        }
        return worst;
    }

    /// <summary>A step as Apply Transformation does it: history first, then the transformation.</summary>
    static void Step(Model m, ForceSet set, Point3d point, EntropyRate rate, NodePlacement np = null, params double[] mags)
    {
        // Without an explicit placement, the node placement is built from the given point.
        np ??= new NodePlacement(point);
        // ElementAtOrDefault pads missing magnitudes with 0, so Step(…, 0.5) gives
        // ForceIndeterminacies(0.5, 0).
        var policy = new Policy(new ForceSelection(set), np, new ForceIndeterminacies(mags.ElementAtOrDefault(0), mags.ElementAtOrDefault(1)), rate, new TransformationConstraint());
        // Each Step adds one history entry before the model changes; the replay test expects keys
        // 1, 2, 3 after three Steps.
        m.UpdatePoliciesHistory(new PolicyHistory(policy, set, point, rate));
        // The final false is the cleaning flag; the Clean helper in
        // CleanMergesCollinearBarsAndDropsZeroForceBars passes true.
        TransformationHelper.ApplyTransformation(m, set, point, rate, mags, np, false);
        // Every step is checked right away, with 1e-9 rather than the 1e-12 used on freshly built
        // models.
        Assert.True(Imbalance(m) < 1e-9, $"imbalance {Imbalance(m)}");
    }

    /// <summary>
    /// Compares by distance; the default tolerance is 1e-6, and the P_Q_Connect checks pass 1e-4.
    /// </summary>
    static void Near(Point3d expected, Point3d actual, double tol = 1e-6) =>
        Assert.True(expected.DistanceTo(actual) < tol, $"expected {expected}, got {actual}");

    static void Same(Vector3d expected, Vector3d actual) =>
        Assert.True((expected - actual).Length < 1e-9, $"expected {expected}, got {actual}");

    /// <summary>
    /// Matches the bar in either orientation; Single throws, and so fails the test, if none or
    /// several bars join the two points.
    /// </summary>
    static Bar BarAt(Model m, Point3d a, Point3d b) =>
        m.Bars.Single(x => (x.StartNode.Coord.DistanceTo(a) < 1e-6 && x.EndNode.Coord.DistanceTo(b) < 1e-6) || (x.StartNode.Coord.DistanceTo(b) < 1e-6 && x.EndNode.Coord.DistanceTo(a) < 1e-6));

    /// <summary>
    /// Sums every interim force anchored at p; with none it gives the zero vector.
    /// </summary>
    static Vector3d InterimAt(Model m, Point3d p) =>
        m.Temp.Select(m.GetForce).Where(f => f.AnchorPoint.DistanceTo(p) < 1e-6).Aggregate(Vector3d.Zero, (s, f) => s + f.Vector);

    // ---- the grammar steps keep the invariant --------------------------------------------

    [Fact]
    public void StationaryAndDivergentStepsKeepEquilibrium()
    {
        // A model without bars is balanced from the start.
        var m = Build(5, 10, 0, -1);
        Assert.True(Imbalance(m) < 1e-12);
        // On the line of action the bar takes the whole force: 1 -> 1.
        Step(m, Set(m, 0), P(5, 4), EntropyRate.Stationary);
        // Stationary keeps the count at one: the interim force simply moves to the new node.
        Assert.Equal(1, m.NumberInterimForces);
        Assert.Equal(1.0, BarAt(m, P(5, 10), P(5, 4)).ForceMagnitude, 9);
        Same(new Vector3d(0, -1, 0), InterimAt(m, P(5, 4)));
        // Off the line the bar takes the indeterminacy, the residual stays: 1 -> 2.
        Step(m, Set(m, 0), P(2, 2), EntropyRate.Divergent, null, 0.5);
        Assert.Equal(2, m.NumberInterimForces);
        Assert.Equal(0.5, BarAt(m, P(5, 4), P(2, 2)).ForceMagnitude, 9);
        // u is the unit vector from (5, 4) to (2, 2), that is (-3, -2)/√13. The bar carries 0.5
        // along it, so 0.5u sits at the new node and (0, -1) − 0.5u stays at the old one; their
        // sum is still (0, -1).
        Vector3d u = P(2, 2) - P(5, 4);
        u.Unitize();
        Same(0.5 * u, InterimAt(m, P(2, 2)));
        Same(new Vector3d(0, -1, 0) - 0.5 * u, InterimAt(m, P(5, 4)));
    }

    [Fact]
    public void ConvergentStepsKeepEquilibrium()
    {
        // Crossing lines: a wanted Convergent becomes er_finite_conditions, N = X, 2 -> 1.
        var m = Build(0, 2, 1, 1, 10, 2, -1, 1);
        // The final argument is the flip flag; CandidateOrderPerRuleConfigurationAndFlip shows
        // that true reverses each pair.
        var sel = new ForceSelection(ForceSelectionRule.force_set, ForceSetType.Binomial, TopologicalConfiguration.Random, false);
        var pick = sel.GetFinalForceSet_Explicit(m, new NodePlacement(NodePlacementRule.Random), new TransformationConstraint(), EntropyRate.Convergent);
        Assert.Equal(EntropyRate.er_finite_conditions, pick.Item2);
        // No point is given (Point3d.Unset). The test expects the resultant (1, 1) + (-1, 1) = (0,
        // 2) at the crossing (5, 7) and one bar from each anchor.
        Step(m, pick.Item1, Point3d.Unset, pick.Item2);
        Assert.Equal(1, m.NumberInterimForces);
        Same(new Vector3d(0, 2, 0), InterimAt(m, P(5, 7)));
        Assert.Equal(2, m.NumberBars);

        // Collinear forces: both bars take their forces whole, g = f1 + f2, 2 -> 1.
        m = Build(5, 0, 0, 1, 5, 10, 0, -2);
        Step(m, Set(m, 0, 1), P(5, 5), EntropyRate.Convergent);
        Assert.Equal(1, m.NumberInterimForces);
        Same(new Vector3d(0, -1, 0), InterimAt(m, P(5, 5)));
        Assert.Equal(1.0, BarAt(m, P(5, 0), P(5, 5)).ForceMagnitude, 9);
        Assert.Equal(2.0, BarAt(m, P(5, 10), P(5, 5)).ForceMagnitude, 9);

        // Collinear opposite forces: er_infinite_conditions, one bar A1–A2, no node, 2 -> 0.
        m = Build(5, 0, 0, 1, 5, 10, 0, -1);
        pick = sel.GetFinalForceSet_Explicit(m, new NodePlacement(NodePlacementRule.Random), new TransformationConstraint(), EntropyRate.Convergent);
        Assert.Equal(EntropyRate.er_infinite_conditions, pick.Item2);
        Step(m, pick.Item1, Point3d.Unset, pick.Item2);
        Assert.Equal(0, m.NumberInterimForces);
        Assert.Equal(2, m.Nodes.Count);
        Assert.Equal(1.0, BarAt(m, P(5, 0), P(5, 10)).ForceMagnitude, 9);
    }

    [Fact]
    public void EndNodeConnectAndBoundaryStepsKeepEquilibrium()
    {
        // end_node: N is the first anchor; its force joins g there.
        var m = Build(0, 5, 1, 0, 10, 5, -1, 0.5);
        var np = new NodePlacement(NodePlacementRule.end_node, 0.001);
        Assert.Equal(P(0, 5), np.GetFinalPoint(m, Set(m, 0, 1), EntropyRate.Divergent, null));
        // Magnitudes 0 and 0.3: the test expects the bar between the anchors to carry 0.3, with no
        // third node.
        Step(m, Set(m, 0, 1), P(0, 5), EntropyRate.Divergent, np, 0, 0.3);
        Assert.Equal(2, m.Nodes.Count);
        Assert.Equal(0.3, BarAt(m, P(0, 5), P(10, 5)).ForceMagnitude, 9);

        // P_Q_Connect: N on the resultant's line with angle A1–N–A2 = t·180°, three bars, 2 -> 1.
        m = Build(2, 10, 0, -1, 8, 10, 0, -1);
        np = new NodePlacement(NodePlacementRule.P_Q_Connect, 0.001, 0.5);
        Point3d n = np.GetFinalPoint(m, Set(m, 0, 1), EntropyRate.Divergent, null);
        Near(P(5, 7), n, 1e-4);
        Step(m, Set(m, 0, 1), n, EntropyRate.Divergent, np);
        Assert.Equal(3, m.NumberBars);
        Assert.Equal(1, m.NumberInterimForces);
        Same(new Vector3d(0, -2, 0), InterimAt(m, n));
        // Of the two such points, the one downstream of the resultant.
        var m3 = Build(2, 6, 0, -1, 8, 6, 0, -1);
        Near(P(5, 3), np.GetFinalPoint(m3, Set(m3, 0, 1), EntropyRate.Divergent, null), 1e-4);

        // P_Q_BoundaryConnection: N on the design boundary becomes a support (reaction −g).
        m = Build(5, 10, 0, -1);
        np = new NodePlacement(NodePlacementRule.P_Q_BoundaryConnection, 0.001);
        n = np.GetFinalPoint(m, Set(m, 0), EntropyRate.Stationary, null);
        Near(P(5, 0), n);
        Step(m, Set(m, 0), n, EntropyRate.Stationary, np);
        Assert.Equal(0, m.NumberInterimForces);
        var reaction = m.Forces.Single(f => f.IsPushing);
        Near(P(5, 0), reaction.AnchorPoint);
        Same(new Vector3d(0, 1, 0), reaction.Vector);
    }

    [Fact]
    public void InsertNodeAndReplaceBarKeepEquilibrium()
    {
        var m = Build(5, 10, 0, -1);
        Step(m, Set(m, 0), P(5, 4), EntropyRate.Stationary);
        // Adds (1, 0) and (-1, 0) at (3, 3). They cancel, so balance holds while the interim count
        // goes from 1 to 3.
        var inserted = new Model(m, P(3, 3), new List<Vector3d> { new Vector3d(1, 0, 0), new Vector3d(-1, 0, 0) });
        Assert.Equal(3, inserted.NumberInterimForces);
        Assert.True(Imbalance(inserted) < 1e-12);
        // The model is rebuilt without the given bar. The final assert shows m itself keeps its
        // bar.
        var replaced = new Model(m, m.Bars[0]);
        Assert.Equal(0, replaced.NumberBars);
        Assert.Equal(3, replaced.NumberInterimForces);
        Assert.True(Imbalance(replaced) < 1e-12);
        Assert.Equal(1, m.NumberBars);
    }

    [Fact]
    public void CleanMergesCollinearBarsAndDropsZeroForceBars()
    {
        var m = Build(5, 10, 0, -1);
        // Like Step, but with the cleaning flag true and zero indeterminacy, always on Temp
        // position 0.
        void Clean(Point3d p, EntropyRate r)
        {
            var set = Set(m, 0);
            var np = new NodePlacement(p);
            m.UpdatePoliciesHistory(new PolicyHistory(new Policy(new ForceSelection(set), np, new ForceIndeterminacies(0, 0.0), r, new TransformationConstraint()), set, p, r));
            TransformationHelper.ApplyTransformation(m, set, p, r, new[] { 0.0 }, np, true);
            Assert.True(Imbalance(m) < 1e-9);
        }
        // The first bar runs (5, 10)–(5, 6). The clean to (5, 2) continues on the same line, so
        // the two collinear bars are expected to merge and node (5, 6) to vanish.
        Step(m, Set(m, 0), P(5, 6), EntropyRate.Stationary);
        Clean(P(5, 2), EntropyRate.Stationary);
        Assert.Equal(1, m.NumberBars);
        Assert.Equal(1.0, BarAt(m, P(5, 10), P(5, 2)).ForceMagnitude, 9);
        Assert.Equal(2, m.Nodes.Count);
        // With zero indeterminacy the divergent bar carries nothing and is expected to be dropped,
        // leaving the counts unchanged.
        Clean(P(2, 2), EntropyRate.Divergent);
        Assert.Equal(1, m.NumberBars);
        Assert.Equal(2, m.Nodes.Count);
        // A replay of the histories cleans where the steps did.
        var r = new Model(m.DesignDomain, m.InitialForces);
        // History keys start at 1, so the loop runs from 1 to Count.
        for (int i = 1; i <= m.PoliciesHistory.Count; i++)
        {
            r.UpdatePoliciesHistory(m.PoliciesHistory[i]);
            r.UpdateModel(m.ForcesHistory[i], m.PoliciesHistory[i].Forceset, m.PoliciesHistory[i].Point);
        }
        Assert.Equal(m.Nodes.Select(n => n.Coord), r.Nodes.Select(n => n.Coord));
    }

    // ---- analysis ------------------------------------------------------------------------

    static Model Grown()
    {
        // The crossing pair of ConvergentStepsKeepEquilibrium plus a downward unit force at (5,
        // 10); three Steps with nonzero, including negative, magnitudes give a model with several
        // bars.
        var m = Build(0, 2, 1, 1, 10, 2, -1, 1, 5, 10, 0, -1);
        Step(m, Set(m, 2), P(5, 8), EntropyRate.Stationary);
        Step(m, Set(m, 0), P(3, 3), EntropyRate.Divergent, null, 0.7);
        Step(m, Set(m, 0, 1), P(6, 1), EntropyRate.Divergent, null, -0.4, 0.9);
        return m;
    }

    [Fact]
    public void StaticEquilibriumSolverGivesTheBarForcesOfAGrownModel()
    {
        var m = Grown();
        // One value is expected per bar, in m.Bars order, equal to the grammar's magnitudes to 6
        // places.
        var solved = new Graph(m).StaticEquilbriumSolver();
        Assert.Equal(m.NumberBars, solved.Count);
        for (int i = 0; i < m.NumberBars; i++) Assert.Equal(m.Bars[i].ForceMagnitude, solved[i], 6);
    }

    [Fact]
    public void MetricsCountCrossingBars()
    {
        // Force (2, 0) at (0, 5) and (0, 3) at (5, 0); stationary steps to (10, 5) and (5, 10)
        // give two bars of length 10 crossing at (5, 5).
        var m = Build(0, 5, 2, 0, 5, 0, 0, 3);
        Step(m, Set(m, 0), P(10, 5), EntropyRate.Stationary);
        Step(m, Set(m, 1), P(5, 10), EntropyRate.Stationary);
        // action is Σ magnitude × length = 2·10 + 3·10 = 50; total is the summed length, 20.
        var (bars, nodes, crossings, action, lengths, forces, total) = m.ModelMetrics;
        Assert.Equal(2, bars);
        Assert.Equal(4, nodes);
        Assert.Equal(1, crossings);
        Assert.Equal(2 * 10 + 3 * 10, action, 9);
        Assert.Equal(new[] { 10.0, 10.0 }, lengths);
        Assert.Equal(new[] { 2.0, 3.0 }, forces);
        Assert.Equal(20, total, 9);
        // Bars sharing a node do not cross.
        Step(m, Set(m, 0), P(10, 10), EntropyRate.Divergent, null, 1);
        Assert.Equal(1, m.ModelMetrics.Item3);
    }

    [Fact]
    public void ReplayingTheHistoriesRebuildsTheModel()
    {
        var m = Grown();
        // One entry per Step, keyed 1, 2, 3.
        Assert.Equal(new[] { 1, 2, 3 }, m.PoliciesHistory.Keys.ToArray());
        Assert.Equal(new[] { 1, 2, 3 }, m.ForcesHistory.Keys.ToArray());
        var r = new Model(m.DesignDomain, m.InitialForces);
        for (int i = 1; i <= m.PoliciesHistory.Count; i++)
        {
            r.UpdatePoliciesHistory(m.PoliciesHistory[i]);
            // Per step: policy history, then UpdateRebuildInfo, then UpdateModel.
            r.UpdateRebuildInfo(m.ForcesHistory[i]);
            r.UpdateModel(m.ForcesHistory[i], m.PoliciesHistory[i].Forceset, m.PoliciesHistory[i].Point);
        }
        Assert.Equal(m.Nodes.Select(n => n.Coord), r.Nodes.Select(n => n.Coord));
        // Rounding to 9 places keeps tiny floating-point differences from failing the comparison.
        Assert.Equal(m.Bars.Select(b => Math.Round(b.ForceMagnitude, 9)), r.Bars.Select(b => Math.Round(b.ForceMagnitude, 9)));
        Assert.Equal(m.Temp.Select(k => m.GetForce(k).Vector), r.Temp.Select(k => r.GetForce(k).Vector));
    }

    [Fact]
    public void ModelGooIsWrittenAndReadBack()
    {
        var m = Grown();
        // The model goes through bytes into a second chunk, so Read sees the binary format rather
        // than the chunk that was written.
        var chunk = new GH_LooseChunk("root");
        Assert.True(new ModelGoo(m).Write(chunk));
        var copy = new GH_LooseChunk("root");
        copy.Deserialize_Binary(chunk.Serialize_Binary());
        var goo = new ModelGoo();
        Assert.True(goo.Read(copy));
        var r = new Model(goo);
        Assert.Equal(m.Nodes.Select(n => n.Coord), r.Nodes.Select(n => n.Coord));
        Assert.Equal(m.Bars.Select(b => b.ForceMagnitude), r.Bars.Select(b => b.ForceMagnitude));
        Assert.Equal(m.Temp, r.Temp);
        Assert.Equal(3, r.PoliciesHistory.Count);
        // Assert.Same checks identity: the bar must share the node object held in Nodes, not hold
        // a separate copy.
        Assert.Same(r.Nodes.Single(n => n.Coord == r.Bars[0].StartNode.Coord), r.Bars[0].StartNode);
    }

    // ---- domains -------------------------------------------------------------------------

    [Fact]
    public void EntropyRateDomainsOfMonomialAndBinomial()
    {
        // Forces: (0, -1) at (3, 10), (1, 1) at (0, 2), (-1, 1) at (10, 2) and (1, 1) at (0, 9).
        var m = Build(3, 10, 0, -1, 0, 2, 1, 1, 10, 2, -1, 1, 0, 9, 1, 1);
        var mono = Set(m, 0);
        // For this monomial the test expects no points at index 0, the 10-long segment x = 3 at
        // index 1, and one region at index 2.
        DomainBuild.EntropyRateDomain(mono, EntropyRate.Stationary, m.DesignDomain);
        Assert.True(mono.EntropyRateDomain[0].IsEmpty);
        var seg = mono.EntropyRateDomain[1].SegmentsIn.Single();
        Assert.Equal(10, seg.GetLength(), 6);
        Assert.True(mono.EntropyRateDomain[1].IsPtInside(P(3, 5), false));
        Assert.False(mono.EntropyRateDomain[1].IsPtInside(P(4, 5), false));
        Assert.Single(mono.EntropyRateDomain[2].FlatRegionsIn);

        var bi = Set(m, 1, 2);
        DomainBuild.EntropyRateDomain(bi, EntropyRate.Convergent, m.DesignDomain);
        // Forces 1 and 2 cross at (5, 7), as in ConvergentStepsKeepEquilibrium.
        Near(P(5, 7), bi.EntropyRateDomain[0].PointsIn.Single());
        Assert.Equal(2, bi.EntropyRateDomain[1].SegmentsIn.Length);
        Assert.Single(bi.EntropyRateDomain[2].FlatRegionsIn);

        // Lines crossing outside the design domain: the crossing is an excluded point.
        var outside = Set(m, 2, 3);
        DomainBuild.EntropyRateDomain(outside, EntropyRate.Convergent, m.DesignDomain);
        Assert.True(outside.EntropyRateDomain[0].IsEmpty);
        Near(P(1.5, 10.5), outside.EntropyRateDomain[0].PointsOut.Single());

        // Collinear forces converge anywhere on their common line.
        var m2 = Build(5, 0, 0, 1, 5, 10, 0, -2);
        var col = Set(m2, 0, 1);
        DomainBuild.EntropyRateDomain(col, EntropyRate.Convergent, m2.DesignDomain);
        Assert.Equal(10, col.EntropyRateDomain[0].SegmentsIn.Sum(x => x.GetLength()), 6);
        Assert.True(col.EntropyRateDomain[1].IsEmpty);
    }

    [Fact]
    public void ConstructabilityInAnLShapedDomain()
    {
        // A 10 × 4 lower arm plus a 4 × 6 arm on its left end; (2, 9) lies in the upper arm.
        var l = Poly(0, 0, 10, 0, 10, 4, 4, 4, 4, 10, 0, 10);
        // One upward unit force at (8, 0).
        var m = Build(l, 8, 0, 0, 1);
        var set = Set(m, 0);
        DomainBuild.ConstructDomain(set, EntropyRate.Divergent, l);
        var c = set.ConstructabilityDomain[2];
        // (2, 2) and (2, 5) are reachable, while (2, 9), though inside the L, is expected outside
        // the constructability region.
        Assert.True(c.IsPtInside(P(2, 2), false));
        Assert.True(c.IsPtInside(P(2, 5), false));
        Assert.True(l.IsPtInside(P(2, 9), false));
        Assert.False(c.IsPtInside(P(2, 9), false));
        // The stationary segment x = 8 stops at the top of the lower arm.
        Assert.Equal(4, set.ConstructabilityDomain[1].SegmentsIn.Sum(s => s.GetLength()), 6);
    }

    [Fact]
    public void ConstraintsCutTheDomain()
    {
        var m = Build(5, 10, 0, -1);
        // In NodePlacementRules, t = 0 and t = 1 give the two ends of the stationary segment.
        var np = new NodePlacement(NodePlacementRule.NormalParameter, 0.001, 1.0);
        // Bar lengths 2 to 3 below (5, 10) mean y from 8 down to 7: a segment of length 1.
        var bounded = new TransformationConstraint(ConstraintType.BoundedBarLengths, 2, 3);
        var set = Set(m, 0);
        var d = DomainBuild.ConstrainedDomain(set, EntropyRate.Stationary, m.DesignDomain, bounded);
        Assert.Equal(1, d.SegmentsIn.Sum(s => s.GetLength()), 2);
        double len = np.GetFinalPoint(m, set, EntropyRate.Stationary, bounded).DistanceTo(P(5, 10));
        Assert.InRange(len, 2 - 1e-6, 3 + 1e-6);
        set = Set(m, 0);
        DomainBuild.ConstrainedDomain(set, EntropyRate.Divergent, m.DesignDomain, bounded);
        // At each listed t the divergent node must stay 2 to 3 from the anchor, with 2e-3 slack.
        Assert.All(new[] { 0.0, 0.3, 0.7, 1.0 }, t => Assert.InRange(new NodePlacement(NodePlacementRule.NormalParameter, 0.001, t).GetFinalPoint(m, set, EntropyRate.Divergent, bounded).DistanceTo(P(5, 10)), 2 - 2e-3, 3 + 2e-3));

        // On the stationary line, lengths 2.5 and 4 give exactly two points, (5, 7.5) and (5, 6).
        var predefined = new TransformationConstraint(new List<double> { 2.5, 4 });
        set = Set(m, 0);
        d = DomainBuild.ConstrainedDomain(set, EntropyRate.Stationary, m.DesignDomain, predefined);
        Assert.Equal(2, d.PointsIn.Length);
        Assert.All(d.PointsIn, p => Assert.Contains(Math.Round(p.DistanceTo(P(5, 10)), 6), new[] { 2.5, 4.0 }));
        set = Set(m, 0);
        d = DomainBuild.ConstrainedDomain(set, EntropyRate.Divergent, m.DesignDomain, predefined);
        Assert.NotEmpty(d.SegmentsIn);
        Point3d q = np.GetFinalPoint(m, set, EntropyRate.Divergent, predefined);
        Assert.Contains(Math.Round(q.DistanceTo(P(5, 10)), 2), new[] { 2.5, 4.0 });
        // Binomial in a region: crossings of the circles.
        var m2 = Build(2, 10, 0, -1, 8, 10, 0, -1);
        var bi = Set(m2, 0, 1);
        d = DomainBuild.ConstrainedDomain(bi, EntropyRate.Divergent, m2.DesignDomain, new TransformationConstraint(new List<double> { 5 }));
        Near(P(5, 6), d.PointsIn.Single());
        // The crossing of a binomial stays only when both bars have a listed length.
        var m3 = Build(0, 2, 1, 1, 10, 2, -1, 1);
        Assert.Empty(DomainBuild.ConstrainedDomain(Set(m3, 0, 1), EntropyRate.Convergent, m3.DesignDomain, new TransformationConstraint(new List<double> { 5 })).PointsIn);
        Assert.Single(DomainBuild.ConstrainedDomain(Set(m3, 0, 1), EntropyRate.Convergent, m3.DesignDomain, new TransformationConstraint(new List<double> { Math.Sqrt(50) })).PointsIn);
        // For er_domain the design domain itself comes back, with no constraint applied.
        Assert.Same(m.DesignDomain, DomainBuild.ConstrainedDomain(set, EntropyRate.er_domain, m.DesignDomain, predefined));
    }

    // ---- rules ---------------------------------------------------------------------------

    [Fact]
    public void DowngradeOrder()
    {
        // The chain: Convergent and both condition rates go to Stationary, then Divergent, then
        // er_domain, which maps to itself.
        EntropyRate Down(EntropyRate r) => TransformationHelper.DowngradeEntropyRate(r);
        Assert.Equal(EntropyRate.Stationary, Down(EntropyRate.Convergent));
        Assert.Equal(EntropyRate.Stationary, Down(EntropyRate.er_finite_conditions));
        Assert.Equal(EntropyRate.Stationary, Down(EntropyRate.er_infinite_conditions));
        Assert.Equal(EntropyRate.Divergent, Down(EntropyRate.Stationary));
        Assert.Equal(EntropyRate.er_domain, Down(EntropyRate.Divergent));
        Assert.Equal(EntropyRate.er_domain, Down(EntropyRate.er_domain));
        // Integer remaps: −1 gives Convergent and 2 gives Unset; rule 7 gives end_node and 8 gives
        // Undefined.
        Assert.Equal(EntropyRate.Convergent, TransformationHelper.RemapEntropyRate(-1));
        Assert.Equal(EntropyRate.Unset, TransformationHelper.RemapEntropyRate(2));
        Assert.Equal(NodePlacementRule.end_node, TransformationHelper.RemapNodePlacementRule(7));
        Assert.Equal(NodePlacementRule.Undefined, TransformationHelper.RemapNodePlacementRule(8));
        Assert.Equal(ForceSelectionRule.Random, TransformationHelper.RemapForceSelectionRule(0));
    }

    [Fact]
    public void CandidateOrderPerRuleConfigurationAndFlip()
    {
        // Anchors (1, 0), (9, 0), (9, 9), (1, 9) go round the square, so Inbetween pairs are
        // neighbours and Peripheral pairs are diagonals.
        var m = Build(1, 0, 0, 1, 9, 0, 0, 1, 9, 9, 0, -1, 1, 9, 0, -1);
        // Each candidate becomes its Temp positions, found by anchor and joined without spaces;
        // candidates are separated by spaces.
        string Order(ForceSelection s) => string.Join(" ", s.Candidates(m).Select(c => string.Join("", c.Forces.Select(f => m.Temp.FindIndex(k => m.GetForce(k).AnchorPoint == f.Anchor)))));
        Assert.Equal("0 1 2 3", Order(new ForceSelection(ForceSelectionRule.force_set, ForceSetType.Monomial, TopologicalConfiguration.Inbetween, false)));
        Assert.Equal("01 12 23 30", Order(new ForceSelection(ForceSelectionRule.force_set, ForceSetType.Binomial, TopologicalConfiguration.Inbetween, false)));
        Assert.Equal("10 21 32 03", Order(new ForceSelection(ForceSelectionRule.force_set, ForceSetType.Binomial, TopologicalConfiguration.Inbetween, true)));
        // Peripheral gives the diagonals, Random all six pairs in index order, and Stochastic the
        // monomials followed by the Inbetween pairs.
        Assert.Equal("02 13", Order(new ForceSelection(ForceSelectionRule.force_set, ForceSetType.Binomial, TopologicalConfiguration.Peripheral, false)));
        Assert.Equal("01 02 03 12 13 23", Order(new ForceSelection(ForceSelectionRule.force_set, ForceSetType.Binomial, TopologicalConfiguration.Random, false)));
        Assert.Equal("0 1 2 3 01 12 23 30", Order(new ForceSelection(ForceSelectionRule.force_set, ForceSetType.Stochastic, TopologicalConfiguration.Inbetween, false)));
        // From (9, 6) the distances are 3 to (9, 9), 6 to (9, 0), √73 ≈ 8.5 to (1, 9) and 10 to
        // (1, 0), hence "2 1 3 0".
        Assert.Equal("2 1 3 0", Order(new ForceSelection(ForceSetType.Monomial, TopologicalConfiguration.Inbetween, P(9, 6), false)));
        // Seed 7 gives the same order twice; it differs from the sorted order, but sorting it
        // restores all ten candidates.
        var random = Order(new ForceSelection(ForceSelectionRule.Random, ForceSetType.Stochastic, TopologicalConfiguration.Random, 7, false));
        Assert.Equal(random, Order(new ForceSelection(ForceSelectionRule.Random, ForceSetType.Stochastic, TopologicalConfiguration.Random, 7, false)));
        Assert.NotEqual("0 1 2 3 01 02 03 12 13 23", random);
        Assert.Equal("0 1 2 3 01 02 03 12 13 23", string.Join(" ", random.Split(' ').OrderBy(x => x.Length).ThenBy(x => x)));
    }

    [Fact]
    public void PrioritiesChooseTheSetOrTheRate()
    {
        // The first force only touches the domain at a corner: no stationary node for it.
        var m = Build(0, 0, 1, -1, 5, 10, 0, -1);
        var sel = new ForceSelection(ForceSelectionRule.force_set, ForceSetType.Monomial, TopologicalConfiguration.Inbetween, false);
        var np = new NodePlacement(NodePlacementRule.NormalParameter, 0.001, 0.5);
        // force_set priority keeps the first force and downgrades the rate to Divergent;
        // entropy_rate priority keeps Stationary and takes the force at (5, 10).
        var byForceSet = sel.GetFinalForceSets(m, np, new TransformationConstraint(), TransformationPriority.force_set, EntropyRate.Stationary);
        Near(P(0, 0), byForceSet.Item1.Point1.Coord);
        Assert.Equal(EntropyRate.Divergent, byForceSet.Item2);
        var byRate = sel.GetFinalForceSets(m, np, new TransformationConstraint(), TransformationPriority.entropy_rate, EntropyRate.Stationary);
        Near(P(5, 10), byRate.Item1.Point1.Coord);
        Assert.Equal(EntropyRate.Stationary, byRate.Item2);
        // Nothing feasible at all: null.
        Assert.Null(sel.GetFinalForceSets(m, new NodePlacement(NodePlacementRule.NormalParameter, 100, 0.5), new TransformationConstraint(), TransformationPriority.entropy_rate, EntropyRate.Stationary));
    }

    [Fact]
    public void NodePlacementRules()
    {
        // Downward forces at (5, 10) and (2, 10); set holds only the first.
        var m = Build(5, 10, 0, -1, 2, 10, 0, -1);
        var set = Set(m, 0);
        Point3d At(NodePlacement np, EntropyRate r = EntropyRate.Stationary) => np.GetFinalPoint(m, set, r, new TransformationConstraint());
        var np0 = new NodePlacement(NodePlacementRule.NormalParameter, 0.001, 0);
        var np1 = new NodePlacement(NodePlacementRule.NormalParameter, 0.001, 1);
        // t = 0 gives (5, 9.8), 0.2 below the anchor; t = 1 gives the bottom edge.
        Near(P(5, 9.8), At(np0));
        Near(P(5, 0), At(np1));
        // Equal arguments give equal points, so this placement is reproducible.
        Assert.Equal(At(new NodePlacement(0.001, 3)), At(new NodePlacement(0.001, 3)));
        Assert.Equal(5, At(new NodePlacement(NodePlacementRule.Random, 0.001)).X, 9);
        Near(P(5, 3), At(new NodePlacement(P(5, 3))));
        // (6, 3) is off the line x = 5, so no stationary node exists there.
        Assert.Equal(Point3d.Unset, At(new NodePlacement(P(6, 3))));
        // EntasisRemove: the candidate nearest the first anchor; clearance keeps others away.
        Point3d e = At(new NodePlacement(NodePlacementRule.EntasisRemove, 0.001), EntropyRate.Divergent);
        Point3d far = At(new NodePlacement(NodePlacementRule.EntasisRemove, 3), EntropyRate.Divergent);
        Assert.True(e.DistanceTo(P(5, 10)) < 0.5);
        Assert.True(far.DistanceTo(P(5, 10)) >= 3 && far.DistanceTo(P(2, 10)) >= 3 && far.DistanceTo(P(5, 10)) < 3.5);
        // A divergent node is never on the line of action (here a column of the grid).
        double x0 = 17 * Math.Sqrt(200) / 50;
        var column = Build(x0, 10, 0, -1);
        var cs = Set(column, 0);
        Assert.All(Enumerable.Range(0, 201), i => Assert.True(Math.Abs(new NodePlacement(NodePlacementRule.NormalParameter, 0.001, i / 200.0).GetFinalPoint(column, cs, EntropyRate.Divergent, null).X - x0) > 1e-3));
        // P_Q_BoundaryConnection on the boundary nearest the first anchor.
        Point3d b = At(new NodePlacement(NodePlacementRule.P_Q_BoundaryConnection, 1), EntropyRate.Divergent);
        Assert.True(m.DesignDomain.IsPtInside(b, false) && !m.DesignDomain.IsPtInside(b, true));
        Assert.InRange(b.DistanceTo(P(5, 10)), 1, 1.5);
        // end_node needs two forces: with the pair it gives the first anchor, with the monomial
        // set Unset.
        Assert.Equal(P(5, 10), new NodePlacement(NodePlacementRule.end_node, 0.001).GetFinalPoint(m, Set(m, 0, 1), EntropyRate.Divergent, null));
        Assert.Equal(Point3d.Unset, At(new NodePlacement(NodePlacementRule.end_node, 0.001)));
        // An empty ForceSet gives Unset as well.
        Assert.Equal(Point3d.Unset, new NodePlacement(NodePlacementRule.Random).GetFinalPoint(m, new ForceSet(), EntropyRate.Divergent, null));
        // Clearance from bars: after a step along x = 5, no node lands near that bar.
        Step(m, Set(m, 0), P(5, 4), EntropyRate.Stationary);
        // The step changed Temp, so the set is taken again.
        set = Set(m, 0);
        Point3d c = At(new NodePlacement(NodePlacementRule.EntasisRemove, 1.5), EntropyRate.Divergent);
        Assert.True(m.Bars.All(x => new Line(x.StartNode.Coord, x.EndNode.Coord).DistanceTo(c, true) >= 1.5));
        // Clearance 20 leaves no room in the square.
        Assert.Equal(Point3d.Unset, At(new NodePlacement(NodePlacementRule.Random, 20), EntropyRate.Divergent));
    }

    [Fact]
    public void GeometryHelpers()
    {
        Assert.True(Geometry.IsConvex(new PolylineCurve(new[] { P(0, 0), P(4, 0), P(4, 4), P(0, 4), P(0, 0) })));
        // The dent at (2, 1) makes the second outline non-convex.
        Assert.False(Geometry.IsConvex(new PolylineCurve(new[] { P(0, 0), P(4, 0), P(2, 1), P(4, 4), P(0, 4), P(0, 0) })));
        Assert.Equal(0, Geometry.noCurvedSegs(new PolylineCurve(new[] { P(0, 0), P(4, 0), P(4, 4) })));
        // Plane through (0, 2) with normal (0, 3, 0): the equation is normalized to 0x + 1y + 0z −
        // 2 = 0.
        var eq = Geometry.PlaneAsEquation(new Plane(P(0, 2), new Vector3d(0, 3, 0)));
        Assert.Equal(new[] { 0.0, 1, 0, -2 }, eq);
        // Mirroring (1, 1) in y = 2 gives (1, 3).
        Near(P(1, 3), Geometry.MirrorPt(P(1, 1), eq));
        // A quarter turn of the X axis about Z gives the Y axis.
        Assert.True((Geometry.RotateVec(new Vector3d(1, 0, 0), Vector3d.ZAxis, Math.PI / 2) - new Vector3d(0, 1, 0)).Length < 1e-12);
    }
}
