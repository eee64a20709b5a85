namespace GalreTo.Producers.CodeDom
{
    using System;
    using System.CodeDom;
    using System.Collections.Generic;
    using GalreTo.Model;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Model.Rules;
    using Rule = GalreTo.Model.Rule;

    public sealed partial class CodeDomEntity
    {
        /// <summary>
        /// Gets the call of the method an entity event rule names: on the entity type for a
        /// static method, else on the current instance.
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <param name="entity">The entity, or the set for a collection event.</param>
        /// <param name="arguments">The call arguments.</param>
        /// <returns>The call.</returns>
        public static CodeMethodInvokeExpression GetInstanceRuleInvokeExpression(BaseRule rule, BaseType entity, params CodeExpression[] arguments)
        {
            EntityEventRule eventRule = rule as EntityEventRule;
            if (eventRule == null)
                throw new CodeFluentCodeDomProducerException(Resources.SR.GetString("unhandledBaseRuleType", rule != null ? rule.GetType().FullName : null));

            return GetInstanceRuleInvokeExpression(eventRule, entity, arguments);
        }

        /// <summary>
        /// Gets the call of the method an entity event rule names: on the entity type for a
        /// static method, else on the current instance.
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <param name="entity">The entity, or the set for a collection event.</param>
        /// <param name="arguments">The call arguments.</param>
        /// <returns>The call.</returns>
        public static CodeMethodInvokeExpression GetInstanceRuleInvokeExpression(EntityEventRule rule, BaseType entity, params CodeExpression[] arguments)
        {
            if (rule == null)
                throw new ArgumentNullException("rule");
            if (entity == null)
                throw new ArgumentNullException("entity");

            return new CodeMethodInvokeExpression(GetRuleTarget(rule.IsStaticMethod, entity), rule.MethodName, arguments ?? new CodeExpression[0]);
        }

        /// <summary>
        /// Gets the call of the method a property event rule names: on the property's entity type
        /// for a static method, else on the current instance.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="rule">The rule.</param>
        /// <param name="arguments">The call arguments.</param>
        /// <returns>The call.</returns>
        public static CodeMethodInvokeExpression GetInstanceRuleInvokeExpression(Property property, PropertyEventRule rule, params CodeExpression[] arguments)
        {
            if (property == null)
                throw new ArgumentNullException("property");
            if (rule == null)
                throw new ArgumentNullException("rule");

            return new CodeMethodInvokeExpression(GetRuleTarget(rule.IsStaticMethod, property.Entity), rule.MethodName, arguments ?? new CodeExpression[0]);
        }

        /// <summary>
        /// Gets a delegate of the given handler type over the method a property event rule names.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="rule">The rule.</param>
        /// <param name="handlerType">The delegate type.</param>
        /// <returns>The delegate creation.</returns>
        public static CodeDelegateCreateExpression GetInstanceRuleHandlerExpression(Property property, PropertyEventRule rule, Type handlerType)
        {
            if (handlerType == null)
                throw new ArgumentNullException("handlerType");

            return GetInstanceRuleHandlerExpression(property, rule, handlerType.FullName);
        }

        /// <summary>
        /// Gets a delegate of the given handler type over the method a property event rule names.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <param name="rule">The rule.</param>
        /// <param name="handlerTypeName">The full name of the delegate type.</param>
        /// <returns>The delegate creation.</returns>
        public static CodeDelegateCreateExpression GetInstanceRuleHandlerExpression(Property property, PropertyEventRule rule, string handlerTypeName)
        {
            if (property == null)
                throw new ArgumentNullException("property");
            if (rule == null)
                throw new ArgumentNullException("rule");

            return new CodeDelegateCreateExpression(new CodeTypeReference(handlerTypeName), GetRuleTarget(rule.IsStaticMethod, property.Entity), rule.MethodName);
        }

        /// <summary>
        /// Gets the statement that reads a property back from the copy dictionary with the
        /// property's own "copyFromExpression": the expression is code of the produced language,
        /// where {0} stands for the dictionary key of the property and {1} for its name.
        /// </summary>
        /// <param name="copyFrom">The copy-from expression.</param>
        /// <param name="propertyName">The prefix of the property path.</param>
        /// <param name="property">The property.</param>
        /// <returns>The statement.</returns>
        private static CodeStatement CreateCopyFromSnippet(string copyFrom, string propertyName, Property property)
        {
            return new CodeSnippetStatement(string.Format(System.Globalization.CultureInfo.InvariantCulture, copyFrom, propertyName + property.Name, property.Name));
        }

        /// <summary>
        /// Gets the name of the static property that holds the instance of a validator rule: the
        /// typed object's name, "Validator" and the rule's position among the typed object's rules,
        /// e.g. "EmailValidator2".
        /// </summary>
        /// <param name="validator">The validator rule.</param>
        /// <returns>The property name.</returns>
        public static string GetValidatorName(TypedObjectValidateRule validator)
        {
            if (validator == null)
                throw new ArgumentNullException("validator");

            int index = validator.TypedObject.Rules.IndexOf(validator.Rule);
            return ConvertUtilities.GetValidIdentifier(validator.TypedObject.Name + "Validator" + index.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Adds to a validation method the call of the method an entity validation rule names,
        /// passing the validation method's own arguments.
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <param name="method">The validation method.</param>
        /// <param name="statements">The statements the call is added to.</param>
        private static void AddValidateRule(Rule rule, CodeMemberMethod method, CodeStatementCollection statements)
        {
            EntityEventRule eventRule = (EntityEventRule)rule.Instance;
            CodeExpression[] arguments = new CodeExpression[method.Parameters.Count];
            for (int i = 0; i < arguments.Length; i++)
            {
                arguments[i] = new CodeArgumentReferenceExpression(method.Parameters[i].Name);
            }

            CodeExpressionStatement call = new CodeExpressionStatement(GetInstanceRuleInvokeExpression(eventRule, eventRule.Entity, arguments));
            UserData.SetCloneableMode(call, UserData.ClonableMode.NotCloneable);
            UserData.SetRule(call, rule);
            statements.Add(call);
        }

        /// <summary>
        /// Puts the generated properties of model properties in the order of the model, in the
        /// places the type's properties already hold; other members keep their place.
        /// </summary>
        private void ReorderProperties()
        {
            List<int> slots = new List<int>();
            List<CodeMemberProperty> properties = new List<CodeMemberProperty>();
            for (int i = 0; i < _codeType.Members.Count; i++)
            {
                CodeMemberProperty property = _codeType.Members[i] as CodeMemberProperty;
                if (property == null)
                    continue;

                PropertyDefinition definition = UserData.GetPropertyDefinition(property);
                if (definition != null && definition.Property != null && definition.PropertyGet == property)
                {
                    slots.Add(i);
                    properties.Add(property);
                }
            }

            List<CodeMemberProperty> ordered = new List<CodeMemberProperty>(properties);
            ordered.Sort(delegate(CodeMemberProperty x, CodeMemberProperty y)
            {
                int result = GetModelIndex(x).CompareTo(GetModelIndex(y));
                return result != 0 ? result : properties.IndexOf(x).CompareTo(properties.IndexOf(y));
            });

            for (int i = 0; i < slots.Count; i++)
            {
                _codeType.Members[slots[i]] = ordered[i];
            }
        }

        private int GetModelIndex(CodeMemberProperty property)
        {
            Property modelProperty = UserData.GetPropertyDefinition(property).Property;
            int index = _entity.Properties.IndexOf(modelProperty);
            return index < 0 ? int.MaxValue : index;
        }

        private static CodeExpression GetRuleTarget(bool isStatic, BaseType entity)
        {
            if (isStatic)
                return new CodeTypeReferenceExpression(entity.ClrFullTypeName);

            return new CodeThisReferenceExpression();
        }
    }
}
