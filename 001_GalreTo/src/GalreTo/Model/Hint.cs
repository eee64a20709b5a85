/*
 * Defines an abstract model node for hints, backed by an XML element. Its type is read lazily from
 * the element's "type" attribute, and its ModelId, DisplayName and INamedObject.Name are all built
 * from that type. The static factories create the project's hint collection, filled with defaults
 * by AutoPropertyTypeNameHint. They also build new hints on fresh elements from the project's
 * owner document. HintCollection is the child-node list type that holds these hints.
 */
namespace GalreTo.Model {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Reflection;
    using System.Xml;
    
    using GalreTo.Model.Common.Naming;
    using GalreTo.Runtime.Utilities;
    
    
    /// <summary>
    /// The debugger shows DisplayName, which by default is the same string as ModelId.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    public abstract class Hint : Node, IDisplayNamedObject, INamedObject {
        
        internal const string ElementNameValue = "hint";
        
        private HintType _hintType;
        
        internal Hint(Node parent, int index, XmlElement element) : 
                base(parent, index, element) {
        }
        
        /// <summary>
        /// Hints never carry messages; this returns false for every subclass unless overridden
        /// again.
        /// </summary>
        protected internal override bool CanHaveMessages {
            get {
                return false;
            }
        }
        
        public override string ElementName {
            get {
                return ElementNameValue;
            }
        }
        
        /// <summary>
        /// Subclasses can override this; the explicit INamedObject.Name below returns whatever this
        /// yields.
        /// </summary>
        [Category("Document Object Model")]
        public virtual string DisplayName {
            get {
                return this.ModelId;
            }
        }
        
        /// <summary>
        /// Joins the hint type's enum name, a string read from SytaRa.License.Handler and
        /// ModelIndex; reading HintType here may trigger the lazy attribute parse.
        /// </summary>
        public override string ModelId {
            get {
                return string.Concat(this.HintType, SytaRa.License.Handler.GetValue<string>(1737, Assembly.GetExecutingAssembly()), this.ModelIndex);
            }
        }
        
        public override NodeType NodeType {
            get {
                return NodeType.Hint;
            }
        }
        
        /// <summary>
        /// A null element and a missing "type" attribute both fall back to AutoPropertyTypeName.
        /// </summary>
        internal static HintType GetHintType(XmlElement element) {
            if ((element == null)) {
                return HintType.AutoPropertyTypeName;
            }
            return XmlUtilities.GetAttribute<HintType>(element, "type", HintType.AutoPropertyTypeName);
        }
        
        [Category("Model")]
        public HintType HintType {
            get {
                // Undefined marks the cache as unfilled; while the field holds it, each read
                // parses the element again.
                if ((this._hintType == HintType.Undefined)) {
                    this._hintType = Hint.GetHintType(this.Element);
                }
                return this._hintType;
            }
        }
        
        /// <summary>
        /// The collection is owned by the project and filled with default entries before it is
        /// returned; capacity is only passed through.
        /// </summary>
        internal static HintCollection CreateHints(Project project, int capacity) {
            HintCollection hints = new HintCollection(project);
            AutoPropertyTypeNameHint.WriteDefaultAutoPropertyTypeNames(project, hints, capacity);
            return hints;
        }
        
        internal static Hint CreateHint(Project project, Node parent, int index, HintType hintType) {
            if ((project == null)) {
                throw new ArgumentNullException("project");
            }
            if ((parent == null)) {
                throw new ArgumentNullException("parent");
            }
            // The new element is created from the project element's OwnerDocument, so a project
            // element without one is rejected.
            if ((project.Element.OwnerDocument == null)) {
                throw new ArgumentException(null, "project");
            }
            // The three-string CreateElement overload takes prefix, local name and namespace URI.
            // The element is created but not appended to any parent here.
            XmlElement emptyElement = project.Element.OwnerDocument.CreateElement(SytaRa.License.Handler.GetValue<string>(1439, Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(6, Assembly.GetExecutingAssembly()), SytaRa.License.Handler.GetValue<string>(3245, Assembly.GetExecutingAssembly()));
            XmlUtilities.SetAttribute(emptyElement, "type", hintType.ToString());
            // Whatever hintType is requested, the object built is an AutoPropertyTypeNameHint; the
            // requested type only reaches the "type" attribute.
            Hint result = new AutoPropertyTypeNameHint(parent, index, emptyElement);
            return result;
        }
        
        string GalreTo.Model.Common.Naming.INamedObject.Name {
            get {
                return this.DisplayName;
            }
        }
    }
    
    /// <summary>
    /// The internal constructor means only this assembly creates these lists, as CreateHints does
    /// for a project.
    /// </summary>
    [TypeConverter(typeof(GalreTo.Runtime.Design.CollectionTypeConverter))]
    public sealed class HintCollection : ChildNodeList<Hint> {
        
        internal HintCollection(Node owner) : 
                base(owner) {
        }
    }
}
