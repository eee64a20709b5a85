/*
 * Holds a foreign key whose creation is deferred, in one of two forms: a Relation with its flags
 * and columns, or an existing Constraint whose copies must be spread to other tables. Create
 * chooses the form by whether Relation is set. With a relation, it makes the key on the relation's
 * entity table, and also a key to the root entity's table when the related entity is
 * project-derived. Otherwise it copies key-based foreign keys into a table that has no Entity, or
 * pushes the constraint down to every descendant entity's table. Copies are created at level + 1.
 */
using System;
using System.Collections.Generic;
using GalreTo.Model.Common;


namespace GalreTo.Model.Persistence
{
    [System.Diagnostics.DebuggerDisplay("{ForeignKey.DisplayName} Flags={Flags}")]
    internal class PendingForeignKey
    {
        private Relation _relation;

        private Constraint _foreignKey;

        private ColumnCollection _columns;

        private ForeignKeyFlags _flags;

        public Relation Relation
        {
            get
            {
                return _relation;
            }
            private set
            {
                _relation = value;
            }
        }

        public Constraint ForeignKey
        {
            get
            {
                return _foreignKey;
            }
            private set
            {
                _foreignKey = value;
            }
        }

        public ColumnCollection Columns
        {
            get
            {
                return _columns;
            }
            private set
            {
                _columns = value;
            }
        }

        public ForeignKeyFlags Flags
        {
            get
            {
                return _flags;
            }
            private set
            {
                _flags = value;
            }
        }

        public PendingForeignKey(Constraint foreignKey)
        {
            // Relation stays null in this form, so Create takes the constraint path.
            if (foreignKey == null)
            {
                throw new CodeFluentInternalException();
            }
            ForeignKey = foreignKey;
        }

        /// <summary>
        /// Create uses this form only when Relation is non-null.
        /// </summary>
        public PendingForeignKey(int level, ForeignKeyFlags flags, Relation relation, ColumnCollection columns)
        {
            Relation = relation;
            Flags = flags;
            Columns = columns;
        }

        /// <summary>
        /// Keeps the order of foreignKey.ReferencedColumns, taking for each one the first key
        /// column with an equivalent KeyProperty, so the nth collected column pairs with the nth
        /// referenced one. keyColumns must be non-empty because its first element supplies the
        /// table. The copy adds CreateWithNoCheck to the source flags and passes null instead of a
        /// pending list.
        /// </summary>
        private void CreateInheritedForeignKey(int level, Constraint foreignKey, TableColumnCollection keyColumns)
        {
            TableColumnCollection columns = new TableColumnCollection(keyColumns[0].Table);
            foreach (Column referencedColumn in foreignKey.ReferencedColumns)
            {
                foreach (Column column in keyColumns)
                {
                    if (Property.IsEquivalent(referencedColumn.KeyProperty, column.KeyProperty))
                    {
                        columns.Add(column);
                        break;
                    }
                }
            }
            // If no referenced column found a partner, an internal exception is thrown rather than
            // creating an empty key.
            if (columns.Count == 0)
            {
                throw new CodeFluentInternalException();
            }
            keyColumns[0].Table.CreateForeignKey(level, null, foreignKey.ForeignKeyFlags | ForeignKeyFlags.CreateWithNoCheck, foreignKey.Relation, foreignKey.Relation, foreignKey.ReferencedTable, columns, foreignKey.ReferencedColumns);
        }

        public void Create(Database database, int level, List<PendingForeignKey> pending)
        {
            if (Relation != null)
            {
                // Skips silently while either side has no entity or no table.
                if (Relation.Entity == null || Relation.RelatedEntity == null)
                {
                    return;
                }
                if (Relation.Entity.Table == null || Relation.RelatedEntity.Table == null)
                {
                    return;
                }
                // References the related table's primary key columns.
                Relation.Entity.Table.CreateForeignKey(level, pending, Flags, Relation, Relation, Relation.RelatedEntity.Table, Columns, Relation.RelatedEntity.Table.PrimaryKey.Columns);
                // A project-derived related entity also gets a key to its root entity's table,
                // reusing the same Columns and the Inherit flag.
                if (Relation.RelatedEntity.IsProjectDerived)
                {
                    Relation.Entity.Table.CreateForeignKey(level, pending, ForeignKeyFlags.Inherit, Relation, Relation, Relation.RelatedEntity.RootEntity.Table, Columns, Relation.RelatedEntity.RootEntity.Table.PrimaryKey.Columns);
                }
                return;
            }
            // The constraint's table has no Entity of its own. Key-based foreign keys from the
            // entity side and its ascendants are copied onto RelationKeyColumns, and those from
            // the related side and its ascendants onto RelationRelatedKeyColumns. Only constraints
            // with no Relation, or whose relation property is a key, are copied.
            if (ForeignKey.Table.Entity == null)
            {
                foreach (Constraint entityForeignKey in ForeignKey.Relation.Entity.Table.ForeignKeys)
                {
                    if (entityForeignKey.Relation == null || entityForeignKey.Relation.Property.IsKey)
                    {
                        CreateInheritedForeignKey(level + 1, entityForeignKey, ForeignKey.Table.RelationKeyColumns);
                    }
                }
                foreach (Constraint relatedForeignKey in ForeignKey.Relation.RelatedEntity.Table.ForeignKeys)
                {
                    if (relatedForeignKey.Relation == null || relatedForeignKey.Relation.Property.IsKey)
                    {
                        CreateInheritedForeignKey(level + 1, relatedForeignKey, ForeignKey.Table.RelationRelatedKeyColumns);
                    }
                }
                foreach (Entity ascendant in ForeignKey.Relation.Entity.Ascendants)
                {
                    foreach (Constraint ascendantForeignKey in ascendant.Table.ForeignKeys)
                    {
                        if (ascendantForeignKey.Relation == null || ascendantForeignKey.Relation.Property.IsKey)
                        {
                            CreateInheritedForeignKey(level + 1, ascendantForeignKey, ForeignKey.Table.RelationKeyColumns);
                        }
                    }
                }
                foreach (Entity relatedAscendant in ForeignKey.Relation.RelatedEntity.Ascendants)
                {
                    foreach (Constraint relatedAscendantForeignKey in relatedAscendant.Table.ForeignKeys)
                    {
                        if (relatedAscendantForeignKey.Relation == null || relatedAscendantForeignKey.Relation.Property.IsKey)
                        {
                            CreateInheritedForeignKey(level + 1, relatedAscendantForeignKey, ForeignKey.Table.RelationRelatedKeyColumns);
                        }
                    }
                }
                return;
            }
            // A foreign key built from a non-key relation is not spread to descendants.
            if (ForeignKey.Relation != null && !ForeignKey.Relation.Property.IsKey)
            {
                return;
            }
            // Each descendant gets its own copy, whose columns follow the order of that
            // descendant's primary key.
            foreach (Entity descendant in ForeignKey.Table.Entity.AllDescendants)
            {
                ColumnCollection columns = new ColumnCollection(null);
                foreach (Column keyColumn in descendant.Table.PrimaryKey.Columns)
                {
                    foreach (Column column in ForeignKey.Columns)
                    {
                        // && binds tighter than ||, so this matches a key column whose RootColumn
                        // is the foreign key column itself, or shares its non-null root. The null
                        // check stops two columns with no root from counting as a match.
                        if (keyColumn.RootColumn == column || keyColumn.RootColumn == column.RootColumn && keyColumn.RootColumn != null)
                        {
                            columns.Add(keyColumn);
                            break;
                        }
                    }
                }
                // A descendant whose primary key shares no root with the foreign key columns
                // throws.
                if (columns.Count == 0)
                {
                    throw new CodeFluentInternalException();
                }
                descendant.Table.CreateForeignKey(level + 1, pending, ForeignKey.ForeignKeyFlags, ForeignKey.Relation, ForeignKey.Relation, ForeignKey.ReferencedTable, columns, ForeignKey.ReferencedColumns);
            }
        }
    }
}
