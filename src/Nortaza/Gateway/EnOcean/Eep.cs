/*
 * Holds a profile as three bytes compared field by field. ToString writes each byte as two
 * upper-case hex digits, so (0xD2, 1, 0x12) gives "D2-01-12".
 */
using System;

namespace Nortaza.Gateway.EnOcean
{
    /// <summary>
    /// An EnOcean Equipment Profile: RORG, FUNC and TYPE, written as in "A5-02-05".
    /// </summary>
    public struct Eep : IEquatable<Eep>
    {
        public Eep(byte rorg, byte func, byte type)
        {
            Rorg = rorg;
            Func = func;
            Type = type;
        }

        public byte Rorg { get; set; }
        public byte Func { get; set; }
        public byte Type { get; set; }

        public override string ToString() => $"{Rorg:X2}-{Func:X2}-{Type:X2}";

        public bool Equals(Eep other) => Rorg == other.Rorg && Func == other.Func && Type == other.Type;

        public override bool Equals(object obj) => obj is Eep other && Equals(other);

        /// <summary>
        /// Each byte gets its own bit range, so distinct EEPs never share a hash: A5-02-05 gives
        /// 0xA50205.
        /// </summary>
        public override int GetHashCode() => Rorg << 16 | Func << 8 | Type;
    }
}
