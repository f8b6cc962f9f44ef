/*
 * Node for a return statement, tagged "RETURN", whose single child is the returned expression.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prioritize.ARNodes
{
    public class Return : ArExpression
    {
        [JsonProperty(PropertyName = "expression")]
        public ArNode Expression { get; }

        public Return(ArNode expression) : base(TypeNames.Return)
        {
            Expression = expression;
        }

        public override List<ArNode> GetChildren() => new() { Expression };
    }
}
