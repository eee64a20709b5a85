/*
 * Writes Oracle view DDL for the views producer. Views are created with CREATE OR REPLACE and no
 * separate drop, bracketed names are rewritten into double-quoted identifiers, and views without
 * an owner use the producer's default schema. The body comes from the view's statement in the
 * producer's language, with CASE expressions and string aliases written in Oracle quoting; a view
 * without such a body is skipped with a warning.
 */
using System;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Persistence;
using System.CodeDom.Compiler;
using View = GalreTo.Model.Persistence.View;

namespace GalreTo.Producers.Database.Oracle
{
    public class OracleViewsProducer : ViewsProducer
    {
        public OracleViewsProducer(OracleProducer producer)
            : base(producer)
        {
        }

        public new OracleProducer Producer
        {
            get
            {
                return (OracleProducer)base.Producer;
            }
        }

        public override string GetOwner(View view)
        {
            var owner = base.GetOwner(view);
            // A view with no owner falls under OracleProducer.DefaultSchema.
            if (owner == null)
                return Producer.DefaultSchema;
            return owner;
        }

        public override string GetFullName(View view)
        {
            // Turns bracket quoting into Oracle double quotes, so [S].[V] becomes "S"."V".
            return base.GetFullName(view).Replace("[", "\"").Replace("]", "\"");
        }

        /// <summary>
        /// Left empty because WriteCreate emits CREATE OR REPLACE VIEW, which replaces an existing
        /// view.
        /// </summary>
        public override void WriteDrop(IndentedTextWriter writer, View view)
        {
        }

        public override void WriteCaseExpressionStatement(IndentedTextWriter writer, View view, ProcedureSetStatement statement)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (statement == null)
                throw new ArgumentNullException("statement");

            if (statement.Operation != ProcedureOperationType.Case)
                throw new ArgumentException(null, "statement");

            // Each if-statement becomes WHEN condition THEN value, and any other statement becomes
            // the ELSE branch, producing " CASE WHEN c THEN v ELSE d END AS "Name"".
            writer.Write(" CASE");
            foreach (ProcedureStatement st in statement.Case)
            {
                var ifStatement = st as ProcedureIfStatement;
                if (ifStatement != null)
                {
                    if (ifStatement.ConditionStatement == null)
                        throw new CodeFluentInternalException();

                    if (ifStatement.TrueStatement == null)
                        throw new CodeFluentInternalException();

                    writer.Write(" WHEN ");
                    WriteStatement(writer, view, ifStatement.ConditionStatement);
                    writer.Write(" THEN ");
                    WriteStatement(writer, view, ifStatement.TrueStatement);
                }
                else
                {
                    writer.Write(" ELSE ");
                    WriteStatement(writer, view, st);
                }
            }

            writer.Write(" END AS \"");
            writer.Write(statement.LeftExpression.Literal);
            writer.Write("\"");
        }

        public override void WriteAsStatement(IndentedTextWriter writer, View view, ProcedureSetStatement statement)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (statement == null)
                throw new ArgumentNullException("statement");

            if (statement.As == null)
                throw new ArgumentException(null, "statement");

            // Only string literal aliases are double-quoted, which keeps their case; other aliases
            // use the base writer.
            if (statement.As.IsLiteral && (statement.As.Literal is string))
            {
                writer.Write(" AS \"");
                writer.Write(statement.As.Literal);
                writer.Write("\"");
            }
            else
            {
                base.WriteAsStatement(writer, view, statement);
            }
        }

        public override void WriteCreate(IndentedTextWriter writer, View view)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (view == null)
                throw new ArgumentNullException("view");

            ProcedureStatement statement = view.GetBodyStatement(Producer.LanguageName);
            // Without a body in the producer's language the view is skipped with a production
            // warning rather than an error.
            if (statement == null)
            {
                Producer.Producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent("View '" + view.Name + "' will be skipped because no '" + Producer.LanguageName + "' body is defined for it.", Producer.Producer.DisplayName));
                return;
            }

            writer.WriteLine("CREATE OR REPLACE VIEW " + GetFullName(view) + " AS");
            WriteStatement(writer, view, statement);
            writer.WriteLine(";");

            // Ends the batch after the statement so each view is sent separately.
            Producer.WriteBatchEnd(writer);
        }
    }
}
