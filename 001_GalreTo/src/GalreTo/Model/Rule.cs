using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using GalreTo.Model.Code;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Rules;
using GalreTo.Runtime.Utilities;
using SytaRa.License;

namespace GalreTo.Model
{
    /// <summary>
    /// Represents a rule declared on a project, an entity, a property, a method or another node
    /// that holds rules. The rule element names the class that implements the rule
    /// (<see cref="TypeName"/>); <see cref="Instance"/> is that class built for the rule and its
    /// parent.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    public sealed class Rule : Node, IDisplayNamedObject
    {
        private readonly Node _parent;
        private BaseRule _instance;
        private bool _instanceResolved;
        private RuleParameterCollection _parameters;

        internal Rule(Node parent, int index, XmlElement element)
            : base(parent, index, element)
        {
            _parent = parent;
        }

        /// <summary>
        /// Gets the node the rule is declared on.
        /// </summary>
        [Browsable(false)]
        public Node ParentNode
        {
            get { return _parent; }
        }

        /// <summary>
        /// Gets the parameters of the rule: its "parameter" child elements.
        /// </summary>
        [Browsable(false)]
        public RuleParameterCollection Parameters
        {
            get
            {
                if (_parameters == null)
                {
                    _parameters = new RuleParameterCollection(this);
                    int index = 0;
                    foreach (XmlNode node in Element.ChildNodes)
                    {
                        XmlElement child = node as XmlElement;
                        if (child != null && child.LocalName == RuleParameter.RuleParameterElementName)
                            _parameters.Add(new RuleParameter(this, index++, child));
                    }
                }
                return _parameters;
            }
        }

        /// <summary>
        /// Gets the entity the rule belongs to: its parent entity, or the entity of its parent
        /// property or method; null for other parents.
        /// </summary>
        [Browsable(false)]
        public Entity Entity
        {
            get
            {
                Entity entity = _parent as Entity;
                if (entity != null)
                    return entity;

                Property property = _parent as Property;
                if (property != null)
                    return property.Entity;

                Method method = _parent as Method;
                if (method != null)
                    return method.Entity;

                return null;
            }
        }

        /// <summary>
        /// Gets the assembly-qualified name of the class that implements the rule when that class
        /// can be resolved, else the type name as written in the model; null when none is written.
        /// </summary>
        [Category("Model")]
        public string TypeName
        {
            get
            {
                BaseRule instance = Instance;
                if (instance != null)
                    return instance.GetType().AssemblyQualifiedName;

                return Producer.GetTypeName(Element);
            }
        }

        /// <summary>
        /// Gets the object that implements the rule, built once from <see cref="TypeName"/> with
        /// the constructor that takes the rule and the parent node; null when the type is missing
        /// or has no such constructor.
        /// </summary>
        [Browsable(false)]
        public BaseRule Instance
        {
            get
            {
                if (!_instanceResolved)
                {
                    _instanceResolved = true;
                    _instance = CreateInstance();
                }
                return _instance;
            }
        }

        private BaseRule CreateInstance()
        {
            string typeName = Producer.GetTypeName(Element);
            if (typeName == null || _parent == null)
                return null;

            Type type = AssemblyUtilities.GetType(typeName, false);
            if (type == null)
            {
                // Rule classes of this assembly may be named without namespace and assembly.
                type = typeof(BaseRule).Assembly.GetType(typeof(BaseRule).Namespace + "." + typeName, false);
            }

            if (type == null || !typeof(BaseRule).IsAssignableFrom(type))
                return null;

            foreach (ConstructorInfo ctor in type.GetConstructors())
            {
                ParameterInfo[] parameters = ctor.GetParameters();
                if (parameters.Length == 2 && parameters[0].ParameterType == typeof(Rule) && parameters[1].ParameterType.IsInstanceOfType(_parent))
                    return (BaseRule)ctor.Invoke(new object[] { this, _parent });
            }
            return null;
        }

        /// <summary>
        /// Gets the display name: the implementing rule's, else the type name.
        /// </summary>
        [Category("Model")]
        public string DisplayName
        {
            get { return GetDisplayText(); }
        }

        /// <summary>
        /// Gets the text shown for the rule in lists and messages.
        /// </summary>
        public string GetDisplayText()
        {
            BaseRule instance = Instance;
            if (instance != null)
                return instance.DisplayName;

            return Producer.GetTypeName(Element) ?? ElementName;
        }

        /// <summary>
        /// Gets a string which uniquely identifies this <see cref="Node"/>.
        /// </summary>
        public override string ModelId
        {
            get { return GetDisplayText(); }
        }

        /// <summary>
        /// Gets the name of the rule's XML element.
        /// </summary>
        public override string ElementName
        {
            get { return Element != null ? Element.LocalName : null; }
        }

        /// <summary>
        /// Gets the node type.
        /// </summary>
        public override NodeType NodeType
        {
            get { return NodeType.Rule; }
        }

        internal override int GetNextIndex(Node child)
        {
            return 0;
        }

        /// <summary>
        /// Creates the event rule that an attribute of an entity, a property or a method stands
        /// for: a rule element beside the parent's element, implemented by the event rule class of
        /// that parent (<see cref="EntityEventRule"/>, <see cref="PropertyEventRule"/> or
        /// <see cref="MethodEventRule"/>), with the event type and the method it calls.
        /// </summary>
        /// <param name="parent">The entity, property or method.</param>
        /// <param name="eventType">The name of the event type value.</param>
        /// <param name="index">The index of the rule among the parent's rules.</param>
        /// <param name="methodName">The method called on the event; null keeps the default.</param>
        internal static Rule CreateAutoRule(Node parent, string eventType, int index, string methodName)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");

            if (parent.Element == null)
                throw new ArgumentException(null, "parent");

            Type ruleType;
            if (parent is Entity)
                ruleType = typeof(EntityEventRule);
            else if (parent is Property)
                ruleType = typeof(PropertyEventRule);
            else if (parent is Method)
                ruleType = typeof(MethodEventRule);
            else
                throw new ArgumentException(null, "parent");

            // The element is not added to the parent's XML: the rule comes from an attribute and
            // must not be written back as a rule element.
            XmlElement element = parent.Element.OwnerDocument.CreateElement("rule", parent.Element.NamespaceURI);
            XmlUtilities.SetAttribute(element, "galreToNodeType", NodeType.Rule.ToString());
            XmlUtilities.SetAttribute(element, Handler.GetValue<string>(870, Assembly.GetExecutingAssembly()), ruleType.AssemblyQualifiedName);

            Rule rule = new Rule(parent, index, element);
            rule.IsAutoGenerated = true;

            EntityEventRule entityRule = rule.Instance as EntityEventRule;
            if (entityRule != null)
            {
                entityRule.EventType = ConvertUtilities.ChangeType(eventType, EntityEventType.Undefined);
                if (methodName != null)
                    entityRule.MethodName = methodName;
            }

            PropertyEventRule propertyRule = rule.Instance as PropertyEventRule;
            if (propertyRule != null)
            {
                propertyRule.EventType = ConvertUtilities.ChangeType(eventType, PropertyEventType.Undefined);
                if (methodName != null)
                    propertyRule.MethodName = methodName;
            }

            MethodEventRule methodRule = rule.Instance as MethodEventRule;
            if (methodRule != null)
            {
                methodRule.EventType = ConvertUtilities.ChangeType(eventType, MethodEventType.Undefined);
                if (methodName != null)
                    methodRule.MethodName = methodName;
            }
            return rule;
        }
    }
}
