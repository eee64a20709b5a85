/*
 * Represents one producer entry of a project model, backed by an XML element. The element's
 * attributes hold the name, type name, sort order, flags and waits, and its first child element
 * holds configuration that is copied on merge and written after the base child nodes. The producer
 * resolves its Type from the type name on first use and creates an IProducer instance whose
 * Production events it relays to the Project. In out-of-process mode it also writes marked console
 * lines, which ParseOutOfProcessLine and ParseProductionEvent read back to register generated
 * files or rebuild warning and information events. Producers order by SortOrder, which also shapes
 * UniqueId.
 */
#region Imports

using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using System.ComponentModel;
using System.Collections.Generic;

using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using GalreTo.Model.Design;
using GalreTo.Runtime.Utilities;

using SytaRa.License;

#endregion

namespace GalreTo.Model
{
    /// <summary>
    /// The Producer Node.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    public class Producer
        : Node, IDynamicDefaultValueProvider, IDisplayNamedObject, IEditableNamedObject, INamedObject, IComparable<Producer>, IFileGenerator, IComparable
    {
        #region Fields

        /// <summary>
        /// Matches the literal returned by ElementName.
        /// </summary>
        internal const string ProducerElementName = "producer";
        internal const string MarkerValue = "$$$";
        public const string SubProducerElementName = "subProducer";
        public const string DefaultConfigurationElement = "configuration";

        /// <summary>
        /// Index given to the internal constructor. SortOrder falls back to it when no sortOrder
        /// attribute is stored, and TryGetDefaultValue reports it as the dynamic default.
        /// </summary>
        internal int creationIndex;
        /// <summary>
        /// Filled on first read of TypeName and replaced by its setter. It stays null while the
        /// element has no type attribute, so each read retries.
        /// </summary>
        private string cachedTypeName; // cache only
        /// <summary>
        /// Starts at a sentinel value from Handler. The ProductionFlags getter treats this value as
        /// "not yet computed", and the setter stores it again to force a re-read.
        /// </summary>
        private ProductionFlags cachedProductionFlags = (ProductionFlags) Handler.GetValue<int>(806, Assembly.GetExecutingAssembly());
        /// <summary>
        /// Filled on first read of Type, or directly by CreateProducer. It stays null while the
        /// type can't be resolved, so resolution is retried on each access.
        /// </summary>
        private Type cachedType; // cache only
        /// <summary>
        /// Created by EnsureInstance and subscribed to OnInstanceProduction at that point.
        /// CreateProducer swaps it for a caller-supplied instance after moving the subscription.
        /// </summary>
        private IProducer instance;
        private string name;
        /// <summary>
        /// Counter handed out by GetNextIndex. It starts at zero and grows on every call.
        /// </summary>
        private int nextChildIndex;
        private SubProducerCollection subProducers;
        /// <summary>
        /// Paths registered through AddToGeneratedFiles. The current-culture, case-insensitive
        /// comparer makes paths that differ only in letter case count as one entry.
        /// </summary>
        private readonly DistinctDictionary<string> generatedFiles = new DistinctDictionary<string>(StringComparer.CurrentCultureIgnoreCase);

        #endregion

        #region Constructors

        internal Producer(Project parent, int index, XmlElement element)
            : base(parent, index, element)
        {
            // Reads the same attribute that the Name setter writes and that XmlChanged watches, so
            // the field starts in step with the XML.
            this.name = ConvertUtilities.Nullify(XmlUtilities.GetAttribute(element, Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), (string)null), true);
            this.RecomputeUniqueIds();
            // The collection must exist before LoadSubProducers, which adds to it at the end of
            // this constructor.
            this.SubProducers = new SubProducerCollection(this);
            this.creationIndex = index;

            try
            {
                // Any exception raised while resolving the type or creating the instance is
                // swallowed by the empty catch. This includes a failure reported from TypeName
                // when the element lacks a type attribute. The producer is then still constructed,
                // with a null instance that the Instance getter retries later.
                this.EnsureInstance(false);

                // Only instances that implement IProjectInitializeNode receive the parent project.
                // Instances created later by EnsureInstance or GetNewInstance are not initialized
                // here.
                IProjectInitializeNode piProject = this.instance as IProjectInitializeNode;
                if (piProject != null)
                    piProject.Initialize(parent);
            }
            catch
            {
            }

            // Runs last, after the instance attempt, so sub-producers load even when the instance
            // could not be created.
            this.LoadSubProducers();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Producer"/> class.
        /// </summary>
        public Producer()
            : base()
        {
            // A producer built this way has no project or type yet, so it starts with the
            // placeholder name from Node.
            this.name = Node.UndefinedName;
            this.RecomputeUniqueIds();
            this.SubProducers = new SubProducerCollection(this);
            // The return value is discarded; the call appends an empty configuration child when
            // none exists. It throws InvalidOperationException if the base constructor left
            // Element null.
            GetChildConfigurationElement();
        }

        /// <summary>
        /// Maps the full assembly name of the producer's type to a single Project.CheckFeature
        /// call, then visits every sub-producer. It exits early, without visiting sub-producers,
        /// when there is no element, no type attribute, or no resolvable assembly name.
        /// </summary>
        internal void CheckLicensedFeatures()
        {
            XmlElement element = Element;
            if (element == null)
                return;

            // GetTypeName returns null for a missing attribute, so the empty check below covers
            // both an absent and an empty value.
            string typeName = Producer.GetTypeName(element);
            if (string.IsNullOrEmpty(typeName))
                return;

            // AssemblyUtilities.GetFullName turns the type string into an assembly name. Each
            // branch below compares that name with string.Equals, which is ordinal and
            // case-sensitive.
            string assemblyName = AssemblyUtilities.GetFullName(typeName);
            if (string.IsNullOrEmpty(assemblyName))
                return;

            // Several assembly names share one check, and only the first matching branch runs.
            // When no branch matches, no CheckFeature call is made for this producer.
            if (assemblyName.Equals(Handler.GetValue<string>(420, Assembly.GetExecutingAssembly()))
                || assemblyName.Equals(Handler.GetValue<string>(1770, Assembly.GetExecutingAssembly()))
                || assemblyName.Equals(Handler.GetValue<string>(2481, Assembly.GetExecutingAssembly()))
                || assemblyName.Equals(Handler.GetValue<string>(850, Assembly.GetExecutingAssembly())))
            {
                // Every branch passes 1 as the first argument, plus a Handler value cast to ulong
                // and a Handler string. Two later branches read that number as a long rather than
                // an int before the cast.
                Project.CheckFeature(1, (ulong)Handler.GetValue<int>(745, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1155, Assembly.GetExecutingAssembly()));
            }
            else if (assemblyName.Equals(Handler.GetValue<string>(773, Assembly.GetExecutingAssembly())))
            {
                Project.CheckFeature(1, (ulong)Handler.GetValue<int>(785, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3071, Assembly.GetExecutingAssembly()));
            }
            else if (assemblyName.Equals(Handler.GetValue<string>(2107, Assembly.GetExecutingAssembly())))
            {
                Project.CheckFeature(1, (ulong)Handler.GetValue<int>(775, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1293, Assembly.GetExecutingAssembly()));
            }
            else if (assemblyName.Equals(Handler.GetValue<string>(2397, Assembly.GetExecutingAssembly())))
            {
                // For this assembly, the chosen check depends on a language value read from the
                // element, and C# is the default.
                Code.LanguageCode language = Code.LanguageCode.CSharp;
                // The node is selected with an XPath expression from Handler. If it is absent, or
                // its value can't be converted, the CSharp default stays in place.
                XmlNode languageNode = element.SelectSingleNode(Handler.GetValue<string>(632, Assembly.GetExecutingAssembly()));
                if (languageNode != null)
                    language = ConvertUtilities.ChangeType(languageNode.Value, Code.LanguageCode.CSharp);

                // VisualBasic selects one pair of check arguments; every other language, including
                // the default, selects the other pair.
                if (language == Code.LanguageCode.VisualBasic)
                    Project.CheckFeature(1, (ulong)Handler.GetValue<int>(1938, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(669, Assembly.GetExecutingAssembly()));
                else
                    Project.CheckFeature(1, (ulong)Handler.GetValue<int>(2950, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1741, Assembly.GetExecutingAssembly()));
            }
            else if (assemblyName.Equals(Handler.GetValue<string>(1823, Assembly.GetExecutingAssembly())))
            {
                Project.CheckFeature(1, (ulong)Handler.GetValue<int>(1605, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(591, Assembly.GetExecutingAssembly()));
            }
            else if (assemblyName.Equals(Handler.GetValue<string>(2264, Assembly.GetExecutingAssembly())))
            {
                Project.CheckFeature(1, (ulong)Handler.GetValue<int>(2248, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(2371, Assembly.GetExecutingAssembly()));
            }
            else if (assemblyName.Equals(Handler.GetValue<string>(44, Assembly.GetExecutingAssembly())))
            {
                Project.CheckFeature(1, (ulong)Handler.GetValue<int>(2121, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1571, Assembly.GetExecutingAssembly()));
            }
            else if (assemblyName.Equals(Handler.GetValue<string>(1124, Assembly.GetExecutingAssembly())))
            {
                Project.CheckFeature(1, (ulong)Handler.GetValue<long>(1636, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1388, Assembly.GetExecutingAssembly()));
            }
            else if (assemblyName.Equals(Handler.GetValue<string>(1003, Assembly.GetExecutingAssembly())))
            {
                Project.CheckFeature(1, (ulong)Handler.GetValue<long>(346, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(896, Assembly.GetExecutingAssembly()));
            }
            else if (assemblyName.Equals(Handler.GetValue<string>(62, Assembly.GetExecutingAssembly())))
            {
                Project.CheckFeature(1, (ulong)Handler.GetValue<int>(2699, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1966, Assembly.GetExecutingAssembly()));
            }
            else if (assemblyName.Equals(Handler.GetValue<string>(3221, Assembly.GetExecutingAssembly())))
            {
                Project.CheckFeature(1, (ulong)Handler.GetValue<int>(2982, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(2206, Assembly.GetExecutingAssembly()));
            }
            else if (assemblyName.Equals(Handler.GetValue<string>(1011, Assembly.GetExecutingAssembly())))
            {
                Project.CheckFeature(1, (ulong)Handler.GetValue<int>(2936, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(2144, Assembly.GetExecutingAssembly()));
            }
            else if (assemblyName.Equals(Handler.GetValue<string>(3451, Assembly.GetExecutingAssembly())))
            {
                Project.CheckFeature(1, (ulong)Handler.GetValue<int>(3111, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1495, Assembly.GetExecutingAssembly()));
            }
            else if (assemblyName.Equals(Handler.GetValue<string>(969, Assembly.GetExecutingAssembly())))
            {
                Project.CheckFeature(1, (ulong)Handler.GetValue<int>(970, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1514, Assembly.GetExecutingAssembly()));
            }

            // Runs whenever the method gets this far, including when no assembly branch matched.
            // It calls UispxMjdfodfOpGfbuvsf on each sub-producer.
            foreach (SubProducer sp in this.SubProducers)
                sp.UispxMjdfodfOpGfbuvsf();
        }

        /// <summary>
        /// Builds SubProducer objects from the children of the producer element's first child node.
        /// That node is the configuration element returned by GetConfigurationElement whenever it
        /// is an element.
        /// </summary>
        private void LoadSubProducers()
        {
            // Uses FirstChild, which can be any node kind. If the first child is text or a
            // comment, the cast yields null and no sub-producers are loaded.
            XmlElement childNode = Element.FirstChild as XmlElement;
            if (childNode != null)
            {
                // Items are collected first and then added in one AddRange call.
                List<SubProducer> spList = new List<SubProducer>();
                foreach (XmlNode node in childNode.ChildNodes)
                {
                    XmlElement subProducerNode = node as XmlElement;
                    // Only element children whose name matches the Handler value become
                    // sub-producers; other nodes are skipped.
                    if ((subProducerNode != null) && (subProducerNode.Name == Handler.GetValue<string>(2094, Assembly.GetExecutingAssembly())))
                    {
                        SubProducer sp = new SubProducer(subProducerNode);
                        spList.Add(sp);
                    }
                }
                this.SubProducers.AddRange(spList);
            }
            // Sorting runs even when nothing was loaded, so the collection is always in its sorted
            // order after construction.
            this.SubProducers.Sort();
        }

        /// <summary>
        /// Gets the index of the next child (or -1 if not supported).
        /// </summary>
        /// <param name="child">The child.</param>
        /// <returns></returns>
        internal override int GetNextIndex(Node child)
        {
            // Post-increment returns the current value before raising it. Successive calls return
            // 0, 1, 2 and so on, whatever child is passed.
            return this.nextChildIndex++;
        }

        /// <summary>
        /// Determines whether the specified node is equivalent.
        /// </summary>
        /// <param name="node">The node to compare.</param>
        /// <returns></returns>
        public override bool IsEquivalent(Node node)
        {
            // Matching is tried in a fixed order: name, then type name, then raw element
            // comparison. Each later step runs only when both producers lack the earlier key.
            Producer c = node as Producer;
            if (c == null)
                return false;
            // Names compare ordinally and case-insensitively, so "Main" and "main" are equivalent.
            // A named producer never matches an unnamed one.
            if (!string.IsNullOrEmpty(this.Name))
            {
                if (string.IsNullOrEmpty(c.Name))
                    return false;

                return string.Compare(this.Name, c.Name, StringComparison.OrdinalIgnoreCase) == 0;
            }

            // This producer has no name here, so a named candidate can't be equivalent.
            if (!string.IsNullOrEmpty(c.Name))
                return false;

            // GetTypeName throws ArgumentNullException if either producer has no element.
            string typeName = Producer.GetTypeName(this.Element);
            string childTypeName = Producer.GetTypeName(c.Element);
            if (!string.IsNullOrEmpty(typeName))
            {
                if (string.IsNullOrEmpty(childTypeName))
                    return false;

                return string.Compare(typeName, childTypeName, StringComparison.OrdinalIgnoreCase) == 0;
            }

            // Reached only when both names and both type names are absent; the decision then rests
            // with Node.AreElementsEquivalent.
            return Node.AreElementsEquivalent(Element, node.Element);
        }

        /// <summary>
        /// Merges with the specified node at the content level : the current instance properties will be copied to the specified node.
        /// </summary>
        /// <param name="destination">The destination node.</param>
        /// <returns>
        /// True if the merge produced changes, false otherwise.
        /// </returns>
        protected override bool MergeContent(Node destination)
        {
            // Base properties are merged first; the configuration element is then copied by hand
            // below.
            bool s = base.MergeContent(destination);

            // The cast throws InvalidCastException if the destination is not a Producer.
            Producer pr = (Producer) destination;

            // merging configuration element must be done manually

            XmlElement ce = this.GetConfigurationElement();
            // GetConfigurationElement throws ArgumentNullException if the destination has no
            // element.
            XmlElement ceDest = pr.GetConfigurationElement();

            // The destination's old configuration is removed even when this producer has none. In
            // that case the destination ends up with no configuration element.
            if (ceDest != null)
            {
                // remove old configuration to replace it by the new one
                if (ceDest.ParentNode != null)
                {
                    ceDest.ParentNode.RemoveChild(ceDest);
                    s = true;
                }
            }

            // import the configuration element
            if (ce != null)
            {
                // ImportNode with deep copy is needed because the source element may belong to
                // another XmlDocument. A node from another document can't be appended directly.
                if (pr.Element.OwnerDocument != null)
                {
                    ceDest = (XmlElement) pr.Element.OwnerDocument.ImportNode(ce, true);
                    pr.Element.AppendChild(ceDest);
                    // The destination's Instance getter may create its instance first (see
                    // EnsureInstance). Reconfigure then receives the newly imported element.
                    XmlUtilities.Reconfigure(pr.Instance, ceDest);
                    s = true;
                }
            }

            // True whenever a configuration element was removed or imported, even if its content
            // was identical.
            return s;
        }

        /// <summary>
        /// Attaches the DOM attributes to the specified new element. The UID is set separately.
        /// </summary>
        /// <param name="newElement">The new element.</param>
        protected internal override void AttachDomAttributes(XmlElement newElement)
        {
            // Copies this producer's configuration element into a newly created element, after the
            // base has copied the DOM attributes.
            base.AttachDomAttributes(newElement);

            XmlElement ce = this.GetConfigurationElement();
            if (ce != null)
            {
                // Without an owner document, the new element gets no configuration copy.
                if (newElement.OwnerDocument != null)
                {
                    // import the configuration element
                    XmlElement ced = (XmlElement) newElement.OwnerDocument.ImportNode(ce, true);
                    newElement.AppendChild(ced);
                    // Uses this producer's Instance, which may be created here on first access,
                    // together with the copied element.
                    XmlUtilities.Reconfigure(this.Instance, ced);
                }
            }
        }

        /// <summary>
        /// Gets or sets the part.
        /// </summary>
        /// <value>The part.</value>
        [ModelLevel(ModelLevel.Advanced)]
        public override Packaging.ProjectPart Part
        {
            // Delegates to the base unchanged; the override exists only to carry the ModelLevel
            // attribute.
            get { return base.Part; }
            set { base.Part = value; }
        }

        /// <summary>
        /// Determines whether this instance can have messages.
        /// </summary>
        /// <value>
        /// 	<c>True</c> if this instance can have messages; otherwise, <c>False</c>.
        /// </value>
        protected internal override bool CanHaveMessages
        {
            // Always false, whatever the producer's state.
            get { return false; }
        }

        /// <summary>
        /// Returns the name of the GalreTo Entities Model element that represents this node.
        /// </summary>
        /// <value>The name of the GalreTo Entities Model element that represents this node.</value>
        public override string ElementName
        {
            get { return "producer"; }
        }

        /// <summary>
        /// Returns a string that will be used to identify this entity in a GalreTo Entities Model.
        /// </summary>
        /// <value></value>
        public override string ModelId
        {
            // Joins the type name and the name with a slash. For type "A.B" and no name, the
            // result is "A.B/". Reading TypeName may report an error when the type attribute is
            // missing.
            get { return this.TypeName + "/" + this.Name; }
        }

        /// <summary>
        /// Returns the type of node.
        /// </summary>
        /// <value></value>
        public override NodeType NodeType
        {
            get { return NodeType.Producer; }
        }

        /// <summary>
        /// Gets the unique id associated with the producer instance. The value is a hash of the fully qualified type name and a possible index suffix to differenciate two producers of the same type.
        /// It will never change unless the project is moved to another namespace or type or a producer is added/removed before it in the producer collection.
        /// The id is used to differenciate producers so that only generated files from the corresponding producer instance can be counted on that producer instance.
        /// </summary>
        /// <value>The unique id.</value>
        [Browsable(false)]
        public string UniqueId
        {
            // Hashes the default namespace and type name, plus a position suffix when other
            // producers share this type. The hash is formatted with a Handler format string.
            get
            {
                // A producer that isn't attached to a project has no unique id.
                Project prj = Project;
                if (prj == null)
                    return null;

                // Base string: the project's default namespace, a separator from Handler, and the
                // type name.
                string uid = prj.DefaultNamespace + Handler.GetValue<string>(638, Assembly.GetExecutingAssembly()) + this.TypeName;

                // index counts the other producers with the same type name. myindex records how
                // many of them sort before this one, and stays -1 if this producer is not in the
                // list.
                int index = 0;
                int myindex = -1;
                // Works on a sorted copy, so the project's collection is neither reordered nor
                // changed. Ordering comes from CompareTo, which uses SortOrder.
                List<Producer> siblings = new List<Producer>(prj.Producers);
                siblings.Sort();
                foreach (Producer sibling in siblings)
                {
                    if (sibling == this)
                    {
                        myindex = index;
                    }
                    else
                    {
                        // Compared with ==, which is ordinal and case-sensitive.
                        if (sibling.TypeName == this.TypeName)
                            index++;
                    }
                }

                // Worked example: for same-type producers sorted A, this, C, index ends at 2 and
                // myindex is 1, so the separator and "1" are appended. With no other producer of
                // the type, index stays 0 and no suffix is added.
                if (index > 0)
                    uid += Handler.GetValue<string>(638, Assembly.GetExecutingAssembly()) + myindex;

                // ComputeGuidHash turns the built string into a Guid, so equal inputs always give
                // equal ids.
                return ConvertUtilities.ComputeGuidHash(uid).ToString(Handler.GetValue<string>(2525, Assembly.GetExecutingAssembly()));
            }
        }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        [Category("Document Object Model")]
        [DisplayName("Display Name")]
        [ModelLevel(ModelLevel.Expert)]
        [Description("Defines this producer display name. Used mostly for debugging purposes.")]
        public string DisplayName
        {
            // Fallback order: the name, then the runtime type of the instance, then the configured
            // type name.
            get
            {
                if (string.IsNullOrEmpty(this.Name))
                {
                    try
                    {
                        // Reading Instance can create the instance; a null result falls back to
                        // the type name.
                        if (this.Instance == null)
                            return this.TypeName;

                        return this.Instance.GetType().FullName;
                    }
                    catch
                    {
                        return this.TypeName;
                    }
                }

                return this.Name;
            }
        }

        /// <summary>
        /// Determines whether the specified file path is a generated file during producers execution.
        /// </summary>
        /// <param name="filePath">A file path.</param>
        /// <returns>
        /// 	<c>True</c> if the specified path is a genereated file; otherwise, <c>False</c>.
        /// </returns>
        public bool IsGeneratedFile(string filePath)
        {
            // Accepts only non-null, rooted paths, with the same rules AddToGeneratedFiles
            // enforces.
            if (filePath == null)
                throw new ArgumentNullException(Handler.GetValue<string>(1552, Assembly.GetExecutingAssembly()));
            if (!Path.IsPathRooted(filePath))
                throw new ArgumentException(null, Handler.GetValue<string>(1552, Assembly.GetExecutingAssembly()));
            // Checks only this producer's own set; files registered on sub-producers are kept by
            // the sub-producers.
            return this.generatedFiles.Contains(filePath);
        }

        /// <summary>
        /// Turns a parsed key/value line that carries no file path into a warning event. It returns
        /// null when the component-name key is absent.
        /// </summary>
        private static ProductionEventArgs GetWarningEvent(Project project, NameValueCollectionCollection values)
        {
            string componentName = values.GetValue<string>(Handler.GetValue<string>(3084, Assembly.GetExecutingAssembly()), (string)null);
            if (componentName == null)
                return null;

            // The message may be null when its key is absent; the event is still created.
            string processMessage = values.GetValue<string>(Handler.GetValue<string>(2303, Assembly.GetExecutingAssembly()), (string)null);

            return ProductionEventArgs.CreateWarningEvent(componentName, processMessage);
        }

        /// <summary>
        /// Parses one line of console output from an out-of-process production. Unmarked lines
        /// become information events, and marked lines either register a generated file or become
        /// warnings. A null return means no event should be raised, either because the line was
        /// empty or had no producer id, or because the file was registered (which raises its own
        /// event).
        /// </summary>
        internal static ProductionEventArgs ParseOutOfProcessLine(Project project, string line)
        {
            // Empty input yields null, since the value is checked for null right after.
            string processInstance = ConvertUtilities.Nullify(line, true);
            if (processInstance == null)
                return null;

            // The marker is the same Handler string that AddToGeneratedFiles and
            // OnInstanceProduction put at the start of their console lines.
            if (!processInstance.StartsWith(Handler.GetValue<string>(3401, Assembly.GetExecutingAssembly())))
                return ProductionEventArgs.CreateInformationEvent(processInstance);

            // The text after the marker is parsed as key/value pairs by
            // NameValueCollectionCollection.
            NameValueCollectionCollection nvcc = new NameValueCollectionCollection(processInstance.Substring(Handler.GetValue<string>(3401, Assembly.GetExecutingAssembly()).Length));
            string fileFullPath = nvcc.GetValue<string>(Handler.GetValue<string>(2891, Assembly.GetExecutingAssembly()), (string)null);
            // Marked lines without a file path are treated as warnings.
            if (fileFullPath == null)
                return GetWarningEvent(project, nvcc);

            // find producer
            Producer producerInstance = null;
            // A missing or unparsable producer id gives Guid.Empty, and the line is then dropped
            // without any event.
            Guid producerId = nvcc.GetValue<Guid>(Handler.GetValue<string>(3371, Assembly.GetExecutingAssembly()), Guid.Empty);
            if (producerId == Guid.Empty)
                return null;

            // When a type name is present, the file belongs to the sub-producer with that type
            // under the matching producer. Otherwise it belongs to the producer itself.
            string fullTypeName = nvcc.GetValue<string>(Handler.GetValue<string>(765, Assembly.GetExecutingAssembly()), (string)null);
            if (!string.IsNullOrEmpty(fullTypeName))
            {
                // Producers are matched by PermanentModelId, the same value AddToGeneratedFiles
                // writes into its console line.
                foreach (Producer p in project.Producers)
                {
                    if (p.PermanentModelId == producerId)
                    {
                        producerInstance = p;
                        break;
                    }
                }

                // No producer with that id: the file is reported as an out-of-process information
                // event with a null producer.
                if (producerInstance == null)
                    return ProductionEventArgs.CreateOutOfProcessInformationEvent(fileFullPath, producerInstance);

                // find subproducer
                SubProducer subProducerInstance = null;
                // The sub-producer is chosen by comparing its TqObnf value, ordinally, with the
                // type name from the line.
                foreach (SubProducer sp in producerInstance.SubProducers)
                {
                    if (sp.TqObnf == fullTypeName)
                    {
                        subProducerInstance = sp;
                        break;
                    }
                }

                // A known producer without a matching sub-producer: the file is reported against
                // the producer instead of being registered.
                if (subProducerInstance == null)
                    return ProductionEventArgs.CreateOutOfProcessInformationEvent(fileFullPath, producerInstance);

                // Registration happens in this process; the method then returns null.
                subProducerInstance.AddToGeneratedFiles(fileFullPath);
                return null;
            }

            // Same producer lookup as above, used when the line carries no type name.
            foreach (Producer p in project.Producers)
            {
                if (p.PermanentModelId == producerId)
                {
                    producerInstance = p;
                    break;
                }
            }

            // An unknown producer id again yields an information event with a null producer.
            if (producerInstance == null)
                return ProductionEventArgs.CreateOutOfProcessInformationEvent(fileFullPath, producerInstance);

            // AddToGeneratedFiles raises the add-to-generated-files event itself, so no event is
            // returned here.
            producerInstance.AddToGeneratedFiles(fileFullPath);
            return null;
        }

        /// <summary>
        /// Adds the specified file to the generated files collection during producers execution.
        /// </summary>
        /// <param name="filePath">A file path.</param>
        public void AddToGeneratedFiles(string filePath)
        {
            // Records a rooted path once, raises an event for it, and in out-of-process mode
            // echoes it to the console for the parent process.
            if (filePath == null)
                throw new ArgumentNullException(Handler.GetValue<string>(1552, Assembly.GetExecutingAssembly()));
            if (!Path.IsPathRooted(filePath))
                throw new ArgumentException(null, Handler.GetValue<string>(1552, Assembly.GetExecutingAssembly()));

            // Throws InvalidOperationException for a detached producer, since both the event and
            // the console line need the Project.
            if (this.Project == null)
                throw new InvalidOperationException();

            // Duplicates are matched case-insensitively and ignored silently, so each path raises
            // at most one event per producer until ClearGeneratedFiles.
            if (this.generatedFiles.Contains(filePath))
                return;

            this.generatedFiles.Add(filePath);

            // Goes through the same handler as instance events, so the notification reaches
            // Project.OnProducerEvent.
            OnInstanceProduction(this, ProductionEventArgs.CreateAddToGeneratedFilesEvent(filePath));

            // Only a child process writes the marked line; ParseOutOfProcessLine in the parent
            // reads it back.
            if (this.Project.IsOutOfProcessMode)
            {
                string info = Handler.GetValue<string>(1281, Assembly.GetExecutingAssembly()) + this.PermanentModelId.ToString(Handler.GetValue<string>(2525, Assembly.GetExecutingAssembly()));
                info += Handler.GetValue<string>(1152, Assembly.GetExecutingAssembly()) + filePath + Handler.GetValue<string>(1543, Assembly.GetExecutingAssembly());
                // The leading newline makes the marker start a fresh line even if earlier console
                // output ended mid-line. This matters because the parsers test the line with
                // StartsWith.
                Console.WriteLine(Environment.NewLine + Handler.GetValue<string>(3401, Assembly.GetExecutingAssembly()) + info);
            }
        }

        /// <summary>
        /// Clears the generated files.
        /// </summary>
        public void ClearGeneratedFiles()
        {
            // Clears this producer's set and every sub-producer's set.
            this.generatedFiles.Clear();
            foreach (SubProducer subProducer in this.SubProducers)
                subProducer.ClearGeneratedFiles();
        }

        /// <summary>
        /// Gets the collection of attributes.
        /// </summary>
        /// <value>The attributes.</value>
        [Browsable(false)]
        public override AttributeCollection Attributes
        {
            get { return base.Attributes; }
        }

        /// <summary>
        /// Gets the generated file names array.
        /// </summary>
        /// <value>The generated file names array.</value>
        [Browsable(false)]
        public string[] GeneratedFileNames
        {
            // Returns generatedFiles.ToArray(). The set fills through AddToGeneratedFiles and
            // empties through ClearGeneratedFiles.
            get { return this.generatedFiles.ToArray(); }
        }

        #endregion

        /// <summary>
        /// Creates a new producer programmatically.
        /// </summary>
        /// <param name="project">The project node (the root node for project model).</param>
        /// <param name="name">The producer name.</param>
        /// <param name="instance">An instance of an object that implements IProducer.</param>
        /// <returns>The Producer node.</returns>
        public static Producer CreateProducer(Project project, string name, IProducer instance)
        {
            // Builds a producer node around an existing IProducer instance, without raising
            // project events and without leaving a clean root part marked dirty.
            if (project == null)
                throw new ArgumentNullException(Handler.GetValue<string>(1414, Assembly.GetExecutingAssembly()));
            if (name == null)
                throw new ArgumentNullException(Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()));
            if (instance == null)
                throw new ArgumentNullException(Handler.GetValue<string>(2496, Assembly.GetExecutingAssembly()));

            // The part's dirty state is captured so the finally block can undo any dirtiness
            // caused by building the node.
            Packaging.ProjectPart part = project.Package.RootModelPart;
            bool partDirty = part.IsDirty;

            Producer producer;
            // Project events are switched off only if they were on, and restored in the finally
            // block under the same condition.
            bool po = project.EventsOn;

            if (po)
                project.EventsOn = false;

            try
            {
                // The element is created from the instance's runtime type name, so the
                // constructor's type lookup targets that same type.
                XmlElement element = CreateXmlElement(project, instance.GetType().FullName, name, false);

                // The current producer count becomes the creation index, which also becomes the
                // default SortOrder.
                producer = new Producer(project, project.Producers.Count, element);
                // The constructor may already have created its own instance from the type name.
                // Its Production subscription is removed before the supplied instance replaces it.
                if (producer.instance != null)
                    producer.instance.Production -= producer.OnInstanceProduction;
                producer.instance = instance;
                instance.Production += producer.OnInstanceProduction;
                // Setting the cached type directly makes Type return the instance's real type
                // without a lookup.
                producer.cachedType = instance.GetType();
                producer.IsAutoGenerated = true;
            }
            finally
            {
                // Runs even if construction throws, so the project's event state is always
                // restored.
                if (po)
                    project.EventsOn = true;

                // A part that was dirty beforehand is left dirty; only a previously clean part is
                // cleaned.
                if (!partDirty)
                    part.ClearDirty();
            }

            return producer;
        }

        /// <summary>
        /// Creates a producer element in the project's document, with type and name attributes set.
        /// </summary>
        internal static XmlElement CreateXmlElement(Project project, string typeName, string name, bool redefined)
        {
            // Uses the CreateElement(prefix, localName, namespaceURI) overload. The element is
            // created but not appended to the document.
            XmlElement element = project.Element.OwnerDocument.CreateElement(Handler.GetValue<string>(1439, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(1020, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3245, Assembly.GetExecutingAssembly()));
            // This attribute is the one GetTypeName and the TypeName setter read and write.
            XmlUtilities.SetAttribute(element, Handler.GetValue<string>(870, Assembly.GetExecutingAssembly()), typeName);
            XmlUtilities.SetAttribute(element, Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), name);

            // The extra attribute is written only when redefined is true, as bool.ToString(),
            // which gives "True".
            if (redefined)
                XmlUtilities.SetAttribute(element, Handler.GetValue<string>(2871, Assembly.GetExecutingAssembly()), redefined.ToString());

            return element;
        }

        /// <summary>
        /// Writes the start element.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="options">The options.</param>
        protected override void WriteStartElement(XmlWriter writer, ProjectSaveOptions options)
        {
            if (IsAutoGenerated)
                return;

            // producer node
            base.WriteStartElement(writer, options);
        }

        /// <summary>
        /// Writes the specified node struct.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="options">The options.</param>
        /// <returns>
        /// 	<value>True</value> if all the element where written; otherwise <value>False</value> if only part of the element were written.<br/>
        /// If not all the element where written, the element was probably NOT written to the stream at all.
        /// </returns>
        protected override bool Write(XmlWriter writer, ProjectSaveOptions options)
        {
            if (IsAutoGenerated)
                return false;

            return base.Write(writer, options);
        }

        /// <summary>
        /// Writes the child nodes.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="options">The options.</param>
        protected override void WriteChildNodes(XmlWriter writer, ProjectSaveOptions options)
        {
            // The configuration element is written verbatim after the base children, so it
            // survives a save even though it isn't a modeled child node.
            base.WriteChildNodes(writer, options);

            // Uses the first child element of Element, the same one GetConfigurationElement
            // returns.
            XmlElement config = GetConfigurationElement(Element);
            if (config != null)
                config.WriteTo(writer);
        }

        /// <summary>
        /// Supplies the dynamic default for SortOrder, whose ModelValue sets DynamicDefaultValue.
        /// </summary>
        bool IDynamicDefaultValueProvider.TryGetDefaultValue(string propertyName, out object value)
        {
            // Only one property name is supported, the same name SortOrder raises in its change
            // notification. That property defaults to creationIndex.
            if (propertyName == Handler.GetValue<string>(2293, Assembly.GetExecutingAssembly()))
                value = this.creationIndex;
            else
                throw new CodeFluentInternalException(Handler.GetValue<string>(1916, Assembly.GetExecutingAssembly()) + propertyName + Handler.GetValue<string>(1594, Assembly.GetExecutingAssembly()));

            // Never returns false: unknown names throw an internal exception before reaching here.
            return true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Producer"/> is enabled.
        /// </summary>
        /// <value><c>True</c> if enabled; otherwise, <c>False</c>.</value>
        [Category("Production")]
        [ModelLevel(ModelLevel.Advanced)]
        public override bool Enabled
        {
            // Delegates to the base; the override adds the Production category and ModelLevel
            // attributes.
            get { return base.Enabled; }
            set { base.Enabled = value; }
        }

        /// <summary>
        /// Gets the force messages.
        /// </summary>
        /// <value>The force messages.</value>
        [Browsable(false)]
        public override MessageCollection Messages
        {
            // Delegates to the base; the override hides the property from browsing.
            get { return base.Messages; }
        }

        /// <summary>
        /// Gets the producer instance without setting the UIEnabled flag.
        /// </summary>
        /// <value>The instance.</value>
        [DisplayName("Configuration")]
        [Category("Production")]
        [TypeConverter(typeof(PropertiesTypeConverter))]
        [ModelLevel(ModelLevel.Advanced)]
        [Description("Defines the producer specific configuration.")]
        [Editor(typeof(ProducerInstanceEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public IProducer Instance
        {
            get
            {
                // Creates the instance on first use. It can still return null when the type can't
                // be resolved, because EnsureInstance then returns without throwing.
                this.EnsureInstance(true);
                return this.instance;
            }
        }

        /// <summary>
        /// Gets a new instance of the node instance.
        /// </summary>
        /// <returns>A producer instance.</returns>
        public IProducer GetNewInstance()
        {
            // Each call creates a separate instance that is not the cached one and is not
            // subscribed to OnInstanceProduction.
            return this.GetNewInstance(true);
        }

        /// <summary>
        /// Gets a new instance of the node instance.
        /// </summary>
        /// <param name="throwIfNotFound">if set to <c>True</c>, an exception is thrown if the type is not found.</param>
        /// <returns>
        /// A producer instance.
        /// </returns>
        public IProducer GetNewInstance(bool throwIfNotFound)
        {
            // With throwIfNotFound false, every failure path returns null instead of throwing.
            if (this.Element == null)
            {
                if (throwIfNotFound)
                    throw new InvalidOperationException();

                return null;
            }

            // Throws an exception carrying this node and the element's XML when the type attribute
            // is empty.
            if (string.IsNullOrEmpty(this.TypeName))
            {
                if (throwIfNotFound)
                    throw new CodeFluentException(this, MessageFormatter.Format(Handler.GetValue<string>(1412, Assembly.GetExecutingAssembly()), this.Element.OuterXml));

                return null;
            }

            // Resolution tries AssemblyUtilities first and template types second, in the same
            // order the Type property uses.
            Type t = AssemblyUtilities.GetType(this.TypeName, false);
            if (t == null)
            {
                t = Common.Templating.Template.GetTemplateType(this.TypeName);
            }

            // When resolution fails, AssemblyUtilities.GetType is called again with true so the
            // resolver itself reports the failure. The return null below follows only if that call
            // returns.
            if (t == null)
            {
                if (!throwIfNotFound)
                    return null;

                AssemblyUtilities.GetType(this.TypeName, true);
                return null;
            }

            // The object is created from the cached Type property, not from the local t.
            // Activator.CreateInstance needs a public parameterless constructor and throws
            // MissingMethodException without one.
            object o = Activator.CreateInstance(this.Type);

            // An object of the wrong type is reported, or yields null, depending on
            // throwIfNotFound.
            IProducer pr = o as IProducer;
            if (pr == null)
            {
                if (throwIfNotFound)
                    throw new CodeFluentException(this, MessageFormatter.Format(Handler.GetValue<string>(2204, Assembly.GetExecutingAssembly()), this.Type.FullName));

                return null;
            }

            return pr;
        }

        /// <summary>
        /// Creates the cached instance once and subscribes its Production events. An unresolvable
        /// type or a non-IProducer object leaves the field null, so the next call tries again.
        /// </summary>
        private void EnsureInstance(bool throwOnError)
        {
            // An existing instance is kept, whether created here or set by CreateProducer.
            if (this.instance != null)
                return;

            // An unresolvable type is not an error here, even when throwOnError is true.
            if (this.Type == null)
                return;

            // Throws MissingMethodException if the type has no public parameterless constructor,
            // regardless of throwOnError.
            object o = Activator.CreateInstance(this.Type);

            // A type that doesn't implement IProducer leaves the field null.
            this.instance = o as IProducer;
            if (this.instance == null)
            {
                if (throwOnError)
                    Project.Throw(this.Project, new CodeFluentException(this, MessageFormatter.Format(Handler.GetValue<string>(2204, Assembly.GetExecutingAssembly()), this.Type.FullName)));

                return;
            }

            // Subscribes only after a successful cast, so exactly one handler is attached per
            // stored instance.
            this.instance.Production += this.OnInstanceProduction;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user interface enable (this node is definition).
        /// </summary>
        /// <value>
        /// 	<c>True</c> if the user interface is enabled; otherwise, <c>False</c>.
        /// </value>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        public override bool UIEnabled
        {
            // Delegates to the base; the override hides the property from the editor and browsing.
            get { return base.UIEnabled; }
            set { base.UIEnabled = value; }
        }

        /// <summary>
        /// Gets or sets the editor production flags.
        /// </summary>
        /// <value>The editor production flags.</value>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Category("Production")]
        [DisplayName("Production Flags")]
        [ModelLevel(ModelLevel.Advanced)]
        [Description("Defines global options when producing artefacts. All producers do not support all options.")]
        [DefaultValue(ProductionFlags.Undefined)]
        [TypeConverter(typeof(AutomaticTypeConverter))]
        public ProductionFlags EditorProductionFlags
        {
            // The getter shows only the stored attribute, Undefined when absent, not the project
            // default that ProductionFlags falls back to. The setter goes through ProductionFlags.
            get { return XmlUtilities.GetAttribute<ProductionFlags>(Element, "productionFlags", ProductionFlags.Undefined); }
            set { this.ProductionFlags = value; }
        }

        /// <summary>
        /// Gets or sets the production flags. Used by the source file producer.
        /// </summary>
        /// <value>The production flags.</value>
        [Browsable(false)]
        [ModelValue(DefaultValuePath = "Project.DefaultProducer{0}")]
        public override ProductionFlags ProductionFlags
        {
            // The value is worked out once and then cached until the setter resets it. A stored
            // attribute wins; otherwise the project's DefaultProducerProductionFlags is used, or
            // None when there is no project.
            get
            {
                // The sentinel from the field initializer means the flags have not been read yet.
                if (cachedProductionFlags == (ProductionFlags) Handler.GetValue<int>(806, Assembly.GetExecutingAssembly()))
                {
                    // First read uses a namespace-qualified attribute lookup, with the sentinel as
                    // its default.
                    cachedProductionFlags = (ProductionFlags) XmlUtilities.GetAttribute(Element, Handler.GetValue<string>(3435, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3245, Assembly.GetExecutingAssembly()), (Enum) (ProductionFlags) Handler.GetValue<int>(806, Assembly.GetExecutingAssembly()));

                    // Still the sentinel: no usable attribute was found, so a default is chosen
                    // below.
                    if (cachedProductionFlags == (ProductionFlags) Handler.GetValue<int>(806, Assembly.GetExecutingAssembly()))
                    {
                        // A detached producer falls back to None; an attached one uses the
                        // project's default producer flags.
                        Project project = this.Project;
                        if (project == null)
                            cachedProductionFlags = XmlUtilities.GetAttribute<ProductionFlags>(Element, Handler.GetValue<string>(3435, Assembly.GetExecutingAssembly()), ProductionFlags.None);
                        else
                            cachedProductionFlags = XmlUtilities.GetAttribute<ProductionFlags>(Element, Handler.GetValue<string>(3435, Assembly.GetExecutingAssembly()), this.Project.DefaultProducerProductionFlags);
                    }
                }

                return cachedProductionFlags;
            }
            set
            {
                // The comparison is against the base value, not this getter, and an equal value
                // writes nothing.
                if (value != base.ProductionFlags)
                {
                    base.ProductionFlags = value;
                    // Storing the sentinel removes the attribute, so the next read falls back to
                    // the default again.
                    if (value == (ProductionFlags) Handler.GetValue<int>(806, Assembly.GetExecutingAssembly()))
                        XmlUtilities.SetAttribute(Element, Handler.GetValue<string>(3435, Assembly.GetExecutingAssembly()), (string) null);
                    else
                        XmlUtilities.SetAttribute(Element, Handler.GetValue<string>(3435, Assembly.GetExecutingAssembly()), value.ToString());

                    // Resets the cache so the next get reads the attribute that was just written.
                    this.cachedProductionFlags = (ProductionFlags) Handler.GetValue<int>(806, Assembly.GetExecutingAssembly());
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this producer is last in the producers list.
        /// </summary>
        /// <value><c>True</c> if this is last; otherwise, <c>False</c>.</value>
        [Category("Production")]
        [DisplayName("Is Last")]
        [ModelLevel(ModelLevel.Advanced)]
        [Description("Determines if production will stop after this producer.")]
        [ModelValue(false, NodeName = "last")]
        public bool IsLast
        {
            // Reads the "last" attribute, false when absent.
            get { return XmlUtilities.GetAttribute(Element, "last", false); }

            set
            {
                // Writes only when the value differs, in lower case ("true" or "false").
                if (value != this.IsLast)
                    XmlUtilities.SetAttribute(Element, Handler.GetValue<string>(2871, Assembly.GetExecutingAssembly()), value.ToString().ToLowerInvariant());
            }
        }

        /// <summary>
        /// Gets or sets the waiting time (in ms) before executing the producer.
        /// </summary>
        /// <value>The waiting time (in ms) before executing the producer.</value>
        [Category("Production")]
        [DisplayName("Wait Before")]
        [ModelLevel(ModelLevel.Advanced)]
        [Description("Defines the number of milliseconds that the producer waits before doing anything.")]
        [DefaultValue(0)]
        public int WaitBefore
        {
            // Stored as an attribute, 0 when absent; the setter writes any integer without a range
            // check.
            get { return XmlUtilities.GetAttribute<int>(Element, "waitBefore", 0); }
            set { XmlUtilities.SetAttribute(Element, "waitBefore", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the waiting time (in ms) after executing the producer.
        /// </summary>
        /// <value>The waiting time (in ms) after executing the producer.</value>
        [Category("Production")]
        [DisplayName("Wait After")]
        [ModelLevel(ModelLevel.Advanced)]
        [Description("Defines the number of milliseconds that the producer waits after production.")]
        [DefaultValue(0)]
        public int WaitAfter
        {
            // Same storage rules as WaitBefore: an attribute defaulting to 0 with no range check.
            get { return XmlUtilities.GetAttribute<int>(Element, "waitAfter", 0); }
            set { XmlUtilities.SetAttribute(Element, "waitAfter", value.ToString()); }
        }

        /// <summary>
        /// Gets or sets the sort order of this producer in the producers sub collection. A value of -1 means the sort order is undefined.
        /// </summary>
        /// <value>The sort order.</value>
        [Browsable(false)]
        [ModelValue(DynamicDefaultValue = true)]
        public int SortOrder
        {
            // An absent attribute yields creationIndex. For example, the fourth producer created,
            // with index 3 and no sortOrder attribute, reports 3.
            get { return XmlUtilities.GetAttribute(Element, "sortOrder", this.creationIndex, CultureInfo.CurrentCulture); }
            set
            {
                // Comparing with the effective value means that setting the current creation index
                // while no attribute exists writes nothing.
                if (value == this.SortOrder)
                    return;

                // Called before the attribute changes, as the TypeName setter also does.
                this.RecomputeUniqueIds();

                // -1 removes the attribute, so the getter then returns creationIndex rather than
                // -1.
                if (value == -1)
                    XmlUtilities.SetAttribute(Element, Handler.GetValue<string>(1801, Assembly.GetExecutingAssembly()), (string) null);
                else
                    XmlUtilities.SetAttribute(Element, Handler.GetValue<string>(1801, Assembly.GetExecutingAssembly()), value.ToString());

                // Raises the change with the property name that TryGetDefaultValue also
                // recognizes.
                OnPropertyChanged(Handler.GetValue<string>(2293, Assembly.GetExecutingAssembly()));
            }
        }

        /// <summary>
        /// Gets or sets the editor sort order.
        /// </summary>
        /// <value>The editor sort order.</value>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Category("Production")]
        [DisplayName("Production Order")]
        [ModelLevel(ModelLevel.Advanced)]
        [Description("Determines this producer order in the collection of producers. An empty value or -1 means the sort order is undefined.")]
        [DefaultValue(-1)]
        [TypeConverter(typeof(AutomaticTypeConverter))]
        public int EditorSortOrder
        {
            // Unlike SortOrder, an absent attribute reads as -1 here, so the editor shows
            // "undefined" where SortOrder reports creationIndex.
            get { return XmlUtilities.GetAttribute<int>(Element, "sortOrder", -1); }
            set
            {
                if (EditorSortOrder == value)
                    return;
                // Routes through SortOrder so the id recomputation, the attribute removal on -1
                // and the change notification all apply.
                this.SortOrder = value;
            }
        }

        /// <summary>
        /// Gets the type of the instance.
        /// </summary>
        /// <value>The type of the instance.</value>
        [Category("Production")]
        [Browsable(false)]
        public Type Type
        {
            // Resolves the type named by TypeName, first through AssemblyUtilities without
            // throwing, then as a template type.
            get
            {
                // Reading TypeName here may report an error when the element has no type
                // attribute.
                if (this.cachedType == null && this.TypeName != null)
                {
                    this.cachedType = AssemblyUtilities.GetType(this.TypeName, false);
                    // A type that isn't found stays null and is looked up again on the next
                    // access.
                    if (this.cachedType == null)
                    {
                        this.cachedType = Common.Templating.Template.GetTemplateType(this.TypeName);
                    }
                }

                return this.cachedType;
            }
        }

        /// <summary>
        /// Occurs when an Xml node is changed.
        /// </summary>
        /// <param name="e">The <see cref="XmlNodeChangedEventArgs"/> instance containing the event data.</param>
        protected internal override void XmlChanged(XmlNodeChangedEventArgs e)
        {
            // Keeps the name field in step when the name attribute is changed directly in the DOM.
            // It doesn't check for duplicates or raise PropertyChanged, as the Name setter does.
            base.XmlChanged(e);

            // Only changes whose new parent is an attribute are examined, and only the name
            // attribute is handled.
            XmlAttribute na = e.NewParent as XmlAttribute;
            if (na != null)
                if ((na.Name == Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly())))
                {
                    string newName = ConvertUtilities.Nullify(na.Value, true);

                    // Ids are recomputed only when the value really changed. After the Name
                    // setter, which assigns the field first, this check finds them equal.
                    if (newName != this.name)
                    {
                        this.name = newName;
                        this.RecomputeUniqueIds();
                    }
                }
        }

        /// <summary>
        /// Gets or sets the name of the producer.
        /// </summary>
        /// <value>The name.</value>
        [Category("Production")]
        [DisplayName("Name")]
        [Description("Defines a name for this producer. The name is optional and used for tracing during build phase.")]
        [ModelValue(null)]
        [ModelLevel(ModelLevel.Advanced)]
        public string Name
        {
            // Rules: the value is passed through ConvertUtilities.Nullify, must not be empty, and
            // must not already be used by another producer of the project. The field is set before
            // the attribute so XmlChanged sees no change.
            get { return this.name; }
            set
            {
                value = ConvertUtilities.Nullify(value, true);

                if (value == this.name)
                    return;

                // Empty names are rejected with ArgumentNullException.
                if (string.IsNullOrEmpty(value))
                    throw new ArgumentNullException(Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), MessageFormatter.Format(Handler.GetValue<string>(1262, Assembly.GetExecutingAssembly())));

                // A taken name is also reported as ArgumentNullException, with a message naming
                // the value and the node type. The check is skipped for a detached producer.
                if (this.Project != null && this.Project.Producers[value] != null)
                    throw new ArgumentNullException(Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), MessageFormatter.Format(Handler.GetValue<string>(1105, Assembly.GetExecutingAssembly()), value, this.NodeType));

                // Assigning the field before writing the attribute keeps XmlChanged from treating
                // its own write as a new change.
                this.name = value;
                XmlUtilities.SetAttribute(Element, Handler.GetValue<string>(2802, Assembly.GetExecutingAssembly()), value);

                // Ids are recomputed after the name changes, then listeners are notified.
                this.RecomputeUniqueIds();
                OnPropertyChanged(Handler.GetValue<string>(2255, Assembly.GetExecutingAssembly()));
            }
        }

        /// <summary>
        /// Gets the producers.
        /// </summary>
        /// <value>The producers.</value>
        [Category("Production")]
        [DisplayName("Sub Producers")]
        [ModelLevel(ModelLevel.Advanced)]
        [DefaultValue(null)]
        [Description("Defines a list of sub producers.")]
        public SubProducerCollection SubProducers
        {
            // Assigned once in each constructor; the setter is private.
            get { return this.subProducers; }
            private set { this.subProducers = value; }
        }

        /// <summary>
        /// Gets (CREATE) the child configuration element.
        /// </summary>
        /// <returns>Returns the child configuration element (CREATE IT IF NEEDED).</returns>
        public XmlElement GetChildConfigurationElement()
        {
            // Throws InvalidOperationException when there is no element. It returns null when the
            // element has no owner document to create a child in.
            if (this.Element == null)
                throw new InvalidOperationException();

            XmlElement ce = GetConfigurationElement(this.Element);
            // Creates a child only when the element has no child element at all.
            if (ce == null)
            {
                // An element without an owner document gets no configuration child, and null is
                // returned.
                if (this.Element.OwnerDocument != null)
                {
                    ce = this.Element.OwnerDocument.CreateElement(Handler.GetValue<string>(1439, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(383, Assembly.GetExecutingAssembly()), Handler.GetValue<string>(3245, Assembly.GetExecutingAssembly()));
                    this.Element.AppendChild(ce);
                }
            }

            // The created element is appended to Element, so the next GetConfigurationElement call
            // finds it.
            return ce;
        }

        /// <summary>
        /// Gets the configuration element.
        /// </summary>
        /// <returns>The instance configuration XML element, null if element not found.</returns>
        public XmlElement GetConfigurationElement()
        {
            // Returns null when no configuration is present, unlike GetChildConfigurationElement,
            // which creates one.
            return GetConfigurationElement(this.Element);
        }

        /// <summary>
        /// Gets the configuration element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>The instance configuration XML element, null if element not found.</returns>
        public static XmlElement GetConfigurationElement(XmlElement element)
        {
            // Throws ArgumentNullException for a null element.
            if (element == null)
                throw new ArgumentNullException(Handler.GetValue<string>(961, Assembly.GetExecutingAssembly()));

            // The first child that is an element is returned whatever its name. Text and comment
            // nodes are skipped.
            foreach (XmlNode child in element.ChildNodes)
            {
                XmlElement ce = child as XmlElement;
                if (ce != null)
                    return ce;
            }

            return null;
        }

        /// <summary>
        /// Gets the type string.
        /// </summary>
        /// <param name="element">The element to read from.</param>
        /// <returns>Returns the producer instance type string.</returns>
        public static string GetTypeName(XmlElement element)
        {
            // Reads the type attribute that CreateXmlElement and the TypeName setter write.
            if (element == null)
                throw new ArgumentNullException(Handler.GetValue<string>(961, Assembly.GetExecutingAssembly()));

            // A missing attribute gives null, which callers treat as "no type".
            return ConvertUtilities.Nullify(XmlUtilities.GetAttribute(element, Handler.GetValue<string>(870, Assembly.GetExecutingAssembly()), (string) null), true);
        }

        /// <summary>
        /// Gets or sets the type string.
        /// </summary>
        /// <value>The type string.</value>
        [Category("Production")]
        [DisplayName("Type Name")]
        [ModelLevel(ModelLevel.Advanced)]
        [Description("Defines the Clr full type name of the producer implementation. A producer must implement the IProducer interface.")]
        [ModelValue(AlwaysWrite = true)]
        [ReadOnly(true)]
        public string TypeName
        {
            // Cached after the first successful read. When the attribute is missing, an error is
            // reported through Project.Throw and the cache stays null, so the next read reports it
            // again.
            get
            {
                if (this.cachedTypeName == null)
                {
                    this.cachedTypeName = Producer.GetTypeName(this.Element);
                    if (this.cachedTypeName == null)
                        Project.Throw(this.Project, new CodeFluentException(this, MessageFormatter.Format(Handler.GetValue<string>(1412, Assembly.GetExecutingAssembly()), this.Element.OuterXml)));
                }

                return this.cachedTypeName;
            }

            set
            {
                // Compared with the stored attribute rather than the cache, so an unchanged value
                // writes nothing and raises no change.
                if (value == Producer.GetTypeName(this.Element))
                    return;

                // Ids are recomputed before the attribute is updated, then the cache and listeners
                // follow.
                this.RecomputeUniqueIds();
                XmlUtilities.SetAttribute(Element, Handler.GetValue<string>(870, Assembly.GetExecutingAssembly()), value);
                this.cachedTypeName = value;

                OnPropertyChanged(Handler.GetValue<string>(2715, Assembly.GetExecutingAssembly()));
            }
        }

        /// <summary>
        /// Non-generic comparison for sorting APIs that take object.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            if (object.ReferenceEquals(obj, null))
                throw new ArgumentNullException(Handler.GetValue<string>(439, Assembly.GetExecutingAssembly()));

            // A non-null object that isn't a Producer gives ArgumentException.
            Producer sp = obj as Producer;
            if (object.ReferenceEquals(sp, null))
                throw new ArgumentException(null, Handler.GetValue<string>(439, Assembly.GetExecutingAssembly()));

            return this.CompareTo(sp);
        }

        /// <summary>
        /// Compares to an other producer.
        /// </summary>
        /// <param name="producer">The producer.</param>
        /// <returns></returns>
        public int CompareTo(Producer producer)
        {
            // Orders producers only by SortOrder. Two producers with equal SortOrder compare as 0,
            // whatever their names or types.
            if (producer == null)
                throw new ArgumentNullException(Handler.GetValue<string>(1020, Assembly.GetExecutingAssembly()));

            // Both sides use the effective SortOrder, so producers without an attribute order by
            // creation index.
            return this.SortOrder.CompareTo(producer.SortOrder);
        }

        #region Producer Delegate

        /// <summary>
        /// Every event reaches Project.OnProducerEvent, including a null event. One event type is
        /// also written to the console in out-of-process mode.
        /// </summary>
        public void OnInstanceProduction(object sender, ProductionEventArgs e)
        {
            // Events raised while the producer is detached are dropped.
            if (this.Project == null)
                return;

            // The event type is widened to long and compared with a Handler value; only that type
            // is echoed to the console.
            if (e != null)
                if ((long)e.EventType == Handler.GetValue<int>(1344, Assembly.GetExecutingAssembly()))
                    if (this.Project.IsOutOfProcessMode)
                    {
                        string filePath, componentName;
                        e.GetExceptionAndMessage(out filePath, out componentName);

                        // The text is made of two labeled parts, the component name and then the
                        // file path, each closed by the same end marker. GetMarkedValue looks for
                        // these parts.
                        string text = Handler.GetValue<string>(2804, Assembly.GetExecutingAssembly()) + componentName + Handler.GetValue<string>(1543, Assembly.GetExecutingAssembly());
                        text += Handler.GetValue<string>(3407, Assembly.GetExecutingAssembly()) + filePath + Handler.GetValue<string>(1543, Assembly.GetExecutingAssembly());

                        // As in AddToGeneratedFiles, the leading newline makes the marker start a
                        // fresh line so the parent's StartsWith check finds it.
                        Console.WriteLine(Environment.NewLine + Handler.GetValue<string>(3401, Assembly.GetExecutingAssembly()) + text);
                    }

            // Forwarding happens after any console echo, in both in-process and out-of-process
            // mode.
            this.Project.OnProducerEvent(sender, e);
        }

        #endregion

        /// <summary>
        /// Reads a line of an out-of-process production's output: a warning the child relayed in
        /// marked form (see OnProductionEvent) becomes a warning event again; any other line is
        /// information.
        /// </summary>
        internal static ProductionEventArgs ParseProductionEvent(Project project, string line)
        {
            // Null or empty lines produce no event.
            if (string.IsNullOrEmpty(line))
                return null;

            string marker = Handler.GetValue<string>(3401, Assembly.GetExecutingAssembly());
            // An empty marker string would match every line, so in that case all lines are treated
            // as information.
            if (string.IsNullOrEmpty(marker) || !line.StartsWith(marker, StringComparison.Ordinal))
                return ProductionEventArgs.CreateInformationEvent(line);

            // The marker is stripped so the labels are searched only in the relayed text.
            string text = line.Substring(marker.Length);
            string end = Handler.GetValue<string>(1543, Assembly.GetExecutingAssembly());
            // Each value is found independently. A missing label gives null for that value, and
            // the warning event is still created.
            string componentName = GetMarkedValue(text, Handler.GetValue<string>(2804, Assembly.GetExecutingAssembly()), end);
            string filePath = GetMarkedValue(text, Handler.GetValue<string>(3407, Assembly.GetExecutingAssembly()), end);
            // A warning event is built from the two extracted values.
            return ProductionEventArgs.CreateWarningEvent(filePath, componentName);
        }

        /// <summary>
        /// Returns the text between the first occurrence of start and the next occurrence of end
        /// after it. A missing start gives null; a missing or empty end gives the rest of the text.
        /// </summary>
        private static string GetMarkedValue(string text, string start, string end)
        {
            if (string.IsNullOrEmpty(start))
                return null;

            // Uses ordinal search, so the match is exact and culture rules play no part.
            int index = text.IndexOf(start, StringComparison.Ordinal);
            if (index < 0)
                return null;

            index += start.Length;
            // The search for end begins after the start label, so an end marker that appears
            // earlier in the text is ignored.
            int last = string.IsNullOrEmpty(end) ? -1 : text.IndexOf(end, index, StringComparison.Ordinal);
            // Worked example: for text "a[b]c", start "[" and end "]", index becomes 2 and last is
            // 3, so "b" is returned. For "a[bc", the result is "bc".
            return last < 0 ? text.Substring(index) : text.Substring(index, last - index);
        }

        /// <summary>
        /// Represents the method that will handle producer production events.
        /// </summary>
        public delegate void OnProductionEventHandler(object sender, ProductionEventArgs e);
    }
}
