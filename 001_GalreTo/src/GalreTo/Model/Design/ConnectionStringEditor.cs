using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Property grid editor of a connection string: a dialog with the string, the connection strings the edited
    /// object already knows (<see cref="IConnectionStringsHolder"/>) to pick from, and an optional warning that the
    /// string is stored as plain text. The OLE DB data link dialog of Windows is not used.
    /// </summary>
    public class ConnectionStringEditor : UITypeEditor
    {
        public ConnectionStringEditor()
        {
        }

        /// <summary>
        /// Gets or sets the OLE DB providers offered, as a double-null-terminated list.
        /// </summary>
        public string ProvidersFilter { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the dialog warns that the string is stored as plain text.
        /// </summary>
        public bool ShowWarning { get; set; }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Converts a string written in OLE DB form to the form the edited property takes; the string as it is
        /// here.
        /// </summary>
        protected virtual string OleDbToConnectionString(string str)
        {
            return str;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider == null)
                return value;

            IWindowsFormsEditorService editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
            if (editorService == null)
                return value;

            IConnectionStringsHolder holder = context != null ? TypeNameEditor.GetComponent(context.Instance) as IConnectionStringsHolder : null;
            using (Form form = new Form())
            {
                form.Text = "Connection String";
                form.Icon = ImageLibrary.GalreToIcon;
                form.StartPosition = FormStartPosition.CenterParent;
                form.MinimizeBox = false;
                form.MaximizeBox = false;
                form.ShowInTaskbar = false;
                form.ClientSize = new Size(480, ShowWarning ? 110 : 80);

                ComboBox combo = new ComboBox();
                combo.Dock = DockStyle.Top;
                combo.Text = value as string;
                if (holder != null && holder.ConnectionStrings != null)
                {
                    foreach (string s in holder.ConnectionStrings)
                    {
                        if (!string.IsNullOrEmpty(s) && !combo.Items.Contains(s))
                            combo.Items.Add(s);
                    }
                }

                FlowLayoutPanel buttons = new FlowLayoutPanel();
                buttons.Dock = DockStyle.Bottom;
                buttons.FlowDirection = FlowDirection.RightToLeft;
                buttons.Height = 34;
                Button cancel = new Button { Text = "&Cancel", DialogResult = DialogResult.Cancel };
                Button ok = new Button { Text = "&OK", DialogResult = DialogResult.OK };
                buttons.Controls.Add(cancel);
                buttons.Controls.Add(ok);
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                form.Controls.Add(combo);
                if (ShowWarning)
                {
                    Label warning = new Label();
                    warning.Dock = DockStyle.Top;
                    warning.Height = 30;
                    warning.Text = "The connection string is stored as plain text in the model.";
                    form.Controls.Add(warning);
                    warning.BringToFront();
                }
                form.Controls.Add(buttons);

                if (editorService.ShowDialog(form) != DialogResult.OK)
                    return value;

                return OleDbToConnectionString(combo.Text);
            }
        }
    }
}
