/*
 * Abstract base shared by the expression nodes; adds nothing beyond ArNode.
 */
namespace Prioritize.ARNodes
{
    public abstract class ArExpression : ArNode
    {
        public ArExpression(string nodeType) : base(nodeType) { }
    }
}
