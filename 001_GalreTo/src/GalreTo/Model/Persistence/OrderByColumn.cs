/*
 * Describes one column in an ORDER BY list and builds the selector text used to refer to a column.
 * An instance either wraps a TableRefColumn directly or, when built from a bare name, wraps a new
 * Column carrying only that name. Each constructor sets the column reference and the direction
 * once; neither can be changed afterwards. The static GetSelector overloads all end in the
 * two-string overload, or, for a column with no table, in a name-only form, so every path shares
 * the same outer pieces from Handler.
 */
namespace GalreTo.Model.Persistence
{
	using System;
	using System.Reflection;
	using GalreTo.Runtime;
	using GalreTo.Runtime.Utilities;
	using GalreTo.Model.Design;
	using System.Diagnostics;
	using System.ComponentModel;
	using GalreTo.Model.Common.Design;
	using GalreTo.Model.Common.Naming;
	using SytaRa.License;
	
	/// <summary>
	/// Summary description for OrderByColumn.
	/// </summary>
	[TypeConverter(typeof(ModelTypeConverter))]
	[ModelPropertyTab]
	[DebuggerDisplay("{Name}")]
	public sealed class OrderByColumn : IKeyable<TableRefColumn>, IFormattable
	{
		///<summary>
		///Column name.
		///</summary>
		private string name;
		///<summary>
		///Column table.
		///</summary>
		private TableRefColumn refColumn;
		///<summary>
		///Indicates if order by is a snippet.
		///</summary>
		private bool isSnippet;

		private OrderByDirection direction;

		/// <summary>
		/// Maps the flag to a direction: true gives Ascending, false gives Descending.
		/// </summary>
		internal OrderByColumn(TableRefColumn refColumn, bool isAscending) : this(refColumn, isAscending ? OrderByDirection.Ascending : OrderByDirection.Descending)
		{
		}

		public OrderByColumn(TableRefColumn refColumn) : this(refColumn, OrderByDirection.Ascending)
		{
		}

		/// <summary>
		/// The name field stays null here, so Name falls back to the referenced column's name.
		/// </summary>
		public OrderByColumn(TableRefColumn refColumn, OrderByDirection direction)
		{
			if (refColumn == null)
			{
				throw new ArgumentNullException("refColumn");
			}

			this.RefColumn = refColumn;
			this.Direction = direction;
		}

		internal OrderByColumn(string name, bool isAscending) : this(name, isAscending ? OrderByDirection.Ascending : OrderByDirection.Descending)
		{
		}

		public OrderByColumn(string name) : this(name, OrderByDirection.Ascending)
		{
		}

		/// <summary>
		/// The name is stored both on the new Column and in the name field, so Name returns it even
		/// without the fallback.
		/// </summary>
		public OrderByColumn(string name, OrderByDirection direction) 
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			var c = new Column();
			c.Name = name;
			this.RefColumn = new TableRefColumn(c);
			this.name = name;
			this.Direction = direction;
		}

		/// <summary>
		/// Takes the entity from the typed object itself and defers to the entity overload.
		/// </summary>
		public static string GetSelector(ITypedObject typedObject)
		{
			if (typedObject == null)
			{
				throw new ArgumentNullException("typedObject");
			}

			return GetSelector(typedObject.Entity, typedObject);
		}

		public static string GetSelector(Entity entity, ITypedObject typedObject)
		{
			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}

			if (typedObject == null)
			{
				throw new ArgumentNullException("typedObject");
			}

			// The explicit cast throws InvalidCastException if the typed object does not also
			// implement INamedObject.
			return GetSelector(entity, ((INamedObject)typedObject).Name);
		}

		public static string GetSelector(Entity entity, string columnName)
		{
			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}

			if (columnName == null)
			{
				throw new ArgumentNullException("columnName");
			}

			// An entity without a Table uses its PersistenceName as the table part instead.
			return GetSelector((entity.Table == null) ? entity.PersistenceName : entity.Table.Name, columnName);
		}

		public static string GetSelector(OrderByColumn column)
		{
			if (column == null)
			{
				throw new ArgumentNullException("unknown");
			}

			// Only a column without a reference or without any table gets the name-only selector.
			if (column.RefColumn == null || (column.RefColumn.TableRef == null && column.RefColumn.Column.Table == null))
			{
				// Uses the same outer lookups, 2347 and 626, as the two-part form, but leaves out
				// the table name and the middle separator.
				return Handler.GetValue<string>(2347, Assembly.GetExecutingAssembly()) + column.Name + Handler.GetValue<string>(626, Assembly.GetExecutingAssembly());
			}
			else if (column.RefColumn.TableRef == null)
			{
				// Reached only when TableRef is null, so the column's own table supplies the name.
				return GetSelector(column.RefColumn.Column.Table.Name, column.RefColumn.Column.Name);
			}

			// When a TableRef exists, its table's name wins over the column's own table.
			return GetSelector(column.RefColumn.TableRef.Table.Name, column.RefColumn.Column.Name);
		}

		public static string GetSelector(string tableName, string columnName)
		{
			if (tableName == null)
			{
				throw new ArgumentNullException("tableName");
			}

			if (columnName == null)
			{
				throw new ArgumentNullException("columnName");
			}

			// Joins tableName and columnName in that order, with lookup 452 between them and
			// lookups 2347 and 626 around them.
			return Handler.GetValue<string>(2347, Assembly.GetExecutingAssembly()) + tableName + Handler.GetValue<string>(452, Assembly.GetExecutingAssembly()) + columnName + Handler.GetValue<string>(626, Assembly.GetExecutingAssembly());
		}

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		[DisplayName("Name"), Category("Persistence"), ModelLevel(ModelLevel.Required)]
		public string Name 
		{
			get 
			{
				// A null name field falls back to the referenced column's name, so setting Name to
				// null restores that fallback.
				if (this.name == null)
					return this.RefColumn.Column.Name;

				return this.name;
			}
			set 
			{
				this.name = value;
			}
		}

		/// <summary>
		/// Gets or sets the reference column.
		/// </summary>
		/// <value>The reference column.</value>
		[DisplayName("Referenced Column"), Category("Persistence"), ModelLevel(ModelLevel.Required)]
		public TableRefColumn RefColumn
		{
			get
			{
				return this.refColumn;
			}
			private set
			{
				this.refColumn = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is snippet.
		/// </summary>
		/// <value><c>true</c> if this instance is snippet; otherwise, <c>false</c>.</value>
		[DisplayName("Is Snippet"), Category("Persistence"), ModelLevel(ModelLevel.Required)]
		public bool IsSnippet
		{
			get
			{
				return this.isSnippet;
			}
			internal set
			{
				this.isSnippet = value;
			}
		}

		[DisplayName("Direction"), Category("Persistence"), ModelLevel(ModelLevel.Required)]
		public OrderByDirection Direction
		{
			get
			{
				return this.direction;
			}

			private set
			{
				this.direction = value;
			}
		}

		#region IKeyable<TableRefColumn> Membres

		/// <summary>
		/// The key is the referenced column, which only the constructors set, so the key never
		/// changes.
		/// </summary>
		TableRefColumn IKeyable<TableRefColumn>.Key
		{
			get
			{
				return this.RefColumn;
			}
		}

		event EventHandler<KeyChangedEventArgs<TableRefColumn>> IKeyable<TableRefColumn>.KeyChanged
		{
			// Subscriptions are ignored, so no key-change notice is ever raised.
			add { }
			remove { }
		}
		#endregion

		public override string ToString()
		{
			// Reads the name field, not the Name property, so an instance built from a
			// TableRefColumn adds an empty string in that spot.
			return Handler.GetValue<string>(1594, Assembly.GetExecutingAssembly()) + this.name + Handler.GetValue<string>(2967, Assembly.GetExecutingAssembly()) + this.Direction + Handler.GetValue<string>(2896, Assembly.GetExecutingAssembly()) + this.RefColumn + Handler.GetValue<string>(3114, Assembly.GetExecutingAssembly());
		}

		#region IFormattable Membres

		public string ToString(string format, IFormatProvider formatProvider)
		{
			// An empty or null format gives object.ToString, which is the type name, not the
			// override above.
			if (String.IsNullOrEmpty(format))
				return base.ToString();

			return ConvertUtilities.Format(this, format, formatProvider);
		}

		#endregion
	}
}
