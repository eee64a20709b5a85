/*
 * Builds the body of a DELETE procedure that branches on whether each nullable parameter is null.
 * AppendDelete starts a recursion over the nullable parameters. Each BuildDelete step takes the
 * first one and emits an IF testing it for null. It then recurses on the rest in both branches:
 * the null branch leaves that parameter out of the equality list and the else branch adds it. Each
 * leaf is a DELETE whose WHERE is the relation's primary-key condition ANDed with one equality per
 * collected parameter, so n nullable parameters give 2^n DELETE statements.
 */
#region Using directives

using System.Collections.Generic;
using GalreTo.Model.Persistence;

#endregion

/// <summary>Provides procedure utilities.</summary>
internal class ProcedureBuilder
{
    #region Constructors and Destructors

    /// <summary>Initializes a new instance of the ProcedureBuilder class.</summary>
    private ProcedureBuilder()
    {
    }

    #endregion

    #region Methods

    /// <summary>Builds a <c>DELETE</c> script for <paramref name="procedure"/>.</summary>
    /// <param name="blockStatement">Statements container.</param>
    /// <param name="procedure">Procedure to build.</param>
    /// <param name="table">Table reference.</param>
    public static void AppendDelete(ProcedureBlockStatement blockStatement, Procedure procedure, TableRef table)
    {
        // The recursion starts with the procedure's nullable parameters and no extra key
        // columns; each set parameter adds its own equality.
        ParameterCollection set = procedure.NullableParameters;
        ParameterCollection primaryKey = new ParameterCollection(null);
        // The recursion begins with an empty equality list, so the first branches add only what
        // their parameter contributes.
        BuildDelete(blockStatement, procedure, table, set, primaryKey);
    }

    /// <summary>Builds a <c>DELETE</c> script for <paramref name="procedure"/>.</summary>
    /// <param name="statement">Statements container.</param>
    /// <param name="procedure">Procedure to build.</param>
    /// <param name="table">Table reference.</param>
    /// <param name="set">Parameters.</param>
    /// <param name="primaryKey">Primary key parameters.</param>
    /// <returns>The statements container.</returns>
    private static ProcedureBlockStatement BuildDelete(ProcedureBlockStatement statement, Procedure procedure, TableRef table, ParameterCollection set, ParameterCollection primaryKey)
    {
        // With no nullable parameters left, a single DELETE is emitted. At the top level, with
        // none at all, it carries only the primary-key condition.
        if (set.Count == 0)
        {
            statement.Statements.Add(CreateDeleteStatement(statement, procedure, table, primaryKey));
            return statement;
        }
        ProcedureBlockStatement elseBlock = new ProcedureBlockStatement(procedure);
        ProcedureBlockStatement nullBlock = new ProcedureBlockStatement(procedure);
        Parameter parameter = set[0];

        ProcedureIfStatement ifStatement = new ProcedureIfStatement(statement
            , ProcedureConditionStatement.CreateIsNull(statement, parameter)
            , nullBlock
            , elseBlock);
        statement.Statements.Add(ifStatement);

        // Clones keep the two branches from sharing one collection. Here the first parameter is
        // dropped so the recursion moves to the next.
        ParameterCollection remaining = set.Clone();
        remaining.RemoveAt(0);

        // In the null branch the parameter gets no equality, because comparing a column to a null
        // value would not match any row.
        ParameterCollection withoutParameter = primaryKey.Clone();
        withoutParameter.Remove(parameter);

        // For the last parameter the DELETE goes straight into the branch; otherwise a nested
        // block holds the next IF. For parameters A and B the result is IF A IS NULL {IF B IS NULL
        // delete(key) ELSE delete(key, B)} ELSE {IF B IS NULL delete(key, A) ELSE delete(key, A,
        // B)}.
        if (set.Count == 1)
        {
            nullBlock.Statements.Add(CreateDeleteStatement(nullBlock, procedure, table, withoutParameter));
        }
        else
        {
            ProcedureBlockStatement nullNested = new ProcedureBlockStatement(procedure);
            BuildDelete(nullNested, procedure, table, remaining, withoutParameter);
            nullBlock.Statements.Add(nullNested);
        }

        // The else branch adds the parameter, so its column must equal the parameter's value in
        // every DELETE below it.
        ParameterCollection withParameter = primaryKey.Clone();
        withParameter.Add(parameter);

        if (set.Count == 1)
        {
            elseBlock.Statements.Add(CreateDeleteStatement(elseBlock, procedure, table, withParameter));
        }
        else
        {
            ProcedureBlockStatement elseNested = new ProcedureBlockStatement(procedure);
            BuildDelete(elseNested, procedure, table, remaining, withParameter);
            elseBlock.Statements.Add(elseNested);
        }
        return statement;
    }

    private static ProcedureDeleteStatement CreateDeleteStatement(ProcedureStatement parent, Procedure procedure, TableRef table, IEnumerable<Parameter> parameters)
    {
        // The condition starts from the primary-key match between the procedure's table and the
        // given table reference. Each parameter is then wrapped in as "previous AND column =
        // parameter", nesting to the left.
        ProcedureExpressionStatement where = ProcedureExpressionStatement.CreateRelationPrimaryKeyWhere(parent, procedure.Table, table, procedure);
        foreach (Parameter parameter in parameters)
        {
            where = new ProcedureExpressionStatement(parent, ProcedureOperationType.And, where, new ProcedureExpressionStatement(parent, ProcedureOperationType.Equals, new TableRefColumn(parameter.Column, null), parameter));
        }

        // The DELETE targets the procedure's own table, while the table reference only shapes the
        // primary-key condition.
        ProcedureDeleteStatement deleteStatement = new ProcedureDeleteStatement(parent, procedure.Table, where);
        return deleteStatement;
    }
    #endregion
}
