/*
 * Loads a project's model from its XML element and merges override XML into a model document.
 * Parse runs a fixed series of import steps. It makes three passes over the project element's
 * children: the first registers user types, hints, cultures and messages; the second registers
 * stores, producers and type nodes; the third registers rules, classes, managements and
 * applications. Between and after the passes it runs inference, table, view and procedure
 * building. MergeAttributesOfNodesWithoutMatch walks a source element tree recursively. It finds a
 * matching target element for each node, copies attributes through MergeAttributes and
 * IsNamespaceValid, and appends unmatched subtrees. The store, user type and rule helpers share
 * the project's running index counters.
 */
namespace GalreTo.Model
{
    using SytaRa.License;
    using GalreTo.Model;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Resources;
    using GalreTo.Model.Common;
    using GalreTo.Runtime;
    using System.Xml;
    using GalreTo.Runtime.Utilities;
    using System.Collections;
    using System.ComponentModel.Design;
    using System.Reflection;
    using GalreTo.Model.Packaging;
    using GalreTo.Model.Common.Design;
    using GalreTo.Model.Common.Naming;
    using StringCollection = System.Collections.Specialized.StringCollection;
    using LicenseHandler = SytaRa.License.Handler;
    using System.Xml.Serialization;
    using System.Diagnostics;
    using GalreTo.Model.UI;
    using System.Linq;

    public sealed partial class Project : Node, IDynamicDefaultValueProvider, IDisplayNamedObject, IServiceContainer
    {
        /// <summary>
        /// Returns true only when no target match was found for the element, which tells the caller
        /// to append the whole element as a new child. Returns false when the element was merged
        /// into a match, or when its looked-up boolean attribute (default true) is false, so it is
        /// neither merged nor appended. The nt argument only matters at the top call, because
        /// recursive calls pass NodeType.Undefined.
        /// </summary>
        private static bool MergeAttributesOfNodesWithoutMatch(Project project, XmlElement copyToElement, XmlElement attributesFromElementHavingNoMatchToMerge, bool defaultMergeAppend, NodeType nt)
        {
            project.OnLoadingEvent(ProjectLogEntryKind.Trace, LicenseHandler.GetValue<string>(2843, Assembly.GetExecutingAssembly()) + attributesFromElementHavingNoMatchToMerge.Name + LicenseHandler.GetValue<string>(1594, Assembly.GetExecutingAssembly()));

            // A false value here opts the element out entirely, so its subtree is dropped rather
            // than merged or appended.
            if (!XmlUtilities.GetAttribute(attributesFromElementHavingNoMatchToMerge, LicenseHandler.GetValue<string>(2400, Assembly.GetExecutingAssembly()), LicenseHandler.GetValue<string>(3245, Assembly.GetExecutingAssembly()), true))
                return false;

            // type stays Undefined for elements outside the looked-up namespace, so
            // MergeAttributes then applies only the type-independent attribute filtering.
            XmlElement childNode = null;
            NodeType type = NodeType.Undefined;

            // Elements outside the looked-up namespace are matched by name, or by the
            // virtual-namespace lookup below, rather than by per-type rules.
            if (attributesFromElementHavingNoMatchToMerge.NamespaceURI != LicenseHandler.GetValue<string>(3245, Assembly.GetExecutingAssembly()))
            {
                // Unqualified elements under a project are read as entities by default. An entity
                // or enumeration that carries the namespace attribute is looked up by a qualified
                // name made of that namespace, a looked-up separator and its local name.
                if (string.IsNullOrEmpty(attributesFromElementHavingNoMatchToMerge.NamespaceURI) && nt == NodeType.Project)
                {
                    NodeType nodeType = GetNodeType(attributesFromElementHavingNoMatchToMerge, NodeType.Entity);

                    if (nodeType == NodeType.Entity || nodeType == NodeType.Enumeration)
                    {
                        string virtualTypeNamespace = XmlUtilities.GetAttribute<string>(attributesFromElementHavingNoMatchToMerge, LicenseHandler.GetValue<string>(2648, Assembly.GetExecutingAssembly()), null);

                        if (virtualTypeNamespace != null)
                        {
                            childNode = BaseType.FindElement(project, project.Part, nodeType, NodeType.Entity, copyToElement, attributesFromElementHavingNoMatchToMerge, virtualTypeNamespace + LicenseHandler.GetValue<string>(635, Assembly.GetExecutingAssembly()) + attributesFromElementHavingNoMatchToMerge.LocalName);
                        }
                    }
                }

                // When the flag below is false (its default is the project's DefaultMergeAppend),
                // the first target child with the same local name and namespace is used as the
                // match. When it is true, childNode stays null, so the element is appended as new.
                if (childNode == null)
                {
                    if (!XmlUtilities.GetAttribute(attributesFromElementHavingNoMatchToMerge, LicenseHandler.GetValue<string>(1820, Assembly.GetExecutingAssembly()), LicenseHandler.GetValue<string>(3245, Assembly.GetExecutingAssembly()), project.DefaultMergeAppend))
                    {
                        childNode = (XmlElement)copyToElement[attributesFromElementHavingNoMatchToMerge.LocalName, attributesFromElementHavingNoMatchToMerge.NamespaceURI];
                    }
                }
            }
            else
            {
                // Elements in the looked-up namespace are matched according to their node type. A
                // type not listed in the switch leaves childNode null, so the element is appended.
                type = GetNodeType(attributesFromElementHavingNoMatchToMerge, NodeType.Undefined);

                switch (type)
                {
                    case NodeType.Message:
                        // Messages must agree on three looked-up attributes to count as the same
                        // message.
                        childNode = Node.FindElementWithSameAttributes(copyToElement, attributesFromElementHavingNoMatchToMerge, type, NodeType.Undefined,
                            LicenseHandler.GetValue<string>(2802, Assembly.GetExecutingAssembly()),
                            LicenseHandler.GetValue<string>(2587, Assembly.GetExecutingAssembly()),
                            LicenseHandler.GetValue<string>(1653, Assembly.GetExecutingAssembly()));
                        break;

                    case NodeType.Project:
                        childNode = Node.FindElementWithSameAttributes(copyToElement, attributesFromElementHavingNoMatchToMerge, type, NodeType.Undefined, LicenseHandler.GetValue<string>(1997, Assembly.GetExecutingAssembly()));
                        break;

                    case NodeType.Entity:
                    case NodeType.Enumeration:
                        // Entities and enumerations are matched through the base type lookup
                        // against the project's current part instead of by attribute comparison.
                        childNode = BaseType.FindElement(project, project.Part, type, NodeType.Entity, copyToElement, attributesFromElementHavingNoMatchToMerge);
                        break;

                    case NodeType.View:
                    case NodeType.Method:
                        childNode = Node.FindElementWithSameAttributes(copyToElement, attributesFromElementHavingNoMatchToMerge, type, NodeType.Entity, LicenseHandler.GetValue<string>(2802, Assembly.GetExecutingAssembly()));
                        break;

                    case NodeType.RuleParameter:
                        childNode = Node.FindElementWithSameAttributes(copyToElement, attributesFromElementHavingNoMatchToMerge, type, NodeType.Rule, LicenseHandler.GetValue<string>(2802, Assembly.GetExecutingAssembly()));
                        break;

                    case NodeType.Field:
                        // Fields, tabs, columns, view properties, properties, enumeration values
                        // and instance values are matched through a named lookup, each keyed by
                        // its own looked-up string.
                        childNode = Node.FindNamedElement(project, LicenseHandler.GetValue<string>(3208, Assembly.GetExecutingAssembly()), type, type, copyToElement, attributesFromElementHavingNoMatchToMerge);
                        break;

                    case NodeType.Tab:
                        childNode = Node.FindNamedElement(project, LicenseHandler.GetValue<string>(1036, Assembly.GetExecutingAssembly()), type, type, copyToElement, attributesFromElementHavingNoMatchToMerge);
                        break;

                    case NodeType.Column:
                        childNode = Node.FindNamedElement(project, LicenseHandler.GetValue<string>(1712, Assembly.GetExecutingAssembly()), type, type, copyToElement, attributesFromElementHavingNoMatchToMerge);
                        break;

                    case NodeType.ViewProperty:
                        childNode = Node.FindNamedElement(project, LicenseHandler.GetValue<string>(1381, Assembly.GetExecutingAssembly()), type, type, copyToElement, attributesFromElementHavingNoMatchToMerge);
                        break;

                    case NodeType.Property:
                        childNode = Node.FindNamedElement(project, LicenseHandler.GetValue<string>(236, Assembly.GetExecutingAssembly()), type, type, copyToElement, attributesFromElementHavingNoMatchToMerge);
                        break;

                    case NodeType.EnumerationValue:
                        childNode = Node.FindNamedElement(project, LicenseHandler.GetValue<string>(2089, Assembly.GetExecutingAssembly()), type, type, copyToElement, attributesFromElementHavingNoMatchToMerge);
                        break;

                    case NodeType.InstanceValue:
                        childNode = Node.FindNamedElement(project, LicenseHandler.GetValue<string>(2446, Assembly.GetExecutingAssembly()), type, type, copyToElement, attributesFromElementHavingNoMatchToMerge);
                        break;

                    case NodeType.Application:
                    case NodeType.Form:
                    case NodeType.Attribute:
                    case NodeType.Store:
                    case NodeType.Schema:
                    case NodeType.Set:
                    case NodeType.Category:
                    case NodeType.UserType:
                    case NodeType.Setting:
                    case NodeType.AttributeArgument:
                    case NodeType.Parameter:
                    case NodeType.Culture:
                    case NodeType.Stylesheet:
                    case NodeType.Renderer:
                    case NodeType.Surface:
                        childNode = Node.FindElementWithSameAttributes(copyToElement, attributesFromElementHavingNoMatchToMerge, type, NodeType.Undefined, LicenseHandler.GetValue<string>(2802, Assembly.GetExecutingAssembly()));
                        break;
                }
            }

            // No match: returning true lets the caller collect this element and append it under
            // its own matched target.
            if (childNode == null)
                return true;

            // The append flag read here is passed down to every child, so a setting on a parent
            // becomes the default for its whole subtree.
            bool appendable = XmlUtilities.GetAttribute(attributesFromElementHavingNoMatchToMerge, LicenseHandler.GetValue<string>(860, Assembly.GetExecutingAssembly()), LicenseHandler.GetValue<string>(3245, Assembly.GetExecutingAssembly()), defaultMergeAppend);
            MergeAttributes(attributesFromElementHavingNoMatchToMerge, childNode, type, appendable);

            List<XmlElement> list = new List<XmlElement>();

            // Each child element is merged recursively into the matched target. Only children
            // reporting no match are collected for appending.
            foreach (XmlNode item in attributesFromElementHavingNoMatchToMerge.ChildNodes)
            {
                XmlElement xElement = item as XmlElement;

                if (xElement != null && MergeAttributesOfNodesWithoutMatch(project, childNode, xElement, appendable, NodeType.Undefined))
                {
                    list.Add(xElement);
                }
            }

            // Collected elements are appended after the loop so the ChildNodes list being
            // enumerated above is not changed during enumeration. Each one is first tagged with
            // the project's current part.
            foreach (XmlElement element in list)
            {
                Node.SetPart(project, element, project.Part);
                childNode.AppendChild(element);
            }

            return false;
        }

        /// <summary>
        /// When inference is disabled, every element counts as enabled. Otherwise the element's own
        /// enabled state decides.
        /// </summary>
        public static bool IsDesignEnabled(Project project, XmlElement element)
        {
            if (project != null && project.DisableInference)
                return true;

            return Node.IsEnabled(element);
        }

        /// <summary>
        /// Decides whether an attribute may be copied during a merge. Attributes in a non-empty
        /// namespace other than the looked-up one always pass. Unqualified attributes pass unless
        /// excluded by a type-specific name. Attributes in the looked-up namespace pass unless
        /// their local name equals one excluded looked-up name.
        /// </summary>
        private static bool IsNamespaceValid(NodeType type, XmlNode node)
        {
            // For entity-like types one attribute name is excluded. It is compared by its full
            // Name, prefix included, not by LocalName.
            if (type == NodeType.Enumeration || type == NodeType.Entity || type == NodeType.Property || type == NodeType.Class || type == NodeType.Set)
            {
                if (node.NamespaceURI != LicenseHandler.GetValue<string>(3245, Assembly.GetExecutingAssembly()) && node.NamespaceURI != string.Empty)
                    return true;

                if (node.Name == LicenseHandler.GetValue<string>(2802, Assembly.GetExecutingAssembly()))
                    return false;
            }

            // Projects exclude a different looked-up attribute name. The check applies only when
            // the namespace is empty or the looked-up one.
            if (type == NodeType.Project)
            {
                if (node.NamespaceURI != LicenseHandler.GetValue<string>(3245, Assembly.GetExecutingAssembly()) && node.NamespaceURI != string.Empty)
                    return true;

                if (node.Name == LicenseHandler.GetValue<string>(330, Assembly.GetExecutingAssembly()))
                    return false;
            }

            // An empty namespace differs from the looked-up one, so unqualified attributes
            // reaching this point are accepted.
            if (node.NamespaceURI != LicenseHandler.GetValue<string>(3245, Assembly.GetExecutingAssembly()))
                return true;

            if (node.LocalName == LicenseHandler.GetValue<string>(671, Assembly.GetExecutingAssembly()))
                return false;

            return true;
        }

        /// <summary>
        /// Copies attributes onto copyToElement. Missing attributes are always added. Existing ones
        /// are overwritten only when append is true; otherwise the target's value wins. Example:
        /// source a="1" b="2" onto target a="0" gives a="0" b="2" with append false, and a="1"
        /// b="2" with append true.
        /// </summary>
        private static void MergeAttributes(XmlNode attributesFromElement, XmlNode copyToElement, NodeType type, bool append)
        {
            if (attributesFromElement.Attributes == null)
                return;

            foreach (XmlAttribute item in attributesFromElement.Attributes)
            {
                if (!IsNamespaceValid(type, item))
                    continue;

                // Nothing is copied when the target has no attribute collection or no owner
                // document, because new attributes are created through that document.
                if (copyToElement.Attributes != null && copyToElement.OwnerDocument != null)
                {
                    XmlAttribute attribute = copyToElement.Attributes[item.LocalName, item.NamespaceURI];

                    if (attribute == null)
                    {
                        // compute the prefix to use :
                        string prefix = copyToElement.OwnerDocument.GetPrefixOfNamespace(item.NamespaceURI);

                        // The prefix is whatever the target document already maps to the
                        // namespace, so new attributes reuse existing prefixes.
                        attribute = copyToElement.OwnerDocument.CreateAttribute(prefix, item.LocalName, item.NamespaceURI);
                        attribute.Value = item.Value;
                        copyToElement.Attributes.Append(attribute);
                    }
                    else if (append)
                    {
                        attribute.Value = item.Value;
                    }
                }
            }
        }

        void InitializeStores()
        {
            if (defaultStore != null)
                return;

            EventsController.Disable();
            defaultStore = Store.CreateActiveStore(this);
            storeIndex++;
            stores.Add(defaultStore);
            defaultStore.IsAutoGenerated = true;
            EventsController.Enable();
        }

        /// <summary>
        /// Runs only once per project. Default hints start at index 0, and hintIndex is set to
        /// their count so hints loaded later continue the numbering.
        /// </summary>
        void InitializeHints()
        {
            if (hints != null) return;

            if (this.MustCreateDefaultHints)
            {
                hints = Hint.CreateHints(this, 0);

                hintIndex = hints.Count;
            }
            else
            {
                hints = new HintCollection(this);
            }
        }

        /// <summary>
        /// Builds the whole model in import-step order. Each Step call is followed by
        /// LoadInsideIndicators for the same step. With delayPopulate nothing is loaded at all, not
        /// even the empty collections.
        /// </summary>
        private void Parse(ProjectLoadOptions loadOptions, bool delayPopulate)
        {
            if (delayPopulate)
                return;

            // The finally block clears the dirty flags even when loading fails partway.
            try
            {
                messages = new MessageCollection(null, true, true);

                // just create empty stuff to avoid user code to crash
                InitializeHints();
                InitializeStores();

                // Shared by every LoadTypeNode call in the second pass. Names are compared
                // case-insensitively using the current culture.
                Hashtable existingNames = new System.Collections.Hashtable(StringComparer.CurrentCultureIgnoreCase);

                Step(ImportStep.Hints);
                LoadInsideIndicators(loadOptions, ImportStep.Hints);

                Step(ImportStep.UserTypes);
                LoadInsideIndicators(loadOptions, ImportStep.UserTypes);

                // First pass: only user types, hints, cultures and messages are handled, so they
                // exist before any type node is loaded.
                foreach (XmlNode node in Element.ChildNodes)
                {
                    XmlElement element = node as XmlElement;

                    if (element == null)
                        continue;

                    if (!IsDesignEnabled(this, element))
                        continue;

                    NodeType type = GetNodeType(element, NodeType.Undefined);

                    switch (type)
                    {
                        case NodeType.UserType:
                            CreateUserType(element);
                            break;

                        case NodeType.Hint:
                            LoadHint(element);
                            break;

                        case NodeType.Culture:
                            CreateCulture(element);
                            break;

                        case NodeType.Message:
                            CreateMessage(element);
                            break;
                    }
                }

                Step(ImportStep.ProjectTypes);
                LoadInsideIndicators(loadOptions, ImportStep.ProjectTypes);

                // Second pass: stores and producers are created here; every other element,
                // including kinds handled in other passes, goes to LoadTypeNode.
                foreach (XmlNode node in Element.ChildNodes)
                {
                    XmlElement element = node as XmlElement;

                    if (element == null)
                        continue;

                    if (!IsDesignEnabled(this, element))
                        continue;

                    NodeType type = GetNodeType(element, NodeType.Undefined);

                    switch (type)
                    {
                        case NodeType.Store:
                            CreateStore(element);
                            break;

                        case NodeType.Producer:
                            // Producers are skipped when the DisableProducers option is set or the
                            // loading event rejects the node. producerIndex advances only when one
                            // is actually created.
                            if ((LoadOptions & ProjectLoadOptions.DisableProducers) != ProjectLoadOptions.DisableProducers)
                            {
                                if (OnLoadingNodeEvent(element, this, NodeType.Producer))
                                {
                                    Producer producer = new Producer(this, producerIndex++, element);

                                    Producers.Add(producer);
                                }
                            }
                            break;

                        default:
                            LoadTypeNode(element, existingNames);
                            break;
                    }
                }

                Step(ImportStep.Types);
                LoadInsideIndicators(loadOptions, ImportStep.Types);

                // These steps run after every type node is loaded, in this order.
                // AdjustRelationsForProperties resolves embeddings recorded during type loading,
                // so the entities they name must already exist.
                CreateAllUndefinedSetsAndInterfaces();

                AdjustRelationsForProperties();

                LoadDirectoryEntities();

                LoadAutoComplexTypes();

                CreateDirectoryValues();
                CreateAutoComplexTypes();
                CreateRuleClasses();
                AddDirectoryMethods();

                Producers.Sort();

                Types.Sort();
                Sets.Sort();
                Entities.Sort();
                Enumerations.Sort();
                Types.Sort();

                // Table building runs only when inference is enabled. FinishTablesCreation checks
                // the directory entities right after the database model is built.
                if (DisableInference == false)
                {
                    Step(ImportStep.Tables);
                    LoadInsideIndicators(loadOptions, ImportStep.Tables);

                    Database.BuildModel();

                    FinishTablesCreation();
                }

                Step(ImportStep.Methods);
                LoadInsideIndicators(loadOptions, ImportStep.Methods);

                InferEntities();

                if (DisableInference == false)
                {
                    Step(ImportStep.PersistenceViews);
                    LoadInsideIndicators(loadOptions, ImportStep.PersistenceViews);

                    Database.BuildViews();

                    Step(ImportStep.Procedures);
                    LoadInsideIndicators(loadOptions, ImportStep.Procedures);

                    Database.BuildProcedures();
                }

                Step(ImportStep.Categories);
                LoadInsideIndicators(loadOptions, ImportStep.Categories);

                LoadCategories();

                LoadRules();

                // solo nodes
                Step(ImportStep.Attributes);
                LoadInsideIndicators(loadOptions, ImportStep.Attributes);

                // Third pass: kinds already handled earlier are skipped. Rules, classes,
                // managements and applications are created now, after categories and rules have
                // been loaded.
                foreach (XmlNode node in Element.ChildNodes)
                {
                    XmlElement element = node as XmlElement;

                    if (element == null)
                        continue;

                    if (!IsDesignEnabled(this, element))
                        continue;

                    NodeType type = GetNodeType(element, NodeType.Undefined);

                    switch (type)
                    {
                        case NodeType.Store:
                        case NodeType.Entity:
                        case NodeType.Set:
                        case NodeType.Enumeration:
                        case NodeType.Category:
                        case NodeType.UserType:
                        case NodeType.Hint:
                        case NodeType.Attribute:
                        case NodeType.Producer:
                        case NodeType.Package:
                        case NodeType.Culture:
                        case NodeType.Message:
                        case NodeType.Stylesheet:
                        case NodeType.Renderer:
                        case NodeType.Surface:
                            // do nothing
                            break;

                        case NodeType.Rule:
                            this.CreateRule(element);
                            break;

                        case NodeType.Class:
                            CreateClass(element);
                            break;

                        case NodeType.Management:
                            CreateManagement(element);
                            break;

                        case NodeType.Application:
                            // An application index is consumed even when the new application is
                            // merged into an existing one with the same name rather than added.
                            Application app = new Application(this, applicationIndex++, element);
                            Application sameNamedApp = Applications[app.Name];

                            if (sameNamedApp != null)
                            {
                                sameNamedApp.Merge(app);
                            }
                            else
                                Applications.Add(app);
                            break;

                        default:
                            // Unknown elements are silently ignored only when their type is
                            // Undefined and they have no namespace. Otherwise an error is
                            // reported, showing a shallow clone so only the start tag and its
                            // attributes appear in the message.
                            if (type != NodeType.Undefined || element.NamespaceURI.Length != 0)
                                Throw(this, new CodeFluentException(Node.CreateNodeInfo(this, element as IXmlLineInfo), MessageFormatter.Format(LicenseHandler.GetValue<string>(1968, Assembly.GetExecutingAssembly()), element.Name, element.CloneNode(false).OuterXml)));
                            break;
                    }
                }

                Rules.Sort();

                Step(ImportStep.Properties);
                LoadInsideIndicators(loadOptions, ImportStep.Properties);

                PrepareEntityProperties();

                Step(ImportStep.Views);
                LoadInsideIndicators(loadOptions, ImportStep.Views);
            }
            finally
            {
                IsDirty = false;

                if (this.Package != null)
                    this.Package.IsDirty = false;
            }
        }

        /// <summary>
        /// Resolves each pending embedding to its entity. It adds an embedded property for every
        /// entity property not named in the relation's own property list, which therefore acts as
        /// an exclusion list. Example: RelationIndex 3, entity properties A, B and C, list
        /// containing B: A gets index 3 and C gets 4.
        /// </summary>
        void AdjustRelationsForProperties()
        {
            foreach (Entity.Embedding relation in pendingEntityItems)
            {
                Entity entity = Entities.Find(relation.Entity);
                // If the exact name is not found, the name formatted by AssemblyUtilities is
                // tried, but only when it differs from the original.
                if (entity == null)
                {
                    string formattedName = AssemblyUtilities.GetName(relation.Entity);

                    if(formattedName != relation.Entity)
                        entity = Entities.Find(formattedName);

                    if (entity == null)
                    {
                        // An unresolved entity is reported with the relation's XML, and the loop
                        // moves on to the next relation.
                        Throw(this, new CodeFluentException(this, MessageFormatter.Format(LicenseHandler.GetValue<string>(2211, Assembly.GetExecutingAssembly()), relation.Entity, relation.RelationNode.OuterXml)));
                        continue;
                    }
                }

                int index = relation.RelationIndex;
                foreach (Property property in entity.Properties)
                {
                    // IsAnyNameEqual lets a listed name match any of the property's names, not
                    // just one.
                    if (property != null && relation._properties.FindIndex(delegate(string item) { return property.IsAnyNameEqual(item); }) < 0)
                    {
                        property.AddEmbeddedProperty(relation.Parent, index++, relation);
                    }
                }
            }
        }

        /// <summary>
        /// Directory user, role and user-role entities are optional. Each one present gets its
        /// methods only when inference is enabled.
        /// </summary>
        void AddDirectoryMethods()
        {
            if (DisableInference)
                return;

            if (DirectoryUser != null)
                DirectoryUser.AddMethods();

            if (DirectoryRole != null)
                DirectoryRole.AddMethods();

            if (DirectoryUserRole != null)
                DirectoryUserRole.AddMethods();
        }

        /// <summary>
        /// Called only after Database.BuildModel and only when inference is enabled. Each directory
        /// entity present is checked.
        /// </summary>
        void FinishTablesCreation()
        {
            if (DirectoryUser != null)
                DirectoryUser.Check();

            if (DirectoryRole != null)
                DirectoryRole.Check();

            if (DirectoryUserRole != null)
                DirectoryUserRole.Check();
        }

        void CreateStore(XmlElement element)
        {
            Store store = new Store(this, storeIndex++, element);
            stores.Add(store);
            store.IsDirty = false;
            OnLoadingEvent(ProjectLogEntryKind.Trace, LicenseHandler.GetValue<string>(1413, Assembly.GetExecutingAssembly()) + store.Name + LicenseHandler.GetValue<string>(1594, Assembly.GetExecutingAssembly()));
        }

        /// <summary>
        /// Each user type takes the next userTypeIndex value and is logged by name at trace level.
        /// </summary>
        void CreateUserType(XmlElement element)
        {
            UserType ut = new UserType(this, userTypeIndex++, element);
            UserTypes.Add(ut);
            OnLoadingEvent(ProjectLogEntryKind.Trace, LicenseHandler.GetValue<string>(1878, Assembly.GetExecutingAssembly()) + ut.Name + LicenseHandler.GetValue<string>(1594, Assembly.GetExecutingAssembly()));
        }

        /// <summary>
        /// Rules are numbered by ruleIndex in load order. Parse sorts the collection after the
        /// third pass.
        /// </summary>
        private void CreateRule(XmlElement element)
        {
            Rule rule = new Rule(this, ruleIndex++, element);
            this.Rules.Add(rule);
        }
	}
}
