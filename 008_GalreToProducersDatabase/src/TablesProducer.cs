using System;
using System.CodeDom.Compiler;
using GalreTo.Model;
using GalreTo.Model.Persistence;

namespace GalreTo.Producers.Database
{
    /// <summary>
    /// Writes the tables scripts (create and drop) of a database producer. Dialects override the
    /// naming and column writers.
    /// </summary>
    public class TablesProducer : SubDatabaseProducer
    {
        public TablesProducer(DatabaseProducer producer)
            : base(producer)
        {
        }

        public override ScriptType ScriptType
        {
            get
            {
                return ScriptType.Tables;
            }
        }

        /// <summary>
        /// Tells if the table belongs to this producer: its entity (when it has one) must be
        /// produced and the table's "produce" attribute must not turn it off.
        /// </summary>
        public virtual bool MustProduce(Table table)
        {
            if (table == null)
                return false;

            if (table.Entity != null && !Producer.MustProduce(table.Entity))
                return false;

            return Producer.GetXmlAttribute<bool>(table, "produce", true);
        }

        /// <summary>
        /// Tells if a column is produced: it is when its table is.
        /// </summary>
        public virtual bool MustProduce(Column column)
        {
            return column != null && MustProduce(column.Table);
        }

        /// <summary>
        /// Tells if the table is a real table of this store: cross-store relation tables are
        /// skipped when the producer says so.
        /// </summary>
        public virtual bool MustProduceTable(Table table)
        {
            if (table == null)
                return false;

            if (table.IsCrossStore && Producer.MustSkipCrossStoreRelations)
                return false;

            return true;
        }

        /// <summary>
        /// Tells if the create statement of the table is written: only for real tables of this
        /// store.
        /// </summary>
        public virtual bool MustProduceCreate(Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            return MustProduceTable(table);
        }

        /// <summary>
        /// Gets the owner (schema) of the table, or null when it has none.
        /// </summary>
        public virtual string GetOwner(Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            if (!Producer.MustProduceSchemas || string.IsNullOrEmpty(table.Schema))
                return null;

            return table.Schema;
        }

        /// <summary>
        /// Returns the identifier unchanged. Dialects with identifier rules override it.
        /// </summary>
        public virtual string NormalizeIdentifier(string name)
        {
            return name;
        }

        /// <summary>
        /// Gets the full name of a table: "[owner].[name]", or "[name]" without an owner.
        /// </summary>
        public virtual string GetFullName(Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            string owner = GetOwner(table);
            if (owner == null)
                return "[" + table.Name + "]";

            return "[" + owner + "].[" + table.Name + "]";
        }

        /// <summary>
        /// Gets the full name of a table reference (the name the model gives it).
        /// </summary>
        public virtual string GetFullName(TableRef table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            return table.TableFullName;
        }

        /// <summary>
        /// Gets the full name of a constraint (the name the model gives it).
        /// </summary>
        public virtual string GetFullName(Constraint constraint)
        {
            if (constraint == null)
                throw new ArgumentNullException("constraint");

            return NormalizeIdentifier(constraint.FullName);
        }

        /// <summary>
        /// Writes the full name of a table.
        /// </summary>
        public virtual void WriteTableName(IndentedTextWriter writer, Table table)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.Write(GetFullName(table));
        }

        /// <summary>
        /// Writes the drop statement of a table.
        /// </summary>
        public virtual void WriteDrop(IndentedTextWriter writer, Table table)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (table == null)
                throw new ArgumentNullException("table");

            writer.WriteLine("DROP TABLE " + GetFullName(table) + ";");
            Producer.WriteBatchEnd(writer);
        }

        /// <summary>
        /// Writes "CREATE TABLE name (" and indents the column list. <see cref="WriteFooter"/>
        /// closes it.
        /// </summary>
        public virtual void WriteHeader(IndentedTextWriter writer, Table table)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (table == null)
                throw new ArgumentNullException("table");

            writer.WriteLine("CREATE TABLE " + GetFullName(table));
            writer.WriteLine("(");
            writer.Indent++;
        }

        /// <summary>
        /// Closes the column list opened by <see cref="WriteHeader"/>.
        /// </summary>
        public virtual void WriteFooter(IndentedTextWriter writer, Table table)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (table == null)
                throw new ArgumentNullException("table");

            writer.WriteLine(");");
            writer.Indent--;
            Producer.WriteBatchEnd(writer);
        }

        /// <summary>
        /// Writes the create statement of a table: columns, primary key and unique constraints.
        /// </summary>
        public virtual void WriteCreate(IndentedTextWriter writer, Table table)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (table == null)
                throw new ArgumentNullException("table");

            WriteHeader(writer, table);
            int count = 0;
            foreach (Column column in table.Columns)
            {
                if (count > 0)
                    writer.WriteLine(",");
                count++;
                WriteColumn(writer, column);
            }

            if (table.PrimaryKey != null && table.PrimaryKey.Columns.Count > 0)
            {
                writer.WriteLine(",");
                WritePrimaryKey(writer, table.PrimaryKey);
            }

            foreach (Constraint constraint in table.Constraints)
            {
                if (constraint.ConstraintType != ConstraintType.Unique && constraint.ConstraintType != ConstraintType.TypeUnique)
                    continue;

                writer.WriteLine(",");
                WriteUniqueConstraint(writer, constraint);
            }
            writer.WriteLine();
            WriteFooter(writer, table);
        }

        /// <summary>
        /// Writes "CONSTRAINT name PRIMARY KEY (columns)".
        /// </summary>
        public virtual void WritePrimaryKey(IndentedTextWriter writer, Constraint constraint)
        {
            WriteConstraint(writer, constraint, "PRIMARY KEY");
        }

        /// <summary>
        /// Writes "CONSTRAINT name UNIQUE (columns)".
        /// </summary>
        public virtual void WriteUniqueConstraint(IndentedTextWriter writer, Constraint constraint)
        {
            WriteConstraint(writer, constraint, "UNIQUE");
        }

        /// <summary>
        /// Writes a named constraint with the given kind on the constraint's columns.
        /// </summary>
        protected virtual void WriteConstraint(IndentedTextWriter writer, Constraint constraint, string kind)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (constraint == null)
                throw new ArgumentNullException("constraint");

            writer.Write("CONSTRAINT " + GetFullName(constraint) + " " + kind + " (");
            int count = 0;
            foreach (Column column in constraint.Columns)
            {
                if (count > 0)
                    writer.Write(", ");
                count++;
                Producer.ProceduresProducer.WriteColumnName(writer, column.Name);
            }
            writer.Write(")");
        }

        /// <summary>
        /// Writes a column: name, type, size, default value and nullability.
        /// </summary>
        public virtual void WriteColumn(IndentedTextWriter writer, Column column)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (column == null)
                throw new ArgumentNullException("column");

            if (WriteComputedText(writer, column))
                return;

            Producer.ProceduresProducer.WriteColumnName(writer, column.Name);
            writer.Write(" " + Producer.GetDataType(column));
            string size = Producer.GetSize(column);
            if (size != null)
                writer.Write("(" + size + ")");

            WriteColumnDefaultValue(writer, column);
            writer.Write(column.IsNullable ? " NULL" : " NOT NULL");
        }

        /// <summary>
        /// Writes " DEFAULT value" when the column has a default value.
        /// </summary>
        public virtual void WriteColumnDefaultValue(IndentedTextWriter writer, Column column)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (column == null)
                throw new ArgumentNullException("column");

            if (column.DefaultValue == null)
                return;

            string defaultValue = Producer.GetDefaultValue(column);
            if (!string.IsNullOrEmpty(defaultValue))
                writer.Write(" DEFAULT " + defaultValue);
        }

        /// <summary>
        /// Writes a computed column ("name AS formula") when the column's property declares a
        /// "computedText" attribute, and tells if it did.
        /// </summary>
        public virtual bool WriteComputedText(IndentedTextWriter writer, Column column)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (column == null)
                throw new ArgumentNullException("column");

            if (column.Property == null)
                return false;

            string text = Producer.GetXmlAttribute<string>(column.Property.Element, "computedText", null);
            if (string.IsNullOrEmpty(text))
                return false;

            Producer.ProceduresProducer.WriteColumnName(writer, column.Name);
            writer.Write(" AS " + Producer.GetFormula(text));
            return true;
        }

        /// <summary>
        /// Writes the create or drop script of every produced table. The generic producer writes
        /// no difference script.
        /// </summary>
        public override bool Write(IndentedTextWriter writer, ScriptSubType subType)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            switch (subType)
            {
                case ScriptSubType.Create:
                    foreach (Table table in Project.Database.Tables)
                    {
                        if (!MustProduce(table) || !MustProduceCreate(table))
                            continue;

                        if (Producer.RunTemplate(writer, table, ScriptType, subType))
                            continue;

                        WriteCreate(writer, table);
                    }
                    return true;

                case ScriptSubType.Drop:
                    foreach (Table table in Project.Database.Tables)
                    {
                        if (!MustProduce(table) || !MustProduceTable(table))
                            continue;

                        if (Producer.RunTemplate(writer, table, ScriptType, subType))
                            continue;

                        WriteDrop(writer, table);
                    }
                    return true;
            }
            return false;
        }
    }
}
