/*
 * Calls ToString, returning null for a null object instead of throwing.
 */
using System;

namespace Nortaza.Utils
{
    static class ObjectExtensions
    {
        public static String NullableToString(this object obj)
        {
            return obj != null ? obj.ToString() : null;
        }
    }
}
