using System;
using System.CodeDom.Compiler;
using System.Data;

using GalreTo.Model.Persistence;
using GalreTo.Producers.Database;

namespace GalreTo.Producers.PostgreSQL
{
    /// <summary>
    /// Writes PostgreSQL procedures as PL/pgSQL functions, and the anonymous blocks the other
    /// PostgreSQL scripts run in.
    /// </summary>
    public class PostgreSQLProceduresProducer : ProceduresProducer
    {
        public PostgreSQLProceduresProducer(PostgreSQLProducer producer)
            : base(producer)
        {
        }

        public new PostgreSQLProducer Producer
        {
            get { return (PostgreSQLProducer)base.Producer; }
        }

        /// <summary>
        /// PL/pgSQL declares the direction first: "OUT name type".
        /// </summary>
        public override string ParameterFormat
        {
            get { return "{4}{0}{1}{3}"; }
        }

        /// <summary>
        /// Opens an anonymous PL/pgSQL block ("DO $$").
        /// </summary>
        public virtual void WriteBeginAnonymousBlock(IndentedTextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteLine("DO $$");
        }

        /// <summary>
        /// Closes the block opened by <see cref="WriteBeginAnonymousBlock"/>.
        /// </summary>
        public virtual void WriteEndAnonymousBlock(IndentedTextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteLine("$$ LANGUAGE plpgsql;");
        }

        /// <summary>
        /// Ensures the PL/pgSQL language exists (older servers don't install it by default).
        /// </summary>
        public virtual void WriteCreatePlPgSQLIfNotExists(IndentedTextWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteLine("CREATE OR REPLACE LANGUAGE plpgsql;");
            Producer.WriteBatchEnd(writer);
        }

        public override string GetFullName(Procedure procedure)
        {
            if (procedure == null)
                throw new ArgumentNullException("procedure");

            string schema = Producer.MustProduceSchemas && procedure.Table != null && !string.IsNullOrEmpty(procedure.Table.Schema) ? procedure.Table.Schema : Producer.DefaultSchema;
            return Producer.EscapeIdentifier(schema) + "." + Producer.EscapeIdentifier(procedure.Name);
        }

        public override void WriteDrop(IndentedTextWriter writer, Procedure procedure)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteLine("DROP FUNCTION IF EXISTS " + GetFullName(procedure) + " CASCADE;");
            Producer.WriteBatchEnd(writer);
        }

        public override void WriteHeader(IndentedTextWriter writer, Procedure procedure)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteLine("CREATE OR REPLACE FUNCTION " + GetFullName(procedure));
        }

        public override string GetParameterNameToken(Parameter parameter, string name)
        {
            return Producer.EscapeIdentifier(string.Format(Producer.ParameterNameFormat, Producer.GetValidIdentifier(name)));
        }

        public override string GetParameterDirectionToken(Parameter parameter, ParameterDirection direction)
        {
            switch (direction)
            {
                case ParameterDirection.Output:
                    return "OUT ";
                case ParameterDirection.InputOutput:
                    return "INOUT ";
            }
            return null;
        }

        public override string GetParameterDefaultValueToken(Parameter parameter, string defaultValue)
        {
            return defaultValue == null ? null : " DEFAULT " + defaultValue;
        }

        public override void WriteParameterReference(IndentedTextWriter writer, Procedure procedure, ProcedureStatement statement, string name)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.Write(Producer.EscapeIdentifier(string.Format(Producer.ParameterNameFormat, Producer.GetValidIdentifier(name))));
        }

        public override void WriteColumnName(IndentedTextWriter writer, object procedureOrView, ProcedureStatement statement, string columnName, string tableName, string schemaName)
        {
            base.WriteColumnName(writer, procedureOrView, statement, Producer.EscapeIdentifier(columnName), tableName == null ? null : Producer.EscapeIdentifier(tableName), schemaName == null ? null : Producer.EscapeIdentifier(schemaName));
        }

        /// <summary>
        /// A function returns its rows as a cursor: "RETURNS SETOF refcursor AS $$ ... $$".
        /// </summary>
        public override void WriteBodyStart(IndentedTextWriter writer, Procedure procedure)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteLine("RETURNS SETOF refcursor AS $$");
            writer.WriteLine("DECLARE");
            writer.Indent++;
            writer.WriteLine(CursorVariable + " refcursor;");
            writer.Indent--;
            Producer.WriteBegin(writer);
        }

        /// <summary>
        /// The cursor variable each result set is opened on.
        /// </summary>
        protected const string CursorVariable = "_c";

        /// <summary>
        /// A query in PL/pgSQL needs a destination: each select is opened as a new cursor
        /// (the variable is reset so every OPEN gets its own portal) and returned.
        /// </summary>
        public override void WriteSelectStatement(IndentedTextWriter writer, Procedure procedure, ProcedureSelectStatement statement)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteLine(CursorVariable + " := NULL;");
            writer.Write("OPEN " + CursorVariable + " FOR ");
            base.WriteSelectStatement(writer, procedure, statement);
            writer.WriteLine("RETURN NEXT " + CursorVariable + ";");
        }

        public override void WriteBodyEnd(IndentedTextWriter writer, Procedure procedure)
        {
            Producer.WriteEnd(writer);
            writer.WriteLine("$$ LANGUAGE plpgsql;");
        }

        /// <summary>
        /// A function runs in its caller's transaction: no transaction statements are written.
        /// </summary>
        public override void WriteTransactionOperation(IndentedTextWriter writer, ProcedureStatement statement, ProcedureTransactionOperationType operation)
        {
        }
    }
}
