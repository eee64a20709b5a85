/*
 * Runs a stored-procedure call and a text query through the persistence against MySQL and
 * PostgreSQL servers, each test in a new database with a random name that is removed in a finally
 * block. CallThroughHook builds the schema from a script, configures a new context by setting its
 * connection string, connection type and hook type on the configuration element, then runs
 * CreateStoredProcedureCommand, AddParameter, ExecuteReader and CompleteCommand in that order. An
 * optional callback then works on the same persistence and database before the pools are cleared.
 * Both PostgreSQL tests share one script, which defines the routine as a SQL function returning a
 * table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using GalreTo.Runtime;
using GalreTo.Runtime.Database.Management;
using Xunit;

namespace GalreTo.Tests.Database
{
    // A stored procedure call through the MySQL and PostgreSQL persistence hooks.
    public class PersistenceHookTests
    {
        // Creates the database with the script, then calls customer_LoadByName("Bob", 1) through a
        // persistence configured with the hook, as generated code does, and returns the names read;
        // then runs more on the same persistence.
        private static List<string> CallThroughHook(string kind, string connectionString, string connectionType, string hookType, string script, Action<GalreToPersistence, GalreTo.Runtime.Database.Management.Database> more = null)
        {
            // Create makes the database named in the connection string; Remove in the finally
            // block drops it even when a later step or assertion fails.
            var database = GalreTo.Runtime.Database.Management.Database.Get(kind, connectionString);
            database.Create();
            try
            {
                // Statements in the script are separated by lines holding "//", so the semicolon
                // inside the MySQL procedure body stays within its statement.
                database.RunScript(new MemoryStream(Encoding.UTF8.GetBytes(script)), StatementReaderOptions.RemoveEmptyLines);
                // A fresh GUID in the name keeps this call's context, and the settings made on it
                // below, apart from every other test's.
                GalreToContext context = GalreToContext.Get("hooktest" + Guid.NewGuid().ToString("N"));
                // All three attributes are set before Persistence is first read; both type names
                // are assembly-qualified, the type first and then its assembly.
                context.Configuration.Element.SetAttribute("connectionString", connectionString);
                context.Configuration.Element.SetAttribute("persistenceTypeName", connectionType);
                context.Configuration.Element.SetAttribute("persistenceHookTypeName", hookType);

                var names = new List<string>();
                GalreToPersistence persistence = context.Persistence;
                // The entity "customer" and method "LoadByName" name the routine that both scripts
                // create as customer_LoadByName.
                persistence.CreateStoredProcedureCommand(null, "customer", "LoadByName", null);
                persistence.AddParameter("@name", "Bob");
                // An unsigned value the database cannot take: the hook turns it into a signed one.
                persistence.AddParameter("@active", (ushort)1);
                // Of the three rows, two have the asked name but only one has active 1, so the
                // reader gives exactly one row.
                using (IDataReader reader = persistence.ExecuteReader())
                {
                    while (reader.Read())
                        names.Add(reader.GetString(reader.GetOrdinal("name")));
                }
                // The command is completed only after its reader is disposed, and the callback
                // runs after this, so its commands start anew on the same persistence.
                persistence.CompleteCommand();
                more?.Invoke(persistence, database);
                // Pooled connections are released before the finally block drops the database;
                // PostgreSQL refuses to drop a database that other sessions are still connected
                // to.
                database.ClearPools();
                return names;
            }
            finally
            {
                database.Remove();
            }
        }

        [Fact]
        public void MySqlProcedureReturnsRows()
        {
            // The first 10 of a GUID's 32 hex digits give each run its own database name.
            string cs = "Server=127.0.0.1;Port=3306;Uid=galreto;Pwd=galreto;Database=galreto_" + Guid.NewGuid().ToString("N").Substring(0, 10);
            List<string> names = CallThroughHook("mysql", cs, "MySql.Data.MySqlClient.MySqlConnection, MySql.Data", "GalreTo.Runtime.MySQL.CodeFluentMySQLPersistenceHook, GalreTo.Runtime.MySQL",
                "CREATE TABLE customer (id INT NOT NULL PRIMARY KEY, name VARCHAR(50) NOT NULL, active TINYINT NOT NULL)\n//\n" +
                "INSERT INTO customer VALUES (1, 'Ann', 1), (2, 'Bob', 1), (3, 'Bob', 0)\n//\n" +
                "CREATE PROCEDURE customer_LoadByName(IN p_name VARCHAR(50), IN p_active TINYINT)\nBEGIN\n  SELECT id, name FROM customer WHERE name = p_name AND active = p_active;\nEND\n//\n");
            // One name back means the unsigned 1 reached the procedure as the value 1 and filtered
            // out the inactive row.
            Assert.Equal(new[] { "Bob" }, names);
        }

        // A text query's reader stays open until the caller completes the command.
        [Fact]
        public void MySqlTextQueryReaderReturnsRows()
        {
            string cs = "Server=127.0.0.1;Port=3306;Uid=galreto;Pwd=galreto;Database=galreto_" + Guid.NewGuid().ToString("N").Substring(0, 10);
            var database = GalreTo.Runtime.Database.Management.Database.Get("mysql", cs);
            database.Create();
            try
            {
                database.RunScript(new MemoryStream(Encoding.UTF8.GetBytes("CREATE TABLE customer (id INT NOT NULL PRIMARY KEY, name VARCHAR(50) NOT NULL)\n//\nINSERT INTO customer VALUES (1, 'Ann'), (2, 'Bob')\n//\n")), StatementReaderOptions.RemoveEmptyLines);
                GalreToContext context = GalreToContext.Get("texttest" + Guid.NewGuid().ToString("N"));
                context.Configuration.Element.SetAttribute("connectionString", cs);
                context.Configuration.Element.SetAttribute("persistenceTypeName", "MySql.Data.MySqlClient.MySqlConnection, MySql.Data");
                context.Configuration.Element.SetAttribute("persistenceHookTypeName", "GalreTo.Runtime.MySQL.CodeFluentMySQLPersistenceHook, GalreTo.Runtime.MySQL");

                var names = new List<string>();
                // With SQL text, ExecuteReader makes and runs the command in one call, without a
                // separate create step.
                using (IDataReader reader = context.Persistence.ExecuteReader("SELECT name FROM customer ORDER BY id"))
                {
                    while (reader.Read())
                        names.Add(reader.GetString(0));
                }
                context.Persistence.CompleteCommand();
                database.ClearPools();
                Assert.Equal(new[] { "Ann", "Bob" }, names);
            }
            finally
            {
                database.Remove();
            }
        }

        private const string PostgreSqlConnectionType = "Npgsql.NpgsqlConnection, Npgsql";
        private const string PostgreSqlHookType = "GalreTo.Runtime.PostgreSQL.CodeFluentPostgreSQLPersistenceHook, GalreTo.Runtime.PostgreSQL";
        /// <summary>
        /// The quoted function name keeps its mixed case, which PostgreSQL would otherwise fold to
        /// lower case; the body reads its arguments by position as $1 and $2.
        /// </summary>
        private const string PostgreSqlScript =
            "CREATE TABLE customer (id int PRIMARY KEY, name varchar(50) NOT NULL, active smallint NOT NULL)\n//\n" +
            "INSERT INTO customer VALUES (1, 'Ann', 1), (2, 'Bob', 1), (3, 'Bob', 0)\n//\n" +
            "CREATE FUNCTION \"customer_LoadByName\"(\"#name\" varchar, \"#active\" smallint) RETURNS TABLE(id int, name varchar)\n" +
            "AS $$ SELECT c.id, c.name FROM customer c WHERE c.name = $1 AND c.active = $2 $$ LANGUAGE sql\n//\n";

        [Fact]
        public void PostgreSqlFunctionReturnsRows()
        {
            string cs = "Server=127.0.0.1;Port=5432;User Id=galreto;Password=galreto;Database=galreto_" + Guid.NewGuid().ToString("N").Substring(0, 10);
            List<string> names = CallThroughHook("postgresql", cs, PostgreSqlConnectionType, PostgreSqlHookType, PostgreSqlScript);
            Assert.Equal(new[] { "Bob" }, names);
        }

        // After a read that got its transaction from the hook, a transaction the caller opens is
        // still the caller's to commit or roll back.
        [Fact]
        public void PostgreSqlHookLeavesTheCallersTransactionOpen()
        {
            string cs = "Server=127.0.0.1;Port=5432;User Id=galreto;Password=galreto;Database=galreto_" + Guid.NewGuid().ToString("N").Substring(0, 10);
            CallThroughHook("postgresql", cs, PostgreSqlConnectionType, PostgreSqlHookType, PostgreSqlScript, (persistence, database) =>
            {
                // The caller opens its own transaction on a persistence whose earlier read went
                // through the hook.
                persistence.BeginTransaction();
                persistence.CreateTextCommand("INSERT INTO customer VALUES (4, 'Cid', 1)");
                persistence.ExecuteNonQuery();
                persistence.CompleteCommand();
                persistence.RollbackTransaction();
                // The count is read through the management object, not this transaction; -1 is
                // passed as the second argument and differs from the expected 0, so only a
                // rolled-back insert passes.
                Assert.Equal(0L, database.ExecuteScalar<long>("SELECT count(*) FROM customer WHERE name = 'Cid'", -1L));
            });
        }
    }
}
