/*
 * Runs the type dependency analysis on dlls built beside the tests and on the test assembly
 * itself. Analysis.Run takes an input dll, a JSON map from assembly name to dll path, and an
 * output folder. It writes a dot graph under dots for each dll it walks, plus imports.json, which
 * maps imported types to their dlls. DllUtils is tested separately: GetDeclaredTypes lists a dll's
 * types, and AnalyzeDll gives each given type's used types, with delegates kept apart.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.Decompiler.Metadata;
using Newtonsoft.Json;
using PrioritizeTypeDependency;
using Xunit;

namespace Prioritize.Tests
{
    public class TypeDependencyTests
    {
        private static readonly string Tests = typeof(TypeDependencyTests).Assembly.Location;

        [Fact]
        public void Run_WritesTheDotGraphsAndImportsOfTheDllsItWalks()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var baseDll = Run.Input("DotnetBaseResolver.dll");
            var map = Path.Combine(dir, "map.json");
            // The map lets the walk follow the core dll's reference into the base dll, so both get
            // a graph and the base class lands in imports.json.
            File.WriteAllText(map, JsonConvert.SerializeObject(new Dictionary<string, string> { { "DotnetBaseResolver", baseDll } }));

            new Analysis(Run.Input("DotnetCoreResolver.dll"), map, dir).Run();

            var coreDot = File.ReadAllText(Path.Combine(dir, "dots", "DotnetCoreResolver.dll.dot"));
            // An edge is the quoted source, a tab, then -> and the target with its declaring
            // assembly in parentheses.
            Assert.Contains("\"DotnetCoreResolver.CoreResolver\"\t->\"DotnetBaseResolver.BaseResolver(DotnetBaseResolver)\"", coreDot);
            var baseDot = File.ReadAllText(Path.Combine(dir, "dots", "DotnetBaseResolver.dll.dot"));
            Assert.Contains("\"DotnetBaseResolver.BaseResolver\"\t->", baseDot);
            var imports = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(dir, "imports.json")));
            Assert.Equal(baseDll, imports["DotnetBaseResolver.BaseResolver"]);
        }

        [Fact]
        public void Run_PrefersTheDllOverSystemDllsDeclaringTheSameType_AndDrawsNoEdgeToItsDelegates()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var map = Path.Combine(dir, "map.json");
            // An empty map object, so no assembly name is mapped to a dll path.
            File.WriteAllText(map, "{}");

            new Analysis(Tests, map, dir).Run();

            var dot = File.ReadAllText(Path.Combine(dir, "dots", "Prioritize.Tests.dll.dot"));
            Assert.Contains("\"Samples.UsesSr\"\t->\"System.SR(Prioritize.Tests)\"", dot);
            // Runtime dlls declare System.SR too, yet the edge must point at the test assembly's
            // own SR.
            Assert.DoesNotContain("->\"System.SR(System.", dot);
            Assert.Contains("\"Samples.Notifier\"\t->\"Samples.Marker(Prioritize.Tests)\"", dot);
            Assert.DoesNotContain("Samples.Callback", dot);
        }

        [Fact]
        public void GetDeclaredTypes_NamesGenericsWithoutArityAndNestedTypesWithDots()
        {
            var types = DllUtils.GetDeclaredTypes(new Dictionary<string, string> { { "Tests", Tests } })["Tests"];

            // Fqn drops the arity and joins nested names with dots, while FullTypeName keeps the
            // backtick arity and puts + before nested types.
            Assert.Equal("Samples.Box`1", types.Single(type => type.Fqn == "Samples.Box").FullTypeName);
            Assert.Equal("Samples.Outer+Inner", types.Single(type => type.Fqn == "Samples.Outer.Inner").FullTypeName);
            Assert.Equal("Samples.Box`1+Entry", types.Single(type => type.Fqn == "Samples.Box.Entry").FullTypeName);
        }

        [Fact]
        public void GetDeclaredTypes_ThrowsWsExceptionForAMissingDll()
        {
            var missing = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Missing.dll");

            Assert.Throws<WsException>(() => DllUtils.GetDeclaredTypes(new Dictionary<string, string> { { "Missing", missing } }));
        }

        [Fact]
        public void AnalyzeDll_RecordsNamedTypesButNotTypeParameters_AndListsDelegatesApart()
        {
            var resolver = new UniversalAssemblyResolver(Tests, false, ".NETCoreApp,Version=v10.0");
            var box = new TypeFqn("Samples.Box", "Samples.Box`1");
            var callback = new TypeFqn("Samples.Callback", "Samples.Callback");

            var (usedTypes, delegates) = DllUtils.AnalyzeDll(Tests, resolver, new Dictionary<string, string>(), new[] { box, callback });

            // Box's used types come from its fields, List<Marker> and Marker; the type parameter T
            // is left out, and Callback goes only to the delegates list.
            Assert.Equal(new[] { "Samples.Marker", "System.Collections.Generic.List" }, usedTypes[box].Select(type => type.Fqn).OrderBy(name => name));
            Assert.Equal(new[] { callback }, delegates);
            Assert.DoesNotContain(callback, usedTypes.Keys);
        }

        [Fact]
        public void AnalyzeDll_JoinsANestedTypeWithPlusAndATopLevelTypeWithADot()
        {
            var resolver = new UniversalAssemblyResolver(Tests, false, ".NETCoreApp,Version=v10.0");

            var (usedTypes, _) = DllUtils.AnalyzeDll(Tests, resolver, new Dictionary<string, string>(), new[] { new TypeFqn("Samples.Outer", "Samples.Outer") });

            // Only Outer is passed, yet the keys also hold Inner, named with +, while Outer keeps
            // its plain name.
            Assert.Equal(new[] { "Samples.Outer", "Samples.Outer+Inner" }, usedTypes.Keys.Select(type => type.FullTypeName).OrderBy(name => name));
        }
    }
}
