/*
 * Edits an integer property whose allowed values come from a LookupValuesAttribute on the property
 * rather than from an enum type. EnsureEnums builds the name and value list from that attribute
 * whenever an initial value is set. The Names, Values, Parse, GetName and ToObject overrides then
 * map between names and numbers, and combine several names into one value when the attribute marks
 * the lookup as flags.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing.Design;
using System.ComponentModel;
using GalreTo.Runtime.Utilities;
using CLSCompliantAttribute = System.CLSCompliantAttribute;
using SytaRa.License;
using System.Reflection;

namespace GalreTo.Model.Design
{
	public class LookupEditor : GalreTo.Runtime.Design.EnumEditor
	{
		private class LookupValue : IComparable<LookupValue>, IComparable
		{
			public LookupValue(string name, ulong value)
			{
				Name = name;
				Value = value;
			}

			public string Name { get; private set; }

			public ulong Value { get; private set; }

			#region IComparable Members

			int IComparable.CompareTo(object obj)
			{
				return CompareTo(obj as LookupValue);
			}

			#endregion

			#region IComparable<LookupValue> Members

			public int CompareTo(LookupValue other)
			{
				if (other == null)
					throw new ArgumentNullException("other");

				// Orders entries by name using culture-sensitive string comparison; a null
				// argument throws.
				return Name.CompareTo(other.Name);
			}

			#endregion
		}

		public LookupEditor()
		{
		}

		/// <summary>
		/// Returning false keeps the list in the order the attribute declares.
		/// </summary>
		protected override bool IsListBoxSorted
		{
			get { return false; }
		}

		protected override Type UnderlyingType
		{
			get { return typeof(int); }
		}

		private List<LookupValue> _enums;
		private bool _isFlags;

		protected override Array Values
		{
			get
			{
				// If no lookup list has been built, the base enum behaviour applies.
				if (_enums == null)
					return base.Values;
				object[] values = new object[_enums.Count];
				for (int i = 0; i < _enums.Count; i++)
				{
					values[i] = _enums[i].Value;
				}
				return values;
			}
		}

		protected override string[] Names
		{
			get
			{
				if (_enums == null)
					return base.Names;
				string[] names = new string[_enums.Count];
				for (int i = 0; i < _enums.Count; i++)
				{
					names[i] = _enums[i].Name;
				}
				return names;
			}
		}

		protected override object InitialValue
		{
			get
			{
				return base.InitialValue;
			}
			set
			{
				// Rebuilds the lookup list on every assignment, so it follows the property
				// currently being edited.
				EnsureEnums();
				if (value == null)
					value = 0;

				string v = value as string;
				// A string may hold several names separated by any of five characters from
				// Handler.GetValue; each part is resolved to its number and OR-ed into the result.
				// With flags entries A=1 and B=4, "A" and "B" joined by a separator give 1 | 4 =
				// 5. Without flags, Parse returns the name and the inner loop maps it to its
				// number.
				if (v != null)
				{
					string text = v;
					List<string> l = ConvertUtilities.SplitToList<string>(text, (char)Handler.GetValue<int>(2903, Assembly.GetExecutingAssembly()), (char)Handler.GetValue<int>(1075, Assembly.GetExecutingAssembly()), (char)Handler.GetValue<int>(1549, Assembly.GetExecutingAssembly()), (char)Handler.GetValue<int>(3410, Assembly.GetExecutingAssembly()), (char)Handler.GetValue<int>(775, Assembly.GetExecutingAssembly()));
					ulong i = 0;
					foreach (string str in l)
					{
						object parsed = Parse(str, true);
						string parsedName = parsed as string;
						if (parsedName != null)
						{
							foreach (LookupValue e in _enums)
							{
								if (e.Name == parsedName)
								{
									parsed = e.Value;
									break;
								}
							}
						}
						// A part that matches no name is converted as a number through
						// ConvertUtilities.ChangeType.
						i |= ConvertUtilities.ChangeType(parsed, (uint)0);
					}
					base.InitialValue = i;
				}
				else
				{
					base.InitialValue = value;
				}
			}
		}

		protected override bool IsFlags
		{
			get { return _isFlags; }
		}

		/// <summary>
		/// For zero, a name defined as 0 is preferred. Otherwise an exact value match wins. Failing
		/// both, every non-zero entry whose bits are all contained in the value is joined with a
		/// separator. With A=1 and B=4, the value 5 yields "A", separator, "B", while 2 yields an
		/// empty string.
		/// </summary>
		[CLSCompliant(false)]
		protected override object ToObject(ulong value)
		{
			if (value == 0)
			{
				foreach (LookupValue e in _enums)
				{
					if (e.Value == 0)
						return e.Name;
				}
			}
			foreach (LookupValue e in _enums)
			{
				if (e.Value == value)
					return e.Name;
			}
			StringBuilder sb = new StringBuilder();
			foreach (LookupValue e in _enums)
			{
				if ((e.Value != 0) && ((value & e.Value) == e.Value))
				{
					if (sb.Length > 0)
						sb.Append(Handler.GetValue<string>(1048, Assembly.GetExecutingAssembly()));
					sb.Append(e.Name);
				}
			}
			return sb.ToString();
		}

		protected override string GetName(object value)
		{
			foreach (LookupValue e in _enums)
			{
				if (value is ulong && e.Value == (ulong)value)
					return e.Name;
				// A case-insensitive name match returns the spelling stored in the lookup list.
				if (value is string && string.Compare((string)value, e.Name, true) == 0)
					return e.Name;
			}
			return base.GetName(value);
		}

		protected override object Parse(string value, bool ignoreCase)
		{
			foreach (LookupValue e in _enums)
			{
				// Always compares ordinally and ignores case, whatever ignoreCase says; text that
				// matches no name comes back unchanged.
				if (string.Compare(e.Name, value, StringComparison.OrdinalIgnoreCase) == 0)
				{				
					// Flags lookups return the number so that callers can OR several together;
					// other lookups return the stored name.
					if (IsFlags)
					{
						return e.Value;
					}
					return e.Name;
				}
			}
			return value;
		}

		private void EnsureEnums()
		{
			if (Context == null)
				return;
			if (Context.PropertyDescriptor == null)
				return;

			_enums = new List<LookupValue>();
			LookupValuesAttribute attribute = AssemblyUtilities.GetAttribute<LookupValuesAttribute>(Context.PropertyDescriptor.Attributes);
			if (attribute != null)
			{
				this._isFlags = attribute.IsFlags;
				// When names are present, only the shorter of the two arrays is used; for example,
				// three values and two names give two entries. Without names, each value's
				// ToString serves as its name.
				int length = attribute.Names == null ? attribute.Values.Length : System.Math.Min(attribute.Values.Length, attribute.Names.Length);
				for (int i = 0; i < length; i++)
				{
					ulong value = ConvertUtilities.EnumToUInt64(attribute.Values[i]);
					_enums.Add(new LookupValue(attribute.Names != null ? attribute.Names[i] : attribute.Values[i].ToString(), value));
				}
			}
		}
	}
}
