/*
 * A component editor that opens the method dialog for a component that resolves to a model Method.
 * It reports a change only when the dialog returns OK; any other component is left alone and
 * returns false.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using GalreTo.Model.Code;

namespace GalreTo.Model.Design
{
	public class MethodComponentEditor : WindowsFormsComponentEditor
	{
		public MethodComponentEditor()
		{
		}

		public override bool EditComponent(ITypeDescriptorContext context, object component, IWin32Window owner)
		{
			GalreTo.Model.Code.Method node = TypeNameEditor.GetNode(component) as GalreTo.Model.Code.Method;
			if (node != null)
			{
				if (CfqlMethodForm.Edit(owner, node) == DialogResult.OK)
					return true;
			}
			return false;
		}
	}
}
