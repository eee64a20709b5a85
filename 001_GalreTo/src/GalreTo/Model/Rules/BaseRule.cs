using System;
using System.Collections.Generic;
using System.ComponentModel;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Model.Rules
{
    /// <summary>
    /// Base class of the classes that implement a model <see cref="Rule"/>. An instance is built
    /// for one rule and the node it is declared on; what it stores lives in the rule's element.
    /// </summary>
    public abstract class BaseRule
    {
        private readonly Rule _rule;

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseRule"/> class.
        /// </summary>
        /// <param name="rule">The model rule.</param>
        /// <exception cref="ArgumentNullException"> <paramref name="rule"/> is a null reference.</exception>
        protected BaseRule(Rule rule)
        {
            if (rule == null) throw new ArgumentNullException("rule");

            _rule = rule;
        }

        /// <summary>
        /// Gets the model rule.
        /// </summary>
        [Browsable(false)]
        public Rule Rule
        {
            get { return _rule; }
        }

        /// <summary>
        /// Gets the project of the rule.
        /// </summary>
        [Browsable(false)]
        public Project Project
        {
            get { return _rule.Project; }
        }

        /// <summary>
        /// Gets a string that describes this rule.
        /// </summary>
        public virtual string DisplayName
        {
            get { return GetNodeText(); }
        }

        /// <summary>
        /// Gets the text that names the rule inside its display name.
        /// </summary>
        protected virtual string GetNodeText()
        {
            return GetType().Name;
        }

        /// <summary>
        /// Gets the runtime type name as written in the rule element, without checks.
        /// </summary>
        protected virtual string NoThrowRuntimeTypeName
        {
            get { return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(_rule.Element, "runtimeTypeName", (string)null), true); }
        }

        /// <summary>
        /// Gets or sets the name of the runtime type that carries out the rule in generated code.
        /// </summary>
        public virtual string RuntimeTypeName
        {
            get { return NoThrowRuntimeTypeName; }
            set
            {
                if (NoThrowRuntimeTypeName != value)
                {
                    XmlUtilities.SetAttribute(_rule.Element, "runtimeTypeName", value);
                }
            }
        }

        /// <summary>
        /// Gets the runtime type name resolved to a loaded type, or null.
        /// </summary>
        [Browsable(false)]
        public Type RuntimeType
        {
            get { return RuntimeTypeName == null ? null : ConvertUtilities.GetType(RuntimeTypeName); }
        }

        /// <summary>
        /// Gets the runtime type name as generated code writes it.
        /// </summary>
        [Browsable(false)]
        public string ResolvedRuntimeType
        {
            get { return RuntimeType != null ? RuntimeType.FullName : RuntimeTypeName; }
        }

        /// <summary>
        /// Called when a message declared in the rule element has been loaded.
        /// </summary>
        internal protected virtual void OnMessageLoaded(Message message)
        {
        }

        /// <summary>
        /// Produces what the rule adds to the model before the producers run.
        /// </summary>
        /// <param name="context">The production context.</param>
        public virtual void Produce(IDictionary<string, object> context)
        {
        }

        /// <summary>
        /// Returns the display name.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>
    /// Base class of the rules declared on an <see cref="Entity"/> (or on the project, for every entity).
    /// </summary>
    public abstract class EntityRule : BaseRule
    {
        private readonly Entity _entity;

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityRule"/> class for a model <see cref="Entity"/>.
        /// </summary>
        protected EntityRule(Rule rule, Entity entity)
            : base(rule)
        {
            if (entity == null) throw new ArgumentNullException("entity");

            _entity = entity;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityRule"/> class for a model <see cref="Project"/>.
        /// </summary>
        protected EntityRule(Rule rule, Project project)
            : base(rule)
        {
            if (project == null) throw new ArgumentNullException("project");
        }

        /// <summary>
        /// Gets the entity the rule is declared on; null for a project rule.
        /// </summary>
        [Browsable(false)]
        public Entity Entity
        {
            get { return _entity; }
        }
    }

    /// <summary>
    /// Base class of the rules declared on an <see cref="ITypedObject"/> (a property, a view
    /// property, a method parameter), or on the project.
    /// </summary>
    public abstract class TypedObjectRule : BaseRule
    {
        private readonly ITypedObject _typedObject;

        /// <summary>
        /// Initializes a new instance of the <see cref="TypedObjectRule"/> class for a typed object.
        /// </summary>
        protected TypedObjectRule(Rule rule, ITypedObject typedObject)
            : base(rule)
        {
            if (typedObject == null) throw new ArgumentNullException("typedObject");

            _typedObject = typedObject;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TypedObjectRule"/> class for a model <see cref="Project"/>.
        /// </summary>
        protected TypedObjectRule(Rule rule, Project project)
            : base(rule)
        {
            if (project == null) throw new ArgumentNullException("project");
        }

        /// <summary>
        /// Gets the typed object the rule is declared on; null for a project rule.
        /// </summary>
        [Browsable(false)]
        public ITypedObject TypedObject
        {
            get { return _typedObject; }
        }
    }
}
