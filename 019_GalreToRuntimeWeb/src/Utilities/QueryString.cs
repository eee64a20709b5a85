/*
 * Parses URL query strings, from text or from URL-encoded bytes, into a name/value collection and
 * writes them back out. One parameter is reserved: when a parsed name matches
 * UrlHelper.DataContextParameterName, ignoring case, its value goes to
 * WebDataCollection.Deserialize and is kept in _datas instead of the collection. ToString appends
 * that data again, serialized, after all ordinary pairs. Parsing adds through
 * NameValueCollection.Add, which throws on a read-only collection, so each constructor fills first
 * and sets IsReadOnly last.
 */
namespace GalreTo.Runtime.Web.Utilities {
    using System;
    using System.Text;
    using System.Web;
    using System.Collections.Specialized;
    using System.Collections;
    using System.Globalization;

    internal class QueryString : NameValueCollection {
        /// <summary>
        /// Context data for the reserved parameter; null until that parameter is parsed or Datas is
        /// read or set.
        /// </summary>
        WebDataCollection _datas;

        public QueryString(string str)
            : this(str, false, false, Encoding.UTF8) { }

        public QueryString(string str, bool readOnly)
            : this(str, readOnly, false, Encoding.UTF8) { }

        public QueryString(string str, bool readOnly, bool urlEncoded, Encoding encoding) {
            if (!string.IsNullOrEmpty(str)) {
                FillFromString(str, urlEncoded, encoding);
            }

            // Set after filling so that a read-only instance still receives its parsed pairs.
            IsReadOnly = readOnly;
        }

        public QueryString(int capacity)
            : base(capacity) {
        }

        public QueryString(int capacity, string str)
            : this(capacity, str, false, false, Encoding.UTF8) {
        }

        public QueryString(int capacity, string str, bool readOnly)
            : this(capacity, str, readOnly, false, Encoding.UTF8) {
        }

        public QueryString(int capacity, string str, bool readOnly, bool urlEncoded, Encoding encoding)
            : base(capacity) {
            if (!string.IsNullOrEmpty(str)) {
                FillFromString(str, urlEncoded, encoding);
            }

            IsReadOnly = readOnly;
        }

        public void MakeReadOnly() {
            IsReadOnly = true;
        }

        public void MakeReadWrite() {
            IsReadOnly = false;
        }

        public void FillFromString(string s) {
            // Treats the text as already decoded: names and values are stored exactly as they
            // appear.
            FillFromString(s, false, null);
        }

        /// <summary>
        /// Splits on '&amp;'. Within a segment the first '=' separates name from value and later
        /// '=' stay in the value, so "a=b=c" gives name "a" and value "b=c". A segment without '='
        /// is added with a null name and the whole segment as its value.
        /// </summary>
        public void FillFromString(string s, bool urlEncoded, Encoding encoding) {
            int l = (s != null) ? s.Length : 0;
            int i = 0;

            while (i < l) {
                // Skips a '?' at the start of a segment, so the leading '?' of Uri.Query does not
                // become part of the first name.
                if (s[i] == '?') {
                    i++;
                    continue;
                }
                int si = i;
                int ti = -1;

                for (; i < l; i++) {
                    char ch = s[i];

                    if (ch == '=') {
                        if (ti < 0)
                            ti = i;
                    }
                    else if (ch == '&')
                        break;
                }

                string name = null;
                string value;

                if (ti >= 0) {
                    name = s.Substring(si, ti - si);
                    value = s.Substring(ti + 1, i - ti - 1);
                }
                else
                    value = s.Substring(si, i - si);

                // Pairs joined with "&amp;" leave "amp;" before the next name after splitting on
                // '&'. The prefix is dropped here, so "a=1&amp;b=2" yields a=1 and b=2.
                if (name != null && name.StartsWith("amp;", StringComparison.OrdinalIgnoreCase))
                    name = name.Substring(4);

                // string.Compare ranks null below any string, so unnamed segments fall through to
                // Add. A repeated reserved parameter replaces the data deserialized earlier.
                if (string.Compare(name, UrlHelper.DataContextParameterName, true, CultureInfo.InvariantCulture) == 0) {
                    _datas = WebDataCollection.Deserialize(value);
                }
                else if (urlEncoded) {
                    Add(HttpUtility.UrlDecode(name, encoding), HttpUtility.UrlDecode(value, encoding));
                }
                else {
                    Add(name, value);
                }

                // A trailing '&' adds an entry with a null name and an empty value. For "a=1&"
                // (length 4) the scan stops at index 3 == l - 1, so (null, "") follows a=1.
                if (i == l - 1 && s[i] == '&')
                    Add(null, String.Empty);

                i++;
            }
        }

        /// <summary>
        /// Uses the same splitting rules as FillFromString, but on raw bytes. Every name and value
        /// is URL-decoded with encoding, and '?' is not skipped. The outer loop's i++ steps over
        /// each '&amp;'.
        /// </summary>
        public void FillFromEncodedBytes(byte[] bytes, Encoding encoding) {
            int l = (bytes != null) ? bytes.Length : 0;

            for (int i = 0; i < l; i++) {
                int si = i;
                int ti = -1;

                for (; i < l; i++) {
                    byte b = bytes[i];

                    if (b == '=') {
                        if (ti < 0)
                            ti = i;
                    }
                    else if (b == '&')
                        break;
                }

                string name, value;

                if (ti >= 0) {
                    name = HttpUtility.UrlDecode(bytes, si, ti - si, encoding);
                    value = HttpUtility.UrlDecode(bytes, ti + 1, i - ti - 1, encoding);
                }
                else {
                    name = null;
                    value = HttpUtility.UrlDecode(bytes, si, i - si, encoding);
                }

                if (name != null && name.StartsWith("amp;", StringComparison.OrdinalIgnoreCase))
                    name = name.Substring(4);

                if (string.Compare(name, UrlHelper.DataContextParameterName, true, CultureInfo.CurrentCulture) == 0) {
                    _datas = WebDataCollection.Deserialize(value);
                }
                else {
                    Add(name, value);
                }

                if (i == l - 1 && bytes[i] == '&')
                    Add(null, String.Empty);
            }
        }

        /// <summary>
        /// When true, ToString(bool) joins pairs with "&amp;amp;"; FillFromString reads such text
        /// back by dropping the "amp;" prefix.
        /// </summary>
        public bool EscapeParameterSeparator { get; set; }

        public void Reset() {
            // Clears only the name/value pairs. _datas stays as it is and still appears in
            // ToString.
            Clear();
        }
        
        public override string ToString() {
            return ToString(true);
        }

        /// <summary>
        /// Writes each key once per value, so key "a" holding "1" and "2" gives "a=1&amp;a=2". A
        /// null or empty key writes the value with no "=". With urlEncoded, keys and values pass
        /// through HttpUtility.UrlEncodeUnicode. The serialized context data is appended unencoded.
        /// </summary>
        public virtual string ToString(bool urlEncoded) {
            StringBuilder s = new StringBuilder();
            int count = Count;

            for (int i = 0; i < count; i++) {
                string key = GetKey(i);

                if (urlEncoded) {
                    key = HttpUtility.UrlEncodeUnicode(key);
                }
                string encodedKey = !string.IsNullOrEmpty(key) ? (key + "=") : "";

                // Each key's values are held in an ArrayList, reached here by index.
                ArrayList values = (ArrayList)BaseGet(i);
                int numValues = (values != null) ? values.Count : 0;

                if (i > 0) {
                    if (EscapeParameterSeparator) {
                        s.Append("&amp;");
                    }
                    else {
                        s.Append('&');
                    }
                }

                string valuesStr;
                if (numValues == 1) {
                    s.Append(encodedKey);
                    valuesStr = (string)values[0];
                    if (urlEncoded) {
                        valuesStr = HttpUtility.UrlEncodeUnicode(valuesStr);
                    }
                    s.Append(valuesStr);
                }
                else if (numValues == 0) {
                    s.Append(encodedKey);
                }
                else {
                    for (int j = 0; j < numValues; j++) {
                        if (j > 0) {
                            if (EscapeParameterSeparator) {
                                s.Append("&amp;");
                            }
                            else {
                                s.Append('&');
                            }
                        }
                        s.Append(encodedKey);
                        valuesStr = (string)values[j];
                        if (urlEncoded) {
                            valuesStr = HttpUtility.UrlEncodeUnicode(valuesStr);
                        }
                        s.Append(valuesStr);
                    }
                }
            }

            // Count is tested because reading Datas creates an empty collection, and an empty one
            // must write no reserved parameter.
            if (_datas != null && _datas.Count > 0) {
                if (count > 0) {
                    if (EscapeParameterSeparator) {
                        s.Append("&amp;");
                    }
                    else {
                        s.Append('&');
                    }
                }
                s.Append(UrlHelper.DataContextParameterName);
                s.Append('=');
                s.Append(_datas.Serialize());
            }
            return s.ToString();
        }

        public WebDataCollection Datas {
            // Creates an empty collection on first read, so callers can add data without a null
            // check.
            get { return _datas ?? (_datas = new WebDataCollection()); }
            set { _datas = value; }
        }
    }
}
