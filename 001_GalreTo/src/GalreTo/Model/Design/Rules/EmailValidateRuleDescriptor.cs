/*
 * Holds the design-time settings of an email validation rule and moves them between property-grid
 * properties and the XML element of a TypedObjectValidateRule. The constructor targets the runtime
 * EmailValidator, seeds the failure codes from its FailureCode enum, and sets Compiled and a
 * default expression. Read takes each setting from its own attribute, and Write saves only the
 * ones that differ from those defaults or are non-empty. The expression default is fetched the
 * same way in the constructor, Read and Write, so an unchanged expression is never saved.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml;
using System.Drawing.Design;
using System.ComponentModel;
using System.Reflection;

using GalreTo.Runtime.Rules;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Rules;
using GalreTo.Model.Common.Design;
using SytaRa.License;

namespace GalreTo.Model.Design.Rules
{
    /// <summary>
    /// Describes "email validate" rule.
    /// </summary>
    /// <seealso cref="GalreTo.Runtime.Rules.EmailValidator"/>
    [DefaultProperty("Options")]
    public class EmailValidateRuleDescriptor : TypedObjectValidateRuleDescriptor
    {
        /// <summary>
        /// Backing fields; _domains stays null until set, and in Write null and empty are treated
        /// alike.
        /// </summary>
        private string _domains;
        private string _expression;
        private StringValidatorOptions _options;
        private RegexOptions _regexOptions;

        /// <summary>
        /// Initializes a new instance of the <see cref="EmailValidateRuleDescriptor"/> class.
        /// </summary>
        public EmailValidateRuleDescriptor()
        {
            this.RuntimeTypeName = typeof(EmailValidator).AssemblyQualifiedName;
            // Compiled is the default here, in the DefaultValue attribute and in Read, so only
            // other option sets are saved.
            this.RegexOptions = RegexOptions.Compiled;
            // The same Handler value is the Read fallback and the Write comparison, so a fresh
            // descriptor saves no expression attribute.
            this.Expression = Handler.GetValue<string>(2733, Assembly.GetExecutingAssembly());
            this.FailureCodes = ConvertUtilities.Concatenate(System.Enum.GetNames(typeof(EmailValidator.FailureCode)), Handler.GetValue<string>(1048, Assembly.GetExecutingAssembly()));
        }

        protected override string RuleTypeName
        {
            get { return "EmailValidate"; }
        }

        protected override TypedObjectValidationType ValidationType
        {
            get { return TypedObjectValidationType.Email; }
        }

        protected override void Read(TypedObjectValidateRule rule)
        {
            if (rule == null)
                throw new ArgumentNullException(Handler.GetValue<string>(69, Assembly.GetExecutingAssembly()));
            if (rule.Rule == null)
                throw new ArgumentException(null, Handler.GetValue<string>(69, Assembly.GetExecutingAssembly()));

            this.Options = XmlUtilities.GetAttribute((XmlNode)rule.Rule.Element, Handler.GetValue<string>(2353, Assembly.GetExecutingAssembly()), StringValidatorOptions.None);
            this.RegexOptions = XmlUtilities.GetAttribute((XmlNode)rule.Rule.Element, Handler.GetValue<string>(2755, Assembly.GetExecutingAssembly()), RegexOptions.Compiled);
            // Reads with a null default, so an element without the attribute clears any earlier
            // domain list.
            this.ValidDomains = XmlUtilities.GetAttribute((XmlNode)rule.Rule.Element, Handler.GetValue<string>(1244, Assembly.GetExecutingAssembly()), (string)null);
            // A missing attribute restores the constructor's default expression rather than
            // leaving null.
            this.Expression = XmlUtilities.GetAttribute((XmlNode)rule.Rule.Element, Handler.GetValue<string>(3411, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(2733, Assembly.GetExecutingAssembly()));
        }

        protected override void Write(TypedObjectValidateRule rule)
        {
            if (rule == null)
                throw new ArgumentNullException(Handler.GetValue<string>(69, Assembly.GetExecutingAssembly()));
            if (rule.Rule == null)
                throw new ArgumentException(null, Handler.GetValue<string>(69, Assembly.GetExecutingAssembly()));

            // Saved only when not None; the enum name from ToString is the stored text.
            if (this.Options != StringValidatorOptions.None)
                XmlUtilities.SetAttribute((XmlNode)rule.Rule.Element, Handler.GetValue<string>(2353, Assembly.GetExecutingAssembly()), this.Options.ToString());
            // Saved only when not exactly Compiled; for example Compiled with IgnoreCase differs
            // from Compiled alone and is saved as "IgnoreCase, Compiled".
            if (this.RegexOptions != RegexOptions.Compiled)
                XmlUtilities.SetAttribute((XmlNode)rule.Rule.Element, Handler.GetValue<string>(2755, Assembly.GetExecutingAssembly()), this.RegexOptions.ToString());
            // Skipped when null or empty, which matches the rule that an empty list allows every
            // domain.
            if (!string.IsNullOrEmpty(this.ValidDomains))
                XmlUtilities.SetAttribute((XmlNode)rule.Rule.Element, Handler.GetValue<string>(1244, Assembly.GetExecutingAssembly()), this.ValidDomains);
            // An ordinal string comparison, so any edit to the expression, even a change of letter
            // case, causes it to be saved.
            if (this.Expression != Handler.GetValue<string>(2733, Assembly.GetExecutingAssembly()))
                XmlUtilities.SetAttribute((XmlNode)rule.Rule.Element, Handler.GetValue<string>(3411, Assembly.GetExecutingAssembly()), this.Expression);
        }

        /// <summary>
        /// Has no DefaultValue attribute; the domains are kept as one unsplit string.
        /// </summary>
        [ModelLevel(ModelLevel.Design)]
        [DisplayName("Valid Domains")]
        [Description("A comma separated list of domain names. The wildcard character '*' can be used, as in '*.com'.  An empty string means all domains are valid.")]
        [Category("Configuration")]
        public virtual string ValidDomains
        {
            get { return _domains; }
            set { _domains = value; }
        }

        /// <summary>
        /// Gets or sets a regular expression that defines a valid email.
        /// </summary>
        /// <value>
        /// A regular expression that defines a valid email.
        /// </value>
        [DefaultValue("(?<localPart>[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*)@(?<domain>(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)")]
        [ModelLevel(ModelLevel.Design)]
        [Category("Configuration")]
        [Description("A regular expression that defines a valid email.")]
        [DisplayName("Expression")]
        public virtual string Expression
        {
            get { return _expression; }
            set { _expression = value; }
        }

        /// <summary>
        /// None is the default in both Read and Write, so only a non-empty option set reaches the
        /// element.
        /// </summary>
        [DisplayName("Options")]
        [Description("A combination of one or more of the StringValidatorOptions enumeration values that specify how the runtime type will validate strings.")]
        [Category("Configuration")]
        [DefaultValue(StringValidatorOptions.None)]
        [ModelLevel(ModelLevel.Design)]
        public virtual StringValidatorOptions Options
        {
            get { return _options; }
            set { _options = value; }
        }

        /// <summary>
        /// Gets or sets the value used to specify regular expression options.
        /// </summary>
        /// <value>
        /// The value used to specify regular expression options.
        /// </value>
        [ModelLevel(ModelLevel.Design)]
        [Category("Configuration")]
        [Description("Enumerated values to use to set regular expression options.")]
        [DisplayName("Regular Expression Options")]
        [DefaultValue(RegexOptions.Compiled)]
        [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
        public virtual RegexOptions RegexOptions
        {
            // The attribute list above gives this property EnumEditor as its grid editor, so flag
            // combinations are picked in the grid, not typed.
            get { return _regexOptions; }
            set { _regexOptions = value; }
        }
    }
}
