using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Globalization;

namespace GalreTo.Runtime.Web.UI.WebControls
{
	/// <summary>
	/// Represents a .NET <see cref="Enum"/> based <see cref="DropDownList"/>.
	/// </summary>
	public class EnumDropDownList : DropDownList
	{
		#region Fields
		
		private Type _enumType;
		private EnumCultureCollection _cultures;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="EnumDropDownList"/> class.
		/// </summary>
		public EnumDropDownList()
		{
			// View state is off for the control, so Value, SortExpression and the other
			// ViewState-backed settings are not kept across postbacks by this control.
			this.EnableViewState = false;
			_cultures = new EnumCultureCollection();
		}
		/// <summary>
		/// Gets or sets the cultures mappings.
		/// </summary>
		/// <value>The culture mappings.</value>
		[DefaultValue("")]
		[Bindable(true, BindingDirection.TwoWay)]
		public string CultureMappings
		{
			get;
			set;
		}

		[DefaultValue(null)]
		[MergableProperty(false)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public EnumCultureCollection Cultures
		{
			get
			{
				return _cultures;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public override string DataValueField
		{
			get
			{
				return EnumCheckBoxList.DataValueFieldName;
			}
			set
			{
				// do nothing
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override string DataMember
		{
			get
			{
				return base.DataMember;
			}
			set
			{
				// do nothing
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public override string DataTextField
		{
			get
			{
				return EnumCheckBoxList.DataTextFieldName;
			}
			set
			{
				// do nothing
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override string DataSourceID
		{
			get
			{
				return base.DataSourceID;
			}
			set
			{
				// do nothing
			}
		}

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override object DataSource
		{
			get
			{
				return base.DataSource;
			}
			set
			{
				// do nothing
			}
		}

		/// <summary>
		/// Raises the <see cref="WebControl.DataBind"/> method and binds data to the server control and all of its child controls.
		/// </summary>
		/// <param name="dataSource">An <see cref="IEnumerable"/> list of items used to populate the list control.</param>
		protected override void PerformDataBinding(IEnumerable dataSource)
		{
			base.PerformDataBinding(dataSource);

			// Item values are the invariant decimal form of the enum value, so Value has to be
			// converted the same way before lookup.
			ulong val = GalreTo.Runtime.Utilities.ConvertUtilities.EnumToUInt64(Value, EnumType);

			// A single selection is needed, so any earlier selection is cleared first. When no
			// item matches, nothing stays selected.
			ClearSelection();
			ListItem item = Items.FindByValue(val.ToString(CultureInfo.InvariantCulture));
			if (item != null)
			{
				item.Selected = true;
			}
		}

		/// <summary>
		/// Raises the <see cref="WebControl.SelectedIndexChanged"/> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> object that contains the event data.</param>
		/// <exception cref="ArgumentOutOfRangeException">
		/// The <see cref="SelectedIndex"/> of the list item collection is specified and is less than -1 or greater than or equal to the number of items in the <see cref="Items"/> collection.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// The <see cref="WebControl.SelectedIndex"/> is set and multiple selection is disabled and the list already has an item selected.
		/// </exception>
		protected override void OnSelectedIndexChanged(EventArgs e)
		{
			// SelectedValue holds the decimal text; converting it to the enum type stores Value as
			// the member name when one exists.
			Value = GalreTo.Runtime.Utilities.ConvertUtilities.ChangeType(SelectedValue, EnumType).ToString();

			base.OnSelectedIndexChanged(e);
		}

		/// <summary>
		/// Raises the <see cref="Control.Init"/> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> object that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			Cultures.MergeCurrentCulture(CultureMappings);

			// Zero is kept, so an enum with a zero member can show and select it as a choice.
			List<EnumCheckBoxList.EnumName> dataSource = EnumCheckBoxList.GetDataSource(this.EnumType, this.SortExpression, this.DecamelizeOptions, this.Cultures, true);
			PerformDataBinding(dataSource);
		}

		/// <summary>
		/// Gets the selected strong typed <see cref="Enum"/> value.
		/// </summary>
		/// <value>The selected typed value.</value>
		public object TypedValue
		{
			get
			{
				return GalreTo.Runtime.Utilities.ConvertUtilities.ChangeType(Value, EnumType);
			}
		}

		/// <summary>
		/// Gets or sets the selected <see cref="String"/> representation of the <see cref="Enum"/> value.
		/// </summary>
		/// <value>The selected value.</value>
		[DefaultValue("")]
		[Bindable(true, BindingDirection.TwoWay)]
		public string Value
		{
			get
			{
				object o = ViewState["Value"];
				if (o != null)
				{
					return (string)o;
				}
				return null;
			}
			set
			{
				ViewState["Value"] = value;
			}
		}

		/// <summary>
		/// Gets the <see cref="Enum"/> <see cref="Type"/> of this control.
		/// </summary>
		/// <value>The <see cref="Enum"/>'s type.</value>
		public Type EnumType
		{
			get
			{
				// Resolved and checked once, then cached; a later change to EnumTypeName is
				// ignored.
				if (_enumType == null)
				{
					if (String.IsNullOrEmpty(EnumTypeName))
					{
						throw new GalreToRuntimeWebException(GalreTo.Runtime.Web.Resources.SR.GetString("enumNotSet"));
					}

					_enumType = GalreTo.Runtime.Utilities.AssemblyUtilities.GetType(EnumTypeName, true);

					if (!_enumType.IsEnum)
					{
						throw new GalreToRuntimeWebException(GalreTo.Runtime.Web.Resources.SR.GetString("notAnEnum", EnumTypeName));
					}
				}

				return _enumType;
			}
		}

		/// <summary>
		/// Gets or sets the decamelize options.
		/// </summary>
		/// <value>The decamelize options.</value>
		[DefaultValue(EnumCheckBoxList.DefaultDecamelizeOptions)]
		public GalreTo.Runtime.Utilities.ConvertUtilities.DecamelizeOptions DecamelizeOptions
		{
			get
			{
				object v = ViewState["DecamelizeOptions"];
				if (v == null)
				{
					return EnumCheckBoxList.DefaultDecamelizeOptions;
				}

				return (GalreTo.Runtime.Utilities.ConvertUtilities.DecamelizeOptions)v;
			}
			set
			{
				ViewState["DecamelizeOptions"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the sort expression.
		/// </summary>
		/// <value>The sort expression.</value>
		[DefaultValue("")]
		public string SortExpression
		{
			get
			{
				object v = ViewState["SortExpression"];
				if (v != null)
				{
					return (string)v;
				}

				return null;
			}
			set
			{
				ViewState["SortExpression"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the full name of the <see cref="Enum"/> type.
		/// </summary>
		/// <value>The name.</value>
		[DefaultValue("")]
		public string EnumTypeName
		{
			get
			{
				object v = ViewState["EnumTypeName"];
				if (v != null)
				{
					return (string)v;
				}

				return null;
			}
			set
			{
				ViewState["EnumTypeName"] = value;
			}
		}
	}
}
