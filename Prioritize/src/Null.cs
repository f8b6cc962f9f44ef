/*
 * Singleton marker: the private constructor means only Instance is ever created.
 */
namespace Prioritize
{
    public sealed class Null
    {
        public static Null Instance = new Null();

        private Null()
        {
        }
    }
}
