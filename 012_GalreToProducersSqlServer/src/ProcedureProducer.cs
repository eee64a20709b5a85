/*
 * Turns a project's procedure model into T-SQL scripts for SQL Server: each Procedure holds
 * parameters and a tree of statements and expressions, and this class writes the matching CREATE
 * PROCEDURE text. ProduceCreate drives one procedure in a fixed order: header, parameter list,
 * body start, variable declarations, the statement tree, then the footer. ProduceStatement
 * dispatches each node by type to a writer for SELECT, INSERT, UPDATE, DELETE, IF, raise or
 * transaction steps, and ProduceExpressionStatement renders expressions recursively. Search
 * procedures are written instead as dynamic SQL collected in @sql and run through sp_executesql.
 * Table-valued array parameters get row counters and LEFT OUTER JOINs, and their expressions are
 * tagged in the model before the body is written. Type mapping, target version and mode flags all
 * come from the shared SqlServerProducer, and static helpers also write DROP scripts, table types,
 * column names, operators and table hints on their own.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Persistence;
using GalreTo.Producers.CodeDom;
using GalreTo.Producers.SqlServer.Resources;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using View = GalreTo.Model.Persistence.View;

namespace GalreTo.Producers.SqlServer
{
    /// <summary>
    /// Keeps no state but the SqlServerProducer it is built with, so each instance member reads its
    /// type mapping, sizes, version and mode flags through that one object.
    /// </summary>
    public class ProcedureProducer
    {
        /// <summary>
        /// XML namespace under which the SQL Server specific model attributes read here are looked
        /// up: dataType, countExpression, searchOperation, tableHint and deleteTableHint.
        /// </summary>
        private const string SqlServerNamespace = "http://www.sytara.com/codefluent/producers.sqlserver/2005/1";

        private readonly SqlServerProducer _sqlServerProducer;

        /// <summary>
        /// The producer is required; a null argument throws ArgumentNullException at once rather
        /// than failing later during production.
        /// </summary>
        public ProcedureProducer(SqlServerProducer sqlServerProducer)
        {
            if (sqlServerProducer == null)
                throw new ArgumentNullException("sqlServerProducer");

            this._sqlServerProducer = sqlServerProducer;
        }

        /// <summary>
        /// Shortcut to the project of the producer; ProduceRaiseStatement reads the concurrency
        /// error number from it.
        /// </summary>
        private Project Project
        {
            get { return this._sqlServerProducer.Project; }
        }

        /// <summary>
        /// Writes a drop-if-exists guard for a procedure: a sysobjects lookup by object_id and
        /// IsProcedure, the DROP, and GO to end the batch. Owner and name are checked for null
        /// before appendSchema is looked at, so a null owner throws even when it would be replaced.
        /// </summary>
        public static void ProduceDrop(TextWriter writer, bool appendSchema, string owner, string name)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (owner == null)
                throw new ArgumentNullException("owner");

            if (name == null)
                throw new ArgumentNullException("name");

            // Without schema support every object lives in dbo, whatever owner was passed.
            // Example: owner "sales", name "Order_Load", appendSchema false gives
            // [dbo].[Order_Load].
            if (!appendSchema)
                owner = "dbo";

            writer.WriteLine("IF EXISTS (SELECT * FROM [dbo].[sysobjects] WHERE id = object_id(N'[" + owner + "].[" + name + "]') AND OBJECTPROPERTY(id, N'IsProcedure') = 1)");
            writer.WriteLine("DROP PROCEDURE [" + owner + "].[" + name + "]");
            // GO ends the batch, so the CREATE PROCEDURE that follows starts a new batch, as SQL
            // Server requires for that statement.
            writer.WriteLine("GO");
            writer.WriteLine();
        }

        /// <summary>
        /// Writes only the CREATE PROCEDURE line with the same dbo rule as ProduceDrop; the
        /// parameter list and ProduceBodyStart must follow it to complete the header.
        /// </summary>
        public static void ProduceHeader(TextWriter writer, bool appendSchema, string owner, string name)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (owner == null)
                throw new ArgumentNullException("owner");

            if (name == null)
                throw new ArgumentNullException("name");

            if (!appendSchema)
                owner = "dbo";

            writer.WriteLine("CREATE PROCEDURE [" + owner + "].[" + name + "]");
        }

        /// <summary>
        /// Ends the header and opens the body for a modelled procedure: optional options text on
        /// the same line as the closing parenthesis, AS, SET NOCOUNT, then the row counters for
        /// table-valued parameters.
        /// </summary>
        public void ProduceBodyStart(TextWriter writer, Procedure procedure)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (procedure == null)
                throw new ArgumentNullException("procedure");

            // ProduceCreate writes the closing ")" without a newline, so the options text lands
            // right after it on the same line; with no options a bare newline ends the header
            // line.
            string options = Utilities.GetXmlAttribute(procedure, "options", (string)null);
            if (!string.IsNullOrEmpty(options))
                writer.WriteLine(" " + options);
            else
                writer.WriteLine();

            writer.WriteLine("AS");
            // NOCOUNT defaults to ON; when the attribute yields an empty value no SET NOCOUNT line
            // is written at all.
            string noCount = Utilities.GetXmlAttribute(procedure, "noCount", "ON");
            if (!string.IsNullOrEmpty(noCount))
                writer.WriteLine("SET NOCOUNT " + noCount);

            // The counter declarations come right after AS so that every @_c_ variable exists
            // before any statement or WHERE clause refers to it. The helper returns null when
            // table types are not supported and an empty string when there are no array
            // parameters.
            string implicitTableValuedDeclaration = GetTableValuedParametersDeclaration(this._sqlServerProducer, procedure);
            if (implicitTableValuedDeclaration != null)
                writer.Write(implicitTableValuedDeclaration);
        }

        /// <summary>
        /// Overload for procedures written without a Procedure model; it behaves like the bool
        /// overload with noCount set to true.
        /// </summary>
        public static void ProduceBodyStart(TextWriter writer)
        {
            ProduceBodyStart(writer, true);
        }

        /// <summary>
        /// Writes a newline to end the header, then AS and, if requested, SET NOCOUNT ON. Unlike
        /// the instance overload it writes no options and no table-valued counters.
        /// </summary>
        public static void ProduceBodyStart(TextWriter writer, bool noCount)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteLine();
            writer.WriteLine("AS");

            if (noCount)
                writer.WriteLine("SET NOCOUNT ON");
        }

        private static bool NeedsErrorAndRowCount(Procedure procedure)
        {
            return procedure.ProcedureType == ProcedureType.Delete || procedure.ProcedureType == ProcedureType.CascadeDelete || procedure.ProcedureType == ProcedureType.Insert ||
                   procedure.ProcedureType == ProcedureType.Load || procedure.ProcedureType == ProcedureType.Update || procedure.ProcedureType == ProcedureType.Save ||
                   procedure.ProcedureType == ProcedureType.Count;
        }

        /// <summary>
        /// Writes the DECLARE lines the body needs before its first statement. ClearCount and the
        /// NeedsErrorAndRowCount types are disjoint, so at most one of the two declarations is
        /// written.
        /// </summary>
        protected virtual void ProduceVariables(TextWriter writer, Procedure procedure)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // @deletedcount is filled by ProduceDeleteStatement from @@ROWCOUNT and returned by
            // ProduceFooter, so these three places must stay in step.
            if (procedure.ProcedureType == ProcedureType.ClearCount)
                writer.WriteLine("DECLARE @deletedcount int");

            if (ProcedureProducer.NeedsErrorAndRowCount(procedure))
                writer.WriteLine("DECLARE @error int, @rowcount int");
        }

        /// <summary>
        /// Closes a procedure: for ClearCount the deleted row count is returned as a one-row result
        /// set, then RETURN, GO and a blank line separating it from the next script.
        /// </summary>
        public virtual void ProduceFooter(TextWriter writer, Procedure procedure)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (procedure == null)
                throw new ArgumentNullException("procedure");

            if (procedure.ProcedureType == ProcedureType.ClearCount)
                writer.WriteLine("SELECT @deletedcount ");

            writer.WriteLine("RETURN");
            writer.WriteLine("GO");
            writer.WriteLine();
        }

        public void ProduceParameter(TextWriter writer, Parameter parameter)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (parameter == null)
                throw new ArgumentNullException("parameter");

            if (parameter.IsBlobKey)
            {
                // The blob key expands to two declarations separated by a comma: @Pointer as
                // nullable binary(16) OUTPUT, with the size written when HasWidth accepts binary,
                // and @Offset as a plain int. The blob writers and ProduceExpressionStatement
                // refer to these fixed names.
                this.ProduceParameter(writer, "Pointer", "binary", "16", null, true, true, false);
                writer.WriteLine(',');
                this.ProduceParameter(writer, "Offset", "int", null, null, false, false, false);
            }
            else if (parameter.IsBlobChunk)
            {
                // The chunk of bytes takes the parameter's mapped type and size but is never given
                // a default, nor OUTPUT, nor READONLY.
                this.ProduceParameter(writer, "Bytes", this._sqlServerProducer.GetSqlDataType(parameter), this._sqlServerProducer.GetSqlSize(parameter), null, false, false, false);
            }
            else
            {
                bool nullable = parameter.IsNullable;
                // Array parameters are written with no "= NULL" default even when the model marks
                // them nullable.
                if (Helpers.IsArray(SqlServerNamespace, parameter, this._sqlServerProducer.MustUseLegacyStringArrayMode))
                    nullable = false;
                // Output and InputOutput both map to OUTPUT; ReadOnly comes from the producer, and
                // the default value comes from GetSqlDefaultValue and takes priority over the
                // nullable default.
                this.ProduceParameter(writer, parameter.Name, this._sqlServerProducer.GetSqlDataType(parameter), this._sqlServerProducer.GetSqlSize(parameter), this._sqlServerProducer.GetSqlDefaultValue(parameter), nullable, parameter.Direction == ParameterDirection.Output || parameter.Direction == ParameterDirection.InputOutput, this._sqlServerProducer.IsReadOnly(parameter));
            }
        }

        /// <summary>
        /// Declares an implicit table-valued parameter as [owner].[type] READONLY. The type already
        /// contains brackets, so the core overload writes it as it stands; SQL Server requires
        /// READONLY on table-valued parameters.
        /// </summary>
        public void ProduceImplicitTableValuedParameter(TextWriter writer, Parameter parameter)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (parameter == null)
                throw new ArgumentNullException("parameter");

            this.ProduceParameter(writer, parameter.Name, "[" + SqlServerProducer.GetOwner(parameter.Procedure) + "].[" + GetImplicitTableTypeName(parameter) + "]", null, null, false, false, true);
        }

        public static string GetArrayParameterFunctionName(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.String:
                case DbType.StringFixedLength:
                case DbType.AnsiString:
                case DbType.AnsiStringFixedLength:
                    return "cf_SplitString";
            }

            return null;
        }

        /// <summary>
        /// Writes a drop-if-exists of a user table type, found through sys.types joined to
        /// sys.schemas by name and schema, followed by CREATE TYPE ... AS TABLE with one line per
        /// column written by TableProducer.ProduceColumn.
        /// </summary>
        public static void ProduceTableType(SqlServerProducer producer, TextWriter writer, string name, string owner, IEnumerable<Column> columns)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");

            if (writer == null)
                throw new ArgumentNullException("writer");

            if (name == null)
                throw new ArgumentNullException("name");

            if (owner == null)
                throw new ArgumentNullException("owner");

            writer.WriteLine("IF  EXISTS (SELECT * FROM sys.types st JOIN sys.schemas ss ON st.schema_id = ss.schema_id WHERE st.name = N'" + name + "' AND ss.name = N'" + owner + "')");
            writer.WriteLine("DROP TYPE [" + owner + "].[" + name + "]");
            writer.WriteLine("GO");
            writer.WriteLine();
            writer.Write("CREATE TYPE [" + owner + "].[" + name + "] AS TABLE (");
            // The counter puts a comma before every column after the first and a newline before
            // each one. Example: two columns give "AS TABLE (", newline, first column, ",",
            // newline, second column, then ")".
            int i = 0;
            foreach (Column column in columns)
            {
                if (i > 0)
                    writer.Write(',');
                i++;
                writer.WriteLine();
                TableProducer.ProduceColumn(producer, writer, column, false, true);
            }

            writer.WriteLine(")");
            writer.WriteLine("GO");
            writer.WriteLine();
        }

        /// <summary>
        /// Entity overload: nothing is written when the entity has no table or its table has no
        /// columns, so an empty AS TABLE () is never produced from this path. Name and owner come
        /// from the producer and the column set from Helpers.EnumerateTableTypeColumns.
        /// </summary>
        public static void ProduceTableType(SqlServerProducer producer, TextWriter writer, Entity entity)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");

            if (writer == null)
                throw new ArgumentNullException("writer");

            if (entity == null)
                throw new ArgumentNullException("entity");

            if (entity.Table == null || entity.Table.Columns.Count == 0)
                return;

            string name = producer.GetTableTypeName(entity);
            string owner = producer.GetTableTypeOwner(entity);
            ProduceTableType(producer, writer, name, owner, Helpers.EnumerateTableTypeColumns(entity));
        }

        public void ProduceParameter(TextWriter writer, string name, string type, string size, string defaultValue, bool nullable, bool output, bool readOnly)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (name == null)
                throw new ArgumentNullException("name");

            if (type == null)
                throw new ArgumentNullException("type");

            // A type that already holds a bracket is taken as qualified, for example an
            // [owner].[type] table type, and is not wrapped again.
            if (type.IndexOf('[') >= 0)
                writer.Write(" @" + ConvertUtilities.GetValidIdentifier(name) + " " + type);
            else
                writer.Write(" @" + ConvertUtilities.GetValidIdentifier(name) + " [" + type + "]");

            // decimal always takes the producer-wide precision and scale and ignores the size
            // argument; other types show the size only when HasWidth accepts them.
            if (type == "decimal")
                writer.Write(" (" + this._sqlServerProducer.DecimalPrecision + ", " + this._sqlServerProducer.DecimalScale + ")");
            else if (size != null && SqlServerProducer.HasWidth(type))
                writer.Write(" (" + size + ")");

            // An explicit default wins over nullable; a nullable parameter without a default gets
            // "= NULL", which lets callers omit it.
            if (defaultValue != null)
                writer.Write(" = " + defaultValue);
            else if (nullable)
                writer.Write(" = NULL");

            if (output)
                writer.Write(" OUTPUT");

            if (readOnly)
                writer.Write(" READONLY");
        }

        /// <summary>
        /// Resolves owner and name from the procedure through SqlServerProducer and delegates to
        /// the string overload.
        /// </summary>
        public static void ProduceDrop(TextWriter writer, Procedure procedure, bool appendSchema)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (procedure == null)
                throw new ArgumentNullException("procedure");

            ProduceDrop(writer, appendSchema, SqlServerProducer.GetOwner(procedure), SqlServerProducer.GetName(procedure));
        }

        /// <summary>
        /// Writes the complete CREATE PROCEDURE script for one modelled procedure. The writer must
        /// be an IndentedTextWriter, because the statement writers change its Indent; any other
        /// writer throws ArgumentException.
        /// </summary>
        public void ProduceCreate(TextWriter writer, Procedure procedure, bool appendSchema)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (procedure == null)
                throw new ArgumentNullException("procedure");

            IndentedTextWriter iwriter = writer as IndentedTextWriter;
            if (iwriter == null)
                throw new ArgumentException(null, "writer");

            // présentation du procédure
            ProduceHeader(writer, appendSchema, SqlServerProducer.GetOwner(procedure), SqlServerProducer.GetName(procedure));
            // The parentheses are written only when there are parameters; the closing one has no
            // newline so the body start can put its options after it.
            if (procedure.Parameters.Count > 0)
            {
                writer.WriteLine('(');
                this.ProduceParameters(writer, procedure);
                writer.WriteLine();
                writer.Write(')');
            }
            // Body start comes before the variables, so NOCOUNT and the @_c_ counters precede the
            // @error or @deletedcount declarations.
            this.ProduceBodyStart(writer, procedure);

            ProduceVariables(writer, procedure);

            // procedure search
            if (procedure.ProcedureType == ProcedureType.Search)
                ProduceSearchStatement(iwriter, procedure.Body, procedure);
            else
            {
                // Tagging the array expressions with "_tvp" must happen before ProduceStatement,
                // because ProduceExpressionStatement reads that entry to wrap them with the
                // empty-table test. The tag is stored in the model's Data bag and stays there
                // after this call; the search branch does not tag.
                ProcessTableValuedExpressionParameter(this._sqlServerProducer, procedure);
                ProduceStatement(iwriter, procedure.Body, procedure, false);
            }

            // fin
            writer.WriteLine();
            // A blank line is written first so that the footer's RETURN starts on its own line
            // after the last statement.
            ProduceFooter(writer, procedure);
        }

        private void ProduceSearchStatement(IndentedTextWriter writer, ProcedureBlockStatement statement, Procedure procedure)
        {
            // With automatic starts-with search, string columns are matched by LIKE on a prefix
            // rather than by equality.
            bool isAutoWhereExpression = procedure.Method != null && procedure.Method.IsAutoStartsWith;
            // The operator joining each appended condition, AND unless the method's
            // searchOperation attribute names another; it is inserted into the SQL text as it
            // stands.
            string searchOperation = GetSearchOperation(procedure);

            // Both buffers are sized by the producer's MaxSize, which limits how long the
            // generated SQL and parameter list can grow.
            writer.WriteLine("DECLARE @sql nvarchar(" + this._sqlServerProducer.MaxSize + "), @paramlist nvarchar(" + this._sqlServerProducer.MaxSize + ")");
            writer.WriteLine("");
            writer.WriteLine("SELECT @sql=");
            string statementsOutput;

            // The body is rendered into a separate buffer so it can be turned into a string
            // literal; passing true makes every search expression come out as "(1 = 1)", a neutral
            // condition the IF blocks below then extend.
            using (StringWriter stringWriter = new StringWriter())
            using (IndentedTextWriter texwriter = new IndentedTextWriter(stringWriter))
            {
                this.ProduceStatement(texwriter, statement, procedure, true);
                statementsOutput = stringWriter.ToString();
            }
            writer.Write("'");
            // Single quotes are doubled so the body survives inside the literal. Example: WHERE
            // [Kind] = 'A' becomes WHERE [Kind] = ''A'' inside the quotes.
            writer.Write(Utilities.RemoveNewLineEnd(statementsOutput.Replace("'", "''")));
            writer.WriteLine("'");

            // @paramlist declares, for sp_executesql, each procedure parameter in the same order
            // as the argument list written at the end, so names and types inside the dynamic batch
            // match the outer ones.
            writer.Write("SELECT @paramlist = '");
            writer.Indent++;
            DistinctDictionary<Parameter> implicitParameters = null;
            // Implicit table-valued parameters are declared in the list by their table type with
            // READONLY, as in the outer procedure header.
            if (this._sqlServerProducer.SupportsTableTypes)
                implicitParameters = new DistinctDictionary<Parameter>(GetImplicitTableValuedParameters(this._sqlServerProducer, procedure));

            // index counts the parameters written; it is reused at the end to choose between
            // sp_executesql with and without a parameter list.
            int index = 0;
            foreach (Parameter parameter in procedure.Parameters)
            {
                if (index > 0)
                    writer.WriteLine(", ");

                if (implicitParameters != null && implicitParameters.Contains(parameter))
                {
                    writer.Write("@" + ConvertUtilities.GetValidIdentifier(parameter.Name));
                    writer.Write(" [" + SqlServerProducer.GetOwner(procedure) + "].[" + GetImplicitTableTypeName(parameter) + "] READONLY");
                }
                else
                {
                    string sqlDataType = this._sqlServerProducer.GetSqlDataType(parameter);
                    string size = this._sqlServerProducer.GetSqlSize(parameter);
                    writer.Write("@" + ConvertUtilities.GetValidIdentifier(parameter.Name) + " " + sqlDataType);

                    // Same size rules as the core ProduceParameter: decimal takes the producer's
                    // precision and scale, other types a size only when HasWidth accepts them, but
                    // the type is not bracketed here.
                    if (sqlDataType == "decimal")
                        writer.Write(" (" + this._sqlServerProducer.DecimalPrecision + ", " + this._sqlServerProducer.DecimalScale + ")");
                    else if (size != null && SqlServerProducer.HasWidth(sqlDataType))
                        writer.Write(" (" + size + ")");

                    if (this._sqlServerProducer.IsReadOnly(parameter))
                        writer.Write(" READONLY");
                }
                index++;
            }
            writer.WriteLine("'");
            writer.Indent--;

            // For each parameter a guarded condition is appended. Without explicit search
            // expressions the parameter falls back to its own column: on a view, the view's
            // matching column; on a table, the column only when its table is equivalent to the
            // procedure's table. Parameters that find no column add no condition.
            foreach (Parameter parameter in procedure.Parameters)
            {
                IList<ProcedureExpressionStatement> expressions = procedure.GetSearchExpressions(parameter);
                Column searchcolumn = null;
                if (expressions.Count == 0)
                {
                    if (parameter.Column == null)
                        continue;

                    View table = procedure.Table as View;
                    if (table != null)
                        searchcolumn = table.GetMatchingColumn(parameter.Column);
                    else if (parameter.Column.Table.IsEquivalent(procedure.Table))
                        searchcolumn = parameter.Column;

                    if (searchcolumn == null)
                        continue;
                }

                // table-valued parameter?
                bool isTableValuedParameter = Helpers.IsArray(SqlServerNamespace, parameter, this._sqlServerProducer.MustUseLegacyStringArrayMode) && this._sqlServerProducer.SupportsTableTypes;
                // A table-valued parameter is tested through its row counter, so an empty table
                // means no filter; any other parameter is tested for NULL, so passing NULL leaves
                // that column unfiltered.
                if (isTableValuedParameter)
                    writer.WriteLine("IF " + GetTableValuedCountParameterName(parameter) + " > 0");
                else
                    writer.WriteLine("IF @" + ConvertUtilities.GetValidIdentifier(parameter.Name) + " IS NOT NULL");
                writer.Indent++;

                if (expressions.Count == 0)
                {
                    // The column name is built through a TableRefColumn with no table reference,
                    // so it carries the table name and its owner prefix.
                    string name = ProduceColumnName(new TableRefColumn(searchcolumn));
                    if (isAutoWhereExpression)
                    {
                        // Example: with AND and a string column [Customer].[Name], parameter Name
                        // gives SELECT @sql = @sql + ' AND [Customer].[Name] LIKE (@Name +
                        // ''%'')', with the column's owner prefix in front when it has one; the
                        // doubled quotes become a single % literal inside @sql.
                        if (searchcolumn.DbType == DbType.String || searchcolumn.DbType == DbType.StringFixedLength || searchcolumn.DbType == DbType.AnsiString || searchcolumn.DbType == DbType.AnsiStringFixedLength)
                            writer.WriteLine("SELECT @sql = @sql + ' " + searchOperation + " " + name + " LIKE (@" + ConvertUtilities.GetValidIdentifier(parameter.Name) + " + ''%'')'");
                        else
                            writer.WriteLine("SELECT @sql = @sql + ' " + searchOperation + " @" + ConvertUtilities.GetValidIdentifier(parameter.Name) + " = " + name + "'");
                    }
                    else
                        writer.WriteLine("SELECT @sql = @sql + ' " + searchOperation + " @" + ConvertUtilities.GetValidIdentifier(parameter.Name) + " = " + name + "'");
                }
                else
                {
                    // if the operation is "OR" then the expressions are all grouped in a parentheses delimited expression
                    StringBuilder expression = new StringBuilder();
                    // Several search expressions for one parameter are joined, each by its own
                    // operation or by the search operation when it has none, and the whole group
                    // is wrapped in one pair of parentheses after the search operation.
                    foreach (ProcedureExpressionStatement searchExpression in expressions)
                    {
                        ProcedureOperationType operation = searchExpression.SearchOperation;
                        string op = operation == ProcedureOperationType.Undefined ? searchOperation : ProcedureProducer.ProduceOperation(operation);

                        if (expression.Length > 0)
                            expression.Append(" " + op + " ");

                        string expressionStatement = ProduceExpressionStatement(searchExpression, procedure, false);
                        // Each expression is rendered in normal mode, then its quotes are doubled
                        // and its trailing newline removed so it fits on one line of the literal.
                        string output = Utilities.RemoveNewLineEnd(expressionStatement.Replace("'", "''"));
                        expression.Append(output);
                    }

                    writer.WriteLine("SELECT @sql = @sql + ' " + searchOperation + " (" + expression + ")'");
                }

                writer.Indent--;
            }

            // Only the first statement of the body is checked for an ORDER BY, and only when it is
            // a select.
            ProcedureSelectStatement select = null;
            if (statement.Statements.Count > 0)
                select = statement.Statements[0] as ProcedureSelectStatement;
            // GetNoBlobCount counts Ignore columns too, so this block is entered even when only
            // dynamic order columns exist.
            if (select != null && GetNoBlobCount(this._sqlServerProducer, select.OrderByColumns) > 0)
            {
                // order by
                StringBuilder sbOrderBy = new StringBuilder();
                int count = 0;
                foreach (OrderByColumn obcolumn in select.OrderByColumns)
                {
                    // Ignore columns are not part of the fixed ORDER BY; they are the candidates
                    // for the dynamic ordering handled further down.
                    if (obcolumn.Direction == OrderByDirection.Ignore)
                        continue;

                    // text, ntext and image columns cannot be sorted, so they are skipped with a
                    // warning event; unlike ProduceSelectStatement no SQL comment is written,
                    // since the text would end up inside @sql.
                    if (obcolumn.RefColumn != null && SqlServerProducer.IsBlob(this._sqlServerProducer.GetSqlDataType(obcolumn.RefColumn.Column), this._sqlServerProducer.GetSqlSize(obcolumn.RefColumn.Column)))
                    {
                        string message = "Column '" + obcolumn.RefColumn.Column.DisplayName + "' (data type text, ntext or image) cannot be used in an ORDER BY clause. You should set sortable=\"false\" on the corresponding model property.";
                        _sqlServerProducer._producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent(message, this._sqlServerProducer.Producer.DisplayName));
                        continue;
                    }

                    if (count > 0)
                        sbOrderBy.Append(',');
                    count++;

                    if (obcolumn.RefColumn == null)
                        sbOrderBy.Append(ProduceColumnName(obcolumn.Name, null, null));
                    else
                        sbOrderBy.Append(ProduceColumnName(obcolumn.RefColumn));

                    if (obcolumn.Direction == OrderByDirection.Descending)
                        sbOrderBy.Append(" DESC");
                    else if (obcolumn.Direction == OrderByDirection.Ascending)
                        sbOrderBy.Append(" ASC");
                }
                // The fixed ORDER BY is appended only if at least one column survived the filters
                // above.
                if (sbOrderBy.Length > 0)
                    writer.WriteLine("SELECT @sql = @sql + ' ORDER BY " + sbOrderBy + "'");

                // Dynamic ordering: for each order-by parameter index i and each Ignore column an
                // IF block compares the parameter's value with the column's selector and appends
                // it, ASC or DESC by direction parameter i. OrderByDirectionParameters must hold
                // at least as many entries as OrderByParameters.
                if (select.OrderByColumns.Count > 0 && procedure.OrderByParameters.Count > 0)
                {
                    StringBuilder sbOrderByDynamic = new StringBuilder();

                    for (int i = 0; i < procedure.OrderByParameters.Count; i++)
                    {
                        foreach (OrderByColumn obcolumn in select.OrderByColumns)
                        {
                            if (obcolumn.Direction != OrderByDirection.Ignore)
                                continue;

                            if (obcolumn.RefColumn != null && SqlServerProducer.IsBlob(this._sqlServerProducer.GetSqlDataType(obcolumn.RefColumn.Column), this._sqlServerProducer.GetSqlSize(obcolumn.RefColumn.Column)))
                            {
                                string message = "Column '" + obcolumn.RefColumn.Column.DisplayName + "' (data type text, ntext or image) cannot be used in an ORDER BY clause. You should set sortable=\"false\" on the corresponding model property.";
                                _sqlServerProducer._producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent(message, this._sqlServerProducer.Producer.DisplayName));
                                continue;
                            }

                            string selector;
                            string selectorComparison;
                            // For a column with no reference the raw name serves both as the value
                            // to compare and as the text appended. Otherwise the comparison string
                            // is the selector of entity and property, or of table and column when
                            // there is no property; ProduceColumnName gets no table name there, so
                            // the owner prefix is not written and the result is the selector in
                            // brackets.
                            if (obcolumn.RefColumn == null)
                            {
                                selector = obcolumn.Name;
                                selectorComparison = selector;
                            }
                            else
                            {
                                string ownerPrefix = SqlServerProducer.GetOwnerPrefix(obcolumn.RefColumn.Column.Table);
                                if (obcolumn.RefColumn.Column.Property == null)
                                    selectorComparison = ProduceColumnName(GetSelector(obcolumn.RefColumn.Column.Table.Name, obcolumn.RefColumn.Column.Name), null, ownerPrefix);
                                else
                                    selectorComparison = ProduceColumnName(GetSelector(obcolumn.RefColumn.Column.Property.Entity.Name, obcolumn.RefColumn.Column.Property.Name), null, ownerPrefix);
                                selector = OrderByColumn.GetSelector(obcolumn);
                            }
                            sbOrderByDynamic.AppendLine("IF @" + procedure.OrderByParameters[i].Name + " = '" + selectorComparison + "'");
                            sbOrderByDynamic.AppendLine("BEGIN");
                            // @orderbyadded decides between " ORDER BY " for the first dynamic
                            // column and ", " for each later one, so any number of matching
                            // parameters yields valid syntax.
                            sbOrderByDynamic.AppendLine(" IF @orderbyadded = 0");
                            sbOrderByDynamic.AppendLine("     SELECT @sql = @sql + ' ORDER BY '");
                            sbOrderByDynamic.AppendLine(" IF @orderbyadded > 0");
                            sbOrderByDynamic.AppendLine("     SELECT @sql = @sql + ', '");
                            sbOrderByDynamic.AppendLine(" SELECT @orderbyadded = @orderbyadded + 1");
                            sbOrderByDynamic.AppendLine(" SELECT @sql = @sql + '" + selector + " '");
                            // A direction parameter equal to 1 gives DESC; any other value,
                            // including NULL, gives ASC.
                            sbOrderByDynamic.AppendLine(" IF @" + procedure.OrderByDirectionParameters[i].Name + " = 1");
                            sbOrderByDynamic.AppendLine("     SELECT @sql = @sql + 'DESC '");
                            sbOrderByDynamic.AppendLine(" ELSE");
                            sbOrderByDynamic.AppendLine("     SELECT @sql = @sql + 'ASC '");
                            sbOrderByDynamic.AppendLine("END");
                        }
                    }

                    if (sbOrderByDynamic.Length > 0)
                    {
                        writer.WriteLine("DECLARE @orderbyadded int");
                        // The counter starts at 1 when a fixed ORDER BY was already appended, so
                        // the first dynamic column is added after a comma instead of a second
                        // ORDER BY.
                        if (sbOrderBy.Length == 0)
                            writer.WriteLine("SELECT @orderbyadded = 0");
                        else
                            writer.WriteLine("SELECT @orderbyadded = 1"); // order by déjà ajouté
                        writer.Write(sbOrderByDynamic.ToString());
                    }
                }
            }

            // With no parameters sp_executesql gets only the statement; otherwise it gets
            // @paramlist and each parameter by name, in the same order as in @paramlist.
            if (index == 0)
                writer.WriteLine("EXEC sp_executesql @sql");
            else
            {
                writer.WriteLine("EXEC sp_executesql @sql, @paramlist,");
                writer.Indent++;
                index = 0;
                foreach (Parameter parameter in procedure.Parameters)
                {
                    if (index > 0)
                        writer.WriteLine(", ");

                    writer.Write("@" + ConvertUtilities.GetValidIdentifier(parameter.Name));
                    index++;
                }
            }
            writer.Indent--;
            writer.WriteLine();
        }

        /// <summary>
        /// Writes the parameter list between the parentheses, separated by ",\n". When table types
        /// are supported, implicit table-valued parameters get their table type through
        /// ProduceImplicitTableValuedParameter and every other parameter goes through
        /// ProduceParameter.
        /// </summary>
        public void ProduceParameters(TextWriter writer, Procedure procedure)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (procedure == null)
                throw new ArgumentNullException("procedure");

            int ic = 0;
            DistinctDictionary<Parameter> implicitParameters = null;
            if (this._sqlServerProducer.SupportsTableTypes)
                implicitParameters = new DistinctDictionary<Parameter>(GetImplicitTableValuedParameters(this._sqlServerProducer, procedure));

            foreach (Parameter parameter in procedure.Parameters)
            {
                if (ic > 0)
                    writer.WriteLine(',');
                ic++;

                if (implicitParameters != null && implicitParameters.Contains(parameter))
                    this.ProduceImplicitTableValuedParameter(writer, parameter);
                else
                    this.ProduceParameter(writer, parameter);
            }
        }

        /// <summary>
        /// Central dispatcher of the statement tree: it tries each known statement type in turn
        /// with "as" and hands the node to its writer. produceSearchExpression is passed down
        /// unchanged so every nested expression knows whether search placeholders are needed.
        /// </summary>
        private void ProduceStatement(IndentedTextWriter writer, ProcedureStatement statement, Procedure procedure, bool produceSearchExpression)
        {
            ProcedureBlockStatement blockStatement = statement as ProcedureBlockStatement;
            if (blockStatement != null)
            {
                this.ProduceBlockStatement(writer, blockStatement, procedure, produceSearchExpression);
                return;
            }

            ProcedureCommentStatement commentStatement = statement as ProcedureCommentStatement;
            if (commentStatement != null)
            {
                ProduceCommentStatement(writer, commentStatement);
                return;
            }

            ProcedureDeleteStatement deleteStatement = statement as ProcedureDeleteStatement;
            if (deleteStatement != null)
            {
                this.ProduceDeleteStatement(writer, deleteStatement, procedure, produceSearchExpression);
                return;
            }

            ProcedureCountStatement countStatement = statement as ProcedureCountStatement;
            if (countStatement != null)
            {
                this.ProduceCountStatement(writer, countStatement, procedure, produceSearchExpression);
                return;
            }

            ProcedureExpressionStatement expressionStatement = statement as ProcedureExpressionStatement;
            if (expressionStatement != null)
            {
                this.ProduceExpressionStatement(writer, expressionStatement, procedure, produceSearchExpression);
                return;
            }

            ProcedureIfStatement ifStatement = statement as ProcedureIfStatement;
            if (ifStatement != null)
            {
                this.ProduceIfStatement(writer, ifStatement, procedure, produceSearchExpression);
                return;
            }

            ProcedureInsertStatement insertStatement = statement as ProcedureInsertStatement;
            if (insertStatement != null)
            {
                this.ProduceInsertStatement(writer, insertStatement, procedure, produceSearchExpression);
                return;
            }
            ProcedureRaiseStatement raiseStatement = statement as ProcedureRaiseStatement;
            if (raiseStatement != null)
            {
                this.ProduceRaiseStatement(writer, raiseStatement, procedure, produceSearchExpression);
                return;
            }

            ProcedureSelectStatement selectStatement = statement as ProcedureSelectStatement;
            if (selectStatement != null)
            {
                this.ProduceSelectStatement(writer, selectStatement, procedure, produceSearchExpression);
                return;
            }

            ProcedureTransactionStatement transactionStatement = statement as ProcedureTransactionStatement;
            if (transactionStatement != null)
            {
                this.ProduceTransactionStatement(writer, transactionStatement);
                return;
            }

            ProcedureUpdateStatement updateStatement = statement as ProcedureUpdateStatement;
            if (updateStatement != null)
            {
                this.ProduceUpdateStatement(writer, updateStatement, procedure, produceSearchExpression);
                return;
            }

            // The null check follows all casts because "as" on null yields null for each of them.
            // A null statement raises a warning event and is also written as a SQL comment, so
            // production goes on and the script still shows the anomaly.
            if (statement == null)
            {
                // software only anomalies

                StringBuilder statementAnomalyMessage = new StringBuilder();
                statementAnomalyMessage.Append("/* null statement for procedure '" + SqlServerProducer.GetName(procedure) + "'");

                if (procedure.Body != null)
                {
                    statementAnomalyMessage.Append(" body:'");
                    statementAnomalyMessage.Append(procedure.Body.DisplayName);
                    statementAnomalyMessage.Append("'");
                }
                else
                    statementAnomalyMessage.Append(" body is also null.");

                statementAnomalyMessage.AppendLine("*/");
                _sqlServerProducer._producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent(statementAnomalyMessage.ToString(), this._sqlServerProducer.Producer.DisplayName));

                // output the warning to the file

                writer.WriteLine(statementAnomalyMessage.ToString());
                return;
            }

            // Any statement type not listed above is written as a comment holding its display name
            // instead of throwing, so the script is still produced.
            writer.WriteLine("/* unhandled procedure statement type '" + statement.GetType().FullName + "'. display name follows:");
            writer.WriteLine(statement.GetDisplayName(writer.Indent));
            writer.WriteLine("*/");
        }

        /// <summary>
        /// Writes each child statement in order; from the second child on, UNION ALL or UNION is
        /// put between them according to the block's UnionType, and any other union type simply
        /// writes them one after the other.
        /// </summary>
        private void ProduceBlockStatement(IndentedTextWriter writer, ProcedureBlockStatement block, Procedure procedure, bool produceSearchExpression)
        {
            int iStatementIndex = 0;
            foreach (ProcedureStatement statement in block.Statements)
            {
                if (iStatementIndex > 0)
                {
                    if (block.UnionType == UnionType.All)
                        writer.WriteLine("UNION ALL");
                    else if (block.UnionType == UnionType.Distinct)
                        writer.WriteLine("UNION");
                }
                iStatementIndex++;
                this.ProduceStatement(writer, statement, procedure, produceSearchExpression);
            }
        }

        public static void ProduceCommentStatement(TextWriter writer, ProcedureCommentStatement comment)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (comment == null)
                throw new ArgumentNullException("comment");

            writer.Write("/* ");
            writer.Write(comment.Text);
            writer.WriteLine(" */");
        }

        /// <summary>
        /// A parameter bound to a set of entities uses the table type of the set's item entity,
        /// which must have one or a producer exception is thrown. Any other implicit parameter gets
        /// a generated name from procedure and index. Example: procedure "Customer_LoadByIds",
        /// index 0 gives "cf_type_Customer_LoadByIds_0".
        /// </summary>
        public string GetImplicitTableTypeName(Parameter parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            if (parameter.MethodParameter != null && parameter.MethodParameter.ProjectSet != null)
            {
                string typeName = this._sqlServerProducer.GetTableTypeName(parameter.MethodParameter.ProjectSet.ItemEntity);
                if (typeName == null)
                    throw new GalreToSqlServerProducerException(SR.GetString("tableTypeNameNeeded", parameter.MethodParameter.ProjectSet.ItemEntity.ClrFullTypeName));
                else
                    return typeName;
            }

            return "cf_type_" + parameter.Procedure.Name + "_" + parameter.Index;
        }

        /// <summary>
        /// Writes one drop-and-create table type script per implicit table-valued parameter, using
        /// the same names that ProduceImplicitTableValuedParameter puts in the procedure header.
        /// </summary>
        public void ProduceImplicitTableTypes(TextWriter writer, Procedure procedure)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (procedure == null)
                throw new ArgumentNullException("procedure");

            foreach (var tableType in GetImplicitTableValuedTypes(procedure))
                ProduceTableType(this._sqlServerProducer, writer, tableType.Name, tableType.Owner, tableType.Columns);
        }

        /// <summary>
        /// Linear test for membership in GetImplicitTableValuedParameters of the parameter's own
        /// procedure, compared by reference.
        /// </summary>
        private static bool IsImplicitTableValuedParameters(SqlServerProducer producer, Parameter parameter)
        {
            foreach (var p in GetImplicitTableValuedParameters(producer, parameter.Procedure))
                if (p == parameter)
                    return true;
            return false;
        }

        /// <summary>
        /// Builds the table type that backs each implicit parameter: one nullable column named Item
        /// with the parameter's DbType and Size int.MaxValue, owned like the procedure. Item is
        /// also the default column name that ProduceExpressionStatement reads through the join
        /// alias.
        /// </summary>
        public IEnumerable<TableType> GetImplicitTableValuedTypes(Procedure procedure)
        {
            if (procedure == null)
                throw new ArgumentNullException("procedure");

            foreach (Parameter parameter in GetImplicitTableValuedParameters(this._sqlServerProducer, procedure))
            {
                TableType tt = new TableType();
                tt.Parameter = parameter;
                tt.Name = GetImplicitTableTypeName(parameter);
                List<Column> columns = new List<Column>();
                Column column = new Column();
                column.Name = "Item";
                column.IsNullable = true;
                column.DbType = parameter.DbType;
                column.Size = int.MaxValue;
                columns.Add(column);
                tt.Columns = columns;
                tt.Owner = SqlServerProducer.GetOwner(procedure);
                yield return tt;
            }
        }

        /// <summary>
        /// A parameter is implicit when it has no dataType attribute in the SQL Server namespace
        /// and is either bound to a set of entities or is an array by Helpers.IsArray; a parameter
        /// that meets both tests is yielded twice.
        /// </summary>
        internal static IEnumerable<Parameter> GetImplicitTableValuedParameters(SqlServerProducer producer, Procedure procedure)
        {
            foreach (Parameter parameter in procedure.Parameters)
            {
                if (parameter.MethodParameter != null && parameter.MethodParameter.ProjectSet != null && parameter.MethodParameter.Element.Attributes["dataType", SqlServerNamespace] == null)
                    yield return parameter;
                if (Helpers.IsArray(SqlServerNamespace, parameter, producer.MustUseLegacyStringArrayMode) && parameter.MethodParameter != null && parameter.MethodParameter.Element.Attributes["dataType", SqlServerNamespace] == null)
                    yield return parameter;
            }
        }

        private static IEnumerable<Parameter> GetTableValuedParameters(Procedure procedure, bool legacy)
        {
            foreach (Parameter parameter in procedure.Parameters)
            {
                if (Helpers.IsArray(SqlServerNamespace, parameter, legacy))
                    yield return parameter;
            }
        }

        private Parameter GetTableValuedCheckNullParameter(ProcedureExpressionStatement expression)
        {
            if (expression == null)
                return null;
            if (expression.Operation != ProcedureOperationType.Is)
                return null;
            if (expression.RightExpression == null || expression.LeftExpression == null)
                return null;
            Parameter parameter;
            if (expression.LeftExpression.Parameter == null)
            {
                parameter = expression.RightExpression.Parameter;
                if (expression.LeftExpression.Function != ProcedureFunctionType.Null)
                    return null;
            }
            else
            {
                parameter = expression.LeftExpression.Parameter;
                if (expression.RightExpression.Function != ProcedureFunctionType.Null)
                    return null;
            }
            if (parameter == null)
                return null;

            bool implicitParameter = IsImplicitTableValuedParameters(this._sqlServerProducer, parameter);
            if (!Helpers.IsArray(SqlServerNamespace, parameter, this._sqlServerProducer.MustUseLegacyStringArrayMode) || (implicitParameter && !this._sqlServerProducer.SupportsTableTypes))
                return null;

            return parameter;
        }

        /// <summary>
        /// Walks up the parents while they are expression statements and returns true as soon as
        /// one of them is an IN; the first parent that is not an expression statement, or null,
        /// ends the walk with false.
        /// </summary>
        private static bool IsTableValuedValidExpressionInBody(ProcedureStatement statement)
        {
            ProcedureExpressionStatement expression = statement as ProcedureExpressionStatement;
            if (expression == null)
                return false;

            if (expression.Operation == ProcedureOperationType.In)
                return true;

            return IsTableValuedValidExpressionInBody(statement.Parent);
        }

        public static string GetTableValuedCountParameterName(Parameter parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            return "@_c_" + ConvertUtilities.GetValidIdentifier(parameter.Name);
        }

        /// <summary>
        /// Alias under which the parameter's table is joined. Example: parameter "Ids" gives
        /// "_t_Ids".
        /// </summary>
        public static string GetTableValuedParameterAlias(Parameter parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            return "_t_" + ConvertUtilities.GetValidIdentifier(parameter.Name);
        }

        /// <summary>
        /// True when the parameter is a table-valued parameter with an expression that is not under
        /// an IN; these are exactly the cases in which GetTableValuedParametersJoins writes a join
        /// under the alias, so the two tests must stay the same.
        /// </summary>
        private bool IsTableValuedParameterAliasInUse(Procedure procedure, bool legacy, Parameter parameter)
        {
            foreach (Parameter p in GetTableValuedParameters(procedure, legacy))
            {
                ProcedureExpressionStatement expression = procedure.GetExpression(p);
                if (expression != null)
                {
                    if (!IsTableValuedValidExpressionInBody(expression))
                    {
                        if (parameter == p)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private string GetTableValuedParametersJoins(Procedure procedure, bool legacy)
        {
            StringBuilder builder = new StringBuilder();
            foreach (Parameter parameter in GetTableValuedParameters(procedure, legacy))
            {
                ProcedureExpressionStatement expression = procedure.GetExpression(parameter);
                if (expression != null)
                {
                    if (!IsTableValuedValidExpressionInBody(expression))
                    {
                        if (builder.Length > 0)
                            builder.Append(" ");
                        string alias = GetTableValuedParameterAlias(parameter);
                        builder.Append("LEFT OUTER JOIN @" + ConvertUtilities.GetValidIdentifier(parameter.Name) + " AS " + alias + " ON ");
                        string expressionString = Utilities.RemoveNewLineEnd(ProduceExpressionStatement(expression, procedure, false));
                        builder.Append(expressionString);
                    }
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Marks the expression of each table-valued parameter with "_tvp" in its Data bag so
        /// ProduceExpressionStatement can wrap it with the counter test; nothing is marked when
        /// table types are not supported.
        /// </summary>
        private static void ProcessTableValuedExpressionParameter(SqlServerProducer producer, Procedure procedure)
        {
            if (!producer.SupportsTableTypes)
                return;
            foreach (Parameter parameter in GetTableValuedParameters(procedure, producer.MustUseLegacyStringArrayMode))
            {
                ProcedureExpressionStatement expression = procedure.GetExpression(parameter);
                if (expression != null)
                {
                    expression.Data["_tvp"] = parameter;
                }
            }
        }

        private static string GetTableValuedParametersDeclaration(SqlServerProducer producer, Procedure procedure)
        {
            if (!producer.SupportsTableTypes)
                return null;
            StringBuilder builder = new StringBuilder();
            foreach (Parameter parameter in GetTableValuedParameters(procedure, producer.MustUseLegacyStringArrayMode))
            {
                string counterName = GetTableValuedCountParameterName(parameter);
                builder.AppendLine("DECLARE " + counterName + " int; SELECT " + counterName + "= COUNT(*) FROM @" + ConvertUtilities.GetValidIdentifier(parameter.Name));
            }

            return builder.ToString();
        }

        /// <summary>
        /// Writes a DELETE on exactly one table; any other count throws an internal exception
        /// naming the procedure. The optional delete hint, the joins of that table, the
        /// table-valued joins and the WHERE clause follow in that order.
        /// </summary>
        private void ProduceDeleteStatement(IndentedTextWriter writer, ProcedureDeleteStatement delete, Procedure procedure, bool produceSearchExpression)
        {
            if (delete.Tables.Count != 1)
                throw new CodeFluentInternalException("Procedure=" + procedure.Name);

            string tableValuedParametersJoins = null;
            if (this._sqlServerProducer.SupportsTableTypes)
            {
                tableValuedParametersJoins = GetTableValuedParametersJoins(procedure, this._sqlServerProducer.MustUseLegacyStringArrayMode);
            }

            writer.Write("DELETE ");
            // The string holding the joins is empty rather than null whenever table types are
            // supported, so in that case the DELETE [table] FROM [table] form is used even without
            // joins; that form names the target when FROM holds joins.
            if (delete.Joins.Count > 0 || tableValuedParametersJoins != null)
            {
                SqlServerProducer.WriteOwnerPrefix(writer, ((Table)delete.Tables[0]));
                writer.Write('[');
                writer.Write(((Table)delete.Tables[0]).Name);
                writer.Write("] ");
            }
            writer.Write("FROM ");

            SqlServerProducer.WriteOwnerPrefix(writer, ((Table)delete.Tables[0]));
            writer.Write('[');
            writer.Write(((Table)delete.Tables[0]).Name);
            writer.Write(']');
            string deleteTableHint = GetDeleteTableHint(procedure, (Table)delete.Tables[0]);
            if (deleteTableHint != null)
            {
                writer.Write(" WITH (");
                writer.Write(deleteTableHint);
                writer.Write(')');
            }
            ProduceJoinsStatements(writer, delete.Joins, (Table)delete.Tables[0], procedure, produceSearchExpression);
            if (tableValuedParametersJoins != null)
            {
                writer.Write(" ");
                writer.Write(tableValuedParametersJoins);
            }
            if (delete.Where != null)
            {
                writer.WriteLine();
                writer.Indent++;
                writer.Write("WHERE ");
                writer.Indent--;
                this.ProduceStatement(writer, delete.Where, procedure, produceSearchExpression);
            }
            writer.WriteLine();

            // @@ERROR and @@ROWCOUNT are both read in one SELECT right after the statement, since
            // the next statement resets them.
            if (NeedsErrorAndRowCount(procedure))
                writer.WriteLine("SELECT @error = @@ERROR, @rowcount = @@ROWCOUNT");

            // ClearCount is not a NeedsErrorAndRowCount type, so at most one of these two captures
            // follows a DELETE.
            if (procedure.ProcedureType == ProcedureType.ClearCount)
                writer.WriteLine("SELECT @deletedcount = @@ROWCOUNT");
        }

        /// <summary>
        /// Returns the method's countExpression attribute passed through ConvertUtilities.Nullify,
        /// or null when the procedure has no method; null makes ProduceCountStatement count *.
        /// </summary>
        private string GetCountExpression(Procedure procedure)
        {
            if (procedure.Method == null)
                return null;

            string countExpression = procedure.Method.GetAttributeValue<string>("countExpression", SqlServerNamespace, null);
            return ConvertUtilities.Nullify(countExpression, true);
        }

        /// <summary>
        /// Writes SELECT COUNT(...) over exactly one table, which must be the only table or an
        /// internal exception is thrown. A custom count expression is wrapped as an SQL snippet
        /// whose parent is the count statement, then rendered like any other expression.
        /// </summary>
        private void ProduceCountStatement(IndentedTextWriter writer, ProcedureCountStatement count, Procedure procedure, bool produceSearchExpression)
        {
            if (count.Tables.Count != 1)
                throw new CodeFluentInternalException("Procedure=" + procedure.Name);

            string countExpression = GetCountExpression(procedure);
            writer.Write("SELECT COUNT(");
            if (countExpression == null)
                writer.Write("*");
            else
            {
                ProcedureExpressionStatement snippetExpression = ProcedureExpressionStatement.CreateSnippet(count, countExpression, true, BodyLanguage.Sql.ToString());
                this.ProduceExpressionStatement(writer, snippetExpression, procedure, produceSearchExpression);
            }
            writer.Write(") FROM ");

            SqlServerProducer.WriteOwnerPrefix(writer, ((Table)count.Tables[0]));
            writer.Write('[');
            writer.Write(((Table)count.Tables[0]).Name);
            writer.Write(']');
            string tableHint = GetTableHint(procedure, (Table)count.Tables[0]);
            if (tableHint != null)
            {
                writer.Write(" WITH (");
                writer.Write(tableHint);
                writer.Write(')');
            }

            // Joins, table-valued joins and the WHERE clause follow the same order as in
            // ProduceDeleteStatement.
            ProduceJoinsStatements(writer, count.Joins, (Table)count.Tables[0], procedure, produceSearchExpression);
            if (this._sqlServerProducer.SupportsTableTypes)
            {
                string joins = GetTableValuedParametersJoins(procedure, this._sqlServerProducer.MustUseLegacyStringArrayMode);
                if (joins != null)
                {
                    writer.Write(" ");
                    writer.Write(joins);
                }
            }

            if (count.Where != null)
            {
                writer.WriteLine();
                writer.Indent++;
                writer.Write("WHERE ");
                writer.Indent--;
                this.ProduceStatement(writer, count.Where, procedure, produceSearchExpression);
            }
            writer.WriteLine();
        }

        /// <summary>
        /// String form of ProduceOperation, used where the operator is needed inside a built
        /// string, such as the search conditions.
        /// </summary>
        public static string ProduceOperation(ProcedureOperationType operation)
        {
            using (StringWriter writer = new StringWriter())
            {
                ProduceOperation(writer, operation);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Maps an operation to its T-SQL token. Set and Equals both give "=", Substract and Negate
        /// both give "-". Operations not listed, such as In, Contains, FreeText or Case, throw;
        /// ProduceExpressionStatement handles those before it reaches this method.
        /// </summary>
        public static void ProduceOperation(TextWriter writer, ProcedureOperationType operation)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            switch (operation)
            {
                case ProcedureOperationType.Add:
                    writer.Write("+");
                    break;
                case ProcedureOperationType.And:
                    writer.Write("AND");
                    break;
                case ProcedureOperationType.BitwiseAnd:
                    writer.Write("&");
                    break;
                case ProcedureOperationType.BitwiseOr:
                    writer.Write("|");
                    break;
                case ProcedureOperationType.Divide:
                    writer.Write("/");
                    break;
                case ProcedureOperationType.Equals:
                    writer.Write("=");
                    break;
                case ProcedureOperationType.Is:
                    writer.Write("IS");
                    break;
                case ProcedureOperationType.IsNot:
                    writer.Write("IS NOT");
                    break;
                case ProcedureOperationType.Like:
                    writer.Write("LIKE");
                    break;
                case ProcedureOperationType.Or:
                    writer.Write("OR");
                    break;
                case ProcedureOperationType.Set:
                    writer.Write("=");
                    break;
                case ProcedureOperationType.IsGreaterThan:
                    writer.Write(">");
                    break;
                case ProcedureOperationType.IsGreaterThanOrEqualTo:
                    writer.Write(">=");
                    break;
                case ProcedureOperationType.IsLesserThan:
                    writer.Write("<");
                    break;
                case ProcedureOperationType.IsLesserThanOrEqualTo:
                    writer.Write("<=");
                    break;
                case ProcedureOperationType.Multiply:
                    writer.Write("*");
                    break;
                case ProcedureOperationType.Substract:
                    writer.Write("-");
                    break;
                case ProcedureOperationType.Not:
                    writer.Write("NOT");
                    break;
                case ProcedureOperationType.NotEquals:
                    writer.Write("!=");
                    break;
                case ProcedureOperationType.Negate:
                    writer.Write("-");
                    break;
                case ProcedureOperationType.Sum:
                    writer.Write("SUM");
                    break;
                case ProcedureOperationType.Max:
                    writer.Write("MAX");
                    break;
                case ProcedureOperationType.Min:
                    writer.Write("MIN");
                    break;
                case ProcedureOperationType.Count:
                    writer.Write("COUNT");
                    break;
                case ProcedureOperationType.Average:
                    writer.Write("AVG");
                    break;
                default:
                    throw new GalreToSqlServerProducerException(SR.GetString("unhandledProcedureOperation", operation));
            }
        }

        /// <summary>
        /// String form of ProduceColumnName with brackets, used for the search conditions built in
        /// ProduceSearchStatement.
        /// </summary>
        private static string ProduceColumnName(TableRefColumn column)
        {
            using (StringWriter writer = new StringWriter())
            using (IndentedTextWriter tw = new IndentedTextWriter(writer))
            {
                ProduceColumnName(tw, column);
                return writer.ToString();
            }
        }

        public static void ProduceColumnName(TextWriter writer, TableRefColumn refColumn)
        {
            ProduceColumnName(writer, refColumn, true);
        }

        /// <summary>
        /// Works out table name and owner prefix for a column. A second or later reference to the
        /// same table, TableRef.Index &gt; 0, is named table$index with no owner prefix. Example:
        /// Customer with index 2 gives [Customer$2].[Name].
        /// </summary>
        public static void ProduceColumnName(TextWriter writer, TableRefColumn refColumn, bool useBrackets)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (refColumn == null)
                throw new ArgumentNullException("refColumn");


            string tableName = null;
            string ownerPrefix = null;

            if (refColumn.Column.Table != null)
                tableName = refColumn.Column.Table.Name;

            if (refColumn.TableRef != null && refColumn.TableRef.Index > 0)
            {
                tableName = refColumn.TableRef.Table.Name + "$" + refColumn.TableRef.Index;
                ownerPrefix = null;
            }
            else if (refColumn.Column.Table != null)
                ownerPrefix = SqlServerProducer.GetOwnerPrefix(refColumn.Column.Table);

            string columnName = refColumn.Column.Name;

            ProduceColumnName(writer, columnName, tableName, ownerPrefix, useBrackets);
        }

        /// <summary>
        /// String form of the name writer below; a null tableName gives just the bracketed column
        /// name.
        /// </summary>
        public static string ProduceColumnName(string columnName, string tableName, string ownerPrefix)
        {
            if (columnName == null)
                throw new ArgumentNullException("columnName");

            using (StringWriter writer = new StringWriter())
            using (IndentedTextWriter tw = new IndentedTextWriter(writer))
            {
                ProduceColumnName(tw, columnName, tableName, ownerPrefix);
                return writer.ToString();
            }
        }

        public static void ProduceColumnName(TextWriter writer, string columnName, string tableName, string ownerPrefix)
        {
            ProduceColumnName(writer, columnName, tableName, ownerPrefix, true);
        }

        /// <summary>
        /// Writes the owner prefix as it stands, then [table]., then [column]. The owner prefix is
        /// written only together with a table name. useBrackets false is used for snippet order
        /// columns, whose text must stay unquoted.
        /// </summary>
        public static void ProduceColumnName(TextWriter writer, string columnName, string tableName, string ownerPrefix, bool useBrackets)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            if (columnName == null)
                throw new ArgumentNullException("columnName");

            if (tableName != null)
            {
                if (ownerPrefix != null)
                    writer.Write(ownerPrefix);

                if (useBrackets)
                    writer.Write('[');

                writer.Write(tableName);
                if (useBrackets)
                    writer.Write(']');
                writer.Write('.');
            }

            if (useBrackets)
                writer.Write('[');
            writer.Write(columnName);
            if (useBrackets)
                writer.Write(']');
        }

        /// <summary>
        /// Renders an expression into a string, for places such as search conditions and join
        /// conditions that need it as text.
        /// </summary>
        private string ProduceExpressionStatement(ProcedureExpressionStatement expression, Procedure procedure, bool produceSearchExpression)
        {
            using (StringWriter writer = new StringWriter())
            using (IndentedTextWriter tw = new IndentedTextWriter(writer))
            {
                this.ProduceExpressionStatement(tw, expression, procedure, produceSearchExpression);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Writes "left IN (a, b, ...)" with the children separated by commas; the left side is
        /// left out when it is null.
        /// </summary>
        private void ProduceInStatement(IndentedTextWriter writer, ProcedureInStatement expression, Procedure procedure, bool produceSearchExpression)
        {
            if (expression.LeftExpression != null)
                this.ProduceExpressionStatement(writer, expression.LeftExpression, procedure, produceSearchExpression);

            writer.Write(" IN (");
            int i = 0;
            foreach (ProcedureExpressionStatement child in expression.Expressions)
            {
                if (i > 0)
                    writer.Write(", ");
                i++;
                this.ProduceExpressionStatement(writer, child, procedure, produceSearchExpression);
            }
            writer.Write(')');
        }

        /// <summary>
        /// Writes a literal snippet according to the producer's conversion mode. Literal writes the
        /// raw value; Localized formats it with the production culture; otherwise a parenthesised
        /// sub-expression is kept, and a snippet that is one side of a binary expression takes the
        /// SQL type of the other side's parameter or column and is converted to it. Loose falls
        /// back to the text on any conversion error, while other modes convert through ChangeType.
        /// </summary>
        internal static void WriteSnippetExpression(SqlServerProducer producer, IndentedTextWriter writer, ProcedureExpressionStatement snippet)
        {
            if (producer.SnippetConversionMode == SnippetConversionMode.Literal)
            {
                // no change at all
                writer.Write(snippet.Literal);
                return;
            }

            // The literal is formatted once with the production culture, and the later steps work
            // on that text.
            string expression = string.Format(producer.ProcedureProductionCulture, "{0}", snippet.Literal);

            if (producer.SnippetConversionMode == SnippetConversionMode.Localized)
            {
                // user wants to keep language-dependant values
                writer.Write(expression);
                return;
            }

            // check if it's a sub-expression
            if (expression.Length > 2 && expression.StartsWith("(") && expression.EndsWith(")"))
            {
                // user wants to keep sub-expressions
                writer.Write(expression);
                return;
            }

            // first, find parent expression links
            ProcedureExpressionStatement parent = snippet.Parent as ProcedureExpressionStatement;

            // parent expression exists?
            if (parent != null)
            {
                // find other link
                ProcedureExpressionStatement other =
                    parent.LeftExpression == snippet ? parent.RightExpression : parent.LeftExpression;

                // other link exists as well?
                if (other != null)
                {
                    string dataType = null;

                    // 'other' is that a parameter link?
                    if (other.Parameter != null)
                    {
                        // get data type for parameter
                        dataType = producer.GetSqlDataType(other.Parameter);
                    }
                    else if (other.RefColumn != null)
                    {
                        // get data type for column
                        dataType = producer.GetSqlDataType(other.RefColumn.Column);
                    }

                    // data type given from other linked expression?
                    if (dataType != null)
                    {
                        // Example in Loose mode: snippet "true" against a bit column gives "1",
                        // while snippet "1" makes Convert.ToBoolean throw, so the text "1" is
                        // written as it stands.
                        if (producer.SnippetConversionMode == SnippetConversionMode.Loose)
                        {
                            writer.Write(SafeGetSnippetValue(dataType, expression));
                        }
                        else
                        {
                            writer.Write(producer.ChangeType(dataType, expression));
                        }

                        return;
                    }
                }
            }

            // no connexions - simply output literal as snippet
            writer.Write(expression);
        }

        /// <summary>
        /// Catches any exception from the conversion and returns the unconverted text, so Loose
        /// mode never stops production on a bad literal.
        /// </summary>
        private static object SafeGetSnippetValue(string dataType, string literal)
        {
            // no exception mode activated

            try
            {
                return GetSnippetValue(dataType, literal);
            }
            catch
            {
                // too bad: return just literal
                return literal;
            }
        }

        /// <summary>
        /// Converts a snippet literal by SQL type name. Text, character and xml types return the
        /// text as it stands, without quotes. Date and time types produce quoted, language-neutral
        /// literals, and numeric types return boxed numbers that the writer prints. Unknown type
        /// names return the text unchanged.
        /// </summary>
        private static object GetSnippetValue(string dataType, string literal)
        {
            // cast value...
            switch (dataType)
            {
                case "xml":
                case "ntext":
                case "text":

                case "char":
                case "varchar":

                case "nchar":
                case "nvarchar":
                    return literal;

                case "date":
                    {
                        StringBuilder builder = new StringBuilder();
                        // Convert.ToDateTime reads the text with the current culture, so the same
                        // snippet can parse differently on machines with other regional settings.
                        DateTime date = Convert.ToDateTime(literal);
                        builder.Append('\'');
                        builder.Append(date.Year.ToString("D4"));
                        // Example: 2020-03-05 gives '20200305', the YYYYMMDD form SQL Server reads
                        // the same in every session language.
                        builder.Append(date.Month.ToString("D2"));
                        builder.Append(date.Day.ToString("D2"));
                        builder.Append('\'');

                        return builder.ToString();
                    }

                case "time":
                    {
                        StringBuilder builder = new StringBuilder();
                        DateTime date = Convert.ToDateTime(literal);
                        builder.Append('\'');
                        builder.Append(date.Hour.ToString("D2"));
                        builder.Append(':');
                        builder.Append(date.Minute.ToString("D2"));
                        builder.Append(':');
                        builder.Append(date.Second.ToString("D2"));
                        builder.Append('.');
                        // Example: 14:03:07.5 gives '14:03:07.500', with hours, minutes and
                        // seconds padded to two digits and milliseconds to three.
                        builder.Append(date.Millisecond.ToString("D3"));
                        builder.Append('\'');

                        return builder.ToString();
                    }

                // Date, time and offset are all kept, in the ISO 8601 form that SQL Server reads
                // the same whatever the session language. A literal without an offset is read as
                // UTC, as SQL Server does. Example: 2020-03-05 14:03:07.5 +02:00 gives
                // '2020-03-05T14:03:07.5000000+02:00'.
                case "datetimeoffset":
                    return "'" + DateTimeOffset.Parse(literal, null, DateTimeStyles.AssumeUniversal).ToString("yyyy-MM-ddTHH:mm:ss.fffffffzzz", CultureInfo.InvariantCulture) + "'";

                case "datetime":
                case "datetime2":
                case "smalldatetime":
                    {
                        StringBuilder builder = new StringBuilder();
                        DateTime date = Convert.ToDateTime(literal);
                        if (dataType == "datetime")
                        {
                            // Only datetime is clamped, to the SqlDateTime range from 1753-01-01
                            // to 9999-12-31; datetime2 and smalldatetime values pass through
                            // unchanged.
                            if (date < System.Data.SqlTypes.SqlDateTime.MinValue.Value)
                                date = System.Data.SqlTypes.SqlDateTime.MinValue.Value;

                            if (date > System.Data.SqlTypes.SqlDateTime.MaxValue.Value)
                                date = System.Data.SqlTypes.SqlDateTime.MaxValue.Value;
                        }

                        // the accepted output format is 'YYYYMMDD hh:mm:ss.mss' no matter
                        // the language for SQL Server to read it properly in ALL cases

                        builder.Append('\'');
                        builder.Append(date.Year.ToString("D4"));
                        builder.Append(date.Month.ToString("D2"));
                        builder.Append(date.Day.ToString("D2"));
                        builder.Append(' ');
                        builder.Append(date.Hour.ToString("D2"));
                        builder.Append(':');
                        builder.Append(date.Minute.ToString("D2"));
                        builder.Append(':');
                        builder.Append(date.Second.ToString("D2"));
                        builder.Append('.');
                        builder.Append(date.Millisecond.ToString("D3"));
                        builder.Append('\'');

                        return builder.ToString();
                    }

                case "float":
                case "real":
                    return Convert.ToSingle(literal, CultureInfo.InvariantCulture);

                case "money":
                case "smallmoney":

                case "numeric":
                case "decimal":
                    return Convert.ToDecimal(literal, CultureInfo.InvariantCulture);

                case "bigint":
                    return Convert.ToDecimal(literal, CultureInfo.InvariantCulture);

                case "int":
                    return Convert.ToInt32(literal, CultureInfo.InvariantCulture);

                case "smallint":
                    return Convert.ToInt16(literal, CultureInfo.InvariantCulture);

                case "tinyint":
                    return Convert.ToSByte(literal, CultureInfo.InvariantCulture);

                case "bit":
                    {
                        // standard processing
                        bool bval = Convert.ToBoolean(literal, CultureInfo.InvariantCulture);
                        // Convert.ToBoolean accepts only true or false text in any case; the
                        // result is written as 1 or 0.
                        return bval ? "1" : "0";
                    }

                case "uniqueidentifier":
                    // The text is parsed as a Guid and written back in the standard hyphenated
                    // form between quotes; text that is not a Guid throws, which Loose mode turns
                    // into the raw text.
                    return "'" + new Guid(literal) + "'";

                default:
                    return literal;
            }
        }

        /// <summary>
        /// Table-valued wrapping is on by default exactly when the producer supports table types.
        /// </summary>
        private void ProduceExpressionStatement(IndentedTextWriter writer, ProcedureExpressionStatement expression, Procedure procedure, bool produceSearchExpression)
        {
            ProduceExpressionStatement(writer, expression, procedure, produceSearchExpression, this._sqlServerProducer.SupportsTableTypes);
        }

        /// <summary>
        /// Renders one expression. The order of the checks matters: search placeholder, IS NULL on
        /// a table-valued parameter, "_tvp" wrapping, IN, CASE, parameter, column, snippet,
        /// function, unary operations, literals, full-text predicates, and finally the generic
        /// binary form.
        /// </summary>
        private void ProduceExpressionStatement(IndentedTextWriter writer, ProcedureExpressionStatement expression, Procedure procedure, bool produceSearchExpression, bool produceTvpParameter)
        {
            if (expression.IsSearchExpression)
            {
                if (produceSearchExpression)
                {
                    // In search mode this expression becomes the neutral "(1 = 1)"; the real
                    // condition is appended at run time by the IF blocks of
                    // ProduceSearchStatement.
                    writer.Write("(1 = 1)");
                    return;
                }
            }

            // A table variable cannot be tested for NULL, so "@Ids IS NULL" is written as
            // "(@_c_Ids = 0)", an empty table counting as null.
            Parameter nullTableValuedCheckParameter = GetTableValuedCheckNullParameter(expression);
            if (nullTableValuedCheckParameter != null)
            {
                writer.Write("(");
                writer.Write(GetTableValuedCountParameterName(nullTableValuedCheckParameter));
                writer.Write(" = 0)");
                return;
            }

            if (produceTvpParameter)
            {
                object p;
                if (expression.Data.TryGetValue("_tvp", out p))
                {
                    Parameter tvpParameter = (Parameter)p;
                    ProcedureExpressionStatement tvpParent = expression.Parent as ProcedureExpressionStatement;

                    // does the parent use IN?
                    if (tvpParent != null && tvpParent.Operation == ProcedureOperationType.In)
                    {
                        // (expression)
                        writer.Write('(');
                        // Under an IN the tagged expression is only parenthesised; the recursive
                        // call passes false so the same expression is not wrapped a second time.
                        ProduceExpressionStatement(writer, expression, procedure, produceSearchExpression, false);
                        writer.Write(')');

                    }
                    else
                    {
                        // ((@_c_param = 0) OR (expression))
                        writer.Write("((");
                        writer.Write(GetTableValuedCountParameterName(tvpParameter));
                        writer.Write(" = 0) OR (");
                        ProduceExpressionStatement(writer, expression, procedure, produceSearchExpression, false);
                        writer.Write("))");
                    }
                    return;
                }
            }

            ProcedureInStatement inExpression = expression as ProcedureInStatement;
            if (inExpression != null)
            {
                this.ProduceInStatement(writer, inExpression, procedure, produceSearchExpression);
                return;
            }

            ProcedureSetStatement setStatement = expression as ProcedureSetStatement;

            // A CASE set writes "target = CASE WHEN cond THEN value ... ELSE value END". Each If
            // child needs both a condition and a true branch or an internal exception is thrown;
            // any other child is written as the ELSE value.
            if (setStatement != null && setStatement.Operation == ProcedureOperationType.Case)
            {
                // first statement: expression
                this.ProduceExpressionStatement(writer, setStatement.LeftExpression, procedure, produceSearchExpression);

                // the equal sign   
                writer.Write(" = CASE");

                foreach (ProcedureStatement caseStatement in setStatement.Case)
                {
                    ProcedureIfStatement caseCondition = caseStatement as ProcedureIfStatement;
                    if (caseCondition != null)
                    {
                        if (caseCondition.ConditionStatement == null)
                            throw new CodeFluentInternalException();
                        if (caseCondition.TrueStatement == null)
                            throw new CodeFluentInternalException();
                        // when '...' then '...'
                        writer.Write(" WHEN ");
                        this.ProduceStatement(writer, caseCondition.ConditionStatement, procedure, produceSearchExpression);
                        writer.Write(" THEN ");
                        this.ProduceStatement(writer, caseCondition.TrueStatement, procedure, produceSearchExpression);
                    }
                    else
                    {
                        // else statement
                        writer.Write(" ELSE ");
                        this.ProduceStatement(writer, caseStatement, procedure, produceSearchExpression);
                    }
                }

                // it's done, let's close the CASE block
                writer.Write(" END");

                // end case statement processed
                return;
            }

            if (expression.Parameter != null)
            {
                if (expression.Parameter.IsBlobKey)
                {
                    // A blob key in an expression always stands for the fixed @Pointer declared by
                    // ProduceParameter, not for the parameter's own name.
                    writer.Write('@');
                    writer.Write(ConvertUtilities.GetValidIdentifier("Pointer"));
                    return;
                }

                if (expression.Parameter.IsArray)
                {
                    // Table-valued form when the parameter is an array by Helpers.IsArray and is
                    // either not implicit or table types are supported. Under an IN it becomes a
                    // sub-select of the table variable; when its alias join exists it becomes
                    // alias.column; otherwise plain @name.
                    bool implicitParameter = IsImplicitTableValuedParameters(this._sqlServerProducer, expression.Parameter);
                    // les méthodes utilisent une chaîne, par contre les procédures utilise le standard tablevalued
                    if (Helpers.IsArray(SqlServerNamespace, expression.Parameter, this._sqlServerProducer.MustUseLegacyStringArrayMode) && (!implicitParameter || this._sqlServerProducer.SupportsTableTypes))
                    {
                        if (IsTableValuedValidExpressionInBody(expression.Parent))
                        {
                            writer.Write("(SELECT * FROM @" + ConvertUtilities.GetValidIdentifier(expression.Parameter.Name) + ")");
                        }
                        else if (IsTableValuedParameterAliasInUse(procedure, this._sqlServerProducer.MustUseLegacyStringArrayMode, expression.Parameter))
                        {
                            string valueColumn = "Item";
                            if (expression.RightExpression != null)
                                valueColumn = expression.RightExpression.Literal as string;

                            writer.Write(GetTableValuedParameterAlias(expression.Parameter) + "." + valueColumn);
                        }
                        else
                            writer.Write('@' + ConvertUtilities.GetValidIdentifier(expression.Parameter.Name));
                    }
                    else
                    {
                        // Arrays passed as one delimited string: string types read the split
                        // function's [Item] column through a sub-select, and other types fall back
                        // to the plain @name.
                        string arrayParameterFunctionName = GetArrayParameterFunctionName(expression.Parameter.DbType);
                        if (arrayParameterFunctionName != null)
                        {
                            // When the target version includes the Sql2000 flag the split function
                            // is called with the string only; otherwise the producer's separator
                            // is passed as a second argument.
                            if ((this._sqlServerProducer.TargetVersion & TargetVersion.Sql2000) == TargetVersion.Sql2000)
                                writer.Write("(SELECT [Item] FROM [dbo]." + arrayParameterFunctionName + "(@" + ConvertUtilities.GetValidIdentifier(expression.Parameter.Name) + "))");
                            else
                                writer.Write("(SELECT [Item] FROM [dbo]." + arrayParameterFunctionName + "(@" + ConvertUtilities.GetValidIdentifier(expression.Parameter.Name) + ", " + this._sqlServerProducer.SplitStringSeparator + "))");
                        }
                        else
                            writer.Write('@' + ConvertUtilities.GetValidIdentifier(expression.Parameter.Name));
                    }
                }
                else
                    writer.Write('@' + ConvertUtilities.GetValidIdentifier(expression.Parameter.Name));
                return;
            }

            if (expression.RefColumn != null)
            {
                ProduceColumnName(writer, expression.RefColumn);
                return;
            }

            if (expression.Function == ProcedureFunctionType.Snippet)
            {
                WriteSnippetExpression(this._sqlServerProducer, writer, expression);
                return;
            }

            // Any defined function other than Snippet is written by the producer, for example the
            // NULL function used in IS NULL tests.
            if (expression.Function != ProcedureFunctionType.Undefined)
            {
                this._sqlServerProducer.ProduceFunction(writer, expression.Function);
                return;
            }
            // These operations take one operand and are written as a call, for example NOT(x),
            // -(x) or COUNT(x).
            if (expression.Operation == ProcedureOperationType.Not || expression.Operation == ProcedureOperationType.Negate || expression.Operation == ProcedureOperationType.Average || expression.Operation == ProcedureOperationType.Min ||
                expression.Operation == ProcedureOperationType.Max || expression.Operation == ProcedureOperationType.Count || expression.Operation == ProcedureOperationType.Sum)
            {
                ProduceOperation(writer, expression.Operation);
                writer.Write('(');
                this.ProduceExpressionStatement(writer, expression.LeftExpression, procedure, produceSearchExpression);
                writer.Write(')');
                return;
            }

            if (expression.IsLiteral)
            {
                // Literals are written by runtime type. Example: the string O'Brien gives
                // 'O''Brien' and true gives 1. DateTime uses ToString, so its text follows the
                // current culture.
                switch (Type.GetTypeCode(expression.Literal.GetType()))
                {
                    case TypeCode.Boolean:
                        writer.Write(((bool)expression.Literal) ? "1" : "0");
                        return;
                    case TypeCode.Char:
                    case TypeCode.DateTime:
                    case TypeCode.String:
                        writer.Write("'" + expression.Literal.ToString().Replace("'", "''") + "'");
                        return;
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
                            // hexa binary data: let's process blob format
                            writer.Write("0x");

                            // get binary array
                            byte[] blob = (byte[])expression.Literal;

                            // retrieve blob chunk snippet behavior?
                            if (procedure.ProcedureType == ProcedureType.BlobKey && !this._sqlServerProducer.MustUseLegacyBlobChunkMode)
                                blob = new byte[0];

                            // Example: the bytes 0x0A and 0xFF are written after the 0x prefix by
                            // ConvertUtilities.ToHexa.
                            writer.Write(ConvertUtilities.ToHexa(blob));
                            return;
                        }
                        writer.Write(expression.Literal);
                        return;
                    default:
                        writer.Write(expression.Literal);
                        return;
                }
            }

            // Full-text predicate CONTAINS(column, search) followed by a line break; FREETEXT
            // below has the same shape.
            if (expression.Operation == ProcedureOperationType.Contains)
            {
                writer.Write("CONTAINS(");
                this.ProduceExpressionStatement(writer, expression.LeftExpression, procedure, produceSearchExpression);
                writer.Write(',');
                this.ProduceExpressionStatement(writer, expression.RightExpression, procedure, produceSearchExpression);
                writer.WriteLine(')');
                return;
            }

            if (expression.Operation == ProcedureOperationType.FreeText)
            {
                writer.Write("FREETEXT(");
                this.ProduceExpressionStatement(writer, expression.LeftExpression, procedure, produceSearchExpression);
                writer.Write(',');
                this.ProduceExpressionStatement(writer, expression.RightExpression, procedure, produceSearchExpression);
                writer.WriteLine(')');
                return;
            }

            // Binary expressions are parenthesised so nesting keeps its meaning, except Set, whose
            // "a = b" is an assignment in SET and select lists. Example: an And of two equalities
            // gives "((a = b) AND (c = d))".
            if (expression.RightExpression != null && expression.Operation != ProcedureOperationType.Set)
                writer.Write('(');

            this.ProduceStatement(writer, expression.LeftExpression, procedure, produceSearchExpression);
            if (expression.RightExpression != null)
            {
                writer.Write(" ");
                ProcedureProducer.ProduceOperation(writer, expression.Operation);
            }

            if (expression.RightExpression != null)
            {
                writer.Write(" ");

                // In legacy blob mode assigning a blob key from a column wraps the column in
                // TEXTPTR(...), so @Pointer receives the text pointer that UPDATETEXT needs.
                if (expression.LeftExpression.Parameter != null && expression.LeftExpression.Parameter.IsBlobKey && expression.Operation == ProcedureOperationType.Set && this._sqlServerProducer.MustUseLegacyBlobChunkMode)
                    writer.Write("TEXTPTR(");

                this.ProduceStatement(writer, expression.RightExpression, procedure, produceSearchExpression);

                if (expression.LeftExpression.Parameter != null && expression.LeftExpression.Parameter.IsBlobKey && expression.Operation == ProcedureOperationType.Set && this._sqlServerProducer.MustUseLegacyBlobChunkMode)
                    writer.Write(')');

                if (expression.Operation != ProcedureOperationType.Set)
                    writer.Write(')');
            }
            // A set statement with an alias gets "AS alias" after its value, as used in select
            // lists.
            if (setStatement != null)
            {
                if (setStatement.As != null)
                {
                    writer.Write(" AS ");
                    this.ProduceExpressionStatement(writer, setStatement.As, procedure, produceSearchExpression);
                }
            }
        }

        private void ProduceIfStatement(IndentedTextWriter writer, ProcedureIfStatement ifStatement, Procedure procedure, bool produceSearchExpression)
        {
            writer.Write("IF");
            this.ProduceStatement(writer, ifStatement.ConditionStatement, procedure, produceSearchExpression);
            writer.WriteLine();
            writer.WriteLine("BEGIN");
            writer.Indent++;
            this.ProduceStatement(writer, ifStatement.TrueStatement, procedure, produceSearchExpression);
            writer.Indent--;
            writer.WriteLine("END");
            if (ifStatement.FalseStatement != null)
            {
                // An empty block as the false branch writes no ELSE at all. A non-block false
                // statement is written in an ELSE BEGIN ... END block, as the true branch is.
                ProcedureBlockStatement blockStatement = ifStatement.FalseStatement as ProcedureBlockStatement;
                if (blockStatement != null)
                {
                    if (blockStatement.Statements.Count > 0)
                    {
                        writer.WriteLine("ELSE");
                        writer.WriteLine("BEGIN");
                        writer.Indent++;
                        this.ProduceStatement(writer, ifStatement.FalseStatement, procedure, produceSearchExpression);
                        writer.Indent--;
                        writer.WriteLine("END");
                    }
                }
                else
                {
                    writer.WriteLine("ELSE");
                    writer.WriteLine("BEGIN");
                    writer.Indent++;
                    this.ProduceStatement(writer, ifStatement.FalseStatement, procedure, produceSearchExpression);
                    writer.Indent--;
                    writer.WriteLine("END");
                }
            }
        }

        /// <summary>
        /// Writes INSERT INTO the table. With no set statements it writes DEFAULT VALUES; otherwise
        /// the column list from the left sides and the VALUES list from the right sides, walked in
        /// the same order so they line up.
        /// </summary>
        private void ProduceInsertStatement(IndentedTextWriter writer, ProcedureInsertStatement insert, Procedure procedure, bool produceSearchExpression)
        {
            writer.Write("INSERT INTO ");
            SqlServerProducer.WriteOwnerPrefix(writer, insert.Table);
            writer.Write('[');
            writer.Write(insert.Table.Name);
            writer.Write(']');
            if (insert.Set.Count == 0)
            {
                writer.WriteLine(" DEFAULT VALUES");
            }
            else
            {
                writer.WriteLine(" (");
                int i = 0;
                foreach (ProcedureSetStatement child in insert.Set)
                {
                    if (i > 0)
                        writer.WriteLine(',');
                    i++;
                    writer.Indent++;
                    this.ProduceStatement(writer, child.LeftExpression, procedure, produceSearchExpression);
                    writer.Indent--;
                }
                writer.WriteLine(')');
                writer.WriteLine("VALUES (");
                i = 0;
                foreach (ProcedureSetStatement child in insert.Set)
                {
                    if (i > 0)
                        writer.WriteLine(',');
                    i++;
                    writer.Indent++;
                    this.ProduceStatement(writer, child.RightExpression, procedure, produceSearchExpression);
                    writer.Indent--;
                }
                writer.WriteLine(')');
            }

            if (NeedsErrorAndRowCount(procedure))
                writer.WriteLine("SELECT @error = @@ERROR, @rowcount = @@ROWCOUNT");
        }

        /// <summary>
        /// Writes the RAISERROR for concurrency failures followed by RETURN, so the procedure stops
        /// once the error is raised. Other raise types are written as a comment with their display
        /// name.
        /// </summary>
        private void ProduceRaiseStatement(IndentedTextWriter writer, ProcedureRaiseStatement raise, Procedure procedure, bool produceSearchExpression)
        {
            // la gestion de la concurrence se fait avec un RAISERROR
            // dont la message est en string nommé CodeFluentConcurrencyError
            // le numéro du message est le même que charge la classe ConcurrencyControl
            switch (raise.Raise)
            {
                case ProcedureRaiseType.ConcurrencyError:
                    writer.Write("RAISERROR (");

                    // On Azure, or when runtime messages are not added, the error uses an inline
                    // message text with %s filled by the procedure name; otherwise it uses the
                    // project's registered message number, which must then exist on the server.
                    if ((this._sqlServerProducer.TargetVersion & TargetVersion.SqlAzure) == TargetVersion.SqlAzure || !_sqlServerProducer.AddRuntimeMessages)
                        writer.Write("'" + GalreToConcurrencyException.ConcurrencyErrorMessage + " %s'");
                    else
                        writer.Write(Project.PersistenceConcurrencyErrorNumber);

                    // Severity 16 and state 1, with the procedure name as the argument after them.
                    writer.Write(", 16, 1, '");

                    writer.Write(SqlServerProducer.GetName(procedure));
                    writer.WriteLine("')");
                    writer.WriteLine("RETURN");
                    return;
            }

            writer.WriteLine("/* unhandled procedure raise type '" + raise.Raise + "'. display name follows:");
            writer.WriteLine(raise.GetDisplayName(writer.Indent));
            writer.WriteLine("*/");
        }

        /// <summary>
        /// Writes one join on a new, further indented line: the join type, the referenced table
        /// with its alias when it is a repeated reference, ON and the condition, then any nested
        /// joins one level deeper. Join types not listed give FULL OUTER.
        /// </summary>
        private void ProduceJoinStatement(IndentedTextWriter writer, ProcedureJoinStatement join, Procedure procedure, bool produceSearchExpression)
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
                default:
                    writer.Write("FULL OUTER");
                    break;
            }
            writer.Write(" JOIN ");
            SqlServerProducer.WriteOwnerPrefix(writer, join.ReferencedTable);
            writer.Write('[');
            writer.Write(join.ReferencedTable.Name);
            writer.Write(']');
            if (join.TableRef != null && join.TableRef.Index > 0)
            {
                writer.Write(' ');
                writer.Write(join.TableRef.TableFullName);
            }
            writer.Write(" ON ");
            // The condition's parent must be this join, or an internal exception naming the
            // procedure is thrown, so a wrongly built tree stops production.
            if (join != join.Condition.Parent)
                throw new CodeFluentInternalException("Procedure=" + procedure.Name);
            this.ProduceStatement(writer, join.Condition, procedure, produceSearchExpression);

            if (join.Joins.Count > 0)
            {
                writer.Indent++;
                foreach (ProcedureStatement statement in join.Joins)
                {
                    ProcedureJoinStatement jstatement = (ProcedureJoinStatement)statement;
                    this.ProduceJoinStatement(writer, jstatement, procedure, produceSearchExpression);
                }
                writer.Indent--;
            }
            writer.Indent--;
        }

        /// <summary>
        /// Writes the select list separated by commas, or "*" when there are no set statements; a
        /// trailing space separates it from FROM.
        /// </summary>
        private void ProduceSets(IndentedTextWriter writer, ProcedureSelectStatement select, Procedure procedure, bool produceSearchExpression)
        {
            if (select.Set.Count > 0)
            {
                int i = 0;
                foreach (ProcedureSetStatement set in select.Set)
                {
                    if (i > 0)
                        writer.Write(", ");
                    i++;
                    this.ProduceStatement(writer, set, procedure, produceSearchExpression);
                }
                writer.Write(" ");
            }
            else
                writer.Write("* ");
        }

        /// <summary>
        /// The search operation defaults to AND when the procedure has no method or the method has
        /// no searchOperation attribute.
        /// </summary>
        public static string GetSearchOperation(Procedure procedure)
        {
            if (procedure == null)
                throw new ArgumentNullException("procedure");

            if (procedure.Method == null)
                return "AND";

            return XmlUtilities.GetAttribute(procedure.Method.Element, "searchOperation", SqlServerNamespace, "AND");
        }

        /// <summary>
        /// Returns the tableHint attribute in the SQL Server namespace, or null when the element
        /// has none.
        /// </summary>
        public static string GetTableHint(XmlElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            string tableHint = XmlUtilities.GetAttribute(element, "tableHint", SqlServerNamespace, (string)null);
            if (tableHint != null)
                return tableHint;

            return null;
        }

        /// <summary>
        /// Same as GetTableHint for the deleteTableHint attribute.
        /// </summary>
        public static string GetDeleteTableHint(XmlElement element)
        {
            if (element == null)
                throw new ArgumentNullException("element");

            return XmlUtilities.GetAttribute(element, "deleteTableHint", SqlServerNamespace, (string)null);
        }

        /// <summary>
        /// A table of an entity takes only its entity element's hint, even when that is null. A
        /// relation table takes the first non-empty hint among its relation's elements.
        /// </summary>
        public static string GetTableHint(Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            if (table.Entity != null)
                return GetTableHint(table.Entity.Element);

            if (table.Relation != null && table.Relation.Elements != null)
            {
                foreach (XmlElement element in table.Relation.Elements)
                {
                    string hint = GetTableHint(element);
                    if (!string.IsNullOrEmpty(hint))
                        return hint;
                }
            }

            return null;
        }

        /// <summary>
        /// Same lookup as GetTableHint(Table) for delete hints.
        /// </summary>
        public static string GetDeleteTableHint(Table table)
        {
            if (table == null)
                throw new ArgumentNullException("table");

            if (table.Entity != null)
                return GetDeleteTableHint(table.Entity.Element);

            if (table.Relation != null && table.Relation.Elements != null)
            {
                foreach (XmlElement element in table.Relation.Elements)
                {
                    string hint = GetDeleteTableHint(element);
                    if (!string.IsNullOrEmpty(hint))
                        return hint;
                }
            }

            return null;
        }

        /// <summary>
        /// A method-level delete hint overrides the table's. In the form HINT(T1,T2) it applies
        /// only to the listed tables, compared case-insensitively. Example: "TABLOCK(Orders,Lines)"
        /// gives "TABLOCK" for table Orders and falls back to the table's own hint for Customers.
        /// Without parentheses, or with an unclosed "(", the whole text applies to every table.
        /// </summary>
        public static string GetDeleteTableHint(Procedure procedure, Table table)
        {
            if (procedure == null)
                throw new ArgumentNullException("procedure");

            if (table == null)
                throw new ArgumentNullException("table");

            if (procedure.Method == null)
                return GetDeleteTableHint(table);

            string hint = GetDeleteTableHint(procedure.Method.Element);
            if (string.IsNullOrEmpty(hint))
                return GetDeleteTableHint(table);

            int ibeg = hint.IndexOf('(');
            if (ibeg < 0)
                return hint;

            int iend = hint.IndexOf(')', ibeg);
            if (iend < 0)
                return hint;

            List<string> g = ConvertUtilities.SplitToList<string>(hint.Substring(ibeg + 1, iend - ibeg - 1), ',');
            foreach (string s in g)
            {
                if (string.Compare(s, table.Name, true, CultureInfo.CurrentCulture) == 0)
                    return hint.Substring(0, ibeg);
            }

            return GetDeleteTableHint(table);
        }

        /// <summary>
        /// Same method-over-table rule as GetDeleteTableHint(Procedure, Table), for read hints.
        /// Example: "NOLOCK(Orders)" gives "NOLOCK" only for table Orders.
        /// </summary>
        public static string GetTableHint(Procedure procedure, Table table)
        {
            if (procedure == null)
                throw new ArgumentNullException("procedure");

            if (table == null)
                throw new ArgumentNullException("table");

            if (procedure.Method == null)
                return GetTableHint(table);

            string hint = GetTableHint(procedure.Method.Element);
            if (string.IsNullOrEmpty(hint))
                return GetTableHint(table);

            int ibeg = hint.IndexOf('(');
            if (ibeg < 0)
                return hint;

            int iend = hint.IndexOf(')', ibeg);
            if (iend < 0)
                return hint;

            List<string> g = ConvertUtilities.SplitToList<string>(hint.Substring(ibeg + 1, iend - ibeg - 1), ',');
            foreach (string s in g)
            {
                if (string.Compare(s, table.Name, true, CultureInfo.CurrentCulture) == 0)
                    return hint.Substring(0, ibeg);
            }

            return GetTableHint(table);
        }

        #region BlobPointer

        /// <summary>
        /// True only for a blob key procedure whose select has one set statement assigning to the
        /// blob key parameter, that is, the select that fetches the blob pointer.
        /// </summary>
        private static bool IsSelectBlobPointer(ProcedureSelectStatement select, Procedure procedure)
        {
            if (procedure.ProcedureType != ProcedureType.BlobKey)
                return false;

            if (select.Set.Count != 1)
                return false;

            ProcedureSetStatement set = select.Set[0] as ProcedureSetStatement;
            if (set == null)
                return false;

            if (set.LeftExpression == null)
                return false;
            if (set.LeftExpression.Parameter == null)
                return false;
            return set.LeftExpression.Parameter.IsBlobKey;
        }

        private void ProduceSelectStatement(IndentedTextWriter writer, ProcedureSelectStatement select, Procedure procedure, bool produceSearchExpression)
        {
            if (IsSelectBlobPointer(select, procedure) && !this._sqlServerProducer.MustUseLegacyBlobChunkMode)
            {
                writer.WriteLine("SELECT @" + ConvertUtilities.GetValidIdentifier("Pointer") + " = 0");
                return;
            }

            writer.Write("SELECT ");

            // DISTINCT is written when the producer finds the select distinct and allows it, or
            // when it forces DISTINCT for the procedure.
            if ((this._sqlServerProducer.IsDistinct(select) && this._sqlServerProducer.AllowSelectDistinct) || _sqlServerProducer.ForceDistinct(procedure))
                writer.Write("DISTINCT ");

            // long.MaxValue means no row limit. Example: MaxRows 10 as a percentage gives "TOP 10
            // PERCENT ".
            if (select.MaxRows != long.MaxValue)
            {
                writer.Write("TOP ");
                writer.Write(select.MaxRows);
                writer.Write(" ");

                if (select.IsMaxRowsPercentage)
                    writer.Write("PERCENT ");
            }

            this.ProduceSets(writer, select, procedure, produceSearchExpression);

            if (select.Tables.Count > 0)
            {
                writer.WriteLine();
                writer.Indent++;
                writer.Write("FROM ");
                int ipart = 0;
                // Each FROM table gets its hint and the joins attached to it. Each iteration after
                // the first raises the indent and every iteration lowers it, balancing the raise
                // written before FROM.
                foreach (Table table in select.Tables)
                {
                    if (ipart > 0)
                    {
                        writer.WriteLine(',');
                        writer.Indent++;
                    }
                    ipart++;
                    SqlServerProducer.WriteOwnerPrefix(writer, table);
                    writer.Write('[');
                    writer.Write(table.Name);
                    writer.Write(']');
                    string tableHint = ProcedureProducer.GetTableHint(procedure, table);
                    if (tableHint != null)
                    {
                        writer.Write(" WITH (");
                        writer.Write(tableHint);
                        writer.Write(')');
                    }
                    this.ProduceJoinsStatements(writer, select.Joins, table, procedure, produceSearchExpression);
                    writer.Indent--;
                }
            }

            // The table-valued joins come after all FROM tables; as elsewhere the string is empty
            // but not null when there are none.
            if (this._sqlServerProducer.SupportsTableTypes)
            {
                string joins = GetTableValuedParametersJoins(procedure, this._sqlServerProducer.MustUseLegacyStringArrayMode);
                if (joins != null)
                {
                    writer.Write(" ");
                    writer.Write(joins);
                }
            }

            if (select.Where != null)
            {
                writer.WriteLine();
                writer.Indent++;
                writer.Write("WHERE ");
                writer.Indent--;
                this.ProduceStatement(writer, select.Where, procedure, produceSearchExpression);
            }

            // ORDER BY is written only when at least one column is not a blob and not in search
            // mode, since ProduceSearchStatement appends its own ORDER BY to @sql.
            if (GetNoBlobCount(this._sqlServerProducer, select.OrderByColumns) > 0 && !produceSearchExpression)
            {
                writer.WriteLine();
                writer.Indent++;
                writer.Write("ORDER BY ");
                writer.Indent--;
                int count = 0;
                foreach (OrderByColumn obcolumn in select.OrderByColumns)
                {
                    if (obcolumn.Direction == OrderByDirection.Ignore)
                        continue;

                    // Blob columns are skipped with a warning event and a SQL comment, and no
                    // comma is written for them.
                    if (obcolumn.RefColumn != null && SqlServerProducer.IsBlob(this._sqlServerProducer.GetSqlDataType(obcolumn.RefColumn.Column), this._sqlServerProducer.GetSqlSize(obcolumn.RefColumn.Column)))
                    {
                        string message = "Column '" + obcolumn.RefColumn.Column.DisplayName + "' (data type text, ntext or image) cannot be used in an ORDER BY clause. You should set sortable=\"false\" on the corresponding model property.";
                        _sqlServerProducer._producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent(message, this._sqlServerProducer.Producer.DisplayName));
                        writer.WriteLine("/* WARNING: " + message + " */");
                        continue;
                    }

                    if (count > 0)
                        writer.WriteLine(',');
                    count++;
                    writer.Indent++;
                    if (obcolumn.RefColumn == null)
                    {
                        // A column with no reference is still written, bracketed unless it is a
                        // snippet, but a warning notes that it may not match any column.
                        string message = "Order By Column '" + obcolumn.Name + "' for procedure '" + SqlServerProducer.GetName(procedure) + "' does not match an existing view or table column and may fail subsequent syntax checks.";
                        _sqlServerProducer._producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent(message, this._sqlServerProducer.Producer.DisplayName));
                        ProduceColumnName(writer, obcolumn.Name, null, null, !obcolumn.IsSnippet);
                    }
                    else
                        ProduceColumnName(writer, obcolumn.RefColumn, !obcolumn.IsSnippet);

                    if (obcolumn.Direction == OrderByDirection.Descending)
                        writer.Write(" DESC");
                    else if (obcolumn.Direction == OrderByDirection.Ascending)
                        writer.Write(" ASC");
                    writer.Indent--;
                }
                // For each order-by parameter and each Ignore column two CASE terms are written,
                // one for ascending and one for descending. A CASE without ELSE gives NULL, the
                // same for every row, when the parameter does not select it, so only the chosen
                // term affects the order.
                for (int i = 0; i < procedure.OrderByParameters.Count; i++)
                {
                    foreach (OrderByColumn obcolumn in select.OrderByColumns)
                    {
                        if (obcolumn.Direction != OrderByDirection.Ignore)
                            continue;

                        Parameter parameter = procedure.OrderByParameters[i];
                        Parameter directionParameter = procedure.OrderByDirectionParameters[i];
                        ProduceDynamicOrderBy(writer, select, parameter, directionParameter, obcolumn, 0, ref count);
                        ProduceDynamicOrderBy(writer, select, parameter, directionParameter, obcolumn, 1, ref count);
                    }
                }
            }
            writer.WriteLine();

            // The error and row count are captured only for select statements marked as row count
            // setters in procedures that declare these variables.
            if (NeedsErrorAndRowCount(procedure) && select.IsRowCountSetter)
                writer.WriteLine("SELECT @error = @@ERROR, @rowcount = @@ROWCOUNT");
        }

        #endregion

        /// <summary>
        /// Counts order columns that can be sorted: those without a reference plus those whose
        /// mapped type is not a blob. Ignore columns are counted too.
        /// </summary>
        internal static int GetNoBlobCount(SqlServerProducer producer, OrderByColumnCollection columns)
        {
            int i = 0;
            foreach (OrderByColumn obcolumn in columns)
            {
                if (obcolumn.RefColumn == null || !SqlServerProducer.IsBlob(producer.GetSqlDataType(obcolumn.RefColumn.Column), producer.GetSqlSize(obcolumn.RefColumn.Column)))
                    i++;
            }

            return i;
        }

        /// <summary>
        /// Removes one pair of outer brackets from the selector, so "[X]" gives "X";
        /// ProduceColumnName then adds them back when it writes the comparison value.
        /// </summary>
        private static string GetSelector(string tableName, string columnName)
        {
            string selector = OrderByColumn.GetSelector(tableName, columnName);
            if (selector.StartsWith("[") && selector.EndsWith("]"))
                return selector.Substring(1, selector.Length - 2);

            return selector;
        }

        private void ProduceDynamicOrderBy(IndentedTextWriter writer, ProcedureSelectStatement select, Parameter parameter, Parameter directionParameter, OrderByColumn obcolumn, int direction, ref int count)
        {
            if (obcolumn.RefColumn != null && SqlServerProducer.IsBlob(this._sqlServerProducer.GetSqlDataType(obcolumn.RefColumn.Column), this._sqlServerProducer.GetSqlSize(obcolumn.RefColumn.Column)))
            {
                string message = "Column '" + obcolumn.RefColumn.Column.DisplayName + "' (data type text, ntext or image) cannot be used in an ORDER BY clause. You should set sortable=\"false\" on the corresponding model property.";
                _sqlServerProducer._producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent(message, this._sqlServerProducer.Producer.DisplayName));
                writer.WriteLine("/* WARNING: " + message + " */");
                return;
            }

            if (count > 0)
                writer.WriteLine(',');
            count++;
            writer.Indent++;
            writer.WriteLine("CASE");
            writer.Indent++;
            writer.Write("WHEN @");
            writer.Write(ConvertUtilities.GetValidIdentifier(parameter.Name));
            writer.Write(" = '");
            // The comparison value is the selector in brackets, because ProduceColumnName receives
            // no table name and so leaves out the owner prefix; callers must pass the order-by
            // parameter in that bracketed form.
            string ownerPrefix = SqlServerProducer.GetOwnerPrefix(obcolumn.RefColumn.Column.Table);
            if (obcolumn.RefColumn.Column.Property == null)
                ProduceColumnName(writer, GetSelector(obcolumn.RefColumn.Column.Table.Name, obcolumn.RefColumn.Column.Name), null, ownerPrefix);
            else
                ProduceColumnName(writer, GetSelector(obcolumn.RefColumn.Column.Property.Entity.Name, obcolumn.RefColumn.Column.Property.Name), null, ownerPrefix);
            writer.Write("' AND @");
            writer.Write(ConvertUtilities.GetValidIdentifier(directionParameter.Name));
            writer.Write(" = ");
            writer.Write(direction);
            writer.Write(" THEN ");
            ProduceColumnName(writer, obcolumn.RefColumn);
            writer.WriteLine();
            writer.Indent--;
            writer.Write("END");
            if (direction == 0)
                writer.Write(" ASC");
            else
                writer.Write(" DESC");
            writer.Indent--;
        }

        /// <summary>
        /// Writes only the joins whose own table is equivalent to the given FROM table; every item
        /// in the collection is cast to a join statement.
        /// </summary>
        private void ProduceJoinsStatements(IndentedTextWriter writer, ProcedureStatementCollection joins, Table table, Procedure procedure, bool produceSearchExpression)
        {
            foreach (ProcedureStatement statement in joins)
            {
                ProcedureJoinStatement jstatement = (ProcedureJoinStatement)statement;
                if (jstatement.Table.IsEquivalent(table))
                    this.ProduceJoinStatement(writer, jstatement, procedure, produceSearchExpression);
            }
        }

        private void ProduceTransactionStatement(IndentedTextWriter writer, ProcedureTransactionStatement transaction)
        {
            if (!this._sqlServerProducer.MustUseLocalTransactions)
            {
                if (transaction.ExitProcedure)
                    writer.WriteLine("RETURN");
                return;
            }

            switch (transaction.Operation)
            {
                case ProcedureTransactionOperationType.Begin:
                    writer.WriteLine("DECLARE @tran bit; SELECT @tran = 0");
                    writer.WriteLine("IF @@TRANCOUNT = 0");
                    writer.WriteLine("BEGIN");
                    writer.WriteLine(" SELECT @tran = 1");
                    writer.WriteLine(" BEGIN TRANSACTION");
                    writer.WriteLine("END");
                    break;

                case ProcedureTransactionOperationType.Commit:
                    writer.WriteLine("IF @tran = 1 COMMIT TRANSACTION");
                    break;

                case ProcedureTransactionOperationType.Rollback:
                    writer.WriteLine("IF @tran = 1 ROLLBACK TRANSACTION");
                    break;
            }
            if (transaction.ExitProcedure)
                writer.WriteLine("RETURN");
        }

        #region Blob Update
        // UPDATETEXT TableName.dbo_BlobColumnName @Pointer @Offset NULL @Bytes

        private void ProduceUpdateBlobStatementForSql2000(IndentedTextWriter writer, ProcedureUpdateStatement update, Procedure procedure, Parameter blobChunkParameter)
        {
            // Legacy chunk write: UPDATETEXT on the blob column at @Pointer with insert offset
            // @Offset and delete length NULL, which removes everything from the offset on and
            // inserts @Bytes there.
            writer.Write("UPDATETEXT ");
            ProcedureProducer.ProduceColumnName(writer, new TableRefColumn(blobChunkParameter.Column));
            writer.Write(" @");
            writer.Write(ConvertUtilities.GetValidIdentifier("Pointer"));
            writer.Write(" @");
            writer.Write(ConvertUtilities.GetValidIdentifier("Offset"));
            writer.Write(" NULL @");
            writer.Write(ConvertUtilities.GetValidIdentifier("Bytes"));
            writer.WriteLine();
            if (NeedsErrorAndRowCount(procedure))
                writer.WriteLine("SELECT @error = @@ERROR, @rowcount = @@ROWCOUNT");
        }

        private void ProduceUpdateBlobStatement(IndentedTextWriter writer, ProcedureUpdateStatement update, Procedure procedure, Parameter blobChunkParameter)
        {
            writer.Write("UPDATE ");
            SqlServerProducer.WriteOwnerPrefix(writer, update.Table);
            writer.Write('[');
            writer.Write(update.Table.Name);
            writer.Write("] SET [");
            writer.Write(blobChunkParameter.Column.Name);
            writer.Write("].WRITE(@");
            writer.Write(ConvertUtilities.GetValidIdentifier("Bytes"));
            writer.Write(", NULL, NULL)");
            if (update.Where != null)
            {
                writer.WriteLine();
                writer.Indent++;
                writer.Write("WHERE ");
                writer.Indent--;
                this.ProduceStatement(writer, update.Where, procedure, false);
            }
            writer.WriteLine();
            if (NeedsErrorAndRowCount(procedure))
                writer.WriteLine("SELECT @error = @@ERROR, @rowcount = @@ROWCOUNT");
        }
        #endregion

        /// <summary>
        /// If any set statement takes a blob chunk parameter, the whole statement becomes a blob
        /// write in legacy or .WRITE form and the other set statements are not written. Otherwise
        /// it writes UPDATE table SET with one "left = right" per set statement, then WHERE and the
        /// error capture.
        /// </summary>
        private void ProduceUpdateStatement(IndentedTextWriter writer, ProcedureUpdateStatement update, Procedure procedure, bool produceSearchExpression)
        {
            foreach (ProcedureSetStatement set in update.Set)
            {
                if (set.RightExpression != null && set.RightExpression.Parameter != null && set.RightExpression.Parameter.IsBlobChunk)
                {
                    if (this._sqlServerProducer.MustUseLegacyBlobChunkMode)
                        ProduceUpdateBlobStatementForSql2000(writer, update, procedure, set.RightExpression.Parameter);
                    else
                        ProduceUpdateBlobStatement(writer, update, procedure, set.RightExpression.Parameter);
                    return;
                }
            }

            writer.Write("UPDATE ");
            SqlServerProducer.WriteOwnerPrefix(writer, update.Table);

            writer.Write('[');
            writer.Write(update.Table.Name);
            writer.WriteLine("] SET");

            {
                int i = 0;
                foreach (ProcedureSetStatement child in update.Set)
                {
                    if (i > 0)
                        writer.WriteLine(',');
                    i++;
                    writer.Write(" ");
                    writer.Indent++;
                    this.ProduceStatement(writer, child.LeftExpression, procedure, produceSearchExpression);
                    writer.Write(" = ");
                    this.ProduceStatement(writer, child.RightExpression, procedure, produceSearchExpression);
                    writer.Indent--;
                }

                if (update.Where != null)
                {
                    writer.WriteLine();
                    writer.Indent++;
                    writer.Write("WHERE ");
                    writer.Indent--;
                    this.ProduceStatement(writer, update.Where, procedure, produceSearchExpression);
                }

                writer.WriteLine();

                if (NeedsErrorAndRowCount(procedure))
                    writer.WriteLine("SELECT @error = @@ERROR, @rowcount = @@ROWCOUNT");
            }
        }
    }
}
