/*
 * Pluralizes an English noun by its ending alone: a consonant followed by y becomes ies, sibilant
 * endings take es, and everything else takes s.
 */
using System;
using System.Globalization;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Turns an English singular noun into its plural (the invariant culture is read as English;
    /// other languages are returned unchanged).
    /// </summary>
    public static class GrammaticalNumberConvert
    {
        public static string SingularToPlural(string text, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            // A null culture is treated as English, like the invariant one.
            if (culture != null && culture != CultureInfo.InvariantCulture && culture.TwoLetterISOLanguageName != "en")
                return text;

            // Checked first, so "city" gives "cities", while "day" keeps its y and falls through
            // to "days"; the length test sends a lone "y" to the plain s rule.
            if (text.EndsWith("y", StringComparison.OrdinalIgnoreCase) && text.Length > 1 && "aeiouAEIOU".IndexOf(text[text.Length - 2]) < 0)
                return text.Substring(0, text.Length - 1) + "ies";

            if (text.EndsWith("s", StringComparison.OrdinalIgnoreCase) || text.EndsWith("x", StringComparison.OrdinalIgnoreCase) ||
                text.EndsWith("z", StringComparison.OrdinalIgnoreCase) || text.EndsWith("ch", StringComparison.OrdinalIgnoreCase) ||
                text.EndsWith("sh", StringComparison.OrdinalIgnoreCase))
                return text + "es";

            return text + "s";
        }
    }
}
