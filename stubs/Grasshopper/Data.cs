// Stand-in for the host (Grasshopper): data trees, lists of items kept per branch path.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    /// <summary>The address of a branch, e.g. {0;2}.</summary>
    public class GH_Path
    {
        public GH_Path(params int[] indices) { Indices = indices.ToArray(); }
        public int[] Indices { get; }
        public int Length => Indices.Length;
        public int this[int index] => Indices[index];
        public override bool Equals(object obj) => obj is GH_Path other && Indices.SequenceEqual(other.Indices);
        public override int GetHashCode() => Indices.Aggregate(17, (h, i) => h * 31 + i);
        public override string ToString() => "{" + string.Join(";", Indices) + "}";
    }

    /// <summary>A tree of goo, as parameters hold their data.</summary>
    public class GH_Structure<T> : DataTree<T> where T : IGH_Goo
    {
        public void Append(T data, GH_Path path) => Add(data, path);
        public List<T> AllData(bool skipNulls) => AllData().Where(x => !skipNulls || x != null).ToList();
    }
}

namespace Grasshopper
{
    public interface IGH_DataTree
    {
        int BranchCount { get; }
        GH_Path Path(int index);
        IList Branch(int index);
    }

    public class DataTree<T> : IGH_DataTree
    {
        /// <summary>
        /// Branches stay in the order they were first added. Grasshopper keeps a tree's paths
        /// sorted, so Path(i) can give a different branch for the same data.
        /// </summary>
        private readonly List<GH_Path> paths = new List<GH_Path>();
        private readonly List<List<T>> branches = new List<List<T>>();

        public int BranchCount => paths.Count;
        public int DataCount => branches.Sum(b => b.Count);
        public GH_Path Path(int index) => paths[index];
        public List<T> Branch(int index) => branches[index];
        public List<T> Branch(GH_Path path) => paths.IndexOf(path) is int i && i >= 0 ? branches[i] : null;
        IList IGH_DataTree.Branch(int index) => branches[index];

        public List<T> EnsurePath(GH_Path path)
        {
            var branch = Branch(path);
            if (branch != null) return branch;
            paths.Add(path);
            branches.Add(branch = new List<T>());
            return branch;
        }

        public void Add(T data, GH_Path path) => EnsurePath(path).Add(data);
        public void AddRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);
        public List<T> AllData() => branches.SelectMany(b => b).ToList();

        public void Clear()
        {
            paths.Clear();
            branches.Clear();
        }

        public override string ToString() => $"Tree ({BranchCount} branches, {DataCount} items)";
    }
}
