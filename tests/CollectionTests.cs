/*
 * Checks the collection helpers one type at a time, each on a small fixed input with the expected
 * result written out. Note supplies a deep-cloneable item and Node supplies a tree with mutable
 * child lists. The tests share no state, and only the shuffle check depends on chance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace PRIRORA.UtilsLib.Tests
{
    public class CollectionTests
    {
        private sealed class Note : IDeepCloneable
        {
            public string Text { get; set; }

            /// <summary>
            /// A new Note with the same text, so clones compare equal by Text but not by reference.
            /// </summary>
            public object DeepClone()
            {
                return new Note { Text = Text };
            }
        }

        private sealed class Node
        {
            public Node(string name, params Node[] children)
            {
                Name = name;
                // Copied into a List because RemoveFromTree takes nodes out of Children, and a
                // params array seen as IList<Node> is fixed in size.
                Children = children.ToList();
            }

            public string Name { get; }

            public IList<Node> Children { get; }
        }

        [Fact]
        public void ReadOnlyDistinctCollectionHoldsDistinctValuesOnly()
        {
            var collection = new ReadOnlyDistinctCollection<int>(new[] { 3, 1, 2 });

            Assert.Equal(new[] { 3, 1, 2 }, collection);
            Assert.Equal(3, collection.Count);
            Assert.Contains(2, collection);
            Assert.Throws<ArgumentException>(() => new ReadOnlyDistinctCollection<int>(new[] { 1, 2, 2 }));
            Assert.Throws<NotSupportedException>(() => ((ICollection<int>)collection).Add(4));
        }

        [Fact]
        public void RingBufferDropsTheOldestValueWhenFull()
        {
            var buffer = new RingBuffer<int>(3);
            foreach (var value in new[] { 1, 2, 3, 4 })
            {
                buffer.Write(value);
            }

            // With capacity 3, writing 4 overwrites the oldest value 1, leaving 2, 3, 4; Read then
            // removes 2, so Count falls to 2.
            Assert.Equal(new[] { 2, 3, 4 }, buffer);
            Assert.Equal(2, buffer.Peek());
            Assert.Equal(2, buffer.Read());
            Assert.Equal(2, buffer.Count);
            buffer.Clear();
            Assert.Throws<InvalidOperationException>(() => buffer.Read());
        }

        [Fact]
        public void DeepClonesAreEqualButSeparateCopies()
        {
            var originals = new[] { new Note { Text = "a" }, new Note { Text = "b" } };

            var clones = originals.DeepClones().ToArray();

            Assert.Equal(new[] { "a", "b" }, clones.Select(note => note.Text));
            Assert.All(originals.Zip(clones), pair => Assert.NotSame(pair.First, pair.Second));
        }

        [Fact]
        public void DictionaryHelpersLookUpWithDefaultAndReverse()
        {
            // "one" and "uno" share the value 1, so a reverse lookup has two candidate keys for
            // it.
            var source = new Dictionary<string, int> { { "one", 1 }, { "uno", 1 }, { "two", 2 } };

            Assert.Equal(2, source.TryGetValueOrDefault("two", 9));
            Assert.Equal(9, source.TryGetValueOrDefault("three", 9));

            var reverse = source.MakeReverseLookup();
            // The default reverse lookup keeps "one" for the shared value 1, while the call with
            // true on the same source throws.
            Assert.Equal("one", reverse[1]);
            Assert.Equal("two", reverse[2]);
            Assert.Throws<InvalidOperationException>(() => source.MakeReverseLookup(true));
        }

        [Fact]
        public void ListExtensionsRemoveByPredicateInATreeAndShuffle()
        {
            var numbers = new List<int> { 1, 2, 3, 4, 5, 6 };
            // The 2 is passed to the predicate as the divisor, so 2, 4 and 6 are removed and the
            // count is 3.
            Assert.Equal(3, numbers.Remove(2, (number, divisor) => number % divisor == 0));
            Assert.Equal(new[] { 1, 3, 5 }, numbers);

            var tree = new List<Node> { new Node("keep", new Node("drop"), new Node("keep", new Node("drop"))), new Node("drop", new Node("hidden")) };
            // Three nodes named drop are removed: the top-level one, the child of keep and the
            // grandchild. The child hidden sits under a removed node and is not counted.
            Assert.Equal(3, tree.RemoveFromTree("drop", (node, name) => node.Name == name, node => node.Children));
            Assert.Equal("keep", tree.Single().Name);
            Assert.Equal("keep", tree.Single().Children.Single().Name);
            Assert.Empty(tree.Single().Children.Single().Children);

            var shuffled = Enumerable.Range(0, 100).ToList();
            shuffled.Shuffle();
            // The chance that 100 items keep their original order after a shuffle is 1 in 100!, so
            // this inequality holds in practice, while the sorted check proves that no item was
            // lost.
            Assert.NotEqual(Enumerable.Range(0, 100), shuffled);
            Assert.Equal(Enumerable.Range(0, 100), shuffled.OrderBy(number => number));
        }
    }
}
