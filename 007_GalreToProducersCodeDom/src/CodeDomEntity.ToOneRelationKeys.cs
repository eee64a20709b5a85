/*
 * Emits the CodeDOM for the key properties that go with a to-one relation on a generated entity
 * class, and for the guard conditions in the relation property's setter.
 * AddToOneRelationKeyProperty walks the related entity's key properties. It recurses through keys
 * that point at other entities. For each scalar key it emits a companion property whose getter
 * fills itself from the related object and whose setter discards that object. It also wires both
 * setters to reset each other's fields, and feeds a shared all-not-null expression and key-field
 * list back to the caller through its ref and list parameters. The two callback methods rewrite an
 * existing if statement so the relation's backing reference is assigned when the new value matches
 * the current one by equality, by key, or by both being null. CreateInitExpression picks a field
 * initializer, either from a language attribute or by building an object creation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.CodeDom;
using System.ComponentModel;
using System.Reflection;
using GalreTo.Model.Persistence;
using GalreTo.Model;
using GalreTo.Model.Rules;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime;
using GalreTo.Producers.CodeDom.Resources;
using GalreTo.Runtime.Web;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Represents an entity.
    /// </summary>
    /// <exclude/>
    public sealed partial class CodeDomEntity
    {
        /// <summary>
        /// Builds one key property per scalar key of relatedEntity, named propertyName plus the key
        /// name; for example, a relation "Customer" with key "Id" yields "CustomerId". If that key
        /// is itself a relation to an entity with key "Code", the name becomes "CustomerIdCode".
        /// relations is used as a stack of the relations crossed so far, and allNotNull and
        /// allKeyFields accumulate over every call, recursive ones included.
        /// </summary>
        private static void AddToOneRelationKeyProperty(CodeDomProducer codeDomProducer, CodeTypeDeclaration codeType, CodeConstructor ctor, PropertyDefinition propertyDefinition,
            Property property, string propertyName, Entity entity, Entity relatedEntity, CodeExpression defaultValueExpression, ref CodeExpression allNotNull, ArrayList allKeyFields, RelationCollection relations)
        {
            // Key properties that are themselves entity references take the else branch and
            // recurse instead of producing a property here.
            foreach (Property relProp in relatedEntity.KeyProperties)
            {
                if (relProp.ProjectEntity == null)
                {
                    CodeExpression propertyDefaultExpression;

                    // With a model default value, the key's default is the snippet "Default.Key"
                    // (for example "Foo" and "Id" give "Foo.Id"); otherwise it is the key type's
                    // own default. This expression drives the getter test, the relation setter
                    // reset and the not-null test below.
                    if (property.DefaultValue != null)
                        propertyDefaultExpression = new CodeSnippetExpression(property.DefaultValue + "." + relProp.Name);
                    else
                        propertyDefaultExpression = Helpers.GetDefaultValue(codeDomProducer, relProp);

                    // The new property copies the set, internal-set, virtual and protected
                    // settings of the model property and uses the key's CLR type.
                    PropertyDefinition propDef = Helpers.AddProperty(codeDomProducer, codeType, null, propertyName + relProp.Name, new CodeTypeReference(relProp.ClrFullTypeName),
                        null, null, property.HasSet, property.HasInternalSet, property.IsVirtual, property.IsProtected, true, property.IsSerializationNullable, true, true, true, true, false, null);

                    // When the generated setter already raises change notification, a second
                    // OnPropertyChanged for the relation property's name is inserted right after
                    // it, so listeners bound to the relation also see a key change.
                    if (propDef.OnPropertyChangedStatement != null)
                        propDef.SetStatements.Insert(propDef.OnPropertyChangedStatementIndex + 1,
                            new CodeExpressionStatement(
                                new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "OnPropertyChanged",
                                    new CodeObjectCreateExpression(typeof(PropertyChangedEventArgs),
                                        CodeDomUtilities.CreateCodePrimitiveExpression(propertyDefinition.PropertyGet.Name)))));

                    // Links the key property back to its owning relation property definition.
                    propDef.RelationPropertyDefinition = propertyDefinition;

                    Helpers.AddCustomAttributes(codeDomProducer, propDef.PropertyGet, relProp, AttributeContext.Get);

                    // Registers the key with the relation's definition, whose KeyDefinitions list
                    // collects every key produced for this relation across the recursion.
                    propertyDefinition.KeyDefinitions.Add(propDef);
                    UserData.SetModelProperty(propDef.PropertyGet, property);

                    propDef.Property = relProp;

                    // DataObjectFieldAttribute(true) marks the getter as a primary-key field for
                    // data binding.
                    propDef.PropertyGet.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(DataObjectFieldAttribute).FullName, new CodeAttributeArgument(new CodePrimitiveExpression(true))));

                    // init value
                    propDef.PrivateField.InitExpression = Helpers.GetDefaultValue(codeDomProducer, relProp);

                    // property init value if default value
                    if (property.DefaultValue != null)
                    {
                        // In the constructor this emits "if (Default != null) field =
                        // Default.Key;", so the key is only read from the default when that
                        // default exists at runtime.
                        CodeConditionStatement ifHasDefaultBody = new CodeConditionStatement();
                        ifHasDefaultBody.Condition = new CodeBinaryOperatorExpression(new CodeSnippetExpression(property.DefaultValue), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
                        ifHasDefaultBody.TrueStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), propDef.PrivateField.Name), new CodeSnippetExpression(property.DefaultValue + "." + relProp.Name)));
                        ctor.Statements.Add(ifHasDefaultBody);
                    }
                    // get

                    CodeConditionStatement getif = new CodeConditionStatement();

                    // The getter's guard is true only while the key field still holds its default
                    // and the relation's field differs from defaultValueExpression, that is, when
                    // a related object is present but its key has not been copied yet.
                    getif.Condition = new CodeBinaryOperatorExpression(
                        Helpers.CreateEqualsValueExpression(
                            codeDomProducer,
                            new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), propDef.PrivateField.Name),
                            propertyDefaultExpression,
                            relProp.ClrFullTypeName),
                        CodeBinaryOperatorType.BooleanAnd,
                            new CodeBinaryOperatorExpression(
                                new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), propertyDefinition.PrivateField.Name),
                                CodeBinaryOperatorType.IdentityInequality,
                                defaultValueExpression));

                    // Reads the key through the relation's field; for nested keys,
                    // GetPropertyExpression gets the relations collected so far to follow the
                    // chain.
                    getif.TrueStatements.Add(
                        new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), propDef.PrivateField.Name),
                            Helpers.GetPropertyExpression(codeDomProducer, new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), propertyDefinition.PrivateField.Name), relProp, property, relations, out _)));
                    // Inserted at index 0 so the lazy fill runs before the getter's existing
                    // statements return the field.
                    propDef.PropertyGet.GetStatements.Insert(0, getif);

                    // With ModelHistory tracking, the key property also gets a shadow property
                    // that keeps an earlier value.
                    if (property != null && (property.TrackingModes & PropertyTrackingModes.ModelHistory) == PropertyTrackingModes.ModelHistory)
                        Helpers.AddShadowProperty(codeDomProducer, propDef, codeType);

                    // New setter statements go just after the check-changed statement, or at the
                    // very start when GetCheckChangedIndex returns a negative value.
                    int checkChangedIndex = Helpers.GetCheckChangedIndex(propDef.SetStatements);
                    if (checkChangedIndex < 0)
                        checkChangedIndex = 0;
                    else
                        checkChangedIndex++;

                    // set
                    if (propDef.SetStatements != null)
                    {
                        // Setting the key writes defaultValueExpression into the relation's field,
                        // discarding the related object so it is not kept next to a key that no
                        // longer matches it.
                        propDef.SetStatements.Insert(checkChangedIndex, new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), propertyDefinition.PrivateField.Name), defaultValueExpression));
                        // Each insert below goes to the same index and pushes the earlier ones
                        // down. The emitted order is therefore: relation shadow set to null, then
                        // key shadow taken from the key field, then the relation reset from the
                        // line above.
                        if (propDef.ShadowPrivateField != null && property != null && (property.TrackingModes & PropertyTrackingModes.ModelHistory) == PropertyTrackingModes.ModelHistory)
                        {
                            propDef.SetStatements.Insert(checkChangedIndex, new CodeAssignStatement(
                                new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), propDef.ShadowPrivateField.Name),
                                new CodeFieldReferenceExpression(new CodeThisReferenceExpression(),
                                    propDef.PrivateField.Name)));
                            // The relation's shadow field name comes from ShadowPropertyFormat
                            // applied to the relation property's name, turned into a private
                            // camel-case member name.
                            propDef.SetStatements.Insert(checkChangedIndex, new CodeAssignStatement(
                                new CodeFieldReferenceExpression(new CodeThisReferenceExpression(),
                                    ConvertUtilities.PrivateMemberCamel(string.Format(codeDomProducer.ShadowPropertyFormat,
                                        propertyDefinition.PropertyGet.Name))),
                                new CodePrimitiveExpression(null)));
                        }
                    }
                    // This is the other half of the pairing. Setting the relation resets this key
                    // field to its default, which makes the getter guard above true again so the
                    // key is re-read from the new related object.
                    if (propertyDefinition.SetStatements != null)
                    {
                        // Uses the same placement rule as the key setter: after the check-changed
                        // statement, or at index 0 when none is found.
                        int checkChangedIndex2 = Helpers.GetCheckChangedIndex(propertyDefinition.SetStatements);
                        if (checkChangedIndex2 < 0)
                            checkChangedIndex2 = 0;
                        else
                            checkChangedIndex2++;
                        propertyDefinition.SetStatements.Insert(checkChangedIndex2, new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), propDef.PrivateField.Name), propertyDefaultExpression));
                    }

                    // all null?
                    allNotNull = new CodeBinaryOperatorExpression(allNotNull, CodeBinaryOperatorType.BooleanAnd, Helpers.CreateNotEqualsValueExpression(codeDomProducer, new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), propDef.PrivateField.Name), propertyDefaultExpression, relProp.ClrFullTypeName));

                    // Key fields are appended in traversal order, nested keys in place of the
                    // entity key that led to them.
                    allKeyFields.Add(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), propDef.PrivateField.Name));

                    // Rule hooks are emitted only when the producer allows external code and the
                    // key property has a setter body.
                    if (codeDomProducer.MustAllowExternalCode && propDef.SetStatements != null)
                    {
                        // Each enabled SomethingChanging rule appends a call to its method,
                        // passing the incoming value. The name is the rule's MethodName format
                        // with the key property's name put in place of the first placeholder.
                        foreach (Rule rule in propertyDefinition.Property.AllRules.GetPropertyEvents(PropertyEventType.SomethingChanging))
                        {
                            if (codeDomProducer.IsEnabled(rule.Element))
                            {
                                CodeThisReferenceExpression cthis = new CodeThisReferenceExpression();

                                string methodName = string.Format(CultureInfo.CurrentCulture, ((PropertyEventRule)rule.Instance).MethodName, propDef.PropertyGet.Name);

                                CodeMethodInvokeExpression meth = new CodeMethodInvokeExpression(cthis, methodName, new CodeArgumentReferenceExpression("value"));
                                // Tags the call with its rule so later production steps can find
                                // which rule created it.
                                UserData.SetRule(meth, rule);

                                propDef.SetStatements.Add(meth);
                            }
                        }

                        // Each enabled SomethingSet rule is inserted at index 0 as "if
                        // (Method(value) == false) return;". A false result therefore leaves the
                        // setter before anything else, and later rules end up checked first.
                        foreach (Rule rule in propertyDefinition.Property.AllRules.GetPropertyEvents(PropertyEventType.SomethingSet))
                        {
                            if (codeDomProducer.IsEnabled(rule.Element))
                            {
                                CodeThisReferenceExpression cthis = new CodeThisReferenceExpression();

                                string methodName = string.Format(CultureInfo.CurrentCulture, ((PropertyEventRule)rule.Instance).MethodName, propDef.PropertyGet.Name);
                                CodeConditionStatement cond =
                                    new CodeConditionStatement(
                                        new CodeBinaryOperatorExpression(
                                            new CodeMethodInvokeExpression(cthis, methodName, new CodeArgumentReferenceExpression("value")),
                                            CodeBinaryOperatorType.ValueEquality,
                                            CodeDomUtilities.CreateCodePrimitiveExpression(false))
                                        );
                                // Inserted at the top of the setter, ahead of the check-changed
                                // logic and the field assignments.
                                propDef.SetStatements.Insert(0, cond);

                                cond.TrueStatements.Add(new CodeMethodReturnStatement());

                                UserData.SetRule(cond, rule);
                            }
                        }
                    }

                    // Announces the new property definition to CodeDomProduction listeners once
                    // all its statements are in place.
                    codeDomProducer.RaiseCodeDomProduction(codeDomProducer, new CodeDomProductionEventArgs(CodeDomProductionEventType.CreatePropertyDefinition, propDef, false));
                }
                else
                {
                    // The relation is pushed before recursing and removed afterwards, so sibling
                    // keys of this entity see the original chain. relProp becomes the model
                    // property, and the outer defaultValueExpression is passed down unchanged.
                    relations.Add(relProp.ProjectRelation);
                    AddToOneRelationKeyProperty(codeDomProducer, codeType, ctor, propertyDefinition, relProp, propertyName + relProp.Name, entity, relProp.ProjectEntity, defaultValueExpression, ref allNotNull, allKeyFields, relations);
                    relations.Remove(relProp.ProjectRelation);
                }
            }
        }

        /// <summary>
        /// Variant of the relation setter guard for a secondary relation whose related property is
        /// a key. Here the incoming value's keys are compared with this entity's own key properties
        /// from the relation's entity, instead of with stored relation key properties.
        /// </summary>
        private void CreateToOneKeyRelationPropertyCallback(CodeConditionStatement ifNotChanged, PropertyDefinition propertyDefinition, CodeExpression propertyRef, Property property)
        {
            // True when the current reference is null and a non-null value is being set.
            CodeBinaryOperatorExpression beginNull = new CodeBinaryOperatorExpression(
                new CodeBinaryOperatorExpression(propertyRef, CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null)),
                CodeBinaryOperatorType.BooleanAnd,
                new CodeBinaryOperatorExpression(new CodePropertySetValueReferenceExpression(), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null)));

            CodeBinaryOperatorExpression keysProperties = null;

            CodeExpression[] relationKeyFields, keyFields, keyFieldNames;

            // Both calls fill arrays of key names held as string CodePrimitiveExpressions. The two
            // arrays are paired by position, so element i of one must correspond to element i of
            // the other.
            Helpers.CreateKeyProperties(_codeDomProducer, out _, out relationKeyFields, out _, out _, property.ProjectRelation.Entity, new CodeThisReferenceExpression(), null);

            Helpers.CreateKeyProperties(_codeDomProducer, out _, out keyFields, out _, out keyFieldNames, property.ProjectEntity, new CodeThisReferenceExpression(), null);

            int i = 0;

            foreach (CodeExpression fieldKeyExp in keyFields)
            {
                CodePrimitiveExpression fieldKey = (CodePrimitiveExpression)fieldKeyExp;
                string key = (string)fieldKey.Value;
                string relKey = (string)((CodePrimitiveExpression)relationKeyFields[i]).Value;

                // Emits value.Key == this.RelKey for each pair, joined with && below.
                CodeBinaryOperatorExpression field = new CodeBinaryOperatorExpression(
                    new CodePropertyReferenceExpression(new CodePropertySetValueReferenceExpression(), key),
                    CodeBinaryOperatorType.ValueEquality,
                    new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), relKey));

                if (keysProperties == null)
                    keysProperties = field;
                else
                    keysProperties = new CodeBinaryOperatorExpression(keysProperties, CodeBinaryOperatorType.BooleanAnd, field);

                i++;
            }

            // Covers the first assignment: nothing held yet, a non-null value arrives, and all of
            // its keys already match this entity's keys.
            CodeBinaryOperatorExpression notChangedOrNull = new CodeBinaryOperatorExpression(beginNull, CodeBinaryOperatorType.BooleanAnd, keysProperties);

            // Together with the next lines this emits "current != null &&
            // EqualityComparer<T>.Default.Equals(value, current) == true", using the relation
            // property's type for T.
            CodeBinaryOperatorExpression notEquality = new CodeBinaryOperatorExpression(
                propertyRef,
                CodeBinaryOperatorType.IdentityInequality,
                new CodePrimitiveExpression(null));

            CodeBinaryOperatorType equalityOperator = CodeBinaryOperatorType.BooleanAnd;
            
            CodePropertyReferenceExpression equalityComparerDefaultProperty = new CodePropertyReferenceExpression(
                new CodeTypeReferenceExpression(CodeDomUtilities.GetGenericType(typeof(EqualityComparer<>), propertyDefinition.PropertyGet.Type)),
                "Default");

            CodeBinaryOperatorExpression valueEquality = new CodeBinaryOperatorExpression(notEquality, equalityOperator,
                    new CodeBinaryOperatorExpression(new CodeMethodInvokeExpression(equalityComparerDefaultProperty, "Equals", new CodePropertySetValueReferenceExpression(), propertyRef), CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(true)));

            CodeBinaryOperatorExpression bothAreNull = null;

            i = 0;

            foreach (CodeExpression fieldKeyExp in keyFields)
            {
                CodePrimitiveExpression fieldKey = (CodePrimitiveExpression)fieldKeyExp;
                string relKey = (string)((CodePrimitiveExpression)relationKeyFields[i]).Value;

                // For each key of this entity, compares the property with the matching element of
                // keyFieldNames.
                CodeBinaryOperatorExpression field = new CodeBinaryOperatorExpression(
                    new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), relKey),
                    CodeBinaryOperatorType.ValueEquality, keyFieldNames[i]);

                if (bothAreNull == null)
                    bothAreNull = field;
                else
                    bothAreNull = new CodeBinaryOperatorExpression(bothAreNull, CodeBinaryOperatorType.BooleanAnd, field);

                i++;
            }

            // True when both the held reference and the incoming value are null.
            CodeBinaryOperatorExpression bothAreNullTest = new CodeBinaryOperatorExpression(
                new CodeBinaryOperatorExpression(propertyRef, CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null)),
                CodeBinaryOperatorType.BooleanAnd,
                new CodeBinaryOperatorExpression(new CodePropertySetValueReferenceExpression(), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null)));

            CodeBinaryOperatorExpression notChangedAndBothAreNull =
                new CodeBinaryOperatorExpression(bothAreNullTest, CodeBinaryOperatorType.BooleanAnd, bothAreNull);

            // The final condition is equal values, or a first assignment whose keys match, or both
            // null with every key equal to its keyFieldNames entry.
            ifNotChanged.Condition = new CodeBinaryOperatorExpression(valueEquality, CodeBinaryOperatorType.BooleanOr,
                new CodeBinaryOperatorExpression(notChangedOrNull, CodeBinaryOperatorType.BooleanOr, notChangedAndBothAreNull));

            // Inserted at index 0 so the reference is stored before any statement already in the
            // true branch runs.
            ifNotChanged.TrueStatements.Insert(0, new CodeAssignStatement(
                propertyRef,
                new CodePropertySetValueReferenceExpression()));
        }

        /// <summary>
        /// Rewrites the guard of a to-one relation setter. Without the EntityKeyCheck tracking mode
        /// the condition is left untouched.
        /// </summary>
        private void CreateToOneRelationPropertyCallback(CodeConditionStatement ifNotChanged, PropertyDefinition propertyDefinition, CodeExpression propertyRef, Property property)
        {
            // Without the EntityKeyCheck tracking mode the condition is left untouched.
            if ((property.TrackingModes & PropertyTrackingModes.EntityKeyCheck) != PropertyTrackingModes.EntityKeyCheck)
                return;

            // A secondary relation whose related property is a key is handled by the key variant,
            // and this method stops there.
            if (property.ProjectRelation.RelationType == RelationType.Secondary && property.ProjectRelation.RelatedProperty.IsKey)
            {
                CreateToOneKeyRelationPropertyCallback(ifNotChanged, propertyDefinition, propertyRef, property);
                return;
            }

            CodeBinaryOperatorExpression beginNull = new CodeBinaryOperatorExpression(
                new CodeBinaryOperatorExpression(propertyRef, CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null)),
                CodeBinaryOperatorType.BooleanAnd,
                new CodeBinaryOperatorExpression(new CodePropertySetValueReferenceExpression(), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null)));

            CodeBinaryOperatorExpression keysProperties = null;

            CodeExpression[] keyFields, keyFieldNames;

            // Only the related entity's key names are needed here, because the stored side is read
            // from properties on this class.
            Helpers.CreateKeyProperties(_codeDomProducer, out _, out keyFields, out _, out keyFieldNames, property.ProjectEntity, new CodeThisReferenceExpression(), null);

            foreach (CodeExpression fieldKeyExp in keyFields)
            {
                CodePrimitiveExpression fieldKey = (CodePrimitiveExpression)fieldKeyExp;
                string key = (string)fieldKey.Value;

                // Compares value.Key with this.{Relation}{Key}, for example value.Id ==
                // this.CustomerId. This matches the name that AddToOneRelationKeyProperty builds
                // from propertyName plus the key name.
                CodeBinaryOperatorExpression field = new CodeBinaryOperatorExpression(
                    new CodePropertyReferenceExpression(new CodePropertySetValueReferenceExpression(), key),
                    CodeBinaryOperatorType.ValueEquality,
                    new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), property.Name + key));

                if (keysProperties == null)
                    keysProperties = field;
                else
                    keysProperties = new CodeBinaryOperatorExpression(keysProperties, CodeBinaryOperatorType.BooleanAnd, field);
            }

            // Same as in the key variant: a first assignment of a non-null value whose keys equal
            // the stored key properties.
            CodeBinaryOperatorExpression notChangedOrNull = new CodeBinaryOperatorExpression(beginNull, CodeBinaryOperatorType.BooleanAnd, keysProperties);

            CodeBinaryOperatorExpression notEquality = new CodeBinaryOperatorExpression(
                propertyRef,
                CodeBinaryOperatorType.IdentityInequality,
                new CodePrimitiveExpression(null));

            CodeBinaryOperatorType equalityOperator = CodeBinaryOperatorType.BooleanAnd;
            
            CodePropertyReferenceExpression equalityComparerDefaultProperty = new CodePropertyReferenceExpression(
                new CodeTypeReferenceExpression(CodeDomUtilities.GetGenericType(typeof(EqualityComparer<>), propertyDefinition.PropertyGet.Type)),
                "Default");

            // Value-equality branch: the current reference is non-null and
            // EqualityComparer<T>.Default reports it equal to the incoming value.
            CodeBinaryOperatorExpression valueEquality = new CodeBinaryOperatorExpression(notEquality, equalityOperator,
                    new CodeBinaryOperatorExpression(new CodeMethodInvokeExpression(equalityComparerDefaultProperty, "Equals", new CodePropertySetValueReferenceExpression(), propertyRef), CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(true)));

            CodeBinaryOperatorExpression bothAreNull = null;

            // The index is needed only here, to pair each key with its keyFieldNames element.
            int i = 0;
            foreach (CodeExpression fieldKeyExp in keyFields)
            {
                CodePrimitiveExpression fieldKey = (CodePrimitiveExpression)fieldKeyExp;
                string key = (string)fieldKey.Value;

                // Compares this.{Relation}{Key} with the keyFieldNames element at the same
                // position.
                CodeBinaryOperatorExpression field = new CodeBinaryOperatorExpression(
                    new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), property.Name + key),
                    CodeBinaryOperatorType.ValueEquality, keyFieldNames[i]);

                if (bothAreNull == null)
                    bothAreNull = field;
                else
                    bothAreNull = new CodeBinaryOperatorExpression(bothAreNull, CodeBinaryOperatorType.BooleanAnd, field);

                i++;
            }

            CodeBinaryOperatorExpression bothAreNullTest = new CodeBinaryOperatorExpression(
                new CodeBinaryOperatorExpression(propertyRef, CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null)),
                CodeBinaryOperatorType.BooleanAnd,
                new CodeBinaryOperatorExpression(new CodePropertySetValueReferenceExpression(), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null)));

            CodeBinaryOperatorExpression notChangedAndBothAreNull =
                new CodeBinaryOperatorExpression(bothAreNullTest, CodeBinaryOperatorType.BooleanAnd, bothAreNull);

            // The condition is built exactly as in the key variant, with stored relation key
            // properties in place of this entity's keys.
            ifNotChanged.Condition = new CodeBinaryOperatorExpression(valueEquality, CodeBinaryOperatorType.BooleanOr,
                new CodeBinaryOperatorExpression(notChangedOrNull, CodeBinaryOperatorType.BooleanOr, notChangedAndBothAreNull));

            // The assignment of value to the reference is put first in the true branch.
            ifNotChanged.TrueStatements.Insert(0, new CodeAssignStatement(
                propertyRef,
                new CodePropertySetValueReferenceExpression()));
        }

        /// <summary>
        /// Creates the init expression of the specified property type.
        /// </summary>
        /// <param name="codeDomProducer">CodeFluent Entities CodeDOM producer.</param>
        /// <param name="property">The property object requesting the init expression.</param>
        /// <exception cref="CodeFluentCodeDomProducerException"><paramref name="property"/> is an existing type without a parameter-less constructor.</exception>
        public static CodeExpression CreateInitExpression(CodeDomProducer codeDomProducer, Property property)
        {
            // Both arguments are required; null raises ArgumentNullException naming the parameter.
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");
            if (property == null)
                throw new ArgumentNullException("property");

            // The language-specific initExpression attribute on the property element takes
            // priority.
            string init = Helpers.GetLanguageAttribute<string>(property.Element, codeDomProducer.LanguageCode, "initExpression", "http://www.sytara.com/codefluent/producers.model/2005/1", null);

            // Falls back to the same attribute on the property's project entity when the property
            // has none.
            if (string.IsNullOrEmpty(init) && property.ProjectEntity != null)
            {
                init = Helpers.GetLanguageAttribute<string>(property.ProjectEntity.Element, codeDomProducer.LanguageCode, "initExpression", "http://www.sytara.com/codefluent/producers.model/2005/1", null);
            }


            // With no snippet found, an object creation of the property's CLR type is produced
            // instead.
            if (string.IsNullOrEmpty(init))
            {
                if (property.ProjectEntity != null)
                {
                    // For an existing CLR type, a public parameterless constructor is required,
                    // otherwise CodeFluentCodeDomProducerException is thrown with the type's full
                    // name.
                    if (property.ProjectEntity.IsExisting)
                    {
                        ConstructorInfo ctor = property.ProjectEntity.ExistingType.GetConstructor(Type.EmptyTypes);
                        if (ctor == null)
                            throw new CodeFluentCodeDomProducerException(SR.GetString("existingTypeNoParameterLessCtor", property.ProjectEntity.ExistingType.FullName));
                    }
                }
                // Builds a creation expression for the property's CLR type name, passing false for
                // the last argument.
                return CreateObjectCreateExpression(codeDomProducer, property.ClrFullTypeName, false);
            }
            else
                return new CodeSnippetExpression(init);
        }
    }
}
