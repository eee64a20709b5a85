/*
 * Turns a model set into a CodeDom collection type that is built entirely during construction. The
 * constructor validates its arguments and calls CreateType, which declares the type, picks its
 * base interfaces and attributes, and then runs the member emitters in a fixed sequence. All
 * emitters append to the shared _codeType and embed the _baseList and _baseTable expressions in
 * the statements they generate. A set flagged IsList is read by position through the list, and a
 * set flagged IsCollection is read by key through the table, which OnItemKeyChanged keeps in step
 * with item key changes. When the declaration is complete, its base type data is recorded and
 * SetCreated is raised.
 */
namespace GalreTo.Producers.CodeDom
{
    using System;
    using System.CodeDom;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using GalreTo.Model;
    using GalreTo.Model.Code;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Utilities;

    /// <summary>
    /// Builds the collection type of a model set: the list and key table that hold the items, the
    /// collection members, the set methods of the item entity and the trace and binding list
    /// members.
    /// </summary>
    public sealed partial class CodeDomSet
    {
        /// <summary>
        /// The model set everything is generated from; every emitter reads its item entity and its
        /// IsList and IsCollection flags.
        /// </summary>
        private readonly Set _set;
        private readonly CodeDomProducer _codeDomProducer;
        /// <summary>
        /// Null until CreateType runs; after that, every emitter adds its members here.
        /// </summary>
        private CodeTypeDeclaration _codeType;
        private CodeConstructor _ctor;
        /// <summary>
        /// Expression that generated code uses to reach the backing list; the enumerators, the
        /// positional indexers and Clear embed it directly in their statements.
        /// </summary>
        private CodeExpression _baseList;
        /// <summary>
        /// Expression that generated code uses to reach the key table; OnItemKeyChanged, Clear, the
        /// key indexer, TryGetValue and ContainsKey all embed it.
        /// </summary>
        private CodeExpression _baseTable;

        /// <summary>
        /// Builds the collection type of a set.
        /// </summary>
        /// <param name="codeDomProducer">The producer.</param>
        /// <param name="set">The set.</param>
        public CodeDomSet(CodeDomProducer codeDomProducer, Set set)
        {
            // Both arguments are checked before any field is assigned, so a failed construction
            // leaves no half-built type behind.
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");
            if (set == null)
                throw new ArgumentNullException("set");

            _codeDomProducer = codeDomProducer;
            _set = set;

            // CreateType must come first, because SetBaseType and the event below both use the
            // _codeType it creates.
            CreateType();
            UserData.SetBaseType(_codeType, set);
            // Handlers receive the declaration only after every member has been added, so anything
            // they change applies to the finished type.
            _codeDomProducer.RaiseCodeDomProduction(this, new CodeDomProductionEventArgs(CodeDomProductionEventType.SetCreated, _codeType));
        }

        /// <summary>
        /// Gets the set.
        /// </summary>
        public Set Set
        {
            get
            {
                return _set;
            }
        }

        /// <summary>
        /// Gets the producer.
        /// </summary>
        public CodeDomProducer CodeDomProducer
        {
            get
            {
                return _codeDomProducer;
            }
        }

        /// <summary>
        /// Gets the generated type.
        /// </summary>
        public CodeTypeDeclaration CodeType
        {
            get
            {
                return _codeType;
            }
        }

        /// <summary>
        /// Shorthand for the producer's IsEnabled check on a model node.
        /// </summary>
        private bool Enable(Node node)
        {
            return _codeDomProducer.IsEnabled(node);
        }

        #region Create Set

        private void CreateType()
        {
            // The set name passes through GetValidIdentifier, so the type name is always a legal
            // identifier even when the model name is not.
            _codeType = new CodeTypeDeclaration(ConvertUtilities.GetValidIdentifier(_set.Name));
            Helpers.AddGeneratedCodeAttribute(_codeType, _codeDomProducer.ProductionFlags);

            // The set follows its item entity: partial, serializable and sealed together.
            if (_set.ItemEntity.IsPartial)
                _codeType.IsPartial = true;
            if (_set.ItemEntity.IsSealed)
                _codeType.TypeAttributes |= TypeAttributes.Sealed;

            // The full CLR name is used so that the generic interface references resolve without
            // extra imports.
            string itemType = _set.ItemEntity.ClrFullTypeName;
            // Lists get IList, ICollection and IList<T>, and other sets get only ICollection; both
            // then get ICollection<T>, IEnumerable<T> and IGalreToSet.
            if (_set.IsList)
            {
                _codeType.BaseTypes.Add(typeof(IList));
                _codeType.BaseTypes.Add(typeof(ICollection));
                _codeType.BaseTypes.Add(CodeDomUtilities.GetGenericType(typeof(IList<>), itemType));
            }
            else
            {
                _codeType.BaseTypes.Add(typeof(ICollection));
            }
            _codeType.BaseTypes.Add(CodeDomUtilities.GetGenericType(typeof(ICollection<>), itemType));
            _codeType.BaseTypes.Add(CodeDomUtilities.GetGenericType(typeof(IEnumerable<>), itemType));
            _codeType.BaseTypes.Add(typeof(IGalreToSet));

            // Each extra interface named in the model becomes a type reference, passes through
            // SetInterface and is appended after the built-in interfaces.
            foreach (string s in _set.ImplementsInterfaces)
            {
                CodeTypeReference ctr = new CodeTypeReference(s);
                CodeDomUtilities.SetInterface(ctr);
                _codeType.BaseTypes.Add(ctr);
            }

            Helpers.AddCodeDoc(_codeDomProducer, _set, _codeType);
            if (_set.ItemEntity.IsSerializable)
                _codeType.CustomAttributes.Add(new CodeAttributeDeclaration(new CodeTypeReference(typeof(SerializableAttribute))));
            // DataObjectAttribute is added to every set, regardless of the item entity's flags.
            _codeType.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(DataObjectAttribute).FullName));
            // Model-declared attributes are added after the built-in ones.
            Helpers.AddCustomAttributes(_codeDomProducer, _codeType, _set, AttributeContext.TypeDeclaration);

            // Order matters: the backing list and table come first, because the constructor and
            // every collection member read _baseList and _baseTable.
            CreateRuntimeProperties();
            CreateConstructor();
            // Only keyed collections get the key-change handler, because that handler works solely
            // on _baseTable.
            if (_set.IsCollection)
                CreateOnItemKeyChangedMethod();

            CreateEvents();
            CreateSetMethods();
            CreateRelationsProperties();
            AddExtraCollectionMethods();
            CreateModelMethods();
            CreateTraceMethods();

            // The binding list members are added last, once the other collection members exist.
            if (IsBindingList(_set))
                AddBindingListImplementation();
        }

        /// <summary>
        /// Adds the PropertyChanged event, raised for Count and the indexer on every change, and
        /// the CollectionChanged event with their protected On... methods.
        /// </summary>
        private void CreateEvents()
        {
            // INotifyPropertyChanged is added here and not in CreateType, so it comes after
            // IGalreToSet and the model's interfaces in the base list.
            _codeType.BaseTypes.Add(typeof(INotifyPropertyChanged));

            CodeMemberEvent propertyChanged = new CodeMemberEvent();
            _codeType.Members.Add(propertyChanged);
            CodeDomUtilities.AddNonSerializedAttribute(_codeDomProducer.LanguageCode, propertyChanged);
            propertyChanged.Name = "PropertyChanged";
            propertyChanged.Attributes = MemberAttributes.Public;
            propertyChanged.Type = new CodeTypeReference(typeof(PropertyChangedEventHandler));
            // Linking PropertyChanged to INotifyPropertyChanged makes it the interface's
            // implementation; CollectionChanged has no implementation type because no interface
            // declares it.
            propertyChanged.ImplementationTypes.Add(new CodeTypeReference(typeof(INotifyPropertyChanged)));
            CreateOnPropertyChangedMembers(propertyChanged);

            CodeMemberEvent collectionChanged = new CodeMemberEvent();
            _codeType.Members.Add(collectionChanged);
            CodeDomUtilities.AddNonSerializedAttribute(_codeDomProducer.LanguageCode, collectionChanged);
            collectionChanged.Name = "CollectionChanged";
            collectionChanged.Attributes = MemberAttributes.Public;
            collectionChanged.Type = new CodeTypeReference(typeof(CollectionChangeEventHandler));
            // The second argument is passed as null here.
            CreateOnCollectionChangedMethod(collectionChanged, null);
        }

        /// <summary>
        /// Adds the set methods the item entity declares: the loads (with their data reader and
        /// data source forms), counts, deletes and set snippets.
        /// </summary>
        private void CreateModelMethods()
        {
            // A method is produced only if both it and its element are enabled and the producer
            // agrees to produce it for this producer's namespace.
            foreach (Method method in _set.ItemEntity.Methods)
            {
                if (!_codeDomProducer.IsEnabled(method.Element) || !_codeDomProducer.IsEnabled(method))
                    continue;

                if (!_codeDomProducer.MustProduce(method, "http://www.sytara.com/codefluent/producers.model/2005/1"))
                    continue;

                switch (method.MethodType)
                {
                    // Loads and searches each yield three members: a reader form, a plain load and
                    // a data source form.
                    case MethodType.SetLoad:
                    case MethodType.Search:
                        CreateLoadReader(method);
                        CreateLoad(method);
                        CreateDataLoad(method);
                        break;

                    case MethodType.Count:
                        CreateCount(method);
                        break;

                    case MethodType.Delete:
                        // Only deletes that are not well-known get a set-level method here.
                        if (!method.IsWellKnown)
                            CreateDelete(method);
                        break;

                    case MethodType.SetSnippet:
                    case MethodType.SetBodySnippet:
                        // The body is looked up by the producer's language code; with no body for
                        // that language, or with snippets disallowed, the method produces nothing
                        // and no error is raised.
                        Body body = method.GetBody(_codeDomProducer.LanguageCode.ToString());
                        if (body != null && _codeDomProducer.MustAllowSnippets)
                        {
                            // The body text goes in verbatim as a type member, so it must be valid
                            // code in the target language.
                            CodeSnippetTypeMember snippet = new CodeSnippetTypeMember(body.Text);
                            snippet.Comments.Add(new CodeCommentStatement("Snippet method '" + method.Name + "'"));
                            _codeType.Members.Add(snippet);
                        }
                        break;
                }
            }
        }

        #endregion

        #region Collection members

        /// <summary>
        /// Gets the handler type of the items' KeyChanged event: the runtime's
        /// EventHandler&lt;KeyChangedEventArgs&lt;TKey&gt;&gt; over the collection key type.
        /// </summary>
        private CodeTypeReference GetKeyChangedEventHandlerType()
        {
            // For example, a key of type int gives EventHandler<KeyChangedEventArgs<int>>; Clear
            // builds its removal delegate with this type, so it must match the handler's signature
            // exactly.
            return CodeDomUtilities.GetGenericType(typeof(EventHandler<>), CodeDomUtilities.GetGenericType(typeof(KeyChangedEventArgs<>), GetCollectionKeyPropertyTypeName()));
        }

        /// <summary>
        /// Emits the handler that moves an item to its new key in the key table. A new key already
        /// used throws ArgumentException, which makes the item restore its old key.
        /// </summary>
        private void CreateOnItemKeyChangedMethod()
        {
            CodeMemberMethod method = new CodeMemberMethod();
            _codeType.Members.Add(method);
            method.Name = "OnItemKeyChanged";
            method.Attributes = MemberAttributes.Private;
            method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object), "sender"));
            method.Parameters.Add(new CodeParameterDeclarationExpression(CodeDomUtilities.GetGenericType(typeof(KeyChangedEventArgs<>), GetCollectionKeyPropertyTypeName()), "e"));

            CodeExpression oldKey = new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression("e"), "OldKey");
            CodeExpression newKey = new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression("e"), "NewKey");
            // The duplicate check runs before Remove so the table stays untouched on failure; with
            // keys 1 and 2 present, item 1 changing to 2 throws and key 1 remains, while item 1
            // changing to 3 removes 1 and adds 3.
            method.Statements.Add(new CodeConditionStatement(
                new CodeMethodInvokeExpression(_baseTable, "ContainsKey", newKey),
                new CodeThrowExceptionStatement(new CodeObjectCreateExpression(typeof(ArgumentException), CodeDomUtilities.CreateCodePrimitiveExpression("An item with the same key already exists."), CodeDomUtilities.CreateCodePrimitiveExpression("key")))));
            method.Statements.Add(new CodeMethodInvokeExpression(_baseTable, "Remove", oldKey));
            // The sender is cast to the item type, so a sender of any other type fails the cast
            // after its old key has already been removed.
            method.Statements.Add(new CodeMethodInvokeExpression(_baseTable, "Add", newKey, new CodeCastExpression(_set.ItemEntity.ClrFullTypeName, new CodeArgumentReferenceExpression("sender"))));
        }

        /// <summary>
        /// Emits Clear: the items leave the list and the key table, and no longer tell this
        /// collection about their key changes.
        /// </summary>
        private void CreateClearMethod()
        {
            CodeMemberMethod method = new CodeMemberMethod();
            _codeType.Members.Add(method);
            method.Name = "Clear";
            // Public and Final make Clear a non-virtual public method that implements
            // ICollection<T>.Clear.
            method.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            method.ImplementationTypes.Add(CodeDomUtilities.GetGenericType(typeof(ICollection<>), _set.ItemEntity.ClrFullTypeName));

            // Every item is unsubscribed before the table is cleared; otherwise a later key change
            // would reach OnItemKeyChanged, where Remove(oldKey) does nothing and Add puts the
            // cleared item back into the table.
            if (_set.IsCollection)
            {
                // for (IEnumerator<T> e = _baseTable.Values.GetEnumerator(); e.MoveNext(); ) e.Current.KeyChanged -= ...;
                CodeVariableDeclarationStatement enumerator = new CodeVariableDeclarationStatement(
                    CodeDomUtilities.GetGenericType(typeof(IEnumerator<>), _set.ItemEntity.ClrFullTypeName), "enumerator",
                    new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(_baseTable, "Values"), "GetEnumerator"));
                // The empty increment snippet and MoveNext as the test make this for statement
                // behave as a while loop over the table values.
                CodeIterationStatement loop = new CodeIterationStatement(enumerator,
                    new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(enumerator.Name), "MoveNext"),
                    new CodeSnippetStatement(string.Empty));
                loop.Statements.Add(new CodeRemoveEventStatement(new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(enumerator.Name), "Current"), "KeyChanged", new CodeDelegateCreateExpression(GetKeyChangedEventHandlerType(), new CodeThisReferenceExpression(), "OnItemKeyChanged")));
                method.Statements.Add(loop);
                method.Statements.Add(new CodeMethodInvokeExpression(_baseTable, "Clear"));
            }
            // The list is cleared in a separate step, so a set that is both a list and a
            // collection has both stores emptied.
            if (_set.IsList)
            {
                method.Statements.Add(new CodeMethodInvokeExpression(_baseList, "Clear"));
            }
            // A single Refresh notification with a null element is raised after the stores are
            // emptied, not one notification per removed item.
            AddCollectionChangedEvent(method.Statements, System.ComponentModel.CollectionChangeAction.Refresh, new CodePrimitiveExpression(null), null);
        }

        /// <summary>
        /// Emits the enumerators: the generic one, and the non-generic one for IEnumerable.
        /// </summary>
        private void CreateGetEnumeratorMethod()
        {
            // Lists enumerate in list order, and other sets enumerate the table's values.
            CodeExpression items = _set.IsList ? _baseList : (CodeExpression)new CodePropertyReferenceExpression(_baseTable, "Values");

            CodeMemberMethod method = new CodeMemberMethod();
            _codeType.Members.Add(method);
            method.Name = "GetEnumerator";
            method.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            method.ReturnType = CodeDomUtilities.GetGenericType(typeof(IEnumerator<>), _set.ItemEntity.ClrFullTypeName);
            method.ImplementationTypes.Add(CodeDomUtilities.GetGenericType(typeof(IEnumerable<>), _set.ItemEntity.ClrFullTypeName));
            method.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(items, "GetEnumerator")));

            CodeMemberMethod nonGeneric = new CodeMemberMethod();
            _codeType.Members.Add(nonGeneric);
            nonGeneric.Name = "GetEnumerator";
            nonGeneric.ReturnType = new CodeTypeReference(typeof(IEnumerator));
            nonGeneric.PrivateImplementationType = new CodeTypeReference(typeof(IEnumerable));
            // The non-generic form calls this.GetEnumerator, which resolves to the public generic
            // method; the IEnumerator<T> it returns is also an IEnumerator.
            nonGeneric.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "GetEnumerator")));
        }

        /// <summary>
        /// Emits the indexers: by position for lists, by collection key for keyed collections.
        /// </summary>
        private void CreateIndexerProperties()
        {
            if (_set.IsList)
            {
                CodeMemberProperty indexer = new CodeMemberProperty();
                _codeType.Members.Add(indexer);
                indexer.Name = "Item";
                indexer.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                indexer.Type = new CodeTypeReference(_set.ItemEntity.ClrFullTypeName);
                indexer.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "index"));
                // The typed positional indexer is read-only, so items can only be changed through
                // the collection's own methods.
                indexer.HasSet = false;
                indexer.GetStatements.Add(new CodeMethodReturnStatement(new CodeIndexerExpression(_baseList, new CodeArgumentReferenceExpression("index"))));

                // IList.this[int]: reading goes to the typed indexer; writing is not supported.
                CodeMemberProperty listIndexer = new CodeMemberProperty();
                _codeType.Members.Add(listIndexer);
                listIndexer.Name = "Item";
                listIndexer.Type = new CodeTypeReference(typeof(object));
                listIndexer.PrivateImplementationType = new CodeTypeReference(typeof(IList));
                listIndexer.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "index"));
                // Reading through IList goes through this[index], which resolves to the public
                // typed indexer above.
                listIndexer.GetStatements.Add(new CodeMethodReturnStatement(new CodeIndexerExpression(new CodeThisReferenceExpression(), new CodeArgumentReferenceExpression("index"))));
                listIndexer.SetStatements.Add(new CodeThrowExceptionStatement(new CodeObjectCreateExpression(typeof(NotSupportedException))));

                CodeMemberProperty genericIndexer = new CodeMemberProperty();
                _codeType.Members.Add(genericIndexer);
                genericIndexer.Name = "Item";
                genericIndexer.Type = new CodeTypeReference(_set.ItemEntity.ClrFullTypeName);
                genericIndexer.PrivateImplementationType = CodeDomUtilities.GetGenericType(typeof(IList<>), _set.ItemEntity.ClrFullTypeName);
                genericIndexer.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "index"));
                genericIndexer.GetStatements.Add(new CodeMethodReturnStatement(new CodeIndexerExpression(new CodeThisReferenceExpression(), new CodeArgumentReferenceExpression("index"))));
                // IList<T> writes also throw, so neither interface offers a way to replace an item
                // by position.
                genericIndexer.SetStatements.Add(new CodeThrowExceptionStatement(new CodeObjectCreateExpression(typeof(NotSupportedException))));
            }

            if (_set.IsCollection)
            {
                CodeMemberProperty keyIndexer = new CodeMemberProperty();
                _codeType.Members.Add(keyIndexer);
                keyIndexer.Name = "Item";
                keyIndexer.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                keyIndexer.Type = new CodeTypeReference(_set.ItemEntity.ClrFullTypeName);
                keyIndexer.Parameters.Add(new CodeParameterDeclarationExpression(GetCollectionKeyPropertyTypeName(), "key"));
                keyIndexer.HasSet = false;
                // The key indexer's lookup is built by GetSmartIndexer over the table, not by a
                // plain indexer expression.
                keyIndexer.GetStatements.Add(new CodeMethodReturnStatement(GetSmartIndexer(_baseTable, new CodeArgumentReferenceExpression("key"))));
            }
        }

        /// <summary>
        /// Emits what a keyed collection needs beside its indexer: TryGetValue, which gives null
        /// for a missing key, and ContainsKey.
        /// </summary>
        private void CreateCollectionKeyProperty()
        {
            // List-only sets get neither method, because both read the key table.
            if (!_set.IsCollection)
                return;

            CodeMemberMethod tryGetValue = new CodeMemberMethod();
            _codeType.Members.Add(tryGetValue);
            tryGetValue.Name = "TryGetValue";
            tryGetValue.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            tryGetValue.ReturnType = new CodeTypeReference(_set.ItemEntity.ClrFullTypeName);
            tryGetValue.Parameters.Add(new CodeParameterDeclarationExpression(GetCollectionKeyPropertyTypeName(), "key"));
            CodeVariableDeclarationStatement item = new CodeVariableDeclarationStatement(_set.ItemEntity.ClrFullTypeName, "item");
            tryGetValue.Statements.Add(item);
            // The out variable receives the table's result; for a missing key it holds the default
            // value, and that value is returned.
            tryGetValue.Statements.Add(new CodeMethodInvokeExpression(_baseTable, "TryGetValue", new CodeArgumentReferenceExpression("key"), new CodeDirectionExpression(FieldDirection.Out, new CodeVariableReferenceExpression(item.Name))));
            tryGetValue.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(item.Name)));

            CodeMemberMethod containsKey = new CodeMemberMethod();
            _codeType.Members.Add(containsKey);
            containsKey.Name = "ContainsKey";
            containsKey.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            containsKey.ReturnType = new CodeTypeReference(typeof(bool));
            containsKey.Parameters.Add(new CodeParameterDeclarationExpression(GetCollectionKeyPropertyTypeName(), "key"));
            containsKey.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(_baseTable, "ContainsKey", new CodeArgumentReferenceExpression("key"))));
        }

        /// <summary>
        /// Adds the clearing of the collection a reader load fills, so the loaded rows replace the
        /// ones it held. A load that returns a light-weight list fills no collection of its own.
        /// </summary>
        internal static void AddClearCollections(CodeDomProducer codeDomProducer, CodeStatementCollection statements, Set set, bool returnsLightWeightList)
        {
            // Null statements always throw, even when the set is null; a null set or a
            // light-weight list returns without adding anything.
            if (statements == null)
                throw new ArgumentNullException("statements");

            if (set == null || returnsLightWeightList)
                return;

            // The call targets this, so these statements must sit inside a member of the
            // collection type itself.
            statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Clear"));
        }

        /// <summary>
        /// Emits a read-only property that returns the property of the backing list or table,
        /// seen as the given type.
        /// </summary>
        private CodeMemberProperty AddSimplePropertyGet(string name, Type type, CodeExpression baseProperty, CodeTypeReference castToType)
        {
            CodeMemberProperty property = new CodeMemberProperty();
            _codeType.Members.Add(property);
            property.Name = name;
            property.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            property.Type = new CodeTypeReference(type);
            property.HasSet = false;
            // For example, with name "Count", _baseList and ICollection, the emitted getter
            // returns ((ICollection)list).Count.
            property.GetStatements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(new CodeCastExpression(castToType, baseProperty), name)));
            return property;
        }

        /// <summary>
        /// Emits the explicit implementation of an interface property that forwards to the public
        /// property of the same name. Visual Basic needs one per interface.
        /// </summary>
        private void AddSimplePropertyOverride(string name, Type type, Type interfaceType)
        {
            CodeMemberProperty property = new CodeMemberProperty();
            _codeType.Members.Add(property);
            property.Name = name;
            property.Type = new CodeTypeReference(type);
            property.HasSet = false;
            property.PrivateImplementationType = new CodeTypeReference(interfaceType);
            // The getter reads this.name, so a public property with the same name and a compatible
            // type must exist on the generated type.
            property.GetStatements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), name)));
        }

        #endregion
    }
}
