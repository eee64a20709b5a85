/*
 * Component editor that resolves the edited component to a design Surface and opens a NewSurface
 * dialog for that surface's project and the surface itself; it returns true only when the dialog
 * closes with OK, and returns false when no surface is found.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;

using GalreTo.Model.Design;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// <see cref="CodeFluent.Model.Design.Surface"/>
    /// </summary>
    public class SurfaceComponentEditor : WindowsFormsComponentEditor
    {
        public override bool EditComponent(ITypeDescriptorContext context, object component, IWin32Window owner)
        {
            GalreTo.Model.Design.Surface surface = TypeNameEditor.GetNode(component) as GalreTo.Model.Design.Surface;

            if (null != surface)
            {
                NewSurface dlg = new NewSurface(surface.Project, surface, null);
                return DialogResult.OK == dlg.ShowDialog(owner);
            }

            return false;
        }
    }
}
