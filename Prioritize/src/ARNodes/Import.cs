/*
 * Leaf node for an imported name and the file it comes from, tagged "IMPORT".
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prioritize.ARNodes
{
    public class Import : ArNode
    {
        [JsonProperty(PropertyName = "filepath")]
        public string Filepath { get; }
        /// <summary>
        /// Private, yet Newtonsoft still writes it as "name" because it carries JsonProperty.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        private string Name { get; }

        public Import(string name, string filepath) : base(TypeNames.ImportType)
        {
            Filepath = filepath;
            Name = name;
        }

        public override List<ArNode> GetChildren() => new();
    }
}
