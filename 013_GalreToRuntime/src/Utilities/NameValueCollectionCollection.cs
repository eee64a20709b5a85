using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Represents an ordered collection of names, each with one or more values, parsed from texts such as "a=1;b='x;y';c=2".
    /// </summary>
    public class NameValueCollectionCollection : IEnumerable<NameValueCollection>
    {
        /// <summary>The default pair separator.</summary>
        public const char DefaultSeparator = ';';
        /// <summary>The default quote character.</summary>
        public const char DefaultQuote = '"';
        /// <summary>The default name/value separator.</summary>
        public const char DefaultAssignment = '=';

        private readonly Dictionary<string, NameValueCollection> _values;
        private readonly List<string> _names = new List<string>();

        /// <summary>Initializes an empty collection; names ignore case.</summary>
        public NameValueCollectionCollection()
            : this(null, true, false)
        {
        }

        /// <summary>Parses a text of "name=value" pairs separated by ';', values may be quoted with '"'.</summary>
        public NameValueCollectionCollection(string text)
            : this(text, true, false)
        {
        }

        /// <summary>Parses a text of "name=value" pairs separated by ';'.</summary>
        public NameValueCollectionCollection(string text, bool trim, bool caseSensitive)
            : this(text, DefaultSeparator, DefaultQuote, DefaultAssignment, trim, caseSensitive)
        {
        }

        /// <summary>Parses a text of pairs.</summary>
        public NameValueCollectionCollection(string text, char separator, char quote, char assignment, bool trim, bool caseSensitive)
            : this(text, separator, quote, assignment, trim, caseSensitive, true, false)
        {
        }

        /// <summary>Parses a text of pairs.</summary>
        /// <param name="text">The text.</param>
        /// <param name="separator">The pair separator.</param>
        /// <param name="quote">The quote character.</param>
        /// <param name="assignment">The name/value separator.</param>
        /// <param name="trim">Trims names and values.</param>
        /// <param name="caseSensitive">Names are compared with case.</param>
        /// <param name="unquote">Removes the quotes around values.</param>
        /// <param name="skipEmptyValues">Pairs without a value are not added.</param>
        public NameValueCollectionCollection(string text, char separator, char quote, char assignment, bool trim, bool caseSensitive, bool unquote, bool skipEmptyValues)
            : this(text, new[] { separator }, new[] { quote }, assignment, trim, caseSensitive, unquote, skipEmptyValues, false)
        {
        }

        /// <summary>Parses a text of pairs.</summary>
        /// <param name="text">The text.</param>
        /// <param name="separators">The pair separators.</param>
        /// <param name="quotes">The quote characters.</param>
        /// <param name="assignment">The name/value separator.</param>
        /// <param name="trim">Trims names and values.</param>
        /// <param name="caseSensitive">Names are compared with case.</param>
        /// <param name="unquote">Removes the quotes around values.</param>
        /// <param name="skipEmptyValues">Pairs without a value are not added.</param>
        /// <param name="lowerCaseNames">Names are stored lower-cased.</param>
        public NameValueCollectionCollection(string text, char[] separators, char[] quotes, char assignment, bool trim, bool caseSensitive, bool unquote, bool skipEmptyValues, bool lowerCaseNames)
        {
            _values = new Dictionary<string, NameValueCollection>(caseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(text))
                return;

            foreach (string pair in Split(text, separators, quotes, false, int.MaxValue, false))
            {
                string name;
                string value;
                int pos = IndexOfUnquoted(pair, assignment, quotes);
                if (pos < 0)
                {
                    name = pair;
                    value = null;
                }
                else
                {
                    name = pair.Substring(0, pos);
                    value = pair.Substring(pos + 1);
                }

                if (trim)
                {
                    name = name.Trim();
                    if (value != null)
                    {
                        value = value.Trim();
                    }
                }

                if (unquote && value != null)
                {
                    value = Unquote(value, quotes);
                }

                if (name.Length == 0 && string.IsNullOrEmpty(value))
                    continue;

                if (skipEmptyValues && string.IsNullOrEmpty(value))
                    continue;

                if (lowerCaseNames)
                {
                    name = name.ToLowerInvariant();
                }
                Add(name, value);
            }
        }

        private static int IndexOfUnquoted(string text, char c, char[] quotes)
        {
            char quote = '\0';
            for (int i = 0; i < text.Length; i++)
            {
                if (quote != '\0')
                {
                    if (text[i] == quote)
                    {
                        quote = '\0';
                    }
                    continue;
                }

                if (quotes != null && Array.IndexOf(quotes, text[i]) >= 0)
                {
                    quote = text[i];
                    continue;
                }

                if (text[i] == c)
                    return i;
            }
            return -1;
        }

        private static string Unquote(string text, char[] quotes)
        {
            if (text.Length >= 2 && quotes != null && Array.IndexOf(quotes, text[0]) >= 0 && text[text.Length - 1] == text[0])
                return text.Substring(1, text.Length - 2);

            return text;
        }

        /// <summary>
        /// Splits a text on a separator that is not inside quotes.
        /// </summary>
        public static string[] Split(string text, char separator, char quote, bool trim)
        {
            return Split(text, new[] { separator }, new[] { quote }, trim, int.MaxValue, true);
        }

        /// <summary>
        /// Splits a text on separators that are not inside quotes.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="separators">The separators.</param>
        /// <param name="quotes">The quote characters.</param>
        /// <param name="trim">Trims the parts.</param>
        /// <param name="maxCount">The maximum number of parts; the last part holds the rest. A value of zero or less means no limit.</param>
        /// <param name="unquote">Removes the quotes around parts.</param>
        public static string[] Split(string text, char[] separators, char[] quotes, bool trim, int maxCount, bool unquote)
        {
            if (text == null)
                return null;

            List<string> parts = new List<string>();
            StringBuilder sb = new StringBuilder();
            char quote = '\0';
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quote != '\0')
                {
                    if (c == quote)
                    {
                        quote = '\0';
                    }
                    sb.Append(c);
                    continue;
                }

                if (quotes != null && Array.IndexOf(quotes, c) >= 0)
                {
                    quote = c;
                    sb.Append(c);
                    continue;
                }

                if (separators != null && Array.IndexOf(separators, c) >= 0 && (maxCount <= 0 || parts.Count < maxCount - 1))
                {
                    parts.Add(sb.ToString());
                    sb.Length = 0;
                    continue;
                }
                sb.Append(c);
            }
            parts.Add(sb.ToString());

            for (int i = 0; i < parts.Count; i++)
            {
                string part = parts[i];
                if (trim)
                {
                    part = part.Trim();
                }
                if (unquote)
                {
                    part = Unquote(part, quotes);
                }
                parts[i] = part;
            }
            return parts.ToArray();
        }

        /// <summary>
        /// Builds a "name=value;..." text from a dictionary; values holding a separator, a quote or an equal sign are quoted.
        /// </summary>
        public static string ToString(IDictionary dictionary)
        {
            if (dictionary == null)
                return null;

            StringBuilder sb = new StringBuilder();
            foreach (DictionaryEntry entry in dictionary)
            {
                if (sb.Length > 0)
                {
                    sb.Append(DefaultSeparator);
                }
                sb.Append(entry.Key);
                sb.Append(DefaultAssignment);
                string value = string.Format(CultureInfo.InvariantCulture, "{0}", entry.Value);
                if (value.IndexOfAny(new[] { DefaultSeparator, DefaultQuote, DefaultAssignment }) >= 0)
                {
                    value = DefaultQuote + value.Replace(DefaultQuote.ToString(), string.Empty) + DefaultQuote;
                }
                sb.Append(value);
            }
            return sb.ToString();
        }

        /// <summary>Gets the number of names.</summary>
        public int Count
        {
            get { return _names.Count; }
        }

        /// <summary>Gets the names, in the order they were added.</summary>
        public ICollection<string> Keys
        {
            get { return _names.AsReadOnly(); }
        }

        /// <summary>Gets the names, in the order they were added.</summary>
        public string[] AllKeys
        {
            get { return _names.ToArray(); }
        }

        /// <summary>Adds a value under a name.</summary>
        public void Add(string name, object value)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            NameValueCollection list;
            if (!_values.TryGetValue(name, out list))
            {
                list = new NameValueCollection(name);
                _values.Add(name, list);
                _names.Add(name);
            }
            list.Add(value);
        }

        /// <summary>Removes a name and its values.</summary>
        public bool Remove(string name)
        {
            if (name == null || !_values.Remove(name))
                return false;

            _names.RemoveAll(n => _values.Comparer.Equals(n, name));
            return true;
        }

        /// <summary>Determines whether a name is present.</summary>
        public bool ContainsKey(string name)
        {
            return name != null && _values.ContainsKey(name);
        }

        /// <summary>Determines whether a name is present.</summary>
        public bool Contains(string name)
        {
            return ContainsKey(name);
        }

        /// <summary>Gets the first value of a name.</summary>
        public bool TryGetValue(string name, out string value)
        {
            NameValueCollection list;
            if (name != null && _values.TryGetValue(name, out list) && list.Count > 0)
            {
                value = list[0] == null ? null : string.Format(CultureInfo.InvariantCulture, "{0}", list[0]);
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>Gets the values of a name, or null.</summary>
        public NameValueCollection this[string name]
        {
            get
            {
                NameValueCollection list;
                if (name != null && _values.TryGetValue(name, out list))
                    return list;

                return null;
            }
        }

        /// <summary>Gets the value at an index of a name, or a default value.</summary>
        public string GetValue(string name, int index, string defaultValue)
        {
            NameValueCollection list = this[name];
            if (list == null || index < 0 || index >= list.Count)
                return defaultValue;

            return list[index] == null ? null : string.Format(CultureInfo.InvariantCulture, "{0}", list[index]);
        }

        /// <summary>Gets the first value of a name converted to a type, or a default value.</summary>
        public T GetValue<T>(string name, T defaultValue)
        {
            string value;
            if (!TryGetValue(name, out value))
                return defaultValue;

            return ConvertUtilities.ChangeType(value, defaultValue, CultureInfo.InvariantCulture);
        }

        /// <summary>Gets the first value of each name, in order.</summary>
        public System.Collections.Specialized.IOrderedDictionary ToDictionary()
        {
            System.Collections.Specialized.OrderedDictionary dictionary = new System.Collections.Specialized.OrderedDictionary(_values.Comparer as IEqualityComparer);
            foreach (string name in _names)
            {
                NameValueCollection values = _values[name];
                dictionary[name] = values.Count > 0 ? values[0] : null;
            }
            return dictionary;
        }

        /// <summary>Gets the first value of each name, converted to a type.</summary>
        public Dictionary<string, T> ToDictionary<T>()
        {
            Dictionary<string, T> dictionary = new Dictionary<string, T>(_values.Comparer);
            foreach (string name in _names)
            {
                dictionary[name] = ConvertUtilities.ChangeType(GetValue(name, 0, null), default(T), CultureInfo.InvariantCulture);
            }
            return dictionary;
        }

        /// <summary>Gets a table of the first value of each name.</summary>
        public Hashtable ToTable()
        {
            Hashtable table = new Hashtable(_values.Comparer as IEqualityComparer);
            foreach (string name in _names)
            {
                table[name] = GetValue(name, 0, null);
            }
            return table;
        }

        /// <inheritdoc/>
        public IEnumerator<NameValueCollection> GetEnumerator()
        {
            foreach (string name in _names)
            {
                yield return _values[name];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return ToString(ToDictionary());
        }
    }

    /// <summary>
    /// Represents a name and its values, as held by a <see cref="NameValueCollectionCollection"/>.
    /// </summary>
    public class NameValueCollection : IEnumerable<object>
    {
        private readonly List<object> _values = new List<object>();

        /// <summary>Initializes a new instance with a name.</summary>
        public NameValueCollection(string name)
        {
            Name = name;
        }

        /// <summary>Gets the name.</summary>
        public string Name { get; private set; }

        /// <summary>Gets the number of values.</summary>
        public int Count
        {
            get { return _values.Count; }
        }

        /// <summary>Gets the first value, or null.</summary>
        public object FirstValue
        {
            get { return _values.Count > 0 ? _values[0] : null; }
        }

        /// <summary>Gets the value at an index.</summary>
        public object this[int index]
        {
            get { return _values[index]; }
        }

        /// <summary>Adds a value.</summary>
        public void Add(object value)
        {
            _values.Add(value);
        }

        /// <inheritdoc/>
        public IEnumerator<object> GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return Name + "=" + ConvertUtilities.Concatenate(_values, ",");
        }
    }
}
