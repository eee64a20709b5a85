/*
 * Keeps the project node's tree, open designer surfaces and editor buffers in step with the
 * in-memory model, and carries the project's rename, save, tool-window and help commands. The
 * list-changed handlers copy pattern, producer and type additions, removals and renames into the
 * matching child nodes. Model edits that can reach many surfaces run inside NoSyncDirtySurfaces,
 * which brackets every open surface with BeginUpdate/EndUpdate, suspends focus changes and turns
 * on a buffering flag. While that flag is on, SyncDirtySurfaces only records a request, and
 * switching the flag off replays it once. A sync compares a SyncState snapshot with the last one
 * and then either writes dirty model parts into open text buffers or marks them dirty in the
 * running document table. The pane list _openEditors is shared by the lookups and the update
 * bracketing, and it changes only through OpenEditor(pane) and CloseEditor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using GalreTo.Model;
using GalreTo.Model.Common.Packaging;
using GalreTo.Model.Design;
using GalreTo.Model.Packaging;
using GalreTo.Model.Production;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Modeler.Package.Automation;
using GalreTo.Modeler.Package.Design;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Modeler.Utilities;
using GalreTo.Runtime.Utilities;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using BuildItemGroup = Microsoft.Build.BuildEngine.BuildItemGroup;
using BuildPropertyGroup = Microsoft.Build.BuildEngine.BuildPropertyGroup;

namespace GalreTo.Modeler.Package
{
    public partial class CfxProjectNode
    {
        /// <summary>
        /// This is a ListChangedType value outside the named members. The three list handlers below
        /// treat it as removal of the item at NewIndex and read collection[e.NewIndex] for it, so
        /// the item must still be at that index when the event is raised.
        /// </summary>
        private const ListChangedType ItemRemovingListChangedType = (ListChangedType)8;

        // Methods

        #region #region Methods

        #region #region OnPatternsListChanged

        private void OnPatternsListChanged(object sender, ListChangedEventArgs e)
        {
            // The sender must be a PatternCollection, or the cast throws InvalidCastException.
            PatternCollection collection = (PatternCollection)sender;

            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    {
                        Pattern pattern = collection[e.NewIndex];
                        // The returned node is ignored here. In the ItemChanged branch, the same
                        // call supplies the node to rename, and that result may be null.
                        PatternsNode.EnsurePattern(pattern);
                        break;
                    }
                case ItemRemovingListChangedType:
                    {
                        Pattern pattern = collection[e.NewIndex];
                        PatternsNode.RemovePattern(pattern);
                        break;
                    }
                case ListChangedType.ItemChanged:
                    {
                        Pattern modelNode = collection[e.NewIndex];

                        // Changes reported for a pattern that is detaching or already detached are
                        // dropped, so a removal in progress does not recreate or rename its node
                        // through EnsurePattern.
                        if (modelNode.IsDetaching || modelNode.IsDetached)
                            break; // we are removing from UI

                        // renaming
                        CfxPatternNode node = PatternsNode.EnsurePattern(modelNode);
                        if (node != null)
                            node.InternalRename(modelNode.Name, false);
                        break;
                    }
                // Moves, descriptor changes and resets need no tree update, so every remaining
                // case just breaks.
                case ListChangedType.ItemMoved:
                    break;
                case ListChangedType.PropertyDescriptorAdded:
                    break;
                case ListChangedType.PropertyDescriptorChanged:
                    break;
                case ListChangedType.PropertyDescriptorDeleted:
                    break;
                case ListChangedType.Reset:
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region #region OnProducersListChanged

        /// <summary>
        /// Handles producers with the same dispatch as patterns, routed to ProducersNode.
        /// </summary>
        private void OnProducersListChanged(object sender, ListChangedEventArgs e)
        {
            ProducerCollection collection = (ProducerCollection)sender;

            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    {
                        Producer modelNode = collection[e.NewIndex];
                        ProducersNode.EnsureProducer(modelNode);
                        break;
                    }
                case ItemRemovingListChangedType:
                    {
                        Producer modelNode = collection[e.NewIndex];
                        ProducersNode.RemoveProducer(modelNode);
                        break;
                    }
                case ListChangedType.ItemChanged:
                    {
                        Producer modelNode = collection[e.NewIndex];

                        if (modelNode.IsDetaching || modelNode.IsDetached)
                            break; // we are removing from UI

                        CfxProducerNode node = ProducersNode.EnsureProducer(modelNode);
                        if (node != null)
                        {
                            // Unlike patterns and types, a producer rename is applied only when
                            // Nullify returns a non-null name. A producer whose name Nullify maps
                            // to null keeps its current node label.
                            String newName = ConvertUtilities.Nullify(modelNode.Name, true);
                            if (newName != null)
                                node.InternalRename(newName, false);
                        }
                        break;
                    }
                case ListChangedType.ItemMoved:
                    break;
                case ListChangedType.PropertyDescriptorAdded:
                    break;
                case ListChangedType.PropertyDescriptorChanged:
                    break;
                case ListChangedType.PropertyDescriptorDeleted:
                    break;
                case ListChangedType.Reset:
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region #region OnTypesListChanged

        private void OnTypesListChanged(object sender, ListChangedEventArgs e)
        {
            // Handles types with the same dispatch, routed to ModelNode, except that Set instances
            // are skipped in every branch.
            BaseTypeCollection collection = (BaseTypeCollection)sender;

            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    {
                        BaseType modelNode = collection[e.NewIndex];

                        // Sets get no node of their own here. Nothing follows the switch, so
                        // return has the same effect as break.
                        if (modelNode is Set)
                            return; // sets are dependents

                        ModelNode.EnsureBaseTypeNode(modelNode);
                        break;
                    }
                case ItemRemovingListChangedType:
                    {
                        BaseType modelNode = collection[e.NewIndex];
                        if (modelNode is Set)
                            return; // sets are dependents

                        ModelNode.RemoveBaseTypeNode(modelNode);

                        break;
                    }
                case ListChangedType.ItemChanged:
                    {
                        BaseType modelNode = collection[e.NewIndex];

                        if (modelNode is Set)
                            return; // sets are dependents

                        if (modelNode.IsDetaching || modelNode.IsDetached)
                            break; // we are removing from UI

                        // renaming
                        CfxBaseTypeNode node = ModelNode.EnsureBaseTypeNode(modelNode);
                        if (node != null)
                            node.InternalRename(modelNode.Name, false);

                        break;
                    }
                case ListChangedType.ItemMoved:
                    break;
                case ListChangedType.PropertyDescriptorAdded:
                    break;
                case ListChangedType.PropertyDescriptorChanged:
                    break;
                case ListChangedType.PropertyDescriptorDeleted:
                    break;
                case ListChangedType.Reset:
                    break;
                default:
                    break;
            }
        }

        #endregion

        #region #region RenameNamespace

        internal void RenameNamespace(GalreTo.Model.Namespace ns, String newName)
        {
            // The new name is compared with FullName, so passing the current full name does
            // nothing and no sync is triggered.
            if (newName == ns.FullName)
                return;
            // we are renaming a namespace
            NoSyncDirtySurfaces(new ThreadStart(delegate() { ns.ChangeName(newName); }));
            // ChangeName runs with sync buffered, so the many child renames it sets off record at
            // most one request, and that request is replayed when buffering ends. The explicit
            // call afterwards still attempts a sync even if none was recorded; it does nothing if
            // the SyncState snapshot has not changed.
            SyncDirtySurfaces(); // but keep to dirty state because children name resync
        }

        #endregion

        #region #region OnProjectPropertyChanged

        private void OnProjectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any project property change asks for a sync. While buffering is on, this only
            // records a request.
            SyncDirtySurfaces(); // simple
        }

        #endregion

        #region #region NoSyncDirtySurfaces

        internal void NoSyncDirtySurfaces(ThreadStart action)
        {
            // Without a forced sync, a sync runs at the end only if one was requested while the
            // action ran.
            NoSyncDirtySurfaces(action, false);
        }

        #endregion

        #region #region NoSyncDirtySurfaces

        /// <summary>
        /// The try/finally ensures that EndUpdate, focus release and the end of buffering happen
        /// even if the action throws. Buffering is a single flag, not a counter, so a nested call
        /// switches it off and replays any pending sync when that inner call finishes.
        /// </summary>
        internal void NoSyncDirtySurfaces(ThreadStart action, bool forceSyncAtEnd)
        {
            try
            {
                // EndUpdate is later called on the panes in the list at that time, so Begin/End
                // pairs match only if the action leaves _openEditors unchanged.
                foreach (CfxSurfaceEditorPane pane in _openEditors)
                {
                    pane.Host.Host.ModelerSurface.BeginUpdate();
                }

                FocusUtilities.SuspendFocusChanges();
                // From here on, SyncDirtySurfaces calls made by the action are recorded in
                // _syncDirtySurfacesRequested instead of running.
                BufferSyncDirtySurfaces = true;

                action();
            }
            finally
            {
                foreach (CfxSurfaceEditorPane pane in _openEditors)
                {
                    pane.Host.Host.ModelerSurface.EndUpdate();
                }

                FocusUtilities.ReleaseFocusChanges();
                if (forceSyncAtEnd)
                {
                    // The field is written directly so the setter's conditional replay is skipped.
                    // The sync below then runs unconditionally, and the request flag is cleared so
                    // the recorded request is not replayed a second time.
                    _bufferSyncDirtySurfaces = false;
                    SyncDirtySurfaces();
                    _syncDirtySurfacesRequested = false;
                }
                else
                    BufferSyncDirtySurfaces = false;
            }
        }

        #endregion

        #region #region BufferSyncDirtySurfaces

        /// <summary>
        /// Switching this flag from true to false replays a sync that was recorded while it was
        /// true.
        /// </summary>
        private bool BufferSyncDirtySurfaces
        {
            get { return _bufferSyncDirtySurfaces; }
            set
            {
                // Setting the current value is a no-op, so a replay happens only on an actual
                // true-to-false change.
                if (value == _bufferSyncDirtySurfaces)
                    return;
                // The field must change before the replay, because SyncDirtySurfaces would only
                // record another request while buffering still reads true.
                _bufferSyncDirtySurfaces = value;
                if (!value)
                {
                    if (_syncDirtySurfacesRequested)
                    {
                        SyncDirtySurfaces();
                        _syncDirtySurfacesRequested = false;
                    }
                }
            }
        }

        #endregion

        #region #region SyncDirtySurfaces

        /// <summary>
        /// Sync dirty surfaces with project. This could occur, for example, a property is changed in a surface and it must replace the associated
        /// XML text in the project file and flag this file in surface. Another occurence is when a update is done in XML file
        /// and we must reflect changes in Surface.
        /// </summary>
        internal void SyncDirtySurfaces()
        {
            Tracer.TraceRanges.Trace(TraceLevel.Verbose, "IsClosing:" + IsClosing + " buffer:" + BufferSyncDirtySurfaces + " syncDirtySurfacesRequested:" + _syncDirtySurfacesRequested + " samestate:" + SyncState.FromPackage(Package).Equals(_lastSyncState) + " syncfrommodel:" + Options.Current.SynchronizeXmlFromModel);

            // No part content is written back while Close tears the project down.
            if (IsClosing)
                return;

            // While buffering, the request is remembered and picked up by BufferSyncDirtySurfaces
            // or by the forced sync in NoSyncDirtySurfaces.
            if (BufferSyncDirtySurfaces)
            {
                _syncDirtySurfacesRequested = true;
                return;
            }

            // When the package snapshot equals the one stored after the last completed pass,
            // nothing has changed, so repeated calls cost only building the snapshot.
            SyncState currentSyncState = SyncState.FromPackage(Package);
            if (currentSyncState.Equals(_lastSyncState))
                return;

            // When this option is off, no content is replaced, yet _lastSyncState is still updated
            // at the end. Turning the option on later therefore has no effect until the package
            // state changes again.
            bool syncFromModel = Options.Current.SynchronizeXmlFromModel;
            bool synchronizedRoot = false;
            foreach (Part part in Package.Parts)
            {
                // Only project parts flagged as model parts are considered, and of those only
                // dirty ones are rewritten.
                ProjectPart projectPart = part as ProjectPart;
                if (projectPart != null && projectPart.IsModel)
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Verbose, "dirty:" + projectPart.IsDirty + " version:" + projectPart.Version + " part:'" + projectPart.FilePath + "'");
                    if (syncFromModel && projectPart.IsDirty)
                    {
                        ReplacePartContent(projectPart);
                        // This compares references. Marking the root as done keeps the
                        // project-dirty step below from replacing the same part a second time.
                        if (Package.RootModelPart == projectPart)
                            synchronizedRoot = true;
                    }
                }
            }

            // there is a special behavior in MPF, we want to sync root namespace from model - in root project file - so synchronize the root and 
            // then reload the root model file if it was synched from project
            // also force symchronization synchronization for root project file if project is dirty (changes can occur
            // in project, but not in model part)
            if (!synchronizedRoot && syncFromModel && Package.Project.IsDirty)
            {
                // The root model part is rewritten whenever the project itself is dirty, even if
                // no model part was dirty, so project-level changes reach the root file.
                ReplacePartContent(Package.RootModelPart);
                Tracer.TraceRanges.Trace(TraceLevel.Verbose, "project dirty:" + Package.Project.IsDirty);
            }

            // The snapshot is stored only after a full pass, so a pass that returned early leaves
            // the previous snapshot in place.
            _lastSyncState = currentSyncState;
        }

        #endregion

        #region #region OnProjectNodeChanged

        private void OnProjectNodeChanged(object sender, NodeChangedEventArgs e)
        {
            // Node changes raised during Close are ignored, matching the guard in
            // SyncDirtySurfaces.
            if (IsClosing)
                return;

            Tracer.TraceRanges.Trace(TraceLevel.Verbose, "projectdirty:" + Package.Project.IsDirty + " version:" + Package.Project.Version + " AddedChildNode:" + Node.Trace(e.AddedChildNode) + " Node:" + Node.Trace(e.Node) + " RemovedChildNode:" + Node.Trace(e.RemovedChildNode));
            SyncDirtySurfaces();
        }

        #endregion

        #region #region OpenEditors

        /// <summary>
        /// This is a lazy iterator: _openEditors is read only when the caller enumerates it, one
        /// surface per open pane.
        /// </summary>
        internal IEnumerable<GalreTo.Modeler.Surface.ModelerSurface> OpenSurfaces
        {
            get
            {
                foreach (CfxSurfaceEditorPane pane in _openEditors)
                {
                    yield return pane.Host.Host.ModelerSurface;
                }
            }
        }

        #endregion

        #region #region OpenEditor

        internal CfxSurfaceEditorPane OpenEditor(GalreTo.Model.Design.Surface surface)
        {
            // A null surface yields null instead of throwing.
            if (surface == null)
                return null;

            // For an existing pane, DoDefaultAction on its surface node is used to bring that
            // editor forward, and the same pane is returned.
            CfxSurfaceEditorPane editor = GetEditor(surface);
            if (editor != null)
            {
                // bring to front ex: double click on property changed; the editor exists but is maybe closed
                editor.SurfaceNode.DoDefaultAction();
                return editor;
            }

            // Every child surface node whose model node is this surface gets its default action;
            // the loop does not stop at the first match.
            foreach (CfxSurfaceNode userNode in SurfacesNode.EnumerateChildren<CfxSurfaceNode>())
            {
                if (userNode.ModelNode == surface)
                {
                    userNode.DoDefaultAction();
                }
            }

            // The second lookup returns a pane only if a default action above added one to
            // _openEditors. Otherwise the result is null.
            editor = GetEditor(surface);
            return editor;
        }

        #endregion

        #region #region GetEditor

        /// <summary>
        /// Searches linearly over the open panes, matching by reference on the surface node's
        /// ModelNode. It returns the first match, or null.
        /// </summary>
        internal CfxSurfaceEditorPane GetEditor(GalreTo.Model.Design.Surface surface)
        {
            if (surface == null)
                return null;

            foreach (CfxSurfaceEditorPane pane in OpenEditors)
            {
                if (pane.SurfaceNode.ModelNode == surface)
                    return pane;
            }

            return null;
        }

        #endregion

        #region #region OpenEditor

        internal void OpenEditor(CfxSurfaceEditorPane pane)
        {
            // A registered pane takes part in GetEditor, OpenSurfaces and the update bracketing
            // until CloseEditor removes it.
            _openEditors.Add(pane);
        }

        #endregion

        #region #region OpenEditors

        internal IEnumerable<CfxSurfaceEditorPane> OpenEditors
        {
            get { return _openEditors; }
        }

        #endregion

        #region #region CloseEditor

        internal void CloseEditor(CfxSurfaceEditorPane pane)
        {
            _openEditors.Remove(pane);
        }

        #endregion

        #region #region ReplacePartContent

        /// <summary>
        /// Method used to replace part content.
        /// </summary>
        /// <param name="part">Part to synchronize.</param>
        private void ReplacePartContent(ProjectPart part)
        {
            // get real path
            String path = part.AbsoluteFilePath;

            // If the part's file is open in a window frame, the dirty text is written straight
            // into its buffer through the last active view. Otherwise the document is only flagged
            // dirty in the running document table.
            IVsWindowFrame frame = VsUtilities.IsDocumentOpen(ProjectNode.OleSite, path);

            Tracer.TraceRanges.Trace(TraceLevel.Verbose, "frame:" + frame + " IsDocumentOpen path:" + path);
            if (frame != null)
                ReplaceFileContent(path, CfxPartNodeBase.GetDirtyText(part), VsUtilities.GetLastActiveView(frame));
            else
                ProjectNode.Factory.Rdt.SetDirty(path, true);
        }

        /// <summary>
        /// Takes an edit lock on the document, replaces its text and releases the lock. Any
        /// exception is traced and swallowed, so one failed part does not stop SyncDirtySurfaces
        /// from handling the remaining parts.
        /// </summary>
        private void ReplaceFileContent(String filePath, String text, IVsTextView view)
        {
            try
            {
                uint cookie;
                object obj = ProjectNode.Factory.Rdt.FindAndLockDocument(_VSRDTFLAGS.RDT_EditLock, filePath, out cookie);
                Tracer.TraceRanges.Trace(TraceLevel.Verbose, "ReplaceFileContent FindAndLockDocument obj:" + obj + " cookie:" + cookie);
                // If the document cannot be found, nothing is written and no lock needs releasing.
                if (obj == null)
                    return;

                try
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Verbose, "ReplaceFileContent file:" + filePath + " cookie:" + cookie + " obj:" + obj);
                    TextDocDataWrapper textDocData = new TextDocDataWrapper(obj);
                    textDocData.SetText(text, view);
                }
                finally
                {
                    // The unlock uses the same flag and cookie as the lock, and the finally block
                    // runs it even when SetText throws.
                    ProjectNode.Factory.Rdt.UnlockDocument(_VSRDTFLAGS.RDT_EditLock, cookie);
                }
            }
            catch (Exception e)
            {
                Tracer.TraceRanges.Trace(TraceLevel.Verbose, "ReplaceFileContent e:" + e);
            }
        }

        #endregion

        #region #region Close

        public override void Close()
        {
            // The IPC server is shut down unless the KeepServerAlive bit is set in the background
            // compilation options.
            if ((Options.Current.BackgroundCompilationOptions & BackgroundOptions.KeepServerAlive) != BackgroundOptions.KeepServerAlive)
                IpcServer.ShutdownServer();

            // While IsClosing is true, SyncDirtySurfaces and OnProjectNodeChanged return
            // immediately, so teardown does not write buffers back.
            IsClosing = true;
            try
            {

                Tracer.TraceRanges.Trace(TraceLevel.Verbose, "IsDirty:" + IsDirty);

                EmptyModelGridToolWindow();
                CloseFontsAndColorsToolWindow();

                UnregisterSccProject();

                Remove(); // OK no events, this node is always detached from project (even in new project item)
            }
            finally
            {
                // The flag is reset even if teardown throws. Any error from removing the project
                // from the library is swallowed so Close itself does not fail there.
                IsClosing = false;
                try
                {
                    if (Package != null)
                        VisualStudioPackage.Library.RemoveProject(this);
                }
                catch
                {
                }
            }
        }

        #endregion

        #region #region ValidateNewName

        /// <summary>
        /// The base check runs first, and its message wins. A null result means the name is
        /// accepted; otherwise the caller receives the error text.
        /// </summary>
        protected override String ValidateNewName(String name)
        {
            String result = base.ValidateNewName(name);
            if (result != null)
                return result;

            // A name that IsValidFileName rejects produces a message quoting that name.
            if (!ConvertUtilities.IsValidFileName(name))
                return "'" + name + "' is an invalid file name.";

            return null;
        }

        #endregion

        #region #region Rename

        public override bool Rename(string name, ref string url)
        {
            // Renaming to the current name returns false without querying the solution or touching
            // files.
            if (Name == name)
                return false;

            // manage .cfxproj in name
            int canRename;
            string oldUrl = Url;
            // For example, "Sales" becomes Sales.cfxproj in the package directory, while
            // "Sales.CFXPROJ" is kept as is because the extension check ignores case.
            string newUrl = Path.Combine(Package.DirectoryPath, name);
            if (!name.EndsWith(".cfxproj", StringComparison.OrdinalIgnoreCase))
                newUrl += ".cfxproj";
            // A zero in canRename means the solution refused the rename, and false is returned
            // with no file moved.
            Solution.QueryRenameProject(this, oldUrl, newUrl, 0, out canRename);
            if (canRename != 0)
            {
                // setup url for rdt
                url = newUrl;
                // rename project file
                using (SuspendFileChanges suspended = new SuspendFileChanges(Site, oldUrl))
                {
                    // Url still holds the old path at this point. The move is done inside
                    // SuspendFileChanges on the old URL, and Sync is called before the scope ends.
                    File.Move(Url, url);
                    suspended.Sync();
                }
                // rename and refresh hierarchy
                if (base.Rename(name, ref url))
                {
                    // The solution is told about the rename only after the base rename succeeds,
                    // with the old URL and the new one.
                    Solution.OnAfterRenameProject(this, oldUrl, url, 0);
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region #region CloseFontsAndColorsTollWindow

        public void CloseFontsAndColorsToolWindow()
        {
            // The window is looked up with creation allowed. The method returns quietly when
            // neither a window nor its frame is available.
            FontsAndColorsToolWindow toolWindow = VisualStudioPackage.FindToolWindow(typeof(FontsAndColorsToolWindow), 0, true) as FontsAndColorsToolWindow;

            if ((toolWindow == null) || (toolWindow.Frame == null))
            {
                return; // Release build doesn't support createIfNotExist
            }

            IVsWindowFrame windowFrame = (IVsWindowFrame)toolWindow.Frame;
            windowFrame.CloseFrame(0);
        }

        #endregion

        #region #region RefreshFontsAndColorsToolWindow

        internal void RefreshFontsAndColorsToolWindow()
        {
            // Refreshes the colors control only when the window and its frame exist; otherwise it
            // does nothing.
            FontsAndColorsToolWindow toolWindow = VisualStudioPackage.FindToolWindow(typeof(FontsAndColorsToolWindow), 0, true) as FontsAndColorsToolWindow;

            if ((toolWindow == null) || (toolWindow.Frame == null))
            {
                return; // we have no window or windowframe
            }

            toolWindow.FontsAndColorsControl.Refresh();
        }

        #endregion

        #region #region ShowFontsAndColorsToolWindow

        public void ShowFontsAndColorsToolWindow()
        {
            // Unlike the close method, showing the window requires it: a missing window or frame
            // throws NotSupportedException.
            FontsAndColorsToolWindow toolWindow = VisualStudioPackage.FindToolWindow(typeof(FontsAndColorsToolWindow), 0, true) as FontsAndColorsToolWindow;

            if ((toolWindow == null) || (toolWindow.Frame == null))
            {
                throw new NotSupportedException(); // Release build doesn't support createIfNotExist
            }

            IVsWindowFrame windowFrame = (IVsWindowFrame)toolWindow.Frame;
            ErrorHandler.ThrowOnFailure(windowFrame.Show());
        }

        #endregion

        #region #region EmptyModelGridToolWindow

        public void EmptyModelGridToolWindow()
        {
            // Creation is not allowed here, so clearing the grid never creates the tool window
            // only to empty it.
            ModelGridToolWindow toolWindow = VisualStudioPackage.FindToolWindow(typeof(ModelGridToolWindow), 0, false) as ModelGridToolWindow;

            if (toolWindow == null)
                return;

            toolWindow.Grid.Clear();
        }

        #endregion

        #region #region ShowModelGridToolWindow

        public void ShowModelGridToolWindow(object selection)
        {
            // A missing window or frame throws NotSupportedException before any grid state is
            // changed.
            ModelGridToolWindow toolWindow = VisualStudioPackage.FindToolWindow(typeof(ModelGridToolWindow), 0, true) as ModelGridToolWindow;

            if ((toolWindow == null) || (toolWindow.Frame == null))
            {
                throw new NotSupportedException(); // Release build doesn't support createIfNotExist
            }

            // A null selection falls back to the whole project.
            if (selection == null)
                selection = Package.Project;

            toolWindow.Grid.Project = this.Package.Project;
            toolWindow.ProjectNode = this;

            // A selection that is not a project, namespace or type leaves the grid content
            // unchanged, but the window is still shown. For a type, the caption joins the CLR name
            // and the lowercased node type, for example "Shop.Order - entity".
            if (selection is GalreTo.Model.Project)
            {
                toolWindow.Grid.LoadProject();
                toolWindow.Caption = toolWindow.Grid.Project.DefaultNamespace + " - project";
            }
            else if (selection is GalreTo.Model.Namespace)
            {
                GalreTo.Model.Namespace schemaNamespace = (GalreTo.Model.Namespace)selection;

                toolWindow.Grid.LoadNamespace(schemaNamespace);
                toolWindow.Caption = schemaNamespace.FullName + " - namespace";
            }
            else if (selection is BaseType)
            {
                BaseType type = selection as BaseType;

                toolWindow.Grid.LoadType(type);
                toolWindow.Caption = type.ClrFullTypeName + " - " + type.NodeType.ToString().ToLowerInvariant();
            }

            IVsWindowFrame windowFrame = (IVsWindowFrame)toolWindow.Frame;

            ErrorHandler.ThrowOnFailure(windowFrame.Show());
        }

        #endregion

        #region #region ShowModelGridToolWindow

        public void ShowModelGridToolWindow(IEnumerable<CfxNode> selectedNodes)
        {
            // Loads the grid from a multi-node selection. A null sequence leaves the grid as it
            // was and only shows the window.
            ModelGridToolWindow toolWindow = VisualStudioPackage.FindToolWindow(typeof(ModelGridToolWindow), 0, true) as ModelGridToolWindow;

            if ((toolWindow == null) || (toolWindow.Frame == null))
            {
                throw new NotSupportedException(); // Release build doesn't support createIfNotExist
            }

            if (selectedNodes != null)
            {
                toolWindow.Grid.Project = this.Package.Project;
                toolWindow.ProjectNode = this;

                List<CfxEntityNode> entityNodes = new List<CfxEntityNode>();
                List<CfxEnumerationNode> enumNodes = new List<CfxEnumerationNode>();
                List<CfxNamespaceNode> nsNodes = new List<CfxNamespaceNode>();
                bool project = false;

                // A model node anywhere in the selection selects the whole project and stops the
                // scan. Nodes of any other kind are ignored.
                foreach (CfxNode nNode in selectedNodes)
                {
                    CfxModelNode modelNode = nNode as CfxModelNode;
                    if (modelNode != null)
                    {
                        project = true;
                        break;
                    }
                    CfxEntityNode entityNode = nNode as CfxEntityNode;
                    if (entityNode != null)
                    {
                        entityNodes.Add(entityNode);
                        continue;
                    }
                    CfxEnumerationNode enumNode = nNode as CfxEnumerationNode;
                    if (enumNode != null)
                    {
                        enumNodes.Add(enumNode);
                        continue;
                    }
                    CfxNamespaceNode nsNode = nNode as CfxNamespaceNode;
                    if (nsNode != null)
                    {
                        nsNodes.Add(nsNode);
                        continue;
                    }
                }

                if (project)
                {
                    toolWindow.Grid.LoadProject();
                    toolWindow.Caption = toolWindow.Grid.Project.DefaultNamespace + " - project";
                }
                else if (entityNodes.Count == 0 && enumNodes.Count == 0 && nsNodes.Count == 1)
                {
                    toolWindow.Grid.LoadNamespace(nsNodes[0].Namespace);
                    toolWindow.Caption = nsNodes[0].Namespace.FullName + " - namespace";
                }
                else
                {
                    List<BaseType> types = new List<BaseType>();

                    foreach (CfxEntityNode entity in entityNodes)
                        types.Add(entity.ModelNode);

                    foreach (CfxEnumerationNode enumeration in enumNodes)
                        types.Add(enumeration.ModelNode);

                    toolWindow.Grid.LoadTypes(types);

                    // The caption names a type only when exactly one type was loaded. Zero or
                    // several types give the generic caption.
                    if (types.Count == 1)
                        toolWindow.Caption = types[0].ClrFullTypeName + " - " + types[0].NodeType.ToString().ToLowerInvariant();
                    else
                        toolWindow.Caption = "Model Grid";
                }
            }

            IVsWindowFrame windowFrame = (IVsWindowFrame)toolWindow.Frame;

            ErrorHandler.ThrowOnFailure(windowFrame.Show());
        }

        #endregion

        #region #region SaveMsBuildProjectFile

        internal bool SaveMsBuildProjectFile(bool force, String newRootModelPartName)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Verbose, "force:" + force + " dirty:" + _msBuildProjectProperties.IsDirty + " newRootModelPartName:" + newRootModelPartName);

            // Without force, nothing is saved unless the build properties are dirty or a config
            // provider exists and is dirty. The return value reports whether a save happened.
            if (!force)
                if (!_msBuildProjectProperties.IsDirty)
                    if (_configProvider == null || !ConfigProvider.IsDirty)
                        return false;

            // All property groups are replaced by one group rebuilt from every public property of
            // the properties object, read by reflection.
            _msBuildProject.RemoveAllPropertyGroups();

            BuildPropertyGroup group1 = _msBuildProject.AddNewPropertyGroup(false);

            // update build properties from our private model
            foreach (PropertyInfo pi in _msBuildProjectProperties.GetType().GetProperties())
            {
                object value = pi.GetValue(_msBuildProjectProperties, null);
                Tracer.TraceRanges.Trace(TraceLevel.Verbose, " property name:" + pi.Name + " value:" + value);

                // Non-string values are formatted with "{0}", so a null becomes an empty string
                // and true becomes "True".
                String valueString = value as String;
                if (valueString == null)
                    valueString = String.Format("{0}", value);

                group1.AddNewProperty(pi.Name, valueString);
            }

            if (_configProvider != null)
            {
                _configProvider.Save();
            }

            if (newRootModelPartName != null)
            {
                // The first evaluated RootModelPart item is repointed to the new name. If there is
                // none, a new item is added.
                BuildItemGroup items = _msBuildProject.GetEvaluatedItemsByName("RootModelPart");
                if (items.Count == 0)
                    _msBuildProject.AddNewItem("RootModelPart", newRootModelPartName);
                else
                    items[0].Include = newRootModelPartName;
            }

            // The dirty flags are cleared only after Save returns, so a failed save leaves them
            // set and a later call tries again.
            using (SuspendFileChanges suspended = new SuspendFileChanges(Site, Url))
            {
                _msBuildProject.Save(Url);
                _msBuildProjectProperties.IsDirty = false;

                if (_configProvider != null)
                    _configProvider.IsDirty = false;

                suspended.Sync();
            }
            return true;
        }

        #endregion

        #region #region GetAutomationObject

        public override object GetAutomationObject()
        {
            // The automation object is created on first request, and the same instance is returned
            // afterwards.
            if (_automationProject == null)
            {
                _automationProject = new CfxAutomationProject(this);
            }
            return _automationProject;
        }

        #endregion

        #region #region GetIconHandle

        public IntPtr GetIconHandle(int index)
        {
            IntPtr handle;

            // Handles are cached per index, so GetHicon runs at most once per successfully
            // converted image.
            if (_iconsHandles.TryGetValue(index, out handle))
                return handle;

            // An index past the list, or an image that is not a Bitmap, returns IntPtr.Zero, and
            // that result is not cached.
            if (index >= ImageList.Images.Count)
                return IntPtr.Zero;

            Bitmap bitmap = ImageList.Images[index] as Bitmap;
            if (bitmap == null)
                return IntPtr.Zero;

            handle = bitmap.GetHicon();
            _iconsHandles.Add(index, handle);

            return handle;
        }

        #endregion

        #region #region ShowHelp

        public void ShowHelp(object node)
        {
            // The help address comes from Node.GetHelpUrl and is then normalized and opened by
            // NavigateHelp.
            NavigateHelp(Node.GetHelpUrl(node));
        }

        #endregion

        #region #region NavigateHelp

        public void NavigateHelp(String url)
        {
            bool useExplorer = (Options.Current.HelpOptions & HelpOptions.External) == HelpOptions.External;
            bool useNewWindow = (Options.Current.HelpOptions & HelpOptions.NewWindow) == HelpOptions.NewWindow;

            // A null or blank address, or one without a scheme separator, is appended to the fixed
            // documentation base. For example, "entity.html" is appended to the base, and null
            // yields the base alone.
            url = ConvertUtilities.Nullify(url, true);
            if (url == null || url.IndexOf("://") < 0)
                url = "http://www.docs-vendor.example/documentation/" + url;

            // With the External option set, the page opens in the external browser and the Visual
            // Studio browser is not used.
            if (useExplorer)
            {
                Tracer.TraceRanges.Trace(TraceLevel.ErrorHandled, "OpenExplorer url:" + url);
                WindowsUtilities.OpenInternetExplorer(url);
                return;
            }

            IVsWebBrowsingService wbs = (IVsWebBrowsingService)Site.GetService(typeof(SVsWebBrowsingService));
            Microsoft.VisualStudio.Shell.Interop.__VSCREATEWEBBROWSER flags = (Microsoft.VisualStudio.Shell.Interop.__VSCREATEWEBBROWSER)0x400;

            IVsWindowFrame windowFrame = null;
            IVsWebBrowser webBrowser = null;
            Guid persistenceSlot = Guid.Empty;
            int hr;

            // The NewWindow option picks CreateWebBrowser, and otherwise CreateWebBrowserEx is
            // used. Both receive the same flags, caption and address.
            if (useNewWindow)
            {
                Tracer.TraceRanges.Trace(TraceLevel.ErrorHandled, "CreateWebBrowser newWindow flags:" + flags + " url:" + url);
                hr = wbs.CreateWebBrowser((uint)flags, ref persistenceSlot, "GalreTo Entities Help", url, null, out webBrowser, out windowFrame);
            }
            else
            {
                Tracer.TraceRanges.Trace(TraceLevel.ErrorHandled, "CreateWebBrowserEx flags:" + flags + " url:" + url);
                hr = wbs.CreateWebBrowserEx((uint)flags, ref persistenceSlot, 0x7ae, "GalreTo Entities Help", url, null, out webBrowser, out windowFrame);
            }

            Tracer.TraceRanges.Trace(TraceLevel.ErrorHandled, "CreateWebBrowser browser:" + webBrowser + " frame:" + windowFrame + " hr:" + hr.ToString("X8"));
            // The HRESULT is only traced and never thrown. The frame is shown and navigated only
            // when the service returned one.
            if (windowFrame != null)
            {
                windowFrame.Show();
                webBrowser.Navigate(0x400, url);
            }
        }

        #endregion

        #endregion
    }
}
