// Stands in for Grasshopper: data trees, paths and the two plain goo types data sources hold.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Grasshopper.Kernel.Types
{
    /// <summary>One item of data flowing along a wire.</summary>
    public interface IGH_Goo
    {
        /// <summary>
        /// Only TypeName is declared here, while Grasshopper's IGH_Goo also carries members such as
        /// IsValid, Duplicate and the casting calls.
        /// </summary>
        string TypeName { get; }
    }

    public class GH_Number : IGH_Goo
    {
        public GH_Number(double value) { Value = value; }
        public double Value { get; set; }
        public string TypeName => "Number";
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }

    public class GH_String : IGH_Goo
    {
        public GH_String(string value) { Value = value; }
        public string Value { get; set; }
        public string TypeName => "Text";
        public override string ToString() => Value ?? string.Empty;
    }
}

namespace Grasshopper.Kernel.Data
{
    using Grasshopper.Kernel.Types;

    /// <summary>The address of one branch of a tree, such as {0;1}.</summary>
    public sealed class GH_Path : IEquatable<GH_Path>
    {
        public GH_Path(params int[] indices) { Indices = indices == null || indices.Length == 0 ? new[] { 0 } : (int[])indices.Clone(); }

        public int[] Indices { get; }

        public bool Equals(GH_Path other) => other != null && Indices.SequenceEqual(other.Indices);
        public override bool Equals(object obj) => Equals(obj as GH_Path);
        public override int GetHashCode() => Indices.Aggregate(17, (h, i) => h * 31 + i);
        public override string ToString() => "{" + string.Join(";", Indices) + "}";

        public static GH_Path Parse(string text)
            => new GH_Path(text.Trim('{', '}').Split(';').Select(s => int.Parse(s, CultureInfo.InvariantCulture)).ToArray());
    }

    public interface IGH_Structure
    {
        bool IsEmpty { get; }
        int DataCount { get; }
        IList<GH_Path> Paths { get; }
        IList get_Branch(GH_Path path);
    }

    /// <summary>A tree of items: branches in the order they were first appended.</summary>
    public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        private readonly List<GH_Path> _paths = new List<GH_Path>();
        private readonly Dictionary<GH_Path, List<T>> _branches = new Dictionary<GH_Path, List<T>>();

        public bool IsEmpty => DataCount == 0;
        public int DataCount => _branches.Values.Sum(b => b.Count);
        public IList<GH_Path> Paths => _paths.AsReadOnly();

        public List<T> get_Branch(GH_Path path) => _branches.TryGetValue(path, out var branch) ? branch : null;
        IList IGH_Structure.get_Branch(GH_Path path) => get_Branch(path);

        public List<T> EnsurePath(GH_Path path)
        {
            if (!_branches.TryGetValue(path, out var branch))
            {
                _paths.Add(path);
                _branches[path] = branch = new List<T>();
            }
            return branch;
        }

        public void Append(T item, GH_Path path) => EnsurePath(path).Add(item);
        public void AppendRange(IEnumerable<T> items, GH_Path path) => EnsurePath(path).AddRange(items);
    }
}
