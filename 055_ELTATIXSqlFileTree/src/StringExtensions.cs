using System.Text;

namespace ELTATIX.Extensions;

/// <summary>
/// Hex encoding of names and prefixes as the file tree databases store them, and the file listing
/// the tree is built from.
/// </summary>
public static class StringExtensions
{
    private static readonly char[] s_separators = { '/', '\\' };

    /// <summary>
    /// Upper-case hex of the text's UTF-8 bytes; null gives an empty string.
    /// </summary>
    public static string ToHexString(this string text) =>
        string.IsNullOrEmpty(text) ? string.Empty : Convert.ToHexString(Encoding.UTF8.GetBytes(text));

    /// <summary>
    /// Decodes every hex run of the text, keeping the '/' and '\' separators between runs as they are.
    /// </summary>
    public static string FromHexString(this string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }

        var result = new StringBuilder();
        var start = 0;
        for (var i = 0; i <= text.Length; i++)
        {
            if (i == text.Length || Array.IndexOf(s_separators, text[i]) >= 0)
            {
                if (i > start)
                {
                    result.Append(Encoding.UTF8.GetString(Convert.FromHexString(text.AsSpan(start, i - start))));
                }

                if (i < text.Length)
                {
                    result.Append(text[i]);
                }

                start = i + 1;
            }
        }

        return result.ToString();
    }

    /// <summary>
    /// Prefix form of a relative path: each folder name hex-encoded in lower case and followed by
    /// '/', so "a/b" gives "61/62/"; an empty path gives an empty prefix.
    /// </summary>
    public static string ToHexPrefix(this string relativePath)
    {
        if (string.IsNullOrEmpty(relativePath))
        {
            return string.Empty;
        }

        var result = new StringBuilder();
        foreach (var name in relativePath.Split(s_separators, StringSplitOptions.RemoveEmptyEntries))
        {
            result.Append(name.ToHexString().ToLowerInvariant()).Append('/');
        }

        return result.ToString();
    }

    /// <summary>
    /// Relative path of a prefix: the decoded folder names joined by the separator, without a
    /// trailing one; '\' asks for the system's separator.
    /// </summary>
    public static string FromHexPrefix(this string prefix, char separator = '/') =>
        string.Join(separator == '\\' ? Path.DirectorySeparatorChar : separator, (prefix ?? string.Empty).Split(s_separators, StringSplitOptions.RemoveEmptyEntries).Select(x => x.FromHexString()));

    /// <summary>
    /// Files directly in the directory that are worth syncing: hidden and system files, Office
    /// lock files ("~$...") and temporary files (".tmp") are left out.
    /// </summary>
    public static IEnumerable<string> EnumerateFilesWithFilter(this string directory) =>
        new DirectoryInfo(directory).EnumerateFiles()
            .Where(x => (x.Attributes & (FileAttributes.Hidden | FileAttributes.System)) == 0
                && !x.Name.StartsWith("~$", StringComparison.Ordinal)
                && !x.Extension.Equals(".tmp", StringComparison.OrdinalIgnoreCase))
            .Select(x => x.FullName);
}
