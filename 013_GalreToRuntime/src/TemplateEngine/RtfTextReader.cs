/*
 * Presents an RTF stream as a TextReader that returns each token's text in turn, including braces,
 * line breaks and delimiter spaces; text runs use their _readerText form. It records which token
 * the last character came from (CurrentObject, CurrentObjectPosition), so callers can ask whether
 * they are inside text or on an escaped symbol. Peek reads one character ahead, parks it in
 * _current, and restores the token state so that the next Read returns it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
namespace GalreTo.Runtime.TemplateEngine
{
    public sealed class RtfTextReader : TextReader
    {
        private IEnumerator<RtfObject> _enumerator;
        /// <summary>
        /// A character taken by Peek but not yet returned by Read. PeekObject is the token it came
        /// from.
        /// </summary>
        private Char? _current;

        public RtfTextReader(TextReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            this.Reader = new RtfReader(reader);
            this.Reader.ReadRtfCharacters = true;
            this.Reader.ReadRtfGroups = false;
            _enumerator = this.Reader.Read().GetEnumerator();
        }

        /// <summary>
        /// A TextReader that is not an RtfTextReader counts as plain text. These helpers then give
        /// true, and GetCurrentEscapedChar gives null.
        /// </summary>
        internal static Boolean PeekIsText(TextReader reader)
        {
            RtfTextReader rr = reader as RtfTextReader;
            if (rr == null)
            {
                return true;
            }
            return rr.PeekObject as RtfText != null;
        }
        internal static Boolean CurrentIsText(TextReader reader)
        {
            RtfTextReader rr = reader as RtfTextReader;
            if (rr == null)
            {
                return true;
            }
            return rr.CurrentObject as RtfText != null;
        }
        internal static Char? GetCurrentEscapedChar(TextReader reader)
        {
            RtfTextReader rr = reader as RtfTextReader;
            if (rr == null)
            {
                return null;
            }
            return RtfText.GetEscapedChar(rr.CurrentObject);
        }

        public Encoding EscapeEncoding { get; private set; }
        public RtfObject PeekObject { get; private set; }
        public RtfObject CurrentObject { get; private set; }
        public Int32 CurrentObjectPosition { get; private set; }
        public RtfReader Reader { get; private set; }

        /// <summary>
        /// Reads the next character without changing the state of the reader or the character source.
        /// </summary>
        public override Int32 Peek()
        {
            if (_current != null)
            {
                return _current.Value;
            }

            // backup current state to avoid messing up
            Int32 position = this.CurrentObjectPosition;
            RtfObject rtfObject = this.CurrentObject;
            Int32 i = this.Read();
            if (i >= 0)
            {
                _current = (Char)i;
                this.PeekObject = this.CurrentObject;
                this.CurrentObject = rtfObject;
                this.CurrentObjectPosition = position;
            }
            return i;
        }
        private static String GetObjectText(RtfObject obj)
        {
            RtfText text = obj as RtfText;
            if (text != null)
            {
                return text._readerText;
            }
            return obj.Text;
        }

        /// <summary>
        /// Abandons the rest of the current token. If Peek had already crossed into a new token,
        /// that token becomes current from its first character, peeked one included. Otherwise the
        /// peeked character is dropped and the next token is fetched.
        /// </summary>
        public void ReadNextObject()
        {
            if (_current != null)
            {
                _current = null;
                if (this.PeekObject != this.CurrentObject)
                {
                    this.CurrentObject = this.PeekObject;
                    this.CurrentObjectPosition = 0;
                    return;
                }
            }
            this.CurrentObject = null;
            this.CurrentObjectPosition = 0;
            if (!_enumerator.MoveNext())
            {
                return;
            }
            this.CurrentObject = _enumerator.Current;
        }
        /// <summary>
        /// Returns the peeked character first. If Peek crossed a boundary, Read moves to that token
        /// with position 1, since index 0 was the peeked character. Otherwise Read continues
        /// through the current token's text and then fetches the next token; a control word that
        /// reports an encoding updates EscapeEncoding.
        /// </summary>
        public override Int32 Read()
        {
            if (_current != null)
            {
                Int32 value = _current.Value;
                if (this.PeekObject != this.CurrentObject)
                {
                    this.CurrentObject = this.PeekObject;
                    this.CurrentObjectPosition = 1;
                }
                else
                {
                    this.CurrentObjectPosition++;
                }
                _current = null;
                return value;
            }

            if (this.CurrentObject != null)
            {
                String text = GetObjectText(this.CurrentObject);
                if (this.CurrentObjectPosition < text.Length)
                {
                    return text[this.CurrentObjectPosition++];
                }

                this.CurrentObject = null;
                this.CurrentObjectPosition = 0;
            }

            if (!_enumerator.MoveNext())
            {
                return -1;
            }

            this.CurrentObject = _enumerator.Current;

            RtfControlWord control = this.CurrentObject as RtfControlWord;
            if (control != null)
            {
                Encoding encoding = control.GetEncoding();
                if (encoding != null)
                {
                    this.EscapeEncoding = encoding;
                }
            }

            return GetObjectText(this.CurrentObject)[this.CurrentObjectPosition++];
        }
    }
}
