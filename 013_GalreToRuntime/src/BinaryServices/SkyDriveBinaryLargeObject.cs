namespace GalreTo.Runtime.BinaryServices
{
    using System;
    using System.IO;
    using System.Data;
    using System.Net;
    using System.Text;
    using System.Diagnostics;
    using System.Threading;
    using System.Collections.Generic;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Runtime.Design;

    /// <summary>
    /// Defines a SkyDrive binary stream (also called BLOB).
    /// </summary>
    public class SkyDriveBinaryLargeObject : BinaryLargeObject
    {
        /// <summary>
        /// Cached after the first successful lookup; the setter lets a caller inject a
        /// configuration and skip the lookup entirely.
        /// </summary>
        private SkyDriveBinaryServicesEntityConfiguration _skyDriveConfiguration;

        /// <summary>
        /// Initializes a new instance of the <see cref="SkyDriveBinaryLargeObject"/> class.
        /// </summary>
        /// <param name="context">The context to use.</param>
        /// <param name="entity">The entity this property belongs to.</param>
        public SkyDriveBinaryLargeObject(GalreToContext context, IGalreToEntity entity)
            : base(context, entity)
        {
        }

        /// <summary>
        /// Traces a given SkyDrive debug message.
        /// </summary>
        /// <param name="value">The debug message.</param>
        [Conditional("DEBUG")]
        internal static void SkyDriveDebugTrace(object value)
        {
            string name;
            // Two frames are skipped so the trace category names the method that called
            // SkyDriveDebugTrace rather than this helper or SkyDriveDebugTrace itself.
            GetCurrentMethodName(2, out name);
            // The category joins the caller's method name and the managed thread id, for example
            // "Load/7", so interleaved traces from several threads can be told apart.
            System.Diagnostics.Trace.WriteLine(value, name + "/" + Thread.CurrentThread.ManagedThreadId);
        }

        private static void GetCurrentMethodName(int skipFrames, out string name)
        {
            name = null;
            var callStack = new StackFrame(skipFrames, true);
            if (name != null)
            {
                name += ".";
            }
            // Only the bare method name is kept; the declaring type is not part of the result.
            name += callStack.GetMethod().Name;
        }
        /// <summary>
        /// Gets or sets the SkyDrive configuration.
        /// </summary>
        /// <value>The <see cref="SkyDriveBinaryServicesEntityConfiguration"/> property.</value>
        public virtual SkyDriveBinaryServicesEntityConfiguration SkyDriveConfiguration
        {
            get
            {
                if (_skyDriveConfiguration == null)
                {
                    var configuration = ConfigurationContext.Configuration.BinaryServices.GetEntityConfiguration(EntityClrFullTypeName);
                    _skyDriveConfiguration = configuration as SkyDriveBinaryServicesEntityConfiguration;
                    if (_skyDriveConfiguration == null)
                    {
                        // Any configuration type other than
                        // SkyDriveBinaryServicesEntityConfiguration is rejected, and the message
                        // names the type that was actually found.
                        throw new SkyDriveException(Resources.SR.GetString("skyDriveBlobConfigError", configuration.GetType().FullName));
                    }
                }
                return _skyDriveConfiguration;
            }
            set
            {
                _skyDriveConfiguration = value;
            }
        }

        /// <summary>
        /// Gets the BLOB file name using the current values for the identifier properties.
        /// </summary>
        /// <returns>The file name.</returns>
        public virtual string GetBlobFileName()
        {
            // Returning null when there are no identifiers makes every remote operation below a
            // silent no-op, since each one checks for a null or empty name first.
            var identifierValues = IdentifiersValues;
            if (identifierValues == null || identifierValues.Length == 0)
            {
                return null;
            }
            var sb = new StringBuilder();
            foreach (var identifierValue in identifierValues)
            {
                if (sb.Length > 0)
                {
                    // The separator goes between values only, never in front of the first one or
                    // after the last one.
                    sb.Append(SkyDriveConfiguration.IdentifierSeparator);
                }
                if (identifierValue is Guid)
                {
                    // The "N" format writes a Guid as 32 hex digits with no hyphens or braces,
                    // which keeps the name free of characters that would need escaping in the
                    // request path.
                    sb.AppendFormat("{0:N}", identifierValue);
                }
                else
                {
                    sb.Append(identifierValue);
                }
            }
            // With the default format "{0}_{1}_{2}", type "A.B.Order", property "Photo" and keys 5
            // and 7, this gives "A_B_Order_Photo_5_7". The dots in the type name take the same
            // separator.
            var fileName = string.Format(SkyDriveConfiguration.BlobUrlFormat,
                EntityClrFullTypeName.Replace(".", SkyDriveConfiguration.IdentifierSeparator),
                PropertyName,
                sb);
            return fileName;
        }
        
        /// <summary>
        /// When overridden in a derived class, deletes a blob.
        /// </summary>
        /// <param name="context"><inheritdoc cref="ActivationContext" select="summary"/></param>
        public override void Delete(GalreToContext context)
        {
            string fileName = GetBlobFileName();
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            // The file is addressed by name under the blob folder. An entity that has no
            // identifier values never reaches this request.
            SkyDriveConfiguration.ExecuteWithAccess(SkyDriveConfiguration.ApiUrl + SkyDriveConfiguration.BlobFolderId + "/files/" + fileName, "DELETE");
        }

        /// <summary>
        /// When overridden in a derived class loads a BLOB in the <paramref name="outputStream"/>. The caller is responsible of closing the output stream.
        /// </summary>
        /// <param name="context"><inheritdoc cref="ActivationContext" select="summary"/></param>
        /// <param name="outputStream">The output stream.</param>
        public override void Load(GalreToContext context, Stream outputStream)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (outputStream == null)
            {
                throw new ArgumentNullException("outputStream");
            }
            // A handler that returns false cancels the load, and the Loaded event is then never
            // raised.
            if (!OnAction(BinaryLargeObjectActionEventType.Loading, context, true, outputStream))
            {
                return;
            }
            // Metadata is read before the download so that LastWriteTimeUtc is known when the
            // cache file's timestamp is stamped.
            LoadMetaData(context);
            if (CacheFilePath != null)
            {
                var fileInfo = new FileInfo(CacheFilePath);
                // A zero-length cache file is treated as a failed earlier download. It is deleted
                // and fetched again instead of being served as an empty blob.
                if (!fileInfo.Exists || fileInfo.Length == 0)
                {
                    if (fileInfo.Exists && fileInfo.Length == 0)
                    {
                        IOUtilities.PathDelete(CacheFilePath);
                    }
                    IOUtilities.PathCreateDirectory(CacheFilePath);
                    IOUtilities.PathUnprotect(CacheFilePath);
                    IOUtilities.WrapSharingViolationsCallback callback = null;
                    if (callback == null)
                    {
                        callback = delegate
                        {
                            using (var tempStream = new FileStream(CacheFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                            {
                                DownloadToStream(tempStream);
                            }
                        };
                    }
                    // The write is retried when another process briefly holds the cache file. The
                    // retry count and the wait come from the binary services configuration.
                    IOUtilities.WrapSharingViolations(callback, context.Configuration.BinaryServices.RetryCountOnSharingViolation, context.Configuration.BinaryServices.WaitTimeOnSharingViolation);
                    // Stamping the remote update time on the cache file lets its timestamp be
                    // compared against the server later. The timestamp is left alone when no
                    // metadata was read.
                    if (LastWriteTimeUtc != DefaultDateTime)
                    {
                        File.SetLastWriteTimeUtc(CacheFilePath, LastWriteTimeUtc);
                    }
                }
                // FileShare.ReadWrite lets other readers, and a concurrent refresh of the cache,
                // open the file while it is being copied out.
                using (var stream = new FileStream(CacheFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    SetSize(BinaryServicesConfiguration.Copy(stream, outputStream, ConfigurationContext.Configuration.BinaryServices.ChunkSize));
                }
            }
            else
            {
                // When there is no cache path, the blob streams straight from the service to the
                // caller and SetSize is not called.
                DownloadToStream(outputStream);
            }
            OnAction(BinaryLargeObjectActionEventType.Loaded, context, false, outputStream);
        }

        /// <summary>
        /// <inheritdoc cref="BinaryLargeObject.LoadCache" select="summary"/>
        /// </summary>
        /// <param name="context"><inheritdoc cref="ActivationContext" select="summary"/></param>
        /// <param name="refresh"><inheritdoc cref="BinaryLargeObject.LoadCache" select="/params/param[@name='refresh']"/></param>
        /// <param name="deleteIfEmpty"><inheritdoc cref="BinaryLargeObject.LoadCache" select="/params/param[@name='deleteIfEmpty']"/></param>
        /// <exception cref="ArgumentNullException"><c>context</c> is a null reference.</exception>
        /// <exception cref="InvalidOperationException"><see cref="BinaryLargeObject.CacheFilePath"/> is a null reference.</exception>
        public override void LoadCache(GalreToContext context, bool refresh, bool deleteIfEmpty)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            if (CacheFilePath == null)
            {
                // This method only fills the cache, so it cannot do anything when no cache path is
                // configured.
                throw new InvalidOperationException();
            }
            if (!OnAction(BinaryLargeObjectActionEventType.LoadingCache,
                          context,
                          true,
                          new object[] { refresh, deleteIfEmpty, CacheFilePath }))
            {
                return;
            }
            var fileInfo = new FileInfo(CacheFilePath);

            // An empty cache file is never trusted. It is removed and then downloaded again,
            // whatever the value of refresh.
            if (fileInfo.Exists && fileInfo.Length == 0)
            {
                IOUtilities.PathDelete(CacheFilePath);
            }
            else if (fileInfo.Exists && !refresh)
            {
                // A non-empty cache is reused as it is unless refresh is requested. Passing null
                // as the path in the event tells handlers that nothing new was written.
                OnAction(BinaryLargeObjectActionEventType.LoadedCache,
                         context,
                         false,
                         new object[] { refresh, deleteIfEmpty, null });
                return;
            }
            LoadMetaData(context);

            IOUtilities.PathCreateDirectory(CacheFilePath);
            IOUtilities.PathUnprotect(CacheFilePath);
            IOUtilities.WrapSharingViolations(delegate
                {
                    using (var tempStream = new FileStream(CacheFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        DownloadToStream(tempStream);
                    }
                },
                context.Configuration.BinaryServices.RetryCountOnSharingViolation,
                context.Configuration.BinaryServices.WaitTimeOnSharingViolation);

            // The FileInfo was captured before the download, so it has to be refreshed before its
            // Exists and Length values mean anything.
            fileInfo.Refresh();
            if (fileInfo.Exists)
            {
                // A download that produced zero bytes, for example because there was no file name
                // or no token, leaves an empty file. With deleteIfEmpty set, that file is removed
                // and no path is reported.
                if (fileInfo.Length == 0 && deleteIfEmpty)
                {
                    fileInfo.Delete();
                    OnAction(BinaryLargeObjectActionEventType.LoadedCache,
                                context,
                                false,
                                new object[] { refresh, deleteIfEmpty, null });
                    return;
                }
                if (LastWriteTimeUtc != DefaultDateTime)
                {
                    File.SetLastWriteTimeUtc(CacheFilePath, LastWriteTimeUtc);
                }
            }
            OnAction(BinaryLargeObjectActionEventType.LoadedCache,
                        context,
                        false,
                        new object[] { refresh, deleteIfEmpty, CacheFilePath });
        }

        /// <summary>
        /// Downloads a file and writes the output to a stream.
        /// </summary>
        /// <param name="outputStream">The stream to save the file to.</param>
        protected virtual void DownloadToStream(Stream outputStream)
        {
            if (outputStream == null)
            {
                throw new ArgumentNullException("outputStream");
            }
            string fileName = GetBlobFileName();
            if (string.IsNullOrEmpty(fileName))
            {
                // A missing name or a null token leaves the output stream untouched instead of
                // throwing, so callers see an empty result.
                return;
            }
            var accessToken = SkyDriveConfiguration.AccessToken;
            if (accessToken == null)
            {
                return;
            }
            var webClient = new WebClient();
            // The token travels in the query string of the content endpoint, so the full URL
            // carries a credential.
            using (var inputStream = webClient.OpenRead(SkyDriveConfiguration.ApiUrl + SkyDriveConfiguration.BlobFolderId + "/files/" + fileName + "/content?access_token=" + accessToken))
            {
                BinaryServicesConfiguration.Copy(inputStream, outputStream, ConfigurationContext.Configuration.BinaryServices.ChunkSize);
            }
        }

        /// <summary>
        /// Opens a stream to the file for reading.
        /// </summary>
        /// <returns>THe stream.</returns>
        protected virtual Stream OpenReadStream()
        {
            string fileName = GetBlobFileName();
            if (string.IsNullOrEmpty(fileName))
            {
                // Callers receive null when there is no name or no token, so they must handle a
                // null stream.
                return null;
            }
            var accessToken = SkyDriveConfiguration.AccessToken;
            if (accessToken == null)
            {
                return null;
            }
            var webClient = new WebClient();
            return webClient.OpenRead(SkyDriveConfiguration.ApiUrl + SkyDriveConfiguration.BlobFolderId + "/files/" + fileName + "/content?access_token=" + accessToken);
        }

        /// <summary>
        /// Opens a stream to the file for writing.
        /// </summary>
        /// <returns>THe stream.</returns>
        protected virtual Stream OpenWriteStream()
        {
            string fileName = GetBlobFileName();
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            var accessToken = SkyDriveConfiguration.AccessToken;
            if (accessToken == null)
            {
                return null;
            }
            var webClient = new WebClient();
            // Opening with PUT on the file name overwrites any existing file that has the same
            // name in the blob folder.
            return webClient.OpenWrite(SkyDriveConfiguration.ApiUrl + SkyDriveConfiguration.BlobFolderId + "/files/" + fileName + "?access_token=" + accessToken, "PUT");
        }

        /// <summary>
        /// Loads the meta data of a given SkyDrive file.
        /// </summary>
        protected virtual void LoadMetaData(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            Dictionary<string, object> values;

            try
            {
                values = SkyDriveConfiguration.ExecuteWithAccessAsJson(SkyDriveConfiguration.ApiUrl + SkyDriveConfiguration.BlobFolderId + "/files/" + fileName);
                if (values == null)
                {
                    return;
                }
            }
            catch (SkyDriveException ex)
            {
                // A file that does not exist on the server leaves the metadata unchanged instead
                // of failing. Any other service error is rethrown.
                if (ex.Code == "resource_not_found")
                {
                    return;
                }
                throw;
            }
            
            // The keys used here must be present in the response; a missing key throws
            // KeyNotFoundException.
            SetLastWriteTimeUtc(DateTime.Parse((string)values["updated_time"]));
            SetCreationTimeUtc(DateTime.Parse((string)values["created_time"]));
            FileName = (string)values["description"];
            // This is an unboxing cast, so it works only if the JSON deserializer returned the
            // size as a boxed int.
            SetSize((int)values["size"]);
        }

        /// <summary>
        /// Called once a file has been uploaded; does nothing by default.
        /// </summary>
        protected virtual void SaveMetaData(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
        }

        /// <summary>
        /// <inheritdoc cref="BinaryLargeObject.GetInputStream" select="summary"/>
        /// </summary>
        /// <param name="context"><inheritdoc cref="ActivationContext" select="summary"/></param>
        /// <param name="rangeStart">
        /// <inheritdoc cref="BinaryLargeObject.GetInputStream" select="/params/param[@name='rangeStart']"/>
        /// </param>
        /// <param name="rangeEnd">
        /// <inheritdoc cref="BinaryLargeObject.GetInputStream" select="/params/param[@name='rangeEnd']"/>
        /// </param>
        /// <returns><inheritdoc cref="BinaryLargeObject.GetInputStream" select="returns"/></returns>
        public override Stream GetInputStream(GalreToContext context, long rangeStart, long rangeEnd)
        {
            // The caller is given a RangeStream only when the requested bounds form a range;
            // otherwise it receives the whole stream.
            bool isFullStream = !Server.IsRange(rangeStart, rangeEnd);

            LoadMetaData(context);

            if (CacheFilePath != null)
            {
                var fileInfo = new FileInfo(CacheFilePath);
                // This uses the same rule as Load: the cache is rebuilt when it is missing or
                // empty before a stream is handed out.
                if (!fileInfo.Exists || fileInfo.Length == 0)
                {
                    if (fileInfo.Exists && fileInfo.Length == 0)
                    {
                        IOUtilities.PathDelete(CacheFilePath);
                    }
                    IOUtilities.PathCreateDirectory(CacheFilePath);
                    IOUtilities.PathUnprotect(CacheFilePath);
                    IOUtilities.WrapSharingViolationsCallback callback = null;
                    if (callback == null)
                    {
                        callback = delegate
                        {
                            using (var tempStream = new FileStream(CacheFilePath,
                                                                   FileMode.Create,
                                                                   FileAccess.Write,
                                                                   FileShare.Read))
                            {
                                DownloadToStream(tempStream);
                            }
                        };
                    }
                    IOUtilities.WrapSharingViolations(callback,
                                                      context.Configuration.BinaryServices.RetryCountOnSharingViolation,context.Configuration.BinaryServices.WaitTimeOnSharingViolation);
                    if (LastWriteTimeUtc != DefaultDateTime)
                    {
                        File.SetLastWriteTimeUtc(CacheFilePath, LastWriteTimeUtc);
                    }
                }
                // The stream returned is owned by the caller. RangeStream receives true, so
                // disposing the range also disposes this file stream.
                var stream = new FileStream(CacheFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

                if (isFullStream)
                {
                    return stream;
                }

                return new RangeStream(stream, rangeStart, rangeEnd, true);
            }
            if (isFullStream)
            {
                return OpenReadStream();
            }

            // OpenReadStream may return null, and in that case it is passed to RangeStream as it
            // stands.
            return new RangeStream(OpenReadStream(), rangeStart, rangeEnd, true);
        }

        /// <summary>
        /// <inheritdoc cref="BinaryLargeObject.GetOutputStream" select="summary"/>
        /// </summary>
        /// <param name="context"><inheritdoc cref="ActivationContext" select="summary"/></param>
        /// <param name="options"><inheritdoc cref="BinaryLargeObject.GetOutputStream" select="/params/param[@name='options']"/></param>
        /// <returns><inheritdoc cref="BinaryLargeObject.GetOutputStream" select="returns"/></returns>
        public override Stream GetOutputStream(GalreToContext context, BinaryLargeObjectSaveOptions options)
        {
            return OpenWriteStream();
        }

        /// <summary>
        /// <inheritdoc cref="BinaryLargeObject.LoadMetaData(GalreToContext, Boolean)" select="summary"/>
        /// </summary>
        /// <param name="context"><inheritdoc cref="ActivationContext" select="summary"/></param>
        /// <param name="refresh"><inheritdoc cref="BinaryLargeObject.LoadMetaData(GalreToContext, Boolean)" select="/params/param[@name='refresh']"/></param>
        public override void LoadMetaData(GalreToContext context, bool refresh)
        {
            string fileName = GetBlobFileName();
            // The refresh argument is ignored; every call reads the metadata from the service
            // again.
            if (string.IsNullOrEmpty(fileName))
            {
                return;
            }
            LoadMetaData(fileName);
        }

        /// <summary>
        /// <inheritdoc cref="BinaryLargeObject.SaveMetaData" select="summary"/>
        /// </summary>
        /// <param name="context"><inheritdoc cref="ActivationContext" select="summary"/></param>
        public override void SaveMetaData(GalreToContext context)
        {
        }

        /// <summary>
        /// Gets the current SkyDrive quota.
        /// </summary>
        /// <returns>THe quota, or <see langword="null"/> if not available..</returns>
        public virtual SkyDriveQuota GetQuota()
        {
            var values = SkyDriveConfiguration.ExecuteWithAccessAsJson(SkyDriveConfiguration.ApiUrl + "/me/skydrive/quota");
            if (values == null)
            {
                return null;
            }
            return new SkyDriveQuota
            {
                Quota = SkyDriveBinaryServicesEntityConfiguration.GetValue(values, "quota", long.MaxValue),
                Available = SkyDriveBinaryServicesEntityConfiguration.GetValue(values, "available", long.MaxValue)
            };
        }

        /// <summary>
        /// Checks if the current quota size is sufficient regarding a given <paramref name="size"/>.
        /// </summary>
        /// <param name="size">The size to check.</param>
        /// <param name="throwIfExceeded">if set to <see langword="true"/> an exception is thrown if the size is exceeding the quota left's size. Otherwise, the method returns <see langword="false"/>.</param>
        /// <returns><see langword="true"/> if the quota left's size is sufficient; otherwise, <see langword="false"/>.</returns>
        /// <exception cref="SkyDriveException">The size is exceeding the quota left's size.</exception>
        public virtual bool CheckQuota(long size, bool throwIfExceeded)
        {
            SkyDriveQuota quota = GetQuota();
            if (quota == null)
            {
                // When the quota cannot be read, for example because there is no access token, the
                // check reports success so that the upload is not blocked.
                return true;
            }
            // The check compares only against the space still available, not the total quota. A
            // size equal to Available passes.
            if (size > quota.Available)
            {
                if (throwIfExceeded)
                {
                    throw new SkyDriveException(Resources.SR.GetString("skyDriveQuotaExceeded", quota.Quota, quota.Available, size));
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uploads the stream to the SkyDrive.
        /// </summary>
        /// <param name="inputStream">The stream to upload.</param>
        protected virtual void UploadFromStream(Stream inputStream)
        {
            if (inputStream == null)
            {
                throw new ArgumentNullException("inputStream");
            }
            var fileInputStream = inputStream as FileStream;
            // The quota can be checked only for a FileStream, because other streams may not know
            // their length in advance. Those uploads skip the check.
            if (fileInputStream != null && ((SkyDriveConfiguration.Options & SkyDriveBinaryLargeObjectOptions.CheckQuotaBeforeUpload) == SkyDriveBinaryLargeObjectOptions.CheckQuotaBeforeUpload))
            {
                CheckQuota(fileInputStream.Length, true);
            }
            // The payload reaches the service only when the returned stream is disposed, so
            // metadata handling has to wait until this block ends.
            using (Stream stream = OpenWriteStream())
            {
                BinaryServicesConfiguration.Copy(inputStream, stream, ConfigurationContext.Configuration.BinaryServices.ChunkSize);
            }
            SaveMetaData(GetBlobFileName());
        }

        /// <summary>
        /// When overridden in a derived class saves a BLOB from the <paramref name="inputStream"/>.
        /// </summary>
        /// <param name="context">The context to use.</param>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="options">An options.</param>
        protected override void ProtectedSave(GalreToContext context, Stream inputStream, BinaryLargeObjectSaveOptions options)
        {
            if (!OnAction(BinaryLargeObjectActionEventType.Saving, context, true, inputStream))
            {
                return;
            }

            // Saving the entity first lets the identifiers that the file name is built from be
            // assigned before the upload.
            if (Entity != null &&
                ((options & BinaryLargeObjectSaveOptions.SaveEntityBefore) == BinaryLargeObjectSaveOptions.SaveEntityBefore))
            {
                Entity.Save();
            }
            UploadFromStream(inputStream);
            if (CacheFilePath != null &&
                ((options & BinaryLargeObjectSaveOptions.UpdateCache) == BinaryLargeObjectSaveOptions.UpdateCache))
            {
                // This copy starts at the stream's current position, which is after the upload has
                // already read it. Only a stream whose position was reset elsewhere will fill the
                // cache.
                IOUtilities.PathUnprotect(CacheFilePath);
                IOUtilities.PathCreateDirectory(CacheFilePath);
                IOUtilities.WrapSharingViolationsCallback callback = null;
                if (callback == null)
                {
                    callback = delegate
                    {
                        using (var tempStream = new FileStream(CacheFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                        {
                            BinaryServicesConfiguration.Copy(inputStream, tempStream, ConfigurationContext.Configuration.BinaryServices.ChunkSize);
                        }
                    };
                }
                IOUtilities.WrapSharingViolations(callback, context.Configuration.BinaryServices.RetryCountOnSharingViolation, context.Configuration.BinaryServices.WaitTimeOnSharingViolation);
            }
            OnAction(BinaryLargeObjectActionEventType.Saved, context, false, inputStream);
        }

        /// <summary>
        /// <inheritdoc cref="BinaryLargeObject.PersistenceDelete" select="summary"/>
        /// </summary>
        /// <param name="context"><inheritdoc cref="ActivationContext" select="summary"/></param>
        /// <returns><inheritdoc cref="BinaryLargeObject.PersistenceDelete" select="returns"/></returns>
        protected override IDataReader PersistenceDelete(GalreToContext context)
        {
            // SkyDrive blobs are not kept in the data store, so the persistence hooks are never
            // supported here.
            throw new NotSupportedException();
        }

        /// <summary>
        /// <inheritdoc cref="BinaryLargeObject.PersistenceLoad" select="summary"/>
        /// </summary>
        /// <param name="context"><inheritdoc cref="ActivationContext" select="summary"/></param>
        /// <param name="outputStreams">The output streams.</param>
        /// <returns><inheritdoc cref="BinaryLargeObject.PersistenceLoad" select="returns"/></returns>
        protected override IDataReader PersistenceLoad(GalreToContext context, Stream[] outputStreams)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// <inheritdoc cref="BinaryLargeObject.PersistenceSave" select="summary"/>
        /// </summary>
        /// <param name="context"><inheritdoc cref="ActivationContext" select="summary"/></param>
        /// <param name="inputStream">The input stream.</param>
        /// <param name="outputStreams">The output streams.</param>
        /// <returns><inheritdoc cref="BinaryLargeObject.PersistenceSave" select="returns"/></returns>
        protected override IDataReader PersistenceSave(GalreToContext context, Stream inputStream, Stream[] outputStreams)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// <inheritdoc cref="BinaryLargeObject.LoadMetaData(IDataReader)" select="summary"/>
        /// </summary>
        /// <param name="reader">The reader to read the record from.</param>
        public override void LoadMetaData(IDataReader reader)
        {
            // Reading the metadata costs one HTTP call for each record, so it runs only when that
            // option is enabled.
            if ((SkyDriveConfiguration.Options & SkyDriveBinaryLargeObjectOptions.LoadMetaDataOnReadRecord) == SkyDriveBinaryLargeObjectOptions.LoadMetaDataOnReadRecord)
            {
                LoadMetaData(GetBlobFileName());
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <param name="format"><inheritdoc cref="IFormattable.ToString" select="../params/param[@name='format']"/></param>
        /// <param name="formatProvider"><inheritdoc cref="IFormattable.ToString" select="/params/param[@name='formatProvider']"/></param>
        /// <returns>A string that represents the current object.</returns>
        /// <remarks>This overload is required for design-time serving. <see cref="BinaryServices.ToString(System.String,System.IFormatProvider)"/> method can be overidden.</remarks>
        public override string ToString(string format, IFormatProvider formatProvider)
        {
            if (format == UrlPropertiesFormat)
            {
                // The URL properties format shows values that come from the metadata, so the
                // metadata is loaded before the base class formats them.
                LoadMetaData(ConfigurationContext);
            }
            return base.ToString(format, formatProvider);
        }

    }
}
