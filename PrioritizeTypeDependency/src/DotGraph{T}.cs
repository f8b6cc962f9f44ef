using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrioritizeTypeDependency
{
    // This class API is not a complete digraph structure.
    // The only thing this can do right now are:
    // 1. Add Nodes
    // 2. Get Nodes
    // 3. Create string representation of Digraph
    // 4. Embed Path to dll for the digraph
    // The part that is not done is adding edges and getting Edges.
    // Outgoing edges are added through the DotNode<T> class API instead.
    internal class DotGraph<T>
    {
        private static readonly string Newline = "\n";

        public string DllPath { get; set; }

        private Dictionary<T, DotNode<T>> ValueToNode = new Dictionary<T, DotNode<T>>();

        public string Label;

        public DotGraph(string label)
        {
            Label = label;
        }

        public DotNode<T> AddNode(T value)
        {
            DotNode<T> createdNode = new DotNode<T>(value);
            // Dictionary.Add throws ArgumentException on a duplicate value, so each value can be
            // added only once; check ContainsNode first.
            ValueToNode.Add(value, createdNode);
            return createdNode;
        }

        public override string ToString()
        {
            StringBuilder dotBuilder = new StringBuilder();
            // The label is written between quotes unescaped, so a label containing a quote breaks
            // the DOT output.
            dotBuilder.Append("digraph \"" + Label + "\"{" + Newline);
            dotBuilder.Append("// Path: " + DllPath + Newline);
            foreach (DotNode<T> node in ValueToNode.Values)
            {
                // Nodes with no outgoing edges write no line, so an isolated node does not appear
                // in the output at all.
                foreach (var outEdgeNode in node.OutgoingEdges)
                {
                    var source = node.Value?.ToString();
                    // The target uses DotNode.ToString, which appends the ArtifactId in
                    // parentheses, while the source uses the bare value; the same node can print
                    // two different names.
                    var target = outEdgeNode?.ToString();
                    dotBuilder.Append("\"" + source + "\"\t->" + "\"" + target + "\"" + Newline);
                }
            }
            return dotBuilder.Append("}").ToString();
        }

        public IEnumerable<DotNode<T>> GetNodes()
        {
            return ValueToNode.Values;
        }

        public bool ContainsNode(T value)
        {
            return ValueToNode.Keys.Contains(value);
        }

        public DotNode<T> GetNode(T value)
        {
            DotNode<T> ret;
            // Returns null instead of throwing when the value is absent.
            ValueToNode.TryGetValue(value, out ret);
            return ret;
        }
    }
}
