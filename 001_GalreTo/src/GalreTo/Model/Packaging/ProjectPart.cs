/*
 * ProjectPart is one XML model file inside a ProjectPackage. It tracks the model nodes defined in
 * that file, edits the cf:Import and cf:Compiled elements of its loaded model document, and writes
 * itself back to disk. Nodes enter through Add and leave through Remove, and each edit that calls
 * SetDirty raises Version and a dirty flag that Save clears unless KeepDirty is set. Refresh
 * reloads the package into a separate Project, compares this part's nodes and child parts with the
 * reloaded copy, and applies the result through ProjectPartRefreshActions. CancelRefresh,
 * RemoveNode and AddNode route nodes back into the project collections. Saving to a path writes a
 * temporary file beside the target and then puts it over the target.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using System.Xml;
using System.ComponentModel;
using System.Xml.XPath;
using System.Drawing.Design;
using System.IO;
using GalreTo.Runtime;
using GalreTo.Model.Design;
using GalreTo.Model.UI;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Packaging;
using Attribute = GalreTo.Model.Attribute;
using Message = GalreTo.Model.Message;
using Application = GalreTo.Model.UI.Application;
using Category = GalreTo.Model.Category;
using Design_Pattern = GalreTo.Model.Design.Pattern;

namespace GalreTo.Model.Packaging
{
    /// <summary>Represents a CodeFluent file part.</summary>
    [TypeConverter(typeof(ModelTypeConverter))]
    [ModelPropertyTab()]
    [Editor(typeof(PartEditor), typeof(UITypeEditor))]
    public sealed class ProjectPart : Part
    {
        /// <summary>Defines the compiled suffix.</summary>
        public const string CompiledExtension = ".type";

        /// <summary>
        /// Backing value for IsEnabled. The root model part ignores it and always reports enabled,
        /// so only other parts depend on this flag, which starts false.
        /// </summary>
        private bool _enabled;

        /// <summary>
        /// Set by SetDirty and cleared by ClearDirty. IsDirty also checks the dirty state of every
        /// node in _nodes, so this flag alone covers only edits made at part or document level,
        /// such as import elements added or removed.
        /// </summary>
        private bool _optimisticIsDirty;
        /// <summary>
        /// Null until WritePartImport stores true on an imported part whose import carries pattern
        /// information. While it is null, IsTemplate falls back to the base class, and nothing
        /// shown here sets it back to false or null.
        /// </summary>
        private bool? _isTemplate;
        /// <summary>
        /// Explicit part type stored by the internal setter. When it is null, PartType reads the
        /// type attribute of the loaded document's root element instead.
        /// </summary>
        private ProjectPartType? _partType;
        /// <summary>
        /// Document that LoadModelDocument returns for compiled packages instead of reading the
        /// file. It is internal so that package code can fill it.
        /// </summary>
        internal XmlDocument _modelDocument;
        private XmlElement _element;

        private bool _isSaving;
        private PackageSaveOption _saveOptions;
        /// <summary>
        /// Nodes defined by this file. Add refuses nodes for an existing file that is not a model
        /// part, and IsModel becomes true as soon as this set holds one node.
        /// </summary>
        private readonly DistinctDictionary<Node> _nodes = new DistinctDictionary<Node>();
        /// <summary>
        /// Starts at 1 and grows by one on each SetDirty call. ClearDirty and Save never lower it,
        /// so it counts edits over the lifetime of the part rather than edits since the last save.
        /// </summary>
        private long _version = 1;

        #region Constructor

        /// <summary>
        /// Only package code creates parts. All tracking state starts empty, the version starts at
        /// 1 and the part starts disabled unless it is the root model.
        /// </summary>
        internal ProjectPart(ProjectPackage package, string nodeName, string absoluteFilePath, string relativePath)
            : base(package, nodeName, absoluteFilePath, relativePath)
        {
        }

        #endregion

        #region Methods

        /// <summary>Sets the containing package.</summary>
        /// <param name="package">Containing package.</param>
        protected override void SetPackage(Package package)
        {
            // The old package is read before base.SetPackage replaces it, because the default-part
            // cleanup below needs the project that owned this part before the change.
            ProjectPackage currentPackage = Package;
            // A null package means the part is being detached. Each owned node is then pulled out
            // of its model parent's ChildNodes, and iterating a ToArray copy keeps the loop
            // independent of any changes to _nodes made during those removals.
            if (package == null)
            {
                // Package removed
                foreach (Node childNode in _nodes.ToArray())
                {
                    if (childNode.ModelParent != null)
                    {
                        childNode.ModelParent.ChildNodes.Remove(childNode);
                    }
                }
            }
            base.SetPackage(package);
            // Maintain default parts
            if (currentPackage != null && currentPackage.Project != null && package == null)
            {
                // Each project-level default that refers to this part is cleared, so the project
                // never keeps a default part that has left its package. The checks are independent
                // because one part can be the default for several roles at once.
                if (currentPackage.Project.DefaultInstancesPart == this)
                {
                    currentPackage.Project.DefaultInstancesPart = null;
                }
                if (currentPackage.Project.DefaultGlobalMessagesPart == this)
                {
                    currentPackage.Project.DefaultGlobalMessagesPart = null;
                }
                if (currentPackage.Project.DefaultProducersPart == this)
                {
                    currentPackage.Project.DefaultProducersPart = null;
                }

                // NOTE: we do not remove the part from the package, SetPackage may be called by the package itself when the part has been removed!
                foreach (Namespace ns in currentPackage.Project.AllNamespaces)
                {
                    // Namespaces can also name this part as their default part. AllNamespaces is
                    // scanned, and each namespace that points here is reset to null.
                    if (ns.DefaultPart == this)
                    {
                        ns.DefaultPart = null;
                    }
                }
            }
        }

        internal void Add(Node node)
        {
            // A part whose file already exists on disk and that is not a model part cannot take
            // nodes, and the exception reports the node and the file path. A part with no file
            // yet, or one that already holds a node (so IsModel is true), accepts the node.
            if (this.AbsoluteFilePath != null
                && IOUtilities.FileExists(this.AbsoluteFilePath)
                && !this.IsModel)
            {
                throw new CodeFluentException(node, MessageFormatter.Format(Resources.SR.ERR_PartAlreadyDefinesAtPosition,  this.AbsoluteFilePath));
            }
            // The DistinctDictionary holds each node once. For example, the first Add to an empty
            // part for an existing non-model file throws, while later Adds to a part that already
            // has a node pass the check.
            this._nodes.Add(node);
        }

        internal void Remove(Node node)
        {
            // Drops the node from this part's set only. Unlike the detach path in SetPackage, the
            // node's model parent is left as it is.
            this._nodes.Remove(node);
        }

        private void Remove(XmlNodeList nodes, ref bool removed)
        {
            // Detaches each matched element from its parent in the model document. The removed
            // flag is only ever set to true, so callers can run several queries in a row and test
            // it once at the end.
            XmlElement element;
            foreach (XmlNode node in nodes)
            {
                element = node as XmlElement;
                if (element != null)
                {
                    element.ParentNode.RemoveChild(element);
                    // SetDirty runs once per removed element. For example, a part at version 1
                    // that loses two import elements ends at version 3.
                    this.SetDirty();
                    removed = true;
                }
            }
        }

        internal bool RemoveCompiledImport(string compiledName, RemoveImportOptions options)
        {
            // Removes direct children of the root named cf:Compiled whose name attribute equals
            // compiledName. With no loaded document or no root element, it returns false and
            // changes nothing.
            if (this.ModelDocument == null || this.ModelDocument.DocumentElement == null)
            {
                return false;
            }

            bool removed = false;
            this.Remove(this.ModelDocument.DocumentElement.SelectNodes("cf:Compiled[@name='" + compiledName + "']", Constants.CodeFluentNamespaceManager), ref removed);
            if (removed)
            {
                // After a removal, SaveModelDocument takes precedence over SavePart: the model
                // document is written to the root model part's path, otherwise the part saves
                // itself through Save(). With neither flag set, the change stays in memory and the
                // method returns true.
                if ((options & RemoveImportOptions.SaveModelDocument) == RemoveImportOptions.SaveModelDocument)
                {
                    this.ModelDocument.Save(this.Package.RootModelPart.FilePath); 
                }
                else if ((options & RemoveImportOptions.SavePart) == RemoveImportOptions.SavePart)
                {
                    this.Save();
                }
            }
            return removed;
        }


        internal bool RemoveCompiledImport(Design.Pattern pattern, RemoveImportOptions options)
        {
            // Pattern variant. It removes cf:Import and cf:Compiled children whose typeName
            // matches the pattern name as returned by ConvertUtilities.EscapeXml, and returns
            // false when no document is loaded.
            if (this.ModelDocument == null || this.ModelDocument.DocumentElement == null)
            {
                return false;
            }

            bool removed = false;
            // Both queries run before the save decision, so a single save covers removals of
            // either element kind, and the result is true if either query removed something.
            this.Remove(this.ModelDocument.DocumentElement.SelectNodes("cf:Import[@typeName=" + ConvertUtilities.EscapeXml(pattern.Name) + "]", Constants.CodeFluentNamespaceManager), ref removed);
            this.Remove(this.ModelDocument.DocumentElement.SelectNodes("cf:Compiled[@typeName=" + ConvertUtilities.EscapeXml(pattern.Name) + "]", Constants.CodeFluentNamespaceManager), ref removed);
            if (removed)
            {
                if ((options & RemoveImportOptions.SaveModelDocument) == RemoveImportOptions.SaveModelDocument)
                {
                    this.ModelDocument.Save(this.Package.RootModelPart.FilePath);
                }
                else if ((options & RemoveImportOptions.SavePart) == RemoveImportOptions.SavePart)
                {
                    this.Save();
                }
            }
            return removed;
        }

        internal bool RemoveImport(string path, RemoveImportOptions options)
        {
            // A part never imports its own file, so a path equal to its own file returns false
            // before the document is touched.
            if (path == this.AbsoluteFilePath)
            {
                return false;
            }

            if (this.ModelDocument == null || this.ModelDocument.DocumentElement == null)
            {
                return false;
            }

            // An import may have been recorded in more than one spelling of the same file. Three
            // spellings are removed in turn, and the single removed flag collects hits from all
            // six queries.
            bool removed = false;
            // First spelling: the target path made relative to this part's own file, the same form
            // AddImport uses when it looks up an existing import.
            string portablePath = IOUtilities.PathMakeRelative(this.AbsoluteFilePath, path);
            this.Remove(this.ModelDocument.DocumentElement.SelectNodes("cf:Import[@filePath=" + ConvertUtilities.EscapeXml(portablePath) + "]", Constants.CodeFluentNamespaceManager), ref removed);
            this.Remove(this.ModelDocument.DocumentElement.SelectNodes("cf:Compiled[@filePath=" + ConvertUtilities.EscapeXml(portablePath) + "]", Constants.CodeFluentNamespaceManager), ref removed);

            // Second spelling: the path exactly as the caller passed it.
            this.Remove(this.ModelDocument.DocumentElement.SelectNodes("cf:Import[@filePath=" + ConvertUtilities.EscapeXml(path) + "]", Constants.CodeFluentNamespaceManager), ref removed);
            this.Remove(this.ModelDocument.DocumentElement.SelectNodes("cf:Compiled[@filePath=" + ConvertUtilities.EscapeXml(path) + "]", Constants.CodeFluentNamespaceManager), ref removed);

            // Third spelling: the portable form that Part.GetPortablePath makes relative to the
            // package directory. A null base is passed when the part has no package.
            string absolutePath = Part.GetPortablePath(path, Package != null ? Package.DirectoryPath : null);
            this.Remove(this.ModelDocument.DocumentElement.SelectNodes("cf:Import[@filePath=" + ConvertUtilities.EscapeXml(absolutePath) + "]", Constants.CodeFluentNamespaceManager), ref removed);
            this.Remove(this.ModelDocument.DocumentElement.SelectNodes("cf:Compiled[@filePath=" + ConvertUtilities.EscapeXml(absolutePath) + "]", Constants.CodeFluentNamespaceManager), ref removed);

            // Saving follows the same precedence as the other removal methods, and nothing is
            // written when none of the six queries matched.
            if (removed)
            {
                if ((options & RemoveImportOptions.SaveModelDocument) == RemoveImportOptions.SaveModelDocument)
                {
                    this.ModelDocument.Save(this.Package.RootModelPart.FilePath);
                }
                else if ((options & RemoveImportOptions.SavePart) == RemoveImportOptions.SavePart)
                {
                    this.Save();
                }
            }
            return removed;
        }

        /// <summary>Adds an import to a compiled pattern.</summary>
        /// <param name="pattern">Import pattern.</param>
        /// <param name="options">Import options.</param>
        /// <returns>Import added.</returns>
        public XmlElement AddCompiledImport(Design.Pattern pattern, AddImportOptions options)
        {
            // Preconditions are checked in this order: pattern not null, this part is a model
            // part, the pattern lies in a part that belongs to a package, that part is not this
            // one, the pattern has a type name, and its package is compiled. The first failure
            // throws ArgumentNullException, the second InvalidOperationException, and the rest
            // ArgumentException with no message.
            if (pattern == null)
            {
                throw new ArgumentNullException("pattern");
            }
            if (!this.IsModel)
            {
                throw new InvalidOperationException();
            }
            if (pattern.Part == null || pattern.Part.Package == null)
            {
                throw new ArgumentException(null, "pattern");
            }
            if (pattern.Part == this)
            {
                throw new ArgumentException(null, "pattern");
            }
            if (string.IsNullOrEmpty(pattern.TypeName))
            {
                throw new ArgumentException(null, "pattern");
            }
            if (!pattern.Part.Package.IsCompiled)
            {
                throw new ArgumentException(null, "pattern");
            }

            // An existing cf:Import with this type name is reused, or failing that a cf:Compiled
            // one, instead of adding a duplicate. Only the name attribute is matched here.
            XmlElement import = this.ModelDocument.DocumentElement.SelectSingleNode("cf:Import[@name='" + pattern.TypeName + "']", Constants.CodeFluentNamespaceManager) as XmlElement;
            if (import == null)
            {
                import = this.ModelDocument.DocumentElement.SelectSingleNode("cf:Compiled[@name='" + pattern.TypeName + "']", Constants.CodeFluentNamespaceManager) as XmlElement;
            }
            // The part is marked dirty even when an existing element is only rewritten. The reuse
            // path returns before any save, so the save flags in options take effect only when a
            // new element is created.
            this.SetDirty();
            if (import != null)
            {
                WriteCompiledImport(pattern, import, options);
                return import;
            }

            import = this.ModelDocument.CreateElement(Constants.CodeFluentNamespacePrefix, "Import", Constants.CodeFluentNamespaceUri);
            // New elements here are always cf:Import and carry the type name as name, so a later
            // call finds them with the first lookup above.
            XmlUtilities.SetAttribute(import, "name", pattern.TypeName);

            WriteCompiledImport(pattern, import, options);

            // Prepend puts the import before all existing children of the root. Otherwise the
            // import goes after the last child.
            if ((options & AddImportOptions.Prepend) == AddImportOptions.Prepend)
            {
                this.ModelDocument.DocumentElement.PrependChild(import);
            }
            else
            {
                this.ModelDocument.DocumentElement.AppendChild(import);
            }

            // Save precedence matches the removal methods: the model document goes to the root
            // model part's path first, otherwise the part is saved.
            if ((options & AddImportOptions.SaveModelDocument) == AddImportOptions.SaveModelDocument)
            {
                this.ModelDocument.Save(this.Package.RootModelPart.FilePath);
            }
            else if ((options & AddImportOptions.SavePart) == AddImportOptions.SavePart)
            {
                this.Save();
            }
            return import;
        }

        /// <summary>Adds an import.</summary>
        /// <param name="part">Imported part.</param>
        /// <returns>Import added.</returns>
        public XmlElement AddImport(ProjectPart part)
        {
            // Uses AddImportOptions.Default. The overload below describes how an existing import
            // is found and reused.
            return this.AddImport(part, AddImportOptions.Default);
        }

        /// <summary>Adds an import.</summary>
        /// <param name="part">Imported part.</param>
        /// <param name="options">Import options.</param>
        /// <returns>Import added.</returns>
        public XmlElement AddImport(ProjectPart part, AddImportOptions options)
        {
            // Validation order: null part, importing the part itself, this part not a model part,
            // then no loaded document or root element. The last two cases throw
            // InvalidOperationException with no message.
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }
            if (part == this)
            {
                throw new ArgumentException(null, "part");
            }
            if (!this.IsModel)
            {
                throw new InvalidOperationException();
            }
            if (this.ModelDocument == null || this.ModelDocument.DocumentElement == null)
            {
                throw new InvalidOperationException();
            }

            // When PatternInfo.FromPart returns information for the imported part, the element is
            // named Import and only the filePath option may apply. Otherwise the element is named
            // Compiled.
            Design.Pattern.PatternInfo pattern = Design.Pattern.PatternInfo.FromPart(part);
            string localName;
            if (pattern != null)
            {
                localName = "Import";
                // only 'filePath' can be removed
                options &= ~(AddImportOptions.RemoveConcepts|AddImportOptions.RemoveNamespace);
            }
            else
            {
                localName = "Compiled";
            }

            // First lookup: the imported file's path relative to this part's file. The variable
            // holds that relative form. A cf:Compiled match is tried only when pattern information
            // exists.
            string absoluteFilePath = IOUtilities.PathMakeRelative(this.AbsoluteFilePath, part.AbsoluteFilePath);
            XmlElement import = this.ModelDocument.DocumentElement.SelectSingleNode("cf:Import[@filePath='" + absoluteFilePath + "']", Constants.CodeFluentNamespaceManager) as XmlElement;
            if (import == null && pattern != null)
            {
                import = this.ModelDocument.DocumentElement.SelectSingleNode("cf:Compiled[@filePath='" + absoluteFilePath + "']", Constants.CodeFluentNamespaceManager) as XmlElement;
            }
            // A match on the relative path is rewritten in place and returned at once, without
            // SetDirty and without any save.
            if (import != null)
            {
                WritePartImport(part, import, pattern, options);
                return import;
            }
            import = this.ModelDocument.DocumentElement.SelectSingleNode("cf:Import[@filePath='" + part.AbsoluteFilePath + "']", Constants.CodeFluentNamespaceManager) as XmlElement;
            if (import == null && pattern != null)
            {
                import = this.ModelDocument.DocumentElement.SelectSingleNode("cf:Compiled[@filePath='" + part.AbsoluteFilePath + "']", Constants.CodeFluentNamespaceManager) as XmlElement;
            }
            // From this point the part is marked dirty, whether an existing absolute-path import
            // is rewritten or a new element is created.
            this.SetDirty();
            if (import != null)
            {
                WritePartImport(part, import, pattern, options);
                // With RemoveFilePath, the absolute filePath of the found import is replaced by
                // the package-portable form. For an existing element, the save flags are honoured
                // only in this branch.
                if ((options & AddImportOptions.RemoveFilePath) == AddImportOptions.RemoveFilePath)
                {
                    XmlUtilities.SetAttribute(import, "filePath", Part.GetPortablePath(part.AbsoluteFilePath, (this.Package != null ? this.Package.DirectoryPath : null)));
                    if ((options & AddImportOptions.SaveModelDocument) == AddImportOptions.SaveModelDocument)
                    {
                        this.ModelDocument.Save(this.Package.RootModelPart.FilePath);
                    }
                    else if ((options & AddImportOptions.SavePart) == AddImportOptions.SavePart)
                    {
                        this.Save();
                    }
                }
                return import;
            }
            
            // New elements always record the portable path of the imported file, whatever spelling
            // the lookups above used.
            XmlElement newImport = this.ModelDocument.CreateElement(Constants.CodeFluentNamespacePrefix, localName, Constants.CodeFluentNamespaceUri);
            XmlUtilities.SetAttribute(newImport, "filePath", Part.GetPortablePath(part.AbsoluteFilePath, (this.Package != null ? this.Package.DirectoryPath : null)));
            // Plain, non-pattern imports also get a type attribute naming the project part node,
            // unless RemoveType is set. Pattern imports never get one.
            if (pattern == null && (options & AddImportOptions.RemoveType) != AddImportOptions.RemoveType)
            {
                XmlUtilities.SetAttribute(newImport, "type", ProjectPackage.ProjectPartNodeName);
            }
            
            // WritePartImport runs before insertion, so the element already has its enable, step
            // and checksum attributes when it joins the document.
            WritePartImport(part, newImport, pattern, options);

            if ((options & AddImportOptions.Prepend) == AddImportOptions.Prepend)
            {
                this.ModelDocument.DocumentElement.PrependChild(newImport);
            }
            else
            {
                this.ModelDocument.DocumentElement.AppendChild(newImport);
            }

            // As in AddCompiledImport, SaveModelDocument wins over SavePart, and with neither flag
            // the new element exists only in memory.
            if ((options & AddImportOptions.SaveModelDocument) == AddImportOptions.SaveModelDocument)
            {
                this.ModelDocument.Save(this.Package.RootModelPart.FilePath);
            }
            else if ((options & AddImportOptions.SavePart) == AddImportOptions.SavePart)
            {
                this.Save();
            }
            return newImport;
        }

        internal static bool IsNotModel(XmlElement import)
        {
            // A null element counts as a model import. Otherwise the boolean notModel attribute is
            // read, with false when it is absent.
            if (import == null)
            {
                return false;
            }
            return XmlUtilities.GetAttribute(import, "notModel", false);
        }

        internal static void EnableOrDisableImport(XmlElement import, bool enable)
        {
            // Enabling writes enable="true", using TrueString in lower case. Disabling passes null
            // to SetAttribute instead of writing false.
            if (enable)
            {
                XmlUtilities.SetAttribute(import, "enable", Boolean.TrueString.ToLowerInvariant());
            }
            else
            {
                XmlUtilities.SetAttribute(import, "enable", null);
            }
        }

        private static void WritePartImport(ProjectPart _this, XmlElement import, Design.Pattern.PatternInfo compiled, AddImportOptions options)
        {
            // The enable attribute is always written from the EnableImport flag, even for plain
            // parts with no pattern information, which return right after.
            EnableOrDisableImport(import, (options & AddImportOptions.EnableImport) == AddImportOptions.EnableImport);
            if (compiled == null)
            {
                return;
            }

            // The flag is stored on the imported part passed as _this, not on the part that owns
            // the document, so that part's IsTemplate becomes true from now on.
            _this._isTemplate = true;

            // Compiled elements get publicKeyToken set to "true". Import elements keep any
            // checkSum they already carry and otherwise receive the pattern's checksum, so
            // rewriting an existing import never replaces its checksum.
            bool compiledImport = import.LocalName == "Compiled";
            XmlUtilities.SetAttribute(import, "step", compiled.Step.ToString());
            if (compiledImport)
            {
                XmlUtilities.SetAttribute(import, "publicKeyToken", true.ToString().ToLowerInvariant());
            }
            else if (!import.HasAttribute("checkSum"))
            {
                XmlUtilities.SetAttribute(import, "checkSum", compiled.CheckSum);
            }
        }

        private static void WriteCompiledImport(Design.Pattern pattern, XmlElement import, AddImportOptions options)
        {
            // Compiled-pattern imports carry only the enable flag and the pattern's step. No
            // checksum, path or type attribute is written here.
            EnableOrDisableImport(import, (options & AddImportOptions.EnableImport) == AddImportOptions.EnableImport);
            XmlUtilities.SetAttribute(import, "step", pattern.Step.ToString());
        }

        /// <summary>Gets a value indicating whether this part is a template.</summary>
        /// <value>True if the part is a template, false otherwise.</value>
        public override bool IsTemplate
        {
            get
            {
                // A value stored by WritePartImport overrides whatever the base class would
                // report.
                if (this._isTemplate.HasValue)
                {
                    return this._isTemplate.Value;
                }
                return base.IsTemplate;
            }
        }

        /// <summary>Gets or sets the package default namespace.</summary>
        /// <value>Package default namespace.</value>
        [ModelLevel(ModelLevel.Platform)]
        [Description("Defines the package default namespace. It is the same as the project default namespace.")]
        [DisplayName("Default Namespace")]
        [Category("Design")]
        public string DefaultNamespace
        {
            get
            {
                // With no package, the namespace attribute on the root of the loaded document is
                // read directly, and null results when there is no document or no attribute.
                if (Package == null)
                {
                    if (this.ModelDocument != null)
                    {
                        XmlNode n = this.ModelDocument.SelectSingleNode("/cf:CodeFluent/@namespace", Constants.CodeFluentNamespaceManager);
                        if (n != null)
                        {
                            return n.Value;
                        }
                    }
                    return null;
                }

                // While a save is running on a document that is not loaded, the package default is
                // returned, and this check comes before ModelDocument is read.
                if (this.IsSaving && !this.IsDocumentLoaded)
                {
                    return this.Package.DefaultNamespace;
                }

                if (this.ModelDocument == null)
                {
                    return this.Package.DefaultNamespace;
                }

                // Only an empty string matches here. Then the name comes from Node.GetOriginName
                // for this part, and a null DefaultTypeNamespace falls through to the package
                // default.
                if (this.Package.Project.DefaultTypeNamespace == "")
                {
                    return Node.GetOriginName(this.Package.Project, this);
                }

                return this.Package.DefaultNamespace;
            }
        }

        /// <summary>Gets a value that determines whether the file is included in the project.</summary>
        /// <value>True if the file is included, false otherwise.</value>
        [Browsable(false)]
        public bool IsEnabled
        {
            get
            {
                // The root model part counts as enabled whatever _enabled holds.
                if (this.IsRootModel)
                {
                    return true;
                }
                return this._enabled;
            }
            [System.Diagnostics.DebuggerStepThrough]
            internal set
            {
                this._enabled = value;
            }
        }

        /// <summary>Gets the part source version.</summary>
        /// <value>Part version.</value>
        [Category("Design")]
        [DisplayName("Version")]
        [ModelLevel(ModelLevel.Platform)]
        [Description("A version number that represents part current version.")]
        public long Version
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return this._version;
            }
        }

        internal void SetDirty()
        {
            // Each call raises Version by one and sets the part-level flag. Callers in this class
            // call it before or after document edits, and it does not touch node flags.
            this._version++;
            this._optimisticIsDirty = true;
        }

        /// <summary>Clears the dirty flag.</summary>
        public void ClearDirty()
        {
            // Resets the part flag and, through NodeCollection.SetDirty with false, the dirty
            // state of the owned nodes. Version keeps its current value.
            this._optimisticIsDirty = false;
            NodeCollection.SetDirty(this._nodes, false);
        }

        internal bool _IsDirty
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // Reports the part flag only, without scanning the nodes the way IsDirty does.
                return this._optimisticIsDirty;
            }
        }

        /// <summary>Gets a boolean value that indicates whether this project part has changed since its last save.</summary>
        /// <value>Returns <c>true</c> if this project file has changed.</value>
        [Browsable(false)]
        public bool IsDirty
        {
            get
            {
                // True when the part flag is set or any owned node reports dirty. An empty part
                // with no edits since the last ClearDirty is clean.
                if (this._IsDirty)
                {
                    return true;
                }
                foreach (Node node in this._nodes)
                {
                    if (node.IsDirty)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>Gets a value that is the file element in case of the file is in CodeFluent style.</summary>
        /// <value>The file element or a null reference (<c>Nothing</c> in Visual Basic).</value>
        [Browsable(false)]
        public XmlElement Element
        {
            get
            {
                return this._element;
            }
            internal set
            {
                this._element = value;
            }
        }

        /// <summary>Gets a boolean value that indicates whether this package has children nodes.</summary>
        /// <value><c>True</c> if this package has children nodes, <c>false</c> otherwise.</value>
        [Browsable(false)]
        public bool HasNodes
        {
            get
            {
                return this._nodes.Count > 0;
            }
        }

        /// <summary>Gets the nodes in this part.</summary>
        /// <value>An array of nodes.</value>
        [DisplayName("Nodes")]
        [Category("Design")]
        [ModelLevel(ModelLevel.Project)]
        [Description("An array of contained nodes.")]
        public Node[] Nodes
        {
            get
            {
                // Returns a new array each time, so callers can iterate it while nodes are added
                // to or removed from the part.
                return this._nodes.ToArray();
            }
        }

        /// <summary>Occurs when a property part collection is modified.</summary>
        /// <param name="sender">Object that raises the event.</param>
        /// <param name="e">A <see cref="System.ComponentModel.ListChangedEventArgs"/> that contains the event data.</param>
        protected override void OnChildPartsListChanged(object sender, ListChangedEventArgs e)
        {
            switch (e.ListChangedType)
            {
                // Added or replaced children must be ProjectPart. Any other Part type throws
                // before the base handler runs, so the base never sees that event.
                case ListChangedType.ItemAdded:
                case ListChangedType.ItemChanged:
                    Part part = this.ChildParts[e.NewIndex] as Part;
                    if (!(part is ProjectPart))
                    {
                        throw new CodeFluentException(MessageFormatter.Format(Resources.SR.ERR_ThePartMustBeOfTypeProjectPart, part.AbsoluteFilePath));
                    }
                    break;
                case ListChangedType.ItemDeleted:
                case ListChangedType.ItemMoved:
                case ListChangedType.PropertyDescriptorChanged:
                case ListChangedType.PropertyDescriptorAdded:
                case ListChangedType.PropertyDescriptorDeleted:
                case ListChangedType.Reset:
                    break;
            }
            // Every other change kind, and every accepted add or replace, reaches the base handler
            // unchanged.
            base.OnChildPartsListChanged(sender, e);
        }

        /// <summary>Gets the Package owning this part.</summary>
        /// <value>The project file package.</value>
        [DisplayName("Package")]
        [Category("Design")]
        [ModelLevel(ModelLevel.Project)]
        [Description("Defines the containing package.")]
        public new ProjectPackage Package
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // Casts the base package to ProjectPackage. A null base package gives null, which
                // many members here test before using it.
                return (ProjectPackage)base.Package;
            }
        }

        /// <summary>Gets or sets the part type.</summary>
        /// <value>Part type.</value>
        [ModelLevel(ModelLevel.Project)]
        [Description("Defines the part type.")]
        [DisplayName("Part Type")]
        [Category("Design")]
        public ProjectPartType PartType
        {
            get
            {
                // An explicit value wins. Otherwise the root's type attribute is parsed, and
                // Multiuse is returned for a missing document, a missing attribute, or a
                // CodeFluentWarning raised while reading.
                if (this._partType.HasValue)
                {
                    return this._partType.Value;
                }

                try
                {
                    if (this.ModelDocument != null && this.ModelDocument.DocumentElement != null)
                    {
                        return XmlUtilities.GetAttribute<ProjectPartType>(this.ModelDocument.DocumentElement, "type", ProjectPartType.Multiuse);
                    }
                }
                catch (CodeFluentWarning)
                {
                    return ProjectPartType.Multiuse;
                }
                return ProjectPartType.Multiuse;
            }
            internal set
            {
                this._partType = value;
            }
        }

        /// <summary>Gets a boolean value that indicates whether this part have to be persist the original model.</summary>
        /// <value>True if the model should be persisted, false otherwise.</value>
        public override bool IsModel
        {
            get
            {
                // Owning any node makes the part a model part, which is also what lets Add accept
                // further nodes once the first one is in.
                if (this._nodes != null && this._nodes.Count > 0)
                {
                    return true;
                }
                return base.IsModel;
            }
        }

        /// <summary>Gets a boolean value that indicates whether the project file is in the middle on its saving process.</summary>
        /// <value>Return <c>true</c> if the function is saving.</value>
        [Browsable(false)]
        public bool IsSaving
        {
            get
            {
                return this._isSaving;
            }
            private set
            {
                this._isSaving = value;
            }
        }

        /// <summary>Gets or sets the file contents save options.</summary>
        /// <value>Save options.</value>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DisplayName("Save Options")]
        [Category("Design")]
        [DefaultValue(PackageSaveOption.Unspecified)]
        [ModelLevel(ModelLevel.Project)]
        [Description("Defines the default format of the part.")]
        public PackageSaveOption SaveOptions
        {
            get
            {
                // Merged into every save through ProjectPackage.SetSaveBehavior, in SaveAsText and
                // in both Save overloads.
                return this._saveOptions;
            }
            set
            {
                this._saveOptions = value;
            }
        }

        /// <summary>Ensures file contents exists.</summary>
        public void EnsureExists()
        {
            // Only a missing file is written. The cast sets every option bit, IfAlreadyLoaded
            // among them, so even a part with no loaded document produces a file, and KeepDirty is
            // set as well, so dirty state survives. The document is then marked as not loaded.
            if (!File.Exists(this.AbsoluteFilePath))
            {
                this.Save(null, null, unchecked((ProjectSaveOptions)0xffffffff), null);
                this.IsDocumentLoaded = false;
            }
        }

        /// <summary>Loads the model document.</summary>
        /// <returns>Model document.</returns>
        protected override XmlDocument LoadModelDocument()
        {
            // Compiled packages never read the file: the prepared _modelDocument is returned as it
            // is, including when nothing has filled it.
            if (this.Package.IsCompiled)
            {
                return this._modelDocument;
            }
            return base.LoadModelDocument();
        }


        private void MergeAdd(ProjectPartRefreshActions refreshActions, ProjectLoadOptions options)
        {
            // Used when the reloaded package has no part for this file. The file is loaded by
            // itself as a project, with missing imports tolerated and Minify added. Load errors
            // are copied to refreshActions and end the merge with nothing queued.
            Project referenceProject = new Project();
            referenceProject.Load(this.AbsoluteFilePath, options | ProjectLoadOptions.IgnoreMissingImports | ProjectLoadOptions.Minify);
            refreshActions.Errors = referenceProject.Errors;
            if (refreshActions.Errors.Count > 0)
            {
                return;
            }
            foreach (Node child in new List<Node>(referenceProject.ChildNodes))
            {
                if (child.IsAutoGenerated)
                {
                    continue;
                }
                refreshActions.AddedNodes.Add(child);
            }
        }


        /// <summary>Refreshes nodes from physical file.</summary>
        /// <returns>Refresh action that can be undone or redone.</returns>
        public ProjectPartRefreshActions Refresh()
        {
            // Refresh needs a package to find the project and the file to reload, so a detached
            // part throws.
            if (this.Package == null)
            {
                throw new InvalidOperationException();
            }

            // Missing imports are always tolerated on top of the project's own load options.
            return this.Refresh(this.Package.Project.LoadOptions | ProjectLoadOptions.IgnoreMissingImports);
        }

        /// <summary>Refreshes nodes from physical file.</summary>
        /// <param name="options">Project load options.</param>
        /// <returns>Refresh action that can be undone or redone.</returns>
        public ProjectPartRefreshActions Refresh(ProjectLoadOptions options)
        {
            if (this.Package == null)
            {
                throw new InvalidOperationException();
            }

            ProjectPartRefreshActions refreshActions = new ProjectPartRefreshActions(this);
            // Parts that are not model parts return an empty action set without loading anything.
            if (!this.IsModel)
            {
                return refreshActions;
            }

            // The whole package file is loaded into a separate Project, so the current model stays
            // untouched until refreshActions.Do applies the result. Any load error returns early,
            // carrying those errors.
            Project referenceProject = new Project();
            referenceProject.Load(this.Package.FilePath, options);
            refreshActions.Errors = referenceProject.Errors;
            if (refreshActions.Errors.Count > 0)
            {
                return refreshActions;
            }

            // Namespace definitions from the reloaded root element are merged only when both
            // projects have the same default namespace.
            if (referenceProject.DefaultNamespace == this.Package.Project.DefaultNamespace)
            {
                this.Package.Project.MergeNamespacesFromCodeFluentElement(referenceProject.Element);
            }

            // find the project part
            ProjectPart referencedPart = null;
            // The counterpart of this part in the reloaded package is the first ProjectPart with
            // an equal absolute path. Plain string equality is used, so paths that differ only in
            // case do not match.
            foreach (Part child in referenceProject.Package.Parts)
            {
                ProjectPart childPart = child as ProjectPart;
                if (childPart != null && childPart.AbsoluteFilePath == this.AbsoluteFilePath)
                {
                    referencedPart = childPart;
                    break;
                }
            }

            if (referencedPart == null)
            {
                // With no counterpart, the file is loaded by itself through MergeAdd, and its
                // errors end the refresh before Do runs.
                this.MergeAdd(refreshActions, options);
                if (refreshActions.Errors.Count > 0)
                {
                    return refreshActions;
                }
            }
            else
            {
                // Child parts are paired with IsSame. Each local child takes at most one reloaded
                // child out of p3, local children with no partner are removed from the package by
                // relative path, and the children left in p3 are imported and attached. For
                // example, local children A and B against reloaded A and C remove B and add C.
                List<Part> deletedParts = new List<Part>();
                List<Part> p3 = new List<Part>(referencedPart.ChildParts);
                foreach (Part pf in this.ChildParts)
                {
                    bool mfound = false;
                    for (int i2 = 0; i2 < p3.Count; i2++)
                    {
                        Part mf = p3[i2];
                        if (pf.IsSame(mf))
                        {
                            p3.RemoveAt(i2);
                            mfound = true;
                            break;
                        }
                    }

                    if (!mfound)
                    {
                        deletedParts.Add(pf);
                    }
                }
                foreach (Part deleted in deletedParts)
                {
                    this.Package.Parts.RemoveKey(deleted.RelativePath);
                }
                foreach (Part missing in p3)
                {
                    // add missing files
                    Part addedPart = this.Package.ImportPart(missing);
                    this.ChildParts.Add(addedPart);
                }

                foreach (Node l in new List<Node>(referencedPart._nodes))
                {
                    if (l.IsAutoGenerated)
                    {
                        continue;
                    }
                    refreshActions.AddedNodes.Add(l);
                }

                foreach (Node localChild in new List<Node>(this._nodes))
                {
                    if (localChild.IsAutoGenerated)
                    {
                        continue;
                    }
                    bool found = false;
                    for (int i3 = 0; i3 < refreshActions.AddedNodes.Count; i3++)
                    {
                        Node refChild = refreshActions.AddedNodes[i3];
                        if (refChild.IsAutoGenerated)
                        {
                            continue;
                        }

                        // Checksums are recomputed before each comparison, so IsEquivalent and the
                        // checksum test see the current state. The local node is recomputed once
                        // for each candidate it is tested against.
                        localChild.RecomputeModelCheckSum();
                        refChild.RecomputeModelCheckSum();

                        if (localChild.IsEquivalent(refChild))
                        {
                            // keep modified object with update properties if required
                            refreshActions.AddedNodes.RemoveAt(i3);
                            // Equivalent nodes whose checksums differ take the reloaded values
                            // through Node.Merge, so the local object stays in the model while its
                            // content is updated.
                            if (localChild.ModelCheckSum != refChild.ModelCheckSum)
                            {
                                Node.Merge(refChild, localChild);
                            }
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        refreshActions.DeletedNodes.Add(localChild);
                    }
                }
            }

            // The collected additions and deletions are applied only after the whole comparison is
            // finished, so the lists are not changed while they are being built.
            refreshActions.Do();

            // Property references are restored after the refreshed nodes are in place.
            this.RefreshReferences();
            return refreshActions;
        }

        private void RefreshReferences()
        {
            // Only properties that belong to this part, on entities that also belong to this part,
            // get RestorePropertyReference(false, true). Entities and properties from other parts
            // are skipped.
            foreach (Entity entity in this.Package.Project.Entities)
            {
                if (!object.Equals(this, entity.Part))
                {
                    continue;
                }
                foreach (Property property in entity.Properties)
                {
                    if (!object.Equals(this, property.Part))
                    {
                        continue;
                    }

                    property.RestorePropertyReference(false, true);
                }
            }
        }

        internal void CancelRefresh(ProjectPartRefreshActions refreshActions)
        {
            // Each node in DeletedNodes is removed from its project collection, and it leaves this
            // part's set only when RemoveNode reports success.
            foreach (Node addedNode in refreshActions.DeletedNodes)
            {
                if (this.RemoveNode(addedNode))
                {
                    this._nodes.Remove(addedNode);
                }
            }
            // Each node in AddedNodes is added back to the project and recorded in this part's set
            // only when AddNode reports success. ClearDirty then leaves the part clean.
            foreach (Node deletedNode in refreshActions.AddedNodes)
            {
                if (this.AddNode(deletedNode))
                {
                    this._nodes.Add(deletedNode);
                }
            }
            this.ClearDirty();
        }

        internal bool RemoveNode(Node node)
        {
            // The node's runtime type is tested against each project collection in turn, and the
            // first match is removed and returns true.
            Application app = node as Application;
            if (app != null)
            {
                this.Package.Project.Applications.Remove(app);
                return true;
            }

            Producer producer = node as Producer;
            if (producer != null)
            {
                this.Package.Project.Producers.Remove(producer);
                return true;
            }

            Entity entity = node as Entity;
            if (entity != null)
            {
                this.Package.Project.Entities.Remove(entity);
                return true;
            }

            Enumeration enumeration = node as Enumeration;
            if (enumeration != null)
            {
                this.Package.Project.Enumerations.Remove(enumeration);
                return true;
            }

            UserType userType = node as UserType;
            if (userType != null)
            {
                this.Package.Project.UserTypes.Remove(userType);
                return true;
            }

            Hint hint = node as Hint;
            if (hint != null)
            {
                this.Package.Project.Hints.Remove(hint);
                return true;
            }

            Store store = node as Store;
            if (store != null)
            {
                this.Package.Project.Stores.Remove(store);
                return true;
            }

            Rule rule = node as Rule;
            if (rule != null)
            {
                this.Package.Project.Rules.Remove(rule);
                return true;
            }

            Surface surface = node as Surface;
            if (surface != null)
            {
                this.Package.Project.Surfaces.Remove(surface);
                return true;
            }

            Design.Pattern pattern = node as Design.Pattern;
            if (pattern != null)
            {
                // Imported patterns are left where they are and reported as not handled.
                if (pattern.IsImport)
                {
                    return false;
                }
                this.Package.Project.Patterns.Remove(pattern);
                return true;
            }

            Reference reference = node as Reference;
            if (reference != null)
            {
                this.Package.Project.References.Remove(reference);
                return true;
            }

            Descriptor descriptor = node as Descriptor;
            if (descriptor != null)
            {
                this.Package.Project.Descriptors.Remove(descriptor);
                return true;
            }

            RendererDescriptor renderer = node as RendererDescriptor;
            if (renderer != null)
            {
                this.Package.Project.RendererDescriptors.Remove(renderer);
                return true;
            }

            // Any other node is removed from its parent type, which is looked up by CLR full name
            // in Project.Types. The lookup yields the current project's instance of that type,
            // which can differ from node.ModelParent when the node came from a reloaded project.
            // If no such type exists, the result is false.
            BaseType parentType = node.ModelParent as BaseType;
            if (parentType != null)
            {
                BaseType parent = this.Package.Project.Types[parentType.ClrFullTypeName];
                if (parent != null)
                {
                    parent.ChildNodes.Remove(node);
                    return true;
                }
            }
            return false;
        }

        internal bool AddNode(Node node)
        {
            // Adds the node to the project collection that matches its type. The types covered
            // here include Attribute, Category and Message, which RemoveNode does not test.
            Application app = node as Application;
            if (app != null)
            {
                this.Package.Project.Applications.Add(app);
                return true;
            }

            Attribute attribute = node as Attribute;
            if (attribute != null)
            {
                this.Package.Project.Attributes.Add(attribute);
                return true;
            }

            Category category = node as Category;
            if (category != null)
            {
                this.Package.Project.Categories.Add(category);
                return true;
            }

            Entity entity = node as Entity;
            if (entity != null)
            {
                this.Package.Project.Entities.Add(entity);
                return true;
            }

            Enumeration enumeration = node as Enumeration;
            if (enumeration != null)
            {
                this.Package.Project.Enumerations.Add(enumeration);
                return true;
            }

            Message message = node as Message;
            if (message != null)
            {
                this.Package.Project.Messages.Add(message);
                return true;
            }

            Design.Pattern pattern = node as Design.Pattern;
            if (pattern != null)
            {
                // As in RemoveNode, imported patterns are not added and return false.
                if (pattern.IsImport)
                {
                    return false;
                }
                this.Package.Project.Patterns.Add(pattern);
                return true;
            }

            Producer producer = node as Producer;
            if (producer != null)
            {
                this.Package.Project.Producers.Add(producer);
                return true;
            }

            Reference reference = node as Reference;
            if (reference != null)
            {
                this.Package.Project.References.Add(reference);
                return true;
            }

            Rule rule = node as Rule;
            if (rule != null)
            {
                this.Package.Project.Rules.Add(rule);
                return true;
            }

            Store store = node as Store;
            if (store != null)
            {
                this.Package.Project.Stores.Add(store);
                return true;
            }

            Surface surface = node as Surface;
            if (surface != null)
            {
                this.Package.Project.Surfaces.Add(surface);
                return true;
            }

            UserType userType = node as UserType;
            if (userType != null)
            {
                this.Package.Project.UserTypes.Add(userType);
                return true;
            }

            Hint hint = node as Hint;
            if (hint != null)
            {
                this.Package.Project.Hints.Add(hint);
                return true;
            }

            Descriptor descriptor = node as Descriptor;
            if (descriptor != null)
            {
                this.Package.Project.Descriptors.Add(descriptor);
                return true;
            }

            RendererDescriptor renderer = node as RendererDescriptor;
            if (renderer != null)
            {
                this.Package.Project.RendererDescriptors.Add(renderer);
                return true;
            }

            // Other nodes are appended to their parent type from Project.Types, found by CLR full
            // name, and false is returned when no parent type is found.
            BaseType parentType = node.ModelParent as BaseType;
            if (parentType != null)
            {
                BaseType parent = this.Package.Project.Types[parentType.ClrFullTypeName];
                if (parent != null)
                {
                    parent.ChildNodes.Add(node);
                    return true;
                }
            }
            return false;
        }


        /// <summary>Saves contents of this file to the specified text format.</summary>
        /// <returns>The file contents.</returns>
        public string SaveAsText()
        {
            // Uses default options. The overload merges in the part's own SaveOptions.
            return this.SaveAsText(ProjectSaveOptions.Default);
        }

        /// <summary>Saves contents of this file to the specified text format.</summary>
        /// <param name="options">Save options.</param>
        /// <returns>The file contents.</returns>
        public string SaveAsText(ProjectSaveOptions options)
        {
            // Writes indented XML into memory through the line-info writers, using UTF-8 without a
            // byte order mark. Then exactly Length bytes are decoded, because GetBuffer can return
            // a buffer longer than the data written.
            options = ProjectPackage.SetSaveBehavior(options, this.SaveOptions);
            using (MemoryStream writeStream = new MemoryStream())
            {
                UTF8Encoding encoding = new UTF8Encoding(false);
                using (LineInfoStreamWriter writer = new LineInfoStreamWriter(writeStream, encoding))
                {
                    using (XmlTextWriter xwriter = new LineInfoXmlTextWriter(writer, this.Package.WriterSettings))
                    {
                        xwriter.Formatting = Formatting.Indented;
                        this.Save(xwriter, options);
                        // Flushing the stream writer moves its pending characters into the memory
                        // stream before the bytes are read back.
                        writer.Flush();
                        return encoding.GetString(writeStream.GetBuffer(), 0, (int)writeStream.Length);
                    }
                }
            }
        }

        /// <summary>Saves to the project file.</summary>
        public void Save()
        {
            // Saves to the part's own path, in the project's OutputEncoding, with default options
            // and no namespace change.
            this.Save(null, null, ProjectSaveOptions.Default, null);
        }

        /// <summary>
        /// Copy of one attribute of an import element, held apart from any XML document. This lets
        /// imports from the loaded document and from the file on disk be pooled and compared before
        /// they are written.
        /// </summary>
        private class CodeFluentAttribute
        {
            public string Prefix;
            public string LocalName;
            public string NamespaceUri;
            public string Value;

            public CodeFluentAttribute()
            {
            }

            /// <summary>
            /// Two attributes are equal when prefix, local name, namespace URI and value all match
            /// as plain strings.
            /// </summary>
            public override bool Equals(object obj)
            {
                CodeFluentAttribute attribute = obj as CodeFluentAttribute;
                if (attribute == null)
                {
                    return false;
                }
                return Prefix == attribute.Prefix && LocalName == attribute.LocalName && NamespaceUri == attribute.NamespaceUri && Value == attribute.Value;
            }

            /// <summary>
            /// Renders prefix:name="value", leaving out the prefix and colon when the prefix is
            /// empty. The value is inserted as it is.
            /// </summary>
            public override string ToString()
            {
                if (string.IsNullOrEmpty(Prefix))
                {
                    return LocalName + "=\"" + Value + "\"";
                }
                return Prefix + ':' + LocalName + "=\"" + Value + "\"";
            }

            /// <summary>
            /// The hash code stays reference-based. In this class, instances are compared only
            /// through Equals during linear scans.
            /// </summary>
            public override int GetHashCode()
            {
                return base.GetHashCode();
            }
        }

        /// <summary>
        /// Copy of one import element. IsImport decides whether Save writes it back as cf:Import or
        /// cf:Compiled, and the attributes keep their document order.
        /// </summary>
        private class CodeFluentElement
        {
            public readonly bool IsImport;
            public readonly List<CodeFluentAttribute> Attributes = new List<CodeFluentAttribute>();

            public CodeFluentElement(bool isImport)
            {
                this.IsImport = isImport;
            }

            public override string ToString()
            {
                // Joins the attributes with NUL characters, a separator that cannot occur in XML
                // attribute text.
                StringBuilder sb = new StringBuilder();
                foreach (CodeFluentAttribute attribute in this.Attributes)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append('\0');
                    }
                    sb.Append(attribute);
                }
                return sb.ToString();
            }

            /// <summary>
            /// Linear duplicate check used by ReadCodeFluentElements, so its cost grows with the
            /// number of imports already collected.
            /// </summary>
            public static bool Contains(IEnumerable<CodeFluentElement> elements, CodeFluentElement element)
            {
                foreach (CodeFluentElement localElement in elements)
                {
                    if (Equals(localElement, element))
                    {
                        return true;
                    }
                }
                return false;
            }

            private static bool Equals(CodeFluentElement e1, CodeFluentElement e2)
            {
                // Elements match when they share IsImport, have the same attribute count, and
                // every attribute of e1 has an equal attribute in e2, in any order. For example,
                // name=a with step=1 matches step=1 with name=a, but not name=a alone.
                if (e1 == e2)
                {
                    return true;
                }
                if (e1.IsImport != e2.IsImport)
                {
                    return false;
                }
                if (e1.Attributes.Count != e2.Attributes.Count)
                {
                    return false;
                }
                foreach (CodeFluentAttribute attribute in e1.Attributes)
                {
                    bool found = false;
                    foreach (CodeFluentAttribute localAttribute in e2.Attributes)
                    {
                        if (attribute.Equals(localAttribute))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        private static void ReadImports(List<CodeFluentElement> imports, XPathDocument document)
        {
            // Descendants of cf:Imports other than cf:Import, and top-level cf:Compiled, are read
            // with isImport false and are written back as cf:Compiled elements. Every cf:Import,
            // inside cf:Imports or not, is read once with isImport true and written back as cf:Import.
            ReadCodeFluentElements(false, imports, document.CreateNavigator().Select("/cf:CodeFluent/cf:Imports//*[not(self::cf:Import)]", Constants.CodeFluentNamespaceManager));
            // The query order sets the order Save writes them in: cf:Imports descendants first,
            // then top-level cf:Compiled, then every cf:Import, each kept at its first occurrence.
            ReadCodeFluentElements(false, imports, document.CreateNavigator().Select("/cf:CodeFluent/cf:Compiled", Constants.CodeFluentNamespaceManager));
            ReadCodeFluentElements(true, imports, document.CreateNavigator().Select("//cf:Import", Constants.CodeFluentNamespaceManager));
        }

        private static void ReadCodeFluentElements(bool isImport, List<CodeFluentElement> imports, XPathNodeIterator iterator)
        {
            // Each element with attributes becomes a copy holding all of its attributes in order.
            while (iterator.MoveNext())
            {
                // Elements with no attributes have nothing to write back and are skipped.
                if (iterator.Current == null || !iterator.Current.HasAttributes || !iterator.Current.MoveToFirstAttribute())
                {
                    continue;
                }

                CodeFluentElement import = new CodeFluentElement(isImport);

                do
                {
                    CodeFluentAttribute attribute = new CodeFluentAttribute();
                    attribute.Prefix = iterator.Current.Prefix;
                    attribute.LocalName = iterator.Current.LocalName;
                    attribute.NamespaceUri = iterator.Current.NamespaceURI;
                    attribute.Value = iterator.Current.Value;
                    import.Attributes.Add(attribute);
                } while (iterator.Current.MoveToNextAttribute());
                // A copy equal to one already collected, from this document or an earlier one, is
                // dropped. So an import present both in the loaded document and in the file on
                // disk is written once.
                if (CodeFluentElement.Contains(imports, import))
                {
                    continue;
                }
                imports.Add(import);
            }
        }

        private void RenameImports(string oldAbsoluteFileName, Part renamedPart, XmlDocument document, PartRenameOptions renameOptions)
        {
            // Both cf:Imports descendants and top-level cf:Compiled elements of the given document
            // are scanned for imports of the old file.
            XmlNodeList nodes = document.SelectNodes("/cf:CodeFluent/cf:Imports//*", Constants.CodeFluentNamespaceManager);
            UdpateImportsIteratorUnchecked(oldAbsoluteFileName, renamedPart, renameOptions, nodes);
            nodes = document.SelectNodes("/cf:CodeFluent/cf:Compiled", Constants.CodeFluentNamespaceManager);
            UdpateImportsIteratorUnchecked(oldAbsoluteFileName, renamedPart, renameOptions, nodes);
        }

        private void UdpateImportsIteratorUnchecked(string oldAbsoluteFileName, Part renamedPart, PartRenameOptions renameOptions, XmlNodeList nodes)
        {
            foreach (XmlNode node in nodes)
            {
                XmlElement element = node as XmlElement;
                if (element == null)
                {
                    continue;
                }
                // Project.GetImportPath resolves each element to an absolute path, and only
                // elements that resolve to the renamed file's old path are updated.
                string absoluteFileName = this.Package.Project.GetImportPath(element);
                if (absoluteFileName != oldAbsoluteFileName)
                {
                    continue;
                }
                // The new filePath is computed from the file of the part that owns the document
                // (renamedPart, which is Parent or the project part in Rename) to this part's new
                // file.
                string updateThisPath = IOUtilities.PathMakeRelative(renamedPart.AbsoluteFilePath, this.AbsoluteFilePath);
                XmlUtilities.SetAttribute(element, "filePath", updateThisPath);

                // With UpdateOtherParts, the renamed part's own file on disk is reloaded and its
                // imports are fixed too. Move and UpdateOtherParts are cleared for that nested pass,
                // so it does not reload the same unsaved file again.
                if ((renameOptions & PartRenameOptions.FixFileImports) == PartRenameOptions.FixFileImports)
                {
                    // The file is loaded from and saved to disk directly, without going through
                    // any loaded model document of that part.
                    XmlDocument d = new XmlDocument();
                    d.Load(renamedPart.AbsoluteFilePath);
                    this.RenameImports(
                        oldAbsoluteFileName, 
                        renamedPart, 
                        d, 
                        renameOptions & ~(PartRenameOptions.MoveFile | PartRenameOptions.FixFileImports)
                        );
                    d.Save(renamedPart.AbsoluteFilePath);
                }
            }
        }

        /// <summary>Renames the file.</summary>
        /// <param name="newFileName">New file name.</param>
        /// <param name="options">Rename options.</param>
        public override void Rename(string newFileName, PartRenameOptions options)
        {
            // The old path is read before base.Rename changes AbsoluteFilePath, because the import
            // lookup compares against it.
            string oldAbsoluteFileName = this.AbsoluteFilePath;
            base.Rename(newFileName, options);
            if ((options & PartRenameOptions.FixImports) == PartRenameOptions.FixImports)
            {
                // With FixImports, imports are fixed in the parent's loaded document and in the
                // project root document, and each step runs only when its owner exists. Those
                // in-memory documents are not saved here.
                if (this.Parent != null && this.Parent.ModelDocument != null)
                {
                    this.RenameImports(oldAbsoluteFileName, this.Parent, this.Parent.ModelDocument, options);
                }
                if (this.Package != null && this.Package.Project != null)
                {
                    this.RenameImports(oldAbsoluteFileName, this.Package.Project.Part, this.Package.Project.Element.OwnerDocument, options);
                }
            }
        }

        /// <summary>
        /// Saves the project file contents with the specified XML writer and options.
        /// </summary>
        /// <param name="writer">
        /// XML writer.
        /// </param>
        /// <param name="options">
        /// Project save options.
        /// </param>
        public void Save(XmlWriter writer, ProjectSaveOptions options)
        {
            // Writes the part as a cf root element. Template parts are copied verbatim from disk,
            // or write nothing when the file is missing. Other parts write root attributes, pooled
            // imports, nodes grouped by model parent and any trailing comment, then clear dirty
            // state unless KeepDirty is set. IsSaving is true during the write and reset in
            // finally, even after an error.
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            // The save stops with GalreToLicenseException when the project holds more entities
            // than Project.MaximumEntities. A count exactly equal to it is allowed.
            if (this.Package.Project.Entities.Count > Project.MaximumEntities)
            {
                throw new GalreToLicenseException("Too many entities, the current license does not allow more than " + Project.MaximumEntities + " entities.");
            }

            Project.CheckFeature(1, 2, "We can generate your code for .NET", "But we need more time to generate your code for your platform (example, Android, Java, PHP or Python)...");
            Project.CheckFeature(1, 4, "We can generate your table structures using our native connectors", "But you need to create the database objects for non handled Database servers using the 'Table Structures(T-SQL.cs)' pattern...");

            // With no loaded document, nothing is written unless IfAlreadyLoaded is set. The
            // checks above still run first.
            if (this.ModelDocument == null && (options & ProjectSaveOptions.IfAlreadyLoaded) != ProjectSaveOptions.IfAlreadyLoaded)
            {
                return;
            }

            options = ProjectPackage.SetSaveBehavior(options, this.SaveOptions);

            try
            {
                this.IsSaving = true;
                if (this.IsTemplate)
                {
                    if (File.Exists(this.AbsoluteFilePath))
                    {
                        // WriteRaw copies the file text without parsing it, so the output is the
                        // stored file exactly as it is.
                        writer.WriteRaw(File.ReadAllText(this.AbsoluteFilePath));
                    }
                }
                else
                {
                    List<CodeFluentElement> imports = new List<CodeFluentElement>();

                    // ExtractImports pools imports from the loaded document, and KeepImports adds
                    // those in the file now on disk. Duplicates are dropped, so the disk copy
                    // contributes only imports that the loaded document lacks.
                    if (this.ModelDocument != null && (options & ProjectSaveOptions.ExtractImports) == ProjectSaveOptions.ExtractImports)
                    {
                        XPathDocument document = new XPathDocument(new XmlNodeReader(this.ModelDocument));
                        ReadImports(imports, document);
                    }

                    if (File.Exists(this.AbsoluteFilePath) && (options & ProjectSaveOptions.KeepImports) == ProjectSaveOptions.KeepImports)
                    {
                        XPathDocument document = new XPathDocument(this.AbsoluteFilePath);
                        ReadImports(imports, document);
                    }

                    Node.EnsureNodeLineInfo(this.Package.Project, writer);

                    writer.WriteStartElement(Constants.CodeFluentNamespacePrefix, ModelConstants.ProjectElementName, Constants.CodeFluentNamespaceUri);
                    // The root model part writes the project's own attributes, given the package's
                    // saving namespace. Other parts write namespace and, when it is set, type.
                    if (this.IsRootModel)
                    {
                        this.Package.Project.WriteAttributes(writer, options, this.Package.SavingDefaultNamespace);
                    }
                    else
                    {
                        string ns;
                        if (this.ModelDocument == null)
                        {
                            ns = this.Package.Project.DefaultNamespace;
                        }
                        else
                        {
                            // The part's own namespace attribute wins, and the project default is
                            // the fallback.
                            ns = XmlUtilities.GetAttribute(this.ModelDocument.DocumentElement, "namespace", this.Package.Project.DefaultNamespace);
                        }
                        // When the package is being saved under a new default namespace, the old
                        // default is replaced as a whole name or as a prefix ending in a dot. For
                        // example, with default Shop and saving namespace Store, Shop becomes
                        // Store and Shop.Sales becomes Store.Sales, but Shopping stays as it is.
                        if (this.Package.SavingDefaultNamespace != null)
                        {
                            if (ns == this.Package.Project.DefaultNamespace)
                            {
                                ns = this.Package.SavingDefaultNamespace;
                            }
                            else if (ns.StartsWith(this.Package.Project.DefaultNamespace + '.'))
                            {
                                ns = this.Package.SavingDefaultNamespace + ns.Substring(this.Package.Project.DefaultNamespace.Length);
                            }
                        }
                        writer.WriteAttributeString("namespace", ns);

                        ProjectPartType partType = this.PartType;
                        // The type attribute is left out when the part type's numeric value is
                        // zero.
                        if ((int)partType != 0)
                        {
                            writer.WriteAttributeString("type", partType.ToString());
                        }
                    }

                    // Imports are written before any node, as cf:Import or cf:Compiled according
                    // to IsImport, and each keeps its original attribute prefixes and namespaces.
                    foreach (CodeFluentElement import in imports)
                    {
                        if (import.IsImport)
                        {
                            writer.WriteStartElement(Constants.CodeFluentNamespacePrefix, "Import", Constants.CodeFluentNamespaceUri);
                        }
                        else
                        {
                            writer.WriteStartElement(Constants.CodeFluentNamespacePrefix, "Compiled", Constants.CodeFluentNamespaceUri);
                        }
                        foreach (CodeFluentAttribute attribute in import.Attributes)
                        {
                            writer.WriteAttributeString(attribute.Prefix, attribute.LocalName, attribute.NamespaceUri, attribute.Value);
                        }
                        writer.WriteEndElement();
                    }

                    // Groups owned nodes for writing. A node whose model parent is the project
                    // becomes a key with a null list, and a node under any other parent is listed
                    // under that parent as the key. Patterns that are not imports are skipped, and
                    // nodes with no model parent are left out.
                    Dictionary<Node, List<Node>> lists = new Dictionary<Node, List<Node>>();
                    foreach (Node node in new List<Node>(this._nodes))
                    {
                        Design.Pattern pattern = node as Design.Pattern;
                        if (pattern != null && !pattern.IsImport)
                        {
                            continue;
                        }
                        if (node.ModelParent is Project)
                        {
                            if (!lists.ContainsKey(node))
                            {
                                lists.Add(node, null);
                            }
                        }
                        else if (node.ModelParent != null)
                        {
                            List<Node> list;
                            if (!lists.TryGetValue(node.ModelParent, out list))
                            {
                                list = new List<Node>();
                                lists.Add(node.ModelParent, list);
                            }
                            list.Add(node);
                        }
                    }
                    // A key owned by this part is written whole with WriteInternal. A key owned
                    // elsewhere is the parent of some of this part's nodes, so
                    // WriteAsParentInternal writes it around just those children, or with null
                    // when its list is null.
                    foreach (Node node in lists.Keys)
                    {
                        if (node.Part == this)
                        {
                            Node.WriteInternal(node, writer, options);
                        }
                        else
                        {
                            List<Node> nodes;
                            if (lists.TryGetValue(node, out nodes))
                            {
                                Node.WriteAsParentInternal(node, writer, options, nodes != null ? nodes.ToArray() : null);
                            }
                        }
                    }

                    // A non-blank comment that is the last child of the project element is copied
                    // in before the root closes. This reads the project root element, not this
                    // part's own document, for every part.
                    XmlComment comment = this.Package.Project.Element.LastChild as XmlComment;
                    if (comment != null && comment.InnerText.Trim().Length > 0)
                    {
                        writer.WriteComment(comment.InnerText); // We save file comments
                    }
                    writer.WriteEndElement();

                    // Unless KeepDirty is set, each owned node's IsDirty is cleared and then
                    // ClearDirty resets the part flag. Template parts skip this, so their dirty
                    // state survives the save.
                    if ((options & ProjectSaveOptions.KeepDirty) != ProjectSaveOptions.KeepDirty)
                    {
                        for (int i = 0; i < _nodes.Count; i++)
                        {
                            _nodes[i].IsDirty = false;
                        }
                        this.ClearDirty();
                    }
                }
            }
            finally
            {
                this.IsSaving = false;
            }
        }

        /// <summary>Saves this project file to a specified file in a specified encoding and options.</summary>
        /// <param name="filePath">The file destination path. If the file already exists, it is overwritten; otherwise, a new file is created.</param>
        /// <param name="encoding">The encoding to use. If this value is a null reference (<c>Nothing</c> in Visual Basic) the current encoding is used.</param>
        /// <param name="options">Project save options.</param>
        public void Save(string filePath, Encoding encoding, ProjectSaveOptions options)
        {
            // Passes no namespace change to the full overload.
            this.Save(filePath, encoding, options, null);
        }

        /// <summary>Saves this project file to a specified file in a specified encoding and options.</summary>
        /// <param name="filePath">The file destination path. If this value is a null reference (<c>Nothing</c> in Visual Basic) the current path is used. If the file already exists, it is overwritten; otherwise, a new file is created.</param>
        /// <param name="encoding">The encoding to use. If this value is a null reference (<c>Nothing</c> in Visual Basic) the current encoding is used.</param>
        /// <param name="options">Project save options.</param>
        /// <param name="newDefaultNamespace">New default namespace or a null reference if not needed.</param>
        public void Save(string filePath, Encoding encoding, ProjectSaveOptions options, string newDefaultNamespace)
        {
            // A new default namespace must be a valid namespace identifier. This is checked before
            // anything touches disk.
            if (newDefaultNamespace != null && !ConvertUtilities.IsValidNamespaceIdentifier(newDefaultNamespace))
            {
                throw new ArgumentException(null, "newDefaultNamespace");
            }

            options = ProjectPackage.SetSaveBehavior(options, this.SaveOptions);

            // A null path or encoding falls back to the part's own file and the project's
            // OutputEncoding.
            if (filePath == null)
            {
                filePath = this.AbsoluteFilePath;
            }

            if (encoding == null)
            {
                encoding = this.Package.Project.OutputEncoding;
            }

            if (this.IsTemplate)
            {
                // A template part is only copied. If the target differs from its own path,
                // compared case-insensitively with the current culture, and its file exists,
                // PathOverwrite fills the target from it. Saving a template to its own path, or
                // with its file missing, writes nothing.
                if (string.Compare(filePath, this.AbsoluteFilePath, true /* IgnoreCase */, CultureInfo.CurrentCulture) != 0
                    && File.Exists(this.AbsoluteFilePath))
                {
                    IOUtilities.PathOverwrite(this.AbsoluteFilePath, filePath);
                    return;
                }
            }
            else if (this.ModelDocument != null || (options & ProjectSaveOptions.IfAlreadyLoaded) == ProjectSaveOptions.IfAlreadyLoaded)
            {
                // Non-template saves first write a temporary file: the target path with
                // CompiledExtension in place of its extension, for example Orders.xml written
                // first as Orders.type. The directory is created and any leftover file is deleted
                // beforehand.
                string compiledFile = Path.ChangeExtension(filePath, CompiledExtension);
                IOUtilities.PathCreateDirectory(compiledFile);
                IOUtilities.PathDelete(compiledFile);
                try
                {
                    using (LineInfoStreamWriter writer = new LineInfoStreamWriter(compiledFile, encoding))
                    {
                        // We create a writer to the file
                        using (XmlTextWriter xwriter = new LineInfoXmlTextWriter(writer, this.Package.WriterSettings))
                        {
                            xwriter.Formatting = Formatting.Indented;
                            this.Save(xwriter, options);
                        }
                    }
                    // The temporary file is put over the target only after both writers are
                    // closed, so an exception while writing skips this step and leaves the
                    // previous target as it was.
                    IOUtilities.PathOverwrite(compiledFile, filePath, true);
                    // Surface parts also save the layout of their first Surface node for the
                    // target path through ShapeElement.SaveNShapeSurface.
                    if (this.PartType == ProjectPartType.Surface)
                    {
                        Surface surface = this.GetSurface();
                        if (surface != null)
                        {
                            ShapeElement.SaveNShapeSurface(surface, filePath, this.Package.WrapSharingViolations);
                        }
                    }
                    // When the save ran only because IfAlreadyLoaded was set and no document was
                    // loaded, the part is marked as unloaded again.
                    if (this.ModelDocument == null && (options & ProjectSaveOptions.IfAlreadyLoaded) == ProjectSaveOptions.IfAlreadyLoaded)
                    {
                        this.IsDocumentLoaded = false;
                    }
                }
                finally
                {
                    // The temporary path is deleted in every case, whether the write succeeded or
                    // threw.
                    IOUtilities.PathDelete(compiledFile);
                }
            }
        }

        internal Surface GetSurface()
        {
            // Returns the first Surface among the owned nodes in set order, or null when the part
            // has none. Save uses it for parts of type Surface.
            foreach (Node node in this._nodes)
            {
                Surface surface = node as Surface;
                if (surface != null)
                {
                    return surface;
                }
            }
            return null;
        }

        #endregion
    }
}
