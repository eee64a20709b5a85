/*
 * Validates one value by comparing it against a stored value, a list of values, or a minimum and
 * maximum, with culture-aware string handling. The static Evaluate holds the comparison logic:
 * null handling, list semantics for array operands, type-name checks, substring tests, and
 * equality or ordering after converting the operand to the value's type. Validate first lets null,
 * unconvertible or empty values through when options allow. It splits Between and BetweenEqual
 * into two bound checks, and on failure hands the operands, operator and a failure code to the
 * failure handler, whose result is the returned message.
 */
namespace GalreTo.Runtime.Rules {
	using System;
	using System.Globalization;
	using System.Resources;
	using System.Text;
	
	using System.Collections.Generic;

	using GalreTo.Runtime.Utilities;
	using GalreTo.Runtime.Resources;
	using System.Collections;

	public class CompareValidator : ValueValidator {		
		public enum FailureCode {
			Failed = 0
		}

		private object _valueToCompare;
		private object _maximumValue;
		private object _minimumValue;
		private CompareValidatorOperator _operator;
		private CompareValidatorOptions _options;
		
		/// <summary>
		/// A null failure handler is replaced by the base default.
		/// </summary>
		public CompareValidator(IValueValidationFailureHandler failureHandler, CompareValidatorOperator @operator, object valueToCompare, object minimumValue, object maximumValue, CompareValidatorOptions options) : base(failureHandler)  {
			_operator = @operator;
			_valueToCompare = valueToCompare;
			_maximumValue = maximumValue;
			_minimumValue = minimumValue;
			_options = options;
		}

		/// <summary>
		/// Builds codes such as "Shop.Order.Total.Failed" from the owner's full type name, the
		/// member and the code, dropping whichever of owner or member is missing; with neither, the
		/// code is just "Failed".
		/// </summary>
		private static string GetFailureCode(object owner, string memberName, FailureCode code) {
			if (owner == null) {
				if (string.IsNullOrEmpty(memberName)) {
					return code.ToString();
				}

				return memberName + "." + code;
			}
			
			if (string.IsNullOrEmpty(memberName)) {
				return owner.GetType().FullName + "." + code;
			}
			
			return owner.GetType().FullName + "." + memberName + "." + code;
		}

		public static bool Evaluate(object value, object valueToCompare, CompareValidatorOperator @operator, CompareValidatorOptions options, CultureInfo culture) {
			if (culture == null) {
				culture = CultureInfo.CurrentCulture;
			}

			// A null value matches only Equal or DataTypeCheck against a null operand; every other
			// case, NotEqual included, is false.
			if (value == null) {
				CompareValidatorOperator comparer = @operator;
				return (comparer == CompareValidatorOperator.Equal || comparer == CompareValidatorOperator.DataTypeCheck) && valueToCompare == null;
			}
											
			// For array operands, Equal and DataTypeCheck pass if any element matches, and
			// NotEqual passes only if the value differs from each element; 3 against {1, 3} passes
			// Equal and fails NotEqual. Other operators throw.
			if (valueToCompare is Array) {
				Array values = (Array) valueToCompare;
				switch (@operator) {
					case CompareValidatorOperator.Equal :
						foreach (object obj in values) {
							if (Evaluate(value, obj, @operator, options, culture)) {
								return true;
							}
						}
						return false;
					case CompareValidatorOperator.NotEqual :
						foreach (object obj in values) {
							if (!Evaluate(value, obj, @operator, options, culture)) {
								return false;
							}
						}
						return true;
					case CompareValidatorOperator.DataTypeCheck :
						foreach (object obj in values) {
							if (Evaluate(value, obj, @operator, options, culture)) {
								return true;
							}
						}
						return false;
				}

				throw new ArgumentException(null, "operator");
			}
						
			if (@operator == CompareValidatorOperator.DataTypeCheck) {
				if (valueToCompare == null) {
					throw new ArgumentException(null, "valueToCompare");
				}
				// Compares the value's full type name case-insensitively with the operand's text,
				// so an int passes against "system.int32".
				return string.Compare(value.GetType().FullName, valueToCompare.ToString(), true, culture) == 0;
			}

			if (@operator == CompareValidatorOperator.StartsWith || @operator == CompareValidatorOperator.EndsWith || @operator == CompareValidatorOperator.Contains) {
				if (valueToCompare == null) {
					throw new ArgumentException(null, "valueToCompare");
				}

				// Both sides are converted to text in the given culture; a value with no text form
				// fails, and an operand with none throws.
				string s = value.ChangeType<string>(culture);
				string cv = valueToCompare.ChangeType<string>(culture);
				if (s == null) {
					return false;
				}
				if (cv == null) {
					throw new ArgumentException(null, "valueToCompare");
				}

				bool ignoreCase = (options & CompareValidatorOptions.IgnoreCase) == CompareValidatorOptions.IgnoreCase;
				if (@operator == CompareValidatorOperator.StartsWith) {
					return s.StartsWith(cv, ignoreCase, culture);
				}

				if (@operator == CompareValidatorOperator.EndsWith) {
					return s.EndsWith(cv, ignoreCase, culture);
				}
				
				if (@operator == CompareValidatorOperator.Contains) {
					return culture.CompareInfo.IndexOf(s, cv, ignoreCase ? CompareOptions.IgnoreCase : CompareOptions.None) >= 0;
				}

				return true;
			}
				
			// From here the operand is converted to the value's runtime type before Equals or
			// CompareTo.
			object cvCasted = valueToCompare.ChangeType(value.GetType(), culture);
			switch (@operator) {
				case CompareValidatorOperator.Equal :
				{
					// String equality uses a culture comparer that honours IgnoreCase; other types
					// use Equals.
					if (value.GetType() == typeof(string)) {
						StringComparer comparer = StringComparer.Create(culture, (options & CompareValidatorOptions.IgnoreCase) != 0);
						return comparer.Compare(value, cvCasted) == 0;
					}
					return value.Equals(cvCasted);
				}
				case CompareValidatorOperator.NotEqual :
				{
					if (value.GetType() == typeof(string)) {
						StringComparer comparer = StringComparer.Create(culture, (options & CompareValidatorOptions.IgnoreCase) != 0);
						return !(comparer.Compare(value, cvCasted) == 0);
					}
					return !value.Equals(cvCasted);
				}
			}

			IComparable icv1 = value as IComparable;
			IComparable icv2 = cvCasted as IComparable;

			// Ordering operators need both sides to be IComparable; otherwise a runtime exception
			// with a resource message is thrown.
			if (icv1 == null) {
				throw new GalreToRuntimeException(SR.GetString("valueNotIComparable", value, value.GetType().ToString()));
			}

			if (icv2 == null) {
				throw new GalreToRuntimeException(SR.GetString("valueToCompareNotIComparable", value, value.GetType().ToString()));
			}

			
			switch (@operator) {
				case CompareValidatorOperator.GreaterThan :
					return icv1.CompareTo(icv2) > 0;
				case CompareValidatorOperator.GreaterThanEqual :
					return icv1.CompareTo(icv2) >= 0;
				case CompareValidatorOperator.LessThan :
					return icv1.CompareTo(icv2) < 0;
				case CompareValidatorOperator.LessThanEqual :
					return icv1.CompareTo(icv2) <= 0;
				// Between and BetweenEqual land here and give false; Validate handles them by
				// calling this method with single-bound operators.
				default :
					return false;
			}
		}

		/// <summary>
		/// Instance hook used by Validate for every operator except the Between forms; overriding
		/// it changes those checks.
		/// </summary>
		protected virtual bool Evaluate(object value, CultureInfo culture) {
			return Evaluate(value, ValueToCompare, Operator, Options, culture);
		}

		public override string Validate(string memberName, object value, CultureInfo culture) {
			return Validate(null, memberName, value, culture);
		}
		
		public override string Validate(object owner, string memberName, object value, CultureInfo culture) {
			// These early exits only skip validation; a null value without NullAllowed, or an
			// empty one without EmptyAllowed, still goes on to the comparison.
			if (value == null) {
				if ((Options & CompareValidatorOptions.NullAllowed) == CompareValidatorOptions.NullAllowed) {
					return null;
				}
			} else {
				string s = value.ChangeType<string>(culture);
				if (s == null) {
					if ((Options & CompareValidatorOptions.NullAllowed) == CompareValidatorOptions.NullAllowed) {
						return null;
					}
				} else {
					// Trimming only decides emptiness; the comparison below still uses the
					// untrimmed value.
					if ((Options & CompareValidatorOptions.Trim) == CompareValidatorOptions.Trim) {
						s = s.Trim();
					}

					if ((Options & CompareValidatorOptions.EmptyAllowed) == CompareValidatorOptions.EmptyAllowed && s.Length == 0) {
						return null;
					}
				}
			}
			
			// Between is exclusive: with minimum 1 and maximum 10, both 1 and 10 fail and 5
			// passes; the minimum is checked first, so at most one failure is reported.
			if (Operator == CompareValidatorOperator.Between) {
				if (!Evaluate(value, MinimumValue, CompareValidatorOperator.GreaterThan, Options, culture)) {
					return FailureHandler.Handle(	value, 
													culture, 
													this, 
													GetFailureCode(owner, memberName, FailureCode.Failed),
													memberName,
													value, 
													MinimumValue, 
													CompareValidatorOperator.GreaterThan);
				}
				if (!Evaluate(value, MaximumValue, CompareValidatorOperator.LessThan, Options, culture)) {
					return FailureHandler.Handle(	value, 
													culture, 
													this, 
													GetFailureCode(owner, memberName, FailureCode.Failed),
													memberName,
													value, 
													MaximumValue, 
													CompareValidatorOperator.LessThan);
				}
			} else if (Operator == CompareValidatorOperator.BetweenEqual) {
				// BetweenEqual is inclusive, so 1 and 10 pass for bounds 1 and 10.
				if (!Evaluate(value, MinimumValue, CompareValidatorOperator.GreaterThanEqual, Options, culture)) {
					return FailureHandler.Handle(	value, 
													culture, 
													this, 
													GetFailureCode(owner, memberName, FailureCode.Failed),
													memberName,
													value, 
													MinimumValue, 
													CompareValidatorOperator.GreaterThanEqual);
				}
				if (!Evaluate(value, MaximumValue, CompareValidatorOperator.LessThanEqual, Options, culture)) {
					return FailureHandler.Handle(	value, 
													culture, 
													this, 
													GetFailureCode(owner, memberName, FailureCode.Failed),
													memberName,
													value, 
													MaximumValue, 
													CompareValidatorOperator.LessThanEqual);
				}
			} else if (!this.Evaluate(value, culture)) {
				object cv;
				// For list operands the message gets the elements joined by ", ", so {"a","b"}
				// becomes "a, b".
				if (ValueToCompare is Array) {
					StringBuilder sb = new StringBuilder();
					foreach (object o in (IEnumerable) ValueToCompare) {
						if (sb.Length > 0) {
							sb.Append(", ");
						}
						sb.Append(o);
					}
					cv = sb;
				} else {
					cv = ValueToCompare;
				}
				return FailureHandler.Handle(	value, 
												culture, 
												this, 
												GetFailureCode(owner, memberName, FailureCode.Failed),
												memberName,
												value, 
												cv, 
												Operator);
			}

			// Null means the value passed.
			return null;
		}

		public object ValueToCompare {
			get {
				return _valueToCompare;
			}
			set {
				// Each setter raises PropertyChanged only when the new value differs from the
				// stored one.
				if (value != _valueToCompare) {
					_valueToCompare = value;
					OnPropertyChanged("ValueToCompare");
				}
			}
		}
		
		public object MaximumValue {
			get {
				return _maximumValue;
			}
			set {
				if (value != _maximumValue) {
					_maximumValue = value;
					OnPropertyChanged("MaximumValue");
				}
			}
		}

		public object MinimumValue {
			get {
				return _minimumValue;
			}
			set {
				if (value != _minimumValue) {
					_minimumValue = value;
					OnPropertyChanged("MinimumValue");
				}
			}
		}

		public CompareValidatorOperator Operator {
			get {
				return _operator;
			}
			set {
				if (value != _operator) {
					_operator = value;
					OnPropertyChanged("Operator");
				}
			}
		}

		public CompareValidatorOptions Options {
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
	}
}
