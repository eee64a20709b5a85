/*
 * Lists an entity's methods for selection, headed by a "no method" entry whose value is "_".
 * AddMethods requires Entity to be set. It rebuilds the items from those methods that carry every
 * option bit in Filter and sorts them by display text. SelectMethod records a method key so a
 * later AddMethods call can preselect it. MethodName returns the selected key, or null for the "no
 * method" entry. Filter persists in view state, while Entity is a plain field that must be
 * assigned again on every request.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI.WebControls;
using GalreTo.Runtime.SharePoint.Resources;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class MethodListBox : ListBox
    {
        /// <summary>
        /// This value is reserved for the "no method" item, which AddMethods always places first.
        /// </summary>
        public const string UnselectValue = "_";

        string _selectedMethodName;
        GalreToEntityDescriptor _entity;

        public MethodListBox()
        {
        }

        [DefaultValue(MethodOptions.None)]
        public MethodOptions Filter
        {
            get
            {
                object value = ViewState["Filter"];
                // When no filter is stored, the value defaults to None, which AddMethods treats as
                // accepting every method.
                if (value != null)
                {
                    return (MethodOptions)value;
                }
                return MethodOptions.None;
            }
            set
            {
                ViewState["Filter"] = value;
            }
        }

        public GalreToEntityDescriptor Entity
        {
            get
            {
                return _entity;
            }
            set
            {
                _entity = value;
            }
        }

        public virtual bool Unselect()
        {
            foreach (ListItem item in Items)
            {
                // The match is case-insensitive. The method returns false when the list has not
                // been built yet and the item is therefore absent.
                if (string.Compare(item.Value, UnselectValue, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ClearSelection();
                    item.Selected = true;
                    return true;
                }
            }
            return false;
        }

        public string MethodName
        {
            get
            {
                // The "no method" item maps to null. With nothing selected at all, SelectedValue
                // is an empty string, and that empty string is what gets returned.
                if (SelectedValue == UnselectValue)
                {
                    return null;
                }
                return SelectedValue;
            }
        }

        public virtual bool SelectMethod(string methodName)
        {
            // The key is remembered before the search so that AddMethods, if it runs afterwards,
            // can still preselect it.
            _selectedMethodName = methodName;
            foreach (ListItem item in Items)
            {
                if (string.Compare(item.Value, methodName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ClearSelection();
                    item.Selected = true;
                    return true;
                }
            }
            // When no item matches, selection falls back to the "no method" entry if that entry
            // exists.
            Unselect();
            return false;
        }

        public virtual void AddMethods()
        {
            if (_entity == null)
            {
                throw new InvalidOperationException();
            }

            Items.Clear();
            ListItem item = new ListItem(Resources.SR.GetString("editorPartNoMethod"), UnselectValue);
            Items.Add(item);

            List<ListItem> itemList = new List<ListItem>();
            foreach (GalreToMethodDescriptor method in _entity.Methods)
            {
                // A method passes only if it has all of the Filter's flags. For example, a Filter
                // of A|B rejects a method whose Options hold only A.
                if ((Filter == MethodOptions.None) || ((method.Options & Filter) == Filter))
                {
                    item = new ListItem(method.DisplayName, method.Key);
                    item.Attributes["title"] = method.Signature;
                    itemList.Add(item);
                    // This preselection match is case-sensitive, whereas SelectMethod's search
                    // over existing items ignores case.
                    item.Selected = _selectedMethodName != null && _selectedMethodName == method.Key;
                }
            }

            // Only the method items are sorted, so the "no method" item added earlier stays at the
            // top.
            itemList.Sort(new TextItemSorter());
            Items.AddRange(itemList.ToArray());
        }

        internal class TextItemSorter : IComparer<ListItem>
        {
            int IComparer<ListItem>.Compare(ListItem x, ListItem y)
            {
                // An empty x text sorts first; otherwise the texts are compared with
                // culture-sensitive ordering.
                if (string.IsNullOrEmpty(x.Text))
                {
                    return -1;
                }
                return x.Text.CompareTo(y.Text);
            }
        }
    }
}
