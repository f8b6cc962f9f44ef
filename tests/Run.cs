using System;
using System.IO;
using Xunit;

// Tests swap Console.Out, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Prioritize.Tests
{
    /// <summary>
    /// Inputs beside the tests (the project's own build output) and what a program prints.
    /// </summary>
    internal static class Run
    {
        public static string Input(string fileName) => Path.Combine(AppContext.BaseDirectory, fileName);

        public static string Printed(Action action)
        {
            var old = Console.Out;
            var printed = new StringWriter();
            Console.SetOut(printed);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(old);
            }

            return printed.ToString();
        }
    }
}
