using System.Diagnostics;

namespace GalreTo.Model
{
    /// <summary>
    /// Checks on names the model reads from its files.
    /// </summary>
    internal static class ModelStringExtensions
    {
        /// <summary>
        /// Returns whether the text is a dotted namespace name whose parts are all identifiers
        /// (a letter or '_' followed by letters, digits or '_').
        /// </summary>
        internal static bool IsValidNamespaceIdentifier(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            foreach (string part in text.Split('.'))
            {
                if (part.Length == 0 || !(char.IsLetter(part[0]) || part[0] == '_'))
                    return false;

                foreach (char c in part)
                {
                    if (!char.IsLetterOrDigit(c) && c != '_')
                        return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Finds the process that started the current one.
    /// </summary>
    internal static class ParentProcessUtilities
    {
        /// <summary>
        /// Gets the parent process, read from /proc where the system has it; null where it doesn't
        /// (the caller then counts the process as not started by an IDE).
        /// </summary>
        internal static Process GetParentProcess()
        {
            int id = Process.GetCurrentProcess().Id;
            string status = "/proc/" + id + "/status";
            if (System.IO.File.Exists(status))
            {
                foreach (string line in System.IO.File.ReadAllLines(status))
                {
                    if (line.StartsWith("PPid:", System.StringComparison.Ordinal))
                        return Process.GetProcessById(int.Parse(line.Substring(5).Trim(), System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            return null;
        }
    }
}
