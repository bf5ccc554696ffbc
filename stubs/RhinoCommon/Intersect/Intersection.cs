// Stand-in for the host (Rhino): line intersection of RhinoCommon.
using System;

namespace Rhino.Geometry.Intersect;

public static class Intersection
{
    /// <summary>
    /// Parameters a on lineA and b on lineB of the closest points of the two infinite lines; false
    /// when the lines are parallel.
    /// </summary>
    public static bool LineLine(Line lineA, Line lineB, out double a, out double b)
    {
        a = b = 0;
        Vector3d u = lineA.Direction, v = lineB.Direction, w = lineA.From - lineB.From;
        double uu = u * u, uv = u * v, vv = v * v, uw = u * w, vw = v * w;
        double den = uu * vv - uv * uv;
        if (den <= RhinoMath.ZeroTolerance * uu * vv || uu == 0 || vv == 0) return false;
        a = (uv * vw - vv * uw) / den;
        b = (uu * vw - uv * uw) / den;
        return true;
    }
}
