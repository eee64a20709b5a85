/*
 * Generates, through CodeDom, a private load method that reads rows from an IDataReader either
 * into the generated set itself or, for light-weight lists, into a list passed as an argument.
 * CreateLoadReader adds the method to the type, builds its parameters from the model method and
 * saves the EntityState of entity-typed arguments. It then resets relation fields, clears
 * collections and declares the counters. Next it emits a for loop that reads records, creates
 * entities, reads each record into them and adds them while counting, bounded by max count and
 * page size. Enabled PreLoadEntity rules replace the built-in per-row code, and method-event rules
 * are invoked before and after the loop. AddReadRecordMappings only lengthens the argument list of
 * the light-weight ReadRecord call.
 */
#pragma warning disable 1591

namespace GalreTo.Producers.CodeDom
{
	using System;
	using System.Data;
	using System.Xml;
	using System.CodeDom;
	using System.Transactions;
	using GalreTo.Model;
	using GalreTo.Model.Code;
	using GalreTo.Model.Common;
    using GalreTo.Model.Security;
    using GalreTo.Model.Rules;
    using GalreTo.Runtime;
    using System.Web.Configuration;
    using System.Web.UI.WebControls;
    using System.Web.UI;
    using GalreTo.Runtime.Utilities;
    using System.Collections.Generic;
    using System.Globalization;
    using Rule = GalreTo.Model.Rule;

	public sealed partial class CodeDomSet
	{
		internal static void CreateLoadReader(CodeDomProducer codeDomProducer, CodeTypeDeclaration codeType, Method method, Entity entity, string returnTypeName)
		{
			// Entities that are neither persistent nor light-weight get no load method, and
			// codeType is left untouched.
			if (!entity.IsPersistent
				&& !entity.IsLightWeight)
				return;

			CodeMemberMethod loadMethod = new CodeMemberMethod();
			// The method is added to the type before its body is built, so later steps that
			// enumerate codeType.Members also see it.
			codeType.Members.Add(loadMethod);

			loadMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IDataReader), "reader"));
			loadMethod.Name = method.Name;

			loadMethod.Attributes = MemberAttributes.Private;
			// Pairs each entity-typed parameter with the local that holds its saved EntityState,
			// so the states can be put back after the read loop.
			List<Pair<MethodParameter, CodeVariableDeclarationStatement>> list = new List<Pair<MethodParameter, CodeVariableDeclarationStatement>>();
			// The generated null check on reader comes before every other generated statement,
			// including the state saves and relation resets.
			loadMethod.Statements.Add(CodeDomUtilities.CreateThrowIfNull(new CodeArgumentReferenceExpression("reader"), "reader"));
			AddPagingParameters(codeDomProducer, loadMethod, PagingMode.Uncontrolled, entity);

			foreach (MethodParameter p in method.Parameters)
			{
				// Excluded parameters get no declaration in the generated signature and no state
				// save.
				if ((p.Options & MethodParameterOptions.Exclude) == MethodParameterOptions.Exclude)
					continue;

				CodeTypeReference type;
				if (p.ProjectEntity != null)
					type = Helpers.GetType(codeDomProducer, p.ProjectEntity);
				else
					type = Helpers.GetType(codeDomProducer, p);

				// A typeName attribute in the producer namespace overrides the computed CLR type
				// with a raw type name string.
				string typeName = XmlUtilities.GetAttribute<string>(p.Element, "typeName", Constants.ModelProducerNamespaceUri, (string)null);

				CodeParameterDeclarationExpression declarationParameter;
				if (string.IsNullOrEmpty(typeName))
					declarationParameter = new CodeParameterDeclarationExpression(type, p.ParameterName);
				else
					declarationParameter = new CodeParameterDeclarationExpression(typeName, p.ParameterName);

				Helpers.AddCustomAttributes(codeDomProducer, declarationParameter.CustomAttributes, p, AttributeContext.MethodParameter);
				loadMethod.Parameters.Add(declarationParameter);
				// Ties the generated parameter back to its model parameter through UserData.
				UserData.SetParameter(declarationParameter, p);
				// For entity arguments the generated code declares a state local initialised to
				// Unchanged and, only when the argument is not null, copies its current
				// EntityState into it; the restore at the end of the method uses this value.
				if (p.ProjectEntity != null)
				{
					CodeConditionStatement ifIsInstanceOfStatement = new CodeConditionStatement();
					ifIsInstanceOfStatement.Condition = new CodeBinaryOperatorExpression(
							new CodeVariableReferenceExpression(declarationParameter.Name), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null));

					// The local's base name comes from the project entity's parameter name plus
					// "State", while the null test uses the declared parameter's name.
					CodeVariableDeclarationStatement stateVariableDeclaration = CodeDomUtilities.GetUniqueVariable(loadMethod, typeof(GalreToEntityState),
						p.ProjectEntity.ParameterName + "State", CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), "Unchanged"));

					ifIsInstanceOfStatement.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(stateVariableDeclaration.Name),
								new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(declarationParameter.Name), "EntityState")));

					loadMethod.Statements.Add(stateVariableDeclaration);
					loadMethod.Statements.Add(ifIsInstanceOfStatement);

					list.Add(new Pair<MethodParameter, CodeVariableDeclarationStatement>(p, stateVariableDeclaration));
				}
			}

			// A static method has no set instance to fill, so loaded items go into the list
			// argument, which is appended after all other parameters.
			if (method.ReturnsLightWeightList)
			{
				// For light weight entities, the method is static and the list is passed as a parameter
				loadMethod.Attributes |= MemberAttributes.Static;
				loadMethod.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference(returnTypeName), "list"));
			}
			else
			{
				// Every member tagged with a Relation is assigned: the relation equivalent to the
				// method's relation receives its load parameter, and every other relation field is
				// set to null.
				foreach (CodeTypeMember member in codeType.Members)
				{
					Relation relation = UserData.GetRelation(member);
					if (relation != null)
					{
						CodeAssignStatement assign = new CodeAssignStatement();
						assign.Left = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), member.Name);
						bool equivalent = relation.IsEquivalent(method.Relation);
						if (equivalent)
							assign.Right = new CodeArgumentReferenceExpression(Helpers.GetLoadParameterName(relation));
						else
							assign.Right = CodeDomUtilities.CreateCodePrimitiveExpression(null);

						loadMethod.Statements.Add(assign);
					}
				}
			}

			// Collections are cleared in the generated code before any row is read, with the
			// light-weight flag passed along.
			AddClearCollections(codeDomProducer, loadMethod.Statements, entity.Set, method.ReturnsLightWeightList);

			// count tracks entities actually added; readCount, declared only under Controlled or
			// Mixed paging, tracks every row read.
			CodeVariableDeclarationStatement countVariableDeclaration = CodeDomUtilities.GetUniqueVariable(loadMethod, typeof(int), "count", CodeDomUtilities.CreateCodePrimitiveExpression(0));
			loadMethod.Statements.Add(countVariableDeclaration);

			CodeVariableDeclarationStatement readCountVariableDeclaration = null;
			if (entity.PagingMode == PagingMode.Controlled
				|| entity.PagingMode == PagingMode.Mixed)
			{
				readCountVariableDeclaration = CodeDomUtilities.GetUniqueVariable(loadMethod, typeof(int), "readCount", CodeDomUtilities.CreateCodePrimitiveExpression(0));
				loadMethod.Statements.Add(readCountVariableDeclaration);
			}

			// Declared without an initializer; the loop's init statement assigns it.
			CodeVariableDeclarationStatement readerReadVariableDeclaration = CodeDomUtilities.GetUniqueVariable(loadMethod, typeof(bool), "readerRead", null);
			loadMethod.Statements.Add(readerReadVariableDeclaration);

			// LoadReader method events run after the locals are declared and before the loop; the
			// arguments mirror the load method's parameters in order, keeping ref or out
			// directions.
			if (codeDomProducer.MustAllowExternalCode)
			{
				foreach (Rule methodEventRule in method.Rules.GetMethodEvents(MethodEventType.LoadReader))
				{
					if (!codeDomProducer.IsEnabled(methodEventRule.Element))
						continue;

					CodeExpression[] parameters = new CodeExpression[loadMethod.Parameters.Count];
					for (int i = 0; i < loadMethod.Parameters.Count; i++)
					{
						if (loadMethod.Parameters[i].Direction == FieldDirection.In)
							parameters[i] = new CodeArgumentReferenceExpression(loadMethod.Parameters[i].Name);
						else
							parameters[i] = new CodeDirectionExpression(loadMethod.Parameters[i].Direction, new CodeArgumentReferenceExpression(loadMethod.Parameters[i].Name));
					}

					// The rule's MethodName is a format string with {0} replaced by the model
					// method name, for example "On{0}Read" with method "LoadAll" gives
					// "OnLoadAllRead".
					CodeMethodInvokeExpression invokeExpression = new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), string.Format(CultureInfo.CurrentCulture, ((MethodEventRule)methodEventRule.Instance).MethodName, method.Name), parameters);

					// The call is marked not cloneable and tagged with its rule through UserData.
					UserData.SetCloneableMode(invokeExpression, UserData.ClonableMode.NotCloneable);
					UserData.SetRule(invokeExpression, methodEventRule);
					loadMethod.Statements.Add(invokeExpression);
				}
			}

			// The generated loop has the form for (readerRead = reader.Read(); test; readerRead =
			// reader.Read()).
			CodeIterationStatement forIterationStatement = new CodeIterationStatement();
			loadMethod.Statements.Add(forIterationStatement);

			forIterationStatement.InitStatement = new CodeAssignStatement(new CodeVariableReferenceExpression(readerReadVariableDeclaration.Name),
				new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression("reader"), "Read"));

			// The same statement object serves as both init and increment, so each pass advances
			// the reader before the test is evaluated.
			forIterationStatement.IncrementStatement = forIterationStatement.InitStatement;

			CodeBinaryOperatorExpression testExpressionBinaryOperator;
			// For light-weight lists there is no MaxCount check; only Controlled or Mixed paging
			// adds count < size to readerRead == true.
			if (method.ReturnsLightWeightList)
			{
				if (entity.PagingMode == PagingMode.Controlled
					|| entity.PagingMode == PagingMode.Mixed)
					testExpressionBinaryOperator = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(countVariableDeclaration.Name), CodeBinaryOperatorType.LessThan, new CodeArgumentReferenceExpression(codeDomProducer.SizeParameterName));
				else
					testExpressionBinaryOperator = null;

				if (testExpressionBinaryOperator == null)
					forIterationStatement.TestExpression = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(readerReadVariableDeclaration.Name), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(true));
				else
					forIterationStatement.TestExpression = new CodeBinaryOperatorExpression(new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(readerReadVariableDeclaration.Name), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(true)), CodeBinaryOperatorType.BooleanAnd, testExpressionBinaryOperator);
			}
			else
			{
				// For sets the test is readerRead == true && count < this.MaxCount, plus count <
				// size under paging; with MaxCount 100 and size 20 the loop stops after 20 added
				// entities or when the reader is exhausted.
				testExpressionBinaryOperator = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(countVariableDeclaration.Name), CodeBinaryOperatorType.LessThan, new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), codeDomProducer.MaxCountPropertyName));
				if (entity.PagingMode == PagingMode.Controlled
					|| entity.PagingMode == PagingMode.Mixed)
					testExpressionBinaryOperator = new CodeBinaryOperatorExpression(testExpressionBinaryOperator, CodeBinaryOperatorType.BooleanAnd, new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(countVariableDeclaration.Name), CodeBinaryOperatorType.LessThan, new CodeArgumentReferenceExpression(codeDomProducer.SizeParameterName)));

				forIterationStatement.TestExpression = new CodeBinaryOperatorExpression(new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(readerReadVariableDeclaration.Name),
					CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(true)), CodeBinaryOperatorType.BooleanAnd, testExpressionBinaryOperator);
			}

			// preLoadEntity becomes false only for non light-weight lists, with external code
			// allowed and at least one PreLoadEntity rule enabled; the enabled rules then replace
			// the built-in entity creation.
			Rule[] rules = entity.Rules.GetEntityEvents(EntityEventType.PreLoadEntity);
			bool preLoadEntity = true;
			if (!method.ReturnsLightWeightList && codeDomProducer.MustAllowExternalCode && rules.Length > 0)
			{
				foreach (Rule rule in rules)
				{
					if (codeDomProducer.IsEnabled(rule.Element))
					{
						preLoadEntity = false;
						break;
					}
				}
			}

			// Per-row code goes here by default and is redirected into the CanAddEntity branch
			// when paging needs it.
			CodeStatementCollection statements = forIterationStatement.Statements;

			// readCount is incremented for every row before the CanAddEntity check, so it counts
			// rows read, not rows kept.
			if (readCountVariableDeclaration != null)
			{
				forIterationStatement.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(readCountVariableDeclaration.Name), new CodeBinaryOperatorExpression(
								new CodeVariableReferenceExpression(readCountVariableDeclaration.Name), CodeBinaryOperatorType.Add, CodeDomUtilities.CreateCodePrimitiveExpression(1))));

				// Only rows for which CanAddEntity returns true, given index, size, page options
				// and readCount, are materialised; when rules are active they receive the counters
				// themselves and no condition is emitted.
				if (preLoadEntity)
				{
					CodeConditionStatement conditionStatement = new CodeConditionStatement();
					conditionStatement.Condition = new CodeBinaryOperatorExpression(
						new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(GalreToPersistence)), "CanAddEntity",
							new CodeArgumentReferenceExpression(codeDomProducer.IndexParameterName),
							new CodeArgumentReferenceExpression(codeDomProducer.SizeParameterName),
							new CodeArgumentReferenceExpression(codeDomProducer.PageOptionsParameterName),
							new CodeArgumentReferenceExpression(readCountVariableDeclaration.Name)),
						CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(true));

					forIterationStatement.Statements.Add(conditionStatement);
					statements = conditionStatement.TrueStatements;
				}
			}

			if (preLoadEntity)
			{
				CodeVariableDeclarationStatement entityVariableDeclaration;
				// A light-weight list with a known light-weight return entity creates that type;
				// every other case creates the set's own entity type.
				if (method.ReturnsLightWeightList
					&& method.ReturnsLightWeightEntity != null)
				{
					entityVariableDeclaration = CodeDomUtilities.GetUniqueVariable(loadMethod, method.ReturnsLightWeightEntity.ClrFullTypeName, method.ReturnsLightWeightEntity.ParameterName, CodeDomEntity.CreateEntityCreateExpression(codeDomProducer, method.ReturnsLightWeightEntity, true, true, false));
				}
				else
				{
					entityVariableDeclaration = CodeDomUtilities.GetUniqueVariable(loadMethod, entity.ClrFullTypeName, entity.ParameterName, CodeDomEntity.CreateEntityCreateExpression(codeDomProducer, entity, true, true, false));
				}

				statements.Add(entityVariableDeclaration);
				// The light path calls GalreToLightWeightPersistence.ReadRecord with the reader,
				// the entity cast to IGalreToLightEntity, null, and any mappings from
				// AddReadRecordMappings.
				if (entity.IsLightWeight
					|| (method != null && method.ReturnsLightWeightList))
				{
					// Light persitence
					List<CodeExpression> readRecordParameters = new List<CodeExpression>();
					readRecordParameters.Add(new CodeArgumentReferenceExpression("reader"));
					readRecordParameters.Add(new CodeCastExpression(typeof(IGalreToLightEntity), new CodeVariableReferenceExpression(entityVariableDeclaration.Name)));
					readRecordParameters.Add(new CodePrimitiveExpression(null));
					AddReadRecordMappings(readRecordParameters, entity, method);

					statements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(GalreToLightWeightPersistence)), "ReadRecord", readRecordParameters.ToArray()));
				}
				else
				{
					// Non-light persitence 
					statements.Add(new CodeMethodInvokeExpression(new CodeCastExpression(
						new CodeTypeReference(typeof(IGalreToEntity)),
						new CodeVariableReferenceExpression(entityVariableDeclaration.Name)), "ReadRecord", new CodeArgumentReferenceExpression("reader")));
				}

				// Light-weight lists add and count every materialised row, with no duplicate
				// check.
				if (method.ReturnsLightWeightList)
				{
					statements.Add(new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression("list"), "Add", new CodeVariableReferenceExpression(entityVariableDeclaration.Name)));

					statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(countVariableDeclaration.Name), new CodeBinaryOperatorExpression(
								new CodeVariableReferenceExpression(countVariableDeclaration.Name), CodeBinaryOperatorType.Add, CodeDomUtilities.CreateCodePrimitiveExpression(1))));
				}
				else
				{
					// Sets add an entity only when it is not already contained, and count rises
					// only then, so duplicate rows use up neither MaxCount nor the page size.
					CodeConditionStatement ifNotContainsStatement = new CodeConditionStatement();
					ifNotContainsStatement.Condition = new CodeBinaryOperatorExpression(
						new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), codeDomProducer.BaseMethodPrefix + "Contains", new CodeVariableReferenceExpression(entityVariableDeclaration.Name)),
						CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(false));

					ifNotContainsStatement.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), codeDomProducer.BaseMethodPrefix + "Add", new CodeVariableReferenceExpression(entityVariableDeclaration.Name)));
					ifNotContainsStatement.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(countVariableDeclaration.Name),
								new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(countVariableDeclaration.Name), CodeBinaryOperatorType.Add, CodeDomUtilities.CreateCodePrimitiveExpression(1))));

					statements.Add(ifNotContainsStatement);

					// The state is set to Unchanged after ReadRecord whether or not the entity was
					// added.
					statements.Add(new CodeAssignStatement(
						new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(entityVariableDeclaration.Name), "EntityState"),
						CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), "Unchanged")));
				}
			}
			else
			{
				// Each enabled PreLoadEntity rule is invoked once per row through the entity's
				// instance rule call.
				foreach (Rule rule in rules)
				{
					if (!codeDomProducer.IsEnabled(rule.Element))
						continue;

					EntityEventRule eventRule = (EntityEventRule)rule.Instance;

					List<CodeExpression> methodParameters = new List<CodeExpression>();
					methodParameters.Add(new CodeArgumentReferenceExpression("reader"));
					methodParameters.Add(new CodeArgumentReferenceExpression(codeDomProducer.IndexParameterName));
					methodParameters.Add(new CodeArgumentReferenceExpression(codeDomProducer.SizeParameterName));
					methodParameters.Add(new CodeArgumentReferenceExpression(codeDomProducer.PageOptionsParameterName));
					// This argument is readCount under Controlled or Mixed paging, and count
					// otherwise; count is passed by ref so the rule can report how many entities it
					// added.
					methodParameters.Add(new CodeArgumentReferenceExpression(readCountVariableDeclaration != null ? readCountVariableDeclaration.Name : countVariableDeclaration.Name));
					methodParameters.Add(new CodeDirectionExpression(FieldDirection.Ref, new CodeArgumentReferenceExpression(countVariableDeclaration.Name)));

					statements.Add(CodeDomEntity.GetInstanceRuleInvokeExpression(eventRule, entity, methodParameters.ToArray()));
				}
			}

			// After the loop, saved states are restored in StateComparer order, each only when its
			// argument is not null.
			list.Sort(new StateComparer());
			foreach (Pair<MethodParameter, CodeVariableDeclarationStatement> pair in list)
			{
				CodeConditionStatement ifHasEntityStatement = new CodeConditionStatement();
				ifHasEntityStatement.Condition = new CodeBinaryOperatorExpression(
						new CodeVariableReferenceExpression(pair.First.ParameterName), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null));

				ifHasEntityStatement.TrueStatements.Add(new CodeAssignStatement(
							new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(pair.First.ParameterName), "EntityState"),
							new CodeVariableReferenceExpression(pair.Second.Name)));

				loadMethod.Statements.Add(ifHasEntityStatement);
			}

			// After method events run last, with arguments built the same way as for the
			// LoadReader events.
			if (codeDomProducer.MustAllowExternalCode)
			{
				foreach (Rule methodEventRule in method.Rules.GetMethodEvents(MethodEventType.After))
				{
					if (!codeDomProducer.IsEnabled(methodEventRule.Element))
						continue;

					CodeExpression[] parameters = new CodeExpression[loadMethod.Parameters.Count];
					for (int i = 0; i < loadMethod.Parameters.Count; i++)
					{
						if (loadMethod.Parameters[i].Direction == FieldDirection.In)
							parameters[i] = new CodeArgumentReferenceExpression(loadMethod.Parameters[i].Name);
						else
							parameters[i] = new CodeDirectionExpression(loadMethod.Parameters[i].Direction, new CodeArgumentReferenceExpression(loadMethod.Parameters[i].Name));
					}

					CodeMethodInvokeExpression invokeExpression = new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), string.Format(CultureInfo.CurrentCulture, ((MethodEventRule)methodEventRule.Instance).MethodName, method.Name), parameters);

					UserData.SetCloneableMode(invokeExpression, UserData.ClonableMode.NotCloneable);
					UserData.SetRule(invokeExpression, methodEventRule);
					loadMethod.Statements.Add(invokeExpression);
				}
			}
		}

		/// <summary>
		/// Appends mappings only when the entity's addReadRecordMappings attribute is true, the
		/// entity itself is not light-weight, and the method has an AutoLightWeightEntity.
		/// </summary>
		private static void AddReadRecordMappings(List<CodeExpression> list, Entity entity, Method method)
		{
			if (!XmlUtilities.GetAttribute(entity.Element, "addReadRecordMappings", Constants.ModelProducerNamespaceUri, false))
				return;

			// The only caller reaches this from the light path, so a non light-weight entity here
			// means the method returns a light-weight list.
			if (entity.IsLightWeight)
				return;

			Entity lightWeightEntity = method.AutoLightWeightEntity;
			if (lightWeightEntity != null)
			{
				foreach (Property property in lightWeightEntity.Properties)
				{
					// Only properties whose owning entity is light-weight and that reference a
					// project entity contribute mappings.
					if (property.Entity.IsLightWeight
						&& property.ProjectEntity != null)
					{
						CodeDomEntity.AddLightWeightEntityPropertyMappings(list, property);
					}
				}
			}
		}
	}
}
