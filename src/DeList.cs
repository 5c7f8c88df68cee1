using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Implements a generic double ended list.
    /// </summary>
    [DebuggerDisplay("Count = {Count}, Capacity = {Capacity}, FrontIndex = {m_frontIndex}")]
    public class DeList<T>
      : IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable, IReadOnlyList<T>, IReadOnlyCollection<T>
    {
        /// <summary>
        /// Circular buffer. The live items occupy Count slots starting at m_frontIndex and wrapping
        /// past the end. The buffer stays unallocated until the first growth when the list is
        /// constructed with capacity 0.
        /// </summary>
        private T[] m_buffer;
        /// <summary>
        /// Stays within 0..Capacity-1 once the buffer exists. Resize and Clear reset it to 0.
        /// </summary>
        internal int m_frontIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="DeList{T}"/> class.
        /// </summary>
        /// <remarks>
        /// Allows customization like initial size.
        /// </remarks>
        public DeList(int capacity = 0)
        {
            // Zero or a negative capacity does not throw. It leaves the buffer to be allocated on
            // the first add.
            if (capacity > 0)
            {
                // Rounded up to the growth sizes: 3 becomes 4, 5 becomes 8, 9 becomes 16.
                Capacity = GetNewCapacity(capacity);
                m_buffer = new T[Capacity];
            }
        }

        /// <summary>
        /// Gets the current buffer size of the collection, i.e., the number of available slots before an expansion of the buffer is needed.
        /// </summary>
        /// <remarks>
        /// The <c>actual</c> size of the <see cref="DeList{T}"/> is represented by the <see cref="Count"/> property.
        /// </remarks>
        public int Capacity { get; private set; }

        ///<summary>
        /// Gets a value indicating whether this instance is read only.
        /// </summary>
        /// <returns>
        /// Will always return <c>false</c> as the <see cref="DeList{T}"/> can be changed and will grow as needed.
        /// </returns>
        public bool IsReadOnly => false;

        ///<summary>
        /// Gets the number of elements contained in the <see cref="DeList{T}"/>
        ///</summary>
        ///<returns>
        /// Returns how many elements are actually stored in the <see cref="DeList{T}"/>.
        ///</returns>
        public int Count { get; private set; }

        /// <summary>
        /// Gets a value indicating if there are items in the collection.
        /// </summary>
        public bool IsEmpty => Count == 0;

        /// <summary>
        /// Adds an item to the back of the <see cref="DeList{T}"/>.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="DeList{T}"/>.</param>
        /// <remarks>
        /// Items are added after the last item that is in the list. If the buffer does not have enough space available to accommodate the new element, the buffer is doubled in size first.
        /// </remarks>
        public void AddBack(T item)
        {
            EnsureCapacity(Count + 1);

            // The slot right after the last item, wrapped. For example, Capacity 8, front 6 and
            // Count 3 give 9, which wraps to 1.
            var backIndex = WrapIndexToBounds(m_frontIndex + Count);
            m_buffer[backIndex] = item;
            ++Count;
        }

        /// <summary>
        /// Removes and returns the object from the back of the <see cref="DeList{T}"/>.
        /// </summary>
        /// <returns> The <typeparamref name="T" /> that is removed from the <see cref="DeList{T}"/> back.</returns>
        /// <exception cref="InvalidOperationException">If the <see cref="DeList{T}"/> is already at <see cref="Count"/> == 0.</exception>
        /// <remarks>
        /// Removes the item at the back of the <see cref="DeList{T}"/>.
        /// If the method is called but <see cref="DeList{T}"/> is already empty/at <see cref="Count"/> == 0 an exception is thrown.
        /// </remarks>
        public T RemoveBack()
        {
            if (Count == 0)
                throw new InvalidOperationException("DeList is empty.");

            var backIndex = WrapIndexToBounds(m_frontIndex + Count - 1);
            var item = m_buffer[backIndex];
            // Clears the vacated slot so the buffer keeps no reference to the removed item.
            m_buffer[backIndex] = default(T);
            --Count;
            return item;
        }

        /// <summary>
        /// Removes and returns the object from the back of the <see cref="DeList{T}"/>, if it is not empty.
        /// </summary>
        /// <param name="item">
        /// Contains the object removed from the back of the collection, if the method
        /// returns <c>true</c>, and the default value of type <typeparamref name="T"/>
        /// otherwise (i.e., <c>false</c>).
        /// </param>
        /// <returns><c>true</c> if an item was removed from the <see cref="DeList{T}"/>, <c>false</c> otherwise.</returns>
        /// <remarks>
        /// This method will not fail if the collection is already empty, instead it will
        /// only return <c>false</c>. If the returned <paramref name="item"/> is important, then
        /// prefer <see cref="RemoveBack"/> as that method will throw if the collection is empty.
        /// </remarks>
        public bool TryRemoveBack(out T item)
        {
            if (Count > 0)
            {
                item = RemoveBack();
                return true;
            }
            item = default(T);
            return false;
        }

        /// <summary>
        /// Returns the item without removing it from the back of the <see cref="DeList{T}"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the <see cref="DeList{T}"/> is empty.</exception>
        /// <returns>The <typeparamref name="T"/> that is in back position.</returns>
        public T PeekBack()
        {
            if (Count == 0)
                throw new InvalidOperationException("DeList is empty.");

            var backIndex = WrapIndexToBounds(m_frontIndex + Count - 1);
            return m_buffer[backIndex];
        }

        /// <summary>
        /// Returns the item without removing it from the back of the <see cref="DeList{T}"/>, if the collection is not empty.
        /// </summary>
        /// <param name="value">
        /// Contains the peeked object from the back of the collection, if the method
        /// returns <c>true</c>, and the default value of type <typeparamref name="T"/>
        /// otherwise (i.e., <c>false</c>).
        /// </param>
        /// <returns><c>true</c> if an item was peeked from the collection, <c>false</c> otherwise.</returns>
        /// <remarks>
        /// This method will not fail if the collection is already empty, instead it will
        /// only return <c>false</c>. If the returned <paramref name="value"/> is important, then
        /// prefer <see cref="PeekBack"/> as that method will throw if the collection is empty.
        /// </remarks>
        public bool TryPeekBack(out T value)
        {
            if (Count > 0)
            {
                value = PeekBack();
                return true;
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Adds an item to the front of the <see cref="DeList{T}"/>.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="DeList{T}"/>.</param>
        /// <remarks>
        /// Items are added before the first item that is in the list. If the buffer does not have enough space available to accommodate the new element, the buffer is doubled in size first.
        /// </remarks>
        public void AddFront(T item)
        {
            EnsureCapacity(Count + 1);

            // The front steps back one slot, so from 0 it wraps to Capacity - 1.
            m_frontIndex = WrapIndexToBounds(m_frontIndex - 1);
            m_buffer[m_frontIndex] = item;
            ++Count;
        }

        /// <summary>
        /// Removes and returns the object from the front of the <see cref="DeList{T}"/>.
        /// </summary>
        /// <returns> The <typeparamref name="T" /> that is removed from the <see cref="DeList{T}"/> front.</returns>
        /// <exception cref="InvalidOperationException">If the <see cref="DeList{T}"/> is already at <see cref="Count"/> == 0.</exception>
        /// <remarks>
        /// Removes the item at the front of the <see cref="DeList{T}"/>.
        /// If the method is called but <see cref="DeList{T}"/> is already empty/at <see cref="Count"/> == 0 an exception is thrown.
        /// </remarks>
        public T RemoveFront()
        {
            if (Count == 0)
                throw new InvalidOperationException("DeList is empty.");

            var item = m_buffer[m_frontIndex];
            m_buffer[m_frontIndex] = default(T);
            m_frontIndex = WrapIndexToBounds(m_frontIndex + 1);
            --Count;

            return item;
        }

        /// <summary>
        /// Removes and returns the object from the front of the <see cref="DeList{T}"/>, if it is not empty.
        /// </summary>
        /// <param name="item">
        /// Contains the object removed from the front of the collection, if the method
        /// returns <c>true</c>, and the default value of type <typeparamref name="T"/>
        /// otherwise (i.e., <c>false</c>).
        /// </param>
        /// <returns><c>true</c> if an item was removed from the <see cref="DeList{T}"/>, <c>false</c> otherwise.</returns>
        /// <remarks>
        /// This method will not fail if the collection is already empty, instead it will
        /// only return <c>false</c>. If the returned <paramref name="item"/> is important, then
        /// prefer <see cref="RemoveFront"/> as that method will throw if the collection is empty.
        /// </remarks>
        public bool TryRemoveFront(out T item)
        {
            if (Count > 0)
            {
                item = RemoveFront();
                return true;
            }
            item = default(T);
            return false;
        }

        /// <summary>
        /// Returns the item without removing it from the front of the <see cref="DeList{T}"/>.
        /// </summary>
        /// <exception cref="InvalidOperationException">If the <see cref="DeList{T}"/> is empty.</exception>
        /// <returns>The <typeparamref name="T"/> that is in front position.</returns>
        public T PeekFront()
        {
            if (Count == 0)
                throw new InvalidOperationException("DeList is empty.");

            // m_frontIndex is already in range, so this wrap never changes it.
            var index = WrapIndexToBounds(m_frontIndex);
            return m_buffer[index];
        }

        /// <summary>
        /// Returns the item without removing it from the front of the <see cref="DeList{T}"/>, if the collection is not empty.
        /// </summary>
        /// <param name="value">
        /// Contains the peeked object from the front of the collection, if the method
        /// returns <c>true</c>, and the default value of type <typeparamref name="T"/>
        /// otherwise (i.e., <c>false</c>).
        /// </param>
        /// <returns><c>true</c> if an item was peeked from the collection, <c>false</c> otherwise.</returns>
        /// <remarks>
        /// This method will not fail if the collection is already empty, instead it will
        /// only return <c>false</c>. If the returned <paramref name="value"/> is important, then
        /// prefer <see cref="PeekFront"/> as that method will throw if the collection is empty.
        /// </remarks>
        public bool TryPeekFront(out T value)
        {
            if (Count > 0)
            {
                value = PeekFront();
                return true;
            }
            value = default(T);
            return false;
        }

        /// <summary>
        /// Returns the item without removing it from the <see cref="DeList{T}"/> at provided <paramref name="index"/>,
        /// if the collection is not empty and provided <paramref name="index"/> is within the bounds of the collection.
        /// </summary>
        /// <param name="index">Index of the item (relative to the current front of the collection) of the item to peek.</param>
        /// <param name="value">
        /// Contains the peeked object at provided <paramref name="index"/> from the collection, if the method
        /// returns <c>true</c>, and the default value of type <typeparamref name="T"/> otherwise (i.e., <c>false</c>).
        /// </param>
        public bool TryPeekAt(int index, out T value)
        {
            if (0 <= index && index < Count)
            {
                // The range was checked above, so the indexer cannot throw here.
                value = this[index];
                return true;
            }

            value = default(T);
            return false;
        }

        /// <summary>
        /// Adds an item to the back of the <see cref="DeList{T}"/>.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="DeList{T}"/>.</param>
        /// <remarks>
        /// Implements <see cref="ICollection{T}"/>.<see cref="ICollection{T}.Add"/> method.
        /// Calls <see cref="AddBack"/> to retain consistent behavior.
        /// </remarks>
        public void Add(T item)
        {
            AddBack(item);
        }

        /// <summary>
        /// Clears the items in the <see cref="DeList{T}"/>.
        /// </summary>
        /// <remarks>
        /// Sets <see cref="Count"/> and the <see cref="m_frontIndex"/> to <c>0</c>.
        /// </remarks>
        public void Clear()
        {
            if (Count > 0)
            {
                // clear buffer
                Array.Clear(m_buffer, 0, Capacity);
                // Capacity and buffer are kept. Only the front and count reset.
                m_frontIndex = Count = 0;
            }
        }

        /// <summary>
        /// Determines whether an item is in the <see cref="DeList{T}"/>.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="DeList{T}"/>.</param>
        /// <returns>
        /// <c>true</c> if <paramref name="item"/> is found in the <see cref="DeList{T}"/>; otherwise, <c>false</c>.
        /// </returns>
        public bool Contains(T item)
        {
            return IndexOf(item) != -1;
        }

        /// <summary>
        /// Copies the items of the <see cref="DeList{T}"/> to a <see cref="T" />[], starting at a particular Array index.
        /// </summary>
        /// <param name="array">The one-dimensional Array that is the destination of the elements copied from <see cref="DeList{T}"/>.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        public void CopyTo(T[] array, int arrayIndex)
        {
            // arrayIndex and the free space are not checked. A destination too short throws
            // IndexOutOfRangeException after some items have already been copied.
            if (array == null)
                throw new ArgumentNullException(nameof(array));

            for (var i = 0; i < Count; i++)
            {
                var bufferIndex = WrapIndexToBounds(m_frontIndex + i);
                var destinationIndex = arrayIndex + i;
                array[destinationIndex] = m_buffer[bufferIndex];
            }
        }

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="DeList{T}"/>.
        /// </summary>
        /// <param name="item">The object to remove from the <see cref="DeList{T}"/>.</param>
        /// <returns><c>true</c> if an item was successfully removed from the <see cref="DeList{T}"/>, otherwise <c>false</c>.</returns>
        public bool Remove(T item)
        {
            var index = IndexOf(item);
            if (index != -1)
            {
                RemoveAt(index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines the index of a specific item in the <see cref="DeList{T}"/>.
        /// </summary>
        /// <param name="item">The object to locate in the <see cref="DeList{T}"/>.</param>
        /// <returns>The index of <paramref name="item"/> if found in the <see cref="DeList{T}"/>, otherwise -1.</returns>
        public int IndexOf(T item)
        {
            for (var i = 0; i < Count; i++)
            {
                var index = WrapIndexToBounds(m_frontIndex + i);
                // Returns the logical index counted from the front, not the buffer slot. The
                // default comparer also matches null items.
                if (EqualityComparer<T>.Default.Equals(m_buffer[index], item))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Inserts an item to the <see cref="DeList{T}"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="item"/> should be inserted.</param>
        /// <param name="item">The object to insert into the <see cref="DeList{T}"/>.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// If the provided <paramref name="index"/> is not between <c>0</c> and <see cref="Count"/>.
        /// </exception>
        public void Insert(int index, T item)
        {
            // index == Count is allowed and means append at the back.
            if (index < 0 || index > Count)
                throw new ArgumentOutOfRangeException(nameof(index));

            // Simple scenarios
            if (index == 0)
            {
                AddFront(item);
                return;
            }
            if (index == Count)
            {
                AddBack(item);
                return;
            }

            // Complex scenarios
            if (index < Count / 2)
            {
                // move towards front
                EnsureCapacity(Count + 1);

                // This must follow EnsureCapacity, because a resize moves the items and resets
                // m_frontIndex to 0. The front moves back a slot, then the first index items each
                // shift one slot toward the front, opening the gap at the logical index.
                m_frontIndex = WrapIndexToBounds(m_frontIndex - 1);
                for (int i = 0; i < index; i++)
                {
                    var bufferIndex = WrapIndexToBounds(m_frontIndex + i);
                    var prevIndex = WrapIndexToBounds(bufferIndex + 1);
                    // Ascending order reads each slot before the previous iteration overwrites it.
                    m_buffer[bufferIndex] = m_buffer[prevIndex];
                }

                m_buffer[WrapIndexToBounds(m_frontIndex + index)] = item;

                ++Count;
            }
            else
            {
                // move towards back
                EnsureCapacity(Count + 1);

                // Starts at the free slot after the last item and walks down, so each item is
                // copied before its slot is overwritten. Ascending order would smear one item over
                // the rest.
                for (int i = Count; i > index; i--)
                {
                    var bufferIndex = WrapIndexToBounds(m_frontIndex + i);
                    var nextIndex = WrapIndexToBounds(bufferIndex - 1);
                    m_buffer[bufferIndex] = m_buffer[nextIndex];
                }

                m_buffer[WrapIndexToBounds(m_frontIndex + index)] = item;

                ++Count;
            }
        }

        /// <summary>
        /// Removes the <see cref="DeList{T}"/> item at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to remove.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// If the provided <paramref name="index"/> is not between <c>0</c> and <see cref="Count"/> -1.
        /// </exception>
        public void RemoveAt(int index)
        {
            if (index < 0 || index >= Count)
                throw new ArgumentOutOfRangeException(nameof(index));

            // Simple scenarios
            if (index == 0)
            {
                RemoveFront();
                return;
            }
            if (index == Count - 1)
            {
                RemoveBack();
                return;
            }

            // Complex scenario
            RemoveRangeImpl(index, 1);
        }

        /// <summary>
        /// Removes a range of the <see cref="DeList{T}"/> starting at the specified index and removing a number of items.
        /// </summary>
        /// <param name="index">The zero-based start index for removal.</param>
        /// <param name="count">The number of elements that are to be removed.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// Exception is thrown if <paramref name="index"/> is not between <c>0</c> and <see cref="Count"/> -1 - or -
        /// <paramref name="count"/> is not between 0 and <see cref="Count"/>.
        /// </exception>
        public void RemoveRange(int index, int count)
        {
            // index must be below Count even when count is 0, so RemoveRange(Count, 0) throws.
            if (index < 0 || index >= Count)
                throw new ArgumentOutOfRangeException(nameof(index));
            if (count < 0)
                throw new ArgumentOutOfRangeException(nameof(count));
            if (index + count > Count)
                throw new ArgumentOutOfRangeException(nameof(count));

            if (count == 0)
                return;

            // Complex scenario
            RemoveRangeImpl(index, count);
        }

        private void RemoveRangeImpl(int index, int numItems)
        {
            // Shifts whichever side is shorter, by comparing the middle of the removed range with
            // the middle of the list. For example, Count 10, index 2 and count 2 give 3 < 5, so
            // the two leading items move toward the back and the front advances by 2.
            if (index + numItems / 2 < Count / 2)
            {
                // move towards front
                for (int i = index - 1; i >= 0; i--)
                {
                    // Descending order moves each leading item numItems slots toward the back
                    // without overwriting items not yet copied.
                    var bufferIndex = WrapIndexToBounds(m_frontIndex + i + numItems);
                    var prevIndex = WrapIndexToBounds(m_frontIndex + i);
                    m_buffer[bufferIndex] = m_buffer[prevIndex];
                }

                for (int i = 0; i < numItems; i++)
                {
                    // The first numItems slots now hold stale copies. Clearing them releases the
                    // references before the front moves past them.
                    var bufferIndex = WrapIndexToBounds(m_frontIndex + i);
                    m_buffer[bufferIndex] = default(T);
                }
                m_frontIndex = WrapIndexToBounds(m_frontIndex + numItems);
                Count -= numItems;
            }
            else
            {
                // move towards back
                for (int i = index; i < Count - numItems; i++)
                {
                    // Ascending order pulls each trailing item numItems slots toward the front,
                    // reading each one before it is overwritten.
                    var bufferIndex = WrapIndexToBounds(m_frontIndex + i);
                    var nextIndex = WrapIndexToBounds(m_frontIndex + i + numItems);
                    m_buffer[bufferIndex] = m_buffer[nextIndex];
                }

                for (int i = Count - numItems; i < Count; i++)
                {
                    // The last numItems slots hold stale copies after the shift, so they are
                    // cleared.
                    var bufferIndex = WrapIndexToBounds(m_frontIndex + i);
                    m_buffer[bufferIndex] = default(T);
                }
                Count -= numItems;
            }
        }

        /// <summary>
        /// Gets or sets an item without removing it in <see cref="DeList{T}"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the item to get or set.</param>
        /// <returns>An item of type <typeparamref name="T" /> at the specified index.</returns>
        /// <exception cref="ArgumentOutOfRangeException">If the provided <paramref name="index"/> is not between <c>0</c> and <see cref="Count"/> - 1.</exception>
        public T this[int index]
        {
            get
            {
                // Checked against Count, not Capacity, so unused buffer slots are never exposed.
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException(nameof(index));

                var bufferIndex = WrapIndexToBounds(m_frontIndex + index);
                return m_buffer[bufferIndex];
            }
            set
            {
                if (index < 0 || index >= Count)
                    throw new ArgumentOutOfRangeException(nameof(index));

                var bufferIndex = WrapIndexToBounds(m_frontIndex + index);
                m_buffer[bufferIndex] = value;
            }
        }


        /// <summary>
        /// Returns the enumerator for this class.
        /// </summary>
        /// <returns>A <see cref="System.Collections.Generic.IEnumerator{T}"/> that is used on <see cref="DeList{T}"/>.</returns>
        public IEnumerator<T> GetEnumerator()
        {
            return new Enumerator(this);
        }

        /// <summary>
        /// Reads live through the indexer at every step. Changes made during enumeration are not
        /// detected and show up in the items returned.
        /// </summary>
        private sealed class Enumerator : IEnumerator<T>, IEnumerator
        {
            private int m_itemIndex = -1;

            // Construction
            internal Enumerator(DeList<T> deList)
            {
                DeList = deList;
            }

            private DeList<T> DeList { get; }

            // Implementation of IEnumerator<T>.Current
            public T Current => DeList[m_itemIndex];

            // Implementation of IEnumerator.Current
            object IEnumerator.Current => DeList[m_itemIndex];

            public void Dispose()
            {
            }

            public bool MoveNext()
            {
                // The index keeps growing past the end, so Current then throws
                // ArgumentOutOfRangeException, as it does before the first MoveNext.
                return ++m_itemIndex < DeList.Count;
            }

            public void Reset()
            {
                m_itemIndex = -1;
            }
        }

        /// <summary>
        /// Returns the enumerator for this class.
        /// </summary>
        /// <returns>A <see cref="System.Collections.IEnumerator"/> that can be used to iterate through the collection.</returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Corrects only one wrap in either direction, so inputs must lie between -Capacity and 2 *
        /// Capacity - 1. For example, with Capacity 8, -1 becomes 7 and 9 becomes 1.
        /// </summary>
        internal int WrapIndexToBounds(int index) {
            if (index < 0)
                index += Capacity;
            else if (index >= Capacity)
                index -= Capacity;
            return index;
        }

        private void EnsureCapacity(int capacity) 
        {
            // Grows only. Removing items never shrinks the buffer.
            if (capacity > Capacity)
                Resize(capacity);
        }

        private void Resize(int capacity)
        {
            // Copies the items in logical order to the start of the new buffer, which is why the
            // front resets to 0.
            var newCapacity = GetNewCapacity(capacity);
            var newBuffer = new T[newCapacity];
            if (Count != 0)
                for (int i = 0; i < Count; i++)
                {
                    var bufferIndex = WrapIndexToBounds(m_frontIndex + i);
                    newBuffer[i] = m_buffer[bufferIndex];
                }

            Capacity = newCapacity;
            m_buffer = newBuffer;
            m_frontIndex = 0;
        }

        /// <summary>
        /// Never below 4. Above that, the next power of two, so a full buffer of 8 grows to 16.
        /// </summary>
        private static int GetNewCapacity(int desiredCapacity)
        {
            if (desiredCapacity > 4)
                return RoundToPowerOfTwo(desiredCapacity);
            return 4;
        }

        private static int RoundToPowerOfTwo(int value)
        {
            var result = 1;
            // Smallest power of two not below value. For example, 12 gives 16 and 16 stays 16.
            while (result < value)
                result <<= 1;
            return result;
        }
    }
}
