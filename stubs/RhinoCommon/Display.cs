// Stand-in for the host (Rhino): the display types of RhinoCommon. The pipeline draws nothing;
// it records every Draw call so that a caller can read what would have been drawn.
using System;
using System.Collections.Generic;
using System.Drawing;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Display;

public enum DepthMode
{
    Neutral,
    AlwaysInFront,
    AlwaysInBack
}

public class DisplayMaterial
{
    public Color Diffuse { get; set; } = Color.White;
}

/// <summary>Text on a plane; its box assumes characters 0.6 times as wide as the text height.</summary>
public class Text3d
{
    public const double CharacterWidthRatio = 0.6;

    public string Text { get; set; }
    public Plane TextPlane { get; set; }
    public double Height { get; set; }
    public TextHorizontalAlignment HorizontalAlignment { get; set; } = TextHorizontalAlignment.Left;

    public Text3d(string text, Plane plane, double height) { Text = text; TextPlane = plane; Height = height; }

    /// <summary>The box of the text: from the plane's origin along X (by alignment) and up Y by Height.</summary>
    public BoundingBox BoundingBox
    {
        get
        {
            double w = CharacterWidthRatio * Height * (Text?.Length ?? 0);
            double x0 = HorizontalAlignment == TextHorizontalAlignment.Center ? -w / 2 : HorizontalAlignment == TextHorizontalAlignment.Right ? -w : 0;
            return new BoundingBox(new[] { TextPlane.PointAt(x0, 0), TextPlane.PointAt(x0 + w, 0), TextPlane.PointAt(x0, Height), TextPlane.PointAt(x0 + w, Height) });
        }
    }
}

/// <summary>One recorded Draw call: the method name, what was drawn, its colours (first = Color) and size.</summary>
public class DrawCall
{
    public string Kind { get; set; }
    public object Geometry { get; set; }
    public Color Color => Colors.Length > 0 ? Colors[0] : Color.Empty;
    public Color[] Colors { get; set; }
    public double Thickness { get; set; }
    public DepthMode DepthMode { get; set; }

    public override string ToString() => $"{Kind} {Geometry} {Color}";
}

public class DisplayPipeline
{
    public DepthMode DepthMode { get; set; } = DepthMode.Neutral;
    public List<DrawCall> Calls { get; } = new List<DrawCall>();

    private void Record(string kind, object geometry, double thickness, params Color[] colors)
    {
        Calls.Add(new DrawCall { Kind = kind, Geometry = geometry, Colors = colors, Thickness = thickness, DepthMode = DepthMode });
    }

    public void DrawLine(Line line, Color color, int thickness) => Record(nameof(DrawLine), line, thickness, color);
    public void DrawArc(Arc arc, Color color, int thickness) => Record(nameof(DrawArc), arc, thickness, color);
    public void DrawCurve(Curve curve, Color color, int thickness) => Record(nameof(DrawCurve), curve, thickness, color);
    public void DrawPoint(Point3d point, Color color) => Record(nameof(DrawPoint), point, 0, color);

    /// <summary>screenSize in pixels, worldSize in model units (0 = screen size only).</summary>
    public void DrawArrowHead(Point3d tip, Vector3d direction, Color color, double screenSize, double worldSize)
    {
        Record(nameof(DrawArrowHead), new Line(tip - direction, tip), screenSize, color);
    }

    public void DrawDot(TextDot dot, Color fillColor, Color textColor, Color borderColor) => Record(nameof(DrawDot), dot, 0, fillColor, textColor, borderColor);
    public void DrawHatch(Hatch hatch, Color hatchColor, Color boundaryColor) => Record(nameof(DrawHatch), hatch, 0, hatchColor, boundaryColor);
    public void DrawMeshFalseColors(Mesh mesh) => Record(nameof(DrawMeshFalseColors), mesh, 0);
    public void DrawMeshShaded(Mesh mesh, DisplayMaterial material) => Record(nameof(DrawMeshShaded), mesh, 0, material?.Diffuse ?? Color.Empty);
    public void Draw3dText(Text3d text, Color color) => Record(nameof(Draw3dText), text, text.Height, color);
}
