namespace GalreTo.Model
{
    using System;

    using GalreTo.Model.Common;
    using GalreTo.Model.Common.Design;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Runtime.Utilities;

    using System.Xml;
    using System.Reflection;
    using System.ComponentModel;

    /// <summary>
    /// Represents a DerivedProperty declared in an <see cref="CodeFluent.Model.Entity"/>.
    /// </summary>
    public sealed class DerivedProperty : KeyNode<string>
        , IDisplayNamedObject
        , IEditableNamedObject
        , INamedObject
    {
        internal const string PropertyElementName = "property";

        string m_name;
        /// <summary>
        /// This is read by DerivedPropertyCollection.InsertItem; unless it is set or the entity is
        /// project-derived, insertion is refused.
        /// </summary>
        internal bool m_isDefined;
        int m_index;

        #region Constructor(s)

        /// <summary>
        /// Initialize a new instance of the <see cref="DerivedProperty"/> class.
        /// </summary>
        public DerivedProperty()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the derived property overrides a property of the
        /// base entity with the same name.
        /// </summary>
        internal bool Override { get; set; }

        #endregion

        internal override int GetNextIndex(Node child)
        {
            // Child indexes are handed out sequentially from this node's own counter, starting at
            // 0.
            return m_index++;
        }

        #region Public Propert(y|ies)

        /// <summary>
        /// Gets the entity declaring this derived property.
        /// </summary>
        /// <value>The <see cref="CodeFluent.Model.Entity"/> declaring this derived property.</value>
        [ModelLevel(ModelLevel.Intermediate)]
        [Category("Model")]
        [DisplayName("Entity")]
        [Description("The entity declaring the derived property.")]
        public Entity Entity
        {
            get { return ModelParent as Entity; }
        }

        /// <summary>
        /// Gets the base property.
        /// </summary>
        /// <value>The base property.</value>
        [DisplayName("Base Property")]
        [ModelLevel(ModelLevel.Intermediate)]
        [Category("Model")]
        [Description("The base property name.")]
        public Property BaseProperty
        {
            get
            {
                // With no name, or while detached, there is no entity to search, so null is
                // returned instead of a lookup.
                if (Name == null || IsDetached)
                {
                    return null;
                }

                return Property.GetProperty(Entity, m_name);
            }
        }

        /// <summary>
        /// Gets the property key.
        /// </summary>
        /// <value>The property key.</value>
        public override string Key
        {
            // The name is both the collection key and the model id, so renaming changes the key;
            // the Name setter raises OnKeyChanged for that.
            get { return Name; }
        }

        /// <summary>
        /// Gets the unique model id.
        /// </summary>
        /// <value>The unique model id.</value>
        public override string ModelId
        {
            get { return this.Name; }
        }

        /// <summary>
        /// Gets the name of the element in the reference XML namespace.
        /// </summary>
        /// <value>The name of the element in the reference XML namespace.</value>
        public override string ElementName
        {
            get
            {
                return PropertyElementName;
            }
        }

        /// <summary>
        /// Gets the display name (often the same as name but could change in future versions).
        /// </summary>
        /// <value>The display name.</value>
        [Category("Document Object Model")]
        public string DisplayName
        {
            get { return Name; }
        }

        /// <summary>
        /// Gets or sets the property name.
        /// </summary>
        /// <value>The name.</value>
        [ModelLevel(ModelLevel.Basic)]
        [Category("Model")]
        [DisplayName("Name")]
        [Description("The derived property name.")]
        [ModelValue(null)]
        public string Name
        {
            get { return m_name; }
            set
            {
                // Assigning the same value raises no key or property change events.
                if (m_name == value)
                {
                    return;
                }

                // An empty name is rejected like null, so once a name is set it can never be
                // cleared.
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("name", MessageResources.PropertyNameArgumentNullException);
                }

                string old = m_name;
                m_name = value;
                // The key is the name, so listeners of OnKeyChanged already see the new key.

                OnKeyChanged(old);
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Gets the node type.
        /// </summary>
        /// <value>The node type.</value>
        public override NodeType NodeType
        {
            get { return NodeType.DerivedProperty; }
        }

        #endregion

        #region Protected/Internal Method(s)

        /// <summary>
        /// Called when the node is attached to the DOM.
        /// </summary>
        protected override void AttachedToDom()
        {
            base.AttachedToDom();

            // Without an entity the base-property check cannot run, so it stops after reporting.
            if (Entity == null)
            {
                Project.Throw(Project, new CodeFluentException(this, MessageResources.DerivedPropertyEntityNotFound));
                return;
            }

            if (BaseProperty == null)
            {
                Project.Throw(Project, new CodeFluentException(this, MessageFormatter.Format(MessageResources.DerivedPropertyBasePropertyNotFound, Name, Entity.ClrFullTypeName)));
            }
        }

        /// <summary>
        /// Writes the start element.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="options">The options.</param>
        protected override void WriteStartElement(XmlWriter writer, ProjectSaveOptions options)
        {
            if (IsFreeSyntax(options))
            {
                // In this save mode the element is named after the property, made XML-safe,
                // instead of "property", and WriteAttributes then leaves out the name attribute.
                writer.WriteStartElement(ConvertUtilities.GetValidXmlName(Name));
            }
            else
            {
                base.WriteStartElement(writer, options);
            }
        }

        protected override void WriteAttributes(XmlWriter writer, ProjectSaveOptions options)
        {
            if (!IsFreeSyntax(options))
            {
                writer.WriteAttributeString("name", Name);
            }

            // Attributes from the source element are copied back except "name", which would
            // otherwise be written twice.
            foreach (XmlAttribute attribute in Element.Attributes)
            {
                if (attribute.Name != "name")
                {
                    writer.WriteAttributeString(attribute.Prefix, attribute.LocalName, attribute.NamespaceURI, attribute.Value);
                }
            }
        }

        #endregion
    }
}
