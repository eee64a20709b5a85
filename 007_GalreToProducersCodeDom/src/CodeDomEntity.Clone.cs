/*
 * Generates, as CodeDOM members, the cloning and copying methods of an entity class: Clone
 * overloads, an explicit ICloneable.Clone, a CopyTo to another instance and, when the producer
 * asks for them, CopyTo/CopyFrom overloads over an IDictionary, plus an internal static factory on
 * abstract entities. Clone builds a new instance and delegates the real work to CopyTo. Each copy
 * method body has a fixed order: argument guard, "before" rule calls, a base call on
 * project-derived entities, one copy step per enabled property, a raised action and "after" rule
 * calls. The methods come back as an array in the order they were built.
 */
using System;
using System.CodeDom;
using System.Collections;
using System.Collections.Generic;
using GalreTo.Model;
using GalreTo.Model.Rules;
using GalreTo.Runtime;
using GalreTo.Runtime.ServiceModel;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers;

namespace GalreTo.Producers.CodeDom
{
	public sealed partial class CodeDomEntity
	{
		/// <summary>
		/// Builds and returns the methods without adding them to codeType, which is only passed on
		/// to the property copy step; enable filters properties and translateType and
		/// allowPrivateAccess are handed to that step unchanged.
		/// </summary>
		public static CodeMemberMethod[] CreateCloneMethods(CodeDomProducer codeDomProducer, GalreTo.Model.Entity entity, CodeTypeDeclaration codeType, CodeDomEntity.EnableNodeCallback enable, CodeDomEntity.TranslateClrFullTypeNameCallback translateType, bool allowPrivateAccess)
		{
			// Only the reference arguments are checked; a null in any of them throws before
			// anything is generated.
			if (codeDomProducer == null)
			{
				throw new ArgumentNullException("codeDomProducer");
			}

			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}

			if (codeType == null)
			{
				throw new ArgumentNullException("codeType");
			}

			if (enable == null)
			{
				throw new ArgumentNullException("enable");
			}

			if (translateType == null)
			{
				throw new ArgumentNullException("translateType");
			}

			// Collects every generated method in build order; this order is the order of the
			// returned array.
			List<CodeMemberMethod> list = new List<CodeMemberMethod>();

			// A lightweight entity with no clone mode gets no methods at all, not even the
			// abstract factory below.
			if (entity.IsLightWeight && entity.CloneMode == EntityCloneMode.None)
			{
				return list.ToArray();
			}

			// An abstract entity cannot be instantiated directly, so an internal static factory
			// taking a Type is generated that returns the matching descendant.
			if (entity.IsAbstract)
			{
				CodeMemberMethod createMethod = new CodeMemberMethod();

				list.Add(createMethod);
				createMethod.Name = codeDomProducer.CreateTypeMethodName;
				createMethod.Attributes = (MemberAttributes.Assembly | MemberAttributes.Static);
				// New hides the same-named factory that the base entity declares.
				if (entity.IsProjectDerived)
				{
					createMethod.Attributes |= MemberAttributes.New;
				}

				createMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(Type), "type"));
				createMethod.ReturnType = new CodeTypeReference(entity.ClrFullTypeName);

				// One type test per descendant, checked in AllDescendants order; with descendants
				// B and C the body reads: if type is B return a new B, if type is C return a new
				// C, else fall through.
				foreach (GalreTo.Model.Entity descendant in entity.AllDescendants)
				{
					CodeConditionStatement ifType = new CodeConditionStatement();
					createMethod.Statements.Add(ifType);
					ifType.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression("type"), CodeBinaryOperatorType.IdentityEquality, new CodeTypeOfExpression(descendant.ClrFullTypeName));
					ifType.TrueStatements.Add(new CodeMethodReturnStatement(CodeDomEntity.CreateEntityCreateExpression(codeDomProducer, descendant, true, true, false)));
				}

				// Fallback for any type that matched no descendant: an instance of the concrete
				// entity chosen for this abstract one.
				GalreTo.Model.Entity concreteEntity = CodeDomEntity.GetConcreteEntity(codeDomProducer, entity);
				createMethod.Statements.Add(new CodeMethodReturnStatement(CodeDomEntity.CreateEntityCreateExpression(codeDomProducer, concreteEntity, true, true, false)));
			}

			CodeMemberMethod[] result;
			// The addCloneMethods attribute defaults to true; when it is false the result is an
			// empty array, so even a factory built above is not returned.
			if (!XmlUtilities.GetAttribute(entity.Element, "addCloneMethods", "http://www.sytara.com/codefluent/producers.model/2005/1", true))
			{
				result = new CodeMemberMethod[0];
			}
			else
			{
				// Clone(bool deep) creates a fresh instance and fills it through CopyTo, so all
				// per-property logic lives only in CopyTo.
				CodeMemberMethod cloneMethod = new CodeMemberMethod();

				list.Add(cloneMethod);
				cloneMethod.Name = "Clone";
				cloneMethod.Attributes = (MemberAttributes.Public | MemberAttributes.Final);
				if (entity.IsProjectDerived)
				{
					cloneMethod.Attributes |= MemberAttributes.New;
				}

				cloneMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(bool), "deep"));
				cloneMethod.ReturnType = new CodeTypeReference(entity.ClrFullTypeName);

				// The local is declared through GetUniqueVariable and later referenced by its
				// returned Name, not by entity.ParameterName.
				CodeVariableDeclarationStatement uniqueVariable = CodeDomUtilities.GetUniqueVariable(cloneMethod, entity.ClrFullTypeName, entity.ParameterName, CodeDomEntity.CreateEntityCreateExpression(codeDomProducer, entity, false, true, false));
				cloneMethod.Statements.Add(uniqueVariable);

				// CopyTo is called on this with the new instance as target, passing the deep flag
				// through unchanged.
				cloneMethod.Statements.Add(new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), codeDomProducer.CopyToMethodName, new CodeExpression[]
																										  {
																											  new CodeVariableReferenceExpression(uniqueVariable.Name),
																											  new CodeArgumentReferenceExpression("deep")
																										  })));
				cloneMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(uniqueVariable.Name)));
				CodeMemberMethod defaultCloneMethod;
				// The parameterless overloads are emitted only on entities that are not
				// project-derived; derived entities reuse the ones on their base.
				if (!entity.IsProjectDerived)
				{
					defaultCloneMethod = new CodeMemberMethod();
					list.Add(defaultCloneMethod);
					defaultCloneMethod.Name = cloneMethod.Name;
					defaultCloneMethod.Attributes = (MemberAttributes.Public | MemberAttributes.Final);
					defaultCloneMethod.ReturnType = new CodeTypeReference(entity.ClrFullTypeName);

					// Clone() calls Clone(true), so the default clone is deep.
					CodeVariableDeclarationStatement uniqueVariable2 = CodeDomUtilities.GetUniqueVariable(defaultCloneMethod, defaultCloneMethod.ReturnType, "localClone", new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), defaultCloneMethod.Name, new CodeExpression[]
																																						 {
																																							 CodeDomUtilities.CreateCodePrimitiveExpression(true)
																																						 }));
					defaultCloneMethod.Statements.Add(uniqueVariable2);
					defaultCloneMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(uniqueVariable2.Name)));
					// Only the CloneableShallowAndDeep mode adds the explicit ICloneable.Clone,
					// which returns object and calls the parameterless Clone, so it is deep as
					// well.
					if (entity.CloneMode == EntityCloneMode.CloneableShallowAndDeep)
					{
						CodeMemberMethod cloneableCloneMethod = new CodeMemberMethod();
						list.Add(cloneableCloneMethod);
						cloneableCloneMethod.Name = defaultCloneMethod.Name;
						cloneableCloneMethod.ReturnType = new CodeTypeReference(typeof(object));
						cloneableCloneMethod.PrivateImplementationType = new CodeTypeReference(typeof(ICloneable));

						CodeVariableDeclarationStatement uniqueVariable3 = CodeDomUtilities.GetUniqueVariable(cloneableCloneMethod, cloneableCloneMethod.ReturnType, "localClone", new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), defaultCloneMethod.Name, new CodeExpression[0]));
						cloneableCloneMethod.Statements.Add(uniqueVariable3);
						cloneableCloneMethod.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(uniqueVariable3.Name)));
					}
				}

				CodeMemberMethod copyFromDict = null;
				// CopyFrom(IDictionary, bool) is created empty here; its property steps are added
				// later by AddCopyProperty.
				if (codeDomProducer.MustAddDictionaryMethods)
				{
					copyFromDict = new CodeMemberMethod();
					list.Add(copyFromDict);
					copyFromDict.Name = codeDomProducer.CopyFromMethodName;
					if (entity.IsProjectDerived)
					{
						// Derived entities override the base's CopyFrom instead of declaring a new
						// one.
						copyFromDict.Attributes = (MemberAttributes.Public | MemberAttributes.Overloaded | MemberAttributes.Override);
					}
					else
					{
						copyFromDict.Attributes = MemberAttributes.Public;
					}

					copyFromDict.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IDictionary), "dict"));
					copyFromDict.Parameters.Add(new CodeParameterDeclarationExpression(typeof(bool), "deep"));

					copyFromDict.Statements.Add(CodeDomUtilities.CreateThrowIfNull(new CodeArgumentReferenceExpression("dict"), "dict"));
				}

				// CopyTo(target, deep) receives every enabled property's copy step and is the
				// method Clone relies on.
				CodeMemberMethod copyTo = new CodeMemberMethod();
				list.Add(copyTo);
				copyTo.Name = codeDomProducer.CopyToMethodName;
				copyTo.Attributes = MemberAttributes.Public;

				copyTo.Parameters.Add(new CodeParameterDeclarationExpression(entity.ClrFullTypeName, entity.ParameterName));
				copyTo.Parameters.Add(new CodeParameterDeclarationExpression(typeof(bool), "deep"));

				// A struct parameter cannot be null, so the null guard is only emitted for class
				// entities.
				if (!CodeDomEntity.IsStruct(entity))
				{
					copyTo.Statements.Add(CodeDomUtilities.CreateThrowIfNull(new CodeArgumentReferenceExpression(entity.ParameterName), entity.ParameterName));
				}

				// RaiseCopy rules run first in CopyTo, before the base call and any property is
				// copied, receiving the target and the deep flag.
				if (codeDomProducer.MustAllowExternalCode)
				{
					foreach (Rule rule in entity.Rules.GetEntityEvents(EntityEventType.RaiseCopy))
					{
						if (codeDomProducer.IsEnabled(rule.Element))
						{
							CodeMethodInvokeExpression ruleInvoke = CodeDomEntity.GetInstanceRuleInvokeExpression((EntityEventRule)rule.Instance, entity, new CodeExpression[]
												  {
													  new CodeArgumentReferenceExpression(entity.ParameterName),
													  new CodeArgumentReferenceExpression("deep")
												  });
							// Each rule invocation is tagged with a not-cloneable mode and with
							// its source rule, the same way as every rule call below.
							UserData.SetCloneableMode(ruleInvoke, UserData.ClonableMode.NotCloneable);
							UserData.SetRule(ruleInvoke, rule);
							copyTo.Statements.Add(ruleInvoke);
						}
					}
				}

				// On derived entities the base CopyTo runs after the RaiseCopy rules but before
				// this entity's own properties are copied.
				if (entity.IsProjectDerived)
				{
					copyTo.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), copyTo.Name, new CodeExpression[]
																					{
																						new CodeVariableReferenceExpression(entity.ParameterName),
																						new CodeArgumentReferenceExpression("deep")
																					}));
				}

				// This overload shares the CopyTo name and differs only by taking an IDictionary;
				// it gets its own null guard and rule calls.
				CodeMemberMethod copyToDict = null;
				if (codeDomProducer.MustAddDictionaryMethods)
				{
					copyToDict = new CodeMemberMethod();
					list.Add(copyToDict);
					copyToDict.Name = codeDomProducer.CopyToMethodName;
					if (entity.IsProjectDerived)
					{
						copyToDict.Attributes = (MemberAttributes.Public | MemberAttributes.Overloaded | MemberAttributes.Override);
					}
					else
					{
						copyToDict.Attributes = MemberAttributes.Public;
					}

					copyToDict.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IDictionary), "dict"));
					copyToDict.Parameters.Add(new CodeParameterDeclarationExpression(typeof(bool), "deep"));

					copyToDict.Statements.Add(CodeDomUtilities.CreateThrowIfNull(new CodeArgumentReferenceExpression("dict"), "dict"));

					if (codeDomProducer.MustAllowExternalCode)
					{
						foreach (Rule rule in entity.Rules.GetEntityEvents(EntityEventType.RaiseCopy))
						{
							if (codeDomProducer.IsEnabled(rule.Element))
							{
								CodeMethodInvokeExpression ruleInvoke = CodeDomEntity.GetInstanceRuleInvokeExpression((EntityEventRule)rule.Instance, entity, new CodeExpression[]
												  {
													  new CodeArgumentReferenceExpression("dict"),
													  new CodeArgumentReferenceExpression("deep")
												  });
								UserData.SetCloneableMode(ruleInvoke, UserData.ClonableMode.NotCloneable);
								UserData.SetRule(ruleInvoke, rule);
								copyToDict.Statements.Add(ruleInvoke);
							}
						}
					}

					// copyFromDict is never null here because both dictionary methods depend on
					// the same producer flag; RaiseCopyDictionary rules go into CopyFrom, not
					// CopyToDict.
					if (copyFromDict != null && codeDomProducer.MustAllowExternalCode)
					{
						foreach (Rule rule in entity.Rules.GetEntityEvents(EntityEventType.RaiseCopyDictionary))
						{
							if (codeDomProducer.IsEnabled(rule.Element))
							{
								CodeMethodInvokeExpression ruleInvoke = CodeDomEntity.GetInstanceRuleInvokeExpression((EntityEventRule)rule.Instance, entity, new CodeExpression[]
												  {
													  new CodeArgumentReferenceExpression("dict"),
													  new CodeArgumentReferenceExpression("deep")
												  });
								UserData.SetCloneableMode(ruleInvoke, UserData.ClonableMode.NotCloneable);
								UserData.SetRule(ruleInvoke, rule);
								copyFromDict.Statements.Add(ruleInvoke);
							}
						}
					}

					// Both dictionary methods chain to the base class versions after their
					// "before" rule calls and ahead of property steps.
					if (entity.IsProjectDerived && copyFromDict != null)
					{
						copyToDict.Statements.Add(new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), copyToDict.Name, new CodeExpression[]
																												   {
																													   new CodeArgumentReferenceExpression("dict"),
																													   new CodeArgumentReferenceExpression("deep")
																												   })));
						copyFromDict.Statements.Add(new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), copyFromDict.Name, new CodeExpression[]
																												   {
																													   new CodeArgumentReferenceExpression("dict"),
																													   new CodeArgumentReferenceExpression("deep")
																												   })));
					}
				}

				// The properties are copied into a new list before sorting, so the entity's own
				// collection keeps its order while copy steps follow the comparer's order.
				List<Property> properties = new List<Property>(entity.Properties);
				properties.Sort(new CodeDomEntity.CopyProperyComparer());
				foreach (Property property in properties)
				{
					// A property gets no copy step if its clone mode is None or the enable
					// callback rejects it.
					if (property.CloneMode != PropertyCloneMode.None && enable(property))
					{
						// One call adds this property's step to CopyTo and to each dictionary
						// method that exists; the dictionary methods are null when the producer
						// flag is off.
						CodeDomEntity.AddCopyProperty(codeDomProducer, entity, codeType, copyTo, copyFromDict, copyToDict, new CodeThisReferenceExpression(), null, property, translateType, null, allowPrivateAccess);
					}
				}

				// OnCopied is raised only after every property step, passing the target instance.
				Helpers.AddRaiseAction(codeDomProducer, entity, copyTo.Statements, GalreToEntityAction.OnCopied, new CodeArgumentReferenceExpression(entity.ParameterName));
				// AfterCopy rules come last in CopyTo, so they see the fully copied target.
				if (codeDomProducer.MustAllowExternalCode)
				{
					foreach (Rule rule in entity.Rules.GetEntityEvents(EntityEventType.AfterCopy))
					{
						if (codeDomProducer.IsEnabled(rule.Element))
						{
							CodeMethodInvokeExpression ruleInvoke = CodeDomEntity.GetInstanceRuleInvokeExpression((EntityEventRule)rule.Instance, entity, new CodeExpression[]
											  {
												  new CodeArgumentReferenceExpression(entity.ParameterName),
												  new CodeArgumentReferenceExpression("deep")
											  });
							UserData.SetCloneableMode(ruleInvoke, UserData.ClonableMode.NotCloneable);
							UserData.SetRule(ruleInvoke, rule);
							copyTo.Statements.Add(ruleInvoke);
						}
					}
				}

				// CopyTo(dict) ends the same way as CopyTo, with OnCopied and the AfterCopy rules,
				// but passing the dictionary.
				if (copyToDict != null)
				{
					Helpers.AddRaiseAction(codeDomProducer, entity, copyToDict.Statements, GalreToEntityAction.OnCopied, new CodeArgumentReferenceExpression("dict"));
					if (codeDomProducer.MustAllowExternalCode)
					{
						foreach (Rule rule in entity.Rules.GetEntityEvents(EntityEventType.AfterCopy))
						{
							if (codeDomProducer.IsEnabled(rule.Element))
							{
								CodeMethodInvokeExpression ruleInvoke = CodeDomEntity.GetInstanceRuleInvokeExpression((EntityEventRule)rule.Instance, entity, new CodeExpression[]
												  {
													  new CodeArgumentReferenceExpression("dict"),
													  new CodeArgumentReferenceExpression("deep")
												  });
								UserData.SetCloneableMode(ruleInvoke, UserData.ClonableMode.NotCloneable);
								UserData.SetRule(ruleInvoke, rule);
								copyToDict.Statements.Add(ruleInvoke);
							}
						}
					}
				}

				// CopyFrom ends with OnCopiedFrom and the AfterCopyDictionary rules, not the ones
				// used by the CopyTo methods.
				if (copyFromDict != null)
				{
					Helpers.AddRaiseAction(codeDomProducer, entity, copyFromDict.Statements, GalreToEntityAction.OnCopiedFrom, new CodeArgumentReferenceExpression("dict"));
					if (codeDomProducer.MustAllowExternalCode)
					{
						foreach (Rule rule in entity.Rules.GetEntityEvents(EntityEventType.AfterCopyDictionary))
						{
							if (codeDomProducer.IsEnabled(rule.Element))
							{
								CodeMethodInvokeExpression ruleInvoke = CodeDomEntity.GetInstanceRuleInvokeExpression((EntityEventRule)rule.Instance, entity, new CodeExpression[]
												  {
													  new CodeArgumentReferenceExpression("dict"),
													  new CodeArgumentReferenceExpression("deep")
												  });
								UserData.SetCloneableMode(ruleInvoke, UserData.ClonableMode.NotCloneable);
								UserData.SetRule(ruleInvoke, rule);
								copyFromDict.Statements.Add(ruleInvoke);
							}
						}
					}
				}

				// Order of the array: factory if abstract, Clone(deep), Clone(), ICloneable.Clone,
				// CopyFrom(dict), CopyTo(target), CopyTo(dict), each one present only when its
				// condition held.
				result = list.ToArray();
			}
			return result;
		}
	}
}
