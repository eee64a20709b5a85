/*
 * Generates CodeDom members for a set class: a static method that prepares a persistence command
 * from a model method's procedure, declares and checks its parameters, binds function, paging and
 * order-by values, executes a reader and returns it; helpers that flatten entity-typed parameters
 * into key parameters; trace methods; and statements that update related entities. Model
 * parameters flow into CodeDom parameters, and UserData links each generated parameter back to its
 * model parameter so later passes can recover it. Statements are appended in the order the
 * generated code runs, so reordering calls here reorders the emitted code. The relation helpers
 * read members already added to `_codeType` and tagged with a relation.
 */
namespace GalreTo.Producers.CodeDom
{
    #region usings

    using System;
    using System.CodeDom;
    using System.CodeDom.Compiler;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Runtime.InteropServices;
    using System.Text;
    using GalreTo.Model;
    using GalreTo.Model.Persistence;
    using GalreTo.Model.Code;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Producers.CodeDom.Resources;

    #endregion


    public sealed partial class CodeDomSet
    {

        #region DataLoadAllSorted

        /// <summary>
        /// Copies one parameter of a generated method onto newMethod and appends the matching call
        /// argument to arguments. If the parameter links to a model parameter typed as a project
        /// entity, the entity is not taken as a parameter: its LoadByKey parameters are declared
        /// instead, a local is loaded through LoadByKey, and that local becomes the argument. Any
        /// other parameter is copied with the same type, name and direction.
        /// </summary>
        private static void AddDatasourcesParameter(CodeDomProducer producer, CodeMemberMethod newMethod, CodeParameterDeclarationExpression parameter, IList arguments)
        {
            // Reads the link set by UserData.SetParameter, as CreateDataLoad does for each
            // parameter it declares; a parameter with no link, or a non-entity one, takes the
            // plain-copy branch.
            MethodParameter methodParameter = UserData.GetParameter(parameter);

            if (methodParameter != null && methodParameter.ProjectEntity != null)
            {
                // retreive temporary project
                CodeVariableDeclarationStatement projectStatement = CodeDomUtilities.GetUniqueVariable(newMethod, methodParameter.ProjectEntity.ClrFullTypeName, methodParameter.ProjectEntity.ParameterName);
                // The declaration is added now with no initializer; its InitExpression is filled
                // in further down once the LoadByKey arguments are known, and the same statement
                // object is what gets emitted.
                newMethod.Statements.Add(projectStatement);

                // Holds the LoadByKey call arguments in LoadByKey's parameter order, with nested
                // entity keys flattened in place.
                ArrayList subArguments = new ArrayList();

                // call LoadByKey with individual key and collection parameters
                foreach (MethodParameter subParameter in methodParameter.ProjectEntity.LoadByKeyMethod.Parameters)
                {
                    // Persistence parameters are skipped entirely: they are neither declared on
                    // newMethod nor passed to LoadByKey.
                    if ((subParameter.Options & MethodParameterOptions.PersistenceParameter) != MethodParameterOptions.PersistenceParameter)
                    {
                        // Every generated name starts with the outer parameter's name, which keeps
                        // sub-parameters of different entity parameters apart.
                        string parameterName = methodParameter.ParameterName + ConvertUtilities.Uncamel(subParameter.ParameterName);

                        // An entity-typed sub-parameter is expanded into its key properties, which
                        // adds both the parameters and their arguments.
                        if (subParameter.ProjectEntity != null)
                        {
                            // recursion
                            AddParameterDeclaration(producer, newMethod, subParameter, parameterName, subParameter.ProjectEntity, subArguments);
                        }
                        else
                        {
                            CodeParameterDeclarationExpression newParameter = new CodeParameterDeclarationExpression(subParameter.ClrFullTypeName, parameterName);
                            newParameter.Direction = Helpers.FieldDirectionFromParameterDirection(subParameter.Direction);
                            Helpers.AddCustomAttributes(producer, newParameter.CustomAttributes, subParameter, AttributeContext.DataSource);
                            newMethod.Parameters.Add(newParameter);

                            // In arguments are passed as plain references; out and ref ones are
                            // wrapped in CodeDirectionExpression so the emitted call carries the
                            // out or ref keyword.
                            if (newParameter.Direction == FieldDirection.In)
                            {
                                subArguments.Add(new CodeArgumentReferenceExpression(newParameter.Name));
                            }
                            else
                            {
                                subArguments.Add(new CodeDirectionExpression(newParameter.Direction, new CodeArgumentReferenceExpression(newParameter.Name)));
                            }
                        }
                    }
                }

                // CodeMethodInvokeExpression takes a CodeExpression array, so the ArrayList is
                // copied into one of exactly the collected size.
                CodeExpression[] expressions = new CodeExpression[subArguments.Count];
                subArguments.CopyTo(expressions);

                projectStatement.InitExpression = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(methodParameter.ProjectEntity.ClrFullTypeName), methodParameter.ProjectEntity.LoadByKeyMethod.Name, expressions);
                // The outer call receives the loaded entity local in place of the original
                // parameter.
                arguments.Add(new CodeVariableReferenceExpression(projectStatement.Name));

                // return an empty result if project is null
                CodeConditionStatement ifProjectNull = new CodeConditionStatement();
                ifProjectNull.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(projectStatement.Name), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
                ifProjectNull.TrueStatements.Add(new CodeMethodReturnStatement(new CodeObjectCreateExpression(newMethod.ReturnType)));
                newMethod.Statements.Add(ifProjectNull);
            }
            else
            {
                CodeParameterDeclarationExpression newParameter = new CodeParameterDeclarationExpression(parameter.Type, parameter.Name);
                newParameter.Direction = parameter.Direction;

                if (parameter.Direction == FieldDirection.In)
                {
                    arguments.Add(new CodeArgumentReferenceExpression(parameter.Name));
                }
                else
                {
                    arguments.Add(new CodeDirectionExpression(parameter.Direction, new CodeArgumentReferenceExpression(parameter.Name)));
                }

                newMethod.Parameters.Add(newParameter);
            }
        }

        /// <summary>
        /// Recursively declares one parameter per key property of entity, appending arguments in
        /// key order, depth first. Names are built by concatenation: with parameterName
        /// "orderCustomer" and key "Id" the parameter is "orderCustomerId"; if the key "Owner" is
        /// itself an entity keyed by "Id", it becomes "orderCustomerOwnerId". All the parameters
        /// take the outer parameter's direction.
        /// </summary>
        private static void AddParameterDeclaration(CodeDomProducer producer, CodeMemberMethod newMethod, MethodParameter parameter, string parameterName, Entity entity, IList arguments)
        {
            foreach (Property id in entity.KeyProperties)
            {
                if (id.ProjectEntity != null)
                {
                    AddParameterDeclaration(producer, newMethod, parameter, parameterName + id.Name, id.ProjectEntity, arguments);
                }
                else
                {
                    CodeParameterDeclarationExpression newParameter = new CodeParameterDeclarationExpression(id.ClrFullTypeName, parameterName + id.Name);
                    newParameter.Direction = Helpers.FieldDirectionFromParameterDirection(parameter.Direction);
                    newMethod.Parameters.Add(newParameter);

                    if (newParameter.Direction == FieldDirection.In)
                    {
                        arguments.Add(new CodeArgumentReferenceExpression(newParameter.Name));
                    }
                    else
                    {
                        arguments.Add(new CodeDirectionExpression(newParameter.Direction, new CodeArgumentReferenceExpression(newParameter.Name)));
                    }
                }
            }
        }

        #endregion

        #region DataLoad

        /// <summary>
        /// Supplies this set's producer, type, item entity and CLR type name, plus Enable as the
        /// node callback.
        /// </summary>
        private void CreateDataLoad(Method method)
        {
            CreateDataLoad(_codeDomProducer, _codeType, method, _set.ItemEntity, _set.ClrFullTypeName, new CodeDomEntity.EnableNodeCallback(Enable));
        }

        /// <summary>
        /// Builds a static method named DataPrefix plus the model method name that returns an open
        /// IDataReader. The steps run in emission order: declare the method, declare parameters
        /// with their null or default checks, handle paging, prepare the command, bind procedure,
        /// function, paging and order-by parameters, execute the reader, copy back out and ref
        /// values, and return the reader.
        /// </summary>
        internal static void CreateDataLoad(CodeDomProducer codeDomProducer, CodeTypeDeclaration codeType, Method method, Entity entity, string returnTypeName, CodeDomEntity.EnableNodeCallback enable)
        {
            // Entities that are neither persistent nor lightweight get no data-load method at all.
            if (!entity.IsPersistent && !entity.IsLightWeight)
            {
                return;
            }

            #region Method

            CodeMemberMethod newMethod = new CodeMemberMethod();

            CodeDomEntity.AddPrincipalPermissions(codeDomProducer, method.Rules.GetPrincipalPermissions(), newMethod, enable);

            Helpers.AddCodeDoc(codeDomProducer, method, newMethod);

            // The method joins the type before its name is set; the name can still be replaced
            // when paging applies.
            codeType.Members.Add(newMethod);

            newMethod.Name = codeDomProducer.DataPrefix + method.Name;
            // Static is OR-ed onto the model's access attributes, so the generated method is
            // always static.
            newMethod.Attributes = method.MemberAttributes | MemberAttributes.Static;

            newMethod.ReturnType = new CodeTypeReference(typeof(IDataReader));

            // paging parameters
            CodeParameterDeclarationExpressionCollection pagingParameters = AddPagingParameters(codeDomProducer, newMethod, PagingMode.Declaration, entity);
            #endregion

            #region Procedure

            // parameters
            foreach (MethodParameter methodParameter in method.Parameters)
            {
                // Persistence parameters are left out of the generated signature.
                if ((methodParameter.Options & MethodParameterOptions.PersistenceParameter) != MethodParameterOptions.PersistenceParameter)
                {
                    CodeTypeReference parameterType;

                    // Entity-typed parameters are declared with the entity's own type, not its key
                    // types.
                    if (methodParameter.ProjectEntity != null)
                    {
                        parameterType = Helpers.GetType(codeDomProducer, methodParameter.ProjectEntity);
                    }
                    else
                    {
                        parameterType = Helpers.GetType(codeDomProducer, methodParameter);
                    }

                    // A non-empty typeName attribute on the model element overrides the computed
                    // parameter type.
                    string typeName = XmlUtilities.GetAttribute<string>(methodParameter.Element, "typeName", "http://www.sytara.com/galreto/producers.model/2005/1", null, null);
                    CodeParameterDeclarationExpression parameter;

                    if (string.IsNullOrEmpty(typeName))
                    {
                        parameter = new CodeParameterDeclarationExpression(parameterType, methodParameter.ParameterName);
                    }
                    else
                    {
                        parameter = new CodeParameterDeclarationExpression(typeName, methodParameter.ParameterName);
                    }

                    parameter.Direction = Helpers.FieldDirectionFromParameterDirection(methodParameter.Direction);

                    Helpers.AddCustomAttributes(codeDomProducer, parameter.CustomAttributes, methodParameter, AttributeContext.DataSource);

                    newMethod.Parameters.Add(parameter);
                    // Records the model parameter on the CodeDom parameter so
                    // AddDatasourcesParameter can recover it.
                    UserData.SetParameter(parameter, methodParameter);

                    // Checks are emitted only for parameters that are non-nullable both by their
                    // type and in the model.
                    if (!methodParameter.IsNullable(false) && !methodParameter.IsModelNullable)
                    {
                        if (methodParameter.ProjectEntity != null)
                        {
                            // if (entity == null) return null;
                            CodeConditionStatement checkNull = new CodeConditionStatement();
                            newMethod.Statements.Add(checkNull);
                            checkNull.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression(parameter.Name), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
                            // For an entity parameter, a null argument makes the generated method
                            // return null instead of a reader.
                            checkNull.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(null)));

                            // Null when no key of the entity needs a default-value check, in which
                            // case nothing is added.
                            CodeConditionStatement checkKeys = CreateKeyCheck(codeDomProducer, methodParameter.ProjectEntity, parameter.Name);

                            if (checkKeys != null)
                            {
                                newMethod.Statements.Add(checkKeys);
                            }
                        }
                        else if (methodParameter.MustUsePersistenceDefaultValue && methodParameter.Direction != ParameterDirection.Output && methodParameter.Direction != ParameterDirection.ReturnValue && methodParameter.Direction != ParameterDirection.InputOutput)
                        {
                            CodeConditionStatement throwIf = new CodeConditionStatement();
                            throwIf.Condition = Helpers.CreateEqualsDefaultValueExpression(codeDomProducer, new CodeArgumentReferenceExpression(parameter.Name), methodParameter);
                            throwIf.TrueStatements.Add(CodeDomUtilities.CreateThrow(typeof(ArgumentNullException), new CodePrimitiveExpression(parameter.Name)));

                            newMethod.Statements.Add(throwIf);
                        }

                        // Recorded for every parameter that passes the nullability test, whichever
                        // branch above ran.
                        CodeDomUtilities.AddThrowsExceptionToCollection(newMethod, new CodeTypeReference(typeof(ArgumentNullException)));
                    }
                }
            }

            if (pagingParameters.Count > 0)
            {
                // The name returned replaces the one set earlier for this method.
                newMethod.Name = CreateNoPagingDataLoadMethod(codeDomProducer, codeType, entity, method, returnTypeName, newMethod, pagingParameters);
            }

            Procedure procedure = method.GetProcedure(null, true);
            // The returned command variable is the one every later parameter binding targets.
            CodeVariableDeclarationStatement persistenceStatement = Helpers.AddPrepareCommand(codeDomProducer, newMethod, newMethod.Statements, procedure, entity.Store.Name, entity.Schema);

            CodeDomEntity.AddParameters(codeDomProducer, procedure, method, newMethod, persistenceStatement, false, null, false);

            AddFunctionParameters(codeDomProducer, persistenceStatement, returnTypeName, newMethod.Statements, procedure);

            if (pagingParameters.Count > 1)
            {
                // Page index and size are read from the producer-named arguments, with
                // int.MinValue and int.MaxValue passed as their default expressions.
                Helpers.AddParameter(codeDomProducer, persistenceStatement, newMethod.Statements, procedure.PageIndexParameter.Name, procedure.PageIndexParameter.DbType, new CodeArgumentReferenceExpression(codeDomProducer.IndexParameterName), null, null, new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(int)), "MinValue"), true, false, false, null);
                Helpers.AddParameter(codeDomProducer, persistenceStatement, newMethod.Statements, procedure.PageSizeParameter.Name, procedure.PageSizeParameter.DbType, new CodeArgumentReferenceExpression(codeDomProducer.SizeParameterName), null, null, new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(int)), "MaxValue"), true, false, false, null);
            }

            if (pagingParameters.Count == 1 || pagingParameters.Count >= 3)
            {
                CodeConditionStatement orderBy = new CodeConditionStatement();
                newMethod.Statements.Add(orderBy);
                // The emitted order-by loop runs only when the page options argument is non-null
                // at run time.
                orderBy.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression(codeDomProducer.PageOptionsParameterName), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null));

                AddOrderByParameters(codeDomProducer, persistenceStatement, newMethod, orderBy.TrueStatements, entity);
            }

            // Declared after all bindings so the command is complete when ExecuteReader runs.
            CodeVariableDeclarationStatement readerStatement = CodeDomUtilities.GetUniqueVariable(newMethod, typeof(IDataReader), "reader", new CodeMethodInvokeExpression(Helpers.GetPersistencePropertyReference(entity.Project, entity.Store.Name), "ExecuteReader"));
            newMethod.Statements.Add(readerStatement);

            // Out and ref values are copied back after execution and before the return.
            CodeDomEntity.AddGetOutAndRefParametersValues(codeDomProducer, newMethod, newMethod.Statements, persistenceStatement.Name);

            // The reader is returned open; the generated method never closes it, so closing is
            // left to the caller.
            newMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(readerStatement.Name)));

            #endregion
        }

        /// <summary>
        /// Binds every procedure parameter flagged as a function parameter to a value computed at
        /// run time. A snippet function inserts FunctionName verbatim as the expression; otherwise
        /// the emitted code calls a static method on typeName, so FunctionName "CurrentUser" yields
        /// `TypeName.OnGetCurrentUser()`, which that type must provide.
        /// </summary>
        internal static void AddFunctionParameters(CodeDomProducer codeDomProducer, CodeVariableDeclarationStatement persistence, string typeName, CodeStatementCollection statements, Procedure procedure)
        {
            foreach (Parameter parameter in procedure.Parameters)
            {
                if (parameter.IsFunctionParameter)
                {
                    Enumeration enumType = null;

                    // An enumeration type is passed only when the column's property maps to a
                    // project enumeration.
                    if (parameter.Column != null && parameter.Column.Property != null && parameter.Column.Property.ProjectEnumeration != null)
                    {
                        enumType = parameter.Column.Property.ProjectEnumeration;
                    }

                    CodeExpression defaultValue;
                    // Without a model parameter, the procedure parameter's own default is
                    // converted to its DbType; otherwise the model parameter's default is used.
                    if (parameter.MethodParameter == null)
                    {
                        object defaultParameterValue = ConvertUtilities.ChangeType(parameter.DefaultValue, parameter.DbType);
                        defaultValue = CodeDomUtilities.CreateCodePrimitiveExpression(defaultParameterValue);
                    }
                    else
                    {
                        defaultValue = Helpers.GetDefaultValue(codeDomProducer, parameter.MethodParameter);
                    }

                    if (parameter.IsSnippetFunction)
                    {
                        Helpers.AddParameter(codeDomProducer, persistence, statements, parameter.Name, parameter.DbType, new CodeSnippetExpression(parameter.FunctionName), enumType, null, defaultValue, parameter.MustUsePersistenceDefaultValue, parameter.IsModelNullable, false, parameter.MethodParameter);
                    }
                    else
                    {
                        Helpers.AddParameter(codeDomProducer, persistence, statements, parameter.Name, parameter.DbType, new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeName), "OnGet" + parameter.FunctionName), enumType, null, defaultValue, parameter.MustUsePersistenceDefaultValue, parameter.IsModelNullable, false, parameter.MethodParameter);
                    }
                }
            }
        }

        /// <summary>
        /// Emits `if (p.K1 == default || p.K2 == default ...) throw` with the runtime
        /// "invalidEntityKey" error, passing the comma-separated key names, the parameter name and
        /// the entity type name. Returns null when no key qualifies, so callers must test for null.
        /// </summary>
        private static CodeConditionStatement CreateKeyCheck(CodeDomProducer producer, Entity entity, string parameterName)
        {
            CodeConditionStatement conditionStatement = new CodeConditionStatement();
            CodeBinaryOperatorExpression ifKeysNullCondition = null;
            StringBuilder sb = new StringBuilder();

            // propertyName starts as null; concatenating null with a name gives just the name.
            CreatePropertyKeyCheck(producer, sb, ref ifKeysNullCondition, entity, parameterName, null);

            if (ifKeysNullCondition == null)
            {
                // there is no useful keys to check for null
                return null;
            }

            conditionStatement.TrueStatements.Add(Helpers.CreateRuntimeThrow(producer, "invalidEntityKey", CodeDomUtilities.CreateCodePrimitiveExpression(sb.ToString()), CodeDomUtilities.CreateCodePrimitiveExpression(parameterName), CodeDomUtilities.CreateCodePrimitiveExpression(entity.ClrFullTypeName)));
            conditionStatement.Condition = ifKeysNullCondition;

            return conditionStatement;
        }

        /// <summary>
        /// Walks key properties that need a default check, recursing into entity-typed keys with
        /// the name prefix extended. A key "Customer" whose entity is keyed by "Id" yields a single
        /// property reference `p.CustomerId`, not `p.Customer.Id`. Conditions are chained
        /// left-nested, as ((a || b) || c), and names are appended to sb in the same order.
        /// </summary>
        private static void CreatePropertyKeyCheck(CodeDomProducer producer, StringBuilder sb, ref CodeBinaryOperatorExpression ifKeysNullCondition, Entity entity, string parameterName, string propertyName)
        {
            foreach (Property property in entity.KeyProperties)
            {
                // Keys that don't need a default check are skipped, and so are all the nested keys
                // under them.
                if (CodeDomEntity.MustCheckDefaultValue(property))
                {
                    if (property.ProjectEntity != null)
                    {
                        CreatePropertyKeyCheck(producer, sb, ref ifKeysNullCondition, property.ProjectEntity, parameterName, propertyName + property.Name);
                    }
                    else
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(", ");
                        }

                        sb.Append(propertyName + property.Name);

                        CodeBinaryOperatorExpression thisKeyIdNullCondition = Helpers.CreateEqualsDefaultValueExpression(producer, new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(parameterName), propertyName + property.Name), property);

                        if (ifKeysNullCondition == null)
                        {
                            ifKeysNullCondition = thisKeyIdNullCondition;
                        }
                        else
                        {
                            ifKeysNullCondition = new CodeBinaryOperatorExpression(ifKeysNullCondition, CodeBinaryOperatorType.BooleanOr, thisKeyIdNullCondition);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Emits a loop over the page options' OrderByArguments: `IEnumerator e =
        /// opts.OrderByArguments.GetEnumerator(); bool b; int index = 0; for (b = e.MoveNext(); b;
        /// b = e.MoveNext()) { ... }`. Each argument binds two string parameters, its Name and its
        /// Direction, named by formatting the entity's name formats with index.
        /// </summary>
        private static void AddOrderByParameters(CodeDomProducer codeDomProducer, CodeVariableDeclarationStatement persistence, CodeTypeMember method, CodeStatementCollection statements, Entity entity)
        {
            CodeVariableDeclarationStatement enumerator = CodeDomUtilities.GetUniqueVariable(method, typeof(IEnumerator), "enumerator",
                new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(codeDomProducer.PageOptionsParameterName), "OrderByArguments"), "GetEnumerator", new CodeExpression[] { }))
                ;
            statements.Add(enumerator);

            CodeVariableDeclarationStatement moveNext = CodeDomUtilities.GetUniqueVariable(method, typeof(bool), "b");
            statements.Add(moveNext);

            CodeVariableDeclarationStatement index = CodeDomUtilities.GetUniqueVariable(method, typeof(int), "index", CodeDomUtilities.CreateCodePrimitiveExpression(0));
            statements.Add(index);

            CodeIterationStatement moveNextLoop = new CodeIterationStatement();
            statements.Add(moveNextLoop);
            moveNextLoop.InitStatement = new CodeAssignStatement(new CodeVariableReferenceExpression(moveNext.Name), new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(enumerator.Name), "MoveNext"));
            moveNextLoop.TestExpression = new CodeVariableReferenceExpression(moveNext.Name);
            // The same MoveNext assignment object serves as both initializer and increment of the
            // for loop.
            moveNextLoop.IncrementStatement = moveNextLoop.InitStatement;

            CodeVariableDeclarationStatement argumentDeclaration = CodeDomUtilities.GetUniqueVariable(method, typeof(OrderByArgument), "argument",
                new CodeCastExpression(typeof(OrderByArgument), new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(enumerator.Name), "Current")))
                ;

            moveNextLoop.Statements.Add(argumentDeclaration);

            // With an example format "OrderBy{0}", the names come out as "@OrderBy0", "@OrderBy1",
            // and so on, one per argument.
            CodeExpression expression = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(string)), "Format", CodeDomUtilities.CreateCodePrimitiveExpression("@" + entity.PersistenceOrderByParameterNameFormat), new CodeVariableReferenceExpression(index.Name));
            Helpers.AddParameter(codeDomProducer, persistence, moveNextLoop.Statements, expression, DbType.String, new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(argumentDeclaration.Name), "Name"), null, null, null, true, false, false, null);

            expression = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(string)), "Format", CodeDomUtilities.CreateCodePrimitiveExpression("@" + entity.PersistenceOrderByDirectionParameterNameFormat), new CodeVariableReferenceExpression(index.Name));
            // Direction is cast to int before binding.
            Helpers.AddParameter(codeDomProducer, persistence, moveNextLoop.Statements, expression, DbType.String, new CodeCastExpression(typeof(int), new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(argumentDeclaration.Name), "Direction")), null, null, null, true, false, false, null);

            // index is incremented at the end of the body, so the first argument gets 0.
            moveNextLoop.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(index.Name), new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(index.Name), CodeBinaryOperatorType.Add, CodeDomUtilities.CreateCodePrimitiveExpression(1))));
        }

        #endregion

        #region Trace

        private void CreateTraceMethods()
        {
            _codeType.Members.AddRange(CreateTraceMethods(_codeDomProducer, _set, true));
        }

        /// <summary>
        /// Returns an empty array when the item entity needs no tracing. Otherwise it returns a
        /// protected trace method that writes the open token, then the count token joined with
        /// `this.Count`, then the close token, followed by the entity's common trace methods.
        /// </summary>
        public static CodeMemberMethod[] CreateTraceMethods(CodeDomProducer codeDomProducer, Set set, bool implementsObject)
        {
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");
            if (set == null)
                throw new ArgumentNullException("set");

            List<CodeMemberMethod> members = new List<CodeMemberMethod>();

            if (!set.ItemEntity.MustTrace)
            {
                return members.ToArray();
            }

            #region TraceMethod

            CodeMemberMethod traceMethod = new CodeMemberMethod();
            members.Add(traceMethod);
            UserData.SetTrace(traceMethod, false);
            traceMethod.Name = codeDomProducer.BaseMethodPrefix + codeDomProducer.TraceMethodName;

            // Family is protected access in CodeDom.
            traceMethod.Attributes = MemberAttributes.Family;
            traceMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IndentedTextWriter), Resources.SR.GetString("tokenWriter")));

            CodeDomEntity.AddTraceWriterWrite(traceMethod.Statements, Resources.SR.GetString("tokenOpen"));
            // The emitted code reads `this.Count`, so the generated set class must expose Count.
            traceMethod.Statements.Add(
                    new CodeMethodInvokeExpression(new CodeArgumentReferenceExpression(Resources.SR.GetString("tokenWriter")), "Write",
                        new CodeExpression[]{ CodeDomUtilities.StringConcat(CodeDomUtilities.CreateCodePrimitiveExpression(Resources.SR.GetString("tokenCount")),
                                                                                  new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Count"))})
                    );
            CodeDomEntity.AddTraceWriterWrite(traceMethod.Statements, Resources.SR.GetString("tokenClose"));
            #endregion

            #region Entity

            members.AddRange(CodeDomEntity.AddCommonTraceMethods(codeDomProducer, set.ItemEntity, implementsObject));

            #endregion

            return members.ToArray();
        }

        #endregion

        /// <summary>
        /// For each One or CustomOne relation whose related property is specified, emits `if
        /// (this.field != null) { ... }`. A One relation always marks the related entity Modified,
        /// while CustomOne does so only with ChangeRelatedState tracking. CustomOne also gets the
        /// relation-enforcing assignments. Other relation types emit nothing.
        /// </summary>
        private void UpdateRelationParentState(CodeStatementCollection statements, string parameterName, bool remove)
        {
            foreach (Relation relation in _set.ItemEntity.Relations)
            {
                switch (relation.RelationType)
                {
                    case RelationType.CustomOne:
                    case RelationType.One:
                        if (!relation.RelatedProperty.IsUnspecified)
                        {
                            CodeFieldReferenceExpression field = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), Helpers.GetRelationPropertyPrivateMemberName(relation));
                            CodeConditionStatement condition = new CodeConditionStatement(new CodeBinaryOperatorExpression(field, CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null)));

                            if (relation.RelationType == RelationType.One || (relation.RelatedProperty.TrackingModes & PropertyTrackingModes.ChangeRelatedState) == PropertyTrackingModes.ChangeRelatedState)
                            {
                                condition.TrueStatements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(field, "EntityState"), CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), "Modified")));
                            }

                            if (relation.RelationType == RelationType.CustomOne)
                            {
                                CreateRelationsEnforce(condition.TrueStatements, parameterName, remove, relation);
                            }

                            statements.Add(condition);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Scans members already added to the generated type that carry a relation, and for each
        /// one equivalent to relation, or for every one when relation is null, emits
        /// `param.Property = this.member`, or `= null` when remove is set. Members added later are
        /// not seen.
        /// </summary>
        private void CreateRelationsEnforce(CodeStatementCollection statements, string parameterName, bool remove, Relation relation)
        {
            foreach (CodeTypeMember member in _codeType.Members)
            {
                Relation r = UserData.GetRelation(member);

                if (r != null)
                {
                    if (relation == null || (relation.IsEquivalent(r)))
                    {
                        CodeAssignStatement assign = new CodeAssignStatement();
                        assign.Left = new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(parameterName), r.Property.Name);

                        if (!remove)
                            assign.Right = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), member.Name);
                        else
                            assign.Right = CodeDomUtilities.CreateCodePrimitiveExpression(null);

                        statements.Add(assign);
                    }
                }
            }
        }

        /// <summary>
        /// Counts the relations that feed constructor arguments and finds relation's position among
        /// them. A relation qualifies when its origin is unspecified or a property and it is
        /// CustomOne, or One with a specified related property. With qualifying relations A, B and
        /// C, and relation B, total is 3 and index is 1. Index stays -1 when neither relation nor
        /// its symmetric relation qualifies, and if both match, the later one wins.
        /// </summary>
        internal static void GetConstructorRelationArgumentIndex(Set set, Relation relation, out int total, out int index)
        {
            total = 0;
            index = -1;

            foreach (Relation r in set.ItemEntity.Relations)
            {
                if (r.RelationOrigin == RelationOrigin.Unspecified || r.RelationOrigin == RelationOrigin.Property)
                {
                    if (r.RelationType == RelationType.One || r.RelationType == RelationType.CustomOne)
                    {
                        if (r.RelationType != RelationType.One || !r.RelatedProperty.IsUnspecified)
                        {
                            // relation is dereferenced here, so it must be non-null whenever any
                            // relation qualifies.
                            if (r == relation || r == relation.SymmetricRelation)
                            {
                                index = total;
                            }

                            total++;
                        }
                    }
                }
            }
        }
    }
}
