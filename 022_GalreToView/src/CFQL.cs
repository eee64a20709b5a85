/*
 * Read-only viewer that loads the CFQL definition embedded as a manifest resource in the assembly
 * holding Project. It shows the definition as monospace, unwrapped text that fills the window.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using GalreTo.Model;

namespace GalreTo.View
{
    /// <summary>
    /// Shows the CFQL language definition that the model assembly carries for its query editor.
    /// </summary>
    public class CFQL : Form
    {
        private const string DefinitionResourceName = "GalreTo.Model.Resources.ActiPro.CFQL.xml";
        private TextBox textBox;

        public CFQL()
        {
            InitializeComponent();
            this.Text = "CFQL";
            using (Stream stream = typeof(Project).Assembly.GetManifestResourceStream(DefinitionResourceName))
            {
                // GetManifestResourceStream returns null when no resource has that name. The box
                // then stays empty instead of the constructor throwing.
                if (stream != null)
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        textBox.Text = reader.ReadToEnd();
                    }
                }
            }
        }

        private void InitializeComponent()
        {
            this.textBox = new TextBox();
            this.SuspendLayout();
            this.textBox.Dock = DockStyle.Fill;
            this.textBox.Multiline = true;
            this.textBox.ReadOnly = true;
            this.textBox.ScrollBars = ScrollBars.Both;
            this.textBox.WordWrap = false;
            this.textBox.Font = new Font(FontFamily.GenericMonospace, 9f);
            this.ClientSize = new Size(700, 500);
            this.Controls.Add(this.textBox);
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
