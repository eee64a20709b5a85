using System;
using System.Globalization;
using System.Runtime.Serialization;
using GalreTo.Runtime.Resources;

namespace GalreTo.Runtime.Rules
{
    /// <summary>
    /// Represents an error raised by a script of a <see cref="ScriptingRule"/>.
    /// </summary>
    [Serializable]
    public class GalreToScriptingRuleException : GalreToRuntimeException
    {
        /// <summary>Initializes a new instance with a message.</summary>
        public GalreToScriptingRuleException(string message)
            : base(message)
        {
        }

        /// <summary>Initializes a new instance with the exception the script raised.</summary>
        public GalreToScriptingRuleException(Exception innerException)
            : base(innerException)
        {
        }

        /// <summary>Initializes a new instance from a script error.</summary>
        public GalreToScriptingRuleException(string language, string source, string description, int line, int column, int number)
            : this(language, source, description, line, column, number, null)
        {
        }

        /// <summary>Initializes a new instance from a script error and the text of the failing line.</summary>
        public GalreToScriptingRuleException(string language, string source, string description, int line, int column, int number, string text)
            : base(text == null
                ? SR.GetString("scriptError", language, source, description, line, column, number)
                : SR.GetString("scriptErrorText", language, source, description, line, column, number, text))
        {
            Language = language;
            Source = source;
            Description = description;
            Line = line;
            Column = column;
            Number = number;
            Text = text;
        }

        /// <summary>Initializes a new instance with serialized data.</summary>
        protected GalreToScriptingRuleException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>Gets the script language.</summary>
        public string Language { get; private set; }

        /// <summary>Gets the error description.</summary>
        public string Description { get; private set; }

        /// <summary>Gets the line number.</summary>
        public int Line { get; private set; }

        /// <summary>Gets the column number.</summary>
        public int Column { get; private set; }

        /// <summary>Gets the error number.</summary>
        public int Number { get; private set; }

        /// <summary>Gets the text of the failing line.</summary>
        public string Text { get; private set; }
    }
}
