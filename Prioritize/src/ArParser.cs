using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using ICSharpCode.Decompiler;
using ICSharpCode.Decompiler.CSharp;
using ICSharpCode.Decompiler.CSharp.OutputVisitor;
using ICSharpCode.Decompiler.CSharp.Resolver;
using ICSharpCode.Decompiler.CSharp.Syntax;
using ICSharpCode.Decompiler.CSharp.Transforms;
using ICSharpCode.Decompiler.CSharp.TypeSystem;
using ICSharpCode.Decompiler.Metadata;
using ICSharpCode.Decompiler.TypeSystem;
using Newtonsoft.Json;
using Prioritize.ARNodes;

namespace Prioritize
{
/**
 * Class that allows the processing of a compiled .net dll into the relevant ar file
 * To use
 * 1. Inputs:
 * - Input .dll file. Option: -inputFile
 * - Output .ar file. Required on the command line. Option -outputFile
 * - Optional input .ar from the original file. This can be used to add types that are defined in other files. Option -importJson
 * - Optional type name, only that type is decompiled. Option -type
 * - Optional printing of unimplemented warnings (true/false). Option -printWarn
 * 2. Run the program with the options
 *    dotnet build
 *    dotnet run -inputFile [input file] -outputFile [output file]
 * 3. Read the generated file if successful, otherwise check the command line for how the solution crashed.
 */
    public class ArParser
    {
        private readonly string _inputFile;
        private readonly string _outputFile;
        private readonly string _importJsonFile;
        private bool _printUnimplementedWarning;
        private readonly string _type;
        
        /**
         * Create a new parser
         * inputFile: The .dll file
         * outputFile: The output .ar file, null if no output is desired and the ar file should be printed into the console instead
         * importJsonFile: Previously created .ar file with compatible types data. Use this if the source file does not
         *                 include all the types used, such as types in compiled code. Can be null
         * printWarning: Print unimplemented warnings, defaults false
         * type: If set then only output will be for that type, otherwise will decompile all types
         */
        public ArParser(string inputFile, string outputFile = null, string importJsonFile = null, bool printWarning = false, string type = null)
        {
            // outputFile may stay null, in which case WriteOutput prints the JSON to the console
            // instead of writing a file.
            _inputFile = inputFile;
            _outputFile = outputFile;
            _importJsonFile = importJsonFile;
            // Not readonly, unlike the other fields, but nothing shown assigns it after
            // construction.
            _printUnimplementedWarning = printWarning;
            _type = type;
        }

        /**
         * FileName in output
         */
        private string GetInputFileName()
        {
            return Path.GetFileName(_inputFile);
        }
        
        /**
         * Parse the given input into .ar tree
         */
        public ArNode Parse()
        {
            // Load existing declarations    
            var dependencies = LoadImportsJson();

            // Parse the assemblies
            var ast = DecompileToAst(dependencies.Values);

            // Load all the types in the AST
            var typeNamesVisitor = new TypeNamesVisitor();
            // The type-name pass has to run over the whole tree before the ar visit, so ArVisitor
            // receives every type name up front.
            ast.AcceptVisitor(typeNamesVisitor);
            var typeNames = typeNamesVisitor.GetTypeNames();
            
            // Gets the raw input path and the imported declarations; the output file name comes
            // separately from GetInputFileName.
            var arVisitor = new ArVisitor(_inputFile, dependencies, _printUnimplementedWarning, typeNames);
            var visitResult = new VisitData();
            ast.AcceptVisitor(arVisitor, visitResult);
                
            var fileResult = new ArFile(_inputFile, GetInputFileName());
            fileResult.ExtendWithVisitResult(visitResult);
            return fileResult;
        }

        private static string GetRuntimeAssemblyPath()
        {
            // Directory of the assembly that defines object, i.e. the running runtime's folder,
            // used as a last search location.
            return Path.GetDirectoryName(typeof(object).Assembly.Location);
        }
        
        private IAssemblyResolver GetAssemblyResolver(IEnumerable<string> assemblies)
        {
            // Comes from the entry assembly's TargetFrameworkAttribute; when either is missing the
            // value is null and is passed on as is.
            var targetFramework = System.Reflection.Assembly.GetEntryAssembly()?.GetCustomAttribute<System.Runtime.Versioning.TargetFrameworkAttribute>()?.FrameworkName;
            var universalAssemblyResolver = new UniversalAssemblyResolver(_inputFile, false, targetFramework);
            
            // Each imported value is treated as an assembly path and only its directory is
            // searched; the same directory can be added more than once.
            foreach (var assembly in assemblies)
            {
                // Search the folders of the imported dependencies
                universalAssemblyResolver.AddSearchDirectory(Path.GetDirectoryName(assembly));                
            }

            // Runtime folder could also have the missing dlls
            universalAssemblyResolver.AddSearchDirectory(GetRuntimeAssemblyPath());
            return universalAssemblyResolver;
        }

        /**
         * Load the file and decompile it into an ast
         */
        private SyntaxTree DecompileToAst(IEnumerable<string> dependencies)
        {
            var decompiler = new CSharpDecompiler(
                _inputFile, 
                GetAssemblyResolver(dependencies), 
                ArParserDecompilerSettings);
            // Without a type do a full decompile, this allows all dependencies to be processed
            if (_type == null)
            {
                return decompiler.DecompileWholeModuleAsSingleFile();
            }
            // If type is set then only decompile that type
            return decompiler.DecompileType(new FullTypeName(_type));
        }

        public static DecompilerSettings ArParserDecompilerSettings
        {
            get
            {
                return new DecompilerSettings(LanguageVersion.CSharp1)
                {
                    UsingDeclarations = false,
                    AnonymousMethods = true,
                    ObjectOrCollectionInitializers = false,
                    ExpressionTrees = true
                };
            }
        }
        
        /**
         * Load imports from given json file, or empty dict if not given
         */
        private Dictionary<string, string> LoadImportsJson()
        {
            // Null or empty means no imports; callers then get an empty dictionary, never null.
            if (string.IsNullOrEmpty(_importJsonFile))
            {
                // If empty then just have empty declarations
                return new Dictionary<string, string>();
            }
            var declarationJson = File.ReadAllText(_importJsonFile);
            // The import file must be a flat JSON object of string to string; a JSON "null" body
            // gives a null dictionary.
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(declarationJson);
        }
        
        /**
         * Parse and write the output to configured output
         */
        public void Translate()
        {
            var result = Parse();
            var json = JsonConvert.SerializeObject(result);
            WriteOutput(json);
        }

        private void WriteOutput(string data)
        {
            // Round-trips through UTF-8 whose encoder fallback is the empty string, so characters
            // that cannot be encoded, such as lone surrogates, are dropped rather than written.
            var encodedData = EncodeToUtf8(data);
            if (_outputFile != null)
            {
                // StreamWriter overwrites an existing file. Close is not in a finally, so an
                // exception from Write leaves the file open.
                var writer = new StreamWriter(_outputFile);
                writer.Write(encodedData);
                writer.Close();
            }
            else
            {
                Console.Write(encodedData);
            }
        }

        private static string EncodeToUtf8(string data)
        {
            var utf8 = Encoding.GetEncoding(
                "UTF-8",
                new EncoderReplacementFallback(string.Empty),
                new DecoderExceptionFallback());

            // The decoder throws on invalid bytes, but bytes made by this same encoder always
            // decode.
            return utf8.GetString(utf8.GetBytes(data));
        }
        
        /**
         * Create a new ar parser with the given parameters and start the process
         */
        static void Main(string[] args)
        {
            string inputFile = null;
            string outputFile = null;
            string importJson = null;
            string type = null;
            bool printWarning = false;
            // Arguments are read as key/value pairs; i is advanced again inside the loop to take
            // the value.
            for (var i = 0; i < args.Length; i++)
            {
                var key = args[i];
                // A trailing key with no value makes this index past the end and throws.
                var value = args[++i];
                // Unknown keys are skipped together with their value; a repeated key keeps its
                // last value.
                switch (key)
                {
                    case "-inputFile":
                        inputFile = value;
                        break;
                    case "-outputFile":
                        outputFile = value;
                        break;
                    case "-importJson":
                        importJson = value;
                        break;
                    case "-type":
                        type = value;
                        break;
                    case "-printWarn":
                        // Only "true" or "false" in any letter case are accepted; anything else
                        // throws.
                        printWarning = bool.Parse(value);
                        break;
                }
            }

            // Both are checked even though the constructor allows a null output file, so the
            // command line always writes to a file.
            if (inputFile == null || outputFile == null)
            {
                Console.WriteLine("inputFile and outputFile must be given. Exit.");
                return;
            }

            var parser = new ArParser(
                inputFile,
                outputFile,
                importJson,
                printWarning,
                type
            );
            parser.Translate();
        }
    }
}
