/*
 * Pairs a TypeFqn with an assembly string (a dll path in Analysis) to key the analysis queue and
 * visited set. Equality requires both parts to match, the type compared by Fqn only.
 */
namespace PrioritizeTypeDependency
{
    public class TypeQueueElement
    {
        public string Assembly;
        public TypeFqn TypeInAssembly;

        public TypeQueueElement(TypeFqn type, string assembly)
        {
            Assembly = assembly;
            TypeInAssembly = type;
        }
        
        public override bool Equals(object obj)
        {
            if (obj is TypeQueueElement other)
            {
                return Assembly.Equals(other.Assembly) && TypeInAssembly.Equals(other.TypeInAssembly);
            }

            return false;
        }


        public override int GetHashCode()
        {
            unchecked
            {
                // Multiply-add with 7 and 31 inside unchecked, so overflow wraps instead of
                // throwing; the public fields must not change once an instance is in a hashed set.
                var hash = 7;
                hash = hash * 31 + Assembly.GetHashCode();
                hash = hash * 31 + TypeInAssembly.GetHashCode();
                return hash;
            }
        }
    }
}
