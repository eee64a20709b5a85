/*
 * Runs a modal dialog that collects a name and a type for a new property of one entity, checks the
 * name as it is typed, and on an OK close builds the Property and adds it to that entity. The type
 * comes from one of two sources: the editable standard-type combo, or the read-only box that only
 * the browse dialog fills. The two radio buttons decide which source is enabled and which one is
 * read. Every edit event goes through UpdateControls, which enables OK and sets an error balloon
 * on the name box. The FormClosing handler does the real work: it may cancel the close, mark the
 * new property as key, and open a relation dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Design;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Design;

namespace GalreTo.Modeler.Design
{
    public partial class NewProperty : Form
    {
        /// <summary>
        /// Target entity, checked for null and set once in the constructor.
        /// </summary>
        Entity _entity;
        /// <summary>
        /// Stays null until an OK close succeeds; callers read it through Property.
        /// </summary>
        Property _property;
        /// <summary>
        /// Balloon that shows why the name is rejected.
        /// </summary>
        ToolTip _errorToolTip;

        public NewProperty(Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            this.InitializeComponent();

            // InitialDelay 1 and AutoPopDelay int.MaxValue make the balloon appear almost at once
            // and stay up.
            this._errorToolTip = new ToolTip();
            this._errorToolTip.ShowAlways = true;
            this._errorToolTip.InitialDelay = 1;
            this._errorToolTip.AutoPopDelay = int.MaxValue;
            this._errorToolTip.IsBalloon = true;

            this.Icon = ImageLibrary.CodeFluentIcon;

            this._entity = entity;

            // Syncs enabled states with the designer default (Standard checked); with an empty
            // name, OK starts disabled.
            this.UpdateCheckboxes();
            this.UpdateControls();

            // Uses the same test FormClosing applies to make the new property a key: no declared
            // key, not lightweight, not project-derived. In that case the key type default is
            // preselected, otherwise the ordinary default; without a project these are "guid" and
            // "string".
            string typeName;
            var declaredKeyProperties = NewProperty.GetDeclaredKeyProperties(entity);
            if (entity.Project != null)
            {
                if ((declaredKeyProperties.Count == 0) && (!entity.IsLightWeight) && (!entity.IsProjectDerived))
                    typeName = entity.Project.DefaultKeyPropertyTypeName;
                else
                    typeName = entity.Project.DefaultPropertyTypeName;
            }
            else
            {
                if ((declaredKeyProperties.Count == 0) && (!entity.IsLightWeight) && (!entity.IsProjectDerived))
                    typeName = "guid";
                else
                    typeName = "string";
            }

            this.comboBoxStandard.SelectedItem = typeName;
        }

        /// <summary>
        /// Builds a new list of the entity's IsKey properties in entity order; callers only use its
        /// Count.
        /// </summary>
        private static List<Property> GetDeclaredKeyProperties(Entity entity)
        {
            var declaredKeyProperties = new List<Property>();
            foreach (Property property in entity.Properties)
            {
                if (property.IsKey)
                {
                    declaredKeyProperties.Add(property);
                }
            }
            return declaredKeyProperties;
        }

        /// <summary>
        /// Fires for both the check and the uncheck of this button, so one switch of mode runs the
        /// refresh twice, once from each radio handler.
        /// </summary>
        private void radioButtonCreateNew_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateCheckboxes();
            this.UpdateControls();
        }

        private void radioButtonAddToExisting_CheckedChanged(object sender, EventArgs e)
        {
            this.UpdateCheckboxes();
            this.UpdateControls();
        }

        /// <summary>
        /// The combo works only in Standard mode and the browse button only in Advanced mode; since
        /// textBoxExisting is read-only, browsing is the only way to set an advanced type.
        /// </summary>
        private void UpdateCheckboxes()
        {
            this.comboBoxStandard.Enabled = this.radioButtonCreateNew.Checked;
            this.buttonBrowse.Enabled = this.radioButtonUseExisting.Checked;
        }

        private void UpdateControls()
        {
            // OK first needs a non-empty type from whichever source the radio buttons select.
            if (this.radioButtonCreateNew.Checked && string.IsNullOrEmpty(this.comboBoxStandard.Text))
            {
                this.buttonOK.Enabled = false;
            }
            else if (this.radioButtonUseExisting.Checked && string.IsNullOrEmpty(this.textBoxExisting.Text))
            {
                this.buttonOK.Enabled = false;
            }
            else 
            {
                // The name must be non-empty, a valid identifier and not reserved, and must differ
                // from the entity name under a case-sensitive != comparison.
                this.buttonOK.Enabled = !string.IsNullOrEmpty(this.textBoxName.Text) && ConvertUtilities.IsValidIdentifier(this.textBoxName.Text)
                    && (!Property.IsReservedName(this.textBoxName.Text)) && (this._entity.Name != this.textBoxName.Text);
            }

            // Looks the name up through the Properties indexer, where a non-null result means it
            // is taken; this overrides every branch above.
            bool duplicate = (this.textBoxName.Text != null) && this._entity.Properties[this.textBoxName.Text] != null;
            if (duplicate)
            {
                this.buttonOK.Enabled = false;
            }

            string s = null;
            // Text is set only when OK is off and a name was typed, and the first failing rule
            // wins: "1a" gets the identifier message even if it would also be a duplicate. If OK
            // is off only because the type is empty, s stays null.
            if (!this.buttonOK.Enabled)
            {
                if (!string.IsNullOrEmpty(this.textBoxName.Text))
                {
                    if (!ConvertUtilities.IsValidIdentifier(this.textBoxName.Text))
                    {
                        s = "This name is not a valid identifier.";
                    }
                    else if (this._entity.Name == this.textBoxName.Text)
                    {
                        s = "A property name cannot be the same as its entity.";
                    }
                    else if (Property.IsReservedName(this.textBoxName.Text))
                    {
                        s = "The name '" + this.textBoxName.Text + "' is reserved and cannot be used as a property name.";
                    }
                    else if (duplicate)
                    {
                        s = "There is already a property with this name in the entity.";
                    }
                }
            }

            this._errorToolTip.SetToolTip(this.textBoxName, s);
        }

        private void textBoxName_TextChanged(object sender, EventArgs e)
        {
            this.UpdateControls();
        }

        private void textBoxExisting_TextChanged(object sender, EventArgs e)
        {
            this.UpdateControls();
        }

        public Property Property
        {
            get
            {
                return this._property;
            }
        }

        private void NewProperty_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only a user or programmatic close with DialogResult OK, which the OK button sets,
            // creates the property.
            if ((e.CloseReason == CloseReason.UserClosing) || (e.CloseReason == CloseReason.None))
            {
                if (this.DialogResult == DialogResult.OK)
                {
                    try
                    {
                        var name = this.textBoxName.Text;

                        string typeName;
                        if (radioButtonCreateNew.Checked)
                        {
                            // The type name is trimmed, but the property name above is used
                            // exactly as typed.
                            typeName = this.comboBoxStandard.Text.Trim();
                        }
                        else
                        {
                            typeName = this.textBoxExisting.Text.Trim();
                        }

                        // Checks for a duplicate again at close time; e.Cancel keeps the dialog
                        // open so the name can be changed.
                        if (this._entity.Properties[name] != null)
                        {
                            MessageBox.Show(this, "Property '" + name + "' already exists for entity '" + _entity.ClrFullTypeName + "'", "CodeFluent Entities");
                            e.Cancel = true;
                            return;
                        }

                        this._property = new Property();
                        this._property.Name = name;
                        this._property.TypeName = typeName;

                        // IsKey is set before the Add, and only when the entity still has no key
                        // and the property reports CanBeKey.
                        var declaredKeyProperties = NewProperty.GetDeclaredKeyProperties(this._entity);
                        if ((declaredKeyProperties.Count == 0) && (!this._entity.IsLightWeight) && (!this._entity.IsProjectDerived) && (this._property.CanBeKey))
                        {
                            this._property.IsKey = true;
                        }

                        this._entity.Properties.Add(this._property);
                        // After Add the property must point back to its entity; if not, the
                        // exception reaches the catch below.
                        if (this._property.Entity == null)
                            throw new CodeFluentInternalException();

                        if (this._entity.Project != null)
                        {
                            // Resolves the type among project types, either as an entity directly
                            // or as a set's item entity; anything else opens no relation dialog.
                            Entity entity = this._entity.Project.Types[typeName] as Entity;
                            if (entity == null)
                            {
                                Set set = this._entity.Project.Types[typeName] as Set;
                                if (set != null)
                                {
                                    entity = set.ItemEntity;
                                }
                            }

                            if (entity != null)
                            {
                                // Offers a relation only when both sides are non-lightweight and
                                // the property is persistent; the dialog's result is ignored and
                                // the close goes on.
                                if ((entity.IsLightWeight == false) && (this._property.Entity.IsLightWeight == false) && (this._property.IsPersistent))
                                {
                                    NewRelation NewRelationForm = new NewRelation(entity, this._property, null);
                                    NewRelationForm.ShowDialog(this);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reports the error and then rethrows it out of the closing handler; by
                        // then _property may already be created and added.
                        ExceptionHandler.HandleException(ex);
                        throw;
                    }
                }
            }
        }

        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            // Offers entity, set, primitive and blob types; setting the text below raises
            // textBoxExisting_TextChanged, which re-validates.
            TypeNameForm typeNameForm = new TypeNameForm(this._entity.Project, null, TypeNameControlOptions.Entity | TypeNameControlOptions.Set | TypeNameControlOptions.Primitive | TypeNameControlOptions.Blob);
            if (typeNameForm.ShowDialog(this) == DialogResult.Cancel)
                return;

            this.textBoxExisting.Text = typeNameForm.TypeName;
        }

        /// <summary>
        /// Together with DropDownClosed and TextUpdate, this covers picking from the list, closing
        /// the list and typing, so OK tracks the combo text.
        /// </summary>
        private void comboBoxStandard_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.UpdateControls();
        }

        private void comboBoxStandard_DropDownClosed(object sender, EventArgs e)
        {
            this.UpdateControls();
        }

        private void comboBoxStandard_TextUpdate(object sender, EventArgs e)
        {
            this.UpdateControls();
        }

        
    }
}
