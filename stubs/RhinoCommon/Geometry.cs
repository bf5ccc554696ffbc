// Stand-in for the host (Rhino): annotation, mesh, hatch and matrix types of RhinoCommon.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry;

/// <summary>A text label shown at a point.</summary>
[Serializable]
public class TextDot : GeometryBase
{
    public string Text { get; set; }
    public Point3d Point { get; set; }

    public TextDot(string text, Point3d location) { Text = text; Point = location; }

    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Point, Point);
    public override bool Transform(Transform xform) { Point = xform * Point; return true; }
}

/// <summary>A text annotation placed on a plane.</summary>
[Serializable]
public class TextEntity : GeometryBase
{
    public Plane Plane { get; set; } = Plane.WorldXY;
    public string Text { get; set; } = "";
    public double TextHeight { get; set; } = 1.0;

    /// <summary>
    /// The box here assumes each character is 0.6 times the text height wide and counts characters
    /// by string length, so it need not match RhinoCommon, which measures the text with its actual
    /// font.
    /// </summary>
    public override BoundingBox GetBoundingBox(bool accurate) => new Rhino.Display.Text3d(Text, Plane, TextHeight).BoundingBox;
    public override bool Transform(Transform xform) { Plane p = Plane; p.Transform(xform); Plane = p; return true; }
}

/// <summary>A minimal mesh: vertices and faces (three or four vertex indices each).</summary>
[Serializable]
public class Mesh : GeometryBase
{
    /// <summary>
    /// Vertices and faces are plain lists here, with each face an int array of three or four
    /// indices. RhinoCommon uses its own MeshVertexList and MeshFaceList of MeshFace values, and
    /// its meshes also carry normals and other data that this stub does not have.
    /// </summary>
    public List<Point3d> Vertices { get; } = new List<Point3d>();
    public List<int[]> Faces { get; } = new List<int[]>();

    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Vertices);
    public override bool Transform(Transform xform) { for (int i = 0; i < Vertices.Count; i++) Vertices[i] = xform * Vertices[i]; return true; }

    public override GeometryBase Duplicate()
    {
        var copy = new Mesh();
        copy.Vertices.AddRange(Vertices);
        copy.Faces.AddRange(Faces.Select(f => (int[])f.Clone()));
        return copy;
    }
}

/// <summary>A planar region filled with a hatch pattern; it holds a copy of its outer boundary.</summary>
[Serializable]
public class Hatch : GeometryBase
{
    private Curve boundary;

    public int PatternIndex { get; set; }
    public double PatternRotation { get; set; }
    public double PatternScale { get; set; }

    /// <summary>One hatch for a closed curve, none for an open one.</summary>
    public static Hatch[] Create(Curve curve, int hatchPatternIndex, double rotationRadians, double scale, double tolerance)
    {
        if (curve == null || !curve.IsClosed) return new Hatch[0];
        return new[] { new Hatch { boundary = curve.DuplicateCurve(), PatternIndex = hatchPatternIndex, PatternRotation = rotationRadians, PatternScale = scale } };
    }

    public override BoundingBox GetBoundingBox(bool accurate) => boundary.GetBoundingBox(accurate);
    public override bool Transform(Transform xform) => boundary.Transform(xform);

    public override GeometryBase Duplicate()
    {
        var copy = (Hatch)MemberwiseClone();
        copy.boundary = boundary.DuplicateCurve();
        return copy;
    }
}

/// <summary>A dense matrix of doubles indexed [row, column].</summary>
[Serializable]
public class Matrix
{
    private readonly double[,] values;

    public Matrix(int rowCount, int columnCount) { values = new double[rowCount, columnCount]; }

    public int RowCount => values.GetLength(0);
    public int ColumnCount => values.GetLength(1);

    public double this[int row, int column]
    {
        get => values[row, column];
        set => values[row, column] = value;
    }

    public Matrix Duplicate()
    {
        var m = new Matrix(RowCount, ColumnCount);
        Array.Copy(values, m.values, values.Length);
        return m;
    }

    public static Matrix operator +(Matrix a, Matrix b) => Combine(a, b, 1);
    public static Matrix operator -(Matrix a, Matrix b) => Combine(a, b, -1);

    private static Matrix Combine(Matrix a, Matrix b, double sign)
    {
        if (a.RowCount != b.RowCount || a.ColumnCount != b.ColumnCount) throw new ArgumentException("Matrix sizes differ.");
        var m = new Matrix(a.RowCount, a.ColumnCount);
        for (int i = 0; i < a.RowCount; i++)
            for (int j = 0; j < a.ColumnCount; j++)
                m[i, j] = a[i, j] + sign * b[i, j];
        return m;
    }

    public static Matrix operator *(Matrix a, Matrix b)
    {
        if (a.ColumnCount != b.RowCount) throw new ArgumentException("Matrix sizes do not match.");
        var m = new Matrix(a.RowCount, b.ColumnCount);
        for (int i = 0; i < a.RowCount; i++)
            for (int j = 0; j < b.ColumnCount; j++)
                for (int k = 0; k < a.ColumnCount; k++)
                    m[i, j] += a[i, k] * b[k, j];
        return m;
    }

    public override string ToString() => $"{RowCount}x{ColumnCount} matrix";
}
