/*
 * Runs the parser on small sample classes in the test assembly and on a resolver dll, and checks
 * the tree it builds. Some tests go through Main, which writes JSON that is read back with
 * JObject. The others use Class and Method, which parse one type of the test assembly and pick a
 * declaration by name. Text flattens cfg steps into strings, so whole method bodies can be
 * compared as string lists.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Prioritize.ARNodes;
using Xunit;

namespace Prioritize.Tests
{
    public class ArParserTests
    {
        private static readonly string Tests = typeof(ArParserTests).Assembly.Location;

        /// <summary>
        /// Main is static and non-public, so it is found by reflection; the string array is wrapped
        /// in an object array so Invoke passes it as Main's single parameter rather than spreading
        /// it.
        /// </summary>
        private static void ArParserMain(params string[] args) =>
            typeof(ArParser).GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args });

        [Fact]
        public void Main_WritesTheArTreeWithImportedBaseClass()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var baseDll = Run.Input("DotnetBaseResolver.dll");
            var imports = Path.Combine(dir, "imports.json");
            var output = Path.Combine(dir, "DotnetCoreResolver.ar");
            // Maps the base class's full name to the dll that declares it, so a reference to it
            // becomes an import node carrying that path.
            File.WriteAllText(imports, JsonConvert.SerializeObject(new Dictionary<string, string> { { "DotnetBaseResolver.BaseResolver", baseDll } }));

            ArParserMain("-inputFile", Run.Input("DotnetCoreResolver.dll"), "-outputFile", output, "-importJson", imports);

            var coreResolver = JObject.Parse(File.ReadAllText(output))["declarations"].Single(d => (string)d["name"] == "DotnetCoreResolver.CoreResolver");
            Assert.Equal("DotnetBaseResolver.BaseResolver", (string)coreResolver["superclass_expressions"][0]["name"]);
            var constructor = coreResolver["declarations"].Single(d => (string)d["name"] == "DotnetCoreResolver.CoreResolver");
            // The call to the base constructor is the step whose left side is member "base"; the
            // null-conditional skips steps that have no lhs.
            var baseCall = constructor["cfg"].Single(step => (string)step["lhs"]?["member"] == "base");
            Assert.Equal("this", (string)baseCall["lhs"]["object"]["name"]);
            Assert.Equal("IMPORT", (string)baseCall["rhs"]["target"]["object"]["node_type"]);
            Assert.Equal(baseDll, (string)baseCall["rhs"]["target"]["object"]["filepath"]);
        }

        [Fact]
        public void Main_WithoutOutputFile_PrintsItsMessageAndNoTree()
        {
            var printed = Run.Printed(() => ArParserMain("-inputFile", Run.Input("DotnetCoreResolver.dll")));

            Assert.Equal("inputFile and outputFile must be given. Exit.", printed.Trim());
        }

        [Fact]
        public void Foreach_BecomesGetEnumeratorMoveNextAndCurrent()
        {
            // The enumerator goes into a temp, MoveNext is called on it, and the item is read
            // through the explicit interface getter before the body's call.
            var run = Method(Class("Samples.Loop"), "Run");

            Assert.Equal(new[]
            {
                "tmp = items.GetEnumerator()",
                "tmp.MoveNext()",
                "item = tmp.System.Collections.IEnumerator.get_Current()",
                "Use(item)",
            }, run.Cfg.Select(Text));
        }

        [Fact]
        public void OutParameter_FlowsIntoTheReturnVariable()
        {
            var fill = Method(Class("Samples.OutParameter"), "Fill");

            // The last step must return an identifier, and some assignment must copy the out
            // parameter marker into that same identifier.
            var returned = Assert.IsType<ArIdentifier>(Assert.IsType<Return>(fill.Cfg.Last()).Expression);
            Assert.Contains(fill.Cfg.OfType<ArAssignment>(), step =>
                step.Lhs is ArIdentifier target && target.Name == returned.Name && Text(step.Rhs) == "marker");
        }

        [Fact]
        public void ClassWithoutConstructor_GetsOneHoldingItsFieldInitializers()
        {
            // Fields declares no constructor, yet the parsed type has one named after the class
            // whose only step is the field initializer.
            var constructor = Method(Class("Samples.Fields"), "Samples.Fields");

            Assert.Equal(new[] { "_marker = Samples.Marker()" }, constructor.Cfg.Select(Text));
        }

        [Fact]
        public void AnonymousMethod_ReturnsThroughAReturnVariableOfItsOwn()
        {
            var make = Method(Class("Samples.Anonymous"), "Make");
            var anonymous = Assert.Single(make.Declarations);

            var returned = Assert.IsType<ArIdentifier>(Assert.IsType<Return>(anonymous.Cfg.Last()).Expression);
            Assert.Contains(anonymous.Cfg.OfType<ArAssignment>(), step => step.Lhs is ArIdentifier target && target.Name == returned.Name);
            var makeReturned = Assert.IsType<ArIdentifier>(Assert.IsType<Return>(make.Cfg.Last()).Expression);
            // The anonymous method and Make each return through their own variable, so the names
            // must differ.
            Assert.NotEqual(makeReturned.Name, returned.Name);
        }

        [Fact]
        public void AssignedTemps_AreDeclaredInTheirMethod_OfNestedOperandsAndAnonymousMethodsToo()
        {
            var add = Method(Class("Samples.Sum"), "Add");
            var anonymous = Assert.Single(Method(Class("Samples.Anonymous"), "Make").Declarations);

            foreach (var method in new[] { add, anonymous })
            {
                var declared = method.VariableDeclarations.OfType<ArIdentifier>().Select(variable => variable.Name);
                var assigned = method.Cfg.OfType<ArAssignment>().Select(step => step.Lhs).OfType<ArIdentifier>().Select(target => target.Name);
                // Without NotEmpty a method with no assignments would pass, since Except of an
                // empty sequence is empty; Add's nested a + b + c needs at least one temp.
                Assert.NotEmpty(assigned);
                Assert.Empty(assigned.Except(declared));
            }
        }

        [Fact]
        public void ThisInitializer_CallsTheOtherConstructorWithItsArguments()
        {
            // Chained has two constructors sharing the class's name, so Method's Single would
            // throw; Where keeps both, and only one must have the chained call as its whole body.
            var constructors = Class("Samples.Chained").Declarations.Where(declaration => declaration.Name == "Samples.Chained");

            Assert.Contains(constructors, constructor => constructor.Cfg.Select(Text).SequenceEqual(new[] { "Samples.Chained(Samples.Marker())" }));
        }

        [Fact]
        public void LocalFunction_IsNamedAfterItsContainerAndSitsUnderIt()
        {
            var container = Class("Samples.Container");
            var function = Method(container, "Function");

            Assert.Equal("Function.Helper", Assert.Single(function.Declarations).Name);
            Assert.Contains("tmp = Function.Helper()", function.Cfg.Select(Text));
            Assert.DoesNotContain(container.Declarations, declaration => declaration.Name == "Function.Helper");
        }

        [Fact]
        public void NestedTypeOfTheDll_StaysAnIdentifierThoughImported()
        {
            var imports = Path.Combine(Directory.CreateTempSubdirectory().FullName, "imports.json");
            // Maps the nested type to the test dll itself so it counts as imported; a node of
            // another kind would fall through Text to its node type instead of the class name.
            File.WriteAllText(imports, JsonConvert.SerializeObject(new Dictionary<string, string> { { "Samples.Outer.Inner", Tests } }));

            var make = Method(Class("Samples.Outer", imports), "Make");

            Assert.Contains("tmp = Samples.Outer.Inner()", make.Cfg.Select(Text));
        }

        /// <summary>
        /// Parse returns the whole tree, and its declarations are searched for the requested type;
        /// Single fails when none or several match.
        /// </summary>
        private static ArType Class(string type, string imports = null) =>
            ((ArType)new ArParser(Tests, importJsonFile: imports, type: type).Parse()).Declarations.Single(declaration => declaration.Name == type);

        private static ArType Method(ArType type, string name) =>
            type.Declarations.Single(declaration => declaration.Name == name);

        /// <summary>
        /// A cfg step as source-like text; temp variables all read "tmp".
        /// </summary>
        private static string Text(ArNode node) => Regex.Replace(node switch
        {
            ArIdentifier identifier => identifier.Name,
            ArClass type => type.Name,
            MemberExpression member => Text(member.ObjectNode) + "." + member.Member,
            MethodInvocation call => Text(call.Target) + "(" + string.Join(", ", call.Arguments.Select(Text)) + ")",
            ArAssignment assignment => Text(assignment.Lhs) + " = " + Text(assignment.Rhs),
            Return result => "return " + Text(result.Expression),
            _ => node.NodeType,
        }, @"___ws___temp___\d+", "tmp");
    }
}
