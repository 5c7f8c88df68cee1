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
            dictionary.Insert(0, "a", 1);
            return dictionary;
        }

        [Fact]
        public void CopyToAndLinqConversionsKeepTheKeyOrder()
        {
            var dictionary = CreateABC();
            var expected = new[] { KeyValuePair.Create("a", 1), KeyValuePair.Create("b", 2), KeyValuePair.Create("c", 3) };

            Assert.Equal(expected, Enumerable.ToArray<KeyValuePair<string, int>>(dictionary));
            Assert.Equal(expected, new List<KeyValuePair<string, int>>(dictionary));

            var array = new KeyValuePair<string, int>[4];
            dictionary.CopyTo(array, 1);
            Assert.Equal(expected, array.Skip(1));
        }
    }
}
