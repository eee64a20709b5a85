/*
 * A property-grid editor that opens a modal, read-only window showing the value's ToString text in
 * a fixed-width font. The window title is the edited object's DisplayName when it implements
 * IDisplayable, and "Details" otherwise. Escape closes the window. The value is never changed: the
 * method always ends with base.EditValue, which returns the value it received.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace GalreTo.Runtime.Design
{
    public class StringZoomEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            // Modal style makes the property grid show an ellipsis button that calls EditValue.
            return UITypeEditorEditStyle.Modal;
        }

        public override Object EditValue(ITypeDescriptorContext context, IServiceProvider provider, Object value)
        {
            // Without a value, a context and a provider, no window opens.
            if (value != null && context != null && provider != null)
            {
                IWindowsFormsEditorService editorService = (IWindowsFormsEditorService)
                    provider.GetService(typeof(IWindowsFormsEditorService));
                if (editorService != null)
                {
                    Form Details = new Form();
                    // KeyPreview lets the form see Escape even while the text box has focus.
                    Details.KeyPreview = true;
                    Details.KeyDown += delegate(object sender, KeyEventArgs e)
                    {
                        if (e.KeyCode == Keys.Escape)
                        {
                            Details.Close();
                        }
                    };
                    Details.Icon = Runtime.Resources.SR.GalreToIcon;
                    IDisplayable d = context.Instance as IDisplayable;
                    if (d != null)
                        Details.Text = d.DisplayName;
                    else
                        Details.Text = "Details";
                    Details.StartPosition = FormStartPosition.CenterParent;
                    Details.MinimizeBox = false;
                    Details.MaximizeBox = false;
                    TextBox tb = new TextBox();
                    tb.ScrollBars = ScrollBars.Vertical;
                    tb.ReadOnly = true;
                    tb.BackColor = Color.White;
                    tb.ForeColor = Color.Black;
                    tb.Multiline = true;
                    tb.Dock = DockStyle.Fill;
                    tb.Text = value.ToString();
                    tb.Font = new Font("Lucida Console", 8.25f, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
                    // Places the caret after the last character instead of selecting the text.
                    tb.SelectionStart = tb.Text.Length;
                    Details.Controls.Add(tb);
                    // Blocks until the window is closed.
                    editorService.ShowDialog(Details);
                }
            }
            return base.EditValue(context, provider, value);
        }
    }
}
