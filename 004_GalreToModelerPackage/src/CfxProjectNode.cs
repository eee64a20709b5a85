/*
 * Handles the project node's commands, works out which nodes are selected, shows dialogs and
 * drives the model build. Menu commands reach ExecuteNodeCommand and go to imports, namespace
 * changes, database browsing, log viewing or report generation. Build checks whether the project
 * is already up to date, saves the MSBuild file and the package, runs production out of process
 * while relaying progress to registered IVsBuildStatusCallback sinks, and then updates target
 * projects. Saves run inside RunWithoutModelPartChanges, which sets the _dontSyncParts flag and
 * suspends file-change handling for model files while the write happens.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Model.Packaging;
using GalreTo.Modeler.Configuration;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Modeler.Package.Design;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Modeler.Surface;
using GalreTo.Runtime;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Windows;
using VsConstants = Microsoft.VisualStudio.VSConstants;

namespace GalreTo.Modeler.Package
{
    public partial class CfxProjectNode : CfxNode, IVsGetCfgProvider, IVsProject3, IVsSccProject2, IVsHierarchyDeleteHandler, IVsHierarchyDropDataTarget, IVsHierarchyDropDataSource2, IVsProjectSpecialFiles, Microsoft.VisualStudio.OLE.Interop.IOleComponent
    {
        public override int ExecuteNodeCommand(Guid commandSet, uint cmdId, uint options)
        {
            // Each command set is matched first and then the command id. Any branch that breaks
            // instead of returning S_OK falls through to the base implementation at the end.
            if (commandSet == Microsoft.VisualStudio.Shell.VsMenus.guidStandardCommandSet97)
            {
                switch ((VsConstants.VSStd97CmdID)cmdId)
                {
                    case VsConstants.VSStd97CmdID.PropSheetOrProperties:

                        // Properties is forwarded as a global ProjectProperties command. If
                        // GlobalInvoke reports that nobody handled it, the base handler gets the
                        // original command.
                        OleMenuCommandService mcs = (OleMenuCommandService)ProjectNode.Site.GetService(typeof(IMenuCommandService));
                        CommandID id = new CommandID(commandSet, (int)VsConstants.VSStd97CmdID.ProjectProperties);

                        if (mcs.GlobalInvoke(id))
                            return VsConstants.S_OK;

                        break;
                }
            }
            else if (commandSet == VsMenus.guidStandardCommandSet2K)
            {
                switch ((VsConstants.VSStd2KCmdID)cmdId)
                {
                    case VsConstants.VSStd2KCmdID.ADDREFERENCE:
                        ReferencesNode.AddReference();
                        return VsConstants.S_OK;

                    case VsConstants.VSStd2KCmdID.OPENFOLDERINEXPLORER:
                        WindowsUtilities.OpenExplorer(this.Package.DirectoryPath);
                        return VsConstants.S_OK;
                }
            }
            else if (commandSet == Constants.GuidPackageCmdSet)
            {
                // Every handled id in this set ends with break, so after its own work each one
                // still reaches base.ExecuteNodeCommand.
                switch (cmdId)
                {
                    case 8208:
                        {
                            // Passing null for both arguments makes Import fall back to the
                            // currently open surfaces and lets the wizard choose the importer.
                            Import(null, null);
                            break;
                        }
                    case 8243:
                        {
                            if (Package.Project == null)
                                break;

                            // The NewProject dialog is reused with a new title and only its
                            // DefaultNamespace field read back. Cancelling, or leaving the value
                            // unchanged, skips the rename.
                            NewProject dialog = new NewProject();

                            dialog.Text = "Change Default Namespace";

                            dialog.DefaultNamespace = Package.DefaultNamespace;

                            if (ShowDialog(dialog) != DialogResult.OK)
                                break;

                            if (Package.DefaultNamespace == dialog.DefaultNamespace)
                                break;

                            ChangeNamespace(dialog.DefaultNamespace);
                            break;
                        }
                    case 8248:
                        {
                            if (Package.Project == null)
                                break;

                            DistinctDictionary<string> connectionStrings = DbExplorer.GetAvailableConnectionStrings(Package.Project);

                            string connectionString;

                            // With no connection string, null is passed on to the explorer. With
                            // exactly one, it is used without asking. With several, the user picks
                            // one and a null choice aborts.
                            if (connectionStrings.Count == 0)
                            {
                                connectionString = null;
                            }
                            else if (connectionStrings.Count == 1)
                            {
                                connectionString = connectionStrings[0];
                            }
                            else
                            {
                                CnxChoose cnxChoose = new CnxChoose(connectionStrings);

                                ShowDialog(cnxChoose);

                                connectionString = cnxChoose.ConnectionString;

                                if (connectionString == null)
                                    break;
                            }

                            DbExplorer explorer = new DbExplorer(connectionString);

                            ShowDialog(explorer);

                            break;
                        }
                    case 8245:
                        {
                            // A null build log path means there is no log to show.
                            string path = BuildLogFilePath;

                            if (path == null)
                                break;

                            IVsWindowFrame frame = VsUtilities.OpenEditorViaProject(OleSite, path, Constants.GuidXmlEditor);

                            // The log opens in the XML editor as read-only. The caption is only
                            // set when a frame was actually returned.
                            VsUtilities.SetReadOnly(frame);

                            if (frame == null)
                                break;

                            frame.SetProperty((int)__VSFPROPID.VSFPROPID_OwnerCaption, this.Package.DefaultNamespace + " - Build Log");
                            break;
                        }
                    case 8247:
                        {
                            InferredModelForm.ShowModel(Site, Package.Project);
                            break;
                        }
                    case 8229:
                        ShowAllFiles = !ShowAllFiles;
                        break;
                    // These two ids are accepted here but do nothing beyond the base handler.
                    case 8244:
                    case 8246:
                        break;
                    default:
                        {
                            // Ids from 151552 upward map to report slots by offset. For example,
                            // 151554 gives index 2, which runs reports[2] if at least three
                            // reports exist. Out-of-range ids are ignored.
                            if (cmdId < 151552)
                                break;

                            int index = (int)(cmdId - 151552);

                            IList<ModelerReport> reports = ModelerReport.GetReports();

                            if (index >= reports.Count)
                                break;

                            ModelerReport output = reports[index];

                            string result = null;

                            // A failing report build shows an error box with every nested message,
                            // and result stays null so no browser opens.
                            try
                            {
                                result = output.Build(ProjectNode.Package.Project);
                            }
                            catch (Exception ex)
                            {
                                VsUtilities.ShowErrorMessageBox(ProjectNode.Site, "Report Compilation Error", GalreToRuntimeException.GetAllMessages(ex));
                            }

                            if (result != null)
                            {
                                WindowsUtilities.OpenInternetExplorer(result);
                            }
                            break;
                        }
                }
            }

            return base.ExecuteNodeCommand(commandSet, cmdId, options);
        }

        public IList<CfxNode> GetSelectedNodes()
        {
            List<CfxNode> nodes = new List<CfxNode>();

            // Reads the shell's current selection and keeps only the items that belong to this
            // hierarchy.
            IVsMonitorSelection monitorSelection = (IVsMonitorSelection)Site.GetService(typeof(IVsMonitorSelection));

            IntPtr hierarchyPtr = IntPtr.Zero;
            IntPtr selectionContainerPtr = IntPtr.Zero;

            try
            {
                uint itemId;
                IVsMultiItemSelect multiItemSelect;

                // GetCurrentSelection hands back COM pointers that this method owns. The finally
                // block releases both whenever they are non-zero, including on the exception path.
                monitorSelection.GetCurrentSelection(out hierarchyPtr, out itemId, out multiItemSelect, out selectionContainerPtr);

                // VSITEMID_NIL means nothing is selected, so the list stays empty. A concrete item
                // id is a single selection in this hierarchy. VSITEMID_SELECTION means several
                // items, which are enumerated through multiItemSelect.
                if (itemId != VsConstants.VSITEMID_NIL && hierarchyPtr != IntPtr.Zero)
                {
                    if (itemId != VsConstants.VSITEMID_SELECTION)
                    {
                        CfxNode node = GetNode(itemId);

                        if (node != null)
                            nodes.Add(node);
                    }
                    else if (multiItemSelect != null)
                    {
                        IVsHierarchy hierarchy = (IVsHierarchy)Marshal.GetObjectForIUnknown(hierarchyPtr);

                        uint count;
                        int singleHierarchy;

                        VsUtilities.ThrowOnFailure(multiItemSelect.GetSelectionInfo(out count, out singleHierarchy));

                        bool isSingleHierarchy = singleHierarchy != 0;

                        // A multi-selection that lies in one hierarchy is read only if that
                        // hierarchy is this project. A selection that spans hierarchies is always
                        // read and then filtered item by item.
                        if (!isSingleHierarchy || VsUtilities.IsSameComObject(this, hierarchy))
                        {
                            VSITEMSELECTION[] items = new VSITEMSELECTION[count];

                            // When all items share one hierarchy, GSI_fOmitHierPtrs asks the shell
                            // not to fill pHier, since the items can be matched by id alone.
                            uint flags = isSingleHierarchy ? (uint)__VSGSIFLAGS.GSI_fOmitHierPtrs : 0u;

                            VsUtilities.ThrowOnFailure(multiItemSelect.GetSelectedItems(flags, count, items));

                            foreach (VSITEMSELECTION item in items)
                            {
                                if (isSingleHierarchy || VsUtilities.IsSameComObject(this, item.pHier))
                                {
                                    CfxNode node = GetNode(item.itemid);

                                    // Ids that have no node in this project are skipped instead of
                                    // added as null.
                                    if (node != null)
                                        nodes.Add(node);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a failing HRESULT from ThrowOnFailure, is reported and
                // turned into an empty array, so callers never see an exception from a selection
                // query.
                ExceptionHandler.Current.Report(ex);
                return new CfxNode[0];
            }
            finally
            {
                if (hierarchyPtr != IntPtr.Zero)
                    Marshal.Release(hierarchyPtr);

                if (selectionContainerPtr != IntPtr.Zero)
                    Marshal.Release(selectionContainerPtr);
            }

            return nodes;
        }

        public CfxNode GetNode(uint id)
        {
            // Looks up by item id in this node's AllNodes. The string overload below searches
            // ProjectNode.AllNodes instead.
            return AllNodes[id];
        }

        public CfxNode GetNode(string url)
        {
            // A null url returns null before the lookup.
            if (url == null)
                return null;

            return ProjectNode.AllNodes[url];
        }

        public IWin32Window GetOwnerWindow()
        {
            // Returns null when there is no site or no IUIService, so callers must handle an
            // ownerless dialog.
            if (Site != null)
            {
                IUIService uiService = Site.GetService(typeof(IUIService)) as IUIService;

                if (uiService != null)
                {
                    return uiService.GetDialogOwnerWindow();
                }
            }

            return null;
        }

        public DialogResult ShowDialog(Form form)
        {
            if (form == null)
                throw new ArgumentNullException("form");

            // When available, IUIService shows the form parented to the IDE. Otherwise it falls
            // back to a plain modal ShowDialog.
            if (Site != null)
            {
                IUIService uiService = Site.GetService(typeof(IUIService)) as IUIService;

                if (uiService != null)
                {
                    return uiService.ShowDialog(form);
                }
            }

            return form.ShowDialog();
        }

        public virtual void Import(IEnumerable<ModelerSurface> surfaces, ImporterDescriptorElement importer)
        {
            // A null surface set means all currently open surfaces are offered to the wizard.
            if (surfaces == null)
                surfaces = this.OpenSurfaces;

            // The wizard runs inside NoSyncDirtySurfaces, and SyncDirtySurfaces runs afterwards.
            // The early returns leave only the delegate, so the sync still runs after a cancel or
            // an error.
            this.NoSyncDirtySurfaces(delegate
                {
                    // Change events are switched off first so that neither the temporary values
                    // nor their restoration raises PropertyChanged.
                    Options.Current.RaisePropertyChangedEvents = false;
                    FontsAndColorsOptions.Current.RaisePropertyChangedEvents = false;

                    bool synchronizeXmlFromModel = Options.Current.SynchronizeXmlFromModel;
                    bool showLinks = FontsAndColorsOptions.Current.CurrentSet.ShowLinks;

                    try
                    {
                        // XML sync from the model and link display stay off while the wizard runs.
                        // The saved originals are written back in finally.
                        Options.Current.SynchronizeXmlFromModel = false;
                        FontsAndColorsOptions.Current.CurrentSet.ShowLinks = false;

                        ImporterWizard wizard = new ImporterWizard(surfaces, importer);

                        wizard.Project = Package.Project;

                        if (ShowDialog(wizard) != DialogResult.OK)
                            return;

                        if (wizard.HasErrors)
                            return;
                    }
                    catch (Exception ex)
                    {
                        ExceptionHandler.Current.Report(ex);
                        // The exception is reported and then rethrown, so it still leaves Import
                        // after the settings have been restored.
                        throw;
                    }
                    finally
                    {
                        Options.Current.SynchronizeXmlFromModel = synchronizeXmlFromModel;
                        FontsAndColorsOptions.Current.CurrentSet.ShowLinks = showLinks;

                        // Events are re-enabled only after the original values are back, so
                        // listeners never see the temporary state.
                        Options.Current.RaisePropertyChangedEvents = true;
                        FontsAndColorsOptions.Current.RaisePropertyChangedEvents = true;
                    }
                }
            );

            this.SyncDirtySurfaces();
        }

        internal void RunWithoutModelPartChanges(ThreadStart action)
        {
            List<string> modelPaths = new List<string>();

            // Collects the absolute paths of the model parts. File-change handling is suspended
            // for exactly these files while the action runs.
            foreach (ProjectPart part in ProjectNode.Package.Parts)
            {
                if (part.IsModel)
                    modelPaths.Add(part.AbsoluteFilePath);
            }

            // _dontSyncParts stays true for the whole action and is cleared in finally even if the
            // action throws.
            _dontSyncParts = true;

            try
            {
                RunWithoutFileChanges(action, modelPaths.ToArray());
            }
            finally
            {
                _dontSyncParts = false;
            }
        }

        public void Rebuild()
        {
            // With background production on, the build is queued on _threadPool and the method
            // returns at once. Otherwise it builds synchronously. Either way the success flag is
            // discarded.
            if (Options.Current.BackgroundProduction)
            {
                _threadPool.QueueUserWorkItem((state) => this.Build(null, true));
            }
            else
                this.Build(null, true);
        }

        public void Build()
        {
            if (Options.Current.BackgroundProduction)
            {
                _threadPool.QueueUserWorkItem((state) => this.Build(null, false));
            }
            else
                this.Build(null, false);
        }

        private void ChangeNamespace(string newNamespace)
        {
            // A rename to the same namespace does nothing, not even a save or a reload.
            if (newNamespace == Package.DefaultNamespace)
                return;

            // The selection is cleared before the save, which writes the package with the new
            // namespace.
            VsUtilities.RemoveSelection(Site);

            RunWithoutModelPartChanges(delegate
            {

                try
                {
                    IsSaving = true;

                    // GenerateOldDefaultNamespace is passed together with the new namespace value.
                    // IsSaving is true for the duration and reset in finally.
                    Package.Save(null, null, ProjectSaveOptions.SaveAll | ProjectSaveOptions.GenerateOldDefaultNamespace, newNamespace);
                }
                catch (Exception ex)
                {
                    // A save failure goes to the task list, the output pane, the exception handler
                    // and an error box. Control then continues to the reload below.
                    OutputTask(true, ex);
                    OutputLine("An error has occured trying to rename default namespace to '" + newNamespace + "' and save project: " + GalreToRuntimeException.GetAllMessages(ex));

                    ExceptionHandler.Current.Report(ex);
                    VsUtilities.ShowErrorMessageBox(Site, "Project Save", ex);
                }
                finally
                {
                    IsSaving = false;
                }

            }
            );

            // The reload notice and NeedReload run whether or not the save succeeded.
            VsUtilities.ShowInfoMessageBox(ProjectNode.Site, "The project will now be reloaded.");

            NeedReload();
        }

        private bool SavePackage()
        {
            // A clean package counts as saved with no write.
            if (!Package.IsDirty)
                return true;

            // ret is captured by the delegate and is set to false only when Package.Save throws.
            bool ret = true;

            RunWithoutModelPartChanges(delegate
            {

                try
                {
                    IsSaving = true;

                    Package.Save(ProjectSaveOptions.SaveAll | ProjectSaveOptions.GenerateOldDefaultNamespace);
                }
                catch (Exception ex)
                {
                    OutputTask(true, ex);
                    OutputLine("An error has occured trying to save project: " + GalreToRuntimeException.GetAllMessages(ex));

                    ExceptionHandler.Current.Report(ex);
                    VsUtilities.ShowErrorMessageBox(Site, "Project Save", ex);

                    ret = false;
                }
                finally
                {
                    IsSaving = false;
                }

            }
            );

            return ret;
        }

        private static bool TrustIVsBuildStatusCallbackSink(IVsBuildStatusCallback callback)
        {
            // Matches the callback by its runtime type's full name. For that one type, Build
            // ignores a stop request returned from BuildBegin.
            if (callback.GetType().FullName == "Microsoft.VisualStudio.Design.Toolbox.ProjectAutoToolboxManager")
                return false;

            return true;
        }

        public virtual bool Build(IEnumerable<IVsBuildStatusCallback> callbacks, bool rebuild)
        {
            Tracer.TraceRanges.Trace(TraceLevel.HookRequests, "rebuild" + rebuild);

            // The Output window is shown before any decision so that up-to-date or error messages
            // are visible.
            VsUtilities.ExecuteCommand(Site, "View.Output");

            // The up-to-date shortcut needs all of these: not a rebuild, the package SyncState
            // equal to the one recorded after the last successful build, clean MSBuild properties,
            // a config provider that is either not yet created or clean, and no pending
            // build-config change.
            if (!rebuild && SyncState.FromPackage(this.Package).Equals(_lastBuildState) && !this._msBuildProjectProperties.IsDirty)
            {
                if (_configProvider == null || !this.ConfigProvider.IsDirty)
                {
                    if (!_buildConfigHasChanged)
                    {
                        OutputLine("Project is up-to-date.");

                        if (callbacks != null)
                        {
                            // Callbacks are copied into a new list before iterating, so the
                            // caller's sequence is enumerated only once. Each one gets BuildEnd(1)
                            // even though nothing was built.
                            foreach (IVsBuildStatusCallback callback in new List<IVsBuildStatusCallback>(callbacks))
                            {
                                try
                                {
                                    int hr = callback.BuildEnd(1);

                                    Tracer.TraceRanges.Trace(TraceLevel.HookRequests, "call BuildEnd(1) hr:" + hr);
                                }
                                catch (Exception ex)
                                {
                                    ExceptionHandler.Current.Report(ex);
                                }
                            }
                        }

                        // Returning false here means no production ran, not that the build failed.
                        return false;
                    }
                }
            }

            // Overlapping builds, such as one queued in the background and one started directly,
            // are refused while IsBuilding is set.
            if (IsBuilding)
            {
                OutputLine("Already building...");
                return false;
            }

            // Always save the project file.
            SaveMsBuildProjectFile(false, null);

            // If the package cannot be saved, callbacks get BuildEnd(0) and production is never
            // started.
            if (!SavePackage())
            {
                if (callbacks != null)
                {
                    foreach (IVsBuildStatusCallback callback in new List<IVsBuildStatusCallback>(callbacks))
                    {
                        try
                        {
                            int hr = callback.BuildEnd(0);

                            Tracer.TraceRanges.Trace(TraceLevel.HookRequests, "call BuildEnd(0) hr:" + hr);
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandler.Current.Report(ex);
                        }
                    }
                }

                return false;
            }

            // _buildCallbacks holds the sinks for the duration of the build so OnProduction can
            // send ticks to them. It is cleared again after the BuildEnd calls.
            _buildCallbacks = null;

            bool success = false;

            IsBuilding = true;

            try
            {
                if (callbacks != null)
                {
                    _buildCallbacks = new List<IVsBuildStatusCallback>(callbacks);

                    bool cancel = false;

                    foreach (IVsBuildStatusCallback callback in _buildCallbacks)
                    {
                        try
                        {
                            int fContinue = 0;

                            // fContinue starts at 0, so a sink that does not set it counts as
                            // asking to stop. For the single matched sink type, that request is
                            // overridden to 1.
                            int hr = callback.BuildBegin(ref fContinue);

                            Tracer.TraceRanges.Trace(TraceLevel.HookRequests, "call BuildBegin(" + callback + ") hr:" + hr + " cont:" + fContinue);

                            if (fContinue == 0 && !TrustIVsBuildStatusCallbackSink(callback))
                                fContinue = 1;

                            // A sink's answer counts only when BuildBegin succeeded. The first
                            // successful stop request ends the loop, and an exception from one
                            // sink is reported and the rest are still asked.
                            if (hr >= 0)
                            {
                                cancel = fContinue == 0;

                                if (cancel)
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandler.Current.Report(ex);
                        }
                    }

                    if (cancel)
                    {
                        OutputLine("Project production was cancelled.");

                        // IsBuilding is reset here before the early return. The finally below
                        // resets it as well.
                        IsBuilding = false;

                        foreach (IVsBuildStatusCallback callback in _buildCallbacks)
                        {
                            try
                            {
                                int hr = callback.BuildEnd(0);

                                Tracer.TraceRanges.Trace(TraceLevel.HookRequests, "call BuildEnd(0) hr:" + hr);
                            }
                            catch (Exception ex)
                            {
                                ExceptionHandler.Current.Report(ex);
                            }
                        }

                        return false;
                    }
                }

                Options o = Options.Current;

                if (_outputWindowPane != null)
                {
                    _outputWindowPane.Clear();
                    _outputWindowPane.Activate();
                }

                OutputTask(false);

                ProductionResults results = null;

                try
                {
                    OutputLine("Project producing...");

                    // _productionResults is recreated for each run. OnProduction appends the
                    // progress lines to it during production.
                    _productionResults = new StringBuilder();

                    // Production runs out of process with the options built from this node and the
                    // configured platform. OnProduction receives each progress event.
                    results = Package.Project.ProduceOutOfProcess(ProjectConfiguration.BuildOptions(this), OnProduction, o.BuildPlatform);
                }
                catch (Exception ex)
                {
                    // A thrown failure becomes an error task pointing at the root model part's
                    // file, and results stays null.
                    OutputTask(true, ex.Message, this.Package.RootModelPart.FilePath, 0, 0);
                    OutputLine("An error has occured trying to produce project: " + GalreToRuntimeException.GetAllMessages(ex));

                    ExceptionHandler.Current.Report(ex);

                    success = false;
                }

                if (results != null)
                {
                    OutputLine("");

                    // Production that returns error messages counts as a failure. Each non-empty
                    // message becomes its own error task.
                    if (results.ErrorMessages.Count > 0)
                    {
                        OutputLine("An error has occured trying to produce project.");

                        string[] errorMessages = GalreToRuntimeException.GetAllMessages(results.ErrorMessages);

                        foreach (string errorMessage in errorMessages)
                        {
                            if (!string.IsNullOrEmpty(errorMessage))
                                OutputTask(true, errorMessage);
                        }

                        success = false;
                    }
                    else
                    {
                        OutputLine("Project was produced successfully.");

                        OutputLine("");

                        // Only producers and sub-producers with at least one generated file are
                        // listed in the summary.
                        foreach (Producer producer in Package.Project.Producers)
                        {
                            string[] generatedFilePaths = producer.GeneratedFileNames;

                            if (generatedFilePaths.Length > 0)
                                OutputLine("Producer '" + producer.DisplayName + "' has generated " + (generatedFilePaths.Length) + " files");

                            foreach (SubProducer child in producer.SubProducers)
                            {
                                generatedFilePaths = child.GeneratedFileNames;

                                if (generatedFilePaths.Length > 0)
                                    OutputLine("Sub Producer '" + child.DisplayName + "' has generated " + (generatedFilePaths.Length) + " files");
                            }
                        }

                        success = true;
                    }
                }

                if (_buildCallbacks != null)
                {
                    foreach (IVsBuildStatusCallback callback in _buildCallbacks)
                    {
                        try
                        {
                            // Each sink is told the outcome, 1 for success and 0 for failure. A
                            // sink that throws does not stop the others.
                            int hr = callback.BuildEnd(success ? 1 : 0);

                            Tracer.TraceRanges.Trace(TraceLevel.HookRequests, "BuildEnd hr:" + hr + " success:" + success);
                        }
                        catch (Exception ex)
                        {
                            ExceptionHandler.Current.Report(ex);
                        }
                    }

                    _buildCallbacks = null;
                }

            }
            finally
            {
                IsBuilding = false;
            }

            // Target projects are updated only after a successful production, outside the
            // IsBuilding window.
            if (success)
            {
                _buildConfigHasChanged = false;

                try
                {
                    UpdateTargetProjects();

                    OutputLine("");
                    OutputLine("Target projects have been successfully updated.");

                    // The SyncState is recorded only when the target update succeeds. If the
                    // update fails, the next non-rebuild Build cannot take the up-to-date
                    // shortcut.
                    _lastBuildState = SyncState.FromPackage(this.Package);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Current.Report(ex);

                    OutputLine("");
                    OutputLine("An error has occured during projects update: " + GalreToRuntimeException.GetAllMessages(ex));
                }
            }

            // The return value reflects production alone, so it stays true even when updating the
            // target projects failed.
            return success;
        }

        private void OnProduction(object sender, ProductionEventArgs e)
        {
            if (_buildCallbacks != null)
            {
                foreach (IVsBuildStatusCallback callback in _buildCallbacks)
                {
                    try
                    {
                        // Each progress event forwards a Tick to every sink. A sink that clears
                        // fContinue cancels production through e.Cancel. Failing HRESULTs are
                        // skipped and exceptions are swallowed.
                        int fContinue = 1;

                        int hr = callback.Tick(ref fContinue);

                        if (hr < 0)
                            continue;

                        if (fContinue == 0)
                            e.Cancel = true;
                    }
                    catch
                    { }
                }
            }

            // Generation-watcher events only drive the ticks above and are never printed.
            if (e.EventType == ProductionEventType.GenerationWatcher)
                return;

            string description = ProductionEventArgs.GetInformation(e);

            if (string.IsNullOrEmpty(description))
                return;

            // Empty descriptions and a lone "." produce no output.
            if (description == ".")
                return;

            // Warnings go to the task list as warnings and are not added to _productionResults.
            if (e.EventType == ProductionEventType.Warning)
            {
                OutputWarning(true, description, null, false);
                return;
            }

            OutputLine(description);
            _productionResults.AppendLine(description);
        }

        private bool UpdateTargetProjects()
        {
            // Without a loaded package and project there is nothing to update, so the method
            // returns false.
            if (Package == null || Package.Project == null)
                return false;

            bool updated = false;

            // Both producer lists are copied before iterating. The returned flag depends only on
            // top-level producers, because the results for sub-producers are ignored.
            foreach (Producer producer in new List<Producer>(Package.Project.Producers))
            {
                if (UpdateTargetProjects(producer))
                    updated = true;

                foreach (SubProducer subProducer in new List<SubProducer>(producer.SubProducers))
                {
                    UpdateTargetProjects(subProducer);
                }
            }

            return updated;
        }

        private bool UpdateTargetProjects(Producer producer)
        {
            // The target project path and layout are read from the producer's settings. Instance
            // is passed as IDesignProducer, which is null when the instance does not implement
            // that interface.
            string targetProject = NewProducer.GetTargetProject(producer);
            TargetProjectLayoutOptions layout = NewProducer.GetTargetProjectLayout(producer);

            return UpdateTargetProjects(targetProject, layout, producer.UniqueId, producer.DisplayName, producer.GeneratedFileNames, producer.Instance as IDesignProducer);
        }

        private bool UpdateTargetProjects(SubProducer producer)
        {
            // Same as the Producer overload, using the sub-producer's own target settings, id,
            // name and generated files.
            string targetProject = NewProducer.GetTargetProject(producer);
            TargetProjectLayoutOptions layout = NewProducer.GetTargetProjectLayout(producer);

            return UpdateTargetProjects(targetProject, layout, producer.UniqueId, producer.DisplayName, producer.GeneratedFileNames, producer.Instance as IDesignProducer);
        }
    }
}
