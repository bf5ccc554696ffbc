/*
 * Turns a model into drawable geometry. It outputs nodes as points or circles, external and
 * internal force lines, and bars split into compression and tension sets. When the component is
 * placed on a canvas with its radius or force-scale input unconnected, it creates and wires a
 * number slider for that input. Each solve reads the model and the optional inputs with their
 * defaults and asks the model for scaled force lines and for node and bar geometry. It then
 * orients any node circles toward the active Rhino view. With a valid mirror plane, every output
 * holds the original geometry followed by its reflection.
 */
using Grasshopper.Kernel;
using LibraGH.Properties;
using LibraLib;
using Rhino;
using Rhino.Geometry;
using System;

using GeometryLib;
using Grasshopper.Kernel.Special;
using System.Drawing;
using Grasshopper.Kernel.Attributes;
using System.Windows.Forms;
using System.Collections.Generic;

namespace LibraGH.Integration;

public class ModelGeometry : BaseComponent
{
    public ModelGeometry() : base(
        "Model Geometry",
        "ModelGeometry",
        "Extract the model geometry",
        ComponentCategory.Model,
        GH_Exposure.quarternary,
        Resources.icon_model_geometry
    )
    { }

    public override void AddedToDocument(GH_Document document)
    {
        // Runs only when nothing feeds the Nodal radius input, so an input that is already wired
        // gets no extra slider.
        if(Params.Input[2].SourceCount == 0)
        {
            // Layout is refreshed first so the input grip pivot read below holds a current
            // position for placing the slider.
            Attributes.ExpireLayout();
            Attributes.PerformLayout();

            var nSlider = new GH_NumberSlider();
            nSlider.CreateAttributes();
            // The false argument adds the slider without triggering an immediate document update.
            document.AddObject(nSlider, false, int.MaxValue);
            Params.Input[2].AddSource(nSlider);
            nSlider.Slider.Minimum = 0;
            nSlider.Slider.Maximum = 3;
            nSlider.Slider.DecimalPlaces = 2;
            // Range 0 to 3 with two decimals, starting at 0.25, so nodes appear as circles of
            // radius 0.25 by default rather than as points.
            nSlider.SetSliderValue((decimal)0.25);
            var point = Params.Input[2].Attributes.Pivot;
            // The offsets place the slider to the left of the input grip and slightly above it.
            nSlider.Attributes.Pivot = new PointF(point.X - 255, point.Y - 10);
        }

        if(Params.Input[3].SourceCount == 0)
        {
            Attributes.ExpireLayout();
            Attributes.PerformLayout();

            var nSlider = new GH_NumberSlider();
            nSlider.CreateAttributes();
            document.AddObject(nSlider, false, int.MaxValue);
            Params.Input[3].AddSource(nSlider);
            nSlider.Slider.Minimum = 0;
            nSlider.Slider.Maximum = 3;
            nSlider.Slider.DecimalPlaces = 1;
            // Force scale slider: range 0 to 3 with one decimal, starting at 1, which matches the
            // input's default value.
            nSlider.SetSliderValue(1);
            var point = Params.Input[3].Attributes.Pivot;
            nSlider.Attributes.Pivot = new PointF(point.X - 246, point.Y - 10);
        }

        base.AddedToDocument(document);
    }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddGenericParameter("Model", "Model", "A model object", GH_ParamAccess.item);
        pManager.AddPlaneParameter("Mirror plane", "MirrorPlane", "The plane to mirror the model", GH_ParamAccess.item);
        pManager.AddNumberParameter("Nodal radius", "NodalRadius", "The circle radius that represents nodes", GH_ParamAccess.item, 0.0);
        pManager.AddNumberParameter("Force scale", "ForceScale", "The scaling factor for the forces", GH_ParamAccess.item, 1.0);

        pManager[1].Optional = true;
        pManager[2].Optional = true;
        pManager[3].Optional = true;

        pManager.Param(0).WireDisplay = GH_ParamWireDisplay.faint;
        pManager.Param(1).WireDisplay = GH_ParamWireDisplay.faint;
        pManager.Param(2).WireDisplay = GH_ParamWireDisplay.faint;
        pManager.Param(3).WireDisplay = GH_ParamWireDisplay.faint;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Nodes", "Nodes", "The nodes of the network as points unless radius larger than 0 is provided", GH_ParamAccess.list);
        pManager.AddCurveParameter("Forces", "ForcesExt", "The network's external forces", GH_ParamAccess.list);
        pManager.AddCurveParameter("Forces", "ForcesInt", "The network's interim forces", GH_ParamAccess.list);
        pManager.AddCurveParameter("Bars in compression", "BarsCompression", "The bar of the network that bear compressive axial forces", GH_ParamAccess.list);
        pManager.AddCurveParameter("Bars in tension", "BarsTension", "The bar of the network that bear tensile axial forces", GH_ParamAccess.list);       
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        Model model;
        if(!GH_Converter.TryGetItem(DA, 0, out model))
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is not valid.");
            return;
        }

        Plane mirrorPlane;
        if (!GH_Converter.TryGetItem(DA, 1, out mirrorPlane))
        {
            // A default Plane fills in for a missing mirror plane; the IsValid test further down
            // decides whether mirroring runs.
            mirrorPlane = new Plane();
        }

        double nodalRadius;
        if(!GH_Converter.TryGetItem(DA, 2, out nodalRadius))
        {
            nodalRadius = 0.0;
        }

        double forceScale;
        if(!GH_Converter.TryGetItem(DA, 3, out forceScale))
        {
            forceScale = 1.0;
        }

        // Nodal radius goes in too, so the force lines start at the node circles.
        var (curveForcesExt, curveForcesInt) = model.GetExteriorInteriorForces(forceScale, nodalRadius);

        // GetNodesBars returns a tuple whose Item1 and Item2 hold the compression and tension bars
        // and whose Item4 holds the node points; Item3 is not used here.
        var tupleNodesBars = model.GetNodesBars();
        var barsCompression = tupleNodesBars.Item1;
        var barsTension = tupleNodesBars.Item2;
        var nodes = tupleNodesBars.Item4;
        var nodesCircles = new List<Circle>();

        // The active Rhino view's camera direction becomes each circle's plane normal, so node
        // circles face the viewer as seen at solve time. They do not follow later camera moves
        // until the component solves again.
        var activeView = RhinoDoc.ActiveDoc.Views.ActiveView;
        activeView.Redraw();
        var viewport = activeView.ActiveViewport;
        Vector3d cameraDirection = viewport.CameraDirection;

        if (nodalRadius > 0.0)
            foreach (var node in nodes)
                nodesCircles.Add(new Circle(new Plane(node, cameraDirection), nodalRadius));

        if (mirrorPlane.IsValid)
        {
            // Each mirror list starts as a copy of the original, and the reflected items are then
            // appended. With 4 nodes, the Nodes output carries 8 entries: the 4 originals followed
            // by their 4 reflections.
            var curveForcesExtMirror  = new List<Curve>(curveForcesExt);
            var curveForcesIntMirror  = new List<Curve>(curveForcesInt);
            var barsCompressionMirror = new List<Curve>(barsCompression);
            var barsTensionMirror     = new List<Curve>(barsTension);
            var nodesMirror           = new List<Point3d>(nodes);
            var nodesCirclesMirror    = new List<Circle>();

            // The plane is converted once into the equation form that each MirrorPt call reflects
            // against.
            double[] mirrorPlaneEquation = Geometry.PlaneAsEquation(mirrorPlane);

            // Each curve is rebuilt as a straight LineCurve between its reflected end points, so
            // only the end points carry over.
            foreach (var item in curveForcesExt)
                curveForcesExtMirror.Add(new LineCurve(Geometry.MirrorPt(item.PointAtStart, mirrorPlaneEquation), Geometry.MirrorPt(item.PointAtEnd, mirrorPlaneEquation)));

            foreach (var item in curveForcesInt)
                curveForcesIntMirror.Add(new LineCurve(Geometry.MirrorPt(item.PointAtStart, mirrorPlaneEquation), Geometry.MirrorPt(item.PointAtEnd, mirrorPlaneEquation)));

            foreach (var item in barsCompression)
                barsCompressionMirror.Add(new LineCurve(Geometry.MirrorPt(item.PointAtStart, mirrorPlaneEquation), Geometry.MirrorPt(item.PointAtEnd, mirrorPlaneEquation)));

            foreach (var item in barsTension)
                barsTensionMirror.Add(new LineCurve(Geometry.MirrorPt(item.PointAtStart, mirrorPlaneEquation), Geometry.MirrorPt(item.PointAtEnd, mirrorPlaneEquation)));

            foreach (var point in nodes)
                nodesMirror.Add(Geometry.MirrorPt(point, mirrorPlaneEquation));

            // Circles are built from nodesMirror, which already holds both originals and
            // reflections, so every node gets a circle oriented to the camera.
            if (nodalRadius > 0.0)
                foreach (var point in nodesMirror)
                    nodesCirclesMirror.Add(new Circle(new Plane(point, cameraDirection), nodalRadius));

            if (nodalRadius > 0.0)
                DA.SetDataList(0, nodesCirclesMirror);
            else 
                DA.SetDataList(0, nodesMirror);

            DA.SetDataList(1, curveForcesExtMirror);
            DA.SetDataList(2, curveForcesIntMirror);
            DA.SetDataList(3, barsCompressionMirror);
            DA.SetDataList(4, barsTensionMirror);
        } 
        else 
        {
            // Without mirroring, a positive radius switches the Nodes output from points to
            // circles; a radius of zero or less yields points.
            if (nodalRadius > 0.0)
                DA.SetDataList(0, nodesCircles);
            else
                DA.SetDataList(0, nodes);

            DA.SetDataList(1, curveForcesExt);
            DA.SetDataList(2, curveForcesInt);
            DA.SetDataList(3, barsCompression);
            DA.SetDataList(4, barsTension);
        }
    }

    public override Guid ComponentGuid => new Guid("95811adb-b196-4087-9f6f-1792819814c5");
}
