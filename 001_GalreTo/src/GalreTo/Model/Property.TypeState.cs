using System;
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Xml;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model
{
    /// <summary>
    /// Represents a property: the type information derived from the declared type and the caches
    /// that the type reset clears.
    /// </summary>
    public partial class Property
    {
        // whether the element allows a reserved name (read once)
        private bool? _useReservedNames;

        // set once the declared relation of the property has been built
        private bool _relationBuilt;

        // the index given to the next child node (rule, imported property fragment)
        private int _childNodeIndex;

        private bool _isComputed;
        private string _persistenceLightWeightTransposeFormat;
        private string _persistenceShortName;
        private bool _existingEnumerationTypeResolved;
        private int _existingPropertyIndex = -1;
        private string _resolvedTypeName;

        private string _clrFullTypeName;
        private string _clrAssemblyName;
        private string _userTypeName;
        private string _persistenceTypeName;
        private PropertyInfo mNativeMemberInfo;
        private PropertyInfo _existingProperty;
        private PropertyCategory mPropertyCategory;
        private int mBaseSize;
        private int mEstimatedSize;
        private int _estimatedMaxSize = -1;
        private int _estimatedMinSize = -1;
        private int _persistenceSize = -1;
        private bool mIsLengthIndependentOfType;
        private bool mIsUnsigned;
        private bool mIsUnbounded;
        private bool mBoundary;
        private bool _isNullableResolved;
        private bool? _nullableValue;
        private bool _isUITypeResolved;
        private bool _isUserTypeResolved;
        private Enumeration _enumerationValue;
        private Entity _entityValue;
        private object _typeValue;
        private int _maxCount = -1;
        private int _sortOrder = -1;
        private int _defaultSortOrder = -1;
        private int _ordinal;
        private bool _canBeSimpleKey;
        private bool _canBeNullKey;
        private Hashtable _indices;
        private Hashtable _uniqueConstraints;
        private ViewProperty _autoLightWeightViewProperty;
        private int _maxLengthValue;
        private object _typedDefaultValue;
        private Type _existingEnumerationType;
        private int _isCollectionKey = -1;
        private int _isKey = -1;
        private int _isReadOnlyValue = -1;
        private string _loadMethodName;
        private string _choiceMethodName;
        private bool _isValueTypeSpecified;

        /// <summary>
        /// Gets a setting of the property: the attribute of the user type's element when that has
        /// it (it takes precedence), else the value read from the property's own element.
        /// </summary>
        internal string GetStringValue(string name, string value)
        {
            if (_sourceElement != null)
            {
                XmlAttribute attribute = _sourceElement.Attributes[name];
                if (attribute != null)
                    return attribute.Value;
            }
            return value;
        }

        /// <summary>
        /// Gets a boolean setting of the property, as <see cref="GetStringValue"/> does.
        /// </summary>
        internal bool GetBooleanValue(string name, bool value)
        {
            string text = GetStringValue(name, null);
            return text != null ? ConvertUtilities.ToBoolean(text, value) : value;
        }

        /// <summary>
        /// Gets an integer setting of the property, as <see cref="GetStringValue"/> does.
        /// </summary>
        internal int GetInt32Value(string name, int value, IFormatProvider provider)
        {
            string text = GetStringValue(name, null);
            int result;
            return text != null && int.TryParse(text, NumberStyles.Integer, provider, out result) ? result : value;
        }

        /// <summary>
        /// Gets the property of that name declared by one of the project entities the entity
        /// derives from (nearest first), or null; used to report a name declared twice along an
        /// inheritance chain.
        /// </summary>
        internal static Property GetProperty(Entity entity, string name)
        {
            if (entity == null || name == null)
                return null;

            int guard = entity.Project == null ? 0 : entity.Project.Entities.Count;
            Entity current = entity.IsProjectDerived ? entity.BaseEntity : null;
            while (current != null && !ReferenceEquals(current, entity) && guard-- > 0)
            {
                Property property = current.Properties[name];
                if (property != null)
                    return property;

                current = current.IsProjectDerived ? current.BaseEntity : null;
            }

            return null;
        }

        /// <summary>
        /// Marks or unmarks the property as its entity's collection key (the cached value; the
        /// element keeps its own attribute).
        /// </summary>
        internal void SetCollectionKey(bool value)
        {
            _isCollectionKey = value ? 1 : 0;
        }

        /// <summary>
        /// Gets the type name a property without one takes: the project's default property type
        /// name, else the built-in default.
        /// </summary>
        internal static string GetDefaultTypeName(Property property)
        {
            if (property != null && property.Project != null && !string.IsNullOrEmpty(property.Project.DefaultPropertyTypeName))
                return property.Project.DefaultPropertyTypeName;

            return Project.DefaultDefaultPropertyTypeName;
        }

        /// <summary>
        /// Tells the listeners that the type-dependent values are to be read again.
        /// </summary>
        private void OnTypeInformationReset()
        {
            OnPropertyChanged("TypeName");
            OnPropertyChanged("ClrFullTypeName");
        }
    }

    /// <summary>
    /// Kinds a property may belong to besides its type.
    /// </summary>
    [Flags]
    public enum PropertyCategory
    {
        None = 0,

        /// <summary>
        /// The property holds a user's login name.
        /// </summary>
        UserLogin = 1,

        /// <summary>
        /// The property's editor kind is fixed and not derived from its type.
        /// </summary>
        Fixed = 2
    }
}
