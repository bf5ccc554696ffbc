/*
 * Builds the geometry and labels for an eight-axis spider graph on a plane: five concentric rings,
 * eight spokes, a closed polygon of weighted scores, and name and value labels at the outer ring.
 * Each metric is divided by a fixed or derived reference and multiplied by its weight, so a score
 * of 1 reaches the outer ring. Labels come back twice, as Text3d wrapped in TextGoo and as
 * TextEntity, in the same name-then-value order per axis.
 */
using Grasshopper.Kernel.Types;
using LibraLib;
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace LibraGH.Integration
{
    public static class HelpFunctions
    {
        /// <summary>
        /// metrics needs entries 0 to 7 and weights needs 8 entries; shorter arrays throw
        /// IndexOutOfRangeException.
        /// </summary>
        internal static Tuple<Point3d[][], Point3d[][], Point3d[], TextGoo[], List<TextEntity>> BuildSpiderGraph(double[] metrics, double[] weights, Plane plane, double diagonal, double scale, double height, double vertical_distance, double radial_distance)
        {
            // Eight axes at 45° steps; axis j lies at 45°·j, measured from plane.XAxis toward
            // plane.YAxis.
            double angleScale = Rhino.RhinoMath.ToRadians(45.0);
            // Two labels per axis: the name at index 2j and the value at 2j+1.
            TextGoo[] texts = new TextGoo[16];

            // metric for spider graph
            List<TextEntity> metricTextTopo = new List<TextEntity>();
            double[] topoMetric = new double[8];
            var container = new Point3d[5][];

            // Metric Distance
            var metricDist = new Tuple<string, double, double>[8] { 
            new Tuple<string, double, double>("max Length", metrics[5], diagonal),
            new Tuple<string, double, double>("# of intersections", metrics[2], 10), 
            new Tuple<string, double, double>("max Force", metrics[7], 23.5), 
            new Tuple<string, double, double>("static action", metrics[3], 1000),
            new Tuple<string, double, double>("min Length", metrics[4], metrics[5]), 
            new Tuple<string, double, double>("# of bars", metrics[0], 50),
            new Tuple<string, double, double>("min Force", metrics[6], 23.5), 
            new Tuple<string, double, double>("# of nodes", metrics[1], 50)};

            // normalise the metrics
            for (int i = 0; i < 8; i++)
            {
                // A score is the value divided by its reference, times its weight: 25 bars against
                // 50 gives 0.5, and a weight of 2 makes it 1.0, the outer ring. Min length is
                // measured against max length. A zero reference gives infinity or NaN rather than
                // an exception, since this is double division.
                var n = metricDist[i].Item2 / metricDist[i].Item3;
                topoMetric[i] = n * weights[i];
            }
            // produce the necessary points
            for (int i = 1; i < 6; i++)
            {
                // Ring i has radius i·scale and nine points, the ninth repeating the first (cos
                // 360° = 1), so each ring closes; container[4] is the outer ring at 5·scale.
                container[i - 1] = new Point3d[9];
                for (int j = 0; j < 9; j++)
                {
                    container[i - 1][j] = plane.Origin + Math.Cos(angleScale * j) * i * scale * plane.XAxis + Math.Sin(angleScale * j) * i * scale * plane.YAxis;
                    // Labels go only on the outer ring and only at its eight distinct points.
                    if (i == 5 && j < 8)
                    {
                        Vector3d vector = container[i - 1][j] - plane.Origin;

                        // positioning
                        Plane textLocation = new Plane(container[i - 1][j] + vector * radial_distance, plane.XAxis, plane.YAxis);
                        // The label plane sits beyond the ring point by radial_distance times the
                        // radius vector: with scale 2 and radial_distance 0.1, the point lies 10
                        // from the origin and the label 11.
                        Text3d name = new Text3d(metricDist[j].Item1, textLocation, height);
                        // Axes 0, 1 and 7 lie on the +X side and left-align, axes 3 to 5 lie on
                        // the -X side and right-align, and axes 2 and 6 sit on the Y axis and
                        // center, so text grows away from the graph.
                        switch (j)
                        {
                            case 0:
                                name.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Left;
                                break;
                            case 1:
                                name.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Left;
                                break;
                            case 2:
                                name.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Center;
                                break;
                            case 3:
                                name.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Right;
                                break;
                            case 4:
                                name.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Right;
                                break;
                            case 5:
                                name.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Right;
                                break;
                            case 6:
                                name.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Center;
                                break;
                            case 7:
                                name.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Left;
                                break;
                        }
                        var nameBoxCenter = name.BoundingBox.PointAt(0.5, 0.5, 0.5);
                        // The value label is centered under the name, moved along -YAxis by
                        // vertical_distance plus one text height.
                        var numberlocation = new Point3d(nameBoxCenter - plane.YAxis * vertical_distance - plane.YAxis * height);
                        var planeNumber = new Plane(numberlocation, plane.XAxis, plane.YAxis);
                        Text3d metric = new Text3d("{" + metricDist[j].Item2.ToString() + "}", planeNumber, height);
                        metric.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Center;
                        texts[j * 2] = new TextGoo(name);
                        texts[j * 2 + 1] = new TextGoo(metric);
                        // topo text
                        TextEntity nametopo = new TextEntity() { Plane = textLocation, Text = metricDist[j].Item1 };
                        // The TextEntity copies share the planes and strings of the Text3d labels
                        // but get no height or alignment.
                        TextEntity numberTopo = new TextEntity() { Plane = planeNumber, Text = "{" + metricDist[j].Item2.ToString() + "}" };
                        metricTextTopo.Add(nametopo);
                        metricTextTopo.Add(numberTopo);
                    }
                }
            }

            // build the lines
            var lines = new Point3d[8][];
            for (int i = 0; i < 8; i++)
            {
                // Spokes run 5% beyond the outer ring, for example to 10.5 for a ring radius of
                // 10.
                var line = new Vector3d(container[4][i] - plane.Origin) * 1.05;
                lines[i] = new Point3d[2] { plane.Origin, plane.Origin + line };
            }
            // build the polygon
            Point3d[] poly = new Point3d[9];
            for (int i = 0; i < 8; i++)
            {
                // maxDistance is the outer radius; since Plane axes are unit vectors, each vertex
                // lies at score times that radius along its axis.
                var maxDistance = plane.Origin.DistanceTo(container[4][i]);
                var distWeight = topoMetric[i];
                poly[i] = plane.Origin + (Math.Cos(angleScale * i) * maxDistance * distWeight * plane.XAxis + Math.Sin(angleScale * i) * maxDistance * distWeight * plane.YAxis);
                if (i == 7)
                {
                    // The ninth vertex repeats the first so the polyline closes.
                    poly[8] = poly[0];
                }
            }
            // Tuple order is rings, spokes, polygon, Text3d labels, TextEntity labels.
            return new Tuple<Point3d[][], Point3d[][], Point3d[], TextGoo[], List<TextEntity>>(container, lines, poly, texts, metricTextTopo);
        }

    }
}
