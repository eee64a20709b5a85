/*
 * A text box for numeric input whose limits are worked out on the server and handed to client
 * script. Its settings live in view state, and the setters of those that feed the limits clear
 * _recomputed. Recompute then rebuilds the limits from the target type, the explicit digit counts
 * and Format (read through ParseFormat), and stores them back through the same properties. Render
 * calls Recompute and writes the limits into onkeypress and onpaste handlers, OnInit registers the
 * script that defines those handlers, and Value converts Text to and from the target type.
 */
using System;
using System.ComponentModel;
using System.Globalization;

using GalreTo.Runtime.Utilities;
using System.Web.UI.WebControls;
using System.Web.UI;
using GalreTo.Runtime.Web.Resources;

namespace GalreTo.Runtime.Web.UI.WebControls
{
    /// <summary>
    /// GalreTo Runtime web NumericTextBox control.
    /// </summary>
    public class NumericTextBox : TextBox
    {
        /// <summary>
        /// Manifest name of the embedded script that GetScriptResourceUrl requests through
        /// GetWebResourceUrl when ScriptUrl is not set.
        /// </summary>
        internal const string js = "GalreTo.Runtime.Web.Resources.NumericTextBox.js";
        /// <summary>
        /// Defaults returned when view state holds no value. Recompute also treats a current value
        /// equal to one of them as unset, so an explicit 60 or 30 cannot be told apart from no
        /// value.
        /// </summary>
        private const int _defaultMaximumNumbers = 60;
        private const int _defaultMaximumIntegerNumbers = 30;
        private const int _defaultMaximumDecimalNumbers = 30;

        /// <summary>
        /// Cache of the Type resolved from TargetTypeName; it is not kept in view state and is
        /// cleared whenever TargetTypeName changes.
        /// </summary>
        private Type _targetType;
        /// <summary>
        /// True once Recompute has run with the current inputs. The setters of
        /// MaximumDecimalNumbers, MaximumIntegerNumbers, MaximumNumbers, AllowNegative, Format and
        /// TargetTypeName reset it when their value changes.
        /// </summary>
        private bool _recomputed;

        public NumericTextBox()
        {
        }

        /// <summary>
        /// Works out how many fraction and integer digits a .NET numeric format string allows,
        /// starting from 30 and 30 and changing only what the format fixes. The first character
        /// picks a standard specifier, and the rest, if it parses as an integer, is its precision.
        /// Any other first character makes the whole string a custom pattern whose placeholders are
        /// counted.
        /// </summary>
        public static void ParseFormat(NumberFormatInfo nfi, string format, out int maximumDecimalNumbers, out int maximumIntegerNumbers)
        {
            if (nfi == null)
            {
                // A null nfi falls back to the current thread culture's format info, which is used
                // only for the F, N, C and P defaults.
                nfi = NumberFormatInfo.CurrentInfo;
            }

            maximumDecimalNumbers = _defaultMaximumDecimalNumbers;
            maximumIntegerNumbers = _defaultMaximumIntegerNumbers;
            if (string.IsNullOrEmpty(format))
            {
                // A null or empty format leaves both defaults in place.
                return;
            }

            char c = format[0];
            int maximumDigitsCount;
            // For a single-letter format the remaining text is empty, so the precision counts as
            // unspecified; for "F2" it parses to 2.
            bool isMaximumDigitsCounSpecified = int.TryParse(format.Substring(1), out maximumDigitsCount);
            switch (c)
            {
                case 'f':
                case 'F':
                case 'n':
                case 'N':
                case 'c':
                case 'C':
                    {
                        // Fixed, number and currency formats take the precision as the fraction
                        // digit count, so "N2" gives 2 fraction and 30 integer digits; without a
                        // precision the culture's NumberDecimalDigits applies.
                        if (isMaximumDigitsCounSpecified)
                        {
                            maximumDecimalNumbers = maximumDigitsCount;
                            return;
                        }

                        maximumDecimalNumbers = nfi.NumberDecimalDigits;
                        return;
                    }

                case 'x':
                case 'X':
                case 'd':
                case 'D':
                    {
                        // Hexadecimal and decimal integer formats allow no fraction. Their
                        // precision is used as the integer limit, so "D5" gives 0 and 5, while
                        // plain "D" keeps 30 integer digits.
                        maximumDecimalNumbers = 0;
                        if (isMaximumDigitsCounSpecified)
                        {
                            maximumIntegerNumbers = maximumDigitsCount;
                            return;
                        }
                        break;
                    }

                case 'E':
                case 'e':
                    {
                        // Exponential formats limit only the mantissa's fraction digits; the
                        // integer limit stays at 30.
                        if (isMaximumDigitsCounSpecified)
                        {
                            // "Ee" + precision specifier + exponential ref
                            maximumDecimalNumbers = maximumDigitsCount;
                            return;
                        }

                        // example: "0.000000E+000" (6 precision numbers)
                        maximumDecimalNumbers = 6;
                        return;
                    }

                case 'P':
                case 'p':
                    {
                        if (isMaximumDigitsCounSpecified)
                        {
                            maximumDecimalNumbers = maximumDigitsCount;
                            return;
                        }

                        // Percent formats without a precision use the culture's
                        // PercentDecimalDigits.
                        maximumDecimalNumbers = nfi.PercentDecimalDigits;
                        return;
                    }

                case 'g':
                case 'G':
                case 'r':
                case 'R':
                    // General and round-trip formats fix no digit counts, so both defaults remain.
                    break;

                default:
                    {
                        // testCount starts at -1 so that after the loop testCount + 1 equals the
                        // number of integer placeholders, and it stays -1 when there are none.
                        int testCount = -1;
                        int precisionCount = 0;
                        bool? isPrecision = null;
                        for (int i = 0; i < format.Length; i++)
                        {
                            if (format[i] == '.')
                            {
                                // Only the first '.' switches to counting fraction digits; later
                                // ones are skipped, and every placeholder after the first '.'
                                // counts as a fraction digit.
                                if (!isPrecision.HasValue)
                                {
                                    isPrecision = true;
                                }
                                continue;
                            }

                            // Only '#' and '0' are counted as digit placeholders; characters such
                            // as ',' or '%' are passed over.
                            if (format[i] == '#' || format[i] == '0')
                            {
                                if (isPrecision.GetValueOrDefault())
                                {
                                    precisionCount++;
                                }
                                else
                                {
                                    testCount++;
                                }
                            }

                            // Counting stops at the exponent marker, so the exponent's digits are
                            // taken as neither integer nor fraction digits.
                            if (format[i] == 'E' || format[i] == 'e')
                            {
                                // example "0.00E+000"
                                break;
                            }
                        }
                        // Trace for "#,##0.00": four placeholders before the point leave testCount
                        // at 3, and two after it make precisionCount 2, giving 2 fraction and 4
                        // integer digits. The fraction limit is always replaced here, so a pattern
                        // without a '.' gives 0.
                        if (precisionCount >= 0)
                        {
                            maximumDecimalNumbers = precisionCount;
                        }
                        // The integer limit changes only when at least one placeholder came before
                        // the point, so ".00" keeps 30.
                        if (testCount >= 0)
                        {
                            maximumIntegerNumbers = testCount + 1;
                        }
                        break;
                    }
            }
            return;
        }

        /// <summary>
        /// Typed value of Text. The getter runs Recompute first, which infers TargetTypeName when
        /// none is set; this matters because TargetType throws on an empty name.
        /// </summary>
        [DefaultValue(null)]
        [Bindable(true, BindingDirection.TwoWay)]
        public object Value
        {
            get
            {
                Recompute();

                string value = Text;
                // For any target other than decimal, float or double, the text is cut at the first
                // DecimalSeparator. With "." as separator, "12.7" becomes "12", which truncates
                // rather than rounds.
                if (value != null && NonNullableTargetType != typeof(decimal) && NonNullableTargetType != typeof(float) && NonNullableTargetType != typeof(double))
                {
                    int index = value.IndexOf(DecimalSeparator);
                    if (index >= 0)
                    {
                        value = value.Substring(0, index);
                    }
                }

                // Empty text gives null for a target that ConvertUtilities.IsNullable accepts;
                // with an integer target this includes text that was only a fraction, such as
                // ".5". For other targets the empty string goes on to ChangeType.
                if (string.IsNullOrEmpty(value) && ConvertUtilities.IsNullable(TargetType))
                {
                    return null;
                }


                return ConvertUtilities.ChangeType(value, TargetTypeName);
            }
            set
            {
                // Unlike the getter, the setter does not call Recompute, so TargetTypeName must
                // already be set or TargetType throws. A null value on a nullable target clears
                // the text.
                if (value == null && ConvertUtilities.IsNullable(TargetType))
                {
                    Text = String.Empty;
                    return;
                }

                // The value is converted to the underlying type first so that the format string
                // applies numeric formatting; EditFormat "F2" turns 3 into "3.00" under a culture
                // using '.'.
                value = ConvertUtilities.ChangeType(value, NonNullableTargetType);
                // EditFormat takes precedence over Format, and its getter derives a fixed format
                // from a currency Format, so "C2" is written as "F2" here.
                if (!string.IsNullOrEmpty(this.EditFormat))
                {
                    Text = string.Format("{0:" + EditFormat + "}", value);
                    return;
                }

                if (!string.IsNullOrEmpty(this.Format))
                {
                    Text = string.Format("{0:" + Format + "}", value);
                    return;
                }

                // Without any format, the value's default string form for the current culture is
                // used.
                Text = string.Format("{0}", value);
            }
        }

        /// <summary>
        /// Largest number of digits allowed after the decimal separator, passed to the client
        /// script; Recompute may replace it from the target type or from Format.
        /// </summary>
        [DefaultValue(_defaultMaximumDecimalNumbers)]
        public int MaximumDecimalNumbers
        {
            get
            {
                object result = this.ViewState["MaximumDecimalNumbers"];
                if (result != null)
                {
                    return (int)result;
                }
                return _defaultMaximumDecimalNumbers;
            }
            set
            {
                // Comparing with the stored object means that a first assignment of the default
                // value still stores it and resets _recomputed.
                if (!object.Equals(value, this.ViewState["MaximumDecimalNumbers"]))
                {
                    this.ViewState["MaximumDecimalNumbers"] = value;
                    _recomputed = false;
                }
            }
        }

        /// <summary>
        /// Largest number of digits allowed before the decimal separator; Recompute lowers it per
        /// integer type or replaces it from Format.
        /// </summary>
        [DefaultValue(_defaultMaximumIntegerNumbers)]
        public int MaximumIntegerNumbers
        {
            get
            {
                object result = this.ViewState["MaximumIntegerNumbers"];
                if (result != null)
                {
                    return (int)result;
                }
                return _defaultMaximumIntegerNumbers;
            }
            set
            {
                if (!object.Equals(value, this.ViewState["MaximumIntegerNumbers"]))
                {
                    this.ViewState["MaximumIntegerNumbers"] = value;
                    _recomputed = false;
                }
            }
        }

        /// <summary>
        /// Largest total digit count passed to the client script; when Format is set, Recompute
        /// makes it the sum of the other two limits.
        /// </summary>
        [DefaultValue(_defaultMaximumNumbers)]
        public int MaximumNumbers
        {
            get
            {
                object result = this.ViewState["MaximumNumbers"];
                if (result != null)
                {
                    return (int)result;
                }
                return _defaultMaximumNumbers;
            }
            set
            {
                if (!object.Equals(value, this.ViewState["MaximumNumbers"]))
                {
                    this.ViewState["MaximumNumbers"] = value;
                    _recomputed = false;
                }
            }
        }

        /// <summary>
        /// Format used by the Value setter when writing Text. When nothing is stored, it maps a
        /// currency Format to fixed-point with the same precision ("C2" to "F2", "c" to "f") and is
        /// null for any other Format. Its setter leaves _recomputed alone because Recompute reads
        /// only Format.
        /// </summary>
        [DefaultValue("")]
        public string EditFormat
        {
            get
            {
                object result = this.ViewState["EditFormat"];
                if (result != null)
                {
                    return (string)result;
                }
                string locFormat = Format;
                if (locFormat != null && locFormat.Length > 0)
                {
                    if (locFormat[0] == 'c')
                    {
                        return "f" + locFormat.Substring(1);
                    }
                    if (locFormat[0] == 'C')
                    {
                        return "F" + locFormat.Substring(1);
                    }
                }
                return null;
            }
            set
            {
                if (!object.Equals(value, this.ViewState["EditFormat"]))
                {
                    this.ViewState["EditFormat"] = value;
                }
            }
        }

        [DefaultValue(true)]
        public bool AllowNegative
        {
            get
            {
                object result = this.ViewState["AllowNegative"];
                // Nothing stored means negatives are allowed.
                return result == null || (bool)result;
            }
            set
            {
                if (!object.Equals(value, this.ViewState["AllowNegative"]))
                {
                    this.ViewState["AllowNegative"] = value;
                    _recomputed = false;
                }
            }
        }

        /// <summary>
        /// Display format for Text; Recompute also feeds it through ParseFormat to overwrite all
        /// three digit limits.
        /// </summary>
        [DefaultValue("")]
        public string Format
        {
            get
            {
                object result = this.ViewState["Format"];
                if (result != null)
                {
                    return (string)result;
                }
                return null;
            }
            set
            {
                if (!object.Equals(value, this.ViewState["Format"]))
                {
                    this.ViewState["Format"] = value;
                    _recomputed = false;
                }
            }
        }

        /// <summary>
        /// Name of the type that Value converts to, resolved through ConvertUtilities.GetType;
        /// changing it drops the cached Type. Empty means Recompute infers a type from the digit
        /// limits.
        /// </summary>
        [DefaultValue("")]
        public string TargetTypeName
        {
            get
            {
                object result = this.ViewState["TargetTypeName"];
                if (result != null)
                {
                    return (string)result;
                }
                return null;
            }
            set
            {
                if (!object.Equals(value, this.ViewState["TargetTypeName"]))
                {
                    this.ViewState["TargetTypeName"] = value;
                    _targetType = null;
                    _recomputed = false;
                }
            }
        }

        /// <summary>
        /// The sign and separator defaults come from CurrentUICulture, not CurrentCulture, and
        /// Render writes them in single quotes into the client handlers.
        /// </summary>
        [DefaultValue("")]
        public string NegativeSign
        {
            get
            {
                object result = this.ViewState["NegativeSign"];
                if (result != null)
                {
                    return (string)result;
                }
                return CultureInfo.CurrentUICulture.NumberFormat.NegativeSign;
            }
            set
            {
                if (!object.Equals(value, this.ViewState["NegativeSign"]))
                {
                    this.ViewState["NegativeSign"] = value;
                }
            }
        }

        [DefaultValue("")]
        public string PositiveSign
        {
            get
            {
                object result = this.ViewState["PositiveSign"];
                if (result != null)
                {
                    return (string)result;
                }
                return CultureInfo.CurrentUICulture.NumberFormat.PositiveSign;
            }
            set
            {
                if (!object.Equals(value, this.ViewState["PositiveSign"]))
                {
                    this.ViewState["PositiveSign"] = value;
                }
            }
        }

        /// <summary>
        /// Lower bound as text. Whatever is stored, Recompute rewrites it as invariant round-trip
        /// double text, because Render writes it unquoted into script.
        /// </summary>
        [DefaultValue("")]
        public string MinimumValue
        {
            get
            {
                object result = this.ViewState["MinimumValue"];
                if (result != null)
                {
                    return (string)result;
                }
                return null;
            }
            set
            {
                if (!object.Equals(value, this.ViewState["MinimumValue"]))
                {
                    this.ViewState["MinimumValue"] = value;
                }
            }
        }

        [DefaultValue("")]
        public string MaximumValue
        {
            get
            {
                object result = this.ViewState["MaximumValue"];
                if (result != null)
                {
                    return (string)result;
                }
                return null;
            }
            set
            {
                if (!object.Equals(value, this.ViewState["MaximumValue"]))
                {
                    this.ViewState["MaximumValue"] = value;
                }
            }
        }

        /// <summary>
        /// Also used by the Value getter to cut the fraction off integer targets.
        /// </summary>
        [DefaultValue("")]
        public string DecimalSeparator
        {
            get
            {
                object result = this.ViewState["DecimalSeparator"];
                if (result != null)
                {
                    return (string)result;
                }
                return CultureInfo.CurrentUICulture.NumberFormat.NumberDecimalSeparator;
            }
            set
            {
                if (!object.Equals(value, this.ViewState["DecimalSeparator"]))
                {
                    this.ViewState["DecimalSeparator"] = value;
                }
            }
        }

        /// <summary>
        /// When set, this replaces the embedded resource URL for the client script.
        /// </summary>
        [DefaultValue("")]
        public string ScriptUrl
        {
            get
            {
                object result = this.ViewState["ScriptUrl"];
                if (result != null)
                {
                    return (string)result;
                }
                return null;
            }
            set
            {
                if (!object.Equals(value, this.ViewState["ScriptUrl"]))
                {
                    this.ViewState["ScriptUrl"] = value;
                }
            }
        }

        /// <summary>
        /// Derives the client-side limits once per change of inputs, in three stages. First come
        /// type defaults, or a type inferred from the digit limits when there is no TargetTypeName;
        /// then Format; then the bounds are normalized to invariant double text. Results are
        /// written through the public setters, so they land in view state and reset _recomputed,
        /// which is set to true only at the end.
        /// </summary>
        public virtual void Recompute()
        {
            if (_recomputed)
            {
                return;
            }

            if (TargetTypeName != null && TargetTypeName.Length > 0)
            {
                // Every target other than decimal, float and double, including Boolean, takes the
                // integer path.
                bool isInteger =
                    NonNullableTargetType != typeof(Decimal) &&
                    NonNullableTargetType != typeof(Single) &&
                    NonNullableTargetType != typeof(Double);

                if (isInteger)
                {
                    // Fraction digits drop to 0 only while still at the default, so an explicit
                    // value survives.
                    if (MaximumDecimalNumbers == _defaultMaximumDecimalNumbers)
                    {
                        MaximumDecimalNumbers = 0;
                    }

                    // This runs before the per-type integer limit below, so with all defaults an
                    // Int32 target ends with MaximumNumbers 30 and MaximumIntegerNumbers 10.
                    if (MaximumNumbers == _defaultMaximumNumbers)
                    {
                        MaximumNumbers = MaximumIntegerNumbers;
                    }

                    if (NonNullableTargetType == typeof(Boolean))
                    {
                        // Each type branch forces AllowNegative, overriding any value set on the
                        // control: true for signed types and Boolean, false for unsigned ones.
                        // Boolean is entered as -1 to 1 with one digit.
                        AllowNegative = true;

                        if (MaximumIntegerNumbers == 30)
                        {
                            MaximumIntegerNumbers = 1;
                        }

                        if (string.IsNullOrEmpty(MinimumValue))
                        {
                            MinimumValue = "-1";
                        }

                        if (string.IsNullOrEmpty(MaximumValue))
                        {
                            MaximumValue = "1";
                        }
                    }
                    else if (NonNullableTargetType == typeof(Int32))
                    {
                        AllowNegative = true;

                        if (MaximumIntegerNumbers == 30)
                        {
                            // Each integer type's digit cap is the length of its largest
                            // magnitude: 10 for Int32 and UInt32, 19 for Int64, 20 for UInt64, 5
                            // for the 16-bit types and 3 for the byte types.
                            MaximumIntegerNumbers = 10;
                        }

                        // Bounds are filled only when empty, so explicit MinimumValue or
                        // MaximumValue settings are kept.
                        if (string.IsNullOrEmpty(MinimumValue))
                        {
                            MinimumValue = Int32.MinValue.ToString();
                        }

                        if (string.IsNullOrEmpty(MaximumValue))
                        {
                            MaximumValue = Int32.MaxValue.ToString();
                        }
                    }
                    else if (NonNullableTargetType == typeof(UInt32))
                    {
                        AllowNegative = false;

                        if (MaximumIntegerNumbers == 30)
                        {
                            MaximumIntegerNumbers = 10;
                        }

                        if (string.IsNullOrEmpty(MinimumValue))
                        {
                            MinimumValue = UInt32.MinValue.ToString();
                        }

                        if (string.IsNullOrEmpty(MaximumValue))
                        {
                            MaximumValue = UInt32.MaxValue.ToString();
                        }
                    }
                    else if (NonNullableTargetType == typeof(Int64))
                    {
                        AllowNegative = true;

                        if (MaximumIntegerNumbers == 30)
                        {
                            MaximumIntegerNumbers = 19;
                        }

                        if (string.IsNullOrEmpty(MinimumValue))
                        {
                            MinimumValue = Int64.MinValue.ToString();
                        }

                        if (string.IsNullOrEmpty(MaximumValue))
                        {
                            MaximumValue = Int64.MaxValue.ToString();
                        }
                    }
                    else if (NonNullableTargetType == typeof(UInt64))
                    {
                        AllowNegative = false;

                        if (MaximumIntegerNumbers == 30)
                        {
                            MaximumIntegerNumbers = 20;
                        }

                        if (string.IsNullOrEmpty(MinimumValue))
                        {
                            MinimumValue = UInt64.MinValue.ToString();
                        }

                        if (string.IsNullOrEmpty(MaximumValue))
                        {
                            MaximumValue = UInt64.MaxValue.ToString();
                        }
                    }
                    else if (NonNullableTargetType == typeof(Int16))
                    {
                        AllowNegative = true;

                        if (MaximumIntegerNumbers == 30)
                        {
                            MaximumIntegerNumbers = 5;
                        }

                        if (string.IsNullOrEmpty(MinimumValue))
                        {
                            MinimumValue = Int16.MinValue.ToString();
                        }

                        if (string.IsNullOrEmpty(MaximumValue))
                        {
                            MaximumValue = Int16.MaxValue.ToString();
                        }
                    }
                    else if (NonNullableTargetType == typeof(UInt16))
                    {
                        AllowNegative = false;

                        if (MaximumIntegerNumbers == 30)
                        {
                            MaximumIntegerNumbers = 5;
                        }

                        if (string.IsNullOrEmpty(MinimumValue))
                        {
                            MinimumValue = UInt16.MinValue.ToString();
                        }

                        if (string.IsNullOrEmpty(MaximumValue))
                        {
                            MaximumValue = UInt16.MaxValue.ToString();
                        }
                    }
                    else if (NonNullableTargetType == typeof(Byte))
                    {
                        AllowNegative = false;

                        if (MaximumIntegerNumbers == 30)
                        {
                            MaximumIntegerNumbers = 3;
                        }

                        if (string.IsNullOrEmpty(MinimumValue))
                        {
                            MinimumValue = Byte.MinValue.ToString();
                        }

                        if (string.IsNullOrEmpty(MaximumValue))
                        {
                            MaximumValue = Byte.MaxValue.ToString();
                        }
                    }
                    else if (NonNullableTargetType == typeof(SByte))
                    {
                        AllowNegative = true;

                        if (MaximumIntegerNumbers == 30)
                        {
                            MaximumIntegerNumbers = 3;
                        }

                        if (string.IsNullOrEmpty(MinimumValue))
                        {
                            MinimumValue = SByte.MinValue.ToString();
                        }

                        if (string.IsNullOrEmpty(MaximumValue))
                        {
                            MaximumValue = SByte.MaxValue.ToString();
                        }
                    }
                }
                else if (NonNullableTargetType == typeof(Decimal))
                {
                    AllowNegative = true;

                    // Decimal and floating targets keep their fraction limit and cap the total at
                    // 29, but only if it is still 60.
                    if (MaximumNumbers == _defaultMaximumNumbers)
                    {
                        MaximumNumbers = 29;
                    }

                    if (string.IsNullOrEmpty(MinimumValue))
                    {
                        // Decimal bounds are written in invariant form here; the normalization at
                        // the end then turns them into double text.
                        MinimumValue = Decimal.MinValue.ToString(CultureInfo.InvariantCulture);
                    }

                    if (string.IsNullOrEmpty(MaximumValue))
                    {
                        MaximumValue = Decimal.MaxValue.ToString(CultureInfo.InvariantCulture);
                    }
                }
                else if (NonNullableTargetType == typeof(float))
                {
                    AllowNegative = true;

                    if (MaximumNumbers == _defaultMaximumNumbers)
                    {
                        MaximumNumbers = 29;
                    }

                    if (string.IsNullOrEmpty(MinimumValue))
                    {
                        // The "r" format gives round-trip text, so the float extremes parse back
                        // to the same value.
                        MinimumValue = Single.MinValue.ToString("r", CultureInfo.InvariantCulture);
                    }

                    if (string.IsNullOrEmpty(MaximumValue))
                    {
                        MaximumValue = Single.MaxValue.ToString("r", CultureInfo.InvariantCulture);
                    }
                }
                else if (NonNullableTargetType == typeof(double))
                {
                    AllowNegative = true;

                    if (MaximumNumbers == _defaultMaximumNumbers)
                    {
                        MaximumNumbers = 29;
                    }

                    if (string.IsNullOrEmpty(MinimumValue))
                    {
                        MinimumValue = Double.MinValue.ToString("r", CultureInfo.InvariantCulture);
                    }

                    if (string.IsNullOrEmpty(MaximumValue))
                    {
                        MaximumValue = Double.MaxValue.ToString("r", CultureInfo.InvariantCulture);
                    }
                }
            }
            else
            {
                // no type name so try to infer it

                if (MaximumDecimalNumbers <= 0)
                {
                    // With no fraction digits, up to 9 integer digits selects Int32, otherwise
                    // Int64.
                    if (MaximumIntegerNumbers <= 9)
                    {
                        // Setting TargetTypeName here clears the cached Type and _recomputed;
                        // _recomputed is set again at the end.
                        TargetTypeName = typeof(Int32).FullName;

                        if (string.IsNullOrEmpty(MinimumValue))
                        {
                            MinimumValue = Int32.MinValue.ToString();
                        }

                        if (string.IsNullOrEmpty(MaximumValue))
                        {
                            MaximumValue = Int32.MaxValue.ToString();
                        }
                    }
                    else
                    {
                        TargetTypeName = typeof(Int64).FullName;

                        if (string.IsNullOrEmpty(MinimumValue))
                        {
                            MinimumValue = Int64.MinValue.ToString();
                        }

                        if (string.IsNullOrEmpty(MaximumValue))
                        {
                            MaximumValue = Int64.MaxValue.ToString();
                        }
                    }
                }
                else if ((MaximumIntegerNumbers + MaximumDecimalNumbers) <= 7)
                {
                    // With fraction digits, the total picks the type: up to 7 gives float, up to
                    // 15 double, and more gives decimal. With the defaults (30 and 30, total 60)
                    // and no type name, the control becomes decimal.
                    TargetTypeName = typeof(float).FullName;

                    if (string.IsNullOrEmpty(MinimumValue))
                    {
                        MinimumValue = Single.MinValue.ToString("r", CultureInfo.InvariantCulture);
                    }

                    if (string.IsNullOrEmpty(MaximumValue))
                    {
                        MaximumValue = Single.MaxValue.ToString("r", CultureInfo.InvariantCulture);
                    }
                }
                else if ((MaximumIntegerNumbers + MaximumDecimalNumbers) <= 15)
                {
                    TargetTypeName = typeof(double).FullName;

                    if (string.IsNullOrEmpty(MinimumValue))
                    {
                        MinimumValue = Double.MinValue.ToString("r", CultureInfo.InvariantCulture);
                    }

                    if (string.IsNullOrEmpty(MaximumValue))
                    {
                        MaximumValue = Double.MaxValue.ToString("r", CultureInfo.InvariantCulture);
                    }
                }
                else
                {
                    // No bounds are set for decimal here, so the normalization below fills any
                    // empty ones with the double extremes.
                    TargetTypeName = typeof(decimal).FullName;
                }
            }

            // Format overrides every digit limit chosen above. For example, "N2" on an Int32
            // target gives 2 fraction, 30 integer and 32 total digits, and the Value getter then
            // cuts the fraction off.
            if (!string.IsNullOrEmpty(Format))
            {
                int maximumDecimalNumbers;
                int maximumIntegerNumbers;

                ParseFormat(CultureInfo.CurrentUICulture.NumberFormat, Format, out maximumDecimalNumbers, out maximumIntegerNumbers);

                MaximumDecimalNumbers = maximumDecimalNumbers;
                MaximumIntegerNumbers = maximumIntegerNumbers;
                MaximumNumbers = maximumDecimalNumbers + maximumIntegerNumbers;
            }

            // The bounds go unquoted into script, so each is parsed as an invariant double and
            // written back with "r"; large integer bounds such as those of Int64 come out in E
            // notation.
            if (string.IsNullOrEmpty(MaximumValue))
            {
                MaximumValue = Double.MaxValue.ToString("r", CultureInfo.InvariantCulture);
            }
            else
            {
                MaximumValue = ConvertUtilities.ChangeType<double>(MaximumValue, CultureInfo.InvariantCulture).ToString("r", CultureInfo.InvariantCulture);
            }

            if (string.IsNullOrEmpty(MinimumValue))
            {
                MinimumValue = Double.MinValue.ToString("r", CultureInfo.InvariantCulture);
            }
            else
            {
                MinimumValue = ConvertUtilities.ChangeType<double>(MinimumValue, CultureInfo.InvariantCulture).ToString("r", CultureInfo.InvariantCulture);
            }

            _recomputed = true;
        }

        /// <summary>
        /// Lazily resolves TargetTypeName and caches the result in _targetType. It throws
        /// GalreToRuntimeWebException when no name is set, so callers need a name first, either set
        /// directly or inferred by Recompute.
        /// </summary>
        private Type TargetType
        {
            get
            {
                if (_targetType == null)
                {
                    if (string.IsNullOrEmpty(TargetTypeName))
                    {
                        throw new GalreToRuntimeWebException(SR.GetString("targetTypeNameNotSpecified"));
                    }

                    _targetType = ConvertUtilities.GetType(TargetTypeName);
                }
                return _targetType;
            }
        }

        /// <summary>
        /// Returns the underlying type for a nullable target, otherwise the target itself; used for
        /// the integer and floating checks and for converting before formatting.
        /// </summary>
        private Type NonNullableTargetType
        {
            get
            {
                if (TargetType == null)
                {
                    return null;
                }
                if (ConvertUtilities.IsNullable(TargetType))
                {
                    return ConvertUtilities.GetNullableArgument(TargetType);
                }
                return TargetType;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            // Recompute runs first so the handlers carry the current limits.
            Recompute();

            // Both handlers get the same arguments: the three digit limits and the two bounds
            // unquoted, AllowNegative as lowercase true or false, and the signs and separator in
            // single quotes.
            Attributes["onkeypress"] = "return CFNTKeyPress(this,event," + MaximumDecimalNumbers + "," + MaximumIntegerNumbers + "," + MaximumNumbers +
                "," + MinimumValue + "," + MaximumValue + "," + AllowNegative.ToString().ToLowerInvariant() + ",'" + NegativeSign + "','" + PositiveSign + "','" + DecimalSeparator + "');";
            Attributes["onpaste"] = "return CFNTPaste(this,event," + MaximumDecimalNumbers + "," + MaximumIntegerNumbers + "," + MaximumNumbers +
                "," + MinimumValue + "," + MaximumValue + "," + AllowNegative.ToString().ToLowerInvariant() + ",'" + NegativeSign + "','" + PositiveSign + "','" + DecimalSeparator + "');";

            base.Render(writer);
        }

        protected virtual string GetScriptResourceUrl()
        {
            if (!string.IsNullOrEmpty(ScriptUrl))
            {
                return ScriptUrl;
            }
            return this.Page.ClientScript.GetWebResourceUrl(typeof(NumericTextBox), js);
        }

        protected override void OnInit(EventArgs e)
        {
            // The include is keyed by the runtime type's full name, so one key serves all
            // instances of the same type on a page.
            if (!this.Page.ClientScript.IsClientScriptBlockRegistered(this.GetType().FullName))
            {
                this.Page.ClientScript.RegisterClientScriptInclude(this.GetType().FullName, GetScriptResourceUrl());
            }
            base.OnInit(e);
        }
    }
}
