/*
 * Stores a signed 128-bit value as two unsigned 64-bit halves and supports what a bit mask needs:
 * building from a long, AND, left shift, equality, and text through BigInteger. Converting to
 * BigInteger treats the high half as signed. As a result, ToString and TryParse agree for every
 * value in the range from -2^127 up to, but not including, 2^127.
 */
using System;
using System.Globalization;
using System.Numerics;

namespace SytaRa
{
    /// <summary>
    /// A 128-bit two's complement integer kept as two 64-bit halves; used as a feature bit mask.
    /// </summary>
    internal struct Int128 : IEquatable<Int128>
    {
        private readonly ulong low;
        private readonly ulong high;

        public Int128(long value)
        {
            // The long's bits go into the low half unchanged, and sign extension fills the high
            // half, so -1 gives all ones in both halves.
            this.low = (ulong)value;
            this.high = value < 0 ? ulong.MaxValue : 0UL;
        }

        private Int128(ulong high, ulong low)
        {
            this.high = high;
            this.low = low;
        }

        /// <summary>
        /// The low half first, then the high half.
        /// </summary>
        public ulong[] ToUIn64Array()
        {
            return new ulong[] { this.low, this.high };
        }

        public static Int128 operator &(Int128 left, Int128 right)
        {
            return new Int128(left.high & right.high, left.low & right.low);
        }

        public static Int128 operator <<(Int128 value, int shift)
        {
            // Only the low seven bits of the count are kept, so a shift of 128 acts as 0 and a
            // shift of 130 acts as 2.
            shift &= 127;
            if (shift == 0)
            {
                return value;
            }
            if (shift >= 64)
            {
                // Shifts of 64 or more move the low half into the high half and clear the low
                // half; for example, a shift of 64 puts low into high.
                return new Int128(value.low << (shift - 64), 0UL);
            }
            // For shifts of 1 to 63, the top bits pushed out of the low half carry into the high
            // half. Shift 0 returned early because a ulong shifted right by 64 is shifted by 0,
            // which would OR all of low into high.
            return new Int128((value.high << shift) | (value.low >> (64 - shift)), value.low << shift);
        }

        public static bool operator ==(Int128 left, Int128 right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(Int128 left, Int128 right)
        {
            return !left.Equals(right);
        }

        public bool Equals(Int128 other)
        {
            return this.low == other.low && this.high == other.high;
        }

        public override bool Equals(object obj)
        {
            return obj is Int128 && this.Equals((Int128)obj);
        }

        public override int GetHashCode()
        {
            // XOR mixes both halves, so equal values always give equal hashes.
            return (this.low ^ this.high).GetHashCode();
        }

        private BigInteger ToBigInteger()
        {
            // Casting the high half to long gives it the sign: all ones in both halves gives -2^64
            // + (2^64 - 1) = -1.
            return ((BigInteger)(long)this.high << 64) + this.low;
        }

        public override string ToString()
        {
            return this.ToBigInteger().ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Formats like BigInteger ("X" gives hexadecimal digits); a null format gives decimal.
        /// </summary>
        public string ToString(string format)
        {
            return this.ToBigInteger().ToString(format, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads decimal text; false when the text is not a number in the 128-bit range.
        /// </summary>
        public static bool TryParse(string text, out Int128 value)
        {
            BigInteger number;
            value = default(Int128);
            // The bounds are the two's complement range of 128 bits; anything outside it, or text
            // that is not a decimal integer, gives false and a zero value.
            if (!BigInteger.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) || number >= BigInteger.One << 127 || number < -(BigInteger.One << 127))
            {
                return false;
            }
            // BigInteger's right shift is arithmetic, so the high half keeps the sign. AND-ing
            // with ulong.MaxValue yields the low 64 bits as a non-negative number; for example, -1
            // gives all ones in both halves.
            value = new Int128((ulong)(long)(number >> 64), (ulong)(number & ulong.MaxValue));
            return true;
        }
    }
}
