/*
 * Holds a project's entities in a list and keeps an optional lookup from proxy CLR type name to
 * entity. When the parent is a Project, inserting, clearing and removing also add or remove each
 * entity and its Set in the project's Sets and Types registries. Attaching an entity builds it and
 * loads its children, methods, rules, views and forms. It then registers its namespace, discards
 * the lookup and applies the namespace's default part. Entities can be found by indexer name, by
 * proxy type name, or by an IsOuter match.
 */
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
namespace GalreTo.Model
{
    [Editor(typeof(ReadOnlyCollectionEditor), typeof(UITypeEditor))]
    [TypeConverter(typeof(CollectionTypeConverter))]
    public sealed class EntityCollection : ChildNodeCollection<Entity>
    {
        /// <summary>
        /// Proxy-name cache, keyed case-insensitively under the current culture; null means it is
        /// rebuilt on the next GetByProxy call.
        /// </summary>
        private Dictionary<string, Entity> dictionary;

        internal EntityCollection(Node owner) : base(owner) { }

        /// <summary>
        /// The copy has no owner node, so its inserts and clears skip the project registries.
        /// </summary>
        protected override SortableBindingCollection<Entity, string> CloneEmptyCollection()
        {
            return new EntityCollection(null);
        }

        public Entity GetByProxy(string clrFullTypeName)
        {
            if (clrFullTypeName == null) {
                throw new ArgumentNullException("clrFullTypeName");
            }
            // Built from the current items on first use. If two proxy names differ only in case,
            // the later one in enumeration order overwrites the earlier.
            if (dictionary == null) {
                dictionary = new Dictionary<string, Entity>(StringComparer.CurrentCultureIgnoreCase);
                foreach(Entity item in this) {
                    dictionary[item.ProxyClrFullTypeName] = item;
                }
            }
            Entity e;
            if (dictionary.TryGetValue(clrFullTypeName, out e)) {
                return e;
            }
            return null;
        }

        /// <summary>
        /// Tries the indexer first, then a case-insensitive scan under the current culture. For
        /// example, "customer" still finds an entity named "Customer". Returns null when neither
        /// matches.
        /// </summary>
        public Entity Find(string name)
        {
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            Entity foundItem = this[name];
            if (foundItem != null) {
                return foundItem;
            }
            foreach(Entity item in this) {
                if (string.Compare(item.Name, name, true, CultureInfo.CurrentCulture) == 0) {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first entity in collection order whose IsOuter accepts the name, or null if
        /// none does.
        /// </summary>
        public Entity FindOuter(string clrFullTypeName)
        {
            if (clrFullTypeName == null) {
                throw new ArgumentNullException("clrFullTypeName");
            }
            foreach (Entity item in this) {
                if (item.IsOuter(clrFullTypeName)) {
                    return item;
                }
            }
            return null;
        }

        protected override void InsertItem(int index, Entity item)
        {
            // Updates the cache only if it already exists; otherwise it is left to be built on
            // demand.
            if (dictionary != null) {
                dictionary[item.ProxyClrFullTypeName] = item;
            }
            base.InsertItem (index, item);
            Project project = this.Parent as Project;
            if (project != null) {
                // The Set is added to Sets before the entity reaches Types, and the Set goes into
                // Types right after its entity.
                if (item.Set != null) {
                    project.Sets.InternalAdd(item.Set);
                }
                project.Types.AddSilently(item);
                if (item.Set != null) {
                    project.Types.AddSilently(item.Set);
                }
            }
        }

        protected override void AttachingToCollection(Entity entity)
        {
            // Construction and loading run before the base attach. The default part is applied
            // afterwards, once the entity's namespace is registered.
            AttachToCollection(entity);
            base.AttachingToCollection(entity);
            SetDefaultPart(entity);
        }

        internal void AttachToCollection(Entity entity)
        {
            entity.Construct();
            entity.LoadChildNodes();
            entity.LoadMethodsRulesViewsForms();
            entity.Project.SetNodeNamespace(entity, entity.Namespace, entity.Name);
            // Dropping the cache forces the next proxy lookup to rescan every item.
            this.dictionary = null;
        }

        internal void SetDefaultPart(Entity entity)
        {
            Namespace ns = entity.GetNamespace();
            if (ns != null) {
                // The entity's Part changes only when its namespace exists and defines a default
                // part.
                if (ns.DefaultPart != null) {
                    entity.Part = ns.DefaultPart;
                }
            }
        }

        protected override void DetachingFromCollection(Entity item)
        {
            this.dictionary = null;
            base.DetachingFromCollection(item);
        }

        protected override void ClearItems()
        {
            Project project = this.Parent as Project;
            if (project != null) {
                // Registry cleanup walks the items before base.ClearItems empties the list.
                foreach (Entity item in this) {
                    if (item.Set != null) {
                        project.Sets.InternalRemove(item.Set);
                    }
                    project.Types.RemoveSilently(item);
                    if (item.Set != null) {
                        project.Types.RemoveSilently(item.Set);
                    }
                }
            }
            if (dictionary != null) {
                dictionary.Clear();
            }
            base.ClearItems();
        }

        public override void Remove(Entity item)
        {
            // The namespace is unregistered first, and every descendant loses its base entity and
            // rebuilds its inheritance.
            item.Project.RemoveNodeNamespace(item, item.Namespace);
            if (item.Descendants != null) {
                foreach(Entity child in item.Descendants) {
                    child.BaseEntity = null;
                    child.PartialInitializeInheritance();
                }
            }
            Project project = this.Parent as Project;
            if (project != null) {
                if (item.Set != null) {
                    project.Sets.InternalRemove(item.Set);
                }
                project.Types.RemoveSilently(item);
                if (item.Set != null) {
                    project.Types.RemoveSilently(item.Set);
                }
                // Each directory role, user or user-role setting that points at the removed entity
                // is reset to null.
                if (project.DirectoryRole != null && project.DirectoryRole.Entity == item) {
                    project.SetDirectoryRole(null);
                }
                if (project.DirectoryUser != null && project.DirectoryUser.Entity == item) {
                    project.SetDirectoryUser(null, false);
                }
                if (project.DirectoryUserRole != null && project.DirectoryUserRole.Entity == item) {
                    project.SetDirectoryUserRole(null);
                }
            }
            base.Remove (item);
            // The cache entry is removed after the base removal, using the entity's proxy name.
            if (dictionary != null) {
                dictionary.Remove(item.ProxyClrFullTypeName);
            }
        }
    }
}
