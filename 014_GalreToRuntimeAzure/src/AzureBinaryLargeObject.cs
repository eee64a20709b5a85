/*
 * Stores an entity property's binary content as a blob in Azure storage, with an optional local
 * cache file. The blob name comes from GetBlobUrl, and the container from the entity's
 * AzureConfiguration. Reads either stream straight from the blob or fill the cache file first and
 * serve from it. Save uploads the stream, then writes the file times, attributes and name as blob
 * metadata, which LoadMetaData(CloudBlob) reads back. DownloadToStream treats a missing blob as
 * empty output, so an empty cache file is always treated as "not cached" and fetched again.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Text;
using GalreTo.Runtime;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Utilities;
using Microsoft.WindowsAzure.StorageClient;

namespace GalreTo.Runtime.Azure
{
    public class AzureBinaryLargeObject : BinaryLargeObject
    {
        public AzureBinaryLargeObject(GalreToContext context, IGalreToEntity entity)
            : base(context, entity)
        {
        }

        /// <summary>
        /// Joins the identifier values with '|' and formats them with
        /// AzureConfiguration.BlobUrlFormat, passing {0} type name, {1} property name, {2} joined
        /// identifiers and {3} the current user. For example, identifiers [42, "A"] under the
        /// default "{0}/{1}/{2}" give "Ns.Customer/Photo/42|A". It returns null when there are no
        /// identifiers.
        /// </summary>
        public virtual string GetBlobUrl()
        {
            object[] identifiers = IdentifiersValues;
            if (identifiers == null || identifiers.Length == 0)
            {
                return null;
            }

            StringBuilder i = new StringBuilder();
            foreach (object id in identifiers)
            {
                if (i.Length > 0)
                {
                    i.Append('|');
                }

                i.Append(id);
            }

            GalreToUser user = GalreToUser.Current;
            string url = string.Format(AzureConfiguration.BlobUrlFormat, this.EntityClrFullTypeName, this.PropertyName, i, user);
            return url;
        }

        private AzureBinaryServicesEntityConfiguration _azureConfiguration;

        /// <summary>
        /// Resolved lazily on first use and then reused for the object's lifetime.
        /// </summary>
        public virtual AzureBinaryServicesEntityConfiguration AzureConfiguration
        {
            get
            {
                if (_azureConfiguration == null)
                {
                    BinaryServicesEntityConfiguration configuration = ConfigurationContext.Configuration.BinaryServices.GetEntityConfiguration(this.EntityClrFullTypeName);
                    _azureConfiguration = configuration as AzureBinaryServicesEntityConfiguration;
                    if (_azureConfiguration == null)
                    {
                        // The entity's binary-services configuration has to be the Azure subtype,
                        // because the container and URL format come from it.
                        throw new CodeFluentAzureRuntimeException(Resources.SR.GetString("configError", configuration.GetType().FullName));
                    }
                }

                return _azureConfiguration;
            }
        }

        /// <summary>
        /// Only UploadFromStream calls this, so the container is created on the first write. The
        /// read and delete paths assume it already exists.
        /// </summary>
        protected virtual void CheckContainer()
        {
            AzureConfiguration.BlobContainer.CreateIfNotExist();
        }

        /// <summary>
        /// DeleteIfExists makes deleting a blob that is already gone a no-op.
        /// </summary>
        public override void Delete(GalreToContext context)
        {
            CloudBlob blob = AzureConfiguration.BlobContainer.GetBlobReference(GetBlobUrl());
            blob.DeleteIfExists();
        }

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

            // A BeforeLoad handler can cancel the load. In that case nothing is written and
            // AfterLoad is not raised.
            if (!OnAction(BinaryLargeObjectActionEventType.BeforeLoad, context, true, outputStream))
            {
                return;
            }

            LoadMetaData(context);

            if (CacheFilePath != null)
            {
                FileInfo info = new FileInfo(CacheFilePath);
                // An empty cache file is treated like a missing one. A missing blob downloads as
                // zero bytes, so it would otherwise stay stuck as a valid cache.
                if (!info.Exists || info.Length == 0L)
                {
                    if (info.Exists)
                    {
                        IOUtilities.PathDelete(CacheFilePath);
                    }

                    IOUtilities.PathCreateDirectory(CacheFilePath);
                    IOUtilities.PathUnprotect(CacheFilePath);
                    // The download is retried on sharing violations using the configured retry
                    // count and wait time. FileShare.Read lets other readers open the file while
                    // it is being written.
                    IOUtilities.WrapSharingViolations(() =>
                    {
                        using (FileStream output = new FileStream(CacheFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                        {
                            DownloadToStream(output);
                        }
                    }, context.Configuration.BinaryServices.RetryCountOnSharingViolation, context.Configuration.BinaryServices.WaitTimeOnSharingViolation);
                    // This stamps the cache file with the blob's write time, unless that time is
                    // still the default placeholder.
                    if (LastWriteTimeUtc != DefaultDateTime)
                    {
                        File.SetLastWriteTimeUtc(CacheFilePath, LastWriteTimeUtc);
                    }
                }

                using (FileStream stream = new FileStream(CacheFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The reported size is the byte count actually copied out of the cache file,
                    // in chunks of the configured size.
                    SetSize(BinaryServicesConfiguration.Copy(stream, outputStream, ConfigurationContext.Configuration.BinaryServices.ChunkSize));
                }
            }
            else
            {
                // With no cache path configured, the blob is streamed straight to the caller.
                DownloadToStream(outputStream);
            }

            OnAction(BinaryLargeObjectActionEventType.AfterLoad, context, false, outputStream);
        }

        /// <summary>
        /// This fills the cache file without returning content. refresh forces a download even when
        /// a non-empty cache file exists. deleteIfEmpty removes a zero-byte result.
        /// </summary>
        public override void LoadCache(GalreToContext context, bool refresh, bool deleteIfEmpty)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            if (CacheFilePath == null)
            {
                // This method has no meaning without a cache path.
                throw new InvalidOperationException();
            }

            if (!OnAction(BinaryLargeObjectActionEventType.BeforeLoadCache, context, true, new object[] { refresh, deleteIfEmpty }))
            {
                return;
            }

            FileInfo info = new FileInfo(CacheFilePath);
            // An empty cache file is always deleted and downloaded again. A non-empty one is kept
            // unless refresh is true.
            if (info.Exists && info.Length == 0L)
            {
                IOUtilities.PathDelete(CacheFilePath);
            }
            else if (info.Exists && !refresh)
            {
                return;
            }

            LoadMetaData(context);
            IOUtilities.PathCreateDirectory(CacheFilePath);
            IOUtilities.PathUnprotect(CacheFilePath);
            IOUtilities.WrapSharingViolations(() =>
            {
                using (FileStream output = new FileStream(CacheFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    DownloadToStream(output);
                }
            }, context.Configuration.BinaryServices.RetryCountOnSharingViolation, context.Configuration.BinaryServices.WaitTimeOnSharingViolation);
            info.Refresh();
            if (info.Exists)
            {
                if (info.Length == 0L)
                {
                    // When the download produced nothing and deleteIfEmpty is set, the method
                    // returns early, so AfterLoadCache is not raised.
                    if (deleteIfEmpty)
                    {
                        info.Delete();
                        return;
                    }
                }

                if (LastWriteTimeUtc != DefaultDateTime)
                {
                    File.SetLastWriteTimeUtc(CacheFilePath, LastWriteTimeUtc);
                }
            }
            OnAction(BinaryLargeObjectActionEventType.AfterLoadCache, context, false, new object[] { refresh, deleteIfEmpty });
        }

        /// <summary>
        /// A ResourceNotFound error is swallowed, so a missing blob leaves outputStream untouched
        /// and the caller sees zero bytes. Every other storage error propagates.
        /// </summary>
        protected virtual void DownloadToStream(Stream outputStream)
        {
            if (outputStream == null)
            {
                throw new ArgumentNullException("outputStream");
            }

            CloudBlob blob = AzureConfiguration.BlobContainer.GetBlobReference(GetBlobUrl());
            try
            {
                blob.DownloadToStream(outputStream);
            }
            catch (StorageClientException ex)
            {
                if (ex.ErrorCode != StorageErrorCode.ResourceNotFound)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// The caller owns the returned stream and must dispose it.
        /// </summary>
        protected virtual BlobStream OpenReadStream()
        {
            CloudBlob blob = AzureConfiguration.BlobContainer.GetBlobReference(GetBlobUrl());
            return blob.OpenRead();
        }

        protected virtual BlobStream OpenWriteStream()
        {
            CloudBlob blob = AzureConfiguration.BlobContainer.GetBlobReference(GetBlobUrl());
            return blob.OpenWrite();
        }

        /// <summary>
        /// Fills this object's properties from the blob. A missing blob is tolerated, and the
        /// values then come from the unfetched reference. Metadata written by SaveMetaData
        /// overrides the blob's own LastModifiedUtc.
        /// </summary>
        protected virtual void LoadMetaData(CloudBlob blob)
        {
            if (blob == null)
            {
                throw new ArgumentNullException("blob");
            }

            try
            {
                blob.FetchAttributes();
            }
            catch (StorageClientException ex)
            {
                if (ex.ErrorCode != StorageErrorCode.ResourceNotFound)
                {
                    throw;
                }
            }

            this.ContentType = blob.Properties.ContentType;
            SetLastWriteTimeUtc(blob.Properties.LastModifiedUtc);
            DateTime time;
            // Each time value falls back to DateTime.MinValue when it is absent or cannot be
            // converted, and MinValue means "leave the current value". SaveMetaData writes these
            // times in round-trip "o" format.
            time = ConvertUtilities.ChangeType<DateTime>(GetValue(blob.Metadata, "CreationTimeUtc"), DateTime.MinValue);
            if (time != DateTime.MinValue)
            {
                SetCreationTimeUtc(time);
            }

            time = ConvertUtilities.ChangeType<DateTime>(GetValue(blob.Metadata, "LastWriteTimeUtc"), DateTime.MinValue);
            if (time != DateTime.MinValue)
            {
                SetLastWriteTimeUtc(time);
            }

            time = ConvertUtilities.ChangeType<DateTime>(GetValue(blob.Metadata, "LastAccessTimeUtc"), DateTime.MinValue);
            if (time != DateTime.MinValue)
            {
                SetLastAccessTimeUtc(time);
            }

            // Missing or unparsable attributes become FileAttributes.Normal. A missing FileName
            // never overwrites the current name.
            SetAttributes(ConvertUtilities.ChangeType<FileAttributes>(GetValue(blob.Metadata, "Attributes"), FileAttributes.Normal));
            string name = GetValue(blob.Metadata, "FileName");
            if (!string.IsNullOrEmpty(name))
            {
                this.FileName = name;
            }

            SetSize(blob.Properties.Length);
        }

        /// <summary>
        /// Returns null for a key that is not present, which the callers treat as "no value".
        /// </summary>
        private static string GetValue(System.Collections.Specialized.NameValueCollection dic, string name)
        {
            object value = dic[name];
            if (value == null)
            {
                return null;
            }
            return value.ToString();
        }

        /// <summary>
        /// This mirrors LoadMetaData(CloudBlob). It sets four keys every time and FileName only
        /// when it is non-empty, then pushes them to the service with SetMetadata.
        /// </summary>
        protected virtual void SaveMetaData(CloudBlob blob)
        {
            if (blob == null)
            {
                throw new ArgumentNullException("blob");
            }

            blob.Metadata["CreationTimeUtc"] = this.CreationTimeUtc.ToString("o");
            blob.Metadata["LastWriteTimeUtc"] = this.LastWriteTimeUtc.ToString("o");
            blob.Metadata["LastAccessTimeUtc"] = this.LastAccessTimeUtc.ToString("o");
            blob.Metadata["Attributes"] = Attributes.ToString();
            if (!string.IsNullOrEmpty(FileName))
            {
                blob.Metadata["FileName"] = FileName;
            }

            blob.SetMetadata();
        }

        public override Stream GetInputStream(GalreToContext context, long rangeStart, long rangeEnd)
        {
            // When IsRange is false, the whole content is returned unwrapped. Otherwise it is
            // wrapped in a RangeStream over rangeStart..rangeEnd.
            bool fullRange = !Server.IsRange(rangeStart, rangeEnd);

            LoadMetaData(context);

            if (CacheFilePath != null)
            {
                FileInfo info = new FileInfo(CacheFilePath);
                if (!info.Exists || info.Length == 0L)
                {
                    if (info.Exists)
                    {
                        IOUtilities.PathDelete(CacheFilePath);
                    }

                    IOUtilities.PathCreateDirectory(CacheFilePath);
                    IOUtilities.PathUnprotect(CacheFilePath);
                    IOUtilities.WrapSharingViolations(() =>
                    {
                        using (FileStream output = new FileStream(CacheFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                        {
                            DownloadToStream(output);
                        }
                    }, context.Configuration.BinaryServices.RetryCountOnSharingViolation, context.Configuration.BinaryServices.WaitTimeOnSharingViolation);
                    if (LastWriteTimeUtc != DefaultDateTime)
                    {
                        File.SetLastWriteTimeUtc(CacheFilePath, LastWriteTimeUtc);
                    }
                }

                // The caller owns this FileStream. FileShare.ReadWrite lets a concurrent cache
                // refill proceed while it is open.
                FileStream stream = new FileStream(CacheFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                if (fullRange)
                {
                    return stream;
                }
                return new RangeStream(stream, rangeStart, rangeEnd);

            }
            else
            {
                if (fullRange)
                {
                    return OpenReadStream();
                }
                return new RangeStream(OpenReadStream(), rangeStart, rangeEnd);
            }
        }

        /// <summary>
        /// The options argument is not consulted. The caller writes directly into the blob's write
        /// stream.
        /// </summary>
        public override Stream GetOutputStream(GalreToContext context, BinaryLargeObjectSaveOptions options)
        {
            return OpenWriteStream();
        }

        /// <summary>
        /// Metadata is always fetched from the service, whatever the value of refresh.
        /// </summary>
        public override void LoadMetaData(GalreToContext context, bool refresh)
        {
            CloudBlob blob = AzureConfiguration.BlobContainer.GetBlobReference(GetBlobUrl());
            LoadMetaData(blob);
        }

        /// <summary>
        /// Metadata is written as part of every upload, so this has nothing to do on its own.
        /// </summary>
        public override void SaveMetaData(GalreToContext context)
        {
        }

        /// <summary>
        /// Order matters here. The container is created, the content type is set from the file
        /// name, the content is uploaded, and only then is metadata set, so it applies to the blob
        /// that now exists.
        /// </summary>
        protected virtual void UploadFromStream(Stream inputStream)
        {
            if (inputStream == null)
            {
                throw new ArgumentNullException("inputStream");
            }

            CheckContainer();
            CloudBlob blob = AzureConfiguration.BlobContainer.GetBlobReference(GetBlobUrl());
            if (!string.IsNullOrEmpty(FileName))
            {
                blob.Properties.ContentType = ConfigurationContext.Configuration.BinaryServices.GetContentType(this.FileName);
            }

            blob.UploadFromStream(inputStream);
            SaveMetaData(blob);
        }

        protected override void ProtectedSave(GalreToContext context, Stream inputStream, BinaryLargeObjectSaveOptions options)
        {
            if (!OnAction(BinaryLargeObjectActionEventType.BeforeSave, context, true, inputStream))
            {
                return;
            }

            // When SaveEntity is requested, the entity is saved before the upload calls
            // GetBlobUrl.
            if (Entity != null && (options & BinaryLargeObjectSaveOptions.SaveEntity) == BinaryLargeObjectSaveOptions.SaveEntity)
            {
                Entity.Save();
            }

            UploadFromStream(inputStream);

            if (CacheFilePath != null && (options & BinaryLargeObjectSaveOptions.SaveCache) == BinaryLargeObjectSaveOptions.SaveCache)
            {
                IOUtilities.PathUnprotect(CacheFilePath);
                IOUtilities.PathCreateDirectory(CacheFilePath);
                IOUtilities.WrapSharingViolations(() =>
                {
                    using (FileStream output = new FileStream(CacheFilePath, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        // The cache file is written from inputStream in 64 KiB chunks. It starts
                        // at wherever the upload left the stream's position.
                        BinaryServicesConfiguration.Copy(inputStream, output, 65536);
                    }
                }, context.Configuration.BinaryServices.RetryCountOnSharingViolation, context.Configuration.BinaryServices.WaitTimeOnSharingViolation);
            }

            OnAction(BinaryLargeObjectActionEventType.AfterSave, context, false, inputStream);
        }

        public override void LoadMetaData(IDataReader reader)
        {
        }

        /// <summary>
        /// The "UrlProperties" format reloads metadata first, so the base formatting sees current
        /// blob properties.
        /// </summary>
        public override string ToString(string format, IFormatProvider formatProvider)
        {
            if (format == "UrlProperties")
            {
                LoadMetaData(this.ConfigurationContext);
            }
            return base.ToString(format, formatProvider);
        }
    }
}
