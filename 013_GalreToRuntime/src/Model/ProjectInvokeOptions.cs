using System;
using System.ComponentModel;
using GalreTo.Runtime.ServiceModel;

namespace GalreTo.Runtime.Model
{
	/// <summary>
	/// <see cref="TypeConverter"/> for <see cref="ProjectInvokeOptions"/> passed as web service method parameters.
	/// </summary>
	public class ProjectInvokeOptionsConverter : TypeConverter
	{
		/// <summary>
		/// Returns whether this converter can convert an object of the given type to the type of this converter, using the specified context.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="sourceType"></param>
		/// <returns></returns>
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		/// <summary>
		/// Returns whether this converter can convert the object to the specified type, using the specified context.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="destinationType"></param>
		/// <returns></returns>
		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
		}

		/// <summary>
		/// Converts the given value to the type of this converter.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="culture"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			// The given value is not used; the options always come from the current request's URI.
			return ProjectInvokeOptions.GetFromUri(ServiceModelUtilities.GetRequestUri());
		}
	}

	/// <summary>
	/// Extra properties to add to a project invoke.
	/// </summary>
	[System.Runtime.Serialization.DataContract]
	public class ProjectInvokeProperty
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ProjectInvokeProperty"/> class.
		/// </summary>
		public ProjectInvokeProperty()
		{
			// Starts at DefaultSortOrder (-1).
			this.SortOrder = DefaultSortOrder;
		}

		/// <summary>
		/// Name of the property (xml element name).
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string Name
		{
			get;
			set;
		}

		/// <summary>
		/// Format for the property (property value format in the xml element)
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string Format
		{
			get;
			set;
		}

		/// <summary>
		/// Property (system property) path like User/IdentityPart
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public string Expression
		{
			get;
			set;
		}

		/// <summary>
		/// Options for the property.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public ViewPropertyDescriptorOptions Options
		{
			get;
			set;
		}

		/// <summary>
		/// Sorting order for property views.
		/// </summary>
		[System.Runtime.Serialization.DataMember]
		public int SortOrder
		{
			get;
			set;
		}

		/// <summary>
		/// Default sort order for property view.
		/// </summary>
		public const int DefaultSortOrder = -1;

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current <see cref="System.Object"/>.
		/// </summary>
		/// <returns>A <see cref="System.String"/> that represents the current <see cref="System.Object"/>.</returns>
		public override string ToString()
		{
			if (string.IsNullOrEmpty(this.Format))
			{
				return this.Name;
			}

			// e.g. Name "Date", Format "d" gives "Date {d}".
			return Name + " {" + Format + "}";
		}
	}
}
