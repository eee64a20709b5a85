#region Imported Types

using GalreTo.Model.Common;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Code;
using System;
using System.Collections.Generic;
using System.Reflection;
using SytaRa.License;

#endregion

namespace GalreTo.Model.Rules
{
	/// <summary>
	/// Represents the <a href="ms-help://MS.NETFrameworkSDK/cpref/html/frlrfSystemSecurityPermissionsPrincipalPermissionAttributeClassTopic1.htm">PrincipalPermissionAttribute</a> used in Securing entities or methods.
	/// </summary>
	public class PrincipalPermissionRule : BaseRule
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="PrincipalPermissionRule"/> class for a model <see cref="Entity"/>.
		/// </summary>
		/// <param name="rule">The model rule.</param>
		/// <param name="entity">The model entity.</param>
		/// <exception cref="ArgumentNullException"> <paramref name="entity"/> is a null reference.</exception>
		public PrincipalPermissionRule(Rule rule, Entity entity)
			: base(rule)
		{
			// The entity is only checked, never stored.
			if (entity == null) throw new ArgumentNullException("entity");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PrincipalPermissionRule"/> class for a model <see cref="Method"/>.
		/// </summary>
		/// <param name="rule">The model rule.</param>
		/// <param name="method">The model method.</param>
		/// <exception cref="ArgumentNullException"> <paramref name="method"/> is a null reference.</exception>
		public PrincipalPermissionRule(Rule rule, Method method)
			: base(rule)
		{
			// The method is only checked, never stored.
			if (method == null) throw new ArgumentNullException("method");
		}

		#endregion

		#region Inherited Methods

		/// <summary>
		/// Gets a string that describes this rule.
		/// </summary>
		public override string DisplayName
		{
			get
			{
				string str = Action.ToString();
				// With no role the display name is just the action, e.g. "Demand".
				if (!String.IsNullOrEmpty(Role))
				{
					str = str + Handler.GetValue<string>(2896, Assembly.GetExecutingAssembly()) + Role + Handler.GetValue<string>(3114, Assembly.GetExecutingAssembly());
				}
				return str;
			}
		}

		public override void Produce(IDictionary<string, object> context)
		{
		}

		#endregion

		/// <summary>
		/// Gets or sets a value indicating whether system authentication is required.
		/// </summary>
		/// <value>
		/// <c>true</c> if system authentication is required; otherwise, <c>false</c>.
		/// </value>
		public bool Authenticated
		{
			get
			{
				// Authentication is required unless the attribute explicitly says false.
				return XmlUtilities.GetAttribute(this.Rule.Element, "authenticated", true);
			}
			set
			{
				if (this.Authenticated != value)
				{
					XmlUtilities.SetAttribute(this.Rule.Element, Handler.GetValue<string>(116, Assembly.GetExecutingAssembly()), value.ToString().ToLowerInvariant());
				}
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether unrestricted access is enabled.
		/// </summary>
		/// <value>
		/// <c>true</c> if unrestricted access is declared; otherwise, <c>false</c>.
		/// </value>
		public bool Unrestricted
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Rule.Element, "unrestricted", false);
			}
			set
			{
				if (this.Unrestricted != value)
				{
                    XmlUtilities.SetAttribute(this.Rule.Element, Handler.GetValue<string>(1389, Assembly.GetExecutingAssembly()), value.ToString().ToLowerInvariant());
				}
			}
		}

		/// <summary>
		/// Gets or sets the security action.
		/// </summary>
		/// <value>The action.</value>
		public System.Security.Permissions.SecurityAction Action
		{
			get
			{
				// Absent action defaults to Demand.
				return XmlUtilities.GetAttribute(this.Rule.Element, "action", System.Security.Permissions.SecurityAction.Demand);
			}
			set
			{
				if (this.Action != value)
				{
					// Stored lower-cased; reading back relies on the attribute parser matching
					// enum names without regard to case.
					XmlUtilities.SetAttribute(this.Rule.Element, Handler.GetValue<string>(1378, Assembly.GetExecutingAssembly()), value.ToString().ToLowerInvariant());
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of the custom permission class or base permission type.
		/// </summary>
		/// <value>The name of the custom permission class or base permission type.</value>
		public string Name
		{
			get
			{
				return XmlUtilities.GetAttribute<string>(this.Rule.Element, "name", null);
			}
			set
			{
				if (this.Name != value)
				{
					// Empty or whitespace input is nullified before writing rather than being
					// stored as an empty attribute.
					XmlUtilities.SetAttribute(this.Rule.Element, Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), ConvertUtilities.Nullify(value, true));
				}
			}
		}

		/// <summary>
		/// Gets or sets the role.
		/// </summary>
		public string Role
		{
			get
			{
				return XmlUtilities.GetAttribute<string>(this.Rule.Element, "role", null);
			}
			set
			{
				if (this.Role != value)
				{
					// As with Name, a blank role is nullified before writing, so DisplayName then
					// omits the role.
					XmlUtilities.SetAttribute(this.Rule.Element, Handler.GetValue<string>(1066, Assembly.GetExecutingAssembly()), ConvertUtilities.Nullify(value, true));
				}
			}
		}
	}
}
