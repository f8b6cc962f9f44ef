/*
 * Method node carrying its parameter names and whether it is static; body nodes and nested
 * declarations go in the lists inherited from ArType.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prioritize.ARNodes
{
    public class ArMethod : ArType
    {
        public ArMethod(string name, List<string> parameters, bool isStaticMethod = false)
            : base(TypeNames.MethodType, name)
        {
            Parameters = parameters;
            IsStatic = isStaticMethod;
        }

        [JsonProperty(PropertyName = "parameters")]
        public List<string> Parameters { get; }

        [JsonProperty(PropertyName = "isStatic")]
        public bool IsStatic { get; }
    }
}
