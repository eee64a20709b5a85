using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Persistence;
using GalreTo.Runtime.Utilities;
using View = GalreTo.Model.Persistence.View;

namespace GalreTo.Producers.SqlServer
{
    /// <summary>
    /// Provides utilities to produce views.
    /// </summary>
    public class ViewProducer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ViewProducer"/> class.
        /// </summary>
        /// <param name="sqlServerProducer">The active SQL Server producer.</param>
        /// <exception cref="System.ArgumentNullException"><c>sqlServerProducer</c> is a null reference.</exception>		
        public ViewProducer(SqlServerProducer sqlServerProducer)
        {
            if (sqlServerProducer == null)
            {
                throw new ArgumentNullException("sqlServerProducer");
            }
            _sqlServerProducer = sqlServerProducer;
        }

        private readonly SqlServerProducer _sqlServerProducer;
       
        /// <summary>
        /// Generates the view DROP statement.
        /// </summary>
        /// <param name="view">The view being processed.</param>
        /// <param name="writer">The writer used for page generation.</param>
        /// <exception cref="System.ArgumentNullException"><c>writer</c> is a null reference.
        /// <para>-Or-</para>
        /// <para><c>view</c> is a null reference.</para>
        /// </exception>
        public void ProduceDrop(TextWriter writer, View view)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            ProduceViewDrop(writer, SqlServerProducer.GetOwner(view), view.Name);
        }

        /// <summary>
        /// Generates the view CREATE statement.
        /// </summary>
        /// <param name="view">The view being processed.</param>
        /// <param name="writer">The writer used for page generation.</param>
        /// <param name="body">The body of the statement to generate.</param>
        /// <exception cref="System.ArgumentNullException"><c>writer</c> is a null reference.
        /// <para>-Or-</para>
        /// <para><c>view</c> is a null reference.</para>
        /// </exception>
        /// <exception cref="System.ArgumentException"><c>writer</c> is not of type <see cref="System.CodeDom.Compiler.IndentedTextWriter"/>.</exception>
        public void ProduceCreate(TextWriter writer, View view, ProcedureStatement body)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            if (body == null)
            {
                return;
            }

            IndentedTextWriter w = writer as IndentedTextWriter;
            if (w == null)
            {
                throw new ArgumentException(null, "writer");
            }

            ProduceHeader(writer, SqlServerProducer.GetOwner(view), view.Name);

            // Custom View Attributes 
            string attributes = Utilities.GetXmlAttribute(view, "attributes", (string) null);
            if (attributes != null)
            {
                writer.Write(" WITH ");
                writer.Write(attributes);
            }
            ProcedureProducer.ProduceBodyStart(writer, false);
            ProduceStatement(w, body, view);

            // Support for CHECK OPTION
            bool checkOption = Utilities.GetXmlAttribute(view, "checkOption", false);
            if (checkOption)
            {
                writer.WriteLine(" WITH CHECK OPTION ");
            }

            ProcedureExpressionStatement expression = body as ProcedureExpressionStatement;
            if ((expression != null) && (expression.Function == ProcedureFunctionType.SnippetExpression))
            {
                writer.WriteLine();
            }

            ProduceFooter(writer);
        }

        /// <summary>
        /// Produces the view header in SQL.
        /// </summary>
        /// <param name="writer">The SQL writer.</param>
        /// <param name="owner">The name of the view owner.</param>
        /// <param name="name">The name of the view created.</param>
        /// <exception cref="System.ArgumentNullException"><c>writer</c> is a null reference.
        /// <para>-Or-</para>
        /// <para><c>owner</c> is a null reference.</para>
        /// <para>-Or-</para>
        /// <para><c>name</c> is a null reference.</para>
        /// </exception>
        public static void ProduceHeader(TextWriter writer, string owner, string name)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            writer.Write("CREATE VIEW [" + owner + "].[" + name + "]");
        }

        /// <summary>
        /// Produces the view footer in SQL.
        /// </summary>
        /// <param name="writer">The SQL writer.</param>
        /// <exception cref="System.ArgumentNullException"><c>writer</c> is a null reference.</exception>
        public static void ProduceFooter(TextWriter writer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            writer.WriteLine("GO");
            writer.WriteLine();
        }

        /// <summary>
        /// Produces the view DROP statement.
        /// </summary>
        /// <param name="writer">The writer used for page generation.</param>
        /// <param name="owner">The owner of the view.</param>
        /// <param name="name">The name of the view.</param>
        /// <exception cref="System.ArgumentNullException"><c>writer</c> is a null reference.
        /// <para>-Or-</para>
        /// <para><c>owner</c> is a null reference.</para>
        /// <para>-Or-</para>
        /// <para><c>name</c> is a null reference.</para>
        /// </exception>
        public static void ProduceViewDrop(TextWriter writer, string owner, string name)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            ProduceViewCheck(writer, owner, name);
            writer.WriteLine("DROP VIEW [" + owner + "].[" + name + "]");
            writer.WriteLine("GO");
            writer.WriteLine();
        }

        /// <summary>
        /// Produces the view error checking statement.
        /// </summary>
        /// <param name="writer">The writer used for page generation.</param>
        /// <param name="owner">The owner of the view.</param>
        /// <param name="name">The name of the view.</param>
        /// <exception cref="System.ArgumentNullException"><c>writer</c> is a null reference.
        /// <para>-Or-</para>
        /// <para><c>owner</c> is a null reference.</para>
        /// <para>-Or-</para>
        /// <para><c>name</c> is a null reference.</para>
        /// </exception>
        public static void ProduceViewCheck(TextWriter writer, string owner, string name)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            writer.WriteLine("IF EXISTS (SELECT * FROM INFORMATION_SCHEMA.VIEWS WHERE TABLE_NAME = '" + name.Replace("'", "''") + "' AND TABLE_SCHEMA = '" + owner.Replace("'", "''") + "')");
        }
        
        /// <summary>
        /// Generates view code.
        /// </summary>
        /// <param name="writer">The writer used for page generation.</param>
        /// <param name="statement">The used stored procedure statement.</param>
        /// <param name="view">The current view.</param>
        /// <exception cref="System.ArgumentNullException"><c>writer</c> is a null reference.
        /// <para>-Or-</para>
        /// <para><c>statement</c> is a null reference.</para>
        /// <para>-Or-</para>
        /// <para><c>view</c> is a null reference.</para>
        /// </exception>
        /// <exception cref="System.ArgumentException"><c>writer</c> is not of type <see cref="System.CodeDom.Compiler.IndentedTextWriter"/>.</exception>
        /// <exception cref="GalreToRuntimeException">The view contains an unhandled statement type.</exception>
        private void ProduceStatement(IndentedTextWriter writer, ProcedureStatement statement, View view)
        {
            ProcedureBlockStatement block = statement as ProcedureBlockStatement;
            if (block != null)
            {
                ProduceBlockStatement(writer, block, view);
                return;
            }

            ProcedureExpressionStatement expression = statement as ProcedureExpressionStatement;
            if (expression != null)
            {
                ProduceExpressionStatement(writer, expression, view);
                return;
            }

            ViewSelectStatement select = statement as ViewSelectStatement;
            if (select != null)
            {
                ProduceSelectStatement(writer, select, view);
                return;
            }

            writer.WriteLine("/* unhandled procedure statement type '" + statement.GetType().FullName + "'. display name follows:");
            writer.WriteLine(statement.GetDisplayName(writer.Indent));
            writer.WriteLine("*/");
        }

        /// <summary>
        /// Generates view code.
        /// </summary>
        /// <param name="writer">The writer used for page generation.</param>
        /// <param name="block">The used query block.</param>
        /// <param name="view">The current view.</param>
        /// <exception cref="System.ArgumentNullException"><c>writer</c> is a null reference.
        /// <para>-Or-</para>
        /// <para><c>block</c> is a null reference.</para>
        /// <para>-Or-</para>
        /// <para><c>view</c> is a null reference.</para>
        /// </exception>
        /// <exception cref="GalreToRuntimeException">The view is not valid.</exception>
        private void ProduceBlockStatement(IndentedTextWriter writer, ProcedureBlockStatement block, View view)
        {
            int i = 0;
            foreach (ProcedureStatement statement in block.Statements)
            {
                if (i > 0)
                {
                    if (block.UnionType == UnionType.All)
                    {
                        writer.WriteLine("UNION ALL");
                    }
                    else if (block.UnionType == UnionType.Distinct)
                    {
                        writer.WriteLine("UNION");
                    }
                }
                i++;

                ProduceStatement(writer, statement, view);
            }
        }

        /// <summary>
        /// Generates view code.
        /// </summary>
        /// <param name="writer">The writer used for page generation.</param>
        /// <param name="select">The used query block.</param>
        /// <param name="view">The current view.</param>
        /// <exception cref="System.ArgumentNullException"><c>writer</c> is a null reference.
        /// <para>-Or-</para>
        /// <para><c>select</c> is a null reference.</para>
        /// <para>-Or-</para>
        /// <para><c>view</c> is a null reference.</para>
        /// </exception>
        /// <exception cref="GalreToRuntimeException">The view is not valid.</exception>
        private void ProduceSets(IndentedTextWriter writer, ProcedureSelectStatement select, View view)
        {
            if (select.Set.Count > 0)
            {
                int i = 0;
                foreach (ProcedureSetStatement set in select.Set)
                {
                    if (i > 0)
                    {
                        writer.Write(", ");
                    }
                    i++;
                    ProduceStatement(writer, set, view);

                    if ((set.LeftExpression != null) && (set.LeftExpression.RefColumn != null) &&
                        (set.LeftExpression.RefColumn.Column is ViewColumn))
                    {
                        ViewColumn column = (ViewColumn)set.LeftExpression.RefColumn.Column;
                        Column entityColumn = column.EntityColumn;
                        if ((entityColumn == null) && (column.Expression.RefColumn != null))
                        {
                            entityColumn = column.Expression.RefColumn.Column;
                        }
                        if (((entityColumn != null) && (entityColumn.Name != column.Name)) || (entityColumn == null))
                        {
                            writer.Write(" AS '");
                            writer.Write(column.Name.Replace("'", "''"));
                            writer.Write("'");
                        }
                    }
                }
                writer.Write(" ");
            }
            else
            {
                writer.Write("* ");
            }
        }

        /// <summary>
        /// Gets the specific table hint of a view.
        /// </summary>
        /// <param name="view">The current view.</param>
        /// <param name="table">The table referenced by the view.</param>
        /// <returns>the specific table hint or <c>null</c>.</returns>
        /// <exception cref="ArgumentNullException"><c>view</c> is a null reference.
        /// <para>-Or-</para>
        /// <para><c>table</c> is a null reference.</para>
        /// </exception>
        public static string GetTableHint(View view, Table table)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }

            if (table == null)
            {
                throw new ArgumentNullException("table");
            }

            string hint = ProcedureProducer.GetTableHint(view.ModelView.Element);
            if (string.IsNullOrEmpty(hint))
            {
                return ProcedureProducer.GetTableHint(table);
            }

            // Don't manage this case at the moment.
            int begin = hint.IndexOf('(');
            if (begin < 0)
            {
                return hint;
            }

            int end = hint.IndexOf(')', begin);
            if (end < 0)
            {
                return hint;
            }

            List<string> tables = ConvertUtilities.SplitToList<string>(hint.Substring(begin + 1, end - begin - 1), ',');
            foreach (string s in tables)
            {
                if (string.Compare(s, table.Name, true, CultureInfo.CurrentCulture) == 0)
                {
                    return hint.Substring(0, begin);
                }
            }
            return ProcedureProducer.GetTableHint(table);
        }

        /// <summary>
        /// Generates view code.
        /// </summary>
        /// <param name="writer">The writer used for page generation.</param>
        /// <param name="select">The used query block.</param>
        /// <param name="view">The current view.</param>
        /// <exception cref="System.ArgumentNullException"><c>writer</c> is a null reference.
        /// <para>-Or-</para>
        /// <para><c>select</c> is a null reference.</para>
        /// <para>-Or-</para>
        /// <para><c>view</c> is a null reference.</para>
        /// </exception>
        /// <exception cref="GalreToRuntimeException">The view is not valid.</exception>
        private void ProduceSelectStatement(IndentedTextWriter writer, ViewSelectStatement select, View view)
        {
            writer.Write("SELECT ");
            if (_sqlServerProducer.IsDistinct(select) && _sqlServerProducer.AllowSelectDistinct)
            {
                writer.Write("DISTINCT ");
            }

            int orderCount = ProcedureProducer.GetNoBlobCount(_sqlServerProducer, select.OrderByColumns);
            if (orderCount > 0)
            {
                int top = Utilities.GetXmlAttribute(view, "maxCount", _sqlServerProducer.DefaultViewMaxCount);
                if ((top == _sqlServerProducer.DefaultViewMaxCount) && (view.ModelView != null))
                {
                    top = Utilities.GetXmlAttribute(view.ModelView, "maxCount", _sqlServerProducer.DefaultViewMaxCount);
                }

                writer.Write("TOP ");
                writer.Write(top);
                writer.Write(" ");
            }

            ProduceSets(writer, select, view);

            if (select.Tables.Count > 0)
            {
                writer.WriteLine();
                writer.Indent++;
                writer.Write("FROM ");

                int i = 0;
                foreach (Table localTable in select.Tables)
                {
                    if (i > 0)
                    {
                        writer.WriteLine(",");
                        writer.Indent++;
                    }

                    i++;
                    SqlServerProducer.WriteOwnerPrefix(writer, localTable);
                    writer.Write("[");
                    writer.Write(localTable.Name);
                    writer.Write("]");
                    string hint = GetTableHint(view, localTable);
                    if (hint != null)
                    {
                        writer.Write(" WITH (");
                        writer.Write(hint);
                        writer.Write(")");
                    }
                    ProduceJoinsStatements(writer, select.Joins, localTable, view);
                    writer.Indent--;
                }
            }

            if (select.Where != null)
            {
                writer.WriteLine();
                writer.Indent++;
                writer.Write("WHERE ");
                writer.Indent--;
                ProduceStatement(writer, select.Where, view);
            }

            if (orderCount > 0)
            {
                writer.WriteLine();
                writer.Indent++;
                writer.Write("ORDER BY ");
                writer.Indent--;
                int i = 0;
                foreach (OrderByColumn column in select.OrderByColumns)
                {
                    if (column.Direction != OrderByDirection.NotSpecified)
                    {
                        if (column.RefColumn != null)
                        {
                            string sqlDataType = _sqlServerProducer.GetSqlDataType(column.RefColumn.Column);
                            if ((sqlDataType != null) &&
                                SqlServerProducer.IsBlob(sqlDataType, _sqlServerProducer.GetSqlSize(column.RefColumn.Column)))
                            {
                                string message = "Column '" + column.RefColumn.Column.DisplayName +
                                                 "' has an invalid data type (text, ntext or image) " +
                                                 "or is an expression and therefore cannot be used in an ORDER BY clause. You should set sortable=\"false\" on the corresponding model property.";

                                _sqlServerProducer._producer.OnInstanceProduction(this,
                                    ProductionEventArgs.CreateWarningEvent(message, _sqlServerProducer.Producer.DisplayName));
                                writer.WriteLine("/* WARNING: " + message + " */");
                                continue;
                            }
                        }
                        if (i > 0)
                        {
                            writer.WriteLine(",");
                        }

                        i++;
                        writer.Indent++;
                        if (column.RefColumn == null)
                        {
                            string message = "Order By Column '" + column.Name + "' for view '" + view.Name + "' of entity '" + view.Entity.ClrFullTypeName + "' does not match an existing view or table column and may fail subsequent syntax checks.";
                            _sqlServerProducer._producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent(message, _sqlServerProducer.Producer.DisplayName));
                            ProcedureProducer.ProduceColumnName(writer, column.Name, null, null, !column.IsSnippet);
                        }
                        else
                        {
                            ProduceColumnName(writer, select, column.RefColumn, !column.IsSnippet);
                        }                        

                        if (column.Direction == OrderByDirection.Descending)
                        {
                            writer.Write(" DESC");
                        }
                        else if (column.Direction == OrderByDirection.Ascending)
                        {
                            writer.Write(" ASC");
                        }
                        writer.Indent--;
                    }
                }
            }
            writer.WriteLine();
        }

        /// <summary>
        /// Writes the column name.
        /// </summary>
        /// <param name="writer">The writer to use to write column name.</param>
        /// <param name="statement">The statement.</param>
        /// <param name="refColumn">The column.</param>
        public void ProduceColumnName(IndentedTextWriter writer, ProcedureStatement statement, TableRefColumn refColumn)
        {
            ProduceColumnName(writer, statement, refColumn, true);
        }

        /// <summary>
        /// Writes the column name.
        /// </summary>
        /// <param name="writer">The writer to use to write column name.</param>
        /// <param name="statement">The statement.</param>
        /// <param name="refColumn">The column.</param>
        /// <param name="useBrackets"><c>true</c> to use brackets if SQL server is told to use brackets; otherwise <c>false</c>.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><c>writer</c> is a null reference.</para>
        /// <para>-Or-</para>
        /// <para><c>statement</c> is a null reference.</para>
        /// <para>-Or-</para>
        /// <para><c>refColumn</c> is a null reference.</para>
        /// </exception>
        public void ProduceColumnName(IndentedTextWriter writer, ProcedureStatement statement, TableRefColumn refColumn, bool useBrackets)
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
            ViewColumn column = refColumn.Column as ViewColumn;
            if (column != null)
            {
                if (column.EntityColumn != null)
                {
                    ProcedureProducer.ProduceColumnName(writer, new TableRefColumn(column.EntityColumn), useBrackets);
                    return;
                }

                if (column.Expression.RefColumn != null)
                {
                    ProcedureProducer.ProduceColumnName(writer, column.Expression.RefColumn, useBrackets);
                    return;
                }

                ProduceExpressionStatement(writer, column.Expression, column.View);
            }
            else
            {
                ProcedureProducer.ProduceColumnName(writer, refColumn, useBrackets);
            }
        }



        /// <summary>
        /// Generates view code.
        /// </summary>
        /// <param name="writer">The writer used for page generation.</param>
        /// <param name="joins">The collection of joins.</param>
        /// <param name="table">The current table.</param>
        /// <param name="view">The current view.</param>
        /// <exception cref="System.ArgumentNullException"><c>writer</c> is a null reference.
        /// <para>-Or-</para>
        /// <para><c>joins</c> is a null reference.</para>
        /// <para>-Or-</para>
        /// <para><c>table</c> is a null reference.</para>
        /// <para>-Or-</para>
        /// <para><c>view</c> is a null reference.</para>
        /// </exception>
        /// <exception cref="GalreToRuntimeException">The view is not valid.</exception>
        private void ProduceJoinsStatements(IndentedTextWriter writer, ProcedureStatementCollection joins, Table table, View view)
        {
            foreach (ProcedureStatement join in joins)
            {
                ProcedureJoinStatement j = (ProcedureJoinStatement)join;
                if (j.Table.IsEquivalent(table))
                    ProduceJoinStatement(writer, j, view);
            }
        }

        /// <summary>
        /// Generates view code.
        /// </summary>
        /// <param name="writer">The writer used for page generation.</param>
        /// <param name="join">The used query block.</param>
        /// <param name="view">The current view.</param>
        /// <exception cref="System.ArgumentNullException"><c>writer</c> is a null reference.
        /// <para>-Or-</para>
        /// <para><c>join</c> is a null reference.</para>
        /// <para>-Or-</para>
        /// <para><c>view</c> is a null reference.</para>
        /// </exception>
        /// <exception cref="GalreToRuntimeException">The view is not valid.</exception>
        private void ProduceJoinStatement(IndentedTextWriter writer, ProcedureJoinStatement join, View view)
        {
            writer.WriteLine();
            writer.Indent++;
            switch (join.JoinType)
            {
                case ProcedureJoinType.Inner:
                    writer.Write("INNER");
                    break;

                case ProcedureJoinType.LeftOuter:
                    writer.Write("LEFT OUTER");
                    break;

                case ProcedureJoinType.RightOuter:
                    writer.Write("RIGHT OUTER");
                    break;

                case ProcedureJoinType.FullOuter:
                    writer.Write("FULL OUTER");
                    break;
            }

            writer.Write(" JOIN ");
            SqlServerProducer.WriteOwnerPrefix(writer, join.ReferencedTable);
            writer.Write("[");
            writer.Write(join.ReferencedTable.Name);
            writer.Write("]");

            if ((join.TableRef != null) && (join.TableRef.Index > 0))
            {
                writer.Write(' ');
                writer.Write(join.TableRef.TableFullName);
            }

            writer.Write(" ON ");
            if (join != join.Condition.Parent)
            {
                throw new CodeFluentInternalException("View=" + view.Name);
            }

            ProduceStatement(writer, join.Condition, view);

            if (join.Joins.Count > 0)
            {
                writer.Indent++;
                foreach (ProcedureStatement sub in join.Joins)
                {
                    ProcedureJoinStatement j = (ProcedureJoinStatement)sub;
                    ProduceJoinStatement(writer, j, view);
                }
                writer.Indent--;
            }
            writer.Indent--;
        }

        /// <summary>
        /// Generates view code.
        /// </summary>
        /// <param name="writer">The writer used for page generation.</param>
        /// <param name="expression">The working expression to generate.</param>
        /// <param name="view">The current view.</param>
        /// <exception cref="System.ArgumentNullException"><c>writer</c> is a null reference.
        /// <para>-Or-</para>
        /// <para><c>expression</c> is a null reference.</para>
        /// <para>-Or-</para>
        /// <para><c>view</c> is a null reference.</para>
        /// </exception>
        /// <exception cref="System.ArgumentException"><c>writer</c> is not of type <see cref="System.CodeDom.Compiler.IndentedTextWriter"/>.</exception>
        /// <exception cref="GalreToRuntimeException"><para>The view is not valid.</para>
        /// <para>-Or-</para>
        /// <para>The view contains an unhandled statement type.</para>
        /// </exception>
        private void ProduceInStatement(IndentedTextWriter writer, ProcedureInStatement expression, View view)
        {
            if (expression.LeftExpression != null)
            {
                ProduceExpressionStatement(writer, expression.LeftExpression, view);
            }

            writer.Write(" IN (");
            int i = 0;
            foreach (ProcedureExpressionStatement subExpression in expression.Expressions)
            {
                if (i > 0)
                {
                    writer.Write(", ");
                }
                i++;
                ProduceExpressionStatement(writer, subExpression, view);
            }
            writer.Write(")");
        }

        /// <summary>
        /// Generates view code.
        /// </summary>
        /// <param name="writer">The writer used for page generation.</param>
        /// <param name="expression">The working expression to generate.</param>
        /// <param name="view">The current view.</param>
        /// <exception cref="System.ArgumentNullException"><c>writer</c> is a null reference.
        /// <para>-Or-</para>
        /// <para><c>expression</c> is a null reference.</para>
        /// <para>-Or-</para>
        /// <para><c>view</c> is a null reference.</para>
        /// </exception>
        /// <exception cref="System.ArgumentException"><c>writer</c> is not of type <see cref="System.CodeDom.Compiler.IndentedTextWriter"/>.</exception>
        /// <exception cref="GalreToRuntimeException"><para>The view is not valid.</para>
        /// <para>-Or-</para>
        /// <para>The view contains an unhandled statement type.</para>
        /// </exception>
        private void ProduceExpressionStatement(IndentedTextWriter writer, ProcedureExpressionStatement expression, View view)
        {
            ProcedureInStatement inExpression = expression as ProcedureInStatement;
            if (inExpression != null)
            {
                ProduceInStatement(writer, inExpression, view);
                return;
            }

            ProcedureSetStatement set = expression as ProcedureSetStatement;
            if ((set != null) && (set.Operation == ProcedureOperationType.Case))
            {
                ProduceExpressionStatement(writer, set.LeftExpression, view);
                writer.Write(" = CASE");

                foreach (ProcedureStatement stmt in set.Case)
                {
                    ProcedureIfStatement @if = stmt as ProcedureIfStatement;
                    if (@if != null)
                    {
                        if (@if.ConditionStatement == null)
                        {
                            throw new CodeFluentInternalException();
                        }

                        if (@if.TrueStatement == null)
                        {
                            throw new CodeFluentInternalException();
                        }

                        writer.Write(" WHEN ");
                        ProduceStatement(writer, @if.ConditionStatement, view);
                        writer.Write(" THEN ");
                        ProduceStatement(writer, @if.TrueStatement, view);
                        continue;
                    }
                    writer.Write(" ELSE ");
                    ProduceStatement(writer, stmt, view);
                }

                writer.Write(" END");
                return;
            }

            if (expression.RefColumn != null)
            {
                ProduceColumnName(writer, expression, expression.RefColumn);
                return;
            }

            if (expression.Function == ProcedureFunctionType.SnippetExpression)
            {
                ProcedureProducer.WriteSnippetExpression(_sqlServerProducer, writer, expression);
                return;
            }

            if (expression.Function != ProcedureFunctionType.DotNet)
            {
                _sqlServerProducer.ProduceFunction(writer, expression.Function);
                return;
            }

            if ((expression.Operation == ProcedureOperationType.Not) ||
                (expression.Operation == ProcedureOperationType.Exists) ||
                (expression.Operation == ProcedureOperationType.NotExists) ||
                (expression.Operation == ProcedureOperationType.All) ||
                (expression.Operation == ProcedureOperationType.Undefined) ||
                (expression.Operation == ProcedureOperationType.Any) ||
                (expression.Operation == ProcedureOperationType.Some))
            {
                ProcedureProducer.ProduceOperation(writer, expression.Operation);
                writer.Write("(");
                ProduceExpressionStatement(writer, expression.LeftExpression, view);
                writer.Write(")");
                return;
            }

            if (expression.IsLiteral)
            {
                switch (Type.GetTypeCode(expression.Literal.GetType()))
                {
                    case TypeCode.Object:
                        if (expression.Literal.GetType() == typeof(Guid))
                        {
                            writer.Write('\'');
                            writer.Write(expression.Literal);
                            writer.Write('\'');
                            return;
                        }
                        if (expression.Literal.GetType() == typeof(TimeSpan))
                        {
                            writer.Write("'" + expression.Literal.ToString().Replace("'", "''") + "'");
                            return;
                        }
                        if (expression.Literal.GetType() == typeof(byte[]))
                        {
                            writer.Write("0x");
                            writer.Write(ConvertUtilities.ToHexa((byte[])expression.Literal));
                            return;
                        }
                        writer.Write(expression.Literal);
                        return;

                    case TypeCode.Boolean:
                        writer.Write(((bool)expression.Literal) ? "1" : "0");
                        return;

                    case TypeCode.DateTime:
                    case TypeCode.Char:
                    case TypeCode.String:
                        writer.Write("'" + expression.Literal.ToString().Replace("'", "''") + "'");
                        return;

                    default:
                        writer.Write(expression.Literal);
                        return;
                }
            }

            if (expression.Operation == ProcedureOperationType.Contains)
            {
                writer.Write("CONTAINS(");
                ProduceExpressionStatement(writer, expression.LeftExpression, view);
                writer.Write(",");
                ProduceExpressionStatement(writer, expression.RightExpression, view);
                writer.WriteLine(")");
                return;
            }

            if (expression.Operation == ProcedureOperationType.FreeText)
            {
                writer.Write("FREETEXT(");
                ProduceExpressionStatement(writer, expression.LeftExpression, view);
                writer.Write(",");
                ProduceExpressionStatement(writer, expression.RightExpression, view);
                writer.WriteLine(")");
                return;
            }

            if ((expression.RightExpression != null) && (expression.Operation != ProcedureOperationType.Negate))
            {
                writer.Write("(");
            }

            ProduceStatement(writer, expression.LeftExpression, view);

            if (expression.RightExpression != null)
            {
                writer.Write(" ");
                ProcedureProducer.ProduceOperation(writer, expression.Operation);
            }

            if (expression.RightExpression != null)
            {
                writer.Write(" ");
                ProduceStatement(writer, expression.RightExpression, view);
                if (expression.Operation != ProcedureOperationType.Negate)
                {
                    writer.Write(")");
                }
            }

            if ((set != null) && (set.As != null))
            {
                writer.Write(" AS ");
                ProduceExpressionStatement(writer, set.As, view);
            }
        }
    }
}
