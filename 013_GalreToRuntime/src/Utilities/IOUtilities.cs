using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GalreTo.Runtime;
using GalreTo.Runtime.Resources;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Several utilities for managing I/O.
    /// </summary>
    public static partial class IOUtilities
    {
        /// <summary>
        /// 65536 bytes.
        /// </summary>
        internal const int LohMinSize = 65536;

        /// <summary>The default wrap sharing violations retry count.</summary>
        public const int DefaultWrapSharingViolationsRetryCount = 10;

        /// <summary>The default wrap sharing violations wait time in milliseconds.</summary>
        public const int DefaultWrapSharingViolationsWaitTime = 100;

        /// <summary>Same as System.IO.PathInternal.MaxPath</summary>
        public const int MaxPath = 260;

        /// <summary>
        /// Convers ExtractFileText
        /// </summary>
        /// <param name="stream">Stream</param>
        /// <param name="encoding">encoding</param>
        /// <param name="column">column</param>
        /// <param name="line">line</param>
        /// <param name="totalLines">totalLines</param>
        /// <param name="error">error</param>
        /// <returns>Returns a string fragment corresponding to an error.</returns>
        public static string ExtractFileText(Stream stream, Encoding encoding, int column, int line, int totalLines, string error)
        {
            if (stream == null)
            {
                throw new ArgumentNullException("stream");
            }

            if (encoding == null)
            {
                throw new ArgumentNullException("encoding");
            }

            // Disposing the reader also closes the stream passed in by the caller.
            using (StreamReader sr = new StreamReader(stream, encoding))
            {
                return ExtractText(sr, column, line, totalLines, error);
            }
        }

        /// <summary>
        /// Convers ExtractText
        /// </summary>
        /// <param name="text">text</param>
        /// <param name="column">column</param>
        /// <param name="line">line</param>
        /// <param name="totalLines">totalLines</param>
        /// <param name="error">error</param>
        /// <returns>Returns a string fragment corresponding to an error.</returns>
        public static string ExtractText(string text, int column, int line, int totalLines, string error)
        {
            if (text == null)
            {
                // A null text gives null rather than an exception, unlike the stream and reader
                // overloads.
                return null;
            }
            using (StringReader sr = new StringReader(text))
            {
                return ExtractText(sr, column, line, totalLines, error);
            }
        }

        /// <summary>
        /// Convers ExtractText
        /// </summary>
        /// <param name="reader">reader</param>
        /// <param name="column">column</param>
        /// <param name="line">line</param>
        /// <param name="totalLines">totalLines</param>
        /// <param name="error">error</param>
        /// <returns>Returns a string fragment corresponding to an error.</returns>
        public static string ExtractText(TextReader reader, int column, int line, int totalLines, string error)
        {
            if (reader == null)
            {
                // The name passed here is "stream", not "reader".
                throw new ArgumentNullException("stream");
            }

            int currentLine = 1;
            List<string> lastLines = new List<string>();
            StringBuilder SB = new StringBuilder();
            int i;
            for (; ; )
            {
                i = reader.Read();
                if (i < 0)
                {
                    // A last line with no line break still counts and gets a newline, so every
                    // entry in lastLines ends the same way.
                    if (SB.Length > 0)
                    {
                        SB.Append(Environment.NewLine);
                        lastLines.Add(SB.ToString());
                    }
                    // End of input with no trailing partial line leaves currentLine one past the
                    // last line, so it is stepped back to the last real line.
                    else
                    {
                        --currentLine;
                    }
                    break;
                }
                else if (i == '\n' || i == '\r')
                {
                    // The window holds at most totalLines + 1 lines, because the check runs before
                    // the new line is added. The oldest line is dropped first, so the lines around
                    // the error position are the ones kept.
                    if (lastLines.Count > totalLines)
                    {
                        lastLines.RemoveAt(0);
                    }
                    SB.Append(Environment.NewLine);
                    lastLines.Add(SB.ToString());
                    SB.Length = 0;
                    // Reading stops once totalLines / 2 lines past the error line have been kept.
                    // Example: totalLines 6 and line 10 stop after line 13, so roughly three lines
                    // come before and three after. When line is past the end, the whole text is
                    // read and only the tail window remains.
                    if (currentLine - line >= totalLines / 2)
                    {
                        break;
                    }
                    ++currentLine;
                    // A "\r\n" or "\n\r" pair counts as one line break, so the second character is
                    // read and dropped here. Without this every such pair would add an empty line
                    // and shift all the numbers.
                    if ((i == '\n' && reader.Peek() == '\r') || (i == '\r' && reader.Peek() == '\n'))
                    {
                        reader.Read();
                    }
                }
                else
                {
                    SB.Append((char)i);
                }
            }

            bool errorAppended = false;
            StringBuilder errorSB = new StringBuilder();
            for (int j = 0; j < lastLines.Count; j++)
            {
                // Numbers the kept lines so the last entry is currentLine. Example: currentLine 12
                // with 3 kept lines gives 10, 11, 12.
                int n = currentLine - lastLines.Count + j + 1;
                errorSB.Append(n);
                errorSB.Append('\t');
                errorSB.Append(lastLines[j]);
                // The pointer goes right after the error line. When the line is not among the kept
                // lines, it is added once at the end instead, with spaces only.
                if (n == line)
                {
                    ExtractTextAppendError(errorSB, error, lastLines[j], column);
                    errorAppended = true;
                }
            }

            if (!errorAppended && error != null)
            {
                ExtractTextAppendError(errorSB, error, null, column);
            }

            return errorSB.ToString();
        }

        private static void ExtractTextAppendError(StringBuilder sb, string error, string lastLine, int column)
        {
            if (error == null)
            {
                return;
            }

            sb.Append('\t');
            // When the line is shorter than column, or unknown, the pointer is indented with
            // column plain spaces. Otherwise tabs in the source are copied, so the caret lines up
            // under a tab-expanded line. The tab before this keeps the layout in step with the
            // number-and-tab prefix of each line.
            if (lastLine == null || lastLine.Length < column)
            {
                sb.Append(new string(' ', column));
            }
            else
            {
                for (int k = 0; k < column; k++)
                {
                    if (lastLine[k] == '\t')
                    {
                        sb.Append('\t');
                    }
                    else
                    {
                        sb.Append(' ');
                    }
                }
            }

            sb.Append("^--- ");
            sb.Append(error);
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
        }

        /// <summary>
        /// <para>Whether two paths are equal or not.</para>
        /// <para>Unlike string.Compare(path1, path2, StringComparison.OrdinalIgnoreCase), PathEquals also deals with / and \ issues, and relative paths are computed.</para>
        /// </summary>
        /// <param name="path1">The first path.</param>
        /// <param name="path2">The second path which may be relative to the first one.</param>
        /// <exception cref="ArgumentNullException"><para>path1 is null</para><para>-or-</para><para>path2 is null</para></exception>
        public static bool PathIsEqual(string path1, string path2)
        {
            if (path1 == null)
            {
                throw new ArgumentNullException("path1");
            }

            if (path2 == null)
            {
                throw new ArgumentNullException("path2");
            }

            // A plain case-insensitive match first, so the common case skips the separator
            // rewrite. Nothing else is normalized: "." or ".." segments and trailing separators
            // still make paths differ.
            if (string.Compare(path1, path2, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }

            path1 = path1.Replace(AltDirectorySeparatorChar, DirectorySeparatorChar);
            path2 = path2.Replace(AltDirectorySeparatorChar, DirectorySeparatorChar);
            return string.Compare(path1, path2, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Whether <paramref name="child"/> is itself or any descendant of <paramref name="path"/>.
        /// </summary>
        /// <param name="path">The path of a directory.</param>
        /// <param name="child">The path of a file or directory.</param>
        /// <exception cref="ArgumentNullException"><para>path is null</para><para>-or-</para><para>child is null</para></exception>
        public static bool PathIsChildOrEqual(string path, string child)
        {
            return PathIsChild(path, child) || PathIsEqual(path, child);
        }

        /// <summary>
        /// Whether <paramref name="child"/> is itself or any descendant of <paramref name="path"/>.
        /// </summary>
        /// <param name="path">The path of a directory.</param>
        /// <param name="child">The path of a file or directory.</param>
        /// <exception cref="ArgumentNullException"><para>path is null</para><para>-or-</para><para>child is null</para></exception>
        public static bool PathIsChild(string path, string child)
        {
            return PathIsChild(path, child, true);
        }

        /// <summary>
        /// Whether <paramref name="child"/> is itself or any descendant of <paramref name="path"/>.
        /// </summary>
        /// <param name="path">The path of a directory.</param>
        /// <param name="child">The path of a file or directory.</param>
        /// <param name="normalize">Whether to normalize the paths according to Framework 4.0 restrictions.</param>
        /// <exception cref="ArgumentNullException"><para>path is null</para><para>-or-</para><para>child is null</para></exception>
        public static bool PathIsChild(string path, string child, bool normalize)
        {
            if (path == null)
            {
                throw new ArgumentNullException("path");
            }

            if (child == null)
            {
                throw new ArgumentNullException("child");
            }

            // Only when path fits within MaxPath - 12 is child cut to that length, so over-long
            // children are still judged on their leading part. When the cut falls in the middle of
            // a name, the partial name is dropped back to the last backslash. Only '\\' is looked
            // for, not '/'.
            if (path.Length <= MaxPath - 12)
            {
                if (child.Length > (MaxPath - 12))
                {
                    if (child[MaxPath - 12] == '\\')
                    {
                        child = child.Substring(0, MaxPath - 12);
                    }
                    else
                    {
                        child = child.Substring(0, MaxPath - 12);
                        int i = child.LastIndexOf('\\');
                        if (i >= 0)
                        {
                            child = child.Substring(0, i);
                        }
                    }
                }
            }

            // Trailing separators are stripped so that path.Length + 1 below points past the
            // separator that must follow path inside child.
            while (path.EndsWith(DirectorySeparatorChar.ToString()))
            {
                path = path.Substring(0, path.Length - 1);
            }

            // A child must be at least one character longer than path. So equal paths give false
            // here, and PathIsChildOrEqual checks equality separately.
            if (child.Length < path.Length + 1)
            {
                return false;
            }

            // The rest of child is joined back onto path, and the result must match child ignoring
            // case. This confirms that child starts with path followed by a separator. If that
            // rest is rooted, Path.Combine returns it alone and the match fails.
            string childPrefix = Path.Combine(path, child.Substring(path.Length + 1)).Replace(AltDirectorySeparatorChar, DirectorySeparatorChar);
            child = child.Replace(AltDirectorySeparatorChar, DirectorySeparatorChar);
            return string.Compare(childPrefix, child, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// <para>Makes <paramref name="path2"/> relative to <paramref name="path1"/> if <paramref name="path2"/> is a child of <paramref name="path1"/> (relative paths are computed).</para>
        /// <para>If <paramref name="path2"/> is not a child of <paramref name="path1"/>, then <paramref name="path2"/> is simply returned.</para>
        /// </summary>
        /// <param name="path1">The first path.</param>
        /// <param name="path2">The second path which may be relative to the first one.</param>
        /// <exception cref="ArgumentNullException"><para>path1 is null</para><para>-or-</para><para>path2 is null</para></exception>
        public static string PathMakeRelativeIfChild(string path1, string path2)
        {
            if (PathIsChildOrEqual(path1, path2))
            {
                return PathMakeRelative(path1, path2);
            }

            return path2;
        }

        /// <summary>
        /// Makes <paramref name="path2"/> relative to <paramref name="path1"/>.
        /// </summary>
        /// <param name="path1">The first path.</param>
        /// <param name="path2">The second path which may be relative to the first one.</param>
        /// <exception cref="ArgumentNullException"><para>path1 is null</para><para>-or-</para><para>path2 is null</para></exception>
        public static string PathMakeRelative(string path1, string path2)
        {
            if (path1 == null)
            {
                throw new ArgumentNullException("path1");
            }

            if (path2 == null)
            {
                throw new ArgumentNullException("path2");
            }

            Uri uri1;
            try
            {
                uri1 = new Uri(path1, UriKind.RelativeOrAbsolute);
            }
            catch (Exception ex)
            {
                throw new GalreToRuntimeException(SR.GetString("invalidUri", path1), ex);
            }

            Uri uri2;
            try
            {
                uri2 = new Uri(path2, UriKind.RelativeOrAbsolute);
            }
            catch (Exception ex)
            {
                throw new GalreToRuntimeException(SR.GetString("invalidUri", path2), ex);
            }

            // A path that is not absolute, or a pair with different schemes, cannot be made
            // relative, so path2 comes back unchanged.
            if (!uri1.IsAbsoluteUri || !uri2.IsAbsoluteUri)
            {
                return path2;
            }

            if (string.Compare(uri1.Scheme, uri2.Scheme, StringComparison.OrdinalIgnoreCase) != 0)
            {
                return path2;
            }

            // MakeRelativeUri escapes its result, so it is unescaped back into a readable path.
            // For file URIs, forward slashes are then turned into backslashes.
            string pathRelative = Uri.UnescapeDataString(uri1.MakeRelativeUri(uri2).ToString());
            if (uri1.Scheme != "file")
            {
                return pathRelative;
            }

            return pathRelative.Replace('/', '\\');
        }

        /// <summary>
        /// Checks whether a path has invalid characters or not.
        /// </summary>
        /// <param name="path">A path.</param>
        public static bool PathHasInvalidChars(string path)
        {
            if (path == null)
            {
                return true;
            }

            // Any of " < > | or a control character below 32 makes a path invalid. A null path
            // also counts as invalid.
            for (int i = path.Length - 1; i >= 0; --i)
            {
                switch ((int)path[i])
                {
                    case 34: // "
                    case 60: // <
                    case 62: // >
                    case 124: // |
                        return true;
                }

                if ((int)path[i] < 32)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Encodes a text into URL accepted format.
        /// </summary>
        /// <param name="text">The text to encode, or null.</param>
        public static string UrlEncode(string text)
        {
            if (text == null)
            {
                return null;
            }

            return Uri.EscapeDataString(text);
        }

        /// <summary>
        /// Decodes a text from URL accepted format.
        /// </summary>
        /// <param name="text">The text to decode, or null.</param>
        public static string UrlDecode(string text)
        {
            if (text == null)
            {
                return null;
            }

            // '+' is turned into a space before unescaping, as in form encoding. A literal plus
            // must therefore arrive as %2B. UrlEncode does not produce '+' for spaces.
            return Uri.UnescapeDataString(text.Replace("+", " "));
        }

        /// <summary>
        /// Extracts the string corresponding to the URL of the directory, without any trailing directory separator.
        /// </summary>
        /// <param name="uriString">The URL.</param>
        /// <exception cref="ArgumentNullException">uriString is null.</exception>        
        public static string UrlDirectoryFromUrl(string uriString)
        {
            return UrlDirectoryFromUrl(uriString, false);
        }

        /// <summary>
        /// Extracts the string corresponding to the URL of the directory.
        /// </summary>
        /// <param name="uriString">The URL.</param>
        /// <param name="trailingDirectorySeparator">Whether to add a trailing directory separator or not.</param>
        /// <exception cref="ArgumentNullException">uriString is null.</exception>        
        public static string UrlDirectoryFromUrl(string uriString, bool trailingDirectorySeparator)
        {
            if (uriString == null)
            {
                throw new ArgumentNullException("uriString");
            }

            Uri uri;
            try
            {
                uri = new Uri(uriString);
            }
            catch (Exception ex)
            {
                throw new GalreToRuntimeException(SR.GetString("invalidUri", uriString), ex);
            }

            return DirectoryUrlFromUrl(uri, trailingDirectorySeparator).ToString();
        }

        /// <summary>
        /// Extracts the URL of the directory, without any trailing directory separator.
        /// </summary>
        /// <param name="uri">The URL.</param>
        /// <exception cref="ArgumentNullException">uri is null.</exception>
        public static Uri DirectoryUrlFromUrl(Uri uri)
        {
            return DirectoryUrlFromUrl(uri, false);
        }

        /// <summary>
        /// Extracts the URL of the directory.
        /// </summary>
        /// <param name="uri">The URL.</param>
        /// <param name="trailingDirectorySeparator">Whether to add a trailing directory separator or not.</param>
        /// <exception cref="ArgumentNullException">uri is null.</exception>
        public static Uri DirectoryUrlFromUrl(Uri uri, bool trailingDirectorySeparator)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            string segment = uri.Segments[uri.Segments.Length - 1];
            string directoryUri = uri.Scheme + "://" + uri.Authority + uri.AbsolutePath.Substring(0, uri.AbsolutePath.Length - segment.Length);
            if (trailingDirectorySeparator)
            {
                if (directoryUri[directoryUri.Length - 1] != '/' && directoryUri[directoryUri.Length - 1] != '\\')
                {
                    directoryUri += '/';
                }
            }
            else
            {
                if (directoryUri[directoryUri.Length - 1] == '/' || directoryUri[directoryUri.Length - 1] == '\\')
                {
                    directoryUri = directoryUri.Substring(0, directoryUri.Length - 1);
                }
            }

            try
            {
                return new Uri(directoryUri);
            }
            catch (Exception ex)
            {
                throw new GalreToRuntimeException(SR.GetString("invalidUri", directoryUri), ex);
            }
        }

        /// <summary>
        /// Extracts the scheme, host and port of a <see cref="Uri"/> but no AbsolutePath.
        /// </summary>
        /// <param name="uri">The URI.</param>
        public static string SchemeHostPortFromUrl(Uri uri)
        {
            return SchemeHostPortFromUrl(uri, false);
        }

        /// <summary>
        /// Extracts the scheme, host and port of a <see cref="Uri"/> but no AbsolutePath.
        /// </summary>
        /// <param name="uri">The URI.</param>
        public static string SchemeHostPortFromUrl(Uri uri, bool appendAltDirectorySeparatorChar)
        {
            if (uri == null)
            {
                throw new ArgumentNullException("uri");
            }

            // Only these schemes are rebuilt from their parts. Any other scheme is returned whole.
            if (uri.Scheme != "ftp" && uri.Scheme != "http" && uri.Scheme != "https" && uri.Scheme != "net.pipe"
                    && uri.Scheme != "net.tcp" && uri.Scheme != "news" && uri.Scheme != "nntp")
            {
                // not hierarchical
                return uri.ToString();
            }

            string port;
            if ((uri.Scheme == "http" && uri.Port == 80) || (uri.Scheme == "https" && uri.Port == 443))
            {
                port = null;
            }
            else
            {
                port = ":" + uri.Port;
            }

            if (appendAltDirectorySeparatorChar)
            {
                return uri.Scheme + "://" + uri.Host + port + "/";
            }
            else
            {
                return uri.Scheme + "://" + uri.Host + port;
            }
        }

        /// <summary>
        /// Corresponds to Path.DirectorySeparatorChar.
        /// </summary>
        public static readonly char DirectorySeparatorChar = '\\';

        /// <summary>
        /// Corresponds to Path.AltDirectorySeparatorChar.
        /// </summary>
        public static readonly char AltDirectorySeparatorChar = '/';
    }
}
