/*
 * Wizard page where the user picks which kind of model to import from the importer descriptors
 * configured in ModelerSection.Current. Each activation rebuilds the list, resets every
 * descriptor, and clears the owning ImportStarterWizard's recorded actions and chosen descriptor.
 * Selection changes drive the description label, the footer notice and the Next button. OnNext is
 * the only place that commits a choice: it records a WizardAction and hands the descriptor to the
 * form. Double-clicking an entry and the load button both skip straight to the next page.
 */
using System;
using WinForms = System.Windows.Forms;
using GalreTo.Runtime.Design;
using GalreTo.Modeler.Configuration;
using GalreTo.Modeler.Design.Importers;
using GalreTo.Modeler.Design;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Modeler.Package.Design
{
    /// <summary>
    /// ImportStarterWizardImporterPage
    /// </summary>
    public partial class ImportStarterWizardImporterPage : ListBoxPage
    {
        #region var...

        private WinForms.Label _label;

        #endregion

        #region init...

        public ImportStarterWizardImporterPage()
        {
            this.InitializeComponent();

            this.HeaderLabel = "Choose an importer";
            this.ChoiceText.Text = "Choose the type of model to import:";
            this.ChoiceListBox.DisplayMember = "DisplayName";
            this.ChoiceListBox.DoubleClick += new EventHandler(this.OnChoiceListBoxDoubleClick);

            // Grows the layout panel to three rows (the new one 20 pixels high) and then to four
            // (the new one 36 pixels high); the description label is placed in the third row,
            // index 2.
            this.LayoutPanel.RowCount = 3;
            this.LayoutPanel.RowStyles.Add(new WinForms.RowStyle(WinForms.SizeType.Absolute, 20F));

            this.LayoutPanel.RowCount = 4;
            this.LayoutPanel.RowStyles.Add(new WinForms.RowStyle(WinForms.SizeType.Absolute, 36F));

            this._label = new WinForms.Label();
            _label.Font = WizardForm.RegularFont;
            _label.AutoSize = true;
            _label.Name = "ChoiceDescription";

            this.LayoutPanel.Controls.Add(_label, 0, 2);

            // The load button comes from shared ImporterWizardChoose code; its click handler below
            // advances only when that code's handler returns true.
            WinForms.Button loadButton = ImporterWizardChoose.AddLoadButton(this);
            loadButton.Click += new EventHandler(this.OnLoadButtonClick);
        }

        private void OnChoiceListBoxDoubleClick(object sender, EventArgs e)
        {
            ImporterDescriptorElement importerDescriptor = (ImporterDescriptorElement)this.ChoiceListBox.SelectedItem;
            // Same rules that disable Next in OnSelectedIndexChanged, so a double-click cannot
            // move forward past an empty, unsupported or unresolved choice.
            if (importerDescriptor == null || importerDescriptor.Importer is UnsupportedImporter || importerDescriptor.Importer is UnresolvedImporter)
                return;

            // OnNext must run before the page switch so the form already holds the chosen
            // descriptor when the next page shows.
            this.OnNext();
            this.SetCurrentPage(this.NextPage);
        }

        private void OnLoadButtonClick(Object sender, EventArgs e)
        {
            // When this returns false the page stays where it is; on success the page advances
            // without calling OnNext here.
            if (!ImporterWizardChoose.OnLoadButtonClicked(this))
                return;

            this.SetCurrentPage(this.NextPage);
       }

        #endregion

        #region properties...

        /// <summary>
        /// Hides the base Form with a typed view; the cast throws if the page is hosted by any
        /// other form type.
        /// </summary>
        public new ImportStarterWizard Form
        {
            get { return (ImportStarterWizard)base.Form; }
        }

        #endregion

        #region methods...

        protected override void OnButtonsUpdated()
        {
            base.OnButtonsUpdated();
            // Reapplies this page's Next/Finish rules after the base has updated the buttons.
            this.OnSelectedIndexChanged(this, EventArgs.Empty);
        }

        protected override void OnActivated()
        {
            this.ChoiceListBox.Items.Clear();
            foreach (ImporterDescriptorElement importerDescriptor in ModelerSection.Current.ImporterDescriptors)
            {
                importerDescriptor.Reset();
                this.ChoiceListBox.Items.Add(importerDescriptor);
            }

            this.ChoiceListBox.SelectedIndexChanged += new EventHandler(this.OnSelectedIndexChanged);

            // Discards whatever an earlier pass through this page recorded, so coming back and
            // choosing again starts clean.
            this.Form.ClearActions();
            this.Form.ImporterDescriptorElement = null;

            // The list was just refilled with nothing selected, so this call empties the label,
            // hides the footer and disables Next.
            this.OnSelectedIndexChanged(this, EventArgs.Empty);
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            ImporterDescriptorElement importerDescriptorElement = (ImporterDescriptorElement)this.ChoiceListBox.SelectedItem;
            _label.Text = (importerDescriptorElement != null) ? importerDescriptorElement.Description : string.Empty;

            bool unsupported = (importerDescriptorElement != null) && (importerDescriptorElement.Importer is UnsupportedImporter);
            bool unresolved = (importerDescriptorElement != null) && (importerDescriptorElement.Importer is UnresolvedImporter);

            if (unsupported)
            {
                this.Form.FooterLabel.Text = "Not yet available." + Environment.NewLine + "Contact support@vendor.example.";
                this.Form.FooterLabel.Visible = true;
            }
            else
            {
                this.Form.FooterLabel.Text = "";
                this.Form.FooterLabel.Visible = false;
            }
            // Next is enabled only for a selected importer that is neither unsupported nor
            // unresolved; Finish is never enabled on this page.
            this.Form.NextButton.Enabled = (importerDescriptorElement != null) && !unsupported && !unresolved;
            this.Form.FinishButton.Enabled = false;
        }

        protected override void OnNext()
        {
            ImporterDescriptorElement importerDescriptorElement = (ImporterDescriptorElement)this.ChoiceListBox.SelectedItem;
            // Precondition: an item is selected, which both callers guarantee; a null selection
            // would throw here.
            this.Form.AddAction(new WizardAction("RIDImporter", "Configuration", "Importer: " + importerDescriptorElement.DisplayName));
            this.Form.ImporterDescriptorElement = importerDescriptorElement;
            // Forces the parts file extension of the chosen descriptor to ".cfp" before later
            // pages use it.
            this.Form.ImporterDescriptorElement.Descriptor.PartsExtension = ".cfp";
        }

        #endregion
    }
}
