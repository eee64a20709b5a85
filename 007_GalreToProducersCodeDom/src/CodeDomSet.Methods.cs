/*
 * Builds CodeDOM members for a generated set class: static count and delete methods that run a
 * model method's stored procedure, the parameter declarations with generated argument checks that
 * these methods share, optional paging and sorting parameters, and a forwarder for load-reader
 * generation. The count and delete builders follow one sequence: resolve the procedure, add the
 * member to _codeType, link it to the model method through UserData, declare parameters, emit
 * Invoking events, prepare and fill the command, execute it, emit Success events and return.
 * DeclareParameters tags each declaration with its model parameter in a first pass and reads that
 * tag back in a second pass to emit the checks.
 */
using System;
using System.Data;
using System.CodeDom;

using GalreTo.Model;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

using GalreTo.Model.Code;
using GalreTo.Model.Persistence;
using GalreTo.Model.Rules;

namespace GalreTo.Producers.CodeDom
{
    public sealed partial class CodeDomSet
    {
        /// <summary>
        /// Emits a static method whose body runs the procedure and returns the first column of the
        /// first row, converted to int through ConvertUtilities.ChangeType. The method is added to
        /// _codeType here, so the null this builder returns does not mean nothing was generated.
        /// </summary>
        private CodeMemberMethod CreateCount(Method method)
        {
            // Nothing is generated when the model method has no procedure, and null is returned.
            Procedure procedure = method.GetProcedure(null, true);

            if (procedure == null)
                return null;
            
            CodeMemberMethod codeMethod = new CodeMemberMethod();

            CodeDomEntity.AddPrincipalPermissions(_codeDomProducer, method.Rules.GetPrincipalPermissions(), codeMethod, Enable);

            Helpers.AddCodeDoc(_codeDomProducer, method, codeMethod);

            _codeType.Members.Add(codeMethod);
            codeMethod.Name = method.Name;
            // Static is added to whatever access and modifier flags the model method declares.
            codeMethod.Attributes = method.MemberAttributes | MemberAttributes.Static;
            codeMethod.ReturnType = new CodeTypeReference(Helpers.NormalizeTypeName(_codeDomProducer.LanguageCode, method.ReturnTypeName));

            // Registers the link in both directions, on the member and on the type, so later steps
            // can find the model method from the generated member.
            UserData.SetMethod(codeMethod, method);
            UserData.SetMethod(_codeType, codeMethod, method);

            // DeclareParameters also appends argument checks to the body, so it must run before
            // the command statements for those checks to come first.
            DeclareParameters(_codeDomProducer, codeMethod, method);

            CodeDomEntity.AddMethodEvents(_codeDomProducer, MethodEventType.Invoking, method, codeMethod, _set.ClrFullTypeName);

            // ret starts at -1, so when the reader returns no row the generated method returns -1
            // instead of a count.
            CodeVariableDeclarationStatement retValue = CodeDomUtilities.GetUniqueVariable(codeMethod, Helpers.NormalizeTypeName(_codeDomProducer.LanguageCode, method.ReturnTypeName), "ret", new CodePrimitiveExpression(-1));
            codeMethod.Statements.Add(retValue);

            CodeVariableDeclarationStatement command = Helpers.AddPrepareCommand(_codeDomProducer, codeMethod, codeMethod.Statements, procedure, _set.ItemEntity.Store.Name, _set.ItemEntity.Schema);

            CodeDomEntity.AddParameters(_codeDomProducer, procedure, method, codeMethod, command, false, null, false);

            AddFunctionParameters(_codeDomProducer, command, Helpers.NormalizeTypeName(_codeDomProducer.LanguageCode, method.ReturnTypeName), codeMethod.Statements, procedure);

            CodeVariableDeclarationStatement readerVariable = CodeDomUtilities.GetUniqueVariable(codeMethod, typeof(IDataReader), "reader", CodeDomUtilities.CreateCodePrimitiveExpression(null));

            codeMethod.Statements.Add(readerVariable);

            // CreateUsing yields a try/finally around the reader variable; statements placed in
            // the finally block run after the try block whether or not reading throws.
            CodeTryCatchFinallyStatement tryFinally = CodeDomUtilities.CreateUsing(readerVariable.Name);

            // Filling the finally block before the execute call goes into the try block is fine,
            // because the two blocks are separate statement collections.
            CodeDomEntity.AddGetOutAndRefParametersValuesAndCompleteCommand(_codeDomProducer, codeMethod, tryFinally.FinallyStatements, command);

            codeMethod.Statements.Add(tryFinally);

            Helpers.AddExecuteReader(command, tryFinally.TryStatements, readerVariable.Name);

            // Only one row is read; any further rows or columns are ignored.
            CodeConditionStatement ifRead = new CodeConditionStatement();
            tryFinally.TryStatements.Add(ifRead);

            ifRead.Condition = new CodeBinaryOperatorExpression(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(readerVariable.Name), "Read"), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(true));

            ifRead.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(retValue.Name), new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeTypeReferenceExpression(typeof(ConvertUtilities)), "ChangeType", new CodeTypeReference(typeof(int))), new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(readerVariable.Name), "GetValue", new CodePrimitiveExpression(0)))));

            // Success events are appended after the try/finally, so they run only when no
            // exception escaped it.
            CodeDomEntity.AddMethodEvents(_codeDomProducer, MethodEventType.Success, method, codeMethod, _set.ClrFullTypeName);

            codeMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(retValue.Name)));
            
            return null;
        }

        /// <summary>
        /// Emits a static delete method that returns either nothing or an int taken from the
        /// procedure's scalar result, depending on the void settings.
        /// </summary>
        private CodeMemberMethod CreateDelete(Method method)
        {
            Procedure procedure = method.GetProcedure(null, true);

            if (procedure == null)
                return null;

            // Project-wide default read from the project XML element, false when the attribute is
            // absent.
            bool globalDeleteReturnVoid = XmlUtilities.GetAttribute<bool>(((Project)method.Project).Element, "deleteMethodsReturnVoid", "http://www.sytara.com/codefluent/producers.model/2005/1", false);

            // A returnsVoid attribute on the method overrides the project value. For example, with
            // the project attribute true and no method attribute the result is void; with the
            // method attribute false it returns int.
            bool deleteReturnVoid = XmlUtilities.GetAttribute<bool>(method.Element, "returnsVoid", "http://www.sytara.com/codefluent/producers.model/2005/1", globalDeleteReturnVoid);

            CodeMemberMethod codeMethod = new CodeMemberMethod();

            // When the method returns void the ReturnType is left unset, which CodeMemberMethod
            // treats as void.
            if (!deleteReturnVoid)
            {
                codeMethod.ReturnType = new CodeTypeReference(typeof(int));
            }

            CodeDomEntity.AddPrincipalPermissions(_codeDomProducer, method.Rules.GetPrincipalPermissions(), codeMethod, Enable);

            Helpers.AddCodeDoc(_codeDomProducer, method, codeMethod);

            _codeType.Members.Add(codeMethod);
            codeMethod.Name = method.Name;
            codeMethod.Attributes = method.MemberAttributes | MemberAttributes.Static;

            UserData.SetMethod(codeMethod, method);
            UserData.SetMethod(_codeType, codeMethod, method);

            DeclareParameters(_codeDomProducer, codeMethod, method);

            CodeDomEntity.AddMethodEvents(_codeDomProducer, MethodEventType.Invoking, method, codeMethod, _set.ClrFullTypeName);

            CodeVariableDeclarationStatement command = Helpers.AddPrepareCommand(_codeDomProducer, codeMethod, codeMethod.Statements, procedure, _set.ItemEntity.Store.Name, _set.ItemEntity.Schema);

            CodeDomEntity.AddParameters(_codeDomProducer, procedure, method, codeMethod, command, false, null, false);

            AddFunctionParameters(_codeDomProducer, command, method.Entity.ClrFullTypeName, codeMethod.Statements, procedure);

            if (deleteReturnVoid)
            {
                // The void path runs the command as a non-query and emits no Success events.
                Helpers.AddExecuteNonQuery(command, codeMethod.Statements);
            }
            else
            {
                CodeVariableDeclarationStatement countVar = CodeDomUtilities.GetUniqueVariable(codeMethod, typeof(int), "count");

                codeMethod.Statements.Add(countVar);

                // -1 is handed to the scalar helper as the default value for the count variable.
                Helpers.AddExecuteScalar(command, codeMethod.Statements, countVar.Name, new CodePrimitiveExpression(-1));

                CodeDomEntity.AddMethodEvents(_codeDomProducer, MethodEventType.Success, method, codeMethod, _set.ClrFullTypeName);

                codeMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(countVar.Name)));
            }

            return codeMethod;
        }

        /// <summary>
        /// Adds one declaration per model parameter, then emits argument checks for the
        /// non-nullable ones.
        /// </summary>
        internal static void DeclareParameters(CodeDomProducer codeDomProducer, CodeMemberMethod method, Method modelMethod)
        {
            foreach (MethodParameter parameter in modelMethod.Parameters)
            {
                // Ignored parameters are neither declared nor tagged, so the second pass never
                // checks them.
                if ((parameter.Options & MethodParameterOptions.Ignore) == MethodParameterOptions.Ignore)
                    continue;

                CodeTypeReference typeReference;

                // Parameters bound to an entity take the entity's type; all others get their type
                // from the parameter itself.
                if (parameter.ProjectEntity != null)
                {
                    typeReference = Helpers.GetType(codeDomProducer, parameter.ProjectEntity);
                }
                else
                {
                    typeReference = Helpers.GetType(codeDomProducer, parameter);
                }

                // A non-empty typeName attribute replaces the computed type with a raw type name
                // string.
                string typeName = XmlUtilities.GetAttribute<string>(parameter.Element, "typeName", "http://www.sytara.com/codefluent/producers.model/2005/1", (string)null);

                CodeParameterDeclarationExpression parameterDeclaration;

                if (string.IsNullOrEmpty(typeName))
                {
                    parameterDeclaration = new CodeParameterDeclarationExpression(typeReference, parameter.ParameterName);
                }
                else
                {
                    parameterDeclaration = new CodeParameterDeclarationExpression(typeName, parameter.ParameterName);
                }

                // Maps the model's ParameterDirection onto the CodeDOM field direction such as ref
                // or out.
                parameterDeclaration.Direction = Helpers.FieldDirectionFromParameterDirection(parameter.Direction);
                
                Helpers.AddCustomAttributes(codeDomProducer, parameterDeclaration.CustomAttributes, parameter, AttributeContext.Parameter);

                method.Parameters.Add(parameterDeclaration);

                // The tag set here is what the second loop reads back to find the model parameter.
                UserData.SetParameter(parameterDeclaration, parameter);
            }

            // Default values for out parameters are emitted before any argument check.
            CodeDomEntity.AddOutParametersDefaultValues(codeDomProducer, method, method.Statements);

            // This loop walks every declared parameter on the method; entries without a model link
            // fail the null check and are skipped.
            foreach (CodeParameterDeclarationExpression parameter in method.Parameters)
            {
                MethodParameter modelParameter = UserData.GetParameter(parameter);

                if (modelParameter != null && (modelParameter.Options & MethodParameterOptions.Ignore) != MethodParameterOptions.Ignore)
                {
                    // A parameter counts as an array or set when its CLR type name contains "[]"
                    // or it is bound to a project set; such parameters get no null checks.
                    bool isArrayOrSetParameter = modelParameter.ClrFullTypeName.IndexOf("[]") >= 0 || modelParameter.ProjectSet != null;

                    // Checks are emitted only for parameters that are non-nullable both in the CLR
                    // sense and in the model, and that are not arrays or sets.
                    if (!modelParameter.IsNullable(false) && !modelParameter.IsModelNullable && !isArrayOrSetParameter)
                    {
                        if (modelParameter.ProjectEntity != null)
                        {
                            // Entity parameters get a throw-if-null followed by a key check when
                            // CreateKeyCheck produces one.
                            method.Statements.Add(CodeDomUtilities.CreateThrowIfNull(new CodeArgumentReferenceExpression(parameter.Name), parameter.Name));

                            CodeConditionStatement ifStatement = CreateKeyCheck(codeDomProducer, modelParameter.ProjectEntity, parameter.Name);
                            if (ifStatement != null)
                                method.Statements.Add(ifStatement);
                        }
                        else if (modelParameter.MustUsePersistenceDefaultValue &&
                            modelParameter.Direction != ParameterDirection.Output &&
                            modelParameter.Direction != ParameterDirection.ReturnValue &&
                            modelParameter.Direction != ParameterDirection.InputOutput)
                        {
                            // Input-only parameters that must use the persistence default throw
                            // ArgumentNullException, carrying the parameter name, when the
                            // argument equals that default value.
                            CodeConditionStatement ifMustReset = new CodeConditionStatement();

                            ifMustReset.Condition = Helpers.CreateEqualsDefaultValueExpression(codeDomProducer, new CodeArgumentReferenceExpression(parameter.Name), modelParameter);

                            ifMustReset.TrueStatements.Add(CodeDomUtilities.CreateThrow(typeof(ArgumentNullException), new CodePrimitiveExpression(parameter.Name)));

                            method.Statements.Add(ifMustReset);
                        }

                        // ArgumentNullException is recorded as thrown for every parameter that
                        // reaches this point, even when neither branch above emitted a check.
                        CodeDomUtilities.AddThrowsExceptionToCollection(method, new CodeTypeReference(typeof(ArgumentNullException)));
                    }
                }
            }
        }

        /// <summary>
        /// Inserts paging and sorting parameters at the front of the method's parameter list, adds
        /// clamping statements to its body, and returns just the inserted parameters.
        /// </summary>
        private static CodeParameterDeclarationExpressionCollection AddPagingParameters(
            CodeDomProducer codeDomProducer, CodeMemberMethod method, PagingMode filterMode, Entity entity)
        {
            int location = 0;

            CodeParameterDeclarationExpression sizeParameter = null;

            CodeParameterDeclarationExpression optionsParameter = null;

            CodeParameterDeclarationExpressionCollection additionalParameters = new CodeParameterDeclarationExpressionCollection();

            // The None and Advanced paging modes add no index or size parameters.
            if (entity.PagingMode != PagingMode.None && entity.PagingMode != PagingMode.Advanced)
            {
                // Index and size are added when the entity's paging mode differs from filterMode,
                // or when filterMode is None; they then take positions 0 and 1.
                if (entity.PagingMode != filterMode || filterMode == PagingMode.None)
                {
                    CodeParameterDeclarationExpression indexParameter = new CodeParameterDeclarationExpression(typeof(int), codeDomProducer.IndexParameterName);
                    method.Parameters.Insert(location++, indexParameter);

                    additionalParameters.Add(indexParameter);

                    sizeParameter = new CodeParameterDeclarationExpression(typeof(int), codeDomProducer.SizeParameterName);
                    method.Parameters.Insert(location++, sizeParameter);

                    additionalParameters.Add(sizeParameter);

                    CodeConditionStatement ifIndexIsLessThanTwo = new CodeConditionStatement();

                    // Clamps a negative index to 0, for example -5 becomes 0.
                    ifIndexIsLessThanTwo.Condition =
                        new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression(indexParameter.Name),
                        CodeBinaryOperatorType.LessThan, new CodePrimitiveExpression(0));

                    ifIndexIsLessThanTwo.TrueStatements.Add(
                        new CodeAssignStatement(new CodeArgumentReferenceExpression(indexParameter.Name), new CodePrimitiveExpression(0)));

                    method.Statements.Add(ifIndexIsLessThanTwo);
                }
            }

            // With sorting enabled, the PageOptions parameter goes at location, which is right
            // after index and size when they were added and first otherwise.
            if (entity.SortingMode != SortingMode.None)
            {
                optionsParameter = new CodeParameterDeclarationExpression(typeof(PageOptions), codeDomProducer.PageOptionsParameterName);
                method.Parameters.Insert(location, optionsParameter);
                additionalParameters.Add(optionsParameter);
            }

            // Size clamping is emitted only when a size parameter was added.
            if (sizeParameter != null)
            {
                CodeConditionStatement ifSizeIsNegative = new CodeConditionStatement();

                ifSizeIsNegative.Condition =
                    new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression(sizeParameter.Name),
                    CodeBinaryOperatorType.LessThan, new CodePrimitiveExpression(0));

                // A negative size becomes options.DefaultPageSize when options are passed, and
                // int.MaxValue otherwise, so -1 with null options means no page limit.
                if (optionsParameter != null)
                {
                    CodeConditionStatement ifOptionsIsntNull = new CodeConditionStatement();
                    ifOptionsIsntNull.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression(optionsParameter.Name),
                        CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null));

                    ifOptionsIsntNull.TrueStatements.Add(
                        new CodeAssignStatement(new CodeArgumentReferenceExpression(sizeParameter.Name),
                        new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(optionsParameter.Name), "DefaultPageSize")));

                    ifOptionsIsntNull.FalseStatements.Add(
                        new CodeAssignStatement(new CodeArgumentReferenceExpression(sizeParameter.Name),
                        new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(int)), "MaxValue")));

                    ifSizeIsNegative.TrueStatements.Add(ifOptionsIsntNull);
                }
                else
                {
                    ifSizeIsNegative.TrueStatements.Add(
                        new CodeAssignStatement(new CodeArgumentReferenceExpression(sizeParameter.Name),
                        new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(int)), "MaxValue")));

                }

                method.Statements.Add(ifSizeIsNegative);
            }

            return additionalParameters;
        }

        /// <summary>
        /// Forwards to the static overload using this set's type, its item entity and the
        /// normalized return type name.
        /// </summary>
        private void CreateLoadReader(Method method)
        {
            CreateLoadReader(_codeDomProducer, _codeType, method, _set.ItemEntity, Helpers.NormalizeTypeName(_codeDomProducer.LanguageCode, method.ReturnTypeName));
        }
    }
}
