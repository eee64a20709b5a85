/*
 * Builds CodeDOM members for a generated set type from the `_set` model, appending each one to
 * `_codeType.Members` and raising production events through `_codeDomProducer`. To-many relations
 * of the item entity become properties, and if there are any, a public constructor takes one
 * argument per property. `CreateSetMethods` adds the collection members in a fixed sequence,
 * choosing list or collection properties by `_set.IsList`. The static
 * `CreateOnCollectionChangedMethod` returns a switch property, its backing field and a protected
 * `OnCollectionChanged` method. `CreateSaveAllMethod` and `CreateAddByEntityKey` emit save and
 * load-then-add logic that calls `Save`, `Remove`, `Contains` and `Add` on the generated type.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalreTo.Model;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Code;
using GalreTo.Model.Rules;

namespace GalreTo.Producers.CodeDom
{
    public sealed partial class CodeDomSet
    {
        /// <summary>
        /// Only relations whose origin is ParentToChild or ChildToParent are considered, and among
        /// them only ToManyExternal and ToManyInternal produce a property. Every other origin or
        /// type is passed over without any output.
        /// </summary>
        private void CreateRelationsProperties()
        {
            // Keeps the created property definitions in relation order so the constructor built
            // after the loop can add its parameters in that same order.
            var list = new List<PropertyDefinition>();

            foreach (var relation in _set.ItemEntity.Relations)
            {
                if (relation.RelationOrigin == RelationOrigin.ParentToChild || relation.RelationOrigin == RelationOrigin.ChildToParent)
                {
                    switch (relation.RelationType)
                    {
                        case RelationType.ToManyExternal:

                            // A ToManyExternal relation with an unspecified related property is
                            // skipped entirely, so it gets neither a property nor a constructor
                            // parameter.
                            if (relation.RelatedProperty.IsUnspecified)
                            {
                                continue;
                            }

                            // The property name comes from `GetRelationPropertyName` and its type
                            // from the related entity. The same name is used again below, in camel
                            // form, as the constructor parameter name.
                            PropertyDefinition pd = Helpers.AddProperty(_codeDomProducer, _codeType, null, Helpers.GetRelationPropertyName(relation), Helpers.GetType(_codeDomProducer, relation.RelatedEntity), null, null, false, false, false, false, false, false, true, false, false, false, false, null);
                            // Only when the item entity is not persistent is the backing field
                            // given an explicit null initializer.
                            if (!_set.ItemEntity.IsPersistent)
                            {
                                pd.PrivateField.InitExpression = CodeDomUtilities.CreateCodePrimitiveExpression(null);
                            }
                            pd.Relation = relation;
                            list.Add(pd);
                            UserData.SetRelation(pd.PrivateField, relation);

                            // The production event is raised only after the relation is attached
                            // to both the definition and its private field, so listeners see the
                            // finished definition.
                            _codeDomProducer.RaiseCodeDomProduction(_codeDomProducer, new CodeDomProductionEventArgs(CodeDomProductionEventType.CreatePropertyDefinition, pd, false));
                            break;

                        // Follows the same steps as the external case, but without the
                        // related-property check, so every internal to-many relation with a
                        // matching origin yields a property.
                        case RelationType.ToManyInternal:

                            PropertyDefinition pdi = Helpers.AddProperty(_codeDomProducer, _codeType, null, Helpers.GetRelationPropertyName(relation), Helpers.GetType(_codeDomProducer, relation.RelatedEntity), null, null, false, false, false, false, false, false, true, false, false, false, false, null);
                            if (!_set.ItemEntity.IsPersistent)
                            {
                                pdi.PrivateField.InitExpression = CodeDomUtilities.CreateCodePrimitiveExpression(null);
                            }
                            pdi.Relation = relation;
                            list.Add(pdi);
                            UserData.SetRelation(pdi.PrivateField, relation);

                            _codeDomProducer.RaiseCodeDomProduction(_codeDomProducer, new CodeDomProductionEventArgs(CodeDomProductionEventType.CreatePropertyDefinition, pdi, false));
                            break;
                    }
                }
            }

            // No constructor is added here when no relation property was created.
            if (list.Count > 0)
            {
                // we add a constructor, which will put a value initializer

                CodeConstructor cd = new CodeConstructor();
                // The standard statements are added before any parameter assignments, so they come
                // first in the constructor body.
                AddStandardConstructorStatements(cd);
                cd.Attributes = MemberAttributes.Public;

                _codeType.Members.Add(cd);

                foreach (PropertyDefinition pd in list)
                {
                    // Each parameter has the same type as the backing field it will fill.
                    CodeParameterDeclarationExpression codeParameter = new CodeParameterDeclarationExpression(pd.PrivateField.Type, Helpers.GetRelationPropertyName(pd.Relation).Camel());
                    cd.Parameters.Add(codeParameter);
                    cd.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), pd.PrivateField.Name), new CodeArgumentReferenceExpression(codeParameter.Name)));

                    // The constructor now assigns this field, so any field initializer set earlier
                    // is dropped.
                    pd.PrivateField.InitExpression = null;
                }
            }
        }

        /// <summary>
        /// Members appear in the generated type in the order these calls add them. Only the final
        /// step depends on `_set.IsList`.
        /// </summary>
        private void CreateSetMethods()
        {
            CreateAddMethods();
            CreateAddByEntityKey();
            CreateSortMethods();
            CreateCopyToMethod();
            CreateContainsMethods();
            CreateIndexOfMethods();
            CreateInsertMethods();
            CreateClearMethod();
            CreateRemoveMethods(); // 'item' based Remove
            CreateRemoveAtMethods(); // index based RemoveAt
            CreateGetEnumeratorMethod();
            CreateIndexerProperties();
            CreateCollectionKeyProperty();
            CreateSaveAllMethod();

            if (_set.IsList)
            {
                CreateListProperties();
            }
            else
            {
                CreateCollectionProperties();
            }
        }

        /// <summary>
        /// Delegates to the shared entity builder, passing null as its second argument, and adds
        /// every returned member to the type.
        /// </summary>
        private void CreateOnPropertyChangedMembers(CodeMemberEvent evt)
        {
            _codeType.Members.AddRange(CodeDomEntity.CreateOnPropertyChangedMembers(_codeDomProducer, null, evt));
        }

        private void CreateOnCollectionChangedMethod(CodeMemberEvent evt, string collectionChangedPrivateMemberName)
        {
            _codeType.Members.AddRange(CreateOnCollectionChangedMethod(_codeDomProducer, _set, evt, collectionChangedPrivateMemberName));
        }

        /// <summary>
        /// Returns three members: a public Boolean `RaiseCollectionChangedEvents` property, its
        /// backing field initialized to true, and a protected
        /// `OnCollectionChanged(CollectionChangeEventArgs e)` method. A null producer, set or event
        /// throws `ArgumentNullException`, while a null private member name only omits the notifier
        /// call.
        /// </summary>
        public static CodeTypeMember[] CreateOnCollectionChangedMethod(CodeDomProducer codeDomProducer, Set set, CodeMemberEvent evt, string collectionChangedPrivateMemberName)
        {
            if (codeDomProducer == null)
            {
                throw new ArgumentNullException("codeDomProducer");
            }
            if (set == null)
            {
                throw new ArgumentNullException("set");
            }
            if (evt == null)
            {
                throw new ArgumentNullException("evt");
            }

            List<CodeTypeMember> cms = new List<CodeTypeMember>();
            CodeMemberProperty cmp = new CodeMemberProperty();
            cms.Add(cmp);
            cmp.Name = "RaiseCollectionChangedEvents";
            cmp.Attributes = MemberAttributes.Public;
            cmp.Type = new CodeTypeReference(typeof(Boolean));
            cmp.HasSet = true;

            CodeMemberField cmf = new CodeMemberField();
            cms.Add(cmf);
            cmf.InitExpression = new CodePrimitiveExpression(true);
            // The field name is derived from the property name with `PrivateMemberCamel`, and the
            // getter and setter read and write that field directly.
            cmf.Name = cmp.Name.PrivateMemberCamel();
            cmf.Type = cmp.Type;

            cmp.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), cmf.Name)));
            cmp.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), cmf.Name), new CodePropertySetValueReferenceExpression()));

            CodeMemberMethod onCollectionChangedmm = new CodeMemberMethod();
            cms.Add(onCollectionChangedmm);
            onCollectionChangedmm.Name = "OnCollectionChanged";
            // Family makes the generated method protected.
            onCollectionChangedmm.Attributes = MemberAttributes.Family;
            onCollectionChangedmm.Parameters.Add(new CodeParameterDeclarationExpression(typeof(CollectionChangeEventArgs), "e"));

            CodeConditionStatement isAuthorizedIf = new CodeConditionStatement();
            onCollectionChangedmm.Statements.Add(isAuthorizedIf);
            // When the switch property is false, the generated method returns before running
            // rules, raising the event, notifying or raising property changes. Because the field
            // starts at true, notifications are on by default.
            isAuthorizedIf.Condition = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), cmp.Name), CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(false));
            isAuthorizedIf.TrueStatements.Add(new CodeMethodReturnStatement());

            // Entity OnCollectionChanged rules are emitted only when the producer allows external
            // code, and a rule whose element is disabled is skipped. Each remaining rule becomes a
            // statement that invokes the rule instance with `e`, is marked not cloneable and is
            // tagged with its rule.
            if (codeDomProducer.MustAllowExternalCode)
            {
                foreach (Rule entityEventRule in set.ItemEntity.Rules.GetEntityEvents(EntityEventType.OnCollectionChanged))
                {
                    if (!codeDomProducer.IsEnabled(entityEventRule.Element))
                    {
                        continue;
                    }

                    var rule = new CodeExpressionStatement(CodeDomEntity.GetInstanceRuleInvokeExpression(entityEventRule.Instance, set, new CodeArgumentReferenceExpression("e")));
                    UserData.SetCloneableMode(rule, UserData.ClonableMode.NotCloneable);
                    UserData.SetRule(rule, entityEventRule);
                    onCollectionChangedmm.Statements.Add(rule);
                }
            }

            // The event is raised only when it has subscribers, with `this` as the sender and `e`
            // as the arguments.
            CodeConditionStatement nullIf = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeEventReferenceExpression(new CodeThisReferenceExpression(), evt.Name), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null)));
            onCollectionChangedmm.Statements.Add(nullIf);
            nullIf.TrueStatements.Add(new CodeDelegateInvokeExpression(new CodeEventReferenceExpression(new CodeThisReferenceExpression(), evt.Name), new CodeThisReferenceExpression(), new CodeArgumentReferenceExpression("e")));

            if (collectionChangedPrivateMemberName != null)
            {
                // Runs after the event itself and passes the named private field of the generated
                // type to the notifier.
                onCollectionChangedmm.Statements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression("GalreTo.Runtime.ServiceModel.CollectionChangeNotifier"), "Notify", new CodeThisReferenceExpression(), new CodeArgumentReferenceExpression("e"), new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), collectionChangedPrivateMemberName)));
            }

            // Each change also reports "Count" and "Item[]" through `this.OnPropertyChanged`, so
            // the generated type needs that method for the output to compile.
            onCollectionChangedmm.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "OnPropertyChanged", new CodeObjectCreateExpression(typeof(PropertyChangedEventArgs), new CodePrimitiveExpression("Count"))));
            onCollectionChangedmm.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "OnPropertyChanged", new CodeObjectCreateExpression(typeof(PropertyChangedEventArgs), new CodePrimitiveExpression("Item[]"))));

            return cms.ToArray();
        }

        /// <summary>
        /// SaveAll is emitted only when the item entity defines an enabled SaveAll well-known
        /// method and a Save well-known method can also be resolved. Otherwise nothing is added to
        /// the type.
        /// </summary>
        private void CreateSaveAllMethod()
        {
            Method saveAllMethod = _set.ItemEntity.GetWellKnownMethod("SaveAll");
            if (saveAllMethod == null || !_codeDomProducer.IsEnabled(saveAllMethod))
            {
                return;
            }
            // check that save method exist
            if (CodeDomEntity.GetWellKnownMethod(_codeDomProducer, _set.ItemEntity, "Save") == null)
            {
                return;
            }

            CodeMemberMethod method = new CodeMemberMethod();
            _codeType.Members.Add(method);

            // The principal permissions come from the SaveAll method's own rules, not from Save.
            CodeDomEntity.AddPrincipalPermissions(_codeDomProducer, saveAllMethod.Rules.GetPrincipalPermissions(), method, Enable);

            UserData.SetMethod(method, saveAllMethod);
            // Records the generated method on both the method and the type's user data, so the
            // type can later be tied back to this save member.
            UserData.SetSave(_codeType, method);

            method.Name = "SaveAll";

            // Access uses the well-known method's declared attributes when it has them, and is
            // public otherwise.
            MemberAttributes? attributes = CodeDomEntity.GetWellKnownMethodMemberAttributes(_set.ItemEntity, "SaveAll");
            if (attributes.HasValue)
            {
                method.Attributes = attributes.Value;
            }
            else
            {
                method.Attributes = MemberAttributes.Public;
            }

            // Non-list sets are saved in two passes. The first enumerates the set, calls Save on
            // each item and collects items whose EntityState is Deleted into removeList. The
            // second enumerates removeList and calls Remove on each, so the set is never changed
            // while its own enumerator is in use.
            if (!_set.IsList)
            {
                CodeVariableDeclarationStatement removeList = CodeDomUtilities.GetUniqueVariable(method, CodeDomUtilities.GetGenericType(typeof(List<>), _set.ItemEntity.ClrFullTypeName), "removeList");
                removeList.InitExpression = new CodeObjectCreateExpression(CodeDomUtilities.GetGenericType(typeof(List<>), _set.ItemEntity.ClrFullTypeName));
                method.Statements.Add(removeList);

                CodeVariableDeclarationStatement enumerator = CodeDomUtilities.GetUniqueVariable(method, CodeDomUtilities.GetGenericType(typeof(IEnumerator<>), _set.ItemEntity.ClrFullTypeName), "enumerator");
                method.Statements.Add(enumerator);
                enumerator.InitExpression = new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "GetEnumerator");

                // `b` holds the result of `MoveNext`. Each loop is emitted as `for (b =
                // enumerator.MoveNext(); b; b = enumerator.MoveNext())`, reusing the init
                // statement object as the increment.
                CodeVariableDeclarationStatement b = CodeDomUtilities.GetUniqueVariable(method, typeof(bool), "b", null);
                method.Statements.Add(b);

                // The same `enumerator.Current` expression is used in both loops. After the
                // reassignment below, it reads removeList's elements instead of the set's.
                CodePropertyReferenceExpression current = new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(enumerator.Name), "Current");

                CodeIterationStatement initialIterationStatement = new CodeIterationStatement();
                method.Statements.Add(initialIterationStatement);
                initialIterationStatement.InitStatement = new CodeAssignStatement(new CodeVariableReferenceExpression(b.Name), new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(enumerator.Name), "MoveNext"));
                initialIterationStatement.TestExpression = new CodeVariableReferenceExpression(b.Name);
                initialIterationStatement.IncrementStatement = initialIterationStatement.InitStatement;
                initialIterationStatement.Statements.Add(new CodeMethodInvokeExpression(current, "Save"));

                CodeConditionStatement ifDeletedThenAddToRemoveList = new CodeConditionStatement();
                ifDeletedThenAddToRemoveList.Condition = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(current, "EntityState"), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), "Deleted"));
                ifDeletedThenAddToRemoveList.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(removeList.Name), "Add", current));
                initialIterationStatement.Statements.Add(ifDeletedThenAddToRemoveList);

                // reset the enumerator
                method.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(enumerator.Name), new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(removeList.Name), "GetEnumerator")));

                // iterate to remove
                CodeIterationStatement removeIterationStatement = new CodeIterationStatement();
                method.Statements.Add(removeIterationStatement);
                removeIterationStatement.InitStatement = new CodeAssignStatement(new CodeVariableReferenceExpression(b.Name), new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(enumerator.Name), "MoveNext"));
                removeIterationStatement.TestExpression = new CodeVariableReferenceExpression(b.Name);
                removeIterationStatement.IncrementStatement = removeIterationStatement.InitStatement;
                removeIterationStatement.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Remove", current));

                // Returns here so that the index-based list body below is not also emitted.
                return;
            }

            // List sets walk indexes from Count - 1 down to 0, so removing the current item never
            // shifts an unvisited lower index. For example, with a Count of 3 the loop visits 2, 1
            // and 0, and removing the item at 1 leaves the item at 0 still at index 0.
            CodeVariableDeclarationStatement index = CodeDomUtilities.GetUniqueVariable(method, typeof(int), "index");
            method.Statements.Add(index);

            CodeVariableReferenceExpression iindex = new CodeVariableReferenceExpression(index.Name);

            CodeIterationStatement codeIterationStatement = new CodeIterationStatement();
            codeIterationStatement.InitStatement = new CodeAssignStatement(iindex, new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Count"), CodeBinaryOperatorType.Subtract, new CodePrimitiveExpression(1)));
            codeIterationStatement.IncrementStatement = new CodeAssignStatement(iindex, new CodeBinaryOperatorExpression(iindex, CodeBinaryOperatorType.Subtract, new CodePrimitiveExpression(1)));
            codeIterationStatement.TestExpression = new CodeBinaryOperatorExpression(iindex, CodeBinaryOperatorType.GreaterThanOrEqual, new CodePrimitiveExpression(0));

            // The loop variable takes the entity's parameter name and is initialized from
            // `this[index]`.
            CodeVariableDeclarationStatement item = CodeDomUtilities.GetUniqueVariable(method, new CodeTypeReference(_set.ItemEntity.ClrFullTypeName), _set.ItemEntity.ParameterName, new CodeIndexerExpression(new CodeThisReferenceExpression(), iindex));
            codeIterationStatement.Statements.Add(item);

            CodeVariableReferenceExpression iitem = new CodeVariableReferenceExpression(item.Name);

            codeIterationStatement.Statements.Add(new CodeMethodInvokeExpression(iitem, "Save"));

            CodeConditionStatement ifDeletedThenRemove = new CodeConditionStatement();
            // The Deleted check runs after Save, so an item whose save leaves it Deleted is
            // removed in the same pass.
            ifDeletedThenRemove.Condition = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(iitem, "EntityState"), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), "Deleted"));
            ifDeletedThenRemove.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Remove", iitem));

            codeIterationStatement.Statements.Add(ifDeletedThenRemove);

            method.Statements.Add(codeIterationStatement);
        }

        /// <summary>
        /// Emits a public `AddByEntityKey(string key)` that returns the item type. If the entity
        /// has no LoadByKeyMethod, the body is only `return null`, and `key` is ignored.
        /// </summary>
        private void CreateAddByEntityKey()
        {
            CodeMemberMethod method = new CodeMemberMethod();
            _codeType.Members.Add(method);
            method.Name = "AddByEntityKey";
            method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "key"));
            method.ReturnType = new CodeTypeReference(_set.ItemEntity.ClrFullTypeName);
            method.Attributes = MemberAttributes.Public;

            Method lbk = _set.ItemEntity.LoadByKeyMethod;
            if (lbk == null)
            {
                method.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(null)));
                return;
            }

            // Loads through the item type's static `LoadByEntityKey`, not through an instance of
            // the set.
            CodeVariableDeclarationStatement value = new CodeVariableDeclarationStatement(_set.ItemEntity.ClrFullTypeName, _set.ItemEntity.ParameterName, new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(_set.ItemEntity.ClrFullTypeName), "LoadByEntityKey", new CodeArgumentReferenceExpression("key")));
            method.Statements.Add(value);

            CodeConditionStatement ifNonNull = new CodeConditionStatement();
            // The item is added only if it is non-null and not already in the set, so repeated
            // calls with the same key never add a duplicate. With C# output this becomes `&&`, so
            // `Contains` is never called with null.
            ifNonNull.Condition = new CodeBinaryOperatorExpression(new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(value.Name), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null)), CodeBinaryOperatorType.BooleanAnd, new CodeBinaryOperatorExpression(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Contains", new CodeVariableReferenceExpression(value.Name)), CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(false)));
            ifNonNull.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Add", new CodeVariableReferenceExpression(value.Name)));
            method.Statements.Add(ifNonNull);

            // The loaded value is returned in every case: null when nothing loaded, and the loaded
            // instance even when it was already in the set and no add took place.
            method.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(value.Name)));
        }
    }
}
