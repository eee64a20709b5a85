/*
 * Dialog that asks which code-model part of a project should receive an imported node. The
 * constructor fills a drop-down with the project's eligible parts, chosen by GetTargetPart, and
 * preselects the node's own part when it is among them. OK stays disabled until something is
 * selected. The choice is copied into Part only when the dialog closes with OK, so otherwise Part
 * keeps the value passed in. IsNeeded applies the same filter to tell whether there is more than
 * one part to choose from.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Media;
using GalreTo.Modeler.Controls;
using GalreTo.Model;
using GalreTo.Model.Common.Packaging;
using System.Reflection;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Packaging;
using GalreTo.Model.Design;

namespace GalreTo.Modeler.Package.Design
{
    public class ChooseTargetPart : Form
    {
        private string _initialDescription;
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelDescription;
        private System.Windows.Forms.ComboBox comboBoxTargetPart;
        private System.Windows.Forms.CheckBox checkBoxDoTheSame;

        /// <summary>
        /// Pairs a part with the text shown for it; DisplayMember set to "Name" makes the combo box
        /// read the Name property.
        /// </summary>
        private class Item
        {
            public Item(ProjectPart part, string name)
            {
                Part = part;
                Name = name;
            }

            [Obfuscation(Exclude = true)]
            public ProjectPart Part { get; private set; }

            [Obfuscation(Exclude = true)]
            public string Name { get; private set; }
        }

        public ChooseTargetPart(ProjectPart part, CfxProjectNode targetProject, Node node)
        {
            // node is dereferenced for its type, text and part, so it must not be null. part may
            // be null and then stays as Part unless OK picks another.
            if (node == null)
                throw new ArgumentNullException("node");

            if (targetProject == null)
                throw new ArgumentException(null, "targetProject");
            
            this.Icon = ImageLibrary.CodeFluentIcon;

            this.Part = part;

            InitializeComponent();
            // The designer text holds a {0} placeholder, so it is captured after
            // InitializeComponent has set it and formatted once. For example, a node of type
            // Entity with text "Order" gives "You are importing a concept of type 'Entity',
            // "Order" in the project. Choose a target part for this concept."
            this._initialDescription = labelDescription.Text;

            string moreInfo = "of type '" + node.NodeType + "'";
            string nodeText = ModelTreeViewNode.GetNodeText(node);

            if (!string.IsNullOrEmpty(nodeText))
            {
                moreInfo += ", \"" + nodeText + "\"";
            }

            this.labelDescription.Text = string.Format(this._initialDescription, moreInfo);

            this.comboBoxTargetPart.DisplayMember = "Name";
            ProjectPart targetPart;

            foreach (Part currentPart in targetProject.Package.Parts)
            {
                targetPart = GetTargetPart(targetProject, currentPart);

                if (targetPart == null)
                    continue;

                Item item = new Item(targetPart, targetPart.Name);

                comboBoxTargetPart.Items.Add(item);

                // Matching is by reference to node.Part. Setting SelectedItem also raises
                // SelectedIndexChanged, whose handler InitializeComponent has already attached, so
                // UpdateControls runs then too.
                if (targetPart == node.Part)
                    comboBoxTargetPart.SelectedItem = item;
            }

            UpdateControls();
        }

        /// <summary>
        /// Returns the part only when it is a ProjectPart of type CodeModel that is not system,
        /// external, in an archive or a template. Any other part yields null.
        /// </summary>
        private static ProjectPart GetTargetPart(CfxProjectNode project, Part part)
        {
            ProjectPart projectPart = part as ProjectPart;

            if (projectPart == null)
                return null;

            if (projectPart.PartType != ProjectPartType.CodeModel)
                return null;

            if (projectPart.IsSystem)
                return null;

            if (projectPart.IsExternal)
                return null;

            if (projectPart.IsInArchive)
                return null;

            if (projectPart.IsTemplate)
                return null;

            return projectPart;
        }

        /// <summary>
        /// Stops at the second eligible part. With parts [eligible, ineligible, eligible], nb
        /// becomes 1 at the first, the second is skipped, and the third returns true. One or zero
        /// eligible parts return false.
        /// </summary>
        internal static bool IsNeeded(CfxProjectNode project)
        {
            int nb = 0;
            ProjectPart targetPart;

            foreach (Part currentPart in project.Package.Parts)
            {
                targetPart = GetTargetPart(project, currentPart);

                if (targetPart == null)
                    continue;

                if (nb > 0)
                    return true;

                nb++;
            }

            return false;
        }

        public ProjectPart Part
        {
            get;
            private set;
        }

        public bool DoTheSameForSubsequentNodes
        {
            get 
            {
                return checkBoxDoTheSame.Checked;
            }
        }

        private void UpdateControls()
        {
            // OK is enabled only while an item is selected; SelectedIndex is -1 when nothing is
            // selected.
            this.buttonOK.Enabled = comboBoxTargetPart.SelectedIndex >= 0 ? true: false;
        }

        private void ChooseTargetPart_FormClosing(object sender, FormClosingEventArgs e)
        {
            // buttonOK has DialogResult.OK, so clicking it closes the form with that result and
            // the selected part is stored. Cancel, or closing for any other reason, leaves Part
            // unchanged.
            if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
            {
                if (this.DialogResult == DialogResult.OK)
                {
                    Item item = comboBoxTargetPart.SelectedItem as Item;

                    if (item != null)
                        this.Part = item.Part;                  
                }
            }
        }

        private void comboBoxTargetPart_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelDescription = new System.Windows.Forms.Label();
            this.comboBoxTargetPart = new System.Windows.Forms.ComboBox();
            this.checkBoxDoTheSame = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 64);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(63, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "&Target Part:";
            // 
            // buttonOK
            // 
            this.buttonOK.AccessibleName = "OK";
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new System.Drawing.Point(52, 137);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.AccessibleName = "Cancel";
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(133, 137);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // labelDescription
            // 
            this.labelDescription.Location = new System.Drawing.Point(13, 9);
            this.labelDescription.Name = "labelDescription";
            this.labelDescription.Size = new System.Drawing.Size(237, 55);
            this.labelDescription.TabIndex = 0;
            this.labelDescription.Text = "You are importing a concept {0} in the project. Choose a target part for this concept.";
            // 
            // comboBoxTargetPart
            // 
            this.comboBoxTargetPart.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxTargetPart.FormattingEnabled = true;
            this.comboBoxTargetPart.Location = new System.Drawing.Point(16, 81);
            this.comboBoxTargetPart.Name = "comboBoxTargetPart";
            this.comboBoxTargetPart.Size = new System.Drawing.Size(232, 21);
            this.comboBoxTargetPart.TabIndex = 2;
            this.comboBoxTargetPart.SelectedIndexChanged += new System.EventHandler(this.comboBoxTargetPart_SelectedIndexChanged);
            // 
            // checkBoxDoTheSame
            // 
            this.checkBoxDoTheSame.AutoSize = true;
            this.checkBoxDoTheSame.Location = new System.Drawing.Point(16, 109);
            this.checkBoxDoTheSame.Name = "checkBoxDoTheSame";
            this.checkBoxDoTheSame.Size = new System.Drawing.Size(234, 17);
            this.checkBoxDoTheSame.TabIndex = 3;
            this.checkBoxDoTheSame.Text = "Do the same for subsequent imported nodes";
            this.checkBoxDoTheSame.UseVisualStyleBackColor = true;
            // 
            // ChooseTargetPart
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(260, 172);
            this.Controls.Add(this.checkBoxDoTheSame);
            this.Controls.Add(this.comboBoxTargetPart);
            this.Controls.Add(this.labelDescription);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChooseTargetPart";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Choose Target Part";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ChooseTargetPart_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
