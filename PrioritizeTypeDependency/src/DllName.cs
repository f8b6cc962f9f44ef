/*
 * Wraps a DLL name string as a value whose equality and hash code follow that string, so it can
 * key dictionaries.
 */
namespace PrioritizeTypeDependency
{
    using System;

    public class DllName
    {
        public DllName(string value)
        {
            this.Value = value;
        }

        public string Value { get; }

        public override bool Equals(object obj)
        {
            if(!(obj is DllName other))
            {
                return false;
            }
            // Ordinal, case-sensitive comparison, so "Foo" and "foo" count as different names.
            return this.Value.Equals(other.Value);
        }

        public override int GetHashCode() => this.Value.GetHashCode();

        public override string ToString()
        {
            return this.Value;
        }
    }
}
