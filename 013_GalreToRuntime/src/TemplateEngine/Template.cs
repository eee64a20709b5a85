/*
 * Holds the settings for a text template with code blocks between start and end tokens (<% and %>
 * by default) and drives loading and running it. Every Load overload ends in Load(TextReader),
 * which builds a ParsedTemplate through the overridable CreateParsedTemplate. Run passes a writer
 * and an optional context to that parsed template, so Load must come first. The Create* methods
 * are factory hooks that a subclass can override to supply derived types.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
namespace GalreTo.Runtime.TemplateEngine
{
    public class Template
    {
        public const String DefaultStartToken = "<%";
        public const String DefaultEndToken = "%>";
        public const String DefaultOutputItemName = "Output";
        public const String DefaultRunMethodName = "__run";
        private String _startToken;
        private String _endToken;
        private String _outputItemName;
        private String _runMethodName;

        public Template()
        {
            // Null selects the defaults. StartToken is set first, while _endToken is still null,
            // so its check against the other token passes.
            this.StartToken = null;
            this.EndToken = null;
            this.OutputItemName = DefaultOutputItemName;
            this.RunMethodName = DefaultRunMethodName;
            this.HighlightedErrorLines = 10;
        }

        public ParsedTemplate Parsed { get; protected set; }
        public Boolean RtfFormat { get; set; }
        public Boolean AllowActiveXObject { get; set; }
        public String PreferredScriptEngineName { get; set; }
        public Int32 HighlightedErrorLines { get; set; }

        /// <summary>
        /// Null or empty resets the value to DefaultRunMethodName, so the property is never empty.
        /// </summary>
        public String RunMethodName
        {
            get
            {
                return _runMethodName;
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    value = DefaultRunMethodName;
                }
                _runMethodName = value;
            }
        }
        public String OutputItemName
        {
            get
            {
                return _outputItemName;
            }
            set
            {
                if (String.IsNullOrEmpty(value))
                {
                    value = DefaultOutputItemName;
                }
                _outputItemName = value;
            }
        }

        public String StartToken
        {
            get
            {
                return _startToken;
            }
            // Null means DefaultStartToken. An empty value or one equal to the current EndToken
            // throws ArgumentException, so swapping the two tokens needs an intermediate value.
            set
            {
                if (value == null)
                {
                    value = DefaultStartToken;
                }
                if (value == _endToken || String.IsNullOrEmpty(value))
                {
                    throw new ArgumentException(null, "value");
                }
                _startToken = value;
            }
        }
        public String EndToken
        {
            get
            {
                return _endToken;
            }
            set
            {
                if (value == null)
                {
                    value = DefaultEndToken;
                }
                if (value == _startToken || String.IsNullOrEmpty(value))
                {
                    throw new ArgumentException(null, "value");
                }
                _endToken = value;
            }
        }
        public void Load(String filePath, params String[] arguments)
        {
            this.Load(filePath, null, arguments);
        }
        /// <summary>
        /// The extension alone sets RtfFormat: .rtf in any letter case makes it true, and anything
        /// else makes it false. The file is opened for reading with FileShare.ReadWrite, so it can
        /// be loaded while another handle has it open for writing.
        /// </summary>
        public void Load(String filePath, Encoding encoding, params String[] arguments)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            String extension = Path.GetExtension(filePath);

            this.RtfFormat = extension != null && String.Compare(extension, ".rtf", StringComparison.OrdinalIgnoreCase) == 0;

            using (FileStream sr = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                this.Load(sr, encoding, arguments);
            }
        }

        public void Load(Stream stream, Encoding encoding, params String[] arguments)
        {
            this.Load(stream, encoding, true, arguments);
        }
        public void Load(Stream stream, Encoding encoding, Boolean detectEncodingFromByteOrderMarks, params String[] arguments)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            // A null encoding falls back to Encoding.Default. When
            // detectEncodingFromByteOrderMarks is true, a byte order mark in the stream takes
            // precedence.
            if (encoding == null)
            {
                encoding = Encoding.Default;
            }
            using (StreamReader reader = new StreamReader(stream, encoding, detectEncodingFromByteOrderMarks))
            {
                this.Load(reader, arguments);
            }
        }
        public void LoadText(String text, params String[] arguments)
        {
            if (text == null)
            {
                throw new ArgumentNullException("reader");
            }

            using (StringReader reader = new StringReader(text))
            {
                this.Load(reader, arguments);
            }
        }
        public virtual void Load(TextReader reader, params String[] arguments)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            // Parsing happens here and replaces any earlier result; Run uses whatever Parsed
            // holds.
            this.Parsed = this.CreateParsedTemplate(reader, arguments);
        }

        public virtual String Run()
        {
            return this.Run((IDictionary<String, Object>)null);
        }
        /// <summary>
        /// Collects the output in a StringWriter and returns it. The context is passed on as given,
        /// null included.
        /// </summary>
        public virtual String Run(IDictionary<String, Object> context)
        {
            using (StringWriter writer = new StringWriter())
            {
                this.Run(writer, context);
                return writer.ToString();
            }
        }
        public virtual void Run(TextWriter writer)
        {
            this.Run(writer, null);
        }
        /// <summary>
        /// Parsed is set only by Load or by a subclass, so a template must be loaded before it
        /// runs.
        /// </summary>
        public virtual void Run(TextWriter writer, IDictionary<String, Object> context)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            this.Parsed.Run(writer, context);
        }

        public virtual ParsedTemplate CreateParsedTemplate(String sourceCode, IEnumerable<ParsedBlock> blocks, params String[] arguments)
        {
            return new ParsedTemplate(this, sourceCode, blocks, arguments);
        }
        public virtual ParsedTemplate CreateParsedTemplate(TextReader reader, params String[] arguments)
        {
            return new ParsedTemplate(this, reader, arguments);
        }
        public virtual Output CreateNewOutput(ParsedTemplate parsedTemplate, TextWriter writer)
        {
            return new Output(parsedTemplate, writer);
        }
        public virtual ParsedBlock CreateNewParsedBlock(String text, Int32 creationIndex)
        {
            return new ParsedBlock(text, creationIndex);
        }
        public virtual CodeBlock CreateNewCodeBlock(String code, Int32 creationIndex)
        {
            return new CodeBlock(code, creationIndex);
        }
    }
}
