/*
 * Assignment expression node tagged "ASSIGNMENT", serialized with the assigned-to node under "lhs"
 * and the assigned value under "rhs".
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prioritize.ARNodes
{
    public class ArAssignment : ArExpression
    {
        [JsonProperty(PropertyName = "lhs")]
        public ArNode Lhs { get; }
        [JsonProperty(PropertyName = "rhs")]
        public ArNode Rhs { get; }

        public ArAssignment(ArNode lhs, ArNode rhs) : base(TypeNames.AssignmentType)
        {
            Lhs = lhs;
            Rhs = rhs;
        }

        /// <summary>
        /// Children come back target first, then value.
        /// </summary>
        public override List<ArNode> GetChildren() => new() { Lhs, Rhs };
    }
}
