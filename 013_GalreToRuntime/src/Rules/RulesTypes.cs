using System;
using System.Globalization;
using GalreTo.Runtime.Resources;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Rules
{
    /// <summary>
    /// Defines the object that turns a validation failure into a message.
    /// </summary>
    public interface IValueValidationFailureHandler
    {
        /// <summary>
        /// Handles a failure and returns the failure message.
        /// </summary>
        /// <param name="value">The failing value.</param>
        /// <param name="culture">The culture of the message.</param>
        /// <param name="validator">The validator.</param>
        /// <param name="failureCode">The failure code, e.g. "Ns.Customer.Email.MaxLength".</param>
        /// <param name="arguments">The message arguments: the member name, the value, then validator-specific values.</param>
        string Handle(object value, CultureInfo culture, ValueValidator validator, string failureCode, params object[] arguments);
    }

    /// <summary>
    /// Provides the default failure handler: messages come from the runtime resources, keyed by validator type name and failure code.
    /// </summary>
    public class BaseValueValidationFailureHandler : IValueValidationFailureHandler
    {
        private static readonly BaseValueValidationFailureHandler _default = new BaseValueValidationFailureHandler();

        /// <summary>Gets the default handler.</summary>
        public static BaseValueValidationFailureHandler Default
        {
            get { return _default; }
        }

        /// <inheritdoc/>
        public virtual string Handle(object value, CultureInfo culture, ValueValidator validator, string failureCode, params object[] arguments)
        {
            if (validator == null)
                throw new ArgumentNullException("validator");

            return GetMessage(culture, validator, failureCode, arguments);
        }

        /// <summary>
        /// Gets the code under which a failure message is looked up.
        /// </summary>
        public virtual string GetCode(ValueValidator validator, string failureCode)
        {
            return failureCode;
        }

        /// <summary>
        /// Gets the message of a failure. The runtime resource named after the validator type and the last part of the failure code gives the text.
        /// </summary>
        public virtual string GetMessage(CultureInfo culture, ValueValidator validator, string failureCode, object[] arguments)
        {
            if (validator == null)
                throw new ArgumentNullException("validator");

            string code = failureCode;
            if (code != null)
            {
                int pos = code.LastIndexOf('.');
                if (pos >= 0)
                {
                    code = code.Substring(pos + 1);
                }
            }

            string name = validator.GetType().Name + "." + code;
            string text = SR.GetString(culture, name, arguments);
            if (text == null)
            {
                text = SR.GetString(culture, "validatorFailed", failureCode, arguments != null && arguments.Length > 0 ? arguments[0] : null);
            }
            return text;
        }
    }

    /// <summary>
    /// Gives a rule constructor parameter its model attribute name or its default value.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public sealed class RuleParameterAttribute : Attribute
    {
        /// <summary>Initializes a new instance with the name of the model attribute that gives the value.</summary>
        public RuleParameterAttribute(string name)
        {
            Name = name;
        }

        /// <summary>Initializes a new instance with a default value.</summary>
        public RuleParameterAttribute(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        /// <summary>Gets the name of the model attribute.</summary>
        public string Name { get; private set; }

        /// <summary>Gets the default value.</summary>
        public object DefaultValue { get; private set; }
    }

    /// <summary>Defines string validation options.</summary>
    [Flags]
    public enum StringValidatorOptions
    {
        None = 0x0,
        NullDisallowed = 0x1,
        EmptyDisallowed = 0x2,
        EmptyAllowed = 0x4,
        Trim = 0x8,
        ExcludeLeading = 0x10,
        ExcludeTrailing = 0x20,
    }

    /// <summary>Defines comparison validation options.</summary>
    [Flags]
    public enum CompareValidatorOptions
    {
        None = 0x0,
        NullAllowed = 0x1,
        EmptyAllowed = 0x2,
        Trim = 0x4,
        IgnoreCase = 0x8,
    }

    /// <summary>Defines comparison operators.</summary>
    public enum CompareValidatorOperator
    {
        None,
        Equal,
        NotEqual,
        GreaterThan,
        GreaterThanEqual,
        LessThan,
        LessThanEqual,
        DataTypeCheck,
        Between,
        BetweenEqual,
        Range = BetweenEqual,
        Contains,
        StartsWith,
        EndsWith,
    }

    /// <summary>
    /// Represents the base of validators that check a string: null and empty values are handled here by the options, other values by <see cref="ValidateString"/>.
    /// </summary>
    public abstract class SimpleStringValidator : ValueValidator
    {
        /// <summary>Defines the failure codes handled by this class.</summary>
        public enum FailureCode
        {
            /// <summary>Null value.</summary>
            Null,
            /// <summary>Empty string.</summary>
            Empty,
        }

        private StringValidatorOptions _options;

        /// <summary>Initializes a new instance of the <see cref="SimpleStringValidator"/> class.</summary>
        protected SimpleStringValidator(IValueValidationFailureHandler failureHandler, StringValidatorOptions options)
            : base(failureHandler)
        {
            _options = options;
        }

        /// <summary>Gets or sets the options.</summary>
        public StringValidatorOptions Options
        {
            get
            {
                return _options;
            }
            set
            {
                if (value != _options)
                {
                    _options = value;
                    OnPropertyChanged("Options");
                }
            }
        }

        /// <summary>
        /// Builds a failure code from the owner's type name, the member name and the code.
        /// </summary>
        protected virtual string GetFailureCode(object owner, string memberName, Enum code)
        {
            if (owner == null)
            {
                if (string.IsNullOrEmpty(memberName))
                    return code.ToString();

                return memberName + "." + code;
            }

            if (string.IsNullOrEmpty(memberName))
                return owner.GetType().FullName + "." + code;

            return owner.GetType().FullName + "." + memberName + "." + code;
        }

        /// <inheritdoc/>
        public override string Validate(string memberName, object value, CultureInfo culture)
        {
            return Validate(null, memberName, value, culture);
        }

        /// <inheritdoc/>
        public override string Validate(object owner, string memberName, object value, CultureInfo culture)
        {
            string text = value as string;
            if (value != null && text == null)
            {
                text = ConvertUtilities.ChangeType<string>(value, null, culture);
            }

            if (text == null)
            {
                if ((_options & StringValidatorOptions.NullDisallowed) != 0)
                    return FailureHandler.Handle(value, culture, this, GetFailureCode(owner, memberName, FailureCode.Null), memberName, value);

                return null;
            }

            if ((_options & StringValidatorOptions.Trim) != 0)
            {
                text = text.Trim();
            }
            else
            {
                if ((_options & StringValidatorOptions.ExcludeLeading) != 0)
                {
                    text = text.TrimStart();
                }
                if ((_options & StringValidatorOptions.ExcludeTrailing) != 0)
                {
                    text = text.TrimEnd();
                }
            }

            if (text.Length == 0 && (_options & StringValidatorOptions.EmptyDisallowed) != 0)
                return FailureHandler.Handle(value, culture, this, GetFailureCode(owner, memberName, FailureCode.Empty), memberName, value);

            return ValidateString(owner, memberName, text, culture);
        }

        /// <summary>
        /// Validates a non-null string. Returns the failure message, or null when the string is valid.
        /// </summary>
        protected abstract string ValidateString(object owner, string memberName, string value, CultureInfo culture);
    }
}
