using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Net;
using System.Text;
using GalreTo.Runtime.Resources;
using GalreTo.Runtime.Utilities;
using TypeCode = System.TypeCode;

namespace GalreTo.Runtime.Web.Utilities
{
    /// <summary>
    /// Represents an URI that can be edited and splitted into parameters.
    /// </summary>
    public class EditableUri : IEquatable<EditableUri>
    {
        private Uri _uri;
        private string _query;
        private bool _queryDirty;
        private string _absolutePath;

        private EditableUriParameterCollection _parameters;

        /// <summary>
        /// Initializes a new <see cref="EditableUri"/> instance.
        /// </summary>
        public EditableUri()
            : this((string)null, UriKind.Relative)
        {
        }

        /// <summary>
        /// Initializes a new <see cref="EditableUri"/> instance.
        /// </summary>
        /// <param name="uriString">The URI string, which can be <c>null</c>.</param>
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
            catch (Exception ex)
            {
                throw new GalreToRuntimeException(SR.GetString("invalidUri", uriString), ex);
            }

            Init();
        }

        /// <summary>
        /// Initializes a new <see cref="EditableUri"/> instance.
        /// </summary>
        /// <param name="uriString">The URI string, which can be <c>null</c>.</param>
        /// <param name="uriKind">The URI kind.</param>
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
            catch (Exception ex)
            {
                throw new GalreToRuntimeException(SR.GetString("invalidUri", uriString), ex);
            }

            Init();
        }

        /// <summary>
        /// Initializes a new <see cref="EditableUri"/> instance.
        /// </summary>
        /// <param name="uri">The URI.</param>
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
        /// Initializes a new <see cref="EditableUri"/> instance.
        /// </summary>
        /// <param name="baseUri">The base URI.</param>
        /// <param name="relativeUri">The relative URI.</param>
        public EditableUri(Uri baseUri, string relativeUri)
        {
            try
            {
                _uri = new Uri(baseUri, relativeUri);
            }
            catch (Exception ex)
            {
                throw new GalreToRuntimeException(SR.GetString("invalidUri", relativeUri), ex);
            }

            Init();
        }

        /// <summary>
        /// Initializes a new <see cref="EditableUri"/> instance.
        /// </summary>
        /// <param name="baseUri">The base URI.</param>
        /// <param name="relativeUri">The relative URI.</param>
        public EditableUri(Uri baseUri, Uri relativeUri)
        {
            _uri = new Uri(baseUri, relativeUri);

            Init();
        }

        /// <summary>
        /// Returns the URI string, including the current parameters.
        /// </summary>
        /// <returns>The URI string.</returns>
        public override string ToString()
        {
            // Writes the parameters back into the URI before it is formatted, so edits to
            // Parameters appear in the result. This also changes the state of the instance.
            Query = _parameters.GetQueryString();
            // In relative mode there is no scheme or host to show, so the result is the path
            // followed by the query.
            if (_absolutePath != null)
            {
                return PathAndQuery;
            }

            return _uri.ToString();
        }

        private void Init()
        {
            _parameters = new EditableUriParameterCollection(this);
        }

        /// <summary>
        /// Gets or sets the absolute path of the URI.
        /// </summary>
        /// <value>The absolute path of the URI.</value>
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
                // In relative mode, when _absolutePath is set, the path is stored as plain text
                // and an empty value becomes "/". The UriBuilder path applies only to absolute
                // URIs.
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

                    return;
                }

                // UriBuilder needs the query and fragment passed together as its extra value, so
                // ExtraValue carries over the current ones.
                _uri = new UriBuilder(_uri.Scheme, _uri.Host, _uri.Port, value, ExtraValue).Uri;
            }
        }

        /// <summary>
        /// Gets The <see cref="Uri"/> instance absolute URI.
        /// </summary>
        /// <value>The <see cref="Uri"/> instance absolute URI.</value>
        public string AbsoluteUri
        {
            get
            {
                return _uri.AbsoluteUri;
            }
        }

        /// <summary>
        /// Gets The <see cref="Uri"/> instance URI authority component.
        /// </summary>
        /// <value>The <see cref="Uri"/> instance URI authority component.</value>
        public string Authority
        {
            get
            {
                return _uri.Authority;
            }
        }

        /// <summary>
        /// Gets The <see cref="Uri"/> instance value of the <see cref="Host"/> property that is IRI- and Punycode-compatible.
        /// </summary>
        /// <value>The <see cref="Uri"/> instance value of the <see cref="Host"/> property that is IRI- and Punycode-compatible.</value>
        public virtual string DnsSafeHost
        {
            get
            {
                return _uri.DnsSafeHost;
            }
        }

        /// <summary>
        /// Gets or sets The <see cref="Uri"/> instance URI fragment component.
        /// </summary>
        /// <value>The <see cref="Uri"/> instance URI fragment component.</value>
        public virtual string Fragment
        {
            get
            {
                return _uri.Fragment;
            }

            set
            {
                // A missing '#' is added. The current query is put in front so that rebuilding
                // through UriBuilder does not drop it.
                if (!string.IsNullOrEmpty(value) && value[0] != '#')
                {
                    value = '#' + value;
                }

                if (!string.IsNullOrEmpty(Query))
                {
                    value = Query + value;
                }

                _uri = new UriBuilder(_uri.Scheme, _uri.Host, _uri.Port, _uri.AbsolutePath, value).Uri;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to escape and output parameters with '&amp;amp;' instead of '&amp;'.
        /// </summary>
        /// <value><c>true</c> if output parameters as '&amp;amp;'; otherwise <c>false</c>.</value>
        public bool EscapeParameterSeparator
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets The <see cref="Uri"/> instance Domain Name Service (DNS) host name or IP address.
        /// </summary>
        /// <value>The <see cref="Uri"/> instance Domain Name Service (DNS) host name or IP address.</value>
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

        /// <summary>
        /// Gets the type of the host name of the URI.
        /// </summary>
        /// <value>The type of the host name of the URI.</value>
        public UriHostNameType HostNameType
        {
            get
            {
                return _uri.HostNameType;
            }
        }

        /// <summary>
        /// Gets whether the <see cref="Uri"/> instance port is the default port for its scheme.
        /// </summary>
        /// <value><c>true</c> if the port is the default port; <c>false</c> otherwise.</value>
        public bool IsDefaultPort
        {
            get
            {
                return _uri.IsDefaultPort;
            }
        }

        /// <summary>
        /// Gets whether the <see cref="Uri"/> instance scheme is a file.
        /// </summary>
        /// <value><c>true</c> if the <see cref="Uri"/> instance scheme is a file; <c>false</c> otherwise.</value>
        public bool IsFile
        {
            get
            {
                return _uri.IsFile;
            }
        }

        /// <summary>
        /// Gets whether the <see cref="Uri"/> instance host is a loopback.
        /// </summary>
        /// <value><c>true</c> if the <see cref="Uri"/> instance host is a loopback; <c>false</c> otherwise.</value>
        public bool IsLoopback
        {
            get
            {
                return _uri.IsLoopback;
            }
        }

        /// <summary>
        /// Gets if the URI is an absolute URI.
        /// </summary>
        /// <value><c>true</c> if the URI is an absolute URI; <c>false</c> otherwise.</value>
        public bool IsAbsoluteUri
        {
            get
            {
                return _uri.IsAbsoluteUri;
            }
        }

        /// <summary>
        /// Gets whether the <see cref="Uri"/> instance represents a Universal Naming Convention (UNC) path.
        /// </summary>
        /// <value><c>true</c> if the <see cref="Uri"/> instance scheme represents a UNC path; <c>false</c> otherwise.</value>
        public bool IsUnc
        {
            get
            {
                return _uri.IsUnc;
            }
        }

        /// <summary>
        /// Gets the <see cref="Uri"/> instance local operating-system representation for a file name.
        /// </summary>
        /// <value>The <see cref="Uri"/> instance local operating-system representation for a file name.</value>
        public string LocalPath
        {
            get
            {
                return _uri.LocalPath;
            }
        }

        /// <summary>
        /// Gets the <see cref="Uri"/> instance original URI string that was passed to the <see cref="EditableUri"/> constructor.
        /// </summary>
        /// <value>The <see cref="Uri"/> instance original URI string that was passed to the <see cref="EditableUri"/> constructor.</value>
        public string OriginalString
        {
            get
            {
                return _uri.OriginalString;
            }
        }

        /// <summary>
        /// Gets the <see cref="Uri"/> instance <see cref="AbsolutePath"/> and <see cref="Query"/> properties separated by a question mark (<c>?</c>).
        /// </summary>
        /// <value>The <see cref="Uri"/> instance <see cref="AbsolutePath"/> and <see cref="Query"/> properties separated by a question mark (<c>?</c>).</value>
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

                return _uri.PathAndQuery;
            }
        }

        /// <summary>
        /// Returns the query followed by the fragment, in the form UriBuilder takes as its extra
        /// value. It is null when both are empty.
        /// </summary>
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
                    extra += _uri.Fragment;
                }

                return extra;
            }
        }

        /// <summary>
        /// Gets or sets <see cref="Uri"/> instance port number for the <see cref="Uri"/> instance.
        /// </summary>
        /// <value>The <see cref="Uri"/> instance port number for the <see cref="Uri"/> instance.</value>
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
        /// Gets or sets <see cref="Uri"/> instance URI query information. 
        /// </summary>
        /// <value>The <see cref="Uri"/> instance URI query information.</value>
        public virtual string Query
        {
            get
            {
                // A change to Parameters since the last read rebuilds the text query from the
                // dictionary. This only happens in relative mode, where the flag is consulted.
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
                // In relative mode the query is stored as text, and null is kept as an empty
                // string so that relative mode stays on.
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

                    return;
                }

                if (!string.IsNullOrEmpty(value) && value[0] != '?')
                {
                    value = '?' + value;
                }

                // The fragment is appended because UriBuilder takes the query and fragment as a
                // single extra value and would otherwise drop the fragment.
                if (this.IsAbsoluteUri && !string.IsNullOrEmpty(Fragment))
                {
                    value += Fragment;
                }

                _uri = new UriBuilder(_uri.Scheme, _uri.Host, _uri.Port, _uri.AbsolutePath, value).Uri;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Uri"/> instance scheme name for this URI. 
        /// </summary>
        /// <value>The <see cref="Uri"/> instance scheme name for this URI.</value>
        public virtual string Scheme
        {
            get
            {
                return _uri.Scheme;
            }

            set
            {
                _uri = new UriBuilder(value, _uri.Host, _uri.Port, _uri.AbsolutePath, ExtraValue).Uri;
            }
        }

        /// <summary>
        /// Gets the <see cref="Uri"/> instance URI segments.
        /// </summary>
        /// <value>The <see cref="Uri"/> instance URI segments.</value>
        public string[] Segments
        {
            get
            {
                return _uri.Segments;
            }
        }

        /// <summary>
        /// Gets if the string used to construct the URI and used to access the <see cref="Uri"/> instance is considered to be properly escaped.
        /// </summary>
        /// <value><c>true</c> if the string used to construct the URI and used to access the <see cref="Uri"/> instance is considered to be properly escaped; <c>false</c> otherwise.</value>
        public bool UserEscaped
        {
            get
            {
                return _uri.UserEscaped;
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="Uri"/> instance user name, password, or other user-specific information for the URI.
        /// </summary>
        /// <value>The <see cref="Uri"/> instance user name, password, or other user-specific information for the URI.</value>
        public string UserInfo
        {
            get
            {
                return _uri.UserInfo;
            }

            set
            {
                UriBuilder uriBuilder = new UriBuilder(_uri.Scheme, _uri.Host, _uri.Port, _uri.AbsolutePath, ExtraValue);

                if (!string.IsNullOrEmpty(value))
                {
                    int separator = value.IndexOf(':');

                    if (separator != -1)
                    {
                        // Text after the first ':' is the password and the text before it is the
                        // user name. An empty value clears both, because the builder is rebuilt
                        // without user info.
                        uriBuilder.Password = value.Substring(separator + 1);
                        uriBuilder.UserName = value.Substring(0, separator);
                    }
                    else
                    {
                        uriBuilder.UserName = value;
                    }
                }

                _uri = uriBuilder.Uri;
            }
        }

        /// <summary>
        /// Gets the <see cref="Uri"/> instance.
        /// </summary>
        /// <value>The <see cref="Uri"/> instance.</value>
        public Uri Uri
        {
            get
            {
                return _uri;
            }
        }

        /// <summary>
        /// Gets the <see cref="Uri"/> instance <see cref="EditableUriParameterCollection"/>.
        /// </summary>
        /// <value>The <see cref="Uri"/> instance <see cref="EditableUriParameterCollection"/>.</value>
        public EditableUriParameterCollection Parameters
        {
            get
            {
                return _parameters;
            }
        }

        /// <summary>
        /// Returns the specified portion of the <see cref="Uri"/> instance.
        /// </summary>
        /// <param name="components">The range of data to return.</param>
        /// <param name="format">A <see cref="Uri"/> instance format to use when returning the string.</param>
        /// <returns>The specified portion of the <see cref="Uri"/> instance.</returns>
        public string GetComponents(UriComponents components, UriFormat format)
        {
            return _uri.GetComponents(components, format);
        }

        /// <summary>
        /// Determines whether the <see cref="EditableUri"/> instance of a specified <see cref="Uri"/> is a base of another <see cref="EditableUri"/>.
        /// </summary>
        /// <param name="uri">The <see cref="Uri"/> instance to test.</param>
        /// <returns><c>true</c> if <c>uri</c> is <see cref="Uri"/> base of this <see cref="Uri"/> instance; <c>false</c> otherwise.</returns>
        public bool IsBaseOf(Uri uri)
        {
            return _uri.IsBaseOf(uri);
        }

        /// <summary>
        /// Indicates whether the <see cref="Uri"/> instance constructor found the <see cref="Uri"/> instance string well-formed when escaping.
        /// </summary>
        /// <returns><c>true</c> if the <see cref="Uri"/> instance constructor found the <see cref="Uri"/> instance string well-formed when escaping; <c>false</c> otherwise.</returns>
        public bool IsWellFormedOriginalString()
        {
            return _uri.IsWellFormedOriginalString();
        }

        /// <summary>
        /// Determines the difference between this <see cref="Uri"/> instance and a specified <see cref="Uri"/> instance.
        /// </summary>
        /// <param name="toUri">The <see cref="Uri"/> instance to compare this <see cref="Uri"/> instance with.</param>
        /// <returns>If the URIs are equal, the URI. If the URIs are not equal, this method returns the relative URI that must be appended to this URI to make it equal to the URI in the <c>toUri</c> parameter.</returns>
        public Uri MakeRelativeUri(Uri toUri)
        {
            return _uri.MakeRelativeUri(toUri);
        }

        /// <summary>
        /// Gets a hash code.
        /// </summary>
        /// <returns>A hash code for the current <see cref="Uri"/>.</returns>
        public override int GetHashCode()
        {
            return _uri.GetHashCode();
        }

        /// <summary>
        /// Compares an object to the current <see cref="EditableUri"/> instance.
        /// </summary>
        /// <param name="obj">The object to compare to the current instance.</param>
        /// <returns>
        ///     <c>true</c> if the object is equal to the current <see cref="EditableUri"/> instance; <c>false</c> otherwise.</returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as EditableUri);
        }

        /// <summary>
        /// Compares an <see cref="EditableUri"/> object to the current <see cref="EditableUri"/> instance.
        /// </summary>
        /// <param name="other">The <see cref="EditableUri"/> object to compare to the current instance.</param>
        /// <returns>
        ///     <c>true</c> if the object is equal to the current <see cref="EditableUri"/> instance; <c>false</c> otherwise.</returns>
        public bool Equals(EditableUri other)
        {
            // Equality and the hash code compare only the wrapped Uri, so parameter edits not yet
            // written back by ToString are not counted.
            return !object.ReferenceEquals(other, null) && _uri.Equals(other._uri);
        }

        /// <summary>
        /// The == comparison operator. 
        /// </summary>
        /// <param name="uri1">The left-hand parameter of this operator.</param>
        /// <param name="uri2">The right-hand parameter of this operator.</param>
        /// <returns><c>true</c> if <c>uri1</c> has the same value as <c>uri2</c>; otherwise <c>false</c>.</returns>
        public static bool operator ==(EditableUri uri1, EditableUri uri2)
        {
            // Two null operands are equal, and a null never equals an instance.
            if (object.ReferenceEquals(uri1, null))
            {
                return object.ReferenceEquals(uri2, null);
            }

            return uri1.Equals(uri2);
        }

        /// <summary>
        /// The != comparison operator. 
        /// </summary>
        /// <param name="uri1">The left-hand parameter of this operator.</param>
        /// <param name="uri2">The right-hand parameter of this operator.</param>
        /// <returns><c>true</c> if <c>uri1</c> has a different value than <c>uri2</c>; otherwise <c>false</c>.</returns>
        public static bool operator !=(EditableUri uri1, EditableUri uri2)
        {
            if (object.ReferenceEquals(uri1, null))
            {
                return !object.ReferenceEquals(uri2, null);
            }

            return !uri1.Equals(uri2);
        }

        /// <summary>
        /// Represents a <see cref="EditableUri"/> parameters collection.
        /// </summary>
        public sealed class EditableUriParameterCollection : IEnumerable<KeyValuePair<string, object>>
        {
            private EditableUri _uri;
            private Dictionary<string, object> _dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// Parses the query of the wrapped URI into the dictionary. For a relative URI, Uri
            /// exposes no Query, so the original string is split at its first '?'. That split also
            /// sets _absolutePath and _query, which switches EditableUri into its relative mode for
            /// AbsolutePath, Query, PathAndQuery and ToString.
            /// </summary>
            internal EditableUriParameterCollection(EditableUri uri)
            {
                _uri = uri;

                string query;

                if (!_uri.IsAbsoluteUri)
                {
                    int qm = _uri.OriginalString.IndexOf('?');

                    if (qm >= 0)
                    {
                        _uri._query = _uri.OriginalString.Substring(qm + 1);
                        _uri._absolutePath = _uri.OriginalString.Substring(0, qm);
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

                int length = query == null ? 0 : query.Length;

                int i = 0; // current index

                // Scans one name=value token per pass. '?' characters between tokens are skipped,
                // so a leading '?' is ignored.
                while (i < length)
                {
                    if (query[i] == '?')
                    {
                        i++;
                        continue;
                    }

                    int ti = i; // the starting index of the current token
                    int eqi = -1; // the index of the name/value separator

                    char c;

                    for (; i < length; i++)
                    {
                        c = query[i];

                        // Only the first '=' splits the name from the value, so "a=b=c" gives name
                        // "a" and value "b=c".
                        if (c == '=')
                        {
                            if (eqi < 0)
                            {
                                eqi = i;
                            }
                        }
                        else if (c == '&')
                        {
                            break;
                        }
                    }

                    string name = null;
                    string value = null;

                    if (eqi >= 0)
                    {
                        name = query.Substring(ti, eqi - ti);
                        value = query.Substring(eqi + 1, i - eqi - 1);
                    }
                    else
                    {
                        // A token without '=' is stored under the empty name. Several such tokens
                        // overwrite one another and only the last is kept.
                        value = query.Substring(ti, i - ti);
                    }

                    if (name != null)
                    {
                        // This strips the "amp;" left behind when the separator was written as
                        // "&amp;", as it is when EscapeParameterSeparator is set, so such strings
                        // read back to the same names.
                        if (name.StartsWith("amp;", StringComparison.OrdinalIgnoreCase))
                        {
                            name = name.Substring(4);
                        }

                        // Set replaces values, and the dictionary ignores case, so for repeated
                        // names such as "a=1&A=2" only the last value is kept.
                        this.Set(WebUtility.UrlDecode(name), WebUtility.UrlDecode(value));
                    }
                    else
                    {
                        this.Set(string.Empty, WebUtility.UrlDecode(value));
                    }

                    // This steps over the '&' that ended the token, or past the end of the string.
                    i++;
                }
            }

            private enum Marker : byte
            { 
                Null = 0,
                BooleanTrue = 1,
                BooleanFalse = 2,
                Byte = 3,
                Char = 4,
                DateTimeAsByte = 5,
                DateTimeAsUInt16 = 6,
                DateTimeAsUInt32 = 7,
                DateTimeAsUInt64 = 8,
                DateTimeAsDateLocal = 9,
                DateTimeAsDateUtc = 10,
                DateTimeAsDateUnspecified = 11,
                DateTimeAsDateTimeLocal = 12,
                DateTimeAsDateTimeUtc = 13,
                DateTimeAsDateTimeUnspecified = 14,
                DBNull = 15,
                DecimalAsString = 16,
                Decimal = 17,
                DoubleAsString = 18,
                Double = 19,
                Int16AsSByte = 20,
                Int16 = 21,
                Int32AsSByte = 22,
                Int32AsInt16 = 23,
                Int32 = 24,
                Int64AsSByte = 25,
                Int64AsInt16 = 26,
                Int64AsInt32 = 27,
                Int64 = 28,
                UInt16AsByte = 29,
                UInt16 = 30,
                UInt32AsByte = 31,
                UInt32AsUInt16 = 32,
                UInt32 = 33,
                UInt64AsByte = 34,
                UInt64AsUInt16 = 35,
                UInt64AsUInt32 = 36,
                UInt64 = 37,
                SByte = 38,
                SingleAsString = 39,
                Single = 40,
                String = 41,
                Guid = 42,
                TimeSpan = 43,
                ByteArray = 44,
                LongByteArray = 45,
                EmptyEnumerable = 46,
                Enumerable = 47,
                LongEnumerable = 48,
                Serializable = 49,
            }

            /// <summary>
            /// Rebuilds one value, including nested lists, without recursion. The arrays stack
            /// holds the lists still being filled and indexes holds the next slot in each; both
            /// stacks always have the same depth.
            /// </summary>
            private static object Read(BinaryReader reader)
            {
                Stack<object[]> arrays = new Stack<object[]>();
                Stack<int> indexes = new Stack<int>();
                bool container;
                object value = ReadValue(reader, out container);

                while (true)
                {
                    // A list marker pushes a new, still empty array, whose items are the values
                    // that follow in the stream.
                    if (container)
                    {
                        arrays.Push((object[])value);
                        indexes.Push(0);
                    }
                    else
                    {
                        // A plain value read with no open list is the whole result.
                        if (arrays.Count == 0)
                        {
                            return value;
                        }

                        int index = indexes.Pop();
                        arrays.Peek()[index] = value;
                        indexes.Push(index + 1);
                    }

                    // A list that has just been filled becomes an item of its parent. This repeats
                    // up the stack, so the last item of a nested list can close several levels at
                    // once.
                    while (arrays.Count > 0 && indexes.Peek() == arrays.Peek().Length)
                    {
                        object[] done = arrays.Pop();
                        indexes.Pop();

                        // The outermost list is done, so it is the result.
                        if (arrays.Count == 0)
                        {
                            return done;
                        }

                        int index = indexes.Pop();
                        arrays.Peek()[index] = done;
                        indexes.Push(index + 1);
                    }

                    value = ReadValue(reader, out container);
                }
            }

            /// <summary>
            /// Rejects a negative length, or one larger than the bytes left in the stream, before
            /// an array is allocated. A length read from bad input therefore cannot ask for a huge
            /// allocation and fails with EndOfStreamException.
            /// </summary>
            private static int ReadLength(BinaryReader reader, int length)
            {
                if (length < 0 || length > reader.BaseStream.Length - reader.BaseStream.Position)
                {
                    throw new EndOfStreamException();
                }

                return length;
            }

            private static object ReadValue(BinaryReader reader, out bool container)
            {
                container = false;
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
                    case Marker.DateTimeAsByte:
                        return new DateTime(reader.ReadByte());
                    case Marker.DateTimeAsUInt16:
                        return new DateTime(reader.ReadUInt16());
                    case Marker.DateTimeAsUInt32:
                        return new DateTime(reader.ReadUInt32());
                    case Marker.DateTimeAsUInt64:
                        // The ticks were written as ulong. A valid DateTime has no more than about
                        // 3.2e18 ticks, which is below long.MaxValue, so the cast back to long is
                        // lossless.
                        return new DateTime((long)reader.ReadUInt64());
                    case Marker.DateTimeAsDateLocal:
                    case Marker.DateTimeAsDateUtc:
                    case Marker.DateTimeAsDateUnspecified:
                    {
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

                        // Only the date and kind are stored; the time is midnight, as Write
                        // checked before choosing this marker.
                        return new DateTime(year, month, day, 0, 0, 0, kind);
                    }
                    case Marker.DateTimeAsDateTimeLocal:
                    case Marker.DateTimeAsDateTimeUtc:
                    case Marker.DateTimeAsDateTimeUnspecified:
                    {
                        ushort year = reader.ReadUInt16();
                        byte month = reader.ReadByte();
                        byte day = reader.ReadByte();
                        byte hour = reader.ReadByte();
                        byte minute = reader.ReadByte();
                        byte second = reader.ReadByte();

                        DateTimeKind kind;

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
                    }
                    case Marker.DBNull:
                        // DBNull comes back as null, so it does not round-trip as DBNull.Value.
                        return null;
                    case Marker.Decimal:
                    {
                        int[] bits = new int[4];

                        for (int j = 0; j < bits.Length; j++)
                        {
                            bits[j] = reader.ReadInt32();
                        }

                        return new decimal(bits);
                    }
                    case Marker.DecimalAsString:
                        return decimal.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
                    case Marker.Double:
                        return reader.ReadDouble();
                    case Marker.DoubleAsString:
                        return double.Parse(reader.ReadString(), CultureInfo.InvariantCulture);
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
                    case Marker.LongByteArray:
                        // The length is a 4-byte Int32, matching the LongByteArray branch in
                        // Write, which is used for 256 bytes or more.
                        return reader.ReadBytes(ReadLength(reader, reader.ReadInt32()));
                    case Marker.ByteArray:
                        return reader.ReadBytes(ReadLength(reader, reader.ReadByte()));
                    case Marker.LongEnumerable:
                        container = true;
                        // Only the array is created here; Read fills its slots from the values
                        // that follow.
                        return new object[ReadLength(reader, reader.ReadInt32())];
                    case Marker.Enumerable:
                        container = true;
                        return new object[ReadLength(reader, reader.ReadByte())];
                    case Marker.EmptyEnumerable:
                        // An empty list has no length byte, so it is not a container and Read does
                        // not wait for items.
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

            private static void Write(BinaryWriter writer, object value)
            {
                if (value == null)
                {
                    writer.Write((byte)Marker.Null);
                    return;
                }

                var code = TypeExtensions.GetTypeCode(value.GetType());

                switch (code)
                {
                    case TypeCode.Boolean:
                        bool b = (bool)value;
                        writer.Write(b ? (byte)Marker.BooleanTrue : (byte)Marker.BooleanFalse); // just 1 byte
                        break;
                    case TypeCode.Byte:
                        writer.Write((byte)Marker.Byte);
                        writer.Write((byte)value);
                        break;
                    case TypeCode.Char:
                        writer.Write((byte)Marker.Char);
                        writer.Write((char)value);
                        break;
                    case TypeCode.DateTime:
                        DateTime dt = (DateTime)value;

                        // no time
                        if (dt.TimeOfDay == TimeSpan.Zero)
                        {
                            if (dt.Kind == DateTimeKind.Local)
                            {
                                writer.Write((byte)Marker.DateTimeAsDateLocal);
                            }
                            else if (dt.Kind == DateTimeKind.Utc)
                            {
                                writer.Write((byte)Marker.DateTimeAsDateUtc);
                            }
                            else
                            {
                                writer.Write((byte)Marker.DateTimeAsDateUnspecified);
                            }

                            writer.Write((ushort)dt.Year);
                            writer.Write((byte)dt.Month);
                            writer.Write((byte)dt.Day);
                        }
                        // no millisecond
                        else if (dt.Millisecond == 0)
                        {
                            if (dt.Kind == DateTimeKind.Local)
                            {
                                writer.Write((byte)Marker.DateTimeAsDateTimeLocal);
                            }
                            else if (dt.Kind == DateTimeKind.Utc)
                            {
                                writer.Write((byte)Marker.DateTimeAsDateTimeUtc);
                            }
                            else
                            {
                                writer.Write((byte)Marker.DateTimeAsDateTimeUnspecified);
                            }

                            writer.Write((ushort)dt.Year);
                            writer.Write((byte)dt.Month);
                            writer.Write((byte)dt.Day);
                            writer.Write((byte)dt.Hour);
                            writer.Write((byte)dt.Minute);
                            writer.Write((byte)dt.Second);
                        }// no more precision
                        else
                        {
                            // Only values with a nonzero millisecond reach this point, so the full
                            // tick count is kept. The smallest width that holds it is chosen. Real
                            // dates are far above uint.MaxValue ticks, so they nearly always take
                            // the 8-byte form.
                            long total = ((DateTime)value).Ticks;

                            if (total <= byte.MaxValue)
                            {
                                writer.Write((byte)Marker.DateTimeAsByte);
                                writer.Write((byte)total);
                            }
                            else if (total <= ushort.MaxValue)
                            {
                                writer.Write((byte)Marker.DateTimeAsUInt16);
                                writer.Write((ushort)total);
                            }
                            else if (total <= uint.MaxValue)
                            {
                                writer.Write((byte)Marker.DateTimeAsUInt32);
                                writer.Write((uint)total);
                            }
                            else
                            {
                                writer.Write((byte)Marker.DateTimeAsUInt64);
                                writer.Write((ulong)total);
                            }
                        }
                        break;
                    case TypeCode.DBNull:
                        writer.Write((byte)Marker.DBNull);
                        break;
                    case TypeCode.Decimal:
                        decimal d = (decimal)value;
                        string ds = d.ToString(CultureInfo.InvariantCulture);

                        // Short decimals are written as text, which costs 1 length byte plus the
                        // characters. For example, "12.5" takes 5 bytes, against 16 for the four
                        // GetBits integers.
                        if (ds.Length < 15)
                        {
                            writer.Write((byte)Marker.DecimalAsString);
                            writer.Write(ds);
                        }
                        else
                        {
                            writer.Write((byte)Marker.Decimal);
                            int[] bits = decimal.GetBits(d);

                            for (int j = 0; j < bits.Length; j++)
                            {
                                writer.Write(bits[j]);
                            }
                        }
                        break;
                    case TypeCode.Double:
                        double dd = (double)value;
                        string dds = dd.ToString(CultureInfo.InvariantCulture);

                        // Doubles shorter than 7 characters are sent as text. For example, "0.5"
                        // takes 4 bytes, against 8 for the raw double.
                        if (dds.Length < 7)
                        {
                            writer.Write((byte)Marker.DoubleAsString);
                            writer.Write(dds);
                        }
                        else
                        {
                            writer.Write((byte)Marker.Double);
                            writer.Write(dd);
                        }
                        break;
                    case TypeCode.Int16:
                        short ds16 = (short)value;

                        // Each integer is written in the smallest signed width that holds it. For
                        // example, Int32 200 does not fit an sbyte, so it goes as Int32AsInt16 in
                        // 2 bytes. ReadValue widens it back to the original type.
                        if (ds16 <= sbyte.MaxValue && ds16 >= sbyte.MinValue)
                        {
                            writer.Write((byte)Marker.Int16AsSByte);
                            writer.Write((sbyte)ds16);
                        }
                        else
                        {
                            writer.Write((byte)Marker.Int16);
                            writer.Write(ds16);
                        }
                        break;
                    case TypeCode.Int32:
                        int d32 = (int)value;

                        if (d32 <= sbyte.MaxValue && d32 >= sbyte.MinValue)
                        {
                            writer.Write((byte)Marker.Int32AsSByte);
                            writer.Write((sbyte)d32);
                        }
                        else if (d32 <= short.MaxValue && d32 >= short.MinValue)
                        {
                            writer.Write((byte)Marker.Int32AsInt16);
                            writer.Write((short)d32);
                        }
                        else
                        {
                            writer.Write((byte)Marker.Int32);
                            writer.Write(d32);
                        }
                        break;
                    case TypeCode.Int64:
                        long ds64 = (long)value;

                        if (ds64 <= sbyte.MaxValue && ds64 >= sbyte.MinValue)
                        {
                            writer.Write((byte)Marker.Int64AsSByte);
                            writer.Write((sbyte)ds64);
                        }
                        else if (ds64 <= short.MaxValue && ds64 >= short.MinValue)
                        {
                            writer.Write((byte)Marker.Int64AsInt16);
                            writer.Write((short)ds64);
                        }
                        else if (ds64 <= int.MaxValue && ds64 >= int.MinValue)
                        {
                            writer.Write((byte)Marker.Int64AsInt32);
                            writer.Write((int)ds64);
                        }
                        else
                        {
                            writer.Write((byte)Marker.Int64);
                            writer.Write(ds64);
                        }
                        break;
                    case TypeCode.SByte:
                        writer.Write((byte)Marker.SByte);
                        writer.Write((sbyte)value);
                        break;
                    case TypeCode.Single:
                        float fs = (float)value;
                        string fss = fs.ToString(CultureInfo.InvariantCulture);

                        // The text form is used only when the length byte plus the characters come
                        // to under 4 bytes, so at most 2 characters, for example "-1". Anything
                        // longer is written as the raw 4-byte float.
                        if (fss.Length + 1 < 4)
                        {
                            writer.Write((byte)Marker.SingleAsString);
                            writer.Write(fss);
                        }
                        else
                        {
                            writer.Write((byte)Marker.Single);
                            writer.Write(fs);
                        }
                        break;
                    case TypeCode.String:
                        writer.Write((byte)Marker.String);
                        writer.Write((string)value);
                        break;
                    case TypeCode.UInt16:
                        ushort du16 = (ushort)value;

                        if (du16 <= byte.MaxValue)
                        {
                            writer.Write((byte)Marker.UInt16AsByte);
                            writer.Write((byte)du16);
                        }
                        else
                        {
                            writer.Write((byte)Marker.UInt16);
                            writer.Write(du16);
                        }
                        break;
                    case TypeCode.UInt32:
                        uint du32 = (uint)value;

                        if (du32 <= byte.MaxValue)
                        {
                            writer.Write((byte)Marker.UInt32AsByte);
                            writer.Write((byte)du32);
                        }
                        else if (du32 <= ushort.MaxValue)
                        {
                            writer.Write((byte)Marker.UInt32AsUInt16);
                            writer.Write((ushort)du32);
                        }
                        else
                        {
                            writer.Write((byte)Marker.UInt32);
                            writer.Write(du32);
                        }
                        break;
                    case TypeCode.UInt64:
                        ulong du64 = (ulong)value;

                        if (du64 <= byte.MaxValue)
                        {
                            writer.Write((byte)Marker.UInt64AsByte);
                            writer.Write((byte)du64);
                        }
                        else if (du64 <= ushort.MaxValue)
                        {
                            writer.Write((byte)Marker.UInt64AsUInt16);
                            writer.Write((ushort)du64);
                        }
                        else if (du64 <= uint.MaxValue)
                        {
                            writer.Write((byte)Marker.UInt64AsUInt32);
                            writer.Write((uint)du64);
                        }
                        else
                        {
                            writer.Write((byte)Marker.UInt64);
                            writer.Write(du64);
                        }
                        break;
                    default:
                        if (value is Guid)
                        {
                            byte[] guidBytes = ((Guid)value).ToByteArray();

                            writer.Write((byte)Marker.Guid);
                            writer.Write(guidBytes);
                        }
                        else if (value is TimeSpan)
                        {
                            writer.Write((byte)Marker.TimeSpan);
                            writer.Write(((TimeSpan)value).Ticks);
                        }
                        else if (value is byte[])
                        {
                            byte[] bytes = (byte[])value;

                            // Up to 255 bytes use a 1-byte length; longer arrays use a 4-byte
                            // Int32 length and LongByteArray.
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
                        }
                        else if (value is System.Collections.IEnumerable)
                        {
                            IEnumerable enumerable = (IEnumerable)value;

                            // The sequence is enumerated twice, once to count and once to write. A
                            // sequence that yields different items on the second pass would leave
                            // the count and the items out of step.
                            int count = 0;

                            foreach (object o in enumerable)
                            {
                                count++;
                            }

                            // An empty list is a single marker with no length byte, which
                            // ReadValue returns without treating it as a container.
                            if (count == 0)
                            {
                                writer.Write((byte)Marker.EmptyEnumerable);
                                break;
                            }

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

                            foreach (object o in enumerable)
                            {
                                // Items are written recursively, so nested lists become nested
                                // Enumerable markers that Read rebuilds.
                                Write(writer, o);
                            }
                        }
                        else
                        {
                            throw new GalreToRuntimeException(SR.GetString("unsupportedUriParameterType", value.GetType().FullName));
                        }
                        break;
                }
            }

            /// <summary>
            /// Convert this instance to a query string.
            /// </summary>
            /// <returns>This instance query string.</returns>
            public string GetQueryString()
            {
                // With no parameters the query string is null, not "?". In relative mode the Query
                // setter turns that null into an empty string.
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

            [SuppressMessage("Microsoft.Security", "CA2002:DoNotLockOnObjectsWithWeakIdentity", Justification = "Not a critic section.")]
            private static object Deserialize(string value, Type type, object defaultValue)
            {
                // The default value is converted to the target type first, so a default of another
                // type, such as an int for a long, still fits the casts below, for example the
                // TimeSpan unbox.
                defaultValue = ConvertUtilities.ChangeType(defaultValue, type, CultureInfo.InvariantCulture);

                object result;
                var code = TypeExtensions.GetTypeCode(type);

                switch (code)
                {
                    case TypeCode.String:
                        // A missing string value comes back as null, not as the default value.
                        if (value == null)
                        {
                            return null;
                        }

                        // Values set from the query string were already decoded once in the
                        // constructor, so they are returned as they are.
                        result = value;
                        break;
                    case TypeCode.Empty:
                    case TypeCode.DBNull:
                    case TypeCode.Boolean:
                    case TypeCode.Char:
                    case TypeCode.SByte:
                    case TypeCode.Byte:
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                    case TypeCode.Single:
                    case TypeCode.Double:
                    case TypeCode.Decimal:
                    case TypeCode.DateTime:
                        result = ConvertUtilities.ChangeType(value, type, defaultValue, CultureInfo.InvariantCulture);
                        break;
                    default:
                        if (type == typeof(Guid)) // Guid isn't a CLR type code
                        {
                            result = ConvertUtilities.ToGuid(value);
                        }
                        else if (type == typeof(TimeSpan)) // TimeSpan isn't a CLR type code
                        {
                            result = ConvertUtilities.ToTimeSpan(value, (TimeSpan)defaultValue);
                        }
                        else if (type == typeof(byte[])) // byte[] isn't a CLR type code
                        {
                            result = ConvertUtilities.ToBytesFromHexa(value);
                        }
                        else if (TypeExtensions.IsAssignableFrom(typeof(object[]), type))
                        {
                            // A parameter with no value gives an empty array, not the default
                            // value.
                            if (value == null)
                            {
                                return new object[0];
                            }

                            List<object> values = new List<object>();

                            try
                            {
                                // Lists are carried as Base64 with '+' swapped for ',' so the
                                // value survives a query string without '+' being read as a space;
                                // this undoes the swap before decoding. The stream starts with an
                                // Int32 item count, then one marked value per item as Read
                                // expects.
                                byte[] bytes = Convert.FromBase64String(value.Replace(',', '+'));

                                using (MemoryStream ms = new MemoryStream(bytes))
                                {
                                    using (BinaryReader reader = new BinaryReader(ms))
                                    {
                                        // The count comes from the data itself and is not checked.
                                        // Read fails with EndOfStreamException once the bytes run
                                        // out, and the catch below wraps that.
                                        int count = reader.ReadInt32();

                                        for (int i = 0; i < count; i++)
                                        {
                                            values.Add(Read(reader));
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                throw new GalreToRuntimeException(SR.GetString("invalidContextData2", value), ex);
                            }

                            result = values.ToArray();
                        }
                        else
                        {
                            throw new GalreToRuntimeException(SR.GetString("unsupportedUriParameterType", type.FullName));
                        }
                        break;
                }

                return result;
            }

            [SuppressMessage("Microsoft.Security", "CA2002:DoNotLockOnObjectsWithWeakIdentity", Justification = "Not a critic section.")]
            private static string Serialize(object o, bool noEncode)
            {
                if (o == null)
                {
                    return null;
                }

                string s;
                bool encode = false;

                var code = TypeExtensions.GetTypeCode(o.GetType());

                switch (code)
                {
                    case TypeCode.Boolean:
                        bool bifred = (bool)o;
                        // Booleans are written as "1" or "0", not "True" or "False".
                        s = bifred ? "1" : "0";
                        break;
                    case TypeCode.Char:
                        char c = (char)o;
                        s = c.ToString();
                        encode = true;
                        break;
                    case TypeCode.DateTime:
                        DateTime dtt = (DateTime)o;
                        // Dates are written with four fraction digits and a UTC offset, so ticks
                        // below a tenth of a millisecond are lost. The current culture is used,
                        // because no culture is passed.
                        s = dtt.ToString("yyyy-MM-ddTHH:mm:ss.ffffzzzzzz");
                        break;
                    default:
                        if (o is Guid) // Guid isn't a CLR type code
                        {
                            // The "N" format is 32 hex digits with no dashes or braces, so it
                            // needs no URL encoding.
                            s = ((Guid)o).ToString("N");
                        }
                        else if (o is TimeSpan) // TimeSpan isn't a CLR type code
                        {
                            s = ((TimeSpan)o).Ticks.ToString(CultureInfo.InvariantCulture);
                        }
                        else if (o is byte[]) // byte[] isn't a CLR type code
                        {
                            s = ConvertUtilities.ToHexa((byte[])o);
                        }
                        else if (o is IEnumerable)
                        {
                            IEnumerable e = (IEnumerable)o;
                            int count;
                            ICollection collection = e as ICollection;

                            if (collection != null)
                            {
                                count = collection.Count;
                            }
                            else
                            {
                                // A sequence that is not a collection is counted by a first pass.
                                // The count written must match the number of items written after
                                // it.
                                count = 0;

                                foreach (object item in e)
                                {
                                    count++;
                                }
                            }

                            using (MemoryStream ms = new MemoryStream())
                            {
                                using (BinaryWriter writer = new BinaryWriter(ms))
                                {
                                    writer.Write(count);

                                    foreach (object item in e)
                                    {
                                        Write(writer, item);
                                    }

                                    // '+' is replaced with ',' so the Base64 text can sit in a
                                    // query value without a '+' being decoded as a space.
                                    // Deserialize reverses this.
                                    s = Convert.ToBase64String(ms.ToArray()).Replace('+', ',');
                                }
                            }
                        }
                        else
                        {
                            throw new GalreToRuntimeException(SR.GetString("unsupportedUriParameterType", o.GetType().FullName));
                        }
                        break;
                    case TypeCode.String:
                        s = o.ToString();
                        encode = true;
                        break;
                    case TypeCode.Empty:
                    case TypeCode.DBNull:
                    case TypeCode.SByte:
                    case TypeCode.Byte:
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                    case TypeCode.Single:
                    case TypeCode.Double:
                    case TypeCode.Decimal:
                        s = String.Format(CultureInfo.InvariantCulture, "{0}", o);
                        break;
                }

                // Only strings and chars are URL-encoded here. The other forms produce hex, digits
                // or the comma-adjusted Base64 text. Passing noEncode leaves even strings as they
                // are.
                if (encode && !noEncode)
                {
                    return WebUtility.UrlEncode(s);
                }

                return s;
            }

            private void Append(StringBuilder sb, KeyValuePair<string, object> kvp)
            {
                // No separator goes before the first pair, because the builder then holds only the
                // leading "?".
                if (sb.Length > 1)
                {
                    if (_uri.EscapeParameterSeparator)
                    {
                        sb.Append("&amp;");
                    }
                    else
                    {
                        sb.Append('&');
                    }
                }

                sb.Append(WebUtility.UrlEncode(kvp.Key));
                sb.Append('=');

                // A null value is written as "name=" with nothing after it.
                if (kvp.Value != null)
                {
                    sb.Append(Serialize(kvp.Value, false));
                }
            }

            /// <summary>
            /// Sets a parameter value.
            /// </summary>
            /// <param name="name">The parameter name.</param>
            /// <param name="value">The parameter value.</param>
            public void Set(string name, object value)
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }

                _dict[name] = value;
                // The text query is rebuilt lazily, and only in relative mode. In absolute mode
                // nothing reads this flag, and changes reach the URI only through ToString.
                _uri._queryDirty = true;
            }

            /// <summary>
            /// Clears the parameters collection.
            /// </summary>
            public void RemoveAll()
            {
                _dict.Clear();
                _uri._queryDirty = true;
            }

            /// <summary>
            /// Removes a parameter.
            /// </summary>
            /// <param name="name">The parameter name.</param>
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
            /// Gets a parameter value.
            /// </summary>
            /// <typeparam name="T">The parameter type.</typeparam>
            /// <param name="name">The parameter name.</param>
            /// <param name="defaultValue">The value to return if the parameter doesn't exists.</param>
            /// <returns>The parameter value or <paramref name="defaultValue"/> if the parameter doesn't exists.</returns>
            public T GetValue<T>(string name, T defaultValue)
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }

                object value;

                if (!_dict.TryGetValue(name, out value))
                {
                    return defaultValue;
                }

                // The stored value is turned into a string before conversion, so a value that was
                // set as a typed object goes through ToString first, not through Serialize.
                return (T)Deserialize(value == null ? null : value.ToString(), typeof(T), defaultValue);
            }

            /// <summary>
            /// Gets all parameter names.
            /// </summary>
            /// <value>All parameter names.</value>
            public IEnumerable<string> Names
            {
                get
                {
                    return _dict.Keys;
                }
            }

            /// <summary>
            /// Gets all parameter values.
            /// </summary>
            /// <value>All parameter values.</value>
            public IEnumerable<object> Values
            {
                get
                {
                    return _dict.Values;
                }
            }

            /// <summary>
            /// Gets or sets a parameter value.
            /// </summary>
            /// <value>The parameter value.</value>
            public object this[string name]
            {
                get
                {
                    if (name == null)
                    {
                        throw new ArgumentNullException("name");
                    }

                    object value;
                    if (_dict.TryGetValue(name, out value))
                    {
                        return value;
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

            /// <summary>
            /// Gets the number of parameters.
            /// </summary>
            /// <value>The number of parameters.</value>
            public int Count
            {
                get
                {
                    return _dict.Count;
                }
            }

            /// <summary>
            /// Returns an enumerator that iterates through the parameters.
            /// </summary>
            /// <returns>An enumerator that iterates through the parameters.</returns>
            public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
            {
                return _dict.GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
