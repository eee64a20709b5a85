using System;
using System.Drawing;
using System.IO;

namespace GalreTo.Runtime.BinaryServices
{
    /// <summary>
    /// Gets the icon shown for a file extension and the path of its cached image.
    /// </summary>
    public static class FileExtensionIcon
    {
        /// <summary>
        /// Gets the 32x32 icon of a file extension.
        /// </summary>
        public static Icon GetFromExtension(string extension)
        {
            return GetFromExtension(extension, false);
        }

        /// <summary>
        /// Gets the icon of a file extension: the icon the system associates with a file of that extension
        /// (the application icon when there is none), 16x16 when small, else 32x32.
        /// </summary>
        public static Icon GetFromExtension(string extension, bool small)
        {
            if (extension == null)
                throw new ArgumentNullException("extension");

            Icon icon = null;
            string path = Path.Combine(Path.GetTempPath(), "icon" + (extension.StartsWith(".") ? extension : "." + extension));
            try
            {
                if (!File.Exists(path))
                {
                    File.WriteAllBytes(path, new byte[0]);
                }
                icon = Icon.ExtractAssociatedIcon(path);
            }
            catch (Exception)
            {
                // no association: fall back below
            }

            if (icon == null)
            {
                icon = SystemIcons.Application;
            }
            int size = small ? 16 : 32;
            return new Icon(icon, size, size);
        }

        /// <summary>
        /// Gets the path of the cached image of a file extension's icon, under the context's icon cache.
        /// </summary>
        /// <param name="context">The context whose binary services configuration holds the icon cache directory.</param>
        /// <param name="extension">The file extension.</param>
        /// <param name="imageExtension">The extension of the image file (for instance ".png").</param>
        /// <param name="small">Whether the icon is the 16x16 one.</param>
        public static string GetFilePath(GalreToContext context, string extension, string imageExtension, bool small)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            if (extension == null)
                throw new ArgumentNullException("extension");

            string name = extension.TrimStart('.') + (small ? ".16" : ".32") + imageExtension;
            return Path.Combine(context.Configuration.BinaryServices.IconCacheDirectoryPath, name);
        }
    }
}
