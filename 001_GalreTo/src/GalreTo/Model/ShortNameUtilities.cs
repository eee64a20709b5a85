using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Builds short names (for persistence objects and node ids) of at most a given length that
    /// differ from each other without regard to case: a name that fits and is free is kept, else
    /// it is cut and ended by the smallest number that makes it free.
    /// </summary>
    public static class ShortNameUtilities
    {
        /// <summary>
        /// Builds a short name for each name.
        /// </summary>
        /// <returns>A table of the names keyed by their short name.</returns>
        public static Hashtable BuildShortNames(ArrayList names, int maxLength)
        {
            if (names == null)
                throw new ArgumentNullException("names");

            List<string> list = new List<string>();
            foreach (object name in names)
            {
                if (name != null)
                    list.Add(name.ToString());
            }

            Hashtable table = new Hashtable(StringComparer.CurrentCultureIgnoreCase);
            foreach (KeyValuePair<string, string> pair in Build(list, maxLength, null))
            {
                table[pair.Key] = pair.Value;
            }
            return table;
        }

        /// <summary>
        /// Builds a short name for each name.
        /// </summary>
        /// <returns>The names keyed by their short name.</returns>
        public static IDictionary<string, string> BuildShortNames(IEnumerable<string> names, int maxLength)
        {
            return BuildShortNames(names, maxLength, null);
        }

        /// <summary>
        /// Builds a short name for each name, after replacing in it each key of the replacements
        /// by its value (for instance a separator the short names must not hold).
        /// </summary>
        /// <returns>The names keyed by their short name.</returns>
        public static IDictionary<string, string> BuildShortNames(IEnumerable<string> names, int maxLength, IDictionary<string, string> replacements)
        {
            if (names == null)
                throw new ArgumentNullException("names");

            return Build(names, maxLength, replacements);
        }

        /// <summary>
        /// Builds a short name for a name that differs from the existing names.
        /// </summary>
        public static string CreateShortName(IEnumerable existingNames, int maxLength, string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            Dictionary<string, string> taken = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
            if (existingNames != null)
            {
                foreach (object existing in existingNames)
                {
                    if (existing != null)
                        taken[existing.ToString()] = null;
                }
            }
            return MakeFree(name, maxLength, taken);
        }

        private static Dictionary<string, string> Build(IEnumerable<string> names, int maxLength, IDictionary<string, string> replacements)
        {
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);
            foreach (string name in names)
            {
                if (name == null)
                    continue;

                string shortName = name;
                if (replacements != null)
                {
                    foreach (KeyValuePair<string, string> replacement in replacements)
                    {
                        if (!string.IsNullOrEmpty(replacement.Key))
                            shortName = shortName.Replace(replacement.Key, replacement.Value ?? string.Empty);
                    }
                }
                result.Add(MakeFree(shortName, maxLength, result), name);
            }
            return result;
        }

        private static string MakeFree<T>(string name, int maxLength, IDictionary<string, T> taken)
        {
            if (maxLength <= 0 || name.Length <= maxLength)
            {
                if (!taken.ContainsKey(name))
                    return name;
            }

            for (int number = 1; ; number++)
            {
                string suffix = number.ToString(CultureInfo.InvariantCulture);
                int keep = maxLength > 0 ? Math.Max(0, Math.Min(name.Length, maxLength - suffix.Length)) : name.Length;
                string candidate = name.Substring(0, keep) + suffix;
                if (!taken.ContainsKey(candidate))
                    return candidate;
            }
        }
    }
}
