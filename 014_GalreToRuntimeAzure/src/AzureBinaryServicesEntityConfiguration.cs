/*
 * Builds the Azure storage settings for one entity's binary properties from its XML configuration.
 * Construct reads the blob URL format, the container name and the storage account, then creates a
 * blob client and a container reference. AzureBinaryLargeObject instances read these properties
 * for every blob operation. ResetBlobContainer later rebinds the container to a different account
 * under the same name.
 */
using System;
using System.Configuration;
using System.Data;
using System.Text;
using System.Xml;
using GalreTo.Runtime;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Utilities;
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.StorageClient;

namespace GalreTo.Runtime.Azure
{
    public class AzureBinaryServicesEntityConfiguration : BinaryServicesEntityConfiguration
    {
        private CloudBlobClient _client;

        public AzureBinaryServicesEntityConfiguration(GalreToContext context, string entityFullTypeName)
            : base(context, entityFullTypeName)
        {
        }

        /// <summary>
        /// Each attribute is looked up on the entity element and on the shared binary-services
        /// element, with a built-in default when it is absent.
        /// </summary>
        protected override void Construct(GalreToContext context, string entityFullTypeName, XmlElement element)
        {
            base.Construct(context, entityFullTypeName, element);

            // This forces entities with this configuration to use AzureBinaryLargeObject.
            this.BinaryLargeObjectTypeName = typeof(AzureBinaryLargeObject).AssemblyQualifiedName;

            this.BlobUrlFormat = ConvertUtilities.Nullify(GetXmlAttribute<string>("cloudBlobReferenceFormat", null, new XmlElement[] { element, context.Configuration.BinaryServices.Element }), true);
            if (this.BlobUrlFormat == null)
            {
                this.BlobUrlFormat = "{0}/{1}/{2}";
            }

            this.BlobContainerName = ConvertUtilities.Nullify(GetXmlAttribute<string>("cloudBlobContainer", null, new XmlElement[] { element, context.Configuration.BinaryServices.Element }), true);
            if (this.BlobContainerName == null)
            {
                this.BlobContainerName = "cf-{0}";
            }

            // The slot name fills {0}. The result is then lowercased and sanitized, so "cf-{0}"
            // with slot "My__Slot" becomes "cf-myslot".
            this.BlobContainerName = GetValidContainerName(string.Format(this.BlobContainerName, context.SlotName).ToLowerInvariant());
            CloudStorageAccount account;
            // A named configuration setting takes precedence over a connection string. When
            // neither is given, the connection string defaults to "UseDevelopmentStorage=true".
            string storageAccount = ConvertUtilities.Nullify(GetXmlAttribute<string>("cloudStorageAccountConfigurationSetting", null, new XmlElement[] { element, context.Configuration.BinaryServices.Element }), true);
            if (storageAccount == null)
            {
                string connectionString = ConvertUtilities.Nullify(GetXmlAttribute<string>("cloudStorageAccountConnectionString", "UseDevelopmentStorage=true", new XmlElement[] { element, context.Configuration.BinaryServices.Element }), true);
                if (connectionString == null)
                {
                    throw new CodeFluentAzureRuntimeException(Resources.SR.GetString("configError"));
                }

                // A value in braces is the name of a connectionStrings entry, with environment
                // variables expanded. For example, "{Blobs}" looks up the entry "Blobs", and an
                // unknown name throws.
                if (connectionString.StartsWith("{") && connectionString.EndsWith("}"))
                {
                    string key = ConvertUtilities.ExpandEnvironmentVariables(connectionString.Substring(1, connectionString.Length - 2));
                    ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[key];
                    if (settings == null)
                    {
                        throw new CodeFluentAzureRuntimeException(Resources.SR.GetString("invalidCnxIndex", key));
                    }
                    connectionString = settings.ConnectionString;
                }

                account = CloudStorageAccount.Parse(connectionString);
            }
            else
            {
                account = CloudStorageAccount.FromConfigurationSetting(storageAccount);
            }

            this._client = account.CreateCloudBlobClient();

            this.BlobContainer = this._client.GetContainerReference(this.BlobContainerName);
        }

        public virtual string BlobContainerName
        {
            get;
            protected set;
        }

        public virtual string BlobUrlFormat
        {
            get;
            protected set;
        }

        public virtual CloudBlobContainer BlobContainer
        {
            get;
            protected set;
        }

        /// <summary>
        /// Only the account changes. BlobContainerName is kept, and the container is not created
        /// here.
        /// </summary>
        public virtual void ResetBlobContainer(string connectionString)
        {
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            CloudStorageAccount account = CloudStorageAccount.Parse(connectionString);
            this._client = account.CreateCloudBlobClient();
            this.BlobContainer = this._client.GetContainerReference(BlobContainerName);
        }

        /// <summary>
        /// Keeps digits and lowercase ASCII letters, plus hyphens after the first character, and
        /// drops a hyphen that directly follows a hyphen. Anything else is dropped, including a
        /// non-alphanumeric first character. Results under 3 characters get "-pad", so "ab" becomes
        /// "ab-pad", and results over 63 are cut to 63.
        /// </summary>
        public static string GetValidContainerName(string text)
        {
            if (text == null)
            {
                throw new ArgumentNullException("text");
            }

            text = text.ToLowerInvariant();
            StringBuilder b = new StringBuilder();
            bool previous = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (i == 0)
                {
                    if (IsContainerRange(c))
                    {
                        b.Append(c);
                    }

                    continue;
                }

                if (c == '-')
                {
                    if (previous)
                    {
                        continue;
                    }
                    previous = true;
                }
                else
                {
                    // Any other character resets the run, including a character that is dropped.
                    previous = false;
                }

                if (IsContainerRange(c) || c == '-')
                {
                    b.Append(c);
                }
            }

            string name = b.ToString();
            if (name.Length < 3)
            {
                return name + "-pad";
            }
            if (name.Length > 63)
            {
                return name.Substring(0, 63);
            }
            return name;
        }

        private static bool IsContainerRange(char c)
        {
            return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'z');
        }
    }
}
