/*
 * Builds a key from one of two kinds of row. A constraint row from
 * information_schema.table_constraints is recognised by its constraint_name column; an index row
 * from the Indexes schema collection is named by index_name. Constraint rows take their kind from
 * constraint_type, and foreign keys find their referenced table with an extra query. Index rows
 * query pg_index for the unique and clustered flags. Table.GetKeys creates these keys, drops those
 * marked IsCheck and fills in their columns.
 */
using System;
using System.Data;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.PostgreSQL.Management
{
    public class Key : GalreTo.Runtime.Database.Management.Key
	{
        public Key(Table table)
            : base(table)
        {
        }

        public Key(Table table, DataRow row)
            : base(table, row)
		{
		}

        /// <summary>
        /// Set only for CHECK constraints; Table.GetKeys discards keys that have it.
        /// </summary>
        internal bool IsCheck { get; private set; }

		protected override void Construct(DataRow row)
		{
            if (row.Table.Columns["constraint_name"] != null)
            {
                this.Name = row["constraint_name"] as string;
                var type = (string)row["constraint_type"];

                // Types are compared without regard to case; any other constraint type sets none
                // of these flags.
                if (string.Compare(type, "FOREIGN KEY", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    this.IsForeign = true;
                }
                else if (string.Compare(type, "PRIMARY KEY", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    this.IsPrimary = true;
                }
                else if (string.Compare(type, "UNIQUE", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    this.IsUnique = true;
                }
                else if (string.Compare(type, "CHECK", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    this.IsCheck = true;
                }

                // Referenced Table
                if (this.IsForeign)
                {
                    // Only the first usage row is used, and the table is looked up in Tables by
                    // the quoted name that GetTableFullName builds; ReferencedTable stays unset
                    // when no row or no table name comes back.
                    var referentialQuery = "SELECT table_schema, table_name FROM information_schema.constraint_table_usage WHERE constraint_schema='" + Database.EscapeIdentifierSingle(this.Parent.Schema) + "' AND constraint_name='" + Database.EscapeIdentifierSingle(this.Name) + "'";
                    var urt = this.Parent.Parent.ToDataTable(referentialQuery);
                    if (urt != null && urt.Rows.Count > 0)
                    {
                        var urr = urt.Rows[0];
                        string referencedSchema = urr["table_schema"] as string;
                        string referencedTable = urr["table_name"] as string;
                        if (!string.IsNullOrEmpty(referencedTable))
                        {
                            this.ReferencedTable = this.Parent.Parent.Tables[this.Parent.Parent.GetTableFullName(referencedSchema, referencedTable)];
                        }
                    }
                }
            }
            else
            {
                this.Name = row["index_name"] as string;
                if (this.Name != null)
                {
                    // The index is found by its relation name in pg_class; the first row sets
                    // IsUnique and IsClustered, each falling back to false when its value cannot
                    // be converted.
                    var infoQuery = "select indisunique, indisclustered from pg_catalog.pg_index i, pg_catalog.pg_class c where i.indexrelid = c.oid and relname = '" + Database.EscapeIdentifierSingle(this.Name) + "'";
                    var infoTable = this.Parent.Parent.ToDataTable(infoQuery);
                    if (infoTable != null && infoTable.Rows.Count > 0)
                    {
                        var infoRow = infoTable.Rows[0];
                        this.IsUnique = ConvertUtilities.ChangeType<bool>(infoRow["indisunique"], false);
                        this.IsClustered = ConvertUtilities.ChangeType<bool>(infoRow["indisclustered"], false);
                    }
                }
            }
		}

		/// <summary>
		/// Quotes only the key name, with no schema prefix.
		/// </summary>
		public override string FullName
		{
			get
			{
				return "\"" + Database.EscapeIdentifierDouble(this.Name) + "\"";
			}
		}
	}
}
