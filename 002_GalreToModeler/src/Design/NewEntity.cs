/*
 * A modal dialog that asks for an entity name and a namespace, checks them as the user types, and
 * on an OK close builds an Entity and adds it to the project. The namespace is either typed as a
 * new one or picked from the project's namespaces, which Load puts into the combo box. Every input
 * change reruns UpdateControls, which enables OK and sets the error balloon on the name box.
 * FormClosing runs the duplicate checks again, asks about namespaces that differ only by case, and
 * then adds the entity. The caller reads the Entity property after the dialog closes.
 */
using System;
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
    public class NewEntity : Form
    {
        /// <summary>
        /// Project whose Entities and Enumerations are searched for name clashes and to whose
        /// Entities the new entity is added.
        /// </summary>
        private Project _project;
        /// <summary>
        /// Stays null unless an OK close gets past the duplicate and case checks; it is assigned
        /// just before the add is tried.
        /// </summary>
        private Entity _entity;
        /// <summary>
        /// Namespace to preselect or prefill when the form loads; null or empty means nothing is
        /// proposed.
        /// </summary>
        private string _proposedNamespace;
        /// <summary>
        /// Balloon shown on the name box with the current validation error; an InitialDelay of 1
        /// and an AutoPopDelay of int.MaxValue make it appear almost at once and stay up.
        /// </summary>
        private ToolTip _errorToolTip;

        private IContainer components;
        private Label label1;
        private TextBox textBoxEntityName;
        private Button buttonOK;
        private Button buttonCancel;
        private Label label2;
        private RadioButton radioButtonCreateNew;
        private RadioButton radioButtonAddToExisting;
        private TextBox textBoxNewNamespace;
        private ComboBox comboBoxExistingNamespace;

        public NewEntity(Project project, string proposedNamespace)
        {
            InitializeComponent();

            _errorToolTip = new ToolTip();
            _errorToolTip.ShowAlways = true;
            _errorToolTip.InitialDelay = 1;
            _errorToolTip.AutoPopDelay = int.MaxValue;
            _errorToolTip.IsBalloon = true;

            Icon = ImageLibrary.CodeFluentIcon;
            _proposedNamespace = proposedNamespace;
            _project = project;
            comboBoxExistingNamespace.DisplayMember = "FullName";
            // Runs before Load has filled the combo box; Create new is checked by default and the
            // namespace box is empty, so OK starts disabled.
            UpdateControls();
        }

        /// <summary>
        /// Switching the selection unchecks one radio button and checks the other, so both handlers
        /// fire and UpdateControls runs twice; the result is the same either way.
        /// </summary>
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
        /// Enables only the namespace input that matches the checked radio button, so the other one
        /// cannot be edited.
        /// </summary>
        private void UpdateCheckboxes()
        {
            textBoxNewNamespace.Enabled = radioButtonCreateNew.Checked;
            comboBoxExistingNamespace.Enabled = radioButtonAddToExisting.Checked;
        }

        private void NewEntity_Load(object sender, EventArgs e)
        {
            comboBoxExistingNamespace.Items.Clear();
            bool defaultNamespaceFound = false;
            bool existingNamespaceFound = false;

            // A match with the proposed namespace switches to Add to existing and selects that
            // item, and setting SelectedItem raises SelectedIndexChanged, which reruns
            // UpdateControls.
            foreach (Namespace ns in _project.AllNamespaces)
            {
                if (ns.FullName == _project.DefaultNamespace)
                {
                    defaultNamespaceFound = true;
                }
                comboBoxExistingNamespace.Items.Add(ns);
                if (!string.IsNullOrEmpty(_proposedNamespace) && ns.FullName == _proposedNamespace)
                {
                    existingNamespaceFound = true;
                    radioButtonAddToExisting.Checked = true;
                    comboBoxExistingNamespace.SelectedItem = ns;
                }
            }

            // Adds the project's default namespace object when no listed namespace has its full
            // name, so the user can still pick it.
            if (!defaultNamespaceFound)
            {
                comboBoxExistingNamespace.Items.Add(_project.DefaultNamespaceObject);
            }
            // When the proposed namespace is not among the existing ones, it is prefilled as a new
            // namespace and Create new stays checked.
            if (!existingNamespaceFound && !string.IsNullOrEmpty(_proposedNamespace))
            {
                textBoxNewNamespace.Text = _proposedNamespace;
            }
        }

        /// <summary>
        /// OK is enabled only when the chosen namespace input is filled, the name is a non-empty
        /// valid identifier, and no entity or enumeration already has that full name. For example,
        /// name "Order" with new namespace "Sales" is looked up as "Sales.Order" in both
        /// collections.
        /// </summary>
        private void UpdateControls()
        {
            bool existingEntitySameName = false;
            bool existingEnumSameName = false;
            if (radioButtonCreateNew.Checked && string.IsNullOrEmpty(textBoxNewNamespace.Text))
            {
                buttonOK.Enabled = false;
            }
            else if(radioButtonAddToExisting.Checked && comboBoxExistingNamespace.SelectedIndex < 0)
            {
                buttonOK.Enabled = false;
            }
            else
            {
                string ns;
                string asm;
                var clrFullTypeName = GetClrFullTypeName(out ns, out asm);
                existingEntitySameName = _project.Entities[clrFullTypeName] != null;
                existingEnumSameName = _project.Enumerations[clrFullTypeName] != null;

                buttonOK.Enabled =
                    !string.IsNullOrEmpty(textBoxEntityName.Text) &&
                    ConvertUtilities.IsValidIdentifier(textBoxEntityName.Text) &&
                    !existingEntitySameName &&
                    !existingEnumSameName;
            }

            // An error is shown only when OK is disabled and a name has been typed, checked in
            // this order: identifier, enumeration, entity. If OK is disabled only because no
            // namespace is given, error stays null and the tooltip is cleared.
            string error = null;
            if(!buttonOK.Enabled && !string.IsNullOrEmpty(textBoxEntityName.Text))
            {
                if(!ConvertUtilities.IsValidIdentifier(textBoxEntityName.Text))
                {
                    error = "This name is not a valid identifier.";
                }
                else if (existingEnumSameName)
                {
                    error = "There is already an enumeration defined in the model with this full type name.";
                }
                else if(existingEntitySameName)
                {
                    error = "There is already an entity defined in the model with this full type name.";
                }
            }
            _errorToolTip.SetToolTip(textBoxEntityName, error);
        }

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

        public Entity Entity
        {
            get
            {
                return _entity;
            }
        }

        /// <summary>
        /// Returns the first namespace whose full name equals ns ignoring case but not exactly; an
        /// exact match is the same namespace and is skipped. For example, ns "sales" with an
        /// existing "Sales" returns "Sales". NewEnumeration uses this check too.
        /// </summary>
        internal static Namespace CheckIgnoreCaseNamespace(Project project, string ns)
        {
            foreach (Namespace child in project.AllNamespaces)
            {
                if (child.FullName != ns &&
                    string.Compare(child.FullName, ns, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return child;
                }
            }
            return null;
        }

        /// <summary>
        /// Both the name and a typed namespace are trimmed. On the combo path SelectedItem is cast,
        /// so a selection must exist; UpdateControls tests SelectedIndex before calling this
        /// method.
        /// </summary>
        private string GetClrFullTypeName(out string ns, out string asm)
        {
            string name = textBoxEntityName.Text.Trim();
            if (radioButtonCreateNew.Checked)
            {
                ns = textBoxNewNamespace.Text.Trim();
            }
            else
            {
                ns = ((Namespace)comboBoxExistingNamespace.SelectedItem).FullName;
            }

            // ns may be rewritten here and asm receives a value that FormClosing passes to
            // ResolveExistingType; the returned name is built from ns after this call.
            AssemblyUtilities.ParseAssemblyQualifiedNamespace(ref ns, out asm);

            return ns + "." + name;
        }

        /// <summary>
        /// Creation runs only for user or unspecified closes whose DialogResult is OK, as set by
        /// the OK button. Setting e.Cancel keeps the dialog open so the input can be corrected.
        /// </summary>
        private void NewEntity_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason == CloseReason.UserClosing ||
                e.CloseReason == CloseReason.None)
            {
                if (DialogResult == DialogResult.OK)
                {
                    string ns;
                    string asm;
                    var clrFullTypeName = GetClrFullTypeName(out ns, out asm); 

                    // Checked again at close time, right before the add, even though
                    // UpdateControls already tested the same names.
                    if (_project.Entities[clrFullTypeName] != null)
                    {
                        MessageBox.Show(this,
                            "Entity '" + clrFullTypeName + "' already exists in the model", "CodeFluent Entities");
                        e.Cancel = true;
                        return;
                    }
                    if (_project.Enumerations[clrFullTypeName] != null)
                    {
                        MessageBox.Show(this,
                            "There is already an enumeration '" + clrFullTypeName + "' defined in the model", "CodeFluent Entities");
                        e.Cancel = true;
                        return;
                    }

                    // Answering No to the case warning cancels the close; Yes goes on with the
                    // namespace exactly as chosen.
                    Namespace existingIgnoreCase = CheckIgnoreCaseNamespace(_project, ns);

                    if (existingIgnoreCase != null)
                    {
                        if (MessageBox.Show(this, "There is already a namespace '" + existingIgnoreCase.FullName + "' defined in the model. You chose '"
                            + ns + "' as the namespace for this entity, and they only differ by case. Are you sure you want to continue?", "CodeFluent Entities", 
                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                        {
                            e.Cancel = true;
                            return;
                        }
                    }

                    _entity = new Entity();
                    _entity.Name = textBoxEntityName.Text;
                    _entity.Namespace = ns;
                    _entity.ResolveExistingType(asm);

                    // If Add or SetNewTypePart throws the model's exception type, every message
                    // from it is shown and the close is cancelled.
                    try
                    {
                        _project.Entities.Add(_entity);

                        Options.Current.SetNewTypePart(_entity);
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
        /// Disposes the designer container when there is one, then lets the form release its
        /// controls.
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
        /// Builds the fixed layout. OK starts disabled, Create new is checked, and the combo box is
        /// disabled and set to DropDownList, so only listed namespaces can be chosen. OK and Cancel
        /// are also the Accept and Cancel buttons and set DialogResult, which FormClosing reads.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.textBoxEntityName = new TextBox();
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
            this.label1.Size = new Size(65, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "&Entity name:";

            this.textBoxEntityName.AccessibleName = "Name";
            this.textBoxEntityName.Location = new Point(15, 25);
            this.textBoxEntityName.Name = "textBoxEntityName";
            this.textBoxEntityName.Size = new Size(207, 20);
            this.textBoxEntityName.TabIndex = 0;
            this.textBoxEntityName.TextChanged += new EventHandler(this.textBoxEntityName_TextChanged);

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

            this.radioButtonCreateNew.AccessibleName = "Select Create New";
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
            this.Controls.Add(this.textBoxEntityName);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewEntity";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add New Entity";
            this.Load += new EventHandler(this.NewEntity_Load);
            this.FormClosing += new FormClosingEventHandler(this.NewEntity_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
