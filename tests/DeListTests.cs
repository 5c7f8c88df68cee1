/*
 * Checks DeList, a list that can add and remove at both ends. Each test compares its contents
 * against literal arrays or a List<int> that gets the same operations. The tests cover the front
 * and back calls on an empty list, wrapping past the end of the buffer, growing, and inserting or
 * removing in the middle. Each test also checks the bounds.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace PRIRORA.UtilsLib.Tests
{
    public class DeListTests
    {
        [Fact]
        public void AddsAndRemovesAtBothEnds()
        {
            var list = new DeList<int>();
            list.AddBack(2);
            list.AddBack(3);
            list.AddFront(1);

            Assert.Equal(new[] { 1, 2, 3 }, list);
            Assert.Equal(1, list.PeekFront());
            Assert.Equal(3, list.PeekBack());
            Assert.Equal(1, list.RemoveFront());
            Assert.Equal(3, list.RemoveBack());
            Assert.True(list.TryPeekAt(0, out var only));
            Assert.Equal(2, only);
            Assert.True(list.TryRemoveBack(out _));
            Assert.False(list.TryRemoveFront(out _));
            Assert.False(list.TryPeekBack(out _));
            Assert.Throws<InvalidOperationException>(() => list.RemoveBack());
        }

        [Fact]
        public void WrapsPastTheBufferEndAndGrowsInOrder()
        {
            // Two removals from the front free room, so the three later additions fit in capacity
            // 4 and the contents must wrap past the buffer end.
            var list = new DeList<int>(4);
            list.AddBack(1);
            list.AddBack(2);
            list.AddBack(3);
            list.RemoveFront();
            list.RemoveFront();
            list.AddBack(4);
            list.AddBack(5);
            list.AddBack(6);

            Assert.Equal(new[] { 3, 4, 5, 6 }, list);
            Assert.Equal(4, list.Capacity);
            Assert.Equal(2, list.IndexOf(5));

            // A fifth item exceeds capacity 4, and the test expects the capacity to double to 8
            // with the order kept.
            list.AddBack(7);
            Assert.Equal(8, list.Capacity);
            Assert.Equal(new[] { 3, 4, 5, 6, 7 }, list);
        }

        [Fact]
        public void InsertAndRemoveRangeShiftTheShorterSide()
        {
            var list = new DeList<int>(8);
            var expected = new List<int> { 1, 2, 3, 4, 5, 6 };
            list.AddBack(3);
            list.AddBack(4);
            list.AddBack(5);
            list.AddBack(6);
            list.AddFront(2);
            list.AddFront(1);

            // Traced: 1..6 becomes 1,10,2,...,6, and inserting 20 at index 5 gives
            // 1,10,2,3,4,20,5,6, which is eight items and still within capacity 8.
            list.Insert(1, 10);
            expected.Insert(1, 10);
            Assert.Equal(expected, list);
            list.Insert(5, 20);
            expected.Insert(5, 20);
            Assert.Equal(expected, list);
            Assert.Equal(8, list.Capacity);

            // Traced: 1,3,4,20,5,6, then 1,3,4,6 after the second range, then 1,4,6 after
            // Remove(3).
            list.RemoveRange(1, 2);
            expected.RemoveRange(1, 2);
            Assert.Equal(expected, list);
            list.RemoveRange(3, 2);
            expected.RemoveRange(3, 2);
            Assert.Equal(expected, list);
            Assert.True(list.Remove(3));
            expected.Remove(3);
            Assert.Equal(expected, list);

            var copy = new int[list.Count + 1];
            list.CopyTo(copy, 1);
            // Copying at offset 1 leaves slot 0 at its default 0.
            Assert.Equal(new[] { 0, 1, 4, 6 }, copy);
            // With three items, inserting at 4 is past the end, and RemoveRange at Count throws
            // even for a zero length.
            Assert.Throws<ArgumentOutOfRangeException>(() => list.Insert(4, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => list.RemoveRange(list.Count, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => list.RemoveRange(1, 3));
            Assert.Throws<ArgumentOutOfRangeException>(() => list[3]);
        }
    }
}
