/*
 * Builds CodeDOM members for a generated entity class: a bool property that tests the key members
 * against their defaults, the string EntityKey property that formats and parses keys, IEquatable
 * Equals with GetHashCode and Equals(object) overrides, and expressions that instantiate an
 * entity. The static builders take the producer and a model entity and return arrays or
 * expressions, while the private instance wrappers add those results to _codeType and record
 * chosen members in UserData. Most builders call Helpers.CreateKeyProperties, which fills parallel
 * arrays of key member expressions, types and default values that are read at the same index.
 * Light-weight entities get no key property and no object overrides.
 */
using System;
using System.CodeDom;
using GalreTo.Model.Common;
using GalreTo.Model;
using GalreTo.Model.Code;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using System.Collections.Generic;
using System.Drawing.Design;
using GalreTo.Model.Persistence;
using System.ComponentModel.Design;
using GalreTo.Model.Rules;
using System.Linq;

namespace GalreTo.Producers.CodeDom
{
	public sealed partial class CodeDomEntity
	{
		/// <summary>
		/// Returns two properties: a public read-only bool whose name comes from the producer
		/// setting, and an explicit IGalreToEntity.IsDefaultEntityKey that forwards to it.
		/// Project-derived and light-weight entities get an empty array rather than null.
		/// </summary>
		public static CodeMemberProperty[] CreateIsKeyDefaultProperties(CodeDomProducer codeDomProducer, Model.Entity entity)
		{
			if (codeDomProducer == null)
			{
				throw new ArgumentNullException("codeDomProducer");
			}
			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}

			if (entity.IsProjectDerived)
			{
				return new CodeMemberProperty[0];
			}

			if (entity.IsLightWeight)
			{
				return new CodeMemberProperty[0];
			}

			List<CodeMemberProperty> properties = new List<CodeMemberProperty>();

			CodeMemberProperty property = new CodeMemberProperty();
			properties.Add(property);

			property.Type = new CodeTypeReference(typeof(bool));
			property.Name = codeDomProducer.IsDefaultEntityKeyPropertyName;
			property.Attributes = MemberAttributes.Public;
			property.HasGet = true;
			property.HasSet = false;

			CodeConditionStatement cond = new CodeConditionStatement();

			CodeExpression[] keyProperties;
			CodeExpression[] secondaryKeyProperties;
			CodeExpression[] secondaryKeyPropertyTypes;
			CodeExpression[] secondaryKeyPropertyDefaultValues;

			// Only keyProperties and secondaryKeyPropertyDefaultValues are used here, and they are
			// read at the same index i, so both arrays must list the key members in the same
			// order.
			Helpers.CreateKeyProperties(codeDomProducer, out keyProperties, out secondaryKeyProperties, out secondaryKeyPropertyTypes, out secondaryKeyPropertyDefaultValues, entity, new CodeThisReferenceExpression(), null);
			for (int i = 0; i < keyProperties.Length; i++)
			{
				// Each term is the generated test key.Equals(default) == true, so the getter
				// returns true only when every key member equals its default value.
				CodeBinaryOperatorExpression binary = new CodeBinaryOperatorExpression(
					new CodeMethodInvokeExpression(keyProperties[i], "Equals", secondaryKeyPropertyDefaultValues[i]),
					CodeBinaryOperatorType.ValueEquality,
					new CodePrimitiveExpression(true));

				if (cond.Condition == null)
				{
					cond.Condition = binary;
				}
				else
				{
					// The new term goes on the left, so for keys A, B and C the condition grows as
					// A, then (B && A), then (C && (B && A)).
					cond.Condition = new CodeBinaryOperatorExpression(binary, CodeBinaryOperatorType.BooleanAnd, cond.Condition);
				}
			}

			// The condition object is added before its branches are filled, and because CodeDOM
			// statements are held by reference, the returns added next still end up in the getter.
			property.GetStatements.Add(cond);
			cond.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(true)));
			cond.FalseStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(false)));

			// Explicit IGalreToEntity.IsDefaultEntityKey that returns the public property, so the
			// public name can vary by producer setting while the interface member keeps a fixed
			// name.
			CodeMemberProperty privateGalreToProperty = new CodeMemberProperty();
			properties.Add(privateGalreToProperty);

			privateGalreToProperty.Type = property.Type;
			privateGalreToProperty.Name = "IsDefaultEntityKey";
			// Setting PrivateImplementationType emits an explicit interface implementation, so
			// this member is reachable only through an IGalreToEntity reference.
			privateGalreToProperty.PrivateImplementationType = new CodeTypeReference(typeof(IGalreToEntity));

			privateGalreToProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), property.Name)));

			return properties.ToArray();
		}

		/// <summary>
		/// Adds the EntityKey members to the generated class and records the first one in UserData
		/// as the class's key property.
		/// </summary>
		private void CreateKeyProperty()
		{
			CodeMemberProperty[] keys = CreateKeyProperties(this._codeDomProducer, this._entity);
			this._codeType.Members.AddRange(keys);

			if (keys.Length > 0 || !this._entity.IsLightWeight)
			{
				UserData.SetKeyProperty(this._codeType, keys[0]);
			}
		}

		/// <summary>
		/// Builds the string EntityKey property that implements IGalreToEntity; returns an empty
		/// array for light-weight entities, otherwise exactly one property.
		/// </summary>
		public static CodeMemberProperty[] CreateKeyProperties(CodeDomProducer codeDomProducer, Model.Entity entity)
		{
			if (codeDomProducer == null)
			{
				throw new ArgumentNullException("codeDomProducer");
			}
			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}

			List<CodeMemberProperty> properties = new List<CodeMemberProperty>();
			if (entity.IsLightWeight)
			{
				return properties.ToArray();
			}

			// For entities that are not light-weight, exactly one property is built here, so the
			// returned array has one element.
			CodeMemberProperty property = new CodeMemberProperty();
			properties.Add(property);

			property.Type = new CodeTypeReference(typeof(string));
			property.Name = "EntityKey";
			property.Attributes = MemberAttributes.Public;
			property.HasGet = true;
			property.HasSet = true;
			// Listing IGalreToEntity in ImplementationTypes makes this public member satisfy the
			// interface's EntityKey.
			property.ImplementationTypes.Add(typeof(IGalreToEntity));

			// Serialization
			if (!entity.MustSerializeEntityKey)
			{
				// When the entity does not require its key to be serialized, the XmlIgnore
				// attribute keeps XmlSerializer from writing or reading EntityKey.
				CodeDomUtilities.AddXmlIgnoreAttribute(property);
			}

			// Get
			bool projectForeignKey = false;
			// The loop stops at the first key member with a ProjectEntity, since one such member
			// is enough to need the composite handling.
			foreach (Model.Property ps in entity.KeyProperties)
			{
				if (ps.ProjectEntity != null)
				{
					projectForeignKey = true;
					break;
				}
			}
			// Composite keys and keys that refer to a project entity use the persistence helpers.
			// For keys (Id, Code), the getter passes new object[] { this.Id, this.Code } to
			// BuildEntityKey, and the setter gets an object[] back from ParseEntityKey and assigns
			// slot 0 to Id and slot 1 to Code.
			if (entity.KeyProperties.Count > 1 || projectForeignKey)
			{
				CodeExpression[] keyProperties;
				CodeExpression[] secondaryKeyProperties;
				CodeExpression[] secondaryKeyPropertyTypes;
				CodeExpression[] secondaryKeyPropertyDefaultValues;

				Helpers.CreateKeyProperties(codeDomProducer, out keyProperties, out secondaryKeyProperties, out secondaryKeyPropertyTypes, out secondaryKeyPropertyDefaultValues, entity, new CodeThisReferenceExpression(), null);

				// The object array holds the key member values in key order, and its position in
				// that order is what the setter later uses to put each value back.
				property.GetStatements.Add(CodeDomUtilities.GetUniqueVariable(property, typeof(object[]), "keys", new CodeArrayCreateExpression(typeof(object), keyProperties)));
				CodeVariableDeclarationStatement v = CodeDomUtilities.GetUniqueVariable(property, property.Type, "v", new CodeMethodInvokeExpression(Helpers.GetPersistenceReferenceExpression(), "BuildEntityKey", new CodeArgumentReferenceExpression("keys")));
				property.GetStatements.Add(v);
				property.GetStatements.Add(new CodeMethodReturnStatement(new CodeVariableReferenceExpression(v.Name)));

				// Set
				CodeVariableDeclarationStatement types = CodeDomUtilities.GetUniqueVariable(property, typeof(Type[]), "types", new CodeArrayCreateExpression(typeof(Type), secondaryKeyPropertyTypes));
				property.SetStatements.Add(types);
				CodeVariableDeclarationStatement defaultValues = CodeDomUtilities.GetUniqueVariable(property, typeof(object[]), "defaultValues", new CodeArrayCreateExpression(typeof(object), secondaryKeyPropertyDefaultValues));
				property.SetStatements.Add(defaultValues);
				// ParseEntityKey receives the incoming value together with the types and default
				// values arrays, which are also in key order, and returns one object per key
				// member.
				CodeVariableDeclarationStatement s = CodeDomUtilities.GetUniqueVariable(property, typeof(object[]), "v", new CodeMethodInvokeExpression(Helpers.GetPersistenceReferenceExpression(), "ParseEntityKey", new CodePropertySetValueReferenceExpression(), new CodeArgumentReferenceExpression(types.Name), new CodeArgumentReferenceExpression(defaultValues.Name)));
				property.SetStatements.Add(s);
				for (int i = 0; i < keyProperties.Length; i++)
				{
					// Each slot is cast to the type taken from the matching CodeTypeOfExpression
					// before assignment, so every entry in secondaryKeyPropertyTypes must be a
					// typeof expression or the cast here throws while generating.
					property.SetStatements.Add(new CodeAssignStatement(keyProperties[i], new CodeCastExpression(((CodeTypeOfExpression)secondaryKeyPropertyTypes[i]).Type, new CodeIndexerExpression(new CodeArgumentReferenceExpression(s.Name), CodeDomUtilities.CreateCodePrimitiveExpression(i)))));
				}
			}
			else
			{
				// A single string key needs no conversion, so the getter and setter pass straight
				// through to the key property.
				if (entity.KeyProperties[0].ClrFullTypeName == typeof(string).FullName)
				{
					property.GetStatements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), entity.KeyProperties[0].Name)));
					property.SetStatements.Add(new CodeAssignStatement(
						new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), entity.KeyProperties[0].Name),
						new CodePropertySetValueReferenceExpression()
					));
				}
				else
				{
					if (entity.KeyProperties[0].CanBeNullKey)
					{
						CodeConditionStatement cond = new CodeConditionStatement();
						cond.Condition = new CodeBinaryOperatorExpression(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), entity.KeyProperties[0].PrivateMemberName), CodeBinaryOperatorType.IdentityEquality, CodeDomUtilities.CreateCodePrimitiveExpression(null));
						cond.TrueStatements.Add(new CodeMethodReturnStatement(CodeDomUtilities.CreateCodePrimitiveExpression(null)));
					}

					// For other single key types the getter returns the key's ToString(), and the
					// setter converts the string back with the expression built by
					// Helpers.CreateChangeType, which gets TranslateClrFullTypeName to resolve
					// type names.
					property.GetStatements.Add(new CodeMethodReturnStatement(
                        new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), entity.KeyProperties[0].Name), "ToString")
                    ));
					property.SetStatements.Add(new CodeAssignStatement(
						new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), entity.KeyProperties[0].Name),
						Helpers.CreateChangeType(codeDomProducer, entity.KeyProperties[0], new CodePropertySetValueReferenceExpression(), new TranslateClrFullTypeNameCallback(TranslateClrFullTypeName))
					));
				}
			}

			// Raises CreatePropertyDefinition with the finished property as PropertyGet, so event
			// handlers see it before the array is returned.
			PropertyDefinition propertyDefinition = new PropertyDefinition();
			propertyDefinition.PropertyGet = property;
			codeDomProducer.RaiseCodeDomProduction(codeDomProducer, new CodeDomProductionEventArgs(CodeDomProductionEventType.CreatePropertyDefinition, propertyDefinition, false));

			return properties.ToArray();
		}

		/// <summary>
		/// Relies on the order CreateObjectOverrides returns: index 0 is Equals(T), index 1 is
		/// GetHashCode, and index 2, when present, is Equals(object). An empty array adds and
		/// records nothing.
		/// </summary>
		private void CreateObjectOverrides()
		{
			CodeMemberMethod[] methods = CreateObjectOverrides(this._codeDomProducer, this._entity);

			// GetHashCode
			if (methods.Length > 1)
			{
				UserData.SetGetHashCode(this._codeType, methods[1]);

				// Equals
				if (methods.Length > 2)
				{
					UserData.SetEquals(this._codeType, methods[2]);
				}
			}

			this._codeType.Members.AddRange(methods);
		}

		/// <summary>
		/// Decides whether a key member takes part in the default-value test and in the member
		/// comparison of the generated Equals. A null input yields true.
		/// </summary>
		internal static bool MustCheckDefaultValue(ITypedObject typedObject)
		{
			if (typedObject == null)
			{
				return true;
			}

			bool baseMustCheckDefaultValue = true;
			// Enumerations, or members whose typed default value is an enum, default to false, but
			// an explicit checkDefaultValue attribute still overrides this at the final read.
			if (typedObject.IsEnumeration)
			{
				baseMustCheckDefaultValue = false;
			}
			if (typedObject.TypedDefaultValue != null && typedObject.TypedDefaultValue.GetType().IsEnum)
			{
				baseMustCheckDefaultValue = false;
			}
			MethodParameter parameter = typedObject as MethodParameter;
			if (parameter != null)
			{
				// A parameter without its own checkDefaultValue attribute takes the answer from
				// its linked project property, found by recursion. If the attribute is set on the
				// parameter, it wins.
				if (parameter.Element.Attributes["checkDefaultValue", Constants.ModelProducerNamespaceUri] == null)
				{
					if (parameter.ProjectProperty != null)
					{
						return MustCheckDefaultValue(parameter.ProjectProperty);
					}
				}
			}

			ViewProperty viewProperty = typedObject as ViewProperty;
			if (viewProperty != null)
			{
				// View properties follow the same rule as parameters: no local attribute means the
				// linked project property decides.
				if (viewProperty.Element.Attributes["checkDefaultValue", Constants.ModelProducerNamespaceUri] == null)
				{
					if (viewProperty.ProjectProperty != null)
					{
						return MustCheckDefaultValue(viewProperty.ProjectProperty);
					}
				}
			}

			// Reads checkDefaultValue from the element's model namespace and falls back to the
			// value computed above when the attribute is absent.
			return XmlUtilities.GetAttribute(typedObject.Element, "checkDefaultValue", Constants.ModelProducerNamespaceUri, baseMustCheckDefaultValue);
		}

		/// <summary>
		/// Returns an empty array for light-weight entities and for entities whose IdentityModes
		/// lacks the Equatable flag. Otherwise it returns Equals(T), GetHashCode and, under the
		/// condition further down, Equals(object), in that order.
		/// </summary>
		public static CodeMemberMethod[] CreateObjectOverrides(CodeDomProducer codeDomProducer, Model.Entity entity)
		{
			if (codeDomProducer == null)
			{
				throw new ArgumentNullException("codeDomProducer");
			}
			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}

			List<CodeMemberMethod> methods = new List<CodeMemberMethod>();
            if (entity.IsLightWeight || (entity.IdentityModes & IdentityModes.Equatable) == 0)
            {
				return methods.ToArray();
            }            

            // Equals
			CodeMemberMethod equalsMethod = new CodeMemberMethod();
			methods.Add(equalsMethod);

			equalsMethod.Name = "Equals";
			equalsMethod.Attributes = MemberAttributes.Public;
			equalsMethod.ReturnType = new CodeTypeReference(typeof(bool));
			// The typed Equals takes the entity type and implements IEquatable<T>. Its attributes
			// are only Public, so it is an overload and not an override.
			equalsMethod.Parameters.Add(new CodeParameterDeclarationExpression(entity.ClrFullTypeName, entity.ParameterName));
			equalsMethod.ImplementationTypes.Add(CodeDomUtilities.GetGenericType(typeof(IEquatable<>), new string[] { entity.ClrFullTypeName }));

			// null check
			CodeConditionStatement cond = new CodeConditionStatement();
			// A null argument returns false before any key member is touched.
			equalsMethod.Statements.Add(cond);
			cond.Condition = new CodeBinaryOperatorExpression(
				new CodeArgumentReferenceExpression(entity.ParameterName),
				CodeBinaryOperatorType.IdentityEquality,
				new CodePrimitiveExpression(null));

			cond.TrueStatements.Add(new CodeMethodReturnStatement(new CodePrimitiveExpression(false)));

			CodeExpression[] keyProperties;
			CodeExpression[] secondaryKeyProperties;
			CodeExpression[] secondaryKeyPropertyTypes;
			CodeExpression[] secondaryKeyPropertyDefaultValues;

			// This
			Helpers.CreateKeyProperties(codeDomProducer, out keyProperties, out secondaryKeyProperties, out secondaryKeyPropertyTypes, out secondaryKeyPropertyDefaultValues, entity, new CodeThisReferenceExpression(), null);
			CodeExpression[] thisKeyProperties = keyProperties;

			// Other
			CodeExpression[] thatKeyProperties;
			// The second call builds the same key member expressions against the parameter, so
			// thisKeyProperties[i] and thatKeyProperties[i] refer to the same member on the two
			// objects. The secondary arrays from this call replace those from the first and are
			// the ones read below.
			Helpers.CreateKeyProperties(codeDomProducer, out thatKeyProperties, out secondaryKeyProperties, out secondaryKeyPropertyTypes, out secondaryKeyPropertyDefaultValues, entity, new CodeVariableReferenceExpression(entity.ParameterName), null);

			CodeExpression anythingNotDefault = null;
			CodeExpression properties = null;
			for (int i = 0; i < thisKeyProperties.Length; i++)
			{
				// A missing expression on either side stops generation with an internal exception
				// that names the entity.
				if (thisKeyProperties[i] == null || thatKeyProperties[i] == null)
				{
					throw new CodeFluentInternalException("Properties were not found for entity '" + entity.ClrFullTypeName + "'.");
				}
				// The model property is recovered from UserData on the parameter-side expression
				// under "keyProperty", and MustCheckDefaultValue then decides whether it is
				// included.
				Model.Property keyProperty = (Model.Property)thatKeyProperties[i].UserData["keyProperty"];
				// A single key member is always included. With several key members, a member is
				// included only when MustCheckDefaultValue allows it, so for keys (Id int, Kind
				// enum) with no attribute only Id is checked and compared.
				if (thisKeyProperties.Length == 1 || MustCheckDefaultValue(keyProperty))
				{
					if (anythingNotDefault == null)
					{
						// The type argument comes from the key slot at the same index as the
						// member.
						anythingNotDefault = Helpers.CreateEqualsValueExpression(codeDomProducer, thisKeyProperties[i], secondaryKeyPropertyDefaultValues[i], ((CodeTypeOfExpression)secondaryKeyPropertyTypes[i]).Type.BaseType);
					}
					else
					{
						// The per-member default-value tests from
						// Helpers.CreateEqualsValueExpression are joined with OR in key order,
						// using the type name from the same slot.
						anythingNotDefault = new CodeBinaryOperatorExpression(anythingNotDefault, CodeBinaryOperatorType.BooleanOr, Helpers.CreateEqualsValueExpression(codeDomProducer, thisKeyProperties[i], secondaryKeyPropertyDefaultValues[i], ((CodeTypeOfExpression)secondaryKeyPropertyTypes[i]).Type.BaseType));
					}
					if (properties == null)
					{
						properties = new CodeMethodInvokeExpression(thisKeyProperties[i], "Equals", thatKeyProperties[i]);
					}
					else
					{
						// The comparisons are joined with AND in key order, giving
						// this.A.Equals(o.A) && this.B.Equals(o.B) for keys A and B.
						properties = new CodeBinaryOperatorExpression(properties, CodeBinaryOperatorType.BooleanAnd, new CodeMethodInvokeExpression(thisKeyProperties[i], "Equals", thatKeyProperties[i]));
					}
				}
			}

			// When the OR condition holds, the generated method returns base.Equals(other).
			// Otherwise it returns whether every included member compared equal.
			if (anythingNotDefault != null)
			{
				CodeConditionStatement cond2 = new CodeConditionStatement(anythingNotDefault);
				cond2.TrueStatements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), "Equals", new CodeArgumentReferenceExpression(entity.ParameterName))));
				equalsMethod.Statements.Add(cond2);
				equalsMethod.Statements.Add(new CodeMethodReturnStatement(new CodeBinaryOperatorExpression(
					properties,
					CodeBinaryOperatorType.ValueEquality,
					CodeDomUtilities.CreateCodePrimitiveExpression(true))));
			}
			else
			{
				// When no key member is included, the typed Equals always delegates to
				// base.Equals.
				equalsMethod.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), "Equals", new CodeArgumentReferenceExpression(entity.ParameterName))));
			}

			// GetHashCode
			CodeMemberMethod getHashCodeMethod = new CodeMemberMethod();
			methods.Add(getHashCodeMethod);

			getHashCodeMethod.Name = "GetHashCode";
			// Override, Overloaded and Public make this replace object.GetHashCode in the
			// generated class.
			getHashCodeMethod.Attributes = MemberAttributes.Override | MemberAttributes.Overloaded | MemberAttributes.Public;
			getHashCodeMethod.ReturnType = new CodeTypeReference(typeof(int));

			if (entity.IsProjectDerived)
			{
				// Project-derived entities return base.GetHashCode().
				getHashCodeMethod.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), getHashCodeMethod.Name)));
			}
			else
			{
				if (entity.KeyProperties.Count == 1 && !entity.KeyProperties[0].IsEntity)
				{
					if (entity.KeyProperties[0].ClrFullTypeName == typeof(int).FullName)
					{
						// A single int key returns its backing field directly, so a key value of 7
						// gives hash 7.
						getHashCodeMethod.Statements.Add(
							new CodeMethodReturnStatement(
								new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), entity.KeyProperties[0].PrivateMemberName)
							)
						);
					}
					else if (entity.KeyProperties[0].CanBeNullKey)
					{
						// A nullable single key falls back to base.GetHashCode() while the key
						// property is null, and otherwise returns the key's own hash code.
						CodeConditionStatement cond2 = new CodeConditionStatement();
						getHashCodeMethod.Statements.Add(cond2);
						cond2.Condition = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), entity.KeyProperties[0].Name), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
						cond2.TrueStatements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), getHashCodeMethod.Name)));

						getHashCodeMethod.Statements.Add(new CodeMethodReturnStatement(
							new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), entity.KeyProperties[0].Name), getHashCodeMethod.Name)
						));
					}
					else
					{
						getHashCodeMethod.Statements.Add(new CodeMethodReturnStatement(
							new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), entity.KeyProperties[0].Name), getHashCodeMethod.Name)
						));
					}
				}
				else
				{
					// Composite keys and entity-typed keys hash the EntityKey string, or return
					// base.GetHashCode() when it is null. This depends on EntityKey being
					// generated, which holds because light-weight entities returned earlier.
					CodeConditionStatement cond2 = new CodeConditionStatement();
					getHashCodeMethod.Statements.Add(cond2);
					cond2.Condition = new CodeBinaryOperatorExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EntityKey"), CodeBinaryOperatorType.IdentityEquality, new CodePrimitiveExpression(null));
					cond2.TrueStatements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeBaseReferenceExpression(), getHashCodeMethod.Name)));
					getHashCodeMethod.Statements.Add(new CodeMethodReturnStatement(
						new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "EntityKey"), getHashCodeMethod.Name)
					));
				}
			}

			// Equals
			if (!entity.IsProjectDerived || entity.Project.DefaultBaseEqualsOverride)
			{
				CodeMemberMethod equalsObjectMethod = new CodeMemberMethod();
				methods.Add(equalsObjectMethod);

				equalsObjectMethod.Name = "Equals";
				equalsObjectMethod.Attributes = MemberAttributes.Override | MemberAttributes.Overloaded | MemberAttributes.Public;
				equalsObjectMethod.ReturnType = new CodeTypeReference(typeof(bool));
				equalsObjectMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(object), "obj"));

				equalsObjectMethod.Statements.Add(new CodeVariableDeclarationStatement(entity.ClrFullTypeName, entity.ParameterName, CodeDomUtilities.CreateCodePrimitiveExpression(null)));
				// A typed local is declared as null, Helpers.CreateVariableAsStatement fills it
				// from obj, and the typed Equals then receives that local, so all the equality
				// logic stays in one method.
				equalsObjectMethod.Statements.Add(Helpers.CreateVariableAsStatement(codeDomProducer, equalsObjectMethod, equalsObjectMethod.Parameters, entity.ParameterName, "obj", entity.ClrFullTypeName, 3));

				equalsObjectMethod.Statements.Add(new CodeMethodReturnStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), equalsMethod.Name, new CodeVariableReferenceExpression(entity.ParameterName))));
			}

			return methods.ToArray();
		}

		/// <summary>
		/// Looks the type name up among the project's entities. A match goes through
		/// CreateEntityCreateExpression as an internal, non-proxy creation, and any other type
		/// becomes a plain new T().
		/// </summary>
		public static CodeExpression CreateObjectCreateExpression(CodeDomProducer codeDomProducer, string clrFullTypeName, bool staticMember)
		{
			if (codeDomProducer == null)
			{
				throw new ArgumentNullException("codeDomProducer");
			}
			if (clrFullTypeName == null)
			{
				throw new ArgumentNullException("clrFullTypeName");
			}

			Model.Entity entity = codeDomProducer.Project.Entities[clrFullTypeName];
			if (entity != null)
			{
				return CreateEntityCreateExpression(codeDomProducer, entity, staticMember, true, false);
			}

			return new CodeObjectCreateExpression(clrFullTypeName);
		}

		/// <summary>
		/// Checks in order: a language-specific initExpression snippet, then an Instantiate rule
		/// method, then the abstract-entity paths, and finally a plain constructor call on the
		/// proxy or entity type.
		/// </summary>
		public static CodeExpression CreateEntityCreateExpression(CodeDomProducer codeDomProducer, Model.Entity entity, bool staticMember, bool internalMember, bool proxy)
		{
			if (codeDomProducer == null)
			{
				throw new ArgumentNullException("codeDomProducer");
			}
			if (entity == null)
			{
				throw new ArgumentNullException("entity");
			}

			string initExpression = Helpers.GetLanguageAttribute<string>(entity.Element, codeDomProducer.LanguageCode, "initExpression", Constants.ModelProducerNamespaceUri, null);
			if (!string.IsNullOrEmpty(initExpression))
			{
				// A non-empty initExpression is emitted verbatim as a snippet, so later choices
				// such as proxy, rules and abstractness do not apply.
				return new CodeSnippetExpression(initExpression);
			}

			string entityClrFullTypeName;
			if (proxy)
			{
				entityClrFullTypeName = entity.ProxyClrFullTypeName;
			}
			else
			{
				entityClrFullTypeName = entity.ClrFullTypeName;
			}

			Rule[] rules = entity.Rules.GetEntityEvents(EntityEventType.Instantiate);
			if (rules.Length > 0 && codeDomProducer.MustAllowExternalCode)
			{
				// Only the first Instantiate rule is used. Its method is called as a static method
				// on the type with no arguments, and only when the producer allows external code.
				return new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(entityClrFullTypeName), ((EntityEventRule)rules[0].Instance).MethodName);
			}

			if (entity.IsAbstract)
			{
				if (internalMember)
				{
					if (staticMember)
					{
						// An abstract entity created from inside the generated code calls the
						// producer's CreateType method, passing null from a static member or
						// this.GetType() from an instance member.
						return new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(entityClrFullTypeName), codeDomProducer.CreateTypeMethodName, new CodePrimitiveExpression(null));
					}
					else
					{
						return new CodeMethodInvokeExpression(new CodeTypeReferenceExpression(entityClrFullTypeName), codeDomProducer.CreateTypeMethodName, new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "GetType"));
					}
				}

				// Outside internal members, an abstract entity is replaced by its concrete entity,
				// and the call recurses with internalMember and proxy both false.
				Model.Entity concreteEntity = GetConcreteEntity(codeDomProducer, entity);
				return CreateEntityCreateExpression(codeDomProducer, concreteEntity, staticMember, false, false);
			}

			return new CodeObjectCreateExpression(entityClrFullTypeName);
		}
	}
}
