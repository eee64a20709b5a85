using System;
using System.Collections.Generic;
using System.Text;

namespace GalreTo.Runtime.TemplateEngine
{
	/// <summary>
	/// Represents a text block inside a <see cref="Template"/>.
	/// </summary>
	public class ParsedBlock : IComparable, IComparable<ParsedBlock>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ParsedBlock"/> class by using
		/// the specified text.
		/// </summary>
		/// <param name="text">Text to save inside the object.</param>
		/// <param name="creationIndex">Index creation. This index is unique. This index tells the order of the creation of a block in a template.</param>
		public ParsedBlock(string text, int creationIndex)
		{
			// Empty text is refused, so Text[0] can always be read by subclasses.
			if (text == null) throw new ArgumentNullException("text");
			if (text.Length == 0) throw new ArgumentException(null, "text");

			Text = text;
			CreationIndex = creationIndex;
		}

		/// <summary>
		/// Gets the index of creation.
		/// </summary>
		/// <value>The index of creation.</value>
		public int CreationIndex
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the text saved in the object.
		/// </summary>
		/// <value>The text.</value>
		public string Text
		{
			get;
			protected internal set;
		}

		/// <summary>
		/// Gets or sets the index of the block inside <see cref="ParsedTemplate"/>.
		/// </summary>
		/// <remarks>
		/// This value is set by <see cref="ParsedTemplate"/> when
		/// it builds the source code of the template.<br />
		/// </remarks>
		public int Index
		{
			get;
			internal set;
		}

		/// <summary>
		/// Returns the last 'count' characters of the specified string.
		/// </summary>
		/// <param name="text">The text from which the last characters are returned.</param>
		/// <param name="count">The count of specified characters.</param>
		/// <returns>Returns the last 'count' characters of the specified string.</returns>
		public static string GetLastCharacters(StringBuilder text, int count)
		{
			if (text == null)
				throw new ArgumentNullException("text");

			if (count <= 0)
				throw new ArgumentException(null, "count");

			if (text.Length < count)
				return text.ToString();

			char[] chars = new char[count];
			text.CopyTo(text.Length - count, chars, 0, count);
			return new string(chars);
		}

		/// <summary>
		/// Checks if the specified builder has a new line at the end of the current buffer.
		/// </summary>
		/// <param name="text">The <see cref="StringBuilder"/> object.</param>
		/// <returns><strong>true</strong> if the text has a new line at the end; otherwise <strong>false</strong>.</returns>
		public static bool EndsWithNewLine(StringBuilder text)
		{
			if (text == null)
				return false;

			// Compares against the platform newline, so a text ending in a lone "\n" does not
			// count on Windows.
			return GetLastCharacters(text, Environment.NewLine.Length) == Environment.NewLine;
		}

		/// <summary>
		/// Called when a parsed block wants to be translated into source code.
		/// </summary>
		/// <param name="source">Source code output.</param>
		/// <param name="parsed">Compiled template.</param>
		public virtual void BuildSourceCode(StringBuilder source, ParsedTemplate parsed)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			if (parsed == null)
				throw new ArgumentNullException("parsed");

			source.Append(parsed.Template.OutputItemName);
			source.Append(".WriteBlock(");
			source.Append(Index);
			source.Append(");");
		}

		#region IComparable Members

		int IComparable.CompareTo(object obj)
		{
			return CompareTo(obj as ParsedBlock);
		}

		/// <summary>
		/// Compares the <see cref="CreationIndex"/> of two <see cref="ParsedBlock"/> objects.
		/// </summary>
		/// <param name="other">Other object to be checked.</param>
		/// <returns>Returns an integer based on the CompareTo method of <see cref="CreationIndex"/>.</returns>
		public virtual int CompareTo(ParsedBlock other)
		{
			if (other == null)
				throw new ArgumentNullException("other");

			// The order is the creation order, which SortBlocks uses to restore document order.
			return CreationIndex.CompareTo(other.CreationIndex);
		}

		#endregion
	}
}
