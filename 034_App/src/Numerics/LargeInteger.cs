/*
 * Implements an arbitrary-precision integer stored as words in a BigNumber, and uses it to turn a
 * Guid into a grouped text key and back again. FormatGuid loads the Guid bytes into a LargeInteger
 * and writes its digits in base alphabetLength using the Modulus and Division operators. It then
 * pads with seeded random characters and appends a length character, a Luhn check character and
 * two random characters; ParseGuidText reverses those steps and returns its default when the check
 * digit does not match. The arithmetic operators reach the words through the short static wrappers
 * at the end of the class. Multiply, Division and Modulus strip the IsPositive flag with
 * ToLargeInteger, work on the words and then reapply negation.
 */
namespace Numerics {
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Text;
    using Numerics2;

    internal partial class LargeInteger
    {
        /// <summary>
        /// Word storage for the value; arithmetic results are built into a new BigNumber and
        /// wrapped by the private constructor, which trims it before storing it.
        /// </summary>
        private BigNumber data;
        /// <summary>
        /// Digit characters for keys: a digit value v is written as alphabet[v], and IndexOfKeyChar
        /// maps a character back to its index.
        /// </summary>
        private static string alphabet;
        /// <summary>
        /// Radix of the key encoding; FormatGuid divides by it and ParseGuidText multiplies by it.
        /// </summary>
        private static int alphabetLength;
        /// <summary>
        /// Minimum number of key characters before the four trailing ones; when the value has fewer
        /// digits, random characters fill up to this count.
        /// </summary>
        private static int keyLength;
        /// <summary>
        /// A dash goes before every key character whose running count is a nonzero multiple of
        /// this, so 26 key characters fall into groups of six.
        /// </summary>
        private static int groupLength;

        static LargeInteger()
        {
            EnsureInitialized();
            // With keyLength 26 and groupLength 6, FormatGuid emits 26 key characters plus 4
            // trailing ones, 30 in total, which is exactly the 5 * groupLength length that
            // ParseGuidText accepts.
            keyLength = 26;
            groupLength = 6;
            alphabet = w.StringTable.GetString(1174);
            alphabetLength = StringLength(alphabet);
        }

        /// <summary>
        /// The Guid's bytes are read as one big integer, with LoadBytes treating the last byte as
        /// the lowest. Digits come out least significant first, so the first key character is
        /// alphabet[value mod alphabetLength]. After the value digits and the padding reach
        /// keyLength, four characters follow: alphabet[digit count], alphabet[check digit of the
        /// decimal value] and two random characters. ParseGuidText reads the first two of these
        /// back.
        /// </summary>
        internal static string FormatGuid(Guid value)
        {
            StringBuilder builder = new StringBuilder();
            byte[] bytes = value.ToByteArray();
            LargeInteger number = new LargeInteger(bytes);
            // Seeded from the lowest word of the value, so the same Guid always produces the same
            // padding and trailing random characters.
            Random random = new Random((int)GetWord(number.data, 0));
            int count = 0;
            do
            {
                // Each step takes digit = number mod alphabetLength and then number = (number -
                // digit) / alphabetLength; with radix 10 and 347 the first step gives digit 7 and
                // number 34.
                LargeInteger digit = (LargeInteger)Remainder(number, BoxInt(alphabetLength));
                // A dash goes before the 7th, 13th, 19th and 25th characters; the same test is
                // repeated before every append, so grouping runs on across value digits and
                // padding.
                if (count > 0 && count % groupLength == 0)
                {
                    AppendChar(builder, '-');
                }
                count++;
                // ParseValue turns the one-word remainder into an int through its decimal text and
                // int.Parse, then uses it as the alphabet index.
                AppendChar(builder, CharAt(alphabet, ParseValue(digit)));
                // Subtracting the digit first makes the division exact, so truncation in
                // op_Division does not affect the next digit.
                number = (LargeInteger)Divide(Subtract(number, digit), BoxInt(alphabetLength));
            }
            while (IsGreater(Add(number, BoxInt(1)), BoxInt(alphabetLength)));
            // The remaining quotient is already below alphabetLength and becomes the most
            // significant character, unless IsNegativeObject reports it, in which case nothing
            // more is written.
            if (!IsNegativeObject(number))
            {
                if (count > 0 && count % groupLength == 0)
                {
                    AppendChar(builder, '-');
                }
                count++;
                AppendChar(builder, CharAt(alphabet, ParseValue(number)));
            }
            // length records how many characters hold the value before padding; it is written as
            // alphabet[length], so it must stay below alphabetLength.
            int length = count;
            // Padding brings the key part up to exactly keyLength characters when the value is
            // shorter; otherwise nothing is added.
            if (count < keyLength)
            {
                int padding = keyLength - count;
                for (int index = 0; index < padding; index++)
                {
                    if (count > 0 && count % groupLength == 0)
                    {
                        AppendChar(builder, '-');
                    }
                    count++;
                    // Random.Next excludes its upper bound, so padding characters come from
                    // indices 0 through alphabetLength - 2.
                    AppendChar(builder, CharAt(alphabet, RandomNext(random, 0, alphabetLength - 1)));
                }
            }
            // The digit count tells ParseGuidText how many leading characters to read as the
            // value; the padding after them is ignored when parsing.
            AppendChar(builder, CharAt(alphabet, length));
            // A new LargeInteger is built from the same bytes because the division loop has
            // consumed number.
            number = new LargeInteger(bytes);
            // The Luhn digit of the value's decimal text, 0 to 9, is stored as alphabet[check].
            AppendChar(builder, CharAt(alphabet, CheckDigitOfObject(number.ToString())));
            AppendChar(builder, CharAt(alphabet, RandomNext(random, 0, alphabetLength - 1)));
            AppendChar(builder, CharAt(alphabet, RandomNext(random, 0, alphabetLength - 1)));
            return builder.ToString();
        }

        /// <summary>
        /// The last character is treated as a Luhn check digit for everything before it;
        /// '79927398713' passes because the digit computed for '7992739871' is 3. Null or empty
        /// text, or a last character that is not a digit, gives false. A non-digit inside the text
        /// makes ComputeCheckDigit return -1, which never equals a digit value.
        /// </summary>
        internal static bool IsValidCheckDigit(object text)
        {
            if (IsEmptyString(text))
            {
                return false;
            }
            if (!IsDigitAt(text, StringLength(text) - 1))
            {
                return false;
            }
            int expected = CharAt(text, StringLength(text) - 1) - 48;
            return ComputeCheckDigitRange(text, 0, StringLength(text) - 1) == expected;
        }

        /// <summary>
        /// Luhn digit over the whole text; null gives an empty range, so the sum stays 0 and the
        /// result is 0.
        /// </summary>
        internal static int CheckDigitOf(object text)
        {
            return ComputeCheckDigitRange(text, 0, text != null ? StringLength(text) : 0);
        }

        /// <summary>
        /// Luhn digit for text[start..end). Walking from right to left, the first digit counted is
        /// doubled, then every other one, and a doubled value above 9 has 9 subtracted. For
        /// '7992739871' the adjusted digits from the right are 2,7,7,9,6,7,4,9,9,7, which sum to 67
        /// and give 10 - 7 = 3. Whitespace is skipped without flipping the doubling; any other
        /// non-digit returns -1.
        /// </summary>
        internal static int ComputeCheckDigit(object text, int start, int end)
        {
            int sum = 0;
            if (text != null)
            {
                bool doubleDigit = true;
                for (int index = end - 1; index >= start; index--)
                {
                    if (IsSpaceChar(CharAt(text, index)))
                    {
                        continue;
                    }
                    if (!IsDigitChar(CharAt(text, index)))
                    {
                        return -1;
                    }
                    int digit = (CharAt(text, index) - 48) * (doubleDigit ? 2 : 1);
                    doubleDigit = !doubleDigit;
                    if (digit > 9)
                    {
                        digit = digit - 9;
                    }
                    sum = sum + digit;
                }
            }
            // A sum already divisible by 10 gives 0 rather than 10, so the result stays a single
            // digit.
            if (sum % 10 == 0)
            {
                return 0;
            }
            return 10 - sum % 10;
        }

        /// <summary>
        /// Maps a key character back to its digit value by a linear search in alphabet,
        /// case-insensitively through ToUpperInvariant. Before searching, '0' becomes 'O' and 'L'
        /// or 'I' becomes '1', so those inputs resolve to whatever index the replacement has. A
        /// character not found yields -1.
        /// </summary>
        private static int IndexOfKeyChar(char value)
        {
            value = ToUpperChar(value);
            if (value == '0')
            {
                value = 'O';
            }
            else if (value == 'L' || value == 'I')
            {
                value = '1';
            }
            for (int index = 0; index < StringLength(alphabet); index++)
            {
                if (value == CharAt(alphabet, index))
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// True when the text parses to a Guid other than Guid.Empty; because Guid.Empty is also
        /// the fallback for rejected text, a key that encodes the empty Guid also gives false.
        /// </summary>
        internal static bool HasGuidValue(object text)
        {
            return NotEqualGuid(ParseGuid(text, Guid.Empty), Guid.Empty);
        }

        /// <summary>
        /// Reverses FormatGuid. After one table string is removed, the text must be exactly 5 *
        /// groupLength characters; the fourth character from the end holds the digit count and the
        /// third from the end the check digit. A wrong length, a digit count past the text or a
        /// check digit mismatch returns defaultValue instead of throwing.
        /// </summary>
        internal static Guid ParseGuidText(object text, Guid defaultValue)
        {
            if (IsEmptyString(text))
            {
                return defaultValue;
            }
            text = ReplaceText(text, w.StringTable.GetString(1244), "");
            // With groupLength 6 this is 30: 26 key characters plus the length, check and two
            // random characters.
            if (StringLength(text) != 5 * groupLength)
            {
                return defaultValue;
            }
            // Positions count from the end; the last two characters are FormatGuid's random
            // trailers and are never read.
            int checkDigit = CharDigitValue(CharAt(text, StringLength(text) - 3));
            int length = CharDigitValue(CharAt(text, StringLength(text) - 4));
            LargeInteger number = new LargeInteger();
            // Characters are read from the last value digit back to the first, because FormatGuid
            // wrote the least significant digit first. Multiply-and-add then rebuilds the value:
            // with radix 10, key '743' and length 3 give (3*10+4)*10+7 = 347.
            for (int index = length - 1; index >= 0; index--)
            {
                // A digit count pointing past the end of the text rejects it instead of indexing
                // out of range.
                if (index >= StringLength(text))
                {
                    return defaultValue;
                }
                int value = CharDigitValue(CharAt(text, index));
                // Characters that IndexOfKeyChar cannot find are skipped rather than rejected.
                if (value < 0)
                {
                    continue;
                }
                number = (LargeInteger)Multiply(number, BoxInt(alphabetLength));
                number = (LargeInteger)Add(number, BoxInt(value));
            }
            // Must equal the Luhn digit of the rebuilt value's decimal text, which is what
            // FormatGuid stored.
            if (checkDigit != CheckDigitOfObject(number.ToString()))
            {
                return defaultValue;
            }
            // The value's words are written into 16 bytes from word index 3 down to 0, and each
            // word's BitConverter bytes are taken in reverse order. This mirrors LoadBytes, which
            // reads the Guid byte array from its end as the low-order side.
            byte[] bytes = new byte[16];
            int position = 0;
            for (int wordIndex = 0; wordIndex < GetDigitCount(number.data); wordIndex++)
            {
                if (3 - wordIndex >= ((uint[])number.data.Words).Length)
                {
                    return defaultValue;
                }
                byte[] wordBytes = (byte[])UintToBytes(((uint[])number.data.Words)[3 - wordIndex]);
                for (int byteIndex = 0; byteIndex < wordBytes.Length; byteIndex++)
                {
                    bytes[position++] = wordBytes[3 - byteIndex];
                }
            }
            return new Guid(bytes);
        }

        /// <summary>
        /// ParseString and ParseGuidText use an instance made here as the accumulator before adding
        /// digits.
        /// </summary>
        public LargeInteger()
        {
            EnsureInitialized();
            x.Bootstrapper.RegisterInstance(this);
            this.data = new BigNumber(1, 1);
        }

        /// <summary>
        /// Capacity is 8 / GetWordBits() + 1 words, where GetWordBits returns BytesPerWord; with
        /// 4-byte words that is 3. Words are taken from the low end by masking and arithmetic
        /// shifting, so a negative long never reaches 0 and the loop fills every word up to
        /// capacity. For example, -1 leaves all words, the spare word included, with every bit set.
        /// </summary>
        public LargeInteger(long value)
        {
            EnsureInitialized();
            x.Bootstrapper.RegisterInstance(this);
            this.data = new BigNumber(8 / GetWordBits() + 1, 0);
            while (value != 0L && GetDigitCount(this.data) < GetCapacity(this.data))
            {
                SetWord(this.data, GetDigitCount(this.data), (uint)(value & (long)(ulong)BigNumber.WordMask));
                value >>= GetShiftBits();
                SetDigitCount(this.data, GetDigitCount(this.data) + 1);
            }
            Normalize(this.data);
        }

        /// <summary>
        /// Same layout as the long constructor, but the unsigned shift brings the value to 0, so
        /// the loop stops after the last nonzero word.
        /// </summary>
        public LargeInteger(ulong value)
        {
            EnsureInitialized();
            x.Bootstrapper.RegisterInstance(this);
            this.data = new BigNumber(8 / GetWordBits() + 1, 0);
            while (value != 0UL && GetDigitCount(this.data) < GetCapacity(this.data))
            {
                SetWord(this.data, GetDigitCount(this.data), (uint)(value & BigNumber.WordMask));
                value >>= GetShiftBits();
                SetDigitCount(this.data, GetDigitCount(this.data) + 1);
            }
            Normalize(this.data);
        }

        public LargeInteger(byte[] value)
        {
            EnsureInitialized();
            x.Bootstrapper.RegisterInstance(this);
            this.LoadBytes(value, 0, value.Length);
        }

        public LargeInteger(byte[] value, int size)
        {
            EnsureInitialized();
            x.Bootstrapper.RegisterInstance(this);
            this.LoadBytes(value, 0, size);
        }

        public LargeInteger(byte[] value, int start, int size)
        {
            EnsureInitialized();
            x.Bootstrapper.RegisterInstance(this);
            this.LoadBytes(value, start, size);
        }

        /// <summary>
        /// Reads value[start .. start+size) as a big-endian number, so the last byte becomes the
        /// lowest byte of word 0. Full four-byte groups are taken from the end backwards, and the 1
        /// to 3 bytes left at the front form the top word. For bytes 01 02 03 04 05, word 0 is
        /// 0x02030405 and the leftover 0x01 becomes word 1.
        /// </summary>
        private void LoadBytes(byte[] value, int start, int size)
        {
            if (value == null)
            {
                throw new ArgumentNullException(w.StringTable.GetString(1250));
            }
            // start, size and start + size are each checked against the array length, and each
            // check raises ArgumentOutOfRangeException.
            if (start > value.Length)
            {
                throw new ArgumentOutOfRangeException(w.StringTable.GetString(1264));
            }
            if (size > value.Length)
            {
                throw new ArgumentOutOfRangeException(w.StringTable.GetString(1264));
            }
            if (start + size > value.Length)
            {
                throw new ArgumentOutOfRangeException(w.StringTable.GetString(1280));
            }
            // Rounds size up to whole four-byte words: 5 bytes give 2 and 8 bytes give 2; the
            // BigNumber below gets one more word of capacity.
            int wordCount = size / 4;
            int leftover = size & 3;
            if (leftover != 0)
            {
                wordCount++;
            }
            this.data = new BigNumber(wordCount + 1, 0);
            int position = start + size - 1;
            int wordIndex = 0;
            // Stops when fewer than four bytes remain between start and the current position.
            while (position - start >= 3)
            {
                // The byte at position is the lowest of the four, so the byte nearest the end of
                // the range ends up least significant.
                SetWord(this.data, wordIndex, ((uint)value[position - 3] << 24) + ((uint)value[position - 2] << 16) + ((uint)value[position - 1] << 8) + value[position]);
                SetDigitCount(this.data, GetDigitCount(this.data) + 1);
                position -= 4;
                wordIndex++;
            }
            uint lastWord = 0u;
            for (int remaining = leftover; remaining > 0; remaining--)
            {
                // The first leftover byte is the most significant: with leftover bytes AB CD, AB
                // is shifted 8 bits and CD is not, giving 0xABCD.
                uint part = value[start + leftover - remaining];
                part <<= (remaining - 1) * 8;
                lastWord |= part;
            }
            SetWord(this.data, GetDigitCount(this.data), lastWord);
            Normalize(this.data);
        }

        public LargeInteger(string str)
        {
            EnsureInitialized();
            x.Bootstrapper.RegisterInstance(this);
            this.ParseString(str, 10);
        }

        public LargeInteger(string str, int radix)
        {
            EnsureInitialized();
            x.Bootstrapper.RegisterInstance(this);
            this.ParseString(str, radix);
        }

        /// <summary>
        /// Accumulates digits from the right, multiplying each by the running power of radix, so
        /// '1F' in radix 16 gives 15*1 + 1*16 = 31. The text is trimmed and uppercased with the
        /// current culture first, and letters A to Z stand for 10 to 35. Any other character, or a
        /// digit not below radix, raises ArgumentOutOfRangeException. An empty or all-whitespace
        /// string makes CharAt(str, 0) throw IndexOutOfRangeException.
        /// </summary>
        private void ParseString(string str, int radix)
        {
            if (str == null)
            {
                throw new ArgumentNullException(w.StringTable.GetString(1296));
            }
            LargeInteger multiplier = new LargeInteger(1L);
            LargeInteger result = new LargeInteger();
            str = (string)TrimText(ToUpperWith(str, GetCulture()));
            // A leading '-' ends the scan before index 0; the result is passed through
            // NegateObject afterwards.
            int limit = CharAt(str, 0) == '-' ? 1 : 0;
            for (int index = StringLength(str) - 1; index >= limit; index--)
            {
                int digit = CharAt(str, index);
                if (digit >= 48 && digit <= 57)
                {
                    digit -= 48;
                }
                else
                {
                    if (digit < 65 || digit > 90)
                    {
                        throw new ArgumentOutOfRangeException(w.StringTable.GetString(1312));
                    }
                    digit = digit - 65 + 10;
                }
                if (digit >= radix)
                {
                    throw new ArgumentOutOfRangeException(w.StringTable.GetString(1328));
                }
                result = (LargeInteger)Add(result, Multiply(multiplier, BoxInt(digit)));
                multiplier = (LargeInteger)Multiply(multiplier, BoxInt(radix));
            }
            if (CharAt(str, 0) == '-')
            {
                result = (LargeInteger)NegateObject(result);
            }
            this.data = result.data;
        }

        /// <summary>
        /// Stores the given BigNumber itself as data after Normalize, so the operators hand it a
        /// BigNumber they have just built and no longer use.
        /// </summary>
        private LargeInteger(BigNumber bigInt)
        {
            EnsureInitialized();
            x.Bootstrapper.RegisterInstance(this);
            Normalize(bigInt);
            this.data = bigInt;
        }

        /// <summary>
        /// Returns the data's HasSignBit result; Multiply, Division and Modulus read it before
        /// ToLargeInteger, and the comparison operators order values by it first.
        /// </summary>
        public bool IsPositive()
        {
            return IsPositiveDigits(this.data);
        }

        /// <summary>
        /// Returns the data's IsZero result; the division operators throw DivideByZeroException
        /// when it is true for the divisor, and ToRadixString returns a fixed string for it.
        /// </summary>
        public bool IsNegative()
        {
            return IsNegativeDigits(this.data);
        }

        public static implicit operator LargeInteger(long value)
        {
            return new LargeInteger(value);
        }

        public static implicit operator LargeInteger(ulong value)
        {
            return new LargeInteger(value);
        }

        /// <summary>
        /// int and uint widen to long and ulong, so they share the matching constructor.
        /// </summary>
        public static implicit operator LargeInteger(int value)
        {
            return new LargeInteger((long)value);
        }

        public static implicit operator LargeInteger(uint value)
        {
            return new LargeInteger((ulong)value);
        }

        /// <summary>
        /// Adds word by word into a BigNumber one word wider than the longer operand. Each word's
        /// overflow above the word size carries into the next word, and because the loop covers the
        /// full capacity, the final carry lands in the extra word. No sign flags are read; the
        /// words are combined as stored.
        /// </summary>
        public static LargeInteger op_Addition(object left, object right)
        {
            int length = MaxInt(GetDigitCount(((LargeInteger)left).data), GetDigitCount(((LargeInteger)right).data));
            BigNumber sum = new BigNumber(length + 1);
            long carryOut = 0L;
            for (int i = 0; i < GetCapacity(sum); i++)
            {
                long value = (long)GetWord(((LargeInteger)left).data, i) + (long)GetWord(((LargeInteger)right).data, i) + carryOut;
                // With 32-bit words, 0xFFFFFFFF + 1 leaves 0 in this word and a carry of 1.
                carryOut = value >> GetShiftBits();
                SetWord(sum, i, (uint)(value & (long)(ulong)BigNumber.WordMask));
            }
            return new LargeInteger(sum);
        }

        /// <summary>
        /// Subtracts word by word with a borrow, into max(word counts) + 1 words. A negative word
        /// difference is masked back into range and borrows 1 from the next word; for example, 0 -
        /// 1 stores all ones and borrows. The word count advances for every word written, and the
        /// private constructor trims the result.
        /// </summary>
        public static LargeInteger op_Subtraction(object left, object right)
        {
            int length = MaxInt(GetDigitCount(((LargeInteger)left).data), GetDigitCount(((LargeInteger)right).data)) + 1;
            BigNumber delta = new BigNumber(length);
            long borrowIn = 0L;
            for (int i = 0; i < GetCapacity(delta); i++)
            {
                long deltaVal = (long)GetWord(((LargeInteger)left).data, i) - (long)GetWord(((LargeInteger)right).data, i) - borrowIn;
                SetWord(delta, i, (uint)(deltaVal & (long)(ulong)BigNumber.WordMask));
                SetDigitCount(delta, GetDigitCount(delta) + 1);
                borrowIn = deltaVal < 0L ? 1 : 0;
            }
            return new LargeInteger(delta);
        }

        /// <summary>
        /// Two's complement negation: every word, including one extra, is inverted, and then 1 is
        /// added with carry until a word does not wrap. With a low word of 5 and 32-bit words, the
        /// low word becomes 0xFFFFFFFB. When IsNegativeObject is true for the input, a new
        /// LargeInteger(0) is returned directly.
        /// </summary>
        public static LargeInteger op_UnaryNegation(object value)
        {
            if (IsSameReference(value, null))
            {
                throw new ArgumentNullException(w.StringTable.GetString(1344));
            }
            if (IsNegativeObject(value))
            {
                return new LargeInteger(0L);
            }
            // One word longer than the input so the inverted bits extend into a spare top word.
            BigNumber negated = new BigNumber(GetDigitCount(((LargeInteger)value).data) + 1, GetDigitCount(((LargeInteger)value).data) + 1);
            for (int index = 0; index < GetCapacity(negated); index++)
            {
                SetWord(negated, index, ~GetWord(((LargeInteger)value).data, index));
            }
            bool carry = true;
            for (int index = 0; carry && index < GetCapacity(negated); index++)
            {
                long sum = GetWord(negated, index) + 1L;
                SetWord(negated, index, (uint)(sum & (long)(ulong)BigNumber.WordMask));
                // The carry stays set only when the word wrapped to 0, as happens when an inverted
                // word is all ones.
                carry = sum >> GetShiftBits() > 0L;
            }
            return new LargeInteger(negated);
        }

        /// <summary>
        /// Negates the value when IsPositiveObject is true and otherwise returns the same instance.
        /// Multiply, Division and Modulus call it through NormalizeObject, so both operands share
        /// one flag state before their word loops, which ignore signs.
        /// </summary>
        public static LargeInteger ToLargeInteger(object value)
        {
            if (IsSameReference(value, null))
            {
                throw new ArgumentNullException(w.StringTable.GetString(1364));
            }
            if (IsPositiveObject(value))
            {
                return (LargeInteger)NegateObject(value);
            }
            return (LargeInteger)value;
        }

        /// <summary>
        /// Schoolbook multiplication: each word of the left operand times each word of the right is
        /// added into tempMon at position i + j together with the running carry. The ulong sum
        /// cannot overflow, because for uint words (2^32-1)^2 + 2(2^32-1) = 2^64-1. The result is
        /// negated when the operands' IsPositive flags differed before normalization.
        /// </summary>
        public static LargeInteger op_Multiply(object left, object right)
        {
            if (IsSameReference(left, null))
            {
                throw new ArgumentNullException(w.StringTable.GetString(1384));
            }
            if (IsSameReference(right, null))
            {
                throw new ArgumentNullException(w.StringTable.GetString(1404));
            }
            // Flags are read before normalization, because NormalizeObject may replace the
            // operands with negated values.
            bool leftSign = IsPositiveObject(left);
            bool rightSign = IsPositiveObject(right);
            left = NormalizeObject(left);
            right = NormalizeObject(right);
            BigNumber leftData = ((LargeInteger)left).data;
            BigNumber rightData = ((LargeInteger)right).data;
            BigNumber tempMon = new BigNumber(GetDigitCount(leftData) + GetDigitCount(rightData));
            // Setting the word count to the full capacity, the sum of the operand word counts,
            // lets the loop add into any position; the private constructor trims leading zero
            // words later.
            SetDigitCount(tempMon, GetCapacity(tempMon));
            for (int i = 0; i < GetDigitCount(leftData); i++)
            {
                ulong carry = 0UL;
                int target = i;
                for (int j = 0; j < GetDigitCount(rightData); j++)
                {
                    ulong product = (ulong)GetWord(leftData, i) * (ulong)GetWord(rightData, j) + GetWord(tempMon, target) + carry;
                    SetWord(tempMon, target, (uint)(product & BigNumber.WordMask));
                    carry = product >> GetShiftBits();
                    target++;
                }
                // No earlier row reached this word, so the carry is stored directly rather than
                // added.
                if (carry != 0UL)
                {
                    SetWord(tempMon, i + GetDigitCount(rightData), (uint)carry);
                }
            }
            LargeInteger result = new LargeInteger(tempMon);
            if (leftSign != rightSign)
            {
                return (LargeInteger)NegateObject(result);
            }
            return result;
        }

        /// <summary>
        /// Truncating division. A divisor for which IsNegativeObject is true throws
        /// DivideByZeroException, and a normalized dividend below the normalized divisor gives 0.
        /// Otherwise DivideWithRemainder produces the quotient, which is negated when the operands'
        /// IsPositive flags differ.
        /// </summary>
        public static LargeInteger op_Division(object left, object right)
        {
            if (left == null)
            {
                throw new ArgumentNullException(w.StringTable.GetString(1426));
            }
            if (right == null)
            {
                throw new ArgumentNullException(w.StringTable.GetString(1446));
            }
            if (IsNegativeObject(right))
            {
                throw new DivideByZeroException();
            }
            bool rightSign = IsPositiveObject(right);
            bool leftSign = IsPositiveObject(left);
            left = NormalizeObject(left);
            right = NormalizeObject(right);
            if (IsLess(left, right))
            {
                return new LargeInteger(0L);
            }
            LargeInteger quotient;
            LargeInteger remainder;
            DivideWithRemainder(left, right, out quotient, out remainder);
            if (leftSign != rightSign)
            {
                return (LargeInteger)NegateObject(quotient);
            }
            return quotient;
        }

        /// <summary>
        /// Dispatches on the divisor's word count: a one-word divisor uses simple long division,
        /// and longer divisors use the normalized multi-word algorithm. A dividend for which
        /// IsNegativeObject is true gives two default LargeIntegers.
        /// </summary>
        private static void DivideWithRemainder(object dividend, object divisor, out LargeInteger quotient, out LargeInteger remainder)
        {
            if (IsNegativeObject(dividend))
            {
                quotient = new LargeInteger();
                remainder = new LargeInteger();
                return;
            }
            if (GetDigitCount(((LargeInteger)divisor).data) == 1)
            {
                DivideSingleWord(dividend, divisor, out quotient, out remainder);
                return;
            }
            DivideMultiWord(dividend, divisor, out quotient, out remainder);
        }

        /// <summary>
        /// Knuth-style long division. The divisor is shifted left until its top word has SignBit
        /// set, and the dividend copy, one word longer, is shifted by the same amount. Each
        /// quotient word is then estimated from the top two remainder words divided by the top
        /// divisor word. The estimate is refined against the second divisor word and checked by
        /// multiplying and subtracting over a window of divisor length + 1 words; at the end the
        /// remainder is shifted back right.
        /// </summary>
        private static void DivideMultiWord(object dividend, object divisor, out LargeInteger quotient, out LargeInteger remainder)
        {
            if (IsNegativeObject(divisor))
            {
                throw new DivideByZeroException();
            }
            uint topWord = GetWord(((LargeInteger)divisor).data, GetDigitCount(((LargeInteger)divisor).data) - 1);
            int shift = 0;
            // Counts leading zero bits of the divisor's top word; for 0x00F00000 with 32-bit words
            // the shift is 8.
            for (uint mask = BigNumber.SignBit; mask != 0u && (topWord & mask) == 0u; mask >>= 1)
            {
                shift++;
            }
            int dividendLength = GetDigitCount(((LargeInteger)dividend).data) + 1;
            uint[] remainderWords = new uint[dividendLength];
            CopyWords(((LargeInteger)dividend).data, remainderWords, 0, GetDigitCount(((LargeInteger)dividend).data));
            // Applies the same normalization shift to the dividend copy in remainderWords.
            CountBits(remainderWords, shift);
            divisor = ShiftLeft(divisor, shift);
            BigNumber divisorData = ((LargeInteger)divisor).data;
            ulong firstDivisorWord = GetWord(divisorData, GetDigitCount(divisorData) - 1);
            ulong secondDivisorWord = GetDigitCount(divisorData) < 2 ? 0u : GetWord(divisorData, GetDigitCount(divisorData) - 2);
            int windowLength = GetDigitCount(divisorData) + 1;
            BigNumber window = new BigNumber(windowLength, windowLength);
            uint[] quotientWords = new uint[GetCapacity(((LargeInteger)dividend).data) + 1];
            int quotientCount = 0;
            ulong wordBase = 1UL << GetShiftBits();
            // Number of quotient words to produce, one for each window position from the highest
            // remainder word down.
            int steps = dividendLength - GetDigitCount(divisorData);
            int position = dividendLength - 1;
            while (steps > 0)
            {
                // Because the divisor is normalized, this two-word estimate is never below the
                // true quotient word and, by Knuth's analysis, is at most 2 above it.
                ulong dividendPart = ((ulong)remainderWords[position] << GetShiftBits()) + remainderWords[position - 1];
                ulong estimate = dividendPart / firstDivisorWord;
                ulong estimateRemainder = dividendPart % firstDivisorWord;
                // Decrements the estimate, growing its remainder by the top divisor word, while
                // the estimate equals the word base or estimate * second divisor word exceeds the
                // remainder joined with the next lower remainder word. It stops once that
                // remainder reaches the base, because the test can no longer fail.
                while (position >= 2)
                {
                    if (estimate != wordBase && estimate * secondDivisorWord <= (estimateRemainder << GetShiftBits()) + remainderWords[position - 2])
                    {
                        break;
                    }
                    estimate--;
                    estimateRemainder += firstDivisorWord;
                    if (estimateRemainder >= wordBase)
                    {
                        break;
                    }
                }
                // The window holds the divisor length + 1 remainder words ending at position, with
                // the highest remainder word at the window's top index.
                for (int index = 0; index < windowLength; index++)
                {
                    SetWord(window, windowLength - index - 1, remainderWords[position - index]);
                }
                LargeInteger windowValue = new LargeInteger(window);
                LargeInteger product = (LargeInteger)Multiply(divisor, FromLong((long)estimate));
                // Any overshoot left after refinement is removed by subtracting the divisor until
                // the product fits within the window.
                while (IsGreater(product, windowValue))
                {
                    estimate--;
                    product = (LargeInteger)Subtract(product, divisor);
                }
                product = (LargeInteger)Subtract(windowValue, product);
                // The difference replaces the window's words in remainderWords, top word first,
                // ready for the next position.
                for (int index = 0; index < windowLength; index++)
                {
                    remainderWords[position - index] = GetWord(product.data, GetDigitCount(divisorData) - index);
                }
                // Quotient words are produced most significant first and reversed after the loop.
                quotientWords[quotientCount++] = (uint)estimate;
                steps--;
                position--;
            }
            ReverseRange(quotientWords, 0, quotientCount);
            quotient = new LargeInteger(new BigNumber(quotientWords));
            // Undoes the normalization shift; the returned count becomes the remainder's word
            // count.
            int remainderLength = CompareWords(remainderWords, shift);
            BigNumber remainderData = new BigNumber(remainderLength, remainderLength);
            // Copies the unshifted remainder words into remainderData.
            MultiplyInto(remainderData, remainderWords, 0, 0, GetDigitCount(remainderData));
            remainder = new LargeInteger(remainderData);
        }

        /// <summary>
        /// Long division by one word, from the top word down, carrying each partial remainder into
        /// the next two-word step. For dividend words [5, 0] (top first) and divisor 2, the 5 gives
        /// quotient word 2 with remainder 1, then 1 * base + 0 gives base / 2 with remainder 0. The
        /// top step is skipped when the top word is below the divisor, so no leading zero quotient
        /// word is produced.
        /// </summary>
        private static void DivideSingleWord(object dividend, object divisor, out LargeInteger quotient, out LargeInteger remainder)
        {
            if (IsNegativeObject(divisor))
            {
                throw new DivideByZeroException();
            }
            BigNumber remainderData = new BigNumber(((LargeInteger)dividend).data);
            Normalize(remainderData);
            int position = GetDigitCount(remainderData) - 1;
            ulong divisorWord = GetWord(((LargeInteger)divisor).data, 0);
            ulong current = GetWord(remainderData, position);
            // Sized by the dividend's capacity, which is enough for one quotient word per dividend
            // word; the copied dividend words are overwritten from index 0 as quotient words are
            // produced.
            uint[] quotientWords = new uint[GetCapacity(((LargeInteger)dividend).data)];
            CopyWords(((LargeInteger)dividend).data, quotientWords, 0, quotientWords.Length);
            int quotientCount = 0;
            if (current >= divisorWord)
            {
                quotientWords[quotientCount++] = (uint)(current / divisorWord);
                SetWord(remainderData, position, (uint)(current % divisorWord));
            }
            position--;
            while (position >= 0)
            {
                current = ((ulong)GetWord(remainderData, position + 1) << GetShiftBits()) + GetWord(remainderData, position);
                quotientWords[quotientCount++] = (uint)(current / divisorWord);
                // Clearing the upper word leaves only the partial remainder in the lower word, so
                // after the last step word 0 holds the full remainder.
                SetWord(remainderData, position + 1, 0u);
                SetWord(remainderData, position--, (uint)(current % divisorWord));
            }
            remainder = new LargeInteger(remainderData);
            // quotientWords holds the quotient most significant first; it is copied in reverse so
            // that word 0 is the lowest.
            BigNumber quotientData = new BigNumber(quotientCount + 1, quotientCount);
            int target = 0;
            for (int index = GetDigitCount(quotientData) - 1; index >= 0; index--)
            {
                SetWord(quotientData, target, quotientWords[index]);
                target++;
            }
            quotient = new LargeInteger(quotientData);
        }

        /// <summary>
        /// Remainder whose sign follows only the left operand's IsPositive flag. If the normalized
        /// left is below the normalized right, left itself is the remainder; otherwise
        /// DivideWithRemainder's remainder is used. In both cases the result is negated when the
        /// left flag was set, and a divisor for which IsNegativeObject holds raises
        /// DivideByZeroException.
        /// </summary>
        public static LargeInteger op_Modulus(object left, object right)
        {
            if (left == null)
            {
                throw new ArgumentNullException(w.StringTable.GetString(1468));
            }
            if (right == null)
            {
                throw new ArgumentNullException(w.StringTable.GetString(1488));
            }
            if (IsNegativeObject(right))
            {
                throw new DivideByZeroException();
            }
            bool leftSign = IsPositiveObject(left);
            left = NormalizeObject(left);
            right = NormalizeObject(right);
            if (IsLess(left, right))
            {
                return leftSign ? (LargeInteger)NegateObject(left) : (LargeInteger)left;
            }
            LargeInteger quotient;
            LargeInteger remainder;
            DivideWithRemainder(left, right, out quotient, out remainder);
            if (leftSign)
            {
                return (LargeInteger)NegateObject(remainder);
            }
            return remainder;
        }

        /// <summary>
        /// Works on a BigNumber made from the operand's data; ShiftWordsLeft calls
        /// BigNumber.ResizeWords with the shift, and its return value becomes the new word count.
        /// DivideMultiWord uses this to apply the normalization shift to the divisor.
        /// </summary>
        public static LargeInteger op_LeftShift(object bigInt, int shift)
        {
            if (bigInt == null)
            {
                throw new ArgumentNullException(w.StringTable.GetString(1510));
            }
            BigNumber leftTemp = new BigNumber(((LargeInteger)bigInt).data);
            SetDigitCount(leftTemp, ShiftWordsLeft(leftTemp, shift));
            return new LargeInteger(leftTemp);
        }

        /// <summary>
        /// Orders values by the IsPositive flag first, so a value without the flag is greater than
        /// one with it, then by word count, then word by word from the top. Equal values give
        /// false. Comparing word counts relies on both values being trimmed, which the private
        /// constructor does for results.
        /// </summary>
        public static bool op_GreaterThan(object v, object w)
        {
            if (IsSameReference(v, null))
            {
                // global:: is needed because the parameter named w hides the outer w inside this
                // method.
                throw new ArgumentNullException(global::w.StringTable.GetString(1530));
            }
            if (IsSameReference(w, null))
            {
                throw new ArgumentNullException(global::w.StringTable.GetString(1550));
            }
            if (IsPositiveObject(v) != IsPositiveObject(w))
            {
                return IsPositiveObject(w);
            }
            if (GetDigitCount(((LargeInteger)v).data) != GetDigitCount(((LargeInteger)w).data))
            {
                return GetDigitCount(((LargeInteger)v).data) > GetDigitCount(((LargeInteger)w).data);
            }
            for (int index = GetDigitCount(((LargeInteger)v).data) - 1; index >= 0; index--)
            {
                if (GetWord(((LargeInteger)v).data, index) != GetWord(((LargeInteger)w).data, index))
                {
                    return GetWord(((LargeInteger)v).data, index) > GetWord(((LargeInteger)w).data, index);
                }
            }
            return false;
        }

        /// <summary>
        /// Mirror of op_GreaterThan with every test reversed: a value with the IsPositive flag is
        /// less than one without it, and equal values also give false here.
        /// </summary>
        public static bool op_LessThan(object v, object w)
        {
            if (IsSameReference(v, null))
            {
                throw new ArgumentNullException(global::w.StringTable.GetString(1572));
            }
            if (IsSameReference(w, null))
            {
                throw new ArgumentNullException(global::w.StringTable.GetString(1592));
            }
            if (IsPositiveObject(v) != IsPositiveObject(w))
            {
                return IsPositiveObject(v);
            }
            if (GetDigitCount(((LargeInteger)v).data) != GetDigitCount(((LargeInteger)w).data))
            {
                return GetDigitCount(((LargeInteger)v).data) < GetDigitCount(((LargeInteger)w).data);
            }
            for (int index = GetDigitCount(((LargeInteger)v).data) - 1; index >= 0; index--)
            {
                if (GetWord(((LargeInteger)v).data, index) != GetWord(((LargeInteger)w).data, index))
                {
                    return GetWord(((LargeInteger)v).data, index) < GetWord(((LargeInteger)w).data, index);
                }
            }
            return false;
        }

        /// <summary>
        /// Compares word counts and then every word without reading any sign flag, so equality
        /// comes down to identical stored words.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (IsSameReference(obj, null))
            {
                return false;
            }
            if (IsSameReference(this, obj))
            {
                return true;
            }
            LargeInteger other = obj as LargeInteger;
            if (IsSameReference(other, null))
            {
                return false;
            }
            if (GetDigitCount(this.data) != GetDigitCount(other.data))
            {
                return false;
            }
            for (int index = 0; index < GetDigitCount(this.data); index++)
            {
                if (GetWord(this.data, index) != GetWord(other.data, index))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            return this.data.GetHashCode();
        }

        public override string ToString()
        {
            return this.ToRadixString(10);
        }

        /// <summary>
        /// Radix must be 2 to 36. A value for which IsNegative() is true returns one fixed table
        /// string. Otherwise the normalized value is divided by radix repeatedly, and each
        /// remainder picks a character from a table string that is inserted at the front; 31 in
        /// radix 16 yields the characters at indices 1 then 15. Only for radix 10 does a set
        /// IsPositive flag add a table string in front.
        /// </summary>
        public string ToRadixString(int radix)
        {
            if (radix < 2)
            {
                throw new ArgumentOutOfRangeException(w.StringTable.GetString(1614));
            }
            if (radix > 36)
            {
                throw new ArgumentOutOfRangeException(w.StringTable.GetString(1614));
            }
            if (this.IsNegative())
            {
                return w.StringTable.GetString(1628);
            }
            bool negative = IsPositiveObject(this);
            LargeInteger a = (LargeInteger)NormalizeObject(this);
            LargeInteger biRadix = new LargeInteger((long)radix);
            ArrayList charArray = new ArrayList();
            // Stops once a holds a single zero word.
            while (GetDigitCount(a.data) > 1 || (GetDigitCount(a.data) == 1 && GetWord(a.data, 0) != 0u))
            {
                LargeInteger quotient;
                LargeInteger remainder;
                DivideWithRemainder(a, biRadix, out quotient, out remainder);
                InsertItem(charArray, 0, CharAt(w.StringTable.GetString(1634), (int)GetWord(remainder.data, 0)));
                a = quotient;
            }
            string result = new string((char[])ToTypedArray(charArray, typeof(char)));
            if (radix == 10 && negative)
            {
                return (string)ConcatText(w.StringTable.GetString(1710), result);
            }
            return result;
        }

        /// <summary>
        /// Writes words most significant first: the top word uses one table format, and each lower
        /// word uses a format whose middle part is 2 * GetWordBits(), twice BytesPerWord.
        /// </summary>
        public string ToHexString()
        {
            StringBuilder sb = new StringBuilder();
            AppendFormatted(sb, w.StringTable.GetString(1716), GetWord(this.data, GetDigitCount(this.data) - 1));
            string format = (string)JoinText(w.StringTable.GetString(1730), 2 * GetWordBits(), w.StringTable.GetString(1742));
            for (int index = GetDigitCount(this.data) - 2; index >= 0; index--)
            {
                AppendFormatted(sb, format, GetWord(this.data, index));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses the value's ToString text with int.Parse under the current culture, so a
        /// LargeInteger passes through its decimal form; values beyond int range raise
        /// OverflowException.
        /// </summary>
        public static int ParseInt(object value)
        {
            if (IsSameReference(value, null))
            {
                throw new ArgumentNullException(w.StringTable.GetString(1748));
            }
            return ParseInteger(value.ToString(), NumberStyles.Integer, GetCulture());
        }

        /// <summary>
        /// Every constructor, and the static constructor, calls this before anything else.
        /// </summary>
        internal static void EnsureInitialized()
        {
            x.Bootstrapper.Execute();
        }

        internal static int StringLength(object value)
        {
            return ((string)value).Length;
        }

        internal static uint GetWord(object value, int index)
        {
            return ((BigNumber)value).GetWord(index);
        }

        /// <summary>
        /// Boxes an int as a LargeInteger through the implicit conversion; FormatGuid and
        /// ParseGuidText pass alphabetLength and single digits to the object-typed operators this
        /// way.
        /// </summary>
        internal static object BoxInt(int value)
        {
            return (LargeInteger)value;
        }

        internal static object Remainder(object left, object right)
        {
            return op_Modulus(left, right);
        }

        internal static object AppendChar(object builder, char value)
        {
            return ((StringBuilder)builder).Append(value);
        }

        internal static int ParseValue(object value)
        {
            return ParseInt(value);
        }

        internal static char CharAt(object text, int index)
        {
            return ((string)text)[index];
        }

        internal static object Subtract(object left, object right)
        {
            return op_Subtraction(left, right);
        }

        internal static object Divide(object left, object right)
        {
            return op_Division(left, right);
        }

        internal static object Add(object left, object right)
        {
            return op_Addition(left, right);
        }

        internal static bool IsGreater(object left, object right)
        {
            return op_GreaterThan(left, right);
        }

        internal static bool IsNegativeObject(object value)
        {
            return ((LargeInteger)value).IsNegative();
        }

        /// <summary>
        /// Random.Next returns a value from minValue up to, but not including, maxValue.
        /// </summary>
        internal static int RandomNext(object random, int minValue, int maxValue)
        {
            return ((Random)random).Next(minValue, maxValue);
        }

        internal static int CheckDigitOfObject(object text)
        {
            return CheckDigitOf(text);
        }

        internal static bool IsEmptyString(object text)
        {
            return string.IsNullOrEmpty((string)text);
        }

        internal static bool IsDigitAt(object text, int index)
        {
            return char.IsDigit((string)text, index);
        }

        internal static int ComputeCheckDigitRange(object text, int start, int end)
        {
            return ComputeCheckDigit(text, start, end);
        }

        internal static bool IsSpaceChar(char value)
        {
            return char.IsWhiteSpace(value);
        }

        internal static bool IsDigitChar(char value)
        {
            return char.IsDigit(value);
        }

        internal static char ToUpperChar(char value)
        {
            return char.ToUpperInvariant(value);
        }

        internal static Guid ParseGuid(object text, Guid defaultValue)
        {
            return ParseGuidText(text, defaultValue);
        }

        internal static bool NotEqualGuid(Guid left, Guid right)
        {
            return left != right;
        }

        internal static object ReplaceText(object text, object oldValue, object newValue)
        {
            return ((string)text).Replace((string)oldValue, (string)newValue);
        }

        internal static int CharDigitValue(char value)
        {
            return IndexOfKeyChar(value);
        }

        internal static object Multiply(object left, object right)
        {
            return op_Multiply(left, right);
        }

        internal static object UintToBytes(uint value)
        {
            return BitConverter.GetBytes(value);
        }

        internal static int GetDigitCount(object value)
        {
            return ((BigNumber)value).GetWordCount();
        }

        /// <summary>
        /// Returns BigNumber.BytesPerWord; the long and ulong constructors divide 8 by it, and
        /// ToHexString doubles it.
        /// </summary>
        internal static int GetWordBits()
        {
            return BigNumber.BytesPerWord();
        }

        internal static void SetWord(object value, int index, uint word)
        {
            ((BigNumber)value).SetWord(index, word);
        }

        /// <summary>
        /// Returns BigNumber.BitsPerWord, the shift used for carries and for joining two words into
        /// one ulong.
        /// </summary>
        internal static int GetShiftBits()
        {
            return BigNumber.BitsPerWord();
        }

        internal static void SetDigitCount(object value, int count)
        {
            ((BigNumber)value).SetWordCount(count);
        }

        internal static int GetCapacity(object value)
        {
            return ((BigNumber)value).GetCapacity();
        }

        internal static void Normalize(object value)
        {
            ((BigNumber)value).TrimLeadingZeros();
        }

        /// <summary>
        /// The current culture is used by ParseString's uppercasing and by ParseInt.
        /// </summary>
        internal static object GetCulture()
        {
            return CultureInfo.CurrentCulture;
        }

        internal static object ToUpperWith(object text, object culture)
        {
            return ((string)text).ToUpper((CultureInfo)culture);
        }

        internal static object TrimText(object text)
        {
            return ((string)text).Trim();
        }

        internal static object NegateObject(object value)
        {
            return op_UnaryNegation(value);
        }

        /// <summary>
        /// Returns BigNumber.HasSignBit, the flag that IsPositive and IsPositiveObject report.
        /// </summary>
        internal static bool IsPositiveDigits(object value)
        {
            return ((BigNumber)value).HasSignBit();
        }

        /// <summary>
        /// Returns BigNumber.IsZero, the result that IsNegative and IsNegativeObject report,
        /// including in the DivideByZeroException guards.
        /// </summary>
        internal static bool IsNegativeDigits(object value)
        {
            return ((BigNumber)value).IsZero();
        }

        internal static int MaxInt(int left, int right)
        {
            return Math.Max(left, right);
        }

        internal static bool IsSameReference(object left, object right)
        {
            return object.ReferenceEquals(left, right);
        }

        internal static bool IsPositiveObject(object value)
        {
            return ((LargeInteger)value).IsPositive();
        }

        internal static object NormalizeObject(object value)
        {
            return ToLargeInteger(value);
        }

        internal static bool IsLess(object left, object right)
        {
            return op_LessThan(left, right);
        }

        internal static void CopyWords(object value, object target, int start, int count)
        {
            ((BigNumber)value).CopyToArray((uint[])target, start, count);
        }

        internal static int CountBits(object words, int shift)
        {
            return BigNumber.ShiftLeftWords(words, shift);
        }

        internal static object ShiftLeft(object value, int shift)
        {
            return op_LeftShift(value, shift);
        }

        internal static object FromLong(long value)
        {
            return (LargeInteger)value;
        }

        internal static void ReverseRange(object array, int index, int length)
        {
            Array.Reverse((Array)array, index, length);
        }

        internal static int CompareWords(object words, int shift)
        {
            return BigNumber.ShiftRightWords(words, shift);
        }

        internal static void MultiplyInto(object value, object source, int sourceIndex, int targetIndex, int count)
        {
            ((BigNumber)value).CopyFromArray((uint[])source, sourceIndex, targetIndex, count);
        }

        internal static int ShiftWordsLeft(object value, int shift)
        {
            return ((BigNumber)value).ResizeWords(shift);
        }

        internal static void InsertItem(object list, int index, object item)
        {
            ((ArrayList)list).Insert(index, item);
        }

        internal static object ToTypedArray(object list, Type type)
        {
            return ((ArrayList)list).ToArray(type);
        }

        internal static object ConcatText(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }

        internal static object AppendFormatted(object builder, object format, object value)
        {
            return ((StringBuilder)builder).AppendFormat((string)format, value);
        }

        /// <summary>
        /// string.Concat over objects calls ToString on the middle int, producing ToHexString's
        /// lower-word format.
        /// </summary>
        internal static object JoinText(object first, object second, object third)
        {
            return string.Concat(first, second, third);
        }

        internal static int ParseInteger(object text, NumberStyles styles, object provider)
        {
            return int.Parse((string)text, styles, (IFormatProvider)provider);
        }
    }
}
