/*
 * Part of the Property model node that works out value, length, paging and serialization settings.
 * Most properties read an XML attribute on Element and fall back to a default computed from the
 * property's type, owning entity or project, and their setters write the attribute back as a
 * string, with booleans in lowercase. The fields _defaultValue, _typedDefaultValue and
 * _maxLengthValue cache computed results, and the DefaultValue and MaxLength setters clear them so
 * the next read recomputes. Several settings depend on each other: blob metadata, MaxLength and
 * SerializationMode consult IsBinaryLargeObject, IsSerializationNullable consults IsValueType, and
 * TypedDefaultValue converts the DefaultValue string.
 */
namespace GalreTo.Model
{
    #region Imports directives

    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Xml;
    using GalreTo.Model.Common.Design;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Model.Security;
    using GalreTo.Runtime;
    using GalreTo.Runtime.BinaryServices;
    using GalreTo.Runtime.UI;
    using GalreTo.Runtime.Utilities;

    #endregion

    /// <summary>
    /// Defines a property.
    /// </summary>
    public partial class Property : KeyNode<string>, IDynamicDefaultValueProvider, IClrAssemblyName, IClrFullTypeNamedObject, IDisplayNamedObject, IEditableNamedObject, IFullNamedObject, INamedObject, IUniqueNamedObject, IComparable<Property>, IEquivalent<Property>, IMessageValue, IPartTypedObject, IProjectNode, IRuleCollectionNode, ITypedObject, IComparable, GalreTo.Model.UI.IRendererCollectionNode
    {
        #region Fields

        /// <summary>
        /// The getter and setter of IsBinaryLargeObject share this attribute name, and the getter
        /// also looks it up on _sourceElement.
        /// </summary>
        private const string IsBinaryLargeObjectName = "binaryLargeObject";
        /// <summary>
        /// The BinaryLargeObjectMetaDatas getter and setter share this attribute name.
        /// </summary>
        private const string BinaryLargeObjectMetaDatasName = "binaryLargeObjectMetaDatas";

        #endregion

        #region Properties

        #region Read write

        /// <summary>
        /// Gets or sets a value indicating if the property is persistant as binary large object.
        /// </summary>
        [ModelValue(DynamicDefaultValue = true, NodeName = IsBinaryLargeObjectName)]
        [Category("Model")]
        [Description("Determines if this property is a binary large object.")]
        [DisplayName("Is Binary Large Object")]
        [ModelLevel(ModelLevel.Last)]
        public bool IsBinaryLargeObject
        {
            // The lookup order is _sourceElement first, then Element, and the first attribute
            // found wins. If _sourceElement carries the attribute, a value written by the setter
            // to Element is not seen by this getter.
            get
            {
                bool value = false;

                XmlAttribute attribute = null;

                if (_sourceElement != null)
                {
                    attribute = _sourceElement.Attributes[IsBinaryLargeObjectName];
                }

                if (attribute == null)
                {
                    attribute = Element.Attributes[IsBinaryLargeObjectName];
                }

                if (attribute != null)
                {
                    // An attribute whose text cannot be parsed as a boolean yields false.
                    return ConvertUtilities.ToBoolean(attribute.Value, value);
                }

                // This is reached only when neither element has the attribute, so the Element
                // lookup passed as the fallback returns the false default.
                return GetBooleanValue(IsBinaryLargeObjectName, XmlUtilities.GetAttribute(Element, IsBinaryLargeObjectName, value));
            }
            set
            {
                // The value is written only to Element, never to _sourceElement, as "true" or
                // "false".
                XmlUtilities.SetAttribute(Element, IsBinaryLargeObjectName, value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Creates the binary large object metadata properties.
        /// </summary>
        public void CreateBinaryLargeObjectMetadataProperties()
        {
            // The work is delegated to the owning entity. A property that is not attached to an
            // entity cannot do it, so it throws instead.
            Entity entity = this.Entity;

            if (entity == null)
            {
                throw new InvalidOperationException();
            }

            entity.CreateBinaryLargeObjectMetaDataProperties(this);
        }

        /// <summary>
        /// Gets or sets a value indicating which metadatas will be exposed in the binary large object proxy.
        /// </summary>
        [ModelValue(DynamicDefaultValue = true)]
        [Category("Model")]
        [Description("Defines the metadata for a binary large object property.")]
        [DisplayName("Binary Large Object MetaDatas")]
        [ModelLevel(ModelLevel.Last)]
        public virtual BinaryLargeObjectMetaDatas BinaryLargeObjectMetaDatas
        {
            // The computed default applies only to blobs. A stored attribute is not read at all
            // when IsBinaryLargeObject is false, so the result is None whatever is stored.
            get
            {
                BinaryLargeObjectMetaDatas value = BinaryLargeObjectMetaDatas.None;

                if (!IsBinaryLargeObject)
                {
                    return value;
                }

                // Blobs shown through one of the four file or image UI types default to the
                // Default set of metadata, and other blobs default to None. An explicit attribute
                // replaces either default.
                if (this.UIType == UIType.FileUpload || this.UIType == UIType.FileLink || this.UIType == UIType.FileDownload || this.UIType == UIType.ImageFileUpload)
                {
                    value = BinaryLargeObjectMetaDatas.Default;
                }
                
                return XmlUtilities.GetAttribute<BinaryLargeObjectMetaDatas>(Element, BinaryLargeObjectMetaDatasName, value);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, BinaryLargeObjectMetaDatasName, value.ToString());
            }
        }

        /// <summary>
        /// Gets or sets the typed default value.
        /// </summary>
        [Browsable(false)]
        public object TypedDefaultValue
        {
            // A resolved value is cached in _typedDefaultValue until the DefaultValue setter
            // clears it. The early null returns and the enumeration result are not cached, so they
            // are worked out again on every read. A detached property returns whatever is cached,
            // which may be null.
            get
            {
                if (_typedDefaultValue == null && !IsDetached)
                {
                    if (DefaultValue == null && ((ITypedObject)this).IsModelNullable)
                    {
                        // The property value is null.
                        return null;
                    }

                    // Entity-typed and set-typed properties have no typed default, even when a
                    // DefaultValue string exists.
                    if (IsEntity)
                    {
                        return null;
                    }

                    if (IsSet)
                    {
                        return null;
                    }

                    // Enumeration defaults are converted by the project enumeration instead of
                    // through a CLR type.
                    if (IsEnumeration)
                    {
                        return ProjectEnumeration.GetTypedValue(DefaultValue);
                    }

                    // The type is first resolved by its full name alone, then retried with the
                    // assembly name appended, for example "My.Type, MyAssembly".
                    Type type = ConvertUtilities.GetType(ClrFullTypeName);

                    if (type == null && !string.IsNullOrEmpty(ClrAssemblyName))
                    {
                        type = ConvertUtilities.GetType(ClrFullTypeName + ", " + ClrAssemblyName);
                    }

                    if (type != null)
                    {
                        // A default that GetStaticExpression recognizes is converted from that
                        // expression's result. Otherwise the raw DefaultValue string is converted,
                        // using the project culture.
                        _typedDefaultValue = ConvertUtilities.GetStaticExpression(DefaultValue);

                        if (_typedDefaultValue != null)
                        {
                            _typedDefaultValue = ConvertUtilities.ChangeType(_typedDefaultValue, type, Project.Culture);
                        }
                        else
                        {
                            _typedDefaultValue = ConvertUtilities.ChangeType(DefaultValue, type, Project.Culture);
                        }
                    }
                }

                return _typedDefaultValue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the default value has been specified for this instance.
        /// </summary>
        [Browsable(false)]
        public bool IsDefaultValueSpecified
        {
            // Only the stored defaultValue is checked. Computed fallbacks from DefaultValue, such
            // as "-1" for identity keys or an enumeration default, do not make this true.
            get { return GetStringValue("defaultValue", null) != null; }
        }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        [ModelValue(DynamicDefaultValue = true)]
        [ModelLevel(ModelLevel.First)]
        [Category("Model")]
        [DisplayName("Default Value")]
        [Description("Defines the default value.")]
        public string DefaultValue
        {
            // A null _defaultValue means "not computed", so a property that resolves to no default
            // repeats the lookups on every read.
            get
            {
                // Keys skip the stored value. Their only possible default is the identity "-1"
                // below.
                if (_defaultValue == null && !IsKey)
                {
                    _defaultValue = GetStringValue("defaultValue", XmlUtilities.GetAttribute(Element, "defaultValue", (string)null));

                    if (_defaultValue != null)
                    {
                        // The stored text is treated as a format string whose {0} is replaced by
                        // the project default namespace. For example, "{0}.Colors.Red" in a
                        // project whose namespace is Acme becomes "Acme.Colors.Red".
                        _defaultValue = string.Format(Project.Culture, _defaultValue, Project.DefaultNamespace);
                    }
                }

                if (_defaultValue == null && IsKey && IsPersistenceIdentity)
                {
                    _defaultValue = "-1";
                }

                // Non-nullable enumeration properties without their own default take the full type
                // name of the enumeration's default value. The null-conditional yields null when
                // there is no such value.
                if (_defaultValue == null && !IsModelNullable && IsEnumeration && ProjectEnumeration.DefaultValue != null)
                {
                    _defaultValue = ProjectEnumeration.DefaultEnumerationValue?.ClrFullTypeName;
                }

                return _defaultValue;
            }
            // Both caches are cleared so that DefaultValue and TypedDefaultValue reflect the new
            // text on their next read.
            set { XmlUtilities.SetAttribute(Element, "defaultValue", value); _defaultValue = null; _typedDefaultValue = null; }
        }

        /// <summary>
        /// Gets or sets a value indicating if the property must generate code tracing.
        /// </summary>
        [ModelValue(DynamicDefaultValue = true, NodeName="trace")]
        [Category("Production")]
        [Description("Determines if the property must be traced.")]
        [DisplayName("Trace")]
        [ModelLevel(ModelLevel.Last)]
        public bool MustTrace
        {
            get
            {
                bool defaultValue;

                // Without an owning entity, tracing defaults to on. Otherwise the entity's
                // DefaultMustTraceProperties setting is the default. The "trace" attribute
                // overrides both.
                if (Entity != null)
                {
                    defaultValue = Entity.DefaultMustTraceProperties;
                }
                else
                {
                    defaultValue = true;
                }

                return XmlUtilities.GetAttribute(Element, "trace", defaultValue);
            }
            set { XmlUtilities.SetAttribute(Element, "trace", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets the directory property type.
        /// </summary>
        [ModelValue(DirectoryPropertyType.None)]
        [Category("Security")]
        [DisplayName("Directory Property Type")]
        [Description("Associates the property with a membership provider (user, role) property.")]
        [ModelLevel(ModelLevel.Last)]
        public DirectoryPropertyType DirectoryPropertyType
        {
            get { return XmlUtilities.GetAttribute(Element, "directoryPropertyType", DirectoryPropertyType.None); }
            set { XmlUtilities.SetAttribute(Element, "directoryPropertyType", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the cascade save mode.
        /// </summary>
        [ModelValue(CascadeType.None, DynamicDefaultValue = true)]
        [Category("Model")]
        [DisplayName("Cascade Save")]
        [Description("Defines the cascade save mode.")]
        [ModelLevel(ModelLevel.First)]
        public CascadeType CascadeSave
        {
            get
            {
                // Cascading applies only to properties typed as a project entity or set. For any
                // other property the result is None, even if a cascadeSave attribute is stored.
                if (ProjectEntity == null && ProjectSet == null)
                {
                    return CascadeType.None;
                }

                // The project-wide default is used when the property has no cascadeSave attribute.
                CascadeType defaultValue = Project.DefaultCascadeSave;

                return XmlUtilities.GetAttribute(Element, "cascadeSave", defaultValue);
            }
            set { XmlUtilities.SetAttribute(Element, "cascadeSave", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the cascade delete mode.
        /// </summary>
        [ModelValue(CascadeType.None, DynamicDefaultValue = true)]
        [Category("Model")]
        [Description("Defines the cascade delete mode.")]
        [DisplayName("Cascade Delete")]
        [ModelLevel(ModelLevel.First)]
        public CascadeType CascadeDelete
        {
            get
            {
                // As with CascadeSave, non-entity, non-set properties report None regardless of
                // the stored cascadeDelete attribute, and Project.DefaultCascadeDelete is the
                // fallback otherwise.
                if (ProjectEntity == null && ProjectSet == null)
                {
                    return CascadeType.None;
                }

                return XmlUtilities.GetAttribute(Element, "cascadeDelete", Project.DefaultCascadeDelete);
            }
            set { XmlUtilities.SetAttribute(Element, "cascadeDelete", value.ToString()); }
        }

        /// <summary>
        /// Replaces _persistenceSerializationMode with a type-based default, or with the stored
        /// attribute, but only while the field still holds the combined Double|String|SimpleString
        /// value that the public property declares as its default. A type name of null leaves the
        /// field unchanged.
        /// </summary>
        private void ApplyDefaultPersistenceSerializationMode()
        {
            string clrFullTypeName = ClrFullTypeName;
            
            if (clrFullTypeName == null)
            {
                return;
            }

            if (_persistenceSerializationMode != (PersistenceSerializationMode.Double | PersistenceSerializationMode.String | PersistenceSerializationMode.SimpleString))
            {
                // The value is mapped explicitly.
                return;
            }

            PersistenceSerializationMode defaultValue;

            // The assembly name is appended so that the serializability check and the type lookup
            // below can find types outside the default load context.
            string fullName = clrFullTypeName;
            if (!string.IsNullOrEmpty(ClrAssemblyName))
            {
                fullName += ", " + ClrAssemblyName;
            }
            if (GalreToPersistence.IsGalreToSerializable(fullName))
            {
                defaultValue = PersistenceSerializationMode.GalreTo;
            }
            else if (IsOtherType || (ProjectType != null && ProjectRelation == null))
            {
                defaultValue = PersistenceSerializationMode.Serializable;
            }
            else
            {
                defaultValue = PersistenceSerializationMode.SimpleString;
            }

            // The lookup is passed false, and a null result only skips the enum check.
            Type type = AssemblyUtilities.GetType(fullName, false);

            // CLR enums always end up as SimpleString, and this overrides even the GalreTo choice
            // made above.
            if (type != null && type.IsEnum)
            {
                defaultValue = PersistenceSerializationMode.SimpleString;
            }

            // A stored persistenceSerializationMode attribute wins over the default chosen above,
            // and the result is what the public property will return from then on.
            _persistenceSerializationMode = XmlUtilities.GetAttribute<PersistenceSerializationMode>(Element, "persistenceSerializationMode", defaultValue);
        }

        /// <summary>
        /// This reports only whether the attribute is present, not what value it holds.
        /// </summary>
        internal bool HasPersistenceSerializationMode
        {
            get { return Element.HasAttribute("persistenceSerializationMode"); }
        }

        /// <summary>
        /// Gets or sets the persistence serialization mode.
        /// </summary>
        [DefaultValue(PersistenceSerializationMode.Double | PersistenceSerializationMode.String | PersistenceSerializationMode.SimpleString)]
        [Category("Persistence")]
        [DisplayName("Persistence Serialization Mode")]
        [Description("Defines how the property will be serialized in the persistence layer.")]
        [ModelLevel(ModelLevel.Last)]
        public PersistenceSerializationMode PersistenceSerializationMode
        {
            // Non-persistent properties report None, but the field keeps its value, so it shows
            // again if IsPersistent becomes true.
            get { return IsPersistent ? _persistenceSerializationMode : PersistenceSerializationMode.None; }
            // Both the attribute and the field are updated, so the getter reflects the new value
            // without waiting for ApplyDefaultPersistenceSerializationMode.
            set { XmlUtilities.SetAttribute(Element, "persistenceSerializationMode", value.ToString()); _persistenceSerializationMode = value; }
        }

        /// <summary>
        /// Gets or sets the serialization mode.
        /// </summary>
        [DefaultValue(SerializationMode.Readable)]
        [Category("Service")]
        [DisplayName("Serialization Mode")]
        [Description("Defines how the property will be serialized.")]
        [ModelLevel(ModelLevel.Last)]
        public SerializationMode SerializationMode
        {
            get
            {
                SerializationMode defaultValue = SerializationMode.None;

                // The boolean attribute named by SerializeName takes precedence, and the one named
                // by ServiceSerializableName is read only when the first is absent.
                string serializationModeValue = XmlUtilities.GetAttribute(Element, ModelAttributeNames.SerializeName, (string)null);

                if (serializationModeValue == null)
                {
                    serializationModeValue = XmlUtilities.GetAttribute(Element, ModelAttributeNames.ServiceSerializableName, (string)null);
                }

                // By default, simple properties (excluding binary large objects) are readable.
                if ((!IsBinaryLargeObject && ProjectEntity == null && ProjectSet == null && !IsOtherType) && !IsMetaData)
                {
                    defaultValue |= SerializationMode.Readable;
                }

                // A CLR property that exists without a setter resets the default to None. The
                // boolean attribute handled next is applied after this reset, so "true" can still
                // make it Readable.
                if (ExistingProperty != null && ExistingProperty.GetSetMethod() == null)
                {
                    // The property cannot be serialized: readonly property.
                    defaultValue = SerializationMode.None;
                }

                // Worked example: an entity-typed, non-key property with serialize="true" goes
                // from None to Readable, while the same property as a key stays None. An
                // unparsable value counts as false and clears both Readable and Writable.
                if (!string.IsNullOrEmpty(serializationModeValue))
                {
                    if (ConvertUtilities.ToBoolean(serializationModeValue, false))
                    {
                        if (ProjectEntity == null || !IsKey)
                        {
                            defaultValue |= SerializationMode.Readable;
                        }
                    }
                    else
                    {
                        defaultValue &= ~(SerializationMode.Readable | SerializationMode.Writable);
                    }
                }

                // An explicit serializationMode attribute overrides everything computed above. The
                // setter writes "serializationMode", so it is assumed to equal
                // ModelAttributeNames.SerializationModeName.
                return XmlUtilities.GetAttribute(Element, ModelAttributeNames.SerializationModeName, defaultValue);
            }
            set { XmlUtilities.SetAttribute(Element, "serializationMode", value.ToString()); }
        }

        /// <summary>
        /// Gets a value indicating if this property is included in the serialization.
        /// </summary>
        [Browsable(false)]
        public bool IsIncludedInSerialization
        {
            // True when the final SerializationMode includes the Readable flag, whatever other
            // flags are also set.
            get { return (SerializationMode & SerializationMode.Readable) == SerializationMode.Readable; }
        }

        /// <summary>
        /// Gets a value indicating if this property type is a value type.
        /// </summary>
        [Browsable(false)]
        public UnknownBoolean IsValueType
        {
            // Project enumerations are treated as value types, and project entities and sets as
            // reference types. These checks come before the isValueType override, so that
            // attribute cannot change them.
            get
            {
                if (ProjectEnumeration != null)
                {
                    return UnknownBoolean.True;
                }

                if (ProjectEntity != null)
                {
                    return UnknownBoolean.False;
                }

                if (ProjectSet != null)
                {
                    return UnknownBoolean.False;
                }

                // The CLR type is looked up by full name, with the assembly name appended when one
                // is set. A null result means the type could not be determined.
                bool? clrIsValueType = AssemblyUtilities.IsValueType(string.IsNullOrEmpty(ClrAssemblyName) ? ClrFullTypeName : ClrFullTypeName + ", " + ClrAssemblyName);

                string forceValueType = GetStringValue(ModelAttributeNames.IsValueTypeName, null);

                if (!string.IsNullOrEmpty(forceValueType))
                {
                    // A forced value wins. If it cannot be parsed, the CLR answer is used, or
                    // false when that is unknown.
                    return ConvertUtilities.ToBoolean(forceValueType, clrIsValueType.HasValue ? clrIsValueType.Value : false) ? UnknownBoolean.True : UnknownBoolean.False;
                }

                // An unresolvable type with no override gives None instead of guessing.
                if (!clrIsValueType.HasValue)
                {
                    // We don't know
                    return UnknownBoolean.None;
                }

                if (!clrIsValueType.Value)
                {
                    return UnknownBoolean.False;
                }

                return UnknownBoolean.True;
            }
        }

        /// <summary>
        /// Gets a value indicating if this property type is a reference type.
        /// </summary>
        [Browsable(false)]
        public UnknownBoolean IsReferenceType
        {
            get
            {
                // This mirrors IsValueType: False becomes True, True becomes False, and None stays
                // None.
                if (IsValueType == UnknownBoolean.False)
                {
                    return UnknownBoolean.True;
                }
                
                if (IsValueType == UnknownBoolean.True)
                {
                    return UnknownBoolean.False;
                }

                return (UnknownBoolean.None);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating if the property may be skipped when serialized.
        /// </summary>
        [ModelValue(DynamicDefaultValue = true, NodeName = "serializationNullable")]
        [Category("Service")]
        [DisplayName("Is Serialization Nullable")]
        [Description("Determines if the property can be skipped when serialized.")]
        [ModelLevel(ModelLevel.Last)]
        public bool IsSerializationNullable
        {
            get
            {
                // Worked example: a non-nullable int property defaults to false, while string,
                // entity or unresolved types default to true, because only a confirmed value type
                // gives false. A nullable model property is always true by default, and the
                // attribute overrides both cases.
                bool defaultValue = IsValueType != UnknownBoolean.True;

                if (IsModelNullable)
                {
                    defaultValue = true;
                }

                return XmlUtilities.GetAttribute(Element, "serializationNullable", defaultValue);
            }
            set { XmlUtilities.SetAttribute(Element, "serializationNullable", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets or sets the order of this instance against other properties instances.
        /// </summary>
        [ModelValue(DefaultValuePath = "ModelIndex")]
        [Category("Service")]
        [Description("Defines the sort order of this property when serialized.")]
        [DisplayName("Serialization Order")]
        [ModelLevel(ModelLevel.Last)]
        public int SerializationOrder
        {
            get
            {
                // Without an explicit value, properties serialize in their ModelIndex order.
                return XmlUtilities.GetAttribute(Element, "serializationOrder", this.ModelIndex);
            }
            set { XmlUtilities.SetAttribute(Element, "serializationOrder", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets a value indicating if this property holds percentages. Only valid for number reverences.
        /// </summary>
        [ModelValue(DynamicDefaultValue = true, NodeName = "percentage")]
        [Category("Model")]
        [Description("Determines if this property is a number. Only valid for properties of number type.")]
        [DisplayName("Is Percentage")]
        [ModelLevel(ModelLevel.Last)]
        public bool IsPercentage
        {
            // Returns true only when the UI type is Percentage, TimePicker or AutoComplete and the
            // stored flag is true. With any other UI type it is false, even though the setter
            // still writes the attribute.
            get { return (this.UIType == UIType.Percentage || this.UIType == UIType.TimePicker || this.UIType == UIType.AutoComplete) && GetBooleanValue("percentage", XmlUtilities.GetAttribute(Element, "percentage", false)); }
            set { XmlUtilities.SetAttribute(Element, "percentage", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Gets the minimum value of the property.
        /// </summary>
        [Category("Model")]
        public object Min
        {
            get
            {
                // Detached properties have no minimum.
                if (this.IsDetached)
                {
                    return null;
                }

                // Enumerations with a defined minimum member report that member's typed value.
                if (IsEnumeration && ProjectEnumeration.MinValue != null)
                {
                    return ProjectEnumeration.MinValue.TypedValue;
                }

                // The type is resolved by full name only, without appending ClrAssemblyName. A
                // type that cannot be found gives null.
                Type type = ConvertUtilities.GetType(ClrFullTypeName);

                if (type == null)
                {
                    return null;
                }

                return ConvertUtilities.GetMinValue(type);
            }
        }

        /// <summary>
        /// The gets or sets the number of decimals.
        /// </summary>
        [ModelValue(DynamicDefaultValue = true)]
        [Category("Model")]
        [Description("Defines the number of decimals of this property. Only valid for properties of number type.")]
        [DisplayName("Decimals")]
        [ModelLevel(ModelLevel.Last)]
        public int Decimals
        {
            get
            {
                int defaultDecimals = 0;

                // The stored decimals value, falling back to 0, is parsed with the current
                // culture.
                int value = GetInt32Value("decimals", XmlUtilities.GetAttribute<int>(Element, "decimals", defaultDecimals), CultureInfo.CurrentCulture);

                // A negative setting is read as its magnitude, so "-2" gives 2. Math.Abs throws
                // OverflowException for int.MinValue.
                return Math.Abs(value);
            }
            set { XmlUtilities.SetAttribute(Element, "decimals", value.ToString()); }
        }

        /// <summary>
        /// Gets the maximum value of the property.
        /// </summary>
        [Category("Model")]
        public object Max
        {
            get
            {
                // Max follows the same rules as Min, using the enumeration's maximum member or the
                // CLR type's maximum.
                if (this.IsDetached)
                {
                    return null;
                }

                if (IsEnumeration && ProjectEnumeration.MaxValue != null)
                {
                    return ProjectEnumeration.MaxValue.TypedValue;
                }

                Type type = ConvertUtilities.GetType(ClrFullTypeName);

                if (type == null)
                {
                    return null;
                }

                return ConvertUtilities.GetMaxValue(type);
            }
        }

        /// <summary>
        /// Gets or sets the maximum length of this property.
        /// </summary>
        [Category("Model")]
        [Description("Defines this property maximum length. Mostly used for storage or persistence operations.")]
        [DisplayName("Maximum Length")]
        [DefaultValue(256)]
        [ModelLevel(ModelLevel.First)]
        public int MaxLength
        {
            // _maxLengthValue caches the result, with 0 meaning "not computed yet". The setter
            // resets it to 0 so that the next read recomputes it.
            get
            {
                // Unspecified properties report 0 before any cached value is consulted.
                if (this.IsUnspecified)
                {
                    return 0;
                }

                // Blobs are unbounded, and this is returned without touching the cache.
                if (IsBinaryLargeObject)
                {
                    return int.MaxValue;
                }

                // "Other" types and entity references that are not relations are forced to -1.
                // Because -1 is not 0, the lookup below is skipped and -1 is returned every time.
                if (IsOtherType || (ProjectEntity != null && ProjectRelation == null))
                {
                    _maxLengthValue = -1;
                }

                if (_maxLengthValue == 0)
                {
                    // The stored maxLength is parsed with the current culture, with 0 as the
                    // fallback.
                    _maxLengthValue = GetInt32Value("maxLength", XmlUtilities.GetAttribute<int>(Element, "maxLength", _maxLengthValue), CultureInfo.CurrentCulture);

                    // A specific value is kept as it is, for example maxLength="50" gives 50,
                    // while any other negative value becomes UnspecifiedMaxLength.
                    if (_maxLengthValue != UnspecifiedMaxLength)
                    {
                        if (_maxLengthValue < 0)
                        {
                            _maxLengthValue = UnspecifiedMaxLength;
                        }
                    }
                    else if (HasVariableLength)
                    {
                        if (this.IsDetached)
                        {
                            _maxLengthValue = 256;
                        }
                        else
                        {
                            _maxLengthValue = Project.DefaultMaxLength;
                        }
                    }
                    else if (ClrFullTypeName == typeof(char).FullName)
                    {
                        _maxLengthValue = 1;
                    }
                }

                // A computed 0 stays uncached, so the lookup runs again on the next read.
                return _maxLengthValue;
            }
            set { XmlUtilities.SetAttribute(Element, "maxLength", value.ToString()); _maxLengthValue = 0; }
        }

        /// <summary>
        /// Exposes a value indicating if the entity is paged.
        /// </summary>
        [Browsable(false)]
        public bool IsPaged
        {
            // Paging is on whenever PageSize holds anything other than the UnspecifiedMaxLength
            // marker value.
            get { return PageSize != UnspecifiedMaxLength; }
        }

        /// <summary>
        /// Gets or sets a value indicating the search step size when the property is paginated.
        /// </summary>
        [ModelValue(DynamicDefaultValue = true)]
        [Category("Model")]
        [DisplayName("Page Search Step")]
        [Description("Defines the page search step when this property is paged. Only used for collection type properties.")]
        [ModelLevel(ModelLevel.Last)]
        public int PageSearchStep
        {
            get
            {
                string value = GetStringValue("pageSearchStep", XmlUtilities.GetAttribute(Element, "pageSearchStep", (string)null));

                // With no value stored, the project default is used only when the project opts in
                // through ApplyDefaultPageSearchStep. Otherwise the result is 32767.
                if (string.IsNullOrEmpty(value))
                {
                    if (this.Project != null && this.Project.ApplyDefaultPageSearchStep)
                    {
                        return this.Project.DefaultPageSearchStep;
                    }

                    return 32767;
                }

                // The ModelConstants.Inherit keyword is compared case-insensitively and always
                // defers to the project's DefaultPageSearchStep.
                if (string.Compare(value, ModelConstants.Inherit, true) == 0)
                {
                    return this.Project.DefaultPageSearchStep;
                }
                else
                {
                    // Text that cannot be parsed falls back to 32767, and so does any value of
                    // zero or less. For example, "0" and "-5" both give 32767, while "100" gives
                    // 100.
                    int pageSearchStep = ConvertUtilities.ToInt32(value, 32767);

                    if (pageSearchStep <= 0)
                    {
                        pageSearchStep = 32767;
                    }

                    return pageSearchStep;
                }
            }
            // The setter stores the number as text, so a value of zero or less written here is
            // still read back as 32767.
            set { XmlUtilities.SetAttribute(Element, "pageSearchStep", value.ToString()); }
        }
        #endregion

        #endregion
    }
}
