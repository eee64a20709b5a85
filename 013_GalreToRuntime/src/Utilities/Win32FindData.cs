using System;
using System.IO;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Contains information about the file that is found by the FindFirstFile function
    /// </summary>
    public sealed class Win32FindData
    {
        internal Win32FindData()
        {
        }

        //
        // Properties
        //

        /// <summary>
        /// Gets the full name.
        /// </summary>
        /// <value>
        /// The full name.
        /// </value>
        public string FullName { get; internal set; }

        /// <summary>
        /// Gets the attributes.
        /// </summary>
        /// <value>
        /// The attributes.
        /// </value>
        public FileAttributes Attributes { get; internal set; }

        /// <summary>
        /// Gets the creation time.
        /// </summary>
        /// <value>
        /// The creation time.
        /// </value>
        public DateTime CreationTime { get; internal set; }

        /// <summary>
        /// Gets the last access time.
        /// </summary>
        /// <value>
        /// The last access time.
        /// </value>
        public DateTime LastAccessTime { get; internal set; }

        /// <summary>
        /// Gets the last write time.
        /// </summary>
        /// <value>
        /// The last write time.
        /// </value>
        public DateTime LastWriteTime { get; internal set; }

        /// <summary>
        /// Gets the length.
        /// </summary>
        /// <value>
        /// The length.
        /// </value>
        public long Length { get; internal set; }

        /// <summary>
        /// Gets the extension.
        /// </summary>
        /// <value>
        /// The extension.
        /// </value>
        public string Extension
        {
            get
            {
                // A missing name yields an empty extension instead of an exception.
                if (this.FullName == null)
                    return String.Empty;

                return Path.GetExtension(this.FullName);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is directory.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is directory; otherwise, <c>false</c>.
        /// </value>
        public bool IsDirectory
        {
            get
            {
                // Other attribute bits do not affect the result; only the Directory flag is
                // tested.
                return (this.Attributes & FileAttributes.Directory) == FileAttributes.Directory;
            }
        }

        //
        // Object methods
        //

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            // This returns null when FullName is not set.
            return this.FullName;
        }
    }
}
