/*
 * Handles the project node's commands and runs model production (the build) for the project.
 * ExecuteNodeCommand sends standard and package menu commands to dialogs, editors, reports and
 * actions such as Import, ChangeNamespace, and Build or Rebuild. A build checks whether anything
 * changed since the last success, saves the MSBuild file and the package, then asks each Visual
 * Studio build status callback whether it may begin. It runs production out of process, with
 * OnProduction relaying ticks and output, and tells the callbacks how it ended. After a successful
 * build it updates the producers' target projects. Saves go through RunWithoutModelPartChanges,
 * which sets _dontSyncParts and passes the model files to RunWithoutFileChanges for the duration
 * of the save.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Constants = GalreTo.Modeler.Package.Constants;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Model.Packaging;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Package.Design;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Modeler.Surface;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Modeler.Configuration;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;
using NewProducer = GalreTo.Modeler.Package.Design.NewProducer;
using NewProject = GalreTo.Modeler.Package.Design.NewProject;

namespace GalreTo.Modeler.Package
{            
    #region CfxProjectNode

    /// <summary>
    /// This is the class that implements the IVsProject interface. This interface enables the Visual Studio IDE to manage projects in the system.
    /// </summary>
    public partial class CfxProjectNode : CfxNode, IVsGetCfgProvider
    {
        /// <summary>
        /// Command 397 in the standard 97 set is not handled here directly; ExecuteNodeCommand
        /// re-sends it as command 396 in the same set.
        /// </summary>
        private const uint Std97SourceCmdId = 397;
        private const int Std97TargetCmdId = 396;

        /// <summary>
        /// Command IDs in the package's own command set, matched in ExecuteNodeCommand.
        /// </summary>
        private const uint ImportCmdId = 0x2010;
        private const uint ShowAllFilesCmdId = 0x2025;
        private const uint ChangeNamespaceCmdId = 0x2033;
        private const uint BuildLogCmdId = 0x2035;
        private const uint InferredModelCmdId = 0x2037;
        private const uint ProducerExceptionsCmdId = 0x2038;
        /// <summary>
        /// Base of an open-ended range: any package command ID at or above this value picks a
        /// modeler report by its offset from the base.
        /// </summary>
        private const uint ModelerReportCmdId = 0x25000;

        public override int ExecuteNodeCommand(Guid commandSet, uint cmdId, uint options)
        {
            // Override standard commands at the Project Node level (MSBuild project) 
            if (commandSet == VsMenus.guidStandardCommandSet97)
            {
                // A command that is handled here but does not return S_OK still reaches
                // base.ExecuteNodeCommand at the end.
                switch (cmdId)
                {
                    case Std97SourceCmdId:
                        // GlobalInvoke sends the new command through the global command route;
                        // only when it reports the command handled does this return S_OK,
                        // otherwise the switch breaks and the base class gets the original
                        // command.
                        OleMenuCommandService svc = (OleMenuCommandService)this.ProjectNode.Site.GetService(typeof(IMenuCommandService));
                        CommandID cmd = new CommandID(commandSet, Std97TargetCmdId);
                        if (svc.GlobalInvoke(cmd))
                            return VSConstants.S_OK;
                        break;
                }
            }
            else if (commandSet == VsMenus.guidStandardCommandSet2K)
            {
                switch ((VSConstants.VSStd2KCmdID)cmdId)
                {
                    case VSConstants.VSStd2KCmdID.ADDREFERENCE:
                        this.ReferencesNode.AddReference();
                        return VSConstants.S_OK;

                    case VSConstants.VSStd2KCmdID.ExploreFolderInWindows:
                        GalreTo.Modeler.Utilities.WindowsUtilities.OpenExplorer(this.Package.DirectoryPath);
                        return VSConstants.S_OK;
                }
            }
            else if (commandSet == Constants.GuidPackageCmdSet)
            {
                switch (cmdId)
                {
                    case ImportCmdId:
                        Import(null, null);
                        break;

                    case ChangeNamespaceCmdId:
                        if (this.Package.Project == null)
                            break;

                        // The new-project form is reused as a namespace prompt, with its caption
                        // changed and the current namespace filled in.
                        NewProject projectForm = new NewProject();
                            projectForm.Text = "Change Default Namespace";
                            projectForm.DefaultNamespace = this.Package.DefaultNamespace;
                        // A cancelled dialog or an unchanged namespace ends the command without
                        // saving or reloading.
                        if (this.ShowDialog(projectForm) != DialogResult.OK || (this.Package.DefaultNamespace == projectForm.DefaultNamespace))
                            break;

                        this.ChangeNamespace(projectForm.DefaultNamespace);
                        break;

                    case ProducerExceptionsCmdId:
                        if (this.Package.Project == null)
                            break;

                        // Zero strings gives a null connection string, one is used as it is, and
                        // more than one opens a chooser. For example, with three strings the user
                        // picks one in CnxChoose, and closing it without a choice ends the
                        // command.
                        DistinctDictionary<string> cnxStrings = DbExplorer.GetAvailableConnectionStrings(this.Package.Project);
                        string connectionString;
                        if (cnxStrings.Count == 0)
                        {
                            connectionString = null;
                        }
                        else if (cnxStrings.Count == 1)
                        {
                            connectionString = cnxStrings[0];
                        }
                        else
                        {
                            CnxChoose dlg = new CnxChoose(cnxStrings);
                            this.ShowDialog(dlg);
                            connectionString = dlg.ConnectionString;
                            if (connectionString == null)
                                break;
                        }

                        // The explorer is opened even when connectionString is null, which happens
                        // when no strings were found.
                        DbExplorer dbExplorer = new DbExplorer(connectionString);
                        this.ShowDialog(dbExplorer);
                        break;

                    case BuildLogCmdId:
                        // A null path means there is no log to show, so nothing is opened.
                        string buildLogFile = this.BuildLogFilePath;
                        if (buildLogFile == null)
                            break;

                        // The log opens in the XML editor through this project and is set
                        // read-only. Its window caption then becomes the default namespace
                        // followed by " - Build Log".
                        IVsWindowFrame f = VsUtilities.OpenEditorViaProject(OleSite, buildLogFile, Constants.GuidXmlEditor);
                        VsUtilities.SetReadOnly(f);

                        if (f == null)
                            break;

                        f.SetProperty((int)__VSFPROPID.VSFPROPID_OwnerCaption, (this.Package.DefaultNamespace + " - Build Log"));
                        break;

                    case InferredModelCmdId:
                        InferredModelForm.ShowModel(this.Site, this.Package.Project);
                        break;

                    case ShowAllFilesCmdId:
                        this.ShowAllFiles = !this.ShowAllFiles;
                        break;

                    default:
                        // Any ID not matched above is read as a report index. For example, cmdId
                        // 0x25002 gives i = 2, the third report from GetReports. An index past the
                        // end of the list does nothing.
                        if (cmdId >= ModelerReportCmdId)
                        {
                            int i = (int)(cmdId - ModelerReportCmdId);

                            IList<ModelerReport> modelReports = ModelerReport.GetReports();
                            if (i < modelReports.Count)
                            {
                                ModelerReport report = modelReports[i];
                                string q = null;
                                try
                                {
                                    // Build returns what is passed to OpenInternetExplorer. If it
                                    // throws, the error is shown in a message box, q stays null
                                    // and nothing is opened.
                                    q = report.Build(this.ProjectNode.Package.Project);
                                }
                                catch (Exception ex)
                                {
                                    VsUtilities.ShowErrorMessageBox(ProjectNode.Site, "Report Compilation Error", GalreToRuntimeException.GetAllMessages(ex));
                                }

                                if (q != null)
                                    GalreTo.Modeler.Utilities.WindowsUtilities.OpenInternetExplorer(q);
                            }

                        }
                        break;
                }
            }

            // Every case that did not return already, including the handled package commands, ends
            // here and is also passed to the base class.
            return base.ExecuteNodeCommand(commandSet, cmdId, options);
        }

        /// <summary>
        /// Retrieves the currently selected nodes
        /// </summary>
        /// <returns>List of currently selected nodes in the project</returns>
        public IList<CfxNode> GetSelectedNodes()
        {
            // Always returns a list. It is empty when nothing is selected or the selection lies in
            // another hierarchy, and on any exception it becomes an empty array.
            List<CfxNode> nodes = new List<CfxNode>();

            IVsMonitorSelection monitorSel = (IVsMonitorSelection)Site.GetService(typeof(IVsMonitorSelection));
            IntPtr hierPtr = IntPtr.Zero;
            IntPtr selectionContainerPtr = IntPtr.Zero;

            try
            {
                uint itemid;
                IVsMultiItemSelect multiItemSelect;
                // Retrieve the current selection
                monitorSel.GetCurrentSelection(out hierPtr, out itemid, out multiItemSelect, out selectionContainerPtr);

                // A NIL item or a null hierarchy pointer means there is nothing to resolve, so the
                // empty list is returned.
                if ((itemid == VSConstants.VSITEMID_NIL) || (hierPtr == IntPtr.Zero))
                    return nodes;

                // Any item ID other than the multi-selection marker is a single item and is looked
                // up directly. IDs unknown to this project give null and are skipped.
                if (itemid != VSConstants.VSITEMID_SELECTION)
                {
                    CfxNode node = this.GetNode(itemid);
                    if (node != null)
                        nodes.Add(node);
                }
                else if (multiItemSelect != null)
                {
                    IVsHierarchy hier = (IVsHierarchy)Marshal.GetObjectForIUnknown(hierPtr);
                    uint numberOfSelectedItems;
                    int isSingleHierarchyInt;
                    VsUtilities.ThrowOnFailure(multiItemSelect.GetSelectionInfo(out numberOfSelectedItems, out isSingleHierarchyInt), new int[0]);

                    // When all selected items share one hierarchy, that hierarchy must be this
                    // project or nothing is added. When they span several hierarchies, each item's
                    // own hierarchy is checked inside the loop.
                    bool isSingleHierarchy = (isSingleHierarchyInt != 0);

                    // Now loop all selected items and add to the list only those that are selected within this hierarchy
                    if (!isSingleHierarchy || VsUtilities.IsSameComObject(this, hier))
                    {
                        VSITEMSELECTION[] vsItemSel = new VSITEMSELECTION[numberOfSelectedItems];
                        // Flag 1 is passed only in the single-hierarchy case. There the items'
                        // hierarchy fields are not read, because the check on hier above has
                        // already matched this project.
                        uint flags = (isSingleHierarchy ? (uint)1 : (uint)0);
                        VsUtilities.ThrowOnFailure(multiItemSelect.GetSelectedItems(flags, numberOfSelectedItems, vsItemSel), new int[0]);

                        foreach (VSITEMSELECTION vsItem in vsItemSel)
                        {
                            if (isSingleHierarchy || VsUtilities.IsSameComObject(this, vsItem.pHier))
                            {
                                CfxNode node = this.GetNode(vsItem.itemid);
                                if (node != null)
                                    nodes.Add(node);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is reported, and callers get an empty array rather than the
                // exception.
                ExceptionHandler.Current.Report(ex);
                return new CfxNode[0];
            }
            finally
            {
                if (hierPtr != IntPtr.Zero)
                {
                    Marshal.Release(hierPtr);
                }

                if (selectionContainerPtr != IntPtr.Zero)
                {
                    Marshal.Release(selectionContainerPtr);
                }
            }

            return nodes;
        }

        public CfxNode GetNode(uint id)
        {
            // Looks up the node by hierarchy item ID through the AllNodes indexer.
            return AllNodes[id];
        }

        public CfxNode GetNode(string url)
        {
            // A null URL returns null straight away instead of going to the URL index on
            // ProjectNode.AllNodes.
            if (url == null)
                return null;

            return ProjectNode.AllNodes[url];
        }

        /// <summary>
        /// Returns the IDE's dialog owner window through IUIService. Returns null when the node has
        /// no site or the service is not available.
        /// </summary>
        public IWin32Window GetOwnerWindow()
        {
            if (this.Site != null)
            {
                IUIService svc = this.Site.GetService(typeof(IUIService)) as IUIService;
                if (svc != null)
                    return svc.GetDialogOwnerWindow();
            }

            return null;
        }

        /// <summary>
        /// The dialog goes through IUIService when a site provides it, so the IDE parents and shows
        /// it. Otherwise it falls back to a plain modal ShowDialog.
        /// </summary>
        public DialogResult ShowDialog(Form form)
        {
            if (form == null)
                throw new ArgumentNullException("form");

            if (this.Site != null)
            {
                IUIService svc = this.Site.GetService(typeof(IUIService)) as IUIService;
                if (svc != null)
                    return svc.ShowDialog(form);
            }

            return form.ShowDialog();
        }

        public virtual void Import(IEnumerable<ModelerSurface> surfaces, ImporterDescriptorElement importer)
        {
            // A null surface list means the import applies to the currently open surfaces.
            if (surfaces == null)
                surfaces = this.OpenSurfaces;

            this.NoSyncDirtySurfaces(delegate
            {
                // Change events on both option sets are turned off first. That way, switching off
                // XML sync and link display during the import and restoring them in finally raises
                // no notifications. Events are turned back on only after the old values are
                // restored.
                Options.Current.RaisePropertyChangedEvents = false;
                FontsAndColorsOptions.Current.RaisePropertyChangedEvents = false;

                // The current values are saved here and always written back in finally, including
                // after a cancel, a wizard error or an exception.
                bool sxmlfm = Options.Current.SynchronizeXmlFromModel;
                bool sl = FontsAndColorsOptions.Current.CurrentSet.ShowLinks;
                try
                {
                    Options.Current.SynchronizeXmlFromModel = false;
                    FontsAndColorsOptions.Current.CurrentSet.ShowLinks = false;

                    ImporterWizard f = new ImporterWizard(surfaces, importer);
                    f.Project = this.Package.Project;

                    // A cancelled wizard or one that reports errors ends the delegate early.
                    // SyncDirtySurfaces below still runs once NoSyncDirtySurfaces returns.
                    if (this.ShowDialog(f) != DialogResult.OK)
                        return;

                    if (f.HasErrors)
                        return;
                }
                catch (Exception ex)
                {
                    // The exception is reported and then rethrown, so the caller also sees the
                    // failure.
                    ExceptionHandler.Current.Report(ex);
                    throw;
                }
                finally
                {
                    Options.Current.SynchronizeXmlFromModel = sxmlfm;
                    FontsAndColorsOptions.Current.CurrentSet.ShowLinks = sl;

                    Options.Current.RaisePropertyChangedEvents = true;
                    FontsAndColorsOptions.Current.RaisePropertyChangedEvents = true;
                }
            }
            );

            // Surfaces marked dirty while syncing was held back by NoSyncDirtySurfaces are synced
            // here, once, after the wizard closes.
            this.SyncDirtySurfaces();
        }

        internal void RunWithoutModelPartChanges(ThreadStart action)
        {
            // Collects the absolute path of each model part of the package. These are passed to
            // RunWithoutFileChanges for the duration of the action, for example while the package
            // is being saved.
            List<string> modelFileNames = new List<string>();

            foreach (ProjectPart part in this.ProjectNode.Package.Parts)
            {
                if (part.IsModel)
                    modelFileNames.Add(part.AbsoluteFilePath);
            }

            // The _dontSyncParts flag stays set only while the action runs, and the finally resets
            // it even when the action throws.
            this._dontSyncParts = true;
            try
            {
                this.RunWithoutFileChanges(action, modelFileNames.ToArray());
            }
            finally
            {
                this._dontSyncParts = false;
            }
        }

        public void Rebuild()
        {
            // With background production on, the build is queued on _threadPool and this returns
            // at once, and Build's boolean result is dropped. Otherwise the build runs on the
            // calling thread.
            if (Options.Current.BackgroundProduction)
            {
                // Same as Rebuild, except that rebuild is false, so an up-to-date project is not
                // produced again.
                _threadPool.QueueUserWorkItem(delegate(object state)
                {
                    this.Build(null, true);
                }
                );
            }
            else
            {
                this.Build(null, true);
            }
        }

        public void Build()
        {
            if (Options.Current.BackgroundProduction)
            {
                _threadPool.QueueUserWorkItem(delegate(object state)
                {
                    this.Build(null, false);
                }
                );
            }
            else
            {
                this.Build(null, false);
            }
        }

        private void ChangeNamespace(string newNamespace)
        {
            // An unchanged namespace does nothing: no save and no reload.
            if (newNamespace == this.Package.DefaultNamespace)
                return;

            // Clears the current selection before the save that rewrites the project under the new
            // namespace.
            VsUtilities.RemoveSelection(Site);

            this.RunWithoutModelPartChanges(delegate()
            {
                try
                {
                    this.IsSaving = true;
                    // Saves with overwrite and XML synchronisation and passes the new default
                    // namespace. IsSaving is true for the whole save and is cleared in finally.
                    this.Package.Save(null, null, ProjectSaveOptions.Overwrites | ProjectSaveOptions.SynchronizeXmlFromModel, newNamespace);
                }
                catch (Exception ex)
                {
                    // A failed save goes to the task list, the output pane, the exception handler
                    // and a message box. The code after the delegate still runs either way.
                    this.OutputTask(true, ex);
                    this.OutputLine("An error has occured trying to rename default namespace to '" + newNamespace + "' and save project: " + GalreToRuntimeException.GetAllMessages(ex));
                    ExceptionHandler.Current.Report(ex);
                    VsUtilities.ShowErrorMessageBox(Site, "Project Save", ex);
                }
                finally
                {
                    this.IsSaving = false;
                }
            }
            );

            // The user is told about the reload, and then the project is flagged for reload,
            // whether or not the save succeeded.
            VsUtilities.ShowInfoMessageBox(ProjectNode.Site, "The project will now be reloaded.");

            this.NeedReload();
        }

        private bool SavePackage()
        {
            // A clean package counts as saved, so the build goes on without writing anything.
            if (!this.Package.IsDirty)
                return true;

            bool ret = true;
            // The delegate cannot return a value, so a save failure is sent back through the
            // captured ret variable. Build then stops and tells the callbacks the build failed.
            this.RunWithoutModelPartChanges(delegate()
            {
                try
                {
                    this.IsSaving = true;
                    this.Package.Save(ProjectSaveOptions.Overwrites | ProjectSaveOptions.SynchronizeXmlFromModel);
                }
                catch (Exception ex)
                {
                    this.OutputTask(true, ex);
                    this.OutputLine("An error has occured trying to save project: " + GalreToRuntimeException.GetAllMessages(ex));
                    ExceptionHandler.Current.Report(ex);
                    VsUtilities.ShowErrorMessageBox(Site, "Project Save", ex);
                    ret = false;
                }
                finally
                {
                    this.IsSaving = false;
                }
            }
            );

            return ret;
        }

        private static bool TrustIVsBuildStatusCallbackSink(IVsBuildStatusCallback callback)
        {
            // A BuildBegin cancel request from the callback whose full type name matches here is
            // ignored: Build treats its cancel as continue. Every other callback's cancel is
            // honoured.
            if (callback.GetType().FullName == "Microsoft.VisualStudio.Design.Toolbox.ProjectAutoToolboxManager")
            {
                return false;
            }
            return true;
        }

        public virtual bool Build(IEnumerable<IVsBuildStatusCallback> callbacks, bool rebuild)
        {
            Tracer.TraceRanges.Trace(TraceLevel.DesignPartBuild, "rebuild" + rebuild);

            VsUtilities.ExecuteCommand(Site, "View.Output");
            // The build is skipped when all of these hold: it is not a rebuild, the package's
            // SyncState equals the one saved after the last successful build, MSBuild properties
            // and configuration (when the provider exists) are not dirty, and the build
            // configuration has not changed. Callbacks then get BuildEnd(1), yet the method
            // returns false.
            if (!rebuild && SyncState.FromPackage(this.Package).Equals(this._lastBuildState) && !this._msBuildProjectProperties.IsDirty)
            {
                if (_configProvider == null || !this.ConfigProvider.IsDirty)
                {
                    if (!this._buildConfigHasChanged)
                    {
                        this.OutputLine("Project is up-to-date.");

                        if (callbacks != null)
                        {
                            // The callbacks are copied into a list first, so a sequence that is
                            // enumerated lazily is read only once. An exception from one callback
                            // is reported and does not stop the others.
                            foreach (IVsBuildStatusCallback callback in new List<IVsBuildStatusCallback>(callbacks))
                            {
                                try
                                {
                                    int r = callback.BuildEnd(1);
                                    Tracer.TraceRanges.Trace(TraceLevel.DesignPartBuild, "call BuildEnd(1) hr:" + r);
                                }
                                catch (Exception ex)
                                {
                                    ExceptionHandler.Current.Report(ex);
                                }
                            }
                        }

                        return false;
                    }
                }
            }

            // A build already in progress is not joined or queued. The call just reports it and
            // returns false, and the callbacks are not notified.
            if (this.IsBuilding)
            {
                this.OutputLine("Already building...");
                return false;
            }

            // The MSBuild project file and the package are saved before producing. If the package
            // save fails, each callback gets BuildEnd(0) and nothing is produced.
            this.SaveMsBuildProjectFile(false, null);
            if (this.SavePackage() == false)
            {
                if (callbacks != null)
                {
                    foreach (IVsBuildStatusCallback callback in new List<IVsBuildStatusCallback>(callbacks))
                    {
                        try
                        {
                            int r = callback.BuildEnd(0);
                            Tracer.TraceRanges.Trace(TraceLevel.DesignPartBuild, "call BuildEnd(0) hr:" + r);
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandler.Current.Report(ex);
                        }
                    }
                }

                return false;
            }

            this._buildCallbacks = null;

            bool success = false;
            this.IsBuilding = true;
            try
            {
                if (callbacks != null)
                {
                    // Callbacks are stored in _buildCallbacks so that OnProduction can send
                    // progress ticks to them while production runs. The field is cleared again
                    // once BuildEnd has been sent.
                    this._buildCallbacks = new List<IVsBuildStatusCallback>(callbacks);

                    bool cancelAll = false;
                    foreach (IVsBuildStatusCallback callback in this._buildCallbacks)
                    {
                        try
                        {
                            int c = 0;
                            // c is an in/out continue flag, where 0 asks to cancel. It counts only
                            // when BuildBegin returns a success HRESULT (r >= 0), and the loop
                            // stops at the first callback that asks to cancel.
                            int r = callback.BuildBegin(ref c);

                            Tracer.TraceRanges.Trace(TraceLevel.DesignPartBuild, "call BuildBegin(" + callback + ") hr:" + r + " cont:" + c);

                            if (c == 0 && !TrustIVsBuildStatusCallbackSink(callback))
                            {
                                c = 1;
                            }

                            if (r >= 0)
                            {
                                cancelAll = (c == 0);
                                if (cancelAll)
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandler.Current.Report(ex);
                        }
                    }

                    // After a cancel, each stored callback, including those whose BuildBegin ran,
                    // gets BuildEnd(0), and false is returned. IsBuilding is reset here and again
                    // in finally.
                    if (cancelAll)
                    {
                        this.OutputLine("Project production was cancelled.");

                        this.IsBuilding = false;
                        foreach (IVsBuildStatusCallback callback in this._buildCallbacks)
                        {
                            try
                            {
                                int r = callback.BuildEnd(0);
                                Tracer.TraceRanges.Trace(TraceLevel.DesignPartBuild, "call BuildEnd(0) hr:" + r);
                            }
                            catch (Exception ex)
                            {
                                ExceptionHandler.Current.Report(ex);
                            }
                        }

                        return false;
                    }
                }

                Options options = Options.Current;

                // The output pane is cleared and brought forward, and existing task entries are
                // reset, so the output shows only this build.
                if (this._outputWindowPane != null)
                {
                    this._outputWindowPane.Clear();
                    this._outputWindowPane.Activate();
                }

                this.OutputTask(false, (string)null);

                ProductionResults results = null;
                try
                {
                    this.OutputLine("Project producing...");

                    // _productionResults is replaced on every build. OnProduction appends each
                    // line of information output to it.
                    this._productionResults = new System.Text.StringBuilder();

                    // Production runs out of process with the build options from
                    // ProjectConfiguration and the configured platform. OnProduction receives its
                    // events as they happen.
                    results = this.Package.Project.ProduceOutOfProcess(ProjectConfiguration.BuildOptions(this), new GalreTo.Model.Producer.OnProductionEventHandler(this.OnProduction), options.BuildPlatform, null);
                }
                catch (Exception ex)
                {
                    // If ProduceOutOfProcess throws, results stays null and success stays false.
                    // The callbacks below still receive BuildEnd(0).
                    this.OutputTask(true, ex.Message, this.Package.RootModelPart.FilePath, 0, 0);
                    this.OutputLine("An error has occured trying to produce project: " + GalreToRuntimeException.GetAllMessages(ex));
                    ExceptionHandler.Current.Report(ex);
                    success = false;
                }

                if (results != null)
                {
                    this.OutputLine(string.Empty);

                    // Any error message marks the build as failed, even when files were produced.
                    // Each non-empty message is added to the task list as an error.
                    if (results.ErrorMessages.Count > 0)
                    {
                        this.OutputLine("An error has occured trying to produce project.");

                        string[] errorMessages = GalreToRuntimeException.GetAllMessages(results.ErrorMessages);
                        foreach (string message in errorMessages)
                        {
                            if (!string.IsNullOrEmpty(message))
                                this.OutputTask(true, message);
                        }

                        success = false;
                    }
                    else
                    {
                        this.OutputLine("Project was produced successfully.");
                        this.OutputLine(string.Empty);

                        // On success, the pane shows how many files each producer and each of its
                        // sub-producers generated. A producer that generated no files gets no
                        // line.
                        foreach (Producer parentProducer in this.Package.Project.Producers)
                        {
                            string[] generatedFileNames = parentProducer.GeneratedFileNames;
                            if (generatedFileNames.Length > 0)
                            {
                                this.OutputLine("Producer '" + parentProducer.DisplayName + "' has generated " + generatedFileNames.Length + " files");
                            }

                            foreach (SubProducer producer in parentProducer.SubProducers)
                            {
                                generatedFileNames = producer.GeneratedFileNames;
                                if (generatedFileNames.Length > 0)
                                {
                                    this.OutputLine("Sub Producer '" + producer.DisplayName + "' has generated " + generatedFileNames.Length + " files");
                                }
                            }
                        }

                        success = true;
                    }
                }

                if (this._buildCallbacks != null)
                {
                    foreach (IVsBuildStatusCallback callback in this._buildCallbacks)
                    {
                        try
                        {
                            // Each callback gets the outcome as 1 for success or 0 for failure,
                            // and one callback throwing does not keep the others from being told.
                            int r = callback.BuildEnd(success ? 1 : 0);
                            Tracer.TraceRanges.Trace(TraceLevel.DesignPartBuild, "BuildEnd hr:" + r + " success:" + success);
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandler.Current.Report(ex);
                        }
                    }

                    this._buildCallbacks = null;
                }
            }
            finally
            {
                this.IsBuilding = false;
            }

            if (success)
            {
                // The configuration-changed flag is cleared before the target projects are
                // updated. _lastBuildState is saved only after that update succeeds, so after a
                // failed update the next Build will not report the project as up to date.
                this._buildConfigHasChanged = false;
                try
                {
                    this.UpdateTargetProjects();

                    this.OutputLine(string.Empty);
                    this.OutputLine("Target projects have been successfully updated.");

                    this._lastBuildState = SyncState.FromPackage(this.Package);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Current.Report(ex);

                    this.OutputLine(string.Empty);
                    this.OutputLine("An error has occured during projects update: " + GalreToRuntimeException.GetAllMessages(ex));
                }
            }

            return success;
        }

        private void OnProduction(object sender, ProductionEventArgs e)
        {
            // Every production event, verbose ones included, first ticks each stored callback with
            // v = 1. A callback that succeeds and sets v to 0 sets e.Cancel, which asks production
            // to stop. Exceptions thrown by Tick are swallowed.
            if (this._buildCallbacks != null)
            {
                foreach (IVsBuildStatusCallback callback in this._buildCallbacks)
                {
                    try
                    {
                        int v = 1;
                        int h = callback.Tick(ref v);
                        if (h >= 0 && v == 0)
                        {
                            e.Cancel = true;
                        }
                    }
                    catch
                    {
                    }
                }
            }

            if (e.EventType == ProductionEventType.Verbose)
                return;


            string t = ProductionEventArgs.GetInformation(e);

            // Empty information, and information that is only a single dot, is not written
            // anywhere.
            if (string.IsNullOrEmpty(t) || t == ".")
                return;

            // Warnings go to the warning output and are not added to _productionResults. Other
            // non-verbose events are written to the output pane and appended to the results
            // buffer.
            if (e.EventType == ProductionEventType.Warning)
            {
                this.OutputWarning(true, t, null, false);
            }
            else
            {
                this.OutputLine(t);
                this._productionResults.AppendLine(t);
            }
        }
        
        private bool UpdateTargetProjects()
        {
            // Without a package or a project there is nothing to update, so the result is false.
            if (this.Package == null || this.Package.Project == null)
                return false;

            bool anyChange = false;

            // The producer lists are copied before the loops run. Only a top-level producer's
            // result sets anyChange; the result from each sub-producer's update is not kept.
            foreach (Producer producer in new List<Producer>(this.Package.Project.Producers))
            {
                if (this.UpdateTargetProjects(producer))
                    anyChange = true;

                foreach (SubProducer subProducer in new List<SubProducer>(producer.SubProducers))
                {
                    this.UpdateTargetProjects(subProducer);
                }
            }

            return anyChange;
        }

        private bool UpdateTargetProjects(Producer producer)
        {
            // Reads the producer's target project path and layout through the NewProducer helpers.
            // These go to the overload that takes the path, the layout, the producer's ID, display
            // name and generated files, and the producer instance as IDesignProducer, which is
            // null when the instance does not implement it.
            string path = NewProducer.GetTargetProject(producer);
            TargetProjectLayoutOptions batch = NewProducer.GetTargetProjectLayout(producer);
            return this.UpdateTargetProjects(path, batch, producer.UniqueId, producer.DisplayName, producer.GeneratedFileNames, producer.Instance as IDesignProducer);
        }

        private bool UpdateTargetProjects(SubProducer producer)
        {
            // Same lookup as the Producer overload, done here for a sub-producer, so both kinds
            // reach the same update routine.
            string path = NewProducer.GetTargetProject(producer);
            TargetProjectLayoutOptions batch = NewProducer.GetTargetProjectLayout(producer);
            return this.UpdateTargetProjects(path, batch, producer.UniqueId, producer.DisplayName, producer.GeneratedFileNames, producer.Instance as IDesignProducer);
        }
    }

    #endregion
}
