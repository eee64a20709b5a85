using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.BinaryServices
{
    /// <summary>
    /// Represents a binary large object owned by an entity property and stored by the persistence layer.
    /// </summary>
    /// <remarks>
    /// The content is read and written through the stored procedures <c>LoadBlob&lt;Property&gt;</c>, <c>SaveBlob&lt;Property&gt;</c>
    /// and <c>DeleteBlob&lt;Property&gt;</c> of the entity schema, with the entity identifiers as parameters.
    /// Derived classes store the content elsewhere by overriding the <c>Persistence*</c> methods or the public operations.
    /// </remarks>
    [DebuggerDisplay("FileName={FileName}, Size={Size}, LastWrite={LastWriteTimeUtc}")]
    public class BinaryLargeObject : BaseBinaryLargeObject
    {
        /// <summary>The name of the reader column holding the content.</summary>
        public const string DataColumnName = "Data";

        private readonly IGalreToEntity _entity;

        /// <summary>
        /// Initializes a new instance of the <see cref="BinaryLargeObject"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="entity">The entity that owns the object. May be null.</param>
        public BinaryLargeObject(GalreToContext context, IGalreToEntity entity)
            : base(context)
        {
            _entity = entity;
        }

        /// <summary>Gets the entity that owns this object.</summary>
        public IGalreToEntity Entity
        {
            get { return _entity; }
        }

        /// <inheritdoc/>
        protected override string GetEntityClrFullTypeName()
        {
            return _entity != null ? _entity.GetType().FullName : null;
        }

        /// <inheritdoc/>
        protected override string GetPropertyName()
        {
            return null;
        }

        /// <summary>Gets the schema of the stored procedures: the entity type name.</summary>
        protected virtual string ProcedureSchema
        {
            get
            {
                string name = EntityClrFullTypeName;
                if (name == null)
                    return null;

                int pos = name.LastIndexOf('.');
                return pos < 0 ? name : name.Substring(pos + 1);
            }
        }

        /// <summary>
        /// Creates a stored procedure command with the identifiers as parameters.
        /// </summary>
        protected virtual GalreToPersistence CreateCommand(GalreToContext context, string procedureName)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            GalreToPersistence persistence = context.Persistence;
            persistence.CreateStoredProcedureCommand(ProcedureSchema, null, null, procedureName + PropertyName);
            object[] ids = IdentifiersValues;
            if (ids != null)
            {
                for (int i = 0; i < ids.Length; i++)
                {
                    persistence.AddParameterObject("@Id" + (i == 0 ? string.Empty : i.ToString(System.Globalization.CultureInfo.InvariantCulture)), ids[i]);
                }
            }
            return persistence;
        }

        /// <summary>
        /// Deletes the stored content. Returns the reader of the procedure result.
        /// </summary>
        protected virtual IDataReader PersistenceDelete(GalreToContext context)
        {
            return CreateCommand(context, "DeleteBlob").ExecuteReader();
        }

        /// <summary>
        /// Loads the stored record; when output streams are given, the reader's first row holds the content. Returns the reader.
        /// </summary>
        protected virtual IDataReader PersistenceLoad(GalreToContext context, Stream[] outputStreams)
        {
            return CreateCommand(context, "LoadBlob").ExecuteReader(outputStreams != null ? CommandBehavior.SequentialAccess : CommandBehavior.Default);
        }

        /// <summary>
        /// Saves the content and the meta datas. A null input stream saves only the meta datas. Returns the reader of the procedure result.
        /// </summary>
        protected virtual IDataReader PersistenceSave(GalreToContext context, Stream inputStream, Stream[] outputStreams)
        {
            GalreToPersistence persistence = CreateCommand(context, "SaveBlob");
            if (inputStream != null)
            {
                using (ChunkedMemoryStream ms = new ChunkedMemoryStream())
                {
                    BinaryServicesConfiguration.Copy(inputStream, outputStreams == null ? new Stream[] { ms } : Append(outputStreams, ms), context.Configuration.BinaryServices.ChunkSize);
                    SetSize(ms.Length);
                    persistence.AddParameterObject("@" + DataColumnName, ms.ToArray());
                }
            }
            persistence.AddParameterObject("@FileName", FileName);
            persistence.AddParameterObject("@ContentType", ContentType);
            persistence.AddParameterObject("@Attributes", (int)Attributes);
            persistence.AddParameterObject("@Size", Size);
            persistence.AddParameterObject("@LastWriteTimeUtc", LastWriteTimeUtc);
            persistence.AddParameterObject("@LastAccessTimeUtc", LastAccessTimeUtc);
            persistence.AddParameterObject("@CreationTimeUtc", CreationTimeUtc);
            return persistence.ExecuteReader();
        }

        private static Stream[] Append(Stream[] streams, Stream stream)
        {
            Stream[] all = new Stream[streams.Length + 1];
            streams.CopyTo(all, 0);
            all[streams.Length] = stream;
            return all;
        }

        /// <summary>
        /// Reads the meta datas from the current record of a reader.
        /// </summary>
        public virtual void LoadMetaData(IDataReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            if ((MetaDatasMask & BinaryLargeObjectMetaDatas.FileName) != 0)
            {
                FileName = GalreToPersistence.GetReaderValue(reader, "FileName", (string)null);
            }
            if ((MetaDatasMask & BinaryLargeObjectMetaDatas.ContentType) != 0)
            {
                SetContentType(GalreToPersistence.GetReaderValue(reader, "ContentType", (string)null));
            }
            if ((MetaDatasMask & BinaryLargeObjectMetaDatas.Attributes) != 0)
            {
                SetAttributes((FileAttributes)GalreToPersistence.GetReaderValue(reader, "Attributes", 0));
            }
            if ((MetaDatasMask & BinaryLargeObjectMetaDatas.Length) != 0)
            {
                SetSize(GalreToPersistence.GetReaderValue(reader, "Size", 0L));
            }
            if ((MetaDatasMask & BinaryLargeObjectMetaDatas.LastWriteTimeUtc) != 0)
            {
                SetLastWriteTimeUtc(GalreToPersistence.GetReaderValue(reader, "LastWriteTimeUtc", DefaultDateTime));
            }
            if ((MetaDatasMask & BinaryLargeObjectMetaDatas.LastAccessTimeUtc) != 0)
            {
                SetLastAccessTimeUtc(GalreToPersistence.GetReaderValue(reader, "LastAccessTimeUtc", DefaultDateTime));
            }
            if ((MetaDatasMask & BinaryLargeObjectMetaDatas.CreationTimeUtc) != 0)
            {
                SetCreationTimeUtc(GalreToPersistence.GetReaderValue(reader, "CreationTimeUtc", DefaultDateTime));
            }
            SetMetaDataLoaded(true);
        }

        /// <summary>
        /// Copies the content column of the current record into streams.
        /// </summary>
        protected virtual long ReadContent(IDataReader reader, Stream[] outputStreams)
        {
            int ordinal = reader.GetOrdinal(DataColumnName);
            if (reader.IsDBNull(ordinal))
                return 0;

            byte[] buffer = new byte[ConfigurationContext.Configuration.BinaryServices.ChunkSize];
            long offset = 0;
            long read;
            while ((read = reader.GetBytes(ordinal, offset, buffer, 0, buffer.Length)) > 0)
            {
                foreach (Stream stream in outputStreams)
                {
                    stream.Write(buffer, 0, (int)read);
                }
                offset += read;
            }
            return offset;
        }

        /// <inheritdoc/>
        public override void Delete(GalreToContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (!OnAction(BinaryLargeObjectActionEventType.Deleting, context, true, null))
                return;

            using (IDataReader reader = PersistenceDelete(context))
            {
            }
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

            if (!OnAction(BinaryLargeObjectActionEventType.BeforeLoad, context, true, outputStream))
                return;

            if (IsCacheEnabled && CacheFilePath != null)
            {
                LoadCache(context, false, false);
                if (File.Exists(CacheFilePath))
                {
                    using (FileStream stream = new FileStream(CacheFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        SetSize(BinaryServicesConfiguration.Copy(stream, outputStream, ConfigurationContext.Configuration.BinaryServices.ChunkSize));
                    }
                }
            }
            else
            {
                using (IDataReader reader = PersistenceLoad(context, new[] { outputStream }))
                {
                    if (reader.Read())
                    {
                        LoadMetaData(reader);
                        SetSize(ReadContent(reader, new[] { outputStream }));
                    }
                }
            }
            OnAction(BinaryLargeObjectActionEventType.AfterLoad, context, false, outputStream);
        }

        /// <inheritdoc/>
        public override void LoadCache(GalreToContext context, bool refresh, bool deleteIfEmpty)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (CacheFilePath == null)
                throw new InvalidOperationException();

            if (!OnAction(BinaryLargeObjectActionEventType.BeforeLoadCache, context, true, new object[] { refresh, deleteIfEmpty }))
                return;

            FileInfo info = new FileInfo(CacheFilePath);
            if (info.Exists && info.Length > 0 && !refresh)
                return;

            IOUtilities.PathCreateDirectory(CacheFilePath);
            IOUtilities.PathUnprotect(CacheFilePath);
            IOUtilities.WrapSharingViolations(() =>
            {
                using (FileStream output = new FileStream(CacheFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    using (IDataReader reader = PersistenceLoad(context, new Stream[] { output }))
                    {
                        if (reader.Read())
                        {
                            LoadMetaData(reader);
                            ReadContent(reader, new Stream[] { output });
                        }
                    }
                }
            }, context.Configuration.BinaryServices.RetryCountOnSharingViolation, context.Configuration.BinaryServices.WaitTimeOnSharingViolation);

            info.Refresh();
            if (info.Exists && info.Length == 0 && deleteIfEmpty)
            {
                info.Delete();
                return;
            }
            if (info.Exists && LastWriteTimeUtc != DefaultDateTime)
            {
                File.SetLastWriteTimeUtc(CacheFilePath, LastWriteTimeUtc);
            }
            OnAction(BinaryLargeObjectActionEventType.AfterLoadCache, context, false, new object[] { refresh, deleteIfEmpty });
        }

        /// <inheritdoc/>
        public override Stream GetInputStream(GalreToContext context, long rangeStart, long rangeEnd)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            Stream stream;
            if (IsCacheEnabled && CacheFilePath != null)
            {
                LoadCache(context, false, false);
                stream = new FileStream(CacheFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            }
            else
            {
                ChunkedMemoryStream ms = new ChunkedMemoryStream();
                Load(context, ms);
                ms.Position = 0;
                stream = ms;
            }

            if (!Server.IsRange(rangeStart, rangeEnd))
                return stream;

            return new RangeStream(stream, rangeStart, rangeEnd);
        }

        /// <summary>
        /// Gets a stream that saves what is written to it when it is closed.
        /// </summary>
        public virtual Stream GetOutputStream(GalreToContext context, BinaryLargeObjectSaveOptions options)
        {
            return GetOutputStream(context);
        }

        /// <inheritdoc/>
        public override void LoadMetaData(GalreToContext context, bool refresh)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (IsMetaDataLoaded && !refresh)
                return;

            if (!OnAction(BinaryLargeObjectActionEventType.LoadingMetadata, context, true, null))
                return;

            using (IDataReader reader = PersistenceLoad(context, null))
            {
                if (reader.Read())
                {
                    LoadMetaData(reader);
                }
            }
            OnAction(BinaryLargeObjectActionEventType.LoadedMetadata, context, false, null);
        }

        /// <inheritdoc/>
        public override void SaveMetaData(GalreToContext context)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (!OnAction(BinaryLargeObjectActionEventType.SavingMetadata, context, true, null))
                return;

            using (IDataReader reader = PersistenceSave(context, null, null))
            {
            }
            OnAction(BinaryLargeObjectActionEventType.SavedMetadata, context, false, null);
        }

        /// <inheritdoc/>
        public override void Save(GalreToContext context, Stream inputStream)
        {
            ProtectedSave(context, inputStream, BinaryLargeObjectSaveOptions.SaveCache);
        }

        /// <summary>
        /// Saves the content: the owner entity first when asked, then the content, then the cache file when asked.
        /// </summary>
        protected virtual void ProtectedSave(GalreToContext context, Stream inputStream, BinaryLargeObjectSaveOptions options)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            if (inputStream == null)
                throw new ArgumentNullException("inputStream");

            if (!OnAction(BinaryLargeObjectActionEventType.BeforeSave, context, true, inputStream))
                return;

            if (Entity != null && (options & BinaryLargeObjectSaveOptions.SaveEntity) == BinaryLargeObjectSaveOptions.SaveEntity)
            {
                Entity.Save();
            }

            FileStream cache = null;
            try
            {
                if (IsCacheEnabled && CacheFilePath != null && (options & BinaryLargeObjectSaveOptions.SaveCache) == BinaryLargeObjectSaveOptions.SaveCache)
                {
                    IOUtilities.PathCreateDirectory(CacheFilePath);
                    IOUtilities.PathUnprotect(CacheFilePath);
                    cache = new FileStream(CacheFilePath, FileMode.Create, FileAccess.Write, FileShare.Read);
                }

                using (IDataReader reader = PersistenceSave(context, inputStream, cache != null ? new Stream[] { cache } : null))
                {
                }
            }
            finally
            {
                if (cache != null)
                {
                    cache.Dispose();
                }
            }
            OnAction(BinaryLargeObjectActionEventType.AfterSave, context, false, inputStream);
        }
    }

    /// <summary>
    /// Represents a binary large object stored by SQL Server.
    /// </summary>
    public class SqlServerBinaryLargeObject : BinaryLargeObject
    {
        /// <summary>Initializes a new instance of the <see cref="SqlServerBinaryLargeObject"/> class.</summary>
        public SqlServerBinaryLargeObject(GalreToContext context, IGalreToEntity entity)
            : base(context, entity)
        {
        }
    }

    /// <summary>
    /// Provides data for the streaming event of a binary large object.
    /// </summary>
    public class BinaryLargeObjectStreamingEventArgs : EventArgs
    {
        /// <summary>Initializes a new instance of the <see cref="BinaryLargeObjectStreamingEventArgs"/> class.</summary>
        public BinaryLargeObjectStreamingEventArgs(long position, long length)
        {
            Position = position;
            Length = length;
        }

        /// <summary>Gets the number of bytes streamed so far.</summary>
        public long Position { get; private set; }

        /// <summary>Gets the total length, or -1 when unknown.</summary>
        public long Length { get; private set; }

        /// <summary>Gets or sets a value indicating whether streaming stops.</summary>
        public bool Cancel { get; set; }
    }

    /// <summary>
    /// Defines the service that loads and saves binary large objects for a client.
    /// </summary>
    public interface IGalreToBinaryService
    {
        /// <summary>Loads a binary large object.</summary>
        BinaryLargeObjectMessage Load(BinaryLargeObjectMessage message);

        /// <summary>Saves a binary large object.</summary>
        void Save(BinaryLargeObjectMessage message);
    }

    /// <summary>
    /// Represents the background intelligent transfer upload server.
    /// </summary>
    public class BitsServer
    {
        /// <summary>Defines the server options.</summary>
        [Flags]
        public enum Options
        {
            /// <summary>Not set.</summary>
            Undefined = -1,
            /// <summary>No option.</summary>
            None = 0x0,
            /// <summary>Session logs are kept after the session ends.</summary>
            ArchiveSessionLogs = 0x1,
        }
    }
}
