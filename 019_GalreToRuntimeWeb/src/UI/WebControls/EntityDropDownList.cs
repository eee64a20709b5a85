/*
 * Drop-down whose items come from entity data. GetData asks EntityDataSource for a view built from
 * the entity type name, choice method name, parsed method arguments, paging values and comparer,
 * and each item takes its text and value from EntityDisplayName and EntityKey. When AllowDetach is
 * on, which is the default, OnInit places a DetachedName/DetachedValue item at the top, and
 * AppendDataBoundItems keeps it when bound items are added after it. Automatic binding happens
 * only when AutoBind is set.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Specialized;
using GalreTo.Runtime.Utilities;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalreTo.Runtime.Web.UI.WebControls
{
	public class EntityDropDownList : DropDownList
	{
		public EntityDropDownList()
		{
			DataTextField = "EntityDisplayName";
			DataValueField = "EntityKey";

			// Requests the first page with the largest possible page size, so paging does not cut
			// the list unless these values are changed.
			MethodPageIndex = 0;
			MethodPageSize = int.MaxValue;
		}

		public virtual IOrderedDictionary MethodArgumentDictionary
		{
			get
			{
				// Parsed from the MethodArguments string on every read, so each call yields a new
				// dictionary.
				return new NameValueCollectionCollection(MethodArguments, true, true).ToDictionary();
			}
		}

		public IComparer Comparer { get; set; }

		public string MethodArguments { get; set; }

		public PageOptions MethodPageOptions { get; set; }

		public int MethodPageIndex { get; set; }

		public int MethodPageSize { get; set; }

		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			if (AllowDetach)
			{
				// Without AppendDataBoundItems, binding would clear the inserted item before
				// adding the entity items.
				AppendDataBoundItems = true;
				ListItem li = new ListItem(DetachedName, DetachedValue);
				// Inserting at index 0 keeps the detached choice above every bound entity.
				Items.Insert(0, li);
			}
		}

		protected override DataSourceView GetData()
		{
			return EntityDataSource.GetView(this, EntityTypeName, ChoiceMethodName, MethodArgumentDictionary, MethodPageIndex, MethodPageSize, MethodPageOptions, Comparer, false);
		}

		protected override void EnsureDataBound()
		{
			// Unlike the base, binding here requires AutoBind to be set; otherwise the page must
			// call DataBind itself.
			if (AutoBind && RequiresDataBinding)
				DataBind();
		}

		public virtual string NewSelectedValue
		{
			get
			{
				// Virtual hook; in this class it is simply the current selection.
				return SelectedValue;
			}
		}

		[System.ComponentModel.DefaultValue(false)]
		public bool AutoBind
		{
			get
			{
				var result = ViewState["AutoBind"];

				// An unset value reads as false.
				return result != null && (bool)result;
			}
			set
			{
				ViewState["AutoBind"] = value;
			}
		}

		[System.ComponentModel.DefaultValue(true)]
		public bool AllowDetach
		{
			get
			{
				var result = ViewState["AllowDetach"];

				// An unset value reads as true, so detaching is allowed unless it is turned off.
				return result == null || (bool)result;
			}
			set
			{
				ViewState["AllowDetach"] = value;
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string DetachedName
		{
			get
			{
				var result = ViewState["DetachedName"];

				if (result != null)
					return (string)result;

				return null;
			}
			set
			{
				ViewState["DetachedName"] = value;
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string DetachedValue
		{
			get
			{
				var result = ViewState["DetachedValue"];

				if (result != null)
					return (string)result;

				return null;
			}
			set
			{
				ViewState["DetachedValue"] = value;
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string EntityTypeName
		{
			get
			{
				var result = ViewState["EntityTypeName"];

				if (result != null)
					return (string)result;

				return null;
			}
			set
			{
				ViewState["EntityTypeName"] = value;
			}
		}

		[System.ComponentModel.DefaultValue("")]
		public string ChoiceMethodName
		{
			get
			{
				var result = ViewState["ChoiceMethodName"];

				if (result != null)
					return (string)result;

				return null;
			}
			set
			{
				ViewState["ChoiceMethodName"] = value;
			}
		}
	}
}
