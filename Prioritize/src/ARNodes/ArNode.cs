/*
 * Root of the node tree: each node carries a type tag fixed at construction, a source position
 * that is settable after construction, and its child nodes for traversal.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prioritize.ARNodes
{
    public abstract class ArNode
    {
        public ArNode(string nodeType)
        {
            NodeType = nodeType;
        }

        [JsonProperty(PropertyName = "node_type")]
        public string NodeType { get; }

        [JsonProperty(PropertyName = "position")]
        public ArPosition ArPosition { get; set; }

        public abstract List<ArNode> GetChildren();
    }
}
