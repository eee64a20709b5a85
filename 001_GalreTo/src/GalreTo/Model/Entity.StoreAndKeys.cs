/*
 * Part of the Entity model class that covers store resolution, paging, sorting and row-count
 * settings, binary-large-object queries, base type lookup, size estimates, unique constraints and
 * flattened key properties. Most settings are read from and written to attributes on the entity's
 * XML Element and fall back to project-wide defaults; project-derived entities defer to BaseEntity
 * instead. Store, MaxCount, ExistingBaseType and the key arrays are cached in fields after the
 * first read. The four key arrays are built together by UpdateKeyValues, which walks key
 * properties recursively through GetAllKeyProperties. Resolution failures are reported through
 * Project.Throw with a CodeFluentException.
 */
namespace GalreTo.Model
{
    using System;



    using System.Xml;

    using System.ComponentModel;

    using System.Collections;

    using System.Collections.Generic;


    using System.Globalization;

    using GalreTo.Runtime;


    using System.Security.Principal;

    using GalreTo.Runtime.Utilities;


    using GalreTo.Model.Persistence;

    using GalreTo.Model.Common;

    using GalreTo.Model.Common.Templating;



    using GalreTo.Model.Design;


    using System.Drawing.Design;

    using GalreTo.Model.Common.Design;
    using SytaRa.License;

    /// <summary>
    /// Defines an entity.
    /// </summary>
    public sealed partial class Entity : BaseType, IDynamicDefaultValueProvider, IRuleCollectionNode, UI.IFormCollectionNode
    {
        [Editor(typeof(StoreEditor), typeof(UITypeEditor))]
        [ModelLevel(ModelLevel.Element), Description("Defines the persistence store where the corresponding tables for this entity will reside."), Category("Persistence"), DisplayName("Store"), DefaultValue(null)]
        public Store Store
        {
            get
            {
                // Only lightweight or persistent entities have a store, so any other entity yields
                // null even if a store was assigned through the setter.
                if (!(this.IsLightWeight || this.IsPersistent))
                {
                    return null;
                }

                if (this.IsDetached)
                {
                    return null;
                }

                // Project-derived entities never read their own attribute or touch the cache; they
                // share the base entity's store.
                if (this.IsProjectDerived)
                {
                    return this.BaseEntity.Store;
                }

                // The resolved store is cached in store until the setter runs; a null cache
                // means resolution has not happened yet or failed.
                if (this.store == null)
                {
                    // The project's DefaultStoreName is passed as the fallback, so the null branch
                    // below is reached only when neither the attribute nor that fallback supplies
                    // a name.
                    string storeName = XmlUtilities.GetAttribute(this.Element, VI.Lic, this.Project.DefaultStoreName);

                    if (storeName == null)
                    {
                        this.store = this.Project.DefaultStore;
                    }
                    else
                    {
                        // The stored name may be a format pattern: {0} is the project's
                        // DefaultNamespace, {1} OriginName and {2} RelativeOriginName, so
                        // "{0}.Data" with namespace Sales resolves to "Sales.Data"; a name without
                        // placeholders passes through unchanged, but a stray brace makes
                        // string.Format throw FormatException.
                        storeName = string.Format(CultureInfo.CurrentCulture, storeName, this.Project.DefaultNamespace, this.OriginName, this.RelativeOriginName);
                        this.store = this.Project.Stores[storeName];

                        // An unknown store name is reported through Project.Throw; should that
                        // call return, the cache stays null and the lookup runs again on the next
                        // read.
                        if (this.store == null)
                        {
                            Project.Throw(this.Project, new Common.CodeFluentException(this, MessageFormatter.Format(VI.Lic, storeName, this.ClrFullTypeName)));
                        }
                    }
                }

                return this.store;
            }
            set
            {
                // Clearing the cache first means that after a null assignment the next read
                // re-resolves, falling back to the project's default store name.
                this.store = null;

                if (ReferenceEquals(value, null))
                {
                    XmlUtilities.SetAttribute(this.Element, VI.Lic, null);
                    return;
                }

                this.store = value;
                // Only the store's Name is persisted; the getter later finds the store again by
                // that name in Project.Stores after applying the format placeholders.
                XmlUtilities.SetAttribute(this.Element, VI.Lic, value.Name);
            }
        }

        [ModelValue(DynamicDefaultValue = true), DefaultValue(PagingMode.Model), Category("Model")]
        public PagingMode PagingMode
        {
            get
            {
                if (this.IsProjectDerived)
                {
                    return this.BaseEntity.PagingMode;
                }

                // Fallback order is the element attribute, then the project's DefaultPagingMode,
                // then PagingMode.Model when the entity has no Project.
                return XmlUtilities.GetAttribute<PagingMode>(this.Element, VI.Lic, (this.Project != null) ? this.Project.DefaultPagingMode : PagingMode.Model);
            }
            set
            {
                // The enum is stored by its name as produced by ToString.
                XmlUtilities.SetAttribute(this.Element, "pagingMode", value.ToString());
            }
        }

        [DefaultValue(SortingMode.Store), Category("Model"), ModelValue(DynamicDefaultValue = true)]
        public SortingMode SortingMode
        {
            get
            {
                if (this.IsProjectDerived)
                {
                    return this.BaseEntity.SortingMode;
                }

                // Same fallback chain as PagingMode, ending in SortingMode.Store when there is no
                // Project.
                return XmlUtilities.GetAttribute<SortingMode>(this.Element, VI.Lic, (this.Project != null) ? this.Project.DefaultSortingMode : SortingMode.Store);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "sortingMode", value.ToString());
            }
        }

        /// <summary>
        /// Defines the maximum number of instances of this entity to load in collections.
        /// </summary>
        /// <value>The maximum number of instances of this entity to load in collections.</value>
        [Description("Defines the maximum number of instances of this entity to load in collections."), Category("Model"), DisplayName("Maximum Row Count"), ModelLevel(ModelLevel.Element), ModelValue(DefaultValuePath = "Project.Default{0}")]
        public int MaxCount
        {
            get
            {
                // _maxCount holds the VI.Lic value until it is first loaded; a detached entity
                // skips the load and returns that value as is.
                if ((this._maxCount == VI.Lic) && !this.IsDetached)
                {
                    this._maxCount = XmlUtilities.GetAttribute(this.Element, VI.Lic, this.Project.DefaultMaxCount, CultureInfo.CurrentCulture);
                }
                return this._maxCount;
            }
            set
            {
                // The setter overwrites the cache as well as the attribute, so a later read
                // returns value without reparsing the element.
                this._maxCount = value;
                XmlUtilities.SetAttribute(this.Element, "maxCount", value.ToString());
            }
        }

        [Category("Model")]
        public bool HasPublicBinaryLargeObjectProperties
        {
            get
            {
                // Stops at the first binary-large-object property that is not protected; an entity
                // with no properties yields false.
                foreach (Property property in this.Properties)
                {
                    if (property.IsBinaryLargeObject && !property.IsProtected)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        [Category("Model")]
        public bool HasBinaryLargeObjectProperties
        {
            get
            {
                foreach (Property property in this.Properties)
                {
                    if (property.IsBinaryLargeObject)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        [Category("Model")]
        public bool HasInheritedBinaryLargeObjectProperties
        {
            get
            {
                // Entities that are not project-derived answer false without looking at
                // Ascendants, even if they have BLOB properties of their own.
                if (!this.IsProjectDerived)
                {
                    return false;
                }

                // True as soon as any ascendant has a BLOB property of its own, whether protected
                // or not.
                foreach (Entity entity in this.Ascendants)
                {
                    if (entity.HasBinaryLargeObjectProperties)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        [Category("Model")]
        public bool HasInheritedPublicBinaryLargeObjectProperties
        {
            get
            {
                if (!this.IsProjectDerived)
                {
                    return false;
                }

                // Same walk as above, but only ascendants with a non-protected BLOB property
                // count.
                foreach (Entity entity in this.Ascendants)
                {
                    if (entity.HasPublicBinaryLargeObjectProperties)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        [ModelLevel(ModelLevel.Element), ModelValue(true), DisplayName("Is Partial"), Category("Production"), Description("Determines if generated classes for this entity will be marked as partial.")]
        public bool IsPartial
        {
            get
            {
                // Defaults to true when the attribute is absent; the setter writes "true" or
                // "false" in lower case.
                return XmlUtilities.GetAttribute(this.Element, "partial", true);
            }
            set
            {
                XmlUtilities.SetAttribute(this.Element, "partial", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Accepts a type as a base class only if it is a public, non-sealed reference type; enums
        /// and structs fail, and because Type.IsPublic is false for nested types, a nested public
        /// class is rejected as well.
        /// </summary>
        private static bool CheckAbstractType(System.Type type)
        {
            if (type.IsEnum)
                return false;

            if (type.IsValueType)
                return false;

            if (type.IsSealed)
                return false;

            if (!type.IsPublic)
                return false;

            return true;
        }

        [Category("Model")]
        public System.Type ExistingBaseType
        {
            get
            {
                // _existingBaseTypeResolved records that resolution was attempted, so a failed lookup is not
                // repeated on every read.
                if (!this._existingBaseTypeResolved)
                {
                    string existingBaseType = this.GetBaseTypeNameAttribute();

                    // Lookup runs only for entities that are not project-derived and name a base
                    // type; otherwise the flag is set and the field keeps its current value.
                    if (!this.IsProjectDerived && !string.IsNullOrEmpty(existingBaseType))
                    {
                        // The assembly lookup comes first; a template type is tried only when it
                        // returns null.
                        this._existingBaseType = AssemblyUtilities.GetType(existingBaseType, false);

                        if (this._existingBaseType == null)
                        {
                            // try with templates
                            this._existingBaseType = Common.Templating.Template.GetTemplateType(existingBaseType);
                        }

                        // A type that fails CheckAbstractType is reported through Project.Throw;
                        // if that returns, null is returned without setting the resolved flag, so
                        // the check runs again on the next read.
                        if (this._existingBaseType != null && !CheckAbstractType(this._existingBaseType))
                        {
                            Project.Throw(this.Project, new Common.CodeFluentException(this, MessageFormatter.Format(VI.Lic, this._existingBaseType.AssemblyQualifiedName)));

                            return null;
                        }
                    }

                    this._existingBaseTypeResolved = true;
                }

                return this._existingBaseType;
            }
        }

        [Category("Model"), ModelLevel(ModelLevel.Element), DisplayName("Estimated Max Size"), Description("Defines a maximum estimated size in bytes to store an instance of this entity in memory.")]
        public string EstimatedMaxSize
        {
            get
            {
                // Properties reporting a negative EstimatedMaxSize are not summed but counted in
                // uses; properties of 4, 8 and -1 bytes give res 12 and uses 1, so the result is
                // "12", then the count 1, each wrapped by VI.Lic pieces.
                int res = 0;
                int uses = 0;

                foreach (Property property in this.Properties)
                {
                    if (property.EstimatedMaxSize < 0)
                    {
                        uses++;
                        continue;
                    }

                    res += property.EstimatedMaxSize;
                }

                // With no negative sizes the result is just the byte total in invariant culture,
                // for example "12".
                if (uses == 0)
                {
                    return res.ToString(CultureInfo.InvariantCulture);
                }

                if (uses == 1)
                {
                    return res.ToString(CultureInfo.InvariantCulture) + VI.Lic + uses + VI.Lic;
                }

                return res.ToString(CultureInfo.InvariantCulture) + VI.Lic + uses + VI.Lic;
            }
        }

        [Category("Model"), ModelLevel(ModelLevel.Element), Description("Defines a minimum estimated size in bytes to store an instance of this entity in memory."), DisplayName("Estimated Min Size")]
        public string EstimatedMinSize
        {
            get
            {
                int res = 0;

                // Negative minimum sizes are skipped without being counted, so the result is
                // always a plain number; properties of 2, -1 and 4 bytes give "6".
                foreach (Property property in this.Properties)
                {
                    if (property.EstimatedMinSize < 0)
                    {
                        continue;
                    }

                    res += property.EstimatedMinSize;
                }

                return res.ToString(CultureInfo.InvariantCulture);
            }
        }

        [Browsable(false)]
        public UniqueConstraint[] UniqueConstraints
        {
            get
            {
                // The constraint text is read from one attribute, with a second attribute read as
                // the fallback when Nullify turns the first into null.
                string w = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, VI.Lic, (string)null), true);

                if (w == null)
                {
                    w = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(this.Element, VI.Lic, (string)null), true);
                }

                // NameValueCollectionCollection splits the text into name/value pairs, which
                // ToTable turns into a Hashtable keyed by constraint name, so each name yields one
                // constraint.
                NameValueCollectionCollection b = new NameValueCollectionCollection(w, (char)VI.Lic, (char)VI.Lic, (char)VI.Lic, true, false);
                Hashtable table = b.ToTable();

                UniqueConstraint[] res = new UniqueConstraint[table.Count];

                int index = 0;

                // Hashtable enumeration order is not defined, so the order of the returned array
                // is not tied to the order in the text.
                foreach (DictionaryEntry entry in table)
                {
                    int x;

                    // A constraint with no value gets 0, and a value that does not parse as an
                    // integer also becomes 0 through the default passed to ToInt32.
                    if (entry.Value == null)
                    {
                        x = 0;
                    }
                    else
                    {
                        x = ConvertUtilities.ToInt32(entry.Value.ToString(), 0);
                    }

                    UniqueConstraint uniqueConstraint = new UniqueConstraint(x, (string)entry.Key);
                    res[index++] = uniqueConstraint;
                }

                return res;
            }
        }

        [Category("Model")]
        public Property[] AllKeyProperties
        {
            get
            {
                // Each key accessor triggers the lazy build; the four arrays are filled together
                // in the same order, so element i of each describes the same key column.
                this.UpdateKeyValues();
                return this._allKeyProperties;
            }
        }

        [Category("Model")]
        public string[] AllKeyPropertiesNames
        {
            get
            {
                this.UpdateKeyValues();
                return this._allKeyPropertiesNames;
            }
        }

        [Category("Model")]
        public object[] AllKeyPropertiesDefaultValues
        {
            get
            {
                this.UpdateKeyValues();
                return this.defaultValues;
            }
        }

        [Category("Model")]
        public string[] AllKeyPropertiesClrFullTypeNames
        {
            get
            {
                this.UpdateKeyValues();
                return this._allKeyPropertiesClrFullTypeNames;
            }
        }

        [Browsable(false)]
        public Procedure SaveProcedure
        {
            get
            {
                return this._saveProcedure;
            }
            // Only code in this assembly can attach the save procedure; the getter just returns
            // whatever was last assigned.
            internal set
            {
                this._saveProcedure = value;
            }
        }

        [Browsable(false)]
        public Procedure DeleteProcedure
        {
            get
            {
                return this._deleteProcedure;
            }
            // As with SaveProcedure, assignment is limited to this assembly and the getter returns
            // the stored field unchanged.
            internal set
            {
                this._deleteProcedure = value;
            }
        }

        private void UpdateKeyValues()
        {
            // Detached entities skip the build and leave the arrays as they were, so the accessors
            // return whatever those fields held before.
            if (this.IsDetached)
            {
                return;
            }

            // The names array serves as the built marker; once it is set this method never
            // rebuilds any of the arrays, even if key properties later change.
            if (_allKeyPropertiesNames != null)
            {
                return;
            }

            ArrayList names = new ArrayList();
            ArrayList defaultValues = new ArrayList();
            ArrayList clrFullTypeNames = new ArrayList();
            List<Property> properties = new List<Property>();

            // Starts at this entity with a null container, which concatenates as an empty prefix.
            GetAllKeyProperties(names, defaultValues, clrFullTypeNames, properties, this, null);

            this._allKeyPropertiesNames = new string[names.Count];
            names.CopyTo(this._allKeyPropertiesNames);

            this.defaultValues = new object[defaultValues.Count];
            defaultValues.CopyTo(this.defaultValues);

            this._allKeyPropertiesClrFullTypeNames = new string[clrFullTypeNames.Count];
            clrFullTypeNames.CopyTo(this._allKeyPropertiesClrFullTypeNames);

            this._allKeyProperties = properties.ToArray();
        }

        /// <summary>
        /// Flattens key properties into leaf columns: a key property whose ProjectEntity is set is
        /// replaced by that entity's key properties, their names prefixed with the path so far. For
        /// an Order keyed by Customer, whose entity is keyed by Id, the single result is
        /// "CustomerId" with Id's default value, CLR type name and Property object.
        /// </summary>
        private static void GetAllKeyProperties(ArrayList names, ArrayList defaultValues, ArrayList clrFullTypeNames, List<Property> props, Entity entity, string container)
        {
            foreach (Property property in entity.KeyProperties)
            {
                if (property.ProjectEntity != null)
                {
                    GetAllKeyProperties(names, defaultValues, clrFullTypeNames, props, property.ProjectEntity, container + property.Name);
                }
                else
                {
                    // All four lists are appended together so they stay aligned by index.
                    names.Add(container + property.Name);
                    defaultValues.Add(property.TypedDefaultValue);
                    clrFullTypeNames.Add(property.ClrFullTypeName);
                    props.Add(property);
                }
            }
        }

        public override void Validate(CultureInfo culture, string memberName, IList<GalreToValidationException> results)
        {
            // Base validation runs first; an entity whose name is still UndefinedName then gets
            // one more error appended to results.
            base.Validate(culture, memberName, results);

            if (this.Name == UndefinedName)
            {
                results.Add(new GalreToValidationException(MessageFormatter.Format(VI.Lic, this.Name)));
            }
        }

        /// <summary>
        /// Plain mutable holder that groups an XML element with its entity, a name/value pair, an
        /// ordering number and a list of names; it has no behavior of its own.
        /// </summary>
        internal class NodeState
        {
            public int Order;
            public XmlElement Element;
            public Entity Entity;
            public string Name;
            public string Value;
            public List<string> Names;

            public NodeState()
            {
            }
        }
    }
}
