/*
 * Lets the user pick which kind of model to import, or load a previously saved import
 * configuration, and stores the result on the wizard form for later pages. OnActivated fills the
 * list from ModelerSection.Current.ImporterDescriptors and clears any earlier choice and actions.
 * OnSelectedIndexChanged then keeps the description label, footer and buttons in step with the
 * selection. OnNext records the picked element and an "Importer:" action. The static AddLoadButton
 * and OnLoadButtonClicked helpers take any ListBoxPage. They read a .cfi or .xml file, infer its
 * engine, create its importer, look up the matching descriptor and store it with the file path.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using GalreTo.Model;
using GalreTo.Model.Import;
using GalreTo.Modeler.Configuration;
using GalreTo.Modeler.Design.Importers;
using GalreTo.Modeler.Utilities;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;

namespace GalreTo.Modeler.Design
{
	/// <summary>
	/// Represents the importer chooser page.
	/// </summary>
	public partial class ImporterWizardChoose : ListBoxPage
	{
		/// <summary>
		/// GalreTo Model Import file extension, including the starting dot: ".cfi".
		/// </summary>
		public const string CfiExt = ".cfi";

		/// <summary>
		/// GalreTo Model Import file filter for load/save dialogs.
		/// </summary>
		public const string CfiFilter = "Import Files (*.cfi)|*.cfi|Xml Files (*.xml)|*.xml|All Files (*.*)|*.*";

		/// <summary>
		/// Shows the selected descriptor's Description in layout row index 2 and is rewritten on
		/// every selection change.
		/// </summary>
		private Label _label;

		/// <summary>
		/// Initializes a new instance of the <see cref="ImporterWizardChoose"/> class.
		/// </summary>
		public ImporterWizardChoose()
		{
			InitializeComponent();
			
			this.HeaderLabel = "Choose an importer";
			this.ChoiceText.Text = "Choose the type of model to import:";

			// Makes each listed ImporterDescriptorElement appear by its DisplayName property.
			this.ChoiceListBox.DisplayMember = "DisplayName";

			// Three rows let the description label use row index 2; AddLoadButton then raises the
			// count to 4 and places its button at index 3.
			this.LayoutPanel.RowCount = 3;
			this.LayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20));

			_label = new Label();
			_label.AutoSize = true;
			_label.Name = "ChoiceDescription";

			this.LayoutPanel.Controls.Add(_label, 0, 2);

			Button button = AddLoadButton(this);

			button.Click += OnLoadButtonClick;
		}

		void OnLoadButtonClick(object sender, EventArgs e)
		{
			// A false result means the user cancelled or an error was already reported, so the
			// page stays where it is.
			if (!OnLoadButtonClicked(this))
				return;

			// The form now holds the loaded descriptor and source file, so the wizard moves
			// straight to the next page.
			SetCurrentPage(NextPage);
		}

		/// <summary>
		/// Adds one 36-pixel row and puts the button at column 0, row 3, so the page must already
		/// lay out rows 0 to 2. The caller wires Click, and Tag holds the page.
		/// </summary>
		public static Button AddLoadButton(ListBoxPage page)
		{
			if (page == null)
				throw new ArgumentNullException("page");

			page.LayoutPanel.RowCount++;
			page.LayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));

			Button button = new Button();
			button.Font = WizardForm.RegularFont;
			button.AutoSize = true;
			button.Tag = page;
			button.Text = "Load a previously saved configuration...";

			page.LayoutPanel.Controls.Add(button, 0, 3);
			return button;
		}

		/// <summary>
		/// Returns true only when the file parses, names an engine, yields an importer and maps to
		/// a descriptor. Each failure returns false, and page.Form must implement
		/// IImporterWizardForm or the cast throws.
		/// </summary>
		public static bool OnLoadButtonClicked(ListBoxPage page)
		{
			if (page == null)
				throw new ArgumentNullException("page");

			IImporterWizardForm form = (IImporterWizardForm)page.Form;

			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = CfiFilter;
			dialog.Multiselect = false;
			dialog.CheckFileExists = true;
			dialog.AutoUpgradeEnabled = true;
			dialog.CheckPathExists = true;
			dialog.DefaultExt = CfiExt;
			dialog.AddExtension = true;

			// Cancelling the dialog returns false without any message.
			if (dialog.ShowDialog(page)
				 != DialogResult.OK)
				return false;

			// decide DbEngine to use
			XmlDocument document = new XmlDocument();
			// With no resolver, Load does not fetch DTDs or external entities that the file refers
			// to.
			document.XmlResolver = null;
			try
			{
				document.Load(dialog.FileName);
			}
			catch (Exception ex)
			{
				// Unreadable or malformed XML is reported with the most relevant exception message
				// rather than thrown.
				FormUtilities.ShowError(page, "This file does not seem to be a valid import file:" + System.Environment.NewLine + GalreToRuntimeException.GetInterestingExceptionMessage(ex));
				return false;
			}

			// A null engine means the document carries nothing FromDocument recognises.
			DbEngine engine = DbEngine.FromDocument(document);
			if (engine == null)
			{
				FormUtilities.ShowError(page, "Cannot determine import engine from file '" + dialog.FileName + "'.");
				return false;
			}

			Importer importer;
			try
			{
				// Exceptions from creating the importer or finding its descriptor go to the shared
				// handler, and no page-specific message is shown.
				importer = engine.CreateImporter(document);
				form.ImporterDescriptorElement = ModelerSection.Current.GetImporterDescriptor(importer);
			}
			catch (Exception ex)
			{
				GalreTo.Runtime.Diagnostics.ExceptionHandler.HandleException(ex);
				return false;
			}

			// A lookup that returns null without throwing is reported separately here.
			if (form.ImporterDescriptorElement == null)
			{
				FormUtilities.ShowError(page, "Cannot determine import descriptor from file '" + dialog.FileName + "'.");
				return false;
			}

			// Matches the ".cfp" extension OnNext sets, so loading a file and picking from the
			// list leave the descriptor in the same state.
			form.ImporterDescriptorElement.Descriptor.PartsExtension = ".cfp";

			form.ConfigurationLoadedFrom = dialog.FileName;

			return true;
		}

		/// <summary>
		/// Casts the base form, so a page hosted by a form that is not an ImporterWizard throws
		/// InvalidCastException on access.
		/// </summary>
		public ImporterWizard Form
		{
			get
			{
				return (ImporterWizard)base.Form;
			}
		}

		/// <summary>
		/// Each activation rebuilds the list, resetting every element and attaching the form's
		/// project. It clears earlier actions and the stored element, so going back to this page
		/// starts a fresh choice.
		/// </summary>
		protected override void OnActivated()
		{
			// load descriptors, one at a time
			this.ChoiceListBox.Items.Clear();

			foreach (ImporterDescriptorElement element in ModelerSection.Current.ImporterDescriptors)
			{
				element.Reset();
				element.Descriptor.Project = this.Form.Project;
				this.ChoiceListBox.Items.Add(element);
			}

			ChoiceListBox.SelectedIndexChanged += OnSelectedIndexChanged;

			this.Form.ClearActions();
			this.Form.ImporterDescriptorElement = null;

			// Called directly so the label, footer and buttons match the freshly filled list
			// before the user clicks.
			OnSelectedIndexChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// With no selection, the label is empty, the footer is hidden and Next is off. An
		/// UnsupportedImporter shows the footer and disables Next. An UnresolvedImporter disables
		/// Next with the footer hidden.
		/// </summary>
		void OnSelectedIndexChanged(object sender, EventArgs e)
		{
			// update the description label
			ImporterDescriptorElement descriptorElement = (ImporterDescriptorElement)this.ChoiceListBox.SelectedItem;
			_label.Text = descriptorElement == null ? string.Empty : descriptorElement.Description;

			bool isUnsupported = descriptorElement != null && descriptorElement.Importer is UnsupportedImporter;
			bool isUnresolved = descriptorElement != null && descriptorElement.Importer is UnresolvedImporter;

			if (isUnsupported)
			{
				this.Form.FooterLabel.Text = "Not yet available." + System.Environment.NewLine + "Contact info@vendor.example.";
				this.Form.FooterLabel.Visible = true;
			}
			else
			{
				this.Form.FooterLabel.Text = "";
				this.Form.FooterLabel.Visible = false;
			}

			// update form buttons
			this.Form.NextButton.Enabled = this.ChoiceListBox.SelectedIndex >= 0 && !isUnsupported && !isUnresolved;
			// Finish is never available from this page.
			this.Form.FinishButton.Enabled = false;
		}

		/// <summary>
		/// Called when the "Next" button is clicked.
		/// </summary>
		protected override void OnNext()
		{
			// Next is enabled only when SelectedIndex is at least 0, so the item is expected to be
			// non-null here.
			ImporterDescriptorElement element = (ImporterDescriptorElement)this.ChoiceListBox.SelectedItem;

			this.Form.AddAction(new WizardAction("RIDImporter", "Configuration", "Importer: " + element.DisplayName));

			// keep the element for next pages
			this.Form.ImporterDescriptorElement = element;
			this.Form.ImporterDescriptorElement.Descriptor.PartsExtension = ".cfp";
		}
	}
}
