using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Threading;

namespace GalreTo.Runtime.Web.UI.WebControls
{
	/// <summary>
	/// Represents a .NET <see cref="Enum"/> based <see cref="CheckBoxList"/>.
	/// </summary>
	public class EnumCheckBoxList : System.Web.UI.WebControls.CheckBoxList
	{
		#region Nested
		internal const string DataTextFieldName = "Text";
		internal const string DataValueFieldName = "Value";
		/// <summary>
		/// Both lists use this as the default decamelize option set; changing it changes the labels
		/// of both controls.
		/// </summary>
		internal const GalreTo.Runtime.Utilities.ConvertUtilities.DecamelizeOptions DefaultDecamelizeOptions = (GalreTo.Runtime.Utilities.ConvertUtilities.DecamelizeOptions)141;

		internal class EnumNameComparer : IComparer<EnumName>
		{
			private bool _desc;
			private string _propertyName;

			/// <summary>
			/// The expression is a property name, optionally followed by a space and "desc". Any
			/// name other than Text or Value sorts by the declaration index, and any suffix other
			/// than "desc" keeps ascending order.
			/// </summary>
			public EnumNameComparer(string expression)
			{
				int i = expression.IndexOf(' ');

				if (i < 0)
				{
					_propertyName = expression.ToUpperInvariant();
				}
				else
				{
					_propertyName = expression.Substring(0, i).ToUpperInvariant();
					_desc = string.Compare(expression.Substring(i + 1), "desc", StringComparison.OrdinalIgnoreCase) == 0;
				}
			}

			public int Compare(EnumName x, EnumName y)
			{
				int r;

				if (_propertyName == "TEXT")
				{
					// Text is compared with culture-sensitive string comparison, and a null Text
					// throws.
					r = x.Text.CompareTo(y.Text);
				}
				else if (_propertyName == "VALUE")
				{
					r = x.Value.CompareTo(y.Value);
				}
				else
				{
					r = x.Index.CompareTo(y.Index);
				}

				if (!_desc)
				{
					return r;
				}
				else
				{
					return -r;
				}
			}
		}

		internal class EnumName
		{
			public int Index
			{
				get;
				set;
			}

			public string Text
			{
				get;
				set;
			}

			public ulong Value
			{
				get;
				set;
			}

			public EnumName Clone()
			{
				return new EnumName()
				{
					Index = this.Index,
					Text = this.Text,
					Value = this.Value,
				};
			}

			/// <summary>
			/// The cached lists are shared, so mapping, decamelizing and sorting always work on
			/// clones and never change the cache.
			/// </summary>
			public static List<EnumName> Copy(List<EnumName> list)
			{
				List<EnumName> newList = new List<EnumName>(list.Count);
				foreach (EnumName item in list)
				{
					newList.Add(item.Clone());
				}

				return newList;
			}
		}
		#endregion

		#region Fields
		/// <summary>
		/// Built item lists are cached for the life of the process, keyed by enum full name and
		/// keepZero, and shared by every control instance.
		/// </summary>
		internal static Dictionary<string, List<EnumName>> _enumDataSources = new Dictionary<string, List<EnumName>>();
		private static object _syncObject;
		private Type _enumType;
		private EnumCultureCollection _cultures;
		#endregion	
		
		/// <summary>
		/// Initializes a new instance of the <see cref="EnumCheckBoxList"/> class.
		/// </summary>
		public EnumCheckBoxList()
		{
			this.EnableViewState = false;
			_cultures = new EnumCultureCollection();
		}

		/// <summary>
		/// Gets the cultures mappings.
		/// </summary>
		/// <value>The culture mappings.</value>
		[Bindable(true, BindingDirection.TwoWay)]
		[DefaultValue("")]
		public string CultureMappings
		{
			get;
			set;
		}

		[MergableProperty(false)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[DefaultValue(null)]
		public EnumCultureCollection Cultures
		{
			get
			{
				return _cultures;
			}
		}

		/// <summary>
		/// Created lazily without a lock; CompareExchange makes sure every thread ends up using the
		/// same object.
		/// </summary>
		internal static object SyncObject
		{
			get
			{
				if (_syncObject == null)
				{
					object syncObject = new object();
					Interlocked.CompareExchange(ref _syncObject, syncObject, null);
				}

				return _syncObject;
			}
		}

		/// <summary>
		/// The bound data is always EnumName items, so the field names are fixed and the setters
		/// ignore what is assigned.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public override string DataValueField
		{
			get
			{
				return DataValueFieldName;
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

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override string DataTextField
		{
			get
			{
				return DataTextFieldName;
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
		/// Renaming is applied before decamelizing, so mapping keys must match the raw enum member
		/// names. Sorting by Text comes last and sees the final labels. With no step to apply, the
		/// shared cached list is returned as it is.
		/// </summary>
		internal static List<EnumName> GetDataSource(Type enumType, string sortExpression, GalreTo.Runtime.Utilities.ConvertUtilities.DecamelizeOptions decamelizeOptions, EnumCultureCollection cultures, bool keepZero)
		{
			List<EnumName> originalDataSource = GetDataSource(enumType, keepZero);
			List<EnumName> newDataSource = null;

			// do mappings
			if (cultures.Count > 0)
			{
				EnumCulture mapping = cultures.Find(System.Threading.Thread.CurrentThread.CurrentUICulture);
				if (mapping != null)
				{
					newDataSource = EnumName.Copy(originalDataSource);
					foreach (EnumName item in newDataSource)
					{
						item.Text = mapping.MapName(item.Text);
					}
				}
			}

			// do decamelizing
			if (decamelizeOptions != GalreTo.Runtime.Utilities.ConvertUtilities.DecamelizeOptions.None)
			{
				if (newDataSource == null)
				{
					newDataSource = EnumName.Copy(originalDataSource);
				}

				foreach (EnumName item in newDataSource)
				{
					item.Text = GalreTo.Runtime.Utilities.ConvertUtilities.Decamelize(item.Text, decamelizeOptions);
				}
			}

			// sorting
			if (!string.IsNullOrEmpty(sortExpression))
			{
				if (newDataSource == null)
				{
					newDataSource = EnumName.Copy(originalDataSource);
				}
				
				if (!string.IsNullOrEmpty(sortExpression))
				{
					newDataSource.Sort(new EnumNameComparer(sortExpression));
				}
			}

			if (newDataSource != null)
			{
				return newDataSource;
			}

			return originalDataSource;
		}

		private static string GetKey(Type enumType, bool keepZero)
		{
			// For example "MyNs.Colors:False"; each keepZero value gets its own cached list.
			return enumType.FullName + ":" + keepZero;
		}

		private static List<EnumName> GetDataSource(Type enumType, bool keepZero)
		{
			List<EnumName> list;

			string key = GetKey(enumType, keepZero);

			// Both the lookup and the add happen under one lock, so each key is built only once.
			lock (SyncObject)
			{
				if (_enumDataSources.TryGetValue(key, out list))
				{
					return list;
				}

				String[] names = Enum.GetNames(enumType);
				Array vals = Enum.GetValues(enumType);

				list = new List<EnumName>(names.Length);

				if (GalreTo.Runtime.Utilities.ConvertUtilities.IsFlagsEnum(enumType))
				{
					// For a flags enum, a member is hidden when one of its bits belongs to another
					// single-bit named member. Combination members are left out this way, and so
					// is zero unless keepZero is set.
					ulong lastValue = GalreTo.Runtime.Utilities.ConvertUtilities.GetEnumMaxPower(enumType);

					if (!keepZero)
					{
						lastValue--;
					}
					
					if (names.Length > 0)
					{
						for (int i = 0; i < names.Length; i++)
						{
							ulong val = GalreTo.Runtime.Utilities.ConvertUtilities.EnumToUInt64(vals.GetValue(i));

							// A zero value passes only when keepZero is set.
							if (val != 0 || keepZero)
							{
								string str = names[i];
								ulong mask = 1;

								bool found = false;
								for (ulong j = 1; j < lastValue; j++)
								{
									string maskStr = Enum.GetName(enumType, mask);

									// If the value is not represented in this enumerated value,
									// do not display it in the dropdown
									if (maskStr != null && str != maskStr && (val & mask) != 0)
									{
										found = true;
										break;
									}
									
									mask *= 2;
								}

								if (!found)
								{
									EnumName en = new EnumName();
									en.Index = list.Count;
									en.Text = names[i];
									en.Value = val;
									list.Add(en);
								}
							}
						}
					}
				}
				else
				{
					// An enum without members still gives one "-" item with value 0, so the list
					// is never empty.
					if (names.Length == 0)
					{
						EnumName en = new EnumName();
						en.Index = list.Count;
						en.Text = "-";
						en.Value = 0;
						list.Add(en);
					}
					else
					{
						for (int i = 0; i < names.Length; i++)
						{
							ulong val = GalreTo.Runtime.Utilities.ConvertUtilities.EnumToUInt64(vals.GetValue(i));
							EnumName en = new EnumName();
							en.Index = list.Count;
							en.Text = names[i];
							en.Value = val;
							list.Add(en);
						}
					}
				}

				_enumDataSources.Add(key, list);
			}

			return list;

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
			// Keeps Value in step with the boxes that are checked, stored as the enum's string
			// form.
			Value = TypedValue.ToString();

			base.OnSelectedIndexChanged(e);
		}

		/// <summary>
		/// Raises the <see cref="Control.Init"/> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs"/> object that contains the event data.</param>
		protected override void OnInit(EventArgs e)
		{
			base.OnInit(e);

			// This must come before the data is built so that CultureMappings affects the labels.
			Cultures.MergeCurrentCulture(CultureMappings);

			// Zero is left out, since a flags zero has no bits and would always match the subset
			// test in PerformDataBinding.
			List<EnumName> dataSource = GetDataSource(this.EnumType, this.SortExpression, this.DecamelizeOptions, this.Cultures, false);
			PerformDataBinding(dataSource);
		}

		/// <summary>
		/// Raises the <see cref="WebControl.DataBind"/> method and binds data to the server control and all of its child controls.
		/// </summary>
		/// <param name="dataSource">An <see cref="IEnumerable"/> list of items used to populate the list control.</param>
		protected override void PerformDataBinding(IEnumerable dataSource)
		{
			base.PerformDataBinding(dataSource);

			// Checks every item whose bits are all contained in Value. With Value 5, the items 1
			// and 4 are checked and 2 is not. Items that are already checked are never unchecked
			// here.
			ulong val = GalreTo.Runtime.Utilities.ConvertUtilities.EnumToUInt64(Value, EnumType);

			foreach (ListItem item in Items)
			{
				ulong z = GalreTo.Runtime.Utilities.ConvertUtilities.ToUInt64(item.Value, 0);
				if ((val & z) == z)
				{
					item.Selected  = true;
				}
			}
		}

		/// <summary>
		/// Gets the selected <see cref="ulong"/> value.
		/// </summary>
		/// <value>The selected <see cref="ulong"/> value.</value>
		[CLSCompliant(false)]
		public ulong UInt64Value
		{
			get
			{
				ulong val = 0;
				// parse values
				if (Items.Count > 0)
				{
					foreach (ListItem item in Items)
					{
						if (item.Selected)
						{
							// The result is the bitwise OR of the checked items; an item value
							// that does not parse adds 0.
							val |= GalreTo.Runtime.Utilities.ConvertUtilities.ToUInt64(item.Value, 0);
						}
					}
				}

				return val;
			}
		}

		/// <summary>
		/// Gets the <see cref="TypedValue"/> as the .NET <see cref="Enum"/> typed value.
		/// </summary>
		/// <value>The strongly typed value.</value>
		public object TypedValue
		{
			get
			{
				return GalreTo.Runtime.Utilities.ConvertUtilities.ChangeType(UInt64Value, EnumType);
			}
		}

		/// <summary>
		/// Gets or sets the value of this control as a string.
		/// </summary>
		/// <value>The value in a <see cref="String"/> representation.</value>
		[DefaultValue("")]
		[Bindable(true, BindingDirection.TwoWay)]
		public string Value
		{
			get
			{
				object o = ViewState[DataValueFieldName];
				if (o != null)
				{
					return (string)o;
				}
				return null;
			}
			set
			{
				ViewState[DataValueFieldName] = value;
			}
		}

		/// <summary>
		/// Gets the <see cref="Enum"/> type of this control.
		/// </summary>
		/// <value>The <see cref="Enum"/>'s <see cref="Type"/>.</value>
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
		[DefaultValue(DefaultDecamelizeOptions)]
		public GalreTo.Runtime.Utilities.ConvertUtilities.DecamelizeOptions DecamelizeOptions
		{
			get
			{
				object v = ViewState["DecamelizeOptions"];
				if (v == null)
				{
					return DefaultDecamelizeOptions;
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
		/// Gets or sets the full name of the enum type.
		/// </summary>
		/// <value>The name of the enum type.</value>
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
