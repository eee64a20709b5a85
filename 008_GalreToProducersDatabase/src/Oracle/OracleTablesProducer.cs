using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Resources;
using System.Data;

using GalreTo.Model;
using GalreTo.Model.Persistence;
using GalreTo.Model.Common;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Database;
using GalreTo.Runtime.Oracle;
using Constraint = GalreTo.Model.Persistence.Constraint;

namespace GalreTo.Producers.Database.Oracle
{
    public class OracleTablesProducer : TablesProducer
    {
        public OracleTablesProducer(OracleProducer oracleProducer)
            : base(oracleProducer)
        {
        }

        public OracleProducer Producer
        {
            get
            {
                return (OracleProducer)base.Producer;
            }
        }

        public override string GetFullName(Constraint constraint)
        {
            if (constraint == null)
            {
                throw new ArgumentNullException("constraint");
            }
            // double quote to preserve case
            return "\"" + base.GetFullName(constraint) + "\"";
        }

        public override string GetOwner(Table table)
        {
            // A null owner from the base is replaced by DefaultSchema; an empty string is returned
            // unchanged.
            string owner = base.GetOwner(table);
            if (owner == null)
            {
                return this.Producer.DefaultSchema;
            }
            return owner;
        }

        public virtual bool MustDropPurge(Table table)
        {
            // A table's dropPurge attribute wins. Otherwise the project's defaultDropPurge
            // applies, and that defaults to false.
            bool defaultdropPurge = this.Producer.GetXmlAttribute<bool>(this.Project, "defaultDropPurge", false);
            return this.Producer.GetXmlAttribute<bool>(table, "dropPurge", defaultdropPurge);
        }

        public virtual bool MustDropCascadeConstraints(Table table)
        {
            // Same precedence as MustDropPurge, but the fallback is true, so drops include CASCADE
            // CONSTRAINTS unless an attribute turns it off.
            bool defaultdropCascadeConstraints = this.Producer.GetXmlAttribute<bool>(this.Project, "defaultDropCascadeConstraints", true);
            return this.Producer.GetXmlAttribute<bool>(table, "dropCascadeConstraints", defaultdropCascadeConstraints);
        }

        public override string GetFullName(TableRef table)
        {
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }

            string tableFullName = table.TableFullName;
            // A null or empty TableFullName is returned as it is.
            if (!string.IsNullOrEmpty(tableFullName))
            {
                tableFullName = tableFullName.Replace("[", "\"").Replace("]", "\"");
                // A name containing $ is collapsed into one identifier. For [dbo]$[Orders], the
                // brackets become quotes, then the quotes are stripped and $ is replaced by
                // TableRefSeparator. This yields dbo, the separator and Orders joined, which is
                // normalized and wrapped in one pair of quotes.
                if (tableFullName.IndexOf("$") >= 0)
                {
                    tableFullName = NormalizeIdentifier(tableFullName.Replace("\"", "").Replace("$", Producer.TableRefSeparator));
                    // double quote to preserve case
                    tableFullName = "\"" + tableFullName + "\"";
                }
            }
            return tableFullName;
        }

        public override string NormalizeIdentifier(string name)
        {
            return GalreToOraclePersistenceHook.NormalizeIdentifier(name);
        }

        /// <summary>
        /// Any brackets in the base name become double quotes, so [s].[t] becomes "s"."t".
        /// </summary>
        public override string GetFullName(Table table)
        {
            // double quote to preserve case
            return base.GetFullName(table).Replace("[", "\"").Replace("]", "\"");
        }

        public override void WriteDrop(IndentedTextWriter writer, Table table)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }

            // With no attributes set, this produces DROP TABLE "s"."t" CASCADE CONSTRAINTS, with
            // no PURGE.
            string drop = "DROP TABLE " + this.GetFullName(table);
            if (this.MustDropCascadeConstraints(table))
            {
                drop += " CASCADE CONSTRAINTS";
            }
            if (this.MustDropPurge(table))
            {
                drop += " PURGE";
            }
            this.Producer.WriteExecuteImmediate(writer, true, drop);
            this.Producer.WriteBatchEnd(writer);
        }

        public override bool Write(IndentedTextWriter writer, ScriptSubType subType)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Sequences for every table passing MustProduce are written before base.Write, so they
            // appear in the script ahead of everything the base emits.
            if (subType == ScriptSubType.Create)
            {
                foreach (Table table in this.Project.Database.Tables)
                {
                    if (this.MustProduce(table))
                    {
                        this.WriteSequenceCreate(writer, table);
                    }
                }
            }

            return base.Write(writer, subType);
        }

        /// <summary>
        /// Writes "owner"."name", followed by .method when method is non-empty. For example, method
        /// NEXTVAL appends .NEXTVAL.
        /// </summary>
        public virtual void WriteSequenceName(IndentedTextWriter writer, Column column, string method)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            string name = this.GetSequenceName(column);
            string owner;
            // A null or empty table schema falls back to DefaultSchema, the same rule
            // WriteSequenceCreate applies when it creates the sequence.
            if (string.IsNullOrEmpty(column.Table.Schema))
            {
                owner = this.Producer.DefaultSchema;
            }
            else
            {
                owner = column.Table.Schema;
            }

            // output owner
            writer.Write("\"" + owner + "\".");
            // then sequence name
            writer.Write("\"" + name + "\"");

            // finally method
            if (!string.IsNullOrEmpty(method))
            {
                writer.Write("." + method);
            }
        }

        public virtual string GetSequenceName(Column column)
        {
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }
            // i is the 1-based position of the column among its table's identity columns. The name
            // comes from SequenceNameFormat, with the table name as {0} and the table as {1}. A
            // number suffix is added only when the table has more than one identity column: with
            // two, the first gets 1 appended and the second gets 2, while a single identity column
            // gets no suffix.
            int i = 1;
            foreach (Column c in column.Table.IdentityColumns)
            {
                string s = string.Format(Project.Culture, this.Producer.SequenceNameFormat, column.Table.Name, column.Table);
                if (column.Table.IdentityColumns.Count > 1)
                {
                    s += i.ToString();
                }
                if (c == column)
                {
                    return GalreToOraclePersistenceHook.NormalizeIdentifier(s);
                }
                i++;
            }
            // Reached when the column is not one of its table's identity columns, including when
            // the table has none.
            throw new ArgumentException(null, "column");
        }

        public virtual void WriteSequenceCreate(IndentedTextWriter writer, Table table)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (table == null)
            {
                throw new ArgumentNullException("table");
            }

            // Tables without identity columns add nothing to the script.
            if (table.IdentityColumns.Count == 0)
            {
                return;
            }

            foreach (Column column in table.IdentityColumns)
            {
                string name = this.GetSequenceName(column);
                string owner;
                if (string.IsNullOrEmpty(table.Schema))
                {
                    owner = this.Producer.DefaultSchema;
                }
                else
                {
                    owner = table.Schema;
                }

                // The table's sequence text is formatted with owner as {0}, the sequence name as
                // {1}, the table name as {2} and the table as {3}. Each sequence then gets its own
                // execute-immediate statement and batch end.
                string sql = string.Format(Project.Culture, this.Producer.GetCreateSequenceText(table), owner, name, table.Name, table);

                this.Producer.WriteExecuteImmediate(writer, true, sql);
                this.Producer.WriteBatchEnd(writer);
            }
        }

        public override void WriteColumnDefaultValue(IndentedTextWriter writer, Column column)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            // DEFAULT is written only when the model has a non-null default; its text comes from
            // Producer.GetDefaultValue.
            object defaultValue = column.DefaultValue;
            if (defaultValue != null)
            {
                writer.Write(" DEFAULT " + this.Producer.GetDefaultValue(column));
            }
        }

        public override void WriteColumn(IndentedTextWriter writer, Column column)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            if (column == null)
            {
                throw new ArgumentNullException("column");
            }

            // For a computed column, WriteComputedText writes the whole definition and returns
            // true, so the normal name, type and size output is skipped.
            if (this.WriteComputedText(writer, column))
            {
                return;
            }

            // name
            string dataType = this.Producer.GetDataType(column);
            // The column name goes through the procedures producer's column-name writer.
            this.Producer.ProceduresProducer.WriteColumnName(writer, column.Name);
            writer.Write(" ");

            // type
            writer.Write(dataType);

            // size
            string size = this.Producer.GetSize(column);
            // A null size writes nothing; a size of 10 appends " (10)" after the type.
            if (size != null)
            {
                writer.Write(" (" + size + ")");
            }

            // default value
            this.WriteColumnDefaultValue(writer, column);

            // null value
            if (column.IsNullable)
            {
                // NULL or NOT NULL is always written explicitly.
                writer.Write(" NULL");
            }
            else
            {
                writer.Write(" NOT NULL");
            }
        }
    }
}
