/*
 * Builds, through CodeDom, the list and collection members of a generated set class: RemoveAt,
 * Insert, IndexOf, Contains and the Count, IsReadOnly, IsSynchronized, SyncRoot and IsFixedSize
 * properties. Most public members forward to a protected method named with the producer's
 * BaseMethodPrefix, which does the work against _baseList, the ordered store, and _baseTable, the
 * key table of collection sets. Insert and RemoveAt keep both stores, the entity relations and the
 * parent state in step and raise a collection-changed event. When the set is a list, the
 * generators for Insert, IndexOf and Contains add explicit non-generic IList overloads, and
 * RemoveAt gets one only for Visual Basic. Every member is appended to the shared _codeType as
 * soon as it is created and filled in afterwards.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Provider;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Producers;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using Trans = System.Transactions;
using System.Data;
using GalreTo.Model.UI;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Encapsulates a <see cref="System.CodeDom.CodeTypeDeclaration"/> based on a <see cref="CodeFluent.Model.Set"/>.
    /// </summary>
    public sealed partial class CodeDomSet
    {
        #region IsBindingList

        /// <summary>
        /// Decides whether the generated set behaves as a binding list. A null set or a compound
        /// item entity gives false. Otherwise the project's "defaultBindingList" attribute is the
        /// default, which is true when the attribute is absent. A project-derived entity takes its
        /// base entity's answer instead, and an entity whose collection key property is itself an
        /// entity gets false. The entity's own "bindingList" attribute overrides all of these.
        /// Example: project default true, key property is an entity, no entity attribute gives
        /// false; the same entity with bindingList="true" gives true.
        /// </summary>
        public static bool IsBindingList(Set set)
        {
            if (set == null)
                return false;
            if (set.ItemEntity.SetType == SetType.Compound)
                return false;

            bool isBindingList = XmlUtilities.GetAttribute<bool>(set.Project.Element, "defaultBindingList", "http://www.sytara.com/codefluent/producers.model/2005/1", true, null);
            // The recursion runs on the base entity's set, so the project default read above is
            // discarded and the whole rule is applied again one level up the inheritance chain.
            if (set.ItemEntity.IsProjectDerived)
                isBindingList = IsBindingList(set.ItemEntity.BaseEntity.Set);
            else if (set.ItemEntity.CollectionKeyProperty != null && set.ItemEntity.CollectionKeyProperty.IsEntity)
                isBindingList = false;
            // The computed value is only the fallback here, so an explicit attribute on the entity
            // always wins.
            return XmlUtilities.GetAttribute<bool>(set.ItemEntity.Element, "bindingList", "http://www.sytara.com/codefluent/producers.model/2005/1", isBindingList, null);
        }

        #endregion

        #region SmartIndexer

        /// <summary>
        /// With MustThrowKeyNotFoundException set, emits a plain indexer on targetObject, which
        /// lets a missing key surface as the indexer's exception. Otherwise emits a TryGetValue
        /// call on the generated instance itself, passing the same indices.
        /// </summary>
        private CodeExpression GetSmartIndexer(CodeExpression targetObject, params CodeExpression[] indices)
        {
            return _codeDomProducer.MustThrowKeyNotFoundException ? new CodeIndexerExpression(targetObject, indices) : new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "TryGetValue", indices);
        }

        #endregion

        #region CreateRemoveAtMethods

        /// <summary>
        /// Emits RemoveAt only for list sets. In the generated body: for binding lists, a deleting
        /// notification is raised first, then the item at index is read into a local. For
        /// collection sets, a non-null item is unhooked and removed from the key table and its
        /// relations. Then the parent state is updated, the item is removed from the list, and a
        /// Remove event is raised with the item and the index.
        /// </summary>
        private void CreateRemoveAtMethods()
        {
            if (!_set.IsList)
                return;

            // RemoveAt
            var removeAt = new CodeMemberMethod();
            _codeType.Members.Add(removeAt);
            removeAt.Name = "RemoveAt";
            removeAt.Attributes = MemberAttributes.Public;
            removeAt.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "index"));
            // Marks the method as the implementation of IList<T>.RemoveAt for the item entity's
            // CLR type.
            removeAt.ImplementationTypes.Add(CodeDomUtilities.GetGenericType(typeof(IList<>), _set.ItemEntity.ClrFullTypeName));

            // Implement Remove
            if (IsBindingList(_set))
            {
                // OnListChanged(new ListChangedEventArgs(ListChangedTypeDeleting, index));
                removeAt.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "OnListChanged", new CodeObjectCreateExpression(typeof(ListChangedEventArgs), new CodeCastExpression(typeof(ListChangedType), new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(CodeDomUtilities.GetGenericType(typeof(SortableBindingList<>), _set.ItemEntity.ClrFullTypeName)), "ListChangedTypeDeleting")), new CodeArgumentReferenceExpression("index"))));
            }


            // The item must be captured before the list removal further down; after that the same
            // index would point at the next element. GetUniqueVariable picks a local name that
            // does not clash with the method's other names.
            CodeVariableDeclarationStatement variable = CodeDomUtilities.GetUniqueVariable(removeAt, _set.ItemEntity.ClrFullTypeName, _set.ItemEntity.ParameterName, new CodeIndexerExpression(_baseList, new CodeArgumentReferenceExpression("index")));
            removeAt.Statements.Add(variable);

            // remove from key table
            if (_set.IsCollection)
            {
                var ifStatement = new CodeConditionStatement();
                // Guards the key-table work, because the list may hold a null entry with no key to
                // look up.
                ifStatement.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(variable.Name), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null));

                // Detaches this set's KeyChanged handler, so a removed item no longer notifies a
                // set that no longer holds it.
                ifStatement.TrueStatements.Add(new CodeRemoveEventStatement(new CodeArgumentReferenceExpression(variable.Name), "KeyChanged", new CodeDelegateCreateExpression(GetKeyChangedEventHandlerType(), new CodeThisReferenceExpression(), "OnItemKeyChanged")));
                // Removes by the item's collection key, so the table entry goes even though the
                // table is not indexed by position.
                ifStatement.TrueStatements.Add(new CodeMethodInvokeExpression(_baseTable, "Remove", GetCollectionKeyPropertyExpression(variable.Name)));

                // CodeDom renders the object graph later, so the relation statements appended to
                // TrueStatements below still end up inside this generated if.
                removeAt.Statements.Add(ifStatement);

                // remove from relations
                AddRelateStatement(_codeDomProducer, _set, ifStatement.TrueStatements, new CodeVariableReferenceExpression(variable.Name), true);
            }

            // set the parentState
            UpdateRelationParentState(removeAt.Statements, _set.ItemEntity.ParameterName, true);

            // remove from the collection
            removeAt.Statements.Add(new CodeMethodInvokeExpression(_baseList, removeAt.Name, new CodeArgumentReferenceExpression("index")));

            // raise event
            AddCollectionChangedEvent(removeAt.Statements, CollectionChangeAction.Remove, new CodeArgumentReferenceExpression(variable.Name), new CodeArgumentReferenceExpression("index"));

            // For Visual Basic, an extra explicit IList.RemoveAt is emitted that forwards to the
            // public RemoveAt, so the non-generic interface path runs the same steps.
            if (_codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
            {

                var implementation = new CodeMemberMethod();
                if (_codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
                {
                    // EditorBrowsableState.Never hides the explicit member from IntelliSense, so
                    // callers see only the typed RemoveAt.
                    CodeDomUtilities.AddBrowsableAttribute(implementation, false, EditorBrowsableState.Never);
                }
                _codeType.Members.Add(implementation);
                implementation.Name = removeAt.Name;
                // Setting PrivateImplementationType makes this an explicit implementation of the
                // non-generic IList member rather than a second public overload.
                implementation.PrivateImplementationType = new CodeTypeReference(typeof(System.Collections.IList));
                implementation.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "index"));

                // call Collection<>.RemoveAt(index);
                implementation.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), removeAt.Name, new CodeArgumentReferenceExpression("index")));
            }
        }

        #endregion


        #region CreateInsertMethods

        /// <summary>
        /// Emits the public Insert(index, item), which only forwards to the protected base-prefixed
        /// Insert, and that protected method, which holds the logic. The guard tests the item
        /// entity's own set, while the steps below test _set. The protected body rejects null, adds
        /// to the key table for collections, inserts into the list, relates the item, updates the
        /// parent state and raises an Add event.
        /// </summary>
        private void CreateInsertMethods()
        {
            if (!_set.ItemEntity.Set.IsList)
                return;

            // Insert
            var insert = new CodeMemberMethod();
            _codeType.Members.Add(insert);
            insert.Name = "Insert";
            insert.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            insert.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "index"));
            insert.Parameters.Add(new CodeParameterDeclarationExpression(_set.ItemEntity.ClrFullTypeName, _set.ItemEntity.ParameterName));
            // Forwarding through a Family method lets derived generated classes call or extend the
            // insertion logic, while the public member stays Final.
            insert.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), _codeDomProducer.BaseMethodPrefix + insert.Name, new CodeArgumentReferenceExpression("index"), new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName)));
            insert.ImplementationTypes.Add(CodeDomUtilities.GetGenericType(typeof(IList<>), _set.ItemEntity.ClrFullTypeName));

            var insertBase = new CodeMemberMethod();
            _codeType.Members.Add(insertBase);
            insertBase.Name = _codeDomProducer.BaseMethodPrefix + insert.Name;
            insertBase.Attributes = MemberAttributes.Family;
            // The same parameter declaration object is shared with the public Insert, so both
            // methods render the same int index parameter.
            insertBase.Parameters.Add(insert.Parameters[0]);
            insertBase.Parameters.Add(new CodeParameterDeclarationExpression(_set.ItemEntity.ClrFullTypeName, _set.ItemEntity.ParameterName));
            // Records in the generated member that it throws ArgumentNullException, matching the
            // null check emitted on the next line.
            CodeDomUtilities.AddThrowsExceptionToCollection(insertBase, new CodeTypeReference(typeof(ArgumentNullException)));
            insertBase.Statements.Add(CodeDomUtilities.CreateParameterThrowIfNull(_set.ItemEntity.ParameterName));

            if (_set.IsCollection)
            {
                // CreateAddTryCatch receives the item's EntityKey and its collection key
                // expression; only the table Add is placed in its try block, and the later steps
                // follow the try statement.
                CodeTryCatchFinallyStatement addTryCatch = CreateAddTryCatch(new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName), "EntityKey"), GetCollectionKeyPropertyExpression(_set.ItemEntity.ParameterName));
                insertBase.Statements.Add(addTryCatch);
                // In the generated body, the table Add runs before the list insert, so the key
                // table is updated first.
                addTryCatch.TryStatements.Add(new CodeMethodInvokeExpression(_baseTable, "Add", GetCollectionKeyPropertyExpression(_set.ItemEntity.ParameterName), new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName)));
            }

            // Only list sets keep an ordered store; a keyed collection that is not a list relies
            // on the table alone.
            if (_set.IsList)
                insertBase.Statements.Add(new CodeMethodInvokeExpression(_baseList, insert.Name, new CodeArgumentReferenceExpression("index"), new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName)));

            // add relations
            AddRelateStatement(_codeDomProducer, _set, insertBase.Statements, new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName), false);

            // set the parentState
            UpdateRelationParentState(insertBase.Statements, _set.ItemEntity.ParameterName, false);

            // raise event
            AddCollectionChangedEvent(insertBase.Statements, CollectionChangeAction.Add, new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName), new CodeArgumentReferenceExpression("index"));

            // For lists, emits the non-generic IList.Insert(int, object), which converts value to
            // the item type and calls the typed Insert.
            if (_set.IsList)
            {
                var implementation = new CodeMemberMethod();
                _codeType.Members.Add(implementation);
                implementation.Name = insert.Name;

                if (_codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
                {
                    CodeDomUtilities.AddBrowsableAttribute(implementation, false, EditorBrowsableState.Never);
                }

                implementation.PrivateImplementationType = new CodeTypeReference(typeof(System.Collections.IList));
                // Reuses the index parameter object from the public Insert, as the protected
                // method does.
                implementation.Parameters.Add(insert.Parameters[0]);
                implementation.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object), "value"));

                CodeVariableDeclarationStatement variable = CodeDomUtilities.GetUniqueVariable(implementation, _set.ItemEntity.ClrFullTypeName, _set.ItemEntity.ParameterName);
                implementation.Statements.Add(variable);
                // Builds the conversion of the object value into the typed local; the helper's
                // result is added as a statement here.
                implementation.Statements.Add(Helpers.CreateVariableAsStatement(_codeDomProducer, implementation, implementation.Parameters, variable.Name, "value", _set.ItemEntity.ClrFullTypeName, 3));

                // call Add(index, ItemType(value))
                implementation.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), insert.Name, new CodeArgumentReferenceExpression("index"), new CodeVariableReferenceExpression(variable.Name)));
            }
        }

        #endregion

        #region CreateIndexOfMethods

        /// <summary>
        /// Emits IndexOf for lists. The public method stores the result of the base-prefixed
        /// IndexOf in a local named after "localIndexOf" and returns it. The protected method
        /// returns -1 for a null item and otherwise returns the list's own IndexOf.
        /// </summary>
        private void CreateIndexOfMethods()
        {
            if (!_set.ItemEntity.Set.IsList)
                return;

            // IndexOf
            var indexOf = new CodeMemberMethod();
            _codeType.Members.Add(indexOf);
            indexOf.Name = "IndexOf";
            indexOf.ReturnType = new CodeTypeReference(typeof(int));
            indexOf.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            indexOf.Parameters.Add(new CodeParameterDeclarationExpression(_set.ItemEntity.ClrFullTypeName, _set.ItemEntity.ParameterName));
            indexOf.ImplementationTypes.Add(CodeDomUtilities.GetGenericType(typeof(IList<>), _set.ItemEntity.ClrFullTypeName));

            // GetUniqueVariable starts from "localIndexOf" and picks a name that does not clash
            // with the parameter name in this method.
            var variable = CodeDomUtilities.GetUniqueVariable(indexOf, indexOf.ReturnType, "localIndexOf", new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), _codeDomProducer.BaseMethodPrefix + indexOf.Name, new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName)));
            indexOf.Statements.Add(variable);

            indexOf.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(variable.Name)));

            // IndexOfBase
            var indexOfBase = new CodeMemberMethod();
            _codeType.Members.Add(indexOfBase);
            indexOfBase.ReturnType = indexOf.ReturnType;
            indexOfBase.Name = _codeDomProducer.BaseMethodPrefix + indexOf.Name;
            indexOfBase.Attributes = MemberAttributes.Family;
            indexOfBase.Parameters.Add(new CodeParameterDeclarationExpression(_set.ItemEntity.ClrFullTypeName, _set.ItemEntity.ParameterName));
            CodeDomUtilities.AddThrowsExceptionToCollection(indexOfBase, new CodeTypeReference(typeof(ArgumentNullException)));

            var ifNullStatement = new CodeConditionStatement();
            indexOfBase.Statements.Add(ifNullStatement);
            ifNullStatement.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
            // Returning -1 for null follows the IList convention for "not found" and keeps the
            // null off the list lookup.
            ifNullStatement.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(-1)));

            // The lookup goes to _baseList, so the position reported is the item's position in the
            // ordered store.
            var implementVariable = CodeDomUtilities.GetUniqueVariable(indexOfBase, indexOfBase.ReturnType, "localIndexOf", new CodeMethodInvokeExpression(_baseList, indexOf.Name, new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName)));
            indexOfBase.Statements.Add(implementVariable);


            indexOfBase.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(implementVariable.Name)));

            // Adds IList.IndexOf(object), which converts value to the item type and returns the
            // typed IndexOf result.
            if (_set.IsList)
            {

                var implementation = new CodeMemberMethod();
                _codeType.Members.Add(implementation);
                implementation.Name = indexOf.Name;
                implementation.ReturnType = indexOf.ReturnType;
                if (_codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
                {
                    CodeDomUtilities.AddBrowsableAttribute(implementation, false, EditorBrowsableState.Never);
                }
                implementation.PrivateImplementationType = new CodeTypeReference(typeof(System.Collections.IList));
                implementation.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object), "value"));
                CodeVariableDeclarationStatement variable2 = CodeDomUtilities.GetUniqueVariable(implementation, _set.ItemEntity.ClrFullTypeName, _set.ItemEntity.ParameterName);
                implementation.Statements.Add(variable2);
                implementation.Statements.Add(Helpers.CreateVariableAsStatement(_codeDomProducer, implementation, implementation.Parameters, variable2.Name, "value", _set.ItemEntity.ClrFullTypeName, 3));

                // call IndexOf(ItemType(value)) as Integer
                implementation.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), indexOf.Name, new CodeVariableReferenceExpression(variable2.Name))));
            }
        }

        #endregion


        #region CreateContainsMethods

        /// <summary>
        /// Emits Contains with no list guard, so every set gets it. The public method returns the
        /// protected base-prefixed Contains. That method returns false for a null item. Otherwise
        /// collections ask the key table whether the item's key exists, and other sets ask the
        /// list. Example: in a keyed collection holding an item with key 5, a different instance
        /// whose key is also 5 gives true, because only the key is compared.
        /// </summary>
        private void CreateContainsMethods()
        {
            // Contains
            var contains = new CodeMemberMethod();
            _codeType.Members.Add(contains);
            contains.Name = "Contains";
            contains.ReturnType = new CodeTypeReference(typeof(bool));
            contains.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            contains.Parameters.Add(new CodeParameterDeclarationExpression(_set.ItemEntity.ClrFullTypeName, _set.ItemEntity.ParameterName));
            // Marks this as the ICollection<T>.Contains implementation for the item type.
            contains.ImplementationTypes.Add(CodeDomUtilities.GetGenericType(typeof(ICollection<>), _set.ItemEntity.ClrFullTypeName));

            var variable = CodeDomUtilities.GetUniqueVariable(contains, contains.ReturnType, "localContains", new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), _codeDomProducer.BaseMethodPrefix + contains.Name, new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName)));
            contains.Statements.Add(variable);
            contains.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(variable.Name)));

            // ContainsBase
            var containsBase = new CodeMemberMethod();
            _codeType.Members.Add(containsBase);

            containsBase.Name = _codeDomProducer.BaseMethodPrefix + contains.Name;
            containsBase.ReturnType = contains.ReturnType;
            containsBase.Attributes = MemberAttributes.Family;
            containsBase.Parameters.Add(new CodeParameterDeclarationExpression(_set.ItemEntity.ClrFullTypeName, _set.ItemEntity.ParameterName));
            CodeDomUtilities.AddThrowsExceptionToCollection(containsBase, new CodeTypeReference(typeof(ArgumentNullException)));

            var ifNullStatement = new CodeConditionStatement();
            containsBase.Statements.Add(ifNullStatement);
            ifNullStatement.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
            ifNullStatement.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(false)));

            CodeVariableDeclarationStatement implementVariable;
            // Collection sets use ContainsKey, a lookup in the key table, instead of a search
            // through the list.
            if (_set.IsCollection)
                implementVariable = CodeDomUtilities.GetUniqueVariable(containsBase, containsBase.ReturnType, "localContains", new CodeMethodInvokeExpression(_baseTable, "ContainsKey", GetCollectionKeyPropertyExpression(_set.ItemEntity.ParameterName)));
            else
                implementVariable = CodeDomUtilities.GetUniqueVariable(containsBase, containsBase.ReturnType, "localContains", new CodeMethodInvokeExpression(_baseList, contains.Name, new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName)));
            containsBase.Statements.Add(implementVariable);


            containsBase.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(implementVariable.Name)));

            // The non-generic IList.Contains(object) exists only when the set is a list.
            if (_set.IsList)
            {
                var implementation = new CodeMemberMethod();
                _codeType.Members.Add(implementation);
                implementation.Name = contains.Name;
                implementation.ReturnType = contains.ReturnType;
                if (_codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
                {
                    CodeDomUtilities.AddBrowsableAttribute(implementation, false, EditorBrowsableState.Never);
                }
                implementation.PrivateImplementationType = new CodeTypeReference(typeof(System.Collections.IList));
                implementation.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object), "value"));
                CodeVariableDeclarationStatement variable2 = CodeDomUtilities.GetUniqueVariable(implementation, _set.ItemEntity.ClrFullTypeName, _set.ItemEntity.ParameterName);
                implementation.Statements.Add(variable2);
                implementation.Statements.Add(Helpers.CreateVariableAsStatement(_codeDomProducer, implementation, implementation.Parameters, variable2.Name, "value", _set.ItemEntity.ClrFullTypeName, 3));

                // call Contains(ItemType(value)) as Boolean
                implementation.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), contains.Name, new CodeVariableReferenceExpression(variable2.Name))));
            }
        }

        #endregion


        #region CreateCollectionProperties

        /// <summary>
        /// Emits the collection properties as getters that read the key table. IsReadOnly and Count
        /// also implement ICollection&lt;T&gt;. For Visual Basic, extra override members are added
        /// for each non-generic interface the property must satisfy.
        /// </summary>
        private void CreateCollectionProperties()
        {
            // The table is cast to IDictionary for IsReadOnly because the non-generic ICollection
            // has no such property.
            CodeMemberProperty property = AddSimplePropertyGet("IsReadOnly", typeof(bool), _baseTable, typeof(IDictionary));
            property.ImplementationTypes.Add(CodeDomUtilities.GetGenericType(typeof(ICollection<>), _set.ItemEntity.ClrFullTypeName));
            property = AddSimplePropertyGet("Count", typeof(int), _baseTable, typeof(ICollection));
            property.ImplementationTypes.Add(CodeDomUtilities.GetGenericType(typeof(ICollection<>), _set.ItemEntity.ClrFullTypeName));
            // VB needs separate override members for Count to satisfy both ICollection and
            // IGalreToSet.
            if (_codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
            {
                AddSimplePropertyOverride("Count", typeof(int), typeof(System.Collections.ICollection));
                AddSimplePropertyOverride("Count", typeof(int), typeof(IGalreToSet));
            }
            // IsSynchronized and SyncRoot exist only on the non-generic ICollection, so they get
            // no ICollection<T> implementation type.
            AddSimplePropertyGet("IsSynchronized", typeof(bool), _baseTable, typeof(ICollection));
            if (_codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
            {
                AddSimplePropertyOverride("IsSynchronized", typeof(bool), typeof(System.Collections.ICollection));
            }
            AddSimplePropertyGet("SyncRoot", typeof(object), _baseTable, typeof(ICollection));
            if (_codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
            {
                AddSimplePropertyOverride("SyncRoot", typeof(object), typeof(System.Collections.ICollection));
            }
        }

        #endregion


        #region CreateListProperties

        /// <summary>
        /// Mirrors the collection properties for list sets, but every getter reads _baseList cast
        /// to IList. IsFixedSize and IsReadOnly are added for IList, and for Visual Basic each
        /// property gets override members for the interfaces it must satisfy.
        /// </summary>
        private void CreateListProperties()
        {
            // ICollection Member
            CodeMemberProperty property = AddSimplePropertyGet("Count", typeof(int), _baseList, typeof(IList));
            // Count must satisfy both ICollection<T> and the non-generic interfaces, so the
            // generic type is added on top of the IList cast.
            property.ImplementationTypes.Add(CodeDomUtilities.GetGenericType(typeof(ICollection<>), _set.ItemEntity.ClrFullTypeName));
            if (_codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
            {
                AddSimplePropertyOverride("Count", typeof(int), typeof(System.Collections.ICollection));
                AddSimplePropertyOverride("Count", typeof(int), typeof(IGalreToSet));
            }
            AddSimplePropertyGet("IsSynchronized", typeof(bool), _baseList, typeof(IList));
            if (_codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
            {
                AddSimplePropertyOverride("IsSynchronized", typeof(bool), typeof(System.Collections.ICollection));
            }
            AddSimplePropertyGet("SyncRoot", typeof(object), _baseList, typeof(IList));
            if (_codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
            {
                AddSimplePropertyOverride("SyncRoot", typeof(object), typeof(System.Collections.ICollection));
            }

            // IList Members

            AddSimplePropertyGet("IsFixedSize", typeof(bool), _baseList, typeof(IList));
            // IsFixedSize belongs only to IList, so the Visual Basic override names IList, not
            // ICollection.
            if (_codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
            {
                AddSimplePropertyOverride("IsFixedSize", typeof(bool), typeof(IList));
            }
            // IsReadOnly is both an IList and an ICollection<T> member, so it gets the generic
            // implementation type as well.
            property = AddSimplePropertyGet("IsReadOnly", typeof(bool), _baseList, typeof(IList));
            property.ImplementationTypes.Add(CodeDomUtilities.GetGenericType(typeof(ICollection<>), _set.ItemEntity.ClrFullTypeName));
            if (_codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
            {
                AddSimplePropertyOverride("IsReadOnly", typeof(bool), typeof(IList));
            }
        }


        /// <summary>
        /// Converts the CLR cast type into a CodeTypeReference and passes the call on to the
        /// overload that does the work.
        /// </summary>
        private CodeMemberProperty AddSimplePropertyGet(string name, Type type, CodeExpression baseProperty, Type castToType)
        {
            return AddSimplePropertyGet(name, type, baseProperty, new CodeTypeReference(castToType));
        }
        #endregion
    }
}
