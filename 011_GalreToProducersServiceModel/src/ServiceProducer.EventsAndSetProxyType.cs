/*
 * Builds CodeDOM members and types for generated service proxy classes. CreateEvents emits
 * entity-action and property-changed members for entities that are not project-derived, and when
 * neither Silverlight1 nor Silverlight2 is flagged it wraps the property-changed raise in a
 * dispatcher check. CreateReloads emits a Reload method that fetches a fresh proxy by entity key
 * and copies chosen parts back into the current instance. CreateProxyTypeDeclaration assembles a
 * partial proxy class for a set, picking keyed-collection or list base types and adding
 * interfaces, attributes and members through many helpers. IsBindingList decides whether that
 * class gets IBindingList support, using a cache of paged sets that is built on the first call and
 * reused afterwards.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Collections.Generic;
using GalreTo.Runtime;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using GalreTo.Model;
using GalreTo.Model.Design;
using GalreTo.Producers.CodeDom;
using ServiceModel = System.ServiceModel;
using GalreTo.Runtime.ServiceModel;
using System.Collections.ObjectModel;
using System.ComponentModel.Design.Serialization;

namespace GalreTo.Producers.ServiceModel
{
	#region Producer

	/// <summary>
	/// Service Object Model (SCOM) and Service Logical Object Model (SLOM) producer.
	/// </summary>
	public partial class ServiceProducer : CodeDomBaseProducer, ICodeDomSubProducer
	{
		/// <summary>
		/// Creates the events.
		/// </summary>
		/// <param name="entity">Entity</param>
		/// <returns>CodeTypeMember[]</returns>
		protected virtual CodeTypeMember[] CreateEvents(Entity entity)
		{
			// Project-derived entities return this list empty, so no event members are emitted for
			// them.
			List<CodeTypeMember> members = new List<CodeTypeMember>();

			if (entity.IsProjectDerived)
				return members.ToArray();

			CodeMemberEvent e = new CodeMemberEvent();
			e.Name = "EntityAction";

			// The event object is passed to the helper, and a member is added only when a non-null
			// method comes back, after its type references are resolved.
			CodeMemberMethod method = CodeDomEntity.CreateOnEntityChangeMethod(this.ParentProducer, entity, e);

			if (method != null)
			{
				this.ResolveTypes(method, TypeConversion.All);
				members.Add(method);
			}

			// A fresh event named PropertyChanged is created, and its Name is also the event name
			// searched for in the raise method below.
			e = new CodeMemberEvent();
			e.Name = "PropertyChanged";

			CodeTypeMember[] entityMembers = CodeDomEntity.CreateOnPropertyChangedMembers(this.ParentProducer, entity, e);

			// Index 1 is the event field and index 2 the raise method, so at least three members
			// are needed; a shorter result means no property notification is emitted.
			if (entityMembers.Length > 2)
			{
				// Only the event field and the raise method are kept from the helper's result.
				members.Add(entityMembers[1]);
				CodeMemberMethod onPropertyChanged = (CodeMemberMethod)entityMembers[2];
				this.ResolveTypes(onPropertyChanged, TypeConversion.All);

				CodeConditionStatement conditionStatement = null;
				CodeMemberMethod onPropertyChangedParent = null;

				// The dispatcher rewrite is attempted only when neither the Silverlight1 nor the
				// Silverlight2 flag is set; otherwise conditionStatement stays null and the raise
				// method is added unchanged.
				if ((this.SilverlightTargetVersion & SilverlightTargetVersion.Silverlight1) != SilverlightTargetVersion.Silverlight1
					&& (this.SilverlightTargetVersion & SilverlightTargetVersion.Silverlight2) != SilverlightTargetVersion.Silverlight2)
				{
					// The rewrite is applied to a clone, so onPropertyChanged stays intact and
					// both versions can be rendered as text later.
					onPropertyChangedParent = (CodeMemberMethod)CodeDomUtilities.Clone(this.ParentProducer.LanguageCode, onPropertyChanged, CodeDomUtilities.CodeCloneMode.CloneMembers | CodeDomUtilities.CodeCloneMode.CloneStatements | CodeDomUtilities.CodeCloneMode.CloneComments);

					// Only top-level statements are scanned, and the first if whose binary
					// condition has the PropertyChanged event reference on its left is taken; the
					// break keeps that first match.
					foreach (CodeStatement statement in onPropertyChangedParent.Statements)
					{
						CodeConditionStatement tmpConditionStatement = statement as CodeConditionStatement;

						if (tmpConditionStatement != null)
						{
							CodeBinaryOperatorExpression condition = tmpConditionStatement.Condition as CodeBinaryOperatorExpression;

							if (condition != null)
							{
								CodeEventReferenceExpression test = condition.Left as CodeEventReferenceExpression;

								if (test != null && test.EventName == e.Name)
								{
									conditionStatement = tmpConditionStatement;
									break;
								}
							}
						}
					}
				}

				if (conditionStatement != null)
				{
					// Builds the expression System.Windows.Deployment.Current.Dispatcher, which is
					// reused for both the CheckAccess test and the BeginInvoke call.
					CodePropertyReferenceExpression deployment = new CodePropertyReferenceExpression(new CodePropertyReferenceExpression(new CodeTypeReferenceExpression("System.Windows.Deployment"), "Current"), "Dispatcher");

					CodeConditionStatement dispatchCondition = new CodeConditionStatement();

					dispatchCondition.Condition = new CodeBinaryOperatorExpression(
						new CodeMethodInvokeExpression(deployment, "CheckAccess"), CodeBinaryOperatorType.ValueEquality, new CodePrimitiveExpression(true));

					// The original body of the if is moved inside the CheckAccess branch, so in
					// the generated code the event is raised directly only when CheckAccess
					// returns true.
					foreach (CodeStatement statement in conditionStatement.TrueStatements)
					{
						dispatchCondition.TrueStatements.Add(statement);
					}

					// Clearing before adding the wrapper keeps the moved statements from appearing
					// twice.
					conditionStatement.TrueStatements.Clear();
					conditionStatement.TrueStatements.Add(dispatchCondition);

					// When CheckAccess is false, the generated code passes the event delegate,
					// this and the argument e to BeginInvoke instead of raising the event inline.
					dispatchCondition.FalseStatements.Add(
						new CodeMethodInvokeExpression(
							deployment, "BeginInvoke", new CodeEventReferenceExpression(new CodeThisReferenceExpression(), e.Name), new CodeThisReferenceExpression(), new CodeArgumentReferenceExpression("e")));

					// Both the rewritten clone and the untouched method are rendered to source and
					// merged by GetSilverlightConditionalText, and the combined text replaces the
					// CodeDOM method as a snippet member.
					string text = GetSilverlightConditionalText(Helpers.GenerateCode(this.ParentProducer, onPropertyChangedParent), Helpers.GenerateCode(this.ParentProducer, onPropertyChanged));
					members.Add(new CodeSnippetTypeMember(text));
				}
				else
				{
					// Without a rewrite, the raise method is emitted as the helper built it.
					members.Add(onPropertyChanged);
				}
			}

			return members.ToArray();
		}

		/// <summary>
		/// Creates the methods to reload & refresh the entity.
		/// </summary>
		/// <param name="entity">Entity</param>
		protected virtual CodeTypeMember[] CreateReloads(Entity entity)
		{
			List<CodeTypeMember> members = new List<CodeTypeMember>();

			// Only persistent entities get a reload method; for any other entity an empty array is
			// returned.
			if (!entity.IsPersistent)
				return members.ToArray();

			// Reload methods
			CodeMemberMethod reloadMethod = new CodeMemberMethod();

			reloadMethod.Name = this.ParentProducer.ReloadMethodName;
			// For project-derived entities the method is marked Override and Overloaded; otherwise
			// it is only public.
			reloadMethod.Attributes = entity.IsProjectDerived ? MemberAttributes.Public | MemberAttributes.Override | MemberAttributes.Overloaded : MemberAttributes.Public;
			reloadMethod.ReturnType = new CodeTypeReference(typeof(bool));
			reloadMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(GalreToReloadOptions), "options"));

			// proxy definition to ensure we don't conflict with existing property or type.
			CodeVariableDeclarationStatement proxyDeclarationStatement = new CodeVariableDeclarationStatement(entity.ProxyClrFullTypeName, entity.ParameterName);
			reloadMethod.Statements.Add(proxyDeclarationStatement);
			// The generated code initialises the local by calling the proxy type's load-by-key
			// method with this.EntityKey, and the method name comes from the parent producer.
			proxyDeclarationStatement.InitExpression = new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(entity.ProxyClrFullTypeName), this.ParentProducer.LoadByEntityKeyMethodName, new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EntityKey"));

			// proxy validation
			CodeConditionStatement statement = new CodeConditionStatement();
			reloadMethod.Statements.Add(statement);
			// If that load yields null, the generated method returns false and copies nothing.
			statement.Condition = new CodeBinaryOperatorExpression(new CodeVariableReferenceExpression(proxyDeclarationStatement.Name), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
			statement.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(false)));

			CodeConditionStatement ifPropertiesStatement = new CodeConditionStatement();

			// Each copy block checks one flag of options; for example, passing only Properties
			// runs the CopyTo call below and skips the row-version and binary blocks.
			ifPropertiesStatement.Condition = CodeDomUtilities.CreateEnumFlagsTest(new CodeArgumentReferenceExpression("options"), typeof(GalreToReloadOptions), "Properties", true);
			reloadMethod.Statements.Add(ifPropertiesStatement);

			// CopyTo is called on the loaded proxy with this as the target and true as its second
			// argument.
			ifPropertiesStatement.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(proxyDeclarationStatement.Name), this.ParentProducer.CopyToMethodName, new CodeThisReferenceExpression(), new CodePrimitiveExpression(true)));

			// The row-version copy is generated only when the root entity uses optimistic
			// concurrency.
			if (entity.RootEntity.ConcurrencyMode == ConcurrencyMode.Optimistic && entity.IsPersistent)
			{
				CodeConditionStatement concurrencyConditionStatement = new CodeConditionStatement();
				concurrencyConditionStatement.Condition = CodeDomUtilities.CreateEnumFlagsTest(new CodeArgumentReferenceExpression("options"), typeof(GalreToReloadOptions), "RowVersion", true);
				reloadMethod.Statements.Add(concurrencyConditionStatement);
				concurrencyConditionStatement.TrueStatements.Add(new CodeAssignStatement((new CodePropertyReferenceExpression(new CodeThisReferenceExpression(),
					"RowVersion")), new CodePropertyReferenceExpression(new CodeVariableReferenceExpression(proxyDeclarationStatement.Name), "RowVersion")));
			}

			// The binary-large-object copy is generated only when the entity has public BLOB
			// properties of its own or inherited ones.
			if (entity.HasInheritedPublicBinaryLargeObjectProperties || entity.HasPublicBinaryLargeObjectProperties)
			{
				CodeConditionStatement ifBinaryStatement = new CodeConditionStatement();

				ifBinaryStatement.Condition = CodeDomUtilities.CreateEnumFlagsTest(new CodeArgumentReferenceExpression("options"), typeof(GalreToReloadOptions), "BinaryLargeObjects", true);
				reloadMethod.Statements.Add(ifBinaryStatement);

				ifBinaryStatement.TrueStatements.Add(new CodeMethodInvokeExpression(new CodeVariableReferenceExpression(proxyDeclarationStatement.Name), this.ParentProducer.BinaryLargeObjectsCopyToMethodName, new CodeThisReferenceExpression()));
			}

			// Once a proxy was found, the generated method returns true, whatever flags were
			// passed.
			reloadMethod.Statements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(true)));
			members.Add(reloadMethod);

			return members.ToArray();
		}

		/// <summary>
		/// Creates the proxy type declaration.
		/// </summary>
		/// <param name="set">Set</param>
		/// <returns>CodeTypeDeclaration</returns>
		private CodeTypeDeclaration CreateProxyTypeDeclaration(Set set, CodeTypeDeclaration setType)
		{
			// The proxy class takes the set's name and is declared partial.
			CodeTypeDeclaration proxyType = new CodeTypeDeclaration(set.Name);
			Helpers.AddGeneratedCodeAttribute(proxyType, this.ProductionFlags);
			proxyType.IsPartial = true;

			UserData.SetBaseType(proxyType, set);

			// A keyed collection uses the resolved key property type as its first generic
			// argument; for example a set whose key property is an int becomes
			// GalreToEntityCollection<int, ProxyType>.
			if (set.IsCollection)
				proxyType.BaseTypes.Add(CodeDomUtilities.GetGenericType(typeof(GalreToEntityCollection<,>), ResolveType(null, set.ItemEntity.CollectionKeyProperty.ClrFullTypeName, TypeConversion.All).BaseType, set.ItemEntity.ProxyClrFullTypeName));
			else
				proxyType.BaseTypes.Add(CodeDomUtilities.GetGenericType(typeof(GalreToEntityList<>), set.ItemEntity.ProxyClrFullTypeName));

			proxyType.BaseTypes.Add(typeof(IGalreToSet));
			proxyType.BaseTypes.Add(typeof(ITraceable));

			// Each enabled set-implements rule adds an interface. Its name comes from the
			// interfaceTypeName attribute in the service-model namespace, or else from the rule's
			// InterfaceClrFullTypeName, and is then used as a format string whose argument is the
			// proxy implementation name built from the project's default namespace.
			foreach (Rule rule in set.ItemEntity.Rules.GetSetImplements())
			{
				if (this.IsEnabled((Node)rule))
				{
					const string attribute = "interfaceTypeName";

					string interfaceNameFormat = XmlUtilities.GetAttribute<string>(rule.Element, attribute, "http://www.sytara.com/codefluent/producers.servicemodel/2007/1", ((GalreTo.Model.Rules.SetImplementsRule)rule.Instance).InterfaceClrFullTypeName, null);
					if (interfaceNameFormat != null)
						interfaceNameFormat = string.Format(this.Project.Culture, interfaceNameFormat, string.Format(this.ProxyImplementationFormat, this.Project.DefaultNamespace, this.Project.DefaultNamespace));

					CodeTypeReference interfaceType = new CodeTypeReference(interfaceNameFormat);
					CodeDomUtilities.SetInterface(interfaceType);
					proxyType.BaseTypes.Add(interfaceType);
				}
			}

			if (this.IsBindingList(set))
			{
				proxyType.BaseTypes.Add(typeof(IBindingList));
				proxyType.BaseTypes.Add(typeof(ICancelAddNew));
			}

			proxyType.IsPartial = true;

			base.AddSignature(proxyType);

			this.AddRelationsProperty(set, proxyType);
			this.CreateRelationsProperties(proxyType, set);

			// Each member of the set type goes through AddProxyTypeMember, and custom attributes
			// are copied only when both a model node and a proxy member come back.
			foreach (CodeTypeMember setMember in setType.Members)
			{
				Node node;
				CodeTypeMember member = this.AddProxyTypeMember(setType, proxyType, setMember, set, out node);

				if (node != null && member != null)
					this.UpdateCustomAttributes(member, setMember, node);
			}

			proxyType.Members.AddRange(this.ResolveTypes(CodeDomSet.CreateTraceMethods(this.ParentProducer, set, false), TypeConversion.All));
			AddDataObjectMethods(proxyType, set);

			proxyType.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(DataObjectAttribute).FullName));
			proxyType.CustomAttributes.Add(new CodeAttributeDeclaration(typeof(SerializableAttribute).FullName));

			Helpers.AddCustomAttributes(this.ParentProducer, proxyType, set, AttributeContext.File);
			this.AddSnippets(set.ItemEntity, proxyType, true);

			// Keyed collections get dictionary overrides and other sets get list overrides,
			// matching the base type chosen above.
			if (set.IsCollection)
			{
				this.CreateDictionaryOverrides(proxyType, set);
			}
			else
			{
				this.CreateListOverrides(proxyType, set);
			}

			proxyType.Members.AddRange(this.ResolveTypes(CodeDomSet.CreateRelateMethods(this.ParentProducer, set), TypeConversion.All));

			CreateSetCloneMethods(proxyType, setType, set);

			this.CreatePagedConstructor(set, proxyType);
			this.UpdateCustomAttributes(proxyType, setType, set);

			this.CreateAddNewRules(proxyType, setType, set);
			this.CreateGetUserMessage(proxyType, setType, set);

			this.CreateBindingListImplementation(proxyType, setType, set);

			return proxyType;
		}

		/// <summary>
		/// Determines whether a set is a binding list.
		/// </summary>
		/// <param name="set">Set.</param>
		/// <returns>
		/// <c>true</c> if the set is a binding list; otherwise, <c>false</c>.
		/// </returns>
		/// <exception cref="ArgumentNullException"><paramref name="set"/> cannot be <c>null</c>.</exception>
		public bool IsBindingList(Set set)
		{
			// A null set throws ArgumentNullException before any lookup.
			if (set == null)
				throw new ArgumentNullException("set");

			// Sets whose item entity is read-only or project-derived never become binding lists.
			if (set.ItemEntity.SetType == SetType.Readonly)
				return false;

			if (set.ItemEntity.IsProjectDerived)
				return false;

			// The paged-set cache is filled once, from the project of the first set passed in, and
			// reused by every later call on this producer.
			if (this._pagedListCache == null)
			{
				this._pagedListCache = new DistinctDictionary<Set>();

				foreach (Entity entity in set.Project.Entities)
				{
					foreach (Property property in entity.Properties)
					{
						if (property.ProjectSet != null)
						{
							// A property's set counts as paged when any paging setting differs
							// from int.MaxValue, 1 or 10; for example, PageSize 50 with the other
							// two unchanged adds the set.
							if (property.PageSize != int.MaxValue || property.PageCount != 1 || property.PageSearchStep != 10)
							{
								this._pagedListCache.Add(property.ProjectSet);
							}
						}
					}
				}
			}

			// The project-level defaultBindingList attribute gives the starting value, which is
			// false when the attribute is absent.
			bool bindingList = XmlUtilities.GetAttribute<bool>(set.Project.Element, "defaultBindingList", "http://www.sytara.com/codefluent/producers.servicemodel/2007/1", false, null);

			// Paged sets are excluded from binding-list support.
			if (this._pagedListCache.Contains(set))
				bindingList = false;

			// EntityCollection because no getter & setter (with int's enumuration in mind)
			if (set.ItemEntity.CollectionKeyProperty != null && set.ItemEntity.CollectionKeyProperty.IsEntity)
				bindingList = false;

			// The item entity's own bindingList attribute is read last, so when it is present it
			// overrides the paged-set and entity-key exclusions as well as the project default.
			return XmlUtilities.GetAttribute<bool>(set.ItemEntity.Element, "bindingList", "http://www.sytara.com/codefluent/producers.servicemodel/2007/1", bindingList, null);
		}
	}

	#endregion
}
