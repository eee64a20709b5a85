/*
 * Builds, through CodeDOM, the add, sort and copy members of a generated set class, plus its
 * binding-list interfaces when the set asks for them. CreateAddMethods emits a public Add that
 * forwards to a protected, prefixed base Add. That base method does the real work: null and key
 * checks, a table insert for keyed collections, relation updates, the list append and the change
 * events. Explicit IList.Add and ICollection<T>.Add implementations route into those same two
 * methods, so they must be built in that same call, after the methods whose names they reuse.
 * Every method here writes into the shared _codeType and reads the set description in _set, the
 * producer settings in _codeDomProducer, and the _baseList or _baseTable expressions.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;

using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;

using GalreTo.Model.Code;
using Rule = GalreTo.Model.Rule;

namespace GalreTo.Producers.CodeDom
{
    public sealed partial class CodeDomSet
    {
        /// <summary>
        /// Emits up to four Add members in this order: the public Add, the protected base Add, the
        /// explicit IList.Add (list sets only) and the explicit ICollection&lt;T&gt;.Add. The later
        /// ones read addMethod.Name, addMethod.ReturnType and baseAddMethod.Name, so this order
        /// must stay.
        /// </summary>
        private void CreateAddMethods()
        {
            // Add
            var addMethod = new CodeMemberMethod();
            // The method is attached to the type before its name and body are set; the collection
            // holds the same object, so the later assignments still show up in the generated
            // output.
            _codeType.Members.Add(addMethod);
            addMethod.Name = "Add";
            addMethod.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            addMethod.Parameters.Add(new CodeParameterDeclarationExpression(_set.ItemEntity.ClrFullTypeName, _set.ItemEntity.ParameterName));

            // Only list sets return the insertion index as int; for other sets ReturnType stays at
            // the CodeDOM default of void.
            if (_set.IsList)
            {
                addMethod.ReturnType = new CodeTypeReference(typeof(int));

                // The result variable is requested with the base name "localAdd" and will hold the
                // index that the public Add returns.
                CodeVariableDeclarationStatement indexVar = CodeDomUtilities.GetUniqueVariable(addMethod, addMethod.ReturnType, "localAdd");

                // This call's own return value is discarded; the public Add returns the Count
                // captured before the call instead.
                CodeMethodInvokeExpression invoke = new CodeMethodInvokeExpression(new CodeThisReferenceExpression(),
                                                                                   _codeDomProducer.BaseMethodPrefix + addMethod.Name,
                                                                                   new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName));

                // Count is read before the item goes in, so it equals the new item's position:
                // with 3 items the variable is 3 and the appended item sits at index 3.
                indexVar.InitExpression = new CodePropertyReferenceExpression(_baseList, "Count");

                // The declaration must come before the invoke; if the order were swapped, Count
                // would already include the new item and the method would return 4 instead of 3.
                addMethod.Statements.Add(indexVar);
                addMethod.Statements.Add(invoke);
                addMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(indexVar.Name)));
            }
            else
            {
                // Non-list sets have no index to report, so the public Add only forwards the item
                // to the base method.
                addMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(),
                                                                        _codeDomProducer.BaseMethodPrefix + addMethod.Name,
                                                                        new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName)));
            }

            // The base method carries BaseMethodPrefix + "Add", Family (protected) access and the
            // same return type as the public Add, so for lists it also returns int.
            CodeMemberMethod baseAddMethod = new CodeMemberMethod();
            _codeType.Members.Add(baseAddMethod);
            baseAddMethod.Name = _codeDomProducer.BaseMethodPrefix + addMethod.Name;
            baseAddMethod.ReturnType = addMethod.ReturnType;
            baseAddMethod.Attributes = MemberAttributes.Family;
            baseAddMethod.Parameters.Add(new CodeParameterDeclarationExpression(_set.ItemEntity.ClrFullTypeName, _set.ItemEntity.ParameterName));
            // Declares ArgumentNullException for the generated method, then makes the null guard
            // its first statement so every later statement can dereference the parameter.
            CodeDomUtilities.AddThrowsExceptionToCollection(baseAddMethod, new CodeTypeReference(typeof(ArgumentNullException)));
            baseAddMethod.Statements.Add(CodeDomUtilities.CreateParameterThrowIfNull(_set.ItemEntity.ParameterName));
            
            // CreateKeyCheck may return null, and in that case no key check is emitted.
            CodeConditionStatement check = CreateKeyCheck(_codeDomProducer, _set.ItemEntity, _set.ItemEntity.ParameterName);
            if (check != null)
            {
                baseAddMethod.Statements.Add(check);
            }

            // For keyed collections the item is stored in _baseTable under its collection key. The
            // insert is wrapped in the try/catch from CreateAddTryCatch: the EntityKey expression
            // goes into the null-key message and the collection key expression into the
            // duplicate-key message.
            if (_set.IsCollection)
            {
                CodeTryCatchFinallyStatement tryAddList = this.CreateAddTryCatch(new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName), "EntityKey"), this.GetCollectionKeyPropertyExpression(_set.ItemEntity.ParameterName));
                // The try is appended first and its body is filled afterwards; this works because
                // the statement collection keeps a reference to the same object.
                baseAddMethod.Statements.Add(tryAddList);
                tryAddList.TryStatements.Add(new CodeMethodInvokeExpression(_baseTable,
                                                                            addMethod.Name,
                                                                            this.GetCollectionKeyPropertyExpression(_set.ItemEntity.ParameterName),
                                                                            new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName)));

                // The KeyChanged subscription to OnItemKeyChanged comes after the try, so it is
                // reached only when the table insert did not throw. Both catch clauses rethrow.
                baseAddMethod.Statements.Add(new CodeAttachEventStatement(new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName),
                                                                          "KeyChanged",
                                                                          new CodeDelegateCreateExpression(this.GetKeyChangedEventHandlerType(), new CodeThisReferenceExpression(), "OnItemKeyChanged")));
            }

            // Relation statements and the parent-state update are emitted after the table insert
            // and before the list append, each with false as passed by this add path.
            AddRelateStatement(_codeDomProducer, _set, baseAddMethod.Statements, new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName), false);
            this.UpdateRelationParentState(baseAddMethod.Statements, _set.ItemEntity.ParameterName, false);

            // In the base Add for lists, the order is: capture Count, append to _baseList, raise
            // the change events with that index, then return it.
            if (_set.IsList)
            {
                CodeMethodInvokeExpression listAdd = new CodeMethodInvokeExpression(_baseList,
                                                                                    addMethod.Name,
                                                                                    new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName));
                // This variable is requested separately against baseAddMethod, so it belongs to
                // the base method's own scope even though it uses the same base name as the public
                // method's variable.
                CodeVariableDeclarationStatement indexVar = CodeDomUtilities.GetUniqueVariable(baseAddMethod, baseAddMethod.ReturnType, "localAdd");
                indexVar.InitExpression = new CodePropertyReferenceExpression(_baseList, "Count");

                baseAddMethod.Statements.Add(indexVar);
                baseAddMethod.Statements.Add(listAdd);
                // The change events are raised after the append, so handlers already see the item
                // at the reported index.
                this.AddCollectionChangedEvent(baseAddMethod.Statements, CollectionChangeAction.Add, new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName), new CodeVariableReferenceExpression(indexVar.Name));
                baseAddMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(indexVar.Name)));
            }
            else
            {
                // Non-list sets raise the change event with no index; AddCollectionChangedEvent
                // then builds the args without a position.
                this.AddCollectionChangedEvent(baseAddMethod.Statements, CollectionChangeAction.Add, new CodeArgumentReferenceExpression(_set.ItemEntity.ParameterName), null);
            }

            // The explicit IList.Add accepts an object and tries two readings of it in turn: first
            // as an item, and, when that cast fails, as a string key.
            if (_set.IsList)
            {
                // Add
                var iListAddMethod = new CodeMemberMethod();
                _codeType.Members.Add(iListAddMethod);
                iListAddMethod.Name = addMethod.Name;
                iListAddMethod.ReturnType = addMethod.ReturnType;
                // For Visual Basic output only, the member is marked as not browsable in the
                // editor.
                if (_codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
                {
                    CodeDomUtilities.AddBrowsableAttribute(iListAddMethod, false, EditorBrowsableState.Never);
                }
                // Setting PrivateImplementationType makes this an explicit IList implementation,
                // so its Add(object) does not clash with the public Add(item).
                iListAddMethod.PrivateImplementationType = new CodeTypeReference(typeof(IList));
                iListAddMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object), "value"));

                CodeVariableDeclarationStatement foundItemVar = CodeDomUtilities.GetUniqueVariable(iListAddMethod,
                                                                                                   _set.ItemEntity.ClrFullTypeName,
                                                                                                   _set.ItemEntity.ParameterName);
                // The item cast goes into the method's own statements. The returned try
                // statement's first catch clause is then used as the place for the key fallback.
                CodeTryCatchFinallyStatement tryCastItem = Helpers.AddArgumentCast(this._codeDomProducer,
                                                                                   iListAddMethod,
                                                                                   iListAddMethod.Parameters,
                                                                                   iListAddMethod.Statements,
                                                                                   foundItemVar.Name,
                                                                                   "value",
                                                                                   _set.ItemEntity.ClrFullTypeName);

                // If CType(value, Values_Key) Is Nothing Then
                // Dim key As String = CType(value, String)
                CodeVariableDeclarationStatement keyVar = CodeDomUtilities.GetUniqueVariable(iListAddMethod, typeof(string), "key");
                // The string-key cast is placed inside the first catch clause of the item cast, so
                // it runs only on the path where the item cast did not succeed.
                CodeTryCatchFinallyStatement tryCastKey = Helpers.AddArgumentCast(this._codeDomProducer,
                                                                                  iListAddMethod,
                                                                                  iListAddMethod.Parameters,
                                                                                  tryCastItem.CatchClauses[0].Statements,
                                                                                  keyVar.Name,
                                                                                  "value",
                                                                                  typeof(string).FullName);

                //Dim count As Integer = Me.Count
                CodeVariableDeclarationStatement countVar = CodeDomUtilities.GetUniqueVariable(iListAddMethod,
                                                                                               typeof(int),
                                                                                               "count",
                                                                                               new CodePropertyReferenceExpression(new CodeThisReferenceExpression(),
                                                                                                                                   "Count"));
                // The count variable is declared inside the key-cast try, before the
                // AddByEntityKey check.
                tryCastKey.TryStatements.Add(countVar);
                // If Me.AddByEntityKey(key) <> Nothing Then Return 1
                CodeConditionStatement addByEntityKeyCheck = new CodeConditionStatement();
                // On the key path the method returns 1 when this.AddByEntityKey(key) yields a
                // non-null result, and 0 otherwise. No index is computed on this path.
                addByEntityKeyCheck.Condition = new CodeBinaryOperatorExpression(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(),
                                                                                                                "AddByEntityKey",
                                                                                                                new CodeVariableReferenceExpression(keyVar.Name)),
                                                                                 CodeBinaryOperatorType.IdentityInequality,
                                                                                 new CodePrimitiveExpression(null));
                addByEntityKeyCheck.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(1)));
                tryCastKey.TryStatements.Add(addByEntityKeyCheck);
                // Return 0
                tryCastKey.TryStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(0)));

                // On the item path the result comes from this.Add(item), the public Add, so the
                // value returned is the index that the public Add computed.
                CodeVariableDeclarationStatement indexVar = CodeDomUtilities.GetUniqueVariable(iListAddMethod,
                                                                                               iListAddMethod.ReturnType,
                                                                                               "localAdd",
                                                                                               new CodeMethodInvokeExpression(new CodeThisReferenceExpression(),
                                                                                                                              addMethod.Name,
                                                                                                                              new CodeVariableReferenceExpression(foundItemVar.Name)));
                iListAddMethod.Statements.Add(indexVar);
                iListAddMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(indexVar.Name)));
            }

            // ICollection<TValue>.Add
            var iCollectionAddMethod = new CodeMemberMethod();
            iCollectionAddMethod.Name = "Add";
            _codeType.Members.Add(iCollectionAddMethod);

            // Like IList.Add, this will return an error because of the same signature
            // The issue is we need to specifically define the interface
            iCollectionAddMethod.PrivateImplementationType = Helpers.GetPrivateImplementationGenericType(_codeDomProducer.LanguageCode, typeof(ICollection<>), _set.ItemEntity.ClrFullTypeName);
            iCollectionAddMethod.Parameters.Add(new CodeParameterDeclarationExpression(_set.ItemEntity.ClrFullTypeName, _set.ItemEntity.ParameterName));
            // The method is named both as a private implementation and in ImplementationTypes for
            // the closed ICollection<T> of the item type.
            iCollectionAddMethod.ImplementationTypes.Add(CodeDomUtilities.GetGenericType(typeof (ICollection<>), _set.ItemEntity.ClrFullTypeName));
            iCollectionAddMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(),
                                                                               baseAddMethod.Name,
                                                                               new CodeArgumentReferenceExpression(iCollectionAddMethod.Parameters[0].Name)));
            // As with IList.Add, only Visual Basic output marks this member as not browsable in
            // the editor.
            if (_codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
            {
                CodeDomUtilities.AddBrowsableAttribute(iCollectionAddMethod, false, EditorBrowsableState.Never);
            }
        }

        /// <summary>
        /// Builds a try statement with an empty body, for the caller to fill, and two catch
        /// clauses. Each clause rethrows a new exception of the same type whose message comes from
        /// the manager type's GetUserMessage and whose inner exception is the caught one.
        /// </summary>
        private CodeTryCatchFinallyStatement CreateAddTryCatch(CodeExpression argumentNull, CodeExpression argument)
        {
            CodeTryCatchFinallyStatement tryCatch = new CodeTryCatchFinallyStatement();

            // The ArgumentNullException clause has to come before the ArgumentException clause.
            // ArgumentNullException derives from ArgumentException, so the reverse order would be
            // rejected by the C# compiler and a null key would otherwise be caught as an existing
            // key.
            CodeCatchClause argumentNullCatch = new CodeCatchClause("ane", new CodeTypeReference(typeof(ArgumentNullException)));
            // The message is built from a null first argument, UserExceptionType.KeyNull, the
            // set's full type name and the argumentNull expression, which the add path passes as
            // the item's EntityKey.
            argumentNullCatch.Statements.Add(new CodeThrowExceptionStatement(new CodeObjectCreateExpression(typeof(ArgumentNullException),
                                                                                                            new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(CodeDomLocal.GetManagerTypeName(this._codeDomProducer)),
                                                                                                                                           "GetUserMessage",
                                                                                                                                           new CodePrimitiveExpression(null),
                                                                                                                                           CodeDomUtilities.GetEnumValueExpression(typeof(UserExceptionType), UserExceptionType.KeyNull.ToString()),
                                                                                                                                           new CodePrimitiveExpression(_set.ClrFullTypeName),
                                                                                                                                           argumentNull),
                                                                                                            new CodeVariableReferenceExpression("ane"))));
            tryCatch.CatchClauses.Add(argumentNullCatch);

            // This clause catches the remaining ArgumentException cases, such as the table
            // rejecting the key, and reports them as KeyAlreadyExists with the collection key
            // expression.
            CodeCatchClause argumentCatch = new CodeCatchClause("ae", new CodeTypeReference(typeof(ArgumentException)));
            argumentCatch.Statements.Add(new CodeThrowExceptionStatement(new CodeObjectCreateExpression(typeof(ArgumentException),
                                                                                                        new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(CodeDomLocal.GetManagerTypeName(this._codeDomProducer)),
                                                                                                                                       "GetUserMessage",
                                                                                                                                       new CodePrimitiveExpression(null),
                                                                                                                                       CodeDomUtilities.GetEnumValueExpression(typeof(UserExceptionType), UserExceptionType.KeyAlreadyExists.ToString()),
                                                                                                                                       new CodePrimitiveExpression(_set.ClrFullTypeName),
                                                                                                                                       argument),
                                                                                                        new CodeVariableReferenceExpression("ae"))));
            tryCatch.CatchClauses.Add(argumentCatch);

            return tryCatch;
        }

        /// <summary>
        /// Reads the "collectionChangedEventType" attribute from the rule's XML element, passing
        /// ListChanged as the default value. A null rule throws ArgumentNullException before the
        /// element is touched.
        /// </summary>
        public static CollectionChangedEventType GetCollectionChangedEventType(Rule rule)
        {
            if (rule == null)
            {
                throw new ArgumentNullException("rule");
            }

            return XmlUtilities.GetAttribute(rule.Element,
                                             "collectionChangedEventType",
                                             CollectionChangedEventType.ListChanged);
        }

        /// <summary>
        /// Always emits a call to OnCollectionChanged with an IndexedCollectionChangeEventArgs. The
        /// index argument is included only when one is supplied.
        /// </summary>
        private void AddCollectionChangedEvent(CodeStatementCollection statements, CollectionChangeAction action, CodeExpression element, CodeExpression index)
        {
            if (index != null)
            {
                statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(),
                                                              "OnCollectionChanged",
                                                              new CodeObjectCreateExpression(typeof(IndexedCollectionChangeEventArgs), CodeDomUtilities.GetEnumValueExpression(action.GetType(), action.ToString()), element, index)));
            }
            else
            {
                statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(),
                                                              "OnCollectionChanged",
                                                              new CodeObjectCreateExpression(typeof(IndexedCollectionChangeEventArgs), CodeDomUtilities.GetEnumValueExpression(action.GetType(), action.ToString()), element)));
            }

            // Binding-list sets also get an OnListChanged call. Its ListChangedType is derived
            // from the action: Add becomes ItemAdded, Remove becomes ItemDeleted, and any other
            // action becomes Reset.
            if (IsBindingList(_set))
            {
                ListChangedType listType;
                switch (action)
                {
                    case CollectionChangeAction.Add:
                        listType = ListChangedType.ItemAdded;
                        break;
                    case CollectionChangeAction.Remove:
                        listType = ListChangedType.ItemDeleted;
                        break;
                    default:
                        listType = ListChangedType.Reset;
                        break;
                }

                // With an index, the list event carries that expression; for Add from the list
                // path that gives ListChangedEventArgs(ItemAdded, localAdd).
                if (index != null)
                {
                    statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(),
                                                                  "OnListChanged",
                                                                  new CodeObjectCreateExpression(typeof(ListChangedEventArgs), CodeDomUtilities.GetEnumValueExpression(listType.GetType(), listType.ToString()), index)));
                }
                else
                {
                    // Without an index, the literal -1 is passed as the position.
                    statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(),
                                                                  "OnListChanged",
                                                                  new CodeObjectCreateExpression(typeof(ListChangedEventArgs), CodeDomUtilities.GetEnumValueExpression(listType.GetType(), listType.ToString()), new CodePrimitiveExpression(-1))));
                }
            }
        }

        /// <summary>
        /// Sort members are emitted only for list sets; other sets get no Sort at all.
        /// </summary>
        private void CreateSortMethods()
        {
            if (!_set.IsList)
            {
                return;
            }

            // Sort
            var sortMethod = new CodeMemberMethod();
            _codeType.Members.Add(sortMethod);
            sortMethod.Name = "Sort";
            sortMethod.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            // The parameterless Sort calls the comparer overload on this with a null argument, so
            // there is a single place where sorting is forwarded.
            sortMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(),
                                                                     sortMethod.Name,
                                                                     CodeDomUtilities.CreateCodePrimitiveExpression(null)));

            // Sort[IComparer[Of Values]]
            var sortBaseMethod = new CodeMemberMethod();
            _codeType.Members.Add(sortBaseMethod);
            sortBaseMethod.Name = sortMethod.Name;
            // Public without Final, so the C# generator emits this overload as virtual, unlike the
            // Final parameterless Sort.
            sortBaseMethod.Attributes = MemberAttributes.Public;
            sortBaseMethod.Parameters.Add(new CodeParameterDeclarationExpression(CodeDomUtilities.GetGenericType(typeof(IComparer<>), _set.ItemEntity.ClrFullTypeName), "comparer"));
            // The comparer overload passes the comparer straight through to Sort on _baseList.
            sortBaseMethod.Statements.Add(new CodeMethodInvokeExpression(_baseList, sortMethod.Name, new CodeArgumentReferenceExpression("comparer")));
        }

        /// <summary>
        /// Emits a public CopyTo(T[], int) that forwards to a protected prefixed base method, plus
        /// an explicit non-generic ICollection.CopyTo(Array, int).
        /// </summary>
        private void CreateCopyToMethod()
        {
            // CopyTo
            var copyToMethod = new CodeMemberMethod();
            _codeType.Members.Add(copyToMethod);
            copyToMethod.Name = "CopyTo";
            copyToMethod.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            // CodeTypeReference with rank 1 produces a one-dimensional array of the item type.
            copyToMethod.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference(_set.ItemEntity.ClrFullTypeName, 1), "array"));
            copyToMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "index"));
            copyToMethod.ImplementationTypes.Add(CodeDomUtilities.GetGenericType(typeof(ICollection<>), _set.ItemEntity.ClrFullTypeName));
            copyToMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(),
                                                                             _codeDomProducer.BaseMethodPrefix + copyToMethod.Name,
                                                                             new CodeArgumentReferenceExpression("array"),
                                                                             new CodeArgumentReferenceExpression("index")));
            var copyToBaseMethod = new CodeMemberMethod();
            _codeType.Members.Add(copyToBaseMethod);
            copyToBaseMethod.Name = _codeDomProducer.BaseMethodPrefix + copyToMethod.Name;
            copyToBaseMethod.Attributes = MemberAttributes.Family;
            copyToBaseMethod.Parameters.Add(new CodeParameterDeclarationExpression(new CodeTypeReference(_set.ItemEntity.ClrFullTypeName, 1), "array"));
            copyToBaseMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "index"));
            // List sets copy from _baseList. Other sets cast _baseTable to the non-generic
            // ICollection and copy through that.
            if (_set.IsList)
            {
                copyToBaseMethod.Statements.Add(new CodeMethodInvokeExpression(_baseList,
                                                                               copyToMethod.Name,
                                                                               new CodeArgumentReferenceExpression("array"),
                                                                               new CodeArgumentReferenceExpression("index")));
            }
            else
            {
                copyToBaseMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeCastExpression(typeof(ICollection), _baseTable),
                                                                               copyToMethod.Name,
                                                                               new CodeArgumentReferenceExpression("array"),
                                                                               new CodeArgumentReferenceExpression("index")));
            }


            CodeMemberMethod copyToICollectionMethod = new CodeMemberMethod();
            _codeType.Members.Add(copyToICollectionMethod);
            copyToICollectionMethod.Name = copyToMethod.Name;
            if (_codeDomProducer.LanguageCode == LanguageCode.VisualBasic)
            {
                CodeDomUtilities.AddBrowsableAttribute(copyToICollectionMethod, false, EditorBrowsableState.Never);
            }
            // Setting PrivateImplementationType makes this an explicit ICollection implementation,
            // so its Array overload does not clash with the typed public CopyTo.
            copyToICollectionMethod.PrivateImplementationType = new CodeTypeReference(typeof(ICollection));
            copyToICollectionMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(Array), "array"));
            copyToICollectionMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "index"));
            // The non-generic CopyTo hands this, the array and the index to
            // ConvertUtilities.CopyTo instead of calling the base method.
            copyToICollectionMethod.Statements.Add(new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(ConvertUtilities)),
                                                                                  "CopyTo",
                                                                                  new CodeThisReferenceExpression(),
                                                                                  new CodeArgumentReferenceExpression("array"),
                                                                                  new CodeArgumentReferenceExpression("index")));
        }

        /// <summary>
        /// Acts only on binding-list sets: it adds IBindingList and ICancelAddNew to the base
        /// types, then the members for both interfaces.
        /// </summary>
        private void AddBindingListImplementation()
        {
            if (!IsBindingList(_set))
            {
                return;
            }

            _codeType.BaseTypes.Add(typeof(IBindingList));
            _codeType.BaseTypes.Add(typeof(ICancelAddNew));

            var cancelAddNewMethods = CreateICancelAddNewMethods(_codeDomProducer, _set);
            _codeType.Members.AddRange(cancelAddNewMethods);
            // The first member returned by CreateICancelAddNewMethods is cast to CodeMemberField
            // and passed to the binding-list builder. That list therefore has to start with a
            // field, or the cast throws while the code is being generated.
            _codeType.Members.AddRange(AddBindingListImplementation(_codeDomProducer, _set, (CodeMemberField)cancelAddNewMethods[0]));
        }
    }
}
