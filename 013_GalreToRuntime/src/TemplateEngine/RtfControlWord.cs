using System;
using System.Text;

namespace GalreTo.Runtime.TemplateEngine
{
	/// <summary>
	/// Represents an RTF control word, which consists of a backslash followed by a sequence of alphabetic characters.
	/// </summary>
	public class RtfControlWord : RtfObject
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RtfControlWord"/> class.
		/// </summary>
		/// <param name="name">Word name.</param>
		public RtfControlWord(string name) : base(@"\" + name)
		{
		}

		/// <summary>
		/// Only an "ansicpg" word gives an encoding, e.g. "\ansicpg1252" gives code page 1252; an
		/// unknown code page gives null instead of an error.
		/// </summary>
		internal Encoding GetEncoding()
		{
			if (!Name.StartsWith("ansicpg"))
				return null;

			int? value = NumericDelimiter;

			if (value.HasValue)
			{
				try
				{
					return Encoding.GetEncoding(value.Value);
				}
				catch
				{
				}
			}

			return null;
		}

		/// <summary>
		/// if the specified text represents a valid <see cref="NumericDelimiter"/> numeric value, this method returns the value.
		/// </summary>
		/// <param name="text">Text to verify.</param>
		/// <returns>Returns a 32-bit signed integer if the specified text is a numeric; otherwise <strong>null</strong>.</returns>
		public static int? GetNumericDelimiter(string text)
		{
			return GetNumericDelimiter(text, null);
		}

		/// <summary>
		/// if the specified text represents a valid <see cref="NumericDelimiter"/> numeric value, this method returns the value.
		/// </summary>
		/// <param name="text">Text to verify.</param>
		/// <param name="start">Specifies the text that must preceed the numeric in the specified text.</param>
		/// <returns>Returns a 32-bit signed integer if the specified text is a numeric; otherwise <strong>null</strong>.</returns>
		public static int? GetNumericDelimiter(string text, string start)
		{
			if (text == null)
				return null;

			int value;

			// With no prefix, leading letters are skipped, e.g. "fs24" gives 24; text of letters
			// only gives null.
			if (start == null)
			{
				// word + numeric
				int index = 0;
				// An empty string throws here, since text[0] is read before any length check.
				while (RtfReader.IsAlpha(text[index]))
				{
					index++;

					if (index == text.Length)
						return null;
				}

				if (!int.TryParse(text.Substring(index), out value))
					return null;

				return value;
			}

			if (!text.StartsWith(start))
				return null;

			if (!int.TryParse(text.Substring(start.Length), out value))
				return null;

			return value;
		}

		/// <summary>
		/// Gets the numeric delimiter.
		/// </summary>
		/// <value>The numeric delimiter.</value>
		public virtual int? NumericDelimiter
		{
			get
			{
				return GetNumericDelimiter(Name);
			}
		}

		/// <summary>
		/// Gets the name
		/// </summary>
		public virtual string Name
		{
			get
			{
				// skip '\'
				return Text.Substring(1);
			}
		}
	}
}
