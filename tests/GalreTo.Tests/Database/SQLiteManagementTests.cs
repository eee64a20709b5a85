/*
 * Builds two related tables in a temporary SQLite file through the management class and reads the
 * schema back: table names, column order, the foreign key from orders to customer and the identity
 * flag of the AUTOINCREMENT key. Create and Remove are expected to throw NotImplementedException
 * for SQLite, so the finally block deletes the file directly.
 */
using System;
using System.IO;
using System.Linq;
using GalreTo.Runtime.Database.Management;
using Xunit;

namespace GalreTo.Tests.Database
{
    // SQLite schema reading (tables, columns, keys) on a file made by the test.
    public class SQLiteManagementTests
    {
        [Fact]
        public void ReadsTablesColumnsAndKeys()
        {
            string file = Path.Combine(Path.GetTempPath(), "galreto-" + Guid.NewGuid().ToString("N") + ".db");
            var database = GalreTo.Runtime.Database.Management.Database.Get("sqlite", "Data Source=" + file);
            try
            {
                database.ExecuteNonQuery("CREATE TABLE customer (id INTEGER PRIMARY KEY AUTOINCREMENT, name TEXT NULL)");
                database.ExecuteNonQuery("CREATE TABLE orders (id INTEGER PRIMARY KEY, customer_id INTEGER NOT NULL REFERENCES customer (id))");

                // The names are sorted, so the order in which Tables lists them does not matter.
                Assert.Equal(new[] { "customer", "orders" }, database.Tables.Select(t => t.Name).OrderBy(n => n));
                Table orders = database.GetTable(null, "orders");
                Assert.Equal(new[] { "id", "customer_id" }, orders.Columns.Select(c => c.Name));
                Key foreignKey = orders.Keys.Single(k => k.IsForeign);
                Assert.Equal("customer", foreignKey.ReferencedTable.Name);
                Assert.Equal("customer_id", foreignKey.Columns.Single().Name);
                // The AUTOINCREMENT primary key is what marks this column as identity.
                Assert.True(database.GetTable(null, "customer").Columns["id"].IsIdentity);
                Assert.Throws<NotImplementedException>(() => database.Create());
                Assert.Throws<NotImplementedException>(() => database.Remove());
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
