/*
 * Loads a property's child elements from its XML element, copies default error messages into it
 * when it declares none, and writes its attributes back out when the project is saved.
 * LoadChildNodes resets relations, renderers and rules before walking the children, so calling it
 * again on the same element starts from empty collections. MessagesLoaded only fills a message
 * list that is still empty after loading, taking copies from the first of ProjectEntity,
 * ProjectSet, ProjectEnumeration or UserType that is set. WriteAttributes reads most values
 * straight from the stored XML element and leaves out values that match a project or entity
 * default.
 */
using System;

namespace GalreTo.Model
{
    using System.Xml;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Drawing.Design;

    using GalreTo.Runtime;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Model.UI;
    using GalreTo.Model.Common;
    using GalreTo.Model.Common.Design;
    using GalreTo.Model.Common.Naming;

    using SemanticDesign = GalreTo.Model.CodeFluentSemanticDesign;

    // a property
    public partial class Property  : KeyNode<string>
                           , ITypedObject
                           , IMessageValue
                           , IPartTypedObject
                           , IRuleCollectionNode
                           , IDynamicDefaultValueProvider
    {
        // loads the children
        protected internal override void LoadChildNodes()
        {
            // Relations are built from the property type on first use; a reload starts over.
            _relations.Clear();
            _relationBuilt = false;
            // Renderers and rules get fresh collections rather than being cleared, so whatever an
            // earlier load produced is dropped.
            _uiRenderers = new RendererCollection(this);
            _rules = new RuleCollection(this);

            // Non-element children such as text or comments fail the cast and are skipped, as are
            // elements that Project.IsDesignEnabled turns off.
            foreach (XmlNode child in this.Element.ChildNodes)
            {
                XmlElement element = child as XmlElement;
                if (element == null || !Project.IsDesignEnabled(this.Project, element)) continue;
                
                // The element is classified with Property as the context, so the same element name
                // can map to a different node type under another parent.
                NodeType type = GetNodeType(element, NodeType.Property);

                switch (type)
                {
                    // Undefined, Layout and Documentation elements are accepted without loading
                    // anything, so they neither fail nor reach the default branch.
                    case NodeType.Undefined:
                        break;

                    case NodeType.Message:
                    case NodeType.Snippet:
                        // Messages and snippets are not kept on the property; they go to the
                        // entity's loader through the _entity field.
                        _entity.LoadMessageElement(element);
                        break;
                    // renderers
                    case NodeType.Renderer:
                        XmlElement rendererElement = element;
                        // Renderers and rules take their positions from two separate counter
                        // fields, post-incremented, so positions follow document order within each
                        // kind: two rules read in a row get consecutive _childNodeIndex values
                        // whatever renderers sit between them.
                        AddRenderer(rendererElement, _rendererIndex++);
                        break;

                    // rules
                    case NodeType.Rule:
                        XmlElement ruleElement = element;
                        AddRule(ruleElement, _childNodeIndex++);
                        break;
                        
                    case NodeType.Layout:
                        break;

                    case NodeType.Documentation:
                        break;
                    
                    default:
                        // Any other element kind is an error; the message carries the element's
                        // name and its opening tag only, since CloneNode(false) copies the element
                        // without its children, and node info comes from the XML line info.
                        Project.Throw(this.Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), MessageFormatter.Format(ExceptionMessages.InvalidProperty, element.Name, element.CloneNode(false).OuterXml)));
                        break;
                }
            }
            // Rules are sorted once, after every child has been added, so their final order comes
            // from RuleCollection's sort rather than from the order they were added.
            _rules.Sort();
        }

        // adds a rule
        private void AddRule(XmlElement ruleElement, int position)
        {
            // Each rule keeps this property as its owner, the position it was given and the
            // element it was read from.
            Rule rule = new Rule(this, position, ruleElement);
            _rules.Add(rule);
        }

        // adds a renderer
        private void AddRenderer(XmlElement rendererElement, int position)
        {
            // The cast to ITypedObject selects the Renderer constructor that takes a typed object.
            Renderer renderer = new Renderer((ITypedObject)this, position, rendererElement);
            _uiRenderers.Add(renderer);
            // The renderer loads its own children as soon as it is added, so its nested content is
            // complete before the next sibling of the property is read.
            renderer.LoadChildNodes();
        }

        // messages have been loaded
        protected internal override void MessagesLoaded()
        {
            // The base class finishes first, so Messages holds every message declared on the
            // property before the check below.
            base.MessagesLoaded();

            // Copies are made only when the property declares no message at all; a single declared
            // message blocks every copy.
            if (Messages.Count == 0)
            {
                // The sources are checked in order and only the first one that is set is used: an
                // entity wins over a set, a set over an enumeration, an enumeration over a user
                // type.
                if (ProjectEntity != null)
                {
                    foreach (Message message in ProjectEntity.Messages)
                    {
                        if (message.Class == Message.ErrorClass)
                        {
                            Message copy = message.Copy(this);
                            copy.IsAutoGenerated = true;
                            Messages.Add(copy);
                        }
                    }
                }
                else if (ProjectSet != null)
                {
                    // For a set, the messages come from its item entity and only delete-error ones
                    // are taken, then re-classed as ordinary error messages on the property.
                    foreach (Message message in ProjectSet.ItemEntity.Messages)
                    {
                        if (message.Class == Message.DeleteErrorClass)
                        {
                            Message copy = message.Copy(this);
                            copy.IsAutoGenerated = true;
                            copy.Class = Message.ErrorClass;
                            Messages.Add(copy);
                        }
                    }
                }
                else if (ProjectEnumeration != null)
                {
                    foreach (Message message in ProjectEnumeration.Messages)
                    {
                        if (message.Class == Message.ErrorClass)
                        {
                            // Enumeration messages are filtered on ErrorClass already, so setting
                            // Class to ErrorClass again leaves the class as it was.
                            Message copy = message.Copy(this);
                            copy.IsAutoGenerated = true;
                            copy.Class = Message.ErrorClass;
                            Messages.Add(copy);
                        }
                    }
                }
                else if (UserType != null)
                {
                    foreach (Message message in UserType.Messages)
                    {
                        if (message.Class == Message.ErrorClass)
                        {
                            Message copy = message.Copy(this);
                            copy.IsAutoGenerated = true;
                            Messages.Add(copy);
                        }
                    }
                }
            }
        }

        // the node type
        public override NodeType NodeType
        {
            get { return NodeType.Property; }
        }

        // overridden: Name
        public override string ModelId 
        {
            get 
            {
                // The unspecified property is identified by the fixed UnspecifiedPropertyName
                // instead of its Name.
                if (IsUnspecified) return UnspecifiedPropertyName;
                return Name;
            }
        }

        // indicates if this is the unspecified property type
        [Browsable(false)]
        public bool IsUnspecified
        {
            // The name attribute falls back to the element's local name, so an element whose tag
            // equals UnspecifiedPropertyName and that has no name attribute also counts as
            // unspecified.
            get { return XmlUtilities.GetAttribute(this.Element, SemanticDesign.ProgrammingLanguageNode.NameAttributeName, this.Element.LocalName) == Property.UnspecifiedPropertyName; }
        }

        // the declaring entity
        [Category("Model")]
        [DisplayName("Entity")]
        [Description("The declaring entity.")]
        [ModelLevel(ModelLevel.Compiler)]
        public Entity Entity
        {
            // The parent is cast and cached on first access; a ModelParent that is not an Entity
            // makes the cast throw.
            get { return _entity ?? (_entity = (Entity)this.ModelParent); }
        }
        // the relations
        [Description("The relations associated with this property. The order of items in the collection is important.")]
        [DisplayName("Relations")]
        [Category("Model")]
        [ModelLevel(ModelLevel.Database)]
        public RelationCollection Relations
        {
            get
            {
                // Returns the field as it stands; nothing here builds the relations, and
                // LoadChildNodes empties the collection.
                return _relations;
            }
        }
        // the relation type of the property
        internal RelationType RelationType
        {
            get
            {
                // With no relationType attribute, a computed property yields None and any other
                // yields Undefined; an attribute in the XML overrides both.
                RelationType relationType = RelationType.Undefined;
                if (this.IsComputed) relationType = RelationType.None;
                return XmlUtilities.GetAttribute(this.Element, "relationType", relationType);
            }
            set
            {
                // Writes on the unspecified property are ignored, so its element never receives a
                // relation type.
                if (this.IsUnspecified) return;
                XmlUtilities.SetAttribute(this.Element, SemanticDesign.Property.RelationTypeAttributeName, value.ToString());
            }
        }
        // writes the attributes
        protected override void WriteAttributes(XmlWriter writer, ProjectSaveOptions options)
        {
            // The name attribute is left out in free syntax, and isComputed is written only as
            // "true", never as "false".
            if (!IsFreeSyntax(options)) writer.WriteAttributeString(SemanticDesign.ProgrammingLanguageNode.NameAttributeName, this.Name);
            if (this.IsComputed) writer.WriteAttributeString(SemanticDesign.Property.IsComputedAttributeName, this.IsComputed.ToString().ToLowerInvariant());

            // The base attributes are written after name and isComputed, which fixes their order
            // in the saved XML.
            base.WriteAttributes(writer, options);

            // This attribute is written only when the value-type flag was specified and
            // IsValueType is not Unknown.
            if (_isValueTypeSpecified && this.IsValueType != UnknownBoolean.Unknown) writer.WriteAttributeString(SemanticDesign.Property.IsValueTypeAttributeName, _isValueTypeSpecified.ToString().ToLowerInvariant());
            WriteAttributeIfNotNull(writer, SemanticDesign.Property.RelationPrecedenceAttributeName, XmlUtilities.GetAttribute(this.Element, SemanticDesign.Property.RelationPrecedenceAttributeName, (string)null));

            string userTypeName = _userType != null ? _userType.Name : GetTypeName(this);

            // The type is written only when it differs from the project default, which is
            // DefaultKeyPropertyTypeName for keys and DefaultPropertyTypeName otherwise; for a
            // non-key property the type is still written when AutoPropertyTypeNameHint is
            // configured for its name, even if it equals the default.
            if (!this.IsKey)
            {
                if (userTypeName != this.Project.DefaultPropertyTypeName || AutoPropertyTypeNameHint.IsConfigured(this.Project, this.Name))
                    writer.WriteAttributeString(SemanticDesign.Property.TypeAttributeName, userTypeName);
            }
            else
            {
                if (userTypeName != this.Project.DefaultKeyPropertyTypeName)
                    writer.WriteAttributeString(SemanticDesign.Property.TypeAttributeName, userTypeName);
            }

            // A computed property with no relationType attribute reads back as None, which this
            // test skips, so saving does not add an attribute that loading would supply anyway.
            if (this.RelationType != RelationType.Undefined && (!this.IsComputed || this.RelationType != RelationType.None)) writer.WriteAttributeString(SemanticDesign.Property.RelationTypeAttributeName, this.RelationType.ToString());
            WriteAttributeIfNotNull(writer, SemanticDesign.Property.AliasAttributeName, XmlUtilities.GetAttribute(this.Element, SemanticDesign.Property.AliasAttributeName, (string)null));

            // Native and API type attributes are copied verbatim from the element, and only when
            // present.
            WriteAttributeIfNotNull(writer, SemanticDesign.Property.NativeTypeAttributeName, XmlUtilities.GetAttribute(this.Element, SemanticDesign.Property.NativeTypeAttributeName, (string)null));
            WriteAttributeIfNotNull(writer, SemanticDesign.Property.NativeTypeNameAttributeName, XmlUtilities.GetAttribute(this.Element, SemanticDesign.Property.NativeTypeNameAttributeName, (string)null));
            WriteAttributeIfNotNull(writer, SemanticDesign.Property.ApiTypeNameAttributeName, XmlUtilities.GetAttribute(this.Element, SemanticDesign.Property.ApiTypeNameAttributeName, (string)null));
            WriteAttributeIfNotNull(writer, SemanticDesign.Property.ApiTypeModuleAttributeName, XmlUtilities.GetAttribute(this.Element, SemanticDesign.Property.ApiTypeModuleAttributeName, (string)null));
            WriteAttributeIfNotNull(writer, SemanticDesign.Property.ApiTypeClassAttributeName, XmlUtilities.GetAttribute(this.Element, SemanticDesign.Property.ApiTypeClassAttributeName, (string)null));


            // Enforce falls back to the entity's DefaultPersistenceEnforce, so when that default
            // is true and the attribute is absent, "true" is still written.
            WriteAttributeIfTrue(writer, SemanticDesign.Property.EnforceAttributeName, XmlUtilities.GetAttribute(this.Element, SemanticDesign.Property.EnforceAttributeName, this.Entity.DefaultPersistenceEnforce));

            WriteAttributeIfNotNull(writer, SemanticDesign.Property.TableColumnAttributeName, XmlUtilities.GetAttribute(this.Element, SemanticDesign.Property.TableColumnAttributeName, (string)null));

            // These four persistence values are read through GetStringValue instead of straight
            // from the element.
            WriteAttributeIfNotNull(writer, SemanticDesign.Property.PersistenceSchemaAttributeName, this.GetStringValue(SemanticDesign.Property.PersistenceSchemaAttributeName, null));
            WriteAttributeIfNotNull(writer, SemanticDesign.Property.PersistenceViewAttributeName, this.GetStringValue(SemanticDesign.Property.PersistenceViewAttributeName, null));
            WriteAttributeIfNotNull(writer, SemanticDesign.Property.PersistenceContainerAttributeName, this.GetStringValue(SemanticDesign.Property.PersistenceContainerAttributeName, null));
            WriteAttributeIfNotNull(writer, SemanticDesign.Property.PersistenceContainerKeywordAttributeName, this.GetStringValue(SemanticDesign.Property.PersistenceContainerKeywordAttributeName, null));
            
            if (this.Indexes != null && this.Indexes.Length > 0)
            {
                // When the first index is the plain true flag, only indexed="true" is written and
                // any other index entries are not saved.
                if (this.Indexes[0].IsTrue)
                    writer.WriteAttributeString(SemanticDesign.Property.IndexedAttributeName, true.ToString().ToLowerInvariant());
                else
                {
                    // Entries are joined with ";", each being the prefixed and suffixed
                    // persistence name if it has one, otherwise the index name, with ":position"
                    // appended when the position is not zero; indexes A at 0 and B at 2 give
                    // "A;B:2". Starting from null keeps a separator off the first entry.
                    string indexAttribute = null;
                    foreach (PropertyIndex index in this.Indexes)
                    {
                        if (indexAttribute != null) indexAttribute += ";";
                        
                        if (!string.IsNullOrEmpty(index.PersistenceName))
                            indexAttribute += SemanticDesign.Property.IndexPersistenceNamePrefix + index.PersistenceName + SemanticDesign.Property.IndexPersistenceNameSuffix;
                        else indexAttribute += index.Name;
                        
                        if (index.Position != 0) indexAttribute += ":" + index.Position;
                    }
                    writer.WriteAttributeString(SemanticDesign.Property.IndexAttributeName, indexAttribute);
                }
            }

            // GetAttribute on XmlElement returns an empty string for a missing attribute; the
            // persistence cleanup value is preferred, the data cleanup value is the fallback, and
            // whichever is found is written under the data cleanup name.
            string cleanup = this.Element.GetAttribute(SemanticDesign.Property.PersistenceCleanupAttributeName);
            if (string.IsNullOrEmpty(cleanup)) cleanup = this.Element.GetAttribute(SemanticDesign.Property.DataCleanupAttributeName);
            if (!string.IsNullOrEmpty(cleanup)) writer.WriteAttributeString(SemanticDesign.Property.DataCleanupAttributeName, cleanup);
            else WriteAttributeIfNotNull(writer, SemanticDesign.Property.PersistenceCleanupPrefix, XmlUtilities.GetAttribute(this.Element, SemanticDesign.Property.PersistenceCleanupPrefix, (string)null));
            WriteAttributeIfNotNull(writer, SemanticDesign.Property.PersistenceCleanupRegexAttributeName, XmlUtilities.GetAttribute(this.Element, SemanticDesign.Property.PersistenceCleanupRegexAttributeName, (string)null));
            WriteAttributeIfNotNull(writer, SemanticDesign.Property.DataMappingXPathAttributeName, XmlUtilities.GetAttribute(this.Element, SemanticDesign.Property.DataMappingXPathAttributeName, (string)null));
            WriteAttributeIfNotNull(writer, SemanticDesign.Property.DataMappingNameAttributeName, XmlUtilities.GetAttribute(this.Element, SemanticDesign.Property.DataMappingNameAttributeName, (string)null));

            // An explicit persistence default value is written as is; without one, the plain
            // default value attribute is written under the persistence default value name.
            string persistenceDefaultValue = XmlUtilities.GetAttribute(this.Element, SemanticDesign.Property.PersistenceDefaultValueAttributeName, (string)null);
            if (persistenceDefaultValue != null)
                WriteAttributeIfNotNull(writer, SemanticDesign.Property.PersistenceDefaultValueAttributeName, XmlUtilities.GetAttribute(this.Element, SemanticDesign.Property.PersistenceDefaultValueAttributeName, (string)null));
            else
                WriteAttributeIfNotNull(writer, SemanticDesign.Property.PersistenceDefaultValueAttributeName, XmlUtilities.GetAttribute(this.Element, SemanticDesign.Property.DefaultValueAttributeName, (string)null));
            WriteAttributeIfNotNull(writer, SemanticDesign.Property.PersistenceTypeAttributeName, XmlUtilities.GetAttribute(this.Element, SemanticDesign.Property.PersistenceTypeAttributeName, (string)null));
            
            // Nullable is left out when the property is known to be a value type, even if the
            // element carries it.
            if(this.IsValueType != UnknownBoolean.True)
                WriteAttributeIfNotNull(writer, SemanticDesign.Property.NullableAttributeName, XmlUtilities.GetAttribute(this.Element, SemanticDesign.Property.NullableAttributeName, (string)null));
            // Optional and read-only are copied verbatim from the element when present.
            WriteAttributeIfNotNull(writer, SemanticDesign.Property.OptionalAttributeName, XmlUtilities.GetAttribute(this.Element, SemanticDesign.Property.OptionalAttributeName, (string)null));
            WriteAttributeIfNotNull(writer, SemanticDesign.Property.ReadOnlyAttributeName, XmlUtilities.GetAttribute(this.Element, SemanticDesign.Property.ReadOnlyAttributeName, (string)null));
        }
    }
}
