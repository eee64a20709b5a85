/*
 * Holds one named context value that can be matched by name, described for display, and copied.
 */
namespace GalreTo.Runtime.Web.Utilities {
	using System;
    using System.Globalization;
	using System.Collections;


	public class WebData : ICloneable {
		public WebData(string name, object value) {
			if (name == null) {
				throw new ArgumentNullException("name");
			}
			Name = name;
			_value = value;
		}

		/// <summary>
		/// Compares names only, ignoring case under the current culture; values play no part.
		/// </summary>
		public bool Matches(WebData data) {
			if (data == null) {
				return false;
			}
			return string.Compare(data.Name, Name, true, CultureInfo.CurrentCulture) == 0;
		}

		/// <summary>
		/// For a Hashtable value, lists each entry with its type. With name n and one entry x=1
		/// this gives "'n=HashTable(1):[x='1'(System.Int32)]". Any other value gives "'n=5
		/// (System.Int32)".
		/// </summary>
		public string DisplayName {
			get {
				string str = "'" + Name + "=";
				Hashtable h = Value as Hashtable;
				if (h != null) {
					str += "HashTable(" + h.Count + "):[";
					int i = 0;
					foreach (DictionaryEntry entry in h) {
						if (i > 0) {
							str += ",";
						}
						else {
							i++;
						}
						str += entry.Key + "='";
						if (entry.Value != null) {
							str += entry.Value + "'(" + entry.Value.GetType().FullName + ")";
						}
						else {
							str += "<null>'";
						}
					}
					str += "]";
				}
				else {
					str += Value + " (" + ((Value != null) ? Value.GetType().FullName : "<null>") + ")";
				}
				return str;
			}
		}

		public string Name { get; private set; }

		private object _value;

		public object Value {
			get { return _value; }
			set { _value = value; }
		}
        object ICloneable.Clone() {
			return Clone();
		}
		/// <summary>
		/// A value implementing ICloneable is cloned through it. Any other value, including null,
		/// is shared by reference with the copy.
		/// </summary>
		public WebData Clone() {
			WebData data = new WebData(Name, null);
			ICloneable clonable = _value as ICloneable;

			if (clonable != null) {
				data._value = clonable.Clone();
			}
			else {
				data._value = _value;
			}
			return data;
		}
	}
}
