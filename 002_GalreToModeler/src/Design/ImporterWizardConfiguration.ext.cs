/*
 * Shows the chosen importer's descriptor in a property grid and, on Next, turns its settings into
 * wizard actions summarising the import. It depends on an earlier page having stored an
 * ImporterDescriptorElement on the ImporterWizard form.
 */
using System.ComponentModel;
using System.Windows.Forms;
using GalreTo.Model;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Design;
using GalreTo.Model.Import;
using GalreTo.Modeler.Configuration;
using GalreTo.Modeler.Design.Importers;
using GalreTo.Modeler.Utilities;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;

namespace GalreTo.Modeler.Design
{
	/// <summary>
	/// Represents the importer configuration page.
	/// </summary>
	public partial class ImporterWizardConfiguration : AdvancedPropertyGridPage
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ImporterWizardConfiguration"/> class.
		/// </summary>
		public ImporterWizardConfiguration()
		{
			InitializeComponent();

			this.HeaderLabel = "Importer Configuration";
		}

		protected override void OnActivated()
		{
			base.OnActivated();

			// A null element here, when no earlier page stored one, makes the next line throw
			// NullReferenceException.
			ImporterDescriptorElement element = ((ImporterWizard)base.Form).ImporterDescriptorElement;

			this.ConfigurationPropertyGrid.SelectedObject = element.Descriptor;
		}

		protected override void OnButtonsUpdated()
		{
			base.OnButtonsUpdated();

			// Runs after the base sets the buttons, so Finish stays disabled whenever they are
			// refreshed.
			this.Form.FinishButton.Enabled = false;
		}

		protected override void OnNext()
		{
			ImporterDescriptorElement descriptorElement = ((ImporterWizard)base.Form).ImporterDescriptorElement;

			// display which database/connection string to be imported
			WizardAction action;

			ImporterDescriptor descriptor = descriptorElement.Descriptor;
			// Only properties marked with the M3 model level become actions, each with the id "ID"
			// plus the property name. A null value concatenates as empty text.
			foreach (PropertyDescriptor pd in TypeDescriptor.GetProperties(descriptor, new System.Attribute[] { new ModelLevelAttribute(GalreTo.Model.Common.Design.ModelLevel.M3) }))
			{
				action = new WizardAction("ID" + pd.Name, "Configuration", pd.DisplayName + ": " + pd.GetValue(descriptorElement.Descriptor));
				this.Form.AddAction(action);
			}

			// When a target part is null, the action shows the label with nothing after it.
			this.Form.AddAction(new WizardAction("IDTargetPart", "Configuration", "Target Part: " + (descriptorElement.Descriptor.TargetPart == null ? null : descriptorElement.Descriptor.TargetPart.AbsoluteFilePath)));
			this.Form.AddAction(new WizardAction("IDInstancesTargetPart", "Configuration", "Instances Target Part: " + (descriptorElement.Descriptor.InstancesTargetPart == null ? null : descriptorElement.Descriptor.InstancesTargetPart.AbsoluteFilePath)));
			this.Form.AddAction(new WizardAction("IDInstancesTargetPartSaveFree", "Configuration", "Instances Target Part Save Free: " + descriptorElement.Descriptor.InstancesTargetPartSaveFree));
			this.Form.AddAction(new WizardAction("IDDefaultNamespace", "Configuration", "Default Namespace: " + descriptorElement.Descriptor.DefaultNamespace));
			this.Form.AddAction(new WizardAction("IDProjectSaveOptions", "Configuration", "Project Save Options: " + descriptorElement.Descriptor.ProjectSaveOptions));

			// The base handling runs only after every configuration action has been added.
			base.OnNext();
		}
	}
}
