#region Imported Types

using GalreTo.Model.Common;
using GalreTo.Model.Code;
using GalreTo.Model;
using GalreTo.Runtime.Utilities;
using System.Collections.Generic;
using System;
using System.Reflection;
using SytaRa.License;
using GalreTo.Model.Resources;

#endregion

namespace GalreTo.Model.Rules
{
	/// <summary>
	/// Represents a rule that is related to an attribute.
	/// <example>
	/// Class className implements interfaceName.
	/// </example>
	/// </summary>
	public class ImplementsRule : BaseRule
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ImplementsRule"/> class for a model <see cref="Entity"/>.
		/// </summary>
		/// <param name="rule">The model rule.</param>
		/// <param name="entity">The model entity.</param>
		/// <exception cref="ArgumentNullException"> <paramref name="entity"/> is a null reference.</exception>
		public ImplementsRule(Rule rule, Entity entity)
			: base(rule)
		{
			// The entity is only checked, never stored; the rule itself carries the link to its
			// owner.
			if (entity == null) throw new ArgumentNullException("entity");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ImplementsRule"/> class for a model <see cref="Project"/>.
		/// </summary>
		/// <param name="rule">The model rule.</param>
		/// <param name="project">The model project.</param>
		/// <exception cref="ArgumentNullException"> <paramref name="project"/> is a null reference.</exception>
		public ImplementsRule(Rule rule, Project project)
			: base(rule)
		{
			// The project is only validated, never kept by this instance.
			if (project == null) throw new ArgumentNullException("project");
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
                // Note this getter reports an error through the project when the attribute is
                // missing, before the placeholder text is returned.
                if (String.IsNullOrEmpty(this.InterfaceClrFullTypeName))
				{
					return Handler.GetValue<string>(786, Assembly.GetExecutingAssembly());
				}
				return Handler.GetValue<string>(17, Assembly.GetExecutingAssembly()) + this.InterfaceClrFullTypeName + Handler.GetValue<string>(3114, Assembly.GetExecutingAssembly());
			}
		}
		#endregion

		/// <summary>
		/// Gets or sets the name of the interface.
		/// </summary>
		public string InterfaceClrFullTypeName
		{
			get
			{
				string value = XmlUtilities.GetAttribute<string>(this.Rule.Element, Handler.GetValue<string>(3282, Assembly.GetExecutingAssembly()), null);
				if (value == null)
				{
					// A missing interface name is reported with a shallow copy of the rule element
					// (no children), so the message stays short.
					Project.Throw(this.Rule.Project, new GalreTo.Model.Common.CodeFluentException(this.Rule, SR.FormatString(Handler.GetValue<string>(582, Assembly.GetExecutingAssembly()), this.Rule.Element.CloneNode(false).OuterXml)));
					return null;
				}
				else if (this.Rule.Project != null)
				{
					// A {0} in the stored name is filled with the project's default namespace
					// using the project culture.
					return string.Format(this.Rule.Project.Culture, value, this.Rule.Project.DefaultNamespace);
				}
				return value;
			}
			set
			{
				// Compared against the raw stored attribute, not the formatted getter, so an
				// unchanged template is not rewritten.
				if (XmlUtilities.GetAttribute<string>(this.Rule.Element, Handler.GetValue<string>(3282, Assembly.GetExecutingAssembly()), null) != value)
				{
					XmlUtilities.SetAttribute(this.Rule.Element, Handler.GetValue<string>(3282, Assembly.GetExecutingAssembly()), value);
				}
			}
		}

		#region Overriden Methods

        /// <summary>
        /// Produces nothing at this stage.
        /// </summary>
        public override void Produce(IDictionary<string,object> context)
		{
		}

		#endregion
	}
}
