using System;
using System.Collections.ObjectModel;
using GalreTo.Runtime;
using System.ComponentModel;
using System.Diagnostics;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;

namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// A collection of <see cref="Constraint"/>.
    /// </summary>
    [TypeConverter(typeof(CollectionTypeConverter))]
    [DebuggerDisplay("{ToString(\"Item[]\", null)}")]
    public sealed class ConstraintCollection : SortableBindingCollection<Constraint, string>
	{
		#region Fields
        /// <summary>
        /// When false, InsertItem skips the column-count checks, so result sets built by
        /// SearchConstraints can hold any constraint.
        /// </summary>
        private readonly bool bSequential;
        /// <summary>
        /// Null for the database-wide list and for search results. In that case inserting never
        /// sets Constraint.Table and never re-adds to Database.Constraints, and removing never
        /// clears Table.
        /// </summary>
        private readonly Table owner;
		#endregion
        
        #region Constructors
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ConstraintCollection"/> class that is empty.
		/// </summary>
        /// <param name="owner">The table owner of the constraints of this collection.</param>
        internal ConstraintCollection(Table owner) :
            this(owner, true)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ConstraintCollection"/> class that is empty.
		/// </summary>
        /// <param name="owner">The table owner of the constraints of this collection.</param>
        /// <param name="bSequential">Indicates that we should check constraints integration.</param>
        internal ConstraintCollection(Table owner, bool bSequential) :
            base()
		{
            // A null owner is allowed. Every owner-dependent step in InsertItem and Remove checks
            // it first.
            this.owner = owner;
            this.bSequential = bSequential;
		}
        #endregion

        #region Methods (protected virtual)

        /// <summary>
        /// The clone gets no owner, so constraints placed in it keep their Table and are not added
        /// to the database list again. It keeps the validation setting.
        /// </summary>
        protected override SortableBindingCollection<Constraint, string> CloneEmptyCollection()
        {
            return new ConstraintCollection(null, bSequential);
        }
        
        #endregion

        #region Methods (internal)

        internal void Update(int maximumTableNameLength, Project project)
        {
            string tableName = new string('#', maximumTableNameLength);

            foreach (Constraint constraint in this)
            {
                foreach (Column column in constraint.Columns)
                {
                }
            }
        }

        #endregion
        
        #region Methods (protected virtual)

        /// <summary>
        /// Inserts an element into the <see cref="ConstraintCollection"/> at the specified index.
        /// <paramref name="constraint"/> cannot be <c>null</c> (begin in <c>Nothing</c>).
        /// </summary>
        /// <param name="index">The index at which <paramref name="constraint"/> should be inserted.</param>
        /// <param name="constraint">The <see cref="Constraint"/> to insert.</param>
        /// <exception cref="ArgumentNullException"><c>constraint</c> is <c>null</c> (<c>Nothing</c> in Visual Basic).</exception>
        /// <exception cref="ArgumentOutOfRangeException"><c>index</c> is less than zero
        /// -or- index is greater than <see cref="Collection{T}.Count">Count</see>.</exception>
        /// <remarks>If a constraint has been added, this operation will also add the constraint to the database constraints </remarks>
        protected override void InsertItem(int index, Constraint constraint)
        {
            // The null check runs before validation because every later step reads members of the
            // constraint.
            if (constraint == null)
            {
                throw new ArgumentNullException("constraint");
            }

            // The only rules checked are: there is at least one column, and a foreign key has as
            // many columns as referenced columns. For example, 2 columns referencing 1 column is
            // rejected.
            if (bSequential)
            {
                int iError = 0;

                if (constraint.Columns.Count == 0)
                {
                    // column is null, this is not valid (forgive previous first constraint build behavior).
                    iError = 1;
                }

                if (constraint.ConstraintType == ConstraintType.ForeignKey)
                {
                    if (constraint.Columns.Count != constraint.ReferencedColumns.Count)
                    {
                        iError = 2;
                    }
                }

                // If both rules fail, iError holds 2. Only whether it is non-zero matters.
                if (iError > 0)
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();

                    sb.Append("Constraint '" + constraint.FullName + "' for the '" + (constraint.Table != null ? constraint.Table.Name : null) + "' table has " + constraint.Columns.Count + " columns and references the '" + (constraint.ReferencedTable != null ? constraint.ReferencedTable.Name : null) + "' table has " + constraint.ReferencedColumns.Count + " columns, it is invalid to add such a constraint");

                    if (constraint.Relation != null)
                    {
                        sb.Append(" (relation '" + constraint.Relation.DisplayName + "')");
                    }
                    foreach (Column column in constraint.Columns)
                    {
                        sb.Append(" '" + column.Name + "'");
                    }
                    foreach (Column column in constraint.ReferencedColumns)
                    {
                        sb.Append(" ->  '" + column.Name + "'");
                    }
                    // The project is looked up through Table and Database, with a null check at
                    // each step, so Project.Throw gets null when the constraint is not yet
                    // attached.
                    Project project = null;
                    if (constraint.Table != null)
                    {
                        if (constraint.Table.Database != null)
                        {
                            project = constraint.Table.Database.Project;
                        }
                    }
                    Project.Throw(project, new CodeFluentException(constraint, Strings.GetString("ConstraintBug", sb.ToString())));
                    // If Project.Throw returns instead of throwing, the constraint is not inserted
                    // and none of the steps below run.
                    return;
                }
            }
            // The item goes into the list before Table is assigned. The steps below then see the
            // constraint as a member.
            base.InsertItem(index, constraint);
            if (owner != null)
            {
                // A constraint that already has a table keeps it and is not added to the database
                // list a second time. Only unattached constraints are adopted by this owner.
                if (constraint.Table == null)
                {
                    constraint.Table = owner;
                    // The database list is built with a null owner, so this Add does not come back
                    // into this branch.
                    owner.Database.Constraints.Add(constraint);
                }
            }

            if (constraint.ConstraintType == ConstraintType.ForeignKey)
            {
                if (owner != null)
                {
                    if (constraint.Table != null)
                    {
                        // Back-references are recorded only for tables that come from neither an
                        // entity nor a relation. Entity and relation tables do not go into
                        // ReferencingTables.
                        if (constraint.Table.Entity == null && constraint.Table.Relation == null)
                        {
                            if (constraint.ReferencedTable != null)
                            {
                                constraint.ReferencedTable.ReferencingTables.Add(constraint.Table);
                            }
                        }
                    }
                }
            }
        }


        #endregion

        /// <summary>
        /// Removes the first occurrence of a specific object from the <see cref="T:System.Collections.ObjectModel.Collection`1"></see>.
        /// </summary>
        /// <param name="constraint"></param>
        /// <exception cref="T:System.NotSupportedException">The <see cref="T:System.Collections.ObjectModel.Collection`1"></see> is read-only.</exception>
        public override void Remove(Constraint constraint)
        {
            // The item is removed from this list first. The cleanup below still reads
            // constraint.Table, so Table must only be cleared at the end.
            base.Remove(constraint);

            if (constraint.Table != null)
            {
                if (constraint.ConstraintType == ConstraintType.ForeignKey)
                {
                    if (owner != null)
                    {
                        // This mirrors the conditions in InsertItem, so only the back-references
                        // that insertion added are removed.
                        if (constraint.Table.Entity == null && constraint.Table.Relation == null)
                        {
                            if (constraint.ReferencedTable != null)
                            {
                                constraint.ReferencedTable.ReferencingTables.Remove(constraint.Table);
                            }
                        }
                    }
                }
                // The constraint is always dropped from the database-wide list when it has a
                // table, even if this collection has no owner.
                if (constraint.Table.Database.Constraints != this)
                {
                    constraint.Table.Database.Constraints.Remove(constraint);
                }
            }

            if (owner != null)
            {
                // Collections without an owner leave Table set. Removing a constraint from search
                // results or the database list therefore does not detach it from its table.
                constraint.Table = null;
            }
        }

        /// <summary>
        /// Returns the constraints whose relation is equivalent to the given one, judged by
        /// Relation.IsEquivalent. The result has no owner and no validation, so filling it changes
        /// no constraint. An empty result means no match.
        /// </summary>
        internal ConstraintCollection SearchConstraints(Relation relation)
        {
            if (relation == null)
            {
                throw new ArgumentNullException("relation");
            }

            // The result has no owner and does no validation, so adding existing constraints here
            // leaves their Table and the database list untouched.
            ConstraintCollection constraints = new ConstraintCollection(null, false);

            foreach (Constraint constraint in this)
            {
                if (relation.IsEquivalent(constraint.Relation))
                {
                    constraints.Add(constraint);
                }
            }
            return constraints;
        }
    }
}
