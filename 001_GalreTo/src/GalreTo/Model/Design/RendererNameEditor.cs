/*
 * Shows a sorted list of the renderer descriptor names of the project found through
 * TypeNameEditor.GetProject, and returns the name picked, or the earlier value when nothing is
 * selected.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Property grid editor of a renderer's name: a drop-down list of the renderer descriptors the project declares.
    /// </summary>
    public class RendererNameEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider == null)
                return value;

            IWindowsFormsEditorService editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            Project project = TypeNameEditor.GetProject(context);
            if (editorService == null || project == null)
                return value;

            using (ListBox list = new ListBox())
            {
                list.BorderStyle = BorderStyle.None;
                list.Sorted = true;
                foreach (RendererDescriptor descriptor in project.RendererDescriptors)
                {
                    list.Items.Add(descriptor.Name);
                }
                // A current value that is not one of the listed names, or is not a string, leaves
                // nothing selected.
                list.SelectedItem = value as string;
                // Closing on click makes a single click pick a name and end the drop-down.
                list.Click += delegate { editorService.CloseDropDown(); };
                editorService.DropDownControl(list);
                // With no selection the original value is kept, so a project without renderer
                // descriptors never clears the property.
                return list.SelectedItem ?? value;
            }
        }
    }
}
