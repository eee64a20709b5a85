#region Imported Types

using GalreTo.Model.Common;
using System.Collections.Generic;
using GalreTo.Model;
using GalreTo.Model.Code;
using System;

#endregion

namespace GalreTo.Model.Rules
{
	/// <summary>
	/// Represents a rule that is related to a <see cref="Method"/>.
	/// </summary>
	public class MethodRule : BaseRule
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="MethodRule"/> class.
		/// </summary>
		/// <param name="rule">The model rule.</param>
		/// <param name="method">The model method.</param>
		/// <exception cref="ArgumentNullException"> <paramref name="method"/> is a null reference.</exception>
		public MethodRule(Rule rule, Method method) : base(rule)
		{
			// The method is only validated; this class does not keep a reference to it.
			if (method == null) throw new ArgumentNullException("method");
		}

		#endregion

		#region Inherited Methods

		/// <summary>
		/// Nothing is produced for a plain method rule; derived rules may still add behaviour.
		/// </summary>
		public override void Produce(IDictionary<string,object> context)
		{
		}

		#endregion
	}
}
