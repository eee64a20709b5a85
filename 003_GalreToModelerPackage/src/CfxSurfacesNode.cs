/*
 * Provides the virtual folder node that groups a project's surface nodes; it cannot be renamed or
 * deleted. EnsureSurface finds an existing child by name or part file path, or creates, attaches
 * and parents a new one. GetExistingSurface looks up a child by model equivalence, and
 * RemoveSurface removes a child by name. Its commands open the new-surface dialog and the fonts
 * and colors tool window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio;
using MSBuild = Microsoft.Build.BuildEngine;
using VSLangProj;
using Microsoft.VisualStudio.Shell;
using GalreTo.Modeler.Design;
using GalreTo.Model.Common.Design;
using GalreTo.Model;
using GalreTo.Model.Design;
using System.Windows.Forms;
using GalreTo.Modeler.Surface;
using System.Web.UI;
using GalreTo.Modeler.Package.Resources;

namespace GalreTo.Modeler.Package
{
	[ComVisible(true)]
	[Guid("00000005-000D-0000-0000-000000c0def1")]
	public class CfxSurfacesNode : CfxNode
	{
		public CfxSurfacesNode(CfxProjectNode project)
			: base(project, GalreTo.Modeler.Package.Resources.Strings.Surfaces, null)
		{
		}

		public override void F1Help()
		{
			this.ProjectNode.NavigateHelp("ModelDesign_Concepts.html");
		}

		public override bool IsNotifySpecialFile
		{
			get { return true; }
		}

		public override int SortOrder
		{
			get { return -400; }
		}

		public override Guid ItemTypeGuid
		{
			get { return VSConstants.GUID_ItemType_VirtualFolder; }
		}
		
		public override Guid MenuCommandSet
		{
			get { return GalreTo.Modeler.Package.Constants.GuidPackageCmdSet; }
		}
		
		public override int MenuCommandId
		{
			get { return 260; }
		}
		

        public override int ImageIndex
        {
            get { return 87; }
        }

        public override int OpenImageIndex
        {
            get { return 2; }
        }

		public override bool CanRename(bool allowUi)
		{
			return false;
		}

		public override bool CanDelete(bool allowUi)
		{
			return false;
		}

		/// <summary>
		/// Matches by the model's IsEquivalent check rather than by name; returns null when no
		/// child matches.
		/// </summary>
		public CfxSurfaceNode GetExistingSurface(global::GalreTo.Model.Design.Surface surface)
		{
			if (surface == null)
			{
				throw new ArgumentNullException("surface");
			}
			foreach (CfxSurfaceNode node in this.EnumerateChildren<CfxSurfaceNode>())
			{
				if (node.ModelNode.IsEquivalent(surface))
				{
					return node;
				}
			}
			return null;
		}

        public bool RemoveSurface(global::GalreTo.Model.Design.Surface surface)
        {
            if (surface == null)
            {
                throw new ArgumentNullException("surface");
            }
            // Loops over a copy of ChildNodes, so removing a node cannot change the list being
            // read; only the first child with that name is removed.
            foreach (CfxNode child in new List<CfxNode>(this.ChildNodes))
            {
                CfxSurfaceNode surfaceNode = child as CfxSurfaceNode;
                if ((surfaceNode != null) && (surfaceNode.Name == surface.Name))
                {
                    surfaceNode.Remove();
                    return true;
                }
            }
            return false;
        }

		public virtual CfxSurfaceNode EnsureSurface(global::GalreTo.Model.Design.Surface surface)
		{
			if (surface == null)
			{
				throw new ArgumentNullException("surface");
			}
			// A child counts as a match when its name equals the surface's name, or when the
			// surface's part file path equals the child's part node URL.
			foreach (CfxNode child in this.ChildNodes)
			{
				CfxSurfaceNode surfaceNode = child as CfxSurfaceNode;
				if (surfaceNode != null)
				{
					if (surfaceNode.Name == surface.Name)
					{
						return surfaceNode;
					}
					if (surface.Part != null && surfaceNode.PartNode != null && (surface.Part.AbsoluteFilePath == surfaceNode.PartNode.Url))
					{
						return surfaceNode;
					}
				}
			}
			// The constructor throws for a part that is not of type Source, so in that case
			// nothing is added to ChildNodes. Otherwise the node is added before AddPart moves the
			// part file under it.
			CfxSurfaceNode n = new CfxSurfaceNode(this, surface);
			this.ChildNodes.Add(n);
			n.AddPart();
			return n;
		}

		public override int ExecuteNodeCommand(Guid commandSet, uint cmdId, uint options)
		{
			if (commandSet == Constants.GuidPackageCmdSet)
			{
				switch (cmdId)
				{
					case PkgCmdIDList.cmdidAddNewSurfaceFromModel:
						GalreTo.Modeler.Design.NewSurface surface = new NewSurface(this.ProjectNode.Package.Project, null, null);
						// The new surface is opened in an editor only when the dialog returns OK;
						// the command still returns S_OK when it is cancelled.
						if (this.ProjectNode.ShowDialog(surface) == DialogResult.OK)
						{
							this.ProjectNode.OpenEditor(surface.Surface);
						}
						return VSConstants.S_OK;

					case PkgCmdIDList.cmdidShowFontsAndColors:
						this.ProjectNode.ShowFontsAndColorsToolWindow();
						return VSConstants.S_OK;
				}
			}
			return base.ExecuteNodeCommand(commandSet, cmdId, options);
		}
	}
}
