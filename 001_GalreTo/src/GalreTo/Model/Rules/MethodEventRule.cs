#region Imported Types

using GalreTo.Runtime.Utilities;
using GalreTo.Model.Code;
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
	public class MethodEventRule : MethodRule
	{
		#region Public Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="MethodEventRule"/> class.
        /// </summary>
        /// <param name="rule">The model rule.</param>
        /// <param name="method">The model method.</param>
        public MethodEventRule(Rule rule, Method method)
            : base(rule, method)
        {
        }
		/// <summary>
		/// Gets or sets the kind of event.
		/// </summary>
		/// <value>The kind of event.</value>
		public MethodEventType EventType
		{
			get
			{
                return XmlUtilities.GetAttribute(this.Rule.Element, "eventType", MethodEventType.Undefined);
			}
			set
			{
				if (EventType != value)
				{
					XmlUtilities.SetAttribute(this.Rule.Element, Handler.GetValue<string>(746, Assembly.GetExecutingAssembly()), value.ToString());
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
				string value = XmlUtilities.GetAttribute(this.Rule.Element, Handler.GetValue<string>(1800, Assembly.GetExecutingAssembly()), (string)null);
				// A blank or whitespace-only name is treated as absent and replaced by the event
				// type plus a fixed suffix.
				if (value == null || value.Trim().Length == 0)
				{
					return EventType + Handler.GetValue<string>(227, Assembly.GetExecutingAssembly());
				}
				return value;
			}
			set
			{
				// Comparison uses the defaulted getter, so setting the name to the default text
				// does not write it.
				if (MethodName != value)
				{
					XmlUtilities.SetAttribute(this.Rule.Element, Handler.GetValue<string>(1800, Assembly.GetExecutingAssembly()), value);
				}
			}
		}

		/// <summary>
		/// Gets a string that describes this rule.
		/// </summary>
		public override string DisplayName
		{
			get
			{
                return "Method" + GetNodeText();
			}
		}

		/// <summary>
		/// Gets the node text.
		/// </summary>
		/// <returns>The node text.</returns>
		protected override string GetNodeText()
		{
			return EventType.ToString();
		}

		#endregion
	}
}
