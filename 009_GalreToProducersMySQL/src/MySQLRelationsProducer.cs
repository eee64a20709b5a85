/*
 * Writes MySQL foreign key statements. WriteCreateForeignKey emits ALTER TABLE ... ADD CONSTRAINT
 * ... FOREIGN KEY ... REFERENCES, then ends the batch. The tables producer supplies the table,
 * constraint and referenced-table names, and the procedures producer writes each column name. The
 * drop methods check their arguments and write no text, and WriteDrop(writer) returns true.
 */
using System;
using System.CodeDom.Compiler;

using GalreTo.Model.Persistence;
using GalreTo.Producers.Database;
using GalreTo.Runtime.Database.Management;
using Column = GalreTo.Model.Persistence.Column;

namespace GalreTo.Producers.MySQL
{
	public class MySQLRelationsProducer : RelationsProducer
	{
		public MySQLRelationsProducer(MySQLProducer producer) : base(producer)
		{

        }

        public MySQLProducer Producer
        {
            get { return (MySQLProducer)base.Producer; }
        }
        public override void WriteCreateForeignKey(IndentedTextWriter writer, Constraint constraint)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (constraint == null)
            {
                throw new ArgumentNullException("constraint");
            }

            // Only foreign key constraints are accepted; any other constraint type throws
            // ArgumentException.
            if (constraint.ConstraintType != ConstraintType.ForeignKey)
            {
                throw new ArgumentException(null, "constraint");
            }

            writer.Write("ALTER TABLE " + Producer.TablesProducer.GetFullName(constraint.Table) + " ADD CONSTRAINT " + Producer.TablesProducer.GetFullName(constraint) + " FOREIGN KEY(");

            // The counter only decides whether a separator comes before a column, so columns
            // appear in the constraint's order.
            int i = 0;

            foreach (Column column in constraint.Columns)
            {
                if (i > 0)
                {
                    writer.Write(", ");
                }

                i++;
                Producer.ProceduresProducer.WriteColumnName(writer, column.Name);
            }

            writer.WriteLine(")");
            writer.Indent++;
            writer.Write("REFERENCES ");
            writer.Write(Producer.TablesProducer.GetFullName(constraint.ReferencedTable));
            writer.Write(" (");
            i = 0;

            // Referenced columns are written in their own order and pair by position with the
            // local columns listed above.
            foreach (Column column in constraint.ReferencedColumns)
            {
                if (i > 0)
                {
                    writer.Write(",");
                }

                i++;
                Producer.ProceduresProducer.WriteColumnName(writer, column.Name);
            }

            writer.Indent--;
            writer.Write(");");
            writer.WriteLine();

            // The batch terminator comes from the main producer, so each constraint forms its own
            // batch.
            Producer.WriteBatchEnd(writer);
        }

        public override void WriteDropForeignKey(IndentedTextWriter writer, Constraint constraint)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (constraint == null)
            {
                throw new ArgumentNullException("constraint");
            }
        }

        public override void WriteDrop(IndentedTextWriter writer, Key key)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (key == null)
            {
                throw new ArgumentNullException("key");
            }
        }

        public static string DroppingProcedureName = "DROP_FOREIGN_KEY";

        public override bool WriteDrop(IndentedTextWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            return true;
        }
	}
}
