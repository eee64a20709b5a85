using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Rules
{
    /// <summary>
    /// A validator for lookup values.
    /// </summary>
    public class LookupValidator : SimpleStringValidator
    {
        /// <summary>
        /// Enumerates all error codes relative to this validator.
        /// </summary>
        public enum FailureCode
        {
            /// <summary>
            /// The value is null.
            /// </summary>
            Null,
            /// <summary>
            /// The value is empty.
            /// </summary>
            Empty,
            /// <summary>
            /// The validation failed.
            /// </summary>
            Failed
        }

        /// <summary>
        /// The default separator (<b>'|'</b>).
        /// </summary>
        public const char DefaultSeparator = '|';

        /// <summary>
        /// The list of values.
        /// </summary>
        private string _values;
        /// <summary>
        /// The separator.
        /// </summary>
        private char _separator;
        /// <summary>
        /// The value comparison.
        /// </summary>
        private StringComparison _comparison;
        /// <summary>
        /// Allow multiple values.
        /// </summary>
        private bool _allowMultiple;
        /// <summary>
        /// Values list.
        /// </summary>
        private List<string> _valuesList;
        /// <summary>
        /// When set, the enum's names replace the separated Values text as the allowed entries.
        /// </summary>
        private Type _enumType;

        /// <summary>
        /// Initializes a new instance of the <see cref="LookupValidator"/> class.
        /// </summary>
        /// <param name="failureHandler">The failure handler.</param>
        /// <param name="values">The list of values.</param>
        /// <param name="separator">The separator.</param>
        /// <param name="allowMultiple">Allow multiple values.</param>
        /// <param name="options">The validator options.</param>
        public LookupValidator(IValueValidationFailureHandler failureHandler, string values, [RuleParameter(DefaultSeparator)] char separator, [RuleParameter(false)] bool allowMultiple, [RuleParameter(StringComparison.CurrentCulture)] StringComparison comparison, [RuleParameter("enumTypeName")] Type enumType, StringValidatorOptions options)
            : base(failureHandler, options)
        {
            // Assigned before the enum checks so that a flags enum below can force it to true.
            _allowMultiple = allowMultiple;

            if (enumType == null)
            {
                if (string.IsNullOrEmpty(values))
                {
                    // A fixed list is required only when no enum type is given; both null and
                    // empty are rejected.
                    throw new ArgumentNullException("values");
                }
            }
            else
            {
                // must be an enum
                if (!enumType.IsEnum)
                {
                    throw new ArgumentException("enumType");
                }

                // an enum with flags should always have allow multiple at true
                if (ConvertUtilities.IsFlagsEnum(enumType))
                {
                    // Flag values combine several names, e.g. "Read|Write", so each part must be
                    // checked alone. This happens only at construction.
                    _allowMultiple = true;
                }
            }

            _comparison = comparison;
            _separator = separator;
            _values = values;
            _enumType = enumType;
        }

        /// <summary>
        /// Overriden to analyze values instead of the values.
        /// </summary>
        /// <param name="owner">The object to validate.</param>
        /// <param name="memberName">Name of the member.</param>
        /// <param name="value">The object value to validate.</param>
        /// <returns>
        /// failure message or null
        /// </returns>
        public override string Validate(object owner, string memberName, object value, CultureInfo culture)
        {
            // Each entry goes through the base validation separately, and the first failure
            // message is returned as is.
            if (this.AllowMultiple)
            {
                // A string is itself IEnumerable of chars, so it must be tested first; otherwise
                // each character would be validated as a separate entry.
                if (!(value is string))
                {
                    IEnumerable values = value as IEnumerable;
                    if (values != null)
                    {
                        foreach (object v in values)
                        {
                            string valid = base.Validate(owner, memberName, v, culture);

                            if (valid != null)
                            {
                                return valid;
                            }
                        }
                    }
                }
                else
                {
                    string v = (string)value;

                    List<string> values = ConvertUtilities.SplitToList<string>(v, _separator);

                    foreach (string sv in values)
                    {
                        string valid = base.Validate(owner, memberName, sv, culture);

                        if (valid != null)
                        {
                            return valid;
                        }
                    }
                }

                // No entries at all, such as an empty list or an empty string, counts as valid.
                return null;
            }

            return base.Validate(owner, memberName, value, culture);
        }

        /// <summary>
        /// When overriden in a derived class, validates the string.
        /// </summary>
        /// <param name="owner">The object to validate.</param>
        /// <param name="memberName">Name of the member.</param>
        /// <param name="value">The string value to validate.</param>
        protected override string ValidateString(object owner, string memberName, string value, CultureInfo culture)
        {
            // Null or empty text passes this check.
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            foreach (string v in this.ValuesList)
            {
                // The configured comparison decides matching; with OrdinalIgnoreCase, "red"
                // matches "Red".
                if (v.Equals(value, _comparison))
                {
                    return null;
                }
            }

            // Built only on failure. It joins every allowed entry in list order, e.g. "Red, Green,
            // Blue".
            StringBuilder sblist = new StringBuilder();

            foreach (string v in this.ValuesList)
            {
                if (sblist.Length > 0)
                {
                    sblist.Append(", ");
                }

                sblist.Append(v);
            }

            // The rejected value and the allowed list are passed as the last two message
            // arguments.
            return this.FailureHandler.Handle(value, culture, this, this.GetFailureCode(owner, memberName, LookupValidator.FailureCode.Failed), memberName, value, sblist.ToString());
        }

        #region Properties

        /// <summary>
        /// Gets the list of valid values.
        /// </summary>
        /// <value>The values list.</value>
        public IEnumerable<string> ValuesList
        {
            get
            {
                // Built on first use and cached; the setters for Separator, Values and EnumType
                // clear the cache when the source changes.
                if (_valuesList == null)
                {
                    if (_enumType != null)
                    {
                        _valuesList = new List<string>();

                        // Only names are allowed, not numeric values, so "1" fails even if a
                        // member has that value.
                        foreach (string v in Enum.GetNames(_enumType))
                        {
                            _valuesList.Add(v);
                        }
                    }
                    else
                    {
                        // "Red|Green|Blue" with the '|' separator gives three allowed entries.
                        _valuesList = ConvertUtilities.SplitToList<string>(_values, _separator);
                    }
                }

                return _valuesList;
            }
        }

        /// <summary>
        /// Gets or sets the separator.
        /// </summary>
        /// <value>The separator.</value>
        public virtual char Separator
        {
            get
            {
                return _separator;
            }
            set
            {
                // The equality check avoids a change notification and a cache reset when the value
                // is unchanged.
                if (value != _separator)
                {
                    _separator = value;

                    // Enum names do not depend on the separator, so the cached list stays valid.
                    if (_enumType == null)
                    {
                        _valuesList = null;
                    }

                    OnPropertyChanged("Separator");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to allow multiple.
        /// </summary>
        /// <value><c>true</c> if allow multiple; otherwise, <c>false</c>.</value>
        public virtual bool AllowMultiple
        {
            get
            {
                return _allowMultiple;
            }
            set
            {
                if (value != _allowMultiple)
                {
                    _allowMultiple = value;
                    OnPropertyChanged("AllowMultiple");
                }
            }
        }

        /// <summary>
        /// Gets or sets the values.
        /// </summary>
        /// <value>The values.</value>
        public virtual string Values
        {
            get
            {
                return _values;
            }
            set
            {
                if (value != _values)
                {
                    _values = value;

                    if (_enumType == null)
                    {
                        _valuesList = null;
                    }

                    OnPropertyChanged("Values");
                }
            }
        }

        /// <summary>
        /// Gets or sets the comparison.
        /// </summary>
        /// <value>The comparison.</value>
        public virtual StringComparison Comparison
        {
            get
            {
                return _comparison;
            }
            set
            {
                if (value != _comparison)
                {
                    _comparison = value;
                    OnPropertyChanged("Comparison");
                }
            }
        }

        /// <summary>
        /// Gets or sets the enumeration whose names are the allowed values.
        /// </summary>
        public virtual Type EnumType
        {
            get
            {
                return _enumType;
            }
            set
            {
                if (value != _enumType)
                {
                    _enumType = value;
                    // Always reset, because the source of the list changes. Clearing the enum type
                    // makes the list come from Values again.
                    _valuesList = null;
                    OnPropertyChanged("EnumType");
                }
            }
        }

        #endregion
    }
}
