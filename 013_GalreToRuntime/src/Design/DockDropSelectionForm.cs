/*
 * Borderless, half-opaque light-blue form with no taskbar entry, starting at zero size and shown
 * without activation, which suits a translucent drop-area preview.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GalreTo.Runtime.Design
{
    public class DockDropSelectionForm : Form
    {
        public DockDropSelectionForm()
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.ShowInTaskbar = false;

            this.Opacity = 50.0 / 100.0;
            this.BackColor = Color.FromArgb(99, 204, 255);

            this.Size = new Size();
        }

        protected override bool ShowWithoutActivation
        {
            get
            {
                return true;
            }
        }
    }
}
