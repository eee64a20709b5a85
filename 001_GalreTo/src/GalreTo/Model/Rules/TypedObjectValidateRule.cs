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
using GalreTo.Model.Design;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;

using GalreTo.Runtime.Utilities;
using System.Xml.Serialization;
using GalreTo.Model.Code;
using GalreTo.Runtime.Rules;

namespace GalreTo.Model.Rules
{
	/// <summary>
	/// Defines a rule for data validation.
	/// </summary>
	public class TypedObjectValidateRule : TypedObjectRule
	{
		/// <summary>
		/// The default name format used by the generator for validate rule messages.
		/// </summary>
		public const string DefaultValidateRuleMessageNameFormat = @"{0}.{1}Validator.{2}.{3}";

		/// <summary>
		/// Initializes a new instance of the <see cref="TypedObjectValidateRule"/> class with the specified <see cref="ITypedObject"/>.
		/// </summary>
		/// <param name="rule">Parent rule.</param>
		/// <param name="typedObject">Object (must be either an <see cref="Entity"/> or a <see cref="Property"/>).</param>
		public TypedObjectValidateRule(Rule rule, ITypedObject typedObject)
			: base(rule, typedObject)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TypedObjectValidateRule"/> class.
		/// </summary>
		/// <param name="rule">Parent rule.</param>
		/// <param name="project">Project.</param>
		public TypedObjectValidateRule(Rule rule, Project project)
			: base(rule, project)
		{
			ValidationType = TypedObjectValidationType.Custom;
		}

		/// <summary>
		/// When overridden, gets the text of the node.
		/// </summary>
		/// <returns>
		/// The text of the node.
		/// </returns>
		protected override string GetNodeText()
		{
			if (ValidationType == TypedObjectValidationType.Custom && !String.IsNullOrEmpty(base.RuntimeTypeName))
				return ValidationType + " [" + base.RuntimeTypeName + "]";

			return ValidationType + " (predefined)";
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
				if (TypedObject != null)
				{
					if (TypedObject.Name.EndsWith(ValidationType.ToString()))
						return TypedObject.Name.Substring(0, TypedObject.Name.Length - ValidationType.ToString().Length) + ": " + ValidationType + " (predefined)";

					return TypedObject.Name + ": " + GetNodeText();
				}

				return GetNodeText();
			}
		}

		#region validationType

		/// <summary>
		/// Gets or sets the type of the validation.
		/// </summary>
		/// <value>The type of the validation.</value>
		[Category("Model")]
		[Description("Determines the type of validation.")]
		[DefaultValue(TypedObjectValidationType.Undefined)]
		[DisplayName("Validation Type")]
		[ModelLevel(ModelLevel.Referenced)]
		public virtual TypedObjectValidationType ValidationType
		{
			get
			{
				return XmlUtilities.GetAttribute<TypedObjectValidationType>(this.Rule.Element, "validationType", TypedObjectValidationType.Undefined);
			}
			set
			{
				if (TypedObject == null && value != TypedObjectValidationType.Custom)
					return;

				if (value != ValidationType)
					XmlUtilities.SetAttribute(this.Rule.Element, "validationType", value.ToString());
			}
		}

		#endregion validationType

		#region failureHandlerTypeName

		/// <summary>
		/// Gets or sets the name of the type that will handle validation errors.
		/// </summary>
		/// <value>The name of the failure handler type.</value>
		[Category("Model")]
		[Description("Defines the CLR type name of the class that will handle validation errors. If unspecified, CodeFluent will provide one.")]
		[DefaultValue(null)]
		[DisplayName("Failure Handler Type Name")]
		[ModelLevel(ModelLevel.Referenced)]
		public virtual string FailureHandlerTypeName
		{
			get
			{
				string defaultValue = null;

				if (this.Rule != null && this.Rule.Project != null)
					defaultValue = this.Rule.Project.DefaultValidationFailureHandlerTypeName;

				return XmlUtilities.GetAttribute<string>(this.Rule.Element, "failureHandlerTypeName", defaultValue);
			}
			set
			{
				if (this.FailureHandlerTypeName != value)
					XmlUtilities.SetAttribute(this.Rule.Element, "failureHandlerTypeName", value);
			}
		}

		#endregion failureHandlerTypeName

		#region runtimeVisibility

		/// <summary>
		/// Gets or sets the visibility of the method at runtime.
		/// </summary>
		/// <value>The method runtime visibility.</value>
		[Category("Model")]
		[Description("Determines the visibility of the member that will implement the rule at runtime.")]
		[DefaultValue(MemberVisibility.Protected)]
		[DisplayName("Runtime Visibility")]
		[ModelLevel(ModelLevel.Referenced)]
		public virtual MemberVisibility RuntimeVisibility
		{
			get
			{
				return XmlUtilities.GetAttribute<MemberVisibility>(this.Rule.Element, "runtimeVisibility", MemberVisibility.Protected);
			}
			set
			{
				if (RuntimeVisibility != value)
					XmlUtilities.SetAttribute(this.Rule.Element, "runtimeVisibility", value.ToString());
			}
		}

		#endregion runtimeVisibility

		internal protected override void OnMessageLoaded(Message message)
		{
			if (TypedObject == null)
				return;

			string name = TypedObject.Name;

			Property property = TypedObject as Property;

			if (property != null)
			{
				name = property.Entity.ClrFullTypeName + "." + name;
			}
			else
			{
				ViewProperty viewProperty = TypedObject as ViewProperty;

				if (viewProperty != null)
				{
					name = viewProperty.View.Entity.ClrFullTypeName + ".Views." + viewProperty.View.Name + "." + name;
				}
				else
				{
					MethodParameter methodParameter = TypedObject as MethodParameter;

					if (methodParameter != null)
					{
						name = methodParameter.Method.Entity.ClrFullTypeName + ".Methods." + methodParameter.Method.Name + "." + name;
					}
				}
			}

			string format;

			if (this.Rule.Project != null)
				format = ConvertUtilities.Nullify(this.Rule.Project.ValidateRuleMessageNameFormat, true);
			else
				format = DefaultValidateRuleMessageNameFormat;

			if (format == null)
				format = TypedObjectValidateRule.DefaultValidateRuleMessageNameFormat;

			if (this.Rule.Project != null)
				this.Rule.Project.AllMessages.Remove(message);

			message.Name = String.Format(format, this.Rule.Project.DefaultNamespace, ValidationType, name, message.EditorName, message, TypedObject, this.Rule, this);

			if (this.Rule.Project != null && this.Rule.Project.AllMessages[message.Key] == null)
				this.Rule.Project.AllMessages.Add(message);
		}

		protected override string NoThrowRuntimeTypeName
		{
			get
			{
				if (!String.IsNullOrEmpty(base.NoThrowRuntimeTypeName))
					return base.NoThrowRuntimeTypeName;

				if (ValidationType == TypedObjectValidationType.Object && !TypedObject.IsSet && !TypedObject.IsEntity)
					return null;

				if (ValidationType == TypedObjectValidationType.Custom)
					return null;

				return typeof(ValueValidator).Namespace + "." + ValidationType + "Validator";
			}
		}

		/// <summary>
		/// Gets or sets the type of the runtime.
		/// </summary>
		/// <value>The type of the runtime.</value>
		public override string RuntimeTypeName
		{
			get
			{
				if (!String.IsNullOrEmpty(base.RuntimeTypeName))
					return base.RuntimeTypeName;

				if (ValidationType == TypedObjectValidationType.Object && !TypedObject.IsSet && !TypedObject.IsEntity)
				{
					Project.Throw(this.Rule.Project, new CodeFluentException(this.Rule, MessageFormatter.Format("Validator for non-entity object '{0}' is not supported. Consider defining a custom validator using runtimeTypeName attribute.\r\n\r\n{1}", TypedObject.Name, this.Rule.Element.CloneNode(false).OuterXml)));
				}

				if (ValidationType == TypedObjectValidationType.Custom)
				{
					Project.Throw(this.Rule.Project, new CodeFluentException(this.Rule, MessageFormatter.Format("Custom validation type should define a custom validator using runtimeTypeName attribute.\r\n\r\n{0}", this.Rule.Element.CloneNode(false).OuterXml)));
					return null;
				}

				return typeof(ValueValidator).Namespace + "." + ValidationType + "Validator";
			}
			set
			{
				base.RuntimeTypeName = value;
			}
		}
	}
}
#endif
