/*
 * Represents an interface node read from an XML element, with its key being the full type name.
 * The constructor takes the type name from the first of three attributes that gives one, splits it
 * into name and namespace, and stores it again as namespace, separator and name. The service and
 * proxy-service flags are read from attributes once and cached, and their setters write the
 * attribute and the cache together. The NewInterface factories create a fresh element under an
 * entity or a set and build the node from it while the project's events are disabled.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Runtime.Design;
using GalreTo.Runtime.Utilities;
using SytaRa.License;

namespace GalreTo.Model
{
    /// <summary>
    /// An application interface.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    public sealed class Interface : KeyNode<string>, IClrFullTypeNamedObject
    {
        /// <summary>
        /// Returned by ElementName.
        /// </summary>
        internal const string ElementNameValue = "interface";

        private readonly string clrFullTypeName;
        /// <summary>
        /// Read back by ImplementationClrFullTypeName; it defaults to null and is separate from the
        /// ImplementationName attribute.
        /// </summary>
        internal string ImplementationClrFullTypeNameValue;
        private readonly string name;
        private readonly string namespaceValue;

        /// <summary>
        /// Counter handed out by GetNextIndex to child nodes.
        /// </summary>
        private int messageCount;
        /// <summary>
        /// Tri-state caches: -1 means the attribute has not been read yet, 0 means false and 1
        /// means true.
        /// </summary>
        private int serviceValue = -1;
        private int proxyServiceValue = -1;

        #region Init

        /// <summary>
        /// Inits this instance of the class <see cref="Interface"/>.
        /// </summary>
        /// <param name="parent">Parent.</param>
        /// <param name="index">Index of this interface in parent.</param>
        /// <param name="element">Xml element.</param>
        internal Interface(BaseType parent, int index, XmlElement element) : base(parent, index, element)
        {
            // Three attributes are tried in turn, and a value that Nullify turns into null falls
            // through to the next one; if all three give null, the type name, name and namespace
            // stay null.
            this.clrFullTypeName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(element, Handler.GetValue<string>(1750, Assembly.GetExecutingAssembly()), (string)null), true);
            if (this.clrFullTypeName == null)
            {
                this.clrFullTypeName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(element, Handler.GetValue<string>(870, Assembly.GetExecutingAssembly()), (string)null), true);
                if (this.clrFullTypeName == null)
                {
                    this.clrFullTypeName = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(element, Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), (string)null), true);
                }
            }

            if (this.clrFullTypeName != null)
            {
                string fileName;
                // The parsed file part is discarded, so only name and namespace are kept.
                AssemblyUtilities.ParseAssemblyQualifiedTypeName(this.clrFullTypeName, out this.name, out this.namespaceValue, out fileName);
                // The stored type name is rebuilt from the parsed parts rather than kept as
                // written in the attribute.
                this.clrFullTypeName = this.namespaceValue + Handler.GetValue<string>(635, Assembly.GetExecutingAssembly()) + this.name;
            }

            // Runs last in both constructors, once the type name has its final value.
            RecomputeUniqueIds();
        }

        /// <summary>
        /// Inits this empty instance of the class <see cref="Interface"/>.
        /// </summary>
        public Interface() : base()
        {
            // Only the type name is set here; Name and Namespace stay null.
            this.clrFullTypeName = UndefinedName;

            RecomputeUniqueIds();
        }

        #endregion

        public override string Key
        {
            get
            {
                return this.ClrFullTypeName;
            }
        }

        /// <summary>
        /// Returns the counter before incrementing it, so the first child gets 0 and the next 1;
        /// the child argument does not affect the result.
        /// </summary>
        internal override int GetNextIndex(Node child)
        {
            return this.messageCount++;
        }

        protected internal override bool CanHaveMessages
        {
            get
            {
                return false;
            }
        }

        #region Properties

        /// <summary>
        /// Gets the interface display name.
        /// </summary>
        [Description("Defines this interface display name. Used mostly for debugging purposes."), DisplayName("Display Name"), ModelLevel(ModelLevel.Design)]
        public string DisplayName
        {
            get
            {
                return this.ClrFullTypeName;
            }
        }

        /// <summary>
        /// Gets the interface Clr full type name, including namespace.
        /// </summary>
        [ModelValue(AlwaysWrite = true), ModelLevel(ModelLevel.ModelAndRuntime), DisplayName("Type Name"), Description("Defines the interface Clr full type name, including namespace."), Category("Model")]
        public string ClrFullTypeName
        {
            get
            {
                return this.clrFullTypeName;
            }
        }

        /// <summary>
        /// Gets the interface namespace.
        /// </summary>
        [ModelLevel(ModelLevel.ModelAndRuntime), DisplayName("Namespace"), Category("Model"), Description("Defines the interface namespace.")]
        public string Namespace
        {
            get
            {
                return this.namespaceValue;
            }
        }

        /// <summary>
        /// Gets the interface name.
        /// </summary>
        [DisplayName("Names"), Category("Model"), Description("Defines the interface name."), ModelLevel(ModelLevel.ModelAndRuntime)]
        public string Name
        {
            get
            {
                return this.name;
            }
        }

        /// <summary>
        /// Gets the interface implementation Clr full type name, including namespace.
        /// </summary>
        [Description("Defines the interface implementation Clr full type name, including namespace."), ModelLevel(ModelLevel.ModelAndRuntime), DisplayName("Implementation Type Name"), Category("Model")]
        public string ImplementationClrFullTypeName
        {
            get
            {
                return this.ImplementationClrFullTypeNameValue;
            }
        }

        /// <summary>
        /// Gets the element name.
        /// </summary>
        public override string ElementName
        {
            get
            {
                return ElementNameValue;
            }
        }

        /// <summary>
        /// Falls back to the model index as text when no type name was found, for example index 3
        /// gives "3".
        /// </summary>
        public override string ModelId
        {
            get
            {
                return this.ClrFullTypeName ?? this.ModelIndex.ToString();
            }
        }

        /// <summary>
        /// Gets the parent base type.
        /// </summary>
        [DisplayName("Base Type"), Description("Defines the parent base type."), Category("Model"), ModelLevel(ModelLevel.ModelAndRuntime)]
        public BaseType BaseType
        {
            get
            {
                // A direct cast, so it throws if the parent is not a BaseType, unlike Entity and
                // Set, which return null for the other kind of parent.
                return (BaseType)this.ModelParent;
            }
        }

        /// <summary>
        /// Gets the parent entity, if this is an entity interface.
        /// </summary>
        [DisplayName("Entity"), Description("Defines the parent entity, if this is an entity interface."), ModelLevel(ModelLevel.ModelAndRuntime), Category("Model")]
        public Entity Entity
        {
            get
            {
                return this.ModelParent as Entity;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the interface represents the SCOM service interface.
        /// </summary>
        [ModelLevel(ModelLevel.ModelAndRuntime), DisplayName("Is Proxy Service"), Description("Determines if the interface represents the SCOM service interface."), ModelValue(false, NodeName = "proxyService"), Category("Model")]
        public bool IsProxyService
        {
            get
            {
                // The attribute is read at most once, defaulting to false when absent; afterwards
                // only the setter or FixIsProxyService changes the result.
                if (this.proxyServiceValue < 0)
                {
                    this.proxyServiceValue = XmlUtilities.GetAttribute(this.Element, Handler.GetValue<string>(473, Assembly.GetExecutingAssembly()), false) ? 1 : 0;
                }
                return this.proxyServiceValue == 1;
            }
            set
            {
                // The setter writes the XML attribute and updates the cached value, so the getter
                // returns the value just set.
                XmlUtilities.SetAttribute(this.Element, "proxyService", value.ToString().ToLowerInvariant());
                this.proxyServiceValue = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Sets the cached flag only; the XML attribute is not written, so the element can disagree
        /// with the getter.
        /// </summary>
        internal void FixIsProxyService(bool value)
        {
            this.proxyServiceValue = value ? 1 : 0;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the interface represents the service interface.
        /// </summary>
        [ModelLevel(ModelLevel.ModelAndRuntime), ModelValue(false, NodeName = "service"), DisplayName("Is Service"), Description("Determines if the interface represents the service interface."), Category("Model")]
        public bool IsService
        {
            get
            {
                if (this.serviceValue < 0)
                {
                    // Same single read as IsProxyService, defaulting to false.
                    this.serviceValue = XmlUtilities.GetAttribute(this.Element, Handler.GetValue<string>(2127, Assembly.GetExecutingAssembly()), false) ? 1 : 0;
                }
                return this.serviceValue == 1;
            }
            set
            {
                // As with IsProxyService, the cached value is refreshed along with the attribute.
                XmlUtilities.SetAttribute(this.Element, "service", value.ToString().ToLowerInvariant());
                this.serviceValue = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Changes only the cached flag, leaving the XML attribute as it is.
        /// </summary>
        internal void FixIsService(bool value)
        {
            this.serviceValue = value ? 1 : 0;
        }

        /// <summary>
        /// Gets or sets the full name of the class that implements a service interface (model
        /// attribute "implementationName"); null when not set.
        /// </summary>
        [ModelLevel(ModelLevel.ModelAndRuntime), DisplayName("Implementation Name"), Description("Defines the class that implements the service interface."), Category("Model")]
        public string ImplementationName
        {
            // Read from the element on every call, with no cache, so direct XML edits show up here
            // at once.
            get { return XmlUtilities.GetAttribute(this.Element, "implementationName", (string)null); }
            set { XmlUtilities.SetAttribute(this.Element, "implementationName", value); }
        }

        /// <summary>
        /// Gets the parent collection, if this is a collection interface.
        /// </summary>
        [Category("Model"), ModelLevel(ModelLevel.ModelAndRuntime), Description("Defines the parent collection, if this is a collection interface."), DisplayName("Collection")]
        public Set Set
        {
            get
            {
                return this.ModelParent as Set;
            }
        }

        /// <summary>
        /// Gets the node type.
        /// </summary>
        public override NodeType NodeType
        {
            get
            {
                return NodeType.Interface;
            }
        }

        #endregion

        /// <summary>
        /// Delegates to BaseType.GetFilePath with the project default namespace; Name and Namespace
        /// are null when the constructor found no type name.
        /// </summary>
        public string GetFilePath(string baseDirectory)
        {
            return BaseType.GetFilePath(Project.DefaultNamespace, Name, Namespace, baseDirectory, (string)null);
        }

        #region Static methods

        /// <summary>
        /// Creates the interface for an entity; the element comes from the project's document but
        /// this method does not attach it to any parent element.
        /// </summary>
        internal static Interface NewInterface(Entity parent, int index, string clrFullTypeName)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(3003, Assembly.GetExecutingAssembly()));
            }

            // Construction happens between Disable and Enable on the project's events controller,
            // so building the node does not run with events enabled.
            parent.Project.EventsController.Disable();
            
            XmlElement element = parent.Project.Element.OwnerDocument.CreateElement(Handler.GetValue<string>(1439, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3302, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3245, Assembly.GetExecutingAssembly()));
            // Written to the same attribute the constructor tries first, so the given type name is
            // the one that gets parsed.
            XmlUtilities.SetAttribute(element, Handler.GetValue<string>(1750, Assembly.GetExecutingAssembly()), clrFullTypeName);

            Interface node = new Interface(parent, index, element);

            parent.Project.EventsController.Enable();
            return node;
        }

        /// <summary>
        /// Same steps as the entity overload, with a set as the parent.
        /// </summary>
        internal static Interface NewInterface(Set parent, int index, string clrFullTypeName)
        {
            if (parent == null)
            {
                throw new ArgumentNullException(Handler.GetValue<string>(992, Assembly.GetExecutingAssembly()));
            }

            parent.Project.EventsController.Disable();
            
            XmlElement element = parent.Project.Element.OwnerDocument.CreateElement(Handler.GetValue<string>(1439, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3302, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3245, Assembly.GetExecutingAssembly()));
            XmlUtilities.SetAttribute(element, Handler.GetValue<string>(1750, Assembly.GetExecutingAssembly()), clrFullTypeName);

            Interface node = new Interface(parent, index, element);

            parent.Project.EventsController.Enable();
            return node;
        }

        #endregion
    }
}
