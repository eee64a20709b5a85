/*
 * Collects a name and a CLR type name for a new user type; OK is enabled only while both fields
 * are filled. On an OK close it rejects a name already used by any of the project's user types,
 * ignoring case, and otherwise creates the UserType from both trimmed values and adds it to the
 * project.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Adds a user type (a name over a CLR type) to the project.
    /// </summary>
    public class NewUserType : Form
    {
        private readonly Project _project;
        private readonly TextBox _name;
        private readonly TextBox _typeName;
        private readonly Button _ok;

        public NewUserType(Project project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            _project = project;
            Text = "New User Type";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(380, 110);

            // Rows sit 30 pixels apart: name at y=12, type name at y=42, buttons at y=76.
            _name = AddField("Name:", 12);
            _typeName = AddField("Type name:", 42);
            _name.TextChanged += OnTextChanged;
            _typeName.TextChanged += OnTextChanged;

            _ok = new Button();
            _ok.Text = "OK";
            _ok.DialogResult = DialogResult.OK;
            _ok.Location = new Point(212, 76);
            _ok.Enabled = false;

            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new Point(293, 76);

            AcceptButton = _ok;
            CancelButton = cancel;
            Controls.Add(_ok);
            Controls.Add(cancel);
        }

        private TextBox AddField(string label, int top)
        {
            Label l = new Label();
            l.Text = label;
            l.AutoSize = true;
            l.Location = new Point(12, top + 3);
            TextBox box = new TextBox();
            box.Location = new Point(100, top);
            box.Width = 268;
            Controls.Add(l);
            Controls.Add(box);
            return box;
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            // Both fields are required (AND), unlike NewPattern where either suffices.
            _ok.Enabled = ConvertUtilities.Nullify(_name.Text, true) != null && ConvertUtilities.Nullify(_typeName.Text, true) != null;
        }

        /// <summary>
        /// The user type added on OK.
        /// </summary>
        public UserType UserType { get; private set; }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Runs only for an OK close that no other handler has cancelled.
            if (e.Cancel || DialogResult != DialogResult.OK)
                return;

            string name = _name.Text.Trim();
            foreach (UserType existing in _project.UserTypes)
            {
                // OrdinalIgnoreCase makes "Money" clash with an existing "money"; the trimmed name
                // is compared, so " money " clashes too.
                if (string.Equals(existing.Name, name, StringComparison.OrdinalIgnoreCase))
                {
                    MessageBox.Show(this, "A user type named '" + name + "' already exists.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Cancelling the close keeps the dialog open with the entered text for
                    // correction; UserType stays null.
                    e.Cancel = true;
                    return;
                }
            }

            UserType = new UserType();
            UserType.Name = name;
            // Trimmed like the name so stray spaces are not stored.
            UserType.TypeName = _typeName.Text.Trim();
            // Added only after the full scan found no clash.
            _project.UserTypes.Add(UserType);
        }
    }
}
