/*
 * Disposes each item that WhereNotNull lets through, in enumeration order. A null sequence returns
 * at once without being enumerated.
 */
using System;
using System.Collections.Generic;

namespace PRIRORA.UtilsLib
    {
    public static class DisposableExtensions
        {
        public static void DisposeAll(this IEnumerable<IDisposable> disposables)
            {
            if (disposables == null)
                return;

            foreach (IDisposable disposable in disposables.WhereNotNull())
                {
                disposable.Dispose();
                }
            }
        }
    }
