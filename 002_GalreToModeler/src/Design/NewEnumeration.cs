/*
 * A modal dialog that asks for an enumeration name and a namespace, checks them as the user types,
 * and on an OK close builds an Enumeration and adds it to the project. It follows the same flow as
 * the entity dialog, with a few differences. Load fills the combo box by walking the project's
 * namespace tree from its roots. Names ending in "Enum" are rejected. The namespace is used as
 * chosen, with no assembly part split off. FormClosing checks again for an enumeration with the
 * same full name and shares the entity dialog's case-only namespace warning before adding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GalreTo.Runtime.Utilities;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Runtime;
using GalreTo.Modeler.Utilities;

namespace GalreTo.Modeler.Design
{
    public class NewEnumeration : Form
    {
        private Project _project;
        /// <summary>
        /// Stays null unless an OK close gets past the duplicate and case checks; it is assigned
        /// just before the add is tried.
        /// </summary>
        private Enumeration _enumeration;
        /// <summary>
        /// Namespace to preselect or prefill when the form loads; null or empty means nothing is
        /// proposed.
        /// </summary>
        private string _proposedNamespace;
        /// <summary>
        /// Balloon on the name box with the current validation error, shown almost at once and kept
        /// up indefinitely.
        /// </summary>
        private ToolTip _errorToolTip;

        private IContainer components;
        private Label label1;
        private TextBox textBoxEnumerationName;
        private Button buttonOK;
        private Button buttonCancel;
        private Label label2;
        private RadioButton radioButtonCreateNew;
        private RadioButton radioButtonAddToExisting;
        private TextBox textBoxNewNamespace;
        private ComboBox comboBoxExistingNamespace;

        public NewEnumeration(Project project, string proposedNamespace)
        {
            InitializeComponent();
            _errorToolTip = new ToolTip();
            _errorToolTip.ShowAlways = true;
            _errorToolTip.InitialDelay = 1;
            _errorToolTip.AutoPopDelay = Int32.MaxValue;
            _errorToolTip.IsBalloon = true;

            Icon = ImageLibrary.CodeFluentIcon;
            _proposedNamespace = proposedNamespace;
            _project = project;
            comboBoxExistingNamespace.DisplayMember = "FullName";
            // Runs before Load fills the combo box; with Create new checked and no namespace text,
            // OK starts disabled.
            UpdateControls();
        }

        private void radioButtonCreateNew_CheckedChanged(object sender, EventArgs e)
        {
            UpdateCheckboxes();
            UpdateControls();
        }

        private void radioButtonAddToExisting_CheckedChanged(object sender, EventArgs e)
        {
            UpdateCheckboxes();
            UpdateControls();
        }

        /// <summary>
        /// Enables only the namespace input that matches the checked radio button.
        /// </summary>
        private void UpdateCheckboxes()
        {
            textBoxNewNamespace.Enabled = radioButtonCreateNew.Checked;
            comboBoxExistingNamespace.Enabled = radioButtonAddToExisting.Checked;
        }

        private void NewEnumeration_Load(object sender, EventArgs e)
        {
            comboBoxExistingNamespace.Items.Clear();
            bool existingNamespaceFound = false;

            // Collects the whole namespace tree into one flat list before the items are added, in
            // the order AddNamespaces visits them.
            List<Namespace> nullList = new List<Namespace>();
            AddNamespaces(_project.RootNamespaces, nullList);
            foreach (Namespace ns in nullList)
            {
                comboBoxExistingNamespace.Items.Add(ns);
                // A match with the proposed namespace switches to Add to existing and selects it,
                // which reruns UpdateControls through SelectedIndexChanged.
                if (!string.IsNullOrEmpty(_proposedNamespace) && ns.FullName == _proposedNamespace)
                {
                    existingNamespaceFound = true;
                    radioButtonAddToExisting.Checked = true;
                    comboBoxExistingNamespace.SelectedItem = ns;
                }
            }

            // An unmatched proposed namespace is prefilled as a new namespace, and Create new
            // stays checked.
            if (!existingNamespaceFound && !string.IsNullOrEmpty(_proposedNamespace))
            {
                textBoxNewNamespace.Text = _proposedNamespace;
            }
        }

        /// <summary>
        /// Depth-first, pre-order walk in which each namespace is followed by all of its
        /// descendants. For example, root A with child A.B and root C gives A, A.B, C. Recursion
        /// depth equals the nesting depth.
        /// </summary>
        private static void AddNamespaces(IEnumerable<Namespace> ie, List<Namespace> list)
        {
            foreach (Namespace ns in ie)
            {
                list.Add(ns);
                AddNamespaces(ns.ChildNamespaces, list);
            }
        }

        /// <summary>
        /// Adds one rule to the entity dialog's checks: the name must not end in "Enum", compared
        /// ignoring case, so "StatusEnum" and "Statusenum" both keep OK disabled.
        /// </summary>
        private void UpdateControls()
        {
            bool entityExists = false;
            bool enumExists = false;

            if (radioButtonCreateNew.Checked && string.IsNullOrEmpty(textBoxNewNamespace.Text))
            {
                buttonOK.Enabled = false;
            }
            else if (radioButtonAddToExisting.Checked && comboBoxExistingNamespace.SelectedIndex < 0)
            {
                buttonOK.Enabled = false;
            }
            else
            {
                string ns;
                var clrFullTypeName = GetClrFullTypeName(out ns);
                entityExists = _project.Entities[clrFullTypeName] != null;
                enumExists = _project.Enumerations[clrFullTypeName] != null;

                buttonOK.Enabled =
                    !string.IsNullOrEmpty(textBoxEnumerationName.Text) &&
                    !textBoxEnumerationName.Text.EndsWith("Enum", StringComparison.OrdinalIgnoreCase) &&
                    ConvertUtilities.IsValidIdentifier(textBoxEnumerationName.Text) &&
                    !entityExists &&
                    !enumExists;
            }

            // An error is shown only when OK is disabled and a name has been typed, checked in
            // this order: identifier, Enum suffix, enumeration clash, entity clash; otherwise the
            // tooltip is cleared.
            string error = null;
            if (!buttonOK.Enabled && !string.IsNullOrEmpty(textBoxEnumerationName.Text))
            {
                if (!ConvertUtilities.IsValidIdentifier(textBoxEnumerationName.Text))
                {
                    error = "This name is not a valid identifier.";
                }
                else if (textBoxEnumerationName.Text.EndsWith("Enum", StringComparison.OrdinalIgnoreCase))
                {
                    error = "An enumeration name cannot end with Enum.";
                }
                else if (enumExists)
                {
                    error = "There is already an enumeration defined in the model with this full type name.";
                }
                else if (entityExists)
                {
                    error = "There is already an entity defined in the model with this full type name.";
                }
            }
            _errorToolTip.SetToolTip(textBoxEnumerationName, error);
        }

        /// <summary>
        /// Wired to the enumeration name box in InitializeComponent.
        /// </summary>
        private void textBoxEntityName_TextChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void textBoxNewNamespace_TextChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private void comboBoxExistingNamespace_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        public Enumeration Enumeration
        {
            get
            {
                return _enumeration;
            }
        }

        /// <summary>
        /// Trims the name and a typed namespace and joins them with a dot; a combo selection must
        /// exist because SelectedItem is cast.
        /// </summary>
        private string GetClrFullTypeName(out string ns)
        {
            string name = textBoxEnumerationName.Text.Trim();
            if (radioButtonCreateNew.Checked)
            {
                ns = textBoxNewNamespace.Text.Trim();
            }
            else
            {
                ns = ((Namespace)comboBoxExistingNamespace.SelectedItem).FullName;
            }
            return ns + "." + name;
        }

        /// <summary>
        /// Creation runs only for user or unspecified closes whose DialogResult is OK; setting
        /// e.Cancel keeps the dialog open for correction.
        /// </summary>
        private void NewEnumeration_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing ||
                e.CloseReason == CloseReason.None)
            {
                if (DialogResult == DialogResult.OK)
                {
                    string ns;
                    var clrFullTypeName = GetClrFullTypeName(out ns);
                    if (_project.Enumerations[clrFullTypeName] != null)
                    {
                        MessageBox.Show(this,
                            "Enumeration '" + clrFullTypeName + "' already exists in the model", "CodeFluent Entities");
                        e.Cancel = true;
                        return;
                    }

                    // Reuses the entity dialog's case-only namespace search on the project.
                    Namespace existingIgnoreCase = NewEntity.CheckIgnoreCaseNamespace(_project, ns);
                    if (existingIgnoreCase != null)
                    {
                        if (MessageBox.Show(this, "There is already a namespace '" + existingIgnoreCase.FullName + "' defined in the model. You chose '"
                            + ns + "' as the namespace for this enumeration, and they only differ by case. Are you sure you want to continue?", "CodeFluent Entities", 
                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                        {
                            e.Cancel = true;
                            return;
                        }
                    }
                    // The new enumeration gets the name box text as typed and the namespace from
                    // GetClrFullTypeName.
                    _enumeration = new Enumeration(textBoxEnumerationName.Text);
                    _enumeration.Namespace = ns;

                    // If Add or SetNewTypePart throws the model's exception type, all of its
                    // messages are shown and the close is cancelled.
                    try
                    {
                        _project.Enumerations.Add(_enumeration);

                        Options.Current.SetNewTypePart(_enumeration);
                    }
                    catch (GalreTo.Model.Common.CodeFluentException ex)
                    {
                        FormUtilities.ShowError(this, GalreToRuntimeException.GetAllMessages(ex));
                        e.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the designer container when there is one, then the form itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Same layout as the entity dialog, with OK disabled, Create new checked and a
        /// DropDownList combo box that starts disabled.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.textBoxEnumerationName = new TextBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.label2 = new Label();
            this.radioButtonCreateNew = new RadioButton();
            this.radioButtonAddToExisting = new RadioButton();
            this.textBoxNewNamespace = new TextBox();
            this.comboBoxExistingNamespace = new ComboBox();
            this.SuspendLayout();

            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new Size(98, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "&Enumeration name:";

            this.textBoxEnumerationName.AccessibleName = "Name";
            this.textBoxEnumerationName.Location = new Point(15, 25);
            this.textBoxEnumerationName.Name = "textBoxEnumerationName";
            this.textBoxEnumerationName.Size = new Size(207, 20);
            this.textBoxEnumerationName.TabIndex = 0;
            this.textBoxEnumerationName.TextChanged += new EventHandler(this.textBoxEntityName_TextChanged);

            this.buttonOK.AccessibleName = "OK";
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new Point(41, 177);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 5;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;

            this.buttonCancel.AccessibleName = "Cancel";
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(122, 177);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 6;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;

            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 58);
            this.label2.Name = "label2";
            this.label2.Size = new Size(67, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "&Namespace:";

            this.radioButtonCreateNew.AccessibleName = "Create New";
            this.radioButtonCreateNew.AutoSize = true;
            this.radioButtonCreateNew.Checked = true;
            this.radioButtonCreateNew.Location = new Point(15, 74);
            this.radioButtonCreateNew.Name = "radioButtonCreateNew";
            this.radioButtonCreateNew.Size = new Size(79, 17);
            this.radioButtonCreateNew.TabIndex = 1;
            this.radioButtonCreateNew.TabStop = true;
            this.radioButtonCreateNew.Text = "&Create new";
            this.radioButtonCreateNew.UseVisualStyleBackColor = true;
            this.radioButtonCreateNew.CheckedChanged += new EventHandler(this.radioButtonCreateNew_CheckedChanged);

            this.radioButtonAddToExisting.AccessibleName = "Add To Existing";
            this.radioButtonAddToExisting.AutoSize = true;
            this.radioButtonAddToExisting.Location = new Point(15, 123);
            this.radioButtonAddToExisting.Name = "radioButtonAddToExisting";
            this.radioButtonAddToExisting.Size = new Size(94, 17);
            this.radioButtonAddToExisting.TabIndex = 3;
            this.radioButtonAddToExisting.Text = "&Add to existing";
            this.radioButtonAddToExisting.UseVisualStyleBackColor = true;
            this.radioButtonAddToExisting.CheckedChanged += new EventHandler(this.radioButtonAddToExisting_CheckedChanged);

            this.textBoxNewNamespace.AccessibleName = "New Namespace";
            this.textBoxNewNamespace.Location = new Point(28, 97);
            this.textBoxNewNamespace.Name = "textBoxNewNamespace";
            this.textBoxNewNamespace.Size = new Size(194, 20);
            this.textBoxNewNamespace.TabIndex = 2;
            this.textBoxNewNamespace.TextChanged += new EventHandler(this.textBoxNewNamespace_TextChanged);

            this.comboBoxExistingNamespace.AccessibleName = "Existing Namespace";
            this.comboBoxExistingNamespace.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxExistingNamespace.Enabled = false;
            this.comboBoxExistingNamespace.FormattingEnabled = true;
            this.comboBoxExistingNamespace.Location = new Point(28, 146);
            this.comboBoxExistingNamespace.Name = "comboBoxExistingNamespace";
            this.comboBoxExistingNamespace.Size = new Size(194, 21);
            this.comboBoxExistingNamespace.TabIndex = 4;
            this.comboBoxExistingNamespace.SelectedIndexChanged += new EventHandler(this.comboBoxExistingNamespace_SelectedIndexChanged);

            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(238, 212);
            this.Controls.Add(this.comboBoxExistingNamespace);
            this.Controls.Add(this.textBoxNewNamespace);
            this.Controls.Add(this.radioButtonAddToExisting);
            this.Controls.Add(this.radioButtonCreateNew);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.textBoxEnumerationName);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewEnumeration";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add New Enumeration";
            this.Load += new EventHandler(this.NewEnumeration_Load);
            this.FormClosing += new FormClosingEventHandler(this.NewEnumeration_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
