/*
 * Abstract base for hierarchy nodes backed by a model Node and optionally by a part node. The
 * model node is fixed in the constructor through the overridable InitializeModelNode, and it
 * serves as the property browser object, the F1 help target and the source of the icon. A
 * successful rename is copied to the model through ModelNodeName. Saving and deleting go through
 * PartNode.
 */
using System;
using GalreTo.Model;
using GalreTo.Model.Design;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Runtime.Design;
using GalreTo.Modeler.Design;

namespace GalreTo.Modeler.Package
{
    /// <summary>
    /// Base class for nodes that can have a associate physical part
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public abstract class CfxPartBasedNode : CfxNode
    {
        protected abstract string ModelNodeName { get; set; }

        protected CfxPartBasedNode(CfxNode parentNode, string name, Node modelNode, string physicalPath)
            : base(parentNode, name, physicalPath)
        {
            // InitializeModelNode is virtual and runs from this constructor, so an override
            // executes before the derived constructor body and must not rely on fields that body
            // sets.
            this.ModelNode = this.InitializeModelNode(modelNode);
        }

        protected virtual Node InitializeModelNode(Node node)
        {
            return node;
        }

        public override void F1Help()
        {
            base.ProjectNode.ShowHelp(this.ModelNode);
        }

        public sealed override bool Rename(string name, ref string url)
        {
            bool res = base.Rename(name, ref url);

            // The model name is updated only when the base rename succeeded, and the property
            // browser is then refreshed so it shows the new name.
            if (res)
            {
                this.ModelNodeName = name;
                VsUtilities.RefreshPropertyBrowser(base.ProjectNode.Site);
            }

            return (res);
        }

        public override object Browser
        {
            get { return this.ModelNode; }
        }

        public override int ImageIndex
        {
            get
            {
                return ImageLibrary.GetImageIndex(ModelNode);
            }
        }
         
        public Node ModelNode { get; private set; } // readonly
        public virtual CfxPartNodeBase PartNode { get; internal set; }

        public override void Delete(bool allowUi)
        {
            // Detaches the part node before the base deletion runs.
            this.PartNode = null;
            base.Delete(allowUi);
        }

        public virtual int PartSortOrder
        {
            get { return 0; }
        }
        
        #region Save
        
        protected override bool Save(VSSAVEFLAGS flags, string filePath, IntPtr docData)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Code, "Save url:'" + this.Url + "' Part node:" + ((this.PartNode != null) ? this.PartNode.Name : "null"));

            // With no part node the save counts as successful; otherwise the result of saving the
            // part node is returned.
            return ((this.PartNode == null) || CfxNode.SaveNode(this.PartNode, flags, filePath, docData));
        }
        
        #endregion
    }
}
