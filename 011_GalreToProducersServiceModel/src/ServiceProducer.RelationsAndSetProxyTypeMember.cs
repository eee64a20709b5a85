/*
 * Emits the CodeDom members that let generated entity and proxy types carry many-to-many relation
 * data through data-contract serialization, and builds the proxy copies of set methods that
 * forward calls to a service channel. AddRelationsMembers adds a Hashtable field per many-to-many
 * property, KnownType attributes, and statements in the serialization callbacks that move relation
 * entries between that field and the set's relations dictionary. AddSerializationRules appends
 * calls to enabled entity event rules to those callbacks. AddProxyTypeMember clones one set
 * method's signature and writes a body that calls the channel, and CreateDictionaryOverrides emits
 * Add, Insert and Remove overrides that keep relation state in step with the base dictionary.
 */
using System.Collections;
using System.Collections.Generic;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Runtime.Serialization;
using System.Transactions;

using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Design;
using GalreTo.Producers.CodeDom;

using GalreTo.Model.Code;
using GalreTo.Model.Rules;
using GalreTo.Runtime;


using ModelSetType = GalreTo.Model.SetType;

using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.ServiceModel;
using TypeMemberCallback = GalreTo.Producers.CodeDom.CodeDomBaseProducer.CodeTypeMemberCallback;

namespace GalreTo.Producers.ServiceModel
{
    public partial class ServiceProducer : CodeDomBaseProducer, ICodeDomSubProducer
    {
        /// <summary>
        /// Writes into four callback methods taken from UserData: OnDeserialized and
        /// OnDeserializing of the entity type, and OnSerializing of the proxy type as well as of
        /// the entity type. Relation statements go in before rule calls, so generated rules run
        /// after relations are restored. The related types are declared as known types so the
        /// serializer can resolve them.
        /// </summary>
        protected virtual void AddRelationsMembers(Entity entity, CodeTypeDeclaration proxyType, CodeTypeDeclaration entityType, bool publicSerializationCallbacks)
        {
            // The relation type is declared known on both generated types even when the entity has
            // no many-to-many property.
            CodeAttributeDeclaration knownTypeAtt = new CodeAttributeDeclaration(new CodeTypeReference(typeof(System.Runtime.Serialization.KnownTypeAttribute)));
            knownTypeAtt.Arguments.Add(new CodeAttributeArgument(new CodeTypeOfExpression(typeof(GalreToRelationType))));
            CodeDomUtilities.EnsureAttribute(proxyType, knownTypeAtt, false);
            CodeDomUtilities.EnsureAttribute(entityType, knownTypeAtt, false);

            // Fetched once before the loop so every many-to-many property appends to the same
            // generated method.
            CodeMemberMethod deserializedMethod = UserData.GetOnDeserialized(ParentProducer, entity, entityType, publicSerializationCallbacks);
            CodeVariableDeclarationStatement relationDico = null;

            // The proxy type's OnSerializing is fetched here; the entity type's OnSerializing is
            // fetched separately further down for its rule calls only.
            CodeMemberMethod serializingMethod = UserData.GetOnSerializing(ParentProducer, entity, proxyType, publicSerializationCallbacks);

            foreach (Property property in entity.Properties)
            {
                // Only model properties bound to a many-to-many project relation get a relations
                // field; other relation types are skipped.
                if (property.IsModel && property.ProjectRelation != null)
                {
                    if (property.ProjectRelation.RelationType != RelationType.ManyToMany)
                        continue;

                    // The field name joins the runtime prefix, the property's private member name
                    // and "Relations". It starts null and is marked DataMember with
                    // EmitDefaultValue false, so a null field is left out of the serialized
                    // payload.
                    CodeMemberField mrField = new CodeMemberField(typeof(Hashtable), ParentProducer.RuntimePrefix + property.PrivateMemberName + "Relations");
                    mrField.InitExpression = new CodePrimitiveExpression(null);
                    mrField.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(System.Runtime.Serialization.DataMemberAttribute))));
                    mrField.CustomAttributes[0].Arguments.Add(new CodeAttributeArgument("EmitDefaultValue", new CodePrimitiveExpression(false)));
                    entityType.Members.Add(mrField);
                    // The same CodeMemberField instance is added to both the entity type and the
                    // proxy type, so the two generated classes declare an identical field.
                    proxyType.Members.Add(mrField);

                    if (MustProduceSilverlightCompatibleCode)
                    {
                        PatchFieldForSilverlight(entityType, mrField);
                        PatchFieldForSilverlight(proxyType, mrField);
                    }

                    // The proxy type needs the related entity's proxy type as known, while the
                    // entity type needs its CLR type; the same pair is added below for each
                    // ascendant of the related entity.
                    knownTypeAtt = new CodeAttributeDeclaration(new CodeTypeReference(typeof(System.Runtime.Serialization.KnownTypeAttribute)));
                    knownTypeAtt.Arguments.Add(new CodeAttributeArgument(new CodeTypeOfExpression(property.ProjectRelation.RelatedEntity.ProxyClrFullTypeName)));
                    CodeDomUtilities.EnsureAttribute(proxyType, knownTypeAtt, false);

                    knownTypeAtt = new CodeAttributeDeclaration(new CodeTypeReference(typeof(System.Runtime.Serialization.KnownTypeAttribute)));
                    knownTypeAtt.Arguments.Add(new CodeAttributeArgument(new CodeTypeOfExpression(property.ProjectRelation.RelatedEntity.ClrFullTypeName)));
                    CodeDomUtilities.EnsureAttribute(entityType, knownTypeAtt, false);

                    // Ascendant types are declared too, so that a relations payload can carry
                    // instances typed as base entities of the related entity.
                    foreach (Entity ascendant in property.ProjectRelation.RelatedEntity.Ascendants)
                    {
                        knownTypeAtt = new CodeAttributeDeclaration(new CodeTypeReference(typeof(System.Runtime.Serialization.KnownTypeAttribute)));
                        knownTypeAtt.Arguments.Add(new CodeAttributeArgument(new CodeTypeOfExpression(ascendant.ProxyClrFullTypeName)));
                        CodeDomUtilities.EnsureAttribute(proxyType, knownTypeAtt, false);

                        knownTypeAtt = new CodeAttributeDeclaration(new CodeTypeReference(typeof(System.Runtime.Serialization.KnownTypeAttribute)));
                        knownTypeAtt.Arguments.Add(new CodeAttributeArgument(new CodeTypeOfExpression(ascendant.ClrFullTypeName)));
                        CodeDomUtilities.EnsureAttribute(entityType, knownTypeAtt, false);
                    }

                    // The local "relations" variable is declared only for the first many-to-many
                    // property and reused by the statements of every later one, which keeps the
                    // generated method from declaring it twice.
                    if (relationDico == null)
                    {
                        relationDico = new CodeVariableDeclarationStatement(typeof(IDictionary), "relations");
                        deserializedMethod.Statements.Add(relationDico);
                    }

                    // Generated code creates the set when its field is still null after
                    // deserialization, so the relations dictionary read next has an owner.
                    CodeConditionStatement ifdicoNull = new CodeConditionStatement();
                    deserializedMethod.Statements.Add(ifdicoNull);
                    ifdicoNull.Condition = new CodeBinaryOperatorExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), property.PrivateMemberName), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
                    //  {entityGroup} = new {entityGroupType}();
                    ifdicoNull.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), property.PrivateMemberName), new CodeObjectCreateExpression(property.ProjectRelation.RelatedEntity.Set.ClrFullTypeName)));

                    // relations = {entityGroup}.Relations;
                    deserializedMethod.Statements.Add(new CodeAssignStatement(
                        new CodeVariableReferenceExpression(relationDico.Name),
                        new CodePropertyReferenceExpression(
                            new CodeCastExpression(typeof(GalreTo.Runtime.IGalreToSet), new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), property.PrivateMemberName)),
                            ParentProducer.RelationsPropertyName)));
                    // relations.Clear()
                    deserializedMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(relationDico.Name), "Clear"));
                    
                    // Generated code clears the set's relations and then copies the deserialized
                    // Hashtable into it through ConvertUtilities.Copy, so the set holds exactly
                    // the entries that were received.
                    deserializedMethod.Statements.Add(new CodeMethodInvokeExpression(
                        new CodeTypeReferenceExpression(typeof(ConvertUtilities)), "Copy",
                        new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), mrField.Name), new CodeVariableReferenceExpression(relationDico.Name)));

                    // if ({entityGroup} != null)
                    //   {entityGroup_relations} = ConvertUtilities.ToHashtable({entityGroup}.Relations);

                    CodeConditionStatement ifNotNull = new CodeConditionStatement();
                    // On serializing, the proxy's relations field is refreshed from the set's
                    // relations dictionary through ConvertUtilities.ToHashtable; when the set
                    // field is null the Hashtable field keeps whatever it held.
                    serializingMethod.Statements.Add(ifNotNull);
                    ifNotNull.Condition = new CodeBinaryOperatorExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), property.PrivateMemberName), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null));
                    ifNotNull.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), mrField.Name), new CodeMethodInvokeExpression(
                        new CodeTypeReferenceExpression(typeof(ConvertUtilities)), "ToHashtable",
                        new CodePropertyReferenceExpression(new CodeCastExpression(typeof(GalreTo.Runtime.IGalreToSet), new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), property.PrivateMemberName)),
                              ParentProducer.RelationsPropertyName))));
                }
            }

            {
                // The entity's OnDeserializing method is handed to CopyConstructor along with the
                // entity and its type.
                CodeMemberMethod method = UserData.GetOnDeserializing(ParentProducer, entity, entityType, publicSerializationCallbacks);
                this.CopyConstructor(entity, entityType, method);

                // Rule calls go into the entity's deserializing and deserialized methods and into
                // the proxy's serializing method.
                AddSerializationRules(entity, EntityEventType.OnDeserializing, method.Statements);
                AddSerializationRules(entity, EntityEventType.OnDeserialized, deserializedMethod.Statements);
                AddSerializationRules(entity, EntityEventType.OnSerializing, serializingMethod.Statements);

                {
                    // serializingMethod is reassigned to the entity type's OnSerializing, so
                    // OnSerializing rules are written into both the proxy and the entity
                    // callbacks.
                    CodeMemberMethod serializedMethod = UserData.GetOnSerialized(ParentProducer, entity, entityType, publicSerializationCallbacks);
                    serializingMethod = UserData.GetOnSerializing(ParentProducer, entity, entityType, publicSerializationCallbacks);

                    AddSerializationRules(entity, EntityEventType.OnSerialized, serializedMethod.Statements);
                    AddSerializationRules(entity, EntityEventType.OnSerializing, serializingMethod.Statements);
                }
            }
        }

        /// <summary>
        /// Appends one call per enabled entity event rule of the given kind, in the order
        /// GetEntityEvents returns them; disabled rules are skipped.
        /// </summary>
        private void AddSerializationRules(Entity entity, EntityEventType type, CodeStatementCollection statements)
        {
            foreach (Rule rule in entity.Rules.GetEntityEvents(type))
            {
                // must filter only enabled
                if (IsEnabled(rule))
                {
                    // Each generated call is this.<MethodName>(context), so the enclosing callback
                    // must have a parameter named "context"; the rule's instance is cast to
                    // EntityEventRule to read the method name. The call expression is then tagged
                    // with its rule in UserData.
                    CodeMethodInvokeExpression methodInvokeEx = new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), ((EntityEventRule)rule.Instance).MethodName, new CodeArgumentReferenceExpression("context"));
                    UserData.SetRule(methodInvokeEx, rule);
                    statements.Add(methodInvokeEx);
                }
            }
        }

        /// <summary>
        /// Returns null when the producing event cancels or when the member is not a method. It
        /// returns the signature clone without adding it to the proxy type when the member is
        /// outside the service interface, or when its model method is disabled or not produced by
        /// this producer. Otherwise it adds the clone to proxyType with a body that forwards to the
        /// channel, and returns it. The node out parameter receives the member's model method, or
        /// null.
        /// </summary>
        protected virtual CodeTypeMember AddProxyTypeMember(CodeTypeDeclaration setType, CodeTypeDeclaration proxyType, CodeTypeMember member, Set set, out Node node)
        {
            node = null;

            // The producing event receives the set type, proxy type, member and set; a false
            // result skips the member entirely.
            if (!RaiseProduction(new ServiceModelProductionEventArgs(ServiceModelProductionEventType.SetProxyTypeMemberProducing, new object[] { setType, proxyType, member, set }, true)))
                return null; // skip

            // Only the signature is cloned, so the new method starts with an empty body that is
            // filled below.
            CodeTypeMember newMember = CodeDomUtilities.Clone(ParentProducer.LanguageCode ,member, CodeDomUtilities.CodeCloneMode.Signature);
            CodeMemberMethod newMethod = newMember as CodeMemberMethod;
            if (newMethod != null)
            {
                // Types are resolved and principal permission attributes are removed from the
                // clone; permissions from the model method are added back later.
                ResolveTypes(newMethod, TypeConversion.All);
                RemovePrincipalPermissionAttributes(newMethod);

                var initialMethod = (CodeMemberMethod)member;
                var method = UserData.GetMethod(initialMethod);
                node = method;

                // Methods outside the service interface are returned without being added to
                // proxyType.
                if (!UserData.IsPartOfServiceInterface(member))
                {
                    return newMember;
                }

                // A model method whose member is not public yields null.
                if (method != null && !CodeDomUtilities.IsPublic(member.Attributes))
                {
                    return null;
                }

                if (method != null)
                {
                    // A disabled method, or one not marked for production under this producer's
                    // namespace, is returned without being added to the proxy type.
                    if (!IsEnabled(method) || !MustProduce(method, "http://www.sytara.com/codefluent/producers.servicemodel/2007/1"))
                    {
                        return newMember;
                    }
                }

                if (method != null)
                    CodeDomEntity.AddPrincipalPermissions(this.ParentProducer, method.Rules.GetPrincipalPermissions(), newMethod, Enable);

                // Read from the set type's load-by map before proxyType is changed; it decides
                // below whether a returned collection is built through the paged constructor.
                bool loadBy = UserData.GetLoadBy(setType).ContainsKey(initialMethod);
                // From here on the clone belongs to the proxy type and gets a generated body.
                proxyType.Members.Add(newMember);

                // DaoCall
                bool isStatic = CodeDomUtilities.IsStatic(member.Attributes);
                // The argument array holds one slot per parameter plus a leading slot for this on
                // instance methods, so an instance method with two parameters gets three slots:
                // this, then the two arguments.
                var statements = new CodeExpression[newMethod.Parameters.Count + (isStatic ? 0 : 1)];
                int index = 0;
                if (!isStatic)
                    statements[index++] = new CodeThisReferenceExpression(); // this

                // Keys
                bool useKeys = this.UseByKeyEntityArguments(initialMethod); // is the first parameter the entity which describes the primary keys
                // Parameters are read from the clone and, when keys are used, from the original
                // member at the same index, so both lists are taken to line up one to one.
                for (int param = 0; param < newMethod.Parameters.Count; param++)
                {
                    CodeExpression exp = new CodeArgumentReferenceExpression(newMethod.Parameters[param].Name);
                    // Out and ref parameters are wrapped in a direction expression so the channel
                    // call passes them with the same direction.
                    if (newMethod.Parameters[param].Direction != FieldDirection.In)
                        exp = new CodeDirectionExpression(newMethod.Parameters[param].Direction, exp);

                    if (useKeys)
                    {
                        // When the method takes entities as key holders, each entity parameter is
                        // sent as its EntityKey instead of the entity itself; other parameters
                        // pass through unchanged.
                        CodeParameterDeclarationExpression codeParameterDeclaration = initialMethod.Parameters[param];
                        MethodParameter methodParameter = UserData.GetParameter(codeParameterDeclaration);
                        bool nullable = (methodParameter != null) && methodParameter.IsNullable(false);
                        Entity entity = GetParameterEntity(codeParameterDeclaration);
                        if (entity != null)
                        {
                            // For a non-nullable parameter, reference-type entities get a
                            // generated throw on null first, so reading EntityKey afterwards
                            // cannot meet a null argument; struct entities are read directly.
                            if (!nullable)
                            {
                                if (!CodeDomEntity.IsStruct(entity))
                                {
                                    // not struct and not nullable means that it's a reference type. we must check null
                                    newMethod.Statements.Add(CodeDomUtilities.CreateParameterThrowIfNull(codeParameterDeclaration.Name));
                                }

                                // ok if arg is a struct or not struct and not null then EntityKey may not be null.
                                statements[index++] = new CodePropertyReferenceExpression(exp, "EntityKey");
                            }
                            else
                            {
                                // let's say null => null stored in EntityKey
                                var entityKey = CodeDomUtilities.GetUniqueVariable(newMethod, typeof(string), entity.ParameterName + "EntityKey");
                                // For a nullable parameter, generated code declares a uniquely
                                // named string local that starts as the empty string and receives
                                // EntityKey only when the argument is not null, and the local is
                                // what gets sent.
                                newMethod.Statements.Add(entityKey);
                                entityKey.InitExpression = CodeDomUtilities.GetStringEmpty();
                                var ifArgNotNull = new CodeConditionStatement();
                                ifArgNotNull.Condition = new CodeBinaryOperatorExpression(exp, CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null));
                                newMethod.Statements.Add(ifArgNotNull);
                                ifArgNotNull.TrueStatements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(entityKey.Name), new CodePropertyReferenceExpression(exp, "EntityKey")));
                                statements[index++] = new CodeVariableReferenceExpression(entityKey.Name);
                            }
                        }
                        else
                        {
                            statements[index++] = exp;
                        }
                    }
                    else
                    {
                        statements[index++] = exp;
                    }
                }

                // Relations
                SetupRelations(proxyType, newMethod);

                // if is it a save then first parameter is the changed collection
                // FindAllPending must be called first
                bool isSave = UserData.GetSave(setType) == initialMethod;
                // A save method first gathers pending items into a new proxy set through
                // FindAllPending and returns at once when none are found, so an empty save never
                // reaches the channel.
                if (isSave)
                {
                    var changed = new CodeVariableDeclarationStatement(set.ProxyClrFullTypeName, "changed");
                    newMethod.Statements.Add(changed);
                    changed.InitExpression = new CodeObjectCreateExpression(set.ProxyClrFullTypeName);
                    newMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "FindAllPending", new CodeArgumentReferenceExpression("changed")));
                    CodeConditionStatement ifChanged = new CodeConditionStatement();
                    newMethod.Statements.Add(ifChanged);

                    ifChanged.Condition = new CodeBinaryOperatorExpression(
                        new CodePropertyReferenceExpression(
                            new CodeArgumentReferenceExpression("changed"), "Count"),
                            CodeBinaryOperatorType.LessThanOrEqual, new CodePrimitiveExpression(0));
                    ifChanged.TrueStatements.Add(new CodeMethodReturnStatement());
                    // The pending set overwrites the first argument slot; for an instance method
                    // that slot held this.
                    statements[0] = new CodeArgumentReferenceExpression("changed");
                }

                // SERVER SIDE
                CodeExpression invokeExpresssion = new CodeMethodInvokeExpression(GetChannelTypeRef(set.ItemEntity), newMethod.Name, statements);

                // A void method just makes the channel call; a save then calls Commit, which
                // therefore runs only after the channel call returns.
                if (CodeDomUtilities.IsVoidType(newMethod.ReturnType))
                {
                    newMethod.Statements.Add(invokeExpresssion);
                    if (isSave)
                        newMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Commit"));
                }
                else if (CodeDomUtilities.IsSame(newMethod.ReturnType, new CodeTypeReference(set.ProxyClrFullTypeName)))
                {
                    CodeVariableDeclarationStatement collection = CodeDomUtilities.GetUniqueVariable(newMethod, set.ProxyClrFullTypeName, "collection");
                    newMethod.Statements.Add(collection);

                    // When the method returns the set's proxy type, the result goes into a
                    // uniquely named local so relation fields can be set on it before returning.
                    if (loadBy)
                    {
                        // The load-by constructor takes four leading values followed by the call
                        // arguments, so an instance method with one parameter gives six: store
                        // name, channel cast to IChannel, page method name or null, null, this,
                        // and the parameter.
                        CodeExpression[] args = new CodeExpression[4 + statements.Length];
                        args[0] = Helpers.GetProxyStoreName(base.Project, set.ItemEntity);
                        args[1] = new CodeCastExpression(typeof(IChannel), GetChannelTypeRef(set.ItemEntity));
                        // For Silverlight-compatible code the third value names a method formed
                        // from "Page" plus the method name; otherwise it is null.
                        if (this.MustProduceSilverlightCompatibleCode)
                        {
                            args[2] = new CodePrimitiveExpression("Page" + newMethod.Name);
                        }
                        else
                        {
                            args[2] = new CodePrimitiveExpression(null);
                        }
                        args[3] = new CodePrimitiveExpression(null);
                        // The argument index variable is reused here to copy every call argument
                        // after the four leading values.
                        for (index = 0; index < statements.Length; index++)
                        {
                            args[4 + index] = statements[index];
                        }
                        
                        collection.InitExpression = new CodeObjectCreateExpression(set.ProxyClrFullTypeName, args);
                    }
                    else
                    {
                        collection.InitExpression = invokeExpresssion;
                    }

                    // copy relations values
                    foreach (CodeTypeMember mem in proxyType.Members)
                    {
                        // Each proxy member tagged with a relation becomes a field assignment on
                        // the returned collection: the matching load parameter when the relation
                        // matches the model method's relation, and null for every other relation
                        // field.
                        Relation rel = UserData.GetRelation(mem);
                        if (rel != null)
                        {
                            var assign = new CodeAssignStatement();
                            assign.Left = new CodeFieldReferenceExpression(new CodeVariableReferenceExpression(collection.Name), mem.Name);
                            bool isLoadByRelation = method != null && rel.IsEquivalent(method.Relation);
                            if (isLoadByRelation)
                            {
                                assign.Right = new CodeArgumentReferenceExpression(Helpers.GetLoadParameterName(rel));
                            }
                            else
                            {
                                assign.Right = new CodePrimitiveExpression(null);
                            }

                            newMethod.Statements.Add(assign);
                        }
                    }
                    // LoadKnownItems is called only on collections built through the load-by
                    // constructor, and only after relation fields are assigned.
                    if (loadBy)
                    {
                        newMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(collection.Name), "LoadKnownItems"));
                    }

                    // The collection is returned after relation fields have been set and, for
                    // load-by methods, after LoadKnownItems.
                    newMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(collection.Name)));
                }
                else
                {
                    // Any other return type returns the channel call's result unchanged.
                    newMethod.Statements.Add(new CodeMethodReturnStatement(invokeExpresssion));
                }

                // The produced event's result is ignored; the method is already in proxyType.
                RaiseProduction(new ServiceModelProductionEventArgs(ServiceModelProductionEventType.SetProxyTypeMemberProduced, newMethod, true));
                return newMember;
            }

            return null;
        }

        /// <summary>
        /// Emits Add, Insert and Remove overrides on the proxy set that bracket each base call with
        /// relation bookkeeping. The parent-state update runs before the base call and the relate
        /// statement after it, with the final flag false when adding and true when removing.
        /// </summary>
        protected virtual void CreateDictionaryOverrides(CodeTypeDeclaration proxyType, Set set)
        {
            // Add and Insert are emitted as protected overloaded overrides; Remove gets its own
            // public attributes below.
            System.CodeDom.MemberAttributes attributes = System.CodeDom.MemberAttributes.Family | System.CodeDom.MemberAttributes.Overloaded | System.CodeDom.MemberAttributes.Override;

            CodeMemberMethod add = new CodeMemberMethod();
            proxyType.Members.Add(add);
            add.Name = "Add";
            add.Attributes = attributes;
            // The key parameter's type is the resolved CLR type of the item entity's collection
            // key property, so the overrides line up with the base dictionary's keyed methods.
            add.Parameters.Add(new CodeParameterDeclarationExpression(ResolveType(null, set.ItemEntity.CollectionKeyProperty.ClrFullTypeName, TypeConversion.All), "key"));
            add.Parameters.Add(new CodeParameterDeclarationExpression(set.ItemEntity.ProxyClrFullTypeName, "item"));
            // Parent state is updated before base.Add, and the relate statement is added after it.
            UpdateRelationParentState(proxyType, set, add.Statements, "item", false);
            add.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), add.Name, new CodeArgumentReferenceExpression("key"), new CodeArgumentReferenceExpression("item")));
            CodeDomSet.AddRelateStatement(ParentProducer, set, add.Statements, new CodeArgumentReferenceExpression("item"), false);

            CodeMemberMethod insert = new CodeMemberMethod();
            proxyType.Members.Add(insert);
            insert.Name = "Insert";
            insert.Attributes = attributes;
            insert.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "index"));
            insert.Parameters.Add(new CodeParameterDeclarationExpression(ResolveType(null, set.ItemEntity.CollectionKeyProperty.ClrFullTypeName, TypeConversion.All), "key"));
            insert.Parameters.Add(new CodeParameterDeclarationExpression(set.ItemEntity.ProxyClrFullTypeName, "item"));
            UpdateRelationParentState(proxyType, set, insert.Statements, "item", false);
            insert.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), insert.Name, new CodeArgumentReferenceExpression("index"), new CodeArgumentReferenceExpression("key"), new CodeArgumentReferenceExpression("item")));
            CodeDomSet.AddRelateStatement(ParentProducer, set, insert.Statements, new CodeArgumentReferenceExpression("item"), false);

            CodeMemberMethod remove = new CodeMemberMethod();
            proxyType.Members.Add(remove);
            remove.Name = "Remove";
            remove.Attributes = System.CodeDom.MemberAttributes.Public | System.CodeDom.MemberAttributes.Overloaded | System.CodeDom.MemberAttributes.Override;
            remove.ReturnType = new CodeTypeReference(typeof(bool));
            remove.Parameters.Add(new CodeParameterDeclarationExpression(ResolveType(null, set.ItemEntity.CollectionKeyProperty.ClrFullTypeName, TypeConversion.All), "key"));
            var item = new CodeVariableDeclarationStatement(set.ItemEntity.ProxyClrFullTypeName, "item");
            remove.Statements.Add(item);
            // Generated Remove first looks the item up through the base indexer and casts it to
            // the item proxy type, because the relation steps need the item and not just its key.
            item.InitExpression = new CodeCastExpression(set.ItemEntity.ProxyClrFullTypeName, new CodeIndexerExpression(new CodeBaseReferenceExpression(), new CodeArgumentReferenceExpression("key")));
            CodeConditionStatement ifitem = new CodeConditionStatement();
            remove.Statements.Add(ifitem);
            // When the lookup yields null, generated code returns false before any relation state
            // is touched.
            ifitem.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(item.Name), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
            ifitem.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(false)));
            // The true flag marks removal for the parent-state update, which runs before
            // base.Remove.
            UpdateRelationParentState(proxyType, set, remove.Statements, "item", true);
            var check = new CodeVariableDeclarationStatement(typeof(bool), "ret");
            // The base result is kept in "ret" so the relate statement with its removal flag can
            // run before the value is returned.
            check.InitExpression = new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), remove.Name, new CodeArgumentReferenceExpression("key"));
            remove.Statements.Add(check);
            CodeDomSet.AddRelateStatement(ParentProducer, set, remove.Statements, new CodeArgumentReferenceExpression("item"), true);
            remove.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(check.Name)));
        }
    }
}
