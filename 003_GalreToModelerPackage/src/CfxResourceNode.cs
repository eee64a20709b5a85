/*
 * Base class for file and folder nodes whose icons and commands depend on whether the item is
 * linked to a resource part, as reported by HasPart. Linked items offer Exclude from Project and
 * unlinked ones offer Include in Project. These commands call the overridable
 * RemoveFromResourceParts and AddAsResourcePart hooks, which do nothing here. Renames are checked
 * as file names and re-sort the siblings, with folders sorted before files and each group ordered
 * by name. Removing the last child of a folder also removes that folder, except for the project's
 * Resources and Parts nodes.
 */
using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using System.IO;
using System.ComponentModel;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Packaging;

namespace GalreTo.Modeler.Package
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public abstract class CfxResourceNode : CfxNode, IPartOwnerNode
    {
        public abstract bool HasPart
        {
            get;
        }

        protected CfxResourceNode(CfxNode parent, string name, string physicalPath)
            : base(parent, name, physicalPath)
        {
        }

        [Browsable(false)]
        public virtual bool IsFolder
        {
            get
            {
                return false;
            }
        }

        public CfxFolderNode ParentFolderNode
        {
            get
            {
                return (ParentNode as CfxFolderNode);
            }
        }

        public string FolderPath
        {
            get
            {
                // A folder's own Url is its folder path. For a file, the directory part is used;
                // for example, Images\logo.png gives Images.
                if (IsFolder)
                    return Url;

                return Path.GetDirectoryName(Url);
            }
        }

        public override VsStateIcon StateIconIndex
        {
            get
            {
                // Unlinked items show no state icon at all.
                if (!HasPart)
                    return VsStateIcon.STATEICON_NOSTATEICON;

                return base.StateIconIndex;
            }
        }

        public override int ImageIndex
        {
            get
            {
                // Unlinked items and linked folders use fixed image indices; only linked
                // non-folder items use the base image.
                if (!HasPart)
                {
                    if (IsFolder)
                    {
                        return 9; // normal unlinked folder
                    }

                    return 11; // normal unlinked item
                }

                if (IsFolder)
                {
                    return 7; // Blue folder + nested shortcut
                }

                return base.ImageIndex; // normal item
            }
        }

        public override int OpenImageIndex
        {
            get
            {
                // Mirrors ImageIndex but uses the open-folder images; an unlinked file keeps the
                // same image whether it is open or not.
                if (!HasPart)
                {
                    if (IsFolder)
                    {
                        return 10; // normal unlinked folder
                    }

                    return 11; // normal unlinked item
                }

                if (IsFolder)
                {
                    return 8; // Blue open folder + nested shortcut
                }

                return base.OpenImageIndex; // normal item
            }
        }

        internal override void NotifyInvalidateIcon()
        {
            base.NotifyInvalidateIcon();

            // The parent folder is also asked to invalidate its icon, so a change on an item is
            // reflected on the folder above it.
            if (ParentFolderNode != null)
                ParentFolderNode.NotifyInvalidateIcon();
        }

        public override CommandStatus QueryMultipleNodeCommandStatus(Guid commandSet, uint id, ref string newText)
        {
            if (commandSet == VsMenus.guidStandardCommandSet2K)
            {
                switch ((VSConstants.VSStd2KCmdID)id)
                {
                    case VSConstants.VSStd2KCmdID.EXCLUDEFROMPROJECT:
                        if (HasPart)
                            return CommandStatus.Supported | CommandStatus.Enabled;
                        break;

                    case VSConstants.VSStd2KCmdID.INCLUDEINPROJECT:
                        if (!HasPart)
                            return CommandStatus.Supported | CommandStatus.Enabled;
                        break;
                }
            }

            // For a multiple selection, every other command is reported as NotSupported, unlike
            // the single-node query, which defers to the base.
            return CommandStatus.NotSupported;
        }

        public override CommandStatus QueryNodeCommandStatus(Guid commandSet, uint id, ref string newText)
        {
            if (commandSet == VsMenus.guidStandardCommandSet2K)
            {
                switch ((VSConstants.VSStd2KCmdID)id)
                {
                    case VSConstants.VSStd2KCmdID.EXCLUDEFROMPROJECT:
                        if (HasPart)
                            return CommandStatus.Supported | CommandStatus.Enabled;
                        break;

                    case VSConstants.VSStd2KCmdID.INCLUDEINPROJECT:
                        if (!HasPart)
                            return CommandStatus.Supported | CommandStatus.Enabled;
                        break;
                }
            }

            return base.QueryNodeCommandStatus(commandSet, id, ref newText);
        }

        public override int ExecuteNodeCommand(Guid commandSet, uint id, uint options)
        {
            if (commandSet == VsMenus.guidStandardCommandSet2K)
            {
                switch ((VSConstants.VSStd2KCmdID)id)
                {
                    // Each command checks HasPart again, so running it in the wrong link state
                    // does nothing here.
                    case VSConstants.VSStd2KCmdID.EXCLUDEFROMPROJECT:
                        if (HasPart)
                            RemoveFromResourceParts();
                        break;

                    case VSConstants.VSStd2KCmdID.INCLUDEINPROJECT:
                        if (!HasPart)
                            AddAsResourcePart(AddImportOptions.DoNotAllowImportEvenForExistentResources); // copy // we enforce disabling import
                        break;
                }
            }

            // Handled commands still fall through to the base, and the base's return value is what
            // the caller receives.
            return base.ExecuteNodeCommand(commandSet, id, options);
        }

        public virtual void RemoveFromResourceParts()
        {
        }

        public virtual void AddAsResourcePart(AddImportOptions options)
        {
        }

        public override void Remove()
        {
            base.Remove();
            // auto cleanup any empty folders
            if (ParentNode != null
                && ParentNode != ProjectNode.ResourcesNode && ParentNode != ProjectNode.PartsNode
                && ParentNode.ChildNodes.Count == 0)
            {
                ParentNode.Remove();
            }
        }

        protected override string ValidateNewName(string name)
        {
            var baseMessage = base.ValidateNewName(name);

            if (baseMessage != null)
                return baseMessage;

            // Beyond the base rules, the name must pass ConvertUtilities.IsValidFileName.
            if (!ConvertUtilities.IsValidFileName(name))
            {
                return "'" + name + "' is an invalid file name.";
            }

            return null;
        }

        public override bool Rename(string name, ref string url)
        {
            bool renamed = base.Rename(name, ref url);

            if (renamed)
            {
                // A new name can change the node's position, so the siblings are re-sorted using
                // CompareTo.
                if (ParentNode != null && ParentNode.ChildNodes != null)
                    ParentNode.ChildNodes.Sort();
            }

            return renamed;
        }

        public override int CompareTo(CfxNode other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            var otherNode = other as CfxResourceNode;
            // Any node that is not a resource node sorts after this one.
            if (otherNode == null)
                return -1;

            // Folders come before files, and within each group names are compared with
            // string.CompareTo. For example, folder 'Zed' sorts before file 'Alpha'.
            if (IsFolder)
            {
                if (otherNode.IsFolder)
                    return Name.CompareTo(other.Name);

                return -1;
            }

            if (otherNode.IsFolder)
                return 1;

            return Name.CompareTo(other.Name);
        }
    }
}
