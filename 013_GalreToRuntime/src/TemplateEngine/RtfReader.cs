using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GalreTo.Runtime.TemplateEngine
{
    public class RtfReader
    {
        /// <summary>
        /// ControlWordName collects letters after a backslash. ControlWordDelimiter collects the
        /// numeric parameter that follows a digit or minus sign. Text accumulates a text run.
        /// Nowhere sits between tokens.
        /// </summary>
        enum RtfParseState
        {
            ControlWordName = 0,
            ControlWordDelimiter,
            ControlSymbol,
            Text,
            Nowhere
        }

        public RtfReader(TextReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            this.Reader = reader;
        }

        public TextReader Reader { get; private set; }
        /// <summary>
        /// When true, Read also emits RtfCharacters carrying group braces, bare line breaks and the
        /// space that ends a control word, so a consumer such as RtfTextReader sees them as well.
        /// </summary>
        public Boolean ReadRtfCharacters { get; set; }
        /// <summary>
        /// When true, Read emits an RtfGroup with a positive level on each '{' and a negative level
        /// on each '}'; ExtractText depends on these markers to follow nesting depth.
        /// </summary>
        public Boolean ReadRtfGroups { get; set; }

        internal static Boolean IsAlpha(Char c)
        {
            return (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z');
        }
        private static Boolean IsNumeric(Char c)
        {
            return (c >= '0' && c <= '9');
        }
        private static Boolean IsAlphaNumeric(Char c)
        {
            return IsAlpha(c) || IsNumeric(c);
        }
        internal static Boolean IsRtfSpec(Char c)
        {
            switch (c)
            {
                case '{':
                case '}':
                case '\\':
                    return true;
            }
            return false;
        }
        internal static Boolean IsCrLf(Char c)
        {
            return c == '\n' || c == '\r';
        }

        /// <summary>
        /// Read creates every token through these factory hooks, so a subclass can override them to
        /// produce derived token types.
        /// </summary>
        protected virtual RtfCharacters NewRtfCharacters(String chars)
        {
            return new RtfCharacters(chars);
        }
        protected virtual RtfControlSymbol NewRtfControlSymbol(Char symbol)
        {
            return new RtfControlSymbol(symbol);
        }
        protected virtual RtfControlWord NewRtfControlWord(String name)
        {
            return new RtfControlWord(name);
        }
        protected virtual RtfGroup NewRtfGroup(Int32 level)
        {
            return new RtfGroup(level);
        }
        protected virtual RtfText NewRtfText(String text)
        {
            return new RtfText(text);
        }

        /// <summary>
        /// Tokens are produced lazily, and nothing is read from Reader until the caller enumerates.
        /// A second enumeration starts again with empty buffers from wherever the reader stopped.
        /// </summary>
        public IEnumerable<RtfObject> Read()
        {
            // controlWord holds the name and parameter of the word being read. text holds the
            // current text run with escapes kept raw. chars holds structural characters waiting to
            // be reported while ReadRtfCharacters is on.
            StringBuilder controlWord = new StringBuilder();
            StringBuilder text = new StringBuilder();
            StringBuilder chars = new StringBuilder();

            // The stack is pushed only while the state is Nowhere. Its depth therefore counts the
            // open groups and supplies the group level.
            Stack<RtfParseState> stack = new Stack<RtfParseState>();
            RtfParseState state = RtfParseState.Nowhere;

            // One-character pushback, where -1 means empty. A character that ends a token is
            // stored here, and the next iteration uses it instead of reading from Reader, so
            // Nowhere handles it as the start of the next token.
            Int32 prev = -1;
            while (true)
            {
                Char c;
                if (prev < 0)
                {
                    Int32 i = this.Reader.Read();
                    // At end of input, a partly built control word, text run and pending raw
                    // characters are flushed in that order. This way the last token is not lost
                    // when no delimiter follows it.
                    if (i < 0)
                    {
                        // end of file
                        String s = controlWord.ToString();
                        if (!String.IsNullOrEmpty(s))
                        {
                            yield return this.NewRtfControlWord(s);
                        }

                        s = text.ToString();
                        if (!String.IsNullOrEmpty(s))
                        {
                            yield return this.NewRtfText(s);
                        }

                        if (chars.Length > 0)
                        {
                            yield return NewRtfCharacters(chars.ToString());
                        }
                        break;
                    }
                    c = (Char)i;
                }
                else
                {
                    c = (Char)prev;
                    prev = -1;
                }

                switch (state)
                {
                    case RtfParseState.Nowhere:
                        #region RtfReaderState.Nowhere
                        if (c == '{')
                        {
                            // yield new RtfGroup
                            if (this.ReadRtfGroups)
                            {
                                // The level is the depth after opening, so the outermost '{'
                                // yields 1. The '}' that closes it yields -1, because after the
                                // pop the stack count is 0, plus one, negated.
                                yield return this.NewRtfGroup(stack.Count + 1);
                            }

                            // push the current state on stack
                            stack.Push(state);

                            if (this.ReadRtfCharacters)
                            {
                                // yield new RtfCharacter
                                chars.Append(c);
                            }
                            continue;
                        }
                        else if (c == '}')
                        {
                            // pop the last state from the stack
                            state = stack.Count > 0 ? stack.Pop() : RtfParseState.Nowhere;

                            if (this.ReadRtfGroups)
                            {
                                // yield new RtfGroup
                                yield return this.NewRtfGroup(-(stack.Count + 1));
                            }

                            if (this.ReadRtfCharacters)
                            {
                                // yield new RtfCharacter
                                chars.Append(c);
                            }
                            continue;
                        }
                        else if (c == '\\')
                        {
                            // An escaped brace, an escaped backslash or \'hh is kept raw in the
                            // text buffer and starts a text run. Any other backslash begins a
                            // control word or symbol.
                            if (this.AppendEscapedText(text))
                            {
                                // change state to text
                                state = RtfParseState.Text;
                                continue;
                            }

                            // change state to control word name
                            state = RtfParseState.ControlWordName;
                            continue;
                        }
                        else if (!IsCrLf(c))
                        {
                            // change state to text
                            state = RtfParseState.Text;
                            text.Append(c);
                            continue;
                        }
                        else
                        {
                            if (this.ReadRtfCharacters)
                            {
                                // yield new RtfCharacter
                                chars.Append(c);
                            }
                            continue;
                        }
                        #endregion
                    case RtfParseState.ControlWordName:
                        #region RtfReaderState.ControlWordName
                        if (IsAlpha(c))
                        {
                            controlWord.Append(c);
                            continue;
                        }
                        else if (c == '-' || IsNumeric(c))
                        {
                            controlWord.Append(c);
                            state = RtfParseState.ControlWordDelimiter;
                            continue;
                        }
                        else
                        {
                            if (chars.Length > 0)
                            {
                                yield return NewRtfCharacters(chars.ToString());
                                chars.Length = 0;
                            }

                            // A single space is the delimiter of a control word and is consumed.
                            // It is reported only as a raw character.
                            if (c == ' ')
                            {
                                yield return this.NewRtfControlWord(controlWord.ToString());
                                controlWord.Length = 0;
                                state = RtfParseState.Nowhere;

                                if (this.ReadRtfCharacters)
                                {
                                    yield return NewRtfCharacters(" ");
                                }
                                continue;
                            }
                            else if (IsRtfSpec(c))
                            {
                                yield return this.NewRtfControlWord(controlWord.ToString());
                                controlWord.Length = 0;
                                state = RtfParseState.Nowhere;
                                prev = c;
                                continue;
                            }
                            else if (IsCrLf(c))
                            {
                                // A backslash followed directly by CR or LF yields a control word
                                // named by that line-break character, which ExtractText treats
                                // like \par. The line break itself is then pushed back.
                                if (controlWord.Length == 0)
                                {
                                    controlWord.Append(c);
                                }

                                yield return this.NewRtfControlWord(controlWord.ToString());
                                controlWord.Length = 0;
                                state = RtfParseState.Nowhere;
                                prev = c;
                                continue;
                            }
                            else
                            {
                                // If no letters were collected, the character forms a control
                                // symbol such as \~ or \* and is consumed. Otherwise the word ends
                                // and the character is pushed back.
                                if (controlWord.Length == 0)
                                {
                                    yield return this.NewRtfControlSymbol(c);
                                    controlWord.Length = 0;
                                    state = RtfParseState.Nowhere;
                                    continue;
                                }
                                else
                                {
                                    yield return this.NewRtfControlWord(controlWord.ToString());
                                    controlWord.Length = 0;
                                    state = RtfParseState.Nowhere;
                                    prev = c;
                                    continue;
                                }
                            }
                        }
                        #endregion
                    case RtfParseState.ControlWordDelimiter:
                        #region RtfReaderState.ControlWordDelimiter
                        // Further digits extend the parameter. The first non-digit ends the word:
                        // a space is swallowed, and anything else is pushed back.
                        if (IsNumeric(c))
                        {
                            controlWord.Append(c);
                            continue;
                        }
                        else
                        {
                            if (chars.Length > 0)
                            {
                                yield return NewRtfCharacters(chars.ToString());
                                chars.Length = 0;
                            }

                            if (c == ' ')
                            {
                                yield return this.NewRtfControlWord(controlWord.ToString());
                                state = RtfParseState.Nowhere;
                                controlWord.Length = 0;

                                if (this.ReadRtfCharacters)
                                {
                                    yield return this.NewRtfCharacters(" ");
                                }

                                continue;
                            }
                            else
                            {
                                yield return this.NewRtfControlWord(controlWord.ToString());
                                controlWord.Length = 0;
                                state = RtfParseState.Nowhere;
                                prev = c;
                                continue;
                            }
                        }
                        #endregion
                    case RtfParseState.Text:
                        #region RtfReaderState.Text
                        // Inside a run, escaped specials and \'hh stay in the text. A backslash
                        // that starts a control word, or a bare brace, ends the run and is pushed
                        // back for Nowhere.
                        if (c == '\\')
                        {
                            if (this.AppendEscapedText(text))
                            {
                                continue;
                            }
                        }

                        if (IsRtfSpec(c))
                        {
                            if (chars.Length > 0)
                            {
                                yield return NewRtfCharacters(chars.ToString());
                                chars.Length = 0;
                            }

                            yield return this.NewRtfText(text.ToString());
                            text.Length = 0;
                            state = RtfParseState.Nowhere;
                            prev = c;
                        }
                        else
                        {
                            text.Append(c);
                        }
                        #endregion
                        break;
                }
            }
        }

        /// <summary>
        /// Looks at the character after a backslash. For \{, \} or \\ it consumes that character
        /// and appends both characters raw. For \' it consumes the quote and the next two
        /// characters, without checking that they are hex, and appends all four. For anything else,
        /// or at end of input, it returns false so the caller reads a control word.
        /// </summary>
        private Boolean AppendEscapedText(StringBuilder text)
        {
            Int32 i = this.Reader.Peek();
            if (i < 0)
            {
                return false;
            }

            Char c = (Char)i;
            if (IsRtfSpec(c))
            {
                this.Reader.Read();
                text.Append('\\');
                text.Append(c);
                return true;
            }
            else if (c == '\'')
            {
                this.Reader.Read();
                i = this.Reader.Read();
                if (i < 0)
                {
                    return false;
                }
                Char c2 = (Char)i;

                i = this.Reader.Read();
                if (i < 0)
                {
                    return false;
                }

                text.Append('\\');
                text.Append('\'');
                text.Append(c2);
                text.Append((Char)i);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The String overloads return without writing, or return null, when the input is null,
        /// whereas the TextReader overloads throw. Every overload ends in the three-argument
        /// TextReader version, where null options means defaults.
        /// </summary>
        public static void ExtractText(String input, TextWriter output)
        {
            if (input == null)
            {
                return;
            }
            using (StringReader sr = new StringReader(input))
            {
                ExtractText(sr, output);
            }
        }
        public static void ExtractText(String input, TextWriter output, RtfExtractTextOptions options)
        {
            if (input == null)
            {
                return;
            }
            using (StringReader sr = new StringReader(input))
            {
                ExtractText(sr, output, options);
            }
        }
        public static String ExtractText(String input)
        {
            if (input == null)
            {
                return null;
            }
            return ExtractText(input, (RtfExtractTextOptions)null);
        }

        public static String ExtractText(String input, RtfExtractTextOptions options)
        {
            if (input == null)
            {
                return null;
            }
            using (StringReader sr = new StringReader(input))
            {
                return ExtractText(sr, options);
            }
        }
        public static String ExtractText(TextReader input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            return ExtractText(input, (RtfExtractTextOptions)null);
        }
        public static String ExtractText(TextReader input, RtfExtractTextOptions options)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            using (StringWriter sw = new StringWriter())
            {
                ExtractText(input, sw, options);
                return sw.ToString();
            }
        }
        public static void ExtractText(TextReader input, TextWriter output)
        {
            ExtractText(input, output, null);
        }
        private static Char? GetUnicodeChar(RtfControlWord word)
        {
            //
            // double-check:
            //  http://www.biblioscape.com/manual/rtfCodes/Unicode.htm
            //
            if (!word.Name.StartsWith("u"))
            {
                return null;
            }
            Int16 u;
            if (!Int16.TryParse(word.Name.Substring(1), out u))
            {
                return null;
            }
            if (u < 0)
            {
                return (Char)(u + 65536);
            }
            return (Char)u;
        }
        /// <summary>
        /// Consumes up to count fallback characters from the start of a raw text run and returns
        /// what follows. Line breaks are not counted. \'hh counts as one character over four
        /// positions, and any other backslash pair as one over two. Because count is decremented in
        /// place, what remains carries into later tokens. Example: "\'e9abc" with count 1 returns
        /// "abc" and leaves count at 0.
        /// </summary>
        private static String SkipFallbackChars(String text, ref Int32 count)
        {
            Int32 pos = 0;
            while (count > 0 && pos < text.Length)
            {
                if (IsCrLf(text[pos]))
                {
                    pos++;
                    continue;
                }
                if (text[pos] == '\\' && pos + 1 < text.Length)
                {
                    pos += text[pos + 1] == '\'' ? 4 : 2;
                }
                else
                {
                    pos++;
                }
                count--;
            }
            return pos < text.Length ? text.Substring(pos) : String.Empty;
        }
        /// <summary>
        /// Moves the enumerator on until a group marker whose depth is at most currentGroupLevel.
        /// Opening markers use their level, and closing ones use -Level - 1, the depth after
        /// closing. Called with the depth just outside the current group, it stops on, and
        /// consumes, the '}' that closes that group, skipping any nested groups.
        /// </summary>
        private static void SkipCurrentGroup(IEnumerator<RtfObject> enumerator, Int32 currentGroupLevel)
        {
            // now if we are in {\*, we skip everything until we find RtfGroup with level <= currentLevel
            while (enumerator.MoveNext())
            {
                RtfGroup group = enumerator.Current as RtfGroup;
                if (group != null)
                {
                    Int32 level;
                    if (group.Level > 0)
                    {
                        level = group.Level;
                    }
                    else
                    {
                        level = (-group.Level) - 1;
                    }
                    if (level <= currentGroupLevel)
                    {
                        break;
                    }
                }
            }
        }
        public static void ExtractText(TextReader input, TextWriter output, RtfExtractTextOptions options)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }
            if (output == null)
            {
                throw new ArgumentNullException("output");
            }
            if (options == null)
            {
                options = new RtfExtractTextOptions();
            }
            RtfReader reader = new RtfReader(input);
            reader.ReadRtfGroups = true;
            var enumerator = reader.Read().GetEnumerator();
            Int32 currentLevel = 0;
            {
                // store all those value in the stack
                Stack<Int32> ucStack = new Stack<Int32>();
                Stack<Int32> ucLevels = new Stack<Int32>();
                // Set when fallback skipping stops on a group marker, so the next pass handles
                // that marker without calling MoveNext again.
                Boolean reprocess = false;
                while (reprocess || enumerator.MoveNext())
                {
                    reprocess = false;
                    Char? unescapedChar = RtfText.GetEscapedChar(enumerator.Current);
                    if (unescapedChar.HasValue)
                    {
                        output.Write(unescapedChar.Value);
                        continue;
                    }

                    RtfControlSymbol symbol = enumerator.Current as RtfControlSymbol;
                    if (symbol != null)
                    {
                        switch (symbol.Symbol)
                        {
                            case "*":
                                // \* marks an ignorable destination, and the rest of its group is
                                // skipped. currentLevel is lowered because the skip consumed the
                                // group's closing marker.
                                SkipCurrentGroup(enumerator, currentLevel - 1);
                                currentLevel--;
                                break;
                        }
                        continue;
                    }

                    RtfControlWord word = enumerator.Current as RtfControlWord;
                    if (word != null)
                    {
                        // \par and a backslash followed by a line break both become
                        // ParReplacement; a null replacement drops them.
                        if (word.Name == "par" || word.Name == "\n" || word.Name == "\r")
                        {
                            if (options.ParReplacement != null)
                            {
                                output.Write(options.ParReplacement);
                            }
                            continue;
                        }

                        // A discarded destination word such as fonttbl skips the rest of its
                        // enclosing group, in the same way as \*.
                        if (options.DiscardedControlWords.IndexOf(word.Name) >= 0)
                        {
                            // now if we are in {\*, we skip everything until we find RtfGroup with level <= currentLevel
                            SkipCurrentGroup(enumerator, currentLevel - 1);
                            currentLevel--;
                            continue;
                        }

                        if (word.Name.StartsWith("uc"))
                        {
                            //  http://msdn.microsoft.com/en-us/library/aakc849k(v=vs.100).aspx
                            Int32 ucValue;
                            if (Int32.TryParse(word.Name.Substring(2), out ucValue))
                            {
                                if (ucLevels.Count > 0 && ucLevels.Peek() == currentLevel)
                                {
                                    ucStack.Pop();
                                    ucLevels.Pop();
                                }
                                ucStack.Push(ucValue);
                                ucLevels.Push(currentLevel);
                            }
                            continue;
                        }

                        if (word.Name.StartsWith("ansicpg"))
                        {
                            if (options.UnescapeEncoding == null)
                            {
                                // 1) define the default encoding
                                options.UnescapeEncoding = word.GetEncoding();
                            }
                            continue;
                        }

                        if (options.UnescapeUnicode)
                        {
                            Char? unicodeChar = GetUnicodeChar(word);
                            if (unicodeChar != null)
                            {
                                //
                                // see http://www.biblioscape.com/manual/rtfCodes/Unicode.htm
                                // (\u[N] is followed by \’hex)
                                //
                                output.Write(unicodeChar);
                                Int32 m;
                                if (ucStack.Count > 0)
                                {
                                    m = ucStack.Peek();
                                }
                                else
                                {
                                    m = 1;
                                }
                                Int32 left = m;
                                while (left > 0 && enumerator.MoveNext())
                                {
                                    RtfText fallback = enumerator.Current as RtfText;
                                    if (fallback != null)
                                    {
                                        String rest = SkipFallbackChars(fallback.Text, ref left);
                                        if (rest.Length > 0)
                                        {
                                            output.Write(RtfText.Unescape(rest, options));
                                        }
                                    }
                                    else if (enumerator.Current is RtfGroup)
                                    {
                                        reprocess = true;
                                        break;
                                    }
                                    else
                                    {
                                        left--;
                                    }
                                }
                            }
                        }
                        continue;
                    }

                    RtfGroup group = enumerator.Current as RtfGroup;
                    if (group != null)
                    {
                        if (group.Level > 0)
                        {
                            currentLevel = group.Level;
                        }
                        else
                        {
                            currentLevel = -group.Level - 1;
                            if (group.Level < 0)
                            {
                                while (ucLevels.Count > 0 && ucLevels.Peek() > currentLevel)
                                {
                                    ucStack.Pop();
                                    ucLevels.Pop();
                                }
                            }
                        }
                        continue;
                    }

                    RtfText text = enumerator.Current as RtfText;
                    if (text != null)
                    {
                        // Plain runs still hold raw escapes, which Unescape decodes according to
                        // options.
                        output.Write(RtfText.Unescape(text.Text, options));
                        continue;
                    }
                }
            }
        }
    }
}
