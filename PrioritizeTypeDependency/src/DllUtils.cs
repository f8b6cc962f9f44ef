namespace PrioritizeTypeDependency
{
    using DepTypeIdentifier;
    using ICSharpCode.Decompiler;
    using ICSharpCode.Decompiler.CSharp;
    using ICSharpCode.Decompiler.CSharp.Syntax;
    using ICSharpCode.Decompiler.Metadata;
    using ICSharpCode.Decompiler.TypeSystem;
    using Mono.Cecil;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text.RegularExpressions;

    /// <summary>
    ///   Helper Class to deal with Dlls.
    /// </summary>
    public class DllUtils
    {
        /// <summary>
        ///   Settings to use for decompilation.
        /// </summary>
        public static DecompilerSettings DotGeneratorDecompilerSettings = new DecompilerSettings(LanguageVersion.CSharp1)
        {
            UsingDeclarations = false,
            AnonymousMethods = false,
            ObjectOrCollectionInitializers = false,
        };

        /// <summary>
        ///   Dll file extension.
        /// </summary>
        public static readonly string DllExtension = ".DLL";
        /// <summary>
        /// Shared by every call for the whole process, so collision suffixes keep counting up
        /// across calls instead of restarting at zero.
        /// </summary>
        private static int id = 0;

        /// <summary>
        ///   Check if a provided file path is a managed assembly.
        /// </summary>
        /// <param name="path">File path to be checked.</param>
        /// <returns>True if the file path is a managed assembly, false otherwise..</returns>
        private static bool IsManagedAssembly(string path)
        {
            // GetAssemblyName only reads the file's assembly metadata. A native DLL fails with
            // BadImageFormatException and counts as unmanaged. Exceptions not caught below, such
            // as access errors, reach the caller.
            try
            {
                AssemblyName.GetAssemblyName(path);
                return true;
            }
            catch (System.IO.FileNotFoundException)
            {
                // The file can disappear between the directory listing and this check.
                return false;
            }
            catch (BadImageFormatException)
            {
                return false;
            }
            catch (System.IO.FileLoadException)
            {
                // If the assembly is already loaded somehow, its method GetAssemblyName would throw FileLoadException.
                // In this case, we could just return true because we know it is a .NET assembly.
                return true;
            }
        }

        /// <summary>
        ///   Return all dll paths in provided directory.
        /// </summary>
        /// <param name="dllPath">Directory in which to search for dlls.</param>
        /// <returns>All dll paths.</returns>
        private static List<string> GetAllDllPaths(string dllPath)
        {
            List<string> output = new List<string>();
            Queue<string> dirWorkList = new Queue<string>();
            // Stops a directory path from being scanned twice. Paths are compared as exact
            // strings.
            List<string> processed = new List<string>();

            dirWorkList.Enqueue(dllPath);

            while (dirWorkList.Count > 0)
            {
                string currDir = dirWorkList.Dequeue();

                if (processed.Contains(currDir))
                {
                    continue;
                }

                processed.Add(currDir);
                output.AddRange(GetDllsInDir(currDir));
                // Subdirectories are queued after this directory's DLLs are collected, so
                // shallower directories come first in the output.
                Directory.GetDirectories(currDir).ToList().ForEach(dir => dirWorkList.Enqueue(dir));
            }

            return output;
        }

        /// <summary>
        ///   Return all managed DLL files in a directory.
        /// </summary>
        /// <param name="currDir">Directory path to search in.</param>
        /// <returns>Collection of managed DLL files.</returns>
        private static List<string> GetDllsInDir(string currDir)
        {
            // The extension filter is case-insensitive because the name is upper-cased before
            // comparing, for example "Foo.dll" becomes "FOO.DLL". It runs before
            // IsManagedAssembly, so only DLL-named files are opened.
            return Directory.GetFiles(currDir)
                .ToList()
                .Where(file => file.ToUpper().EndsWith(DllExtension))
                .Where(IsManagedAssembly)
                .ToList();
        }

        /// <summary>
        ///   Returns all assemblies that are found in the .NET runtime.
        ///   Note that we only check if type is found, not if it is actually used.
        ///   We extend full dll paths with runtime assemblies but not type names.
        ///   Reason is because in other dlls we look for Method bodies and runtime assembly could have them empty.
        ///   The method also finds all dlls with the same name, which may include some that are not dlls but .exe.
        ///   It is okay as this method returns only candidates. Candidates are then checked for whether they are used.
        /// </summary>
        /// <param name="dllToPath">Dictionary from dll name to a dll path.</param>
        public static List<string> ExtendWithRuntimeAssemblies(Dictionary<string, string> dllToPath)
        {
            // Searches the runtime folder and every folder below it.
            var pathsToReferenced = GetAllDllPaths(GetRuntimeAssemblyPath());

            foreach (var dllPath in pathsToReferenced)
            {
                // The file name without its extension becomes the dictionary key, for example
                // "System.Runtime.dll" gives "System.Runtime".
                var dllName = Path.GetFileNameWithoutExtension(dllPath);

                if (dllName == null)
                {
                    Console.WriteLine("Failed to get file name from " + dllPath);
                    continue;
                }

                // If the first collision gets suffix 0, "System.Runtime" becomes
                // "System.Runtime0". Dictionary.Add throws ArgumentException on a key that is
                // already present, so every key reaching the Add must be unused.
                if (dllToPath.ContainsKey(dllName))
                {
                    // If dllToPath already contains dll with this name, it is most likely some dll project that we are not interested in.
                    // We need to make the referenced runtime dll unique otherwise our code would overwrite the existing one.
                    dllName += GetSerialUniqueIdentifier();
                }

                dllToPath.Add(dllName, dllPath);
            }

            // Contains every runtime DLL path, including those whose dictionary key was suffixed.
            return pathsToReferenced;
        }

        /// <summary>
        ///   Increments the static variable and returns its value.
        /// Used for unique file naming in case of collision with local project name.
        /// </summary>
        /// <returns>Unique numerical identifier.</returns>
        private static int GetSerialUniqueIdentifier()
        {
            return id++;
        }

        /// <summary>
        ///   Finds all declared types in all dlls.
        /// </summary>
        /// <param name="dllToPath">Lookup of Dll path to Dll file path.</param>
        /// <returns>Bidirectional lookup of Full Dll name to Full type names.</returns>
        public static BiLookup<string, TypeFqn> GetDeclaredTypes(Dictionary<string, string> dllToPath)
        {
            BiLookup<string, TypeFqn> output = new BiLookup<string, TypeFqn>();

            foreach (var keyValue in dllToPath)
            {
                var compilationName = keyValue.Key;
                var dllPath = keyValue.Value;

                try
                {
                    // Types holds only top-level types. Nested types are gathered separately
                    // below.
                    using var module = ModuleDefinition.ReadModule(dllPath);
                    var types = module.Types;
                    // The short name drops the generic arity, for example "Ns.List`1" gives
                    // "Ns.List", while the full name keeps it.
                    var currAssemblyTypes = types.Select(type => new TypeFqn(type.FullName.Split('`')[0], type.FullName));
                    var nestedTypes = GetInnerTypesFqns(types);

                    output.AddMany(compilationName, currAssemblyTypes);
                    output.AddMany(compilationName, nestedTypes);
                }
                catch (BadImageFormatException)
                {
                }
                catch (IOException)
                {
                    // One of the csproj files must be wrong. To make sure that this not likely to happen, go through all csproj and confirm that paths and names are correct.
                    // This is also main reason why catch clause is here.
                    string errorMessage = "Dotnet Prioritize: Error reading file: " + dllPath;
                    // Any IOException aborts the whole scan after writing to standard error.
                    Console.Error.WriteLine(errorMessage);
                    throw new WsException(errorMessage);
                }
            }
            return output;
        }

        /// <summary>
        ///   Method gets all nested types and returns their full names.
        /// </summary>
        /// <param name="typesInAssembly">An array of assembly types.</param>
        /// <returns>All nested type full names.</returns>
        private static IEnumerable<TypeFqn> GetInnerTypesFqns(IEnumerable<TypeDefinition> typesInAssembly)
        {
            return GetAllNested(typesInAssembly).Select(type => new TypeFqn(
                ReplaceNestedSign(
                    Regex.Replace(type.FullName, "`[0-9]+", ""), '.'),
                ReplaceNestedSign(type.FullName, '+')));
        }

        /// <summary>
        ///   This method does a search down the hierarchy from an array of assembly types.
        /// This method uses MONO.CECIL, but any assembly scanner can be used.
        /// </summary>
        /// <param name="typesInAssembly">An array of assembly types to be examined with a FOREACH.</param>
        /// <returns>An array of nested types in an assembly.</returns>
        private static IEnumerable<TypeDefinition> GetAllNested(IEnumerable<TypeDefinition> typesInAssembly)
        {
            // This is the base case. A level with no types ends the recursion with an empty
            // result.
            if (!typesInAssembly.Any())
            {
                return new LinkedList<TypeDefinition>();
            }

            // Each call goes one nesting level deeper, so the recursion depth equals the deepest
            // nesting. Deeper levels come first in the result, and Union drops duplicates.
            IEnumerable<TypeDefinition> allTypesInLevel = typesInAssembly.SelectMany(type => type.NestedTypes);
            return GetAllNested(allTypesInLevel).Union(allTypesInLevel);
        }

        /// <summary>
        ///   Replace the special sign that is used for nested classes
        ///   instead of '.' with selected replacement. This is needed for the test.
        /// </summary>
        /// <param name="type">Type string that might contain the sign.</param>
        /// <param name="replacement">Char to replace sign with.</param>
        /// <returns>Replaced string.</returns>
        private static string ReplaceNestedSign(string type, char replacement)
        {
            // Cecil's separator between a nested type and its declaring type.
            char currentNestedSign = '/';
            return type.Replace(currentNestedSign, replacement);
        }

        /// <summary>
        ///   This method scans through an assembly file's metadata types.
        ///   Not all dlls can be read via this method, it works with some dlls only. <see cref="GetDeclaredTypes(Dictionary{string, string})"/>.
        ///   This method uses MONO.CECIL, but any assembly scanner can be used.
        /// </summary>
        /// <param name="assembly">The filepath to the assembly file to be examined.</param>
        /// <returns>An array of the types present in an assembly.</returns>
        private static List<TypeDefinition> GetTypesFromAssemblyMetadata(string assembly)
        {
            var types = ModuleDefinition.ReadModule(assembly).Types;
            List<TypeDefinition> fullTypes = new List<TypeDefinition>();
            Queue<TypeDefinition> typeWorklist = new Queue<TypeDefinition>();
            // The worklist yields top-level types first and then nested types level by level. The
            // module is re-read on every call.
            types.ToList().ForEach(type => typeWorklist.Enqueue(type));

            while (typeWorklist.Any())
            {
                var currType = typeWorklist.Dequeue();
                fullTypes.Add(currType);
                currType.NestedTypes.ToList().ForEach(type => typeWorklist.Enqueue(type));
            }

            return fullTypes;
        }

        /// <summary>
        ///   Method returns path to the .NET runtime assembly.
        /// </summary>
        /// <returns>Path to .NET runtime assembly.</returns>
        public static string GetRuntimeAssemblyPath()
        {
            // This is the folder holding System.Object's assembly, so it follows the runtime
            // running this tool, not the libraries being analyzed.
            return Path.GetDirectoryName(typeof(object).Assembly.Location);
        }

        /// <summary>
        ///   Analysis returns two lists since both lists are in use.
        /// Full type name to used type names dictionary is used for generating edges.
        /// </summary>
        /// <param name="dllPath">Full path to a target dll.</param>
        /// <param name="assemblyResolver">AssemblyResolver used for resolving used dlls.</param>
        /// <param name="typeNameToFullTypeName">A dictionary for quickly finding a type's full type name.</param>
        /// <returns>Tuple of dictionary of all types to the types they use and list of delegates.</returns>
        public static (Dictionary<TypeFqn, HashSet<TypeFqn>> TypeToUsedTypes, List<TypeFqn> Delegates) AnalyzeDll(string dllPath, ICSharpCode.Decompiler.Metadata.IAssemblyResolver assemblyResolver, Dictionary<string, string> typeNameToFullTypeName)
        {
            var decompiler = new CSharpDecompiler(dllPath, assemblyResolver, DotGeneratorDecompilerSettings);
            var syntaxTree = decompiler.DecompileWholeModuleAsSingleFile();
            var analysisVisitor = new AnalysisVisitor(typeNameToFullTypeName);
            syntaxTree.AcceptVisitor(analysisVisitor);

            return (TypeToUsedTypes: analysisVisitor.TypeToUsedTypes, Delegates: analysisVisitor.DelegateTypes);
        }

        /// <summary>
        ///   Analysis is similar to having whole dll as single file analysis,
        /// but it uses decompiler's function to decompile only selected types.
        /// </summary>
        /// <param name="dllPath">Dll file to analyze.</param>
        /// <param name="assemblyResolver">Assembly resolver to be used in decompilation.</param>
        /// <param name="typeNameToFullTypeName">Dictionary for finding types' full type names.</param>
        /// <param name="typeToAnalyzeName">Types to decompile and analyze.</param>
        /// <returns>Tuple of dictionary of type's full type names to other types they are using and a list of
        /// generic parameters that are of delegate type.</returns>
        public static (Dictionary<TypeFqn, HashSet<TypeFqn>> TypeToUsedTypes, List<TypeFqn> Delegates) AnalyzeDll(string dllPath, ICSharpCode.Decompiler.Metadata.IAssemblyResolver assemblyResolver, Dictionary<string, string> typeNameToFullTypeName, IEnumerable<TypeFqn> typeToAnalyzeName)
        {
            var decompiler = new CSharpDecompiler(dllPath, assemblyResolver, DotGeneratorDecompilerSettings);
            var syntaxTree = TryDecompile(decompiler, typeToAnalyzeName);
            var analysisVisitor = new AnalysisVisitor(typeNameToFullTypeName);
            syntaxTree.AcceptVisitor(analysisVisitor);

            return (TypeToUsedTypes: analysisVisitor.TypeToUsedTypes, Delegates: analysisVisitor.DelegateTypes);
        }

        /// <summary>
        ///   Method to apply decompiler settings and get back decompiled syntax tree.
        /// </summary>
        /// <param name="decompiler">Decompiler to use with specific settings.</param>
        /// <param name="typesToAnalyze">All types to decompile and analyze.</param>
        /// <returns>Decompiled syntax tree.</returns>
        private static SyntaxTree TryDecompile(CSharpDecompiler decompiler, IEnumerable<TypeFqn> typesToAnalyze)
        {
            var typesToAnalyzeDllToken = typesToAnalyze.Select(type => (System.Reflection.Metadata.TypeDefinitionHandle)decompiler.TypeSystem.MainModule.GetTypeDefinition(new FullTypeName(type.FullTypeName)).MetadataToken);

            return decompiler.DecompileTypes(typesToAnalyzeDllToken);
        }
    }
}
