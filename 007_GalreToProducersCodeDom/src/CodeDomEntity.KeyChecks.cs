/*
 * Generates CodeDom expressions and statements for an entity's key properties and for
 * collection-valued relation properties. Three recursive builders walk an entity's key properties.
 * They descend into keys that are themselves entities, concatenating property names along the way.
 * Each folds one comparison per scalar key into a single binary expression passed by ref.
 * CreateKeyCheckExpression's output then serves as a guard in AddToManyRelationProperty. That
 * method declares the property, turns its getter into a lazy loader around the backing field,
 * wires collection-change, load, set and value-changed rules, and raises a
 * CreatePropertyDefinition production event.
 */
namespace GalreTo.Producers.CodeDom {
    using System;
    using System.Globalization;
    using System.Text;
    using System.CodeDom;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Collections.Specialized;
    using System.Security.Permissions;
    using System.Windows.Forms;

    using GalreTo.Runtime;
    using GalreTo.Model;
    using GalreTo.Producers;

    using GalreTo.Model.Code;
    using GalreTo.Model.Rules;
    using System.CodeDom.Compiler;

    public sealed partial class CodeDomEntity
    {
        /// <summary>
        /// Builds "key != default" terms ANDed together into ifKeysNullCondition, recursing through
        /// entity-typed keys. When shadow is set, each name is passed through ShadowPropertyFormat.
        /// ifKeysNullCondition stays null if no scalar key is reached.
        /// </summary>
        private static void CreateCanBeLoadedCheckExpression(CodeDomProducer producer, ref CodeBinaryOperatorExpression ifKeysNullCondition, Entity entity, string propertyName, bool shadow)
        {
            string property;
            CodeBinaryOperatorExpression expression;

            foreach (Property item in entity.KeyProperties)
            {
                // A key whose type is another entity contributes no term itself. Its own keys are
                // visited with the name prefix extended, so key "Order" over an entity keyed by
                // "Id" yields the name "OrderId".
                if (item.ProjectEntity != null)
                    CreateCanBeLoadedCheckExpression(producer, ref ifKeysNullCondition, item.ProjectEntity, propertyName + item.Name, shadow);
                else
                {
                    // ReSharper disable once PossiblyMistakenUseOfFormatString
                    // next call is correct as it is a variable and not a real format
                    if (shadow)
                        property = string.Format(producer.ShadowPropertyFormat, propertyName + item.Name);
                    else
                        property = propertyName + item.Name;

                    // The comparison targets a property of the generated instance (this.Name), not
                    // a method argument.
                    expression = Helpers.CreateNotEqualsDefaultValueExpression(producer, new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), property), item);
                    // The first term becomes the whole condition and later terms wrap it on the
                    // left, so keys A, B, C give ((A && B) && C) in KeyProperties order.
                    if (ifKeysNullCondition == null)
                        ifKeysNullCondition = expression;
                    else
                        ifKeysNullCondition = new CodeBinaryOperatorExpression(ifKeysNullCondition, CodeBinaryOperatorType.BooleanAnd, expression);
                }
            }
        }

        /// <summary>
        /// ORs one equals-default term per checked key of the current instance, or returns the
        /// literal true for a light-weight entity. It returns null when no key passes
        /// MustCheckDefaultValue, so callers receive no expression at all in that case.
        /// </summary>
        public static CodeExpression CreateKeyCheckExpression(CodeDomProducer producer, Entity entity)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");
            if (entity == null)
                throw new ArgumentNullException("entity");

            // Light-weight entities short-circuit without inspecting any key.
            if(entity.IsLightWeight) // light weight ?
                return new CodePrimitiveExpression(true);

            // Starts null so that the first term found becomes the condition on its own.
            CodeBinaryOperatorExpression ifKeysNullCondition = null;
            // The builder gathers a comma-separated list of checked key names during recursion;
            // only the expression is returned.
            StringBuilder sb = new StringBuilder();

            // A null prefix works because concatenating null with a string gives the string, so
            // top-level names are used unchanged.
            CreatePropertyKeyCheck(producer, sb, ref ifKeysNullCondition, entity, null);
            return ifKeysNullCondition;
        }

        /// <summary>
        /// Keys for which MustCheckDefaultValue returns false are skipped entirely. This includes
        /// entity-typed keys, whose nested keys are then not visited either.
        /// </summary>
        private static void CreatePropertyKeyCheck(CodeDomProducer producer, StringBuilder sb, ref CodeBinaryOperatorExpression ifKeysNullCondition, Entity entity, string propertyName)
        {
            CodeBinaryOperatorExpression expression;

            foreach (Property item in entity.KeyProperties)
            {
                if (MustCheckDefaultValue(item))
                {
                    if (item.ProjectEntity != null)
                        CreatePropertyKeyCheck(producer, sb, ref ifKeysNullCondition, item.ProjectEntity, propertyName + item.Name);
                    else
                    {
                        // The separator is added only after the first name, so names Id and Code
                        // produce "Id, Code".
                        if (sb.Length > 0)
                            sb.Append(", ");
                        sb.Append(propertyName + item.Name);
                        expression = Helpers.CreateEqualsDefaultValueExpression(producer, new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), propertyName + item.Name), item);
                        // Unlike CreateCanBeLoadedCheckExpression, terms are joined with
                        // BooleanOr. Keys A and B give (A == default || B == default), left-nested
                        // in KeyProperties order.
                        if (ifKeysNullCondition == null)
                            ifKeysNullCondition = expression;
                        else
                            ifKeysNullCondition = new CodeBinaryOperatorExpression(ifKeysNullCondition, CodeBinaryOperatorType.BooleanOr, expression);
                    }
                }
            }
        }

        /// <summary>
        /// Same shape as CreateKeyCheckExpression, but the terms test method arguments instead of
        /// instance properties. There is no light-weight shortcut and no MustCheckDefaultValue
        /// filter, so every scalar key reached yields a term. Null comes back only when no scalar
        /// key is reached.
        /// </summary>
        public static CodeExpression CreateArgumentKeyCheckExpression(CodeDomProducer producer, Entity entity)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");
            if (entity == null)
                throw new ArgumentNullException("entity");

            CodeBinaryOperatorExpression ifKeysNullCondition = null;
                        
            CreateArgumentPropertyKeyCheck(producer, ref ifKeysNullCondition, entity, null);
            return ifKeysNullCondition;
        }

        private static void CreateArgumentPropertyKeyCheck(CodeDomProducer producer, ref CodeBinaryOperatorExpression ifKeysNullCondition, Entity entity, string propertyName)
        {
            CodeBinaryOperatorExpression expression;
            // Recursion and term joining mirror CreatePropertyKeyCheck, terms being ORed
            // left-nested in KeyProperties order.
            foreach (Property item in entity.KeyProperties)
            {
                if (item.ProjectEntity != null)
                    CreateArgumentPropertyKeyCheck(producer, ref ifKeysNullCondition, item.ProjectEntity, propertyName + item.Name);
                else
                {
                    // The argument name is the concatenated key path passed through
                    // ConvertUtilities.Camel, so nested "Order" + "Id" refers to the camel-cased
                    // form of "OrderId". The generated method's parameters must be named the same
                    // way for the reference to resolve.
                    expression = Helpers.CreateEqualsDefaultValueExpression(producer, new CodeArgumentReferenceExpression(GalreTo.Runtime.Utilities.ConvertUtilities.Camel(propertyName + item.Name)), item);
                    if (ifKeysNullCondition == null)
                        ifKeysNullCondition = expression;
                    else
                        ifKeysNullCondition = new CodeBinaryOperatorExpression(ifKeysNullCondition, CodeBinaryOperatorType.BooleanOr, expression);
                }
            }
        }

        /// <summary>
        /// Declares a collection-typed relation property and rewrites its getter into a lazy
        /// loader. The getter starts with a block that runs only while the backing field is null.
        /// For a created or default-keyed owner, that block builds an empty collection and returns
        /// it. Otherwise it may return null during serialization, sets paging parameters, loads the
        /// collection through a static method or constructor of the collection type, then attaches
        /// rule handlers.
        /// </summary>
        private static void AddToManyRelationProperty(CodeDomProducer codeDomProducer, CodeTypeDeclaration codeType, Property property)
        {
            // The three tracking-mode arguments come from bit tests. The first two are true when
            // ModelRaiseChanged or CheckChanged is set; the third is true when CheckChangedPublic
            // is absent.
            PropertyDefinition propertyDefinition = Helpers.AddProperty(codeDomProducer, codeType, null, property.Name, Helpers.GetType(codeDomProducer, property), null,
                Helpers.GetInitExpression(codeDomProducer, property), property.HasSet, property.HasInternalSet, property.IsVirtual, property.IsProtected, true, property.IsSerializationNullable, true,
                property.IsIncludedInSerialization, (property.TrackingModes & PropertyTrackingModes.ModelRaiseChanged) == PropertyTrackingModes.ModelRaiseChanged, (property.TrackingModes & PropertyTrackingModes.CheckChanged) == PropertyTrackingModes.CheckChanged,
                (property.TrackingModes & PropertyTrackingModes.CheckChangedPublic) == 0,
                null);
            // The definition keeps the model relation and property, and the getter is tagged with
            // docs, custom attributes and UserData entries tying it to the model property.
            propertyDefinition.Relation = property.ProjectRelation;
            Helpers.AddCodeDoc(codeDomProducer, property, propertyDefinition.PropertyGet);
            UserData.SetPropertyGet(propertyDefinition.PropertyGet, property);
            Helpers.AddCustomAttributes(codeDomProducer, propertyDefinition.PropertyGet, property, AttributeContext.Default);
            UserData.AddPropertyDefinition(codeType, property, propertyDefinition);
            propertyDefinition.Property = property;

            // A type converter attribute is added to the getter only when GetTypeConverter returns
            // a non-empty name.
            string converter = GetTypeConverter(codeDomProducer.Project, property.Element, null);
            if(!string.IsNullOrEmpty(converter))
                CodeDomUtilities.AddTypeConverterAttribute(propertyDefinition.PropertyGet, converter);
            
            // Outer guard: every statement added to children runs only while the backing field is
            // null.
            CodeConditionStatement children = new CodeConditionStatement();
            children.Condition = new CodeBinaryOperatorExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), propertyDefinition.PrivateField.Name),
                CodeBinaryOperatorType.IdentityEquality,
                CodeDomUtilities.CreateCodePrimitiveExpression(null));

            // children constructor (i.e. "new Child(this);" ) or new Collection(this, isChildren: true)
            int relationArgumentCount, relationArgumentToBeFilled;
            // The related set's constructor may take the owner among other arguments. This call
            // reports how many relation arguments there are and which one receives the owner.
            CodeDomSet.GetConstructorRelationArgumentIndex(property.ProjectRelation.RelatedEntity.Set, property.ProjectRelation, out relationArgumentCount, out relationArgumentToBeFilled);

            CodeExpression[] constructorParameters;
            // Example: count 3 and index 1 produce new T(null, this, null). A count of 0 or a
            // negative index falls back to the parameterless constructor.
            if (relationArgumentCount > 0 && relationArgumentToBeFilled >= 0)
            {
                constructorParameters = new CodeExpression[relationArgumentCount];
                for (int i = 0; i < relationArgumentCount; i++)
                {
                    if (i == relationArgumentToBeFilled)
                        constructorParameters[i] = new CodeThisReferenceExpression();
                    else
                        constructorParameters[i] = new CodePrimitiveExpression(null);
                }
            }
            else
            {
                constructorParameters = null; // will automatically set default value
            }

            // init child...
            CodeConditionStatement initChild = new CodeConditionStatement();
            // initChild decides whether to skip loading and hand back a fresh collection instead;
            // its base condition is the key-default check of the owning entity.
            initChild.Condition = CreateKeyCheckExpression(codeDomProducer, property.Entity);
            
            // For light-weight owners the key check is the literal true and initChild is never
            // added to children, so those getters always go on to the load path.
            if (!property.Entity.IsLightWeight) // no state for light weight...
            {
                // The generated test reads keyCheck ||
                // this.EntityState.Equals(GalreToEntityState.Created) == true. An owner that is
                // newly created or still has default keys thus gets an empty collection instead of
                // a load.
                initChild.Condition = new CodeBinaryOperatorExpression(
                    initChild.Condition,
                    CodeBinaryOperatorType.BooleanOr,
                    new CodeBinaryOperatorExpression(
                        new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EntityState"), "Equals", CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), "Created")),
                        CodeBinaryOperatorType.ValueEquality,
                        new CodePrimitiveExpression(true)));
                // initChild is the first statement in children, so its return precedes the
                // serialization check, the paging call and the load.
                children.TrueStatements.Add(initChild);
            }

            // Attach statements are collected once and reused. They are copied into initChild and
            // also appended to children after the load, so both the fresh and the loaded
            // collection get the same handlers.
            List<CodeStatement> childrenAttachEvents = new List<CodeStatement>();

            // attach events ...
            if (codeDomProducer.MustAllowExternalCode)
            {
                // One attach statement is built per NotifyCollectionChanged rule; rules whose
                // element the producer has disabled are skipped.
                foreach (Rule propertyEvent in property.AllRules.GetPropertyEvents(PropertyEventType.NotifyCollectionChanged))
                {
                    if (!codeDomProducer.IsEnabled(propertyEvent.Element))
                        continue;

                    CodeDomSet.CollectionChangedEventType CollectionChangedType = CodeDomSet.GetCollectionChangedEventType(propertyEvent);
                    System.CodeDom.CodeAttachEventStatement attach;
                    // The event wired depends on the rule's kind. CollectionChanged uses the field
                    // directly with CollectionChangeEventHandler. NotifyCollectionChanged goes
                    // through an INotifyCollectionChanged cast. Any other kind uses ListChanged
                    // with ListChangedEventHandler.
                    switch (CollectionChangedType)
                    {
                        case CodeDomSet.CollectionChangedEventType.CollectionChanged:
                            attach = new System.CodeDom.CodeAttachEventStatement(
                                new CodeEventReferenceExpression(
                                        new CodeFieldReferenceExpression(
                                            new CodeThisReferenceExpression(),
                                            propertyDefinition.PrivateField.Name), "CollectionChanged"),
                                                                        GetInstanceRuleHandlerExpression(property, (PropertyEventRule)propertyEvent.Instance, typeof(System.ComponentModel.CollectionChangeEventHandler)));
                            break;

                        // Subscribing through the interface cast also reaches collection types
                        // that implement INotifyCollectionChanged explicitly.
                        case CodeDomSet.CollectionChangedEventType.NotifyCollectionChanged:
                            attach = new System.CodeDom.CodeAttachEventStatement(
                                new CodeEventReferenceExpression(
                                    new CodeCastExpression("System.Collections.Specialized.INotifyCollectionChanged",
                                        new CodeFieldReferenceExpression(
                                            new CodeThisReferenceExpression(),
                                            propertyDefinition.PrivateField.Name)), "CollectionChanged"),
                                                                        GetInstanceRuleHandlerExpression(property, (PropertyEventRule)propertyEvent.Instance, "System.Collections.Specialized.NotifyCollectionChangedEventHandler"));
                            break;

                        default:
                            attach = new System.CodeDom.CodeAttachEventStatement(
                                new CodeEventReferenceExpression(
                                                                        new CodeFieldReferenceExpression(
                                                                            new CodeThisReferenceExpression(),
                                                                            propertyDefinition.PrivateField.Name), "ListChanged"),
                                                                        GetInstanceRuleHandlerExpression(property, (PropertyEventRule)propertyEvent.Instance, typeof(System.ComponentModel.ListChangedEventHandler)));
                            break;
                    }
                    // UserData links the attach statement to the rule that produced it.
                    UserData.SetRule(attach, propertyEvent);
                    childrenAttachEvents.Add(attach);
                }
            }

            // new child (default constructor)
            if(constructorParameters == null)
            {
                // In both branches the new collection is assigned first and handlers are attached
                // after, since subscribing needs a non-null field.
                initChild.TrueStatements.Add(
                new CodeAssignStatement(
                    new CodeFieldReferenceExpression(
                        new CodeThisReferenceExpression(),
                        propertyDefinition.PrivateField.Name),
                    new CodeObjectCreateExpression(
                        property.ClrFullTypeName)));

                foreach (CodeStatement codeStatement in childrenAttachEvents)
                    initChild.TrueStatements.Add(codeStatement);
            }
            else
            {
                initChild.TrueStatements.Add(
                    new CodeAssignStatement(
                        new CodeFieldReferenceExpression(
                            new CodeThisReferenceExpression(),
                            propertyDefinition.PrivateField.Name),
                            new CodeObjectCreateExpression(
                                property.ClrFullTypeName,
                                constructorParameters)));

                foreach (CodeStatement codeStatement in childrenAttachEvents)
                    initChild.TrueStatements.Add(codeStatement);
            }

            // return new instance ...
            initChild.TrueStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), propertyDefinition.PrivateField.Name)));

            // The only argument passed to a load method is the owning instance.
            List<CodeExpression> parameters = new List<CodeExpression>();

            parameters.Add(new CodeThisReferenceExpression());



            // Persistent relations load through a named static method of the collection type;
            // non-persistent ones use LoadMethod or the parameterless constructor.
            if (property.ProjectRelation.IsPersistent)
            {
                string methodName;
                // An explicit LoadMethod wins; otherwise the method is looked up according to the
                // relation type.
                if (property.LoadMethod != null)
                    methodName = property.LoadMethod.Name;
                else
                {
                    Method loadMethod;
                    switch (property.ProjectRelation.RelationType)
                    {
                        case GalreTo.Model.RelationType.OneToOne:
                            // For one-to-one, the lookup uses the symmetric relation on the
                            // related entity.
                            loadMethod = property.ProjectRelation.RelatedEntity.Methods.GetMethod(property.ProjectRelation.SymmetricRelation);
                            break;

                        case GalreTo.Model.RelationType.OneToMany:
                            loadMethod = property.ProjectRelation.RelatedEntity.Methods.GetMethod(property.ProjectRelation);
                            // The method found for the relation itself is kept only if it exists,
                            // has parameters and its first parameter has the owning entity's type.
                            // Otherwise the symmetric relation's method is used.
                            if (loadMethod == null
                                || loadMethod.Parameters.Count == 0
                                || loadMethod.Parameters[0].ClrFullTypeName != property.Entity.ClrFullTypeName
                                )
                                loadMethod = property.ProjectRelation.RelatedEntity.Methods.GetMethod(property.ProjectRelation.SymmetricRelation);
                            break;

                        default:
                            // Other relation types look the method up on the owning entity.
                            loadMethod = property.Entity.Methods.GetMethod(property.ProjectRelation);
                            break;
                    }
                    methodName = loadMethod.Name;
                }

                // if busy exit
                if (property.ProjectEntity != null || property.ProjectSet != null)
                {
                    // This guard is added only for properties included in serialization whose type
                    // is a project entity or set.
                    if (property.IsIncludedInSerialization)
                    {
                        CodeConditionStatement cachedStatement = new CodeConditionStatement();
                        Store store;
                        // The store comes from the entity itself, or from the set's item entity.
                        if (property.ProjectEntity != null)
                            store = property.ProjectEntity.Store;
                        else
                            store = property.ProjectSet.ItemEntity.Store;
                        // A local persistence variable is declared in the getter; both it and the
                        // check are marked NotCloneable.
                        CodeVariableDeclarationStatement declaration = Helpers.GetPersistenceDeclaration(codeDomProducer, propertyDefinition.PropertyGet, store.Name);
                        UserData.SetCloneableMode(declaration, UserData.ClonableMode.NotCloneable);
                        UserData.SetCloneableMode(cachedStatement, UserData.ClonableMode.NotCloneable);
                        
                        children.TrueStatements.Add(declaration);
                        children.TrueStatements.Add(cachedStatement);

                        // Generated test: if (p.IsBusy == true && p.IsSerializing == true) return
                        // null; reading the property while busy serializing yields null without
                        // loading.
                        cachedStatement.Condition = new CodeBinaryOperatorExpression(
                                                                            new CodeBinaryOperatorExpression(
                                                                                new CodePropertyReferenceExpression(
                                                                                    new CodeVariableReferenceExpression(declaration.Name),
                                                                                    "IsBusy"),
                                                                                CodeBinaryOperatorType.ValueEquality,
                                                                                new CodePrimitiveExpression(true)),
                                                                            CodeBinaryOperatorType.BooleanAnd,
                                                                            new CodeBinaryOperatorExpression(
                                                                                new CodePropertyReferenceExpression(
                                                                                    new CodeVariableReferenceExpression(declaration.Name),
                                                                                    "IsSerializing"),
                                                                                CodeBinaryOperatorType.ValueEquality,
                                                                                new CodePrimitiveExpression(true)
                                                                                )
                                                                            );
                        cachedStatement.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(null)));
                    }
                }
                                
                // Paging settings are sent only when at least one differs from its default:
                // PageSize int.MaxValue, PageCount 1, PageSearchStep 10.
                if (property.PageSize != int.MaxValue || property.PageCount != 1 || property.PageSearchStep != 10)
                {
                    // Each value still at its default is sent as -1. PageSize 50, PageCount 1 and
                    // PageSearchStep 10 give SetNextPagedCollectionParameters(-1, 50, -1), with
                    // pageIndex before pageSize.
                    int pageSize = property.PageSize != int.MaxValue ? property.PageSize : -1;
                    int pageIndex = property.PageCount != 1 ? property.PageCount : -1;
                    int searchStep = property.PageSearchStep != 10 ? property.PageSearchStep : -1;
                    children.TrueStatements.Add(new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(Helpers.GetContext(codeDomProducer.Project, property.ProjectRelation.RelatedEntity.Set.ItemEntity), "Configuration"), "SetNextPagedCollectionParameters", new CodePrimitiveExpression(pageIndex), new CodePrimitiveExpression(pageSize), new CodePrimitiveExpression(searchStep)));
                }

                // The load assignment follows both guards, so it runs only when initChild did not
                // return and the busy check did not return null.
                children.TrueStatements.Add(new CodeAssignStatement(
                    new CodeFieldReferenceExpression(
                        new CodeThisReferenceExpression(),
                        propertyDefinition.PrivateField.Name),
                    new CodeMethodInvokeExpression(
                        new CodeTypeReferenceExpression(property.ClrFullTypeName),
                        methodName,
                        parameters.ToArray())));
            }
            else
            {
                try
                {
                    if (property.LoadMethod != null)
                        children.TrueStatements.Add(new CodeAssignStatement(
                                                        new CodeFieldReferenceExpression(
                                                            new CodeThisReferenceExpression(),
                                                            propertyDefinition.PrivateField.Name),
                                                        new CodeMethodInvokeExpression(
                                                            new CodeTypeReferenceExpression(property.ClrFullTypeName),
                                                            property.LoadMethod.Name,
                                                            parameters.ToArray())));
                    else
                        children.TrueStatements.Add(new CodeAssignStatement(
                                        new CodeFieldReferenceExpression(
                                            new CodeThisReferenceExpression(),
                                            propertyDefinition.PrivateField.Name),
                                        new CodeObjectCreateExpression(
                                                            property.ClrFullTypeName)));
                }
                catch (GalreTo.Model.Common.CodeFluentException ex)
                {
                    // A CodeFluentException raised while building the non-persistent assignment is
                    // rethrown as a producer exception naming the property and its entity type.
                    throw new CodeFluentCodeDomProducerException(Resources.SR.GetString("errorProducingProperty", property.Name, property.Entity.ClrFullTypeName), ex);
                }
            }

            // children goes to the very start of the getter, ahead of the statements AddProperty
            // generated; load-rule calls inserted below end up before it.
            propertyDefinition.PropertyGet.GetStatements.Insert(0, children);

            // Handlers for the loaded collection are appended after the assignment, matching the
            // order used inside initChild.
            foreach (CodeStatement statement in childrenAttachEvents)
                children.TrueStatements.Add(statement);

            // object loading

            #region onload

            if (codeDomProducer.MustAllowExternalCode)
            {
                // Each Load rule call is inserted at index 0, so rules A then B end up as B, A,
                // then children. The calls sit before the null check and run on every get.
                foreach (Rule propertyEvent in property.AllRules.GetPropertyEvents(PropertyEventType.Load))
                {
                    if (!codeDomProducer.IsEnabled(propertyEvent.Element))
                        continue;

                    CodeExpressionStatement loadRuleInvokeStatement = new CodeExpressionStatement(GetInstanceRuleInvokeExpression(property, (PropertyEventRule)propertyEvent.Instance));
                    UserData.SetRule(loadRuleInvokeStatement, propertyEvent);
                    propertyDefinition.PropertyGet.GetStatements.Insert(0, loadRuleInvokeStatement);
                }
            }

            #endregion

            #region onset

            // valueInitialized value parameter
            if (codeDomProducer.MustAllowExternalCode)
            {
                // Set and value-changed rules apply only when the generated property has set
                // statements.
                if (propertyDefinition.SetStatements != null)
                {
                    foreach (Rule propertyEvent in property.AllRules.GetPropertyEvents(PropertyEventType.Set))
                    {
                        if (!codeDomProducer.IsEnabled(propertyEvent.Element))
                            continue;

                        // The rule's MethodName is a format pattern filled with the property name;
                        // a pattern such as "On{0}Set" on a property Orders would call
                        // this.OnOrdersSet(value).
                        string methodName = String.Format(
                            CultureInfo.CurrentCulture,
                            ((PropertyEventRule)propertyEvent.Instance).MethodName,
                            property.Name);

                        CodeThisReferenceExpression thisRef = new CodeThisReferenceExpression();

                        CodeMethodInvokeExpression methodInvoke =
                            new CodeMethodInvokeExpression(
                                thisRef,
                                methodName,
                                new CodeArgumentReferenceExpression("value")); // do not use parameters.ToArray() it is not an "input parameters" but "constructor value"

                        UserData.SetRule(methodInvoke, propertyEvent);
                        // Set-rule calls are appended, running after the setter statements already
                        // present.
                        propertyDefinition.SetStatements.Add(methodInvoke);
                    }

                    foreach (Rule propertyEvent in property.AllRules.GetPropertyEvents(PropertyEventType.SetValueChanged))
                    {
                        if (!codeDomProducer.IsEnabled(propertyEvent.Element))
                            continue;

                        CodeThisReferenceExpression thisRef = new CodeThisReferenceExpression();

                        string methodName = String.Format(
                            CultureInfo.CurrentCulture,
                            ((PropertyEventRule)propertyEvent.Instance).MethodName,
                            property.Name);

                        // Each value-changed rule becomes a guard: if (this.M(value) == false)
                        // return;. Inserted at index 0, it runs before the rest of the setter and
                        // can cancel it; several such rules run in reverse of their enumeration
                        // order.
                        CodeConditionStatement valueChangedStatement = new CodeConditionStatement(
                            new CodeBinaryOperatorExpression(
                                new CodeMethodInvokeExpression(
                                    thisRef,
                                    methodName,
                                    new CodeArgumentReferenceExpression("value"))
                                , // do not use parameters.ToArray() it is not an "input parameters" but "constructor value"
                                CodeBinaryOperatorType.ValueEquality,
                                CodeDomUtilities.CreateCodePrimitiveExpression(false)));

                        propertyDefinition.SetStatements.Insert(0, valueChangedStatement);
                        valueChangedStatement.TrueStatements.Add(new CodeMethodReturnStatement());
                        UserData.SetRule(valueChangedStatement, propertyEvent);
                    }
                }
            }

            #endregion

            // The production event is raised last, once getter and setter are complete.
            codeDomProducer.RaiseCodeDomProduction(codeDomProducer,
                new CodeDomProductionEventArgs(CodeDomProductionEventType.CreatePropertyDefinition, propertyDefinition, false));
        }
    }
}
