/*
 * Generates delete statements for a relation procedure in which each nullable parameter needs its
 * own WHERE shape. It builds a tree of nested if blocks that tests each nullable parameter for
 * null in turn. Every leaf holds one delete whose condition is the relation primary-key match
 * ANDed with column = parameter for each parameter known to be non-null on that path. With n
 * nullable parameters there are 2^n delete statements; with none there is a single delete on the
 * primary key alone.
 */
using System;
using System.Collections.Generic;
using GalreTo.Model;
using GalreTo.Model.Persistence;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using SytaRa.License;
internal class RelationDeleteStatementBuilder {
	private RelationDeleteStatementBuilder() {
	}
	public static void AddDeleteStatements(ProcedureBlockStatement block, Procedure procedure, TableRef tableRef) {
		// The procedure's nullable parameters are branched on one by one; the equalities start
		// empty, and each parameter adds its own in the branch where it is set.
		ParameterCollection nullableParameters = procedure.NullableParameters;
		ParameterCollection equalParameters = new ParameterCollection(null);
		AddNullCheckedStatements(block, procedure, tableRef, nullableParameters, equalParameters);
	}
	/// <summary>
	/// With two nullable parameters A and B, the A-is-null branch checks B and deletes by key, or
	/// by key AND B. The A-not-null branch deletes by key AND A, or by key AND A AND B. The lists
	/// are cloned at each step so sibling branches never share or alter each other's equalities.
	/// </summary>
	private static ProcedureBlockStatement AddNullCheckedStatements(ProcedureBlockStatement block, Procedure procedure, TableRef tableRef, ParameterCollection remaining, ParameterCollection equalParameters) {
		if ((remaining.Count == 0)) {
			block.Statements.Add(CreateDeleteStatement(block, procedure, tableRef, equalParameters));
			return block;
		}
		ProcedureBlockStatement elseBlock = new ProcedureBlockStatement(procedure);
		ProcedureBlockStatement thenBlock = new ProcedureBlockStatement(procedure);
		Parameter parameter = remaining[0];
		ProcedureIfStatement ifStatement = new ProcedureIfStatement(block, ProcedureConditionStatement.CreateIsNull(block, parameter), thenBlock, elseBlock);
		block.Statements.Add(ifStatement);
		ParameterCollection rest = remaining.Clone();
		rest.RemoveAt(0);
		ParameterCollection nullEqualParameters = equalParameters.Clone();
		nullEqualParameters.Remove(parameter);
		ProcedureBlockStatement nestedThenBlock;
		// On the last parameter the delete goes straight into the branch instead of into a nested
		// block.
		if ((remaining.Count == 1)) {
			thenBlock.Statements.Add(CreateDeleteStatement(thenBlock, procedure, tableRef, nullEqualParameters));
		}
		else {
			nestedThenBlock = new ProcedureBlockStatement(procedure);
			AddNullCheckedStatements(nestedThenBlock, procedure, tableRef, rest, nullEqualParameters);
			thenBlock.Statements.Add(nestedThenBlock);
		}
		ParameterCollection notNullEqualParameters = equalParameters.Clone();
		notNullEqualParameters.Add(parameter);
		if ((remaining.Count == 1)) {
			elseBlock.Statements.Add(CreateDeleteStatement(elseBlock, procedure, tableRef, notNullEqualParameters));
		}
		else {
			ProcedureBlockStatement nestedElseBlock = new ProcedureBlockStatement(procedure);
			AddNullCheckedStatements(nestedElseBlock, procedure, tableRef, rest, notNullEqualParameters);
			elseBlock.Statements.Add(nestedElseBlock);
		}
		return block;
	}
	private static ProcedureDeleteStatement CreateDeleteStatement(ProcedureStatement parent, Procedure procedure, TableRef tableRef, IEnumerable<Parameter> parameters) {
		// Each equality wraps the previous condition, giving a left-nested chain such as (key AND
		// A) AND B.
		ProcedureExpressionStatement where = ProcedureExpressionStatement.CreateRelationPrimaryKeyWhere(parent, procedure.Table, tableRef, procedure);
		foreach (Parameter parameter in parameters) {
			where = new ProcedureExpressionStatement(parent, ProcedureOperationType.And, where, new ProcedureExpressionStatement(parent, ProcedureOperationType.Equals, new TableRefColumn(parameter.Column, null), parameter));
		}
		{
			ProcedureDeleteStatement deleteStatement = new ProcedureDeleteStatement(parent, procedure.Table, where);
			return deleteStatement;
		}
	}
}
