/*
 * Class node that also records its base-type expressions under "superclass_expressions".
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prioritize.ARNodes
{
    public class ArClass : ArType
    {
        public ArClass(string name) : base(TypeNames.ClassType, name)
        {
            // Starts empty, so callers can add to it without a null check.
            SuperClassExpressions = new List<ArNode>();
        }

        [JsonProperty(PropertyName = "superclass_expressions")]
        public List<ArNode> SuperClassExpressions { get; set; }
    }
}
