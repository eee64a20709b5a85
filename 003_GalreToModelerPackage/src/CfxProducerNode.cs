/*
 * Gives one producer of the model its node in the Visual Studio project tree, under
 * CfxProducersNode. The node maps the producer's state to its icon, its name checks and its
 * removal. It turns the commands on its menu into toggling the producer's Enabled flag, adding a
 * sub-producer, or calls into menus that the producer instance supplies through IDesignProducer.
 * Its default action opens a property grid on the producer instance, or first tries to create that
 * instance. GetService answers producer and project lookups itself and passes all other lookups to
 * the project's site.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Microsoft.VisualStudio;

using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Model;
using GalreTo.Model.Design;

using GalreTo.Modeler.Package.Utilities;
using GalreTo.Modeler.Package.Design;

namespace GalreTo.Modeler.Package
{
    [ComVisible(true)]
    [Guid("00000005-0011-0000-0000-000000c0def1")]
    public class CfxProducerNode : CfxPartBasedNode, IServiceProvider
    {
        /// <summary>
        /// Key under which LayoutOptions saves and restores the property dialog's layout in
        /// DoDefaultAction.
        /// </summary>
        internal const string SaveFormKey = "Producer";

        /// <summary>
        /// The display name comes from CfxProducersNode.GetProducerName, so it is made unique among
        /// the producers folder's current children before this node is added.
        /// </summary>
        public CfxProducerNode(CfxProducersNode producers, Producer producer)
            : base(producers, CfxProducersNode.GetProducerName(producers.ProjectNode, producer), producer, null)
        {
        }

        public override void F1Help()
        {
            // When ModelNode.Instance is set, help is shown for that object; otherwise the base
            // help applies.
            if (ModelNode.Instance != null)
            {
                this.ProjectNode.ShowHelp(ModelNode.Instance);
                return;
            }

            base.F1Help();
        }

        /// <summary>
        /// Lets the project prepare the producer and returns the same object; the cast throws if
        /// the node is not a Producer.
        /// </summary>
        protected override Node InitializeModelNode(Node node)
        {
            Producer producer = (Producer)node;
            ProjectNode.InitializeProducer(producer);
            return producer;
        }

        /// <summary>
        /// Removing the node from the project is allowed, but deleting it is not (CanDelete returns
        /// false).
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
        /// The tree node is removed first, then the producer is taken out of its project's
        /// Producers collection, but only if it is still attached to a project.
        /// </summary>
        public override void Remove()
        {
            base.Remove();

            if (this.ModelNode != null && this.ModelNode.Project != null)
            {
                this.ModelNode.Project.Producers.Remove(this.ModelNode);
            }
        }

        /// <summary>
        /// The base rules run first and their message wins. Then a name already used by another
        /// producer in the same project is rejected. A null result means the name is accepted.
        /// </summary>
        protected override string ValidateNewName(string name)
        {
            string result = base.ValidateNewName(name);
            if (result != null)
            {
                return result;
            }

            if (this.ModelNode.Project.Producers[name] != null)
            {
                return "There is already a producer named '" + name + "'.";
            }

            return null;
        }

        protected override string ModelNodeName
        {
            get
            {
                return this.ModelNode.Name;
            }
            set
            {
                this.ModelNode.Name = value;
            }
        }

        /// <summary>
        /// Reads the producer's own SortOrder, and falls back to the base value only while no model
        /// node is attached. The setter writes only the base value, so a set value is seen by the
        /// getter only when ModelNode is null.
        /// </summary>
        public override int SortOrder
        {
            get
            {
                if (this.ModelNode == null)
                {
                    return base.SortOrder;
                }

                return this.ModelNode.SortOrder;
            }

            internal set
            {
                base.SortOrder = value;
            }
        }

        public override Guid MenuCommandSet
        {
            get { return Constants.GuidPackageCmdSet; }
        }

        public override int MenuCommandId
        {
            get { return 276; }
        }

        /// <summary>
        /// Hides the base property with a typed view; the cast throws if the base model node is not
        /// a Producer.
        /// </summary>
        public new Producer ModelNode
        {
            [DebuggerStepThrough]
            get
            {
                return (Producer)base.ModelNode;
            }
        }

        /// <summary>
        /// True only when obj implements IDataErrorInfo and reports a non-empty Error. Null,
        /// non-implementing objects and any exception thrown while reading Error all give false.
        /// </summary>
        internal static bool IsInvalid(object obj)
        {
            try
            {
                IDataErrorInfo dataErrorInfo = obj as IDataErrorInfo;
                if (dataErrorInfo == null)
                {
                    return false;
                }

                return !string.IsNullOrEmpty(dataErrorInfo.Error);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The checks run in a fixed order: a disabled producer gets its icon even if it has no
        /// instance or has errors. After that a missing instance is checked, then a reported error,
        /// then the default icon.
        /// </summary>
        public override int ImageIndex
        {
            get
            {
                if (!this.ModelNode.Enabled)
                {
                    return 118;
                }
                if (this.ModelNode.Instance == null)
                {
                    return 13;
                }
                if (IsInvalid(this.ModelNode.Instance))
                {
                    return 121;
                }

                return 21;
            }
        }

        /// <summary>
        /// Tries the "name" attribute of the sub-producer's XML element first, then the short name
        /// taken from its "typeName" attribute, then "Unnamed". The result is made unique against
        /// the children of the project's producers folder.
        /// </summary>
        internal string GetSubProducerName(SubProducer subProducer)
        {
            string value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(subProducer.Element, "name", (string)null), true);
            if (string.IsNullOrEmpty(value))
            {
                value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(subProducer.Element, "typeName", (string)null), true);
                if (value != null)
                {
                    value = AssemblyUtilities.GetName(value);
                }
            }

            if (string.IsNullOrEmpty(value))
            {
                value = "Unnamed";
            }
            value = this.ProjectNode.ProducersNode.ChildNodes.GetUniqueName(value);
            return value;
        }

        /// <summary>
        /// A new dictionary is built on every call, so a design producer never shares context state
        /// between calls.
        /// </summary>
        private IDictionary<string, object> BuildProducerContext()
        {
            return new Dictionary<string, object>
            {
                { "Project", ProjectNode.Package.Project },
                { "ModelNode", this.ModelNode },
                { "CfxProducerNode", this }
            };
        }

        /// <summary>
        /// Menus are enumerated again on every call. Without an IDesignProducer instance, or when
        /// it returns null, the list is empty, so no command ids fall into the dynamic range.
        /// </summary>
        private List<IDesignProducerMenu> GetProducerMenus()
        {
            IDesignProducer designProducer = this.ModelNode.Instance as IDesignProducer;
            if (designProducer != null)
            {
                var menus = designProducer.EnumerateMenus(this,  BuildProducerContext());
                if (menus != null)
                {
                    return new List<IDesignProducerMenu>(menus);
                }
            }

            return new List<IDesignProducerMenu>();
        }

        public override CommandStatus QueryNodeCommandStatus(Guid commandSet, uint id, ref string newText)
        {
            if (commandSet == Constants.GuidPackageCmdSet)
            {
                switch (id)
                {
                    // The text is toggled to match the current state, and the command is reported
                    // as supported and enabled since this node executes it.
                    case PkgCmdIDList.cmdidProducerEnableDisable:
                        // The text is toggled to match the current state, and the command is
                        // reported as supported and enabled since this node executes it.
                        newText = this.ModelNode.Enabled ? "Disable" : "Enable";
                        return CommandStatus.Supported | CommandStatus.Enabled;
                }

                var menus = GetProducerMenus();

                // Producer menus take consecutive command ids starting at cmdidProducerVsProducer.
                // With 3 menus, base, base+1 and base+2 match, and base+1 maps to index 1; base+3
                // falls through to the base class.
                if (id >= PkgCmdIDList.cmdidProducerVsProducer && id < PkgCmdIDList.cmdidProducerVsProducer + menus.Count)
                {
                    int index = (int)id - PkgCmdIDList.cmdidProducerVsProducer;
                    newText = menus[index].Text;
                    // A menu without text shows the node's Id instead, so the item is never blank.
                    if (newText == null)
                    {
                        newText = this.Id.ToString();
                    }
                    CommandStatus status = CommandStatus.Supported;
                    if (menus[index].Enabled)
                    {
                        status |= CommandStatus.Enabled;
                    }
                    // A checked menu is reported as Latched, which shows it as toggled on.
                    if (menus[index].Checked)
                    {
                        status |= CommandStatus.Latched;
                    }
                    return status;
                }
            }
            return base.QueryNodeCommandStatus(commandSet, id, ref newText);
        }

        public override int ExecuteNodeCommand(Guid commandSet, uint cmdId, uint options)
        {
            if (commandSet == Constants.GuidPackageCmdSet)
            {
                switch (cmdId)
                {
                    // Adds a new sub-producer under this producer, through the same dialog helper
                    // the producers folder uses with a null parent.
                    case PkgCmdIDList.cmdidAddNewSubProducerToProducer:
                        NewProducer.AddNewProducer(ProjectNode, this.ModelNode);
                        return VSConstants.S_OK;

                    case PkgCmdIDList.cmdidProducerEnableDisable:
                        this.ModelNode.Enabled = !this.ModelNode.Enabled;
                        return VSConstants.S_OK;

                    default:
                        // The range check matches QueryNodeCommandStatus. An id can only be in
                        // range when the menus are non-empty, which requires the instance to be an
                        // IDesignProducer, so the cast below holds.
                        var menus = GetProducerMenus();

                        if (cmdId >= PkgCmdIDList.cmdidProducerVsProducer && cmdId < PkgCmdIDList.cmdidProducerVsProducer + menus.Count)
                        {
                            int index = (int)cmdId - PkgCmdIDList.cmdidProducerVsProducer;
                            // S_OK is returned only when the producer says it handled the menu;
                            // otherwise the command goes on to the base class.
                            if (((IDesignProducer)ModelNode.Instance).ExecuteMenu(this, BuildProducerContext(), index))
                            {
                                return VSConstants.S_OK;
                            }
                        }
                        break;
                }
            }
            return base.ExecuteNodeCommand(commandSet, cmdId, options);
        }

        /// <summary>
        /// With an instance, the producer is edited in a dialog that has only a Close button, and
        /// the edits are applied back afterwards. Without one, the only action is an attempt to
        /// create the instance.
        /// </summary>
        public override void DoDefaultAction()
        {
            if (this.ModelNode.Instance != null)
            {
                // The grid edits an augmented wrapper, not the instance itself;
                // ConfigureAugmentedProducer below copies the result back into the producer and
                // its child configuration element.
                object augmentedProducer = NewProducer.GetAugmentedProducer(this.ModelNode.Instance, ProjectNode.Package.Project);

                var form = AdvancedPropertyGridEditor.CreateForm(ProjectNode.Package.Project, augmentedProducer);
                form.ButtonOK.Visible = false;
                form.ButtonCancel.Text = "Close";
                LayoutOptions.Current.LoadForm(form, SaveFormKey);
                var i = augmentedProducer as INotifyPropertyChanged;
                if (i != null)
                {
                    // Refreshes the grid when a property changes, so values derived from other
                    // properties stay current while the dialog is open.
                    i.PropertyChanged += (sender, e) => form.Grid.Refresh();
                }
                form.Text = Name;

                ProjectNode.ShowDialog(form);

                LayoutOptions.Current.SaveForm(form, SaveFormKey);
                LayoutOptions.Current.SaveForm(form, SaveFormKey);

                NewProducer.ConfigureAugmentedProducer(augmentedProducer, this.ModelNode, this.ModelNode.GetChildConfigurationElement());
                return;
            }

            try
            {
                // A failure to create the instance is shown to the user with all nested exception
                // messages joined by new lines, and is not rethrown.
                this.ModelNode.GetNewInstance();
            }
            catch (Exception ex)
            {
                VsUtilities.ShowErrorMessageBox(this.ProjectNode.Site, GalreToRuntimeException.GetAllMessages(ex, Environment.NewLine));
            }
        }

        /// <summary>
        /// Producer and Project requests are answered from this node; any other type goes to the
        /// project's site.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType)
        {
            if (serviceType == typeof(Producer))
            {
                return this.ModelNode;
            }

            if (serviceType == typeof(GalreTo.Model.Project))
            {
                return this.ProjectNode.Package.Project;
            }

            return this.ProjectNode.Site.GetService(serviceType);
        }
    }
}
