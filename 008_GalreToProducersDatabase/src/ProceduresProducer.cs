/*
 * Turns the model's procedures into create or drop script text. Write walks the project's
 * procedures, skips those that MustProduce rejects or a template handles, and calls WriteCreate or
 * WriteDrop. WriteCreate writes the header, the parameters and the body. The body is a statement
 * tree walked recursively: WriteStatement dispatches each statement kind to its own virtual
 * writer, and expressions recurse through WriteExpressionStatement. Everything shares one
 * IndentedTextWriter, so each writer that raises Indent lowers it again. Quoting, types, batch
 * ends, operations and comments come from the owning DatabaseProducer and its tables and instances
 * sub-producers.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Persistence;

namespace GalreTo.Producers.Database
{
    /// <summary>
    /// Writes the stored procedures scripts of a database producer. The statements of a
    /// procedure body are written by one virtual method per statement kind, which the dialects
    /// override.
    /// </summary>
    public class ProceduresProducer : SubDatabaseProducer
    {
        public ProceduresProducer(DatabaseProducer producer)
            : base(producer)
        {
        }

        public override ScriptType ScriptType
        {
            get
            {
                // Write passes this value to RunTemplate, so templates are looked up for the
                // procedures script.
                return ScriptType.Procedures;
            }
        }

        /// <summary>
        /// Gets the format of a parameter declaration: {0} name, {1} data type, {2} size,
        /// {3} default value, {4} direction.
        /// </summary>
        public virtual string ParameterFormat
        {
            get
            {
                // Base order is name, type, size, default, direction. For example "id", " int",
                // "(4)", null and " OUT" give id int(4) OUT, because string.Format writes a null
                // argument as nothing.
                return "{0}{1}{2}{3}{4}";
            }
        }

        #region Procedures

        /// <summary>
        /// Tells if a procedure is produced: its table (when it has one) must be produced and the
        /// procedure's "produce" attribute must not turn it off.
        /// </summary>
        public virtual bool MustProduce(Procedure procedure)
        {
            // A null procedure is simply not produced rather than treated as an error.
            if (procedure == null)
                return false;

            // A procedure bound to a table is skipped whenever that table is not produced,
            // whatever its own attribute says. A procedure with no table depends only on the
            // attribute.
            if (procedure.Table != null && !Producer.TablesProducer.MustProduce(procedure.Table))
                return false;

            // The "produce" attribute defaults to true when absent, so procedures are produced
            // unless they are explicitly turned off.
            return Producer.GetXmlAttribute<bool>(procedure, "produce", true);
        }

        /// <summary>
        /// Gets the full name of a procedure: "schema.name" when schemas are produced and the
        /// table has one, else the name.
        /// </summary>
        public virtual string GetFullName(Procedure procedure)
        {
            if (procedure == null)
                throw new ArgumentNullException("procedure");

            string name = Producer.EscapeIdentifier(procedure.Name);
            // The schema prefix needs all three conditions: schemas are produced, there is a
            // table, and the table's schema is non-empty. For example, table schema Sales and
            // procedure Load give the escaped Sales, a dot, then the escaped Load; otherwise only
            // the escaped name is returned.
            if (Producer.MustProduceSchemas && procedure.Table != null && !string.IsNullOrEmpty(procedure.Table.Schema))
                return Producer.EscapeIdentifier(procedure.Table.Schema) + "." + name;

            return name;
        }

        /// <summary>
        /// Writes the create or drop script of every produced procedure.
        /// </summary>
        public override bool Write(IndentedTextWriter writer, ScriptSubType subType)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Any other sub-type returns false and writes nothing. Create and Drop return true
            // even when no procedure qualifies.
            if (subType != ScriptSubType.Create && subType != ScriptSubType.Drop)
                return false;

            foreach (Procedure procedure in Project.Database.Procedures)
            {
                if (!MustProduce(procedure))
                    continue;

                // When RunTemplate returns true for this procedure, script type and sub-type, the
                // built-in writer is skipped for that procedure.
                if (Producer.RunTemplate(writer, procedure, ScriptType, subType))
                    continue;

                if (subType == ScriptSubType.Create)
                    WriteCreate(writer, procedure);
                else
                    WriteDrop(writer, procedure);
            }
            return true;
        }

        /// <summary>
        /// Writes "DROP PROCEDURE name;".
        /// </summary>
        public virtual void WriteDrop(IndentedTextWriter writer, Procedure procedure)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (procedure == null)
                throw new ArgumentNullException("procedure");

            // The semicolon ends the statement itself; WriteBatchEnd then adds whatever the
            // dialect uses to close a batch.
            writer.WriteLine("DROP PROCEDURE " + GetFullName(procedure) + ";");
            Producer.WriteBatchEnd(writer);
        }

        /// <summary>
        /// Writes "CREATE PROCEDURE name".
        /// </summary>
        public virtual void WriteHeader(IndentedTextWriter writer, Procedure procedure)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (procedure == null)
                throw new ArgumentNullException("procedure");

            // Writes only the first line; WriteCreate adds the parameter list and the body after
            // it.
            writer.WriteLine("CREATE PROCEDURE " + GetFullName(procedure));
        }

        /// <summary>
        /// Ends the procedure's batch.
        /// </summary>
        public virtual void WriteFooter(IndentedTextWriter writer, Procedure procedure)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Each procedure ends its own batch, so the next procedure's CREATE is never part of
            // it.
            Producer.WriteBatchEnd(writer);
        }

        /// <summary>
        /// Writes the create statement of a procedure: header, parameter list, body, footer.
        /// </summary>
        public virtual void WriteCreate(IndentedTextWriter writer, Procedure procedure)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (procedure == null)
                throw new ArgumentNullException("procedure");

            // The order is fixed: header, parenthesised parameters, AS, body start, statements,
            // body end and footer. Subclasses that override one piece rely on this sequence.
            WriteHeader(writer, procedure);
            // The parentheses are written even with no parameters, giving an empty ().
            writer.WriteLine("(");
            writer.Indent++;
            int count = 0;
            foreach (Parameter parameter in procedure.Parameters)
            {
                // Before each parameter after the first, a comma ends the previous line, so no
                // trailing comma appears; the WriteLine after the loop ends the last parameter's
                // line.
                if (count > 0)
                    writer.WriteLine(",");
                count++;
                WriteParameter(writer, parameter);
            }
            writer.Indent--;
            writer.WriteLine();
            writer.WriteLine(")");
            writer.WriteLine("AS");
            WriteBodyStart(writer, procedure);
            WriteBody(writer, procedure);
            WriteBodyEnd(writer, procedure);
            WriteFooter(writer, procedure);
        }

        public virtual void WriteBodyStart(IndentedTextWriter writer, Procedure procedure)
        {
            // The Access producer's WriteBegin and WriteEnd are empty, so its bodies have no block
            // around them.
            Producer.WriteBegin(writer);
        }

        public virtual void WriteBodyEnd(IndentedTextWriter writer, Procedure procedure)
        {
            Producer.WriteEnd(writer);
        }

        /// <summary>
        /// Writes the statements of the procedure's body.
        /// </summary>
        public virtual void WriteBody(IndentedTextWriter writer, Procedure procedure)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (procedure == null)
                throw new ArgumentNullException("procedure");

            // A procedure without a body still gets its header, its parameter list and AS.
            if (procedure.Body != null)
                WriteStatement(writer, procedure, procedure.Body);
        }

        #endregion

        #region Parameters

        /// <summary>
        /// Returns the parameters ordered by name (ordinal), the order used to call a procedure
        /// by position.
        /// </summary>
        public virtual IEnumerable<Parameter> SortParameterCollection(ParameterCollection parameters)
        {
            if (parameters == null)
                throw new ArgumentNullException("parameters");

            // Sorts a copy, so the model's collection keeps its own order.
            List<Parameter> list = new List<Parameter>(parameters);
            // The comparison is ordinal, so uppercase sorts before lowercase, e.g. Zip before age.
            // List.Sort is not stable, so duplicate names come out in no guaranteed order.
            list.Sort(delegate(Parameter x, Parameter y) { return string.CompareOrdinal(x.Name, y.Name); });
            return list;
        }

        public virtual void WriteParameter(IndentedTextWriter writer, Parameter parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("parameter");

            // Pulls the type, size and default for this parameter from the producer and forwards
            // them to the full overload.
            WriteParameter(writer, parameter, parameter.Name, Producer.GetDataType(parameter), Producer.GetSize(parameter), Producer.GetDefaultValue(parameter), parameter.Direction);
        }

        /// <summary>
        /// Writes a parameter declaration through <see cref="ParameterFormat"/>.
        /// </summary>
        public virtual void WriteParameter(IndentedTextWriter writer, Parameter parameter, string name, string dataType, string size, string defaultValue, ParameterDirection direction)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Each token comes from its own virtual method and is placed by ParameterFormat, so a
            // dialect can reorder or drop tokens without changing this method; the Oracle
            // producer, for example, drops the size. A null token is written as nothing.
            writer.Write(string.Format(CultureInfo.InvariantCulture, ParameterFormat,
                GetParameterNameToken(parameter, name),
                GetParameterDataTypeToken(parameter, dataType),
                GetParameterSizeToken(parameter, size),
                GetParameterDefaultValueToken(parameter, defaultValue),
                GetParameterDirectionToken(parameter, direction)));
        }

        public virtual string GetParameterNameToken(Parameter parameter, string name)
        {
            // The name is only made a valid identifier, not escaped.
            return Producer.GetValidIdentifier(name);
        }

        public virtual string GetParameterDataTypeToken(Parameter parameter, string dataType)
        {
            // Each optional token carries its own leading space or brackets, so missing parts
            // vanish without leaving double spaces: int gives " int" and null gives null.
            return dataType == null ? null : " " + dataType;
        }

        public virtual string GetParameterSizeToken(Parameter parameter, string size)
        {
            // Size 50 gives "(50)", and no size gives nothing.
            return size == null ? null : "(" + size + ")";
        }

        public virtual string GetParameterDefaultValueToken(Parameter parameter, string defaultValue)
        {
            // A default of 0 gives " = 0", and no default gives nothing.
            return defaultValue == null ? null : " = " + defaultValue;
        }

        public virtual string GetParameterDirectionToken(Parameter parameter, ParameterDirection direction)
        {
            // Input, ReturnValue and any other direction give null, so no mode keyword is written.
            switch (direction)
            {
                case ParameterDirection.Output:
                    return " OUT";
                case ParameterDirection.InputOutput:
                    return " INOUT";
            }
            return null;
        }

        /// <summary>
        /// Writes a reference to a parameter inside a procedure body.
        /// </summary>
        public virtual void WriteParameterReference(IndentedTextWriter writer, Procedure procedure, ProcedureStatement statement, string name)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Uses the same valid identifier as GetParameterNameToken, so references in the body
            // match the declarations.
            writer.Write(Producer.GetValidIdentifier(name));
        }

        #endregion

        #region Names

        public void WriteColumnName(IndentedTextWriter writer, string columnName)
        {
            // With no procedure, statement, table or schema, only the bare column name is written.
            WriteColumnName(writer, null, null, columnName, null, null);
        }

        public void WriteColumnName(IndentedTextWriter writer, Column column)
        {
            if (column == null)
                throw new ArgumentNullException("column");

            WriteColumnName(writer, column.Name);
        }

        /// <summary>
        /// Writes a column of a table reference, prefixed by the reference's alias or table.
        /// </summary>
        public virtual void WriteColumnName(IndentedTextWriter writer, object procedureOrView, ProcedureStatement statement, TableRefColumn refColumn)
        {
            if (refColumn == null)
                throw new ArgumentNullException("refColumn");

            Table table = refColumn.Column.Table;
            // When the reference has an Index above zero, the reference's full name from
            // TablesProducer is the prefix and the column is written with no table or schema.
            // Otherwise the column's own table and schema are passed down.
            if (refColumn.TableRef != null && refColumn.TableRef.Index > 0)
            {
                writer.Write(Producer.TablesProducer.GetFullName(refColumn.TableRef));
                writer.Write('.');
                WriteColumnName(writer, procedureOrView, statement, refColumn.Column.Name, null, null);
                return;
            }

            // A column with no table gets only its bare name, because a null table makes the inner
            // overload skip both prefixes.
            WriteColumnName(writer, procedureOrView, statement, refColumn.Column.Name, table != null ? table.Name : null, table != null ? table.Schema : null);
        }

        /// <summary>
        /// Writes the name of an order-by column that matches no column (written as it is).
        /// </summary>
        public virtual void WriteColumnName(IndentedTextWriter writer, object procedureOrView, ProcedureStatement statement, OrderByColumn orderBy)
        {
            if (orderBy == null)
                throw new ArgumentNullException("orderBy");

            // The order-by name is written alone as the column name, with no prefix.
            WriteColumnName(writer, procedureOrView, statement, orderBy.Name, null, null);
        }

        /// <summary>
        /// Writes "schema.table.column"; the schema and table parts only when given.
        /// </summary>
        public virtual void WriteColumnName(IndentedTextWriter writer, object procedureOrView, ProcedureStatement statement, string columnName, string tableName, string schemaName)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (columnName == null)
                throw new ArgumentNullException("columnName");

            // The schema is written only together with a table, and only when the producer
            // produces schemas. For example, (Id, Person, Sales) gives Sales.Person.Id with
            // schemas on and Person.Id with them off, while (Id, null, Sales) gives just Id. The
            // parts are written as given; escaping, where a dialect needs it, happens in overrides
            // such as the Oracle one.
            if (tableName != null)
            {
                if (schemaName != null && Producer.MustProduceSchemas)
                {
                    writer.Write(schemaName);
                    writer.Write('.');
                }
                writer.Write(tableName);
                writer.Write('.');
            }
            writer.Write(columnName);
        }

        /// <summary>
        /// Gets the join keyword before "JOIN".
        /// </summary>
        public virtual string GetJoinType(ProcedureJoinType joinType)
        {
            // Every join type other than the three outer ones, an undefined one included, becomes
            // INNER.
            switch (joinType)
            {
                case ProcedureJoinType.LeftOuter:
                    return "LEFT OUTER";
                case ProcedureJoinType.RightOuter:
                    return "RIGHT OUTER";
                case ProcedureJoinType.FullOuter:
                    return "FULL OUTER";
                default:
                    return "INNER";
            }
        }

        #endregion

        #region Procedure calls

        public virtual void WriteProcedureCallBegin(IndentedTextWriter writer, Procedure procedure)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (procedure == null)
                throw new ArgumentNullException("procedure");

            // The trailing space leaves room for the arguments; WriteProcedureCallEnd only adds
            // the semicolon and the line break.
            writer.Write("EXECUTE " + GetFullName(procedure) + " ");
        }

        public virtual void WriteProcedureCallParameterSet(IndentedTextWriter writer, string name)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Writes "name = ", so the value written next is bound to that parameter by name.
            writer.Write(Producer.GetValidIdentifier(name) + " = ");
        }

        public virtual void WriteProcedureCallEnd(IndentedTextWriter writer, Procedure procedure)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            writer.WriteLine(";");
        }

        #endregion

        #region Statements

        /// <summary>
        /// Writes a statement of a procedure body by its kind.
        /// </summary>
        public virtual void WriteStatement(IndentedTextWriter writer, Procedure procedure, ProcedureStatement statement)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            // A null statement writes nothing, so optional parts such as a missing true branch or
            // argument can be passed straight in.
            if (statement == null)
                return;

            // The kinds are tested in this order, so a type that also matches a later kind is
            // handled by the earlier branch. An unknown kind is not an error; it becomes a comment
            // written through WriteComment with its flag set.
            if (statement is ProcedureBlockStatement)
                WriteBlockStatement(writer, procedure, (ProcedureBlockStatement)statement);
            else if (statement is ProcedureCommentStatement)
                Producer.WriteComment(writer, ((ProcedureCommentStatement)statement).Text);
            else if (statement is ProcedureIfStatement)
                WriteIfStatement(writer, procedure, (ProcedureIfStatement)statement);
            else if (statement is ProcedureSelectStatement)
                WriteSelectStatement(writer, procedure, (ProcedureSelectStatement)statement);
            else if (statement is ProcedureInsertStatement)
                WriteInsertStatement(writer, procedure, (ProcedureInsertStatement)statement);
            else if (statement is ProcedureUpdateStatement)
                WriteUpdateStatement(writer, procedure, (ProcedureUpdateStatement)statement);
            else if (statement is ProcedureDeleteStatement)
                WriteDeleteStatement(writer, procedure, (ProcedureDeleteStatement)statement);
            else if (statement is ProcedureCountStatement)
                WriteCountStatement(writer, procedure, (ProcedureCountStatement)statement);
            else if (statement is ProcedureRaiseStatement)
                WriteRaiseStatement(writer, procedure, (ProcedureRaiseStatement)statement);
            else if (statement is ProcedureTransactionStatement)
                WriteTransactionStatement(writer, procedure, (ProcedureTransactionStatement)statement);
            else if (statement is ProcedureExecuteStatement)
                WriteExecuteStatement(writer, procedure, (ProcedureExecuteStatement)statement);
            else if (statement is ProcedureExpressionStatement)
                WriteExpressionStatement(writer, procedure, (ProcedureExpressionStatement)statement);
            else
                Producer.WriteComment(writer, "Unhandled statement " + statement.GetType().Name, true);
        }

        public virtual void WriteBlockStatement(IndentedTextWriter writer, Procedure procedure, ProcedureBlockStatement block)
        {
            if (block == null)
                throw new ArgumentNullException("block");

            // Each child goes back through WriteStatement, so nested blocks and mixed kinds are
            // handled recursively; an empty block writes nothing.
            foreach (ProcedureStatement statement in block.Statements)
            {
                WriteStatement(writer, procedure, statement);
            }
        }

        /// <summary>
        /// Writes "IF condition THEN ... [ELSE ...] END IF;".
        /// </summary>
        public virtual void WriteIfStatement(IndentedTextWriter writer, Procedure procedure, ProcedureIfStatement statement)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (statement == null)
                throw new ArgumentNullException("statement");

            writer.Write("IF ");
            // The condition is written inline after IF, and each branch is written one indent
            // deeper.
            WriteExpressionStatement(writer, procedure, statement.ConditionStatement);
            writer.WriteLine(" THEN");
            writer.Indent++;
            WriteStatement(writer, procedure, statement.TrueStatement);
            writer.Indent--;
            // ELSE appears only when there is a false branch; a null true branch leaves the THEN
            // part empty.
            if (statement.FalseStatement != null)
            {
                writer.WriteLine("ELSE");
                writer.Indent++;
                WriteStatement(writer, procedure, statement.FalseStatement);
                writer.Indent--;
            }
            writer.WriteLine("END IF;");
        }

        public virtual void WriteTransactionStatement(IndentedTextWriter writer, Procedure procedure, ProcedureTransactionStatement statement)
        {
            if (statement == null)
                throw new ArgumentNullException("statement");

            // The operation is written before the RETURN, so a commit or rollback takes effect
            // before the procedure leaves.
            WriteTransactionOperation(writer, statement, statement.Operation);
            if (statement.ExitProcedure)
                WriteExitProcedure(writer, procedure, statement);
        }

        public virtual void WriteTransactionOperation(IndentedTextWriter writer, ProcedureStatement statement, ProcedureTransactionOperationType operation)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Any operation other than Begin, Commit and Rollback writes nothing.
            switch (operation)
            {
                case ProcedureTransactionOperationType.Begin:
                    writer.WriteLine("BEGIN TRANSACTION;");
                    break;
                case ProcedureTransactionOperationType.Commit:
                    writer.WriteLine("COMMIT;");
                    break;
                case ProcedureTransactionOperationType.Rollback:
                    writer.WriteLine("ROLLBACK;");
                    break;
            }
        }

        public virtual void WriteExitProcedure(IndentedTextWriter writer, Procedure procedure, ProcedureStatement statement)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // A bare RETURN with no value, used both by transaction statements and by
            // WriteRaiseStatement.
            writer.WriteLine("RETURN;");
        }

        /// <summary>
        /// The generic producer has no way to raise an error: it writes a warning comment and
        /// leaves the procedure.
        /// </summary>
        public virtual void WriteRaiseStatement(IndentedTextWriter writer, Procedure procedure, ProcedureRaiseStatement statement)
        {
            if (statement == null)
                throw new ArgumentNullException("statement");

            // The raise value appears only in the comment; the RETURN that follows stops the
            // procedure at the point where the error would have been raised.
            Producer.WriteComment(writer, "Raise " + statement.Raise + " is not supported by this producer.", true);
            WriteExitProcedure(writer, procedure, statement);
        }

        /// <summary>
        /// Writes "EXECUTE name arguments;".
        /// </summary>
        public virtual void WriteExecuteStatement(IndentedTextWriter writer, Procedure procedure, ProcedureExecuteStatement statement)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (statement == null)
                throw new ArgumentNullException("statement");

            // The procedure name is written as stored, without escaping. Arguments follow with one
            // space before the first and ", " between the others, e.g. EXECUTE p 1, 2; with no
            // arguments the result is just EXECUTE p;.
            writer.Write("EXECUTE " + statement.ProcedureName);
            int count = 0;
            foreach (ProcedureStatement argument in statement.Arguments)
            {
                writer.Write(count > 0 ? ", " : " ");
                count++;
                WriteStatement(writer, procedure, argument);
            }
            writer.WriteLine(";");
        }

        public virtual void WriteFunction(IndentedTextWriter writer, Procedure procedure, ProcedureStatement statement, ProcedureFunctionType function)
        {
            // Only the function type is passed on; the statement itself is not read here.
            Producer.WriteFunction(writer, function);
        }

        /// <summary>
        /// Writes a literal the way the dialect writes instance values (as the views producer
        /// does).
        /// </summary>
        public virtual void WriteLiteral(IndentedTextWriter writer, Procedure procedure, ProcedureExpressionStatement statement, object literal)
        {
            // Null is passed for the other arguments, so procedure literals are formatted the same
            // way as instance data values.
            Producer.InstancesProducer.WriteValue(writer, null, literal, null);
        }

        /// <summary>
        /// Writes an expression: function, literal, parameter, column, or an operation on a left
        /// and a right expression.
        /// </summary>
        public virtual void WriteExpressionStatement(IndentedTextWriter writer, Procedure procedure, ProcedureExpressionStatement statement)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            // A null expression writes nothing, so a missing condition or operand leaves a gap
            // rather than throwing.
            if (statement == null)
                return;

            // The order of tests decides the output. IN lists, comma lists and CASE sets come
            // first, then snippets, functions, literals, parameters and columns; only an
            // expression that is none of these is treated as an operation.
            if (statement is ProcedureInStatement)
            {
                WriteInStatement(writer, procedure, (ProcedureInStatement)statement);
                return;
            }

            // Each item goes through WriteStatement, so items may be any statement kind, separated
            // by ", ".
            if (statement is ProcedureMultipleExpressionStatement)
            {
                int count = 0;
                foreach (ProcedureStatement expression in ((ProcedureMultipleExpressionStatement)statement).Expressions)
                {
                    if (count > 0)
                        writer.Write(", ");
                    count++;
                    WriteStatement(writer, procedure, expression);
                }
                return;
            }

            ProcedureSetStatement set = statement as ProcedureSetStatement;
            // A set is written as CASE only when it has case items; otherwise it falls through and
            // is written like any other expression.
            if (set != null && set.Case.Count > 0)
            {
                WriteCaseStatement(writer, procedure, set);
                return;
            }

            // The snippet's literal is written raw, with no quoting, and this check runs before
            // the general function check below.
            if (statement.Function == ProcedureFunctionType.Snippet)
            {
                writer.Write(statement.Literal);
                return;
            }

            if (statement.Function != ProcedureFunctionType.Undefined)
            {
                WriteFunction(writer, procedure, statement, statement.Function);
                return;
            }

            // Literals are tested after functions, so a statement that has both a function and a
            // literal is written as the function.
            if (statement.IsLiteral)
            {
                WriteLiteral(writer, procedure, statement, statement.Literal);
                return;
            }

            if (statement.Parameter != null)
            {
                WriteParameterReference(writer, procedure, statement, statement.Parameter.Name);
                return;
            }

            if (statement.RefColumn != null)
            {
                WriteColumnName(writer, procedure, statement, statement.RefColumn);
                return;
            }

            // An expression with no left operand and none of the forms above writes nothing.
            if (statement.LeftExpression == null)
                return;

            if (statement.RightExpression == null)
            {
                // unary operations (NOT, negation, aggregates)
                if (statement.Operation != ProcedureOperationType.Undefined)
                {
                    // A unary operation writes the producer's token for the operation, then the
                    // operand in parentheses. Without an operation, the left operand is written on
                    // its own as if it were the whole statement.
                    Producer.WriteOperation(writer, statement.Operation);
                    writer.Write("(");
                    WriteExpressionStatement(writer, procedure, statement.LeftExpression);
                    writer.Write(")");
                    return;
                }
                WriteExpressionStatement(writer, procedure, statement.LeftExpression);
                return;
            }

            // Only AND and OR are wrapped in parentheses, which keeps nested groupings intact. For
            // example (a = 1 OR b = 2) AND c = 3 comes out as ((a = 1 OR b = 2) AND c = 3), while
            // a comparison such as a = 1 stays bare.
            bool logical = statement.Operation == ProcedureOperationType.And || statement.Operation == ProcedureOperationType.Or;
            if (logical)
                writer.Write("(");
            WriteExpressionStatement(writer, procedure, statement.LeftExpression);
            writer.Write(" ");
            Producer.WriteOperation(writer, statement.Operation);
            writer.Write(" ");
            WriteExpressionStatement(writer, procedure, statement.RightExpression);
            if (logical)
                writer.Write(")");
        }

        /// <summary>
        /// Writes "left IN (e1, e2, ...)".
        /// </summary>
        public virtual void WriteInStatement(IndentedTextWriter writer, Procedure procedure, ProcedureInStatement statement)
        {
            if (statement == null)
                throw new ArgumentNullException("statement");

            // The left side is written as an expression and each list item as any statement kind;
            // an empty list gives x IN ().
            WriteExpressionStatement(writer, procedure, statement.LeftExpression);
            writer.Write(" IN (");
            int count = 0;
            foreach (ProcedureStatement expression in statement.Expressions)
            {
                if (count > 0)
                    writer.Write(", ");
                count++;
                WriteStatement(writer, procedure, expression);
            }
            writer.Write(")");
        }

        /// <summary>
        /// Writes "CASE WHEN c THEN v ... [ELSE e] END [AS name]".
        /// </summary>
        public virtual void WriteCaseStatement(IndentedTextWriter writer, Procedure procedure, ProcedureSetStatement statement)
        {
            if (statement == null)
                throw new ArgumentNullException("statement");

            writer.Write("CASE");
            foreach (ProcedureStatement item in statement.Case)
            {
                // Only if-statements in the case list become WHEN arms; any other item is skipped
                // without a trace.
                ProcedureIfStatement when = item as ProcedureIfStatement;
                if (when == null)
                    continue;

                writer.Write(" WHEN ");
                WriteExpressionStatement(writer, procedure, when.ConditionStatement);
                writer.Write(" THEN ");
                WriteStatement(writer, procedure, when.TrueStatement);
            }
            // The set's RightExpression serves as the ELSE value, and the alias follows END.
            if (statement.RightExpression != null)
            {
                writer.Write(" ELSE ");
                WriteExpressionStatement(writer, procedure, statement.RightExpression);
            }
            writer.Write(" END");
            if (statement.As != null)
                WriteAsStatement(writer, procedure, statement);
        }

        /// <summary>
        /// Writes " AS alias".
        /// </summary>
        public virtual void WriteAsStatement(IndentedTextWriter writer, Procedure procedure, ProcedureSetStatement statement)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            // Callers must call this only when As is set; otherwise it throws.
            if (statement == null || statement.As == null)
                throw new ArgumentException(null, "statement");

            writer.Write(" AS ");
            // A string literal alias is escaped as an identifier, so Total becomes [Total] with
            // the Access producer. Any other alias is written as an expression.
            if (statement.As.IsLiteral && statement.As.Literal is string)
            {
                writer.Write(Producer.EscapeIdentifier((string)statement.As.Literal));
                return;
            }
            WriteExpressionStatement(writer, procedure, statement.As);
        }

        /// <summary>
        /// Writes " WHERE condition" when there is a condition.
        /// </summary>
        public virtual void WriteWhere(IndentedTextWriter writer, Procedure procedure, ProcedureStatement statement, ProcedureExpressionStatement where)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (where == null)
                return;

            // WHERE starts on a new line. The condition is a single expression, so compound
            // conditions arrive as nested AND and OR expressions.
            writer.WriteLine();
            writer.Write("WHERE ");
            WriteExpressionStatement(writer, procedure, where);
        }

        /// <summary>
        /// Writes the joins of a statement, nested joins after their parent.
        /// </summary>
        public virtual void WriteJoins(IndentedTextWriter writer, Procedure procedure, ProcedureStatementCollection joins)
        {
            // A null join collection writes nothing; this is also where recursion into nested
            // joins stops.
            if (joins == null)
                return;

            foreach (ProcedureStatement statement in joins)
            {
                ProcedureJoinStatement join = statement as ProcedureJoinStatement;
                // Items in the collection that are not joins are skipped.
                if (join == null)
                    continue;

                writer.WriteLine();
                writer.Write(GetJoinType(join.JoinType) + " JOIN ");
                Producer.TablesProducer.WriteTableName(writer, join.ReferencedTable);
                // The reference's full name is added after the table name only when its Index is
                // above zero. This is the same condition under which WriteColumnName uses that
                // name as a column prefix.
                if (join.TableRef != null && join.TableRef.Index > 0)
                    writer.Write(" " + Producer.TablesProducer.GetFullName(join.TableRef));
                writer.Write(" ON ");
                WriteExpressionStatement(writer, procedure, join.Condition);
                // Nested joins are written right after their parent's ON condition, depth first.
                WriteJoins(writer, procedure, join.Joins);
            }
        }

        #endregion

        #region Select

        /// <summary>
        /// Writes what comes between SELECT and the selected columns. Nothing by default.
        /// </summary>
        public virtual void WriteSelectBeforeSets(IndentedTextWriter writer, Procedure procedure, ProcedureSelectStatement statement)
        {
        }

        /// <summary>
        /// Writes what comes after the query (row limits). Nothing by default.
        /// </summary>
        public virtual void WriteAfterSelectStatement(IndentedTextWriter writer, Procedure procedure, ProcedureSelectStatement statement)
        {
        }

        /// <summary>
        /// Writes the selected columns: the select's sets, or every column of its first table.
        /// </summary>
        public virtual void WriteSelectSets(IndentedTextWriter writer, Procedure procedure, ProcedureSelectStatement statement)
        {
            if (statement == null)
                throw new ArgumentNullException("statement");

            int count = 0;
            foreach (ProcedureStatement item in statement.Set)
            {
                if (count > 0)
                    writer.Write(", ");
                count++;

                // A set without case arms writes its RightExpression, or its LeftExpression when
                // the right one is null, followed by any alias. Every other item goes through
                // WriteStatement.
                ProcedureSetStatement set = item as ProcedureSetStatement;
                if (set != null && set.Case.Count == 0)
                {
                    WriteExpressionStatement(writer, procedure, set.RightExpression ?? set.LeftExpression);
                    if (set.As != null)
                        WriteAsStatement(writer, procedure, set);
                    continue;
                }
                WriteStatement(writer, procedure, item);
            }

            // With no sets, every column of the first table is listed with its table and schema
            // prefix. For example, table Person with columns Id and Name gives Person.Id,
            // Person.Name.
            if (count == 0 && statement.Tables.Count > 0)
            {
                foreach (Column column in statement.Tables[0].Columns)
                {
                    if (count > 0)
                        writer.Write(", ");
                    count++;
                    WriteColumnName(writer, procedure, statement, column.Name, column.Table.Name, column.Table.Schema);
                }
            }

            // Falls back to * when there are neither sets nor a first table with columns.
            if (count == 0)
                writer.Write("*");
        }

        /// <summary>
        /// Writes "SELECT [DISTINCT] columns FROM table joins WHERE ... ORDER BY ...;".
        /// </summary>
        public virtual void WriteSelectStatement(IndentedTextWriter writer, Procedure procedure, ProcedureSelectStatement statement)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (statement == null)
                throw new ArgumentNullException("statement");

            writer.Write("SELECT ");
            // DISTINCT needs both the statement's flag and the producer's AllowSelectDistinct;
            // otherwise it is left out.
            if (statement.IsDistinct && Producer.AllowSelectDistinct)
                writer.Write("DISTINCT ");
            // This hook sits right after SELECT and DISTINCT and before the columns, while
            // WriteAfterSelectStatement runs after ORDER BY and before the semicolon.
            WriteSelectBeforeSets(writer, procedure, statement);
            WriteSelectSets(writer, procedure, statement);
            // Only Tables[0] is written after FROM; further tables come in only through Joins.
            // With no table, the FROM clause is omitted entirely.
            if (statement.Tables.Count > 0)
            {
                writer.WriteLine();
                writer.Write("FROM ");
                Producer.TablesProducer.WriteTableName(writer, statement.Tables[0]);
                WriteJoins(writer, procedure, statement.Joins);
            }
            WriteWhere(writer, procedure, statement, statement.Where);
            WriteOrderBy(writer, procedure, statement);
            WriteAfterSelectStatement(writer, procedure, statement);
            writer.WriteLine(";");
        }

        /// <summary>
        /// Writes " ORDER BY c1 [DESC], ..." when the select has order-by columns.
        /// </summary>
        public virtual void WriteOrderBy(IndentedTextWriter writer, Procedure procedure, ProcedureSelectStatement statement)
        {
            // A null statement or an empty column list writes nothing, not even the line break.
            if (statement == null || statement.OrderByColumns.Count == 0)
                return;

            writer.WriteLine();
            writer.Write("ORDER BY ");
            int count = 0;
            foreach (OrderByColumn orderBy in statement.OrderByColumns)
            {
                if (count > 0)
                    writer.Write(", ");
                count++;
                // Columns bound to a model column go through the table-prefix logic; unbound ones
                // are written by name alone.
                if (orderBy.RefColumn != null)
                    WriteColumnName(writer, procedure, statement, orderBy.RefColumn);
                else
                    WriteColumnName(writer, procedure, statement, orderBy);
                // Only Descending writes a keyword; any other direction writes nothing, which SQL
                // treats as ascending.
                if (orderBy.Direction == OrderByDirection.Descending)
                    writer.Write(" DESC");
            }
        }

        /// <summary>
        /// Writes "SELECT COUNT(*) FROM table joins WHERE ...;".
        /// </summary>
        public virtual void WriteCountStatement(IndentedTextWriter writer, Procedure procedure, ProcedureCountStatement statement)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (statement == null)
                throw new ArgumentNullException("statement");

            // Counts the rows matched by the first table, its joins and the WHERE condition; no
            // ORDER BY is written.
            writer.Write("SELECT COUNT(*) FROM ");
            if (statement.Tables.Count > 0)
                Producer.TablesProducer.WriteTableName(writer, statement.Tables[0]);
            WriteJoins(writer, procedure, statement.Joins);
            WriteWhere(writer, procedure, statement, statement.Where);
            writer.WriteLine(";");
        }

        #endregion

        #region Insert, update, delete

        /// <summary>
        /// Writes the column list of an insert.
        /// </summary>
        public virtual void WriteInsertStatementSets(IndentedTextWriter writer, Procedure procedure, ProcedureInsertStatement statement)
        {
            if (statement == null)
                throw new ArgumentNullException("statement");

            int count = 0;
            foreach (ProcedureStatement item in statement.Set)
            {
                ProcedureSetStatement set = item as ProcedureSetStatement;
                // Sets without a left side are skipped here, and WriteInsertStatementValues skips
                // the same ones. This keeps the column list and the value list the same length and
                // in the same order.
                if (set == null || set.LeftExpression == null)
                    continue;

                if (count > 0)
                    writer.WriteLine(",");
                count++;
                // A column target is written by its bare name with no table prefix, since the
                // table is already named after INSERT INTO.
                if (set.LeftExpression.RefColumn != null)
                    WriteColumnName(writer, procedure, statement, set.LeftExpression.RefColumn.Column.Name, null, null);
                else
                    WriteExpressionStatement(writer, procedure, set.LeftExpression);
            }
        }

        /// <summary>
        /// Writes the values list of an insert, in the order of its column list.
        /// </summary>
        public virtual void WriteInsertStatementValues(IndentedTextWriter writer, Procedure procedure, ProcedureInsertStatement statement)
        {
            if (statement == null)
                throw new ArgumentNullException("statement");

            int count = 0;
            foreach (ProcedureStatement item in statement.Set)
            {
                ProcedureSetStatement set = item as ProcedureSetStatement;
                if (set == null || set.LeftExpression == null)
                    continue;

                if (count > 0)
                    writer.WriteLine(",");
                count++;
                // Writes the right side of each set kept by the same filter as the column list, so
                // each value lines up with its column.
                WriteExpressionStatement(writer, procedure, set.RightExpression);
            }
        }

        /// <summary>
        /// Writes "INSERT INTO table (columns) VALUES (values);".
        /// </summary>
        public virtual void WriteInsertStatement(IndentedTextWriter writer, Procedure procedure, ProcedureInsertStatement statement)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (statement == null)
                throw new ArgumentNullException("statement");

            writer.Write("INSERT INTO ");
            Producer.TablesProducer.WriteTableName(writer, statement.Table);
            // The column list and the value list each sit on indented lines inside their own
            // parentheses.
            writer.WriteLine(" (");
            writer.Indent++;
            WriteInsertStatementSets(writer, procedure, statement);
            writer.Indent--;
            writer.WriteLine(")");
            writer.WriteLine("VALUES (");
            writer.Indent++;
            WriteInsertStatementValues(writer, procedure, statement);
            writer.Indent--;
            writer.WriteLine(");");
        }

        /// <summary>
        /// Writes the "column = value" list of an update.
        /// </summary>
        public virtual void WriteUpdateStatementSets(IndentedTextWriter writer, Procedure procedure, ProcedureUpdateStatement statement)
        {
            if (statement == null)
                throw new ArgumentNullException("statement");

            int count = 0;
            foreach (ProcedureStatement item in statement.Set)
            {
                ProcedureSetStatement set = item as ProcedureSetStatement;
                // Uses the same filter as the insert lists: sets without a left side are skipped.
                if (set == null || set.LeftExpression == null)
                    continue;

                if (count > 0)
                    writer.WriteLine(",");
                count++;
                // The left side is written as a full expression, so a column keeps its table
                // prefix, unlike in the insert column list.
                WriteExpressionStatement(writer, procedure, set.LeftExpression);
                writer.Write(" = ");
                WriteExpressionStatement(writer, procedure, set.RightExpression);
            }
        }

        /// <summary>
        /// Writes "UPDATE table SET sets WHERE ...;".
        /// </summary>
        public virtual void WriteUpdateStatement(IndentedTextWriter writer, Procedure procedure, ProcedureUpdateStatement statement)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (statement == null)
                throw new ArgumentNullException("statement");

            writer.Write("UPDATE ");
            Producer.TablesProducer.WriteTableName(writer, statement.Table);
            writer.WriteLine(" SET");
            writer.Indent++;
            WriteUpdateStatementSets(writer, procedure, statement);
            writer.Indent--;
            // WHERE is optional; without it the update applies to every row.
            WriteWhere(writer, procedure, statement, statement.Where);
            writer.WriteLine(";");
        }

        /// <summary>
        /// Writes "DELETE FROM table WHERE ...;" for a single-table delete.
        /// </summary>
        public virtual void WriteDeleteStatement(IndentedTextWriter writer, Procedure procedure, ProcedureDeleteStatement statement)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");
            if (statement == null)
                throw new ArgumentNullException("statement");

            // Anything other than exactly one table, zero included, writes a warning comment
            // instead of a DELETE, and the procedure goes on with its next statement.
            if (statement.Tables.Count != 1)
            {
                Producer.WriteComment(writer, "Delete statement has an invalid number of tables:" + statement.Tables.Count, true);
                return;
            }

            writer.Write("DELETE FROM ");
            Producer.TablesProducer.WriteTableName(writer, statement.Tables[0]);
            WriteWhere(writer, procedure, statement, statement.Where);
            writer.WriteLine(";");
        }

        #endregion
    }
}
