/*
 * Tree node for one entity of the model, placed under a namespace node. It hands the namespace
 * node, display name and entity to the base type node, and narrows ModelNode back to Entity.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Modeler.Package.Resources;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;
using Package = Microsoft.VisualStudio.Shell.Package;
using GalreTo.Runtime.Database;

namespace GalreTo.Modeler.Package
{
    [ComVisible(true)]
    public class CfxEntityNode : CfxBaseTypeNode
    {
        public CfxEntityNode(CfxNamespaceNode namespaceNode, string name, Entity entity)
            : base(namespaceNode, name, entity)
        {
        }

        public new Entity ModelNode
        {
            get
            {
                // The cast holds because the constructor gives the base an Entity.
                return (Entity)base.ModelNode;
            }
        }

        public override int MenuCommandId
        {
            get
            {
                // The namespace and model nodes return the same command id.
                return 259;
            }
        }
    }
}
