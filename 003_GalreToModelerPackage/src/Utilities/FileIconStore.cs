/*
 * Maps file paths to icons, caching one Icon per extension in a shared, case-insensitive
 * dictionary guarded by a lock. GetIcon reduces its input to an extension, keeping the input whole
 * when it already starts with a dot, and returns the ".cfx" icon loaded in the static constructor
 * when the path or extension is empty.
 */
using System;
using System.Collections.Generic;
using GalreTo.Runtime.Utilities;
using System.IO;
using System.Drawing;
using GalreTo.Runtime.BinaryServices;
using System.Threading;

namespace GalreTo.Modeler.Package.Utilities
{
    internal static class FileIconStore
    {
        private static object _syncObject;
        private static Dictionary<string, Icon> _icons = new Dictionary<string, Icon>(StringComparer.OrdinalIgnoreCase);
        private static Icon _unknown;

        internal static object SyncObject
        {
            get
            {
                if (_syncObject == null)
                {
                    object o = new object();
                    // Only the first thread's object is stored; a thread that loses the race
                    // discards its own and reads the winner's, so every caller locks the same
                    // object.
                    Interlocked.CompareExchange(ref _syncObject, o, null);
                }
                return _syncObject;
            }
        }

        static FileIconStore()
        {
            _unknown = FileExtensionIcon.GetFromExtension(".cfx");
        }

        public static Icon GetIcon(string filePath)
        {
            filePath = ConvertUtilities.Nullify(filePath, true);
            if (filePath == null)
                return _unknown;

            string ext = ConvertUtilities.Nullify(filePath.StartsWith(".") ? filePath : Path.GetExtension(filePath), true);
            if (ext == null)
                return _unknown;

            // Lowering before the lookup means ".XML" and ".xml" share one cache entry and one
            // FileExtensionIcon call.
            ext = ext.ToLowerInvariant();
            Icon icon;

            lock (SyncObject)
            {
                if (!_icons.TryGetValue(ext, out icon))
                {
                    icon = FileExtensionIcon.GetFromExtension(ext);
                    _icons.Add(ext, icon);   
                }
            }

            return icon;
        }
    }
}
