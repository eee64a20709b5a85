using System.Drawing.Design;
using System.Windows.Forms;
using System.ComponentModel.Design;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common;
using GalreTo.Model.Design.Resources;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Represents an advanced editor for <see cref="Producer"/> instances.
    /// </summary>
    public class ProducerInstanceEditor : AdvancedPropertyGridEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProducerInstanceEditor"/> class.
        /// </summary>
        public ProducerInstanceEditor()
        {
        }

        /// <summary>
        /// Creates the selector form.
        /// </summary>
        /// <returns></returns>
        protected override AdvancedPropertyGridEditorForm CreateForm(object value)
        {
            // Inside Visual Studio the producer type cannot be changed here, so an error dialog is
            // shown and null means no editor form opens.
            if (Project.IsRunningInVisualStudio())
            {
                ErrorForm form = new ErrorForm();
                form.Text = SR.ErrorFormTitle;
                form.ErrorLabel.Text = SR.ProducerTypeNameCannotBeChanged;
                EditorService.ShowDialog(form);
                return null;
            }

            return base.CreateForm(value);
        }
    }
}
