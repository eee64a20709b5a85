using System;
using System.Diagnostics;

namespace GalreTo.Modeler.Utilities
{
    /// <summary>
    /// Opens folders and documents in the shell's own programs.
    /// </summary>
    public static class WindowsUtilities
    {
        /// <summary>
        /// Opens the folder in the file explorer.
        /// </summary>
        public static void OpenExplorer(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            Process.Start("explorer.exe", "\"" + path + "\"");
        }

        /// <summary>
        /// Opens the file or address in the web browser.
        /// </summary>
        public static void OpenInternetExplorer(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path");

            Process.Start("iexplore.exe", "\"" + path + "\"");
        }

        /// <summary>
        /// Opens the address in the user's default web browser.
        /// </summary>
        public static void OpenDefaultBrowser(string url)
        {
            if (url == null)
                throw new ArgumentNullException("url");

            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
