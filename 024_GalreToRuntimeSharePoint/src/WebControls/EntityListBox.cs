using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Web.UI;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Allows the user to select one item from a control listing entities from a set.
    /// </summary>
    public abstract class EntityListBox : System.Web.UI.WebControls.ListBox, IProjectObject, IEntityListControl
    {
        /// <summary>
        /// Gets the associated <see cref="GalreToProjectDescriptor"/> base definitions.
        /// </summary>
        /// <value>A <see cref="GalreToProjectDescriptor"/> instance.</value>
        public abstract GalreToProjectDescriptor Project { get; }

        /// <summary>
        /// Binds the item text to EntityDisplayName and the value to EntityKey. Page 0 with size
        /// int.MaxValue asks for every item in one page.
        /// </summary>
        public EntityListBox()
        {
            DataTextField = "EntityDisplayName";
            DataValueField = "EntityKey";
            MethodPageIndex = 0;
            MethodPageSize = int.MaxValue;
        }

        public IComparer Comparer { get; set; }

        public IOrderedDictionary MethodArguments { get; set; }

        public PageOptions MethodPageOptions { get; set; }

        public int MethodPageIndex { get; set; }

        public int MethodPageSize { get; set; }

        /// <summary>
        /// The query, its arguments and the sort are all taken from the properties above.
        /// </summary>
        protected override DataSourceView GetData()
        {
            return EntityDropDownList.GetData(this, Project, EntityTypeName, ChoiceMethodName, MethodArguments, MethodPageIndex, MethodPageSize, MethodPageOptions, Comparer);
        }

        /// <summary>
        /// Gets the new selected value. Allows selection post back when the user selects the same value as he selected previously.
        /// </summary>
        public string NewSelectedValue
        {
            // Only the SelectedValue is returned here.
            get { return SelectedValue; }
        }

        /// <summary>
        /// Gets or sets the type of the current entity.
        /// </summary>
        /// <value>A <see cref="String"/> object.</value>
        [DefaultValue("")]
        public string EntityTypeName
        {
            get
            {
                object o = ViewState["EntityTypeName"];
                if (o != null)
                    return (string)o;

                return null;
            }
            set { ViewState["EntityTypeName"] = value; }
        }

        /// <summary>
        /// Gets or sets the name of the choice method.
        /// </summary>
        /// <value>A <see cref="String"/> object.</value>
        [DefaultValue("")]
        public string ChoiceMethodName
        {
            get
            {
                object o = ViewState["ChoiceMethodName"];
                if (o != null)
                    return (string)o;

                return null;
            }
            set { ViewState["ChoiceMethodName"] = value; }
        }

        /// <summary>
        /// Activate the detach feature.
        /// </summary>
        [DefaultValue(true)]
        public bool AllowDetach
        {
            // True when nothing is stored in view state.
            get
            {
                object o = ViewState["AllowDetach"];
                if (o == null)
                    return true;

                return (bool)o;
            }
            set { ViewState["AllowDetach"] = value; }
        }

        /// <summary>
        /// Define a text instead of the default detach text.
        /// </summary>
        [DefaultValue("")]
        public string DetachedName
        {
            get
            {
                object o = ViewState["DetachedName"];
                if (o != null)
                    return (string)o;

                return null;
            }
            set { ViewState["DetachedName"] = value; }
        }
    }
}
