/*
 * Describes a URL validation rule for design-time editing and stores its settings as attributes on
 * the rule's XML element. The constructor points the runtime type at UrlValidator and lists that
 * validator's failure codes. Read loads each setting from an attribute, falling back to Absolute
 * and None when kind or options is missing. Write stores only values that differ from those
 * defaults or are non-empty, and removes the attribute otherwise. The base class handles the
 * shared handler name, visibility and messages around these two overrides.
 */
using System;
using GalreTo.Runtime.Rules;
using GalreTo.Model.Rules;
using System.ComponentModel;
using GalreTo.Model.Common.Design;
using System.Configuration;

#region

using GalreTo.Runtime.Utilities;
using System.Xml;

#endregion
namespace GalreTo.Model.Design.Rules
{
    /// <summary>
    /// Makes Options the property a property grid selects first for this descriptor.
    /// </summary>
    [DefaultProperty("Options")]
    public class UrlValidateRuleDescriptor : TypedObjectValidateRuleDescriptor
    {
        public UrlValidateRuleDescriptor()
		{
            this.RuntimeTypeName = typeof(UrlValidator).AssemblyQualifiedName;
			// The backing field would otherwise start at the enum's zero value,
			// RelativeOrAbsolute, so it is set here to match the Absolute default that Read and
			// Write assume.
			this.Kind = System.UriKind.Absolute;
			// Joins every FailureCode name with commas, so codes named A and B give "A,B"; failure
			// message names are expected to match these.
			this.FailureCodes = ConvertUtilities.Concatenate(System.Enum.GetNames(typeof(UrlValidator.FailureCode)), ",");
		}

		private System.UriKind uriKind;
		[Category("Configuration"), ModelLevel(ModelLevel.Runtime), DisplayName("Kind"), Description("The url kind."), DefaultValue(System.UriKind.Absolute)]
		public virtual System.UriKind Kind
		{
			get
			{
				return this.uriKind;
			}
			set
			{
				this.uriKind = value;
			}
		}

		/// <summary>
		/// The zero value of this enum is None, which is also the declared default, so the
		/// constructor does not need to assign it.
		/// </summary>
		private StringValidatorOptions options;
		[Category("Configuration"), ModelLevel(ModelLevel.Runtime), DisplayName("Options"), Description("A combination of one or more of the StringValidatorOptions enumeration values that specify how the runtime type will validate strings."), DefaultValue(StringValidatorOptions.None)]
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

		/// <summary>
		/// Stored as the raw comma-separated text; nothing in this descriptor splits or checks the
		/// entries.
		/// </summary>
		private string validSchemes;
		[Category("Configuration"), ModelLevel(ModelLevel.Runtime), DisplayName("Valid Schemes"), Description("A comma separated list of scheme strings. 'http' or 'ftp' are example of such strings.  An empty string means all schemes are valid.")]
		public virtual string ValidSchemes
		{
			get
			{
				return this.validSchemes;
			}
			set
			{
				this.validSchemes = value;
			}
		}

		private string validPorts;
		[Category("Configuration"), ModelLevel(ModelLevel.Runtime), DisplayName("Valid Ports"), Description("A comma separated list of port numbers. A port number is a string such as 80 (default port for http) or 443 (default port for https). An empty string means all ports are valid.")]
		public virtual string ValidPorts
		{
			get
			{
				return this.validPorts;
			}
			set
			{
				this.validPorts = value;
			}
		}

		private string validHostNames;
		[Category("Configuration"), ModelLevel(ModelLevel.Runtime), DisplayName("Valid Host Names"), Description("A comma separated list of host names. An empty string means all host names are valid.")]
		public virtual string ValidHostNames
		{
			get
			{
				return this.validHostNames;
			}
			set
			{
				this.validHostNames = value;
			}
		}

		private string validHostNameTypes;
		[Category("Configuration"), ModelLevel(ModelLevel.Runtime), DisplayName("Valid Host Name Types"), Description("A comma separated list of host name types. A host name type is one of the values from the System.UriHostNameType enumeration. An empty string means all host name types are valid.")]
		public virtual string ValidHostNameTypes
		{
			get
			{
				return this.validHostNameTypes;
			}
			set
			{
				this.validHostNameTypes = value;
			}
		}

		protected override string RuleTypeName
		{
			get
			{
				return "UrlValidate";
			}
		}

		/// <summary>
		/// Ties this descriptor to the Url validation type.
		/// </summary>
		protected override TypedObjectValidationType ValidationType
        {
            get
            {
                return TypedObjectValidationType.Url;
            }
        }

        protected override void Read(TypedObjectValidateRule rule)
        {
            if(rule == null)
                throw new ArgumentNullException("rule");

            // Missing kind and options attributes fall back to Absolute and None, the same values
            // Write leaves out, so a default survives a write and read unchanged.
            this.Kind = XmlUtilities.GetAttribute<UriKind>(rule.Rule.Element, "kind", UriKind.Absolute);
            this.Options = XmlUtilities.GetAttribute<StringValidatorOptions>(rule.Rule.Element, "options", StringValidatorOptions.None);
            // The four lists are read as plain strings under the same attribute names that Write
            // uses.
            this.ValidSchemes = XmlUtilities.GetAttribute(rule.Rule.Element, "validSchemes");
            this.ValidPorts = XmlUtilities.GetAttribute(rule.Rule.Element, "validPorts");
            this.ValidHostNames = XmlUtilities.GetAttribute(rule.Rule.Element, "validHostNames");
            this.ValidHostNameTypes = XmlUtilities.GetAttribute(rule.Rule.Element, "validHostNameTypes");
        }

        protected override void Write(TypedObjectValidateRule rule)
        {
            if (rule == null)
                throw new ArgumentNullException("rule");
            // Write edits the underlying element directly, so a wrapper without a Rule is rejected
            // before any attribute changes.
            if(rule.Rule == null)
                throw new ArgumentException(null, "rule");

            // Only non-default values are written; resetting a value to its default removes any
            // attribute already present on the element.
            if (this.Kind != System.UriKind.Absolute)
                XmlUtilities.SetAttribute(rule.Rule.Element, "kind", this.Kind.ToString());
            else
                rule.Rule.Element.RemoveAttribute("kind");
            // Options is stored as its enum name text and read back through the generic attribute
            // reader in Read.
            if (this.Options != StringValidatorOptions.None)
                XmlUtilities.SetAttribute(rule.Rule.Element, "options", this.Options.ToString());
            else
                rule.Rule.Element.RemoveAttribute("options");
            // An empty list means "all allowed", so nothing is written for it; for example an
            // empty ValidPorts after "80,443" removes the old "80,443" attribute.
            if (!string.IsNullOrEmpty(this.ValidSchemes))
                XmlUtilities.SetAttribute(rule.Rule.Element, "validSchemes", this.ValidSchemes);
            else
                rule.Rule.Element.RemoveAttribute("validSchemes");
            if (!string.IsNullOrEmpty(this.ValidPorts))
                XmlUtilities.SetAttribute(rule.Rule.Element, "validPorts", this.ValidPorts);
            else
                rule.Rule.Element.RemoveAttribute("validPorts");
            if (!string.IsNullOrEmpty(this.ValidHostNames))
                XmlUtilities.SetAttribute(rule.Rule.Element, "validHostNames", this.ValidHostNames);
            else
                rule.Rule.Element.RemoveAttribute("validHostNames");
            if (!string.IsNullOrEmpty(this.ValidHostNameTypes))
                XmlUtilities.SetAttribute(rule.Rule.Element, "validHostNameTypes", this.ValidHostNameTypes);
            else
                rule.Rule.Element.RemoveAttribute("validHostNameTypes");
        }
    }
}
