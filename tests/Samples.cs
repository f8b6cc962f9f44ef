/*
 * Small types compiled into the test assembly as inputs for the parser and type dependency tests;
 * most hold just the construct one test looks for.
 */
using System;
using System.Collections.Generic;

// Small classes compiled into the test assembly, as inputs for the decompiling tests.
namespace Samples
{
    public class Marker
    {
    }

    /// <summary>
    /// A delegate, used as Notifier's field type; the dependency tests expect no edge to it.
    /// </summary>
    public delegate void Callback(Marker marker);

    /// <summary>
    /// A generic class with a nested class, for the naming of arity ("Box`1") and nesting
    /// ("Box`1+Entry"); its fields use Marker, List and the type parameter, which is not recorded.
    /// </summary>
    public class Box<T>
    {
        public T Value;
        public List<Marker> Markers;

        public class Entry
        {
        }
    }

    public class Notifier
    {
        public Callback OnMark;
        public Marker Last;
    }

    public class Outer
    {
        public class Inner
        {
        }

        public Inner Make()
        {
            return new Inner();
        }
    }

    public class Loop
    {
        public void Run(IEnumerable<string> items)
        {
            foreach (var item in items)
            {
                Use(item);
            }
        }

        private void Use(string item)
        {
        }
    }

    public class OutParameter
    {
        public void Fill(out Marker marker)
        {
            marker = new Marker();
        }
    }

    public class Fields
    {
        private Marker _marker = new Marker();
    }

    public class UsesSr
    {
        /// <summary>
        /// Refers to the System.SR declared below, a name that runtime dlls also use, so the graph
        /// must resolve it to this assembly.
        /// </summary>
        public object Type = typeof(System.SR);
    }

    public class Anonymous
    {
        public Func<int, int> Make()
        {
            return delegate(int x) { return x + 1; };
        }
    }

    public class Sum
    {
        public int Add(int a, int b, int c)
        {
            return a + b + c;
        }
    }

    public class Chained
    {
        public Chained(Marker marker)
        {
        }

        public Chained() : this(new Marker())
        {
        }
    }

    public class Container
    {
        public int Function()
        {
            return Helper() + 1;

            int Helper() => 41;
        }
    }
}

namespace System
{
    // Named like a class that many runtime dlls declare too.
    internal static class SR
    {
    }
}
