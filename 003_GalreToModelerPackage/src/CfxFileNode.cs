/*
 * Represents a plain project file in the hierarchy and ties it to the package's part list, keyed
 * by the file's Url. A node has a part when Package.Parts holds an entry for its Url.
 * AddAsResourcePart and RemoveFromResourceParts create or drop that entry together with its import
 * and a document tracker notice, and Rename swaps the old part for one on the new path. With a
 * part and an existing file, icon queries return the file's shell icon. Open and Open With launch
 * editors, and the nested FileProperties object is what the properties browser shows.
 */
#region Using Directives

using System;
using System.IO;
using System.Windows.Forms;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Packaging;
using GalreTo.Model.Packaging;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Diagnostics;
using Microsoft.VisualStudio.Shell;
using System.ComponentModel;
using GalreTo.Runtime.Utilities;
using GalreTo.Modeler.Diagnostics;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

#endregion

namespace GalreTo.Modeler.Package
{
     ///<summary>
    ///Describes files items and nodes in the hierarchy.
    ///</summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class CfxFileNode : CfxFileBasedNode
    {
        /// <summary>
        /// Created once per node and returned by Browser, so the properties window always gets the
        /// same instance.
        /// </summary>
        private readonly FileProperties _fileProperties;

        public CfxFileNode(CfxFolderNode folder, string name, string physicalPath)
            : base(folder, name, physicalPath)
        {
            _fileProperties = new FileProperties(this);
        }

        public override bool HasPart
        {
            get
            {
                // Looked up afresh through Part each time, so it changes as soon as Package.Parts
                // does.
                return this.Part != null;
            }
        }

        public override object Browser
        {
            get
            {
                return _fileProperties;
            }
        }

        public override Guid ItemTypeGuid
        {
            get
            {
                return VSConstants.GUID_ItemType_PhysicalFile;
            }
        }

        public override Guid MenuCommandSet
        {
            get
            {
                return VsMenus.guidSHLMainMenu;
            }
        }

        public override int MenuCommandId
        {
            get
            {
                return VsMenus.IDM_VS_CTXT_ITEMNODE;
            }
        }

        public virtual ProjectPart Part
        {
            get
            {
                // The as cast gives null both when Url has no entry and when the entry is not a
                // ProjectPart.
                return this.ProjectNode.Package.Parts[this.Url] as ProjectPart;
            }
        }

        public override object GetPropertyValue(__VSHPROPID propertyId, object defaultValue)
        {
            // Custom icons need a path, an existing file and a part; otherwise the base property
            // handling applies.
            if (this.Url != null && IOUtilities.FileExists(Url) && this.HasPart)
            {
                // The closed and open icon ids both get the same file icon.
                bool isClosed = (int)propertyId == (int)__VSHPROPID.VSHPROPID_IconHandle;
                bool isOpen = (int)propertyId == (int)__VSHPROPID.VSHPROPID_OpenFolderIconHandle;

                if (isClosed || isOpen)
                {
                    IntPtr icon = FileIconStore.GetIcon(Url).Handle;

                    Tracer.TraceRanges.Trace(TraceLevel.Info, " Url='" + this.Url + "' handle=" + icon);

                    return icon;
                }
            }

            return base.GetPropertyValue(propertyId, defaultValue);
        }
        
        internal override IntPtr GetNotifyIcon()
        {
            Tracer.TraceRanges.Trace(TraceLevel.Info, "Url=" + this.Url + " haspart=" + HasPart);

            // Same test as GetPropertyValue, so notify icons match the property icons.
            if (this.Url != null && IOUtilities.FileExists(Url) && this.HasPart)
            {
                return FileIconStore.GetIcon(Url).Handle;
            }

            return base.GetNotifyIcon();
        }


        internal override IntPtr GetOpenNotifyIcon()
        {
            Tracer.TraceRanges.Trace(TraceLevel.Info, "Url=" + this.Url + " haspart=" + HasPart);

            if (this.Url != null && IOUtilities.FileExists(Url) && this.HasPart)
            {
                return FileIconStore.GetIcon(Url).Handle;
            }

            return base.GetOpenNotifyIcon();
        }

        public override void Delete(bool allowUi)
        {
            // The part is removed after the base has handled the file and node, while Url still
            // names the old path.
            base.Delete(allowUi);

            this.RemoveFromResourceParts();
        }

        public override void RemoveFromResourceParts()
        {
            ProjectPart part = this.Part;

            // A node without a part has nothing to remove.
            if (part == null)
                return;

            // Don't try to remove parts being dereferenced.
            if (!this.ProjectNode.IsClosing)
            {
                // Only a part with an absolute path has an import to drop.
                if (part.AbsoluteFilePath != null)
                {
                    this.ProjectNode.Package.RemoveImport(part.AbsoluteFilePath);
                }

                this.ProjectNode.Package.Parts.Remove(part);

                // Tells the document tracker that the file left the project.
                this.ProjectNode.DocumentTracker.OnFileRemoved(this.Url, VSREMOVEFILEFLAGS.VSREMOVEFILEFLAGS_NoFlags);

                // The icon is refreshed because the icon choice depends on HasPart.
                this.NotifyInvalidateIcon();
            }
        }

        public override void AddAsResourcePart(AddImportOptions options)
        {
            // Already a part: a second call adds nothing.
            if (this.Part != null)
                return;

            // The new part is imported into the default part, registered in Parts, then announced;
            // HasPart turns true only after Parts.Add, so the icon is refreshed last.
            ProjectPart part = this.ProjectNode.Package.CreatePart(this.Url);

            this.ProjectNode.PartsNode.DefaultPartNode.Part.AddImport(part, options);

            this.ProjectNode.Package.Parts.Add(part);

            this.ProjectNode.DocumentTracker.OnFileAdded(this.Url, VSADDFILEFLAGS.VSADDFILEFLAGS_NoFlags);

            this.NotifyInvalidateIcon();
        }

        public override CommandStatus QueryNodeCommandStatus(Guid commandSet, uint id, ref string newText)
        {
            if (commandSet == VsMenus.guidStandardCommandSet97)
            {
                switch ((VSConstants.VSStd97CmdID)id)
                {
                    case VSConstants.VSStd97CmdID.Open:
                    case VSConstants.VSStd97CmdID.OpenWith:
                        // Open and Open With are always offered for file nodes, whether or not the
                        // file exists.
                        return CommandStatus.Supported | CommandStatus.Enabled;
                }
            }

            return base.QueryNodeCommandStatus(commandSet, id, ref newText);
        }

        public override int ExecuteNodeCommand(Guid commandSet, uint id, uint options)
        {
            if (commandSet == VsMenus.guidStandardCommandSet97)
            {
                switch ((VSConstants.VSStd97CmdID)id)
                {
                    case VSConstants.VSStd97CmdID.OpenWith:
                        // Open With passes true where Open passes false to the same helper.
                        VsUtilities.OpenStandardEditor(this.ProjectNode.OleSite, this.ProjectNode, this.Url, this.Id, true, this.LogicalViewGuid);
                        return VSConstants.S_OK;

                    case VSConstants.VSStd97CmdID.Open:
                        OpenStandardEditor();
                        return VSConstants.S_OK;
                }
            }

            return base.ExecuteNodeCommand(commandSet, id, options);
        }

        public override bool Rename(string name, ref string url)
        {
            // Captured before base.Rename, which changes Url.
            string oldUrl = this.Url;

            // Check if a part is existing on this file
            // If true we must re-create a new part that will reference the new file name
            ProjectPart prevPart = this.Part;

            // Change url and the document manager if the parent class agrees that the rename is ok.
            if (!base.Rename(name, ref url))
                return false;

            // Do rename
            if (prevPart != null)
            {
                // Dont fire change notifications (crash on reload after save)
                bool temp = this.ProjectNode.Package.Parts.RaiseListChangedEvents;
                // Change events stay off for the whole swap and the old setting is restored in
                // finally, even if re-importing throws.
                this.ProjectNode.Package.Parts.RaiseListChangedEvents = false;
                try
                {
                    // Remove the old import
                    if (oldUrl != null)
                    {
                        // The import is keyed by the old path, so it is removed before the new
                        // part is created.
                        this.ProjectNode.Package.RemoveImport(oldUrl);
                    }

                    this.ProjectNode.Package.Parts.Remove(prevPart);

                    // Add with the new import
                    prevPart = this.ProjectNode.Package.CreatePart(url);

                    // The replacement always gets dependency and build options, not whatever
                    // options the old import had.
                    this.ProjectNode.PartsNode.DefaultPartNode.Part.AddImport(prevPart, AddImportOptions.AddDependency | AddImportOptions.AddToBuild);

                    this.ProjectNode.Package.Parts.Add(prevPart);
                }
                finally
                {
                    this.ProjectNode.Package.Parts.RaiseListChangedEvents = temp;
                }
            }

            // True even without a part, since the file rename itself succeeded.
            return true;
        }

        public override void DoDefaultAction()
        {
            if (File.Exists(Url))
            {
                OpenStandardEditor();
            }
            else
            {
                // This branch reads Part.FilePath when the node has a part, and the node Url
                // otherwise.
                ProjectPart part = this.Part;
                VsUtilities.ShowFileErrorMessageBox(this.ProjectNode.Site, Path.GetFileName(part != null ? part.FilePath : this.Url));
            }
        }

        private void OpenStandardEditor()
        {
            string url = this.Url;

            // Under Visual Studio 2012, .sql files open in the plain text editor with the code
            // view; every other case uses the standard editor.
            if (GalreTo.Model.Project.IsRunningInVisualStudio2012())
            {
                if (url != null)
                {
                    string ext = Path.GetExtension(url);
                    // Lowercased first, so ".SQL" matches too.
                    if (ext != null && ext.ToLowerInvariant() == ".sql")
                    {
                        VsUtilities.OpenEditor(this.ProjectNode.OleSite, this.ProjectNode, Id, url, VSConstants.GUID_TextEditorFactory, VSConstants.LOGVIEWID_Code, null);
                        return;
                    }
                }
            }

            VsUtilities.OpenStandardEditor(this.ProjectNode.OleSite, this.ProjectNode, this.Url, this.Id, false, this.LogicalViewGuid);
        }        

        protected override bool SaveFile(string filePath)
        {
            // This node never writes itself; Save reaches SaveFile only when no document data is
            // given, and then this throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Property-grid view of the node: FileName renames through the node and FullPath mirrors
        /// Url.
        /// </summary>
        internal class FileProperties : IDisplayable, GalreTo.Model.Common.Naming.INamedObject
        {
            private readonly CfxFileNode _node;
            /// <summary>
            /// Separate cache from the node's own, with the same rule that Unknown means not yet
            /// computed.
            /// </summary>
            private PerceivedType _perceivedType;

            internal FileProperties(CfxFileNode node)
            {
                this._node = node;
            }
            
            [ModelLevel(ModelLevel.Basic)]
            [DisplayName("File Name")]
            public string FileName
            {
                get
                {
                    return Path.GetFileName(this.FullPath);
                }
                set
                {
                    // Setting the current name does nothing; any other value goes to
                    // InternalRename.
                    if (value != this.FileName)
                    {
                        _node.InternalRename(value);
                    }
                }
            }

            [ModelLevel(ModelLevel.Basic)]
            [DisplayName("Full Path")]
            public string FullPath
            {
                get
                {
                    return _node.Url;
                }
            }


            [ModelLevel(ModelLevel.Basic)]
            [DisplayName("Perceived Type")]
            public PerceivedType PerceivedType
            {
                get 
                {
                    if (_perceivedType == PerceivedType.Unknown)
                    {
                        _perceivedType = Perceived.GetPerceivedType(this.FullPath).PerceivedType;
                    }

                    return _perceivedType;
                }
            }

            #region IDisplayable Members

            string IDisplayable.DisplayName
            {
                get
                {
                    return FileName;
                }
            }

            #endregion

            #region INamedObject Members

            string GalreTo.Model.Common.Naming.INamedObject.Name
            {
                get
                {
                    // Fixed name, the same for every file.
                    return "File Properties";
                }
            }
            #endregion
        }
    }
}
