// Stand-in for the host (Rhino): points and vectors of RhinoCommon with plain 3D math.
using System;

namespace Rhino.Geometry;

[Serializable]
public struct Point3d : IEquatable<Point3d>
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }

    public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    public Point3d(Point3d p) : this(p.X, p.Y, p.Z) { }
    public Point3d(Vector3d v) : this(v.X, v.Y, v.Z) { }

    public static Point3d Origin => new Point3d(0, 0, 0);
    public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

    public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);

    public double DistanceTo(Point3d other) => (this - other).Length;

    public bool EpsilonEquals(Point3d other, double epsilon)
    {
        return RhinoMath.EpsilonEquals(X, other.X, epsilon) && RhinoMath.EpsilonEquals(Y, other.Y, epsilon) && RhinoMath.EpsilonEquals(Z, other.Z, epsilon);
    }

    public void Transform(Transform xform) { this = xform * this; }

    public static Point3d operator +(Point3d p, Vector3d v) => new Point3d(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
    public static Point3d operator +(Vector3d v, Point3d p) => p + v;
    public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Point3d operator -(Point3d p, Vector3d v) => new Point3d(p.X - v.X, p.Y - v.Y, p.Z - v.Z);
    public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Point3d operator *(Point3d p, double s) => new Point3d(p.X * s, p.Y * s, p.Z * s);
    public static Point3d operator *(double s, Point3d p) => p * s;
    public static Point3d operator /(Point3d p, double s) => new Point3d(p.X / s, p.Y / s, p.Z / s);
    public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
    public static bool operator !=(Point3d a, Point3d b) => !(a == b);
    public static explicit operator Vector3d(Point3d p) => new Vector3d(p.X, p.Y, p.Z);

    public bool Equals(Point3d other) => this == other;
    public override bool Equals(object obj) => obj is Point3d p && this == p;
    public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
    public override string ToString() => FormattableString.Invariant($"{X},{Y},{Z}");
}

[Serializable]
public struct Vector3d : IEquatable<Vector3d>
{
    public double X { get; set; }
    public double Y { get; set; }
    public double Z { get; set; }

    public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    public Vector3d(Vector3d v) : this(v.X, v.Y, v.Z) { }
    public Vector3d(Point3d p) : this(p.X, p.Y, p.Z) { }

    public static Vector3d Zero => new Vector3d(0, 0, 0);
    public static Vector3d XAxis => new Vector3d(1, 0, 0);
    public static Vector3d YAxis => new Vector3d(0, 1, 0);
    public static Vector3d ZAxis => new Vector3d(0, 0, 1);
    public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);

    public double Length => Math.Sqrt(SquareLength);
    public double SquareLength => X * X + Y * Y + Z * Z;
    public bool IsZero => X == 0 && Y == 0 && Z == 0;
    public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
    public bool IsUnitVector => Math.Abs(Length - 1.0) <= RhinoMath.SqrtEpsilon;

    /// <summary>Scales the vector to length 1; false (and unchanged) for a zero vector.</summary>
    public bool Unitize()
    {
        double len = Length;
        if (len <= 0 || !IsValid) return false;
        X /= len; Y /= len; Z /= len;
        return true;
    }

    public bool Reverse()
    {
        X = -X; Y = -Y; Z = -Z;
        return true;
    }

    /// <summary>Rotates the vector about the axis by the angle (right-hand rule).</summary>
    public bool Rotate(double angleRadians, Vector3d rotationAxis)
    {
        Vector3d k = rotationAxis;
        if (!k.Unitize()) return false;
        double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians);
        this = this * c + CrossProduct(k, this) * s + k * ((k * this) * (1 - c));
        return true;
    }

    public bool EpsilonEquals(Vector3d other, double epsilon)
    {
        return RhinoMath.EpsilonEquals(X, other.X, epsilon) && RhinoMath.EpsilonEquals(Y, other.Y, epsilon) && RhinoMath.EpsilonEquals(Z, other.Z, epsilon);
    }

    public void Transform(Transform xform) { this = xform * this; }

    public static Vector3d CrossProduct(Vector3d a, Vector3d b)
    {
        return new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
    }

    /// <summary>The angle between the vectors in [0, pi]; RhinoMath.UnsetValue for a zero vector.</summary>
    public static double VectorAngle(Vector3d a, Vector3d b)
    {
        if (!a.Unitize() || !b.Unitize()) return RhinoMath.UnsetValue;
        return Math.Acos(Math.Max(-1.0, Math.Min(1.0, a * b)));
    }

    /// <summary>The angle from a to b counter-clockwise about the plane's normal, in [0, 2pi).</summary>
    public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
    {
        // The angle is taken from the vectors' components along the plane's axes, so a vector with
        // no part in the plane gives 0 here. RhinoCommon projects both vectors onto the plane and
        // returns RhinoMath.UnsetValue when either projection cannot be unitized.
        double a0 = Math.Atan2(a * plane.YAxis, a * plane.XAxis);
        double b0 = Math.Atan2(b * plane.YAxis, b * plane.XAxis);
        double angle = b0 - a0;
        if (angle < 0) angle += 2 * Math.PI;
        return angle >= 2 * Math.PI ? 0 : angle;
    }

    public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Vector3d operator -(Vector3d v) => new Vector3d(-v.X, -v.Y, -v.Z);
    public static Vector3d operator *(Vector3d v, double s) => new Vector3d(v.X * s, v.Y * s, v.Z * s);
    public static Vector3d operator *(double s, Vector3d v) => v * s;
    public static Vector3d operator /(Vector3d v, double s) => new Vector3d(v.X / s, v.Y / s, v.Z / s);
    /// <summary>The dot product.</summary>
    public static double operator *(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
    public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
    public static explicit operator Point3d(Vector3d v) => new Point3d(v.X, v.Y, v.Z);

    public bool Equals(Vector3d other) => this == other;
    public override bool Equals(object obj) => obj is Vector3d v && this == v;
    public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
    public override string ToString() => FormattableString.Invariant($"{X},{Y},{Z}");
}
