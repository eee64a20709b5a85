/*
 * Extends the standard drop-down list in two ways: its selection can travel in a query string
 * parameter, and binding still works when a stored selection is missing from the bound items. On a
 * first request with AutoPostBack on, OnLoad applies the request value named by
 * AutoPostBackQueryStringParameter as the selection. On a postback raised by this control,
 * OnPreRender redirects to the current URL carrying the new selection, so the follow-up GET takes
 * the OnLoad path. When base binding rejects the pending selection, PerformDataBinding selects a
 * fallback item instead.
 */
using System;
using System.Collections;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Web.Utilities;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace GalreTo.Runtime.Web.UI.WebControls
{
	public class DropDownList : System.Web.UI.WebControls.DropDownList
	{
		[System.ComponentModel.DefaultValue(null)]
		public string AutoPostBackQueryStringParameter
		{
			get
			{
				var result = ViewState["AutoPostBackQueryStringParameter"];

				if (result == null)
				{
					return null;
				}

				return (string)result;
			}
			set
			{
				ViewState["AutoPostBackQueryStringParameter"] = value;
			}
		}

		[System.ComponentModel.DefaultValue(null)]
		public string NoSelectionValue
		{
			get
			{
				var result = ViewState["NoSelectionValue"];

				if (result == null)
				{
					return null;
				}

				return (string)result;
			}
			set
			{
				ViewState["NoSelectionValue"] = value;
			}
		}

		[System.ComponentModel.DefaultValue(null)]
		public string NoSelectionText
		{
			get
			{
				var result = ViewState["NoSelectionText"];

				if (result == null)
				{
					return null;
				}

				return (string)result;
			}
			set
			{
				ViewState["NoSelectionText"] = value;
			}
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			if (!Page.IsPostBack && AutoPostBack && !System.String.IsNullOrEmpty(AutoPostBackQueryStringParameter))
			{
				// Page.Request looks the name up across the query string, form, cookies and server
				// variables.
				var s = Page.Request[AutoPostBackQueryStringParameter];

				if (s != null)
				{
					// A SelectedValue set before items are bound is held as pending and checked at
					// binding time, which is where an unknown value raises the exception handled
					// in PerformDataBinding.
					SelectedValue = s;
				}
			}
		}

		protected override void OnPreRender(EventArgs e)
		{
			if (AutoPostBack && Page.IsPostBack && !System.String.IsNullOrEmpty(AutoPostBackQueryStringParameter))
			{
				var t = WebUtilities.GetCommandTarget();

				// Redirects only when this control raised the postback, so postbacks from other
				// controls on the page are processed normally.
				if (t == UniqueID)
				{
					var u = new EditableUri(Page.Request.RawUrl, System.UriKind.Relative);
					u.Parameters.Set(AutoPostBackQueryStringParameter, SelectedValue);
					// Redirect with a single argument ends the current response, so
					// base.OnPreRender does not run on this path.
					Page.Response.Redirect(u.ToString());
				}
			}

			base.OnPreRender(e);
		}

		public T GetSelectedValue<T>(T defaultValue, IFormatProvider provider)
		{
			// SelectedValue is an empty string when no item is selected, so the conversion then
			// starts from an empty string.
			return ConvertUtilities.ChangeType(SelectedValue, defaultValue, provider);
		}

		public T GetSelectedValue<T>(T defaultValue)
		{
			return ConvertUtilities.ChangeType(SelectedValue, defaultValue);
		}

		public T GetSelectedText<T>(T defaultValue, IFormatProvider provider)
		{
			// SelectedItem is null when nothing is selected, for instance in an empty list, so the
			// default comes back without any conversion.
			if (SelectedItem == null)
			{
				return defaultValue;
			}

			return ConvertUtilities.ChangeType(SelectedItem.Text, defaultValue, provider);
		}

		public T GetSelectedText<T>(T defaultValue)
		{
			if (SelectedItem == null)
			{
				return defaultValue;
			}

			return ConvertUtilities.ChangeType(SelectedItem.Text, defaultValue);
		}

		protected override void PerformDataBinding(IEnumerable dataSource)
		{
			try
			{
				base.PerformDataBinding(dataSource);
			}
			catch (ArgumentOutOfRangeException)
			{
				// The base throws this when a pending SelectedValue is not among the bound items.
				// Fallbacks are tried in order: the item whose value is NoSelectionValue, then the
				// item whose text is NoSelectionText, then the item with an empty value. If none
				// matches, the exception is swallowed and no item is marked selected here.
				ListItem li;

				if (NoSelectionValue != null)
				{
					li = Items.FindByValue(NoSelectionValue);

					if (li != null)
					{
						li.Selected = true;
						return;
					}
				}

				if (NoSelectionText != null)
				{
					li = Items.FindByText(NoSelectionText);

					if (li != null)
					{
						li.Selected = true;
						return;
					}
				}

				li = Items.FindByValue(System.String.Empty);

				if (li != null)
				{
					li.Selected = true;
					return;
				}
			}
		}
	}
}
