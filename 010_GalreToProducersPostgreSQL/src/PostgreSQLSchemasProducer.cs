using System;
using System.CodeDom.Compiler;
using GalreTo.Model;
using GalreTo.Producers.Database;

namespace GalreTo.Producers.PostgreSQL
{
    /// <summary>
    /// A <see cref="DatabaseProducer"/> for managing PostgreSQL <see cref="Schema"/>s.
    /// </summary>
    public class PostgreSQLSchemasProducer : SchemasProducer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PostgreSQLSchemasProducer"/> class.
        /// </summary>
        /// <param name="postgresqlProducer">The PostgreSQL related <see cref="DatabaseProducer"/>.</param>
        public PostgreSQLSchemasProducer(PostgreSQLProducer postgresqlProducer) : base(postgresqlProducer) {}

        /// <summary>
        /// Gets the <see cref="PostgreSQLProducer"/>.
        /// </summary>
        public new PostgreSQLProducer Producer
        {
            get { return (PostgreSQLProducer)base.Producer; }
        }

        /// <summary>
        /// Writes the code creating a <see cref="Schema"/>.
        /// </summary>
        /// <param name="writer">The <see cref="IndentedTextWriter"/> to use.</param>
        /// <param name="schema">The <see cref="Schema"/> to create.</param>
        public override void WriteCreate(IndentedTextWriter writer, Schema schema)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (schema == null)
                throw new ArgumentNullException("schema");

            // PERFORM and FOUND exist only in PL/pgSQL, so this output is valid only inside the
            // anonymous block opened by Write.
            writer.Write("PERFORM schema_name FROM information_schema.schemata WHERE schema_name = '");
            // The name is placed inside a string literal compared against information_schema, so
            // it is escaped with false here, unlike the CREATE SCHEMA identifier below.
            writer.Write(Producer.EscapeIdentifier(GetFullName(schema), false));
            writer.WriteLine("';");

            // Checking first lets the script run again on a database that already has the schema
            // without failing on CREATE SCHEMA.
            writer.WriteLine("IF NOT FOUND THEN");
            writer.Indent++;

            writer.Write("CREATE SCHEMA ");
            writer.Write(Producer.EscapeIdentifier(GetFullName(schema)));
            writer.WriteLine(";");

            writer.Indent--;
            writer.WriteLine("END IF;");
            writer.WriteLine();
        }

        /// <summary>
        /// Writes the code producing the script.
        /// </summary>
        /// <param name="writer">The <see cref="IndentedTextWriter"/> to use.</param>
        /// <param name="subType">Type of the script, 'on members' or 'individually'.</param>
        /// <returns>true if code was produced, false otherwise.</returns>
        public override bool Write(IndentedTextWriter writer, ScriptSubType subType)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Other sub-types go straight to the base, with no block or transaction around them.
            if (!subType.Equals(ScriptSubType.Create))
                return base.Write(writer, subType);

            // The anonymous block depends on the PL/pgSQL language, so the language is ensured
            // before the block opens.
            Producer.ProceduresProducer.WriteCreatePlPgSQLIfNotExists(writer);
            Producer.ProceduresProducer.WriteBeginAnonymousBlock(writer);

            // Every schema creation runs in one transaction inside the block; the calls below
            // close the transaction first and then the block, reversing the order they were
            // opened.
            Producer.WriteBegin(writer);

            bool c = base.Write(writer, subType);

            Producer.WriteEnd(writer);

            Producer.ProceduresProducer.WriteEndAnonymousBlock(writer);

            return c;
        }
    }
}
