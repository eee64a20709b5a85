using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using GalreTo.Model.Persistence;
using GalreTo.Model;
using GalreTo.Model.Common;
using View = GalreTo.Model.Persistence.View;

namespace GalreTo.Producers.Database
{
	/// <summary>
	/// Defines the views producer class.
	/// </summary>
	public class ViewsProducer : SubDatabaseProducer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ViewsProducer"/> class.
		/// </summary>
		public ViewsProducer(DatabaseProducer databaseProducer) : base(databaseProducer)
		{
		}

		/// <summary>
		/// Gets the script type.
		/// </summary>
		/// <value>The script type.</value>
		public override ScriptType ScriptType
		{
			get
			{
				return ScriptType.Views;
			}
		}

		/// <summary>
		/// Gets the view's owner.
		/// </summary>
		/// <param name="view">The view.</param>
		/// <returns>View's owner, NULL if none.</returns>
		public virtual string GetOwner(View view)
		{
			if (view == null)
			{
				throw new ArgumentNullException("view");
			}

			if (view.Schema != null)
			{
				return view.Schema;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the views' name.
		/// </summary>
		/// <param name="view">The view.</param>
		/// <returns>View's name.</returns>
		public virtual string GetFullName(View view)
		{
			if (view == null)
			{
				throw new ArgumentNullException("view");
			}

			string owner = GetOwner(view);

			if (owner == null)
			{
				return view.FullName;
			}

			// An owner is written in brackets, but view.FullName is written as it is. With schema
			// "dbo" and FullName "vCustomer" the result is [dbo].vCustomer.
			return '[' + owner + "]." + view.FullName;
		}

		/// <summary>
		/// Tells if the producer must produce a given view.
		/// </summary>
		/// <param name="view">The view.</param>
		/// <returns><c>true</c> if a given view must be produced; otherwise, <c>false</c>.</returns>
		public virtual bool MustProduce(View view)
		{
			// The view is produced only when its entity's table passes both table checks. The
			// view's own "produce" XML attribute can then turn it off; Producer.MustProduceViews
			// is the default when the attribute is absent.
			if (!Producer.TablesProducer.MustProduceTable(view.Entity.Table))
			{
				return false;
			}

			if (!Producer.TablesProducer.MustProduce(view.Entity.Table))
			{
				return false;
			}

			if (!Producer.GetXmlAttribute(view.ModelView.Element, "produce", Producer.MustProduceViews))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Writes to the writer.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="subType">Type of the sub.</param>
		/// <returns><c>true</c> if produced code; otherwise <c>false</c>.</returns>
		public override bool Write(IndentedTextWriter writer, ScriptSubType subType)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (subType == ScriptSubType.None)
			{
				return false;
			}

			if (subType == ScriptSubType.Create)
			{
				// Drops are written for every produced view in a first pass, before any CREATE in
				// the second pass. A view whose body selects from another view can then be created
				// after all old definitions are gone.
				List<View> templatedViews = new List<View>();
				foreach (View view in this.Project.Database.Views)
				{
					if (!this.MustProduce(view))
					{
						continue;
					}

					// When a template handles the view, it writes the whole output for that view
					// in this pass, so no default DROP is written.
					if (Producer.RunTemplate(writer, view, this.ScriptType, subType))
					{
						templatedViews.Add(view);
						continue;
					}

					this.WriteDrop(writer, view);
				}

				// This pass must apply the same MustProduce and template checks as the drop pass.
				// If they differ, a view could be created without its earlier drop and fail
				// because it already exists.
				foreach (View view in this.Project.Database.Views)
				{
					if (!this.MustProduce(view))
					{
						continue;
					}

					if (templatedViews.Contains(view))
					{
						continue;
					}

					// nothing to do...
					if (view.Columns.Count == 0)
					{
						string message = "View '" + view.Name + "' has no columns. Cannot create a view without columns.";
						Producer.RaiseWarning(message);
						Producer.WriteComment(writer, message, true);
						continue;
					}

					this.WriteCreate(writer, view);
				}

				return true;
			}

			if (subType == ScriptSubType.Difference)
			{
				return false;
			}

			return false;
		}

		/// <summary>
		/// Writes to the writer a DROP VIEW statement for a given view.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The view.</param>
		public virtual void WriteDrop(IndentedTextWriter writer, View view)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (view == null)
			{
				throw new ArgumentNullException("view");
			}

			Producer.WriteBatchStart(writer);
			// The drop is guarded by an existence check on the view. This lets the script run on a
			// database where the view was never created.
			Producer.WriteObjectCheck(writer, view);

			Producer.WriteBegin(writer);
			writer.Write("DROP VIEW ");
			writer.Write(this.GetFullName(view));
			writer.WriteLine(";");
			Producer.WriteEnd(writer);

			Producer.WriteBatchEnd(writer);
		}

		/// <summary>
		/// Writes to the writer a given view's body statement.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The view.</param>
		/// <param name="statement">The body statement.</param>
		public virtual void WriteStatement(IndentedTextWriter writer, View view, ProcedureStatement statement)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (statement == null)
			{
				throw new ArgumentNullException("statement");
			}

			ProcedureBlockStatement blockStatement = statement as ProcedureBlockStatement;
			if (blockStatement != null)
			{
				this.WriteBlockStatement(writer, view, blockStatement);
				return;
			}

			ProcedureExpressionStatement expressionStatement = statement as ProcedureExpressionStatement;
			if (expressionStatement != null)
			{
				this.WriteExpressionStatement(writer, view, expressionStatement);
				return;
			}

			ViewSelectStatement selectStatement = statement as ViewSelectStatement;
			if (selectStatement != null)
			{
				this.WriteSelectStatement(writer, view, selectStatement);
				return;
			}

			string message = "unhandled procedure statement type '" + statement.GetType().FullName + "'";
			Producer.WriteComment(writer, message, true);
		}

		/// <summary>
		/// Tells if ORDER BY statement must be produced.
		/// </summary>
		/// <param name="select">The select statement.</param>
		/// <returns><c>true</c> if ORDER BY must be produced; otherwise, <c>false</c>.</returns>
		public virtual bool AddOrderBy(ProcedureSelectStatement select)
		{
			if (select == null)
			{
				throw new ArgumentNullException("select");
			}

			if (select.OrderByColumns.Count > 0)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Writes to the writer a given view's select sets statement.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The view.</param>
		/// <param name="select">The select statement.</param>
		public virtual void WriteSelectSets(IndentedTextWriter writer, View view, ProcedureSelectStatement select)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (select == null)
			{
				throw new ArgumentNullException("select");
			}

			if (select.Set.Count > 0)
			{
				int i = 0;

				foreach (ProcedureSetStatement setStatement in select.Set)
				{
					if (i > 0)
					{
						writer.Write(", ");
					}

					++i;

					this.WriteStatement(writer, view, setStatement);

					// add AS: TRADLES_GROUP=GROUP => TRADLES_GROUP AS GROUP
					if (setStatement.LeftExpression != null && setStatement.LeftExpression.RefColumn != null && setStatement.LeftExpression.RefColumn.Column is ViewColumn)
					{
						ViewColumn viewColumn = (ViewColumn)(setStatement.LeftExpression.RefColumn.Column);

						Column entityColumn = viewColumn.EntityColumn;
						// When no entity column is set, the column referenced by the view column's
						// own expression is used for the name comparison.
						if (entityColumn == null && viewColumn.Expression.RefColumn != null)
						{
							entityColumn = viewColumn.Expression.RefColumn.Column;
						}
						if ((entityColumn != null && entityColumn.Name != viewColumn.Name) || entityColumn == null)
						{
							// The left and right parts are empty placeholders. WriteAsStatement
							// only writes the As expression, which here holds the view column
							// name.
							ProcedureSetStatement as1 = new ProcedureSetStatement(view, new ProcedureExpressionStatement(view), new ProcedureExpressionStatement(view), new ProcedureExpressionStatement(view, viewColumn.Name)
							);
							this.WriteAsStatement(writer, view, as1);
						}
					}
				}

				writer.Write(' ');
			}
			else
			{
				// With no set columns the view selects every column.
				writer.Write("* ");
			}
		}

		/// <summary>
		/// Writes to the writer a given view's body statement for a SELECT statement.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The view.</param>
		/// <param name="select">The select statement.</param>
		public virtual void WriteSelectStatement(IndentedTextWriter writer, View view, ViewSelectStatement select)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (select == null)
			{
				throw new ArgumentNullException("select");
			}

			writer.Write("SELECT ");
			this.WriteSelectSets(writer, view, select);

			if (select.Tables.Count > 0)
			{
				writer.WriteLine();
				++writer.Indent;
				writer.Write("FROM ");

				int i = 0;
				// Every join in select.Joins is written after each table in the FROM list. The
				// joins are therefore repeated when the select lists more than one table.
				foreach (Table table in select.Tables)
				{
					if (i > 0)
					{
						writer.WriteLine(",");
						// The indent is raised once per later table and lowered once at the end of
						// each iteration. This keeps the writer's indent level balanced across the
						// FROM list.
						++writer.Indent;
					}

					++i;

					Producer.TablesProducer.WriteTableName(writer, table);

					foreach (ProcedureJoinStatement join in select.Joins)
					{
						this.WriteJoinStatement(writer, view, join);
					}

					--writer.Indent;
				}
			}

			this.WriteWhere(writer, view, select.Where);

			if (this.AddOrderBy(select))
			{
				writer.WriteLine();
				++writer.Indent;
				writer.Write("ORDER BY ");
				--writer.Indent;

				int i = 0;
				foreach (OrderByColumn orderBy in select.OrderByColumns)
				{
					// Columns with no direction are skipped without advancing the separator count.
					// This keeps the commas correct between the columns that are written.
					if (orderBy.Direction == OrderByDirection.None)
					{
						continue;
					}

					// When CanSortBy returns false for a column, a warning comment is written and
					// the column is skipped. Its condition matches the message's description of
					// columns that cannot be sorted.
					if (orderBy.RefColumn != null && !Producer.CanSortBy(orderBy.RefColumn))
					{
						string message = "Column '" + orderBy.RefColumn.Column.DisplayName + "' has an invalid data type (text, ntext or image) or is an expression and therefore cannot be used in an ORDER BY clause. You should set sortable=\"false\" on the corresponding model property.";
						Producer.WriteComment(writer, message, true);
						continue;
					}

					if (i > 0)
					{
						writer.WriteLine(",");
					}

					++i;
					++writer.Indent;

					// Not existing Entity Order By Column Bug
					if (orderBy.RefColumn == null)
					{
						string message = null;
						if (view != null)
						{
							message = "view '" + view.Name + "' of entity '" + view.Entity.ClrFullTypeName + '\'';
						}
						else
						{
							message = "anonymous block";
						}

						message = "Order By Column '" + orderBy.Name + "' for " + message + " does not match an existing view or table column and may fail subsequent syntax checks.";
						Producer.WriteComment(writer, message, true);

						Producer.ProceduresProducer.WriteColumnName(writer, view, select, orderBy);
					}
					else
					{
						this.WriteColumnName(writer, view, select, orderBy.RefColumn);
					}

					if (orderBy.Direction == OrderByDirection.Descending)
					{
						writer.Write(" DESC");
					}
					else if (orderBy.Direction == OrderByDirection.Ascending)
					{
						writer.Write(" ASC");
					}
					--writer.Indent;
				}
			}
		}

		/// <summary>
		/// Writes to the writer a given view's body statement for a JOIN statement.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The view.</param>
		/// <param name="join">The join statement.</param>
		public virtual void WriteJoinStatement(IndentedTextWriter writer, View view, ProcedureJoinStatement join)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (join == null)
			{
				throw new ArgumentNullException("join");
			}

			writer.WriteLine();
			++writer.Indent;
			writer.Write(Producer.ProceduresProducer.GetJoinType(join.JoinType));
			writer.Write(" JOIN ");
			Producer.TablesProducer.WriteTableName(writer, join.ReferencedTable);

			// An alias is written only for a table reference with a positive Index. Index 0 is
			// written without an alias.
			if (join.TableRef != null && join.TableRef.Index > 0)
			{
				writer.Write(' ');
				writer.Write(Producer.TablesProducer.GetFullName(join.TableRef));
			}

			writer.Write(" ON ");
			// The join condition must point back to this join as its parent. If it does not, the
			// model tree is inconsistent and generation stops; the exception names the view when
			// one is known.
			if (join != join.Condition.Parent)
			{
				if (view == null)
				{
					throw new CodeFluentInternalException();
				}
				else
				{
					throw new CodeFluentInternalException("View=" + view.Name);
				}
			}

			this.WriteStatement(writer, view, join.Condition);

			if (join.Joins.Count > 0)
			{
				++writer.Indent;
				// Nested joins are written recursively one indent level deeper. Each nested entry
				// is expected to be a ProcedureJoinStatement, and the cast throws otherwise.
				foreach (ProcedureStatement j in join.Joins)
				{
					this.WriteJoinStatement(writer, view, (ProcedureJoinStatement)j);
				}
				--writer.Indent;
			}

			--writer.Indent;
		}

		/// <summary>
		/// Writes to the writer a given view's body statement for a WHERE statement.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The view.</param>
		/// <param name="statement">The WHERE statement.</param>
		public virtual void WriteWhere(IndentedTextWriter writer, View view, ProcedureExpressionStatement statement)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (statement == null)
			{
				// A null WHERE expression means the view has no filter, so nothing at all is
				// written.
				return;
			}

			writer.WriteLine();
			++writer.Indent;
			writer.Write("WHERE ");
			--writer.Indent;

			this.WriteStatement(writer, view, statement);
		}

		/// <summary>
		/// Writes to the writer a given block statement.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The view.</param>
		/// <param name="block">The block statement.</param>
		public virtual void WriteBlockStatement(IndentedTextWriter writer, View view, ProcedureBlockStatement block)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (block == null)
			{
				throw new ArgumentNullException("block");
			}

			int i = 0;

			foreach (ProcedureStatement statement in block.Statements)
			{
				if (i > 0)
				{
					// A separator is written between statements only, never before the first one.
					// If the union type is neither All nor Distinct, no keyword is written between
					// the selects.
					if (block.UnionType == UnionType.All)
					{
						writer.WriteLine("UNION ALL");
					}
					else if (block.UnionType == UnionType.Distinct)
					{
						writer.WriteLine("UNION");
					}
				}

				++i;
				this.WriteStatement(writer, view, statement);
			}
		}

		/// <summary>
		/// Writes to the writer a given view's body statement for an expression statement.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The view.</param>
		/// <param name="expression">The expression statement.</param>
		public virtual void WriteExpressionStatement(IndentedTextWriter writer, View view, ProcedureExpressionStatement expression)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (expression == null)
			{
				throw new ArgumentNullException("expression");
			}

			ProcedureInStatement inStatement = expression as ProcedureInStatement;
			if (inStatement != null)
			{
				this.WriteInStatement(writer, view, inStatement);
				return;
			}

			ProcedureSetStatement setExpression = expression as ProcedureSetStatement;

			// A set statement with the Case operation is written as "left = CASE ... END" and not
			// as a normal binary expression.
			if (setExpression != null && setExpression.Operation == ProcedureOperationType.Case)
			{
				this.WriteCaseExpressionStatement(writer, view, setExpression);
				return;
			}

			// The order of these checks matters. A column reference wins over a function, a
			// literal or an operation, so an expression carrying a RefColumn is always written as
			// just that column.
			if (expression.RefColumn != null)
			{
				this.WriteColumnName(writer, view, expression, expression.RefColumn);
				return;
			}

			if (expression.Function == ProcedureFunctionType.Snippet)
			{
				this.WriteSnippetStatement(writer, view, expression);
				return;
			}

			if (expression.Function != ProcedureFunctionType.Undefined)
			{
				this.WriteFunction(writer, view, expression, expression.Function);
				return;
			}

			// used for ( NOT | + | - ) ( aggregate function | expression )
			if (expression.Operation == ProcedureOperationType.VirtualNot
				|| expression.Operation == ProcedureOperationType.VirtualPlus
				|| expression.Operation == ProcedureOperationType.VirtualMinus
				|| expression.Operation == ProcedureOperationType.VirtualAvg
				|| expression.Operation == ProcedureOperationType.VirtualMax
				|| expression.Operation == ProcedureOperationType.VirtualMin
				|| expression.Operation == ProcedureOperationType.VirtualSum)
			{
				this.WriteOperation(writer, view, expression, expression.Operation);
				writer.Write('(');
				this.WriteExpressionStatement(writer, view, expression.LeftExpression);
				writer.Write(')');
				return;
			}

			if (expression.IsLiteral)
			{
				this.WriteLiteralStatement(writer, view, expression);
				return;
			}

			if (expression.Operation == ProcedureOperationType.Contains)
			{
				this.WriteContainsExpressionStatement(writer, view, expression);
				return;
			}
			if (expression.Operation == ProcedureOperationType.FreeText)
			{
				this.WriteFreeTextExpressionStatement(writer, view, expression);
				return;
			}

			// something like (a=b)
			if (expression.RightExpression != null && expression.Operation != ProcedureOperationType.Min)
			{
				writer.Write('(');
			}

			this.WriteStatement(writer, view, expression.LeftExpression);
			if (expression.RightExpression != null)
			{
				writer.Write(" ");
				this.WriteOperation(writer, view, expression, expression.Operation);
			}

			if (expression.RightExpression != null)
			{
				writer.Write(" ");
				this.WriteStatement(writer, view, expression.RightExpression);

				if (expression.Operation != ProcedureOperationType.Min)
				{
					writer.Write(')');
				}
			}

			// Only set statements carry an alias. It is written after the whole expression,
			// including its closing parenthesis.
			if (setExpression != null && setExpression.As != null)
			{
				this.WriteAsStatement(writer, view, setExpression);
			}
		}

		/// <summary>
		/// Writes to the writer a given column.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The view.</param>
		/// <param name="statement">The expression.</param>
		/// <param name="refColumn">The ref column.</param>
		public virtual void WriteColumnName(IndentedTextWriter writer, View view, ProcedureStatement statement, TableRefColumn refColumn)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (statement == null)
			{
				throw new ArgumentNullException("statement");
			}

			if (refColumn == null)
			{
				throw new ArgumentNullException("refColumn");
			}

			// special case, we use view columns 99.99%; this is required when using entity order bys
			// because the view's entity column order by is declared within the view body, not on the
			// select statement directly
			ViewColumn viewColumn = refColumn.Column as ViewColumn;
			if (viewColumn != null)
			{
				if (viewColumn.EntityColumn != null)
				{
					Producer.ProceduresProducer.WriteColumnName(writer, view, statement, new TableRefColumn(viewColumn.EntityColumn));
					return;
				}
				else if (viewColumn.Expression.RefColumn != null)
				{
					Producer.ProceduresProducer.WriteColumnName(writer, view, statement, viewColumn.Expression.RefColumn);
					return;
				}
				else
				{
					// should only contain RefColumn, or EntityColumn
					this.WriteExpressionStatement(writer, viewColumn.View, viewColumn.Expression);
					return;
				}
			}

			Producer.ProceduresProducer.WriteColumnName(writer, view, statement, refColumn);
		}

		/// <summary>
		/// Writes to the writer a given SQL snippet.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The current view.</param>
		/// <param name="statement">The expression.</param>
		public virtual void WriteSnippetStatement(IndentedTextWriter writer, View view, ProcedureExpressionStatement statement)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (statement == null)
			{
				throw new ArgumentNullException("statement");
			}

			// The snippet text is written as it is, followed by a line break.
			writer.WriteLine(statement.Literal);
		}

		/// <summary>
		/// Writes to the writer a given view's body statement for a CASE IN statement.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The view.</param>
		/// <param name="statement">The expression.</param>
		public virtual void WriteCaseExpressionStatement(IndentedTextWriter writer, View view, ProcedureSetStatement statement)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (statement == null)
			{
				throw new ArgumentNullException("statement");
			}

			if (statement.Operation != ProcedureOperationType.Case)
			{
				throw new ArgumentException(null, "statement");
			}

			this.WriteExpressionStatement(writer, view, statement.LeftExpression);

			// Case - When
			writer.Write(" = CASE");
			// A Case item that is not an IF statement is written as ELSE, in list order. Its
			// position is kept exactly as it appears in the list.
			foreach (ProcedureStatement item in statement.Case)
			{
				ProcedureIfStatement ifStatement = item as ProcedureIfStatement;
				if (ifStatement != null)
				{
					// A WHEN with no condition or no result would produce invalid SQL, so the
					// model is treated as broken.
					if (ifStatement.ConditionStatement == null)
					{
						throw new CodeFluentInternalException();
					}

					if (ifStatement.TrueStatement == null)
					{
						throw new CodeFluentInternalException();
					}

					writer.Write(" WHEN ");
					this.WriteStatement(writer, view, ifStatement.ConditionStatement);

					writer.Write(" THEN ");
					this.WriteStatement(writer, view, ifStatement.TrueStatement);
				}
				else
				{
					writer.Write(" ELSE ");
					this.WriteStatement(writer, view, item);
				}
			}
			writer.Write(" END");
		}

		/// <summary>
		/// Writes to the writer a given view's body statement for a IN statement.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The view.</param>
		/// <param name="statement">The expression.</param>
		public virtual void WriteInStatement(IndentedTextWriter writer, View view, ProcedureInStatement statement)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (statement == null)
			{
				throw new ArgumentNullException("statement");
			}

			if (statement.LeftExpression != null)
			{
				this.WriteExpressionStatement(writer, view, statement.LeftExpression);
			}

			writer.Write(" IN (");

			// An empty Expressions list is still written as "IN ()".
			int i = 0;
			foreach (ProcedureExpressionStatement expression in statement.Expressions)
			{
				if (i > 0)
				{
					writer.Write(", ");
				}

				++i;
				this.WriteExpressionStatement(writer, view, expression);
			}

			writer.Write(')');
		}

		/// <summary>
		/// Writes to the writer a given view's body statement for a literal statement.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The view.</param>
		/// <param name="statement">The expression.</param>
		public virtual void WriteLiteralStatement(IndentedTextWriter writer, View view, ProcedureExpressionStatement statement)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (statement == null)
			{
				throw new ArgumentNullException("statement");
			}

			if (!statement.IsLiteral)
			{
				throw new ArgumentException(null, "statement");
			}

			// Literals are formatted by the instances producer with no column or type context.
			Producer.InstancesProducer.WriteValue(writer, null, statement.Literal, null);
		}

		/// <summary>
		/// Writes to the writer a given SQL FREETEXT statement.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The current view.</param>
		/// <param name="statement">The SQL statement.</param>
		public virtual void WriteFreeTextExpressionStatement(IndentedTextWriter writer, View view, ProcedureExpressionStatement statement)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (statement == null)
			{
				throw new ArgumentNullException("statement");
			}

			if (statement.Operation != ProcedureOperationType.FreeText)
			{
				throw new ArgumentException("statement");
			}

			// The FREETEXT and CONTAINS forms end with a line break, unlike the other expression
			// writers.
			writer.Write("FREETEXT(");
			this.WriteExpressionStatement(writer, view, statement.LeftExpression);
			writer.Write(',');
			this.WriteExpressionStatement(writer, view, statement.RightExpression);
			writer.WriteLine(")");
		}

		/// <summary>
		/// Writes to the writer a given SQL CONTAINS statement.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The current view.</param>
		/// <param name="statement">The SQL statement.</param>
		public virtual void WriteContainsExpressionStatement(IndentedTextWriter writer, View view, ProcedureExpressionStatement statement)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (statement == null)
			{
				throw new ArgumentNullException("statement");
			}

			if (statement.Operation != ProcedureOperationType.Contains)
			{
				throw new ArgumentException("statement");
			}

			writer.Write("CONTAINS(");
			this.WriteExpressionStatement(writer, view, statement.LeftExpression);
			writer.Write(',');
			this.WriteExpressionStatement(writer, view, statement.RightExpression);
			writer.WriteLine(")");
		}

		/// <summary>
		/// Writes to the writer a given view's body statement for a AS statement.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The view.</param>
		/// <param name="statement">The set statement.</param>
		public virtual void WriteAsStatement(IndentedTextWriter writer, View view, ProcedureSetStatement statement)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (statement == null)
			{
				throw new ArgumentNullException("statement");
			}

			if (statement.As == null)
			{
				throw new ArgumentException(null, "statement");
			}

			writer.Write(" AS ");

			this.WriteExpressionStatement(writer, view, statement.As);
		}

		/// <summary>
		/// Writes to the writer a given view's body statement for a SQL function.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The view.</param>
		/// <param name="function">The function.</param>
		/// <param name="statement">The expression statement.</param>
		public virtual void WriteFunction(IndentedTextWriter writer, View view, ProcedureStatement statement, ProcedureFunctionType function)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			Producer.WriteFunction(writer, function);
		}

		/// <summary>
		/// Writes to the writer a given view's body statement for a SQL operation.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The view.</param>
		/// <param name="operation">The operation.</param>
		/// <param name="statement">The expression statement.</param>
		public virtual void WriteOperation(IndentedTextWriter writer, View view, ProcedureStatement statement, ProcedureOperationType operation)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			Producer.WriteOperation(writer, operation);
		}

		/// <summary>
		/// Writes to the writer a given view's header.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The view.</param>
		public virtual void WriteHeader(IndentedTextWriter writer, View view)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (view == null)
			{
				throw new ArgumentNullException("view");
			}

			Producer.WriteBatchStart(writer);

			writer.Write("CREATE VIEW ");
			writer.Write(this.GetFullName(view));
			writer.WriteLine(" AS");
			// The indent raised here is lowered in WriteFooter. These two calls must stay paired.
			writer.Indent++;
		}

		/// <summary>
		/// Writes to the writer a given view's footer.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The view.</param>
		public virtual void WriteFooter(IndentedTextWriter writer, View view)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (view == null)
			{
				throw new ArgumentNullException("view");
			}

			writer.Indent--;
			Producer.WriteBatchEnd(writer);
		}

		/// <summary>
		/// Writes to the writer a given view's body statement.
		/// </summary>
		/// <param name="writer">The indented writer.</param>
		/// <param name="view">The view.</param>
		public virtual void WriteCreate(IndentedTextWriter writer, View view)
		{
			if (writer == null)
			{
				throw new ArgumentNullException("writer");
			}

			if (view == null)
			{
				throw new ArgumentNullException("view");
			}

			// The body is looked up for the producer's language. A view with no body for that
			// language is skipped with a warning, while its DROP may already have been written.
			ProcedureStatement statement = view.GetBodyStatement(Producer.LanguageName);
			if (statement == null)
			{
				Producer.Producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent("View '" + view.Name + "' will be skipped because no '" + Producer.LanguageName + "' body is defined for it.", Producer.Producer.DisplayName));
				return;
			}

			this.WriteHeader(writer, view);
			this.WriteStatement(writer, view, statement);
			// The body ends with a line break before the batch end is written.
			writer.WriteLine();
			this.WriteFooter(writer, view);
		}
	}
}
