using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;

namespace PRIRORA.UtilsLib
{
    public static class EnumerableExtensions
    {
        #region WhereExtensions

        public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> e) where T : class
        {
            // Elements are only compared with null, so the order and duplicates of the rest are
            // kept.
            return e.Where(i => i != null);
        }

        /// <summary>
        /// Make a string representation for enumerables, optionally seperated by a string.
        /// </summary>
        /// <param name="enumerable">The collection to print</param>
        /// <param name="separator">Seperator string to be printed for each element in the given collection.</param>
        public static string AsString(this IEnumerable enumerable, bool separateLines = false, bool wrapInQuotes = false, string separator = " ", string linePrefix = null, Func<string, string> modifier = null)
        {
            // A null collection gives a visible marker instead of throwing, since this is meant
            // for printing.
            if (enumerable == null)
            {
                return "NULL!";
            }

            // Boxing each element lets the non-generic overload reuse the generic formatting
            // rules.
            return enumerable.Cast<object>().AsString(separateLines, wrapInQuotes, separator, linePrefix, modifier);
        }

        /// <summary>
        /// Make a string representation for enumerables, optionally seperated by a string.
        /// </summary>
        /// <param name="enumerable">The collection to print</param>
        /// <param name="separator">Seperator string to be printed for each element in the given collection.</param>
        public static string AsString<T>(this IEnumerable<T> enumerable, bool separateLines = false, bool wrapInQuotes = false, string separator = " ", string linePrefix = null, Func<string, string> modifier = null)
        {
            if (enumerable == null)
            {
                return "NULL!";
            }

            // The array is taken once so the count is known before printing. This is how the last
            // element gets no trailing separator, and how a lazy source is enumerated only once.
            var enumerableArray = enumerable.ToArray();
            var numInEnumerable = enumerableArray.Length;
            if (numInEnumerable == 0)
            {
                // An empty collection gives an empty string, without the line prefix.
                return "";
            }

            var sb = new StringBuilder();
            if (string.IsNullOrEmpty(linePrefix) == false)
            {
                sb.Append(linePrefix);
            }
            var index = 0;
            foreach (var elem in enumerableArray)
            {
                index++;
                // With [1, 2, 3] and the defaults the result is "1 2 3": the separator goes only
                // between elements.
                bool printedLast = (index == numInEnumerable);
                if (wrapInQuotes) { sb.Append("\""); }
                if (modifier != null)
                {
                    // The modifier receives null for a null element, so it must accept null.
                    sb.Append(modifier(elem?.ToString()));
                }
                else
                {
                    // A null element appends nothing, so it shows as an empty item between
                    // separators.
                    sb.Append(elem);
                }
                if (wrapInQuotes) { sb.Append("\""); }
                if (printedLast == false)
                {
                    if (separateLines)
                    {
                        // On separate lines a blank separator is dropped, because the line break
                        // already separates the elements.
                        if (string.IsNullOrWhiteSpace(separator) == false)
                        {
                            sb.Append(separator);
                        }
                        sb.AppendLine();
                        if (string.IsNullOrEmpty(linePrefix) == false)
                        {
                            sb.Append(linePrefix);
                        }
                    }
                    else
                    {
                        sb.Append(separator);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Return all elements from the given {enumerable}, starting at the first instance of {targetElement}.
        /// </summary>
        public static IEnumerable<T> From<T>(this IEnumerable<T> elements, T targetElement) where T : class => elements.SkipWhile(element => element != targetElement);

        /// <summary>
        /// Return all elements from the given until the first instance of targetElement is reached.
        /// </summary>
        public static IEnumerable<T> Until<T>(this IEnumerable<T> elements, T targetElement) where T : class
        {
            foreach (var element in elements)
            {
                // This is a reference comparison, as in From. The target itself is never returned.
                if (element != targetElement)
                {
                    yield return element;
                }
                else
                {
                    yield break;
                }
            }
        }

        /// <summary>
        /// Full list of all <typeparamref name="T"/> objects given in the <paramref name="parents"/> collection and their children.
        /// Each parent is returned before its children.
        /// </summary>
        /// <param name="getChildren">Get all children of the <typeparamref name="T"/> element</param>
        public static IEnumerable<T> DeepTraverseParentToChild<T>(this IEnumerable<T> parents, Func<T, IEnumerable<T>> getChildren) where T : class
        {
            if (parents == null)
            {
                yield break;
            }

            foreach (var parent in parents)
            {
                // A null parent is still returned, but its children are not requested.
                yield return parent;
                if (parent != null)
                {
                    // The recursion is lazy, so getChildren runs only as far as the caller
                    // enumerates. A null result from getChildren is treated as having no children.
                    foreach (var child in DeepTraverseParentToChild(getChildren(parent), getChildren))
                    {
                        yield return child;
                    }
                }
            }
        }

        /// <summary>
        /// Full list of all <typeparamref name="T"/> objects given in the <paramref name="parents"/> collection and their children.
        /// Each parent is returned after its children.
        /// </summary>
        /// <param name="getChildren">Get all children of the <typeparamref name="T"/> element</param>
        public static IEnumerable<T> DeepTraverseChildToParent<T>(this IEnumerable<T> parents, Func<T, IEnumerable<T>> getChildren) where T : class
        {
            if (parents == null)
            {
                yield break;
            }

            foreach (var parent in parents)
            {
                if (parent != null)
                {
                    // Children come before their parent. For a root A with child B, the order is
                    // B, A.
                    foreach (var child in DeepTraverseChildToParent(getChildren(parent), getChildren))
                    {
                        yield return child;
                    }
                }

                // A null parent is still returned here, after its (absent) children.
                yield return parent;
            }
        }

        /// <summary>
        /// Each element is its own child collection. One shared list collects the results in
        /// parent-before-child order.
        /// </summary>
        public static List<T> DeepTraversalToList<T>(this IEnumerable<T> parents, List<T> resultsList = null) where T : class, IEnumerable<T>
        {
            var myList = resultsList == null ? new List<T>() : resultsList;
            if (parents == null)
            {
                return myList;
            }

            foreach (var parent in parents)
            {
                myList.Add(parent);
                // A null parent has already been added. The recursive call on it returns at once
                // through the null check.
                parent.DeepTraversalToList(myList);
            }

            return myList;
        }

        /// <summary>
        /// List all elements in the most nested collections in the given enumerable.
        /// </summary>
        public static IEnumerable<T> GetMostNestedChildren<T>(this IEnumerable<T> parents, Func<T, IList<T>> getChildren)
        {
            foreach (var parent in parents)
            {
                if (parent == null)
                {
                    continue;
                }

                // getChildren must not return null, because Any() would throw.
                var children = getChildren(parent);
                if (children.Any() == false)
                {
                    // Only leaves are returned. A parent that has children never appears in the
                    // result.
                    yield return parent;
                }
                else
                {
                    foreach (var child in GetMostNestedChildren(children, getChildren))
                    {
                        yield return child;
                    }
                }
            }
        }

        /// <summary>
        /// Interleave elements within an enumerable collection.
        /// </summary>
        public static IEnumerable<object> SelfInterleave(this IEnumerable<object> enumerable, int numBlocks)
        {
            var collection = enumerable.ToArray();
            // Integer division: with numBlocks 0 this throws DivideByZeroException. Elements
            // beyond blockLength * numBlocks are never reached.
            var blockLength = collection.Length / numBlocks;
            // With 6 elements and 2 blocks, blockLength is 3 and the enumerators start at 0 and 3.
            // The output is 0, 3, 1, 4, 2, 5.
            var enumerators = Enumerable.Range(0, numBlocks).Select(i => collection.Skip(i * blockLength).GetEnumerator()).ToArray();
            for (var i = 0; i < blockLength; i++)
            {
                // TakeWhile stops the round at the first enumerator that has run out.
                foreach (var enumerator in enumerators.TakeWhile(e => e.MoveNext()))
                {
                    yield return enumerator.Current;
                }
            }
        }
        #endregion //WhereExtensions

        public static ReadOnlyObservableCollection<T> BuildReadOnlyObservableCollection<T>(this IEnumerable<T> enumerable)
        {
            // The caller cannot change the wrapped collection, because no reference to the
            // ObservableCollection is kept.
            return new ReadOnlyObservableCollection<T>(new ObservableCollection<T>(enumerable));
        }

        public static ReadOnlyCollection<T> BuildReadOnlyCollection<T>(this IEnumerable<T> enumerable)
        {
            // A snapshot is taken, so later changes to the source are not reflected.
            return enumerable.ToList().AsReadOnly();
        }

        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            foreach (var item in enumerable)
            {
                action(item);
            }
        }

        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T, int> action)
        {
            var index = 0;
            foreach (var item in enumerable)
            {
                // The index starts at 0 and counts the items in enumeration order.
                action(item, index++);
            }
        }

        public static bool ContainsDuplicates<T>(this IEnumerable<T> enumerable)
        {
            var set = new HashSet<T>();
            // Any stops at the first repeated item. Equality uses the default comparer of T.
            return enumerable.Any(item => !set.Add(item));
        }

        public static HashSet<T> ToHashSet<T>(this IEnumerable<T> enumerable, IEqualityComparer<T> comparer = null)
        {
            // A null comparer makes HashSet use the default equality comparer.
            return new HashSet<T>(enumerable, comparer);
        }

        public static int GetHashCodeOfEnumerable<T>(this IEnumerable<T> enumerable)
        {
            if (enumerable == null)
            {
                // A null collection hashes to 0, while an empty one hashes to 17. This keeps the
                // two distinguishable.
                return 0;
            }

            unchecked
            {
                var hash = 17;

                foreach (var i in enumerable)
                {
                    // Order matters. For item hashes a and b the result is (17 * 23 + a) * 23 + b,
                    // wrapping on overflow because of unchecked. A null item hashes to 0.
                    hash = hash * 23 + EqualityComparer<T>.Default.GetHashCode(i);
                }

                return hash;
            }
        }

    }
}
