/*
 * A list box of an entity's forms, headed by a no-form item whose value is "_", which FormName
 * reports as null. SelectForm remembers the requested name and, when no value matches ignoring
 * case, selects the no-form item. AddForms rebuilds the items with the forms sorted by text and
 * preselects the remembered form.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using GalreTo.Runtime.SharePoint.Resources;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class FormListBox : ListBox
    {
        public const string UnselectValue = "_";
        private string _selectedFormName;
        private GalreToEntityDescriptor _entity;

        public FormListBox()
        {
        }

        public GalreToEntityDescriptor Entity
        {
            get { return this._entity; }
            set { this._entity = value; }
        }

        public virtual bool Unselect()
        {
            foreach (ListItem item in this.Items)
                if (string.Compare(item.Value, FormListBox.UnselectValue, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    this.ClearSelection();
                    item.Selected = true;
                    return true;
                }

            return false;
        }

        public string FormName
        {
            get
            {
                if (this.SelectedValue == FormListBox.UnselectValue)
                    return null;

                return this.SelectedValue;
            }
        }

        /// <summary>
        /// Returns false when no item matches, after falling back to the no-form item.
        /// </summary>
        public virtual bool SelectForm(string formName)
        {
            this._selectedFormName = formName;

            foreach (ListItem item in this.Items)
                if (string.Compare(item.Value, formName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    this.ClearSelection();
                    item.Selected = true;
                    return true;
                }

            this.Unselect();
            return false;
        }

        /// <summary>
        /// Entity must be set first; the existing items are replaced.
        /// </summary>
        public virtual void AddForms()
        {
            if (this._entity == null)
                throw new InvalidOperationException();

            this.Items.Clear();

            ListItem unselectedItem = new ListItem(SR.GetString("editorPartNoForm"), FormListBox.UnselectValue);
            this.Items.Add(unselectedItem);

            List<ListItem> items = new List<ListItem>();

            foreach (GalreToFormDescriptor form in this._entity.Forms)
            {
                ListItem item = new ListItem(form.DisplayName, form.Key);
                items.Add(item);
                // Lets a SelectForm call made before AddForms take effect once items exist; this
                // match is case-sensitive, unlike SelectForm's.
                item.Selected = this._selectedFormName != null && this._selectedFormName == form.Key;
            }

            // Only the form items are sorted, so the no-form item stays first.
            items.Sort(new MethodListBox.TextItemSorter());
            this.Items.AddRange(items.ToArray());
        }
    }
}
