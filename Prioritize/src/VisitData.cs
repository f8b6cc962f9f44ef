using System.Collections.Generic;
using Prioritize.ARNodes;

namespace Prioritize
{
    /**
     * Output of one visit operation
     */
    public class VisitData
    {
        /**
         * For a local method defined in a method, so that it can be replaced with the fully qualified name
         */
        public class LocalMethodName
        {
            /// <summary>
            /// Name of the method that encloses the local method.
            /// </summary>
            public string OutMethod;
            public string LocalMethod;
            /// <summary>
            /// Name that stands in for LocalMethod inside OutMethod.
            /// </summary>
            public string FullyQualifiedName;

            public LocalMethodName(string outMethod, string localMethodName, string fullyQualifiedName)
            {
                LocalMethod = localMethodName;
                OutMethod = outMethod;
                FullyQualifiedName = fullyQualifiedName;
            }
        }
        
        public VisitData()
        {
            // Every list starts empty and non-null, so Merge and the callers never need null
            // checks.
            VariableDeclarations = new List<ArNode>();
            Declarations = new List<ArType>();
            Cfg = new List<ArNode>();
            Results = new List<ArNode>();
            InternalFunction = new List<LocalMethodName>();
        }

        /**
         * Add the given other visit data output into this one
         */
        public void Merge(VisitData other)
        {
            // Results is not merged, so results of other are dropped and only this instance keeps
            // its own. Entries are appended, so duplicates are kept.
            Cfg.AddRange(other.Cfg);
            Declarations.AddRange(other.Declarations);
            VariableDeclarations.AddRange(other.VariableDeclarations);
            InternalFunction.AddRange(other.InternalFunction);
        }

        public List<ArNode> Cfg { get; }
        public List<ArType> Declarations { get; }
        public List<ArNode> VariableDeclarations { get; }
        public List<ArNode> Results { get; }
        /// <summary>
        /// Settable, unlike the other lists, so it can be replaced entirely, including with null,
        /// which Merge would then fail on.
        /// </summary>
        public List<LocalMethodName> InternalFunction { get; set; }
    }
}
