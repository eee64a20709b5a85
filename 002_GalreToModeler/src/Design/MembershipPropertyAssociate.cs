/*
 * Offers a dialog for picking which of an entity's properties will fill one membership property
 * slot. The constructor builds the candidate list once from the entity's properties and fills the
 * drop-down sorted by name. OK stays disabled until an item is selected. After the dialog closes,
 * the caller reads SelectedProperty. Auto Create closes the dialog with DialogResult.Retry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace GalreTo.Modeler.Design
{
    using GalreTo.Model;
    using GalreTo.Model.Design;

    internal partial class MembershipPropertyAssociate : Form
    {
        private class PropertyComparer : IComparer<Property>
        {
            /// <summary>
            /// Orders candidates by Name using string.CompareTo, which is culture-sensitive; it
            /// assumes neither property nor Name is null.
            /// </summary>
            int IComparer<Property>.Compare(Property x, Property y)
            {
                return x.Name.CompareTo(y.Name);
            }
        }

        private Entity _entity;
        private MembershipEntities.TypeProperty _property;
        private Dictionary<string, Property> _existing;

        public MembershipPropertyAssociate(Entity entity, Dictionary<string, Property> existing, MembershipEntities.TypeProperty property)
        {
            this._existing = existing;
            this._entity = entity;
            this._property = property;
            this.InitializeComponent();

            this.Icon = ImageLibrary.GalreToIcon;

            List<Property> list = new List<Property>();
            if (this._entity != null)
            {
                foreach (Property xprop in this._entity.Properties)
                {
                    // Candidates must be persistent, must not be metadata, and must not already be
                    // a value in the existing map, so one property cannot fill two membership
                    // slots.
                    if (!xprop.IsMetaData && !this._existing.Values.Contains(xprop) && xprop.IsPersistent)
                    {
                        // A null ExpectedType accepts any type; otherwise the CLR full type name
                        // must match exactly.
                        if ((property.ExpectedType == null) || (xprop.ClrFullTypeName == property.ExpectedType))
                        {
                            list.Add(xprop);
                        }
                    }
                }
            }

            list.Sort(new PropertyComparer());

            this.comboBoxProperties.DisplayMember = "DisplayName";
            foreach (Property prop in list)
            {
                this.comboBoxProperties.Items.Add(prop);
            }

            // Nothing is selected yet, so this disables OK.
            this.UpdateControls();

            this.labelDescription.Text = "'" + property.CanonicalName + "' property match:";
        }

        public Property SelectedProperty
        {
            // Null when no item is selected, for example when the filter left the list empty.
            get { return (Property)this.comboBoxProperties.SelectedItem; }
        }


        private void UpdateControls()
        {
            this.buttonOK.Enabled = (this.comboBoxProperties.SelectedIndex >= 0);
        }

        private void MembershipPropertyAssociate_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void comboBoxProperties_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.UpdateControls();
        }
    }
}
