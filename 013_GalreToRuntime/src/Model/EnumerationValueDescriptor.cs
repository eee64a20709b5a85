using System;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Model
{
	/// <summary>
	/// Represents an enumeration value meta data.
	/// </summary>
	public class EnumerationValueDescriptor
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EnumerationValueDescriptor"/> class.
		/// </summary>
		/// <param name="enumeration"></param>
		/// <param name="name"></param>
		/// <param name="value"></param>
		public EnumerationValueDescriptor(EnumerationDescriptor enumeration, string name, object value)
		{
			if (enumeration == null)
			{
				throw new ArgumentNullException("enumeration");
			}

			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			this.Enumeration = enumeration;
			this.Name = name;
			this.Value = value;
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="System.Object"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="System.Object"/>.</returns>
		public override string ToString()
		{
			return this.Enumeration + ":" + this.Name;
		}

		/// <summary>
		/// Enumeration that owns the value.
		/// </summary>
		public EnumerationDescriptor Enumeration
		{
			get;
			private set;
		}

		/// <summary>
		/// Name of the value, should be unique in the enumeration.
		/// </summary>
		public string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// Value of the enumeration.
		/// </summary>
		public object Value
		{
			get;
			set;
		}
	}
}
