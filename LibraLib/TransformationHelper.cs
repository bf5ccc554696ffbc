using System;
using System.Collections.Generic;
using System.Linq;
using GeometryLib;
using Rhino.Geometry;

namespace LibraLib;

public static class TransformationHelper
{
    /// <summary>Index i gives the i-th name after the first (Undefined); anything else the first.</summary>
    private static T Remap<T>(int? index) where T : struct
    {
        var values = (T[])Enum.GetValues(typeof(T));
        return index >= 0 && index < values.Length - 1 ? values[index.Value + 1] : values[0];
    }

    public static ForceSelectionRule RemapForceSelectionRule(int? index) => Remap<ForceSelectionRule>(index);
    public static ForceSetType RemapForceSetType(int? index) => Remap<ForceSetType>(index);
    public static TopologicalConfiguration RemapTopologicalConfiguration(int? index) => Remap<TopologicalConfiguration>(index);
    public static NodePlacementRule RemapNodePlacementRule(int? index) => Remap<NodePlacementRule>(index);
    public static ForceIndeterminaciesRule RemapForceIndeterminaciesRule(int? index) => Remap<ForceIndeterminaciesRule>(index);
    public static ConstraintType RemapTransformationConstraint(int? index) => Remap<ConstraintType>(index);

    /// <summary>−1 Convergent, 0 Stationary, 1 Divergent, else Unset.</summary>
    public static EntropyRate RemapEntropyRate(int index)
    {
        switch (index)
        {
            case -1: return EntropyRate.Convergent;
            case 0: return EntropyRate.Stationary;
            case 1: return EntropyRate.Divergent;
            default: return EntropyRate.Unset;
        }
    }

    /// <summary>Convergent (and its conditions) → Stationary → Divergent → er_domain.</summary>
    public static EntropyRate DowngradeEntropyRate(EntropyRate rate)
    {
        switch (rate)
        {
            case EntropyRate.Convergent:
            case EntropyRate.er_finite_conditions:
            case EntropyRate.er_infinite_conditions: return EntropyRate.Stationary;
            case EntropyRate.Stationary: return EntropyRate.Divergent;
            default: return EntropyRate.er_domain;
        }
    }

    /// <summary>
    /// One step: the new interim forces (residuals at the anchors and g at the new node N) go to
    /// the history and the model is updated. A force whose line of action holds N is carried
    /// whole by the bar Ai–N; otherwise the bar takes the force indeterminacy and the residual
    /// stays at the anchor.
    /// </summary>
    public static void ApplyTransformation(Model model, ForceSet set, Point3d point, EntropyRate rate, double[] magnitudes, NodePlacement nodeP, bool clean)
    {
        var forces = new List<Vector>();
        var idx = model.Match(set);
        if (idx != null)
        {
            double tol = Geometry.Tolerance;
            var fs = idx.Select(k => model.Forces[k]).ToList();
            var anchors = set.Anchors();
            Point3d n = point.IsValid ? point : set.Crossing();
            if (!n.IsValid)
            {
                // The direct bar A1–A2 takes what lies along it; the rest stays.
                if (anchors.Count == 2)
                {
                    Vector3d w = Geometry.Unit(anchors[1] - anchors[0]);
                    Vector3d f1 = fs[0].Vector, f2 = fs[1].Vector;
                    double c = 0.5 * (f1 * w - f2 * w);
                    Add(forces, anchors[0], f1 - c * w);
                    Add(forces, anchors[1], f2 + c * w);
                }
            }
            else if (nodeP?.nodePlacementRule == NodePlacementRule.P_Q_Connect && anchors.Count == 2)
            {
                forces.Add(new Vector(n, fs[0].Vector + fs[1].Vector));
            }
            else
            {
                Vector3d g = Vector3d.Zero;
                var residuals = new List<Vector>();
                for (int i = 0; i < fs.Count; i++)
                {
                    Point3d a = fs[i].AnchorPoint;
                    Vector3d f = fs[i].Vector;
                    if (a.DistanceTo(n) < tol) { g += f; continue; }
                    Vector3d u = Geometry.Unit(n - a);
                    if (set.OnLine(i, n)) { g += (f * u) * u; continue; }
                    double m = magnitudes != null && i < magnitudes.Length ? magnitudes[i] : 0;
                    Add(residuals, a, f - m * u);
                    g += m * u;
                }
                // Residual of the first force, g, then the residual of the second.
                forces.AddRange(residuals.Where(r => r.Anchor.DistanceTo(fs[0].AnchorPoint) < tol));
                Add(forces, n, g);
                forces.AddRange(residuals.Where(r => r.Anchor.DistanceTo(fs[0].AnchorPoint) >= tol));
            }
        }
        if (model.PoliciesHistory.TryGetValue(model.ForcesHistory.Count + 1, out var history)) history.clean = clean;
        model.UpdateRebuildInfo(forces.ToArray());
        model.UpdateModel(forces.ToArray(), set, point);
        if (clean) model.Clean();
    }

    private static void Add(List<Vector> list, Point3d at, Vector3d v)
    {
        if (v.Length < Geometry.Tolerance) return;
        int k = list.FindIndex(x => x.Anchor.DistanceTo(at) < Geometry.Tolerance);
        if (k < 0) list.Add(new Vector(at, v));
        else list[k] = new Vector(list[k].Anchor, list[k].Value + v);
    }
}
