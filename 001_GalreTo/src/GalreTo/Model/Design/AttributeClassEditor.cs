/*
 * A drop-down property editor that lists AttributeClass members, read by reflection from its
 * fields, and turns the chosen one into the edited property's type. EditValue builds a list box,
 * preselects the entry matching the current value, shows it through the editor service held in
 * _Service, and reads the selection once the drop-down closes. The selection-change handler uses
 * that same stored service to close the drop-down, so picking an item ends editing at once.
 * Choosing the undefined entry, closing with no selection, lacking a provider or service, or any
 * exception leaves the original value unchanged.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Design
{
	/// <summary>
	/// AttributeClassEditor class.
	/// </summary>
	public class AttributeClassEditor : UITypeEditor
	{
		private IWindowsFormsEditorService _Service;

		/// <summary>
		/// Initializes a new instance of the AttributeClassEditor class.
		/// </summary>
		public AttributeClassEditor()
		{
			// void
		}

		/// <summary>
		/// Gets the editor style.
		/// </summary>
        /// <returns/>
        /// <param name="context">-</param>
		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.DropDown;
		}

        /// <summary>
        /// Edits specified object value.
        /// </summary>
        /// <returns/>
        /// <param name="context">-</param>
		/// <param name="provider">-</param>
		/// <param name="value">-</param>
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			if(provider == null)
			{
				return base.EditValue(context, provider, value);
			}

			try
			{
				this._Service = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
				if(this._Service == null)
				{
					return base.EditValue(context, provider, value);
				}

				// The target type for the result is the property's declared type when known, else
				// the current value's type, else string.
				Type dataType;
				if(context != null && context.PropertyDescriptor != null)
				{
					dataType = context.PropertyDescriptor.PropertyType;
				}
				else if(value != null)
				{
					dataType = value.GetType();
				}
				else
				{
					dataType = typeof(string);
				}

				ListBox listBox = new ListBox();
				listBox.IntegralHeight = true;
				listBox.BorderStyle = BorderStyle.None;
				listBox.SelectionMode = SelectionMode.One;
				listBox.SelectedValueChanged += this.OnListBoxSelectedValueChanged;
				listBox.DisplayMember = SytaRa.License.Handler.GetValue<string>(2255, System.Reflection.Assembly.GetExecutingAssembly());

				// This is the index of the _undefined entry, kept as the fallback selection when
				// nothing matches the current value.
				int undefinedIndex = -1;
				foreach(System.Reflection.FieldInfo fi in typeof(AttributeClass).GetFields((System.Reflection.BindingFlags)SytaRa.License.Handler.GetValue<int>(1002, System.Reflection.Assembly.GetExecutingAssembly())))
				{
					bool browsable = false;

					// A field carrying Browsable(false) sets the flag and is left out of the list.
					foreach(BrowsableAttribute ba in fi.GetCustomAttributes(typeof(BrowsableAttribute), true))
					{
						if(!ba.Browsable)
						{
							browsable = true;
							break;
						}
					}

					if(!browsable)
					{
						string name = fi.Name;
						// The first Description attribute, if any, replaces the field name as the
						// displayed label.
						foreach(DescriptionAttribute att in fi.GetCustomAttributes(typeof(DescriptionAttribute), true))
						{
							name = att.Description;
							break;
						}

						AttributeClassListItem item = new AttributeClassListItem((AttributeClass)fi.GetValue(null), name);

						if(item.Class == AttributeClass._undefined)
						{
							undefinedIndex = listBox.Items.Count;
						}

						listBox.Items.Add(item);

						if(value != null)
						{
							// An empty or whitespace value preselects _custom. Otherwise an item
							// is preselected when its label, or its name as mapped by
							// GetAttributeClassName, matches case-insensitively, and a later match
							// replaces an earlier one.
							string s = value.ToString().Trim();
							if(s.Length == 0)
							{
								if(item.Class == AttributeClass._custom)
								{
									listBox.SelectedIndex = listBox.Items.Count - 1;
								}
							}
							else
							{
								if(String.Compare(name, s, StringComparison.OrdinalIgnoreCase) == 0 || String.Compare(GetAttributeClassName(item.Class.ToString()), s, StringComparison.OrdinalIgnoreCase) == 0)
								{
									listBox.SelectedIndex = listBox.Items.Count - 1;
								}
							}
						}
						else if(item.Class == AttributeClass._custom)
						{
							// A null value also preselects _custom.
							listBox.SelectedIndex = listBox.Items.Count - 1;
						}
					}
				}

				// With no match, _undefined is selected if the enum has such a field.
				if(listBox.SelectedIndex < 0 && undefinedIndex >= 0)
				{
					listBox.SelectedIndex = undefinedIndex;
				}

				// This call blocks until the drop-down closes, normally through the selection
				// handler.
				this._Service.DropDownControl(listBox);

				if(listBox.SelectedItem == null)
				{
					return base.EditValue(context, provider, value);
				}
				else
				{
					AttributeClassListItem item = (AttributeClassListItem)listBox.SelectedItem;
					// The _undefined entry means no choice, so the original value is kept.
					if(item.Class == AttributeClass._undefined)
					{
						return base.EditValue(context, provider, value);
					}
					// The chosen enum value is converted to dataType through
					// ConvertUtilities.ChangeType.
					return ConvertUtilities.ChangeType(item.Class, dataType);
				}
			}
			catch(Exception ex)
			{
                // Any failure is reported, and the original value is returned instead of the
                // exception propagating.
                ExceptionHandler.Current.Report(ex);
				return base.EditValue(context, provider, value);
			}
		}

		/// <summary>
		/// Maps an AttributeClass name to the text compared against the current value. _custom in
		/// any casing gives null, so it never matches a non-empty value. Any other non-null name
		/// has one looked-up substring replaced by another, and null stays null.
		/// </summary>
		internal static string GetAttributeClassName(string stringValue)
		{
			if(stringValue != null && String.Compare(stringValue, AttributeClass._custom.ToString(), StringComparison.OrdinalIgnoreCase) == 0)
			{
				stringValue = null;
			}
			if(stringValue != null)
			{
				stringValue = stringValue.Replace(SytaRa.License.Handler.GetValue<string>(1583, System.Reflection.Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(3021, System.Reflection.Assembly.GetExecutingAssembly()));
			}
			return stringValue;
		}

		private void OnListBoxSelectedValueChanged(object sender, EventArgs e)
		{
			this._Service.CloseDropDown();
		}

		/// <summary>
		/// Pairs an enum value with its display label for the list box.
		/// </summary>
		class AttributeClassListItem
		{
			private AttributeClass _Class;
			private string _Name;

			public AttributeClassListItem(AttributeClass value, string name)
			{
				this.Class = value;
				this.Name = name;
			}

			public AttributeClass Class
			{
				get
				{
					return this._Class;
				}
				private set
				{
					this._Class = value;
				}
			}

			public string Name
			{
				get
				{
					return this._Name;
				}
				private set
				{
					this._Name = value;
				}
			}
		}
	}
}
