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
		public static CodeMemberMethod[] CreateCloneMethods(CodeDomProducer codeDomProducer, GalreTo.Model.Entity entity, CodeTypeDeclaration codeType, CodeDomEntity.EnableNodeCallback enable, CodeDomEntity.TranslateClrFullTypeNameCallback translateType, bool allowPrivateAccess)
		{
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

			List<CodeMemberMethod> list = new List<CodeMemberMethod>();

			// Lightweight entities with CloneMode None get no copy members at all, not even the
			// factory for abstract types.
			if (entity.IsLightWeight && entity.CloneMode == EntityCloneMode.None)
			{
				return list.ToArray();
			}

			// Abstract types cannot be instantiated directly, so they get an internal static
			// factory that picks a concrete type from a Type argument.
			if (entity.IsAbstract)
			{
				CodeMemberMethod codeMemberMethod = new CodeMemberMethod();

				list.Add(codeMemberMethod);
				codeMemberMethod.Name = codeDomProducer.CreateTypeMethodName;
				codeMemberMethod.Attributes = (MemberAttributes.Assembly | MemberAttributes.Static);
				// A project-derived entity's base class already declares a factory with this name,
				// so the new one must be marked "new" to hide it.
				if (entity.IsProjectDerived)
				{
					codeMemberMethod.Attributes |= MemberAttributes.New;
				}

				codeMemberMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(Type), "type"));
				codeMemberMethod.ReturnType = new CodeTypeReference(entity.ClrFullTypeName);

				// The match is by exact type identity, so a subtype of a descendant matches no
				// branch. Branches are emitted in AllDescendants order.
				foreach (GalreTo.Model.Entity current in entity.AllDescendants)
				{
					CodeConditionStatement codeConditionStatement = new CodeConditionStatement();
					codeMemberMethod.Statements.Add(codeConditionStatement);
					codeConditionStatement.Condition = new CodeBinaryOperatorExpression(new CodeArgumentReferenceExpression("type"), CodeBinaryOperatorType.IdentityEquality, new CodeTypeOfExpression(current.ClrFullTypeName));
					codeConditionStatement.TrueStatements.Add(new CodeMethodReturnStatement(CodeDomEntity.CreateEntityCreateExpression(codeDomProducer, current, true, true, false)));
				}

				// Any type not matched above falls back to the concrete entity chosen for this
				// abstract type.
				GalreTo.Model.Entity concreteEntity = CodeDomEntity.GetConcreteEntity(codeDomProducer, entity);
				codeMemberMethod.Statements.Add(new CodeMethodReturnStatement(CodeDomEntity.CreateEntityCreateExpression(codeDomProducer, concreteEntity, true, true, false)));
			}

			CodeMemberMethod[] result;
			// The attribute defaults to true when absent. Setting it to false yields an empty
			// result.
			if (!XmlUtilities.GetAttribute(entity.Element, "addCloneMethods", "http://www.sytara.com/codefluent/producers.model/2005/1", true))
			{
				result = new CodeMemberMethod[0];
			}
			else
			{
				CodeMemberMethod codeMemberMethod2 = new CodeMemberMethod();

				list.Add(codeMemberMethod2);
				codeMemberMethod2.Name = "Clone";
				codeMemberMethod2.Attributes = (MemberAttributes.Public | MemberAttributes.Final);
				if (entity.IsProjectDerived)
				{
					codeMemberMethod2.Attributes |= MemberAttributes.New;
				}

				codeMemberMethod2.Parameters.Add(new CodeParameterDeclarationExpression(typeof(bool), "deep"));
				codeMemberMethod2.ReturnType = new CodeTypeReference(entity.ClrFullTypeName);

				// Clone builds a fresh instance and then fills it through CopyTo, so all
				// per-property copy logic lives only in CopyTo.
				CodeVariableDeclarationStatement uniqueVariable = CodeDomUtilities.GetUniqueVariable(codeMemberMethod2, entity.ClrFullTypeName, entity.ParameterName, CodeDomEntity.CreateEntityCreateExpression(codeDomProducer, entity, false, true, false));
				codeMemberMethod2.Statements.Add(uniqueVariable);

				codeMemberMethod2.Statements.Add(new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), codeDomProducer.CopyToMethodName, new CodeExpression[]
																										  {
																											  new CodeVariableReferenceExpression(uniqueVariable.Name),
																											  new CodeArgumentReferenceExpression("deep")
																										  })));
				codeMemberMethod2.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(uniqueVariable.Name)));
				CodeMemberMethod codeMemberMethod3;
				// The parameterless Clone and the ICloneable implementation are emitted only on
				// non-derived entities; derived entities inherit them from the base class. The
				// parameterless overload calls Clone(true), so its default is a deep copy.
				if (!entity.IsProjectDerived)
				{
					codeMemberMethod3 = new CodeMemberMethod();
					list.Add(codeMemberMethod3);
					codeMemberMethod3.Name = codeMemberMethod2.Name;
					codeMemberMethod3.Attributes = (MemberAttributes.Public | MemberAttributes.Final);
					codeMemberMethod3.ReturnType = new CodeTypeReference(entity.ClrFullTypeName);

					CodeVariableDeclarationStatement uniqueVariable2 = CodeDomUtilities.GetUniqueVariable(codeMemberMethod3, codeMemberMethod3.ReturnType, "localClone", new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), codeMemberMethod3.Name, new CodeExpression[]
																																						 {
																																							 CodeDomUtilities.CreateCodePrimitiveExpression(true)
																																						 }));
					codeMemberMethod3.Statements.Add(uniqueVariable2);
					codeMemberMethod3.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(uniqueVariable2.Name)));
					// ICloneable.Clone is implemented explicitly and delegates to the
					// parameterless Clone, so it also returns a deep copy.
					if (entity.CloneMode == EntityCloneMode.CloneableShallowAndDeep)
					{
						CodeMemberMethod codeMemberMethod4 = new CodeMemberMethod();
						list.Add(codeMemberMethod4);
						codeMemberMethod4.Name = codeMemberMethod3.Name;
						codeMemberMethod4.ReturnType = new CodeTypeReference(typeof(object));
						codeMemberMethod4.PrivateImplementationType = new CodeTypeReference(typeof(ICloneable));

						CodeVariableDeclarationStatement uniqueVariable3 = CodeDomUtilities.GetUniqueVariable(codeMemberMethod4, codeMemberMethod4.ReturnType, "localClone", new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), codeMemberMethod3.Name, new CodeExpression[0]));
						codeMemberMethod4.Statements.Add(uniqueVariable3);
						codeMemberMethod4.Statements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(uniqueVariable3.Name)));
					}
				}

				// This stays null unless dictionary methods are enabled. Every later use of it
				// checks for null first.
				CodeMemberMethod codeMemberMethod5 = null;
				if (codeDomProducer.MustAddDictionaryMethods)
				{
					codeMemberMethod5 = new CodeMemberMethod();
					list.Add(codeMemberMethod5);
					codeMemberMethod5.Name = codeDomProducer.CopyFromMethodName;
					// When the entity is project-derived, the base class already declares this
					// dictionary overload, so it is emitted as an override.
					if (entity.IsProjectDerived)
					{
						codeMemberMethod5.Attributes = (MemberAttributes.Public | MemberAttributes.Overloaded | MemberAttributes.Override);
					}
					else
					{
						codeMemberMethod5.Attributes = MemberAttributes.Public;
					}

					codeMemberMethod5.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IDictionary), "dict"));
					codeMemberMethod5.Parameters.Add(new CodeParameterDeclarationExpression(typeof(bool), "deep"));

					codeMemberMethod5.Statements.Add(CodeDomUtilities.CreateThrowIfNull(new CodeArgumentReferenceExpression("dict"), "dict"));
				}

				CodeMemberMethod codeMemberMethod6 = new CodeMemberMethod();
				list.Add(codeMemberMethod6);
				codeMemberMethod6.Name = codeDomProducer.CopyToMethodName;
				codeMemberMethod6.Attributes = MemberAttributes.Public;

				codeMemberMethod6.Parameters.Add(new CodeParameterDeclarationExpression(entity.ClrFullTypeName, entity.ParameterName));
				codeMemberMethod6.Parameters.Add(new CodeParameterDeclarationExpression(typeof(bool), "deep"));

				// A struct parameter can never be null, so the null check is emitted only for
				// classes.
				if (!CodeDomEntity.IsStruct(entity))
				{
					codeMemberMethod6.Statements.Add(CodeDomUtilities.CreateThrowIfNull(new CodeArgumentReferenceExpression(entity.ParameterName), entity.ParameterName));
				}

				if (codeDomProducer.MustAllowExternalCode)
				{
					// RaiseCopy rules run first, before the base copy and before any property is
					// copied. Each call is tagged NotCloneable and linked to its rule for later
					// processing.
					foreach (Rule current2 in entity.Rules.GetEntityEvents(EntityEventType.RaiseCopy))
					{
						if (codeDomProducer.IsEnabled(current2.Element))
						{
							CodeMethodInvokeExpression codeMethodInvokeExpression = CodeDomEntity.GetInstanceRuleInvokeExpression((EntityEventRule)current2.Instance, entity, new CodeExpression[]
												  {
													  new CodeArgumentReferenceExpression(entity.ParameterName),
													  new CodeArgumentReferenceExpression("deep")
												  });
							UserData.SetCloneableMode(codeMethodInvokeExpression, UserData.ClonableMode.NotCloneable);
							UserData.SetRule(codeMethodInvokeExpression, current2);
							codeMemberMethod6.Statements.Add(codeMethodInvokeExpression);
						}
					}
				}

				// The base CopyTo runs before this entity's own properties are copied, so base
				// state is copied first.
				if (entity.IsProjectDerived)
				{
					codeMemberMethod6.Statements.Add(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), codeMemberMethod6.Name, new CodeExpression[]
																					{
																						new CodeVariableReferenceExpression(entity.ParameterName),
																						new CodeArgumentReferenceExpression("deep")
																					}));
				}

				// The dictionary CopyTo mirrors the typed CopyTo: a null check first, then
				// RaiseCopy rules, then the base call, then properties, then OnCopied and
				// AfterCopy.
				CodeMemberMethod codeMemberMethod7 = null;
				if (codeDomProducer.MustAddDictionaryMethods)
				{
					codeMemberMethod7 = new CodeMemberMethod();
					list.Add(codeMemberMethod7);
					codeMemberMethod7.Name = codeDomProducer.CopyToMethodName;
					if (entity.IsProjectDerived)
					{
						codeMemberMethod7.Attributes = (MemberAttributes.Public | MemberAttributes.Overloaded | MemberAttributes.Override);
					}
					else
					{
						codeMemberMethod7.Attributes = MemberAttributes.Public;
					}

					codeMemberMethod7.Parameters.Add(new CodeParameterDeclarationExpression(typeof(IDictionary), "dict"));
					codeMemberMethod7.Parameters.Add(new CodeParameterDeclarationExpression(typeof(bool), "deep"));

					codeMemberMethod7.Statements.Add(CodeDomUtilities.CreateThrowIfNull(new CodeArgumentReferenceExpression("dict"), "dict"));

					if (codeDomProducer.MustAllowExternalCode)
					{
						foreach (Rule current3 in entity.Rules.GetEntityEvents(EntityEventType.RaiseCopy))
						{
							if (codeDomProducer.IsEnabled(current3.Element))
							{
								CodeMethodInvokeExpression codeMethodInvokeExpression2 = CodeDomEntity.GetInstanceRuleInvokeExpression((EntityEventRule)current3.Instance, entity, new CodeExpression[]
												  {
													  new CodeArgumentReferenceExpression("dict"),
													  new CodeArgumentReferenceExpression("deep")
												  });
								UserData.SetCloneableMode(codeMethodInvokeExpression2, UserData.ClonableMode.NotCloneable);
								UserData.SetRule(codeMethodInvokeExpression2, current3);
								codeMemberMethod7.Statements.Add(codeMethodInvokeExpression2);
							}
						}
					}

					// CopyFrom gets RaiseCopyDictionary rules rather than RaiseCopy rules, because
					// its argument is only a dictionary.
					if (codeMemberMethod5 != null && codeDomProducer.MustAllowExternalCode)
					{
						foreach (Rule current4 in entity.Rules.GetEntityEvents(EntityEventType.RaiseCopyDictionary))
						{
							if (codeDomProducer.IsEnabled(current4.Element))
							{
								CodeMethodInvokeExpression codeMethodInvokeExpression3 = CodeDomEntity.GetInstanceRuleInvokeExpression((EntityEventRule)current4.Instance, entity, new CodeExpression[]
												  {
													  new CodeArgumentReferenceExpression("dict"),
													  new CodeArgumentReferenceExpression("deep")
												  });
								UserData.SetCloneableMode(codeMethodInvokeExpression3, UserData.ClonableMode.NotCloneable);
								UserData.SetRule(codeMethodInvokeExpression3, current4);
								codeMemberMethod5.Statements.Add(codeMethodInvokeExpression3);
							}
						}
					}

					// Both dictionary methods are created under the same flag, so CopyFrom is
					// never null here. Both methods then chain to their base overloads before any
					// property is copied.
					if (entity.IsProjectDerived && codeMemberMethod5 != null)
					{
						codeMemberMethod7.Statements.Add(new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), codeMemberMethod7.Name, new CodeExpression[]
																												   {
																													   new CodeArgumentReferenceExpression("dict"),
																													   new CodeArgumentReferenceExpression("deep")
																												   })));
						codeMemberMethod5.Statements.Add(new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), codeMemberMethod5.Name, new CodeExpression[]
																												   {
																													   new CodeArgumentReferenceExpression("dict"),
																													   new CodeArgumentReferenceExpression("deep")
																												   })));
					}
				}

				// The sort works on a copy, so the entity's own property order is left unchanged.
				// The comparer decides the order in which property copies are emitted into all
				// three methods.
				List<Property> list2 = new List<Property>(entity.Properties);
				list2.Sort(new CodeDomEntity.CopyProperyComparer());
				foreach (Property current5 in list2)
				{
					// Properties with CloneMode None, and properties the enable callback rejects,
					// are left out of every copy method.
					if (current5.CloneMode != PropertyCloneMode.None && enable(current5))
					{
						// A single call emits the copy code for one property into CopyTo and, when
						// they exist, into both dictionary methods.
						CodeDomEntity.AddCopyProperty(codeDomProducer, entity, codeType, codeMemberMethod6, codeMemberMethod5, codeMemberMethod7, new CodeThisReferenceExpression(), null, current5, translateType, null, allowPrivateAccess);
					}
				}

				// OnCopied is raised only after every property has been copied, and AfterCopy
				// rules run after that, so handlers see a fully copied target.
				Helpers.AddRaiseAction(codeDomProducer, entity, codeMemberMethod6.Statements, GalreToEntityAction.OnCopied, new CodeArgumentReferenceExpression(entity.ParameterName));
				if (codeDomProducer.MustAllowExternalCode)
				{
					foreach (Rule current6 in entity.Rules.GetEntityEvents(EntityEventType.AfterCopy))
					{
						if (codeDomProducer.IsEnabled(current6.Element))
						{
							CodeMethodInvokeExpression codeMethodInvokeExpression4 = CodeDomEntity.GetInstanceRuleInvokeExpression((EntityEventRule)current6.Instance, entity, new CodeExpression[]
											  {
												  new CodeArgumentReferenceExpression(entity.ParameterName),
												  new CodeArgumentReferenceExpression("deep")
											  });
							UserData.SetCloneableMode(codeMethodInvokeExpression4, UserData.ClonableMode.NotCloneable);
							UserData.SetRule(codeMethodInvokeExpression4, current6);
							codeMemberMethod6.Statements.Add(codeMethodInvokeExpression4);
						}
					}
				}

				if (codeMemberMethod7 != null)
				{
					// The dictionary CopyTo raises OnCopied with the dictionary as its argument,
					// mirroring the typed CopyTo.
					Helpers.AddRaiseAction(codeDomProducer, entity, codeMemberMethod7.Statements, GalreToEntityAction.OnCopied, new CodeArgumentReferenceExpression("dict"));
					if (codeDomProducer.MustAllowExternalCode)
					{
						foreach (Rule current7 in entity.Rules.GetEntityEvents(EntityEventType.AfterCopy))
						{
							if (codeDomProducer.IsEnabled(current7.Element))
							{
								CodeMethodInvokeExpression codeMethodInvokeExpression5 = CodeDomEntity.GetInstanceRuleInvokeExpression((EntityEventRule)current7.Instance, entity, new CodeExpression[]
												  {
													  new CodeArgumentReferenceExpression("dict"),
													  new CodeArgumentReferenceExpression("deep")
												  });
								UserData.SetCloneableMode(codeMethodInvokeExpression5, UserData.ClonableMode.NotCloneable);
								UserData.SetRule(codeMethodInvokeExpression5, current7);
								codeMemberMethod7.Statements.Add(codeMethodInvokeExpression5);
							}
						}
					}
				}

				if (codeMemberMethod5 != null)
				{
					// CopyFrom raises OnCopiedFrom instead of OnCopied and runs
					// AfterCopyDictionary rules, so handlers can tell loading from a dictionary
					// apart from copying out.
					Helpers.AddRaiseAction(codeDomProducer, entity, codeMemberMethod5.Statements, GalreToEntityAction.OnCopiedFrom, new CodeArgumentReferenceExpression("dict"));
					if (codeDomProducer.MustAllowExternalCode)
					{
						foreach (Rule current8 in entity.Rules.GetEntityEvents(EntityEventType.AfterCopyDictionary))
						{
							if (codeDomProducer.IsEnabled(current8.Element))
							{
								CodeMethodInvokeExpression codeMethodInvokeExpression6 = CodeDomEntity.GetInstanceRuleInvokeExpression((EntityEventRule)current8.Instance, entity, new CodeExpression[]
												  {
													  new CodeArgumentReferenceExpression("dict"),
													  new CodeArgumentReferenceExpression("deep")
												  });
								UserData.SetCloneableMode(codeMethodInvokeExpression6, UserData.ClonableMode.NotCloneable);
								UserData.SetRule(codeMethodInvokeExpression6, current8);
								codeMemberMethod5.Statements.Add(codeMethodInvokeExpression6);
							}
						}
					}
				}

				// The methods are returned in creation order: the factory if present, the Clone
				// overloads, then the copy methods.
				result = list.ToArray();
			}
			return result;
		}
	}
}
