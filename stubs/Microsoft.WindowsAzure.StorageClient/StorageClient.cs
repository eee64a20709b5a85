// Stand-in for Microsoft.WindowsAzure.StorageClient 1.x: CloudStorageAccount, CloudBlobClient,
// CloudBlobContainer, CloudBlob, BlobStream and StorageClientException, over a local folder.
// A container is a directory and a blob is a file in it, named by the escaped blob name; metadata
// and content type are kept in a "<blob>.metadata" file next to it. The folder is the
// "BlobEndpoint" of the connection string when it is a file path or file: URI, else
// <temp>/StorageClient/<AccountName> ("devstoreaccount1" for UseDevelopmentStorage=true).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using Microsoft.WindowsAzure.StorageClient;

namespace Microsoft.WindowsAzure
{
    public class CloudStorageAccount
    {
        private CloudStorageAccount(string rootPath)
        {
            RootPath = rootPath;
        }

        public string RootPath { get; private set; }

        public static CloudStorageAccount Parse(string connectionString)
        {
            if (connectionString == null)
                throw new ArgumentNullException("connectionString");

            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string part in connectionString.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = part.IndexOf('=');
                if (equals <= 0)
                    throw new FormatException("Invalid account string.");

                values[part.Substring(0, equals).Trim()] = part.Substring(equals + 1).Trim();
            }

            string value;
            if (values.TryGetValue("BlobEndpoint", out value))
            {
                Uri uri;
                if (Uri.TryCreate(value, UriKind.Absolute, out uri) && uri.IsFile)
                    return new CloudStorageAccount(uri.LocalPath);

                if (Path.IsPathRooted(value))
                    return new CloudStorageAccount(value);
            }

            string accountName;
            if (values.TryGetValue("UseDevelopmentStorage", out value) && string.Equals(value, "true", StringComparison.OrdinalIgnoreCase))
            {
                accountName = "devstoreaccount1";
            }
            else if (!values.TryGetValue("AccountName", out accountName))
            {
                throw new FormatException("Invalid account string.");
            }

            // Any other account string ends in a folder under the temp path, with account keys and
            // HTTP endpoints ignored; the library sends every call to the storage service over
            // HTTP instead.
            return new CloudStorageAccount(Path.Combine(Path.Combine(Path.GetTempPath(), "StorageClient"), accountName));
        }

        /// <summary>
        /// Reads the account string from the application settings under that name.
        /// </summary>
        public static CloudStorageAccount FromConfigurationSetting(string settingName)
        {
            // This stub reads the app settings directly and needs no setting publisher; the
            // library throws until SetConfigurationSettingPublisher has been called, whatever the
            // settings hold.
            string value = System.Configuration.ConfigurationManager.AppSettings[settingName];
            if (value == null)
                throw new InvalidOperationException("SetConfigurationSettingPublisher needs to be called before FromConfigurationSetting can be used");

            return Parse(value);
        }

        public CloudBlobClient CreateCloudBlobClient()
        {
            return new CloudBlobClient(RootPath);
        }
    }
}

namespace Microsoft.WindowsAzure.StorageClient
{
    public enum StorageErrorCode
    {
        None = 0,
        ResourceNotFound = 3,
        ContainerNotFound = 12,
        BlobNotFound = 13,
    }

    public class StorageClientException : Exception
    {
        public StorageClientException(StorageErrorCode errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public StorageErrorCode ErrorCode { get; private set; }
    }

    public class CloudBlobClient
    {
        internal CloudBlobClient(string rootPath)
        {
            RootPath = rootPath;
        }

        public string RootPath { get; private set; }

        public CloudBlobContainer GetContainerReference(string containerAddress)
        {
            return new CloudBlobContainer(Path.Combine(RootPath, containerAddress));
        }
    }

    public class CloudBlobContainer
    {
        internal CloudBlobContainer(string path)
        {
            LocalPath = path;
        }

        public string LocalPath { get; private set; }

        public bool CreateIfNotExist()
        {
            if (Directory.Exists(LocalPath))
                return false;

            Directory.CreateDirectory(LocalPath);
            return true;
        }

        public CloudBlob GetBlobReference(string blobAddressUri)
        {
            return new CloudBlob(this, blobAddressUri);
        }
    }

    public class BlobProperties
    {
        public string ContentType { get; set; }

        public DateTime LastModifiedUtc { get; internal set; }

        public long Length { get; internal set; }
    }

    public class BlobStream : FileStream
    {
        internal BlobStream(string path, FileMode mode, FileAccess access)
            : base(path, mode, access, access == FileAccess.Read ? FileShare.Read : FileShare.None)
        {
        }
    }

    public class CloudBlob
    {
        private readonly CloudBlobContainer _container;

        internal CloudBlob(CloudBlobContainer container, string name)
        {
            _container = container;
            Name = name;
            Properties = new BlobProperties();
            Metadata = new NameValueCollection();
        }

        public string Name { get; private set; }

        public BlobProperties Properties { get; private set; }

        public NameValueCollection Metadata { get; private set; }

        private string FilePath
        {
            get { return Path.Combine(_container.LocalPath, Uri.EscapeDataString(Name)); }
        }

        private string MetadataPath
        {
            get { return FilePath + ".metadata"; }
        }

        private void EnsureExists()
        {
            if (!Directory.Exists(_container.LocalPath))
                throw new StorageClientException(StorageErrorCode.ResourceNotFound, "The specified container does not exist.");

            if (!File.Exists(FilePath))
                throw new StorageClientException(StorageErrorCode.ResourceNotFound, "The specified blob does not exist.");
        }

        private void EnsureContainer()
        {
            if (!Directory.Exists(_container.LocalPath))
                throw new StorageClientException(StorageErrorCode.ResourceNotFound, "The specified container does not exist.");
        }

        public bool DeleteIfExists()
        {
            if (!File.Exists(FilePath))
                return false;

            File.Delete(FilePath);
            if (File.Exists(MetadataPath))
                File.Delete(MetadataPath);

            return true;
        }

        public void FetchAttributes()
        {
            EnsureExists();
            FileInfo info = new FileInfo(FilePath);
            Properties.Length = info.Length;
            Properties.LastModifiedUtc = info.LastWriteTimeUtc;
            Properties.ContentType = null;
            Metadata.Clear();
            if (!File.Exists(MetadataPath))
                return;

            foreach (string line in File.ReadAllLines(MetadataPath))
            {
                int equals = line.IndexOf('=');
                if (equals <= 0)
                    continue;

                string name = Uri.UnescapeDataString(line.Substring(0, equals));
                string value = Uri.UnescapeDataString(line.Substring(equals + 1));
                if (name == "$ContentType")
                {
                    Properties.ContentType = value;
                }
                else
                {
                    Metadata[name] = value;
                }
            }
        }

        public void SetMetadata()
        {
            EnsureExists();
            WriteMetadata();
        }

        private void WriteMetadata()
        {
            List<string> lines = new List<string>();
            if (Properties.ContentType != null)
                lines.Add("$ContentType=" + Uri.EscapeDataString(Properties.ContentType));

            foreach (string name in Metadata.AllKeys)
            {
                lines.Add(Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(Metadata[name] ?? string.Empty));
            }

            File.WriteAllLines(MetadataPath, lines.ToArray());
        }

        public void UploadFromStream(Stream source)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            EnsureContainer();
            using (FileStream file = File.Create(FilePath))
            {
                source.CopyTo(file);
            }

            WriteMetadata();
        }

        public void DownloadToStream(Stream target)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            EnsureExists();
            using (FileStream file = File.OpenRead(FilePath))
            {
                file.CopyTo(target);
            }
        }

        public BlobStream OpenRead()
        {
            EnsureExists();
            return new BlobStream(FilePath, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// The file is created or emptied as soon as this stream opens; in the library the blob
        /// changes only when the stream is committed or closed.
        /// </summary>
        public BlobStream OpenWrite()
        {
            EnsureContainer();
            return new BlobStream(FilePath, FileMode.Create, FileAccess.Write);
        }
    }
}
