using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace GalreTo.Runtime.BinaryServices
{
    /// <summary>
    /// Reads and writes named streams of files, with paths written "file:stream".
    /// On Windows these are NTFS alternate data streams; on other systems "file:stream" is an ordinary file beside "file".
    /// </summary>
    public static class NtfsAlternateStream
    {
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint OPEN_EXISTING = 3;
        private const uint CREATE_ALWAYS = 2;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string name, uint access, FileShare share, IntPtr security, uint creation, uint flags, IntPtr template);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool DeleteFile(string name);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint GetFileAttributes(string name);

        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>Gets the full path of a "file:stream" path.</summary>
        public static string GetFullPath(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            int pos = path.LastIndexOf(':');
            if (pos <= 1 || path.IndexOfAny(new[] { '\\', '/' }, pos) >= 0)
                return Path.GetFullPath(path);

            return Path.GetFullPath(path.Substring(0, pos)) + path.Substring(pos);
        }

        /// <summary>Determines whether named streams can be used for a path: always outside Windows, on NTFS volumes on Windows.</summary>
        public static bool IsSupported(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            if (!IsWindows)
                return true;

            try
            {
                return string.Compare(new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).DriveFormat, "NTFS", StringComparison.OrdinalIgnoreCase) == 0;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Determines whether a stream exists.</summary>
        public static bool Exists(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            if (!IsWindows)
                return File.Exists(path);

            return GetFileAttributes(GetFullPath(path)) != 0xFFFFFFFF;
        }

        /// <summary>Opens a stream for reading.</summary>
        public static FileStream OpenRead(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            if (!IsWindows)
                return File.OpenRead(path);

            return new FileStream(Open(path, GENERIC_READ, OPEN_EXISTING), FileAccess.Read);
        }

        /// <summary>Creates or replaces a stream and opens it for writing.</summary>
        public static FileStream OpenWrite(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            if (!IsWindows)
                return new FileStream(path, FileMode.Create, FileAccess.Write);

            return new FileStream(Open(path, GENERIC_WRITE, CREATE_ALWAYS), FileAccess.Write);
        }

        /// <summary>Deletes a stream; a missing stream is ignored.</summary>
        public static void Delete(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            if (!IsWindows)
            {
                File.Delete(path);
                return;
            }

            if (!DeleteFile(GetFullPath(path)) && Marshal.GetLastWin32Error() != 2)
                throw new Win32Exception();
        }

        /// <summary>Reads the whole text of a stream.</summary>
        public static string ReadAllText(string path)
        {
            using (StreamReader reader = new StreamReader(OpenRead(path), true))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>Writes the whole text of a stream.</summary>
        public static void WriteAllText(string path, string text, Encoding encoding)
        {
            using (StreamWriter writer = new StreamWriter(OpenWrite(path), encoding ?? Encoding.UTF8))
            {
                writer.Write(text);
            }
        }

        private static SafeFileHandle Open(string path, uint access, uint creation)
        {
            SafeFileHandle handle = CreateFile(GetFullPath(path), access, FileShare.Read, IntPtr.Zero, creation, 0, IntPtr.Zero);
            if (handle.IsInvalid)
                throw new Win32Exception();

            return handle;
        }
    }
}
