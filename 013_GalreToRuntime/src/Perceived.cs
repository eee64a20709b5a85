using System;
using System.IO;
using Microsoft.Win32;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Defines the perceived types of a content.
    /// </summary>
    public enum PerceivedType
    {
        Unknown,
        Text,
        Image,
        Audio,
        Video,
        Compressed,
        Document,
        System,
        Application,
    }
    /// <summary>
    /// Represents the perceived type of a file, read from the registry or deduced from its content type.
    /// </summary>
    public sealed class Perceived
    {
        private Perceived(string extension, PerceivedType perceivedType)
        {
            Extension = extension;
            PerceivedType = perceivedType;
        }

        /// <summary>Gets the file extension, including the dot.</summary>
        public string Extension { get; private set; }

        /// <summary>Gets the perceived type.</summary>
        public PerceivedType PerceivedType { get; private set; }

        /// <summary>
        /// Gets the perceived type of a file name. Returns null when the name has no extension.
        /// </summary>
        /// <param name="fileName">The file name.</param>
        public static Perceived GetPerceivedType(string fileName)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            string extension = Path.GetExtension(fileName);
            if (string.IsNullOrEmpty(extension))
                return null;

            PerceivedType type = PerceivedType.Unknown;
            try
            {
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(extension))
                {
                    string value = key != null ? key.GetValue("PerceivedType") as string : null;
                    if (value != null && Enum.IsDefined(typeof(PerceivedType), ConvertUtilities.Capitalize(value)))
                    {
                        type = (PerceivedType)Enum.Parse(typeof(PerceivedType), value, true);
                    }
                }
            }
            catch (Exception)
            {
                // no registry
            }

            if (type == PerceivedType.Unknown)
            {
                string contentType = ContentType.GetWebContentType(fileName);
                string major = contentType.Split('/')[0];
                if (major == "text" || contentType == "application/xml")
                {
                    type = PerceivedType.Text;
                }
                else if (major == "image")
                {
                    type = PerceivedType.Image;
                }
                else if (major == "audio")
                {
                    type = PerceivedType.Audio;
                }
                else if (major == "video")
                {
                    type = PerceivedType.Video;
                }
                else if (contentType == "application/zip" || contentType == "application/x-zip-compressed")
                {
                    type = PerceivedType.Compressed;
                }
                else if (contentType == "application/pdf" || contentType == "application/msword" || contentType == "application/rtf")
                {
                    type = PerceivedType.Document;
                }
            }
            return new Perceived(extension, type);
        }
    }
}
