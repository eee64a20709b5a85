/*
 * Generates the CodeDOM for the service layer. It builds a client-side proxy save method that
 * saves through a by-reference static call, and one compile unit per service interface holding a
 * partial implementation class. Each implementation method forwards to a static call or an
 * instance call on the entity or its set. It also rewrites attribute and type references to proxy
 * types. CreateServiceInterfaceImplementationUnit drives the unit build and calls
 * AddServiceInterfaceImplementationType to fill in members. ResolveTypes and ResolveType are
 * separate helpers that copy attributes and type references, mapping project types to their proxy
 * names.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.Linq;
using System.Text;
using System.ServiceModel;

using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Security;
using GalreTo.Model.Rules;
using GalreTo.Model.Common;
using GalreTo.Model.Design;
using GalreTo.Producers;
using GalreTo.Producers.CodeDom;

using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.ServiceModel;

using GalreTo.Producers.ServiceModel.Resources;
using IGalreToEntity = GalreTo.Runtime.ServiceModel.IGalreToEntity;
using ConcurrencyMode = GalreTo.Model.ConcurrencyMode;

namespace GalreTo.Producers.ServiceModel
{
    /// <summary>
    /// Service Object Model (SCOM) Producer.
    /// </summary>
    public partial class ServiceProducer : CodeDomBaseProducer, ICodeDomSubProducer
    {
        /// <summary>
        /// Adds to proxyType a method with the signature of method. Its generated body runs the
        /// enabled before-save rules and then validation. It then passes a copy of this, by
        /// reference, to the static method named newMethod.Name plus ByReferenceSuffix. On false it
        /// returns false. On true it copies the result back into this, updates RowVersion and
        /// EntityState, runs the after-save code and returns true. Afterwards newMethod itself is
        /// renamed to the by-value save name and given the Save method's principal permissions.
        /// </summary>
        protected virtual void AddAutoSaveByRef(Entity entity, CodeTypeDeclaration proxyType, CodeMemberMethod method, CodeMemberMethod newMethod)
        {
            CodeMemberMethod autoSaveMethod = CopySignature(ParentProducer.LanguageCode, method);
            // Only entities that are not project-derived get IGalreToEntity added to the copied
            // method's implementation types here.
            if (!entity.IsProjectDerived)
            {
                autoSaveMethod.ImplementationTypes.Add(typeof(IGalreToEntity));
            }
            autoSaveMethod.Attributes = method.Attributes;
            proxyType.Members.Add(autoSaveMethod);

            // Enabled before-save rules are invoked at the start of the generated method, ahead of
            // validation.
            foreach (GalreTo.Model.Rule eventRule in entity.Rules.GetEntityEvents(EntityEventType.OnBeforeSave))
            {
                if (IsEnabled(eventRule))
                {
                    autoSaveMethod.Statements.Add(CodeDomEntity.GetInstanceRuleInvokeExpression(eventRule.Instance, entity));
                }
            }

            // Validation is emitted after the before-save rules, so a rule can change values
            // before they are validated.
            AddValidateCall(entity, autoSaveMethod.Statements);

            // The local has the proxy type and starts as this; it is passed by reference so the
            // static save can replace it with the instance it returns.
            CodeVariableDeclarationStatement entityVar = new CodeVariableDeclarationStatement(entity.ProxyClrFullTypeName, entity.ParameterName);
            entityVar.InitExpression = new CodeThisReferenceExpression();
            autoSaveMethod.Statements.Add(entityVar);


            // The mode is read from the root entity, so a derived entity follows its root's
            // concurrency setting, and only persistent entities copy RowVersion back.
            bool useRowVersion = ((entity.RootEntity.ConcurrencyMode == ConcurrencyMode.UseRowVersion) && entity.IsPersistent);

            CodeConditionStatement cs = new CodeConditionStatement();
            autoSaveMethod.Statements.Add(cs);
            CodeDirectionExpression dir = new CodeDirectionExpression(FieldDirection.Ref, new CodeArgumentReferenceExpression(entity.ParameterName));
            // newMethod.Name is read here, before it is renamed further down, so the generated
            // call targets the by-reference variant of the original name; moving the rename above
            // this line would change the called method.
            cs.Condition = new CodeBinaryOperatorExpression(
                new CodeMethodInvokeExpression(
                    new CodeTypeReferenceExpression(entity.ProxyClrFullTypeName),
                    newMethod.Name + ByReferenceSuffix,
                    dir),
                CodeBinaryOperatorType.ValueEquality,
                new CodePrimitiveExpression(false));

            // A failed save returns false before anything is copied back, so this keeps its
            // current values and EntityState.
            cs.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(false)));
            // Emits local.CopyTo(this, true), pulling the saved instance's values back into the
            // object the caller holds.
            autoSaveMethod.Statements.Add(
                new CodeMethodInvokeExpression(
                    new CodeVariableReferenceExpression(entityVar.Name),
                    ParentProducer.CopyToMethodName,
                    new CodeThisReferenceExpression(),
                    new CodePrimitiveExpression(true)));

            if (useRowVersion)
            {
                autoSaveMethod.Statements.Add(
                    new CodeAssignStatement(
                        new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "RowVersion"),
                        new CodePropertyReferenceExpression(
                            new CodeVariableReferenceExpression(entityVar.Name), "RowVersion")));
            }
            // Only reached after a successful save, so the instance is marked Unchanged just when
            // the server accepted it.
            autoSaveMethod.Statements.Add(
                new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EntityState"),
                    CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), "Unchanged")));

            AddOnAfterSave(entity, autoSaveMethod.Statements, null);

            autoSaveMethod.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(true)));

            // Adjust some details.
            newMethod.Name = SaveByValueMethodName;
            // The renamed by-value method keeps its body but loses the implementation types it
            // carried.
            newMethod.ImplementationTypes.Clear();

            // When the entity has no well-known Save method, no principal permission attributes
            // are added to the by-value method.
            Method saveMethod = entity.GetWellKnownMethod("Save");
            if (saveMethod != null)
            {
                CodeDomEntity.AddPrincipalPermissions(ParentProducer, saveMethod.Rules.GetPrincipalPermissions(), newMethod, Enable);
            }
        }

        /// <summary>
        /// For a project-derived entity, it first recurses to the base entity's service interface,
        /// so base units are appended to newUnits before the derived unit. The unit for this level
        /// is built only when serviceInterfaceUnit is not null; the recursion above still runs when
        /// it is null.
        /// </summary>
        private void CreateServiceInterfaceImplementationUnit(List<CodeCompileUnit> newUnits, CodeCompileUnit serviceInterfaceUnit, Interface serviceInterface)
        {
            if (serviceInterface.Entity.IsProjectDerived)
            {
                CreateServiceInterfaceImplementationUnit(newUnits, GetServiceInterfaceUnit(serviceInterface.Entity.BaseEntity.ServiceInterface), serviceInterface.Entity.BaseEntity.ServiceInterface);
            }

            if (serviceInterfaceUnit != null)
            {
                CodeTypeDeclaration serviceInterfaceType = ServiceModelUserData.GetEntityDeclaration(serviceInterfaceUnit);
                // The interface declaration is taken as the first type of the unit's first
                // namespace, so that unit must have at least one namespace holding at least one
                // type.
                CodeTypeDeclaration interfaceType = serviceInterfaceUnit.Namespaces[0].Types[0];

                CodeCompileUnit newUnit = new CodeCompileUnit();
                CodeNamespace newNamespace = AddNamespace(serviceInterface.Namespace);

                // The class name comes from ImplementationClrFullTypeName through
                // AssemblyUtilities.GetName and is then forced into a valid identifier.
                CodeTypeDeclaration newType = new CodeTypeDeclaration(ConvertUtilities.GetValidIdentifier(AssemblyUtilities.GetName(serviceInterface.ImplementationClrFullTypeName)));

                Helpers.AddGeneratedCodeAttribute(newType, ProductionFlags);

                newType.IsPartial = true;

                // The interface is attached to the new unit and the entity is recorded as the
                // class's base type in user data, so later stages can read them from the CodeDOM
                // objects.
                ServiceModelUserData.SetInterface(newUnit, serviceInterface);
                UserData.SetBaseType(newType, serviceInterface.Entity);

                newType.IsPartial = true;

                AddServiceInterfaceImplementationType(serviceInterface, serviceInterfaceType, newType, interfaceType);

                AddCustomAttributes(newType, serviceInterface.Entity, "service");

                // Add comment
                string generationDate;
                // With RemoveDates set, the header comment gets a null date, so regenerating the
                // same model yields identical text.
                if ((ParentProducer.ProductionFlags & ProductionFlags.RemoveDates) == ProductionFlags.RemoveDates)
                {
                    generationDate = null;
                }
                else
                {
                    // The "f" pattern (long date, short time) is formatted with the invariant
                    // culture, so the text does not depend on the machine's regional settings.
                    generationDate = DateTime.Now.ToString("f", System.Globalization.CultureInfo.InvariantCulture);
                }

                newType.Comments.Add(new CodeCommentStatement(SR.GetString("generated", generationDate), false));

                // Service behavior attributes are added after the generated comment and before the
                // type joins its namespace.
                AddServiceBehaviorAttributes(newType);

                newNamespace.Types.Add(newType);
                newUnit.Namespaces.Add(newNamespace);

                // The default path is built from the project namespace, the implementation type
                // name and the target directory. GetTargetPath may then replace it, and the final
                // value is stored on the unit.
                string path = BaseType.GetFilePath(Project.DefaultNamespace, serviceInterface.ImplementationClrFullTypeName, ParentProducer.FullTargetDirectory) + FileExtension;
                path = GetTargetPath(serviceInterface.Entity, serviceInterface.Name, path, false, false, false, false, true);
                ServiceModelUserData.SetPath(newUnit, path);
                newUnits.Add(newUnit);
            }
        }

        /// <summary>
        /// Adds the service interface implementation type.
        /// </summary>
        /// <param name="serviceInterface">The service interface.</param>
        /// <param name="entityType">Type of the entity.</param>
        /// <param name="serviceType">Type of the service.</param>
        /// <param name="interfaceType">Type of the interface.</param>
        protected virtual void AddServiceInterfaceImplementationType(Interface serviceInterface, CodeTypeDeclaration entityType, CodeTypeDeclaration serviceType, CodeTypeDeclaration interfaceType)
        {
            // All four declarations are required; a null one throws before any member is added to
            // serviceType.
            if (serviceInterface == null)
            {
                throw new ArgumentNullException("serviceInterface");
            }
            if (entityType == null)
            {
                throw new ArgumentNullException("entityType");
            }
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }
            if (interfaceType == null)
            {
                throw new ArgumentNullException("interfaceType");
            }

            CodeTypeDeclaration overridedServiceInterfaceType = null;
            // A derived entity without JSON methods inherits the base entity's implementation
            // class. That generated base class is kept so each method below can be checked against
            // the inherited ones.
            if (serviceInterface.Entity.IsProjectDerived && (this.JsonOptions & JsonOptions.EnableJson) != JsonOptions.EnableJson)
            {
                // If we are projet-derived and we did not implement methods for JSON services, then we must inherit from the deriving entity service interface:
                serviceType.BaseTypes.Add(serviceInterface.Entity.BaseEntity.ServiceInterface.ImplementationClrFullTypeName);
                overridedServiceInterfaceType = GetServiceInterfaceImplementationType(serviceInterface.Entity.BaseEntity.ServiceInterface);
            }

            CodeTypeReference interfaceType1 = new CodeTypeReference(serviceInterface.ClrFullTypeName);
            CodeDomUtilities.SetInterface(interfaceType1);
            serviceType.BaseTypes.Add(interfaceType1);

            // IGalreToBinaryService is only declared when the entity has public binary large
            // object properties and JSON is not enabled; the JSON path creates its own binary
            // methods further down.
            if (serviceInterface.Entity.HasPublicBinaryLargeObjectProperties && (this.JsonOptions & JsonOptions.EnableJson) != JsonOptions.EnableJson)
            {
                serviceType.BaseTypes.Add(typeof(IGalreToBinaryService));
            }

            // True when the service class is the entity declaration itself. Its methods are then
            // emitted as explicit interface implementations instead of public members.
            bool isSelfInterface = (entityType == serviceType); // for self-service only

            // Every member of interfaceType is cast to CodeMemberMethod by this loop, so the
            // interface declaration must contain only methods.
            foreach (CodeMemberMethod interfaceMethod in interfaceType.Members)
            {
                CodeMemberMethod method = new CodeMemberMethod();
                serviceType.Members.Add(method);

                // .NET signature:
                method.Name = interfaceMethod.Name;
                method.ReturnType = interfaceMethod.ReturnType;
                method.ImplementationTypes.Add(serviceInterface.ClrFullTypeName);

                // copy params:
                foreach (CodeParameterDeclarationExpression param in interfaceMethod.Parameters)
                {
                    // Parameters are cloned, so the service method does not share parameter
                    // objects with the interface declaration.
                    CodeParameterDeclarationExpression expr = CodeDomUtilities.Clone(ParentProducer.LanguageCode, param);
                    method.Parameters.Add(expr);
                }

                if (isSelfInterface)
                {
                    method.PrivateImplementationType = new CodeTypeReference(serviceInterface.ClrFullTypeName);
                }
                else
                {
                    method.Attributes = MemberAttributes.Public;

                    if (overridedServiceInterfaceType != null)
                    {
                        bool isOverload = false;
                        bool isShadow = false;

                        // In Visual Basic, a member of serviceType that already has this name
                        // makes the method an overload, and the base class is not searched.
                        if (ParentProducer.LanguageCode == LanguageCode.VisualBasic)
                        {
                            isOverload = CodeDomUtilities.HasSameMemberName(serviceType, method.Name);
                        }

                        if (!isOverload)
                        {
                            // A base method with the same signature and the same return type is
                            // overridden. Example: Save(Person) already in the base class becomes
                            // Override|Overloaded in C# and Overloaded in VB. One that differs
                            // only in return type is hidden with New.
                            CodeMemberMethod oldMethod = CodeDomUtilities.GetSameMember(overridedServiceInterfaceType, method, false) as CodeMemberMethod;
                            if (oldMethod != null)
                            {
                                if (CodeDomUtilities.IsSame(oldMethod.ReturnType, method.ReturnType))
                                {
                                    isOverload = true; // method Save(Person person) already exists in Person.IService
                                }
                                else
                                {
                                    isShadow = true; // method Load(Guid id, DateTime time) againsts Person.IService.Load(Guid id)
                                }
                            }
                        }

                        if (isOverload)
                        {
                            if (ParentProducer.LanguageCode == LanguageCode.VisualBasic)
                            {
                                method.Attributes |= MemberAttributes.Overloaded;
                            }
                            else
                            {
                                method.Attributes |= MemberAttributes.Override | MemberAttributes.Overloaded;
                            }
                        }
                        else if (isShadow)
                        {
                            method.Attributes |= MemberAttributes.New;
                        }
                    }
                }

                // Call manager method 
                bool entityMethod = ServiceModelUserData.GetEntityMethod(interfaceMethod);
                // When the first parameter is the instance, offset 1 keeps it out of the forwarded
                // arguments, because it becomes the call target.
                bool firstParamInstance = ServiceModelUserData.GetFirstParamInstance(interfaceMethod);

                // by default, we pass all arguments:
                int offset;
                if (firstParamInstance)
                {
                    offset = 1; // we will pass more than the first argument...
                }
                else
                {
                    offset = 0;
                }

                string managerMethodName = interfaceMethod.Name;

                // The by-reference Save is forwarded as an instance Save on the object taken from
                // the first parameter. That object is then written back to the parameter before
                // the result is returned.
                bool replaceByReference = managerMethodName == "Save" + ByReferenceSuffix;
                if (replaceByReference)
                {
                    managerMethodName = "Save";

                    entityMethod = true;
                    firstParamInstance = true;
                    offset = 1;
                }

                // Delete by key forwards every parameter (offset 0) as a key. The instance is
                // loaded with them further down, and Delete is then called on it with no
                // arguments.
                if (interfaceMethod.Name == "Delete" + ByKeySuffix)
                {
                    firstParamInstance = true;
                    managerMethodName = "Delete";
                    offset = 0;
                }

                List<CodeExpression> invokeArgs = new List<CodeExpression>();

                // Builds the forwarded arguments from the parameters that remain after offset,
                // keeping their order.
                for (int i = offset; i < interfaceMethod.Parameters.Count; i++)
                {
                    CodeParameterDeclarationExpression param = interfaceMethod.Parameters[i];

                    // Does the parmater had to be translated to another type?
                    Type translateType = ServiceModelUserData.GetTranslatedType(param.Type);
                    // A parameter with a translated type is converted by GetTranslatedTypeArgument
                    // and skips the ref/out and entity handling below.
                    if (translateType != null)
                    {
                        invokeArgs.Add(GetTranslatedTypeArgument(method, param, translateType));
                        continue;
                    }

                    // assume parameter name is same as generated arg type:
                    CodeExpression arg = new CodeArgumentReferenceExpression(param.Name);

                    // ref and out parameters keep their direction in the forwarded call.
                    if (param.Direction != FieldDirection.In)
                    {
                        arg = new CodeDirectionExpression(param.Direction, arg);
                    }

                    // An entity parameter gets a null check, except for struct entities. It is
                    // then reloaded through the entity type's load-by-entity-key method, and the
                    // reloaded local is what gets forwarded.
                    Entity paramEntity = ServiceModelUserData.GetParameterEntity(param);
                    if (paramEntity != null)
                    {
                        if (!CodeDomEntity.IsStruct(paramEntity))
                        {
                            method.Statements.Add(CodeDomUtilities.CreateParameterThrowIfNull(param.Name));
                        }

                        CodeVariableDeclarationStatement var = CodeDomUtilities.GetUniqueVariable(method, paramEntity.ClrFullTypeName, paramEntity.ParameterName);
                        method.Statements.Add(var);
                        var.InitExpression = new CodeMethodInvokeExpression(
                            new CodeTypeReferenceExpression(paramEntity.ClrFullTypeName), ParentProducer.LoadByEntityKeyMethodName, arg);

                        invokeArgs.Add(new CodeVariableReferenceExpression(var.Name));
                    }
                    else
                    {
                        // Any other parameter is passed through
                        // GetArgumentReferenceBaseTypeExpression with its declared type.
                        invokeArgs.Add(GetArgumentReferenceBaseTypeExpression(arg, param.Type));
                    }
                }

                CodeVariableDeclarationStatement entityVar = null;

                // The service interface's base type must be an Entity; the cast throws otherwise.
                Set set = ((Entity)serviceInterface.BaseType).Set;

                CodeTypeReferenceExpression manager1;
                // Entity methods target the entity type and all others target its set type.
                // Without an instance parameter, the call below is static on that type.
                if (entityMethod)
                    manager1 = new CodeTypeReferenceExpression(serviceInterface.BaseType.ClrFullTypeName);
                else
                    manager1 = new CodeTypeReferenceExpression(set.ClrFullTypeName);

                CodeExpression manager;
                if (!firstParamInstance)
                {
                    manager = manager1;
                }
                else
                {
                    CodeConditionStatement cs = null;
                    if (entityMethod)
                    {
                        Entity entity = (Entity)serviceInterface.BaseType;

                        entityVar = CodeDomUtilities.GetUniqueVariable(method, serviceInterface.BaseType.ClrFullTypeName, serviceInterface.BaseType.ParameterName);

                        // For a class entity, a null instance makes the generated method return
                        // early: a plain return for void, otherwise the default value of the
                        // return type.
                        if (!CodeDomEntity.IsStruct(entity))
                        {
                            cs = new CodeConditionStatement();
                            cs.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(entityVar.Name), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));

                            CodeStatement returnStatement;
                            if (CodeDomUtilities.IsVoidType(interfaceMethod.ReturnType))
                            {
                                returnStatement = new CodeMethodReturnStatement();
                            }
                            else
                            {
                                returnStatement = new CodeMethodReturnStatement(Helpers.GetDefaultValue(ParentProducer, CodeDomUtilities.GetTypeName(interfaceMethod.ReturnType, ParentProducer.LanguageCode)));
                            }
                            cs.TrueStatements.Add(returnStatement);
                        }
                    }
                    else
                    {
                        // Set methods get a local of the set type and no null check.
                        entityVar = CodeDomUtilities.GetUniqueVariable(method, set.ClrFullTypeName, set.ParameterName);
                    }

                    // Inside this branch offset is 0 only for Delete by key. All key arguments go
                    // to the LoadByKey method recorded on the entity declaration, and the list is
                    // then emptied so the manager call gets no arguments.
                    if (offset == 0)
                    {
                        if (UserData.GetLoadByKey(entityType) != null)
                        {

                            entityVar.InitExpression = new CodeMethodInvokeExpression(manager1,
                                UserData.GetLoadByKey(entityType).Name, invokeArgs.ToArray());
                        }
                        invokeArgs = new List<CodeExpression>();
                    }
                    else
                    {
                        // Otherwise the instance is the first parameter, read through
                        // GetArgumentReferenceBaseTypeExpression.
                        entityVar.InitExpression = GetArgumentReferenceBaseTypeExpression(
                            new CodeArgumentReferenceExpression(method.Parameters[0].Name),
                            method.Parameters[0].Type);
                    }

                    // The declaration is emitted before the null check, so the check tests the
                    // loaded or passed instance.
                    method.Statements.Add(entityVar);

                    if (cs != null)
                    {
                        method.Statements.Add(cs);
                    }

                    manager = new CodeVariableReferenceExpression(entityVar.Name);
                }

                CodeMethodInvokeExpression mgrExpr = new CodeMethodInvokeExpression(manager, managerMethodName, invokeArgs.ToArray());

                if (!CodeDomUtilities.IsVoidType(interfaceMethod.ReturnType))
                {
                    // The by-reference Save keeps the manager's result in a bool local. It assigns
                    // the instance back to the first parameter and then returns that result.
                    if (replaceByReference)
                    {
                        CodeVariableDeclarationStatement ret = CodeDomUtilities.GetUniqueVariable(method, typeof(bool), "ret", mgrExpr);
                        method.Statements.Add(ret);

                        // assign the by-ref parameter :
                        method.Statements.Add(new CodeAssignStatement(new CodeArgumentReferenceExpression(method.Parameters[0].Name), new CodeVariableReferenceExpression(entityVar.Name)));

                        method.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(ret.Name)));
                    }
                    else
                    {
                        method.Statements.Add(new CodeMethodReturnStatement(mgrExpr));
                    }
                }
                else
                {
                    // For void interface methods the manager call is emitted as a plain statement.
                    method.Statements.Add(mgrExpr);
                }
            }

            // With JSON enabled, views and JSON service methods are added after the forwarded
            // methods.
            if ((JsonOptions & JsonOptions.EnableJson) == JsonOptions.EnableJson)
            {
                CreateViews(serviceType, serviceInterface.Entity);
                CreateJsonServiceMethods(serviceType, interfaceType, serviceInterface.Entity);
            }

            if (serviceInterface.Entity.HasPublicBinaryLargeObjectProperties)
            {
                // Counts binary large object model properties. Each one gets WCF binary methods,
                // or JSON binary methods when JSON is enabled.
                int bloProperties = 0;
                foreach (Property property in serviceInterface.Entity.Properties)
                {
                    if (property.IsBinaryLargeObject && property.IsModel)
                    {
                        // Binary methods
                        if ((JsonOptions & JsonOptions.EnableJson) != JsonOptions.EnableJson)
                        {
                            CreateBinaryServiceInterfaceImplementationMethods(serviceType, property);
                        }
                        else
                        {
                            CreateJsonBinaryServiceMethods(serviceType, interfaceType, property);
                        }

                        bloProperties++;
                    }
                }

                // The counter can stay 0 even when HasPublicBinaryLargeObjectProperties is true,
                // because the loop only counts properties that are both binary large objects and
                // model properties.
                if (bloProperties != 0)
                {
                    // The WCF server attribute and the IGalreToBinaryService members are only
                    // added on the non-JSON path, matching the interface declared above.
                    if ((JsonOptions & JsonOptions.EnableJson) != JsonOptions.EnableJson)
                    {
                        AddWcfServer(serviceType);
                        CreateIBinaryServiceInterfaceImplementationMethods(serviceInterface.Entity, serviceType);
                    }

                    Store store = serviceInterface.Entity.Store;
                    if (store != null && ParentProducer.MustProduceBitsServer)
                    {
                        // Example: a store named Main gives the type name
                        // BitsServerProducer.Namespace plus ".MainBitsServer", which goes into a
                        // BitsServer attribute on the service class.
                        string bitsServerName = ParentProducer.BitsServerProducer.Namespace + "." + ConvertUtilities.GetValidIdentifier(store.Name + "BitsServer");

                        CodeAttributeDeclaration bitsServer = new CodeAttributeDeclaration(new CodeTypeReference(typeof(BitsServerAttribute)), new CodeAttributeArgument(new CodeTypeOfExpression(bitsServerName)));
                        serviceType.CustomAttributes.Add(bitsServer);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the attributes with their types resolved through ResolveType. Attributes from
        /// System.Data.Linq.Mapping are dropped, and an empty collection gives an empty array.
        /// </summary>
        private CodeAttributeDeclaration[] ResolveTypes(CodeObject parent, CodeAttributeDeclarationCollection attributes, TypeConversion typeConversion)
        {
            List<CodeAttributeDeclaration> newAttributes = new List<CodeAttributeDeclaration>();
            foreach (CodeAttributeDeclaration attribute in attributes)
            {
                if (AssemblyUtilities.GetNamespace(attribute.AttributeType.BaseType) == "System.Data.Linq.Mapping")
                {
                    continue;
                }
                CodeAttributeDeclaration newAttribute = new CodeAttributeDeclaration(ResolveType(parent, attribute.AttributeType, typeConversion));
                newAttribute.Name = attribute.Name;
                foreach (CodeAttributeArgument arg in attribute.Arguments)
                {
                    // The copied argument keeps its name and reuses the original value expression
                    // object, which the ResolveTypes overload then processes.
                    CodeAttributeArgument arg2 = new CodeAttributeArgument(arg.Name, arg.Value);
                    newAttribute.Arguments.Add(arg2);
                    ResolveTypes(arg2.Value, typeConversion);
                }
                newAttributes.Add(newAttribute);
            }

            return newAttributes.ToArray();
        }

        /// <summary>
        /// Wraps the name in a CodeTypeReference and uses the same resolution.
        /// </summary>
        private CodeTypeReference ResolveType(CodeObject parent, string typeName, TypeConversion typeConversion)
        {
            return ResolveType(parent, new CodeTypeReference(typeName), typeConversion);
        }

        /// <summary>
        /// With ProjectTypesToProxyTypes set, a reference that names a project type gets that
        /// type's proxy name. Entities not marked IsExisting, sets, enumerations, the constants
        /// type, the manager type, the validation failure handler and inner entities are checked in
        /// that order, and the first match wins. Otherwise TryTranslateType gets a chance. Failing
        /// that, the reference is cloned without type arguments and each argument is resolved
        /// recursively.
        /// </summary>
        private CodeTypeReference ResolveType(CodeObject parent, CodeTypeReference type, TypeConversion typeConversion)
        {
            string name = CodeDomUtilities.GetTypeName(type, ParentProducer.LanguageCode);

            // Without the flag, project types keep their names and only translation and the
            // generic arguments are handled.
            if ((typeConversion & TypeConversion.ProjectTypesToProxyTypes) == TypeConversion.ProjectTypesToProxyTypes)
            {
                // Extract the entity, we think it is a base type... maybe we should consult project only...
                Entity entity = Project.Entities[type.BaseType];
                // An entity marked IsExisting is not mapped here, but its name can still match one
                // of the later checks.
                if (entity != null && !entity.IsExisting)
                {
                    return CodeDomUtilities.Clone(ParentProducer.LanguageCode, type, CodeDomUtilities.CodeCloneMode.Clone, entity.ProxyClrFullTypeName);
                }

                // Extract the set:
                Set set = Project.Sets[type.BaseType];
                if (set != null)
                {
                    return CodeDomUtilities.Clone(ParentProducer.LanguageCode, type, CodeDomUtilities.CodeCloneMode.Clone, set.ProxyClrFullTypeName);
                }

                Enumeration enumreation = Project.Enumerations[type.BaseType];
                if (enumreation != null)
                {
                    return CodeDomUtilities.Clone(ParentProducer.LanguageCode, type, CodeDomUtilities.CodeCloneMode.Clone, enumreation.ProxyClrFullTypeName);
                }

                if (type.BaseType == CodeDomLocal.GetConstantsTypeName(Project))
                {
                    return new CodeTypeReference(CodeDomLocal.GetConstantsProxyTypeName(Project));
                }

                if (type.BaseType == CodeDomLocal.GetManagerTypeName(ParentProducer))
                {
                    return new CodeTypeReference(CodeDomLocal.GetManagerProxyTypeName(ParentProducer));
                }

                if (type.BaseType == CodeDomLocal.GetValueValidationFailureHandlerTypeName(ParentProducer))
                {
                    return new CodeTypeReference(CodeDomLocal.GetValueValidationFailureHandlerProxyTypeName(ParentProducer));
                }

                // Maybe it was an inner entity?
                entity = Project.Entities.FindOuter(name);
                if (entity != null)
                {
                    return CodeDomUtilities.Clone(ParentProducer.LanguageCode, type, CodeDomUtilities.CodeCloneMode.Clone, entity.TranslateInnerProxyType(name));
                }
            }

            CodeTypeReference translatedType;
            if (TryTranslateType(parent, type, typeConversion, out translatedType))
            {
                return translatedType;
            }

            CodeTypeReference ret = CodeDomUtilities.Clone(ParentProducer.LanguageCode, type, CodeDomUtilities.CodeCloneMode.CloneExceptArgs);

            // Clone generics:
            for (int typeIndex = 0; typeIndex < ret.TypeArguments.Count; typeIndex++)
            {
                ret.TypeArguments[typeIndex] = ResolveType(ret, ret.TypeArguments[typeIndex], typeConversion);
            }

            return ret;
        }
    }
}
