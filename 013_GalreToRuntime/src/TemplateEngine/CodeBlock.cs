using System;
using System.Text;

namespace GalreTo.Runtime.TemplateEngine
{
	/// <summary>
	/// Represents a code source block.
	/// </summary>
	public class CodeBlock : ParsedBlock
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CodeBlock"/> class by using
		/// the specified text.
		/// </summary>
		/// <param name="code">Code line to save inside the object.</param>
		/// <param name="creationIndex">Index creation. This index is unique. This index tells the order of the creation of a block in a template.</param>
		public CodeBlock(string code, int creationIndex) : base(code, creationIndex)
		{
		}

		/// <summary>
		/// If the specified line contains line informations, this method returns the number of the block.
		/// </summary>
		/// <param name="line">The text line.</param>
		/// <returns>Returns an integer if the block if the specified text identify a block; otherwise, <strong>null</strong>.</returns>
		public static int? GetBlockIndex(string line)
		{
			// Recognises the marker lines "//+bN" and "//-bN" written around code blocks; e.g.
			// "//+b3" gives 3, "//-b3" gives -3.
			if (line == null || line.Length < 5 || line[3] != 'b' || !line.StartsWith("//"))
				return null;

			bool plus;

			if (line[2] == '+')
				plus = true;
			else
				plus = false;

			int value;

			if (!int.TryParse(line.Substring(4), out value))
				return null;

			// Zero is refused because the markers write Index + 1, so a real block is never
			// numbered 0.
			if (value == 0)
				return null;

			return plus ? value : -value;
		}

		#region ParsedBlock Members

		/// <summary>
		/// Called when a block wants to be translated into source code.
		/// </summary>
		/// <param name="source">Source code output.</param>
		/// <param name="parsed">Compiled template.</param>
		protected virtual void AppendBlockStart(StringBuilder source, ParsedTemplate parsed)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			if (parsed == null)
				throw new ArgumentNullException("parsed");

			// Markers are only written when error highlighting is on; ExtractText relies on them
			// to tell template code from generated lines.
			if (parsed.Template.HighlightedErrorLines <= 0)
				return;

			if (!ParsedBlock.EndsWithNewLine(source))
				source.AppendLine();

			// generate breakpoints
			source.Append("//+b");
			source.AppendLine((Index + 1).ToString()); // add +1 caUSe we do use index of zero for non registred blocks
		}

		/// <summary>
		/// Called when a block wants to be translated into source code.
		/// </summary>
		/// <param name="source">Source code output.</param>
		/// <param name="parsed">Compiled template.</param>
		protected virtual void AppendBlockEnd(StringBuilder source, ParsedTemplate parsed)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			if (parsed == null)
				throw new ArgumentNullException("parsed");

			if (parsed.Template.HighlightedErrorLines <= 0)
				return;

			if (!ParsedBlock.EndsWithNewLine(source))
				source.AppendLine();

			// generate breakpoints
			source.Append("//-b");
			source.AppendLine((Index + 1).ToString()); // add +1 caUSe we do use index of zero for non registred blocks
		}

		/// <summary>
		/// Called when a block wants to be translated into source code.
		/// </summary>
		/// <param name="source">Source code output.</param>
		/// <param name="parsed">Compiled template.</param>
		public override void BuildSourceCode(StringBuilder source, ParsedTemplate parsed)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			if (parsed == null)
				throw new ArgumentNullException("parsed");

			AppendBlockStart(source, parsed);
			BuildBlock(source, parsed);
			AppendBlockEnd(source, parsed);
		}

		/// <summary>
		/// Called when a block wants to be translated into source code.
		/// </summary>
		/// <param name="source">Source code output.</param>
		/// <param name="parsed">Compiled template.</param>
		protected virtual void BuildBlock(StringBuilder source, ParsedTemplate parsed)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			if (parsed == null)
				throw new ArgumentNullException("parsed");

			switch (Text[0])
			{
				// A block starting with '=' is an expression, e.g. "=x" becomes "out.Write(x);"
				// with out being the output item name.
				case '=':
					source.Append(parsed.Template.OutputItemName);
					source.Append(".Write(");
					source.Append(Text.Substring(1));
					source.Append(");");
					break;
				default:
					// With markers on, a code block starting with a newline loses it, because the
					// marker has already ended the line.
					if (parsed.Template.HighlightedErrorLines > 0 && Text.StartsWith(Environment.NewLine))
						source.Append(Text.Substring(Environment.NewLine.Length)); // NOTE: this is just a correction of missing line at the begining of blocks
					else
						source.Append(Text);

					break;
			}
		}

		#endregion
	}
}
