/*
 * Pairs a string sort key with a bit position. The mask methods turn Shift into one set bit of a
 * 128-bit integer, returned raw or as text, and the comparers order keys by their SortKey strings.
 * PackageInfo.MatchesMask tests these single-bit masks against its own Mask.
 */
using System;
using System.Runtime.CompilerServices;

using SytaRa;
using w;

namespace App.Records
{
    internal class RecordKey : IComparable, IComparable<RecordKey>
    {
        internal object SortKey;
        internal int Shift;

        /// <summary>
        /// Rebuilds the mask on every call rather than storing it; for example Shift = 3 gives 1
        /// &lt;&lt; 3 = 8, binary 1000.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal Int128 ComputeMask()
        {
            return ShiftLeft(new Int128(1), Shift);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal String FormatMask()
        {
            return ShiftLeft(new Int128(1), Shift).ToString(StringTable.GetString(9804));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal String MaskText()
        {
            return ShiftLeft(new Int128(1), Shift).ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CompareTo(RecordKey other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            return CompareSortKeys(SortKey, other.SortKey);
        }

        /// <summary>
        /// A non-RecordKey argument becomes null through the as cast, so it throws
        /// ArgumentNullException just as a null argument does.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        int IComparable.CompareTo(object other)
        {
            return CompareTo(other as RecordKey);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static internal Int128 ShiftLeft(Int128 value, Int32 shift)
        {
            return value << shift;
        }

        /// <summary>
        /// String.CompareTo compares using the current culture, so the order of keys can vary with
        /// the culture the program runs under.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static internal Int32 CompareSortKeys(Object a, Object b)
        {
            return ((string)a).CompareTo((string)b);
        }
    }
}
