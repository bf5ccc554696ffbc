/*
 * Collects the points, line segments and planar regions of a Domain into display lists split into
 * In and Out sets, with each entry carrying the colours and widths to draw it with. BuildDomain
 * appends to these lists, Draw renders them as a Grasshopper preview, and Bake adds the same items
 * to a Rhino document and reports each new object's id. The lists persist between calls, so Clear
 * or Init has to run before a rebuild, or the previous contents are drawn and baked again. Bake
 * borrows PainterModel.ColorAttributes to give baked objects their own colour.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Grasshopper.Kernel;
using LibraLib;
using Rhino;
using Rhino.Display;
using Rhino.Geometry;
using Rhino.DocObjects;


namespace LibraGH.Integration
{
    public class PainterDomain: IPainter
    {
        /// <summary>
        /// Read from the active document once, when the class is first used; every hatch built in
        /// BuildDomain uses this value, so a later change to the document's tolerance is not picked
        /// up.
        /// </summary>
        public static readonly double Tolerance = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;

        /// <summary>
        /// The border reuses the text colour, so each dot's outline matches its number.
        /// </summary>
        public static readonly Color PtsIn_Label_FillColor = Color.FromArgb(255, 255, 255);
        public static readonly Color PtsIn_Label_TextColor = Color.FromArgb(255, 0, 145);
        public static readonly Color PtsIn_Label_BorderColor = PtsIn_Label_TextColor;

        public static readonly Color PtsOut_Label_FillColor = Color.FromArgb(255, 255, 255);
        public static readonly Color PtsOut_Label_TextColor = Color.FromArgb(255, 0, 0);
        public static readonly Color PtsOut_Label_BorderColor = PtsOut_Label_TextColor;

        /// <summary>
        /// Segments and regions use the same RGB values as the text of the matching point dots, so
        /// each set is drawn in a single colour.
        /// </summary>
        public static readonly Color SegsIn_Color = Color.FromArgb(255, 0, 145);
        public static readonly Color SegsOut_Color = Color.FromArgb(255, 0, 0);

        public static readonly Color RegionsIn_Hatch_Color = Color.FromArgb(255, 0, 145);
        public static readonly Color RegionsIn_Border_Color = RegionsIn_Hatch_Color;

        public static readonly Color RegionsOut_Hatch_Color = Color.FromArgb(255, 0, 0);
        public static readonly Color RegionsOut_Border_Color = RegionsOut_Hatch_Color;

        /// <summary>
        /// Each point entry holds the position, then the fill, text and border colours, in the
        /// order DrawDot takes them.
        /// </summary>
        private readonly List<Tuple<Point3d, Color, Color, Color>> PtsIn;
        private readonly List<Tuple<Point3d, Color, Color, Color>> PtsOut;
        /// <summary>
        /// Segment entries hold the curve, its colour and the thickness passed to DrawCurve.
        /// </summary>
        private readonly List<Tuple<LineCurve, Color, int>> SegsIn;
        private readonly List<Tuple<LineCurve, Color, int>> SegsOut;
        /// <summary>
        /// Region entries hold the border curve, the hatch built from it, the hatch colour, the
        /// border colour and the border thickness, which BuildDomain always sets to 2.
        /// </summary>
        private readonly List<Tuple<Curve, Hatch, Color, Color, int>> RegionsIn;
        private readonly List<Tuple<Curve, Hatch, Color, Color, int>> RegionsOut;
        private BoundingBox BBox;
        public BoundingBox BoundingBox { get { return BBox; } }

        public PainterDomain()
        {
            PtsIn = new List<Tuple<Point3d, Color, Color, Color>>();
            PtsOut = new List<Tuple<Point3d, Color, Color, Color>>();
            SegsIn = new List<Tuple<LineCurve, Color, int>>();
            SegsOut = new List<Tuple<LineCurve, Color, int>>();
            RegionsIn = new List<Tuple<Curve,Hatch, Color, Color, int>>();
            RegionsOut = new List<Tuple<Curve,Hatch, Color, Color, int>>();
            BBox = BoundingBox.Empty;
        }
        /// <summary>
        /// BuildDomain only appends, so this must run between builds or the old items stay in the
        /// lists.
        /// </summary>
        public void Clear()
        {
            PtsIn.Clear();
            PtsOut.Clear();
            SegsIn.Clear();
            SegsOut.Clear();
            RegionsIn.Clear();
            RegionsOut.Clear();
            BBox = BoundingBox.Empty;
        }
        /// <summary>
        /// Resets the painter by delegating to Clear.
        /// </summary>
        public void Init()
        {
            Clear();
        }
        /// <summary>
        /// Draws dots first, then segments, then regions, with each hatch drawn under its border;
        /// every list is drawn in insertion order.
        /// </summary>
        public void Draw(IGH_PreviewArgs args)
        {
            // Dots are drawn always in front; the depth mode is restored once they are drawn.
            var depthMode = args.Display.DepthMode;
            // A dot's text is its index in its own list, so In and Out points are both numbered
            // from 0: 3 In points and 2 Out points are labelled 0, 1, 2 and 0, 1.
            for (int i = 0; i < PtsIn.Count; i++)
            {
                Tuple<Point3d, Color, Color, Color> pt = PtsIn[i];
                args.Display.DepthMode = DepthMode.AlwaysInFront;
                args.Display.DrawDot(new TextDot(Convert.ToString(i), pt.Item1), pt.Item2, pt.Item3, pt.Item4);
            }

            for (int j = 0; j < PtsOut.Count; j++)
            {
                Tuple<Point3d, Color, Color, Color> pt = PtsOut[j];
                args.Display.DepthMode = DepthMode.AlwaysInFront;
                args.Display.DrawDot(new TextDot(Convert.ToString(j), pt.Item1), pt.Item2, pt.Item3, pt.Item4);
            }
            args.Display.DepthMode = depthMode;

            for (int i = 0; i < SegsIn.Count; i++)
            {
                Tuple<LineCurve, Color, int> curve = SegsIn[i];
                args.Display.DrawCurve(curve.Item1, curve.Item2, curve.Item3);
            }

            for (int i = 0; i < SegsOut.Count; i++)
            {
                Tuple<LineCurve, Color, int> curve = SegsOut[i];
                args.Display.DrawCurve(curve.Item1, curve.Item2, curve.Item3);
            }

            for (int i = 0; i < RegionsIn.Count; i++)
            {
                Tuple<Curve, Hatch, Color, Color, int> region = RegionsIn[i];
                // DrawHatch takes the hatch colour and then the boundary colour; the border curve
                // is then drawn over the hatch at the region's thickness.
                args.Display.DrawHatch(region.Item2, region.Item3, region.Item4);
                args.Display.DrawCurve(region.Item1, region.Item4, region.Item5);
            }

            for (int i = 0; i < RegionsOut.Count; i++)
            {
                Tuple<Curve, Hatch, Color, Color, int> region = RegionsOut[i];
                args.Display.DrawHatch(region.Item2, region.Item3, region.Item4);
                args.Display.DrawCurve(region.Item1, region.Item4, region.Item5);
            }
        }

        /// <summary>
        /// Appends ids to obj_ids in the same order as Draw: In dots, Out dots, segments, then a
        /// hatch followed by its border for each region.
        /// </summary>
        public void Bake(RhinoDoc doc, List<Guid> obj_ids)
        {
            // Points are baked as the numbered dots of the preview, regions as hatch and border.
            for (int i = 0; i < PtsIn.Count; i++)
                obj_ids.Add(doc.Objects.AddTextDot(new TextDot(Convert.ToString(i), PtsIn[i].Item1), PainterModel.ColorAttributes(PtsIn[i].Item3)));
            // Baked dots take their text colour (Item3) as the object colour, and their numbering
            // restarts at 0, as in the preview.
            for (int j = 0; j < PtsOut.Count; j++)
                obj_ids.Add(doc.Objects.AddTextDot(new TextDot(Convert.ToString(j), PtsOut[j].Item1), PainterModel.ColorAttributes(PtsOut[j].Item3)));
            foreach (Tuple<LineCurve, Color, int> curve in SegsIn.Concat(SegsOut))
                obj_ids.Add(doc.Objects.AddCurve(curve.Item1, PainterModel.ColorAttributes(curve.Item2)));
            foreach (Tuple<Curve, Hatch, Color, Color, int> region in RegionsIn.Concat(RegionsOut))
            {
                // The hatch gets the hatch colour and its boundary curve gets the border colour,
                // so each region adds two objects.
                obj_ids.Add(doc.Objects.AddHatch(region.Item2, PainterModel.ColorAttributes(region.Item3)));
                obj_ids.Add(doc.Objects.AddCurve(region.Item1, PainterModel.ColorAttributes(region.Item4)));
            }
        }
        /// <summary>
        /// Appends one entry per point, segment and region of the domain without clearing first;
        /// seg_thickness applies to every segment, while region borders are fixed at thickness 2.
        /// </summary>
        public void BuildDomain(Domain domain, int seg_thickness, double hatch_scale, double hatch_rotation)
        {
            foreach(Point3d pt in domain.PointsIn)
            {
                PtsIn.Add(new Tuple<Point3d, Color, Color, Color>(pt, PtsIn_Label_FillColor, PtsIn_Label_TextColor, PtsIn_Label_BorderColor));
            }
            foreach (Point3d pt in domain.PointsOut)
            {
                PtsOut.Add(new Tuple<Point3d, Color, Color, Color>(pt, PtsOut_Label_FillColor, PtsOut_Label_TextColor, PtsOut_Label_BorderColor));
            }
            foreach (LineCurve ln in domain.SegmentsIn)
            {
                SegsIn.Add(new Tuple<LineCurve, Color, int>(ln, SegsIn_Color, seg_thickness));
            }
            foreach (LineCurve ln in domain.SegmentsOut)
            {
                SegsOut.Add(new Tuple<LineCurve, Color, int>(ln, SegsOut_Color, seg_thickness));
            }
            foreach (Curve region in domain.FlatRegionsIn)
            {
                // The pattern index is looked up by name in the active document for each region,
                // not in the document later passed to Bake.
                int hatchNum = RhinoDoc.ActiveDoc.HatchPatterns.Find("Hatch1", true);
                // hatch_rotation is multiplied by π to give radians, so 0.5 gives a 90° rotation
                // and 1 gives 180°; only the first hatch returned by Hatch.Create is kept.
                Hatch hatch = Hatch.Create(region, hatchNum, hatch_rotation * Math.PI, hatch_scale, PainterDomain.Tolerance)[0];
                RegionsIn.Add(new Tuple<Curve, Hatch, Color, Color, int>(region, hatch, RegionsIn_Hatch_Color, RegionsIn_Border_Color, 2));
            }
            foreach (Curve region in domain.FlatRegionsOut)
            {
                int hatchNum = RhinoDoc.ActiveDoc.HatchPatterns.Find("Hatch1", true);
                Hatch hatch = Hatch.Create(region, hatchNum, hatch_rotation * Math.PI, hatch_scale, PainterDomain.Tolerance)[0];
                RegionsOut.Add(new Tuple<Curve, Hatch, Color, Color, int>(region, hatch, RegionsOut_Hatch_Color, RegionsOut_Border_Color, 2));
            }
        }
    }
}
