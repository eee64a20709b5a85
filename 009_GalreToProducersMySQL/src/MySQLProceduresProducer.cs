using System;
using System.Collections.Generic;
using System.Data;
using System.CodeDom.Compiler;
using GalreTo.Model;
using GalreTo.Model.Persistence;
using GalreTo.Producers.Database;
using GalreTo.Producers.MySQL.Resources;

namespace GalreTo.Producers.MySQL
{
    /// <summary>
    /// Represents a MySQL procedures producer.
    /// </summary>
    public partial class MySQLProceduresProducer : ProceduresProducer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MySQLProceduresProducer"/> class.
        /// </summary>
        /// <param name="mySqlProducer">The MySQL producer.</param>
        public MySQLProceduresProducer(MySQLProducer mySqlProducer) : base(mySqlProducer)
        {
        }

        /// <summary>
        /// Gets the string used by default to format stored procedures parameters.
        /// </summary>
        /// <value>The default stored procedure parameter format.</value>
        public override string ParameterFormat
        {
            get
            {
                // The fifth format argument comes first, which lets the direction token ("OUT ",
                // "INOUT ") come before the parameter name in the MySQL syntax.
                return "{4}{0}{1}{2}{3}";
            }
        }

        /// <summary>  
        /// Gets the procedure producer.
        /// </summary>
        public new MySQLProducer Producer
        {
            get
            {
                return (MySQLProducer)base.Producer;
            }
        }

        /// <summary>
        /// Gets the procedure's full name.
        /// </summary>
        /// <param name="procedure">The current procedure.</param>
        /// <returns>The full name.</returns>
        public override string GetFullName(Procedure procedure)
        {
            if (procedure == null)
            {
                throw new ArgumentNullException("procedure");
            }

            System.Text.StringBuilder str = new System.Text.StringBuilder();
            str.Append('`');
            // The table's schema is used only when schema production is on and the table has a
            // non-empty schema; in every other case the producer's default schema is used, so the
            // name always has a schema part.
            if (Producer.MustProduceSchemas && procedure.Table != null && !string.IsNullOrEmpty(procedure.Table.Schema))
            {
                str.Append(procedure.Table.Schema);
            }
            else
            {
                str.Append(Producer.DefaultSchema);
            }
            str.Append('`');
            str.Append('.');
            // The procedure name is escaped separately, and the schema text is written as it is
            // between the backquotes.
            str.Append(Producer.EscapeIdentifier(procedure.Name));
            return str.ToString();
        } 

        /// <summary>
        /// Writes a drop statement to the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure to drop.</param>
        public override void WriteDrop(IndentedTextWriter writer, Procedure procedure)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (procedure == null)
            {
                throw new ArgumentNullException("procedure");
            }

            writer.Write("DROP PROCEDURE IF EXISTS ");
            writer.Write(GetFullName(procedure));
            writer.WriteLine(";");

            // The batch end is written after the DROP, so it runs as a separate batch from the
            // CREATE that follows.
            Producer.WriteBatchEnd(writer);
        } 

        /// <summary>
        /// Gets the parameter name token for the specified database type.
        /// </summary>
        /// <param name="parameter">The parameter for which to retrieve the name.</param>
        /// <param name="name">The parameter's name.</param>
        /// <returns>The parameter's name.</returns>
        public override string GetParameterNameToken(Parameter parameter, string name)
        {
            string parameterNameToken = base.GetParameterNameToken(parameter, name);
            return Producer.EscapeIdentifier(string.Format(Producer.ParameterNameFormat, parameterNameToken));
        } 

        /// <summary>
        /// Gets the parameter's default value.
        /// </summary>
        /// <param name="parameter">The parameter for which to get the default value.</param>
        /// <param name="defaultValue">The default parameter value.</param>
        /// <returns>The default value.</returns>
        public override string GetParameterDefaultValueToken(Parameter parameter, string defaultValue)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            // Always returns null, so no default clause is ever written in the parameter list;
            // defaults are applied in the body instead by WriteSetParametersDefaultValue.
            return null;
        } 

        /// <summary>
        /// Gets the parameter direction.
        /// </summary>
        /// <param name="parameter">The parameter for which to get the direction.</param>
        /// <param name="direction">The direction as a System.Data.ParameterDirection value.</param>
        /// <returns>The parameter direction.</returns>
        public override string GetParameterDirectionToken(Parameter parameter, ParameterDirection direction)
        {
            switch (direction)
            {
                case ParameterDirection.Output:
                    return "OUT ";
                case ParameterDirection.InputOutput:
                    return "INOUT ";
            }

            // MySQL parameters are IN by default, so for Input and ReturnValue no token is
            // written.
            return null;
        }

        /// <summary>
        /// Writes a procedure's parameter reference.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure where the parameter will be written.</param>
        /// <param name="statement">The current procedure statement.</param>
        /// <param name="name">The parameter name.</param>
        public override void WriteParameterReference(IndentedTextWriter writer, Procedure procedure, ProcedureStatement statement, string name)
        {
            writer.Write(Producer.EscapeIdentifier(string.Format(Producer.ParameterNameFormat, Producer.GetValidIdentifier(name))));
        }

        /// <summary>
        /// Gets the sized data type (for example "VARCHAR(100)") for the specified parameter.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <returns>The sized data type.</returns>
        public virtual string GetSizedDataType(Parameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            return Producer.GetSizedDataType(Producer.GetDataType(parameter), Producer.GetSize(parameter));
        }

        /// <summary>
        /// Writes the specified parameter.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="parameter">The parameter to write.</param>
        public override void WriteParameter(IndentedTextWriter writer, Parameter parameter)
        {
            // Parameters are declared with the direction given by the model.
            this.WriteParameter(writer, parameter, parameter.Name, this.GetSizedDataType(parameter), null, Producer.GetDefaultValue(parameter), parameter.Direction);
        }

        /// <summary>
        /// Writes a model transaction operation statement.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="statement">The statement.</param>
        /// <param name="operation">The transaction operation.</param>
        public override void WriteTransactionOperation(IndentedTextWriter writer, ProcedureStatement statement, ProcedureTransactionOperationType operation)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            switch (operation)
            {
                case ProcedureTransactionOperationType.Begin:
                    writer.WriteLine("START TRANSACTION;");
                    break;
                case ProcedureTransactionOperationType.Commit:
                    writer.WriteLine("COMMIT;");
                    break;
                case ProcedureTransactionOperationType.Rollback:
                    writer.WriteLine("ROLLBACK;");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes the begin of a body.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure containing the body.</param>
        public override void WriteBodyStart(IndentedTextWriter writer, Procedure procedure)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The label has to come right before the BEGIN block, because WriteExitProcedure later
            // leaves the procedure through it with LEAVE.
            if (!string.IsNullOrEmpty(Producer.ProcedureBodyLabel))
            {
                writer.Write(Producer.ProcedureBodyLabel + ": ");
            }

            Producer.WriteBegin(writer);
            // CF_ROW_COUNT is declared at the top of the body because MySQL only accepts DECLARE
            // at the start of a BEGIN block; the insert, update, delete and select writers assign
            // it, and the RowCount function reads it.
            writer.WriteLine("DECLARE CF_ROW_COUNT INT;");
            writer.WriteLine();
            // Default values are applied after the declarations, because the IF statements they
            // produce are not DECLARE statements and would make any later DECLARE invalid.
            this.WriteSetParametersDefaultValue(writer, procedure);
        }

        /// <summary>
        /// Writes the statements used to set default values for procedure's parameters.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure.</param>
        public virtual void WriteSetParametersDefaultValue(IndentedTextWriter writer, Procedure procedure)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (procedure == null)
            {
                return;
            }

            // For each parameter that has a default, this emits the equivalent of "IF param IS
            // NULL THEN SET param := default;". A parameter whose default is null or empty is left
            // untouched.
            foreach (Parameter parameter in procedure.Parameters)
            {
                string defaultValue = Producer.GetDefaultValue(parameter);

                if (!string.IsNullOrEmpty(defaultValue))
                {
                    ProcedureBlockStatement body = procedure.Body;

                    var isNullFunction = new ProcedureConditionStatement(
                        body,
                        ProcedureOperationType.Is,
                        new ProcedureExpressionStatement(body, parameter),
                        new ProcedureExpressionStatement(body, ProcedureFunctionType.Null));

                    var set = new ProcedureSetStatement(
                        body,
                        new ProcedureExpressionStatement(body, parameter),
                        new ProcedureExpressionStatement(body, defaultValue));

                    // The SET is wrapped in a select statement holding exactly one set, which
                    // WriteSelectStatement turns into a plain "SET x := y;" rather than a SELECT
                    // query.
                    var select = new ProcedureSelectStatement(body);
                    select.Set.Add(set);

                    var ifStatement = new ProcedureIfStatement(body, isNullFunction, select);

                    this.WriteStatement(writer, procedure, ifStatement);
                }
            }
        }

        /// <summary>
        /// Writes the end of the procedure body.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure.</param>
        public override void WriteBodyEnd(IndentedTextWriter writer, Procedure procedure)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            Producer.WriteEnd(writer);
        }

        /// <summary>
        /// Writes a create statement to the specified writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure to create.</param>
        public override void WriteCreate(IndentedTextWriter writer, Procedure procedure)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (procedure == null)
            {
                throw new ArgumentNullException("procedure");
            }

            this.WriteHeader(writer, procedure);
            int count = 0;
            // The parameters are separated by a comma placed before every parameter except the
            // first, so no comma is left after the last; with no parameters the list is just "()".
            writer.WriteLine("(");
            writer.Indent++;
            foreach (Parameter parameter in procedure.Parameters)
            {
                if (count > 0)
                {
                    writer.WriteLine(",");
                }
                count++;
                this.WriteParameter(writer, parameter);
            }
            writer.Indent--;
            writer.WriteLine();
            writer.WriteLine(")");
            this.WriteBodyStart(writer, procedure);
            this.WriteBody(writer, procedure);
            this.WriteBodyEnd(writer, procedure);
            this.WriteFooter(writer, procedure);
        }

        /// <summary>
        /// Writes the body of the specified procedure.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure.</param>
        public override void WriteBody(IndentedTextWriter writer, Procedure procedure)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (procedure == null)
            {
                throw new ArgumentNullException("procedure");
            }

            // The signal is written first and the base body is still written after it, so when
            // called, a chunk-save procedure fails at the signal.
            if (procedure.ProcedureType == ProcedureType.SaveBinaryLargeObjectChunk)
            {
                this.WriteSignalStatement(writer, procedure, "CF001", "Unsupported blob handling procedure (Chunk saving)");
            }

            base.WriteBody(writer, procedure);
        }

        /// <summary>
        /// Writes a statement used to emit a signal.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The current procedure.</param>
        /// <param name="sqlState">The SQLSTATE value.</param>
        /// <param name="messageText">The signal's message text.</param>
        public virtual void WriteSignalStatement(IndentedTextWriter writer, Procedure procedure, string sqlState, string messageText)
        {
            // Both version checks must use the same condition; if only one of them fired, the
            // script would be left with an unterminated or an unmatched block comment.
            if (Producer.TargetVersion < TargetVersion.MySQL55)
            {
                writer.WriteLine("/* SIGNAL is not supported in versions prior to MySQL 5.5");
            }

            // When the target server predates MySQL 5.5 the SIGNAL line is wrapped in a block
            // comment opened above and closed below, so the script still parses and the procedure
            // is created, but no error is raised at run time.
            writer.WriteLine(string.Format("SIGNAL SQLSTATE '{0}' SET MESSAGE_TEXT = 'GalreTo Runtime: {1}';", sqlState, messageText));

            if (Producer.TargetVersion < TargetVersion.MySQL55)
            {
                writer.WriteLine(" */");
            }
        }

        /// <summary>
        /// Writes the specified function.
        /// </summary>
        /// <param name="writer">Writer.</param>
        /// <param name="procedure">Current procedure</param>
        /// <param name="statement">Current procedure statement</param>
        /// <param name="function">Procedure function type</param>
        public override void WriteFunction(IndentedTextWriter writer, Procedure procedure, ProcedureStatement statement, ProcedureFunctionType function)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            switch (function)
            {
                case ProcedureFunctionType.RowCount:
                    // The RowCount function reads the local variable that each statement writer
                    // sets, not ROW_COUNT() directly, because that value changes after every later
                    // statement.
                    writer.Write("CF_ROW_COUNT");
                    break;
                case ProcedureFunctionType.Error:
                    writer.Write("@@error_count");
                    break;
                case ProcedureFunctionType.User:
                    writer.Write("USER()");
                    break;
                case ProcedureFunctionType.Identity:
                    // LAST_INSERT_ID() gives the key generated by the latest insert on this
                    // connection.
                    writer.Write("LAST_INSERT_ID()");
                    break;
                default:
                    base.WriteFunction(writer, procedure, statement, function);
                    break;
            }
        }

        /// <summary>
        /// Writes the statement used to exit a procedure.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure to exit.</param>
        /// <param name="statement">The procedure statement.</param>
        public override void WriteExitProcedure(IndentedTextWriter writer, Procedure procedure, ProcedureStatement statement)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // LEAVE needs a label to jump to, and that label is written only by WriteBodyStart
            // when ProcedureBodyLabel is set, so a procedure that has to exit early cannot be
            // produced without it.
            if (string.IsNullOrEmpty(Producer.ProcedureBodyLabel))
            {
                throw new GalreToDatabaseProducerException(SR.GetString("noDefaultProcedureBodyLabel"));
            }

            writer.WriteLine(string.Format("LEAVE {0};", Producer.ProcedureBodyLabel));
        }

        /// <summary>
        /// Writes the specified procedure raise statement.
        /// </summary>
        /// <param name="writer">Writer.</param>
        /// <param name="procedure">The current procedure.</param>
        /// <param name="statement">The raise statement to write.</param>
        public override void WriteRaiseStatement(IndentedTextWriter writer, Procedure procedure, ProcedureRaiseStatement statement)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (statement == null)
            {
                throw new ArgumentNullException("statement");
            }

            switch (statement.Raise)
            {
                case ProcedureRaiseType.ConcurrencyError:
                    // The error number is padded to five digits because SQLSTATE values are five
                    // characters long; for example a ConcurrencyErrorNumber of 1 becomes '00001'.
                    this.WriteSignalStatement(writer, procedure, string.Format("{0:00000}", Producer.ConcurrencyErrorNumber), "Concurrency error");
                    break;
                default:
                    throw new GalreToDatabaseProducerException(SR.GetString("unhandledRaiseType", statement.Raise));
            }

            // The LEAVE is written after the signal so that the procedure stops even when the
            // signal has been commented out for older servers.
            this.WriteExitProcedure(writer, procedure, statement);
        }

        /// <summary>
        /// Writes a delete statement.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure where the statement resides.</param>
        /// <param name="statement">The delete statement.</param>
        public override void WriteDeleteStatement(IndentedTextWriter writer, Procedure procedure, ProcedureDeleteStatement statement)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (statement == null)
            {
                throw new ArgumentNullException("statement");
            }

            // Only single-table deletes are produced; with any other count, a comment goes into
            // the script in place of the statement, and no row count is set.
            if (statement.Tables.Count != 1)
            {
                this.Producer.WriteComment(writer, "Delete statement has an invalid number of tables:" + statement.Tables.Count, true);
                return;
            }

            Table table = statement.Tables[0];

            writer.Write("DELETE FROM ");
            Producer.TablesProducer.WriteTableName(writer, table);
            // The multi-table DELETE ... USING form lets the joined tables take part in the WHERE
            // clause; the target table is listed again in USING so it can be referenced there.
            writer.Write(" USING ");
            Producer.TablesProducer.WriteTableName(writer, table);

            foreach (ProcedureStatement joinStatement in statement.Joins)
            {
                var join = (ProcedureJoinStatement)joinStatement;
                writer.Write(", ");
                Producer.TablesProducer.WriteTableName(writer, join.ReferencedTable);

                // An alias is written only for a table reference whose Index is greater than zero,
                // that is, a repeated join of the same table.
                if (join.TableRef != null && join.TableRef.Index > 0)
                {
                    writer.Write(' ');
                    writer.Write(Producer.TablesProducer.GetFullName(join.TableRef));
                }
            }

            this.WriteWhere(writer, procedure, statement, statement.Where);

            // Join conditions are appended with AND after the WHERE clause, so WriteWhere has to
            // have written a WHERE clause; otherwise the AND would be left dangling.
            foreach (ProcedureStatement joinStatement in statement.Joins)
            {
                var join = (ProcedureJoinStatement)joinStatement;
                writer.Write(" AND ");
                this.WriteStatement(writer, procedure, join.Condition);
            }

            writer.WriteLine(";");
            // The row count is captured immediately after the statement, before anything else can
            // run and change ROW_COUNT().
            this.WriteSetCfRowCount(writer, procedure, statement, "ROW_COUNT()");
        }

        /// <summary>
        /// Writes a SELECT AS statement.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure.</param>
        /// <param name="statement">The SET statement.</param>
        public override void WriteAsStatement(IndentedTextWriter writer, Procedure procedure, ProcedureSetStatement statement)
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

            // Only a string literal alias is quoted directly with backquotes; any other alias is
            // handled by the base class.
            if (statement.As.IsLiteral && statement.As.Literal is string)
            {
                writer.Write(" AS `");
                writer.Write(statement.As.Literal);
                writer.Write("`");
                return;
            }

            base.WriteAsStatement(writer, procedure, statement);
        }

        /// <summary>
        /// Writes the parameter set statement used in the CALL method to execute a MySQL procedure.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="name">The name of the parameter.</param>
        public override void WriteProcedureCallParameterSet(IndentedTextWriter writer, string name)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // The name is placed inside backquotes as it is, without escaping, as a MySQL session
            // variable target.
            writer.Write("@`" + name + "`");
            writer.Write(" := ");
        }

        /// <summary>
        /// Writes the procedure call's begin.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure being called.</param>
        public override void WriteProcedureCallBegin(IndentedTextWriter writer, Procedure procedure)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (procedure == null)
            {
                throw new ArgumentNullException("procedure");
            }
            
            writer.Write("CALL {0}(", GetFullName(procedure));
        }

        /// <summary>
        /// Writes the procedure call's end.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure being called.</param>
        public override void WriteProcedureCallEnd(IndentedTextWriter writer, Procedure procedure)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (procedure == null)
            {
                throw new ArgumentNullException("procedure");
            }
            
            writer.WriteLine(");");
        }

        /// <summary>
        /// Writes an UPDATE statement's sets.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure where the statement resides.</param>
        /// <param name="statement">The update statement.</param>
        public override void WriteUpdateStatementSets(IndentedTextWriter writer, Procedure procedure, ProcedureUpdateStatement statement)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            base.WriteUpdateStatementSets(writer, procedure, statement);
            this.WriteRowVersionUpdate(writer, procedure, statement);
        }

        /// <summary>
        /// Writes the row version update.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure.</param>
        /// <param name="statement">The statement.</param>
        public virtual void WriteRowVersionUpdate(IndentedTextWriter writer, Procedure procedure, ProcedureUpdateStatement statement)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (statement == null)
            {
                throw new ArgumentNullException("statement");
            }

            // When the table has a row-version column, a new GUID value is assigned to it on every
            // update, so concurrency checks that compare the old value will notice the change.
            if (statement.Table != null && statement.Table.RowVersionColumn != null)
            {
                writer.WriteLine(",");
                writer.Indent++;
                WriteColumnName(writer, procedure, statement, statement.Table.RowVersionColumn.Name, statement.Table.Name, statement.Table.Schema);
                writer.Write(" = ");
                this.WriteGetGuidFunction(writer);
                writer.Indent--;
            }
        }

        /// <summary>
        /// Writes the get GUID function.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public virtual void WriteGetGuidFunction(IndentedTextWriter writer)
        {
            writer.Write(Producer.GetGuidFunction);
        }

        /// <summary>
        /// Writes a insert statement's sets.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure where the statement resides.</param>
        /// <param name="statement">The insert statement.</param>
        public override void WriteInsertStatementSets(IndentedTextWriter writer, Procedure procedure, ProcedureInsertStatement statement)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (statement == null)
            {
                throw new ArgumentNullException("statement");
            }

            base.WriteInsertStatementSets(writer, procedure, statement);
            // The extra columns have to be written in the same order as WriteInsertStatementValues
            // writes their values: the row version first, then the date columns, so that each
            // column lines up with its value.
            this.WriteRowVersionInsertSet(writer, procedure, statement);
            this.WriteDefaultNowColumnsStatementSets(writer, procedure, statement);
        }

        /// <summary>
        /// Writes the default "Now" columns statement sets.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure.</param>
        /// <param name="statement">The statement.</param>
        public virtual void WriteDefaultNowColumnsStatementSets(IndentedTextWriter writer, Procedure procedure, ProcedureInsertStatement statement)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (statement == null)
            {
                throw new ArgumentNullException("statement");
            }

            if (statement.Table == null)
            {
                return;
            }

            // Adds the non-nullable date columns that no parameter supplies, so the insert does
            // not fail on them; their values come from GetDefaultValue in the values list.
            foreach (Column column in this.ExtractNotNullNonParameterDateColumns(procedure, statement.Table.Columns))
            {
                writer.WriteLine(",");
                writer.Indent++;
                WriteColumnName(writer, procedure, statement, column.Name, statement.Table.Name, statement.Table.Schema);
                writer.Indent--;
            }
        }

        /// <summary>
        /// Extracts not null non-parameter date columns.
        /// </summary>
        /// <param name="procedure">The procedure.</param>
        /// <param name="columns">The columns.</param>
        /// <returns>Selected columns.</returns>
        protected virtual IEnumerable<Column> ExtractNotNullNonParameterDateColumns(Procedure procedure, IEnumerable<Column> columns)
        {
            // A null procedure yields no columns, so no extra sets or values are written.
            if (procedure != null)
            {
                foreach (Column column in columns)
                {
                    if (!column.IsNullable && IsDateType(column.DbType))
                    {
                        bool found = false;

                        // A column counts as supplied only if some parameter is bound to it by
                        // reference; matching names do not count.
                        foreach (Parameter parameter in procedure.Parameters)
                        {
                            if (parameter.Column == column)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (!found)
                        {
                            yield return column;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the specified type is a date type.
        /// </summary>
        /// <param name="t">The type.</param>
        /// <returns><c>true</c> if the specified type is a date type; otherwise, <c>false</c>.</returns>
        protected virtual bool IsDateType(DbType t)
        {
            switch (t)
            {
                case DbType.Date:
                case DbType.DateTime:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Writes a insert statement's value.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure where the statement resides.</param>
        /// <param name="statement">The insert statement.</param>
        public override void WriteInsertStatementValues(IndentedTextWriter writer, Procedure procedure, ProcedureInsertStatement statement)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            base.WriteInsertStatementValues(writer, procedure, statement);
            this.WriteRowVersionInsertValue(writer, procedure, statement);
            this.WriteDefaultNowColumnsStatementValues(writer, procedure, statement);
        }

        /// <summary>
        /// Writes the default "Now" columns statement values.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure.</param>
        /// <param name="statement">The statement.</param>
        public virtual void WriteDefaultNowColumnsStatementValues(IndentedTextWriter writer, Procedure procedure, ProcedureInsertStatement statement)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (statement == null)
            {
                throw new ArgumentNullException("statement");
            }

            if (statement.Table == null)
            {
                return;
            }

            foreach (Column column in this.ExtractNotNullNonParameterDateColumns(procedure, statement.Table.Columns))
            {
                writer.WriteLine(",");
                writer.Indent++;
                writer.Write(Producer.GetDefaultValue(column));
                writer.Indent--;
            }
        }

        /// <summary>
        /// Writes the row version insert set.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure.</param>
        /// <param name="statement">The statement.</param>
        public virtual void WriteRowVersionInsertSet(IndentedTextWriter writer, Procedure procedure, ProcedureInsertStatement statement)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (statement == null)
            {
                throw new ArgumentNullException("statement");
            }

            if (statement.Table == null || statement.Table.RowVersionColumn == null)
            {
                return;
            }

            writer.WriteLine(",");
            writer.Indent++;
            WriteColumnName(writer, procedure, statement, statement.Table.RowVersionColumn.Name, statement.Table.Name, statement.Table.Schema);
            writer.Indent--;
        }

        /// <summary>
        /// Writes the row version insert value.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure.</param>
        /// <param name="statement">The statement.</param>
        public virtual void WriteRowVersionInsertValue(IndentedTextWriter writer, Procedure procedure, ProcedureInsertStatement statement)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // Unlike the matching set writer, this method does not check statement for null before
            // using it.
            if (statement.Table == null || statement.Table.RowVersionColumn == null)
            {
                return;
            }

            writer.WriteLine(",");
            writer.Indent++;
            WriteGetGuidFunction(writer);
            writer.Indent--;
        }

        /// <summary>
        /// Writes elements before the first set.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure where the statement resides.</param>
        /// <param name="statement">The select statement.</param>
        public override void WriteSelectBeforeSets(IndentedTextWriter writer, Procedure procedure, ProcedureSelectStatement statement)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (statement == null)
            {
                throw new ArgumentNullException("statement");
            }

            // void, by default
        }

        /// <summary>
        /// Writes the select data statement from the specified parameters.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure to which the statement belongs.</param>
        /// <param name="statement">The select statement.</param>
        public override void WriteSelectStatement(IndentedTextWriter writer, Procedure procedure, ProcedureSelectStatement statement)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (statement == null)
            {
                throw new ArgumentNullException("statement");
            }

            // A select that holds a single assignment with both sides present is written as a SET
            // statement, and CF_ROW_COUNT is not changed for it; every other select falls through
            // to a query followed by FOUND_ROWS().
            if (statement.Set.Count == 1)
            {
                var setStatement = statement.Set[0] as ProcedureSetStatement;

                if (setStatement != null)
                {
                    if (setStatement.Operation == ProcedureOperationType.Set && setStatement.LeftExpression != null && setStatement.RightExpression != null)
                    {
                        writer.Write("SET ");
                        this.WriteExpressionStatement(writer, procedure, setStatement.LeftExpression);
                        writer.Write(" := ");
                        this.WriteExpressionStatement(writer, procedure, setStatement.RightExpression);
                        writer.WriteLine(";");
                        return;
                    }
                }
            }

            base.WriteSelectStatement(writer, procedure, statement);
            // FOUND_ROWS() is used here instead of ROW_COUNT(), which is the function the insert,
            // update and delete writers use to record how many rows their statement touched.
            this.WriteSetCfRowCount(writer, procedure, statement, "FOUND_ROWS()");
        }

        /// <summary>
        /// Writes the after select data statement.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure to which the statement belongs.</param>
        /// <param name="statement">The select statement.</param>
        public override void WriteAfterSelectStatement(IndentedTextWriter writer, Procedure procedure, ProcedureSelectStatement statement)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (statement == null)
            {
                throw new ArgumentNullException("statement");
            }

            // long.MaxValue means no row limit, so no LIMIT clause is written.
            if (statement.MaxRows != long.MaxValue)
            {
                writer.Write(" LIMIT ");
                writer.Write(statement.MaxRows);

                // MySQL's LIMIT has no percentage form, so the number is still written as a plain
                // row count and a warning is raised.
                if (statement.IsMaxRowsPercentage)
                {
                    this.Producer.Producer.OnInstanceProduction(this, ProductionEventArgs.CreateWarningEvent(string.Format("Max Count as Percentage in procedure '{0:Name}' is not supported by the MySQL Producer.", procedure), Producer.Producer.DisplayName));
                }
            }
        }

        /// <summary>
        /// Writes an insert statement to the specified writer from the specified parameters.
        /// </summary>
        /// <param name="writer">The writer to which the statement is written.</param>
        /// <param name="procedure">The procedure in which the statement resides.</param>
        /// <param name="statement">The insert statement.</param>
        public override void WriteInsertStatement(IndentedTextWriter writer, Procedure procedure, ProcedureInsertStatement statement)
        {
            base.WriteInsertStatement(writer, procedure, statement);
            this.WriteSetCfRowCount(writer, procedure, statement, "ROW_COUNT()");
        }

        /// <summary>
        /// Writes an update statement to the specified writer from the specified parameters.
        /// </summary>
        /// <param name="writer">The writer to which the statement is written.</param>
        /// <param name="procedure">The procedure in which the statement resides.</param>
        /// <param name="statement">The update statement.</param>
        public override void WriteUpdateStatement(IndentedTextWriter writer, Procedure procedure, ProcedureUpdateStatement statement)
        {
            base.WriteUpdateStatement(writer, procedure, statement);
            this.WriteSetCfRowCount(writer, procedure, statement, "ROW_COUNT()");
        }

        /// <summary>
        /// Writes the number of modified rows (set CF_ROW_COUNT to rowCountValue).
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="procedure">The procedure.</param>
        /// <param name="statement">The statement.</param>
        /// <param name="rowCountValue">The row count value.</param>
        public virtual void WriteSetCfRowCount(IndentedTextWriter writer, Procedure procedure, ProcedureStatement statement, string rowCountValue)
        {
            writer.Write("SET CF_ROW_COUNT := ");
            writer.Write(rowCountValue);
            writer.WriteLine(";");
        }

        /// <summary>
        /// Writes a column name to the specified writer.
        /// </summary>
        /// <param name="writer">The writer to which the column name is written.</param>
        /// <param name="procedureOrView">The procedure or the view.</param>
        /// <param name="statement">The procedure statement.</param>
        /// <param name="columnName">Name of the column.</param>
        /// <param name="tableName">Name of the table containing the column.</param>
        /// <param name="schemaName">Name of the schema containing the table.</param>
        public override void WriteColumnName(IndentedTextWriter writer, object procedureOrView, ProcedureStatement statement, string columnName, string tableName, string schemaName)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            if (columnName == null)
            {
                throw new ArgumentNullException("columnName");
            }

            if (tableName != null)
            {
                // A schema prefix is written only when a table name is present and schema
                // production is on; a null tableName gives a bare column name.
                if (schemaName != null && Producer.MustProduceSchemas)
                {
                    writer.Write(Producer.EscapeIdentifier(schemaName));
                    writer.Write('.');
                }
                writer.Write(Producer.EscapeIdentifier(tableName));
                writer.Write('.');
            }
            writer.Write(Producer.EscapeIdentifier(columnName));
        }
    }
}
