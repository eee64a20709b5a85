/*
 * Generates, through CodeDOM, the entity class members that handle to-one relations, history
 * snapshots and per-member validation. AddToOneRelationProperty builds a relation property in
 * several passes over one PropertyDefinition. Its getter lazily loads the related object, and for
 * many-to-one non-key properties its setter copies this entity's keys onto the new value; rule
 * calls wrap both accessors. AddShadowEntity adds a snapshot field and getter for that property
 * when history tracking is on. CreateMethods runs the method generators in a fixed order, and
 * AddShadowMethods builds Commit and Rollback from the PropertyDefinitions found on the type's
 * members. CreateDataErrorInfo returns the IDataErrorInfo members and a protected ValidateMember
 * method that calls rule methods and ValueValidator.
 */
#pragma warning disable 0219

using GalreTo.Model.Common;
using System;
using System.ComponentModel;
using System.Reflection;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using System.Xml.Serialization;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Rules;
using GalreTo.Runtime;
using GalreTo.Runtime.ServiceModel;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Rules;
using System.Security.Permissions;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Data;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Web.UI;
using System.DirectoryServices;
using System.ServiceModel;
using System.Resources;
using System.Web.Services.Protocols;

using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Rules;
using GalreTo.Runtime.ServiceModel;
using GalreTo.Runtime.Utilities;
using Rule = GalreTo.Model.Rule;

#pragma warning restore 0219

namespace GalreTo.Producers.CodeDom
{
	/// <summary>
	/// Represents a CodeFluent Entities <see cref="CodeFluent.Model.Entity"/> CodeDOM production.
	/// </summary>
	public sealed partial class CodeDomEntity
	{
		/// <summary>
		/// Builds one to-one relation property on codeType by reworking a single
		/// PropertyDefinition. CreateProperty makes the accessors, then the method adds
		/// notifications for the related keys, key sub-properties and an optional shadow. It then
		/// puts a lazy-load block at the top of the getter, key propagation and rule calls in the
		/// setter, and finally adds the property and raises the production event.
		/// </summary>
		private void AddToOneRelationProperty(CodeDomProducer codeDomProducer, CodeTypeDeclaration codeType, Property property)
		{
			// Only a many-to-one relation whose related property is itself a key counts as a key
			// here. Every other relation type yields false, so key-property creation and shadow
			// handling below always run for it.
			bool isKey = (property.ProjectRelation.RelationType == RelationType.ManyToOne) ? property.ProjectRelation.RelatedProperty.IsKey : false;
			// default
			CodeExpression initExpression;
			// A default value is emitted as raw source text, and without one the initial value is
			// a null literal. This same expression later serves both as the field initializer and
			// as the value the getter compares the field against before loading.
			if (property.DefaultValue != null)
				initExpression = new CodeSnippetExpression(property.DefaultValue);
			else
				initExpression = CodeDomUtilities.CreateCodePrimitiveExpression(null);

			// The final delegate passes CreateProperty's setter condition to
			// CreateToOneRelationPropertyCallback with this property captured. The
			// CheckChangedPublic argument is negated, so it is true when that flag is absent.
			PropertyDefinition propertyDefinition = Helpers.CreateProperty(codeDomProducer, null, property.Name, Helpers.GetType(codeDomProducer, property), null, Helpers.GetInitExpression(codeDomProducer, property),
				property.HasSet,
				property.HasInternalSet,
				property.IsVirtual,
				property.IsProtected,
				(property.TrackingModes & PropertyTrackingModes.ChangeState) == PropertyTrackingModes.ChangeState,
				property.IsSerializationNullable,
				true,
				property.IsIncludedInSerialization,
				(property.TrackingModes & PropertyTrackingModes.ModelRaiseChanged) == PropertyTrackingModes.ModelRaiseChanged,
				(property.TrackingModes & PropertyTrackingModes.CheckChanged) == PropertyTrackingModes.CheckChanged,
				(property.TrackingModes & PropertyTrackingModes.CheckChangedPublic) != PropertyTrackingModes.CheckChangedPublic,
				delegate(CodeConditionStatement condition, PropertyDefinition pDef, CodeExpression propertyRef) { CreateToOneRelationPropertyCallback(condition, pDef, propertyRef, property); });
			Helpers.AddCodeDoc(codeDomProducer, property, propertyDefinition.PropertyGet);

			// Notifications for the related entity's key sub-properties are added only when
			// CreateProperty produced an OnPropertyChanged statement, because they are positioned
			// relative to it in the setter.
			if (propertyDefinition.OnPropertyChangedStatement != null)
			{
				CodeExpression[] relationPropertyReferenceExpressionArray;
				CodeExpression[] valuesDummyExpressionArray;
				CodeExpression[] formattedNamesExpressionArray;
				CodeExpression[] pdNameExpressionArray;
				// Yields one property reference on this per key of the related entity; only the
				// property names of these references are used below.
				Helpers.CreateKeyProperties(_codeDomProducer,
					out relationPropertyReferenceExpressionArray,
					out valuesDummyExpressionArray,
					out formattedNamesExpressionArray,
					out pdNameExpressionArray,
					property.ProjectRelation.RelatedEntity,
					new CodeThisReferenceExpression(), null);

				foreach (CodeExpression relationPropertyReferenceExpression in relationPropertyReferenceExpressionArray)
				{
					CodePropertyReferenceExpression reference = (CodePropertyReferenceExpression)relationPropertyReferenceExpression;
					// Every insert goes to the same slot just after the main notification, so
					// later keys push earlier ones down and the extra notifications end up in
					// reverse key order. The event name joins the relation name and the key name,
					// so "Customer" and "Id" give "CustomerId".
					propertyDefinition.SetStatements.Insert(propertyDefinition.OnPropertyChangedStatementIndex + 1, new CodeExpressionStatement(new CodeMethodInvokeExpression(
						new CodeThisReferenceExpression(),
						"OnPropertyChanged",
						new CodeObjectCreateExpression(
							typeof(PropertyChangedEventArgs),
							CodeDomUtilities.CreateCodePrimitiveExpression(property.Name + reference.PropertyName)))));
				}
			}

			propertyDefinition.Relation = property.ProjectRelation;

			Helpers.AddCustomAttributes(_codeDomProducer, propertyDefinition.PropertyGet, property, AttributeContext.Property);
			// AddShadowMethods later finds definitions through UserData.GetPropertyDefinition on
			// the type's member properties.
			UserData.SetPropertyGet(propertyDefinition.PropertyGet, property);
			UserData.AddPropertyDefinition(codeType, property, propertyDefinition);

			propertyDefinition.Property = property;

			// on définit le type converter.
			string type = GetTypeConverter(codeDomProducer.Project, property.Element, null);
			// The TypeConverter attribute is added to the getter only when a converter type name
			// is resolved for the element.
			if (!string.IsNullOrEmpty(type))
			{
				CodeDomUtilities.AddTypeConverterAttribute(propertyDefinition.PropertyGet, type);
			}

			// code pour tester si la valeur du champs privé a été définit.
			CodeExpression propertyDefaultTest = new CodeBinaryOperatorExpression(
				new CodeFieldReferenceExpression(
					new CodeThisReferenceExpression(),
					propertyDefinition.PrivateField.Name),
				CodeBinaryOperatorType.IdentityEquality,
				initExpression);

			// Collects the argument expressions for the load call. AddToOneRelationKeyProperty may
			// fill it, and it may also widen propertyDefaultTest through the ref parameter.
			ArrayList argumentNamedExpressionsList = new ArrayList();

			// For a key relation no key sub-properties or shadow are made, so the list stays empty
			// and the load falls back to this entity's own keys.
			if (!isKey)
			{
				AddToOneRelationKeyProperty(CodeDomProducer, codeType, _ctor, propertyDefinition, property, property.Name, _entity, property.ProjectRelation.RelatedEntity, initExpression, ref propertyDefaultTest, argumentNamedExpressionsList, new RelationCollection());

				if ((property.TrackingModes & PropertyTrackingModes.ModelHistory) == PropertyTrackingModes.ModelHistory)
				{
					AddShadowEntity(codeDomProducer, property, propertyDefinition, codeType);
				}
			}

			CodeConditionStatement codeConditionStatement = new CodeConditionStatement();
			codeConditionStatement.Condition = propertyDefaultTest;
			Method method;

			// A many-to-one relation loads through the related entity's load-by-key method, while
			// other relation types look up the related entity's method for the symmetric relation.
			if (property.ProjectRelation.RelationType == RelationType.ManyToOne)
			{
				method = property.ProjectRelation.RelatedEntity.LoadByKeyMethod;
			}
			else
			{
				method = property.ProjectRelation.RelatedEntity.Methods.GetMethod(property.ProjectRelation.SymmetricRelation);
			}

			string loadMethodName = null;

			// A missing method is tolerated only for a non-persistent relation, whose getter
			// builds a new instance instead and never reads loadMethodName.
			if (method != null)
			{
				loadMethodName = method.Name;
			}
			else if (property.ProjectRelation.IsPersistent)
			{
				throw new CodeFluentInternalException("Cannot determine load method for property '" + property.Name + "' of entity '" + property.Entity.ClrFullTypeName + "'.");
			}

			CodeExpression[] param0ExpressionArray;
			CodeExpression[] param0ValuesDummyExpressionArray;
			CodeExpression[] param0FormattedNamesExpressionArray;
			CodeExpression[] param0PdNameExpressionArray;

			// With no collected arguments, this entity's own key properties are passed, so for
			// keys Id and Code the call receives this.Id and this.Code.
			if (argumentNamedExpressionsList.Count == 0)
			{
				Helpers.CreateKeyProperties(_codeDomProducer,
					out param0ExpressionArray,
					out param0ValuesDummyExpressionArray,
					out param0FormattedNamesExpressionArray,
					out param0PdNameExpressionArray,
					_entity, new CodeThisReferenceExpression(), null);
			}
			else
			{
				// Otherwise the collected arguments are passed in the order they were added.
				param0ExpressionArray = new CodeExpression[argumentNamedExpressionsList.Count];
				argumentNamedExpressionsList.CopyTo(param0ExpressionArray);
			}

			// For a persistent relation the getter assigns the field from a static call on the
			// property's CLR type, of the form field = RelatedType.LoadMethod(args). A
			// non-persistent relation gets a freshly built instance instead.
			if (property.ProjectRelation.IsPersistent)
			{
				codeConditionStatement.TrueStatements.Add(new CodeAssignStatement(
						new CodeFieldReferenceExpression(
							new CodeThisReferenceExpression(), propertyDefinition.PrivateField.Name),
						new CodeMethodInvokeExpression(
							new CodeTypeReferenceExpression(property.ClrFullTypeName),
								loadMethodName,
								param0ExpressionArray)));
			}
			else
			{
				codeConditionStatement.TrueStatements.Add(new CodeAssignStatement(
						new CodeFieldReferenceExpression(
							new CodeThisReferenceExpression(), propertyDefinition.PrivateField.Name),
						CreateInitExpression(codeDomProducer, property)));
			}

			// Inserted at index 0 so the lazy load runs before every other getter statement,
			// including any return built by CreateProperty; the load happens only while the
			// backing field still equals the field's initial value and no key field holds its default.
			propertyDefinition.PropertyGet.GetStatements.Insert(0, codeConditionStatement);

			// Key propagation applies only to many-to-one properties that are not keys. When value
			// is not null, the setter writes this entity's key values into the new related object.
			if (property.ProjectRelation.RelationType == RelationType.ManyToOne && !property.IsKey)
			{
				CodeConditionStatement setConditionStatement = new CodeConditionStatement();
				setConditionStatement.Condition = new CodeBinaryOperatorExpression(
					new CodePropertySetValueReferenceExpression(),
					CodeBinaryOperatorType.IdentityInequality,
					new CodePrimitiveExpression(null)
					);

				CodeExpression[] param1ExpressionArray;
				CodeExpression[] param1ValuesDummyExpressionArray;
				CodeExpression[] param1FormattedNamesExpressionArray;
				CodeExpression[] param1PdNameExpressionArray;
				Helpers.CreateKeyProperties(_codeDomProducer,
					out param1ExpressionArray,
					out param1ValuesDummyExpressionArray,
					out param1FormattedNamesExpressionArray,
					out param1PdNameExpressionArray,
					_entity, new CodeThisReferenceExpression(), null);

				// Each target name is the related property name plus the dummy value. A related
				// property "Customer" and a dummy value "Id" give value.CustomerId = this.Id.
				for (int i = 0; i < param1ExpressionArray.Length; i++)
				{
					setConditionStatement.TrueStatements.Add(new CodeAssignStatement(
						new CodePropertyReferenceExpression(
						new CodePropertySetValueReferenceExpression(),
						property.ProjectRelation.RelatedProperty.Name + ((CodePrimitiveExpression)param1ValuesDummyExpressionArray[i]).Value),
						param1ExpressionArray[i])
						);
				}

				if (propertyDefinition.SetStatements != null)
				{
					int checkChangedIndex = Helpers.GetCheckChangedIndex(propertyDefinition.SetStatements);
					// The block goes right after the CheckChanged statement, or at the very start
					// when there is none. For example, a found index of 2 inserts at 3.
					if (checkChangedIndex < 0)
						checkChangedIndex = 0;
					else
						checkChangedIndex++;

					propertyDefinition.SetStatements.Insert(checkChangedIndex, setConditionStatement);
				}
			}

			Helpers.AddProperty(codeType, propertyDefinition);

			// Rule hooks are emitted only when external code is allowed, and rules whose element
			// is disabled are skipped.
			if (_codeDomProducer.MustAllowExternalCode)
			{
				foreach (Rule rule in property.AllRules.GetPropertyEvents(PropertyEventType.AfterGet))
				{
					if (!codeDomProducer.IsEnabled(rule.Element))
						continue;
					CodeExpressionStatement expressionStatement = new CodeExpressionStatement(GetInstanceRuleInvokeExpression(property, (PropertyEventRule)rule.Instance));
					UserData.SetRule(expressionStatement, rule);
					// Each AfterGet call goes to index 0, ahead of the lazy-load block inserted
					// earlier. With rules A then B, the getter starts with B, then A, then the
					// load check.
					propertyDefinition.PropertyGet.GetStatements.Insert(0, expressionStatement);
				}

				if (propertyDefinition.SetStatements != null)
				{
					foreach (Rule rule in property.AllRules.GetPropertyEvents(PropertyEventType.AfterSet))
					{
						if (!codeDomProducer.IsEnabled(rule.Element))
							continue;
						CodeThisReferenceExpression thisRef = new CodeThisReferenceExpression();
						// The rule's MethodName is used as a format string with the property name
						// as {0}, so "On{0}Set" and property Customer give
						// this.OnCustomerSet(value).
						string ms = string.Format(CultureInfo.CurrentCulture, ((PropertyEventRule)rule.Instance).MethodName, property.Name);

						CodeMethodInvokeExpression expression = new CodeMethodInvokeExpression(thisRef, ms, new CodeArgumentReferenceExpression("value"));
						UserData.SetRule(expression, rule);
						// AfterSet calls are appended, so they follow every other setter
						// statement, including key propagation.
						propertyDefinition.SetStatements.Add(expression);
					}

					foreach (Rule rule in property.AllRules.GetPropertyEvents(PropertyEventType.BeforeSet))
					{
						if (!codeDomProducer.IsEnabled(rule.Element))
							continue;
						CodeThisReferenceExpression thisRef = new CodeThisReferenceExpression();
						string ms = string.Format(CultureInfo.CurrentCulture, ((PropertyEventRule)rule.Instance).MethodName, property.Name);

						// Emits if (this.M(value) == false) return; so a rule returning false
						// aborts the set. Each is inserted at index 0, ahead of key propagation
						// and the change check, and later rules land before earlier ones.
						CodeConditionStatement expression = new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodeMethodInvokeExpression(thisRef, ms, new CodeArgumentReferenceExpression("value")), CodeBinaryOperatorType.ValueEquality, CodeDomUtilities.CreateCodePrimitiveExpression(false)));
						propertyDefinition.SetStatements.Insert(0, expression);
						expression.TrueStatements.Add(new CodeMethodReturnStatement());
						UserData.SetRule(expression, rule);
					}
				}
			}

			// The initializer is set last to initExpression so a new instance starts equal to the
			// value the lazy-load test compares against, which is what lets the first read load
			// the relation.
			propertyDefinition.PrivateField.InitExpression = initExpression;

			// The event is raised only once the definition, rules and attributes are complete, so
			// handlers see the final accessors.
			codeDomProducer.RaiseCodeDomProduction(codeDomProducer,
				new CodeDomProductionEventArgs(CodeDomProductionEventType.CreatePropertyDefinition, propertyDefinition, false));
		}

		/// <summary>
		/// Adds a snapshot for a relation property: a non-serialized private field and a public
		/// getter, each named by applying ShadowPropertyFormat to the original name and given the
		/// same type.
		/// </summary>
		private static void AddShadowEntity(CodeDomProducer codeDomProducer, Property property, PropertyDefinition propertyDefinition, CodeTypeDeclaration codeType)
		{
			CodeMemberField shadowPrivateField = new CodeMemberField();
			propertyDefinition.ShadowEntityPrivateField = shadowPrivateField;
			CodeDomUtilities.AddNonSerializedAttribute(codeDomProducer.LanguageCode, shadowPrivateField);
			codeType.Members.Add(shadowPrivateField);
			shadowPrivateField.Name = string.Format(codeDomProducer.ShadowPropertyFormat, propertyDefinition.PrivateField.Name);
			shadowPrivateField.Attributes = MemberAttributes.Private;
			shadowPrivateField.Type = propertyDefinition.PrivateField.Type;

			CodeMemberProperty shadowPropertyGet = new CodeMemberProperty();
			propertyDefinition.ShadowEntityPropertyGet = shadowPropertyGet;
			// XmlIgnore on the getter keeps the snapshot out of XML serialization, as
			// NonSerialized does for the field.
			CodeDomUtilities.AddXmlIgnoreAttribute(shadowPropertyGet);
			codeType.Members.Add(shadowPropertyGet);
			shadowPropertyGet.Name = string.Format(codeDomProducer.ShadowPropertyFormat, propertyDefinition.PropertyGet.Name);
			shadowPropertyGet.Attributes = MemberAttributes.Public | MemberAttributes.Final;
			shadowPropertyGet.Type = propertyDefinition.PropertyGet.Type;

			CodeConditionStatement codeConditionStatement = new CodeConditionStatement();
			// The getter loads only when the can-be-loaded condition holds, and then returns the
			// field whatever it holds.
			codeConditionStatement.Condition = CreateCanBeLoadedCheckExpression(codeDomProducer, property.ProjectEntity, property.Name, true);
			shadowPropertyGet.GetStatements.Add(codeConditionStatement);

			// prendre la méthode load par clé...
			CodeExpression[] keyExpressionArray;
			CodeExpression[] valuesDummyExpressionArray;
			CodeExpression[] formattedNamesExpressionArray;
			CodeExpression[] pdNameExpressionArray;
			// Key references are built with the property name, then renamed through
			// ShadowPropertyFormat so the load reads the snapshot key values, not the current
			// ones. If the format were "{0}Shadow", a key reference X would become XShadow.
			Helpers.CreateKeyProperties(codeDomProducer,
				out keyExpressionArray,
				out valuesDummyExpressionArray,
				out formattedNamesExpressionArray,
				out pdNameExpressionArray,
				property.ProjectEntity, new CodeThisReferenceExpression(), property.Name);

			foreach (CodeExpression expr in keyExpressionArray)
			{
				CodePropertyReferenceExpression pr = (CodePropertyReferenceExpression)expr;
				pr.PropertyName = string.Format(codeDomProducer.ShadowPropertyFormat, pr.PropertyName);
			}
			// A persistent relation loads through the entity's LoadByKeyMethod, called on the
			// property's CLR type. Otherwise a new object of that type is created.
			if (property.ProjectRelation.IsPersistent)
			{
				codeConditionStatement.TrueStatements.Add(new CodeAssignStatement(
						new CodeFieldReferenceExpression(
						new CodeThisReferenceExpression(), shadowPrivateField.Name),
						new CodeMethodInvokeExpression(
							new CodeTypeReferenceExpression(property.ClrFullTypeName),
								property.ProjectEntity.LoadByKeyMethod.Name,
								keyExpressionArray)));
			}
			else
			{
				codeConditionStatement.TrueStatements.Add(new CodeAssignStatement(
						new CodeFieldReferenceExpression(
						new CodeThisReferenceExpression(), shadowPrivateField.Name),
						CreateObjectCreateExpression(codeDomProducer, property.ClrFullTypeName, false)));
			}

			shadowPropertyGet.GetStatements.Add(new CodeMethodReturnStatement(
				new CodeFieldReferenceExpression(
					new CodeThisReferenceExpression(), shadowPrivateField.Name)));
		}

		/// <summary>
		/// Runs every method generator for the entity in a fixed order on the shared _codeType,
		/// _codeDomProducer and _entity.
		/// </summary>
		private void CreateMethods()
		{
			CreateCompareToMethods();

			// destines to Persistence...
			CreateValidationMethods();
			CreateCastMethods();

			// destines to DataBase...
			CreateDeleteMethods();
			CreateReadRecordMethods();
			CreateReadRecordOnSaveMethods();
			CreateModelMethods();
			CreateReloadMethod();
			CreateSaveMethods();
			CreateSaveByUniqueMethods();
			CreateDataSourceMethods(_codeDomProducer, _codeType, _entity);

			CreateTraceMethods();
			CreateBlobsReset();
			CreateBlobsCopy();
			CreateBlobsOnEvent();

			CreateSetRelations();
			CreateLoadByEntityKey();

			// AddShadowMethods scans the members already present on _codeType, so members added by
			// the generators after this call are not covered by Commit or Rollback.
			CreateShadowMethods();

			CreatePropertyValidators();
			CreateDataErrorInfo();
			CreateCloneMethods();
			CreateOnKeyChangedMethods();
		}

		private void CreateShadowMethods()
		{
			AddShadowMethods(_codeType, _codeDomProducer, _entity);
		}

		/// <summary>
		/// Creates the <see cref="IDataErrorInfo"/> implementation methods.
		/// </summary>
		public void CreateDataErrorInfo()
		{
			// Adds the static result to _codeType, using Enable as the rule filter.
			_codeType.Members.AddRange(CreateDataErrorInfo(_codeDomProducer, _entity, Enable));
		}

		/// <summary>
		/// Creates the data error info.
		/// </summary>
		/// <param name="codeDomProducer">The code dom producer.</param>
		/// <param name="entity">The entity.</param>
		/// <param name="enable">The enable callback.</param>
		/// <returns>The data error info.</returns>
		public static CodeTypeMember[] CreateDataErrorInfo(CodeDomProducer codeDomProducer, Entity entity, EnableNodeCallback enable)
		{
			if (codeDomProducer == null)
				throw new ArgumentNullException("codeDomProducer");

			if (entity == null)
				throw new ArgumentNullException("entity");

			if (enable == null)
				throw new ArgumentNullException("enable");

			List<CodeTypeMember> list = new List<CodeTypeMember>();

			// With NoValidation, no IDataErrorInfo members are produced at all.
			if ((entity.ValidationModes & EntityValidationModes.NoValidation) == EntityValidationModes.NoValidation)
			{
				return list.ToArray();
			}

			// Only entities that are not derived get the explicit IDataErrorInfo.Error property,
			// which returns this.Validate with the current culture.
			if (!entity.IsProjectDerived)
			{
				CodeMemberProperty error = new CodeMemberProperty();
				error.PrivateImplementationType = new CodeTypeReference(typeof(IDataErrorInfo));
				error.Name = "Error";
				error.Type = new CodeTypeReference(typeof(string));
				list.Add(error);
				error.GetStatements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "Validate", CodeDomUtilities.CreateCurrentCulture())));
			}

			// Statement order in ValidateMember is: ValidateByMemberName rules, the base call for
			// derived entities, per-property typed validations, then ValidateAfterByMemberName
			// rules.
			var validateMemberError = new CodeMemberMethod();
			validateMemberError.Attributes = MemberAttributes.Family;
			validateMemberError.Name = "ValidateMember";
			validateMemberError.Parameters.Add(new CodeParameterDeclarationExpression(typeof(CultureInfo), "culture"));
			validateMemberError.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "memberName"));
			validateMemberError.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IList<GalreToValidationException>), "results"));

			foreach (Rule rule in entity.Rules.GetEntityEvents(EntityEventType.ValidateByMemberName))
			{
				if (!enable(rule)) continue;
				validateMemberError.Statements.Add(GetInstanceRuleInvokeExpression((EntityEventRule)rule.Instance, entity,
					new CodeArgumentReferenceExpression("culture"),
					new CodeArgumentReferenceExpression("memberName"),
					new CodeArgumentReferenceExpression("results"))
				);
			}

			if (entity.IsProjectDerived)
			{
				// On a derived entity the method becomes an override, and the base call lands
				// after the before-rules.
				validateMemberError.Attributes |= MemberAttributes.Override | MemberAttributes.Overloaded;
				validateMemberError.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), validateMemberError.Name
					, new CodeArgumentReferenceExpression("culture"), new CodeArgumentReferenceExpression("memberName"), new CodeArgumentReferenceExpression("results")));
			}

			int typedObjectValidateRules = 0;

			foreach (Property property in entity.Properties)
			{
				// boucle pour voir si model...
				if (property.IsModel)
				{
					CodeConditionStatement propertyValidationThrower = null;

					foreach (Rule rule in property.AllRules.GetTypedObjectValidations())
					{
						if (!enable(rule)) continue;

						// Rules whose instance is not a TypedObjectValidateRule are skipped and
						// not counted.
						TypedObjectValidateRule teor = rule.Instance as TypedObjectValidateRule;

						if (teor != null)
						{
							// One guard block is created per property, at its first applicable
							// rule, and all its validators share it. A null memberName matches
							// every property.
							if (propertyValidationThrower == null)
							{
								propertyValidationThrower = new CodeConditionStatement();
								// (columnName == "Col1" || columnName == null)
								propertyValidationThrower.Condition = new CodeBinaryOperatorExpression(new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression("memberName"), CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(property.Name)), CodeBinaryOperatorType.BooleanOr,
									new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression("memberName"), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null)));
								validateMemberError.Statements.Add(propertyValidationThrower);
							}

							// Emits ValueValidator.Validate(this, culture, "Name", results,
							// EntityType.ValidatorName, this.Name), reading the validator as a
							// static property of the entity type.
							propertyValidationThrower.TrueStatements.Add(new CodeMethodInvokeExpression(
										new CodeTypeReferenceExpression(typeof(ValueValidator)),
										"Validate",
										new CodeThisReferenceExpression(), new CodeArgumentReferenceExpression("culture"), new CodePrimitiveExpression(property.Name),
										new CodeArgumentReferenceExpression("results"),
										new CodePropertyReferenceExpression(
											new CodeTypeReferenceExpression(property.Entity.ClrFullTypeName),
											GetValidatorName(teor)),
										new CodePropertyReferenceExpression(
											new CodeThisReferenceExpression(),
											property.Name)));
							typedObjectValidateRules++;
						}
					}
				} // fin if (property.IsModel)
			}

			foreach (Rule rule in entity.Rules.GetEntityEvents(EntityEventType.ValidateAfterByMemberName))
			{
				if (!enable(rule)) continue;
				validateMemberError.Statements.Add(GetInstanceRuleInvokeExpression((EntityEventRule)rule.Instance, entity,
					new CodeArgumentReferenceExpression("culture"),
					new CodeArgumentReferenceExpression("memberName"),
					new CodeArgumentReferenceExpression("results"))
				);
			}

			// A derived entity gets the override only when at least one typed validation was
			// emitted. Otherwise the statements built above are dropped, rule calls included.
			if (typedObjectValidateRules > 0 || !entity.IsProjectDerived)
				list.Add(validateMemberError);

			if (!entity.IsProjectDerived)
			{
				// The explicit IDataErrorInfo indexer is produced only for entities that are not
				// derived.
				CodeMemberProperty item = new CodeMemberProperty();
				item.PrivateImplementationType = new CodeTypeReference(typeof(IDataErrorInfo));
				item.Name = "Item";
				item.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "columnName"));
				item.Type = new CodeTypeReference(typeof(string));

				// FirstMessage returns only the first error for the column; the other
				// branch passes null and reports through ValidateMember.
				if ((entity.ValidationModes & EntityValidationModes.FirstMessage) == EntityValidationModes.FirstMessage)
				{
					item.GetStatements.Add(
						new CodeMethodReturnStatement(new CodeMethodInvokeExpression(Helpers.GetPersistenceReferenceExpression(), "ValidateFirstMember", CodeDomUtilities.CreateCurrentCulture(), new CodeThisReferenceExpression(), new CodeArgumentReferenceExpression("columnName"))));
				}
				else
				{
					item.GetStatements.Add(
						new CodeMethodReturnStatement(new CodeMethodInvokeExpression(Helpers.GetPersistenceReferenceExpression(), "ValidateMember", CodeDomUtilities.CreateCurrentCulture(), new CodeThisReferenceExpression(), new CodeArgumentReferenceExpression("columnName"), new CodePrimitiveExpression(null))));
				}

				list.Add(item);
			}

			return list.ToArray();
		}

		/// <summary>
		/// Adds the entity shadow properties and methods.
		/// </summary>
		/// <param name="codeType">The code type.</param>
		/// <param name="codeDomProducer">The code dom producer.</param>
		/// <param name="entity">The entity.</param>
		/// <returns>The methods that were added.</returns>
		public static CodeMemberMethod[] AddShadowMethods(CodeTypeDeclaration codeType, CodeDomProducer codeDomProducer, Entity entity)
		{
			// Throws on any null argument before touching the type.
			if (codeType == null)
				throw new ArgumentNullException("codeType");
			if (codeDomProducer == null)
				throw new ArgumentNullException("codeDomProducer");
			if (entity == null)
				throw new ArgumentNullException("entity");

			List<CodeMemberMethod> list = new List<CodeMemberMethod>();

			// Only entities with ModelHistory tracking get Commit and Rollback; otherwise an empty
			// array is returned and the type is left unchanged.
			if ((entity.TrackingModes & EntityTrackingModes.ModelHistory) != EntityTrackingModes.ModelHistory)
				return list.ToArray();

			CodeMemberMethod commit = new CodeMemberMethod();
			commit.Name = string.Format(codeDomProducer.ShadowMethodFormat, "Commit");

			// The method is an override only when the base entity also tracks history, and in that
			// case it calls the base first.
			if (entity.IsProjectDerived && ((entity.BaseEntity.TrackingModes & EntityTrackingModes.ModelHistory) == EntityTrackingModes.ModelHistory))
				commit.Attributes = MemberAttributes.Public | MemberAttributes.Override | MemberAttributes.Overloaded;
			else
				commit.Attributes = MemberAttributes.Public;

			UserData.SetCommitShadow(codeType, commit);

			list.Add(commit);
			codeType.Members.Add(commit);

			CodeMemberMethod rollback = new CodeMemberMethod();
			rollback.Name = string.Format(codeDomProducer.ShadowMethodFormat, "Rollback");

			if (entity.IsProjectDerived && ((entity.BaseEntity.TrackingModes & EntityTrackingModes.ModelHistory) == EntityTrackingModes.ModelHistory))
				rollback.Attributes = MemberAttributes.Public | MemberAttributes.Override | MemberAttributes.Overloaded;
			else
				rollback.Attributes = MemberAttributes.Public;

			UserData.SetRollbackShadow(codeType, rollback);
			list.Add(rollback);
			codeType.Members.Add(rollback);

			// The base call is added before any field statements, so base snapshots are taken or
			// restored before the derived ones.
			if (entity.IsProjectDerived && ((entity.BaseEntity.TrackingModes & EntityTrackingModes.ModelHistory) == EntityTrackingModes.ModelHistory))
			{
				commit.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), commit.Name));
				rollback.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), rollback.Name));
			}

			// Only member properties with an attached PropertyDefinition contribute statements.
			foreach (CodeTypeMember member in codeType.Members)
			{
				CodeMemberProperty cmp = member as CodeMemberProperty;
				if (cmp == null) continue;
				PropertyDefinition pd = UserData.GetPropertyDefinition(cmp);
				if (pd == null) continue;
				bool useGet = false, useSet = false;
				if (pd.Property != null)
				{
					// Each flag needs both the tracking mode and the accessor object. Without
					// pd.Property both stay false, and the backing field is used directly.
					useGet = pd.PropertyGet != null && ((pd.Property.TrackingModes & PropertyTrackingModes.PublicCommitShadow) == PropertyTrackingModes.PublicCommitShadow);
					useSet = pd.PropertySet != null && ((pd.Property.TrackingModes & PropertyTrackingModes.PublicRollbackShadow) == PropertyTrackingModes.PublicRollbackShadow);
				}

				// A CodeFieldReferenceExpression carrying a property name renders as this.Name,
				// which C# resolves to the property, and that is how the getter or setter is
				// reached below.
				if (pd.ShadowPrivateField != null)
				{
					// Commit copies the current value into the shadow field, read through the
					// getter when PublicCommitShadow is set and from the backing field
					// otherwise.
					commit.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), pd.ShadowPrivateField.Name), new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), useGet ? pd.PropertyGet.Name : pd.PrivateField.Name)));
					// Rollback restores from the shadow field, through the setter only when
					// PublicRollbackShadow is set, so change notifications and setter rules
					// run only in that mode.
					rollback.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), useSet ? pd.PropertySet.Name : pd.PrivateField.Name), new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), pd.ShadowPrivateField.Name)));
				}
				else if (pd.ShadowEntityPrivateField != null)
				{
					// For a relation snapshot, Commit only sets the shadow entity field to null,
					// and Rollback gets no statement for it.
					commit.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), pd.ShadowEntityPrivateField.Name), new CodePrimitiveExpression(null)));
				}
			}

			// Returns the two methods, which were already added to codeType.
			return list.ToArray();
		}
	}
}
