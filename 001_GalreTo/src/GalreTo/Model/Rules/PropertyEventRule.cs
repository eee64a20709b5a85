#if Product
using System;
using GalreTo.Model.Common;

#if !Silverlight
using System.Windows.Forms;
#else
using System.Windows.Controls;
#endif

using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common.Naming;
using System.Xml.Serialization;

namespace GalreTo.Model.Rules
{
	/// <summary>
	/// Defines a rule for <see cref="Property"/> events.
	/// </summary>
	public class PropertyEventRule : TypedObjectRule
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyEventRule"/> class.
		/// </summary>
		/// <param name="rule">Parent rule.</param>
		/// <param name="property">Property.</param>
		public PropertyEventRule(Rule rule, Property property)
			: base(rule, property)
		{
		}

		/// <summary>
		/// When overridden, gets the text of the node.
		/// </summary>
		/// <returns>
		/// The text of the node.
		/// </returns>
		protected override string GetNodeText()
		{
			return EventType.ToString();
		}

		/// <summary>
		/// Event type.
		/// </summary>
		public PropertyEventType EventType
		{
			get
			{
				return XmlUtilities.GetAttribute<PropertyEventType>(this.Rule.Element, "eventType", PropertyEventType.Undefined);
			}
			set
			{
				if (this.EventType != value)
					XmlUtilities.SetAttribute(this.Rule.Element, ModelConstants.EventTypeAttribute, value.ToString());
			}
		}

		/// <summary>
		/// Gets the name of the object as it should be displayed in a tree view.
		/// </summary>
		/// <value></value>
		/// <returns>
		/// The name of the object.
		/// </returns>
		public override string DisplayName
		{
			get
			{
				if (this.TypedObject != null)
					return this.TypedObject.Name + ": " + GetNodeText();

				return "Event: " + GetNodeText();
			}
		}

		/// <summary>
		/// Gets or sets the name of the member that will implement the event.
		/// </summary>
		/// <value>The method name.</value>
		public virtual string MethodName
		{
			get
			{
				string defaultMethodName = (TypedObject as Property).IsComputed ? String.Empty : null;

				string name = XmlUtilities.GetAttribute(this.Rule.Element, ModelConstants.MethodNameAttribute, defaultMethodName);

				if (name == null || name.Trim().Length == 0)
					return this.EventType + "Rule";

				return name;
			}
			set
			{
				if (this.MethodName != value)
					XmlUtilities.SetAttribute(this.Rule.Element, ModelConstants.MethodNameAttribute, value);
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="Method"/> is static.
		/// </summary>
		/// <value>
		/// <c>true</c> if static; otherwise, <c>false</c>.
		/// </value>
		public virtual bool IsStaticMethod
		{
			get
			{
				return XmlUtilities.GetAttribute(this.Rule.Element, "staticMethod", false);
			}
			set
			{
				if (this.IsStaticMethod != value)
					XmlUtilities.SetAttribute(this.Rule.Element, "staticMethod", value.ToString().ToLowerInvariant());
			}
		}
	}
}
#endif
