/*
 * Returns true for a null or zero-count list; the attribute lets callers treat it as non-null
 * after false.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Oblatix.CyveTor.Server
{
    public static class EnumerableExtensions
    {
        public static bool IsNullOrEmpty<T>([NotNullWhen(false)] this IList<T>? collection) =>
            collection == null || collection.Count == 0;
    }
}
