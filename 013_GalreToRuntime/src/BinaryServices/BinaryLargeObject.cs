using System;
using System.Collections.Generic;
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
    /// The content is read and written through the stored procedures and columns named by <see cref="PersistenceOptions"/>.
    /// Derived classes store the content elsewhere by overriding the <c>Persistence*</c> methods or the public operations.
    /// </remarks>
    [DebuggerDisplay("FileName={FileName}, Size={Size}, LastWrite={LastWriteTimeUtc}")]
    public class BinaryLargeObject : BaseBinaryLargeObject
    {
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

        private BinaryLargeObjectPersistenceOptions _persistenceOptions;

        /// <summary>Gets the stored procedures, parameters and columns used to store the content.</summary>
        public BinaryLargeObjectPersistenceOptions PersistenceOptions
        {
            get { return _persistenceOptions ?? (_persistenceOptions = new BinaryLargeObjectPersistenceOptions(this)); }
        }

        /// <summary>
        /// Creates a stored procedure command: a full name, else schema, package and name; the identifier values are passed with
        /// the given parameter names, else as "@" and the identifier column names.
        /// </summary>
        protected virtual GalreToPersistence CreateCommand(GalreToContext context, string fullName, string name, IList<string> parameterNames)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            GalreToPersistence persistence = context.Persistence;
            if (fullName != null)
            {
                persistence.CreateStoredProcedureCommand(fullName);
            }
            else
            {
                persistence.CreateStoredProcedureCommand(PersistenceOptions.Schema, PersistenceOptions.PackageName, name);
            }

            object[] ids = IdentifiersValues;
            if (ids != null)
            {
                IList<string> names = parameterNames.Count > 0 ? parameterNames : PersistenceOptions.IdentifierParameterNames;
                for (int i = 0; i < ids.Length; i++)
                {
                    persistence.AddParameterObject(i < names.Count ? names[i] : "@Id" + i.ToString(System.Globalization.CultureInfo.InvariantCulture), ids[i]);
                }
            }
            return persistence;
        }

        /// <summary>
        /// Deletes the stored content: the save procedure is called with no content. Returns the reader of the procedure result.
        /// </summary>
        protected virtual IDataReader PersistenceDelete(GalreToContext context)
        {
            GalreToPersistence persistence = CreateCommand(context, PersistenceOptions.SaveProcedureFullName, PersistenceOptions.SaveProcedureName, PersistenceOptions.SaveParameterNames);
            persistence.AddParameterObject("@" + PersistenceOptions.DataColumnName, DBNull.Value);
            return persistence.ExecuteReader();
        }

        /// <summary>
        /// Loads the stored record; with output streams the content is read too, else only the meta datas. Returns the reader.
        /// </summary>
        protected virtual IDataReader PersistenceLoad(GalreToContext context, Stream[] outputStreams)
        {
            if (outputStreams == null)
                return CreateCommand(context, PersistenceOptions.LoadMetaDataProcedureFullName, PersistenceOptions.LoadMetaDataProcedureName, PersistenceOptions.LoadMetaDataParameterNames).ExecuteReader();

            return CreateCommand(context, PersistenceOptions.LoadProcedureFullName, PersistenceOptions.LoadProcedureName, PersistenceOptions.LoadParameterNames).ExecuteReader(CommandBehavior.SequentialAccess);
        }

        /// <summary>
        /// Saves the content and the meta datas; a null input stream saves only the meta datas. Returns the reader of the procedure result.
        /// </summary>
        protected virtual IDataReader PersistenceSave(GalreToContext context, Stream inputStream, Stream[] outputStreams)
        {
            BinaryLargeObjectPersistenceOptions o = PersistenceOptions;
            GalreToPersistence persistence = inputStream != null
                ? CreateCommand(context, o.SaveProcedureFullName, o.SaveProcedureName, o.SaveParameterNames)
                : CreateCommand(context, o.SaveMetaDataProcedureFullName, o.SaveMetaDataProcedureName, o.SaveParameterNames);
            if (inputStream != null)
            {
                using (ChunkedMemoryStream ms = new ChunkedMemoryStream())
                {
                    BinaryServicesConfiguration.Copy(inputStream, outputStreams == null ? new Stream[] { ms } : Append(outputStreams, ms), context.Configuration.BinaryServices.ChunkSize);
                    SetSize(ms.Length);
                    persistence.AddParameterObject("@" + o.DataColumnName, ms.ToArray());
                }
            }

            BinaryLargeObjectMetaDatas mask = o.MetaDatasMask;
            if ((mask & BinaryLargeObjectMetaDatas.FileName) != 0)
                persistence.AddParameterObject("@" + o.FileNameColumnName, FileName);
            if ((mask & BinaryLargeObjectMetaDatas.ContentType) != 0)
                persistence.AddParameterObject("@" + o.ContentTypeColumnName, ContentType);
            if ((mask & BinaryLargeObjectMetaDatas.Attributes) != 0)
                persistence.AddParameterObject("@" + o.AttributesColumnName, (int)Attributes);
            if ((mask & BinaryLargeObjectMetaDatas.Length) != 0)
                persistence.AddParameterObject("@" + o.SizeColumnName, Size);
            if ((mask & BinaryLargeObjectMetaDatas.LastWriteTimeUtc) != 0)
                persistence.AddParameterObject("@" + o.LastWriteTimeUtcColumnName, LastWriteTimeUtc);
            if ((mask & BinaryLargeObjectMetaDatas.LastAccessTimeUtc) != 0)
                persistence.AddParameterObject("@" + o.LastAccessTimeUtcColumnName, LastAccessTimeUtc);
            if ((mask & BinaryLargeObjectMetaDatas.CreationTimeUtc) != 0)
                persistence.AddParameterObject("@" + o.CreationTimeUtcColumnName, CreationTimeUtc);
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
                FileName = GalreToPersistence.GetReaderValue(reader, PersistenceOptions.FileNameColumnName, (string)null);
            }
            if ((MetaDatasMask & BinaryLargeObjectMetaDatas.ContentType) != 0)
            {
                SetContentType(GalreToPersistence.GetReaderValue(reader, PersistenceOptions.ContentTypeColumnName, (string)null));
            }
            if ((MetaDatasMask & BinaryLargeObjectMetaDatas.Attributes) != 0)
            {
                SetAttributes((FileAttributes)GalreToPersistence.GetReaderValue(reader, PersistenceOptions.AttributesColumnName, 0));
            }
            if ((MetaDatasMask & BinaryLargeObjectMetaDatas.Length) != 0)
            {
                SetSize(GalreToPersistence.GetReaderValue(reader, PersistenceOptions.SizeColumnName, 0L));
            }
            if ((MetaDatasMask & BinaryLargeObjectMetaDatas.LastWriteTimeUtc) != 0)
            {
                SetLastWriteTimeUtc(GalreToPersistence.GetReaderValue(reader, PersistenceOptions.LastWriteTimeUtcColumnName, DefaultDateTime));
            }
            if ((MetaDatasMask & BinaryLargeObjectMetaDatas.LastAccessTimeUtc) != 0)
            {
                SetLastAccessTimeUtc(GalreToPersistence.GetReaderValue(reader, PersistenceOptions.LastAccessTimeUtcColumnName, DefaultDateTime));
            }
            if ((MetaDatasMask & BinaryLargeObjectMetaDatas.CreationTimeUtc) != 0)
            {
                SetCreationTimeUtc(GalreToPersistence.GetReaderValue(reader, PersistenceOptions.CreationTimeUtcColumnName, DefaultDateTime));
            }
            SetMetaDataLoaded(true);
        }

        /// <summary>
        /// Copies the content column of the current record into streams.
        /// </summary>
        protected virtual long ReadContent(IDataReader reader, Stream[] outputStreams)
        {
            int ordinal = reader.GetOrdinal(PersistenceOptions.DataColumnName);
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
    /// Names the stored procedures, parameters and columns a <see cref="BinaryLargeObject"/> is stored with.
    /// By default: procedures "LoadBlob", "LoadBlobMetaData", "SaveBlob", "SaveBlobMetaData" followed by the property name, in the schema
    /// of the entity type name; identifier parameters "@Id", "@Id1"...; columns "Data", "FileName", "ContentType", "Attributes", "Size",
    /// "LastWriteTimeUtc", "LastAccessTimeUtc", "CreationTimeUtc".
    /// </summary>
    public class BinaryLargeObjectPersistenceOptions
    {
        private readonly BinaryLargeObject _owner;
        private string _schema;
        private string _loadProcedureName;
        private string _loadMetaDataProcedureName;
        private string _saveProcedureName;
        private string _saveMetaDataProcedureName;
        private BinaryLargeObjectMetaDatas? _metaDatasMask;

        /// <summary>Initializes a new instance for a binary large object.</summary>
        public BinaryLargeObjectPersistenceOptions(BinaryLargeObject owner)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");

            _owner = owner;
            IdentifierColumnNames = new List<string>();
            LoadParameterNames = new List<string>();
            LoadMetaDataParameterNames = new List<string>();
            SaveParameterNames = new List<string>();
            DataColumnName = "Data";
            FileNameColumnName = "FileName";
            ContentTypeColumnName = "ContentType";
            AttributesColumnName = "Attributes";
            SizeColumnName = "Size";
            LastWriteTimeUtcColumnName = "LastWriteTimeUtc";
            LastAccessTimeUtcColumnName = "LastAccessTimeUtc";
            CreationTimeUtcColumnName = "CreationTimeUtc";
        }

        /// <summary>Gets or sets the schema of the procedures; by default the short name of the entity type.</summary>
        public string Schema
        {
            get
            {
                if (_schema != null)
                    return _schema;

                string name = _owner.EntityClrFullTypeName;
                if (name == null)
                    return null;

                int pos = name.LastIndexOf('.');
                return pos < 0 ? name : name.Substring(pos + 1);
            }
            set { _schema = value; }
        }

        /// <summary>Gets or sets the package of the procedures, or null.</summary>
        public string PackageName { get; set; }

        /// <summary>Gets or sets the meta datas stored; by default those of the object.</summary>
        public BinaryLargeObjectMetaDatas MetaDatasMask
        {
            get { return _metaDatasMask ?? _owner.MetaDatasMask; }
            set { _metaDatasMask = value; }
        }

        /// <summary>Gets or sets the name of the load procedure.</summary>
        public string LoadProcedureName
        {
            get { return _loadProcedureName ?? "LoadBlob" + _owner.PropertyName; }
            set { _loadProcedureName = value; }
        }

        /// <summary>Gets or sets the full name of the load procedure; when set, it replaces schema, package and name.</summary>
        public string LoadProcedureFullName { get; set; }

        /// <summary>Gets or sets the name of the procedure that loads the meta datas.</summary>
        public string LoadMetaDataProcedureName
        {
            get { return _loadMetaDataProcedureName ?? "LoadBlobMetaData" + _owner.PropertyName; }
            set { _loadMetaDataProcedureName = value; }
        }

        /// <summary>Gets or sets the full name of the procedure that loads the meta datas.</summary>
        public string LoadMetaDataProcedureFullName { get; set; }

        /// <summary>Gets or sets the name of the procedure that loads a chunk.</summary>
        public string LoadChunkProcedureName { get; set; }

        /// <summary>Gets or sets the full name of the procedure that loads a chunk.</summary>
        public string LoadChunkProcedureFullName { get; set; }

        /// <summary>Gets or sets the name of the save procedure.</summary>
        public string SaveProcedureName
        {
            get { return _saveProcedureName ?? "SaveBlob" + _owner.PropertyName; }
            set { _saveProcedureName = value; }
        }

        /// <summary>Gets or sets the full name of the save procedure.</summary>
        public string SaveProcedureFullName { get; set; }

        /// <summary>Gets or sets the name of the procedure that saves the meta datas.</summary>
        public string SaveMetaDataProcedureName
        {
            get { return _saveMetaDataProcedureName ?? "SaveBlobMetaData" + _owner.PropertyName; }
            set { _saveMetaDataProcedureName = value; }
        }

        /// <summary>Gets or sets the full name of the procedure that saves the meta datas.</summary>
        public string SaveMetaDataProcedureFullName { get; set; }

        /// <summary>Gets or sets the name of the procedure that saves a chunk.</summary>
        public string SaveChunkProcedureName { get; set; }

        /// <summary>Gets or sets the full name of the procedure that saves a chunk.</summary>
        public string SaveChunkProcedureFullName { get; set; }

        /// <summary>Gets or sets the name of the content column.</summary>
        public string DataColumnName { get; set; }

        /// <summary>Gets or sets the name of the file name column.</summary>
        public string FileNameColumnName { get; set; }

        /// <summary>Gets or sets the name of the content type column.</summary>
        public string ContentTypeColumnName { get; set; }

        /// <summary>Gets or sets the name of the attributes column.</summary>
        public string AttributesColumnName { get; set; }

        /// <summary>Gets or sets the name of the size column.</summary>
        public string SizeColumnName { get; set; }

        /// <summary>Gets or sets the name of the last write time column.</summary>
        public string LastWriteTimeUtcColumnName { get; set; }

        /// <summary>Gets or sets the name of the last access time column.</summary>
        public string LastAccessTimeUtcColumnName { get; set; }

        /// <summary>Gets or sets the name of the creation time column.</summary>
        public string CreationTimeUtcColumnName { get; set; }

        /// <summary>Gets the names of the identifier columns.</summary>
        public IList<string> IdentifierColumnNames { get; private set; }

        /// <summary>Gets the parameter names of the load procedure.</summary>
        public IList<string> LoadParameterNames { get; private set; }

        /// <summary>Gets the parameter names of the meta data load procedure.</summary>
        public IList<string> LoadMetaDataParameterNames { get; private set; }

        /// <summary>Gets the parameter names of the save procedures.</summary>
        public IList<string> SaveParameterNames { get; private set; }

        /// <summary>Gets the identifier parameter names: "@" and each identifier column name.</summary>
        public IList<string> IdentifierParameterNames
        {
            get
            {
                List<string> names = new List<string>();
                foreach (string name in IdentifierColumnNames)
                {
                    names.Add(name.StartsWith("@") ? name : "@" + name);
                }
                return names;
            }
        }

        /// <summary>Adds an identifier column name.</summary>
        public void AddIdentifierColumnName(string name)
        {
            if (name != null)
            {
                IdentifierColumnNames.Add(name);
            }
        }

        /// <summary>Adds a parameter name of the load procedure.</summary>
        public void AddLoadParameterName(string name)
        {
            if (name != null)
            {
                LoadParameterNames.Add(name);
            }
        }

        /// <summary>Adds a parameter name of the meta data load procedure.</summary>
        public void AddLoadMetaDataParameterName(string name)
        {
            if (name != null)
            {
                LoadMetaDataParameterNames.Add(name);
            }
        }

        /// <summary>Adds a parameter name of the save procedures.</summary>
        public void AddSaveParameterName(string name)
        {
            if (name != null)
            {
                SaveParameterNames.Add(name);
            }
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

        /// <summary>Saves a binary large object; the answer carries the saved meta datas.</summary>
        BinaryLargeObjectMessage Save(BinaryLargeObjectMessage message);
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
