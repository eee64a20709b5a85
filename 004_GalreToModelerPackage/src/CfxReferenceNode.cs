/*
 * Project hierarchy node for one model Reference. It can be removed but never deleted, and removal
 * also takes the reference out of its model project's References. The icon reflects whether the
 * reference resolves and whether a file reference still exists on disk. One package command opens
 * the NewPattern dialog for this reference, and every other command goes to the base node.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Modeler.Package.Resources;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Modeler.Diagnostics;
using System.Runtime.InteropServices;
using GalreTo.Model.Common;
using GalreTo.Modeler.Design;
using GalreTo.Runtime;
using GalreTo.Modeler.Package.Resources.Menus;

namespace GalreTo.Modeler.Package
{
    [Guid("00000005-000c-0000-0000-000000c0def1")]
    [ComVisible(true)]
    public class CfxReferenceNode : CfxPartBasedNode
    {
        #region Constructors and Destructors

        /// <summary>
        /// The reference's name becomes the node name and the Reference itself the model node; no
        /// physical path is passed.
        /// </summary>
        public CfxReferenceNode(CfxReferencesNode references, Reference reference)
            : base(references, reference.Name, reference, null)
        { }

        #endregion

        #region Methods and Properties

        public override bool CanRemove(bool allowUi)
        {
            return true;
        }

        public override bool CanDelete(bool allowUi)
        {
            return false;
        }


        /// <summary>
        /// Gets the model node.
        /// </summary>
        /// <value>The model node.</value>
        public new Reference ModelNode
        {
            get
            {
                return (Reference)base.ModelNode;
            }
        }
        
        public override System.Guid MenuCommandSet
        {
            get { return Constants.GuidPackageCmdSet; }
        }

        public override int MenuCommandId
        {
            get { return 284; }
        }
        
        protected override string ModelNodeName
        {
            get { return this.ModelNode.Name; }
            set { this.ModelNode.Name = value; }
        }

        public override void Remove()
        {
            base.Remove();

            // Runs after the base removal and removes the reference from the model project's
            // References.
            ModelNode.Project.References.Remove(ModelNode);
        }
        
        #endregion

        public override int ImageIndex
        {
            get
            {
                // Starts from the framework icon. It switches to the unresolved icon when project,
                // assembly and path are all null, and the later file check wins. For example, a
                // file path alone whose file is missing shows Warning.
                int imageIndex = (int)ImageLibrary.Items.ReferenceFramework;

                if (this.ModelNode != null)
                {
                    if ((this.ModelNode.ReferencedProject == null) 
                        && (this.ModelNode.ReferencedAssembly == null) 
                        && (this.ModelNode.ReferencedPath == null))
                        imageIndex = (int)ImageLibrary.Items.ReferenceUnresolved;
                    
                    if ((this.ModelNode.ReferencedPath != null) && Reference.IsFileReference(this.ModelNode.ReferencedPath) && !IOUtilities.FileExists(this.ModelNode.ReferencedPath))
                        imageIndex = (int)ImageLibrary.Items.Warning;
                }

                return imageIndex;
            }
        }

        public override int ExecuteNodeCommand(Guid commandSet, uint cmdId, uint options)
        {
            // Only one command in the package command set is handled here, and it opens the
            // NewPattern dialog for this reference; anything else goes to the base.
            if (commandSet == Constants.GuidPackageCmdSet)
            {
                switch (cmdId)
                {
                    case 8241:
                        NewPattern dialog = new NewPattern(this.ProjectNode.Package.Project, this.ModelNode);
                        this.ProjectNode.ShowDialog(dialog);
                        return VSConstants.S_OK;
                }
            }

            return base.ExecuteNodeCommand(commandSet, cmdId, options);
        }
    }
}
