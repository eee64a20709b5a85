using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web.UI;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public abstract class EntityBulletedList : System.Web.UI.WebControls.BulletedList, IEntityListControl
    {
        /// <summary>
        /// Binds the entity's display name as text and its key as value, and by default asks for
        /// everything in one page.
        /// </summary>
        public EntityBulletedList()
        {
            DataTextField = "EntityDisplayName";
            DataValueField = "EntityKey";
            this.MethodPageIndex = 0;
            this.MethodPageSize = int.MaxValue;
        }

        public abstract GalreToProjectDescriptor Project { get; }

        public IComparer Comparer { get; set; }

        public IOrderedDictionary MethodArguments { get; set; }

        public PageOptions MethodPageOptions { get; set; }

        public int MethodPageIndex { get; set; }

        public int MethodPageSize { get; set; }

        /// <summary>
        /// Loading is shared with EntityDropDownList so both controls fetch and sort entities the
        /// same way.
        /// </summary>
        protected override DataSourceView GetData()
        {
            return EntityDropDownList.GetData(this, Project, EntityTypeName, ChoiceMethodName, MethodArguments, MethodPageIndex, MethodPageSize, MethodPageOptions, Comparer);
        }

        /// <summary>
        /// Gets the selected value.
        /// </summary>
        /// <value>The selected value.</value>
        public string NewSelectedValue
        {
            get { return this.SelectedValue; }
        }

        /// <summary>
        /// Kept in view state so the value survives postbacks; an unset value reads as null, not
        /// the empty declared default.
        /// </summary>
        [DefaultValue("")]
        public string EntityTypeName
        {
            get
            {
                object value = ViewState["EntityTypeName"];
                return value == null ? null : (string)value;
            }
            set
            {
                ViewState["EntityTypeName"] = value;
            }
        }

        [DefaultValue("")]
        public string ChoiceMethodName
        {
            get
            {
                object value = ViewState["ChoiceMethodName"];
                return value == null ? null : (string)value;
            }
            set
            {
                ViewState["ChoiceMethodName"] = value;
            }
        }

        /// <summary>
        /// This control never detaches; assignments are ignored.
        /// </summary>
        bool IEntityListControl.AllowDetach
        {
            get { return false; }
            set { }
        }

        string IEntityListControl.DetachedName
        {
            get { return null; }
            set { }
        }
    }
}
