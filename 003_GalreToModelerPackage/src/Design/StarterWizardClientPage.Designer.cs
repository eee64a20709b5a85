namespace GalreTo.Modeler.Package.Design
{
    using System.Diagnostics.CodeAnalysis;

    public partial class StarterWizardClientPage
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.SplitContainer splitContainer2;

        public System.Windows.Forms.Label ClientNameLabel;
        public System.Windows.Forms.CheckBox EmbedScomCheckBox;
        public System.Windows.Forms.GroupBox InformationGroup;
        public System.Windows.Forms.Label InformationLabel;
        public System.Windows.Forms.TextBox ClientNameTextBox;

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
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.ClientNameTextBox = new System.Windows.Forms.TextBox();
            this.ClientNameLabel = new System.Windows.Forms.Label();
            this.EmbedScomCheckBox = new System.Windows.Forms.CheckBox();
            this.InformationGroup = new System.Windows.Forms.GroupBox();
            this.InformationLabel = new System.Windows.Forms.Label();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.InformationGroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.ClientNameTextBox);
            this.splitContainer2.Panel1.Controls.Add(this.ClientNameLabel);
            this.splitContainer2.Panel1.Controls.Add(this.EmbedScomCheckBox);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.InformationGroup);
            this.splitContainer2.Size = new System.Drawing.Size(410, 250);
            this.splitContainer2.SplitterDistance = 196;
            this.splitContainer2.TabIndex = 2;
            // 
            // ClientNameTextBox
            // 
            this.ClientNameTextBox.Location = new System.Drawing.Point(0, 16);
            this.ClientNameTextBox.Name = "ClientNameTextBox";
            this.ClientNameTextBox.Size = new System.Drawing.Size(317, 20);
            this.ClientNameTextBox.TabIndex = 1;
            this.ClientNameTextBox.TextChanged += new System.EventHandler(this._clientNameTextBox_TextChanged);
            // 
            // ClientNameLabel
            // 
            this.ClientNameLabel.AutoSize = true;
            this.ClientNameLabel.Location = new System.Drawing.Point(-3, 0);
            this.ClientNameLabel.Name = "ClientNameLabel";
            this.ClientNameLabel.Size = new System.Drawing.Size(74, 13);
            this.ClientNameLabel.TabIndex = 0;
            this.ClientNameLabel.Text = "Project Name:";
            // 
            // EmbedScomCheckBox
            // 
            this.EmbedScomCheckBox.AutoSize = true;
            this.EmbedScomCheckBox.Checked = true;
            this.EmbedScomCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.EmbedScomCheckBox.Location = new System.Drawing.Point(0, 42);
            this.EmbedScomCheckBox.Name = "EmbedScomCheckBox";
            this.EmbedScomCheckBox.Size = new System.Drawing.Size(298, 17);
            this.EmbedScomCheckBox.TabIndex = 2;
            this.EmbedScomCheckBox.Text = "Embed Smart Client Object Model (SCOM) in client project";
            this.EmbedScomCheckBox.UseVisualStyleBackColor = true;
            // 
            // InformationGroup
            // 
            this.InformationGroup.Controls.Add(this.InformationLabel);
            this.InformationGroup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.InformationGroup.Location = new System.Drawing.Point(0, 0);
            this.InformationGroup.Name = "InformationGroup";
            this.InformationGroup.Size = new System.Drawing.Size(410, 50);
            this.InformationGroup.TabIndex = 0;
            this.InformationGroup.TabStop = false;
            this.InformationGroup.Text = "Information";
            // 
            // InformationLabel
            // 
            this.InformationLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.InformationLabel.Location = new System.Drawing.Point(3, 16);
            this.InformationLabel.Name = "InformationLabel";
            this.InformationLabel.Size = new System.Drawing.Size(404, 31);
            this.InformationLabel.TabIndex = 0;
            // 
            // StarterWizardClientPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.splitContainer2);
            this.Name = "StarterWizardClientPage";
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel1.PerformLayout();
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.InformationGroup.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
