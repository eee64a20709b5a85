/*
 * Keeps the columns of a constraint, or of a view when no constraint is given, in a sortable bound
 * list. Adding a column to a primary-key constraint marks that column as a primary key. Adding a
 * column that has no table to any constraint reports an error through the project, found from the
 * constraint's table database or else its relation entity.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using GalreTo.Model.Common;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Persistence
{
	/// <summary>
	/// A list of  <see cref="Column"/>.
	/// </summary>
	[TypeConverter(typeof(GalreTo.Runtime.Design.CollectionTypeConverter))]
	[DebuggerDisplay("{ToString(\"Item[]\", null)}")]
	public class ColumnCollection : SortableBindingList<Column>
	{
		/// <summary>
		/// Null for view columns, which skips both checks in InsertItem.
		/// </summary>
		private readonly Constraint _constraint;

		#region Constructors

		internal ColumnCollection(Constraint constraint)
		{
			this._constraint = constraint;
		}

		/// <summary>
		/// Initializes a collection that belongs to no constraint (the columns of a view).
		/// </summary>
		internal ColumnCollection()
			: this(null)
		{
		}

		#endregion

		internal void CopyTo(ColumnCollection destination)
		{
			// Each add runs the destination's InsertItem, so its constraint's rules apply; columns
			// already in the destination are kept.
			foreach (Column column in this)
			{
				destination.Add(column);
			}
		}

		protected override void InsertItem(int index, Column column)
		{
			base.InsertItem(index, column);

			// The base insert has already run, so the column is in the list before either check.
			if (this._constraint != null && this._constraint.ConstraintType == ConstraintType.PrimaryKey)
			{
				column.IsPrimaryKey = true;
			}

			if (this._constraint != null && column.Table == null)
			{
				Project project = null;

				if (this._constraint.Table != null && this._constraint.Table.Database != null)
					project = this._constraint.Table.Database.Project;

				// Falls back to the relation's entity only when no project came from the table's
				// database.
				if (project == null && this._constraint.Relation != null && this._constraint.Relation.Entity != null)
					project = this._constraint.Relation.Entity.Project;

				Project.Throw(project, new CodeFluentException(this._constraint, Strings.GetString("PersistenceProviderConstraintColumnMustBelongToTable", column.Name)));
			}
		}
	}
}
