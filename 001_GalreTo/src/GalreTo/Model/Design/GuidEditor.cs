/*
 * Edits a Guid property in a drop-down holding a text box and a New button: the text starts as the
 * current value, New replaces it with a fresh Guid, and when the drop-down closes the text is
 * parsed back.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Property grid editor of a <see cref="Guid"/>: a drop-down that shows the value and makes a new one.
    /// </summary>
    public class GuidEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Without a provider or the Windows Forms editor service there is nowhere to show the
            // drop-down, so the value comes back unchanged.
            if (provider == null)
                return value;

            IWindowsFormsEditorService editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (editorService == null)
                return value;

            object result = value;
            using (FlowLayoutPanel panel = new FlowLayoutPanel())
            {
                panel.AutoSize = true;
                TextBox text = new TextBox();
                text.Width = 260;
                text.Text = value != null ? value.ToString() : string.Empty;
                Button button = new Button();
                button.Text = "New";
                button.Click += delegate { text.Text = Guid.NewGuid().ToString(); };
                panel.Controls.Add(text);
                panel.Controls.Add(button);
                editorService.DropDownControl(panel);

                Guid guid;
                // Text that does not parse, including an emptied box, keeps the original value
                // rather than clearing it.
                if (Guid.TryParse(text.Text, out guid))
                    result = guid;
            }
            return result;
        }
    }
}
