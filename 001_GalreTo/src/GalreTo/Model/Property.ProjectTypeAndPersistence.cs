/*
 * Resolves a model property's type against the owning project and derives its persistence and UI
 * settings from the property's XML element. ProjectEntity, ProjectEnumeration and ProjectSet share
 * one path: GetResolvedClrFullTypeName gives the full type name, and the matching project
 * collection is searched with it. ProjectType, GetLoadMethod, ChoiceMethodName and ChoiceMethod
 * then build on those lookups. Most settings read an attribute of Element and fall back to a
 * default computed from the entity or project. Setters write lowercase text back to Element and,
 * where a value is cached in a field, clear or replace that cache.
 */
using System;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Persistence;
using GalreTo.Model.UI;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.UI;
using GalreTo.Runtime.Utilities;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Xml;
using SytaRa.License;
using System.Reflection;
using Column = GalreTo.Model.Persistence.Column;
using ColumnCollection = GalreTo.Model.Persistence.ColumnCollection;

namespace GalreTo.Model
{
    public partial class Property : KeyNode<string>, IDynamicDefaultValueProvider, IClrAssemblyName, IClrFullTypeNamedObject, IDisplayNamedObject, IEditableNamedObject, IFullNamedObject, INamedObject, IUniqueNamedObject, IComparable<Property>, IEquivalent<Property>, IMessageValue, IPartTypedObject, IProjectNode, IRuleCollectionNode, ITypedObject, System.IComparable, IRendererCollectionNode
    {
        /// <summary>
        /// Gets the project associated entity.
        /// </summary>

        [Browsable(false)]
        public Entity ProjectEntity
        {
            // The lookup result is cached in _typeEntity, but only once it is found. A miss leaves
            // the field null, so every later read tries the lookup again. A detached property
            // skips the lookup and returns whatever is cached.
            get
            {
                if (_typeEntity == null && !IsDetached)
                {

                    // When no project is available, the resolver returns the raw ClrFullTypeName
                    // and does not throw. A detached property never gets this far.
                    string fulltypename = GetResolvedClrFullTypeName(Project, this);

                    if (fulltypename != null)
                    {
                        // Project.Entities is indexed by the resolved full type name, so an
                        // unresolved placeholder in the name would not match any entity.
                        _typeEntity = Project.Entities[fulltypename];
                    }
                }

                return _typeEntity;
            }
        }

        /// <summary>
        /// Gets the project associated enumeration.
        /// </summary>

        [Browsable(false)]
        public Enumeration ProjectEnumeration
        {
            get
            {
                // Reading this getter has side effects. The first successful lookup also fills the
                // cached _dbType and _uiType fields, so these depend on whether ProjectEnumeration
                // has been read.
                if (_enumeration == null && !IsDetached)
                {
                    string fulltypename = GetResolvedClrFullTypeName(Project, this);

                    if (fulltypename != null)
                    {
                        _enumeration = Project.Enumerations[fulltypename];

                        if (_enumeration != null)
                        {
                            // The database type comes from the enumeration's own EnumDbType,
                            // replacing whatever _dbType held before.
                            _dbType = _enumeration.EnumDbType;

                            // Flags enumerations get a different UI type value than plain
                            // enumerations. Both values come from Handler lookups.
                            if (_enumeration.IsFlags)
                            {
                                _uiType = (UIType)Handler.GetValue<int>(1754, Assembly.GetExecutingAssembly());
                            }
                            else
                            {
                                _uiType = (UIType)Handler.GetValue<int>(1238, Assembly.GetExecutingAssembly());
                            }
                        }
                    }
                }

                return _enumeration;
            }
        }

        /// <summary>
        /// Gets the project associated entity or set of entities.
        /// </summary>

        [Browsable(false)]
        public BaseType ProjectType
        {
            get
            {
                // The entity takes precedence. The result is the set only when no entity matches
                // the resolved name, and it is null when neither matches.
                if (ProjectEntity != null)
                {
                    return ProjectEntity;
                }

                return ProjectSet;
            }
        }

        /// <summary>
        /// Gets the resolves the type of the CLR full.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="obj">The obj.</param>
        public static string GetResolvedClrFullTypeName(Project project, IClrFullTypeNamedObject obj)
        {
            // A null object is an argument error. A null project only turns off namespace
            // substitution.
            if (obj == null)
            {
                throw new System.ArgumentNullException(Handler.GetValue<string>(439, Assembly.GetExecutingAssembly()));
            }

            if (project == null)
            {
                return obj.ClrFullTypeName;
            }

            string type = obj.ClrFullTypeName;

            if (type == null)
            {
                return null;
            }

            // When the name holds the marker character from the Handler lookup, the name is used
            // as a composite format string with the project's DefaultNamespace as argument 0. For
            // example, string.Format turns "{0}.Customer" with namespace "Sample" into
            // "Sample.Customer". Names without the marker are returned unchanged.
            if (type.IndexOf((char)Handler.GetValue<int>(487, Assembly.GetExecutingAssembly())) >= 0)
            {
                type = string.Format(type, project.DefaultNamespace);
            }

            return type;
        }

        /// <summary>
        /// Gets the project associated set of entities.
        /// </summary>

        [Browsable(false)]
        public Set ProjectSet
        {
            get
            {
                // Same caching rule as ProjectEntity: only a found set is kept, and a miss is
                // retried on the next read.
                if (_set == null && !IsDetached)
                {
                    string fulltypename = GetResolvedClrFullTypeName(Project, this);

                    if (fulltypename != null)
                    {
                        _set = Project.Sets[fulltypename];
                    }
                }

                return _set;
            }
        }

        /// <summary>
        /// Gives the column name this property would get if nothing else decided it.
        /// </summary>
        internal string ProposedPersistenceName
        {
            get
            {
                // A non-persistent property that has an explicit name keeps that name unchanged.
                if (!IsPersistent && HasPersistenceName)
                {
                    return PersistenceName;
                }

                if (Project == null)
                {
                    return PersistenceName;
                }

                // Otherwise the project's PersistencePropertyNameFormat combines the entity's
                // persistence name (argument 0) with this property's name (argument 1). For
                // example, a format of "{0}_{1}" with entity "Customer" and property "Name" would
                // give "Customer_Name".
                return string.Format(CultureInfo.CurrentCulture, Project.PersistencePropertyNameFormat, Entity.PersistenceName, PersistenceName);
            }
        }

        /// <summary>
        /// Gets the column associated to this property.
        /// </summary>

        [Browsable(false)]
        public Column Column
        {
            get
            {
                // Unlike Columns, this getter does not check IsPersistent or IsUnspecified. It
                // asks the table directly.
                if (Entity == null || Entity.Table == null)
                {
                    return null;
                }

                ColumnCollection cols = Entity.Table.Columns.GetEntityColumns(this);

                // Only a single-column mapping counts. Zero columns, or a property that spans
                // several columns, both give null, and callers have to use Columns in that case.
                if (cols.Count != 1)
                {
                    return null;
                }

                return cols[0];
            }
        }

        /// <summary>
        /// Gets the columns associated to this property.
        /// </summary>

        [Editor(typeof(ReadOnlyCollectionEditor), typeof(System.Drawing.Design.UITypeEditor)), Category("Persistence"), ModelLevel(ModelLevel.Secondary), Description("The corresponding columns if this property is persistent."), DisplayName("Columns")]
        public ColumnCollection Columns
        {
            get
            {
                // Each early exit returns a new empty collection rather than null, so callers can
                // iterate the result without a null check.
                if (IsUnspecified)
                {
                    return (new ColumnCollection(null));
                }

                if (!IsPersistent)
                {
                    return (new ColumnCollection(null));
                }

                if (Entity == null || Entity.Table == null)
                {
                    return (new ColumnCollection(null));
                }

                return (Entity.Table.Columns.GetEntityColumns(this));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Property"/> has a persistence name.
        /// </summary>
        /// <value><c>true</c> if has persistence name; otherwise, <c>false</c>.</value>

        [Browsable(false)]
        public bool HasPersistenceName
        {
            get
            {
                // Checks the same three attributes that the PersistenceName getter reads. So this
                // is true exactly when PersistenceName does not fall back to Name.
                return (GetStringValue(Handler.GetValue<string>(3235, Assembly.GetExecutingAssembly()), null) != null || GetStringValue(Handler.GetValue<string>(803, Assembly.GetExecutingAssembly()), null) != null || GetStringValue(Handler.GetValue<string>(2029, Assembly.GetExecutingAssembly()), null) != null);
            }
        }

        /// <summary>
        /// Joins column names with the separator string from the Handler lookup. It puts no
        /// separator before the first name, so columns A and B give "A", then the separator, then
        /// "B". A null or empty sequence gives an empty string.
        /// </summary>
        internal static string GetPersistenceColumnsName(IEnumerable<Column> columns, bool full)
        {
            StringBuilder sb = new System.Text.StringBuilder();

            if (columns != null)
            {
                foreach (Column col in columns)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(Handler.GetValue<string>(1048, Assembly.GetExecutingAssembly()));
                    }

                    // With full set, each column's FullName is used instead of its short Name.
                    if (full)
                    {
                        sb.Append(col.FullName);
                    }
                    else
                    {
                        sb.Append(col.Name);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the persistence column full name associated to this property.
        /// </summary>

        [Browsable(false)]
        public string FullPersistenceName
        {
            get
            {
                if (Entity != null)
                {
                    // A lightweight entity returns the declared persistence name without going
                    // through table columns.
                    if (Entity.IsLightWeight)
                    {
                        return PersistenceName;
                    }
                }

                // For other entities the name is built from the mapped columns, so a
                // non-persistent or table-less property gives an empty string, not null.
                return GetPersistenceColumnsName(Columns, true);
            }
        }

        /// <summary>
        /// Gets or sets the relation property name.
        /// </summary>

        [Category("Persistence"), ModelLevel(ModelLevel.Secondary), DisplayName("Relation Property Name"), Description("Defines the relation property name. Used mostyly if more than one relation is declared between this owning entity and the related entity.")]
        public string RelationPropertyName
        {
            get
            {
                // The getter normalizes the stored attribute through ConvertUtilities.Nullify, so
                // the setter compares like with like.
                return ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(Element, "relationPropertyName", null), true);
            }
            set
            {
                value = ConvertUtilities.Nullify(value, true);

                // An unchanged value is not written back, which leaves the element untouched.
                if (value == RelationPropertyName)
                {
                    return;
                }

                XmlUtilities.SetAttribute(Element, Handler.GetValue<string>(1915, Assembly.GetExecutingAssembly()), value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the persistence layer must enforce the relation, if any.
        /// </summary>

        [ModelLevel(ModelLevel.Secondary), Category("Persistence"), DisplayName("Persistence Enforce"), Description("Determines if the persistence layer must enforce the relation, if any.")]
        public bool PersistenceEnforce
        {
            get
            {
                // An absent attribute defaults to the owning entity's DefaultPersistenceEnforce. A
                // property with no entity defaults to false.
                return XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(2865, Assembly.GetExecutingAssembly()), (Entity != null) ? Entity.DefaultPersistenceEnforce : false);
            }
            set
            {
                // Booleans are stored as lowercase "true" or "false" text.
                XmlUtilities.SetAttribute(Element, "persistenceEnforce", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets the persistence light weight transpose format.
        /// </summary>
        /// <value>The persistence light weight transpose format.</value>

        [Browsable(false)]
        public string PersistenceLightWeightTransposeFormat
        {
            get
            {
                // This value is held only in the field and is never written to Element. It lasts
                // only as long as this instance and is set internally.
                return _persistenceLightWeightTransposeFormat;
            }
            internal set
            {
                _persistenceLightWeightTransposeFormat = value;
            }
        }

        /// <summary>
        /// Gets or sets the persistence name.
        /// </summary>

        [Category("Persistence"), ModelLevel(ModelLevel.Secondary), DefaultValue(null), Description("Defines a specific persistence name for this property. Allows a list of comma-separated names for property with multiple associated columns."), DisplayName("Persistence Name")]
        public string PersistenceName
        {
            get
            {
                // The resolved name is cached. It is resolved from three attributes in a fixed
                // order, the first non-null one wins, and the property Name is the last fallback.
                // Detached properties skip resolution and return the cache.
                if (_persistenceName == null && !IsDetached)
                {
                    _persistenceName = GetStringValue(Handler.GetValue<string>(2029, Assembly.GetExecutingAssembly()), null);

                    if (_persistenceName == null)
                    {
                        _persistenceName = GetStringValue(Handler.GetValue<string>(3235, Assembly.GetExecutingAssembly()), null);

                        if (_persistenceName == null)
                        {
                            _persistenceName = GetStringValue(Handler.GetValue<string>(803, Assembly.GetExecutingAssembly()), null);
                        }
                    }

                    if (_persistenceName == null)
                    {
                        _persistenceName = Name;
                    }
                }

                return _persistenceName;
            }
            set
            {
                // The setter caches the normalized value and writes only the second of the three
                // attributes the getter consults. Setting null clears the cache, so the next read
                // resolves again and may pick up another attribute or fall back to Name.
                _persistenceName = ConvertUtilities.Nullify(value, true);

                XmlUtilities.SetAttribute(Element, Handler.GetValue<string>(3235, Assembly.GetExecutingAssembly()), _persistenceName);
            }
        }

        /// <summary>
        /// Gets the persistence names.
        /// </summary>
        /// <value>The persistence names.</value>

        [Browsable(false)]
        public string[] PersistenceNames
        {
            get
            {
                // Splits PersistenceName on the separator character from the Handler lookup. A
                // property mapped to several columns can therefore list one name per column.
                ArrayList sl = ConvertUtilities.SplitToList(PersistenceName, (char)Handler.GetValue<int>(2903, Assembly.GetExecutingAssembly()));
                // The ArrayList is copied into a new string array on each read, so changing the
                // array does not change the property.
                string[] ar = new string[sl.Count];
                sl.CopyTo(ar);
                return ar;
            }
        }

        /// <summary>
        /// Gets the persistence short name.
        /// </summary>

        [Browsable(false)]
        public string PersistenceShortName
        {
            get
            {
                // Like the lightweight transpose format, this is in-memory state only and is set
                // internally, not read from Element.
                return _persistenceShortName;
            }
            internal set
            {
                _persistenceShortName = value;
            }
        }

        /// <summary>
        /// Gets the parameter name corresponding to this property name.
        /// </summary>

        [Browsable(false)]
        public string ParameterName
        {
            get
            {
                // Recomputed from Name on every read, so renaming the property changes the
                // parameter name too.
                return ConvertUtilities.Camel(Name);
            }
        }

        /// <summary>
        /// Gets the private member name corresponding to this property name.
        /// </summary>

        [Browsable(false)]
        public string PrivateMemberName
        {
            get
            {
                // Also derived from Name on each read and never stored.
                return ConvertUtilities.PrivateMemberCamel(Name);
            }
        }

        /// <summary>
        /// Gets the GetLoadMethod method corresponding to this name.
        /// </summary>

        public Method GetLoadMethod(string name)
        {
            // Convenience overload that always validates the method signature.
            return GetLoadMethod(name, true);
        }

        /// <summary>
        /// Gets the GetLoadMethod method corresponding to this name.
        /// </summary>
        public Method GetLoadMethod(string name, bool checkParameters)
        {
            // A null or empty name returns null without reporting anything. This is how LoadMethod
            // behaves when no load method name is configured.
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            // A set-typed property looks the method up on the set's item entity. The set branch is
            // tried before the entity branch.
            if (ProjectSet != null)
            {
                Method method = ProjectSet.ItemEntity.Methods.GetMethod(name);

                if (method == null)
                {
                    // A missing method is reported through Project.Throw. If that call returns,
                    // the result is null.
                    Project.Throw(Project, new CodeFluentException(this, MessageFormatter.Format(Handler.GetValue<string>(2329, Assembly.GetExecutingAssembly()), name, ProjectSet.ItemEntity.ClrFullTypeName)));

                    return null;
                }

                if (checkParameters)
                {
                    // Signature rule for sets: the method must return the set's own type, take
                    // exactly one parameter, and that parameter must be the owning entity's type.
                    // Each violation is reported separately, but the method is still returned.
                    if (method.ReturnTypeName != ProjectSet.ClrFullTypeName)
                    {
                        Project.Throw(Project, new CodeFluentException(this, MessageFormatter.Format(Handler.GetValue<string>(1310, Assembly.GetExecutingAssembly()), name, ProjectSet.ItemEntity.ClrFullTypeName, method.ReturnTypeName, ProjectSet.ClrFullTypeName)));
                    }

                    if (method.Parameters.Count != 1 || method.Parameters[0].ClrFullTypeName != Entity.ClrFullTypeName)
                    {
                        Project.Throw(Project, new CodeFluentException(this, MessageFormatter.Format(Handler.GetValue<string>(977, Assembly.GetExecutingAssembly()), name, ProjectSet.ItemEntity.ClrFullTypeName, Entity.ClrFullTypeName)));
                    }
                }

                return method;
            }
            else if (ProjectEntity != null)
            {
                // An entity-typed property looks the method up on the related entity itself.
                Method method = ProjectEntity.Methods.GetMethod(name);

                if (method == null)
                {
                    Project.Throw(Project, new CodeFluentException(this, MessageFormatter.Format(Handler.GetValue<string>(2329, Assembly.GetExecutingAssembly()), name, ProjectEntity.ClrFullTypeName)));

                    return null;
                }

                if (checkParameters)
                {
                    // Here the method must return the related entity type, not a set, and take one
                    // parameter of the owning entity type.
                    if (method.ReturnTypeName != ProjectEntity.ClrFullTypeName)
                    {
                        Project.Throw(Project, new CodeFluentException(this, MessageFormatter.Format(Handler.GetValue<string>(1310, Assembly.GetExecutingAssembly()), name, ProjectEntity.ClrFullTypeName, method.ReturnTypeName, ProjectEntity.ClrFullTypeName)));
                    }

                    if (method.Parameters.Count != 1 || method.Parameters[0].ClrFullTypeName != Entity.ClrFullTypeName)
                    {
                        Project.Throw(Project, new CodeFluentException(this, MessageFormatter.Format(Handler.GetValue<string>(977, Assembly.GetExecutingAssembly()), name, ProjectEntity.ClrFullTypeName, Entity.ClrFullTypeName)));
                    }
                }

                return method;
            }
            else
            {
                // Properties whose type is neither a project set nor a project entity have no load
                // method.
                return null;
            }
        }

        /// <summary>
        /// Gets the load method.
        /// </summary>

        [Browsable(false)]
        public Method LoadMethod
        {
            get
            {
                // A null LoadMethodName leads to a null result through the empty-name check, with
                // nothing reported.
                return GetLoadMethod(LoadMethodName);
            }
        }

        /// <summary>
        /// Gets or sets the load method name.
        /// </summary>

        [ModelValue(null), Category("Model"), ModelLevel(ModelLevel.Secondary), DisplayName("Load Method Name"), Description("Defines the load method name. The load method is used for properties declaring a one to many relation.")]
        public string LoadMethodName
        {
            get
            {
                // Only a non-null attribute value is cached. When the attribute is absent, the
                // element is read again on each access.
                if (_loadMethodName == null)
                {
                    _loadMethodName = XmlUtilities.GetAttribute<string>(Element, Handler.GetValue<string>(7, Assembly.GetExecutingAssembly()), null);
                }

                return _loadMethodName;
            }
            set
            {
                // Clearing the cache after writing makes the next read return the stored
                // attribute.
                XmlUtilities.SetAttribute(Element, "loadMethodName", value);
                _loadMethodName = null;
            }
        }

        /// <summary>
        /// Gets or sets the choice method name.
        /// </summary>

        [ModelValue(DynamicDefaultValue = true), Category("UI"), ModelLevel(ModelLevel.Secondary), DisplayName("Choice Method Name"), Description("Defines the choice method name. The choice method is used for properties declaring a many to many relation.")]
        public string ChoiceMethodName
        {
            get
            {
                // The default comes from the LoadAll method of the set's item entity, or else of
                // the related entity. An explicit attribute overrides it. The result is cached
                // once non-null, so a default computed earlier is not recomputed if the project
                // changes later.
                if (_choiceMethodName == null)
                {

                    string loadAll = null;

                    if (ProjectSet != null && ProjectSet.ItemEntity != null && ProjectSet.ItemEntity.LoadAllMethod != null)
                    {
                        loadAll = ProjectSet.ItemEntity.LoadAllMethod.Name;
                    }
                    else if (ProjectEntity != null && ProjectEntity.LoadAllMethod != null)
                    {
                        loadAll = ProjectEntity.LoadAllMethod.Name;
                    }

                    // Nullify also turns an empty stored name into null, which makes ChoiceMethod
                    // return null.
                    _choiceMethodName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(2703, Assembly.GetExecutingAssembly()), loadAll), true);
                }

                return _choiceMethodName;
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "choiceMethodName", value);
                // Clearing the cache makes the next read combine the new attribute with a freshly
                // computed default.
                _choiceMethodName = null;
            }
        }

        /// <summary>
        /// Gets the choice method.
        /// </summary>

        [Browsable(false)]
        public Method ChoiceMethod
        {
            get
            {
                string choicemethodname = ChoiceMethodName;

                if (choicemethodname == null)
                {
                    return null;
                }

                // Same lookup order as GetLoadMethod, but only the return type is checked and
                // parameters are not.
                if (ProjectSet != null)
                {
                    Method method = ProjectSet.ItemEntity.Methods.GetMethod(choicemethodname);

                    if (method == null)
                    {
                        Project.Throw(Project, new CodeFluentException(this, MessageFormatter.Format(Handler.GetValue<string>(2329, Assembly.GetExecutingAssembly()), choicemethodname, ProjectSet.ItemEntity.ClrFullTypeName)));
                        return null;
                    }

                    // When the property's type is a set, the choice method must return that set
                    // type. A mismatch is reported, but the method is still returned.
                    if (method.ReturnTypeName != ProjectSet.ClrFullTypeName)
                    {
                        Project.Throw(Project, new CodeFluentException(this, MessageFormatter.Format(Handler.GetValue<string>(1310, Assembly.GetExecutingAssembly()), choicemethodname, ProjectSet.ItemEntity.ClrFullTypeName, method.ReturnTypeName, ProjectSet.ClrFullTypeName)));
                    }

                    return method;
                }
                else if (ProjectEntity != null)
                {
                    Method method = ProjectEntity.Methods.GetMethod(choicemethodname);

                    if (method == null)
                    {
                        Project.Throw(Project, new CodeFluentException(this, MessageFormatter.Format(Handler.GetValue<string>(2329, Assembly.GetExecutingAssembly()), choicemethodname, ProjectEntity.ClrFullTypeName)));
                        return null;
                    }

                    // When the property's type is an entity, the choice method must return that
                    // entity's Set type, so it yields a collection to choose from.
                    if (method.ReturnTypeName != ProjectEntity.Set.ClrFullTypeName)
                    {
                        Project.Throw(Project, new CodeFluentException(this, MessageFormatter.Format(Handler.GetValue<string>(1310, Assembly.GetExecutingAssembly()), choicemethodname, ProjectEntity.ClrFullTypeName, method.ReturnTypeName, ProjectEntity.ClrFullTypeName)));
                    }

                    return method;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the property is a persistence identity property.
        /// </summary>

        [DefaultValue(false), ModelValue(DynamicDefaultValue = true, NodeName = "persistenceIdentity"), ModelLevel(ModelLevel.Primary), Category("Persistence"), Description("Determines if the property is a persistence identity. May not be supported by all persistence providers."), DisplayName("Is Persistence Identity")]
        public bool IsPersistenceIdentity
        {
            get
            {
                // The computed default is false unless the property is a key with one of the
                // accepted database types.
                bool defaultValue = false;

                if (IsKey)
                {
                    // This first type check is made before the accepted list, so it forces false
                    // whatever follows.
                    if ((int)DbType == Handler.GetValue<int>(749, Assembly.GetExecutingAssembly()))
                    {
                        defaultValue = false;
                    }
                    else if ((int)DbType == Handler.GetValue<int>(2626, Assembly.GetExecutingAssembly()) || (int)DbType == Handler.GetValue<int>(1318, Assembly.GetExecutingAssembly()) || (int)DbType == Handler.GetValue<int>(2944, Assembly.GetExecutingAssembly()) || (int)DbType == Handler.GetValue<int>(791, Assembly.GetExecutingAssembly()))
                    {
                        // In a composite key, only the first key property defaults to identity.
                        // For example, with keys Id and Code, Id gets true and Code gets false.
                        if (Entity != null && Entity.KeyProperties.Count > 1)
                        {
                            defaultValue = (object)Entity.KeyProperties[0] == (object)this;
                        }
                        else if (Project != null)
                        {
                            // A single key follows the project-wide DefaultKeyPersistenceIdentity.
                            // Without a project, it defaults to true.
                            defaultValue = Project.DefaultKeyPersistenceIdentity;
                        }
                        else
                        {
                            defaultValue = true;
                        }
                    }
                    else
                    {
                        defaultValue = false;
                    }
                }

                // The explicit XML attribute overrides the computed default. That result is then
                // passed as the fallback to GetBooleanValue under the same key, which has the
                // final word.
                return GetBooleanValue(Handler.GetValue<string>(1595, Assembly.GetExecutingAssembly()), XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(1595, Assembly.GetExecutingAssembly()), defaultValue));
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "persistenceIdentity", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the property prevents distinct on method.
        /// </summary>

        [DefaultValue(false), ModelValue(DynamicDefaultValue = true), ModelLevel(ModelLevel.Secondary), Category("Model"), Description("Determines if this property prevents a distinct method."), DisplayName("Prevents Distinct Method")]
        public bool PreventsMethodDistinct
        {
            get
            {
                bool defaultValue = false;

                // Large binary data, binary columns of the special length from the Handler lookup,
                // and one UI type from the Handler lookup all block distinct by default. Any other
                // property defaults to false.
                if (IsBinaryLargeObject)
                {
                    defaultValue = true;
                }
                else if (DbType == DbType.Binary && MaxLength == Handler.GetValue<int>(1756, Assembly.GetExecutingAssembly()))
                {
                    defaultValue = true;
                }
                else if ((int)UIType == Handler.GetValue<int>(3069, Assembly.GetExecutingAssembly()))
                {
                    defaultValue = true;
                }

                // An explicit attribute overrides whichever default was chosen.
                return XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(2855, Assembly.GetExecutingAssembly()), defaultValue);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "preventsMethodDistinct", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the property must automatically generate the UI field.
        /// </summary>

        [DefaultValue(true), ModelValue(DynamicDefaultValue = true, NodeName = "autoGenerateField"), ModelLevel(ModelLevel.Secondary), Category("UI"), Description("Determines if this property generates UI fields automatically."), DisplayName("Auto Generate Field")]
        public bool MustAutoGenerateField
        {
            get
            {
                bool defaultValue;

                // The starting default is the project's MustAutoGenerateFields, or true when there
                // is no project.
                if (Project != null)
                {
                    defaultValue = Project.MustAutoGenerateFields;
                }
                else
                {
                    defaultValue = true;
                }

                // Non-model properties never generate fields by default, whatever the project
                // setting.
                if (!IsModel)
                {
                    defaultValue = false;
                }

                // The set-typed rules can only lower the default, never raise it. A collection
                // property keeps its field only for a many-to-many relation or, when it has an
                // entity, if the project's MustAutoGenerateSetFields allows it.
                if (ProjectSet != null)
                {
                    if (Entity != null)
                    {
                        if (!Entity.Project.MustAutoGenerateSetFields && (ProjectRelation == null || ProjectRelation.RelationType != RelationType.ManyToMany))
                        {
                            defaultValue = false;
                        }
                    }
                    else if (ProjectRelation == null || ProjectRelation.RelationType != RelationType.ManyToMany)
                    {
                        defaultValue = false;
                    }
                }

                // The attribute overrides every computed default.
                return XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(1510, Assembly.GetExecutingAssembly()), defaultValue);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "autoGenerateField", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the property must be read after save operations.
        /// </summary>

        [ModelValue(NodeName = "readOnSave", DefaultValuePath = "IsPersistenceIdentity"), ModelLevel(ModelLevel.Secondary), Category("Model"), Description("Determines if this property must be read after save operations."), DisplayName("Read On Save")]
        public bool MustReadOnSave
        {
            get
            {
                // Defaults to IsPersistenceIdentity, so identity columns are read back after save
                // unless the attribute says otherwise.
                return XmlUtilities.GetAttribute(Element, "readOnSave", IsPersistenceIdentity);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "readOnSave", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the property must be read on load operations.
        /// </summary>

        [ModelValue(NodeName = "readOnLoad", DefaultValuePath = "IsPersistent"), ModelLevel(ModelLevel.Secondary), Category("Model"), Description("Determines if this property must be read on load operations."), DisplayName("Read On Load")]
        public bool MustReadOnLoad
        {
            get
            {
                // Defaults to IsPersistent, so non-persistent properties are not read on load
                // unless the attribute enables it.
                return XmlUtilities.GetAttribute(Element, "readOnLoad", IsPersistent);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "readOnLoad", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the entity property is a unicode string.
        /// </summary>

        [ModelValue(DynamicDefaultValue = true, NodeName = "persistenceUnicode"), ModelLevel(ModelLevel.Primary), Category("Persistence"), Description("Determines if this property data is stored as unicode."), DisplayName("Is Persistence Unicode")]
        public bool IsPersistenceUnicode
        {
            get
            {
                // The project's DefaultPersistenceUnicode, or true without a project, is the
                // attribute's fallback. That result then becomes the fallback for GetBooleanValue
                // under the same key.
                return GetBooleanValue(Handler.GetValue<string>(56, Assembly.GetExecutingAssembly()), XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(56, Assembly.GetExecutingAssembly()), (Project != null) ? Project.DefaultPersistenceUnicode : true));
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "persistenceUnicode", value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is auto lightweight.
        /// </summary>

        [ModelValue(true, NodeName = "autoLightweight"), ModelLevel(ModelLevel.Secondary), Category("Model"), Description("Determines if this property is an auto lightweight property."), DisplayName("Is Auto Lightweight")]
        public bool IsAutoLightWeight
        {
            get
            {
                // The attribute named by the first Handler lookup takes precedence whenever it is
                // present. Only when it is absent is the second attribute consulted. Both default
                // to true.
                XmlAttribute att = Element.Attributes[Handler.GetValue<string>(184, Assembly.GetExecutingAssembly())];

                if (att == null)
                {
                    return XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(2410, Assembly.GetExecutingAssembly()), true);
                }

                return XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(184, Assembly.GetExecutingAssembly()), true);
            }
            set
            {
                // The setter writes only the "autoLightweight" attribute. The getter reads
                // whichever of its two attributes applies.
                XmlUtilities.SetAttribute(Element, "autoLightweight", value.ToString().ToLowerInvariant());
            }
        }
    }
}
