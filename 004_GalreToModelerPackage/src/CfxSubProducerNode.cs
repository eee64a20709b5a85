/*
 * Represents one SubProducer as a node in the project tree. The node's image shows whether the
 * sub-producer is disabled, has no instance yet, or has an invalid instance. The default action
 * either opens a property grid on an augmented copy of the producer and writes changes back only
 * on OK, or tries to create the missing instance. Removing the node also detaches the sub-producer
 * from its parent's SubProducers list.
 */
using Microsoft.VisualStudio.Shell;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Modeler.Package.Design;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Design;
using GalreTo.Model.Design;
using PropertyGridEditor = GalreTo.Model.Design.AdvancedPropertyGridEditor;
using PropertyGridForm = GalreTo.Model.Design.AdvancedPropertyGridEditorForm;

namespace GalreTo.Modeler.Package
{
	[Guid("00000005-0018-0000-0000-000000c0def1")]
	[ComVisible(true)]
	public class CfxSubProducerNode : CfxNode
	{
		public CfxSubProducerNode(CfxProducerNode producer, SubProducer subProducer) :
			base(producer, producer.GetSubProducerName(subProducer), null)
		{
			SubProducer = subProducer;
			// The SubProducer is stored first because InitializeProducer receives it through the
			// property.
			ProjectNode.InitializeProducer(SubProducer);
		}

        public override void F1Help()
        {
            // Help goes to the producer instance when one exists, otherwise to the node's default
            // help.
            if (SubProducer != null && SubProducer.Instance != null)
                ProjectNode.ShowHelp(SubProducer.Instance);
            else
                base.F1Help();
        }

        public override Guid MenuCommandSet
		{
			get
			{
				return Constants.GuidPackageCmdSet;
			}
		}

		public override int MenuCommandId
		{
			get
			{
				return 285;
			}
		}

		/// <summary>
		/// Removal is allowed but deletion is refused for this node.
		/// </summary>
		public override bool CanRemove(bool allowUi)
		{
			return true;
		}

        public override bool CanDelete(bool allowUi)
        {
            return false;
        }

        /// <summary>
        /// Removes only the tree node and leaves the model alone, unlike Remove, which also takes
        /// the sub-producer out of its parent.
        /// </summary>
        internal void BaseRemove()
        {
            base.Remove();
        }

        public override void Remove()
        {
            BaseRemove();
            // When the sub-producer has no parent, only the tree node is removed.
            if (SubProducer != null && SubProducer.Parent != null)
            {
                SubProducer.Parent.SubProducers.Remove(SubProducer);
            }
        }

		public override object Browser
		{
			get
			{
				return SubProducer;
			}
		}

		public SubProducer SubProducer
		{
			get;
			private set;
		}

		public override int ImageIndex
		{
			get
			{
				// The checks run in priority order: a disabled sub-producer shows 120 even if it
				// has no instance, then a missing instance shows 13, an invalid instance 122, and
				// otherwise 119.
				if (!SubProducer.Enabled)
				{
					return 120;
				}

				if (SubProducer.Instance == null)
				{
					return 13;
				}

                if (CfxProducerNode.IsInvalid(SubProducer.Instance))
                {
                    return 122;
                }

				return 119;
			}
		}

		public override void DoDefaultAction()
		{
			if (SubProducer.Instance != null)
			{
				// Editing happens on the augmented object; the sub-producer changes only after
				// ConfigureAugmentedProducer runs on an OK result.
				Object augmentedProducer = NewProducer.GetAugmentedProducer(SubProducer.Instance, ProjectNode.Package.Project);

				PropertyGridForm form = PropertyGridEditor.CreateForm(ProjectNode.Package.Project, augmentedProducer);
				form.ButtonOK.Visible = false;
				form.ButtonCancel.Text = "Close";

				// The form's layout is loaded and saved under the "Producer" key around the
				// dialog.
				LayoutOptions.Current.LoadForm(form, "Producer");

				INotifyPropertyChanged notifyChanged = augmentedProducer as INotifyPropertyChanged;
				if (notifyChanged != null)
				{
					// Refreshes the grid whenever the augmented object raises PropertyChanged, so
					// values derived from an edit stay current.
					notifyChanged.PropertyChanged += (sender, e) => form.Grid.Refresh();
				}

				form.Text = base.Name;
				DialogResult result = ProjectNode.ShowDialog(form);

				LayoutOptions.Current.SaveForm(form, "Producer");

				if (result == DialogResult.OK)
				{
					NewProducer.ConfigureAugmentedProducer(augmentedProducer, SubProducer, SubProducer.Element);
				}
			}
			else
			{
				try
				{
					// With no instance yet, the action tries to create one; any failure is shown
					// as a message box with all exception messages joined by newlines.
					SubProducer.GetNewInstance();
				}
				catch (Exception ex)
				{
					VsUtilities.ShowErrorMessageBox(ProjectNode.Site, CodeFluentRuntimeException.GetAllMessages(ex, Environment.NewLine));
				}
			}
		}
	}
}
