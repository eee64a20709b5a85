/*
 * Presents a model enumeration as a type node under its namespace node, returning the wrapped
 * model node typed as an Enumeration and fixed menu and part sort values.
 */
using Microsoft.VisualStudio.Shell.Interop;

using Microsoft.VisualStudio.Shell;
using GalreTo.Model;
using Microsoft.VisualStudio;
using GalreTo.Model.Packaging;
using GalreTo.Model.Design;

namespace GalreTo.Modeler.Package
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class CfxEnumerationNode : CfxBaseTypeNode
    {
        public CfxEnumerationNode(CfxNamespaceNode namespaceNode, string name, Enumeration enumeration)
            : base(namespaceNode, name, enumeration)
        {
        }

        /// <summary>
        /// Hides the base property with a typed view; the cast holds because the constructor only
        /// accepts an Enumeration as the model node.
        /// </summary>
        public new Enumeration ModelNode
        {
            get
            {
                return (Enumeration)base.ModelNode;
            }
        }

        public override int MenuCommandId
        {
            get
            {
                return 0x103;
            }
        }

        public override int PartSortOrder
        {
            get
            {
                return 1;
            }
        }
    }
}
