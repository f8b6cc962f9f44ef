/*
 * Identifies a type by its Fqn string: equality, hashing and ToString use only Fqn. Two instances
 * with the same Fqn but different FullTypeName act as the same key, and changing the mutable
 * FullTypeName never disturbs hashed collections.
 */
namespace PrioritizeTypeDependency
{
    public class TypeFqn
    {
        public TypeFqn(string fqn, string fullTypeName)
        {
            Fqn = fqn;
            FullTypeName = fullTypeName;
        }

        public string FullTypeName { get; set; }

        public string Fqn { get; }

        public override bool Equals(object obj)
        {
            if (obj is TypeFqn other)
            {
                return Fqn.Equals(other.Fqn);
            }
            return false;
        }

        public override int GetHashCode()
        {
            return Fqn.GetHashCode();
        }

        public override string ToString()
        {
            return Fqn;
        }

    }
    
}
