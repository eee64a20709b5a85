/*
 * Lets a property grid edit a brush text through the modal brush editor dialog: the current text
 * is turned into a brush for the dialog, and the dialog's serialized brush comes back only when
 * the user confirms with OK.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Edits a brush text (see BrushEditorForm.Deserialize) in the brush editor dialog.
    /// </summary>
    public class BrushEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService service = provider == null ? null : (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            using (BrushEditorForm form = new BrushEditorForm(BrushEditorForm.Deserialize(value as string)))
            {
                // Without an editor service, as outside a property grid, the form is shown as a
                // plain modal dialog.
                System.Windows.Forms.DialogResult result = service != null ? service.ShowDialog(form) : form.ShowDialog();
                if (result != System.Windows.Forms.DialogResult.OK)
                    return value;

                return form.SerializedBrush;
            }
        }
    }
}
