/*
 * Holds one shared invocation of a parameterless "WSCollection" method node, so every use refers
 * to the same node object.
 */
using System.Collections.Generic;
using Prioritize.ARNodes;

namespace Prioritize.ARNodes
{
    public class WsCollection
    {
        private static readonly ArType WsCollectionConstructor = new(TypeNames.MethodType, "WSCollection");
        public static MethodInvocation WsCollectionConstructorInvocation = 
            new(WsCollectionConstructor, new List<ArNode>());
    }
}
