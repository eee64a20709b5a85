/*
 * Wraps the names produced by BaseNamingConvention in format strings taken from project
 * attributes: GetName formats procedures, views, tables, columns and parameters, while GetFullName
 * and GetShortName format constraints. Each format string is read from Project the first time an
 * object of that kind is named and then cached in a field for the life of the instance. A missing
 * or empty format leaves the base name as it is. In a format, {0} is the base name and {1} is the
 * object being named. Project must be set before a matching object is named, because the attribute
 * lookup dereferences it.
 */
#region using

using System.Collections;
using System.Globalization;
using System.ComponentModel;
using GalreTo.Model.Persistence;
using GalreTo.Model.Common.Naming;
using GalreTo.Model;
using GalreTo.Runtime.Design;

#endregion

namespace GalreTo.Model.Naming
{
	/// <summary>
	/// Implements a dynamic naming convention based on the project format attributes
	/// for procedures, views, tables, columns, parameters and constraints.
	/// </summary>
	[TypeConverter(typeof(NameTypeConverter))]
	public class FormatNamingConvention : BaseNamingConvention
	{
		#region Fields
		/// <summary>
		/// Format caches: null means the attribute has not been read yet, while the string.Empty
		/// default passed to the lookup lets a missing attribute be cached too. A cached value is
		/// never reread, so later changes to the project attribute do not affect this instance.
		/// </summary>
		private string _procedureFormat;
		private string _viewFormat;
		private string _tableFormat;
		private string _columnFormat;
		private string _parameterFormat;
		private string _fullNameFormat;
		private string _shortNameFormat; 
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the FormatNamingConvention class.
		/// </summary>
		public FormatNamingConvention()
		{
		}

		#endregion

		#region Implementation
		#region GetFullName
        /// <summary>
        /// Gets the full name.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="context">The context.</param>
        /// <returns>The full name.</returns>
		public override string GetFullName(IFullNamedObject obj, IDictionary context)
		{
			// Only constraints get a full-name format; any other object, or a null obj, goes
			// straight to the base.
			Constraint c = obj as Constraint;
			if (c != null)
			{
				if (_fullNameFormat == null)
					_fullNameFormat = this.Project.GetAttributeValue("constraintFullNameFormat", string.Empty);
				if (string.IsNullOrEmpty(_fullNameFormat))
					return base.GetFullName(obj, context);
				// Example: with constraintFullNameFormat "FK_{0}" and a base full name
				// "Order_Customer", the result is "FK_Order_Customer"; the format uses the current
				// culture.
				return string.Format(CultureInfo.CurrentCulture, _fullNameFormat, base.GetFullName(obj, context), c);
			}

			return base.GetFullName(obj, context);
		}
		#endregion
		#region GetShortName
        /// <summary>
        /// Gets the short name.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="context">The context.</param>
        /// <returns>The short name.</returns>
		public override string GetShortName(IShortNamedObject obj, IDictionary context)
		{
			// Same scheme as GetFullName, but it uses the constraintShortNameFormat attribute and
			// its own cache.
			Constraint c = obj as Constraint;
			if (c != null)
			{
				if (_shortNameFormat == null)
					_shortNameFormat = this.Project.GetAttributeValue("constraintShortNameFormat", string.Empty);
				if (string.IsNullOrEmpty(_shortNameFormat))
					return base.GetShortName(obj, context);
				return string.Format(CultureInfo.CurrentCulture, _shortNameFormat, base.GetShortName(obj, context), c);
			}

			return base.GetShortName(obj, context);
		}
		#endregion
		#region GetName
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <param name="context">The context.</param>
        /// <returns>The name.</returns>
		public override string GetName(INamedObject obj, IDictionary context)
		{
			// The first type test that matches decides which format applies.
			Procedure p = obj as Procedure;
			if (p != null)
			{
				if (_procedureFormat == null)
					_procedureFormat = this.Project.GetAttributeValue("procedureNameFormat", string.Empty);
				if (string.IsNullOrEmpty(_procedureFormat))
					return base.GetName(obj, context);
				// The base name is computed inside the format call, so {0} always reflects the
				// base convention's name for this object.
				return string.Format(CultureInfo.CurrentCulture, _procedureFormat, base.GetName(obj, context), p);
			}

			View v = obj as View;
			if (v != null)
			{
				if (_viewFormat == null)
					_viewFormat = this.Project.GetAttributeValue("viewNameFormat", string.Empty);
				if (string.IsNullOrEmpty(_viewFormat))
					return base.GetName(obj, context);
				return string.Format(CultureInfo.CurrentCulture, _viewFormat, base.GetName(obj, context), v);
			}

			Table t = obj as Table;
			if (t != null)
			{
				if (_tableFormat == null)
					_tableFormat = this.Project.GetAttributeValue("tableNameFormat", string.Empty);
				if (string.IsNullOrEmpty(_tableFormat))
					return base.GetName(obj, context);
				return string.Format(CultureInfo.CurrentCulture, _tableFormat, base.GetName(obj, context), t);
			}

			Column c = obj as Column;
			if (c != null)
			{
				if (_columnFormat == null)
					_columnFormat = this.Project.GetAttributeValue("columnNameFormat", string.Empty);
				if (string.IsNullOrEmpty(_columnFormat))
					return base.GetName(obj, context);
				return string.Format(CultureInfo.CurrentCulture, _columnFormat, base.GetName(obj, context), c);
			}

			Parameter pa = obj as Parameter;
			if (pa != null)
			{
				if (_parameterFormat == null)
					_parameterFormat = this.Project.GetAttributeValue("parameterNameFormat", string.Empty);
				if (string.IsNullOrEmpty(_parameterFormat))
					return base.GetName(obj, context);
				return string.Format(CultureInfo.CurrentCulture, _parameterFormat, base.GetName(obj, context), pa);
			}

			// Other object types and a null obj are not formatted; for null the base returns the
			// context's base-name value.
			return base.GetName(obj, context);
		}
		#endregion
		#endregion
	}
}
