/*
 * Lets the property grid pick an attribute's name through a modal type chooser that lists only
 * attribute classes. The chosen name replaces the value only when the chooser returns OK;
 * otherwise the old value is kept.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Property grid editor of an attribute's name: the CLR type chooser, listing attribute classes only.
    /// </summary>
    public class AttributeNameEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without a forms editor service there is no host to show a modal dialog, so the value
            // is returned unchanged.
            if (provider == null || provider.GetService(typeof(IWindowsFormsEditorService)) == null)
                return value;

            // A value that is not a string becomes null, so the chooser opens with no name
            // preselected.
            string name = value as string;
            if (ClrTypeForm.ChooseTypeName(null, TypeNameEditor.GetProject(context), ClrTypeFormOptions.Default | ClrTypeFormOptions.OnlyAttributes, ref name) == DialogResult.OK)
                return name;

            return value;
        }
    }
}
