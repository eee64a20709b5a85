namespace GalreTo.Runtime.Model
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.CodeDom.Compiler;
	using System.ComponentModel.Design;
	using System.Data;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Text;
    using System.Web.Compilation;
    using GalreTo.Runtime.BinaryServices;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Runtime.Resources;

    /// <summary>
	/// Represents an entity descriptor.
	/// </summary>
	public class EntityDescriptor
	{
        /// <summary>
        /// Represents the page prefix.
        /// </summary>
        public const string PagePrefix = "Page";

        private Dictionary<string, RelatedEntityDescriptor> _relatedEntityProperties = null;
        private readonly Dictionary<string, MethodDescriptor> _methodDescriptors = new Dictionary<string, MethodDescriptor>();
        private readonly Dictionary<string, ViewDescriptor> _viewDescriptors = new Dictionary<string, ViewDescriptor>();

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityDescriptor"/> class.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="entityType">Type of the entity.</param>
        public EntityDescriptor(ProjectDescriptor project, Type entityType)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            if (entityType == null)
            {
                throw new ArgumentNullException("entityType");
            }

            Project = project;
            EntityType = entityType;

            string typeName = entityType.FullName + "Collection";
            if ((entityType.Assembly != null) && (!string.IsNullOrEmpty(entityType.Assembly.FullName)))
            {
                typeName += ", " + entityType.Assembly.FullName;
            }

            // The collection type is looked up by name with "Collection" appended in the entity's
            // assembly; it stays null when absent, which disables collection methods.
            CollectionType = ProjectDescriptor.GetType(typeName, false);

            RowVersionPropertyInfo = EntityType.GetProperty("RowVersion");

            // built-in methods:
            LoadByEntityKeyMethod = GetMethodDescriptor("LoadByEntityKey", MethodDescriptorOptions.None, new Type[] { typeof(string) }, false);
            DeleteMethod = GetMethodDescriptor("Delete", MethodDescriptorOptions.None, Type.EmptyTypes, false);
            SaveMethod = GetMethodDescriptor("Save", MethodDescriptorOptions.None, Type.EmptyTypes, false);
            CopyFromMethod = GetMethodDescriptor("CopyFrom", MethodDescriptorOptions.None, new Type[] { typeof(IDictionary), typeof(bool) }, false);
        }

        /// <summary>
        /// Discovers the related entities.
        /// </summary>
        public virtual void DiscoverRelatedEntities()
        {
            _relatedEntityProperties = new Dictionary<string, RelatedEntityDescriptor>();

            foreach (PropertyInfo p in EntityType.GetProperties())
            {
                RelatedEntityDescriptor r = null;

                if (typeof(IGalreToEntity).IsAssignableFrom(p.PropertyType))
                {
                    if (!p.CanWrite)
                    {
                        // A read-only entity property cannot take a related entity, so it is not
                        // listed.
                        continue; // not a related entity, it cannot set a related entity
                    }

                    EntityDescriptor e;

                    if (p.PropertyType == EntityType)
                    {
                        // A property of the entity's own type points back to this descriptor,
                        // which avoids asking the project for a descriptor that is still being
                        // built.
                        e = this; // SELF
                    }
                    else
                    {
                        e = Project.GetEntityDescriptor(p.PropertyType, true);
                    }

                    r = NewRelatedEntityDescriptor(this, e, p, RelatedEntityOptions.None);
                }
                else if (typeof(IGalreToSet).IsAssignableFrom(p.PropertyType))
                {
                    // Sets whose item type cannot be found are not listed.
                    Type t = GalreToPersistence.GetItemType(p.PropertyType);

                    if (t != null)
                    {
                        EntityDescriptor e;

                        if (t == EntityType)
                        {
                            e = this; // SELF
                        }
                        else
                        {
                            e = Project.GetEntityDescriptor(t, true);
                        }

                        r = NewRelatedEntityDescriptor(this, e, p, RelatedEntityOptions.None);
                    }
                }

                if (r != null)
                {
                    _relatedEntityProperties[p.Name] = r;
                }
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            if (EntityType == null)
            {
                return base.ToString();
            }

            return EntityType.FullName;
        }

        /// <summary>
        /// Gets the project.
        /// </summary>
        public ProjectDescriptor Project { get; private set; }

        /// <summary>
        /// Gets the type of the entity.
        /// </summary>
        public Type EntityType { get; private set; }

        /// <summary>
        /// Gets or sets the copy from method.
        /// </summary>
        /// <value>The copy from method.</value>
        public MethodDescriptor CopyFromMethod { get; private set; }

        /// <summary>
        /// Gets or sets the load by entity key method.
        /// </summary>
        /// <value>The load by entity key method.</value>
        public MethodDescriptor LoadByEntityKeyMethod { get; private set; }

        /// <summary>
        /// Gets or sets the save method.
        /// </summary>
        /// <value>The save method.</value>
        public MethodDescriptor SaveMethod { get; private set; }

        /// <summary>
        /// Gets or sets the delete method.
        /// </summary>
        /// <value>The delete method.</value>
        public MethodDescriptor DeleteMethod { get; private set; }

        /// <summary>
        /// Gets or sets the type of the collection.
        /// </summary>
        /// <value>The type of the collection.</value>
        public Type CollectionType { get; private set; }

        /// <summary>
        /// Gets the row version property info.
        /// </summary>
        /// <value>The row version property info.</value>
        public PropertyInfo RowVersionPropertyInfo { get; private set; }

        /// <summary>
        /// Gets the views.
        /// </summary>
        /// <value>The views.</value>
        public IDictionary<string, ViewDescriptor> Views
        {
            get
            {
                return _viewDescriptors;
            }
        }

        /// <summary>
        /// Gets the related entity properties.
        /// </summary>
        /// <value>The related entity properties.</value>
        public virtual IDictionary<string, RelatedEntityDescriptor> RelatedEntityProperties
        {
            get
            {
                return _relatedEntityProperties;
            }
        }

        /// <summary>
        /// Gets the methods.
        /// </summary>
        /// <value>The methods.</value>
        public IDictionary<string, MethodDescriptor> Methods
        {
            get
            {
                return _methodDescriptors;
            }
        }

        /// <summary>
        /// Creates an new instance of the associated entity.
        /// </summary>
        /// <returns></returns>
        public virtual IGalreToEntity CreateInstance()
        {
            IGalreToEntity instance = Activator.CreateInstance(EntityType) as IGalreToEntity;
            if (instance == null)
            {
                throw new GalreToRuntimeException(SR.GetString(SR.mdlNotAnEntity, EntityType.FullName));
            }
            return instance;
        }

        /// <summary>
        /// Gets the binary large object.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns></returns>
        /// <remarks>
        /// An exception is thrown if <c>entity</c> is <b>null</b> or if the propety cannot be found.
        /// </remarks>
        public virtual BaseBinaryLargeObject GetBlob(IGalreToEntity entity, string propertyName)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            PropertyInfo p = entity.GetType().GetProperty(propertyName);

            if (p == null)
            {
                throw new ArgumentException(SR.GetString(SR.cannotFindBlobProperty, propertyName, entity.GetType().FullName), "propertyName");
            }

            BaseBinaryLargeObject bblobj = p.GetValue(entity, null) as BaseBinaryLargeObject;

            if (bblobj == null)
            {
                throw new ArgumentException(SR.GetString(SR.cannotFindBlobProperty, propertyName, entity.GetType().FullName), "propertyName");
            }

            return bblobj;
        }

        /// <summary>
        /// Saves the specified a blob, represented by its property name and the data.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        /// <remarks>
        ///		<para>
        ///			The data can be a stream, a path, a byte array, a string, or the result of Request.Files[n].
        ///		</para>
        ///		<para>
        ///			An exception is thrown if <c>entity</c> is <b>null</b> or if the propety cannot be found.
        ///		</para>
        /// </remarks>
        public virtual bool SaveBlob(IGalreToEntity entity, string propertyName, object data)
        {
            return GetBlob(entity, propertyName).SavePostedFile(data);
        }

        /// <summary>
        /// Saves by entity key.
        /// </summary>
        /// <param name="entityKey">The entity key.</param>
        /// <param name="rowVersion">The row version.</param>
        /// <param name="values">The values.</param>
        /// <returns></returns>
        public virtual IGalreToEntity SaveByEntityKey(string entityKey, byte[] rowVersion, IDictionary values)
        {
            return SaveByEntityKey(entityKey, rowVersion, values, true, null);
        }

        /// <summary>
        /// Saves by entity key.
        /// </summary>
        /// <param name="entityKey">The entity key.</param>
        /// <param name="rowVersion">The row version.</param>
        /// <param name="values">The values.</param>
        /// <param name="deep">A value indicating whether to save subentities (if any).</param>
        /// <param name="createInstanceTypeMappings">The create instance type mappings.</param>
        /// <returns></returns>
        public virtual IGalreToEntity SaveByEntityKey(string entityKey, byte[] rowVersion, IDictionary values, bool deep, IDictionary<Type, Type> createInstanceTypeMappings)
        {
            // A record is treated as new when the key is empty, or when the entity has a row
            // version but none was posted; a posted version on an existing key means an update
            // that must match the stored one.
            bool create = ((RowVersionPropertyInfo != null) && ((rowVersion == null) || (rowVersion.Length == 0))) || (string.IsNullOrEmpty(entityKey));

            IGalreToEntity entity;
            if (create)
            {
                entity = CreateInstance();
            }
            else
            {
                entity = LoadByEntityKey(entityKey);
                if (entity != null)
                {
                    if (RowVersionPropertyInfo != null)
                    {
                        // The stored and posted row versions must match, otherwise another edit
                        // was saved since the client loaded the record, so the save stops before
                        // any value is copied.
                        if (!ConvertUtilities.IsSame(GetRowVersion(entity), rowVersion))
                        {
                            throw new GalreToConcurrencyException();
                        }
                    }
                }
                else
                {
                    // A key that no longer loads falls back to a new instance instead of failing,
                    // so the submitted values are saved as a fresh record.
                    entity = CreateInstance();
                }
            }

            // Without a CopyFrom method on the entity the values are ignored and the entity is
            // saved as it stands; calling CopyFrom here would throw.
            if (CopyFromMethod != null)
            {
                CopyFrom(entity, values, deep, createInstanceTypeMappings);
            }

            entity.Save();

            return entity;
        }

        /// <summary>
        /// Deletes the by entity key.
        /// </summary>
        /// <param name="entityKey">The entity key.</param>
        /// <param name="rowVersion">The row version.</param>
        /// <returns></returns>
        public virtual bool DeleteByEntityKey(string entityKey, byte[] rowVersion)
        {
            return DeleteByEntityKey(entityKey, rowVersion, false);
        }

        /// <summary>
        /// Deletes the by entity key.
        /// </summary>
        /// <param name="entityKey">The entity key.</param>
        /// <param name="rowVersion">The row version.</param>
        /// <param name="loadFirst">The load first.</param>
        /// <returns></returns>
        public virtual bool DeleteByEntityKey(string entityKey, byte[] rowVersion, bool loadFirst)
        {
            if (string.IsNullOrEmpty(entityKey))
            {
                return false;
            }

            // With a row version property, a delete that posts no version loads the record first
            // so that it uses the stored version.
            if (RowVersionPropertyInfo != null)
            {
                if ((rowVersion == null) || (rowVersion.Length == 0))
                {
                    loadFirst = true;
                }
            }

            IGalreToEntity entity;
            if (loadFirst)
            {
                entity = LoadByEntityKey(entityKey);
                if (entity == null)
                {
                    return false;
                }
            }
            else
            {
                // Without loading, a bare instance carrying only the key and the posted row
                // version is deleted, which saves a round trip but relies on the entity's own
                // Delete to check the version.
                entity = CreateInstance();
                entity.EntityKey = entityKey;
                if (rowVersion != null)
                {
                    SetRowVersion(entity, rowVersion);
                }
            }

            return entity.Delete();
        }

        /// <summary>
        /// Loads the or create instance.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        /// <returns></returns>
        public virtual IGalreToEntity LoadOrCreateInstance(IDictionary dictionary)
        {
            IGalreToEntity entity = null;

            if (dictionary != null)
            {
                object entityKey = dictionary["EntityKey"];
                if (entityKey != null)
                {
                    entity = LoadByEntityKey(string.Format("{0}", entityKey));
                    if (entity != null)
                    {
                        SetRowVersion(entity, dictionary);
                    }
                }
            }

            if (entity == null)
            {
                entity = CreateInstance();
            }

            return entity;
        }

        /// <summary>
        /// Loads the instance of an entity corresponding to the specified entity key value (<see cref="IGalreToEntity.EntityKey"/>).
        /// </summary>
        /// <param name="entityKey">The entity key.</param>
        /// <returns></returns>
        /// <remarks>
        /// The returned instance is <b>null</b> if no record match the entity key.
        /// </remarks>
        public virtual IGalreToEntity LoadByEntityKey(string entityKey)
        {
            if (string.IsNullOrEmpty(entityKey))
            {
                return null;
            }

            if (LoadByEntityKeyMethod != null)
            {
                return CoerceEntity(LoadByEntityKeyMethod.Invoke(null, new[] { entityKey }));
            }

            // In case the specified type derives from a base type
            return CoerceEntity(EntityType.InvokeMember("LoadByEntityKey", BindingFlags.Public | BindingFlags.Static | BindingFlags.InvokeMethod, null, null, new[] { entityKey }));
        }

        /// <summary>
        /// Coerces the given object as an entity.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns></returns>
        public static IGalreToEntity CoerceEntity(object obj)
        {
            return CoerceEntity(obj, true);
        }

        /// <summary>
        /// Coerces the given object as an entity.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="throwIfNotPossible">if set to <c>true</c> [throw if not possible].</param>
        /// <returns></returns>
        public static IGalreToEntity CoerceEntity(object obj, bool throwIfNotPossible)
        {
            if (obj == null)
            {
                return null;
            }

            IGalreToEntity entity = obj as IGalreToEntity;
            if (entity != null)
            {
                return entity;
            }

            IEnumerable enumerable = obj as IEnumerable;
            if (enumerable != null)
            {
                // An enumerable result gives its first item, or null when empty or when that item
                // is not an entity.
                foreach (object o in enumerable)
                {
                    return o as IGalreToEntity;
                }

                return null;
            }

            if (throwIfNotPossible)
            {
                throw new GalreToCoercionException(SR.GetString(SR.mdlCannotCoerceEntity, obj.GetType().FullName), typeof(IGalreToEntity), obj);
            }
            return null;
        }

        /// <summary>
        /// Copies the specified values to the entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="values">The values.</param>
        public void CopyFrom(IGalreToEntity entity, IDictionary values)
        {
            CopyFrom(entity, values, true, null);
        }

        /// <summary>
        /// Copies the specified values to the entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="values">The values.</param>
        /// <param name="throwOnError">if set to <c>true</c> [throw on error].</param>
        public void CopyFrom(IGalreToEntity entity, IDictionary values, bool throwOnError)
        {
            CopyFrom(entity, values, true, throwOnError, null);
        }

        /// <summary>
        /// Copies the specified values to the entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="values">The values.</param>
        /// <param name="deep">A value indicating whether to save subentities (if any).</param>
        /// <param name="createInstanceTypeMappings">The create instance type mappings.</param>
        public void CopyFrom(IGalreToEntity entity, IDictionary values, bool deep, IDictionary<Type, Type> createInstanceTypeMappings)
        {
            CopyFrom(entity, values, deep, true, createInstanceTypeMappings);
        }

        /// <summary>
        /// Copies the specified values to the entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="values">The values.</param>
        /// <param name="deep">A value indicating whether to save subentities (if any).</param>
        /// <param name="throwOnError">if set to <c>true</c> [throw on error].</param>
        /// <param name="createInstanceTypeMappings">The create instance type mappings.</param>
        public virtual void CopyFrom(IGalreToEntity entity, IDictionary values, bool deep, bool throwOnError, IDictionary<Type, Type> createInstanceTypeMappings)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            if (CopyFromMethod == null)
            {
                throw new GalreToRuntimeException(SR.GetString(SR.copyFromMethodRequired, EntityType.FullName));
            }

            if ((values == null) || (values.Count == 0))
            {
                return;
            }

            Dictionary<string, object> propertyPathValuePairs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            Dictionary<string, object> entityKeyPropertyPathValuePairs = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // Keys holding a dot are property paths such as "Address.City"; a path ending in
            // ".EntityKey" names a related entity by key and is handled apart from other paths.
            // Keys that are not strings are skipped.
            foreach (DictionaryEntry de in values)
            {
                string key = (de.Key as string);
                if (key != null)
                {
                    int i = key.IndexOf('.');
                    if (i >= 0)
                    {
                        // The comparison looks at everything after the first dot, so
                        // "A.B.EntityKey" is not treated as a key path.
                        if (string.Compare(key.Substring(i + 1), "EntityKey", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            entityKeyPropertyPathValuePairs.Add(key, de.Value);
                        }
                        else
                        {
                            propertyPathValuePairs[key] = de.Value;
                        }
                    }
                }
            }

            // Each "Prop.EntityKey" entry is rewritten to a plain "Prop" entry, so
            // "Customer.EntityKey" = "42" becomes "Customer" = "42" and the related entity step
            // below loads it by key. This changes the caller's dictionary.
            foreach (KeyValuePair<string, object> kvp in entityKeyPropertyPathValuePairs)
            {
                values.Remove(kvp.Key);
                int i = kvp.Key.IndexOf('.');
                values[kvp.Key.Substring(0, i)] = kvp.Value;
            }

            // Related entities are set before CopyFrom runs and nested paths are set after it, so
            // path values are applied last and are not overwritten by CopyFrom.
            CopyToRelatedEntityProperties(entity, values, true);

            CopyFromMethod.Invoke(entity, new object[] {values, deep});

            // Only collected paths are set here; the entity-key paths were already moved into
            // plain keys above.
            foreach (KeyValuePair<string, object> kvp in propertyPathValuePairs)
            {
                SetPropertyValue(entity, kvp.Key, kvp.Value, createInstanceTypeMappings, throwOnError);
            }
        }

        /// <summary>
        /// Reads the related entity property keys.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        public virtual IDictionary<string, string> ReadRelatedEntityPropertyKeys(IGalreToEntity entity)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            
            if (entity != null)
            {
                foreach (KeyValuePair<string, RelatedEntityDescriptor> p in RelatedEntityProperties)
                {
                    if (p.Value.Property.CanRead)
                    {
                        if (p.Value.IsCollection)
                        {
                            if (p.Value.SetCollectionMethod != null)
                            {
                                IGalreToSet set = p.Value.Property.GetValue(entity, null) as IGalreToSet;
                                if (set != null)
                                {
                                    StringBuilder keys = new StringBuilder();
                                    foreach (object item in set)
                                    {
                                        IGalreToEntity itemEntity = item as IGalreToEntity;
                                        if ((itemEntity != null) && (!string.IsNullOrEmpty(itemEntity.EntityKey)))
                                        {
                                            if (keys.Length > 0)
                                            {
                                                keys.Append(GalreToConfiguration.EntityKeySeparator);
                                            }
                                            keys.Append(itemEntity.EntityKey);
                                        }
                                    }

                                    // Keys of the collection items are joined with the configured
                                    // separator; a set with no keyed items adds no entry at all.
                                    string joinedKeys = ConvertUtilities.Nullify(keys.ToString(), true);
                                    if (joinedKeys != null)
                                    {
                                        dic[p.Key] = joinedKeys;
                                    }
                                }
                            }
                        }
                        else
                        {
                            IGalreToEntity rep = p.Value.Property.GetValue(entity, null) as IGalreToEntity;
                            if (rep != null)
                            {
                                if (!string.IsNullOrEmpty(rep.EntityKey))
                                {
                                    dic[p.Key] = rep.EntityKey;
                                }
                            }
                        }
                    }
                }
            }

            return dic;
        }

        /// <summary>
        /// Copies the values in the <see cref="IGalreToEntity.EntityKey"/> of the related entity properties.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="values">The values.</param>
        /// <param name="throwOnError">if set to <c>true</c> [throw on error].</param>
        public virtual void CopyToRelatedEntityProperties(IGalreToEntity entity, IDictionary values, bool throwOnError)
        {
            if (entity == null)
            {
                return;
            }

            if (values == null)
            {
                return;
            }

            foreach (KeyValuePair<string, RelatedEntityDescriptor> p in RelatedEntityProperties)
            {
                // Values are looked up by the exact property name, as the caller's dictionary
                // compares its keys.
                object vs = values[p.Key];
                if (vs != null)
                {
                    if (p.Value.IsCollection)
                    {
                        if (p.Value.SetCollectionMethod != null)
                        {
                            p.Value.SetRelatedEntities(entity, vs);
                        }
                    }
                    else
                    {
                        // An entity instance of the right type is assigned as is; any other value
                        // is read as an entity key and the related record is loaded, which sets
                        // null when no record matches the key.
                        if (p.Value.RelatedEntity.EntityType.IsAssignableFrom(vs.GetType()))
                        {
                            p.Value.Property.SetValue(entity, vs, null);
                        }
                        else
                        {
                            // we are referring to the entity in some way
                            string entityKey = ConvertUtilities.ChangeType<string>(vs);
                            if (entityKey != null)
                            {
                                object re = p.Value.RelatedEntity.LoadByEntityKey(entityKey);
                                p.Value.Property.SetValue(entity, re, null);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A mapping lets an abstract or interface property type be created as a concrete type.
        /// </summary>
        private static object CreateInstance(Type type, IDictionary<Type, Type> createInstanceTypeMappings)
        {
            Type value;
            if ((createInstanceTypeMappings != null) && (createInstanceTypeMappings.TryGetValue(type, out value)))
            {
                return Activator.CreateInstance(value);
            }

            return Activator.CreateInstance(type);
        }

        private void SetPropertyValue(IGalreToEntity instance, string propertyPath, object value, IDictionary<Type, Type> createInstanceTypeMappings, bool throwOnError)
        {
            List<PropertyInfo> members = GetProperties(EntityType, propertyPath, BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static, throwOnError);
            if (members.Count == 0)
            {
                return;
            }

            // Each step down the path reads the current object; a null intermediate is created and
            // assigned before going on, so setting "Address.City" on an entity without an address
            // creates one.
            object go = instance; // go = getter object

            for (int i = 0; i < members.Count; i++)
            {
                PropertyInfo p = members[i];

                if (i == members.Count - 1)
                {
                    // The value is converted to the type of the last property; a read-only last
                    // property is skipped without error.
                    object v = ConvertUtilities.ChangeType(value, p.PropertyType);

                    if (p.CanWrite)
                    {
                        p.SetValue(go, v, null);
                    }
                }
                else
                {
                    object potentialNewParent = p.GetValue(go, null);
                    if (potentialNewParent == null)
                    {
                        potentialNewParent = CreateInstance(p.PropertyType, createInstanceTypeMappings);
                        p.SetValue(go, potentialNewParent, null);
                    }

                    go = potentialNewParent;
                }
            }
        }

        private static List<PropertyInfo> GetProperties(Type type, string path, BindingFlags bindingFlags, bool throwOnError)
        {
            List<PropertyInfo> result = new List<PropertyInfo>();
            GetProperties(result, type, path, bindingFlags, throwOnError);
            return result;
        }

        private static void GetProperties(List<PropertyInfo> members, Type type, string path, BindingFlags bindingFlags, bool throwOnError)
        {
            // The path is walked one name at a time, each looked up on the type of the previous
            // property.
            Type searchedType = type; // searchedType is for overloading, GetProperty will always return the first one it finds
            for (int i = 0; i < path.Length; )
            {
                int j = path.IndexOf('.', i);
                string propertyName;
                if (j < 0)
                {
                    propertyName = path.Substring(i);
                    i = path.Length;
                }
                else
                {
                    propertyName = path.Substring(i, j - i);
                    i = j + 1;
                }

                PropertyInfo p;
                BindingFlags propertyFlags = bindingFlags;
                try
                {
                    p = searchedType.GetProperty(propertyName, propertyFlags);
                }
                catch (AmbiguousMatchException)
                {
                    propertyFlags |= BindingFlags.DeclaredOnly;
                    p = searchedType.GetProperty(propertyName, propertyFlags);
                }
                // With throwOnError false a missing name ends the walk and keeps only the
                // properties found so far.
                if (p == null)
                {
                    if (throwOnError)
                    {
                        throw new GalreToRuntimeException(SR.GetString(SR.mdlPropertyNotFound, propertyName, searchedType.FullName));
                    }
                    return;
                }

                members.Add(p);

                searchedType = p.PropertyType;
            }
        }

        /// <summary>
        /// Gets the specified method descriptor.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="argumentTypes">The argument types.</param>
        /// <returns></returns>
        /// <remarks>
        /// <para>
        /// Throws an exception if not found (use <see cref="GetMethodDescriptor(string,MethodDescriptorOptions,Type[],bool)"/> instead).
        /// </para>
        /// </remarks>
        public MethodDescriptor GetMethodDescriptor(string name, MethodDescriptorOptions filter, Type[] argumentTypes)
        {
            return GetMethodDescriptor(name, filter, argumentTypes, true);
        }

        /// <summary>
        /// Gets the specified method descriptor.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="argumentTypes">The argument types.</param>
        /// <param name="throwIfNotFound">if set to <c>true</c> [throw if not found].</param>
        /// <returns></returns>
        public virtual MethodDescriptor GetMethodDescriptor(string name, MethodDescriptorOptions filter, Type[] argumentTypes, bool throwIfNotFound)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            bool isOnCollection = (filter & MethodDescriptorOptions.IsOnCollection) == MethodDescriptorOptions.IsOnCollection;

            if ((isOnCollection) && (CollectionType == null))
            {
                if (!throwIfNotFound)
                {
                    return null;
                }
                throw new GalreToRuntimeException(SR.GetString(SR.mdlNoCollectionType, EntityType.FullName));
            }

            // The cache key joins the option flags, the name and each argument type name behind a
            // null character, so overloads with the same name get separate entries.
            string key = (int)filter + name;
            if (argumentTypes != null && argumentTypes.Length > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (Type argumentType in argumentTypes)
                {
                    sb.Append('\0');
                    sb.Append(argumentType.FullName);
                }
                key += sb.ToString();
            }

            // The cache is shared across requests, so lookup and insertion happen under the
            // project-wide lock.
            lock (ProjectDescriptor.SyncObject)
            {
                MethodDescriptor md;
                if (_methodDescriptors.TryGetValue(key, out md))
                {
                    return md;
                }

                // A method that is not found is not cached, so each later lookup searches again.
                MethodInfo mi = FindMethodInfo(name, filter, argumentTypes);
                if (mi == null)
                {
                    if (!throwIfNotFound)
                    {
                        return null;
                    }
                    if (isOnCollection)
                    {
                        throw new GalreToRuntimeException(SR.GetString(SR.mdlMethodNotFound, name, CollectionType.FullName));
                    }
                    throw new GalreToRuntimeException(SR.GetString(SR.mdlMethodNotFound, name, EntityType.FullName));
                }

                md = NewMethodDescriptor(this, mi, filter);
                _methodDescriptors.Add(key, md);

                return md;
            }
        }

        /// <summary>
        /// Creates a new <see cref="ViewDescriptor"/> instance.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="name">The name.</param>
        /// <param name="options">The options.</param>
        /// <returns></returns>
        protected virtual ViewDescriptor NewViewDescriptor(EntityDescriptor entity, string name, ViewDescriptorOptions options)
        {
            return new ViewDescriptor(entity, name, options);
        }

        /// <summary>
        /// Creates a new <see cref="RelatedEntityDescriptor"/> instance.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="relatedEntity">The related entity.</param>
        /// <param name="property">The property.</param>
        /// <param name="options">The options.</param>
        /// <returns></returns>
        protected virtual RelatedEntityDescriptor NewRelatedEntityDescriptor(EntityDescriptor entity, EntityDescriptor relatedEntity, PropertyInfo property, RelatedEntityOptions options)
        {
            return new RelatedEntityDescriptor(entity, relatedEntity, property, options);
        }

        /// <summary>
        /// Creates an new <see cref="MethodDescriptor"/> instance.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="methodInfo">The method info.</param>
        /// <param name="filter">The filter.</param>
        /// <returns></returns>
        protected virtual MethodDescriptor NewMethodDescriptor(EntityDescriptor entity, MethodInfo methodInfo, MethodDescriptorOptions filter)
        {
            return new MethodDescriptor(entity, methodInfo, filter);
        }

        /// <summary>
        /// Finds the method descriptor.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        /// <remarks>
        /// Throws an exception if not found. Use <see cref="FindMethodDescriptor(string,MethodDescriptorOptions,bool)"/> instead.
        /// </remarks>
        public MethodDescriptor FindMethodDescriptor(string name)
        {
            return FindMethodDescriptor(name, MethodDescriptorOptions.None, true);
        }

        /// <summary>
        /// Finds the method descriptor.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="options">The options.</param>
        /// <param name="throwIfNotFound">A value indicating whether to throw an exception if not found.</param>
        /// <returns></returns>
        public virtual MethodDescriptor FindMethodDescriptor(string name, MethodDescriptorOptions options, bool throwIfNotFound)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // The search tries four forms in turn: the requested options, then the collection flag
            // flipped, then the static flag flipped as well, then the collection flag flipped
            // back. With None this means entity instance, collection instance, entity static,
            // collection static.
            MethodDescriptor mi = GetMethodDescriptor(name, options, Type.EmptyTypes, false);
            if (mi != null)
            {
                return mi;
            }

            if ((options & MethodDescriptorOptions.IsOnCollection) == MethodDescriptorOptions.IsOnCollection)
            {
                options &= ~MethodDescriptorOptions.IsOnCollection;
            }
            else
            {
                options |= MethodDescriptorOptions.IsOnCollection;
            }
            mi = GetMethodDescriptor(name, options, Type.EmptyTypes, false);
            if (mi != null)
            {
                return mi;
            }

            if ((options & MethodDescriptorOptions.IsOnCollection) == MethodDescriptorOptions.IsOnCollection)
            {
                options &= ~MethodDescriptorOptions.IsOnCollection;
            }
            else
            {
                options |= MethodDescriptorOptions.IsOnCollection;
            }
            if ((options & MethodDescriptorOptions.IsStatic) == MethodDescriptorOptions.IsStatic)
            {
                options &= ~MethodDescriptorOptions.IsStatic;
            }
            else
            {
                options |= MethodDescriptorOptions.IsStatic;
            }
            mi = GetMethodDescriptor(name, options, Type.EmptyTypes, false);
            if (mi != null)
            {
                return mi;
            }

            if ((options & MethodDescriptorOptions.IsOnCollection) == MethodDescriptorOptions.IsOnCollection)
            {
                options &= ~MethodDescriptorOptions.IsOnCollection;
            }
            else
            {
                options |= MethodDescriptorOptions.IsOnCollection;
            }
            mi = GetMethodDescriptor(name, options, Type.EmptyTypes, false);
            if (mi == null)
            {
                if (throwIfNotFound)
                {
                    throw new GalreToRuntimeException(SR.GetString(SR.mdlMethodNotFound, name, EntityType.FullName));
                }
            }
            return mi;
        }

        /// <summary>
        /// Finds the method info.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="filter">The filter.</param>
        /// <param name="argumentTypes">The argument types.</param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        protected virtual MethodInfo FindMethodInfo(string name, MethodDescriptorOptions filter, Type[] argumentTypes)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            MethodInfo[] mis;

            BindingFlags bindingFlags = BindingFlags.Public;

            if ((filter & MethodDescriptorOptions.IsStatic) == MethodDescriptorOptions.IsStatic)
            {
                bindingFlags |= BindingFlags.Static;
            }
            else
            {
                bindingFlags |= BindingFlags.Instance;
            }

            bool isOnCollection = (filter & MethodDescriptorOptions.IsOnCollection) == MethodDescriptorOptions.IsOnCollection;
            bool isPaged = (filter & MethodDescriptorOptions.IsPaged) == MethodDescriptorOptions.IsPaged;

            if (isOnCollection)
            {
                if (CollectionType == null)
                {
                    return null;
                }
                mis = CollectionType.GetMethods(bindingFlags);
            }
            else
            {
                mis = EntityType.GetMethods(bindingFlags);
            }

            MethodInfo mi = null;

            // Paged methods are looked up first as "Page" plus the name, then under the plain
            // name.
            if ((isPaged) && (isOnCollection != false))
            {
                mi = GetPagedMethod(name, mis, PagePrefix, argumentTypes) ?? GetPagedMethod(name, mis, null, argumentTypes);
            }
            else
            {
                foreach (MethodInfo omi in mis)
                {
                    if (omi.Name != name)
                    {
                        continue;
                    }

                    ParameterInfo[] pis = omi.GetParameters();

                    if (CanArgumentsMatch(pis, argumentTypes))
                    {
                        // On the collection, a method whose name starts with "Page" is skipped in
                        // non-paged lookups when it has fewer than three parameters or starts with
                        // two integers not followed by PageOptions.
                        if (isOnCollection && omi.Name.StartsWith(PagePrefix) && (pis.Length < 3 || (pis[0].ParameterType == typeof(int) && pis[1].ParameterType == typeof(int) && pis[2].ParameterType != typeof(PageOptions))))
                        {
                            continue;
                        }

                        mi = omi;
                        break;
                    }
                }
            }

            return mi;
        }

        private static bool CanArgumentsMatch(ParameterInfo[] parameters, Type[] argumentTypes)
        {
            // Null or the shared empty array matches any signature, while a separately created
            // empty array requires a method with no parameters. The built-in Save and Delete
            // lookups pass the shared empty array, so they take the first method by name.
            if (argumentTypes == null || argumentTypes == Type.EmptyTypes)
            {
                return true;
            }

            if (argumentTypes.Length == 0)
            {
                return parameters.Length == 0;
            }

            if (parameters.Length != argumentTypes.Length)
            {
                return false;
            }

            for (int i = 0; i < argumentTypes.Length; i++)
            {
                if (!(parameters[i].ParameterType.IsAssignableFrom(argumentTypes[i])))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only the parameters after the first three paging ones are matched against the argument
        /// types, and the first matching method wins.
        /// </summary>
        private static MethodInfo GetPagedMethod(string name, IEnumerable<MethodInfo> mis, string prefix, params Type[] argumentTypes)
        {
            MethodInfo found = null;

            foreach (MethodInfo mi in mis)
            {
                if (mi.Name != prefix + name)
                {
                    continue;
                }

                ParameterInfo[] pis = mi.GetParameters();
                if (pis.Length >= 3 && MethodDescriptor.IsPagedMethod(pis))
                {
                    if (pis.Length > 3)
                    {
                        List<ParameterInfo> pis2 = new List<ParameterInfo>();
                        for (int i = 3; i < pis.Length; i++)
                        {
                            pis2.Add(pis[i]);
                        }

                        if (!CanArgumentsMatch(pis2.ToArray(), argumentTypes))
                        {
                            continue;
                        }
                    }

                    if (found == null)
                    {
                        found = mi;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Gets the row version.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        public virtual byte[] GetRowVersion(IGalreToEntity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            PropertyInfo pi = RowVersionPropertyInfo;
            return pi == null ? null : pi.GetValue(entity, null) as byte[];
        }

        /// <summary>
        /// Sets the row version.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="dictionary">The dictionary.</param>
        public virtual void SetRowVersion(IGalreToEntity entity, IDictionary dictionary)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }

            object d = dictionary["RowVersion"];
            if (d == null)
            {
                // The lowercase key is tried for dictionaries that compare keys exactly.
                d = dictionary["RowVersion".ToLowerInvariant()];
                if (d == null)
                {
                    return;
                }
            }

            byte[] rowVersion = ConvertUtilities.ChangeType<byte[]>(d);

            // A value shorter than eight bytes is taken to be text and is read again as base64; if
            // that fails the converted bytes are kept.
            if (rowVersion.Length < 8)
            {
                try
                {
                    rowVersion = Convert.FromBase64String(string.Format("{0}", d));
                }
                catch
                {
                }
            }

            SetRowVersion(entity, rowVersion);
        }

        /// <summary>
        /// Sets the row version.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <param name="rowVersion">The row version.</param>
        public virtual void SetRowVersion(IGalreToEntity entity, byte[] rowVersion)
        {
            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            PropertyInfo pi = RowVersionPropertyInfo;
            if (pi != null)
            {
                pi.SetValue(entity, rowVersion, null);
            }
        }

        /// <summary>
        /// Traces the specified entity.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns></returns>
        public virtual string Trace(IGalreToEntity entity)
        {
            if (entity == null)
            {
                return null;
            }

            using (StringWriter tw = new StringWriter())
            {
                using (IndentedTextWriter itw = new IndentedTextWriter(tw))
                {
                    entity.Trace(itw);
                }

                return tw.ToString();
            }
        }

        /// <summary>
        /// Gets the specified view descriptor.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="throwIfNotFound">if set to <c>true</c> [throw if not found].</param>
        /// <returns></returns>
        public ViewDescriptor GetViewDescriptor(string name, bool throwIfNotFound)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // Views are read under the project-wide lock because the view dictionary is shared and
            // is not thread-safe.
            lock (ProjectDescriptor.SyncObject)
            {
                ViewDescriptor vd;
                if (_viewDescriptors.TryGetValue(name, out vd))
                {
                    return vd;
                }

                if (throwIfNotFound)
                {
                    throw new GalreToRuntimeException(SR.GetString(SR.mdlNoView, EntityType.FullName, name));
                }
                return null;
            }
        }
    }
}
