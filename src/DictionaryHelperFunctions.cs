/*
 * Adds extension methods for dictionaries: a lookup that returns a caller-supplied fallback when a
 * key is absent, and an inversion that builds a new value-to-key dictionary from a source one.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
    {
    public static class DictionaryHelperFunctions
        {
        public static TValue TryGetValueOrDefault<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> theDictionary, TKey key, TValue defaultValue)
            {
            if (!theDictionary.TryGetValue(key, out TValue value))
                return defaultValue;
            return value;
            }

        public static Dictionary<TValue, TKey> MakeReverseLookup<TKey, TValue>(this IDictionary<TKey, TValue> source, bool trapDuplicateSourceValues = false)
            {
            var dictionary = new Dictionary<TValue, TKey>();

            foreach (KeyValuePair<TKey, TValue> pair in source)
                {
                // When two keys share a value, the first one enumerated keeps the entry. For
                // example, {a:1, b:1} gives {1:a}, or throws at b if trapDuplicateSourceValues is
                // true.
                if (!dictionary.ContainsKey(pair.Value))
                    {
                    dictionary.Add(pair.Value, pair.Key);
                    }
                else if (trapDuplicateSourceValues)
                    {
                    throw new InvalidOperationException($"Failed to make a reverse lookup dictionary entry due to duplicate source value '{pair.Value}'");
                    }
                }

            return dictionary;
            }
        }
    }
