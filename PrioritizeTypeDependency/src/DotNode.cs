namespace PrioritizeTypeDependency
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///   DotNode from which a graph is formed.
    /// </summary>
    public class DotNode
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="DotNode"/> class.
        /// </summary>
        /// <param name="type">Value to use for the new node.</param>
        /// <param name="dllName"> Name of the DLL where the value is defined. </param>
        /// <exception cref="ArgumentException">Thrown if the value is null.</exception>
        public DotNode(TypeFqn type, DllName dllName)
        {
            // Only the type is required. A null dllName is allowed and ToString leaves it out.
            if (type == null)
            {
                throw new ArgumentException("Attempting to create a node with null value.");
            }

            this.TypeValue = type;
            this.DllName = dllName;
            this.OutgoingEdges = new List<DotNode>();
        }

        /// <summary>
        ///   The type value of the <see cref="DotNode"/>.
        /// </summary>
        public TypeFqn TypeValue;

        /// <summary>
        ///   Gets or sets name of the DLL where the value is defined.
        /// </summary>
        public DllName DllName { get; set; }

        /// <summary>
        ///   Gets or sets a collection of all outgoing edges ot the <see cref="DotNode"/>.
        /// </summary>
        public List<DotNode> OutgoingEdges { get; set; }

        /// <summary>
        ///   Adds a <see cref="DotNode"/> as an outgoing node to the current <see cref="DotNode"/>.
        /// </summary>
        /// <param name="targetNode"> Target node to add as outgoing. </param>
        public void AddOutgoingEdge(DotNode targetNode)
        {
            // No duplicate check is made. Adding the same target twice writes the same edge line
            // twice in the dot output.
            this.OutgoingEdges.Add(targetNode);
        }

        /// <summary>
        ///   Converts <see cref="DotNode"/> to a value that is explained in Dot language.
        /// </summary>
        /// <returns> <see cref="DotNode"/> value in Dot language. </returns>
        public override string ToString()
        {
            // Gives "Ns.Type(Lib)", or just "Ns.Type" when there is no DLL name.
            return this.TypeValue?.ToString() + (this.DllName != null ? $"({DllName?.ToString()})" : "");
        }
    }
}
