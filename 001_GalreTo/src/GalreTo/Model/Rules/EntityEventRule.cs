#region Imported Types

using GalreTo.Runtime.Utilities;
using System;
using System.Reflection;
using GalreTo.Model;
using SytaRa.License;

#endregion

namespace GalreTo.Model.Rules
{
	/// <summary>
	/// Represents a <see cref="Rule"/> that is related to an <see cref="Entity"/>'s event.
	/// </summary>
	public class EntityEventRule : EntityRule
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="EntityEventRule"/> class.
		/// </summary>
		/// <param name="rule">The model rule.</param>
		/// <param name="entity">The model entity.</param>
		public EntityEventRule(Rule rule, Entity entity)
			: base(rule, entity)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="EntityEventRule"/> class.
		/// </summary>
		/// <param name="rule">The model rule.</param>
		/// <param name="project">The model project.</param>
		public EntityEventRule(Rule rule, Project project)
			: base(rule, project)
		{
		}

		protected override string GetNodeText()
		{
			// The node text is the event kind, so the display name reads e.g. "EntityUndefined"
			// when no event type is set.
			return EventType.ToString();
		}
		
		/// <summary>
		/// Gets or sets the kind of event.
		/// </summary>
		/// <value>The kind of event.</value>
		public EntityEventType EventType
		{
			get
			{
				// A missing or unparsable attribute falls back to Undefined.
				return XmlUtilities.GetAttribute(Rule.Element, "eventType", EntityEventType.Undefined);
			}
			set
			{
				// Writes happen only on change, so a read-only pass does not add attributes to the
				// XML.
				if (EventType != value)
				{
					XmlUtilities.SetAttribute(Rule.Element, Handler.GetValue<string>(746, Assembly.GetExecutingAssembly()), value.ToString());
				}
			}
		}

		/// <summary>
		/// Gets or sets the name of the method to call.
		/// </summary>
		/// <value>The name of the method.</value>
		public virtual string MethodName
		{
			get
			{
				// When no method name is stored, the event type's name is used as the default.
				string value = XmlUtilities.GetAttribute(Rule.Element, Handler.GetValue<string>(1800, Assembly.GetExecutingAssembly()), EventType.ToString());
				if (value != null && Rule.Project != null)
				{
					// The name may hold {0} for the default namespace and {1} for the entity.
					value = string.Format(value, Rule.Project.DefaultNamespace, Rule.Entity);
				}
				return value;
			}
			set
			{
				if (MethodName != value)
				{
					XmlUtilities.SetAttribute(Rule.Element, Handler.GetValue<string>(1800, Assembly.GetExecutingAssembly()), value);
				}
			}
		}

		/// <summary>
		/// Gets or sets a value determining whether using a static method.
		/// </summary>
		/// <value>
		/// <c>true</c> if the method is static; otherwise, <c>false</c>.
		/// </value>
		public virtual bool IsStaticMethod
		{
			get
			{
				// A rule without the attribute targets an instance method.
				return XmlUtilities.GetAttribute(Rule.Element, "staticMethod", false);
			}
			set
			{
				if (IsStaticMethod != value)
				{
					XmlUtilities.SetAttribute(this.Rule.Element, Handler.GetValue<string>(337, Assembly.GetExecutingAssembly()), value.ToString().ToLowerInvariant());
				}
			}
		}

		public override string DisplayName
		{
			get
			{
				return "Entity" + GetNodeText();
			}
		}
	}
}
