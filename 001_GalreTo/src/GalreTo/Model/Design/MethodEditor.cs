/*
 * A modal property editor that finds the Body being edited and opens the method dialog for that
 * body's parent node. It then returns the base result, which leaves the property value as it was
 * passed in.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using GalreTo.Runtime.Diagnostics;

namespace GalreTo.Model.Design
{
	public class MethodEditor : UITypeEditor
	{
		public MethodEditor()
		{
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			// Without a provider, an editor service or a Body, the dialog is skipped and the value
			// is returned as it was passed in.
			if (provider == null)
				return base.EditValue(context, provider, value);

			try
			{
				System.Windows.Forms.Design.IWindowsFormsEditorService service = (System.Windows.Forms.Design.IWindowsFormsEditorService)provider.GetService(typeof(System.Windows.Forms.Design.IWindowsFormsEditorService));
				if (service == null)
					return base.EditValue(context, provider, value);

				GalreTo.Model.Code.Body body = TypeNameEditor.GetObject<GalreTo.Model.Code.Body>(context);
				if (body == null)
					return base.EditValue(context, provider, value);

				GalreTo.Model.Code.IBodyCollectionNode node = body.ParentNode;
				if (node != null)
				{
					CfqlMethodForm.Edit(service, node);
				}
				return base.EditValue(context, provider, value);
			}
			catch (Exception ex)
			{
				ExceptionHandler.Current.Report(ex);
				return base.EditValue(context, provider, value);
			}
		}
	}
}
