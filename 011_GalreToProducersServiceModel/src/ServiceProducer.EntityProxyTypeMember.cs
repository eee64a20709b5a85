/*
 * Builds the client-side proxy type for an entity by copying members of the generated entity class
 * into it. AddProxyTypeMember handles each kind of member differently. Properties are cloned with
 * data-contract attributes and their backing and shadow fields. Public service-interface methods
 * are cloned, and their bodies forward to the entity's channel. Events are cloned unchanged. Each
 * accepted member has its project types resolved to proxy types before it is added, and production
 * events are raised before and after, so listeners can veto or observe it. Save methods also get
 * an unchanged-state guard, before-save rules, optional validation (AddValidateCall) and
 * after-save rules (AddOnAfterSave).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.CodeDom;
using System.Data;
using System.Security.Permissions;
using System.Runtime.Serialization;

using GalreTo.Runtime;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Model.Code;
using GalreTo.Model.Rules;

using GalreTo.Model.Persistence;

using GalreTo.Producers;
using GalreTo.Producers.CodeDom;


using GalreTo.Runtime.ServiceModel;
using GalreTo.Runtime.Utilities;
using System.ServiceModel;
using Rule = GalreTo.Model.Rule;

namespace GalreTo.Producers.ServiceModel
{
    #region ServiceProducer class

    public partial class ServiceProducer : CodeDomBaseProducer, ICodeDomSubProducer
    {
        /// <summary>
        /// Returns the member added to proxyType, or null when the member is skipped or is not a
        /// property, method or event. For a Validate method it returns the member built by
        /// AddValidateMethods instead of the clone. The node out parameter receives the model
        /// property or method behind the member, when there is one.
        /// </summary>
        protected virtual CodeTypeMember AddProxyTypeMember(CodeTypeDeclaration entityType, CodeTypeDeclaration proxyType, CodeTypeMember member, Entity entity, out Node node)
        {
            // Cleared first so that an exit before any model element is looked up, and the event
            // branch, report no node.
            node = null;

            // A listener that makes RaiseProduction return false cancels the member; nothing is
            // added and null is returned.
            if (!RaiseProduction(new ServiceModelProductionEventArgs(ServiceModelProductionEventType.EntityProxyTypeMemberProducing, new object[] { entityType, proxyType, member, entity }, true)))
                return null;

            // Property
            CodeMemberProperty codeProperty = member as CodeMemberProperty;
            if (codeProperty != null)
            {
                // The lookup is by the CodeDom property's name, and p may be null for properties
                // without a model property, which is why later checks test p before using it.
                Property p = entity.Properties[codeProperty.Name];
                node = p;

                // A property with a non-void PrivateImplementationType is an explicit interface
                // implementation and is not copied to the proxy.
                if (!CodeDomUtilities.IsVoidType(codeProperty.PrivateImplementationType))
                    return null;

                if (p != null && !IsEnabled(p))
                    return null;

                // Properties whose cloneable mode includes the ServiceModel flag are left out of
                // the proxy.
                UserData.ClonableMode cloneMode = UserData.GetCloneableMode(codeProperty);
                if ((cloneMode & UserData.ClonableMode.ServiceModel) == UserData.ClonableMode.ServiceModel)
                    return null;

                // Blob properties get their own members from AddBlobTypeMember, and the original
                // property is not cloned; null is returned even though members were added.
                if (p != null && p.IsBinaryLargeObject)
                {
                    AddBlobTypeMember(entityType, proxyType, codeProperty, entity, p);
                    return null;
                }

                if (p != null && !p.IsBinaryLargeObject)
                {
                    // Each enabled ComputedFormat rule adds a formatting method to the proxy. The
                    // format is read from the producer's namespace first and then from a second
                    // namespace as a fallback; a missing or empty format adds nothing.
                    IList<Rule> r = p.AllRules.GetPropertyEvents(PropertyEventType.ComputedFormat);
                    foreach (Rule rule in r)
                    {
                        if (IsEnabled(rule))
                        {
                            string cFormat = XmlUtilities.GetAttribute<string>(p.Element, "computedFormat", Constants.ServiceModelProducerNamespaceUri, (string)null);
                            if (cFormat == null)
                                cFormat = XmlUtilities.GetAttribute<string>(p.Element, "computedFormat", "http://www.sytara.com/codefluent/producers.model/2005/1", (string)null);
                            if (!String.IsNullOrEmpty(cFormat))
                                proxyType.Members.Add(CodeDomEntity.CreateComputedFormatMethod(ParentProducer, p, rule, cFormat));
                        }
                    }
                }

                // Read now but applied only after the property is added, where it replaces the
                // type of both the property and its private field.
                string customTypeName = null;
                if (p != null)
                    customTypeName = XmlUtilities.GetAttribute<string>(p.Element, "typeName", Constants.ServiceModelProducerNamespaceUri, (string)null);

                CodeAttributeDeclaration dataMemberAttribute = null;
                // The DataMember attribute gets Order from the model property, or from the
                // property attached as user data when p is null; if neither exists, no Order is
                // set. EmitDefaultValue=false is added only when MustEmitDefaultValue says default
                // values need not be written.
                if (IsDataMember(codeProperty, p))
                {
                    dataMemberAttribute = new CodeAttributeDeclaration(new CodeTypeReference(typeof(DataMemberAttribute)));
                    if (!MustEmitDefaultValue(p))
                        dataMemberAttribute.Arguments.Add(new CodeAttributeArgument("EmitDefaultValue", new CodePrimitiveExpression(false)));
                    if (codeProperty.Name == "EntityState")
                        dataMemberAttribute.Arguments.Add(new CodeAttributeArgument("Order", new CodePrimitiveExpression(Int32.MaxValue))); // The EntityState member should be the last in order to be serializable even if it is implicitly defined after other serialized elements.
                    else if (p != null)
                        dataMemberAttribute.Arguments.Add(new CodeAttributeArgument("Order", new CodePrimitiveExpression(p.SerializationOrder)));
                    else
                    {
                        Property clientP = UserData.GetModelProperty(codeProperty);
                        if (clientP != null)
                            dataMemberAttribute.Arguments.Add(new CodeAttributeArgument("Order", new CodePrimitiveExpression(clientP.SerializationOrder)));
                    }

                    // The attribute is ensured on the source entity member here, and again on the
                    // cloned proxy property once it has been added.
                    CodeDomUtilities.EnsureAttribute(member, dataMemberAttribute, true);
                }

                // From here codeProperty is the proxy copy. The untouched source is still reached
                // through member, which is why the property definition is looked up on member.
                codeProperty = (CodeMemberProperty)CodeDomUtilities.Clone(ParentProducer.LanguageCode, codeProperty, CodeDomUtilities.CodeCloneMode.ProtectedProperty | CodeDomUtilities.CodeCloneMode.ReadOnly | CodeDomUtilities.CodeCloneMode.Attributes | CodeDomUtilities.CodeCloneMode.Private | CodeDomUtilities.CodeCloneMode.Concrete);
                PropertyDefinition propertyDefinition = UserData.GetPropertyDefinition((CodeMemberProperty)member);
                if (propertyDefinition != null)
                {
                    // A disabled model property behind the getter drops the whole member before
                    // any field or property is added to the proxy.
                    Property p2 = UserData.GetModelProperty(propertyDefinition.PropertyGet);
                    if (p2 != null && !IsEnabled(p2))
                        return null;

                    // The definition is attached to both the cloned property and the cloned
                    // private field, so later producer steps can relate them as they are related
                    // on the entity.
                    UserData.SetPropertyDefinition(codeProperty, propertyDefinition);
                    CodeMemberField privateField = (CodeMemberField)CodeDomUtilities.Clone(ParentProducer.LanguageCode, propertyDefinition.PrivateField, CodeDomUtilities.CodeCloneMode.Private | CodeDomUtilities.CodeCloneMode.Concrete | CodeDomUtilities.CodeCloneMode.Attributes);
                    UserData.SetPropertyDefinition(privateField, propertyDefinition);

                    // Unresolved codeExpression, see ShadowField
                    ResolveTypes(privateField, TypeConversion.ProjectTypesToProxyTypes);

                    proxyType.Members.Add(privateField);

                    // Maybe substitute attributes on the private field
                    if (privateField.Name == ConvertUtilities.PrivateMemberCamel("EntityState") && ParentProducer.PrivateEntityStateSerialization)
                    {
                        CodeAttributeDeclaration privateFieldDataMemberAttribute = new CodeAttributeDeclaration(new CodeTypeReference(typeof(DataMemberAttribute)));
                        privateFieldDataMemberAttribute.Arguments.Add(new CodeAttributeArgument("Order", new CodePrimitiveExpression(Int32.MaxValue))); // The EntityState member should be the last in order to be serializable even if it is implicitly defined after other serialized elements.
                        CodeDomUtilities.EnsureAttribute(privateField, privateFieldDataMemberAttribute, true);

                        // WCF should serialize the private field instead of the property getter/setter.
                        CodeDomUtilities.EnsureAttribute(propertyDefinition.PrivateField, privateFieldDataMemberAttribute, true);
                    }

                    // Non-serializable backing fields get NonSerialized on the proxy copy only.
                    if (!propertyDefinition.IsPrivateFieldSerializable)
                        CodeDomUtilities.AddNonSerializedAttribute(LanguageCode, privateField);

                    // First ShadowField
                    if (propertyDefinition.ShadowPrivateField != null)
                    {
                        // The shadow field is cloned, type-resolved and added like the private
                        // field, and gets NonSerialized under the same condition. A bare
                        // DataMember attribute is then added to both the entity's shadow field and
                        // its proxy copy.
                        CodeMemberField shadowPrivateField = (CodeMemberField)CodeDomUtilities.Clone(ParentProducer.LanguageCode, propertyDefinition.ShadowPrivateField, CodeDomUtilities.CodeCloneMode.Private | CodeDomUtilities.CodeCloneMode.Concrete | CodeDomUtilities.CodeCloneMode.Attributes);
                        ResolveTypes(shadowPrivateField, TypeConversion.ProjectTypesToProxyTypes);

                        proxyType.Members.Add(shadowPrivateField);

                        if (!propertyDefinition.IsPrivateFieldSerializable)
                            CodeDomUtilities.AddNonSerializedAttribute(LanguageCode, shadowPrivateField);

                        propertyDefinition.ShadowPrivateField.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(DataMemberAttribute))));
                        shadowPrivateField.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(DataMemberAttribute))));
                    }

                    // Reference
                    if (propertyDefinition.ShadowEntityPrivateField != null)
                    {
                        // The entity-reference shadow field is copied to the proxy and always
                        // marked NonSerialized there.
                        CodeMemberField shadowEntityPrivateField = (CodeMemberField)CodeDomUtilities.Clone(ParentProducer.LanguageCode, propertyDefinition.ShadowEntityPrivateField, CodeDomUtilities.CodeCloneMode.Private | CodeDomUtilities.CodeCloneMode.Concrete | CodeDomUtilities.CodeCloneMode.Attributes);
                        ResolveTypes(shadowEntityPrivateField, TypeConversion.ProjectTypesToProxyTypes);

                        proxyType.Members.Add(shadowEntityPrivateField);

                        CodeDomUtilities.AddNonSerializedAttribute(LanguageCode, shadowEntityPrivateField);
                    }
                }

                // Unresolved codeExpression, see ShadowField
                ResolveTypes(codeProperty, TypeConversion.ProjectTypesToProxyTypes);

                // The property is added after its backing fields, so they precede it in the
                // proxy's member list.
                proxyType.Members.Add(codeProperty);

                if (dataMemberAttribute != null)
                    CodeDomUtilities.EnsureAttribute(codeProperty, dataMemberAttribute, true);

                // The field looked up by the camel-cased private name of the property is retyped
                // with the property, so the property and its storage keep the same custom type.
                if (customTypeName != null)
                {
                    codeProperty.Type = new CodeTypeReference(customTypeName);

                    CodeMemberField field = CodeDomUtilities.GetExistingField(proxyType, ConvertUtilities.PrivateMemberCamel(codeProperty.Name));
                    field.Type = codeProperty.Type;
                }

                // The produced event is not cancellable; its result is ignored and the clone is
                // returned.
                RaiseProduction(new ServiceModelProductionEventArgs(ServiceModelProductionEventType.EntityProxyTypeMemberProduced, codeProperty, false));
                return codeProperty;
            }

            // Method
            CodeMemberMethod codeMethod = member as CodeMemberMethod;
            if (codeMethod != null)
            {
                // m may be null for methods without a model method; the enabled and produce checks
                // below run only when it exists.
                Method m = UserData.GetMethod(codeMethod);
                node = m;

                // Only public methods marked as part of the service interface are forwarded
                // through the proxy.
                if (!UserData.IsPartOfServiceInterface(member))
                    return null;

                if (!CodeDomUtilities.IsPublic(codeMethod.Attributes))
                    return null;

                // we have to add this method
                CodeMemberMethod validateMethod = null;
                // When the member is the entity's Validate method, AddValidateMethods builds the
                // proxy's validate members first. Its result is what the method finally returns,
                // while the clone is renamed ValidateRemote further down.
                bool existingValidate = UserData.GetValidate(entityType) == codeMethod;
                if (existingValidate)
                    validateMethod = AddValidateMethods(entity, proxyType, codeMethod);

                if (m != null)
                {
                    if (!IsEnabled(m) || !MustProduce(m, Constants.ServiceModelProducerNamespaceUri))
                        return null;
                }
                // Delete is kept only when the entity has a well-known Delete method.
                if (codeMethod.Name == "Delete")
                {
                    if (CodeDomEntity.GetWellKnownMethod(ParentProducer, entity, codeMethod.Name) == null)
                        return null;
                }
                // Save is kept only when the entity has a well-known Save method.
                if (codeMethod.Name == "Save")
                {
                    if (CodeDomEntity.GetWellKnownMethod(ParentProducer, entity, codeMethod.Name) == null)
                        return null;
                }

                CodeMemberMethod codeClonedMethod;
                // Constructors are cloned with the same mode flags as properties; other methods
                // keep only attributes and are made private-capable and concrete.
                if (member is CodeConstructor)
                    codeClonedMethod = (CodeMemberMethod)CodeDomUtilities.Clone(ParentProducer.LanguageCode, codeMethod, CodeDomUtilities.CodeCloneMode.ProtectedProperty | CodeDomUtilities.CodeCloneMode.ReadOnly | CodeDomUtilities.CodeCloneMode.Attributes | CodeDomUtilities.CodeCloneMode.Private | CodeDomUtilities.CodeCloneMode.Concrete);
                else
                    codeClonedMethod = (CodeMemberMethod)CodeDomUtilities.Clone(ParentProducer.LanguageCode, codeMethod, CodeDomUtilities.CodeCloneMode.Attributes | CodeDomUtilities.CodeCloneMode.Private | CodeDomUtilities.CodeCloneMode.Concrete);

                // Principal permission attributes copied from the entity method are stripped. They
                // are rebuilt from the model's permission rules, with Enable deciding for each
                // rule node whether it applies.
                RemovePrincipalPermissionAttributes(codeClonedMethod);

                if (m != null)
                {
                    CodeDomEntity.AddPrincipalPermissions(
                        ParentProducer,
                        m.Rules.GetPrincipalPermissions(),
                        codeClonedMethod,
                        delegate(Node node2)
                        {
                            return Enable(node2);
                        });
                }

                // Unresolved codeExpression, see ShadowField
                ResolveTypes(codeClonedMethod, TypeConversion.ProjectTypesToProxyTypes);

                proxyType.Members.Add(codeClonedMethod);

                // Constructors keep their cloned body. Every other method gets a body that
                // forwards its arguments to the service channel.
                if (!(member is CodeConstructor))
                {
                    bool isStatic = CodeDomUtilities.IsStatic(codeMethod.Attributes);

                    // Even in tunnel mode we expect keyed entities
                    CodeExpression[] parameters = new CodeExpression[codeMethod.Parameters.Count + (!isStatic ? 1 : 0)];

                    int index = 0;
                    if (!isStatic)
                        parameters[index++] = new CodeThisReferenceExpression();

                    // In by-key mode, each entity-typed argument is sent as its EntityKey property
                    // instead of the entity itself, and non-struct entities get a throw-if-null
                    // check first.
                    bool useKey = UseByKeyEntityArguments(codeMethod);

                    CodeTypeDeclaration proxyServiceInterfaceType = ServiceModelUserData.GetProxyServiceInterfaceType(entityType);

                    // The cloned Validate method becomes a protected ValidateRemote, marked
                    // override on derived entities, so the name Validate is left to the members
                    // from AddValidateMethods.
                    if (existingValidate)
                    {
                        codeClonedMethod.Name = "ValidateRemote";
                        codeClonedMethod.Attributes = MemberAttributes.Family;

                        if (entity.IsProjectDerived)
                            codeClonedMethod.Attributes |= MemberAttributes.Overloaded | MemberAttributes.Override;
                    }

                    for (int parameterIndex = 0; parameterIndex < codeClonedMethod.Parameters.Count; parameterIndex++)
                    {
                        // Arguments are referenced through the clone's parameter names. out and
                        // ref parameters are wrapped in a direction expression so the channel call
                        // passes them the same way.
                        CodeExpression codeExpression = new CodeArgumentReferenceExpression(codeClonedMethod.Parameters[parameterIndex].Name);
                        if (codeClonedMethod.Parameters[parameterIndex].Direction != FieldDirection.In)
                            codeExpression = new CodeDirectionExpression(codeClonedMethod.Parameters[parameterIndex].Direction, codeExpression);

                        CodeParameterDeclarationExpression parameter = codeMethod.Parameters[parameterIndex];
                        if (!useKey)
                        {
                            parameters[index++] = codeExpression;
                        }
                        else
                        {
                            Entity parameterEntity = GetParameterEntity(parameter);
                            if (parameterEntity != null)
                            {
                                if (!CodeDomEntity.IsStruct(parameterEntity)) // test against ByRef, when a struct is sent, it's not a Key parameter but the parameter itself (not the key).
                                    codeClonedMethod.Statements.Add(CodeDomUtilities.CreateParameterThrowIfNull(parameter.Name));
                                parameters[index++] = new CodePropertyReferenceExpression(codeExpression, "EntityKey");
                            }
                            else
                            {
                                parameters[index++] = codeExpression;
                            }
                        }

                        // allow value type in client proxy service interface. When the business object method uses the generated value type, the service method will use (in the description), a CodeFluent-type, but client-side we need an existing type. Server side unserialized class will do the trick.
                        CodeMemberMethod proxyServiceMethod = CodeDomUtilities.GetCallableMethod(proxyServiceInterfaceType, codeMethod.Name, parameters.Length);
                        // The client service method is matched by name and argument count. Its
                        // parameter index is shifted by one for instance methods because its first
                        // parameter receives this. For example, parameterIndex 0 of an instance
                        // method reads the service parameter at 1. When a translated type exists,
                        // the slot just filled (index - 1) is replaced with a converted argument.
                        if (proxyServiceMethod != null)
                        {
                            Type type = ServiceModelUserData.GetTranslatedType(proxyServiceMethod.Parameters[parameterIndex + (isStatic ? 0 : 1)].Type);
                            if (type != null)
                                parameters[index - 1] = GetTranslateTypeArgument(codeClonedMethod, parameter, type);
                        }
                    }

                    // For Save, the guard, the before-save rules and the validate call are
                    // appended here, so they run before the channel call that is added afterwards.
                    // Save returns false without calling the service when EntityState is
                    // Unchanged. AutoSaveByRef is only set up when JSON is not enabled.
                    bool isSave = UserData.GetSave(entityType) == codeMethod;
                    if (isSave)
                    {
                        if ((this.JsonOptions & JsonOptions.EnableJson) != JsonOptions.EnableJson && MustAutoSaveByRef(entity))
                        {
                            AddAutoSaveByRef(entity, proxyType, codeMethod, codeClonedMethod);
                        }

                        CodeConditionStatement entityStateCheck = new CodeConditionStatement();
                        codeClonedMethod.Statements.Add(entityStateCheck);
                        entityStateCheck.Condition = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EntityState"), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), "Unchanged"));
                        entityStateCheck.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(false)));

                        foreach (Rule rule in entity.Rules.GetEntityEvents(EntityEventType.BeforeSave))
                        {
                            if (IsEnabled(rule))
                                codeClonedMethod.Statements.Add(CodeDomEntity.GetInstanceRuleInvokeExpression((EntityEventRule)rule.Instance, entity));
                        }

                        AddValidateCall(entity, codeClonedMethod.Statements);
                    }

                    // Both statements are inserted at position 0, so the one inserted last runs
                    // first. The null check throws before the empty-string check, which returns
                    // null without calling the service.
                    if (UserData.GetLoadByEntityKey(entityType) == codeMethod)
                    {
                        CodeConditionStatement check = new CodeConditionStatement();
                        check.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression(codeClonedMethod.Parameters[0].Name), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.GetStringEmpty());
                        codeClonedMethod.Statements.Insert(0, check);
                        check.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(null)));

                        codeClonedMethod.Statements.Insert(0, CodeDomUtilities.CreateParameterThrowIfNull(codeClonedMethod.Parameters[0].Name));
                    }

                    // The key check is inserted at the top of the body and returns null before any
                    // other statement when it holds.
                    if (UserData.GetLoadByKey(entityType) == codeMethod)
                    {
                        CodeConditionStatement check = new CodeConditionStatement();
                        check.Condition = CodeDomEntity.CreateArgumentKeyCheckExpression(ParentProducer, entity);
                        ResolveTypes(check.Condition, TypeConversion.ProjectTypesToProxyTypes);

                        codeClonedMethod.Statements.Insert(0, check);
                        check.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(null)));
                    }

                    // invoke service method
                    System.CodeDom.CodeExpression invokeExpression = new CodeMethodInvokeExpression(GetChannelTypeRef(entity), codeMethod.Name, parameters);
                    // With delete-by-key on a non-derived, persistent entity with a well-known
                    // Delete, the call is retargeted to the by-key Delete on the channel. The key
                    // property values of this replace the arguments built above.
                    if (UserData.GetDelete(entityType) == codeMethod && MustDeleteByKey && !entity.IsProjectDerived && entity.IsPersistent && CodeDomEntity.GetWellKnownMethod(ParentProducer, entity, "Delete") != null)
                    {
                        CodeExpression[] argsExpr, argsTargetExpr, argsProjectExpr, argsParamExpr;
                        Helpers.CreateKeyProperties(ParentProducer, out argsExpr, out argsTargetExpr, out argsProjectExpr, out argsParamExpr, entity, new CodeThisReferenceExpression(), null);
                        parameters = new CodeExpression[argsExpr.Length];
                        for (int i = 0; i < parameters.Length; i++)
                            parameters[i] = argsExpr[i];
                        invokeExpression = new CodeMethodInvokeExpression(GetChannelTypeRef(entity), "Delete" + ByKeySuffix, parameters);
                    }

                    // Void methods just call the channel. Otherwise the result goes into a
                    // uniquely named ret variable of the proxy return type, which the Save steps
                    // can test before it is returned.
                    if (CodeDomUtilities.IsVoidType(codeMethod.ReturnType))
                    {
                        codeClonedMethod.Statements.Add(invokeExpression);
                    }
                    else
                    {
                        CodeVariableDeclarationStatement codeVariable = CodeDomUtilities.GetUniqueVariable(codeClonedMethod, ResolveType(codeClonedMethod, codeMethod.ReturnType, TypeConversion.ProjectTypesToProxyTypes), "ret");
                        codeClonedMethod.Statements.Add(codeVariable);
                        codeVariable.InitExpression = invokeExpression;

                        // For Save on model-history entities, the shadow Commit method is called
                        // after the service returns. After-save rules then receive the ret
                        // variable name, so rules with checkReturn run only when ret is true.
                        if (isSave)
                        {
                            // To update state to commit cache.
                            if ((entity.TrackingModes & EntityTrackingModes.ModelHistory) == EntityTrackingModes.ModelHistory)
                                codeClonedMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), string.Format(this.ParentProducer.ShadowMethodFormat, "Commit")));

                            // To call OnAfterSave (depending on the real new state which may be determined on server side
                            AddOnAfterSave(entity, codeClonedMethod.Statements, codeVariable.Name);
                        }

                        codeClonedMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(codeVariable.Name)));
                    }
                }

                // The produced event is raised for both constructors and forwarded methods.
                RaiseProduction(new ServiceModelProductionEventArgs(ServiceModelProductionEventType.EntityProxyTypeMemberProduced, codeClonedMethod, false));

                if (validateMethod != null)
                    return validateMethod;

                return codeClonedMethod;
            }

            CodeMemberEvent codeEvent = member as CodeMemberEvent;
            if (codeEvent != null)
            {
                // Events are cloned with only the concrete mode, so their attributes and
                // accessibility are not adjusted as they are for properties and methods, and node
                // stays null.
                CodeMemberEvent codeClonedEvent = (CodeMemberEvent)CodeDomUtilities.Clone(ParentProducer.LanguageCode, codeEvent, CodeDomUtilities.CodeCloneMode.Concrete);
                ResolveTypes(codeClonedEvent, TypeConversion.ProjectTypesToProxyTypes);

                proxyType.Members.Add(codeClonedEvent);

                RaiseProduction(new ServiceModelProductionEventArgs(ServiceModelProductionEventType.EntityProxyTypeMemberProduced, codeClonedEvent, false));
                return codeClonedEvent;
            }

            // Any other kind of member is not copied to the proxy.
            return null;
        }

        /// <summary>
        /// Matching attributes are gathered first and removed in a second loop, because removing
        /// from a CodeDom collection while it is being enumerated throws InvalidOperationException.
        /// </summary>
        private static void RemovePrincipalPermissionAttributes(CodeMemberMethod method)
        {
            List<CodeAttributeDeclaration> atts = new List<CodeAttributeDeclaration>();
            foreach (CodeAttributeDeclaration codeAttribute in method.CustomAttributes)
            {
                if (CodeDomUtilities.IsSame(new CodeTypeReference(typeof(PrincipalPermissionAttribute)), codeAttribute.AttributeType))
                    atts.Add(codeAttribute);
            }
            foreach (CodeAttributeDeclaration codeAttribute in atts)
            {
                method.CustomAttributes.Remove(codeAttribute);
            }
        }

        /// <summary>
        /// Same as the CodeDom utility signature copy, except that principal permission attributes
        /// are removed from the result.
        /// </summary>
        private static CodeMemberMethod CopySignature(LanguageCode language, CodeMemberMethod method)
        {
            CodeMemberMethod newMethod = CodeDomUtilities.CopySignature(language, method);

            RemovePrincipalPermissionAttributes(newMethod);

            return newMethod;
        }

        /// <summary>
        /// Appends a call for each enabled AfterSave rule. When checkReturnVariableName is given
        /// and the rule's checkReturn attribute is true (false by default), the call is wrapped so
        /// it runs only when that variable equals true. With a null name, each enabled rule runs
        /// unconditionally.
        /// </summary>
        protected virtual void AddOnAfterSave(Entity entity, CodeStatementCollection statements, string checkReturnVariableName)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            if (statements == null)
                throw new ArgumentNullException("statements");

            foreach (Rule rule in entity.Rules.GetEntityEvents(EntityEventType.AfterSave))
            {
                // Enablement is checked on the rule's XML element here, whereas Save's BeforeSave
                // loop checks the rule itself.
                if (IsEnabled(rule.Element))
                {
                    CodeMethodInvokeExpression expression = CodeDomEntity.GetInstanceRuleInvokeExpression((EntityEventRule)rule.Instance, entity);

                    if (checkReturnVariableName != null &&
                        XmlUtilities.GetAttribute(rule.Element, "checkReturn", false))
                    {
                        CodeConditionStatement check = new CodeConditionStatement();
                        check.Condition = new CodeBinaryOperatorExpression(
                            new CodeVariableReferenceExpression(checkReturnVariableName),
                            CodeBinaryOperatorType.ValueEquality,
                            new CodePrimitiveExpression(true)
                            );
                        check.TrueStatements.Add(expression);
                        statements.Add(check);
                    }
                    else
                        statements.Add(expression);
                }
            }
        }

        /// <summary>
        /// Appends this.Validate() to the statements when validation before save applies.
        /// </summary>
        protected virtual void AddValidateCall(Entity entity, CodeStatementCollection statements)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            if (statements == null)
                throw new ArgumentNullException("statements");

            // The project-level default is true when the attribute is absent, and the entity's own
            // attribute overrides it. For example, a project set to false with no entity attribute
            // gives false, so no call is added.
            bool defaultValue = XmlUtilities.GetAttribute(((Node)entity.Project).Element, "defaultValidateBeforeSave", Constants.ServiceModelProducerNamespaceUri, true);
            bool validateBeforeSave = XmlUtilities.GetAttribute(entity.Element, "validateBeforeSave", Constants.ServiceModelProducerNamespaceUri, defaultValue);

            if (!validateBeforeSave)
                return;

            // A lightweight entity with NoValidation skips the local call; every other
            // entity validates before the service call.
            if (!entity.IsLightWeight || (entity.ValidationModes & EntityValidationModes.NoValidation) != EntityValidationModes.NoValidation)
                statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Validate"));
        }
    }

    #endregion
}
