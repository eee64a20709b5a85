using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using GalreTo.Runtime.Resources;

namespace GalreTo.Runtime.Utilities
{
    public static partial class IOUtilities
    {
        /// <summary>
        /// Represents an action retried while it fails with a sharing violation.
        /// </summary>
        public delegate void WrapSharingViolationsCallback();

        /// <summary>
        /// Represents a test deciding whether an error is retried.
        /// </summary>
        public delegate bool WrapSharingViolationsExceptionsCallback(IOException ioe, int retry, int retryCount, int waitTime);

        /// <summary>Determines whether a path names an existing file; invalid paths give false.</summary>
        public static bool FileExists(this string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            try
            {
                return File.Exists(path);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Determines whether a path names an existing file that is not empty.</summary>
        public static bool FileNotEmptyExists(string path)
        {
            if (!FileExists(path))
                return false;

            return new FileInfo(path).Length > 0;
        }

        /// <summary>Determines whether a path names an existing directory; invalid paths give false.</summary>
        public static bool DirectoryExists(string path)
        {
            if (string.IsNullOrEmpty(path))
                return false;

            try
            {
                return Directory.Exists(path);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Creates the directory of a file path.</summary>
        public static void PathCreateDirectory(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            string directory = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        /// <summary>Removes the read-only attribute of a file or of a directory and its content.</summary>
        public static void PathUnprotect(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            if (File.Exists(path))
            {
                FileAttributes attributes = File.GetAttributes(path);
                if ((attributes & FileAttributes.ReadOnly) != 0)
                {
                    File.SetAttributes(path, attributes & ~FileAttributes.ReadOnly);
                }
                return;
            }

            if (Directory.Exists(path))
            {
                foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                {
                    PathUnprotect(file);
                }
            }
        }

        /// <summary>Deletes a file or a directory tree; errors are thrown.</summary>
        public static void PathDelete(string path)
        {
            PathDelete(path, true);
        }

        /// <summary>Deletes a file or a directory tree, read-only ones too. Returns false when it failed and errors are not thrown.</summary>
        public static bool PathDelete(string path, bool throwOnError)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            try
            {
                if (File.Exists(path))
                {
                    PathUnprotect(path);
                    File.Delete(path);
                }
                else if (Directory.Exists(path))
                {
                    PathUnprotect(path);
                    Directory.Delete(path, true);
                }
                return true;
            }
            catch (Exception)
            {
                if (throwOnError)
                    throw;

                return false;
            }
        }

        /// <summary>Deletes a directory, with its content when asked; a missing directory is ignored.</summary>
        public static void DirectoryDelete(string path, bool recursive)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            if (!Directory.Exists(path))
                return;

            if (recursive)
            {
                PathUnprotect(path);
            }
            Directory.Delete(path, recursive);
        }

        /// <summary>Copies a file over another one, creating the target directory.</summary>
        public static void PathOverwrite(string source, string target)
        {
            PathOverwrite(source, target, false);
        }

        /// <summary>Copies a file over another one, creating the target directory; a read-only target is made writable when asked.</summary>
        public static void PathOverwrite(string source, string target, bool unprotect)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (target == null)
                throw new ArgumentNullException("target");

            PathCreateDirectory(target);
            if (unprotect && File.Exists(target))
            {
                PathUnprotect(target);
            }
            File.Copy(source, target, true);
        }

        /// <summary>Moves a file, replacing the target when asked.</summary>
        public static void PathMove(string source, string target, bool overwrite)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            if (target == null)
                throw new ArgumentNullException("target");

            PathCreateDirectory(target);
            if (overwrite && File.Exists(target))
            {
                PathDelete(target);
            }
            File.Move(source, target);
        }

        /// <summary>Determines whether a file can be written in a directory.</summary>
        public static bool PathCheckWriteAccess(string directoryPath)
        {
            if (directoryPath == null)
                throw new ArgumentNullException("directoryPath");

            try
            {
                Directory.CreateDirectory(directoryPath);
                string file = Path.Combine(directoryPath, Guid.NewGuid().ToString("N"));
                File.WriteAllText(file, string.Empty);
                File.Delete(file);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Replaces the characters that are not allowed in file names by '_'.</summary>
        public static string PathToValidFileName(string fileName)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            char[] invalid = Path.GetInvalidFileNameChars();
            StringBuilder sb = new StringBuilder(fileName.Length);
            foreach (char c in fileName)
            {
                sb.Append(Array.IndexOf(invalid, c) >= 0 || c == '\\' || c == '/' || c == ':' || c == '*' || c == '?' || c == '"' || c == '<' || c == '>' || c == '|' ? '_' : c);
            }
            return sb.ToString();
        }

        /// <summary>Reads the first lines of a text file.</summary>
        public static string[] FileReadLines(string filePath, Encoding encoding, int maxLines)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            List<string> lines = new List<string>();
            using (StreamReader reader = encoding != null ? new StreamReader(filePath, encoding) : new StreamReader(filePath, true))
            {
                string line;
                while ((maxLines < 0 || lines.Count < maxLines) && (line = reader.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }
            return lines.ToArray();
        }

        /// <summary>Determines whether an error is a sharing violation or a lock violation.</summary>
        public static bool IsSharingViolation(IOException exception)
        {
            if (exception == null)
                return false;

            int code = Marshal.GetHRForException(exception) & 0xFFFF;
            return code == 32 || code == 33;
        }

        /// <summary>Gets a runtime exception naming a path for a sharing violation, or null for any other error.</summary>
        public static GalreToRuntimeException GetSharingViolationException(string path, Exception exception)
        {
            IOException ioe = exception as IOException;
            if (!IsSharingViolation(ioe))
                return null;

            return new GalreToRuntimeException(SR.GetString("sharingViolation", path), exception);
        }

        /// <summary>Runs an action, retried while it fails with a sharing violation.</summary>
        public static void WrapSharingViolations(WrapSharingViolationsCallback action)
        {
            WrapSharingViolations(action, DefaultWrapSharingViolationsRetryCount, DefaultWrapSharingViolationsWaitTime);
        }

        /// <summary>Runs an action, retried a number of times, with a wait in milliseconds, while it fails with a sharing violation.</summary>
        public static void WrapSharingViolations(WrapSharingViolationsCallback action, int retryCount, int waitTime)
        {
            WrapSharingViolations(action, null, retryCount, waitTime);
        }

        /// <summary>Runs an action, retried while it fails with a sharing violation or an error the test accepts.</summary>
        public static void WrapSharingViolations(WrapSharingViolationsCallback action, WrapSharingViolationsExceptionsCallback exceptionsCallback, int retryCount, int waitTime)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            for (int i = 0; ; i++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException ioe)
                {
                    bool retry = exceptionsCallback != null ? exceptionsCallback(ioe, i, retryCount, waitTime) : IsSharingViolation(ioe);
                    if (!retry || i >= retryCount)
                        throw;

                    if (waitTime > 0)
                    {
                        Thread.Sleep(waitTime);
                    }
                }
            }
        }
    }
}
