using System.ComponentModel;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Provides data for the DirectoryEnumerationOptions.Callback events.
    /// </summary>
    public class Win32FindDataEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the Win32FindDataEventArgs class.
        /// </summary>
        /// <param name="entry">The entry to copy.</param>
        public Win32FindDataEventArgs(Win32FindData entry)
        {
            // The entry is fixed at construction; only Count, RelativeTargetPath and TargetPath
            // change afterwards.
            this.Entry = entry;
        }

        /// <summary>
        /// Gets the entry being copied.
        /// </summary>
        public Win32FindData Entry
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the number of files or directories copied.
        /// </summary>
        public int Count
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the relative target path. If not set, the relative path of the source will be used.
        /// </summary>
        public string RelativeTargetPath
        {
            // Null means the source's relative path is used for the target.
            get;
            set;
        }

        /// <summary>
        /// Gets the entry's full target path.
        /// </summary>
        public string TargetPath
        {
            // Only assembly code sets this, so handlers can read the resolved target but not
            // change it.
            get;
            internal set;
        }
    }
}
