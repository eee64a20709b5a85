namespace GalreTo.Model.Common.Packaging
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.IO;
    using System.Xml;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Compression;
    using GalreTo.Runtime.Utilities;
    using System.Diagnostics;
    using GalreTo.Model.Common.Resources;
    using GalreTo.Model.Common.Naming;
    using GalreTo.Model.Common.Design;
    using GalreTo.Runtime.Design;
    using System.Globalization;

    /// <summary>
    /// Defines a package part.
    /// </summary>
    [TypeConverter(typeof(NameTypeConverter))]
    [DebuggerDisplay("{AbsoluteFilePath}")]
    public class Part : IDisplayNamedObject, INotifyPropertyChanged, IKeyable<string>, IFormattable
    {
        /// <summary>
        /// Defines the external part folder name.
        /// </summary>
        public const string ExternalPartFolderName = "_cf_ext";

        /// <summary>
        /// Defines the native part file extension.
        /// </summary>
        public const string Extension = ".cfp";

        /// <summary>
        /// Defines the alternate part file extension.
        /// </summary>
        public const string AlternateExtension = ".xml";

        /// <summary>
        /// Defines the visual studio project file extension.
        /// </summary>
        public const string VisualStudioProjectExtension = ".cfxproj";

        /// <summary>
        /// Raised when a property changes.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when the part key changes.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<KeyChangedEventArgs<string>> KeyChanged;

        private string _relativePath;
        private string _absoluteFilePath;
        private string _contentType;
        private XmlDocument _modelDocument;
        private XmlDocument _safeModelDocument;
        private Package _package;
        private Part _parent;
        private bool _isRootModel;
        private string _directoryPath;
        private string _portableDirectoryPath;
        private string _creator;

        /// <summary>
        /// Initializes a new instance of the <see cref="Part"/> class.
        /// </summary>
        /// <param name="package">The containing package.</param>
        /// <param name="relativePath">The part path inside package.</param>
        /// <param name="contentType">The part content type.</param>
        /// <param name="filePath">The full file path of the part.</param>
        protected internal Part(Package package, string relativePath, string contentType, string filePath)
        {
            if (package == null)
                throw new ArgumentNullException("package");

            if (relativePath == null)
                throw new ArgumentNullException("relativePath");

            if (filePath == null)
                throw new ArgumentNullException("filePath");

            // The model document is loaded lazily on the first read of ModelDocument.
            this.IsDocumentLoaded = false;

            _package = package;

            string fullPath = Path.Combine(package.DirectoryPath, relativePath);

            // Paths that resolve outside the package directory are stored as "_cf_ext\" plus the
            // bare file name. For example, package directory C:\pkg with "..\shared\a.cfp" gives
            // "_cf_ext\a.cfp". IsExternal, ManifestKey and AbsoluteFilePath all rely on that exact
            // prefix.
            if (IOUtilities.PathIsChild(package.DirectoryPath, fullPath))
            {
                this.RelativePath = relativePath;
            }
            else
            {
                this.RelativePath = ExternalPartFolderName + "\\" + Path.GetFileName(relativePath);
            }

            _contentType = contentType;
            this.FilePath = filePath;
            // Every part added to ChildParts is also added to the package through
            // OnChildPartsListChanged.
            this.ChildParts = new PartCollection(package, this, false);
            this.ChildParts.ListChanged += new ListChangedEventHandler(this.OnChildPartsListChanged);
        }

        /// <summary>
        /// Called when the child part list changed. This method updates the package parts list.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The arguments.</param>
        protected virtual void OnChildPartsListChanged(object sender, ListChangedEventArgs e)
        {
            // Only additions are mirrored into the package's Parts. Removing a child does not
            // remove it from the package.
            switch (e.ListChangedType)
            {
                case ListChangedType.ItemAdded:
                    // Re-add also at the package level
                    _package.Parts.Add(this.ChildParts[e.NewIndex]);
                    break;
            }
        }

        /// <summary>
        /// Renames this part. This methods updates the URI based on the specified new file name.
        /// </summary>
        /// <param name="newFileName">The new file name, including the file extension.</param>
        public void Rename(string newFileName)
        {
            this.Rename(newFileName, PartRenameOptions.Default);
        }

        /// <summary>
        /// Renames this part. This methods updates the URI based on the specified new file name.
        /// </summary>
        /// <param name="newFileName">The new file name, including the file extension.</param>
        /// <param name="options">Part renaming options.</param>
        public virtual void Rename(string newFileName, PartRenameOptions options)
        {
            if (newFileName == null)
                throw new ArgumentNullException("newFileName");

            // Renaming to the current file name, ignoring case, does nothing. This also means a
            // change of letter case alone can never be applied through this method.
            if (string.Compare(newFileName, Path.GetFileName(this.FilePath), StringComparison.OrdinalIgnoreCase) == 0)
                return;

            string newPath = Path.Combine(this.DirectoryPath, newFileName);

            // The file on disk is moved only when MoveFile is requested, and this happens before
            // any collection is touched. A failing move therefore leaves the part and its
            // collections unchanged. Without Overwrite, File.Move throws if the target already
            // exists.
            if ((options & PartRenameOptions.MoveFile) == PartRenameOptions.MoveFile)
            {
                if ((options & PartRenameOptions.Overwrite) == PartRenameOptions.Overwrite)
                    IOUtilities.PathMove(this.AbsoluteFilePath, newPath, true);
                else
                    File.Move(this.AbsoluteFilePath, newPath);
            }

            Package package = this.Package;
            Part parent = this.Parent;

            // gather all notification in one shot
            bool listChangedNotification;

            // Each collection has its notifications switched off before the internal remove. On
            // failure the previous setting is put back before the exception propagates.
            if (package != null)
            {
                if (this.IsModel)
                {
                    listChangedNotification = package.ModelParts.RaiseListChangedEvents;
                    package.ModelParts.RaiseListChangedEvents = false;

                    try
                    {
                        package.ModelParts.InternalRemove(this, false);
                    }
                    catch
                    {
                        package.ModelParts.RaiseListChangedEvents = listChangedNotification;
                        throw;
                    }
                }

                // The part is removed while RelativePath, its IKeyable key, still holds the old
                // value. It is re-added after the key changes further down, so every keyed
                // collection is rebuilt under the new key. Reversing this order would leave
                // entries stored under a stale key.
                listChangedNotification = package.Parts.RaiseListChangedEvents;
                package.Parts.RaiseListChangedEvents = false;

                try
                {
                    package.Parts.InternalRemove(this, false);
                }
                catch
                {
                    package.Parts.RaiseListChangedEvents = listChangedNotification;
                    throw;
                }
            }

            if (parent != null)
            {
                listChangedNotification = parent.ChildParts.RaiseListChangedEvents;
                parent.ChildParts.RaiseListChangedEvents = false;

                try
                {
                    parent.ChildParts.InternalRemove(this, false);
                }
                catch
                {
                    parent.ChildParts.RaiseListChangedEvents = listChangedNotification;
                    throw;
                }
            }

            // update our properties
            _absoluteFilePath = newPath;
            this.FilePath = Path.Combine(Path.GetDirectoryName(this.FilePath), newFileName);
            // This assignment raises KeyChanged with the old relative path as the key.
            this.RelativePath = Path.Combine(Path.GetDirectoryName(this.RelativePath), newFileName);

            if (package != null)
            {
                if (this.IsModel)
                {
                    listChangedNotification = package.ModelParts.RaiseListChangedEvents;
                    package.ModelParts.RaiseListChangedEvents = false;

                    try
                    {
                        package.ModelParts.InternalAdd(package.ModelParts.Count, this, false);
                    }
                    catch
                    {
                        package.ModelParts.RaiseListChangedEvents = listChangedNotification;
                    }
                }

                listChangedNotification = package.Parts.RaiseListChangedEvents;
                package.Parts.RaiseListChangedEvents = false;

                try
                {
                    package.Parts.InternalAdd(package.Parts.Count, this, false);
                }
                catch
                {
                    package.Parts.RaiseListChangedEvents = listChangedNotification;
                    throw;
                }
            }

            if (parent != null)
            {
                listChangedNotification = parent.ChildParts.RaiseListChangedEvents;
                parent.ChildParts.RaiseListChangedEvents = false;

                try
                {
                    parent.ChildParts.InternalAdd(parent.ChildParts.Count, this, false);
                }
                catch
                {
                    parent.ChildParts.RaiseListChangedEvents = listChangedNotification;
                    throw;
                }
            }
        }

        internal void RemoveChildPart(Part part)
        {
            // This works depth first. The part is removed from every descendant's child list, then
            // from this part's own list. The part itself is not descended into.
            foreach (Part childPart in this.ChildParts)
            {
                if (childPart != part)
                    childPart.RemoveChildPart(part);
            }

            this.ChildParts.InternalRemove(part, true);
        }

        #region Helpers

        /// <summary>
        /// Determines if a file is a model file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>true if the file is a model file, otherwise, false.</returns>
        public static bool IsModelFile(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException("filePath");

            // The cheap extension test runs before the file-system check and the XML parse.
            if (!IsPartModelExtension(filePath))
                return false;

            if (!IOUtilities.FileExists(filePath))
                return false;

            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                IOUtilities.WrapSharingViolations(
                    delegate()
                    {
                        doc.Load(filePath);
                    });

                // The "./" path is taken from the document node, so it matches only when the root
                // element is cf:project. Any exception while loading or querying counts as "not a
                // model file".
                return doc.SelectSingleNode("./cf:project", Constants.CodeFluentNamespaceManager) as XmlElement != null;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Determines if an extension is a valid package part model extension.
        /// </summary>
        /// <param name="extension">The extension.</param>
        /// <returns>true if the extension is a valid package part model extension, otherwise, false.</returns>
        public static bool IsPartModelExtension(string extension)
        {
            if (extension == null)
                return false;

            // Input not starting with a dot is treated as a path and reduced to its extension.
            // Path.GetExtension throws on invalid path characters, which yields false. For
            // example, "Model.CFP" gives ".CFP", which matches case-insensitively.
            if (!extension.StartsWith("."))
            {
                try
                {
                    extension = Path.GetExtension(extension);
                }
                catch
                {
                    return false;
                }
            }

            if (string.Compare(extension, AlternateExtension, true, CultureInfo.CurrentCulture) == 0)
                return true;

            if (string.Compare(extension, Extension, true, CultureInfo.CurrentCulture) == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Determines if an extension is a valid visual studio project extension.
        /// </summary>
        /// <param name="extension">The extension.</param>
        /// <returns>true if the extension is a valid visual studio project extension, otherwise, false.</returns>
        public static bool IsPartProjectExtension(string extension)
        {
            if (extension == null)
                return false;

            if (!extension.StartsWith("."))
            {
                try
                {
                    extension = Path.GetExtension(extension);
                }
                catch
                {
                    return false;
                }
            }

            if (string.Compare(extension, VisualStudioProjectExtension, true, CultureInfo.CurrentCulture) == 0)
                return true;

            return false;
        }

        /// <summary>
        /// Determines if the specified part is the same as this one.
        /// </summary>
        /// <param name="part">The part to test for identity.</param>
        /// <returns>true if the specified part is the same as this one, otherwise, false.</returns>
        public bool IsSame(Part part)
        {
            if (part == null)
                return false;

            if (object.ReferenceEquals(this, part))
                return true;

            if (part.Equals(this))
                return true;

            // Two distinct instances count as the same part when their absolute paths match,
            // ignoring case.
            return string.Compare(this.AbsoluteFilePath, part.AbsoluteFilePath, StringComparison.OrdinalIgnoreCase) == 0;
        }

        #endregion

        #region Save

        /// <summary>
        /// Saves the part in the specified zip file.
        /// </summary>
        /// <param name="file">An open and free zip file.</param>
        /// <param name="removeSensitiveInformation">Determines if the package should remove sensitive information automatically.</param>
        protected internal virtual void Save(ZipFile file, bool removeSensitiveInformation)
        {
            if (file == null)
                throw new ArgumentNullException("file");

            // A part whose file is missing on disk is skipped without error.
            if (File.Exists(this.FilePath))
            {
                if (removeSensitiveInformation)
                {
                    // The sanitized copy is written beside the original file and deleted in the
                    // finally block, even when adding it to the zip fails. Non-model parts are
                    // archived unchanged even when sensitive information is to be removed.
                    string tempFileName = this.FilePath + ".safe";

                    if (this.IsModel)
                    {
                        try
                        {
                            this.SafeModelDocument.Save(tempFileName);

                            file.AddFile(tempFileName, this.RelativePath);
                        }
                        finally
                        {
                            if (File.Exists(tempFileName))
                            {
                                File.Delete(tempFileName);
                            }
                        }
                    }
                    else
                    {
                        file.AddFile(this.FilePath, this.RelativePath);
                    }
                }
                else
                {
                    file.AddFile(this.FilePath, this.RelativePath);
                }
            }
        }

        #endregion

        #region Model Parts

        internal void LoadImports(List<Part> newModelParts)
        {
            if (this.ModelDocument == null)
                return;

            XmlNode projectNode = this.ModelDocument.SelectSingleNode("/cf:project", Constants.CodeFluentNamespaceManager);
            if (projectNode == null)
                return;

            string defaultNamespace = XmlUtilities.GetAttribute<string>(projectNode, "defaultNamespace", null);

            XmlNodeList nodes = this.ModelDocument.SelectNodes("//cf:import", Constants.CodeFluentNamespaceManager);

            this.LoadImports(newModelParts, nodes, defaultNamespace);

            nodes = this.ModelDocument.SelectNodes("//cf:pattern[@path]", Constants.CodeFluentNamespaceManager);

            this.LoadImports(newModelParts, nodes, defaultNamespace);
        }

        private void LoadImports(List<Part> newModelParts, XmlNodeList nodes, string defaultNamespace)
        {
            foreach (XmlNode node in nodes)
            {
                string relativePath = XmlUtilities.GetAttribute(node, "path", (string)null);
                if (relativePath != null)
                {
                    bool runTemplate = XmlUtilities.GetAttribute<bool>(node, "runTemplate", false);
                    bool isTemplate = node.LocalName == "pattern";

                    string originalRelativePath = relativePath;

                    // The import path is a composite format string, with {0} replaced by the
                    // project's defaultNamespace. For example, "{0}.Shared.cfp" with
                    // defaultNamespace "Sample" gives "Sample.Shared.cfp". A null namespace turns
                    // {0} into an empty string, and a path containing other brace placeholders
                    // throws FormatException.
                    relativePath = string.Format(CultureInfo.CurrentCulture, relativePath, defaultNamespace);

                    string absolutePath;

                    // Relative import paths are resolved against the package directory, not
                    // against the directory of the importing part.
                    if (!Path.IsPathRooted(relativePath))
                        absolutePath = Path.GetFullPath(Path.Combine(this.Package.DirectoryPath, relativePath));
                    else
                        absolutePath = relativePath;

                    Part childPart = this.Package.Parts[absolutePath];

                    // Is this new part a model with mapped path?
                    if (childPart == null && this.Package.Manifest != null)
                    {
                        // The manifest is queried with the path as written in the model, before
                        // the namespace substitution above. A mapped result is looked up under the
                        // same "_cf_ext\" prefix that the constructor gives to external parts.
                        string mappedPath = this.Package.Manifest.GetMappedPath(originalRelativePath);
                        if (mappedPath != null)
                        {
                            mappedPath = ExternalPartFolderName + "\\" + mappedPath;

                            childPart = this.Package.Parts[mappedPath];
                        }
                    }

                    // Is the file found inside the package?
                    if (childPart == null)
                    {
                        // If not found, may be this part is external (out of the package path), make sure we create external part for this new part
                        if (this.Package.IsExternal(absolutePath))
                        {
                            childPart = this.Package.CreateExternalPart(originalRelativePath, absolutePath);
                        }
                        else
                        {
                            childPart = this.Package.CreatePart(this.Package.GetRelativePath(absolutePath), null, absolutePath);
                        }

                        // Parts discovered through imports are always marked as not stored in an
                        // archive, even when the importing part is.
                        childPart.IsInArchive = false;

                        this.Package.Parts.Add(childPart);

                        // Only parts created here are reported in newModelParts. Parts already
                        // known to the package are linked as children but not reported again.
                        if (childPart.IsModel)
                            newModelParts.Add(childPart);
                    }

                    // Adding to ChildParts also runs OnChildPartsListChanged, which adds the same
                    // part to the package's Parts collection.
                    this.ChildParts.Add(childPart);
                    // When several parts import the same file, the last one processed becomes its
                    // Parent.
                    childPart.Parent = this;
                    // A runTemplate attribute makes the part a template even when it comes from a
                    // plain import, and pattern elements are always templates. The last importer
                    // processed decides the final value.
                    childPart.IsTemplate = (runTemplate) ? true : isTemplate;
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Determines if this part contains a model part. A model part must be a valid Xml file with a CodeFluent project element.
        /// </summary>
        [Category("Design")]
        [ModelLevel(ModelLevel.Normal)]
        [DisplayName("Is Model")]
        [Description("Determines if this part contains a model part. A model part must be a valid Xml file with a CodeFluent project element.")]
        public virtual bool IsModel
        {
            [DebuggerStepThrough]
            get
            {
                try
                {
                    return this.ModelDocument != null;
                }
                catch (CodeFluentWarning)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Defines the part author name.
        /// </summary>
        [Description("Defines the part author name.")]
        [ModelLevel(ModelLevel.Normal)]
        [Category("Design")]
        [DisplayName("Creator")]
        public virtual string Creator
        {
            [DebuggerStepThrough]
            get
            {
                return _creator;
            }

            set
            {
                if (value != _creator)
                {
                    _creator = value;

                    this.OnPropertyChanged("Creator");
                }
            }
        }

        /// <summary>
        /// Defines the Xml with removed sensitive information.
        /// </summary>
        [Browsable(false)]
        public XmlDocument SafeModelDocument
        {
            get
            {
                if (_safeModelDocument == null)
                {
                    if (this.ModelDocument != null)
                    {
                        _safeModelDocument = new XmlDocument();
                        // The copy is parsed from the model's XML text, so blanking values here
                        // never alters ModelDocument. The copy is built once, on first access, and
                        // is not rebuilt afterwards.
                        _safeModelDocument.LoadXml(this.ModelDocument.OuterXml);

                        // XPath "@connectionString" without a prefix matches only attributes in no
                        // namespace. It matches on any element at any depth.
                        foreach (XmlNode node in _safeModelDocument.SelectNodes("//*/@connectionString"))
                        {
                            node.Value = "**removed**";
                        }

                        foreach (XmlNode node in _safeModelDocument.SelectNodes("//*/@defaultConnectionString"))
                        {
                            node.Value = "**removed**";
                        }
                    }
                }

                return _safeModelDocument;
            }
        }

        /// <summary>
        /// Gives XML elements in a part that are specified by a specific XPath query string.
        /// </summary>
        /// <param name="xpath">The XPath query string.</param>
        /// <returns>An object that is used to evaluate the result of an XPath query.</returns>
        public IEnumerable<XmlElement> SelectElements(string xpath)
        {
            return this.SelectElements(xpath, null);
        }

        /// <summary>
        /// Gives XML elements in a part that are selected by the specified Xpath expression and matches the specified <see cref="XmlNamespaceManager"/>.
        /// </summary>
        /// <param name="xpath">An XPath expression.</param>
        /// <param name="namespaceManager">An <see cref="XmlNamespaceManager"/>.</param>
        /// <returns>A collection of attributes matched by the specified XPath expression.</returns>
        public IEnumerable<XmlElement> SelectElements(string xpath, XmlNamespaceManager namespaceManager)
        {
            // This is an iterator method, so both argument checks below run only when enumeration
            // starts, not when SelectElements is called. A null xpath or a part without a model
            // document surfaces at the first MoveNext, which may be far from the call site.
            if (xpath == null)
                throw new ArgumentNullException("xpath");

            if (this.ModelDocument == null)
                throw new InvalidOperationException();

            XmlNodeList nodeList;

            if (namespaceManager == null)
                nodeList = this.ModelDocument.SelectNodes(xpath);
            else
                nodeList = this.ModelDocument.SelectNodes(xpath, namespaceManager);

            if (nodeList == null)
                yield break;

            foreach (XmlNode node in nodeList)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                    continue;

                yield return element;
            }
        }

        /// <summary>
        /// Gives XML elements in a part that are selected by the specified attribute name, and an expected value.
        /// </summary>
        /// <param name="attributeName">The attribute name.</param>
        /// <param name="value">The attribute expected value.</param>
        /// <returns>A collection of attributes matching input parameters.</returns>
        public IEnumerable<XmlElement> SelectElements<T>(string attributeName, T value)
        {
            return this.SelectElements<T>(attributeName, null, value);
        }

        /// <summary>
        /// Gives XML elements in a part that are selected by the specified attribute name, a namespace URI and an expected value.
        /// </summary>
        /// <param name="attributeName">The attribute name.</param>
        /// <param name="namespaceUri">The namespace URI.</param>
        /// <param name="value">The attribute expected value.</param>
        /// <returns>A collection of attributes matching input parameters.</returns>
        public IEnumerable<XmlElement> SelectElements<T>(string attributeLocalName, string namespaceUri, T value)
        {
            return this.SelectElements<T>(attributeLocalName, namespaceUri, value, null);
        }

        /// <summary>
        /// Gives XML elements in a part that are selected by the specified attribute name, a namespace URI, an expected value and a format provider.
        /// </summary>
        /// <param name="attributeName">The attribute name.</param>
        /// <param name="namespaceUri">The namespace URI.</param>
        /// <param name="value">The attribute expected value.</param>
        /// <param name="provider">The format provider.</param>
        /// <returns>A collection of attributes matching input parameters.</returns>
        public IEnumerable<XmlElement> SelectElements<T>(string attributeLocalName, string namespaceUri, T value, IFormatProvider provider)
        {
            // As in the other iterator overload, these checks are deferred until the result is
            // first enumerated. The attribute name is pasted into the XPath text, so it must be a
            // valid XML name; anything else makes SelectNodes throw at that point.
            if (attributeLocalName == null)
                throw new ArgumentNullException("attributeLocalName");

            if (this.ModelDocument == null)
                throw new InvalidOperationException();

            XmlNodeList nodeList;

            if (string.IsNullOrEmpty(namespaceUri))
            {
                nodeList = this.ModelDocument.SelectNodes("//*[@" + attributeLocalName + "]");
            }
            else
            {
                // need namespace manager
                XmlNamespaceManager namespaceManager = new XmlNamespaceManager(new NameTable());
                // The "__p" prefix exists only in this private namespace manager and is bound to
                // the requested URI.
                namespaceManager.AddNamespace("__p", namespaceUri);

                nodeList = this.ModelDocument.SelectNodes("//*[@__p:" + attributeLocalName + "]", namespaceManager);
            }

            if (nodeList == null)
                yield break;

            foreach (XmlNode node in nodeList)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                    continue;

                XmlAttribute att;

                if (string.IsNullOrEmpty(namespaceUri))
                {
                    att = element.Attributes[attributeLocalName];
                }
                else
                {
                    att = element.Attributes[attributeLocalName, namespaceUri];
                }

                if (att == null)
                    continue;

                // A null expected value matches attributes that are present but empty. Only a
                // reference type or nullable T can reach this branch.
                if (value == null)
                {
                    if (att.Value.Length != 0)
                        continue;
                }
                else
                {
                    // The attribute text is converted to T before comparison, so values are
                    // compared as T rather than as text.
                    object v = ConvertUtilities.ChangeType<T>(att.Value, provider);

                    if (!value.Equals(v))
                        continue;
                }

                yield return element;
            }

            yield break;
        }

        /// <summary>
        /// Defines a value indicating if the model was already loaded. Usefull to give ModelLevel.Expert editors plenty of space when dealing with memory-consuming documents.
        /// </summary>
        [Browsable(false)]
        public bool IsDocumentLoaded { get; protected internal set; }

        /// <summary>
        /// Determines if this part can be a model. Based on the content type and file extension.
        /// </summary>
        [Browsable(false)]
        public bool CanBeModel
        {
            get
            {
                return GalreTo.Runtime.Utilities.ContentType.IsXml(this.ContentType) || Part.IsPartModelExtension(Path.GetExtension(this.RelativePath));
            }
        }

        /// <summary>
        /// Defines any error with the model. Recommended if IsDocumentLoaded is true.
        /// </summary>
        [Browsable(false)]
        public Exception ModelDocumentError { get; private set; }

        /// <summary>
        /// Called when the part inner model document need to be loaded.
        /// </summary>
        /// <returns>The part model and the same time.</returns>
        protected virtual XmlDocument LoadModelDocument()
        {
            // A missing file or a file that cannot be a model yields null. That null is cached by
            // ModelDocument like any other result.
            if (!IOUtilities.FileExists(this.FilePath))
                return null;
            
            if (!this.CanBeModel)
                return null;

            GalreTo.Runtime.Utilities.XmlLineInfoDocument doc = new GalreTo.Runtime.Utilities.XmlLineInfoDocument();
            // With no resolver, external entities and DTDs referenced by the file are not fetched
            // while loading. The same applies in IsModelFile.
            doc.XmlResolver = null;

            try
            {
                if (this.Package.WrapSharingViolations)
                {
                    IOUtilities.WrapSharingViolations(
                        delegate()
                        {
                            doc.Load(this.FilePath);
                        });
                }
                else
                {
                    doc.Load(this.FilePath);
                }

                // The root element must be cf:project. Well-formed XML with any other root returns
                // null, and no error is recorded.
                if (doc.SelectSingleNode("./cf:project", Constants.CodeFluentNamespaceManager) is XmlElement)
                    return doc;
            }
            catch (XmlException xml)
            {
                // This is set before rethrowing so the CodeFluentWarning is thrown only once.
                // ModelDocument then skips its own flag assignment, but later reads see the flag
                // already set and return the cached null without reloading. The cause remains in
                // ModelDocumentError. Any non-XML exception, such as an I/O failure, leaves the
                // flag false, so the next access tries again.
                this.IsDocumentLoaded = true; //don't try again

                this.ModelDocumentError = new CodeFluentWarning(SR.GetString("invalidPackagePart", this.Package.FilePath, this.RelativePath), xml);

                throw this.ModelDocumentError;
            }

            return null;
        }

        /// <summary>
        /// Defines the part inner model document.
        /// </summary>
        [Browsable(false)]
        public XmlDocument ModelDocument
        {
            get
            {
                if (!IsDocumentLoaded)
                {
                    _modelDocument = LoadModelDocument();

                    this.IsDocumentLoaded = true; //otherwise eternally loop on ModelDocument
                }

                return _modelDocument;
            }
        }

        /// <summary>
        /// Defines the containing package.
        /// </summary>
        [DisplayName("Package")]
        [Description("Defines the containing package.")]
        [Category("Design")]
        [ModelLevel(ModelLevel.Normal)]
        public Package Package
        {
            [DebuggerStepThrough]
            get
            {
                return _package;
            }
        }

        /// <summary>
        /// Called when the package was modified.
        /// </summary>
        /// <param name="package">The package.</param>
        protected internal virtual void SetPackage(Package package)
        {
            _package = package;
        }

        internal string ManifestKey
        {
            get
            {
                if (!this.IsExternal)
                    return null;

                // The extra 1 skips the backslash after the folder name, so "_cf_ext\a.cfp" gives
                // "a.cfp". Non-external parts have no manifest key.
                return this.RelativePath.Substring(ExternalPartFolderName.Length + 1);
            }
        }

        /// <summary>
        /// Defines the part MIME content type.
        /// </summary>
        [Description("Defines the part MIME content type.")]
        [Category("Design")]
        [ModelLevel(ModelLevel.Normal)]
        [DisplayName("Content Type")]
        public virtual string ContentType
        {
            get
            {
                if (_contentType == null)
                {
                    // A null content type from the constructor is resolved here on first access
                    // and then cached. The native extension is always treated as "text/xml".
                    if (FilePath.EndsWith(Extension, StringComparison.OrdinalIgnoreCase))
                        _contentType = "text/xml";
                    else
                        _contentType = GalreTo.Runtime.Utilities.ContentType.GetRegistryContentType(FilePath);
                }

                return _contentType;
            }
        }

        /// <summary>
        /// Determines if this part is a system defined part.
        /// </summary>
        [ModelLevel(ModelLevel.Advanced)]
        [Category("Design")]
        [Description("Determines if this part is a system defined part.")]
        [DisplayName("Is System Part")]
        public virtual bool IsSystem
        {
            [DebuggerStepThrough]
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Determines if this part is the root model part. The root model part is a model part and is the entry point to the CodeFluent model.
        /// </summary>
        [Description("Determines if this part is the root model part. The root model part is a model part and is the entry point to the CodeFluent model.")]
        [DisplayName("Is Root Model")]
        [Category("Design")]
        [ModelLevel(ModelLevel.Normal)]
        public bool IsRootModel
        {
            [DebuggerStepThrough]
            get
            {
                return _isRootModel;
            }

            internal set
            {
                if (value != _isRootModel)
                {
                    // Before this part is flagged, every model part is cleared, so at most one
                    // part in ModelParts is the root model.
                    if (value)
                    {
                        foreach (Part part in this.Package.ModelParts)
                            part.IsRootModel = false;
                    }

                    _isRootModel = value;

                    OnPropertyChanged("IsRootModel");
                }
            }
        }

        /// <summary>
        /// Determines if this part is stored in an archive (.ZIP or .CFX) package.
        /// </summary>
        [ModelLevel(ModelLevel.Advanced)]
        [Description("Determines if this part is stored in an archive (.ZIP or .CFX) package.")]
        [Category("Design")]
        [DisplayName("Is In Archive")]
        public bool IsInArchive { get; internal set; }

        /// <summary>
        /// Determines if this part is the package manifest. This is zero or one part of this type in a package.
        /// </summary>
        [Description("Determines if this part is the package manifest. This is zero or one part of this type in a package.")]
        [Category("Design")]
        [ModelLevel(ModelLevel.Advanced)]
        [DisplayName("Is Manifest")]
        public virtual bool IsManifest
        {
            [DebuggerStepThrough]
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Determines if this part is the package 'ContenTypes' part. This is zero or one part of this type in a package.
        /// </summary>
        [ModelLevel(ModelLevel.Advanced)]
        [DisplayName("Is ContentTypes")]
        [Category("Design")]
        [Description("Determines if this part is the package 'ContenTypes' part. This is zero or one part of this type in a package.")]
        public virtual bool IsContentTypes
        {
            [DebuggerStepThrough]
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Determines if this part is a template part. A template part contains embedded code that enable dynamic modeling.
        /// </summary>
        [Description("Determines if this part is a template part. A template part contains embedded code that enable dynamic modeling.")]
        [Category("Design")]
        [DisplayName("Is Template")]
        [ModelLevel(ModelLevel.Normal)]
        public virtual bool IsTemplate { get; private set; }

        /// <summary>
        /// Determines if this part is an external part. A external part is a referenced part not stored in the package but copied over when the package is being transported.
        /// </summary>
        [ModelLevel(ModelLevel.Normal)]
        [Category("Design")]
        [DisplayName("Is External")]
        [Description("Determines if this part is an external part. A external part is a referenced part not stored in the package but copied over when the package is being transported.")]
        public bool IsExternal
        {
            get
            {
                // This is a case-sensitive prefix test on the exact "_cf_ext\" form set by the
                // constructor and by LoadImports.
                return this.RelativePath.StartsWith(ExternalPartFolderName + "\\");
            }
        }

        /// <summary>
        /// Defines this part display name. Used mostly for debugging purposes.
        /// </summary>
        [Description("Defines this part display name. Used mostly for debugging purposes.")]
        [DisplayName("Display Name")]
        [ModelLevel(ModelLevel.Advanced)]
        [Category("Design")]
        public string DisplayName
        {
            get
            {
                return this.RelativePath;
            }
        }

        /// <summary>
        /// Defines this part name. Used mostly for debugging purposes.
        /// </summary>
        [ModelLevel(ModelLevel.Advanced)]
        [Category("Design")]
        [DisplayName("Name")]
        [Description("Defines this part name. Used mostly for debugging purposes.")]
        public string Name
        {
            get
            {
                if (this.FilePath == null)
                    return null;

                return Path.GetFileNameWithoutExtension(this.FilePath);
            }
        }

        /// <summary>
        /// Defines this part path, relative to the package path.
        /// </summary>
        [Category("Design")]
        [ModelLevel(ModelLevel.Normal)]
        [Description("Defines this part path, relative to the package path.")]
        [DisplayName("Relative Path")]
        public virtual string RelativePath
        {
            get
            {
                return _relativePath;
            }

            private set
            {
                // KeyChanged carries the previous key so that keyed collections can find the
                // entry, and it is not raised when the value is unchanged. The first assignment
                // reports a null old key.
                string oldKey = _relativePath;

                _relativePath = value;

                if (oldKey != _relativePath)
                {
                    OnKeyChanged(this, new KeyChangedEventArgs<string>(oldKey, _relativePath));
                }
            }
        }

        /// <summary>
        /// Raises the key changed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The arguments.</param>
        protected virtual void OnKeyChanged(object sender, KeyChangedEventArgs<string> e)
        {
            EventHandler<KeyChangedEventArgs<string>> keyChanged = KeyChanged;
            
            if (keyChanged != null)
            {
                keyChanged(this, e);
            }
        }


        /// <summary>
        /// Defines this part absolute path. If the package is being transported, this may not be meaningful.
        /// </summary>
        [ModelLevel(ModelLevel.Normal)]
        [Description("Defines this part absolute path. If the package is being transported, this may not be meaningful.")]
        [Category("Design")]
        [DisplayName("Absolute Path")]
        public virtual string AbsoluteFilePath
        {
            get
            {
                // This is computed once and cached. Only Rename replaces it.
                if (_absoluteFilePath == null)
                {
                    if (this.IsExternal)
                    {
                        // External parts take the portable directory plus the file name, so the
                        // result can keep a %VARIABLE% form rather than a literal drive path. If
                        // no portable directory is available, the relative path itself is
                        // returned.
                        if (string.IsNullOrEmpty(this.PortableDirectoryPath))
                            _absoluteFilePath = this.RelativePath;
                        else
                            _absoluteFilePath = Path.Combine(this.PortableDirectoryPath, Path.GetFileName(this.RelativePath)); 
                    }
                    else if (this.Package.IsArchive)
                    {
                        // For archive packages this path runs through the archive file, for
                        // example C:\pkg\model.cfx\Sample.cfp. It names an entry inside the
                        // archive rather than a file on disk.
                        _absoluteFilePath = Path.Combine(this.Package.FilePath, this.RelativePath);
                    }
                    else
                    {
                        _absoluteFilePath = Path.Combine(this.Package.DirectoryPath, this.RelativePath);
                    }
                }

                return _absoluteFilePath;
            }
        }

        /// <summary>
        /// Defines the parent part.
        /// </summary>
        [Category("Design")]
        [ModelLevel(ModelLevel.Normal)]
        [DisplayName("Parent Part")]
        [Description("Defines the parent part.")]
        public Part Parent
        {
            get
            {
                return _parent;
            }

            internal set
            {
                if ((Parent != value))
                {
                    _parent = value;

                    OnPropertyChanged("Parent");
                }
            }
        }

        /// <summary>
        /// Gets the portable version of a path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="variableName">The variable name.</param>
        /// <returns></returns>
        private static string GetPortablePathPrivate(string path, string variableName)
        {
            string variablePath = Environment.GetEnvironmentVariable(variableName);
            // Variables that are unset or empty are skipped, so this returns null and the caller
            // tries the next variable.
            if (!string.IsNullOrEmpty(variablePath))
            {
                if (IOUtilities.PathIsEqual(variablePath, path))
                    return "%" + variableName + "%";

                if (IOUtilities.PathIsChild(variablePath, path))
                    return Path.Combine("%" + variableName + "%", IOUtilities.PathMakeRelative(Path.Combine(variablePath, "x"), path));

            }

            return null;
        }

        /// <summary>
        /// Gets the portable version of a path, that is using %ENVIRONMENT_VARIABLE%.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static string GetPortablePath(string path)
        {
            return Part.GetPortablePath(path, null);
        }

        /// <summary>
        /// Gets the portable version of a path, that is using %ENVIRONMENT_VARIABLE% or relative to another path if specified.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="parentDirectoryPath">The parent directory path.</param>
        /// <returns></returns>
        public static string GetPortablePath(string path, string parentDirectoryPath)
        {
            return GetPortablePath(path, parentDirectoryPath, false);
        }

        /// <summary>
        /// Gets the portable version of a path, that is using %ENVIRONMENT_VARIABLE% or relative to another path if specified.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns></returns>
        public static string GetPortablePath(string path, string parentDirectoryPath, bool alwaysRelative)
        {
            if (path == null)
                return null;

            if (parentDirectoryPath != null)
            {
                // A path equal to the parent directory becomes the empty string. A path below it
                // becomes relative and never uses a variable.
                if (IOUtilities.PathIsEqual(path, parentDirectoryPath))
                    return String.Empty;

                // With alwaysRelative set, paths outside the parent are made relative as well, and
                // no environment variable is tried.
                if (IOUtilities.PathIsChild(parentDirectoryPath, path) || alwaysRelative)
                    return IOUtilities.PathMakeRelative(parentDirectoryPath + "\\" + "x", path);
            }

            // The first variable that equals or contains the path wins. CodeFluent variables are
            // tried before the system folders, ProgramFiles(x86) before ProgramFiles, and
            // USERPROFILE last. A path matching none of them is returned unchanged.
            string retPath = GetPortablePathPrivate(path, "CF_TEMPLATES_PATH");
            if (retPath != null)
                return retPath;

            retPath = GetPortablePathPrivate(path, "CF_PATTERNS_PATH");
            if (retPath != null)
                return retPath;

            retPath = GetPortablePathPrivate(path, "CF_CURRENT_PATH");
            if (retPath != null)
                return retPath;

            retPath = GetPortablePathPrivate(path, "CommonProgramFiles");
            if (retPath != null)
                return retPath;

            retPath = GetPortablePathPrivate(path, "CommonProgramW6432");
            if (retPath != null)
                return retPath;

            retPath = GetPortablePathPrivate(path, "ProgramFiles(x86)");
            if (retPath != null)
                return retPath;

            retPath = GetPortablePathPrivate(path, "ProgramFiles");
            if (retPath != null)
                return retPath;

            retPath = GetPortablePathPrivate(path, "ProgramW6432");
            if (retPath != null)
                return retPath;

            retPath = GetPortablePathPrivate(path, "Windir");
            if (retPath != null)
                return retPath;

            retPath = GetPortablePathPrivate(path, "USERPROFILE");
            if (retPath != null)
                return retPath;

            return path;
        }

        /// <summary>
        /// Defines the directory containing this part, possibly relative to CodeFluent environment variables.
        /// </summary>
        [DisplayName("Portable Directory Path")]
        [ModelLevel(ModelLevel.Normal)]
        [Description("Defines the directory containing this part, possibly relative to CodeFluent environment variables.")]
        [Category("Design")]
        public string PortableDirectoryPath
        {
            get
            {
                if (_portableDirectoryPath == null)
                {
                    // A null or empty directory is cached as it is, without conversion.
                    if (string.IsNullOrEmpty(this.DirectoryPath))
                        _portableDirectoryPath = this.DirectoryPath;
                    else
                        _portableDirectoryPath = GetPortablePath(this.DirectoryPath, (this.Package != null)? this.Package.DirectoryPath : null);
                }

                return _portableDirectoryPath;
            }
        }
 
        /// <summary>
        /// Defines the directory containing this part.
        /// </summary>
        [Category("Design")]
        [DisplayName("Directory Path")]
        [Description("Defines the directory containing this part.")]
        [ModelLevel(ModelLevel.Normal)]
        public string DirectoryPath
        {
            get
            {
                // This is cached from FilePath on first read. Rename keeps the same directory, so
                // the cache stays accurate.
                return _directoryPath ?? (_directoryPath = Path.GetDirectoryName(this.FilePath));
            }
        }

        /// <summary>
        /// Defines this part absolute file path.
        /// </summary>
        [DisplayName("File Path")]
        [Description("Defines this part absolute file path.")]
        [ModelLevel(ModelLevel.Normal)]
        [Category("Design")]
        public virtual string FilePath { get; private set; }

        /// <summary>
        /// Defines a list of child parts for this part.
        /// </summary>
        [Description("Defines a list of child parts for this part.")]
        [Category("Design")]
        [ModelLevel(ModelLevel.Normal)]
        [DisplayName("Child Parts")]
        public PartCollection ChildParts { get; private set; }

        #endregion

        #region IFormattable Members

        /// <summary>
        /// Formats the value of this instance.
        /// </summary>
        /// <param name="format">A format to use.</param>
        /// <param name="formatProvider">A provider to use to format this instance.</param>
        /// <returns>A string representation of this instance.</returns>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // An empty format falls back to the default object text, which is the type name.
            if (string.IsNullOrEmpty(format))
                return base.ToString();

            return ConvertUtilities.Format(this, format, formatProvider);
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="name">The name of the changed property.</param>
        protected virtual void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        #region IKey Members

        string IKeyable<string>.Key
        {
            [DebuggerStepThrough]
            get { return this.RelativePath; }
        }

        #endregion
    }
}
