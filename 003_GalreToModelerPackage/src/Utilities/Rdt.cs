/*
 * Wraps the Visual Studio running document table so the rest of the package can lock, unlock,
 * register and mark documents dirty, and can listen to document events as plain C# events. The
 * constructor gets the table service and subscribes this object to its events, and disposing it
 * unsubscribes. Callbacks from the older event interfaces are forwarded to the
 * IVsRunningDocTableEvents3 methods, which turn the document cookie into its moniker through
 * GetDocumentUrl. A public event is raised only when a handler is attached and that lookup
 * succeeds. A lock taken through FindAndLockDocument or RegisterAndLockDocument needs a matching
 * UnlockDocument with the same lock type and cookie, as SetDirty does in its finally block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using GalreTo.Modeler.Diagnostics;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using IVs = Microsoft.VisualStudio.Shell.Interop;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package.Utilities
{
    /// <summary>
    /// Dispose it to end the event subscription. A second Dispose does nothing, because the
    /// subscription cookie is reset to zero the first time.
    /// </summary>
    internal class Rdt : IVsRunningDocTableEvents3, IVsRunningDocTableEvents2, IVsRunningDocTableEvents, IVsRunningDocTableEvents4, IDisposable
    {
        private readonly IVsRunningDocumentTable _table;
        /// <summary>
        /// Subscription cookie returned by AdviseRunningDocTableEvents. Zero means the object has
        /// already been unsubscribed.
        /// </summary>
        private uint _cookie;

        /// <summary>
        /// OnAfterSaveAll carries no document. The other events carry the document moniker looked
        /// up from the callback's cookie, and they are not raised when that lookup fails.
        /// </summary>
        public event EventHandler OnAfterSaveAll;
        public event EventHandler<RdiEventArgs> OnBeforeSave;
        public event EventHandler<RdiEventArgs> OnAfterSave;
        public event EventHandler<RdiEventArgs> OnReloaded;
        public event EventHandler<RdiShowEventArgs> OnBeforeDocumentWindowShow;

        internal Rdt(IServiceProvider serviceProvider)
        {
            _table = (IVsRunningDocumentTable)serviceProvider.GetService(typeof(SVsRunningDocumentTable));
            // The subscription starts here, so callbacks can arrive before any handler is
            // attached. Those callbacks are only traced or ignored.
            _table.AdviseRunningDocTableEvents(this, out _cookie);
        }

        public string GetDocumentUrl(uint cookie)
        {
            uint f;
            uint flags;
            uint lockCount;
            string moniker;
            IVsHierarchy pHier;
            uint itemID;
            IntPtr docData;
            // The out values follow GetDocumentInfo's order: f gets the document flags, lockCount
            // the read-lock count and flags the edit-lock count. Only the moniker is used here.
            int hr = _table.GetDocumentInfo(cookie, out f, out lockCount, out flags, out moniker, out pHier, out itemID, out docData);

            // docData comes back as a counted IUnknown pointer that this method does not need, so
            // it is released whether or not the call succeeded.
            if (docData != IntPtr.Zero)
            {
                Marshal.Release(docData);
            }

            // Returning null on failure is what makes the event forwarders skip raising their
            // event.
            if (VsUtilities.Failed(hr))
            {
                return null;
            }

            return moniker;
        }

        public void NotifyDocumentChanged(uint cookie, __VSRDTATTRIB atts)
        {
            // The flag enum is passed as its raw uint bits.
            _table.NotifyDocumentChanged(cookie, (uint)atts);
        }

        /// <summary>
        /// Gives callers the raw table for operations this class does not wrap.
        /// </summary>
        public IVsRunningDocumentTable Table
        {
            get
            {
                return _table;
            }
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to Dump are dropped from builds without
        /// DEBUG defined. It traces one line per entry in the table.
        /// </summary>
        [Conditional("DEBUG")]
        public void Dump(string text)
        {
            Tracer.TraceRanges.Trace(TraceLevel.TraceRanges0, "RDT Dump " + text);

            IEnumRunningDocuments ppenum;
            int hr = _table.GetRunningDocumentsEnum(out ppenum);
            // When no enumerator can be obtained, only the HRESULT is traced, as eight hex digits.
            if (VsUtilities.Failed(hr) || ppenum == null)
            {
				Tracer.TraceRanges.Trace(TraceLevel.TraceRanges0, " hr:0x" + hr.ToString("X8"));
                return;
            }

            // Buffer for one cookie, because each call to Next asks for a single element.
            uint[] rgelt = new uint[1];

            while (true)
            {
                uint pceltFetched;
                // The loop ends when Next fails or returns no element, which is the end of the
                // enumeration.
                if (VsUtilities.Failed(ppenum.Next(1, rgelt, out pceltFetched)) || pceltFetched != 1)
                {
                    return;
                }

                uint f;
                uint flags;
                uint lockCount;
                string moniker;
                IVsHierarchy pHier;
                uint itemId;
                IntPtr docData;
                // As in GetDocumentUrl, lockCount holds read locks and flags holds edit locks.
                // This is why flags is printed as ELocks.
                hr = _table.GetDocumentInfo(rgelt[0], out f, out lockCount, out flags, out moniker, out pHier, out itemId, out docData);

                // The pointer is released right away. Its value is still printed below, but only
                // as a number.
                if (docData != IntPtr.Zero)
                {
                    Marshal.Release(docData);
                }

                // The raw flags are cast to _VSRDTFLAGS so the trace shows flag names instead of a
                // bare number.
                var l = (_VSRDTFLAGS)(int)f;
				Tracer.TraceRanges.Trace(TraceLevel.TraceRanges0, " cookie:" + rgelt[0] + " RLocks:" + lockCount + " ELocks:" + flags + " id:" + itemId + " data:" + docData + " f:" + l + " h:" + pHier + " url:" + Path.GetFileName(moniker));
            }
        }

        public DocumentLockHolder RegisterDocumentLockHolder(__VSREGDOCLOCKHOLDER flags, uint docCookie)
        {
            // The holder needs the table so it can act on its own registration later. Its cookie
            // is stored on the holder itself.
            var lockHolder = new DocumentLockHolder(_table);
            lockHolder.Cookie = RegisterDocumentLockHolder(flags, docCookie, lockHolder);
            // A failed registration has already thrown by this point. So null comes back only when
            // the table succeeds but hands out a zero cookie.
            return lockHolder.Cookie != 0 ? lockHolder : null;
        }

        public void UnregisterDocumentLockHolder(uint cookie)
        {
            VsUtilities.ThrowOnFailure(_table.UnregisterDocumentLockHolder(cookie));
        }

        /// <summary>
        /// Use this overload to supply your own holder. The returned cookie is the value that
        /// UnregisterDocumentLockHolder expects.
        /// </summary>
        public uint RegisterDocumentLockHolder(__VSREGDOCLOCKHOLDER flags, uint docCookie, IVsDocumentLockHolder docHolder)
        {
            uint pdwDocSpecificCookie;
            VsUtilities.ThrowOnFailure(_table.RegisterDocumentLockHolder((uint)flags, docCookie, docHolder, out pdwDocSpecificCookie));
            return pdwDocSpecificCookie;
        }

        /// <summary>
        /// Takes a lock of lockType on the document, registering the document first if needed. The
        /// returned cookie must be kept for UnlockDocument. A failing HRESULT throws.
        /// </summary>
        public uint RegisterAndLockDocument(_VSRDTFLAGS lockType, string mkDocument, IVsHierarchy hierarchy, uint itemId, IntPtr data)
        {
            uint cookie;
            VsUtilities.ThrowOnFailure(_table.RegisterAndLockDocument((uint)lockType, mkDocument, hierarchy, itemId, data, out cookie));
            return cookie;
        }

        /// <summary>
        /// The item's hierarchy and id come from the node, as node.ProjectNode and node.Id.
        /// </summary>
        public uint RegisterOrLockDocument(_VSRDTFLAGS lockType, string mkDocument, CfxNode node, IntPtr data)
        {
            uint cookie;
            var hr = _table.RegisterAndLockDocument((uint)lockType, mkDocument, node.ProjectNode, node.Id, data, out cookie);
            // Only E_INVALIDARG leads to the close-and-retry path. Success returns at once, and
            // any other failure throws.
            if (hr != VSConstants.E_INVALIDARG)
            {
                VsUtilities.ThrowOnFailure(hr);
                return cookie;
            }

            // Closes the editor for this moniker, prompting the user to save. Then registration is
            // tried once more, and if that fails too it throws.
            VsUtilities.CloseEditor(node.ProjectNode.OleSite, mkDocument, __FRAMECLOSE.FRAMECLOSE_PromptSave);

            hr = _table.RegisterAndLockDocument((uint)lockType, mkDocument, node.ProjectNode, node.Id, data, out cookie);
            VsUtilities.ThrowOnFailure(hr);
            return cookie;
        }

        public void UnlockDocument(_VSRDTFLAGS lockType, uint cookie)
        {
			// The lock type must match the one used when the lock was taken, or the table's counts
			// will not balance.
			Tracer.TraceRanges.Trace(TraceLevel.TraceRanges0, "UnlockDocument lockType:" + lockType + " cookie:" + cookie);
			
            // A failing HRESULT throws here, so an unlock in a finally block can replace an
            // exception already in flight.
            VsUtilities.ThrowOnFailure(_table.UnlockDocument((uint)lockType, cookie));
        }

        /// <summary>
        /// Takes an edit lock, compares the current dirty state with the requested one, writes it
        /// only if they differ, and always releases the lock.
        /// </summary>
        public void SetDirty(string mkDocument, bool dirty)
        {
			Tracer.TraceRanges.Trace(TraceLevel.TraceRanges0, "SetDirty dirty:" + dirty + " mkDocument:" + mkDocument);

            uint cookie;
            var docData = FindAndLockDocument(_VSRDTFLAGS.RDT_EditLock, mkDocument, out cookie) as IVsPersistDocData2;
            // A document that is not in the table, or whose data lacks IVsPersistDocData2, is left
            // untouched; any lock taken on it is released.
            if (docData == null)
            {
				Tracer.TraceRanges.Trace(TraceLevel.TraceRanges0, "object is not a IVsPersistDocData2");
                if (cookie != 0)
                {
                    UnlockDocument(_VSRDTFLAGS.RDT_EditLock, cookie);
                }
                return;
            }

            try
            {
                int pfDocDataIsDirty;
                // If the current state cannot be read with S_OK, the method does not return early
                // and sets the requested state anyway. For example, a clean document (0) with
                // dirty false returns here, and the finally block still unlocks it.
                if (docData.IsDocDataDirty(out pfDocDataIsDirty) == VSConstants.S_OK)
                {
                    bool? b = pfDocDataIsDirty != 0;
                    if (b == dirty && b.HasValue)
                    {
						Tracer.TraceRanges.Trace(TraceLevel.TraceRanges0, "already set to dirty:" + b);
                        return;
                    }
                }

                // A failure here is only traced, not thrown.
                var hr = docData.SetDocDataDirty(dirty ? 1 : 0);
                if (hr != VSConstants.S_OK)
                {
					Tracer.TraceRanges.Trace(TraceLevel.TraceRanges0, "ret:0x" + hr.ToString("X8"));
                }
            }
            finally
            {
                // Runs on the early return and on exceptions as well, so the edit lock taken above
                // is always released.
                UnlockDocument(_VSRDTFLAGS.RDT_EditLock, cookie);
            }
        }

        /// <summary>
        /// Convenience overload that discards the hierarchy and item id.
        /// </summary>
        public object FindAndLockDocument(_VSRDTFLAGS lockType, string mkDocument, out uint cookie)
        {
            IVsHierarchy hierarchy;
            uint itemId;
            return FindAndLockDocument(lockType, mkDocument, out hierarchy, out itemId, out cookie);
        }

        /// <summary>
        /// Throws on a failing HRESULT and returns null when the table gives no document data. The
        /// cookie can still be nonzero in that case, so callers check it and unlock, as SetDirty
        /// does.
        /// </summary>
        public object FindAndLockDocument(_VSRDTFLAGS lockType, string mkDocument, out IVsHierarchy hierarchy, out uint itemId, out uint cookie)
        {
			Tracer.TraceRanges.Trace(TraceLevel.TraceRanges0, "FindAndLockDocument lockType:" + lockType + " mkDocument='" + mkDocument);
			
			IntPtr docData;
            int hr = _table.FindAndLockDocument((uint)lockType, mkDocument, out hierarchy, out itemId, out docData, out cookie);
			// Tracing happens before ThrowOnFailure so that failed lookups are logged too.
			Tracer.TraceRanges.Trace(TraceLevel.TraceRanges0, "FindAndLockDocument hr:" + hr.ToString("X8") + " mkDocument:" + mkDocument + " -> hierarchy:" + hierarchy + " itemId=" + itemId + " data:" + docData + " cookie:" + cookie);
            VsUtilities.ThrowOnFailure(hr);
			if (docData == IntPtr.Zero)
			{
				return null;
			}

			try
			{
				// The runtime wrapper returned here keeps its own reference, so the raw pointer
				// from the table is released in the finally block.
				object data = Marshal.GetObjectForIUnknown(docData);
				return data;
			}
			finally
			{
				Marshal.Release(docData);
			}
		}

        /// <summary>
        /// The IVsRunningDocTableEvents callbacks all forward to the IVsRunningDocTableEvents3
        /// versions, so each behaviour is written only once.
        /// </summary>
        int IVsRunningDocTableEvents.OnAfterAttributeChange(uint docCookie, uint grfAttribs)
        {
            return ((IVsRunningDocTableEvents3)this).OnAfterAttributeChange(docCookie, grfAttribs);
        }

        int IVsRunningDocTableEvents.OnAfterDocumentWindowHide(uint docCookie, IVsWindowFrame pFrame)
        {
            return ((IVsRunningDocTableEvents3)this).OnAfterDocumentWindowHide(docCookie, pFrame);
        }

        int IVsRunningDocTableEvents.OnAfterFirstDocumentLock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining)
        {
            return ((IVsRunningDocTableEvents3)this).OnAfterFirstDocumentLock(docCookie, dwRDTLockType, dwReadLocksRemaining, dwEditLocksRemaining);
        }

        int IVsRunningDocTableEvents.OnAfterSave(uint docCookie)
        {
            return ((IVsRunningDocTableEvents3)this).OnAfterSave(docCookie);
        }

        int IVsRunningDocTableEvents.OnBeforeDocumentWindowShow(uint docCookie, int fFirstShow, IVsWindowFrame pFrame)
        {
            return ((IVsRunningDocTableEvents3)this).OnBeforeDocumentWindowShow(docCookie, fFirstShow, pFrame);
        }

        int IVsRunningDocTableEvents.OnBeforeLastDocumentUnlock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining)
        {
            return ((IVsRunningDocTableEvents3)this).OnBeforeLastDocumentUnlock(docCookie, dwRDTLockType, dwReadLocksRemaining, dwEditLocksRemaining);
        }

        /// <summary>
        /// The IVsRunningDocTableEvents2 callbacks are forwarded the same way.
        /// </summary>
        int IVsRunningDocTableEvents2.OnAfterAttributeChange(uint docCookie, uint grfAttribs)
        {
            return ((IVsRunningDocTableEvents3)this).OnAfterAttributeChange(docCookie, grfAttribs);
        }

        int IVsRunningDocTableEvents2.OnAfterAttributeChangeEx(uint docCookie, uint grfAttribs, IVsHierarchy pHierOld, uint itemidOld, string pszMkDocumentOld, IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew)
        {
            return ((IVsRunningDocTableEvents3)this).OnAfterAttributeChangeEx(docCookie, grfAttribs, pHierOld, itemidOld, pszMkDocumentOld, pHierNew, itemidNew, pszMkDocumentNew);
        }

        int IVsRunningDocTableEvents2.OnAfterDocumentWindowHide(uint docCookie, IVsWindowFrame pFrame)
        {
            return ((IVsRunningDocTableEvents3)this).OnAfterDocumentWindowHide(docCookie, pFrame);
        }

        int IVsRunningDocTableEvents2.OnAfterFirstDocumentLock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining)
        {
            return ((IVsRunningDocTableEvents3)this).OnAfterFirstDocumentLock(docCookie, dwRDTLockType, dwReadLocksRemaining, dwEditLocksRemaining);
        }

        int IVsRunningDocTableEvents2.OnAfterSave(uint docCookie)
        {
            return ((IVsRunningDocTableEvents3)this).OnAfterSave(docCookie);
        }

        int IVsRunningDocTableEvents2.OnBeforeDocumentWindowShow(uint docCookie, int fFirstShow, IVsWindowFrame pFrame)
        {
            return ((IVsRunningDocTableEvents3)this).OnBeforeDocumentWindowShow(docCookie, fFirstShow, pFrame);
        }

        int IVsRunningDocTableEvents2.OnBeforeLastDocumentUnlock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining)
        {
            return ((IVsRunningDocTableEvents3)this).OnBeforeLastDocumentUnlock(docCookie, dwRDTLockType, dwReadLocksRemaining, dwEditLocksRemaining);
        }

        int IVsRunningDocTableEvents3.OnAfterAttributeChange(uint docCookie, uint grfAttribs)
        {
            Tracer.TraceRanges.Trace(TraceLevel.TraceRanges0, "docCookie:" + docCookie + " grfAttribs:" + grfAttribs);
            // Forwards to the Ex version with null and zero old and new values, so reload
            // detection happens in one place.
            return ((IVsRunningDocTableEvents3)this).OnAfterAttributeChangeEx(docCookie, grfAttribs, null, 0, null, null, 0, null);
        }

        int IVsRunningDocTableEvents3.OnAfterAttributeChangeEx(uint docCookie, uint grfAttribs, IVsHierarchy pHierOld, uint itemidOld, string pszMkDocumentOld, IVsHierarchy pHierNew, uint itemidNew, string pszMkDocumentNew)
        {
            var lf = (__VSRDTATTRIB)(int)grfAttribs;
            Tracer.TraceRanges.Trace(TraceLevel.TraceRanges0, "docCookie:" + docCookie + " grfAttribs:" + lf + " pHierOld:" + pHierOld + " itemidOld:" + itemidOld + " pszMkDocumentOld:" + pszMkDocumentOld + " pHierNew:" + pHierNew + " itemidNew:" + itemidNew + " pszMkDocumentNew:" + pszMkDocumentNew);

            // Only the reload bit raises an event. A change such as the dirty bit alone is traced
            // and nothing more.
            if ((lf & __VSRDTATTRIB.RDTA_DocDataReloaded) == __VSRDTATTRIB.RDTA_DocDataReloaded)
            {
                // The delegate is copied to a local so the null check and the call use the same
                // value. The moniker lookup is also skipped when nobody is listening.
                var onReloaded = OnReloaded;
                if (onReloaded != null)
                {
                    var url = GetDocumentUrl(docCookie);
                    if (url != null)
                    {
                        onReloaded(this, new RdiEventArgs(url));
                    }
                }
            }

            return VSConstants.S_OK;
        }

        int IVsRunningDocTableEvents3.OnAfterDocumentWindowHide(uint docCookie, IVsWindowFrame pFrame)
        {
            // Window-hide notifications are ignored.
            return VSConstants.S_OK;
        }

        int IVsRunningDocTableEvents3.OnAfterFirstDocumentLock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining)
        {
            Tracer.TraceRanges.Trace(TraceLevel.TraceRanges0, "docCookie:" + docCookie + " dwRDTLockType:" + (_VSRDTFLAGS)(int)dwRDTLockType + " dwReadLocksRemaining:" + dwReadLocksRemaining + " dwEditLocksRemaining:" + dwEditLocksRemaining);
            // First-lock notifications are only traced.
            return VSConstants.S_OK;
        }

        int IVsRunningDocTableEvents3.OnAfterSave(uint docCookie)
        {
			Tracer.TraceRanges.Trace(TraceLevel.TraceRanges0, "docCookie:" + docCookie);

            // The document is resolved to its moniker only when a handler exists, and the event is
            // skipped if the lookup returns null.
            var onAfterSave = OnAfterSave;
            if (onAfterSave != null)
            {
                var url = GetDocumentUrl(docCookie);
                if (url != null)
                {
                    onAfterSave(this, new RdiEventArgs(url));
                }
            }

            return VSConstants.S_OK;
        }

        int IVsRunningDocTableEvents3.OnBeforeDocumentWindowShow(uint docCookie, int fFirstShow, IVsWindowFrame pFrame)
        {
            var onBeforeDocumentWindowShow = OnBeforeDocumentWindowShow;
            if (onBeforeDocumentWindowShow != null)
            {
                var url = GetDocumentUrl(docCookie);
                if (url != null)
                {
                    // A nonzero fFirstShow becomes true. The window frame is passed through
                    // unchanged.
                    onBeforeDocumentWindowShow(this, new RdiShowEventArgs(url, fFirstShow != 0, pFrame));
                }
            }

            return VSConstants.S_OK;
        }

        int IVsRunningDocTableEvents3.OnBeforeLastDocumentUnlock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining)
        {
            Tracer.TraceRanges.Trace(TraceLevel.TraceRanges0, "docCookie:" + docCookie + " dwRDTLockType:" + (_VSRDTFLAGS)(int)dwRDTLockType + " dwReadLocksRemaining:" + dwReadLocksRemaining + " dwEditLocksRemaining:" + dwEditLocksRemaining);
            // Last-unlock notifications are only traced.
            return VSConstants.S_OK;
        }

        int IVsRunningDocTableEvents3.OnBeforeSave(uint docCookie)
        {
			Tracer.TraceRanges.Trace(TraceLevel.TraceRanges0, "OnBeforeSave docCookie:" + docCookie);

            // Same pattern as OnAfterSave, but raised before the document is written.
            var onBeforeSave = OnBeforeSave;
            if (onBeforeSave != null)
            {
                var url = GetDocumentUrl(docCookie);
                if (url != null)
                {
                    onBeforeSave(this, new RdiEventArgs(url));
                }
            }

            return VSConstants.S_OK;
        }

        int IVsRunningDocTableEvents4.OnAfterLastDocumentUnlock(IVsHierarchy pHier, uint itemid, string pszMkDocument, int fClosedWithoutSaving)
        {
            Tracer.TraceRanges.Trace(TraceLevel.TraceRanges0, "pHier:" + pHier + " itemid:" + itemid + " pszMkDocument:" + pszMkDocument + " fClosedWithoutSaving:" + fClosedWithoutSaving);
            // Traced only. This callback receives the moniker directly instead of a cookie.
            return VSConstants.S_OK;
        }

        int IVsRunningDocTableEvents4.OnAfterSaveAll()
        {
			Tracer.TraceRanges.Trace(TraceLevel.TraceRanges0, "");
			
            var onAfterSaveAll = OnAfterSaveAll;
            if (onAfterSaveAll != null)
            {
                // No document lookup is needed, so handlers get EventArgs.Empty.
                onAfterSaveAll(this, EventArgs.Empty);
            }

            return VSConstants.S_OK;
        }

        int IVsRunningDocTableEvents4.OnBeforeFirstDocumentLock(IVsHierarchy pHier, uint itemid, string pszMkDocument)
        {
            Tracer.TraceRanges.Trace(TraceLevel.TraceRanges0, "pHier:" + pHier + " itemid:" + itemid + " pszMkDocument:" + pszMkDocument);
            // Traced only.
            return VSConstants.S_OK;
        }

        void IDisposable.Dispose()
        {
            // Unsubscribes only once, and resetting the cookie makes any later Dispose a no-op.
            if (_cookie != 0)
            {
                _table.UnadviseRunningDocTableEvents(_cookie);
                _cookie = 0;
            }
        }
    }
}
