/*
 * Holds the binary-services settings read from one XML element, plus helpers that use them. Each
 * setting property reads its attribute from Element on first get, applies a default, and caches
 * the result in a field whose marker value means "not yet read"; setters overwrite that cache
 * directly. CreateObject takes a per-entity-type configuration from a static cache, built under
 * the shared SyncObject lock, and creates the blob type it names. The bitmap helpers render a PNG
 * with centred text into the icon cache directory once per text and size, then copy or transmit
 * that file. The static Copy methods move stream data in fixed-size chunks.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web;
using System.Xml;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.BinaryServices
{
	public class BinaryServicesConfiguration
	{
        /// <summary>
        /// Used as the chunk size when neither the element nor the application settings give a
        /// positive value.
        /// </summary>
        internal const int LohMinSize = 65536;

        public const string DefaultSubDirectory = "CFBlobs";
        public const string DefaultIconsSubDirectory = "CFIcons";

        /// <summary>
        /// Process-wide and lazily read: -1 means the application setting has not been read yet.
        /// </summary>
        private static int _defaultChunkSize = -1;

        /// <summary>
        /// Lazily read settings use a marker for "not yet read". These strings use null, the
        /// nullable bool uses null, and _bitsServerOptions uses Undefined. The int fields declared
        /// below use -1, and those backing bool properties store 1 or 0 once resolved. Setting a
        /// negative value into one of the int properties therefore makes the next get read the XML
        /// again.
        /// </summary>
        private string _cacheDirectoryPath, _iconCacheDirectoryPath, _cacheFilePathFormat, _contentDisposition;
        private bool? _allowNonInteractiveRelativePaths;
	    private ImageFormat _iconFormat;
        /// <summary>
        /// Maps a text/width/height key to the PNG already produced for it. It belongs to this
        /// instance only, so a clone starts empty.
        /// </summary>
        private readonly Dictionary<string, string> _cachedBitmapFiles;
        /// <summary>
        /// Static, so once it is set after a failed web MIME lookup, every instance skips that
        /// lookup for the rest of the process.
        /// </summary>
        private static bool _dontUseWebMimeTypes = false;

        // no volatile
	    private int _isCacheEnabled = -1, _autoLoadMetaData = -1, _isIconCacheEnabled = -1, _notFoundImageDefaultWidth = -1, _notFoundImageDefaultHeight = -1, _useHttpErrors = -1, _useWebMimeTypes = -1, _cacheSparseLevel = -1, _chunkSize = -1, _waitTimeOnSharingViolation = -1, _retryCountOnSharingViolation = -1, _isClientCacheEnabled = -1;
        private string _notFoundDefaultUrl, _typeName, _bitsServerUrl, _bitsServerTempDirectoryPath;
        /// <summary>
        /// Undefined marks the options as not read yet.
        /// </summary>
        private BitsServer.Options _bitsServerOptions = BitsServer.Options.Undefined;
	    /// <summary>
	    /// Resolved type from TypeName, kept once loaded. Setting TypeName afterwards does not
	    /// clear it.
	    /// </summary>
	    private Type _type;

        private readonly GalreToConfiguration _configuration;

        /// <summary>
        /// One lock object shared by all instances, guarding both the static entity-configuration
        /// cache and bitmap file creation.
        /// </summary>
        internal static object SyncObject
        {
            get
            {
                // Racing threads may each allocate an object, but CompareExchange installs only
                // the first, and every caller then returns the field rather than its own local.
                if (_syncObject == null)
                {
                    object syncObject = new object();
                    Interlocked.CompareExchange(ref _syncObject, syncObject, null);
                }

                return _syncObject;
            }
        }
        private static object _syncObject;

        // cache
        private static readonly Dictionary<string, BinaryServicesEntityConfiguration> _byEntityConfiguration = new Dictionary<string, BinaryServicesEntityConfiguration>();
	    
        /// <summary>
        /// Both arguments are required. The element stays the source for every lazily read setting
        /// and is handed on unchanged by Clone.
        /// </summary>
        protected internal BinaryServicesConfiguration(GalreToConfiguration configuration, XmlElement element)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            if (element == null)
            {
                throw new ArgumentNullException("element");
            }

            _configuration = configuration;
            Element = element;
            _cachedBitmapFiles = new Dictionary<string, string>();
	    }

		/// <summary>
		/// Uses the default "*" configuration for a null entity, or the one registered for the
		/// entity's full type name otherwise. It then instantiates that configuration's blob type
		/// with the context and entity as constructor arguments.
		/// </summary>
		public virtual BinaryLargeObject CreateObject(IGalreToEntity entity)
		{
			BinaryServicesEntityConfiguration config;

			if (entity == null)
			{
				config = GetEntityConfiguration(null);
			}
			else
			{
				config = GetEntityConfiguration(entity.GetType().FullName);
			}

			// The "as" cast yields null when the created object is not a BinaryLargeObject, which
			// is turned into a runtime exception below.
			BinaryLargeObject result = Activator.CreateInstance(config.BinaryLargeObjectType, _configuration._context, entity) as BinaryLargeObject;

			if (result == null)
			{
				throw new GalreToRuntimeException(GalreTo.Runtime.Resources.SR.GetString("invalidBlobType", BinaryLargeObjectType.FullName));
			}

			return result;
		}

		/// <summary>
		/// Null or empty names are stored under "*". For that entry a null key is passed to
		/// BinaryServicesEntityConfiguration.GetType and to the constructor. The cache is static
		/// and keyed only by type name, so the first instance to ask for a name builds the entry
		/// with its own context, and every instance then shares it.
		/// </summary>
		public virtual BinaryServicesEntityConfiguration GetEntityConfiguration(string entityFullTypeName)
		{
			if (string.IsNullOrEmpty(entityFullTypeName))
			{
				entityFullTypeName = "*";
			}

			BinaryServicesEntityConfiguration config;

			// Lookup, creation and insertion all run under one lock, so two threads can't both add
			// the same key, which Dictionary.Add would reject.
			lock (SyncObject)
			{
				if (!_byEntityConfiguration.TryGetValue(entityFullTypeName, out config))
				{
					string key;

					if (entityFullTypeName == "*")
					{
						key = null;
					}
					else
					{
						key = entityFullTypeName;
					}

					Type type = BinaryServicesEntityConfiguration.GetType(_configuration._context, key);
					config = Activator.CreateInstance(type, _configuration._context, key) as BinaryServicesEntityConfiguration;

					if (config == null)
					{
						throw new GalreToRuntimeException(GalreTo.Runtime.Resources.SR.GetString("invalidEntityConfigurationType", type.FullName));
					}

					_byEntityConfiguration.Add(entityFullTypeName, config);
				}
			}

			return config;
		}

        public XmlElement Element
        {
            get; 
            private set;
        }

        /// <summary>
        /// Type.GetType with throwOnError true and ignoreCase false throws if the name cannot be
        /// loaded, so CreateObject fails there instead of getting null.
        /// </summary>
        private Type BinaryLargeObjectType
        {
            get
            {
                if (_type == null)
                {
                    _type = Type.GetType(TypeName, true, false);
                }

                return _type;
            }
        }

        public virtual string TypeName
        {
            get
            {
                // Resolution order: the persistence hook's type name if it is non-empty, else
                // SqlServerBinaryLargeObject becomes the fallback. Then the
                // "binaryServicesTypeName" attribute is read, and only if it is absent, "typeName"
                // with that fallback. Finally, short aliases are swapped for full type names.
                if (_typeName == null)
                {
                    string binaryLargeObjectTypeName = null;

                    if (_configuration.PersistenceHook != null)
                    {
                        binaryLargeObjectTypeName = _configuration.PersistenceHook.BinaryLargeObjectTypeName;
                    }

                    if (string.IsNullOrEmpty(binaryLargeObjectTypeName))
                    {
                        binaryLargeObjectTypeName = typeof(SqlServerBinaryLargeObject).AssemblyQualifiedName;
                    }

                    _typeName = XmlUtilities.GetAttribute(Element, "binaryServicesTypeName", (string)null);

                    if (_typeName == null)
                    {
                        _typeName = XmlUtilities.GetAttribute(Element, "typeName", binaryLargeObjectTypeName);
                    }

                    // The aliases compare case-insensitively, so "FileSystem" also maps. The first
                    // two aliases resolve to the same assembly-qualified name in a separate
                    // assembly; "filesystem" and the last alias map to types in this assembly.
                    if (_typeName != null && string.Compare(_typeName, "azure", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _typeName = "GalreTo.Runtime.Azure.AzureBinaryLargeObject, GalreTo.Runtime.Azure";
                    }

                    if (_typeName != null && string.Compare(_typeName, "azure2", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _typeName = "GalreTo.Runtime.Azure.AzureBinaryLargeObject, GalreTo.Runtime.Azure";
                    }

                    if (_typeName != null && string.Compare(_typeName, "filesystem", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _typeName = typeof(FileSystemBinaryLargeObject).AssemblyQualifiedName;
                    }

                    if (_typeName != null && string.Compare(_typeName, "skydrive", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        _typeName = typeof(SkyDriveBinaryLargeObject).AssemblyQualifiedName;
                    }
                }

                return _typeName;
            }
            set
            {
                _typeName = value;
            }
        }

        public virtual int ChunkSize
        {
            get
            {
                if (_chunkSize < 0)
                {
                    // A missing, zero or negative "chunkSize" falls back to DefaultChunkSize. For
                    // example, with neither the attribute nor the app setting present this yields
                    // 65536.
                    int defaultValue = DefaultChunkSize;
                    _chunkSize = XmlUtilities.GetAttribute(Element, "chunkSize", 0, CultureInfo.CurrentCulture);

                    if (_chunkSize <= 0)
                    {
                        _chunkSize = defaultValue;
                    }
                }

                return _chunkSize;
            }
            set
            {
                _chunkSize = value;
            }
        }

        public static int DefaultChunkSize
        {
            get
            {
                if (_defaultChunkSize < 0)
                {
                    // Reads the "DefaultChunkSize" application setting with -1 as the conversion
                    // fallback. Any non-positive result becomes LohMinSize. The value is static,
                    // so the first read fixes it for all instances until set.
                    _defaultChunkSize = ConvertUtilities.ChangeType(ConfigurationManager.AppSettings["DefaultChunkSize"], -1);

                    if (_defaultChunkSize <= 0)
                    {
                        _defaultChunkSize = LohMinSize;
                    }
                }

                return _defaultChunkSize;
            }
            set
            {
                _defaultChunkSize = value;
            }
        }

        public virtual bool UseHttpErrors
        {
            get
            {
                if (_useHttpErrors < 0)
                {
                    // Defaults to true when the attribute is absent.
                    _useHttpErrors = (XmlUtilities.GetAttribute(Element, "useHttpErrors", true) ? 1 : 0);
                }

                return (_useHttpErrors == 1);
            }
            set
            {
                _useHttpErrors = value ? 1 : 0;
            }
        }

        public virtual int NotFoundImageDefaultWidth
        {
            get
            {
                if (_notFoundImageDefaultWidth < 0)
                {
                    // A missing or non-positive attribute gives 120, so the placeholder image
                    // defaults to 120 by 120.
                    _notFoundImageDefaultWidth = XmlUtilities.GetAttribute(Element, "notFoundImageDefaultWidth", 0, CultureInfo.CurrentCulture);

                    if (_notFoundImageDefaultWidth <= 0)
                    {
                        _notFoundImageDefaultWidth = 120;
                    }
                }

                return _notFoundImageDefaultWidth;
            }
            set
            {
                _notFoundImageDefaultWidth = value;
            }
        }

        public virtual int NotFoundImageDefaultHeight
        {
            get
            {
                if (_notFoundImageDefaultHeight < 0)
                {
                    _notFoundImageDefaultHeight = XmlUtilities.GetAttribute(Element, "notFoundImageDefaultHeight", 0, CultureInfo.CurrentCulture);

                    if (_notFoundImageDefaultHeight <= 0)
                    {
                        _notFoundImageDefaultHeight = 120;
                    }
                }

                return _notFoundImageDefaultHeight;
            }
            set
            {
                _notFoundImageDefaultHeight = value;
            }
        }

        public virtual int WaitTimeOnSharingViolation
        {
            get
            {
                if (_waitTimeOnSharingViolation < 0)
                {
                    // The attribute default and the non-positive fallback are both 100, so a
                    // configured 0 or -5 still yields 100.
                    _waitTimeOnSharingViolation = XmlUtilities.GetAttribute(Element, "waitTimeOnSharingViolation", 100, CultureInfo.CurrentCulture);

                    if (_waitTimeOnSharingViolation <= 0)
                    {
                        _waitTimeOnSharingViolation = 100;
                    }
                }

                return _waitTimeOnSharingViolation;
            }
            set
            {
                _waitTimeOnSharingViolation = value;
            }
        }

        public virtual int RetryCountOnSharingViolation
        {
            get
            {
                if (_retryCountOnSharingViolation < 0)
                {
                    // Same pattern as the wait time: a missing or non-positive value becomes 10.
                    _retryCountOnSharingViolation = XmlUtilities.GetAttribute(Element, "retryCountOnSharingViolation", 10, CultureInfo.CurrentCulture);

                    if (_retryCountOnSharingViolation <= 0)
                    {
                        _retryCountOnSharingViolation = 10;
                    }
                }

                return _retryCountOnSharingViolation;
            }
            set
            {
                _retryCountOnSharingViolation = value;
            }
        }

        /// <summary>
        /// Converts the format with the FromImageFormat extension and resolves it through the
        /// instance overload, so this instance's UseWebMimeTypes applies.
        /// </summary>
        public virtual string GetContentType(ImageFormat imageFormat)
        {
            if (imageFormat == null)
            {
                throw new ArgumentNullException("imageFormat");
            }

            return GetContentType(imageFormat.FromImageFormat());
        }

        public static string GetContentType(string fileName, bool useWebMimeTypes)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            try
            {
                // Any exception from the web lookup is swallowed and disables it for the whole
                // process. A successful web lookup returns its result directly, without the
                // registry or MimeMapping fallback below.
                if (useWebMimeTypes && !_dontUseWebMimeTypes)
                {
                    return ContentType.GetWebContentType(fileName);
                }
            }
            catch 
            {
                _dontUseWebMimeTypes = true;
            }

            // Without a registry entry (other systems than Windows) the framework's own table is used.
            return ContentType.GetRegistryContentType(fileName) ?? MimeMapping.GetMimeMapping(fileName);
        }

        public virtual string GetContentType(string fileName)
        {
            return GetContentType(fileName, UseWebMimeTypes);
        }

        public virtual bool UseWebMimeTypes
        {
            get
            {
                if (_useWebMimeTypes < 0)
                {
                    // The default depends on whether HttpContext.Current exists at the first read.
                    // That first read's answer is then cached for this instance, even if later
                    // calls run inside a request.
                    _useWebMimeTypes = XmlUtilities.GetAttribute(Element, "useWebMimeTypes", (HttpContext.Current != null) ? true : false) ? 1 : 0;
                }

                return (_useWebMimeTypes == 1);
            }
            set
            {
                _useWebMimeTypes = value ? 1 : 0;
            }
        }

        public virtual bool AllowNonInteractiveRelativePaths
        {
            get
            {
                if (_allowNonInteractiveRelativePaths == null)
                {
                    // Uses a nullable bool as its "not yet read" marker; the default is false.
                    _allowNonInteractiveRelativePaths = XmlUtilities.GetAttribute(Element, "allowNonInteractiveRelativePaths", false);
                }

                return _allowNonInteractiveRelativePaths.Value;
            }
            set
            {
                _allowNonInteractiveRelativePaths = value;
            }
        }

        public virtual bool AutoLoadMetaData
        {
            get
            {
                if (_autoLoadMetaData < 0)
                {
                    // The three cache switches below follow the same rule: each defaults to true
                    // and is cached as 1 or 0.
                    _autoLoadMetaData = (XmlUtilities.GetAttribute(Element, "autoLoadMetaData", true) ? 1 : 0);
                }

                return (_autoLoadMetaData == 1);
            }
            set
            {
                _autoLoadMetaData = value ? 1 : 0;
            }
        }

        public virtual bool IsCacheEnabled
        {
            get
            {
                if (_isCacheEnabled < 0)
                {
                    _isCacheEnabled = (XmlUtilities.GetAttribute(Element, "cacheEnabled", true) ? 1 : 0);
                }

                return (_isCacheEnabled == 1);
            }
            set
            {
                _isCacheEnabled = value ? 1 : 0;
            }
        }

        public virtual bool IsIconCacheEnabled
        {
            get
            {
                if (_isIconCacheEnabled < 0)
                {
                    _isIconCacheEnabled = (XmlUtilities.GetAttribute(Element, "iconCacheEnabled", true) ? 1 : 0);
                }

                return (_isIconCacheEnabled == 1);
            }
            set
            {
                _isIconCacheEnabled = value ? 1 : 0;
            }
        }

        public virtual bool IsClientCacheEnabled
        {
            get
            {
                if (_isClientCacheEnabled < 0)
                {
                    _isClientCacheEnabled = (XmlUtilities.GetAttribute(Element, "clientCacheEnabled", true) ? 1 : 0);
                }

                return (_isClientCacheEnabled == 1);
            }
            set
            {
                _isClientCacheEnabled = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Draws the text at 10 points, black on white.
        /// </summary>
        private static void WriteImage(Stream stream, string text, int width, int height)
        {
            WriteImage(stream, width, height, text, 10, "Arial", Color.Black, Color.White);
        }

        /// <summary>
        /// Centres the text from its measured size. For example, on a 120-wide bitmap with text
        /// measuring 60, x is (120-60)/2 = 30. Text wider than the bitmap gets a negative offset
        /// and is clipped on both sides. The output is always PNG, whatever IconFormat says.
        /// </summary>
        private static void WriteImage(Stream stream, int width, int heigh, string text, int textHeight, string textFont, Color color, Color backColor)
        {
            using (Bitmap bitmap = new Bitmap(width, heigh))
            {
                using (Graphics graph = Graphics.FromImage(bitmap))
                {
                    graph.Clear(backColor);
                    graph.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                    using (Font font = new Font(textFont, textHeight))
                    {
                        using (Brush brush = new SolidBrush(color))
                        {
                            SizeF size = graph.MeasureString(text, font);
                            graph.DrawString(text, font, brush, (bitmap.Width - size.Width) / 2, (bitmap.Height - size.Height) / 2);
                        }
                    }
                }

                bitmap.Save(stream, ImageFormat.Png);
            }
        }

        /// <summary>
        /// Uses the NotFoundImageDefaultWidth and NotFoundImageDefaultHeight sizes.
        /// </summary>
        public void WriteBitmap(Stream stream, string text)
        {
            WriteBitmap(stream, text, NotFoundImageDefaultWidth, NotFoundImageDefaultHeight);
        }

        public virtual void WriteBitmap(Stream outputStream, string text, int width, int height)
        {
            if (outputStream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            // Produces the cached file first if needed. The read then allows shared read/write, so
            // other handles on the same file do not block this copy, and it moves the data with
            // this instance's ChunkSize.
            string filePath = GetBitmapFilePath(text, width, height);

            using (FileStream inputStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Copy(inputStream, outputStream, ChunkSize);
            }
        }

        public virtual string GetBitmapFilePath(string text)
        {
            return GetBitmapFilePath(text, NotFoundImageDefaultWidth, NotFoundImageDefaultHeight);
        }
        		
        public virtual string GetBitmapFilePath(string text, int width, int height)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            // The '\0' separators keep keys distinct where plain concatenation would collide. For
            // example, text "a" at width 12 gives "a\012\0..." while "a1" at width 2 gives
            // "a1\02\0...". Default sizes give "Not found\0120\0120" for the text "Not found".
            string textKey = text + '\0' + width + '\0' + height;

            // The static lock is held while the file is written, so concurrent requests for any
            // bitmap, and GetEntityConfiguration calls, wait for it.
            lock (SyncObject)
            {
                string filePath;
                IOUtilities.WrapSharingViolationsCallback callback = null;

                if (!_cachedBitmapFiles.TryGetValue(textKey, out filePath))
                {
                    // The file name is the GUID hash of the key in "N" format (32 hex digits, no
                    // hyphens) plus ".png", placed in IconCacheDirectoryPath.
                    filePath = Path.Combine(IconCacheDirectoryPath, ConvertUtilities.ComputeGuidHash(textKey).ToString("N") + ".png");
                    if (callback == null)
                        callback = delegate
                        {
                            // A file that IOUtilities.FileNotEmptyExists reports is reused as is;
                            // otherwise the directory is created and the PNG is written.
                            if (!IOUtilities.FileNotEmptyExists(filePath))
                            {
                                IOUtilities.PathCreateDirectory(filePath);

                                using (FileStream stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                                {
                                    WriteImage(stream, text, width, height);
                                }
                            }
                        };

                    IOUtilities.WrapSharingViolations(callback);
                    // The key is added only after the wrapped callback returns, so a failure
                    // leaves nothing cached and the next call tries again.
                    _cachedBitmapFiles.Add(textKey, filePath);
                }

                return filePath;
            }
        }

        public static void AddContentDispositionHeader(HttpContext context, string disposition, string fileName)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            // A null disposition means "inline". It is not passed through
            // NormalizeContentDisposition, so callers may send other values unchanged.
            if (disposition == null)
            {
                disposition = "inline";
            }

            string fileNameDisposition;

            // For the browser name and versions tested here, only the percent-escaped name is
            // sent, unquoted.
            if (context.Request.Browser.Browser == "IE" && context.Request.Browser.MajorVersion <= 9)
            {
                fileNameDisposition = Uri.EscapeDataString(fileName);
            }
            else
            {
                // Other browsers get the quoted raw name plus a UTF-8 filename* parameter. For
                // example, "a b.png" with "inline" yields: inline; filename="a b.png";
                // filename*=UTF-8''a%20b.png.
                fileNameDisposition = "\"" + fileName + "\"; filename*=UTF-8''" + Uri.EscapeDataString(fileName);
            }

            context.Response.AddHeader("Content-Disposition", disposition + "; filename=" + fileNameDisposition);
        }

        public virtual void WriteBitmap(HttpContext context, string text)
        {
            WriteBitmap(context, text, NotFoundImageDefaultWidth, NotFoundImageDefaultHeight);
        }

        public virtual void WriteBitmap(HttpContext context, string text, int width, int height)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            // Ensures the PNG exists before headers are added. The download name is the text with
            // ".png" appended, and the disposition is always inline.
            string filePath = GetBitmapFilePath(text, width, height);

            AddContentDispositionHeader(context, null, text + ".png");
            // The "r" format with invariant culture produces an RFC 1123 date from the file's UTC
            // write time.
            context.Response.AddHeader("Last-Modified", File.GetLastWriteTimeUtc(filePath).ToString("r", DateTimeFormatInfo.InvariantInfo));
            context.Response.ContentType = "image/png";
            context.Response.TransmitFile(filePath);
        }

        public virtual string NotFoundDefaultUrl
        {
            get
            {
                if (_notFoundDefaultUrl == null)
                {
                    // With no attribute the field stays null, so the attribute is looked up again
                    // on every get.
                    _notFoundDefaultUrl = XmlUtilities.GetAttribute(Element, "notFoundDefaultUrl", (string)null);
                }

                return _notFoundDefaultUrl;
            }
            set
            {
                _notFoundDefaultUrl = value;                
            }
        }

        public virtual string BitsServerUrl
        {
            get
            {
                if (_bitsServerUrl == null)
                {
                    _bitsServerUrl = XmlUtilities.GetAttribute(Element, "bitsServerUrl", @"http://+:1027/{0}/");

                    if (_bitsServerUrl != null)
                    {
                        _bitsServerUrl = string.Format(CultureInfo.CurrentCulture, _bitsServerUrl, _configuration._context.SlotName);
                    }
                }

                return _bitsServerUrl;
            }
            set
            {
                _bitsServerUrl = value;                
            }
        }

        public virtual BitsServer.Options BitsServerOptions
        {
            get
            {
                if (_bitsServerOptions == BitsServer.Options.Undefined)
                {
                    // Defaults to ArchiveSessionLogs when the attribute is absent.
                    _bitsServerOptions = XmlUtilities.GetAttribute(Element, "bitsServerOptions", BitsServer.Options.ArchiveSessionLogs);
                }

                return _bitsServerOptions;
            }
            set
            {
                _bitsServerOptions = value;
            }
        }

        public virtual string BitsServerTempDirectoryPath
        {
            get
            {
                if (_bitsServerTempDirectoryPath == null)
                {
                    // The default comes from Server.GetDefaultTempDirectoryPath("{0}") and is
                    // returned without any formatting here.
                    _bitsServerTempDirectoryPath = XmlUtilities.GetAttribute(Element, "bitsServerTempDirectoryPath", Server.GetDefaultTempDirectoryPath("{0}"));
                }

                return _bitsServerTempDirectoryPath;
            }
            set
            {
                _bitsServerTempDirectoryPath = value;
            }
        }

        public virtual string IconCacheDirectoryPath
        {
            get
            {
                if (_iconCacheDirectoryPath == null)
                {
                    // Nullify(true) is applied to the attribute value; a null result falls back to
                    // the system temp path plus "CFIcons". Unlike CacheDirectoryPath, no
                    // placeholders are substituted.
                    _iconCacheDirectoryPath = XmlUtilities.GetAttribute(Element, "iconCacheDirectoryPath", (string)null).Nullify(true);

                    if (_iconCacheDirectoryPath == null)
                    {
                        _iconCacheDirectoryPath = Path.Combine(Path.GetTempPath(), DefaultIconsSubDirectory);
                    }
                }

                return _iconCacheDirectoryPath;
            }
            set
            {
                _iconCacheDirectoryPath = value;
            }
        }

        public virtual string ContentDisposition
        {
            get
            {
                if (_contentDisposition == null)
                {
                    // Both the XML value and the setter value pass through
                    // NormalizeContentDisposition, so the property only ever holds "inline" or
                    // "attachment".
                    _contentDisposition = NormalizeContentDisposition(XmlUtilities.GetAttribute(Element, "contentDisposition", (string) null));
                }

                return _contentDisposition;
            }
            set
            {
                _contentDisposition = NormalizeContentDisposition(value);
            }
        }

		/// <summary>
		/// Only a null value, or "inline" after trimming and ignoring case, gives "inline". For
		/// example, " Inline " gives inline, while "download" or an empty string gives attachment.
		/// </summary>
		public static string NormalizeContentDisposition(string text)
		{
			if (text == null)
			{
				return "inline";
			}

			if (string.Compare(text.Trim(), "inline", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return "inline";
			}

			return "attachment";
		}

		public virtual ImageFormat IconFormat
        {
            get
            {
                if (_iconFormat == null)
                {
                    // The attribute defaults to "png" and is then turned into an ImageFormat
                    // through Nullify(true) and FromFileExtension. This setting does not affect
                    // the placeholder bitmaps, which are always PNG.
                    _iconFormat = XmlUtilities.GetAttribute(Element, "iconFormat", "png").Nullify(true).FromFileExtension();
                }

                return _iconFormat;
            }
            set
            {
                _iconFormat = value;
            }
        }

        public virtual string CacheDirectoryPath
        {
            get
            {
                if (_cacheDirectoryPath == null)
                {
                    // A configured path is a format string: {0} is the temp path, {1} is "CFBlobs"
                    // and {2} is ContextKey. For example, "{0}{1}_{2}" with key "app" gives the
                    // temp path followed by "CFBlobs_app". Literal braces must be doubled or
                    // string.Format throws. Setter values are not formatted.
                    _cacheDirectoryPath = XmlUtilities.GetAttribute(Element, "cacheDirectoryPath", (string)null).Nullify(true);

                    if (_cacheDirectoryPath == null)
                    {
                        _cacheDirectoryPath = Path.Combine(Path.GetTempPath(), DefaultSubDirectory);
                    }
                    else
                    {
                        _cacheDirectoryPath = string.Format(CultureInfo.CurrentCulture, _cacheDirectoryPath, Path.GetTempPath(), DefaultSubDirectory, _configuration.ContextKey);
                    }
                }

                return _cacheDirectoryPath;
            }
            set
            {
                _cacheDirectoryPath = value;
            }
        }

        public virtual string CacheFilePathFormat
        {
            get
            {
                if (_cacheFilePathFormat == null)
                {
                    _cacheFilePathFormat = XmlUtilities.GetAttribute(Element, "cacheFilePathFormat", (string)null).Nullify(true);

                    if (_cacheFilePathFormat == null)
                    {
                        // The default format simply concatenates its four arguments; the arguments
                        // are supplied wherever the format is used.
                        _cacheFilePathFormat = "{0}{1}{2}{3}";
                    }
                }

                return _cacheFilePathFormat;
            }
            set
            {
                _cacheFilePathFormat = value;
            }
        }

        public virtual int CacheSparseLevel
        {
            get
            {
                if (_cacheSparseLevel < 0)
                {
                    // Unlike the other integer settings, 0 is kept as a valid value; only a
                    // negative or missing value falls back to 3.
                    _cacheSparseLevel = XmlUtilities.GetAttribute(Element, "cacheSparseLevel", -1, CultureInfo.CurrentCulture);
					
                    if (_cacheSparseLevel < 0)
                    {
                        _cacheSparseLevel = 3;
                    }
                }

                return _cacheSparseLevel;
            }
            set
            {
                _cacheSparseLevel = value;
            }
        }	

		public static long Copy(Stream inputStream, Stream outputStream)
		{
			return Copy(inputStream, outputStream, DefaultChunkSize);
		}

		/// <summary>
		/// Reads into one buffer of chunkSize bytes until Read returns 0, writing only the bytes
		/// actually read. For example, a 150,000-byte stream with 65,536-byte chunks, read in full
		/// each time, copies 65,536 + 65,536 + 18,928 and returns 150,000. A chunkSize of 0 reads
		/// nothing and returns 0, while a negative one throws when the buffer is allocated.
		/// </summary>
		public static long Copy(Stream inputStream, Stream outputStream, int chunkSize)
		{
			if (inputStream == null)
			{
				throw new ArgumentNullException("inputStream");
			}

			if (outputStream == null)
			{
				throw new ArgumentNullException("outputStream");
			}

            byte[] buffer = new byte[chunkSize];
			long totalRead = 0;

			int read;
			do
			{
				read = inputStream.Read(buffer, 0, buffer.Length);
			
				if (read > 0)
				{
					outputStream.Write(buffer, 0, read);
					totalRead += read;
				}

			}
			while (read > 0);

			return totalRead;
		}

		public static long Copy(Stream inputStream, Stream[] outputStreams)
		{
			return Copy(inputStream, outputStreams, DefaultChunkSize);
		}

		public static long Copy(Stream inputStream, Stream[] outputStreams, int chunkSize)
		{
			if (inputStream == null)
			{
				throw new ArgumentNullException("inputStream");
			}

			// An empty array is rejected with the same ArgumentNullException as a null one.
			if (outputStreams == null || outputStreams.Length == 0)
			{
				throw new ArgumentNullException("outputStreams");
			}
			
			byte[] buffer = new byte[chunkSize];
			long totalRead = 0;

			int read;
			do
			{
				read = inputStream.Read(buffer, 0, buffer.Length);
			
				if (read > 0)
				{
					// Each chunk is written to every output in array order before the next read,
					// so all outputs receive identical data.
					foreach (Stream outputStream in outputStreams)
					{
						outputStream.Write(buffer, 0, read);
					}

					totalRead += read;
				}

			}
			while (read > 0);

			return totalRead;
		}

        /// <summary>
        /// The clone shares Element with this instance but takes the new configuration. Every
        /// setting already resolved here, including the loaded type, is copied. Settings still
        /// unread stay at their markers and are read later from the same element. The bitmap-file
        /// map is not copied, and the entity-configuration cache is static and therefore shared
        /// anyway.
        /// </summary>
        public virtual BinaryServicesConfiguration Clone(GalreToConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            return new BinaryServicesConfiguration(configuration, Element)
            {
				_allowNonInteractiveRelativePaths = _allowNonInteractiveRelativePaths,
                _isCacheEnabled = _isCacheEnabled,
                _autoLoadMetaData = _autoLoadMetaData,
                _isIconCacheEnabled = _isIconCacheEnabled,
                _notFoundImageDefaultWidth = _notFoundImageDefaultWidth,
                _notFoundImageDefaultHeight = _notFoundImageDefaultHeight,
                _useHttpErrors = _useHttpErrors,
                _useWebMimeTypes = _useWebMimeTypes,
                _cacheSparseLevel = _cacheSparseLevel,
                _chunkSize = _chunkSize,
                _waitTimeOnSharingViolation = _waitTimeOnSharingViolation,
                _retryCountOnSharingViolation = _retryCountOnSharingViolation,
                _cacheDirectoryPath = _cacheDirectoryPath,
                _iconCacheDirectoryPath = _iconCacheDirectoryPath,
                _cacheFilePathFormat = _cacheFilePathFormat,
                _contentDisposition = _contentDisposition,
                _iconFormat = _iconFormat,
                _bitsServerOptions = _bitsServerOptions,
                _notFoundDefaultUrl = _notFoundDefaultUrl,
                _typeName = _typeName,
                _bitsServerUrl = _bitsServerUrl,
                _bitsServerTempDirectoryPath = _bitsServerTempDirectoryPath,
                _type = _type                
            };
        }
	}
}
