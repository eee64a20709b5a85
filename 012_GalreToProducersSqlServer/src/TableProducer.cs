/*
 * Generates T-SQL script text for SQL Server tables from a persistence model and writes CREATE,
 * DROP and ALTER statements to a TextWriter. ProduceCreate writes a full CREATE TABLE with primary
 * key, unique constraints and an optional clustered index. ProduceDiffs compares the model table
 * with the table read from the producer's Database, writes column adds, alters and drops, then
 * rebuilds primary and unique keys. Most changes go through ProduceConstraintDrop, which resolves
 * a constraint's real table, drops foreign keys that reference that table and writes a guarded
 * DROP CONSTRAINT. Settings and the warning sink come from the shared SqlServerProducer, and
 * warnings are also left in the script as SQL comments.
 */
using System;
using System.IO;
using GalreTo.Model;
using GalreTo.Model.Persistence;
using GalreTo.Producers.SqlServer.Resources;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Database.Management.SqlServer;
using GalreTo.Runtime.Utilities;
using Column = GalreTo.Model.Persistence.Column;
using Table = GalreTo.Model.Persistence.Table;
using SqlServerColumn = GalreTo.Runtime.Database.Management.SqlServer.Column;
using SqlServerKey = GalreTo.Runtime.Database.Management.SqlServer.Key;
using SqlServerTable = GalreTo.Runtime.Database.Management.SqlServer.Table;

namespace GalreTo.Producers.SqlServer
{
  /// <summary>
  /// Represents an SQL Server database schema table producer.
  /// </summary>
  public class TableProducer
    {
        #region Fields

        /// <summary>
        /// Shared producer that supplies the database snapshot used for diffs, the target version
        /// flags, type mapping and sizing, identity and decimal settings, and the event sink for
        /// warnings. Every instance method reads it; the static helpers receive it as a parameter
        /// instead.
        /// </summary>
        private readonly SqlServerProducer _sqlServerProducer;

        /// <summary>
        /// Outcome of ProduceConstraintDrop, which callers use to decide whether to re-add a
        /// constraint after dropping it.
        /// </summary>
        internal enum DropConstraintResult
        {
            /// <summary>
            /// The guarded drop statement was written.
            /// </summary>
            Ok,
            /// <summary>
            /// No table name was passed and none could be resolved through the database snapshot,
            /// so nothing was written.
            /// </summary>
            TableDoesNotExist,
            /// <summary>
            /// The constraint is the unique index used by the table's full-text index; only a
            /// warning comment was written and the constraint stays in place.
            /// </summary>
            FullTextIndexReference
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TableProducer"/> class.
        /// </summary>
        /// <param name="sqlServerProducer">The SQL Server producer.</param>
        public TableProducer(SqlServerProducer sqlServerProducer)
        {
            // A null producer is rejected here because every instance method dereferences the
            // field without checking it.
            if (sqlServerProducer == null)
                throw new ArgumentNullException("sqlServerProducer");

            _sqlServerProducer = sqlServerProducer;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Produces the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="table">The table.</param>
        public void ProduceDrop(TextWriter writer, Table table)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (table == null)
                throw new ArgumentNullException("table");

            // The owner comes from SqlServerProducer.GetOwner; the output is an IF EXISTS check on
            // a user table, then DROP TABLE and GO, so running the script when the table is absent
            // does nothing.
            ProduceTableDrop(writer, SqlServerProducer.GetOwner(table), table.Name);
        }

        /// <summary>
        /// Produces the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="table">The table.</param>
        public void ProduceCreate(TextWriter writer, Table table)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (table == null)
                throw new ArgumentNullException("table");

            // A table with no columns is not written at all: a warning event is raised and the
            // same text is left in the script as a SQL comment, so the script still runs.
            if (table.Columns.Count == 0)
            {
                string warningMessage = "Table '" + table.Name + "' has no columns. Cannot create a table without columns.";
                _sqlServerProducer._producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent(warningMessage, _sqlServerProducer.Producer.DisplayName));

                writer.WriteLine("/* WARNING: " + warningMessage + " */");
                return;
            }

            //already produced by SqlServerProducer but just in case (for instance if Table is not produced by SqlServerProducer).
            if (table.PrimaryKey != null)
                ProduceConstraintDrop(writer, _sqlServerProducer, SqlServerProducer.GetOwner(table), table.Name, SqlServerProducer.GetOwner(table.PrimaryKey), SqlServerProducer.GetConstraintName(table.PrimaryKey));

            //produce drop (constraints only, useful when producing table diff)
            foreach (Column column in table.Columns)
            {
                // Passing false for autoDefault means only columns with an explicit default value
                // get a drop of their default constraint; because the table name is passed as
                // null, that drop is written only when the database snapshot can locate the
                // constraint's table.
                ProduceColumnDropConstraint(_sqlServerProducer, writer, column, false);
            }

            //produce create (table)
            ProduceHeader(writer, SqlServerProducer.GetOwner(table), table.Name);

            // count drives comma placement: each item after the first writes its comma at the end
            // of the previous line before starting a new line, so no trailing comma is left before
            // the closing parenthesis.
            int count = 0;

            string hint = SqlServerProducer.GetHint(table);
            // On a SQL Azure target, a table with no column annotated as clustered gets its
            // primary key declared CLUSTERED, replacing any hint from GetHint, so the table still
            // ends up with a clustered index.
            if ((_sqlServerProducer.TargetVersion & TargetVersion.SqlAzure) == TargetVersion.SqlAzure && !HasAtLeastOneClusteredIndex(table))
                hint = "CLUSTERED";

            // The leading space lets the hint be appended directly after PRIMARY KEY; a null hint
            // concatenates as nothing.
            if (hint != null)
                hint = " " + hint;

            foreach (Column column in table.Columns)
            {
                if (count > 0)
                    writer.Write(",");
                count++;

                writer.WriteLine();
                ProduceColumn(_sqlServerProducer, writer, column, false, false);
            }

            // The primary key is written inside the CREATE TABLE body, and the comma written here
            // ends the last column line. For a key PK_X over Id the output reads CONSTRAINT [PK_X]
            // PRIMARY KEY plus hint, an opening parenthesis line, the column list and a closing
            // parenthesis.
            if (table.PrimaryKey != null)
            {
                writer.WriteLine(",");
                writer.WriteLine(" CONSTRAINT [" + SqlServerProducer.GetConstraintName(table.PrimaryKey) + "] PRIMARY KEY" + hint);
                writer.WriteLine(" (");
                count = 0;
                foreach (Column column in table.PrimaryKey.Columns)
                {
                    if (count > 0)
                        writer.Write(",");
                    count++;

                    writer.WriteLine();
                    writer.Write("  [" + column.Name + "]");
                }

                writer.WriteLine();
                // The ON [PRIMARY] filegroup clause is left out for SQL Azure targets; on other
                // targets the key is placed on the PRIMARY filegroup.
                if ((_sqlServerProducer.TargetVersion & TargetVersion.SqlAzure) == TargetVersion.SqlAzure)
                    writer.Write(" )");
                else
                    writer.Write(" ) ON [PRIMARY]");
            }

            // Unique and type-unique constraints are also written inline. hint is recomputed from
            // each constraint, so the primary key hint and the Azure CLUSTERED override do not
            // carry over to them.
            foreach (Constraint constraint in table.Constraints)
            {
                if (constraint.ConstraintType == ConstraintType.Unique || constraint.ConstraintType == ConstraintType.TypeUnique)
                {
                    hint = SqlServerProducer.GetHint(constraint);
                    if (hint != null)
                        hint = " " + hint;

                    writer.WriteLine(",");
                    writer.WriteLine(" CONSTRAINT [" + SqlServerProducer.GetConstraintName(constraint) + "] UNIQUE" + hint);
                    writer.WriteLine(" (");
                    count = 0;
                    foreach (Column column in constraint.Columns)
                    {
                        if (count > 0)
                            writer.Write(",");
                        count++;

                        writer.WriteLine();
                        writer.Write("  [" + column.Name + "]");
                    }

                    if ((_sqlServerProducer.TargetVersion & TargetVersion.SqlAzure) == TargetVersion.SqlAzure)
                        writer.Write(" )");
                    else
                        writer.Write(" ) ON [PRIMARY]");
                }
            }

            // Ends the last body line before ProduceFooter writes the closing parenthesis and GO.
            writer.WriteLine();

            ProduceFooter(writer);

            // Columns annotated as clustered get a separate index after the table is created,
            // named CL_ plus owner and table name, listing those columns in table column order.
            // For columns A (clustered), B and C (clustered) in dbo.T the output is CREATE
            // CLUSTERED INDEX [CL_dbo_T] ON [dbo].[T] ( [A], [C]); followed by GO.
            if (HasAtLeastOneClusteredIndex(table))
            {
                string tableOwner = SqlServerProducer.GetOwner(table);
                writer.Write("CREATE CLUSTERED INDEX [CL_" + tableOwner + "_" + table.Name + "] ON [" + SqlServerProducer.GetOwner(table) + "].[" + table.Name + "] (");
                count = 0;
                foreach (Column column in table.Columns)
                {
                    if (IsClustered(column))
                    {
                        if (count > 0)
                            writer.Write(',');
                        count++;

                        writer.Write(" [" + column.Name + "]");
                    }
                }

                writer.Write(");");
                writer.WriteLine();
                writer.WriteLine("GO");
                writer.WriteLine();
            }
        }

        /// <summary>
        /// Produces the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="table">The table.</param>
        public void ProduceDiffs(TextWriter writer, Table table)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (table == null)
                throw new ArgumentNullException("table");

            // The existing table is looked up in the producer's database snapshot by schema and
            // name with the producer's string comparison; the cast expects the snapshot to return
            // the SQL Server table type.
            SqlServerTable existingTable = (SqlServerTable)_sqlServerProducer.Database.GetTable(table.Schema, table.Name, _sqlServerProducer.StringComparison);

            // When the table does not exist yet, the full create script is the whole diff.
            if (existingTable == null)
            {
                ProduceCreate(writer, table);
                return;
            }

            Column column;
            //update/create
            foreach (Column tableColumn in table.Columns)
            {
                // Each model column is compared with its database counterpart and gets at most one
                // kind of change: an add, a drop and re-add, or an alter of the whole column
                // definition.
                ProduceColumnAlter(writer, existingTable, tableColumn);
            }

            //drop
            if (_sqlServerProducer.MustDropUnusedColumns)
            {
                // Only when the producer is set to drop unused columns, each database column with
                // no model column of the same name is dropped with its constraints, after a marker
                // comment.
                foreach (SqlServerColumn existingColumn in existingTable.Columns)
                {
                    // The lookup uses producer.StringComparison, the same comparison used when
                    // altering columns.
                    column = null;
                    foreach (Column candidate in table.Columns)
                    {
                        if (string.Equals(candidate.Name, existingColumn.Name, _sqlServerProducer.StringComparison))
                        {
                            column = candidate;
                            break;
                        }
                    }
                    if (column == null)
                    {
                        writer.WriteLine("/* column '" + existingColumn.Name + "' is not defined */");
                        ProduceColumnDrop(writer, SqlServerProducer.GetOwner(table), table.Name, existingColumn);
                    }
                }
            }

            // The primary key is rebuilt only when the model defines one; an existing key is left
            // alone when the model has none.
            if (table.PrimaryKey != null)
                ProduceDiffsPrimaryKey(writer, existingTable, table);

            // Unique constraints are dropped and re-created on every diff, even when unchanged.
            ProduceUniqueKeys(writer, _sqlServerProducer, table);
        }

        private void ProduceDiffsPrimaryKey(TextWriter writer, SqlServerTable existingTable, Table table)
        {
            #region produce primary key

            // On SQL Azure nothing but a comment is written for the key when either the model's
            // key name or the existing key name refers to a clustered index in the database.
            if ((_sqlServerProducer.TargetVersion & TargetVersion.SqlAzure) == TargetVersion.SqlAzure)
            {
                //you cannot drop a clustered index on SQL Azure because its a required index if the table has no other clustered index.
                bool clustered = false;
                string name = SqlServerProducer.GetConstraintName(table.PrimaryKey);
                if (_sqlServerProducer.Database.IsClusteredIndex(name))
                    clustered = true;
                else if (existingTable.PrimaryKey != null && _sqlServerProducer.Database.IsClusteredIndex(existingTable.PrimaryKey.Name))
                    clustered = true;

                if (clustered)
                {
                    writer.WriteLine("/* table '" + existingTable.FullName + "' primary key is related to a clustered index and cannot be changed on SQL Azure */");
                    return;
                }
            }

            // The existing key is first dropped under its current name on the existing table; the
            // result of this call is not used.
            if (existingTable.PrimaryKey != null)
                ProduceConstraintDrop(writer, _sqlServerProducer, existingTable.Owner, existingTable.Name, existingTable.Owner, existingTable.PrimaryKey.Name);

            TableProducer.DropConstraintResult constraintDropResult;
            // When the names differ, a constraint already carrying the model's key name may also
            // exist and is dropped on the existing table; when they match, the table is passed as
            // null so the drop depends on the snapshot locating the constraint. Each drop is
            // wrapped in IF EXISTS, so repeating the drop of a constraint already removed does
            // nothing at run time.
            if (existingTable.PrimaryKey != null && existingTable.PrimaryKey.Name != SqlServerProducer.GetConstraintName(table.PrimaryKey))
                constraintDropResult = ProduceConstraintDrop(writer, _sqlServerProducer, existingTable.Owner, existingTable.Name, SqlServerProducer.GetOwner(table.PrimaryKey), SqlServerProducer.GetConstraintName(table.PrimaryKey)); //already dropped
            else
                constraintDropResult = ProduceConstraintDrop(writer, _sqlServerProducer, null, null, SqlServerProducer.GetOwner(table.PrimaryKey), SqlServerProducer.GetConstraintName(table.PrimaryKey));

            //create primary key
            if (constraintDropResult==DropConstraintResult.FullTextIndexReference)
                return;

            // Only a full-text reference stops the key from being re-added; Ok and
            // TableDoesNotExist both continue here. The hint comes from the table as in
            // ProduceCreate, but without the SQL Azure CLUSTERED override.
            string hint = SqlServerProducer.GetHint(table);
            if (hint != null)
                hint = " " + hint;

            //add primary key
            writer.WriteLine("ALTER TABLE [" + SqlServerProducer.GetOwner(table) + "].[" + table.Name + "] ADD CONSTRAINT [" + SqlServerProducer.GetConstraintName(table.PrimaryKey) + "] PRIMARY KEY" + hint);
            writer.WriteLine("(");
            int count = 0;
            foreach (Column column in table.PrimaryKey.Columns)
            {
                if (count > 0)
                    writer.Write(",");
                count++;

                writer.WriteLine();
                writer.Write(" [" + column.Name + "]");
            }

            writer.WriteLine();
            // Unlike the inline form in ProduceCreate, the closing line ends with a newline
            // because it finishes a standalone statement.
            if ((_sqlServerProducer.TargetVersion & TargetVersion.SqlAzure) == TargetVersion.SqlAzure)
                writer.WriteLine(" )");
            else
                writer.WriteLine(" ) ON [PRIMARY]");

            #endregion
        }

        /// <summary>
        /// For each unique or type-unique constraint in the model, writes a drop and, only when
        /// that drop returned Ok, re-adds the constraint with ALTER TABLE ADD CONSTRAINT. A
        /// constraint serving the full-text index is left unchanged. No GO follows the add.
        /// </summary>
        private void ProduceUniqueKeys(TextWriter writer, SqlServerProducer producer, Table table)
        {
            #region produce unique index

            DropConstraintResult constraintDropResult;

            string hint;
            foreach (Constraint constraint in table.Constraints)
            {
                if (constraint.ConstraintType == ConstraintType.Unique || constraint.ConstraintType == ConstraintType.TypeUnique)
                {
                    hint = SqlServerProducer.GetHint(constraint);
                    if (hint != null)
                        hint = " " + hint;

                    // Because table.Name is passed, this call returns TableDoesNotExist only when
                    // the snapshot resolves the constraint with no table name.
                    constraintDropResult = ProduceConstraintDrop(writer, producer, SqlServerProducer.GetOwner(table), table.Name, SqlServerProducer.GetOwner(constraint), SqlServerProducer.GetConstraintName(constraint));

                    if (constraintDropResult == DropConstraintResult.Ok)
                    {
                        writer.WriteLine("ALTER TABLE [" + SqlServerProducer.GetOwner(table) + "].[" + table.Name + "] ADD CONSTRAINT [" + SqlServerProducer.GetConstraintName(constraint) + "] UNIQUE" + hint);
                        writer.WriteLine("(");
                        int count = 0;
                        foreach (Column i in constraint.Columns)
                        {
                            if (count > 0)
                                writer.Write(",");
                            count++;

                            writer.WriteLine();
                            writer.Write("  [" + i.Name + "]");
                        }

                        if ((_sqlServerProducer.TargetVersion & TargetVersion.SqlAzure) == TargetVersion.SqlAzure)
                            writer.WriteLine(" )");
                        else
                            writer.WriteLine(" ) ON [PRIMARY]");
                    }
                }
            }

            #endregion
        }

        /// <summary>
        /// Checks run in a fixed order and the first difference found writes its change and
        /// returns: missing column, computed text, data type, nullability, identity, default value,
        /// width, then decimal precision and scale. When the existing column is identity and the
        /// model column is not, the method does not return, so later checks can still write an
        /// alter.
        /// </summary>
        private void ProduceColumnAlter(TextWriter writer, SqlServerTable table, Column column)
        {
            #region produce column altering

            // The column is matched by name with the producer's comparison, the same one
            // ProduceDiffs uses when deciding which database columns to drop.
            SqlServerColumn existingColumn = (SqlServerColumn)table.Columns.GetItem(column.Name, _sqlServerProducer.StringComparison);

            if (existingColumn == null)
            {
                writer.WriteLine("/* column '" + column.Name + "' was not found in table '" + table.Name + "'. */");
                ProduceColumnAlterAdd(writer, table, column);
                return;
            }

            // A change of computed expression, including a change between computed and stored, is
            // not altered in place: the column is dropped and added again, so any data in it is
            // not kept.
            string computedText = SqlServerProducer.GetComputedText(column);
            if (existingColumn.ComputedText != computedText)
            {
                writer.WriteLine("/* column '" + existingColumn.Name + "', old computedText: " + existingColumn.ComputedText + ", new computedText: " + computedText + "*/");
                ProduceColumnDrop(writer, SqlServerProducer.GetOwner(column.Table), column.Table.Name, existingColumn);
                ProduceColumnAlterAdd(writer, table, column);
                return;
            }

            // For types that HasNumericPrecisionAndScale accepts, the size text is appended in
            // parentheses so IsSameType compares the full type text against the database type.
            string sqlDataType = _sqlServerProducer.GetSqlDataType(column);
            if (SqlServerProducer.HasNumericPrecisionAndScale(sqlDataType))
            {
                string sqlSize = _sqlServerProducer.GetSqlSize(column);
                if (sqlSize != null)
                    sqlDataType = sqlDataType + '(' + sqlSize + ')';
            }
            if (!SqlServerProducer.IsSameType(existingColumn.GalreToType.DataType, sqlDataType))
            {
                writer.WriteLine("/* column '" + existingColumn.Name + "', old datatype: " + existingColumn.GalreToType.DataType +
                                        ", new datatype: " + sqlDataType + "*/");
                ProduceColumnAlter(writer, existingColumn, column);
                return;
            }

            if (existingColumn.IsNullable != column.IsNullable)
            {
                writer.WriteLine("/* column '" + existingColumn.Name + "', old allows nulls:" + existingColumn.IsNullable + ", new allow nulls: " + column.IsNullable + "*/");
                ProduceColumnAlter(writer, existingColumn, column);
                return;
            }

            if (existingColumn.IsIdentity != _sqlServerProducer.IsIdentity(column))
            {
                writer.WriteLine("/* column '" + existingColumn.Name + "', old identity:" + existingColumn.IsIdentity +
                                        ", new identity: " + _sqlServerProducer.IsIdentity(column) + "*/");

                // An existing identity column that the model no longer marks as identity is
                // rebuilt as a plain int column through ProduceIdentityDrop.
                if (existingColumn.IsIdentity)
                {
                    ProduceIdentityDrop(writer, existingColumn);//also drops default
                }
                else
                {
                    // The opposite direction, making an existing column an identity, is only
                    // reported as a warning event and a script comment, and the remaining checks
                    // are skipped.
                    string msg = "Existing database column '" + existingColumn.Name + "' is not identity while model column '" + column.DisplayName + "' is.";

                    msg += " Cannot drop or create IDENTITY on existing columns. You need to do it manually using temp tables or deleting the table.";
                    _sqlServerProducer._producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent(msg, _sqlServerProducer.Producer.DisplayName));
                    writer.WriteLine("/* WARNING: " + msg + " */");
                    return;
                }
            }

            // Default values are compared only when the model declares one, so a default present
            // only in the database causes no change here.
            if (column.DefaultValue != null)
            {
                string existingDefaultValue = null;
                // SQL Server stores default definitions wrapped in parentheses; one outer pair is
                // removed here and StripParens removes any further pairs. A stored "((0))" becomes
                // "(0)" here, then "0", which matches a model default of "0".
                if (existingColumn.HasDefault && existingColumn.DefaultValue != null)
                {
                    existingDefaultValue = existingColumn.DefaultValue.ToString().Trim();
                    if (existingDefaultValue.StartsWith("(") && existingDefaultValue.EndsWith(")"))
                        existingDefaultValue = existingDefaultValue.Substring(1, existingDefaultValue.Length - 2);
                }

                if (!IsSameDefaultValue(existingDefaultValue, column.DefaultValue))
                {
                    writer.WriteLine("/* column '" + existingColumn.Name + "', old default:/" + existingDefaultValue + "/, new default:/" + column.DefaultValue + "/ */");
                    ProduceColumnAlter(writer, existingColumn, column);
                    return;
                }
            }

            // Length is compared only for types that HasWidth reports as sized, using the database
            // MaxLength against the model Size.
            if (SqlServerProducer.HasWidth(sqlDataType) && existingColumn.MaxLength != column.Size)
            {
                writer.WriteLine("/* column '" + existingColumn.Name + "', old length:" + existingColumn.MaxLength + ", new length: " + column.Size + "*/");
                ProduceColumnAlter(writer, existingColumn, column);
                return;
            }

            // Decimal columns are compared against the producer-wide DecimalPrecision and
            // DecimalScale, not a per-column value, so every decimal column is altered when those
            // settings change.
            if (sqlDataType == "decimal" && (existingColumn.GalreToType.Precision != _sqlServerProducer.DecimalPrecision || existingColumn.GalreToType.Scale != _sqlServerProducer.DecimalScale))
            {
                writer.WriteLine("/* column '" + existingColumn.Name + "', old scale / precision:" + existingColumn.GalreToType.Scale + "," + existingColumn.GalreToType.Precision + ", new scale / precision: " + _sqlServerProducer.DecimalScale + "," + _sqlServerProducer.DecimalPrecision + "*/");
                ProduceColumnAlter(writer, existingColumn, column);
                return;
            }
            #endregion
        }

        /// <summary>
        /// Strips enclosing parentheses, then returns null if result is null or empty, otherwise returns
        /// result.trim() (meaning the unstripped result can contain leading or trailing whitespace as well).
        /// </summary>
        /// <param name="text">The text to process.</param>
        /// <returns>The same value but without whitespaces or null if value is empty.</returns>
        private static string StripParens(string text)
        {
            // Null and empty both give null, so IsSameDefaultValue treats a missing and an empty
            // default as equal.
            if (string.IsNullOrEmpty(text))
                return null;

            // Recursion peels one matching outer pair per call: "((abc))" becomes "(abc)" and then
            // "abc".
            if (text.StartsWith("(") && text.EndsWith(")"))
                return StripParens(text.Substring(1, text.Length - 2));

            return ConvertUtilities.Nullify(text, true);
        }
        /// <summary>
        /// Takes two nullable strings then returns true if both strings are null or if both strings are the same ignoring case, otherwise returns false.
        /// </summary>
        /// <param name="oldValue">Old default value, typically [dbo].([sysobjects].[xtype]) but can be null.</param>
        /// <param name="newValue">New default value, typically ''0'' or null.</param>
        /// <returns>Indicates if both default values are supposed to be the same.</returns>
        private static bool IsSameDefaultValue(string oldValue, string newValue)
        {
            // Both sides are normalized the same way before comparing, so a different depth of
            // parentheses between stored and model text is not a change. Example: old "((1))" and
            // new "1" both become "1" and match; old null with new "0" gives false.
            oldValue = StripParens(oldValue);
            newValue = StripParens(newValue);
            if (oldValue == null)
                return (newValue == null);
            else if (newValue == null)
                return false;
            else
                return String.Compare(oldValue, newValue, StringComparison.OrdinalIgnoreCase) == 0;
        }
        /// <summary>
        /// Writes a drop for the default constraint named by column.DefaultName. Both branches drop
        /// the same name; the second covers the default that ProduceColumn adds for non-nullable,
        /// non-rowversion columns when autoDefault is set. The table arguments are null, so only a
        /// constraint the database snapshot can locate is dropped.
        /// </summary>
        private static void ProduceColumnDropConstraint(SqlServerProducer producer, TextWriter writer, Column column, bool autoDefault)
        {
            string sqlDataType = producer.GetSqlDataType(column);

            if (column.DefaultValue != null)
                ProduceConstraintDrop(writer, producer, null, null, SqlServerProducer.GetOwner(column.Table), column.DefaultName);
            else if (autoDefault && !column.IsNullable && sqlDataType != "rowversion")
                ProduceConstraintDrop(writer, producer, null, null, SqlServerProducer.GetOwner(column.Table), column.DefaultName);
        }
        /// <summary>
        /// Returns true after writing " [Name] AS expression" when the column is computed, telling
        /// the caller to write nothing else for it; otherwise writes nothing and returns false.
        /// </summary>
        private static bool WriteComputedText(TextWriter writer, Column column)
        {
            string computedText = SqlServerProducer.GetComputedText(column);
            if (computedText == null)
                return false;

            writer.Write(" [" + column.Name + "] AS " + computedText);
            return true;
        }
        /// <summary>
        /// Writes one column definition, with no line break, for a CREATE TABLE body or, with
        /// tableType set, a table-type body. The order is name, type, size or decimal precision and
        /// scale, collation, identity, nullability, default constraint and ROWGUIDCOL. For a
        /// non-identity, non-nullable table column with a model default, the text ends with NOT
        /// NULL CONSTRAINT [DefaultName] DEFAULT (value).
        /// </summary>
        internal static void ProduceColumn(SqlServerProducer producer, TextWriter writer, Column column, bool autoDefault, bool tableType)
        {
            if (WriteComputedText(writer, column))
                return;

            string sqlDataType = producer.GetSqlDataType(column);

            // In table-type mode a rowversion column is written as a nullable binary(8) column and
            // nothing else is appended.
            if (tableType && string.Compare("rowversion", sqlDataType, StringComparison.OrdinalIgnoreCase) == 0)
            {
                writer.Write(" [" + column.Name + "] [binary] (8) NULL");
                return;
            }

            writer.Write(" [" + column.Name + "] [" + sqlDataType + "]");

            // Decimal uses the producer-wide precision and scale; other types get a size only when
            // GetSqlSize returns one.
            if (sqlDataType == "decimal")
                writer.Write(" (" + producer.DecimalPrecision + "," + producer.DecimalScale + ")");
            else
            {
                var sqlSize = producer.GetSqlSize(column);
                if (sqlSize != null)
                {
                    writer.Write(" (" + sqlSize + ")");
                }
            }

            string collationName = producer.GetCollationName(column, sqlDataType);
            if (!string.IsNullOrEmpty(collationName))
            {
                writer.Write(" COLLATE ");
                writer.Write(collationName);
            }


            // Identity is written only for table columns, with the producer's seed and increment.
            if ((tableType == false) && producer.IsIdentity(column))
                writer.Write(" IDENTITY (" + producer.IdentitySeed + ", " + producer.IdentityIncrement + ")");

            // An identity column is written NOT NULL even when the model marks it nullable.
            if (column.IsNullable && !producer.IsIdentity(column))
                writer.Write(" NULL");
            else
                writer.Write(" NOT NULL");

            // Defaults are skipped for identity columns and in table-type mode. With autoDefault,
            // a non-nullable, non-rowversion column without a model default gets a constraint
            // whose value comes from its data type.
            if ((tableType == false) && !producer.IsIdentity(column))
            {
                if (column.DefaultValue != null)
                    writer.Write(" CONSTRAINT [" + column.DefaultName + "] DEFAULT (" + producer.GetSqlDefaultValue(column) + ")");
                else if (autoDefault && !column.IsNullable && sqlDataType != "rowversion")
                    writer.Write(" CONSTRAINT [" + column.DefaultName + "] DEFAULT (" + SqlServerProducer.GetSqlDefaultValue(sqlDataType) + ")");
            }

            // ROWGUIDCOL is added for Guid columns annotated as row guid; CheckMultipleRowGuids
            // checks that at most one column of a table qualifies.
            if (IsRowGuidColumn(column))
                writer.Write(" ROWGUIDCOL");
        }

        /// <summary>
        /// Writes the statements that drop one named constraint and reports the outcome. Before the
        /// drop, every foreign key recorded as referencing the table is dropped, since SQL Server
        /// will not drop a primary or unique key that a foreign key still references; this happens
        /// whatever the constraint kind, defaults included. Each statement checks sysobjects first,
        /// so the script runs when objects are already gone.
        /// </summary>
        internal static DropConstraintResult ProduceConstraintDrop(TextWriter writer, SqlServerProducer producer, string tableOwner, string tableName, string constraintOwner, string constraintName)
        {
            string realTableOwner;
            string realTableName;

            if (producer.Database != null)
            {
                // When the snapshot knows the constraint, its recorded owner and table replace the
                // arguments, so callers may pass null for the table and rely on this lookup.
                string constraintType = producer.Database.GetConstraintTable(constraintName, out realTableOwner, out realTableName);
                if (constraintType != null)
                {
                    tableName = realTableName;
                    tableOwner = realTableOwner;
                }
            }

            // Without a snapshot match or a caller-supplied table name there is no table to drop
            // against, so nothing is written.
            if (tableName == null)
                return DropConstraintResult.TableDoesNotExist;

            SqlServerTable existingTable = null;

            bool writtenLine = false;

            if (producer.Database != null)
            {
                existingTable = (SqlServerTable)producer.Database.GetTable(tableOwner, tableName, producer.StringComparison);
                if (existingTable != null)
                {
                    // The name comparison ignores case. A key serving as the full-text index's
                    // unique index cannot be dropped while that index exists, so a warning comment
                    // is written and the caller is told to leave it.
                    if (string.Compare(existingTable.FullTextIndexName, constraintName, true) == 0)
                    {
                        writer.WriteLine("/* WARNING: cannot drop constraint '" + constraintName + "' because it is used as the unique index for full text */");
                        return DropConstraintResult.FullTextIndexReference;
                    }

                    foreach (SqlServerKey referencingKey in existingTable.ReferencingForeignKeys)
                    {
                        writtenLine = true;
                        writer.WriteLine("IF EXISTS (SELECT * FROM [dbo].[sysobjects] WHERE id = object_id(N'[" + referencingKey.Parent.Owner + "]." + referencingKey.FullName + "') AND parent_obj = object_id(N'" + referencingKey.Parent.OwnerFullName + "'))");
                        writer.WriteLine(" ALTER TABLE " + referencingKey.Parent.OwnerFullName + " DROP CONSTRAINT " + referencingKey.FullName);
                    }

                    // The owner recorded on the database table replaces the one passed in.
                    tableOwner = existingTable.Owner;
                }
            }

            // With no owner from the caller or the snapshot, dbo is used.
            if (tableOwner == null)
                tableOwner = "dbo";

            // When no referencing foreign key was written, a comment records the constraint and
            // table names that were used.
            if (!writtenLine)
                writer.WriteLine("/* no fk for '" + constraintName + "', tableName='" + tableName + "' table='" + (existingTable != null ? existingTable.Name : "null") + "' */");

            // The IF EXISTS check matches the constraint by owner-qualified name and requires its
            // parent to be the same table, so a same-named constraint on another table is not
            // dropped. GO ends the batch.
            writer.WriteLine("IF EXISTS (SELECT * FROM [dbo].[sysobjects] WHERE id = object_id(N'[" + tableOwner + "].[" + constraintName + "]') AND parent_obj = object_id(N'[" + tableOwner + "].[" + tableName + "]'))");
            writer.WriteLine(" ALTER TABLE [" + tableOwner + "].[" + tableName + "] DROP CONSTRAINT [" + constraintName + "]");
            writer.WriteLine("GO");

            return DropConstraintResult.Ok;
        }

        /// <summary>
        /// Drops one existing column together with what blocks the drop: all foreign keys owned by
        /// the table, then the column's default constraint, then each primary, foreign or unique
        /// key whose column list contains the column, and finally ALTER TABLE DROP COLUMN with no
        /// trailing GO. Nothing in this method re-creates the dropped foreign keys.
        /// </summary>
        private void ProduceColumnDrop(TextWriter writer, string owner, string tableName, SqlServerColumn column)
        {
            if (_sqlServerProducer.Database != null)
            {
                SqlServerTable existingTable = (SqlServerTable)_sqlServerProducer.Database.GetTable(owner, tableName, _sqlServerProducer.StringComparison);

                if (existingTable != null)
                {
                    // This loop covers every foreign key the table owns, not only those using the
                    // column.
                    foreach (SqlServerKey referencingKey in existingTable.ForeignKeys)
                    {
                        writer.WriteLine("IF EXISTS (SELECT * FROM [dbo].[sysobjects] WHERE id = object_id(N'[" + referencingKey.Parent.Owner + "]." + referencingKey.FullName + "') AND OBJECTPROPERTY(id, N'IsForeignKey') = 1)");
                        writer.WriteLine(" ALTER TABLE " + referencingKey.Parent.OwnerFullName + " DROP CONSTRAINT " + referencingKey.FullName);
                    }
                }
            }

            writer.WriteLine("/* drop column '" + column.Name + "', table '" + tableName + "', default:'" + column.DefaultValue + "' */");

            if (column.DefaultName != null)
            {
                writer.WriteLine("/* DRI column '" + column.Name + "', default '" + column.DefaultName + "' */");
                // The default is dropped on the owner and table passed in, which the snapshot
                // lookup in ProduceConstraintDrop may replace.
                ProduceConstraintDrop(writer, _sqlServerProducer, owner, tableName, column.Parent.Owner, column.DefaultName);
            }

            foreach (SqlServerKey key in column.Parent.Keys)
            {
                if (key.Columns.Contains(column.Name))
                {
                    if (key.IsForeign || key.IsPrimary || key.IsUnique)
                        ProduceConstraintDrop(writer, _sqlServerProducer, owner, tableName, owner, key.Name);
                }
            }

            writer.WriteLine("ALTER TABLE [" + owner + "].[" + tableName + "] DROP COLUMN [" + column.Name + "]");
        }

        /// <summary>
        /// Decides whether a column may be changed with ALTER COLUMN. The computed answer is false
        /// when another column of the same table has a computed expression containing this column's
        /// bracketed name; a computed "[Price] * [Qty]" blocks altering Price. XML attributes can
        /// override it: "alter-" plus the column name on the table when the column has no property,
        /// otherwise "alter" on the property element, each defaulting to the computed answer. A
        /// null column gives true.
        /// </summary>
        private static bool CanAlterColumn(Column column)
        {
            if (column == null)
                return true;

            bool result = true;

            string columnName = "[" + column.Name + "]";
            foreach (Column columnCurrent in column.Table.Columns)
            {
                if (columnCurrent != column)
                {
                    string computedText = SqlServerProducer.GetComputedText(columnCurrent);
                    if (!string.IsNullOrEmpty(computedText))
                    {
                        // Matching is a case-insensitive substring search for "[Name]", so an
                        // unbracketed reference in the expression does not count.
                        if (computedText.IndexOf(columnName, StringComparison.OrdinalIgnoreCase) >= 0)//computed text depends on this column
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }

            if (column.Property == null)
                return Utilities.GetXmlAttribute<bool>(column.Table, "alter-" + column.Name, result);

            return Utilities.GetXmlAttribute<bool>(column.Property.Element, "alter", result);
        }

        /// <summary>
        /// Writes an ALTER COLUMN that rewrites the whole column definition from the model. When
        /// the change is not allowed, the column is either dropped and re-added if
        /// MustForceColumnAlter is set, or a warning opens a SQL comment and the rest of the plan
        /// is written to a buffer that is appended inside that comment, so the script shows the
        /// intended statements without running them.
        /// </summary>
        private void ProduceColumnAlter(TextWriter writer, SqlServerColumn existingColumn, Column column)
        {
            #region produce alter

            string sqlDataType = _sqlServerProducer.GetSqlDataType(column);

            StringWriter memoryColumnAlterPlan = null;
            TextWriter realWriter = writer;

            SqlServerTable existingTable = existingColumn.Parent;

            string dataTypeWithoutPrecisionAndScale = SqlServerProducer.GetDataTypeWithoutPrecisionAndScale(existingColumn.GalreToType.DataType);
            // CanBeAltered gets the existing type with precision and scale removed; a null result
            // means no error, and the rowguid, computed and CanAlterColumn checks run only while
            // no error is set.
            string alterError = SqlServerProducer.CanBeAltered(_sqlServerProducer.TargetVersion, dataTypeWithoutPrecisionAndScale, sqlDataType, _sqlServerProducer.MustForceColumnAlter);
            if (alterError == null && existingColumn.IsRowGuid)
                alterError = "Cannot alter existing column '" + existingColumn.Name + "' because it is a rowguidcol.";
            if (alterError == null && existingColumn.IsComputed)
                alterError = "Cannot alter existing column '" + existingColumn.Name + "' because it is computed.";
            if (alterError == null && !CanAlterColumn(column))
                alterError = "Cannot alter existing column '" + existingColumn.Name + "' because it has been configured not to be altered or it has dependent columns.";

            if (alterError != null)
            {
                if (_sqlServerProducer.MustForceColumnAlter)
                {
                    // Forcing replaces the column by dropping and adding it, so its existing data
                    // is not carried over.
                    ProduceColumnDrop(writer, SqlServerProducer.GetOwner(column.Table), column.Table.Name, existingColumn);
                    ProduceColumnAlterAdd(writer, existingTable, column);
                    return;
                }

                _sqlServerProducer._producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent(alterError, _sqlServerProducer.Producer.DisplayName));
                writer.WriteLine("/* WARNING: " + alterError);
                memoryColumnAlterPlan = new StringWriter();
                // From here on writer points at the buffer, while realWriter keeps the caller's
                // writer.
                writer = memoryColumnAlterPlan;
            }

            // An existing non-rowversion column is not converted to rowversion by ALTER COLUMN:
            // with MustForceColumnAlter it is dropped and re-added on the real writer, otherwise
            // the plan is buffered and commented out as above.
            if ((sqlDataType == "rowversion") && (existingColumn.GalreToType.DataType != "rowversion"))
            {
                if (_sqlServerProducer.MustForceColumnAlter)
                {
                    if (memoryColumnAlterPlan != null)
                        writer.WriteLine("*/");

                    ProduceColumnDrop(realWriter, SqlServerProducer.GetOwner(column.Table), column.Table.Name, existingColumn);
                    ProduceColumnAlterAdd(realWriter, existingTable, column);
                    return;
                }

                alterError = "Existing column '" + existingColumn.Name + "' datatype is '" + existingColumn.GalreToType.DataType + "'. Configuration disallows altering to 'rowversion' column type (the attribute 'forceColumnAlter' is set to false).";
                _sqlServerProducer._producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent(alterError, _sqlServerProducer.Producer.DisplayName));
                writer.WriteLine("/* WARNING: " + alterError);
                memoryColumnAlterPlan = new StringWriter();
                writer = memoryColumnAlterPlan;
            }

            #region produce primary key

            //alter column is not supported with keys so we need to drop them first

            foreach (SqlServerKey key in existingColumn.Parent.Keys)
            {
                // Primary, unique and foreign keys whose column list contains the column are
                // dropped before the alter, since ALTER COLUMN fails on key columns; this method
                // does not re-create them.
                if (key.Columns.Contains(existingColumn.Name))
                {
                    if (key.IsUnique || key.IsForeign || key.IsPrimary)
                        ProduceConstraintDrop(writer, _sqlServerProducer, SqlServerProducer.GetOwner(column.Table), column.Table.Name, SqlServerProducer.GetOwner(column.Table), key.Name);
                }
            }

            #endregion

            #region produce alter column

            // Before a column becomes NOT NULL, existing NULLs are replaced by the default value
            // for the existing data type, because ALTER COLUMN NOT NULL fails while any row holds
            // NULL. The update is skipped when the new type is rowversion or the existing column
            // is computed.
            if (!column.IsNullable && sqlDataType != "rowversion" && !existingColumn.IsComputed)
            {
                string value = SqlServerProducer.GetSqlDefaultValue(existingColumn.GalreToType.DataType);

                writer.WriteLine("UPDATE [" + SqlServerProducer.GetOwner(column.Table) + "].[" + column.Table.Name + "] SET [" + existingColumn.Name + "] = " + value + " WHERE [" + existingColumn.Name + "] IS NULL");
            }

            // A bound default constraint also blocks ALTER COLUMN, so the existing default is
            // dropped under its current name, and the model's default name is dropped as well in
            // case a constraint with that name already exists.
            if (existingColumn.DefaultName != null)
            {
                writer.WriteLine("/* DRI column '" + column.Name + "', default '" + existingColumn.DefaultName + "' */");
                ProduceConstraintDrop(writer, _sqlServerProducer, existingColumn.Parent.Owner, existingColumn.Parent.Name, existingColumn.Parent.Owner, existingColumn.DefaultName);
            }

            if (column.DefaultValue != null)
                ProduceConstraintDrop(writer, _sqlServerProducer, SqlServerProducer.GetOwner(column.Table), column.Table.Name, SqlServerProducer.GetOwner(column.Table), column.DefaultName);

            // The statement uses the existing column name, which matched the model name under the
            // producer's comparison. Unlike ProduceColumn, no collation, identity or ROWGUIDCOL is
            // written.
            writer.Write("ALTER TABLE [" + SqlServerProducer.GetOwner(column.Table) + "].[" + column.Table.Name + "] ALTER COLUMN [" + existingColumn.Name + "] [" + sqlDataType + "]");

            if (sqlDataType == "decimal")
                writer.Write(" (" + _sqlServerProducer.DecimalPrecision + "," + _sqlServerProducer.DecimalScale + ")");
            else
            {
                string sqlSize = _sqlServerProducer.GetSqlSize(column);
                if (sqlSize != null)
                    writer.Write(" (" + sqlSize + ")");
            }

            // Nullability follows the model exactly; no identity rule applies here.
            if (column.IsNullable)
                writer.Write(" NULL");
            else
                writer.Write(" NOT NULL");

            writer.WriteLine();
            // The model default is added back as a named constraint bound to the column with FOR.
            if (column.DefaultValue != null)
                writer.WriteLine("ALTER TABLE [" + SqlServerProducer.GetOwner(column.Table) + "].[" + column.Table.Name + "] ADD CONSTRAINT [" + column.DefaultName + "] DEFAULT (" + _sqlServerProducer.GetSqlDefaultValue(column) + ") FOR [" + existingColumn.Name + "]");

            if (memoryColumnAlterPlan != null)
            {
                string lines = memoryColumnAlterPlan.ToString();
                lines = lines.Replace("/*", "**").Replace("*/", "**");
                realWriter.WriteLine("Originally planned script follows:");
                realWriter.Write(lines);
                realWriter.WriteLine("*/");
            }

            #endregion
            #endregion
        }

        /// <summary>
        /// SQL Server cannot remove the IDENTITY property with ALTER COLUMN, so values are copied
        /// into a temporary int column named by IdentityTempColumnName, the identity column is
        /// dropped with its constraints, and the temporary column is renamed to the original name.
        /// The rebuilt column is always int NOT NULL, whatever the original type.
        /// </summary>
        private void ProduceIdentityDrop(TextWriter writer, SqlServerColumn existingColumn)
        {
            writer.WriteLine("/* identity drop from '" + existingColumn.Name + "' */");
            writer.WriteLine("ALTER TABLE " + existingColumn.Parent.OwnerFullName + " ADD [" + _sqlServerProducer.IdentityTempColumnName + "] int NULL");
            // GO makes the added column visible to the UPDATE that follows, which would otherwise
            // be compiled in the same batch before the column exists.
            writer.WriteLine("GO");
            writer.WriteLine("UPDATE " + existingColumn.Parent.OwnerFullName + " SET [" + _sqlServerProducer.IdentityTempColumnName + "] = [" + existingColumn.Name + "]");
            writer.WriteLine("ALTER TABLE " + existingColumn.Parent.OwnerFullName + " ALTER COLUMN [" + _sqlServerProducer.IdentityTempColumnName + "] int NOT NULL");
            ProduceColumnDrop(writer, existingColumn.Parent.Owner, existingColumn.Parent.Name, existingColumn);
            // sp_rename receives the table name without its owner.
            writer.WriteLine("EXEC sp_rename '" + existingColumn.Parent.Name + "." + _sqlServerProducer.IdentityTempColumnName + "', '" + existingColumn.Name + "', 'COLUMN'");
        }

        /// <summary>
        /// True only for geography, geometry and hierarchyid; ProduceColumnAlterAdd then guards the
        /// ADD with an IF NOT EXISTS check on the column.
        /// </summary>
        private static bool MustCheckIfExistBeforeAlterAdd(string targetDataType)
        {
            //v2008 break/stop when meeting these datatypes (geometry, see GeographyDataType) even if the statement is encompassed by 'IF EXISTS'
            return (targetDataType == "geography" || targetDataType == "geometry" || targetDataType == "hierarchyid");
        }

        /// <summary>
        /// Adds a model column to an existing table with ALTER TABLE ADD, ending with GO. Unlike
        /// ProduceColumn, the automatic default always applies: a non-nullable, non-rowversion
        /// column without a model default gets a default from its data type, which gives existing
        /// rows a value so the NOT NULL add can succeed.
        /// </summary>
        private void ProduceColumnAlterAdd(TextWriter writer, SqlServerTable table, Column column)
        {
            #region produce alter column add

            string sqlDataType = _sqlServerProducer.GetSqlDataType(column);

            // Any constraint already using the default name is dropped first, so the ADD
            // CONSTRAINT below does not collide with it.
            if (column.DefaultValue != null || !column.IsNullable && sqlDataType != "rowversion")
                ProduceConstraintDrop(writer, _sqlServerProducer, SqlServerProducer.GetOwner(column.Table), column.Table.Name, SqlServerProducer.GetOwner(column.Table), column.DefaultName);

            // A table can hold only one identity column, so adding one first turns each existing
            // identity column into a plain int through ProduceIdentityDrop.
            if (_sqlServerProducer.IsIdentity(column))
            {
                foreach (SqlServerColumn existingColumn in table.Columns)
                {
                    if (existingColumn.IsIdentity)
                        ProduceIdentityDrop(writer, existingColumn);
                }
            }

            if (MustCheckIfExistBeforeAlterAdd(sqlDataType))
            {
                // Targets flagged as 2008, 2012 or 2014 check sys.columns; other targets check the
                // older syscolumns view. The guard covers only the single ADD statement that
                // follows.
                if ((_sqlServerProducer.TargetVersion & TargetVersion.Sql2008) == TargetVersion.Sql2008 || (_sqlServerProducer.TargetVersion & TargetVersion.Sql2012) == TargetVersion.Sql2012 || (_sqlServerProducer.TargetVersion & TargetVersion.Sql2014) == TargetVersion.Sql2014)
                    writer.WriteLine("IF NOT EXISTS (SELECT * FROM [sys].[columns] WHERE object_id = object_id(N'[" + SqlServerProducer.GetOwner(column.Table) + "].[" + column.Table.Name + "]') AND name = N'" + column.Name + "')");
                else
                    writer.WriteLine("IF NOT EXISTS (SELECT * FROM [dbo].[syscolumns] WHERE id = object_id(N'[" + SqlServerProducer.GetOwner(column.Table) + "].[" + column.Table.Name + "]') AND name = N'" + column.Name + "')");
            }

            //produce add

            string computedText = SqlServerProducer.GetComputedText(column);

            // A computed column is added with its expression only; type, nullability and defaults
            // do not apply.
            if (computedText != null)
            {
                writer.WriteLine("ALTER TABLE [" + SqlServerProducer.GetOwner(column.Table) + "].[" + column.Table.Name + "] ADD [" + column.Name + "] AS " + computedText);
                writer.WriteLine("GO");
            }
            else
            {
                writer.Write("ALTER TABLE [" + SqlServerProducer.GetOwner(column.Table) + "].[" + column.Table.Name + "] ADD [" + column.Name + "] [" + sqlDataType + "]");
                if (sqlDataType == "decimal")
                    writer.Write(" (" + _sqlServerProducer.DecimalPrecision + "," + _sqlServerProducer.DecimalScale + ")");
                else
                {
                    string sqlSize = _sqlServerProducer.GetSqlSize(column);
                    if (sqlSize != null)
                    {
                        writer.Write(" (" + sqlSize + ")");
                    }
                }

                string collationName = _sqlServerProducer.GetCollationName(column, sqlDataType);
                if (!string.IsNullOrEmpty(collationName))
                {
                    writer.Write(" COLLATE ");
                    writer.Write(collationName);
                }

                // Same rules as ProduceColumn: identity uses the producer's seed and increment,
                // forces NOT NULL and gets no default.
                if (_sqlServerProducer.IsIdentity(column))
                    writer.Write(" IDENTITY (" + _sqlServerProducer.IdentitySeed + ", " + _sqlServerProducer.IdentityIncrement + ")");

                if (column.IsNullable && !_sqlServerProducer.IsIdentity(column))
                    writer.Write(" NULL");
                else
                    writer.Write(" NOT NULL");

                if (!_sqlServerProducer.IsIdentity(column))
                {
                    if (column.DefaultValue != null)
                        writer.Write(" CONSTRAINT [" + column.DefaultName + "] DEFAULT (" + _sqlServerProducer.GetSqlDefaultValue(column) + ")");
                    else if (!column.IsNullable && sqlDataType != "rowversion")
                        writer.Write(" CONSTRAINT [" + column.DefaultName + "] DEFAULT (" + SqlServerProducer.GetSqlDefaultValue(sqlDataType) + ")");
                }

                if (IsRowGuidColumn(column))
                    writer.Write(" ROWGUIDCOL");

                writer.WriteLine();
                writer.WriteLine("GO");
            }

            #endregion
        }

        /// <summary>
        /// Indicates if the table has at least one SQL Server key that CodeFluent Database Designer added to a generated model (not from a user designed table).
        /// </summary>
        /// <param name="table">The source table.</param>
        /// <returns>True if the table has a key added by CodeFluent (annotated in Table.Property through codefluent:database:automaticKey).</returns>
        public static bool HasAutomaticKey(Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            bool b;
            // Scans columns in order and returns true at the first property element whose
            // automaticKey attribute in the importer namespace is true; columns without a property
            // are skipped, a missing attribute counts as false, and a table with no columns gives
            // false.
            foreach (Column column in table.Columns)
            {
                if (column.Property != null)
                {
                    b = XmlUtilities.GetAttribute(column.Property.Element, "automaticKey", "http://www.sytara.com/codefluent/importers.database/2008/1", false);
                    if (b)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if more than one column is annotated as the row guid.
        /// </summary>
        /// <param name="table">The table containing columns to check.</param>
        internal static void CheckMultipleRowGuids(Table table)
        {
            // Throws on the second row guid column found, so zero or one such column passes; SQL
            // Server allows only one ROWGUIDCOL per table.
            bool found = false;
            foreach (Column c in table.Columns)
            {
                if (IsRowGuidColumn(c))
                {
                    if (found)
                        throw new GalreToSqlServerProducerException(SR.GetString("multipleRowGuids", table.Name));
                    found = true;
                }
            }
        }

        /// <summary>
        /// Indicates if the column is the row guid column.
        /// </summary>
        /// <param name="column">The column to check.</param>
        /// <returns>True if the column is annotated as the row guid column (see codefluent:database:rowguidcol).</returns>
        public static bool IsRowGuidColumn(Column column)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            if (column.Property == null)
                return false;

            // The column needs a property whose CLR type is exactly System.Guid; only then is the
            // rowguidcol attribute read, defaulting to false.
            if (column.Property.ClrFullTypeName != typeof(Guid).FullName)
                return false;

            return XmlUtilities.GetAttribute(column.Property.Element, "rowguidcol", "http://www.sytara.com/codefluent/producers.sqlserver/2005/1", false);
        }

        /// <summary>
        /// Indicates if at least one column is annotated as part of a clustered primary key.
        /// </summary>
        /// <param name="table">The source table.</param>
        /// <returns>True if at least one column is annotated, false otherwise.</returns>
        public static bool HasAtLeastOneClusteredIndex(Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            // Returns true as soon as one column is annotated clustered; a table with no columns
            // gives false.
            foreach (Column column in table.Columns)
            {
                if (IsClustered(column))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Indicates if the <paramref name="column"/> is part of a clustered primary key.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>True if the <paramref name="column"/> is annotated as clustered, false otherwise.</returns>
        public static bool IsClustered(Column column)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            // Columns without a property are never clustered; otherwise the clustered attribute
            // decides, defaulting to false.
            if (column.Property == null)
                return false;

            return XmlUtilities.GetAttribute(column.Property.Element, "clustered", "http://www.sytara.com/codefluent/producers.sqlserver/2005/1", false);
        }

        /// <summary>
        /// Produce the table creation footer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public static void ProduceFooter(TextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Closes the parenthesis opened by ProduceHeader and ends the batch with GO.
            writer.WriteLine(")");
            writer.WriteLine("GO");
            writer.WriteLine();
        }

        /// <summary>
        /// Produce the table creation header.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="owner">The table's owner.</param>
        /// <param name="name">The table's name.</param>
        public static void ProduceHeader(TextWriter writer, string owner, string name)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (owner == null)
                throw new ArgumentNullException("owner");

            if (name == null)
                throw new ArgumentNullException("name");

            // No line break follows the opening parenthesis; the first column written after it
            // starts its own line.
            writer.Write("CREATE TABLE [" + owner + "].[" + name + "] (");
        }

        /// <summary>
        /// Produce the table destruction statement.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="owner">The table's owner.</param>
        /// <param name="name">The table's name.</param>
        public static void ProduceTableDrop(TextWriter writer, string owner, string name)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (owner == null)
                throw new ArgumentNullException("owner");

            if (name == null)
                throw new ArgumentNullException("name");

            // The existence check guards only the DROP TABLE written right after it.
            ProduceTableCheck(writer, owner, name);
            writer.WriteLine("DROP TABLE [" + owner + "].[" + name + "]");
            writer.WriteLine("GO");
            writer.WriteLine();
        }

        /// <summary>
        /// Produces the table existence checking statement.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="owner">The table's owner.</param>
        /// <param name="name">The table's name.</param>
        public static void ProduceTableCheck(TextWriter writer, string owner, string name)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (owner == null)
                throw new ArgumentNullException("owner");

            if (name == null)
                throw new ArgumentNullException("name");

            // Writes only the IF EXISTS line; the caller must write the guarded statement next.
            // The check requires the object to be a user table.
            writer.WriteLine("IF EXISTS (SELECT * FROM [dbo].[sysobjects] WHERE id = object_id(N'[" + owner + "].[" + name + "]') AND OBJECTPROPERTY(id, N'IsUserTable') = 1)");
        }


        #endregion
    }
}
