namespace PrioritizeTypeDependency
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    ///   A graph that represents the relations between types.
    /// </summary>
    internal class DotGraph
    {
        /// <summary>
        ///   New line character.
        /// </summary>
        private static readonly string Newline = "\n";

        /// <summary>
        ///   Dictionary from TypeName to nodes per DllName.
        /// </summary>
        private readonly Dictionary<TypeFqn, Dictionary<DllName, DotNode>> TypeToArtifactToNode = new Dictionary<TypeFqn, Dictionary<DllName, DotNode>>();

        /// <summary>
        ///   Initializes a new instance of the <see cref="DotGraph"/> class.
        /// </summary>
        /// <param name="dllName"> Name of the DLL to use for a root label. </param>
        public DotGraph(DllName dllName)
        {
            // The label is written inside quotes as the digraph name.
            this.Label = dllName.Value;
        }

        /// <summary>
        ///   Gets Dirs full path.
        /// </summary>
        public string DllPath { get; set; }

        /// <summary>
        ///   Root label of the current <see cref="DotGraph"/>.
        /// </summary>
        public string Label;

        /// <summary>
        ///   Adds a node to this graph.
        /// </summary>
        /// <param name="type"> Type/Node to add. </param>
        /// <param name="dllName"> Name of the DLL to use for a root label. </param>
        /// <returns>A <see cref="DotNode"/> that was added to the <see cref="DotGraph"/>.</returns>
        public DotNode AddNode(TypeFqn type, DllName dllName)
        {
            // A new node is always created. Adding the same type and DLL again replaces the stored
            // node, so edges on the earlier node can no longer be reached through the graph. Check
            // ContainsNode first to reuse an existing node.
            DotNode node = new DotNode(type, dllName);

            if (!this.TypeToArtifactToNode.ContainsKey(type))
            {
                this.TypeToArtifactToNode[type] = new Dictionary<DllName, DotNode>();
            }

            this.TypeToArtifactToNode[type][dllName] = node;

            return node;
        }

        /// <summary>
        ///   Converts <see cref="DotGraph"/> to Dot notation of a <see cref="string"/>.
        /// </summary>
        /// <returns> The dot notation string. </returns>
        public override string ToString()
        {
            StringBuilder value = new StringBuilder();

            // "{{" in the interpolated string emits a literal brace, for example: digraph "Lib"{
            value.Append($"digraph \"{this.Label}\"{{" + Newline);
            // Written as a // comment line in the dot output. An unset path prints as empty.
            value.Append($"// Path: {this.DllPath}" + Newline);

            foreach (DotNode node in this.GetNodes())
            {
                foreach (var toNode in node.OutgoingEdges)
                {
                    // The source is written as the bare type and the target through
                    // DotNode.ToString, which appends the DLL, for example "Ns.A" -> "Ns.B(Lib)".
                    // Nodes without outgoing edges produce no line.
                    value.Append("\"" + node.TypeValue + "\"" + "\t" + "->" + "\"" + toNode + "\"" + Newline);
                }
            }

            value.Append("}");
            return value.ToString();
        }

        /// <summary>
        ///   Method returns all nodes in a graph.
        /// </summary>
        /// <returns>A collection of all graphs nodes.</returns>
        public IEnumerable<DotNode> GetNodes()
        {
            // A fresh list is built on every call, in dictionary enumeration order.
            var nodesPerName = new List<DotNode>();

            foreach (var typeToNode in this.TypeToArtifactToNode.Values)
            {
                nodesPerName.AddRange(typeToNode.Values);
            }

            return nodesPerName;
        }

        /// <summary>
        ///   Method checks if the <see cref="DotGraph"/> contains the node.
        /// </summary>
        /// <param name="value"> Type/Node to find. </param>
        /// <param name="dllName"> Name of the assembly where the value is defined. </param>
        /// <returns>True if the <see cref="DotGraph"/> has the node, false otherwise.</returns>
        public bool ContainsNode(TypeFqn value, DllName dllName)
        {
            return this.TypeToArtifactToNode.ContainsKey(value) && this.TypeToArtifactToNode[value].ContainsKey(dllName);
        }

        /// <summary>
        ///   Method returns all nodes with the specified value.
        /// As <see cref="DotGraph"/> is a single-source graph, this might return nodes from different DLLs.
        /// </summary>
        /// <param name="value"> Type to find nodes of. </param>
        /// <returns>An processed collection of nodes ALL nodes with the specified value.</returns>
        public Dictionary<DllName, DotNode> GetNodes(TypeFqn value)
        {
            // TryGetValue leaves the result null when the type is absent, so callers must
            // null-check.
            this.TypeToArtifactToNode.TryGetValue(value, out var toReturn);
            return toReturn;
        }

        /// <summary>
        ///   Method returns a node with the specified value.
        /// </summary>
        /// <param name="value"> Type to find node of. </param>
        /// <param name="dllName"> DLL name to get the node from. </param>
        /// <returns>An processed collection of nodes ALL nodes with the specified value.</returns>
        public DotNode GetNode(TypeFqn value, DllName dllName)
        {
            this.TypeToArtifactToNode.TryGetValue(value, out var toReturn);
            // Returns null both when the type is unknown and when it has no node for this DLL.
            if (toReturn == null || !toReturn.ContainsKey(dllName))
            {
                return null;
            }

            return toReturn[dllName];
        }
    }
}
