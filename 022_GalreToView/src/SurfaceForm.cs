/*
 * Window that, given a non-null project, adds one tab per design surface, each hosting a
 * ModelerSurfaceHost docked to fill it. The constructor builds the empty tab control first, and
 * AddSurfaces then fills it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GalreTo.Model;
using GalreTo.Modeler.Surface;

namespace GalreTo.View
{
    /// <summary>
    /// Shows the project's design surfaces, one tab each, in the modeler's WPF surface host.
    /// </summary>
    public class SurfaceForm : Form
    {
        private readonly Project _project;
        private TabControl tabControl;

        public SurfaceForm(Project project)
        {
            // A null project fails here rather than later, in the title or in AddSurfaces.
            if (project == null)
                throw new ArgumentNullException("project");

            _project = project;
            InitializeComponent();
            this.Text = "Surfaces - " + project.DefaultNamespace;
            AddSurfaces();
        }

        // kept apart from the constructor: its body names the WPF host
        private void AddSurfaces()
        {
            foreach (GalreTo.Model.Design.Surface surface in _project.Surfaces)
            {
                TabPage page = new TabPage(surface.Name);
                ModelerSurfaceHost host = new ModelerSurfaceHost(surface);
                host.Dock = DockStyle.Fill;
                page.Controls.Add(host);
                tabControl.TabPages.Add(page);
                // Shapes are laid out with the None options only after the host is docked and
                // placed in its added tab.
                host.ModelerSurface.LayoutShapes(ModelerSurfaceLayoutOptions.None);
            }
        }

        private void InitializeComponent()
        {
            this.tabControl = new TabControl();
            this.SuspendLayout();
            this.tabControl.Dock = DockStyle.Fill;
            this.ClientSize = new Size(900, 640);
            this.Controls.Add(this.tabControl);
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
    }
}
