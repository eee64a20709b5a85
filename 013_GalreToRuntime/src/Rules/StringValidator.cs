using System;
using System.Collections.Generic;
using System.Globalization;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Rules {
    /// <summary>Represents a generic string validator.</summary>
    public class StringValidator : ValueValidator {
        /// <summary>Defines the specific <see cref="StringValidator"/> failure codes.</summary>
        public enum FailureCode {
            /// <summary>
            /// Null.
            /// </summary>
            Null,
            /// <summary>
            /// Empty.
            /// </summary>
            Empty,
            /// <summary>
            /// Minimum length failure.
            /// </summary>
            MinLength,
            /// <summary>
            /// Maximum length failure.
            /// </summary>
            MaxLength,
            /// <summary>
            /// Invalid characters.
            /// </summary>
            InvalidCharacters
        }

        private int _minLength;
        private int _maxLength;
        private StringValidatorOptions _options;
        private string _invalidCharacters;

        /// <summary>
        /// Initializes a new instance of the <see cref="StringValidator"/> class.
        /// </summary>
        /// <param name="failureHandler">The failure handler.</param>
        /// <param name="minLength">The minimum length.</param>
        /// <param name="maxLength">The maximum length.</param>
        /// <param name="invalidCharacters">The invalid characters.</param>
        /// <param name="options">The options.</param>
        public StringValidator(IValueValidationFailureHandler failureHandler, [RuleParameter(-1)] int minLength, [RuleParameter(2147483647)] int maxLength, string invalidCharacters, StringValidatorOptions options)
            : base(failureHandler) {
            _minLength = minLength;
            _maxLength = maxLength;
            _invalidCharacters = invalidCharacters;
            _options = options;
        }

        /// <summary>
        /// Codes are built from the owner's full type name, the member and the failure code; for
        /// example "Ns.Customer.Email.MaxLength", or just "MaxLength" when both owner and member
        /// are missing.
        /// </summary>
        private static string GetFailureCode(object owner, string memberName, FailureCode code) {
            if (owner == null) {
                if (string.IsNullOrEmpty(memberName)) {
                    return code.ToString();
                }
                return memberName + "." + code;
            }
            
            if (string.IsNullOrEmpty(memberName)) {
                return owner.GetType().FullName + "." + code.ToString();
            }
            return owner.GetType().FullName + "." + memberName + "." + code;
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="memberName">Name of the member.</param>
        /// <param name="value">The value.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Failure text / <null/>the result of the <see cref="IValueValidationFailureHandler.Handle(Object, CultureInfo, IValueValidator, String, Object[])"/> or <see langword="null"/> if sucess.</returns>
        public override string Validate(string memberName, object value, CultureInfo culture) {
            // No owner is passed, so failure codes leave out the type name.
            return Validate(null, memberName, value, culture);
        }

        /// <summary>
        /// Validates the specified value.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="memberName">Name of the member.</param>
        /// <param name="value">The value.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Failure text / <null/>the result of the <see cref="IValueValidationFailureHandler.Handle(Object, CultureInfo, IValueValidator, String, Object[])"/> or <see langword="null"/> if sucess.</returns>
        public override string Validate(object owner, string memberName, object value, CultureInfo culture) {
            string result;
            // A null value passes unless NullDisallowed is set.
            if (value == null) {
                if ((_options & StringValidatorOptions.NullDisallowed) != 0) {
                    result = FailureHandler.Handle(value, culture, this, GetFailureCode(owner, memberName, FailureCode.Null), memberName, value);
                    return result;
                }
                result = null;
                return result;
            }
            else {
                string text;
                if (!(value is string)) {
                    // Non-string values are converted with the given culture; a conversion result
                    // of null is handled the same way as a null value.
                    text = ConvertUtilities.ChangeType<string>(value, null, culture);
                }
                else {
                    text = (string)value;
                }
                if (text == null) {
                    if ((_options & StringValidatorOptions.NullDisallowed) != 0) {
                        result = FailureHandler.Handle(value, culture, this, GetFailureCode(owner, memberName, FailureCode.Null), memberName, value);
                        return result;
                    }
                    result = null;
                    return result;
                }
                else {
                    // Trimming is applied before all length checks, so "  " counts as empty when
                    // Trim is set.
                    if ((_options & StringValidatorOptions.Trim) != 0) {
                        text = text.Trim();
                    }
                    // EmptyDisallowed is tested before EmptyAllowed, so it wins when both flags
                    // are set.
                    if (text.Length == 0 && (_options & StringValidatorOptions.EmptyDisallowed) != 0) {
                        result = FailureHandler.Handle(value, culture, this, GetFailureCode(owner, memberName, FailureCode.Empty), memberName, value);
                        return result;
                    }
                    // Without EmptyAllowed, an empty string still goes through the length checks
                    // and fails whenever the minimum length is 1 or more.
                    if (text.Length == 0 && (_options & StringValidatorOptions.EmptyAllowed) == StringValidatorOptions.EmptyAllowed) {
                        result = null;
                        return result;
                    }
                    // The default minimum of -1 and maximum of int.MaxValue let any length pass.
                    if (text.Length < _minLength) {
                        // The failure value is the original input, not the trimmed text; the limit
                        // is passed as an extra argument for the message.
                        result = FailureHandler.Handle(value, culture, this, GetFailureCode(owner, memberName, FailureCode.MinLength), memberName, value, _minLength);
                        return result;
                    }
                    if (text.Length > _maxLength) {
                        result = FailureHandler.Handle(value, culture, this, GetFailureCode(owner, memberName, FailureCode.MaxLength), memberName, value, _maxLength);
                        return result;
                    }
                    // Any single character in InvalidCharacters is forbidden, not the string as a
                    // whole.
                    if (text.Length > 0 && _invalidCharacters != null && _invalidCharacters.Length > 0) {
                        char[] array = new char[_invalidCharacters.Length];
                        _invalidCharacters.CopyTo(0, array, 0, _invalidCharacters.Length);
                        if (text.IndexOfAny(array) >= 0) {
                            result = FailureHandler.Handle(value, culture, this, GetFailureCode(owner, memberName, FailureCode.InvalidCharacters), memberName, value, _invalidCharacters);
                            return result;
                        }
                    }
                    result = null;
                    return result;
                }
            }
        }

        /// <summary>
        /// Gets or sets the minimum value.
        /// </summary>
        /// <value>The minimum value.</value>
        public int MinLength {
            get {
                return _minLength;
            }
            set {
                if (value != _minLength) {
                    _minLength = value;
                    OnPropertyChanged("MinLength");
                }
            }
        }

        /// <summary>
        /// Gets or sets the maximum length.
        /// </summary>
        /// <value>The maximum length.</value>
        public int MaxLength {
            get {
                return _maxLength;
            }
            set {
                if (value != _maxLength) {
                    _maxLength = value;
                    OnPropertyChanged("MaxLength");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the validator instance empty strings are valid.
        /// </summary>
        public StringValidatorOptions Options {
            get {
                return _options;
            }
            set {
                if (value != _options) {
                    _options = value;
                    OnPropertyChanged("Options");
                }
            }
        }

        /// <summary>
        /// Gets or sets the invalid characters.
        /// </summary>
        /// <value>The invalid characters.</value>
        public string InvalidCharacters {
            get {
                return _invalidCharacters;
            }
            set {
                if (value != _invalidCharacters) {
                    _invalidCharacters = value;
                    OnPropertyChanged("InvalidCharacters");
                }
            }
        }
    }
}
