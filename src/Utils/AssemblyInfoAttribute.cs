/*
 * Declares an attribute that takes one string argument and stores nothing.
 */
namespace Utils
{
    class AssemblyInfoAttribute : System.Attribute
    {
        /// <summary>
        /// The string is discarded, so nothing can read it back from the attribute.
        /// </summary>
        public AssemblyInfoAttribute(string str) { }
    }
}
