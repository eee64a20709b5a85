/*
 * Base for validators that turn a value into an error message, or null when it passes, and that
 * raise PropertyChanged when settings change. Failures are formatted by a failure handler, which
 * falls back to a shared default whenever null is given. The static Validate collects messages
 * into a list of validation exceptions, while the instance Validate and ValidateMember overloads
 * throw instead. ValidateMember reads a named field or property by reflection before validating
 * its value.
 */
namespace GalreTo.Runtime.Rules {
	using System;
	using System.ComponentModel;
	using System.Globalization;
	using System.Reflection;

	using System.Collections;
	using System.Collections.Generic;

	public abstract class ValueValidator : INotifyPropertyChanged {
		public const string MessagePrefix = "CFV";

		public event PropertyChangedEventHandler PropertyChanged;

		private IValueValidationFailureHandler _failureHandler;

		protected ValueValidator() : this(null) {
		}

		protected ValueValidator(IValueValidationFailureHandler failureHandler) {
			if (failureHandler == null) {
				// A null handler always means the shared default, here and in the FailureHandler
				// setter.
				_failureHandler = BaseValueValidationFailureHandler.Default;
			} else {
				_failureHandler = failureHandler;
			}
		}

		public static void Validate(	CultureInfo culture, 
										string memberName,
										IList<GalreToValidationException> results,
										ValueValidator validator,
										object value) {
			Validate(null, culture, memberName, results, validator, value);
		}

		public static void Validate(	object owner,
										CultureInfo culture, 
										string memberName,
										IList<GalreToValidationException> results,
										ValueValidator validator,
										object value) {
			if (memberName == null) {
				throw new ArgumentNullException("memberName");
			}
			
			if (results == null) {
				throw new ArgumentNullException("results");
			}
			
			if (validator == null) {
				throw new ArgumentNullException("validator");
			}

			// Uses the UI culture when none is given, and records a failure as an exception tagged
			// with the member name.
			if (culture == null) {
				culture = CultureInfo.CurrentUICulture;
			}

			string errorMessage = validator.Validate(owner, memberName, value, culture);
			if (errorMessage != null) {
				results.Add(new GalreToValidationException(errorMessage, memberName));
			}
		}

		public IValueValidationFailureHandler FailureHandler {
			get {
				return _failureHandler;
			}
			set {
				if (value != _failureHandler) {
					if (value == null) {
						_failureHandler = BaseValueValidationFailureHandler.Default;
					} else {
						_failureHandler = value;
					}
					this.OnPropertyChanged("FailureHandler");
				}
			}
		}

		/// <summary>
		/// This is the throwing counterpart: any failure message becomes a
		/// GalreToValidationException.
		/// </summary>
		public void Validate(object value) {
			// Validates with no member name and the current UI culture.
			string message = Validate(null, value, CultureInfo.CurrentUICulture);
			if (message != null) {
				throw new GalreToValidationException(message);
			}
		}

		protected virtual void OnPropertyChanged(string propertyName) {
			if (PropertyChanged != null) {
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		
		/// <summary>
		/// By default the owner is dropped. A subclass's implementation of the abstract overload
		/// must not call back into this one unless it also overrides this one, or the two recurse;
		/// CompareValidator overrides both.
		/// </summary>
		public virtual string Validate(object owner, string memberName, object value, CultureInfo culture) {
			return Validate(memberName, value, culture);
		}

		public abstract string Validate(string memberName, object value, CultureInfo culture);

		public void ValidateMember(object instance, string memberName) {
			// A null culture here becomes the current UI culture in the overload below.
			string validationMessage = ValidateMember(instance, null, memberName);
			if (validationMessage != null) {
				throw new GalreToValidationException(validationMessage);
			}
		}
		
		public string ValidateMember(object instance, CultureInfo culture, string memberName) {
			return ValidateMember(instance, culture, memberName, BindingFlags.Public | BindingFlags.FlattenHierarchy | BindingFlags.Instance);
		}
		
		public virtual string ValidateMember(object instance, CultureInfo culture, string memberName, BindingFlags bindingAttr) {
			if (instance == null) {
				throw new ArgumentNullException("instance");
			}

			if (culture == null) {
				culture = CultureInfo.CurrentUICulture;
			}

			// Looks up public instance fields and properties, including inherited ones by default;
			// GetMember throws on a null memberName.
			MemberInfo[] memberInfos = instance.GetType().GetMember(memberName, MemberTypes.Field | MemberTypes.Property, bindingAttr);
			if (memberInfos.Length > 0) {
				// The first member whose value fails returns its message; properties that cannot
				// be read are skipped.
				foreach (MemberInfo memberInfo in memberInfos) {
					string validationMessage = null;
					try {
						PropertyInfo pi = memberInfo as PropertyInfo;
						if (pi != null && pi.CanRead) {
							object value = pi.GetValue(instance, null);
							validationMessage = Validate(instance, memberName, value, culture);
							if (validationMessage != null) {
								return validationMessage;
							}
						} else {
							FieldInfo fi = memberInfo as FieldInfo;
							if (fi != null) {
								object value = fi.GetValue(instance);
								validationMessage = Validate(instance, memberName, value, culture);
								if (validationMessage != null) {
									return validationMessage;
								}
							}
						}
					} catch (Exception ex) {
						// An exception from reading or validating lands here, and the loop moves
						// on to the next member; null is returned if none fails.
						validationMessage = ex.Message;
					}
				}
			}
			
			return null;
		}
	}	
}
