using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Dictionary with order maintained indexing for kvps in the dictionary.
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    /// <typeparam name="TValue"></typeparam>
    public class IndexedDictionary<TKey, TValue> : IReadOnlyDictionary<TKey, TValue>, IReadOnlyList<TKey>, IDictionary<TKey, TValue>, System.IDisposable
    {
        /// <summary>
        /// Every key in this dictionary appears exactly once in m_internalKeyList. The list order
        /// is the public order used by KeyAt, ValueAt, enumeration, Keys and Values. Every mutation
        /// changes both collections inside one write scope on m_lock.
        /// </summary>
        readonly Dictionary<TKey, TValue> m_internalDictionary;

        /// <summary>
        /// New keys go at the end through Add and the indexer, or at a chosen position through
        /// Insert.
        /// </summary>
        readonly List<TKey> m_internalKeyList;

        readonly ReaderWriterLockSlim m_lock = new ReaderWriterLockSlim();

        #region Constructors and Disposal

        /// <summary>
        /// Constructor for the IndexedDictionary... equivalent to Dictionary constructors.
        /// </summary>
        public IndexedDictionary()
        {
            // No lock is taken in constructors because the instance is not yet visible to other
            // threads.
            m_internalDictionary = new Dictionary<TKey, TValue>();
            m_internalKeyList = new List<TKey>();
        }

        /// <summary>
        /// Constructor for the IndexedDictionary... equivalent to Dictionary constructors.
        /// </summary>
        public IndexedDictionary(int capacity)
        {
            m_internalDictionary = new Dictionary<TKey, TValue>(capacity);
            m_internalKeyList = new List<TKey>(capacity);
        }

        /// <summary>
        /// Constructor for the IndexedDictionary... equivalent to Dictionary constructors.
        /// </summary>
        public IndexedDictionary(Dictionary<TKey, TValue> dictionary)
        {
            // The source is copied first and its keys are then listed, so the initial order is the
            // source dictionary's enumeration order.
            m_internalDictionary = new Dictionary<TKey, TValue>(dictionary);
            m_internalKeyList = new List<TKey>(m_internalDictionary.Keys);
        }

        /// <summary>
        /// Constructor for the IndexedDictionary, not directly equivalent to Dictionary constructors.
        /// Useful for bulk addition into a single lock hit.
        /// </summary>
        /// <param name="kvpList">List of pairs to copy to this dictionary</param>
        public IndexedDictionary(List<KeyValuePair<TKey, TValue>> kvpList)
        {
            // A duplicate key in kvpList makes ToDictionary throw ArgumentException before the key
            // list is built, so no half-filled instance is produced. The order of kvpList becomes
            // the key order.
            m_internalDictionary = kvpList.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            m_internalKeyList = kvpList.Select(kvp => kvp.Key).ToList();
        }
        #endregion

        #region IDictionary

        /// <summary>
        /// Adds the specified value.
        /// </summary>
        /// <param name="item">The key and value for the element to add.</param>
        /// <exception cref="T:System.ArgumentException">An element with the same key already exists in the <see cref="T:System.Collections.Generic.IDictionary`2" />. </exception>
        /// <exception cref="T:System.NotSupportedException">The <see cref="T:System.Collections.Generic.IDictionary`2" /> is read-only. </exception>
        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// Removes all items from the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        /// <exception cref="T:System.NotSupportedException">The <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only. </exception>
        public void Clear()
        {
            using (m_lock.Write())
            {
                m_internalDictionary.Clear();
                m_internalKeyList.Clear();
            }
        }

        /// <summary>
        /// Determines whether the <see cref="T:System.Collections.Generic.ICollection`1" /> contains a specific value.
        /// </summary>
        /// <param name="item">The key and value for the item to locate in the <see cref="T:System.Collections.Generic.ICollection`1" />.</param>
        /// <returns>
        /// true if <paramref name="item" /> is found in the <see cref="T:System.Collections.Generic.ICollection`1" />; otherwise, false.
        /// </returns>
        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            using (m_lock.Read())
            {
                return m_internalDictionary.Contains(item);
            }
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="arrayIndex">Index of the array.</param>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            // ToList takes the pairs in key-list order under the read lock.
            ToList().CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes the entry with the supplied key/value KeyValuePair.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            using (m_lock.Write())
            {
                // The value is compared and the pair removed in one write scope, so a value
                // assigned to the key in between cannot be removed in its place.
                bool removed = ((ICollection<KeyValuePair<TKey, TValue>>)m_internalDictionary).Remove(item);
                if (removed)
                {
                    m_internalKeyList.Remove(item.Key);
                }
                return removed;
            }
        }

        /// <summary>
        /// Adds an element with the provided key and value to the <see cref="T:System.Collections.Generic.IDictionary`2" />.
        /// </summary>
        /// <param name="key">The object to use as the key of the element to add.</param>
        /// <param name="value">The object to use as the value of the element to add.</param>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="key" /> is null.
        /// </exception>
        /// <exception cref="T:System.ArgumentException">An element with the same key already exists in the <see cref="T:System.Collections.Generic.IDictionary`2" />.
        /// </exception>
        /// <exception cref="T:System.NotSupportedException">The <see cref="T:System.Collections.Generic.IDictionary`2" /> is read-only. </exception>
        public void Add(TKey key, TValue value)
        {
            using (m_lock.Write())
            {
                // The dictionary add runs first, so a duplicate or null key throws before the key
                // list is touched and the two stay in step.
                m_internalDictionary.Add(key, value);
                m_internalKeyList.Add(key);
            }
        }

        /// <summary>
        /// Removes the element with the specified key from the <see cref="T:System.Collections.Generic.IDictionary`2" />.
        /// </summary>
        /// <param name="key">The key of the element to remove.</param>
        /// <returns>
        /// true if the element is successfully removed; otherwise, false.  This method also returns false if <paramref name="key" /> was not found in the original <see cref="T:System.Collections.Generic.IDictionary`2" />.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="key" /> is null.
        /// </exception><exception cref="T:System.NotSupportedException">The <see cref="T:System.Collections.Generic.IDictionary`2" /> is read-only. </exception>
        public bool Remove(TKey key)
        {
            using (m_lock.Write())
            {
                // The key list is searched only when the dictionary held the key. List.Remove is a
                // linear scan, so the cost of removal grows with Count.
                bool removed = m_internalDictionary.Remove(key);
                if (removed)
                {
                    m_internalKeyList.Remove(key);
                }
                return removed;
            }
        }

        /// <summary>
        /// Gets or sets the element with the specified key.
        /// </summary>
        /// <value></value>
        public TValue this[TKey key]
        {
            get
            {
                using (m_lock.Read())
                {
                    // A missing key throws KeyNotFoundException, as with Dictionary.
                    return m_internalDictionary[key];
                }
            }
            set
            {
                using (m_lock.Write())
                {
                    // Assigning to an existing key keeps its position; only a key not yet present
                    // is appended at the end. The Contains check is a linear scan of the key list.
                    if (!m_internalKeyList.Contains(key))
                    {
                        m_internalKeyList.Add(key);
                    }
                    m_internalDictionary[key] = value;
                }
            }
        }

        ICollection<TValue> IDictionary<TKey, TValue>.Values
        {
            get
            {
                using (m_lock.Read())
                {
                    // Values are returned as an array copied under the read lock, in key-list
                    // order, so later changes do not show through it.
                    return m_internalKeyList.Select(k => m_internalDictionary[k]).ToArray();
                }
            }
        }

        /// <summary>
        /// Gets an <see cref="T:System.Collections.Generic.ICollection`1" /> containing the keys of the <see cref="T:System.Collections.Generic.IDictionary`2" />.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.Generic.ICollection`1" /> containing the keys of the object that implements <see cref="T:System.Collections.Generic.IDictionary`2" />.
        /// </returns>
        ICollection<TKey> IDictionary<TKey, TValue>.Keys
        {
            get
            {
                using (m_lock.Read())
                {
                    // Same snapshot rule as Values: the returned array is a copy in key-list
                    // order.
                    return m_internalKeyList.ToArray();
                }
            }
        }
        #endregion

        #region IEnumerable, IEnumerator

        /// <summary>
        /// Returns an <see cref="T:System.Collections.Generic.IEnumerator`1" /> that iterates through the collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.Generic.IEnumerator`1" /> that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Enumeration walks a list copied under the read lock. The dictionary can be changed
            // while a caller iterates without invalidating the enumerator, but changes made after
            // the copy are not seen.
            return ToList().GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.
        /// </returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region ICollection

        /// <summary>
        /// Gets the number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </summary>
        /// <returns>
        /// The number of elements contained in the <see cref="T:System.Collections.Generic.ICollection`1" />.
        /// </returns>
        public int Count => m_internalKeyList.Count;

        /// <summary>
        /// Gets a value indicating whether the <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only.
        /// </summary>
        /// <returns>
        /// true if the <see cref="T:System.Collections.Generic.ICollection`1" /> is read-only; otherwise, false.
        /// </returns>
        public bool IsReadOnly => false;
        #endregion

        #region IDictionary

        /// <summary>
        /// Determines whether the <see cref="T:System.Collections.Generic.IDictionary`2" /> contains an element with the specified key.
        /// </summary>
        /// <param name="key">The key to locate in the <see cref="T:System.Collections.Generic.IDictionary`2" />.</param>
        /// <returns>
        /// true if <see cref="T:System.Collections.Generic.IDictionary`2" /> contains an element with the key; otherwise, false.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="key" /> is null.</exception>
        public bool ContainsKey(TKey key)
        {
            using (m_lock.Read())
            {
                // This answers from the key list rather than the dictionary, so the cost is linear
                // in Count.
                return m_internalKeyList.Contains(key);
            }
        }

        /// <summary>
        /// Gets the value associated with the specified key.
        /// </summary>
        /// <param name="key">The key whose value to get.</param>
        /// <param name="value">When this method returns, the value associated with the specified key, if the key is found; otherwise, the default value for the type of the <paramref name="value" /> parameter. This parameter is passed uninitialized.</param>
        /// <returns>
        /// true if the object that implements <see cref="T:System.Collections.Generic.IDictionary`2" /> contains an element with the specified key; otherwise, false.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException"><paramref name="key" /> is null.</exception>
        public bool TryGetValue(TKey key, out TValue value)
        {
            using (m_lock.Read())
            {
                return m_internalDictionary.TryGetValue(key, out value);
            }
        }

        /// <summary>
        /// Gets the keys.
        /// </summary>
        /// <value>
        /// The keys.
        /// </value>
        public IEnumerable<TKey> Keys => ((IDictionary<TKey, TValue>)this).Keys;

        /// <summary>
        /// Gets the values.
        /// </summary>
        /// <value>
        /// The values.
        /// </value>
        public IEnumerable<TValue> Values => ((IDictionary<TKey, TValue>)this).Values;
        #endregion

        #region IReadOnlyList

        IEnumerator<TKey> IEnumerable<TKey>.GetEnumerator()
        {
            // Keys yields a snapshot array, so key enumeration also works on a copy.
            return Keys.GetEnumerator();
        }

        /// <summary>
        /// Gets the key at the specified index.
        /// </summary>
        /// <value>
        /// The key.
        /// </value>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        TKey IReadOnlyList<TKey>.this[int index]
        {
            get
            {
                using (m_lock.Read())
                {
                    return m_internalKeyList[index];
                }
            }
        }
        #endregion

        #region Public interface

        /// <summary>
        /// Returns the key indexed at the given index.
        /// </summary>
        /// <param name="index"></param>
        public TKey KeyAt(int index)
        {
            using (m_lock.Read())
            {
                // An index outside 0..Count-1 throws ArgumentOutOfRangeException.
                return m_internalKeyList[index];
            }
        }

        /// <summary>
        /// Returns the value indexed at the given index.
        /// </summary>
        /// <param name="index"></param>
        public TValue ValueAt(int index)
        {
            using (m_lock.Read())
            {
                // The position is resolved through the key list, then the value is fetched from
                // the dictionary by that key.
                return m_internalDictionary[m_internalKeyList[index]];
            }
        }

        /// <summary>
        /// Inserts a value at a given index (the index is based on this data structure - not the contained dictionary)
        /// </summary>
        /// <param name="index"></param>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Insert(int index, TKey key, TValue value)
        {
            using (m_lock.Write())
            {
                // An index outside 0..Count throws before either collection changes. Adding to the
                // dictionary first means a duplicate key throws ArgumentException before the key
                // list changes. Index 0 puts the key first; index Count appends it.
                if (index < 0 || index > m_internalKeyList.Count)
                {
                    throw new System.ArgumentOutOfRangeException(nameof(index));
                }
                m_internalDictionary.Add(key, value);
                m_internalKeyList.Insert(index, key);
            }
        }

        /// <summary>
        /// Returns if the collection contains the given value.
        /// </summary>
        /// <param name="value"></param>
        public bool ContainsValue(TValue value)
        {
            using (m_lock.Read())
            {
                return m_internalDictionary.ContainsValue(value);
            }
        }

        /// <summary>
        /// Converts to dictionary.
        /// </summary>
        /// <returns></returns>
        public Dictionary<TKey, TValue> ToDictionary()
        {
            using (m_lock.Read())
            {
                // The result is a plain Dictionary built under the read lock. Its enumeration
                // order is not guaranteed to follow the key list.
                return m_internalKeyList.ToDictionary(k => k, k => m_internalDictionary[k]);
            }
        }

        /// <summary>
        /// Converts to list.
        /// </summary>
        /// <returns></returns>
        public List<KeyValuePair<TKey, TValue>> ToList()
        {
            using (m_lock.Read())
            {
                // Snapshot of the pairs in key-list order; GetEnumerator and CopyTo rely on this copy.
                return m_internalKeyList.Select(k => new KeyValuePair<TKey, TValue>(k, m_internalDictionary[k])).ToList();
            }
        }
        #endregion

        protected virtual void Dispose(bool canDisposeManagedResources)
        {
            if (canDisposeManagedResources)
            {
                // The lock is the only disposable member held.
                m_lock.Dispose();
            }
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
