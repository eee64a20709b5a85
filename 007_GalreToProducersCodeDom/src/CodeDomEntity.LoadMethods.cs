/*
 * Builds, through CodeDOM, the static load method that an entity class exposes for a model Method,
 * together with parameter-binding helpers that other generators can call. CreateLoadMethod first
 * declares the signature. Entity-typed parameters are expanded into one argument per key property
 * through AddParameterDeclaration. It then emits, in order, default assignments for out arguments,
 * early-return guards through AddIfNull, creation of the result object and ItemCreated event
 * calls. When the method has a procedure, it adds command preparation, parameter registration
 * through AddParameters and reader execution. UserData tags tie each generated argument
 * declaration back to its MethodParameter. AddParameters depends on those tags and on entity-key
 * arguments sitting next to each other in declaration order.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Data;
using System.ComponentModel;
using System.Globalization;
using GalreTo.Model.Persistence;
using GalreTo.Model.Code;
using GalreTo.Model;
using GalreTo.Model.Rules;
using GalreTo.Runtime.Utilities;
using Rule = GalreTo.Model.Rule;
using PersistenceParameter = GalreTo.Model.Persistence.Parameter;
using PersistenceParameterCollection = GalreTo.Model.Persistence.ParameterCollection;

namespace GalreTo.Producers.CodeDom
{
    public sealed partial class CodeDomEntity
    {
        /// <summary>
        /// Returns null, and adds nothing to the type, when the entity is neither persistent nor
        /// lightweight, so callers must handle a null result. Otherwise the method object is
        /// registered on the type early and then filled in place. The order of emitted statements
        /// matters: out defaults, guards, creation, events, then the command or a plain return.
        /// </summary>
        private CodeMemberMethod CreateLoadMethod(Method method)
        {
            if (!_entity.IsPersistent && !_entity.IsLightWeight)
            {
                return null;
            }

            CodeMemberMethod loadMethod = new CodeMemberMethod();
            AddPrincipalPermissions(_codeDomProducer, method.Rules.GetPrincipalPermissions(), loadMethod, Enable);
            Helpers.AddCodeDoc(_codeDomProducer, method, loadMethod);
            // A method counts as the load-by-key method only when the entity has one and its
            // SignatureKey equals this method's. Two distinct Method objects with the same
            // signature therefore both qualify.
            bool loadByKey = method.Entity.LoadByKeyMethod != null && method.Entity.LoadByKeyMethod.SignatureKey == method.SignatureKey;

            if (loadByKey)
            {
                // Every generated load method gets the LoadBy tag, but only the matching by-key
                // method also gets the LoadByKey tag.
                UserData.SetLoadByKey(_codeType, loadMethod);
            }
            UserData.SetLoadBy(_codeType, loadMethod);
            UserData.SetMethod(_codeType, loadMethod, method);

            Helpers.AddCustomAttributes(_codeDomProducer, loadMethod, method, AttributeContext.Method);
            // The member is added before its name, attributes and body are set; later changes
            // still apply, because the same object is mutated.
            _codeType.Members.Add(loadMethod);

            // Without an explicit defaultSelectMethod attribute in the producer namespace, this is
            // true only for the load-by-key method of an entity with no descendants. For example,
            // a by-key load on a leaf entity gives true, while the same method on a base entity
            // with subclasses gives false.
            bool defaultSelectMethod = XmlUtilities.GetAttribute(_entity.Element, "defaultSelectMethod", "http://www.sytara.com/codefluent/producers.model/2005/1", loadByKey && _entity.AllDescendants.Count == 0);

            // Marks the method with DataObjectMethodAttribute as a Select method, passing the
            // computed default flag, so design-time data-binding tools can list it.
            loadMethod.CustomAttributes.Add
                (
                new CodeAttributeDeclaration(typeof(DataObjectMethodAttribute).FullName,
                    new CodeAttributeArgument(CodeDomUtilities.GetEnumValueExpression(typeof(DataObjectMethodType), "Select")),
                    new CodeAttributeArgument(new CodePrimitiveExpression(defaultSelectMethod))
                    )
                );

            loadMethod.Name = method.Name;
            // When the model method has a base method, the New modifier is added so the generated
            // static member hides the inherited one instead of clashing with it.
            if (method.BaseMethod != null)
                loadMethod.Attributes = method.MemberAttributes | MemberAttributes.Static | MemberAttributes.New;
            else
                loadMethod.Attributes = method.MemberAttributes | MemberAttributes.Static;
            loadMethod.ReturnType = new CodeTypeReference(Helpers.NormalizeTypeName(_codeDomProducer.LanguageCode, method.ReturnTypeName));

            // parameters
            foreach (MethodParameter parameter in method.Parameters)
            {
                if ((parameter.Options & MethodParameterOptions.Parameter) == MethodParameterOptions.Parameter)
                {
                    // parameter is a reference to another parameter
                    continue;
                }

                // An entity-typed parameter is not declared as the entity; it becomes one argument
                // per key property. For example, parameter "customer" on an entity keyed by Id
                // yields an argument "customerId". Guards on those arguments return the entity's
                // return expression.
                if (parameter.ProjectEntity!=null)
                {
                    AddParameterDeclaration(_codeDomProducer, loadMethod, parameter, parameter.ParameterName, parameter.ProjectEntity, GetEntityReturnExpression(_codeDomProducer, _entity));
                }
                else
                {
                    // The computed type reference is used unless the parameter element carries an
                    // explicit typeName attribute, whose string is then used as the type as
                    // written.
                    CodeTypeReference typeRef = Helpers.GetType(_codeDomProducer, parameter);

                    string typeName = XmlUtilities.GetAttribute<string>(parameter.Element, "typeName", "http://www.sytara.com/codefluent/producers.model/2005/1", null, null);
                    CodeParameterDeclarationExpression parameterExpression;
                    if (string.IsNullOrEmpty(typeName))
                        parameterExpression = new CodeParameterDeclarationExpression(typeRef, parameter.ParameterName);
                    else
                        parameterExpression = new CodeParameterDeclarationExpression(typeName, parameter.ParameterName);

                    parameterExpression.Direction = Helpers.FieldDirectionFromParameterDirection(parameter.Direction);

                    Helpers.AddCustomAttributes(_codeDomProducer, parameterExpression.CustomAttributes, parameter, AttributeContext.Parameter);
                    loadMethod.Parameters.Add(parameterExpression);

                    // This tag is what the null-guard loop below and AddParameters use to find the
                    // model parameter behind each declaration.
                    UserData.SetParameter(parameterExpression, parameter);
                }
            }

            // C# requires out arguments to be assigned before any return, so these assignments are
            // emitted ahead of the guards, whose early returns would otherwise fail to compile.
            AddOutParametersDefaultValues(_codeDomProducer, loadMethod, loadMethod.Statements);
            
            // Runs only after every argument is declared. Entity-key arguments are skipped here
            // because their tag's ProjectEntity is set, and AddParameterDeclaration has already
            // emitted their guards. Out and ref arguments are also skipped.
            foreach (CodeParameterDeclarationExpression parameterExpression in loadMethod.Parameters)
            {
                MethodParameter parameter = UserData.GetParameter(parameterExpression);
                if (parameter != null)
                {
                    if ((parameter.Options & MethodParameterOptions.Parameter) != MethodParameterOptions.Parameter && parameter.ProjectEntity == null && parameter.ModelNullable != GalreTo.Model.Code.Nullable.Yes && parameterExpression.Direction == FieldDirection.In)
                    {
                        // The nullable flag comes from parameter.Nullable; when it is Yes,
                        // AddIfNull emits nothing and the argument may legitimately hold its
                        // default value.
                        AddIfNull(_codeDomProducer, loadMethod.Statements, (parameter.Nullable == GalreTo.Model.Code.Nullable.Yes), parameter, parameterExpression, GetEntityReturnExpression(_codeDomProducer, _entity));
                    }
                }
            }

            // create the entity

            CodeExpression entityCreateExpression;

            // If the method returns exactly this entity type, the entity-specific creation
            // expression is used, with null checking and replacement allowed. Any other return
            // type is created as a plain object with the temporary status set.
            if (method.ReturnTypeName == _entity.ClrFullTypeName)
            {
                entityCreateExpression = CreateEntityCreateExpression(_codeDomProducer, _entity, /*check null*/true, /*allow replace*/true, /* set temporary status = */ false);
            }
            else
            {
                entityCreateExpression = CreateObjectCreateExpression(_codeDomProducer, Helpers.NormalizeTypeName(_codeDomProducer.LanguageCode, method.ReturnTypeName), /* set temporary status = */ true);
            }

            // Declares the local result variable, based on the entity's ParameterName and typed by
            // the normalized return type, with the creation expression as its initializer. Later
            // event calls and AddParameters refer to it by this declaration's Name.
            CodeVariableDeclarationStatement entityItem = CodeDomUtilities.GetUniqueVariable(loadMethod, Helpers.NormalizeTypeName(_codeDomProducer.LanguageCode, method.ReturnTypeName), _entity.ParameterName, entityCreateExpression);
            loadMethod.Statements.Add(entityItem);

            if (_codeDomProducer.MustAllowExternalCode)
            {
                // Each enabled ItemCreated rule produces a static call on the entity type. The
                // arguments are the new item first, followed by every declared argument in
                // declaration order, so the user method's signature must match that shape.
                foreach (Rule rule in method.Rules.GetMethodEvents(MethodEventType.ItemCreated))
                {
                    if (_codeDomProducer.IsEnabled(rule.Element))
                    {
                        CodeExpression[] parameters = new CodeExpression[loadMethod.Parameters.Count + 1];
                        parameters[0] = new CodeArgumentReferenceExpression(entityItem.Name);
                        for (int i = 0; i < loadMethod.Parameters.Count; i++)
                        {
                            parameters[i + 1] = new CodeArgumentReferenceExpression(loadMethod.Parameters[i].Name);
                        }

                        // The rule's MethodName is used as a composite format string with the
                        // model method's name as argument 0. For example, a MethodName of
                        // "{0}Created" on method "LoadByName" calls "LoadByNameCreated".
                        CodeMethodInvokeExpression methodInvokeExpression = new CodeMethodInvokeExpression(
                            new CodeTypeReferenceExpression(_entity.ClrFullTypeName),
                            string.Format(CultureInfo.CurrentCulture, ((MethodEventRule)rule.Instance).MethodName, method.Name),
                            parameters
                    );

                        // The call is marked not cloneable and tagged with its rule so later
                        // processing of the CodeDOM tree can identify it.
                        UserData.SetCloneableMode(methodInvokeExpression, UserData.ClonableMode.NotCloneable);
                        UserData.SetRule(methodInvokeExpression, rule);
                        loadMethod.Statements.Add(methodInvokeExpression);
                    }
                }
            }

            // A null procedure means no database access is generated; the method then only creates
            // the item and returns the entity return expression.
            Procedure procedure = method.GetProcedure(null, true);

            if (procedure != null)
            {
                // create the command

                CodeVariableDeclarationStatement loadCommand = Helpers.AddPrepareCommand(_codeDomProducer, loadMethod, loadMethod.Statements, procedure, _entity.Store.Name, _entity.Schema);

                // add the parameters
                AddParameters(_codeDomProducer, procedure, method, loadMethod, loadCommand, true, entityItem, true);

                // function parameter

                CodeDomSet.AddFunctionParameters(_codeDomProducer, loadCommand, _entity.ClrFullTypeName, loadMethod.Statements, procedure);

                // The command, model method, generated method and result variable are handed on so
                // the reader code can fill the item and finish the method body.
                AddExecuteReader(loadCommand, method, loadMethod, entityItem);
            }
            else
            {
                loadMethod.Statements.Add(new CodeMethodReturnStatement(GetEntityReturnExpression(_codeDomProducer, _entity)));
            }

            return loadMethod;
        }

        /// <summary>
        /// Emits one assignment per out argument, in declaration order. The value is the model
        /// parameter's default when the declaration is tagged, otherwise a null literal.
        /// </summary>
        internal static void AddOutParametersDefaultValues(CodeDomProducer codeDomProducer, CodeMemberMethod method, CodeStatementCollection statements)
        {
            foreach (CodeParameterDeclarationExpression pe in method.Parameters)
            {
                if (pe.Direction == FieldDirection.Out)
                {
                    MethodParameter param = UserData.GetParameter(pe);
                    CodeExpression ce = (param != null) ? Helpers.GetDefaultValue(codeDomProducer, param) : new CodePrimitiveExpression(null);
                    statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(pe.Name), ce));
                }
            }
        }

        /// <summary>
        /// For each out or ref argument, emits code that reads its value back from the named
        /// persistence variable. The same default expression used for out initialization serves as
        /// the fallback value passed to AddGetParameterValue.
        /// </summary>
        internal static void AddGetOutAndRefParametersValues(CodeDomProducer codeDomProducer, CodeMemberMethod method, CodeStatementCollection statements, string persistenceName)
        {
            foreach (CodeParameterDeclarationExpression pe in method.Parameters)
            {
                if (pe.Direction == FieldDirection.Out || pe.Direction == FieldDirection.Ref)
                {
                    MethodParameter param = UserData.GetParameter(pe);
                    CodeExpression ce = (param != null) ? Helpers.GetDefaultValue(codeDomProducer, param) : new CodePrimitiveExpression(null);
                    // The database-side name comes from the tagged model parameter's Name when
                    // present, otherwise from the declaration's own name, and is normalized either
                    // way.
                    string paramName = Helpers.NormalizeParameterName((param != null) ? param.Name : pe.Name);
                    Helpers.AddGetParameterValue(pe.Name, paramName, persistenceName, ce, statements);
                }
            }
        }

        /// <summary>
        /// When the method has out or ref arguments, the reads go in a try block and command
        /// completion goes in its finally block, so the command is completed even if reading a
        /// value throws. Without such arguments, completion is emitted directly.
        /// </summary>
        internal static void AddGetOutAndRefParametersValuesAndCompleteCommand(CodeDomProducer codeDomProducer, CodeMemberMethod method, CodeStatementCollection statements, CodeVariableDeclarationStatement persistence)
        {
            if (CodeDomUtilities.HasOutOrRefParameter(method))
            {
                CodeTryCatchFinallyStatement tryStatement = new CodeTryCatchFinallyStatement();
                statements.Add(tryStatement);
                AddGetOutAndRefParametersValues(codeDomProducer, method, tryStatement.TryStatements, persistence.Name);
                Helpers.AddCompleteCommand(codeDomProducer, tryStatement.FinallyStatements, persistence);
            }
            else
            {
                Helpers.AddCompleteCommand(codeDomProducer, statements, persistence);
            }
        }

        /// <summary>
        /// Same as the overload above, but only a store name is known. A persistence variable is
        /// declared inside the try block from the store's persistence property, and completion in
        /// the finally block goes by store name.
        /// </summary>
        internal static void AddGetOutAndRefParametersValuesAndCompleteCommand(CodeDomProducer codeDomProducer, CodeMemberMethod method, CodeStatementCollection statements, string storeName)
        {
            if (CodeDomUtilities.HasOutOrRefParameter(method))
            {
                CodeTryCatchFinallyStatement tryStatement = new CodeTryCatchFinallyStatement();
                statements.Add(tryStatement);

                CodeVariableDeclarationStatement ps = CodeDomUtilities.GetUniqueVariable(method, Helpers.GetPersistenceReference(codeDomProducer), "persistence", Helpers.GetPersistencePropertyReference(codeDomProducer.Project, storeName));
                tryStatement.TryStatements.Add(ps);

                AddGetOutAndRefParametersValues(codeDomProducer, method, tryStatement.TryStatements, ps.Name);
                Helpers.AddCompleteCommand(codeDomProducer, tryStatement.FinallyStatements, storeName);
            }
            else
            {
                Helpers.AddCompleteCommand(codeDomProducer, statements, storeName);
            }
        }

        /// <summary>
        /// Recursive. A key property that is itself an entity reference is expanded further, with
        /// names concatenated; for example, "order" with key "Customer" whose key is "Id" yields
        /// "orderCustomerId". Every resulting declaration carries the same MethodParameter tag plus
        /// its key property, and follows the direction of the original parameter. Throws when
        /// producer or entity is null.
        /// </summary>
        public static void AddParameterDeclaration(CodeDomProducer producer, CodeMemberMethod loadMethod, MethodParameter parameter, string parameterName, Entity entity, CodeExpression ret)
        {
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }

            if (entity == null)
            {
                throw new ArgumentNullException("entity");
            }

            foreach (Property property in entity.KeyProperties)
            {
                if (property.ProjectEntity != null)
                {
                    AddParameterDeclaration(producer, loadMethod, parameter, parameterName + property.Name, property.ProjectEntity, ret);
                }
                else
                {
                    CodeParameterDeclarationExpression parameterExpression = new CodeParameterDeclarationExpression(property.ClrFullTypeName, parameterName + property.Name);
                    parameterExpression.Direction = Helpers.FieldDirectionFromParameterDirection(parameter.Direction);
                    Helpers.AddCustomAttributes(producer, parameterExpression.CustomAttributes, parameter, AttributeContext.Parameter);
                    loadMethod.Parameters.Add(parameterExpression);
                    UserData.SetParameter(parameterExpression, parameter);
                    UserData.SetParameterKeyProperty(parameterExpression, property);

                    // returnOnDefaultKeyValue defaults to true, which passes nullable as false to
                    // AddIfNull and so emits a guard returning ret when the key argument holds its
                    // default. Setting the attribute to false suppresses that guard.
                    bool returnOnDefaultKeyValue = XmlUtilities.GetAttribute(parameter.Element, "returnOnDefaultKeyValue", "http://www.sytara.com/codefluent/producers.model/2005/1", true);
                    AddIfNull(producer, loadMethod.Statements, /*nullable=*/!returnOnDefaultKeyValue, property, parameterExpression, ret);
                }
            }
        }

        /// <summary>
        /// Emits an early return of ret when the argument holds null or its type's default. Nothing
        /// happens when nullable is true, and the argument checks run only when it is false.
        /// MustCheckDefaultValue can also veto the guard for a given typed object.
        /// </summary>
        public static void AddIfNull(CodeDomProducer producer, CodeStatementCollection statements, bool nullable, ITypedObject typedObject, CodeParameterDeclarationExpression parameterExpression, CodeExpression ret)
        {
            if (!nullable)
            {
                if (producer == null)
                {
                    throw new ArgumentNullException("producer");
                }

                if (statements == null)
                {
                    throw new ArgumentNullException("statements");
                }

                if (typedObject == null)
                {
                    throw new ArgumentNullException("typedObject");
                }

                if (parameterExpression == null)
                {
                    throw new ArgumentNullException("parameterExpression");
                }

                if (!MustCheckDefaultValue(typedObject))
                {
                    return;
                }

                CodeConditionStatement ifStatement = new CodeConditionStatement();

                // Entity-typed values are compared to null by reference; other types use the
                // producer's equals-default expression for their type.
                if (typedObject.IsEntity)
                {
                    ifStatement.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression(parameterExpression.Name), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
                }
                else
                {
                    ifStatement.Condition = Helpers.CreateEqualsDefaultValueExpression(producer, /*left=*/new CodeArgumentReferenceExpression(parameterExpression.Name), typedObject);
                }

                // Without a return expression the guard returns a null literal.
                if (ret == null)
                {
                    ret = CodeDomUtilities.CreateCodePrimitiveExpression(null);
                }

                ifStatement.TrueStatements.Add(new CodeMethodReturnStatement(ret));
                statements.Add(ifStatement);
            }
        }

        /// <summary>
        /// Walks the declared arguments by index and registers the matching procedure parameters on
        /// the persistence command. The by-key path assumes that the key arguments produced for one
        /// entity parameter are consecutive and in the same order as
        /// procedure.Parameters.GetParameters returns them.
        /// </summary>
        internal static void AddParameters(CodeDomProducer codeDomProducer, Procedure procedure, Method method, CodeMemberMethod loadMethod, CodeVariableDeclarationStatement persistence, bool byKeyProperties, CodeVariableDeclarationStatement entityItem, bool entityClass)
        {
            // add the parameters
            for (int i = 0; i < loadMethod.Parameters.Count; i++)
            {
                CodeParameterDeclarationExpression pe = loadMethod.Parameters[i];
                MethodParameter param = UserData.GetParameter(pe);

                // Untagged declarations and references to other parameters produce no database
                // parameter.
                if (param == null || (param.Options & MethodParameterOptions.Parameter) == MethodParameterOptions.Parameter)
                {
                    // parameter is a reference to another parameter
                    continue;
                }

                if (param.ProjectEntity != null)
                {
                    // if the MethodParameter refers to an entity, add the parameters of the entity or its key properties
                    CodeConditionStatement ifStatement = null;
                    // The non-null wrapper is built only on the object path for nullable
                    // parameters. By-key arguments are already guarded by an early return when
                    // they hold defaults.
                    if (!byKeyProperties && param.IsNullable(false))
                    {
                        ifStatement = new CodeConditionStatement();
                        ifStatement.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression(param.ParameterName), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
                    }

                    PersistenceParameterCollection parameters = procedure.Parameters.GetParameters(param);
                    if (parameters.Count > 0)
                    {
                        if (byKeyProperties)
                        {
                            for (int j = 0; j < parameters.Count; j++)
                            {
                                PersistenceParameter pp = parameters[j];
                                // The j-th procedure parameter is bound to declaration i + j,
                                // which relies on the consecutive layout created by
                                // AddParameterDeclaration.
                                Helpers.AddParameter(codeDomProducer, persistence, loadMethod.Statements, pp.Name, pp.DbType, new CodeArgumentReferenceExpression(loadMethod.Parameters[i + j].Name), null, null, pp.MustUsePersistenceDefaultValue, false, Helpers.IsArray(BaseProducer.GetNamespaceUri(codeDomProducer), pp, codeDomProducer.MustUseLegacyStringArrayMode), pp.MethodParameter);
                            }

                            // Skips the declarations just consumed. For example, two key
                            // parameters starting at i = 3 bind declarations 3 and 4, i becomes 4,
                            // and the loop increment moves on to 5.
                            i += parameters.Count - 1;
                        }
                        else
                        {
                            for (int j = 0; j < parameters.Count; j++)
                            {
                                CodeExpression[] objExpressions;
                                CodeExpression[] dbTypeExpressions;
                                CodeExpression[] columnNameExpressions;
                                CodeExpression[] mustUsePersistenceDefaultValue;

                                // On the object path the argument is the entity itself, and these
                                // expressions read each of its key properties, paired by position
                                // with parameters[j + k].
                                Helpers.CreateKeyProperties(codeDomProducer, out objExpressions, out dbTypeExpressions, out columnNameExpressions, out mustUsePersistenceDefaultValue, param.ProjectEntity, new CodeArgumentReferenceExpression(pe.Name), null);

                                for (int k = 0; k < objExpressions.Length; k++)
                                {
                                    if (ifStatement != null)
                                    {
                                        Helpers.AddParameter(codeDomProducer, persistence, ifStatement.TrueStatements, parameters[j + k].Name, parameters[j + k].DbType, objExpressions[k], null, null, mustUsePersistenceDefaultValue[k], parameters[j + k].MustUsePersistenceDefaultValue, false, false, parameters[j + k].MethodParameter);
                                    }
                                    else
                                    {
                                        Helpers.AddParameter(codeDomProducer, persistence, loadMethod.Statements, parameters[j + k].Name, parameters[j + k].DbType, objExpressions[k], null, null, mustUsePersistenceDefaultValue[k], parameters[j + k].MustUsePersistenceDefaultValue, false, false, parameters[j + k].MethodParameter);
                                    }
                                }

                                // Advances past the procedure parameters consumed by this entity's
                                // keys. For example, with two key expressions at j = 0, parameters
                                // 0 and 1 are bound, j becomes 1, and the increment moves it to 2.
                                j += objExpressions.Length - 1;
                            }
                        }
                    }

                    // The conditional is appended only after its body is filled, so the parameter
                    // registrations sit inside the non-null check.
                    if (ifStatement != null)
                    {
                        loadMethod.Statements.Add(ifStatement);
                    }
                }
                else if (param.Direction == ParameterDirection.ReturnValue)
                {
                    // A return-value parameter is registered under the declaration's own name,
                    // with the model parameter's default value and nullability.
                    Helpers.AddParameter(codeDomProducer, persistence, loadMethod.Statements, pe.Name, param.DbType, new CodeArgumentReferenceExpression(param.ParameterName), param.ProjectEnumeration, null, Helpers.GetDefaultValue(codeDomProducer, param, false), param.MustUsePersistenceDefaultValue, param.IsModelNullable, false, param);
                    continue;
                }
                else
                {
                    // the MethodParameter refers to another type, call GetXxxParameter/GetXxxParameters for the relevant Xxx parameters
                    PersistenceParameterCollection parameters = procedure.Parameters.GetParameters(param);
                    // Every procedure parameter mapped to this model parameter is bound to the
                    // same argument. A column-backed property supplies the default value, and
                    // nullability comes from the procedure parameter's MethodParameter, or is
                    // false when it has none.
                    foreach (PersistenceParameter ppc in parameters)
                    {
                        Property property = null;
                        if (ppc.Column != null && ppc.Column.Property != null)
                        {
                            property = ppc.Column.Property;
                        }

                        ITypedObject paramX = null;
                        if (ppc.MethodParameter != null)
                        {
                            paramX = ppc.MethodParameter;
                        }

                        Helpers.AddParameter(codeDomProducer, persistence, loadMethod.Statements, ppc.Name, ppc.DbType, new CodeArgumentReferenceExpression(param.ParameterName), param.ProjectEnumeration, property, (property != null) ? Helpers.GetDefaultValue(codeDomProducer, property, false) : null, ppc.MustUsePersistenceDefaultValue, (paramX != null) ? paramX.IsModelNullable : false, Helpers.IsArray(BaseProducer.GetNamespaceUri(codeDomProducer), ppc, codeDomProducer.MustUseLegacyStringArrayMode), ppc.MethodParameter);
                    }
                }
            }

            // Enabled entity-level ParametersRegistered rules are called on the set type with only
            // the persistence variable when entityClass is false. In an entity class they are
            // called on the entity type with persistence and the item, and are not called at all
            // when no item variable exists.
            if (codeDomProducer.MustAllowExternalCode)
            {
                foreach (Rule rule in method.Entity.Rules.GetEntityEvents(EntityEventType.ParametersRegistered))
                {
                    if (codeDomProducer.IsEnabled(rule.Element))
                    {
                        if (!entityClass)
                        {
                            loadMethod.Statements.Add(new CodeMethodInvokeExpression(
                                new CodeTypeReferenceExpression((method.Entity.Set).ClrFullTypeName),
                                ((EntityEventRule)rule.Instance).MethodName, new CodeExpression[] { new CodeVariableReferenceExpression(persistence.Name) }
                            ));
                        }
                        else if (entityItem != null)
                        {
                            loadMethod.Statements.Add(new CodeMethodInvokeExpression(
                                new CodeTypeReferenceExpression(method.Entity.ClrFullTypeName),
                                ((EntityEventRule)rule.Instance).MethodName, new CodeExpression[] { new CodeVariableReferenceExpression(persistence.Name),
                                new CodeVariableReferenceExpression(entityItem.Name) }));
                        }
                    }
                }
            }

            if (codeDomProducer.MustAllowExternalCode)
            {
                // Method-level ParametersRegistered calls pass persistence first, then the item
                // when there is one, then every declared argument in order. The target is the set
                // type without an item and the entity type with one.
                foreach (Rule rule in method.Rules.GetMethodEvents(MethodEventType.ParametersRegistered))
                {
                    if (codeDomProducer.IsEnabled(rule.Element))
                    {
                        CodeMethodInvokeExpression methodInvokeExpression;

                        if (entityItem == null)
                        {
                            CodeExpression[] parameters = new CodeExpression[loadMethod.Parameters.Count + 1];
                            parameters[0] = new CodeVariableReferenceExpression(persistence.Name);
                            for (int i = 0; i < loadMethod.Parameters.Count; i++)
                            {
                                parameters[i + 1] = new CodeArgumentReferenceExpression(loadMethod.Parameters[i].Name);
                            }

                            methodInvokeExpression = new CodeMethodInvokeExpression(
                                new CodeTypeReferenceExpression((method.Entity.Set).ClrFullTypeName),
                                string.Format(CultureInfo.CurrentCulture, ((MethodEventRule)rule.Instance).MethodName, method.Name),
                                parameters
                        );
                        }
                        else
                        {
                            CodeExpression[] parameters = new CodeExpression[loadMethod.Parameters.Count + 2];
                            parameters[0] = new CodeVariableReferenceExpression(persistence.Name);
                            parameters[1] = new CodeVariableReferenceExpression(entityItem.Name);
                            for (int i = 0; i < loadMethod.Parameters.Count; i++)
                            {
                                parameters[i + 2] = new CodeArgumentReferenceExpression(loadMethod.Parameters[i].Name);
                            }
                            
                            methodInvokeExpression = new CodeMethodInvokeExpression(
                                new CodeTypeReferenceExpression(method.Entity.ClrFullTypeName),
                                string.Format(CultureInfo.CurrentCulture, ((MethodEventRule)rule.Instance).MethodName, method.Name),
                                parameters
                        );
                        }

                        // Tagged the same way as the ItemCreated calls, as not cloneable and
                        // linked to their rule.
                        UserData.SetCloneableMode(methodInvokeExpression, UserData.ClonableMode.NotCloneable);
                        UserData.SetRule(methodInvokeExpression, rule);
                        loadMethod.Statements.Add(methodInvokeExpression);
                    }
                }
            }
        }
    }
}
