/*
 * Base for named nodes such as files, classes and methods, each holding ordered body nodes in Cfg
 * and nested named nodes in Declarations.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Prioritize.ARNodes
{
    public class ArType : ArNode
    {
        public ArType(string nodeType, string name) : base(nodeType)
        {
            Name = name;
            Cfg = new List<ArNode>();
            Declarations = new List<ArType>();
            VariableDeclarations = new List<ArNode>();
        }

        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "cfg")]
        public List<ArNode> Cfg { get; }

        [JsonProperty(PropertyName = "declarations")]
        public List<ArType> Declarations { get; }

        [JsonProperty(PropertyName = "variableDeclarations")]
        public List<ArNode> VariableDeclarations { get; }

        public void ExtendWithVisitResult(VisitData visitResult)
        {
            // Appends in this order: the visit's own Cfg entries, then its Results, both into Cfg;
            // Declarations go into Declarations, and VariableDeclarations is untouched.
            visitResult.Cfg.ForEach(Cfg.Add);
            visitResult.Results.ForEach(Cfg.Add);
            visitResult.Declarations.ForEach(Declarations.Add);
        }

        public override List<ArNode> GetChildren()
        {
            // Declarations come before Cfg and VariableDeclarations are left out: with 2
            // declarations and 3 Cfg nodes, the result holds those 5 in that order.
            List<ArNode> children = new();
            children.AddRange(Declarations);
            children.AddRange(Cfg);
            return children;
        }
    }
}
