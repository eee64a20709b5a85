using System;
using System.ComponentModel;
using GalreTo.Runtime.Utilities;
using System.IO;

namespace GalreTo.Runtime.Compression
{
    /// <summary>
    /// Provides data for the AddingEvent.
    /// </summary>
    public sealed class CabEntryAddingEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the CabEntryAddingEventArgs class with the specified file name.
        /// </summary>
        /// <param name="filePath">The file name.</param>
        /// <param name="name">The cabinet entry name.</param>
        public CabEntryAddingEventArgs(string filePath, string name)
        {
            // The file path is read below for timestamp and attributes, so both arguments are
            // checked before any file-system access.
            if (filePath == null)
                throw new ArgumentNullException("filePath");
            if (name == null)
                throw new ArgumentNullException("name");

            // Stream stays null on this path, which is how a handler tells a file entry from a
            // stream entry.
            this.FilePath = filePath;
            this.Name = name;
            // Timestamp and attributes are taken from the file as it is now; a handler may
            // overwrite them before the entry is written.
            this.DateTime = LongPath.GetLastWriteTime(filePath);
            this.Attributes = LongPath.GetAttributes(filePath);
        }

        /// <summary>
        /// Initializes a new instance of the CabEntryAddingEventArgs class with the specified stream.
        /// </summary>
        /// <param name="stream">The entry stream.</param>
        /// <param name="name">The cabinet entry name.</param>
        /// <param name="dateTime">The cabinet entry date and time. You might want to set time attribute of stream using IO.File.SetLastWriteTimeUtc.</param> 
        /// <param name="attributes">The cabinet entry attributes. The supported attributes are documented in the <see cref="Win32FindData"/>. You might want to set attribute of stream using IO.File.SetAttributes.</param> 
        public CabEntryAddingEventArgs(Stream stream, string name, DateTime dateTime, FileAttributes attributes)
        {
            // FilePath stays null on this path; date and attributes come from the caller because a
            // stream has none of its own.
            if (stream == null)
                throw new ArgumentNullException("stream");
            if (name == null)
                throw new ArgumentNullException("name");

            // The stream is stored as given and is not opened, read or disposed here.
            this.Stream = stream;
            this.Name = name;
            this.DateTime = dateTime;
            this.Attributes = attributes;
        }

        /// <summary>
        /// Gets or sets the file name. Not null when adding a file.
        /// </summary>
        public string FilePath
        {
            get;
            set;
        }

        /// <summary>
        /// The stream to add. Not null when adding a stream.
        /// </summary>
        public Stream Stream
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the cabinet entry name.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the cabinet entry FileTime.
        /// </summary>
        public DateTime DateTime
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the cabinet entry attributes. The supported attributes are documented in the <see cref="Win32FindData"/>. You might want to set attribute of stream using IO.File.SetAttributes.
        /// </summary>
        public FileAttributes Attributes
        {
            get;
            set;
        }
    }
}
