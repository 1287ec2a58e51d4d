using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Nortaza.Gateway.EnOcean.Modbus.EnOcModbus
{
    public static class ConvUtils
    {
        /// <summary>Characters of a channel label, as its registers hold them.</summary>
        public const int MaxTextLength = RegisterMap.LabelLength;

        /// <summary>The members of an enum with the values 0, 1, 2 and so on, up to the first gap.</summary>
        public static IEnumerable<T> GetEnumElementsFromZeroUp<T>() where T : struct, Enum
        {
            for (int i = 0; Enum.IsDefined(typeof(T), i); i++)
                yield return (T)Enum.ToObject(typeof(T), i);
        }

        /// <summary>Takes the accents off letters, for example "Küche" gives "Kuche".</summary>
        public static string RemoveDiacritism(string text)
        {
            if (text == null)
                return null;
            var letters = text.Normalize(NormalizationForm.FormD)
                .Where(ch => CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark);
            return new string(letters.ToArray()).Normalize(NormalizationForm.FormC);
        }

        /// <summary>Throws ArgumentException for text that the gateway can't store.</summary>
        public static void ValidateTextThrow(string text)
        {
            if (text == null)
                throw new ArgumentException("The text is missing.");
            if (text.Length > MaxTextLength)
                throw new ArgumentException($"The text is longer than {MaxTextLength} characters.");
            if (text.Any(ch => ch < 0x20 || ch > 0x7E))
                throw new ArgumentException("The text may hold only printable ASCII characters.");
        }

        /// <summary>The first fieldCount fields of the version, for example "3.1.0"; missing fields are 0.</summary>
        public static string VersionToStr(Version version, int fieldCount)
        {
            var fields = new[] { version.Major, version.Minor, version.Build, version.Revision };
            return string.Join(".", fields.Take(fieldCount).Select(f => Math.Max(f, 0)));
        }
    }
}
