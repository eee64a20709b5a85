/*
 * Provides the base for hierarchy nodes backed by one file on disk. It watches that file, renames
 * and deletes the physical file before handing off to the base node, and sends saves either to the
 * subclass's SaveFile or to the editor's document data. A FileChangeEvents watcher created in the
 * constructor forwards changes through OnFileChanged unless IgnoreFileChanges is set, and Dispose
 * unhooks and releases it. Subclasses supply SaveFile and can hook BeforeSaveDirtyDocData,
 * OnFileChanged and OnSavedFile. The node reports its own Url as the URL the save logic may
 * ignore.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Runtime;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

#endregion

namespace GalreTo.Modeler.Package
{
    [ComVisible(true)]
    public abstract class CfxFileBasedNode : CfxResourceNode, ISaveIgnoreUrls
    {
        /// <summary>
        /// Watcher on the physical path; set in the constructor and set back to null by Dispose,
        /// which is why Dispose checks it for null first.
        /// </summary>
        private FileChangeEvents _fileChangeEvents;
        /// <summary>
        /// Cache for PerceivedType; Unknown means not yet computed, so a file whose type really is
        /// Unknown is looked up again on every read.
        /// </summary>
        private PerceivedType _perceivedType;

        /// <summary>
        /// Writes the node's content to the given path; Save calls it only when no editor document
        /// data is passed.
        /// </summary>
        protected abstract bool SaveFile(string filePath);

        protected CfxFileBasedNode(CfxNode parentNode, string name, string physicalPath)
               : base(parentNode, name, physicalPath)
        {
            // Needs ProjectNode to be reachable during the base constructor, because the watcher
            // takes the project's service site.
            _fileChangeEvents = new FileChangeEvents(this.ProjectNode.Site, physicalPath);
            _fileChangeEvents.FilesChanged += new EventHandler<FilesChangedEventArgs>(OnFileChanged);
        }
        
        public virtual string FileExtension
        {
            get
            {
                // Null means no extension is enforced, so Rename keeps the name exactly as
                // entered.
                return null;
            }
        }

        public override bool CanBeSourceControlled
        {
            get
            {
                return true;
            }
        }

        public virtual PerceivedType PerceivedType
        {
            get
            {
                if (_perceivedType == PerceivedType.Unknown)
                {
                    // Resolved from Url on first read only; a later rename does not reset the
                    // cached value.
                    _perceivedType = Perceived.GetPerceivedType(this.Url).PerceivedType;
                }

                return _perceivedType;
            }
        }

        public override bool IsSearchable
        {
            get
            {
                // Only document and text files take part in searches; every other perceived type
                // is excluded.
                return PerceivedType == PerceivedType.Document || PerceivedType == PerceivedType.Text;
            }
        }

        public override int ImageIndex
        {
            get
            {
                // A missing file shows a fixed image index in place of the base icon.
                if (!IOUtilities.FileExists(this.Url))
                    return 13;

                return base.ImageIndex;
            }
        }

        public override IEnumerable<CfxNode> GetSccNodes()
        {
            // Only nodes with a part are offered to source control, even though
            // CanBeSourceControlled is always true.
            if (this.HasPart)
            {
                yield return this;
            }
        }

        private void OnFileChanged(object sender, FilesChangedEventArgs e)
        {
            // When IgnoreFileChanges is set the notification stops here, so overrides of
            // OnFileChanged are not run.
            if (IgnoreFileChanges)
                return;

            OnFileChanged();
        }

        protected virtual void OnFileChanged()
        {
            Tracer.TraceRanges.Trace(TraceLevel.Info, "Url:" + this.Url);
        }

        public override bool Rename(string name, ref string url)
        {
            // Same name means nothing to do; false tells the caller no rename happened.
            if (name == this.Name)
                return false;

            try
            {
                // Verify if the extension will still be the same
                string newName = name;
                // Appends FileExtension when it is missing, compared case-insensitively: with
                // ".xml", "Data" becomes "Data.xml" while "Data.XML" is kept as is.
                if (this.FileExtension != null && !newName.EndsWith(this.FileExtension, StringComparison.OrdinalIgnoreCase))
                {
                    newName += this.FileExtension;
                }

                // Catches names that only match the current file once the extension is added, such
                // as typing "Data" for Data.xml.
                if (newName == Path.GetFileName(this.Url))
                    return false;

                string newFile = Path.Combine(this.FolderPath, newName);

                // File still at the old path: move it while change notifications for it are
                // suspended.
                if (IOUtilities.FileExists(Url))
                {
                    // Ok we only have to rename a file on disk.
                    using (var sfc = new SuspendFileChanges(ProjectNode.Site, this.Url))
                    {
                        File.Move(this.Url, newFile);
                    
                        // file watcher does not work for renaming (does not fire OnFileChanged), fire it again to refresh TemplateDocument.Url
                        sfc.Sync();
                    }

                    // The base node receives the new path through url so the project's URLs follow
                    // the file.
                    url = newFile;
                    return base.Rename(name, ref url);
                }

                if (IOUtilities.FileExists(newFile))
                {
                    // file already renamed, update project URLs
                    url = newFile;
                    return base.Rename(name, ref url);
                }

                // Neither the old nor the new file exists, so nothing is renamed and the base is
                // not told.
                return false;
            }
            catch (ArgumentException e)
            {
                // Invalid names raised by Path.Combine or File.Move end up here; the message is
                // shown and the rename refused.
                VsUtilities.ShowErrorMessageBox(this.ProjectNode.Site, "Error", e.Message);
                return false;
            }
            catch (IOException e)
            {
                // An existing target file or a locked source is handled the same way: message
                // shown, false returned.
                VsUtilities.ShowErrorMessageBox(this.ProjectNode.Site, "Error", e.Message);
                return false;
            }
        }

        public override void Delete(bool allowUi)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Info, "File delete:" + Url);

            // A missing file skips the disk step, but the base still removes the node.
            if (IOUtilities.FileExists(Url))
            {
                try
                {
                    File.Delete(this.Url);
                }
                catch (IOException e)
                {
                    // Returning here skips base.Delete, so the node stays in the tree when the
                    // file could not be deleted.
                    VsUtilities.ShowErrorMessageBox(this.ProjectNode.Site, "Error", e.Message);

                    return;
                }
            }

            base.Delete(allowUi);
        }

        /// <summary>
        /// Hook run just before a dirty document is saved; empty by default.
        /// </summary>
        protected virtual void BeforeSaveDirtyDocData(IVsPersistDocData docData)
        {
        }

        protected override bool Save(VSSAVEFLAGS flags, string silentSaveAsName, IntPtr docData)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Info, "flags:" + flags + " docData:" + docData + " url:" + this.Url + " silentSaveAsName:" + silentSaveAsName);

                // No editor document: save through SaveFile, using Url as the target when no
                // save-as name is given.
                if (docData == IntPtr.Zero)
                {
                    if (string.IsNullOrEmpty(silentSaveAsName))
                        silentSaveAsName = this.Url;

                    bool b = SaveFile(silentSaveAsName);

                    // OnSavedFile runs whatever SaveFile returned.
                    OnSavedFile(silentSaveAsName);

                    return b;
                }

                string newName = null;
                int cancelled = 0;

                string oldName = null;

                // Wraps the native document pointer in a managed wrapper so the COM interfaces
                // below can be queried from it.
                object o = Marshal.GetObjectForIUnknown(docData);

                IPersistFileFormat ff;
                IVsUIShell uiShell;

                // Copy-as: hands the data to the shell's SaveDocDataToFile under the given name;
                // oldName keeps that name for OnSavedFile.
                if ((flags & VSSAVEFLAGS.VSSAVE_SaveCopyAs) == VSSAVEFLAGS.VSSAVE_SaveCopyAs)
                {
                    oldName = silentSaveAsName;

                    ff = o as IPersistFileFormat;
                    if (ff != null)
                    {
                        uiShell = (IVsUIShell)ProjectNode.Site.GetService(typeof(SVsUIShell));

                        if ((flags & VSSAVEFLAGS.VSSAVE_SaveCopyAs) == VSSAVEFLAGS.VSSAVE_SaveCopyAs)
                        {
                            Tracer.TraceRanges.Trace(TraceLevel.Info, "SaveDocDataToFile ff:" + ff);

                            VsUtilities.ThrowOnFailure(uiShell.SaveDocDataToFile(flags, ff, silentSaveAsName, out newName, out cancelled));
                        }
                    }
                }
                else if ((flags & (VSSAVEFLAGS.VSSAVE_SaveCopyAs | VSSAVEFLAGS.VSSAVE_SaveAs)) == (VSSAVEFLAGS.VSSAVE_SaveCopyAs | VSSAVEFLAGS.VSSAVE_SaveAs))
                {
                    // those flags are not supported by OLE but only by VsShellUiHelper.SaveDocDataToFile
                    Tracer.TraceRanges.Trace(TraceLevel.Info, "E_NOTIMPL SaveCopyAs");
                }
                else
                {
                    // Plain save or save-as: the cast throws if the data lacks IVsPersistDocData,
                    // and the exception is reported and rethrown below.
                    IVsPersistDocData pp = (IVsPersistDocData)o;

                    int dirty;

                    pp.IsDocDataDirty(out dirty);

                    Tracer.TraceRanges.Trace(TraceLevel.Info, "SaveDocData dd:" + Tracer.GetComObjectTypeName(pp) + " dirty:" + dirty);

                    // A clean document is not saved; cancelled stays 0, so the call still counts
                    // as a success.
                    if (dirty != 0)
                    {
                        // ok, the node will be blown away when switching the document view if the URLs differ
                        BeforeSaveDirtyDocData(pp);

                        int hr = pp.SaveDocData(flags, out newName, out cancelled);

                        // Success and a cancelled save prompt are both accepted here; a cancel is
                        // read from cancelled afterwards.
                        if (hr != VSConstants.S_OK && hr != VSConstants.OLE_E_PROMPTSAVECANCELLED)
                        {
                            // This one HRESULT is only traced; any other failure is turned into an
                            // exception.
                            if (hr == unchecked((int)0x80041009))
                            {
                                Tracer.TraceRanges.Trace(TraceLevel.Info, "discard in memory changes");
                            }
                            else
                            {
                                VsUtilities.ThrowOnFailure(hr);
                            }
                        }
                    }
                }

                Tracer.TraceRanges.Trace(TraceLevel.Info, "canceled:" + cancelled + " docNew:" + newName);

                // oldName is null unless the copy-as branch ran.
                if (cancelled == 0)
                {
                    OnSavedFile(oldName);
                }

                return cancelled == 0;
            }
            catch (Exception e)
            {
                // Reports the exception with the flags and target name, then rethrows so the
                // caller still sees the failure.
                ExceptionHandler.Current.Report(e
                          , new KeyValuePair<string, object>("flags", flags)
                          , new KeyValuePair<string, object>("silentSaveAsName", silentSaveAsName));
                throw;
            }
        }

        protected virtual void OnSavedFile(string filePath)
        {
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (_fileChangeEvents != null)
                {
                    // Unsubscribing with a new delegate works because delegates to the same method
                    // and target compare equal.
                    _fileChangeEvents.FilesChanged -= new EventHandler<FilesChangedEventArgs>(OnFileChanged);
                    _fileChangeEvents.Dispose();
                    _fileChangeEvents = null;
                }
            }
        }

        #region ISaveIgnoreUrls

        IEnumerable<string> ISaveIgnoreUrls.Urls
        {
            get
            {
                // Yields only this node's own file.
                yield return this.Url;
            }
        }

        #endregion
    }
}
