/*
 * Checks the core resolver's Main and the base resolver's target framework lookup.
 */
using System;
using System.IO;
using DotnetBaseResolver;
using DotnetCoreResolver;
using Mono.Cecil;
using Xunit;

namespace Prioritize.Tests
{
    public class ResolverTests
    {
        [Fact]
        public void Main_PrintsTheMonikerOfTheDll_OrItsMessageWithoutArgument()
        {
            // For the base dll, Main prints its framework moniker; with no argument it prints a
            // message instead.
            Assert.Equal("netstandard2.0", Run.Printed(() => CoreResolver.Main(new[] { Run.Input("DotnetBaseResolver.dll") })).Trim());
            Assert.Equal("Missing input dll file argument.", Run.Printed(() => CoreResolver.Main(new string[0])).Trim());
        }

        [Fact]
        public void ResolveTargetFramework_GivesNullForADllWithoutTheAttributeOrWithAFrameworkMissingFromTheTable()
        {
            var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Bare.dll");
            // Cecil writes a minimal dll with no target framework attribute; the test assembly
            // gives null because its framework is missing from the table.
            AssemblyDefinition.CreateAssembly(new AssemblyNameDefinition("Bare", new Version(1, 0)), "Bare", ModuleKind.Dll).Write(path);

            Assert.Null(new BaseResolver(path).ResolveTargetFramework());
            Assert.Null(new BaseResolver(typeof(ResolverTests).Assembly.Location).ResolveTargetFramework());
        }
    }
}
