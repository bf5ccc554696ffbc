/*
 * Derives graph views of a structural model. At construction each bar becomes a pair of node
 * indices, and the neighbour lists, edge lists, matrices and equilibrium solver all read those
 * pairs, while Nodes() and Bars() read the model directly. A new instance is needed after nodes or
 * bars change to keep the two in step. Matrix rows follow model.Nodes and edge columns follow
 * model.Bars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GeometryLib;
using Rhino.Geometry;

namespace LibraLib;

/// <summary>The model as a graph: nodes, bars as edges, connectivity and matrices.</summary>
public class Graph
{
    private readonly Model model;
    private readonly List<int[]> ends;

    public Graph(Model model)
    {
        this.model = model;
        // Each entry is {start, end} as positions in model.Nodes, fixed at this moment.
        ends = model.Bars.Select(b => new[] { model.Nodes.IndexOf(b.StartNode), model.Nodes.IndexOf(b.EndNode) }).ToList();
    }

    public Point3d[] Nodes() => model.Nodes.Select(n => n.Coord).ToArray();

    /// <summary>(lines, lengths as weights).</summary>
    public Tuple<Line[], double[]> Bars()
    {
        return Tuple.Create(model.Bars.Select(b => new Line(b.StartNode.Coord, b.EndNode.Coord)).ToArray(), model.Bars.Select(b => b.Length).ToArray());
    }

    /// <summary>(neighbours per node, valency per node).</summary>
    public Tuple<List<List<int>>, int[]> ConnectedNN()
    {
        // For node i, every bar touching it yields its other end, so the valency counts bars
        // rather than distinct neighbours; with bars {0,1} and {1,2}, node 1 gets [0, 2] and
        // valency 2.
        var nn = Enumerable.Range(0, model.Nodes.Count).Select(i => ends.Where(e => e.Contains(i)).Select(e => e[0] == i ? e[1] : e[0]).ToList()).ToList();
        return Tuple.Create(nn, nn.Select(l => l.Count).ToArray());
    }

    /// <summary>The edges at each node.</summary>
    public List<List<int>> ConnectedNE()
    {
        return Enumerable.Range(0, model.Nodes.Count).Select(i => Enumerable.Range(0, ends.Count).Where(e => ends[e].Contains(i)).ToList()).ToList();
    }

    /// <summary>(edges sharing a node per edge, end nodes per edge).</summary>
    public Tuple<List<List<int>>, List<List<int>>> ConnectedEE()
    {
        // Two bars are neighbours when their index pairs share any node; with bars {0,1}, {1,2},
        // {3,4}, bar 0 gets [1] and bar 2 gets none.
        var ee = Enumerable.Range(0, ends.Count).Select(e => Enumerable.Range(0, ends.Count).Where(f => f != e && ends[f].Intersect(ends[e]).Any()).ToList()).ToList();
        return Tuple.Create(ee, ends.Select(e => e.ToList()).ToList());
    }

    public Matrix AdjacencyMatrix()
    {
        var a = new Matrix(model.Nodes.Count, model.Nodes.Count);
        // Set rather than added, so parallel bars between one pair still give 1.
        foreach (var e in ends) a[e[0], e[1]] = a[e[1], e[0]] = 1;
        return a;
    }

    /// <summary>Nodes by edges: −1 at the start node, +1 at the end node.</summary>
    public Matrix IncidencyMatrix()
    {
        var c = new Matrix(model.Nodes.Count, ends.Count);
        for (int e = 0; e < ends.Count; e++)
        {
            c[ends[e][0], e] = -1;
            c[ends[e][1], e] = 1;
        }
        return c;
    }

    public Matrix DegreeMatrix(List<int> valency)
    {
        var d = new Matrix(valency.Count, valency.Count);
        // The size comes from the list, so it needs one entry per node to match the adjacency
        // matrix in LaplacianMatrix.
        for (int i = 0; i < valency.Count; i++) d[i, i] = valency[i];
        return d;
    }

    /// <summary>
    /// For the path 0–1–2 the middle row is [−1, 2, −1].
    /// </summary>
    public Matrix LaplacianMatrix(Matrix adjacency, Matrix degree) => degree - adjacency;

    public string Adjacency() => Text(AdjacencyMatrix());
    public string Incidency() => Text(IncidencyMatrix());
    public string DegreeM(List<int> valency) => Text(DegreeMatrix(valency));
    public string LaplacianM(Matrix adjacency, Matrix degree) => Text(LaplacianMatrix(adjacency, degree));

    private static string Text(Matrix m)
    {
        return string.Join("\n", Enumerable.Range(0, m.RowCount).Select(i => "[" + string.Join(", ", Enumerable.Range(0, m.ColumnCount).Select(j => m[i, j].ToString(System.Globalization.CultureInfo.InvariantCulture))) + "]"));
    }

    /// <summary>
    /// The bar forces (compression +) that best satisfy, at every node, Σ external + Σ bar
    /// actions − Σ interim = 0, in the least-squares sense.
    /// </summary>
    public List<double> StaticEquilbriumSolver()
    {
        int n = model.Nodes.Count;
        // Two rows per node (x then y) and one column per bar; Z components are ignored
        // throughout.
        var rows = Enumerable.Range(0, 2 * n).Select(_ => new double[ends.Count]).ToArray();
        var rhs = new double[2 * n];
        for (int e = 0; e < ends.Count; e++)
        {
            // Unit vector from end node to start node: the bar acts along +u at its start and −u
            // at its end, so a positive result pushes the nodes apart.
            Vector3d u = model.Nodes[ends[e][0]].Coord - model.Nodes[ends[e][1]].Coord;
            u.Unitize();
            rows[2 * ends[e][0]][e] += u.X;
            rows[2 * ends[e][0] + 1][e] += u.Y;
            rows[2 * ends[e][1]][e] -= u.X;
            rows[2 * ends[e][1] + 1][e] -= u.Y;
        }
        for (int k = 0; k < model.Forces.Count; k++)
        {
            Force f = model.Forces[k];
            int i = model.Nodes.IndexOf(f.Node);
            // Interim loads keep their sign and external loads flip, putting both on the
            // right-hand side.
            double sign = model.Temp.Contains(k) ? 1 : -1;
            rhs[2 * i] += sign * f.Vector.X;
            rhs[2 * i + 1] += sign * f.Vector.Y;
        }
        // The system is generally not square; the residual is minimised, so an unbalanced model
        // still returns forces.
        return AlgebraRoutines.LeastSquares(rows, rhs).ToList();
    }
}
