using System;
using System.IO;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using System.Diagnostics;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using GalreTo.Runtime.ServiceModel;
using System.Drawing.Design;
using System.Runtime.CompilerServices;

namespace GalreTo.Runtime.BinaryServices
{
	/// <summary>
	/// Represents a Service binary large object.
	/// </summary>
	[DebuggerDisplay("FileName={FileName}, Size={Size}, LastWrite={LastWriteTimeUtc}")]
	[TypeConverter(typeof(BinaryLargeObjectTypeConverter2))]
	public class ServiceBinaryLargeObject : BaseBinaryLargeObject
	{
		#region Nested type: LoadOptions

		/// <summary>
		/// Enumerates the different <see cref="ServiceBinaryLargeObject"/> loading options.
		/// </summary>
		///	<remarks>
		/// As flags enumeration, this type produces a code that is not compatible with .NET CF version less than 2.0. 
		/// To produce code that is compatible with .NET CF 1.0 or later, replace with enumeration with integral constants.
		/// </remarks>
		[Editor(typeof(EnumEditor), typeof(UITypeEditor)), Flags]
		public enum LoadOptions
		{
			/// <summary>
			/// No options.
			/// </summary>
			None = 0,
			/// <summary>
			/// Uses BITS (if available).
			/// </summary>
			UseBits = 0x01,
			/// <summary>
			/// Checks if the output stream is a FileStream and optimizes copy if possible.
			/// </summary>
			CheckForFileStream = 0x02,
			/// <summary>
			/// Transfer priority mask.
			/// </summary>
			PriorityMask = 0xF0000,
			/// <summary>
			/// Foreground priority.
			/// </summary>
			PriorityForeground = 0x10000,
			/// <summary>
			/// High priority.
			/// </summary>
			PriorityHigh = 0x20000,
			/// <summary>
			/// Normal priority.
			/// </summary>
			PriorityNormal = 0x40000,
			/// <summary>
			/// Low priority.
			/// </summary>
			PriorityLow = 0x80000,
			/// <summary>
			/// Default options.
			/// </summary>
			Default = CheckForFileStream
		}

		#endregion

		#region Nested type: SaveOptions

		/// <summary>
		/// Enumerates the different <see cref="ServiceBinaryLargeObject"/> saving options.
		/// </summary>
		/// <remarks>
		/// As flags enumeration, this type produces a code that is not compatible with .NET CF version less than 2.0. 
		/// To produce code that is compatible with .NET CF 1.0 or later, replace with enumeration with integral constants.
		/// </remarks>
		[Editor(typeof(EnumEditor), typeof(UITypeEditor)), Flags]
		public enum SaveOptions
		{
			/// <summary>
			/// No options.
			/// </summary>
			None = 0,
			/// <summary>
			/// Uses BITS (if available).
			/// </summary>
			UseBits = 0x01,
			/// <summary>
			/// Do not  cache after save.
			/// </summary>
			DontRefreshCache = 0x02,
			/// <summary>
			/// Transfer priority mask.
			/// </summary>
			PriorityMask = 0xF0000,
			/// <summary>
			/// Foreground priority.
			/// </summary>
			PriorityForeground = 0x10000,
			/// <summary>
			/// High priority.
			/// </summary>
			PriorityHigh = 0x20000,
			/// <summary>
			/// Normal priority.
			/// </summary>
			PriorityNormal = 0x40000,
			/// <summary>
			/// Low priority.
			/// </summary>
			PriorityLow = 0x80000
		}

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the ServiceBinaryLargeObject class.
		/// </summary>
		/// <param name="configurationContext">The configuration context.</param>
		/// <param name="entity">The entity that will own this ServiceBinaryLargeObject.</param>
		/// <param name="propertyName">The name of the property that owns this ServiceBinaryLargeObject.</param>
		/// <param name="metaDatasMask">The meta datas mask.</param>
		/// <param name="binaryService">The binary service.</param>
		public ServiceBinaryLargeObject(GalreToContext configurationContext, ServiceModel.IGalreToEntity entity, string propertyName, BinaryLargeObjectMetaDatas metaDatasMask, IGalreToBinaryService binaryService)
			: base(configurationContext)
		{
			if (binaryService == null)
				throw new ArgumentNullException("binaryService");

			if (entity == null)
				throw new ArgumentNullException("entity");

			if (propertyName == null)
				throw new ArgumentNullException("propertyName");

			_entity = entity;
			_binaryService = binaryService;
			_propertyName = propertyName;
			MetaDatasMask = metaDatasMask;
		}

		#endregion

		public const string DefaultSubDirectoryPostfix = "_svc";
		private readonly IGalreToBinaryService _binaryService;
		private readonly string _propertyName;
		private string _remoteEntityClrFullTypeName;
		private string _cacheFilePath;
		private string _serverUrl;
		private bool _loadingMetaData;
		private readonly ServiceModel.IGalreToEntity _entity;

		/// <summary>
		/// Gets the name of the file.
		/// </summary>
		/// <value>The name of the file.</value>
		public override string FileName
		{
			get
			{
				if (ConfigurationContext.Configuration.BinaryServices.AutoLoadMetaData)
					LoadMetaData(null, false);
				return base.FileName;
			}
			set
			{
				base.FileName = value;
			}
		}
		/// <summary>
		/// Gets the file attributes.
		/// </summary>
		/// <value>The file attributes.</value>
		public override FileAttributes Attributes
		{
			get
			{
				if (ConfigurationContext.Configuration.BinaryServices.AutoLoadMetaData)
					LoadMetaData(null, false);
				return base.Attributes;
			}
		}

		/// <summary>
		/// Gets the content type.
		/// </summary>
		/// <value>The content type.</value>
		public override string ContentType
		{
			get
			{
				if (ConfigurationContext.Configuration.BinaryServices.AutoLoadMetaData)
					LoadMetaData(null, false);
				return base.ContentType;
			}
			set
			{
				base.ContentType = value;
			}
		}

		/// <summary>
		/// Gets the creation time.
		/// </summary>
		/// <value>The creation time.</value>
		public override DateTime CreationTimeUtc
		{
			get
			{
				if (ConfigurationContext.Configuration.BinaryServices.AutoLoadMetaData)
					LoadMetaData(null, false);
				return base.CreationTimeUtc;
			}
		}

		/// <summary>
		/// Gets the last access time.
		/// </summary>
		/// <value>The last access time.</value>
		public override DateTime LastAccessTimeUtc
		{
			get
			{
				if (ConfigurationContext.Configuration.BinaryServices.AutoLoadMetaData)
					LoadMetaData(null, false);
				return base.LastAccessTimeUtc;
			}
		}
		/// <summary>
		/// Gets the last write time.
		/// </summary>
		/// <value>The last write time.</value>
		public override DateTime LastWriteTimeUtc
		{
			get
			{
				if (ConfigurationContext.Configuration.BinaryServices.AutoLoadMetaData)
					LoadMetaData(null, false);
				return base.LastWriteTimeUtc;
			}
		}

		/// <summary>
		/// Gets the size.
		/// </summary>
		/// <value>The size.</value>
		public override long Size
		{
			get
			{
				if (ConfigurationContext.Configuration.BinaryServices.AutoLoadMetaData)
					LoadMetaData(null, false);
				return base.Size;
			}
		}

		/// <summary>
		/// Loads this object into a stream.
		/// </summary>
		/// <param name="outputStream"></param>
		/// <param name="options"></param>
		/// <param name="arguments"></param>
		public virtual void Load(Stream outputStream, LoadOptions options, IDictionary arguments)
		{
			if (outputStream == null)
				throw new ArgumentNullException("outputStream");

			if ((options & LoadOptions.UseBits) == LoadOptions.UseBits)
				throw new NotSupportedException();

			FileStream outFileStream = outputStream as FileStream;
			// The direct path is taken only when the caller's stream is the cache file itself;
			// copying the cache into its own file would read and truncate the same file, so the
			// content is fetched from the service instead.
			bool useOutFileStream = (outFileStream != null) && (outFileStream.Name == CacheFilePath);

			if (!IsCacheEnabled || useOutFileStream)
			{
				using (BinaryLargeObjectMessage msg = GetResponse())
				{
					BinaryServicesConfiguration.Copy(msg.Stream, outputStream, ConfigurationContext.Configuration.BinaryServices.ChunkSize);
					WriteToCacheBag("FileName", FileName);
				}
			}
			else
			{
				FileInfo f = new FileInfo(CacheFilePath);

				if (!f.Exists || f.Length == 0)
				{
					// A zero-length cache file is treated as missing and removed before fetching
					// again, so an interrupted earlier write never serves as empty content.
					if (f.Exists && f.Length == 0)
						IOUtilities.PathDelete(CacheFilePath);

					IOUtilities.WrapSharingViolationsCallback callback = null;
					using (BinaryLargeObjectMessage msg = GetResponse())
					{
						IOUtilities.PathCreateDirectory(CacheFilePath);
						IOUtilities.PathUnprotect(CacheFilePath);
						if (callback == null)
							callback = () =>
							{
								using (FileStream cacheOutputFileStream = new FileStream(CacheFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
								{
									Stream[] streams = new Stream[] { outputStream, cacheOutputFileStream };
									BinaryServicesConfiguration.Copy(msg.Stream, streams, ConfigurationContext.Configuration.BinaryServices.ChunkSize);
								}
							};
						// The write is retried on sharing violations because another reader may
						// hold the cache file open; the retry count and wait time come from the
						// binary services configuration.
						IOUtilities.WrapSharingViolations(callback, ConfigurationContext.Configuration.BinaryServices.RetryCountOnSharingViolation, ConfigurationContext.Configuration.BinaryServices.WaitTimeOnSharingViolation);
						WriteToCacheBag("FileName", FileName);
						// The cache file is stamped with the remote last write time so it matches
						// the service's details; the default value means no time was known and the
						// stamp is skipped.
						if (LastWriteTimeUtc != DefaultDateTime && File.Exists(CacheFilePath))
							File.SetLastWriteTimeUtc(CacheFilePath, LastWriteTimeUtc);
					}
				}
				else
				{
					// With CheckForFileStream and a FileStream output, the caller's stream is
					// closed and the cache file is copied over its path by name, so the caller
					// must not use that stream after this call.
					if ((options & LoadOptions.CheckForFileStream) == LoadOptions.CheckForFileStream && outFileStream != null)
					{
						outFileStream.Close();
						File.Copy(CacheFilePath, outFileStream.Name, true);
					}
					else
					{
						using (FileStream cacheInputStream = new FileStream(CacheFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
							BinaryServicesConfiguration.Copy(cacheInputStream, outputStream, ConfigurationContext.Configuration.BinaryServices.ChunkSize);
					}

					// When the content comes from the cache no call to the service is made, so the
					// file name is restored from the cache bag written on an earlier load.
					if (string.IsNullOrEmpty(FileName))
						FileName = this.ReadFromCacheBag<string>("FileName", null);

					// Size and dates are taken from the cache file because no service response was
					// read on this path.
					SetMetaDatas(CacheFilePath);
				}
			}
		}

		/// <summary>
		/// Gets the cache file path.
		/// </summary>
		/// <value>The cache file path.</value>
		public override string CacheFilePath 
		{
			get
			{
				// The path is built once and kept; it stays null while caching is disabled or the
				// entity has no key yet, so callers must allow for a null path.
				if (_cacheFilePath == null && IsCacheEnabled && !string.IsNullOrEmpty(_entity.EntityKey))
				{
					string fileName =
						string.Format(CultureInfo.CurrentCulture, ConfigurationContext.Configuration.BinaryServices.CacheFilePathFormat,
						_entity.EntityKey + ".",
						PropertyName + ".",
						EntityClrFullTypeName,
						".bin");

					fileName = IOUtilities.PathToValidFileName(fileName);
					// The file name is spread over nested folders by CacheSparseLevel so that a
					// single cache folder does not hold every file.
					fileName = ConvertUtilities.SparseFilePath(fileName, ConfigurationContext.Configuration.BinaryServices.CacheSparseLevel);
					// Cache files for this class go under a "_svc" folder inside the configured
					// cache directory, apart from other blob kinds.
					_cacheFilePath = Path.GetFullPath(Path.Combine(Path.Combine(ConfigurationContext.Configuration.BinaryServices.CacheDirectoryPath, DefaultSubDirectoryPostfix), fileName));
				}
				return _cacheFilePath;
			}
			set
			{
				if (_cacheFilePath != value)
				{
					_cacheFilePath = value;
					OnPropertyChanged(new PropertyChangedEventArgs("CacheFilePath"));
				}
			}
		}

		/// <summary>
		/// Creates a response.
		/// </summary>
		/// <returns>A <see cref="BinaryLargeObjectMessage"/>.</returns>
		protected virtual BinaryLargeObjectMessage GetResponse()
		{
			BinaryLargeObjectMessage message = new BinaryLargeObjectMessage(BinaryLargeObjectMessageType.SessionLessLoad, this);
			message.EntityKey = _entity.EntityKey;
			message.PropertyName = _propertyName;
			// Each response field is copied into local state so the property getters return what
			// the service reports without another call.
			BinaryLargeObjectMessage response = _binaryService.Load(message);

			// The Set methods are used rather than the public properties because most of those
			// properties have no setter here.
			SetAttributes(response.Attributes);
			SetContentType(response.ContentType);
			SetCreationTimeUtc(response.CreationTimeUtc);
			SetLastAccessTimeUtc(response.LastAccessTimeUtc);
			SetLastWriteTimeUtc(response.LastWriteTimeUtc);
			SetSize(response.Size);

			MetaDatasMask = response.MetaDatasMask;
			FileName = response.FileName;
			_remoteEntityClrFullTypeName = response.EntityClrFullTypeName;
			return response;
		}

		/// <summary>
		/// Creates a response.
		/// </summary>
		/// <returns>A <see cref="BinaryLargeObjectMessage"/>.</returns>
		protected virtual BinaryLargeObjectMessage GetMetaDataResponse()
		{
			BinaryLargeObjectMessage message = new BinaryLargeObjectMessage(BinaryLargeObjectMessageType.LoadMetaData, this);
			message.EntityKey = _entity.EntityKey;
			message.PropertyName = _propertyName;
			BinaryLargeObjectMessage response = _binaryService.Load(message);

			SetAttributes(response.Attributes);
			SetContentType(response.ContentType);
			SetCreationTimeUtc(response.CreationTimeUtc);
			SetLastAccessTimeUtc(response.LastAccessTimeUtc);
			SetLastWriteTimeUtc(response.LastWriteTimeUtc);
			SetSize(response.Size);

			MetaDatasMask = response.MetaDatasMask;
			FileName = response.FileName;
			_remoteEntityClrFullTypeName = response.EntityClrFullTypeName;
			return response;
		}

		/// <summary>
		/// Deletes this object.
		/// </summary>
		public virtual void Delete(SaveOptions options)
		{
			if ((options & SaveOptions.UseBits) == SaveOptions.UseBits)
				throw new NotSupportedException();

			BinaryLargeObjectMessage message = new BinaryLargeObjectMessage(BinaryLargeObjectMessageType.SessionLessDelete, this);
			message.EntityKey = _entity.EntityKey;
			message.PropertyName = _propertyName;
			// The delete message carries DeleteFileName rather than FileName.
			message.FileName = DeleteFileName;
			_binaryService.Save(message);

			// The local cache is removed after the service delete so a later load cannot return
			// the deleted content.
			DeleteCache();
		}

		/// <summary>
		/// Saves the specified input stream.
		/// </summary>
		/// <param name="inputStream">The input stream.</param>
		/// <param name="options">The options.</param>
		/// <exception cref="ArgumentNullException"></exception>
		/// <exception cref="NotSupportedException">if it cannot be supported regarding options</exception>
		public virtual void Save(Stream inputStream, SaveOptions options)
		{
			if (inputStream == null)
				throw new ArgumentNullException("inputStream");

			if ((options & SaveOptions.UseBits) == SaveOptions.UseBits)
				throw new NotSupportedException();

			BinaryLargeObjectMessage message = new BinaryLargeObjectMessage(BinaryLargeObjectMessageType.SessionLessSave, this);
			message.EntityKey = _entity.EntityKey;
			message.PropertyName = _propertyName;
			message.Stream = inputStream;
			_binaryService.Save(message);

			// Any old cache file is removed first, so a failed refresh below leaves no stale copy
			// behind.
			DeleteCache();

			// The cache is refilled from the input only when the stream can seek, because the
			// service call has already read it to the end.
			if ((options & SaveOptions.DontRefreshCache) != SaveOptions.DontRefreshCache && inputStream.CanSeek && IsCacheEnabled && CacheFilePath != null)
			{
				// The stream is rewound because the service call read it to the end.
				inputStream.Position = 0;
				IOUtilities.PathCreateDirectory(CacheFilePath);
				IOUtilities.PathUnprotect(CacheFilePath);
				IOUtilities.WrapSharingViolationsCallback callback = null;
				if (callback == null)
				{
					callback = delegate()
					{
						using (FileStream cacheOutputStream = new FileStream(CacheFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
						{
							BinaryServicesConfiguration.Copy(inputStream, cacheOutputStream, ConfigurationContext.Configuration.BinaryServices.ChunkSize);
						}
					};
				}
				IOUtilities.WrapSharingViolations(callback, ConfigurationContext.Configuration.BinaryServices.RetryCountOnSharingViolation, ConfigurationContext.Configuration.BinaryServices.WaitTimeOnSharingViolation);
				FileStream inFileStream = inputStream as FileStream;
				// The last write time is stamped only when the input is a named file.
				if (inFileStream != null && inFileStream.Name != null && LastWriteTimeUtc != DefaultDateTime && File.Exists(CacheFilePath))
					File.SetLastWriteTimeUtc(CacheFilePath, LastWriteTimeUtc);
			}
		}

		/// <summary>
		/// Gets the entity type full name.
		/// </summary>
		/// <returns></returns>
		protected override string GetEntityClrFullTypeName()
		{
			return _entity.GetType().FullName;
		}

		/// <summary>
		/// Gets the name of the property.
		/// </summary>
		/// <returns></returns>
		protected override string GetPropertyName()
		{
			return _propertyName;
		}

		/// <summary>
		/// Deletes this binary large object.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <exception cref="ArgumentNullException"></exception>
		public override void Delete(GalreToContext context)
		{
			// A handler can cancel the delete by returning false from the Deleting event; then no
			// Deleted event is raised.
			if (!OnAction(BinaryLargeObjectActionEventType.Deleting, context, true, null))
				return;

			Delete(SaveOptions.None);

			OnAction(BinaryLargeObjectActionEventType.Deleted, context, false, null);
		}

		/// <summary>
		/// Loads this binary large to a stream.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="outputStream">output stream.</param>
		public override void Load(GalreToContext context, Stream outputStream)
		{
			if (!OnAction(BinaryLargeObjectActionEventType.Loading, context, true, outputStream))
				return;

			Load(outputStream, LoadOptions.CheckForFileStream, null);

			OnAction(BinaryLargeObjectActionEventType.Loaded, context, false, outputStream);
		}

		/// <summary>
		/// Fills the cache file from the service.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="refresh">if set to <c>true</c> the cache file is filled again even when it exists.</param>
		/// <param name="deleteIfEmpty">if set to <c>true</c> an empty cache file is deleted.</param>
		public override void LoadCache(GalreToContext context, bool refresh, bool deleteIfEmpty)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			FileInfo f = new FileInfo(CacheFilePath);
			if (f.Exists && f.Length > 0 && !refresh)
				return;

			LoadMetaData(context);
			IOUtilities.PathCreateDirectory(CacheFilePath);
			IOUtilities.PathUnprotect(CacheFilePath);
			IOUtilities.WrapSharingViolations(delegate()
			{
				using (FileStream cacheOutputFileStream = new FileStream(CacheFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
				{
					Load(context, cacheOutputFileStream);
				}
			}, context.Configuration.BinaryServices.RetryCountOnSharingViolation, context.Configuration.BinaryServices.WaitTimeOnSharingViolation);

			f.Refresh();
			if (f.Exists && f.Length == 0 && deleteIfEmpty)
			{
				f.Delete();
				return;
			}
			if (f.Exists && LastWriteTimeUtc != DefaultDateTime)
				File.SetLastWriteTimeUtc(CacheFilePath, LastWriteTimeUtc);
		}

		/// <summary>
		/// Gets the input stream of this binary large object using the specified context.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="rangeStart">The optional start of the range.</param>
		/// <param name="rangeEnd">The optional end of the range.</param>
		/// <returns>The binary large object input stream.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="context"/> is <see langword="null" />.</exception>
		public override Stream GetInputStream(GalreToContext context, long rangeStart, long rangeEnd)
		{
			if (context == null)
				throw new ArgumentNullException("context");

			// Start and end are passed to Server.IsRange; when they do not form a range, the whole
			// stream is returned without wrapping.
			bool noRange = !Server.IsRange(rangeStart, rangeEnd);

			if (IsCacheEnabled)
			{
				FileInfo f = new FileInfo(CacheFilePath);

				if (!f.Exists || f.Length == 0)
				{
					if (f.Exists && f.Length == 0)
						IOUtilities.PathDelete(CacheFilePath);

					// Details are loaded before the cache is filled so LastWriteTimeUtc is known
					// for stamping the file below.
					LoadMetaData(context);

					IOUtilities.PathCreateDirectory(CacheFilePath);
					IOUtilities.PathUnprotect(CacheFilePath);

					IOUtilities.WrapSharingViolationsCallback callback = null;
					if (callback == null)
					{
						callback = delegate()
						{
							using (FileStream cacheOutputFileStream = new FileStream(CacheFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
							{
								// Filling the cache goes through Load(context, stream), so the
								// Loading and Loaded events are raised here as well; Load sees
								// that the output is the cache file and reads from the service
								// directly.
								Load(context, cacheOutputFileStream);
							}
						};
					}
					IOUtilities.WrapSharingViolations(callback, context.Configuration.BinaryServices.RetryCountOnSharingViolation, context.Configuration.BinaryServices.WaitTimeOnSharingViolation);

					if (LastWriteTimeUtc != DefaultDateTime)
						File.SetLastWriteTimeUtc(CacheFilePath, LastWriteTimeUtc);
				}
				// The caller owns the returned stream and must dispose it; FileShare.ReadWrite
				// lets other readers and a later cache refresh open the file meanwhile.
				FileStream s = new FileStream(CacheFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				if (noRange)
					return s;
				// The range wrapper is passed true, so disposing it is expected to close the cache
				// file stream as well.
				return new RangeStream(s, rangeStart, rangeEnd, true);
			}

			LoadMetaData(context);
			BinaryLargeObjectMessage message = new BinaryLargeObjectMessage(BinaryLargeObjectMessageType.SessionLessLoad, this);
			message.EntityKey = _entity.EntityKey;
			message.PropertyName = _propertyName;
			// Without a cache, the range is sent to the service and the service's stream is
			// returned as it is.
			message.RangeStart = rangeStart;
			message.RangeEnd = rangeEnd;
			BinaryLargeObjectMessage response = _binaryService.Load(message);
			return response.Stream;
		}

		/// <summary>
		/// Loads the meta data (if not already loaded).
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="refresh"></param>
		/// <exception cref="ArgumentNullException"></exception>
		public override void LoadMetaData(GalreToContext context, bool refresh)
		{
			if (IsMetaDataLoaded && !refresh)
				return;

			// This guard stops re-entry, because the property getters call LoadMetaData and
			// GetMetaDataResponse sets those properties.
			if (_loadingMetaData)
				return;

			_loadingMetaData = true;
			try
			{
				// A file name found in the cache bag ends the load early without a service call,
				// and the object is not marked as loaded.
				if (string.IsNullOrEmpty(base.FileName))
				{
					string fileName = this.ReadFromCacheBag<string>("FileName", null);
					if (fileName != null)
					{
						base.FileName = fileName;
						return;
					}
				}

				if (context == null)
					context = ConfigurationContext;

				if (!OnAction(BinaryLargeObjectActionEventType.LoadingMetadata, context, true, refresh))
					return;

				// The response is only needed for the values GetMetaDataResponse stores; it is
				// disposed right away.
				using (BinaryLargeObjectMessage response = GetMetaDataResponse())
				{
				}

				WriteToCacheBag("FileName", FileName);
				OnAction(BinaryLargeObjectActionEventType.LoadedMetadata, context, false, refresh);

				// Loaded is set last, so a canceled event or a failed call leaves it false and the
				// next access tries again.
				SetMetaDataLoaded(true);
			}
			finally
			{
				// The flag is always cleared, even on an exception or early return, so later loads
				// are not blocked.
				_loadingMetaData = false;
			}
		}

		/// <summary>
		/// Saves the meta data.
		/// </summary>
		/// <param name="context">The context.</param>
		public override void SaveMetaData(GalreToContext context)
		{
			if (!OnAction(BinaryLargeObjectActionEventType.SavingMetadata, context, true, null))
				return;

			OnAction(BinaryLargeObjectActionEventType.SavedMetadata, context, false, null);
		}

		/// <summary>
		/// Saves the specified context.
		/// </summary>
		/// <param name="context">The context.</param>
		/// <param name="inputStream">The input stream.</param>
		public override void Save(GalreToContext context, Stream inputStream)
		{
			if (!OnAction(BinaryLargeObjectActionEventType.Saving, context, true, inputStream))
				return;

			Save(inputStream, SaveOptions.None);

			OnAction(BinaryLargeObjectActionEventType.Saved, context, false, inputStream);
		}

		/// <summary>
		/// Gets the type of the remote entity CLR full.
		/// </summary>
		/// <value>The type of the remote entity CLR full.</value>
		public virtual string RemoteEntityClrFullTypeName
		{
			get
			{
				if (_remoteEntityClrFullTypeName == null && EntityClrFullTypeName != null)
					_remoteEntityClrFullTypeName = EntityClrFullTypeName.Replace(".Proxy", "");
				return _remoteEntityClrFullTypeName;
			}
		}

		/// <summary>
		/// Gets URI of the binary property.
		/// </summary>
		/// <returns>BITS server URI of the property.</returns>
		public virtual string ServerUrl
		{
			get
			{
				if (_serverUrl == null)
					return ConfigurationContext.Configuration.BinaryServices.BitsServerUrl.Replace("+", "localhost") + RemoteEntityClrFullTypeName + "/" + PropertyName + "/" + _entity.EntityKey;
				return _serverUrl;
			}
			set
			{
				if (_serverUrl != value)
				{
					_serverUrl = value;
					OnPropertyChanged(new PropertyChangedEventArgs("ServerUrl"));
				}
			}
		}
	}
}
