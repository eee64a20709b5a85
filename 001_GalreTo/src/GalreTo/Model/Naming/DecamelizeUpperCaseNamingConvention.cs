#region using

using System;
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
	/// Implements a dynamic naming convention based on decamelize of each name to uppercase.
	/// </summary>
	public class DecamelizeUpperCaseNamingConvention : DecamelizeNamingConvention
	{
		/// <summary> 
		/// Initializes a new instance of the DecamelizeUpperCaseNamingConvention class.
		/// </summary>
		public DecamelizeUpperCaseNamingConvention()
		{
		}

		/// <summary>
		/// Return the uppercase decamelized name of a persistence object based on the <see cref="BaseNamingConvention.BaseNameToken"/> context value.
		/// </summary>
		/// <param name="obj">The object to name.</param>
		/// <param name="context">The context to use.</param>
		/// <returns>Its name.</returns>
		public override string GetName(INamedObject obj, IDictionary context)
		{
			// Uppercasing comes after decamelizing, which needs the original capitals to find word
			// boundaries.
			string s = base.GetName(obj, context);
			if (s == null)
				return s;
			return s.ToUpper();
		}

		/// <summary>
		/// Return the uppercase decamelized short name of a persistence object based on the <see cref="BaseNamingConvention.BaseNameToken"/> context value.
		/// </summary>
		/// <param name="obj">The object to name.</param>
		/// <param name="context">The context to use.</param>
		/// <returns>Its short name.</returns>
		public override string GetShortName(IShortNamedObject obj, IDictionary context)
		{
			// Null short names, for example from non-constraints, are passed back as they are.
			string s = base.GetShortName(obj, context);
			if (s == null)
				return s;
			return s.ToUpper();
		}
		
		/// <summary>
		/// Return the full name of a persistence object based on the <see cref="BaseNamingConvention.BaseNameToken"/> context value.
		/// </summary>
		/// <param name="obj">The object to name.</param>
		/// <param name="context">The context to use.</param>
		/// <returns>Its full name.</returns>
		public override string GetFullName(IFullNamedObject obj, IDictionary context)
		{
			// The uppercased result also covers any text added by the format pattern.
			string s = base.GetFullName(obj, context);
			if (s == null)
				return s;
			return s.ToUpper();
		}
	}
}
