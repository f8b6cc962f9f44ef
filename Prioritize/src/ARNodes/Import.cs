using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prioritize.ARNodes
{
    /// <summary>
    /// Import node for a referenced name and the file it comes from.
    /// </summary>
    public class Import : ArNode
    {
        /// <summary>
        /// The property is named Filename but serializes under the "filepath" key.
        /// </summary>
        [JsonProperty(PropertyName = "filepath")]
        public string Filename { get; }
        /// <summary>
        /// Private, yet still written to JSON because it carries JsonProperty.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        private string Name { get; }

        public Import(string name, string filename) : base(TypeNames.ImportType)
        {
            Filename = filename;
            Name = name;
        }

        public override List<ArNode> GetChildren() => new();
    }
}
