using ICSharpCode.Decompiler.CSharp.Syntax;
using ICSharpCode.Decompiler.CSharp.Syntax.PatternMatching;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrioritizeTypeDependency
{
    /// <summary>
    /// Implements each IAstVisitor callback; a handler that neither recurses nor records anything
    /// cuts its whole subtree out of the analysis.
    /// </summary>
    public class AnalysisVisitor : IAstVisitor
    {
        /// <summary>
        /// Dotted prefix for names declared at the current point. It is null at top level, a
        /// namespace name inside a namespace, and the enclosing type's dotted name inside a type
        /// body.
        /// </summary>
        private string _currentNamespace;
        /// <summary>
        /// Lookup from a type name as written in source to its full name, used when a referenced
        /// type is recorded; names missing from it are kept as written.
        /// </summary>
        private Dictionary<String, String> _typeNameToFullTypeName;
        /// <summary>
        /// Key: each declared type seen. Value: the types its body, members, signatures and
        /// constraints name. Types with no recorded uses still get an empty set.
        /// </summary>
        public Dictionary<TypeFqn, HashSet<TypeFqn>> TypeToUsedTypes { get; }
        private HashSet<string> UsedNamespaces { get; }

        /// <summary>
        /// Every delegate declaration met during the walk, in visit order; being a list, repeated
        /// declarations are all kept.
        /// </summary>
        public List<TypeFqn> DelegateTypes { get; }
        /// <summary>
        /// The type whose body is being walked, or null outside any type declaration; uses found
        /// while it is null are dropped.
        /// </summary>
        private TypeFqn _currentDeclaredType;
        /// <summary>
        /// Generic parameter names in scope, appended on entry to a generic declaration and removed
        /// on exit, so that a name like "T" is not recorded as a dependency.
        /// </summary>
        private List<string> _currentParameterTypes;

        /// <summary>
        /// True while walking inside a type declaration; GetFullTypeName reads it to choose "+"
        /// rather than "." before a nested type's name.
        /// </summary>
        private bool InnerType { get; set; }

        /// <summary>
        /// Gates the console warnings written by PrintUnimplementedVisit.
        /// </summary>
        private bool printUnimplementedWarning;

        /// <summary>
        /// The dictionary is stored by reference, not copied, so any later change to it by the
        /// caller affects the lookups made during the walk. Starting with a null namespace gives
        /// top-level declarations unprefixed names.
        /// </summary>
        public AnalysisVisitor(Dictionary<string, string> typeNameToFullTypeName)
        {
            TypeToUsedTypes = new Dictionary<TypeFqn, HashSet<TypeFqn>>();
            UsedNamespaces = new HashSet<string>();
            _currentParameterTypes = new List<string>();
            _currentNamespace = null;
            DelegateTypes = new List<TypeFqn>();
            _typeNameToFullTypeName = typeNameToFullTypeName;
        }

        #region print unimplemented

        /// <summary>
        /// Handlers routed here do not recurse, so any type named inside such a node goes
        /// unrecorded whether or not the warning is printed.
        /// </summary>
        private void PrintUnimplementedVisit(AstNode node)
        {
            if (printUnimplementedWarning)
            {
                Console.WriteLine("Unimplemented visit for: " + node.GetType());
            }
        }

        #endregion

        #region common

        /// <summary>
        /// Double dispatch: each child calls back into the Visit method for its own node type, so
        /// recursion continues only through handlers that call this again.
        /// </summary>
        private void VisitChildren(AstNode node)
        {
            if (node.Children != null)
            {
                foreach (var child in node.Children)
                {
                    child.AcceptVisitor(this);
                }
            }
        }

        #endregion

        #region expressions

        public void VisitAnonymousMethodExpression(AnonymousMethodExpression anonymousMethodExpression)
        {
            VisitChildren(anonymousMethodExpression);
        }

        public void VisitAnonymousTypeCreateExpression(AnonymousTypeCreateExpression anonymousTypeCreateExpression)
        {
            VisitChildren(anonymousTypeCreateExpression);
        }

        public void VisitArrayCreateExpression(ArrayCreateExpression arrayCreateExpression)
        {
            VisitChildren(arrayCreateExpression);
        }

        public void VisitArrayInitializerExpression(ArrayInitializerExpression arrayInitializerExpression)
        {
            VisitChildren(arrayInitializerExpression);
        }

        public void VisitAsExpression(AsExpression asExpression)
        {
            VisitChildren(asExpression);
        }

        public void VisitAssignmentExpression(AssignmentExpression assignmentExpression)
        {
            VisitChildren(assignmentExpression);
        }

        public void VisitBaseReferenceExpression(BaseReferenceExpression baseReferenceExpression)
        {
            VisitChildren(baseReferenceExpression);
        }

        public void VisitBinaryOperatorExpression(BinaryOperatorExpression binaryOperatorExpression)
        {
            VisitChildren(binaryOperatorExpression);
        }

        public void VisitCastExpression(CastExpression castExpression)
        {
            VisitChildren(castExpression);
        }

        public void VisitCheckedExpression(CheckedExpression checkedExpression)
        {
            VisitChildren(checkedExpression);
        }

        public void VisitConditionalExpression(ConditionalExpression conditionalExpression)
        {
            VisitChildren(conditionalExpression);
        }

        /// <summary>
        /// Declaration expressions, and the designation, pattern, switch expression, throw
        /// expression and with-initializer handlers below, only warn and do not recurse, so types
        /// named inside them are not recorded.
        /// </summary>
        public void VisitDeclarationExpression(DeclarationExpression declarationExpression)
        {
            PrintUnimplementedVisit(declarationExpression);
        }

        public void VisitDefaultValueExpression(DefaultValueExpression defaultValueExpression)
        {
            VisitChildren(defaultValueExpression);
        }

        public void VisitDirectionExpression(DirectionExpression directionExpression)
        {
            VisitChildren(directionExpression);
        }

        /// <summary>
        /// A bare identifier adds nothing, so a type reached only through an identifier expression
        /// is not recorded as a dependency.
        /// </summary>
        public void VisitIdentifierExpression(IdentifierExpression identifierExpression)
        {
        }

        public void VisitIndexerExpression(IndexerExpression indexerExpression)
        {
            VisitChildren(indexerExpression);
        }

        public void VisitInterpolatedStringExpression(InterpolatedStringExpression interpolatedStringExpression)
        {
            VisitChildren(interpolatedStringExpression);
        }

        public void VisitInvocationExpression(InvocationExpression invocationExpression)
        {
            VisitChildren(invocationExpression);
        }

        public void VisitIsExpression(IsExpression isExpression)
        {
            VisitChildren(isExpression);
        }

        public void VisitLambdaExpression(LambdaExpression lambdaExpression)
        {
            VisitChildren(lambdaExpression);
        }

        public void VisitMemberReferenceExpression(MemberReferenceExpression memberReferenceExpression)
        {
            VisitChildren(memberReferenceExpression);
        }

        public void VisitNamedArgumentExpression(NamedArgumentExpression namedArgumentExpression)
        {
            VisitChildren(namedArgumentExpression);
        }

        public void VisitNamedExpression(NamedExpression namedExpression)
        {
            VisitChildren(namedExpression);
        }

        /// <summary>
        /// Null literals and, further down, primitive literals hold no type names, so these
        /// handlers neither record nor recurse.
        /// </summary>
        public void VisitNullReferenceExpression(NullReferenceExpression nullReferenceExpression)
        {
        }

        public void VisitObjectCreateExpression(ObjectCreateExpression objectCreateExpression)
        {
            VisitChildren(objectCreateExpression);
        }

        public void VisitOutVarDeclarationExpression(OutVarDeclarationExpression outVarDeclarationExpression)
        {
            VisitChildren(outVarDeclarationExpression);
        }

        public void VisitParenthesizedExpression(ParenthesizedExpression parenthesizedExpression)
        {
            VisitChildren(parenthesizedExpression);
        }

        public void VisitParenthesizedVariableDesignation(ParenthesizedVariableDesignation parenthesizedVariableDesignation)
        {
            PrintUnimplementedVisit(parenthesizedVariableDesignation);
        }

        public void VisitRecursivePatternExpression(RecursivePatternExpression recursivePatternExpression)
        {
            PrintUnimplementedVisit(recursivePatternExpression);
        }

        public void VisitPointerReferenceExpression(PointerReferenceExpression pointerReferenceExpression)
        {
            PrintUnimplementedVisit(pointerReferenceExpression);
        }

        public void VisitPrimitiveExpression(PrimitiveExpression primitiveExpression)
        {
        }

        public void VisitSizeOfExpression(SizeOfExpression sizeOfExpression)
        {
            PrintUnimplementedVisit(sizeOfExpression);
        }

        public void VisitStackAllocExpression(StackAllocExpression stackAllocExpression)
        {
            PrintUnimplementedVisit(stackAllocExpression);
        }

        public void VisitSingleVariableDesignation(SingleVariableDesignation singleVariableDesignation)
        {
            PrintUnimplementedVisit(singleVariableDesignation);
        }

        public void VisitSwitchExpression(SwitchExpression switchExpression)
        {
            PrintUnimplementedVisit(switchExpression);
        }

        public void VisitSwitchExpressionSection(SwitchExpressionSection switchExpressionSection)
        {
            PrintUnimplementedVisit(switchExpressionSection);
        }

        public void VisitThisReferenceExpression(ThisReferenceExpression thisReferenceExpression)
        {
            VisitChildren(thisReferenceExpression);
        }

        public void VisitThrowExpression(ThrowExpression throwExpression)
        {
            PrintUnimplementedVisit(throwExpression);
        }

        public void VisitTupleExpression(TupleExpression tupleExpression)
        {
            VisitChildren(tupleExpression);
        }

        public void VisitTypeOfExpression(TypeOfExpression typeOfExpression)
        {
            VisitChildren(typeOfExpression);
        }

        /// <summary>
        /// Recursing reaches the referenced type node, which is where a type named in an expression
        /// such as a static member access gets recorded.
        /// </summary>
        public void VisitTypeReferenceExpression(TypeReferenceExpression typeReferenceExpression)
        {
            VisitChildren(typeReferenceExpression);

        }

        public void VisitUnaryOperatorExpression(UnaryOperatorExpression unaryOperatorExpression)
        {
            VisitChildren(unaryOperatorExpression);
        }

        public void VisitUncheckedExpression(UncheckedExpression uncheckedExpression)
        {
            VisitChildren(uncheckedExpression);
        }

        public void VisitUndocumentedExpression(ICSharpCode.Decompiler.CSharp.Syntax.UndocumentedExpression undocumentedExpression)
        {
            PrintUnimplementedVisit(undocumentedExpression);
        }

        public void VisitWithInitializerExpression(WithInitializerExpression withInitializerExpression)
        {
            PrintUnimplementedVisit(withInitializerExpression);
        }
        #endregion

        #region linq

        /// <summary>
        /// Query syntax is not walked: this clause and all the clause handlers below only warn, so
        /// types named inside a query expression are missed.
        /// </summary>
        public void VisitQueryExpression(QueryExpression queryExpression)
        {
            PrintUnimplementedVisit(queryExpression);
        }

        public void VisitQueryContinuationClause(QueryContinuationClause queryContinuationClause)
        {
            PrintUnimplementedVisit(queryContinuationClause);
        }

        public void VisitQueryFromClause(QueryFromClause queryFromClause)
        {
            PrintUnimplementedVisit(queryFromClause);
        }

        public void VisitQueryLetClause(QueryLetClause queryLetClause)
        {
            PrintUnimplementedVisit(queryLetClause);
        }

        public void VisitQueryWhereClause(QueryWhereClause queryWhereClause)
        {
            PrintUnimplementedVisit(queryWhereClause);
        }

        public void VisitQueryJoinClause(QueryJoinClause queryJoinClause)
        {
            PrintUnimplementedVisit(queryJoinClause);
        }

        public void VisitQueryOrderClause(QueryOrderClause queryOrderClause)
        {
            PrintUnimplementedVisit(queryOrderClause);
        }

        public void VisitQueryOrdering(QueryOrdering queryOrdering)
        {
            PrintUnimplementedVisit(queryOrdering);
        }

        public void VisitQuerySelectClause(QuerySelectClause querySelectClause)
        {
            PrintUnimplementedVisit(querySelectClause);
        }

        public void VisitQueryGroupClause(QueryGroupClause queryGroupClause)
        {
            PrintUnimplementedVisit(queryGroupClause);
        }

        #endregion

        #region type declarations

        /// <summary>
        /// Attributes are not descended into here, and VisitAttributeSection below does nothing, so
        /// attribute types never enter the dependency map.
        /// </summary>
        public void VisitAttribute(ICSharpCode.Decompiler.CSharp.Syntax.Attribute attribute)
        {
            PrintUnimplementedVisit(attribute);
        }

        public void VisitAttributeSection(AttributeSection attributeSection)
        {
        }

        /// <summary>
        /// A delegate is listed in DelegateTypes but gets no entry of its own in TypeToUsedTypes;
        /// types named in its signature are credited to the enclosing type, or dropped at namespace
        /// level where no type is being declared.
        /// </summary>
        public void VisitDelegateDeclaration(ICSharpCode.Decompiler.CSharp.Syntax.DelegateDeclaration delegateDeclaration)
        {
            // Adding the delegate's own generic parameter names keeps signature references like
            // "TResult" out of the map while its children are walked.
            var typeParametersNames = GetTypeParameterNames(delegateDeclaration.TypeParameters);

            _currentParameterTypes.AddRange(typeParametersNames);
            // Both names use the prefix in force now; inside type "A.C" a delegate "D" becomes
            // "A.C.D" and "A.C+D", while at namespace "A" it becomes "A.D" for both.
            DelegateTypes.Add(new TypeFqn(GetFqn(delegateDeclaration.Name), GetFullTypeName(delegateDeclaration.Name)));
            VisitChildren(delegateDeclaration);

            // Removes entries by name rather than by position.
            _currentParameterTypes.RemoveAll(item => typeParametersNames.Contains(item));
        }

        public void VisitExtensionDeclaration(ExtensionDeclaration extensionDeclaration)
        {
            PrintUnimplementedVisit(extensionDeclaration);
        }

        /// <summary>
        /// Swaps in this declaration's full name for the duration of its body and puts the previous
        /// prefix back afterwards, so sibling declarations after it are unaffected.
        /// </summary>
        public void VisitNamespaceDeclaration(NamespaceDeclaration namespaceDeclaration)
        {
            var oldNamespace = _currentNamespace;
            _currentNamespace = namespaceDeclaration.FullName;

            VisitChildren(namespaceDeclaration);

            _currentNamespace = oldNamespace;
        }

        /// <summary>
        /// Enters a type scope: computes the type's names from the outer prefix, registers it,
        /// makes it the current declared type, pushes its generic parameters and prefix, walks the
        /// body, then undoes each change in turn.
        /// </summary>
        public void VisitTypeDeclaration(ICSharpCode.Decompiler.CSharp.Syntax.TypeDeclaration typeDeclaration)
        {
            bool oldInnerType = InnerType;

            // Built before the prefix is replaced, so inside namespace "A" a class "C" gets "A.C",
            // and a class "D" nested in it later gets "A.C.D".
            var typeName = GetFqn(typeDeclaration.Name);
            var currentType = new TypeFqn(typeName, GetFullTypeName(typeDeclaration.Name));
            // Set after the name is built, so a type's own full name uses "+" only when an
            // enclosing type had already set this flag.
            InnerType = true;
            // Registering before the body is walked guarantees the type has a key even if nothing
            // it names is recorded.
            AddToTypesMap(currentType);
            var oldDeclaredType = _currentDeclaredType;
            _currentDeclaredType = currentType;

            // Names only; constraints on these parameters are walked as children and recorded
            // through VisitConstraint.
            var typeParameterNames = GetTypeParameterNames(typeDeclaration.TypeParameters);

            _currentParameterTypes.AddRange(typeParameterNames);

            var oldCurrentNamespace = _currentNamespace;
            // Nested types and delegates then prefix their names with this type's dotted name.
            _currentNamespace = typeName;
            VisitChildren(typeDeclaration);

            // Removed before the outer declared type is restored, so the outer scope sees only its
            // own parameters again.
            _currentParameterTypes.RemoveAll(item => typeParameterNames.Contains(item));

            _currentDeclaredType = oldDeclaredType;
            _currentNamespace = oldCurrentNamespace;
            InnerType = oldInnerType;
        }

        /// <summary>
        /// A second declaration that maps to an existing key, such as another part of a partial
        /// type, keeps the set already collected.
        /// </summary>
        private void AddToTypesMap(TypeFqn typeFqn)
        {
            if (!TypeToUsedTypes.ContainsKey(typeFqn))
            {
                TypeToUsedTypes.Add(typeFqn, new HashSet<TypeFqn>());
            }
        }

        /// <summary>
        /// Dotted name: with prefix "A.B", "C" gives "A.B.C"; with a null or empty prefix the name
        /// comes back unchanged.
        /// </summary>
        private string GetFqn(string name)
        {
            var fqn = name;
            if (!String.IsNullOrEmpty(_currentNamespace))
            {
                fqn = _currentNamespace + "." + fqn;
            }
            return fqn;
        }

        /// <summary>
        /// Same as GetFqn except for the separator: with prefix "A.C" and InnerType set, "D" gives
        /// "A.C+D"; without the flag it gives "A.C.D".
        /// </summary>
        private string GetFullTypeName(string name)
        {
            var fqn = name;
            if (!String.IsNullOrEmpty(_currentNamespace))
            {
                fqn = _currentNamespace + (InnerType ? "+" : ".") + fqn;
            }
            return fqn;
        }

        /// <summary>
        /// Returns a new list, so later removals from the shared parameter list do not touch it.
        /// </summary>
        private static List<string> GetTypeParameterNames(AstNodeCollection<TypeParameterDeclaration> typeParameters)
        {
            return typeParameters.ToList().ConvertAll(input => input.Name);
        }

        public void VisitUsingAliasDeclaration(UsingAliasDeclaration usingAliasDeclaration)
        {
            PrintUnimplementedVisit(usingAliasDeclaration);
        }

        /// <summary>
        /// Using directives add nothing to the map.
        /// </summary>
        public void VisitUsingDeclaration(UsingDeclaration usingDeclaration)
        {            
        }

        public void VisitExternAliasDeclaration(ExternAliasDeclaration externAliasDeclaration)
        {
            PrintUnimplementedVisit(externAliasDeclaration);
        }
        #endregion

        #region statements

        public void VisitBlockStatement(BlockStatement blockStatement)
        {
            VisitChildren(blockStatement);
        }

        public void VisitBreakStatement(BreakStatement breakStatement)
        {
            VisitChildren(breakStatement);
        }

        public void VisitCheckedStatement(CheckedStatement checkedStatement)
        {
            VisitChildren(checkedStatement);
        }

        public void VisitContinueStatement(ContinueStatement continueStatement)
        {
            VisitChildren(continueStatement);
        }

        public void VisitDoWhileStatement(DoWhileStatement doWhileStatement)
        {
            VisitChildren(doWhileStatement);
        }

        public void VisitEmptyStatement(EmptyStatement emptyStatement)
        {
            PrintUnimplementedVisit(emptyStatement);
        }

        public void VisitExpressionStatement(ExpressionStatement expressionStatement)
        {
            VisitChildren(expressionStatement);
        }

        public void VisitFixedStatement(FixedStatement fixedStatement)
        {
            VisitChildren(fixedStatement);
        }

        public void VisitForeachStatement(ForeachStatement foreachStatement)
        {
            VisitChildren(foreachStatement);
        }

        public void VisitForStatement(ForStatement forStatement)
        {
            VisitChildren(forStatement);
        }

        public void VisitGotoCaseStatement(GotoCaseStatement gotoCaseStatement)
        {
            VisitChildren(gotoCaseStatement);
        }

        public void VisitGotoDefaultStatement(GotoDefaultStatement gotoDefaultStatement)
        {
            VisitChildren(gotoDefaultStatement);
        }

        public void VisitGotoStatement(GotoStatement gotoStatement)
        {
            VisitChildren(gotoStatement);
        }

        public void VisitIfElseStatement(IfElseStatement ifElseStatement)
        {
            VisitChildren(ifElseStatement);
        }

        public void VisitLabelStatement(LabelStatement labelStatement)
        {
            VisitChildren(labelStatement);
        }

        public void VisitLockStatement(LockStatement lockStatement)
        {
            VisitChildren(lockStatement);
        }

        public void VisitReturnStatement(ReturnStatement returnStatement)
        {
            VisitChildren(returnStatement);
        }

        public void VisitSwitchStatement(SwitchStatement switchStatement)
        {
            VisitChildren(switchStatement);
        }

        public void VisitSwitchSection(SwitchSection switchSection)
        {
            VisitChildren(switchSection);
        }

        public void VisitCaseLabel(CaseLabel caseLabel)
        {
            VisitChildren(caseLabel);
        }

        public void VisitThrowStatement(ThrowStatement throwStatement)
        {
            VisitChildren(throwStatement);

        }

        public void VisitTryCatchStatement(TryCatchStatement tryCatchStatement)
        {
            VisitChildren(tryCatchStatement);
        }

        public void VisitCatchClause(CatchClause catchClause)
        {
            VisitChildren(catchClause);
        }

        public void VisitUncheckedStatement(UncheckedStatement uncheckedStatement)
        {
            VisitChildren(uncheckedStatement);
        }

        public void VisitUnsafeStatement(UnsafeStatement unsafeStatement)
        {
            PrintUnimplementedVisit(unsafeStatement);
        }

        public void VisitUsingStatement(UsingStatement usingStatement)
        {
            VisitChildren(usingStatement);
        }

        public void VisitVariableDeclarationStatement(VariableDeclarationStatement variableDeclarationStatement)
        {
            VisitChildren(variableDeclarationStatement);
        }

        public void VisitLocalFunctionDeclarationStatement(LocalFunctionDeclarationStatement localFunctionDeclarationStatement)
        {
            VisitChildren(localFunctionDeclarationStatement);
        }

        public void VisitWhileStatement(WhileStatement whileStatement)
        {
            VisitChildren(whileStatement);
        }

        public void VisitYieldBreakStatement(YieldBreakStatement yieldBreakStatement)
        {
            VisitChildren(yieldBreakStatement);
        }

        public void VisitYieldReturnStatement(YieldReturnStatement yieldReturnStatement)
        {
            VisitChildren(yieldReturnStatement);
        }

        #endregion

        #region type members

        public void VisitAccessor(Accessor accessor)
        {
            VisitChildren(accessor);
        }

        public void VisitConstructorDeclaration(ICSharpCode.Decompiler.CSharp.Syntax.ConstructorDeclaration constructorDeclaration)
        {
            VisitChildren(constructorDeclaration);
        }

        public void VisitConstructorInitializer(ConstructorInitializer constructorInitializer)
        {
            VisitChildren(constructorInitializer);
        }

        public void VisitDestructorDeclaration(DestructorDeclaration destructorDeclaration)
        {
            VisitChildren(destructorDeclaration);
        }

        public void VisitEnumMemberDeclaration(EnumMemberDeclaration enumMemberDeclaration)
        {
            VisitChildren(enumMemberDeclaration);
        }

        public void VisitEventDeclaration(EventDeclaration eventDeclaration)
        {
            VisitChildren(eventDeclaration);
        }

        public void VisitCustomEventDeclaration(CustomEventDeclaration customEventDeclaration)
        {
            VisitChildren(customEventDeclaration);
        }

        public void VisitFieldDeclaration(ICSharpCode.Decompiler.CSharp.Syntax.FieldDeclaration fieldDeclaration)
        {
            VisitChildren(fieldDeclaration);
        }

        public void VisitIndexerDeclaration(IndexerDeclaration indexerDeclaration)
        {
            VisitChildren(indexerDeclaration);
        }

        /// <summary>
        /// Method type parameters are scoped like a stack: pushed before the signature and body are
        /// walked and popped from the end afterwards.
        /// </summary>
        public void VisitMethodDeclaration(ICSharpCode.Decompiler.CSharp.Syntax.MethodDeclaration methodDeclaration)
        {
            var typeParameterNames = GetTypeParameterNames(methodDeclaration.TypeParameters);

            _currentParameterTypes.AddRange(typeParameterNames);
            VisitChildren(methodDeclaration);

            // Removes exactly the entries appended above. Starting from ["T"], a method with "U"
            // and "V" gives ["T","U","V"], and RemoveRange(1, 2) leaves ["T"].
            _currentParameterTypes.RemoveRange(_currentParameterTypes.Count - typeParameterNames.Count, typeParameterNames.Count);
        }

        public void VisitOperatorDeclaration(OperatorDeclaration operatorDeclaration)
        {
            VisitChildren(operatorDeclaration);
        }

        public void VisitParameterDeclaration(ParameterDeclaration parameterDeclaration)
        {
            VisitChildren(parameterDeclaration);
        }

        public void VisitPropertyDeclaration(PropertyDeclaration propertyDeclaration)
        {
            VisitChildren(propertyDeclaration);
        }

        public void VisitVariableInitializer(ICSharpCode.Decompiler.CSharp.Syntax.VariableInitializer variableInitializer)
        {
            VisitChildren(variableInitializer);
        }

        public void VisitFixedFieldDeclaration(FixedFieldDeclaration fixedFieldDeclaration)
        {
            PrintUnimplementedVisit(fixedFieldDeclaration);
        }

        public void VisitFixedVariableInitializer(FixedVariableInitializer fixedVariableInitializer)
        {
            PrintUnimplementedVisit(fixedVariableInitializer);
        }

        /// <summary>
        /// Usual entry point: the caller hands the root to this visitor and reads the results after
        /// it returns.
        /// </summary>
        public void VisitSyntaxTree(SyntaxTree syntaxTree)
        {
            VisitChildren(syntaxTree);
        }
        #endregion

        #region types

        /// <summary>
        /// Named types go through AddOrVisitChildren, unlike primitive keyword types, which
        /// VisitPrimitiveType ignores.
        /// </summary>
        public void VisitSimpleType(SimpleType simpleType)
        {
            AddOrVisitChildren(simpleType);
        }

        /// <summary>
        /// Chooses between recording the node itself and descending into it; the node's printed
        /// text is the name that gets recorded.
        /// </summary>
        private void AddOrVisitChildren(AstType type)
        {
            // Records only a leaf with non-empty text. A node that has children is not recorded
            // itself; only what its children record is kept.
            if (type.Children.Any() == false && !String.IsNullOrEmpty(type.ToString()))
            {
                AddUsedType(RemoveParamType(type));
            } 
            else
            {
                VisitChildren(type);
            }
        }

        /// <summary>
        /// Records the qualified name as one entry and does not visit the target, so "Outer.Inner"
        /// yields that single entry and not a separate one for "Outer".
        /// </summary>
        public void VisitMemberType(MemberType memberType)
        {           
            // The target is stripped of type arguments through RemoveParamType; an empty target
            // leaves just the member name, with no leading dot.
            string targetType = !String.IsNullOrEmpty(memberType.Target.ToString()) ? RemoveParamType(memberType.Target) + "." : "";
            var fullName = targetType + memberType.MemberName;
            AddUsedType(fullName);

            // Type arguments are walked separately so that each generic argument is recorded as
            // its own dependency.
            foreach (var typeArgument in memberType.TypeArguments)
            {
                typeArgument.AcceptVisitor(this);
            }
        }

        /// <summary>
        /// Turns a name into a dependency of the current declared type, first filtering out generic
        /// parameter names and uses outside any type.
        /// </summary>
        private void AddUsedType(string type)
        {
            // An exact match with a parameter name in scope; a type named "T" at a point where
            // some declaration has a parameter "T" is also skipped.
            if (_currentParameterTypes.Contains(type))
            {
                return;
            }

            if (_currentDeclaredType != null)
            {
                // The second name falls back to the name as written, so an unmapped "Foo" is
                // stored with "Foo" for both parts.
                var fulltype = new TypeFqn(type, _typeNameToFullTypeName.ContainsKey(type) ? _typeNameToFullTypeName[type] : type);
                // Normally the set already exists from AddToTypesMap; this branch creates it when
                // it does not.
                if (!TypeToUsedTypes.TryGetValue(_currentDeclaredType, out HashSet<TypeFqn> usedTypes))
                {
                    usedTypes = new HashSet<TypeFqn>();
                    TypeToUsedTypes.Add(_currentDeclaredType, usedTypes);
                }
                // No check against the declared type itself, so a type that names itself is
                // recorded as using itself.
                usedTypes.Add(fulltype);              
            }
        }

        /// <summary>
        /// Builds a name from the node's first children rather than its full text, which drops type
        /// arguments in the cases below; with fewer than two children the full text is returned as
        /// is.
        /// </summary>
        private string RemoveParamType(AstType type)
        {
            string output = type.ToString();
            var children = type.Children.ToArray();

            if (children.Length > 1)
            {
                var firstChild = children[0].ToString();
                var secondChild = children[1].ToString();

                // For a simple type whose first child prints "List" and second "Foo", the result
                // is "List".
                if (type is SimpleType && !String.IsNullOrEmpty(firstChild))
                {
                    output = firstChild;
                }
                else if (!String.IsNullOrEmpty(firstChild) && !String.IsNullOrEmpty(secondChild))
                {
                    output = firstChild + "." + secondChild;
                }

            }
            return output;
        }

        public void VisitFunctionPointerType(FunctionPointerAstType functionPointerType)
        {
            PrintUnimplementedVisit(functionPointerType);
        }

        public void VisitInvocationType(InvocationAstType invocationType)
        {
            PrintUnimplementedVisit(invocationType);
        }

        /// <summary>
        /// Tuple types and their elements are walked, so each element type is recorded on its own.
        /// </summary>
        public void VisitTupleType(TupleAstType tupleType)
        {
            VisitChildren(tupleType);
        }

        public void VisitTupleTypeElement(TupleTypeElement tupleTypeElement)
        {
            VisitChildren(tupleTypeElement);
        }
        /// <summary>
        /// Composed types go through the same leaf-or-recurse choice as simple types.
        /// </summary>
        public void VisitComposedType(ComposedType composedType)
        {
            AddOrVisitChildren(composedType);
        }

        /// <summary>
        /// Array rank specifiers hold no type names; the element type is reached through the node's
        /// other children.
        /// </summary>
        public void VisitArraySpecifier(ArraySpecifier arraySpecifier)
        {
        }

        /// <summary>
        /// Built-in keyword types are never recorded.
        /// </summary>
        public void VisitPrimitiveType(PrimitiveType primitiveType)
        {
        }

        #endregion

        #region tokens

        public void VisitComment(Comment comment)
        {
        }

        public void VisitPreProcessorDirective(PreProcessorDirective preProcessorDirective)
        {
            VisitChildren(preProcessorDirective);
        }

        public void VisitDocumentationReference(DocumentationReference documentationReference)
        {
            PrintUnimplementedVisit(documentationReference);
        }

        /// <summary>
        /// A parameter's name is never recorded here; it is kept out of the map by the shared
        /// parameter list instead.
        /// </summary>
        public void VisitTypeParameterDeclaration(TypeParameterDeclaration typeParameterDeclaration)
        {
        }

        /// <summary>
        /// Types named in a where-clause constraint are recorded as dependencies of the enclosing
        /// declared type.
        /// </summary>
        public void VisitConstraint(Constraint constraint)
        {
            VisitChildren(constraint);
        }

        public void VisitCSharpTokenNode(CSharpTokenNode cSharpTokenNode)
        {
        }

        public void VisitIdentifier(Identifier identifier)
        {
        }

        /// <summary>
        /// Walks the expression inside a string interpolation hole; the literal text parts are
        /// skipped by VisitInterpolatedStringText.
        /// </summary>
        public void VisitInterpolation(Interpolation interpolation)
        {
            VisitChildren(interpolation);
        }

        public void VisitInterpolatedStringText(InterpolatedStringText interpolatedStringText)
        {
        }
        #endregion

        #region clauses

        // when any given syntax element is null, it is replaced with a NullNode
        public void VisitNullNode(AstNode nullNode)
        {
            PrintUnimplementedVisit(nullNode);
        }

        // used for error recovery
        public void VisitErrorNode(AstNode errorNode)
        {
            PrintUnimplementedVisit(errorNode);
        }

        public void VisitPatternPlaceholder(AstNode placeholder, Pattern pattern)
        {
            PrintUnimplementedVisit(placeholder);
        }
        #endregion

    }
}
