/*
 * Builds the geometry for an eight-axis radar chart on a given plane. Each axis scores one metric
 * as the metric divided by a fixed or derived divisor, multiplied by that axis's weight. It
 * returns five concentric octagon rings, eight spokes, the closed score polygon, and label and
 * value text. The text is returned both as preview objects and as text entities.
 */
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;

namespace LibraGH.Integration {
	public static class SpiderGraph {
		/// <summary>
		/// Both metrics and weights must have at least eight entries. Otherwise the indexing below
		/// throws.
		/// </summary>
		internal static Tuple<Point3d[][], Point3d[][], Point3d[], TextGoo[], List<TextEntity>> BuildSpiderGraph(double[] metrics, double[] weights, Plane plane, double diagonal, double scale, double height, double vertical_distance, double radial_distance) {
			double angle = Math.PI / 4.0;
			var ts = new TextGoo[16];
			var text_entities = new List<TextEntity>();
			var nw = new double[8];

			Point3d[][] grid = new Point3d[5][];

			// Each tuple holds the axis label, the raw metric and its divisor. Tuple order sets
			// which axis angle each metric takes: entry d sits at d × 45°.
			var tups = new[] {
				  new Tuple<string,double,double>("max Length",		metrics[5], diagonal),
				  new Tuple<string,double,double>("# of intersections",				metrics[2], 10.0),
				  new Tuple<string,double,double>("max Force",								metrics[7], 23.5),
				  new Tuple<string,double,double>("static action",						metrics[3], 1000.0),
				  new Tuple<string,double,double>("min Length",		metrics[4], metrics[5]),
				  new Tuple<string,double,double>("# of bars",									metrics[0], 50.0),
				  new Tuple<string,double,double>("min Force",								metrics[6], 23.5),
				  new Tuple<string,double,double>("# of nodes",						metrics[1], 50.0 ),
				 };

			for (int d = 0; d < 8; d++) {
				// The "min Length" divisor is the max-length metric, so that ratio is min over
				// max. A weight of 1 with a ratio of 1 puts the score on the outer ring.
				var ratio = tups[d].Item2 / tups[d].Item3;
				nw[d] = ratio * weights[d];
			}

			// Ring i has radius i × scale. Each ring gets nine points, where j = 8 lands back on
			// angle 0 and closes the octagon.
			for (int i = 1; i < 6; i++) {
				grid[i - 1] = new Point3d[9];
				for (int j = 0; j < 9; j++) {
					grid[i - 1][j] = plane.Origin + Math.Cos(angle * j) * i * scale * plane.XAxis + Math.Sin(angle * j) * i * scale * plane.YAxis;

					// Only the outer ring gets labels. The check on j skips the closing duplicate.
					if (i == 5 && j < 8) {
						var vector = grid[i - 1][j] - plane.Origin;
						// Pushes the label outward along the spoke, to (1 + radial_distance) times
						// the ring radius.
						var data_plane = new Plane(grid[i - 1][j] + vector * radial_distance, plane.XAxis, plane.YAxis);
						var text_3d = new Rhino.Display.Text3d(tups[j].Item1, data_plane, height);
						// Labels on the right half are left-aligned and those on the left half
						// right-aligned. The top and bottom labels are centered, so text grows
						// away from the chart.
						switch (j) {
						case 0: text_3d.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Left; break;
						case 1: text_3d.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Left; break;
						case 2: text_3d.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Center; break;
						case 3: text_3d.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Right; break;
						case 4: text_3d.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Right; break;
						case 5: text_3d.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Right; break;
						case 6: text_3d.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Center; break;
						case 7: text_3d.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Left; break;
						}
						var p = text_3d.BoundingBox.PointAt(0.5, 0.5, 0.5);
						// Places the value text under the label's centre, offset by
						// vertical_distance plus one text height along the plane's negative Y
						// axis.
						var po = new Point3d(p - plane.YAxis * vertical_distance - (plane.YAxis * height));
						var data_plane2 = new Plane(po, plane.XAxis, plane.YAxis);
						var text_3d_n = new Rhino.Display.Text3d("{" + tups[j].Item2 + "}", data_plane2, height);
						text_3d_n.HorizontalAlignment = Rhino.DocObjects.TextHorizontalAlignment.Center;
						// Label and value share slots 2j and 2j + 1, which is why the array holds
						// 16 entries.
						ts[j * 2] = new TextGoo(text_3d);
						ts[j * 2 + 1] = new TextGoo(text_3d_n);
						// These entities reuse the same planes but get no alignment settings.
						var t = new TextEntity() { Plane = data_plane, Text = tups[j].Item1 };
						var t2 = new TextEntity() { Plane = data_plane2, Text = "{" + tups[j].Item2 + "}" };
						text_entities.Add(t);
						text_entities.Add(t2);

					}
				}
			}

			Point3d[][] center_lines = new Point3d[8][];

			for (int i = 0; i < 8; i++) {
				// Spokes run 5% past the outer ring.
				var vector = new Vector3d(grid[4][i] - plane.Origin) * 1.05;
				center_lines[i] = new Point3d[] { plane.Origin, plane.Origin + vector };
			}

			Point3d[] scores = new Point3d[9];
			for (int i = 0; i < 8; i++) {
				var distance = plane.Origin.DistanceTo(grid[4][i]);
				var score = nw[i];
				// Example: 25 bars against the divisor of 50 with weight 1 gives a score of 0.5.
				// That point sits halfway out on the 225° spoke.
				scores[i] = plane.Origin + Math.Cos(angle * i) * distance * score * plane.XAxis + Math.Sin(angle * i) * distance * score * plane.YAxis;
				// Copying the first point to the end closes the polygon.
				if (i == 7) scores[8] = scores[0];
			}

			return new Tuple<Point3d[][], Point3d[][], Point3d[], TextGoo[], List<TextEntity>>(grid, center_lines, scores, ts, text_entities);
		}
	}
}
