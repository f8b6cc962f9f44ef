/*
 * Node for one source file, holding its path alongside the name every ArType carries.
 */
using Newtonsoft.Json;

namespace Prioritize.ARNodes
{
    public class ArFile : ArType
    {

        public ArFile(string filepath, string name) : base(TypeNames.FileType, name)
        {
            Filepath = filepath;
        }

        [JsonProperty(PropertyName = "filepath")]
        public string Filepath { get; }

    }
}
