/*
 * Builds the statements of a generated select, delete or count procedure body. AddBodyStatements
 * branches on whether each optional parameter is null, recursing until every combination has its
 * own body. CreateBodyStatement builds one body: the root statement, the return table, joins for
 * relation and association foreign keys, a WHERE clause from
 * ProcedureBodyExtensions.CreateConditions, and for selects the column list, static ordering and
 * dynamic sort columns, before calling Finish. The parameter collection handed to each body
 * decides which conditions survive in it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Persistence;
using GalreTo.Runtime;

namespace GalreTo.Model.Persistence
{
    /// <summary>
    /// Defines extension methods for generating persistence procedure body.
    /// </summary>
    internal static class ProcedureWithJoinsStatementExtensions
    {
        #region Methods

        /// <summary>
        /// Adds joins for the source table's foreign keys. Keys flagged Entity or RelatedEntity are
        /// added when they reference the destination table, Ascendant keys are always added, and
        /// RelatedProperty keys are added when they touch a parameter's column. Flags are tested
        /// one by one, so a constraint carrying several matching flags reaches AddConstraint once
        /// per flag.
        /// </summary>
        private static void AddManyToOneAssociationJoins(ProcedureWithJoinsStatement joins, Table sourceDataTable, Table destDataTable, ParameterCollection parameters)
        {
            foreach (Constraint cons in sourceDataTable.Constraints)
            {
                if(cons.ConstraintType == ConstraintType.ForeignKey)
                {
                    if ((cons.ForeignKeyFlags & ForeignKeyFlags.Entity) == ForeignKeyFlags.Entity)
                    {
                        if (destDataTable.IsEquivalent(cons.ReferencedTable))
                        {
                            joins.AddConstraint(cons, null, AddConstraintOptions.None);
                        }
                    }

                    if ((cons.ForeignKeyFlags & ForeignKeyFlags.RelatedEntity) == ForeignKeyFlags.RelatedEntity)
                    {
                        if (destDataTable.IsEquivalent(cons.ReferencedTable))
                        {
                            joins.AddConstraint(cons, null, AddConstraintOptions.None);
                        }
                    }

                    if ((cons.ForeignKeyFlags & ForeignKeyFlags.Ascendant) == ForeignKeyFlags.Ascendant)
                    {
                        joins.AddConstraint(cons, null, AddConstraintOptions.None);
                    }

                    if ((cons.ForeignKeyFlags & ForeignKeyFlags.RelatedProperty) == ForeignKeyFlags.RelatedProperty)
                    {
                        if (IsAssociationConstraint(cons, parameters))
                        {
                            joins.AddConstraint(cons, null, AddConstraintOptions.None);
                        }
                    }
                }
            }
        }

		/// <summary>
		/// Builds a nested IF per parameter, each testing whether that parameter is null. With n
		/// parameters this gives 2^n leaf bodies; for [a, b], both branches on a test b, giving
		/// four bodies. Each leaf receives a collection that includes or excludes each parameter,
		/// and conditions on excluded parameters are dropped.
		/// </summary>
		internal static void AddBodyStatements(ProcedureBlockStatement statement, Procedure procedure, ProcedureType procedureType, ParameterCollection parameters, ParameterCollection optionalParameters, ParameterCollection optimisticParameters, QueryConfiguration config, Table table, Table returnTable, bool ignoreWhere)
        {
            // With no parameters left to branch on, a single body is built from the current
            // collection.
            if (parameters.Count == 0)
                statement.Statements.Add(CreateBodyStatement(procedureType, procedure, statement, optionalParameters, optimisticParameters, config, table, returnTable));

            else
            {
                var ctrue = new ProcedureBlockStatement(procedure);
                var cfalse = new ProcedureBlockStatement(procedure);

                Parameter param = parameters[0];
                var ifpst = new ProcedureIfStatement(statement, ProcedureConditionStatement.CreateIsNull(statement, param), cfalse, ctrue);
                statement.Statements.Add(ifpst);

                // The collections are cloned so that sibling branches never share changes. One
                // branch removes the tested parameter and the other adds it.
                ParameterCollection lparams = parameters.Clone();
                lparams.RemoveAt(0);

                ParameterCollection opt = optionalParameters.Clone();
                opt.Remove(param);

                if (parameters.Count == 1)
                    cfalse.Statements.Add(CreateBodyStatement(procedureType, procedure, cfalse, opt, optimisticParameters, config, table, returnTable));
                else
                {
                    var ifblock = new ProcedureBlockStatement(procedure);
                    ProcedureWithJoinsStatementExtensions.AddBodyStatements(ifblock, procedure, procedureType, lparams, opt, optimisticParameters, config, table, returnTable, ignoreWhere);

                    cfalse.Statements.Add(ifblock);
                }

                var opt2 = optionalParameters.Clone();
                opt2.Add(param);

                if (parameters.Count == 1)
                    ctrue.Statements.Add(CreateBodyStatement(procedureType, procedure, ctrue, opt2, optimisticParameters, config, table, returnTable));
                else
                {
                    var elseblock = new ProcedureBlockStatement(procedure);
                    ProcedureWithJoinsStatementExtensions.AddBodyStatements(elseblock, procedure, procedureType, lparams, opt2, optimisticParameters, config, table, returnTable, ignoreWhere);

                    ctrue.Statements.Add(elseblock);
                }
            }
        }

        /// <summary>
        /// Creates one procedure body statement for the given parameter set.
        /// </summary>
        private static ProcedureWithJoinsStatement CreateBodyStatement(ProcedureType procedureType, Procedure procedure, ProcedureStatement statement, ParameterCollection parameters, ParameterCollection optimistic, QueryConfiguration config, Table table, Table returnTable)
		{
			ProcedureWithJoinsStatement joins;
			ProcedureSelectStatement select = null;

			// Delete and Count get their own statement types; every other procedure type becomes a
			// select. select stays null for Delete and Count, which skips all the select-only
			// steps below.
			switch(procedureType)
			{
				case ProcedureType.Delete:
					joins = new ProcedureDeleteStatement(statement);
					break;
				case ProcedureType.Count:
					joins = new ProcedureCountStatement(statement);
					break;
				default:
					select = new ProcedureSelectStatement(statement);
					joins = select;
					break;
			}
			// The return table is added only when it is not already present.
			if (joins.Tables[returnTable.Key] == null)
			{
				joins.Tables.Add(returnTable);
			}

			// For each parameter column, any foreign key of its table that belongs to the method's
			// relation, points at another table, and references the return table becomes a join.
			foreach(Parameter param in procedure.Parameters)
			{
				if (param.Column != null)
				{
					foreach (Constraint cons in param.Column.Table.Constraints)
					{
						if (cons.ConstraintType == ConstraintType.ForeignKey && !cons.ReferencedTable.IsEquivalent(cons.Table) && procedure.Method != null && procedure.Method.Relation != null && cons.Relation != null && cons.Relation.IsEquivalent(procedure.Method.Relation) && cons.ReferencedTable.IsEquivalent(returnTable))
						{
                            joins.AddConstraint(cons, null, AddConstraintOptions.None);
						}
					}
				}
			}

			// The return table's constraints are updated before AddManyToOneAssociationJoins goes
			// through them. That call uses the return table as the source and table as the
			// destination.
			returnTable.Constraints.Update(0, procedure.Database.Project);
			ProcedureWithJoinsStatementExtensions.AddManyToOneAssociationJoins(joins, returnTable, table, parameters);

			// parameters becomes the dataParameters set and optimistic becomes the optional set.
			// The same config is the current configuration, and there is no outer join.
			joins.Where = ProcedureBodyExtensions.CreateConditions(procedure, joins, config, parameters, optimistic, config, returnTable, joins, null);

			// For a count procedure, a 1 = 1 term is added to the WHERE, or ANDed with an existing
			// one, so the WHERE is never null. The test reads procedure.ProcedureType, not the
			// procedureType argument.
			if (procedure.ProcedureType == ProcedureType.Count)
			{
				var expr = new ProcedureExpressionStatement(joins, ProcedureOperationType.Equals, new ProcedureExpressionStatement(joins, 1), new ProcedureExpressionStatement(joins, 1));

				if (joins.Where == null)
					joins.Where = expr;
				else
					joins.Where = new ProcedureExpressionStatement(joins, ProcedureOperationType.And, joins.Where, expr);
			}

			if (config.Method.MaxCount != Method.UnspecifiedMaxCount && select != null)
			{
				select.MaxRows = config.Method.MaxCount;
				select.IsMaxRowsPercentage = config.Method.IsMaxCountPercentage;
			}

            if (select != null)
            {
				// The select list takes every column of the table except binary large object
				// properties. Any non-distinct column turns IsDistinct off. Ascendant tables add
				// their non-primary-key columns as well, except when the table is a view.
				foreach (Column col in table.Columns)
				{
					if (col.Property == null || !col.Property.IsBinaryLargeObject)
					{
						if (ProcedureSelectStatement.IsNonDistinctColumn(col))
							select.IsDistinct = false;

						var kk = new ProcedureSetStatement(joins, new ProcedureExpressionStatement(joins, new TableRefColumn(col)), null);
						select.Set.Add(kk);
					}
				}

				if (!(table is GalreTo.Model.Persistence.View))
                {
                    foreach (Table asct in table.AscendantTables)
					{
						foreach (Column col in asct.Columns)
						{
							if (!col.IsPrimaryKey)
							{
								if (col.Property == null || !col.Property.IsBinaryLargeObject)
								{
									if (ProcedureSelectStatement.IsNonDistinctColumn(col))
										select.IsDistinct = false;

									var kk = new ProcedureSetStatement(joins, new ProcedureExpressionStatement(joins, new TableRefColumn(col)), null);
									select.Set.Add(kk);
								}
							}
						}
					}
				}
            }

            QueryConfiguration expressionConfig = config;
            var orderConfig = expressionConfig as OrderedQueryConfiguration;
            
            if (expressionConfig != null && select != null && orderConfig != null)
            {
				// Each order-by argument is matched against the select list by column name, then
				// by property name. When a select entry does not match by name, the argument is
				// resolved with CreateConditionExpressionForParameter, and this is retried for
				// each following entry until one resolution returns a column.
				foreach (OrderByArgument orderConfigArgument in orderConfig.OrderByArguments)
				{
					bool isSolved = false;

					foreach (ProcedureSetStatement setStat in select.Set)
					{
						if (string.Compare(setStat.LeftExpression.RefColumn.Column.Name, orderConfigArgument.Identifier.Name, true, CultureInfo.CurrentCulture) == 0)
						{
							select.OrderByColumns.Add(new OrderByColumn(setStat.LeftExpression.RefColumn, orderConfigArgument.Direction));
							isSolved = true;
							break;
						}

						if (setStat.LeftExpression.RefColumn.Column.Property != null && string.Compare(setStat.LeftExpression.RefColumn.Column.Property.Name, orderConfigArgument.Identifier.Name, true, CultureInfo.CurrentCulture) == 0)
						{
							select.OrderByColumns.Add(new OrderByColumn(setStat.LeftExpression.RefColumn, orderConfigArgument.Direction));
							isSolved = true;
							break;
						}

						if (!isSolved)
						{
							ProcedureExpressionStatement solvedExpression = ProcedureBodyExtensions.CreateConditionExpressionForParameter(procedure, statement, config, parameters, optimistic, orderConfigArgument.Identifier, returnTable, joins, null, null);

							if (solvedExpression != null && solvedExpression.RefColumn.Column != null)
							{
								select.OrderByColumns.Add(new OrderByColumn(solvedExpression.RefColumn, orderConfigArgument.Direction));
								isSolved = true;
								break;
							}
						}
					}

					// An unresolved argument throws when the method's check level disallows raw
					// order-by columns. Otherwise the name is kept as a snippet transformed for
					// the method body's language.
					if (!isSolved)
					{
						if ((config.Method.CheckLevel & CheckLevel.DisallowRawOrderByColumns) == CheckLevel.DisallowRawOrderByColumns)
						{
							throw new CodeFluentSnippetException(config.Method, ModelMessages.Format(ModelMessages.msgUnknownOrderByColumn, orderConfigArgument.Identifier.Name, config.Method.CheckLevel.ToString(), procedure.Name));
						}

						string myLanguage = procedure.MethodBody != null ? procedure.MethodBody.Language : null;

						string newSnippet = Body.TransformRawNames(procedure.Database.Project, expressionConfig.Method, Body.PrepareRawName(orderConfigArgument.Identifier.Name), myLanguage);
						OrderByColumn myOrder = new OrderByColumn(newSnippet, orderConfigArgument.Direction);
						myOrder.IsSnippet = true;

						select.OrderByColumns.Add(myOrder);
					}
				}
			}

			// With dynamic sort enabled and order-by parameters present, each sortable, non-system
			// column not already ordered becomes a dynamic sort column. A negative or default
			// SortIndex appends the column. Otherwise the column is inserted at SortIndex, which
			// must not exceed the current count; for example, with two columns already ordered,
			// index 2 appends and index 3 throws.
			if (select != null && config.Method.AllowDynamicSort && procedure.OrderByParameters.Count > 0)
			{
				foreach (ProcedureSetStatement setStat in select.Set)
				{
					if (setStat.LeftExpression.RefColumn.Column.IsSystem || !setStat.LeftExpression.RefColumn.Column.IsSortable || select.OrderByColumns[setStat.LeftExpression.RefColumn] != null)
						continue;

					if (setStat.LeftExpression.RefColumn.Column.SortIndex < 0 || setStat.LeftExpression.RefColumn.Column.SortIndex == ModelConstants.DefaultSortIndex)
					{
						select.OrderByColumns.Add(new OrderByColumn(setStat.LeftExpression.RefColumn, OrderByDirection.Dynamic));
					}
					else
					{
						if (setStat.LeftExpression.RefColumn.Column.SortIndex > select.OrderByColumns.Count)
						{
							if (setStat.LeftExpression.RefColumn.Column.Property == null)
							{
								throw new CodeFluentException(procedure, ModelMessages.Format(ModelMessages.msgInvalidSortIndexTable, setStat.LeftExpression.RefColumn.Column.Name, setStat.LeftExpression.RefColumn.Column.Table.Name, setStat.LeftExpression.RefColumn.Column.SortIndex, select.OrderByColumns.Count - 1));
							}
							else
							{
								throw new CodeFluentException(procedure, ModelMessages.Format(ModelMessages.msgInvalidSortIndexProperty, setStat.LeftExpression.RefColumn.Column.Property.Name, setStat.LeftExpression.RefColumn.Column.Property.Entity.Name, setStat.LeftExpression.RefColumn.Column.Property.SortIndex, select.OrderByColumns.Count - 1));
							}
						}

						select.OrderByColumns.Insert(setStat.LeftExpression.RefColumn.Column.SortIndex, new OrderByColumn(setStat.LeftExpression.RefColumn, OrderByDirection.Dynamic));
					}
				}
			}

			// Finish is called only after the WHERE, select list and ordering are all set.
			joins.Finish();
			return joins;
		}

		/// <summary>
		/// Returns true when any parameter's column equals, by ==, one of the constraint's columns
		/// or referenced columns. A null parameter collection returns false.
		/// </summary>
		private static bool IsAssociationConstraint(Constraint constraint, IEnumerable<Parameter> parameters)
		{
			if (parameters == null)
				return false;

			foreach (var param in parameters)
			{
				foreach (Column col in constraint.Columns)
				{
					if (col == param.Column)
						return true;
				}

				foreach (Column col in constraint.ReferencedColumns)
				{
					if (col == param.Column)
						return true;
				}
			}

			return false;
		}
		#endregion
	}
}
