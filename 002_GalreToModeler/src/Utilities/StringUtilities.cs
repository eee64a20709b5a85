using System;
using System.Text.RegularExpressions;

namespace GalreTo.Modeler.Utilities
{
	/// <summary>
	/// Provides some useful <b>String</b>'s related methods.
	/// </summary>
	public sealed class StringUtilities
	{
		/// <summary>
		/// Replaces occurrences of a specified value in this instance, where comparison is case-insensitive, with another specified value.
		/// </summary>
		/// <param name="text">The text where the replace needs to occur.</param>
		/// <param name="oldValue">A <see cref="string"/> to search.</param>
		/// <param name="newValue">A <see cref="string"/> to replace all occurances of oldValue. Cannot be null.</param>
		/// <param name="caseInsensitive">True to compare in a case-insensitive way, false otherwise.</param>
		/// <returns>A <see cref="string"/> equivalent to this instance text but with all instances of oldValue replaced with newValue. If text is null or empty, then it is returned.</returns>
		public static string Replace(string text, string oldValue, string newValue, bool caseInsensitive)
		{
			if (newValue == null)
				throw new ArgumentNullException("newValue");

			// Null or empty text is returned before oldValue is examined.
			if (String.IsNullOrEmpty(text))
				return text;

			// string.Replace throws for a null or empty oldValue. On the regex path, an empty
			// oldValue matches at every position.
			if (!caseInsensitive)
				return text.Replace(oldValue, newValue);

			// In the replacement, "$" is doubled so newValue is inserted literally. Example: "$1"
			// is inserted as "$1", not as a group reference.
			return Regex.Replace(text, Regex.Escape(oldValue), newValue.Replace("$", "$$"), RegexOptions.IgnoreCase);
		}
	}
}
