/*
 * A runtime table built in memory from an EA class, so it reads no schema: the row-based column
 * factory and the restriction lookups throw NotSupportedException, and the key and column lookups
 * return empty collections, while EaObject.ToTable adds columns to Columns directly.
 */
using System;
using System.Data;
using GalreToRuntimeDatabase = GalreTo.Runtime.Database.Management;

// ReSharper disable once CheckNamespace
namespace GalreTo.Runtime.Database.Management.EnterpriseArchitect
{
    public class Table : GalreToRuntimeDatabase.Table
    {
        internal Table(Database database)
            : base(database)
        {
        }

        protected override GalreToRuntimeDatabase.Column NewColumn(DataRow row, int index)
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

        protected override NamedCollection<Key> GetKeys()
        {
            NamedCollection<Key> keys = new NamedCollection<Key>(this);
            return keys;
        }

        protected override NamedCollection<GalreToRuntimeDatabase.Column> GetColumns()
        {
            NamedCollection<GalreToRuntimeDatabase.Column> columns = new NamedCollection<GalreToRuntimeDatabase.Column>(this);
            return columns;
        }
    }
}
