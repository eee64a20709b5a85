namespace GalreTo.Producers.UI
{
    using System;
    using System.IO;
    using System.Text;

    /// <summary>
    /// A stream writer that knows where it is on the current line, and indents every new line it
    /// starts by <see cref="TabIndent"/> tabs and <see cref="SpaceIndent"/> spaces, so a template
    /// run in the middle of a line lines its next lines up under its start.
    /// </summary>
    public class LineInfoStreamWriter : StreamWriter
    {
        private bool _lineStart = true;
        private bool _inLeadingTabs = true;

        /// <summary>
        /// Initializes a new instance of the <see cref="LineInfoStreamWriter"/> class.
        /// </summary>
        /// <param name="path">The file path.</param>
        /// <param name="append">Whether to append to the file.</param>
        /// <param name="encoding">The encoding.</param>
        public LineInfoStreamWriter(string path, bool append, Encoding encoding)
            : base(path, append, encoding)
        {
            SpaceIndent = -1;
            TabIndent = -1;
        }

        /// <summary>
        /// Gets or sets the number of spaces written at the start of each new line; -1 or 0 for none.
        /// </summary>
        public int SpaceIndent { get; set; }

        /// <summary>
        /// Gets or sets the number of tabs written at the start of each new line; -1 or 0 for none.
        /// </summary>
        public int TabIndent { get; set; }

        /// <summary>
        /// Gets the number of characters written on the current line.
        /// </summary>
        public int LinePosition { get; private set; }

        /// <summary>
        /// Gets the number of tabs that start the current line.
        /// </summary>
        public int LineTabsNumber { get; private set; }

        /// <summary>
        /// Writes a character, indenting a line that starts.
        /// </summary>
        /// <param name="value">The character.</param>
        public override void Write(char value)
        {
            if (value == '\n')
            {
                base.Write(value);
                _lineStart = true;
                _inLeadingTabs = true;
                LinePosition = 0;
                LineTabsNumber = 0;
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

        /// <summary>
        /// Writes characters one by one, so each line start is seen.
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
        /// Writes a string character by character.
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
    }
}
