/*
 * Turns a parsed query's where-expression tree into procedure expression statements for a
 * generated persistence procedure. CreateConditions passes the root Where node to
 * CreateConditionRecords. That method recurses over Left and Right, converts operators with
 * ConvertOperatorType, and resolves each leaf. A parameter reference is looked up among method,
 * data, optional and ambient parameters. An identifier is tried, in turn, as a crud function, a
 * many-to-many end entity, an entity or view property, a table column, a join expression, a dotted
 * related-property path, an enumeration value, and finally a raw snippet. Resolving properties and
 * relation paths adds joins and constraints to the shared ProcedureWithJoinsStatement, so the join
 * set grows while conditions are built. A null result means "no condition", and the And, Or and
 * comparison cases drop it as it moves up the tree; many lookup failures are reported through
 * Project.Throw followed by a null return.
 */
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Persistence;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace GalreTo.Model.Persistence
{
	/// <summary>
	/// Defines extension methods for generating persistence procedure body.
	/// </summary>
	internal static class ProcedureBodyExtensions
	{
		#region Methods

		/// <summary>
		/// Returns null when the configuration has no Where clause, and the caller stores that as
		/// the procedure's filter. The relation collection starts as null;
		/// CreateRelatedPropertyExpression creates it when a relation path is first followed.
		/// </summary>
		internal static ProcedureExpressionStatement CreateConditions(Procedure procedure, ProcedureStatement parent, QueryConfiguration config, ParameterCollection dataParameters, ParameterCollection optionalParameters, QueryConfiguration currentConfig, Table table, ProcedureWithJoinsStatement joins, ProcedureJoinStatement join)
		{
			if (currentConfig.Where != null)
				return CreateConditionRecords(procedure, parent, config, dataParameters, optionalParameters, currentConfig.Where, table, joins, null, join);

			return null;
		}

		/// <summary>
		/// Maps a query expression kind to a procedure operator. The mapping is not one-to-one:
		/// Contains and StartsWith both become Like, and Exists and In both become Equals, so the
		/// original kind cannot be read back from the result. Kinds without a case, such as Value,
		/// Identifier, Tuple or ParameterReference, throw an internal exception.
		/// </summary>
		internal static ProcedureOperationType ConvertOperatorType(GalreTo.Model.Code.ExpressionType type)
		{
			switch (type)
			{
				case GalreTo.Model.Code.ExpressionType.Add:
					return ProcedureOperationType.Add;
				case GalreTo.Model.Code.ExpressionType.And:
					return ProcedureOperationType.And;
				case GalreTo.Model.Code.ExpressionType.BitwiseAnd:
					return ProcedureOperationType.BitwiseAnd;
				case GalreTo.Model.Code.ExpressionType.BitwiseOr:
					return ProcedureOperationType.BitwiseOr;
				case GalreTo.Model.Code.ExpressionType.Contains:
					return ProcedureOperationType.Like;
				case GalreTo.Model.Code.ExpressionType.Divide:
					return ProcedureOperationType.Divide;
				case GalreTo.Model.Code.ExpressionType.Equals:
					return ProcedureOperationType.Equals;
				case GalreTo.Model.Code.ExpressionType.FreeText:
					return ProcedureOperationType.FreeText;
				case GalreTo.Model.Code.ExpressionType.IsGreaterThan:
					return ProcedureOperationType.IsGreaterThan;
				case GalreTo.Model.Code.ExpressionType.IsGreaterThanOrEqualTo:
					return ProcedureOperationType.IsGreaterThanOrEqualTo;
				case GalreTo.Model.Code.ExpressionType.IsLesserThan:
					return ProcedureOperationType.IsLesserThan;
				case GalreTo.Model.Code.ExpressionType.IsLesserThanOrEqualTo:
					return ProcedureOperationType.IsLesserThanOrEqualTo;
				case GalreTo.Model.Code.ExpressionType.Multiply:
					return ProcedureOperationType.Multiply;
				case GalreTo.Model.Code.ExpressionType.Negate:
					return ProcedureOperationType.Negate;
				case GalreTo.Model.Code.ExpressionType.Not:
					return ProcedureOperationType.Not;
				case GalreTo.Model.Code.ExpressionType.NotEquals:
					return ProcedureOperationType.NotEquals;
				case GalreTo.Model.Code.ExpressionType.Or:
					return ProcedureOperationType.Or;
				case GalreTo.Model.Code.ExpressionType.StartsWith:
					return ProcedureOperationType.Like;
				case GalreTo.Model.Code.ExpressionType.Substract:
					return ProcedureOperationType.Substract;
				case GalreTo.Model.Code.ExpressionType.Sum:
					return ProcedureOperationType.Sum;
				case GalreTo.Model.Code.ExpressionType.Min:
					return ProcedureOperationType.Min;
				case GalreTo.Model.Code.ExpressionType.Max:
					return ProcedureOperationType.Max;
				case GalreTo.Model.Code.ExpressionType.Count:
					return ProcedureOperationType.Count;
				case GalreTo.Model.Code.ExpressionType.Average:
					return ProcedureOperationType.Average;
				case GalreTo.Model.Code.ExpressionType.Exists:
				case GalreTo.Model.Code.ExpressionType.In:
					return ProcedureOperationType.Equals;
				default:
					throw new CodeFluentInternalException(ModelMessages.UnsupportedOperatorType + type);
			}
		}

		/// <summary>
		/// Builds the statement for one expression node. Both children are converted before the
		/// node's own case is chosen, so any joins needed by the operands are registered on joins
		/// first. A null return means the condition is absent, and callers higher in the tree prune
		/// it.
		/// </summary>
		private static ProcedureExpressionStatement CreateConditionRecords(Procedure procedure, ProcedureStatement parent, QueryConfiguration config, ParameterCollection dataParameters, ParameterCollection optionalParameters, QueryExpression currentConfig, Table table, ProcedureWithJoinsStatement joins, GalreTo.Model.RelationCollection relations, ProcedureJoinStatement join)
		{
			// A missing child ends recursion on that branch and counts as "no condition".
			if (currentConfig == null) return null;

			ProcedureExpressionStatement left = CreateConditionRecords(procedure, parent, config, dataParameters, optionalParameters, currentConfig.Left, table, joins, relations, join);
			ProcedureExpressionStatement right = CreateConditionRecords(procedure, parent, config, dataParameters, optionalParameters, currentConfig.Right, table, joins, relations, join);

			// Multi-column operands, such as a composite key, override the expression-type switch
			// below. If either side is a ProcedureMultipleExpressionStatement, the
			// CreateFromMultiple factories receive the converted operator. ConvertOperatorType
			// still applies here, so a kind it does not map throws even on this path.
			var l = left as ProcedureMultipleExpressionStatement;
			var r = right as ProcedureMultipleExpressionStatement;

			if (l != null)
			{
				if (r != null)
					return ProcedureExpressionStatement.CreateFromMultipleBoth(parent, ConvertOperatorType(currentConfig.ExpressionType), l, r, config);

				return ProcedureExpressionStatement.CreateFromMultipleLeft(parent, ConvertOperatorType(currentConfig.ExpressionType), l, right, config);
			}

			if (r != null)
				return ProcedureExpressionStatement.CreateFromMultipleRight(parent, ConvertOperatorType(currentConfig.ExpressionType), left, r, config);

			switch (currentConfig.ExpressionType)
			{
				// Exists becomes an IS NOT NULL test on the left operand only, and the converted
				// right side is not used. Without a left operand the condition is dropped.
				case GalreTo.Model.Code.ExpressionType.Exists:
					if (left == null)
						return null;

					return ProcedureConditionStatement.CreateIsNotNull(parent, left);

				// In collects the converted right-hand elements into a ProcedureInStatement whose
				// subject is the left operand. Elements that resolve to null are skipped. If no
				// element is left, the whole In condition is dropped instead of producing an empty
				// list.
				case GalreTo.Model.Code.ExpressionType.In:
					var stat = new ProcedureInStatement(parent, left);
					// A tuple converts to null through its own case, so the Right conversion done
					// at the top is null for it. Each element is therefore converted again here,
					// one at a time.
					QueryTupleExpression iin = currentConfig.Right as QueryTupleExpression;
					if (iin != null)
					{
						foreach (var ex in iin.Expressions)
						{
							ProcedureExpressionStatement stat2 = CreateConditionRecords(procedure, parent, config, dataParameters, optionalParameters, ex, table, joins, relations, join);
							if (stat2 != null)
								stat.Expressions.Add(stat2);
						}
					}
					else
					{
						ProcedureExpressionStatement stat2 = CreateConditionRecords(procedure, parent, config, dataParameters, optionalParameters, currentConfig.Right, table, joins, relations, join);

						if (stat2 != null)
							stat.Expressions.Add(stat2);
					}

					if (stat.Expressions.Count == 0)
						return null;

					return stat;

				// A literal value becomes a constant statement directly, with no lookup.
				case GalreTo.Model.Code.ExpressionType.Value:
					return new ProcedureExpressionStatement(parent, ((QueryValueExpression)currentConfig).Value);

				// A parameter reference is resolved in this order: the dotted "parameter.Property"
				// form, the method parameter, data parameters, optional parameters, then ambient
				// parameters. The first match wins. A name nothing matches throws, whereas a match
				// that is not available in this branch returns null.
				case GalreTo.Model.Code.ExpressionType.ParameterReference:
					QueryParameterExpression param = (QueryParameterExpression)currentConfig;
					// dataParameters is passed as the collection that the single mapped procedure
					// parameter must belong to.
					var res = CreateConditionExpressionRecordFromParameters(procedure, parent, config, dataParameters, param);

					if (res != null)
						return res;

					// The reference names a method parameter. Its mapped procedure parameters
					// decide the shape: one gives a single expression, several give a
					// ProcedureMultipleExpressionStatement.
					var methodParameter = config.Method.Parameters[param.Identifier.Name];

					if (methodParameter != null)
					{
						var procParameters = procedure.Parameters.GetParameters(methodParameter);

						if (procParameters.Count == 1)
						{
							// Returns null when the parameter is not in dataParameters, so any
							// comparison that uses it is dropped. AddBodyStatements builds, per
							// branch, a collection that includes or excludes each optional
							// parameter, and this check is how a branch loses its conditions on
							// excluded parameters.
							if (dataParameters[procParameters[0].Name] == null)
								return null;

							var expr = new ProcedureExpressionStatement(parent, procParameters[0]);
							procedure.MarkSearchExpression(expr, procParameters[0]);
							return expr;
						}
						
						// With several procedure parameters, the condition is never dropped. Each
						// parameter missing from dataParameters is replaced by a NULL function
						// expression, so the list keeps one entry per procedure parameter.
						var ml = new ProcedureMultipleExpressionStatement(parent);

						foreach (var parameter in procParameters)
						{
							if (dataParameters[parameter.Name] == null)
							{
								var nullexpr = new ProcedureExpressionStatement(ml, ProcedureFunctionType.Null);
								procedure.MarkSearchExpression(nullexpr, procParameters[0]);
								ml.Expressions.Add(nullexpr);
							}
							else
							{
								ml.Expressions.Add(new ProcedureExpressionStatement(ml, parameter));
							}
						}

						return ml;
					}
					
					// Data parameters are matched against the referenced name. A parameter with a
					// column matches by the property name of any relation on that column, then by
					// the column's property name; a parameter without a column matches by its own
					// name. Comparisons ignore case under the current culture, and matches are
					// marked as search expressions.
					foreach (Parameter tableField in dataParameters)
					{
						if (tableField.Column != null)
						{
							foreach (Relation a in tableField.Column.Relations)
							{
								if (string.Compare(a.Property.Name, param.Identifier.Name, true, CultureInfo.CurrentCulture) == 0)
								{
									var expr = new ProcedureExpressionStatement(parent, tableField);
									procedure.MarkSearchExpression(expr, tableField);
									return expr;
								}
							}

							if (tableField.Column.Property != null && string.Compare(tableField.Column.Property.Name, param.Identifier.Name, true, CultureInfo.CurrentCulture) == 0)
							{
								var expr = new ProcedureExpressionStatement(parent, tableField);
								procedure.MarkSearchExpression(expr, tableField);
								return expr;
							}
						}
						else
						{
							if (string.Compare(tableField.Name, param.Identifier.Name, true, CultureInfo.CurrentCulture) == 0)
							{
								var expr = new ProcedureExpressionStatement(parent, tableField);
								procedure.MarkSearchExpression(expr, tableField);
								return expr;
							}
						}
					}

					// Optional parameters are matched by the same three rules. They are returned
					// without being marked as search expressions.
					foreach (Parameter tableField in optionalParameters)
					{
						if (tableField.Column != null)
						{
							foreach (Relation a in tableField.Column.Relations)
							{
								if (string.Compare(a.Property.Name, param.Identifier.Name, true, CultureInfo.CurrentCulture) == 0)
								{
									return new ProcedureExpressionStatement(parent, tableField);
								}
							}

							if (tableField.Column.Property != null && string.Compare(tableField.Column.Property.Name, param.Identifier.Name, true, CultureInfo.CurrentCulture) == 0)
							{
								return new ProcedureExpressionStatement(parent, tableField);
							}
						}
						else
						{
							if (string.Compare(tableField.Name, param.Identifier.Name, true, CultureInfo.CurrentCulture) == 0)
							{
								return new ProcedureExpressionStatement(parent, tableField);
							}
						}
					}

					// An ambient parameter matched by name yields an expression only if it is also
					// in dataParameters. Otherwise the condition is dropped.
					foreach (Parameter ambientParam in procedure.AmbientParameters)
					{
						if (string.Compare(ambientParam.Name, param.Identifier.Name, true, CultureInfo.CurrentCulture) == 0)
						{
							if (dataParameters[ambientParam.Name] == null)
								return null;

							return new ProcedureExpressionStatement(parent, ambientParam);
						}
					}

					// The error text names the configuration only when it has a name.
					if (config.HasName)
						throw new CodeFluentException(procedure, ModelMessages.Format(ModelMessages.msgUnknownParameterReference1, param.DisplayName, config.Method.Name, config.Owner.DisplayName, config.DisplayName));

					throw new CodeFluentException(procedure, ModelMessages.Format(ModelMessages.msgUnknownParameterReference, param.DisplayName, config.Method.Name, config.Owner.DisplayName));

				// Identifiers are resolved in this order: crud function, many-to-many end entity,
				// then for undotted names entity property, view property, relation-table end,
				// table column and join expression. After that come the related-property path and
				// enumeration value, and finally a raw snippet.
				case GalreTo.Model.Code.ExpressionType.Identifier:
					QueryIdentifierExpression astrec = (QueryIdentifierExpression)currentConfig;

					// Only unquoted names that begin with the crud prefix are treated as
					// functions. A quoted name with the same text falls through to the ordinary
					// lookups.
					if (!astrec.IsQuoted && astrec.Name.StartsWith(ModelConstants.CrudFunctionPrefix))
						return CreateProcedureFunction(astrec, procedure, parent, config, table, joins, join);

					// For a many-to-many method relation that has its own table, naming either end
					// entity selects that entity's key columns in the relation table.
					if (config.Method.Relation != null && config.Method.Relation.RelationType == RelationType.ManyToMany && config.Method.Relation.Table != null)
					{
						if (string.Compare(config.Method.Relation.Entity.Name, astrec.Name, true, CultureInfo.CurrentCulture) == 0)
							return CreateColumnIdentifierSelection(parent, joins, config.Method.Relation.Table, config.Method.Relation.Entity, config.Method.Relation, join);

						if (string.Compare(config.Method.Relation.RelatedEntity.Name, astrec.Name, true, CultureInfo.CurrentCulture) == 0)
							return CreateColumnIdentifierSelection(parent, joins, config.Method.Relation.Table, config.Method.Relation.RelatedEntity, config.Method.Relation, join);
					}

					// Names containing a dot skip this block and go straight to the
					// related-property and enumeration lookups.
					if (astrec.Name.IndexOf('.') < 0)
					{
						if (table.Entity != null)
						{
							Entity et = table.Entity;
							var constraints = new List<Constraint>();
							Property prop;

							// Walks up the inheritance chain to find the property. If it is
							// missing on a project-derived entity, the ascendant constraint to the
							// base table is recorded and the search moves to the base entity. The
							// walk stops when the property is found or when it reaches an entity
							// that is not project-derived. For example, a property declared two
							// levels up leaves two constraints, which are later added to the
							// joins.
							do
							{
								prop = et.Properties[astrec.Name];

								if (!et.IsProjectDerived)
									break;

								if (prop == null)
								{
									constraints.Add(et.Table.GetAscendantConstraint(et.BaseEntity.Table));
									et = et.BaseEntity;
								}
							}
							while (prop == null);

							// When no entity property matches and the table is a view, a
							// persistent property of the view's model is selected instead. A
							// non-persistent view property falls through to the column scan.
							if (prop == null)
							{
								var view = table as GalreTo.Model.Persistence.View;

								if (view != null && view.ModelView != null)
								{
									ViewProperty modelView = view.ModelView.Properties[astrec.Name];

									if (modelView != null)
									{
										if (modelView.IsPersistent)
											return CreateViewModelSelection(parent, view, modelView);
									}
								}
							}

							if (prop != null)
							{
								if (!prop.IsPersistent)
								{
									throw new CodeFluentKnownException(procedure, ModelMessages.Format("property", prop.DisplayName));
								}

								// A set-valued property is rewritten as an identifier made of the
								// property name followed by ModelConstants.CrudGetId. That
								// identifier is resolved through CreateRelatedPropertyExpression,
								// with the property passed as the source property.
								if (prop.IsSet)
								{
									var slect = new QueryIdentifierExpression(prop.Name + ModelConstants.CrudGetId);
									return CreateRelatedPropertyExpression(procedure, parent, config, dataParameters, optionalParameters, slect, table, joins, relations, prop, join);
								}

								// The inheritance constraints gathered above must be added before
								// the column is chosen. CreateRecordColumn reports an error when
								// the column's table is not among the joined tables.
								joins.AddConstraints(constraints, join, AddConstraintOptions.None);

								// With no outer join in play, a property whose first column lives
								// in a table not yet joined gets a join built from the constraint
								// chain. That join is tagged with the property.
								if (join == null && prop.Columns.Count > 0 && joins.Tables[prop.Columns[0].Table.Key] == null)
								{
									join = joins.GetJoin(prop.Columns[0].Table, constraints);

									if (join != null)
										join.Property = prop;
								}

								return CreateRecordColumn(parent, table, prop, joins, join);
							}
						}
						else
						{
							// A table without an entity is a relation table. Naming either end
							// entity, compared ordinally and ignoring case, selects that entity's
							// key columns.
							if (string.Compare(table.Relation.RelatedEntity.Name, astrec.Name, StringComparison.OrdinalIgnoreCase) == 0)
							{
								return CreateColumnIdentifierSelection(parent, joins, table, table.Relation.RelatedEntity, null, join);
							}

							if (string.Compare(table.Relation.Entity.Name, astrec.Name, StringComparison.OrdinalIgnoreCase) == 0)
							{
								return CreateColumnIdentifierSelection(parent, joins, table, table.Relation.Entity, null, join);
							}
						}

						// Column scan: the first column that matches wins. A column matches by the
						// property name of any of its relations, by its own property's name, or by
						// its own name, all ignoring case.
						foreach (Column tableField in table.Columns)
						{
							foreach (Relation a in tableField.Relations)
							{
								if (string.Compare(a.Property.Name, astrec.Name, true, CultureInfo.CurrentCulture) == 0)
								{
									return new ProcedureExpressionStatement(parent, new TableRefColumn(tableField));
								}
							}

							if (tableField.Property != null && string.Compare(tableField.Property.Name, astrec.Name, true, CultureInfo.CurrentCulture) == 0)
							{
								return new ProcedureExpressionStatement(parent, new TableRefColumn(tableField));
							}
							if (string.Compare(tableField.Name, astrec.Name, true, CultureInfo.CurrentCulture) == 0)
							{
								return new ProcedureExpressionStatement(parent, new TableRefColumn(tableField));
							}
						}

						// The last lookup for undotted names asks the join statement for an
						// expression registered under this name.
						var myUni = joins.GetExpression(parent, astrec.Name);

						if (myUni != null)
							return myUni;
					}

					// Dotted names, and undotted names that nothing above resolved, are tried as a
					// related-property path and then as an enumeration value.
					var expressionStatement = CreateConditionExpressionForParameter(procedure, parent, config, dataParameters, optionalParameters, astrec, table, joins, relations, join);

					if (expressionStatement != null)
						return expressionStatement;

					try
					{
						// Anything still unresolved is emitted as a raw snippet in the language of
						// the method body, or with a null language when there is no body.
						return ProcedureExpressionStatement.CreateSnippet(parent, astrec.Name, false, procedure.MethodBody != null ? procedure.MethodBody.Language : null);
					}
					catch (CodeFluentSnippetSyntaxException)
					{
						// Snippet syntax errors propagate unchanged. Other CodeFluentException
						// failures are replaced below by a snippet exception that names the
						// identifier, owner, entity, check level, table and method.
						throw;
					}
					catch (CodeFluentException)
					{
						if (config.HasName)
							throw new CodeFluentSnippetException(procedure, ModelMessages.Format(ModelMessages.SnippetProcedureError, astrec.Name, config.Owner.DisplayName, config.Method.Entity.ClrFullTypeName, procedure.CheckLevel.ToString(), config.DisplayName, table.Name, config.Method.Name));

						throw new CodeFluentSnippetException(procedure, ModelMessages.Format(ModelMessages.SnippetProcedureSimpleError, astrec.Name, config.Owner.DisplayName, config.Method.Entity.ClrFullTypeName, procedure.CheckLevel.ToString(), table.Name, config.Method.Name));
					}

				// For Or and And, a dropped side leaves only the other operand, and both sides
				// dropped gives null. For example, "A = @a AND B = @b" with @b absent becomes just
				// "A = @a".
				case GalreTo.Model.Code.ExpressionType.Or:
					if (left == null)
						return right;

					if (right == null)
						return left;

					return new ProcedureExpressionStatement(parent, ProcedureOperationType.Or, left, right);

				case GalreTo.Model.Code.ExpressionType.And:
					if (left == null)
						return right;

					if (right == null)
						return left;

					return new ProcedureExpressionStatement(parent, ProcedureOperationType.And, left, right);

				// A tuple on its own produces no condition; the In case converts its elements.
				case GalreTo.Model.Code.ExpressionType.Tuple:
					return null;

				// For these unary and aggregate kinds, the right child is the operand, and the
				// left child is passed as the second argument. Without a right child the condition
				// is dropped.
				case GalreTo.Model.Code.ExpressionType.Not:
				case GalreTo.Model.Code.ExpressionType.Negate:
				case GalreTo.Model.Code.ExpressionType.Sum:
				case GalreTo.Model.Code.ExpressionType.Min:
				case GalreTo.Model.Code.ExpressionType.Max:
				case GalreTo.Model.Code.ExpressionType.Count:
				case GalreTo.Model.Code.ExpressionType.Average:
					if (right == null)
						return null;

					return new ProcedureExpressionStatement(parent, ConvertOperatorType(currentConfig.ExpressionType), right, left);

				case GalreTo.Model.Code.ExpressionType.Equals:
				case GalreTo.Model.Code.ExpressionType.NotEquals:
				case GalreTo.Model.Code.ExpressionType.IsGreaterThan:
				case GalreTo.Model.Code.ExpressionType.IsGreaterThanOrEqualTo:
				case GalreTo.Model.Code.ExpressionType.IsLesserThan:
				case GalreTo.Model.Code.ExpressionType.IsLesserThanOrEqualTo:
				case GalreTo.Model.Code.ExpressionType.StartsWith:
				case GalreTo.Model.Code.ExpressionType.BitwiseAnd:
				case GalreTo.Model.Code.ExpressionType.BitwiseOr:
				case GalreTo.Model.Code.ExpressionType.Contains:
				case GalreTo.Model.Code.ExpressionType.FreeText:
				case GalreTo.Model.Code.ExpressionType.Add:
				case GalreTo.Model.Code.ExpressionType.Substract:
				case GalreTo.Model.Code.ExpressionType.Multiply:
				case GalreTo.Model.Code.ExpressionType.Divide:
					// Binary comparisons and arithmetic need both sides. Dropping the whole
					// operation when either side is missing is what removes comparisons against
					// absent parameters before And and Or prune them.
					if (left == null || right == null)
						return null;

					return new ProcedureExpressionStatement(parent, ConvertOperatorType(currentConfig.ExpressionType), left, right);
			}

			// Reached for any expression kind without a case above.
			throw new CodeFluentInternalException(ModelMessages.UnknownExpressionType + currentConfig.ExpressionType);
		}

		/// <summary>
		/// Resolves a crud function identifier. Tracking and type-name functions return a column
		/// reference, and a missing column is reported through Project.Throw with a null return.
		/// Next come the server-function and parameter-function prefixes; any other name is
		/// reported as an unknown crud function.
		/// </summary>
		private static ProcedureExpressionStatement CreateProcedureFunction(QueryIdentifierExpression id, Procedure procedure, ProcedureStatement parent, QueryConfiguration config, Table t, ProcedureWithJoinsStatement joins, ProcedureJoinStatement join)
		{
			// Drops the leading prefix character and lowercases the rest with the current culture,
			// so the function names below match regardless of case. The server and parameter
			// branches later slice the original-case id.Name by prefix length.
			var crudFunction = id.Name.Substring(1).ToLower(CultureInfo.CurrentCulture);
			switch (crudFunction)
			{
				case ModelConstants.CrudFunctionUtcNow:
					return new ProcedureExpressionStatement(parent, ProcedureFunctionType.Default);

				case ModelConstants.CrudFunctionLastWriteUser:
					if (t.TrackLastWriteUserColumn == null)
					{
						Project.Throw(parent.Project, new CodeFluentException(procedure, ModelMessages.Format(ModelMessages.msgCrudFunctionNoTracking, t.Name, config.DisplayName, ModelConstants.CrudFunctionLastWriteUser)));
						return null;
					}

					return new ProcedureExpressionStatement(parent, new TableRefColumn(t.TrackLastWriteUserColumn));

				case ModelConstants.CrudFunctionCreationUser:
					if (t.TrackCreationUserColumn == null)
					{
						Project.Throw(parent.Project, new CodeFluentException(procedure, ModelMessages.Format(ModelMessages.msgCrudFunctionNoTracking, t.Name, config.DisplayName, ModelConstants.CrudFunctionCreationUser)));
						return null;
					}

					return new ProcedureExpressionStatement(parent, new TableRefColumn(t.TrackCreationUserColumn));

				case ModelConstants.CrudFunctionRowVersion:
					if (t.RowVersionColumn == null)
					{
						Project.Throw(parent.Project, new CodeFluentException(procedure, ModelMessages.Format(ModelMessages.msgCrudFunctionNoTracking, t.Name, config.DisplayName, ModelConstants.CrudFunctionRowVersion)));
						return null;
					}

					return new ProcedureExpressionStatement(parent, new TableRefColumn(t.RowVersionColumn));

				case ModelConstants.CrudFunctionCreationTime:
					if (t.TrackCreationTimeColumn == null)
					{
						Project.Throw(parent.Project, new CodeFluentException(procedure, ModelMessages.Format(ModelMessages.msgCrudFunctionNoTracking, t.Name, config.DisplayName, ModelConstants.CrudFunctionCreationTime)));
						return null;
					}

					return new ProcedureExpressionStatement(parent, new TableRefColumn(t.TrackCreationTimeColumn));

				case ModelConstants.CrudFunctionLastWriteTime:
					if (t.TrackLastWriteTimeColumn == null)
					{
						Project.Throw(parent.Project, new CodeFluentException(procedure, ModelMessages.Format(ModelMessages.msgCrudFunctionNoTracking, t.Name, config.DisplayName, ModelConstants.CrudFunctionLastWriteTime)));
						return null;
					}

					return new ProcedureExpressionStatement(parent, new TableRefColumn(t.TrackLastWriteTimeColumn));

				// A table without a RootTable uses its own type-name column, and it is an error if
				// there is none. A table with a root uses the root's type-name column, adding the
				// ascendant constraint to reach the root when the two tables are not equivalent.
				case ModelConstants.CrudFunctionTypeName:
					if (t.RootTable == null)
					{
						if (t.TypeNameColumn != null)
						{
							return new ProcedureExpressionStatement(parent, new TableRefColumn(t.TypeNameColumn));
						}

						Project.Throw(parent.Project, new CodeFluentMappingException(procedure, ModelMessages.Format(ModelMessages.msgCrudFunctionNoPolymorphicTable, procedure.Name, t.Name, config.DisplayName)));
						return null;
					}

					if (t.RootTable.TypeNameColumn == null)
					{
						Project.Throw(parent.Project, new CodeFluentException(procedure, ModelMessages.Format(ModelMessages.msgCrudFunctionNoPolymorphicDataColumn, procedure.Name, t.Name, config.DisplayName)));
						return null;
					}

					if (!t.IsEquivalent(t.RootTable))
					{
						joins.AddConstraint(t.GetAscendantConstraint(t.RootTable), join, AddConstraintOptions.None);
					}

					return new ProcedureExpressionStatement(parent, new TableRefColumn(t.RootTable.TypeNameColumn));

				case ModelConstants.CrudFunctionClrTypeName:
					// The entity's full CLR type name is emitted as a literal string, not as a
					// column.
					return new ProcedureExpressionStatement(parent, t.Entity.ClrFullTypeName);
			}

			// Server functions take the trimmed original-case text after the prefix. That text is
			// compared case-sensitively with the three known names, and an empty or unknown name
			// is reported.
			if (crudFunction.StartsWith(ModelConstants.CrudFunctionServerPrefix))
			{
				string functionName = id.Name.Substring(ModelConstants.CrudFunctionServerPrefixLength).Trim();

				if (string.IsNullOrEmpty(functionName))
				{
					Project.Throw(parent.Project, new CodeFluentException(procedure, ModelMessages.Format(ModelMessages.msgUnknownServerFunction, t.Name, crudFunction)));
					return null;
				}

				switch (functionName)
				{
					case ModelConstants.CrudServerFunctionGetDate:
						return new ProcedureExpressionStatement(parent, ProcedureFunctionType.GetDate);

					case ModelConstants.CrudServerFunctionGetUtcDate:
						return new ProcedureExpressionStatement(parent, ProcedureFunctionType.GetUtcDate);

					case ModelConstants.CrudServerFunctionUser:
						return new ProcedureExpressionStatement(parent, ProcedureFunctionType.User);
				}

				Project.Throw(parent.Project, new CodeFluentException(procedure, ModelMessages.Format(ModelMessages.msgUnknownServerFunction, t.Name, crudFunction)));
				return null;
			}

			// A parameter function adds a new AnsiString input parameter of default size to the
			// procedure on every call. The parameter is flagged as a function parameter and
			// becomes the condition operand.
			if (crudFunction.StartsWith(ModelConstants.CrudFunctionParameterPrefix))
			{
				string functionName = id.Name.Substring(ModelConstants.CrudFunctionParameterPrefixLength).Trim();

				if (string.IsNullOrEmpty(functionName))
				{
					Project.Throw(parent.Project, new CodeFluentException(procedure, ModelMessages.Format(ModelMessages.msgEmptyFunctionParameter, t.Name, crudFunction)));
					return null;
				}

				string parameterName = functionName;
				bool isQualified = false;

				// A name wrapped in the start and end delimiters is qualified. The inner text
				// splits at the first separator into parameter name and function name. Without a
				// separator, only the part after the last dot is kept as the parameter name; for
				// example, inner text a.b.c gives parameter c, and the function name stays the
				// full text. A separator at position 0 is ignored.
				if (parameterName.StartsWith(ModelConstants.FunctionParameterStart) && parameterName.EndsWith(ModelConstants.FunctionParameterEnd))
				{
					isQualified = true;
					parameterName = parameterName.Substring(1, parameterName.Length - 2);
					int separator = parameterName.IndexOf(ModelConstants.FunctionParameterSeparator);

					if (separator > 0)
					{
						functionName = parameterName.Substring(separator + 1);
						parameterName = parameterName.Substring(0, separator);
					}
					else
					{
						separator = parameterName.LastIndexOf('.');

						if (separator > 0)
							parameterName = parameterName.Substring(separator + 1);
					}
				}

				var functionParameter = new Parameter(procedure, null, ConvertUtilities.Camel(parameterName), DbType.AnsiString, ModelConstants.DefaultFunctionParameterSize, false, null, null, ParameterDirection.Input, false);
				functionParameter.IsFunctionParameter = true;
				functionParameter.EvalFunctionName(functionName, isQualified);
				procedure.Parameters.Add(functionParameter);
				return new ProcedureExpressionStatement(parent, functionParameter);
			}

			Project.Throw(parent.Project, new CodeFluentException(procedure, ModelMessages.UnknownCrudFunction(crudFunction, config.Method.Name)));
			return null;
		}

		/// <summary>
		/// Selects the columns behind a persistent view property. No columns throws a mapping
		/// exception, one column gives a single reference, and several give a multiple expression.
		/// </summary>
		internal static ProcedureExpressionStatement CreateViewModelSelection(ProcedureStatement parent, GalreTo.Model.Persistence.View table, ViewProperty modelView)
		{
			if (!modelView.IsPersistent)
			{
				throw new CodeFluentKnownException(parent, ModelMessages.Format("property", modelView.DisplayName));
			}

			ColumnCollection columns = modelView.Columns;

			if (columns.Count == 0)
			{
				throw new CodeFluentMappingException(parent, ModelMessages.Format(ModelMessages.msgUnknownViewColumn1, table.ModelView.Name, table.Entity.ClrFullTypeName, modelView.DisplayName, parent.Procedure.Method.Name));
			}

			if (columns.Count == 1)
			{
				return new ProcedureExpressionStatement(parent, new TableRefColumn(columns[0]));
			}

			var mlist = new ProcedureMultipleExpressionStatement(parent);

			foreach (Column column in columns)
			{
				mlist.Expressions.Add(new ProcedureExpressionStatement(mlist, new TableRefColumn(column)));
			}

			return mlist;
		}

		/// <summary>
		/// Picks the columns that store a property. A relation with its own table uses that table's
		/// related-entity columns. A relation without a table uses this table's related-entity
		/// columns. A plain property uses its entity columns. When nothing is found, a view throws
		/// a mapping exception and a table reports through Project.Throw and returns null.
		/// </summary>
		internal static ProcedureExpressionStatement CreateRecordColumn(ProcedureStatement parent, Table table, Property prop, ProcedureWithJoinsStatement joins, ProcedureJoinStatement join)
		{
			if (!prop.IsPersistent)
			{
				throw new CodeFluentKnownException(parent, ModelMessages.Format("property", prop.DisplayName));
			}

			TableColumnCollection columns;

			if (prop.ProjectRelation != null)
			{
				Relation relation = prop.ProjectRelation;

				if (relation.Table != null)
				{
					columns = new TableColumnCollection(relation.Table);

					// The inner loop does not depend on kp, so each pass offers the same columns; the
					// relation table's collection keeps one column per name, so each is listed once.
					foreach (Property kp in relation.RelatedEntity.KeyProperties)
					{
						foreach (Column jc1 in relation.Table.Columns.GetRelatedEntityColumns(relation.SymmetricRelation))
						{
							columns.Add(jc1);
						}
					}

					if (columns.Count == 0)
					{
						Project.Throw(prop.Project, new CodeFluentException(ModelMessages.Format(ModelMessages.msgUnknownRelatedEntityKeyColumns, relation.DisplayName)));
						return null;
					}
				}
				else
				{
					columns = table.Columns.GetRelatedEntityColumns(relation);

					if (columns.Count == 0)
					{
						if (table is GalreTo.Model.Persistence.View)
							throw new CodeFluentMappingException(parent, ModelMessages.Format(ModelMessages.msgUnknownViewColumn, ((GalreTo.Model.Persistence.View)table).ModelView.Name, table.Entity.ClrFullTypeName, relation.DisplayName, parent.Procedure.Method.Name));

						Project.Throw(prop.Project, new CodeFluentException(ModelMessages.Format(ModelMessages.msgUnknownTableColumnForProperty1Message, table.Name, relation.DisplayName)));

						return null;
					}
				}
			}
			else
			{
				columns = table.Columns.GetEntityColumns(prop);

				if (columns.Count == 0)
				{
					if (table is GalreTo.Model.Persistence.View)
						throw new CodeFluentMappingException(parent, ModelMessages.Format(ModelMessages.msgUnknownViewColumn1, ((GalreTo.Model.Persistence.View)table).ModelView.Name, table.Entity.ClrFullTypeName, prop.DisplayName, parent.Procedure.Method.Name));

					Project.Throw(prop.Project, new CodeFluentException(ModelMessages.Format(ModelMessages.msgUnknownTableColumnForPropertyMessage, table.Name, prop.Name, prop.Entity.ClrFullTypeName)));
					return null;
				}
			}

			// joina is the table reference of the join covering the first column's table, and null
			// when the outer join has none. Only the first column's table is checked against the
			// joined tables, and that reference is applied to every column.
			TableRef joina = null;
			{
				if (join != null)
				{
					var p = join.FindJoinWithTable(columns[0].Table);

					if (p != null)
						joina = p.TableRef;
				}

				if (!joins.ContainsTable(columns[0].Table))
				{
					Project.Throw(prop.Project, new CodeFluentException(ModelMessages.Format(ModelMessages.msgAmbiguousColumn, joins.Name, columns[0].Table.FullName)));
					return null;
				}

				if (columns.Count == 1)
				{
					return new ProcedureExpressionStatement(parent, new TableRefColumn(columns[0], joina));
				}

				var mlist = new ProcedureMultipleExpressionStatement(parent);

				foreach (Column jc1 in columns)
				{
					mlist.Expressions.Add(new ProcedureExpressionStatement(mlist, new TableRefColumn(jc1, joina)));
				}

				return mlist;
			}
		}

		/// <summary>
		/// Returns the key columns identifying entity se as a multiple expression, after first
		/// adding a join for relation sort at depth 0. On errors it returns the list built so far
		/// rather than null, so callers always get an object.
		/// </summary>
		internal static ProcedureMultipleExpressionStatement CreateColumnIdentifierSelection(ProcedureStatement parent, ProcedureWithJoinsStatement joins, Table table, Entity se, Relation sort, ProcedureJoinStatement join)
		{
			// self holds for a self-relation equivalent to the table's relation. In that case the
			// related-entity branch is skipped, and the relation key columns are used even when se
			// is the related entity.
			bool self = sort != null && sort.IsSelf && sort.IsEquivalent(table.Relation);

			joins.AddJoin(0, sort, join, AddConstraintOptions.None, self);
			var mlist = new ProcedureMultipleExpressionStatement(parent);
			TableRef joinTable = join != null ? join.TableRef : null;
			TableColumnCollection columns;

			// On a relation table, the related end uses RelationRelatedKeyColumns through the
			// symmetric relation, and the other end uses RelationKeyColumns. Each set must be
			// non-empty, and its first column's table must be joined.
			if (table.Relation != null)
			{
				if (table.Relation.RelatedEntity == se && !self)
				{
					columns = table.RelationRelatedKeyColumns.GetRelatedEntityColumns(table.Relation.SymmetricRelation);

					if (columns.Count == 0)
					{
						Project.Throw(se.Project, new CodeFluentException(ModelMessages.Format(ModelMessages.msgUnknownColumnEntity, se.ClrFullTypeName)));
						return mlist;
					}
				}
				else
				{
					columns = table.RelationKeyColumns.GetRelatedEntityColumns(table.Relation);

					if (columns.Count == 0)
					{
						Project.Throw(se.Project, new CodeFluentException(ModelMessages.Format(ModelMessages.msgUnknownColumnEntity, se.ClrFullTypeName)));
						return mlist;
					}
				}

				if (!joins.ContainsTable(columns[0].Table))
				{
					Project.Throw(se.Project, new CodeFluentException(ModelMessages.Format(ModelMessages.msgAmbiguousColumn, joins.Name, columns[0].Table.FullName)));
					return mlist;
				}

				foreach (Column jc1 in columns)
				{
					mlist.Expressions.Add(new ProcedureExpressionStatement(parent, new TableRefColumn(jc1, joinTable)));
				}
			}
			else
			{
				// On an entity table, each key property contributes its columns in order. The
				// first key property with no columns, or whose table is not joined, stops the loop
				// after an error is reported.
				foreach (Property keyProp in se.KeyProperties)
				{
					columns = table.Columns.GetEntityColumns(keyProp);

					if (columns.Count == 0 || !joins.ContainsTable(columns[0].Table))
					{
						Project.Throw(se.Project, new CodeFluentException(ModelMessages.Format(ModelMessages.msgUnknownColumnEntity, se.ClrFullTypeName)));
						return mlist;
					}

					foreach (Column jc1 in columns)
					{
						mlist.Expressions.Add(new ProcedureExpressionStatement(parent, new TableRefColumn(jc1, joinTable)));
					}
				}
			}

			// An empty result is reported but still returned.
			if (mlist.Expressions.Count == 0)
			{
				Project.Throw(se.Project, new CodeFluentException(ModelMessages.Format(ModelMessages.msgUnknownColumnEntity, se.ClrFullTypeName)));
			}

			return mlist;
		}

		/// <summary>
		/// Resolves "parameter.Property". The text before the first dot must name a method
		/// parameter that maps to exactly one procedure parameter present in the passed collection.
		/// The result is that parameter with the property name as its RightExpression, so
		/// "customer.Name" yields the customer parameter with right side "Name". A leading dot, no
		/// dot or an empty property part returns null.
		/// </summary>
		private static ProcedureExpressionStatement CreateConditionExpressionRecordFromParameters(Procedure procedure, ProcedureStatement parent, QueryConfiguration config, ParameterCollection optionalParameters, QueryParameterExpression record)
		{
			int dotpos = record.Identifier.Name.IndexOf('.');

			if (dotpos <= 0)
				return null;

			string propName = record.Identifier.Name.Substring(dotpos + 1).Trim();

			if (string.IsNullOrEmpty(propName))
				return null;

			string paramName = record.Identifier.Name.Substring(0, dotpos);

			var methodParameter = config.Method.Parameters[paramName];

			if (methodParameter == null)
				return null;

			var param = procedure.Parameters.GetParameters(methodParameter);

			if (param.Count != 1)
				return null;

			if (optionalParameters[param[0].Name] == null)
				return null;

			var expr = new ProcedureExpressionStatement(parent, param[0]);
			procedure.MarkSearchExpression(expr, param[0]);

			expr.RightExpression = new ProcedureExpressionStatement(expr, propName);

			return expr;
		}

		/// <summary>
		/// Tries a related-property path first, then an enumeration value. Null means neither
		/// matched, which lets callers fall back to a snippet or a raw order-by.
		/// </summary>
		internal static ProcedureExpressionStatement CreateConditionExpressionForParameter(Procedure procedure, ProcedureStatement parent, QueryConfiguration config, ParameterCollection dataParameters, ParameterCollection optionalParameters, QueryIdentifierExpression astrec, Table table, ProcedureWithJoinsStatement joins, GalreTo.Model.RelationCollection relations, ProcedureJoinStatement join)
		{
			ProcedureExpressionStatement expr = CreateRelatedPropertyExpression(procedure, parent, config, dataParameters, optionalParameters, astrec, table, joins, relations, null, join);

			if (expr != null)
				return expr;

			expr = CreateEnumerationValueExpression(procedure, parent, astrec, table);

			if (expr != null)
				return expr;

			return null;
		}

		/// <summary>
		/// Resolves "Type.Value" to an enumeration constant. The name is first split at the first
		/// dot. If no such type exists, it is split at the last dot, so "My.Enums.Status.Active"
		/// finds type "My.Enums.Status" and value "Active". An unknown value is reported and the
		/// raw value text is returned as a literal.
		/// </summary>
		private static ProcedureExpressionStatement CreateEnumerationValueExpression(Procedure procedure, ProcedureStatement parent, QueryIdentifierExpression astrec, Table table)
		{
			int dotpos = astrec.Name.IndexOf('.');

			if (dotpos <= 0)
				return null;

			string enumValue = astrec.Name.Substring(dotpos + 1);
			string enumTypeName = astrec.Name.Substring(0, dotpos);
			var et = table.Entity.Project.Types.Find(enumTypeName) as GalreTo.Model.Enumeration;

			if (et == null)
			{
				dotpos = astrec.Name.LastIndexOf('.');

				if (dotpos <= 0)
					return null;

				enumTypeName = astrec.Name.Substring(0, dotpos);
				et = table.Entity.Project.Types.Find(enumTypeName) as GalreTo.Model.Enumeration;

				if (et == null)
					return null;

				enumValue = astrec.Name.Substring(dotpos + 1);
			}

			EnumerationValue ev = et.Values[enumValue];

			if (ev == null)
			{
				string name = parent.Name;

				if (string.IsNullOrEmpty(name))
					Project.Throw(et.Project, new CodeFluentException(procedure, ModelMessages.Format(ModelMessages.msgEnumValueNotFound, enumValue, et.DisplayName)));
				else
					Project.Throw(et.Project, new CodeFluentException(procedure, ModelMessages.Format(ModelMessages.msgEnumValueNotFound1, enumValue, et.DisplayName, name)));

				return new ProcedureExpressionStatement(parent, enumValue);
			}

			return new ProcedureExpressionStatement(parent, ev.TypedValue);
		}

		/// <summary>
		/// A property of a lightweight entity maps to a column stored on the owner entity's table.
		/// An unknown property name or a missing column throws.
		/// </summary>
		internal static ProcedureExpressionStatement CreateLightWeightPropertyExpression(ProcedureStatement parent, Property prop, string propertyName)
		{
			Property lightWeightProp = prop.ProjectEntity.Properties[propertyName];

			if (lightWeightProp == null)
				throw new CodeFluentException(parent, ModelMessages.Format(ModelMessages.msgUnknownLightWeightProperty, prop.ProjectEntity.DisplayName, propertyName));

			Column column = prop.Entity.Table.Columns.GetLightWeightColumn(prop, lightWeightProp);

			if (column == null)
				throw new CodeFluentKnownException(parent, ModelMessages.Format(ModelMessages.msgUnknownLightWeightColumn, lightWeightProp.DisplayName, lightWeightProp.Entity.DisplayName));

			return new ProcedureExpressionStatement(parent, new TableRefColumn(column));
		}

		/// <summary>
		/// Resolves "Property.Rest" by joining to the property's related table and recursing there
		/// with Rest. The property is looked up on the table's entity, and then on the procedure
		/// table's entity when the two tables differ. Joins are added in this order: an ascendant
		/// constraint for inherited properties, then a many-to-many join, a foreign key on the
		/// related table matching the symmetric relation, or a foreign key on the property's own
		/// table. If none applies, the failure is reported and null returned.
		/// </summary>
		private static ProcedureExpressionStatement CreateRelatedPropertyExpression(Procedure procedure, ProcedureStatement parent, QueryConfiguration config, ParameterCollection dataParameters, ParameterCollection optionalParameters, QueryIdentifierExpression astrec, Table table, ProcedureWithJoinsStatement joins, GalreTo.Model.RelationCollection relations, Property sourceProperty, ProcedureJoinStatement join)
		{
			int dotpos = astrec.Name.IndexOf('.');

			if (dotpos <= 0)
				return null;

			string propName = astrec.Name.Substring(0, dotpos);
			Property prop = table.Entity.AllProperties[propName];

			if (prop == null && !table.IsEquivalent(procedure.Table) && procedure.Table != null && procedure.Table.Entity != null)
				prop = procedure.Table.Entity.AllProperties[propName];

			if (prop == null)
				return null;

			if (prop.ProjectEntity != null && prop.ProjectEntity.IsLightWeight)
				return CreateLightWeightPropertyExpression(parent, prop, astrec.Name.Substring(dotpos + 1));

			if (!prop.IsPersistent)
			{
				throw new CodeFluentKnownException(procedure, ModelMessages.Format("property", prop.DisplayName));
			}

			if (prop.Relations.Count == 0)
			{
				Project.Throw(prop.Project, new CodeFluentException(procedure, ModelMessages.Format(ModelMessages.msgPropertyWithoutRelation, prop.DisplayName, procedure.Name)));
				return null;
			}

			// A property inherited from another entity needs the ascendant constraint first, so
			// that its table is joined before the relation join is chosen.
			if (!prop.Entity.IsEquivalent(table.Entity))
			{
				Constraint ascendant = table.Entity.Table.GetAscendantConstraint(prop.Entity.Table);
				joins.AddViewConstraints(ascendant, join, AddConstraintOptions.None);
				joins.AddConstraint(ascendant, join, AddConstraintOptions.None);
			}

			var subIdentifier = new QueryIdentifierExpression(astrec.Name.Substring(dotpos + 1));
			Relation relation = prop.ProjectRelation;
			Table relatedTable = relation.RelatedEntity.Table;
			bool solved = false;

			if (relation.RelationType == RelationType.ManyToMany)
			{
				join = joins.AddJoin(0, relation, join, AddConstraintOptions.None, false);
				solved = true;
			}

			if (!solved)
			{
				// The first matching foreign key is used. Each join found is tagged with the
				// property, and the following steps run inside it.
				foreach (Constraint cons in relatedTable.Constraints)
				{
					if (cons.ConstraintType == ConstraintType.ForeignKey && cons.Relation != null && cons.Relation.IsEquivalent(relation.SymmetricRelation))
					{
						joins.AddViewConstraints(cons, join, AddConstraintOptions.None);
						join = joins.AddConstraint(cons, join, AddConstraintOptions.AllowReverse);

						if (join != null)
							join.Property = prop;

						solved = true;
						break;
					}
				}
			}

			if (!solved)
			{
				foreach (Constraint cons in prop.Entity.Table.Constraints)
				{
					if (cons.ConstraintType == ConstraintType.ForeignKey && relation.IsEquivalent(cons.Relation))
					{
						joins.AddViewConstraints(cons, join, AddConstraintOptions.None);
						join = joins.AddConstraint(cons, join, AddConstraintOptions.Deep | AddConstraintOptions.AllowReverse);

						if (join != null)
							join.Property = prop;

						ProcedureJoinStatement.CreateReferenceJoin(cons, join);
						solved = true;
						break;
					}
				}
			}

			if (!solved)
			{
				Project.Throw(prop.Project, new CodeFluentException(procedure, ModelMessages.Format(ModelMessages.msgUnsolvedRelationJoin, prop.DisplayName, procedure.Name)));
				return null;
			}

			// Each relation traversed is added to a collection shared with the recursive call.
			if (relations == null)
				relations = new GalreTo.Model.RelationCollection();

			relations.Add(relation);

			// With an empty remainder, the property's own name is resolved against the related
			// table. If the related entity, walking up its bases as above, holds a property
			// equivalent to sourceProperty, null is returned instead.
			if (subIdentifier.Name.Trim().Length == 0)
			{
				if (sourceProperty != null && relatedTable.Entity != null)
				{
					Entity et = relatedTable.Entity;
					Property relatedProp;

					do
					{
						relatedProp = et.Properties[sourceProperty.Name];

						if (!et.IsProjectDerived)
							break;

						if (relatedProp == null)
							et = et.BaseEntity;
					}
					while (relatedProp == null);

					if (relatedProp != null && sourceProperty.IsEquivalent(relatedProp))
						return null;
				}

				return CreateConditionRecords(procedure, parent, config, dataParameters, optionalParameters, new QueryIdentifierExpression(prop.Name), relatedTable, joins, relations, join);
			}

			return CreateConditionRecords(procedure, parent, config, dataParameters, optionalParameters, subIdentifier, relatedTable, joins, relations, join);
		}

		#endregion
	}
}
