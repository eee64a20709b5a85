/*
 * Builds the CodeDom members that give a produced entity class its runtime behaviour: two Validate
 * overrides, the EntityState and RowVersion properties, and the EntityDisplayName property.
 * CreateRuntimeProperties decides which properties an entity gets, and the instance wrappers
 * forward to public static creators that take the producer, type declaration and entity
 * explicitly. Each property creator builds a PropertyDefinition, adds guard statements to its
 * getter or setter, registers it on the type through UserData, and raises a
 * CreatePropertyDefinition production event as its last step. Optional XML attributes in the
 * producer namespace on the project, entity or property elements switch null validation on or off
 * and pick type converters.
 */
namespace GalreTo.Producers.CodeDom
{
    using System;
    using System.CodeDom;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;

    using GalreTo.Model;
    using GalreTo.Model.Common;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Model.Rules;
    using GalreTo.Producers;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Design;
    using GalreTo.Runtime.Utilities;

    using Microsoft.CSharp;

    /// <summary>
    /// Represents a producer to produce .Net entities using the CodeDom technology.
    /// </summary>
    public sealed partial class CodeDomEntity
    {
        #region Fields

        /// <summary>
        /// XML namespace in which the producer reads its attributes (nullValidate, typeConverter,
        /// rowVersionTypeConverter); an attribute with the same local name in any other namespace
        /// is ignored.
        /// </summary>
        private const string ProducersNamespaceUri = "http://www.sytara.com/codefluent/producers.model/2005/1";

        #endregion
        
        #region Properties

        /// <summary>
        /// Gets the CodeDom type declaration instance.
        /// </summary>
        /// The CodeDom type declaration instance.
        public CodeTypeDeclaration CodeType
        {
            get
            {
                // This is the declaration that CreateDisplayNameProperties adds its members to.
                return _codeType;
            }
        }

        #endregion

        #region Create Validation

        /// <summary>
        /// Creates validations methods.
        /// </summary>
        /// <param name="codeDomProducer">the code dom producer.</param>
        /// <param name="entity">The entity to produce.</param>
        /// <param name="enable">The callback to test activity.</param>
        /// <param name="proxy">Use proxies?</param>
        /// <returns>The validation methods to insert into the entity.</returns>
        public static CodeMemberMethod[] CreateDerivedValidationMethods(CodeDomProducer codeDomProducer, Entity entity, EnableNodeCallback enable, bool proxy)
        {
            // Only the reference arguments are checked; proxy is a bool and only changes the
            // resource key prefix used by the null checks.
            if (codeDomProducer == null)
            {
                throw new System.ArgumentNullException("codeDomProducer");
            }
            if (entity == null)
            {
                throw new System.ArgumentNullException("entity");
            }
            if (enable == null)
            {
                throw new System.ArgumentNullException("enable");
            }
            // The returned array keeps insertion order: the string-returning Validate(culture)
            // first, then Validate(culture, results).
            List<CodeMemberMethod> list = new List<CodeMemberMethod>();

            CodeMemberMethod methodSummaryValidate = new CodeMemberMethod();
            // Override is set and the body calls base.Validate, so the generated class compiles
            // only if its base type has an overridable Validate(CultureInfo) that returns string.
            methodSummaryValidate.Attributes = MemberAttributes.Public | MemberAttributes.Overloaded | MemberAttributes.Override;
            methodSummaryValidate.Name = "Validate";
            methodSummaryValidate.ReturnType = new CodeTypeReference(typeof(string));
            methodSummaryValidate.Parameters.Add(new CodeParameterDeclarationExpression(typeof(CultureInfo), "culture"));
            list.Add(methodSummaryValidate);

            // This overload has no entity-specific logic; it only returns base.Validate(culture).
            methodSummaryValidate.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), methodSummaryValidate.Name, new CodeArgumentReferenceExpression("culture"))));

            // The void overload appends messages to results in this order: Validate-event rules,
            // then the base call, then per-property null checks, then Update-event rules.
            CodeMemberMethod methodValidate = new CodeMemberMethod();
            methodValidate.Name = "Validate";
            methodValidate.Attributes = MemberAttributes.Public | MemberAttributes.Overloaded | MemberAttributes.Override;
            methodValidate.Parameters.Add(new CodeParameterDeclarationExpression(typeof(CultureInfo), "culture"));
            methodValidate.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IList<GalreToValidationException>), "results"));
            list.Add(methodValidate);
            
            // Rule invocations are emitted only when the producer allows external code; otherwise
            // this overload holds just the base call and the property checks.
            if (codeDomProducer.MustAllowExternalCode)
            {
                foreach (Rule rule in entity.Rules.GetEntityEvents(EntityEventType.Validate))
                {
                    if (enable(rule))
                    {
                        // GetUniqueVariable gives each rule its own local name starting with "s",
                        // so several enabled rules in one method don't declare the same variable
                        // twice.
                        CodeVariableDeclarationStatement varString = CodeDomUtilities.GetUniqueVariable(methodValidate, typeof(string), "s");
                        // The cast throws InvalidCastException during generation if a
                        // Validate-event rule's Instance is not an EntityEventRule.
                        varString.InitExpression = GetInstanceRuleInvokeExpression(((EntityEventRule)rule.Instance), entity, new CodeArgumentReferenceExpression("culture"));
                        methodValidate.Statements.Add(varString);

                        CodeConditionStatement conditionString = new CodeConditionStatement();
                        methodValidate.Statements.Add(conditionString);
                        // A rule that returns null has passed; any non-null string is its error
                        // message.
                        conditionString.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression(varString.Name), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null));
                        // The message is handed to the persistence object's AddValidationError
                        // together with the caller's results list.
                        conditionString.TrueStatements.Add(new CodeMethodInvokeExpression(Helpers.GetPersistenceReferenceExpression(), "AddValidationError", new CodeArgumentReferenceExpression("results"), new CodeVariableReferenceExpression(varString.Name)));
                    }
                }
            }

            // The base call comes after the Validate-event rules and before the property checks,
            // so in results the rule messages precede the base class messages.
            methodValidate.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), methodValidate.Name, new CodeArgumentReferenceExpression("culture"), new CodeArgumentReferenceExpression("results")));
            
	        // Every property goes through the filter in AddPropertyValidation; most of them end up
	        // with no check.
	        foreach (Property property in entity.Properties)
            {
                AddPropertyValidation(codeDomProducer, entity, methodValidate, property, enable, proxy);
            }
	        
            // Update-event rules use the same emit pattern as the Validate-event rules above, but
            // they run last, after the property checks.
            if (codeDomProducer.MustAllowExternalCode)
	        {
	            foreach (Rule rule in entity.Rules.GetEntityEvents(EntityEventType.Update))
	            {
	                if (enable(rule))
	                {
	                    CodeVariableDeclarationStatement varString = CodeDomUtilities.GetUniqueVariable(methodValidate, typeof(string), "s");
	                    varString.InitExpression = GetInstanceRuleInvokeExpression(((EntityEventRule)rule.Instance), entity, new CodeArgumentReferenceExpression("culture"));
	                    methodValidate.Statements.Add(varString);

	                    CodeConditionStatement conditionString = new CodeConditionStatement();
	                    methodValidate.Statements.Add(conditionString);
	                    conditionString.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression(varString.Name), CodeBinaryOperatorType.IdentityInequality, new CodePrimitiveExpression(null));
	                    conditionString.TrueStatements.Add(new CodeMethodInvokeExpression(Helpers.GetPersistenceReferenceExpression(), "AddValidationError", new CodeArgumentReferenceExpression("results"), new CodeVariableReferenceExpression(varString.Name)));
	                }
	            }
	        }

            return list.ToArray();
        }

        /// <summary>
        /// Emits a null/default check only when all six tests pass: the property is a model
        /// property, is not the persistence identity, is not bool, is not a set, is not nullable,
        /// and must use the persistence default value.
        /// </summary>
        private static void AddPropertyValidation(CodeDomProducer codeDomProducer, Entity entity, CodeMemberMethod summaryValidate, Property property, EnableNodeCallback enable, bool proxy)
        {
            if (!property.IsModel)
            {
                return;
            }

            if (property.IsPersistenceIdentity)
            {
                return;
            }

            // The test compares full CLR type name strings, so only a property whose
            // ClrFullTypeName is exactly "System.Boolean" is skipped here.
            if (property.ClrFullTypeName == typeof(bool).FullName)
            {
                return;
            }

            if (property.IsSet)
            {
                return;
            }

            if (property.IsNullable)
            {
                return;
            }

	        // A property that reaches this point but does not use the persistence default value
	        // gets no check.
	        if (!property.MustUsePersistenceDefaultValue)
	        {
	            return;
	        }

            AddNonNullablePropertyValidation(codeDomProducer, entity, summaryValidate, property, proxy);
        }

		/// <summary>
		/// The property is typed as ITypedObject here, so only its Element, Name, TypedDefaultValue
		/// and IsEntity members are used.
		/// </summary>
		private static void AddNonNullablePropertyValidation(CodeDomProducer codeDomProducer, Entity entity, CodeMemberMethod summaryValidate, ITypedObject property, bool proxy)
		{
            // nullValidate is resolved from most general to most specific: the project default is
            // true, the entity element overrides it, and the property element overrides both.
            // Example: project unset gives true, entity "false" gives false, property "true" gives
            // true.
            bool nullValidate = XmlUtilities.GetAttribute(entity.Project.Element, "nullValidate", ProducersNamespaceUri, true);
            nullValidate = XmlUtilities.GetAttribute(entity.Element, "nullValidate", ProducersNamespaceUri, nullValidate);
            nullValidate = XmlUtilities.GetAttribute(property.Element, "nullValidate", ProducersNamespaceUri, nullValidate);
            if (!nullValidate)
            {
                return;
            }

		    // The message local becomes the first statement in the condition's true branch, so the
		    // localized string is looked up only when the check fails.
		    CodeVariableDeclarationStatement varLocal = CodeDomUtilities.GetUniqueVariable(summaryValidate, typeof(string), "localValidate");
			// The resource key is type name + "." + property name + ".NullException", using the
			// proxy type name when proxy is true. Example: "Shop.Customer" with property "Name"
			// gives "Shop.Customer.Name.NullException". The fallback text always names
			// entity.ClrFullTypeName.
			varLocal.InitExpression = CodeDomLocal.CreateGetStringWithDefaultExpression(codeDomProducer, (proxy ? entity.ProxyClrFullTypeName : entity.ClrFullTypeName) + "." + property.Name + ".NullException", "'" + property.Name + "' property cannot be set to '" + property.TypedDefaultValue + "' for type '" + entity.ClrFullTypeName + "'", new CodeArgumentReferenceExpression("culture"));

            // Entity-typed properties are checked by reference against null on the field
            // this.<PropertyName>, not by comparing with a default value.
            if (property.IsEntity)
            {
                summaryValidate.Statements.Add(
					new CodeConditionStatement(
						new CodeBinaryOperatorExpression(
							new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), property.Name),
							CodeBinaryOperatorType.IdentityEquality,
							CodeDomUtilities.CreateCodePrimitiveExpression(null)),
						varLocal,
						new CodeExpressionStatement(new CodeMethodInvokeExpression(Helpers.GetPersistenceReferenceExpression(), "AddValidationError", new CodeArgumentReferenceExpression("results"), new CodeVariableReferenceExpression(varLocal.Name)))));

                return;
            }

			// Every other type is compared with its default through
			// Helpers.CreateEqualsDefaultValueExpression, which reads the field named after the
			// property.
			summaryValidate.Statements.Add(
				new CodeConditionStatement(
					Helpers.CreateEqualsDefaultValueExpression(codeDomProducer, new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), property.Name), property),
					varLocal,
					new CodeExpressionStatement(new CodeMethodInvokeExpression(Helpers.GetPersistenceReferenceExpression(), "AddValidationError", new CodeArgumentReferenceExpression("results"), new CodeVariableReferenceExpression(varLocal.Name)))));
		}

        #endregion
        
        /// <summary>
        /// Lightweight entities get no runtime properties. Project-derived entities get only the
        /// display-name property and inherit the rest. Every other entity gets state, key, display
        /// name and row version, in that order.
        /// </summary>
        private void CreateRuntimeProperties()
        {
            if (_entity.IsProjectDerived && (!_entity.IsLightWeight))
            {
                this.CreateDisplayNameProperties();
            }
            else if (!_entity.IsLightWeight)
            {
                this.CreateStateProperty();
                CreateKeyProperty();
                this.CreateDisplayNameProperties();
                this.CreateRowVersionProperty();
            }
        }

        /// <summary>
        /// _rowVersionField is assigned only when a property was created; when the static creator
        /// returns null the field is left as it was.
        /// </summary>
        private void CreateRowVersionProperty()
        {
            PropertyDefinition prop = CreateRowVersionProperty(_codeDomProducer, _codeType, _entity);
            if (prop != null)
            {
                _rowVersionField = prop.PrivateField;
            }
        }

        /// <summary>
        /// Returns null unless the entity uses RowVersion concurrency, is not project-derived and
        /// is persistent; only then is a byte[] RowVersion property added to codeType.
        /// </summary>
        public static PropertyDefinition CreateRowVersionProperty(CodeDomProducer codeDomProducer, CodeTypeDeclaration codeType, Entity entity)
        {
            if (codeDomProducer == null)
            {
                throw new System.ArgumentNullException("codeDomProducer");
            }

            if (codeType == null)
            {
                throw new System.ArgumentNullException("codeType");
            }

            if (entity == null)
            {
                throw new System.ArgumentNullException("entity");
            }

            if (entity.ConcurrencyMode == ConcurrencyMode.RowVersion)
            {
                if (!entity.IsProjectDerived && entity.IsPersistent)
                {
                    PropertyDefinition prop = Helpers.AddProperty(
                        codeDomProducer,
                        codeType,
                        null,
                        "RowVersion",
                        new CodeTypeReference(typeof(byte[])),
                        null,
                        null,
                        true,
                        false,
                        false,
                        false,
                        false,
                        true,
                        true,
                        true,
                        true,
                        false,
                        false,
                        null);

                    // DataObjectFieldAttribute(false, true) marks the getter as not a primary key
                    // but as an identity field.
                    prop.PropertyGet.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(System.ComponentModel.DataObjectFieldAttribute).FullName, new CodeAttributeArgument(new CodePrimitiveExpression(false)), new CodeAttributeArgument(new CodePrimitiveExpression(true))));

                    // The entity's rowVersionTypeConverter attribute overrides the default
                    // ByteArrayConverter; the attribute is skipped only when the resolved name is
                    // empty, which means an explicitly empty attribute value.
                    string typeConverter = GetTypeConverter(codeDomProducer.Project, entity.Element, "rowVersionTypeConverter", typeof(ByteArrayConverter).FullName);
                    if (!string.IsNullOrEmpty(typeConverter))
                    {
                        CodeDomUtilities.AddTypeConverterAttribute(prop.PropertyGet, typeConverter);
                    }

                    // A Timestamp data annotation is added only when the producer's data
                    // annotation modes contain the AddTimestamp flag.
                    if ((codeDomProducer.GetDataAnnotationsProductionModes(null) & DataAnnotationsProductionModes.AddTimestamp) == DataAnnotationsProductionModes.AddTimestamp)
                    {
                        CodeDomUtilities.EnsureDataAnnotationsAttribute(prop.PropertyGet.CustomAttributes, "Timestamp");
                    }

                    if (codeDomProducer.MustProduceUdt)
                    {
                        // adding user defined member attribute
                        CodeAttributeDeclaration codeCodeFluentPersistenceIndexAttribute = new CodeAttributeDeclaration(
                            new CodeTypeReference(typeof(GalreToPersistenceUserDefinedMemberAttribute)),
                            new CodeAttributeArgument(new CodePrimitiveExpression(int.MaxValue)));

                        // The user-defined member attribute takes int.MaxValue as its argument.
                        // The last EnsureAttribute argument is false.
                        CodeDomUtilities.EnsureAttribute(prop.PropertyGet, codeCodeFluentPersistenceIndexAttribute, false);
                    }

                    // Registering the property in UserData lets later production steps find the
                    // row-version property on this type.
                    UserData.SetRowVersionProperty(codeType, prop);

                    // This setter guard turns an empty array into null. Example: assigning new
                    // byte[0] stores null, while an 8-byte array passes through unchanged.
                    CodeConditionStatement condition = new CodeConditionStatement();
                    condition.Condition = new CodeBinaryOperatorExpression(
                        new CodeBinaryOperatorExpression(new CodePropertySetValueReferenceExpression(), CodeBinaryOperatorType.IdentityInequality, CodeDomUtilities.CreateCodePrimitiveExpression(null)),
                        CodeBinaryOperatorType.BooleanAnd,
                        new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodePropertySetValueReferenceExpression(), "Length"), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(0)));
                    condition.TrueStatements.Add(new CodeAssignStatement(new CodePropertySetValueReferenceExpression(), CodeDomUtilities.CreateCodePrimitiveExpression(null)));
                    // The guard is inserted at index 0, so the value is normalized before any
                    // statement that AddProperty generated.
                    prop.SetStatements.Insert(0, condition);

                    // The event is raised only after all attributes and guards are in place, so
                    // handlers see the finished property.
                    codeDomProducer.RaiseCodeDomProduction(codeDomProducer, new CodeDomProductionEventArgs(CodeDomProductionEventType.CreatePropertyDefinition, prop, false));
                    return prop;
                }
            }
            return null;
        }

        /// <summary>
        /// Shortcut for the default attribute name "typeConverter".
        /// </summary>
        public static string GetTypeConverter(Project project, XmlElement element, string defaultTypeName)
        {
            return GetTypeConverter(project, element, null, defaultTypeName);
        }

        /// <summary>
        /// Returns defaultTypeName when element is null or lacks the attribute. With a project, the
        /// attribute value is used as a format string with the default namespace as {0}. Example:
        /// "{0}.Converters.Bytes" with namespace "Shop" gives "Shop.Converters.Bytes". Literal
        /// braces in the value must therefore be doubled, or string.Format throws FormatException.
        /// </summary>
        public static string GetTypeConverter(Project project, XmlElement element, string attributeName, string defaultTypeName)
        {
            if (element != null)
            {
                if (attributeName == null)
                {
                    attributeName = "typeConverter";
                }
                XmlAttribute attribute = element.Attributes[attributeName, ProducersNamespaceUri];
                if (attribute != null)
                {
                    if (project == null)
                    {
                        return attribute.Value;
                    }
                    return string.Format(project.Culture, attribute.Value, project.DefaultNamespace);
                }
            }
            return defaultTypeName;
        }

        /// <summary>
        /// Unlike the row-version wrapper, this one stores the private field unconditionally,
        /// because the static creator always adds the property.
        /// </summary>
        private void CreateStateProperty()
        {
            PropertyDefinition prop = CreateStateProperty(_codeDomProducer, _codeType, _entity);
            _entityStateField = prop.PrivateField;
        }

        public static PropertyDefinition CreateStateProperty(CodeDomProducer codeDomProducer, CodeTypeDeclaration codeType, Entity entity)
        {
            if (codeDomProducer == null)
            {
                throw new System.ArgumentNullException("codeDomProducer");
            }

            if (codeType == null)
            {
                throw new System.ArgumentNullException("codeType");
            }

            if (entity == null)
            {
                throw new System.ArgumentNullException("entity");
            }

            PropertyDefinition prop = Helpers.AddProperty(
                codeDomProducer, 
                codeType, 
                null,
                "EntityState",
                new CodeTypeReference(typeof(GalreToEntityState)),
                null,
                null, 
                true,
                false,
                true,
                false,
                false,
                false,
                false,
                true,
                true,
                true,
                false,
                null);

            // Declares the getter as implementing IGalreToEntity, so the generated class satisfies
            // that interface's state member.
            prop.PropertyGet.ImplementationTypes.Add(typeof(IGalreToEntity));

            UserData.SetEntityStateProperty(codeType, prop);

            // With AutomaticTransitionToNew, a setter call that would move a New entity to Deleted
            // returns early and the state stays New.
            if ((entity.TrackingModes & EntityTrackingModes.AutomaticTransitionToNew) == EntityTrackingModes.AutomaticTransitionToNew)
            {
                // A negative index means no check-changed statement was found, so the guard goes
                // first; otherwise it goes right after that statement.
                int checkChangedIndex = Helpers.GetCheckChangedIndex(prop.SetStatements);
                if (checkChangedIndex < 0)
                {
                    checkChangedIndex = 0;
                }
                else
                {
                    ++checkChangedIndex;
                }

                // if ((this._state == GalreToEntityState.New) && (value == GalreToEntityState.Deleted)) return ;
                CodeConditionStatement conditionAutomaticTransitionToNew = new CodeConditionStatement();
                prop.SetStatements.Insert(checkChangedIndex, conditionAutomaticTransitionToNew);
                conditionAutomaticTransitionToNew.TrueStatements.Add(new CodeMethodReturnStatement());
                conditionAutomaticTransitionToNew.Condition = new CodeBinaryOperatorExpression(
                    new CodeBinaryOperatorExpression(
                        new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), prop.PrivateField.Name),
                        CodeBinaryOperatorType.ValueEquality,
                        CodeDomUtilities.GetEnumValueExpression(GalreToEntityState.New)),
                    CodeBinaryOperatorType.BooleanAnd,
                    new CodeBinaryOperatorExpression(
                        new CodePropertySetValueReferenceExpression(),
                        CodeBinaryOperatorType.ValueEquality,
                        CodeDomUtilities.GetEnumValueExpression(GalreToEntityState.Deleted)));
            }

            // The Unchanged-to-Deleted guard is inserted at the same position as the
            // New-to-Deleted guard, so when both modes are set it ends up first. The two
            // conditions cannot both be true, so their order does not change behaviour.
            if ((entity.TrackingModes & EntityTrackingModes.AutomaticTransitionToModified) == EntityTrackingModes.AutomaticTransitionToModified)
            {
                int checkChangedIndex = Helpers.GetCheckChangedIndex(prop.SetStatements);
                if (checkChangedIndex < 0)
                {
                    checkChangedIndex = 0;
                }
                else
                {
                    ++checkChangedIndex;
                }

                // if ((this._state == GalreToEntityState.Unchanged) && (value == GalreToEntityState.Deleted)) return ;
                CodeConditionStatement conditionAutomaticTransitionToNew = new CodeConditionStatement();
                prop.SetStatements.Insert(checkChangedIndex, conditionAutomaticTransitionToNew);
                conditionAutomaticTransitionToNew.TrueStatements.Add(new CodeMethodReturnStatement());
                conditionAutomaticTransitionToNew.Condition = new CodeBinaryOperatorExpression(
                    new CodeBinaryOperatorExpression(
                        new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), prop.PrivateField.Name),
                        CodeBinaryOperatorType.ValueEquality,
                        CodeDomUtilities.GetEnumValueExpression(GalreToEntityState.Unchanged)),
                    CodeBinaryOperatorType.BooleanAnd,
                    new CodeBinaryOperatorExpression(
                        new CodePropertySetValueReferenceExpression(),
                        CodeBinaryOperatorType.ValueEquality,
                        CodeDomUtilities.GetEnumValueExpression(GalreToEntityState.Deleted)));
            }

            codeDomProducer.RaiseCodeDomProduction(codeDomProducer, new CodeDomProductionEventArgs(CodeDomProductionEventType.CreatePropertyDefinition, prop, false));
            return prop;
        }

        /// <summary>
        /// Emits an early "return null" when the display property is null, so the ToString call
        /// emitted after it cannot hit a null reference. A result of 0 from IsReferenceType emits
        /// nothing, 1 compares the property directly, and any other value compares it after a cast
        /// to object.
        /// </summary>
        private static void AddIfNullExpression(CodeDomProducer codeDomProducer, Entity entity, CodeStatementCollection statements)
        {
            int isRef = Helpers.IsReferenceType(codeDomProducer, entity.DisplayProperty.ClrFullTypeName);
            if (isRef == 0)
            {
                return;
            }
            CodeExpression v;
            if (isRef == 1)
            {
                v = new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), entity.DisplayProperty.Name);
            }
            else
            {
                // cast to object for value types
                v = new CodeCastExpression(new CodeTypeReference(typeof(object)), new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), entity.DisplayProperty.Name));
            }
            CodeConditionStatement conditionString = new CodeConditionStatement();
            conditionString.Condition = new CodeBinaryOperatorExpression(v, CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
            conditionString.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(null)));
            statements.Add(conditionString);
        }

        /// <summary>
        /// Each created property is added to the type and registered as its display property in
        /// UserData.
        /// </summary>
        private void CreateDisplayNameProperties()
        {
            foreach (CodeMemberProperty property in CreateDisplayNameProperties(_codeDomProducer, _entity))
            {
                _codeType.Members.Add(property);
                UserData.SetDisplayProperty(_codeType, property);
            }
        }

        /// <summary>
        /// Builds a read-only EntityDisplayName property; the returned array always holds exactly
        /// that one property.
        /// </summary>
        public static CodeMemberProperty[] CreateDisplayNameProperties(CodeDomProducer codeDomProducer, Entity entity)
        {
            if (codeDomProducer == null)
            {
                throw new System.ArgumentNullException("codeDomProducer");
            }

            if (entity == null)
            {
                throw new System.ArgumentNullException("entity");
            }

            List<CodeMemberProperty> list = new List<CodeMemberProperty>();

            CodeMemberProperty propEntityDisplayName = new CodeMemberProperty();
            propEntityDisplayName.Type = new CodeTypeReference(typeof(string));
            propEntityDisplayName.Name = "EntityDisplayName";
            propEntityDisplayName.Attributes = MemberAttributes.Public;
            // Project-derived entities override the inherited EntityDisplayName instead of
            // declaring a new one.
            if (entity.IsProjectDerived)
            {
                propEntityDisplayName.Attributes |= MemberAttributes.Override | MemberAttributes.Overloaded;
            }
            list.Add(propEntityDisplayName);

            propEntityDisplayName.HasGet = true;
            propEntityDisplayName.HasSet = false;

            // Choice of getter body: a display property on this entity or an ancestor is read
            // directly; otherwise a DisplayPropertyExpression is evaluated at run time; otherwise
            // EntityKey is returned.
            if (entity.DisplayProperty != null)
            {
                // The display property must be declared on this entity or a base entity, so
                // this.<Name> resolves in the generated class.
                if (entity.DisplayProperty.Entity.IsEquivalent(entity) || entity.DerivesFrom(entity.DisplayProperty.Entity))
                {
                    // Strings are returned as they are, so a null value yields a null display name
                    // without a separate check.
                    if (entity.DisplayProperty.ClrFullTypeName == typeof(string).FullName)
                    {
                        propEntityDisplayName.GetStatements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), entity.DisplayProperty.Name)));
                    }
                    else
                    {
                        AddIfNullExpression(codeDomProducer, entity, propEntityDisplayName.GetStatements);
                        // Without a format the getter calls ToString(); with one it passes the
                        // format. Example: format "N2" on Price emits this.Price.ToString("N2").
                        if (string.IsNullOrEmpty(entity.DisplayPropertyFormat))
                        {
                            propEntityDisplayName.GetStatements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), entity.DisplayProperty.Name), "ToString")));
                        }
                        else
                        {
                            propEntityDisplayName.GetStatements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), entity.DisplayProperty.Name), "ToString", new CodePrimitiveExpression(entity.DisplayPropertyFormat))));
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(entity.DisplayPropertyExpression))
                {
                    // ConvertUtilities.Evaluate runs the expression against this at run time,
                    // asking for a string with a null fallback, and the result is cast to string.
                    propEntityDisplayName.GetStatements.Add(new CodeMethodReturnStatement(
                        new CodeCastExpression(typeof(string),
                        new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(ConvertUtilities)), "Evaluate", new CodeThisReferenceExpression(), CodeDomUtilities.CreateCodePrimitiveExpression(entity.DisplayPropertyExpression), new CodeTypeOfExpression(typeof(string)), CodeDomUtilities.CreateCodePrimitiveExpression(null)))));
                }
                else
                {
                    // A display property that belongs to an unrelated entity and has no expression
                    // falls back to EntityKey.
                    propEntityDisplayName.GetStatements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EntityKey")));
                }
            }
            else if (!string.IsNullOrEmpty(entity.DisplayPropertyExpression))
            {
                // Same runtime evaluation as above, used when no display property is set at all.
                propEntityDisplayName.GetStatements.Add(new CodeMethodReturnStatement(
                    new CodeCastExpression(typeof(string),
                    new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(typeof(ConvertUtilities)), "Evaluate", new CodeThisReferenceExpression(), CodeDomUtilities.CreateCodePrimitiveExpression(entity.DisplayPropertyExpression), new CodeTypeOfExpression(typeof(string)), CodeDomUtilities.CreateCodePrimitiveExpression(null)))));
            }
            else
            {
                propEntityDisplayName.GetStatements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EntityKey")));
            }

            // The property is wrapped in a PropertyDefinition with only PropertyGet set, so
            // handlers receive the same event shape as for other created properties.
            PropertyDefinition displayNameProperty = new PropertyDefinition();
            displayNameProperty.PropertyGet = propEntityDisplayName;
            codeDomProducer.RaiseCodeDomProduction(codeDomProducer, new CodeDomProductionEventArgs(CodeDomProductionEventType.CreatePropertyDefinition, displayNameProperty, false));

            // Only the root entity declares the IGalreToEntity implementation; derived entities
            // override the property they inherit.
            if (!entity.IsProjectDerived)
            {
                propEntityDisplayName.ImplementationTypes.Add(typeof(IGalreToEntity));
            }

            return list.ToArray();
        }
    }
}
