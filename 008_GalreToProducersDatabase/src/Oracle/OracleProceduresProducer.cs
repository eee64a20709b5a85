/*
 * Specialises the generic procedures writer for PL/SQL. Every procedure name is qualified with a
 * schema, which is the package's schema or the producer's default. Names and parameters go through
 * the producer's escaping, and the parameter tokens are reordered so that the direction sits
 * between the name and the type. Bodies follow AS, and drops are routed through the producer's
 * execute-immediate helper. ValidateProcedures sends ALTER PACKAGE statements to the live
 * database, so it can only succeed once the packages exist there.
 */
using System;
using System.CodeDom.Compiler;
using System.Data;
using GalreTo.Model.Persistence;
using Procedure = GalreTo.Model.Persistence.Procedure;

namespace GalreTo.Producers.Database.Oracle
{
    /// <summary>
    /// Writes the Oracle (PL/SQL) procedures: names are double-quoted, procedures are created
    /// with CREATE OR REPLACE, drops ignore missing objects.
    /// </summary>
    public class OracleProceduresProducer : ProceduresProducer
    {
        public OracleProceduresProducer(OracleProducer producer)
            : base(producer)
        {
        }

        public new OracleProducer Producer
        {
            get
            {
                // The cast holds because the only constructor accepts an OracleProducer.
                return (OracleProducer)base.Producer;
            }
        }

        /// <summary>
        /// Oracle writes the direction between the name and the type: "name IN OUT type".
        /// </summary>
        public override string ParameterFormat
        {
            get
            {
                // The tokens come out as name, direction, type, then default. For example "p", "
                // IN OUT", " NUMBER" and " DEFAULT 0" join to give p IN OUT NUMBER DEFAULT 0.
                // Index {2}, the size token, is never placed, so declarations carry no size.
                return "{0}{4}{1}{3}";
            }
        }

        /// <summary>
        /// Gets the full name of the ref cursor type of a schema's runtime package.
        /// </summary>
        public virtual string GetFullCursorTypeName(string schema)
        {
            if (schema == null)
                throw new ArgumentNullException("schema");

            // Builds schema.package.type with each part escaped separately. It names the cursor
            // type that OracleRuntimeSupportProducer declares in each schema's runtime package.
            return Producer.EscapeIdentifier(schema) + "." + Producer.EscapeIdentifier(Producer.RuntimePackageName) + "." + Producer.EscapeIdentifier(OracleRuntimeSupportProducer.CursorTypeName);
        }

        public virtual string GetSchema(Procedure procedure)
        {
            if (procedure == null)
                throw new ArgumentNullException("procedure");

            // A procedure outside any package, or in a package whose schema is empty, falls back
            // to the producer's DefaultSchema.
            if (procedure.Package == null || string.IsNullOrEmpty(procedure.Package.Schema))
                return Producer.DefaultSchema;
            return procedure.Package.Schema;
        }

        public override string GetFullName(Procedure procedure)
        {
            if (procedure == null)
                throw new ArgumentNullException("procedure");

            // Unlike the base version, which prefixes the table's schema only when schemas are
            // produced, this version always prefixes the schema from GetSchema. It also passes the
            // name through OracleProducer.NormalizeProcedureName before escaping it.
            return Producer.EscapeIdentifier(GetSchema(procedure)) + "." + Producer.EscapeIdentifier(OracleProducer.NormalizeProcedureName(procedure.Name));
        }

        public override void WriteDrop(IndentedTextWriter writer, Procedure procedure)
        {
            // The drop statement goes through the producer's execute-immediate helper with its
            // flag set to true. It is then followed by the batch terminator, so the next statement
            // starts a new batch.
            Producer.WriteExecuteImmediate(writer, true, "DROP PROCEDURE " + GetFullName(procedure));
            Producer.WriteBatchEnd(writer);
        }

        public override void WriteHeader(IndentedTextWriter writer, Procedure procedure)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // CREATE OR REPLACE lets the create script run over a procedure that already exists. A
            // null procedure still throws, from GetFullName.
            writer.WriteLine("CREATE OR REPLACE PROCEDURE " + GetFullName(procedure));
        }

        public override string GetParameterNameToken(Parameter parameter, string name)
        {
            // The valid identifier is passed through the producer's ParameterNameFormat and then
            // escaped. WriteParameterReference builds exactly the same string, so references in
            // the body match the declarations.
            return Producer.EscapeIdentifier(string.Format(Producer.ParameterNameFormat, Producer.GetValidIdentifier(name)));
        }

        public override string GetParameterDirectionToken(Parameter parameter, ParameterDirection direction)
        {
            // Input, ReturnValue and any other direction are written as IN, so every parameter
            // gets an explicit mode. InputOutput is written as IN OUT rather than the base INOUT.
            switch (direction)
            {
                case ParameterDirection.Output:
                    return " OUT";
                case ParameterDirection.InputOutput:
                    return " IN OUT";
                default:
                    return " IN";
            }
        }

        public override string GetParameterDefaultValueToken(Parameter parameter, string defaultValue)
        {
            // Uses the DEFAULT keyword where the base writes " = ".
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
            // Escapes each part before the base method joins the parts with dots. A null table or
            // schema stays null, so the base still leaves those prefixes out.
            base.WriteColumnName(writer, procedureOrView, statement, Producer.EscapeIdentifier(columnName), tableName == null ? null : Producer.EscapeIdentifier(tableName), schemaName == null ? null : Producer.EscapeIdentifier(schemaName));
        }

        /// <summary>
        /// PL/SQL: the body follows "AS", declarations before BEGIN.
        /// </summary>
        public override void WriteCreate(IndentedTextWriter writer, Procedure procedure)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (procedure == null)
                throw new ArgumentNullException("procedure");

            WriteHeader(writer, procedure);
            // With no parameters, no parenthesised list is written at all, whereas the base
            // WriteCreate always writes one, even an empty ().
            if (procedure.Parameters.Count > 0)
            {
                writer.WriteLine("(");
                writer.Indent++;
                int count = 0;
                foreach (Parameter parameter in procedure.Parameters)
                {
                    // A comma ends the previous parameter's line, so the last parameter has no
                    // trailing comma; the WriteLine after the loop ends its line.
                    if (count > 0)
                        writer.WriteLine(",");
                    count++;
                    WriteParameter(writer, parameter);
                }
                writer.Indent--;
                writer.WriteLine();
                writer.WriteLine(")");
            }
            // The body starts after AS. WriteBodyStart and WriteBodyEnd defer to the producer's
            // WriteBegin and WriteEnd, and WriteFooter ends the batch.
            writer.WriteLine("AS");
            WriteBodyStart(writer, procedure);
            WriteBody(writer, procedure);
            WriteBodyEnd(writer, procedure);
            WriteFooter(writer, procedure);
        }

        /// <summary>
        /// Oracle opens a transaction with its first statement: Begin writes nothing.
        /// </summary>
        public override void WriteTransactionOperation(IndentedTextWriter writer, ProcedureStatement statement, ProcedureTransactionOperationType operation)
        {
            // Commit and Rollback still pass through the base switch.
            if (operation == ProcedureTransactionOperationType.Begin)
                return;

            base.WriteTransactionOperation(writer, statement, operation);
        }

        /// <summary>
        /// Recompiles the produced packages, so invalid ones are reported now rather than at
        /// their first call.
        /// </summary>
        public virtual void ValidateProcedures()
        {
            // Runs one ALTER PACKAGE ... COMPILE per package in the project model, directly
            // against the producer's database. A package with an empty schema uses DefaultSchema,
            // the same fallback GetSchema applies to procedures.
            foreach (ProcedurePackage package in Project.Database.Packages)
            {
                string schema = string.IsNullOrEmpty(package.Schema) ? Producer.DefaultSchema : package.Schema;
                Producer.Database.ExecuteNonQuery("ALTER PACKAGE " + Producer.EscapeIdentifier(schema) + "." + Producer.EscapeIdentifier(package.Name) + " COMPILE");
            }
        }
    }
}
