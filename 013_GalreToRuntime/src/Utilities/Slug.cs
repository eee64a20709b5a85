namespace GalreTo.Runtime.Utilities
{
	using System;
	using System.Text;
	using System.Globalization;

	/// <summary>
	/// Represents a text slug generator. Inspired by the stringex ruby library.
	/// </summary>
	/// <remarks>
	/// https://code.google.com/p/stringex/
	/// </remarks>
	public static class Slug
	{
		/// <summary>
		/// Creates a new slug from the given text.
		/// </summary>
		/// <param name="text">The text to convert to a slug.</param>
		/// <returns>A new slug.</returns>
		public static string Create(string text)
		{
			return Create(text, null);
		}

		/// <summary>
		/// Creates a new slug from the given text.
		/// </summary>
		/// <param name="text">The text to convert to a slug.</param>
		/// <param name="options">Behavior that can be adjusted to request to control the slug generation process..</param>
		/// <returns>A new slug.</returns>
		public static string Create(string text, SlugOptions options)
		{
			// A null text yields null, not an empty slug.
			if (text == null)
			{
				return null;
			}

			if (options == null)
			{
				options = new SlugOptions();
			}

			string normalized;

			// Early truncation cuts the raw text before decomposition. FormD can split one
			// character into a base letter plus combining marks, so the decomposed string may
			// still exceed MaximumLength.
			if (options.EarlyTruncate && options.MaximumLength > 0 && text.Length > options.MaximumLength)
			{
				normalized = text.Substring(0, options.MaximumLength).Normalize(NormalizationForm.FormD);
			}
			else
			{
				normalized = text.Normalize(NormalizationForm.FormD);
			}

			// This is only a capacity hint; the loop below enforces the limit.
			int length = options.MaximumLength > 0 ? Math.Min(normalized.Length, options.MaximumLength) : normalized.Length;

			StringBuilder builder = new StringBuilder(length);

			for (int index = 0; index < normalized.Length; index++)
			{
				char currentChar = normalized[index];
				UnicodeCategory characterCategory = CharUnicodeInfo.GetUnicodeCategory(currentChar);

				// A rejected non-spacing mark, such as an accent split off by FormD, is dropped
				// without adding a separator, so an accented word is not broken in two.
				if (options.AllowedUnicodeCategories.Contains(characterCategory) && options.IsAllowed(currentChar))
				{
					switch (characterCategory)
					{
						case UnicodeCategory.UppercaseLetter:
							if (options.ToLower)
							{
								if (options.Culture != null)
								{
									currentChar = Char.ToLower(currentChar, options.Culture);
								}
								else
								{
									currentChar = Char.ToLowerInvariant(currentChar);
								}
							}
							builder.Append(options.Replace(currentChar));
							break;
						case UnicodeCategory.LowercaseLetter:
							if (options.ToUpper)
							{
								if (options.Culture != null)
								{
									currentChar = Char.ToUpper(currentChar, options.Culture);
								}
								else
								{
									currentChar = Char.ToUpperInvariant(currentChar);
								}
							}
							builder.Append(options.Replace(currentChar));
							break;
						default:
							builder.Append(options.Replace(currentChar));
							break;
					}
				}
				else
				{
					// Ensure no more than one separator is in a row.
					if (characterCategory != UnicodeCategory.NonSpacingMark
						&& options.Separator != null
						&& !EndsWith(builder, options.Separator))
					{
						builder.Append(options.Separator);
					}
				}

				// Replace may return more than one character, so the builder can overshoot the
				// limit; the substring below trims it.
				if (options.MaximumLength > 0 && builder.Length >= options.MaximumLength)
				{
					break;
				}
			}

			var slug = builder.ToString();

			// Before we return, make sure we respect the maximum length.
			if (options.MaximumLength > 0 && slug.Length > options.MaximumLength)
			{
				slug = slug.Substring(0, options.MaximumLength);
			}

			// Check if slug can end with separator, if not remove the last
			// separator string.
			if (!options.CanEndWithSeparator
				&& options.Separator != null && slug.EndsWith(options.Separator))
			{
				// This runs after truncation, so a separator exposed by the cut is also dropped.
				// Only one trailing separator is removed.
				slug = slug.Substring(0, slug.Length - options.Separator.Length);
			}

			// Recomposes any base letter and combining mark that were both kept.
			return slug.Normalize(NormalizationForm.FormC);
		}

		/// <summary>
		/// Compares backwards without materializing the builder. An empty text always matches, so
		/// an empty Separator is never appended.
		/// </summary>
		private static bool EndsWith(StringBuilder sb, string text)
		{
			if (sb.Length < text.Length)
			{
				return false;
			}

			for (int i = 0; i < text.Length; i++)
			{
				if (sb[sb.Length - 1 - i] != text[text.Length - 1 - i])
				{
					return false;
				}
			}

			return true;
		}
	}
}
