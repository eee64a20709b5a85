using System;
using System.Globalization;

using GalreTo.Runtime.Web.UI.WebControls;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.SharePoint.WebControls;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// GalreTo enumeration descriptor.
    /// </summary>
    public class GalreToEnumerationDescriptor : IFormattable, IEquatable<GalreToEnumerationDescriptor>, Design.IDisplayable, INamed, IProjectObject
    {
        #region Fields

        private GalreToProjectDescriptor _project;
        private Type _enumerationType;
        private string _textResourceKey;
        private string _defaultText;
        private string _name;
        private EnumerationOptions _options;
        /// <summary>
        /// The constructor rejects null here, but the array may be empty. In that case MapName
        /// always returns defaultValue.
        /// </summary>
        private GalreToEnumerationCultureMapping[] _cultureMappings;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToEnumerationDescriptor"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="textResourceKey">The text resource key.</param>
        /// <param name="enumerationType">Type of the enumeration.</param>
        /// <param name="options">The options.</param>
        /// <param name="cultureMappings">The culture mappings.</param>
        public GalreToEnumerationDescriptor(string name, string textResourceKey, Type enumerationType, EnumerationOptions options, GalreToEnumerationCultureMapping[] cultureMappings)
        {
            if (enumerationType == null)
                throw new ArgumentNullException("enumerationType");

            if (cultureMappings == null)
                throw new ArgumentNullException("cultureMappings");

            _name = name;
            _textResourceKey = textResourceKey;
            _defaultText = ConvertUtilities.Decamelize(name);
            _options = options;
            _enumerationType = enumerationType;
            _cultureMappings = cultureMappings;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public virtual string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public virtual string DisplayName
        {
            get 
            {
                return Project.GetResourceString(_textResourceKey, _defaultText);
            }
        }

        /// <summary>
        /// Gets the text resource key used to get the display name.
        /// </summary>
        /// <value>The key.</value>
        public string Key
        {
            get 
            {
                return _textResourceKey;
            }
        }

        /// <summary>
        /// Maps the name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>A <see cref="System.String"/> containing the mapped name.</returns>
        public string MapName(string name)
        {
            return MapName(name, name);
        }

        /// <summary>
        /// Maps the name.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>A <see cref="System.String"/> containing the mapped name.</returns>
        public string MapName(string name, string defaultValue)
        {
            return MapName(null, name, defaultValue);
        }

        /// <summary>
        /// Maps the name.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="name">The name.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>A <see cref="System.String"/> containing the mapped name.</returns>
        public string MapName(CultureInfo culture, string name, string defaultValue)
        {
            if (culture == null)
                culture = CultureInfo.CurrentUICulture;

            // Mappings are compared by culture equality, so an exact culture match is required: a
            // "fr-FR" culture does not match a mapping for "fr". When several mappings share a
            // culture, the first that yields a non-null name wins.
            foreach (GalreToEnumerationCultureMapping mapping in _cultureMappings)
                if (culture.Equals(mapping.Culture))
                {
                    // A null default is passed here so that a miss can be told apart from a hit
                    // and the loop can fall through to the caller's defaultValue.
                    string s = mapping.EnumCulture.MapName(name, null);
                    if (s != null)
                        return s;
                }

            return defaultValue;
        }

        /// <summary>
        /// Gets the culture mappings.
        /// </summary>
        /// <value>The culture mappings.</value>
        public virtual GalreToEnumerationCultureMapping[] CultureMappings
        {
            get
            {
                return _cultureMappings;
            }
        }

        /// <summary>
        /// Gets the options.
        /// </summary>
        /// <value>The options.</value>
        public virtual EnumerationOptions Options
        {
            get
            {
                return _options;
            }
        }

        /// <summary>
        /// Gets the type of the enumeration.
        /// </summary>
        /// <value>The type of the enumeration.</value>
        public Type EnumerationType
        {
            get
            {
                return _enumerationType;
            }
        }

        /// <summary>
        /// Gets the project.
        /// </summary>
        /// <value>The project.</value>
        public GalreToProjectDescriptor Project
        {
            get
            {
                return _project;
            }
            internal set
            {
                _project = value;
            }
        }

        #endregion

        #region Methods

        #region Object Members

        /// <summary>
        /// Serves as a hash function for this type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="T:System.Object"></see>.</returns>
        public override int GetHashCode()
        {
            // Equality and the hash code depend only on the enumeration type. Two descriptors with
            // different names or mappings for the same type are therefore equal.
            return _enumerationType.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"></see> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"></see> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="System.Object"></see> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as GalreToEnumerationDescriptor);
        }

        /// <summary>
        /// Determines whether the specified <see cref="GalreToEnumerationDescriptor"/> is equal to this instance.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="GalreToEnumerationDescriptor"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool Equals(GalreToEnumerationDescriptor other)
        {
            if (object.ReferenceEquals(other, null))
                return false;

            return _enumerationType.Equals(other._enumerationType);
        }

        #endregion

        #region IFormattable Members

        /// <summary>
        /// Returns the formatted value.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="formatProvider">The format provider.</param>
        /// <returns>A <see cref="System.String"/> containing the formatted value.</returns>
        public virtual string ToString(string format, IFormatProvider formatProvider)
        {
            if (string.IsNullOrEmpty(format))
                return this.ToString();

            return ConvertUtilities.Format(this, format, formatProvider);
        }

        #endregion

        #endregion
    }

    #region GalreToEnumerationCultureMapping

    /// <summary>
    /// GalreTo enumeration culture mapping.
    /// </summary>
    public class GalreToEnumerationCultureMapping
    {
        #region Fields

        private CultureInfo _culture;
        private EnumCulture _enumCulture;
        private Pair<string, string>[] _mappings;
        private string _enumControlMappings;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GalreToEnumerationCultureMapping"/> class.
        /// </summary>
        /// <param name="culture">The culture.</param>
        /// <param name="mappings">The mappings.</param>
        public GalreToEnumerationCultureMapping(CultureInfo culture, params Pair<string, string>[] mappings)
        {
            if (culture == null)
                throw new ArgumentNullException("culture");
            
            _culture = culture;
            // mappings may be null, for example if null is passed explicitly. EnumControlMappings
            // then throws on first access.
            _mappings = mappings;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the culture.
        /// </summary>
        /// <value>The culture.</value>
        public CultureInfo Culture
        {
            get
            {
                return _culture;
            }
        }

        /// <summary>
        /// Gets the mappings.
        /// </summary>
        /// <value>The mappings.</value>
        public Pair<string, string>[] Mappings
        {
            get 
            {
                return _mappings;
            }
        }

        /// <summary>
        /// Gets the enum culture.
        /// </summary>
        /// <value>The enum culture.</value>
        public EnumCulture EnumCulture
        {
            get
            {
                if (_enumCulture == null)
                {
                    _enumCulture = new EnumCulture();
                    _enumCulture.Name = Culture.Name;
                    // The EnumCulture is built once from the cached mapping string. Because the
                    // Mappings array is exposed, later changes to it are not reflected here.
                    _enumCulture.Mappings = this.EnumControlMappings;
                }

                return _enumCulture;
            }
        }

        /// <summary>
        /// Gets the enum control mappings.
        /// </summary>
        /// <value>The enum control mappings.</value>
        public string EnumControlMappings
        {
            get
            {
                if (_enumControlMappings == null)
                {
                    // Builds "key=value" pairs separated by ';'. A value that contains ';' is
                    // wrapped in double quotes, so A→"x" and B→"y;z" become A=x;B="y;z". Keys are
                    // never quoted, and a null Second throws.
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    foreach (Pair<string, string> p in _mappings)
                    {
                        if (sb.Length > 0)
                            sb.Append(';');

                        sb.Append(p.First);
                        if (p.Second.IndexOf(';') >= 0)
                        {
                            sb.Append("=\"");
                            sb.Append(p.Second);
                            sb.Append('\"');
                        }
                        else
                        {
                            sb.Append('=');
                            sb.Append(p.Second);
                        }
                    }

                    _enumControlMappings = sb.ToString();
                }

                return _enumControlMappings;
            }
        }

        #endregion
    }

    #endregion
}
