/*
 * Models the collection type for an entity. Its name, namespace and renderers all come from the
 * item entity passed to the constructor. Construction walks the set's XML element and turns each
 * design-enabled Interface child into an Interface node. That node is registered both on the set
 * and on the project. Comment, whitespace and key elements are skipped, and any other element is
 * reported through Project.Throw. Sets are never written back to XML, and the Name and Namespace
 * setters ignore assigned values, so only SetName can rename a set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.UI;
using GalreTo.Runtime;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;


namespace GalreTo.Model
{
	/// <summary>
	/// Represents a set (used for collection) object.
	/// </summary>
    public sealed class Set : BaseType
    {
        internal const string ElementTypeName = "set";


        public const string CollectionToken = "Collection";

        /// <summary>
        /// Exposed through ProxyServiceInterface; it is internal so other model code can assign it
        /// directly.
        /// </summary>
        internal Interface m_proxyServiceInterface;
        private Entity m_entity;
        /// <summary>
        /// Counts interface children as they are read, giving each one its owner index in document
        /// order.
        /// </summary>
        private int m_cptInterface;
        /// <summary>
        /// Backs GetNextIndex, which hands out increasing child indexes starting at 0.
        /// </summary>
        private int m_cptChild;

        /// <summary>
        /// Interfaces must be created before InitializeInterfaces runs, because that method adds
        /// each parsed interface to it.
        /// </summary>
        internal Set(Node parentNode, int ownerIndex, XmlElement nodeElement, Entity owner)
            : base(parentNode, ownerIndex, nodeElement)
        {
            m_entity = owner;

            this.Interfaces = new InterfaceCollection(this);

            InitializeInterfaces();
        }

        /// <summary>
        /// Builds an empty set with no element, owner or parsed interfaces; ItemEntity stays null.
        /// </summary>
        internal Set()
        {
            this.Interfaces = new InterfaceCollection(this);
        }

        internal override int GetNextIndex(Node child)
        {
            return m_cptChild++;
        }

		public override string ElementName
		{
            get { return ElementTypeName; }
		}

		private void InitializeInterfaces()
		{
            foreach (XmlNode xmlNode in this.Element)
            {
                XmlElement xmlElement = xmlNode as XmlElement;

                // Elements that the project reports as not design-enabled are skipped entirely,
                // and do not consume an interface index.
                if (xmlElement != null && Project.IsDesignEnabled(this.Project, xmlElement))
                {
                    switch (Node.GetNodeType(xmlElement, NodeType.Undefined))
                    {                         
                        case NodeType.Interface:
                            {
                                XmlElement validElement = xmlElement;
                                // The index is taken before the interface is built. An interface
                                // later rejected for lacking a type still uses up its index.
                                int index = m_cptInterface++;

						        InitializeInterface(validElement, index);
						        break;
					        }

                        case NodeType.Comment:
                        case NodeType.WhiteSpace:
                        case NodeType.Key:
                            break;

                        default:
                            // The error quotes only the shallow clone of the element, so child
                            // content stays out of the message.
                            Project.Throw(this.Project, new CodeFluentException(Node.CreateNodeInfo(this, xmlElement as IXmlLineInfo), string.Format(CultureInfo.CurrentCulture, Strings.InvalidXmlElementErrorText, xmlElement.Name, xmlElement.CloneNode(false).OuterXml)));
                            break;
                    }                    
                }
            }
		}

        protected override void ChangeName(string oldName, string newName)
        {

        }

        protected override void ChangeNamespace(string oldNamespace, string newNamespace)
        {

        }

        private void InitializeInterface(XmlElement element, int index)
        {
            var item = new Interface(this, index, element);

            // An interface with no resolved CLR type is reported and dropped, so it joins neither
            // collection.
            if (item.ClrFullTypeName is null)
            {
                Project.Throw(this.Project, new CodeFluentException(Node.CreateNodeInfo(ItemEntity, element as IXmlLineInfo), string.Format(CultureInfo.CurrentCulture, Strings.TypeAttributeNameErrorText, element.OuterXml)));
                return;
            }

            this.Interfaces.Add(item);
            // Registering in the project collection too lets the project list every interface
            // across all sets.
            this.Project.Interfaces.Add(item);
        }

        public override NodeType NodeType
        {
            get { return NodeType.Set; }
        }

        #region Static Members

        /// <summary>
        /// Returns null for lightweight entities and after a reported invalid element name. Callers
        /// must therefore allow a null set.
        /// </summary>
        internal static Set CreateSet(Entity entity, int index)
        {
            if (entity is null)
            {
                throw new ArgumentNullException("entity");    
            }

            if (entity.IsLightWeight)
            {
                return null;
            }

            if (entity.SetTypeName is null)
            {
                // A null set type name is a caller error here, unlike an invalid name, which is
                // reported and produces null.
                throw new ArgumentException(null, "entity");
            }

            XmlElement element;
            try
            {
                // Creating the element with the set type name as its tag makes the document reject
                // names that are not valid XML names; those land in the catch below.
                element = entity.Element.OwnerDocument.CreateElement(entity.SetTypeName);
            }
            catch (XmlException xmlEx)
            {
                Project.Throw(entity.Project, new CodeFluentException(entity, string.Format(CultureInfo.CurrentCulture, Strings.InvalidSetTypeNameErrorText, entity.ClrFullTypeName, entity.Element.OuterXml), xmlEx));
                return null;
            }

            // The project is the parent node, while the entity becomes the item entity that
            // supplies name, namespace and renderers.
            var result = new Set(entity.Project, index, element, entity);
            return result;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets whether this set is a list.
        /// </summary>
        [Category("Model")]
        public bool IsList
        {
            // ListCollection counts as both a list and a collection, so IsList and IsCollection
            // can both be true.
            get { return (ItemEntity.SetType == SetType.List || ItemEntity.SetType == SetType.ListCollection); }
        }

        /// <summary>
        /// Gets whether this set is a collection.
        /// </summary>
        [Category("Model")]
        public bool IsCollection
        {
            get { return (ItemEntity.SetType == SetType.Collection || ItemEntity.SetType == SetType.ListCollection); }
        }

        List<string> m_implementsInterfaces;

        /// <summary>
        /// Gets or sets the interfaces implemented by this set.
        /// </summary>
        [Category("Model")]
        public string[] ImplementsInterfaces
        {
            get
            {
                if (m_implementsInterfaces is null)
                {
                    // Read lazily from the set element on first access, qualified against the
                    // project default namespace when a project exists.
                    m_implementsInterfaces = Entity.ReadImplementsInterfaces(Element, Project != null ? Project.DefaultNamespace : null);
                }

                // Returns a new array each time, so changing the result does not change the stored
                // list.
                return m_implementsInterfaces.ToArray();
            }
            set
            {
                if (value != null)
                {
                    m_implementsInterfaces = new List<string>(value);
                }
                else
                {
                    // Clearing to null makes the next get read the interfaces again from the
                    // element.
                    m_implementsInterfaces = null;
                }
            }
        }

        internal void SetName(string newName)
        {
            // The old key is captured first so OnKeyChanged can be told what the set was filed
            // under before the rename.
            string s = this.Key;

            if (newName != base.Name)
            {
                base.Name = newName;
                OnKeyChanged(s);
            }
        }

        #endregion
        #region Interface

        InterfaceCollection m_interfaces;

        /// <summary>
        /// Gets the proxy interface that may be implemented by the service proxy generation.
        /// </summary>
        [Category("Service")]
        public Interface ProxyServiceInterface
        {
            get { return m_proxyServiceInterface; }
            internal set { m_proxyServiceInterface = value; }
        }

		/// <summary>
		/// Gets a collection of interfaces.
		/// </summary>
		[Category("Service")]
        public InterfaceCollection Interfaces
        {
            get { return m_interfaces; }
			private set { m_interfaces = value; }
        }
        #endregion

        #region Item entity

		/// <summary>
        /// Gets the set entity that represents an item inside this collection.
		/// </summary>
		[Category("Model")]
        public Entity ItemEntity
        {
            get { return m_entity; }
        }
        #endregion

        #region Errors

        /// <summary>
        /// Validates the node.
        /// </summary>
        /// <param name="culture">Causes validation to apply culture-sensitive comparisons.</param>
        /// <param name="memberName">The name of the member being validated if any; null otherwise.</param>
        /// <param name="results">The results list.</param>
        public override void Validate(CultureInfo culture, string memberName, IList<GalreToValidationException> results)
        {
            // The only check is the presence of the item entity, which the parameterless
            // constructor leaves unset.
            if (ItemEntity is null)
            {
                results.Add(new GalreToValidationException("_internal"));
            }
        }
        #endregion

        #region Name

        [Description("The collection name.")]
		public override string Name
		{
            get { return base.Name; }
            // Assignments are ignored; SetName is the path that changes the name.
            set
            {
                //does nothing
            }
		}
        #endregion

        #region Namespace
        /// <summary>
        /// Gets the <see cref="Namespace"/> of the item entity.
        /// </summary>
        public override Namespace GetNamespace()
        {
            // Without an item entity the set has no namespace, and this returns null instead of
            // throwing.
            if (ItemEntity is null)
            {
                return null;
            }

            return ItemEntity.GetNamespace();
        }

        public override string Namespace
        {
            get
            {
                if (ItemEntity is null)
                {
                    return null;
                }

                return ItemEntity.Namespace;
            }
            set
            {
                //does nothing
            }
        }
        #endregion

        #region Write

        /// <summary>
        /// Sets are not written; this method always returns false.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="options">The save options.</param>
        protected override bool Write(XmlWriter writer, ProjectSaveOptions options)
        {
            // Returning false means the set adds nothing to the saved project XML.
            return false;
        }
        #endregion

        public override RendererCollection Renderers
        {
            get
            {
                if (ItemEntity is null)
                {
                    // Gives callers an empty collection instead of null when there is no item
                    // entity.
                    return new RendererCollection(null);
                }

                return ItemEntity.SetRenderers;
            }
        }
    }
}
