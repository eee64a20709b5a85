namespace GalreTo.Runtime.Web.Utilities {
	using System;
	using System.IO;
    using System.Web;
    using GalreTo.Runtime.Web.Resources;
    using GalreTo.Runtime.Utilities;
    using System.Globalization;

    /// <summary>
    /// Represents a smart Uniform Resource Locator.
    /// </summary>
    public class UrlHelper {
        /// <summary>
        /// Scheme name used in this representation of URL.
        /// </summary>
        public const string UrlHelperScheme = "cfuh";

        /// <summary>
        /// Parameter name of the <see cref="WebDataCollection"/> instance serialized as an XML string in the query string.
        /// </summary>
        public const string DataContextParameterName = "cf-data";

        /// <summary>
        /// Stands in for '.' in relative paths wrapped in the private scheme, so Uri keeps "." and
        /// ".." segments as written. GetPath puts the dots back.
        /// </summary>
        private const string DotToken = "$!$dot$!$";

        private readonly Uri _uri;
        private readonly QueryString _queryString;
        private CultureInfo _culture;
        private bool _cultureParsed;

        /// <summary>
        /// Initializes a new instance of the <see cref="UrlHelper"/> class using the specified string as URL value.
        /// </summary>
        /// <param name="uriString">The URL string.</param>
        public UrlHelper(string uriString)
            : this(GetUri(uriString)) {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UrlHelper"/> class using the specified <see cref="Uri"/> instance.
        /// </summary>
        /// <param name="uri">The URL <see cref="Uri"/> instance.</param>
        public UrlHelper(Uri uri) {
            if (uri == null) {
                throw new ArgumentNullException("uri");
            }

            _uri = uri;
            // The query is parsed once here. Add, Remove and the parameter methods change this
            // parsed copy, not _uri.
            _queryString = new QueryString(uri.Query);
        }
        
        /// <summary>
        /// Gets current request URL culture.
        /// </summary>
        /// <remarks>
        /// For example, the culture for URL "http://somedomain.com/Files/fr-CA/File.aspx" is "fr-CA".
        /// </remarks>
        public static CultureInfo CurrentCulture {
            get {
                if (HttpContext.Current == null) {
                    return null;
                }
                // A new instance is built on every read, so the parsed culture is not cached
                // across calls.
                return new UrlHelper(HttpContext.Current.Request.Url).Culture;
            }
        }

        /// <summary>
        /// Gets a representation of the current request URL.
        /// </summary>
        public static UrlHelper Current {
            get {
                if (HttpContext.Current == null) {
                    return null;
                }
                return new UrlHelper(HttpContext.Current.Request.Url);
            }
        }

        /// <summary>
        /// Gets a new Url representation using the current request Url path and the specified URL string as target.
        /// </summary>
        /// <param name="uriString">The target URL string.</param>
        public static UrlHelper FromContextRequest(string uriString) {
            if (HttpContext.Current == null) {
                return new UrlHelper(uriString);
            }
            return new UrlHelper(HttpContext.Current.Request.Url).MakeRelative(uriString);
        }

        /// <summary>
        /// Rebuilds the URL from scheme, authority and path plus the URL-encoded query, so any
        /// fragment of the original is dropped.
        /// </summary>
        private static Uri GetUri(Uri uri, QueryString qs) {
            string url = uri.Scheme + Uri.SchemeDelimiter + uri.Authority + uri.AbsolutePath;

            if (qs.Count > 0 || qs.Datas.Count > 0) {
                url += "?" + qs;
            }

            return new Uri(url);
        }

        private static Uri GetUri(string uriString) {
            if (uriString == null) {
                throw new ArgumentNullException("uriString");
            }
            Uri uri;
            try {
                uri = new Uri(uriString);
            }
            catch (UriFormatException) {
                if (uriString.StartsWith("/") || uriString.StartsWith(@"\")) {
                    return new Uri(UrlHelperScheme + "://a/" + uriString.Substring(1));
                }
                int queryIndex = uriString.IndexOf('?');
                if (queryIndex >= 0) {
                    return new Uri(UrlHelperScheme + "://r/" + uriString.Substring(0, queryIndex).Replace(".", DotToken) + uriString.Substring(queryIndex));
                }
                return new Uri(UrlHelperScheme + "://r/" + uriString.Replace(".", DotToken));
            }
            // The private scheme is refused as input so that hosts "a" and "r" always mean a
            // wrapped absolute or relative path.
            if (uri.Scheme == UrlHelperScheme) {
                throw new Runtime.GalreToRuntimeException(SR.GetString("urlHelperSchemeNotSupported", UrlHelperScheme));
            }

            return uri;
        }

        /// <summary>
        /// Gets or sets a value indicating whether parameters in this <see cref="UrlHelper"/> instance are separated by "&amp;amp;" instead of '&amp;'.
        /// </summary>
        public bool EscapeParameterSeparator {
            get { return _queryString.EscapeParameterSeparator; }
            set { _queryString.EscapeParameterSeparator = value; }
        }

        /// <summary>
        /// Gets URL filename.
        /// </summary>
        public string FileName {
            get { return Path.GetFileName(_uri.LocalPath); }
        }

        /// <summary>
        /// Gets URL directory path.
        /// </summary>
        /// <remarks>
        /// For example, "/Files/fr-CA" is the directory path for URL "http://somedomain.com/Files/fr-CA/File.aspx".
        /// </remarks>
        public string DirectoryPath {
            get {
                // The trailing '/' is trimmed except when the directory is the root.
                // "/Files/fr-CA/File.aspx" gives "/Files/fr-CA", and "/File.aspx" gives "/".
                string directory = _uri.LocalPath.Substring(0, _uri.LocalPath.Length - FileName.Length);
                if (directory.Length > 1 && directory.EndsWith("/")) {
                    return directory.Substring(0, directory.Length - 1);
                }
                return directory;
            }
        }

        /// <summary>
        /// Gets URL culture, if the last directory of <see cref="DirectoryPath"/> is a culture name.
        /// </summary>
        public CultureInfo Culture {
            get {
                // Parsed once and cached, including a null result. Only the parent directory of
                // the path is tried as a culture name.
                if (!_cultureParsed) {
                    string name = Path.GetFileName(Path.GetDirectoryName(_uri.LocalPath));

                    try {
                        _culture = new CultureInfo(name);
                    }
                    catch (ArgumentException) {
                        _culture = null;
                    }
                    _cultureParsed = true;
                }
                return _culture;
            }
        }

        /// <summary>
        /// Adds a parameter value in this URL representation.
        /// </summary>
        /// <param name="name">The parameter name.</param>
        /// <param name="value">The parameter value.</param>
        public void Add(string name, string value) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }

            // The data-context name is reserved, in any casing, so data can only be set through
            // SetData or Datas.
            if (string.Compare(name, DataContextParameterName, true, CultureInfo.CurrentCulture) == 0) {
                throw new ArgumentException(null, "name");
            }
            _queryString.Add(name, value);
        }

        /// <summary>
        /// Removes en parameter in this URL representation.
        /// </summary>
        /// <param name="name">The parameter name.</param>
        public void Remove(string name) {
            _queryString.Remove(name);
        }

        /// <summary>
        /// Adds or replaces parameters in this URL representation.
        /// </summary>
        /// <param name="parameters">The parameters, where n is the parameter name and n+1 its value.</param>
        public UrlHelper AddParameters(params object[] parameters) {
            // Takes name/value pairs, so an odd count throws. A pair with a null name is skipped,
            // a null value removes the name, and any other value replaces all existing values. For
            // example, ("page", 2, "sort", null) sets page=2 and removes sort.
            if (parameters == null || parameters.Length == 0) {
                return this;
            }
            if (parameters.Length % 2 != 0) {
                throw new IndexOutOfRangeException();
            }
            for (int i = 0; i < parameters.Length; i += 2) {
                object key = parameters[i];
                if (key != null) {
                    if (string.Compare(key.ToString(), DataContextParameterName, true, CultureInfo.CurrentCulture) == 0) {
                        throw new ArgumentException(null, "parameters");
                    }
                    object value = parameters[i + 1];

                    if (value == null) {
                        _queryString.Remove(key.ToString());
                    }
                    else {
                        _queryString[key.ToString()] = value.ToString();
                    }
                }
            }
            // This instance's query is also left changed. The returned instance reparses the
            // rebuilt URL, so EscapeParameterSeparator falls back to false.
            Uri uri = GetUri(_uri, _queryString);
            return new UrlHelper(uri);
        }

        /// <summary>
        /// Removes parameters in this URL representation.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public UrlHelper RemoveParameters(params object[] parameters) {
            if (parameters == null || parameters.Length == 0) {
                return this;
            }
            for (int i = 0; i < parameters.Length; i++) {
                object key = parameters[i];
                if (key != null) {
                    _queryString.Remove(key.ToString());
                }
            }
            Uri uri = GetUri(_uri, _queryString);
            return new UrlHelper(uri);
        }

        /// <summary>
        /// Gets a string representation of this URL.
        /// </summary>
        /// <returns>The string.</returns>
        public override string ToString() {
            return ToString(true);
        }

        /// <summary>
        /// Gets a string representation of this URL.
        /// </summary>
        /// <param name="urlEncoded">true if the string is URL-encoded; otherwise, false.</param>
        /// <returns>The string.</returns>
        public string ToString(bool urlEncoded) {
            return ToString(urlEncoded, null);
        }

        /// <summary>
        /// newFileName, when given, replaces the last path segment before the query is appended.
        /// </summary>
        private string ToString(bool urlEncoded, string newFileName) {
            string path = GetPath(newFileName, true);

            if (_queryString.Count > 0 || _queryString.Datas.Count > 0) {
                path += "?" + _queryString.ToString(urlEncoded);
            }

            return path;
        }

        /// <summary>
        /// Private-scheme URLs have no host, so full is ignored for them. Host "a" keeps the
        /// leading '/', while host "r" drops it and restores the dots.
        /// </summary>
        private string GetPath(string newFileName, bool full) {
            string path;
            if (_uri.Scheme == UrlHelperScheme) {
                if (_uri.Host == "a") {
                    path = _uri.AbsolutePath;
                }
                else if (_uri.LocalPath.StartsWith("/") || _uri.LocalPath.StartsWith(@"\")) {
                    path = _uri.LocalPath.Substring(1).Replace(DotToken, ".");
                }
                else {
                    path = _uri.LocalPath.Replace(DotToken, ".");
                }
            }
            else {
                if (full) {
                    path = _uri.Scheme + Uri.SchemeDelimiter + _uri.Authority + _uri.AbsolutePath;
                }
                else {
                    path = _uri.AbsolutePath;
                }
            }

            // Everything after the last separator is replaced. "/Files/a.aspx" with "b.aspx" gives
            // "/Files/b.aspx".
            if (newFileName != null) {
                string fileName = Path.GetFileName(path);
                path = path.Substring(0, path.Length - fileName.Length) + newFileName;
            }

            return path;
        }

        /// <summary>
        /// Gets a value indicating whether this URL has a scheme.
        /// </summary>
        public bool HasScheme {
            get { return _uri.Scheme != UrlHelperScheme; }
        }

        /// <summary>
        /// Gets the scheme or null.
        /// </summary>
        public string Scheme {
            get { return HasScheme ? _uri.Scheme : null; }
        }

        /// <summary>
        /// Gets a value indicating whether this URL is a relative URL.
        /// </summary>
        /// <remarks>
        /// An URL is either relative or absolute, never both.
        /// </remarks>
        public bool IsRelative {
            get { return !IsAbsolute; }
        }

        /// <summary>
        /// Gets a value indicating whether this URL is an absolute URL.
        /// </summary>
        /// <remarks>
        /// An URL is either relative or absolute, never both.
        /// </remarks>
        public bool IsAbsolute {
            get {
                string absolutePath = AbsolutePath;
                // Tests only for a leading separator. Any URL with a real scheme counts as
                // absolute, since its AbsolutePath starts with '/'.
                return absolutePath.Length > 0 && (absolutePath[0] == '/' || absolutePath[0] == '\\');
            }
        }

        /// <summary>
        /// Gets the absolute path.
        /// </summary>
        /// <remarks>
        /// This value is equal to <see cref="FullPath"/> minus <see cref="FullHost"/>.
        /// </remarks>
        public string AbsolutePath {
            get { return GetPath(null, false); }
        }

        /// <summary>
        /// Gets a string representation of the URL path.
        /// </summary>
        /// <remarks>
        /// This string does not contain query string parameters.
        /// </remarks>
        public string FullPath {
            get { return GetPath(null, true); }
        }

        /// <summary>
        /// Gets the URL host name.
        /// </summary>
        /// <remarks>
        /// For example, "http://somedomain.com/" is the URL host name in URL "http://somedomain.com/Files/fr-CA/File.aspx".
        /// </remarks>
        public string FullHost {
            get {
                string path = FullPath;
                return path.Substring(0, path.Length - AbsolutePath.Length);
            }
        }

        /// <summary>
        /// Makes this URL based on a new URL value.
        /// </summary>
        /// <param name="uriString">the new URL value.</param>
        /// <returns>A new <see cref="UrlHelper"/> instance.</returns>
        /// <remarks>
        /// If this instance and the target URL share the same host, this instance value can be simplified.
        /// </remarks>
        public UrlHelper MakeRelative(string uriString) {
            return MakeRelative(new UrlHelper(uriString));
        }


        /// <summary>
        /// Makes this URL based on a new URL value.
        /// </summary>
        /// <param name="url">the new URL.</param>
        /// <returns>A new <see cref="UrlHelper"/> instance.</returns>
        /// <remarks>
        /// If this instance and the target URL share the same host, this instance value can be simplified.
        /// </remarks>
        public UrlHelper MakeRelative(UrlHelper url) {
            if (url == null) {
                return this;
            }
            UrlHelper h;

            // A target on another host is kept as is, and this instance's parameters are copied
            // onto it. The NameValueCollection indexer joins several values with ',', so a
            // repeated key arrives as one value.
            if (FullHost != url.FullHost && url.FullHost.Length > 0) {
                h = new UrlHelper(url.ToString());
                foreach (string key in _queryString) {
                    h._queryString[key] = _queryString[key];
                }
                h._queryString.Datas = _queryString.Datas.Clone();
                return h;
            }

            if (url.IsAbsolute) {
                h = new UrlHelper(FullHost + url.AbsolutePath + ToString(false).Substring(FullPath.Length));
            }
            else {
                h = new UrlHelper(ToString(false, url.AbsolutePath));
            }

            foreach (string key in url._queryString) {
                h._queryString[key] = url._queryString[key];
            }

            // Data is replaced by a copy of the target's data, not merged, so this instance's data
            // is dropped in this branch.
            h._queryString.Datas = url._queryString.Datas.Clone();
            return h;
        }

        /// <summary>
        /// Gets the context data associated with the specified name.
        /// </summary>
        /// <param name="name">The name of the context data.</param>
        /// <returns>The context data, or null.</returns>
        public WebData GetData(string name) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            return _queryString.Datas[name];
        }

        /// <summary>
        /// Gets the value of the context data associated with the specified name.
        /// </summary>
        /// <param name="name">The name of the context data.</param>
        /// <param name="defaultValue">The default value of the context data if it has no value.</param>
        /// <returns>The value of the context data, or the default value.</returns>
        public string GetDataValue(string name, string defaultValue) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            WebData data = _queryString.Datas[name];
            if (data == null) {
                return defaultValue;
            }
            if (data.Value == null) {
                return defaultValue;
            }
            return data.Value.ToString();
        }

        /// <summary>
        /// Gets the value of the context data associated with the specified name.
        /// </summary>
        /// <param name="name">The name of the context data.</param>
        /// <param name="defaultValue">The default value of the context data if it has no value.</param>
        /// <returns>The value of the context data, or the default value.</returns>
        public object GetDataValue(string name, object defaultValue) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            WebData data = _queryString.Datas[name];
            if (data == null) {
                return defaultValue;
            }
            if (data.Value == null) {
                return defaultValue;
            }
            return data.Value;
        }

        /// <summary>
        /// Gets the value of the context data associated with the specified name.
        /// </summary>
        /// <param name="name">The name of the context data.</param>
        /// <param name="defaultValue">The default value of the context data if it has no value.</param>
        /// <returns>The value of the context data, or the default value.</returns>
        public bool GetDataValue(string name, bool defaultValue) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            WebData data = _queryString.Datas[name];
            if (data == null) {
                return defaultValue;
            }
            if (data.Value == null) {
                return defaultValue;
            }
            return ConvertUtilities.ToBoolean(data.Value.ToString(), defaultValue);
        }

        /// <summary>
        /// Gets the value of the context data associated with the specified name.
        /// </summary>
        /// <param name="name">The name of the context data.</param>
        /// <param name="defaultValue">The default value of the context data if it has no value.</param>
        /// <returns>The value of the context data, or the default value.</returns>
        public Guid GetDataValue(string name, Guid defaultValue) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            WebData data = _queryString.Datas[name];
            if (data == null) {
                return defaultValue;
            }
            if (data.Value == null) {
                return defaultValue;
            }
            return ConvertUtilities.ToGuid(data.Value.ToString(), defaultValue);
        }

        /// <summary>
        /// Gets the value of the context data associated with the specified name.
        /// </summary>
        /// <param name="name">The name of the context data.</param>
        /// <param name="defaultValue">The default value of the context data if it has no value.</param>
        /// <returns>The value of the context data, or the default value.</returns>
        public int GetDataValue(string name, int defaultValue) {
            return GetDataValue(name, defaultValue, null);
        }
        public int GetDataValue(string name, int defaultValue, IFormatProvider provider) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            WebData data = _queryString.Datas[name];
            if (data == null) {
                return defaultValue;
            }
            if (data.Value == null) {
                return defaultValue;
            }
            string str = ConvertUtilities.Nullify(data.Value.ToString(), true);
            if (str == null) {
                return defaultValue;
            }
            return ConvertUtilities.ToInt32(str, defaultValue, provider);
        }



        /// <summary>
        /// Removes the context data with the specified name.
        /// </summary>
        /// <param name="name">The name of the context data to remove.</param>
        public void RemoveData(string name) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            _queryString.Datas.Remove(name);
        }

        /// <summary>
        /// Sets the context data with the specified name.
        /// </summary>
        /// <param name="name">The name of the context data.</param>
        /// <param name="value">The value of the context data.</param>
        public void SetData(string name, object value) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            _queryString.Datas.Add(name, value);
        }

        /// <summary>
        /// Gets the collection of context data associated with this URL.
        /// </summary>
        public WebDataCollection Datas {
            get { return _queryString.Datas; }
        }
        /// <summary>
        /// Gets a Url representation based on an alternate Url.
        /// </summary>
        /// <param name="uriString">An absolute or relative URL</param>
        /// <returns>A <see cref="UrlHelper"/> representing the new URL.</returns>
        /// <remarks>
        /// The new Url representation can be the same absolute path specified the <paramref name="uriString"/>, or based on the current request Url and the <paramref name="uriString"/> as an alternate destination.
        /// </remarks>
        public static UrlHelper NewUrl(string uriString) {
            if (HttpContext.Current == null) {
                return new UrlHelper(uriString);
            }
            return new UrlHelper(HttpContext.Current.Request.Url).MakeRelative(uriString);
        }

        public string CurrentStylesheetName {
            get {
                string name = ConvertUtilities.Nullify(HttpContext.Current.Request["cf-css"], true);
                if (name == null) {
                    return "default";
                }
                return name;
            }
        }

        

        /// <summary>
        /// Puts cultureName in place of the first segment under the application path. That segment
        /// is only treated as a culture when another segment follows it; otherwise cultureName is
        /// inserted before the whole path. With application path "/app", both
        /// "/app/fr-CA/Page.aspx" and "/app/Page.aspx" give "/app/en-US/Page.aspx" for "en-US".
        /// </summary>
        public static string GetCultureRedirectUrl(string cultureName) {
            if (HttpContext.Current == null) {
                return null;
            }
            string url = HttpContext.Current.Request.Path;
            // At the site root the application path is "/": the culture segment is then looked for
            // in the same place as under a virtual application.
            string applicationPath = HttpContext.Current.Request.ApplicationPath != "/" ? HttpContext.Current.Request.ApplicationPath : string.Empty;
            // The +1 skips the '/' after the application path. A path no longer than the
            // application path gives "".
            string relativeUrl = HttpContext.Current.Request.Path.Length > applicationPath.Length ? HttpContext.Current.Request.Path.Substring(applicationPath.Length + 1) : string.Empty;
            string[] parts = relativeUrl.Split('/');

            CultureInfo culture = null;
            if (parts.Length > 1) {
                try {
                    culture = new CultureInfo(parts[0]);
                }
                catch (ArgumentException) { }
            }

            if (culture == null) {
                url = applicationPath + "/" + cultureName + "/" + relativeUrl;
            }
            else {
                url = applicationPath + "/" + cultureName + relativeUrl.Substring(parts[0].Length);
            }

            if (HttpContext.Current.Request.QueryString.Count == 0) {
                return url;
            }
            // The request query is appended as formatted by the request's own query collection.
            return url + "?" + HttpContext.Current.Request.QueryString;
        }

        /// <summary>
        /// Sends a client-side redirect using the URL string of <paramref name="defaultCultureName"/>, if the user preferred culture is not in <paramref name="cultureNames"/>.
        /// </summary>
        /// <param name="defaultCultureName">A valid culture name.</param>
        /// <param name="cultureNames">List of culture names.</param>
        public static void CultureRedirect(string defaultCultureName, params object[] cultureNames) {
            // With no Accept-Language header the default is used. Otherwise the first header
            // culture, in header order and including parents, that matches a listed name
            // case-insensitively wins. An empty or null list always leads to the default.
            if (defaultCultureName == null) {
                throw new ArgumentNullException("defaultCultureName");
            }
            if (HttpContext.Current == null) {
                return;
            }

            string acceptLanguageHeader = HttpContext.Current.Request.Headers["Accept-Language"];

            if (acceptLanguageHeader == null) {
                HttpContext.Current.Response.Redirect(GetCultureRedirectUrl(defaultCultureName));
                return;
            }

            if (cultureNames != null && cultureNames.Length > 0) {
                QualifiedCultureInfoCollection cultures = QualifiedCultureInfo.ParseAcceptLanguageHeader(acceptLanguageHeader);
                cultures.ExpandToParents();
                foreach (QualifiedCultureInfo culture in cultures) {
                    foreach (object cultureName in cultureNames) {
                        if (cultureName != null && string.Compare(culture.Culture.Name, cultureName.ToString(), true, CultureInfo.InvariantCulture) == 0) {
                            HttpContext.Current.Response.Redirect(GetCultureRedirectUrl(culture.Culture.Name));
                            return;
                        }
                    }
                }
            }
            HttpContext.Current.Response.Redirect(GetCultureRedirectUrl(defaultCultureName));
        }
    }
}
