// Stand-in for Microsoft.WindowsAPICodePack.Shell.ShellObject: an item named by its file-system path.
using System;

namespace Microsoft.WindowsAPICodePack.Shell
{
    public class ShellObject : IDisposable
    {
        private ShellObject(string parsingName)
        {
            this.ParsingName = parsingName;
            this.Thumbnail = new ShellThumbnail(parsingName);
        }

        public string ParsingName { get; }

        public ShellThumbnail Thumbnail { get; }

        /// <summary>
        /// Accepts any non-empty name, even a missing path, where the library throws.
        /// </summary>
        public static ShellObject FromParsingName(string parsingName)
        {
            if (string.IsNullOrEmpty(parsingName))
            {
                throw new ArgumentNullException(nameof(parsingName));
            }

            return new ShellObject(parsingName);
        }

        public void Dispose()
        {
        }
    }
}
