using System.Drawing;
using System.Windows.Forms;
using GalreTo.Runtime.Design;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// A wizard page that asks to choose one item of a list: a text (row 0) over the list
    /// (row 1) in a table layout that derived pages extend with more rows.
    /// </summary>
    public class ListBoxPage : WizardPage
    {
        public ListBoxPage()
        {
            LayoutPanel = new TableLayoutPanel();
            LayoutPanel.Dock = DockStyle.Fill;
            LayoutPanel.ColumnCount = 1;
            LayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            LayoutPanel.RowCount = 2;
            LayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 24));
            LayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100));

            ChoiceText = new Label();
            ChoiceText.AutoSize = true;
            ChoiceText.Font = WizardForm.RegularFont;
            ChoiceText.Name = "ChoiceText";

            ChoiceListBox = new ListBox();
            ChoiceListBox.Dock = DockStyle.Fill;
            ChoiceListBox.Font = WizardForm.RegularFont;
            ChoiceListBox.IntegralHeight = false;
            ChoiceListBox.Name = "ChoiceListBox";

            LayoutPanel.Controls.Add(ChoiceText, 0, 0);
            LayoutPanel.Controls.Add(ChoiceListBox, 0, 1);
            Controls.Add(LayoutPanel);
        }

        public TableLayoutPanel LayoutPanel { get; private set; }

        public Label ChoiceText { get; private set; }

        public ListBox ChoiceListBox { get; private set; }
    }
}
