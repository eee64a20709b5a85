/*
 * Generates the validation parts of an entity's CodeDom type. CreatePropertyValidatorsMembers
 * walks the enabled rules of each model property, lets production-event handlers veto or extend
 * each rule, runs the rule instance's own Produce and reports its validation messages as warnings.
 * Every TypedObjectValidateRule it finds then becomes a private static field plus a static
 * property that returns it. GetConstructorParameters builds that field's constructor arguments by
 * matching the rule's XML attributes to constructor parameters. CreateValidationMethods emits the
 * Validate overloads and interface implementations, and the instance wrappers add both results to
 * _codeType using the producer's IsEnabled as the filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.CodeDom;
using System.Reflection;
using System.CodeDom.Compiler;
using System.Globalization;

using GalreTo.Runtime;
using GalreTo.Runtime.ServiceModel;
using GalreTo.Runtime.Rules;
using GalreTo.Runtime.Utilities;
using GalreTo.Model;
using GalreTo.Model.Rules;

using GalreTo.Producers.CodeDom.Resources;
using GalreTo.Model.Code;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Represents the CodeDom helper class for entities.
    /// </summary>
    public sealed partial class CodeDomEntity
    {
        /// <summary>
        /// Creates property validators.
        /// </summary>
        public void CreatePropertyValidators()
        {
            // The same _codeDomProducer is passed twice: once as the CodeDom producer, and once as
            // the IProducer that handlers receive under the "producer" argument.
            _codeType.Members.AddRange(CreatePropertyValidatorsMembers(_codeDomProducer, _entity, new EnableNodeCallback(Enable), _codeDomProducer));
        }

        /// <summary>
        /// Creates the property validators members.
        /// </summary>
        /// <param name="codeDomProducer">The code DOM produceur.</param>
        /// <param name="entity">The entity.</param>
        /// <param name="enable">The enable predicate.</param>
        /// <param name="producer">The producer that is using the Code DOM producer.</param>
        /// <returns>Returns an evaluated array of Code DOM type members.</returns>
        public static CodeTypeMember[] CreatePropertyValidatorsMembers(CodeDomProducer codeDomProducer, Entity entity, EnableNodeCallback enable, IProducer producer)
        {
            // Only these three arguments are checked; producer is never dereferenced here, only
            // stored in the arguments dictionary.
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (enable == null)
                throw new ArgumentNullException("enable");

            // This list is also handed to handlers and rule instances as the "members" argument.
            // Anything they append ends up before the validator fields and properties added in the
            // second loop.
            List<CodeTypeMember> members = new List<CodeTypeMember>();
            // Validators are gathered during the scan and materialized in a separate pass, so
            // every rule has been produced and validated before any field is emitted.
            List<TypedObjectValidateRule> validators = new List<TypedObjectValidateRule>();

            foreach (GalreTo.Model.Property property in entity.Properties)
            {
                // Properties that are not IsModel are skipped with all their rules.
                if (property.IsModel)
                {
                    foreach (Rule rule in property.AllRules)
                    {
                        if (enable(rule))
                        {
                            // Raise an event to allow users to handle code generation of their own.
                            Dictionary<string, object> arguments = new Dictionary<string, object>(StringComparer.CurrentCultureIgnoreCase);
                            // The dictionary uses CurrentCultureIgnoreCase, so handlers can read
                            // these keys regardless of casing.
                            arguments["property"] = property;
                            arguments["rule"] = rule;
                            arguments["codeDomProducer"] = codeDomProducer;
                            arguments["producer"] = producer;
                            arguments["members"] = members;

                            // The Boolean returned here gates all default handling. When it is
                            // false the rule gets no Produce call, no rule-validation warnings and
                            // no generated validator.
                            if (codeDomProducer.RaiseCodeDomProduction(
                                codeDomProducer,
                                new CodeDomProductionEventArgs(
                                    CodeDomProductionEventType.TypedObjectValidatorsCreating,
                                    arguments,
                                    true)))
                            {
                                // A rule without an Instance produces nothing beyond the event
                                // above.
                                if (rule.Instance != null)
                                {
                                    // Produce receives the same dictionary the event handlers saw,
                                    // including any changes they made to it.
                                    rule.Instance.Produce(arguments);

                                    // Each message from RuleDescriptor.ValidateRule becomes its
                                    // own warning, and generation continues. For example, two
                                    // messages yield two warnings, and the rule is still collected
                                    // below if it is a TypedObjectValidateRule.
                                    foreach (string validateRule in GalreTo.Model.Design.Rules.RuleDescriptor.ValidateRule(rule.Instance))
                                    {
                                        codeDomProducer.RaiseProduction(
                                            codeDomProducer,
                                            ProductionEventArgs.CreateWarningEvent("Rule '" + rule.DisplayName + "' is invalid: " + validateRule, codeDomProducer.Producer.Name));
                                    }

                                    // Only rule instances that are TypedObjectValidateRule get a
                                    // field and property. Other instances contribute only through
                                    // Produce.
                                    TypedObjectValidateRule typedObjectValidateRule = rule.Instance as TypedObjectValidateRule;

                                    if (typedObjectValidateRule != null)
                                        validators.Add(typedObjectValidateRule);
                                }
                            }
                        }
                    }
                }
            }

            foreach (TypedObjectValidateRule validator in validators)
            {
                // The generated property uses this name as is, while the backing field uses its
                // PrivateMemberCamel conversion.
                string name = GetValidatorName(validator);
                CodeMemberField field = new CodeMemberField(validator.ResolvedRuntimeType, ConvertUtilities.PrivateMemberCamel(name));
                UserData.SetCloneableMode(field, UserData.ClonableMode.NotCloneable);
                members.Add(field);
                // Private static means one validator instance is built in the field initializer
                // and shared by every instance of the generated entity.
                field.Attributes = MemberAttributes.Static | MemberAttributes.Private;
                // The NonSerialized attribute is added in the syntax of the producer's target
                // language.
                CodeDomUtilities.AddNonSerializedAttribute(codeDomProducer.LanguageCode, field);

                // The argument list starts with the failure-handler expression, followed by values
                // taken from the rule's XML. GetConstructorParameters throws rather than return
                // when no suitable constructor exists.
                CodeExpression[] initExpressions = GetConstructorParameters(codeDomProducer, validator);
                if (initExpressions != null)
                    field.InitExpression = new CodeObjectCreateExpression(validator.ResolvedRuntimeType, initExpressions);
                else
                    field.InitExpression = new CodeObjectCreateExpression(validator.ResolvedRuntimeType);

                // The accessor exposes the static field with the visibility the rule requests.
                CodeMemberProperty property = new CodeMemberProperty();
                UserData.SetCloneableMode(property, UserData.ClonableMode.NotCloneable);
                UserData.SetTrace(property, false);
                members.Add(property);
                property.Name = name;
                property.Type = field.Type;
                // The property starts with Static alone. A RuntimeVisibility outside the five
                // cases below leaves it with no access flag added.
                property.Attributes = MemberAttributes.Static;

                // Each runtime visibility maps to the matching access flag on the generated
                // property, alongside the Static attribute.
                switch (validator.RuntimeVisibility)
                {
                    case MemberVisibility.Private: property.Attributes |= MemberAttributes.Private; break;
                    case MemberVisibility.Internal: property.Attributes |= MemberAttributes.Assembly; break;
                    case MemberVisibility.Public: property.Attributes |= MemberAttributes.Public; break;
                    case MemberVisibility.Protected: property.Attributes |= MemberAttributes.Family; break;
                    
                    case MemberVisibility.ProtectedInternal:
                        property.Attributes |= MemberAttributes.FamilyOrAssembly;
                        break;
                }

                // The getter qualifies the field with the entity's full CLR type name, so the
                // reference resolves through the type rather than through an instance.
                property.GetStatements.Add(
                    new CodeMethodReturnStatement(new CodeFieldReferenceExpression(
                        new CodeTypeReferenceExpression(entity.ClrFullTypeName), field.Name)));

                // Raise an event to notify a rule validator has been created.
                //
                codeDomProducer.RaiseCodeDomProduction(
                    codeDomProducer,
                    new CodeDomProductionEventArgs(
                        CodeDomProductionEventType.TypedObjectValidatorsCreated,
                        validator.Rule,
                        false));
            }

            // Returned order: members appended by handlers or Produce, then a field/property pair
            // for each collected validator, in rule order.
            return members.ToArray();
        }

        #region GetConstructorParameters

        /// <summary>
        /// Gets the constructor parameter code expressions of a rule.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="rule">The rule.</param>
        /// <returns>Returns an array of code expressions.</returns>
        public static CodeExpression[] GetConstructorParameters(CodeDomBaseProducer producer, BaseRule rule)
        {
            if (producer == null)
                throw new ArgumentNullException("producer");
            if (rule == null)
                throw new ArgumentNullException("rule");

            // Final order: the failure-handler expression first, then one expression for every
            // other constructor parameter, in declaration order.
            List<CodeExpression> initExpressions = new List<CodeExpression>();
            // For any rule that is not a TypedObjectValidateRule, constructor stays null and the
            // method ends in the unhandledBaseRuleType exception.
            TypedObjectValidateRule validateRule = rule as TypedObjectValidateRule;
            ConstructorInfo constructor = null;

            if (validateRule != null)
            {
                // Without a RuntimeType there is nothing to reflect on, so a RuleCi built from the
                // rule supplies the parameter list.
                if (rule.RuntimeType == null)
                {
                    constructor = new RuleCi(validateRule);
                }
                else
                {
                    // The first public instance constructor whose first parameter accepts an
                    // IValueValidationFailureHandler is chosen. Reflection does not guarantee the
                    // order of GetConstructors, so with several such constructors the pick is not
                    // fixed.
                    foreach (ConstructorInfo ci in rule.RuntimeType.GetConstructors(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
                    {
                        ParameterInfo[] parameters = ci.GetParameters();

                        // The Length check keeps parameterless constructors from causing an index
                        // error.
                        if (parameters.Length > 0 && typeof(IValueValidationFailureHandler).IsAssignableFrom(parameters[0].ParameterType))
                        {
                            constructor = ci;
                            break;
                        }
                    }

                    if (constructor == null)
                    {
                        // The error names ResolvedRuntimeType, while the search ran on
                        // RuntimeType.
                        throw new CodeFluentCodeDomProducerException(SR.GetString("noSuitableRuleConstructor", rule.ResolvedRuntimeType));
                    }
                }

                // The handler argument is a static Current property, for example X.Current when
                // FailureHandlerTypeName is X. Otherwise the producer's default failure-handler
                // type name is used.
                if (validateRule.FailureHandlerTypeName != null)
                    initExpressions.Add(new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(validateRule.FailureHandlerTypeName), "Current"));
                else
                    initExpressions.Add(new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(CodeDomLocal.GetValueValidationFailureHandlerTypeName(producer)), "Current"));
            }

            if (constructor != null)
            {
                // The first pass maps each parameter to an expression taken from the rule element,
                // and the second pass fills gaps and fixes the order.
                ParameterInfo[] parameters = constructor.GetParameters();
                Dictionary<ParameterInfo, CodeExpression> values = new Dictionary<ParameterInfo, CodeExpression>();

                foreach (ParameterInfo pi in parameters)
                {
                    string parameterName = pi.Name;
                    RuleParameterAttribute parameterAttribute = AssemblyUtilities.GetAttribute<RuleParameterAttribute>(pi);

                    // A non-empty RuleParameterAttribute.Name replaces the CLR parameter name as
                    // the XML attribute to read.
                    if (parameterAttribute != null && !string.IsNullOrEmpty(parameterAttribute.Name)) 
                        parameterName = parameterAttribute.Name;

                    // A missing or empty attribute gives this parameter no entry in values, so it
                    // falls back to a default in the second pass.
                    string attributeValue = rule.Rule.Element.GetAttribute(parameterName);

                    if (!string.IsNullOrEmpty(attributeValue))
                    {
                        // The array flag is read from "<name>IsArray", then from "<name>-isArray",
                        // and defaults to false. For a parameter named values, values="a,b" with
                        // valuesIsArray="true" is split into two items.
                        bool isArray = XmlUtilities.GetAttribute(rule.Rule.Element, parameterName + "IsArray", false);

                        if (!isArray)
                            isArray = XmlUtilities.GetAttribute(rule.Rule.Element, parameterName + "-isArray", false);

                        // The culture comes from "<name>-culture", or from "<name>-cultureName"
                        // when the first is missing or empty.
                        string cultureName = XmlUtilities.GetAttribute<string>(rule.Rule.Element, parameterName + "-culture", null);

                        if (string.IsNullOrEmpty(cultureName))
                            cultureName = XmlUtilities.GetAttribute<string>(rule.Rule.Element, parameterName + "-cultureName", null);

                        CultureInfo culture;

                        if (cultureName != null)
                        {
                            int cultureLCID;

                            // A numeric value is taken as an LCID, for example "1036" goes through
                            // GetCultureInfo(1036). Any other value, such as "fr-FR", is looked up
                            // by name. An unknown value throws from CultureInfo.
                            if (int.TryParse(cultureName, out cultureLCID))
                                culture = CultureInfo.GetCultureInfo(cultureLCID);
                            else
                                culture = CultureInfo.GetCultureInfo(cultureName);
                        }
                        else
                        {
                            // Without a culture attribute, values are parsed with the culture of
                            // the process running the producer, so decimal separators in the model
                            // depend on that machine.
                            culture = CultureInfo.CurrentCulture;
                        }

                        // "<name>-typeName" overrides the conversion target; it defaults to the
                        // parameter's assembly-qualified type name.
                        string typeName = XmlUtilities.GetAttribute<string>(rule.Rule.Element, parameterName + "-typeName", pi.ParameterType.AssemblyQualifiedName);

                        if (isArray)
                        {
                            // Items are split on commas, and each one is converted separately with
                            // the same type name and culture before being wrapped in a primitive
                            // expression.
                            List<string> items = ConvertUtilities.SplitToList<string>(attributeValue, new char[] { ',' });
                            List<CodeExpression> expressions = new List<CodeExpression>(items.Count);

                            foreach (string item in items)
                            {
                                expressions.Add(CodeDomUtilities.CreateCodePrimitiveExpression(ConvertUtilities.ChangeType(item, typeName, culture)));
                            }

                            CodeArrayCreateExpression arrayCreate = new CodeArrayCreateExpression(pi.ParameterType, expressions.ToArray());
                            values.Add(pi, arrayCreate);
                        }
                        else if (pi.ParameterType == typeof(Type))
                        {
                            // Type parameters take the raw attribute value as the operand of a
                            // typeof expression; culture and typeName play no part here.
                            values.Add(pi, new CodeTypeOfExpression(attributeValue));
                        }
                        else
                        {
                            // A scalar value is converted once and emitted as a primitive literal.
                            values.Add(pi, CodeDomUtilities.CreateCodePrimitiveExpression(ConvertUtilities.ChangeType(attributeValue, typeName, culture)));
                        }
                    }
                }

                // Every parameter typed as a failure handler is skipped here, because the single
                // handler expression was already placed first.
                foreach (ParameterInfo pi in parameters)
                {
                    if (!typeof(IValueValidationFailureHandler).IsAssignableFrom(pi.ParameterType))
                    {
                        CodeExpression valueExpression;

                        // Fallback order: value from the XML, then
                        // RuleParameterAttribute.DefaultValue, then default(T) for the parameter
                        // type.
                        if (values.TryGetValue(pi, out valueExpression))
                        {
                            initExpressions.Add(valueExpression);
                        }
                        else
                        {
                            // Inherited attributes are included, and only the first
                            // RuleParameterAttribute found is used.
                            object[] customAttributes = pi.GetCustomAttributes(typeof(RuleParameterAttribute), true);

                            if (customAttributes != null && customAttributes.Length > 0)
                            {
                                RuleParameterAttribute customAttribute = (RuleParameterAttribute)customAttributes[0];
                                initExpressions.Add(CodeDomUtilities.CreateCodePrimitiveExpression(customAttribute.DefaultValue));
                            }
                            else
                            {
                                initExpressions.Add(new CodeDefaultValueExpression(new CodeTypeReference(pi.ParameterType)));
                            }
                        }
                    }
                }

                // Worked case: for a constructor (handler, int min, int max), min="1" and no max
                // attribute or RuleParameterAttribute give [Handler.Current, 1, default(int)].
                return initExpressions.ToArray();
            }

            // This is reached only for a rule that is not a TypedObjectValidateRule, because the
            // other paths either set constructor or throw.
            throw new CodeFluentCodeDomProducerException(SR.GetString("unhandledBaseRuleType", rule.GetType().FullName));
        }

        #endregion GetConstructorParameters

        private void CreateValidationMethods()
        {
            // The instance path always generates for the entity type itself, so proxy is false.
            CodeMemberMethod[] methods = CreateValidationMethods(_codeDomProducer, _entity, new EnableNodeCallback(Enable), false);

            // An empty result, which the static method returns for a lightweight NoValidation
            // entity, adds nothing and records nothing.
            if (methods.Length > 0)
            {
                // helper for CodeDomOrder.
                UserData.SetValidate(_codeType, methods[0]);
                _codeType.Members.AddRange(methods);
            }
        }

        /// <summary>
        /// Translates the clr full type name.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <param name="obj">The typed object.</param>
        /// <returns>Returns the full name.</returns>
        public static string TranslateClrFullTypeName(BaseProducer producer, ITypedObject obj)
        {
            // Types that are not model-nullable keep their declared CLR full name. Only nullable
            // ones are translated through the producer's type mapping.
            if (!obj.IsModelNullable)
                return obj.ClrFullTypeName;

            // C# is used when the producer is not a CodeDom producer and so has no language code
            // of its own.
            LanguageCode languageCode = LanguageCode.CSharp;
            CodeDomBaseProducer codeDomProducer = producer as CodeDomBaseProducer;

            if (codeDomProducer != null)
                languageCode = codeDomProducer.LanguageCode;

            return CodeDomUtilities.GetTypeName(Helpers.GetType(producer, obj, true), languageCode);
        }

        /// <summary>
        /// Backs the EnableNodeCallback passed to both static generators, so rule filtering follows
        /// the producer's IsEnabled.
        /// </summary>
        private bool Enable(Node node)
        {
            return _codeDomProducer.IsEnabled(node);
        }

        /// <summary>
        /// Creates the validation methods.
        /// </summary>
        /// <param name="codeDomProducer">The code DOM produceur.</param>
        /// <param name="entity">The entity.</param>
        /// <param name="enable">The enable predicate.</param>
        /// <param name="proxy"><c>true</c> if it is a proxy, <c>false</c> otherwise.</param>
        /// <returns>Returns an array of validation methods.</returns>
        public static CodeMemberMethod[] CreateValidationMethods(CodeDomProducer codeDomProducer, Entity entity, EnableNodeCallback enable, bool proxy)
        {
            if (codeDomProducer == null)
                throw new ArgumentNullException("codeDomProducer");
            if (entity == null)
                throw new ArgumentNullException("entity");
            if (enable == null)
                throw new ArgumentNullException("enable");

            // Methods are returned in creation order, which the instance caller relies on when it
            // takes the first one.
            List<CodeMemberMethod> methods = new List<CodeMemberMethod>();

            // NoValidation short-circuits all other validation: a non-lightweight entity gets only
            // an explicit IGalreToValidator.Validate that always returns null, and a
            // lightweight one gets no methods at all.
            if ((entity.ValidationModes & EntityValidationModes.NoValidation) == EntityValidationModes.NoValidation)
            {
                if (!entity.IsLightWeight)
                {
                    CodeMemberMethod method = new CodeMemberMethod();
                    method.Name = "Validate";
                    method.ReturnType = new CodeTypeReference(typeof(string));
                    method.Parameters.Add(new CodeParameterDeclarationExpression(typeof(CultureInfo), "culture"));
                    method.PrivateImplementationType = new CodeTypeReference(typeof(IGalreToValidator));
                    method.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(null)));
                    methods.Add(method);
                }

                // The NoValidation path returns before any summary, foreign-validation or property
                // logic is generated.
                return methods.ToArray();
            }

            // Project-derived entities are fully delegated, so none of the overloads built below
            // are emitted for them.
            if (entity.IsProjectDerived)
                return CreateDerivedValidationMethods(codeDomProducer, entity, enable, proxy);

            // Add the first base validate member.
            CodeMemberMethod validate = new CodeMemberMethod();
            // This public Validate(culture) returns a message string, or whatever the persistence
            // call returns.
            validate.Attributes = MemberAttributes.Public;
            validate.Name = "Validate";
            validate.ReturnType = new CodeTypeReference(typeof(string));
            validate.Parameters.Add(new CodeParameterDeclarationExpression(typeof(CultureInfo), "culture"));
            methods.Add(validate);

            // FirstMessage mode calls ValidateFirst; otherwise Validate is called with a null
            // third argument.
            if ((entity.ValidationModes & EntityValidationModes.FirstMessage) == EntityValidationModes.FirstMessage)
            {
                validate.Statements.Add(
                    new CodeMethodReturnStatement(
                        new CodeMethodInvokeExpression(
                            Helpers.GetPersistenceReferenceExpression(), "ValidateFirst",
                                new CodeArgumentReferenceExpression("culture"),
                                new CodeThisReferenceExpression())));
            }
            else
            {
                validate.Statements.Add(
                    new CodeMethodReturnStatement(
                        new CodeMethodInvokeExpression(
                            Helpers.GetPersistenceReferenceExpression(), "Validate",
                                new CodeArgumentReferenceExpression("culture"),
                                new CodeThisReferenceExpression(),
                                new CodePrimitiveExpression(null))));
            }

            // Validate(culture, results) implements IGalreToSummaryValidator. Its body runs, in
            // order: OnClean rules, foreign validation, entity-level ValidateMember, each
            // property's checks, AfterClean rules, and the PostValidation action.
            CodeMemberMethod validateSummary = new CodeMemberMethod();
            validateSummary.Name = "Validate";
            validateSummary.Attributes = MemberAttributes.Public;
            validateSummary.Parameters.Add(new CodeParameterDeclarationExpression(typeof(CultureInfo), "culture"));
            validateSummary.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IList<GalreToValidationException>), "results"));
            validateSummary.ImplementationTypes.Add(typeof(IGalreToSummaryValidator));
            methods.Add(validateSummary);
            CodeDomUtilities.CreateThrowIfNull(new CodeArgumentReferenceExpression("results"), "results");

            // Rules hooked to OnClean and AfterClean are emitted only when the producer allows
            // external code, and each is still filtered by enable.
            if (codeDomProducer.MustAllowExternalCode)
            {
                foreach (Rule rule in entity.Rules.GetEntityEvents(EntityEventType.OnClean))
                {
                    if (enable(rule))
                        AddValidateRule(rule, validateSummary, validateSummary.Statements);
                }
            }

            // Lightweight entities skip the foreign-validation block entirely.
            if (!entity.IsLightWeight)
            {
                CodeVariableDeclarationStatement result;
                // Statements added to condition.TrueStatements run inside the condition that
                // AddCancelableRaiseAction creates for the ForeignValidation action, and result
                // names the local holding that action's outcome.
                CodeConditionStatement condition = Helpers.AddCancelableRaiseAction(codeDomProducer, validateSummary, validateSummary.Statements, GalreToEntityAction.ForeignValidation, new CodeArgumentReferenceExpression("results"), null, new CodeArgumentReferenceExpression("culture"), out result);
                CodeVariableDeclarationStatement foreignErrorMessage = CodeDomUtilities.GetUniqueVariable(validateSummary, typeof(string), "externalValidate");
                condition.TrueStatements.Add(foreignErrorMessage);
                CodeConditionStatement foreignCondition = new CodeConditionStatement();
                foreignCondition.Condition = new CodeBinaryOperatorExpression(
                    new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(result.Name), "Argument"),
                    CodeBinaryOperatorType.IdentityInequality,
                    CodeDomUtilities.CreateCodePrimitiveExpression(null));
                // When the action supplies a non-null Argument, its ToString becomes the error
                // message.
                foreignCondition.TrueStatements.Add(new CodeAssignStatement(
                    new CodeVariableReferenceExpression(foreignErrorMessage.Name),
                    new CodeMethodInvokeExpression(
                        new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(result.Name), "Argument"), "ToString")));
                // Otherwise a localized message is used, keyed by the proxy or entity type name
                // plus ".ExternalValidate". For example, entity Shop.Order without proxy uses key
                // "Shop.Order.ExternalValidate", with default text "Type 'Shop.Order' cannot be
                // validated.".
                foreignCondition.FalseStatements.Add(new CodeAssignStatement(
                    new CodeVariableReferenceExpression(foreignErrorMessage.Name),
                    CodeDomLocal.CreateGetStringWithDefaultExpression(codeDomProducer, (proxy ? entity.ProxyClrFullTypeName : entity.ClrFullTypeName) + ".ExternalValidate",
                    "Type '" + entity.ClrFullTypeName + "' cannot be validated.",
                    new CodeArgumentReferenceExpression("culture"))));
                condition.TrueStatements.Add(foreignCondition);
                // The chosen message is recorded in results through the persistence
                // AddValidationError helper.
                condition.TrueStatements.Add(new CodeMethodInvokeExpression(Helpers.GetPersistenceReferenceExpression(), "AddValidationError",
                    new CodeArgumentReferenceExpression("results"),
                    new CodeVariableReferenceExpression(foreignErrorMessage.Name)));
            }

            // Raise the validation on the entity itself.
            validateSummary.Statements.Add(
                new CodeMethodInvokeExpression(
                    Helpers.GetPersistenceReferenceExpression(), "ValidateMember",
                        new CodeArgumentReferenceExpression("culture"),
                        new CodeArgumentReferenceExpression("results"),
                        new CodeThisReferenceExpression(),
                        new CodePrimitiveExpression(null)));

            // Validate all properties now.
            foreach (GalreTo.Model.Property property in entity.Properties)
            {
                // Each property adds its own checks after the entity-level ValidateMember call.
                AddPropertyValidation(codeDomProducer, entity, validateSummary, property, enable, proxy);
            }

            if (codeDomProducer.MustAllowExternalCode)
            {
                foreach (Rule rule in entity.Rules.GetEntityEvents(EntityEventType.AfterClean))
                {
                    if (enable(rule))
                        AddValidateRule(rule, validateSummary, validateSummary.Statements);
                }
            }

            // Raise a post-production event.
            Helpers.AddRaiseAction(codeDomProducer, entity, validateSummary.Statements, GalreToEntityAction.PostValidation, new CodeArgumentReferenceExpression("results"));

            // Add all other validate methods.
            CodeMemberMethod validateSummaryDerived = new CodeMemberMethod();
            // This parameterless overload validates with the current culture and throws
            // GalreToValidationException when a message comes back.
            validateSummaryDerived.Attributes = MemberAttributes.Final | MemberAttributes.Public;
            // Copying the name keeps this overload named Validate, the same as the summary method.
            validateSummaryDerived.Name = validateSummary.Name;
            // The call binds to the public Validate(culture) string overload, which receives the
            // current culture. Any non-null message is then thrown as a
            // GalreToValidationException.
            CodeVariableDeclarationStatement validateResult = CodeDomUtilities.GetUniqueVariable(validateSummaryDerived, typeof(string), "var", new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Validate", CodeDomUtilities.CreateCurrentCulture()));
            validateSummaryDerived.Statements.Add(validateResult);
            validateSummaryDerived.Statements.Add(
                new CodeConditionStatement(
                    CodeDomUtilities.CreateIfNotNull(
                        new CodeVariableReferenceExpression(validateResult.Name)),
                    CodeDomUtilities.CreateThrow(typeof(GalreToValidationException),
                        new CodeVariableReferenceExpression(validateResult.Name))));
            methods.Add(validateSummaryDerived);

            CodeMemberMethod validateResultDerived = new CodeMemberMethod();
            validateResultDerived.Name = validateSummaryDerived.Name;
            validateResultDerived.ReturnType = new CodeTypeReference(typeof(string));
            validateResultDerived.Parameters.Add(new CodeParameterDeclarationExpression(typeof(CultureInfo), "culture"));
            // The explicit IGalreToValidator implementation forwards to the public
            // Validate(culture) so both entry points give the same result.
            validateResultDerived.PrivateImplementationType = new CodeTypeReference(typeof(IGalreToValidator));
            CodeVariableDeclarationStatement localValidateResult = CodeDomUtilities.GetUniqueVariable(validateResultDerived, typeof(string), "localValidate", new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Validate", new CodeArgumentReferenceExpression("culture")));
            validateResultDerived.Statements.Add(localValidateResult);
            validateResultDerived.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(localValidateResult.Name)));
            methods.Add(validateResultDerived);

            // Explicit IGalreToMemberValidator.Validate passes its three arguments unchanged to an
            // instance ValidateMember.
            CodeMemberMethod validateMemberDerived = new CodeMemberMethod();
            methods.Add(validateMemberDerived);
            validateMemberDerived.Name = "Validate";
            validateMemberDerived.PrivateImplementationType = new CodeTypeReference(typeof(IGalreToMemberValidator));
            validateMemberDerived.Parameters.Add(new CodeParameterDeclarationExpression(typeof(CultureInfo), "culture"));
            validateMemberDerived.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "memberName"));
            validateMemberDerived.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IList<GalreToValidationException>), "results"));
            validateMemberDerived.Statements.Add(
                new CodeMethodInvokeExpression(
                    new CodeThisReferenceExpression(), "ValidateMember",
                        new CodeArgumentReferenceExpression("culture"),
                        new CodeArgumentReferenceExpression("memberName"),
                        new CodeArgumentReferenceExpression("results")));

            // This path returns five methods in this order: Validate(culture), Validate(culture,
            // results), Validate(), explicit IGalreToValidator.Validate and explicit
            // IGalreToMemberValidator.Validate.
            return methods.ToArray();
        }
    }
}
