/*
 * Builds CodeDom members for a generated entity class: expressions that read column values from a
 * data reader, the entity's Delete method and its Clone methods. It also resolves per-entity
 * settings from the model, such as well-known method visibility, the ToType implementation mode
 * and the concrete type behind an abstract entity. The reader-value helpers share one lazily
 * declared "persistence" local through a ref parameter, so the declaration is emitted once and
 * reused by later reads. Delete generation either overrides a base Delete to run entity rules
 * around it, or emits a full procedure-based delete.
 */
using System;
using System.CodeDom;
using System.Reflection;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Persistence;
using GalreTo.Model.Rules;
using GalreTo.Producers.CodeDom.Resources;
using GalreTo.Runtime;
using GalreTo.Runtime.ServiceModel;
using GalreTo.Runtime.Utilities;
using System.Data;
using IGalreToEntity = GalreTo.Runtime.IGalreToEntity;
using Rule = GalreTo.Model.Rule;

namespace GalreTo.Producers.CodeDom
{
	public sealed partial class CodeDomEntity
	{
		/// <summary>
		/// Returns an expression that reads one column from the "reader" argument. A model-supplied
		/// getReaderValueExpression pattern wins outright. Otherwise the method name, argument
		/// list, call target and outer cast are chosen from the type. For example, a non-nullable
		/// model enumeration becomes GetReaderValueEnum(reader, name, (T)default). A nullable type
		/// becomes the generic GetReaderValue&lt;T&gt;(reader, name) on the persistence type, with
		/// no cast. The persistence ref is declared here only when first needed and is then reused
		/// by the caller.
		/// </summary>
		private CodeExpression GetReaderGetValue(string persistenceName, string fullTypeName, CodeExpression defaultValue, bool cast, PersistenceSerializationMode serializationMode, CodeTypeReference modelNullableType, Property property, ref CodeVariableDeclarationStatement persistence)
		{
			if (property != null)
			{
				string pattern = Helpers.GetLanguageAttribute<string>(property.Element, _codeDomProducer.LanguageCode, "getReaderValueExpression", "http://www.sytara.com/codefluent/producers.model/2005/1", null);

				if (!string.IsNullOrEmpty(pattern))
				{
					// The property is passed as format argument {0}, so the pattern can embed it.
					pattern = string.Format(pattern, property);
					return new CodeSnippetExpression(pattern);
				}
			}

			bool cache = false;
			bool serializable = false;
			string methodname = "GetReaderValue";

			if (modelNullableType != null)
			{
				// A nullable read yields the target type through the generic argument, so no cast
				// is wanted. The object branch below can still turn casting back on.
				cast = false;
			}

			// A nullable enumeration fails both conditions here and falls through to the plain
			// GetReaderValue name.
			if (_entity.Project.Enumerations[fullTypeName] != null && modelNullableType == null)
			{
				methodname += "Enum";
			}
			else if (IsAddReaderGetValueObject(fullTypeName) && _entity.Project.Enumerations[fullTypeName] == null)
			{
				// Types the persistence layer cannot read natively are read as objects with the
				// target type and serialization mode. The untyped result must then be cast back.
				if (!GalreToPersistence.IsTypeHandled(fullTypeName))
				{
					cast = true;
					serializable = true;
				}

				cache = true;
				methodname += "Object";
			}

			CodeExpression[] parameters;

			if (serializable)
			{
				parameters = new CodeExpression[] { new CodeArgumentReferenceExpression("reader"), CodeDomUtilities.CreateCodePrimitiveExpression(persistenceName), defaultValue, new CodeTypeOfExpression(Helpers.NormalizeTypeName(_codeDomProducer.LanguageCode, fullTypeName)), CodeDomUtilities.GetEnumValueExpression(typeof(PersistenceSerializationMode), serializationMode.ToString()) };
			}
			else
			{
				// Only the serializable object path passes a serialization mode, so any nonzero
				// mode on the other paths is rejected as inconsistent.
				if (serializationMode != 0)
				{
					throw new CodeFluentInternalException("Invalid serialization mode for persistence name '" + persistenceName + "', full type name '" + fullTypeName + "', serialization mode '" + serializationMode + "' model nullable Type '" + modelNullableType + "'.");
				}

				if (modelNullableType != null)
				{
					parameters = new CodeExpression[] { new CodeArgumentReferenceExpression("reader"), CodeDomUtilities.CreateCodePrimitiveExpression(persistenceName) };
				}
				else
				{
					parameters = new CodeExpression[] { new CodeArgumentReferenceExpression("reader"), CodeDomUtilities.CreateCodePrimitiveExpression(persistenceName), new CodeCastExpression(fullTypeName, defaultValue) };
				}
			}

			CodeExpression ret;

			if (cache)
			{
				// The local is declared only once per caller. Later object reads with the same ref
				// reuse the existing "persistence" variable.
				if (persistence == null)
				{
					string storeName;
					
					// The entity's own store is used when it has one, falling back to the
					// project's default store.
					if (_entity.Store != null)
					{
						storeName = _entity.Store.Name;
					}
					else
					{
						storeName = _entity.Project.DefaultStore.Name;
					}
					
					persistence = new CodeVariableDeclarationStatement(Helpers.GetPersistenceReference(_codeDomProducer), "persistence", Helpers.GetPersistencePropertyReference(_entity.Project, storeName));
				}

				// Object reads are instance calls on the "persistence" local. The other paths
				// below call the static persistence reference.
				ret = new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(persistence.Name), methodname, parameters);
			}
			else if (modelNullableType != null)
			{
				CodeMethodReferenceExpression method = new CodeMethodReferenceExpression(Helpers.GetPersistenceReferenceExpression(), methodname, modelNullableType);

				ret = new CodeMethodInvokeExpression(method, parameters);
			}
			else
			{
				ret = new CodeMethodInvokeExpression(Helpers.GetPersistenceReferenceExpression(), methodname, parameters);
			}

			if (cast)
			{
				return new CodeCastExpression(fullTypeName, ret);
			}

			return ret;
		}

		/// <summary>
		/// Emits a read into statements, declaring the shared persistence local first when this
		/// call is the one that creates it. The declaration therefore precedes its first use, and
		/// is never added twice when the caller passes the same ref across several properties.
		/// </summary>
		private void AddReaderGetValue(CodeStatementCollection statements, CodeExpression parameter, string persistenceName, string fullTypeName, CodeExpression defaultValue, bool cast, PersistenceSerializationMode serializationMode, CodeTypeReference modelNullableType, Property property, ref CodeVariableDeclarationStatement persistence)
		{
			CodeVariableDeclarationStatement tmp = persistence;
			// Remembered before the call because the callee fills tmp in. Only a transition from
			// null to non-null means a new declaration must be emitted.
			bool create = (tmp == null);

			CodeStatement r = GetReaderGetValue(parameter, persistenceName, fullTypeName, defaultValue, cast, serializationMode, modelNullableType, property, ref tmp);

			if (create && tmp != null)
			{
				statements.Add(tmp);
			}

			statements.Add(r);

			// Written back so the caller's next call sees the declared local and skips declaring
			// it again.
			persistence = tmp;
		}

		/// <summary>
		/// Gets code member attributes for a given well known method attributes.
		/// </summary>
		/// <param name="entity">Entity.</param>
		/// <param name="name">Well know method name.</param>
		/// <returns>Code member attributes, <see langword="null"/> if no attributes.</returns>
		public static MemberAttributes? GetWellKnownMethodMemberAttributes(Entity entity, string name)
		{
			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}

			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			// A model method whose attributes are plain Public reports null, so callers apply
			// their own default, which for Delete is Public anyway.
			Method method = entity.GetWellKnownMethod(name);

			if (method != null && method.MemberAttributes != MemberAttributes.Public)
			{
				return method.MemberAttributes;
			}

			// SaveAll has no separate setting and inherits Save's attributes. Save itself returns
			// its own value or null without recursing further.
			if (name == "SaveAll")
			{
				return GetWellKnownMethodMemberAttributes(entity, "Save");
			}

			return null;
		}

		/// <summary>
		/// Gets a Well known method for a given well known method.
		/// </summary>
		/// <param name="codeDomProducer">Code DOM producer.</param>
		/// <param name="entity">Entity.</param>
		/// <param name="name">Name.</param>
		/// <returns>Method, <see langword="null"/> if none.</returns>
		public static Method GetWellKnownMethod(CodeDomProducer codeDomProducer, Entity entity, string name)
		{
			if (codeDomProducer == null)
			{
				throw new ArgumentNullException("codeDomProducer");
			}

			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}

			if (name == null)
			{
				throw new ArgumentNullException("name");
			}

			// Lightweight entities get no well-known methods. The method also returns null when
			// the model lacks the method or the producer has it disabled.
			if (entity.IsLightWeight)
			{
				return null;
			}

			Method method = entity.GetWellKnownMethod(name);

			if (method == null || !codeDomProducer.IsEnabled(method))
			{
				return null;
			}

			return method;
		}

		/// <summary>
		/// Generates the Delete member. A project-derived entity with an enabled Delete gets an
		/// override that brackets base.Delete() with Deleting and Deleted rules. Otherwise a
		/// standalone Delete runs the delete procedure, or an explicit interface stub is emitted
		/// when Delete is disabled.
		/// </summary>
		private void CreateDeleteMethods()
		{
			if (_entity.IsLightWeight)
			{
				return;
			}

			Method delete = GetWellKnownMethod(_codeDomProducer, _entity, "Delete");

			// When the entity is project-derived but declares no Deleting or Deleted rules, or
			// external code is not allowed, no Delete member is generated for this type.
			if (delete != null && _entity.IsProjectDerived)
			{
				Rule[] deleting = _entity.Rules.GetEntityEvents(EntityEventType.Deleting);
				Rule[] deleted = _entity.Rules.GetEntityEvents(EntityEventType.Deleted);

				if (deleting.Length > 0 || deleted.Length > 0)
				{
					if (_codeDomProducer.MustAllowExternalCode)
					{
						CodeMemberMethod deletem = new CodeMemberMethod();

						AddPrincipalPermissions(_codeDomProducer, delete.Rules.GetPrincipalPermissions(), deletem, new EnableNodeCallback(Enable));

						_codeType.Members.Add(deletem);

						UserData.SetDelete(_codeType, deletem);
						deletem.ReturnType = new CodeTypeReference(typeof(bool));
						deletem.Name = "Delete";

						MemberAttributes? attributes = GetWellKnownMethodMemberAttributes(_entity, "Delete");

						if (attributes.HasValue)
						{
							deletem.Attributes = attributes.Value;
						}
						else
						{
							deletem.Attributes = MemberAttributes.Public;
						}

						// Override and Overloaded are added on top of the chosen visibility, since
						// this member replaces the base Delete.
						deletem.Attributes |= MemberAttributes.Override | MemberAttributes.Overloaded;

						// Deleting rules run before base.Delete() and Deleted rules run after it.
						// The base result is returned unchanged.
						foreach (Rule rule in deleting)
						{
							if (_codeDomProducer.IsEnabled(rule.Element))
							{
								deletem.Statements.Add(GetInstanceRuleInvokeExpression(rule.Instance, _entity));
							}
						}

						CodeVariableDeclarationStatement ret = CodeDomUtilities.GetUniqueVariable(deletem, typeof(bool), "ret");
						deletem.Statements.Add(ret);
						ret.InitExpression = new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), "Delete");

						foreach (Rule rule in deleted)
						{
							if (_codeDomProducer.IsEnabled(rule.Element))
							{
								deletem.Statements.Add(GetInstanceRuleInvokeExpression(rule.Instance, _entity));
							}
						}
						
						deletem.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(ret.Name)));

						// Wrapping happens after the body is complete, so the transaction scope
						// covers the rule calls and the base call together.
						WrapTransactionScope(_codeDomProducer, _entity.Methods.GetMethod("Delete"), deletem, true);
					}
				}
			}
			else
			{
				Procedure deleteProcedure = _entity.DeleteProcedure;
				CodeMemberMethod deletem = new CodeMemberMethod();
				// The method implements IGalreToEntity.Delete in every case on this path.
				deletem.ImplementationTypes.Add(typeof(IGalreToEntity));

				if (delete != null)
				{
					AddPrincipalPermissions(_codeDomProducer, delete.Rules.GetPrincipalPermissions(), deletem, new EnableNodeCallback(Enable));

					UserData.SetMethod(deletem, delete);
					Helpers.AddCustomAttributes(_codeDomProducer, deletem, delete, AttributeContext.Delete);
				}

				_codeType.Members.Add(deletem);

				UserData.SetDelete(_codeType, deletem);
				deletem.Name = "Delete";

				MemberAttributes? attributes = GetWellKnownMethodMemberAttributes(_entity, "Delete");

				if (attributes.HasValue)
				{
					deletem.Attributes = attributes.Value;
				}
				else
				{
					deletem.Attributes = MemberAttributes.Public;
				}

				deletem.ReturnType = new CodeTypeReference(typeof(bool));

				// With no enabled Delete in the model, the interface member is emitted explicitly
				// and simply reports success.
				if (delete == null)
				{
					deletem.PrivateImplementationType = new CodeTypeReference(typeof(IGalreToEntity));
					deletem.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(true)));
					return;
				}

				// ret starts false. Every early return below therefore reports that nothing was
				// deleted, and only the end of the persistent path sets it to true.
				CodeVariableDeclarationStatement ret = CodeDomUtilities.GetUniqueVariable(deletem, typeof(bool), "ret", CodeDomUtilities.CreateCodePrimitiveExpression(false));
				deletem.Statements.Add(ret);

				if (_codeDomProducer.MustAllowExternalCode)
				{
					foreach (Rule rule in _entity.Rules.GetEntityEvents(EntityEventType.Deleting))
					{
						if (_codeDomProducer.IsEnabled(rule.Element))
						{
							deletem.Statements.Add(GetInstanceRuleInvokeExpression(rule.Instance, _entity));
						}
					}
				}

				CodeVariableDeclarationStatement cancelVariable;
				Helpers.AddCancelableRaiseAction(_codeDomProducer, deletem, deletem.Statements, GalreToEntityAction.Deleting, null, new CodeVariableReferenceExpression(ret.Name), null, out cancelVariable);

				// A non-persistent entity has no procedure to run. Its Delete runs the Deleted
				// rules and returns ret, which is still false.
				if (!_entity.IsPersistent)
				{
					if (_codeDomProducer.MustAllowExternalCode)
					{
						foreach (Rule rule in _entity.Rules.GetEntityEvents(EntityEventType.Deleted))
						{
							if (_codeDomProducer.IsEnabled(rule.Element))
							{
								deletem.Statements.Add(GetInstanceRuleInvokeExpression(rule.Instance, _entity));
							}
						}
					}

					deletem.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(ret.Name)));
					return;
				}

				// Deleting an entity already marked Deleted returns false without touching the
				// database.
				deletem.Statements.Add(new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EntityState"), CodeBinaryOperatorType.ValueEquality, new CodeFieldReferenceExpression(new CodeTypeReferenceExpression(typeof(GalreToEntityState)), "Deleted")), new CodeStatement[] { new CodeMethodReturnStatement(new CodeVariableReferenceExpression(ret.Name)) }));

				// When the entity tracks a row version, a null RowVersion also returns false
				// before any command is prepared.
				if (_rowVersionField != null)
				{
					deletem.Statements.Add(new CodeConditionStatement(new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "RowVersion"), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null)), new CodeStatement[] { new CodeMethodReturnStatement(new CodeVariableReferenceExpression(ret.Name)) }));
				}

				// Checked only now, so a missing procedure is reported only for persistent
				// entities whose Delete is enabled.
				if (deleteProcedure == null)
				{
					throw new CodeFluentInternalException("Procedure cannot be found for entity '" + _entity.ClrFullTypeName + "'.");
				}

				CodeVariableDeclarationStatement command = Helpers.AddPrepareCommand(_codeDomProducer, deletem, deletem.Statements, deleteProcedure, _entity.Store != null ? _entity.Store.Name : _entity.Project.DefaultStore.Name, _entity.Schema);

				// Each primary-key parameter is bound from the column's property expression, so
				// the procedure targets this entity's row.
				foreach (Parameter parameter in deleteProcedure.EntityPrimaryKeyParameters)
				{
					CodeExpression right;
					CodeExpression savedRight;
					right = Helpers.GetPropertyExpression(_codeDomProducer, null, parameter.Column, out savedRight);

					Helpers.AddParameter(_codeDomProducer, command, deletem.Statements, parameter.Name, parameter.DbType, right, null, parameter.Column.Property, savedRight, parameter.MustUsePersistenceDefaultValue, parameter.IsModelNullable, Helpers.IsArray(BaseProducer.GetNamespaceUri(_codeDomProducer), parameter, _codeDomProducer.MustUseLegacyStringArrayMode), parameter.MethodParameter);
				}

				// The row version is sent only under optimistic concurrency, and only when the
				// procedure declares a row version parameter.
				if (deleteProcedure.RowVersionParameter != null && _entity.ConcurrencyMode == ConcurrencyMode.Optimistic)
				{
					Helpers.AddParameter(_codeDomProducer, command, deletem.Statements, deleteProcedure.RowVersionParameter.Name, deleteProcedure.RowVersionParameter.DbType, new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "RowVersion"), null, deleteProcedure.RowVersionParameter.Column.Property, deleteProcedure.RowVersionParameter.MustUsePersistenceDefaultValue, deleteProcedure.RowVersionParameter.IsModelNullable, Helpers.IsArray(BaseProducer.GetNamespaceUri(_codeDomProducer), deleteProcedure.RowVersionParameter, _codeDomProducer.MustUseLegacyStringArrayMode), deleteProcedure.RowVersionParameter.MethodParameter);
				}

				if (_codeDomProducer.MustAllowExternalCode)
				{
					foreach (Rule rule in _entity.Rules.GetEntityEvents(EntityEventType.PrepareParameters))
					{
						if (_codeDomProducer.IsEnabled(rule.Element))
						{
							// PrepareParameters rules receive a reference to a variable named
							// "persistence", which must exist in the generated body at this point.
							deletem.Statements.Add(GetInstanceRuleInvokeExpression(rule.Instance, _entity, new CodeVariableReferenceExpression("persistence")));
						}
					}
				}

				Helpers.AddExecuteNonQuery(command, deletem.Statements);

				// The state is set to Deleted only after the command executes. The Deleted event,
				// the Deleted rules and ret = true follow in that order.
				deletem.Statements.Add(new CodeAssignStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EntityState"), CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), "Deleted")));

				Helpers.AddRaiseAction(_codeDomProducer, _entity, deletem.Statements, GalreToEntityAction.Deleted, false);

				if (_codeDomProducer.MustAllowExternalCode)
				{
					foreach (Rule rule in _entity.Rules.GetEntityEvents(EntityEventType.Deleted))
					{
						if (_codeDomProducer.IsEnabled(rule.Element))
						{
							deletem.Statements.Add(GetInstanceRuleInvokeExpression(rule.Instance, _entity));
						}
					}
				}

				deletem.Statements.Add(new CodeAssignStatement(new CodeVariableReferenceExpression(ret.Name), CodeDomUtilities.CreateCodePrimitiveExpression(true)));

				deletem.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(ret.Name)));

				WrapTransactionScope(_codeDomProducer, _entity.Methods.GetMethod("Delete"), deletem, true);
			}
		}

		/// <summary>
		/// Adds each clone method produced by the static CreateCloneMethods overload to the
		/// generated type, in the order returned.
		/// </summary>
		private void CreateCloneMethods()
		{
			foreach (CodeMemberMethod clonem in CreateCloneMethods(_codeDomProducer, _entity, _codeType, new EnableNodeCallback(Enable), new TranslateClrFullTypeNameCallback(TranslateClrFullTypeName), true))
			{
				_codeType.Members.Add(clonem);
			}
		}

		/// <summary>
		/// Gets <see cref="ToTypeImplementationMode"/> to use for a given entity.
		/// </summary>
		/// <param name="entity">Entity to get to type implementation mode.</param>
		/// <returns><see cref="ToTypeImplementationMode"/> to use.</returns>
		public static ToTypeImplementationMode GetToTypeImplementationMode(Entity entity)
		{
			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}

			// The project-level attribute defaults to Static and serves as the entity attribute's
			// default. An entity without its own setting therefore inherits the project value, and
			// one with a setting overrides it.
			ToTypeImplementationMode mode = XmlUtilities.GetAttribute<ToTypeImplementationMode>(entity.Project.Element, "toTypeImplementationMode", "http://www.sytara.com/codefluent/producers.model/2005/1", ToTypeImplementationMode.Static, null);

			return XmlUtilities.GetAttribute<ToTypeImplementationMode>(entity.Element, "toTypeImplementationMode", "http://www.sytara.com/codefluent/producers.model/2005/1", mode, null);
		}

		/// <summary>
		/// Gets concrete entity.
		/// </summary>
		/// <param name="codeDomProducer">Code DOM producer.</param>
		/// <param name="entity">Entity.</param>
		/// <returns>Concrete entity.</returns>
		public static Entity GetConcreteEntity(CodeDomProducer codeDomProducer, Entity entity)
		{
			if (codeDomProducer == null)
			{
				throw new ArgumentNullException("codeDomProducer");
			}

			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}

			// A non-abstract entity is its own concrete entity.
			if (!entity.IsAbstract)
			{
				return entity;
			}

			Entity concreteEntity = null;

			string concreteName = XmlUtilities.GetAttribute(entity.Element, "concreteTypeName", (string)null);

			// Without a concreteTypeName attribute, the first non-abstract entity in
			// AllDescendants order is chosen. An abstract entity with only abstract descendants
			// throws.
			if (string.IsNullOrEmpty(concreteName))
			{
				foreach (Entity child in entity.AllDescendants)
				{
					if (!child.IsAbstract)
					{
						concreteEntity = child;
						break;
					}
				}

				if (concreteEntity == null)
				{
					throw new CodeFluentInternalException("Concret type name was not found for entity '" + entity.ClrFullTypeName + "'.");
				}
			}
			else
			{
				// A named concrete type must exist in the project and must not itself be abstract.
				// Either failure raises a producer error naming both types.
				concreteEntity = codeDomProducer.Project.Entities[concreteName];

				if (concreteEntity == null)
				{
					throw new CodeFluentCodeDomProducerException(SR.GetString("unknownConcreteEntity", concreteName, entity.ClrFullTypeName));
				}

				if (concreteEntity.IsAbstract)
				{
					throw new CodeFluentCodeDomProducerException(SR.GetString("abstractConcreteEntity", concreteName, entity.ClrFullTypeName));
				}
			}

			return concreteEntity;
		}
	}
}
