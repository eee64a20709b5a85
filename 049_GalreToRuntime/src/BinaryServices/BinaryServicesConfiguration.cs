/*
 * Holds the binary services settings of one runtime configuration, along with shared helpers:
 * lazily defaulted values such as the handler path, a process-wide lock object, and stream copy
 * routines that move content through a fixed-size buffer. Clone produces a new settings object,
 * bound to another configuration, that carries the same cached values.
 */
using System;
using System.IO;
using GalreTo.Runtime.ServiceModel;
using GalreTo.Runtime.Web.UI;

namespace GalreTo.Runtime.BinaryServices
{
    public class BinaryServicesConfiguration
    {
        /// <summary>
        /// A mutable static, so changing it affects every later Copy call in the process that
        /// passes no explicit chunk size.
        /// </summary>
        public static int DefaultChunkSize = LohMinSize;

        internal const int LohMinSize = 65536;

        public const string DefaultSubDirectory = "CFBlobs";
        public const string DefaultIconsSubDirectory = "CFIcons";

        private string _cacheDirectoryPath;
        private string _iconCacheDirectoryPath;
        private string _cacheFilePathFormat;
        private string _contentDisposition;
        private string _notFoundDefaultUrl;
        private string _typeName;
        private string _bitsServerUrl;
        private string _bitsServerTempDirectoryPath;
        private Type _type;
        private int _isCacheEnabled = -1;
        private int _autoLoadMetaData = -1;
        private int _isIconCacheEnabled = -1;
        private int _notFoundImageDefaultWidth = -1;
        private int _notFoundImageDefaultHeight = -1;
        private int _useHttpErrors = -1;
        private int _useWebMimeTypes = -1;
        private int _cacheSparseLevel = -1;
        private int _chunkSize = -1;
        private int _waitTimeOnSharingViolation = -1;
        private int _retryCountOnSharingViolation = -1;

        private readonly GalreToConfiguration _configuration;
        
        private static object _syncObject;

        /// <summary>
        /// Created once on first use. CompareExchange keeps only the first object published, so
        /// threads racing here all receive the same lock object and the other threads' objects are
        /// dropped.
        /// </summary>
        internal static object SyncObject
        {
            get
            {
                if (_syncObject == null)
                {
                    object o = new object();
                    System.Threading.Interlocked.CompareExchange(ref _syncObject, o, null);
                }

                return _syncObject;
            }
        }

        internal BinaryServicesConfiguration(GalreToConfiguration configuration)
        {
            _configuration = configuration;
        }

        public BaseBinaryLargeObject CreateObject(IGalreToEntity entity)
        {
            return null;
        }

        public string BaseServerUrl
        {
            get;
            set;
        }

        private string _blobHandlerPath;

        /// <summary>
        /// Falls back to the handler's default path when unset, and assigning null restores that
        /// default on the next read.
        /// </summary>
        public string BlobHandlerPath
        {
            get
            {
                if (_blobHandlerPath == null)
                {
                    _blobHandlerPath = BinaryLargeObjectHttpHandler.HandlerPath;
                }

                return _blobHandlerPath;
            }
            set
            {
                _blobHandlerPath = value;
            }
        }

        public static long Copy(Stream inputStream, Stream outputStream)
        {
            return Copy(inputStream, outputStream, DefaultChunkSize);
        }

        /// <summary>
        /// Reads until Read returns zero, so the input must end; neither stream is rewound, flushed
        /// or closed. Example: a 150000-byte input with 65536-byte chunks gives reads of 65536,
        /// 65536 and 18928 when each read fills what it can, then 0, and the method returns 150000.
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

            // A chunk size of zero ends the loop at once with a result of 0, and a negative size
            // throws when the buffer is allocated.
            byte[] chunk = new byte[chunkSize];
            long size = 0;
            int bytes;

            do
            {
                bytes = inputStream.Read(chunk, 0, chunk.Length);
                if (bytes > 0)
                {
                    outputStream.Write(chunk, 0, bytes);
                    size += bytes;
                }
            }
            while (bytes > 0);

            return size;
        }

        public static long Copy(Stream inputStream, Stream[] outputStreams)
        {
            return Copy(inputStream, outputStreams, DefaultChunkSize);
        }

        /// <summary>
        /// Fans one input out to several outputs, writing each chunk to every output in array order
        /// before the next read. The result counts input bytes once, not once per output.
        /// </summary>
        public static long Copy(Stream inputStream, Stream[] outputStreams, int chunkSize)
        {
            if (inputStream == null)
            {
                throw new ArgumentNullException("inputStream");
            }

            // An empty array is rejected with the same exception as a null one.
            if (outputStreams == null || outputStreams.Length == 0)
            {
                throw new ArgumentNullException("outputStreams");
            }

            byte[] chunk = new byte[chunkSize];
            long size = 0;
            int bytes;

            do
            {
                bytes = inputStream.Read(chunk, 0, chunk.Length);
                if (bytes > 0)
                {
                    // If one write throws, the outputs before it already hold that chunk and the
                    // ones after it do not.
                    for (int i = 0; i < outputStreams.Length; i++)
                    {
                        outputStreams[i].Write(chunk, 0, bytes);
                    }
                    size += bytes;
                }
            }
            while (bytes > 0);

            return size;
        }

        /// <summary>
        /// Copies every cached setting field into a new instance bound to the given configuration;
        /// the copy shares the same strings and Type object.
        /// </summary>
        public virtual BinaryServicesConfiguration Clone(GalreToConfiguration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            return new BinaryServicesConfiguration(configuration)
            {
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
                _notFoundDefaultUrl = _notFoundDefaultUrl,
                _typeName = _typeName,
                _bitsServerUrl = _bitsServerUrl,
                _bitsServerTempDirectoryPath = _bitsServerTempDirectoryPath,
                _type = _type
            };
        }
    }
}
