/*
 * A base document-data object for the shell, for documents whose content lives in the project
 * model rather than in a file the shell loads. It holds the running-document-table cookie from
 * OnRegisterDocData until Close, and NotifyDocumentChanged sends notifications only while that
 * cookie is nonzero. Every IVsPersistDocData2 member that IVsPersistDocData also declares forwards
 * to the IVsPersistDocData implementation, as do both GetClassID methods and
 * IPersistFileFormat.IsDirty. Subclasses therefore change behaviour by overriding the virtual
 * IsDirty, SaveDocData, IsReloadable and EditorTypeGuid. LoadDocData and ReloadDocData succeed
 * without reading anything, and most IPersistFileFormat calls report not implemented. A text
 * buffer is created on first request and seeded from Text.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Runtime.Diagnostics;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package.Utilities
{
    [ComVisible(true)]
    internal class DocData : IVsPersistDocData2, IVsPersistDocData, IPersistFileFormat, IPersist, IVsTextBufferProvider
    {
        public DocData(CfxProjectNode projectNode)
        {
            this.ProjectNode = projectNode;
        }

        public CfxProjectNode ProjectNode { get; private set; }

        /// <summary>
        /// Zero means not registered in the running document table; Close resets it to zero.
        /// </summary>
        public virtual uint Cookie { get; set; }

        private bool _isDirty;

        /// <summary>
        /// A plain flag by default; CfxSurfaceData overrides it to follow its model part instead.
        /// </summary>
        public virtual bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        /// <summary>
        /// Read only when the text buffer is first created, so later changes do not reach a buffer
        /// that already exists.
        /// </summary>
        public virtual string Text { get; set; }

        /// <summary>
        /// False unless a subclass sets it; CfxSurfaceData sets it to true.
        /// </summary>
        public virtual bool IsReloadable { get; protected set; }

        public virtual Guid EditorTypeGuid { get; set; }

        /// <summary>
        /// Changed only through SetDocDataReadOnly.
        /// </summary>
        public virtual bool IsReadOnly { get; private set; }

        /// <summary>
        /// Returns false, sending nothing, when the document is not registered.
        /// </summary>
        public bool NotifyDocumentReloaded()
        {
            return NotifyDocumentChanged(__VSRDTATTRIB.RDTA_DocDataReloaded);
        }

        public bool NotifyDocumentChanged(__VSRDTATTRIB flags)
        {
            Tracer.TraceRanges.Trace(TraceLevel.RunDL, "Cookie:" + Cookie + " flags:" + flags);

            // Without a cookie nothing is sent and the method returns false. With one, a missing
            // table throws InvalidOperationException, and the table's HRESULT is passed to
            // VsUtilities.ThrowOnFailure.
            if (Cookie != 0)
            {
                IVsRunningDocumentTable rdt;
                rdt = (IVsRunningDocumentTable)this.ProjectNode.Site.GetService(typeof(SVsRunningDocumentTable));
                if (rdt == null)
                    throw new InvalidOperationException();

                VsUtilities.ThrowOnFailure(rdt.NotifyDocumentChanged(Cookie, (uint)flags));

                return true;
            }

            return false;
        }

        #region IVsPersistDocData2 Members

        int IVsPersistDocData.IsDocDataDirty(out int dirty)
        {
            dirty = IsDirty ? 1 : 0;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Saves nothing by default: no new moniker and no cancel. Subclasses override this instead
        /// of the interface method.
        /// </summary>
        protected virtual int SaveDocData(VSSAVEFLAGS flags, out string mkDocumentNew, out int saveCanceled)
        {
            saveCanceled = 0;
            mkDocumentNew = null;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The out parameters are set again in the catch because an exception from the inner call
        /// leaves them unassigned on that path.
        /// </summary>
        int IVsPersistDocData.SaveDocData(VSSAVEFLAGS flags, out string mkDocumentNew, out int saveCanceled)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.RunDL, "flags:" + flags);
                return this.SaveDocData(flags, out mkDocumentNew, out saveCanceled);
            }
            catch (Exception ex)
            {
                saveCanceled = 0;
                mkDocumentNew = null;
                ExceptionHandler.Current.Report(ex);

                return VsUtilities.ReturnFail(TraceLevel.RunDL);
            }
        }

        /// <summary>
        /// Succeeds without reading the moniker, since the content is not loaded from here.
        /// </summary>
        int IVsPersistDocData.LoadDocData(string mkDocument)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.RunDL, "mkDocument:" + mkDocument);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);

                return VsUtilities.ReturnFail(TraceLevel.RunDL);
            }
        }

        /// <summary>
        /// Untitled documents are not supported.
        /// </summary>
        int IVsPersistDocData.SetUntitledDocPath(string docDataPath)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.RunDL, "NOTIMPL docDataPath:" + docDataPath);
                return VsUtilities.ReturnNonImplemented(TraceLevel.RunDL);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);

                return VsUtilities.ReturnFail(TraceLevel.RunDL);
            }
        }

        /// <summary>
        /// Both GetClassID implementations also answer through this method.
        /// </summary>
        int IVsPersistDocData.GetGuidEditorType(out Guid classID)
        {
            try
            {
                classID = this.EditorTypeGuid;
                Tracer.TraceRanges.Trace(TraceLevel.RunDL, "classID:" + classID);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                classID = Guid.Empty;
                ExceptionHandler.Current.Report(ex);

                return VsUtilities.ReturnFail(TraceLevel.RunDL);
            }
        }

        int IVsPersistDocData.Close()
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.RunDL, "Cookie:" + Cookie + " IsDirty:" + IsDirty);
                // Clearing the cookie makes later NotifyDocumentChanged calls return false. The
                // cached text buffer is kept.
                this.Cookie = 0;
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);

                return VsUtilities.ReturnFail(TraceLevel.RunDL);
            }
        }

        int IVsPersistDocData.IsDocDataReloadable(out int reloadable)
        {
            // Preset so the out value is assigned even if an overridden IsReloadable throws.
            reloadable = 1;

            try
            {
                reloadable = IsReloadable ? 1 : 0;
                Tracer.TraceRanges.Trace(TraceLevel.RunDL, "reloadable:" + reloadable);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);

                return VsUtilities.ReturnFail(TraceLevel.RunDL);
            }
        }

        int IVsPersistDocData.RenameDocData(uint attribs, IVsHierarchy hierNew, uint itemidNew, string mkDocumentNew)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.RunDL, "NOTIMPL mkDocumentNew:" + mkDocumentNew + " attribs:" + attribs + " hierNew:" + hierNew + " itemidNew:" + itemidNew);
                return VsUtilities.ReturnNonImplemented(TraceLevel.RunDL);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);

                return VsUtilities.ReturnFail(TraceLevel.RunDL);
            }
        }

        int IVsPersistDocData.ReloadDocData(uint flags)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.RunDL, "flags:" + flags);
                // Reports success without changing any content.
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);

                return VsUtilities.ReturnFail(TraceLevel.RunDL);
            }
        }

        int IVsPersistDocData.OnRegisterDocData(uint docCookie, IVsHierarchy hierNew, uint itemidNew)
        {
            Tracer.TraceRanges.Trace(TraceLevel.RunDL, "docCookie:" + docCookie + " hierNew:" + hierNew + " itemidNew:" + itemidNew);

            // This cookie is what NotifyDocumentChanged passes to the running document table.
            this.Cookie = docCookie;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// From here on, the IVsPersistDocData2 members that IVsPersistDocData also declares only
        /// forward to it, so there is one implementation of each.
        /// </summary>
        int IVsPersistDocData2.IsDocDataDirty(out int dirty)
        {
            return (this as IVsPersistDocData).IsDocDataDirty(out dirty);
        }

        int IVsPersistDocData2.SaveDocData(VSSAVEFLAGS save, out string mkDocumentNew, out int saveCanceled)
        {
            return (this as IVsPersistDocData).SaveDocData(save, out mkDocumentNew, out saveCanceled);
        }

        int IVsPersistDocData2.LoadDocData(string mkDocument)
        {
            return (this as IVsPersistDocData).LoadDocData(mkDocument);
        }

        int IVsPersistDocData2.SetUntitledDocPath(string docDataPath)
        {
            return (this as IVsPersistDocData).SetUntitledDocPath(docDataPath);
        }

        int IVsPersistDocData2.GetGuidEditorType(out Guid classID)
        {
            return (this as IVsPersistDocData).GetGuidEditorType(out classID);
        }

        int IVsPersistDocData2.Close()
        {
            return (this as IVsPersistDocData).Close();
        }

        int IVsPersistDocData2.IsDocDataReloadable(out int reloadable)
        {
            return (this as IVsPersistDocData).IsDocDataReloadable(out reloadable);
        }

        int IVsPersistDocData2.RenameDocData(uint attribs, IVsHierarchy hierNew, uint itemidNew, string mkDocumentNew)
        {
            return (this as IVsPersistDocData).RenameDocData(attribs, hierNew, itemidNew, mkDocumentNew);
        }

        int IVsPersistDocData2.ReloadDocData(uint flags)
        {
            return (this as IVsPersistDocData).ReloadDocData(flags);
        }

        int IVsPersistDocData2.OnRegisterDocData(uint docCookie, IVsHierarchy hierNew, uint itemidNew)
        {
            return (this as IVsPersistDocData).OnRegisterDocData(docCookie, hierNew, itemidNew);
        }

        int IVsPersistDocData2.IsDocDataReadOnly(out int readOnly)
        {
            readOnly = IsReadOnly ? 1 : 0;
            return VSConstants.S_OK;
        }

        int IVsPersistDocData2.SetDocDataDirty(int dirty)
        {
            Tracer.TraceRanges.Trace(TraceLevel.RunDL, "dirty:" + dirty);
            // Any nonzero value means dirty. With CfxSurfaceData, SetDocDataDirty(1) calls
            // ShapesChanged, while SetDocDataDirty(0) changes nothing, leaving the dirty state
            // with the model part.
            this.IsDirty = dirty != 0;
            return VSConstants.S_OK;
        }

        int IVsPersistDocData2.SetDocDataReadOnly(int readOnly)
        {
            Tracer.TraceRanges.Trace(TraceLevel.RunDL, "readOnly:" + readOnly);
            this.IsReadOnly = readOnly != 0;
            return VSConstants.S_OK;
        }

        #endregion

        #region IPersistFileFormat Members

        /// <summary>
        /// Completing a save is not supported; saving goes through SaveDocData instead.
        /// </summary>
        int IPersistFileFormat.SaveCompleted(string fileName)
        {
            Tracer.TraceRanges.Trace(TraceLevel.RunDL, "NOTIMPL fileName:" + fileName);

            return VsUtilities.ReturnNonImplemented(TraceLevel.RunDL);
        }

        int IPersistFileFormat.GetCurFile(out string fileName, out uint formatIndex)
        {
            formatIndex = 0;
            fileName = null;

            return VsUtilities.ReturnNonImplemented(TraceLevel.RunDL);
        }

        int IPersistFileFormat.InitNew(uint formatIndex)
        {
            Tracer.TraceRanges.Trace(TraceLevel.RunDL, "formatIndex:" + formatIndex);
            // Succeeds without preparing any content.
            return VSConstants.S_OK;
        }

        int IPersistFileFormat.GetClassID(out Guid classID)
        {
            Tracer.TraceRanges.Trace(TraceLevel.RunDL, "GetClassID");
            return (this as IVsPersistDocData).GetGuidEditorType(out classID);
        }

        int IPersistFileFormat.GetFormatList(out string formatList)
        {
            formatList = null;

            return VsUtilities.ReturnNonImplemented(TraceLevel.RunDL);
        }

        /// <summary>
        /// File loading and saving through IPersistFileFormat are not supported.
        /// </summary>
        int IPersistFileFormat.Load(string fileName, uint mode, int readOnly)
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.RunDL);
        }

        int IPersistFileFormat.IsDirty(out int dirty)
        {
            Tracer.TraceRanges.Trace(TraceLevel.RunDL, "IsDirty");
            return (this as IVsPersistDocData).IsDocDataDirty(out dirty);
        }

        int IPersistFileFormat.Save(string fileName, int remember, uint formatIndex)
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.RunDL);
        }

        #endregion

        #region IPersist Members

        int IPersist.GetClassID(out Guid classID)
        {
            return (this as IVsPersistDocData).GetGuidEditorType(out classID);
        }

        #endregion

        /// <summary>
        /// Cached buffer, either created lazily by GetTextBuffer or replaced by SetTextBuffer.
        /// </summary>
        private IVsTextLines _textLines;

        #region IVsTextBufferProvider Members

        int IVsTextBufferProvider.GetTextBuffer(out IVsTextLines textLines)
        {
            // The first call creates a sited buffer, and later calls return the same one. For
            // example, Text "abc" gives InitializeContent("abc", 3), while null or empty Text
            // leaves the new buffer empty.
            if (_textLines == null)
            {
                _textLines = VsUtilities.CreateSitedInstance<IVsTextLines>(this.ProjectNode.Site, typeof(VsTextBufferClass).GUID);

                if (!string.IsNullOrEmpty(this.Text))
                {
                    IVsTextStream stream = (IVsTextStream)_textLines;
                    VsUtilities.ThrowOnFailure(stream.InitializeContent(this.Text, this.Text.Length));
                }
            }

            textLines = _textLines;
            return VSConstants.S_OK;
        }

        int IVsTextBufferProvider.LockTextBuffer(int Lock)
        {
            // Buffer locking is not supported.
            return VsUtilities.ReturnNonImplemented(TraceLevel.RunDL);
        }

        int IVsTextBufferProvider.SetTextBuffer(IVsTextLines textLines)
        {
            // Any value is accepted, including null; after null, the next GetTextBuffer creates a
            // new buffer seeded from Text.
            _textLines = textLines;
            return VSConstants.S_OK;
        }

        #endregion
    }

}
