using System;
using System.Collections;
using GalreTo.Model.Persistence;
using GalreTo.Model;
using GalreTo.Model.Common.Naming;
using GalreTo.Runtime.Design;

namespace GalreTo.Model.Naming
{
	/// <summary>
	/// Implements a dynamic naming convention based on names to lower case.
	/// </summary>
	public class LowerCaseNamingConvention : FormatNamingConvention
	{
		/// <summary>
		/// Initializes a new instance of the LowerCaseNamingConvention class.
		/// </summary>
		public LowerCaseNamingConvention() : base()
		{
		}
		
		/// <summary>
		/// Return the lowercase name of a persistence object based on the <see cref="BaseNamingConvention.BaseNameToken"/> context value.
		/// </summary>
		/// <param name="obj">The object to name.</param>
		/// <param name="context">The context to use.</param>
		/// <returns>Its name.</returns>
		public override string GetName(INamedObject obj, IDictionary context)
		{
			 // Lowering is applied last, after the format pattern, so the prefixes the pattern
			 // adds are lowered as well.
			 string s = base.GetName(obj, context);
			 if (s == null)
				 return s;
			 return s.ToLower();
		}

		/// <summary>
		/// Return the lowercase short name of a persistence object based on the <see cref="BaseNamingConvention.BaseNameToken"/> context value.
		/// </summary>
		/// <param name="obj">The object to name.</param>
		/// <param name="context">The context to use.</param>
		/// <returns>Its short name.</returns>
		public override string GetShortName(IShortNamedObject obj, IDictionary context)
		{
			// A null short name, for example from a non-constraint, is passed back unchanged.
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
			// ToLower uses the current culture, so the result can differ between machines with
			// different culture settings.
			string s = base.GetFullName(obj, context);
			if (s == null)
				return s;
			return s.ToLower();
		}
	}
}
