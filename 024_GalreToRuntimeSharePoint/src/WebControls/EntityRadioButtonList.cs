/*
 * Presents entity choices as a radio button list whose items come from the shared
 * EntityDropDownList.GetData helper. The helper receives the entity type and choice method names
 * kept in ViewState, plus the in-memory paging, argument and comparer settings. The constructor
 * binds item text to EntityDisplayName and item values to EntityKey, the same names
 * EntityListControlField falls back to, so the field can preselect the row's key. Detach is
 * unsupported: the explicit interface members answer false and null and drop assigned values.
 */
namespace GalreTo.Runtime.SharePoint.WebControls
{
    using System.Collections;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Security.Permissions;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public abstract class EntityRadioButtonList : RadioButtonList, IProjectObject, IEntityListControl
    {
        public EntityRadioButtonList()
        {
            this.DataTextField = "EntityDisplayName";
            this.DataValueField = "EntityKey";

            // Defaults ask for page 0 with the largest int as page size, which in practice returns
            // every choice unless a caller sets a smaller size.
            this.MethodPageIndex = 0;
            this.MethodPageSize = int.MaxValue;
        }

        /// <summary>
        /// When overridden, gets the <see cref="GalreToProjectDescriptor"/> associated to this web control.
        /// </summary>
        public abstract GalreToProjectDescriptor Project
        {
            get;
        }

        #region Methods
        /// <summary>
        /// These auto-properties live only for the current request, unlike the ViewState-backed
        /// names below, so they must be assigned again on each postback before binding.
        /// </summary>
        public IComparer Comparer 
        { 
            get; 
            set;
        }
        
        public IOrderedDictionary MethodArguments 
        {
            get;
            set;
        }

        public PageOptions MethodPageOptions
        {
            get;
            set;
        }

        public int MethodPageIndex
        {
            get;
            set;
        }

        public int MethodPageSize
        {
            get;
            set;
        }

        protected override DataSourceView GetData()
        {
            // Uses the same helper as the check box list, so both controls load identical choices
            // when given identical settings.
            return EntityDropDownList.GetData(this, this.Project, this.EntityTypeName, this.ChoiceMethodName, this.MethodArguments, this.MethodPageIndex, this.MethodPageSize, this.MethodPageOptions, this.Comparer);
            
        }

        #endregion

        #region IEntityListControl Members

        #region NewSelectedValue

        public string NewSelectedValue
        {
            get
            {
                // A radio list has at most one selected item, so this is that item's value, or an
                // empty string when no button is chosen.
                return this.SelectedValue;
            }
        }
        #endregion

        #region EntityTypeName

        /// <summary>
        /// Gets or sets the type of the entity for the control.
        /// </summary>
        [DefaultValue("")]
        public string EntityTypeName
        {
            get
            {
                // Yields null instead of the empty string named in DefaultValue when nothing was
                // stored.
                object entityTypeName = this.ViewState["EntityTypeName"];
                return (entityTypeName != null) ? ((string)entityTypeName) : null;
            }
            set
            {
                this.ViewState["EntityTypeName"] = value;
            }
        }

        #endregion

        #region ChoiceMethodName

        /// <summary>
        /// Gets or sets the name of the choice method for the control.
        /// </summary>
        [DefaultValue("")]
        public string ChoiceMethodName
        {
            get
            {
                object choiceMethodName = this.ViewState["ChoiceMethodName"];
                return (choiceMethodName != null) ? ((string)choiceMethodName) : null;
            }
            set
            {
                this.ViewState["ChoiceMethodName"] = value;
            }
        }

        #endregion

        bool IEntityListControl.AllowDetach
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        string IEntityListControl.DetachedName
        {
            get
            {
                // Always null, and the setter discards its value, so a DetachedName set on the
                // owning field never reaches this control.
                return null;
            }
            set
            {
            }
        }
        #endregion

    }
}
