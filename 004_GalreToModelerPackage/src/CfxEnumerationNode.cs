/*
 * Binds a model Enumeration to a tree node, reusing the base type node's behaviour while supplying
 * its own menu command ID and part sort order.
 */
using Microsoft.VisualStudio.Shell;
using System.Runtime.InteropServices;

using GalreTo.Model;

namespace GalreTo.Modeler.Package
{
    [ComVisible(true)]
	public class CfxEnumerationNode : CfxBaseTypeNode
	{
		public CfxEnumerationNode(CfxNamespaceNode namespaceNode, string name, Enumeration enumeration)
			: base(namespaceNode, name, enumeration)
		{
		}

		public new Enumeration ModelNode
		{
			get { return (Enumeration)base.ModelNode; }
		}

		public override int MenuCommandId
		{
			get { return 259; }
		}

		public override int PartSortOrder
		{
			get { return 1; }
		}
	}
}
