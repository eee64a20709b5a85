using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using GalreTo.Runtime.Resources;
using System.Drawing.Imaging;
using System.Drawing;
using GalreTo.Runtime.Web.Utilities;
using System.Web;
using System.Collections.Generic;
using Microsoft.SqlServer.Server;

namespace GalreTo.Runtime.BinaryServices
{
    /// <summary>
    /// A Binary Large Object (BLOB) holds a file or a stream.
    /// </summary>
    [DebuggerDisplay("FileName={FileName}, Size={Size}, LastWrite={LastWriteTimeUtc}")]
    public abstract class BaseBinaryLargeObject : ITraceable, INotifyPropertyChanged, IFormattable, IBinarySerialize
    {
        /// <summary>
        /// A specific file name, that when specified in the <see cref="Save(CodeFluent.Runtime.GalreToContext,string)"/> method, automatically delete the entity.
        /// </summary>
        public const string DeleteFileName = "$delete";

        /// <summary>
        /// A format used by the <see cref="ToString(string,IFormatProvider)"/> method to serialize <see cref="BaseBinaryLargeObject"/> to a query string.
        /// </summary>
        public const string UrlPropertiesFormat = "UrlProperties";

        /// <summary>
        /// A constant value that enables a binary large object to be saved using a Http posted file.
        /// </summary>
        public const string HttpPostedFilePrefix = "http-post:";

        private const string HandlerPath = "blobhandler.ashx";

        /// <summary>
        /// These names form the query string built by BuildUrl; changing one changes every
        /// generated URL.
        /// </summary>
        private const string ContentDispositionParameterName = "d";
        private const string ContentTypeParameterName = "t";
        private const string EntityNameParameterName = "e";
        private const string FileExtensionParameterName = "x";
        private const string FileNameParameterName = "f";
        private const string IdentifiersParameterName = "i";
        private const string ImageHeightParameterName = "h";
        private const string ImageWidthParameterName = "w";
        private const string NoCacheParameterName = "a";
        private const string NoIfModifiedSinceParameterName = "s";
        private const string NotFoundParameterName = "nf";
        private const string NotFoundUrlParameterName = "n";
        private const string OptionsNameParameterName = "o";
        private const string PropertyNameParameterName = "p";
        private const string UrlTypeParameterName = "u";

        /// <summary>
        /// The default <see cref="DateTime"/> for unsued time values.
        /// </summary>
        public static readonly DateTime DefaultDateTime = DateTime.MinValue;

        private readonly GalreToContext _configurationContext;
        private bool _isCacheEnabled;
        private List<object> _identifiersValues;
        private string _entityClrFullTypeName;
        private string _propertyName;
        private HttpPostedFile _postedFile;

        private object _content;

        private Dictionary<string, string> _cacheBag;
        private string _contentType;
        private bool _mustOverwrite = true;
        private bool _mustCreateDirectory = true;
        private string _cacheFilePath;
        private string _fileName;
        private long _size;
        private DateTime _lastWriteTimeUtc;
        private DateTime _lastAccessTimeUtc;
        private DateTime _creationTimeUtc;
        private FileAttributes _attributes = FileAttributes.Normal;
        private BinaryLargeObjectMetaDatas _metaDatasMask;

        /// <summary>
        /// The entity CLR full type name.
        /// </summary>
        /// <returns>The value.</returns>
        protected abstract string GetEntityClrFullTypeName();

        /// <summary>
        /// The entity property name readed from configuration.
        /// </summary>
        /// <returns>The value.</returns>
        protected abstract string GetPropertyName();

        /// <summary>
        /// Notify to driver that the file should be deleted.
        /// </summary>
        /// <param name="context">The CodeFluent context.</param>
        public abstract void Delete(GalreToContext context);

        /// <summary>
        /// Load the blob (file, input stream...) to output stream.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="outputStream">The output stream.</param>
        public abstract void Load(GalreToContext context, Stream outputStream);

        /// <summary>
        /// Load the blob (file, input stream...) to cache.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="refresh">If <c>true</c>, cache is refreshed.</param>
        /// <param name="deleteIfEmpty">If <c>true</c>, deleted file of zero byte length.</param>
        public abstract void LoadCache(GalreToContext context, bool refresh, bool deleteIfEmpty);

        /// <summary>
        /// Get blob input stream.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="rangeStart">The start of the range.</param>
        /// <param name="rangeEnd">The end of the range.</param>
        /// <returns>The input stream.</returns>
        public abstract Stream GetInputStream(GalreToContext context, long rangeStart, long rangeEnd);

        /// <summary>
        /// Save only the meta-data (not the file itself).
        /// </summary>
        /// <param name="context">The context.</param>
        public abstract void SaveMetaData(GalreToContext context);

        /// <summary>
        /// Load the blob metadata (not the file itself).
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="refresh">If <c>true</c>, metadata to reloaded. If false, load of metadata depends of the implementation of the inheriting class.</param>
        public abstract void LoadMetaData(GalreToContext context, bool refresh);

        /// <summary>
        /// Notify to driver that a stream is available.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="inputStream">The input stream.</param>
        public abstract void Save(GalreToContext context, Stream inputStream);

        /// <summary>
        /// Occurs when a streaming operation is requested.
        /// </summary>
        public event EventHandler<BinaryLargeObjectStreamingEventArgs> Streaming;

        /// <summary>
        /// Occurs when a blob action is about to occur (save, delete, load...).
        /// </summary>
        public event EventHandler<BinaryLargeObjectActionEventArgs> Action;

        /// <summary>
        /// Occurs when a a property value changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseBinaryLargeObject"/> class.
        /// </summary>
        /// <param name="configurationContext">The CodeFluent configuration context.</param>
        protected BaseBinaryLargeObject(GalreToContext configurationContext)
        {
            if (configurationContext == null)
            {
                throw new ArgumentNullException("configurationContext");
            }
            this._configurationContext = configurationContext;
            // DateTime.MinValue marks an unset timestamp; Load to a file skips applying such
            // values.
            _lastWriteTimeUtc = DefaultDateTime;
            _lastAccessTimeUtc = DefaultDateTime;
            _creationTimeUtc = DefaultDateTime;
            // The initial cache setting comes from configuration; IsCacheEnabled can override it
            // per instance.
            _isCacheEnabled = ConfigurationContext.Configuration.BinaryServices.IsCacheEnabled;
        }

        /// <summary>
        /// Gets the configuration context.
        /// </summary>
        /// <value>The configuration context.</value>
        public GalreToContext ConfigurationContext
        {
            get { return _configurationContext; }
        }

        /// <summary>
        /// Gets or sets the entity CLR full type name.
        /// </summary>
        /// <value>The entity CLR full type name.</value>
        public string EntityClrFullTypeName
        {
            get
            {
                // Resolved lazily from the subclass. If the subclass returns null, it is asked
                // again on every read, and setting null sends the next read back to it.
                if (_entityClrFullTypeName == null)
                {
                    _entityClrFullTypeName = GetEntityClrFullTypeName();
                }
                return _entityClrFullTypeName;
            }
            set
            {
                if (_entityClrFullTypeName != value)
                {
                    _entityClrFullTypeName = value;
                    CacheFilePath = null;
                    OnPropertyChanged(new PropertyChangedEventArgs("EntityClrFullTypeName"));
                }
            }
        }

        /// <summary>
        /// Gets or sets the mask of the meta datas handled by this object.
        /// </summary>
        public virtual BinaryLargeObjectMetaDatas MetaDatasMask
        {
            // The mask controls what IsCacheInvalid compares, what DisplayName shows, and which
            // metadata SavePostedFile and Save(message) copy. It starts at the enum's zero value.
            get { return _metaDatasMask; }
            set
            {
                if (_metaDatasMask != value)
                {
                    _metaDatasMask = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("MetaDatasMask"));
                }
            }
        }

        /// <summary>
        /// Gets or sets the identifiers values. The primary key source values. They are primarly used to build the <see cref="CacheFilePath"/>.
        /// </summary>
        /// <value>The identifiers values.</value>
        public object[] IdentifiersValues
        {
            get
            {
                if (_identifiersValues == null)
                {
                    return null;
                }
                // Returns a copy each time; changing the returned array does not change the
                // identifiers.
                return _identifiersValues.ToArray();
            }
            set
            {
                if (value == null)
                {
                    // Null leaves an empty list, not null, so CacheFilePath stays null because it
                    // needs at least one identifier, and URL building does not throw.
                    // ClearIdentifiersValues is the way back to null. The setter always resets the
                    // cache path and raises the event, even for an equal array.
                    _identifiersValues = new List<object>();
                }
                else
                {
                    _identifiersValues = new List<object>(value);
                }
                CacheFilePath = null;
                OnPropertyChanged(new PropertyChangedEventArgs("IdentifiersValues"));
            }
        }

        /// <summary>
        /// Gets or sets the name of the property, in the object model, source of this binary large object.
        /// </summary>
        /// <value>The name of the property.</value>
        public string PropertyName
        {
            get
            {
                // Same lazy rule as EntityClrFullTypeName: null means "ask the subclass on the
                // next read".
                if (_propertyName == null)
                {
                    _propertyName = GetPropertyName();
                }
                return _propertyName;
            }
            set
            {
                if (_propertyName != value)
                {
                    _propertyName = value;
                    CacheFilePath = null;
                    OnPropertyChanged(new PropertyChangedEventArgs("PropertyName"));
                }
            }
        }

        /// <summary>
        /// Gets or sets the full path of the cache file.
        /// </summary>
        /// <value>The cache file path.</value>
        public virtual string CacheFilePath
        {
            get
            {
                // Computed lazily, and only when caching is enabled and at least one identifier
                // exists; otherwise it stays null. The result is kept until a change to FileName,
                // PropertyName, EntityClrFullTypeName or the identifiers, or disabling the cache,
                // resets it to null.
                if (_cacheFilePath == null && _isCacheEnabled && IdentifiersValues != null && IdentifiersValues.Length > 0)
                {
                    string fileName;
                    string extension;
                    if (FileName != null)
                    {
                        // The leading dot lets the configured format append the name directly. For
                        // example, FileName "photo.jpg" gives ".photo.jpg" and extension ".jpg".
                        // With no FileName both are null, and string.Format expands them to
                        // nothing.
                        fileName = "." + FileName;
                        extension = Path.GetExtension(fileName);
                    }
                    else
                    {
                        fileName = null;
                        extension = null;
                    }
                    // Format arguments by index: {0} entity key plus ".", {1} property name plus
                    // ".", {2} entity CLR type name, {3} dotted file name, {4} extension, {5}
                    // entity key, {6} property name. The configured format decides which are used,
                    // and formatting follows the current culture. The result then goes through
                    // SparseFilePath with CacheSparseLevel and is rooted at CacheDirectoryPath as
                    // a full path.
                    string partialPath = IOUtilities.PathToValidFileName(string.Format(CultureInfo.CurrentCulture, ConfigurationContext.Configuration.BinaryServices.CacheFilePathFormat, GalreToPersistence.BuildEntityKey(IdentifiersValues) + ".", PropertyName + ".", EntityClrFullTypeName, fileName, extension, GalreToPersistence.BuildEntityKey(IdentifiersValues), PropertyName));
                    partialPath = ConvertUtilities.SparseFilePath(partialPath, ConfigurationContext.Configuration.BinaryServices.CacheSparseLevel);
                    _cacheFilePath = Path.GetFullPath(Path.Combine(ConfigurationContext.Configuration.BinaryServices.CacheDirectoryPath, partialPath));
                }
                return _cacheFilePath;
            }
            set
            {
                // A non-null value set here stays in force until one of the identifying properties
                // changes and resets it.
                if (_cacheFilePath != value)
                {
                    _cacheFilePath = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("CacheFilePath"));
                }
            }
        }

        /// <summary>
        /// Clears identifiers values held by this object.
        /// </summary>
        public virtual void ClearIdentifiersValues()
        {
            // Unlike the other identity mutators, this neither resets CacheFilePath nor raises
            // PropertyChanged, so a path computed earlier stays in place.
            _identifiersValues = null;
        }

        /// <summary>
        /// Adds an identifier value used to generate a primary key.
        /// </summary>
        /// <param name="identifierValue">The identifier value.</param>
        public virtual void AddIdentifierValue(object identifierValue)
        {
            // Each added value resets the cached path, so the next read rebuilds it with the
            // longer key.
            if (identifierValue == null)
            {
                throw new ArgumentNullException("identifierValue");
            }
            if (_identifiersValues == null)
            {
                _identifiersValues = new List<object>();
            }
            _identifiersValues.Add(identifierValue);
            CacheFilePath = null;
        }

        /// <summary>
        /// Gets the file extension.
        /// </summary>
        /// <value>The file extension.</value>
        public virtual string FileExtension
        {
            get
            {
                if (_fileName == null)
                {
                    return null;
                }
                return Path.GetExtension(_fileName);
            }
        }

        /// <summary>
        /// Gets or sets the name of the file, without the full path but including his extension.
        /// </summary>
        /// <value>The name of the file.</value>
        public virtual string FileName
        {
            get { return _fileName; }
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    CacheFilePath = null;
                    if (_fileName != null)
                    {
                        // Every file name change re-derives the content type from configuration.
                        // It overwrites any ContentType already set and raises no ContentType
                        // change event, so code setting both must set FileName first.
                        _contentType = ConfigurationContext.Configuration.BinaryServices.GetContentType(_fileName);
                    }
                    else
                    {
                        _contentType = null;
                    }
                    OnPropertyChanged(new PropertyChangedEventArgs("FileName"));
                }
            }
        }

        /// <summary>
        /// Sets the full pathname of the file. Updates the <see cref="FileName"/> and others meta datas.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        protected virtual void SetFilePath(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }
            FileName = Path.GetFileName(filePath);
            SetMetaDatas(filePath);
        }

        /// <summary>
        /// Sets the meta datas. Updates <see cref="LastWriteTimeUtc"/>, <see cref="LastAccessTimeUtc"/>, <see cref="CreationTimeUtc"/>, <see cref="Size"/> and <see cref="Attributes"/> and <see cref="IsMetaDataLoaded"/> is <c>true</c>.
        /// </summary>
        /// <param name="path">The path.</param>
        protected void SetMetaDatas(string path)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }
            SetMetaDatas(new FileInfo(path));
        }

        /// <summary>
        /// Sets the meta datas. Updates <see cref="LastWriteTimeUtc"/>, <see cref="LastAccessTimeUtc"/>, <see cref="CreationTimeUtc"/>, <see cref="Size"/> and <see cref="Attributes"/> and <see cref="IsMetaDataLoaded"/> is <c>true</c>.
        /// </summary>
        /// <param name="fi">The file information.</param>
        protected void SetMetaDatas(FileInfo fi)
        {
            if (fi == null)
            {
                throw new ArgumentNullException("fi");
            }
            // A missing file leaves every metadata value and IsMetaDataLoaded unchanged.
            // IsMetaDataLoaded is set directly, so no change event is raised for it here.
            if (fi.Exists)
            {
                SetLastAccessTimeUtc(fi.LastAccessTimeUtc);
                SetLastWriteTimeUtc(fi.LastWriteTimeUtc);
                SetCreationTimeUtc(fi.CreationTimeUtc);
                SetSize(fi.Length);
                SetAttributes(fi.Attributes);
                this.IsMetaDataLoaded = true;
            }
        }

        /// <summary>
        /// Gets the date and time, in coordinated universal time (UTC), that this file was last written to.
        /// </summary>
        /// <returns>The value.</returns>
        public virtual DateTime LastWriteTimeUtc
        {
            get { return _lastWriteTimeUtc; }
        }

        /// <summary>
        /// Gets the date and time the object was last read, in coordinated universal time (UTC).
        /// </summary>
        /// <returns>The value.</returns>
        public virtual DateTime LastAccessTimeUtc
        {
            get { return _lastAccessTimeUtc; }
        }

        /// <summary>
        /// Gets the creation time, in coordinated universal time (UTC), of this file.
        /// </summary>
        /// <returns>The value.</returns>
        public virtual DateTime CreationTimeUtc
        {
            get { return _creationTimeUtc; }
        }

        /// <summary>
        /// Gets the content (file name, binary, <see cref="HttpPostedFile"/>...) used for the save operation.
        /// </summary>
        /// <returns>The content.</returns>
        /// <remarks>Content is in general the use to set the value of a property of type <see cref="BaseBinaryLargeObject"/>.</remarks>
        public virtual object Content
        {
            get
            {
                // Never returns null: with no explicit content, the blob itself is returned.
                if (_content == null)
                {
                    return this;
                }
                return _content;
            }
            set
            {
                if (_content != value)
                {
                    _content = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("Content"));
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of the content. This content type is the perception of data from the CodeFluent Entities Engine. When the content type is determined, this property is set.
        /// </summary>
        /// <value>The type of the content.</value>
        public virtual string ContentType
        {
            get
            {
                return _contentType;
            }
            set
            {
                if (_contentType != value)
                {
                    _contentType = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("ContentType"));
                }
            }
        }

        /// <summary>
        /// Gets the attributes.
        /// </summary>
        /// <value>The attributes.</value>
        public virtual FileAttributes Attributes
        {
            get { return _attributes; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the file should create his directory.
        /// </summary>
        /// <value><c>true</c> if the file should create directory; otherwise, <c>false</c>.</value>
        public bool MustCreateDirectory
        {
            get { return _mustCreateDirectory; }
            set
            {
                if (_mustCreateDirectory != value)
                {
                    _mustCreateDirectory = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("MustCreateDirectory"));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the file should overwrite if exists.
        /// </summary>
        /// <value><c>true</c> if the file should overwrite if exists; otherwise, <c>false</c>.</value>
        public bool MustOverwrite
        {
            get { return _mustOverwrite; }
            set
            {
                if (_mustOverwrite != value)
                {
                    _mustOverwrite = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("MustOverwrite"));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the cache can be used.
        /// </summary>
        /// <value><c>true</c> if the cache can be used; otherwise, <c>false</c>.</value>
        public bool IsCacheEnabled
        {
            get
            {
                return _isCacheEnabled;
            }
            set
            {
                if (_isCacheEnabled != value)
                {
                    _isCacheEnabled = value;
                    // Disabling drops the kept path; re-enabling leaves it null so it is rebuilt
                    // on the next read.
                    if (!_isCacheEnabled)
                    {
                        CacheFilePath = null;
                    }
                    OnPropertyChanged(new PropertyChangedEventArgs("IsCacheEnabled"));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the cached file is not valid.
        /// </summary>
        public virtual bool IsCacheInvalid
        {
            get
            {
                if (CacheFilePath == null)
                {
                    return true;
                }
                FileInfo fi = new FileInfo(CacheFilePath);
                // An existing but empty cache file counts as invalid, so zero-length content is
                // never reported as a valid cache.
                if (!fi.Exists || fi.Length == 0)
                {
                    return true;
                }
                // A Size of 0 is treated as unknown and skips the length comparison. Each check
                // here applies only when its flag is in MetaDatasMask.
                if ((MetaDatasMask & BinaryLargeObjectMetaDatas.Size) == BinaryLargeObjectMetaDatas.Size && Size != 0 && fi.Length != Size)
                {
                    return true;
                }
                if ((MetaDatasMask & BinaryLargeObjectMetaDatas.Attributes) == BinaryLargeObjectMetaDatas.Attributes && Attributes != fi.Attributes)
                {
                    return true;
                }
                if ((MetaDatasMask & BinaryLargeObjectMetaDatas.LastWriteTimeUtc) == BinaryLargeObjectMetaDatas.LastWriteTimeUtc && LastWriteTimeUtc != fi.LastWriteTimeUtc)
                {
                    return true;
                }
                // An exact, case-sensitive comparison against the cache file's own name, so it
                // holds only when the configured path format ends in the blob's file name.
                if ((MetaDatasMask & BinaryLargeObjectMetaDatas.FileName) == BinaryLargeObjectMetaDatas.FileName && FileName != fi.Name)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the metadata is actually loaded.
        /// </summary>
        /// <value><c>true</c> if this instance is meta data loaded; otherwise, <c>false</c>.</value>
        public bool IsMetaDataLoaded
        {
            get; private set;
        }

        /// <summary>
        /// Sets a value indicating whether the metadata is loaded.
        /// </summary>
        /// <value><c>true</c> if meta data is loaded; otherwise, <c>false</c>.</value>
        protected void SetMetaDataLoaded(bool metaDataLoaded)
        {
            this.IsMetaDataLoaded = metaDataLoaded;
            OnPropertyChanged(new PropertyChangedEventArgs("MetaDataLoaded"));
        }

        /// <summary>
        /// Get the posted file.
        /// </summary>
        /// <returns>The posted file.</returns>
        public virtual HttpPostedFile PostedFile
        {
            get
            {
                return _postedFile;
            }
            set
            {
                if (_postedFile != value)
                {
                    _postedFile = value;

                    // Setting null clears no metadata.
                    if (_postedFile != null && !string.IsNullOrEmpty(_postedFile.FileName) && (MetaDatasMask & BinaryLargeObjectMetaDatas.FileName) == BinaryLargeObjectMetaDatas.FileName)
                    {
                        // Only the last path segment of the client-supplied name is kept;
                        // "C:\docs\a.pdf" becomes "a.pdf". This runs before the content type
                        // below, so the posted type replaces the one derived from the name.
                        FileName = Path.GetFileName(_postedFile.FileName);
                    }

                    if (_postedFile != null && !string.IsNullOrEmpty(_postedFile.ContentType) && (MetaDatasMask & BinaryLargeObjectMetaDatas.ContentType) == BinaryLargeObjectMetaDatas.ContentType)
                    {
                        ContentType = _postedFile.ContentType;
                    }

                    OnPropertyChanged(new PropertyChangedEventArgs("PostedFile"));
                }
            }
        }

        /// <summary>
        /// Gets the size.
        /// </summary>
        /// <value>The size.</value>
        public virtual long Size
        {
            get
            {
                return _size;
            }
        }

        /// <summary>
        /// Gets a string that identify the blob for display purpose.
        /// </summary>
        /// <remarks>It gets a string that identify the file (FileName, ContentType, Size,...) according to the mask.</remarks>
        public virtual string DisplayName
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // Only masked fields appear, joined by ", ". FileName and ContentType are skipped
                // when empty, while the others always print, e.g. "FileName=a.pdf, Size=1024".
                if ((MetaDatasMask & BinaryLargeObjectMetaDatas.FileName) == BinaryLargeObjectMetaDatas.FileName && !string.IsNullOrEmpty(FileName))
                {
                    sb.Append("FileName=" + FileName);
                }
                if ((MetaDatasMask & BinaryLargeObjectMetaDatas.ContentType) == BinaryLargeObjectMetaDatas.ContentType && !string.IsNullOrEmpty(ContentType))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append("ContentType=" + ContentType);
                }
                if ((MetaDatasMask & BinaryLargeObjectMetaDatas.Size) == BinaryLargeObjectMetaDatas.Size)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append("Size=" + Size);
                }
                if ((MetaDatasMask & BinaryLargeObjectMetaDatas.LastWriteTimeUtc) == BinaryLargeObjectMetaDatas.LastWriteTimeUtc)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append("LastWriteTimeUtc=" + LastWriteTimeUtc);
                }
                if ((MetaDatasMask & BinaryLargeObjectMetaDatas.LastAccessTimeUtc) == BinaryLargeObjectMetaDatas.LastAccessTimeUtc)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append("LastAccessTimeUtc=" + LastAccessTimeUtc);
                }
                if ((MetaDatasMask & BinaryLargeObjectMetaDatas.CreationTimeUtc) == BinaryLargeObjectMetaDatas.CreationTimeUtc)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append("CreationTimeUtc=" + CreationTimeUtc);
                }
                if ((MetaDatasMask & BinaryLargeObjectMetaDatas.Attributes) == BinaryLargeObjectMetaDatas.Attributes)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append("Attributes=" + Attributes);
                }
                return sb.ToString();
            }
        }

        /// <summary>
        /// Sets the size.
        /// </summary>
        /// <param name="size">The size.</param>
        protected void SetSize(long size)
        {
            _size = size;
            OnPropertyChanged(new PropertyChangedEventArgs("Size"));
        }

        /// <summary>
        /// Sets the attributes.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        protected void SetAttributes(FileAttributes attributes)
        {
            _attributes = attributes;
            OnPropertyChanged(new PropertyChangedEventArgs("Attributes"));
        }

        /// <summary>
        /// Sets the type of the content.
        /// </summary>
        /// <param name="contentType">Type of the content.</param>
        protected void SetContentType(string contentType)
        {
            _contentType = contentType;
            OnPropertyChanged(new PropertyChangedEventArgs("ContentType"));
        }

        /// <summary>
        /// Sets the time the file was last written to, in coordinate universal time (UTC).
        /// </summary>
        /// <param name="lastWriteTimeUtc">Last write time UTC.</param>
        protected void SetLastWriteTimeUtc(DateTime lastWriteTimeUtc)
        {
            _lastWriteTimeUtc = lastWriteTimeUtc;
            OnPropertyChanged(new PropertyChangedEventArgs("LastWriteTimeUtc"));
        }

        /// <summary>
        /// Same effect as SetLastWriteTimeUtc but raises no PropertyChanged event.
        /// </summary>
        internal void InternalSetLastWriteTimeUtc(DateTime lastWriteTimeUtc)
        {
            _lastWriteTimeUtc = lastWriteTimeUtc;
        }

        /// <summary>
        /// Sets the time the file was last accessed, in coordinate universal time (UTC).
        /// </summary>
        protected void SetLastAccessTimeUtc(DateTime lastAccessTimeUtc)
        {
            _lastAccessTimeUtc = lastAccessTimeUtc;
            OnPropertyChanged(new PropertyChangedEventArgs("LastAccessTimeUtc"));
        }

        /// <summary>
        /// Sets the creation time of the file, in coordinate universal time (UTC).
        /// </summary>
        /// <param name="creationTimeUtc">Creation time UTC.</param>
        protected void SetCreationTimeUtc(DateTime creationTimeUtc)
        {
            _creationTimeUtc = creationTimeUtc;
            OnPropertyChanged(new PropertyChangedEventArgs("CreationTimeUtc"));
        }

        /// <summary>
        /// Reads typed value from a cache bag.
        /// </summary>
        /// <typeparam name="T">The value type.</typeparam>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value if value not exists or conversion failed.</param>
        /// <returns>The value.</returns>
        protected virtual T ReadFromCacheBag<T>(string name, T defaultValue)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            string content;
            // The default is returned only for a missing key. A present key is always converted,
            // including the empty value produced by a line without '='.
            if (!CacheBag.TryGetValue(name, out content))
            {
                return defaultValue;
            }
            return ConvertUtilities.ChangeType<T>(content);
        }

        private string GetCacheBagPath()
        {
            if (string.IsNullOrEmpty(CacheFilePath))
            {
                return null;
            }
            // The bag file sits next to the cache file and is named from a GUID hash of the full
            // cache path in "N" format: 32 hex digits plus ".txt". There is no bag while
            // CacheFilePath is null.
            Guid hash = ConvertUtilities.ComputeGuidHash(CacheFilePath);
            return Path.Combine(Path.GetDirectoryName(CacheFilePath), hash.ToString("N") + ".txt");
        }

        private void WriteCacheBag()
        {
            string path = GetCacheBagPath();
            if (path == null)
            {
                return;
            }

            // nothing left, delete the cache bag file
            if (_cacheBag.Count == 0)
            {
                // Sharing violations are retried using the configured retry count and wait time,
                // since the cache directory can be shared by other callers.
                IOUtilities.WrapSharingViolations(() =>
                {
                    IOUtilities.PathDelete(path);
                }, ConfigurationContext.Configuration.BinaryServices.RetryCountOnSharingViolation, ConfigurationContext.Configuration.BinaryServices.WaitTimeOnSharingViolation);
                return;
            }

            // save as a cache bag file
            List<string> lines = new List<string>();
            // One "key=value" line per entry, the same form the reader parses. Reading trims both
            // sides, so surrounding spaces do not survive a round trip.
            foreach (KeyValuePair<string, string> pair in _cacheBag)
            {
                lines.Add(pair.Key + "=" + pair.Value);
            }

            IOUtilities.WrapSharingViolations(() =>
            {
                IOUtilities.PathCreateDirectory(path);
                File.WriteAllLines(path, lines.ToArray());
            }, ConfigurationContext.Configuration.BinaryServices.RetryCountOnSharingViolation, ConfigurationContext.Configuration.BinaryServices.WaitTimeOnSharingViolation);
        }

        private Dictionary<string, string> CacheBag
        {
            get
            {
                if (_cacheBag == null)
                {
                    // Keys are case-insensitive. Each line is split at its first '='. "Width=120"
                    // gives Width/"120", and "a=b=c" gives a/"b=c". A line with no '=', or one
                    // starting with '=', becomes a whole-line key with an empty value. Later
                    // duplicates overwrite earlier ones. The file is read once per instance, and
                    // later changes to it are not seen.
                    _cacheBag = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    string bagPath = GetCacheBagPath();
                    if (bagPath != null && IOUtilities.FileExists(bagPath))
                    {
                        string[] lines = File.ReadAllLines(bagPath);
                        foreach (string line in lines)
                        {
                            int pos = line.IndexOf('=');
                            string name;
                            string value;
                            if (pos <= 0)
                            {
                                name = line.Trim();
                                value = "";
                            }
                            else
                            {
                                name = line.Substring(0, pos).Trim();
                                value = line.Substring(pos + 1).Trim();
                            }
                            _cacheBag[name] = value;
                        }
                    }
                }
                return _cacheBag;
            }
        }

        /// <summary>
        /// Writes typed value to a persistent cache bag.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        protected virtual void WriteToCacheBag(string name, object value)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            // Null removes the key. The file is rewritten only when the bag actually changed, and
            // removing the last key deletes the file. Values are stored as strings, so
            // ReadFromCacheBag must convert to a compatible type.
            if (value == null)
            {
                if (CacheBag.Remove(name))
                {
                    WriteCacheBag();
                }
            }
            else
            {
                string v = ConvertUtilities.ChangeType<string>(value);
                string content;
                if (CacheBag.TryGetValue(name, out content))
                {
                    if (content != v)
                    {
                        CacheBag[name] = v;
                        WriteCacheBag();
                    }
                }
                else
                {
                    CacheBag.Add(name, v);
                    WriteCacheBag();
                }
            }
        }

        /// <summary>
        /// Deletes the cache file.
        /// </summary>
        protected virtual void DeleteCacheFile()
        {
            // No existence check here; DeleteCache checks before calling.
            IOUtilities.WrapSharingViolations(() =>
            {
                IOUtilities.PathUnprotect(CacheFilePath);
                File.Delete(CacheFilePath);
            }, ConfigurationContext.Configuration.BinaryServices.RetryCountOnSharingViolation, ConfigurationContext.Configuration.BinaryServices.WaitTimeOnSharingViolation);
        }

        /// <summary>
        /// Delete the cache.
        /// </summary>
        public virtual void DeleteCache()
        {
            // A handler can cancel the deletion. DeletedCache is raised even when neither file
            // existed.
            if (!OnAction(BinaryLargeObjectActionEventType.DeletingCache, ConfigurationContext, true, CacheFilePath))
            {
                return;
            }
            // The cache file and the bag are removed independently, so a missing cache file does
            // not leave a stale bag behind.
            if (CacheFilePath != null && IOUtilities.FileExists(CacheFilePath))
            {
                DeleteCacheFile();
            }
            string bag = GetCacheBagPath();
            if (bag != null && IOUtilities.FileExists(bag))
            {
                IOUtilities.WrapSharingViolations(() =>
                {
                    IOUtilities.PathDelete(bag);
                }, ConfigurationContext.Configuration.BinaryServices.RetryCountOnSharingViolation, ConfigurationContext.Configuration.BinaryServices.WaitTimeOnSharingViolation);
            }
            OnAction(BinaryLargeObjectActionEventType.DeletedCache, ConfigurationContext, false, CacheFilePath);
        }

        /// <summary>
        /// Delete the entity.
        /// </summary>
        public void Delete()
        {
            Delete(ConfigurationContext);
        }

        /// <summary>
        /// Deletes the meta data.
        /// </summary>
        public virtual void DeleteMetaData()
        {
            // Resets metadata to the constructor's initial values. Clearing FileName also clears
            // the derived content type. Content and cache files are not touched.
            FileName = null;
            ContentType = null;
            SetSize(0); // no null value
            SetLastWriteTimeUtc(DefaultDateTime);
            SetLastAccessTimeUtc(DefaultDateTime);
            SetCreationTimeUtc(DefaultDateTime);
            SetAttributes(FileAttributes.Normal);
        }

        /// <summary>
        /// Loads the file as a RTF document.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void LoadRtf(TextWriter writer)
        {
            LoadRtf(ConfigurationContext, writer, null);
        }

        /// <summary>
        /// Loads the file as a RTF document.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="writer">The writer.</param>
        public void LoadRtf(GalreToContext context, TextWriter writer)
        {
            LoadRtf(context, writer, null);
        }

        /// <summary>
        /// Loads the file as a RTF document.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="writer">The writer.</param>
        /// <param name="controlWords">The control words.</param>
        public virtual void LoadRtf(GalreToContext context, TextWriter writer, string controlWords)
        {
            LoadRtf(context, writer, -1, -1, -1, -1, controlWords);
        }

        /// <summary>
        /// Re-encodes the stored content as PNG through System.Drawing. Any failure yields null
        /// rather than an exception, and LoadRtf turns null into its own exception. The returned
        /// stream is positioned at 0 and the caller disposes it.
        /// </summary>
        private ChunkedMemoryStream ConvertImageToPng(GalreToContext context)
        {
            try
            {
                using (Image image = System.Drawing.Image.FromStream(GetInputStream()))
                {
                    ChunkedMemoryStream pngMs = new ChunkedMemoryStream();
                    image.Save(pngMs, ImageFormat.Png);
                    pngMs.Position = 0;
                    return pngMs;
                }
            }
            catch
            {
                // too bad
            }
            return null;
        }

        /// <summary>
        /// Loads the file as a RTF document.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="writer">The writer.</param>
        /// <param name="horizontalScale">The horizontal scale (percent).</param>
        /// <param name="verticalScale">The vertical scale (percent).</param>
        /// <param name="widthGoal">The width goal.</param>
        /// <param name="heightGoal">The height goal.</param>
        /// <param name="controlWords">The control words.</param>
        public virtual void LoadRtf(GalreToContext context, TextWriter writer, int horizontalScale, int verticalScale, int widthGoal, int heightGoal, string controlWords)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (!OnAction(BinaryLargeObjectActionEventType.LoadingAsRtf, context, true, new object[] { writer, horizontalScale, verticalScale, widthGoal, heightGoal, controlWords }))
            {
                return;
            }

            // Opens the RTF picture group. The two closing braces written at the end of the method
            // must stay paired with this line.
            writer.Write("{\\*\\shppict{\\pict");
            string extension;
            if (!string.IsNullOrEmpty(FileName))
            {
                extension = Path.GetExtension(FileName);
            }
            else
            {
                extension = null;
            }

            ChunkedMemoryStream converted = null;
            // The image format is chosen from the file name extension alone, never from the
            // content or ContentType. JPEG, PNG and EMF bytes are embedded unchanged with their
            // matching blip keyword. Anything else is re-encoded as PNG first. A failed conversion
            // throws after the opening group has already been written to the writer.
            ImageFormat format = ConvertUtilities.FromFileExtension(extension);
            if (format == ImageFormat.Jpeg)
            {
                writer.Write("\\jpegblip ");
            }
            else if (format == ImageFormat.Png)
            {
                writer.Write("\\pngblip ");
            }
            else if (format == ImageFormat.Emf)
            {
                writer.Write("\\emfblip ");
            }
            else
            {
                converted = ConvertImageToPng(context);
                if (converted == null)
                {
                    throw new GalreToRuntimeException(SR.GetString("imageFormatNotSupportedForRtf", format.ToString()));
                }
                format = ImageFormat.Png;
                writer.Write("\\pngblip ");
            }
            // A negative scale or goal means "not specified" and is omitted; the shorter overloads
            // pass -1 for all four. The single space is written only when at least one numeric
            // control word was emitted, so it ends the last number. Example: horizontalScale 50
            // with the rest -1 writes "\picscalex50 ".
            bool space = false;
            if (horizontalScale >= 0)
            {
                writer.Write("\\picscalex");
                writer.Write(horizontalScale);
                space = true;
            }
            if (verticalScale >= 0)
            {
                writer.Write("\\picscaley");
                writer.Write(verticalScale);
                space = true;
            }
            if (widthGoal >= 0)
            {
                writer.Write("\\picwgoal");
                writer.Write(widthGoal);
                space = true;
            }
            if (heightGoal >= 0)
            {
                writer.Write("\\pichgoal");
                writer.Write(heightGoal);
                space = true;
            }
            if (space)
            {
                writer.Write(' ');
            }
            // controlWords is written verbatim, directly before the hex data. Any delimiting space
            // it needs is the caller's to supply.
            if (!string.IsNullOrEmpty(controlWords))
            {
                writer.Write(controlWords);
            }
            using (TextWriterHexaStream stream = new TextWriterHexaStream(writer))
            {
                // Converted PNG data is copied from memory; otherwise the stored content streams
                // through the abstract Load.
                if (converted != null)
                {
                    converted.CopyTo(stream);
                    converted.Dispose();
                }
                else
                {
                    Load(context, stream);
                }
            }
            // Closes the \pict and \shppict groups opened above.
            writer.Write("}}");
            OnAction(BinaryLargeObjectActionEventType.LoadedAsRtf, context, false, new object[] { writer, horizontalScale, verticalScale, widthGoal, heightGoal, controlWords});
        }

        /// <summary>
        /// Load the file.
        /// </summary>
        /// <param name="outputFilePath">The output file path.</param>
        /// <param name="deleteIfEmpty">If set to <c>true</c> delete if empty.</param>
        public void Load(string outputFilePath, bool deleteIfEmpty)
        {
            Load(ConfigurationContext, outputFilePath, deleteIfEmpty);
        }

        /// <summary>
        /// Loads the file.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="outputFilePath">The output file path.</param>
        /// <param name="deleteIfEmpty">If set to <c>true</c> delete if empty.</param>
        public void Load(GalreToContext context, string outputFilePath, bool deleteIfEmpty)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            Load(context, outputFilePath);

            if (!deleteIfEmpty)
            {
                return;
            }

            FileInfo destinationFileInfo = new FileInfo(outputFilePath);
            if (destinationFileInfo.Exists)
            {
                // The output is deleted when the mask tracks size and Size is 0, or when nothing
                // was written. The first condition applies even if the written file is not empty.
                if (((((MetaDatasMask & BinaryLargeObjectMetaDatas.Size) == BinaryLargeObjectMetaDatas.Size) && Size == 0) || destinationFileInfo.Length == 0))
                {
                    IOUtilities.WrapSharingViolations(() =>
                    {
                        File.Delete(outputFilePath);
                    }, ConfigurationContext.Configuration.BinaryServices.RetryCountOnSharingViolation, ConfigurationContext.Configuration.BinaryServices.WaitTimeOnSharingViolation);
                }
            }
        }

        /// <summary>
        /// Load the file.
        /// </summary>
        /// <param name="outputFilePath">The output file path.</param>
        public void Load(string outputFilePath)
        {
            Load(ConfigurationContext, outputFilePath);
        }

        /// <summary>
        /// Loads the file.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="outputFilePath">The output file path.</param>
        public virtual void Load(GalreToContext context, string outputFilePath)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (outputFilePath == null)
            {
                throw new ArgumentNullException("outputFilePath");
            }

            // The rooted-path check runs on the raw argument, before GetFullPath would turn any
            // relative path into an absolute one against the current directory.
            if (EnforceFullPaths(context))
            {
                if (!Path.IsPathRooted(outputFilePath))
                {
                    throw new GalreToRuntimeException(SR.GetString("nonInteractiveRelativePathsRefused", outputFilePath));
                }
            }
            if (!OnAction(BinaryLargeObjectActionEventType.LoadingToFile, context, true, outputFilePath))
            {
                return;
            }
            outputFilePath = Path.GetFullPath(outputFilePath);
            FileMode mode;
            // Create truncates an existing file. CreateNew throws IOException when the file
            // exists, so MustOverwrite false fails instead of replacing.
            if (MustOverwrite)
            {
                mode = FileMode.Create;
                IOUtilities.PathUnprotect(outputFilePath);
            }
            else
            {
                mode = FileMode.CreateNew;
            }
            if (MustCreateDirectory)
            {
                IOUtilities.PathCreateDirectory(outputFilePath);
            }
            using (FileStream outStream = new FileStream(outputFilePath, mode, FileAccess.Write))
            {
                Load(context, outStream);
            }

            // Timestamps and attributes are applied after the stream is closed, because writing
            // the content updates the file's times. DefaultDateTime means unset and leaves the
            // file's own time. Attributes are always applied, Normal by default.
            if (IOUtilities.FileExists(outputFilePath))
            {
                if (LastWriteTimeUtc != DefaultDateTime)
                {
                    File.SetLastWriteTimeUtc(outputFilePath, LastWriteTimeUtc);
                }
                if (LastAccessTimeUtc != DefaultDateTime)
                {
                    File.SetLastAccessTimeUtc(outputFilePath, LastAccessTimeUtc);
                }
                if (CreationTimeUtc != DefaultDateTime)
                {
                    File.SetCreationTimeUtc(outputFilePath, CreationTimeUtc);
                }
                File.SetAttributes(outputFilePath, Attributes);
            }

            OnAction(BinaryLargeObjectActionEventType.LoadedToFile, context, false, outputFilePath);
        }

        /// <summary>
        /// Loads the file.
        /// </summary>
        /// <param name="outputStream">The output stream.</param>
        public void Load(Stream outputStream)
        {
            if (outputStream == null)
            {
                throw new ArgumentNullException("outputStream");
            }
            Load(ConfigurationContext, outputStream);
        }

        /// <summary>
        /// Retirves an input stream for the binary large object.
        /// </summary>
        /// <returns>The input stream.</returns>
        public Stream GetInputStream()
        {
            // The range 0 to long.MaxValue requests the whole content.
            return GetInputStream(ConfigurationContext, 0, long.MaxValue);
        }

        /// <summary>
        /// Retirves an output stream for the binary large object.
        /// </summary>
        /// <returns>The output stream.</returns>
        public Stream GetOutputStream()
        {
            return GetOutputStream(ConfigurationContext);
        }

        /// <summary>
        /// Write-only, non-seekable buffer returned by GetOutputStream. Length and Position report
        /// how much has been buffered so far, but the position cannot be moved and nothing can be
        /// read back.
        /// </summary>
        internal class OutputStream : System.IO.Stream
        {
            private ChunkedMemoryStream _stream;
            private readonly GalreToContext _context;
            private BaseBinaryLargeObject _blob;

            internal OutputStream(BaseBinaryLargeObject blob, GalreToContext context)
            {
                _stream = new ChunkedMemoryStream();
                _blob = blob;
                _context = context;
            }

            /// <summary>
            /// Saving happens only here. Everything written is held in memory until the stream is
            /// disposed, then rewound and handed to the abstract Save in one call. A stream that is
            /// never disposed saves nothing. Clearing _blob makes a second Dispose skip the save,
            /// so the content is stored at most once.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                try
                {
                    if (disposing)
                    {
                        if (_blob != null)
                        {
                            // The rewind is required because writes leave the position at the end;
                            // without it Save would read zero bytes.
                            _stream.Position = 0;
                            _blob.Save(_context, _stream);
                            _blob = null;
                        }
                        if (_stream != null)
                        {
                            _stream.Close();
                            _stream = null;
                        }
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }

            public override bool CanRead
            {
                get { return false; }
            }

            public override bool CanSeek
            {
                get { return false; }
            }

            public override bool CanWrite
            {
                get { return true; }
            }

            public override void Flush()
            {
                _stream.Flush();
            }

            public override long Length
            {
                get
                {
                    return _stream.Length;
                }
            }

            public override long Position
            {
                get
                {
                    return _stream.Position;
                }
                set
                {
                    throw new NotSupportedException();
                }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                _stream.Write(buffer, offset, count);
            }
        }

        /// <summary>
        /// Retrieves an output stream for the binary large object.
        /// </summary>
        /// <param name="context">The CodeFluent configuration context.</param>
        /// <returns>The output stream.</returns>
        public virtual Stream GetOutputStream(GalreToContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            return new OutputStream(this, context);
        }

        /// <summary>
        /// Loads the metadata.
        /// </summary>
        /// <param name="context">The context.</param>
        public void LoadMetaData(GalreToContext context)
        {
            LoadMetaData(context, false);
        }

        /// <summary>
        /// Saves the specified input file path.
        /// </summary>
        /// <param name="inputFilePath">The input file path.</param>
        public void Save(string inputFilePath)
        {
            Save(ConfigurationContext, inputFilePath);
        }

        /// <summary>
        /// Determines whether enforce full paths instead of relative paths. This prevent undeterminist case (no HttpContext per example...).
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>
        /// 	<c>true</c> if should enforce full paths; otherwise, <c>false</c>.
        /// </returns>
        protected virtual bool EnforceFullPaths(GalreToContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            // A non-interactive process must use rooted paths unless configuration allows relative
            // ones, because relative paths resolve against the process's current directory.
            if (!Environment.UserInteractive)
            {
                return !context.Configuration.BinaryServices.AllowNonInteractiveRelativePaths;
            }
            if (Environment.CommandLine != null)
            {
                // An interactive process whose command line contains "WebDev.WebServer" gets the
                // same rule.
                return Environment.CommandLine.IndexOf("WebDev.WebServer") >= 0 && !context.Configuration.BinaryServices.AllowNonInteractiveRelativePaths;
            }
            return false;
        }

        /// <summary>
        /// Saves a file.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="inputFilePath">The full path of the input file.</param>
        public virtual void Save(GalreToContext context, string inputFilePath)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (inputFilePath == null)
            {
                throw new ArgumentNullException("inputFilePath");
            }
            if (EnforceFullPaths(context))
            {
                if (!Path.IsPathRooted(inputFilePath))
                {
                    throw new GalreToRuntimeException(SR.GetString("nonInteractiveRelativePathsRefused", inputFilePath));
                }
            }
            // Metadata is read from the file before it is opened, so the abstract Save already
            // sees name, size, times and attributes. FileShare.ReadWrite allows the read while
            // another handle is writing the file.
            SetFilePath(Path.GetFullPath(inputFilePath));
            using (FileStream inStream = new FileStream(inputFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Save(context, inStream);
            }

        }

        /// <summary>
        /// Save a posted file.
        /// </summary>
        /// <param name="input">
        /// The posted file. Could be a .NET <see cref="HttpPostedFile"/> instance, a byte array, a string fileName, a <see cref="Stream"/> instance of a <see cref="BaseBinaryLargeObject"/>.
        /// </param>
        /// <returns><c>true</c> if file has been identified, else <c>false</c>.</returns>
        public bool SavePostedFile(object input)
        {
            return SavePostedFile(ConfigurationContext, input, true);
        }

        /// <summary>
        /// Save a posted file, using meta-data if not already loaded.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="input">
        /// The posted file. Could be a .NET <see cref="HttpPostedFile"/> instance, a byte array, a string fileName, a <see cref="Stream"/> instance of a <see cref="BaseBinaryLargeObject"/>.
        /// </param>
        /// <returns><c>true</c> if file has been identified, else <c>false</c>.</returns>
        public virtual bool SavePostedFile(GalreToContext context, object input)
        {
            return SavePostedFile(context, input, true);
        }

        /// <summary>
        /// Saves the specified bytes.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        public void Save(byte[] bytes)
        {
            Save(ConfigurationContext, bytes);
        }

        /// <summary>
        /// Saves the specified context.
        /// </summary>
        /// <param name="context">The CodeFluent configuration context.</param>
        /// <param name="bytes">The bytes.</param>
        public void Save(GalreToContext context, byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            using (ChunkedMemoryStream ms = new ChunkedMemoryStream(bytes))
            {
                Save(context, ms);
            }
        }

        /// <summary>
        /// Saves the file.
        /// </summary>
        /// <param name="inputStream">The input stream.</param>
        public void Save(Stream inputStream)
        {
            Save(ConfigurationContext, inputStream);
        }

        /// <summary>
        /// Saves the specified bytes.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="bytes">The bytes.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="size">The size.</param>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="lastWriteTimeUtc">Last write time UTC.</param>
        /// <param name="lastAccessTimeUtc">Last access time UTC.</param>
        /// <param name="creationTimeUtc">Creation time UTC.</param>
        /// <param name="attributes">The attributes.</param>
        public void Save(GalreToContext context, byte[] bytes, string fileName, long size, string contentType, DateTime lastWriteTimeUtc, DateTime lastAccessTimeUtc, DateTime creationTimeUtc, FileAttributes attributes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }

            using (ChunkedMemoryStream ms = new ChunkedMemoryStream(bytes))
            {
                Save(context, ms, fileName, size, contentType, lastWriteTimeUtc, lastAccessTimeUtc, creationTimeUtc, attributes);
            }
        }

        /// <summary>
        /// Saves the file.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="size">The size.</param>
        /// <param name="contentType">Type of the content.</param>
        /// <param name="lastWriteTimeUtc">Last write time UTC.</param>
        /// <param name="lastAccessTimeUtc">Last access time UTC.</param>
        /// <param name="creationTimeUtc">Creation time UTC.</param>
        /// <param name="attributes">The attributes.</param>
        public void Save(GalreToContext context, Stream inputStream, string fileName, long size, string contentType, DateTime lastWriteTimeUtc, DateTime lastAccessTimeUtc, DateTime creationTimeUtc, FileAttributes attributes)
        {
            // FileName must precede ContentType. Assigning FileName replaces the content type with
            // one derived from the name, so the explicit contentType wins only in this order.
            FileName = fileName;
            SetSize(size);
            ContentType = contentType;
            SetLastWriteTimeUtc(lastWriteTimeUtc);
            SetLastAccessTimeUtc(lastAccessTimeUtc);
            SetCreationTimeUtc(creationTimeUtc);
            SetAttributes(attributes);
            // Metadata is set before the content, so Save implementations see the new values.
            Save(context, inputStream);
        }

        /// <summary>
        /// Save the content (file name, binary, <see cref="HttpPostedFile"/>...) set by the <see cref="Content"/> property.
        /// </summary>
        /// <returns><c>true</c> if saved, else <c>false</c>.</returns>
        public bool SaveContent()
        {
            return SaveContent(ConfigurationContext, true);
        }

        /// <summary>
        /// Save the content (file name, binary, <see cref="HttpPostedFile"/>...) set by the <see cref="Content"/> property.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="loadMetaData">Load meta data.</param>
        /// <returns><c>true</c> if saved, else <c>false</c>.</returns>
        public bool SaveContent(GalreToContext context, bool loadMetaData)
        {
            // This checks the field rather than Content, whose getter would return this; a blob
            // with no content returns false instead of saving itself.
            if (_content == null)
            {
                return false;
            }
            return SavePostedFile(context, _content, loadMetaData);
        }

        /// <summary>
        /// Save a posted file.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="input">
        /// The posted file. Could be a .NET <see cref="HttpPostedFile"/> instance, a <see cref="IPostedFile"/>, a byte array, a string fileName, a <see cref="Stream"/>,  a <see cref="BaseBinaryLargeObject"/> (saved without metadata).
        /// </param>
        /// <param name="loadMetaData">If <c>true</c>, load metadata of the binary object, waiting for infered metadata from the file to save it (metadata mask).</param>
        /// <returns><c>true</c> if file has been identified, else <c>false</c>.</returns>
        public virtual bool SavePostedFile(GalreToContext context, object input, bool loadMetaData)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            // A null input does nothing and is not treated as a delete.
            if (input == null)
            {
                return false;
            }
            // This must stay before the input is inspected. Values copied from the input
            // afterwards then overwrite the stored metadata instead of being overwritten by it.
            if (loadMetaData)
            {
                LoadMetaData(context);
            }
            // Input kinds are tried in a fixed order, and the first match returns:
            // BinaryLargeObject, HttpPostedFile, XmlSerializableBinaryLargeObject, byte array,
            // string, Stream, BinaryLargeObjectMessage, then anything PostedFile can wrap. A
            // recognized input returns true even when nothing was saved or deleted.
            BinaryLargeObject file = input as BinaryLargeObject;
            if (file != null)
            {
                // A wrapped blob without a posted file name is accepted but neither saved nor
                // deleted.
                if (file.PostedFile != null && file.PostedFile.FileName != null && file.PostedFile.FileName.Length > 0)
                {
                    // DeleteFileName is matched anywhere in the name, not only as the whole name;
                    // "report$delete.pdf" also deletes.
                    if (file.PostedFile.FileName.IndexOf(DeleteFileName) >= 0)
                    {
                        Delete(context);
                    }
                    else
                    {
                        // PostedFile is assigned before saving, so its file name and content type
                        // (when the mask allows) are already set when the abstract Save runs.
                        this.PostedFile = file.PostedFile;
                        Save(context, file.PostedFile.InputStream);
                    }
                }
                return true;
            }
            HttpPostedFile postedFile = input as HttpPostedFile;
            if (postedFile != null)
            {
                // A whitespace-only name counts as no upload: nothing happens and the method still
                // returns true.
                if (postedFile.FileName != null && postedFile.FileName.Trim().Length > 0)
                {
                    if (postedFile.FileName.IndexOf(DeleteFileName) >= 0)
                    {
                        if (OnAction(BinaryLargeObjectActionEventType.DeletingHttpPostedFile, context, true, postedFile))
                        {
                            Delete(context);
                            OnAction(BinaryLargeObjectActionEventType.DeletedHttpPostedFile, context, true, postedFile);
                        }
                    }
                    else
                    {
                        // This is assigned even when an Action handler cancels the save below, so
                        // metadata from the upload is kept either way.
                        this.PostedFile = postedFile;
                        if (OnAction(BinaryLargeObjectActionEventType.SavingHttpPostedFile, context, true, postedFile))
                        {
                            Save(context, postedFile.InputStream);
                            OnAction(BinaryLargeObjectActionEventType.SavedHttpPostedFile, context, true, postedFile);
                        }
                    }
                }
                return true;
            }
            XmlSerializableBinaryLargeObject xmlFile = input as XmlSerializableBinaryLargeObject;
            if (xmlFile != null)
            {
                if (!string.IsNullOrEmpty(xmlFile.FileName) && (MetaDatasMask & BinaryLargeObjectMetaDatas.FileName) == BinaryLargeObjectMetaDatas.FileName)
                {
                    FileName = xmlFile.FileName;
                }
                if ((MetaDatasMask & BinaryLargeObjectMetaDatas.Attributes) == BinaryLargeObjectMetaDatas.Attributes)
                {
                    SetAttributes(xmlFile.Attributes);
                }
                if (!string.IsNullOrEmpty(xmlFile.ContentType) && (MetaDatasMask & BinaryLargeObjectMetaDatas.ContentType) == BinaryLargeObjectMetaDatas.ContentType)
                {
                    SetContentType(xmlFile.ContentType);
                }
                if ((MetaDatasMask & BinaryLargeObjectMetaDatas.CreationTimeUtc) == BinaryLargeObjectMetaDatas.CreationTimeUtc)
                {
                    SetCreationTimeUtc(xmlFile.CreationTimeUtc);
                }
                if ((MetaDatasMask & BinaryLargeObjectMetaDatas.LastAccessTimeUtc) == BinaryLargeObjectMetaDatas.LastAccessTimeUtc)
                {
                    SetLastAccessTimeUtc(xmlFile.LastAccessTimeUtc);
                }
                if ((MetaDatasMask & BinaryLargeObjectMetaDatas.LastWriteTimeUtc) == BinaryLargeObjectMetaDatas.LastWriteTimeUtc)
                {
                    SetLastWriteTimeUtc(xmlFile.LastWriteTimeUtc);
                }
                if ((MetaDatasMask & BinaryLargeObjectMetaDatas.Size) == BinaryLargeObjectMetaDatas.Size)
                {
                    SetSize(xmlFile.Size);
                }
                // The delete check reads FileName after the copy above. It therefore sees the
                // incoming name only when the mask includes FileName; otherwise the blob's current
                // FileName decides.
                if (FileName != null && FileName.IndexOf(DeleteFileName) >= 0)
                {
                    Delete(context);
                }
                else if (xmlFile.Data == null)
                {
                    // Missing data is stored as an empty blob, not treated as a delete, unlike a
                    // plain empty byte array below.
                    Save(context, new byte[0]);
                }
                else
                {
                    Save(context, xmlFile.Data);
                }
                return true;
            }
            byte[] bytes = input as byte[];
            if (bytes != null)
            {
                // An empty array means delete; a non-empty one replaces the content.
                if (bytes.Length == 0)
                {
                    Delete(context);
                }
                else
                {
                    Save(context, bytes);
                }
                return true;
            }
            string fileName = ConvertUtilities.Nullify(input as string, true);
            string httpPostedFileId;
            if (fileName != null)
            {
                if (fileName.IndexOf(DeleteFileName) >= 0)
                {
                    Delete(context);
                }
                else
                {
                    // Example: "http-post:upload1" looks up Request.Files["upload1"]. A key with
                    // no matching file returns false without saving or deleting. Outside a web
                    // request, or without the prefix, the whole string is used as the path of a
                    // file to read.
                    httpPostedFileId = fileName.StartsWith(HttpPostedFilePrefix) ? fileName.Substring(HttpPostedFilePrefix.Length) : null;
                    if (httpPostedFileId != null && HttpContext.Current != null)
                    {
                        // the string is the key of a posted file
                        bool isHttpPostedFile = HttpContext.Current.Request.Files[httpPostedFileId] != null;
                        // The recursive call passes the same loadMetaData, so LoadMetaData runs
                        // again for the resolved HttpPostedFile when it is true.
                        return isHttpPostedFile && SavePostedFile(context, HttpContext.Current.Request.Files[httpPostedFileId], loadMetaData);
                    }
                    else
                    {
                        // else, it is a simple blob
                        Save(context, fileName);
                    }
                }
                return true;
            }
            Stream stream = input as Stream;
            if (stream != null)
            {
                Save(context, stream);
                return true;
            }
            BinaryLargeObjectMessage message = input as BinaryLargeObjectMessage;
            if (message != null)
            {
                Save(message);
                return true;
            }
            // try to find the lazy interface
            PostedFile lazyFilePosting = input as PostedFile;
            if (lazyFilePosting == null)
            {
                // Last resort: PostedFile.GetPostedFile is asked to wrap an arbitrary object. Null
                // means the input is unsupported and the method returns false.
                lazyFilePosting = BinaryServices.PostedFile.GetPostedFile(input);
            }

            if (lazyFilePosting != null)
            {
                // Unlike the HttpPostedFile branch, an empty name here returns false.
                if (lazyFilePosting.FileName == null || lazyFilePosting.FileName.Trim().Length == 0)
                {
                    return false;
                }
                if (lazyFilePosting.FileName.IndexOf(DeleteFileName) >= 0)
                {
                    if (OnAction(BinaryLargeObjectActionEventType.DeletingHttpPostedFile, context, true, lazyFilePosting))
                    {
                        Delete(context);
                        OnAction(BinaryLargeObjectActionEventType.DeletedHttpPostedFile, context, true, lazyFilePosting);
                    }
                }
                else
                {
                    // FileName is taken whenever the mask allows, even if empty, while ContentType
                    // is copied only when non-empty.
                    if ((MetaDatasMask & BinaryLargeObjectMetaDatas.FileName) == BinaryLargeObjectMetaDatas.FileName)
                    {
                        FileName = Path.GetFileName(lazyFilePosting.FileName);
                    }

                    if ((MetaDatasMask & BinaryLargeObjectMetaDatas.ContentType) == BinaryLargeObjectMetaDatas.ContentType && !string.IsNullOrEmpty(lazyFilePosting.ContentType))
                    {
                        ContentType = lazyFilePosting.ContentType;
                    }

                    if (OnAction(BinaryLargeObjectActionEventType.SavingHttpPostedFile, context, true, lazyFilePosting))
                    {
                        Save(context, lazyFilePosting.InputStream);
                        OnAction(BinaryLargeObjectActionEventType.SavedHttpPostedFile, context, true, lazyFilePosting);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Save a binary large object serializable message.
        /// </summary>
        /// <param name="message">The binary large object serializable message.</param>
        public virtual void Save(BinaryLargeObjectMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            GalreToContext context;
            // A named context is looked up by name; otherwise the blob's own configuration context
            // is used.
            if (!string.IsNullOrEmpty(message.ContextName))
            {
                context = GalreToContext.Get(message.ContextName);
            }
            else
            {
                context = ConfigurationContext;
            }
            if (!OnAction(BinaryLargeObjectActionEventType.SavingBinaryLargeObjectMessage, context, true, message))
            {
                return;
            }
            if (!string.IsNullOrEmpty(message.FileName) && (MetaDatasMask & BinaryLargeObjectMetaDatas.FileName) == BinaryLargeObjectMetaDatas.FileName)
            {
                FileName = message.FileName;
            }
            if ((MetaDatasMask & BinaryLargeObjectMetaDatas.Attributes) == BinaryLargeObjectMetaDatas.Attributes)
            {
                SetAttributes(message.Attributes);
            }
            if (!string.IsNullOrEmpty(message.ContentType) && (MetaDatasMask & BinaryLargeObjectMetaDatas.ContentType) == BinaryLargeObjectMetaDatas.ContentType)
            {
                SetContentType(message.ContentType);
            }
            if ((MetaDatasMask & BinaryLargeObjectMetaDatas.CreationTimeUtc) == BinaryLargeObjectMetaDatas.CreationTimeUtc)
            {
                SetCreationTimeUtc(message.CreationTimeUtc);
            }
            if ((MetaDatasMask & BinaryLargeObjectMetaDatas.LastAccessTimeUtc) == BinaryLargeObjectMetaDatas.LastAccessTimeUtc)
            {
                SetLastAccessTimeUtc(message.LastAccessTimeUtc);
            }
            if ((MetaDatasMask & BinaryLargeObjectMetaDatas.LastWriteTimeUtc) == BinaryLargeObjectMetaDatas.LastWriteTimeUtc)
            {
                SetLastWriteTimeUtc(message.LastWriteTimeUtc);
            }
            if ((MetaDatasMask & BinaryLargeObjectMetaDatas.Size) == BinaryLargeObjectMetaDatas.Size)
            {
                SetSize(message.Size);
            }
            // As in SavePostedFile, FileName changes only when the mask allows, so the delete
            // marker is seen only through that copy or the current name.
            if (FileName != null && FileName.IndexOf(DeleteFileName) >= 0)
            {
                Delete(context);
            }
            else
            {
                Save(context, message.Stream);
            }
            OnAction(BinaryLargeObjectActionEventType.SavedBinaryLargeObjectMessage, context, true, message);
        }

        /// <summary>
        /// Copies the file to a new buffer.
        /// </summary>
        public byte[] ToArray()
        {
            return ToArray(ConfigurationContext);
        }

        /// <summary>
        /// Copies the file to a new buffer.
        /// </summary>
        /// <param name="context">The context.</param>
        public byte[] ToArray(GalreToContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            // The whole content is buffered in memory before the copy is returned.
            using (ChunkedMemoryStream ms = new ChunkedMemoryStream())
            {
                Load(context, ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Computes the trace string.
        /// </summary>
        /// <returns>The trace string.</returns>            
        public string Trace()
        {
            StringBuilder sb = new StringBuilder();
            using (StringWriter strWriter = new StringWriter(sb, CultureInfo.CurrentCulture))
            {
                using (IndentedTextWriter writer = new IndentedTextWriter(strWriter))
                {
                    BaseTrace(writer);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Traces this instance.
        /// </summary>
        void ITraceable.Trace(IndentedTextWriter writer)
        {
            BaseTrace(writer);
        }

        /// <summary>
        /// Traces this instance.
        /// </summary>
        protected void BaseTrace(IndentedTextWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.Write("[");
            TraceContent(writer);
            writer.Write("]");
        }

        /// <summary>
        /// Traces the content.
        /// </summary>
        /// <param name="writer">The writer.</param>
        protected virtual void TraceContent(IndentedTextWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.Write("EntityClrFullTypeName=");
            writer.Write(EntityClrFullTypeName);
            writer.Write(",PropertyName=");
            writer.Write(PropertyName);
            writer.Write(",FileName=");
            writer.Write(FileName);
            writer.Write(",CreationTimeUtc=");
            writer.Write(CreationTimeUtc);
            writer.Write(",LastAccessTimeUtc=");
            writer.Write(LastAccessTimeUtc);
            writer.Write(",LastWriteTimeUtc=");
            writer.Write(LastWriteTimeUtc);
            writer.Write(",MetaDatasMask=");
            writer.Write(MetaDatasMask);
            writer.Write(",IsMetaDataLoaded=");
            writer.Write(IsMetaDataLoaded);
            writer.Write(",Attributes=");
            writer.Write(Attributes);

            writer.Write(",ContentType=");
            writer.Write(ContentType);

            writer.Write(",Size=");
            writer.Write(Size);

            writer.Write(",IdentifiersValues=[");
            if (_identifiersValues != null)
            {
                for (int i = 0; i < _identifiersValues.Count; i++)
                {
                    if (i > 0)
                    {
                        writer.Write(',');
                    }
                    writer.Write(_identifiersValues[i]);
                }
            }
            writer.Write(']');

            writer.Write(",IsCacheEnabled=");
            writer.Write(_isCacheEnabled);
            // CacheFilePath is read only when caching is enabled; reading it may compute and keep
            // the path.
            if (_isCacheEnabled)
            {
                writer.Write(",CacheFilePath=");
                writer.Write(CacheFilePath);
            }
        }

        /// <summary>
        /// Raises the <see cref="E:Streaming"/> event.
        /// </summary>
        /// <param name="e">The <see cref="CodeFluent.Runtime.BinaryServices.BinaryLargeObjectStreamingEventArgs"/> instance containing the event data.</param>
        protected virtual void OnStreaming(BinaryLargeObjectStreamingEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            if (Streaming == null)
            {
                return;
            }
            Streaming(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:Action"/> event.
        /// </summary>
        /// <param name="eventType">Type of the event.</param>
        /// <param name="context">The context.</param>
        /// <param name="isCancelable">If set to <c>true</c> is cancelable.</param>
        /// <param name="argument">The argument.</param>
        protected bool OnAction(BinaryLargeObjectActionEventType eventType, GalreToContext context, bool isCancelable, object argument)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            BinaryLargeObjectActionEventArgs e = new BinaryLargeObjectActionEventArgs(eventType, context, isCancelable, argument);
            OnAction(e);
            // Returns false only when a handler set Cancel; with no handlers every action
            // proceeds.
            return !e.Cancel;
        }

        /// <summary>
        /// Builds the HTTP handler URL.
        /// </summary>
        /// <param name="urlType">Type of the URL.</param>
        /// <returns>The URL.</returns>
        public string BuildHttpHandlerUrl(GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType urlType)
        {
            return BuildHttpHandlerUrl(null, urlType, null, null, -1, -1);
        }

        /// <summary>
        /// Builds the HTTP handler URL.
        /// </summary>
        /// <param name="handlerPath">The Http handler path (relative/virtual/net-web path) - example "~/myhandler.ashx".</param>
        /// <param name="urlType">Type of the URL.</param>
        /// <param name="notFoundUrl">The not found URL.</param>
        /// <param name="contentDisposition">The content disposition.</param>
        /// <param name="imageWidth">Width of the image.</param>
        /// <param name="imageHeight">Height of the image.</param>
        /// <returns>The URL.</returns>
        public virtual string BuildHttpHandlerUrl(string handlerPath, GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType urlType, string notFoundUrl, string contentDisposition, int imageWidth, int imageHeight)
        {
            // FileName is passed as the f parameter; no extension parameter is sent.
            return BuildUrl(handlerPath, urlType, EntityClrFullTypeName, PropertyName, FileName, null, notFoundUrl, ContentType, contentDisposition, imageWidth, imageHeight, 0, IdentifiersValues);
        }

        private string BuildHttpHandlerUrlFileExt(bool small, string ext)
        {
            return BuildUrl(null, small ? GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.FileExtensionSmall : GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.FileExtension, EntityClrFullTypeName, PropertyName, FileName, ext, null, ContentType, null, -1, -1, 0, IdentifiersValues);
        }

        private static string BuildUrl(string handlerPath, GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType urlType, string entityName, string propertyName, string fileName, string fileExtension, string notFoundUrl, string contentType, string contentDisposition, int imageWidth, int imageHeight, int options, params object[] identifiersValues)
        {
            if (identifiersValues == null)
            {
                throw new ArgumentNullException("identifiersValues");
            }
            // The default "blobhandler.ashx" is a relative URL and resolves against the page that
            // emits it.
            if (string.IsNullOrEmpty(handlerPath))
            {
                handlerPath = HandlerPath;
            }
            EditableUri uri = new EditableUri(handlerPath, UriKind.Relative);
            uri.Parameters[UrlTypeParameterName] = urlType;
            // Captcha URLs carry no entity or property parameters.
            if (urlType != GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.Captcha)
            {
                if (entityName != null)
                {
                    uri.Parameters[EntityNameParameterName] = entityName;
                }
                if (propertyName != null)
                {
                    uri.Parameters[PropertyNameParameterName] = propertyName;
                }
            }
            if (contentType != null)
            {
                uri.Parameters[ContentTypeParameterName] = contentType;
            }
            // "inline" is never written, so in that case the URL has no d parameter. A negative
            // width or height and zero options are likewise omitted.
            if (contentDisposition != null && contentDisposition != "inline")
            {
                uri.Parameters[ContentDispositionParameterName] = contentDisposition;
            }
            if (fileName != null)
            {
                uri.Parameters[FileNameParameterName] = fileName;
            }
            if (fileExtension != null)
            {
                uri.Parameters[FileExtensionParameterName] = fileExtension;
            }
            if (imageWidth >= 0)
            {
                uri.Parameters[ImageWidthParameterName] = imageWidth;
            }
            if (imageHeight >= 0)
            {
                uri.Parameters[ImageHeightParameterName] = imageHeight;
            }
            if (notFoundUrl != null)
            {
                uri.Parameters[NotFoundUrlParameterName] = notFoundUrl;
            }
            if (options != 0)
            {
                uri.Parameters[OptionsNameParameterName] = options;
            }
            // Identifiers are always added. BuildUrl throws when they are null, so a blob whose
            // IdentifiersValues was never set, or was cleared, cannot produce a handler URL.
            uri.Parameters[IdentifiersParameterName] = identifiersValues;
            return uri.ToString();
        }

        /// <summary>
        /// Raises the <see cref="E:Action"/> event.
        /// </summary>
        /// <param name="e">The <see cref="CodeFluent.Runtime.BinaryServices.BinaryLargeObjectActionEventArgs"/> instance containing the event data.</param>
        protected virtual void OnAction(BinaryLargeObjectActionEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }
            if (Action == null)
            {
                return;
            }
            Action(this, e);
        }

        /// <summary>
        /// Raises the <see cref="E:PropertyChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Copying the delegate first keeps an unsubscribe on another thread from causing a
            // null invocation between the check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Determines whether the file is of specified type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns><c>true</c> if the file is of specified type; otherwise, <c>false</c> or <c>null</c> if cannot be identified.</returns>
        public virtual bool? IsOfType(PerceivedType type)
        {
            // check for extension
            if (FileName != null)
            {
                // The file name decides whenever its perceived type is known, even if ContentType
                // disagrees; ContentType is only the fallback. Example: PerceivedType.Image
                // matches a content type starting with "image/".
                Perceived perceived = Perceived.GetPerceivedType(FileName);
                if (perceived != null)
                {
                    return perceived.PerceivedType == type;
                }
            }
            // check content-type
            if (ContentType != null)
            {
                return ContentType.StartsWith(type.ToString().ToLowerInvariant() + "/", StringComparison.OrdinalIgnoreCase);
            }
            // Null means neither the name nor the content type could decide.
            return null;
        }

        /// <summary>
        /// Determines whether the file is of specified extension.
        /// </summary>
        /// <param name="exts">The list of extensions (including the dot).</param>
        /// <param name="contentTypes">The list of content types.</param>
        /// <returns><c>true</c> if the file is valid; otherwise, <c>false</c>.</returns>
        public virtual bool IsOfType(string[] exts, string[] contentTypes)
        {
            // Extensions include the dot (".jpg") and compare case-insensitively. A match in
            // either list is enough.
            if (!string.IsNullOrEmpty(FileExtension) && exts != null)
            {
                foreach (string ext in exts)
                {
                    if (string.Compare(ext, FileExtension, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return true;
                    }
                }
            }
            if (!string.IsNullOrEmpty(ContentType) && contentTypes != null)
            {
                foreach (string contentType in contentTypes)
                {
                    if (string.Compare(contentType, ContentType, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Makes a string that identify the blob for display purpose.
        /// </summary>
        /// <param name="format">
        /// The format.
        /// </param>
        /// <param name="formatProvider">
        /// The format provider.
        /// </param>
        /// <returns>
        /// The string value of the current instance as specified by <paramref name="format"/> and <paramref name="formatProvider"/>. For example, valid values for <paramref name="format"/> include "UrlRaw" and "HtmlThumb".
        /// </returns>
        public virtual string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
            {
                // A null or empty format yields the default object string (the type name).
                return base.ToString();
            }
            // Format names compare case-insensitively. Unknown formats fall through to
            // ConvertUtilities.Format at the end.
            if (string.Compare(format, UrlPropertiesFormat, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return NameValueCollectionCollection.ToString(new NameValueCollectionCollection
                {
                    {"IdentifiersValues", GalreToPersistence.SerializeEntityKey(IdentifiersValues)},
                    {"EntityClrFullTypeName", EntityClrFullTypeName},
                    {"PropertyName", PropertyName},
                    {"FileName", FileName},
                    {"ContentType", ContentType},
                    {"Size", Size}
                }.ToDictionary());
            }
            if (string.Compare(format, "HtmlThumb", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return @"<img class=""cf-blob"" src=""" + BuildHttpHandlerUrl(GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.Thumbnail) + @""" border=""0"" onclick=""window.location.href=&quot;" + BuildHttpHandlerUrl(GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.Image) + @"&quot;"" />";
            }
            if (string.Compare(format, "HtmlThumbBlank", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return @"<img class=""cf-blob"" src=""" + BuildHttpHandlerUrl(GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.Thumbnail) + @""" border=""0"" onclick=""window.open(&quot;" + BuildHttpHandlerUrl(GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.Image) + @"&quot;, &quot;_blank&quot;);"" />";
            }
            if (string.Compare(format, "HtmlImage", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return @"<img class=""cf-blob"" src=""" + BuildHttpHandlerUrl(GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.Image) + @""" border=""0"" />";
            }
            if (string.Compare(format, "UrlExt", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return BuildHttpHandlerUrl(GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.FileExtension);
            }
            if (string.Compare(format, "UrlSmallExt", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return BuildHttpHandlerUrl(GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.FileExtensionSmall);
            }
            if (string.Compare(format, "UrlImage", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return BuildHttpHandlerUrl(GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.Image);
            }
            if (string.Compare(format, "UrlRaw", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return BuildHttpHandlerUrl(GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.Raw);
            }
            if (string.Compare(format, "UrlThumb", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return BuildHttpHandlerUrl(GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.Thumbnail);
            }
            if (string.Compare(format, "Hexa", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Loads the entire content into memory before hex-encoding it.
                return ConvertUtilities.ToHexa(ToArray());
            }
            if (string.Compare(format, "HtmlAutoThumb", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // Images get the thumbnail URL. Anything else, including content of undeterminable
                // type, gets the file-extension URL, falling back to the thumbnail when no
                // extension is found. Both variants open the Image URL on click.
                string ext = GetHtmlThumbExt();
                if (ext == null)
                {
                    return @"<img class=""cf-blob"" src=""" + BuildHttpHandlerUrl(GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.Thumbnail) + @""" border=""0"" onclick=""window.location.href=&quot;" + BuildHttpHandlerUrl(GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.Image) + @"&quot;"" />";
                }
                else
                {
                    return @"<img class=""cf-blob"" src=""" + BuildHttpHandlerUrlFileExt(false, ext) + @""" border=""0"" onclick=""window.location.href=&quot;" + BuildHttpHandlerUrl(GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.Image) + @"&quot;"" />";
                }
            }
            if (string.Compare(format, "HtmlAutoThumbBlank", StringComparison.OrdinalIgnoreCase) == 0)
            {
                string ext = GetHtmlThumbExt();
                if (ext == null)
                {
                    return @"<img class=""cf-blob"" src=""" + BuildHttpHandlerUrl(GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.Thumbnail) + @""" border=""0"" onclick=""window.open(&quot;" + BuildHttpHandlerUrl(GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.Image) + @"&quot;, &quot;_blank&quot;);"" />";
                }
                else
                {
                    return @"<img class=""cf-blob"" src=""" + BuildHttpHandlerUrlFileExt(false, ext) + @""" border=""0"" onclick=""window.open(&quot;" + BuildHttpHandlerUrl(GalreTo.Runtime.Web.UI.WebControls.BinaryLargeObjectUrlType.Image) + @"&quot;, &quot;_blank&quot;);"" />";
                }
            }
            return GalreTo.Runtime.Utilities.ConvertUtilities.Format(this, format, formatProvider);
        }

        /// <summary>
        /// Gets the file extension.
        /// </summary>
        /// <returns>The file extension.</returns>
        public virtual string GetExtension()
        {
            // Fallback chain: the file name's extension, then ContentType.GetRegistryExtension for
            // the content type, then the cache file path's extension. Empty results are skipped.
            string ext = null;
            if (FileName != null)
            {
                ext = Path.GetExtension(FileName);
                if (!string.IsNullOrEmpty(ext))
                {
                    return ext;
                }
            }
            if (!string.IsNullOrEmpty(ContentType))
            {
                ext = GalreTo.Runtime.Utilities.ContentType.GetRegistryExtension(ContentType);
                if (!string.IsNullOrEmpty(ext))
                {
                    return ext;
                }
            }
            if (!string.IsNullOrEmpty(CacheFilePath))
            {
                ext = Path.GetExtension(CacheFilePath);
                if (!string.IsNullOrEmpty(ext))
                {
                    return ext;
                }
            }
            return null;
        }

        /// <summary>
        /// Null for images selects the thumbnail. For non-images or undeterminable types,
        /// GetExtension decides, and it may itself return null.
        /// </summary>
        private string GetHtmlThumbExt()
        {
            bool? isImage = IsOfType(PerceivedType.Image);
            if (isImage == true)
            {
                return null;
            }
            return GetExtension();
        }

        /// <summary>
        /// Adapter that lets Load write binary content straight into RTF text as hexadecimal. Only
        /// Write and Flush work; Length, Position, Read, Seek and SetLength all throw
        /// NotSupportedException.
        /// </summary>
        internal class TextWriterHexaStream : System.IO.Stream
        {
            private readonly TextWriter _writer;

            public TextWriterHexaStream(TextWriter writer)
            {
                _writer = writer;
            }

            public override bool CanRead
            {
                get { return false; }
            }

            public override bool CanSeek
            {
                get { return false; }
            }

            public override bool CanWrite
            {
                get { return true; }
            }

            public override void Flush()
            {
                _writer.Flush();
            }

            public override long Length
            {
                get { throw new NotSupportedException(); }
            }

            public override long Position
            {
                get
                {
                    throw new NotSupportedException();
                }
                set
                {
                    throw new NotSupportedException();
                }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            /// <summary>
            /// Each byte becomes two lowercase hex digits, so the text output is twice the byte
            /// count. For example, 0x0A becomes "0a" and 255 becomes "ff", the hexadecimal form RTF
            /// picture data uses.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count)
            {
                for (int i = 0; i < count; i++)
                {
                    _writer.Write(buffer[offset + i].ToString("x2"));
                }
            }
        }

        /// <summary>
        /// Debug trace.
        /// </summary>
        /// <param name="value">The value.</param>
        [Conditional("DEBUG")]
        internal static void DebugTrace(object value)
        {
            TraceRangeCollection.Current.Trace(GalreTo.Runtime.Diagnostics.TraceLevel.BinaryLargeObject, value);
        }

        #region IBinarySerialize Members
        /// <summary>
        /// IBinarySerialize entry point. Bytes are pumped in 65536-byte chunks into
        /// GetOutputStream, so nothing is stored until the using block disposes that stream. An
        /// empty reader still triggers a save of zero bytes.
        /// </summary>
        void IBinarySerialize.Read(BinaryReader reader)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            byte[] buffer = new byte[65536];

            using (Stream output = GetOutputStream())
            {
                int readed;
                do
                {
                    readed = reader.Read(buffer, 0, buffer.Length);
                    if (readed > 0)
                    {
                        output.Write(buffer, 0, readed);
                    }
                } while (readed > 0);
            }
        }

        /// <summary>
        /// Streams the whole blob (range 0 to long.MaxValue) into the writer in 65536-byte chunks
        /// with no length prefix. The matching Read consumes the reader until it returns 0.
        /// </summary>
        void IBinarySerialize.Write(BinaryWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            byte[] buffer = new byte[65536];
            using (Stream stream = GetInputStream())
            {
                int readed;
                do
                {
                    readed = stream.Read(buffer, 0, buffer.Length);
                    if (readed > 0)
                    {
                        writer.Write(buffer, 0, readed);
                    }
                } while (readed > 0);
            }
        }
        #endregion
    }
}
