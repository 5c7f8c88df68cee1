/*
 * Concatenates any number of sequences into one: Flatten keeps the params array in Inner, whose
 * Flattened property joins the elements with SelectMany.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public static class Enumerables
    {
        public static IEnumerable<TEnumerable> Flatten<TEnumerable>(params IEnumerable<TEnumerable>[] enumerables)
        {
            return new Inner<TEnumerable>(enumerables).Flattened;
        }

        private class Inner<TEnumerable>
        {
            /// <summary>
            /// Evaluated lazily, so sources are read only on enumeration, and a null entry in the
            /// array throws only then.
            /// </summary>
            public IEnumerable<TEnumerable> Flattened { get { return m_enumerables.SelectMany(enumerable => enumerable); } }
            private readonly IEnumerable<TEnumerable>[] m_enumerables;
            public Inner(params IEnumerable<TEnumerable>[] enumerables)
            {
                m_enumerables = enumerables;
            }
        }
    }
}
