using System;

namespace GalreTo.Model.Common.Templating
{
    /// <summary>
    /// Represents a block of a template: either literal text or code found between the start and
    /// end tokens.
    /// </summary>
    public class Block
    {
        /// <summary>
        /// Marks a code block whose expression is written to the output, as in <c>&lt;%= x %&gt;</c>.
        /// </summary>
        public const char OutputCommandChar = '=';

        /// <summary>
        /// Marks a code block that evaluates a property path on a parameter, as in <c>&lt;%# a.b %&gt;</c>.
        /// </summary>
        public const char EvalCommandChar = '#';

        internal Block(Template template, string text, int line, int index, int length, bool isCode)
        {
            if (template == null)
                throw new ArgumentNullException("template");

            if (text == null)
                throw new ArgumentNullException("text");

            Template = template;
            Line = line;
            IsCode = isCode;

            // The length is clipped to the text, so a block asked past the end takes what is left.
            string value = text.Substring(index, Math.Min(length, text.Length - index));
            if (isCode)
            {
                string trimmed = value.TrimStart();
                if (trimmed.Length > 0 && trimmed[0] == OutputCommandChar)
                {
                    IsOutputCommand = true;
                    value = trimmed.Substring(1).Trim();
                }
                else if (trimmed.Length > 0 && trimmed[0] == EvalCommandChar)
                {
                    IsEvalCommand = true;
                    value = trimmed.Substring(1).Trim();
                }
            }

            Text = value;
        }

        /// <summary>
        /// Gets the template this block belongs to.
        /// </summary>
        public Template Template { get; private set; }

        /// <summary>
        /// Gets the block text, without the command character of output and eval blocks.
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// Gets the line of the block in the template, or -1 when unknown.
        /// </summary>
        public int Line { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this block holds code rather than literal text.
        /// </summary>
        public bool IsCode { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this code block writes an expression to the output.
        /// </summary>
        public bool IsOutputCommand { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this code block evaluates a property path.
        /// </summary>
        public bool IsEvalCommand { get; private set; }

        /// <summary>
        /// Returns the block text.
        /// </summary>
        public override string ToString()
        {
            return Text;
        }
    }
}
