using System;
using System.Collections.Generic;
using System.Linq;
using LibraLib;
using Rhino.Geometry;
using Xunit;
using Xunit.Abstractions;
namespace LibraGH.Tests;
public class ZzScratch
{
    readonly Log o = new Log();
    public class Log { public void WriteLine(string s) => System.IO.File.AppendAllText("/tmp/scratch/log.txt", s + "\n"); }
    
    static Point3d P(double x, double y) => new Point3d(x, y, 0);
    static double Imb(Model m)
    {
        double worst = 0;
        foreach (var n in m.Nodes)
        {
            Vector3d sum = Vector3d.Zero;
            for (int k = 0; k < m.Forces.Count; k++)
                if (m.Forces[k].Node == n) sum += (m.Temp.Contains(k) ? -1 : 1) * m.Forces[k].Vector;
            foreach (var b in m.Bars.Where(b => b.StartNode == n || b.EndNode == n)) sum += b.ActionOn(n);
            worst = Math.Max(worst, sum.Length);
        }
        return worst;
    }
    void Run(Domain d, List<Vector> init, Policy policy, int iters, TransformationPriority tp)
    {
        var sw = System.Diagnostics.Stopwatch.StartNew();
        var model = new Model(d, init);
        for (int it = 0; it < iters && model.NumberInterimForces > 0; it++)
        {
            var forceS = new ForceSelection(policy.forceS);
            var nodeP = new NodePlacement(policy.nodeP);
            var forceI = new ForceIndeterminacies(policy.forceI);
            var res = forceS.forceSelectionRule == ForceSelectionRule.force_set ? forceS.GetFinalForceSet_Explicit(model, nodeP, policy.constraint, policy.entR) : forceS.GetFinalForceSets(model, nodeP, policy.constraint, tp, policy.entR);
            if (res == null) { o.WriteLine("no set"); break; }
            var rate = res.Item2; var pt = Point3d.Unset;
            if (rate == EntropyRate.er_finite_conditions || rate == EntropyRate.er_infinite_conditions) { }
            else if (nodeP.nodePlacementRule == NodePlacementRule.end_node) pt = res.Item1.Point1.Coord;
            else
            {
                pt = nodeP.GetFinalPoint(model, res.Item1, rate, policy.constraint);
                while (pt == Point3d.Unset && rate != EntropyRate.er_domain) { rate = TransformationHelper.DowngradeEntropyRate(rate); DomainBuild.ConstrainedDomain(res.Item1, rate, model.DesignDomain, policy.constraint); pt = nodeP.GetFinalPoint(model, res.Item1, rate, policy.constraint); }
                if (pt == Point3d.Unset) { o.WriteLine("no point"); break; }
            }
            model.UpdatePoliciesHistory(new PolicyHistory(policy, res.Item1, pt, rate));
            TransformationHelper.ApplyTransformation(model, res.Item1, pt, rate, forceI.force_magnitudes, nodeP, false);
            o.WriteLine($"it {it}: {res.Item1} rate {rate} pt {pt} -> {model} imb {Imb(model):E2}");
            Assert.True(Imb(model) < 1e-6);
        }
        o.WriteLine($"time {sw.ElapsedMilliseconds} ms; metrics {model.ModelMetrics}");
        var copy = new Model(model); 
    }
    [Fact]
    public void Explore()
    {
        var sq = new Domain(new Point3d[0], new Point3d[0], new LineCurve[0], new LineCurve[0], new Curve[] { new PolylineCurve(new[] { P(0,0), P(10,0), P(10,10), P(0,10), P(0,0) }) }, new Curve[] { new ArcCurve(new Circle(P(5,5), 1.5)) }, true);
        var init = new List<Vector> { new Vector(P(2,10), new Vector3d(0,-1,0)), new Vector(P(8,10), new Vector3d(0,-1,0)), new Vector(P(0,3), new Vector3d(1,0.2,0)), new Vector(P(10,3), new Vector3d(-1,0.2,0)) };
        foreach (var er in new[] { EntropyRate.Convergent, EntropyRate.Stationary, EntropyRate.Divergent })
        foreach (var np in new[] { new NodePlacement(NodePlacementRule.Random, 0.025), new NodePlacement(NodePlacementRule.P_Q_BoundaryConnection, 0.025), new NodePlacement(NodePlacementRule.P_Q_Connect, 0.025, 0.4), new NodePlacement(NodePlacementRule.end_node, 0.025), new NodePlacement(NodePlacementRule.EntasisRemove, 0.5) })
        {
            o.WriteLine($"=== {er} {np}");
            var pol = new Policy(new ForceSelection(ForceSelectionRule.Random, ForceSetType.Stochastic, TopologicalConfiguration.Random, 3, false), np, new ForceIndeterminacies(5, 1.0), er, new TransformationConstraint(ConstraintType.BoundedBarLengths, 1, 6));
            Run(sq, init, pol, 8, TransformationPriority.entropy_rate);
        }
    }
}
public class ZzProfile
{
    static Point3d P(double x, double y) => new Point3d(x, y, 0);
    [Fact]
    public void Profile()
    {
        void W(string s) => System.IO.File.AppendAllText("/tmp/scratch/prof.txt", s + "\n");
        var sq = new Domain(new Point3d[0], new Point3d[0], new LineCurve[0], new LineCurve[0], new Curve[] { new PolylineCurve(new[] { P(0,0), P(10,0), P(10,10), P(0,10), P(0,0) }) }, new Curve[] { new ArcCurve(new Circle(P(5,5), 1.5)) }, true);
        var init = new List<Vector> { new Vector(P(2,10), new Vector3d(0,-1,0)), new Vector(P(8,10), new Vector3d(0,-1,0)), new Vector(P(0,3), new Vector3d(1,0.2,0)), new Vector(P(10,3), new Vector3d(-1,0.2,0)) };
        var m = new Model(sq, init);
        var c = new TransformationConstraint(ConstraintType.BoundedBarLengths, 1, 6);
        var sw = System.Diagnostics.Stopwatch.StartNew();
        var a = sq.Area; W($"area {sw.ElapsedMilliseconds}"); sw.Restart();
        var v = GeometryLib.Region.Visibility(sq.Area, P(2,10)); W($"vis {sw.ElapsedMilliseconds} {v.NumPoints}"); sw.Restart();
        v = GeometryLib.Region.Visibility(sq.Area, P(8,10)); W($"vis2 {sw.ElapsedMilliseconds} {v.NumPoints}"); sw.Restart();
        var set = new ForceSet(m, new[] { m.Temp[0], m.Temp[1] });
        DomainBuild.EntropyRateDomain(set, EntropyRate.Stationary, sq); W($"erd {sw.ElapsedMilliseconds}"); sw.Restart();
        DomainBuild.ConstructDomain(set, EntropyRate.Stationary, sq); W($"cd {sw.ElapsedMilliseconds}"); sw.Restart();
        DomainBuild.ConstrainedDomain(set, EntropyRate.Stationary, sq, c); W($"cons st {sw.ElapsedMilliseconds}"); sw.Restart();
        DomainBuild.ConstrainedDomain(set, EntropyRate.Divergent, sq, c); W($"cons div {sw.ElapsedMilliseconds}"); sw.Restart();
        var np = new NodePlacement(NodePlacementRule.EntasisRemove, 0.5);
        np.GetFinalPoint(m, set, EntropyRate.Divergent, c); W($"gfp div {sw.ElapsedMilliseconds}"); sw.Restart();
        np.GetFinalPoint(m, set, EntropyRate.Divergent, c); W($"gfp div again {sw.ElapsedMilliseconds}"); sw.Restart();
        np.GetFinalPoint(m, set, EntropyRate.Stationary, c); W($"gfp st {sw.ElapsedMilliseconds}"); sw.Restart();
        var copy = new Model(m); W($"copy {sw.ElapsedMilliseconds}"); sw.Restart();
    }
}
