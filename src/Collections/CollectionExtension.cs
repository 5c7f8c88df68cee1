/*
 * Adds an extension that appends each item of a sequence to a collection, in the sequence's order,
 * after asserting that neither argument is null.
 */
using System.Collections.Generic;

namespace PRIRORA.UtilsLib.Collections
{
    public static class CollectionExtension
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> newItems)
        {
            PriroraAssert.Assert(collection != null, "collection != null");
            PriroraAssert.Assert(newItems != null, "newItems != null");
            foreach (var item in newItems)
            {
                // Each item goes through the collection's own Add, so that collection's rules on
                // duplicates apply.
                collection.Add(item);
            }
        }
    }
}
