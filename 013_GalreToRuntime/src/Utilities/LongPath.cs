using System;
using System.IO;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Provides file operations on paths that may be longer than the classic Windows limit; on Windows such paths get the "\\?\" prefix.
    /// </summary>
    public static class LongPath
    {
        private const int MaxPath = 260;

        private static string Prefix(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            if (Environment.OSVersion.Platform != PlatformID.Win32NT || path.Length < MaxPath || path.StartsWith(@"\\?\", StringComparison.Ordinal))
                return path;

            return path.StartsWith(@"\\", StringComparison.Ordinal) ? @"\\?\UNC\" + path.Substring(2) : @"\\?\" + path;
        }

        /// <summary>Gets the last write time of a file.</summary>
        public static DateTime GetLastWriteTime(string path)
        {
            return File.GetLastWriteTime(Prefix(path));
        }

        /// <summary>Gets the attributes of a file.</summary>
        public static FileAttributes GetAttributes(string path)
        {
            return File.GetAttributes(Prefix(path));
        }
    }
}
