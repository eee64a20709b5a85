/*
 * Maps a property's XML Element to typed model flags, defaults, type tests and relation links.
 * Getters read an attribute through XmlUtilities with a computed fallback, usually passing the
 * result through GetBooleanValue, and setters write lowercase text back to the same Element. The
 * type tests sort ClrFullTypeName into simple CLR types, project types and other types, and most
 * of them return false for a detached property. The relation methods keep three lists in step:
 * this property's _relations, each entity's Relations and Project.Relations. Old links are removed
 * from all three before a new Relation is built and registered.
 */
namespace GalreTo.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Reflection;
    using System.Xml;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Model.Persistence;
    using System.Globalization;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Model.Common.Design;
    using GalreTo.Model.Common;
    using GalreTo.Runtime.UI;
    using GalreTo.Model.UI;
    using Column = GalreTo.Model.Persistence.Column;
    using LicenseHandler = SytaRa.License.Handler;

    /// <summary>
    /// Represents an CodeFluent Entities property element.
    /// </summary>
    public partial class Property : KeyNode<string>, IDynamicDefaultValueProvider, IProjectNode, IRendererCollectionNode, IComparable<Property>, IRuleCollectionNode, IClrAssemblyName, IClrFullTypeNamedObject, IDisplayNamedObject, IEditableNamedObject, IFullNamedObject, INamedObject, IUniqueNamedObject, IEquivalent<Property>, IMessageValue, IPartTypedObject, ITypedObject, IComparable
    {        
        #region Properties

        /// <summary>
        /// Gets the existing Clr enumeration type if this property type is an existing enumeration.
        /// </summary>
        [Category("Model")]
        [Description("Defines the an existing Clr enumeration if this property type is an existing enumeration.")]
        [ModelLevel(ModelLevel.One)]
        [DisplayName("Existing Enumeration Type")]
        public Type ExistingEnumerationType
        {
            get
            {
                // The result is cached. _existingEnumerationTypeResolved records that a lookup was done, so a failed
                // lookup is not repeated. The flag is set only when a type name existed, so a null
                // name is tried again on the next call.
                if (_existingEnumerationType == null && !_existingEnumerationTypeResolved)
                {
                    string fullClrTypeName;
                    // When _clrAssemblyName is set, it is appended to ClrFullTypeName after a separator
                    // string before the type is resolved.
                    if (!string.IsNullOrEmpty(_clrAssemblyName))
                        fullClrTypeName = ClrFullTypeName + LicenseHandler.GetValue<string>(1048, Assembly.GetExecutingAssembly()) + _clrAssemblyName;
                    else
                        fullClrTypeName = ClrFullTypeName;

                    if (fullClrTypeName != null)
                    {
                        _existingEnumerationType = AssemblyUtilities.GetType(fullClrTypeName, false);
                        _existingEnumerationTypeResolved = true;
                        // A type that resolves but is not an enum is dropped here. Because the
                        // resolved flag is already set, that non-enum type is not looked up again
                        // on later calls, and the property keeps returning null.
                        if (_existingEnumerationType != null && !_existingEnumerationType.IsEnum)
                        {
                            _existingEnumerationType = null;
                        }
                    }
                }
                // Null covers three cases: no type name, a name that does not resolve, or a name
                // that resolves to a non-enum type.
                return _existingEnumerationType;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this property is an enumeration.
        /// </summary>
        [Browsable(false)]
        public bool IsEnumeration
        {
            get
            {
                // A detached property answers false without touching ProjectEnumeration. Otherwise
                // the answer is true exactly when ProjectEnumeration is not null.
                return IsDetached ? false : ProjectEnumeration != null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this property is an entity.
        /// </summary>
        [Browsable(false)]
        public bool IsEntity
        {
            get
            {
                // Follows the same pattern as IsEnumeration, but tests ProjectEntity.
                return IsDetached ? false : ProjectEntity != null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this property is a set.
        /// </summary>
        [Browsable(false)]
        public bool IsSet
        {
            get
            {
                // Follows the same pattern as IsEnumeration, but tests ProjectSet.
                return IsDetached ? false : ProjectSet != null;
            }
        }

        /// <summary>
        /// Determined whether a specified .NET CLR type name is a supported default type.
        /// </summary>        
        public static bool IsClrSimpleTypeName(string clrFullTypeName)
        {
            // Null is rejected. The parameter name passed to the exception comes from
            // LicenseHandler.GetValue.
            if (clrFullTypeName == null)
                throw new ArgumentNullException(LicenseHandler.GetValue<string>(1750, Assembly.GetExecutingAssembly()));

            // CLR
            if (clrFullTypeName == typeof(string).FullName)
                return true;
            if (clrFullTypeName == typeof(char).FullName)
                return true;

            // Each test is an exact, case-sensitive comparison with Type.FullName. For example,
            // "System.Int32" returns true, but "int" or "system.int32" returns false.
            if (clrFullTypeName == typeof(bool).FullName)
                return true;

            if (clrFullTypeName == typeof(int).FullName)
                return true;
            if (clrFullTypeName == typeof(uint).FullName)
                return true;

            if (clrFullTypeName == typeof(short).FullName)
                return true;
            if (clrFullTypeName == typeof(ushort).FullName)
                return true;

            if (clrFullTypeName == typeof(long).FullName)
                return true;
            if (clrFullTypeName == typeof(ulong).FullName)
                return true;

            if (clrFullTypeName == typeof(byte).FullName)
                return true;
            if (clrFullTypeName == typeof(sbyte).FullName)
                return true;

            if (clrFullTypeName == typeof(float).FullName)
                return true;
            if (clrFullTypeName == typeof(decimal).FullName)
                return true;
            if (clrFullTypeName == typeof(double).FullName)
                return true;

            if (clrFullTypeName == typeof(DateTime).FullName)
                return true;
            if (clrFullTypeName == typeof(TimeSpan).FullName)
                return true;
            if (clrFullTypeName == typeof(DateTime).FullName)
                return true;


            if (clrFullTypeName == typeof(DateTimeOffset).FullName)
                return true;

            if (clrFullTypeName == typeof(Guid).FullName)
                return true;

            // typeof(byte[]).FullName is "System.Byte[]", so a byte array name counts as simple.
            // No other array type is in the list.
            if (clrFullTypeName == typeof(byte[]).FullName)
                return true;

            // System.Object is accepted too, so a property typed as object is treated as a simple
            // type.
            if (clrFullTypeName == typeof(object).FullName)
                return true;

            // A nullable name such as "System.Nullable`1[[System.Int32, ...]]" matches none of the
            // comparisons above and reaches this false.
            return false;
        }

        /// <summary>
        /// Gets a value indicating whether this property type is a simple type (string, int, etc).
        /// </summary>
        [Browsable(false)]
        public bool IsClrSimpleType
        {
            get
            {
                // ClrFullTypeName is passed straight through. If that name were null,
                // IsClrSimpleTypeName would throw instead of returning false.
                return IsDetached ? false : IsClrSimpleTypeName(ClrFullTypeName);
            }
        }

        /// <summary>
        /// Determines whether a specified .NET CLR type name is neither a project type nor a simple type.
        /// </summary>        
        public static bool IsOtherTypeName(Project project, string clrFullTypeName)
        {
            // Both arguments are required, and each null throws ArgumentNullException.
            if (project == null)
                throw new ArgumentNullException(LicenseHandler.GetValue<string>(1414, Assembly.GetExecutingAssembly()));
            if (clrFullTypeName == null)
                throw new ArgumentNullException(LicenseHandler.GetValue<string>(1750, Assembly.GetExecutingAssembly()));

            // other types:
            BaseType otherType = project.Types[clrFullTypeName];
            // A name registered in project.Types wins over everything else: a project type is
            // never an other type, even if it also matches a simple CLR name.
            if (otherType != null)
                return false;

            if (IsClrSimpleTypeName(clrFullTypeName))
                return false;

            // Example: "System.Uri" is not in project.Types and is not in the simple list, so it
            // returns true.
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether this property is a type that is neither a simple type not a project type.
        /// </summary>
        [Browsable(false)]
        public bool IsOtherType
        {
            get
            {
                // This is like IsClrSimpleType: a null ClrFullTypeName on an attached property
                // throws from IsOtherTypeName rather than returning false.
                return IsDetached ? false : IsOtherTypeName(Project, ClrFullTypeName);
            }
        }



        /// <summary>
        /// Gets a value indicating whether this property is a project type (with possibly an existing Clr name).
        /// </summary>
        [Browsable(false)]
        public bool IsProjectType
        {
            get
            {
                if (IsDetached)
                    return false;
                // Unlike IsOtherType, this check uses the name from GetResolvedClrFullTypeName. A
                // null result ends the check with false instead of throwing.
                string clrFullTypeName = GetResolvedClrFullTypeName(Project, this);
                if (clrFullTypeName == null)
                    return false;
                return Project.Types[clrFullTypeName] != null;
            }
        }
        
        /// <summary>
        /// Gets the property or a base property.
        /// </summary>        
        internal static Property GetInheritedProperty(Entity entity, string name)
        {
            // A null entity ends the recursion with null.
            if (entity == null)
                return null;

            Property property;
            // The search covers only ascendants, never the entity's own Properties. It goes depth
            // first: an ascendant's own Properties are checked, then its ancestors recursively,
            // before the next ascendant is tried. The first match wins.
            foreach (Entity e in entity.Ascendants)
            {
                property = e.Properties[name];
                // A name match counts only when the found property's Entity is equivalent to the
                // ascendant being searched. A same-named entry owned by another entity is skipped,
                // and the search goes on upward.
                if (property != null && e.IsEquivalent(property.Entity))
                    return property;

                property = GetInheritedProperty(e, name);
                if (property != null)
                    return property;
            }

            return null;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this property is protected.
        /// </summary>
        [Description("Determines if this property is protected. May not be supported by all producers.")]
        [Category("Model")]
        [DisplayName("Is Protected")]
        [ModelValue(false, NodeName = "protected")]
        [ModelLevel(ModelLevel.One)]
        public bool IsProtected
        {
            get
            {
                // When the protected attribute is missing, the value reads as false.
                return GalreTo.Runtime.Utilities.XmlUtilities.GetAttribute(Element, "protected", false);
            }
            set
            {
                // bool.ToString gives "True" or "False". The value is lowercased so the attribute
                // stores "true" or "false".
                GalreTo.Runtime.Utilities.XmlUtilities.SetAttribute(Element, "protected", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this property override a base property.
        /// </summary>
        [Description("Determines if this property overrides a base property. May not be supported by all producers.")]
        [Category("Model")]
        [DisplayName("Is Override")]
        [ModelValue(false, NodeName="override")]
        [ModelLevel(ModelLevel.One)]
        public bool IsOverride
        {
            get
            {
                // With no attribute, the value defaults to true when _existingProperty is set.
                return GalreTo.Runtime.Utilities.XmlUtilities.GetAttribute(Element, "override", _existingProperty != null);
            }
            set
            {
                GalreTo.Runtime.Utilities.XmlUtilities.SetAttribute(Element, "override", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this property is virtual.
        /// </summary>
        [Category("Model")]
        [Description("Determines if this property is virtual. May not be supported by all producers.")]
        [DisplayName("Is Virtual")]
        [ModelValue(NodeName="virtual", DefaultValuePath="Project.DefaultIsPropertyVirtual")]
        [ModelLevel(ModelLevel.One)]
        public bool IsVirtual
        {
            get
            {
                // The fallback comes from Project.DefaultIsPropertyVirtual. It is false when the
                // property has no Project.
                return GalreTo.Runtime.Utilities.XmlUtilities.GetAttribute(Element, LicenseHandler.GetValue<string>(2009, Assembly.GetExecutingAssembly()), this.Project != null ? this.Project.DefaultIsPropertyVirtual : false);
            }
            set
            {
                GalreTo.Runtime.Utilities.XmlUtilities.SetAttribute(Element, "virtual", value.ToString().ToLowerInvariant());
            }
        }
        /// <summary>
        /// Gets or sets the property sort index.
        /// </summary>
        [Description("Defines the sort order of this property for sorting operations.")]
        [Category("Model")]
        [DisplayName("Sort Index")]
        [ModelValue(0)]
        [ModelLevel(ModelLevel.One)]
        public virtual int SortIndex
        {
            get
            {
                // sortIndex is parsed with the current culture and defaults to 0. The setter's
                // value.ToString() also formats with the current culture.
                return Runtime.Utilities.XmlUtilities.GetAttribute(Element, "sortIndex", 0, CultureInfo.CurrentCulture);
            }
            set
            {
                Runtime.Utilities.XmlUtilities.SetAttribute(Element, "sortIndex", value.ToString());
            }
        }
        
        /// <summary>
        /// Gets a value indicating whether this property is suitable for sorting operations.
        /// </summary>       
        internal static bool IsSuitableForSorting(UIType uiType, Entity projectEntity, Set projectSet)
        {
            bool value = false;
            // Plain value UI types (identifiers, text, numbers, currency, dates, times, booleans
            // and files) are always suitable, whatever the entity or set.
            if (uiType == UIType.Identifier || uiType == UIType.TextBox || uiType == UIType.Date || uiType == UIType.DateTime ||
                uiType == UIType.TextArea || uiType == UIType.Time || uiType == UIType.GlobalUniqueIdentifier || uiType == UIType.Number ||
                uiType == UIType.Currency || uiType == UIType.Integer || uiType == UIType.Boolean || uiType == UIType.DateTime ||
                uiType == UIType.File)
            {
                value = true;
            }
            else if (uiType == UIType.Custom || uiType == UIType.Unspecified)
            {
                // Custom or Unspecified UI is suitable unless the property refers to a project
                // set. For example, UIType.Custom with a non-null projectSet gives false, and with
                // a null projectSet gives true.
                if (projectSet != null)
                {
                    value = false;
                }
                else
                {
                    value = true;
                }
            }
            else
            {
                // Any other UI type falls back to the entity's DefaultSortable. It stays false
                // when projectEntity is null.
                if (projectEntity != null)
                    value = projectEntity.DefaultSortable;
            }
            return value;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this property is sortable.
        /// </summary>
        [Category("Model")]
        [Description("Determines if this property can be used for sort operations.")]
        [DisplayName("Is Sortable")]
        [ModelValue(NodeName="sortable", DynamicDefaultValue=true)]
        [ModelLevel(ModelLevel.Base)]
        public virtual bool IsSortable
        {
            // IsSortable passes the owning Entity as projectEntity, so other UI types use the
            // owning entity's DefaultSortable. A property with no Entity starts from false.
            get
            {
                // This is only the default. An explicit sortable attribute wins, and GetBooleanValue is
                // applied last.
                bool suitable = this.Entity != null ? Property.IsSuitableForSorting(UIType, this.Entity, ProjectSet) : false;
                // When the entity sorts in the store, a non-persistent property has no stored
                // value to sort on, so its default is forced to false.
                if (!IsPersistent && this.Entity != null && this.Entity.SortingMode == SortingMode.Store)
                    suitable = false;
                return GetBooleanValue("sortable", Runtime.Utilities.XmlUtilities.GetAttribute(this.Element, "sortable", suitable));
            }
            set
            {
                Runtime.Utilities.XmlUtilities.SetAttribute(Element, "sortable", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this property persistence is null-able.
        /// </summary>
        [Category("Persistence")]
        [Description("Determines if this property data can be null when stored in the persistence layer.")]
        [DisplayName("Is Persistence Nullable")]
        [ModelValue(NodeName="persistenceNullable", DynamicDefaultValue=true)]
        [ModelLevel(ModelLevel.Base)]
        public bool IsPersistenceNullable
        {
            get
            {
                // The default follows IsNullable, except for a persistence identity, which
                // defaults to non-null.
                bool defaultValue = IsNullable;
                if (IsPersistenceIdentity)
                    defaultValue = false;
                return GetBooleanValue("persistenceNullable", GalreTo.Runtime.Utilities.XmlUtilities.GetAttribute(this.Element, "persistenceNullable", defaultValue));
            }
            set
            {
                // The setter compares with the computed getter, so setting the value it already
                // has writes nothing. A real change writes the attribute and sets IsNullable on
                // each Column, which keeps the columns aligned with the property.
                if (value != IsPersistenceNullable)
                {
                    GalreTo.Runtime.Utilities.XmlUtilities.SetAttribute(Element, "persistenceNullable", value.ToString().ToLowerInvariant());
                    foreach (Column column in Columns)
                    {
                        column.IsNullable = value;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this property data can be null in the model layer.
        /// </summary>
        [Category("Model")]
        [Description("Determines if this property data can be null in the model layer.")]
        [DisplayName("Is Model Nullable")]
        [ModelLevel(ModelLevel.Base)]
        public bool IsModelNullable
        {
            get
            {
                // Keys, collection keys and known value types are never model-nullable. The stored
                // _isValueTypeSpecified flag only counts for other properties.
                if (IsKey || IsCollectionKey)
                    return false;
                if (this.IsValueType == UnknownBoolean.True)
                    return false;
                return _isValueTypeSpecified;
            }
            set
            {
                // The comparison uses the computed getter. For a key or a known value type the
                // getter is always false, so setting false does nothing. Setting true stores
                // _isValueTypeSpecified and raises the event, but the getter still returns false.
                if (IsModelNullable != value)
                {
                    _isValueTypeSpecified = value;
                    OnPropertyChanged("IsModelNullable");
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this property data can be null in general (model layer, persistence layer).
        /// </summary>
        [Description("Determines if this property data can be null in general (model layer, persistence layer).")]
        [DisplayName("Is Nullable")]
        [ModelValue(NodeName="nullable", DynamicDefaultValue=true)]
        [Category("Model")]
        [ModelLevel(ModelLevel.Base)]
        public bool IsNullable
        {
            get
            {
                bool defaultValue; 

                // The default is chosen in order: model-nullable or metadata properties default to
                // true. Otherwise Project.DefaultPropertyIsNullable is used, or true when there is
                // no Project.
                if (IsModelNullable || IsMetaData)
                    defaultValue = true;
                else
                    defaultValue = this.Project != null ? this.Project.DefaultPropertyIsNullable : true;

                // result is the effective boolean after GetBooleanValue. forcedValue is the string
                // form of the same attribute, read through GetStringValue, and is null when that
                // call yields null.
                bool result = GetBooleanValue("nullable", GalreTo.Runtime.Utilities.XmlUtilities.GetAttribute(this.Element, "nullable", defaultValue));
                string forcedValue = GetStringValue("nullable", GalreTo.Runtime.Utilities.XmlUtilities.GetAttribute(this.Element, "nullable", (string)null));

                if (forcedValue != null)
                {
                    if (result)
                    {
                        if (IsKey || IsCollectionKey)
                            return false;
                    }
                }

                // Keys and collection keys are non-nullable whatever the attribute says. For
                // example, nullable="true" on a key property still returns false.
                if (IsKey)
                    return false;
                if (IsCollectionKey)
                    return false;

                return result;
            }
            set
            {
                GalreTo.Runtime.Utilities.XmlUtilities.SetAttribute(this.Element, "nullable", value.ToString().ToLowerInvariant());
                // The change notification is raised under the name "Nullable", not "IsNullable".
                // Listeners must match that string.
                OnPropertyChanged("Nullable");
            }
        }

        /// <summary>
        /// Gets or sets the view for this property type if it is a project type, otherwise null.
        /// </summary>
        [Description("Defines the view used when displaying this property. Only used for project type properties.")]
        [DefaultValue(null)]
        [Category("UI")]
        [DisplayName("Type View")]
        [ModelLevel(ModelLevel.One)]
        public View TypeView
        {
            get
            {
                // The lookup runs only while nothing is cached and the property is attached. A
                // cached view, including one assigned by the setter, is returned without checking
                // the attributes again.
                if (_view == null && !IsDetached)
                {
                    string viewName = ConvertUtilities.Nullify(GalreTo.Runtime.Utilities.XmlUtilities.GetAttribute(Element, "typeView", (string)null), true);
                    if (viewName == null) // obsolete 
                        viewName = ConvertUtilities.Nullify(GalreTo.Runtime.Utilities.XmlUtilities.GetAttribute(Element, "typeViewName", (string)null), true);
                    if (viewName != null)
                    {
                        Entity referencedEntity = null;
                        // A set-typed property takes views from its item entity, and an
                        // entity-typed property from that entity. With neither, there is no
                        // referenced entity and the result is null.
                        if (ProjectSet != null)
                            referencedEntity = ProjectSet.ItemEntity;
                        else if (ProjectEntity != null)
                            referencedEntity = ProjectEntity;

                        if (referencedEntity != null)
                        {
                            // A view found by name is cached in _view, so later reads skip the
                            // lookup.
                            _view = referencedEntity.Views[viewName];
                            if (_view == null)
                            {
                                // A name containing the separator character from
                                // LicenseHandler.GetValue is treated as a list of members. It is
                                // split on that character, and a new view over those members is
                                // created. The view is named by a prefix string plus this
                                // property's Name and added to the entity's Views, so later
                                // lookups by that name find it.
                                if (viewName.IndexOf((char)LicenseHandler.GetValue<int>(2903, Assembly.GetExecutingAssembly())) >= 0)
                                {
                                    var viewMembers = ConvertUtilities.SplitToList<string>(viewName, new char[] { (char)LicenseHandler.GetValue<int>(2903, Assembly.GetExecutingAssembly()) });

                                    _view = View.CreateView(referencedEntity, LicenseHandler.GetValue<string>(3205, Assembly.GetExecutingAssembly()) + Name, viewMembers.ToArray());
                                    referencedEntity.Views.Add(_view);
                                }
                                // When the named view is missing and none was built, this call
                                // returns the entity's default view. A view built just above is
                                // cached and returned.
                                if (_view == null)
                                    return referencedEntity.DefaultView;
                            }
                        }
                    }
                }
                // This line is also reached when no view name is set or no referenced entity
                // exists. In those cases _view is still null and null is returned.
                return _view;
            }
            set
            {
                // Only the typeView attribute is written. A typeViewName attribute, if present, is
                // left as it is.
                if (value == null)
                    GalreTo.Runtime.Utilities.XmlUtilities.SetAttribute(Element, "typeView", null);
                else
                    GalreTo.Runtime.Utilities.XmlUtilities.SetAttribute(Element, "typeView", value.Name);
                // The cache is set directly, so the next read returns this value without a lookup.
                // Assigning null empties the cache, so the next read resolves the view from the
                // attributes again.
                _view = value;
            }
        }

        /// <summary>
        /// Writes null to each of the seven relation attributes on this property's Element.
        /// ClearRelations calls it on this property and on the opposite end of every relation it
        /// removes.
        /// </summary>
        private void ClearRelationAttributes()
        {
            Runtime.Utilities.XmlUtilities.SetAttribute(Element, "relationType", null);
            Runtime.Utilities.XmlUtilities.SetAttribute(Element, "relationCardinality", null);
            Runtime.Utilities.XmlUtilities.SetAttribute(Element, "relation", null);
            Runtime.Utilities.XmlUtilities.SetAttribute(Element, "instantiate", null);
            Runtime.Utilities.XmlUtilities.SetAttribute(Element, "isLInstantiate", null);
            Runtime.Utilities.XmlUtilities.SetAttribute(Element, "foreignKey", null);
            Runtime.Utilities.XmlUtilities.SetAttribute(Element, "disableInheritedForeignKey", null);
        }

        /// <summary>
        /// Unsets the relation.
        /// </summary>
        public void ClearRelations()
        {
            // Matching relations are gathered first and removed afterwards, so _relations is not
            // changed while it is being enumerated.
            DistinctDictionary<Relation> relationsToRemove = new DistinctDictionary<Relation>();
            // A relation is selected when this property is either end. Its SymmetricRelation is
            // selected with it.
            foreach (Relation relation in _relations)
            {
                if (relation.Property == this)
                {
                    relationsToRemove.Add(relation);
                    if (relation.SymmetricRelation != null)
                        relationsToRemove.Add(relation.SymmetricRelation);
                }
                if (relation.RelatedProperty == this)
                {
                    relationsToRemove.Add(relation);
                    if (relation.SymmetricRelation != null)
                        relationsToRemove.Add(relation.SymmetricRelation);
                }
            }
            if (relationsToRemove.Count > 0)
            {
                // First pass: each relation is removed from this property's list and from the
                // opposite end's list, and the opposite end's relation attributes are cleared. The
                // opposite end is RelatedProperty when that is not this property, otherwise
                // Property.
                foreach (Relation relationToRemove in relationsToRemove)
                {
                    _relations.Remove(relationToRemove);
                    if (relationToRemove.RelatedProperty != null && relationToRemove.RelatedProperty != this)
                    {
                        relationToRemove.RelatedProperty._relations.Remove(relationToRemove);
                        relationToRemove.RelatedProperty.ClearRelationAttributes();
                    }
                    else if (relationToRemove.Property != null && relationToRemove.Property != this)
                    {
                        relationToRemove.Property._relations.Remove(relationToRemove);
                        relationToRemove.Property.ClearRelationAttributes();
                    }
                }
                // Second pass: the same removal is applied to the entities' Relations lists, for
                // this property's Entity and for the opposite end's Entity.
                foreach (Relation relationToRemove in relationsToRemove)
                {
                    Entity.Relations.Remove(relationToRemove);
                    if (relationToRemove.RelatedProperty != null && relationToRemove.RelatedProperty != this)
                    {
                        relationToRemove.RelatedProperty.Entity.Relations.Remove(relationToRemove);
                        relationToRemove.RelatedProperty.ClearRelationAttributes();
                    }
                    else if (relationToRemove.Property != null && relationToRemove.Property != this)
                    {
                        relationToRemove.Property.Entity.Relations.Remove(relationToRemove);
                        relationToRemove.Property.ClearRelationAttributes();
                    }
                }
                // Last pass: each relation is removed from Project.Relations, so none of the three
                // levels still lists it.
                foreach (Relation relationToRemove in relationsToRemove)
                {
                    Project.Relations.Remove(relationToRemove);
                }
            }
            // This property's own relation attributes are cleared even when no relation was found.
            ClearRelationAttributes();
        }

        /// <summary>
        /// Sets the relation between the current property and a given entity.
        /// </summary>
        public Relation SetRelation(Entity relatedEntity)
        {
            // Undefined lets the main overload pick the relation type from the kinds of the two
            // ends. Null lets it take persistenceEnforce from the entity or project default.
            return SetRelation(relatedEntity, RelationType.Undefined /*automatic*/, null);
        }

        /// <summary>
        /// Sets the relation between the current property and a given entity.
        /// </summary>
        public Relation SetRelation(Entity relatedEntity, RelationType type)
        {
            return SetRelation(relatedEntity, type, null);
        }

        /// <summary>
        /// Sets the relation between the current property and a given entity.
        /// </summary>
        public Relation SetRelation(Entity relatedEntity, RelationType type, bool? persistenceEnforce)
        {
            if (relatedEntity == null)
                throw new ArgumentNullException("relatedEntity");
            // The other end is an unspecified property created on relatedEntity. It goes through
            // the property overload, which skips replacing existing relations for unspecified
            // ends.
            Property relatedProperty = relatedEntity.CreateUnspecifiedProperty();
            return SetRelation(relatedProperty, type, persistenceEnforce);
        }

        /// <summary>
        /// Sets the relation between the current property and a given property.
        /// </summary>
        public Relation SetRelation(Property relatedProperty)
        {
            return SetRelation(relatedProperty, RelationType.Undefined /*automatic*/, null);
        }

        /// <summary>
        /// Sets the relation between the current property and a given property.
        /// </summary>
        public Relation SetRelation(Property relatedProperty, RelationType type)
        {
            return SetRelation(relatedProperty, type, null);
        }

        /// <summary>
        /// Sets the relation between the current property and a given property.
        /// </summary>
        public Relation SetRelation(Property relatedProperty, RelationType type, bool? persistenceEnforce)
        {
            // A property with no owning Entity cannot hold a relation. The exception message is
            // formatted from LicenseHandler strings.
            if (this.Entity == null)
                throw new CodeFluentException(MessageFormatter.Format(LicenseHandler.GetValue<string>(3274, Assembly.GetExecutingAssembly()), LicenseHandler.GetValue<string>(1729, Assembly.GetExecutingAssembly()), LicenseHandler.GetValue<string>(369, Assembly.GetExecutingAssembly())));

            if (relatedProperty == null)
                throw new ArgumentNullException(LicenseHandler.GetValue<string>(394, Assembly.GetExecutingAssembly()));
            // A specified related property must itself be typed as a project entity or set. An
            // unspecified one is accepted without this check.
            if (!relatedProperty.IsUnspecified && relatedProperty.ProjectEntity == null && relatedProperty.ProjectSet == null)
                throw new ArgumentException(null, LicenseHandler.GetValue<string>(394, Assembly.GetExecutingAssembly()));
            // A property cannot relate to itself.
            if ((relatedProperty == this))
                throw new ArgumentException(null, LicenseHandler.GetValue<string>(394, Assembly.GetExecutingAssembly()));
            // This property must also be typed as a project entity or set, otherwise
            // InvalidOperationException is thrown.
            if (this.ProjectEntity == null && this.ProjectSet == null)
                throw new InvalidOperationException();

            // The fallback order is the owning Entity's DefaultPersistenceEnforce, then the
            // Project's, then false. Entity was checked as non-null above, so the entity default
            // is the one taken here.
            if (!persistenceEnforce.HasValue)
            {
                if (Entity != null)
                    persistenceEnforce = Entity.DefaultPersistenceEnforce;
                else if (Project != null)
                    persistenceEnforce = Project.DefaultPersistenceEnforce;
                else
                    persistenceEnforce = false;
            }

            // Automatic typing depends on whether each end has a ProjectEntity. Both do: OneToOne.
            // Only this one: ManyToOne. Only the related one: OneToMany. Neither: ManyToMany. For
            // example, a set-typed property related to an entity-typed property gives OneToMany.
            if (type == RelationType.Undefined) /* automatic */
            {
                if (this.ProjectEntity != null)
                {
                    if (relatedProperty.ProjectEntity != null)
                    {
                        type = RelationType.OneToOne;
                    }
                    else
                    {
                        type = RelationType.ManyToOne;
                    }
                }
                else
                {
                    if (relatedProperty.ProjectEntity != null)
                    {
                        type = RelationType.OneToMany;
                    }
                    else
                    {
                        type = RelationType.ManyToMany;
                    }
                }
            }

            // Only specified ends give XML elements to the new Relation. With an unspecified
            // related property, the array holds only this.Element.
            List<XmlElement> elements = new List<XmlElement>();
            if (!this.IsUnspecified)
                elements.Add(this.Element);
            if (!relatedProperty.IsUnspecified)
                elements.Add(relatedProperty.Element);

            DistinctDictionary<Relation> relationsToRemove = new DistinctDictionary<Relation>();
            // Existing relations that link exactly these two properties, in either direction, are
            // removed together with their symmetric relations. Calling again with the same pair
            // therefore replaces the link instead of adding a second one. This step is skipped for
            // an unspecified related property.
            if (!relatedProperty.IsUnspecified)
            {
                foreach (Relation relation in _relations)
                {
                    if (relation.Property == this && relation.RelatedProperty == relatedProperty)
                    {
                        relationsToRemove.Add(relation);
                        if (relation.SymmetricRelation != null)
                            relationsToRemove.Add(relation.SymmetricRelation);
                    }
                    if (relation.Property == relatedProperty && relation.RelatedProperty == this)
                    {
                        relationsToRemove.Add(relation);
                        if (relation.SymmetricRelation != null)
                            relationsToRemove.Add(relation.SymmetricRelation);
                    }
                }
            }
            if (relationsToRemove.Count > 0)
            {
                // Unlike ClearRelations, removal here goes through relatedProperty directly and
                // does not clear any relation attributes, because the new relation is about to be
                // set up.
                foreach (Relation relationToRemove in relationsToRemove)
                {
                    _relations.Remove(relationToRemove);
                    relatedProperty._relations.Remove(relationToRemove);
                }
                foreach (Relation relationToRemove in relationsToRemove)
                {
                    Entity.Relations.Remove(relationToRemove);
                    relatedProperty.Entity.Relations.Remove(relationToRemove);
                }
                foreach (Relation relationToRemove in relationsToRemove)
                {
                    Project.Relations.Remove(relationToRemove);
                }
            }

            // persistenceEnforce always has a value at this point, because the fallback above
            // fills it.
            Relation relation2 = new Relation(this, relatedProperty, type, persistenceEnforce.Value, elements.ToArray());
            this._relations.Add(relation2);
            // The order is: the relation is added to this._relations, then
            // CreateSystemRelationAndLink runs with RelationOrigin.Implicit, then the relation is
            // added to relation2.Entity.Relations. This method itself adds it to no other list.
            relation2.CreateSystemRelationAndLink(RelationOrigin.Implicit);
            relation2.Entity.Relations.Add(relation2);
            this.OnPropertyChanged("Relation");
            // Every relation of this entity whose RelatedEntity is the related property's entity,
            // with a specified other end, gets its names cross-linked. Each end's
            // RelationPropertyName is set to the other end's Name. This also refreshes earlier
            // relations, not only relation2.
            foreach (Relation relation in this.Entity.Relations)
            {
                if (relation.RelatedEntity == relatedProperty.Entity && relation.RelatedProperty.IsUnspecified == false)
                {
                    relation.Property.RelationPropertyName = relation.RelatedProperty.Name;
                    relation.RelatedProperty.RelationPropertyName = relation.Property.Name;
                }
            }
            return relation2;
        }

        /// <summary>
        /// Gets the default relation for this property.
        /// </summary>
        [Browsable(false)]
        public Relation ProjectRelation
        {
            get
            {
                // For an entity-typed property, the result is the first relation where this
                // property is the Property end and the RelatedEntity is its ProjectEntity.
                if (this.ProjectEntity != null)
                {
                    foreach (Relation relation in this._relations)
                    {
                        if (relation.RelatedEntity == this.ProjectEntity && relation.Property == this)
                            return relation;
                    }
                    // A relation in which this property is only the RelatedProperty end is never
                    // returned for entity-typed or set-typed properties.
                    return null;
                }
                else if (ProjectSet != null)
                {
                    // For a set-typed property, a relation matches when its RelatedEntity belongs
                    // to the property's ProjectSet and this property is the Property end.
                    foreach (Relation relation in this._relations)
                    {
                        if (relation.RelatedEntity.Set == this.ProjectSet && relation.Property == this)
                            return relation;
                    }
                    return null;
                }
                else
                {
                    // When the property is neither entity-typed nor set-typed, the first relation
                    // in _relations is returned whatever its direction, or null when the list is
                    // empty.
                    if (this._relations.Count > 0)
                        return this._relations[0];
                    else
                        return null;
                }
            }
        }
        #endregion
    }

}
