// Stands in for PjUtility's string extensions, which no registry serves: only the member Quadabex.Library calls.
namespace PjUtility.Runtime
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Returns the value with the given text before and after it: "x".SurroundWith("'") gives 'x'.
        /// </summary>
        public static string SurroundWith(this string value, string surround)
        {
            return surround + value + surround;
        }
    }
}
