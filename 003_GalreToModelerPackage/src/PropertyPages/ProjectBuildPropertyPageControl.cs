/*
 * Shows and edits a project's build settings for the page's first project configuration: three
 * instance checkboxes, plus producer and aspect lists with a read-only "enabled by model" column
 * and a clickable "enabled for this configuration" column. OnPageConfigurationChanged clears
 * _updateConfig, reloads both lists from ProjectNode, and then either disables everything or
 * copies the configuration's flags into the checkboxes before setting _updateConfig again. Every
 * edit handler returns at once while _updateConfig is false, so loading never writes back into the
 * configuration. An accepted edit marks the page Dirty and writes the new value to
 * Page.FirstProjectConfiguration; a producer click also cascades to its sub-producer rows.
 */
using GalreTo.Model;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime;
using GalreTo.Modeler.Design;
using GalreTo.Modeler.Package.Utilities;
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GalreTo.Modeler.Package.PropertyPages
{
    public class ProjectBuildPropertyPageControl : BasePropertyPageControl
    {
        private Label labelGeneral;
        private CheckBox checkBoxProduceInstances;
        private CheckBox checkBoxSaveInstances;
        private Label labelProducersLine;
        private Label labelProducers;
        private ListView listViewProducers;
        private ColumnHeader columnProducerName;
        private Label label1;
        private Label labelAspects;
        private ListView listViewAspects;
        private ColumnHeader columnAspectName;
        private Label labelGeneralLine;
        private ColumnHeader columnEnabledByModel;
        private ColumnHeader columnEnableByConfig;
        private ColumnHeader columnAspectEnabledByModel;
        private ColumnHeader columnAspectEnableByConfig;
        /// <summary>
        /// Both extenders use checkbox column index 1 for the model value and index 2 for the
        /// per-configuration value; those indexes must match the SetCheckState and GetCheckState
        /// calls below.
        /// </summary>
        private ListViewExtender _producersExtender;
        private ListViewExtender _aspectsExtender;
        private CheckBox checkBoxSaveBlobInstances;
        /// <summary>
        /// Gate for every edit handler; it is true only after a load has finished with a single
        /// configuration present.
        /// </summary>
        private bool _updateConfig;

        public ProjectBuildPropertyPageControl()
        {
            InitializeComponent();

            _producersExtender = new ListViewExtender(listViewProducers);

            // Column 1 gets no Click handler, so the model value can only be displayed here, never
            // toggled.
            ListViewCheckBoxColumn checkBoxColumn = new ListViewCheckBoxColumn(1);
            _producersExtender.AddColumn(checkBoxColumn);

            checkBoxColumn = new ListViewCheckBoxColumn(2);
            // Both lists send column 2 clicks to the same handler, which finds the column index
            // from the sender.
            checkBoxColumn.Click += OnEnabledByConfigClick;
            _producersExtender.AddColumn(checkBoxColumn);

            _aspectsExtender = new ListViewExtender(listViewAspects);

            checkBoxColumn = new ListViewCheckBoxColumn(1);
            _aspectsExtender.AddColumn(checkBoxColumn);

            checkBoxColumn = new ListViewCheckBoxColumn(2);
            checkBoxColumn.Click += OnEnabledByConfigClick;
            _aspectsExtender.AddColumn(checkBoxColumn);
        }

        private void InitializeComponent()
        {
            this.labelGeneral = new System.Windows.Forms.Label();
            this.labelGeneralLine = new System.Windows.Forms.Label();
            this.checkBoxProduceInstances = new System.Windows.Forms.CheckBox();
            this.checkBoxSaveInstances = new System.Windows.Forms.CheckBox();
            this.labelProducersLine = new System.Windows.Forms.Label();
            this.labelProducers = new System.Windows.Forms.Label();
            this.listViewProducers = new System.Windows.Forms.ListView();
            this.columnProducerName = new System.Windows.Forms.ColumnHeader();
            this.columnEnabledByModel = new System.Windows.Forms.ColumnHeader();
            this.columnEnableByConfig = new System.Windows.Forms.ColumnHeader();
            this.label1 = new System.Windows.Forms.Label();
            this.labelAspects = new System.Windows.Forms.Label();
            this.listViewAspects = new System.Windows.Forms.ListView();
            this.columnAspectName = new System.Windows.Forms.ColumnHeader();
            this.columnAspectEnabledByModel = new System.Windows.Forms.ColumnHeader();
            this.columnAspectEnableByConfig = new System.Windows.Forms.ColumnHeader();
            this.checkBoxSaveBlobInstances = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // labelGeneral
            // 
            this.labelGeneral.AutoSize = true;
            this.labelGeneral.Location = new System.Drawing.Point(3, 0);
            this.labelGeneral.Name = "labelGeneral";
            this.labelGeneral.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.labelGeneral.Size = new System.Drawing.Size(44, 13);
            this.labelGeneral.TabIndex = 0;
            this.labelGeneral.Text = "General";
            // 
            // labelGeneralLine
            // 
            this.labelGeneralLine.BackColor = System.Drawing.SystemColors.ControlDark;
            this.labelGeneralLine.Location = new System.Drawing.Point(53, 7);
            this.labelGeneralLine.Name = "labelGeneralLine";
            this.labelGeneralLine.Size = new System.Drawing.Size(500, 1);
            this.labelGeneralLine.TabIndex = 1;
            this.labelGeneralLine.Text = "label2";
            // 
            // checkBoxProduceInstances
            // 
            this.checkBoxProduceInstances.AutoSize = true;
            this.checkBoxProduceInstances.Location = new System.Drawing.Point(20, 26);
            this.checkBoxProduceInstances.Name = "checkBoxProduceInstances";
            this.checkBoxProduceInstances.Size = new System.Drawing.Size(115, 17);
            this.checkBoxProduceInstances.TabIndex = 2;
            this.checkBoxProduceInstances.Text = "Produce Instances";
            this.checkBoxProduceInstances.UseVisualStyleBackColor = true;
            this.checkBoxProduceInstances.CheckedChanged += new System.EventHandler(this.checkBoxProduceInstances_CheckedChanged);
            // 
            // checkBoxSaveInstances
            // 
            this.checkBoxSaveInstances.AutoSize = true;
            this.checkBoxSaveInstances.Location = new System.Drawing.Point(20, 49);
            this.checkBoxSaveInstances.Name = "checkBoxSaveInstances";
            this.checkBoxSaveInstances.Size = new System.Drawing.Size(100, 17);
            this.checkBoxSaveInstances.TabIndex = 3;
            this.checkBoxSaveInstances.Text = "Save Instances";
            this.checkBoxSaveInstances.UseVisualStyleBackColor = true;
            this.checkBoxSaveInstances.CheckedChanged += new System.EventHandler(this.checkBoxSaveInstances_CheckedChanged);
            // 
            // labelProducersLine
            // 
            this.labelProducersLine.BackColor = System.Drawing.SystemColors.ControlDark;
            this.labelProducersLine.Location = new System.Drawing.Point(64, 84);
            this.labelProducersLine.Name = "labelProducersLine";
            this.labelProducersLine.Size = new System.Drawing.Size(490, 1);
            this.labelProducersLine.TabIndex = 6;
            this.labelProducersLine.Text = "label2";
            // 
            // labelProducers
            // 
            this.labelProducers.AutoSize = true;
            this.labelProducers.Location = new System.Drawing.Point(3, 77);
            this.labelProducers.Name = "labelProducers";
            this.labelProducers.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.labelProducers.Size = new System.Drawing.Size(55, 13);
            this.labelProducers.TabIndex = 5;
            this.labelProducers.Text = "Producers";
            // 
            // listViewProducers
            // 
            this.listViewProducers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnProducerName,
            this.columnEnabledByModel,
            this.columnEnableByConfig});
            this.listViewProducers.FullRowSelect = true;
            this.listViewProducers.Location = new System.Drawing.Point(20, 103);
            this.listViewProducers.Name = "listViewProducers";
            this.listViewProducers.Size = new System.Drawing.Size(515, 153);
            this.listViewProducers.TabIndex = 7;
            this.listViewProducers.UseCompatibleStateImageBehavior = false;
            this.listViewProducers.View = System.Windows.Forms.View.Details;
            // 
            // columnProducerName
            // 
            this.columnProducerName.Text = "Producer Name";
            this.columnProducerName.Width = 198;
            // 
            // columnEnabledByModel
            // 
            this.columnEnabledByModel.Text = "Enabled by model";
            this.columnEnabledByModel.Width = 112;
            // 
            // columnEnableByConfig
            // 
            this.columnEnableByConfig.Text = "Enable for this configuration";
            this.columnEnableByConfig.Width = 176;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.SystemColors.ControlDark;
            this.label1.Location = new System.Drawing.Point(54, 276);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(500, 1);
            this.label1.TabIndex = 9;
            this.label1.Text = "label2";
            this.label1.Visible = false;
            // 
            // labelAspects
            // 
            this.labelAspects.AutoSize = true;
            this.labelAspects.Location = new System.Drawing.Point(3, 268);
            this.labelAspects.Name = "labelAspects";
            this.labelAspects.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.labelAspects.Size = new System.Drawing.Size(45, 13);
            this.labelAspects.TabIndex = 8;
            this.labelAspects.Text = "Aspects";
            this.labelAspects.Visible = false;
            // 
            // listViewAspects
            // 
            this.listViewAspects.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnAspectName,
            this.columnAspectEnabledByModel,
            this.columnAspectEnableByConfig});
            this.listViewAspects.FullRowSelect = true;
            this.listViewAspects.Location = new System.Drawing.Point(20, 295);
            this.listViewAspects.Name = "listViewAspects";
            this.listViewAspects.Size = new System.Drawing.Size(515, 153);
            this.listViewAspects.TabIndex = 10;
            this.listViewAspects.UseCompatibleStateImageBehavior = false;
            this.listViewAspects.View = System.Windows.Forms.View.Details;
            this.listViewAspects.Visible = false;
            // 
            // columnAspectName
            // 
            this.columnAspectName.Text = "Aspect Name";
            this.columnAspectName.Width = 198;
            // 
            // columnAspectEnabledByModel
            // 
            this.columnAspectEnabledByModel.Text = "Enabled by model";
            this.columnAspectEnabledByModel.Width = 112;
            // 
            // columnAspectEnableByConfig
            // 
            this.columnAspectEnableByConfig.Text = "Enable for this configuration";
            this.columnAspectEnableByConfig.Width = 176;
            // 
            // checkBoxSaveBlobInstances
            // 
            this.checkBoxSaveBlobInstances.AutoSize = true;
            this.checkBoxSaveBlobInstances.Location = new System.Drawing.Point(140, 49);
            this.checkBoxSaveBlobInstances.Name = "checkBoxSaveBlobInstances";
            this.checkBoxSaveBlobInstances.Size = new System.Drawing.Size(124, 17);
            this.checkBoxSaveBlobInstances.TabIndex = 4;
            this.checkBoxSaveBlobInstances.Text = "Save Blob Instances";
            this.checkBoxSaveBlobInstances.UseVisualStyleBackColor = true;
            this.checkBoxSaveBlobInstances.CheckedChanged += new System.EventHandler(this.checkBoxSaveBlobInstances_CheckedChanged);
            // 
            // ProjectBuildPropertyPageControl
            // 
            this.Controls.Add(this.checkBoxSaveBlobInstances);
            this.Controls.Add(this.listViewAspects);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.labelAspects);
            this.Controls.Add(this.listViewProducers);
            this.Controls.Add(this.labelProducersLine);
            this.Controls.Add(this.labelProducers);
            this.Controls.Add(this.checkBoxSaveInstances);
            this.Controls.Add(this.checkBoxProduceInstances);
            this.Controls.Add(this.labelGeneralLine);
            this.Controls.Add(this.labelGeneral);
            this.Name = "ProjectBuildPropertyPageControl";
            this.Size = new System.Drawing.Size(569, 465);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Builds one producer row per producer or sub-producer node, tagging each row with its
        /// model object so SetEnabled and the linked-item lookups can find it later. Nodes of any
        /// other type get no row.
        /// </summary>
        private void LoadProducers(CfxProjectNode project, bool disable)
        {
            listViewProducers.Items.Clear();
            // The list is cleared before the null check, so a missing project or producers node
            // leaves the list empty rather than stale.
            if (project == null || project.ProducersNode == null)
                return;
            foreach (CfxNode node in project.ProducersNode.AllChildNodes)
            {
                string name = null;
                bool configValue = false;
                bool modelValue = false;
                object value = null;
                CfxProducerNode producerNode = node as CfxProducerNode;
                if (producerNode != null)
                {
                    name = producerNode.Name;
                    modelValue = producerNode.ModelNode.Enabled;
                    // With no first configuration, the per-configuration value defaults to false
                    // rather than failing.
                    configValue = Page.FirstProjectConfiguration != null && Page.FirstProjectConfiguration.GetEnabled(producerNode.ModelNode);
                    value = producerNode.ModelNode;
                }
                else
                {
                    CfxSubProducerNode subProducerNode = node as CfxSubProducerNode;
                    if (subProducerNode != null)
                    {
                        name = subProducerNode.Name;
                        modelValue = subProducerNode.SubProducer.Enabled;
                        configValue = Page.FirstProjectConfiguration != null && Page.FirstProjectConfiguration.GetEnabled(subProducerNode.SubProducer);
                        value = subProducerNode.SubProducer;
                    }
                }

                if (name != null)
                {
                    ListViewCheckBoxColumn.ListViewCheckBoxColumnItem item = new ListViewCheckBoxColumn.ListViewCheckBoxColumnItem(name);
                    item.Tag = value;
                    listViewProducers.Items.Add(item);

                    ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem(item, string.Empty);
                    // Model values use the Disabled variants, which OnEnabledByConfigClick refuses
                    // to toggle.
                    item.SetCheckState(1, modelValue ? ListViewCheckBoxColumn.CheckState.CheckedDisabled : ListViewCheckBoxColumn.CheckState.UncheckedDisabled);
                    item.SubItems.Add(subItem);

                    // When several configurations are loaded, the third cell is not added at all,
                    // so those rows carry only name and model cells.
                    if (!disable)
                    {
                        subItem = new ListViewItem.ListViewSubItem(item, string.Empty);
                        item.SetCheckState(2, configValue ? ListViewCheckBoxColumn.CheckState.Checked : ListViewCheckBoxColumn.CheckState.Unchecked);
                        item.SubItems.Add(subItem);
                    }
                }
            }

            // This pass runs only after every row exists, because GetSubProducer searches the
            // whole list and throws if a sub-producer's row has not been added yet.
            foreach (ListViewCheckBoxColumn.ListViewCheckBoxColumnItem item in listViewProducers.Items)
            {
                UpdateLinkedItems(item);
            }
        }

        /// <summary>
        /// Same row layout as LoadProducers, but it reads only direct pattern children, does not
        /// tie rows to one another, and fills a list the designer leaves hidden.
        /// </summary>
        private void LoadAspects(CfxProjectNode project, bool disable)
        {
            listViewAspects.Items.Clear();
            if (project == null || project.PatternsNode == null)
                return;
            foreach (CfxNode node in project.PatternsNode.ChildNodes)
            {
                CfxPatternNode patternNode = node as CfxPatternNode;
                if (patternNode != null)
                {
                    ListViewCheckBoxColumn.ListViewCheckBoxColumnItem item = new ListViewCheckBoxColumn.ListViewCheckBoxColumnItem(patternNode.Name);
                    item.Tag = patternNode.ModelNode;
                    listViewAspects.Items.Add(item);

                    ListViewItem.ListViewSubItem subItem = new ListViewItem.ListViewSubItem(item, string.Empty);
                    item.SetCheckState(1, patternNode.ModelNode.Enabled ? ListViewCheckBoxColumn.CheckState.CheckedDisabled : ListViewCheckBoxColumn.CheckState.UncheckedDisabled);
                    item.SubItems.Add(subItem);

                    if (!disable)
                    {
                        bool value = this.Page.FirstProjectConfiguration != null && this.Page.FirstProjectConfiguration.GetEnabled(patternNode.ModelNode);
                        subItem = new ListViewItem.ListViewSubItem(item, string.Empty);
                        item.SetCheckState(2, value ? ListViewCheckBoxColumn.CheckState.Checked : ListViewCheckBoxColumn.CheckState.Unchecked);
                        item.SubItems.Add(subItem);
                    }
                }
            }
        }

        /// <summary>
        /// Linear search by reference on the row Tag; a sub-producer with no row raises
        /// NotSupportedException instead of returning null.
        /// </summary>
        private ListViewCheckBoxColumn.ListViewCheckBoxColumnItem GetSubProducer(SubProducer sp)
        {
            foreach (ListViewCheckBoxColumn.ListViewCheckBoxColumnItem item in listViewProducers.Items)
            {
                SubProducer sp2 = item.Tag as SubProducer;
                if (sp2 != null && sp2 == sp)
                    return item;
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the column 2 state of the row tagged with this producer, and throws
        /// NotSupportedException when there is no such row.
        /// </summary>
        private ListViewCheckBoxColumn.CheckState GetConfigProducerState(Producer producer)
        {
            foreach (ListViewCheckBoxColumn.ListViewCheckBoxColumnItem item in listViewProducers.Items)
            {
                Producer p = item.Tag as Producer;
                if (p != null && p == producer)
                    return item.GetCheckState(2);
            }
            throw new NotSupportedException();
        }

        /// <summary>
        /// Propagates a producer's per-configuration state to its sub-producers. An unchecked
        /// producer locks each sub-producer as UncheckedWithNoAction. A checked producer restores
        /// each one to its stored per-configuration setting. Any other state leaves the sub-producer
        /// cells as they are. Items whose Tag is not a Producer are ignored.
        /// </summary>
        private void UpdateLinkedItems(ListViewCheckBoxColumn.ListViewCheckBoxColumnItem item)
        {
            Producer producer = item.Tag as Producer;
            if (producer == null)
                return;

            // The producer's state is read once and applied to every sub-producer; for a state
            // other than Checked or Unchecked, each sub-producer's current value is written back
            // unchanged.
            ListViewCheckBoxColumn.CheckState state = item.GetCheckState(2);
            foreach (SubProducer sp in producer.SubProducers)
            {
                ListViewCheckBoxColumn.ListViewCheckBoxColumnItem subItem = this.GetSubProducer(sp);
                ListViewCheckBoxColumn.CheckState spState = subItem.GetCheckState(2);
                switch (state)
                {
                    case ListViewCheckBoxColumn.CheckState.Unchecked:
                        spState = ListViewCheckBoxColumn.CheckState.UncheckedDisabled;
                        break;
                    case ListViewCheckBoxColumn.CheckState.Checked:
                        // The state is rebuilt from the configuration rather than the old cell, so
                        // a sub-producer setting saved before the producer was unchecked shows
                        // again when it is rechecked.
                        spState = this.Page.FirstProjectConfiguration.GetEnabled(sp) ? ListViewCheckBoxColumn.CheckState.Checked : ListViewCheckBoxColumn.CheckState.Unchecked;
                        break;
                }
                this.GetSubProducer(sp).SetCheckState(2, spState);
            }
        }

        /// <summary>
        /// Toggles a per-configuration cell and stores the result. The click is ignored while
        /// loading or after a multi-configuration load, and any exception goes to ExceptionHandler
        /// instead of escaping the event.
        /// </summary>
        private void OnEnabledByConfigClick(object sender, ListViewColumnMouseEventArgs e)
        {
            if (!_updateConfig)
                return;

            try
            {
                ListViewCheckBoxColumn checkBoxColumn = (ListViewCheckBoxColumn)sender;
                ListViewCheckBoxColumn.ListViewCheckBoxColumnItem item = (ListViewCheckBoxColumn.ListViewCheckBoxColumnItem)e.Item;
                ListViewCheckBoxColumn.CheckState currentState = item.GetCheckState(checkBoxColumn.ColumnIndex);
                // Disabled cells stay as they are. Checked becomes Unchecked, and any other state,
                // such as Unchecked, becomes Checked. For example, clicking an Unchecked producer
                // sets Checked, restores its sub-producers from the configuration, and stores
                // true.
                switch (currentState)
                {
                    case ListViewCheckBoxColumn.CheckState.CheckedDisabled:
                    case ListViewCheckBoxColumn.CheckState.UncheckedDisabled:
                        // nothing can be done
                        return;
                    case ListViewCheckBoxColumn.CheckState.Checked:
                        currentState = ListViewCheckBoxColumn.CheckState.Unchecked;
                        break;
                    default:
                        currentState = ListViewCheckBoxColumn.CheckState.Checked;
                        break;
                }
                item.SetCheckState(checkBoxColumn.ColumnIndex, currentState);
                // The cascade runs before the configuration is written, so the sub-producer cells
                // change even if SetEnabled then throws.
                this.UpdateLinkedItems(item);
                this.Page.OnStatusChange(NativeMethods.PropPageStatus.Dirty);
                this.Page.FirstProjectConfiguration.SetEnabled(item.Tag, currentState == ListViewCheckBoxColumn.CheckState.Checked);
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Enabling sets all three checkboxes to Checked, and the caller overwrites them from the
        /// configuration; disabling leaves them Indeterminate. Changing CheckState raises
        /// CheckedChanged, which is harmless only because _updateConfig is already false here.
        /// </summary>
        private void EnableAll(bool enable)
        {
            checkBoxProduceInstances.Enabled = enable;
            checkBoxProduceInstances.CheckState = enable ? System.Windows.Forms.CheckState.Checked : System.Windows.Forms.CheckState.Indeterminate;
            checkBoxSaveInstances.Enabled = enable;
            checkBoxSaveInstances.CheckState = enable ? System.Windows.Forms.CheckState.Checked : System.Windows.Forms.CheckState.Indeterminate;
            checkBoxSaveBlobInstances.Enabled = enable;
            checkBoxSaveBlobInstances.CheckState = enable ? System.Windows.Forms.CheckState.Checked : System.Windows.Forms.CheckState.Indeterminate;
            listViewAspects.Enabled = enable;
            listViewProducers.Enabled = enable;
        }

        /// <summary>
        /// Rebuilds the whole page whenever the page's configuration changes; the order of steps
        /// keeps the edit handlers off until every control shows configuration values.
        /// </summary>
        protected override void OnPageConfigurationChanged(object sender, EventArgs e)
        {
            _updateConfig = false;
            // More than one configuration means the per-configuration columns are left out and the
            // page is read-only.
            bool disable = Page.ProjectConfigurations != null && Page.ProjectConfigurations.Length > 1;

            LoadProducers(ProjectNode, disable);
            LoadAspects(ProjectNode, disable);

            if (disable)
            {
                EnableAll(false);
                return;
            }
            else
                EnableAll(true);

            // Without a first configuration, the page stays enabled with the checkboxes Checked,
            // but _updateConfig stays false, so no edit is saved.
            if (Page.FirstProjectConfiguration == null)
                return;

            checkBoxProduceInstances.Checked = Page.FirstProjectConfiguration.ProduceInstances;
            checkBoxSaveInstances.Checked = Page.FirstProjectConfiguration.SaveInstances;
            checkBoxSaveBlobInstances.Checked =
                Page.FirstProjectConfiguration.SaveBlobInstances;

            // This is set last, so the Checked assignments above do not write the values they just
            // read back into the configuration.
            _updateConfig = true;
        }

        /// <summary>
        /// The page is marked Dirty before the value is written; a failing write is passed to
        /// ExceptionHandler, and the page stays Dirty.
        /// </summary>
        private void checkBoxProduceInstances_CheckedChanged(object sender, EventArgs e)
        {
            if (!_updateConfig)
                return;

            try
            {
                this.Page.OnStatusChange(NativeMethods.PropPageStatus.Dirty);
                Page.FirstProjectConfiguration.ProduceInstances = checkBoxProduceInstances.Checked;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Same pattern as checkBoxProduceInstances_CheckedChanged, applied to SaveInstances.
        /// </summary>
        private void checkBoxSaveInstances_CheckedChanged(object sender, EventArgs e)
        {
            if (!_updateConfig)
                return;

            try
            {
                this.Page.OnStatusChange(NativeMethods.PropPageStatus.Dirty);
                Page.FirstProjectConfiguration.SaveInstances = checkBoxSaveInstances.Checked;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Same pattern again, applied to SaveBlobInstances.
        /// </summary>
        private void checkBoxSaveBlobInstances_CheckedChanged(object sender, EventArgs e)
        {
            if (!_updateConfig)
                return;

            try
            {
                this.Page.OnStatusChange(NativeMethods.PropPageStatus.Dirty);
                Page.FirstProjectConfiguration.SaveBlobInstances = checkBoxSaveBlobInstances.Checked;
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }
        }
    }
}
