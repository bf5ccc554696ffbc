using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using GeometryLib;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace LibraLib;

/// <summary>
/// A structural model: a design domain, nodes, bars and forces. Temp lists the indices in Forces
/// of the interim forces (loads the structure has not carried yet); the other forces are
/// external. At every node: Σ external + Σ bar actions − Σ interim = 0.
/// </summary>
[Serializable]
public class Model
{
    public Domain DesignDomain { get; private set; }
    public List<Vector> InitialForces { get; private set; }
    public List<Node> Nodes { get; private set; } = new List<Node>();
    public List<Bar> Bars { get; private set; } = new List<Bar>();
    public List<Force> Forces { get; private set; } = new List<Force>();
    public List<int> Temp { get; private set; } = new List<int>();

    /// <summary>The policies of the steps, keyed 1, 2, 3… in step order.</summary>
    public Dictionary<int, PolicyHistory> PoliciesHistory { get; private set; } = new Dictionary<int, PolicyHistory>();

    /// <summary>The new interim forces of each step, under the same keys.</summary>
    public Dictionary<int, Vector[]> ForcesHistory { get; private set; } = new Dictionary<int, Vector[]>();

    /// <summary>A node per distinct anchor, an external force and an equal interim force per vector.</summary>
    public Model(Domain domain, IEnumerable<Vector> initialForces)
    {
        DesignDomain = domain;
        InitialForces = initialForces.ToList();
        var interim = new List<Force>();
        foreach (var v in InitialForces)
        {
            Node n = AddNode(v.Anchor);
            Forces.Add(new Force("E" + n.Name, n, v.Value, false));
            interim.Add(new Force("I" + n.Name, n, v.Value, false));
        }
        foreach (var f in interim)
        {
            Temp.Add(Forces.Count);
            Forces.Add(f);
        }
    }

    /// <summary>A deep copy.</summary>
    public Model(Model other)
    {
        Model m = Clone(other);
        DesignDomain = m.DesignDomain;
        InitialForces = m.InitialForces;
        Nodes = m.Nodes;
        Bars = m.Bars;
        Forces = m.Forces;
        Temp = m.Temp;
        PoliciesHistory = m.PoliciesHistory;
        ForcesHistory = m.ForcesHistory;
    }

    public Model(ModelGoo goo) : this(goo.Value) { }

    /// <summary>A copy with a node at the point carrying the vectors as interim forces.</summary>
    public Model(Model other, Point3d point, List<Vector3d> vectors) : this(other)
    {
        Node n = AddNode(point);
        foreach (var v in vectors)
        {
            Temp.Add(Forces.Count);
            Forces.Add(new Force("I" + n.Name, n, v, false));
        }
    }

    /// <summary>A copy without the bar, its two actions added as interim forces at its ends.</summary>
    public Model(Model other, Bar bar) : this(other)
    {
        int i = other.Bars.IndexOf(bar);
        if (i < 0) i = Bars.FindIndex(b => b.StartNode.Coord.DistanceTo(bar.StartNode.Coord) < Geometry.Tolerance && b.EndNode.Coord.DistanceTo(bar.EndNode.Coord) < Geometry.Tolerance);
        if (i < 0) return;
        Bar removed = Bars[i];
        Bars.RemoveAt(i);
        foreach (Node n in new[] { removed.StartNode, removed.EndNode })
        {
            Vector3d v = -removed.ActionOn(n);
            if (v.Length < Geometry.Tolerance) continue;
            Temp.Add(Forces.Count);
            Forces.Add(new Force("I" + n.Name, n, v, false));
        }
    }

    public int NumberBars => Bars.Count;
    public int NumberInterimForces => Temp.Count;

    public Force GetForce(int index) => Forces[index];

    /// <summary>
    /// (bars, nodes, crossing bar pairs, static action Σ|C|·L, [min, max] bar length, [min, max]
    /// |C|, total bar length).
    /// </summary>
    public Tuple<int, int, int, double, double[], double[], double> ModelMetrics
    {
        get
        {
            int crossings = 0;
            for (int i = 0; i < Bars.Count; i++)
                for (int j = i + 1; j < Bars.Count; j++)
                    if (Crosses(Bars[i], Bars[j])) crossings++;
            var lengths = Bars.Select(b => b.Length).DefaultIfEmpty(0).ToList();
            var forces = Bars.Select(b => Math.Abs(b.ForceMagnitude)).DefaultIfEmpty(0).ToList();
            double action = Bars.Sum(b => Math.Abs(b.ForceMagnitude) * b.Length);
            return Tuple.Create(Bars.Count, Nodes.Count, crossings, action, new[] { lengths.Min(), lengths.Max() }, new[] { forces.Min(), forces.Max() }, Bars.Sum(b => b.Length));
        }
    }

    /// <summary>True when two bars meet anywhere but at a shared end.</summary>
    private static bool Crosses(Bar a, Bar b)
    {
        Point3d p = a.StartNode.Coord, q = b.StartNode.Coord;
        Vector3d r = a.EndNode.Coord - p, s = b.EndNode.Coord - q, w = q - p;
        double den = Geometry.Cross(r, s), ea = Geometry.Tolerance / r.Length, eb = Geometry.Tolerance / s.Length;
        if (Math.Abs(den) < 1e-12 * r.Length * s.Length)
        {
            // Parallel: they cross when collinear and overlapping beyond a shared end.
            if (Math.Abs(Geometry.Cross(w, r)) / r.Length > Geometry.Tolerance) return false;
            double t0 = (w * r) / (r * r), t1 = ((q + s - p) * r) / (r * r);
            return Math.Min(1, Math.Max(t0, t1)) - Math.Max(0, Math.Min(t0, t1)) > ea;
        }
        double t = Geometry.Cross(w, s) / den, u = Geometry.Cross(w, r) / den;
        if (t < -ea || t > 1 + ea || u < -eb || u > 1 + eb) return false;
        bool endA = t < ea || t > 1 - ea, endB = u < eb || u > 1 - eb;
        return !(endA && endB);
    }

    /// <summary>
    /// Lines of the external and of the interim forces, scale·Magnitude long, starting radius away
    /// from the node.
    /// </summary>
    public (List<Curve>, List<Curve>) GetExteriorInteriorForces(double scale, double radius)
    {
        Curve Draw(Force f)
        {
            Point3d a = f.AnchorPoint;
            Vector3d d = f.Direction;
            double len = scale * f.Magnitude;
            return f.IsPushing ? new LineCurve(a - (radius + len) * d, a - radius * d) : new LineCurve(a + radius * d, a + (radius + len) * d);
        }
        var ext = Enumerable.Range(0, Forces.Count).Where(k => !Temp.Contains(k)).Select(k => Draw(Forces[k])).ToList();
        var interim = Temp.Select(k => Draw(Forces[k])).ToList();
        return (ext, interim);
    }

    /// <summary>(bars in compression, bars in tension, axial forces, node points).</summary>
    public Tuple<List<Curve>, List<Curve>, List<double>, List<Point3d>> GetNodesBars()
    {
        var comp = Bars.Where(b => b.IsInCompression).Select(b => (Curve)new LineCurve(b.StartNode.Coord, b.EndNode.Coord)).ToList();
        var tens = Bars.Where(b => !b.IsInCompression).Select(b => (Curve)new LineCurve(b.StartNode.Coord, b.EndNode.Coord)).ToList();
        return Tuple.Create(comp, tens, Bars.Select(b => b.ForceMagnitude).ToList(), Nodes.Select(n => n.Coord).ToList());
    }

    public void UpdatePoliciesHistory(PolicyHistory history) => PoliciesHistory[PoliciesHistory.Count + 1] = history;

    public void UpdateRebuildInfo(Vector[] forces) => ForcesHistory[ForcesHistory.Count + 1] = forces;

    /// <summary>
    /// The structural step: places N (the crossing, or no node and a direct bar A1–A2, when point
    /// is Unset), adds the bars with forces from equilibrium at the anchors, and replaces the
    /// set's interim forces by the new ones. With P_Q_BoundaryConnection (the latest policy) the
    /// force at N on the design boundary becomes an external reaction; with P_Q_Connect a third
    /// bar A1–A2 is added; a step that cleaned the model cleans it again.
    /// </summary>
    public void UpdateModel(Vector[] forces, ForceSet set, Point3d point)
    {
        var idx = Match(set);
        if (idx == null) return;
        var latest = PoliciesHistory.Count > 0 ? PoliciesHistory[PoliciesHistory.Count] : null;
        var rule = latest?.nodeP?.nodePlacementRule ?? NodePlacementRule.Undefined;
        double tol = Geometry.Tolerance;

        Node n = null;
        if (point.IsValid) n = AddNode(point);
        else if (set.Crossing().IsValid) n = AddNode(set.Crossing());

        // The set's forces, summed per anchor node; need = what the new bars take at the anchor.
        var groups = idx.Select(k => Forces[k]).GroupBy(f => f.Node).Where(g => g.Key != n).Select(g =>
        {
            Vector3d sum = Vector3d.Zero, residual = Vector3d.Zero;
            foreach (var f in g) sum += f.Vector;
            foreach (var v in forces) if (v.Anchor.DistanceTo(g.Key.Coord) < tol) residual += v.Value;
            return (node: g.Key, need: sum - residual);
        }).ToList();

        if (n == null)
        {
            if (groups.Count != 2) return;
            Vector3d w = Geometry.Unit(groups[1].node.Coord - groups[0].node.Coord);
            AddBar(groups[0].node, groups[1].node, 0.5 * (groups[0].need * w - groups[1].need * w));
        }
        else
        {
            var us = groups.Select(g => Geometry.Unit(n.Coord - g.node.Coord)).ToList();
            bool off = Enumerable.Range(0, groups.Count).Any(i => (groups[i].need - (groups[i].need * us[i]) * us[i]).Length > tol * Math.Max(1, groups[i].need.Length));
            if (groups.Count == 2 && (rule == NodePlacementRule.P_Q_Connect || off))
            {
                // Bars A1–N, A2–N and A1–A2 from equilibrium at A1 and A2 (least squares).
                Vector3d w = Geometry.Unit(groups[1].node.Coord - groups[0].node.Coord);
                Vector3d u1 = us[0], u2 = us[1], b1 = groups[0].need, b2 = groups[1].need;
                var c = AlgebraRoutines.LeastSquares(new[]
                {
                    new[] { u1.X, 0, w.X }, new[] { u1.Y, 0, w.Y }, new[] { 0, u2.X, -w.X }, new[] { 0, u2.Y, -w.Y },
                }, new[] { b1.X, b1.Y, b2.X, b2.Y });
                AddBar(groups[0].node, n, c[0]);
                AddBar(groups[1].node, n, c[1]);
                AddBar(groups[0].node, groups[1].node, c[2]);
            }
            else
            {
                for (int i = 0; i < groups.Count; i++) AddBar(groups[i].node, n, groups[i].need * us[i]);
            }
        }

        var interim = new List<Force>();
        foreach (var v in forces)
        {
            Node at = AddNode(v.Anchor);
            if (at == n && rule == NodePlacementRule.P_Q_BoundaryConnection && DesignDomain.IsOnBoundary(n.Coord))
                Forces.Add(new Force("R" + at.Name, at, -v.Value, true));
            else
                interim.Add(new Force("I" + at.Name, at, v.Value, false));
        }
        ReplaceInterim(idx, interim);
        if (latest != null && latest.clean) Clean();
    }

    /// <summary>The indices in Forces of the interim forces that match the set, or null.</summary>
    internal List<int> Match(ForceSet set)
    {
        if (set == null || set.IsNull()) return null;
        var result = new List<int>();
        foreach (var v in set.Forces)
        {
            int k = Temp.FindIndex(t => !result.Contains(t) && Forces[t].AnchorPoint.DistanceTo(v.Anchor) < Geometry.Tolerance
                && (Forces[t].Vector - v.Value).Length < Geometry.Tolerance * Math.Max(1, v.Value.Length));
            if (k < 0) return null;
            result.Add(Temp[k]);
        }
        return result;
    }

    /// <summary>The node at the point (within tolerance), added when there is none.</summary>
    internal Node AddNode(Point3d p)
    {
        Node n = Nodes.FirstOrDefault(x => x.Coord.DistanceTo(p) < Geometry.Tolerance);
        if (n != null) return n;
        n = new Node(Nodes.Count.ToString(), new Point3d(p.X, p.Y, p.Z));
        Nodes.Add(n);
        return n;
    }

    private void AddBar(Node a, Node b, double force)
    {
        if (a == b) return;
        Bar bar = Bars.FirstOrDefault(x => x.Joins(a, b));
        if (bar != null) bar.ForceMagnitude += force;
        else Bars.Add(new Bar(a, b, force));
    }

    /// <summary>Removes the interim forces at the indices and puts the new ones in their place in Temp.</summary>
    private void ReplaceInterim(List<int> removed, List<Force> added)
    {
        var gone = removed.Select(k => Forces[k]).ToList();
        int pos = removed.Select(k => Temp.IndexOf(k)).Min();
        var order = Temp.Take(pos).Select(k => Forces[k]).Concat(added).Concat(Temp.Skip(pos).Select(k => Forces[k])).Where(f => !gone.Contains(f)).ToList();
        Forces.RemoveAll(gone.Contains);
        Forces.AddRange(added);
        Temp = order.Select(f => Forces.IndexOf(f)).ToList();
    }

    /// <summary>
    /// Merges two collinear bars that meet at a node with no other bar or force, drops bars with
    /// zero force and nodes left bare, and renumbers the nodes.
    /// </summary>
    internal void Clean()
    {
        double tol = Geometry.Tolerance;
        Bars.RemoveAll(b => Math.Abs(b.ForceMagnitude) < tol);
        bool merged = true;
        while (merged)
        {
            merged = false;
            foreach (Node m in Nodes)
            {
                var bs = Bars.Where(b => b.StartNode == m || b.EndNode == m).ToList();
                if (bs.Count != 2 || Forces.Any(f => f.Node == m)) continue;
                Node p = bs[0].StartNode == m ? bs[0].EndNode : bs[0].StartNode, q = bs[1].StartNode == m ? bs[1].EndNode : bs[1].StartNode;
                if (Geometry.Unit(p.Coord - m.Coord) * Geometry.Unit(q.Coord - m.Coord) > -1 + 1e-6) continue;
                if (Math.Abs(bs[0].ForceMagnitude - bs[1].ForceMagnitude) > tol * Math.Max(1, Math.Abs(bs[0].ForceMagnitude))) continue;
                Bars.Remove(bs[0]);
                Bars.Remove(bs[1]);
                AddBar(p, q, 0.5 * (bs[0].ForceMagnitude + bs[1].ForceMagnitude));
                merged = true;
                break;
            }
        }
        Nodes.RemoveAll(n => !Bars.Any(b => b.StartNode == n || b.EndNode == n) && !Forces.Any(f => f.Node == n));
        for (int i = 0; i < Nodes.Count; i++) Nodes[i].Name = i.ToString();
        foreach (var f in Forces) f.Name = f.Name.Substring(0, 1) + f.Node.Name;
    }

    internal static T Clone<T>(T value)
    {
        using var stream = new MemoryStream();
        var formatter = new BinaryFormatter();
        formatter.Serialize(stream, value);
        stream.Position = 0;
        return (T)formatter.Deserialize(stream);
    }

    public override string ToString() => $"Model ({Nodes.Count} nodes, {Bars.Count} bars, {Temp.Count} interim forces)";
}

/// <summary>The goo of a model; it writes and reads the whole model as a byte array.</summary>
public class ModelGoo : GH_Goo<Model>
{
    public ModelGoo() { }
    public ModelGoo(Model model) : base(model) { }

    public override bool IsValid => Value != null;
    public override string TypeName => "Model";
    public override string TypeDescription => "A structural model";
    public override IGH_Goo Duplicate() => new ModelGoo(Value == null ? null : new Model(Value));
    public override string ToString() => Value?.ToString() ?? "Null model";

    public override bool CastFrom(object source)
    {
        if (source is GH_ObjectWrapper wrapper) source = wrapper.Value;
        if (source is ModelGoo goo) source = goo.Value;
        if (!(source is Model model)) return false;
        Value = model;
        return true;
    }

    public override bool Write(GH_IWriter writer)
    {
        if (Value == null) return true;
        using var stream = new MemoryStream();
        new BinaryFormatter().Serialize(stream, Value);
        writer.SetByteArray("Model", stream.ToArray());
        return true;
    }

    public override bool Read(GH_IReader reader)
    {
        if (!reader.ItemExists("Model")) return true;
        using var stream = new MemoryStream(reader.GetByteArray("Model"));
        Value = (Model)new BinaryFormatter().Deserialize(stream);
        return true;
    }
}
