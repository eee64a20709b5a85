using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;

namespace GalreTo.Runtime.TemplateEngine
{
    public class RtfText : RtfObject
    {
        private const String _hexaChars = "0123456789ABCDEF";
        /// <summary>
        /// Cache of the fully unescaped text. It is filled on the first UnescapedText read and
        /// cleared whenever Text is set.
        /// </summary>
        private String _unescapedText;

        /// <summary>
        /// Text unescaped with hex and Unicode decoding off, so only escaped braces and backslashes
        /// (and replacements) are resolved. RtfTextReader serves characters from this field.
        /// </summary>
        internal String _readerText;

        public RtfText(String text) : base(text)
        {  
        }

        public virtual String UnescapedText
        {
            get
            {
                if (_unescapedText == null)
                {
                    _unescapedText = Unescape(this.Text);
                }
                return _unescapedText;
            }
        }
        public override String Text
        {
            get
            {
                return base.Text;
            }
            set
            {
                base.Text = value;
                _unescapedText = null;

                RtfExtractTextOptions options = new RtfExtractTextOptions();
                options.UnescapeUnicode = false;
                options.UnescapeHexa = false;
                this._readerText = Unescape(base.Text, options);
            }
        }

        public static void Escape(TextWriter writer, String text)
        {
            Escape(writer, null, text);
        }
        public static void Escape(TextWriter writer, Encoding escapeEncoding, String text)
        {
            //
            // http://www.biblioscape.com/manual/rtfCodes/Unicode.htm
            //

            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (text == null)
            {
                return;
            }
            Boolean hasUc0 = false;
            for (Int32 i = 0; i < text.Length; i++)
            {
                Char c = text[i];
                if (RtfReader.IsRtfSpec(c))
                {
                    // escape
                    writer.Write('\\');
                    writer.Write(c);
                    hasUc0 = false;
                    continue;
                }

                if (c > 255)
                {
                    if (!hasUc0)
                    {
                        // http://www.biblioscape.com/manual/rtfCodes/Unicode.htm
                        writer.Write("\\uc0");
                        hasUc0 = true;
                    }

                    // unicode
                    writer.Write("\\u");
                    Int32 i2 = c;
                    if (i2 > 32767)
                    {
                        i2 -= 65536;
                    }
                    writer.Write(i2);
                    continue;
                }

                // Without an encoding the code unit itself is written as two lowercase hex digits,
                // so 0xE9 gives \'e9. With an encoding, every byte it produces is written as hex,
                // one after another, after a single \'.
                if ((c >= '\x0000' && c < '\x0020') || (c >= '\x0080' && c <= '\x00FF'))
                {
                    hasUc0 = false;
                    writer.Write("\\'");
                    if (escapeEncoding == null)
                    {
                        writer.Write(((Int32)c).ToString("x2"));
                    }
                    else
                    {
                        foreach (Byte bc in escapeEncoding.GetBytes(new Char[] { c }))
                        {
                            writer.Write(bc.ToString("x2"));
                        }
                    }
                    continue;
                }

                hasUc0 = false;
                writer.Write(c);
            }
        }
        public static String Escape(String text)
        {
            if (text == null)
            {
                return null;
            }
            using (StringWriter sw = new StringWriter(new StringBuilder(text.Length)))
            {
                Escape(sw, text);
                return sw.ToString();
            }
        }
        /// <summary>
        /// Returns the character that a formatting-only control word or symbol stands for, such as
        /// \tab or \~. Any other object gives null, so callers can write the character and go on.
        /// </summary>
        public static Char? GetEscapedChar(RtfObject obj)
        {
            RtfControlWord word = obj as RtfControlWord;
            if (word != null)
            {
                switch (word.Name)
                {
                    case "tab":
                        return '\t';
                    case "endash":
                        return '–';
                    case "emdash":
                        return '—';
                    case "enspace":
                    case "emspace":
                        return ' ';
                    case "lquote":
                    case "rquote":
                        return '’';
                    case "ldblquote":
                        return '«';
                    case "rdblquote":
                        return '»';
                    default:
                        return null;
                }
            }

            RtfControlSymbol symbol = obj as RtfControlSymbol;
            if (symbol != null)
            {
                switch (symbol.Symbol)
                {
                    case "~":
                        return ' ';
                    case "-":
                        // \-    optional hyphen.
                        return '-';
                    case "_":
                        // \_    nonbreaking hyphen.
                        return '_';
                    case "|":
                        // \|    formula character; does not work anywhere but in a footnote or annotation.
                        return '|';
                    default:
                        break;
                }
            }

            return null;
        }
        /// <summary>
        /// Parses two hex digits into a byte, and invalid digits give null. Without an encoding the
        /// byte value is used directly as the character code; with one, the byte is decoded on its
        /// own by that encoding.
        /// </summary>
        private static String FromHexa(Char hi, Char lo, Encoding escapeEncoding)
        {
            Byte b;
            if (!Byte.TryParse(hi.ToString() + lo, NumberStyles.HexNumber, null, out b))
            {
                return null;
            }
            if (escapeEncoding == null)
            {
                return ((Char)b).ToString();
            }
            return escapeEncoding.GetString(new Byte[] { b });
        }
        public static String Unescape(String text)
        {
            return Unescape(text, null);
        }
        /// <summary>
        /// Line breaks in the raw text are dropped. With UnescapeSpecial, a backslash before \, {
        /// or } yields that character. With UnescapeHexa, \'hh is decoded. Everything else, other
        /// backslashes included, goes through the ReplacementCharacters map.
        /// </summary>
        public static String Unescape(String text, RtfExtractTextOptions options)
        {
            if (text == null)
            {
                return null;
            }
            if (options == null)
            {
                options = new RtfExtractTextOptions();
            }
            StringBuilder sb = new StringBuilder(text.Length);
            for (Int32 i = 0; i < text.Length; i++)
            {
                Char c = text[i];
                if (RtfReader.IsCrLf(c))
                {
                    continue;
                }

                if (c == '\\')
                {
                    if (i + 1 < text.Length)
                    {
                        if (options.UnescapeSpecial)
                        {
                            Char c2 = text[i + 1];
                            switch (c2)
                            {
                                case '\\':
                                case '{':
                                case '}':
                                    i++;
                                    sb.Append(text[i]);
                                    continue;
                            }
                        }

                        if (options.UnescapeHexa)
                        {
                            if (i + 3 < text.Length)
                            {
                                Char c2 = text[i + 1];
                                if (c2 == '\'')
                                {
                                    String hex = FromHexa(text[i + 2], text[i + 3], options.UnescapeEncoding);
                                    if (hex != null)
                                    {
                                        sb.Append(hex);
                                    }
                                    // All four characters of \'hh are consumed even when FromHexa
                                    // fails, so an invalid sequence leaves no output.
                                    i += 3;
                                    continue;
                                }
                            }
                        }
                    }
                }

                Char cMap;
                if (options.ReplacementCharacters.TryGetValue(c, out cMap))
                {
                    sb.Append(cMap);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
