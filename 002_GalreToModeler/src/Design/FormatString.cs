namespace GalreTo.Modeler.Design
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Xml.Serialization;

	using GalreTo.Model.Common;
	using GalreTo.Model.Common.Design;
	using GalreTo.Runtime.Design;

	/// <summary>
	/// Represents a formatting string.
	/// </summary>
	[XmlType("formatString")]
	[DebuggerDisplay("Text:{Text} Description:{Description}")]
	public class FormatString : IComparable, IComparable<FormatString>, IDisplayable
	{
		/// <summary>
		/// These are built on first read and the same arrays are returned afterwards, so changing
		/// an element affects every later caller.
		/// </summary>
		private static FormatString[] _knownPropertyStrings;
		private static FormatString[] _knownEntityStrings;
		
		/// <summary>
		/// <see cref="FormatString"/> Constructor
		/// </summary>
		public FormatString()
		{
		}

		/// <summary>
		/// Internal purpose constructor.
		/// </summary>
		private FormatString(string text)
		{
			this.Text = text;
			// Only the built-in entries made by this constructor are flagged as system formats.
			this.IsSystem = true;
		}

		/// <summary>
		/// Gets known formats for an entity.
		/// </summary>
		public static FormatString[] KnownEntityStrings
		{
			get
			{
				if (_knownEntityStrings == null)
				{
					List<FormatString> array = new List<FormatString>();

					array.Add(new FormatString("{#Name}"));
					array.Add(new FormatString("{Name}"));

					_knownEntityStrings = array.ToArray();
				}
                return _knownEntityStrings;
			}
		}

        /// <summary>
        /// Gets known formats for a property.
        /// </summary>
        public static FormatString[] KnownPropertyStrings
		{
			get
			{
				if (_knownPropertyStrings == null)
				{
					List<FormatString> array = new List<FormatString>();

					array.Add(new FormatString("{#Name}"));
					array.Add(new FormatString("{Name}"));
					array.Add(new FormatString("{Name} : {DisplayTypeName}"));

					_knownPropertyStrings = array.ToArray();
				}
				return _knownPropertyStrings;
			}
		}

		/// <summary>
		/// Determines if the format is defined by GalreTo Entities.
		/// </summary>
		[ModelLevel(ModelLevel.Override)]
		[DefaultValue(false)]
		[DisplayName("Is System")]
		[Category("Formatting")]
		[Description("Determines if the format is defined by GalreTo Entities.")]
		[XmlAttribute("isSystem")]
		public bool IsSystem
		{
			get; set;
		}

		/// <summary>
		/// Describes the format string.
		/// </summary>
		[ModelLevel(ModelLevel.Override)]
		[DefaultValue(null)]
		[DisplayName("Description")]
		[Category("Formatting")]
		[Description("Describes the format.")]
		[XmlAttribute("description")]
		public string Description
		{
			get; set;
		}

		/// <summary>
		/// The format string text.
		/// </summary>
		[ModelLevel(ModelLevel.Override)]
		[DefaultValue(null)]
		[DisplayName("Text")]
		[Category("Formatting")]
		[Description("The format string.")]
		[XmlAttribute("text")]
		public string Text
		{
			get; set;
		}

		/// <summary>
		/// A sort order to sort formats in lists.
		/// </summary>
		[ModelLevel(ModelLevel.Override)]
		[DefaultValue(0)]
		[DisplayName("Sort Order")]
		[Category("Formatting")]
		[Description("Defines the format sort order.")]
		[XmlAttribute("sortOrder")]
		public int SortOrder
		{
			get; set;
		}

		#region IComparable Members

		int IComparable.CompareTo(object obj)
		{
			// A non-FormatString argument becomes null and is rejected with ArgumentNullException
			// for "other".
			return CompareTo(obj as FormatString);
		}

		/// <summary>
		/// Compares the current instance with another object of the same type and returns an integer that indicates whether the current instance precedes, follows, or occurs in the same position in the sort order as the other object.
		/// </summary>
		public int CompareTo(FormatString other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}

			// Ordering uses SortOrder alone; two formats with SortOrder 5 compare as 0 whatever
			// their Text.
			if (SortOrder < other.SortOrder)
			{
				return -1;
			}

			if (SortOrder > other.SortOrder)
			{
				return 1;
			}

			return 0;
		}

		#endregion

		string IDisplayable.DisplayName
		{
			get
			{
				// A null or empty Description falls back to the format text.
				if (string.IsNullOrEmpty(Description))
				{
					return Text;
				}
				return Description;
			}
		}
	}
}
