/*
 * Call node holding the invoked target, the argument nodes and optional parameter names,
 * serialized as "target", "arguments" and "named_parameters".
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Prioritize.ARNodes
{
    public class MethodInvocation : ArExpression
    {
        public MethodInvocation(ArNode target, IEnumerable<ArNode> arguments, IEnumerable<string>? namedParameters = null) 
            : base(TypeNames.MethodInvocationType)
        {
            Target = target;
            Arguments = arguments;

            // A null argument becomes an empty sequence, so this property is never null.
            NamedParameters = namedParameters ?? Enumerable.Empty<string>();
        }

        [JsonProperty(PropertyName = "target")]
        public ArNode Target { get; }

        [JsonProperty(PropertyName = "arguments")]
        public IEnumerable<ArNode> Arguments { get; }

        [JsonProperty(PropertyName = "named_parameters")]
        public IEnumerable<string> NamedParameters { get; }

        public override List<ArNode> GetChildren()
        {
            // Target first, then arguments in their given order; named parameter names are strings
            // and stay out. Arguments is enumerated anew on each call.
            List<ArNode> list = new() { Target };
            list.AddRange(Arguments);
            return list;
        }
    }
}
