using System;
using System.Runtime.Serialization;
using GalreTo.Model.Common;

namespace GalreTo.Model.Parsing
{
    /// <summary>
    /// A method body that could not be parsed: the message, the line and column where the parser
    /// stopped (the column is the text offset the editors underline) and the symbols it expected
    /// there.
    /// </summary>
    [Serializable]
    public class CodeFluentParserException : CodeFluentException
    {
        private readonly int _line;
        private readonly int _column;
        private readonly string[] _expectedSymbols;

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentParserException"/> class.
        /// </summary>
        public CodeFluentParserException(string message, int line, int column, string[] expectedSymbols)
            : base(message)
        {
            _line = line;
            _column = column;
            _expectedSymbols = expectedSymbols ?? new string[0];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeFluentParserException"/> class for the
        /// model node whose body failed.
        /// </summary>
        public CodeFluentParserException(INodeInfo node, string message, int line, int column, string[] expectedSymbols)
            : base(node, message)
        {
            _line = line;
            _column = column;
            _expectedSymbols = expectedSymbols ?? new string[0];
        }

        protected CodeFluentParserException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Gets the line of the body where parsing stopped.
        /// </summary>
        public override int LineNumber
        {
            get { return _line; }
        }

        /// <summary>
        /// Gets the position in the body where parsing stopped.
        /// </summary>
        public override int LinePosition
        {
            get { return _column; }
        }

        /// <summary>
        /// Gets the symbols the parser expected where it stopped; empty when unknown.
        /// </summary>
        public string[] ExpectedSymbols
        {
            get { return _expectedSymbols ?? new string[0]; }
        }
    }
}
