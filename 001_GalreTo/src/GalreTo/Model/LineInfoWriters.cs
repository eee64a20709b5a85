using System;
using System.IO;
using System.Text;
using System.Xml;

namespace GalreTo.Model
{
    /// <summary>
    /// A stream writer that counts the lines and the position on the current line of what it
    /// writes, so the model file writer can record where each node starts; it indents every new
    /// line it starts by <see cref="TabIndent"/> tabs and <see cref="SpaceIndent"/> spaces, so a
    /// template run in the middle of a line lines its next lines up under its start.
    /// </summary>
    public class LineInfoStreamWriter : StreamWriter
    {
        private bool _lineStart = true;
        private bool _inLeadingTabs = true;

        /// <summary>
        /// Initializes a writer over a stream.
        /// </summary>
        public LineInfoStreamWriter(Stream stream, Encoding encoding)
            : base(stream, encoding)
        {
        }

        /// <summary>
        /// Initializes a writer over a file.
        /// </summary>
        public LineInfoStreamWriter(string path, Encoding encoding)
            : base(path, false, encoding)
        {
        }

        /// <summary>
        /// Gets the number of line ends written so far (0 on the first line).
        /// </summary>
        public int LineNumber { get; private set; }

        /// <summary>
        /// Gets the number of characters written on the current line.
        /// </summary>
        public int LinePosition { get; private set; }

        /// <summary>
        /// Gets or sets the number of spaces written at the start of each new line; -1 or 0 for none.
        /// </summary>
        public int SpaceIndent { get; set; }

        /// <summary>
        /// Gets or sets the number of tabs written at the start of each new line; -1 or 0 for none.
        /// </summary>
        public int TabIndent { get; set; }

        /// <summary>
        /// Gets the number of tabs that start the current line.
        /// </summary>
        public int LineTabsNumber { get; private set; }

        /// <summary>
        /// Writes a character, indenting a line that starts, and updates the line and position.
        /// </summary>
        public override void Write(char value)
        {
            if (value == '\n')
            {
                base.Write(value);
                LineNumber++;
                LinePosition = 0;
                LineTabsNumber = 0;
                _lineStart = true;
                _inLeadingTabs = true;
                return;
            }

            if (_lineStart && value != '\r')
            {
                _lineStart = false;
                for (int i = 0; i < TabIndent; i++)
                {
                    WriteTracked('\t');
                }
                for (int i = 0; i < SpaceIndent; i++)
                {
                    WriteTracked(' ');
                }
            }
            WriteTracked(value);
        }

        private void WriteTracked(char value)
        {
            base.Write(value);
            if (value == '\r')
                return;

            LinePosition++;
            if (_inLeadingTabs && value == '\t')
            {
                LineTabsNumber++;
            }
            else
            {
                _inLeadingTabs = false;
            }
        }

        /// <summary>
        /// Writes characters one by one so that each is counted.
        /// </summary>
        public override void Write(char[] buffer, int index, int count)
        {
            if (buffer == null)
                throw new ArgumentNullException("buffer");

            for (int i = index; i < index + count; i++)
            {
                Write(buffer[i]);
            }
        }

        /// <summary>
        /// Writes a string character by character so that each is counted.
        /// </summary>
        public override void Write(string value)
        {
            if (value == null)
                return;

            foreach (char c in value)
            {
                Write(c);
            }
        }
    }

    /// <summary>
    /// An XML text writer over a <see cref="LineInfoStreamWriter"/> that knows how deep the
    /// element being written is, so a node can record the line and column it is written at.
    /// </summary>
    public class LineInfoXmlTextWriter : XmlTextWriter
    {
        private readonly LineInfoStreamWriter _writer;
        private int _indentationLevel;

        /// <summary>
        /// Initializes a writer; the settings give the indentation (their indent characters'
        /// length) when they have some.
        /// </summary>
        public LineInfoXmlTextWriter(LineInfoStreamWriter writer, XmlWriterSettings settings)
            : base(writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            _writer = writer;
            if (settings != null)
            {
                if (settings.Indent)
                    Formatting = Formatting.Indented;

                if (!string.IsNullOrEmpty(settings.IndentChars))
                {
                    IndentChar = settings.IndentChars[0];
                    Indentation = settings.IndentChars.Length;
                }
            }
        }

        /// <summary>
        /// Gets the underlying writer (line and position of the output).
        /// </summary>
        public LineInfoStreamWriter Writer
        {
            get { return _writer; }
        }

        /// <summary>
        /// Gets the depth of the element being written (0 outside the root element).
        /// </summary>
        public int IndentationLevel
        {
            get { return _indentationLevel; }
        }

        /// <summary>
        /// Gets the depth of the element a writer is writing: the tracked depth of a
        /// <see cref="LineInfoXmlTextWriter"/>, otherwise -1.
        /// </summary>
        public static int GetIndentationLevel(XmlWriter writer)
        {
            LineInfoXmlTextWriter lineInfoWriter = writer as LineInfoXmlTextWriter;
            return lineInfoWriter == null ? -1 : lineInfoWriter._indentationLevel;
        }

        public override void WriteStartElement(string prefix, string localName, string ns)
        {
            base.WriteStartElement(prefix, localName, ns);
            _indentationLevel++;
        }

        public override void WriteEndElement()
        {
            base.WriteEndElement();
            if (_indentationLevel > 0)
                _indentationLevel--;
        }

        public override void WriteFullEndElement()
        {
            base.WriteFullEndElement();
            if (_indentationLevel > 0)
                _indentationLevel--;
        }
    }
}
