using System;
using System.IO;
using System.Security.Principal;
using System.Collections;
using System.Reflection;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Drawing.Imaging;
using Microsoft.Win32;
using GalreTo.Runtime.Resources;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Helps you to get system, registry or web-friendly content-type.
    /// </summary>
    public sealed class ContentType
    {
        /// <summary>
        /// Gets or sets the default mime content type (unknown extension).
        /// </summary>
        /// <value>The default mime content type.</value>
        public static string DefaultContentType
        {
            get
            {
                return _defaultContentType;
            }
            set
            {
                // Rejecting null means GetWebContentType never falls back to a null result.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                _defaultContentType = value;
            }
        }

        /// <summary>
        /// Shared by both registry lookups. Its keys are MIME types in one method and extensions in
        /// the other, compared ignoring case. Misses are cached as null, so each key hits the
        /// registry only once.
        /// </summary>
        private static readonly Dictionary<string, string> _registryContentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Null until the first web lookup loads it.
        /// </summary>
        private static Hashtable _webContentTypes;
        private static object _syncObject;
        private static string _defaultContentType = "application/octet-stream";
        
        private ContentType()
        {
        }

        private static void GetWebContentTypes()
        {
            // The table is assigned before the metabase is read. If the read throws, it stays
            // empty and non-null, so later calls do not retry and return the default type.
            _webContentTypes = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

            try
            {
                // When no MimeMap node exists, the table stays empty and every lookup gets the
                // default type.
                if (DirectoryEntry.Exists("IIS://localhost/MimeMap"))
                {
                    DirectoryEntry mimeMap = new DirectoryEntry("IIS://localhost/MimeMap");
                    // Entries are COM objects with no static type here. Their Extension and
                    // MimeType properties are therefore read by name through late binding.
                    ArrayList values = new ArrayList((object[])mimeMap.Properties["MimeMap"].Value);
                    for (int i = 0; i < values.Count; i++)
                    {
                        object mimeMapEntry = values[i];
                        if (mimeMapEntry != null)
                        {
                            Type mimeMapEntryType = mimeMapEntry.GetType();
                            string ext = (string)mimeMapEntryType.InvokeMember("Extension", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, mimeMapEntry, null);
                            string mime = (string)mimeMapEntryType.InvokeMember("MimeType", BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, mimeMapEntry, null);
                            // A later entry for the same extension overwrites an earlier one.
                            _webContentTypes[ext] = mime;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The message names the Windows account the read ran under.
                throw new GalreToRuntimeException(SR.GetString("metabaseReadError", "IIS://localhost/MimeMap", WindowsIdentity.GetCurrent().Name), e);
            }
        }

        /// <summary>
        /// Gets the sync object.
        /// </summary>
        /// <value>The sync object.</value>
        internal static object SyncObject
        {
            get
            {
                // If two threads race here, CompareExchange stores only the first object, and both
                // threads return that stored instance.
                if (_syncObject == null)
                {
                    object syncObject = new object();
                    System.Threading.Interlocked.CompareExchange(ref _syncObject, syncObject, null);
                }

                return _syncObject;
            }
        }

        /// <summary>
        /// Gets the registry extension from mime content type.
        /// </summary>
        /// <param name="contentType">Mime content type (for example, text/plain).</param>
        /// <returns>The registry extension.</returns>
        public static string GetRegistryExtension(string contentType)
        {
            if (contentType == null)
            {
                throw new ArgumentNullException("contentType");
            }

            lock (SyncObject)
            {
                string result;

                // A cached null counts as a hit, so unknown types are not looked up again.
                if (!_registryContentTypes.TryGetValue(contentType, out result))
                {
                    // Reads the "Extension" value under HKEY_CLASSES_ROOT\MIME\Database\Content
                    // Type\<contentType>.
                    using (RegistryKey key = Registry.ClassesRoot.OpenSubKey("MIME\\Database\\Content Type\\" + contentType))
                    {
                        object value;
                        if (key != null)
                        {
                            value = key.GetValue("Extension");
                            key.Close();

                            if (value != null)
                            {
                                result = ConvertUtilities.Nullify(value.ToString(), true);
                            }
                        }
                    }

                    // Add cannot hit a duplicate: the lock is held and the lookup just missed.
                    _registryContentTypes.Add(contentType, result);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the registry mime content type from file name.
        /// </summary>
        /// <param name="fileName">Name of a file. For example, image.png could return image/png on my machine.</param>
        /// <returns>The registry content type.</returns>
        public static string GetRegistryContentType(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            // The extension keeps its leading dot, so "image.png" gives ".png". A name with no
            // extension gives an empty string.
            string extension = Path.GetExtension(fileName);

            lock (SyncObject)
            {
                string result;

                if (!_registryContentTypes.TryGetValue(extension, out result))
                {
                    using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(extension))
                    {
                        if (key != null)
                        {
                            object value = key.GetValue("Content Type");
                            key.Close();

                            if (value != null)
                            {
                                result = ConvertUtilities.Nullify(value.ToString(), true);
                            }

                            // The .zip fallback applies only when the extension key exists but has
                            // no usable "Content Type" value.
                            if (result == null)
                            {
                                extension = extension.ToLowerInvariant();

                                // add missing ones
                                if (extension == ".zip")
                                {
                                    result = "application/zip";
                                }
                            }
                        }
                    }

                    // The key may have been lowercased above. Because the comparer ignores case,
                    // it is still absent, and Add does not throw.
                    _registryContentTypes.Add(extension, result);
                }

                return result;
            }
        }

        /// <summary>
        /// Determines whether the specified content type is XML.
        /// </summary>
        /// <param name="contentType">The content type.</param>
        /// <returns>
        /// 	<c>true</c> if the specified content type is XML; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsXml(string contentType)
        {
            if (contentType == null)
            {
                return false;
            }

            // Matches only "text/xml" in any letter case; "application/xml" returns false.
            return contentType.Equals("text/xml", StringComparison.InvariantCultureIgnoreCase);
        }

        internal static bool IsXml2(string contentType)
        {
            if (contentType.EndsWith("/xml", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (contentType.EndsWith("+xml", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (contentType.EndsWith("-xml", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (contentType.EndsWith(";xml", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the perceived content type.
        /// </summary>
        /// <param name="fileName">Name of a file. For instance, image.png could return image/png on my machine.</param>
        public static Perceived GetPerceivedType(string fileName)
        {
            return Perceived.GetPerceivedType(fileName);
        }

        /// <summary>
        /// Gets the Web content type form file name.
        /// </summary>
        /// <param name="imageFormat">The image format (e.g.Bmp).</param>
        /// <returns>The Web content type.</returns>
        public static string GetWebContentType(ImageFormat imageFormat)
        {
            if (imageFormat == null)
            {
                throw new ArgumentNullException("imageFormat");
            }

            return GetWebContentType(ConvertUtilities.FromImageFormat(imageFormat));
        }

        /// <summary>
        /// Gets the Web content type form file name.
        /// </summary>
        /// <param name="fileName">Name of the file. e.g. image.png</param>
        /// <returns>The Web content type.</returns>
        public static string GetWebContentType(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException("fileName");
            }

            string extension = Path.GetExtension(fileName);

            // The table is filled once, on the first call.
            if (_webContentTypes == null)
            {
                GetWebContentTypes();
            }

            // A missing extension yields null from the Hashtable. Keys are compared ignoring case
            // under the current culture.
            string contentType = _webContentTypes[extension] as string;

            // fall-back
            if (contentType != null)
            {
                return contentType;
            }

            // An unknown extension gets DefaultContentType, which starts as
            // application/octet-stream.
            return _defaultContentType;
        }
    }
}
