/*
 * Builds and holds the methods of an entity model, including the system-defined loader and search
 * methods derived from an entity's keys and relations. The static Initialize routines each take an
 * entity and create methods through Method.Create, using the entity's running methodIndex. They
 * add each method to entity.Methods and store it back on the entity as LoadAllMethod,
 * LoadByKeyMethod, LoadByCollectionKeyMethod or SearchAllMethod. Relation loaders are also
 * recorded in a per-collection table keyed by relation full name, which GetMethod(Relation) reads.
 * When a method is inserted whose signature key matches one of those stored loaders, the entity's
 * reference is switched to the inserted instance.
 */
namespace GalreTo.Model.Code {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Text;
    using System.Globalization;
    using GalreTo.Runtime.Design;

    /// <summary>
    /// A collection of Method nodes owned by a parent node, usually an Entity; the type converter
    /// attribute is attached for design-time property display.
    /// </summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class MethodCollection : ChildNodeCollection<Method> {
        /// <summary>
        /// Dynamic inference steps of an entity's methods whose bodies are not in the tree: method
        /// attributes, long CLR type names and linked properties are read by each method and parameter
        /// when first used, so nothing is inferred ahead.
        /// </summary>
        internal static void InferMethodsAttributes(Entity entity)
        {
        }

        internal static void InferLongClrTypeNames(Entity entity)
        {
        }

        internal static void InferLinkedProperties(Entity entity)
        {
        }

        /// <summary>
        /// Maps a relation's FullName to the method that loads it; filled only by InitRelatedMethod
        /// and read by GetMethod(Relation). Dictionary.Add throws on a repeated full name, so each
        /// relation can be mapped once per collection.
        /// </summary>
        private readonly Dictionary<string, Method> _relationMethodTable;

        internal MethodCollection(Node parent)
            : base(parent) {
            // Full names are matched case-insensitively under the current culture, so
            // "Order.Customer" and "order.customer" share one entry.
            _relationMethodTable = new Dictionary<string, Method>(
                StringComparer.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Creates an empty collection with no parent; items inserted into it keep whatever Entity
        /// they already have, because InsertItem assigns an entity only when the parent is an
        /// Entity.
        /// </summary>
        protected override GalreTo.Runtime.Utilities.SortableBindingCollection<Method, string> CloneEmptyCollection() {
            return new MethodCollection(null);
        }

        /// <summary>
        /// Distinct RuleClrTypeName values of methods bound as SharedInstancePerType; methods
        /// without a rule type name are skipped. The dictionary collapses duplicates with
        /// case-sensitive keys, so names "A", "A", "B" give two entries; the array's order follows
        /// dictionary enumeration.
        /// </summary>
        public string[] SharedInstancesPerTypeTypeNames {
            get {
                Dictionary<string, Method> methods = new Dictionary<string, Method>();
                foreach (Method method in this) {
                    if (method.RuleClrTypeName != null && method.BindingType ==
                        MethodBindingType.SharedInstancePerType) {
                        methods[method.RuleClrTypeName] = method;
                    }
                }
                string[] typeNames = new string[methods.Count];
                methods.Keys.CopyTo(typeNames, 0);
                return typeNames;
            }
        }

        /// <summary>
        /// Works like SharedInstancesPerTypeTypeNames, but for methods bound as
        /// SharedInstancePerClass.
        /// </summary>
        public string[] SharedInstancesPerClassTypeNames {
            get {
                Dictionary<string, Method> methods = new Dictionary<string, Method>();
                foreach (Method method in this) {
                    if (method.RuleClrTypeName != null && method.BindingType ==
                        MethodBindingType.SharedInstancePerClass) {
                        methods[method.RuleClrTypeName] = method;
                    }
                }
                string[] typeNames = new string[methods.Count];
                methods.Keys.CopyTo(typeNames, 0);
                return typeNames;
            }
        }

        /// <summary>
        /// Looks up only the relation table, so it finds loaders recorded by InitRelatedMethod and
        /// returns null for relations that were never initialized or were skipped there.
        /// </summary>
        public Method GetMethod(Relation relation) {
            if (relation == null) {
                throw new ArgumentNullException("relation");
            }
            Method result;
            if (this._relationMethodTable.TryGetValue(relation.FullName, out result)) {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Two passes: every method is first matched on UniqueReadableName, and Name is tried only
        /// if none matches. A readable-name match therefore wins even over an earlier method whose
        /// plain Name matches. Both comparisons ignore case under the current culture; the result
        /// is null when neither pass matches.
        /// </summary>
        public Method GetMethod(string name) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            foreach (Method method in this) {
                if (string.Compare(method.UniqueReadableName, name, true, CultureInfo.CurrentCulture) == 0) {
                    return method;
                }
            }
            foreach (Method method in this) {
                if (string.Compare(method.Name, name, true, CultureInfo.CurrentCulture) == 0) {
                    return method;
                }
            }
            return null;
        }

        private static void InitRelatedMethod(Entity entity, Relation relation) {
            Method method;
            Method other;
            StringBuilder buffer = new StringBuilder();
            switch (relation.RelationType) {
                case RelationType.ManyToMany:
                    // A many-to-many loader is made only when the other side names a property.
                    if (relation.RelatedProperty.IsUnspecified) {
                        return;
                    }
                    buffer.Append("Load");
                    buffer.Append(relation.RelatedEntity.ClrFullTypeName);
                    buffer.Append("CollectionAs");
                    buffer.Append(relation.RelatedEntity.Name);
                    buffer.Append(" (");
                    buffer.Append("");
                    buffer.Append(relation.RelatedEntity.Name);
                    buffer.Append(" source);");
                    buffer.Append(relation.RelatedEntity.Name);
                    buffer.Append("");
                    // With full names, the method name joins the property names and the related
                    // entity. For example, RelatedProperty "Orders", Property "Products", ByToken
                    // "By" and related entity "Customer" give "LoadOrdersProductsByCustomer"; when
                    // Property is unspecified the name is "LoadOrdersByCustomer".
                    if (entity.ManyToManyFullNames) {
                        string relatedName;
                        if (relation.RelatedProperty.IsUnspecified) {
                            relatedName = "Load" + relation.Property.Name + entity.Project.ByToken + relation.RelatedEntity.Name;
                        }
                        else if (relation.Property.IsUnspecified) {
                            relatedName = "Load" + relation.RelatedProperty.Name + entity.Project.ByToken + relation.RelatedEntity.Name;
                        }
                        else {
                            relatedName = "Load" + relation.RelatedProperty.Name + relation.Property.Name + entity.Project.ByToken + relation.RelatedEntity.Name;
                        }
                        method = Method.Create(entity, entity.methodIndex++, relatedName, buffer.ToString());
                    }
                    else {
                        // The short form is tried first, such as "LoadByCustomer". If a method
                        // with the same signature key is already in the collection, the long form
                        // with both property names replaces it, with no second clash check.
                        string name = "Load" + entity.Project.ByToken + relation.RelatedEntity.Name;
                        method = Method.Create(entity, entity.methodIndex++, name, buffer.ToString());
                        other = entity.Methods[method.SignatureKey];
                        if (other != null) {
                            name = "Load" + relation.RelatedProperty.Name + relation.Property.Name + entity.Project.ByToken + relation.RelatedEntity.Name;
                            method = Method.Create(entity, entity.methodIndex++, name, buffer.ToString());
                        }
                    }
                    // Recording the relation lets GetMethod(Relation) find it, which stops the
                    // second pass in InitializeAutoGeneratedForRelations from building it again.
                    entity.Methods.Add(method);
                    entity.Methods._relationMethodTable.Add(relation.FullName, method);
                    method.Relation = relation;
                    buffer.Length = 0;
                    method.IsAutoGenerated = true;
                    method.IsSystemDefined = true;
                    break;
                case RelationType.ManyToOne:
                    // A set-valued property on this side gets no many-to-one loader.
                    if (relation.Property.IsSet) {
                        return;
                    }
                    buffer.Append("Load");
                    buffer.Append(relation.Property.Name);
                    buffer.Append(" (");
                    buffer.Append(relation.Property.Name);
                    buffer.Append(" source);");
                    buffer.Append(relation.Property.Name);
                    buffer.Append("");
                    // The first candidate is "Load" + ByToken + property name, so property
                    // "Customer" with ByToken "By" gives "LoadByCustomer".
                    method = Method.Create(entity, entity.methodIndex++, "Load" + entity.Project.ByToken + relation.Property.Name, buffer.ToString());
                    other = entity.Methods[method.SignatureKey];
                    // On a clash, a relation with no related property is dropped: the candidate is
                    // marked, removed from the entity's child nodes, and nothing is mapped.
                    if (other != null) {
                        if (relation.RelatedProperty.IsUnspecified) {
                            method.IsAutoGenerated = true;
                            method.IsSystemDefined = true;
                            entity.ChildNodes.RecursiveRemoveNode(method);
                            return;
                        }
                        // Otherwise the related property is prefixed, as in
                        // "LoadOrdersByCustomer". If that also clashes, the related entity name is
                        // inserted too, as in "LoadOrdersClientByCustomer", and that third name is
                        // used without another check.
                        method = Method.Create(entity, entity.methodIndex++,
                            "Load" + relation.RelatedProperty.Name + entity.Project.ByToken + relation.Property.Name,
                            buffer.ToString());
                        other = entity.Methods[method.SignatureKey];
                        if (other != null) {
                            method = Method.Create(entity, entity.methodIndex++,
                                "Load" + relation.RelatedProperty.Name + relation.RelatedEntity.Name + entity.Project.ByToken + relation.Property.Name,
                                buffer.ToString());
                        }
                    }
                    entity.Methods.Add(method);
                    entity.Methods._relationMethodTable.Add(relation.FullName, method);
                    method.Relation = relation;
                    buffer.Length = 0;
                    method.IsAutoGenerated = true;
                    method.IsSystemDefined = true;
                    break;
                case RelationType.OneToMany:
                    // One-to-many relations get no new method; they reuse the related entity's
                    // LoadByKeyMethod, mapping whatever that property holds at this point.
                    entity.Methods._relationMethodTable.Add(relation.FullName, relation.RelatedEntity.LoadByKeyMethod);
                    break;
                case RelationType.OneToOne:
                    // A one-to-one loader needs a property on this side and is skipped when the
                    // related property is a key.
                    if (relation.Property.IsUnspecified) {
                        return;
                    }
                    if (relation.RelatedProperty.IsKey) {
                        return;
                    }
                    buffer.Append("Load");
                    buffer.Append(relation.Property.Name);
                    buffer.Append(" (");
                    buffer.Append(relation.Property.Name);
                    buffer.Append(" source);");
                    buffer.Append(relation.Property.Name);
                    buffer.Append("");
                    // Naming matches the many-to-one case but has no fallback names: on a clash
                    // the candidate is removed from the child nodes and the relation stays
                    // unmapped.
                    method = Method.Create(entity, entity.methodIndex++, "Load" + entity.Project.ByToken + relation.Property.Name, buffer.ToString());
                    other = entity.Methods[method.SignatureKey];
                    if (other == null) {
                        entity.Methods.Add(method);
                        entity.Methods._relationMethodTable.Add(relation.FullName, method);
                        method.Relation = relation;
                    }
                    else {
                        entity.ChildNodes.RecursiveRemoveNode(method);
                    }
                    buffer.Length = 0;
                    method.IsAutoGenerated = true;
                    method.IsSystemDefined = true;
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Adds a parameterless "SearchAll" method only for persistent entities whose
        /// MustCreateSearchAllMethod is true, and stores it as SearchAllMethod.
        /// </summary>
        internal static void InitializeAutoGeneratedForLoadingBySearchAll(Entity entity) {
            if (!entity.IsPersistent) {
                return;
            }
            if (!entity.MustCreateSearchAllMethod) {
                return;
            }
            Method added = Method.Create(entity, entity.methodIndex++, "SearchAll", "SearchAll();");
            entity.Methods.Add(added);
            entity.SearchAllMethod = added;
            added.IsAutoGenerated = true;
            added.IsSystemDefined = true;
        }

        /// <summary>
        /// Every persistent entity gets a method named "Load" with the signature "LoadAll();",
        /// stored as LoadAllMethod.
        /// </summary>
        internal static void InitializeAutoGeneratedForLoadAll(Entity entity) {
            if (!entity.IsPersistent) {
                return;
            }
            Method added = Method.Create(entity, entity.methodIndex++, "Load", "LoadAll();");
            entity.Methods.Add(added);
            entity.LoadAllMethod = added;
            added.IsAutoGenerated = true;
            added.IsSystemDefined = true;
        }

        /// <summary>
        /// Uses the entity's collection key property, falling back to the root entity's. No method
        /// is made when neither exists or the key is not persistent. For key "Code" with ByToken
        /// "By" the name is "LoadByCode".
        /// </summary>
        internal static void InitializeAutoGeneratedForLoadByCollectionKey(Entity entity) {
            if (!entity.IsPersistent) {
                return;
            }
            Property key = entity.CollectionKeyProperty;
            if (key == null) {
                key = entity.RootEntity.CollectionKeyProperty;
            }
            if (key == null) {
                return;
            }
            if (!key.IsPersistent) {
                return;
            }
            StringBuilder signature = new StringBuilder();
            signature.Append("Load");
            signature.Append(key.Name);
            signature.Append(" (");
            signature.Append(key.Name);
            signature.Append(" source);");
            signature.Append(key.Name);
            signature.Append("");
            Method added = Method.Create(entity, entity.methodIndex++, "Load" + entity.Project.ByToken + key.Name, signature.ToString());
            entity.Methods.Add(added);
            entity.LoadByCollectionKeyMethod = added;
            added.IsAutoGenerated = true;
            added.IsSystemDefined = true;
        }

        /// <summary>
        /// Builds one signature from all key properties in order: a comma-separated parameter list,
        /// then a null check per key joined with " || ". For keys Id and Code the text is "Load (
        /// Id,  Code); Id == null Id ||  Code == null Code"; with no keys it is "Load ();".
        /// </summary>
        internal static void InitializeAutoGeneratedForLoadByKey(Entity entity) {
            if (!entity.IsPersistent) {
                return;
            }
            StringBuilder signature = new StringBuilder();
            signature.Append("Load (");
            bool first = true;
            foreach (Property key in entity.KeyProperties) {
                if (!first) {
                    signature.Append(", ");
                }
                else {
                    first = false;
                }
                signature.Append(" ");
                signature.Append(key.Name);
                signature.Append("");
            }
            signature.Append(");");
            first = true;
            foreach (Property key in entity.KeyProperties) {
                if (!first) {
                    signature.Append(" || ");
                }
                else {
                    first = false;
                }
                signature.Append(" ");
                signature.Append(key.Name);
                signature.Append(" == null");
                signature.Append("");
                signature.Append(" ");
                signature.Append(key.Name);
                signature.Append("");
            }
            Method added = Method.Create(entity, entity.methodIndex++, "Load", signature.ToString());
            entity.Methods.Add(added);
            signature.Length = 0;
            entity.LoadByKeyMethod = added;
            added.IsAutoGenerated = true;
            added.IsSystemDefined = true;
        }

        /// <summary>
        /// Runs in two passes. The first walks every persistent property declared on this entity or
        /// a base entity and initializes each of that property's persistent relations. The second
        /// initializes the entity's own persistent relations that still have no mapped method and
        /// whose related entity is persistent.
        /// </summary>
        internal static void InitializeAutoGeneratedForRelations(Entity entity) {
            if (!entity.IsPersistent) {
                return;
            }
            foreach (Property property in entity.AllProperties) {
                if (property.IsPersistent) {
                    // The IsEquivalent or DerivesFrom test limits this pass to properties the
                    // entity owns or inherits, so a property whose Entity is unrelated is ignored.
                    if (property.Entity.IsEquivalent(entity) || entity.DerivesFrom(property.Entity)) {
                        foreach (Relation relation in property.Relations) {
                            if (relation.IsPersistent == false) {
                                continue;
                            }
                            InitRelatedMethod(entity, relation);
                        }
                    }
                }
            }
            foreach (Relation relation in entity.Relations) {
                if (relation.IsPersistent == false) {
                    continue;
                }
                // This lookup keeps relations handled in the first pass from being created twice.
                Method m = entity.Methods.GetMethod(relation);
                if (m == null && relation.RelatedEntity.IsPersistent) {
                    InitRelatedMethod(entity, relation);
                }
            }
        }

        /// <summary>
        /// After removal, the method is detached from its entity, but only when this collection
        /// belongs to an entity.
        /// </summary>
        public override void Remove(Method method) {
            base.Remove(method);
            Entity entity = this.Parent as Entity;
            if (entity != null) {
                method.Entity = null;
            }
        }

        /// <summary>
        /// Assigns the owning entity to a method that has none, then checks the entity's four
        /// stored loaders in a fixed order. The first whose signature key equals the new method's
        /// is re-pointed to the inserted instance, so the entity refers to the method held in this
        /// collection.
        /// </summary>
        protected override void InsertItem(int index, Method method) {
            Entity entity = this.Parent as Entity;
            base.InsertItem(index, method);
            if (entity != null && method.Entity == null) {
                method.Entity = entity;
            }
            if (method.Entity.LoadAllMethod != null && method.Entity.LoadAllMethod.SignatureKey == method.SignatureKey) {
                method.Entity.LoadAllMethod = method;
                return;
            }
            if (method.Entity.LoadByKeyMethod != null && method.Entity.LoadByKeyMethod.SignatureKey == method.SignatureKey) {
                method.Entity.LoadByKeyMethod = method;
                return;
            }
            if (method.Entity.LoadByCollectionKeyMethod != null && method.Entity.LoadByCollectionKeyMethod.SignatureKey == method.SignatureKey) {
                method.Entity.LoadByCollectionKeyMethod = method;
                return;
            }
            if (method.Entity.SearchAllMethod != null && method.Entity.SearchAllMethod.SignatureKey == method.SignatureKey) {
                method.Entity.SearchAllMethod = method;
                return;
            }
        }
    }
}
