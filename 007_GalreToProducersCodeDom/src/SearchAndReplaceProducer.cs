namespace GalreTo.Producers.CodeDom
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml;
    using System.Xml.XPath;

    using GalreTo.Model;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Design;
    using GalreTo.Runtime.Utilities;

    using SR = GalreTo.Producers.CodeDom.Resources.SR;

    using CategoryAttribute = System.ComponentModel.CategoryAttribute;
    using DefaultValueAttribute = System.ComponentModel.DefaultValueAttribute;
    using DescriptionAttribute = System.ComponentModel.DescriptionAttribute;
    using ModelLevelAttribute = GalreTo.Model.Common.Design.ModelLevelAttribute;
    using ModelLevel = GalreTo.Model.Common.Design.ModelLevel;
    using DisplayNameAttribute = System.ComponentModel.DisplayNameAttribute;

    /// <summary>
    /// A producer that applies search and replace patches to files.
    /// </summary>
    [DisplayName("Patch")]
    [Category("Utility Producers")]
    public class SearchAndReplaceProducer : IProducer, IProjectNode, IConfigurable, IFormattable, IDesignProducer, IHelpProvider, Model.Common.INodeInfo, IXmlLineInfo
    {
        private const string PatchToken = "patch";

        /// <summary>
        /// Occurs when a file is produced.
        /// </summary>
        public event Producer.OnProductionEventHandler Production;

        private XmlElement _element = null;

        private CodeDomProducer _modelProducer;

        /// <summary>
        /// Initializes the producer.
        /// </summary>
        /// <param name="project">The project the producer is assigned to.</param>
        /// <param name="producer">The reference to the produce element that describe this producer.</param>
        public void Initialize(Project project, Producer producer)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            if (producer == null)
            {
                throw new ArgumentNullException("producer");
            }
            Project = project;
            Producer = producer;
            _element = producer.GetChildConfigurationElement();
        }

        /// <summary>
        /// Reconfigure the producer.
        /// </summary>
        protected virtual void Reconfigure()
        {
            _modelProducer = null;
        }

        /// <summary>
        /// Gets or sets the parent <see cref="Project" /> that owns this node.
        /// </summary>
        /// <value>
        /// The parent <see cref="Project" /> that owns this node.
        /// </value>
        [Browsable(false)]
        public Project Project
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the <see cref="Producer"/> this producer inherits from.
        /// <para>
        /// This property could be a <see langword="null"/> reference.
        /// </para>
        /// <para>This property is <see cref="Browsable" /> <see langword="false" />.</para>
        /// </summary>
        /// <value>
        /// The producer belonging to the project that is responsible to create this producer. This property can return <c>null</c>.
        /// </value>
        [Browsable(false)]
        public Producer Producer
        {
            get;
            private set;
        }

        /// <summary>
        /// Raises the <see cref="Production"/> event.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="ProductionEventArgs"/> instance containing the event data.</param>
        protected virtual void OnProduction(object sender, ProductionEventArgs e)
        {
            if (Production != null)
            {
                Production(sender, e);
            }
        }

        /// <summary>
        /// <para>Gets a value specifying how code generation should be handled.</para>
        /// <para>This property is <see cref="Browsable"/>(false).</para>
        /// </summary>
        /// <value>
        /// The production flags.
        /// </value>
        [Browsable(false)]
        public virtual ProductionFlags ProductionFlags
        {
            get
            {
                // When the element has no productionFlags attribute, the flags of the owning
                // Producer are used.
                return _element.GetAttribute<ProductionFlags>("productionFlags", Producer.ProductionFlags);
            }
            set
            {
                _element.SetAttribute("productionFlags", value.ToString());
            }
        }

        /// <summary>
        /// <para>Gets or sets a value specifying if the errors are recoverable or not.</para>
        /// </summary>
        /// <value>
        /// <para>If <see langword="true" />, continue on error; otherwise, <see langword="false" />.</para>
        /// <para>The default value is <see langword="true" />.</para>
        /// </value>
        [DisplayName("Continue On Error")]
        [Category("Production")]
        [Description("Continue if an error occurs.")]
        [ModelLevel(ModelLevel.Advanced)]
        [DefaultValue(true)]
        public virtual bool ContinueOnError
        {
            get
            {
                return (ProductionFlags & ProductionFlags.ContinueOnError) == ProductionFlags.ContinueOnError;
            }
            set
            {
                if (value)
                {
                    // Setting the flag writes the whole flags value to this element, which from
                    // then on no longer follows the owning Producer's flags.
                    ProductionFlags |= ProductionFlags.ContinueOnError;
                }
                else
                {
                    ProductionFlags &= ~ProductionFlags.ContinueOnError;
                }
            }
        }

        /// <summary>
        /// Applies the configured patches.
        /// </summary>
        public virtual void Produce()
        {
            // ModelProducer is resolved lazily from the project and cached until Reconfigure
            // clears it.
            ProducePatches(Project, ModelProducer, this, OnProduction, ProductionFlags, _element);
        }

        /// <summary>
        /// Produces the patches.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="modelProducer">The model producer.</param>
        /// <param name="producer">The producer.</param>
        /// <param name="onProductionHandler">The on production handler.</param>
        /// <param name="flags">The flags.</param>
        /// <param name="element">The element.</param>
        public static void ProducePatches(Project project, CodeDomProducer modelProducer, IProducer producer, Producer.OnProductionEventHandler onProductionHandler, ProductionFlags flags, XmlElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            // Only child elements named "patch" are applied, in document order; other children and
            // text nodes are ignored.
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement e = node as XmlElement;
                if (e != null && e.LocalName == PatchToken)
                {
                    Patch(project, modelProducer, producer, onProductionHandler, flags, e);
                }
            }
        }

        /// <summary>
        /// <para>Gets search and replace patches to apply.</para>
        /// </summary>
        /// <value>The patches.</value>
        [TypeConverter(typeof(CollectionTypeConverter))]
        [Description("Defines the set of patches to apply.")]
        [ModelLevel(ModelLevel.Advanced)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DisplayName("Patches")]
        [Category("Production")]
        public SortableBindingList<SearchAndReplaceProducerPatch> Patches
        {
            get
            {
                // The list is built once from the configuration element and cached; it is not
                // rebuilt if the element is replaced later.
                if (_patches == null)
                {
                    _patches = new SortableBindingList<SearchAndReplaceProducerPatch>();
                    foreach (XmlNode node in _element.ChildNodes)
                    {
                        XmlElement e = node as XmlElement;
                        if (e != null && e.LocalName == PatchToken)
                        {
                            SearchAndReplaceProducerPatch p = new SearchAndReplaceProducerPatch();
                            p.ReadFrom(e);
                            _patches.Add(p);
                        }
                    }
                    _patches.ListChanged += OnPatchesListChanged;
                }
                return _patches;
            }
        }

        private SortableBindingList<SearchAndReplaceProducerPatch> _patches;

        /// <summary>
        /// Any list change rebuilds every patch element from the whole list, so element order
        /// always follows list order and any unsaved edits to patch elements are replaced.
        /// </summary>
        private void OnPatchesListChanged(object sender, ListChangedEventArgs e)
        {
            if (_element == null)
            {
                return;
            }
            // Matching elements are collected first because removing children while enumerating
            // ChildNodes would disturb the enumeration.
            List<XmlElement> toDelete = new List<XmlElement>();
            foreach (XmlNode node in _element.ChildNodes)
            {
                XmlElement e2 = node as XmlElement;
                if (e2 != null && e2.LocalName == PatchToken)
                {
                    toDelete.Add(e2);
                }
            }
            foreach (XmlElement p in toDelete)
            {
                p.ParentNode.RemoveChild(p);
            }
            XmlDocument xd = _element.OwnerDocument;
            SortableBindingList<SearchAndReplaceProducerPatch> patches = (SortableBindingList<SearchAndReplaceProducerPatch>)sender;
            foreach (SearchAndReplaceProducerPatch p in patches)
            {
                XmlElement element = xd.CreateElement(PatchToken);
                p.WriteTo(element);
                _element.AppendChild(element);
            }
        }

        /// <summary>
        /// Gets model producer.
        /// </summary>
        [Browsable(false)]
        public CodeDomProducer ModelProducer
        {
            get
            {
                return _modelProducer ?? (_modelProducer = (CodeDomProducer)BaseProducer.GetProducer(Project, null, typeof(CodeDomProducer)));
            }
        }

        /// <summary>
        /// Patches the specified project.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="modelProducer">The model producer.</param>
        /// <param name="producer">The producer.</param>
        /// <param name="onProductionHandler">The on production handler.</param>
        /// <param name="flags">The flags.</param>
        /// <param name="element">The element.</param>
        public static void Patch(Project project, CodeDomProducer modelProducer, IProducer producer, Producer.OnProductionEventHandler onProductionHandler, ProductionFlags flags, XmlElement element)
        {
            if (element == null)
            {
                throw new ArgumentNullException("element");
            }
            // Path, pattern and replace are required; an empty value counts as missing and stops
            // the run even when ContinueOnError is set.
            string path = element.GetAttribute<string>("path", null);
            if (string.IsNullOrEmpty(path))
            {
                throw new CodeFluentCodeDomProducerException(SR.GetString(SR.missingSarProducerAttribute, "path", element.OuterXml));
            }
            string pattern = element.GetAttribute<string>("pattern", null);
            if (string.IsNullOrEmpty(pattern))
            {
                throw new CodeFluentCodeDomProducerException(SR.GetString(SR.missingSarProducerAttribute, "pattern", element.OuterXml));
            }
            // The pattern is only formatted on request because regex quantifiers such as {2,3}
            // would otherwise be read as format items and fail.
            if (element.GetAttribute("patternNeedsArgs", false))
            {
                pattern = FormatArgument(project, modelProducer, pattern);
            }
            string replace = element.GetAttribute<string>("replace", null);
            if (string.IsNullOrEmpty(replace))
            {
                throw new CodeFluentCodeDomProducerException(SR.GetString(SR.missingSarProducerAttribute, "replace", element.OuterXml));
            }
            // The replacement is always formatted, so any literal brace in it must be written
            // doubled.
            replace = FormatArgument(project, modelProducer, replace);
            // Separator, quote and assignment characters are passed through to SearchAndReplace;
            // their defaults are ';', '"' and '='.
            char replaceSeparator = element.GetAttribute("replaceSeparator", ';');
            char replaceQuote = element.GetAttribute("replaceQuote", '"');
            char replaceAssignment = element.GetAttribute("replaceAssignment", '=');
            string fileSearchPattern = element.GetAttribute<string>("fileSearchPattern", null);
            string directorySearchPattern = element.GetAttribute<string>("directorySearchPattern", null);
            // Compiled is on by default because one Regex instance is reused for every file in the
            // tree.
            RegexOptions regexOptions = element.GetAttribute("regexOptions", RegexOptions.IgnoreCase | RegexOptions.Compiled);
            Encoding encoding = null;
            string s = element.GetAttribute<string>("encoding", null);
            if (!string.IsNullOrEmpty(s))
            {
                int codePage;
                // A numeric value is taken as a code page, anything else as an encoding name; an
                // unknown one throws before any file is touched.
                if (int.TryParse(s, out codePage))
                {
                    encoding = Encoding.GetEncoding(codePage);
                }
                else
                {
                    encoding = Encoding.GetEncoding(s);
                }
            }
            SearchAndReplace sar = new SearchAndReplace(pattern, replace, regexOptions, replaceSeparator, replaceQuote, replaceAssignment);
            path = FormatArgument(project, modelProducer, path);
            // Relative paths are resolved against the package directory, not the process's current
            // directory.
            if (!Path.IsPathRooted(path))
            {
                path = Path.Combine(project.Package.DirectoryPath, path);
            }
            if (onProductionHandler != null)
            {
                // This information event carries the already formatted path, pattern and
                // replacement values.
                onProductionHandler(producer, ProductionEventArgs.CreateInformationEvent("Patching path='" + path + "' pattern='" + pattern + "' replace='" + replace + "' encoding='" + (encoding == null ? null : encoding.HeaderName) + "' regexOptions='" + regexOptions + "' fileSearchPattern='" + fileSearchPattern + "' directorySearchPattern='" + directorySearchPattern + "'"));
            }
            // Anything that is not an existing directory is treated as a file, so a missing path
            // goes to PatchFile and fails on read there.
            if (Directory.Exists(path))
            {
                PatchDirectory(project, modelProducer, producer, onProductionHandler, flags, sar, path, fileSearchPattern, directorySearchPattern, encoding);
            }
            else
            {
                PatchFile(project, modelProducer, producer, onProductionHandler, flags, sar, path, encoding);
            }
        }

        /// <summary>
        /// Patches the directory.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="modelProducer">The model producer.</param>
        /// <param name="producer">The producer.</param>
        /// <param name="onProductionHandler">The on production handler.</param>
        /// <param name="flags">The flags.</param>
        /// <param name="sar">The sar.</param>
        /// <param name="directoryPath">The directory path.</param>
        /// <param name="fileSearchPattern">The file search pattern.</param>
        /// <param name="directorySearchPattern">The directory search pattern.</param>
        /// <param name="encoding">The encoding.</param>
        public static void PatchDirectory(Project project, CodeDomProducer modelProducer, IProducer producer, Producer.OnProductionEventHandler onProductionHandler, ProductionFlags flags, SearchAndReplace sar, string directoryPath, string fileSearchPattern, string directorySearchPattern, Encoding encoding)
        {
            if (sar == null)
            {
                throw new ArgumentNullException("sar");
            }
            if (directoryPath == null)
            {
                throw new ArgumentNullException("directoryPath");
            }
            string[] paths;
            // A null pattern lists every file; GetFiles matches only the top level, and recursion
            // below is done by hand so the directory filter can apply at each level.
            if (fileSearchPattern == null)
            {
                paths = Directory.GetFiles(directoryPath);
            }
            else
            {
                paths = Directory.GetFiles(directoryPath, fileSearchPattern);
            }
            foreach (string p in paths)
            {
                PatchFile(project, modelProducer, producer, onProductionHandler, flags, sar, p, encoding);
            }
            string[] directories;
            if (directorySearchPattern == null)
            {
                directories = Directory.GetDirectories(directoryPath);
            }
            else
            {
                // The directory filter prunes the walk: a subdirectory whose name does not match
                // is skipped together with everything under it.
                directories = Directory.GetDirectories(directoryPath, directorySearchPattern);
            }
            foreach (string d in directories)
            {
                // Files of a directory are patched before its subdirectories are visited.
                PatchDirectory(project, modelProducer, producer, onProductionHandler, flags, sar, d, fileSearchPattern, directorySearchPattern, encoding);
            }
        }

        private static string FormatArgument(Project project, CodeDomProducer modelProducer, string arg)
        {
            if (arg == null)
            {
                return null;
            }
            try
            {
                // The format string receives "{0}" as its own argument 0, so a literal {0}
                // survives formatting and reaches the regex or replacement unchanged; {1} is the
                // project and {2} the model producer. Braces meant literally must be doubled,
                // otherwise string.Format throws and the error is rewrapped with the offending
                // text.
                return string.Format(project.Culture, arg, "{0}", project, modelProducer);
            }
            catch (Exception ex)
            {
                throw new CodeFluentCodeDomProducerException(SR.GetString(SR.formatErrorSarProducer, arg), ex);
            }
        }

        /// <summary>
        /// Patches the file.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="modelProducer">The model producer.</param>
        /// <param name="producer">The producer.</param>
        /// <param name="onProductionHandler">The on production handler.</param>
        /// <param name="flags">The flags.</param>
        /// <param name="sar">The sar.</param>
        /// <param name="filePath">The file path.</param>
        /// <param name="encoding">The encoding.</param>
        public static void PatchFile(Project project, CodeDomProducer modelProducer, IProducer producer, Producer.OnProductionEventHandler onProductionHandler, ProductionFlags flags, SearchAndReplace sar, string filePath, Encoding encoding)
        {
            if (sar == null)
            {
                throw new ArgumentNullException("sar");
            }
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }
            try
            {
                string content;
                // With no encoding the framework detects a byte order mark and otherwise reads
                // UTF-8; writing back then uses UTF-8 without a BOM, which can change a file's
                // encoding.
                if (encoding == null)
                {
                    content = File.ReadAllText(filePath);
                }
                else
                {
                    content = File.ReadAllText(filePath, encoding);
                }
                string newContent = sar.Replace(content);
                // An unchanged result skips the write entirely, so the file's timestamp and
                // protection are left alone and a no-op event is raised instead.
                if (newContent == content)
                {
                    if (onProductionHandler != null)
                    {
                        onProductionHandler(producer, ProductionEventArgs.CreateFileWriteEvent(filePath, "NoPatchFile"));
                    }
                    return;
                }
                // Creating the directory and unprotecting the file happen only after a change is
                // known, and not under DontUnprotect (as BaseProducer.PathUnprotect); with that
                // flag a read-only target makes the write throw.
                if ((flags & ProductionFlags.DontUnprotect) != ProductionFlags.DontUnprotect)
                {
                    IOUtilities.PathCreateDirectory(filePath);
                    IOUtilities.PathUnprotect(filePath);
                }
                if (encoding == null)
                {
                    File.WriteAllText(filePath, newContent);
                }
                else
                {
                    File.WriteAllText(filePath, newContent, encoding);
                }
                if (onProductionHandler != null)
                {
                    onProductionHandler(producer, ProductionEventArgs.CreateFileWriteEvent(filePath, "PatchFile"));
                }
            }
            catch (Exception ex)
            {
                // Without ContinueOnError the original exception propagates and stops the
                // remaining patches; with it the failure becomes a warning and processing goes on
                // with the next file.
                if ((flags & ProductionFlags.ContinueOnError) != ProductionFlags.ContinueOnError)
                {
                    throw;
                }
                if (onProductionHandler != null)
                {
                    onProductionHandler(producer, ProductionEventArgs.CreateWarningEvent("Error patching file '" + filePath + "': " + ex.Message, "PatchFileError"));
                }
            }
        }

        /// <summary>
        /// Terminates the producer.
        /// <para>This method is called when code generation is done.</para>
        /// </summary>
        public virtual void Terminate()
        {
        }

        XmlElement IConfigurable.Element
        {
            get
            {
                return _element;
            }
            set
            {
                // Assigning the same element again is ignored, so cached state survives; a
                // different element clears the cached model producer.
                if (_element == value)
                {
                    return;
                }
                _element = value;
                Reconfigure();
            }
        }

        /// <summary>
        /// Formats the value of the current instance using the specified format.
        /// </summary>
        /// <param name="format">The format to use.</param>
        /// <param name="formatProvider">The provider to use when formatting the value.</param>
        /// <returns>
        /// The formatted string representation of this instance's value.
        /// </returns>
        public virtual string ToString(string format, IFormatProvider formatProvider)
        {
            if (String.IsNullOrEmpty(format))
            {
                return base.ToString();
            }
            // A format of the form "Element[xpath]" returns the value of the first matching node
            // under the configuration element, or an empty string when none matches.
            if (format.StartsWith("Element[") && format.EndsWith("]") && _element != null)
            {
                // Eight characters are skipped for the prefix "Element[" and one more for the
                // closing bracket; for "Element[@path]" the XPath is "@path".
                string xpath = format.Substring(8, format.Length - 8 - 1);
                string v;
                try
                {
                    XmlNode n = _element.SelectSingleNode(xpath);
                    if (n == null)
                    {
                        return string.Empty;
                    }
                    v = n.Value;
                }
                catch
                {
                    return "Element[" + xpath + "]";
                }
                return (v);
            }
            return ConvertUtilities.Format(this, format, formatProvider);
        }

        string IHelpProvider.GetHelpUrl(object node)
        {
            return "StandardProducers_PatchProducer.html";
        }

        IEnumerable<string> IDesignProducer.GetReferences(IDictionary<string, object> context)
        {
            yield break;
        }

        /// <summary>
        /// A version of 0.0 is returned, so this producer states no target framework.
        /// </summary>
        Version IDesignProducer.TargetFrameworkVersion
        {
            get { return new Version(0, 0); }
        }

        IEnumerable<IDesignProducerMenu> IDesignProducer.EnumerateMenus(IServiceProvider serviceProvider, IDictionary<string, object> context)
        {
            yield break;
        }

        bool IDesignProducer.ExecuteMenu(IServiceProvider serviceProvider, IDictionary<string, object> context, int index)
        {
            return false;
        }

        Guid Model.Common.INodeInfo.Id
        {
            get { return this.Producer == null ? Guid.Empty : ((Model.Common.INodeInfo)this.Producer).Id; }
        }

        string Model.Common.INodeInfo.FilePath
        {
            get { return this.Producer == null ? null : ((Model.Common.INodeInfo)this.Producer).FilePath; }
        }

        /// <summary>
        /// Gets a value indicating whether the current XML node has line information.
        /// </summary>
        public bool HasLineInfo()
        {
            Model.Common.INodeInfo nodeInfo = Node.GetNodeInfo(this);
            return nodeInfo != null && ((IXmlLineInfo)nodeInfo).HasLineInfo();
        }

        /// <summary>
        /// Gets the current line number.
        /// </summary>
        public int LineNumber
        {
            get
            {
                Model.Common.INodeInfo nodeInfo = Node.GetNodeInfo(this);
                // Without node info or line information, 0 is reported, as IXmlLineInfo does for
                // unknown positions.
                if (nodeInfo == null || !((IXmlLineInfo)nodeInfo).HasLineInfo())
                {
                    return 0;
                }
                return ((IXmlLineInfo)nodeInfo).LineNumber;
            }
        }

        /// <summary>
        /// Gets the current line position.
        /// </summary>
        public int LinePosition
        {
            get
            {
                Model.Common.INodeInfo nodeInfo = Node.GetNodeInfo(this);
                if (nodeInfo == null || !((IXmlLineInfo)nodeInfo).HasLineInfo())
                {
                    return 0;
                }
                return ((IXmlLineInfo)nodeInfo).LinePosition;
            }
        }
    }
}
