using System;
using System.Collections;
using System.Reflection;

namespace GalreTo.Model
{
    /// <summary>
    /// Represents a property: the type information derived from the declared type and the caches
    /// that the type reset clears.
    /// </summary>
    public partial class Property
    {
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
        Fixed = 2,
    }
}
