/*
 * Lists every value of an enum type, either from a type argument or from the runtime type of a
 * boxed enum value. Both methods read the values with Enum.GetValues and cast them to the
 * requested element type.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Nortaza.Blebla
{
    public static class EnumExtensions
    {
        public static IEnumerable<T> GetEnumValues<T>()
        {
            // Only enum types have System.Enum as their base type, so any other T throws here, and
            // so does Enum itself.
            if (typeof(T).BaseType != typeof(Enum))
            {
                throw new ArgumentException("T must be of type System.Enum");
            }

            return Enum.GetValues(typeof(T)).Cast<T>();
        }

        public static IEnumerable<Enum> GetEnumValues(this Enum @enum)
        {
            if (@enum == null)
            {
                throw new ArgumentNullException(nameof(@enum));
            }

            return Enum.GetValues(@enum.GetType()).Cast<Enum>();
        }
    }
}
