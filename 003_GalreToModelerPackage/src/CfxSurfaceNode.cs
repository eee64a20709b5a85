/*
 * Represents one design surface as a project hierarchy node that owns the surface's source-file
 * part and the single editor pane opened for it. The constructor builds the data holder and part
 * node and registers the part's file with the document tracker. The owning surfaces folder then
 * calls AddPart to move that file under this node. The model surface marked as default is locked
 * against delete, remove and rename, both in the Can* checks and in the command status it reports.
 * Saving writes the surface layout through the open pane's host, if a pane with a host is open.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.Designer.Interfaces;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using GalreTo.Modeler.Design;
using GalreTo.Model.Design;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Packaging;
using GalreTo.Model.Packaging;
using GalreTo.Model;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Producers.CodeDom;
using GalreTo.Modeler.Surface;
using GalreTo.Modeler.Package.Resources;
using System.IO.Packaging;

using GalreTo.Runtime.Utilities;
namespace GalreTo.Modeler.Package
{
	[ComVisible(true)]
    [Guid("00000005-000E-0000-0000-000000c0def1")]
	public class CfxSurfaceNode : CfxPartBasedNode, ISaveIgnoreUrls
	{
		/// <summary>
		/// The one pane this node has handed out; GetNewPane replaces it, and Save uses it to reach
		/// the surface being edited.
		/// </summary>
		private CfxSurfaceEditorPane _pane;
		private readonly CfxSurfaceData _data;

		public CfxSurfaceNode(CfxSurfacesNode surfaces, global::GalreTo.Model.Design.Surface surface)
			: base(surfaces, surface.Name, surface, null)
		{
			_data = new CfxSurfaceData(this);
			// PartNode is set before the part-type check, so the check below reads the same part
			// the node wraps.
			PartNode = new CfxSurfacePartNode(this, surface.Part);
			// Only parts of type Source are accepted; any other part type stops construction with
			// an ArgumentException.
			if (surface.Part.PartType != ProjectPartType.Source)
			{
				throw new ArgumentException("surface");
			}
			ProjectNode.DocumentTracker.OnFileAdded(this.PartNode.Url, VSADDFILEFLAGS.VSADDFILEFLAGS_NoFlags);
		}

		/// <summary>
		/// Disposes any earlier pane before creating the next one, so this node holds at most one
		/// live editor pane.
		/// </summary>
		internal CfxSurfaceEditorPane GetNewPane()
		{
			Tracer.TraceRanges.Trace(TraceLevel.Method, String.Concat(new object[] { "_pane=", this._pane }));
			if (this._pane != null)
			{
				this._pane.Dispose();
			}
			this._pane  = new CfxSurfaceEditorPane(this, ProjectNode.VisualStudioPackage);
			return this._pane;
		}

		/// <summary>
		/// Takes the surface's part out of the project's general parts node and shows it as a child
		/// of this surface instead.
		/// </summary>
		internal void AddPart()
		{
			this.ProjectNode.PartsNode.RemoveModelPart(this.ModelNode.Part);
			this.ChildNodes.Add(this.PartNode);
		}

		/// <summary>
		/// Nodes without a name sort after named ones. For example, "A" against a null name gives
		/// -1, and two null names give 0.
		/// </summary>
		public override int CompareTo(CfxNode other)
		{
			if (this.Name == null)
			{
				if (other.Name == null)
				{
					return 0;
				}
				return 1;
			}
			if (other.Name == null)
			{
				return -1;
			}
			return this.Name.CompareTo(other.Name);
		}

		public override uint DocCookie
		{
			get
			{
				// Reports cookie 0 when there is no data object.
				if (this._data == null)
				{
					return 0u;
				}
				return this._data.Cookie;
			}
		}

		public override bool CanRemove(bool allowUi)
		{
			if (ModelNode.IsDefault)
			{
				return false;
			}
			return base.CanRemove(allowUi);
		}

		public override bool CanDelete(bool allowUi)
		{
			if (ModelNode.IsDefault)
			{
				return false;
			}
			return base.CanDelete(allowUi);
		}

		public override bool CanRename(bool allowUi)
		{
			if (ModelNode.IsDefault)
			{
				return false;
			}
			return base.CanRename(allowUi);
		}

		protected override string ValidateNewName(string name)
		{
			string returnValue = base.ValidateNewName(name);
			if (returnValue != null)
			{
				return returnValue;
			}
			// A name is rejected if the project already has a surface under it; null means the
			// name is valid.
			if (ModelNode.Project.Surfaces[name] != null)
			{
				return "There is already a surface named '" + name + "'.";
			}
			return null;
		}

		protected override string ModelNodeName
		{
			get
			{
				return this.ModelNode.Name;
			}
			set
			{
				this.ModelNode.Name = value;
			}
		}

		internal CfxSurfaceData Data
		{
			get
			{
				return this._data;
			}
		}

		public override bool IsDirty
		{
			get
			{
				if (this._data == null)
				{
					return false;
				}
				Tracer.TraceRanges.Trace(TraceLevel.Property, "data.IsDirty:" + this._data.IsDirty);
				return this._data.IsDirty;
			}
		}

		public override Guid MenuCommandSet
		{
			get { return Constants.GuidPackageCmdSet; }
		}
        public override int  MenuCommandId
        {
            get { return 279; }
        }
        public override object GetPropertyValue(__VSHPROPID propertyId, object defaultValue)
        {
            if (propertyId == __VSHPROPID.VSHPROPID_SaveName) {
                // For a surface named Main this gives "'Main' Surface Layout And Notes".
                return "'" + this.ModelNode.Name + "' " + "Surface Layout And Notes";
            }
            return base.GetPropertyValue(propertyId, defaultValue);
        }

		public global::GalreTo.Model.Design.Surface ModelNode
		{
			get { return (global::GalreTo.Model.Design.Surface)base.ModelNode; }
		}

		public override Guid EditorTypeGuid
		{
		    get { return new Guid("00000005-0013-0000-0000-000000c0def1"); }
		}

		public override void Load(bool refresh)
		{
		}

		public override void DoDefaultAction()
		{
			OpenEditor();
		}

		/// <summary>
		/// Base deletion runs first; the model surface is then detached from its project, and every
		/// editor pane still showing this node is closed.
		/// </summary>
		public override void Delete(bool allowUi)
		{
			base.Delete(allowUi);
			if (ModelNode != null && ModelNode.Project != null)
			{
				ModelNode.Project.Surfaces.Remove(ModelNode);
			}
			// Loops over a copy of OpenEditors, so closing a pane cannot change the list while it
			// is being read.
			foreach (CfxSurfaceEditorPane pane in new List<CfxSurfaceEditorPane>(ProjectNode.OpenEditors))
			{
				if (pane != null && pane.SurfaceNode == this)
				{
					pane.Close();
				}
			}
		}

		public override CommandStatus QueryNodeCommandStatus(Guid commandSet, uint id, ref string newText)
		{
			if (commandSet == GalreTo.Modeler.Package.Constants.GuidPackageCmdSet)
			{
				switch (id)
				{
					// For the default surface this command is reported as supported but not
					// enabled; for every other surface it is enabled.
					case 8197:
						if (this.ModelNode.IsDefault)
						{
							return CommandStatus.Supported;
						}
						return CommandStatus.Enabled;
				}
			}
			else if (commandSet == VsMenus.guidStandardCommandSet97)
			{
				switch (id)
				{
					case (uint)Microsoft.VisualStudio.VSConstants.VSStd97CmdID.Delete:
					case (uint)Microsoft.VisualStudio.VSConstants.VSStd97CmdID.Rename:
					case (uint)Microsoft.VisualStudio.VSConstants.VSStd97CmdID.Remove:
						// Delete, Rename and Remove show as supported but not enabled for the
						// default surface. All other cases fall through to the base status.
						if (this.ModelNode.IsDefault)
						{
							return CommandStatus.Supported;
						}
						break;
				}
			}
			return base.QueryNodeCommandStatus(commandSet, id, ref newText);
		}

		public override int ExecuteNodeCommand(Guid commandSet, uint cmdId, uint options)
		{
			if (commandSet == Constants.GuidPackageCmdSet)
			{
				switch (cmdId)
				{
					case 8197:
						GalreTo.Modeler.Design.NewSurface surface = new NewSurface(this.ProjectNode.Package.Project, this.ModelNode, null);
						this.ProjectNode.ShowDialog(surface);
						break;
				}
			}
			return base.ExecuteNodeCommand(commandSet, cmdId, options);
		}

		internal static bool SaveSurfaceLayout(System.IServiceProvider site, ModelerSurface surface, VSSAVEFLAGS flags)
		{
			// A Save Copy As passes edit as false to both checks; every other save passes true.
			// CanSave runs only when CanEdit succeeds.
			bool edit = (flags & VSSAVEFLAGS.VSSAVE_SaveCopyAs) != VSSAVEFLAGS.VSSAVE_SaveCopyAs;
			if (CanEdit(site, surface.Surface.Part.AbsoluteFilePath, edit) && CanSave(site, surface.Surface.Part.AbsoluteFilePath, edit))
			{
				surface.SaveLayout();
				return true;
			}
			return false;
		}

		protected override bool Save(VSSAVEFLAGS flags, string filePath, IntPtr docData)
		{
			Tracer.TraceRanges.Trace(TraceLevel.Event, String.Concat(new object[] { "START flags:", flags, " docData:", docData, " filePath:", filePath, " _pane:", _pane }));
			// The layout is written only when a pane with a host is open. Save returns true
			// whether or not anything was written.
			if (_pane != null && _pane.Host != null)
			{
				SaveSurfaceLayout(ProjectNode.Site, _pane.Host.Host.ModelerSurface, flags);
			}
			Tracer.TraceRanges.Trace(TraceLevel.Event, String.Concat(new object[] { "END flags:", flags, " docData:", docData, " filePath:", filePath }));
			return true;
		}

		/// <summary>
		/// Yields at most one URL, the part file's, and yields nothing when there is no part node.
		/// </summary>
		IEnumerable<string> ISaveIgnoreUrls.Urls
		{
			get
			{
				if (this.PartNode != null)
				{
					yield return this.PartNode.Url;
				}
			}
		}

        
    }
}
