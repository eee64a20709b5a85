/*
 * Holds the design-time settings of a compare validation rule and moves them between property-grid
 * properties and the XML element of a TypedObjectValidateRule. The constructor points the rule at
 * the runtime CompareValidator and seeds its failure codes and defaults. Read loads the options,
 * the operator and three typed values from the element, and Write puts back only settings that
 * differ from their defaults or carry a literal. Read and Write share the defaults None and Equal:
 * a default value is not written, and an element without the attribute reads back as that default.
 * IsArray is held on its own in memory but stored on ValueToCompare, so Write copies it across
 * before writing.
 */
using System;
using System.Xml;
using System.Reflection;
using System.ComponentModel;

using GalreTo.Model.Rules;
using GalreTo.Model.Common.Design;
using GalreTo.Runtime.Utilities;
using SytaRa.License;

using CompareValidatorOptions = GalreTo.Runtime.Rules.CompareValidatorOptions;
using CompareValidatorOperator = GalreTo.Runtime.Rules.CompareValidatorOperator;
using CompareValidator = GalreTo.Runtime.Rules.CompareValidator;

namespace GalreTo.Model.Design.Rules
{
    /// <summary>
    /// Describes "compare validate" rule.
    /// </summary>
    /// <seealso cref="GalreTo.Runtime.Rules.CompareValidator"/>
    /// <seealso cref="GalreTo.Runtime.Rules.CompareValidatorOptions"/>
    /// <seealso cref="GalreTo.Runtime.Rules.CompareValidatorOperator"/>
    public class CompareValidateRuleDescriptor : TypedObjectValidateRuleDescriptor
    {
        /// <summary>
        /// Backing fields for the grid properties; the three typed values stay null until Read or a
        /// caller assigns them, and Write skips any that are null.
        /// </summary>
        private CompareValidatorOptions _options;
        private CompareValidatorOperator _operator;
        /// <summary>
        /// Kept apart from ValueToCompare so the grid can edit it even when no value to compare has
        /// been set.
        /// </summary>
        private bool _isArray;
        private ObjectTypeEditor.TypedValue _minimumValue;
        private ObjectTypeEditor.TypedValue _maximumValue;
        private ObjectTypeEditor.TypedValue _valueToCompare;

        /// <summary>
        /// Initializes a new instance of the <see cref="CompareValidateRuleDescriptor"/> class.
        /// </summary>
        public CompareValidateRuleDescriptor()
        {
            // The assembly-qualified name lets the runtime validator type be resolved from a full
            // type name, not just a short one.
            this.RuntimeTypeName = typeof(CompareValidator).AssemblyQualifiedName;
            // The failure codes are the names of every CompareValidator.FailureCode member, joined
            // by ConvertUtilities.Concatenate with the second argument as the joining value.
            this.FailureCodes = ConvertUtilities.Concatenate(System.Enum.GetNames(typeof(CompareValidator.FailureCode)), Handler.GetValue<string>(1048, Assembly.GetExecutingAssembly()));
            // These defaults match the DefaultValue attributes and the fallbacks in Read, so a
            // fresh descriptor writes neither an options nor an operator attribute.
            this.Options = CompareValidatorOptions.None;
            this.Operator = CompareValidatorOperator.Equal;
            this.IsArray = false;
        }

        protected override string RuleTypeName
        {
            get { return "CompareValidate"; }
        }

        protected override TypedObjectValidationType ValidationType
        {
            get { return TypedObjectValidationType.Compare; }
        }

        /// <summary>
        /// Throws ArgumentNullException for a null rule and ArgumentException when it carries no
        /// inner Rule, before the element is touched.
        /// </summary>
        protected override void Read(TypedObjectValidateRule rule)
        {
            if (rule == null)
                throw new ArgumentNullException(Handler.GetValue<string>(69, Assembly.GetExecutingAssembly()));
            if (rule.Rule == null)
                throw new ArgumentException(null, Handler.GetValue<string>(69, Assembly.GetExecutingAssembly()));

            // When an attribute is absent, the value falls back to None or Equal, the same
            // defaults that Write leaves out.
            this.Options = XmlUtilities.GetAttribute((XmlNode)rule.Rule.Element, Handler.GetValue<string>(2353, Assembly.GetExecutingAssembly()), CompareValidatorOptions.None);
            this.Operator = XmlUtilities.GetAttribute((XmlNode)rule.Rule.Element, Handler.GetValue<string>(1625, Assembly.GetExecutingAssembly()), CompareValidatorOperator.Equal);
            // Each bound and the value to compare is read from its own attribute by
            // TypedValue.Read, so the three never share storage.
            this.MinimumValue = ObjectTypeEditor.TypedValue.Read(rule.Rule.Element, Handler.GetValue<string>(1921, Assembly.GetExecutingAssembly()));
            this.MaximumValue = ObjectTypeEditor.TypedValue.Read(rule.Rule.Element, Handler.GetValue<string>(1516, Assembly.GetExecutingAssembly()));
            this.ValueToCompare = ObjectTypeEditor.TypedValue.Read(rule.Rule.Element, Handler.GetValue<string>(2724, Assembly.GetExecutingAssembly()));
            // The array flag is stored as the value to compare's own array attribute.
            this.IsArray = this.ValueToCompare.IsArray;
        }

        /// <summary>
        /// Makes the same argument checks as Read, then adds attributes to the existing element; it
        /// sets attributes only and never removes them.
        /// </summary>
        protected override void Write(TypedObjectValidateRule rule)
        {
            if (rule == null)
                throw new ArgumentNullException(Handler.GetValue<string>(69, Assembly.GetExecutingAssembly()));
            if (rule.Rule == null)
                throw new ArgumentException(null, Handler.GetValue<string>(69, Assembly.GetExecutingAssembly()));

            // Options is written only when it differs from None, and Operator only when it differs
            // from Equal, using the enum names from ToString.
            if (this.Options != CompareValidatorOptions.None)
                XmlUtilities.SetAttribute((XmlNode)rule.Rule.Element, Handler.GetValue<string>(2353, Assembly.GetExecutingAssembly()), this.Options.ToString());
            if (this.Operator != CompareValidatorOperator.Equal)
                XmlUtilities.SetAttribute((XmlNode)rule.Rule.Element, Handler.GetValue<string>(1625, Assembly.GetExecutingAssembly()), this.Operator.ToString());
            // A null typed value, or one read without a literal, writes nothing, so clearing a
            // bound removes it from the saved element.
            if (this.MinimumValue != null && this.MinimumValue.Literal != null)
                this.MinimumValue.Write(rule.Rule.Element, Handler.GetValue<string>(1921, Assembly.GetExecutingAssembly()));
            if (this.MaximumValue != null && this.MaximumValue.Literal != null)
                this.MaximumValue.Write(rule.Rule.Element, Handler.GetValue<string>(1516, Assembly.GetExecutingAssembly()));
            // The array flag describes the literal value to compare, so it is written with that
            // value, as the array attribute the producer reads for it.
            if (this.ValueToCompare != null)
                this.ValueToCompare.IsArray = this.IsArray;
            // A value to compare with no literal is skipped, even though its IsArray has just been
            // updated.
            if (this.ValueToCompare != null && this.ValueToCompare.Literal != null)
                this.ValueToCompare.Write(rule.Rule.Element, Handler.GetValue<string>(2724, Assembly.GetExecutingAssembly()));
        }

        /// <summary>
        /// The attributes drive the property grid: Category groups the entries, and DefaultValue
        /// marks the value that Write leaves out of the element.
        /// </summary>
        [Category("Configuration")]
        [ModelLevel(ModelLevel.Design)]
        [DisplayName("Options")]
        [DefaultValue(CompareValidatorOptions.None)]
        [Description("A combination of one or more of the CompareValidatorOptions enumeration values that specify how the runtime type will validate objects.")]
        public virtual CompareValidatorOptions Options
        {
            get { return _options; }
            set { _options = value; }
        }

        /// <summary>
        /// Equal is the default both here and in Read, so an unset operator never appears in the
        /// saved element.
        /// </summary>
        [Category("Configuration")]
        [ModelLevel(ModelLevel.Design)]
        [DisplayName("Operator")]
        [DefaultValue(CompareValidatorOperator.Equal)]
        [Description("The comparison operation to perform.")]
        public virtual CompareValidatorOperator Operator
        {
            get { return _operator; }
            set { _operator = value; }
        }

        /// <summary>
        /// True means the literal is a comma-separated list; the value is saved as ValueToCompare's
        /// array attribute, not as an attribute of its own.
        /// </summary>
        [Category("Configuration")]
        [ModelLevel(ModelLevel.Design)]
        [DisplayName("Is Array")]
        [DefaultValue(false)]
        [Description("Determines if the literal value represents an array (a comma separated list of value).")]
        public virtual bool IsArray
        {
            get { return _isArray; }
            set { _isArray = value; }
        }

        /// <summary>
        /// Has no DefaultValue attribute; null and literal-less values are both left out of the
        /// saved element.
        /// </summary>
        [Category("Configuration")]
        [ModelLevel(ModelLevel.Design)]
        [DisplayName("Minimum Value")]
        [Description("The minimum object value. Only used for binary operations.")]
        public virtual ObjectTypeEditor.TypedValue MinimumValue
        {
            get { return _minimumValue; }
            set { _minimumValue = value; }
        }

        /// <summary>
        /// Written under its own attribute name, separate from MinimumValue; the same null and
        /// literal checks apply in Write.
        /// </summary>
        [Category("Configuration")]
        [ModelLevel(ModelLevel.Design)]
        [DisplayName("Maximum Value")]
        [Description("The maximum object value. Only used for binary operations.")]
        public virtual ObjectTypeEditor.TypedValue MaximumValue
        {
            get { return _maximumValue; }
            set { _maximumValue = value; }
        }

        [Category("Configuration")]
        [ModelLevel(ModelLevel.Design)]
        [DisplayName("Value To Compare")]
        [Description("The maximum object value. Only used for unary operations.")]
        public virtual ObjectTypeEditor.TypedValue ValueToCompare
        {
            get { return _valueToCompare; }
            set { _valueToCompare = value; }
        }
    }
}
