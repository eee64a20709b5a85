/*
 * A modal dialog that collects a name and a binding expression for a new view property on a given
 * entity. Each edit of the expression is handled by exactly one of two handlers, chosen by whether
 * auto completion is enabled. Both handlers re-evaluate the OK button and redisplay the expression
 * as a resolved, bracketed property path. The auto completion path also rebuilds the suggestion
 * list from the entity reached by the last parsed property. When the form closes with OK, the name
 * is checked against ExistingNames. The checkbox choice is written to the shared options and saved
 * to configuration at once.
 */
using GalreTo.Runtime;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using GalreTo.Model;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Design;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Form used to create new <see cref="ViewProperty"/> instances.
    /// </summary>
    public class NewViewProperty : Form
    {
        private IContainer components;
        private Label label1;
        private Button buttonOK;
        private Button buttonCancel;
        private Label label2;
        private TextBox textBoxPath;
        private Label label3;
        internal TextBox textBoxName;
        internal TextBox textBoxExpression;
        private CheckBox checkBoxAutoCompletion;
        private Entity _entity;
        private AutoCompletion _ac;
        internal string ViewName;
        internal List<string> ExistingNames = new List<string>();

        /// <summary>
        /// Creates a new, empty, <see cref="ViewProperty"/> instance.
        /// </summary>
        /// <param name="entity">The <see cref="Entity"/> the new <see cref="ViewProperty"/> will be attached to.</param>
        public NewViewProperty(Entity entity)
        {
            // The entity is required because both suggestion building and path resolution parse
            // the expression against it.
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            _entity = entity;

            // Controls must exist before UpdateControls and the AutoCompletion below read them.
            // Since both text boxes start empty, UpdateControls leaves OK disabled.
            InitializeComponent();

            this.Icon = ImageLibrary.GalreToIcon;

            UpdateControls();

            _ac = new AutoCompletion(textBoxExpression);
            _ac.IsEnabled = Options.Current.UseViewPropertyAutoCompletion;
            // If the stored option is true, this raises CheckedChanged, which writes the same
            // value back to the options and saves them again.
            checkBoxAutoCompletion.Checked = _ac.IsEnabled;
            _ac.Images = ImageLibrary.Images;
            _ac.TextChanged += new EventHandler(AutoCompletionTextChanged);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the auto completion is enabled.
        /// </summary>
        /// <value>
        /// A value indicating whether the auto completion is enabled.
        /// </value>
        public bool AutoCompletionEnabled
        {
            // Reports false once the form is disposed, because _ac is nulled there.
            get
            {
                if (_ac == null)
                {
                    return false;
                }
                return _ac.IsEnabled;
            }
            set
            {
                if (_ac != null)
                {
                    _ac.IsEnabled = value;
                }
            }
        }

        /// <summary>
        /// Releases the resources used by the form.
        /// </summary>
        /// <param name="disposing">Indicates whether the member was called from System.IDisposable.Dispose().</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
            // _ac is disposed after the base form and then nulled. Every handler tests _ac for
            // null, so events arriving after disposal do nothing.
            if (_ac != null)
            {
                _ac.Dispose();
                _ac = null;
            }
        }

        /// <summary>
        /// Rebuilds the suggestion list and preselects the first non-metadata property, in
        /// AllProperties order, whose name starts with match ignoring case. For example, match "na"
        /// over Id, Name and NameAlt selects Name. An empty match selects nothing.
        /// </summary>
        private void AddProperties(Entity entity, string match)
        {
            if (_ac == null)
                return;
            _ac.Items.Clear();
            _ac.SelectedItem = null;
            AutoCompletion.AutoCompletionItem item;
            foreach (Property property in entity.AllProperties)
            {
                if (!property.IsMetaData)
                {
                    item = AddProperty(property, match);
                    if (_ac.SelectedItem == null)
                    {
                        if (match.Length > 0 && item.Text.StartsWith(match, StringComparison.OrdinalIgnoreCase))
                        {
                            _ac.SelectedItem = item;
                        }
                    }
                }
            }
        }

        private AutoCompletion.AutoCompletionItem AddProperty(Property property, string match)
        {
            AutoCompletion.AutoCompletionItem item = new AutoCompletion.AutoCompletionItem();
            item.ImageIndex = ImageLibrary.GetImageIndex(property);
            item.Text = property.Name;
            item.ToolTipTitle = property.Entity.ClrFullTypeName;
            item.ToolTip = property.DisplayTypeName + " " + property.Name;
            // The tooltip's second line comes from the "_doc" message, falling back to the
            // "_default" message. It is appended only when it differs from the property name
            // ignoring case, so a default message "name" on property Name adds nothing.
            string propertyText = property.GetMessageValue("_doc", System.Globalization.CultureInfo.CurrentUICulture, null);
            if (propertyText == null)
            {
                GalreTo.Model.Message m = property.GetMessage("_default", System.Globalization.CultureInfo.CurrentUICulture);
                if (m != null)
                {
                    propertyText = m.Value;
                }
            }
            if ((propertyText != null) && (string.Compare(propertyText, property.Name, StringComparison.OrdinalIgnoreCase) != 0))
            {
                item.ToolTip += Environment.NewLine + propertyText;
            }
            _ac.Items.Add(item);
            return item;
        }

        internal void UpdateControls()
        {
            // OK needs both a name and an expression; whitespace-only text still counts as text.
            this.buttonOK.Enabled = !string.IsNullOrEmpty(this.textBoxName.Text) && !string.IsNullOrEmpty(this.textBoxExpression.Text);
        }

        private void textBoxName_TextChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        private static Point GetSelectionPoint(TextBox textBox)
        {
            using (Graphics g = Graphics.FromHwnd(textBox.Handle))
            {
                SizeF s = g.MeasureString(textBox.Text.Substring(0, textBox.SelectionStart), textBox.Font);
                return new Point((int)(s.Width + textBox.Location.X), (int)(s.Height + textBox.Location.Y));
            }
        }

        private void NewViewProperty_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The duplicate check runs only for user-initiated or unspecified closes that ended
            // with OK, and only while ViewProperty is null.
            if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.None)
            {
                if (this.DialogResult == DialogResult.OK)
                {
                    try
                    {
                        if (this.ViewProperty == null)
                        {
                            // we create a new one, let's make sure the name is not already taken
                            if (this.ExistingNames.IndexOf(textBoxName.Text) >= 0)
                            {
                                string s;
                                // The message ends with " 'Orders'" when ViewName is "Orders", and
                                // with "." when ViewName is null or empty.
                                if (!string.IsNullOrEmpty(this.ViewName))
                                    s = " '" + this.ViewName + "'";
                                else
                                    s = ".";
                                MessageBox.Show(this, "View property '" + textBoxName.Text + "' already exists for view" + s, "GalreTo Entities");
                                // Cancelling the close keeps the dialog open so the name can be
                                // edited.
                                e.Cancel = true;
                                return;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The exception is reported and then rethrown, so it still propagates to
                        // the caller.
                        ExceptionHandler.HandleException(ex);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the added <see cref="ViewProperty"/>.
        /// </summary>
        /// <value>
        /// The added <see cref="ViewProperty"/>.
        /// </value>
        public ViewProperty ViewProperty
        {
            get;
            private set;
        }

        private void AutoCompletionTextChanged(object sender, EventArgs e)
        {
            // This handler and textBoxExpression_TextChanged test opposite values of IsEnabled, so
            // each edit is processed by exactly one of them.
            if (_ac != null && _ac.IsEnabled)
            {
                UpdateControls();
                UpdateAutoComplete();
                UpdatePath();
            }
        }

        private void UpdateAutoComplete()
        {
            string text = this.textBoxExpression.Text;
            Property[] properties;
            string match;
            // With IgnoreMatch, the text is split into resolved properties and a leftover match
            // string; the match only drives the preselection in AddProperties.
            _entity.ParseBindingPath(text, BindingPathOptions.IgnoreMatch, out properties, out match);
            Entity ent;
            if (properties == null || properties.Length == 0)
            {
                ent = _entity;
            }
            else
            {
                // The last resolved property chooses the entity to suggest from: its ProjectEntity
                // if set, otherwise the item entity of its ProjectSet. If neither exists, no list
                // is shown.
                Property property = properties[properties.Length - 1];
                ent = property.ProjectEntity;
                if (ent == null && property.ProjectSet != null)
                {
                    ent = property.ProjectSet.ItemEntity;
                }
            }
            if (ent != null)
            {
                AddProperties(ent, match);
                if (_ac != null)
                {
                    _ac.Show();
                }
            }
        }

        private string NormalizePath()
        {
            string text = this.textBoxExpression.Text.Trim();
            // Trailing dots are stripped, so "Customer.Address." becomes "Customer.Address" before
            // it is parsed with Default options.
            while (text.EndsWith("."))
            {
                text = text.Substring(0, text.Length - 1);
            }
            return text;
        }

        private void UpdatePath()
        {
            string text = NormalizePath();
            Property[] properties;
            // On success, each property name is bracketed and the parts are joined with dots, for
            // example "[Customer].[Address]". On failure, the path box is cleared.
            if (_entity.ParseBindingPath(text, BindingPathOptions.Default, out properties))
            {
                StringBuilder b = new StringBuilder();
                foreach (Property p in properties)
                {
                    if (b.Length > 0)
                    {
                        b.Append('.');
                    }
                    b.Append('[');
                    b.Append(p.Name);
                    b.Append(']');
                }
                textBoxPath.Text = b.ToString();
            }
            else
            {
                textBoxPath.Text = string.Empty;
            }
        }

        private void checkBoxAutoCompletion_CheckedChanged(object sender, EventArgs e)
        {
            // The preference is saved at once, so it persists even if the dialog is cancelled.
            Options.Current.UseViewPropertyAutoCompletion = checkBoxAutoCompletion.Checked;
            Options.Current.SerializeToConfiguration();
            if (_ac != null)
            {
                _ac.IsEnabled = checkBoxAutoCompletion.Checked;
            }
        }

        private void textBoxExpression_TextChanged(object sender, EventArgs e)
        {
            // Used only while auto completion is off; there is no suggestion list to refresh in
            // that state.
            if (_ac != null && !_ac.IsEnabled)
            {
                UpdateControls();
                UpdatePath();
            }
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.textBoxName = new System.Windows.Forms.TextBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.textBoxExpression = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.textBoxPath = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.checkBoxAutoCompletion = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(78, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "&Property name:";
            // 
            // textBoxName
            // 
            this.textBoxName.AccessibleName = "Name";
            this.textBoxName.Location = new System.Drawing.Point(15, 25);
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(109, 20);
            this.textBoxName.TabIndex = 1;
            this.textBoxName.TextChanged += new System.EventHandler(this.textBoxName_TextChanged);
            // 
            // buttonOK
            // 
            this.buttonOK.AccessibleName = "OK";
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Enabled = false;
            this.buttonOK.Location = new System.Drawing.Point(88, 136);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(75, 23);
            this.buttonOK.TabIndex = 7;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.AccessibleName = "Cancel";
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(169, 136);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(75, 23);
            this.buttonCancel.TabIndex = 8;
            this.buttonCancel.Text = "&Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // textBoxExpression
            // 
            this.textBoxExpression.AcceptsReturn = true;
            this.textBoxExpression.AcceptsTab = true;
            this.textBoxExpression.AccessibleName = "Name";
            this.textBoxExpression.Location = new System.Drawing.Point(15, 67);
            this.textBoxExpression.Name = "textBoxExpression";
            this.textBoxExpression.Size = new System.Drawing.Size(306, 20);
            this.textBoxExpression.TabIndex = 4;
            this.textBoxExpression.TextChanged += new System.EventHandler(this.textBoxExpression_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 51);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(98, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "&Binding expression:";
            // 
            // textBoxPath
            // 
            this.textBoxPath.AccessibleName = "Name";
            this.textBoxPath.Enabled = false;
            this.textBoxPath.Location = new System.Drawing.Point(15, 110);
            this.textBoxPath.Name = "textBoxPath";
            this.textBoxPath.Size = new System.Drawing.Size(306, 20);
            this.textBoxPath.TabIndex = 6;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 94);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(79, 13);
            this.label3.TabIndex = 5;
            this.label3.Text = "Resolved path:";
            // 
            // checkBoxAutoCompletion
            // 
            this.checkBoxAutoCompletion.AutoSize = true;
            this.checkBoxAutoCompletion.Location = new System.Drawing.Point(196, 50);
            this.checkBoxAutoCompletion.Name = "checkBoxAutoCompletion";
            this.checkBoxAutoCompletion.Size = new System.Drawing.Size(125, 17);
            this.checkBoxAutoCompletion.TabIndex = 3;
            this.checkBoxAutoCompletion.Text = "Use Auto Completion";
            this.checkBoxAutoCompletion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.checkBoxAutoCompletion.UseVisualStyleBackColor = true;
            this.checkBoxAutoCompletion.CheckedChanged += new System.EventHandler(this.checkBoxAutoCompletion_CheckedChanged);
            // 
            // NewViewProperty
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(333, 170);
            this.Controls.Add(this.checkBoxAutoCompletion);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.textBoxPath);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.textBoxExpression);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewViewProperty";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add New View Property";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NewViewProperty_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
