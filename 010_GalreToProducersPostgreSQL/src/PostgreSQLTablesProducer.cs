/*
 * Generates PostgreSQL DDL script text for model tables: column definitions, CREATE and DROP
 * statements, sequences for identity columns, and differential ALTER scripts. For the Difference
 * script, Write walks the model tables and matches each one by full name against the snapshot in
 * Producer.Database. A missing table gets a full create through WriteCreate. An existing table
 * goes through WriteTableDifference, which drops dependent views and keys, diffs each column in
 * WriteColumnDifference and then re-adds the keys. Each ALTER statement is bracketed by
 * WriteBeginAlterTable and WriteEndAlterTable, which raise and lower the writer's indent, so every
 * begin must be matched by an end. Behaviour switches on Producer.TargetVersion, mainly at 9.0 and
 * 9.1.
 */
#region Imports

using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Data;

using GalreTo.Model;
using GalreTo.Model.Persistence;
using GalreTo.Runtime;
using GalreTo.Runtime.Database;
using GalreTo.Runtime.Database.Management;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.PostgreSQL;
using GalreTo.Producers.Database;
using Constraint = GalreTo.Model.Persistence.Constraint;

using Column = GalreTo.Model.Persistence.Column;
using Table = GalreTo.Model.Persistence.Table;

#endregion

namespace GalreTo.Producers.PostgreSQL
{
    /// <summary>
    /// Produces PostgreSQL tables.
    /// </summary>
    public class PostgreSQLTablesProducer : TablesProducer
    {
        /// <summary>
        /// Version threshold used throughout. Below 9.0 a constraint is dropped through the
        /// cf_drop_constraint helper function, and DROP CONSTRAINT is written without IF EXISTS.
        /// </summary>
        private readonly Version _version90 = new Version(9, 0);

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PostgreSQLTablesProducer"/> class.
        /// </summary>
        /// <param name="postgreSqlProducer">The PostgreSQL producer.</param>
        public PostgreSQLTablesProducer(PostgreSQLProducer postgreSqlProducer) : base(postgreSqlProducer)
        {
        }

        #endregion
        #region Methods

        #region Methods - Drops

        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        public virtual void WriteCreateDroppingConstraint(IndentedTextWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }

            // Writes a plpgsql helper that drops a constraint only if it exists. Underscores in
            // both arguments are prefixed with '=' and matched with ESCAPE '=', so LIKE treats
            // them literally: 'pk_order' becomes 'pk=_order' and does not also match 'pkXorder'.
            // GROUP BY collapses the one-row-per-column output of constraint_column_usage. When
            // nothing matches, stmt stays NULL and nothing runs. CREATE OR REPLACE lets the
            // definition be emitted again in a later script without failing.
            writer.WriteLine(@"CREATE OR REPLACE FUNCTION public.cf_drop_constraint(
p_table_schema VARCHAR,
p_constraint_name VARCHAR
) 
RETURNS VOID 
VOLATILE
AS $$
DECLARE
  stmt VARCHAR;
BEGIN
  p_table_schema := replace(p_table_schema, '_', '=_');
  p_constraint_name := replace(p_constraint_name, '_', '=_');
  SELECT
        'ALTER TABLE ""' || table_schema || '"".""' || table_name || '"" DROP CONSTRAINT ""' || constraint_name  || '"" CASCADE;' INTO stmt
  FROM
        information_schema.constraint_column_usage
  WHERE
        (table_schema LIKE p_table_schema ESCAPE '=') AND (constraint_name LIKE p_constraint_name ESCAPE '=')
  GROUP BY
        table_schema,
        table_name,
        constraint_name;

  IF stmt IS NOT NULL THEN
    EXECUTE stmt;
  END IF;
  
  RETURN;
END;
$$ LANGUAGE plpgsql;");
            // Ends the batch through the producer after the function definition, as this class
            // does after each complete statement it writes.
            Producer.WriteBatchEnd(writer);
        }

        #endregion
        #region Methods - Create

        #region Columns

        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="column"></param>
        public override void WriteColumn(IndentedTextWriter writer, Column column)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (column == null)
            {
                throw new ArgumentNullException(nameof (column));
            }

            // is column computed
            if (WriteComputedText(writer, column))
            {
                // When the base class writes the column as computed text, none of the type,
                // collate, default or nullability parts below are appended.
                return;
            }

            // The data type text here carries no width. The width is added separately below, so
            // the output reads like "Name" varchar (50) when GetSize returns "50".
            string type = Producer.GetDataType(column);

            Producer.ProceduresProducer.WriteColumnName(writer, column.Name);
            writer.Write(" ");
            writer.Write(type);

            // A width is appended only for types the producer says take one. If GetSize returns
            // null for such a type, the bare type name is written.
            if (Producer.HasWidth(type))
            {
                string size = Producer.GetSize(column);

                if (size != null)
                {
                    writer.Write(" (" + size + ")");
                }
            }

            // The order follows the PostgreSQL column-definition grammar: data type, then COLLATE,
            // then DEFAULT, then the nullability constraint.
            WriteColumnCollate(writer, column);
            WriteColumnDefaultValue(writer, column);

            // Nullability is always written explicitly, as NULL or NOT NULL, rather than left to
            // the server default.
            if (column.IsNullable)
            {
                writer.Write(" NULL");
            }
            else
            {
                writer.Write(" NOT NULL");
            }
        }

        /// <summary>
        /// Writes the column collate.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.CodeDom.Compiler.IndentedTextWriter"/> to use.</param>
        /// <param name="column">The <see cref="T:CodeFluent.Model.Persistence.Column"/> to use.</param>
        public virtual void WriteColumnCollate(IndentedTextWriter writer, Column column)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (column == null)
            {
                throw new ArgumentNullException(nameof (column));
            }

            // COLLATE is only written when the target version is 9.1 or later. For older targets
            // this method writes nothing, even when a collation is configured.
            Version version = new Version(9, 1);

            // http://www.postgresql.org/docs/9.3/static/sql-altertable.html
            if (Producer.TargetVersion >= version)
            {
                string collate = GetCollate(column);
                // A null or empty collation writes nothing. Otherwise the value is written
                // verbatim, without EscapeIdentifier, so it must already be valid SQL for a
                // collation name.
                if (!string.IsNullOrEmpty(collate))
                {
                    writer.Write(" COLLATE ");
                    writer.Write(collate);
                }
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="CodeFluent.Model.Persistence.Column"/> is collatable.
        /// </summary>
        /// <param name="column">The column.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="CodeFluent.Model.Persistence.Column"/> is collatable; otherwise, <c>false</c>.
        /// </returns>
        public virtual bool IsCollatable(Column column)
        {
            if (column == null)
            {
                throw new ArgumentNullException(nameof (column));
            }

            string type = Producer.GetDataType(column);

            // The comparison is case-insensitive, so "VARCHAR" and "Text" both match. Only these
            // three exact type names count; any other spelling returned by GetDataType is treated
            // as not collatable.
            switch (type.ToLowerInvariant())
            {
                case "varchar":
                case "char":
                case "text":
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets the collate for the specified column.
        /// </summary>
        /// <param name="column">The <see cref="T:CodeFluent.Model.Persistence.Column"/> to use.</param>
        /// <returns>A string.</returns>
        public virtual string GetCollate(Column column)
        {
            if (column == null)
            {
                throw new ArgumentNullException(nameof (column));
            }

            if (!IsCollatable(column))
            {
                return null;
            }

            // The key property takes precedence over the plain property when both are set.
            Property property = column.KeyProperty ?? column.Property;

            // keep it simple now...
            if (property == null)
            {
                // With no property behind the column, the table-level "defaultCollate" attribute
                // is used.
                return Producer.GetXmlAttribute<string>(column.Table, "defaultCollate", null);
            }

            // With a property, only its own "collate" attribute is read. The table's
            // "defaultCollate" is not consulted as a fallback in this branch.
            return Producer.GetXmlAttribute<string>(property, "collate", null);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="column"></param>
        public override void WriteColumnDefaultValue(IndentedTextWriter writer, Column column)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (column == null)
            {
                throw new ArgumentNullException(nameof (column));
            }

            // The default value text comes from the producer and is written as given. Null or
            // empty means no DEFAULT clause.
            string defaultValue = Producer.GetDefaultValue(column);
            if (!string.IsNullOrEmpty(defaultValue))
            {
                writer.Write(" DEFAULT " + defaultValue);
            }
        }
		
        #endregion
        #region Tables

        /// <summary>
        /// Gets the table prefix.
        /// </summary>
        /// <param name="table">The <see cref="T:CodeFluent.Model.Persistence.Table"/> to use.</param>
        /// <returns>The table's prefix.</returns>
        public virtual string GetTablePrefix(Table table)
        {
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }

            string schema = null;

            // The table's owner is used as the schema only when schemas are produced.
            if (Producer.MustProduceSchemas)
            {
                schema = GetOwner(table);
            }

            // Falls back to the producer's default schema both when schemas are not produced and
            // when the owner is null or empty.
            if (string.IsNullOrEmpty(schema))
            {
                schema = Producer.DefaultSchema;
            }

            // Returns the escaped schema followed by a dot, ready to be prepended to an escaped
            // table name. GetFullName(Table) and GetSequenceName rely on this shape.
            return Producer.EscapeIdentifier(schema) + '.';
        }

        /// <summary>
        /// Gets the table full name.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <returns>A string.</returns>
        public override string GetFullName(TableRef table)
        {
            // The whole name produced by the base class is escaped as a single identifier.
            return Producer.EscapeIdentifier(base.GetFullName(table));
        }

        /// <summary>
        /// Gets the table full name.
        /// </summary>
        /// <param name="table">The table.</param>
        /// <returns>A string.</returns>
        public override string GetFullName(Table table)
        {
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }

            // schema
            string name = GetTablePrefix(table);
            // table name:
            name += Producer.EscapeIdentifier(table.FullName);

            return name;
        }

        /// <summary>
        /// Gets the table full name.
        /// </summary>
        /// <param name="constraint">The constraint.</param>
        /// <returns>A string.</returns>
        public override string GetFullName(Constraint constraint)
        {
            if (constraint == null)
            {
                throw new ArgumentNullException(nameof (constraint));
            }

            // As with TableRef, the base constraint name is escaped as one identifier.
            return Producer.EscapeIdentifier(base.GetFullName(constraint));
        }

        /// <summary>
        /// Writes the drop of table.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.CodeDom.Compiler.IndentedTextWriter"/> to use.</param>
        /// <param name="table">The <see cref="T:CodeFluent.Model.Persistence.Table"/> to use.</param>
        public override void WriteDrop(IndentedTextWriter writer, Table table)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }

            // The name is built with the schema prefix and escaping, then passed to the string
            // overload.
            string tableName = GetFullName(table);
            WriteDrop(writer, tableName);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="tableName"></param>
        public virtual void WriteDrop(IndentedTextWriter writer, string tableName)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (tableName == null)
            {
                throw new ArgumentNullException(nameof (tableName));
            }
            // IF EXISTS keeps the statement from failing when the table is absent. CASCADE also
            // drops objects that depend on it, such as views and foreign keys in other tables. The
            // name is written as given, with no escaping applied here.
            writer.Write("DROP TABLE IF EXISTS ");
            writer.Write(tableName);
            writer.WriteLine(" CASCADE;");

            Producer.WriteBatchEnd(writer);
        }

        /// <summary>
        /// Gets the table tablespace.
        /// </summary>
        /// <param name="table">The <see cref="T:CodeFluent.Model.Persistence.Table"/> to use.</param>
        /// <returns>A string.</returns>
        /// <remarks>
        /// This method can be overriden in order to implement custom tablespace.
        /// </remarks>
        public virtual string GetTablespace(Table table)
        {
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }

            // The project-level "defaultTablespace" attribute is read first and passed as the
            // fallback value for the table lookup.
            string value = Producer.GetXmlAttribute<string>(Project, "defaultTablespace", null);

            // A table's own "tablespace" attribute overrides the project default; without it the
            // project value is returned, which may be null.
            return Producer.GetXmlAttribute(table, "tablespace", value);
        }

        /// <summary>
        /// Gets the table storage parameters.
        /// </summary>
        /// <param name="table">The <see cref="T:CodeFluent.Model.Persistence.Table"/> to use.</param>
        /// <returns>A string.</returns>
        /// <remarks>
        /// This method can be overriden in order to implement custom storage parameters.
        /// </remarks>
        public virtual string GetStorageParameters(Table table)
        {
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }

            // Returns the raw "storageParameters" text, or null when the attribute is absent.
            return Producer.GetXmlAttribute<string>(table, "storageParameters", null);
        }

        /// <summary>
        /// Writes the tablespace.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.CodeDom.Compiler.IndentedTextWriter"/> to use.</param>
        /// <param name="table">The <see cref="T:CodeFluent.Model.Persistence.Table"/> to use.</param>
        public virtual void WriteTablespace(IndentedTextWriter writer, Table table)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }

            string tablespace = GetTablespace(table);

            if (!string.IsNullOrEmpty(tablespace))
            {
                // The clause starts on a new line after the closing parenthesis. The name is
                // wrapped in double quotes verbatim here, unlike WriteAlterTableSetTablespace,
                // which passes it through EscapeIdentifier.
                writer.WriteLine();
                writer.Write("TABLESPACE \"");
                writer.Write(tablespace);
                writer.Write("\"");
            }
        }

        /// <summary>
        /// Writes the table storage parameters.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.CodeDom.Compiler.IndentedTextWriter"/> to use.</param>
        /// <param name="table">The <see cref="T:CodeFluent.Model.Persistence.Table"/> to use.</param>
        public virtual void WriteStorageParameters(IndentedTextWriter writer, Table table)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }

            string storageParameters = GetStorageParameters(table);

            if (!string.IsNullOrEmpty(storageParameters))
            {
                writer.WriteLine();
                // The parameter text is inserted verbatim. For example "fillfactor=70" produces
                // WITH ( fillfactor=70 ).
                writer.Write("WITH ( ");
                writer.Write(storageParameters);
                writer.Write(" )");
            }
        }

        /// <summary>
        /// Writes the footer.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="table"></param>
        public override void WriteFooter(IndentedTextWriter writer, Table table)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }

            // Closes the column list. WITH is written before TABLESPACE, the order CREATE TABLE
            // requires.
            writer.Write(")");

            WriteStorageParameters(writer, table);
            WriteTablespace(writer, table);

            writer.WriteLine(";");
            // The indent is decremented after the terminating semicolon, so the batch end is
            // written one level out.
            writer.Indent--;

            Producer.WriteBatchEnd(writer);
        }

        /// <summary>
        /// Writes the specified table type.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.CodeDom.Compiler.IndentedTextWriter"/> to use.</param>
        /// <param name="subType">The table collection type.</param>
        /// <returns></returns>
        public override bool Write(IndentedTextWriter writer, ScriptSubType subType)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            // Only the Difference script is handled here; every other subtype goes to the base
            // implementation.
            if (subType == ScriptSubType.Difference)
            {
                // Working copy of the tables already in the database. Each model table removes its
                // match, so whatever remains afterwards exists only in the database.
                NamedCollection<Runtime.Database.Management.Table> remainingTablesToDelete = new NamedCollection<Runtime.Database.Management.Table>(null);
                remainingTablesToDelete.AddRange(Producer.Database.Tables);

                // The helper function is written once, before any table difference, because
                // WriteAlterTableDropConstraint calls it for targets below 9.0.
                if (Producer.TargetVersion < _version90)
                {
                    WriteCreateDroppingConstraint(writer);
                }

                foreach (Table table in Project.Database.Tables)
                {
                    // The lookup uses the schema-qualified, escaped name from GetFullName(Table),
                    // so a match depends on the snapshot naming its tables the same way.
                    Runtime.Database.Management.Table existingTable = remainingTablesToDelete.GetItem(GetFullName(table), null);

                    // The match is removed before the MustProduce and template checks. Tables
                    // skipped by those checks are therefore never treated as unknown and never
                    // dropped.
                    remainingTablesToDelete.Remove(existingTable);
                
                    if (!MustProduce(table))
                    {
                        continue;
                    }

                    if (!MustProduceCreate(table))
                    {
                        continue;
                    }

                    // template?
                    if (Producer.RunTemplate(writer, table, ScriptType, subType))
                    {
                        // A template that handles the table replaces the generated difference
                        // entirely.
                        continue;
                    }

                    if (table.Columns.Count == 0)
                    {
                        // A table with no columns cannot be created, so only a comment is written
                        // and the table is skipped.
                        string comment = "Table '" + table.Name + "' has no columns. Cannot create a table without columns.";

                        Producer.WriteComment(writer, comment, true);

                        continue;
                    }

                    // we must compare
                    WriteTableDifference(writer, table);
                }

                // remove extra tables
                if (Producer.DropUnknownTables)
                {
                    foreach (Runtime.Database.Management.Table extraTable in remainingTablesToDelete)
                    {
                        // Leftover tables are dropped through the string overload, using each
                        // snapshot table's FullName as it stands, without EscapeIdentifier.
                        WriteDrop(writer, extraTable.FullName);
                    }
                }

                // Signals that the Difference script was written here and the base class is not
                // needed.
                return true;
            }

            return base.Write(writer, subType);
        }

        /// <summary>
        /// Writes the different between the specified table and the declared one.
        /// </summary>
        /// <param name="writer">The <see cref="T:System.CodeDom.Compiler.IndentedTextWriter"/> to use.</param>
        /// <param name="table">The <see cref="T:CodeFluent.Model.Persistence.Table"/> to use.</param>
        public virtual void WriteTableDifference(IndentedTextWriter writer, Table table)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }

            string tableName = GetFullName(table);

            // Marks each table's block in the script with the full table name.
            Producer.WriteComment(writer, "Differences for table " + tableName);
            writer.WriteLine();

            // Looks the table up in the full snapshot rather than in the caller's shrinking
            // collection, so the result does not depend on the order of earlier removals.
            Runtime.Database.Management.Table existingTable = Producer.Database.Tables.GetItem(GetFullName(table), null);

            if (existingTable == null)
            {
                // A table not yet in the database gets a full CREATE, including its sequences, and
                // no ALTER statements.
                WriteCreate(writer, table);
                return;
            }

            // drop views...
            foreach (string view in ((Runtime.PostgreSQL.Management.Table)existingTable).GetRelatedViews())
            {
                // Views that depend on the table are dropped first, since PostgreSQL refuses
                // column type changes and drops while views use those columns. Nothing in this
                // method recreates them.
                WriteDropView(writer, view);
            }

            // drop primary key constraint?
            if (existingTable.PrimaryKey != null)
            {
                // The existing primary key is always dropped, even when unchanged, and is re-added
                // from the model further down. This avoids comparing key definitions.
                WriteAlterTableDropConstraint(writer, existingTable, existingTable.PrimaryKey);
            }

            // check deleted unique constraints
            foreach (Runtime.Database.Management.Key key in existingTable.Keys)
            {
                // Only unique keys are dropped here. Unique constraints from the model are
                // re-added below.
                if (!key.IsUnique)
                {
                    continue;
                }

                WriteAlterTableDropConstraint(writer, existingTable, key);
            }

            // Starts with every existing column. Columns matched by name are removed, so those
            // left over belong to no produced model column.
            NamedCollection<Runtime.Database.Management.Column> remainingColumns = new NamedCollection<Runtime.Database.Management.Column>(null);

            remainingColumns.AddRange(existingTable.Columns);

            // update columns...
            foreach (Column column in table.Columns)
            {
                // Skipped model columns are never matched, so an existing column of the same name
                // stays in remainingColumns and is dropped below when DropDeletedProperties is
                // set.
                if (!MustProduce(column))
                {
                    continue;
                }

                // Existing columns are matched by the column's unescaped name.
                Runtime.Database.Management.Column existingColumn = existingTable.Columns.GetItem(column.Name, null);

                if (existingColumn != null)
                {
                    remainingColumns.Remove(existingColumn);
                }

                // Called for both new and existing columns. It works out for itself whether to ADD
                // COLUMN or ALTER the existing one.
                WriteColumnDifference(writer, existingTable, column);
            }

            // drop deleted columns?
            if (Producer.DropDeletedProperties)
            {
                // Leftover columns are dropped only when the producer allows dropping deleted
                // properties; otherwise they stay in the database.
                foreach (Runtime.Database.Management.Column column in remainingColumns)
                {
                    WriteAlterTableDropColumn(writer, table, column);
                }
            }

            // tablespace?
            if (!string.Equals(GetTablespace(table), ((Runtime.PostgreSQL.Management.Table)existingTable).GetTablespace()))
            {
                WriteAlterTableSetTablespace(writer, table);
            }

            // create primary key

            if (table.PrimaryKey != null)
            {
                // Re-adds the primary key dropped above, now with the model's definition.
                WriteAlterTableAddPrimaryKey(writer, table, table.PrimaryKey);
            }

            // create unique constraint:
            foreach (Constraint constraint in table.Constraints)
            {
                // Only unique constraints are re-added. Other constraint types from the model are
                // not written here.
                if (constraint.ConstraintType == ConstraintType.Unique)
                {
                    WriteAlterTableAddUniqueConstraint(writer, table, constraint);
                }
            }

            writer.WriteLine();
            // The whole table difference forms one batch, ended once at the end.
            Producer.WriteBatchEnd(writer);
        }

        #region Methods - ALTER TABLE

        /// <summary>
        /// Writes the alter table for tablespace.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="table"></param>
        public virtual void WriteAlterTableSetTablespace(IndentedTextWriter writer, Table table)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }

            WriteBeginAlterTable(writer, table);
            writer.Write("SET TABLESPACE ");
            // Unlike WriteTablespace, the name goes through EscapeIdentifier instead of being
            // wrapped in literal quotes.
            writer.Write(Producer.EscapeIdentifier(GetTablespace(table)));
            WriteEndAlterTable(writer, table);
        }

        /// <summary>
        /// Writes the alter table to drop column.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="table"></param>
        /// <param name="existingColumn"></param>
        public virtual void WriteAlterTableDropColumn(IndentedTextWriter writer, Table table, Runtime.Database.Management.Column existingColumn)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }
            if (existingColumn == null)
            {
                throw new ArgumentNullException(nameof (existingColumn));
            }

            WriteBeginAlterTable(writer, table);
            writer.Write("DROP COLUMN ");
            writer.Write(Producer.EscapeIdentifier(existingColumn.Name));
            // CASCADE also removes dependent objects, such as views or constraints that use the
            // column.
            writer.Write(" CASCADE");
            WriteEndAlterTable(writer, table);
        }

        /// <summary>
        /// Writes the alter table add unique constraint.
        /// </summary>
        /// <param name="writer">The <see cref="IndentedTextWriter"/>.</param>
        /// <param name="table">the table.</param>
        /// <param name="constraint">The constaraint.</param>
        public virtual void WriteAlterTableAddUniqueConstraint(IndentedTextWriter writer, Table table, Constraint constraint)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }
            if (constraint == null)
            {
                throw new ArgumentNullException(nameof (constraint));
            }

            WriteBeginAlterTable(writer, table);
            // The constraint clause itself comes from the base class's unique-constraint writer.
            writer.Write("ADD ");
            WriteUniqueConstraint(writer, constraint);
            WriteEndAlterTable(writer, table);
        }

        /// <summary>
        /// Writes the alter table add primary key.
        /// </summary>
        /// <param name="writer">The <see cref="IndentedTextWriter"/>.</param>
        /// <param name="table">the table.</param>
        /// <param name="constraint">The constaraint.</param>
        public virtual void WriteAlterTableAddPrimaryKey(IndentedTextWriter writer, Table table, Constraint constraint)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }
            if (constraint == null)
            {
                throw new ArgumentNullException(nameof (constraint));
            }

            WriteBeginAlterTable(writer, table);
            writer.Write("ADD ");
            // The constraint clause comes from the base class's primary-key writer.
            // WriteTableDifference calls this only after dropping the old key.
            WritePrimaryKey(writer, constraint);
            WriteEndAlterTable(writer, table);
        }

        /// <summary>
        /// Writes the drop view.
        /// </summary>
        /// <param name="writer">The <see cref="IndentedTextWriter"/>.</param>
        /// <param name="viewName">the view.</param>
        public virtual void WriteDropView(IndentedTextWriter writer, string viewName)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (viewName == null)
            {
                throw new ArgumentNullException(nameof (viewName));
            }

            // The view name is written as given. No batch end follows, so the drop shares a batch
            // with the statements after it.
            writer.Write("DROP VIEW IF EXISTS ");
            writer.Write(viewName);
            writer.WriteLine(" CASCADE;");
        }

        /// <summary>
        /// Writes the alter table drop primary key constraint.
        /// </summary>
        /// <param name="writer">The <see cref="IndentedTextWriter"/>.</param>
        /// <param name="existingTable">the table.</param>
        /// <param name="key">The key.</param>
        public virtual void WriteAlterTableDropConstraint(IndentedTextWriter writer, Runtime.Database.Management.Table existingTable, Runtime.Database.Management.Key key)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (existingTable == null)
            {
                throw new ArgumentNullException(nameof (existingTable));
            }
            if (key == null)
            {
                throw new ArgumentNullException(nameof (key));
            }

            // For targets below 9.0 the helper function is called with the schema and key name as
            // string literals, single quotes doubled. For example, key O'Key becomes 'O''Key'.
            if (Producer.TargetVersion < _version90)
            {
                writer.WriteLine("SELECT public.cf_drop_constraint('" + EscapeStringLiteral(existingTable.Schema) + "', '" + EscapeStringLiteral(key.Name) + "');");
                return;
            }

            // The schema and table name are escaped separately to form schema.table, matching the
            // shape of GetFullName(Table).
            string tableName = Producer.EscapeIdentifier(existingTable.Schema) + '.' + Producer.EscapeIdentifier(existingTable.Name);
            WriteAlterTableDropConstraint(writer, tableName, key.Name);
        }

        /// <summary>
        /// Writes the alter table drop primary key constraint.
        /// </summary>
        /// <param name="writer">The <see cref="IndentedTextWriter"/>.</param>
        /// <param name="tableName">The table.</param>
        /// <param name="constraintName">The constraint name.</param>
        public virtual void WriteAlterTableDropConstraint(IndentedTextWriter writer, string tableName, string constraintName)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (tableName == null)
            {
                throw new ArgumentNullException(nameof (tableName));
            }
            if (constraintName == null)
            {
                throw new ArgumentNullException(nameof (constraintName));
            }

            WriteBeginAlterTable(writer, tableName);
            writer.Write("DROP CONSTRAINT ");
            // IF EXISTS is only written for 9.0 and later targets. When this overload is called
            // directly for an older target, the statement fails if the constraint is absent.
            if (Producer.TargetVersion >= _version90)
            {
                writer.Write("IF EXISTS ");
            }
            writer.Write(Producer.EscapeIdentifier(constraintName));
            writer.Write(" CASCADE");
            WriteEndAlterTable(writer, tableName);
        }

        /// <summary>
        /// Writes differences between the existing table's column and a given <see cref="Column"/>.
        /// </summary>
        /// <param name="writer">The <see cref="System.CodeDom.Compiler.IndentedTextWriter"/> to use.</param>
        /// <param name="existingTable">the <see cref="CodeFluent.Runtime.Database.Management.Table"/>.</param>
        /// <param name="column">The <see cref="T:CodeFluent.Model.Persistence.Column"/> to use.</param>
        public virtual void WriteColumnDifference(IndentedTextWriter writer, Runtime.Database.Management.Table existingTable, Column column)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (existingTable == null)
            {
                throw new ArgumentNullException(nameof (existingTable));
            }

            if (column == null)
            {
                throw new ArgumentNullException(nameof (column));
            }

            Producer.WriteComment(writer, "Differential engine,  column: " + column.Name);
            writer.WriteLine();

            // The snapshot column is cast to its PostgreSQL type; null means the column does not
            // exist yet. The steps below take this null into account.
            Runtime.PostgreSQL.Management.Column existingColumn = existingTable.Columns.GetItem(column.Name, null) as Runtime.PostgreSQL.Management.Column;

            // write alter table

            if (existingColumn == null)
            {
                // ADD COLUMN writes only the name and type. Default and nullability for a new
                // column are then applied by the later steps, which all treat a null
                // existingColumn as needing them.
                WriteAddColumn(writer, column.Table, column);
            }

            if (existingColumn != null)
            {
                if (existingColumn.HasDefault || existingColumn.IsIdentity)
                {
                    // An existing default, or identity behaviour, is removed only when the model
                    // column has no default value and no sequence.
                    if (column.DefaultValue == null && !HasSequence(column))
                    {
                        WriteAlterColumnDropDefault(writer, column.Table, column);
                    }
                }
            }

            if (existingColumn != null)
            {
                // Only the type text from GetDataType is compared. The width that WriteColumn adds
                // through GetSize is not part of this check or of the ALTER TYPE written.
                if (existingColumn.GalreToType.DataType != Producer.GetDataType(column))
                {
                    WriteAlterColumnType(writer, column.Table, column, existingColumn);
                }
            }

            if (Producer.GetDefaultValue(column) != null)
            {
                // Acts for every new column that has a default, or when the producer's default
                // text differs from the snapshot's. object.Equals also handles a null snapshot
                // default.
                if (existingColumn == null || !Equals(Producer.GetDefaultValue(column), existingColumn.DefaultValue))
                {
                    // The sequence is created (dropping any old one), owned by the column and set
                    // to the column's current maximum before SET DEFAULT. DROP SEQUENCE ...
                    // CASCADE removes column defaults that depend on the old sequence, so the
                    // default must be set again afterwards. All three sequence steps do nothing
                    // unless HasSequence is true.
                    WriteSequenceCreate(writer, column);
                    WriteSequenceSetOwner(writer, column);
                    WriteSequenceCorrectValue(writer, column);

                    WriteAlterColumnSetDefault(writer, column.Table, column);
                }
            }
			
            // SET NOT NULL is written when the model column is non-nullable and the column is new
            // or currently nullable.
            if ((existingColumn == null || existingColumn.IsNullable) && !column.IsNullable)
            {
                WriteAlterColumnSetNotNull(writer, column.Table, column);
            }

            // DROP NOT NULL is written when the model column is nullable and the column is new or
            // currently non-nullable, so a freshly added nullable column also gets an explicit
            // DROP NOT NULL.
            if ((existingColumn == null || !existingColumn.IsNullable) && column.IsNullable)
            {
                WriteAlterColumnDropNotNull(writer, column.Table, column);
            }
        }

        /// <summary>
        /// Writes the alter column drop not null.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="table"></param>
        /// <param name="column"></param>
        public virtual void WriteAlterColumnDropNotNull(IndentedTextWriter writer, Table table, Column column)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }
            if (column == null)
            {
                throw new ArgumentNullException(nameof (column));
            }

            WriteBeginAlterTable(writer, table);
            writer.Write("ALTER COLUMN ");
            writer.Write(Producer.EscapeIdentifier(column.Name));
            writer.Write(" DROP NOT NULL");
            WriteEndAlterTable(writer, table);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="table"></param>
        /// <param name="column"></param>
        public virtual void WriteAlterColumnSetNotNull(IndentedTextWriter writer, Table table, Column column)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }
            if (column == null)
            {
                throw new ArgumentNullException(nameof (column));
            }

            WriteBeginAlterTable(writer, table);
            writer.Write("ALTER COLUMN ");
            writer.Write(Producer.EscapeIdentifier(column.Name));
            writer.Write(" SET NOT NULL");
            WriteEndAlterTable(writer, table);
        }

        /// <summary>
        /// Determines whether the specified column has a sequence.
        /// </summary>
        /// <param name="column">The <see cref="Column"/>.</param>
        /// <returns></returns>
        public virtual bool HasSequence(Column column)
        {
            if (column == null)
            {
                throw new ArgumentNullException(nameof (column));
            }
            // Only identity columns get a sequence; every sequence-writing method in this class
            // checks this first.
            return column.IsIdentity;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="table"></param>
        /// <param name="column"></param>
        public virtual void WriteAlterColumnSetDefault(IndentedTextWriter writer, Table table, Column column)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }
            if (column == null)
            {
                throw new ArgumentNullException(nameof (column));
            }

            string defaultValue = Producer.GetDefaultValue(column);

            // An empty default writes nothing here, although WriteColumnDifference only checks for
            // null before calling.
            if (string.IsNullOrEmpty(defaultValue))
            {
                return;
            }

            WriteBeginAlterTable(writer, table);
            writer.Write("ALTER COLUMN ");
            writer.Write(Producer.EscapeIdentifier(column.Name));
            writer.Write(" SET DEFAULT ");
            writer.Write(defaultValue);
            WriteEndAlterTable(writer, table);
        }

        /// <summary>
        /// Writes the alter column drop default.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="table"></param>
        /// <param name="column"></param>
        public virtual void WriteAlterColumnDropDefault(IndentedTextWriter writer, Table table, Column column)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }
            if (column == null)
            {
                throw new ArgumentNullException(nameof (column));
            }

            WriteBeginAlterTable(writer, table);
            writer.Write("ALTER COLUMN ");
            writer.Write(Producer.EscapeIdentifier(column.Name));
            writer.Write(" DROP DEFAULT");
            WriteEndAlterTable(writer, table);
        }

        /// <summary>
        /// Writes the alter column type.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="table"></param>
        /// <param name="column"></param>
        /// <param name="existingColumn"></param>
        public virtual void WriteAlterColumnType(IndentedTextWriter writer, Table table, Column column, Runtime.Database.Management.Column existingColumn)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }
            if (column == null)
            {
                throw new ArgumentNullException(nameof (column));
            }

            string columnName = Producer.EscapeIdentifier(column.Name);
            string columnDataType = Producer.GetDataType(column);

            WriteBeginAlterTable(writer, table);
            writer.Write("ALTER COLUMN ");
            writer.Write(columnName);
            writer.Write(" TYPE ");
            writer.Write(columnDataType);
            // With explicit casts, USING converts existing data during the type change. For
            // example, changing column x to varchar writes TYPE varchar USING CAST("x" AS
            // varchar); PostgreSQL otherwise needs an implicit assignment cast between the types.
            if (Producer.ExplicitCasts)
            {
                writer.Write(" USING ");
                writer.Write("CAST(");
                writer.Write(columnName);
                writer.Write(" AS ");
                writer.Write(columnDataType);
                writer.Write(")");
            }

            WriteEndAlterTable(writer, table);
        }

        /// <summary>
        /// Writes the alter table add column.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="table"></param>
        /// <param name="column"></param>
        public virtual void WriteAddColumn(IndentedTextWriter writer, Table table, Column column)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }
            if (column == null)
            {
                throw new ArgumentNullException(nameof (column));
            }

            WriteBeginAlterTable(writer, table);
            writer.Write("ADD COLUMN ");
            writer.Write(Producer.EscapeIdentifier(column.Name));
            writer.Write(' ');
            // Only the name and the type without width are written. Collation, default and
            // nullability are not part of this statement.
            writer.Write(Producer.GetDataType(column));

            WriteEndAlterTable(writer, table);
        }

        #region Methods - Utilities

        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="table"></param>
        public virtual void WriteBeginAlterTable(IndentedTextWriter writer, Table table)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }

            // The table name comes from GetFullName(Table), so it is schema-qualified and escaped.
            WriteBeginAlterTable(writer, GetFullName(table));
        }
		
        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="tableName"></param>
        public virtual void WriteBeginAlterTable(IndentedTextWriter writer, string tableName)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (tableName == null)
            {
                throw new ArgumentNullException(nameof (tableName));
            }

            writer.Write("ALTER TABLE ");
            writer.WriteLine(tableName);
            // The clause written after this header lands on the next line, one level in.
            // WriteEndAlterTable lowers the indent again, so each begin must be paired with one
            // end or the indentation drifts. The result looks like: ALTER TABLE s.t, newline,
            // indented DROP COLUMN c CASCADE;
            writer.Indent++;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="table"></param>
        public virtual void WriteEndAlterTable(IndentedTextWriter writer, Table table)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }

            // The name is computed only to reach the string overload, which does not use it. A
            // null table is still rejected by GetFullName.
            WriteEndAlterTable(writer, GetFullName(table));
        }
		
        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="tableName"></param>
        public virtual void WriteEndAlterTable(IndentedTextWriter writer, string tableName)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }

            // The indent is lowered before the semicolon. IndentedTextWriter only indents at the
            // start of a line, so the ';' ends the indented clause line.
            writer.Indent--;
            writer.WriteLine(';');
        }

        private static string EscapeStringLiteral(string value)
        {
            if (value == null)
            {
                return null;
            }

            // Doubles single quotes so the value can sit inside a SQL string literal; null passes
            // through as null.
            return value.Replace("'", "''");
        }

        #endregion

        #endregion

        #endregion

        #region Methods - Sequences

        /// <summary>
        /// Gets the sequence name.
        /// </summary>
        /// <param name="column">The <see cref="T:CodeFluent.Model.Persistence.Column"/> to use.</param>
        /// <returns>A string.</returns>
        /// <remarks>
        /// This method can be overriden in order to implement custom sequence name.
        /// </remarks>
        public virtual string GetSequenceName(Column column)
        {
            if (column == null)
            {
                throw new ArgumentNullException(nameof (column));
            }

            // Formats the producer's SequenceNameFormat with the table name as {0} and the column
            // name as {1}, using the project's culture. With "{0}_{1}_seq", table Order and column
            // Id give Order_Id_seq, which is then escaped and schema-prefixed.
            string output = string.Format(Project.Culture, Producer.SequenceNameFormat, column.Table.Name, column.Name);
            return GetTablePrefix(column.Table) + Producer.EscapeIdentifier(output);
        }

        /// <summary>
        /// Writes the create sequence.
        /// </summary>
        /// <param name="writer">The <see cref="System.CodeDom.Compiler.IndentedTextWriter"/> to use.</param>
        /// <param name="column">The column to use.</param>
        public virtual void WriteSequenceCreate(IndentedTextWriter writer, Column column)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (column == null)
            {
                throw new ArgumentNullException(nameof (column));
            }

            if (!HasSequence(column))
            {
                return;
            }

            string sequenceName = GetSequenceName(column);

            // Any sequence of the same name is dropped first, with CASCADE, so the script can run
            // against a database that already has it. Defaults that use the old sequence go with
            // it.
            writer.WriteLine("DROP SEQUENCE IF EXISTS " + sequenceName + " CASCADE;");

            writer.Write("CREATE SEQUENCE ");
            writer.Write(sequenceName);
            // The sequence is created with PostgreSQL's default start and increment; no options
            // are written.
            writer.WriteLine(';');
			
            Producer.WriteBatchEnd(writer);
        }
		
        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="column"></param>
        public virtual void WriteSequenceSetOwner(IndentedTextWriter writer, Column column)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (column == null)
            {
                throw new ArgumentNullException(nameof (column));
            }

            if (!HasSequence(column))
            {
                return;
            }

            string sequenceName = GetSequenceName(column);

            // OWNED BY ties the sequence to the column, so dropping the column or table also drops
            // the sequence. The table and column must already exist when this runs.
            writer.Write("ALTER SEQUENCE ");
            writer.Write(sequenceName);
            writer.Write(" OWNED BY ");
            writer.Write(GetFullName(column.Table));
            writer.Write('.');
            writer.Write(Producer.EscapeIdentifier(column.Name));
            writer.WriteLine(";");

            Producer.WriteBatchEnd(writer);
        }
		
        /// <summary>
        /// 
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="column"></param>
        public virtual void WriteSequenceCorrectValue(IndentedTextWriter writer, Column column)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (column == null)
            {
                throw new ArgumentNullException(nameof (column));
            }

            if (!HasSequence(column))
            {
                return;
            }

            string sequenceName = GetSequenceName(column);

            // Moves the sequence to the column's current maximum, so the next value follows
            // existing rows; with a maximum of 41 the next nextval gives 42. The schema-qualified
            // sequence name is passed as a string literal with single quotes doubled.
            writer.Write("SELECT setval(");
            writer.Write("'" + EscapeStringLiteral(sequenceName) + "'");
            writer.Write(", max(");
            writer.Write(Producer.EscapeIdentifier(column.Name));
            writer.Write(")) FROM ");
            writer.Write(GetFullName(column.Table));
            writer.WriteLine(";");
            Producer.WriteBatchEnd(writer);
        }

        #endregion

        #region Methods - Generic

        /// <summary>
        /// Writes a generic table.
        /// </summary>
        /// <param name="writer">The <see cref="System.CodeDom.Compiler.IndentedTextWriter"/> to use.</param>
        /// <param name="table">The <see cref="CodeFluent.Model.Persistence.Table"/> to use.</param>
        public override void WriteCreate(IndentedTextWriter writer, Table table)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof (writer));
            }
            if (table == null)
            {
                throw new ArgumentNullException(nameof (table));
            }

            // Sequences are created before the table so column defaults in the CREATE TABLE can
            // refer to them.
            foreach (Column column in table.Columns)
            {
                WriteSequenceCreate(writer, column);
            }
			
            base.WriteCreate(writer, table);

            // Ownership is set only after base.WriteCreate, because OWNED BY needs the table and
            // its columns to exist.
            foreach (Column column in table.Columns)
            {
                WriteSequenceSetOwner(writer, column);
            }
        }

        #endregion

        #endregion

        #endregion

        #region Properties
        #region Properties - SqlProducer

        /// <summary>
        /// Gets the SQL producer.
        /// </summary>
        /// <value>The SQL producer.</value>
        public PostgreSQLProducer Producer
        {
            get
            {
                // Narrows the base producer to the PostgreSQL one. The constructor accepts only a
                // PostgreSQLProducer, so for instances built through it the cast holds.
                return (PostgreSQLProducer)base.Producer;
            }
        }

        #endregion

        #endregion
    }
}
