using System;
using System.Globalization;

namespace Nortaza.Gateway.EnOcean
{
    /// <summary>
    /// The 32-bit ID of an EnOcean radio module, written as eight hex digits, for example
    /// "0180A3F2".
    /// </summary>
    public struct EnOceanID : IEquatable<EnOceanID>
    {
        public EnOceanID(uint rawValue)
        {
            RawValue = rawValue;
        }

        public static EnOceanID Min => new EnOceanID(0);

        /// <summary>Settable for XmlSerializer.</summary>
        public uint RawValue { get; set; }

        /// <summary>
        /// Reads one to eight hex digits, with or without a "0x" prefix; other text throws
        /// FormatException.
        /// </summary>
        public static EnOceanID Parse(string text)
        {
            string digits = (text ?? "").Trim();
            if (digits.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                digits = digits.Substring(2);
            if (digits.Length == 0 || digits.Length > 8
                || !uint.TryParse(digits, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint value))
                throw new FormatException($"'{text}' is not an EnOcean ID: it takes one to eight hex digits.");
            return new EnOceanID(value);
        }

        public override string ToString() => RawValue.ToString("X8");

        public bool Equals(EnOceanID other) => RawValue == other.RawValue;

        public override bool Equals(object obj) => obj is EnOceanID other && Equals(other);

        public override int GetHashCode() => RawValue.GetHashCode();

        public static bool operator ==(EnOceanID left, EnOceanID right) => left.Equals(right);

        public static bool operator !=(EnOceanID left, EnOceanID right) => !left.Equals(right);
    }
}
