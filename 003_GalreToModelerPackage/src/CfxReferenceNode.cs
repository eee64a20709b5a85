/*
 * Represents one model Reference as a node under the references folder, named after the reference
 * and backed by it as its model node. The node can be removed from the project but not deleted. It
 * picks its icon from whether and how the reference resolves, and it handles one package command
 * that opens the new-pattern dialog for this reference.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Model;

namespace GalreTo.Modeler.Package
{
    [Guid("00000005-000C-0000-0000-000000c0def1"),ComVisible(true)]
    public class CfxReferenceNode : CfxPartBasedNode
    {
        public CfxReferenceNode(CfxReferencesNode references, Reference reference)
            : base(references, reference.Name, reference, null)
        {
        }

        /// <summary>
        /// Returning true here with CanDelete returning false leaves removal from the project as
        /// the only option for this node.
        /// </summary>
        public override bool CanRemove(bool allowUi)
        {
            return true;
        }

        public override bool CanDelete(bool allowUi)
        {
            return false;
        }

        #region Public

        public Reference ModelNode
        {
            get { return (Reference)base.ModelNode; }
        }

        public override Guid MenuCommandSet
        {
            get { return Constants.GuidPackageCmdSet; }
        }

        public override int MenuCommandId
        {
            get { return 0x011C; }
        }

        #endregion

        #region Protected

        /// <summary>
        /// Renaming the node renames the underlying Reference.
        /// </summary>
        protected override string ModelNodeName
        {
            get { return ModelNode.Name; }
            set { ModelNode.Name = value; }
        }

        #endregion

        #region Internal

        /// <summary>
        /// After the base removal, the Reference is also taken out of the project's reference list,
        /// so the model and the tree stay in step.
        /// </summary>
        public override void Remove()
        {
            base.Remove();
            ModelNode.Project.References.Remove(ModelNode);
        }

        /// <summary>
        /// Picks one of three images. A reference with no project, assembly or path gets one; a
        /// file-path reference whose file does not exist gets another; everything else, including a
        /// null ModelNode, gets the default.
        /// </summary>
        public override int ImageIndex
        {
            get
            {
                if (ModelNode != null)
                {
                    if ((ModelNode.ReferencedProject == null) && (ModelNode.ReferencedAssembly == null) && (ModelNode.ReferencedPath == null))
                        return 43;
                    if (ModelNode.ReferencedPath != null && Reference.IsFileReference(ModelNode.ReferencedPath) && !GalreTo.Runtime.Utilities.IOUtilities.FileExists(ModelNode.ReferencedPath))
                        return 13;
                }
                return 4;
            }
        }

        /// <summary>
        /// The new-pattern command from the package command set is handled here by opening the
        /// dialog for this reference; every other command goes to the base node.
        /// </summary>
        public override int ExecuteNodeCommand(Guid commandSet, uint cmdId, uint options)
        {
            if (commandSet == Constants.GuidPackageCmdSet)
            {
                switch (cmdId)
                {
                    case 0x2011: //IDM_NEWPATTERN:
                        GalreTo.Modeler.Design.NewPattern newPattern = new GalreTo.Modeler.Design.NewPattern(ProjectNode.Package.Project, ModelNode);
                        ProjectNode.ShowDialog(newPattern);
                        return VSConstants.S_OK;
                }
            }
            return base.ExecuteNodeCommand(commandSet, cmdId, options);
        }

        #endregion
    }
}
