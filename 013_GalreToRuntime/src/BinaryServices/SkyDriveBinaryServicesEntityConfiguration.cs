namespace GalreTo.Runtime.BinaryServices
{
    using System;
    using System.IO;
    using System.Data;
    using System.Net;
    using System.Text;
    using System.Xml;
    using GalreTo.Runtime.Utilities;
    using System.Collections.Generic;
    using GalreTo.Runtime.Web.Utilities;

    /// <summary>
    /// Defines a SkyDrive binary services entity configuration.
    /// </summary>
    public class SkyDriveBinaryServicesEntityConfiguration : BinaryServicesEntityConfiguration
    {
        /// <summary>
        /// The default API URL.
        /// </summary>
        public const string DefaultApiUrl = "https://apis.live.net/v5.0/";
        /// <summary>
        /// The default identifier separator.
        /// </summary>
        public const string DefaultIdentifierSeparator = "_";
        /// <summary>
        /// The default blob folder name.
        /// </summary>
        public const string DefaultBlobFolder = "_cfe";

        private string _blobFolderId;

        /// <summary>
        /// Initializes a new instance of the <see cref="SkyDriveBinaryServicesEntityConfiguration"/> class.
        /// </summary>
        /// <param name="context">The context of the binary service configuration.</param>
        /// <param name="entityFullTypeName">The full type name of the entity.</param>
        /// <exception cref="GalreToRuntimeException">The configuration is not containing the key &quot;SkyDriveAccessTokenProviderTypeName&quot;.</exception>
        public SkyDriveBinaryServicesEntityConfiguration(GalreToContext context, string entityFullTypeName)
            : base(context, entityFullTypeName)
        {
        }

        /// <summary>
        /// Constructs the object.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="entityFullTypeName">The entity CLR full type name.</param>
        /// <param name="element">The element.</param>
        protected override void Construct(GalreToContext context,string entityFullTypeName, XmlElement element)
        {
            base.Construct(context, entityFullTypeName, element);
            // Every entity bound to this configuration is given SkyDriveBinaryLargeObject as its
            // blob type, whatever the base configuration declared.
            BinaryLargeObjectTypeName = typeof(SkyDriveBinaryLargeObject).AssemblyQualifiedName;
            // The entity element is checked first and the global binary services element second.
            // An empty value counts as missing and the default is used.
            IdentifierSeparator = ConvertUtilities.Nullify(GetXmlAttribute<string>("skyDriveIdentifierSeparator", null, element, context.Configuration.BinaryServices.Element), true);
            if (IdentifierSeparator == null)
            {
                IdentifierSeparator = DefaultIdentifierSeparator;
            }
            Options = GetXmlAttribute("skyDriveOptions", SkyDriveBinaryLargeObjectOptions.None, element, context.Configuration.BinaryServices.Element);
            BlobFolder = ConvertUtilities.Nullify(GetXmlAttribute<string>("skyDriveBlobFolder", null, element, context.Configuration.BinaryServices.Element), true);
            if (BlobFolder == null)
            {
                BlobFolder = DefaultBlobFolder;
            }

            BlobUrlFormat = ConvertUtilities.Nullify(GetXmlAttribute<string>("skyDriveBlobUrlFormat", null, element, context.Configuration.BinaryServices.Element), true);
            if (BlobUrlFormat == null)
            {
                // The default format is built from the separator that has already been resolved,
                // so a custom separator gives names such as "Type-Prop-Key". This is why the
                // separator has to be set before this line.
                BlobUrlFormat = "{0}" + IdentifierSeparator + "{1}" + IdentifierSeparator + "{2}";
            }

            // An access token provider is required. The configuration cannot be built without one,
            // and the provider is created through its parameterless constructor.
            string accessTokenProviderTypeName = ConvertUtilities.Nullify(GetXmlAttribute<string>("skyDriveAccessTokenProviderTypeName", null, element, context.Configuration.BinaryServices.Element), true);
            if (accessTokenProviderTypeName == null)
            {
                throw new GalreToRuntimeException(Resources.SR.GetString("skyDriveNoATP"));
            }
            var accessTokenProviderType = AssemblyUtilities.GetType(accessTokenProviderTypeName, true);
            AccessTokenProvider = Activator.CreateInstance(accessTokenProviderType) as IAccessTokenProvider;
            if (AccessTokenProvider == null)
            {
                throw new GalreToRuntimeException(Resources.SR.GetString("skyDriveInvalidATP", accessTokenProviderType.FullName));
            }

            ApiUrl = ConvertUtilities.Nullify(GetXmlAttribute<string>("skyDriveApiUrl", null, element, context.Configuration.BinaryServices.Element), true);
            if (ApiUrl == null)
            {
                ApiUrl = DefaultApiUrl;
            }
        }

        #region General

        internal static T GetValue<T>(Dictionary<string, object> dic, string name, T defaultValue)
        {
            object value;
            // A missing key returns the default; a key that is present is converted to the type of
            // that default.
            if (!dic.TryGetValue(name, out value))
            {
                return defaultValue;
            }
            return ConvertUtilities.ChangeType(value, defaultValue);
        }
        #endregion

        /// <summary>
        /// Gets the ID of the SkyDrive blob folder that contains binary files for this configuration.
        /// </summary>
        /// <value>
        /// The ID of the blob folder, or <see langword="null"/> if the folder has not been found.</value>
        /// <exception cref="GalreToRuntimeException"><see cref="P:SkyDriveBinaryServicesEntityConfiguration.BlobFolder"/> is invalid.</exception>
        /// <seealso cref="BlobFolder"/>
        public virtual string BlobFolderId
        {
            get
            {
                if (_blobFolderId == null)
                {
                    string parentFolderId = null;
                    // Only the direct children of the root folder are listed, so the blob folder
                    // has to sit at the root. The listing uses the default page the service
                    // returns.
                    var values = ExecuteWithAccessAsJson(ApiUrl + "me/skydrive/files");
                    if (values != null)
                    {
                        object t;
                        values.TryGetValue("data", out t);
                        var children = t as object[];
                        if (children != null)
                        {
                            foreach (var child in children)
                            {
                                var values2 = child as Dictionary<string, object>;
                                // The null check is made on child, not on values2. A child that is
                                // not a dictionary reaches GetValue with a null dictionary.
                                if (child != null)
                                {
                                    string name = GetValue(values2, "name", (string)null);
                                    string id = GetValue(values2, "id", (string)null);
                                    string type = GetValue(values2, "type", (string)null);
                                    // This value is overwritten by each child, so the last child's
                                    // parent, which is the root folder, is the one used when the
                                    // folder has to be created.
                                    parentFolderId = GetValue(values2, "parent_id", (string)null);
                                    // Names are matched without regard to case. An item with that
                                    // name that is not a folder is an error and is never replaced.
                                    if (string.Compare(name, BlobFolder, StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        if (type != "folder")
                                        {
                                            throw new GalreToRuntimeException(Resources.SR.GetString("skyDriveBlobFolderNotAFolder", BlobFolder));
                                        }
                                        _blobFolderId = id;
                                        break;
                                    }
                                }
                            }

                            if (_blobFolderId == null)
                            {
                                // An empty root gives no child to take the parent id from, so the
                                // folder cannot be created there.
                                if (parentFolderId == null)
                                {
                                    throw new GalreToRuntimeException(Resources.SR.GetString("skyDriveError", "Root folder cannot be determined."));
                                }

                                var folder = new {
                                    name = BlobFolder
                                };
                                string json = JsonUtilities.Serialize(folder);
                                // The folder is created under the root with a POST of {"name":
                                // ...}, and its id is read from the response.
                                values = ExecuteWithAccessAsJson(ApiUrl + parentFolderId, "POST", json);
                                if (values != null)
                                {
                                    _blobFolderId = GetValue(values, "id", (string)null);
                                }
                                if (_blobFolderId == null)
                                {
                                    throw new GalreToRuntimeException(Resources.SR.GetString("skyDriveError", "Blob folder cannot be created."));
                                }
                            }
                        }
                    }
                }
                // The result stays null when the listing returned nothing, for example when there
                // is no token, and it is not cached in that case, so the next call tries again.
                return _blobFolderId;
            }
            set
            {
                _blobFolderId = value;
            }
        }

        #region Properties
        /// <summary>
        /// Gets the access token provider.
        /// </summary>
        /// <value>The <see cref="IAccessTokenProvider"/>.</value>
        public virtual IAccessTokenProvider AccessTokenProvider { get; private set; }

        /// <summary>
        /// Gets the name of the SkyDrive blob folder that contains binary files for this configuration.
        /// </summary>
        /// <value>The blob folder.</value>
        public virtual string BlobFolder { get; private set; }

        /// <summary>
        /// Gets the identifier separator used in the blob file name.
        /// </summary>
        /// <value>The identifier separator.</value>
        public virtual string IdentifierSeparator { get; private set; }

        /// <summary>
        /// Gets the blob URL relative to the public blob UR format.
        /// </summary>
        /// <value>The relative (to public) blob URL format.</value>
        public virtual string BlobUrlFormat { get; private set; }

        /// <summary>
        /// Gets the API URL.
        /// </summary>
        /// <value>The API URL. Default value: <code>https://apis.live.net/v5.0/</code>.</value>
        public virtual string ApiUrl { get; private set; }

        /// <summary>
        /// Gets SkyDrive configuration options.
        /// </summary>
        /// <value>An enumeration.</value>
        public virtual SkyDriveBinaryLargeObjectOptions Options { get; private set; }

        internal string AccessToken
        {
            get
            {
                var accessToken = AccessTokenProvider.Token;
                // This throws only when the option is set. Otherwise an empty token is returned as
                // it is, but callers here test only for null.
                if (string.IsNullOrEmpty(accessToken) && ((Options & SkyDriveBinaryLargeObjectOptions.ThrowOnNullAccessToken) == SkyDriveBinaryLargeObjectOptions.ThrowOnNullAccessToken))
                {
                    throw new GalreToRuntimeException(Resources.SR.GetString("skyDriveNullToken"));
                }
                return accessToken;
            }
        }
        #endregion

        #region Web

        /// <summary>
        /// Executes the web request to the given URL and returns the deserialized JSON result as a dictionary or <see langword="null"/> if the access token is null or empty.
        /// </summary>
        /// <param name="url">The request URL.</param>
        /// <returns>The deserialized result.</returns>
        internal Dictionary<string, object> ExecuteWithAccessAsJson(string url)
        {
            return ExecuteWithAccessAsJson(url, (string)null);
        }

        /// <summary>
        /// Executes the web request to the given URL and returns the deserialized JSON result as a dictionary or <see langword="null"/> if the access token is null or empty.
        /// </summary>
        /// <param name="url">The request URL.</param>
        /// <param name="method">The <see cref="HttpWebRequest.Method"/> method.</param>
        /// <returns>The deserialized result.</returns>
        private Dictionary<string, object> ExecuteWithAccessAsJson(string url, string method)
        {
            return ExecuteWithAccessAsJson(url, method, (string)null);
        }

        /// <summary>
        /// Executes the web request to the given URL and returns the deserialized JSON result as a dictionary or <see langword="null"/> if the access token is null or empty.
        /// </summary>
        /// <param name="url">The request URL.</param>
        /// <param name="method">The <see cref="HttpWebRequest.Method"/> method.</param>
        /// <param name="jsonContent">The JSON content to send, if any.</param>
        /// <returns>The deserialized result.</returns>
        private Dictionary<string, object> ExecuteWithAccessAsJson(string url, string method, string jsonContent)
        {
            string json = ExecuteWithAccess(url, method, jsonContent);
            // A null response, which means no token, is passed to the deserializer as null. The
            // cast assumes the top level of the JSON is an object.
            return (Dictionary<string, object>)JsonUtilities.Deserialize(json);
        }

        /// <summary>
        /// Executes the web request to the given URL and returns the response or <see langword="null"/> if the access token is null or empty.
        /// </summary>
        /// <param name="url">The request URL.</param>
        /// <returns>The response.</returns>
        private string ExecuteWithAccess(string url)
        {
            return ExecuteWithAccess(url, (string)null);
        }

        /// <summary>
        /// Executes the web request to the given URL and returns the response or <see langword="null"/> if the access token is null or empty.
        /// </summary>
        /// <param name="url">The request URL.</param>
        /// <param name="method">The <see cref="HttpWebRequest.Method"/> method.</param>
        /// <returns>The response.</returns>
        internal string ExecuteWithAccess(string url, string method)
        {
            return ExecuteWithAccess(url, method, (string)null);
        }

        /// <summary>
        /// Executes the web request to the given URL and returns the response or <see langword="null"/> if the access token is null or empty.
        /// </summary>
        /// <param name="url">The request URL.</param>
        /// <param name="method">The <see cref="HttpWebRequest.Method"/> method.</param>
        /// <param name="jsonContent">The JSON content to send, if any.</param>
        /// <returns>The response.</returns>
        private string ExecuteWithAccess(string url, string method, string jsonContent)
        {
            var accessToken = AccessToken;
            if (accessToken == null)
            {
                return null;
            }
            var uri = new EditableUri(url);
            // Setting the parameter replaces any access_token already in the URL instead of adding
            // a second one.
            uri.Parameters.Set("access_token", accessToken);
            var webRequest = (HttpWebRequest)WebRequest.Create(uri.ToString());
            if (method != null)
            {
                webRequest.Method = method;
            }
            // The body is written only when content is given, so a POST without content goes out
            // with an empty body.
            if (jsonContent != null)
            {
                webRequest.ContentType = "application/json";
                using (var stream = webRequest.GetRequestStream())
                {
                    using (var streamWriter = new StreamWriter(stream))
                    {
                        streamWriter.Write(jsonContent);
                    }
                }
            }
            return Execute(webRequest);
        }

        private static Dictionary<string, object> ExecuteAsJson(HttpWebRequest request)
        {
            var json = Execute(request);
            return (Dictionary<string, object>)JsonUtilities.Deserialize(json);
        }

        private static string Execute(HttpWebRequest request)
        {
            string contentType;
            return Execute(request, out contentType);
        }

        private static string Execute(HttpWebRequest request, out string contentType)
        {
            if (request == null)
            {
                throw new ArgumentNullException("request");
            }
            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            contentType = response.ContentType;
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                string content = null;
                if (ex.Response != null)
                {
                    using (var reader = new StreamReader(ex.Response.GetResponseStream()))
                    {
                        content = reader.ReadToEnd();
                    }

                    // Only JSON error bodies are searched for an error object. A body with both a
                    // code and a message becomes a SkyDriveException that carries that code.
                    if (ex.Response.ContentType != null && ex.Response.ContentType.StartsWith("application/json", StringComparison.OrdinalIgnoreCase))
                    {
                        var values = JsonUtilities.Deserialize(content) as Dictionary<string, object>;
                        if (values != null)
                        {
                            object error;
                            values.TryGetValue("error", out error);
                            var errorValues = error as Dictionary<string, object>;
                            if (errorValues != null)
                            {
                                object code;
                                object message;
                                errorValues.TryGetValue("code", out code);
                                errorValues.TryGetValue("message", out message);
                                var codeText = code as string;
                                var messageText = message as string;
                                if (codeText != null && messageText != null)
                                {
                                    throw new SkyDriveException(codeText, messageText, ex);
                                }
                            }
                        }
                    }
                }
                // When the error has no body at all, the original WebException is rethrown
                // unchanged. Any other body is wrapped whole in the exception message.
                if (string.IsNullOrEmpty(content))
                {
                    throw;
                }
                throw new SkyDriveException(Resources.SR.GetString("skyDriveError", content), ex);
            }
        }   
        #endregion
    }
}
