using System;
using System.CodeDom.Compiler;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Persistence;
using GalreTo.Producers.Database;
using View = GalreTo.Model.Persistence.View;

namespace GalreTo.Producers.MySQL
{
	/// <summary>
	/// Converts UML views to MySQL views.
	/// </summary>
	public class MySQLViewsProducer : ViewsProducer
	{
		/// <summary>
		/// Creates a new <see cref="MySQLViewsProducer"/> instance.
		/// </summary>
		/// <param name="producer">The owner producer.</param>
		public MySQLViewsProducer(MySQLProducer producer) : base(producer) { }

		/// <summary>
		/// Gets the owner <see cref="MySQLProducer"/>.
		/// </summary>
		public new MySQLProducer Producer
		{
			// The cast holds because the constructor only accepts a MySQLProducer.
			get { return (MySQLProducer)base.Producer; }
		}

		/// <summary>
		/// Writes the view drop statement.
		/// </summary>
		/// <param name="writer">The output writer.</param>
		/// <param name="view">The view.</param>
		public override void WriteDrop(IndentedTextWriter writer, View view)
		{
			// nothing to drop here
		}

		/// <summary>
		/// Gets the view full name.
		/// </summary>
		/// <param name="view">The view.</param>
		/// <returns>The view full name.</returns>
		public override string GetFullName(View view)
		{
			if (view == null)
				throw new ArgumentNullException("view");

			string owner;

			// Same schema rule as for tables: when schemas are off, the view's own owner is
			// ignored.
			if (Producer.MustProduceSchemas)
			{
				owner = GetOwner(view) ?? Producer.DefaultSchema;
			}
			else
			{
				owner = Producer.DefaultSchema;
			}

			// Owner and name are escaped separately, and the dot is added between them outside
			// either escaped part.
			return Producer.EscapeIdentifier(owner) + "." + Producer.EscapeIdentifier(view.FullName);
		}

		/// <summary>
		/// Writes the case expression statement.
		/// </summary>
		/// <remarks>
		/// The syntax is &lt;case case when condition-1 then value1 else value2 end &gt;
		/// </remarks>
		/// <param name="writer">The writer.</param>
		/// <param name="view">The view.</param>
		/// <param name="statement">The statement.</param>
		public override void WriteCaseExpressionStatement(IndentedTextWriter writer, View view, ProcedureSetStatement statement)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (statement == null)
				throw new ArgumentNullException("statement");
			// Only CaseExpression statements are accepted. Any other operation throws.
			if (statement.Operation != ProcedureOperationType.Case)
				throw new ArgumentException(null, "statement");

			writer.Write(" CASE");

			// Entries keep their order. Each ProcedureIfStatement becomes WHEN/THEN, and any other
			// statement becomes ELSE. For example, [if a then 1, 2] aliased x gives " CASE WHEN a
			// THEN 1 ELSE 2 END AS `x`".
			foreach (ProcedureStatement level in statement.Case)
			{
				ProcedureIfStatement ifStatement = level as ProcedureIfStatement;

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
					WriteStatement(writer, view, level);
				}
			}

			// The alias comes from LeftExpression.Literal and is wrapped in backticks.
			writer.Write(" END AS `");
			writer.Write(statement.LeftExpression.Literal);
			writer.Write("`");
		}

		/// <summary>
		/// Writes the AS statement.
		/// </summary>
		/// <param name="writer">The writer.</param>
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

			// Only a string literal is quoted here. Every other As form goes to the base writer.
			if (statement.As.IsLiteral && statement.As.Literal is string)
			{
				writer.Write(" AS `");
				writer.Write(statement.As.Literal);
				writer.Write("`");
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

			// CREATE OR REPLACE overwrites an existing view, so the script can rerun without a
			// prior drop. This is why WriteDrop writes nothing.
			const string statementCreateView = "CREATE OR REPLACE VIEW";
			// CREATE OR REPLACE VIEW <fullname> AS <body>
			ProcedureStatement body = view.GetBodyStatement(Producer.LanguageName);

			// A view with no body for this language is skipped with a warning rather than an
			// error. No statement and no batch end are written for it.
			if (body == null)
			{
				Producer.Producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent("View '" + view.Name + "' will be skipped because no '" + Producer.LanguageName + "' body is defined for it.", Producer.Producer.DisplayName));
				return;
			}

			writer.WriteLine(statementCreateView + " " + GetFullName(view) + " AS");

			WriteStatement(writer, view, body);

			writer.WriteLine(";");

			Producer.WriteBatchEnd(writer);
		}
	}
}
