using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace GalreTo.Runtime.Rules
{
    /// <summary>Represents an e-mail address validator.</summary>
    public class EmailValidator : SimpleStringValidator
    {
        private static readonly Regex _address = new Regex(@"^[^@\s""<>()\[\],;:]+@[^@\s""<>()\[\],;:]+\.[^@\s""<>()\[\],;:.]+$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

        /// <summary>Defines the specific <see cref="EmailValidator"/> failure codes.</summary>
        public enum FailureCode
        {
            /// <summary>Null value failure.</summary>
            Null,
            /// <summary>Empty string failure.</summary>
            Empty,
            /// <summary>The text is not an e-mail address.</summary>
            Failed,
        }

        /// <summary>Initializes a new instance of the <see cref="EmailValidator"/> class.</summary>
        public EmailValidator(IValueValidationFailureHandler failureHandler, StringValidatorOptions options)
            : base(failureHandler, options)
        {
        }

        /// <summary>Checks that a non-empty text has the form "name@domain.tld".</summary>
        protected override string ValidateString(object owner, string memberName, string value, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(value) || _address.IsMatch(value))
                return null;

            return FailureHandler.Handle(value, culture, this, GetFailureCode(owner, memberName, FailureCode.Failed), memberName, value);
        }
    }
}
