/*
 * Dialog that offers the known format strings for a type in an editable combo box and returns
 * whatever text is left in it as a new FormatString. The constructor picks the list,
 * InitializeComponent lays out the box and the OK/Cancel buttons, and callers read
 * SelectedFormatString after the dialog closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GalreTo.Model;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Lets the user pick a known format string for entity headers (typeof(Entity)) or for
    /// members (any other type), or type a new one.
    /// </summary>
    public class FormatStringChooser : Form
    {
        private ComboBox comboBoxFormat;
        private Button buttonOk;
        private Button buttonCancel;

        public FormatStringChooser(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            InitializeComponent();
            this.Text = "Choose a format";
            // Entity and any type derived from it get the entity list; every other type gets the
            // property list.
            FormatString[] known = typeof(Entity).IsAssignableFrom(type) ? FormatString.KnownEntityStrings : FormatString.KnownPropertyStrings;
            foreach (FormatString formatString in known)
            {
                comboBoxFormat.Items.Add(formatString.Text);
            }
        }

        /// <summary>
        /// The chosen format, or null when the text is blank.
        /// </summary>
        public FormatString SelectedFormatString
        {
            get
            {
                string text = comboBoxFormat.Text;
                // Whitespace-only text such as "  " also counts as blank; any other text is kept
                // untrimmed.
                if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
                    return null;

                FormatString formatString = new FormatString();
                formatString.Text = text;
                return formatString;
            }
        }

        private void InitializeComponent()
        {
            this.comboBoxFormat = new ComboBox();
            this.buttonOk = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();

            this.comboBoxFormat.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.comboBoxFormat.Location = new Point(12, 12);
            this.comboBoxFormat.Size = new Size(460, 21);

            this.buttonOk.DialogResult = DialogResult.OK;
            this.buttonOk.Location = new Point(316, 44);
            this.buttonOk.Size = new Size(75, 23);
            this.buttonOk.Text = "OK";

            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(397, 44);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Text = "Cancel";

            this.AcceptButton = this.buttonOk;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(484, 79);
            this.Controls.Add(this.comboBoxFormat);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
