/*
 * Generates PostgreSQL view definitions by overriding hooks of the shared ViewsProducer.
 * WriteCreate looks up the view body for the producer's language. If there is none, it raises a
 * warning and skips the view; otherwise it writes CREATE OR REPLACE VIEW under the name from
 * GetFullName. The body is emitted through the inherited WriteStatement, and the CASE and AS
 * overrides write double-quoted column aliases. Schema choice, identifier escaping and batch
 * termination all come from the owning PostgreSQLProducer.
 */
namespace GalreTo.Producers.PostgreSQL
{
    using System;
    using System.CodeDom.Compiler;
    using GalreTo.Model;
    using GalreTo.Model.Persistence;
    using GalreTo.Model.Common;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Producers.Database;
    using GalreTo.Runtime;
    using GalreTo.Runtime.PostgreSQL;
    using View = GalreTo.Model.Persistence.View;

    /// <summary>
    /// PostgreSQL Table Views producer.
    /// </summary>
    public class PostgreSQLViewsProducer : ViewsProducer
    {
        /// <summary>
        /// Creates a new <see cref="PostgreSQLViewsProducer"/> instance.
        /// </summary>
        /// <param name="producer">The <see cref="PostgreSQLProducer"/> instance.</param>
        public PostgreSQLViewsProducer(PostgreSQLProducer producer)
            : base(producer)
        {
        }

        /// <summary>
        /// Gets the PostgreSQL producer.
        /// </summary>
        public new PostgreSQLProducer Producer
        {
            get
            {
                // The constructor only passes a PostgreSQLProducer to the base, so this cast
                // recovers that type.
                return (PostgreSQLProducer)base.Producer;
            }
        }

        /// <summary>
        /// Writes the DROP statement.
        /// </summary>
        /// <param name="writer">The output writer.</param>
        /// <param name="view">The view.</param>
        public override void WriteDrop(IndentedTextWriter writer, View view)
        {
        }

        /// <summary>
        /// Gets the full name.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <returns></returns>
        public override string GetFullName(View view)
        {
            if (view == null)
                throw new ArgumentNullException("view");

            // With schemas enabled, the view's owner is used, falling back to DefaultSchema when
            // GetOwner returns null; with schemas disabled, even an owned view goes into
            // DefaultSchema.
            string owner = Producer.MustProduceSchemas ? ((GetOwner(view)) ?? Producer.DefaultSchema) : Producer.DefaultSchema;

            // Schema and view name are escaped separately so the dot between them stays an
            // unescaped separator.
            return Producer.EscapeIdentifier(owner) + "." + Producer.EscapeIdentifier(view.FullName);
        }

        /// <summary>
        /// Writes the CASE expression statement.
        /// </summary>
        /// <param name="writer">The output writer.</param>
        /// <param name="view">The view.</param>
        /// <param name="statement">The statement.</param>
        public override void WriteCaseExpressionStatement(IndentedTextWriter writer, View view, ProcedureSetStatement statement)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (statement == null)
                throw new ArgumentNullException("statement");

            // Only CASE-type set statements are handled here; any other operation is rejected as
            // an argument error.
            if (statement.Operation != ProcedureOperationType.Case)
                throw new ArgumentException(null, "statement");

            writer.Write(" CASE");

            // Items are written in list order: each if-statement becomes WHEN condition THEN
            // value, and any other item becomes an ELSE, so an ELSE placed mid-list would appear
            // mid-expression.
            foreach (ProcedureStatement item in statement.Case)
            {
                ProcedureIfStatement branch = item as ProcedureIfStatement;

                if (branch != null)
                {
                    // A WHEN branch needs both a condition and a result; a missing part means the
                    // model was built inconsistently.
                    if (branch.ConditionStatement == null)
                        throw new CodeFluentInternalException();
                    if (branch.TrueStatement == null)
                        throw new CodeFluentInternalException();

                    writer.Write(" WHEN ");
                    WriteStatement(writer, view, branch.ConditionStatement);
                    writer.Write(" THEN ");
                    WriteStatement(writer, view, branch.TrueStatement);
                }
                else
                {
                    writer.Write(" ELSE ");
                    WriteStatement(writer, view, item);
                }
            }

            // The whole CASE is aliased by the left expression's literal, giving for example CASE
            // WHEN ... THEN ... ELSE ... END AS "Status"; the literal is written without escaping.
            writer.Write(" END AS \"");
            writer.Write(statement.LeftExpression.Literal);
            writer.Write("\"");
        }

        /// <summary>
        /// Writes the AS statement.
        /// </summary>
        /// <param name="writer">The output writer.</param>
        /// <param name="view">The view.</param>
        /// <param name="statement">The statement.</param>
        public override void WriteAsStatement(IndentedTextWriter writer, View view, ProcedureSetStatement statement)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (statement == null)
                throw new ArgumentNullException("statement");

            if (statement.As == null)
                throw new ArgumentException(null, "statement");

            // Only plain string literals are written directly as a double-quoted alias; every
            // other AS form is left to the base implementation.
            if (statement.As.IsLiteral && statement.As.Literal is string)
            {
                writer.Write(" AS \"");
                writer.Write(statement.As.Literal);
                writer.Write("\"");
                return;
            }

            base.WriteAsStatement(writer, view, statement);
        }

        /// <summary>
        /// Writes the create statement.
        /// </summary>
        /// <param name="writer">The output writer.</param>
        /// <param name="view">The view.</param>
        public override void WriteCreate(IndentedTextWriter writer, View view)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (view == null)
                throw new ArgumentNullException("view");

            // The body is picked by the producer's language name, so a view defined only for other
            // languages yields a warning event and no SQL.
            ProcedureStatement statement = view.GetBodyStatement(Producer.LanguageName);

            if (statement == null)
            {
                Producer.Producer.OnInstanceProduction(
                    this,
                    ProductionEventArgs.CreateWarningEvent(
                        string.Concat("View '", view.Name, "' will be skipped because no '", Producer.LanguageName, "' body is defined for it."),
                        Producer.Producer.DisplayName));

                return;
            }

            // CREATE OR REPLACE lets the script be rerun over an existing view without first
            // dropping it.
            writer.WriteLine("CREATE OR REPLACE VIEW " + this.GetFullName(view) + " AS");
            this.WriteStatement(writer, view, statement);
            writer.WriteLine(";");
            // The batch terminator follows the semicolon so each view definition ends up in its
            // own batch.
            Producer.WriteBatchEnd(writer);
        }
    }
}
