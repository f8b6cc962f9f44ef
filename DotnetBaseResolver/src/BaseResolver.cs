/*
 * Maps the target framework recorded in a compiled .NET module to its short framework moniker. The
 * constructor stores the path and fills a lookup table from attribute text to moniker.
 * ResolveTargetFramework then opens the file with Mono.Cecil, looks for a
 * TargetFrameworkAttribute, and translates its first constructor argument through that table. The
 * file is read only when ResolveTargetFramework is called, and each call reads it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Cecil;

namespace DotnetBaseResolver
{
    public class BaseResolver
    {
        /// <summary>
        /// The path is not checked here, so a missing or unreadable file only fails once
        /// ResolveTargetFramework hands it to Mono.Cecil.
        /// </summary>
        private readonly string _inputFile;
        /// <summary>
        /// Keys are the framework names exactly as written in the attribute and are compared
        /// case-sensitively by the default comparer. Values are the short monikers returned to
        /// callers.
        /// </summary>
        private readonly Dictionary<string, string> _dotnetFrameworksDictionary = new Dictionary<string, string>();
        
        public BaseResolver(string inputFile)
        {
            _inputFile = inputFile;
            // The table is filled here so that it is ready before any resolve call.
            BuildDotnetFrameworksDictionary();
        }

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so a duplicate entry added here would make
        /// every construction fail.
        /// </summary>
        private void BuildDotnetFrameworksDictionary()
        {
            _dotnetFrameworksDictionary.Add(".NETStandard,Version=v1.0", "netstandard1.0");
            _dotnetFrameworksDictionary.Add(".NETStandard,Version=v1.1", "netstandard1.1");
            _dotnetFrameworksDictionary.Add(".NETStandard,Version=v1.2", "netstandard1.2");
            _dotnetFrameworksDictionary.Add(".NETStandard,Version=v1.3", "netstandard1.3");
            _dotnetFrameworksDictionary.Add(".NETStandard,Version=v1.4", "netstandard1.4");
            _dotnetFrameworksDictionary.Add(".NETStandard,Version=v1.5", "netstandard1.5");
            _dotnetFrameworksDictionary.Add(".NETStandard,Version=v1.6", "netstandard1.6");
            _dotnetFrameworksDictionary.Add(".NETStandard,Version=v2.0", "netstandard2.0");
            _dotnetFrameworksDictionary.Add(".NETStandard,Version=v2.1", "netstandard2.1");
            _dotnetFrameworksDictionary.Add(".NETCoreApp,Version=v1.0", "netcoreapp1.0");
            _dotnetFrameworksDictionary.Add(".NETCoreApp,Version=v1.1", "netcoreapp1.1");
            _dotnetFrameworksDictionary.Add(".NETCoreApp,Version=v2.0", "netcoreapp2.0");
            _dotnetFrameworksDictionary.Add(".NETCoreApp,Version=v2.1", "netcoreapp2.1");
            _dotnetFrameworksDictionary.Add(".NETCoreApp,Version=v2.2", "netcoreapp2.2");
            _dotnetFrameworksDictionary.Add(".NETCoreApp,Version=v3.0", "netcoreapp3.0");
            _dotnetFrameworksDictionary.Add(".NETCoreApp,Version=v3.1", "netcoreapp3.1");
            _dotnetFrameworksDictionary.Add(".NETFramework,Version=v1.1", "net11");
            _dotnetFrameworksDictionary.Add(".NETFramework,Version=v2.0", "net20");
            _dotnetFrameworksDictionary.Add(".NETFramework,Version=v3.5", "net35");
            _dotnetFrameworksDictionary.Add(".NETFramework,Version=v4.0", "net40");
            _dotnetFrameworksDictionary.Add(".NETFramework,Version=v4.0.3", "net403");
            _dotnetFrameworksDictionary.Add(".NETFramework,Version=v4.5", "net45");
            _dotnetFrameworksDictionary.Add(".NETFramework,Version=v4.5.1", "net451");
            _dotnetFrameworksDictionary.Add(".NETFramework,Version=v4.5.2", "net452");
            _dotnetFrameworksDictionary.Add(".NETFramework,Version=v4.6", "net46");
            _dotnetFrameworksDictionary.Add(".NETFramework,Version=v4.6.1", "net461");
            _dotnetFrameworksDictionary.Add(".NETFramework,Version=v4.6.2", "net462");
            _dotnetFrameworksDictionary.Add(".NETFramework,Version=v4.7", "net47");
            _dotnetFrameworksDictionary.Add(".NETFramework,Version=v4.7.1", "net471");
            _dotnetFrameworksDictionary.Add(".NETFramework,Version=v4.7.2", "net472");
            _dotnetFrameworksDictionary.Add(".NETFramework,Version=v4.8", "net48");
        }

        public string ResolveTargetFramework()
        {
            // The module is read once and disposed on return, so the file is not left open.
            using (var module = ModuleDefinition.ReadModule(_inputFile))
            foreach (var attr in module.GetCustomAttributes())
            {
                // Only the short type name is compared, case-sensitively, so any attribute type
                // called TargetFrameworkAttribute matches whatever its namespace.
                if (attr.AttributeType.Name.Equals("TargetFrameworkAttribute"))
                {
                    // The framework text is the attribute's first constructor argument; First
                    // throws if the attribute has none.
                    var targetFrameworkFullName = attr.ConstructorArguments.First().Value.ToString();
                    // Gives null when the attribute names a framework missing from the table,
                    // such as .NET 5 or later; the key must match the attribute text exactly, e.g.
                    // ".NETFramework,Version=v4.7.2" gives "net472".
                    _dotnetFrameworksDictionary.TryGetValue(targetFrameworkFullName, out var moniker);
                    // The first matching attribute decides the result; any later ones are never
                    // examined.
                    return moniker;
                }
            }

            // Reached when no attribute of that name is found, so callers get null both here and
            // for an unknown framework.
            return null;
        }
    }
}
