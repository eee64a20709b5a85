using System;
using System.ComponentModel;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Rules;
using GalreTo.Runtime.Rules;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Design.Rules
{
	/// <summary>
	/// The property descriptor class for the TypedObjectValidateRule.
	/// </summary>
	[DefaultProperty("Options")]
	public class StringValidateRuleDescriptor : TypedObjectValidateRuleDescriptor
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="StringValidateRuleDescriptor"/> class.
		/// </summary>
		public StringValidateRuleDescriptor()
		{
			// must not be localized
			this.RuntimeTypeName = typeof(StringValidator).AssemblyQualifiedName;
			// -1 and int.MaxValue are the "no limit" sentinels that Write leaves out of the
			// element.
			this.MinLength = -1;
			this.MaxLength = int.MaxValue;
			this.Options = default(StringValidatorOptions);
			// The listed failure codes are every StringValidator.FailureCode name, comma separated
			// as the other validate rule descriptors list theirs.
			this.FailureCodes = ConvertUtilities.Concatenate(Enum.GetNames(typeof(StringValidator.FailureCode)), ",");
		}

		#endregion

		#region Base class overrides

		/// <summary>
		/// Gets the rule type name.
		/// </summary>
		protected override string RuleTypeName
		{
			get
			{
				return "StringValidate";
			}
		}

		/// <summary>
		/// Gets the validation type.
		/// </summary>
		protected override TypedObjectValidationType ValidationType
		{
			get
			{
				return TypedObjectValidationType.String;
			}
		}

		/// <summary>
		/// Applies changes made on the property descriptor to the rule.
		/// </summary>
		/// <param name="rule">The rule.</param>
		protected override void Read(TypedObjectValidateRule rule)
		{
			// Both the wrapper and its inner rule must be present, because every attribute read
			// goes through rule.Rule.Element.
			if (rule == null)
				// must not be localized
				throw new System.ArgumentNullException("rule");
			if (rule.Rule == null)
				// must not be localized
				throw new System.ArgumentException(null, "rule");

			// Missing attributes fall back to the same sentinels the constructor sets, so an
			// absent limit reads back as "no limit".
			this.MinLength = XmlUtilities.GetAttribute(rule.Rule.Element, "minLength", -1);
			this.MaxLength = XmlUtilities.GetAttribute(rule.Rule.Element, "maxLength", int.MaxValue);
			this.Options = XmlUtilities.GetAttribute(rule.Rule.Element, "options", default(StringValidatorOptions));
			this.InvalidCharacters = XmlUtilities.GetAttribute<string>(rule.Rule.Element, "invalidChars", null);
		}

		/// <summary>
		/// Applies changes made on the rule to the property descriptor.
		/// </summary>
		/// <param name="rule">The rule.</param>
		protected override void Write(TypedObjectValidateRule rule)
		{
			if (rule == null)
				// must not be localized
				throw new System.ArgumentNullException("rule");
			if (rule.Rule == null)
				// must not be localized
				throw new System.ArgumentException(null, "rule");
			// Values equal to their defaults are not written, which keeps the element minimal. An
			// attribute already on the element is removed when its value returns to the default.
			if (this.MinLength != -1)
				XmlUtilities.SetAttribute(rule.Rule.Element, "minLength", this.MinLength.ToString());
			else
				rule.Rule.Element.RemoveAttribute("minLength");
			if (this.MaxLength != int.MaxValue)
				XmlUtilities.SetAttribute(rule.Rule.Element, "maxLength", this.MaxLength.ToString());
			else
				rule.Rule.Element.RemoveAttribute("maxLength");
			if (this.Options != default(StringValidatorOptions))
				XmlUtilities.SetAttribute(rule.Rule.Element, "options", this.Options.ToString());
			else
				rule.Rule.Element.RemoveAttribute("options");
			// Both null and an empty string mean no characters are banned, so neither is written.
			if (!string.IsNullOrEmpty(this.InvalidCharacters))
				XmlUtilities.SetAttribute(rule.Rule.Element, "invalidChars", this.InvalidCharacters);
			else
				rule.Rule.Element.RemoveAttribute("invalidChars");
		}

		#endregion

		#region MinLength

		private int lenmin;

		/// <summary>
		/// Gets or sets the minimum string length.
		/// </summary>
		/// <value>The minimum string length.</value>
		[Description("The minimum string length.")]
		[DefaultValue(-1)]
		[Category("Configuration")]
		[ModelLevel(ModelLevel.Integrated)]
		[DisplayName("Minimum Length")]
		public virtual int MinLength
		{
			get
			{
				return this.lenmin;
			}
			set
			{
				this.lenmin = value;
			}
		}

		#endregion

		#region MaxLength

		private int lenmax;

		/// <summary>
		/// Gets or sets the maximum string length.
		/// </summary>
		/// <value>The maximum string length.</value>
		[Description("The maximum string length.")]
		[DisplayName("Maximum Length")]
		[DefaultValue(int.MaxValue)]
		[Category("Configuration")]
		[ModelLevel(ModelLevel.Integrated)]
		public virtual int MaxLength
		{
			get
			{
				return this.lenmax;
			}
			set
			{
				this.lenmax = value;
			}
		}

		#endregion

		#region Options

		private StringValidatorOptions options;

		/// <summary>
		/// Gets or sets the options that will apply on the string being validated.
		/// </summary>
		/// <value>The options that will apply on the string being validated.</value>
		[DisplayName("Options")]
		[Description("A combination of one or more of the StringValidatorOptions enumeration values that specify how the runtime type will validate strings.")]
		[DefaultValue(default(StringValidatorOptions))]
		[Category("Configuration")]
		[ModelLevel(ModelLevel.Integrated)]
		public virtual StringValidatorOptions Options
		{
			get
			{
				return this.options;
			}
			set
			{
				this.options = value;
			}
		}

		#endregion

		#region InvalidCharacters

		private string invalidCharacters;

		/// <summary>
		/// A string that defines characters not allowed in the validated string. An empty string means all characters are valid.
		/// </summary>
		[Description("A string that defines characters not allowed in the validated string. An empty string means all characters are valid.")]
		[Category("Configuration")]
		[ModelLevel(ModelLevel.Integrated)]
		[DisplayName("Invalid characters")]
		public virtual string InvalidCharacters
		{
			get
			{
				return this.invalidCharacters;
			}
			set
			{
				this.invalidCharacters = value;
			}
		}
        #endregion
	}
}
