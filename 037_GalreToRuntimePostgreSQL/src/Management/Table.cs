/*
 * Represents one PostgreSQL table or view and reads its metadata with catalog queries run through
 * the owning Database. GetKeys builds the key list in four passes. It takes table constraints
 * (skipping CHECK), then index rows from the database's cache merged by name, then index-column
 * rows attached to keys of the same name. Last, it adds constraint columns from information_schema
 * that are missing. The other overrides give the base class PostgreSQL-specific pieces: type
 * mapping, column restrictions and LIMIT-based row queries.
 */
using System.Collections.Generic;
using System.Data;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Utilities;
using System;

namespace GalreTo.Runtime.PostgreSQL.Management
{
    public class Table : GalreTo.Runtime.Database.Management.Table
	{
		public Table(Database database)
            : this(database, null)
		{
		}

        public Table(Database database, DataRow row)
            : base(database, row)
        {
        }

        /// <summary>
        /// Gets a <see cref="Database"/> which owns this <see cref="Table"/>.
        /// </summary>
        /// <value>A <see cref="Database"/> which owns this <see cref="Table"/>, or <b>null</b> if this <see cref="Table"/> is not owned by a <see cref="Database"/>.</value>
        public new Database Parent
        {
            get
            {
                return (Database)base.Parent;
            }
        }

        /// <summary>
        /// Returns the tablespace that pg_tables lists for this schema and table, or null when no
        /// row matches.
        /// </summary>
        public virtual string GetTablespace()
        {
            var sql = "SELECT tablespace FROM pg_catalog.pg_tables WHERE schemaname = '" + Database.EscapeIdentifierSingle(this.Schema) + "' AND tablename = '" + Database.EscapeIdentifierSingle(this.Name) + "';";
            var list = this.Parent.ToList<string>(sql);
            if (list.Count > 0)
            {
                return list[0];
            }

            return null;
        }

        /// <summary>
        /// Finds views by text search of their definitions. A view in this table's schema matches
        /// when FROM is later followed by the quoted table name, and a view in any schema matches
        /// on the quoted "schema"."table" form. Each result comes back as "schema"."view".
        /// </summary>
        public virtual IList<string> GetRelatedViews()
        {
            var sql = "SELECT '\"' || schemaname || '\".\"' || viewname || '\"' FROM pg_views WHERE (schemaname = '" + Database.EscapeIdentifierSingle(this.Schema) + "' AND definition LIKE '%FROM%\"" + Database.EscapeIdentifierSingle(this.Name) + "\"%') OR definition LIKE '%FROM%\"" + Database.EscapeIdentifierSingle(this.Schema) + "\".\"" + Database.EscapeIdentifierSingle(this.Name) + "\"%';";
            return this.Parent.ToList<string>(sql);
        }

        /// <summary>
        /// A null type counts as a table; BASE TABLE and VIEW are matched without regard to case,
        /// and any other value maps to None.
        /// </summary>
        protected override TableType GetTableType(object tableType)
        {
            var type = tableType as string;
            if (type == null)
            {
                return TableType.Table;
            }
            else if (string.Compare(type, "base table", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return TableType.Table;
            }
            else if (string.Compare(type, "view", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return TableType.View;
            }
            else
            {
                return TableType.None;
            }
        }

        protected override GalreTo.Runtime.Database.Management.Key NewKey(DataRow row)
        {
            return new Key(this, row);
        }

        private DataTable GetTableConstraints()
        {
            var query = @"SELECT * FROM information_schema.table_constraints WHERE table_name='" + Database.EscapeIdentifierSingle(this.Name) + "' and table_schema='" + Database.EscapeIdentifierSingle(this.Schema) + "'";
            return this.Parent.ToDataTable(query);
        }

        /// <summary>
        /// Foreign keys read key_column_usage, which lists this table's own columns; other keys
        /// read constraint_column_usage, which for a foreign key would list the referenced table's
        /// columns instead.
        /// </summary>
        private IEnumerable<string> GetConstraintColumns(Key key)
        {
            string query;
            if (key.IsForeign)
            {
                query = "SELECT column_name FROM information_schema.key_column_usage WHERE constraint_schema='" + Database.EscapeIdentifierSingle(this.Schema) + "' AND constraint_name='" + Database.EscapeIdentifierSingle(key.Name) + "'";
            }
            else
            {
                query = "SELECT column_name FROM information_schema.constraint_column_usage WHERE constraint_schema='" + Database.EscapeIdentifierSingle(this.Schema) + "' AND constraint_name='" + Database.EscapeIdentifierSingle(key.Name) + "'";
            }

            return this.Parent.ToList<string>(query);
        }

        protected override NamedCollection<GalreTo.Runtime.Database.Management.Key> GetKeys()
		{
			var keys = new NamedCollection<GalreTo.Runtime.Database.Management.Key>(this);

			// Pass one: CHECK constraints are dropped before MustInclude sees them.
			foreach (DataRow row in this.GetTableConstraints().Rows)
			{
				var key = this.NewKey(row);
                if (((Key)key).IsCheck)
                {
                    continue;
                }

				if (this.MustInclude(key))
				{
					keys.Add((Key)key);
				}
			}

			// Pass two: an index that shares a constraint's name, such as the index behind a
			// primary key, adds its row to that key instead of becoming a second key.
			foreach (DataRow row in this.Parent.GetIndexes(this.Schema, this.Name))
			{
				var key = this.NewKey(row);
				if (this.MustInclude(key))
				{
					if (keys.Contains(key.Name))
					{
                        keys[key.Name].AddColumn(row);
					}
					else
					{
						keys.Add((Key)key);
					}
				}
			}

            // Pass three: each index-column row goes to the key whose name equals its index_name;
            // rows with no name or no matching key are skipped.
            foreach (DataRow row in this.Parent.GetIndexColumns(this.Schema, this.Name))
            {
                string indexName = row["index_name"] as string;
                if (!string.IsNullOrEmpty(indexName))
                {
                    var key = keys.GetItem(indexName);
                    if (key != null)
                    {
                        key.AddColumn(row);
                    }
                }
            }

            // Append columns from constraints
            foreach (Key key in keys)
            {
                // Pass four: a constraint column is added only if the key lacks it and the table
                // has a column of that name, so repeats from earlier passes are not doubled.
                var columns = GetConstraintColumns(key);
                foreach (var column in columns)
                {
                    if (!key.Columns.Contains(column))
                    {
                        var col = this.Columns.GetItem(column);
                        if (col != null)
                        {
                            key.Columns.Add(col);
                        }
                    }
                }
            }

            return keys;
        }

		protected override GalreTo.Runtime.Database.Management.Column NewColumn(DataRow row, int index)
		{
			return new Column(this, row, index);
		}

		protected override string[] GetColumnsRestriction()
		{
			// Only the schema and table slots are set; the nulls leave the first and last
			// restrictions unfiltered.
			return new string[] {null, this.Schema, this.Name, null};
		}

		protected override string[] GetKeysRestriction()
		{
			return null;
		}

        protected override string GetTopClause()
        {
            // {0} is the row limit and {1} the table after FROM, so {0}=10 with {1}="public"."t"
            // gives SELECT * FROM "public"."t" LIMIT 10.
            return "SELECT * FROM {1} LIMIT {0}";
        }

        protected override string GetTopClauseWithoutBlobs()
        {
            // Same LIMIT pattern, selecting only the column list that GetColumnsListWithoutBlobs
            // returns.
            return "SELECT " + this.GetColumnsListWithoutBlobs() + " FROM {1} LIMIT {0}";
        }
	}
}
