/*
 * Holds the ORDER BY columns of one select statement, keyed by their referenced column, and clears
 * that statement's DisplayName to null whenever the list changes.
 */
namespace GalreTo.Model.Persistence
{
	using GalreTo.Runtime.Utilities;
	using GalreTo.Runtime.Design;
	using System.ComponentModel;
	using System.Diagnostics;
	
	/// <summary>
	/// Represents an order by list.
	/// </summary>
	[DebuggerDisplay("{ToString(\"Item[]\", null)}")]
	[TypeConverter(typeof(CollectionTypeConverter))]
	public class OrderByColumnCollection : SortableBindingCollection<OrderByColumn, TableRefColumn>
	{
		/// <summary>
		/// Null for collections made by CloneEmptyCollection, so changes to such a copy touch no
		/// statement.
		/// </summary>
		private readonly ProcedureSelectStatement statement;

		internal OrderByColumnCollection(ProcedureSelectStatement statement)
		{
			this.statement = statement;
		}

		protected override SortableBindingCollection<OrderByColumn, TableRefColumn> CloneEmptyCollection()
		{
			return new OrderByColumnCollection(null);
		}

		protected override void OnListChanged(ListChangedEventArgs e)
		{
			// The base event is raised first, and the statement's DisplayName is cleared after it.
			base.OnListChanged(e);

			if (this.statement != null)
			{
				this.statement.DisplayName = null;
			}
		}
	}
}
