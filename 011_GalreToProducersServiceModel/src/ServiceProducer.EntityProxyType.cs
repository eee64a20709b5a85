/*
 * Builds the CodeDom declaration of an entity's proxy type for the service client side, using the
 * entity model and the CodeDom type already generated for that entity. The proxy gets a nested
 * client class derived from GalreToClient over the entity's proxy service interface, with one
 * shared static instance and SafeClose and Reset methods. A second nested client over
 * IGalreToBinaryService is added when the entity has public binary large object properties.
 * Interfaces are chosen from the entity's flags, the entity type's members are carried over
 * through AddProxyTypeMember, and further generated members, serialization callbacks and
 * Silverlight patches follow. Nested client names the entity must produce are recorded in the
 * shared _innerClients list.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

using GalreTo.Model;
using GalreTo.Runtime;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.ServiceModel;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;
using GalreTo.Model.Design;
using GalreTo.Producers;
using GalreTo.Producers.CodeDom;
using GalreTo.Model.Rules;
using System.ServiceModel;
using System.CodeDom.Compiler;
using GalreTo.Runtime.BinaryServices;
using IGalreToEntity = GalreTo.Runtime.ServiceModel.IGalreToEntity;

namespace GalreTo.Producers.ServiceModel
{
    /// <summary>
    /// Provides a service producer.
    /// </summary>
    public partial class ServiceProducer : CodeDomBaseProducer, ICodeDomSubProducer
    {
        /// <summary>
        /// Returns the finished proxy declaration. entityType must already hold the entity's
        /// generated members, because they are carried over one by one, and entityType is itself
        /// also passed to the known-type, serialization-callback and save-by-reference steps.
        /// </summary>
        private CodeTypeDeclaration CreateProxyTypeDeclaration(Entity entity, CodeTypeDeclaration entityType)
        {
            // The proxy reuses the entity's Name and is always partial; UserData.SetBaseType is
            // given the entity here and again for each nested client type.
            CodeTypeDeclaration proxyType = new CodeTypeDeclaration(entity.Name);
            Helpers.AddGeneratedCodeAttribute(proxyType, this.ProductionFlags);
            proxyType.IsPartial = true;
            UserData.SetBaseType(proxyType, entity);

            CodeTypeDeclaration clientType = new CodeTypeDeclaration(GetClientClassName());
            Helpers.AddGeneratedCodeAttribute(clientType, this.ProductionFlags);
            clientType.IsPartial = true;
            // Only entities that MustProduce accepts are recorded in _innerClients; the client
            // class itself is generated either way.
            if (MustProduce(entity))
            {
                _innerClients.Add(entity.ProxyClrFullTypeName + "." + clientType.Name);
            }
            UserData.SetBaseType(clientType, entity);
            // The base is GalreToClient<T> closed over the proxy service interface's full name; if
            // that name were Ns.IOrderService the base would be GalreToClient<Ns.IOrderService>.
            clientType.BaseTypes.Add(CodeDomUtilities.GetGenericType(typeof(GalreToClient<>), entity.ProxyServiceInterface.ClrFullTypeName));
            clientType.BaseTypes.Add(typeof(ISafeClosable));

            if (entity.IsProjectDerived)
            {
                clientType.Attributes |= MemberAttributes.New;
            }
            else
            {
                proxyType.IsStruct = CodeDomEntity.IsStruct(entity);

                // ICloneable is declared only for Copy clone mode; the clone methods themselves
                // come from CreateCloneMethods further down.
                if (entity.CloneMode == EntityCloneMode.Copy)
                {
                    proxyType.BaseTypes.Add(typeof(ICloneable));
                }

                // IComparable and IComparable<proxy> are declared only when a comparer property
                // exists and the entity is not lightweight; CreateCompareToMethods supplies the
                // members.
                if (entity.ComparerProperty != null && !entity.IsLightWeight)
                {
                    proxyType.BaseTypes.Add(typeof(IComparable));
                    proxyType.BaseTypes.Add(CodeDomUtilities.GetGenericType(typeof(IComparable<>),entity.ProxyClrFullTypeName));
                }

                // The member and summary validators are added unless the entity is lightweight
                // with NoValidation. A lightweight entity without NoValidation
                // also gets IGalreToValidator below.
                if ((entity.ValidationModes & EntityValidationModes.NoValidation) != EntityValidationModes.NoValidation || !entity.IsLightWeight)
                {
                    proxyType.BaseTypes.Add(typeof(IGalreToMemberValidator));
                    proxyType.BaseTypes.Add(typeof(IGalreToSummaryValidator));
                }

                if (entity.IsLightWeight && ((entity.ValidationModes & EntityValidationModes.NoValidation) != EntityValidationModes.NoValidation))
                {
                    proxyType.BaseTypes.Add(typeof(IGalreToValidator));
                }

                if (!entity.IsLightWeight || ((entity.ValidationModes & EntityValidationModes.NoValidation) != EntityValidationModes.NoValidation))
                {
                    CodeMemberMethod validate = new CodeMemberMethod();
                    validate.Name = "Validate";
                    validate.PrivateImplementationType = new CodeTypeReference(typeof(IGalreToMemberValidator));
                    validate.Parameters.Add(new CodeParameterDeclarationExpression(typeof(CultureInfo), "culture"));
                    validate.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "memberName"));
                    validate.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IList<GalreToValidationException>), "results"));
                    validate.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "ValidateMember", new CodeArgumentReferenceExpression("culture"), new CodeArgumentReferenceExpression("memberName"), new CodeArgumentReferenceExpression("results")));
                    proxyType.Members.Add(validate);

                    CodeMemberMethod validateSummary = new CodeMemberMethod();
                    validateSummary.Name = "Validate";
                    validateSummary.PrivateImplementationType = new CodeTypeReference(typeof(IGalreToSummaryValidator));
                    validateSummary.Parameters.Add(new CodeParameterDeclarationExpression(typeof(CultureInfo), "culture"));
                    validateSummary.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IList<GalreToValidationException>), "results"));
                    validateSummary.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "ValidateLocal", new CodeArgumentReferenceExpression("culture"), new CodeArgumentReferenceExpression("results")));
                    proxyType.Members.Add(validateSummary);
                }

            }

            // Each enabled Implements rule adds one interface. An interfaceTypeName attribute on
            // the rule's element replaces the rule's own InterfaceClrFullTypeName.
            foreach (Rule rule in entity.Rules.GetImplements())
            {
                if (IsEnabled(rule))
                {
                    string interfaceTypeName = XmlUtilities.GetAttribute(rule.Element, "interfaceTypeName", "http://www.sytara.com/codefluent/producers.servicemodel/2007/1", ((ImplementsRule)rule.Instance).InterfaceClrFullTypeName);
                    if (interfaceTypeName != null)
                    {
                        // The interface name is a composite format string: {0} and {1} both become
                        // ProxyImplementationFormat applied to the project's default namespace, so
                        // "{0}.IShape" gets that formatted prefix before ".IShape". Literal braces
                        // in a name must be doubled or string.Format throws FormatException.
                        interfaceTypeName = string.Format(Project.Culture, interfaceTypeName, string.Format(ProxyImplementationFormat, Project.DefaultNamespace, Project.DefaultNamespace));
                    }
                    CodeTypeReference type = new CodeTypeReference(interfaceTypeName);
                    CodeDomUtilities.SetInterface(type);

                    proxyType.BaseTypes.Add(type);
                }
            }

            // Nesting happens before the client's members are added; the members are attached to
            // clientType by reference, so the order does not change the result.
            proxyType.Members.Add(clientType);

            // Channel is redeclared New so callers see it typed as the entity's service interface;
            // the getter just returns base.Channel.
            CodeMemberProperty clientProperty = new CodeMemberProperty();
            clientType.Members.Add(clientProperty);
            clientProperty.Name = "Channel";
            clientProperty.Type = new CodeTypeReference(entity.ProxyServiceInterface.ClrFullTypeName);
            clientProperty.Attributes = MemberAttributes.Public | MemberAttributes.New | MemberAttributes.Final;
            clientProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(new CodeBaseReferenceExpression(), clientProperty.Name)));

            CodeMemberField proxyField = new CodeMemberField(new CodeTypeReference(entity.ProxyClrFullTypeName + "." + clientType.Name), (GetServiceFieldName()).PrivateMemberCamel());
            proxyField.Attributes = MemberAttributes.Private | MemberAttributes.Static;
            proxyField.InitExpression = new CodeObjectCreateExpression(proxyField.Type);
            clientType.Members.Add(proxyField);

            // The reference is qualified by the client class name so the static Reset method can
            // reach the field without an instance.
            CodeFieldReferenceExpression proxyFieldReference = new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(GetClientClassName()), proxyField.Name);

            CodeMemberMethod safeClose = new CodeMemberMethod();
            safeClose.Name = "SafeClose";
            safeClose.Attributes = MemberAttributes.Public;
            // SafeClose calls ServiceModelUtilities.SafeClose<T>(this) with T the service
            // interface type used for the Channel property.
            CodeMethodReferenceExpression safeCloseMethodReference = new CodeMethodReferenceExpression(new CodeTypeReferenceExpression(typeof(ServiceModelUtilities)), "SafeClose", clientProperty.Type);
            safeClose.Statements.Add(new CodeMethodInvokeExpression(safeCloseMethodReference, new CodeThisReferenceExpression()));
            clientType.Members.Add(safeClose);

            // When the target language cannot let a public method implement an interface member,
            // an explicit ISafeClosable.SafeClose is added that forwards to the public SafeClose.
            if (!((CodeDomBaseProducer)ParentProducer).DoesLanguageSupportPublicInterfaceImplementation)
            {
                CodeMemberMethod safeCloseExplicit = new CodeMemberMethod();
                safeCloseExplicit.Name = safeClose.Name;
                safeCloseExplicit.Attributes = MemberAttributes.Private;
                safeCloseExplicit.PrivateImplementationType = new CodeTypeReference(typeof(ISafeClosable));
                safeCloseExplicit.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), safeClose.Name));
                clientType.Members.Add(safeCloseExplicit);
            }

            // Reset closes the shared instance through SafeClose when it is not null, then assigns
            // a new instance built from the same expression as the field initializer, so the
            // shared instance is replaced rather than reused.
            CodeMemberMethod reset = new CodeMemberMethod();
            reset.Name = "Reset";
            reset.Attributes = MemberAttributes.Public | MemberAttributes.Static;
      
            CodeConditionStatement ifStatement = new CodeConditionStatement();
            reset.Statements.Add(ifStatement);
            ifStatement.Condition = new CodeBinaryOperatorExpression(proxyFieldReference, CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null));
            ifStatement.TrueStatements.Add(new CodeMethodInvokeExpression(proxyFieldReference, "SafeClose"));
            reset.Statements.Add(new CodeAssignStatement(proxyFieldReference, proxyField.InitExpression));
            clientType.Members.Add(reset);

            // Public static accessor for the shared client; it returns the field through the
            // class-qualified reference built above.
            CodeMemberProperty proxyProperty = new CodeMemberProperty();
            proxyProperty.Type = proxyField.Type;
            proxyProperty.Name = GetServiceFieldName();
            proxyProperty.Attributes = MemberAttributes.Public | MemberAttributes.Static;
            clientType.Members.Add(proxyProperty);
            proxyProperty.GetStatements.Add(new CodeMethodReturnStatement(proxyFieldReference));

            // Filled in while carrying members over: entityField is the entity type's EntityState
            // field used for Silverlight patching, and instanceConstructor keeps the first
            // constructor returned as a proxy member.
            CodeMemberField entityField = null;
            // Instance Constructor
            CodeConstructor instanceConstructor = null; 

            // The binary client repeats the regular client's pattern (shared static field and
            // property, SafeClose, Reset) but is closed over IGalreToBinaryService.
            if (entity.HasPublicBinaryLargeObjectProperties)
            {
                // Binary Client
                CodeTypeDeclaration binaryClientType = new CodeTypeDeclaration(GetBinaryClientClassName());
                Helpers.AddGeneratedCodeAttribute(binaryClientType, this.ProductionFlags);
                binaryClientType.IsPartial = true;
                if (MustProduce(entity))
                {
                    _innerClients.Add(entity.ProxyClrFullTypeName + "." + binaryClientType.Name);
                }
                UserData.SetBaseType(binaryClientType, entity);
                binaryClientType.BaseTypes.Add(CodeDomUtilities.GetGenericType(typeof(GalreToClient<>), typeof(IGalreToBinaryService).FullName));
                binaryClientType.BaseTypes.Add(typeof(ISafeClosable));
                // New is applied only when the base entity also has public binary large object
                // properties, since only then does the base proxy have a nested binary client to
                // hide.
                if (entity.IsProjectDerived && entity.BaseEntity.HasPublicBinaryLargeObjectProperties)
                {
                    binaryClientType.Attributes |= MemberAttributes.New;
                }

                CodeConstructor constructor = new CodeConstructor();
                // The base constructor receives an endpoint name made by formatting
                // BinaryServicesEndpointNameFormat with the entity's full CLR type name.
                constructor.BaseConstructorArgs.Add(new CodePrimitiveExpression(string.Format(BinaryServicesEndpointNameFormat, entity.ClrFullTypeName)));
                constructor.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                binaryClientType.Members.Add(constructor);

                CodeMemberProperty clientProperty2 = new CodeMemberProperty();
                binaryClientType.Members.Add(clientProperty2);
                clientProperty2.Name = clientProperty.Name;
                clientProperty2.Type = new CodeTypeReference(typeof(IGalreToBinaryService));
                clientProperty2.Attributes = MemberAttributes.Public | MemberAttributes.New | MemberAttributes.Final;
                clientProperty2.GetStatements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(new CodeBaseReferenceExpression(), clientProperty2.Name)));

                proxyType.Members.Add(binaryClientType);

                // The field shares its name with the regular client's field; each sits in a
                // different nested class, so they do not clash.
                CodeMemberField proxyField2 = new CodeMemberField(new CodeTypeReference(entity.ProxyClrFullTypeName + "." + binaryClientType.Name), (GetServiceFieldName()).PrivateMemberCamel());
                proxyField2.Attributes = proxyField.Attributes;
                proxyField2.InitExpression = new CodeObjectCreateExpression(proxyField2.Type);
                binaryClientType.Members.Add(proxyField2);

                CodeMemberProperty proxyProperty2 = new CodeMemberProperty();
                proxyProperty2.Type = proxyField2.Type;
                proxyProperty2.Name = GetServiceFieldName();
                proxyProperty2.Attributes = MemberAttributes.Public | MemberAttributes.Static;
                binaryClientType.Members.Add(proxyProperty2);
                // Unlike the regular client, this getter qualifies the field by the field's full
                // nested type name rather than by the short class name.
                proxyProperty2.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(proxyField2.Type), proxyField2.Name)));

                CodeFieldReferenceExpression proxyFieldReference2 = new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(GetBinaryClientClassName()), proxyField2.Name);

                CodeMemberMethod safeClose2 = new CodeMemberMethod();
                safeClose2.Name = "SafeClose";
                safeClose2.Attributes = MemberAttributes.Public;
                CodeMethodReferenceExpression safeCloseMethodReference2 = new CodeMethodReferenceExpression(new CodeTypeReferenceExpression(typeof(ServiceModelUtilities)), "SafeClose", clientProperty2.Type);
                safeClose2.Statements.Add(new CodeMethodInvokeExpression(safeCloseMethodReference2, new CodeThisReferenceExpression()));
                binaryClientType.Members.Add(safeClose2);

                if (!((CodeDomBaseProducer)ParentProducer).DoesLanguageSupportPublicInterfaceImplementation)
                {
                    CodeMemberMethod safeCloseExplicit2 = new CodeMemberMethod();
                    safeCloseExplicit2.Name = safeClose2.Name;
                    safeCloseExplicit2.Attributes = MemberAttributes.Private;
                    safeCloseExplicit2.PrivateImplementationType = new CodeTypeReference(typeof(ISafeClosable));
                    safeCloseExplicit2.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), safeClose2.Name));
                    binaryClientType.Members.Add(safeCloseExplicit2);
                }

                CodeMemberMethod reset2 = new CodeMemberMethod();
                reset2.Name = "Reset";
                reset2.Attributes = MemberAttributes.Public | MemberAttributes.Static;
                CodeConditionStatement ifStatement2 = new CodeConditionStatement();
                reset2.Statements.Add(ifStatement2);
                ifStatement2.Condition = new CodeBinaryOperatorExpression(proxyFieldReference2, CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null));
                ifStatement2.TrueStatements.Add(new CodeMethodInvokeExpression(proxyFieldReference2, "SafeClose"));
                reset2.Statements.Add(new CodeAssignStatement(proxyFieldReference2, proxyField2.InitExpression));
                binaryClientType.Members.Add(reset2);
            }

            // Exactly one of these base types is added, in this priority. A lightweight entity
            // whose SetType is Default or Entity therefore gets IGalreToCollectionEntity<key> and
            // not IGalreToLightEntity. The key type is resolved from the project type to the proxy
            // type.
            if (entity.IsProjectDerived)
            {
                proxyType.BaseTypes.Add(entity.BaseEntity.ProxyClrFullTypeName);
            }
            else if (entity.SetType == SetType.Default || entity.SetType == SetType.Entity)
            {
                proxyType.BaseTypes.Add(CodeDomUtilities.GetGenericType(typeof(GalreTo.Runtime.ServiceModel.IGalreToCollectionEntity<>), ResolveType(proxyType, new CodeTypeReference(entity.CollectionKeyProperty.ClrFullTypeName), TypeConversion.ProjectTypesToProxyTypes)));
            }
            else if (entity.IsLightWeight)
            {
                proxyType.BaseTypes.Add(typeof(IGalreToLightEntity));
            }
            else
            {
                proxyType.BaseTypes.Add(typeof(IGalreToEntity));
            }

            // Same condition as the validator interfaces; the IDataErrorInfo members are added
            // later by CreateDataErrorInfo.
            if ((entity.ValidationModes & EntityValidationModes.NoValidation) != EntityValidationModes.NoValidation || !entity.IsLightWeight)
            {
                proxyType.BaseTypes.Add(typeof(IDataErrorInfo));
            }

            if (!entity.IsLightWeight)
            {
                proxyType.BaseTypes.Add(CodeDomUtilities.GetGenericType(typeof(IEquatable<>), entity.ProxyClrFullTypeName));
            }

            // Collection entities get an explicit IKeyable<K>.Key that returns the collection key
            // property, where K is the key property's type resolved with all conversions. Derived
            // entities skip this.
            if (entity.Set != null && entity.Set.IsCollection && !entity.IsProjectDerived)
            {
                CodeMemberProperty keyProperty = new CodeMemberProperty();
                keyProperty.Type = ResolveType(null, entity.CollectionKeyProperty.ClrFullTypeName, TypeConversion.All);
                keyProperty.PrivateImplementationType = Helpers.GetPrivateImplementationGenericType(ParentProducer.LanguageCode, typeof(IKeyable<>), keyProperty.Type.BaseType);
                keyProperty.Name = "Key";
                keyProperty.ImplementationTypes.Add(CodeDomUtilities.GetGenericType(typeof(IKeyable<>), keyProperty.Type.BaseType));
                keyProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), entity.CollectionKeyProperty.Name)));
                proxyType.Members.Add(keyProperty);
                proxyType.BaseTypes.Add(CodeDomUtilities.GetGenericType(typeof(IKeyable<>), keyProperty.Type.BaseType));
            }

            if (entity.MustTrace)
            {
                proxyType.BaseTypes.Add(typeof(ITraceable));
            }

            proxyType.IsPartial = true;
            AddSignature(proxyType);

            // Members are snapshotted first so entityType.Members may change during the loop
            // without breaking the enumeration.
            List<CodeTypeMember> members = new List<CodeTypeMember>();
            foreach (CodeTypeMember member in entityType.Members)
            {
                members.Add(member);
            }

            foreach (CodeTypeMember member in members)
            {
                // AddProxyTypeMember may return no proxy member or no model node; custom
                // attributes are copied only when both exist.
                CodeTypeMember proxyMember = AddProxyTypeMember(entityType, proxyType, member, entity, out Node node);

                // The entity state field is recognised by the name "EntityState" after
                // PrivateMemberCamel, and the cast assumes that member is a field.
                if (member.Name == "EntityState".PrivateMemberCamel())
                {
                    entityField = (CodeMemberField)member;
                }

                if (node != null && proxyMember != null)
                {
                    UpdateCustomAttributes(proxyMember, member, node);
                }
                if (instanceConstructor == null && proxyMember is CodeConstructor)
                {
                    instanceConstructor = (CodeConstructor)proxyMember;
                }
            }

            // Known types are registered on both types: unconverted on the entity type and fully
            // converted to proxy types on the proxy.
            AddKnownTypes(entity, entityType, false, TypeConversion.None);
            AddKnownTypes(entity, proxyType, false, TypeConversion.All);

            // INotifyPropertyChanged is declared unless tracking has NoPropertyChanged.
            if ((entity.TrackingModes & EntityTrackingModes.NoPropertyChanged) != EntityTrackingModes.NoPropertyChanged)
            {
                proxyType.BaseTypes.Add(typeof(INotifyPropertyChanged));
            }

            // Generated member groups are appended in this order; most pass through ResolveTypes
            // with TypeConversion.All, while the data error and key-changed members further down
            // only map project types to proxy types.
            proxyType.Members.AddRange(CreateEvents(entity));

            proxyType.Members.AddRange(CreateReloads(entity));
            if (entity.HasPublicBinaryLargeObjectProperties)
            {
                proxyType.Members.AddRange(ResolveTypes(CodeDomEntity.CreateBlobsCopy(ParentProducer, entity), TypeConversion.All));
                proxyType.Members.AddRange(ResolveTypes(CodeDomEntity.CreateBlobsReset(ParentProducer, entity), TypeConversion.All));
                proxyType.Members.AddRange(ResolveTypes(CodeDomEntity.CreateBlobsOnEvent(ParentProducer,entity), TypeConversion.All));
            }

            proxyType.Members.AddRange(ResolveTypes(CodeDomEntity.CreateCloneMethods(ParentProducer, entity, proxyType, Enable, TranslateClrFullTypeName, false), TypeConversion.All));
            proxyType.Members.AddRange(ResolveTypes(CodeDomEntity.CreateCompareToMethods(ParentProducer, entity), TypeConversion.All));
            proxyType.Members.AddRange(ResolveTypes(CodeDomEntity.CreateObjectOverrides(ParentProducer, entity), TypeConversion.All));
            proxyType.Members.AddRange(ResolveTypes(CodeDomEntity.CreateIsKeyDefaultProperties(ParentProducer, entity), TypeConversion.All));
            proxyType.Members.AddRange(ResolveTypes(CodeDomEntity.CreateTraceMethods(ParentProducer, entity, proxyType, Enable, false, false), TypeConversion.All));

            AddDataObjectMethods(proxyType, entity);

            // DataObjectAttribute is applied to classes only, while SerializableAttribute is
            // applied to both classes and structs.
            if (!proxyType.IsStruct)
            {
                proxyType.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(DataObjectAttribute).FullName));
            }
            proxyType.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(SerializableAttribute).FullName));
            Helpers.AddCustomAttributes(ParentProducer, proxyType, entity, AttributeContext.Run);
            OptimizeSerialization(proxyType, entityType);
            AddSnippets(entity, proxyType, false);

            // The publicSerializationCallbacks attribute on the project element decides callback
            // visibility; when absent it defaults to whether the entity is a struct.
            bool shouldMakeCallbacksPublic = XmlUtilities.GetAttribute(entity.Project.Element, "publicSerializationCallbacks", "http://www.sytara.com/codefluent/producers.servicemodel/2007/1", CodeDomEntity.IsStruct(entity));

            // The OnDeserializing method is fetched before CopyConstructor because it is passed
            // in. ObjectConstructed rules go into OnDeserializing, Deserialize rules into
            // OnDeserialized and Serialize rules into OnSerialized.
            CodeMemberMethod onDeserializing = UserData.GetOnDeserializing(ParentProducer, entity, proxyType, shouldMakeCallbacksPublic);
            CopyConstructor(entity, proxyType, onDeserializing);
            AddSerializationRules(entity, EntityEventType.ObjectConstructed, onDeserializing.Statements);
            AddSerializationRules(entity, EntityEventType.Deserialize, UserData.GetOnDeserialized(ParentProducer, entity, proxyType, shouldMakeCallbacksPublic).Statements);
            AddSerializationRules(entity, EntityEventType.Serialize, UserData.GetOnSerialized(ParentProducer, entity, proxyType, shouldMakeCallbacksPublic).Statements);
            UserData.GetOnSerializing(ParentProducer, entity, entityType, shouldMakeCallbacksPublic);


            AddRelationsMembers(entity, proxyType, entityType, shouldMakeCallbacksPublic);

            AddSaveByRef(entity, entityType, proxyType);

            proxyType.Members.AddRange(ResolveTypes(CodeDomEntity.CreateCastMethods(ParentProducer, entity), TypeConversion.All));

            CodeDomEntity.AddShadowMethods(proxyType, ParentProducer, entity);
            proxyType.Members.AddRange(ResolveTypes(CodeDomEntity.CreatePropertyValidatorsMembers(ParentProducer, entity, Enable, this), TypeConversion.All));
            UpdateCustomAttributes(proxyType, entityType, entity);
            proxyType.Members.AddRange(ResolveTypes(CodeDomEntity.CreateDataErrorInfo(ParentProducer, entity, Enable), TypeConversion.ProjectTypesToProxyTypes));
            proxyType.Members.AddRange(ResolveTypes(CodeDomEntity.CreateOnKeyChangedMethods(ParentProducer, entity, true), TypeConversion.ProjectTypesToProxyTypes));

            // Run after all other members are added, so its check sees the complete proxy and
            // entity types.
            EnsureRequiredMethods(entity, entityType, proxyType);

            // Struct finishing comes after every member has been added to the proxy.
            if (proxyType.IsStruct)
            {
                CodeDomEntity.FinishStructType(ParentProducer.LanguageCode, proxyType);
            }

            // For Silverlight output the entity type's state field is patched first. Then the
            // proxy's member with the same camel-cased name is found and patched, and the search
            // stops at the first match.
            if (MustProduceSilverlightCompatibleCode)
            {
                PatchFieldForSilverlight(entityType, entityField);
                if (entityField != null)
                {
                    // Patch de la proxy classe
                    foreach (CodeTypeMember proxyMember in proxyType.Members)
                    {
                        if (proxyMember.Name == "EntityState".PrivateMemberCamel())
                        {
                            PatchFieldForSilverlight(proxyType, (CodeMemberField)proxyMember);
                            break;
                        }
                    }
                }
            }

            return proxyType;
        }
    }
}
