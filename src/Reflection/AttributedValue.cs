/*
 * Immutable pair of an attribute instance and a value, both set once by the constructor without
 * null checks.
 */
using System;

namespace PRIRORA.UtilsLib.Reflection
{
    public class AttributedValue<TAttribute, TValue> where TAttribute : Attribute
    {
        public AttributedValue(TAttribute attribute, TValue value)
        {
            Attribute = attribute;
            Value = value;
        }

        public TAttribute Attribute { get; }
        public TValue Value { get; }
    }
}
