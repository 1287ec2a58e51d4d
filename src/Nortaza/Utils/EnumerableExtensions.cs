/*
 * Joins a sequence with a separator, and returns null for a null sequence instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nortaza.Utils
{
    public static class EnumerableExtensions
    {
        public static String NullableJoin<T>(this IEnumerable<T> values, String separator)
        {
            return values != null ? String.Join(separator, values) : null;
        }
    }
}
