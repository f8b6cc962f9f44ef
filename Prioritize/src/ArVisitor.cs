/*
 * Translates a C# syntax tree into a tree of ArNode objects (ArClass, ArMethod, ArIdentifier,
 * ArAssignment, MethodInvocation, MemberExpression, Import, Return) by implementing the syntax
 * visitor interface. Each visit writes into a VisitData: Results hold the values an expression
 * yields, Cfg the ordered statements, Declarations the nested classes and methods, and
 * VariableDeclarations the names in scope. A parent usually visits each child into a fresh
 * VisitData, merges it, and then picks which of the child's Results become Cfg entries. Compound
 * expressions are flattened into numbered temporaries, and each temporary gets one assignment per
 * non-literal operand. Walk-wide state (the current type path, the return variable, out parameters
 * and the static flag) is saved before each namespace, type or method that changes it and restored
 * afterwards, and the base types recorded on a class decide which base constructor calls its
 * constructors receive.
 */
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.Decompiler.CSharp;
using ICSharpCode.Decompiler.CSharp.Syntax;
using System;
using System.Text.RegularExpressions;
using Prioritize.ARNodes;

namespace Prioritize
{
    /// <summary>
    /// One instance carries the base-type map and the interface set for a whole walk, so a class's
    /// bases must be recorded in VisitTypeDeclaration before its constructors are built. Every
    /// visit ends by returning Null.Instance, and all output travels through the VisitData
    /// argument.
    /// </summary>
    public class ArVisitor : IAstVisitor<VisitData, Null>
    {
        /// <summary>
        /// GetNewTempVar and GetNewTempMethod share this counter and each post-increments it, so
        /// variables and methods draw from one sequence: a variable, then a method, then a variable
        /// give ___ws___temp___0, ___ws___temp___method___1 and ___ws___temp___2. Because the field
        /// is static it is never reset, and numbering continues across ArVisitor instances in one
        /// process.
        /// </summary>
        private static int _tempVarSerialId = 0;
        /// <summary>
        /// When true, PrintUnimplementedVisit writes to the console the node type of each node that
        /// only gets the generic child walk; the flag has no other effect on the output.
        /// </summary>
        private readonly bool _printUnimplementedWarning;
        private const string StaticKeyword = "static";
        private const string GetEnumeratorMethodName = "GetEnumerator";
        /// <summary>
        /// Member name used for the current-value call that a foreach loop is expanded into; it is
        /// the interface-qualified getter name, passed as a plain member-name string.
        /// </summary>
        private const string CurrentFieldGetterMethodName = "System.Collections.IEnumerator.get_Current";
        private const string MoveNextMethodName = "MoveNext";
        private const string SystemFuncBeginning = "System.Func";
        private const string ThisKeyword = "this";
        private const string BaseKeyword = "base";

        /// <summary>
        /// Dot-joined path of the enclosing namespace and type names, e.g. "N.Outer.Inner" while
        /// inside Inner. Inside a type it equals that type's ArClass name, which is why
        /// constructors, the this(...) target and the base-map lookup in AddCallToBaseConstructor
        /// all read it. It is null before any namespace or type is entered.
        /// </summary>
        private string _currentNamespace;
        /// <summary>
        /// Maps a type name's text to the dll it lives in; GetMemberExpressionWithImportForType
        /// reads it to choose between a plain identifier and an Import.
        /// </summary>
        private readonly Dictionary<string, string> _typeToDll;
        private readonly string _originDll;
        /// <summary>
        /// Maps a class's full name to the text of each base type listed on it, in declaration
        /// order. AddBasesToClass writes it before the class's members are visited and
        /// AddCallToBaseConstructor reads it; entries are never removed during the walk.
        /// </summary>
        private readonly Dictionary<string, List<string>> _typeToBaseNameMap = new Dictionary<string, List<string>>();
        /// <summary>
        /// Holds the texts of base types whose resolved kind was interface. The set is shared
        /// across all classes, so a name recorded here is skipped as a base constructor target for
        /// every class that lists it.
        /// </summary>
        private readonly HashSet<string> _interfaceSet = new HashSet<string>();
        private string _lastVisitedClassName;
        /// <summary>
        /// Type names that count as local even when _typeToDll maps them to a dll; they are checked
        /// with a linear Contains.
        /// </summary>
        private readonly List<string> _typeNamesInThisDll;
        private static string LocalMethodSymbol = ">g__";
        /// <summary>
        /// Names of the out and ref parameters of the method being visited. VisitMethodDeclaration
        /// installs a new list for each method and puts the outer list back afterwards, so
        /// parameters of one method never mix with those of another.
        /// </summary>
        private List<string> _outParameters = new List<string>();
        /// <summary>
        /// Temp variable that return statements assign into. A new one is chosen for each method
        /// and anonymous method body and restored afterwards; it is null outside all of them.
        /// </summary>
        private string _returnVariable = null;
        /// <summary>
        /// Group 1 is the text between the leading &lt; and the &gt;, and group 2 is the text after
        /// g__ up to the first |. After that come an optional |, one or more digits and an optional
        /// _digits suffix. For "&lt;Run&gt;g__Helper|0_1" the groups are "Run" and "Helper";
        /// "&lt;Run&gt;g__Helper" does not match because at least one digit must end the name.
        /// </summary>
        private static readonly Regex FunctionNameRegex = new Regex(@"^<(.*)>g__([^\|]*)\|{0,1}\d+(_\d+)?$", RegexOptions.Compiled);


        /// <summary>
        /// Stores the references it is given; the dictionary and the list are read later during the
        /// walk and are not copied here.
        /// </summary>
        public ArVisitor(string originDll, Dictionary<string, string> typeToDll, bool printUnimplemented, List<string> decompiledTypeNames)
        {
            _printUnimplementedWarning = printUnimplemented;
            _originDll = originDll;
            _typeToDll = typeToDll;
            _typeNamesInThisDll = decompiledTypeNames;
        }

        /// <summary>
        /// Visits every child into the same data, so the children's Results pile up in one list in
        /// child order. Many visits fall back to this, including parenthesized, unary and several
        /// statement nodes whose parts need no combining.
        /// </summary>
        protected Null VisitChildren(AstNode node, VisitData data)
        {
            foreach (var childNode in node.Children)
            {
                childNode.AcceptVisitor(this, data);
            }

            return Null.Instance;
        }

        private void PrintUnimplementedVisit(AstNode node)
        {
            if (_printUnimplementedWarning)
            {
                Console.WriteLine("Unimplemented visit for: " + node.GetType());
            }
        }

        /// <summary>
        /// Turns the anonymous method into its own ArMethod under a fresh temp method name and
        /// yields an identifier naming it, so the enclosing expression refers to the method by
        /// name. The parameters' VisitData is merged into the enclosing data, not into the new
        /// method, while the body's Cfg, declarations and variable declarations go into the new
        /// method.
        /// </summary>
        public Null VisitAnonymousMethodExpression(AnonymousMethodExpression anonymousMethodExpression, VisitData data)
        {
            string methodName = GetNewTempMethod();
            var methodParameters = new List<string>();
            // InStaticMethod tracks the nearest enclosing method declaration. An anonymous method
            // inside an instance method therefore gets "this" as its first parameter, matching the
            // parameter layout that VisitMethodDeclaration builds.
            if (!InStaticMethod)
            {
                methodParameters.Add(ThisKeyword);
            }
            

            foreach (var originalParameter in anonymousMethodExpression.Parameters)
            {
                methodParameters.Add(originalParameter.Name);
                VisitData visitedParameter = new VisitData();
                originalParameter.AcceptVisitor(this, visitedParameter);
                data.Merge(visitedParameter);
            }

            var method = new ArMethod(methodName, methodParameters);

            // The body's return statements go to a return variable of its own, as in
            // VisitMethodDeclaration, and not to the enclosing method's.
            var oldReturnVariable = _returnVariable;
            _returnVariable = GetNewTempVar();
            VisitData visitedBody = new VisitData();
            anonymousMethodExpression.Body.AcceptVisitor(this, visitedBody); 
            method.Cfg.AddRange(visitedBody.Cfg);
            // Only result nodes that are neither plain literals nor plain identifiers are kept as
            // statements: a call left in Results stays, while a bare x or 1 is dropped.
            method.Cfg.AddRange(visitedBody.Results.Where(NotLiteralOrIdentifier));
            method.Declarations.AddRange(visitedBody.Declarations);
            method.VariableDeclarations.AddRange(visitedBody.VariableDeclarations);
            // A Return is emitted only when a return with a value appears somewhere among the
            // body's descendants. A body with only bare returns, or with none, ends without a
            // Return, and its temp return variable is then not declared.
            if (anonymousMethodExpression.Body.Descendants.OfType<ReturnStatement>().Any(statement => !statement.Expression.IsNull))
            {
                var resultIdentifier = new ArIdentifier(_returnVariable);
                method.VariableDeclarations.Add(resultIdentifier);
                method.Cfg.Add(new Return(resultIdentifier));
            }
            _returnVariable = oldReturnVariable;
            
            // The generated method is passed up as a declaration, so it ends up in whichever type
            // or method collects the enclosing Declarations.
            data.Declarations.Add(method);
            data.Results.Add(new ArIdentifier(methodName));
            return Null.Instance;
        }

        public Null VisitAnonymousTypeCreateExpression(AnonymousTypeCreateExpression anonymousTypeCreateExpression, VisitData data)
        {
            PrintUnimplementedVisit(anonymousTypeCreateExpression);

            return VisitChildren(anonymousTypeCreateExpression, data);
        }

        /// <summary>
        /// Yields a zero-argument invocation of the type name that RemoveParamType produces. Size
        /// arguments and initializer values are visited for the statements they produce, but they
        /// are not passed to that invocation.
        /// </summary>
        public Null VisitArrayCreateExpression(ArrayCreateExpression arrayCreateExpression, VisitData data)
        {
            var initializerVisitData = new VisitData();
            arrayCreateExpression.Initializer.AcceptVisitor(this, initializerVisitData);
            data.Merge(initializerVisitData);

            // Calls and assignments among the initializer's values, such as f() in new[] { f() },
            // are kept as statements; literals and identifiers in it are dropped.
            data.Cfg.AddRange(initializerVisitData.Results.Where(x => x is MethodInvocation || x is ArAssignment));

            foreach (var arrayArg in arrayCreateExpression.Arguments)
            {
                var argVisitData = new VisitData();
                arrayArg.AcceptVisitor(this, argVisitData);
                data.Merge(argVisitData);
            }

            var methodInvocation = new MethodInvocation(new ArIdentifier(RemoveParamType(arrayCreateExpression.Type)), new List<ArNode>());
            data.Results.Add(methodInvocation);

            return Null.Instance;
        }

        public Null VisitArrayInitializerExpression(ArrayInitializerExpression arrayInitializerExpression, VisitData
            data)
        {
            PrintUnimplementedVisit(arrayInitializerExpression);
            return VisitChildren(arrayInitializerExpression, data);
        }

        /// <summary>
        /// The as-operator and casts are transparent: only the operand is visited, into the same
        /// data, so (T)x yields exactly x's results.
        /// </summary>
        public Null VisitAsExpression(AsExpression asExpression, VisitData data)
        {
            return asExpression.Expression.AcceptVisitor(this, data);
        }

        /// <summary>
        /// The right side is visited before the left. Each left result receives one assignment per
        /// non-literal right result and is then passed up as the expression's value, so a chained a
        /// = b = f() records b := f() and then a := b. For x = f() the Cfg gets x := f() and the
        /// result is x; for x = 5 no assignment is recorded. The operator is not read, so x += y is
        /// recorded like x = y.
        /// </summary>
        public Null VisitAssignmentExpression(AssignmentExpression assignmentExpression, VisitData data)
        {    
            var assignedVisitData = new VisitData();
            var assignerVisitData = new VisitData();
            assignmentExpression.Right.AcceptVisitor(this, assignedVisitData);
            assignmentExpression.Left.AcceptVisitor(this, assignerVisitData);
            data.Merge(assignerVisitData);
            data.Merge(assignedVisitData);
            foreach (var assignerResult in assignerVisitData.Results)
            {
                AddAssignmentsToNonLiterals(data.Cfg, assignerResult, assignedVisitData.Results);
                data.Results.Add(assignerResult);
            }
            return Null.Instance;
        }

        /// <summary>
        /// Yields the identifier "base"; the node's children are then visited into the same data.
        /// </summary>
        public Null VisitBaseReferenceExpression(BaseReferenceExpression baseReferenceExpression, VisitData data)
        {
            var id = new ArIdentifier(BaseKeyword);
            data.Results.Add(id);

            return VisitChildren(baseReferenceExpression, data);
        }

        /// <summary>
        /// Both operands are visited first; then a new temp is declared and assigned every
        /// non-literal result of each side, and the temp becomes the expression's value. For f() +
        /// 1 the Cfg gets t := f() and the result is t; for a + b it gets t := a and t := b. The
        /// temp is created after the operands, so nested operators get lower numbers: in (a + b) +
        /// c the inner temp precedes the outer one. The operator kind is not recorded.
        /// </summary>
        public Null VisitBinaryOperatorExpression(BinaryOperatorExpression binaryOperatorExpression, VisitData data)
        {   
            var leftVisitData = new VisitData();
            var rightVisitData = new VisitData();
            binaryOperatorExpression.Left.AcceptVisitor(this, leftVisitData);
            binaryOperatorExpression.Right.AcceptVisitor(this, rightVisitData);
            var idOperator = new ArIdentifier(GetNewTempVar());

            data.VariableDeclarations.Add(idOperator);

            // The operands are merged, so their Cfg, declarations and variable declarations are
            // passed up.
            data.Merge(leftVisitData);
            data.Merge(rightVisitData);
            AddAssignmentsToNonLiterals(data.Cfg, idOperator, leftVisitData.Results);
            AddAssignmentsToNonLiterals(data.Cfg, idOperator, rightVisitData.Results);

            data.Results.Add(idOperator);

            return Null.Instance;
        }

        private static string GetNewTempVar()
        {
            const string baseName = "___ws___temp___";
            var varSerial = _tempVarSerialId++;
            return baseName + varSerial;
        }
        
        private static string GetNewTempMethod()
        {
            const string baseName = "___ws___temp___method___";
            var varSerial = _tempVarSerialId++;
            return baseName + varSerial;
        }

        public Null VisitCastExpression(CastExpression castExpression, VisitData data)
        {
            return castExpression.Expression.AcceptVisitor(this, data);
        }

        public Null VisitCheckedExpression(CheckedExpression checkedExpression, VisitData data)
        {
            PrintUnimplementedVisit(checkedExpression);
            return VisitChildren(checkedExpression, data);
        }

        /// <summary>
        /// All condition results, bare identifiers included, go straight into Cfg, so a call such
        /// as f() in f() ? a : b becomes a statement. Both branches are then visited, and a new
        /// temp receives each branch's non-literal results: c ? g() : 0 adds t := g() and yields t,
        /// with 0 dropped.
        /// </summary>
        public Null VisitConditionalExpression(ConditionalExpression conditionalExpression, VisitData data)
        {
            var conditionVisitData = new VisitData();
            conditionalExpression.Condition.AcceptVisitor(this, conditionVisitData);
            data.Merge(conditionVisitData);
            data.Cfg.AddRange(conditionVisitData.Results);

            var trueVisitData = new VisitData();
            var falseVisitData = new VisitData();
            conditionalExpression.TrueExpression.AcceptVisitor(this, trueVisitData);
            conditionalExpression.FalseExpression.AcceptVisitor(this, falseVisitData);
            data.Merge(trueVisitData);
            data.Merge(falseVisitData);

            var conditionalIdentifier = new ArIdentifier(GetNewTempVar());
            data.VariableDeclarations.Add(conditionalIdentifier);
            AddAssignmentsToNonLiterals(data.Cfg, conditionalIdentifier, trueVisitData.Results);
            AddAssignmentsToNonLiterals(data.Cfg, conditionalIdentifier, falseVisitData.Results);

            data.Results.Add(conditionalIdentifier);
            return Null.Instance;
        }

        public Null VisitDeclarationExpression(DeclarationExpression declarationExpression, VisitData data)
        {
            PrintUnimplementedVisit(declarationExpression);
            return VisitChildren(declarationExpression, data);
        }

        /// <summary>
        /// default(T) of any type is recorded as the literal "null", the same literal that a null
        /// reference produces; the literal filters then keep it out of assignments.
        /// </summary>
        public Null VisitDefaultValueExpression(DefaultValueExpression defaultValueExpression, VisitData data)
        {
            data.Results.Add(new Literal(Literal.LiteralString, "null"));
            return Null.Instance;

        }

        public Null VisitDirectionExpression(DirectionExpression directionExpression,
            VisitData data)
        {
            PrintUnimplementedVisit(directionExpression);

            return VisitChildren(directionExpression, data);
        }

        /// <summary>
        /// Routes through VisitIdentifier, so a local-function name used as a call target is
        /// rewritten to its container.name form.
        /// </summary>
        public Null VisitIdentifierExpression(IdentifierExpression identifierExpression,
            VisitData data)
        {
            identifierExpression.IdentifierToken.AcceptVisitor(this, data);
            return Null.Instance;
        }

        /// <summary>
        /// The indexer's value is the target's results alone: a[f(i)] yields a, and only the index
        /// arguments' method calls, here f(i), are added as statements. The index values themselves
        /// are not represented.
        /// </summary>
        public Null VisitIndexerExpression(IndexerExpression indexerExpression, VisitData data)
        {
            var targetVisitData = new VisitData();
            indexerExpression.Target.AcceptVisitor(this, targetVisitData);
            data.Merge(targetVisitData);

            foreach (var indexArgument in indexerExpression.Arguments)
            {
                var argVisitData = new VisitData();
                indexArgument.AcceptVisitor(this, argVisitData);
                data.Merge(argVisitData);
                data.Cfg.AddRange(argVisitData.Results.Where(result => result is MethodInvocation));
            }
            
            data.Results.AddRange(targetVisitData.Results);

            return Null.Instance;
        }

        /// <summary>
        /// Each element's Cfg and results are appended to Cfg directly with no filtering, so an
        /// interpolated call such as {f()} becomes a statement. No other part of the elements' data
        /// is passed up, and the string itself yields no result.
        /// </summary>
        public Null VisitInterpolatedStringExpression(InterpolatedStringExpression interpolatedStringExpression,
            VisitData data)
        {
            foreach (var element in interpolatedStringExpression.Content)
            {
                var contentVisitData = new VisitData();
                element.AcceptVisitor(this, contentVisitData);
                data.Cfg.AddRange(contentVisitData.Cfg);
                data.Cfg.AddRange(contentVisitData.Results);
            }

            return Null.Instance;
        }

        /// <summary>
        /// Out and ref arguments are treated alike: both mark the argument as receiving the call's
        /// value.
        /// </summary>
        private static bool IsOutArgument(DirectionExpression outArg)
        {
            return outArg.FieldDirection.Equals(FieldDirection.Out) ||
                                   outArg.FieldDirection.Equals(FieldDirection.Ref);
        }

        /// <summary>
        /// The target is visited first, and its first result becomes the callee; First throws
        /// InvalidOperationException if the target yields nothing.
        /// </summary>
        public Null VisitInvocationExpression(InvocationExpression invocationExpression, VisitData data)
        {
            var targetVisitData = new VisitData();
            invocationExpression.Target.AcceptVisitor(this, targetVisitData);
            data.Merge(targetVisitData);

            var target = targetVisitData.Results.First();

            var args = new List<ArNode>();
            var methodInvocationNode = new MethodInvocation(target, args);

            foreach (var arg in invocationExpression.Arguments)
            {
                var argVisitData = new VisitData();
                arg.AcceptVisitor(this, argVisitData);
                data.Merge(argVisitData);

                // Only the first result of each argument is passed, and none for an argument without
                // one, such as an interpolated string. Any extra results reach data only through
                // Merge.
                args.AddRange(argVisitData.Results.Take(1));
            }

            // When there are out or ref arguments, the expression's value is the temp that holds
            // the call, not the call node itself.
            var outArgVar = AddAssignmentsToOutArgs(invocationExpression.Arguments, data, methodInvocationNode);

            if (outArgVar != null)
            {
                data.Results.Add(outArgVar);
            }
            else
            {
                data.Results.Add(methodInvocationNode);
            }
           
            return Null.Instance;
        }

        /// <summary>
        /// For f(out x, ref y) this declares a temp t and appends t := f(...), x := t and y := t,
        /// then returns t; without out or ref arguments it adds nothing and returns null. The call
        /// appears only inside the first assignment, and because t is an identifier, a block that
        /// keeps only the calls and assignments from Results does not record the call twice. Names
        /// come from the argument's text, so out obj.Field becomes the single identifier
        /// "obj.Field".
        /// </summary>
        private static ArIdentifier AddAssignmentsToOutArgs(AstNodeCollection<Expression> arguments, VisitData data, MethodInvocation methodInvocationNode)
        {
            var outArgs = arguments.OfType<DirectionExpression>().Where(IsOutArgument).Select(arg => new ArIdentifier(arg.Expression.ToString()));

            if (outArgs.Any())
            {
                var invocationReturnVar = new ArIdentifier(GetNewTempVar());
                data.VariableDeclarations.Add(invocationReturnVar);
                data.Cfg.Add(new ArAssignment(invocationReturnVar, methodInvocationNode));

                foreach (var outArg in outArgs)
                {
                    data.Cfg.Add(new ArAssignment(outArg, invocationReturnVar));
                }

                return invocationReturnVar;
            }

            return null;
        }

        public Null VisitIsExpression(IsExpression isExpression, VisitData data)
        {
            PrintUnimplementedVisit(isExpression);
            return VisitChildren(isExpression, data);
        }

        /// <summary>
        /// Lambdas are not turned into a separate ArMethod the way anonymous methods are; their
        /// parameters and body are visited straight into the enclosing data.
        /// </summary>
        public Null VisitLambdaExpression(LambdaExpression lambdaExpression, VisitData data)
        {
            PrintUnimplementedVisit(lambdaExpression);
            return VisitChildren(lambdaExpression, data);
        }

        /// <summary>
        /// Yields a MemberExpression on the target's first result, so this.x gives
        /// MemberExpression(this, "x"); First throws if the target yields nothing.
        /// </summary>
        public Null VisitMemberReferenceExpression(MemberReferenceExpression memberReferenceExpression, VisitData data)
        {
            var targetVisitData = new VisitData();
            memberReferenceExpression.Target.AcceptVisitor(this, targetVisitData);

            var target = targetVisitData.Results.First();
            data.Merge(targetVisitData);
 
            data.Results.Add(new MemberExpression(target, memberReferenceExpression.MemberName));
            return Null.Instance;
        }
        public Null VisitNamedArgumentExpression(NamedArgumentExpression namedArgumentExpression,
            VisitData data)
        {
            PrintUnimplementedVisit(namedArgumentExpression);
            return VisitChildren(namedArgumentExpression, data);
        }
        public Null VisitNamedExpression(NamedExpression namedExpression, VisitData data)
        {
            return VisitChildren(namedExpression, data);
        }

        public Null VisitNullReferenceExpression(NullReferenceExpression nullReferenceExpression, VisitData data)
        {
            data.Results.Add(new Literal(Literal.LiteralString, "null"));
            return Null.Instance;
        }

        /// <summary>
        /// The type name, with type arguments removed by RemoveParamType, becomes an identifier or
        /// an Import member. When that identifier begins with "System.Func", the first result of
        /// the first argument is yielded instead of a constructor call, and First throws if there
        /// are no arguments. Otherwise the result is an invocation of the type with each argument's
        /// first result, and out and ref arguments are handled as for a method call.
        /// </summary>
        public Null VisitObjectCreateExpression(ObjectCreateExpression objectCreateExpression, VisitData data)
        {
            var referencedType = RemoveParamType(objectCreateExpression.Type);
            ArNode memberExpressionForReferencedType =
                GetMemberExpressionWithImportForType(referencedType);

            if (IsSystemFuncType(memberExpressionForReferencedType))
            {
                Expression anonFunction = objectCreateExpression.Arguments.First();
                VisitData initializerVisitData = new VisitData();
                anonFunction.AcceptVisitor(this, initializerVisitData);
                data.Merge(initializerVisitData);
                data.Results.Add(initializerVisitData.Results.First());
            }
            else
            {
                var args = new List<ArNode>();
                foreach (var arg in objectCreateExpression.Arguments)
                {
                    var argVisitData = new VisitData();
                    arg.AcceptVisitor(this, argVisitData);
                    data.Merge(argVisitData);
            
                    args.AddRange(argVisitData.Results.Take(1));
                }

                var methodInvocationNode = new MethodInvocation(memberExpressionForReferencedType, args);

                var outArgVar = AddAssignmentsToOutArgs(objectCreateExpression.Arguments, data, methodInvocationNode);
                if (outArgVar != null)
                {
                    data.Results.Add(outArgVar);
                }
                else
                {
                    data.Results.Add(methodInvocationNode);
                }
            }

            return Null.Instance;
        }

        /// <summary>
        /// Strips type arguments from a type's text. A type with at most one child keeps its
        /// ToString text, so Foo stays "Foo". For a SimpleType with more children the first child's
        /// name wins, so List&lt;int&gt; becomes "List". For other types with two or more children,
        /// the first child (stripped recursively when it is a type) and the second child's text are
        /// joined with a dot when both are non-empty.
        /// </summary>
        private string RemoveParamType(AstType type)
        {
            string typeName = type.ToString();
            var children = type.Children.ToArray();

            if (children.Length > 1)
            {
                var firstChild = children[0];

                var firstChildName =
                    firstChild is AstType firstChildType ? RemoveParamType(firstChildType) : firstChild.ToString();
                string secondChildName = children[1].ToString();

                if (type is SimpleType && !string.IsNullOrEmpty(firstChildName))
                {
                    typeName = firstChildName;
                }
                else if (!string.IsNullOrEmpty(firstChildName) &&
                         !string.IsNullOrEmpty(secondChildName))
                {
                    typeName = firstChildName + "." + secondChildName;
                }
            }

            return typeName;
        }

        /// <summary>
        /// Prefix test on a plain identifier's name; MemberExpression results, such as those
        /// produced for imported types, never match.
        /// </summary>
        private bool IsSystemFuncType(ArNode typeId)
        {
            return typeId is ArIdentifier identifier && identifier.Name.StartsWith(SystemFuncBeginning);
        }

        public Null VisitOutVarDeclarationExpression(OutVarDeclarationExpression outVarDeclarationExpression, VisitData data)
        {
            PrintUnimplementedVisit(outVarDeclarationExpression);
            return VisitChildren(outVarDeclarationExpression, data);
        }

        /// <summary>
        /// Parentheses add nothing: the inner expression's results go straight into data.
        /// </summary>
        public Null VisitParenthesizedExpression(ParenthesizedExpression parenthesizedExpression, VisitData data)
        {
            return VisitChildren(parenthesizedExpression, data);
        }

        public Null VisitParenthesizedVariableDesignation(ParenthesizedVariableDesignation parenthesizedVariableDesignation, VisitData data)
        {
            PrintUnimplementedVisit(parenthesizedVariableDesignation);
            return VisitChildren(parenthesizedVariableDesignation, data);
        }

        public Null VisitRecursivePatternExpression(RecursivePatternExpression recursivePatternExpression, VisitData data)
        {
            PrintUnimplementedVisit(recursivePatternExpression);
            return VisitChildren(recursivePatternExpression, data);
        }

        /// <summary>
        /// The children are visited for the statements they produce, and the expression's value is
        /// a fixed literal, which the assignment and return handling then leave out.
        /// </summary>
        public Null VisitPointerReferenceExpression(PointerReferenceExpression pointerReferenceExpression,
            VisitData data)
        {
            var pointerVisitData = new VisitData();
            VisitChildren(pointerReferenceExpression, pointerVisitData);
            data.Merge(pointerVisitData);
            data.Results.Add(new Literal(Literal.LiteralString, "UnsafePointerReference"));
            
            return Null.Instance;
        }

        /// <summary>
        /// Any constant, whether number, string, char or bool, becomes a literal carrying its
        /// ToString text.
        /// </summary>
        public Null VisitPrimitiveExpression(PrimitiveExpression primitiveExpression, VisitData data)
        {
            data.Results.Add(new Literal(Literal.LiteralString, primitiveExpression.Value.ToString()));
            return Null.Instance;
        }

        /// <summary>
        /// Follows the same pattern as pointer references: the operand's data is merged and the
        /// value is a fixed literal.
        /// </summary>
        public Null VisitSizeOfExpression(SizeOfExpression sizeOfExpression, VisitData data)
        {
            var sizeOfVisitData = new VisitData();
            VisitChildren(sizeOfExpression, sizeOfVisitData);
            data.Merge(sizeOfVisitData);

            data.Results.Add(new Literal(Literal.LiteralString, "sizeof"));
            return Null.Instance;        
        }

        public Null VisitStackAllocExpression(StackAllocExpression stackAllocExpression, VisitData data)
        {
            PrintUnimplementedVisit(stackAllocExpression);
            return VisitChildren(stackAllocExpression, data);
        }

        public Null VisitSingleVariableDesignation(SingleVariableDesignation singleVariableDesignation, VisitData data)
        {
            PrintUnimplementedVisit(singleVariableDesignation);
            return VisitChildren(singleVariableDesignation, data);
        }

        public Null VisitSwitchExpression(SwitchExpression switchExpression, VisitData data)
        {
            PrintUnimplementedVisit(switchExpression);
            return VisitChildren(switchExpression, data);
        }

        public Null VisitSwitchExpressionSection(SwitchExpressionSection switchExpressionSection, VisitData data)
        {
            PrintUnimplementedVisit(switchExpressionSection);
            return VisitChildren(switchExpressionSection, data);
        }

        public Null VisitThisReferenceExpression(ThisReferenceExpression thisReferenceExpression, VisitData data)
        {
            data.Results.Add(new ArIdentifier(ThisKeyword));

            return Null.Instance;
        }

        public Null VisitThrowExpression(ThrowExpression throwExpression, VisitData data)
        {
            PrintUnimplementedVisit(throwExpression);
            return VisitChildren(throwExpression, data);
        }

        public Null VisitTupleExpression(TupleExpression tupleExpression, VisitData data)
        {
            PrintUnimplementedVisit(tupleExpression);
            return VisitChildren(tupleExpression, data);
        }

        /// <summary>
        /// Here the type is looked up by its full text with type arguments included, whereas object
        /// creation strips them first; typeof(List&lt;int&gt;) is therefore looked up as
        /// "List&lt;int&gt;".
        /// </summary>
        public Null VisitTypeOfExpression(TypeOfExpression typeOfExpression, VisitData data)
        {
            var referencedType = typeOfExpression.Type.ToString();
            data.Results.Add(GetMemberExpressionWithImportForType(referencedType));
            return Null.Instance;
        }

        public Null VisitTypeReferenceExpression(TypeReferenceExpression typeReferenceExpression, VisitData data)
        {
            var referencedType = typeReferenceExpression.Type.ToString();
            data.Results.Add(GetMemberExpressionWithImportForType(referencedType));    

            return Null.Instance;
        }

        /// <summary>
        /// A missing key leaves dll null. A null or empty dll, or a type counted as local, gives a
        /// plain identifier. Otherwise the type becomes a MemberExpression on an Import: with
        /// typeToDll {"Foo": "Lib.dll"} and Foo not local, the result is Import("Foo",
        /// "Lib.dll").Foo.
        /// </summary>
        private ArNode GetMemberExpressionWithImportForType(string referencedType)
        {
            _typeToDll.TryGetValue(referencedType, out var dll);
            if (String.IsNullOrEmpty(dll) || _typeNamesInThisDll.Contains(referencedType))
            {
                return new ArIdentifier(referencedType);
            }
            else
            {
                var importField = new Import(referencedType, dll);
                return new MemberExpression(importField, referencedType);
            }
        }

        /// <summary>
        /// The operator is ignored, so -x, !f() and i++ all yield their operand's results.
        /// </summary>
        public Null VisitUnaryOperatorExpression(UnaryOperatorExpression unaryOperatorExpression, VisitData data)
        {
            return VisitChildren(unaryOperatorExpression, data);
        }

        public Null VisitUncheckedExpression(UncheckedExpression uncheckedExpression, VisitData data)
        {
            PrintUnimplementedVisit(uncheckedExpression);
            return VisitChildren(uncheckedExpression, data);
        }

        public Null VisitUndocumentedExpression(UndocumentedExpression undocumentedExpression, VisitData data)
        {
            PrintUnimplementedVisit(undocumentedExpression);
            return VisitChildren(undocumentedExpression, data);
        }

        public Null VisitWithInitializerExpression(WithInitializerExpression withInitializerExpression, VisitData data)
        {
            PrintUnimplementedVisit(withInitializerExpression);
            return VisitChildren(withInitializerExpression, data);
        }

        public Null VisitQueryExpression(QueryExpression queryExpression, VisitData data)
        {
            PrintUnimplementedVisit(queryExpression);
            return VisitChildren(queryExpression, data);
        }

        public Null VisitQueryContinuationClause(QueryContinuationClause queryContinuationClause, VisitData data)
        {
            PrintUnimplementedVisit(queryContinuationClause);
            return VisitChildren(queryContinuationClause, data);
        }

        public Null VisitQueryFromClause(QueryFromClause queryFromClause, VisitData data)
        {
            PrintUnimplementedVisit(queryFromClause);
            return VisitChildren(queryFromClause, data);
        }

        public Null VisitQueryLetClause(QueryLetClause queryLetClause, VisitData data)
        {
            PrintUnimplementedVisit(queryLetClause);
            return VisitChildren(queryLetClause, data);
        }

        public Null VisitQueryWhereClause(QueryWhereClause queryWhereClause, VisitData data)
        {
            PrintUnimplementedVisit(queryWhereClause);
            return VisitChildren(queryWhereClause, data);
        }

        public Null VisitQueryJoinClause(QueryJoinClause queryJoinClause, VisitData data)
        {
            PrintUnimplementedVisit(queryJoinClause);
            return VisitChildren(queryJoinClause, data);
        }

        public Null VisitQueryOrderClause(QueryOrderClause queryOrderClause, VisitData data)
        {
            PrintUnimplementedVisit(queryOrderClause);
            return VisitChildren(queryOrderClause, data);
        }

        public Null VisitQueryOrdering(QueryOrdering queryOrdering, VisitData data)
        {
            PrintUnimplementedVisit(queryOrdering);
            return VisitChildren(queryOrdering, data);
        }

        public Null VisitQuerySelectClause(QuerySelectClause querySelectClause, VisitData data)
        {
            PrintUnimplementedVisit(querySelectClause);
            return VisitChildren(querySelectClause, data);
        }
 
        public Null VisitQueryGroupClause(QueryGroupClause queryGroupClause, VisitData data)
        {
            PrintUnimplementedVisit(queryGroupClause);
            return VisitChildren(queryGroupClause, data);
        }

        /// <summary>
        /// Attributes and their arguments add nothing to the output.
        /// </summary>
        public Null VisitAttribute(ICSharpCode.Decompiler.CSharp.Syntax.Attribute attribute, VisitData data)
        {
            return Null.Instance;
        }

        public Null VisitAttributeSection(AttributeSection attributeSection, VisitData data)
        {
            return Null.Instance;
        }

        public Null VisitDelegateDeclaration(DelegateDeclaration delegateDeclaration, VisitData
            data)
        {
            PrintUnimplementedVisit(delegateDeclaration);
            return VisitChildren(delegateDeclaration, data);
        }

        public Null VisitExtensionDeclaration(ExtensionDeclaration extensionDeclaration, VisitData data)
        {
            PrintUnimplementedVisit(extensionDeclaration);
            return VisitChildren(extensionDeclaration, data);
        }

        /// <summary>
        /// Sets the path to the namespace's full name, not to the previous path plus this name, and
        /// restores the old value afterwards. Only declarations are passed up; any Cfg, results or
        /// variable declarations gathered at namespace level are dropped.
        /// </summary>
        public Null VisitNamespaceDeclaration(NamespaceDeclaration namespaceDeclaration, VisitData data)
        {
            VisitData namespaceVisitData = new VisitData();

            
            var previousNamespace = _currentNamespace;
            _currentNamespace = namespaceDeclaration.FullName;

            VisitChildren(namespaceDeclaration, namespaceVisitData);
            data.Declarations.AddRange(namespaceVisitData.Declarations);

            _currentNamespace = previousNamespace;
            
            return Null.Instance;
        }

        /// <summary>
        /// Builds an ArClass named by the enclosing path plus the type name, e.g. "N.Outer.Inner",
        /// and extends _currentNamespace the same way so members see the class's full name. Members
        /// are visited into one VisitData, where methods and nested classes arrive as Declarations
        /// and field initializers as Cfg. Local functions are then moved under their containing
        /// methods, a constructor is created when none was declared, and the field-initializer
        /// statements are copied into each constructor.
        /// </summary>
        public Null VisitTypeDeclaration(TypeDeclaration typeDeclaration, VisitData data)
        {
            var typeNode = new ArClass((string.IsNullOrEmpty(_currentNamespace)? "" : _currentNamespace + ".")+typeDeclaration.Name);
            VisitData typeVisitData = new VisitData();

            var previousNamespace = _currentNamespace;
            if(string.IsNullOrEmpty(_currentNamespace))
            {
                _currentNamespace = typeDeclaration.Name;
            }
            else
            {
                _currentNamespace = _currentNamespace + "." + typeDeclaration.Name;
            }

            // Bases are recorded before the members are visited because
            // VisitConstructorDeclaration calls AddCallToBaseConstructor while the members are
            // walked; a declared constructor would get no base calls if they were recorded later.
            // The class declares "base" whenever it lists any base type, interfaces included.
            if (typeDeclaration.BaseTypes.Any())
            {
                typeNode.VariableDeclarations.Add(new ArIdentifier(BaseKeyword));

                foreach (var baseType in typeDeclaration.BaseTypes)
                {
                    var typeName = RemoveParamType(baseType);
                    var idNode = new ArIdentifier(typeName);
                    typeNode.SuperClassExpressions.Add(idNode);
                    var resolveResult = baseType.GetResolveResult();
                    
                    // The map and the interface set are keyed by the base's full text, while the
                    // superclass expression uses the stripped name: for Base<int> the map stores
                    // "Base<int>" and SuperClassExpressions gets "Base". The interface flag comes
                    // from the base's resolved type kind.
                    AddBasesToClass(typeNode.Name, baseType.ToString(), resolveResult.Type.Kind == ICSharpCode.Decompiler.TypeSystem.TypeKind.Interface);
                }
            }

            string lastVisitedClass = _lastVisitedClassName;
            _lastVisitedClassName = typeNode.Name;
            VisitChildren(typeDeclaration, typeVisitData);
            // Declarations whose names match a local-function entry registered in
            // typeVisitData.InternalFunction are separated out, and only the rest go to the class
            // directly. Both sequences are lazy queries over typeVisitData.Declarations and are
            // evaluated again on each use.
            var (localDeclarations, nonLocalDeclarations) = GetLocalAndNonLocalDeclarations(typeVisitData);
            typeNode.Declarations.AddRange(nonLocalDeclarations);
            AddLocalMethodsDeclarationsToNonLocal(localDeclarations, nonLocalDeclarations, typeVisitData.InternalFunction, typeNode);
            typeNode.VariableDeclarations.AddRange(typeVisitData.VariableDeclarations);
            
            // HasConstructor and FindAllConstructors identify constructors as declarations whose
            // name equals the class name. This works because constructors are named with
            // _currentNamespace.
            if (!HasConstructor(typeNode))
            {
                // CreateConstructor and AddCallToBaseConstructor read _currentNamespace, which
                // still names this type here because it is restored only at the end. That is what
                // gives the created constructor the class's name, so FindAllConstructors includes
                // it.
                var constructor = CreateConstructor();

                AddCallToBaseConstructor(constructor);
                //adding the constructor to types
                typeNode.Declarations.Add(constructor);
            }

            foreach (var constructor in FindAllConstructors(typeNode))
            {
                constructor.Cfg.AddRange(typeVisitData.Cfg); //The assignments for variable initializers are added to all constructors because it is not possible to determine
                //which constructor is the correct for a given object. 
            }

            // The class keeps the same statements in its own Cfg as well; AddRange adds the same
            // node objects, so the class and each constructor share them.
            typeNode.Cfg.AddRange(typeVisitData.Cfg);
            data.Declarations.Add(typeNode);
            // The path is restored only after all constructor work, since that work reads it.
            _currentNamespace = previousNamespace;
            _lastVisitedClassName = lastVisitedClass;
            return Null.Instance;
        }

        /// <summary>
        /// For each local function, finds its registered name entry and attaches the declaration to
        /// every method whose name equals the entry's OutMethod, or to the class if no method
        /// matches. A local function registered from "&lt;Run&gt;g__Helper|0_1" carries the name
        /// "Run.Helper" at this point.
        /// </summary>
        private void AddLocalMethodsDeclarationsToNonLocal(IEnumerable<ArType> localDecl, IEnumerable<ArType> nonLocalDecl, List<VisitData.LocalMethodName> internalFunctions, ArClass typeNode)
        {

            foreach (var localMethod in localDecl)
            {
                var localFunction = internalFunctions
                    .Where(localMethodName => localMethodName.FullyQualifiedName.Equals(localMethod.Name))
                    .FirstOrDefault();

                if (localFunction != null)
                {
                    var outMethod = localFunction.OutMethod;
                    localMethod.Name = localFunction.FullyQualifiedName;
                    AddDeclarationToCallerMethods(nonLocalDecl, typeNode, outMethod, localMethod);
                }
            }
        }

        private static void AddDeclarationToCallerMethods(IEnumerable<ArType> nonLocalDecl, ArClass typeNode, string outMethod, ArType localMethod)
        {
            var callerMethods = nonLocalDecl
                .Where(decl => decl.Name.Equals(outMethod));
            if(callerMethods.Any())
            {
                foreach (var callerMethod in callerMethods)
                {
                    callerMethod.Declarations.Add(localMethod);
                }
            } else
            {
                typeNode.Declarations.Add(localMethod);
            }
        }

        /// <summary>
        /// TransformMethodNameAndUpdateData adds the InternalFunction entries while the type's
        /// methods are visited into this same VisitData, so a declaration counts as local when its
        /// name equals one of those fully qualified names.
        /// </summary>
        private (IEnumerable<ArType> localDeclarations, IEnumerable<ArType> nonLocalDeclarations) GetLocalAndNonLocalDeclarations(VisitData data)
        {
            var localDeclarations = data.Declarations.Where(decl => data.InternalFunction
                    .Any(localMethodName => localMethodName.FullyQualifiedName.Equals(decl.Name)));
            var nonLocalDeclarations = data.Declarations.Except(localDeclarations);
            return (localDeclarations, nonLocalDeclarations);
        }

        /// <summary>
        /// A repeated base name is appended again, and the interface set only grows.
        /// </summary>
        private void AddBasesToClass(string typeNodeName, string baseName, bool isInterface)
        {
            if (!_typeToBaseNameMap.ContainsKey(typeNodeName))
            {
                _typeToBaseNameMap.Add(typeNodeName, new List<string>());
            }

            _typeToBaseNameMap[typeNodeName].Add(baseName);

            if (isInterface)
            {
                _interfaceSet.Add(baseName);
            }
        }

        /// <summary>
        /// Constructors are recognised purely by name equality with the class's full name.
        /// </summary>
        private List<ArType> FindAllConstructors(ArClass arClass)
        {
            return arClass.Declarations.FindAll(declaration => declaration.Name.Equals(arClass.Name));
        }

        /// <summary>
        /// The constructor takes only "this" and declares it. Its name is read from
        /// _currentNamespace, so callers must invoke this while that path names the class.
        /// </summary>
        private ArMethod CreateConstructor()
        {
            var parameters = new List<string>()
            {
                ThisKeyword
            };

            return new ArMethod(_currentNamespace, parameters)
            {
                VariableDeclarations = { new ArIdentifier(ThisKeyword) }
            };
        }

        private static bool HasConstructor(ArType typeNode)
        {
            string typeName = typeNode.Name;

            return typeNode.Declarations.Any(declaration => declaration.Name.Equals(typeName));
        }

        public Null VisitUsingAliasDeclaration(UsingAliasDeclaration usingAliasDeclaration,
            VisitData data)
        {
            PrintUnimplementedVisit(usingAliasDeclaration);
            return VisitChildren(usingAliasDeclaration, data);
        }

        public Null VisitUsingDeclaration(UsingDeclaration usingDeclaration, VisitData data)
        {
            PrintUnimplementedVisit(usingDeclaration);
            return VisitChildren(usingDeclaration, data);
        }

        public Null VisitExternAliasDeclaration(ExternAliasDeclaration externAliasDeclaration,
            VisitData data)
        {
            PrintUnimplementedVisit(externAliasDeclaration);
            return VisitChildren(externAliasDeclaration, data);
        }

        /// <summary>
        /// Each statement is visited into its own data and merged, and of its results only
        /// MethodInvocation and ArAssignment nodes become statements. So f(); is kept as a call,
        /// and int y = g(); is kept as the assignment y := g() that the declaration leaves in
        /// Results. x = f(); adds nothing here, because its assignment is already in Cfg and its
        /// result x is an identifier.
        /// </summary>
        public Null VisitBlockStatement(BlockStatement blockStatement, VisitData data)
        {
            foreach (var statement in blockStatement.Statements)
            {
                var statementVisitData = new VisitData();
                statement.AcceptVisitor(this, statementVisitData);
                data.Merge(statementVisitData);
                data.Cfg.AddRange(statementVisitData.Results.Where(x => x is MethodInvocation || x is ArAssignment));
            }

            return Null.Instance;
        }

        public Null VisitBreakStatement(BreakStatement breakStatement, VisitData data)
        {
            PrintUnimplementedVisit(breakStatement);
            return VisitChildren(breakStatement, data);
        }

        public Null VisitCheckedStatement(CheckedStatement checkedStatement,
            VisitData data)
        {
            PrintUnimplementedVisit(checkedStatement);
            return VisitChildren(checkedStatement, data);
        }

        public Null VisitContinueStatement(ContinueStatement continueStatement, VisitData data)
        {
            PrintUnimplementedVisit(continueStatement);
            return VisitChildren(continueStatement, data);
        }

        public Null VisitDoWhileStatement(DoWhileStatement doWhileStatement,
            VisitData data)
        {
            PrintUnimplementedVisit(doWhileStatement);
            return VisitChildren(doWhileStatement, data);
        }

        public Null VisitEmptyStatement(EmptyStatement emptyStatement, VisitData data)
        {
            PrintUnimplementedVisit(emptyStatement);
            return VisitChildren(emptyStatement, data);
        }

        public Null VisitExpressionStatement(ExpressionStatement expressionStatement,
            VisitData data)
        {
            return expressionStatement.Expression.AcceptVisitor(this, data);
        }

        public Null VisitFixedStatement(FixedStatement fixedStatement, VisitData data)
        {
            PrintUnimplementedVisit(fixedStatement);
            return VisitChildren(fixedStatement, data);
        }

        /// <summary>
        /// Expands the loop into enumerator calls. For each result of the collection expression, a
        /// new temp t receives the result's GetEnumerator(), t.MoveNext() is called once, and the
        /// loop variable receives t's current-value getter; the body is then visited once. For
        /// foreach (var x in items) that gives t := items.GetEnumerator(), t.MoveNext() and x :=
        /// t.System.Collections.IEnumerator.get_Current().
        /// </summary>
        public Null VisitForeachStatement(ForeachStatement foreachStatement,
            VisitData data)
        {
            var expressionVisitData = new VisitData();
            foreachStatement.InExpression.AcceptVisitor(this, expressionVisitData);
            data.Merge(expressionVisitData);

            // The designation is cast to SingleVariableDesignation, so the loop must declare
            // exactly one variable; for any other designation the cast throws
            // InvalidCastException.
            ArIdentifier varOfLoop = new ArIdentifier(((SingleVariableDesignation)foreachStatement.VariableDesignation).Identifier);
            data.VariableDeclarations.Add(varOfLoop);

            foreach (var expressionResult in expressionVisitData.Results)
            {
                var forEachIterator =
                    new ArIdentifier(
                        GetNewTempVar());
                
                data.VariableDeclarations.Add(forEachIterator);
                
                var forEachGetEnumeratorMethodCall = new MethodInvocation(new MemberExpression(expressionResult,
                        GetEnumeratorMethodName),
                    new List<ArNode>());
                data.Cfg.Add(new ArAssignment(forEachIterator, forEachGetEnumeratorMethodCall));
                
                var forEachMoveNextMemberExpression = new MemberExpression(forEachIterator, MoveNextMethodName);
                data.Cfg.Add(new MethodInvocation(forEachMoveNextMemberExpression, new List<ArNode>()));
                
                var forEachCurrentMethod = new MethodInvocation(new MemberExpression(forEachIterator, CurrentFieldGetterMethodName),
                    new List<ArNode>());
                data.Cfg.Add(new ArAssignment(varOfLoop, forEachCurrentMethod));
            }

            var codeBlockVisit = new VisitData();
            foreachStatement.EmbeddedStatement.AcceptVisitor(this, codeBlockVisit);
            data.Merge(codeBlockVisit);

            return Null.Instance;
        }

        public Null VisitForStatement(ForStatement forStatement, VisitData data)
        {
            PrintUnimplementedVisit(forStatement);
            return VisitChildren(forStatement, data);
        }

        public Null VisitGotoCaseStatement(GotoCaseStatement gotoCaseStatement, VisitData data)
        {
            PrintUnimplementedVisit(gotoCaseStatement);
            return VisitChildren(gotoCaseStatement, data);
        }

        public Null VisitGotoDefaultStatement(GotoDefaultStatement gotoDefaultStatement, VisitData data)
        {
            PrintUnimplementedVisit(gotoDefaultStatement);
            return VisitChildren(gotoDefaultStatement, data);
        }

        public Null VisitGotoStatement(GotoStatement gotoStatement, VisitData data)
        {
            PrintUnimplementedVisit(gotoStatement);
            return VisitChildren(gotoStatement, data);
        }

        /// <summary>
        /// The condition and both branches are visited into the same data, so their results land
        /// side by side in one Results list and the enclosing block decides which become
        /// statements; no branching is recorded.
        /// </summary>
        public Null VisitIfElseStatement(IfElseStatement ifElseStatement, VisitData data)
        {
            return VisitChildren(ifElseStatement, data);
        }

        public Null VisitLabelStatement(LabelStatement labelStatement, VisitData data)
        {
            PrintUnimplementedVisit(labelStatement);
            return VisitChildren(labelStatement, data);
        }

        public Null VisitLockStatement(LockStatement lockStatement, VisitData data)
        {
            PrintUnimplementedVisit(lockStatement);
            return VisitChildren(lockStatement, data);
        }

        /// <summary>
        /// Each non-literal result of the returned expression is assigned to the current return
        /// variable, so return f(); adds ret := f() and return a + b; adds ret := t for the binary
        /// temp t. Neither return; nor return 0; adds anything, because an absent expression yields
        /// no results and literals are skipped.
        /// </summary>
        public Null VisitReturnStatement(ReturnStatement returnStatement, VisitData data)
        {
            var returnVarVisitData = new VisitData();
            returnStatement.Expression.AcceptVisitor(this, returnVarVisitData);

            foreach (var result in returnVarVisitData.Results.Where(result => result.GetType() != typeof(Literal)))
            {
                var returnVarAssignment = new ArAssignment(new ArIdentifier(_returnVariable), result);
                data.Cfg.Add(returnVarAssignment);
            }

            data.Merge(returnVarVisitData);
            return Null.Instance;
        }
        /// <summary>
        /// Appends ret := p for each out or ref parameter p, so values written to those parameters
        /// flow into the method's return variable. VisitMethodDeclaration calls this after adding
        /// the body's Cfg, and AddReturnStatement then returns that variable.
        /// </summary>
        private void AddOutParamsReturnAssignments(List<ArNode> cfg)
        {
            _outParameters.ForEach(outParam =>
            {
                ArAssignment outParamReturnAssignment = new ArAssignment(new ArIdentifier(_returnVariable), new ArIdentifier(outParam));
                cfg.Add(outParamReturnAssignment);
            });

        }
        public Null VisitSwitchStatement(SwitchStatement switchStatement, VisitData data)
        {
            PrintUnimplementedVisit(switchStatement);
            return VisitChildren(switchStatement, data);
        }
        public Null VisitSwitchSection(SwitchSection switchSection, VisitData data)
        {
            PrintUnimplementedVisit(switchSection);
            return VisitChildren(switchSection, data);
        }

        public Null VisitCaseLabel(CaseLabel caseLabel, VisitData data)
        {
            PrintUnimplementedVisit(caseLabel);
            return VisitChildren(caseLabel, data);
        }

        /// <summary>
        /// The thrown expression, such as new E(), is walked into the same data; no control flow is
        /// recorded.
        /// </summary>
        public Null VisitThrowStatement(ThrowStatement throwStatement, VisitData data)
        {
            return VisitChildren(throwStatement, data);
        }

        /// <summary>
        /// Try, catch and finally blocks are visited into the same data, so their statements sit
        /// side by side with no record of exceptional flow.
        /// </summary>
        public Null VisitTryCatchStatement(TryCatchStatement tryCatchStatement, VisitData data)
        {
            return VisitChildren(tryCatchStatement, data);
        }

        public Null VisitCatchClause(CatchClause catchClause, VisitData data)
        {
            return VisitChildren(catchClause, data);
        }

        public Null VisitUncheckedStatement(UncheckedStatement uncheckedStatement, VisitData data)
        {
            PrintUnimplementedVisit(uncheckedStatement);
            return VisitChildren(uncheckedStatement, data);
        }

        public Null VisitUnsafeStatement(UnsafeStatement unsafeStatement, VisitData data)
        {
            PrintUnimplementedVisit(unsafeStatement);
            return VisitChildren(unsafeStatement, data);
        }

        public Null VisitUsingStatement(UsingStatement usingStatement, VisitData data)
        {
            PrintUnimplementedVisit(usingStatement);
            return VisitChildren(usingStatement, data);
        }

        /// <summary>
        /// For each declarator the variable is declared, and each non-literal initializer result is
        /// assigned to it; the assignments are placed in Results for the enclosing block to keep.
        /// int a = 1, b = f(); declares a and b and yields only b := f(), and a declarator without
        /// an initializer just declares its name.
        /// </summary>
        public Null VisitVariableDeclarationStatement(VariableDeclarationStatement variableDeclarationStatement, VisitData data)
        {
            foreach (var initializer in variableDeclarationStatement.Variables)
            {
                var idExpression = new ArIdentifier(initializer.Name);

                var initializerVisitData = new VisitData();
                initializer.Initializer.AcceptVisitor(this, initializerVisitData);
                data.Merge(initializerVisitData);
                data.VariableDeclarations.Add(idExpression);

                AddAssignmentsToNonLiterals(data.Results, idExpression, initializerVisitData.Results);
            }

            return Null.Instance;
            
        }

        /// <summary>
        /// Filters by exact runtime type, so only nodes whose type is Literal itself are skipped.
        /// Depending on the caller, the output list is a Cfg or a Results list.
        /// </summary>
        private static void AddAssignmentsToNonLiterals(List<ArNode> output, ArNode idExpr, IEnumerable<ArNode> rhsNodes)
        {
            var rhsNodesWithoutLiteral = rhsNodes.Where(initializer => initializer.GetType() != typeof(Literal));
            output.AddRange(rhsNodesWithoutLiteral.Select(nonLiteralInitializer => new ArAssignment(idExpr, nonLiteralInitializer)));
        }

        /// <summary>
        /// Local function statements get no dedicated translation; their children are walked into
        /// the caller's data.
        /// </summary>
        public Null VisitLocalFunctionDeclarationStatement(LocalFunctionDeclarationStatement localFunctionDeclarationStatement, VisitData data)
        {
            PrintUnimplementedVisit(localFunctionDeclarationStatement);
            return VisitChildren(localFunctionDeclarationStatement, data);
        }

        public Null VisitWhileStatement(WhileStatement whileStatement,
            VisitData data)
        {
            // The condition and body are walked into the same data, so the body is recorded once
            // and no loop structure is kept.
            PrintUnimplementedVisit(whileStatement);
            return VisitChildren(whileStatement, data);
        }

        public Null VisitYieldBreakStatement(YieldBreakStatement yieldBreakStatement, VisitData data)
        {
            return VisitChildren(yieldBreakStatement, data);
        }

        public Null VisitYieldReturnStatement(YieldReturnStatement yieldReturnStatement, VisitData data)
        {
            // The yielded expression's results go straight into this data; nothing is assigned to
            // the return variable.
            return VisitChildren(yieldReturnStatement, data);
        }

        public Null VisitAccessor(Accessor accessor, VisitData data)
        {
            PrintUnimplementedVisit(accessor);
            return VisitChildren(accessor, data);
        }

        /// <summary>
        /// Builds an ArMethod named by the class's full name, whose parameters are "this" followed
        /// by the declared names, all of them declared as variables. Its Cfg runs in this order:
        /// base constructor calls, the : base(...) or : this(...) initializer's statements and
        /// call, then the body's Cfg and all of its results unfiltered. For class D : B with D(int
        /// x) : base(x), the Cfg starts with this.base := B() followed by the call base(x).
        /// </summary>
        public Null VisitConstructorDeclaration(ConstructorDeclaration constructorDeclaration, VisitData data)
        {
            var parameters = new List<string>()
            {
                ThisKeyword
            };
            parameters.AddRange(constructorDeclaration.Parameters.Select(param=> param.Name));
           
            // The constructor is named by the enclosing type's full name, which is how
            // FindAllConstructors later finds it.
            ArMethod arMethod = new ArMethod(_currentNamespace, parameters);
            arMethod.VariableDeclarations.AddRange(parameters.Select(param => new ArIdentifier(param)));
            
            AddCallToBaseConstructor(arMethod);

            VisitData initializerVisitData = new VisitData();
            constructorDeclaration.Initializer.AcceptVisitor(this, initializerVisitData);
            data.Merge(initializerVisitData);

            arMethod.Cfg.AddRange(initializerVisitData.Cfg);
            arMethod.Cfg.AddRange(initializerVisitData.Results);
            arMethod.Declarations.AddRange(initializerVisitData.Declarations);
            arMethod.VariableDeclarations.AddRange(initializerVisitData.VariableDeclarations);
            
            VisitData bodyVisitData = new VisitData();
            constructorDeclaration.Body.AcceptVisitor(this, bodyVisitData);
            
            arMethod.Cfg.AddRange(bodyVisitData.Cfg);
            arMethod.Cfg.AddRange(bodyVisitData.Results);
            arMethod.Declarations.AddRange(bodyVisitData.Declarations);
            arMethod.VariableDeclarations.AddRange(bodyVisitData.VariableDeclarations);
            
            data.Declarations.Add(arMethod);
            
            return Null.Instance;
        }

        /// <summary>
        /// Adds this.base := B() with no arguments for each non-interface base B recorded under the
        /// current path; B becomes an Import member when it maps to another dll. For class C : B,
        /// IDisposable with IDisposable resolved as an interface, only the call to B is added.
        /// </summary>
        private void AddCallToBaseConstructor(ArMethod arMethod)
        {
            if (_typeToBaseNameMap.ContainsKey(_currentNamespace))
            {
                foreach (var baseType in _typeToBaseNameMap[_currentNamespace])
                {
                    if (!_interfaceSet.Contains(baseType))
                    {
                        ArAssignment baseCall = new ArAssignment(
                            new MemberExpression(new ArIdentifier(ThisKeyword), BaseKeyword),
                            new MethodInvocation(
                                GetMemberExpressionWithImportForType(baseType),
                                new List<ArNode>()));
                        arMethod.Cfg.Add(baseCall);
                    }
                }
            }
        }

        /// <summary>
        /// Each argument is visited once, and its first result is passed to the base or this call.
        /// </summary>
        public Null VisitConstructorInitializer(ConstructorInitializer constructorInitializer, VisitData data)
        {
            var args = new List<ArNode>();
            foreach (var arg in constructorInitializer.Arguments)
            {
                var argVisitData = new VisitData();
                arg.AcceptVisitor(this, argVisitData);
                data.Merge(argVisitData);

                args.AddRange(argVisitData.Results.Take(1));
            }

            // A this(...) call targets the class's full name, the same name its constructors
            // carry, while base(...) targets the identifier "base" rather than a base type name.
            var methodInvocationNode = new MethodInvocation(
                constructorInitializer.ConstructorInitializerType.Equals(ConstructorInitializerType.Base)
                        ? new ArIdentifier(BaseKeyword) : new ArIdentifier(_currentNamespace),
                    args);

            var outArgVar = AddAssignmentsToOutArgs(constructorInitializer.Arguments, data, methodInvocationNode);

            if (outArgVar != null)
            {
                data.Results.Add(outArgVar);
            }
            else
            {
                data.Results.Add(methodInvocationNode);
            }
           
            return Null.Instance;
        }

        public Null VisitDestructorDeclaration(DestructorDeclaration destructorDeclaration, VisitData data)
        {
            PrintUnimplementedVisit(destructorDeclaration);
            return VisitChildren(destructorDeclaration, data);
        }

        public Null VisitEnumMemberDeclaration(EnumMemberDeclaration enumMemberDeclaration, VisitData data)
        {
            PrintUnimplementedVisit(enumMemberDeclaration);
            return VisitChildren(enumMemberDeclaration, data);
        }

        public Null VisitEventDeclaration(EventDeclaration eventDeclaration, VisitData data)
        {
            PrintUnimplementedVisit(eventDeclaration);
            return VisitChildren(eventDeclaration, data);
        }

        public Null VisitCustomEventDeclaration(CustomEventDeclaration customEventDeclaration, VisitData data)
        {
            PrintUnimplementedVisit(customEventDeclaration);
            return VisitChildren(customEventDeclaration, data);
        }

        /// <summary>
        /// All child results are moved into Cfg, including the assignments that variable
        /// initializers leave in Results, so they join the class statements that
        /// VisitTypeDeclaration copies into each constructor. int x = Compute(); becomes x :=
        /// Compute(), with x as a plain identifier rather than a member of this.
        /// </summary>
        public Null VisitFieldDeclaration(FieldDeclaration fieldDeclaration, VisitData data)
        {

            var fieldVisitData = new VisitData();
            VisitChildren(fieldDeclaration, fieldVisitData);
            data.Merge(fieldVisitData);
            data.Cfg.AddRange(fieldVisitData.Results);
            return Null.Instance;         
           
        }

        public Null VisitIndexerDeclaration(IndexerDeclaration indexerDeclaration, VisitData data)
        {
            PrintUnimplementedVisit(indexerDeclaration);
            return VisitChildren(indexerDeclaration, data);
        }

        /// <summary>
        /// Turns a method into an ArMethod. Non-static methods get "this" as their first parameter
        /// and variable, every parameter is declared, and out or ref parameters are remembered for
        /// AddOutParamsReturnAssignments. The Cfg is the body's Cfg, then the out-parameter
        /// returns, then the body results that are neither plain literals nor identifiers, then the
        /// Return. The out-parameter list, static flag and return variable are swapped in for the
        /// body and restored at the end, so the enclosing visit gets its own values back.
        /// </summary>
        public Null VisitMethodDeclaration(MethodDeclaration methodDeclaration, VisitData data)
        {
            var oldOutParameters = _outParameters;
            _outParameters = new List<string>();

            
            var parameters = new List<string>();
            bool oldStaticState = InStaticMethod;
            // The name may be rewritten to container.name form and registered in
            // data.InternalFunction; data here is the enclosing type's VisitData, which
            // VisitTypeDeclaration later uses to move local functions.
            var methodName = 
                TransformMethodNameAndUpdateData(methodDeclaration.Name, data);
            var isMethodDeclarationStatic = IsStaticMethod(methodDeclaration);
            var arMethod = new ArMethod(methodName, parameters, isMethodDeclarationStatic);
            InStaticMethod = isMethodDeclarationStatic;
            if(!isMethodDeclarationStatic)
            {
                parameters.Add(ThisKeyword);
                arMethod.VariableDeclarations.Add(new ArIdentifier(ThisKeyword));
            }


            foreach (var originalParameter in methodDeclaration.Parameters)
            {
                parameters.Add(originalParameter.Name);
                if (IsOutParameter(originalParameter))
                {
                    _outParameters.Add(originalParameter.Name);
                }

                VisitData visitedParameter = new VisitData();
                originalParameter.AcceptVisitor(this, visitedParameter);
                data.Merge(visitedParameter);
                arMethod.VariableDeclarations.Add(new ArIdentifier(originalParameter.Name));
            }

            var oldReturnVariable = _returnVariable;
            _returnVariable = GetNewTempVar();
            VisitData bodyVisitData = new VisitData();
            methodDeclaration.Body.AcceptVisitor(this, bodyVisitData);
            arMethod.Cfg.AddRange(bodyVisitData.Cfg);
            AddOutParamsReturnAssignments(arMethod.Cfg);
            arMethod.VariableDeclarations.AddRange(bodyVisitData.VariableDeclarations);
            var results = bodyVisitData.Results.Where(NotLiteralOrIdentifier);
            arMethod.Cfg.AddRange(results);
            // A Return is added for non-void methods and also for void methods that have out or
            // ref parameters.
            AddReturnStatement(arMethod, IsVoidReturnType(methodDeclaration));
            arMethod.Declarations.AddRange(bodyVisitData.Declarations);
            data.Declarations.Add(arMethod);
            
            InStaticMethod = oldStaticState;
            _outParameters = oldOutParameters;
            _returnVariable = oldReturnVariable;
            
            return Null.Instance;
        }

        /// <summary>
        /// Compares the return type's text with "void", so only the keyword form counts as void.
        /// </summary>
        private bool IsVoidReturnType(MethodDeclaration methodDeclaration)
        {
            return methodDeclaration.ReturnType.ToString().Equals("void");
        }

        /// <summary>
        /// Out and ref parameters alike are treated as outputs that are returned through the return
        /// variable.
        /// </summary>
        private static bool IsOutParameter(ParameterDeclaration param)
        {
            return param.ParameterModifier.Equals(ICSharpCode.Decompiler.TypeSystem.ReferenceKind.Out) ||
                   param.ParameterModifier.Equals(ICSharpCode.Decompiler.TypeSystem.ReferenceKind.Ref);
        }

        /// <summary>
        /// A declared method's return variable is declared only here, and only when a Return is
        /// actually emitted.
        /// </summary>
        private void AddReturnStatement(ArMethod arMethod, bool isVoidReturnType)
        {
            // A method int Get() whose body contains no return statement still gets a Return of
            // its fresh return variable, which then has no assignments.
            if (_outParameters.Any() || !isVoidReturnType)
            {
                ArIdentifier resultIdentifier = new ArIdentifier(_returnVariable);
                arMethod.VariableDeclarations.Add(resultIdentifier);
                arMethod.Cfg.Add(new Return(resultIdentifier));
            }
            
        }

        /// <summary>
        /// Defaults to false, so an anonymous method outside any method, such as one in a field
        /// initializer, gets a "this" parameter.
        /// </summary>
        public bool InStaticMethod { get; set; }

        /// <summary>
        /// For "&lt;Run&gt;g__Helper|0_1" this returns "Run.Helper" and records an entry with
        /// container "Run" and function "Helper". Any name that fails the pattern is returned
        /// unchanged and records nothing.
        /// </summary>
        private string TransformMethodNameAndUpdateData(string methodName, VisitData data)
        {
            var methodNameResult = methodName;
            
            if (ParseLocalFunctionName(methodName, out var containerMethod, out var functionName))
            {
                var fullyQualifiedName = containerMethod + "." + functionName;
                var localMethodName = new VisitData.LocalMethodName(containerMethod, functionName, fullyQualifiedName);
                methodNameResult = localMethodName.FullyQualifiedName;
                data.InternalFunction.Add(localMethodName);
            }

            return methodNameResult;
        }
     
        /// <summary>
        /// Returns false with both outputs null for a null or blank name. Otherwise the outputs are
        /// filled from the groups even when the match fails, so callers must check the return value
        /// before using them.
        /// </summary>
        private bool ParseLocalFunctionName(string name, out string callerName, out string functionName)
        {
            callerName = null;
            functionName = null;

            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            var match = FunctionNameRegex.Match(name);
            
            callerName = match.Groups[1].Value;
            functionName = match.Groups[2].Value;
            return match.Success;
        }

        /// <summary>
        /// Compares exact runtime types, so subclasses of Literal or ArIdentifier pass the filter.
        /// </summary>
        private static bool NotLiteralOrIdentifier(ArNode result) => result.GetType() != typeof(Literal) && result.GetType() != typeof(ArIdentifier);

        /// <summary>
        /// A method counts as static when one of its direct child tokens reads "static".
        /// </summary>
        private static bool IsStaticMethod(AstNode methodDeclaration)
        {
            return methodDeclaration.Children.Any(child =>
                child is CSharpTokenNode && child.ToString().Equals(StaticKeyword));
        }

        public Null VisitOperatorDeclaration(OperatorDeclaration operatorDeclaration, VisitData data)
        {
            PrintUnimplementedVisit(operatorDeclaration);
            return VisitChildren(operatorDeclaration, data);
        }

        public Null VisitParameterDeclaration(ParameterDeclaration parameterDeclaration, VisitData data)
        {
            return VisitChildren(parameterDeclaration, data);
        }

        public Null VisitPropertyDeclaration(PropertyDeclaration propertyDeclaration, VisitData data)
        {
            PrintUnimplementedVisit(propertyDeclaration);
            return VisitChildren(propertyDeclaration, data);
        }

        /// <summary>
        /// Reached, for example, through VisitFieldDeclaration. It declares the name and leaves one
        /// assignment per non-literal initializer result in Results for the caller to place.
        /// </summary>
        public Null VisitVariableInitializer(VariableInitializer variableInitializer, VisitData data)
        {
            var initializerVisitData = new VisitData();
            var idExpr = new ArIdentifier(variableInitializer.NameToken.Name);

            variableInitializer.Initializer.AcceptVisitor(this, initializerVisitData);
            data.Merge(initializerVisitData);
            data.VariableDeclarations.Add(idExpr);
  
            AddAssignmentsToNonLiterals(data.Results, idExpr, initializerVisitData.Results);

            return Null.Instance;
        }

        private static ArAssignment GetAssignmentAndAddVariableDeclaration(VisitData data, VisitData rightVisitData, VisitData leftVisitData)
        {
            var rightResult = rightVisitData.Results.First();
            var leftPart = leftVisitData.Results.First();
            ArNode left;

            if (leftPart is ArIdentifier identifier)
            {
                data.VariableDeclarations.Add(identifier);
                left = new MemberExpression(new ArIdentifier(ThisKeyword), identifier.Name);
            }
            else
            {
                left = leftPart;
            }

            return new ArAssignment(left, rightResult);
        }

        private static bool IsMemberExpressionWithThis(VisitData leftVisitData)
        {
            var isInstanceVariable = false;

            if (leftVisitData.Results.First() is MemberExpression namedLeftExpression)
            {
                isInstanceVariable = namedLeftExpression.ObjectNode is ArIdentifier identifier &&
                                     identifier.Name.Equals(ThisKeyword);
            }

            return isInstanceVariable;
        }

        public Null VisitFixedFieldDeclaration(FixedFieldDeclaration fixedFieldDeclaration, VisitData data)
        {
            PrintUnimplementedVisit(fixedFieldDeclaration);
            return VisitChildren(fixedFieldDeclaration, data);
        }

        public Null VisitFixedVariableInitializer(FixedVariableInitializer fixedVariableInitializer, VisitData data)
        {
            PrintUnimplementedVisit(fixedVariableInitializer);
            return VisitChildren(fixedVariableInitializer, data);
        }

        /// <summary>
        /// Top-level children are visited straight into the caller's data, so its Declarations
        /// collect what namespaces and top-level types pass up.
        /// </summary>
        public Null VisitSyntaxTree(SyntaxTree syntaxTree, VisitData data)
        {

            VisitChildren(syntaxTree, data);

            return Null.Instance;
        }

        /// <summary>
        /// A type name reached by a child walk, such as a field or parameter type, yields an
        /// ArClass named by its identifier, without type arguments.
        /// </summary>
        public Null VisitSimpleType(SimpleType simpleType, VisitData data)
        {
            data.Results.Add(new ArClass(simpleType.Identifier));
            return Null.Instance;
        }

        /// <summary>
        /// Member types, composed types such as arrays or nullables, and primitive types yield
        /// nothing.
        /// </summary>
        public Null VisitMemberType(MemberType memberType, VisitData data)
        {
            return Null.Instance;
        }

        public Null VisitFunctionPointerType(FunctionPointerAstType functionPointerType, VisitData data)
        {
            PrintUnimplementedVisit(functionPointerType);
            return VisitChildren(functionPointerType, data);
        }

        public Null VisitInvocationType(InvocationAstType invocationType, VisitData data)
        {
            PrintUnimplementedVisit(invocationType);
            return VisitChildren(invocationType, data);
        }

        public Null VisitTupleType(TupleAstType tupleType, VisitData data)
        {
            PrintUnimplementedVisit(tupleType);
            return VisitChildren(tupleType, data);
        }

        public Null VisitTupleTypeElement(TupleTypeElement tupleTypeElement, VisitData data)
        {
            PrintUnimplementedVisit(tupleTypeElement);
            return VisitChildren(tupleTypeElement, data);
        }

        public Null VisitComposedType(ComposedType composedType, VisitData data)
        {
            return Null.Instance;
        }

        public Null VisitArraySpecifier(ArraySpecifier arraySpecifier, VisitData data)
        {
            PrintUnimplementedVisit(arraySpecifier);
            return VisitChildren(arraySpecifier, data);
        }

        public Null VisitPrimitiveType(PrimitiveType primitiveType, VisitData data)
        {
            return Null.Instance;
        }

        public Null VisitComment(Comment comment, VisitData data)
        {
            PrintUnimplementedVisit(comment);
            return VisitChildren(comment, data);
        }

        public Null VisitPreProcessorDirective(PreProcessorDirective preProcessorDirective, VisitData data)
        {
            PrintUnimplementedVisit(preProcessorDirective);
            return VisitChildren(preProcessorDirective, data);
        }

        public Null VisitDocumentationReference(DocumentationReference documentationReference, VisitData data)
        {
            PrintUnimplementedVisit(documentationReference);
            return VisitChildren(documentationReference, data);
        }
 
        public Null VisitTypeParameterDeclaration(TypeParameterDeclaration typeParameterDeclaration, VisitData data)
        {
            return VisitChildren(typeParameterDeclaration, data);
        }

        public Null VisitConstraint(Constraint constraint, VisitData data)
        {
            PrintUnimplementedVisit(constraint);
            return VisitChildren(constraint, data);
        }

        /// <summary>
        /// Keyword and punctuation tokens, which VisitChildren reaches among a node's children, add
        /// nothing.
        /// </summary>
        public Null VisitCSharpTokenNode(CSharpTokenNode cSharpTokenNode, VisitData data)
        {
            return Null.Instance;
        }

        /// <summary>
        /// Rewrites local-function names the same way TransformMethodNameAndUpdateData names their
        /// declarations, so a call to "&lt;Run&gt;g__Helper|0_1" refers to "Run.Helper"; other
        /// identifiers pass through as written.
        /// </summary>
        public Null VisitIdentifier(Identifier identifier, VisitData data)
        {

            
            var name = identifier.Name;
            if(ParseLocalFunctionName(name, out var containerMethod, out var functionName))
            {
                name = containerMethod + "." + functionName;
            }
            data.Results.Add(new ArIdentifier(name));
            return Null.Instance;
        }

        public Null VisitInterpolation(Interpolation interpolation, VisitData data)
        {
            PrintUnimplementedVisit(interpolation);
            return VisitChildren(interpolation, data);
        }

        public Null VisitInterpolatedStringText(InterpolatedStringText interpolatedStringText, VisitData data)
        {
            PrintUnimplementedVisit(interpolatedStringText);
            return VisitChildren(interpolatedStringText, data);
        }

        /// <summary>
        /// Absent parts, such as a missing initializer, an empty return or a constructor without :
        /// base(...), reach here and add nothing, which is why those cases produce no results.
        /// </summary>
        public Null VisitNullNode(AstNode nullNode, VisitData data)
        {
            return Null.Instance;
        }

        public Null VisitErrorNode(AstNode errorNode, VisitData data)
        {
            PrintUnimplementedVisit(errorNode);
            return VisitChildren(errorNode, data);
        }

        public Null VisitPatternPlaceholder(AstNode placeholder, ICSharpCode.Decompiler.CSharp.Syntax.PatternMatching.Pattern pattern, VisitData data)
        {
            PrintUnimplementedVisit(placeholder);
            return VisitChildren(placeholder, data);
        }
    }
}
