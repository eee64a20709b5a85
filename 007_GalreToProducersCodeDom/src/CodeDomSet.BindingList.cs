/*
 * Generates, through System.CodeDom, the members that make a set class implement IBindingList and
 * IRaiseItemChangedEvents, or no members when IsBindingList rejects the set. Most list members
 * only forward to a non-serialized manager field, so sorting, searching, indexes and the Allow
 * flags come from that object. AddNew is built in full here: it creates an item, lets AddingNew
 * handlers replace it, can fill its key properties from the autoAddNew setting, adds it and stores
 * the position in the caller's addNewPos field. A field that starts at true backs
 * RaiseListChangedEvents, and that property gates OnListChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.CodeDom;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Rules;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers.CodeDom.Resources;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Provides the CodeDom generation of a CodeFluent set item.
    /// </summary>
    public sealed partial class CodeDomSet
    {
        #region AddBindingListImplementation
        /// <summary>
        /// Adds the <see cref="IBindingList" /> implementation to a CodeFluent set.
        /// </summary>
        /// <param name="codeDomProducer">The caller CodeDomProducer.</param>
        /// <param name="set">The set.</param>
        /// <param name="addNewPos">The position member.</param>
        /// <returns>
        /// The CodeDom type members.
        /// </returns>
        /// <exception cref="System.ArgumentNullException"><paramref name="codeDomProducer" /> is null.
        /// <para><paramref name="set" /> is null.</para><para><paramref name="addNewPos" /> is null.</para></exception>
        public static CodeTypeMember[] AddBindingListImplementation(CodeDomProducer codeDomProducer, Set set, CodeMemberField addNewPos)
        {
            // All three arguments are dereferenced below (LanguageCode, ItemEntity and
            // addNewPos.Name), so each is checked before any member is built.
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");
            if (set == null)
                throw new ArgumentNullException("set");
            if (addNewPos == null)
                throw new ArgumentNullException("addNewPos");

            // Members are appended when they are created, often before they are filled in. This
            // works because the list holds the same objects that later statements keep changing,
            // and the whole list becomes the returned array.
            List<CodeTypeMember> members = new List<CodeTypeMember>();

            // A set that IsBindingList rejects gets an empty array rather than null, so the caller
            // can iterate the result without a null check.
            if (!IsBindingList(set))
                return members.ToArray();

            // The manager field's name and type come from helpers keyed on the producer, the set
            // and its item entity. Every forwarding member below reaches the field through the
            // listManager expression.
            CodeMemberField bindingListManager = new CodeMemberField();
            CodeDomUtilities.AddNonSerializedAttribute(codeDomProducer.LanguageCode, bindingListManager);
            bindingListManager.Name = GetBindingListManagerFieldName(codeDomProducer, set);
            bindingListManager.Type = GetBindingListManagerType(set.ItemEntity);
            members.Add(bindingListManager);

            // This single expression object is the target of every forwarding call and property
            // read below. Changing the field's name therefore only needs a change where
            // bindingListManager.Name is set.
            CodeFieldReferenceExpression listManager = new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), bindingListManager.Name);

            #region IBindingList.AddIndex(PropertyDescriptor property)
            // AddIndex forwards its PropertyDescriptor argument to the manager method of the same
            // name. The member's own Name is reused as the target method name, so the two names
            // must stay identical.
            CodeMemberMethod addIndex = new CodeMemberMethod();
            members.Add(addIndex);
            addIndex.Name = "AddIndex";
            addIndex.Parameters.Add(new CodeParameterDeclarationExpression(typeof(PropertyDescriptor), "property"));
            addIndex.Statements.Add(new CodeMethodInvokeExpression(listManager, addIndex.Name,
                new CodeArgumentReferenceExpression("property")));

            // For C# the interface goes into ImplementationTypes. Other languages get it as
            // PrivateImplementationType, which CodeDom emits as an explicit interface member. The
            // same split is repeated for each IBindingList and IRaiseItemChangedEvents member
            // below, so a new member needs both branches.
            if (codeDomProducer.LanguageCode == LanguageCode.CSharp)
            {
                addIndex.ImplementationTypes.Add(new CodeTypeReference(typeof(IBindingList)));
            }
            else
            {
                addIndex.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));
            }
            #endregion

            #region RaiseListChangedEvents
            // Only the signature is set here; the getter and setter are added near the end, once
            // the backing field exists. Meanwhile AddNew, RaisesItemChangedEvents and
            // OnListChanged already refer to the property by its Name.
            CodeMemberProperty raiseListChangedEvents = new CodeMemberProperty();
            members.Add(raiseListChangedEvents);
            raiseListChangedEvents.Name = "RaiseListChangedEvents";
            raiseListChangedEvents.Attributes = MemberAttributes.Public;
            raiseListChangedEvents.Type = new CodeTypeReference(typeof(bool));
            raiseListChangedEvents.HasSet = true;
            #endregion

            #region AddingNew CodeMemberEvent
            // AddingNew is a public event of type AddingNewEventHandler. Like the manager field,
            // it is passed through AddNonSerializedAttribute for the target language.
            CodeMemberEvent addNewEvent = new CodeMemberEvent();
            members.Add(addNewEvent);
            CodeDomUtilities.AddNonSerializedAttribute(codeDomProducer.LanguageCode, addNewEvent);
            addNewEvent.Name = "AddingNew";
            addNewEvent.Type = new CodeTypeReference(typeof(AddingNewEventHandler));
            addNewEvent.Attributes = MemberAttributes.Public;

            // OnAddingNew is protected (Family). AddNew calls it with the args that wrap the item
            // it has just created.
            CodeMemberMethod raiseAddingNew = new CodeMemberMethod();
            members.Add(raiseAddingNew);
            raiseAddingNew.Name = "OnAddingNew";
            raiseAddingNew.Parameters.Add(new CodeParameterDeclarationExpression(typeof(AddingNewEventArgs), "e"));
            raiseAddingNew.Attributes = MemberAttributes.Family;
            
            // The event is invoked only when a handler is attached, with this as the sender and
            // the caller's args passed through unchanged.
            CodeConditionStatement addNewCondition = new CodeConditionStatement();
            raiseAddingNew.Statements.Add(addNewCondition);

            addNewCondition.Condition = new CodeBinaryOperatorExpression(
                new CodeEventReferenceExpression(new CodeThisReferenceExpression(), addNewEvent.Name),
                CodeBinaryOperatorType.IdentityInequality,
                CodeDomUtilities.CreateCodePrimitiveExpression(null));

            addNewCondition.TrueStatements.Add(
                new CodeDelegateInvokeExpression(new CodeEventReferenceExpression(new CodeThisReferenceExpression(), addNewEvent.Name)
              , new CodeThisReferenceExpression(), new CodeArgumentReferenceExpression("e")));
            #endregion

            #region AddNew(add)
            // AddNew returns object, as IBindingList requires. Its body works with a local typed
            // as the item entity's CLR type, so key properties can be assigned by name without
            // casts.
            CodeMemberMethod addNew = new CodeMemberMethod();
            members.Add(addNew);
            addNew.Name = "AddNew";
            addNew.ReturnType = new CodeTypeReference(typeof(object));
            if (codeDomProducer.LanguageCode == LanguageCode.CSharp)
            {
                addNew.ImplementationTypes.Add(new CodeTypeReference(typeof(IBindingList)));
            }
            else
            {
                addNew.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));
            }

            CodeVariableDeclarationStatement add = new CodeVariableDeclarationStatement(set.ItemEntity.ClrFullTypeName, "add");
            addNew.Statements.Add(add);
            // The create expression is kept on add.InitExpression. It is reused below when a
            // handler leaves NewObject null.
            add.InitExpression = CodeDomEntity.CreateEntityCreateExpression(codeDomProducer, set.ItemEntity, false, true, false);

            // The args start with NewObject set to the new item, and AddingNew handlers may
            // replace it. The value is then read back through a cast to the item type, so a
            // replacement of any other type makes the cast throw at run time.
            CodeVariableDeclarationStatement e = new CodeVariableDeclarationStatement(typeof(AddingNewEventArgs), "e",
                new CodeObjectCreateExpression(typeof(AddingNewEventArgs), new CodeVariableReferenceExpression(add.Name)));
            addNew.Statements.Add(e);
            addNew.Statements.Add(
                new CodeMethodInvokeExpression(
                    new CodeThisReferenceExpression(),
                    raiseAddingNew.Name,
                    new CodeVariableReferenceExpression(e.Name)));

            addNew.Statements.Add(
                    new CodeAssignStatement(
                        new CodeVariableReferenceExpression(add.Name),
                        new CodeCastExpression(set.ItemEntity.ClrFullTypeName,
                        new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(e.Name), "NewObject"))));

            // A null NewObject casts to null. In that case the item is created again with the same
            // initializer, so Add receives a created item rather than null.
            CodeConditionStatement newIfCondition = new CodeConditionStatement();
            addNew.Statements.Add(newIfCondition);
            newIfCondition.Condition
                = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(add.Name),
                    CodeBinaryOperatorType.IdentityEquality,
                    new CodePrimitiveExpression(null));
            newIfCondition.TrueStatements.Add(
                new CodeAssignStatement(new CodeVariableReferenceExpression(add.Name), add.InitExpression));

            // rlcev stays null unless the "rlce" attribute on the project element is true. After
            // Add, that null decides whether a saved value is written back.
            CodeVariableDeclarationStatement rlcev = null;
            bool rlce = XmlUtilities.GetAttribute(set.Project.Element, "rlce", Constants.ModelProducerNamespaceUri, false);
            // With "rlce" set, AddNew saves RaiseListChangedEvents into the local b and sets the
            // property to false, so OnListChanged returns early for changes raised during Add. For
            // example, true is saved, false holds during Add, and true is restored afterwards; an
            // earlier false stays false.
            if (rlce)
            {
                rlcev = new CodeVariableDeclarationStatement(
                    typeof(bool), "b", new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), raiseListChangedEvents.Name));
                addNew.Statements.Add(rlcev);
                addNew.Statements.Add(new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), raiseListChangedEvents.Name),
                     new CodePrimitiveExpression(false)));
            }

            // Rule calls and automatic keys are only emitted when MustAllowExternalCode is set.
            // Otherwise the item reaches Add with whatever values the initializer gave it.
            if (codeDomProducer.MustAllowExternalCode)
            {
                int ruleCount = 0;
                // Each enabled BeforeAddNew rule on the item entity becomes an instance call that
                // receives the local add, emitted before Add. ruleCount counts only enabled rules,
                // so a disabled rule neither emits a call nor suppresses the automatic keys below.
                foreach (Rule rule in set.ItemEntity.Rules.GetEntityEvents(EntityEventType.BeforeAddNew))
                {
                    if (codeDomProducer.IsEnabled(rule.Element))
                    {
                        CodeMethodInvokeExpression cse = CodeDomEntity.GetInstanceRuleInvokeExpression(
                            (EntityEventRule) rule.Instance, set, new CodeVariableReferenceExpression(add.Name));
                        UserData.SetCloneableMode(cse, UserData.ClonableMode.NotCloneable);

                        UserData.SetRule(cse, rule);

                        addNew.Statements.Add(cse);
                        ruleCount++;
                    }
                }

                // Keys are generated only when no enabled rule was emitted and the set is a
                // collection. Once this path is taken, a missing key value stops generation with
                // an exception instead of emitting an AddNew that leaves keys unassigned.
                if (ruleCount == 0 && set.IsCollection)
                {
                    CodeExpression key = null;
                    List<CodeExpression> keys = new List<CodeExpression>();

                    // The setting comes from the entity's "autoAddNew" attribute. It falls back to
                    // the project's "defaultAutoAddNew", which in turn falls back to
                    // Constants.AutoNewKey. The result of Nullify is what gets tested, and a null
                    // result skips every branch, so key stays null and the
                    // collectionKeyAddNewRuleNeeded exception follows.
                    string autoAddNew
                        = ConvertUtilities.Nullify(XmlUtilities.GetAttribute<string>(set.ItemEntity.Element, "autoAddNew",
                            Constants.ModelProducerNamespaceUri,
                                XmlUtilities.GetAttribute<string>(set.ItemEntity.Project.Element, "defaultAutoAddNew",
                                    Constants.ModelProducerNamespaceUri, Constants.AutoNewKey), null), true);
                    if (autoAddNew != null)
                    {
                        // The branch is chosen by the CLR full type name of CollectionKeyProperty.
                        // A type with no branch here, such as decimal, leaves key null and leads
                        // to the exception below.
                        if (set.ItemEntity.CollectionKeyProperty.ClrFullTypeName == typeof(string).FullName)
                        {
                            // For string keys, "newguid" in any letter case gives ToString called
                            // on the CreateNewGuid expression, evaluated when AddNew runs. Any
                            // other text is emitted as a string literal, so every added item gets
                            // that same text.
                            if (string.Compare(autoAddNew, "newguid", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                key = new CodeMethodInvokeExpression(CodeDomUtilities.CreateNewGuid(), "ToString");
                            }
                            else
                            {
                                key = new CodePrimitiveExpression(autoAddNew);
                            }
                        }
                        else if (set.ItemEntity.CollectionKeyProperty.ClrFullTypeName == typeof(Guid).FullName)
                        {
                            // Guid keys do not read the text of the setting; any non-null setting
                            // produces the CreateNewGuid expression.
                            key = CodeDomUtilities.CreateNewGuid();
                        }
                        else if (set.ItemEntity.CollectionKeyProperty.ClrFullTypeName == typeof(int).FullName)
                        {
                            // int.MaxValue works as a marker. It is set directly when autoAddNew
                            // equals Constants.AutoNewKey, and otherwise it is the second argument
                            // to ChangeType. Whenever i equals the marker afterwards, the key
                            // becomes the property's typed default plus one. For example, default
                            // 0 gives 1, while "25" gives 25.
                            int i;
                            if (autoAddNew == Constants.AutoNewKey)
                            {
                                i = int.MaxValue;
                            }
                            else
                            {
                                i = ConvertUtilities.ChangeType(autoAddNew, int.MaxValue);
                            }
                            if (i == int.MaxValue)
                            {
                                // The value is computed once, while code is generated, and emitted
                                // as a literal. Every item added through the generated AddNew
                                // therefore gets the same key.
                                i = 1 + ConvertUtilities.ChangeType<int>(set.ItemEntity.CollectionKeyProperty.TypedDefaultValue);
                            }
                            key = new CodePrimitiveExpression(i);
                        }
                        else if (set.ItemEntity.CollectionKeyProperty.ClrFullTypeName == typeof(long).FullName)
                        {
                            // The long, uint, ulong, ushort, byte and sbyte branches repeat the
                            // int logic, each with its own MaxValue marker. The narrow types cast
                            // the sum back to their own type; for example, a byte default of 9
                            // gives (byte)10.
                            long i;
                            if (autoAddNew == Constants.AutoNewKey)
                            {
                                i = long.MaxValue;
                            }
                            else
                            {
                                i = ConvertUtilities.ChangeType(autoAddNew, long.MaxValue);
                            }
                            if (i == long.MaxValue)
                            {
                                i = 1L + ConvertUtilities.ChangeType<long>(set.ItemEntity.CollectionKeyProperty.TypedDefaultValue);
                            }
                            key = new CodePrimitiveExpression(i);
                        }
                        else if (set.ItemEntity.CollectionKeyProperty.ClrFullTypeName == typeof(short).FullName)
                        {
                            // The short branch has no AutoNewKey comparison. The setting goes
                            // straight into ChangeType with short.MaxValue, and only an i equal to
                            // short.MaxValue switches to the default plus one.
                            short i = ConvertUtilities.ChangeType(autoAddNew, short.MaxValue);
                            if (i == short.MaxValue)
                            {
                                i = (short)(1 + ConvertUtilities.ChangeType<short>(set.ItemEntity.CollectionKeyProperty.TypedDefaultValue));
                            }
                            key = new CodePrimitiveExpression(i);
                        }
                        else if (set.ItemEntity.CollectionKeyProperty.ClrFullTypeName == typeof(uint).FullName)
                        {
                            uint i;
                            if (autoAddNew == Constants.AutoNewKey)
                            {
                                i = uint.MaxValue;
                            }
                            else
                            {
                                i = ConvertUtilities.ChangeType(autoAddNew, uint.MaxValue);
                            }
                            if (i == uint.MaxValue)
                            {
                                i = 1U + ConvertUtilities.ChangeType<uint>(set.ItemEntity.CollectionKeyProperty.TypedDefaultValue);
                            }
                            key = new CodePrimitiveExpression(i);
                        }
                        else if (set.ItemEntity.CollectionKeyProperty.ClrFullTypeName == typeof(ulong).FullName)
                        {
                            ulong i;
                            if (autoAddNew == Constants.AutoNewKey)
                            {
                                i = ulong.MaxValue;
                            }
                            else
                            {
                                i = ConvertUtilities.ChangeType(autoAddNew, ulong.MaxValue);
                            }
                            if (i == ulong.MaxValue)
                            {
                                i = 1UL + ConvertUtilities.ChangeType<ulong>(set.ItemEntity.CollectionKeyProperty.TypedDefaultValue);
                            }
                            key = new CodePrimitiveExpression(i);
                        }
                        else if (set.ItemEntity.CollectionKeyProperty.ClrFullTypeName == typeof(ushort).FullName)
                        {
                            ushort i;
                            if (autoAddNew == Constants.AutoNewKey)
                            {
                                i = ushort.MaxValue;
                            }
                            else
                            {
                                i = ConvertUtilities.ChangeType(autoAddNew, ushort.MaxValue);
                            }
                            if (i == ushort.MaxValue)
                            {
                                i = (ushort)(1 + ConvertUtilities.ChangeType<ushort>(set.ItemEntity.CollectionKeyProperty.TypedDefaultValue));
                            }
                            key = new CodePrimitiveExpression(i);
                        }
                        else if (set.ItemEntity.CollectionKeyProperty.ClrFullTypeName == typeof(byte).FullName)
                        {
                            byte i;
                            if (autoAddNew == Constants.AutoNewKey)
                            {
                                i = byte.MaxValue;
                            }
                            else
                            {
                                i = ConvertUtilities.ChangeType(autoAddNew, byte.MaxValue);
                            }
                            if (i == byte.MaxValue)
                            {
                                i = (byte)(1 + ConvertUtilities.ChangeType<byte>(set.ItemEntity.CollectionKeyProperty.TypedDefaultValue));
                            }
                            key = new CodePrimitiveExpression(i);
                        }
                        else if (set.ItemEntity.CollectionKeyProperty.ClrFullTypeName == typeof(sbyte).FullName)
                        {
                            sbyte i;
                            if (autoAddNew == Constants.AutoNewKey)
                            {
                                i = sbyte.MaxValue;
                            }
                            else
                            {
                                i = ConvertUtilities.ChangeType(autoAddNew, sbyte.MaxValue);
                            }
                            if (i == sbyte.MaxValue)
                            {
                                i = (sbyte)(1 + ConvertUtilities.ChangeType<sbyte>(set.ItemEntity.CollectionKeyProperty.TypedDefaultValue));
                            }
                            key = new CodePrimitiveExpression(i);
                        }
                        else if (set.ItemEntity.CollectionKeyProperty.ClrFullTypeName == typeof(DateTime).FullName)
                        {
                            // "now" and "utcnow" are matched case-insensitively and emit the
                            // CreateDateTimeNow or CreateDateTimeUtcNow expression. Any other text
                            // is converted while code is generated, with DateTime.MinValue as the
                            // ChangeType argument, and emitted as a constant.
                            if (string.Compare(autoAddNew, "now", true) == 0)
                            {
                                key = CodeDomUtilities.CreateDateTimeNow();
                            }
                            else if (string.Compare(autoAddNew, "utcnow", true) == 0)
                            {
                                key = CodeDomUtilities.CreateDateTimeUtcNow();
                            }
                            else
                            {
                                key = CodeDomUtilities.CreateCodePrimitiveExpression(ConvertUtilities.ChangeType(autoAddNew, DateTime.MinValue));
                            }
                        }

                        // keys is filled in KeyProperties order: the collection key property
                        // reuses key, and the others derive a value from the same autoAddNew text
                        // by their own type. The assignment loop reads keys by each property's
                        // position, so the two stay aligned only while every key property adds
                        // exactly one entry.
                        foreach (Property property in set.ItemEntity.KeyProperties)
                        {
                            if (property.IsCollectionKey)
                            {
                                keys.Add(key);
                            }
                            else if (property.ClrFullTypeName == typeof(string).FullName)
                            {
                                if (string.Compare(autoAddNew, "newguid", true) == 0)
                                {
                                    keys.Add(new CodeMethodInvokeExpression(CodeDomUtilities.CreateNewGuid(), "ToString"));
                                }
                                else
                                {
                                    keys.Add(new CodePrimitiveExpression(autoAddNew));
                                }
                            }
                            else if (property.ClrFullTypeName == typeof(Guid).FullName)
                            {
                                keys.Add(CodeDomUtilities.CreateNewGuid());
                            }
                            else if (property.ClrFullTypeName == typeof(int).FullName)
                            {
                                // Key properties other than the collection key use -1 as the
                                // marker instead of MaxValue, and only int, long, short and sbyte
                                // are handled this way. An explicit "-1" setting is treated like
                                // AutoNewKey; for example, an int default of 0 gives key 1.
                                int i;
                                if (autoAddNew == Constants.AutoNewKey)
                                {
                                    i = -1;
                                }
                                else
                                {
                                    i = ConvertUtilities.ChangeType(autoAddNew, -1);
                                }
                                if (i == -1)
                                {
                                    i = 1 + ConvertUtilities.ChangeType<int>(property.TypedDefaultValue);
                                }
                                keys.Add(new CodePrimitiveExpression(i));
                            }
                            else if (property.ClrFullTypeName == typeof(long).FullName)
                            {
                                long i;
                                if (autoAddNew == Constants.AutoNewKey)
                                {
                                    i = -1;
                                }
                                else
                                {
                                    i = ConvertUtilities.ChangeType(autoAddNew, -1L);
                                }
                                if (i == -1)
                                {
                                    i = 1L + ConvertUtilities.ChangeType<long>(property.TypedDefaultValue);
                                }
                                keys.Add(new CodePrimitiveExpression(i));
                            }
                            else if (property.ClrFullTypeName == typeof(short).FullName)
                            {
                                short i;
                                if (autoAddNew == Constants.AutoNewKey)
                                {
                                    i = -1;
                                }
                                else
                                {
                                    i = ConvertUtilities.ChangeType(autoAddNew, (short)-1);
                                }
                                if (i == -1)
                                {
                                    i = (short)(1 + ConvertUtilities.ChangeType<short>(property.TypedDefaultValue));
                                }
                                keys.Add(new CodePrimitiveExpression(i));
                            }
                            else if (property.ClrFullTypeName == typeof(sbyte).FullName)
                            {
                                sbyte i;
                                if (autoAddNew == Constants.AutoNewKey)
                                {
                                    i = -1;
                                }
                                else
                                {
                                    i = ConvertUtilities.ChangeType(autoAddNew, (sbyte)-1);
                                }
                                if (i == -1)
                                {
                                    i = (sbyte)(1 + ConvertUtilities.ChangeType<sbyte>(property.TypedDefaultValue));
                                }
                                keys.Add(new CodePrimitiveExpression(i));
                            }
                            else if (property.ClrFullTypeName == typeof(DateTime).FullName)
                            {
                                // DateTime key properties follow the same "now", "utcnow" and
                                // constant rules as a DateTime collection key.
                                if (string.Compare(autoAddNew, "now", true) == 0)
                                {
                                    keys.Add(CodeDomUtilities.CreateDateTimeNow());
                                }
                                else if (string.Compare(autoAddNew, "utcnow", true) == 0)
                                {
                                    keys.Add(CodeDomUtilities.CreateDateTimeUtcNow());
                                }
                                else
                                {
                                    keys.Add(CodeDomUtilities.CreateCodePrimitiveExpression(ConvertUtilities.ChangeType(autoAddNew, DateTime.MinValue)));
                                }
                            }
                        }
                    }

                    // key is null here when autoAddNew came out null or when the collection key's
                    // type matched no branch above.
                    if (key == null)
                    {
                        throw new CodeFluentCodeDomProducerException(SR.GetString(
                            "collectionKeyAddNewRuleNeeded", set.ItemEntity.ClrFullTypeName, set.ItemEntity.CollectionKeyProperty.ClrFullTypeName));
                    }
                    // Each key property needs a generated value. An empty list means no key
                    // property received a value, or auto keys are turned off.
                    if (keys.Count == 0)
                    {
                        throw new CodeFluentCodeDomProducerException(SR.GetString(
                            "keyAddNewRuleNeeded", set.ItemEntity.ClrFullTypeName));
                    }

                    // The collection key is assigned first, from key. The loop below then assigns
                    // the remaining key properties and skips the collection key, which is already
                    // set.
                    addNew.Statements.Add(
                        new CodeAssignStatement(
                            new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(add.Name), set.ItemEntity.CollectionKeyProperty.Name), key));

                    // index advances for every key property, including the skipped collection key.
                    // It therefore always equals the property's position in KeyProperties, which
                    // is also its slot in keys.
                    int index = 0;
                    foreach (Property property in set.ItemEntity.KeyProperties)
                    {
                        if (!property.IsCollectionKey)
                        {
                            addNew.Statements.Add(
                                new CodeAssignStatement(
                                    new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(add.Name), property.Name), keys[index]));

                        }
                        index++;
                    }
                }
            }

            // The result of Add goes into the addNewPos field that the caller passed in. This
            // statement follows the AddingNew event, the rule calls and the key assignments, so
            // the item is complete when it is added.
            addNew.Statements.Add(
                new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), addNewPos.Name),
                    new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Add", new CodeVariableReferenceExpression(add.Name))));

            // The saved value is written back only on the "rlce" path, and only after Add. This
            // way the list changes raised by Add stay suppressed.
            if (rlcev != null)
            {
                addNew.Statements.Add(new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), raiseListChangedEvents.Name),
                        new CodeVariableReferenceExpression(rlcev.Name)));
            }
            // The returned object is the item after any replacement by an AddingNew handler, which
            // is not necessarily the one first created.
            addNew.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(add.Name)));
            #endregion

            #region ApplySort(property, direction)
            // ApplySort passes property and direction unchanged to the manager's ApplySort; the
            // generated method keeps no sort state of its own.
            CodeMemberMethod applySort = new CodeMemberMethod();
            members.Add(applySort);
            applySort.Name = "ApplySort";
            applySort.Parameters.Add(new CodeParameterDeclarationExpression(typeof(PropertyDescriptor), "property"));
            applySort.Parameters.Add(new CodeParameterDeclarationExpression(typeof(ListSortDirection), "direction"));

            applySort.Statements.Add(new CodeMethodInvokeExpression(listManager, applySort.Name,
                new CodeArgumentReferenceExpression("property"),
                new CodeArgumentReferenceExpression("direction")));

            if (codeDomProducer.LanguageCode == LanguageCode.CSharp)
            {
                applySort.ImplementationTypes.Add(new CodeTypeReference(typeof(IBindingList)));
            }
            else
            {
                applySort.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));
            }
            #endregion

            #region Find(property, key)
            // Find returns the manager's int result as it is, so a miss is reported by whatever
            // value the manager uses.
            CodeMemberMethod find = new CodeMemberMethod();
            members.Add(find);
            find.Name = "Find";
            find.Parameters.Add(new CodeParameterDeclarationExpression(typeof(PropertyDescriptor), "property"));
            find.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object), "key"));
            find.ReturnType = new CodeTypeReference(typeof(int));
            find.Statements.Add(new CodeMethodReturnStatement(
                new CodeMethodInvokeExpression(listManager, find.Name,
                    new CodeArgumentReferenceExpression("property"),
                    new CodeArgumentReferenceExpression("key"))));

            if (codeDomProducer.LanguageCode == LanguageCode.CSharp)
            {
                find.ImplementationTypes.Add(new CodeTypeReference(typeof(IBindingList)));
            }
            else
            {
                find.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));
            }
            #endregion

            #region RemoveIndex(property)
            // RemoveIndex and RemoveSort mirror AddIndex and ApplySort: each is a single
            // forwarding call named after the member.
            CodeMemberMethod removeIndex = new CodeMemberMethod();
            members.Add(removeIndex);
            removeIndex.Name = "RemoveIndex";
            removeIndex.Parameters.Add(new CodeParameterDeclarationExpression(typeof(PropertyDescriptor), "property"));
            removeIndex.Statements.Add(new CodeMethodInvokeExpression(listManager, removeIndex.Name,
                new CodeArgumentReferenceExpression("property")));

            if (codeDomProducer.LanguageCode == LanguageCode.CSharp)
            {
                removeIndex.ImplementationTypes.Add(new CodeTypeReference(typeof(IBindingList)));
            }
            else
            {
                removeIndex.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));
            }
            #endregion

            #region RemoveSort()
            CodeMemberMethod removeSort = new CodeMemberMethod();
            members.Add(removeSort);
            removeSort.Name = "RemoveSort";
            removeSort.Statements.Add(new CodeMethodInvokeExpression(listManager, removeSort.Name));

            if (codeDomProducer.LanguageCode == LanguageCode.CSharp)
            {
                removeSort.ImplementationTypes.Add(new CodeTypeReference(typeof(IBindingList)));
            }
            else
            {
                removeSort.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));
            }
            #endregion

            #region IBindingList.AllowEdit
            // AllowEdit sets Private attributes explicitly, while the other properties keep the
            // CodeMemberProperty defaults. Either way, its getter only reads the manager's
            // AllowEdit.
            CodeMemberProperty allowEdit = new CodeMemberProperty();
            allowEdit.Attributes = MemberAttributes.Private;
            members.Add(allowEdit);
            allowEdit.Name = "AllowEdit";
            allowEdit.HasSet = false;
            allowEdit.Type = new CodeTypeReference(typeof(bool));
            allowEdit.GetStatements.Add(new CodeMethodReturnStatement(
                new CodePropertyReferenceExpression(listManager, allowEdit.Name)));

            if (codeDomProducer.LanguageCode == LanguageCode.CSharp)
            {
                allowEdit.ImplementationTypes.Add(new CodeTypeReference(typeof(IBindingList)));
            }
            else
            {
                allowEdit.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));
            }
            #endregion

            #region IBindingList.AllowNew
            // AllowNew, AllowRemove, IsSorted, SortDirection, SortProperty, SupportsSearching and
            // SupportsSorting are read-only. Each getter returns the manager property whose name
            // matches the member's Name.
            CodeMemberProperty allowNew = new CodeMemberProperty();
            members.Add(allowNew);
            allowNew.Name = "AllowNew";
            allowNew.HasSet = false;
            allowNew.Type = new CodeTypeReference(typeof(bool));
            allowNew.GetStatements.Add(new CodeMethodReturnStatement(
                new CodePropertyReferenceExpression(listManager, allowNew.Name)));

            if (codeDomProducer.LanguageCode == LanguageCode.CSharp)
            {
                allowNew.ImplementationTypes.Add(new CodeTypeReference(typeof(IBindingList)));
            }
            else
            {
                allowNew.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));
            }
            #endregion

            #region IBindingList.AllowRemove
            CodeMemberProperty allowRemove = new CodeMemberProperty();
            members.Add(allowRemove);
            allowRemove.Name = "AllowRemove";
            allowRemove.HasSet = false;
            allowRemove.Type = new CodeTypeReference(typeof(bool));
            allowRemove.GetStatements.Add(new CodeMethodReturnStatement(
                new CodePropertyReferenceExpression(listManager, allowRemove.Name)));

            if (codeDomProducer.LanguageCode == LanguageCode.CSharp)
            {
                allowRemove.ImplementationTypes.Add(new CodeTypeReference(typeof(IBindingList)));
            }
            else
            {
                allowRemove.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));
            }
            #endregion

            #region IBindingList.IsSorted
            CodeMemberProperty isSorted = new CodeMemberProperty();
            members.Add(isSorted);
            isSorted.Name = "IsSorted";
            isSorted.HasSet = false;
            isSorted.Type = new CodeTypeReference(typeof(bool));
            isSorted.GetStatements.Add(new CodeMethodReturnStatement(
                new CodePropertyReferenceExpression(listManager, isSorted.Name)));

            if (codeDomProducer.LanguageCode == LanguageCode.CSharp)
            {
                isSorted.ImplementationTypes.Add(new CodeTypeReference(typeof(IBindingList)));
            }
            else
            {
                isSorted.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));
            }
            #endregion

            #region IBindingList.SortDirection
            CodeMemberProperty sortDirection = new CodeMemberProperty();
            members.Add(sortDirection);
            sortDirection.Name = "SortDirection";
            sortDirection.HasSet = false;
            sortDirection.Type = new CodeTypeReference(typeof(ListSortDirection));
            sortDirection.GetStatements.Add(new CodeMethodReturnStatement(
                new CodePropertyReferenceExpression(listManager, sortDirection.Name)));

            if (codeDomProducer.LanguageCode == LanguageCode.CSharp)
            {
                sortDirection.ImplementationTypes.Add(new CodeTypeReference(typeof(IBindingList)));
            }
            else
            {
                sortDirection.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));
            }
            #endregion

            #region IBindingList.SortProperty
            CodeMemberProperty sortProperty = new CodeMemberProperty();
            members.Add(sortProperty);
            sortProperty.Name = "SortProperty";
            sortProperty.HasSet = false;
            sortProperty.Type = new CodeTypeReference(typeof(PropertyDescriptor));
            sortProperty.GetStatements.Add(new CodeMethodReturnStatement(
                new CodePropertyReferenceExpression(listManager, sortProperty.Name)));

            if (codeDomProducer.LanguageCode == LanguageCode.CSharp)
            {
                sortProperty.ImplementationTypes.Add(new CodeTypeReference(typeof(IBindingList)));
            }
            else
            {
                sortProperty.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));
            }
            #endregion

            #region IBindingList.SupportsChangeNotification
            CodeMemberProperty supportsChangeNotification = new CodeMemberProperty();
            members.Add(supportsChangeNotification);
            supportsChangeNotification.Name = "SupportsChangeNotification";
            supportsChangeNotification.HasSet = false;
            supportsChangeNotification.Type = new CodeTypeReference(typeof(bool));
            // SupportsChangeNotification is answered with a constant true instead of a manager
            // value. The set raises ListChanged itself, through OnListChanged below.
            supportsChangeNotification.GetStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(true)));

            if (codeDomProducer.LanguageCode == LanguageCode.CSharp)
            {
                supportsChangeNotification.ImplementationTypes.Add(new CodeTypeReference(typeof(IBindingList)));
            }
            else
            {
                supportsChangeNotification.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));
            }
            #endregion

            #region IBindingList.SupportsSearching
            CodeMemberProperty supportsSearching = new CodeMemberProperty();
            members.Add(supportsSearching);
            supportsSearching.Name = "SupportsSearching";
            supportsSearching.HasSet = false;
            supportsSearching.Type = new CodeTypeReference(typeof(bool));
            supportsSearching.GetStatements.Add(new CodeMethodReturnStatement(
                new CodePropertyReferenceExpression(listManager, supportsSearching.Name)));

            if (codeDomProducer.LanguageCode == LanguageCode.CSharp)
            {
                supportsSearching.ImplementationTypes.Add(new CodeTypeReference(typeof(IBindingList)));
            }
            else
            {
                supportsSearching.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));
            }
            #endregion

            #region IBindingList.SupportsSorting
            CodeMemberProperty supportsSorting = new CodeMemberProperty();
            members.Add(supportsSorting);
            supportsSorting.Name = "SupportsSorting";
            supportsSorting.HasSet = false;
            supportsSorting.Type = new CodeTypeReference(typeof(bool));
            supportsSorting.GetStatements.Add(new CodeMethodReturnStatement(
                new CodePropertyReferenceExpression(listManager, supportsSorting.Name)));

            if (codeDomProducer.LanguageCode == LanguageCode.CSharp)
            {
                supportsSorting.ImplementationTypes.Add(new CodeTypeReference(typeof(IBindingList)));
            }
            else
            {
                supportsSorting.PrivateImplementationType = new CodeTypeReference(typeof(IBindingList));
            }
            #endregion

            #region IRaiseItemChangedEvents.RaisesItemChangedEvents
            // RaisesItemChangedEvents returns the RaiseListChangedEvents property. Turning list
            // change events off therefore also reports that item change events are not raised.
            CodeMemberProperty raisesItemChangedEvents = new CodeMemberProperty();
            members.Add(raisesItemChangedEvents);
            raisesItemChangedEvents.Name = "RaisesItemChangedEvents";
            raisesItemChangedEvents.Type = new CodeTypeReference(typeof(bool));
            raisesItemChangedEvents.HasSet = false;
            raisesItemChangedEvents.GetStatements.Add(new CodeMethodReturnStatement(
                new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), raiseListChangedEvents.Name)));

            if (codeDomProducer.LanguageCode == LanguageCode.CSharp)
            {
                raisesItemChangedEvents.ImplementationTypes.Add(new CodeTypeReference(typeof(IRaiseItemChangedEvents)));
            }
            else
            {
                raisesItemChangedEvents.PrivateImplementationType = new CodeTypeReference(typeof(IRaiseItemChangedEvents));
            }
            #endregion

            #region raiseListChangedEvents
            // The backing field starts at true, so a new set raises ListChanged until told
            // otherwise. Its name comes from PrivateMemberCamel applied to the property name, and
            // its type is copied from the property.
            CodeMemberField raiseListChangedEventsField = new CodeMemberField();
            members.Add(raiseListChangedEventsField);
            raiseListChangedEventsField.InitExpression = new CodePrimitiveExpression(true);           
            raiseListChangedEventsField.Name = ConvertUtilities.PrivateMemberCamel(raiseListChangedEvents.Name);
            raiseListChangedEventsField.Type = raiseListChangedEvents.Type;
            // The getter and setter are attached here even though the property joined members at
            // the start. Because the list holds that same object, filling it late still shapes the
            // emitted member.
            raiseListChangedEvents.GetStatements.Add(new CodeMethodReturnStatement(
                new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), raiseListChangedEventsField.Name)));
            raiseListChangedEvents.SetStatements.Add(new CodeAssignStatement(
                new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), raiseListChangedEventsField.Name),
                new CodePropertySetValueReferenceExpression()));
            #endregion

            #region ListChanged CodeMemberEvent
            // ListChanged is declared on the set with the non-serialized treatment. Unlike the
            // other interface members, it gets IBindingList in ImplementationTypes whatever the
            // language.
            CodeMemberEvent listChangedEvent = new CodeMemberEvent();
            members.Add(listChangedEvent);
            CodeDomUtilities.AddNonSerializedAttribute(codeDomProducer.LanguageCode, listChangedEvent);
            listChangedEvent.Name = "ListChanged";
            listChangedEvent.Type = new CodeTypeReference(typeof(ListChangedEventHandler));
            listChangedEvent.Attributes = MemberAttributes.Public;
            listChangedEvent.ImplementationTypes.Add(typeof(IBindingList));

            #endregion

            #region OnListChanged(e)
            // OnListChanged is protected and is the one place that raises ListChanged. It throws
            // when e is null and then passes two early-return checks.
            CodeMemberMethod onListChanged = new CodeMemberMethod();
            members.Add(onListChanged);
            onListChanged.Name = "OnListChanged";
            onListChanged.Attributes = MemberAttributes.Family;
            onListChanged.Parameters.Add(new CodeParameterDeclarationExpression(typeof(ListChangedEventArgs), "e"));
            onListChanged.Statements.Add(CodeDomUtilities.CreateParameterThrowIfNull("e"));

            // First check: nothing is raised while RaiseListChangedEvents is false, and that
            // includes Reset notifications.
            CodeConditionStatement rlce1 = new CodeConditionStatement();
            onListChanged.Statements.Add(rlce1);
            rlce1.Condition = new CodeBinaryOperatorExpression(
                new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), raiseListChangedEvents.Name),
                CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(false));
            rlce1.TrueStatements.Add(new CodeMethodReturnStatement());

            // Second check: a change that is not Reset and has NewIndex below zero is dropped. For
            // example, ItemChanged with NewIndex -1 returns here, while Reset with NewIndex -1
            // goes on.
            CodeConditionStatement rlce2 = new CodeConditionStatement();
            onListChanged.Statements.Add(rlce2);
            rlce2.Condition = new CodeBinaryOperatorExpression(
                new CodeBinaryOperatorExpression(
                    new CodeBinaryOperatorExpression(
                        new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression("e"), "ListChangedType"), CodeBinaryOperatorType.ValueEquality,
                        CodeDomUtilities.GetEnumValueExpression(typeof(ListChangedType), ListChangedType.Reset.ToString())),
                            CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(false)), CodeBinaryOperatorType.BooleanAnd,
                    new CodeBinaryOperatorExpression(
                        new CodePropertyReferenceExpression(new CodeArgumentReferenceExpression("e"), "NewIndex"),
                            CodeBinaryOperatorType.LessThan, new CodePrimitiveExpression(0)));
            rlce2.TrueStatements.Add(new CodeMethodReturnStatement());

            // h invokes ListChanged only when a handler is attached, with this as the sender and e
            // passed through.
            CodeConditionStatement h = new CodeConditionStatement();
            onListChanged.Statements.Add(h);
            h.Condition = new CodeBinaryOperatorExpression(
                new CodeEventReferenceExpression(new CodeThisReferenceExpression(), listChangedEvent.Name),
                CodeBinaryOperatorType.IdentityInequality,
                CodeDomUtilities.CreateCodePrimitiveExpression(null));
            h.TrueStatements.Add(
                new CodeDelegateInvokeExpression(new CodeEventReferenceExpression(new CodeThisReferenceExpression(), listChangedEvent.Name)
              , new CodeThisReferenceExpression(), new CodeArgumentReferenceExpression("e")));
            #endregion

            // Each member was added when it was created, so the array lists the manager field,
            // events, methods and properties in that creation order.
            return members.ToArray();
        }
        #endregion
    }
}
