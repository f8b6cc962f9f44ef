/*
 * Builds a type-level dependency graph for an application dll and the dlls it reaches, then writes
 * one DOT graph per dll plus two JSON maps. Run loads a JSON map of dll names to paths and adds
 * the app dll under its bare file name. It then collects declared types for every mapped dll and
 * walks outward from the app dll. Each used type whose dll resolves and is not a system assembly
 * is queued as a (type, dll path) pair. The queue is drained one dll at a time. Results pile up in
 * _typesToUsedTypes and _dllNameToDeclaredTypes, which FillGraphs turns into nodes and edges
 * before the JSON files are written.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Versioning;
using DepTypeIdentifier;
using ICSharpCode.Decompiler.Metadata;
using Newtonsoft.Json;

namespace PrioritizeTypeDependency
{
    public class Analysis
    {
        private string _dllsMapFilePath;
        private string _appDll;
        
        private readonly string _outputDir;
        
        /// <summary>
        /// Dll name to file path; filled by ReadDllToPathMap and read by nearly every other method,
        /// so Run must load it first.
        /// </summary>
        private Dictionary<string, string> _dllToPath;
        
        private const string DllExtension = ".dll";
        private const string DotExtension = ".dot";
        private const string DotFolderName = "dots";
        
        public static string Type2dllJsonFileName => "imports.json";
        public static string TypeToFullTypeNameFileName => "fullTypeNames.json";

        // data structures used to complete graphs
        private BiLookup<string, TypeFqn> _dllNameToDeclaredTypes; // dll is key

        // type data structures
        private Dictionary<TypeFqn, HashSet<TypeFqn>> _typesToUsedTypes;
        /// <summary>
        /// Types reported as delegates by DllUtils.AnalyzeDll; GetOrAddTargets returns no nodes for
        /// them, so edges into delegates never appear in the graphs.
        /// </summary>
        private List<TypeFqn> _delegateTypes;

        /// <summary>
        /// Assigned at the end of ExploreTypesInDlls to the same dictionary handed to every
        /// AnalyzeDll call, and serialized by OutputFullTypeName.
        /// </summary>
        private Dictionary<string, string> _visitedTypesToFullName;
        
        /// <summary>
        /// Receives every declaring and used type from each analysis batch, duplicates included.
        /// </summary>
        private List<TypeFqn> _allTypes = new List<TypeFqn>();

        /// <summary>
        /// Compared against dll paths, not names, by IsSystemAssembly.
        /// </summary>
        private List<string> _systemAssemblies;

        /// <summary>
        /// Only stores arguments; no file is read until Run.
        /// </summary>
        public Analysis(string applicationDllName, string dllMapNameFullPath, string outputDir)
        {
            _dllsMapFilePath = dllMapNameFullPath;
            _appDll = applicationDllName;
            _outputDir = outputDir;
        }

        public void Run()
        {
            // Only WsException is caught, and it ends the process with exit code -1; any other
            // exception propagates out of Run.
            try
            {
                ReadDllToPathMap();

                // The graphs are built first because both JSON outputs read structures that
                // RunVisitorAnalysis fills.
                var dotGraphs = RunVisitorAnalysis();
                OutputGraphs(dotGraphs);
                OutputType2Dll();
                OutputFullTypeName();
            }
            catch (WsException)
            {
                Environment.Exit(-1);
            }
        }

        private void OutputFullTypeName()
        {
            File.WriteAllText(_outputDir + Path.DirectorySeparatorChar + TypeToFullTypeNameFileName, JsonConvert.SerializeObject(_visitedTypesToFullName));
        }

        private void OutputType2Dll()
        {
            var map = new Dictionary<string, string>();
            // For each type, the dll names that declare it.
            var typeToDllNames = _dllNameToDeclaredTypes.GetAllSecondToFirst();

            foreach (var kvp in typeToDllNames)
            {
                var type = kvp.Key;
                var dllNames = kvp.Value;

                // A type declared in several dlls is written with the first listed dll only; types
                // whose dll has no path are left out after TryGetDllPath logs them.
                if (dllNames.Any())
                {
                    var dllPath = TryGetDllPath(dllNames.First());
                    if (dllPath != null)
                    {
                        map.Add(type.ToString(), dllPath);
                    }

                }

            }

            File.WriteAllText(_outputDir + Path.DirectorySeparatorChar + Type2dllJsonFileName, JsonConvert.SerializeObject(map));
        }


        /// <summary>
        /// Returns the mapped path made absolute by Path.GetFullPath, so relative entries resolve
        /// against the current working directory; logs and returns null for names not in the map.
        /// </summary>
        private string TryGetDllPath(string dllName)
        {
            string path = null;
            if (_dllToPath.ContainsKey(dllName))
            {
                path = _dllToPath[dllName];
            }

            if (path != null)
            {
                return Path.GetFullPath(path);
            }
            else
            {
                Console.WriteLine("Failed to get path of " + dllName + " from dll map.");
            }

            return null;
        }


        /// <summary>
        /// Parses the application
        /// and creates a graph for each underlying dll
        /// </summary>
        /// <returns>
        ///     list of graphs for dlls
        /// </returns>
        private IEnumerable<DotGraph> RunVisitorAnalysis()
        {
            ExploreTypesInDlls();
            var dllPathToGraph = new Dictionary<string, DotGraph>();
            FillGraphs(dllPathToGraph);
            return dllPathToGraph.Values;
        }

        private void FillGraphs(Dictionary<string, DotGraph> dllPathToGraph)
        {
            // The set collapses names sharing one path, so each path is processed once.
            var allDlls = new HashSet<string>(_dllToPath.Values);

            foreach (var dllPath in allDlls)
            {
                // GetDllName maps the path back to the first name with that path, so only that
                // name's declared types become source nodes.
                var dllName = new DllName(GetDllName(dllPath));
                var dotGraph = GetOrPutGraph(dllPathToGraph, dllName, dllPath);

                // Source nodes are limited to types that were actually analyzed (keys of
                // _typesToUsedTypes) and are declared in this dll.
                var myTypes = _typesToUsedTypes.Keys.Intersect(_dllNameToDeclaredTypes[dllName.Value]);
                foreach (var type in myTypes)
                {
                    // Skips the <Module> type that every .NET assembly's metadata contains.
                    if (type.ToString().Equals("<Module>"))
                        continue;
                    if (!dotGraph.ContainsNode(type, dllName))
                    {
                        dotGraph.AddNode(type, dllName);
                    }

                    var myTargets = _typesToUsedTypes[type];
                    foreach (var target in myTargets)
                    {
                        // Targets are added to this dll's graph labelled with their own dll, e.g.
                        // A in X using B in Y puts node (B, Y) into X's graph with an edge A→B.
                        var dotNodes = GetOrAddTargets(_dllNameToDeclaredTypes, target, dotGraph);
                        foreach (var node in dotNodes)
                            dotGraph.GetNode(type, dllName).AddOutgoingEdge(node);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a used type to nodes, one per declaring dll that remains after system dlls are
        /// dropped; with more than one it logs to stderr yet still links to each.
        /// </summary>
        private IEnumerable<DotNode> GetOrAddTargets
            (BiLookup<string, TypeFqn> dllNameToDeclaredTypes,
             TypeFqn usedType,
             DotGraph dotGraph)
        {
            var usedTypeDlls = dllNameToDeclaredTypes.GetBySecond(usedType).ToList();
            usedTypeDlls = RemoveOverloadingSystemDlls(usedTypeDlls);
            if (usedTypeDlls.Count > 1)
            {
                var error = "Unexpected: type " + usedType + " is mapped to " + usedTypeDlls.Count() + " dlls.";
                Console.Error.WriteLine(error);
            }

            // The delegate check comes after the warning, so a delegate mapped to several dlls is
            // still reported.
            if (_delegateTypes.Contains(usedType))
                return new List<DotNode>();

            var targetNodes = new List<DotNode>();
            foreach (var dllName in usedTypeDlls)
            {
                var dllNameWrapper = new DllName(dllName);
                if (!dotGraph.ContainsNode(usedType, dllNameWrapper))
                {
                    dotGraph.AddNode(usedType, dllNameWrapper);
                }

                var targetNode = dotGraph.GetNode(usedType, dllNameWrapper);
                targetNodes.Add(targetNode);
            }

            return targetNodes;
        }

        /// <summary>
        /// We noticed that the application references many system generic
        /// dlls for types which are declared in the application dll as well.
        /// As a result, App -> Usage of T -> System.Collections.KeyValuePair <n>[[System.Collections.<m>]]
        /// We prefer the usage of T -> App unless T is not defined in the app dll.
        /// </summary>
        private List<string> RemoveOverloadingSystemDlls(List<string> usedTypeDlls)
        {
            // Every name here must be a key of _dllToPath or the indexer throws; e.g. [App,
            // System.Collections] with the latter's path a system assembly gives [App], while
            // [System.Runtime] alone is kept as is.
            var nonSystemDlls = usedTypeDlls
                .Where(dllName => !IsSystemAssembly(_dllToPath[dllName]))
                .ToList();
            return nonSystemDlls.Any() ? nonSystemDlls : usedTypeDlls;
        }

        private void ExploreTypesInDlls()
        {
            // Must precede GetTypeToFullTypeName, which reads _dllNameToDeclaredTypes.
            SetAssembliesDeclaredTypes();
            var typesToFullTypeName = GetTypeToFullTypeName();
            
            _typesToUsedTypes = new Dictionary<TypeFqn, HashSet<TypeFqn>>();
            _delegateTypes = new List<TypeFqn>();

            var resolver = GetAssemblyResolver();

            // The queue holds (type, dll path) pairs still to analyze; processed holds pairs
            // already returned as declaring or delegate types, so they are not queued again.
            var queue = new LinkedList<TypeQueueElement>();
            var processed = new HashSet<TypeQueueElement>();

            (var updates, var updateDelegates) = DllUtils.AnalyzeDll(_appDll, resolver, typesToFullTypeName);
            // The app dll is analyzed without a type filter, seeding the queue with its used
            // types.
            UpdateVisitedAndQueue(queue, processed, updates, updateDelegates, _appDll);
            UpdateTypesDataStructures(updates, GetDllName(_appDll));
            _delegateTypes.AddRange(updateDelegates);

            while (queue.Count > 0)
            {
                // GetAllQueueFQNs pulls every queued pair for the head dll, so each iteration
                // analyzes one dll in a single batch; that dll can return later if new types from
                // it are queued.
                var currentDll = queue.First().Assembly;
                var currentAssemblyTypes = GetAllQueueFQNs(currentDll, queue);
                
                (var updatesOfDll, var delegateTypesOfDll) = DllUtils.AnalyzeDll(currentDll, resolver, typesToFullTypeName, currentAssemblyTypes);

                UpdateTypesDataStructures(updatesOfDll, GetDllName(currentDll));
                
                _delegateTypes.AddRange(delegateTypesOfDll);
                
                UpdateVisitedAndQueue(queue, processed, updatesOfDll, delegateTypesOfDll, currentDll);
            }

            _visitedTypesToFullName = typesToFullTypeName;
        }

        /// <summary>
        /// Removal happens after the foreach because changing a LinkedList while enumerating it
        /// throws; Remove matches through TypeQueueElement.Equals.
        /// </summary>
        private IEnumerable<TypeFqn> GetAllQueueFQNs(string currentDll, LinkedList<TypeQueueElement> queue)
        {
            var ret = new HashSet<TypeFqn>();
            var delete = new HashSet<TypeQueueElement>();
            foreach (var elementInQueue in queue)
            {
                if (elementInQueue.Assembly.Equals(currentDll))
                {
                    ret.Add(elementInQueue.TypeInAssembly);
                    delete.Add(elementInQueue);
                }
            }

            foreach (var element in delete)
            {
                queue.Remove(element);
            }

            return ret;
        }

        /// <summary>
        /// Only types whose Fqn differs from FullTypeName are kept, keyed by Fqn.
        /// </summary>
        private Dictionary<string, string> GetTypeToFullTypeName()
        {
            return _dllNameToDeclaredTypes.GetAllSecondToFirst().Keys
                .Where(fqn => !fqn.Fqn.Equals(fqn.FullTypeName))
                .ToDictionary(f => f.Fqn, f => f.FullTypeName);
        }

        

        /// <summary>
        /// Marks the analyzed dll's declaring and delegate types as visited before queuing, so
        /// types the dll itself declares are not queued for it again.
        /// </summary>
        private void UpdateVisitedAndQueue
            (LinkedList<TypeQueueElement> typeInAssemblyQueue,
             HashSet<TypeQueueElement> visitedTypeInAssembly,
             Dictionary<TypeFqn, HashSet<TypeFqn>> typesToUsedTypesInDll,
             List<TypeFqn> delegateTypes, 
             string analyzedDll)
        {
            foreach (var declaringType in typesToUsedTypesInDll.Keys)
            {
                visitedTypeInAssembly.Add(new TypeQueueElement(declaringType, analyzedDll));
            }

            foreach (var typeFqn in delegateTypes)
            {
                visitedTypeInAssembly.Add(new TypeQueueElement(typeFqn, analyzedDll));
            }
            
            UpdateQueueWithNotVisited(typeInAssemblyQueue, visitedTypeInAssembly, typesToUsedTypesInDll);
        }

        /// <summary>
        /// Update typeInAssemblyQueue with all elements which are in typesToUsedTypesInDll
        /// but do not appear in visitedTypeInAssembly nor typeInAssemblyQueue
        /// </summary>
        private void UpdateQueueWithNotVisited
            (LinkedList<TypeQueueElement> typeInAssemblyQueue,
             HashSet<TypeQueueElement> visitedTypeInAssembly,
             Dictionary<TypeFqn, HashSet<TypeFqn>> typesToUsedTypesInDll)
        {
            // The flattened used types may repeat; the visited and queue checks below keep each
            // pair queued once.
            var usedTypes = typesToUsedTypesInDll.Values.SelectMany(t => t);
            foreach (var type in usedTypes)
            {
                // Types without a resolvable dll, or in a system assembly, are never queued, so
                // the walk stops at those; they can still be edge targets in FillGraphs.
                if (GetAssemblyForType(type, out var assembly) && !IsSystemAssembly(assembly))
                {
                    var typeInAssembly = new TypeQueueElement(type, assembly);
                    if (!visitedTypeInAssembly.Contains(typeInAssembly) && !typeInAssemblyQueue.Contains(typeInAssembly))
                    {
                        typeInAssemblyQueue.AddLast(typeInAssembly);
                    }
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive string match on the path.
        /// </summary>
        private bool IsSystemAssembly(string assemblyOfType)
        {
            return _systemAssemblies.Contains(assemblyOfType);
        }

        /// <summary>
        /// Linear reverse lookup returning the first name whose path matches exactly, or null if
        /// none does.
        /// </summary>
        public string GetDllName(string dllPath)
        {
            return _dllToPath.FirstOrDefault(record => record.Value.Equals(dllPath)).Key;
        }

        /// <summary>
        /// An existing file path is returned unchanged; anything else is treated as a dll name, and
        /// the indexer throws if it is not mapped.
        /// </summary>
        private string GetCurrentAssemblyPath(string assembly)
        {
            if (File.Exists(assembly))
            {
                return assembly;
            }

            return _dllToPath[assembly];
        }
        

        /// <summary>
        /// Unlike UpdateQueueWithNotVisited, this keeps system assemblies; types without a
        /// resolvable dll are skipped.
        /// </summary>
        private List<string> GetUnvisitedAssembliesOfUsedTypes
            (List<string> visitedAssemblies, 
             Dictionary<TypeFqn, HashSet<TypeFqn>> typesToUsedTypesInDll)
        {
            var unvisitedAssemblies = new HashSet<string>();

            var allUsedTypes = typesToUsedTypesInDll.Values.SelectMany(x => x).Distinct();
            foreach (var usedType in allUsedTypes)

            {
                if (!GetAssemblyForType(usedType, out var dll))
                    continue;
                
                if (!visitedAssemblies.Contains(dll))
                {
                    unvisitedAssemblies.Add(dll);
                }
            }

            return unvisitedAssemblies.ToList();
        }

        /// <summary>
        /// Picks the first declaring dll name with no system preference, then maps it to a path;
        /// logs and returns false when the type has no dll or that name has no path.
        /// </summary>
        private bool GetAssemblyForType(TypeFqn type, out string assemblyOfType)
        {
            var assemblies = _dllNameToDeclaredTypes.GetBySecond(type).ToList();
            assemblyOfType = null;

            if (!assemblies.Any())
            {
                Console.WriteLine($"Missing assembly for {type}. Skipping.");
                return false;
            }

            var dllName = assemblies.First();
            if (!_dllToPath.ContainsKey(dllName))
            {
                Console.WriteLine($"Invalid dll {dllName} for type {type}. Skipping.");
                return false;
            }

            assemblyOfType = _dllToPath[dllName];
            return true;
        }
        

        private void SetAssembliesDeclaredTypes()
        {
            // Must run before any IsSystemAssembly call and before the declared-types lookup is
            // read.
            _systemAssemblies = DllUtils.ExtendWithRuntimeAssemblies(_dllToPath);
            _dllNameToDeclaredTypes = DllUtils.GetDeclaredTypes(_dllToPath);
        }

        /// <summary>
        /// Merges one batch of results: the declaring type is registered under dllName and its used
        /// types are unioned into any set gathered earlier.
        /// </summary>
        private void UpdateTypesDataStructures(Dictionary<TypeFqn, HashSet<TypeFqn>> updates,
            string dllName)
        {
            
            foreach (var entry in updates)
            {
                (var entryType, var entryUsedTypes) = (entry.Key, entry.Value);
                _allTypes.Add(entryType);
                _allTypes.AddRange(entryUsedTypes);
                
                // Types found only during analysis are added here, so later lookups by
                // GetAssemblyForType and GetOrAddTargets can resolve them.
                if (!_dllNameToDeclaredTypes[dllName].Contains(entryType))
                {
                    _dllNameToDeclaredTypes.Add(dllName, entryType);
                }
                
                if (!_typesToUsedTypes.ContainsKey(entryType))
                {
                    _typesToUsedTypes.Add(entryType, new HashSet<TypeFqn>());
                }

                var dictionarySet = _typesToUsedTypes[entryType];
                entryUsedTypes.ToList().ForEach(item => dictionarySet.Add(item));
            }
        }

        /// <summary>
        /// Each analyzed dll may use other dlls.
        /// TypeResolver resolves each reference to the type it refers to
        /// and resolves its dll. The last step is done using container
        /// and this is where it's cons. Obviously, the scope of our analysis
        /// is not always within the reference given dll and it might be consumer
        /// dll. Hence, we add all the paths of all the dlls.
        /// </summary>
        private IAssemblyResolver GetAssemblyResolver()
        {
            // Target framework of the running tool, or null if that attribute is absent.
            var targetFramework = Assembly.GetEntryAssembly()?.GetCustomAttribute<TargetFrameworkAttribute>()?.FrameworkName;
            var resolver = new UniversalAssemblyResolver(_appDll, false, targetFramework);

            // The directory of every mapped dll plus the runtime directory become search paths, so
            // references out of any analyzed dll can resolve.
            _dllToPath.Values.ToList().ForEach(dllPath => resolver.AddSearchDirectory(Path.GetDirectoryName(dllPath)));
            resolver.AddSearchDirectory(DllUtils.GetRuntimeAssemblyPath());

            return resolver;
        }

        private DotGraph GetOrPutGraph
            (Dictionary<string, DotGraph> dllPathToGraph, DllName dllName, string dllPath)
        {
            // Lower-casing the key makes paths differing only in case share one graph, which keeps
            // the first path's original spelling.
            var lowerCaseDllPath = dllPath.ToLower();
            if (!dllPathToGraph.TryGetValue(lowerCaseDllPath, out var dotGraph))
            {
                dotGraph = new DotGraph(dllName) {DllPath = dllPath};
                dllPathToGraph.Add(lowerCaseDllPath, dotGraph);
            }

            return dotGraph;
        }

        private void ReadDllToPathMap()
        {
            _dllToPath = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(_dllsMapFilePath));
            // Added after deserializing so it overrides any same-named entry; e.g. /bin/App.dll is
            // stored under the key App.
            _dllToPath[GetCleanAppDllName()] = _appDll;
        }

        /// <summary>
        /// Keep app dll name without path and extension to satisfy testing input format
        /// </summary>
        private string GetCleanAppDllName()
        {
            return Path.GetFileNameWithoutExtension(_appDll);
        }
        
        private void OutputGraphs(IEnumerable<DotGraph> graphs)
        {
            // Graphs without nodes are skipped; a null output directory sends the DOT text to the
            // console instead.
            graphs
                .Where(graph => graph.GetNodes().Any())
                .ToList()
                .ForEach(graph =>
                {
                    if (_outputDir != null)
                        OutputToDotDirectory(graph);
                    else
                        OutputToConsole(graph);
                });
        }
        
        private void OutputToDotDirectory(DotGraph graph)
        {
            // Throws ArgumentException, which Run does not catch.
            if (string.IsNullOrEmpty(graph.Label))
            {
                throw new ArgumentException("graph does not have legal label");
            }

            var dotPath = GetDotFilePath(graph.Label);
            var sw = new StreamWriter(dotPath);
            sw.Write(graph.ToString());
            sw.Close();
        }

        /// <summary>
        /// Create a file system path of the dot file for the analyzed dll
        /// </summary>
        private string GetDotFilePath(string graphLabel)
        {
            var dotDir = Path.Combine(_outputDir, DotFolderName);
            if (!Directory.Exists(dotDir))
            {
                Directory.CreateDirectory(dotDir);
            }

            // E.g. label Foo gives <outputDir>/dots/Foo.dll.dot; the dots folder is created when
            // missing.
            return dotDir + Path.DirectorySeparatorChar + graphLabel + DllExtension + DotExtension;
        }

        private void OutputToConsole(DotGraph graph)
        {
            Console.Write(graph.ToString());
        }
        

        private static void Main(string[] args)
        {
            // Fewer than three arguments prints usage and exits normally; extra arguments are
            // ignored.
            if (args.Length < 3)
            {
                Console.WriteLine("Usage: <applicationDllPath> <dllToPathJsonFile> <dotOutputDir>.");
                return;
            }

            var appDll = args[0];
            var dllsMap = args[1];
            var outputDir = args[2];
            new Analysis(appDll, dllsMap, outputDir).Run();
        }
    }
}
