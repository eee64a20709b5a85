using System.Runtime.InteropServices;
using System.IO;

namespace GalreTo.Model.Common.Templating
{
    /// <summary>
    /// Represents a script output media (<see cref="System.IO.TextWriter"/>  in <see cref="Template"/>.)
    /// </summary>
    [ComVisible(true)]
    public class Output
    {
        private readonly Template _template;
        private readonly TextWriter _writer;

        internal Output(Template template, TextWriter writer)
        {
            _template = template;
            _writer = writer;
        }

        /// <summary>
        /// Writes the specified template block to the current output.
        /// </summary>
        /// <param name="index">Block index to write.</param>
        public void WriteBlock(int index)
        {
            // An invalid index throws from the Blocks collection; a null block writes nothing.
            Block block = _template.Blocks[index];
            if (block == null)
                return;

            Write(block.Text);
        }

        /// <summary>
        /// Writes the specified value to the current output.
        /// </summary>
        /// <param name="value">Value to write.</param>
        public void Write(object value)
        {
            // The value goes straight to the writer, so a null value writes nothing.
            _writer.Write(value);
        }
    }
}
