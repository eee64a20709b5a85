/*
 * Node for one SubProducer under a producer node. It keeps the SubProducer in a property and hands
 * it to the property browser, instead of wrapping a model part. The constructor takes the display
 * name from the parent producer and has the project initialize the sub-producer. Remove detaches
 * the node and takes the sub-producer out of its parent's collection, while Delete is refused. The
 * default action either edits the producer instance in a property grid dialog or tries to create
 * the instance, and shows any error.
 */
#region Imports

using System;
using System.Collections.Generic;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Shell;
using System.Runtime.InteropServices;
using GalreTo.Model.Design;
using GalreTo.Model;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Package.Utilities;

using SR = GalreTo.Modeler.Package.Resources.Strings;
using GalreTo.Model.Packaging;
using System.Windows.Forms;
using System.ComponentModel;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Design;
using GalreTo.Modeler.Package.Design;
using NewProducer = GalreTo.Modeler.Package.Design.NewProducer;

#endregion

namespace GalreTo.Modeler.Package
{
    [Guid("00000005-0018-0000-0000-000000c0def1")]
    [ComVisible(true)]
    public class CfxSubProducerNode : CfxNode
    {
        /// <summary>
        /// The display name comes from the parent producer's GetSubProducerName.
        /// </summary>
        public CfxSubProducerNode(CfxProducerNode producer, SubProducer subProducer)
            : base(producer, producer.GetSubProducerName(subProducer), null)
        {
            // Assigned first, because the next line reads the sub-producer back through this
            // property.
            this.SubProducer = subProducer;
            this.ProjectNode.InitializeProducer(this.SubProducer);
        }

        /// <summary>
        /// Help for the producer instance when one exists; otherwise the base help.
        /// </summary>
        public override void F1Help()
        {
            if (this.SubProducer != null && this.SubProducer.Instance != null)
            {
                this.ProjectNode.ShowHelp(this.SubProducer.Instance);
                return;
            }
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

        public override Boolean CanRemove(Boolean allowUi)
        {
            return true;
        }

        public override Boolean CanDelete(Boolean allowUi) 
        {
			return false;
		}

        /// <summary>
        /// Removes only the tree node and leaves the SubProducer in its parent's collection; Remove
        /// below adds that model removal.
        /// </summary>
        internal void BaseRemove()
        {
            base.Remove();
        }

        public override void Remove()
        {
            this.BaseRemove();

            // A sub-producer with no parent only loses its node.
            if (this.SubProducer != null && this.SubProducer.Parent != null)
            {
                this.SubProducer.Parent.SubProducers.Remove(this.SubProducer);
            }
        }

        public override Object Browser
        {
            get
            {
                return this.SubProducer;
            }
        }

        public SubProducer SubProducer
        {
            get;
            private set;
        }

        /// <summary>
        /// The checks run in order, so the first match wins. A disabled sub-producer always shows
        /// 120, even with no instance; next, a missing instance shows 13, an invalid one 122, and
        /// anything else 119.
        /// </summary>
        public override Int32 ImageIndex
        {
            get
            {
                if (this.SubProducer.Enabled == false)
                    return 120;

                if (this.SubProducer.Instance == null)
                    return 13;

                if (CfxProducerNode.IsInvalid(this.SubProducer.Instance) == true)
                    return 122;

                return 119;
            }
        }

        public override void DoDefaultAction()
        {
            if (this.SubProducer.Instance != null)
            {
                // The dialog edits an augmented producer object, not the instance itself, and its
                // settings are applied back only on OK.
                Object producer = NewProducer.GetAugmentedProducer(this.SubProducer.Instance, this.ProjectNode.Package.Project);

                AdvancedPropertyGridEditorForm form = AdvancedPropertyGridEditor.CreateForm(this.ProjectNode.Package.Project, producer);
                form.ButtonOK.Visible = false;
                form.ButtonCancel.Text = "Close";
                // Form layout is loaded and saved under the key "Producer", around the modal
                // dialog.
                LayoutOptions.Current.LoadForm(form, "Producer");

                INotifyPropertyChanged npc = producer as INotifyPropertyChanged;
                if (npc != null)
                {
                    // Refreshes the grid whenever the edited producer raises PropertyChanged, so
                    // values changed in code show up in the dialog.
                    npc.PropertyChanged += delegate(Object sender, PropertyChangedEventArgs e)
                        {
                            form.Grid.Refresh();
                        };
                }

                form.Text = this.Name;
                DialogResult result = this.ProjectNode.ShowDialog(form);
                LayoutOptions.Current.SaveForm(form, "Producer");

                if (result == DialogResult.OK)
                {
                    // Writes the edited values back into the SubProducer and its Element.
                    NewProducer.ConfigureAugmentedProducer(producer, this.SubProducer, this.SubProducer.Element);
                }
            }
            else
            {
                try
                {
                    // With no instance, the action only tries to create one. The returned value is
                    // discarded, and any failure is shown in a message box with all nested
                    // messages joined by new lines.
                    this.SubProducer.GetNewInstance();
                }
                catch (Exception e)
                {
                    VsUtilities.ShowErrorMessageBox(this.ProjectNode.Site, GalreToRuntimeException.GetAllMessages(e, Environment.NewLine));
                }
            }
        }
    }
}
