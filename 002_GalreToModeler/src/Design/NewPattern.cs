/*
 * Collects a pattern file path, a type name or both, and on an OK close builds a Pattern from
 * whichever fields are filled and adds it to the project's patterns. When a reference is given,
 * the path box and browse button are disabled, so only the type name can be entered. OK is enabled
 * as soon as either field is filled, and an OK close is cancelled if the given path names no
 * existing file.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Adds a pattern to the project: a pattern file (its part path), or a compiled pattern type.
    /// Opened on a reference, the type is looked for in that reference.
    /// </summary>
    public class NewPattern : Form
    {
        private readonly Project _project;
        private readonly TextBox _path;
        private readonly TextBox _typeName;
        private readonly Button _ok;

        public NewPattern(Project project, Reference reference)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            _project = project;
            Reference = reference;
            Text = reference == null ? "New Pattern" : "New Pattern from " + reference.Name;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(420, 110);

            // The path box is 230 wide so it ends at x=330 (100+230), leaving room for the browse
            // button at x=338.
            _path = AddField("Pattern file:", 12, 230);
            _typeName = AddField("Type name:", 42, 308);
            _path.Enabled = reference == null;
            _path.TextChanged += OnTextChanged;
            _typeName.TextChanged += OnTextChanged;

            Button browse = new Button();
            browse.Text = "...";
            browse.Location = new Point(338, 11);
            browse.Size = new Size(70, 23);
            browse.Enabled = reference == null;
            browse.Click += OnBrowseClick;

            _ok = new Button();
            _ok.Text = "OK";
            _ok.DialogResult = DialogResult.OK;
            _ok.Location = new Point(252, 76);
            // Starts disabled because both boxes start empty; OnTextChanged enables it.
            _ok.Enabled = false;

            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new Point(333, 76);

            AcceptButton = _ok;
            CancelButton = cancel;
            Controls.AddRange(new Control[] { browse, _ok, cancel });
        }

        /// <summary>
        /// The reference the pattern comes from, or null.
        /// </summary>
        public Reference Reference { get; private set; }

        /// <summary>
        /// The pattern added on OK.
        /// </summary>
        public Pattern Pattern { get; private set; }

        private TextBox AddField(string label, int top, int width)
        {
            Label l = new Label();
            l.Text = label;
            l.AutoSize = true;
            l.Location = new Point(12, top + 3);
            TextBox box = new TextBox();
            box.Location = new Point(100, top);
            box.Width = width;
            Controls.Add(l);
            Controls.Add(box);
            return box;
        }

        private void OnBrowseClick(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Pattern files (*.xml)|*.xml|All files (*.*)|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    _path.Text = dialog.FileName;
                }
            }
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            // Either field is enough (OR), unlike NewUserType where both are required.
            _ok.Enabled = ConvertUtilities.Nullify(_path.Text, true) != null || ConvertUtilities.Nullify(_typeName.Text, true) != null;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Skips validation when another handler already cancelled, or when the dialog is
            // closing without OK (Cancel or the close box).
            if (e.Cancel || DialogResult != DialogResult.OK)
                return;

            string path = ConvertUtilities.Nullify(_path.Text, true);
            if (path != null && !IOUtilities.FileExists(path))
            {
                MessageBox.Show(this, "The file '" + path + "' does not exist.", Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Keeping the close cancelled leaves the dialog open so the path can be corrected;
                // nothing is added to the project.
                e.Cancel = true;
                return;
            }

            // Pattern is assigned only on a successful OK close, so it stays null after Cancel or
            // a rejected path.
            Pattern = new Pattern();
            if (path != null)
            {
                Pattern.PartPath = path;
            }

            string typeName = ConvertUtilities.Nullify(_typeName.Text, true);
            if (typeName != null)
            {
                Pattern.TypeName = typeName;
            }
            // Added inside the closing handler, so once ShowDialog returns OK the caller finds the
            // pattern already in the project's Patterns.
            _project.Patterns.Add(Pattern);
        }
    }
}
