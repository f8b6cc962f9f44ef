/*
 * Walks a C# syntax tree and collects the qualified name of every type declaration, each prefixed
 * with its enclosing namespace and outer types.
 */
using System.Collections.Generic;
using ICSharpCode.Decompiler.CSharp.Syntax;

namespace Prioritize
{
    public class TypeNamesVisitor : DepthFirstAstVisitor 
    {
        private string _currentNamespace = "";
        private readonly List<string> _typeNames = new();

        /// <summary>
        /// Returns the live list rather than a copy, so later visits keep adding to what a caller
        /// holds; duplicates are kept.
        /// </summary>
        public List<string> GetTypeNames()
        {
            return _typeNames;
        }

        public override void VisitTypeDeclaration(TypeDeclaration typeDeclaration)
        {
            // With no enclosing namespace the name stands alone: class C in namespace A.B gives
            // "A.B.C", a top-level class C gives "C".
            var typeName = (string.IsNullOrEmpty(_currentNamespace) ? "" : _currentNamespace + ".") + typeDeclaration.Name;
            _typeNames.Add(typeName);

            // Nested types take the outer type name as prefix, so an inner class reads
            // "Ns.Outer.Inner", as ArVisitor names it.
            var previousNamespace = _currentNamespace;
            _currentNamespace = typeName;
            VisitChildren(typeDeclaration);

            _currentNamespace = previousNamespace;
        }

        public override void VisitNamespaceDeclaration(NamespaceDeclaration namespaceDeclaration)
        {
            var previousNamespace = _currentNamespace;
            // Replaces rather than appends to the current prefix; restoring it afterwards keeps
            // sibling declarations unaffected.
            _currentNamespace = namespaceDeclaration.FullName;

            VisitChildren(namespaceDeclaration);

            _currentNamespace = previousNamespace;
        }
    }
}
