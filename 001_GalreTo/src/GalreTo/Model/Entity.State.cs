/*
 * Holds the private state behind Entity's computed properties, which their getters fill on first
 * read and then reuse. Some cached values are paired with a flag or marker so that a resolved
 * empty result can be told apart from a value not yet looked up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalreTo.Model.Code;
using GalreTo.Model.Persistence;
using GalreTo.Model.UI;

namespace GalreTo.Model
{
    /// <summary>
    /// An entity of the model: the state behind its computed and cached properties.
    /// </summary>
    public sealed partial class Entity
    {
        internal Entity _baseEntity;
        private EntityCollection _ascendants;
        private string[] _allKeyPropertiesClrFullTypeNames;
        /// <summary>
        /// While this array is null, UpdateKeyValues builds all the key arrays together. Once it is
        /// set, none of them is rebuilt, so they keep the same length.
        /// </summary>
        private string[] _allKeyPropertiesNames;
        private Property _displayProperty;
        private Property _displayPropertyValue;
        private string _displayPropertyExpression;
        private Type _clrBaseType;
        private Type _existingBaseType;
        /// <summary>
        /// Set after a lookup is attempted, so a name that resolves to no type is not looked up
        /// again. An unusable type leaves it unset.
        /// </summary>
        private bool _existingBaseTypeResolved;
        internal Hashtable _uniqueConstraints;
        /// <summary>
        /// The MaxCount getter compares this field with a marker value. While it holds that marker,
        /// an attached entity reads the attribute on each access.
        /// </summary>
        private int _maxCount;
        private int _hasManyToManyRelations = -1;
        private int _manyToManyFullNames = -1;
        private int _propertySortOrder;
        private string _internalErrorEntityName;
        private List<string> _implementsInterfaces;
        private string _persistenceName;
        private MethodCollection _allMethods;
        private MethodCollection _loadMethods;
        private Method _loadByKeyMethod;
        private Method _loadAllMethod;
        private Method _searchAllMethod;
        private Method _loadByCollectionKeyMethod;
        private Property _collectionKeyProperty;
        private RendererCollection _setRenderers;
        private bool _isDerived;
        private bool _isProjectDerived;
        private Entity _rootEntity;
        private Interface _proxyServiceInterface;
        private Interface _serviceInterface;
        private View _autoLightWeightView;
        private Property[] _allKeyProperties;
        private Procedure _saveProcedure;
        private Procedure _deleteProcedure;
        private bool _importVerified;
    }
}
