/*
 * Contract for objects that set up, clear, preview-draw and bake geometry into a Rhino document,
 * exposing their bounding box.
 */
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;

using Grasshopper;
using Grasshopper.Kernel;

namespace LibraGH.Integration {
	public interface IPainter {
		BoundingBox BoundingBox { get; }
		void Init();
		void Clear();
		void Draw(IGH_PreviewArgs args);
		void Bake(RhinoDoc doc, List<System.Guid> obj_ids);
	}
}
