/*
 * Keeps a surface's part file and its open designer in step when the file changes on disk or the
 * project reloads. OnReloaded and OnFileChanged both lead into Refresh. Refresh closes the surface
 * editor without saving, may reload the part from its XML under a temporary set of options, and
 * reopens the editor if the file still exists. The options it changes are reached through
 * Options.Current and FontsAndColorsOptions.Current, so Refresh puts their values back whatever
 * the part reload does.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using GalreTo.Model;
using GalreTo.Modeler.Package.Resources;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;
using GalreTo.Model.Design;
using GalreTo.Model.Packaging;
using System.Reflection;
using GalreTo.Runtime.Design;
using System.Windows.Forms;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Producers;
using GalreTo.Model.Security;
using GalreTo.Modeler.Design;
using System.Drawing.Design;
using GalreTo.Modeler.Package;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Model.Common.Resources;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package
{
    [Guid("00000005-0028-0000-0000-000000c0def1")]
    [ComVisible(true)]
    public class CfxSurfacePartNode: CfxPartNodeBase
    {
        public CfxSurfacePartNode(CfxSurfaceNode surfaceNode, ProjectPart part) : base(surfaceNode, part)
        {
        }

        /// <summary>
        /// Narrows the base parent to the surface node given to the constructor; the cast throws if
        /// the base parent is of any other type.
        /// </summary>
        public new CfxSurfaceNode ParentNode
        {
            get
            {
                return (CfxSurfaceNode)base.ParentNode;
            }
        }

        protected override void OnReloaded()
        {
            base.OnReloaded();

            // Only an editor that is open for this node's Url can hold text that differs from the
            // reloaded part, so nothing happens when no such editor is found.
            IVsWindowFrame docFrame = VsUtilities.IsDocumentOpen(ProjectNode.OleSite, this.Url);

            if (docFrame != null)
            {
                object oDocData;
                VsUtilities.ThrowOnFailure(docFrame.GetProperty((int)__VSFPROPID.VSFPROPID_DocData, out oDocData));

                Tracer.TraceRanges.Trace(TraceLevel.VeryVerbose, "docData:" + oDocData);

                TextDocDataWrapper tdd = new TextDocDataWrapper(oDocData);

                // Compares the part's unsaved text with the editor buffer. When they match, the
                // editor already shows the reloaded content and no refresh is done. When they
                // differ, the refresh is silent, so no info box is shown.
                if (GetDirtyText(this.Part) != tdd.GetText())
                {
                    Refresh(true);
                }
            }
        }
        
        protected override void OnFileChanged()
        {
            base.OnFileChanged();

            // When the part file is open in an editor, the method returns at once and this change
            // notification causes neither a refresh nor a warning.
            if (VsUtilities.IsDocumentOpen(ProjectNode.OleSite, this.Part.AbsoluteFilePath) != null)
                return;
            
            Refresh(false);
        }

        private void WarnRefresh()
        {
            VsUtilities.ShowInfoMessageBox(this.ProjectNode.Site, "The part file where the surface '" + this.ParentNode.Name + "' is stored has been modified outside of the editor." + Environment.NewLine + "The surface will now be reopened.");
        }

        /// <summary>
        /// Passing silent as true suppresses the message box; even when silent is false, the box is
        /// shown only if the part file is currently open.
        /// </summary>
        private void Refresh(bool silent)
		{
            if (!silent && this.Part != null && VsUtilities.IsDocumentOpen(ProjectNode.OleSite, this.Part.AbsoluteFilePath) != null)
                WarnRefresh();

            // close document
            if (!VsUtilities.CloseEditor(ProjectNode.OleSite, ParentNode.Url, (__FRAMECLOSE)(__VSSLNSAVEOPTIONS.SLNSAVEOPT_DocClose | __VSSLNSAVEOPTIONS.SLNSAVEOPT_NoSave)))
                return;
			
			// If CloseEditor returned false, the method has already returned, so nothing below
			// runs while the editor is still open. The XML reload runs only for a node backed by a
			// part and with SynchronizeModelFromXml on; otherwise the editor is only reopened.
			if (this.Part != null && Options.Current.SynchronizeModelFromXml)
			{
				this.ProjectNode.OutputXmlSynchronizer(false, (string)null);

                ProjectNode.NoSyncDirtySurfaces(delegate
                {
                    // Change events are turned off before any option is altered and turned back on
                    // only after finally restores the originals, so both the temporary toggles and
                    // the restore happen with events off. Events end up enabled even if they were
                    // off on entry.
                    Options.Current.RaisePropertyChangedEvents = false;
                    FontsAndColorsOptions.Current.RaisePropertyChangedEvents = false;

                    // The original values are read before try, so finally can put them back after
                    // both success and failure.
                    bool syncproj = Options.Current.SynchronizeXmlFromModel;
                    bool linkproj = FontsAndColorsOptions.Current.CurrentSet.ShowLinks;

                    try
                    {
                        Tracer.TraceRanges.Trace(TraceLevel.VeryVerbose, "SynchronizeXmlFromModel:" + syncproj + " SynchronizeModelFromXml:" + Options.Current.SynchronizeModelFromXml);
                        Options.Current.SynchronizeXmlFromModel = false;
                        FontsAndColorsOptions.Current.CurrentSet.ShowLinks = false;

                        // Reloads the part with the project's load options minus PreserveExternal
                        // and PreserveKeys. For example, if the project has those two flags plus
                        // others set, only the others are passed. The errors reported by the
                        // refresh are then written to the output.
                        ProjectPartRefreshActions actions = this.Part.Refresh(this.Part.Package.Project.LoadOptions & ~(ProjectLoadOptions.PreserveExternal | ProjectLoadOptions.PreserveKeys));
                        this.ProjectNode.OutputXmlSynchronizer(true, actions.Errors);
                    }
                    catch (Exception ex)
                    {
                        // A failed reload is written to the output, reported to the exception
                        // handler with the part path, and shown to the user. It is not rethrown,
                        // so the editor is still reopened afterwards.
                        this.ProjectNode.OutputTask(true, new CodeFluentRefreshException(this.Part.AbsoluteFilePath, ex));

                        ExceptionHandler.Current.Report(ex, new KeyValuePair<string, object>[] { new KeyValuePair<string, object>("Part", this.Part.AbsoluteFilePath) });

                        VsUtilities.ShowErrorMessageBox(this.ProjectNode.Site, "Xml Synchronization", ex);
                    }
                    finally
                    {
                        Options.Current.SynchronizeXmlFromModel = syncproj;
                        FontsAndColorsOptions.Current.CurrentSet.ShowLinks = linkproj;
                        Options.Current.RaisePropertyChangedEvents = true;
                        FontsAndColorsOptions.Current.RaisePropertyChangedEvents = true;
                    }
                });
			}

            // reopen document
            if (IOUtilities.FileExists(Url))
                ParentNode.OpenEditor();
        }

        public override bool CanDelete(bool allowUi)
        {
            // you can't delete a surface node
            return false;
        }

        /// <summary>
        /// Renaming is refused whatever allowUi says, as deletion is above.
        /// </summary>
        public override bool CanRename(bool allowUi)
        {
            return false;
        }
    }
}
