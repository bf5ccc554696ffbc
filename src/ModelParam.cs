/*
 * Defines a persistent Grasshopper parameter holding ModelGoo items, listed under LibraGH, Model,
 * so a model can be stored inside the document. Its prompts accept the plural case without
 * changing the values and cancel the singular case.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using LibraLib;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Attributes;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using LibraGH.Properties;

namespace LibraGH.Integration
{
  public class ModelParam : GH_PersistentParam<ModelGoo>
  {

    public ModelParam() : base(new GH_InstanceDescription("Internalize Model", "InternalizeModel", "Model as an internalized parameter", "LibraGH", "Model")) { }

    protected override System.Drawing.Bitmap Icon => Resources.icon_model_param;

    public override GH_Exposure Exposure => GH_Exposure.primary;

    public override Guid ComponentGuid => new Guid("4D3E5012-FA0E-4BCE-8F95-0EEF9DFA22C4");

    protected override GH_GetterResult Prompt_Plural(ref List<ModelGoo> values) => GH_GetterResult.accept;

    protected override GH_GetterResult Prompt_Singular(ref ModelGoo value) => GH_GetterResult.cancel;

  }

}
