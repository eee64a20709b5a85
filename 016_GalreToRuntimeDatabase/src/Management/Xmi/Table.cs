/*
 * Builds a database table definition from a UML class read from XMI. Columns are not read from
 * schema rows: GetColumns returns an empty collection, and XmiObject.ToTable adds the columns.
 * GetKeys builds the keys from those columns and from the class's association pairs. It resolves
 * each referenced table among the parent database's tables, first by local name and then by plain
 * name. The base class's schema-row hooks all throw. Tables sort by Name, with null names last.
 */
using System;
using System.Data;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.Database.Management.Xmi
{
    public class Table : GalreTo.Runtime.Database.Management.Table, IComparable<Table>, IComparable
    {
        /// <summary>
        /// The UML class this table came from; GetKeys reads its Associations each time it runs, so
        /// keys reflect whatever pairs ApplyAssociation has added by then.
        /// </summary>
        public XmiObject XmiClass { get; internal set; }

        internal Table(Database database, XmiObject xmiObject)
            : base(database)
        {
            this.XmiClass = xmiObject;
        }

        #region ...abstract...

        /// <summary>
        /// These hooks serve the base class's row-driven loading, which this table never uses, so
        /// each one throws NotSupportedException.
        /// </summary>
        protected override GalreTo.Runtime.Database.Management.Column NewColumn(DataRow row, int index)
        {
            throw new NotSupportedException();
        }

        protected override string[] GetColumnsRestriction()
        {
            throw new NotSupportedException();
        }

        protected override string[] GetKeysRestriction()
        {
            throw new NotSupportedException();
        }

        #endregion

        protected override NamedCollection<Key> GetKeys()
        {
            NamedCollection<Key> keys = new NamedCollection<Key>(this);

            foreach (Column column in this.Columns)
            {
                // Only columns flagged for primary-key creation yield a key, and each gets its own
                // single-column key. For example, the "Order_Id" column from ToTable gives the key
                // "PK_Order_Id".
                if (!column.PrimaryKeyToBeCreated)
                    continue;

                Key key = new Key(this);
                key.Name = "PK_" + column.Name;
                key.IsPrimary = true;
                key.Columns.Add(column);
                keys.Add(key);
            }

            foreach (Pair<XmiAttribute, XmiObject> pair in this.XmiClass.Associations)
            {
                XmiAttribute xmiAttribute = pair.First;
                XmiObject associatedXmiObject = pair.Second;
                GalreTo.Runtime.Database.Management.Table associatedTable = GetReferencedTable(associatedXmiObject);

                // An association whose target class has no table in the parent database adds no
                // key.
                if (associatedTable == null)
                    continue;

                string columnRef;

                // An unnamed association end falls back to the referenced table's name plus "_Id".
                // For example, an unnamed end pointing at table "Customer" looks for the column
                // "Customer_Id".
                if (string.IsNullOrEmpty(xmiAttribute.Name))
                {
                    columnRef = associatedTable.Name + "_Id";
                }
                else
                {
                    columnRef = xmiAttribute.Name;
                }

                // A foreign key is created only when this table already has a column of that name;
                // otherwise the association is silently ignored.
                if (this.Columns.Contains(columnRef))
                {
                    Key key = new Key(this);
                    key.IsForeign = true;
                    key.Name = "FK_" + columnRef;
                    key.Columns.Add(this.Columns[columnRef]);
                    key.ReferencedTable = associatedTable;

                    if (!keys.Contains(key))
                        keys.Add(key);
                }
            }

            return keys;
        }

        private GalreTo.Runtime.Database.Management.Table GetReferencedTable(XmiObject xmiObject)
        {
            if (xmiObject == null)
            {
                return null;
            }

            // A table named with the class's LocalName (parent element name, "_", class name) wins
            // over one named with the plain Name. The comparison is case-sensitive, and a null
            // class yields null.
            foreach (GalreTo.Runtime.Database.Management.Table entry in this.Parent.Tables)
            {
                if (string.Compare(entry.Name, xmiObject.LocalName) == 0)
                {
                    return entry;
                }
            }

            foreach (GalreTo.Runtime.Database.Management.Table entry in this.Parent.Tables)
            {
                if (string.Compare(entry.Name, xmiObject.Name) == 0)
                {
                    return entry;
                }
            }

            return null;
        }

        protected override NamedCollection<GalreTo.Runtime.Database.Management.Column> GetColumns()
        {
            // Stays empty here, because XmiObject.ToTable fills Columns after construction.
            NamedCollection<GalreTo.Runtime.Database.Management.Column> columns = new NamedCollection<GalreTo.Runtime.Database.Management.Column>(this);
            return columns;
        }

        #region comparable

        int IComparable.CompareTo(object obj)
        {
            // A null or non-Table argument becomes null and throws ArgumentNullException.
            return this.CompareTo(obj as Table);
        }

        public int CompareTo(Table other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            // Null names sort after any non-null name, and two null names compare equal. For
            // example, a table named "A" sorts before one with no name.
            if (this.Name == null)
            {
                if (other.Name != null)
                    return 1;
                return 0;
            }

            if (other.Name == null)
                return -1;

            return this.Name.CompareTo(other.Name);
        }

        #endregion
    }
}
