#if Product
using System;
using System.Collections.Generic;
using System.ComponentModel;

#if !Silverlight
using System.Windows.Forms;
#else
using System.Windows.Controls;
#endif

using GalreTo.Model.Common;
using System.Drawing.Design;

using System.Xml.Serialization;
using System.Collections;
using GalreTo.Model.Design;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;

using GalreTo.Runtime.Utilities;
using System.Xml.Schema;
using System.Transactions;
using GalreTo.Model.Security;

namespace GalreTo.Model.Rules
{
	/// <summary>
	/// Defines an interface to generate.
	/// </summary>
	public class SetImplementsRule : BaseRule
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SetImplementsRule"/> class.
		/// </summary>
		/// <param name="rule">Parent rule.</param>
		/// <param name="entity">Entity.</param>
		public SetImplementsRule(Rule rule, Entity entity)
			: base(rule)
		{
			if (entity == null)
				throw new ArgumentNullException("entity");
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SetImplementsRule"/> class.
		/// </summary>
		/// <param name="rule">Parent rule.</param>
		/// <param name="project">Project.</param>
		public SetImplementsRule(Rule rule, Project project)
			: base(rule)
		{
			if (project == null)
				throw new ArgumentNullException("project");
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
				if (String.IsNullOrEmpty(this.InterfaceClrFullTypeName))
					return "Implements Interface (empty)";

				return "Implements " + this.InterfaceClrFullTypeName + "]";
			}
		}

		/// <summary>
		/// Gets or sets the interface <see cref="Type"/> (i.e. <see cref="Type.FullName"/>) that will be generated.
		/// </summary>
		/// <value>The type of the interface.</value>
		public string InterfaceClrFullTypeName
		{
			get
			{
				string typeName = XmlUtilities.GetAttribute<string>(this.Rule.Element, "interfaceClrFullTypeName", null);

				if (typeName == null)
				{
					Project.Throw(this.Rule.Project, new CodeFluentException(this.Rule, ModelMessages.Format(NodeMessages.AttributeMissing, "interfaceClrFullTypeName", this.Rule.Element.CloneNode(false).OuterXml)));
					return null;
				}

				if (this.Rule.Project != null)
					return String.Format(this.Rule.Project.Culture, typeName, this.Rule.Project.DefaultNamespace);

				return typeName;
			}
			set
			{
				if (XmlUtilities.GetAttribute<string>(this.Rule.Element, "interfaceClrFullTypeName", null) != value)
					XmlUtilities.SetAttribute(this.Rule.Element, "interfaceClrFullTypeName", value);
			}
		}

		#region IVersionable Members

		/// <summary>
		/// Produces result for a <see cref="IVersionable"/> according to it's version number and saves it to a specified file.
		/// </summary>
		/// <param name="context">Dictionary of contextual objects. Cannot be null.</param>
		public override void Produce(IDictionary<string, object> context)
		{
		}

		#endregion
	}
}
#endif
