/*
 * Builds the constructor of the type generated for a model entity, and describes a validation
 * rule's constructor signature through reflection objects. For a struct, CreateConstructor emits
 * at most one public constructor, taking one parameter per flagged property, and never assigns
 * _ctor. For other entities it emits a public parameterless constructor whose body starts with
 * calls to the entity's Created event rules. FinishConstructor adds to that same _ctor. It lets
 * the producer generate keys, then appends the Created state assignment and the LoadedApply rule
 * calls, so these follow the Created rules in the generated body. RulePi and RuleCi expose a
 * rule's parameters as ParameterInfo objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.CodeDom;
using System.Reflection;
using GalreTo.Runtime.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Model;
using GalreTo.Model.Rules;
using Rule = GalreTo.Model.Rule;

namespace GalreTo.Producers.CodeDom
{
    /// <summary>
    /// Represents a CodeDom Entity producer.
    /// </summary>
	public sealed partial class CodeDomEntity
    {
        private void CreateConstructor()
        {
            // Structs take the early return below, so this branch never assigns _ctor, and
            // FinishConstructor skips every statement that needs it.
            if (Struct)
            {
                // only for struct for the time being...

                if (XmlUtilities.GetAttribute(_entity.Element, "fullConstructor", "http://www.sytara.com/codefluent/producers.model/2005/1", true))
                {
                    CodeConstructor c = new CodeConstructor();
                    c.Attributes = MemberAttributes.Public;

                    foreach (Property p in _entity.Properties)
                    {
                        if (XmlUtilities.GetAttribute(p.Element, "fullConstructor", "http://www.sytara.com/codefluent/producers.model/2005/1", true))
                        {
                            CodeTypeReference ctr;
                            // A property that refers to another project entity takes that entity's
                            // generated type as its parameter type; any other property uses its
                            // own mapped type.
                            if(p.ProjectEntity != null)
                            {
                                ctr = Helpers.GetType(_codeDomProducer, p.ProjectEntity);
                            }
                            else
                            {
                                ctr = Helpers.GetType(_codeDomProducer, p);
                            }
                            CodeParameterDeclarationExpression pde = new CodeParameterDeclarationExpression(ctr, p.ParameterName);
                            c.Parameters.Add(pde);
                            // Each parameter is copied into the property's backing field, e.g.
                            // ParameterName id and PrivateMemberName _id give this._id = id;.
                            c.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), p.PrivateMemberName), new CodeArgumentReferenceExpression(pde.Name)));
                        }
                    }
                    // A struct with no flagged property gets no constructor at all, and only a
                    // constructor that was actually added is recorded as the full constructor.
                    if (c.Parameters.Count > 0)
                    {
                        _codeType.Members.Add(c);
                        UserData.SetFullConstructor(_codeType, c);
                    }
                }
                return;
            }

            // Other entities get a public parameterless constructor that is added to the type now
            // and filled in further by FinishConstructor.
            _ctor = new CodeConstructor();
            _ctor.Attributes = MemberAttributes.Public;
            _codeType.Members.Add(_ctor);
            UserData.SetPartOfServiceInterface(_ctor, true);

            if (_codeDomProducer.MustAllowExternalCode)
            {
                // Only when external code is allowed, each enabled Created event rule becomes a
                // call placed before anything FinishConstructor appends.
                foreach (Rule er in _entity.Rules.GetEntityEvents(EntityEventType.Created))
                {
                    if (_codeDomProducer.IsEnabled(er.Element))
                    {
                        CodeMethodInvokeExpression c = GetInstanceRuleInvokeExpression((EntityEventRule)er.Instance, _entity);
                        UserData.SetRule(c, er);
                        _ctor.Statements.Add(c);
                    }
                }
            }            
        }

        private void FinishConstructor()
        {
            // Key generation and the state assignment are skipped for project-derived entities.
            if (!_entity.IsProjectDerived)
            {
                foreach (CodeMemberField m in _keyMembers)
                {
                    // Hands each key field to the producer's OnGenerateKey hook, one call per
                    // field, in _keyMembers order.
                    _codeDomProducer.OnGenerateKey(this, m);
                }

                if (!_entity.IsLightWeight)
                {
                    if (_ctor != null)
                    {
                        // Sets the generated entity's state field to GalreToEntityState.Created;
                        // lightweight entities and structs get no such statement.
                        _ctor.Statements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), _entityStateField.Name), CodeDomUtilities.GetEnumValueExpression(typeof(GalreToEntityState), "Created")));
                    }
                }
            }

            if (_codeDomProducer.MustAllowExternalCode)
            {
                // LoadedApply rules are added last, so in the generated constructor they run after
                // the Created rules and the state assignment.
                foreach (Rule er in _entity.Rules.GetEntityEvents(EntityEventType.LoadedApply))
                {
                    if (_codeDomProducer.IsEnabled(er.Element))
                    {
                        CodeMethodInvokeExpression c = GetInstanceRuleInvokeExpression((EntityEventRule)er.Instance, _entity);
                        UserData.SetRule(c, er);
                        // _ctor is null for structs, so the rule statement is skipped for them.
                        if (_ctor != null)
                        {
                            _ctor.Statements.Add(c);
                        }
                    }
                }
            }
        }

        private class CopyProperyComparer : IComparer<Property>
        {
            /// <summary>
            /// Orders properties by ascending CloneOrder, e.g. CloneOrder 2 sorts before 5, and
            /// equal orders compare as 0.
            /// </summary>
            int IComparer<Property>.Compare(Property x, Property y)
            {
                return Comparer<int>.Default.Compare(x.CloneOrder, y.CloneOrder);
            }
        }

        private class RulePi : ParameterInfo
        {
            private readonly string _name;
            private readonly Type _type;
            private readonly bool _hasDefaultValue;
            private readonly object _defaultValue;

            /// <summary>
            /// The chained constructor sets _hasDefaultValue to true, so this body resets it to
            /// false; a parameter built here reports no default, even though _defaultValue is null.
            /// </summary>
            public RulePi(string name, Type type) : this(name, type, null)
            {
                _hasDefaultValue = false;
            }

            public RulePi(string name, Type type, object defaultValue)
            {
                _name = name;
                _type = type;
                _defaultValue = defaultValue;
                _hasDefaultValue = true;
            }

            /// <summary>
            /// Takes the name, default and has-default flag from the model's RuleParameter; the CLR
            /// type is resolved from its full type name.
            /// </summary>
            public RulePi(RuleParameter rp)
            {
                _name = rp.Name;
                _type = ConvertUtilities.GetType(rp.ClrFullTypeName);
                _defaultValue = rp.TypedDefaultValue;
                _hasDefaultValue = rp.HasDefaultValue;
            }

            public override object[] GetCustomAttributes(Type attributeType, bool inherit)
            {
                // A parameter with a default answers a RuleParameterAttribute query with a new
                // attribute carrying that default, e.g. default 5 yields
                // RuleParameterAttribute(5); every other query goes to the base ParameterInfo.
                if (_hasDefaultValue && attributeType == typeof(GalreTo.Runtime.Rules.RuleParameterAttribute))
                {
                    return new object[] { new GalreTo.Runtime.Rules.RuleParameterAttribute(_defaultValue) };
                }
                return base.GetCustomAttributes(attributeType, inherit);
            }

            public override Type ParameterType
            {
                get { return _type; }
            }

            public override string Name
            {
                get { return _name; }
            }
        }

        /// <summary>
        /// Describes a validation rule's constructor signature; the parameter list, read through
        /// GetParameters, is the data it carries.
        /// </summary>
        private class RuleCi : ConstructorInfo
        {
            private TypedObjectValidateRule _rule;
            private List<ParameterInfo> _parameters;

            public RuleCi(TypedObjectValidateRule rule)
            {
                _rule = rule;

                _parameters = new List<ParameterInfo>();
                // failureHandler is always the first parameter, and the rule's declared parameters
                // follow in document order.
                _parameters.Add(new CodeDomEntity.RulePi("failureHandler", typeof(GalreTo.Runtime.Rules.IValueValidationFailureHandler)));
                // The model's Rule has no parameter collection yet (producers-needs.md): the rule's
                // parameter elements are read here.
                foreach (System.Xml.XmlElement parameter in rule.Rule.Element.SelectNodes("*[local-name()='parameter']"))
                {
                    Type type = ConvertUtilities.GetType(XmlUtilities.GetAttribute(parameter, "typeName", (string)null));
                    string defaultValue = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(parameter, "defaultValue", (string)null), true);
                    string name = XmlUtilities.GetAttribute(parameter, "name", (string)null);
                    // A default is attached only when both the type and the default text are
                    // present, converting the text to that type, e.g. typeName System.Int32 with
                    // defaultValue 5 gives a parameter whose default is the int 5; otherwise the
                    // parameter has no default.
                    _parameters.Add(defaultValue == null || type == null ? new RulePi(name, type) : new RulePi(name, type, ConvertUtilities.ChangeType(defaultValue, type, null)));
                }
            }

            public override object Invoke(BindingFlags invokeAttr, Binder binder, object[] parameters, System.Globalization.CultureInfo culture)
            {
                throw new NotImplementedException();
            }

            public override MethodAttributes Attributes
            {
                get { throw new NotImplementedException(); }
            }

            public override MethodImplAttributes GetMethodImplementationFlags()
            {
                throw new NotImplementedException();
            }

            public override ParameterInfo[] GetParameters()
            {
                // ToArray returns a new array on each call, so callers cannot change _parameters
                // through it.
                return _parameters.ToArray();
            }

            public override object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, System.Globalization.CultureInfo culture)
            {
                throw new NotImplementedException();
            }

            public override RuntimeMethodHandle MethodHandle
            {
                get { throw new NotImplementedException(); }
            }

            public override Type DeclaringType
            {
                get { throw new NotImplementedException(); }
            }

            public override object[] GetCustomAttributes(Type attributeType, bool inherit)
            {
                throw new NotImplementedException();
            }

            public override object[] GetCustomAttributes(bool inherit)
            {
                throw new NotImplementedException();
            }

            public override bool IsDefined(Type attributeType, bool inherit)
            {
                throw new NotImplementedException();
            }

            public override string Name
            {
                get { throw new NotImplementedException(); }
            }

            public override Type ReflectedType
            {
                get { throw new NotImplementedException(); }
            }
        }

        /// <summary>
        /// Represents a node callback method.
        /// Return true if node must be generated otherwise false.
        /// </summary>
        /// <param name="node">Node to test.</param>
        /// <returns>true if node must be generated otherwise false.</returns>
        public delegate bool EnableNodeCallback(Node node);

        /// <summary>
        /// Represents a translate CLR callback callback.
        /// </summary>
        public delegate string TranslateClrFullTypeNameCallback(BaseProducer producer, ITypedObject obj);
    }
}
