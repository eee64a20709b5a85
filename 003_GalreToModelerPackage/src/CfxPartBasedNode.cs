/*
 * Base class for tree nodes backed by a model Node. It keeps the tree name and the model name in
 * step and hands saving over to an associated part node. Subclasses supply ModelNodeName to read
 * and write the model name, and can replace the model node at construction by overriding
 * InitializeModelNode.
 */
using System.Windows.Forms;
using GalreTo.Model;
using GalreTo.Model.Design;
using Microsoft.VisualStudio.Shell.Interop;

namespace GalreTo.Modeler.Package
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public abstract class CfxPartBasedNode : CfxNode
	{
		protected abstract string ModelNodeName
		{
			get;
			set;
		}

		protected CfxPartBasedNode(CfxNode parentNode, string name, Node modelNode, string physicalPath)
			: base(parentNode, name, physicalPath)
		{
			// InitializeModelNode is virtual and is called from this constructor, so an override
			// runs before the derived constructor's body.
			ModelNode = InitializeModelNode(modelNode);
		}

		protected virtual Node InitializeModelNode(Node node)
		{
			return node;
		}

		public override void F1Help()
		{
			ProjectNode.ShowHelp(ModelNode);
		}

		public sealed override bool Rename(string name, ref string url)
		{
			// The model name is changed only after the base rename succeeds. The property browser
			// is then refreshed so it shows the new name.
			bool result = base.Rename(name, ref url);
			if (result)
			{
				ModelNodeName = name;
				Utilities.VsUtilities.RefreshPropertyBrowser(ProjectNode.Site);
			}
			return result;
		}

		public override object Browser
		{
			get { return ModelNode; }
		}

		public override int ImageIndex
		{
			get
			{
				return ImageLibrary.GetImageIndex(ModelNode);
			}
		}

		public Node ModelNode
		{
			get;
			private set;
		}

		public virtual CfxPartNodeBase PartNode
		{
			get;
			internal set;
		}

		public override void Delete(bool allowUi)
		{
			// The link to the part node is cleared before the base deletion runs.
			PartNode = null;
			base.Delete(allowUi);
		}

        public virtual int PartSortOrder
        {
            get
            {
                return 0;
            }
        }

        protected override bool Save(VSSAVEFLAGS flags, string filePath, nint docData)
		{
            //ignored because PartNode will take over inner Doc stuff
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.Debug, "Save url:'" + Url + "' Part node:" + (PartNode != null ? PartNode.Name : "null"));
            // With no part node there is nothing to write, and the save counts as a success;
            // otherwise the result of saving the part node is returned.
            return PartNode == null || SaveNode(PartNode, flags, filePath, docData);
		}
	}
}
