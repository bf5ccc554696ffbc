// Stand-in for the host (Grasshopper): parameters, which hold the data of the wires, convert
// what arrives to their own type and may keep persistent (internalized) data.
using System;
using System.Collections.Generic;
using System.Linq;
using GH_IO.Serialization;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public interface IGH_Param : IGH_ActiveObject
    {
        GH_ParamAccess Access { get; set; }
        bool Optional { get; set; }
        GH_ParamWireDisplay WireDisplay { get; set; }
        bool Hidden { get; set; }
        IList<IGH_Param> Sources { get; }
        int SourceCount { get; }
        void AddSource(IGH_Param source);
        void RemoveAllSources();
        GH_Structure<IGH_Goo> VolatileData { get; }
        bool AddVolatileData(GH_Path path, int index, object data);
        void ClearData();

        /// <summary>Fills VolatileData from the sources (converted to the parameter's type).</summary>
        void CollectData();
    }

    public abstract class GH_Param<T> : GH_ActiveObject, IGH_Param where T : class, IGH_Goo
    {
        private readonly List<IGH_Param> sources = new List<IGH_Param>();

        protected GH_Param(GH_InstanceDescription tag) : base(tag) { }

        public GH_ParamAccess Access { get; set; } = GH_ParamAccess.item;
        public bool Optional { get; set; }
        public GH_ParamWireDisplay WireDisplay { get; set; }
        public bool Hidden { get; set; }
        public IList<IGH_Param> Sources => sources.AsReadOnly();
        public int SourceCount => sources.Count;
        public GH_Structure<IGH_Goo> VolatileData { get; } = new GH_Structure<IGH_Goo>();

        /// <summary>The component a parameter belongs to, or the parameter itself.</summary>
        private IGH_ActiveObject TopLevel => Attributes is GH_LinkedParamAttributes linked ? linked.ParentObject : this;

        public override GH_Document OnPingDocument() => Attributes is GH_LinkedParamAttributes linked ? linked.ParentObject.OnPingDocument() : base.OnPingDocument();
        public override void CreateAttributes() => m_attributes = new GH_FloatingParamAttributes(this);

        public void AddSource(IGH_Param source)
        {
            if (source != null && !sources.Contains(source)) sources.Add(source);
        }

        public void RemoveAllSources() => sources.Clear();
        public void ClearData() => VolatileData.Clear();

        /// <summary>The goo of this parameter's type for the data, or null when it does not convert.</summary>
        protected virtual IGH_Goo CastData(object data)
        {
            if (typeof(T) == typeof(IGH_Goo)) return GH_Convert.ToGoo(data);
            if (data is T same) return same;
            var goo = (T)Activator.CreateInstance(typeof(T));
            if (goo.CastFrom(GH_Convert.Unwrap(data)) || goo.CastFrom(data)) return goo;
            return data is IGH_Goo source && source.CastTo(ref goo) ? goo : null;
        }

        public bool AddVolatileData(GH_Path path, int index, object data)
        {
            var goo = data == null ? null : CastData(data);
            if (data != null && goo == null) return false;
            VolatileData.Add(goo, path);
            return true;
        }

        public virtual void CollectData()
        {
            ClearData();
            foreach (var source in sources)
            {
                for (int b = 0; b < source.VolatileData.BranchCount; b++)
                {
                    foreach (var goo in source.VolatileData.Branch(b))
                    {
                        if (!AddVolatileData(source.VolatileData.Path(b), 0, goo))
                            TopLevel.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, $"Data conversion failed from {goo.TypeName} to {typeof(T).Name} ({NickName})");
                    }
                }
            }
        }

        public override void ComputeData()
        {
            ClearRuntimeMessages();
            CollectData();
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetInt32("Access", (int)Access);
            writer.SetBoolean("Optional", Optional);
            writer.SetInt32("WireDisplay", (int)WireDisplay);
            writer.SetBoolean("Hidden", Hidden);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            Access = (GH_ParamAccess)reader.GetInt32("Access");
            Optional = reader.GetBoolean("Optional");
            WireDisplay = (GH_ParamWireDisplay)reader.GetInt32("WireDisplay");
            Hidden = reader.GetBoolean("Hidden");
            return true;
        }
    }

    /// <summary>A parameter that, without sources, supplies its own persistent data, which is
    /// saved with the document.</summary>
    public abstract class GH_PersistentParam<T> : GH_Param<T> where T : class, IGH_Goo
    {
        private static readonly GH_Path Root = new GH_Path(0);

        protected GH_PersistentParam(GH_InstanceDescription tag) : base(tag) { }

        public GH_Structure<T> PersistentData { get; } = new GH_Structure<T>();

        public void SetPersistentData(params object[] values)
        {
            PersistentData.Clear();
            foreach (var value in values)
                if (CastData(value) is T goo) PersistentData.Add(goo, Root);
        }

        /// <summary>Internalises the data: what flows in now becomes persistent and the wires go.</summary>
        public void InternalizeData()
        {
            PersistentData.Clear();
            foreach (var goo in VolatileData.AllData(true))
                if (goo is T item) PersistentData.Add((T)item.Duplicate(), Root);
            RemoveAllSources();
        }

        public override void CollectData()
        {
            if (SourceCount > 0)
            {
                base.CollectData();
                return;
            }
            ClearData();
            foreach (var goo in PersistentData.AllData()) VolatileData.Add(goo, Root);
        }

        protected virtual GH_GetterResult Prompt_Singular(ref T value) => GH_GetterResult.cancel;
        protected virtual GH_GetterResult Prompt_Plural(ref List<T> values) => GH_GetterResult.cancel;

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            var data = PersistentData.AllData(true);
            var chunk = writer.CreateChunk("PersistentData");
            chunk.SetInt32("Count", data.Count);
            for (int i = 0; i < data.Count; i++)
            {
                var item = chunk.CreateChunk("Item", i);
                item.SetString("TypeName", data[i].GetType().AssemblyQualifiedName);
                data[i].Write(item);
            }
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            var chunk = reader.FindChunk("PersistentData");
            if (chunk == null) return true;
            PersistentData.Clear();
            for (int i = 0; i < chunk.GetInt32("Count"); i++)
            {
                var item = chunk.FindChunk("Item", i);
                var goo = (T)Activator.CreateInstance(GH_Convert.FindType(item.GetString("TypeName")));
                goo.Read(item);
                PersistentData.Add(goo, Root);
            }
            return true;
        }
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_GenericObject : GH_PersistentParam<IGH_Goo>
    {
        public Param_GenericObject() : base(new GH_InstanceDescription("Data", "Data", "Contains a collection of generic data", "Params", "Primitive")) { }
    }

    public class Param_Number : GH_PersistentParam<GH_Number>
    {
        public Param_Number() : base(new GH_InstanceDescription("Number", "Num", "Contains a collection of floating point numbers", "Params", "Primitive")) { }
    }

    public class Param_Integer : GH_PersistentParam<GH_Integer>
    {
        public Param_Integer() : base(new GH_InstanceDescription("Integer", "Int", "Contains a collection of integer numbers", "Params", "Primitive")) { }
    }

    public class Param_String : GH_PersistentParam<GH_String>
    {
        public Param_String() : base(new GH_InstanceDescription("Text", "Txt", "Contains a collection of text fragments", "Params", "Primitive")) { }
    }

    public class Param_Boolean : GH_PersistentParam<GH_Boolean>
    {
        public Param_Boolean() : base(new GH_InstanceDescription("Boolean", "Bool", "Contains a collection of boolean values", "Params", "Primitive")) { }
    }

    public class Param_Point : GH_PersistentParam<GH_Point>
    {
        public Param_Point() : base(new GH_InstanceDescription("Point", "Pt", "Contains a collection of three-dimensional points", "Params", "Geometry")) { }
    }

    public class Param_Vector : GH_PersistentParam<GH_Vector>
    {
        public Param_Vector() : base(new GH_InstanceDescription("Vector", "Vec", "Contains a collection of three-dimensional vectors", "Params", "Geometry")) { }
    }

    public class Param_Curve : GH_PersistentParam<GH_Curve>
    {
        public Param_Curve() : base(new GH_InstanceDescription("Curve", "Crv", "Contains a collection of generic curves", "Params", "Geometry")) { }
    }

    public class Param_Line : GH_PersistentParam<GH_Line>
    {
        public Param_Line() : base(new GH_InstanceDescription("Line", "Ln", "Contains a collection of line segments", "Params", "Geometry")) { }
    }

    public class Param_Plane : GH_PersistentParam<GH_Plane>
    {
        public Param_Plane() : base(new GH_InstanceDescription("Plane", "Pln", "Contains a collection of three-dimensional planes", "Params", "Geometry")) { }
    }

    public class Param_Matrix : GH_PersistentParam<GH_Matrix>
    {
        public Param_Matrix() : base(new GH_InstanceDescription("Matrix", "Mat", "Contains a collection of matrices", "Params", "Primitive")) { }
    }
}
