/*
 * A dialog that deletes a relation between two entity properties and lets the user choose what
 * happens to the property on each side. The constructor needs a relation and builds two option
 * captions from the property names. OK stays disabled until a radio button's CheckedChanged
 * handler runs UpdateState. On OK, OnOKButton deletes the relation and then, per the chosen
 * option, each side's property is removed from its entity, has its TypeName reset and its
 * relations cleared, or only has its relations cleared.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace GalreTo.Model.Design
{
    /// <summary>
    /// Provides a Delete <see cref="Relation"/> dialog.
    /// </summary>
    public partial class DeleteRelation : Form
    {
        /// <summary>
        /// Set once by the constructor and read by OnOKButton, which acts on this relation and its
        /// two properties.
        /// </summary>
        private Relation _relation;

        #region Ctor
        /// <summary>
        /// Initialize the Delete <see cref="Relation"/> dialog.
        /// </summary>
        /// <param name="relation">The <see cref="Relation"/> to delete.</param>
        public DeleteRelation(Relation relation)
        {
            // Checked before InitializeComponent, so a null relation fails before any control is
            // created.
            if (relation == null)
                throw new ArgumentNullException(SytaRa.License.Handler.GetValue<string>(2577, Assembly.GetExecutingAssembly()));

            InitializeComponent();

            Icon = ImageLibrary.CodeFluentIcon;

            _relation = relation;

            // The caption reads relation.Property.Name and relation.RelatedProperty.Name, so both
            // properties must be non-null here.
            _parentAndRelationRadioButton.Text =
                SytaRa.License.Handler.GetValue<string>(3293, Assembly.GetExecutingAssembly()) + relation.Property.Name +
                SytaRa.License.Handler.GetValue<string>(1236, Assembly.GetExecutingAssembly()) + relation.RelatedProperty.Name +
                SytaRa.License.Handler.GetValue<string>(3138, Assembly.GetExecutingAssembly());

            // When the related property is unspecified, the caption names only the relation's own
            // property; otherwise it names both, related property first.
            if (relation.RelatedProperty.IsUnspecified)
                _parentRadioButton.Text =
                    SytaRa.License.Handler.GetValue<string>(2245, Assembly.GetExecutingAssembly()) + relation.Property.Name +
                    SytaRa.License.Handler.GetValue<string>(2545, Assembly.GetExecutingAssembly());
            else
                _parentRadioButton.Text =
                    SytaRa.License.Handler.GetValue<string>(3293, Assembly.GetExecutingAssembly()) + relation.RelatedProperty.Name +
                    SytaRa.License.Handler.GetValue<string>(1236, Assembly.GetExecutingAssembly()) + relation.Property.Name +
                    SytaRa.License.Handler.GetValue<string>(2545, Assembly.GetExecutingAssembly());
        }
        #endregion Ctor

        #region Methods
        /// <summary>
        /// No option starts checked and the designer disables OK, so the user has to pick one of
        /// the five options before confirming.
        /// </summary>
        private void UpdateState()
        {
            _okButton.Enabled = _onlyRelationRadioButton.Checked ||
                _parentAndRelationRadioButton.Checked ||
                _parentRadioButton.Checked ||
                _relationRadioButton.Checked ||
                _noneRadioButton.Checked;
        }
        #endregion Methods

        #region Handlers
        private void OnOKButton(object sender, EventArgs e)
        {
            // The relation is deleted whichever option is chosen; the branches below only decide
            // what happens to the two properties.
            _relation.Delete();

            // A side is handled only if its property exists and is not unspecified. For example,
            // an unspecified RelatedProperty makes relProp null, so every branch leaves that side
            // alone.
            Property prop = _relation.Property != null && !_relation.Property.IsUnspecified ? _relation.Property : null;
            Property relProp = _relation.RelatedProperty != null && !_relation.RelatedProperty.IsUnspecified ? _relation.RelatedProperty : null;

            if (_onlyRelationRadioButton.Checked)
            {
                // This option removes both properties from their entities.
                if (prop != null)
                {
                    _relation.Entity.Properties.Remove(prop);
                }

                if (relProp != null)
                {
                    _relation.RelatedEntity.Properties.Remove(relProp);
                }
            }
            else if (_parentAndRelationRadioButton.Checked)
            {
                // Removes the own property, but keeps the related property on its entity with its
                // TypeName reset to the handler string and its relations cleared.
                if (prop != null)
                {
                    _relation.Entity.Properties.Remove(prop);
                }

                if (relProp != null)
                {
                    relProp.TypeName = SytaRa.License.Handler.GetValue<string>(1480, Assembly.GetExecutingAssembly());
                    relProp.ClearRelations();
                }
            }
            else if (_parentRadioButton.Checked)
            {
                // Mirrors the previous branch: the related property is removed and the own
                // property is kept with its type reset.
                if (relProp != null)
                {
                    _relation.RelatedEntity.Properties.Remove(relProp);
                }

                if (prop != null)
                {
                    prop.TypeName = SytaRa.License.Handler.GetValue<string>(1480, Assembly.GetExecutingAssembly());
                    prop.ClearRelations();
                }
            }
            else if (_relationRadioButton.Checked)
            {
                // Keeps both properties, resetting the TypeName and clearing the relations on
                // each.
                if (prop != null)
                {
                    prop.TypeName = SytaRa.License.Handler.GetValue<string>(1480, Assembly.GetExecutingAssembly());
                    prop.ClearRelations();
                }

                if (relProp != null)
                {
                    relProp.TypeName = SytaRa.License.Handler.GetValue<string>(1480, Assembly.GetExecutingAssembly());
                    relProp.ClearRelations();
                }
            }
            else if (_noneRadioButton.Checked)
            {
                // Keeps both properties and their TypeName and only clears their relations.
                if (prop != null)
                {
                    prop.ClearRelations();
                }

                if (relProp != null)
                {
                    relProp.ClearRelations();
                }
            }
        }

        /// <summary>
        /// Each of the five CheckedChanged handlers only recomputes whether OK is enabled.
        /// </summary>
        private void OnOnlyRelationRadioButton(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void OnParentAndRelationRadioButton(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void OnParentRadioButton(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void OnRelationRadioButton(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void OnNoneRadioButton(object sender, EventArgs e)
        {
            UpdateState();
        }
        #endregion Handlers
    }
}
