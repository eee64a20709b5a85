/*
 * Dialog that runs a project's production when it is first shown and logs the progress. OnShown
 * subscribes to Producing and calls Produce directly on the UI thread. Each event then appends its
 * display name as a line, and the log ends with a closing line or the exception text.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using GalreTo.Model;

namespace GalreTo.View
{
    /// <summary>
    /// Runs the project's production once the dialog is shown and writes each production event
    /// on its own line; an exception ends the log with its full text.
    /// </summary>
    public class BuildTextLog : Form
    {
        private readonly Project _project;
        private TextBox textBox;
        private Button buttonClose;

        public BuildTextLog(Project project)
        {
            _project = project;
            InitializeComponent();
            this.Text = "Production log";
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // With no project, the log stays empty and production never runs.
            if (_project == null)
                return;

            // The handler is kept in a local so that the same delegate is removed in finally,
            // whether Produce succeeds or throws.
            Producer.OnProductionEventHandler handler = OnProjectProduction;
            _project.Producing += handler;
            Cursor = Cursors.WaitCursor;
            try
            {
                _project.Produce();
                Append("Production finished.");
            }
            catch (Exception ex)
            {
                Append(ex.ToString());
            }
            finally
            {
                _project.Producing -= handler;
                Cursor = Cursors.Default;
            }
        }

        private void OnProjectProduction(object sender, ProductionEventArgs e)
        {
            Append(e.GetDisplayName(null, false));
        }

        private void Append(string line)
        {
            textBox.AppendText(line + Environment.NewLine);
        }

        private void InitializeComponent()
        {
            this.textBox = new TextBox();
            this.buttonClose = new Button();
            this.SuspendLayout();

            this.textBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.textBox.Location = new Point(12, 12);
            this.textBox.Multiline = true;
            this.textBox.ReadOnly = true;
            this.textBox.ScrollBars = ScrollBars.Both;
            this.textBox.WordWrap = false;
            this.textBox.Font = new Font(FontFamily.GenericMonospace, 9f);
            this.textBox.Size = new Size(660, 400);

            this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonClose.DialogResult = DialogResult.OK;
            this.buttonClose.Location = new Point(597, 422);
            this.buttonClose.Size = new Size(75, 23);
            this.buttonClose.Text = "Close";

            this.AcceptButton = this.buttonClose;
            this.CancelButton = this.buttonClose;
            this.ClientSize = new Size(684, 457);
            this.Controls.Add(this.textBox);
            this.Controls.Add(this.buttonClose);
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
