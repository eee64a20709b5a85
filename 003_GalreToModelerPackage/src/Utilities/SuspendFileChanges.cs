/*
 * Stops Visual Studio from reporting outside changes to a set of files while the code writes to
 * them, and turns reporting back on in Dispose. The constructor tells the file change service to
 * ignore each path. If a path is open in the running document table and its document data supports
 * change control, it also tells that document to ignore changes. Sync refreshes the service's view
 * of each file, so that edits made during the suspension are not reported later. The object is
 * meant to be used as construct, write, optionally Sync, then Dispose.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualStudio.Shell.Interop;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace GalreTo.Modeler.Package.Utilities
{
    internal class SuspendFileChanges : IDisposable
    {
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Copied from the caller's array, so later changes to that array do not alter which paths
        /// Dispose restores. Null entries are kept here and skipped wherever the list is used.
        /// </summary>
        private readonly List<string> _urls;
        /// <summary>
        /// Parallel to _urls: slot i holds the change control for _urls[i], or null when that file
        /// is not open or its document data lacks the interface.
        /// </summary>
        private readonly IVsDocDataFileChangeControl[] _controls;

        /// <summary>
        /// A null url becomes a one-element array holding null. That entry is then skipped, so no
        /// ArgumentNullException is thrown.
        /// </summary>
        public SuspendFileChanges(IServiceProvider serviceProvider, string url)
            : this(serviceProvider, new string[] { url })
        {
        }

        public SuspendFileChanges(IServiceProvider serviceProvider, params string[] urls)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            if (urls == null)
            {
                throw new ArgumentNullException("urls");
            }

            _serviceProvider = serviceProvider;
            _urls = new List<string>(urls);
            _controls = new IVsDocDataFileChangeControl[_urls.Count];

            IVsRunningDocumentTable rdt = (IVsRunningDocumentTable)serviceProvider.GetService(typeof(SVsRunningDocumentTable));
            IVsFileChangeEx fc = (IVsFileChangeEx)serviceProvider.GetService(typeof(SVsFileChangeEx));

            for (int i = 0; i < _urls.Count; ++i)
            {
                string url = _urls[i];

                if (url == null)
                {
                    continue;
                }

                // The last argument 1 starts ignoring this path; Dispose passes 0 to end it.
                fc.IgnoreFile(0, url, 1);

                IVsHierarchy hier;
                uint item, cookie;
                IntPtr docData;

                // docData comes back as IntPtr.Zero when the file is not open in the running
                // document table.
                rdt.FindAndLockDocument(0, url, out hier, out item, out docData, out cookie);
                if (docData != IntPtr.Zero)
                {
                    // The as cast yields null when the document data does not implement
                    // IVsDocDataFileChangeControl, and that slot stays null.
                    _controls[i] = Marshal.GetObjectForIUnknown(docData) as IVsDocDataFileChangeControl;
                    if (_controls[i] != null)
                    {
                        _controls[i].IgnoreFileChanges(1);
                    }
                    // Releases the reference that came with docData. The runtime wrapper in
                    // _controls[i] holds its own reference, so it stays usable until Dispose.
                    Marshal.Release(docData);
                }
            }
        }

        public void Sync()
        {
            IVsFileChangeEx fc = (IVsFileChangeEx)_serviceProvider.GetService(typeof(SVsFileChangeEx));
            if (fc == null)
            {
                // Thrown when the file change service cannot be obtained, because there is nothing
                // to sync against.
                throw new InvalidOperationException();
            }

            foreach (string url in _urls)
            {
                if (url == null)
                {
                    continue;
                }

                fc.SyncFile(url);
            }
        }

        public void Dispose()
        {
            IVsFileChangeEx fc = (IVsFileChangeEx)_serviceProvider.GetService(typeof(SVsFileChangeEx));
            if (fc != null)
            {
                foreach (string url in _urls)
                {
                    if (url == null)
                    {
                        continue;
                    }
                    fc.IgnoreFile(0, url, 0);
                }
            }

            // Only the slots filled in the constructor are non-null; each of them is told to stop
            // ignoring changes.
            foreach (IVsDocDataFileChangeControl control in _controls)
            {
                if (control != null)
                {
                    control.IgnoreFileChanges(0);
                }
            }
        }
    }
}
