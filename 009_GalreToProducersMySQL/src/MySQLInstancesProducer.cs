/*
 * Turns model instance data into MySQL script text by overriding the generic instances producer.
 * WriteBatchStart and WriteBatchEnd wrap a batch in a transaction and share the writer's indent
 * level, so they must be called in pairs. Values get MySQL literal forms: dates become quoted
 * strings, Guids go through the blob writer and TimeSpans become tick counts. Row output is placed
 * inside a temporary stored procedure that is created and then called, because the row statements
 * can use control flow that MySQL allows only inside procedures.
 */
using System;
using System.CodeDom.Compiler;
using System.Data;
using GalreTo.Model;
using GalreTo.Model.Persistence;
using GalreTo.Producers.Database;

namespace GalreTo.Producers.MySQL
{
    public class MySQLInstancesProducer : InstancesProducer
    {
        public MySQLInstancesProducer(MySQLProducer producer)
            : base(producer)
        { }
        /// <summary>
        /// Hides the base property so callers get typed access to MySQL members such as
        /// ProceduresProducer and TablesProducer.
        /// </summary>
        public new MySQLProducer Producer
        {
            get { return (MySQLProducer)base.Producer; }
        }
        public override void WriteBatchStart(IndentedTextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteLine("START TRANSACTION;");
            // The indent added here is removed in WriteBatchEnd, so an unpaired call leaves later
            // output misindented.
            writer.Indent++;

            // Stores the current user in the session variable @`_u` for later statements in the
            // batch.
            writer.WriteLine("SET @`_u` := USER();");
        }
        public override void WriteBatchEnd(IndentedTextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.Indent--;
            writer.WriteLine("COMMIT;");
            // The producer's own batch end text comes after the COMMIT, outside the transaction
            // indent.
            Producer.WriteBatchEnd(writer);
        }
        public override void WriteVariable(IndentedTextWriter writer, string name)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            //@`_t`
            writer.Write("@`");
            base.WriteVariable(writer, name);
            writer.Write("`");
        }
        public override void WriteSelectRowVersion(IndentedTextWriter writer, Instance instance, Procedure procedure)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (instance == null)
                throw new ArgumentNullException("instance");
            if (procedure == null)
                throw new ArgumentNullException("procedure");
            // Only a procedure whose root table has a row version column can be handled; anything
            // else is rejected as an argument error.
            if (procedure.Table == null || procedure.Table.RootTable.RowVersionColumn == null)
                throw new ArgumentException(null, "procedure");

            // Resetting first matters because a MySQL SELECT ... INTO that matches no row leaves
            // the variable unchanged, so @`_rv` would otherwise keep a value from an earlier
            // statement.
            writer.WriteLine("SET @`_rv` := NULL;");
            writer.Write("SELECT ");
            Producer.ProceduresProducer.WriteColumnName(writer, procedure.Table.RootTable.RowVersionColumn);
            writer.Write(" INTO @`_rv` FROM ");
            Producer.TablesProducer.WriteTableName(writer, procedure.Table.RootTable);
            WriteSelectRowVersionWhere(writer, instance, procedure);
            writer.WriteLine(";");
        }

        public override void WriteValue(IndentedTextWriter writer, InstanceValue instanceValue, Object value, Nullable<Boolean> unicode)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Null and DBNull are left to the base class so the usual NULL literal is written.
            if (value == null || Convert.IsDBNull(value))
            {
                base.WriteValue(writer, instanceValue, value, unicode);
                return;
            }
            if (value is Guid)
            {
                WriteGuidValue(writer, instanceValue, (Guid)value, unicode);
                return;
            }
            if (value is DateTime)
            {
                // normalize the date
                value = NormalizeValue(value);
                // Each part is zero padded, so a time of 9 h 5 min 3 s 7 ms is written as
                // 09:05:03.007, with a four-digit year and two-digit month and day before it.
                DateTime dt = (DateTime)value;
                writer.Write("'");
                writer.Write(dt.Year.ToString("D4"));
                writer.Write('-');
                writer.Write(dt.Month.ToString("D2"));
                writer.Write('-');
                writer.Write(dt.Day.ToString("D2"));
                writer.Write(' ');
                writer.Write(dt.Hour.ToString("D2"));
                writer.Write(':');
                writer.Write(dt.Minute.ToString("D2"));
                writer.Write(':');
                writer.Write(dt.Second.ToString("D2"));
                writer.Write('.');
                writer.Write(dt.Millisecond.ToString("D3"));
                writer.Write('\'');
            }
            else if (value is TimeSpan)
            {
                TimeSpan ts = (TimeSpan)value;
                // The raw tick count is written as a number in 100-nanosecond units, so one second
                // becomes 10000000.
                writer.Write(ts.Ticks);
            }
            else
                base.WriteValue(writer, instanceValue, value, unicode);
        }

        public virtual void WriteGuidValue(IndentedTextWriter writer, InstanceValue instanceValue, Guid value, Nullable<Boolean> unicode)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Guid.ToByteArray gives 16 bytes, with its first three fields in little-endian order.
            // Being virtual, a subclass can pick another encoding.
            WriteBlobValue(writer, instanceValue, value.ToByteArray(), unicode);
        }

        public override Boolean Write(IndentedTextWriter writer, ScriptSubType subType)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // The foreign key statement is emitted before anything the base class writes.
            Producer.WriteDisableForeignKeyChecks(writer);
            return base.Write(writer, subType);
        }

        public override void WriteRows(IndentedTextWriter writer, Table table)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (table == null)
                throw new ArgumentNullException("table");

            // A table with no rows produces no output at all, not even the procedure.
            if (table.Rows == null || table.Rows.Count == 0)
                return;

            Producer.WriteComment(writer, "In MySQL, we can't use the control flow IF instruction outside of a stored procedure or a function");
            writer.WriteLine();
            string name = "Cf_Write_Instances_Rows";
            // The same fixed procedure name is used for every table. Dropping it first lets each
            // table's procedure replace the one before, and the script can be run again.
            writer.Write("DROP PROCEDURE IF EXISTS `");
            writer.Write(name);
            writer.WriteLine("`;");
            writer.WriteLine();
            writer.Write("CREATE PROCEDURE `");
            writer.Write(name);
            writer.WriteLine("`()");
            Producer.ProceduresProducer.WriteBodyStart(writer, null);
            // The base row statements go inside the procedure body, where IF is allowed.
            base.WriteRows(writer, table);
            Producer.ProceduresProducer.WriteBodyEnd(writer, null);
            writer.WriteLine();
            writer.Write("CALL `");
            writer.Write(name);
            writer.WriteLine("`();");
            writer.WriteLine();
        }
    }
}
