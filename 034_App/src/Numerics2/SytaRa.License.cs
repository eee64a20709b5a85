/*
 * Implements a fixed-width, word-array integer made of 32-bit words with sign extension, plus
 * in-place bit shifts over that array. Each constructor first calls Checkpoint and
 * x.Bootstrapper.RegisterInstance, then allocates words through AllocateWords, which always
 * reserves one word more than requested. The word array sits in an object field and is cast back
 * to uint[] at each use. GetWord, IsZero and TrimLeadingZeros read the logical length kept in
 * wordCount, while HasSignBit and the shift helpers read the array's physical length.
 */
namespace Numerics2 {
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    internal partial class BigNumber {
        /// <summary>
        /// Holds a uint[] typed as object; each member casts it back, so assigning any other array
        /// type makes those casts throw InvalidCastException.
        /// </summary>
        internal object Words;
        internal static readonly uint WordMask;
        /// <summary>
        /// Set by the static constructor to 1u &lt;&lt; 31, the top bit of a 32-bit word, which
        /// marks a negative value.
        /// </summary>
        internal static readonly uint SignBit;
        /// <summary>
        /// Logical length in words, which may be smaller than the array's length; GetWord
        /// sign-extends any index at or past it.
        /// </summary>
        private int wordCount;

        /// <summary>
        /// Allocates size + 1 words with a logical length of zero, which IsZero reports as zero.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal BigNumber(int size) {
            Checkpoint();
            x.Bootstrapper.RegisterInstance(this);
            this.AllocateWords(size, 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal BigNumber(int size, int count) {
            Checkpoint();
            x.Bootstrapper.RegisterInstance(this);
            this.AllocateWords(size, count);
        }

        /// <summary>
        /// The copy fills the low source.Length words, so the extra top word stays 0 and
        /// TrimLeadingZeros then counts words as for a non-negative value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal BigNumber(uint[] source) {
            Checkpoint();
            x.Bootstrapper.RegisterInstance(this);
            this.AllocateWords(source.Length);
            this.CopyFromArray(source, 0, 0, source.Length);
            this.TrimLeadingZeros();
        }

        /// <summary>
        /// Copies the other number's whole array, so the new array is one word longer than the
        /// source and its top word starts as 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal BigNumber(BigNumber other) {
            Checkpoint();
            x.Bootstrapper.RegisterInstance(this);
            this.AllocateWords(GetCapacityOf(other), GetWordCountOf(other));
            CopyArray(other.Words, 0, this.Words, 0, GetCapacityOf(other));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static BigNumber() {
            Checkpoint();
            WordMask = uint.MaxValue;
            SignBit = 1u << (GetBitsPerWord() - 1);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal static int BytesPerWord() {
            return 4;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal static int BitsPerWord() {
            return 32;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AllocateWords(int size) {
            this.AllocateWords(size, 0);
        }

        /// <summary>
        /// Replaces the array rather than resizing it, so earlier contents are dropped; the extra
        /// word gives room for a sign or carry word.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AllocateWords(int size, int count) {
            this.Words = new uint[size + 1];
            this.wordCount = count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void CopyFromArray(uint[] source, int sourceIndex, int reserved, int length) {
            CopyArray(source, sourceIndex, this.Words, 0, length);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void CopyToArray(uint[] target, int targetIndex, int length) {
            CopyArray(this.Words, 0, target, targetIndex, length);
        }

        /// <summary>
        /// Reading past the logical length yields 0 for a non-negative value and WordMask for a
        /// negative one, as with two's-complement sign extension.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal uint GetWord(int index) {
            if (index < this.wordCount) {
                return ((uint[])this.Words)[index];
            }

            if (!this.HasSignBit()) {
                return 0U;
            }

            return WordMask;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal void SetWord(int index, uint value) {
            ((uint[])this.Words)[index] = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal int GetWordCount() {
            return this.wordCount;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal void SetWordCount(int count) {
            this.wordCount = count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal int GetCapacity() {
            return ((Array)this.Words).Length;
        }

        /// <summary>
        /// A value is zero either with no words counted or with one counted word that equals 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal bool IsZero() {
            return (this.wordCount == 0) || ((this.wordCount == 1) && (((uint[])this.Words)[0] == 0U));
        }

        /// <summary>
        /// Tests the array's last physical word, not the word at wordCount - 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SpecialName]
        internal bool HasSignBit() {
            uint[] words = (uint[])this.Words;
            return (words[words.Length - 1] & SignBit) == SignBit;
        }

        /// <summary>
        /// For a non-negative value {5, 0, 0} the count falls from 3 to 1; the sign branch strips
        /// all-ones words from the top, then adds one back.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void TrimLeadingZeros() {
            uint[] words = (uint[])this.Words;
            this.wordCount = words.Length;
            if (this.HasSignBit()) {
                while (this.wordCount > 1 && words[this.wordCount - 1] == WordMask) {
                    this.wordCount--;
                }

                // Tracing {0xFFFFFFFE, 0xFFFFFFFF, 0xFFFFFFFF}: the loop stops at a count of 1,
                // and this step makes it 2.
                this.wordCount++;
                return;
            }

            while (this.wordCount > 1 && words[this.wordCount - 1] == 0U) {
                this.wordCount--;
            }

            // Since the array always has at least one word, the count is at least 1 by this point.
            if (this.wordCount == 0) {
                this.wordCount = 1;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int ShiftRight(int shift) {
            return InvokeShiftRight(this.Words, shift);
        }

        /// <summary>
        /// Shifts the whole buffer right in place, working 32 bits per pass, and returns the length
        /// with top zero words trimmed. Example: {3, 1} shifted by 1 becomes {0x80000001, 0}, and
        /// the result is 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ShiftRightWords(object words, int shift) {
            uint[] buffer = (uint[])words;
            int bits = GetBitsPerWord();
            int carryShift = 0;
            int length = buffer.Length;
            while (length > 1 && buffer[length - 1] == 0U) {
                length--;
            }

            // A shift of 40 runs a full-word pass and then an 8-bit pass. carryShift is 0 during
            // full-word passes, so each word simply takes the word above it.
            for (int remaining = shift; remaining > 0; remaining -= bits) {
                if (remaining < bits) {
                    bits = remaining;
                    carryShift = GetBitsPerWord() - bits;
                }

                ulong carry = 0UL;
                for (int index = length - 1; index >= 0; index--) {
                    ulong value = (ulong)buffer[index] >> bits;
                    value |= carry;
                    // Keeps the low bits of the current word, moved to the top, for the next lower
                    // index; the uint cast above drops anything past 32 bits.
                    carry = (ulong)buffer[index] << carryShift;
                    buffer[index] = (uint)value;
                }
            }

            while (length > 1 && buffer[length - 1] == 0U) {
                length--;
            }

            return length;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int ShiftLeft(int shift) {
            return InvokeShiftLeft(this.Words, shift);
        }

        /// <summary>
        /// Shifts left in place, working from the lowest word up. Bits carried past the used length
        /// go into the next free word. Example: {0x80000000, 0} shifted by 1 becomes {0, 1} with a
        /// length of 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ShiftLeftWords(object words, int shift) {
            uint[] buffer = (uint[])words;
            int bits = GetBitsPerWord();
            int length = buffer.Length;
            while (length > 1 && buffer[length - 1] == 0U) {
                length--;
            }

            for (int remaining = shift; remaining > 0; remaining -= bits) {
                if (remaining < bits) {
                    bits = remaining;
                }

                ulong carry = 0UL;
                for (int index = 0; index < length; index++) {
                    ulong value = (ulong)buffer[index] << bits;
                    value |= carry;
                    buffer[index] = (uint)(value & WordMask);
                    carry = value >> GetBitsPerWord();
                }

                // The buffer never grows here; if a carry needs a word beyond the array, an
                // OverflowException is thrown.
                if (carry != 0UL) {
                    if (length + 1 > buffer.Length) {
                        throw new OverflowException();
                    }

                    buffer[length] = (uint)carry;
                    length++;
                }
            }

            return length;
        }

        /// <summary>
        /// Performs the same left shift as ShiftLeftWords, but on a list that grows by one word for
        /// each carry, so it never overflows. It then replaces Words with an array of exactly that
        /// size, leaves wordCount unchanged, and returns the new length.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int ResizeWords(int shift) {
            List<uint> words = new List<uint>((IEnumerable<uint>)this.Words);
            int bits = GetBitsPerWord();
            for (int remaining = shift; remaining > 0; remaining -= bits) {
                if (remaining < bits) {
                    bits = remaining;
                }

                ulong carry = 0UL;
                for (int index = 0; index < GetListCount(words); index++) {
                    ulong value = (ulong)words[index] << bits;
                    value |= carry;
                    words[index] = (uint)(value & WordMask);
                    carry = value >> GetBitsPerWord();
                }

                // The word is added as 0 and then overwritten with the carry, so it ends up
                // holding the carry.
                if (carry != 0UL) {
                    words.Add(0U);
                    words[GetListCount(words) - 1] = (uint)carry;
                }
            }

            this.Words = new uint[GetListCount(words)];
            CopyListTo(words, this.Words);
            return ((Array)this.Words).Length;
        }

        /// <summary>
        /// Runs at the start of every constructor and of the static constructor, before any words
        /// are allocated.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Checkpoint() {
            x.Bootstrapper.Execute();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetCapacityOf(object value) {
            return ((BigNumber)value).GetCapacity();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetWordCountOf(object value) {
            return ((BigNumber)value).GetWordCount();
        }

        /// <summary>
        /// Delegates to Array.Copy, so out-of-range indexes or lengths throw rather than truncate.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CopyArray(object source, int sourceIndex, object destination, int destinationIndex, int length) {
            Array.Copy((Array)source, sourceIndex, (Array)destination, destinationIndex, length);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetBitsPerWord() {
            return BitsPerWord();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int InvokeShiftRight(object words, int shift) {
            return ShiftRightWords(words, shift);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int InvokeShiftLeft(object words, int shift) {
            return ShiftLeftWords(words, shift);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetListCount(object list) {
            return ((List<uint>)list).Count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CopyListTo(object list, object target) {
            ((List<uint>)list).CopyTo((uint[])target);
        }
    }
}
