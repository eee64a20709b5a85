using System.Windows.Forms;
using System.ComponentModel;
using System.Windows.Forms.Design;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Provides a design-time support for Instance component.
    /// </summary>
    public class InstanceComponentEditor : WindowsFormsComponentEditor
    {
        /// <summary>
        /// Creates a new component editor.
        /// </summary>
        public InstanceComponentEditor()
        {
        }

        /// <summary>
        /// Edits a component.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="component">Component.</param>
        /// <param name="owner">Owner window.</param>
        /// <returns>A Boolean value that indicates whether the component was modified.</returns>
        public override bool EditComponent(ITypeDescriptorContext context, object component, IWin32Window owner)
        {
            // The component is resolved to its model node. Anything that is not an Instance
            // returns false without showing a dialog.
            Instance instance = TypeNameEditor.GetNode(component) as Instance;

            if (instance != null)
            {
                // The dialog receives the instance's entity along with the instance itself.
                NewInstance n = new NewInstance(instance.Entity, instance);

                // Only an OK result counts as modified. Cancel or closing the dialog returns
                // false.
                return (n.ShowDialog(owner) == DialogResult.OK);
            }

            return false;
        }
    }
}
