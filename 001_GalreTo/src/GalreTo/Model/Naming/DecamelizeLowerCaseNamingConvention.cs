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
	/// Implements a dynamic naming convention based on decamelize of each name to lowercase.
	/// </summary>
	public class DecamelizeLowerCaseNamingConvention : DecamelizeNamingConvention
	{
		/// <summary> 
		/// Initializes a new instance of the DecamelizeLowerCaseNamingConvention class.
		/// </summary>
		public DecamelizeLowerCaseNamingConvention()
		{
		}

		/// <summary>
		/// Return the lowercase decamelized name of a persistence object based on the <see cref="BaseNamingConvention.BaseNameToken"/> context value.
		/// </summary>
		/// <param name="obj">The object to name.</param>
		/// <param name="context">The context to use.</param>
		/// <returns>Its name.</returns>
		public override string GetName(INamedObject obj, IDictionary context)
		{
			// The decamelized, formatted name is lowered at the end, so any casing added by the
			// format or decamelize step is lost. Example: "Order_Line" becomes "order_line".
			string s = base.GetName(obj, context);
			if (s == null)
				return s;
			return s.ToLower();
		}

		/// <summary>
		/// Return the lowercase decamelized short name of a persistence object based on the <see cref="BaseNamingConvention.BaseNameToken"/> context value.
		/// </summary>
		/// <param name="obj">The object to name.</param>
		/// <param name="context">The context to use.</param>
		/// <returns>Its short name.</returns>
		public override string GetShortName(IShortNamedObject obj, IDictionary context)
		{
			// A null short name, for example from a non-constraint, is passed back unchanged and
			// is never lowered.
			string s = base.GetShortName(obj, context);
			if (s == null)
				return s;
			return s.ToLower();
		}
		
		/// <summary>
		/// Return the full name of a persistence object based on the <see cref="BaseNamingConvention.BaseNameToken"/> context value.
		/// </summary>
		/// <param name="obj">The object to name.</param>
		/// <param name="context">The context to use.</param>
		/// <returns>Its full name.</returns>
		public override string GetFullName(IFullNamedObject obj, IDictionary context)
		{
			// Lowering comes after decamelizing; the split at word boundaries has already used the
			// original capitals.
			string s = base.GetFullName(obj, context);
			if (s == null)
				return s;
			return s.ToLower();
		}
	}
}
