using System;
using System.Collections.Generic;

namespace PrioritizeTypeDependency
{
    // This class API is a node for the DotGraph<T> class.
    public class DotNode<T>
    {
        public T Value;
        public List<DotNode<T>> OutgoingEdges { get; set; }
        public string ArtifactId { get; set; }

        public DotNode(T value)
        {
            // A null value is refused because it could not serve as a dictionary key in DotGraph.
            if (value == null)
            {
                throw new ArgumentException("Attempting to create a node with null value.");
            }
            Value = value;
            OutgoingEdges = new List<DotNode<T>>();
        }

        public void AddOutgoingEdge(DotNode<T> targetNode)
        {
            OutgoingEdges.Add(targetNode);
        }

        public override string ToString()
        {
            var str = Value?.ToString();
            // Indicate the nuget package name of Dependencies, if it exists.
            str += ArtifactId != null ? "(" + ArtifactId + ")" : "";
            return str;
        }
    }
}
