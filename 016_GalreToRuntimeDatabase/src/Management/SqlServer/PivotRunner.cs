/*
 * Reads a pivot XML document that describes SQL Server schemas, tables, table types, keys, views,
 * functions and procedures, and brings a target database in line with it. The XML is either loaded
 * directly or first extracted from a cabinet or zip package into a temporary folder. Run drives
 * the sequence: it creates the database if missing, then handles schemas, tables (created whole or
 * updated column by column), table types, primary, foreign and unique keys, views, functions and
 * procedures. It finishes with an optional instance data script and blob file loads. The object
 * collections are parsed lazily from the document and cached in private fields. The Database
 * instance is created lazily from ConnectionString, so ConnectionString must be set before
 * anything touches Database. Every statement passes through ExecuteNonQuery, which logs it and may
 * count it, and several helpers adjust ChangesCount by hand so that one logical change counts
 * once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;
using GalreTo.Runtime;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Database.Resources;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Compression;

namespace GalreTo.Runtime.Database.Management.SqlServer
{
    using System.Data.SqlClient;

    /// <summary>
    /// Provides methods to run a pivot.
    /// </summary>
    public class PivotRunner
    {
        /// <summary>
        /// Document version supported.
        /// </summary>
        public static readonly Version Version = new Version(1, 0);

        /// <summary>
        /// The package extension.
        /// </summary>
        public const string PackageExtension = ".parc";

        /// <summary>
        /// Created on the first Database access after ConnectionString is set, then reused for the
        /// rest of the run; changing ConnectionString afterwards does not replace it.
        /// </summary>
        private Database _database;
        /// <summary>
        /// Path of the XML file actually loaded. For archives this is inside the extraction folder,
        /// and its directory is the base for the instance script, the blobs file and
        /// CleanTempFiles.
        /// </summary>
        private string _pivotFilePath;
        /// <summary>
        /// This and the lists below stay null until their getter first runs. The getter then fills
        /// them once from PivotDocument and returns the same list afterwards, so later edits to the
        /// document are not seen.
        /// </summary>
        private List<PivotRunnerTable> _tables;
        private List<PivotRunnerView> _views;
        private List<PivotRunnerProcedure> _procedures;
        private List<PivotRunnerFunction> _functions;
        private List<PivotRunnerConstraint> _constraints;
        private List<PivotRunnerTableType> _tableTypes;
        /// <summary>
        /// Filled once by Schemas from every object kind. Whether equal owner and schema pairs
        /// collapse into one entry depends on DistinctDictionary and PivotRunnerSchema equality.
        /// </summary>
        private DistinctDictionary<PivotRunnerSchema> _schemas;

        /// <summary>
        /// Initializes a new instance of the PivotRunner class.
        /// </summary>
        /// <param name="packageFilePath">The package file path that contains the pivot document </param>
        public PivotRunner(string packageFilePath)
        {
            // The constructor loads the document immediately, so a null path is rejected before
            // any file access is attempted.
            if (packageFilePath == null)
                throw new ArgumentNullException("packageFilePath");

            // Defaults are assigned before LoadPivotDocument runs, so an override of that virtual
            // method already sees them. Matching pivot names to database names ignores case unless
            // a caller changes this afterwards.
            StringComparison = StringComparison.OrdinalIgnoreCase;
            // By default, UpdateTable removes database columns that the pivot table does not
            // declare.
            DropUnknownColumns = true;
            // Must be set before LoadPivotDocument, because IsPackageArchive reads the extension
            // of this path to decide whether to extract.
            PackageFilePath = packageFilePath;
            // Extraction and parsing happen here, so a missing, unreadable or malformed package
            // surfaces as an exception from the constructor itself.
            LoadPivotDocument();
        }

        /// <summary>
        /// Gets the document.
        /// </summary>
        /// <value>The document.</value>
        public XmlDocument PivotDocument { get; private set; }

        /// <summary>
        /// Gets the package file path of the pivot.
        /// </summary>
        /// <value>The package file path.</value>
        public string PackageFilePath { get; private set; }

        /// <summary>
        /// Gets the number of changes applied.
        /// </summary>
        /// <value>The changes count.</value>
        public int ChangesCount { get; protected set; }

        /// <summary>
        /// When true, columns that are not in the pivot will be dropped.
        /// </summary>
        /// <value><c>true</c> to drop unknown columns; otherwise, <c>false</c>.</value>
        public bool DropUnknownColumns { get; set; }

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        /// <value>The Logger.</value>
        public IServiceHost Logger { get; set; }

        /// <summary>
        /// Gets or sets the connection string.
        /// </summary>
        /// <value>The connection string.</value>
        public string ConnectionString { get; set; }

        /// <summary>
        /// Gets the database instance.
        /// </summary>
        public virtual Database Database
        {
            get
            {
                // While ConnectionString is null the getter returns null and caches nothing, so a
                // later access after the string is set still creates the instance.
                if (_database == null && this.ConnectionString != null)
                {
                    _database = new Database(this.ConnectionString);
                    // Subscribing once at creation routes every statement the Database raises to
                    // the virtual hook, where a subclass can observe it.
                    _database.StatementRunning += OnDatabaseStatementRunning;
                }
                return _database;
            }
        }

        /// <summary>
        /// Raised just before a statement is sent to the Database instance.
        /// </summary>
        /// <param name="sender">The database raising the event.</param>
        /// <param name="e">The statement.</param>
        protected virtual void OnDatabaseStatementRunning(object sender, StatementEventArgs e)
        {
        }

        /// <summary>
        /// Gets all Schemas.
        /// </summary>
        /// <value>All Schemas.</value>
        public virtual IEnumerable<PivotRunnerSchema> Schemas
        {
            get
            {
                // The first access walks the other collection getters, which in turn parse their
                // parts of the document if they have not been parsed yet.
                if (_schemas == null)
                {
                    _schemas = new DistinctDictionary<PivotRunnerSchema>();

                    // Each object kind contributes its owner and schema pair, added in this order:
                    // tables, views, functions, procedures, then table types. Constraints
                    // contribute nothing here.
                    foreach (PivotRunnerTable table in this.Tables)
                        _schemas.Add(new PivotRunnerSchema(table.SchemaOwner, table.Schema));

                    foreach (PivotRunnerView view in this.Views)
                        _schemas.Add(new PivotRunnerSchema(view.SchemaOwner, view.Schema));

                    foreach (PivotRunnerFunction function in this.Functions)
                        _schemas.Add(new PivotRunnerSchema(function.SchemaOwner, function.Schema));

                    foreach (PivotRunnerProcedure procedure in this.Procedures)
                        _schemas.Add(new PivotRunnerSchema(procedure.SchemaOwner, procedure.Schema));

                    foreach (PivotRunnerTableType type in this.TableTypes)
                        _schemas.Add(new PivotRunnerSchema(type.SchemaOwner, type.Schema));
                }
                return _schemas;
            }
        }

        /// <summary>
        /// Gets the constraints.
        /// </summary>
        /// <value>The constraints.</value>
        public virtual IList<PivotRunnerConstraint> Constraints
        {
            get
            {
                // Parsed once. The XPath predicate keeps only constraint elements that carry a
                // name attribute.
                if (_constraints == null)
                {
                    _constraints = new List<PivotRunnerConstraint>();

                    // The path is relative to the document element. For example, a root holding
                    // constraints/constraint name="PK_Order" yields one entry, and an unnamed
                    // constraint element is skipped. Each element goes through the virtual
                    // NewConstraint factory.
                    foreach (XmlElement element in this.PivotDocument.DocumentElement.SelectNodes("constraints/constraint[@name]"))
                        _constraints.Add(this.NewConstraint(element));
                }
                return _constraints;
            }
        }

        /// <summary>
        /// Gets the procedures.
        /// </summary>
        /// <value>The procedures.</value>
        public virtual IList<PivotRunnerProcedure> Procedures
        {
            get
            {
                if (_procedures == null)
                {
                    _procedures = new List<PivotRunnerProcedure>();

                    // Same pattern as Constraints: only procedure elements with a name attribute
                    // under procedures are kept, each built by NewProcedure.
                    foreach (XmlElement element in this.PivotDocument.DocumentElement.SelectNodes("procedures/procedure[@name]"))
                        _procedures.Add(this.NewProcedure(element));
                }
                return _procedures;
            }
        }

        /// <summary>
        /// Gets the functions.
        /// </summary>
        /// <value>The functions.</value>
        public virtual IList<PivotRunnerFunction> Functions
        {
            get
            {
                if (_functions == null)
                {
                    _functions = new List<PivotRunnerFunction>();

                    // Only function elements with a name attribute under functions are kept, each
                    // built by NewFunction.
                    foreach (XmlElement element in this.PivotDocument.DocumentElement.SelectNodes("functions/function[@name]"))
                        _functions.Add(this.NewFunction(element));
                }
                return _functions;
            }
        }

        /// <summary>
        /// Gets the views.
        /// </summary>
        /// <value>The views.</value>
        public virtual IList<PivotRunnerView> Views
        {
            get
            {
                if (_views == null)
                {
                    _views = new List<PivotRunnerView>();

                    // Only view elements with a name attribute under views are kept, each built by
                    // NewView.
                    foreach (XmlElement element in this.PivotDocument.DocumentElement.SelectNodes("views/view[@name]"))
                        _views.Add(this.NewView(element));
                }
                return _views;
            }
        }

        /// <summary>
        /// Gets the tables.
        /// </summary>
        /// <value>The tables.</value>
        public virtual IList<PivotRunnerTable> Tables
        {
            get
            {
                if (_tables == null)
                {
                    _tables = new List<PivotRunnerTable>();

                    // Only table elements with a name attribute under tables are kept. Each is
                    // built by NewTable and processed by Run in document order.
                    foreach (XmlElement element in this.PivotDocument.DocumentElement.SelectNodes("tables/table[@name]"))
                        _tables.Add(this.NewTable(element));
                }
                return _tables;
            }
        }

        /// <summary>
        /// Gets the table types.
        /// </summary>
        /// <value>The table types.</value>
        public virtual IList<PivotRunnerTableType> TableTypes
        {
            get
            {
                if (_tableTypes == null)
                {
                    _tableTypes = new List<PivotRunnerTableType>();

                    // Table types are read from the types/type elements, not from an element named
                    // after the property.
                    foreach (XmlElement element in this.PivotDocument.DocumentElement.SelectNodes("types/type[@name]"))
                        _tableTypes.Add(this.NewType(element));
                }
                return _tableTypes;
            }
        }

        /// <summary>
        /// Creates a new table type instance.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The new table type instance.</returns>
        protected virtual PivotRunnerTableType NewType(XmlElement element)
        {
            // The factories pass the runner itself to each object, so the object can reach back to
            // runner settings. A subclass overrides a factory to supply a derived object type.
            return new PivotRunnerTableType(this, element);
        }

        /// <summary>
        /// Creates a new function instance.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The new function instance.</returns>
        protected virtual PivotRunnerFunction NewFunction(XmlElement element)
        {
            // Override point for function objects; Functions calls it once per matching element.
            return new PivotRunnerFunction(this, element);
        }

        /// <summary>
        /// Creates a new view instance.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The new view instance.</returns>
        protected virtual PivotRunnerView NewView(XmlElement element)
        {
            // Override point for view objects; Views calls it once per matching element.
            return new PivotRunnerView(this, element);
        }

        /// <summary>
        /// Creates a new procedure instance.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The new procedure instance.</returns>
        protected virtual PivotRunnerProcedure NewProcedure(XmlElement element)
        {
            // Override point for procedure objects; Procedures calls it once per matching element.
            return new PivotRunnerProcedure(this, element);
        }

        /// <summary>
        /// Creates a new constraint instance.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The new constraint instance.</returns>
        protected virtual PivotRunnerConstraint NewConstraint(XmlElement element)
        {
            // Override point for constraint objects; Constraints calls it once per matching
            // element.
            return new PivotRunnerConstraint(this, element);
        }

        /// <summary>
        /// Creates a new table instance.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The new table instance.</returns>
        protected virtual PivotRunnerTable NewTable(XmlElement element)
        {
            // Override point for table objects; Tables calls it once per matching element.
            return new PivotRunnerTable(this, element);
        }

        /// <summary>
        /// Creates the column.
        /// </summary>
        /// <param name="column">The column.</param>
        protected virtual void CreateColumn(PivotRunnerColumn column)
        {
            // Adds one pivot column to a table that already exists in the database.
            if (column == null)
                throw new ArgumentNullException("column");

            // Rows matter because a NOT NULL column added to a table that holds rows needs a value
            // for those rows.
            bool hasRows = this.TableHasRows(column.Table.Schema, column.Table.Name);
            string addedDefaultName;
            // The automatic default is requested only when the table has rows and the column is
            // not nullable. For example, a NOT NULL int added to a table with rows gets a
            // temporary DFTmp_ default that fills them. The false argument means adding a column
            // does not raise ChangesCount.
            this.ExecuteNonQuery("ALTER TABLE " + column.Table.FullName + " ADD " + this.GetColumnDefinition(column, true, hasRows && !column.IsNullable, null, out addedDefaultName), false);
            // A generated temporary default is dropped right after the ADD. Existing rows keep the
            // filled value, and the column ends up with only the default the pivot declares, if
            // any.
            if (addedDefaultName != null)
                this.DropConstraint(column.Table.Schema, column.Table.Name, addedDefaultName);
        }

        /// <summary>
        /// Check if a given table has rows.
        /// </summary>
        /// <param name="schema">The schema.</param>
        /// <param name="name">The table name.</param>
        /// <returns>True if the table has at least one row, else false.</returns>
        protected virtual bool TableHasRows(string schema, string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            // Reads the table through GetFullName, so a null or empty schema means dbo. The reader
            // is disposed by the using block once the first row has been tried.
            using (IDataReader dr = this.Database.ExecuteReader("SELECT * FROM " + this.GetFullName(schema, name)))
            {
                // True as soon as one row can be read; an empty table gives false.
                return dr.Read();
            }
        }

        /// <summary>
        /// Execute non query and increment the changes counter.
        /// </summary>
        /// <param name="command">The command.</param>
        protected void ExecuteNonQuery(string command)
        {
            // This overload counts every successful statement as one change.
            this.ExecuteNonQuery(command, true);
        }

        /// <summary>
        /// Execute non query, optionally incrementing the changes counter.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="incrementChangesCount">Increment changes count.</param>
        protected virtual void ExecuteNonQuery(string command, bool incrementChangesCount)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            // The statement is logged before it runs, so a statement that fails still appears in
            // the log.
            this.Log("Execute: " + command);
            // Exceptions from the database propagate to the caller, and the counter is incremented
            // only after the statement succeeds.
            this.Database.ExecuteNonQuery(command);
            if (incrementChangesCount)
                this.ChangesCount++;
        }

        /// <summary>
        /// Updates the column.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="existingColumn">The existing column.</param>
        protected virtual void UpdateColumn(PivotRunnerColumn column, Column existingColumn)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            if (existingColumn == null)
                throw new ArgumentNullException("existingColumn");

            // Equivalent columns cause no statement at all and leave ChangesCount unchanged.
            if (column.IsEquivalent(existingColumn))
                return;

            // Recreation moves the data through a temporary column. For example, Price is added as
            // Price__temp, data is copied, Price is dropped, and Price__temp is renamed to Price.
            // Otherwise the column is changed in place with ALTER COLUMN further below.
            if (column.NeedsToBeRecreated(this.Database.Version, existingColumn))
            {
                // A column already carrying the __temp suffix is dropped first; otherwise the ADD
                // below fails with a duplicate column name.
                if (existingColumn.Parent.Columns.GetItem(column.Name + "__temp", this.StringComparison) != null)
                    this.DropColumn(column.Table.Schema, column.Table.Name, column.Name + "__temp");

                // The temporary column gets the same automatic default treatment as CreateColumn,
                // so a NOT NULL column can be added to a table that holds rows. The ADD itself is
                // not counted.
                bool hasRows = this.TableHasRows(column.Table.Schema, column.Table.Name);
                string addedDefaultName;
                this.ExecuteNonQuery("ALTER TABLE " + column.Table.FullName + " ADD " + this.GetColumnDefinition(column, true, hasRows && !column.IsNullable, "__temp", out addedDefaultName), false);

                // The identity flag is read once, before the copy is attempted.
                bool isIdentity = column.IsIdentity;
                try
                {
                    // For identity columns the copy is an INSERT ... SELECT into the temporary
                    // column with IDENTITY_INSERT switched on for the table. Other columns go
                    // through CopyColumn.
                    if (isIdentity)
                    {
                        this.ExecuteNonQuery("SET IDENTITY_INSERT " + column.Table.FullName + " ON", false);
                        string columnList = "INSERT INTO " + column.Table.FullName + "([" + column.Name + "__temp]) SELECT [" + column.Name + "] FROM " + column.Table.FullName + " TABLOCKX";
                        // Counted once; the decrement after the branch cancels it.
                        this.ExecuteNonQuery(columnList);

                    }
                    else
                    {
                        // CopyColumn issues a single UPDATE that copies every row and counts it
                        // once.
                        this.CopyColumn(column.Table.Schema, column.Table.Name, column.Name, column.Name + "__temp");
                    }

                    // Cancels the count from the copy statement, so the whole recreation nets
                    // exactly one change at the end.
                    this.ChangesCount--;
                }
                catch (Exception e)
                {
                    // If the copy fails, the error is logged and the temporary column is dropped,
                    // which counts one change. The original column is left as it was, and the
                    // method returns before any drop or rename.
                    this.Log("Error trying to copy column '" + column.Name + "' of table " + column.Table.FullName + " data: " + GalreToRuntimeException.GetAllMessages(e));
                    this.DropColumn(column.Table.Schema, column.Table.Name, column.Name + "__temp");
                    isIdentity = false;
                    return;
                }
                finally
                {
                    // The finally block runs after success and after the early return in the
                    // catch. SQL Server allows IDENTITY_INSERT to be on for only one table per
                    // session, so it is switched off here.
                    if (column.IsIdentity)
                        this.ExecuteNonQuery("SET IDENTITY_INSERT " + column.Table.FullName + " OFF", false);
                }

                // Count trace for a successful recreation: copy +1-1, drop +1-1, rename +1-1,
                // temporary default drop 0, then +1, giving a net of 1. The drops inside
                // DropColumn use uncounted statements.
                this.DropColumn(column.Table.Schema, column.Table.Name, column.Name);
                this.ChangesCount--;
                // sp_rename gives the temporary column the original name, so later steps and
                // dependent objects see the same column name.
                this.RenameColumn(column.Table.Schema, column.Table.Name, column.Name + "__temp", column.Name);
                this.ChangesCount--;
                if (addedDefaultName != null)
                    this.DropConstraint(column.Table.Schema, column.Table.Name, addedDefaultName);
                this.ChangesCount++;
            }
            else
            {
                // ALTER COLUMN fails while a default constraint depends on the column, so the
                // existing default is dropped first.
                if (existingColumn.DefaultName != null)
                    this.DropConstraint(column.Table.Schema, column.Table.Name, existingColumn.DefaultName);

                // Keys of this table that contain the column are dropped, and DropConstraint also
                // removes foreign keys that point at the table. These keys are not re-created
                // here; CheckConstraints, which Run calls after all tables, re-creates the pivot's
                // keys that are now missing.
                foreach (var refKey in this.GetColumnReferencingKeys(existingColumn.Parent.Schema, existingColumn.Parent.Name, existingColumn.Name))
                    this.DropConstraint(refKey.Parent.Schema, refKey.Parent.Name, refKey.Name);

                // No constraint clause is included, because ALTER COLUMN cannot carry one; the
                // default is re-added separately below. This statement counts as one change.
                this.ExecuteNonQuery("ALTER TABLE " + column.Table.FullName + " ALTER COLUMN " + this.GetColumnDefinition(column, false));

                // Only a default named in the pivot is re-added, under that name.
                if (column.DefaultName != null)
                {
                    string value;
                    // A formula default is inserted as written. A literal default is first passed
                    // through Column.ChangeType with the column's type name before being placed in
                    // DEFAULT (...).
                    if (column.IsDefaultValueFormula)
                        value = column.DefaultValue;
                    else
                        value = Column.ChangeType(column.TypeName, column.DefaultValue);
                    this.ExecuteNonQuery("ALTER TABLE " + column.Table.FullName + " ADD CONSTRAINT [" + column.DefaultName + "] DEFAULT (" + value + ") FOR [" + column.Name + "]");
                }
            }
        }

        /// <summary>
        /// Updates the table.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="existingTable">The existing table.</param>
        protected virtual void UpdateTable(PivotRunnerTable table, Table existingTable)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            if (existingTable == null)
                throw new ArgumentNullException("existingTable");

            // Unknown columns are dropped before pivot columns are added or altered. Each drop
            // counts one change.
            if (this.DropUnknownColumns)
            {
                foreach (Column existingColumn in existingTable.Columns)
                {
                    // A null result means the pivot table does not declare this database column.
                    PivotRunnerColumn pivotColumn = table.GetColumn(existingColumn.Name);
                    if (pivotColumn == null)
                        this.DropColumn(existingColumn.Parent.Schema, existingColumn.Parent.Name, existingColumn.Name);
                }
            }

            // Each pivot column is looked up in the database with StringComparison, so under the
            // default setting "price" matches "Price". Missing columns are created, and present
            // ones are updated.
            foreach (PivotRunnerColumn column in table.Columns)
            {
                Column existingColumn = (Column)existingTable.Columns.GetItem(column.Name, this.StringComparison);
                if (existingColumn == null)
                    this.CreateColumn(column);
                else
                    this.UpdateColumn(column, existingColumn);
            }
        }

        /// <summary>
        /// Updates the table type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="existingType">Type of the existing table.</param>
        protected virtual void UpdateTableType(PivotRunnerTableType type, SqlTableType existingType)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            if (existingType == null)
                throw new ArgumentNullException("existingTable");

            // A table type is replaced as a whole on any difference, because SQL Server cannot
            // alter a user-defined table type.
            bool equivalent = true;

            // Differing counts settle the result without comparing columns; for example, 3 pivot
            // columns against 4 database columns.
            if (type.Columns.Count != existingType.Columns.Count)
            {
                equivalent = false;
            }
            else
            {
                // First pass: every database column needs an equivalent pivot column of the same
                // name. The second pass checks the reverse, so a renamed column fails one of the
                // two passes even when the counts are equal.
                foreach (SqlTableTypeColumn existingColumn in existingType.Columns)
                {
                    PivotRunnerTableTypeColumn pivotColumn = type.GetColumn(existingColumn.Name);
                    if (pivotColumn == null || !pivotColumn.IsEquivalent(existingColumn))
                    {
                        equivalent = false;
                        break;
                    }
                }

                if (equivalent)
                {
                    foreach (PivotRunnerTableTypeColumn column in type.Columns)
                    {
                        SqlTableTypeColumn existingColumn = existingType.Columns.GetItem(column.Name, this.StringComparison);
                        if (existingColumn == null || !column.IsEquivalent(existingColumn))
                        {
                            equivalent = false;
                            break;
                        }
                    }
                }
            }

            if (!equivalent)
            {
                // Drop and create each count one change, so a replaced type adds 2 to
                // ChangesCount. An error from DROP TYPE propagates out of Run.
                this.ExecuteNonQuery("DROP TYPE " + type.FullName);
                this.CreateTableType(type);
            }
        }

        /// <summary>
        /// Normalizes the schema name.
        /// </summary>
        /// <param name="schema">The schema name.</param>
        /// <returns>Return the given schema name or the default sql server schema name if the given name is null or empty.</returns>
        public static string NormalizeSchema(string schema)
        {
            // Null or empty becomes dbo; for example, GetFullName(null, "Orders") yields
            // "[dbo].[Orders]".
            if (string.IsNullOrEmpty(schema))
                return "dbo";

            return schema;
        }

        /// <summary>
        /// Renames the column.
        /// </summary>
        /// <param name="tableSchema">The table schema.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="oldColumnName">Old name of the column.</param>
        /// <param name="newColumnName">New name of the column.</param>
        protected virtual void RenameColumn(string tableSchema, string tableName, string oldColumnName, string newColumnName)
        {
            if (tableName == null)
                throw new ArgumentNullException("tableName");

            if (oldColumnName == null)
                throw new ArgumentNullException("oldColumnName");

            if (newColumnName == null)
                throw new ArgumentNullException("newColumnName");

            // sp_rename receives the 'schema.table.column' path and the new name, with single
            // quotes doubled for the T-SQL literals. For example, table O'Hara becomes
            // 'dbo.O''Hara.Col'. The rename counts one change.
            this.ExecuteNonQuery("EXEC sp_rename '" + (NormalizeSchema(tableSchema) + "." + tableName + "." + oldColumnName).Replace("'", "''") + "', '" + newColumnName.Replace("'", "''") + "', 'COLUMN'");
        }

        /// <summary>
        /// Gets the database primary key.
        /// </summary>
        /// <param name="tableSchema">The table schema.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <returns>The primary key name, or null if none.</returns>
        protected virtual string GetDatabasePrimaryKey(string tableSchema, string tableName)
        {
            if (tableName == null)
                throw new ArgumentNullException("tableName");

            // Schema is normalized so a missing schema is searched as dbo.
            tableSchema = NormalizeSchema(tableSchema);

            // Table and schema names are embedded as literals with single quotes doubled. The
            // query matches key constraints of type PK whose parent object and schema names match.
            string sql = "SELECT * FROM sys.key_constraints WHERE type='PK' AND OBJECT_NAME(parent_object_id)='" + tableName.Replace("'", "''")
                + "' AND SCHEMA_NAME([schema_id])='" + tableSchema.Replace("'", "''") + "'";
            // The value comes from Database.ExecuteScalar with null as the second argument;
            // callers treat a null result as "no primary key".
            string keyName = this.Database.ExecuteScalar<string>(sql, null);

            return keyName;
        }

        /// <summary>
        /// Drops the constraint.
        /// </summary>
        /// <param name="tableSchema">The table schema.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="constraintName">Name of the constraint.</param>
        protected virtual void DropConstraint(string tableSchema, string tableName, string constraintName)
        {
            // Each top-level call starts a fresh set, which the recursive overload shares across
            // the whole cascade of drops.
            DistinctDictionary<string> dic = new DistinctDictionary<string>();
            DropConstraint(tableSchema, tableName, constraintName, dic);
        }

        /// <summary>
        /// Drops the constraint.
        /// </summary>
        /// <param name="tableSchema">The table schema.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="constraintName">Name of the constraint.</param>
        /// <param name="constraints">The constraints.</param>
        protected virtual void DropConstraint(string tableSchema, string tableName, string constraintName, DistinctDictionary<string> constraints)
        {
            // The full DROP command text is the key in the visited set. Two paths reaching the
            // same constraint on the same table produce the same text.
            string command = "ALTER TABLE " + this.GetFullName(tableSchema, tableName) + " DROP CONSTRAINT [" + constraintName + "]";
            // Returning on a repeat stops cycles, for example foreign keys on two tables that
            // reference each other.
            if (constraints.Contains(command))
                return;

            // The command is recorded before recursing, so a cycle meets it on the second visit
            // and stops there.
            constraints.Add(command);

            // Existence is checked by constraint name alone; if no such constraint exists, nothing
            // is executed.
            if (this.Database.ConstraintExists(constraintName) == false)
                return;

            // Foreign keys that reference the table owning this constraint are dropped first,
            // since SQL Server refuses to drop a key that a foreign key still references.
            // GetConstraintReferencingKeys yields every foreign key pointing at that table, not
            // only those using this constraint.
            foreach (Key refKey in this.GetConstraintReferencingKeys(constraintName))
            {
                this.DropConstraint(refKey.Parent.Schema, refKey.Parent.Name, refKey.Name, constraints);
            }

            // Constraint drops are not counted, so callers such as UpdateColumn can keep their own
            // count arithmetic.
            this.ExecuteNonQuery(command, false);
        }

        /// <summary>
        /// Drops the column.
        /// </summary>
        /// <param name="tableSchema">The table schema.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="columnName">Name of the column.</param>
        protected virtual void DropColumn(string tableSchema, string tableName, string columnName)
        {
            if (tableName == null)
                throw new ArgumentNullException("tableName");

            if (columnName == null)
                throw new ArgumentNullException("columnName");

            // The live database column is read to find its default constraint name; if the table
            // or column is missing, this step is skipped.
            Column column = this.GetColumn(tableSchema, tableName, columnName);
            if (column != null && column.DefaultName != null)
                this.DropConstraint(column.Parent.Schema, column.Parent.Name, column.DefaultName);

            // Keys containing the column must go before the column can be dropped, and each
            // DropConstraint also removes foreign keys pointing at the table.
            foreach (Key refKey in this.GetColumnReferencingKeys(tableSchema, tableName, columnName))
            {
                this.DropConstraint(refKey.Parent.Schema, refKey.Parent.Name, refKey.Name);
            }

            // The DROP COLUMN itself counts as one change.
            this.ExecuteNonQuery("ALTER TABLE " + this.GetFullName(tableSchema, tableName) + " DROP COLUMN [" + columnName + "]");
        }

        /// <summary>
        /// Copies the column data.
        /// </summary>
        /// <param name="tableSchema">The table schema.</param>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="sourceColumnName">Name of the source column.</param>
        /// <param name="destinationColumnName">Name of the destination column.</param>
        protected virtual void CopyColumn(string tableSchema, string tableName, string sourceColumnName, string destinationColumnName)
        {
            if (tableName == null)
                throw new ArgumentNullException("tableName");

            if (sourceColumnName == null)
                throw new ArgumentNullException("source");

            if (destinationColumnName == null)
                throw new ArgumentNullException("destination");

            // One UPDATE copies the source value into the destination for every row of the table,
            // counted once.
            this.ExecuteNonQuery("UPDATE " + this.GetFullName(tableSchema, tableName) + " SET [" + destinationColumnName + "] = [" + sourceColumnName + "]");
        }

        /// <summary>
        /// Gets the Sql Server column definition for the specified column.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="addConstraints">if set to <c>true</c> [add constraints].</param>
        /// <returns>The Sql Server column definition for the specified column.</returns>
        protected string GetColumnDefinition(PivotRunnerColumn column, bool addConstraints)
        {
            // Short form: no automatic default and no name suffix. CreateTable uses it with
            // constraints, and ALTER COLUMN uses it without.
            string defaultName;
            return this.GetColumnDefinition(column, addConstraints, false, null, out defaultName);
        }

        /// <summary>
        /// Gets the Sql Server column definition for the specified column.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <param name="addConstraints">if set to <c>true</c> [add constraints].</param>
        /// <param name="addAutomaticDefault">if set to <c>true</c> [add automatic default].</param>
        /// <param name="tempNameSufix">The temp name sufix.</param>
        /// <param name="addedDefaultName">The name of the automatically added default constraint, if any.</param>
        /// <returns>The Sql Server column definition for the specified column.</returns>
        protected virtual string GetColumnDefinition(PivotRunnerColumn column, bool addConstraints, bool addAutomaticDefault, string tempNameSufix, out string addedDefaultName)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            // The out value is cleared first, so it stays null unless a temporary default name is
            // generated below.
            addedDefaultName = null;

            StringBuilder sb = new StringBuilder();
            // The name is bracketed, with the optional suffix placed inside the brackets; for
            // example, Price with "__temp" gives "[Price__temp] ".
            sb.Append('[');
            sb.Append(column.Name);
            if (tempNameSufix != null)
                sb.Append(tempNameSufix);
            sb.Append(']');
            sb.Append(' ');

            // A computed column is written as "AS expression" only; type, identity, rowguid and
            // nullability are not emitted for it.
            if (column.ComputedText != null)
            {
                sb.Append("AS ");
                sb.Append(column.ComputedText);
            }
            else
            {
                sb.Append(column.FullTypeName);
                sb.Append(' ');

                // Seed and increment come from the document root attributes, each defaulting to 1,
                // giving "IDENTITY (1, 1) ".
                if (column.IsIdentity)
                    sb.Append("IDENTITY (" + this.IdentitySeed + ", " + this.IdentityIncrement + ") ");

                if (column.IsRowGuid)
                    sb.Append("ROWGUIDCOL ");

                // A finished example: "[Id] int IDENTITY (1, 1) NOT NULL".
                sb.Append(column.IsNullable ? "NULL" : "NOT NULL");
            }

            string defaultName = column.DefaultName;
            string defaultValue;
            // A formula default is used as text; any other default goes through Column.ChangeType
            // for the column type. The value is only emitted if a constraint clause is appended
            // below.
            if (column.IsDefaultValueFormula)
                defaultValue = column.DefaultValue;
            else
                defaultValue = Column.ChangeType(column.TypeName, column.DefaultValue);

            // Rowversion and identity columns are filled by the server and are never given a
            // default here. For other columns, requesting an automatic default forces the
            // constraint clause on.
            if (addAutomaticDefault)
                if (!column.IsRowVersion && !column.IsIdentity)
                {
                    addConstraints = true;
                    // A default already named in the pivot is kept with its own value, and
                    // addedDefaultName stays null, so the caller does not drop it afterwards.
                    if (defaultName == null)
                    {
                        // The generated name is DFTmp_ followed by the Guid in "N" format, which
                        // is 32 hex digits without hyphens. Its value comes from
                        // Column.GetDefaultValue for the column's type.
                        defaultName = "DFTmp_" + Guid.NewGuid().ToString("N");
                        addedDefaultName = defaultName;
                        defaultValue = Column.GetDefaultValue(column.TypeName);
                    }
                }

            // The clause is appended only when constraints are wanted and a name exists; for
            // example, a column Qty with default DF_Qty set to 0 gets " CONSTRAINT [DF_Qty]
            // DEFAULT (0)".
            if (addConstraints && defaultName != null)
                if (!column.IsRowVersion && !column.IsIdentity)
                    sb.Append(" CONSTRAINT [" + defaultName + "] DEFAULT (" + defaultValue + ")");

            return sb.ToString();
        }

        /// <summary>
        /// Gets the Sql Server column definition for the specified column.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>The Sql Server column definition for the specified column.</returns>
        protected virtual string GetTypeColumnDefinition(PivotRunnerTableTypeColumn column)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            // Table type columns are written with name, type and nullability only: no identity,
            // computed text or default.
            StringBuilder sb = new StringBuilder();
            sb.Append('[');
            sb.Append(column.Name);
            sb.Append(']');
            sb.Append(' ');
            sb.Append(column.FullTypeName);
            sb.Append(' ');
            sb.Append(column.IsNullable ? "NULL" : "NOT NULL");

            return sb.ToString();
        }

        /// <summary>
        /// Updates the instances.
        /// </summary>
        protected virtual void UpdateInstances()
        {
            // The instances element is optional; without it no data script runs.
            XmlElement instances = this.PivotDocument.DocumentElement.SelectSingleNode("instances") as XmlElement;
            if (instances == null)
                return;

            // Without a scriptName attribute this step does nothing.
            string scriptName = instances.GetAttribute<string>("scriptName");
            if (scriptName == null)
                return;

            Encoding encoding = null;

            // An encoding name, when given, is resolved by Encoding.GetEncoding; an unknown name
            // throws there, outside the try below. A null encoding leaves the choice to RunScript.
            string encodingString = instances.GetAttribute<string>("encoding");
            if (!string.IsNullOrEmpty(encodingString))
                encoding = Encoding.GetEncoding(encodingString);

            // The script is resolved next to the loaded pivot XML, which for archives is in the
            // extraction folder. A missing file is skipped silently.
            string filePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this._pivotFilePath), scriptName);
            if (!IOUtilities.FileExists(filePath))
                return;

            try
            {
                // Statements run by the script are not added to ChangesCount.
                this.Database.RunScript(filePath, StatementReaderOptions.RemoveCommentsOnlyStatements, encoding);
            }
            catch (Exception ex)
            {
                // Script errors are logged and not rethrown, so Run still goes on to the blob
                // step.
                this.Log("Error running '" + filePath + "' script: " + GalreToRuntimeException.GetAllMessages(ex));

                // When a unique-key violation appears anywhere in the exception chain, recovery
                // steps are added to the log; Log(null) ends them.
                if (HasUniqueViolation(ex))
                {
                    this.Log("This error can happen if original rows of a table with identity columns have been deleted. To fix this kind of error, you need to:");
                    this.Log(" 1. delete the offending row(s) or copy it somewhere for later reinsertion;");
                    this.Log(" 2. determine current identity value <x>, for example: DBCC CHECKIDENT (\"myschema.mytable\", NORESEED);");
                    this.Log(" 3. reset the identity to 0 for example: DBCC CHECKIDENT (\"myschema.mytable\", RESEED, 0);");
                    this.Log(" 4. run this tool again;");
                    this.Log(" 5. reset the identity to the value <x> determined in step 2. for example: DBCC CHECKIDENT (\"myschema.mytable\", RESEED, <x>).");
                    this.Log(null);
                }
            }
        }

        private static bool HasUniqueViolation(Exception e)
        {
            // Walks the InnerException chain recursively until a duplicate error is found or the
            // chain ends.
            if (e == null)
                return false;

            // A non-SQL exception reaches IsDuplicateException as null through the as-cast.
            if (GalreToDuplicateException.IsDuplicateException(e as SqlException))
                return true;

            return HasUniqueViolation(e.InnerException);
        }

        /// <summary>
        /// Updates the instances blobs.
        /// </summary>
        protected virtual void UpdateInstancesBlobs()
        {
            // Uses the same optional instances element as UpdateInstances.
            XmlElement instances = this.PivotDocument.DocumentElement.SelectSingleNode("instances") as XmlElement;
            if (instances == null)
                return;

            // The blobsName attribute names an XML file that lists the blob files to load.
            string blobsName = instances.GetAttribute<string>("blobsName");
            if (blobsName == null)
                return;

            // Resolved relative to the pivot XML folder; a missing file is skipped silently.
            string filePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(this._pivotFilePath), blobsName);
            if (!IOUtilities.FileExists(filePath))
                return;

            // Parse errors in the blobs file are not caught here and propagate out of Run.
            XmlDocument doc = new XmlDocument();
            doc.Load(filePath);
            // The context is fetched by a name derived from the database; for example, database
            // Sales gives "Pivot_Sales". Its connection string is set to the runner's own, so
            // blobs are written to the same database.
            GalreToContext context = GalreToContext.Get("Pivot_" + this.Database.Name);
            context.Configuration.ConnectionString = this.ConnectionString;
            // The pivot folder becomes the base path that NormalizeBlobFilePath uses for relative
            // blob file paths.
            this.RunBinaryLargeObjectScript(System.IO.Path.GetDirectoryName(this._pivotFilePath), doc, context);
        }

        /// <summary>
        /// Updates the view.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="existingView">The existing view.</param>
        protected virtual void UpdateView(PivotRunnerView view, View existingView)
        {
            if (view == null)
                throw new ArgumentNullException("view");

            if (existingView == null)
                throw new ArgumentNullException("existingView");

            // The definitions are compared with ordinal string equality, so any difference, even
            // in whitespace or case, triggers an ALTER.
            if (existingView.Definition == view.Definition)
                return;

            // The stored CREATE text is turned into ALTER; for example, "CREATE VIEW [dbo].[V] AS
            // ..." becomes "ALTER VIEW [dbo].[V] AS ...".
            this.ExecuteNonQuery(ChangeCreateToAlter(view.Definition));
        }

        /// <summary>
        /// Creates the view.
        /// </summary>
        /// <param name="view">The view.</param>
        protected virtual void CreateView(PivotRunnerView view)
        {
            if (view == null)
                throw new ArgumentNullException("view");

            // A view without definition text is only reported; nothing runs and nothing is
            // counted.
            if (string.IsNullOrEmpty(view.Definition))
            {
                this.Log("Warning: view " + view.FullName + " has not definition.");
                return;
            }

            // The definition runs as stored, which expects CREATE text.
            this.ExecuteNonQuery(view.Definition);
        }

        private static string ChangeCreateToAlter(string text)
        {
            // Null input gives null output.
            if (text == null)
                return null;

            // The prefix test ignores case but needs "CREATE " at the very start. Text with
            // anything before it, such as a leading comment or blank line, yields null, and
            // ExecuteNonQuery then throws ArgumentNullException.
            if (!text.StartsWith("CREATE ", StringComparison.OrdinalIgnoreCase))
                return null;

            // Only the first seven characters are replaced; for example, "create procedure p"
            // becomes "ALTER procedure p".
            return "ALTER " + text.Substring("CREATE ".Length);
        }

        /// <summary>
        /// Updates the function.
        /// </summary>
        /// <param name="function">The function.</param>
        /// <param name="existingFunction">The existing function.</param>
        protected virtual void UpdateFunction(PivotRunnerFunction function, Procedure existingFunction)
        {
            if (function == null)
                throw new ArgumentNullException("function");

            if (existingFunction == null)
                throw new ArgumentNullException("existingFunction");

            // Identical definition text means no statement is run.
            if (existingFunction.Definition == function.Definition)
                return;

            // An empty pivot definition is reported as a warning, and the database function is
            // left untouched.
            if (string.IsNullOrEmpty(function.Definition))
            {
                this.Log("Warning: function " + function.FullName + " has not definition.");
                return;
            }

            // Rewritten from CREATE to ALTER and counted as one change.
            this.ExecuteNonQuery(ChangeCreateToAlter(function.Definition));
        }

        /// <summary>
        /// Creates the function.
        /// </summary>
        /// <param name="function">The function.</param>
        protected virtual void CreateFunction(PivotRunnerFunction function)
        {
            // Creates a function absent from the database from its stored CREATE text.
            if (function == null)
                throw new ArgumentNullException("function");

            // An empty definition is only reported; nothing runs.
            if (string.IsNullOrEmpty(function.Definition))
            {
                this.Log("Warning: function " + function.FullName + " has not definition.");
                return;
            }

            this.ExecuteNonQuery(function.Definition);
        }

        /// <summary>
        /// Updates the procedure.
        /// </summary>
        /// <param name="procedure">The procedure.</param>
        /// <param name="existingProcedure">The existing procedure.</param>
        protected virtual void UpdateProcedure(PivotRunnerProcedure procedure, Procedure existingProcedure)
        {
            if (procedure == null)
                throw new ArgumentNullException("procedure");

            if (existingProcedure == null)
                throw new ArgumentNullException("existingProcedure");

            // Identical definition text means no statement is run.
            if (existingProcedure.Definition == procedure.Definition)
                return;

            // An empty pivot definition is reported as a warning, and the database procedure is
            // left untouched.
            if (string.IsNullOrEmpty(procedure.Definition))
            {
                this.Log("Warning: procedure " + procedure.FullName + " has not definition.");
                return;
            }

            // Rewritten from CREATE to ALTER and counted as one change.
            this.ExecuteNonQuery(ChangeCreateToAlter(procedure.Definition));
        }

        /// <summary>
        /// Creates the procedure.
        /// </summary>
        /// <param name="procedure">The procedure.</param>
        protected virtual void CreateProcedure(PivotRunnerProcedure procedure)
        {
            if (procedure == null)
                throw new ArgumentNullException("function");

            // An empty definition is only reported; nothing runs.
            if (string.IsNullOrEmpty(procedure.Definition))
            {
                this.Log("Warning: procedure " + procedure.FullName + " has not definition.");
                return;
            }

            // Runs the stored CREATE text and counts one change.
            this.ExecuteNonQuery(procedure.Definition);
        }

        /// <summary>
        /// Updates the constraint.
        /// </summary>
        /// <param name="constraint">The constraint.</param>
        /// <param name="existingConstraint">The existing constraint.</param>
        protected virtual void UpdateConstraint(PivotRunnerConstraint constraint, Key existingConstraint)
        {
            if (constraint == null)
                throw new ArgumentNullException("constraint");

            // Beyond checking its arguments nothing runs, so a constraint that already exists on
            // its parent table under the pivot's name is kept as it is.
            if (existingConstraint == null)
                throw new ArgumentNullException("existingConstraint");
        }

        /// <summary>
        /// Creates the constraint.
        /// </summary>
        /// <param name="constraint">The constraint.</param>
        protected virtual void CreateConstraint(PivotRunnerConstraint constraint)
        {
            if (constraint == null)
                throw new ArgumentNullException("constraint");

            StringBuilder sb = new StringBuilder();

            // Every constraint kind is added with ALTER TABLE on its parent table, whose schema is
            // normalized to dbo when missing.
            sb.Append("ALTER TABLE " + this.GetFullName(constraint.ParentSchema, constraint.ParentName));

            // Only a foreign key consults the row check; the other kinds skip it.
            if (constraint.ConstraintType == PivotRunnerConstraintType.ForeignKey)
            {
                bool hasRows = this.TableHasRows(constraint.ParentSchema, constraint.ParentName);
                // A foreign key on a table with rows is added WITH NOCHECK, so existing rows are
                // not validated and cannot make the ADD fail.
                if (hasRows)
                    sb.Append(" WITH NOCHECK");
            }

            sb.Append(" ADD CONSTRAINT [" + constraint.Name + "] ");

            switch (constraint.ConstraintType)
            {
                case PivotRunnerConstraintType.ForeignKey:
                    // Produces, for example, "FOREIGN KEY ([CustomerId]) REFERENCES <RefFullName>
                    // ([Id]) ON DELETE CASCADE", with the referenced name used exactly as the
                    // constraint supplies it.
                    sb.Append("FOREIGN KEY ");
                    sb.Append(GetColumnsList(constraint, constraint.ColumnsNames));
                    sb.Append(" REFERENCES " + constraint.RefFullName + " ");
                    sb.Append(GetColumnsList(constraint, constraint.RefColumnsNames));
                    if (constraint.IsCascadeDelete)
                        sb.Append(" ON DELETE CASCADE");
                    break;
                case PivotRunnerConstraintType.Unique:
                    sb.Append("UNIQUE ");
                    // The server default for UNIQUE is NONCLUSTERED, so a clustered key says so.
                    // A primary key below relies on its CLUSTERED default: appending null adds
                    // nothing.
                    sb.Append(constraint.IsClustered ? "CLUSTERED " : "NONCLUSTERED ");
                    sb.Append(GetColumnsList(constraint, constraint.ColumnsNames));
                    break;
                case PivotRunnerConstraintType.PrimaryKey:
                    sb.Append("PRIMARY KEY ");
                    sb.Append(constraint.IsClustered ? null : "NONCLUSTERED ");
                    sb.Append(GetColumnsList(constraint, constraint.ColumnsNames));
                    break;
                default:
                    // Any other constraint type throws before a single statement has been
                    // executed.
                    throw new NotSupportedException();
            }

            // A table holds only one primary key, so an existing one, whatever its name, is
            // dropped first. Its DropConstraint also removes foreign keys pointing at the table.
            if (constraint.ConstraintType == PivotRunnerConstraintType.PrimaryKey)
            {
                string pkName = this.GetDatabasePrimaryKey(constraint.ParentSchema, constraint.ParentName);
                if (pkName != null)
                    this.DropConstraint(constraint.ParentSchema, constraint.ParentName, pkName);
            }

            // The ADD CONSTRAINT counts as one change.
            this.ExecuteNonQuery(sb.ToString());

            // A foreign key whose pivot Check flag is false is disabled after creation; the
            // decrement keeps the whole constraint at one counted change.
            if (constraint.ConstraintType == PivotRunnerConstraintType.ForeignKey && !constraint.Check)
            {
                this.ExecuteNonQuery("ALTER TABLE " + this.GetFullName(constraint.ParentSchema, constraint.ParentName) + " NOCHECK CONSTRAINT [" + constraint.Name + "]");
                this.ChangesCount--;
            }
        }

        private static string GetColumnsList(PivotRunnerConstraint constraint, IEnumerable<string> names)
        {
            // Builds a bracketed, comma-separated list; for example, ["A", "B"] gives "([A],
            // [B])", and no names gives "()".
            StringBuilder sb = new StringBuilder();

            foreach (string name in names)
            {
                if (sb.Length > 0)
                    sb.Append(", ");

                sb.Append("[");
                sb.Append(name);
                sb.Append("]");
            }

            return "(" + sb.ToString() + ")";
        }

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <param name="table">The table.</param>
        protected virtual void CreateTable(PivotRunnerTable table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            // Produces, for example, "CREATE TABLE [dbo].[T]", then "(", then tab-indented column
            // definitions joined by ",", then ")".
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("CREATE TABLE " + table.FullName);
            sb.AppendLine("(");

            // The counter puts a comma line break before every column except the first. A table
            // with no columns yields empty parentheses, which the server rejects.
            int i = 0;
            foreach (PivotRunnerColumn column in table.Columns)
            {
                if (i > 0)
                    sb.AppendLine(",");
                sb.Append('\t');
                // Declared defaults are written inline. No automatic default is needed, because a
                // newly created table has no rows.
                sb.Append(this.GetColumnDefinition(column, true));
                i++;
            }

            sb.AppendLine();
            sb.AppendLine(")");

            // The whole table counts as one change, however many columns it has.
            this.ExecuteNonQuery(sb.ToString());
        }

        /// <summary>
        /// Creates the table type.
        /// </summary>
        /// <param name="type">The type.</param>
        protected virtual void CreateTableType(PivotRunnerTableType type)
        {
            if (type == null)
                throw new ArgumentNullException("type");

            StringBuilder sb = new StringBuilder();
            // Produces "CREATE TYPE <full name> AS TABLE(" followed by the column lines and a
            // closing parenthesis.
            sb.AppendLine("CREATE TYPE " + type.FullName + " AS TABLE(");

            int i = 0;
            foreach (PivotRunnerTableTypeColumn column in type.Columns)
            {
                if (i > 0)
                    sb.AppendLine(",");
                sb.Append('\t');
                sb.Append(this.GetTypeColumnDefinition(column));
                i++;
            }

            sb.AppendLine();
            sb.AppendLine(")");

            // Creating a type counts one change; UpdateTableType's replacement path adds one more
            // for its DROP.
            this.ExecuteNonQuery(sb.ToString());
        }

        /// <summary>
        /// Checks the constraints.
        /// </summary>
        /// <param name="type">The type.</param>
        protected virtual void CheckConstraints(PivotRunnerConstraintType type)
        {
            // Only constraints of the requested type are processed, in document order.
            foreach (var item in this.Constraints)
            {
                if (item.ConstraintType == type)
                {
                    string parentName, parentSchema;
                    // Looks up the constraint by name; a null schema result means no such
                    // constraint exists yet, so it is created.
                    string schemaName = this.Database.GetConstraintTable(item.Name, out parentSchema, out parentName);
                    if (schemaName == null)
                    {
                        this.Log("Creating constraint '" + item.Name + "'.");
                        this.CreateConstraint(item);
                        continue;
                    }

                    // The name exists but its parent table cannot be found under the reported
                    // schema and name; the constraint is dropped by name and re-created.
                    Table parent = (Table)this.Database.GetTable(parentSchema, parentName, this.StringComparison);
                    if (parent == null)
                    {
                        this.DropConstraint(parentSchema, parentName, item.Name);
                        this.CreateConstraint(item);
                        continue;
                    }

                    // The parent table exists but does not list this name among its keys; the
                    // constraint is again dropped and re-created from the pivot.
                    Key existingConstraint = (Key)parent.Keys.GetItem(item.Name, this.StringComparison);
                    if (existingConstraint == null)
                    {
                        // Such drops also remove foreign keys pointing at the table. Because Run
                        // checks primary keys before foreign keys, the foreign key pass re-creates
                        // pivot foreign keys removed this way.
                        this.DropConstraint(parentSchema, parentName, item.Name);
                        this.CreateConstraint(item);
                        continue;
                    }

                    // A constraint found on its parent table is handed to UpdateConstraint.
                    this.UpdateConstraint(item, existingConstraint);
                }
            }
        }

        private static string NormalizeBlobFilePath(string basePath, string filePath)
        {
            // Rooted paths are kept as they are. A relative path is first tried against the
            // current directory; only if no file exists there is it combined with the base path,
            // for example "img\a.png" becomes "<base>\img\a.png".
            if (!Path.IsPathRooted(filePath) && !IOUtilities.FileExists(filePath))
                filePath = Path.Combine(basePath, filePath);
            return filePath;
        }

        /// <summary>
        /// Runs the binary large object from script.
        /// </summary>
        /// <param name="basePath">The base path.</param>
        /// <param name="doc">The document.</param>
        /// <param name="context">The context.</param>
        public virtual void RunBinaryLargeObjectScript(string basePath, XmlDocument doc, GalreToContext context)
        {
            if (basePath == null)
                throw new ArgumentNullException("basePath");
            
            // The base path must be absolute; a relative one is rejected with an ArgumentException
            // carrying no message.
            if (!System.IO.Path.IsPathRooted(basePath))
                throw new ArgumentException(null, "basePath");

            if (doc == null)
                throw new ArgumentNullException("doc");

            if (context == null)
                throw new ArgumentNullException("context");

            // The path is evaluated from the document node, so the root element must be Blobs and
            // each direct Blob child describes one file.
            foreach (XmlNode node in doc.SelectNodes("./Blobs/Blob"))
            {
                // Value holds the file to load; an entry without one is skipped.
                string filePath = node.GetAttribute("Value", (string)null).Nullify(true);
                if (filePath == null)
                    continue;

                filePath = NormalizeBlobFilePath(basePath, filePath);

                // A fresh blob object is made per element. Each option below is overridden only
                // when its attribute is present; otherwise the blob's own default stays.
                SqlServerBinaryLargeObject blob = new SqlServerBinaryLargeObject(context, null);
                string attributesColumnName = node.GetAttribute("AttributesColumnName", (string)null).Nullify(true);
                if (attributesColumnName != null)
                    blob.PersistenceOptions.AttributesColumnName = attributesColumnName;
                string contentTypeColumnName = node.GetAttribute("ContentTypeColumnName", (string)null).Nullify(true);
                if (contentTypeColumnName != null)
                    blob.PersistenceOptions.ContentTypeColumnName = contentTypeColumnName;
                string creationTimeUtcColumnName = node.GetAttribute("CreationTimeUtcColumnName", (string)null).Nullify(true);
                if (creationTimeUtcColumnName != null)
                    blob.PersistenceOptions.CreationTimeUtcColumnName = creationTimeUtcColumnName;
                string dataColumnName = node.GetAttribute("DataColumnName", (string)null).Nullify(true);
                if (dataColumnName != null)
                    blob.PersistenceOptions.DataColumnName = dataColumnName;
                string fileNameColumnName = node.GetAttribute("FileNameColumnName", (string)null).Nullify(true);
                if (fileNameColumnName != null)
                    blob.PersistenceOptions.FileNameColumnName = fileNameColumnName;
                string lastAccessTimeUtcColumnName = node.GetAttribute("LastAccessTimeUtcColumnName", (string)null).Nullify(true);
                if (lastAccessTimeUtcColumnName != null)
                    blob.PersistenceOptions.LastAccessTimeUtcColumnName = lastAccessTimeUtcColumnName;
                string lastWriteTimeUtcColumnName = node.GetAttribute("LastWriteTimeUtcColumnName", (string)null).Nullify(true);
                if (lastWriteTimeUtcColumnName != null)
                    blob.PersistenceOptions.LastWriteTimeUtcColumnName = lastWriteTimeUtcColumnName;
                string packageName = node.GetAttribute("PackageName", (string)null).Nullify(true);
                if (packageName != null)
                    blob.PersistenceOptions.PackageName = packageName;
                string schema = node.GetAttribute("Schema", (string)null).Nullify(true);
                if (schema != null)
                    blob.PersistenceOptions.Schema = schema;
                string loadChunkProcedureName = node.GetAttribute("LoadChunkProcedureName", (string)null).Nullify(true);
                if (loadChunkProcedureName != null)
                    blob.PersistenceOptions.LoadChunkProcedureName = loadChunkProcedureName;
                string loadChunkProcedureFullName = node.GetAttribute("LoadChunkProcedureFullName", (string)null).Nullify(true);
                if (loadChunkProcedureFullName != null)
                    blob.PersistenceOptions.LoadChunkProcedureFullName = loadChunkProcedureFullName;
                string loadMetaDataProcedureName = node.GetAttribute("LoadMetaDataProcedureName", (string)null).Nullify(true);
                if (loadMetaDataProcedureName != null)
                    blob.PersistenceOptions.LoadMetaDataProcedureName = loadMetaDataProcedureName;
                string loadMetaDataProcedureFullName = node.GetAttribute("LoadMetaDataProcedureFullName", (string)null).Nullify(true);
                if (loadMetaDataProcedureFullName != null)
                    blob.PersistenceOptions.LoadMetaDataProcedureFullName = loadMetaDataProcedureFullName;
                string loadProcedureName = node.GetAttribute("LoadProcedureName", (string)null).Nullify(true);
                if (loadProcedureName != null)
                    blob.PersistenceOptions.LoadProcedureName = loadProcedureName;
                string loadProcedureFullName = node.GetAttribute("LoadProcedureFullName", (string)null).Nullify(true);
                if (loadProcedureFullName != null)
                    blob.PersistenceOptions.LoadProcedureFullName = loadProcedureFullName;
                // The metadata mask is set for every element: from the attribute when present,
                // otherwise the combination of seven flags, Length, FileName, ContentType,
                // CreationTimeUtc, LastWriteTimeUtc, LastAccessTimeUtc and Attributes.
                blob.PersistenceOptions.MetaDatasMask = node.GetAttribute("MetaDatasMask", BinaryLargeObjectMetaDatas.Length | BinaryLargeObjectMetaDatas.FileName | BinaryLargeObjectMetaDatas.ContentType | BinaryLargeObjectMetaDatas.CreationTimeUtc | BinaryLargeObjectMetaDatas.LastWriteTimeUtc | BinaryLargeObjectMetaDatas.LastAccessTimeUtc | BinaryLargeObjectMetaDatas.Attributes);
                string saveChunkProcedureName = node.GetAttribute("SaveChunkProcedureName", (string)null).Nullify(true);
                if (saveChunkProcedureName != null)
                    blob.PersistenceOptions.SaveChunkProcedureName = saveChunkProcedureName;
                string saveChunkProcedureFullName = node.GetAttribute("SaveChunkProcedureFullName", (string)null).Nullify(true);
                if (saveChunkProcedureFullName != null)
                    blob.PersistenceOptions.SaveChunkProcedureFullName = saveChunkProcedureFullName;
                string saveMetaDataProcedureName = node.GetAttribute("SaveMetaDataProcedureName", (string)null).Nullify(true);
                if (saveMetaDataProcedureName != null)
                    blob.PersistenceOptions.SaveMetaDataProcedureName = saveMetaDataProcedureName;
                string saveMetaDataProcedureFullName = node.GetAttribute("SaveMetaDataProcedureFullName", (string)null).Nullify(true);
                if (saveMetaDataProcedureFullName != null)
                    blob.PersistenceOptions.SaveMetaDataProcedureFullName = saveMetaDataProcedureFullName;
                string saveProcedureName = node.GetAttribute("SaveProcedureName", (string)null).Nullify(true);
                if (saveProcedureName != null)
                    blob.PersistenceOptions.SaveProcedureName = saveProcedureName;
                string saveProcedureFullName = node.GetAttribute("SaveProcedureFullName", (string)null).Nullify(true);
                if (saveProcedureFullName != null)
                    blob.PersistenceOptions.SaveProcedureFullName = saveProcedureFullName;
                string sizeColumnName = node.GetAttribute("SizeColumnName", (string)null).Nullify(true);
                if (sizeColumnName != null)
                    blob.PersistenceOptions.SizeColumnName = sizeColumnName;

                // Only child elements with a non-empty Name attribute are used, and names are
                // added in document order.
                foreach (XmlNode child in node.SelectNodes("./IdentifierColumnName[@Name != '']"))
                    blob.PersistenceOptions.AddIdentifierColumnName(child.GetAttribute("Name", (string)null).Nullify(true));

                foreach (XmlNode child in node.SelectNodes("./LoadMetaDataParameterName[@Name != '']"))
                    blob.PersistenceOptions.AddLoadMetaDataParameterName(child.GetAttribute("Name", (string)null).Nullify(true));

                foreach (XmlNode child in node.SelectNodes("./LoadParameterName[@Name != '']"))
                    blob.PersistenceOptions.AddLoadParameterName(child.GetAttribute("Name", (string)null).Nullify(true));

                foreach (XmlNode child in node.SelectNodes("./SaveParameterName[@Name != '']"))
                    blob.PersistenceOptions.AddSaveParameterName(child.GetAttribute("Name", (string)null).Nullify(true));

                // Each identifier value is passed through ChangeType with the type named in the
                // Type attribute, which defaults to the full name of System.String.
                foreach (XmlNode child in node.SelectNodes("./IdentifierValue[@Name != '' and @Value != '']"))
                    blob.AddIdentifierValue(child.GetAttribute("Value", (string)null).ChangeType(child.GetAttribute("Type", typeof(string).FullName).Nullify(true)));

                try
                {
                    // A failed save is logged and the loop moves on to the next Blob element, so
                    // one bad file does not stop the others.
                    blob.Save(filePath);
                }
                catch (Exception e)
                {
                    this.Log("Error during blob save: " + GalreToRuntimeException.GetAllMessages(e));
                }
            }
        }

        /// <summary>
        /// Runs this instance.
        /// </summary>
        public virtual void Run()
        {
            // Fails before touching the database when no connection string is set.
            if (string.IsNullOrEmpty(this.ConnectionString))
                throw new GalreToSqlException(SR.GetString("pivotNoConnectionStrings"));

            // Documents newer than version 1.0 are refused: for example, version 1.1 is logged and
            // Run returns with no change made.
            if (this.DocumentVersion > PivotRunner.Version)
            {
                this.Log("This version of Pivot Runner (" + PivotRunner.Version + ") cannot run this document (" + this.DocumentVersion + ").");
                return;
            }

            this.Log("Pivot file was created on " + this.ProductInformation + ", V" + this.ProductVersion);

            // A different database product version only produces a warning; the run continues.
            if (this.Database.ProductVersion != this.ProductVersion)
                this.Log("Warning: the current database version is different: " + this.Database.ProductVersion);

            this.Log(null);
            this.Log("Checking database...");

            // Database.Create does not go through ExecuteNonQuery, so the change is counted by
            // hand.
            if (!this.Database.Exists)
            {
                this.Log("Creating database '" + this.Database.Name + "'.");
                this.Database.Create();
                this.ChangesCount++;
            }

            this.Log("Checking schemas...");

            string sql;
            // A schema is created only when the database lacks it; when GetCreateSchema yields
            // null, nothing runs for that schema.
            foreach (PivotRunnerSchema schema in this.Schemas)
            {
                if (!this.Database.SchemaExists(schema.Owner, schema.Name))
                {
                    sql = Database.GetCreateSchema(schema.Owner, schema.Name);
                    if (sql != null)
                        this.ExecuteNonQuery(sql);
                }
            }

            this.Log("Checking tables...");

            Table existingTable;
            // Tables and their columns are settled before any key, because keys need their columns
            // to exist.
            foreach (PivotRunnerTable table in this.Tables)
            {
                existingTable = (Table)this.Database.GetTable(table.Schema, table.Name, this.StringComparison);
                if (existingTable == null)
                {
                    this.Log("Creating table '" + table.FullName + "'.");
                    this.CreateTable(table);
                }
                else
                {
                    this.UpdateTable(table, existingTable);
                }
            }

            this.Log("Checking types...");

            SqlTableType existingTableType;
            // Types are created when missing, or replaced as a whole when they differ.
            foreach (PivotRunnerTableType type in this.TableTypes)
            {
                existingTableType = this.Database.GetTableType(type.Schema, type.Name);
                if (existingTableType == null)
                {
                    this.Log("Creating type '" + type.FullName + "'.");
                    this.CreateTableType(type);
                }
                else
                {
                    this.UpdateTableType(type, existingTableType);
                }
            }

            this.Log("Checking primary keys...");

            // Primary keys come first, so foreign keys dropped as a side effect of replacing them
            // are re-created in the next pass.
            this.CheckConstraints(PivotRunnerConstraintType.PrimaryKey);

            this.Log("Checking foreign keys...");

            this.CheckConstraints(PivotRunnerConstraintType.ForeignKey);

            this.Log("Checking unique keys...");

            this.CheckConstraints(PivotRunnerConstraintType.Unique);

            this.Log("Checking views...");

            View v;
            // Views run in document order after all tables; a view that selects from another view
            // needs that view either earlier in the document or already in the database.
            foreach (PivotRunnerView view in this.Views)
            {
                v = (View)this.Database.GetView(view.Schema, view.Name);
                if (v == null)
                {
                    this.Log("Creating view '" + view.FullName + "'.");
                    this.CreateView(view);
                }
                else
                {
                    this.UpdateView(view, v);
                }
            }

            this.Log("Checking functions...");

            Procedure f;
            foreach (PivotRunnerFunction function in this.Functions)
            {
                // Functions and procedures are looked up separately by procedure type, so a
                // function and a procedure with the same name are not confused.
                f = (Procedure)this.Database.GetProcedure(function.Schema, function.Name, ProcedureType.Function);
                if (f == null)
                {
                    this.Log("Creating function '" + function.FullName + "'.");
                    this.CreateFunction(function);
                }
                else
                {
                    this.UpdateFunction(function, f);
                }
            }

            this.Log("Checking procedures...");

            Procedure p;
            foreach (PivotRunnerProcedure procedure in this.Procedures)
            {
                p = (Procedure)this.Database.GetProcedure(procedure.Schema, procedure.Name, ProcedureType.Procedure);
                if (p == null)
                {
                    this.Log("Creating procedure '" + procedure.FullName + "'.");
                    this.CreateProcedure(procedure);
                }
                else
                {
                    this.UpdateProcedure(procedure, p);
                }
            }

            string changes;
            // The summary is fixed here, before instances and blobs run, so those steps never
            // appear in it. For example, 0 gives "No changes applied.", 1 gives "1 change
            // applied.", and 5 gives "5 changes applied.".
            if (this.ChangesCount == 0)
                changes = "No changes applied.";
            else if (this.ChangesCount == 1)
                changes = "1 change applied.";
            else
                changes = this.ChangesCount + " changes applied.";

            this.Log("Checking instances...");
            // Instance data runs only after every schema object exists, and its failures are
            // logged rather than thrown.
            this.UpdateInstances();

            this.Log("Checking instances blobs...");
            // Blob loading runs after the data script.
            this.UpdateInstancesBlobs();

            this.Log(null);

            this.Log("Finished. " + changes);
        }

        /// <summary>
        /// Gets a full name.
        /// </summary>
        /// <param name="schema">The schema.</param>
        /// <param name="name">The name.</param>
        /// <returns>The full name for the schema and name.</returns>
        public virtual string GetFullName(string schema, string name)
        {
            // Wraps schema and name in brackets after normalizing the schema; for example,
            // ("sales", "Order") gives "[sales].[Order]".
            return "[" + NormalizeSchema(schema) + "].[" + name + "]";
        }

        /// <summary>
        /// Gets a column.
        /// </summary>
        /// <param name="tableSchema">The table schema.</param>
        /// <param name="tableName">The table name.</param>
        /// <param name="columnName">The column name.</param>
        /// <returns>The column if found else null.</returns>
        public virtual Column GetColumn(string tableSchema, string tableName, string columnName)
        {
            if (tableName == null)
                throw new ArgumentNullException("name");

            if (columnName == null)
                throw new ArgumentNullException("name");

            // Returns null when the table is missing; both table and column lookups use
            // StringComparison.
            Table table = (Table)this.Database.GetTable(tableSchema, tableName, this.StringComparison);
            if (table == null)
                return null;

            return (Column)table.Columns.GetItem(columnName, this.StringComparison);
        }

        /// <summary>
        /// Gets all constraints that reference a given one.
        /// </summary>
        /// <param name="constraintName">The constraint name.</param>
        /// <returns>All constraints that reference the specified constraint name.</returns>
        public virtual IEnumerable<Key> GetConstraintReferencingKeys(string constraintName)
        {
            // As an iterator, the lookup runs only when the caller enumerates. It yields every
            // foreign key that references the table owning the constraint.
            Table table = this.Database.GetConstraintTable(constraintName);
            if (table != null)
                foreach (Key key in table.ReferencingForeignKeys)
                    yield return key;
        }

        /// <summary>
        /// Gets all constraints that reference a given column.
        /// </summary>
        /// <param name="tableSchema">The table schema.</param>
        /// <param name="tableName">The table name.</param>
        /// <param name="columnName">The column name.</param>
        /// <returns>All constraints that reference the column.</returns>
        public virtual IEnumerable<Key> GetColumnReferencingKeys(string tableSchema, string tableName, string columnName)
        {
            // Because this is an iterator, these argument checks run when enumeration starts, not
            // when the method is called.
            if (tableName == null)
                throw new ArgumentNullException("name");

            if (columnName == null)
                throw new ArgumentNullException("name");

            // Only the named table's keys that hold the column are returned. Foreign keys of other
            // tables that reference one of them are dropped with it by DropConstraint.
            Table table = (Table)this.Database.GetTable(tableSchema, tableName, this.StringComparison);
            // A key qualifies when any of its columns matches by name, so a composite key
            // containing the column is included.
            if (table != null)
                foreach (Key key in table.Keys)
                    if (key.Columns.GetItem(columnName, this.StringComparison) != null)
                        yield return key;
        }

        /// <summary>
        /// Gets a table type instance.
        /// </summary>
        /// <param name="schema">The schema.</param>
        /// <param name="name">The name.</param>
        /// <returns>The table type instance.</returns>
        public virtual PivotRunnerTableType GetTableType(string schema, string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            // Reading the property forces the lazy load, so _tableTypes is no longer null when
            // Find runs.
            var dummy = this.TableTypes;

            return _tableTypes.Find(
                delegate(PivotRunnerTableType type)
                {
                    // Matches only when the type's FullName text equals what GetFullName builds,
                    // compared with StringComparison; for example, (null, "T") is compared against
                    // "[dbo].[T]".
                    return string.Compare(type.FullName, this.GetFullName(schema, name), this.StringComparison) == 0;
                }
            );
        }

        /// <summary>
        /// Gets a table instance.
        /// </summary>
        /// <param name="schema">The schema.</param>
        /// <param name="name">The name.</param>
        /// <returns>The table instance.</returns>
        public virtual PivotRunnerTable GetTable(string schema, string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            // Forces the lazy load of Tables before the private list is searched.
            var dummy = this.Tables;

            return _tables.Find(
                delegate(PivotRunnerTable t)
                {
                    // Same full-name comparison as GetTableType, so the table's FullName must use
                    // the bracketed form built by GetFullName.
                    return string.Compare(t.FullName, this.GetFullName(schema, name), this.StringComparison) == 0;
                }
            );
        }

        /// <summary>
        /// Gets a PK table instance.
        /// </summary>
        /// <param name="schema">The schema.</param>
        /// <param name="name">The name.</param>
        /// <returns>The constraint.</returns>
        public virtual PivotRunnerConstraint GetPrimarykey(string schema, string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            // Forces the lazy load of Constraints before the private list is searched.
            var dummy = this.Constraints;

            return _constraints.Find(delegate(PivotRunnerConstraint c)
                {
                    // Find returns the first constraint in document order whose ParentFullName
                    // matches; ConstraintType is not tested here.
                    return string.Compare(c.ParentFullName, this.GetFullName(schema, name), this.StringComparison) == 0;
                }
            );
        }

        /// <summary>
        /// Pivot version.
        /// </summary>
        /// <value>The document version.</value>
        public virtual Version DocumentVersion
        {
            // Read from the root's version attribute on every access; Run compares it with
            // PivotRunner.Version.
            get { return this.PivotDocument.DocumentElement.GetAttribute<Version>("version"); }
        }

        /// <summary>
        /// Identity increment.
        /// </summary>
        /// <value>The identity increment.</value>
        public virtual int IdentityIncrement
        {
            // Read on each access, defaulting to 1; GetColumnDefinition places it second in
            // IDENTITY (seed, increment).
            get { return this.PivotDocument.DocumentElement.GetAttribute<int>("identityIncrement", 1); }
        }

        /// <summary>
        /// Identity seed.
        /// </summary>
        /// <value>The identity seed.</value>
        public virtual int IdentitySeed
        {
            // Read on each access, defaulting to 1; GetColumnDefinition places it first in
            // IDENTITY (seed, increment).
            get { return this.PivotDocument.DocumentElement.GetAttribute<int>("identitySeed", 1); }
        }

        /// <summary>
        /// Product version.
        /// </summary>
        /// <value>The product version.</value>
        public virtual string ProductVersion
        {
            // Compared by Run with the database's ProductVersion, where a difference only produces
            // a warning.
            get { return this.PivotDocument.DocumentElement.GetAttribute<string>("productVersion"); }
        }

        /// <summary>
        /// Product information.
        /// </summary>
        /// <value>The product information.</value>
        public virtual string ProductInformation
        {
            // Used only in the opening log line of Run.
            get { return this.PivotDocument.DocumentElement.GetAttribute<string>("productInformation"); }
        }

        /// <summary>
        /// Product name.
        /// </summary>
        /// <value>The product name.</value>
        public virtual string ProductName
        {
            get { return this.PivotDocument.DocumentElement.GetAttribute<string>("productName"); }
        }

        /// <summary>
        /// The model version.
        /// </summary>
        /// <value>The model version.</value>
        public virtual string ModelVersion
        {
            get { return this.PivotDocument.DocumentElement.GetAttribute<string>("modelVersion"); }
        }

        /// <summary>
        /// Creation date.
        /// </summary>
        /// <value>The creation date.</value>
        public virtual DateTime CreationDate
        {
            // Parsed from the root's utcDate attribute each time it is read.
            get { return this.PivotDocument.DocumentElement.GetAttribute<DateTime>("utcDate"); }
        }

        /// <summary>
        /// Gets a value indicating whether the PackageFilePath is an archive.
        /// </summary>
        /// <value>
        ///     <c>true</c> if this instance is an archive; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsPackageArchive
        {
            get
            {

                // The .parc extension is compared with ordinal equality, while .zip and .cab
                // ignore case.
                string extension = Path.GetExtension(PackageFilePath);
                return extension == PackageExtension || string.Compare(extension, ".zip", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(extension, ".cab", StringComparison.OrdinalIgnoreCase) == 0;
            }
        }

        /// <summary>
        /// Gets or sets the string comparison.
        /// </summary>
        /// <value>The string comparison.</value>
        public virtual StringComparison StringComparison { get; set; }

        /// <summary>
        /// Cleans temporary files.
        /// </summary>
        public virtual void CleanTempFiles()
        {
            // Plain XML packages are never extracted, so there is nothing to delete.
            if (!IsPackageArchive)
                return;

            // The first call deletes the extraction folder, and the second deletes the CFPivot
            // folder above it. Call this only after Run, because the instance script and blob
            // files are read from the extraction folder.
            IOUtilities.DirectoryDelete(Path.GetDirectoryName(this._pivotFilePath), true);
            IOUtilities.DirectoryDelete(Path.GetDirectoryName(Path.GetDirectoryName(this._pivotFilePath)), true);
        }

        /// <summary>
        /// Loads the package pivot document.
        /// </summary>
        protected virtual void LoadPivotDocument()
        {
            this.PivotDocument = new XmlDocument();

            if (this.IsPackageArchive)
            {
                // For example, a package model.parc extracts into the temp path under
                // CFPivot\model.
                var zipPath = Path.Combine(Path.GetTempPath(), "CFPivot\\" + Path.GetFileNameWithoutExtension(this.PackageFilePath));

                // The extractor is chosen from the sniffed format rather than the extension:
                // Cabinet goes through CabFile, and anything else is opened as a zip.
                var fileFormat = CompressionUtilities.SniffFileFormat(this.PackageFilePath, true);
                switch (fileFormat)
                {
                    case CompressionFileFormat.Cabinet:
                        using (var cab = new CabFile(this.PackageFilePath, CabFileMode.Open))
                        {
                            // Each entry path is checked by GetEntryPath, its folders are created,
                            // and the entry is streamed into a new file that other readers may
                            // open.
                            cab.EntryExtracting += (sender, e) => {
                                var path = GetEntryPath(zipPath, e.Entry.Name);
                                IOUtilities.PathCreateDirectory(path);
                                e.Entry.OutputStream = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
                            };
                            // After extraction, each file receives the entry's last write time.
                            cab.EntryExtracted += (sender, e) => 
                            {
                                var path = GetEntryPath(zipPath, e.Entry.Name);
                                File.SetLastWriteTime(path, e.Entry.LastWriteTime);
                            };
                            cab.ExtractEntries();
                        }
                        break;
                    default:
                        using (var zip = new ZipFile(this.PackageFilePath, default(ZipFile.Mode)))
                        {
                            // Zip entries are extracted into the same folder.
                            zip.GetFiles(zipPath);
                        }
                        break;
                }

                // The XML must sit at the top of the extraction folder, named after the package;
                // for example, model.parc gives model.xml.
                this._pivotFilePath = Path.Combine(zipPath, Path.ChangeExtension(Path.GetFileName(this.PackageFilePath), ".xml"));
            }
            else
            {
                this._pivotFilePath = this.PackageFilePath;
            }

            try
            {
                // Any load or parse failure is rethrown as GalreToSqlException with the
                // pivotInvalidDocument message, keeping the original error as the inner exception.
                this.PivotDocument.Load(this._pivotFilePath);
            }
            catch (Exception ex)
            {
                throw new GalreToSqlException(SR.GetString("pivotInvalidDocument"), ex);
            }

            // A document without a root element is rejected, since every collection and attribute
            // read starts from DocumentElement.
            if (this.PivotDocument.DocumentElement == null)
                throw new GalreToSqlException(SR.GetString("pivotInvalidDocument"));
        }

        private static string GetEntryPath(string basePath, string entryName)
        {
            // Both paths are made absolute, so ".." segments in the entry name are resolved before
            // the containment check.
            string fullBase = Path.GetFullPath(basePath);
            string path = Path.GetFullPath(Path.Combine(fullBase, entryName));
            // A trailing separator is added so that a sibling folder sharing the prefix, such as
            // model2 next to model, does not pass the test.
            if (!fullBase.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                fullBase += Path.DirectorySeparatorChar;

            // An entry name such as "..\other.txt" resolves outside the folder and throws the
            // invalid document error.
            if (!path.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
                throw new GalreToSqlException(SR.GetString("pivotInvalidDocument"));

            return path;
        }

        /// <summary>
        /// Log a message.
        /// </summary>
        /// <param name="value">Message text.</param>
        protected virtual void Log(object value)
        {
            // Without a logger, messages are dropped. Log(null) is used for blank lines, and what
            // the logger does with null is up to IServiceHost.
            if (this.Logger != null)
                this.Logger.Log(value);
        }
    }
}
