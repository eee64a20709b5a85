using System;
using System.Data;
using GalreTo.Runtime.Database.Utilities;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Database.Management.Oracle
{
	/// <summary>
	/// Represents a data table.
	/// </summary>
	public class Table : GalreTo.Runtime.Database.Management.Table
	{
		/// <summary>
		/// Initializes a new <see cref="Table"/> instance.
		/// </summary>
		/// <param name="database">Table owning database.</param>
		public Table(Database database)
			: this(database, null)
		{
		}

		/// <summary>
		/// Initializes a new <see cref="Table"/> instance.
		/// </summary>
		/// <param name="database">Table owning database.</param>
		/// <param name="row">The row containing information about the table.</param>
		public Table(Database database, DataRow row)
			: base(database)
		{
			if (row != null)
			{
				this.Name = (string)row["TABLE_NAME"];
				// OWNER may be DBNull, so it is converted rather than cast, leaving the schema
				// null.
				this.Schema = (string)ConvertUtilities.ChangeType(row["OWNER"], typeof(string));
				this.TableType = GetTableType(row["Type"]);
			}
		}

		/// <summary>
		/// Gets the owning database.
		/// </summary>
		public new Database Parent
		{
			get
			{
				return (Database)base.Parent;
			}
		}

		/// <summary>
		/// Returns the restriction used to retreive table columns.
		/// </summary>
		/// <returns>The table columns restriction.</returns>
		protected override string[] GetColumnsRestriction()
		{
			// The restriction order is owner, table name, then column name; a null column name
			// matches all columns.
			return new string[] { this.Schema, this.Name, null };
		}

		/// <summary>
		/// Returns the table type.
		/// </summary>
		/// <param name="tableType">A value used to get the <see cref="TableType"/>.</param>
		/// <returns>A value indicating the <see cref="TableType"/>.</returns>
		protected override TableType GetTableType(object tableType)
		{
			var stringType = tableType as string;
			// A missing type value counts as a user table, and an unknown string gives
			// Unspecified.
			if (stringType == null)
			{
				return TableType.Table;
			}

			if (string.Compare(stringType, "user", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return TableType.Table;
			}
			if (string.Compare(stringType, "system", StringComparison.OrdinalIgnoreCase) == 0)
			{
				return TableType.SystemTable;
			}
			return TableType.Unspecified;
		}

		/// <summary>
		/// Returns a new key instance initialized with a specified row.
		/// </summary>
		/// <param name="row">The row used to construct the key.</param>
		/// <returns>The result key.</returns>
		protected override GalreTo.Runtime.Database.Management.Key NewKey(DataRow row)
		{
			return new Key(this, row);
		}

		/// <summary>
		/// Returns the restriction used to retreive table keys.
		/// </summary>
		/// <returns>The table keys restriction.</returns>
		protected override string[] GetKeysRestriction()
		{
			return new string[] { this.Schema, this.Name, null };
		}

		/// <summary>
		/// Returns a new column instance initialized with a specified row.
		/// </summary>
		/// <param name="row">The row used to construct the column.</param>
		/// <param name="index">A zero based index value indicating the column ordinal.</param>
		/// <returns>The result column.</returns>
		protected override GalreTo.Runtime.Database.Management.Column NewColumn(DataRow row, int index)
		{
			return new Column(this, row, index);
		}

		/// <summary>
		/// Gets the token used to limit (top) a select statement.
		/// If the engine do not support topping, <see langword="null"/> should be returned.
		/// </summary>
		/// <returns>The token used to limit (top) a select statement.</returns>
		protected override string GetTopClause()
		{
			// {2} is the quoted table name and {0} is the row limit; rownum stands in for TOP.
			return "select * from \"{2}\" where rownum <= {0}";
		}

		/// <summary>
		/// Gets the token used to limit (top) a select statement excluding blobs.
		/// If the engine do not support topping, <see langword="null"/> should be returned.
		/// </summary>
		/// <returns>The token used to limit (top) a select statement.</returns>
		protected override string GetTopClauseWithoutBlobs()
		{
			return "select " + this.GetColumnsListWithoutBlobs() + " from \"{2}\" where rownum <= {0}";
		}

		/// <summary>
		/// Returns all keys within the table.
		/// </summary>
		/// <returns>The keys collection.</returns>
		protected override NamedCollection<GalreTo.Runtime.Database.Management.Key> GetKeys()
		{
			var keys = new NamedCollection<GalreTo.Runtime.Database.Management.Key>(this);

			// PrimaryKeys
			var keysSchema = this.Parent.GetSchema("PrimaryKeys", this.GetKeysRestriction());

			foreach (DataRow row in keysSchema.Rows)
			{
				var key = this.NewKey(row);

				if (this.MustInclude(key))
				{
					// Primary key rows with a repeated constraint name add a column to the
					// existing key instead of making a duplicate.
					if (keys.Contains(key.Name))
					{
						keys[key.Name].AddColumn(row);
					}
					else
					{
						keys.Add(key);
					}
					// The flag is set on the new instance, so for a repeated row the stored key is
					// not changed by it.
					key.IsPrimary = true;
				}
			}

			// Indexes
			keysSchema = this.Parent.GetSchema("Indexes", new string[] { null, null, this.Schema, this.Name });

			Key k;
			foreach (DataRow row in keysSchema.Rows)
			{
				k = new Key(this);
				k.Name = (string)row["INDEX_NAME"];

				var uniqueness = row["UNIQUENESS"] as string;

				if (uniqueness != null && uniqueness.StartsWith("unique", StringComparison.OrdinalIgnoreCase))
				{
					k.IsUnique = true;
				}

				// Indexes that share a name with a primary key extend it; other non-unique indexes
				// are skipped.
				if (keys.Contains(k.Name))
				{
					keys[k.Name].AddColumn(row);
				}
				else if (k.IsUnique)
				{
					keys.Add(k);
				}
			}

			// IndexColumns
			keysSchema = this.Parent.GetSchema("IndexColumns", new string[] { null, null, this.Schema, this.Name, null });

			// A column is added only for indexes that were kept above.
			foreach (DataRow row in keysSchema.Rows)
			{
				k = new Key(this);
				k.Name = (string)row["INDEX_NAME"];

				if (keys.Contains(k.Name))
				{
					keys[k.Name].AddColumn(row);
				}
			}

			// ForeignKeys

			keysSchema = this.Parent.GetSchema("ForeignKeys", this.GetKeysRestriction());

			foreach (DataRow row in keysSchema.Rows)
			{
				k = new Key(this);
				k.Name = (string)row["FOREIGN_KEY_CONSTRAINT_NAME"];
				k.IsForeign = true;

				if (keysSchema.Columns["DELETE_RULE"] != null)
				{
					var dr = row["DELETE_RULE"] as string;
					k.CascadeDelete = string.Compare(dr, "CASCADE", StringComparison.OrdinalIgnoreCase) == 0;
				}

				var foreignKeyOwner = (string)row["PRIMARY_KEY_OWNER"];
				var primaryKeyTableName = (string)row["PRIMARY_KEY_TABLE_NAME"];
				// The referenced table is looked up under the bracketed name "[OWNER].[TABLE]", or
				// "[TABLE]" when there is no owner.
				primaryKeyTableName = "[" + primaryKeyTableName + "]";
				if (!String.IsNullOrEmpty(foreignKeyOwner))
				{
					primaryKeyTableName = "[" + foreignKeyOwner + "]." + primaryKeyTableName;
				}
				k.ReferencedTable = this.Parent.Tables[primaryKeyTableName];

				keys.Add(k);
			}

			keysSchema = this.Parent.GetSchema("ForeignKeyColumns", this.GetKeysRestriction());

			foreach (DataRow row in keysSchema.Rows)
			{
				var keyName = (string)row["CONSTRAINT_NAME"];
				var columnName = (string)row["COLUMN_NAME"];

				// This throws if a foreign key column row names a constraint that was not added
				// above.
				keys[keyName].Columns.Add(this.Columns[columnName]);
			}

			return keys;
		}
	}
}
