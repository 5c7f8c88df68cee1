/*
 * Assigns each distinct reference a unique non-negative integer index. It keeps a forward and a
 * reverse dictionary so each side can be found from the other. Allocate takes the next free index
 * from a rolling seed, Deallocate frees it, and Resolve and Lookup translate in each direction.
 * Every public member that uses the dictionaries does so under one shared lock, so both
 * dictionaries always change together.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// A class that can be used to store any references keyed to indexes
    /// </summary>
    public abstract class IndexMap
    {
        public const int InvalidIndex = -1;

        /// <summary>
        /// Get an array of allocated indices - may not be used as is in the subclass if it 
        /// maps the index to a lookup type interface. 
        /// </summary>
        public abstract int[] AllocatedIndices { get; }
    }

    public class IndexMap<T> : IndexMap, IEnumerable<T> where T : class
    {
        private readonly object m_lock = new object();
        private int m_indexAllocatorSeed;
        private readonly Dictionary<T, int> m_map = new Dictionary<T, int>();
        private readonly Dictionary<int, T> m_reverseMap = new Dictionary<int, T>();

        public IndexMap()
        {
        }

        [PublicAPI]
        public bool Allocate([NotNull] T t, out int allocatedIndex)
        {
            lock (m_lock)
            {
                // A reference that already has an index gets no second one, so the call fails and
                // reports InvalidIndex.
                if (m_map.ContainsKey(t))
                {
                    allocatedIndex = InvalidIndex;
                    return false;
                }
                // Fails only when int.MaxValue indices are already in use.
                allocatedIndex = GetFreeIndex();
                if (allocatedIndex == InvalidIndex)
                {
                    return false;
                }

                m_reverseMap[allocatedIndex] = t;
                m_map[t] = allocatedIndex;
                return true;
            }
        }

        public bool Deallocate([NotNull] T t)
        {
            lock (m_lock)
            {
                if (!m_map.TryGetValue(t, out var index))
                {
                    return false;
                }
                m_map.Remove(t);
                var removedOk = m_reverseMap.Remove(index);
                // Both dictionaries are only written together under the lock, so the reverse entry
                // must exist here.
                PriroraAssert.Assert(removedOk, "Map and reverse-map are corrupt.");
                return true;
            }
        }

        public override int[] AllocatedIndices
        {
            get
            {
                lock (m_lock)
                {
                    // Returns a copy taken under the lock, in the dictionary's enumeration order,
                    // which need not follow the index values.
                    return m_map.Values.ToArray();
                }
            }
        }

        [PublicAPI]
        public bool Resolve([NotNull] T t, out int index)
        {
            lock (m_lock)
            {
                return m_map.TryGetValue(t, out index);
            }
        }

        public bool Lookup(int index, out T t)
        {
            lock (m_lock)
            {
                return m_reverseMap.TryGetValue(index, out t);
            }
        }

        /// <summary>
        /// Called only with m_lock held. The seed stays on the last index handed out, so a freed
        /// index is reused only after the search wraps. Example: with 0, 1 and 2 allocated, 1 freed
        /// and the seed at 2, index 2 is taken, so the seed moves to 3 and 3 is returned.
        /// </summary>
        private int GetFreeIndex()
        {
            // cheap test to avoid very long while loop if the
            // full index range is already allocated
            if (m_reverseMap.Count == int.MaxValue)
                return InvalidIndex;

            // find an unallocated index
            while (m_reverseMap.ContainsKey(m_indexAllocatorSeed))
            {
                // wrap around if necessary
                if (m_indexAllocatorSeed == int.MaxValue)
                    m_indexAllocatorSeed = 0;
                else
                    m_indexAllocatorSeed++;
            }
            return m_indexAllocatorSeed;
        }

        public IEnumerator<T> GetEnumerator()
        {
            T[] keys;
            lock (m_lock)
            {
                // Keys are copied under the lock and enumerated outside it, so allocating or
                // freeing during a loop does not change what that loop sees.
                keys = m_map.Keys.ToArray();
            }
            return keys.AsEnumerable().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
