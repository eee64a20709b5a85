using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Web.UI.WebControls
{
	/// <summary>
	/// The EntityBulletedList control offers a bulleted list (EntityDataSource).
	/// </summary>
	public class EntityBulletedList : BulletedList
	{
		///<summary>
		///Creates a new instance of the EntityBulletedList control.
		///</summary>
		public EntityBulletedList()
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
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (AllowDetach)
            {
                // The detach item is inserted before binding, and appending keeps it at index 0
                // when data binds later.
                AppendDataBoundItems = true;
                // Text and value come from ViewState, which has not been loaded yet during init,
                // so only values set in markup or before init take effect.
                ListItem item = new ListItem(DetachedName, DetachedValue);
                Items.Insert(0, item);
            }
        }

        /// <remarks>
        /// This is the protected override implementation.
        /// </remarks>
        protected override DataSourceView GetData()
        {
            // All paging, argument and comparer settings are read at the time of binding.
            return EntityDataSource.GetView(this, EntityTypeName, ChoiceMethodName, MethodArgumentDictionary, MethodPageIndex, MethodPageSize,  MethodPageOptions, Comparer, false);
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
        /// Gets the selected value as a string value.
        ///</summary>
        public virtual string NewSelectedValue
        {
            get
            {
                return SelectedValue;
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
        /// Gets or sets a value indicating whether the detach item is included in the list.
        /// </summary>
        [DefaultValue(true)]
        public bool AllowDetach
        {
            get
            {
                object value = ViewState["AllowDetach"];

                if (value == null)
                {
                    return true;
                }

                return ((bool)(value));
            }

            set
            {
                ViewState["AllowDetach"] = value;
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
