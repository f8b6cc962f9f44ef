/*
 * Leaf node for a bare name reference, serialized as "name" under the "IDENTIFIER" tag.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prioritize.ARNodes
{
    public class ArIdentifier : ArExpression
    {
        [JsonProperty(PropertyName = "name")]
        public string Name { get; }

        public ArIdentifier(string name) : base(TypeNames.IdentifierType)
        {
            Name = name;
        }

        /// <summary>
        /// Always a new empty list, since identifiers have no sub-nodes.
        /// </summary>
        public override List<ArNode> GetChildren() => new();
    }
}
