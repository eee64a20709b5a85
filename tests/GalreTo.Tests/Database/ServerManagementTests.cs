/*
 * Checks the management classes against MariaDB or MySQL and PostgreSQL servers on loopback.
 * CreateRunAndRead checks that the random database does not exist, creates it, runs a two-table
 * script whose statements end at a separator line, reads the orders table back, lets a callback do
 * more and removes the database in a finally block. The schema argument is the database name for
 * MySQL and "public" for PostgreSQL. The PostgreSQL test also checks how a failing statement's
 * position is shown.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using GalreTo.Runtime.Database.Management;
using Xunit;

namespace GalreTo.Tests.Database
{
    // The management classes against MariaDB and PostgreSQL on loopback (started by .ci/run).
    public class ServerManagementTests
    {
        private static Stream Script(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }

        // Creates a new database, runs a two-table script, reads the schema back and removes it.
        private static void CreateRunAndRead(string kind, string connectionString, string schema, string token, Action<GalreTo.Runtime.Database.Management.Database> more)
        {
            var database = GalreTo.Runtime.Database.Management.Database.Get(kind, connectionString);
            // The name must be new, so that the Exists check after Remove proves the drop.
            Assert.False(database.Exists);
            database.Create();
            try
            {
                // The comment line opens the second statement, which stays because it holds a
                // CREATE as well as the comment.
                database.RunScript(Script(
                    "CREATE TABLE customer (id INT NOT NULL PRIMARY KEY, name VARCHAR(50) NULL)\n" + token + "\n" +
                    "-- orders of a customer\nCREATE TABLE orders (id INT NOT NULL PRIMARY KEY, customer_id INT NOT NULL,\n" +
                    "  CONSTRAINT fk_customer FOREIGN KEY (customer_id) REFERENCES customer (id))\n" + token + "\n"),
                    StatementReaderOptions.RemoveCommentsOnlyStatements | StatementReaderOptions.RemoveEmptyLines);

                Table orders = database.GetTable(schema, "orders");
                Assert.Equal(new[] { "id", "customer_id" }, orders.Columns.Select(c => c.Name));
                Assert.Equal("id", orders.PrimaryKey.Columns.Single().Name);
                Key foreignKey = orders.Keys.Single(k => k.IsForeign);
                Assert.Equal("customer", foreignKey.ReferencedTable.Name);
                Assert.Equal("customer_id", foreignKey.Columns.Single().Name);
                // A VARCHAR column has to come back as a string type.
                Assert.Equal(typeof(string), database.GetTable(schema, "customer").Columns["name"].GalreToType.ClrType);
                more?.Invoke(database);
            }
            finally
            {
                database.Remove();
            }

            // The same object no longer reports the dropped database.
            Assert.False(database.Exists);
        }

        private static string NewName()
        {
            return "galreto_" + Guid.NewGuid().ToString("N").Substring(0, 10);
        }

        [Fact]
        public void MySqlCreatesRunsScriptAndReadsSchema()
        {
            string name = NewName();
            // MySQL keeps tables under the database itself, so the database name doubles as the
            // schema.
            CreateRunAndRead("mysql", "Server=127.0.0.1;Port=3306;Uid=galreto;Pwd=galreto;Database=" + name, name, "//", null);
        }

        [Fact]
        public void PostgreSqlCreatesRunsScriptReadsSchemaAndReportsErrorPosition()
        {
            CreateRunAndRead("postgresql", "Server=127.0.0.1;Port=5432;User Id=galreto;Password=galreto;Database=" + NewName(), "public", "//", database =>
            {
                Exception error = Assert.ThrowsAny<Exception>(() => database.RunScript(Script("SELECT id\nFROM nowhere\n//\n"), StatementReaderOptions.None));
                // The failing line is shown with a caret under the failing column.
                Assert.Contains("    2: FROM nowhere" + Environment.NewLine + new string(' ', 12) + "^ relation \"nowhere\" does not exist", error.Message);
            });
        }
    }
}
