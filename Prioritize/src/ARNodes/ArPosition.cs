/*
 * Immutable line and column pair, serialized as a node's "position" to locate it in the source.
 */
using Newtonsoft.Json;

namespace Prioritize.ARNodes
{
    public class ArPosition
    {
        [JsonProperty(PropertyName = "line")]
        public int Line { get; }

        [JsonProperty(PropertyName = "column")]
        public int Column { get; }

        public ArPosition(int line, int column)
        {
            Line = line;
            Column = column;
        }
    }
}
