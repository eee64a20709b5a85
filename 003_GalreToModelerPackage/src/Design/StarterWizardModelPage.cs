/*
 * Wizard page that lets the user pick one starter model from the descriptors in the modeler
 * configuration section. Each activation rebuilds a tile list grouped by descriptor category, tags
 * each tile with its descriptor, and reselects the model already stored in the wizard
 * configuration. Selection changes write the descriptor straight into Form.Configuration.Model and
 * enable Next only while something is selected. Next records the choice as a wizard action, and a
 * double-click does the same and moves on.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Windows.Forms;
using GalreTo.Modeler.Configuration;

namespace GalreTo.Modeler.Package.Design
{
    public class StarterWizardModelPage : GalreTo.Runtime.Design.WizardPage
    {
        public StarterWizardModelPage()
        {
            InitializeComponent();

            ModelListView.LargeImageList = GalreTo.Modeler.Package.Resources.SR.StarterWizardImages;

            HeaderLabel = "Select your model";
            InformationGroup.Font = GalreTo.Runtime.Design.WizardForm.RegularFont;
            InformationLabel.Font = GalreTo.Runtime.Design.WizardForm.RegularFont;
            ModelListView.Font = GalreTo.Runtime.Design.WizardForm.RegularFont;
        }

        public new StarterWizard Form
        {
            get { return (StarterWizard)base.Form; }
        }

        protected override void OnButtonsUpdated()
        {
            // Next stays off until OnSelectedItemChanged sees a selection; this page never enables
            // Finish.
            Form.NextButton.Enabled = false;
            Form.FinishButton.Enabled = false;
        }

        protected override void OnActivated()
        {
            ModelListView.Focus();
            ModelListView.Clear();
            // The first pass creates one ListViewGroup per distinct category so the second pass
            // can look it up; two descriptors with category "Web" share one group.
            Dictionary<string, ListViewGroup> dictionary = new Dictionary<string, ListViewGroup>();
            foreach (StarterWizardModelDescriptorElement modelDescriptor in GalreTo.Modeler.Configuration.ModelerSection.Current.StarterWizardModelDescriptors)
            {
                if (!dictionary.ContainsKey(modelDescriptor.Category))
                {
                    ListViewGroup lvg = new ListViewGroup(modelDescriptor.Category);
                    dictionary[modelDescriptor.Category] = lvg;
                    ModelListView.Groups.Add(lvg);
                }
            }
            foreach (StarterWizardModelDescriptorElement modelDescriptor in GalreTo.Modeler.Configuration.ModelerSection.Current.StarterWizardModelDescriptors)
            {
                int imageIndex;
                // The category "blank" in any case, for example "Blank", gets image 10; every
                // other category gets 11.
                if (String.Compare(modelDescriptor.Category, "blank", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    imageIndex = 10;
                }
                else
                {
                    imageIndex = 11;
                }
                ListViewItem lvi = new ListViewItem(modelDescriptor.Name, imageIndex, dictionary[modelDescriptor.Category]);
                lvi.Tag = modelDescriptor;
                ModelListView.Items.Add(lvi);
                // Restores the earlier choice by name when the page is shown again.
                if (Form.Configuration.Model != null)
                {
                    lvi.Selected = modelDescriptor.Name == Form.Configuration.Model.Name;
                }
            }
        }

        private StarterWizardModelDescriptorElement GetSelectedItem()
        {
            if (ModelListView.SelectedItems.Count == 0)
            {
                return null;
            }

            // MultiSelect is off, so the first selected item is the only one.
            return ModelListView.SelectedItems[0].Tag as StarterWizardModelDescriptorElement;
        }

        private void OnSelectedItemChanged(object sender, EventArgs e)
        {
            StarterWizardModelDescriptorElement modelDescriptor = GetSelectedItem();
            // Clearing the selection also clears the stored model.
            Form.Configuration.Model = modelDescriptor;
            InformationGroup.Enabled = modelDescriptor != null;
            Form.NextButton.Enabled = modelDescriptor != null;
            InformationLabel.Text = modelDescriptor != null ? modelDescriptor.Description : string.Empty;
        }

        protected override void OnPrevious()
        {
            // Going back keeps the current selection, or null, in the configuration.
            Form.Configuration.Model = GetSelectedItem();
        }

        protected override void OnNext()
        {
            StarterWizardModelDescriptorElement item = GetSelectedItem();
            // Without a selection, nothing is stored or recorded.
            if (item == null)
            {
                return;
            }
            Form.Configuration.Model = item;
            Form.AddAction(new GalreTo.Runtime.Design.WizardAction("IDSelectedModel", "Configuration", "Model: " + Form.Configuration.Model.Name));
        }

        private void OnDoubleClick(object sender, EventArgs e)
        {
            // A double-click acts as pressing Next, then moves to the next page.
            OnNext();
            SetCurrentPage(NextPage);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ModelListView = new System.Windows.Forms.ListView();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.InformationGroup = new System.Windows.Forms.GroupBox();
            this.InformationLabel = new System.Windows.Forms.Label();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.InformationGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // ModelListView
            // 
            this.ModelListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ModelListView.FullRowSelect = true;
            this.ModelListView.Location = new System.Drawing.Point(0, 0);
            this.ModelListView.MultiSelect = false;
            this.ModelListView.Name = "ModelListView";
            this.ModelListView.Size = new System.Drawing.Size(410, 194);
            this.ModelListView.TabIndex = 0;
            this.ModelListView.TileSize = new System.Drawing.Size(168, 40);
            this.ModelListView.UseCompatibleStateImageBehavior = false;
            this.ModelListView.View = System.Windows.Forms.View.Tile;
            this.ModelListView.SelectedIndexChanged += new System.EventHandler(this.OnSelectedItemChanged);
            this.ModelListView.DoubleClick += new System.EventHandler(this.OnDoubleClick);
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 0);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.ModelListView);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.InformationGroup);
            this.splitContainer1.Size = new System.Drawing.Size(410, 250);
            this.splitContainer1.SplitterDistance = 194;
            this.splitContainer1.TabIndex = 1;
            // 
            // InformationGroup
            // 
            this.InformationGroup.Controls.Add(this.InformationLabel);
            this.InformationGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.InformationGroup.Enabled = false;
            this.InformationGroup.Location = new System.Drawing.Point(0, 0);
            this.InformationGroup.Name = "InformationGroup";
            this.InformationGroup.Size = new System.Drawing.Size(410, 52);
            this.InformationGroup.TabIndex = 0;
            this.InformationGroup.TabStop = false;
            this.InformationGroup.Text = "Information";
            // 
            // InformationLabel
            // 
            this.InformationLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.InformationLabel.Location = new System.Drawing.Point(3, 16);
            this.InformationLabel.Name = "InformationLabel";
            this.InformationLabel.Size = new System.Drawing.Size(404, 33);
            this.InformationLabel.TabIndex = 0;
            // 
            // StarterWizardModelPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "StarterWizardModelPage";
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.InformationGroup.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer splitContainer1;
        public System.Windows.Forms.GroupBox InformationGroup;
        public System.Windows.Forms.Label InformationLabel;
        public System.Windows.Forms.ListView ModelListView;
    }
}
