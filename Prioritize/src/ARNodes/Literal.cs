/*
 * Leaf node for a constant, holding its kind tag and its value as text.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prioritize.ARNodes
{
    public class Literal : ArExpression
    {
        /// <summary>
        /// Kind tags stored in LiteralType; the value is always passed as a string whatever the
        /// kind, so the number 42 is held as "42".
        /// </summary>
        public static string LiteralInt = "INT";
        public static string LiteralFloat { get { return "FLOAT"; } }
        public static string LiteralBool = "BOOL";
        public static string LiteralString = "STR";
        public static string LiteralNull = "NULL";

        public Literal(string literalType, string value) : base(TypeNames.LiteralType)
        {
            LiteralType = literalType;
            Value = value;
        }

        [JsonProperty(PropertyName = "literalType")]
        public string LiteralType { get; }

        [JsonProperty(PropertyName = "value")]
        public string Value { get; }

        /// <summary>
        /// No children: a literal is always a leaf.
        /// </summary>
        public override List<ArNode> GetChildren() => new();
    }
}
