/*
 * Provides a list box of an entity's views, headed by a "no view" item whose value is "_".
 * AddViews rebuilds the items from Entity.Views, keeping only views that match Filter, and sorts
 * them. SelectView and Unselect move the selection, and ViewName reads it back as null for the "no
 * view" item.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;

using System.Collections.Generic;

using Microsoft.SharePoint;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class ViewListBox : ListBox
    {
        public ViewListBox()
        {
        }

        /// <summary>
        /// Gets or sets the filter used to limit the list of views in the collection.
        /// </summary>
        [DefaultValue(ViewOptions.None)]
        public ViewOptions Filter
        {
            get
            {
                // An unset filter reads as None, which keeps every view.
                object o = ViewState["Filter"];
                if (o != null)
                {
                    return (ViewOptions)o;
                }
                return ViewOptions.None;
            }
            set
            {
                ViewState["Filter"] = value;
            }
        }

        private GalreToEntityDescriptor _entity;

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

        public const string UnselectValue = "_";

        public virtual bool Unselect()
        {
            foreach (ListItem item in Items)
            {
                // The match ignores case. The method returns false when no "_" item exists, for
                // example before AddViews has run.
                if (string.Compare(item.Value, UnselectValue, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ClearSelection();
                    item.Selected = true;
                    return true;
                }
            }
            return false;
        }

        public string ViewName
        {
            get
            {
                // The "no view" item reads as null. With nothing selected, SelectedValue is an
                // empty string.
                if (SelectedValue == UnselectValue)
                {
                    return null;
                }
                return SelectedValue;
            }
        }

        private string _selectedViewName;
        
        public virtual bool SelectView(string ViewName)
        {
            // The name is kept so a later AddViews can preselect that view, even if the view is
            // not in the list yet.
            _selectedViewName = ViewName;
           
            // Unlike AddViews, this match ignores case. When nothing matches, the "no view" item
            // is selected and false is returned.
            foreach (ListItem item in Items)
            {
                if (string.Compare(item.Value, ViewName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ClearSelection();
                    item.Selected = true;
                    return true;
                }
            }
            Unselect();
            return false;
        }

        public virtual void AddViews()
        {
            if (_entity == null)
            {
                // Views come from the entity, so it must be set first.
                throw new InvalidOperationException();
            }

            // Clearing drops earlier selections, so only _selectedViewName can carry a selection
            // across a rebuild.
            Items.Clear();
            ListItem item = new ListItem(Resources.SR.GetString("editorPartNoView"), UnselectValue);
            Items.Add(item);

            List<ListItem> temp = new List<ListItem>();
            foreach (GalreToViewDescriptor view in _entity.Views)
            {
                if (Filter != ViewOptions.None)
                {
                    // A view stays only if its options contain every flag in Filter: with Filter
                    // A|B, a view that has only A is skipped.
                    if ((view.Options & Filter) != Filter)
                    {
                        continue;
                    }
                }
                
                item = new ListItem(view.DisplayName, view.Key);
                temp.Add(item);
                // The preselection compares keys exactly, with case.
                item.Selected = (_selectedViewName != null && _selectedViewName == view.Key);
            }

            // Only the views are sorted. The "no view" item was added first and stays at the top.
            temp.Sort(new MethodListBox.TextItemSorter());
            Items.AddRange(temp.ToArray());
        }
    }
}
