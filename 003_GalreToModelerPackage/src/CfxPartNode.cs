/*
 * Represents one model part file as a node in the project tree, and turns changes to that file
 * into a request to reload the whole project. AddPartNode is the factory. It puts the node
 * directly under the parts node when the part sits in the package directory, and under a parts
 * folder otherwise. A reload or an outside file change both go through Refresh, which ends in
 * ProjectNode.NeedReload.
 */
using System;
using Guid = System.Guid;
using System.Collections.Generic;
using Marshal = System.Runtime.InteropServices.Marshal;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Runtime;
using GalreTo.Modeler;
using GalreTo.Modeler.Package;
using System.Diagnostics;
using GalreTo.Model.Packaging;
using Package = GalreTo.Model.Common.Packaging.Package;
using ProjectPart = GalreTo.Model.Packaging.ProjectPart;
using Part = GalreTo.Model.Common.Packaging.Part;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using System.Windows;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Modeler.Package.Resources;

namespace GalreTo.Modeler.Package {

	[Guid("00000005-0014-0000-0000-000000c0def1"), ComVisible(true)]
	public class CfxPartNode : CfxPartNodeBase {

		/// <summary>
		/// Both constructors are private, so instances come only from AddPartNode.
		/// </summary>
		private CfxPartNode(CfxPartsNode parts, ProjectPart part) : base(parts, part) {
		}

		private CfxPartNode(CfxPartsFolderNode partsFolder, ProjectPart part) : base(partsFolder, part) {
		}

        protected override void OnReloaded() {
            base.OnReloaded();
            // Passes silent, so a reload triggers no message box, only the reload request.
            Refresh(true);
        }

        protected override void OnFileChanged() {
            base.OnFileChanged();
            // When the file is open in an editor, the change is ignored here and no reload is
            // requested.
            if (VsUtilities.IsDocumentOpen(ProjectNode.OleSite, Part.AbsoluteFilePath) != null) {
                // the document is being edited No reload,...
                // ms-help://MS.VSCC.v80/MS.MSDNQTR.v80.en/dv_vsintro8/html/41e24b40-2d4b-4fb3-9911-fa042a355b60.htm
                return;
            }
            Refresh(false);
        }

        private void WarnRefresh() {
            VsUtilities.ShowInfoMessageBox(ProjectNode.Site, "The part file '" + Part.AbsoluteFilePath + "' has been modified outside of the editor." + Environment.NewLine + "The project will now be reloaded.");
        }

        /// <summary>
        /// The silent flag only suppresses the info box; tracing and NeedReload happen in both
        /// cases.
        /// </summary>
        private void Refresh(bool silent) {
            if (!silent) {
                WarnRefresh();
            }
            Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.ParsingDelete, "Project Load Needed");
            ProjectNode.NeedReload();
        }

        public static CfxPartNode AddPartNode(CfxPartsNode partsNode, ProjectPart part, bool notifyAdded) {
            if (partsNode == null)
                throw new System.ArgumentNullException("partsNode");
            if (part == null)
                throw new System.ArgumentNullException("part");

            CfxPartNode ret;
            CfxNode parentNode;
            // A part in a subdirectory gets a folder node from EnsurePartsFolder.
            if (IOUtilities.PathIsEqual(part.DirectoryPath, partsNode.ProjectNode.Package.DirectoryPath)) {
                ret = new CfxPartNode(partsNode, part);
                parentNode = partsNode;
            } else {
                CfxPartsFolderNode partsFolder = partsNode.EnsurePartsFolder(part);
                ret = new CfxPartNode(partsFolder, part);
                parentNode = partsFolder;
            }
            // AllNodes is looked up by absolute path, and any node already there is removed so
            // each file has one node in the tree.
            CfxNode node = partsNode.ProjectNode.AllNodes[part.AbsoluteFilePath];
            if (node != null)
                node.Remove();

            parentNode.ChildNodes.Add(ret);
            // Only with notifyAdded is the document tracker told about the new file.
            if (notifyAdded)
                partsNode.ProjectNode.DocumentTracker.OnFileAdded(ret.Url, VSADDFILEFLAGS.VSADDFILEFLAGS_NoFlags);
            return ret;
        }
    }
}
