using System;
using System.Diagnostics;
using System.Collections.Generic;
using GalreTo.Model.Common;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Design;

namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Provides a collection of <see cref="Table"/>s.
    /// </summary>
    [DebuggerDisplay("{ToString(\"Item[]\", null)}")]
    [System.ComponentModel.TypeConverter(typeof(CollectionTypeConverter))]
    public class TableCollection : SortableBindingCollection<Table, string>
    {
        /// <summary>
        /// The two maps give direct lookup by entity and by relation. They are kept in step with
        /// the list only through InsertItem and Remove, so any other way of changing the list
        /// leaves them stale.
        /// </summary>
        Database m_owner;
        Dictionary<Entity, Table> m_entityMap = new Dictionary<Entity, Table>();
        Dictionary<Relation, Table> m_relationMap = new Dictionary<Relation, Table>();
        internal TableCollection(Database owner)
        {
            this.m_owner = owner;
        }
        /// <summary>
        /// Clones the collection.
        /// </summary>
        /// <returns>A new empty collection.</returns>
        protected override SortableBindingCollection<Table, string> CloneEmptyCollection()
        {
            // Clones get no owning Database, so tables added to a clone keep whatever Database
            // they already had.
            return new TableCollection(null);
        }        
        /// <summary>
        /// Builds a comma-separated list of display names, for example "A,B,C". An empty collection
        /// yields null, not an empty string, because the separator is only added once the first
        /// name is set.
        /// </summary>
        internal string SelectTableNames()
        {
            string tableNames = null;
            foreach(Table table in this )
            {
                if (tableNames != null) tableNames += ",";
                tableNames += table.DisplayName;
            }
            return tableNames;
        }
        /// <summary>
        /// Inserts an element into the <see cref="SortableBindingCollection{T}"/> at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index at which <paramref name="table"/> should be inserted.</param>
        /// <param name="table">The <see cref="Table"/> to insert.</param>
        protected override void InsertItem(int index, Table table)
        {
            // Entity and Relation are read once, at insertion. Changing them on a table already in
            // the collection does not update the maps.
            base.InsertItem(index, table);
            if (table.Entity != null)
            {
                // Indexer assignment rather than Add, so a second table for the same entity
                // replaces the first in the map instead of throwing.
                m_entityMap[table.Entity] = table;
            }
            if (table.Relation != null)
            {
                m_relationMap[table.Relation] = table;
            }
            // Only tables with no database are adopted. Assigning Name to itself afterwards lets
            // the table react to its new database or collection.
            if (null != this.m_owner && null == table.Database)
                table.Database = this.m_owner;
            // sync name
            table.Name = table.Name;
        }
        /// <summary>
        /// Removes the specified element from the <see cref="SortableBindingCollection{T}"/>.
        /// </summary>
        public override void Remove(Table table)
        {
            // Map entries are removed by the table's current Entity and Relation, which must still
            // match what they were when it was inserted.
            base.Remove(table);
            Table mapped;
            if (table.Entity != null && m_entityMap.TryGetValue(table.Entity, out mapped) && mapped == table)
            {
                m_entityMap.Remove(table.Entity);
                foreach (Table other in this)
                    if (Equals(other.Entity, table.Entity)) m_entityMap[table.Entity] = other;
            }
            if (table.Relation != null && m_relationMap.TryGetValue(table.Relation, out mapped) && mapped == table)
            {
                m_relationMap.Remove(table.Relation);
                foreach (Table other in this)
                    if (Equals(other.Relation, table.Relation)) m_relationMap[table.Relation] = other;
            }
            // Detaches the table only when this collection has an owner, mirroring the adoption
            // done in InsertItem.
            if (null != this.m_owner)
                table.Database = null;
        }
        /// <summary>
        /// Find a table by its name.
        /// </summary>
        /// <param name="name">The name of the table to find (case insensitive).</param>
        /// <returns>The <see cref="Table"/> with the specified name if found, otherwise <c>null</c>.</returns>
        public Table Find(string name)
        {
            // Tries the exact name first, then, for a qualified name such as "dbo.Customer", the
            // part after the first dot ("Customer"). A name with no dot that is not found returns
            // null.
            if (name == null) throw new ArgumentNullException("name");
            Table table = this[name];
            if (table != null) return table;
            int pos = name.IndexOf('.');
            if (pos < 0) return null;
            return this[name.Substring(pos + 1)];
        }
        /// <summary>
        /// Finds a <see cref="Table"/> by its corresponding <see cref="Entity"/>.
        /// </summary>
        /// <param name="entity">The <see cref="Entity"/> used to find the <see cref="Table"/>.</param>
        /// <returns>A <see cref="Table"/> matching the <see cref="Entity"/> if found, <c>null</c> otherwise.</returns>
        public Table this[Entity entity]
        {
            get
            {
                if (entity == null) throw new ArgumentNullException("entity");
                Table table;
                // An entity that has no table returns null rather than throwing. Only a null
                // argument throws.
                if (!m_entityMap.TryGetValue(entity, out table))
                {
                    return null;
                }
                return table;
            }
        }
        /// <summary>
        /// Finds a <see cref="Table"/> by its corresponding <see cref="Relation"/>.
        /// </summary>
        /// <param name="relation">The <see cref="Relation"/> used to find the <see cref="Table"/>.</param>
        /// <returns>A <see cref="Table"/> matching the <see cref="Relation"/> if found, <c>null</c> otherwise.</returns>
        public Table this[Relation relation]
        {
            get
            {
                if (relation == null) throw new ArgumentNullException("relation");
                Table table;
                if (!m_relationMap.TryGetValue(relation, out table))
                {
                    return null;
                }
                return table;
            }
        }
    }
}
