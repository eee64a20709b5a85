/*
 * Translates enum names for one culture: Name identifies the culture, resolved lazily to a
 * CultureInfo, and Mappings holds the name pairs, both kept in ViewState. The first MapName call
 * parses Mappings into a lookup table, and every later call reuses that table.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.ComponentModel;
using System.Globalization;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Web.UI.WebControls
{
	public class EnumCulture : Control
	{
		#region Ctor

		public EnumCulture()
		{

		}

		#endregion

		#region Methods

		public string MapName(string name)
		{
			// The name is its own default, so names without a mapping come back unchanged.
			return MapName(name, name);
		}

		public string MapName(string name, string defaultValue)
		{
			if (name == null)
			{
				return defaultValue;
			}

			if (_map == null)
			{
				// Keys ignore case, so "Red" and "RED" find the same entry; because the table is
				// built only once, later changes to Mappings are not seen.
				_map = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
				NameValueCollectionCollection nvcc = new NameValueCollectionCollection(this.Mappings);
				foreach (NameValueCollection nv in nvcc)
				{
					if (nv.Count > 0 && nv[0] != null)
					{
						_map[nv.Name] = nv[0].ToString();
					}
					else
					{
						// A name with no first value is kept and maps to an empty string.
						_map[nv.Name] = string.Empty;
					}
				}
			}

			string value;
			if (_map.TryGetValue(name, out value))
			{
				return value;
			}

			return defaultValue;
		}

		#endregion

		#region Properties

		public CultureInfo Culture
		{
			get
			{
				if (_culture == null)
				{
					// Computed from Name on first access and cached afterwards.
					_culture = ConvertUtilities.ToCultureInfo(this.Name);
				}

				return _culture;
			}
		}

		private CultureInfo _culture;
		private Dictionary<string, string> _map;

		/// <summary>
		/// Gets or sets the culture name.
		/// </summary>
		/// <value>The name.</value>
		[DefaultValue("")]
		public virtual string Name
		{
			get
			{
				object v = ViewState["Name"];
				if (v != null)
				{
					return (string)v;
				}

				return string.Empty;
			}
			set
			{
				ViewState["Name"] = value;
			}
		}

		/// <summary>
		/// Gets or sets the mappings.
		/// </summary>
		/// <value>The mappings.</value>
		[DefaultValue("")]
		public virtual string Mappings
		{
			get
			{
				object v = ViewState["Mappings"];
				if (v != null)
				{
					return (string)v;
				}

				return string.Empty;
			}
			set
			{
				ViewState["Mappings"] = value;
			}
		}

		#endregion
	}
}
