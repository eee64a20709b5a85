/*
 * Represents a database view built from a provider schema row. Its schema treats empty as absent,
 * its full name comes from the database's view naming rule, and views are ordered by that name.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Database.Management
{
    /// <summary>
    /// A view read from one row of the provider's "Views" schema.
    /// </summary>
    [DebuggerDisplay("Name={Name} Schema={Schema}")]
    public abstract class View : DataObject
    {
        private string _schema;

        protected View(Database database)
            : this(database, null)
        {
        }

        protected View(Database database, DataRow row)
            : base(database)
        {
            if (row != null)
            {
                Name = (string)row["TABLE_NAME"];
                // Providers whose rows lack a TABLE_SCHEMA column leave Schema null.
                if (row.Table.Columns["TABLE_SCHEMA"] != null)
                {
                    Schema = row["TABLE_SCHEMA"] as string;
                }
            }
        }

        public new Database Parent
        {
            get { return (Database)base.Parent; }
        }

        [ReadOnly(true)]
        public virtual string Schema
        {
            get { return _schema; }
            // Empty and null count as the same missing schema.
            set { _schema = value == String.Empty ? null : value; }
        }

        public override string FullName
        {
            // Also the collection key, through GetKey.
            get { return Parent.GetViewFullName(Schema, Name); }
        }

        protected override string GetKey()
        {
            return FullName;
        }

        public override int CompareTo(DataObject other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            // Ordinal, so the order is case-sensitive; a null other throws.
            return String.Compare(FullName, other.FullName, StringComparison.Ordinal);
        }
    }
}
