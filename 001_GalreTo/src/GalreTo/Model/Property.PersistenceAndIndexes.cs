/*
 * Holds the part of the Property model node that covers type naming, accessor flags, persistence
 * defaults, sort order, and index and unique-constraint membership. Most settings are read from
 * attributes of the node's XML Element, falling back to a default computed from the owning entity,
 * the referenced type or reflection on an existing CLR property. Setters write the attribute back
 * as text, with booleans lowercased. Type-derived values are cached in fields and cleared together
 * by ResetTypeInformation whenever TypeName changes. Index and unique-constraint names are parsed
 * once from attributes into lazily built tables, which the Add methods then extend in memory.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Persistence;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using Constraint = GalreTo.Model.Persistence.Constraint;
namespace GalreTo.Model
{
    public partial class Property : KeyNode<string>, GalreTo.Model.Common.Design.IDynamicDefaultValueProvider, GalreTo.Model.Common.Naming.IClrAssemblyName, GalreTo.Model.Common.Naming.IClrFullTypeNamedObject, GalreTo.Model.Common.Naming.IDisplayNamedObject, GalreTo.Model.Common.Naming.IEditableNamedObject, GalreTo.Model.Common.Naming.IFullNamedObject, GalreTo.Model.Common.Naming.INamedObject, GalreTo.Model.Common.Naming.IUniqueNamedObject, IComparable<GalreTo.Model.Property>, GalreTo.Runtime.Utilities.IEquivalent<GalreTo.Model.Property>, IMessageValue, IPartTypedObject, IProjectNode, IRuleCollectionNode, ITypedObject, IComparable, GalreTo.Model.UI.IRendererCollectionNode
    {
        /// <summary>
        /// Resolves the UI type for a given CLR type name through ComputeTypeCache, using this
        /// property's project and entity. The name is passed by ref, so the call may rewrite the
        /// local copy. The resolved DbType, user type and nullability are discarded; only the UI
        /// type is returned.
        /// </summary>
        private GalreTo.Runtime.UI.UIType GetPropertyUIType(string clrFullTypeName)
        {
            if (clrFullTypeName == null)
            {
                throw new ArgumentNullException("clrFullTypeName");
            }
            GalreTo.Runtime.UI.UIType model;
            UserType type;
            System.Data.DbType dbtype;
            bool? nullable;
            // The false argument and the out values mirror the full type resolution; only the
            // model output is used here.
            ComputeTypeCache(this.Project, this.Entity, false, ref clrFullTypeName, out dbtype, out model, out type, out nullable);
            return model;
        }

        [DisplayName("Estimated Maximum Size"), Category("Model"), ModelLevel(ModelLevel.Medium), Description("Gives an estimated maximum memory size for this property.")]
        public int EstimatedMaxSize
        {
            get
            {
                // A negative value means not computed yet. ResetTypeInformation sets it to -1, so
                // a type change forces a new estimate.
                if (this._estimatedMaxSize < 0)
                {
                    // References to an entity, a set or another type are counted as one pointer,
                    // which is 4 or 8 bytes depending on the process.
                    if (ProjectEntity != null || ProjectSet != null || IsOtherType)
                    {
                        this._estimatedMaxSize = IntPtr.Size;
                    }
                    else if (MaxLength != SytaRa.License.Handler.GetValue<int>(1756, System.Reflection.Assembly.GetExecutingAssembly())
                        && MaxLength != SytaRa.License.Handler.GetValue<int>(203, System.Reflection.Assembly.GetExecutingAssembly())
                        && this._clrFullTypeName == typeof(string).FullName)
                    {
                        // Two bytes per UTF-16 character, so MaxLength 50 gives 100. If no branch
                        // matches, the field stays -1 and is re-evaluated on the next read.
                        this._estimatedMaxSize = MaxLength * 2;
                    }
                }
                return this._estimatedMaxSize;
            }
        }

        [Description("Gives an estimated minimum memory size for this property."), DisplayName("Estimated Minimum Size"), Category("Model"), ModelLevel(ModelLevel.Medium)]
        public int EstimatedMinSize
        {
            get
            {
                // Returns the cached field as is; ResetTypeInformation sets it to -1.
                return this._estimatedMinSize;
            }
        }

        [Description("The property type name. The type name can be a CodeFluent alias or a Clr type name."), EditorBrowsable(EditorBrowsableState.Never), Editor(typeof(GalreTo.Model.Design.TypeNameEditor), typeof(System.Drawing.Design.UITypeEditor)), DisplayName("Type Name"), Category("Model"), ModelLevel(ModelLevel.Minimum)]
        public virtual string OriginalTypeName
        {
            get
            {
                // Type.Name has no namespace, so a resolved System.Int32 is shown as Int32.
                if (this._clrType != null)
                {
                    return this._clrType.Name;
                }
                // With no resolved CLR type, the name comes from GetDefaultTypeName.
                return GetDefaultTypeName(this);
            }
            set
            {
                // Going through TypeName means that setting this also clears every cached
                // type-derived value.
                TypeName = value;
            }
        }

        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public virtual string DisplayTypeName
        {
            get
            {
                // A set property is shown as its item entity's name followed by a suffix fetched
                // from the handler.
                if (ProjectSet != null)
                {
                    return ProjectSet.ItemEntity.Name + SytaRa.License.Handler.GetValue<string>(406, System.Reflection.Assembly.GetExecutingAssembly());
                }
                if (ProjectType != null)
                {
                    return ProjectType.Name;
                }
                // Appending a null suffix leaves the name unchanged, so non-nullable types get no
                // suffix.
                string nullableSuffix = IsModelNullable ? SytaRa.License.Handler.GetValue<string>(1657, System.Reflection.Assembly.GetExecutingAssembly()) : null;
                string typeName = OriginalTypeName;
                if (typeName != null && this.Project != null)
                {
                    // The type name is used as a format string, so a {0} placeholder in it is
                    // replaced by the project's default namespace.
                    return string.Format(typeName, this.Project.DefaultNamespace) + nullableSuffix;
                }
                // Reached when there is no project or no original type name.
                return TypeName + nullableSuffix;
            }
        }

        [Browsable(false), Category("Model")]
        public virtual string TypeName
        {
            get
            {
                return this._typeName;
            }
            set
            {
                // Assigning the same value does nothing, so the attribute is not rewritten and no
                // change notification is raised.
                if (this._typeName != value)
                {
                    // The XML attribute is written before the caches are cleared, so anything
                    // reading the element during the reset already sees the new type.
                    XmlUtilities.SetAttribute(this.Element, "type", value);
                    // Clearing also sets the backing type name to null, so the new value is
                    // stored again afterwards.
                    ResetTypeInformation();
                    this._typeName = value;
                    OnPropertyChanged("TypeName");
                }
            }
        }

        /// <summary>
        /// Returns every cached value derived from the type to its unresolved state. Null or -1
        /// sentinels and false "resolved" flags make the lazy getters compute again, and length,
        /// precision and scale go back to handler-supplied defaults. The OnTypeInformationReset
        /// hook runs last, after all fields are cleared.
        /// </summary>
        private void ResetTypeInformation()
        {
            this._typeName = null;
            this._resolvedTypeName = null;
            this._clrFullTypeName = null;
            this._clrName = null;
            this._persistenceTypeName = null;
            this._userTypeName = null;
            this._dbType = System.Data.DbType.AnsiString;
            this._typeResolved = false;
            this._persistenceSerializationMode = (GalreTo.Runtime.PersistenceSerializationMode)SytaRa.License.Handler.GetValue<int>(2937, System.Reflection.Assembly.GetExecutingAssembly());
            // The -1 values are the "not computed" markers that EstimatedMaxSize and the
            // persistence size checks rely on.
            this._estimatedMaxSize = -1;
            this._estimatedMinSize = -1;
            this._isNullableResolved = false;
            this._nullableValue = null;
            this._uiType = default(GalreTo.Runtime.UI.UIType);
            this._isUITypeResolved = false;
            this._isUserTypeResolved = false;
            this._enumerationValue = null;
            this._entityValue = null;
            this._maxLength = SytaRa.License.Handler.GetValue<int>(1756, System.Reflection.Assembly.GetExecutingAssembly());
            this._precision = SytaRa.License.Handler.GetValue<int>(203, System.Reflection.Assembly.GetExecutingAssembly());
            this._scale = SytaRa.License.Handler.GetValue<int>(203, System.Reflection.Assembly.GetExecutingAssembly());
            this._persistenceSize = -1;
            this._typeValue = null;
            this._clrType = null;
            OnTypeInformationReset();
        }

        [Browsable(false)]
        public virtual bool IsMetaData
        {
            get
            {
                // Always false at this level; the property is virtual.
                return false;
            }
        }

        [ModelValue(true, NodeName="get")]
        [Category("Model"), DisplayName("Has Get"), Description("Determines if this property has a getter."), ModelLevel(ModelLevel.Medium)]
        public bool HasGet
        {
            get
            {
                // When the property maps to an existing CLR property, GetGetMethod() returns only
                // a public getter. A property without one defaults to no getter.
                bool defaultValue = true;
                if (this.ExistingProperty != null && (this.ExistingProperty.GetGetMethod() == null))
                {
                    defaultValue = false;
                }
                // The "get" attribute, when present, overrides the computed default.
                return XmlUtilities.GetAttribute(this.Element, "get", defaultValue);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "get", value.ToString().ToLowerInvariant());
            }
        }

        [DisplayName("Has Set"), ModelValue(NodeName="set", DynamicDefaultValue=true), ModelLevel(ModelLevel.Medium), Category("Model"), Description("Determines if this property has a setter.")]
        public bool HasSet
        {
            get
            {
                // Binary large objects never report a setter, whatever the "set" attribute says.
                if (IsBinaryLargeObject)
                {
                    return false;
                }
                // An existing CLR property without a public setter also forces false, ignoring the
                // attribute.
                if (this.ExistingProperty != null && (this.ExistingProperty.GetSetMethod() == null))
                {
                    return false;
                }
                bool defaultValue;
                if ((this.Entity != null) && this.Entity.IsExisting)
                {
                    // For an existing entity type, the default follows reflection. A public
                    // instance property uses CanWrite, which is also true when the setter is not
                    // public.
                    System.Reflection.PropertyInfo existingProperty = this.Entity.ExistingType.GetProperty(this.Name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                    if (existingProperty != null)
                    {
                        defaultValue = existingProperty.CanWrite;
                    }
                    else
                    {
                        // A property found only as non-public defaults to read-only. A name not
                        // found on the type at all defaults to writable.
                        existingProperty = this.Entity.ExistingType.GetProperty(this.Name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        if (existingProperty != null)
                        {
                            defaultValue = false;
                        }
                        else
                        {
                            defaultValue = true;
                        }
                    }
                }
                else
                {
                    // For a new entity, set properties and computed properties default to no
                    // setter; every other property defaults to having one.
                    if (ProjectSet != null)
                    {
                        defaultValue = false;
                    }
                    else
                    {
                        defaultValue = true;
                    }
                    if (IsComputed)
                    {
                        defaultValue = false;
                    }
                }
                // The "set" attribute overrides whichever default was chosen above.
                return XmlUtilities.GetAttribute(this.Element, "set", defaultValue);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "set", value.ToString().ToLowerInvariant());
            }
        }

        [ModelLevel(ModelLevel.Medium), Description("Determines if this property has an internal setter. This is not always supported by producers."), ModelValue(false, NodeName="internalSet"), Category("Model"), DisplayName("Has Internal Set")]
        public bool HasInternalSet
        {
            get
            {
                // An internal setter only applies when there is no public one. Whenever HasSet is
                // true, this returns false without reading the attribute.
                if (HasSet)
                {
                    return false;
                }
                // If the existing CLR property has no public setter, HasSet is false and this
                // check returns false too.
                if (this.ExistingProperty != null && (this.ExistingProperty.GetSetMethod() == null))
                {
                    return false;
                }
                return XmlUtilities.GetAttribute(this.Element, "internalSet", false);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "internalSet", value.ToString().ToLowerInvariant());
            }
        }

        [Category("Persistence"), ModelValue(NodeName="usePersistenceDefaultValue", DynamicDefaultValue=true), DisplayName("Use Persistence Default Value"), Description("Determines if the persistence default value will be used when communicating with the persistence layer."), DefaultValue(true), ModelLevel(ModelLevel.Minimum)]
        public bool MustUsePersistenceDefaultValue
        {
            get
            {
                // The default starts from the entity's setting, or true without an entity, and
                // later steps may override it.
                bool flag;
                if (this.Entity != null)
                {
                    flag = this.Entity.DefaultMustUsePersistenceDefaultValue;
                }
                else
                {
                    flag = true;
                }
                // Boolean properties default to not using the persistence default.
                if (ClrFullTypeName == typeof(bool).FullName)
                {
                    flag = false;
                }
                // This runs after the boolean check, so an enumeration that defines its own
                // persistence default wins over it.
                if ((this.ProjectEnumeration != null) && this.ProjectEnumeration.HasPersistenceDefaultValue)
                {
                    flag = this.ProjectEnumeration.MustUsePersistenceDefaultValue;
                }
                // The attribute value, or the computed default, is passed through GetBooleanValue
                // under the same key.
                return GetBooleanValue("usePersistenceDefaultValue", XmlUtilities.GetAttribute(this.Element, "usePersistenceDefaultValue", flag));
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "usePersistenceDefaultValue", value.ToString().ToLowerInvariant());
            }
        }

        [ModelValue(DynamicDefaultValue=true), ModelLevel(ModelLevel.Medium), Category("Persistence"), Description("Defines the persistence default value to use when communicating with the persistence layer."), DisplayName("Persistence Default Value")]
        public string PersistenceDefaultValue
        {
            get
            {
                string defaultValue = null;
                // A non-nullable binary large object defaults to the literal text 'null', quotes
                // included.
                if (IsBinaryLargeObject && !IsPersistenceNullable)
                {
                    defaultValue = "'null'";
                }
                string attribute = GetStringValue("persistenceDefaultValue", XmlUtilities.GetAttribute(this.Element, "persistenceDefaultValue", defaultValue));
                if (attribute != null)
                {
                    // The stored text is a format string: {0} becomes DefaultValue, and the
                    // culture object is passed as argument {1}.
                    attribute = string.Format(attribute, DefaultValue, CultureInfo.CurrentCulture);
                    if (IsEnumeration)
                    {
                        // For enumerations, the formatted text goes through GetTypedValue and is
                        // returned as that value's string form.
                        attribute = ProjectEnumeration.GetTypedValue(attribute).ToString();
                    }
                }
                return attribute;
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "persistenceDefaultValue", value);
            }
        }

        [ModelValue(DynamicDefaultValue=true), DisplayName("Persistence Default Load Value"), Category("Persistence"), ModelLevel(ModelLevel.Medium), Description("Defines the persistence default value to use when communicating with the persistence layer for load procedures.")]
        public string PersistenceDefaultLoadValue
        {
            get
            {
                // Works like PersistenceDefaultValue but has no computed default, so it returns
                // null unless the attribute or GetStringValue supplies a value.
                string attribute = GetStringValue("persistenceDefaultLoadValue", XmlUtilities.GetAttribute(this.Element, "persistenceDefaultLoadValue", (string) null));
                if (attribute != null)
                {
                    attribute = string.Format(attribute, DefaultValue, CultureInfo.CurrentCulture);
                    if (IsEnumeration)
                    {
                        attribute = ProjectEnumeration.GetTypedValue(attribute).ToString();
                    }
                }
                return attribute;
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "persistenceDefaultLoadValue", value);
            }
        }

        [Category("Persistence"), Description("Defines the persistence default value to use when communicating with the persistence layer for save procedures."), ModelLevel(ModelLevel.Medium), ModelValue(DynamicDefaultValue=true), DisplayName("Persistence Default Save Value")]
        public string PersistenceDefaultSaveValue
        {
            get
            {
                // Same handling as the load value, under the save attribute name.
                string attribute = GetStringValue("persistenceDefaultSaveValue", XmlUtilities.GetAttribute(this.Element, "persistenceDefaultSaveValue", (string) null));
                if (attribute != null)
                {
                    attribute = string.Format(attribute, DefaultValue, CultureInfo.CurrentCulture);
                    if (IsEnumeration)
                    {
                        attribute = ProjectEnumeration.GetTypedValue(attribute).ToString();
                    }
                }
                return attribute;
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "persistenceDefaultSaveValue", value);
            }
        }

        [DisplayName("Sort Order"), Description("Defines the property model sort order. This is not the sort order used by graphical interface."), ModelLevel(ModelLevel.Medium), ModelValue(DynamicDefaultValue=true), Category("Model")]
        public int SortOrder
        {
            get
            {
                // Detached properties report int.MaxValue so they sort after all others.
                if (IsDetached)
                {
                    return int.MaxValue;
                }
                // A negative _sortOrder means no value has been set through this property. The
                // attribute is read then, falling back to the position given by
                // SetDefaultSortOrder.
                if (this._sortOrder < 0)
                {
                    return XmlUtilities.GetAttribute(this.Element, "sortOrder", this._defaultSortOrder, CultureInfo.CurrentCulture);
                }
                return this._sortOrder;
            }
            set
            {
                // The comparison uses the effective SortOrder, so assigning the value that already
                // comes from the attribute or the default writes nothing.
                if (value != SortOrder)
                {
                    this._sortOrder = value;
                    XmlUtilities.SetAttribute(Element, "sortOrder", value.ToString());
                }
            }
        }

        /// <summary>
        /// Stores the fallback used by SortOrder when there is no "sortOrder" attribute and no
        /// explicit value.
        /// </summary>
        internal void SetDefaultSortOrder(int position)
        {
            this._defaultSortOrder = position;
        }

        [DisplayName("Content Type"), Description("Defines the MIME content type."), ModelLevel(ModelLevel.Medium), ModelValue(DynamicDefaultValue=true), Category("Model")]
        public string ContentType
        {
            get
            {
                return GetStringValue("contentType", XmlUtilities.GetAttribute(Element, "contentType", (string) null));
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "contentType", value);
            }
        }

        [Category("Persistence"), ModelLevel(ModelLevel.Medium), ModelValue(DynamicDefaultValue=true), DisplayName("Persistence Sort Order"), Description("Defines this property order when communicating with the persistence layer.")]
        public int PersistenceSortOrder
        {
            get
            {
                // Without its own attribute, the persistence order follows the model SortOrder,
                // including int.MaxValue for detached properties.
                return XmlUtilities.GetAttribute(this.Element, "persistenceSortOrder", this.SortOrder, CultureInfo.CurrentCulture);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "persistenceSortOrder", value.ToString());
            }
        }

        [ModelLevel(ModelLevel.Medium), Description("Determines if this property will be used during save operations."), DefaultValue(true), ModelValue(NodeName="save", DynamicDefaultValue=true), Category("Persistence"), DisplayName("Save")]
        public bool MustSave
        {
            get
            {
                bool defaultValue;
                // A persistence identity column that is not part of the key defaults to being left
                // out of saves. Any other property is saved when it is persistent.
                if (this.IsPersistenceIdentity && !this.IsKey)
                {
                    defaultValue = false;
                }
                else
                {
                    defaultValue = this.IsPersistent;
                }
                return XmlUtilities.GetAttribute(this.Element, "save", defaultValue);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "save", value.ToString().ToLowerInvariant());
            }
        }

        [Browsable(false)]
        public ViewProperty AutoLightWeightViewProperty
        {
            get
            {
                return this._autoLightWeightViewProperty;
            }
            internal set
            {
                this._autoLightWeightViewProperty = value;
            }
        }

        [Description("Determines if this property is persistent. Only persistent properties will have corresponding columns in the persistence layer."), DisplayName("Is Persistent"), Category("Persistence"), ModelValue(NodeName="persistent", DynamicDefaultValue=true), ModelLevel(ModelLevel.Minimum), DefaultValue(true)]
        public virtual bool IsPersistent
        {
            get
            {
                // These checks return false before the "persistent" attribute is read, so the
                // attribute cannot make such a property persistent.
                if (this.IsUnspecified)
                {
                    return false;
                }
                if (IsDetached)
                {
                    return false;
                }
                // The owning entity must be persistent or lightweight.
                if (!this.Entity.IsPersistent && !this.Entity.IsLightWeight)
                {
                    return false;
                }
                // A reference to another entity is only persistent when that entity is persistent
                // or existing.
                if (ProjectEntity != null && !ProjectEntity.IsPersistent && !ProjectEntity.IsExisting)
                {
                    return false;
                }
                // Otherwise the attribute decides, defaulting to true for non-computed properties.
                return XmlUtilities.GetAttribute(Element, "persistent", !IsComputed);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "persistent", value.ToString().ToLowerInvariant());
            }
        }

        [Description("Determines if this property is used by model producers."), ModelLevel(ModelLevel.Medium), DefaultValue(true), ModelValue(NodeName="model", DynamicDefaultValue=true), Category("Model"), DisplayName("Is Model")]
        public virtual bool IsModel
        {
            get
            {
                if (IsDetached)
                {
                    return false;
                }
                if (IsUnspecified)
                {
                    return false;
                }
                // Collection keys, comparers and keys are always model properties, regardless of
                // the entity or the attribute.
                if (IsCollectionKey)
                {
                    return true;
                }
                if (IsComparer)
                {
                    return true;
                }
                if (IsKey)
                {
                    return true;
                }
                // A property of a non-model entity is never a model property.
                if (!Entity.IsModel)
                {
                    return false;
                }
                return XmlUtilities.GetAttribute(Element, "model", true);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "model", value.ToString().ToLowerInvariant());
            }
        }

        [DisplayName("Is Unique Per Type"), ModelValue(false, NodeName="typeUnique"), Category("Persistence"), Description("Determines if instances of this property are unique for a type hierarchy."), ModelLevel(ModelLevel.Medium)]
        public bool IsTypeUnique
        {
            get
            {
                // Non-persistent properties are never type-unique, whatever the attribute says.
                if (!IsPersistent)
                {
                    return false;
                }
                return XmlUtilities.GetAttribute(Element, "typeUnique", false);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "typeUnique", value.ToString().ToLowerInvariant());
            }
        }

        public void AddIndexName(string name)
        {
            // Adds the name at position 0.
            AddIndexName(name, 0);
        }

        public void AddIndexName(string name, int position)
        {
            // The table is built from the attributes first, so added names join the parsed ones
            // rather than replacing them.
            EnsureIndexes();
            // Assigning through the indexer replaces the position if the name is already present.
            // Only the in-memory table changes; the "indexNames" attribute is not rewritten.
            this._indices[name] = position.ToString();
        }

        /// <summary>
        /// Builds the name-to-position table once and caches it in _indices until it is replaced.
        /// Non-persistent properties parse a null string.
        /// </summary>
        private void EnsureIndexes()
        {
            if (_indices != null)
            {
                return;
            }
            string value = null;
            if (IsPersistent)
            {
                // When "isIndex" is true, the property gets the single name produced by
                // PropertyIndex.GetNameFromProperty, and "indexNames" is ignored.
                bool isTrue = XmlUtilities.GetAttribute(Element, "isIndex", false);
                if (isTrue)
                {
                    value = PropertyIndex.GetNameFromProperty(this);
                }
                else
                {
                    // Otherwise the "indexNames" text, for example "IX_A=0,IX_B=1", is used.
                    // Nullify passes true for that option, which is meant to treat a blank value
                    // as null.
                    value = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "indexNames", (string)null), true);
                }
            }
            // The text is parsed with ';', '=' and ',' as separators, and the result is turned
            // into a table whose keys are index names and whose values are position strings.
            NameValueCollectionCollection nc = new NameValueCollectionCollection(value, ';', '=', ',', true, false);
            _indices = nc.ToTable();
        }

        [Category("Persistence"), ModelLevel(ModelLevel.Medium), DefaultValue((string)null), DisplayName("Indices"), Description("Defines a comma separated list of persistence index names. The exact format is 'index name1=position0,index name2=position2,etc.' May not be supported by all persistence producers.")]
        public string EditorIndexes
        {
            get
            {
                // Exposes the raw "indexNames" text. Setting it does not rebuild a table that
                // _indices has already cached.
                return XmlUtilities.GetAttribute<string>(this.Element, "indexNames", (string) null);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "indexNames", value);
            }
        }

        [Browsable(false)]
        public PropertyIndex[] Indexes
        {
            get
            {
                EnsureIndexes();
                // Builds one PropertyIndex per table entry. The array order follows the table's
                // enumeration order.
                PropertyIndex[] indexArray = new PropertyIndex[_indices.Count];
                int num = 0;
                foreach (DictionaryEntry entry in _indices)
                {
                    int position;
                    if (entry.Value == null)
                    {
                        // A name with no position is treated as position 0.
                        position = 0;
                    }
                    else
                    {
                        // Non-null positions are parsed with 0 passed as the fallback, so text
                        // that does not parse comes out as 0.
                        position = ConvertUtilities.ToInt32(entry.Value.ToString(), 0);
                    }
                    PropertyIndex index = new PropertyIndex(position, (string)entry.Key);
                    indexArray[num++] = index;
                    // Every index entry copies the same "isIndex" flag from the element.
                    index.IsTrue = XmlUtilities.GetAttribute(Element, "isIndex", false);
                }
                return indexArray;
            }
        }

        public void AddUniqueConstraintName(string name)
        {
            // Adds the constraint name at position 0.
            AddUniqueConstraintName(name, 0);
        }

        public void AddUniqueConstraintName(string name, int position)
        {
            EnsureUniqueConstraints();
            // As with index names, an existing name gets its position replaced, and only the
            // in-memory table changes.
            this._uniqueConstraints[name] = position.ToString();
        }

        /// <summary>
        /// Builds the unique-constraint table once and caches it in _uniqueConstraints. For
        /// non-persistent properties, the parsed text stays null.
        /// </summary>
        private void EnsureUniqueConstraints()
        {
            if (_uniqueConstraints != null)
            {
                return;
            }
            string value = null;
            string defaultDefault = null;
            if (IsPersistent)
            {
                bool defaultUnique = false;
                // Collection keys default to a unique column, and the "isColumnUnique" attribute
                // can override that.
                if (IsCollectionKey)
                {
                    defaultUnique = true;
                }
                bool isUnique = XmlUtilities.GetAttribute(Element, "isColumnUnique", defaultUnique);

                if (isUnique)
                {
                    // A unique column takes its constraint name from "columnUniqueName", or a
                    // generated name when that attribute is empty.
                    defaultDefault = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, "columnUniqueName", (string)null), true);
                    if (defaultDefault == null)
                    {
                        defaultDefault = Constraint.GetDefaultNameFromProperty(this, false);
                    }
                    else if ((!defaultDefault.StartsWith(Constraint.UniqueConstraintPrefix)) || (!defaultDefault.EndsWith(Constraint.UniqueConstraintSuffix)))
                    {
                        defaultDefault = Constraint.UniqueConstraintPrefix + defaultDefault + Constraint.UniqueConstraintSuffix;
                    }
                }

                // "uniqueConstraintNames" takes precedence, and the single-column name derived
                // above serves as the default for it.
                value = ConvertUtilities.Nullify(
                    XmlUtilities.GetAttribute(Element, "uniqueConstraintNames", defaultDefault), true);
                if (value == null)
                {
                    // If that yields nothing, "columnUniqueNames" is tried with the same default.
                    value = ConvertUtilities.Nullify(
                    XmlUtilities.GetAttribute(Element, "columnUniqueNames", defaultDefault), true);
                }
            }
            // Parsed with the same separators as index names, giving a table of constraint names
            // to position strings.
            NameValueCollectionCollection nc = new NameValueCollectionCollection(value, ';', '=', ',', true, false);
            _uniqueConstraints = nc.ToTable();
        }
    }
}
