using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class EnumeratorExtensions
    {
        /// <summary>
        /// Take an array of elements from the current enumerator, not including the current element.
        /// </summary>
        public static T[] Take<T>(this IEnumerator<T> enumerator, int count)
        {
            // ToArray advances the enumerator count times at once. Positions past the end are
            // filled with default(T), so the array always has count elements.
            return Enumerable.Range(0, count).Select(i =>
            {
                return enumerator.MoveNext() ?
                            enumerator.Current :
                            default(T);
            }).ToArray();
        }
    }
}
