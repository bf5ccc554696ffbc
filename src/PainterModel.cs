/*
 * Turns a LibraLib model's bars, forces and nodes into preview lists of lines, arrowheads and text
 * dots, with each bar coloured by whether it is in compression. Builder methods append to these
 * lists, and BuildBar and BuildForce also grow a shared bounding box from their lines. BuildModel
 * drives the builders over the whole model, with flags that choose which labels to add. Draw
 * renders the lists in a fixed order with labels last, and Bake copies everything except the
 * arrowheads into a Rhino document. Clear or Init resets the lists and the box before a rebuild.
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

using GeometryLib;
namespace LibraGH.Integration
{

    public class PainterModel : IPainter
    {
        /// <summary>
        /// Black, used for the text and border of magnitude labels.
        /// </summary>
        public static readonly Color Standard_Color = Color.FromArgb(0, 0, 0);

        /// <summary>
        /// Bar.IsInCompression chooses between these two colours; both thicknesses are 5, so
        /// compression and tension bars differ only in colour.
        /// </summary>
        public static readonly Color Compression_Color = Color.FromArgb(5, 174, 225);
        public static readonly int Compression_Thickness = 5;

        public static readonly Color Tension_Color = Color.FromArgb(228, 77, 7);
        public static readonly int Tension_Thickness = 5;

        /// <summary>
        /// Replaces the colour of a highlighted bar or force and becomes the fill of a highlighted
        /// node label.
        /// </summary>
        public static readonly Color Highlight_Color = Color.FromArgb(0, 0, 0);

        public static readonly Color Force_Color = Color.FromArgb(066, 190, 25);
        /// <summary>
        /// Passed to DrawArrowHead as the screen size, with a relative size of 0.
        /// </summary>
        public static readonly double Force_ArrowSize = 40.0;
        public static readonly int Force_Thickness = 4;
        
        public static readonly int Label_TextHeight = 20;
        public static readonly Color Label_TextColor = Color.FromArgb(0, 0, 0);
        public static readonly Color Label_BorderColor = Color.FromArgb(0, 0, 0);

        /// <summary>
        /// The only colour held per instance rather than statically; it fills node labels and id
        /// labels.
        /// </summary>
        public Color Label_FillColor = Color.FromArgb(255, 255, 255);

        public static readonly Color Face_Label_FillColor = Color.Transparent;
        public static readonly Color Face_Label_BorderColor = Color.FromArgb(0xFE, 0xff, 0xff, 0xff);
        public static readonly Color Face_FillColor = Color.FromArgb(0x96, 0xff, 0xff, 0xff);
        
        public static readonly double SagRatio_Topo_Edge = 0.30;
        public static readonly double TopoEdgeAngle = 5.0;

        private readonly List<Tuple<Mesh, Color>> Faces;
        private readonly List<Tuple<Line, Color, int>> Lines;
        private readonly List<Tuple<Arc, Color, int>> Arcs;
        /// <summary>
        /// Arrow entries hold the tip point, direction, colour, screen size and relative size, in
        /// the order DrawArrowHead takes them.
        /// </summary>
        private readonly List<Tuple<Point3d, Vector3d, Color,double,double>> Arrows;
        /// <summary>
        /// Label entries hold the dot, then the fill, text and border colours, in the order DrawDot
        /// takes them.
        /// </summary>
        private readonly List<Tuple<TextDot, Color, Color, Color>> Labels;
        /// <summary>
        /// Grown only by BuildBar and BuildForce, so labels never enlarge it.
        /// </summary>
        private BoundingBox BBox;
        public BoundingBox BoundingBox { get { return BBox; } }
        
        public PainterModel()
        {
            Faces = new List<Tuple<Mesh, Color>>();
            Lines = new List<Tuple<Line, Color, int>>();
            Arrows = new List<Tuple<Point3d, Vector3d, Color, double, double>>();
            Arcs = new List<Tuple<Arc, Color, int>>();
            Labels = new List<Tuple<TextDot, Color, Color, Color>>();
            BBox = BoundingBox.Empty;
        }

        /// <summary>
        /// The builders only append, so without this step the next build is stacked on top of the
        /// old one.
        /// </summary>
        public void Clear() 
        { 
            Faces.Clear(); 
            Lines.Clear();
            Arrows.Clear();
            Arcs.Clear();
            Labels.Clear(); 
            BBox = BoundingBox.Empty;
        }
        
        public void Init() 
        { 
            Clear(); 
        }
        public void Draw(IGH_PreviewArgs args) 
        {
            // Each mesh is drawn twice: first with its false colours, then shaded with a material
            // whose diffuse colour is the entry's colour.
            foreach (Tuple<Mesh,Color> msh in Faces)
            {
                args.Display.DrawMeshFalseColors(msh.Item1);

                DisplayMaterial mt = new DisplayMaterial() { Diffuse = msh.Item2 };
                args.Display.DrawMeshShaded(msh.Item1, mt);
            }

            foreach (Tuple<Line, Color, int> ln in Lines)
            {
                args.Display.DrawLine(ln.Item1, ln.Item2,ln.Item3);
            }

            foreach (Tuple<Arc, Color, int> arc in Arcs)
            {
                args.Display.DrawArc(arc.Item1, arc.Item2,arc.Item3);
            }

            foreach (Tuple<Point3d, Vector3d, Color, double, double> arrw in Arrows)
            {
                args.Display.DrawArrowHead(arrw.Item1, arrw.Item2, arrw.Item3, arrw.Item4, arrw.Item5);
            }
            
            // Labels are drawn last and always in front, so they stay visible over the lines and
            // arrows; the depth mode is then restored for the previews drawn afterwards.
            var depthMode = args.Display.DepthMode;
            foreach (Tuple<TextDot,Color,Color,Color> lbl in Labels)
            {
                args.Display.DepthMode = DepthMode.AlwaysInFront;
                args.Display.DrawDot(lbl.Item1, lbl.Item2, lbl.Item3, lbl.Item4);
            }
            args.Display.DepthMode = depthMode;
        }

        /// <summary>
        /// Appends ids in the order faces, lines, arcs, labels; force lines are baked as plain
        /// lines, and their arrowheads are dropped.
        /// </summary>
        public void Bake(RhinoDoc doc, List<Guid> obj_ids)
        {
            // Each item keeps its preview colour; arrowheads exist only in the preview.
            foreach (Tuple<Mesh, Color> msh in Faces)
                obj_ids.Add(doc.Objects.AddMesh(msh.Item1, ColorAttributes(msh.Item2)));
            foreach (Tuple<Line, Color, int> ln in Lines)
                obj_ids.Add(doc.Objects.AddLine(ln.Item1, ColorAttributes(ln.Item2)));
            foreach (Tuple<Arc, Color, int> arc in Arcs)
                obj_ids.Add(doc.Objects.AddArc(arc.Item1, ColorAttributes(arc.Item2)));
            // Baked labels take their text colour (Item3) as the object colour.
            foreach (Tuple<TextDot, Color, Color, Color> lbl in Labels)
                obj_ids.Add(doc.Objects.AddTextDot(lbl.Item1, ColorAttributes(lbl.Item3)));
        }

        #region Builders
        /// <summary>
        /// Adds the line from the bar's start node to its end node; highlight changes only the
        /// colour, and the thickness still follows compression or tension.
        /// </summary>
        public void BuildBar(Bar bar, bool highlight = false)
        {
            Line line = new Line(bar.StartNode.Coord, bar.EndNode.Coord);
            Color color = highlight ? Highlight_Color : (bar.IsInCompression ? Compression_Color : Tension_Color);
            int thick = bar.IsInCompression ? Compression_Thickness : Tension_Thickness;
            Lines.Add(new Tuple<Line, Color, int>(line, color,thick));
            // Union on the field grows the stored box in place, so after BuildModel it covers
            // every bar line and force line.
            BBox.Union(line.BoundingBox);
        }
        /// <summary>
        /// The label's text and border take the bar's colour, and its fill comes from
        /// Label_FillColor.
        /// </summary>
        public void BuildBarId(int id,Bar bar)
        {
            Color color = bar.IsInCompression ? Compression_Color : Tension_Color;
            _buildIdLabel(Convert.ToString(id), bar.MidPoint, color, color);
        }
        /// <summary>
        /// Puts the magnitude at the bar's midpoint on a fill of the bar's colour, with black text
        /// and border; the text is the result of AlgebraRoutines.Round called with 2.
        /// </summary>
        public void BuildBarMagni(Bar bar)
        {
            Color color = bar.IsInCompression ? Compression_Color : Tension_Color;
            _buildForceMagniLabel(AlgebraRoutines.Round(bar.ForceMagnitude, 2).ToString(), bar.MidPoint, color, Standard_Color, Standard_Color);
        }
        /// <summary>
        /// The line always ends at the arrow tip. A pushing force ends at the anchor and starts
        /// Magnitude×Direction behind it; otherwise it starts at the anchor. For anchor (0,0,0),
        /// magnitude 2 and direction (1,0,0), pushing gives (-2,0,0)→(0,0,0) and pulling gives
        /// (0,0,0)→(2,0,0).
        /// </summary>
        public void BuildForce(Force force, bool highlight = false)
        {
            Point3d pt_load, pt_sup;
            if (force.IsPushing)
            {
                pt_sup = force.AnchorPoint - (force.Magnitude * force.Direction);
                pt_load = force.AnchorPoint;
            }
            else
            {
                pt_sup = force.AnchorPoint;
                pt_load = force.AnchorPoint + (force.Magnitude * force.Direction);
            }

            Line line = new Line(pt_sup, pt_load);
            // The arrowhead sits at pt_load and points along the scaled direction, away from
            // pt_sup, in both cases.
            Vector3d dir = force.Magnitude * force.Direction;

            Color color = highlight ? Highlight_Color : Force_Color;
            Arrows.Add(new Tuple<Point3d, Vector3d, Color,double,double>(pt_load, dir, color, Force_ArrowSize, 0.0));
            Lines.Add(new Tuple<Line, Color, int>(line, color, Force_Thickness));
            
            BBox.Union(line.BoundingBox);
        }
        /// <summary>
        /// Force id labels use Force_Color for text and border, and Label_FillColor for the fill.
        /// </summary>
        public void BuildForceId(int id, Force force)
        {
            _buildIdLabel(Convert.ToString(id), force.MidPoint, Force_Color, Force_Color);
        }

        public void BuildSelectedNode(Node node, bool highlight=false)
        {
            BuildNode(node.Name, node.Coord, highlight);
        }
        public void BuildNode(string name, Point3d pt, bool highlight = false)
        {
            // Highlighting swaps the label's fill and text colours and leaves the border black.
            Color color = highlight ? Highlight_Color : Label_FillColor;
            Labels.Add(new Tuple<TextDot, Color, Color, Color>(new TextDot(name, pt), color, highlight ? Label_FillColor : Label_TextColor, Label_BorderColor));
        }
        /// <summary>
        /// Adds every bar, then every force, then the optional force and node labels; nothing is
        /// cleared first.
        /// </summary>
        public void BuildModel(LibraLib.Model model, bool show_node_labels = true, bool show_force_labels = false, bool show_bar_labels = false, bool show_magni_labels = false)
        {
            // i grows only when bar labels are shown, so bar ids run 0, 1, 2… in model.Bars order.
            int i = 0;
            foreach (Bar bar in model.Bars)
            {
                BuildBar(bar);
                // With both flags on, each bar's magnitude label is added before its id label, and
                // both sit at the bar's midpoint.
                if (show_magni_labels) { BuildBarMagni(bar); }
                if (show_bar_labels)
                {
                    BuildBarId(i,bar);
                    i++;
                }
            }

            foreach (Force force in model.Forces)
            {
                BuildForce(force);
            }
            if (show_force_labels)
            {
                int j = 0;
                // Force ids count positions in model.Temp, not the stored index, so Temp entries 4
                // and 7 are labelled 0 and 1.
                foreach (int ind in model.Temp)
                {
                    BuildForceId(j, model.GetForce(ind));
                    j++;
                }
            }

            if (show_node_labels)
            {
                // Node labels are added last, so they follow the bar and force labels in Labels
                // and when baked.
                foreach (Node node in model.Nodes)
                {
                    BuildSelectedNode(node);
                }
            }
        }
        #endregion

        #region Utils
        /// <summary>
        /// ColorFromObject makes Rhino show ObjectColor instead of the layer colour;
        /// PainterDomain's Bake also relies on this.
        /// </summary>
        internal static ObjectAttributes ColorAttributes(Color color)
        {
            return new ObjectAttributes { ColorSource = ObjectColorSource.ColorFromObject, ObjectColor = color };
        }
        /// <summary>
        /// Delegates to _buildForceMagniLabel, using the painter's Label_FillColor as the fill.
        /// </summary>
        public void _buildIdLabel(string name, Point3d pt, Color LabelTextColor, Color LabelBorderColor)
        {
            _buildForceMagniLabel(name, pt, Label_FillColor, LabelTextColor, LabelBorderColor);
        }
        public void _buildForceMagniLabel(string value, Point3d pt, Color LabelFillColor, Color LabelTextColor, Color LabelBorderColor)
        {
            Labels.Add(new Tuple<TextDot, Color, Color, Color>(new TextDot(value, pt), LabelFillColor, LabelTextColor, LabelBorderColor));
        }
        #endregion
    }
}
