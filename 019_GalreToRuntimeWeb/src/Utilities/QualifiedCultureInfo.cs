/*
 * Reads an Accept-Language header into cultures ranked by quality and can widen the list with
 * parent cultures. ParseAcceptLanguageHeader builds QualifiedCultureInfo items and orders them
 * through Sort. ExpandToParents then rewrites a parsed collection in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace GalreTo.Runtime.Web.Utilities
{
    /// <summary>
    /// A culture of an Accept-Language header with its quality ("fr-FR;q=0.8").
    /// </summary>
    public class QualifiedCultureInfo
    {
        /// <summary>
        /// The culture is required. The quality is stored as given, with no range check.
        /// </summary>
        public QualifiedCultureInfo(CultureInfo culture, double quality)
        {
            if (culture == null)
                throw new ArgumentNullException("culture");

            Culture = culture;
            Quality = quality;
        }

        public CultureInfo Culture { get; private set; }

        public double Quality { get; private set; }

        /// <summary>
        /// Parses an Accept-Language header into its cultures, best quality first (ties keep the header's order);
        /// unknown culture names and "*" are skipped.
        /// </summary>
        public static QualifiedCultureInfoCollection ParseAcceptLanguageHeader(string header)
        {
            List<QualifiedCultureInfo> list = new List<QualifiedCultureInfo>();
            if (header != null)
            {
                foreach (string part in header.Split(','))
                {
                    string[] items = part.Split(';');
                    string name = items[0].Trim();
                    // A part with no q item gets quality 1. When several q items appear, the last
                    // one wins.
                    double quality = 1;
                    for (int i = 1; i < items.Length; i++)
                    {
                        string item = items[i].Trim();
                        if (item.StartsWith("q=", StringComparison.OrdinalIgnoreCase))
                        {
                            // A q value that fails to parse makes TryParse set quality to 0, so
                            // the culture ranks last.
                            double.TryParse(item.Substring(2), NumberStyles.Float, CultureInfo.InvariantCulture, out quality);
                        }
                    }

                    CultureInfo culture;
                    try
                    {
                        // An unknown name makes GetCultureInfo throw an ArgumentException, which
                        // the catch below turns into a skip.
                        culture = name.Length == 0 || name == "*" ? null : CultureInfo.GetCultureInfo(name);
                    }
                    catch (ArgumentException)
                    {
                        culture = null;
                    }

                    if (culture != null)
                    {
                        list.Add(new QualifiedCultureInfo(culture, quality));
                    }
                }
            }

            QualifiedCultureInfoCollection cultures = new QualifiedCultureInfoCollection();
            foreach (QualifiedCultureInfo culture in Sort(list))
            {
                cultures.Add(culture);
            }
            return cultures;
        }

        private static IEnumerable<QualifiedCultureInfo> Sort(List<QualifiedCultureInfo> list)
        {
            // a stable sort: List.Sort is not
            List<KeyValuePair<int, QualifiedCultureInfo>> indexed = new List<KeyValuePair<int, QualifiedCultureInfo>>();
            for (int i = 0; i < list.Count; i++)
            {
                indexed.Add(new KeyValuePair<int, QualifiedCultureInfo>(i, list[i]));
            }
            indexed.Sort(delegate(KeyValuePair<int, QualifiedCultureInfo> x, KeyValuePair<int, QualifiedCultureInfo> y)
            {
                // Comparing y to x puts higher qualities first, and the original index breaks
                // ties. Example: "en;q=0.5,fr,de" gives fr, de, en.
                int c = y.Value.Quality.CompareTo(x.Value.Quality);
                return c != 0 ? c : x.Key.CompareTo(y.Key);
            });
            foreach (KeyValuePair<int, QualifiedCultureInfo> pair in indexed)
            {
                yield return pair.Value;
            }
        }

        public override string ToString()
        {
            // Example: "fr-FR;q=0.8". The invariant culture keeps the decimal point whatever the
            // thread culture is.
            return Culture.Name + ";q=" + Quality.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The cultures of an Accept-Language header.
    /// </summary>
    public class QualifiedCultureInfoCollection : Collection<QualifiedCultureInfo>
    {
        /// <summary>
        /// Adds, after each culture, its parent cultures that are not in the collection yet (with the same quality),
        /// so "fr-CA" also matches "fr".
        /// </summary>
        public void ExpandToParents()
        {
            List<QualifiedCultureInfo> expanded = new List<QualifiedCultureInfo>();
            // Seeded with every listed culture, so a parent listed explicitly keeps its own place
            // and quality.
            Dictionary<string, bool> names = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            foreach (QualifiedCultureInfo culture in this)
            {
                names[culture.Culture.Name] = true;
            }
            foreach (QualifiedCultureInfo culture in this)
            {
                expanded.Add(culture);
                // The walk stops at the invariant culture, whose name is empty, so a neutral
                // culture such as "fr" adds nothing.
                for (CultureInfo parent = culture.Culture.Parent; parent.Name.Length > 0; parent = parent.Parent)
                {
                    if (names.ContainsKey(parent.Name))
                        continue;

                    names[parent.Name] = true;
                    // The first child to reach a parent decides its quality and place. Example:
                    // "fr-CA;q=0.9,en" becomes fr-CA, fr (0.9), en.
                    expanded.Add(new QualifiedCultureInfo(parent, culture.Quality));
                }
            }
            // The collection is rebuilt from the expanded list only after both loops finish, so
            // enumeration never sees it change.
            Clear();
            foreach (QualifiedCultureInfo culture in expanded)
            {
                Add(culture);
            }
        }
    }
}
