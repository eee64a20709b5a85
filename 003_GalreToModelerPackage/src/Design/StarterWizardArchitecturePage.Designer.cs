namespace GalreTo.Modeler.Package.Design
{
    using System.Diagnostics.CodeAnalysis;

    public partial class StarterWizardArchitecturePage
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer splitContainer1;

        public System.Windows.Forms.ListView ArchitectureListView;
        public System.Windows.Forms.GroupBox InformationGroup;
        public System.Windows.Forms.Label InformationLabel;

        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly")]
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.ArchitectureListView = new System.Windows.Forms.ListView();
            this.InformationGroup = new System.Windows.Forms.GroupBox();
            this.InformationLabel = new System.Windows.Forms.Label();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.InformationGroup.SuspendLayout();
            this.SuspendLayout();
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
            this.splitContainer1.Panel1.Controls.Add(this.ArchitectureListView);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.InformationGroup);
            this.splitContainer1.Size = new System.Drawing.Size(431, 278);
            this.splitContainer1.SplitterDistance = 212;
            this.splitContainer1.TabIndex = 1;
            // 
            // ArchitectureListView
            // 
            this.ArchitectureListView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ArchitectureListView.Location = new System.Drawing.Point(0, 0);
            this.ArchitectureListView.MultiSelect = false;
            this.ArchitectureListView.Name = "ArchitectureListView";
            this.ArchitectureListView.Size = new System.Drawing.Size(431, 212);
            this.ArchitectureListView.TabIndex = 0;
            this.ArchitectureListView.TileSize = new System.Drawing.Size(158, 40);
            this.ArchitectureListView.UseCompatibleStateImageBehavior = false;
            this.ArchitectureListView.View = System.Windows.Forms.View.Tile;
            this.ArchitectureListView.SelectedIndexChanged += new System.EventHandler(this.OnSelectedIndexChanged);
            this.ArchitectureListView.DoubleClick += new System.EventHandler(this.OnDoubleClick);
            // 
            // InformationGroup
            // 
            this.InformationGroup.Controls.Add(this.InformationLabel);
            this.InformationGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.InformationGroup.Enabled = false;
            this.InformationGroup.Location = new System.Drawing.Point(0, 0);
            this.InformationGroup.Name = "InformationGroup";
            this.InformationGroup.Size = new System.Drawing.Size(431, 62);
            this.InformationGroup.TabIndex = 0;
            this.InformationGroup.TabStop = false;
            this.InformationGroup.Text = "Information";
            // 
            // InformationLabel
            // 
            this.InformationLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.InformationLabel.Location = new System.Drawing.Point(3, 16);
            this.InformationLabel.Name = "InformationLabel";
            this.InformationLabel.Size = new System.Drawing.Size(425, 43);
            this.InformationLabel.TabIndex = 0;
            // 
            // StarterWizardArchitecturePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer1);
            this.Name = "StarterWizardArchitecturePage";
            this.Size = new System.Drawing.Size(431, 278);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.InformationGroup.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
