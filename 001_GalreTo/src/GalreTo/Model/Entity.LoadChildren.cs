/*
 * Loads an entity's child XML elements into its model collections and exposes entity-level flags
 * stored as XML attributes. LoadMethodsRulesViewsForms drives the load: it registers views first,
 * optionally ensures well-known methods, then walks each design-enabled child element and sends it
 * by node type to AddInstance, AddMethod, AddRule, HandleSnippetElement or MergeForm, reporting
 * any other element type through Project.Throw. The adders share per-entity index counters and
 * replace or merge entries whose key already exists. AddProperty keeps a running sort order,
 * defers embedded relations to the project's pending list, and maintains key, display,
 * collection-key and unique-constraint bookkeeping.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Xml;

using GalreTo.Runtime;
using GalreTo.Model.Persistence;
using GalreTo.Model.Code;
using GalreTo.Model.UI;
using GalreTo.Model.Common;

using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common.Design;
using SytaRa.License;

namespace GalreTo.Model
{
    /// <summary>
    /// Represents an entity complex type.
    /// </summary>
    public sealed partial class Entity : BaseType, IDynamicDefaultValueProvider, IRuleCollectionNode, IFormCollectionNode
    {
        /// <summary>
        /// Returns the first child element whose node type matches the view type and that
        /// View.IsViewElement accepts, registered through AddView. If no child qualifies, it falls
        /// back to View.CreateDefaultView. Unlike LoadViews, this does not check
        /// Project.IsDesignEnabled.
        /// </summary>
        internal View CreateDefaultView()
        {
            foreach (XmlNode child in Element)
            {
                XmlElement element = child as XmlElement;
                if (element == null)
                    continue;

                // NodeType.Property is passed as the default type for GetNodeType.
                NodeType nodeType = Node.GetNodeType(element, NodeType.Property);

                // The view type is compared as an int against the value Handler.GetValue returns
                // for 2626, the same value LoadViews and the main loader use.
                if ((int)nodeType == Handler.GetValue<int>(2626, Assembly.GetExecutingAssembly()) && View.IsViewElement(element))
                    return AddView(element);
            }

            return View.CreateDefaultView(this);
        }

        /// <summary>
        /// Registers every design-enabled child whose node type equals the view type, with no
        /// IsViewElement check. Views with the same name are merged by AddView rather than
        /// duplicated.
        /// </summary>
        void LoadViews()
        {
            foreach (XmlNode child in Element)
            {
                XmlElement element = child as XmlElement;
                if (element == null)
                    continue;

                if (!Project.IsDesignEnabled(Project, element))
                    continue;

                NodeType nodeType = Node.GetNodeType(element, NodeType.Property);

                if ((int)nodeType == Handler.GetValue<int>(2626, Assembly.GetExecutingAssembly()))
                    AddView(element);
            }
        }

        internal void LoadMethodsRulesViewsForms()
        {
            // Views are loaded here first, and the loop below skips view elements, so each view
            // element is registered only once.
            this.LoadViews();

            // Running this before user methods are read lets AddMethod find the system-defined
            // methods that share a signature key. It can then refuse an override unless
            // AllowDefaultMethodsOverride is set.
            if (!Project.DisableInference)
                Method.EnsureWellKnownMethods(this);

            foreach (XmlNode child in Element)
            {
                XmlElement element = child as XmlElement;
                if (element == null)
                    continue;

                if (!Project.IsDesignEnabled(Project, element))
                    continue;

                NodeType nodeType = Node.GetNodeType(element, NodeType.Property);
                int type = (int)nodeType;

                // Types at or below this threshold are accepted only if they are Property, the
                // view type (offset 0) or the type two above it (offset 2). Any other low type
                // falls through to the error below.
                if (type <= Handler.GetValue<int>(2944, Assembly.GetExecutingAssembly()))
                {
                    if (nodeType == NodeType.Property)
                        continue;

                    int viewOffset = type - Handler.GetValue<int>(2626, Assembly.GetExecutingAssembly());
                    if (viewOffset == 0 || viewOffset == 2)
                        continue;
                }
                else
                {
                    // Dispatch is by offset from a base value. For example, an element whose type
                    // is base + 10 goes to AddRule, base + 22 to MergeForm, and base + 12 or base
                    // + 13 to snippets. Offsets 0, 8, 14, 15, 20 and 21 are skipped silently.
                    switch (type - Handler.GetValue<int>(1557, Assembly.GetExecutingAssembly()))
                    {
                        case 0:
                        case 8:
                        case 14:
                        case 15:
                        case 20:
                        case 21:
                            continue;

                        case 2:
                            AddInstance(element);
                            continue;

                        case 7:
                            AddMethod(element);
                            continue;

                        case 10:
                            AddRule(element);
                            continue;

                        case 12:
                        case 13:
                            HandleSnippetElement(element);
                            continue;

                        case 22:
                            MergeForm(element);
                            continue;

                        // These offsets break out of the switch and reach the unsupported-element
                        // error below.
                        case 1:
                        case 3:
                        case 4:
                        case 5:
                        case 6:
                        case 9:
                        case 11:
                        case 16:
                        case 17:
                        case 18:
                        case 19:
                            break;

                        default:
                            // Outside the listed offsets, one specific type value is skipped;
                            // every other type is reported as an error.
                            if (type == Handler.GetValue<int>(593, Assembly.GetExecutingAssembly()))
                                continue;
                            break;
                    }
                }

                // CloneNode(false) copies the element with its attributes but without children, so
                // the message shows only the start tag rather than the whole subtree.
                Project.Throw(Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), string.Format(Handler.GetValue<string>(1968, Assembly.GetExecutingAssembly()), element.Name, element.CloneNode(false).OuterXml)));
            }

            // Sorting happens once, after every child has been added, so the insertion order of
            // the loop does not matter.
            this.Rules.Sort();
            this.Properties.Sort();

            // The second call supplies any well-known methods that user-declared elements did not
            // replace.
            if (!Project.DisableInference)
                Method.EnsureWellKnownMethods(this);

            // Methods are sorted after the second EnsureWellKnownMethods so that inferred methods
            // are ordered along with declared ones.
            this.Methods.Sort();
        }

        /// <summary>
        /// Determines if the default value is used, by default, when persisting properties.
        /// </summary>
        [ModelValueAttribute(true, NodeName = "defaultUsePersistenceDefaultValue")]
        [ModelLevelAttribute(ModelLevel.Project)]
        [Description("Determines if the default value is used, by default, when persisting properties.")]
        [DisplayName("Default Use Persistence Default Value")]
        [Category("Persistence")]
        public bool DefaultMustUsePersistenceDefaultValue
        {
            // The attribute is read with the project's setting as the default, or true when there
            // is no project. The setter writes a lowercase "true" or "false".
            get { return XmlUtilities.GetAttribute((XmlNode)Element, Handler.GetValue<string>(750, Assembly.GetExecutingAssembly()), Project != null ? Project.DefaultMustUsePersistenceDefaultValue : true); }
            set { XmlUtilities.SetAttribute((XmlNode)Element, "defaultUsePersistenceDefaultValue", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Determines if a SearchAll method will be inferred automatically for this entity.
        /// </summary>
        [ModelValueAttribute(DefaultValuePath = "Project.Default{0}", NodeName = "createSearchAllMethod")]
        [ModelLevelAttribute((ModelLevel)1)]
        [Description("Determines if a SearchAll method will be inferred automatically for this entity.")]
        [DisplayName("Create SearchAll Method")]
        [Category("Persistence")]
        public bool MustCreateSearchAllMethod
        {
            // When there is no project the default is false, unlike the neighbouring flags, which
            // default to true.
            get { return XmlUtilities.GetAttribute((XmlNode)Element, Handler.GetValue<string>(151, Assembly.GetExecutingAssembly()), Project != null ? Project.DefaultMustCreateSearchAllMethod : false); }
            set { XmlUtilities.SetAttribute((XmlNode)Element, "createSearchAllMethod", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Determines if default inferred methods (LoadAll, Load, etc...) can be redeclared.
        /// </summary>
        [ModelValueAttribute(DefaultValuePath = "Project.{0}")]
        [ModelLevelAttribute(ModelLevel.Project)]
        [Description("Determines if default inferred methods (LoadAll, Load, etc...) can be redeclared.")]
        [DisplayName("Allow Default Methods Override")]
        [Category("Production")]
        public bool AllowDefaultMethodsOverride
        {
            // The default comes from the project's AllowDefaultMethodsOverride, or true without a
            // project. AddMethod checks the new method's own flag, not this one.
            get { return XmlUtilities.GetAttribute((XmlNode)Element, Handler.GetValue<string>(1062, Assembly.GetExecutingAssembly()), Project != null ? Project.AllowDefaultMethodsOverride : true); }
            set { XmlUtilities.SetAttribute((XmlNode)Element, "allowDefaultMethodsOverride", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Determines if derived properties can be declared.
        /// </summary>
        [ModelValueAttribute(DefaultValuePath = "Project.{0}")]
        [ModelLevelAttribute(ModelLevel.Project)]
        [Description("Determines if derived properties can be declared.")]
        [DisplayName("Allow Derived Properties")]
        [Category("Production")]
        public bool AllowDerivedProperties
        {
            // The default comes from the project's AllowDerivedProperties, or true without a
            // project.
            get { return XmlUtilities.GetAttribute((XmlNode)Element, Handler.GetValue<string>(1981, Assembly.GetExecutingAssembly()), Project != null ? Project.AllowDerivedProperties : true); }
            set { XmlUtilities.SetAttribute((XmlNode)Element, "allowDerivedProperties", value.ToString().ToLowerInvariant()); }
        }

        /// <summary>
        /// Rules are appended without a duplicate check. The post-increment gives each rule its
        /// load position as its index.
        /// </summary>
        void AddRule(XmlElement element)
        {
            Rule rule = new Rule(this, ruleIndex++, element);

            Rules.Add(rule);
        }

        /// <summary>
        /// A form whose Name already exists is merged into the existing form, and the new Form
        /// object is discarded. formIndex still advances either way.
        /// </summary>
        void MergeForm(XmlElement element)
        {
            Form node = new Form(this, formIndex++, element);

            var formExist = forms[node.Name];

            if (formExist != null)
            {
                formExist.Merge(node);
            }
            else
            {

                forms.Add(node);
            }
        }

        /// <summary>
        /// When a view with the same name exists, the new view is merged into it and not added. The
        /// returned node is the new, unadded one, which CreateDefaultView passes on to its caller.
        /// </summary>
        View AddView(XmlElement element)
        {
            View node = new View(this, viewIndex++, element);

            View viewExist = Views[node.Name];
            if (viewExist == null)
                Views.Add(node);
            else
                viewExist.MergeView(node);

            return node;
        }
        /// <summary>
        /// A later instance with the same EntityKey replaces the earlier one. An instance with a
        /// null EntityKey is always appended.
        /// </summary>
        void AddInstance(XmlElement element)
        {
            Instance node = new Instance(this, instanceIndex++, element, true);
            Instance existingInstance = null;
            if (node.EntityKey != null)
                existingInstance = Instances[node.EntityKey];

            if (existingInstance != null)
                Instances.Remove(existingInstance);

            Instances.Add(node);
        }

        /// <summary>
        /// Methods are keyed by SignatureKey, so a redeclared signature replaces the earlier
        /// method. A system-defined method may only be replaced when the new method allows
        /// default-method override.
        /// </summary>
        Method AddMethod(XmlElement element)
        {
            Method method = new Method(this, methodIndex++, element);

            Method m = Methods[method.SignatureKey];

            if (m != null)
            {
                // If Project.Throw returns instead of throwing, execution continues, and the
                // existing method is still removed and replaced.
                if (m.IsSystemDefined && !method.AllowDefaultMethodsOverride)
                    Project.Throw(Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), string.Format(Handler.GetValue<string>(2858, Assembly.GetExecutingAssembly()), m.Name, ClrFullTypeName)));

                Methods.Remove(m);
            }

            Methods.Add(method);

            return method;
        }

        /// <summary>
        /// A null or whitespace-only body is ignored. Otherwise a new element is built in the
        /// entity's owner document with the same prefix and namespace either way. raiseEvent only
        /// picks the local name, which HandleSnippetElement later compares to decide the flag it
        /// passes to Method.CreateSnippet.
        /// </summary>
        internal void HandleSnippetText(string body, string bodyDeclaringType, bool raiseEvent, XmlElement element)
        {
            if (body == null)
                return;

            if (body.Trim().Length == 0)
                return;

            XmlElement newElement;

            if (raiseEvent)
                newElement = Element.OwnerDocument.CreateElement(Handler.GetValue<string>(1439, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(904, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3245, Assembly.GetExecutingAssembly()));
            else
                newElement = Element.OwnerDocument.CreateElement(Handler.GetValue<string>(1439, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3397, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3245, Assembly.GetExecutingAssembly()));

            // The source element's attributes are copied first, so the body and declaring-type
            // attributes set next take precedence over copies with the same name.
            XmlUtilities.MergeAttributes(element, newElement);

            XmlUtilities.SetAttribute((XmlNode)newElement, Handler.GetValue<string>(1243, Assembly.GetExecutingAssembly()), body);

            if (!string.IsNullOrEmpty(bodyDeclaringType))
                XmlUtilities.SetAttribute((XmlNode)newElement, Handler.GetValue<string>(2406, Assembly.GetExecutingAssembly()), bodyDeclaringType);

            HandleSnippetElement(newElement);
        }

        /// <summary>
        /// The first attribute on the element is forced to "false" before Body.BodyTransform runs.
        /// A null body name is reported as an error, and no method is created.
        /// </summary>
        internal void HandleSnippetElement(XmlElement element)
        {
            XmlUtilities.SetAttribute(element, Handler.GetValue<string>(2863, Assembly.GetExecutingAssembly()), false.ToString().ToLowerInvariant());
            string bodyName = Body.BodyTransform(Project, element, Handler.GetValue<string>(1243, Assembly.GetExecutingAssembly()), true, false, Project.DefaultNamespace);
            if (bodyName == null)
            {
                Project.Throw(Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), string.Format(Handler.GetValue<string>(3123, Assembly.GetExecutingAssembly()), element.OuterXml)));
                return;
            }

            // An explicit key taken from the element is preferred. When Nullify yields null, the
            // key is derived from the body name instead.
            var key = ConvertUtilities.Nullify(XmlUtilities.GetAttribute((XmlNode)element, Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), (string)null), true);

            if (key == null)
                key = Handler.GetValue<string>(94, Assembly.GetExecutingAssembly()) + Crc32.Compute(bodyName);

            // The declaring type falls back to a fixed default when the attribute is absent. The
            // boolean argument is true only when the element's local name matches the raiseEvent
            // form built by HandleSnippetText.
            Method m = Method.CreateSnippet(this, methodIndex++, key, bodyName, XmlUtilities.GetAttribute((XmlNode)element, Handler.GetValue<string>(2406, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(123, Assembly.GetExecutingAssembly())), element.LocalName == Handler.GetValue<string>(904, Assembly.GetExecutingAssembly()), element);

            // Only namespace-qualified attributes are carried over to the method's element;
            // unqualified ones are left behind.
            foreach (XmlAttribute attribute in element.Attributes)
                if (!string.IsNullOrEmpty(attribute.NamespaceURI))
                    XmlUtilities.SetAttribute((XmlNode)m.Element, attribute.LocalName, attribute.NamespaceURI, attribute.Value);

            // Unlike AddMethod, a snippet replaces any method with the same SignatureKey, with no
            // check for system-defined methods.
            Method methodExist = Methods[m.SignatureKey];
            if (methodExist != null)
                Methods.Remove(methodExist);

            Methods.Add(m);
        }

        /// <summary>
        /// An interface whose ClrFullTypeName cannot be resolved is reported and not added.
        /// Accepted interfaces are registered both on the entity and in the project-wide
        /// collection.
        /// </summary>
        void AddInterface(XmlElement element, int id)
        {
            Interface iface = new Interface(this, id, element);

            if (iface.ClrFullTypeName == null)
            {
                Project.Throw(Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), string.Format(Handler.GetValue<string>(1885, Assembly.GetExecutingAssembly()), element.OuterXml)));
                return;
            }

            Interfaces.Add(iface);
            Project.Interfaces.Add(iface);
        }

        /// <summary>
        /// The renderer is added to the entity's collection before its own child nodes are loaded.
        /// </summary>
        void AddRenderer(XmlElement element, int id)
        {
            Renderer renderer = new Renderer(this, id, element);

            renderers.Add(renderer);

            renderer.LoadChildNodes();
        }

        /// <summary>
        /// Same as AddRenderer, but the renderer goes into SetRenderers.
        /// </summary>
        void AddSetRenderer(XmlElement element, int id)
        {
            Renderer renderer = new Renderer(this, id, element);

            SetRenderers.Add(renderer);

            renderer.LoadChildNodes();
        }

        /// <summary>
        /// Returns false for any relation type other than Embedded, so AddProperty goes on to build
        /// an ordinary Property. ComputeTypeCache may rewrite userType through its ref parameter,
        /// and the rewritten value is what the simple-type check and the Embedding use.
        /// </summary>
        bool TryAddInflationProperty(int id, XmlElement element)
        {
            RelationType relationType = XmlUtilities.GetAttribute<RelationType>((XmlNode)element, Handler.GetValue<string>(1190, Assembly.GetExecutingAssembly()), RelationType.Undefined);
            if (relationType != RelationType.Embedded)
                return false;

            string userType = XmlUtilities.GetAttribute((XmlNode)element, Handler.GetValue<string>(870, Assembly.GetExecutingAssembly()), (string)null);

            System.Data.DbType dbType;
            GalreTo.Runtime.UI.UIType uiType;
            UserType up;
            bool? nullable;
            Property.ComputeTypeCache(Project, this, false, ref userType, out dbType, out uiType, out up, out nullable);

            // Embedding a simple CLR type is rejected. Because the method then returns false,
            // AddProperty continues with an ordinary Property if Project.Throw returns.
            if (Property.IsClrSimpleTypeName(userType))
            {
                Project.Throw(Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), string.Format(Handler.GetValue<string>(518, Assembly.GetExecutingAssembly()), userType, element.OuterXml)));
                return false;
            }

            // The embedded relation waits in the project's pending list until every entity exists;
            // AdjustRelationsForProperties then copies the target's properties into this entity.
            var ip = new Embedding(this, element, userType, id);
            // The embedded name comes from the name attribute, falling back to the element's local
            // name, and also serves as the embedding's namespace.
            ip.EmbeddedName = XmlUtilities.GetAttribute((XmlNode)element, Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), element.LocalName);
            ip.Namespace = ip.EmbeddedName;
            ip._properties.AddRange(ConvertUtilities.SplitToList<string>(XmlUtilities.GetAttribute((XmlNode)element, Handler.GetValue<string>(1110, Assembly.GetExecutingAssembly()), (string)null)));

            Project.pendingEntityItems.Add(ip);

            return true;
        }

        /// <summary>
        /// Ambient parameters are appended in load order, each with the next parameterIndex value.
        /// </summary>
        void AddAmbientParameter(XmlElement element)
        {
            MethodParameter parameter = new MethodParameter(this, parameterIndex++, element);

            AmbientParameters.Add(parameter);
        }

        /// <summary>
        /// Sort order trace with step S: an embedding taken at order N leaves the next order at
        /// N+2S, while an ordinary property at N leaves it at N+S. A duplicate property name is
        /// reported, and the order counter does not advance.
        /// </summary>
        internal void AddProperty(XmlElement element)
        {
            if (TryAddInflationProperty(_propertySortOrder, element))
            {
                _propertySortOrder += ModelConstants.DefaultSortOrderStep * 2;
                return;
            }

            var property = new Property(this, _propertySortOrder, element);

            if (Properties[property.Name] != null)
            {
                Project.Throw(Project, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), string.Format(Handler.GetValue<string>(499, Assembly.GetExecutingAssembly()), property.Name, ClrFullTypeName)));
                return;
            }

            // For an existing CLR type, the property must exist on ExistingType under the binding
            // flags fetched from Handler, or it is reported. The provisional Property is removed
            // from ChildNodes and rebuilt with the reflected PropertyInfo.
            if (IsExisting)
            {
                PropertyInfo pi = ExistingType.GetProperty(property.Name, (BindingFlags)Handler.GetValue<int>(2060, Assembly.GetExecutingAssembly()));
                if (pi == null)
                {

                    Project.Throw(Project, new CodeFluentException(Node.CreateNodeInfo(property, element as IXmlLineInfo), string.Format(Handler.GetValue<string>(1739, Assembly.GetExecutingAssembly()), property.Name, ClrFullTypeName)));
                    return;
                }

                ChildNodes.RecursiveRemoveNode(property);

                property = new Property(this, _propertySortOrder, element, pi);
            }
            else if (ExistingBaseType != null)
            {
                PropertyInfo pi = ExistingBaseType.GetProperty(property.Name, (BindingFlags)Handler.GetValue<int>(2060, Assembly.GetExecutingAssembly()));
                if (pi != null)
                {

                    ChildNodes.RecursiveRemoveNode(property);

                    property = new Property(this, _propertySortOrder, element, pi);
                }
            }

            _propertySortOrder += ModelConstants.DefaultSortOrderStep;
            Properties.Add(property);

            // Blob metadata properties are added right after their owner property, so they land
            // later in Properties than the owner.
            CreateBinaryLargeObjectMetaDataProperties(property);

            if (property.IsKey)
                KeyProperties.Add(property);

            // When several properties are comparers, the last one loaded becomes the display
            // property.
            if (property.IsComparer)
                _displayProperty = property;

            if (property.IsCollectionKey)
                AddCollectionKeyProperty(property);

            // Properties are grouped by constraint name in _uniqueConstraints. PersistenceName is
            // overwritten by each contributing property, so the last one wins, and each property's
            // position is recorded before it is added.
            if (property.UniqueConstraints != null)
                foreach (UniqueConstraint constraint in property.UniqueConstraints)
                {
                    PropertyCollection properties = (PropertyCollection)this._uniqueConstraints[constraint.Name];
                    if (properties == null)
                    {
                        properties = new PropertyCollection(null, false);

                        this._uniqueConstraints.Add(constraint.Name, properties);
                    }

                    properties.PersistenceName = constraint.PersistenceName;
                    properties.SetUniqueConstraintPosition(property, constraint.Position);

                    properties.Add(property);
                }

            // A type-unique property gets its own group under a name derived from the property.
            // The group is flagged IsTypeUniqueConstraint when it is first created.
            if (property.IsTypeUnique)
            {
                string usconstraintname = Constraint.GetDefaultNameFromProperty(property, true);
                PropertyCollection properties = (PropertyCollection)this._uniqueConstraints[usconstraintname];
                if (properties == null)
                {
                    properties = new PropertyCollection(null, false);
                    properties.IsTypeUniqueConstraint = true;

                    this._uniqueConstraints.Add(usconstraintname, properties);
                }

                properties.Add(property);
            }
        }

        /// <summary>
        /// Rebuilt on every call from the current Properties, grouping each property under every
        /// index it declares. Names are compared case-insensitively with the current culture, so
        /// indexes named "IX_A" and "ix_a" land in one collection. PersistenceName follows the last
        /// contributing property.
        /// </summary>
        internal IEnumerable GetIndexes()
        {
            Hashtable htindexes = new Hashtable(StringComparer.CurrentCultureIgnoreCase);

            foreach (Property property in Properties)
                if (property.Indexes != null)
                    foreach (PropertyIndex index in property.Indexes)
                    {
                        PropertyCollection properties = (PropertyCollection)htindexes[index.Name];
                        if (properties == null)
                        {
                            properties = new PropertyCollection(null, false);
                            htindexes.Add(index.Name, properties);
                        }

                        properties.PersistenceName = index.PersistenceName;
                        properties.SetUniqueConstraintPosition(property, index.Position);

                        properties.Add(property);
                    }

            return htindexes;
        }

        /// <summary>
        /// Does nothing when the project disables inference. For each metadata flag set on the
        /// property, it builds the matching metadata property and removes any existing property
        /// with that name before adding it. Calling it again for the same property therefore
        /// replaces entries rather than duplicating them.
        /// </summary>
        internal void CreateBinaryLargeObjectMetaDataProperties(Property property)
        {
            if (property.Project != null && property.Project.DisableInference)
                return;

            Property metaProperty;

            if ((property.BinaryLargeObjectMetaDatas & BinaryLargeObjectMetaDatas.FileName) != 0)
            {
                metaProperty = MetaDataProperty.CreateFileNameProperty(property);
                this.Properties.RemoveKey(metaProperty.Name);
                this.Properties.Add(metaProperty);
            }

            if ((property.BinaryLargeObjectMetaDatas & BinaryLargeObjectMetaDatas.ContentType) != 0)
            {
                metaProperty = MetaDataProperty.CreateContentTypeProperty(property);
                this.Properties.RemoveKey(metaProperty.Name);
                this.Properties.Add(metaProperty);
            }

            // This flag, and the two masks further down, are tested with int values fetched from
            // Handler rather than named enum members.
            if (((int)property.BinaryLargeObjectMetaDatas & Handler.GetValue<int>(2950, Assembly.GetExecutingAssembly())) != 0)
            {
                metaProperty = MetaDataProperty.CreateAttributesProperty(property);
                this.Properties.RemoveKey(metaProperty.Name);
                this.Properties.Add(metaProperty);
            }

            if ((property.BinaryLargeObjectMetaDatas & BinaryLargeObjectMetaDatas.Size) != 0)
            {
                metaProperty = MetaDataProperty.CreateSizeProperty(property);
                this.Properties.RemoveKey(metaProperty.Name);
                this.Properties.Add(metaProperty);
            }

            if ((property.BinaryLargeObjectMetaDatas & BinaryLargeObjectMetaDatas.LastWriteTimeUtc) != 0)
            {
                metaProperty = MetaDataProperty.CreateLastWriteTimeUtcProperty(property);
                this.Properties.RemoveKey(metaProperty.Name);
                this.Properties.Add(metaProperty);
            }

            if (((int)property.BinaryLargeObjectMetaDatas & Handler.GetValue<int>(1557, Assembly.GetExecutingAssembly())) != 0)
            {
                metaProperty = MetaDataProperty.CreateLastAccessTimeUtcProperty(property);
                this.Properties.RemoveKey(metaProperty.Name);
                this.Properties.Add(metaProperty);
            }

            if (((int)property.BinaryLargeObjectMetaDatas & Handler.GetValue<int>(775, Assembly.GetExecutingAssembly())) != 0)
            {
                metaProperty = MetaDataProperty.CreateCreationTimeUtcProperty(property);
                this.Properties.RemoveKey(metaProperty.Name);
                this.Properties.Add(metaProperty);
            }
        }

        /// <summary>
        /// Gets the node type.
        /// </summary>
        public override NodeType NodeType
        {
            // Always Entity, regardless of the XML element's content.
            get { return NodeType.Entity; }
        }
    }
}
