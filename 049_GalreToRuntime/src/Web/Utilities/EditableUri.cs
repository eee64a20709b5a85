/*
 * Wraps a System.Uri so its parts and query parameters can be edited, rebuilding the wrapped Uri
 * through UriBuilder when it is absolute. For a relative Uri, the parameter collection's
 * constructor splits the original string at the first '?' into a path and a query kept in fields,
 * and from then on those fields, not the Uri, back AbsolutePath, Query and PathAndQuery.
 * Parameters live in a case-insensitive dictionary. Each edit sets a dirty flag, and the query
 * text is rebuilt from the parameters on demand; ToString pushes the current parameters into Query
 * first. Non-string values are turned into text, and enumerables into a compact tagged binary form
 * carried as modified Base64.
 */
namespace GalreTo.Runtime.Web.Utilities
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Text;
    using GalreTo.Runtime.Utilities;
    using System.Globalization;
    using System.IO;
    using GalreTo.Runtime.Resources;

    /// <summary>
    /// Provides an editable <see cref="Uri"/>.
    /// </summary>
    public class EditableUri : IEquatable<EditableUri>
    {
        /// <summary>
        /// The wrapped Uri. Each setter that rebuilds through UriBuilder replaces it with a new
        /// instance, and it is the only state that Equals and GetHashCode look at.
        /// </summary>
        private Uri _uri;
        /// <summary>
        /// Query text for relative mode. Right after parsing it holds the text after the first '?',
        /// without that character. Once regenerated from the parameters it starts with '?', or it
        /// becomes null when there are none. For absolute URIs it stays null, which sends the Query
        /// setter into its UriBuilder branch.
        /// </summary>
        private string _query;
        /// <summary>
        /// Set by every change to the parameter collection, including the Set calls made while the
        /// constructor parses the query, so a parsed query with at least one parameter starts
        /// dirty. Only the relative-mode branches of Query and PathAndQuery clear it after
        /// rebuilding _query.
        /// </summary>
        private bool _queryDirty;
        /// <summary>
        /// Non-null only when the Uri was relative at construction, and it marks relative mode for
        /// the object's whole life. Holds the original string up to the first '?', or the whole
        /// string when there is no '?'.
        /// </summary>
        private string _absolutePath;
        /// <summary>
        /// Created by Init. Its constructor also fills _query and _absolutePath for relative URIs.
        /// </summary>
        private EditableUriParameterCollection _parameters;

        /// <summary>
        /// Maps URL encoding onto Uri.EscapeDataString and Uri.UnescapeDataString. Unescaping does
        /// not turn '+' into a space. Escaping percent-encodes reserved characters such as '&amp;',
        /// '=' and '?', so encoded names and values are not taken for separators when the query is
        /// parsed again.
        /// </summary>
        private class HttpUtility
        {
            public static string UrlDecode(string url)
            {
                return Uri.UnescapeDataString(url);
            }

            public static string UrlEncode(string url)
            {
                return Uri.EscapeDataString(url);
            }
        }

        /// <summary>
        /// Starts empty in relative mode. The null string becomes empty, which System.Uri accepts
        /// as a relative URI, so the path and query fields both start as empty strings.
        /// </summary>
        public EditableUri() : this(null, UriKind.Relative)
        {
        }

        /// <summary>
        /// Expects an absolute URI string, because Uri(string) rejects relative ones. That failure,
        /// like a null or empty string, surfaces as GalreToRuntimeException with the
        /// UriFormatException as its inner exception.
        /// </summary>
        public EditableUri(string uriString)
        {
            if (uriString == null)
            {
                uriString = string.Empty;
            }
            try
            {
                _uri = new Uri(uriString);
            }
            catch (UriFormatException e)
            {
                throw new GalreToRuntimeException(SR.GetString("invalidUri", uriString), e);
            }
            // Init must follow the assignment of _uri, because the parameter collection reads the
            // Uri to choose between relative and absolute mode and to parse the query.
            Init();
        }

        /// <summary>
        /// The kind decides the mode. UriKind.Relative leads to the query being parsed from the
        /// original string into fields, while RelativeOrAbsolute gives whichever kind System.Uri
        /// recognises.
        /// </summary>
        public EditableUri(string uriString, UriKind uriKind)
        {
            if (uriString == null)
            {
                uriString = string.Empty;
            }
            try
            {
                _uri = new Uri(uriString, uriKind);
            }
            catch (UriFormatException e)
            {
                throw new GalreToRuntimeException(SR.GetString("invalidUri", uriString), e);
            }
            Init();
        }

        /// <summary>
        /// Wraps an existing Uri as it is, and its IsAbsoluteUri picks the mode.
        /// </summary>
        public EditableUri(Uri uri)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }
            _uri = uri;
            Init();
        }

        /// <summary>
        /// Resolves relativeUri against baseUri. Only a UriFormatException is wrapped, with the
        /// relative string in the message.
        /// </summary>
        public EditableUri(Uri baseUri, string relativeUri)
        {
            try
            {
                _uri = new Uri(baseUri, relativeUri);
            }
            catch (UriFormatException e)
            {
                throw new GalreToRuntimeException(SR.GetString("invalidUri", relativeUri), e);
            }
            Init();
        }

        /// <summary>
        /// Same resolution with a Uri argument. Exceptions from the Uri constructor propagate
        /// unwrapped here.
        /// </summary>
        public EditableUri(Uri baseUri, Uri relativeUri)
        {
            _uri = new Uri(baseUri, relativeUri);
            Init();
        }

        public override string ToString()
        {
            Query = _parameters.GetQueryString();
            if (_absolutePath != null)
            {
                return PathAndQuery;
            }
            return _uri.ToString();
        }

        /// <summary>
        /// Building the collection parses the current query once. Later changes to the wrapped Uri
        /// through the setters do not parse it again.
        /// </summary>
        private void Init()
        {
            _parameters = new EditableUriParameterCollection(this);
        }

        /// <summary>
        /// Relative mode reads and writes the _absolutePath field, and a null or empty value
        /// becomes "/". Absolute mode rebuilds the Uri with the new path and keeps the query and
        /// fragment through ExtraValue.
        /// </summary>
        public virtual string AbsolutePath
        {
            get
            {
                if (_absolutePath != null)
                {
                    return _absolutePath;
                }
                return _uri.AbsolutePath;
            }
            set
            {
                if (_absolutePath != null)
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        _absolutePath = "/";
                    }
                    else
                    {
                        _absolutePath = value;
                    }
                }
                else
                {
                    _uri = new UriBuilder(_uri.Scheme, _uri.Host, _uri.Port, value, ExtraValue).Uri;
                }
            }
        }

        /// <summary>
        /// Reads the wrapped Uri directly, which System.Uri does not support for a relative Uri. In
        /// absolute mode it reflects parameter edits only after ToString or a Query assignment.
        /// </summary>
        public string AbsoluteUri
        {
            get
            {
                return _uri.AbsoluteUri;
            }
        }

        public virtual string DnsSafeHost
        {
            get
            {
                return _uri.DnsSafeHost;
            }
        }

        /// <summary>
        /// Normalises the value to start with '#', then prepends the current Query so the rebuilt
        /// Uri keeps it. For example, Query "?a=1" and value "top" give the extra value "?a=1#top".
        /// A null or empty value leaves only the query, which removes the fragment. The path comes
        /// from _uri.AbsolutePath.
        /// </summary>
        public virtual string Fragment
        {
            get
            {
                return _uri.Fragment;
            }
            set
            {
                if (!string.IsNullOrEmpty(value) && value[0] != '#')
                {
                    value = '#' + value;
                }

                // keep Query
                if (!string.IsNullOrEmpty(Query))
                {
                    value = Query + value;
                }
                _uri = new UriBuilder(_uri.Scheme, _uri.Host, _uri.Port, _uri.AbsolutePath, value).Uri;
            }
        }

        /// <summary>
        /// When true, Append joins parameters with "&amp;amp;" instead of '&amp;'. It is false by
        /// default.
        /// </summary>
        public bool EscapeParameterSeparator
        {
            get;
            set;
        }

        /// <summary>
        /// Rebuilds with the new host and keeps scheme, port, path, and the query and fragment from
        /// ExtraValue. Like the other UriBuilder setters, it reads _uri.Scheme, which System.Uri
        /// supports only on absolute URIs.
        /// </summary>
        public virtual string Host
        {
            get
            {
                return _uri.Host;
            }
            set
            {
                _uri = new UriBuilder(_uri.Scheme, value, _uri.Port, _uri.AbsolutePath, ExtraValue).Uri;
            }
        }

        public bool IsAbsoluteUri
        {
            get
            {
                return _uri.IsAbsoluteUri;
            }
        }

        public bool IsUnc
        {
            get
            {
                return _uri.IsUnc;
            }
        }

        public string LocalPath
        {
            get
            {
                return _uri.LocalPath;
            }
        }

        public string OriginalString
        {
            get
            {
                return _uri.OriginalString;
            }
        }

        /// <summary>
        /// Internal alias of GetComponents, used by BasePathAndQuery.
        /// </summary>
        internal string GetParts(UriComponents uriParts, UriFormat formatAs)
        {
            return GetComponents(uriParts, formatAs);
        }

        /// <summary>
        /// Note: Silverlight specific version
        /// </summary>
        public string BasePathAndQuery
        {
            get
            {
                if (!_uri.IsAbsoluteUri)
                {
                    throw new InvalidOperationException(SR.GetString("net_uri_NotAbsolute"));
                }
                // Path and query come back in escaped form. The absolute check above runs first,
                // so a relative Uri never reaches GetComponents.
                string pathAndQuery = GetParts(UriComponents.Path | UriComponents.Query, UriFormat.UriEscaped);
                return pathAndQuery;
            }
        }

        /// <summary>
        /// In relative mode the path field is joined with the query field, and the query is
        /// regenerated first when parameters changed. For example, path "page" with parameter a=1
        /// gives "page?a=1". When no parameters were parsed or set, the field is the text after the
        /// original '?', so "page?" gives "page". Absolute mode defers to BasePathAndQuery.
        /// </summary>
        public string PathAndQuery
        {
            get
            {
                if (_absolutePath != null)
                {
                    if (_queryDirty)
                    {
                        _query = _parameters.GetQueryString();
                        _queryDirty = false;
                    }
                    return _absolutePath + _query;
                }
                return BasePathAndQuery;
            }
        }

        private string ExtraValue
        {
            get
            {
                string extra;
                if (!string.IsNullOrEmpty(_uri.Query))
                {
                    extra = _uri.Query;
                }
                else
                {
                    extra = null;
                }
                if (!string.IsNullOrEmpty(_uri.Fragment))
                {
                    extra = extra + _uri.Fragment;
                }
                else
                {
                    extra = extra ?? _uri.Fragment;
                }
                return extra;
            }
        }

        /// <summary>
        /// Rebuilds with the new port and keeps path, query and fragment.
        /// </summary>
        public virtual int Port
        {
            get
            {
                return _uri.Port;
            }
            set
            {
                _uri = new UriBuilder(_uri.Scheme, _uri.Host, value, _uri.AbsolutePath, ExtraValue).Uri;
            }
        }

        /// <summary>
        /// In relative mode, when parameters have changed, the getter regenerates the query from
        /// them. A regenerated value is null if the collection is empty, and then the wrapped Uri's
        /// query is returned instead.
        /// </summary>
        public virtual string Query
        {
            get
            {
                // Regeneration happens only when parameters changed and the object is in relative
                // mode. In absolute mode _query stays null, so the wrapped Uri's query is
                // returned, and parameter edits show there only after ToString.
                if (_queryDirty && _absolutePath != null)
                {
                    _query = _parameters.GetQueryString();
                    _queryDirty = false;
                }
                if (_query != null)
                {
                    return _query;
                }
                return _uri.Query;
            }
            set
            {
                // A non-null _query means relative mode. The text is stored as given, with null
                // becoming empty, and the wrapped Uri is left alone. No '?' is added here, and
                // PathAndQuery joins the path and this text directly. _queryDirty is not cleared,
                // so a parameter change made since the last rebuild replaces this text on the next
                // read.
                if (_query != null)
                {
                    if (value == null)
                    {
                        _query = string.Empty;
                    }
                    else
                    {
                        _query = value;
                    }
                }
                else
                {
                    // The absolute branch prefixes '?' when it is missing and appends the current
                    // fragment so it survives the rebuild. For example, "a=1" with fragment "#top"
                    // becomes "?a=1#top". A null value with a fragment leaves only the fragment,
                    // which clears the query.
                    if (value != null && value[0] != '?')
                    {
                        value = '?' + value;
                    }

                    // keep Fragment
                    if (IsAbsoluteUri && !string.IsNullOrEmpty(Fragment))
                    {
                        value = value + Fragment;
                    }
                    _uri = new UriBuilder(_uri.Scheme, _uri.Host, _uri.Port, _uri.AbsolutePath, value).Uri;
                }
            }
        }

        public virtual string Scheme
        {
            get
            {
                return _uri.Scheme;
            }
            // Rebuilds with the new scheme but passes the current port number explicitly. This
            // includes a scheme default such as 80, so switching from http keeps 80 unless Port is
            // set as well.
            set
            {
                _uri = new UriBuilder(value, _uri.Host, _uri.Port, _uri.AbsolutePath, ExtraValue).Uri;
            }
        }

        public bool UserEscaped
        {
            get
            {
                return _uri.UserEscaped;
            }
        }

        public string UserInfo
        {
            get
            {
                return _uri.UserInfo;
            }
            set
            {
                // The builder starts without user information, so a null or empty value removes
                // any existing user name and password.
                UriBuilder builder = new UriBuilder(_uri.Scheme, _uri.Host, _uri.Port, _uri.AbsolutePath, ExtraValue);

                // apply user/password
                if (!string.IsNullOrEmpty(value))
                {
                    // Splits at the first ':'. For example, "name:pass" gives user "name" and
                    // password "pass". Without a colon, the whole value is the user name.
                    int index = value.IndexOf(':');
                    if (index != -1)
                    {
                        builder.Password = value.Substring(index + 1);
                        builder.UserName = value.Substring(0, index);
                    }
                    else
                    {
                        builder.UserName = value;
                    }
                }
                _uri = builder.Uri;
            }
        }

        /// <summary>
        /// Returns the current wrapped instance. Absolute-mode setters replace it, so a reference
        /// taken earlier does not see later edits.
        /// </summary>
        public Uri Uri
        {
            get
            {
                return _uri;
            }
        }

        /// <summary>
        /// The same collection for the object's whole lifetime, created by Init.
        /// </summary>
        public EditableUriParameterCollection Parameters
        {
            get
            {
                return _parameters;
            }
        }

        public string GetComponents(UriComponents components, UriFormat format)
        {
            return _uri.GetComponents(components, format);
        }

        public bool IsBaseOf(Uri uri)
        {
            return _uri.IsBaseOf(uri);
        }

        public Uri MakeRelativeUri(Uri toUri)
        {
            return _uri.MakeRelativeUri(toUri);
        }

        /// <summary>
        /// Hash and equality use only the wrapped Uri. The relative-mode path and query fields, and
        /// parameter edits not yet written by ToString, take no part.
        /// </summary>
        public override int GetHashCode()
        {
            return _uri.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as EditableUri);
        }

        /// <summary>
        /// A null argument gives false. The operators below handle a null left operand themselves.
        /// </summary>
        public bool Equals(EditableUri other)
        {
            return !ReferenceEquals(other, null) && _uri.Equals(other._uri);
        }

        /// <summary>
        /// Two null references are equal. A null left side with a non-null right side is unequal.
        /// Otherwise Equals decides.
        /// </summary>
        public static bool operator ==(EditableUri uri1, EditableUri uri2)
        {
            if (ReferenceEquals(uri1, null))
                return ReferenceEquals(uri2, null);
            return uri1.Equals(uri2);
        }

        public static bool operator !=(EditableUri uri1, EditableUri uri2)
        {
            if (ReferenceEquals(uri1, null))
                return !ReferenceEquals(uri2, null);
            return !uri1.Equals(uri2);
        }

        /// <summary>
        /// Holds the owner's query parameters in a dictionary keyed case-insensitively and turns
        /// them back into query text. It writes the owner's private fields directly: the
        /// constructor sets the relative-mode path and query, and each change sets the dirty flag.
        /// </summary>
        public sealed class EditableUriParameterCollection : IEnumerable<KeyValuePair<string, object>>
        {
            /// <summary>
            /// Owner whose _query, _absolutePath and _queryDirty this collection updates.
            /// </summary>
            private EditableUri _uri;
            /// <summary>
            /// OrdinalIgnoreCase keys mean "ID" and "id" name one parameter, and a later Set under
            /// either spelling overwrites the value.
            /// </summary>
            private Dictionary<string, object> _dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// Runs from Init. For a relative Uri it splits OriginalString at the first '?' into
            /// the owner's path and query fields, because Uri.Query is not available on a relative
            /// Uri. For an absolute Uri it parses Uri.Query, which keeps its leading '?'.
            /// </summary>
            internal EditableUriParameterCollection(EditableUri uri)
            {
                _uri = uri;

                string query;
                if (!_uri.IsAbsoluteUri)
                {
                    int i = _uri.OriginalString.IndexOf('?');
                    if (i >= 0)
                    {
                        _uri._query = _uri.OriginalString.Substring(i + 1);
                        _uri._absolutePath = _uri.OriginalString.Substring(0, i);
                    }
                    else
                    {
                        _uri._query = string.Empty;
                        _uri._absolutePath = _uri.OriginalString;
                    }
                    query = _uri._query;
                }
                else
                {
                    query = _uri.Uri.Query;
                }
                // A null query counts as empty and leaves the collection empty.
                int length = (query == null ? 0 : query.Length);
                int startIndex = 0;

                // Each pass reads one '&'-separated segment. For "?a=1&b=x%20y", the '?' is
                // skipped, then a = "1" and b = "x y" are stored.
                while (startIndex < length)
                {
                    // skip the interrogation
                    if (query[startIndex] == '?')
                    {
                        startIndex++;
                        continue;
                    }

                    int startName = startIndex;
                    int index = -1;

                    // Scans to the next '&' or the end and remembers only the first '='. Later '='
                    // signs stay in the value, so "k=ab==" gives name "k" and value "ab==", which
                    // keeps Base64 padding intact.
                    while (startIndex < length)
                    {
                        char c = query[startIndex];
                        if (c == '=')
                        {
                            if (index < 0)
                            {
                                index = startIndex;
                            }
                        }
                        else if (c == '&')
                        {
                            break;
                        }
                        startIndex++;
                    }

                    string name = null;
                    string value = null;
                    // With an '=', the text splits around it. Without one, the whole segment
                    // becomes a value stored under the empty name, so "flag" is stored as "" =
                    // "flag". Several such segments overwrite one another, and an empty segment
                    // from "&&" stores "" = "".
                    if (index >= 0)
                    {
                        name = query.Substring(startName, index - startName);
                        value = query.Substring(index + 1, startIndex - index - 1);
                    }
                    else
                    {
                        value = query.Substring(startName, startIndex - startName);
                    }
                    if (name != null)
                    {
                        // Strips what is left of an "&amp;" separator, so a query written with
                        // EscapeParameterSeparator parses back to the same names.
                        if (name.StartsWith("amp;", StringComparison.OrdinalIgnoreCase))
                        {
                            name = name.Substring(4);
                        }

                        // Names and values are URL-decoded before storing, so the dictionary holds
                        // plain strings and GetValue converts them on demand. A repeated name
                        // keeps only its last value, because Set overwrites.
                        Set(HttpUtility.UrlDecode(name), HttpUtility.UrlDecode(value));
                    }
                    else
                    {
                        Set(string.Empty, HttpUtility.UrlDecode(value));
                    }

                    // Steps over the '&' that ended the segment. A trailing '&' therefore ends the
                    // loop without adding an empty parameter.
                    startIndex++;// move to the next Parameter
                }
            }

            /// <summary>
            /// Type tags for the binary form of enumerable values. Each is written as a single byte
            /// equal to its position, since no values are given explicitly. Inserting or reordering
            /// members changes the byte of every later member, so text encoded before such a change
            /// would decode as other types.
            /// </summary>
            private enum Marker : byte
            {
                Null,

                // C# Types must be ordered in TypeCode Order

                BooleanTrue,
                BooleanFalse,
                Byte,
                Char,
                DateTimeAsByte,
                DateTimeAsUInt16,
                DateTimeAsUInt32,
                DateTimeAsUInt64,
                DateTimeAsDateLocal,
                DateTimeAsDateUtc,
                DateTimeAsDateUnspecified,
                DateTimeAsDateTimeLocal,
                DateTimeAsDateTimeUtc,
                DateTimeAsDateTimeUnspecified,
                DBNull,

                DecimalAsString,
                Decimal,

                DoubleAsString,
                Double,

                Int16AsSByte,
                Int16,

                Int32AsSByte,
                Int32AsInt16,
                Int32,

                Int64AsSByte,
                Int64AsInt16,
                Int64AsInt32,
                Int64,

                UInt16AsByte,
                UInt16,

                UInt32AsByte,
                UInt32AsUInt16,
                UInt32,

                UInt64AsByte,
                UInt64AsUInt16,
                UInt64AsUInt32,
                UInt64,

                SByte,
                SingleAsString,
                Single,
                String,

                // C# Types after TypeCode

                Guid,
                TimeSpan,
                ByteArray,
                LongByteArray,
                EmptyEnumerable,
                Enumerable,
                LongEnumerable,

                // For serializables not handled by the previous Types !!!!

                Serializable
            }

            /// <summary>
            /// Reads one tagged value written by Write: a marker byte, then the payload that marker
            /// implies. Narrowed markers are widened back to the original type, so an Int32 written
            /// as one signed byte comes back as an int, not an sbyte. Any unhandled marker raises
            /// NotSupportedException, which Deserialize wraps in a GalreToRuntimeException.
            /// </summary>
            private static object Read(BinaryReader reader)
            {
                Marker marker = (Marker)reader.ReadByte();
                switch (marker)
                {
                    case Marker.Null:
                        return null;

                    case Marker.BooleanFalse:
                        return false;

                    case Marker.BooleanTrue:
                        return true;

                    case Marker.Byte:
                        return reader.ReadByte();

                    case Marker.Char:
                        return reader.ReadChar();

                    // Tick forms build the DateTime from the tick count alone, so its Kind is
                    // Unspecified.
                    case Marker.DateTimeAsByte:
                        return new DateTime(reader.ReadByte());

                    case Marker.DateTimeAsUInt16:
                        return new DateTime(reader.ReadUInt16());

                    case Marker.DateTimeAsUInt32:
                        return new DateTime(reader.ReadUInt32());

                    case Marker.DateTimeAsUInt64:
                        return new DateTime((long)reader.ReadUInt64());

                    // Date-only markers carry year in two bytes, then month and day in one byte
                    // each. The marker itself holds the DateTimeKind, and the time is midnight.
                    case Marker.DateTimeAsDateLocal:
                    case Marker.DateTimeAsDateUtc:
                    case Marker.DateTimeAsDateUnspecified:
                        ushort year = reader.ReadUInt16();
                        byte month = reader.ReadByte();
                        byte day = reader.ReadByte();
                        DateTimeKind kind;
                        if (marker == Marker.DateTimeAsDateUnspecified)
                        {
                            kind = DateTimeKind.Unspecified;
                        }
                        else if (marker == Marker.DateTimeAsDateUtc)
                        {
                            kind = DateTimeKind.Utc;
                        }
                        else
                        {
                            kind = DateTimeKind.Local;
                        }
                        return new DateTime(year, month, day, 0, 0, 0, kind);

                    case Marker.DateTimeAsDateTimeLocal:
                    case Marker.DateTimeAsDateTimeUtc:
                    case Marker.DateTimeAsDateTimeUnspecified:
                        // Reuses the year, month, day and kind variables declared in the previous
                        // section, which is legal because a switch block is one scope. Each is
                        // assigned again before use.
                        year = reader.ReadUInt16();
                        month = reader.ReadByte();
                        day = reader.ReadByte();
                        byte hour = reader.ReadByte();
                        byte minute = reader.ReadByte();
                        byte second = reader.ReadByte();
                        if (marker == Marker.DateTimeAsDateTimeUnspecified)
                        {
                            kind = DateTimeKind.Unspecified;
                        }
                        else if (marker == Marker.DateTimeAsDateTimeUtc)
                        {
                            kind = DateTimeKind.Utc;
                        }
                        else
                        {
                            kind = DateTimeKind.Local;
                        }
                        return new DateTime(year, month, day, hour, minute, second, kind);

                    case Marker.DBNull:
                        return DBNull.Value;

                    case Marker.DecimalAsString:
                        return decimal.Parse(reader.ReadString(), CultureInfo.InvariantCulture);

                    // Exact form: the four Int32 values of decimal.GetBits, which the
                    // decimal(int[]) constructor accepts.
                    case Marker.Decimal:
                        int[] bits = new int[4];
                        for (int i = 0; i < bits.Length; i++)
                        {
                            bits[i] = reader.ReadInt32();
                        }
                        return new decimal(bits);

                    case Marker.DoubleAsString:
                        return double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);

                    case Marker.Double:
                        return reader.ReadDouble();

                    case Marker.Guid:
                        return new Guid(reader.ReadBytes(16));

                    case Marker.Int16:
                        return reader.ReadInt16();

                    case Marker.Int32:
                        return reader.ReadInt32();

                    case Marker.Int64:
                        return reader.ReadInt64();

                    case Marker.Int16AsSByte:
                        return (short)reader.ReadSByte();

                    case Marker.Int32AsInt16:
                        return (int)reader.ReadInt16();

                    case Marker.Int32AsSByte:
                        return (int)reader.ReadSByte();

                    case Marker.Int64AsSByte:
                        return (long)reader.ReadSByte();

                    case Marker.Int64AsInt16:
                        return (long)reader.ReadInt16();

                    case Marker.Int64AsInt32:
                        return (long)reader.ReadInt32();

                    // ReadLength checks the Int32 length before any bytes are read.
                    case Marker.LongByteArray:
                        return reader.ReadBytes(ReadLength(reader));

                    // Short form with a single length byte, so at most 255 bytes.
                    case Marker.ByteArray:
                        return reader.ReadBytes(reader.ReadByte());

                    // Elements are read recursively into an object[], whatever collection type was
                    // written, so nested enumerables come back as nested object arrays.
                    case Marker.LongEnumerable:
                        int lLength = ReadLength(reader);
                        Array lEnumerable = Array.CreateInstance(typeof(object), lLength);
                        for (int i = 0; i < lEnumerable.Length; i++)
                        {
                            lEnumerable.SetValue(Read(reader), i);
                        }
                        return lEnumerable;

                    case Marker.Enumerable:
                        int length = reader.ReadByte();
                        Array enumerable = Array.CreateInstance(typeof(object), length);
                        for (int i = 0; i < enumerable.Length; i++)
                        {
                            enumerable.SetValue(Read(reader), i);
                        }
                        return enumerable;

                    // An empty enumerable is written as a marker with no count and read back as an
                    // empty object[].
                    case Marker.EmptyEnumerable:
                        return new object[0];

                    case Marker.Single:
                        return reader.ReadSingle();

                    case Marker.SingleAsString:
                        return float.Parse(reader.ReadString(), CultureInfo.InvariantCulture);

                    case Marker.String:
                        return reader.ReadString();

                    case Marker.SByte:
                        return reader.ReadSByte();

                    case Marker.TimeSpan:
                        return new TimeSpan(reader.ReadInt64());

                    case Marker.UInt16:
                        return reader.ReadUInt16();

                    case Marker.UInt32:
                        return reader.ReadUInt32();

                    case Marker.UInt64:
                        return reader.ReadUInt64();

                    case Marker.UInt16AsByte:
                        return (ushort)reader.ReadByte();

                    case Marker.UInt32AsUInt16:
                        return (uint)reader.ReadUInt16();

                    case Marker.UInt32AsByte:
                        return (uint)reader.ReadByte();

                    case Marker.UInt64AsByte:
                        return (ulong)reader.ReadByte();

                    case Marker.UInt64AsUInt16:
                        return (ulong)reader.ReadUInt16();

                    case Marker.UInt64AsUInt32:
                        return (ulong)reader.ReadUInt32();

                    default:
                        throw new NotSupportedException("Marker: " + marker);
                }
            }

            /// <summary>
            /// Rejects a negative length, or one larger than the bytes left in the stream, with
            /// EndOfStreamException. A count read from corrupt input is thereby bounded by what is
            /// actually left. It needs a stream that reports Length and Position; Deserialize uses
            /// a MemoryStream.
            /// </summary>
            private static int ReadLength(BinaryReader reader)
            {
                int length = reader.ReadInt32();
                Stream stream = reader.BaseStream;
                if (length < 0 || length > stream.Length - stream.Position)
                {
                    throw new EndOfStreamException();
                }
                return length;
            }

            /// <summary>
            /// Writes one value as a marker byte followed by the shortest payload the type's rules
            /// allow. The form is chosen by TypeCode and, for other types, by runtime checks.
            /// Values with no matching form throw GalreToRuntimeException naming the type.
            /// </summary>
            private static void Write(BinaryWriter writer, object value)
            {
                if (value == null)
                {
                    writer.Write((byte)Marker.Null);
                    return;
                }

                TypeCode typeCode = Type.GetTypeCode(value.GetType());
                switch (typeCode)
                {
                    case TypeCode.Boolean:
                        bool b = (bool)value;
                        writer.Write(b ? (byte)Marker.BooleanTrue : (byte)Marker.BooleanFalse);
                        break;

                    case TypeCode.Byte:
                        writer.Write((byte)Marker.Byte);
                        writer.Write((byte)value);
                        break;

                    case TypeCode.Char:
                        writer.Write((byte)Marker.Char);
                        writer.Write((char)value);
                        break;

                    #region Date

                    // Dates take one of three forms. Midnight is written as a date only (4 bytes
                    // after the marker), whole seconds as date and time (7 bytes), and anything
                    // else as raw ticks. The first two keep Kind in the marker, and the ticks form
                    // does not.
                    case TypeCode.DateTime:
                        DateTime date = (DateTime)value;
                        if (date.TimeOfDay == TimeSpan.Zero)
                        {
                            switch (date.Kind)
                            {
                                case DateTimeKind.Local: writer.Write((byte)Marker.DateTimeAsDateLocal); break;
                                case DateTimeKind.Utc: writer.Write((byte)Marker.DateTimeAsDateUtc); break;
                                case DateTimeKind.Unspecified: writer.Write((byte)Marker.DateTimeAsDateUnspecified); break;
                            }

                            writer.Write((ushort)date.Year);
                            writer.Write((byte)date.Month);
                            writer.Write((byte)date.Day);
                            return;
                        }
                        if (date.Millisecond == 0)
                        {
                            switch (date.Kind)
                            {
                                case DateTimeKind.Local: writer.Write((byte)Marker.DateTimeAsDateTimeLocal); break;
                                case DateTimeKind.Utc: writer.Write((byte)Marker.DateTimeAsDateTimeUtc); break;
                                case DateTimeKind.Unspecified: writer.Write((byte)Marker.DateTimeAsDateTimeUnspecified); break;
                            }

                            writer.Write((ushort)date.Year);
                            writer.Write((byte)date.Month);
                            writer.Write((byte)date.Day);
                            writer.Write((byte)date.Hour);
                            writer.Write((byte)date.Minute);
                            writer.Write((byte)date.Second);
                            return;
                        }
                        // uint.MaxValue ticks is about 429 seconds after 0001-01-01 00:00, so the
                        // smaller tick forms cover only the first minutes of year 1.
                        long ticks = ((DateTime)value).Ticks;
                        if (ticks <= byte.MaxValue)
                        {
                            writer.Write((byte)Marker.DateTimeAsByte);
                            writer.Write((byte)ticks);
                        }
                        else if (ticks <= ushort.MaxValue)
                        {
                            writer.Write((byte)Marker.DateTimeAsUInt16);
                            writer.Write((ushort)ticks);
                        }
                        else if (ticks <= uint.MaxValue)
                        {
                            writer.Write((byte)Marker.DateTimeAsUInt32);
                            writer.Write((uint)ticks);
                        }
                        else
                        {
                            writer.Write((byte)Marker.DateTimeAsUInt64);
                            writer.Write((ulong)ticks);
                        }
                        break;

                    #endregion

                    case TypeCode.DBNull:
                        writer.Write((byte)Marker.DBNull);
                        break;

                    // The invariant string is used when it is under 15 characters, costing its
                    // length plus a length prefix; otherwise the 16 bytes of GetBits are written.
                    // For example, 12.5m is written as "12.5".
                    case TypeCode.Decimal:
                        decimal d = (decimal)value;
                        string s = d.ToString(CultureInfo.InvariantCulture);
                        if (s.Length < 15)
                        {
                            writer.Write((byte)Marker.DecimalAsString);
                            writer.Write(s);
                        }
                        else
                        {
                            writer.Write((byte)Marker.Decimal);
                            int[] bits = decimal.GetBits(d);
                            for (int i = 0; i < bits.Length; i++)
                            {
                                writer.Write(bits[i]);
                            }
                        }
                        break;

                    // Invariant strings under 7 characters are written as text, for example 0.5 as
                    // "0.5". Longer ones, such as 0.1234567, use the 8-byte binary form.
                    case TypeCode.Double:
                        double db = (double)value;
                        s = db.ToString(CultureInfo.InvariantCulture);
                        if (s.Length < 7)
                        {
                            writer.Write((byte)Marker.DoubleAsString);
                            writer.Write(s);
                        }
                        else
                        {
                            writer.Write((byte)Marker.Double);
                            writer.Write(db);
                        }
                        break;

                    // Values from -128 to 127 take one signed byte after the marker, and others
                    // take two.
                    case TypeCode.Int16:
                        short sh = (short)value;
                        if (sh <= sbyte.MaxValue && sh >= sbyte.MinValue)
                        {
                            writer.Write((byte)Marker.Int16AsSByte);
                            writer.Write((sbyte)sh);
                        }
                        else
                        {
                            writer.Write((byte)Marker.Int16);
                            writer.Write(sh);
                        }
                        break;

                    // For example, 100 takes one byte, 1000 two bytes and 100000 four bytes after
                    // the marker. Read returns each as an int.
                    case TypeCode.Int32:
                        int n = (int)value;
                        if (n <= sbyte.MaxValue && n >= sbyte.MinValue)
                        {
                            writer.Write((byte)Marker.Int32AsSByte);
                            writer.Write((sbyte)n);
                        }
                        else if (n <= short.MaxValue && n >= short.MinValue)
                        {
                            writer.Write((byte)Marker.Int32AsInt16);
                            writer.Write((short)n);
                        }
                        else
                        {
                            writer.Write((byte)Marker.Int32);
                            writer.Write(n);
                        }
                        break;

                    // Same narrowing over four widths, from one byte up to eight.
                    case TypeCode.Int64:
                        long l = (long)value;
                        if (l <= sbyte.MaxValue && l >= sbyte.MinValue)
                        {
                            writer.Write((byte)Marker.Int64AsSByte);
                            writer.Write((sbyte)l);
                        }
                        else if (l <= short.MaxValue && l >= short.MinValue)
                        {
                            writer.Write((byte)Marker.Int64AsInt16);
                            writer.Write((short)l);
                        }
                        else if (l <= int.MaxValue && l >= int.MinValue)
                        {
                            writer.Write((byte)Marker.Int64AsInt32);
                            writer.Write((int)l);
                        }
                        else
                        {
                            writer.Write((byte)Marker.Int64);
                            writer.Write(l);
                        }
                        break;

                    case TypeCode.SByte:
                        writer.Write((byte)Marker.SByte);
                        writer.Write((sbyte)value);
                        break;

                    // Only strings of at most two characters, such as "42" or "-1", are written as
                    // text. "1.5" has three characters and takes the 4-byte form.
                    case TypeCode.Single:
                        float ft = (float)value;
                        s = ft.ToString(CultureInfo.InvariantCulture);
                        if (s.Length + 1 < 4)
                        {
                            writer.Write((byte)Marker.SingleAsString);
                            writer.Write(s);
                        }
                        else
                        {
                            writer.Write((byte)Marker.Single);
                            writer.Write(ft);
                        }
                        break;

                    // BinaryWriter prefixes the string with its length, which ReadString uses.
                    case TypeCode.String:
                        writer.Write((byte)Marker.String);
                        writer.Write((string)value);
                        break;

                    // Unsigned values narrow the same way, with a byte as the smallest form.
                    case TypeCode.UInt16:
                        ushort us = (ushort)value;
                        if (us <= byte.MaxValue)
                        {
                            writer.Write((byte)Marker.UInt16AsByte);
                            writer.Write((byte)us);
                        }
                        else
                        {
                            writer.Write((byte)Marker.UInt16);
                            writer.Write(us);
                        }
                        break;

                    case TypeCode.UInt32:
                        uint ui = (uint)value;
                        if (ui <= byte.MaxValue)
                        {
                            writer.Write((byte)Marker.UInt32AsByte);
                            writer.Write((byte)ui);
                        }
                        else if (ui <= ushort.MaxValue)
                        {
                            writer.Write((byte)Marker.UInt32AsUInt16);
                            writer.Write((ushort)ui);
                        }
                        else
                        {
                            writer.Write((byte)Marker.UInt32);
                            writer.Write(ui);
                        }
                        break;

                    case TypeCode.UInt64:
                        ulong ul = (ulong)value;
                        if (ul <= byte.MaxValue)
                        {
                            writer.Write((byte)Marker.UInt64AsByte);
                            writer.Write((byte)ul);
                        }
                        else if (ul <= ushort.MaxValue)
                        {
                            writer.Write((byte)Marker.UInt64AsUInt16);
                            writer.Write((ushort)ul);
                        }
                        else if (ul <= uint.MaxValue)
                        {
                            writer.Write((byte)Marker.UInt64AsUInt32);
                            writer.Write((uint)ul);
                        }
                        else
                        {
                            writer.Write((byte)Marker.UInt64);
                            writer.Write(ul);
                        }
                        break;


                    // TypeCode.Object values end up here. Guid and TimeSpan have fixed forms, byte
                    // arrays are written raw after a length, and any other IEnumerable is written
                    // element by element. Strings never reach this branch, so they are not split
                    // into characters.
                    default:
                        if (value is Guid)
                        {
                            // Guid.ToByteArray gives 16 bytes, matching Read's ReadBytes(16).
                            byte[] bGuid = ((Guid)value).ToByteArray();
                            writer.Write((byte)Marker.Guid);
                            writer.Write(bGuid);
                            break;
                        }
                        if (value is TimeSpan)
                        {
                            writer.Write((byte)Marker.TimeSpan);
                            writer.Write(((TimeSpan)value).Ticks);
                            break;
                        }
                        byte[] bytes = value as byte[];
                        if (bytes != null)
                        {
                            // Arrays under 256 bytes use a one-byte length. A 300-byte array, for
                            // example, takes the LongByteArray form with an Int32 length.
                            if (bytes.Length < 256)
                            {
                                writer.Write((byte)Marker.ByteArray);
                                writer.Write((byte)bytes.Length);
                            }
                            else
                            {
                                writer.Write((byte)Marker.LongByteArray);
                                writer.Write(bytes.Length);
                            }
                            writer.Write(bytes);
                            break;
                        }
                        System.Collections.IEnumerable enumerable = value as System.Collections.IEnumerable;
                        if (enumerable != null)
                        {
                            // The enumerable is walked twice, once to count and once to write, so
                            // the source has to yield the same items on each pass for the header
                            // count to match the elements written.
                            int count = 0;
                            System.Collections.IEnumerator enumerator = enumerable.GetEnumerator();
                            while (enumerator.MoveNext())
                            {
                                count++;
                            }
                            // Zero elements give EmptyEnumerable with no count. Up to 255 use a
                            // byte count, and more use an Int32.
                            if (count == 0)
                            {
                                writer.Write((byte)Marker.EmptyEnumerable);
                            }
                            else
                            {
                                if (count < 256)
                                {
                                    writer.Write((byte)Marker.Enumerable);
                                    writer.Write((byte)count);
                                }
                                else
                                {
                                    writer.Write((byte)Marker.LongEnumerable);
                                    writer.Write(count);
                                }
                                enumerator = enumerable.GetEnumerator();
                                while (enumerator.MoveNext())
                                {
                                    Write(writer, enumerator.Current);
                                }
                            }
                            break;
                        }
                        throw new GalreToRuntimeException(SR.GetString("unsupportedUriParameterType", value.GetType().FullName));
                }
            }

            /// <summary>
            /// Returns null for an empty collection. Otherwise it returns "?" followed by
            /// name=value pairs in the dictionary's enumeration order. A null value leaves "name=",
            /// which parses back as an empty string rather than null.
            /// </summary>
            public string GetQueryString()
            {
                if (_dict.Count == 0)
                {
                    return null;
                }
                StringBuilder sb = new StringBuilder("?");
                foreach (KeyValuePair<string, object> kvp in _dict)
                {
                    Append(sb, kvp);
                }
                return sb.ToString();
            }

            /// <summary>
            /// Turns the stored string form back into the requested type. The default value is
            /// converted to that type first, so a TimeSpan default can be passed on. Strings were
            /// already URL-decoded when the query was parsed and are returned as they are; null stays
            /// null.
            /// </summary>
            private static object Deserialize(string value, Type type, object defaultValue)
            {
                defaultValue = ConvertUtilities.ChangeType(defaultValue, type, CultureInfo.InvariantCulture);
                object result;
                switch (Type.GetTypeCode(type))
                {
                    case TypeCode.String:
                        if (value == null)
                            return null;
                        result = value;
                        break;

                    case TypeCode.Object:
                        // Guid, TimeSpan and byte[] are read from the text Serialize writes for
                        // them: the "N" Guid form, the tick count, and the ConvertUtilities.ToHexa
                        // string.
                        if (type == typeof(Guid))
                        {
                            result = ConvertUtilities.ToGuid(value);
                            break;
                        }
                        if (type == typeof(TimeSpan))
                        {
                            result = ConvertUtilities.ToTimeSpan(value, (TimeSpan)defaultValue);
                            break;
                        }
                        if (type == typeof(byte[]))
                        {
                            result = ConvertUtilities.ToBytesFromHexa(value);
                            break;
                        }
                        // Array targets reverse the enumerable encoding: ',' back to '+', Base64
                        // decode, an Int32 count, then that many tagged values. A missing value
                        // gives an empty array, and any decoding failure is wrapped with the
                        // offending text.
                        if (typeof(object[]).IsAssignableFrom(type))
                        {
                            if (value == null)
                                return new object[0];
                            List<object> list = new List<object>();
                            try
                            {
                                byte[] bytes = Convert.FromBase64String(value.Replace(',', '+'));
                                using (MemoryStream ms = new MemoryStream(bytes))
                                {
                                    using (BinaryReader reader = new BinaryReader(ms))
                                    {
                                        int count = reader.ReadInt32();
                                        for (int i = 0; i < count; i++)
                                        {
                                            list.Add(Read(reader));
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                throw new GalreToRuntimeException(SR.GetString("invalidContextData2", value), e);
                            }
                            result = list.ToArray();
                            break;
                        }
                        // Other object types, including plain object, have no text form here and
                        // throw.
                        throw new GalreToRuntimeException(SR.GetString("unsupportedUriParameterType", type.FullName));

                    default:
                        // Numbers, booleans, dates and the other TypeCode types go through
                        // ConvertUtilities.ChangeType with the invariant culture and the converted
                        // default.
                        result = ConvertUtilities.ChangeType(value, type, defaultValue, CultureInfo.InvariantCulture);
                        break;
                }
                return result;
            }

            /// <summary>
            /// Turns a value into its query text. Only strings and chars are URL-encoded, and only
            /// when noEncode is false; every other form is returned as built. Append always passes
            /// false.
            /// </summary>
            private static string Serialize(object o, bool noEncode)
            {
                if (o == null)
                    return null;
                TypeCode tcode = Type.GetTypeCode(o.GetType());
                bool isString = false;
                string assignString;
                switch (tcode)
                {
                    case TypeCode.String:
                        assignString = o.ToString();
                        isString = true;
                        break;

                    case TypeCode.Boolean:
                        bool bVal = (bool)o;
                        // Booleans become "1" or "0".
                        assignString = bVal ? "1" : "0";
                        break;

                    case TypeCode.Char:
                        char cVal = (char)o;
                        assignString = cVal.ToString();
                        isString = true;
                        break;

                    case TypeCode.DateTime:
                        DateTime di = (DateTime)o;
                        // Dates use a fixed pattern with four fractional-second digits and the
                        // time-zone offset.
                        assignString = di.ToString("yyyy-MM-ddTHH:mm:ss.ffffzzzzzz");
                        break;

                    default:
                        if (o is Guid)
                        {
                            // "N" gives 32 hex digits without hyphens.
                            assignString = ((Guid)o).ToString("N");
                            break;
                        }
                        if (o is TimeSpan)
                        {
                            // A TimeSpan is stored as its tick count, so one second becomes
                            // "10000000".
                            assignString = ((TimeSpan)o).Ticks.ToString(CultureInfo.InvariantCulture);
                            break;
                        }
                        if (o is byte[])
                        {
                            assignString = ConvertUtilities.ToHexa((byte[])o);
                            break;
                        }
                        // Other enumerables are packed with Write after an Int32 count, then
                        // Base64-encoded with '+' replaced by ','. Deserialize swaps it back
                        // before decoding. For example, a list of 1 and "x" becomes count 2,
                        // Int32AsSByte 1, then String "x".
                        IEnumerable enumerable = o as IEnumerable;
                        if (enumerable != null)
                        {
                            int count;
                            // ICollection gives the count without an extra walk. Other enumerables
                            // are counted by enumerating once before writing.
                            ICollection col = enumerable as ICollection;
                            if (col != null)
                            {
                                count = col.Count;
                            }
                            else
                            {
                                count = 0;
                                foreach (object eo in enumerable)
                                {
                                    count++;
                                }
                            }
                            using (MemoryStream ms = new MemoryStream())
                            {
                                using (BinaryWriter writer = new BinaryWriter(ms))
                                {
                                    writer.Write(count);
                                    foreach (object eo in enumerable)
                                    {
                                        Write(writer, eo);
                                    }
                                    assignString = Convert.ToBase64String(ms.ToArray()).Replace('+', ',');
                                }
                            }
                            break;
                        }
                        throw new GalreToRuntimeException(SR.GetString("unsupportedUriParameterType", o.GetType().FullName));
                    // Numeric types and DBNull are formatted with the invariant culture, so 1.5
                    // becomes "1.5" in any current culture. These labels may follow the default
                    // section because every path there ends in break or throw.
                    case TypeCode.Empty:
                    case TypeCode.DBNull:
                    case TypeCode.SByte:
                    case TypeCode.Byte:
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                    case TypeCode.Int64:
                    case TypeCode.UInt16:
                    case TypeCode.UInt32:
                    case TypeCode.UInt64:
                    case TypeCode.Single:
                    case TypeCode.Double:
                    case TypeCode.Decimal:
                        assignString = string.Format(CultureInfo.InvariantCulture, "{0}", o);
                        break;
                }
                if (isString && !noEncode)
                {
                    return HttpUtility.UrlEncode(assignString);
                }
                return assignString;
            }

            /// <summary>
            /// Writes one pair. Since sb starts as "?", a length above 1 means an earlier pair is
            /// present and a separator is needed. For example, a = 1 and b = "x y", enumerated in
            /// that order, give "?a=1&amp;b=x%20y".
            /// </summary>
            private void Append(StringBuilder sb, KeyValuePair<string, object> kvp)
            {
                if (sb.Length > 1)
                {
                    // "&amp;" lets the text sit inside HTML or XML markup. When such a string is
                    // parsed again, the constructor strips the leading "amp;" from each name.
                    if (_uri.EscapeParameterSeparator)
                    {
                        sb.Append("&amp;");
                    }
                    else
                    {
                        sb.Append('&');
                    }
                }
                sb.Append(HttpUtility.UrlEncode(kvp.Key));
                sb.Append('=');
                if (kvp.Value != null)
                {
                    sb.Append(Serialize(kvp.Value, false));
                }
            }

            /// <summary>
            /// Stores the value as given, with no conversion; GetQueryString converts it later
            /// through Serialize. A null value is allowed and is written as "name=".
            /// </summary>
            public void Set(string name, object value)
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }
                _dict[name] = value;
                // Marks the owner's query as out of date, so that in relative mode Query and
                // PathAndQuery rebuild it lazily.
                _uri._queryDirty = true;
            }

            /// <summary>
            /// Empties the collection and marks the query stale, so the next rebuild yields a null
            /// query text.
            /// </summary>
            public void RemoveAll()
            {
                _dict.Clear();
                _uri._queryDirty = true;
            }

            /// <summary>
            /// Removing a name that is not present changes nothing except marking the query stale.
            /// </summary>
            public void Remove(string name)
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }
                _dict.Remove(name);
                _uri._queryDirty = true;
            }

            /// <summary>
            /// A missing name returns defaultValue unconverted. A present value reaches Deserialize
            /// as its ToString text, so values parsed from the query convert from their decoded
            /// strings; a parsed "42" read with GetValue&lt;int&gt;, for example, goes through
            /// ChangeType.
            /// </summary>
            public T GetValue<T>(string name, T defaultValue)
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }
                object v;
                if (!_dict.TryGetValue(name, out v))
                {
                    return defaultValue;
                }
                return (T)Deserialize(v == null ? null : v.ToString(), typeof(T), defaultValue);
            }

            /// <summary>
            /// Live view of the dictionary's keys that reflects later Set and Remove calls.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "It is a CODE method.")]
            public IEnumerable<string> Names
            {
                get
                {
                    return _dict.Keys;
                }
            }

            /// <summary>
            /// Live view of the stored values, in the same order as Names.
            /// </summary>
            [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "It is a CODE method.")]
            public IEnumerable<object> Values
            {
                get
                {
                    return _dict.Values;
                }
            }

            /// <summary>
            /// The getter returns null both for a missing name and for a name stored with a null
            /// value; Names tells them apart. The setter goes through Set, so it also marks the
            /// query stale.
            /// </summary>
            public object this[string name]
            {
                get
                {
                    if (name == null)
                    {
                        throw new ArgumentNullException("name");
                    }
                    object local;
                    if (_dict.TryGetValue(name, out local))
                    {
                        return local;
                    }
                    return null;
                }
                set
                {
                    if (name == null)
                    {
                        throw new ArgumentNullException("name");
                    }
                    Set(name, value);
                }
            }

            public int Count
            {
                get
                {
                    return _dict.Count;
                }
            }

            /// <summary>
            /// Enumerates the stored pairs in the same order GetQueryString writes them.
            /// </summary>
            public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
            {
                return _dict.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
