/*
 * Builds the CodeDom members of an entity class that concern events and ordering: the
 * property-changed switch and its raiser, the entity-action raiser, the key-changed event used by
 * keyed collections, and the typed and untyped CompareTo. Each public static builder takes the
 * producer and model entity and returns members, so it can also serve types other than the current
 * entity, such as sets or proxies. The private instance wrappers pass the stored producer and
 * entity and add the result to the type being built. The three event-raising methods share
 * AddRaiseEvent, which emits a null test on the event before invoking it with this as sender.
 */
namespace GalreTo.Producers.CodeDom
{
    using System;
    using System.CodeDom;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using GalreTo.Model;
    using GalreTo.Runtime;
    using GalreTo.Runtime.ServiceModel;
    using GalreTo.Runtime.Utilities;

    public sealed partial class CodeDomEntity
    {
        /// <summary>
        /// Builds the RaisePropertyChangedEvents property with its backing field (default true)
        /// and the protected OnPropertyChanged(PropertyChangedEventArgs e) method that raises the
        /// given event unless RaisePropertyChangedEvents is false. Sets call it with a null
        /// entity.
        /// </summary>
        public static CodeTypeMember[] CreateOnPropertyChangedMembers(CodeDomProducer codeDomProducer, Entity entity, CodeMemberEvent evt)
        {
            // The entity argument is never read here, so only these two are validated.
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");
            if (evt == null)
                throw new ArgumentNullException("evt");

            List<CodeTypeMember> members = new List<CodeTypeMember>();
            CodeMemberProperty raise = new CodeMemberProperty();
            members.Add(raise);
            // The name comes from a producer setting, and the generated OnPropertyChanged refers
            // to raise.Name rather than a literal, keeping the two in step.
            raise.Name = codeDomProducer.RaisePropertyChangedEventsPropertyName;
            // Final stops the CodeDom C# generator from emitting the property as virtual.
            raise.Attributes = MemberAttributes.Public | MemberAttributes.Final;
            raise.Type = new CodeTypeReference(typeof(bool));
            CodeDomUtilities.AddBrowsableAttribute(raise, false);

            CodeMemberField field = new CodeMemberField(typeof(bool), ConvertUtilities.PrivateMemberCamel(raise.Name));
            members.Add(field);
            // Starts as true, so a new instance raises change events until the switch is turned
            // off.
            field.InitExpression = new CodePrimitiveExpression(true);
            CodeDomUtilities.AddNonSerializedAttribute(codeDomProducer.LanguageCode, field);

            raise.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name)));
            raise.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), field.Name), new CodePropertySetValueReferenceExpression()));

            CodeMemberMethod onPropertyChanged = new CodeMemberMethod();
            members.Add(onPropertyChanged);
            onPropertyChanged.Name = "OnPropertyChanged";
            // Family without Final is emitted by the C# generator as protected virtual, so derived
            // classes can override the raiser; the same holds for OnEntityAction and
            // OnCollectionKeyChanged.
            onPropertyChanged.Attributes = MemberAttributes.Family;
            onPropertyChanged.Parameters.Add(new CodeParameterDeclarationExpression(typeof(PropertyChangedEventArgs), "e"));
            // With the switch off the generated method returns before any handler runs; otherwise
            // e reaches the handlers unchanged.
            onPropertyChanged.Statements.Add(new CodeConditionStatement(
                new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), raise.Name), CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(false)),
                new CodeMethodReturnStatement()));
            // Only the name of the passed event is used, so the caller decides which declared
            // event is raised.
            AddRaiseEvent(onPropertyChanged.Statements, evt, new CodeArgumentReferenceExpression("e"));

            return members.ToArray();
        }

        private void CreateOnEntityChangeMethod(CodeMemberEvent evt)
        {
            _codeType.Members.Add(CreateOnEntityChangeMethod(_codeDomProducer, _entity, evt));
        }

        /// <summary>
        /// Builds the protected OnEntityAction(e) method that raises the EntityAction event; null
        /// for a light-weight entity, which has no such event.
        /// </summary>
        public static CodeMemberMethod CreateOnEntityChangeMethod(CodeDomProducer codeDomProducer, Entity entity, CodeMemberEvent evt)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (evt == null)
                throw new ArgumentNullException("evt");

            // Returns null rather than an empty value; callers must handle it.
            if (entity.IsLightWeight)
                return null;

            CodeMemberMethod onEntityAction = new CodeMemberMethod();
            onEntityAction.Name = "OnEntityAction";
            onEntityAction.Attributes = MemberAttributes.Family;
            onEntityAction.Parameters.Add(new CodeParameterDeclarationExpression(typeof(GalreToEntityActionEventArgs), "e"));
            AddRaiseEvent(onEntityAction.Statements, evt, new CodeArgumentReferenceExpression("e"));
            return onEntityAction;
        }

        /// <summary>
        /// Emits, for an entity held by keyed collections, the KeyChanged event and the
        /// OnCollectionKeyChanged(oldKey) method the key setter calls. The collections listen to
        /// the event to move the entity to its new key; an entity-typed key is seen through its
        /// EntityKey string, as the collections key it.
        /// </summary>
        private void CreateOnKeyChangedMethods()
        {
            _codeType.Members.AddRange(CreateOnKeyChangedMethods(_codeDomProducer, _entity, false));
        }

        /// <summary>
        /// Builds the KeyChanged event and the OnCollectionKeyChanged(oldKey) method of an entity
        /// held by keyed collections (none for other entities). A service proxy gets the same
        /// members, its collections keeping their items by key the same way.
        /// </summary>
        public static CodeTypeMember[] CreateOnKeyChangedMethods(CodeDomProducer codeDomProducer, Entity entity, bool proxy)
        {
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");
            if (entity == null)
                throw new ArgumentNullException("entity");

            List<CodeTypeMember> members = new List<CodeTypeMember>();
            Property keyProperty = entity.CollectionKeyProperty;
            // No members for project-derived entities, for entities without a collection key
            // property, or when the entity has no set.
            if (entity.IsProjectDerived || keyProperty == null || entity.SetType == SetType.None)
                return members.ToArray();

            // True when the key property points to another project entity; the event then carries
            // string keys instead of entity references.
            bool entityKey = keyProperty.ProjectEntity != null;
            // For example, a key property of type System.Int32 gives
            // KeyChangedEventArgs<System.Int32>, while a key property that refers to an entity
            // gives KeyChangedEventArgs<System.String>.
            string keyTypeName = entityKey ? typeof(string).FullName : keyProperty.ClrFullTypeName;
            CodeTypeReference argsType = CodeDomUtilities.GetGenericType(typeof(KeyChangedEventArgs<>), keyTypeName);

            CodeMemberEvent keyChanged = new CodeMemberEvent();
            members.Add(keyChanged);
            CodeDomUtilities.AddNonSerializedAttribute(codeDomProducer.LanguageCode, keyChanged);
            keyChanged.Name = "KeyChanged";
            keyChanged.Attributes = MemberAttributes.Public;
            keyChanged.Type = CodeDomUtilities.GetGenericType(typeof(EventHandler<>), argsType);

            CodeMemberMethod onKeyChanged = new CodeMemberMethod();
            members.Add(onKeyChanged);
            onKeyChanged.Name = "OnCollectionKeyChanged";
            onKeyChanged.Attributes = MemberAttributes.Family;
            // The parameter keeps the key property's own type even when the event carries strings,
            // so the key setter can pass its previous value as is.
            onKeyChanged.Parameters.Add(new CodeParameterDeclarationExpression(keyProperty.ClrFullTypeName, "oldKey"));

            CodeExpression oldKey = new CodeArgumentReferenceExpression("oldKey");
            CodeExpression newKey = new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), keyProperty.Name);
            if (entityKey)
            {
                // The local starts as null, so a null old key reaches the event arguments as null
                // instead of having EntityKey read from it.
                CodeVariableDeclarationStatement oldEntityKey = new CodeVariableDeclarationStatement(typeof(string), "oldEntityKey", new CodePrimitiveExpression(null));
                onKeyChanged.Statements.Add(oldEntityKey);
                onKeyChanged.Statements.Add(new CodeConditionStatement(
                    new CodeBinaryOperatorExpression(oldKey, CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null)),
                    new CodeAssignStatement(new CodeVariableReferenceExpression(oldEntityKey.Name), new CodePropertyReferenceExpression(oldKey, "EntityKey"))));
                // From here both expressions are strings: the old one from the local, the new one
                // from this.Key.EntityKey, matching the string type argument chosen above.
                oldKey = new CodeVariableReferenceExpression(oldEntityKey.Name);
                newKey = new CodePropertyReferenceExpression(newKey, "EntityKey");
            }
            // Generates new KeyChangedEventArgs<T>(oldKey, newKey) as the event argument; the new
            // key is always read from the property, so the setter must assign it before calling
            // this method.
            AddRaiseEvent(onKeyChanged.Statements, keyChanged, new CodeObjectCreateExpression(argsType, oldKey, newKey));
            return members.ToArray();
        }

        /// <summary>
        /// Emits CompareTo for an entity with a comparer property: a null entity sorts first, and
        /// two entities compare by the comparer property with the default comparer of its type.
        /// </summary>
        private void CreateCompareToMethods()
        {
            _codeType.Members.AddRange(CreateCompareToMethods(_codeDomProducer, _entity));
        }

        /// <summary>
        /// Builds CompareTo for an entity with a comparer property (none for other entities).
        /// </summary>
        public static CodeTypeMember[] CreateCompareToMethods(CodeDomProducer codeDomProducer, Entity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");

            List<CodeTypeMember> members = new List<CodeTypeMember>();
            Property comparer = entity.ComparerProperty;
            // Project-derived entities get no CompareTo, like entities without a comparer
            // property.
            if (comparer == null || entity.IsProjectDerived)
                return members.ToArray();

            CodeMemberMethod compareTo = new CodeMemberMethod();
            members.Add(compareTo);
            compareTo.Name = "CompareTo";
            compareTo.Attributes = MemberAttributes.Public;
            compareTo.ReturnType = new CodeTypeReference(typeof(int));
            compareTo.Parameters.Add(new CodeParameterDeclarationExpression(entity.ClrFullTypeName, "other"));
            // Declares the method as the implementation of IComparable<T> for the entity's own
            // type.
            compareTo.ImplementationTypes.Add(CodeDomUtilities.GetGenericType(typeof(IComparable<>), entity.ClrFullTypeName));

            CodeExpression other = new CodeArgumentReferenceExpression("other");
            // A struct parameter cannot be null, so the null test is emitted only for classes; a
            // null other returns 1, placing this after null.
            if (!IsStruct(entity))
            {
                compareTo.Statements.Add(new CodeConditionStatement(
                    new CodeBinaryOperatorExpression(other, CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null)),
                    new CodeMethodReturnStatement(new CodePrimitiveExpression(1))));
            }
            // Generates Comparer<P>.Default.Compare(this.X, other.X), where P and X are the
            // comparer property's type and name; for example, string values "b" and "a" yield a
            // positive result.
            compareTo.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(
                new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(CodeDomUtilities.GetGenericType(typeof(Comparer<>), comparer.ClrFullTypeName)), "Default"),
                "Compare",
                new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), comparer.Name),
                new CodePropertyReferenceExpression(other, comparer.Name))));

            // int IComparable.CompareTo(object obj): the object is cast to the entity type.
            CodeMemberMethod untyped = new CodeMemberMethod();
            members.Add(untyped);
            untyped.Name = "CompareTo";
            untyped.ReturnType = new CodeTypeReference(typeof(int));
            // An explicit IComparable implementation, so it needs no access attributes and is
            // reached only through the interface.
            untyped.PrivateImplementationType = new CodeTypeReference(typeof(IComparable));
            untyped.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object), "obj"));
            // The object is cast straight to the entity type: another type throws
            // InvalidCastException, and for a class entity a null obj becomes null and meets the
            // null test of the typed method.
            untyped.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), compareTo.Name,
                new CodeCastExpression(entity.ClrFullTypeName, new CodeArgumentReferenceExpression("obj")))));
            return members.ToArray();
        }

        /// <summary>
        /// Adds "if (evt != null) evt(this, e);".
        /// </summary>
        private static void AddRaiseEvent(CodeStatementCollection statements, CodeMemberEvent evt, CodeExpression args)
        {
            // The event is referenced on this, and the generated invocation passes this as the
            // sender.
            CodeEventReferenceExpression eventReference = new CodeEventReferenceExpression(new CodeThisReferenceExpression(), evt.Name);
            statements.Add(new CodeConditionStatement(
                new CodeBinaryOperatorExpression(eventReference, CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null)),
                new CodeExpressionStatement(new CodeDelegateInvokeExpression(eventReference, new CodeThisReferenceExpression(), args))));
        }
    }
}
