/*
 * Console entry point that passes its first argument, a DLL path, to the inherited resolver and
 * prints the target framework that resolver returns.
 */
using System;
using DotnetBaseResolver;

namespace DotnetCoreResolver
{
    public class CoreResolver : BaseResolver
    {

        public CoreResolver(string inputFile) : base(inputFile)
        {

        }

        public static void Main(string[] args)
        {
            // Any extra arguments are ignored; with none, it prints a message and returns without
            // resolving.
            if (args.Length < 1)
            {
                Console.WriteLine("Missing input dll file argument.");
                return;
            }

            var file = args[0];
            var resolver = new CoreResolver(file);

            var framework = resolver.ResolveTargetFramework();

            Console.WriteLine(framework);

        }

    }
}
