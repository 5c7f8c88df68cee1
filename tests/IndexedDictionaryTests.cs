/*
 * Checks IndexedDictionary, a dictionary that keeps its entries in insertion order and gives
 * access by position. CreateABC builds "a", "b", "c" with an Insert at the front, so the order
 * comes from positions rather than from the order of the calls. The tests cover copying, updating,
 * appending, removing and refused inserts.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace PRIRORA.UtilsLib.Tests
{
    public class IndexedDictionaryTests
    {
        private static IndexedDictionary<string, int> CreateABC()
        {
            var dictionary = new IndexedDictionary<string, int>();
            dictionary.Add("b", 2);
            dictionary.Add("c", 3);
            // Inserting "a" at 0 puts it before b and c, which were added first.
            dictionary.Insert(0, "a", 1);
            return dictionary;
        }

        [Fact]
        public void CopyToAndLinqConversionsKeepTheKeyOrder()
        {
            var dictionary = CreateABC();
            var expected = new[] { KeyValuePair.Create("a", 1), KeyValuePair.Create("b", 2), KeyValuePair.Create("c", 3) };

            // The test builds a copy three ways, through LINQ, the List constructor and CopyTo,
            // and each must give key order.
            Assert.Equal(expected, Enumerable.ToArray<KeyValuePair<string, int>>(dictionary));
            Assert.Equal(expected, new List<KeyValuePair<string, int>>(dictionary));

            var array = new KeyValuePair<string, int>[4];
            // Copying at offset 1 into four slots leaves slot 0 at its default.
            dictionary.CopyTo(array, 1);
            Assert.Equal(expected, array.Skip(1));
        }

        [Fact]
        public void KeepsTheOrderOfInsertionAndIndexesIt()
        {
            var dictionary = CreateABC();

            Assert.Equal(new[] { "a", "b", "c" }, dictionary.Keys);
            Assert.Equal(new[] { 1, 2, 3 }, dictionary.Values);
            Assert.Equal("b", dictionary.KeyAt(1));
            Assert.Equal(3, dictionary.ValueAt(2));

            // Setting an existing key keeps its position, and a new key is appended at the end.
            dictionary["b"] = 20;
            dictionary["d"] = 4;
            Assert.True(dictionary.Remove("a"));
            Assert.False(dictionary.Remove("a"));

            Assert.Equal(new[] { KeyValuePair.Create("b", 20), KeyValuePair.Create("c", 3), KeyValuePair.Create("d", 4) }, dictionary.ToList());
            Assert.Equal(3, dictionary.Count);
            Assert.True(dictionary.ContainsKey("d"));
            Assert.True(dictionary.ContainsValue(20));
            Assert.True(dictionary.TryGetValue("c", out var value));
            Assert.Equal(3, value);
            // Inserting a key that already exists throws, and the order stays as it was, with "b"
            // still first.
            Assert.Throws<System.ArgumentException>(() => dictionary.Insert(0, "c", 30));
            Assert.Equal("b", dictionary.KeyAt(0));
            // Removing a pair needs both the key and the value to match, so ("c", 30) is refused
            // while ("c", 3) succeeds.
            Assert.False(dictionary.Remove(KeyValuePair.Create("c", 30)));
            Assert.True(dictionary.ContainsKey("c"));
            Assert.True(dictionary.Remove(KeyValuePair.Create("c", 3)));
            Assert.False(dictionary.ContainsKey("c"));
        }
    }
}
