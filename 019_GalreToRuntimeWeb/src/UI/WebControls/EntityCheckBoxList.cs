using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Text;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Model;

namespace GalreTo.Runtime.Web.UI.WebControls
{
	/// <summary>
	/// The EntityCheckBoxList control offers a check box list (EntityDataSource) where you can check multiple values (EntityDataSource).
	/// </summary>
	public class EntityCheckBoxList : CheckBoxList
	{
		/// <summary>
		/// Keys of the entities to check after binding; it is not kept in ViewState, so it must be
		/// set again before each bind.
		/// </summary>
		private IDictionary _selectedEntities;

		///<summary>
		///Creates a new instance of the EntityCheckBoxList control.
		///</summary>
		public EntityCheckBoxList()
		{
			// Items bind to the entity display name and key by default.
			DataTextField = "EntityDisplayName";
            DataValueField = "EntityKey";
            MethodPageIndex = 0;
            // A page size of Int32.MaxValue with index 0 loads every entity in one page.
            MethodPageSize = Int32.MaxValue;
		}

        ///<summary>
        ///Gets a dictionary with method arguments and values used in the EntityDataSource.
        ///</summary>
        public IOrderedDictionary MethodArgumentDictionary
		{
			get {
                // A new dictionary is parsed from MethodArguments on each read, so changes made to
                // the returned dictionary are not kept.
                return new NameValueCollectionCollection(MethodArguments, true, true).ToDictionary();
            }
		}

        ///<summary>
        ///Gets or sets the comparer to be used by the EntityDataSourceComparer to sort entity list.
        ///</summary>
		public IComparer Comparer { get; set; }

        ///<summary>
        ///Gets or sets method arguments and values in a string format used in the EntityDataSource.
        ///</summary>
        public string MethodArguments { get; set; }

        ///<summary>
        ///Gets or sets method pageOptions used in the EntityDataSource.
        ///</summary>
        public PageOptions MethodPageOptions { get; set; }

        ///<summary>
        ///Gets or sets method pageIndex used in the EntityDataSource.
        ///</summary>
        public int MethodPageIndex { get; set; }

        ///<summary>
        ///Gets or sets method pageSize used in the EntityDataSource.
        ///</summary>
        public int MethodPageSize { get; set; }

        /// <remarks>
        /// This is the protected override implementation.
        /// </remarks>
        protected override void PerformDataBinding(IEnumerable dataSource)
        {
            // Selection is applied after the base binding because the items only exist once
            // binding is done.
            base.PerformDataBinding(dataSource);
            if (_selectedEntities != null)
            {
                foreach (ListItem item in Items)
                {
                    // Matching uses the item value, which is the entity key by default, so the
                    // dictionary keys must be in the same string form.
                    if (_selectedEntities.Contains(item.Value))
                    {
                        // Items are only checked here, never cleared, so earlier selections stay.
                        item.Selected = true;
                    }
                }
            }
        }

        /// <remarks>
        /// This is the protected override implementation.
        /// </remarks>
        protected override DataSourceView GetData()
        {
            return EntityDataSource.GetView(this, EntityTypeName, ChoiceMethodName, MethodArgumentDictionary, MethodPageIndex, MethodPageSize, MethodPageOptions, Comparer, false);
        }

        /// <remarks>
        /// This is the protected override implementation.
        /// </remarks>
        protected override void EnsureDataBound()
        {
            // Binding is skipped unless AutoBind is set, so by default the page must call DataBind
            // explicitly.
            if (AutoBind && RequiresDataBinding)
            {
                DataBind();
            }
        }

        ///<summary>
        /// Gets or sets the selected entities displayed in this EntityCheckBoxList.
        ///</summary>
        ///<value>
        /// An array of objects containing the values of the selected entities as a string or BusinessEntity instances, or the entities' unique identifiers as a string. 
        ///</value>
        public object SelectedEntities
        {
            get
            {
                // The getter returns the built dictionary, not the value that was assigned.
                return _selectedEntities;
            }

            set
            {
                _selectedEntities = RelatedEntityDescriptor.BuildEntityKeysDictionary(value);
            }
        }

        ///<summary>
        /// Gets the comma-separated list of selected unique identifiers as a string value.
        ///</summary>
        public virtual string NewSelectedValue
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                foreach (ListItem item in Items)
                {
                    if (item.Selected)
                    {
                        // Values are joined with the configured separator, with none before the
                        // first; with nothing checked the result is an empty string.
                        if (builder.Length > 0)
                        {
                            builder.Append(GalreToConfiguration.EntityKeyListSeparator);
                        }
                        builder.Append(item.Value);
                    }
                }
                return builder.ToString();
            }
        }

        ///<summary>
        /// Gets or sets a value to indicate whether the data will be automatically bound when required. The default value is false.
        ///</summary>
        [DefaultValue(false)]
        public bool AutoBind
        {
            get
            {
                object value = ViewState["AutoBind"];

                if (value == null)
                {
                    return false;
                }

                return ((bool)(value));
            }

            set
            {
                ViewState["AutoBind"] = value;
            }
        }

		 /// <summary>
        /// Gets or sets the display name of the detachment item in the list.
        /// </summary>
        [DefaultValue("")]
        public string DetachedName
        {
            get
            {
                object value = ViewState["DetachedName"];

                if (value != null)
                {
                    return ((string)(value));
                }

                return null;
            }

            set
            {
                ViewState["DetachedName"] = value;
            }
        }
		
		 /// <summary>
        /// Gets or sets value of the detachment item in the list.
        /// </summary>
        [DefaultValue("")]
        public string DetachedValue
        {
            get
            {
                object value = ViewState["DetachedValue"];

                if (value != null)
                {
                    return ((string)(value));
                }

                return null;
            }

            set
            {
                ViewState["DetachedValue"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the entities in the list.
        /// </summary>
        [DefaultValue("")]
        public string EntityTypeName
        {
            get
            {
                object value = ViewState["EntityTypeName"];

                if (value != null)
                {
                    return ((string)(value));
                }

                return null;
            }

            set
            {
                ViewState["EntityTypeName"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the choice method.
        /// </summary>
        [DefaultValue("")]
        public string ChoiceMethodName
        {
            get
            {
                object value = ViewState["ChoiceMethodName"];

                if (value != null)
                {
                    return ((string)(value));
                }

                return null;
            }

            set
            {
                ViewState["ChoiceMethodName"] = value;
            }
        }
	}
}
