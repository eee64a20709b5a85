using System.Windows.Forms;
using GalreTo.Runtime.Design;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Wizard page that edits the wizard's configuration object in an <see cref="AdvancedPropertyGrid"/> (the model
    /// property tabs) instead of the plain grid of <see cref="PropertyGridPage"/>; the page is validated the same way.
    /// </summary>
    public class AdvancedPropertyGridPage : PropertyGridPage
    {
        public AdvancedPropertyGridPage()
        {
            PropertyGrid plain = ConfigurationPropertyGrid;
            AdvancedPropertyGrid grid = new AdvancedPropertyGrid();
            grid.Dock = plain.Dock;
            grid.Name = plain.Name;
            grid.TabIndex = plain.TabIndex;
            grid.Font = plain.Font;
            grid.SelectedObjectsChanged += delegate { ValidateSelectedObject(); };
            grid.PropertyValueChanged += delegate { ValidateSelectedObject(); };

            LayoutPanel.Controls.Remove(plain);
            plain.Dispose();
            LayoutPanel.Controls.Add(grid, 0, 1);
            ConfigurationPropertyGrid = grid;
        }
    }
}
