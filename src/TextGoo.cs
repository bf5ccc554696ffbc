/*
 * Wraps a Text3d as Grasshopper goo so it can flow through wires and preview. It draws the text as
 * wires in the preview colour and draws no meshes. Its clipping box is the text's bounding box, or
 * an empty box when there is no text; without text it is invalid and shows as "<null>".
 */
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;

namespace LibraGH.Integration
{
    /// <summary>
    /// Goo around a Text3d; as preview data it draws the text in the viewport.
    /// </summary>
    public class TextGoo : GH_Goo<Text3d>, IGH_PreviewData
    {
        public TextGoo() { }
        public TextGoo(Text3d text) : base(text) { }

        public override bool IsValid => Value != null;
        public override string TypeName => "Text";
        public override string TypeDescription => "A text in 3D space";
        public override IGH_Goo Duplicate() => new TextGoo(Value);
        public override string ToString() => Value?.Text ?? "<null>";

        public BoundingBox ClippingBox => Value?.BoundingBox ?? BoundingBox.Empty;

        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (Value != null) args.Pipeline.Draw3dText(Value, args.Color);
        }

        public void DrawViewportMeshes(GH_PreviewMeshArgs args) { }
    }
}
