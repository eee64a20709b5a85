using System;
using System.Globalization;
using System.Text;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Provides text helpers.
    /// </summary>
    public static class StringUtilities
    {
        /// <summary>Formats a text with the current culture; a null format gives null.</summary>
        public static string Format(string format, params object[] args)
        {
            if (format == null)
                return null;

            if (args == null || args.Length == 0)
                return format;

            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        /// <summary>Replaces every occurrence of a text, ignoring case when asked.</summary>
        public static string Replace(string text, string oldValue, string newValue, bool ignoreCase)
        {
            if (text == null || string.IsNullOrEmpty(oldValue))
                return text;

            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            StringBuilder sb = new StringBuilder();
            int pos = 0;
            int index;
            while ((index = text.IndexOf(oldValue, pos, comparison)) >= 0)
            {
                sb.Append(text, pos, index - pos);
                sb.Append(newValue);
                pos = index + oldValue.Length;
            }
            sb.Append(text, pos, text.Length - pos);
            return sb.ToString();
        }
    }
}
