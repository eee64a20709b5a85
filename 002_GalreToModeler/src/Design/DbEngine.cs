using System;
using System.Collections.Generic;
using System.Xml;
using GalreTo.Runtime;
using GalreTo.Runtime.Database;
using GalreTo.Importers.Database;
using GalreTo.Model.Import;
using GalreTo.Model;
using System.ComponentModel;
using GalreTo.Modeler.Design.Importers;

namespace GalreTo.Modeler.Design
{
    /// <summary>
    /// Represents a database engine.
    /// </summary>
    public class DbEngine
    {
        /// <summary>
        /// The database type name.
        /// </summary>
        [DisplayName("Database Type Name")]
        [Category("Configuration")]
        public string DatabaseTypeName
        {
            get;
            private set;
        }

        /// <summary>
        /// The description.
        /// </summary>
        [Category("Configuration")]
        public string Description
        {
            get;
            private set;
        }

        /// <summary>
        /// The default connection string.
        /// </summary>
        [Category("Configuration")]
        [DisplayName("Connection String Template")]
        public string DefaultConnectionString
        {
            get;
            private set;
        }

        /// <summary>
        /// The associated importer type name.
        /// </summary>
        [DisplayName("Importer Type Name")]
        [Category("Import")]
        public string ImporterTypeName
        {
            get;
            private set;
        }

        [Browsable(false)]
        [Category("Configuration")]
        public int ImageIndex
        {
            get;
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DbEngine"/> class.
        /// </summary>
        /// <param name="databaseTypeName">The database type name.</param>
        /// <param name="description">The description.</param>
        /// <param name="defaultConnectionString">The default connection string.</param>
        /// <param name="importerTypeName">The associated importer type name.</param>
        public DbEngine(string databaseTypeName, string description, string defaultConnectionString, string importerTypeName)
        {
            // A null name, description or template throws here. A null importer type name is
            // accepted and only fails later, in CreateImporter.
            if (databaseTypeName == null)
            {
                throw new ArgumentNullException("databaseTypeName");
            }

            if (description == null)
            {
                throw new ArgumentNullException("description");
            }

            if (defaultConnectionString == null)
            {
                throw new ArgumentNullException("defaultConnectionString");
            }

            DatabaseTypeName = databaseTypeName;
            Description = description;
            DefaultConnectionString = defaultConnectionString;
            ImporterTypeName = importerTypeName;

            // Every engine gets the same image index. The property is also hidden from the
            // property grid.
            ImageIndex = 47;
        }

        /// <summary>
        /// Creates an new importer.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <returns>The importer.</returns>
        /// <exception cref="ArgumentNullException">document is null.</exception>
        /// <exception cref="InvalidOperationException">There is no known importer for this database engine.</exception>
        public Importer CreateImporter(XmlDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }

            if (ImporterTypeName == null)
            {
                throw new InvalidOperationException("There is no known importer for this database engine");
            }

            return Importer.GetImporter(ImporterTypeName, document);
        }

        /// <summary>
        /// Represents a SQL Server Compact database engine.
        /// </summary>
        public static DbEngine SqlServerCe = new DbEngine("GalreTo.Runtime.SqlServerCe.Management.Database, GalreTo.Runtime.SqlServerCe", "Sql Server CE", "Data Source=<<file path>>.sdf", "GalreTo.Importers.SqlServerCeImporter, GalreTo.Importers.SqlServerCe");

        /// <summary>
        /// Represents a MySQL database engine.
        /// </summary>
        public static DbEngine MySQL = new DbEngine("GalreTo.Runtime.MySQL.Management.Database, GalreTo.Runtime.MySQL", "MySQL", "server=<<host>>;database=<<database name>>;Integrated Security=true", "GalreTo.Importers.MySQLImporter, GalreTo.Importers.MySQL");

        /// <summary>
        /// Represents a PostgreSQL database engine.
        /// </summary>
        public static DbEngine PostgreSQL = new DbEngine("GalreTo.Runtime.PostgreSQL.Management.Database, GalreTo.Runtime.PostgreSQL", "PostgreSQL", "server=<<host>>;database=<<database name>>;uid=<<user>>;pwd=<<password>>", "GalreTo.Importers.PostgreSQLImporter, GalreTo.Importers.PostgreSQL");

        /// <summary>
        /// Represents a SQLite database engine.
        /// </summary>
        public static DbEngine SQLite = new DbEngine("GalreTo.Runtime.SQLite.Management.Database, GalreTo.Runtime.SQLite", "SQLite", "data source=<<file>>;FailIfMissing=true", "GalreTo.Importers.SQLiteImporter, GalreTo.Importers.SQLite");

        /// <summary>
        /// Represents an Access 2007 database engine.
        /// </summary>
        public static DbEngine Access2007 = new DbEngine(typeof(GalreTo.Runtime.Database.Management.Access.Database).AssemblyQualifiedName, "Access 2007 / 2010", "Data Source=<<file path>>.accdb", typeof(AccessImporter).AssemblyQualifiedName);

        /// <summary>
        /// Represents a Jet (Access 2003) database engine.
        /// </summary>
        public static DbEngine Jet = new DbEngine(typeof(GalreTo.Runtime.Database.Management.Access.Database).AssemblyQualifiedName, "Access / Jet", "Data Source=<<file path>>.mdb", typeof(AccessImporter).AssemblyQualifiedName);

        /// <summary>
        /// Represents an Enterprise Architect database engine.
        /// </summary>
        public static DbEngine EnterpriseArchitect = new DbEngine(typeof(GalreTo.Runtime.Database.Management.EnterpriseArchitect.Database).AssemblyQualifiedName, "Enterprise Architect", "Data Source=<<model path>>.eap", typeof(EnterpriseArchitectImporter).AssemblyQualifiedName);

        /// <summary>
        /// Represents an Xmi database engine.
        /// </summary>
        public static DbEngine Xmi = new DbEngine(typeof(GalreTo.Runtime.Database.Management.Xmi.Database).AssemblyQualifiedName, "Xmi", "Data Source=<<model path>>.xmi", typeof(XmiImporter).AssemblyQualifiedName);

        /// <summary>
        /// Represents an Ole Db database engine.
        /// </summary>
        public static DbEngine OleDb = new DbEngine(typeof(GalreTo.Runtime.Database.Management.OleDb.Database).AssemblyQualifiedName, "Ole Db", "Provider=<<OLEDB Provider name>>;<<OLEDB Properties>>", typeof(OleDbImporter).AssemblyQualifiedName);

        /// <summary>
        /// Represents an Oracle database engine.
        /// </summary>
        public static DbEngine Oracle = new DbEngine(typeof(GalreTo.Runtime.Database.Management.Oracle.Database).AssemblyQualifiedName, "Oracle", "SERVER=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=<<host>>)(PORT=1521))(CONNECT_DATA=(SERVICE_NAME=XE)));uid=<<user>>;pwd=<<password>>", typeof(OracleImporter).AssemblyQualifiedName);

        /// <summary>
        /// Represents a Sql Server database engine.
        /// </summary>
        public static DbEngine SqlServer = new DbEngine(typeof(GalreTo.Runtime.Database.Management.SqlServer.Database).AssemblyQualifiedName, "Sql Server / Sql Server Azure", "server=<<host>>;database=<<database name>>;Integrated Security=true", typeof(SqlServerImporter).AssemblyQualifiedName);

        /// <summary>
        /// Built on the first read of List and reused afterwards. The static engine fields are
        /// copied into it at that moment, so reassigning one of them later does not change the
        /// list.
        /// </summary>
        static List<DbEngine> _engines;

        /// <summary>
        /// Returns a list of engines.
        /// </summary>
        public static IList<DbEngine> List
        {
            get
            {
                if (_engines == null)
                {
                    // Every read returns this same mutable list, so an addition or removal by one
                    // caller is seen by all later callers.
                    _engines = new List<DbEngine>();

                    // Access2007 and Jet share the same database and importer types. They differ
                    // only in description and template file extension.
                    _engines.Add(Access2007);
                    _engines.Add(Jet);
                    _engines.Add(EnterpriseArchitect);
                    _engines.Add(Xmi);
                    _engines.Add(OleDb);
                    _engines.Add(Oracle);
                    _engines.Add(SqlServer);
                    _engines.Add(SqlServerCe);
                    _engines.Add(MySQL);
                    _engines.Add(PostgreSQL);
                    _engines.Add(SQLite);
                }

                return _engines;
            }
        }

        /// <summary>
        /// Finds the database engine for the specified XML document.
        /// </summary>
        /// <param name="doc">The XML document.</param>
        /// <returns>The found database engine or null if none is found.</returns>
        public static DbEngine FromDocument(XmlDocument doc)
        {
            // A missing document or root element gives null. Otherwise the root element's name is
            // matched as if it were an importer type name, so a root named 'SqlServerImporter'
            // resolves to SqlServer.
            if (doc == null || doc.DocumentElement == null)
            {
                return null;
            }

            return FromImporterTypeName(doc.DocumentElement.Name);
        }

        /// <summary>
        /// Finds the database engine for the specified importer.
        /// </summary>
        /// <param name="importer">The importer.</param>
        /// <returns>The found database engine or null if none is found.</returns>
        public static DbEngine FromImporter(Importer importer)
        {
            if (importer == null)
            {
                return null;
            }

            // FullName includes the namespace but not the assembly. An AccessImporter therefore
            // matches on 'access' and resolves to Jet, never to Access2007.
            return FromImporterTypeName(importer.GetType().FullName);
        }
        
        /// <summary>
        /// Finds the database engine for the specified importer descriptor.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        /// <returns>The found database engine or null if none is found.</returns>
        public static DbEngine FromImporter(ImporterDescriptor descriptor)
        {
            if (descriptor == null)
            {
                return null;
            }

            // Matches on the descriptor's own class name, so SQLiteImporterDescriptor resolves to
            // SQLite through 'sqlite'.
            return FromImporterTypeName(descriptor.GetType().FullName);
        }
        
        /// <summary>
        /// Runs case-insensitive substring tests in a fixed order, and the first hit wins. A name
        /// with none of the known fragments gives null.
        /// </summary>
        static DbEngine FromImporterTypeName(string typeName)
        {
            if (typeName == null)
            {
                return null;
            }

            // Must come before the 'sqlserver' test. 'SqlServerCeImporter' also contains
            // 'sqlserver' and would otherwise resolve to SqlServer.
            if (typeName.IndexOf("sqlserverce", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return SqlServerCe;
            }

            if (typeName.IndexOf("sqlserver", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return SqlServer;
            }

            if (typeName.IndexOf("mysql", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return MySQL;
            }

            if (typeName.IndexOf("postgresql", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return PostgreSQL;
            }

            if (typeName.IndexOf("sqlite", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return SQLite;
            }

            // Both Access engines share one importer type, so this returns Jet for either of them.
            if (typeName.IndexOf("access", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return Jet;
            }

            if (typeName.IndexOf("architect", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return EnterpriseArchitect;
            }

            if (typeName.IndexOf("oledb", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return OleDb;
            }

            if (typeName.IndexOf("oracle", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return Oracle;
            }

            // Tested last, so a name holding both 'xmi' and an earlier fragment resolves to the
            // earlier engine.
            if (typeName.IndexOf("xmi", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return Xmi;
            }

            return null;
        }

        /// <summary>
        /// Guesses the DbEngine from a given connection string.
        /// </summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns>A DbEngine instance or null if there is no possible match.</returns>
        public static DbEngine GuessFromConnectionString(string connectionString)
        {
            if (connectionString == null)
            {
                return null;
            }

            // File extensions are tested first. They identify the file-based engines even when the
            // string also has a key such as Provider= that would otherwise select OleDb below.
            if (connectionString.IndexOf(".sdf", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return SqlServerCe;
            }

            if (connectionString.IndexOf(".eap", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return EnterpriseArchitect;
            }

            if (connectionString.IndexOf(".xmi", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return Xmi;
            }

            if (connectionString.IndexOf(".accdb", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return Access2007;
            }

            if (connectionString.IndexOf(".mdb", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return Jet;
            }

            // 3306 and 5432 are the usual default ports of MySQL and PostgreSQL. Any occurrence of
            // those digits matches, for example 'port=3306' or a host name that contains them. A
            // string that holds both resolves to MySQL because this test runs first.
            if (connectionString.IndexOf("mysql", StringComparison.OrdinalIgnoreCase) != -1 || connectionString.IndexOf("3306", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return MySQL;
            }

            if (connectionString.IndexOf("postgresql", StringComparison.OrdinalIgnoreCase) != -1 || connectionString.IndexOf("5432", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return PostgreSQL;
            }

            // Only the SQLite template carries FailIfMissing. A SQLite string such as 'data
            // source=x.db' without it falls through.
            if (connectionString.IndexOf("failifmissing", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return SQLite;
            }

            if (connectionString.IndexOf("oracle", StringComparison.OrdinalIgnoreCase) != -1 || connectionString.IndexOf("connect_data", StringComparison.OrdinalIgnoreCase) != -1 || connectionString.IndexOf("service_name", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return Oracle;
            }

            // This test is last, so OleDb only gets Provider= strings that nothing above has
            // claimed. A string with none of these markers, such as the SqlServer template,
            // returns null.
            if (connectionString.IndexOf("provider=", StringComparison.OrdinalIgnoreCase) != -1)
            {
                return OleDb;
            }

            return null;
        }
    }
}
