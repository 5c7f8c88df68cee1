/*
 * Removes list items that match a predicate, either from one list or recursively through a tree of
 * child lists. Also shuffles a list in place using a random generator kept per thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    public static class ListExtensions
    {
        public static int Remove<T, TArg>(this IList<T> list, TArg arg, Func<T, TArg, bool> predicate)
        {
            if (list == null)
                return 0;
            // Matches are copied first so the list is not changed while it is being enumerated.
            // The return value is the number of matches.
            var toRemove = list.Where(vm => predicate(vm, arg)).ToArray();
            var count = 0;
            foreach (var v in toRemove)
            {
                list.Remove(v);
                ++count;
            }
            return count;
        }

        public static int RemoveFromTree<T, TArg>(this IList<T> list, TArg arg, Func<T, TArg, bool> predicate, Func<T, IList<T>> getChildren)
        {
            var count = 0;
            if (list != null)
            {
                count += list.Remove(arg, predicate);
                // Recurses into the children of the items that survived at this level. A null
                // child list adds 0.
                count += list.Select(getChildren).Sum(children => children.RemoveFromTree(arg, predicate, getChildren));
            }

            return count;
        }

        // ReSharper disable once InconsistentNaming
        private static class ThreadSafeRandom
        {
            /// <summary>
            /// Each thread gets its own Random, created on first use. The seed mixes the tick count
            /// with the thread id, so threads started in the same tick get different sequences.
            /// </summary>
            [ThreadStatic]
            private static Random s_local;

            public static Random ThisThreadsRandom
            {
                get =>
                    s_local
                    ?? (s_local = new Random(Environment.TickCount * 31 + Thread.CurrentThread.ManagedThreadId));
            }
        }
        
        // Fisher-Yates shuffle
        public static void Shuffle<T>(this IList<T> list)
        {
            var n = list.Count;
            while (n > 1)
            {
                n--;
                // k ranges over 0..n, so each element can also stay in place. Example: for three
                // items, k is drawn from 0..2 and swapped into slot 2, then from 0..1 into slot 1.
                var k = ThreadSafeRandom.ThisThreadsRandom.Next(n + 1);
                var value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

    }
}
