/*
 * Defines the choices that describe one transformation step and the records built from them. A
 * Policy bundles a force selection, node placement, force indeterminacies, target entropy rate and
 * bar-length constraint. GetPolicies builds their combinations, and PolicyHistory freezes a policy
 * together with the chosen force set, node point and the rate actually applied. The copy
 * constructors duplicate arrays, lists and nested objects, so editing a copy or its source
 * afterwards leaves the other untouched. All records are serializable so a model can be cloned
 * with its history.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace LibraLib;

/// <summary>The change in the number of interim forces, and the special cases of the grammar.</summary>
public enum EntropyRate { Unset, Convergent, Stationary, Divergent, er_finite_conditions, er_infinite_conditions, er_domain }

public enum ForceSelectionRule { Undefined, Random, ClosestToPoint, force_set, entropy_rate }

public enum ForceSetType { Undefined, Monomial, Binomial, Stochastic }

public enum TopologicalConfiguration { Undefined, Inbetween, Peripheral, Random }

public enum NodePlacementRule { Undefined, Random, RandomUniform, NormalParameter, UserDefinedPoint, P_Q_Connect, P_Q_BoundaryConnection, EntasisRemove, end_node }

public enum ForceIndeterminaciesRule { Undefined, Random, Defined }

public enum ConstraintType { Undefined, BoundedBarLengths, PredefinedBars }

public enum TransformationPriority { force_set, entropy_rate }

/// <summary>
/// The force indeterminacies: the magnitudes the new bars take when the new node is off the line
/// of action of a force.
/// </summary>
[Serializable]
public class ForceIndeterminacies
{
    public ForceIndeterminaciesRule forceIndeterminaciesRule;
    public double[] force_magnitudes;

    /// <summary>Two magnitudes drawn in [−abs, abs] by a generator seeded with the seed.</summary>
    public ForceIndeterminacies(int seed, double abs)
    {
        forceIndeterminaciesRule = ForceIndeterminaciesRule.Random;
        var rnd = new Random(seed);
        // NextDouble lies in [0, 1), so 2x − 1 lies in [−1, 1); with abs 10, a draw of 0.75 gives
        // 5. The same seed always yields the same pair.
        force_magnitudes = new[] { (2 * rnd.NextDouble() - 1) * abs, (2 * rnd.NextDouble() - 1) * abs };
    }

    public ForceIndeterminacies(double first, double second)
    {
        forceIndeterminaciesRule = ForceIndeterminaciesRule.Defined;
        force_magnitudes = new[] { first, second };
    }

    public ForceIndeterminacies(ForceIndeterminacies other)
    {
        forceIndeterminaciesRule = other.forceIndeterminaciesRule;
        // Cloned so a copy can change its magnitudes without altering the original.
        force_magnitudes = (double[])other.force_magnitudes.Clone();
    }

    public override string ToString() => $"ForceIndeterminacies {forceIndeterminaciesRule} [{string.Join(", ", force_magnitudes)}]";
}

/// <summary>A constraint on the lengths of the new bars.</summary>
[Serializable]
public class TransformationConstraint
{
    public ConstraintType Type;
    public double minLength, maxLength;
    public List<double> predefinedLengths = new List<double>();

    /// <summary>
    /// Leaves Type at Undefined, which ToString reports as no constraint.
    /// </summary>
    public TransformationConstraint() { }

    public TransformationConstraint(ConstraintType type, double min, double max)
    {
        Type = type;
        minLength = min;
        maxLength = max;
    }

    public TransformationConstraint(List<double> lengths)
    {
        Type = ConstraintType.PredefinedBars;
        predefinedLengths = new List<double>(lengths);
    }

    public TransformationConstraint(TransformationConstraint other)
    {
        Type = other.Type;
        minLength = other.minLength;
        maxLength = other.maxLength;
        predefinedLengths = new List<double>(other.predefinedLengths);
    }

    public override string ToString() => Type == ConstraintType.BoundedBarLengths ? $"Constraint bar lengths in [{minLength}, {maxLength}]"
        : Type == ConstraintType.PredefinedBars ? $"Constraint bar lengths in {{{string.Join(", ", predefinedLengths)}}}" : "No constraint";
}

/// <summary>A transformation policy: the rules of one step.</summary>
[Serializable]
public class Policy
{
    public ForceSelection forceS;
    public NodePlacement nodeP;
    public ForceIndeterminacies forceI;
    public EntropyRate entR;
    public TransformationConstraint constraint;

    public Policy(ForceSelection forceS, NodePlacement nodeP, ForceIndeterminacies forceI, EntropyRate entR, TransformationConstraint constraint)
    {
        this.forceS = forceS;
        this.nodeP = nodeP;
        this.forceI = forceI;
        this.entR = entR;
        this.constraint = constraint;
    }

    /// <summary>
    /// Every member but entR goes through its copy constructor, so other.forceS, nodeP, forceI and
    /// constraint must not be null.
    /// </summary>
    public Policy(Policy other) : this(new ForceSelection(other.forceS), new NodePlacement(other.nodeP), new ForceIndeterminacies(other.forceI), other.entR, new TransformationConstraint(other.constraint)) { }

    /// <summary>Every combination of the four lists.</summary>
    public static List<Policy> GetPolicies(int count1, int count2, int count3, int count4, List<EntropyRate> entrates, List<ForceSelection> forceSelections, List<NodePlacement> nodePlacements, List<ForceIndeterminacies> forceIndeterminacies, TransformationConstraint constraint)
    {
        // Each Take caps how many items of a list are used, with entropy rate varying slowest and
        // indeterminacies fastest; counts 2, 1, 3, 2 over long enough lists give 12 policies. All
        // of them share the one constraint instance.
        return (from e in entrates.Take(count1)
                from s in forceSelections.Take(count2)
                from n in nodePlacements.Take(count3)
                from i in forceIndeterminacies.Take(count4)
                select new Policy(s, n, i, e, constraint)).ToList();
    }

    public override string ToString() => $"Policy ({forceS}; {nodeP}; {forceI}; {entR}; {constraint})";
}

/// <summary>One step of the history: the policy, the force set, the new node and the rate applied.</summary>
[Serializable]
public class PolicyHistory
{
    public ForceSelection forceS;
    public NodePlacement nodeP;
    public ForceIndeterminacies forceI;
    public EntropyRate entR;
    public ForceSet Forceset;
    public Point3d Point;
    /// <summary>
    /// The rate actually used, which can differ from entR when selection substitutes a condition
    /// rate or downgrades it.
    /// </summary>
    public EntropyRate EntR_Applied;
    /// <summary>The step cleaned the model, so a replay cleans it too.</summary>
    internal bool clean;

    public PolicyHistory(Policy policy, ForceSet set, Point3d point, EntropyRate applied)
    {
        forceS = new ForceSelection(policy.forceS);
        nodeP = new NodePlacement(policy.nodeP);
        forceI = new ForceIndeterminacies(policy.forceI);
        entR = policy.entR;
        // Copies are taken so later edits to the policy or force set do not rewrite this step;
        // clean keeps its default false here.
        Forceset = new ForceSet(set);
        Point = point;
        EntR_Applied = applied;
    }

    public override string ToString() => $"Step {Forceset} -> {Point} ({EntR_Applied})";
}
