using System;
using Rhino.Geometry;

namespace LibraLib;

/// <summary>An anchored vector: a force record of the histories.</summary>
[Serializable]
public class Vector
{
    public Point3d Anchor { get; }
    public Vector3d Value { get; }

    public Vector(Point3d anchor, Vector3d value)
    {
        Anchor = anchor;
        Value = value;
    }

    public override string ToString() => $"Vector {Value} at {Anchor}";
}

[Serializable]
public class Node
{
    public string Name { get; internal set; }
    public Point3d Coord { get; }

    public Node(string name, Point3d coord)
    {
        Name = name;
        Coord = coord;
    }

    public override string ToString() => $"Node {Name} ({Coord})";
}

/// <summary>
/// A bar; ForceMagnitude C is positive in compression and acts on each end node i with
/// C·unit(xi − xj).
/// </summary>
[Serializable]
public class Bar
{
    public Node StartNode { get; }
    public Node EndNode { get; }
    public double ForceMagnitude { get; internal set; }

    public Bar(Node start, Node end, double force)
    {
        StartNode = start;
        EndNode = end;
        ForceMagnitude = force;
    }

    public string Name => $"{StartNode.Name}-{EndNode.Name}";
    public double Length => StartNode.Coord.DistanceTo(EndNode.Coord);
    public Point3d MidPoint => 0.5 * (StartNode.Coord + EndNode.Coord);
    public bool IsInCompression => ForceMagnitude > 0;

    /// <summary>The force the bar exerts on one of its end nodes.</summary>
    public Vector3d ActionOn(Node node)
    {
        Node other = node == StartNode ? EndNode : StartNode;
        Vector3d u = node.Coord - other.Coord;
        u.Unitize();
        return ForceMagnitude * u;
    }

    public bool Joins(Node a, Node b) => (StartNode == a && EndNode == b) || (StartNode == b && EndNode == a);

    public override string ToString() => $"Bar {Name} ({ForceMagnitude:0.###})";
}

/// <summary>
/// A force acting on its node with Magnitude·Direction; a pushing force (a reaction) is drawn
/// ending at its anchor.
/// </summary>
[Serializable]
public class Force
{
    public string Name { get; internal set; }
    public Node Node { get; }
    public Vector3d Direction { get; }
    public double Magnitude { get; }
    public bool IsPushing { get; }

    public Force(string name, Node node, Vector3d vector, bool isPushing)
    {
        Name = name;
        Node = node;
        Magnitude = vector.Length;
        vector.Unitize();
        Direction = vector;
        IsPushing = isPushing;
    }

    public Point3d AnchorPoint => Node.Coord;
    public Vector3d Vector => Magnitude * Direction;
    public Point3d MidPoint => IsPushing ? AnchorPoint - 0.5 * Vector : AnchorPoint + 0.5 * Vector;

    public override string ToString() => $"Force {Name} {Vector} at {AnchorPoint}";
}
