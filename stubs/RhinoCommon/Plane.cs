// Stand-in for the host (Rhino): planes, transforms and intervals of RhinoCommon.
using System;

namespace Rhino.Geometry;

[Serializable]
public struct Plane
{
    public Point3d Origin { get; set; }
    public Vector3d XAxis { get; set; }
    public Vector3d YAxis { get; set; }
    public Vector3d ZAxis { get; set; }
    public Vector3d Normal => ZAxis;

    public Plane(Plane other) : this()
    {
        Origin = other.Origin; XAxis = other.XAxis; YAxis = other.YAxis; ZAxis = other.ZAxis;
    }

    /// <summary>A plane through the origin with the given normal; the X axis is chosen perpendicular to it.</summary>
    public Plane(Point3d origin, Vector3d normal) : this()
    {
        Vector3d z = normal;
        z.Unitize();
        Vector3d x = Math.Abs(z.Y) < 0.9 ? Vector3d.CrossProduct(Vector3d.YAxis, z) : Vector3d.CrossProduct(z, Vector3d.ZAxis);
        x.Unitize();
        Origin = origin; XAxis = x; YAxis = Vector3d.CrossProduct(z, x); ZAxis = z;
    }

    /// <summary>A plane whose X axis follows xDirection and whose Y axis lies towards yDirection.</summary>
    public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection) : this()
    {
        Vector3d x = xDirection;
        x.Unitize();
        Vector3d z = Vector3d.CrossProduct(x, yDirection);
        z.Unitize();
        Origin = origin; XAxis = x; YAxis = Vector3d.CrossProduct(z, x); ZAxis = z;
    }

    public static Plane WorldXY => new Plane { Origin = Point3d.Origin, XAxis = Vector3d.XAxis, YAxis = Vector3d.YAxis, ZAxis = Vector3d.ZAxis };

    /// <summary>Valid when the origin is valid and the axes form an orthonormal frame.</summary>
    public bool IsValid
    {
        get
        {
            if (!Origin.IsValid || !XAxis.IsUnitVector || !YAxis.IsUnitVector || !ZAxis.IsUnitVector) return false;
            return Math.Abs(XAxis * YAxis) <= RhinoMath.SqrtEpsilon && Math.Abs(XAxis * ZAxis) <= RhinoMath.SqrtEpsilon && Math.Abs(YAxis * ZAxis) <= RhinoMath.SqrtEpsilon;
        }
    }

    public Point3d PointAt(double u, double v) => Origin + XAxis * u + YAxis * v;

    public Point3d ClosestPoint(Point3d point) => point - ZAxis * DistanceTo(point);

    /// <summary>Signed distance, positive on the side the normal points to.</summary>
    public double DistanceTo(Point3d point) => (point - Origin) * ZAxis;

    public bool Transform(Transform xform)
    {
        Point3d o = xform * Origin;
        Vector3d x = (xform * (Origin + XAxis)) - o, y = (xform * (Origin + YAxis)) - o;
        this = new Plane(o, x, y);
        return IsValid;
    }

    public override string ToString() => $"Origin={Origin} XAxis={XAxis} YAxis={YAxis} ZAxis={ZAxis}";
}

/// <summary>A 4x4 affine transform acting on points (w = 1) and vectors (w = 0).</summary>
[Serializable]
public struct Transform
{
    private double[,] m;

    private double this[int r, int c] => m == null ? (r == c ? 1 : 0) : m[r, c];

    private static Transform Linear(Vector3d c0, Vector3d c1, Vector3d c2, Vector3d shift)
    {
        return new Transform
        {
            m = new double[,] { { c0.X, c1.X, c2.X, shift.X }, { c0.Y, c1.Y, c2.Y, shift.Y }, { c0.Z, c1.Z, c2.Z, shift.Z }, { 0, 0, 0, 1 } }
        };
    }

    public static Transform PlanarProjection(Plane plane)
    {
        Vector3d n = plane.ZAxis;
        return About(Vector3d.XAxis - n.X * n, Vector3d.YAxis - n.Y * n, Vector3d.ZAxis - n.Z * n, plane.Origin);
    }

    // A linear map (given by the images of the world axes) applied about a fixed point.
    private static Transform About(Vector3d x, Vector3d y, Vector3d z, Point3d center)
    {
        Vector3d c = new Vector3d(center);
        Vector3d moved = x * c.X + y * c.Y + z * c.Z;
        return Linear(x, y, z, c - moved);
    }

    public static Point3d operator *(Transform t, Point3d p)
    {
        return new Point3d(t[0, 0] * p.X + t[0, 1] * p.Y + t[0, 2] * p.Z + t[0, 3],
                           t[1, 0] * p.X + t[1, 1] * p.Y + t[1, 2] * p.Z + t[1, 3],
                           t[2, 0] * p.X + t[2, 1] * p.Y + t[2, 2] * p.Z + t[2, 3]);
    }

    public static Vector3d operator *(Transform t, Vector3d v)
    {
        return new Vector3d(t[0, 0] * v.X + t[0, 1] * v.Y + t[0, 2] * v.Z,
                            t[1, 0] * v.X + t[1, 1] * v.Y + t[1, 2] * v.Z,
                            t[2, 0] * v.X + t[2, 1] * v.Y + t[2, 2] * v.Z);
    }
}

[Serializable]
public struct Interval
{
    public double T0 { get; set; }
    public double T1 { get; set; }

    public Interval(double t0, double t1) : this() { T0 = t0; T1 = t1; }

    public double Length => T1 - T0;
    public double Min => Math.Min(T0, T1);
    public double Max => Math.Max(T0, T1);
    public double Mid => 0.5 * (T0 + T1);
    public bool IsValid => RhinoMath.IsValidDouble(T0) && RhinoMath.IsValidDouble(T1);

    public double ParameterAt(double normalizedParameter) => T0 + normalizedParameter * (T1 - T0);
    public double NormalizedParameterAt(double intervalParameter) => T1 == T0 ? 0 : (intervalParameter - T0) / (T1 - T0);

    public override string ToString() => FormattableString.Invariant($"{T0},{T1}");
}
