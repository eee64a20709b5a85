/*
 * Reads and writes a property's key, uniqueness, generation, display, clone and search flags as
 * attributes on its XML element (Element). When an attribute is absent, most getters fall back to
 * a default computed from other model state. Key and collection-key status are cached in _isKey
 * and _isCollectionKey, where a negative value means the attribute has not been read yet. Setting
 * IsCollectionKey or IsEntityDisplay clears the same flag on every other property of the owning
 * entity and then asks that entity to refresh its display properties. The static helpers decide
 * from a type name alone whether that type can serve as a key.
 */
namespace GalreTo.Model
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Data;
    using System.Globalization;
    using System.Xml;
    using GalreTo.Model.Common;
    using GalreTo.Model.Common.Design;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Model.Persistence;
    using GalreTo.Model.UI;
    using GalreTo.Runtime.UI;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Model.Resources;
    using UniqueConstraint = GalreTo.Model.Persistence.UniqueConstraint;

    public partial class Property : KeyNode<string>, IDynamicDefaultValueProvider, IRendererCollectionNode
    {
        /// <summary>
        /// Determines if this property is computed.
        /// </summary>
        /// <value>True if this property is computed; otherwise, false.</value>
        [Browsable(false)]
        public bool IsComputed
        {
            get
            {
                // Returns the cached flag. EditorIsComputed's setter updates this field together
                // with the XML attribute, and its getter uses the field as the fallback.
                return _isComputed;
            }
            private set
            {
                _isComputed = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this property is unique.
        /// </summary>
        /// <value><c>true</c> if this property is unique; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public bool IsUnique
        {
            // Forwards to EditorIsUnique, so the "unique" XML attribute is the only place this
            // flag is stored.
            get { return EditorIsUnique; }
        }

        /// <summary>
        /// Determines if there is a unicity constraint attached to this property.
        /// </summary>
        [ModelLevel(ModelLevel.Normal)]
        [DisplayName("Is Unique")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Category("Persistence")]
        [Description("Determines if there is a unicity constraint attached to this property.")]
        [DefaultValue(false)]
        public bool EditorIsUnique
        {
            get
            {
                // A missing attribute reads as false, which matches the declared
                // DefaultValue(false).
                return XmlUtilities.GetAttribute(Element, "unique", false);
            }
            set
            {
                // bool.ToString gives "True" or "False", so the value is lowercased to write
                // "true" or "false" in the XML.
                XmlUtilities.SetAttribute(Element, "unique", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Determines if this property is computed.
        /// </summary>
        [Category("Model")]
        [Description("Determines if this property is computed.")]
        [DisplayName("Is Computed")]
        [DefaultValue(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [GalreTo.Model.Common.Design.ModelLevel(ModelLevel.Normal)]
        public bool EditorIsComputed
        {
            get
            {
                // When the element has no "computed" attribute, the cached IsComputed value is
                // used as the default, so a value set only through the private setter is still
                // reported.
                bool isC = IsComputed;
                return XmlUtilities.GetAttribute(Element, "computed", isC);
            }
            set
            {
                // The cache is updated before the attribute is written, so IsKey, which uses
                // IsComputed as the keyIgnore default, sees the new value at once.
                IsComputed = value;
                XmlUtilities.SetAttribute(Element, SR.ComputedAttribute, value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Determines if the value of this property is generated.
        /// </summary>
        /// <value>True if the value of this property is generated; otherwise, false.</value>
        [Browsable(false)]
        public bool IsGenerated
        {
            get
            {
                // A generated key always counts as generated, even if the element carries
                // generated="false".
                if (IsGeneratedKey)
                    return true;

                return XmlUtilities.GetAttribute(Element, "generated", false);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "generated", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Determines if this property is a key whose value is generated.
        /// </summary>
        /// <value>True if this property is a generated key; otherwise, false.</value>
        [Browsable(false)]
        public bool IsGeneratedKey
        {
            get
            {
                // Non-key properties are never generated keys, and any "generatedKey" attribute on
                // them is ignored.
                if (!IsKey)
                    return false;

                bool generated = false;
                // The default is true for Guid keys and for persistence identities. For example, a
                // System.Guid key with no attribute reads true, while generatedKey="false"
                // overrides this.
                if (ClrFullTypeName == typeof(Guid).FullName)
                {
                    generated = true;
                }
                else if (IsPersistenceIdentity)
                {
                    generated = true;
                }

                return XmlUtilities.GetAttribute(Element, "generatedKey", generated);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "generatedKey", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Defines the property constraint short name.
        /// </summary>
        /// <value>The unique property constraint short name.</value>
        [GalreTo.Model.Common.Design.ModelLevel(ModelLevel.Expert)]
        [Category("Persistence")]
        [Description("Defines the name of a constraint defined property.")]
        [DisplayName("Constraint Name")]
        [DefaultValue(null)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string EditorConstraintShortName
        {
            get
            {
                // Returns null when the attribute is absent.
                return XmlUtilities.GetAttribute<string>(Element, "constraintShortName");
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "constraintShortName", value);
            }
        }

        /// <summary>
        /// Unique constraints declared on this property. A comma separated list of constraint names.
        /// </summary>
        [GalreTo.Model.Common.Design.ModelLevel(ModelLevel.Expert)]
        [Category("Persistence")]
        [Description("Unique constraints declared on this property. A comma separated list of constraint names.")]
        [DisplayName("Unique Constraint Names")]
        [DefaultValue(null)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string EditorUniqueConstraints
        {
            get
            {
                // Holds the raw text only. UniqueConstraints builds its array from
                // _uniqueConstraints, which EnsureUniqueConstraints fills.
                return XmlUtilities.GetAttribute<string>(Element, "uniqueConstraintNames");
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "uniqueConstraintNames", value);
            }
        }

        /// <summary>
        /// Retrieves an array of unique constraints.
        /// </summary>
        /// <value>An array of unique constraint (never null).</value>
        [Browsable(false)]
        public UniqueConstraint[] UniqueConstraints
        {
            get
            {
                // This call must come first, so that _uniqueConstraints is filled before its Count
                // sizes the array.
                EnsureUniqueConstraints();
                UniqueConstraint[] ucsa = new UniqueConstraint[_uniqueConstraints.Count];
                int i = 0;
                foreach (DictionaryEntry de in _uniqueConstraints)
                {
                    int index;
                    // A null entry value gives index 0. Non-numeric text also ends up as 0 through
                    // the fallback argument, while a value of "2" gives index 2.
                    if (de.Value == null)
                        index = 0;
                    else
                        index = ConvertUtilities.ToInt32(de.Value.ToString(), 0);

                    // The dictionary keys are cast to string, so every key in _uniqueConstraints
                    // must be a string name.
                    UniqueConstraint uc = new UniqueConstraint(index, (string)de.Key);
                    ucsa[i++] = uc;
                    // Membership in each constraint is stored in its own attribute, named
                    // "uniqueConstraint_" plus the constraint's ZeroBasedIndex, and a missing
                    // attribute reads as false. For ZeroBasedIndex 1 the attribute read is
                    // "uniqueConstraint_1".
                    uc.IsTrue = XmlUtilities.GetAttribute(this.Element, "uniqueConstraint_" + uc.ZeroBasedIndex, false);
                }

                return ucsa;
            }
        }

        /// <summary>
        /// Determines if this property is a key.
        /// </summary>
        [GalreTo.Model.Common.Design.ModelLevel(ModelLevel.Normal)]
        [Category("Model")]
        [Description("Determines if this property is a key.")]
        [DisplayName("Is Key")]
        [DefaultValue(false)]
        public bool IsKey
        {
            get
            {
                Entity ent = Entity;
                // A property with no owning entity is never a key.
                if (ent == null)
                    return false; // it's not an entity property

                // On a persistent entity, keyIgnore defaults to !IsComputed. A non-computed
                // property therefore passes this check, but a computed one is not a key unless
                // keyIgnore="true". This runs before the cache check, so its result is never
                // cached.
                if (ent.IsPersistent && !XmlUtilities.GetAttribute(Element, "keyIgnore", !IsComputed))
                    return false;

                // The "isKey" attribute is read only once and then cached as 0 or 1.
                if (_isKey < 0)
                {
                    _isKey = XmlUtilities.GetAttribute(Element, "isKey", false) ? 1 : 0;
                    // A key on a project-derived entity is reported through Project.Throw and
                    // false is returned. The cached value stays 1, so this check runs only on the
                    // first read.
                    if (_isKey != 0 && ent.IsProjectDerived)
                    {
                        Project.Throw(Project, new CodeFluentException(this, string.Format(CultureInfo.InvariantCulture, SR.InheritedEntityDefaultKeyCannotBeCloned, ent.ClrFullTypeName)));
                        return false;
                    }
                }

                return (_isKey != 0);
            }
            set
            {
                // This compares against the effective IsKey, which can be false because of the
                // entity checks above even when _isKey is 1.
                if (IsKey != value)
                {
                    // Turning a key on requires CanBeKey unless the property is detached. Turning
                    // a key off never throws.
                    if (value && !CanBeKey && !IsDetached)
                        throw new CodeFluentException(this, string.Format(CultureInfo.InvariantCulture, SR.PropertyCantBeKeyException, Name, OriginalTypeName));

                    // The caches are reset before the attribute is written, so later reads of
                    // IsKey use the new value.
                    InternalSetKey(value);
                    // False removes the attribute instead of writing "false", and a missing
                    // attribute already reads as false.
                    XmlUtilities.SetAttribute(Element, "isKey", value ? value.ToString().ToLowerInvariant() : null);
                    // The change event is raised only if the effective value now matches. For
                    // example, setting true on a computed property of a persistent entity without
                    // keyIgnore still reads false, so no event is raised.
                    if (IsKey == value)
                        OnPropertyChanged("key");
                }
            }
        }

        internal void InternalSetKey(bool value)
        {
            // Besides the key cache, this clears the cached type name, CLR type name and type
            // entity fields, then recomputes the unique ids. The XML attribute is not touched, so
            // callers write it themselves.
            _isKey = (value ? 1 : 0);
            _typeName = null;
            _clrFullTypeName = null;
            _typeEntity = null;
            RecomputeUniqueIds();
        }

        /// <summary>
        /// Determines if this property is a collection key. The collection key is only used when inserting the collection in the database. It is not necessarily equal to this property primary key in its parent entity.
        /// </summary>
        [GalreTo.Model.Common.Design.ModelLevel(ModelLevel.Normal)]
        [Category("Model")]
        [Description("Determines if this property is a collection key.")]
        [DisplayName("Is Collection Key")]
        public bool IsCollectionKey
        {
            get
            {
                // Uses the same lazy cache as IsKey: -1 means unread, after which 0 or 1 is
                // stored.
                if (_isCollectionKey < 0)
                {
                    _isCollectionKey = XmlUtilities.GetAttribute(Element, "keyCollection", false) ? 1 : 0;
                }
                return (_isCollectionKey != 0);
            }
            set
            {
                // Returning early skips both the clean-up of other properties and the display
                // refresh when the value does not change.
                if (value == IsCollectionKey)
                    return;

                // Lightweight entities never get a collection key. The attribute is removed and
                // the cache set to 0 even when true is requested.
                if (Entity != null && Entity.IsLightWeight)
                {
                    XmlUtilities.SetAttribute(Element, "keyCollection", null);
                    _isCollectionKey = 0;
                    return;
                }

                // The attribute and the cache are written together so they stay in step.
                XmlUtilities.SetAttribute(Element, "keyCollection", value.ToString().ToLowerInvariant());
                _isCollectionKey = value ? 1 : 0;

                if (Entity != null)
                {
                    // clean up other properties
                    foreach (Property p in Entity.Properties)
                    {
                        if (!ReferenceEquals(p, this))
                        {
                            p._isCollectionKey = 0;
                            XmlUtilities.SetAttribute(p.Element, "keyCollection", false.ToString().ToLowerInvariant());
                        }
                    }

                    // The entity's display properties are recomputed after the collection key
                    // changes.
                    Entity.TryUpdateDisplayProperties(true, true);
                }
            }
        }

        internal bool DoesOverridePropertyIsCollectionKey
        {
            get
            {
                // Reads the raw attribute directly, without going through the _isCollectionKey
                // cache.
                XmlAttribute att = (XmlAttribute)Element.Attributes["keyCollection"];
                // A missing attribute gives true, "false" gives false, and text that cannot be
                // parsed also gives false.
                if (att == null)
                    return true;
                return ConvertUtilities.ToBoolean(att.Value, false);
            }
        }

        internal void SetOverridePropertyIsCollectionKey(bool valueFalse)
        {
            // Changes only the cache, not the XML attribute. Passing true stores 1.
            _isCollectionKey = valueFalse ? 1 : 0;
        }

        /// <summary>
        /// Returns true if the specified type name can be a key native type that doesn't require a foreign key.
        /// </summary>
        /// <param name="project">The model.</param>
        /// <param name="typeName">A CLR type name (serialization name).</param>
        /// <returns>True if the specified type name is a key type name; false otherwise.</returns>
        public static bool IsKeyTypeName(Project project, string typeName)
        {
            // The null check on typeName comes first, so a null name returns false even when
            // project is null.
            if (typeName == null)
                return false;

            if (project == null)
                throw new ArgumentNullException("project");

            // The checks run in order: built-in simple names, then project enumerations, then
            // project entities.
            if (IsSimpleKeyTypeName(typeName))
                return true;

            if (project.Enumerations[typeName] != null)
                return true; // enumeration types are encoded as int.

            Entity entity = project.Entities[typeName];
            if (entity != null)
            {
                // An entity type can be a key only if it is persistent and not lightweight.
                if (entity.IsLightWeight || !entity.IsPersistent)
                    return false;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true if the specified type name is a simple type name that can be a key.
        /// </summary>
        /// <param name="typeName">A CLR type name (serialization name).</param>
        /// <returns>True if the specified type name is a simple key type name; false otherwise.</returns>
        public static bool IsSimpleKeyTypeName(string typeName)
        {
            if (typeName == null)
                return false;

            // The match ignores case and accepts short, System-qualified and mscorlib-prefixed
            // names. For example, "System.Int32" lowercases to "system.int32" and matches.
            switch (typeName.ToLowerInvariant())
            {
                case "mscorlib.system.enum":
                case "system.enum":
                case "enum":
                case "mscorlib.system.boolean":
                case "system.boolean":
                case "boolean":
                case "bool":
                case "mscorlib.system.byte":
                case "system.byte":
                case "byte":
                case "mscorlib.system.char":
                case "system.char":
                case "char":
                case "mscorlib.system.int16":
                case "system.int16":
                case "int16":
                case "mscorlib.system.int32":
                case "system.int32":
                case "int32":
                case "int":
                case "mscorlib.system.int64":
                case "system.int64":
                case "int64":
                case "mscorlib.system.sbyte":
                case "system.sbyte":
                case "sbyte":
                case "mscorlib.system.uint16":
                case "system.uint16":
                case "uint16":
                case "mscorlib.system.uint32":
                case "system.uint32":
                case "uint32":
                case "mscorlib.system.uint64":
                case "system.uint64":
                case "uint64":
                case "mscorlib.system.uintptr":
                case "system.uintptr":
                case "uintptr":
                case "mscorlib.system.decimal":
                case "system.decimal":
                case "decimal":
                case "mscorlib.system.single":
                case "system.single":
                case "single":
                case "float":
                case "mscorlib.system.double":
                case "system.double":
                case "double":
                case "mscorlib.system.string":
                case "system.string":
                case "string":
                case "mscorlib.system.char[]":
                case "system.char[]":
                case "char[]":
                case "mscorlib.system.string[]":
                case "system.string[]":
                case "string[]":
                case "mscorlib.system.datetime":
                case "system.datetime":
                case "datetime":
                case "mscorlib.system.time":
                case "system.time":
                case "time":
                case "mscorlib.system.timespan":
                case "system.timespan":
                case "timespan":
                case "mscorlib.system.money":
                case "system.money":
                case "money":
                case "mscorlib.system.guid":
                case "system.guid":
                case "guid":
                    return true;
            }

            // Names not in the list are loaded as a type. Any enum that is not a flags enum counts
            // as a key type, while a flags enum returns false.
            Type enumType = AssemblyUtilities.GetType(typeName, false);
            if ((enumType != null) && enumType.IsEnum && !ConvertUtilities.IsFlagsEnum(enumType))
                return true; // enums are encoded as int.

            return false;
        }

        /// <summary>
        /// Returns true if the specified UI type can be <see cref="IsEntityDisplay"/>.
        /// </summary>
        /// <param name="uiType">The UI type.</param>
        /// <returns>True if the specified UI type can be <see cref="IsEntityDisplay"/>; otherwise, false.</returns>
        public static bool CanBeEntityDisplay(UIType uiType)
        {
            // Only these thirteen UI types qualify. Any other UIType returns false.
            return uiType == UIType.Color ||
                (uiType == UIType.Country) ||
                (uiType == UIType.Culture) ||
                (uiType == UIType.Currency) ||
                (uiType == UIType.EmailAddress) ||
                (uiType == UIType.FileName) ||
                (uiType == UIType.Image) ||
                (uiType == UIType.Language) ||
                (uiType == UIType.Month) ||
                (uiType == UIType.PhoneNumber) ||
                (uiType == UIType.TimeZone) ||
                (uiType == UIType.Url) ||
                (uiType == UIType.WeekDay);
        }
               
        /// <summary>
        /// Determines if this property is used when displaying the declaring entity in User Interface elements.
        /// </summary>
        [GalreTo.Model.Common.Design.ModelLevel(ModelLevel.Normal)]
        [Category("UI")]
        [Description("Determines if this property is used when displaying the declaring entity in User Interface elements.")]
        [DisplayName("Is Entity Display")]
        [ModelValue(false, NodeName = "entityDisplay")]
        public bool IsEntityDisplay
        {
            get
            {
                // A missing attribute reads as false.
                return XmlUtilities.GetAttribute<bool>(Element, "entityDisplay");
            }
            set
            {
                // Returning early avoids clearing the other properties when the value does not
                // change.
                if (value == IsEntityDisplay)
                    return;

                // No cache is kept for this flag, so only the attribute is written.
                XmlUtilities.SetAttribute(Element, "entityDisplay", value.ToString().ToLowerInvariant());

                if (Entity != null)
                {
                    // clean up other properties
                    foreach (Property p in Entity.Properties)
                    {
                        if (!ReferenceEquals(p, this))
                            XmlUtilities.SetAttribute(p.Element, "entityDisplay", false.ToString().ToLowerInvariant());
                    }

                    // The entity's display properties are recomputed after the entity-display flag
                    // changes.
                    Entity.TryUpdateDisplayProperties(true, true);
                }
            }
        }
        
        /// <summary>
        /// Defines the sort order of this property during cloning operations.
        /// </summary>
        [ModelValue(DynamicDefaultValue = true)]
        [GalreTo.Model.Common.Design.ModelLevel(ModelLevel.Expert)]
        [Category("Model")]
        [Description("Defines the sort order of this property during cloning operations.")]
        [DisplayName("Clone Order")]
        public int CloneOrder
        {
            get
            {
                // The default falls back to 0, and the first matching kind wins, in this order:
                // key, collection key, blob, metadata, set, entity. A key that is also
                // entity-typed therefore gets CloneOrderForKeyProperty.
                int order = 0;
                if (IsKey)
                {
                    order = Project.CloneOrderForKeyProperty;
                }
                else if (IsCollectionKey)
                {
                    order = Project.CloneOrderForCollectionKeyProperty;
                }
                else if (IsBinaryLargeObject)
                {
                    order = Project.CloneOrderForBlobProperty;
                }
                else if (IsMetaData)
                {
                    order = Project.CloneOrderForMetadataProperty;
                }
                else if (ProjectSet != null)
                {
                    order = Project.CloneOrderForSetProperty;
                }
                else if (ProjectEntity != null)
                {
                    order = Project.CloneOrderForEntityProperty;
                }

                // An explicit "cloneOrder" attribute overrides the computed default.
                return XmlUtilities.GetAttribute<int>(Element, "cloneOrder", order);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "cloneOrder", value.ToString());
            }
        }

        /// <summary>
        /// Defines how this property can be cloned.
        /// </summary>
        [GalreTo.Model.Common.Design.ModelLevel(ModelLevel.Normal)]
        [Category("Model")]
        [DisplayName("Clone Mode")]
        [DefaultValue(PropertyCloneMode.PublicByReference)]
        [Description("Defines how this property can be cloned.")]
        public PropertyCloneMode CloneMode
        {
            get
            {
                // The mode starts as PublicByReference, and the branches below may replace it.
                PropertyCloneMode mode = PropertyCloneMode.PublicByReference;
                // A property that is not part of the model is never cloned.
                if (!IsModel)
                {
                    mode = PropertyCloneMode.None;
                }
                else if (IsBinaryLargeObject)
                {
                    // Blobs are cloned by reference whatever setters they have.
                    mode = PropertyCloneMode.PublicByReference;
                }
                else
                {
                    // Without a public setter the mode becomes Internal if an internal setter
                    // exists, and None otherwise. The entity and set branches below can still
                    // replace this.
                    if (!HasSet)
                    {
                        if (HasInternalSet)
                            mode = PropertyCloneMode.Internal;
                        else
                            mode = PropertyCloneMode.None;
                    }

                    // A one-to-one relation whose related property is a key gives None, even when
                    // the property is not entity-typed.
                    if (ProjectRelation != null &&
                        ProjectRelation.RelationType == RelationType.OneToOne &&
                        ProjectRelation.RelatedProperty.IsKey)
                    {
                        // avoid circular references
                        mode = PropertyCloneMode.None;
                    }

                    // For entity-typed properties this branch replaces the setter-based mode. The
                    // result is by reference if included in serialization, by value for a
                    // lightweight target, by keys when a relation exists, and None otherwise.
                    if (ProjectEntity != null)
                    {
                        if (IsIncludedInSerialization)
                            mode = PropertyCloneMode.PublicByReference;
                        else if (ProjectEntity.IsLightWeight)
                            mode = PropertyCloneMode.PublicByValue;
                        else if (ProjectRelation != null)
                        {
                            if (ProjectRelation.RelationType == RelationType.OneToOne && ProjectRelation.RelatedProperty.IsKey)
                                mode = PropertyCloneMode.None; // avoid circular references
                            else
                                mode = PropertyCloneMode.PublicByKeys;
                        }
                        else
                            mode = PropertyCloneMode.None;
                    }
                    else if (ProjectSet != null)
                    {
                        // Set-typed properties are cloned by reference only when they are included
                        // in serialization.
                        if (IsIncludedInSerialization)
                            mode = PropertyCloneMode.PublicByReference;
                        else
                            mode = PropertyCloneMode.None;
                    }
                }

                // A protected property has any Public mode lowered to Internal. None and Internal
                // are left unchanged.
                if (IsProtected)
                {
                    if (mode == PropertyCloneMode.PublicByKeys ||
                        mode == PropertyCloneMode.PublicByReference ||
                        mode == PropertyCloneMode.PublicByValue)
                    {
                        mode = PropertyCloneMode.Internal;
                    }
                }

                // An explicit "cloneMode" attribute overrides the computed default.
                PropertyCloneMode spec = XmlUtilities.GetAttribute<PropertyCloneMode>(Element, "cloneMode", mode);
                // PublicByKeys is valid only for entity or set types, so in any other case it
                // becomes PublicByReference, even when set explicitly. For example,
                // cloneMode="PublicByKeys" on a string property yields PublicByReference.
                if (spec == PropertyCloneMode.PublicByKeys && ProjectEntity == null && ProjectSet == null)
                {
                    spec = PropertyCloneMode.PublicByReference;
                }
                return spec;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "cloneMode", value.ToString());
            }
        }

        /// <summary>
        /// Determines if this property is used for dynamic search operations.
        /// </summary>
        [ModelValue(DynamicDefaultValue = true, NodeName = "searchable")]
        [GalreTo.Model.Common.Design.ModelLevel(ModelLevel.Normal)]
        [Category("Model")]
        [DisplayName("Is Searchable")]
        [Description("Determines if this property is used for dynamic search operations.")]
        public bool IsSearchable
        {
            get
            {
                // The default is true only for persistent properties that are not blobs.
                bool searchable = IsPersistent && !IsBinaryLargeObject;

                // Properties with binary, object or XML database types are not searchable by
                // default.
                if (DbType == DbType.Binary || DbType == DbType.Object || DbType == DbType.Xml)
                {
                    searchable = false;
                }

                // Set-valued and entity-valued properties are not searchable by default.
                if (IsSet)
                {
                    searchable = false;
                }
                else if (IsEntity)
                {
                    searchable = false;
                }

                // An explicit "searchable" attribute overrides the computed default.
                return XmlUtilities.GetAttribute(Element, "searchable", searchable);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "searchable", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Determines if this property is used for comparison operations.
        /// </summary>
        [GalreTo.Model.Common.Design.ModelLevel(ModelLevel.Expert)]
        [Category("Model")]
        [DisplayName("Is Comparer")]
        [Description("Determines if this property is used for comparison operations.")]
        [ModelValue(false, NodeName = "comparer")]
        public bool IsComparer
        {
            get
            {
                // A missing attribute reads as false.
                return XmlUtilities.GetAttribute<bool>(Element, "comparer");
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "comparer", value.ToString().ToLowerInvariant());
            }
        }
    }
}
