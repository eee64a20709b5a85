using System;
using System.Runtime.InteropServices;
using System.IO;

namespace GalreTo.Runtime.TemplateEngine
{
	/// <summary>
	/// Writes a template to an underlying 
	/// writer.
	/// </summary>
	[ComVisibleAttribute(true)]
	public class Output
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Output"/> class
		/// by using the specified template and text writer.
		/// </summary>
		/// <param name="template"><see cref="ParsedTemplate"/> object.</param>
		/// <param name="writer"><see cref="TextWriter"/> object.</param>
		public Output(ParsedTemplate template, TextWriter writer)
		{
			if (template == null)
				throw new ArgumentNullException("template");

			if (writer == null)
				throw new ArgumentNullException("writer");

			this.Template = template;
			Writer = writer;
		}

		/// <summary>
		/// Gets the <see cref="ParsedTemplate"/> object.
		/// </summary>
		/// <value>The parsed template.</value>
		public ParsedTemplate Template
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the <see cref="TextWriter"/> object.
		/// </summary>
		/// <value>The text writer.</value>
		public TextWriter Writer
		{
			get;
			private set;
		}

		/// <summary>
		/// Formats the specified value as a string and writes it to the <see cref="Writer"/>.
		/// </summary>
		/// <param name="value">The value to write.</param>
		public virtual void Write(object value)
		{
			if (Template.Template.RtfFormat)
				RtfText.Escape(Writer, Template.RtfEscapeEncoding, string.Format("{0}", value));
			else
				Writer.Write(string.Format("{0}", value));
		}

		/// <summary>
		/// Writes the text specified by the <see cref="ParsedBlock"/> to the underlying writer.
		/// </summary>
		/// <param name="index">The index of the block in the block list of the parsed template.</param>
		/// <seealso cref="ParsedBlock"/>
		/// <seealso cref="ParsedTemplate"/>
		public virtual void WriteBlock(int index)
		{
			// Block text is written raw, without RTF escaping, since it was copied from the
			// template itself.
			Writer.Write(Template.Blocks[index].Text);
		}

		/// <summary>
		/// Writes the text representation of the specified object to the underlying writer,
		/// followed by the current line terminator.
		/// </summary>
		/// <param name="value">The value to write.</param>
		public virtual void WriteLine(object value)
		{
			if (Template.Template.RtfFormat)
			{
				RtfText.Escape(Writer, Template.RtfEscapeEncoding, string.Format("{0}", value));
				Writer.WriteLine();
			}
			else
				Writer.WriteLine(string.Format("{0}", value));
		}
	}
}
