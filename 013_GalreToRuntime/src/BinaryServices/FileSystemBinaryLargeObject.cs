/*
 * Stores blob content as plain files in a folder tree, with its meta data in a sibling text file
 * whose name ends in ".meta". The configuration class fixes the root folder once, when it is
 * built, from the XML attribute or a default under the temporary path. The blob class looks that
 * root up again on each call through its entity's configuration. All file paths come from
 * GetStoreFilePath, so a blob needs identifier values before it can be loaded, saved or deleted.
 * Most operations raise a cancellable "before" event and then an "after" event; the data-reader
 * persistence hooks throw instead of running.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Xml;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.BinaryServices
{
    /// <summary>
    /// Represents the configuration of binary large objects stored as files in a folder.
    /// </summary>
    /// <remarks>
    /// The folder is given by the <c>fileSystemRootPath</c> attribute of the binary services element (environment variables are expanded);
    /// it defaults to a folder under the temporary path.
    /// </remarks>
    public class FileSystemBinaryServicesEntityConfiguration : BinaryServicesEntityConfiguration
    {
        /// <summary>The default sub folder of the temporary path.</summary>
        public const string DefaultRootSubDirectory = "GTBlobStore";

        /// <summary>Initializes a new instance of the <see cref="FileSystemBinaryServicesEntityConfiguration"/> class.</summary>
        public FileSystemBinaryServicesEntityConfiguration(GalreToContext context, string entityFullTypeName)
            : base(context, entityFullTypeName)
        {
        }

        /// <inheritdoc/>
        protected override void Construct(GalreToContext context, string entityFullTypeName, XmlElement element)
        {
            // The base construction runs first, then the blob type name is overwritten, so this
            // configuration always creates FileSystemBinaryLargeObject instances.
            base.Construct(context, entityFullTypeName, element);
            BinaryLargeObjectTypeName = typeof(FileSystemBinaryLargeObject).AssemblyQualifiedName;

            // The entity's element is searched first and the global binary services element is
            // passed as the fallback source; when neither gives a value, root is null and the
            // temporary-path default below applies.
            string root = ConvertUtilities.Nullify(GetXmlAttribute<string>("fileSystemRootPath", null, element, context.Configuration.BinaryServices.Element), true);
            if (root == null)
            {
                root = Path.Combine(Path.GetTempPath(), DefaultRootSubDirectory);
            }
            // Environment variables are expanded first, then GetFullPath makes a relative result
            // absolute against the current directory.
            RootPath = Path.GetFullPath(ConvertUtilities.ExpandEnvironmentVariables(root));
        }

        /// <summary>Gets the folder that holds the files.</summary>
        public virtual string RootPath { get; protected set; }
    }

    /// <summary>
    /// Represents a binary large object stored as a file, with its meta datas in a sibling ".meta" file.
    /// </summary>
    public class FileSystemBinaryLargeObject : BinaryLargeObject
    {
        /// <summary>The extension of meta data files.</summary>
        public const string MetaDataExtension = ".meta";

        /// <summary>Initializes a new instance of the <see cref="FileSystemBinaryLargeObject"/> class.</summary>
        public FileSystemBinaryLargeObject(GalreToContext context, IGalreToEntity entity)
            : base(context, entity)
        {
        }

        /// <summary>Gets the root folder of the configuration.</summary>
        protected virtual string RootPath
        {
            get
            {
                // The cast yields null when the entity has no configuration of this file-system
                // type, and the same temporary-path default as the configuration class is used
                // instead.
                FileSystemBinaryServicesEntityConfiguration config = ConfigurationContext.Configuration.BinaryServices.GetEntityConfiguration(EntityClrFullTypeName) as FileSystemBinaryServicesEntityConfiguration;
                if (config != null)
                    return config.RootPath;

                return Path.Combine(Path.GetTempPath(), FileSystemBinaryServicesEntityConfiguration.DefaultRootSubDirectory);
            }
        }

        /// <summary>
        /// Gets the path of the file that holds the content: root\entity type\property\key.
        /// </summary>
        public virtual string GetStoreFilePath()
        {
            // For entity type "Shop.Product", property "Photo" and identifiers {42}, the path is
            // root\Shop.Product\Photo\ followed by the key built from 42. Each segment is passed
            // through PathToValidFileName, and a null type or property name becomes "_".
            object[] ids = IdentifiersValues;
            if (ids == null || ids.Length == 0)
                throw new GalreToRuntimeException(Resources.SR.GetString("blobNoIdentifiers"));

            return Path.Combine(RootPath,
                IOUtilities.PathToValidFileName(EntityClrFullTypeName ?? "_"),
                IOUtilities.PathToValidFileName(PropertyName ?? "_"),
                IOUtilities.PathToValidFileName(GalreToPersistence.BuildEntityKey(ids)));
        }

        /// <inheritdoc/>
        protected override IDataReader PersistenceDelete(GalreToContext context)
        {
            // The public Delete, Load and Save overrides below work on files directly, so these
            // data-reader hooks throw.
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        protected override IDataReader PersistenceLoad(GalreToContext context, Stream[] outputStreams)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        protected override IDataReader PersistenceSave(GalreToContext context, Stream inputStream, Stream[] outputStreams)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc/>
        public override void LoadMetaData(IDataReader reader)
        {
        }

        /// <inheritdoc/>
        public override void Delete(GalreToContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // A false result from the Deleting handlers cancels the delete before any file is
            // touched.
            if (!OnAction(BinaryLargeObjectActionEventType.Deleting, context, true, null))
                return;

            string path = GetStoreFilePath();
            // The content file, its meta file and the cached copy are removed in that order.
            IOUtilities.PathDelete(path);
            IOUtilities.PathDelete(path + MetaDataExtension);
            DeleteCacheFile();
            OnAction(BinaryLargeObjectActionEventType.Deleted, context, false, null);
        }

        /// <inheritdoc/>
        public override void Load(GalreToContext context, Stream outputStream)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (outputStream == null)
                throw new ArgumentNullException("outputStream");

            // If a BeforeLoad handler returns false, nothing is written to the output stream.
            if (!OnAction(BinaryLargeObjectActionEventType.BeforeLoad, context, true, outputStream))
                return;

            // Meta data is read without refresh, so a blob already marked loaded keeps its current
            // properties.
            LoadMetaData(context, false);
            string path = GetStoreFilePath();
            // A missing content file writes nothing to the output, but AfterLoad is still raised.
            if (File.Exists(path))
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The size is reset to the number of bytes actually copied, replacing the
                    // value read from the meta file.
                    SetSize(BinaryServicesConfiguration.Copy(stream, outputStream, context.Configuration.BinaryServices.ChunkSize));
                }
            }
            OnAction(BinaryLargeObjectActionEventType.AfterLoad, context, false, outputStream);
        }

        /// <inheritdoc/>
        public override void LoadCache(GalreToContext context, bool refresh, bool deleteIfEmpty)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // A cache path must be assigned before this call.
            if (CacheFilePath == null)
                throw new InvalidOperationException();

            if (!OnAction(BinaryLargeObjectActionEventType.BeforeLoadCache, context, true, new object[] { refresh, deleteIfEmpty }))
                return;

            FileInfo info = new FileInfo(CacheFilePath);
            // A non-empty cache file is reused as is unless refresh is true.
            if (info.Exists && info.Length > 0 && !refresh)
                return;

            string path = GetStoreFilePath();
            // With a missing or empty store file, the cache is deleted only when deleteIfEmpty is
            // true; otherwise any old cache stays. In both cases AfterLoadCache is not raised.
            if (!File.Exists(path) || new FileInfo(path).Length == 0)
            {
                if (deleteIfEmpty)
                {
                    IOUtilities.PathDelete(CacheFilePath);
                }
                return;
            }

            IOUtilities.PathCreateDirectory(CacheFilePath);
            IOUtilities.PathUnprotect(CacheFilePath);
            // The copy overwrites any existing cache file.
            File.Copy(path, CacheFilePath, true);
            OnAction(BinaryLargeObjectActionEventType.AfterLoadCache, context, false, new object[] { refresh, deleteIfEmpty });
        }

        /// <inheritdoc/>
        public override Stream GetInputStream(GalreToContext context, long rangeStart, long rangeEnd)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            LoadMetaData(context, false);
            // FileMode.Open throws if the content file does not exist. The caller owns the
            // returned stream and must dispose it.
            Stream stream = new FileStream(GetStoreFilePath(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            if (!Server.IsRange(rangeStart, rangeEnd))
                return stream;

            // When a range is given, the file stream is wrapped so that only that range is read.
            return new RangeStream(stream, rangeStart, rangeEnd);
        }

        /// <inheritdoc/>
        public override void LoadMetaData(GalreToContext context, bool refresh)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // Once meta data is loaded, the file is not read again unless refresh is true.
            if (IsMetaDataLoaded && !refresh)
                return;

            string path = GetStoreFilePath() + MetaDataExtension;
            // This return comes before the LoadingMetadata event and does not mark the meta data
            // as loaded, so every later call checks for the file again.
            if (!File.Exists(path))
                return;

            if (!OnAction(BinaryLargeObjectActionEventType.LoadingMetadata, context, true, null))
                return;

            // Keys missing from the file take defaults: a size of 0, Normal attributes and
            // DefaultDateTime for the times. Times are stored as ticks and rebuilt with the UTC
            // kind, matching what SaveMetaData writes.
            NameValueCollectionCollection values = new NameValueCollectionCollection(File.ReadAllText(path));
            FileName = values.GetValue("FileName", (string)null).Nullify(false);
            SetContentType(values.GetValue("ContentType", (string)null).Nullify(false));
            SetSize(values.GetValue("Size", 0L));
            SetAttributes(values.GetValue("Attributes", FileAttributes.Normal));
            SetLastWriteTimeUtc(new DateTime(values.GetValue("LastWriteTimeUtc", DefaultDateTime.Ticks), DateTimeKind.Utc));
            SetLastAccessTimeUtc(new DateTime(values.GetValue("LastAccessTimeUtc", DefaultDateTime.Ticks), DateTimeKind.Utc));
            SetCreationTimeUtc(new DateTime(values.GetValue("CreationTimeUtc", DefaultDateTime.Ticks), DateTimeKind.Utc));
            SetMetaDataLoaded(true);
            OnAction(BinaryLargeObjectActionEventType.LoadedMetadata, context, false, null);
        }

        /// <inheritdoc/>
        public override void SaveMetaData(GalreToContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (!OnAction(BinaryLargeObjectActionEventType.SavingMetadata, context, true, null))
                return;

            string path = GetStoreFilePath() + MetaDataExtension;
            // The folder for the meta file is prepared before writing, as the content and cache
            // writes do for their own files.
            IOUtilities.PathCreateDirectory(path);
            NameValueCollectionCollection values = new NameValueCollectionCollection
            {
                { "FileName", FileName },
                { "ContentType", ContentType },
                { "Size", Size },
                { "Attributes", (int)Attributes },
                { "LastWriteTimeUtc", LastWriteTimeUtc.Ticks },
                { "LastAccessTimeUtc", LastAccessTimeUtc.Ticks },
                { "CreationTimeUtc", CreationTimeUtc.Ticks },
            };
            // The whole meta file is rewritten on every save. Attributes are stored as an integer
            // and times as tick counts.
            File.WriteAllText(path, values.ToString());
            OnAction(BinaryLargeObjectActionEventType.SavedMetadata, context, false, null);
        }

        /// <inheritdoc/>
        protected override void ProtectedSave(GalreToContext context, Stream inputStream, BinaryLargeObjectSaveOptions options)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (inputStream == null)
                throw new ArgumentNullException("inputStream");

            if (!OnAction(BinaryLargeObjectActionEventType.BeforeSave, context, true, inputStream))
                return;

            // The entity is saved only when an entity exists and the options contain SaveEntity.
            // This happens before the store path is computed, so the path uses the identifier
            // values as they stand after that save.
            if (Entity != null && (options & BinaryLargeObjectSaveOptions.SaveEntity) == BinaryLargeObjectSaveOptions.SaveEntity)
            {
                Entity.Save();
            }

            string path = GetStoreFilePath();
            IOUtilities.PathCreateDirectory(path);
            IOUtilities.PathUnprotect(path);
            // The write is retried on sharing violations, using the configured retry count and
            // wait time. FileMode.Create truncates an existing file, and FileShare.Read lets
            // readers open the file while it is written.
            IOUtilities.WrapSharingViolations(() =>
            {
                using (FileStream output = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    SetSize(BinaryServicesConfiguration.Copy(inputStream, output, context.Configuration.BinaryServices.ChunkSize));
                }
            }, context.Configuration.BinaryServices.RetryCountOnSharingViolation, context.Configuration.BinaryServices.WaitTimeOnSharingViolation);

            DateTime now = DateTime.UtcNow;
            // Times are set only while they still hold the default, so a resave keeps the existing
            // creation and last write times.
            if (LastWriteTimeUtc == DefaultDateTime)
            {
                SetLastWriteTimeUtc(now);
            }
            if (CreationTimeUtc == DefaultDateTime)
            {
                SetCreationTimeUtc(now);
            }
            // The content type is derived from the file name only when none has been set.
            if (ContentType == null && FileName != null)
            {
                SetContentType(context.Configuration.BinaryServices.GetContentType(FileName));
            }
            // SaveMetaData raises its own cancellable events. If that save is cancelled, the
            // content file is already written and AfterSave is still raised.
            SaveMetaData(context);
            OnAction(BinaryLargeObjectActionEventType.AfterSave, context, false, inputStream);
        }
    }
}
