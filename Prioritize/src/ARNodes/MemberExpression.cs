/*
 * Node for a member access such as obj.field, serialized as "object" and "member"; the object is a
 * full node and the only child, while the member is a bare name string.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prioritize.ARNodes
{
    public class MemberExpression : ArExpression
    {
        [JsonProperty(PropertyName = "object")]
        public ArNode ObjectNode { get; }

        [JsonProperty(PropertyName = "member")]
        public string Member { get; }

        public MemberExpression(ArNode objectNode, string member) : base(TypeNames.MemberExprType)
        {
            ObjectNode = objectNode;
            Member = member;
        }

        public override List<ArNode> GetChildren() => new() { ObjectNode };
    }
}
