/*
 * Checks IndexMap and MemoryPool through their public calls. IndexMap is expected to hand out
 * indices in rising order, to map objects and indices both ways and to refuse an object that is
 * already mapped. MemoryPool is expected to reset a freed item and hand it out again before it
 * creates a new one.
 */
using PRIRORA.UtilsLib.MemoryPool;
using Xunit;

namespace PRIRORA.UtilsLib.Tests
{
    public class AllocationTests
    {
        /// <summary>
        /// Counts Reset calls, so a test can see that freeing an item through the pool resets it
        /// exactly once.
        /// </summary>
        private sealed class Buffer : IMemoryPoolable
        {
            public int ResetCount { get; private set; }

            public void Reset()
            {
                ResetCount++;
            }

            public void Free()
            {
            }
        }

        [Fact]
        public void IndexMapAllocatesFreshIndicesAndMapsBothWays()
        {
            var map = new IndexMap<string>();

            Assert.True(map.Allocate("a", out var a));
            Assert.True(map.Allocate("b", out var b));
            Assert.Equal(0, a);
            Assert.Equal(1, b);
            Assert.True(map.Resolve("b", out var resolved));
            Assert.Equal(1, resolved);
            Assert.True(map.Lookup(0, out var found));
            Assert.Equal("a", found);

            Assert.True(map.Deallocate("a"));
            Assert.False(map.Deallocate("a"));
            Assert.False(map.Lookup(0, out _));
            // After a is freed, the next index is 2 rather than the freed 0, so a freed index is
            // not handed out again here.
            Assert.True(map.Allocate("c", out var c));
            Assert.Equal(2, c);
            Assert.Equal(new[] { 1, 2 }, System.Linq.Enumerable.OrderBy(map.AllocatedIndices, index => index));
            Assert.Equal(new[] { "b", "c" }, System.Linq.Enumerable.OrderBy(map, name => name));
        }

        [Fact]
        public void IndexMapRefusesAnObjectAlreadyMapped()
        {
            var map = new IndexMap<string>();
            map.Allocate("a", out _);

            Assert.False(map.Allocate("a", out var again));
            Assert.Equal(IndexMap.InvalidIndex, again);
            Assert.Single(map.AllocatedIndices);
        }

        [Fact]
        public void MemoryPoolResetsFreedItemsAndHandsThemOutAgain()
        {
            var pool = new MemoryPool<Buffer>();
            var first = pool.Get();

            pool.Free(first);

            Assert.Equal(1, first.ResetCount);
            Assert.Same(first, pool.Get());
            // The pool held only the one freed item, so the Get after that reuse yields a
            // different instance.
            Assert.NotSame(first, pool.Get());
        }
    }
}
