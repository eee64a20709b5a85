/*
 * Auto-posting drop-down listing the forms of an entity, or of a method when no entity is set,
 * headed by a placeholder item for 'no form'. SelectForm remembers the requested name so that a
 * later rebuild by AddForms can preselect it, and FormName reports the current choice.
 */
using System;
using System.Text;
using System.Web.UI.WebControls;
using GalreTo.Runtime.SharePoint.Resources;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class FormDropDown : DropDownList
    {
        /// <summary>
        /// Value of the placeholder item that AddForms always puts first; FormName returns it when
        /// no form is chosen.
        /// </summary>
        public const string UnselectName = "_";

        /// <summary>
        /// Initializes a new instance of the <see cref="FormDropDown"/> class.
        /// </summary>
        public FormDropDown()
            :
            base()
        {
            AutoPostBack = true;
            Width = Unit.Percentage(95);
        }

        private string _selectedFormName;

        private GalreToEntityDescriptor _entity;

        /// <summary>
        /// Gets or sets the GalreTo entity metadata.
        /// </summary>
        /// <value>The GalreTo entity metadata.</value>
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

        private GalreToMethodDescriptor _method;

        /// <summary>
        /// Gets or sets the method.
        /// </summary>
        /// <value>The method.</value>
        public GalreToMethodDescriptor Method
        {
            get
            {
                return _method;
            }
            set
            {
                _method = value;
            }
        }

        public virtual bool Unselect()
        {
            foreach (ListItem item in Items)
            {
                if (String.Compare(item.Value, UnselectName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ClearSelection();
                    item.Selected = true;
                    return true;
                }
            }
            return false;
        }

        public string FormName
        {
            get
            {
                return SelectedValue;
            }
        }

        public virtual bool SelectForm(string formName)
        {
            // Stored even when no item matches yet, so a later AddForms rebuild can preselect it
            // by its exact key.
            _selectedFormName = formName;

            foreach (ListItem item in Items)
            {
                // Matching here ignores case, whereas AddForms compares keys exactly.
                if (String.Compare(item.Value, formName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    ClearSelection();
                    item.Selected = true;
                    return true;
                }
            }
            // A miss falls back to the placeholder, returning false if even that item is absent.
            Unselect();
            return false;
        }

        public virtual void AddForms(bool refresh)
        {
            // Without refresh, the list is rebuilt only on a postback whose list is empty; on the
            // first request, OnPreRender's AddForms(false) returns early, so forms appear only
            // after AddForms(true) is called.
            if (Items.Count > 0 || !Page.IsPostBack)
            {
                if (!refresh)
                    return;
            }

            Items.Clear();

            ListItem item = new ListItem(SR.GetString("editorPartNoForm", UnselectName), UnselectName);
            Items.Add(item);

            // With neither an entity nor a method set, the list holds only the placeholder.
            if (_entity == null && _method == null)
                return;

            GalreToFormDescriptor[] forms;

            // The entity takes precedence; the method's forms are used only when Entity is null.
            if (_entity != null)
            {
                forms = _entity.Forms;
            }
            else
            {
                forms = _method.Forms;
            }

            foreach (GalreToFormDescriptor columnGroup in forms)
            {
                item = new ListItem(columnGroup.DisplayName, columnGroup.Key);
                Items.Add(item);

                item.Selected = _selectedFormName != null && _selectedFormName == columnGroup.Key;
            }
        }

        protected override void OnPreRender(EventArgs e)
        {
            AddForms(false);

            base.OnPreRender(e);
        }
    }
}
