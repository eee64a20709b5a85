using System;
using System.Globalization;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Rules {
    /// <summary>Represents an Url validator.</summary>
    public class UrlValidator : SimpleStringValidator {
        private string[] _validSchemes;
        private string[] _validHostNames;
        private UriHostNameType[] _validHostNameTypes;
        private int[] _validPorts;
        private UriKind _kind = UriKind.Absolute;

        /// <summary>Defines the specific <see cref="UrlValidator"/> failure codes.</summary>
        public enum FailureCode {
            /// <summary>
            /// Null value failure.
            /// </summary>
            Null,
            /// <summary>
            /// Empty string failure.
            /// </summary>
            Empty,
            /// <summary>
            /// General failure.
            /// </summary>
            Failed,
            /// <summary>
            /// Invalid scheme failure.
            /// </summary>
            InvalidScheme,
            /// <summary>
            /// Invalid port failure.
            /// </summary>
            InvalidPort,
            /// <summary>
            /// Invalid host name failure.
            /// </summary>
            InvalidHostName,
            /// <summary>
            /// Invalid host name type failure.
            /// </summary>
            InvalidHostNameType,
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UrlValidator"/> class.
        /// </summary>
        /// <param name="failureHandler">The failure handler.</param>
        /// <param name="kind">The kind.</param>
        /// <param name="validSchemes">The valid schemes.</param>
        /// <param name="validPorts">The valid ports.</param>
        /// <param name="validHostNames">The valid host names.</param>
        /// <param name="validHostNameTypes">The valid host name types.</param>
        /// <param name="options">The options.</param>
        public UrlValidator(IValueValidationFailureHandler failureHandler, [RuleParameter(UriKind.Absolute)] UriKind kind, string validSchemes, string validPorts, string validHostNames, string validHostNameTypes, StringValidatorOptions options)
            : base(failureHandler, options) {
            // Each list is parsed from a comma-separated string; an empty list leaves that check
            // off.
            _validSchemes = ConvertUtilities.SplitToList<string>(validSchemes, ',').ToArray();
            _validPorts = ConvertUtilities.SplitToList<int>(validPorts, ',').ToArray();
            _validHostNames = ConvertUtilities.SplitToList<string>(validHostNames, ',').ToArray();
            _validHostNameTypes = ConvertUtilities.SplitToList<UriHostNameType>(validHostNameTypes, ',').ToArray();
            _kind = kind;
        }

        /// <summary>
        /// Determines whether the specified string is valid. (Derived classes can override this method).
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <param name="memberName">Name of the member.</param>
        /// <param name="value">The value.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Non-<see langword="null"/> string if invalid. <see langword="null"/> if valid.</returns>
        protected override string ValidateString(object owner, string memberName, string value, CultureInfo culture) {
            // Null and empty pass here; the base class is expected to apply the null and empty
            // options.
            if (string.IsNullOrEmpty(value)) {
                return null;
            }

            Uri uri;

            // The Kind property is used, not the field, so an override in a derived class decides
            // how the string is parsed.
            if (!Uri.TryCreate(value, Kind, out uri)) {
                return FailureHandler.Handle(value, culture, this, GetFailureCode(owner, memberName, FailureCode.Failed), memberName, value);
            }

            // Scheme, port and host checks apply only to absolute URIs; a relative URI that parses
            // is always accepted.
            if (uri.IsAbsoluteUri) {
                if (_validSchemes != null && _validSchemes.Length > 0) {
                    bool found = false;
                    foreach (string validScheme in _validSchemes) {
                        // Schemes and host names are compared ordinal and case-insensitively.
                        if (string.Compare(validScheme, uri.Scheme, StringComparison.OrdinalIgnoreCase) == 0) {
                            found = true;
                            break;
                        }
                    }
                    if (!found) {
                        return FailureHandler.Handle(value, culture, this, GetFailureCode(owner, memberName, FailureCode.InvalidScheme), memberName, value, ConvertUtilities.Concatenate(_validSchemes, ", "));
                    }
                }

                if (_validPorts != null && _validPorts.Length > 0) {
                    bool found = false;
                    foreach (int validPort in _validPorts) {
                        if (validPort == uri.Port) {
                            found = true;
                            break;
                        }
                    }
                    if (!found) {
                        // The list of allowed values is joined into the message so the user can
                        // see what is accepted.
                        return FailureHandler.Handle(value, culture, this, GetFailureCode(owner, memberName, FailureCode.InvalidPort), memberName, value, ConvertUtilities.Concatenate(_validPorts, ", "));
                    }
                }

                if (_validHostNames != null && _validHostNames.Length > 0) {
                    bool found = false;
                    foreach (string validHostName in _validHostNames) {
                        if (string.Compare(validHostName, uri.Host, StringComparison.OrdinalIgnoreCase) == 0) {
                            found = true;
                            break;
                        }
                    }
                    if (!found) {
                        return FailureHandler.Handle(value, culture, this, GetFailureCode(owner, memberName, FailureCode.InvalidHostName), memberName, value, ConvertUtilities.Concatenate(_validHostNames, ", "));
                    }
                }

                if (_validHostNameTypes != null && _validHostNameTypes.Length > 0) {
                    bool found = false;
                    foreach (UriHostNameType validHostNameType in _validHostNameTypes) {
                        if (validHostNameType == uri.HostNameType) {
                            found = true;
                            break;
                        }
                    }
                    if (!found) {
                        return FailureHandler.Handle(value, culture, this, GetFailureCode(owner, memberName, FailureCode.InvalidHostNameType), memberName, value, ConvertUtilities.Concatenate(_validHostNameTypes, ", "));
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets or sets the valid host name types.
        /// </summary>
        /// <value>The valid host name types.</value>
        public virtual UriHostNameType[] ValidHostNameTypes {
            get {
                return _validHostNameTypes;
            }
            // These setters replace the array without comparing values, so the change is raised on
            // every set.
            set {
                _validHostNameTypes = value;
                OnPropertyChanged("ValidHostNameTypes");
            }
        }

        /// <summary>
        /// Gets or sets the valid host names.
        /// </summary>
        /// <value>The valid host names.</value>
        public virtual string[] ValidHostNames {
            get {
                return _validHostNames;
            }
            set {
                _validHostNames = value;
                OnPropertyChanged("ValidHostNames");
            }
        }

        /// <summary>
        /// Gets or sets the valid ports.
        /// </summary>
        /// <value>The valid ports.</value>
        public virtual int[] ValidPorts {
            get {
                return _validPorts;
            }
            set {
                _validPorts = value;
                OnPropertyChanged("ValidPorts");
            }
        }

        /// <summary>
        /// Gets or sets the valid schemes.
        /// </summary>
        /// <value>The valid schemes.</value>
        public virtual string[] ValidSchemes {
            get {
                return _validSchemes;
            }
            set {
                _validSchemes = value;
                OnPropertyChanged("ValidSchemes");
            }
        }

        /// <summary>
        /// Gets or sets the kind of Url.
        /// </summary>
        /// <value>The kind of Url.</value>
        public virtual UriKind Kind {
            get {
                return _kind;
            }
            set {
                if (value != _kind) {
                    _kind = value;
                    OnPropertyChanged("Kind");
                }
            }
        }
    }
}
