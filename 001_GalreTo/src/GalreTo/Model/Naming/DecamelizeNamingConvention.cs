#region using

using System.Collections;
using GalreTo.Model.Persistence;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common.Naming;
using GalreTo.Model;
using GalreTo.Runtime.Design;

#endregion

namespace GalreTo.Model.Naming
{
	/// <summary>
	/// Implements a dynamic naming convention based on decamelize of each name.
	/// </summary>
	public class DecamelizeNamingConvention : FormatNamingConvention
	{
		#region Fields
		/// <summary>
		/// Zero means "not read yet"; the getter loads the value lazily from the project element.
		/// </summary>
		private ConvertUtilities.DecamelizeOptions _options;
		#endregion

		/// <summary> 
		/// Initializes a new instance of the DecamelizeNamingConvention class.
		/// </summary>
		public DecamelizeNamingConvention()
		{
		}

        /// <summary>
        /// Gets the decamelize options.
        /// </summary>
        /// <value>
        /// The decamelize options.
        /// </value>
		public ConvertUtilities.DecamelizeOptions Options
		{
			get
			{
				// If the attribute itself resolves to zero, the check fails on every access and
				// the attribute is read again each time; a non-zero value is cached for good.
				// Project must be set.
				if (_options == 0)
					_options = XmlUtilities.GetAttribute<ConvertUtilities.DecamelizeOptions>(Project.Element, "decamelizeOptions", ConvertUtilities.DefaultDecamelizeOptions);

				return _options;
			}
		}

		/// <summary>
		/// Return the decamelized name of a persistence object based on the <see cref="BaseNamingConvention.BaseNameToken"/> context value.
		/// </summary>
		/// <param name="obj">The object to name.</param>
		/// <param name="context">The context to use.</param>
		/// <returns>Its name.</returns>
		public override string GetName(INamedObject obj, IDictionary context)
		{
			// Decamelizing runs after the format pattern is applied, so literal text added by the
			// pattern is split too.
			string s = base.GetName(obj, context);
			if (s == null)
				return s;
			return ConvertUtilities.Decamelize(s, Options);
		}

		/// <summary>
		/// Return the decamelized short name of a persistence object based on the <see cref="BaseNamingConvention.BaseNameToken"/> context value.
		/// </summary>
		/// <param name="obj">The object to name.</param>
		/// <param name="context">The context to use.</param>
		/// <returns>Its short name.</returns>
		public override string GetShortName(IShortNamedObject obj, IDictionary context)
		{
			// A null result from the base is passed back unchanged, so Decamelize never sees null.
			string s = base.GetShortName(obj, context);
			if (s == null)
				return s;
			return ConvertUtilities.Decamelize(s, Options);
		}
		
		/// <summary>
		/// Return the full name of a persistence object based on the <see cref="BaseNamingConvention.BaseNameToken"/> context value.
		/// </summary>
		/// <param name="obj">The object to name.</param>
		/// <param name="context">The context to use.</param>
		/// <returns>Its full name.</returns>
		public override string GetFullName(IFullNamedObject obj, IDictionary context)
		{
			// The full name, including any constraintFullNameFormat text, is decamelized with the
			// same Options.
			string s = base.GetFullName(obj, context);
			if (s == null)
				return s;
			return ConvertUtilities.Decamelize(s, Options);
		}
	}
}
