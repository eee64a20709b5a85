/*
 * A modal dialog that asks for a name and a kind for a new method; the caller reads MethodType and
 * MethodName after it returns OK. OK stays disabled until the trimmed name is non-empty. The kind
 * list always has a selection, because the combo starts on its first item and, being a drop-down
 * list, cannot be cleared.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Asks the kind and the name of a new method: a CFQL query (opened in <see cref="CfqlMethodForm"/>) or one of
    /// the snippet kinds (opened in <see cref="SnippetMethodForm"/>).
    /// </summary>
    public class ChooseMethodType : Form
    {
        private readonly TextBox _textName;
        private readonly ComboBox _comboType;
        private readonly Button _buttonOK;

        public ChooseMethodType()
        {
            Text = "New Method";
            Icon = ImageLibrary.GalreToIcon;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 110);

            TableLayoutPanel layout = new TableLayoutPanel();
            layout.Dock = DockStyle.Fill;
            layout.ColumnCount = 2;
            layout.RowCount = 3;
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 80f));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));

            _textName = new TextBox();
            _textName.Dock = DockStyle.Fill;
            // Re-checks the name on every keystroke, so OK follows the text as it is typed.
            _textName.TextChanged += delegate { UpdateButtons(); };

            _comboType = new ComboBox();
            _comboType.Dock = DockStyle.Fill;
            _comboType.DropDownStyle = ComboBoxStyle.DropDownList;
            // The array order is the order of the list, and its first entry, Cfql, is the default.
            foreach (MethodFormType type in new MethodFormType[] { MethodFormType.Cfql, MethodFormType.Snippet, MethodFormType.BodySnippet, MethodFormType.SetSnippet, MethodFormType.SetBodySnippet })
            {
                _comboType.Items.Add(type);
            }
            // Setting an item here keeps SelectedItem non-null, so the unboxing cast in MethodType
            // succeeds.
            _comboType.SelectedIndex = 0;

            _buttonOK = new Button();
            _buttonOK.Text = "&OK";
            // The DialogResult closes the modal dialog with OK without needing a Click handler.
            _buttonOK.DialogResult = DialogResult.OK;
            Button buttonCancel = new Button();
            buttonCancel.Text = "&Cancel";
            buttonCancel.DialogResult = DialogResult.Cancel;
            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Fill;
            // In right-to-left flow the first control added sits rightmost, so Cancel is on the
            // right and OK to its left.
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Controls.Add(buttonCancel);
            buttons.Controls.Add(_buttonOK);

            layout.Controls.Add(new Label { Text = "Name:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            layout.Controls.Add(_textName, 1, 0);
            layout.Controls.Add(new Label { Text = "Type:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 1);
            layout.Controls.Add(_comboType, 1, 1);
            layout.Controls.Add(buttons, 0, 2);
            // The button row spans both columns, under both the labels and the fields.
            layout.SetColumnSpan(buttons, 2);
            Controls.Add(layout);

            AcceptButton = _buttonOK;
            CancelButton = buttonCancel;
            // Runs once at startup, so the dialog opens with OK disabled while the name is empty.
            UpdateButtons();
        }

        /// <summary>
        /// Gets the chosen kind of method.
        /// </summary>
        public MethodFormType MethodType
        {
            get { return (MethodFormType)_comboType.SelectedItem; }
        }

        /// <summary>
        /// Gets the name typed for the method.
        /// </summary>
        public string MethodName
        {
            // Trimmed, so " Load " gives "Load" and a name of only blanks counts as empty.
            get { return _textName.Text.Trim(); }
        }

        private void UpdateButtons()
        {
            _buttonOK.Enabled = MethodName.Length > 0;
        }
    }
}
