/*
 * Exposes a model as a graph for inspection. The outputs are node points, per-node values, edge
 * lines and weights, four connectivity trees, and the adjacency, incidence, degree and Laplacian
 * data both as matrices and as text. A Graph is built once from the input Model, and every output
 * is read from it in a single solve. The adjacency and degree matrices are computed once and
 * reused for both Laplacian outputs. The list taken from ConnectedNN feeds both an output and the
 * degree calculations. An unreadable model input stops the solve with an error before any output
 * is set.
 */
using Grasshopper;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using LibraGH.Properties;
using LibraLib;
using System;
using System.Linq;

namespace LibraGH.Integration;

public class ModelAsNetwork : BaseComponent
{
    public ModelAsNetwork() : base(
        "Model Network", 
        "ModelNetwork",
        "The model properties as a network",
        ComponentCategory.Model,
        GH_Exposure.quarternary,
        Resources.icon_question
    )
    { }

    protected override void RegisterInputParams(GH_InputParamManager pManager)
    {
        pManager.AddGenericParameter("Model", "Model", "A model object", GH_ParamAccess.item);
        pManager.Param(0).WireDisplay = GH_ParamWireDisplay.faint;
    }

    protected override void RegisterOutputParams(GH_OutputParamManager pManager)
    {
        pManager.AddGenericParameter("Nodes", "Nodes", "The nodal coordinate of the graph", GH_ParamAccess.list);
        pManager.AddIntegerParameter("Valency", "Valency", "The nodes valency (number of edges connected)", GH_ParamAccess.list);
        pManager.AddLineParameter("Edges", "Edges", "The edges of the graph", GH_ParamAccess.list);
        pManager.AddNumberParameter("EdgeWeights", "EdgeWeights", "The weights of the edges", GH_ParamAccess.list);
        pManager.AddIntegerParameter("N-N", "N-N", "Node-to-Node connectivity", GH_ParamAccess.tree);
        pManager.AddIntegerParameter("N-E", "N-E", "Node-to-Edge connectivity", GH_ParamAccess.tree);
        pManager.AddIntegerParameter("E-E", "E-E", "Edge-to-Edge connectivity", GH_ParamAccess.tree);
        pManager.AddIntegerParameter("E-N", "E-N", "Edge-to-Node connectivity", GH_ParamAccess.tree);
        pManager.AddMatrixParameter("Adjacency matrix", "AdjacencyMatrix", "The model adjacency matrix", GH_ParamAccess.item);
        pManager.AddMatrixParameter("Incidency matrix", "IncidencyMatrix", "The model incidency matrix", GH_ParamAccess.item);        
        pManager.AddMatrixParameter("Degree matrix", "DegreeMatrix", "The model degree matrix", GH_ParamAccess.item);
        pManager.AddMatrixParameter("Laplacian matrix", "LaplacianMatrix", "The model laplacian matrix", GH_ParamAccess.item);
        pManager.AddTextParameter("Adjacency", "AdjacencyText", "The model adjacency as text", GH_ParamAccess.item);
        pManager.AddTextParameter("Incidency", "IncidencyText", "The model incidency as text", GH_ParamAccess.item);
        pManager.AddTextParameter("Degree", "DegreeText", "The model degree as text", GH_ParamAccess.item);
        pManager.AddTextParameter("Laplacian", "LaplacianText", "The model laplacian as text", GH_ParamAccess.item);

        // Hiding outputs 0 and 2 keeps the node and edge geometry out of the Rhino viewport
        // preview while still passing it downstream.
        pManager.HideParameter(0);
        pManager.HideParameter(2);
    }

    protected override void SolveInstance(IGH_DataAccess DA)
    {
        if (!GH_Converter.TryGetItem(DA, 0, out Model model))
        {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The model input is not valid.");
            return;
        }

        var graph = new Graph(model);

        var bars = graph.Bars();

        // ConnectedNN returns a pair: Item1 is the node-to-node tree data and Item2 is the
        // per-node list used below.
        var tupleNN = graph.ConnectedNN();
        var NE = graph.ConnectedNE();
        var tupleEE = graph.ConnectedEE();
        // Turned into a list once so the same values can be sent to the Valency output and handed
        // to both degree calls.
        var weights = tupleNN.Item2.ToList();

        var A = graph.AdjacencyMatrix();
        // A and D are kept in locals because the Laplacian matrix and its text form are both built
        // from this same pair.
        var D = graph.DegreeMatrix(weights);

        var nodes = graph.Nodes().ToList();
        DA.SetDataList(0, nodes);
        DA.SetDataList(1, weights);
        // Bars returns lines in Item1 and their weights in Item2, routed to the Edges and
        // EdgeWeights outputs.
        DA.SetDataList(2, bars.Item1.ToList());
        DA.SetDataList(3, bars.Item2.ToList());
        DA.SetDataTree(4, GH_Converter.ToDataTree(tupleNN.Item1));
        DA.SetDataTree(5, GH_Converter.ToDataTree(NE));
        DA.SetDataTree(6, GH_Converter.ToDataTree(tupleEE.Item1));
        // ConnectedEE also returns a pair; its Item2 fills the Edge-to-Node output.
        DA.SetDataTree(7, GH_Converter.ToDataTree(tupleEE.Item2));
        DA.SetData(8, A);
        DA.SetData(9, graph.IncidencyMatrix());
        DA.SetData(10, D);
        DA.SetData(11, graph.LaplacianMatrix(A, D));
        DA.SetData(12, graph.Adjacency());
        DA.SetData(13, graph.Incidency());
        DA.SetData(14, graph.DegreeM(weights));
        DA.SetData(15, graph.LaplacianM(A, D));
    }

    public override Guid ComponentGuid => new Guid("03565165-D1A3-48ED-95ED-B9E0D4E07A77");
}
