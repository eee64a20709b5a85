/*
 * Represents one reference of a model project, to another model project or to an assembly, and
 * keeps its settings as attributes of its XML element. The name, which is also the key in the
 * owning collection, is read from the name attribute or derived from the path, then cached. The
 * path is stored relative to the package when it can be, and is resolved against the package
 * directory when read. ReferencedProject and ReferencedAssembly load their targets lazily from
 * that resolved path and cache them until the path changes. The static loaders resolve an assembly
 * by name or path, and fall back to the package directory.
 */
using System;
using GalreTo.Model;
using System.Xml;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Naming;
using System.Globalization;

namespace GalreTo.Model
{
    /// <summary>
    /// Defines a reference node.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    public sealed class Reference : 
        KeyNode<string>, 
        IDisplayNamedObject,
        IEditableNamedObject,
        INamedObject
    {
        /// <summary>
        /// Element name used both by ElementName and by CreateReference when it builds a new
        /// element.
        /// </summary>
        internal const string ReferenceElementName = "reference";
        /// <summary>
        /// Lazily loaded target of a project reference; cleared whenever the stored path changes.
        /// </summary>
        private Project _referencedProject;
        /// <summary>
        /// Lazily loaded target of an assembly reference; cleared whenever the stored path changes.
        /// </summary>
        private Assembly _referencedAssembly;
        /// <summary>
        /// Cached name; null means not yet computed, and the Name setter resets it so that it is
        /// read again.
        /// </summary>
        private string _name;
        /// <summary>
        /// Counter for child indexes; starts at zero and only grows.
        /// </summary>
        private int _nextIndex;
        
        internal Reference(Node parent, int index, XmlElement element)
            :
            base(parent, index, element)
        {
        }

        /// <summary>
        /// Required by serialization and default constructor. Represents lay constructor.
        /// </summary>
        public Reference()
        {

        }

        /// <summary>
        /// Hands out indexes in call order: the first child gets 0, the next 1, and so on; indexes
        /// are never reused.
        /// </summary>
        internal override 
            int GetNextIndex
            (Node 
                child)
        {
            return 
                this._nextIndex++;
        }


        /// <summary>
        /// Gets the collection of <see cref="Reference"/>'s key, reference name.
        /// </summary>
        public override 
            string 
            Key
        {
            // The key is the name, so a reference with no name attribute and no usable path can't
            // be keyed and makes Name report an error.
            get
            {
                return 
                    Name;
            }
        }

        /// <summary>
        /// Gets a value defining if this node instance <see cref="Node"/> can have a <see cref="DiagnosisMessage"/>.
        /// </summary>
        protected internal override bool CanHaveMessages
        {
            // References never carry diagnosis messages.
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the name of the reference(<see cref="ReferenceElementName" />) XML preamble node.
        /// </summary>
        /// <value></value>
        public override 
            string 
            ElementName
        {
            get
            {
                return 
                    ReferenceElementName;
            }
        }

        /// <summary>
        /// <para>Defines this reference display name. Used mostly for debugging purposes.</para>
        /// </summary>
        [Category
            ("Document Object Model")]
        [DisplayName
            ("Display Name")]
        [Description
            ("Defines this reference display name. Used mostly for debugging purposes.")]
        [ModelLevel
            (ModelLevel.Business)]
        public string DisplayName
        {
            get
            {
                return 
                    Name;
            }
        }

        /// <summary>
        /// Gets a string which uniquely identifies this <see cref="Node"/>.
        /// </summary>
        public override string ModelId
        {
            // The id is the name, so it changes when Name is set.
            get
            {
                return DisplayName;
            }
        }

        /// <summary>
        /// Gets the node type of this current <see cref="Node"/>.
        /// </summary>
        public override 
            NodeType 
            NodeType
        {
            get
            {
                return 
                    NodeType.Reference;
            }
        }

        /// <summary>
        /// Computing the name has a side effect: RecomputeUniqueIds runs once each time the cache
        /// is filled.
        /// </summary>
        private string ComputedName
        {
            get
            {
                // The name is computed once and cached until the setter clears it; a name derived
                // from a non-empty path is used only when there is no name attribute.
                if (_name == null)
                {
                    _name = XmlUtilities.GetAttribute(Element, "name", (string)null);

                    string path = ReferencedPath;

                    if (String.IsNullOrEmpty(_name) && !String.IsNullOrEmpty(path))
                    {
                        // A bare assembly name such as "System.Xml" takes this branch, because
                        // ReferencedPath returns it unchanged (".Xml" is not a file extension that
                        // gets resolved).
                        if (IsAssemblyName(ReferencedPath))
                        {
                            // The name is asked of AssemblyUtilities, given the path as a file
                            // URI.
                            _name = AssemblyUtilities.GetAssemblyName("file:///" + path);
                        }
                        else if (!IOUtilities.PathHasInvalidChars(path))
                        {
                            // A file path gives its file name with its extension, so "Lib\A.dll"
                            // gives "A.dll"; a path with invalid characters leaves the name null.
                            _name = Path.GetFileName(path);
                        }
                    }

                    RecomputeUniqueIds();
                }

                return _name;
            }
        }

        /// <summary>
        /// <para>Defines the reference name.</para>
        /// </summary>
        [DisplayName
            ("Name")]
        [ModelValue
            (AlwaysWrite = true)]
        [Description
            ("Defines the reference name.")]
        [ModelLevel
            (ModelLevel.Absolute)]
        [Category
            ("Model")]
        public string Name
        {
            get
            {
                // Reading ComputedName fills the cache, so _name is current when it is returned
                // below.
                if (ComputedName == null)
                {
                    // Reported when neither a name attribute nor a usable path exists; the message
                    // carries the element's XML.
                    Project.Throw(Project, new CodeFluentException(this, MessageFormatter.Format(Strings.ReferenceNameMissingException, Node.GetElementXml(Element))));
                }

                return 
                    _name;
            }
            set
            {
                // Comparing with ComputedName also fills the cache, so oldName below holds the
                // name in effect before this change.
                if (value == ComputedName) return;

                if (String.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("value", Strings.ReferenceNameException);
                }

                // Kept so that the owning keyed collection can find the entry under its previous
                // key.
                string oldName = this._name;
                XmlUtilities.SetAttribute(Element, "name", value);
                // The cache is cleared so the name is recomputed, from the name attribute just
                // written.
                this._name = null;
                this.RecomputeUniqueIds();

                // Raised only after the new name is in place, so the collection can re-key the
                // entry from the old name to the new one.
                OnKeyChanged(oldName);

                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// <para>Defines the binding modes for this reference.</para>
        /// </summary>
        [Category
            ("Connection Architecture")]
        [DisplayName
            ("Binding Modes")]
        [Description
            ("Defines the binding modes for this reference.")]
        [ModelValue
            (ReferenceBindingModes.ServiceOrientedArchitecture)]
        [ModelLevel
            (ModelLevel.Absolute)]
        public ReferenceBindingModes BindingModes
        {
            get
            {
                // A missing attribute reads as ServiceOrientedArchitecture, the same value the
                // ModelValue attribute declares.
                return XmlUtilities.GetAttribute<ReferenceBindingModes>(Element, "bindingModes", ReferenceBindingModes.ServiceOrientedArchitecture);
            }
            set
            {
                // Stored as the enum's text, which GetAttribute parses back.
                XmlUtilities.SetAttribute(Element, "bindingModes", value.ToString());
            }
        }

        /// <summary>
        /// Defines the project load options when loading the referenced project.
        /// </summary>
        [Description
            ("Defines options when loading the referenced project.")]
        [Category
            ("Model")]
        [ModelLevel
            (ModelLevel.Absolute)]
        [DisplayName
            ("Referenced Project Load Options")]
        [ModelValue
            (ProjectLoadOptions.ShowFullNamesWithTypes)]
        public ProjectLoadOptions ReferencedProjectLoadOptions
        {
            get
            {
                // A missing attribute reads as ShowFullNamesWithTypes; the value is passed to
                // Project.Load in ReferencedProject.
                return XmlUtilities.GetAttribute<ProjectLoadOptions>(Element, "loadOptions", ProjectLoadOptions.ShowFullNamesWithTypes);
            }
            set
            {
                XmlUtilities.SetAttribute(Element, "loadOptions", value.ToString());
            }
        }

        /// <summary>
        /// <para>Gets or sets the referenced project or assembly path, resolved against the package directory.</para>
        /// </summary>
        [Browsable(false)]
        public string ReferencedPath
        {
            get
            {
                string path = EditorReferencedPath;
                // Only relative paths to ".cfp" or ".dll" files are resolved; null, rooted paths,
                // assembly names and paths of a node with no project are returned as stored.
                if (path == null || Project == null || !IsFileReference(path) || System.IO.Path.IsPathRooted(path))
                {
                    return path;
                }

                // For example "Lib\A.dll" with a package directory of "C:\M" gives
                // "C:\M\Lib\A.dll".
                return System.IO.Path.Combine(Project.Package.DirectoryPath, path);
            }
            set
            {
                // The setter stores through EditorReferencedPath, which may turn a rooted path
                // into a package-relative one.
                EditorReferencedPath = value;
            }
        }

        /// <summary>
        /// <para>Determines if a path is a valid path for the reference.</para>
        /// </summary>
        /// <summary>
        /// The extension of model project files.
        /// </summary>
        internal const string ProjectExtension = ".cfp";

        /// <summary>
        /// Gets a value indicating whether the reference points at a model project file.
        /// </summary>
        internal bool CanBeProject
        {
            // True for ".dll" paths as well as ".cfp" paths, since it relies only on
            // IsFileReference.
            get { return IsFileReference(ReferencedPath); }
        }

        /// <summary>
        /// The extension test ignores case, so "A.CFP" and "B.Dll" are file references, while
        /// "System.Xml" or a path with no extension is not.
        /// </summary>
        public static bool IsFileReference(string path)
        {
            if (path == null)
            {
                return false;
            }

            string extension = System.IO.Path.GetExtension(path);
            // GetExtension gives null only for a null path; a path with no extension gives an
            // empty string and falls through to false.
            if (extension == null)
            {
                return false;
            }

            if (String.Compare(extension, ProjectExtension, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }

            if (String.Compare(extension, ".dll", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// <para>Defines the referenced project or assembly path.</para>
        /// </summary>
        [Description
            ("Defines the referenced project or assembly path.")]
        [DisplayName
            ("Referenced Path")]
        [Category
            ("Model")]
        [ModelLevel
            (ModelLevel.Absolute)]
        [ModelValue
            (NodeName = "path")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string EditorReferencedPath
        {
            get
            {
                return XmlUtilities.GetAttribute(Element, "path", (string)null);
            }
            set
            {
                // A rooted file path is stored relative to the package where possible, so the
                // model stays valid when the package folder moves.
                if (value != null && IsFileReference(value) && System.IO.Path.IsPathRooted(value) && Project != null && Project.Package != null)
                {
                    value = Project.Package.GetPortableRelativeDirectoryPath(value); 
                }

                // The attribute is written, and the caches cleared, only when the stored value
                // really changes.
                if (EditorReferencedPath != value)
                {
                    XmlUtilities.SetAttribute(Element, "path", value);
                    
                    if (value != null && Project != null)
                    {
                        // The path is made absolute so it can be matched against the parts of the
                        // current package.
                        value = System.IO.Path.GetFullPath(value);

                        // A reference to a file that belongs to this same package would make the
                        // project reference itself, so it is reported as circular.
                        if (Project.Part.Package.IsPart(value))
                        {
                            Project.Throw(this.Project, new CodeFluentException(this, MessageFormatter.Format(Strings.CircularReferenceException, value)));
                        }
                    }

                    // Clearing both caches makes ReferencedProject and ReferencedAssembly load
                    // from the new path on their next read.
                    _referencedProject = null;
                    _referencedAssembly = null;
                }
            }
        }

        /// <summary>
        /// True when the resolved path carries a project or model part extension; a null or empty
        /// path, or one with invalid path characters, gives false.
        /// </summary>
        internal bool IsProjectReference
        {
            get
            {
                string path = ReferencedPath;
                if (String.IsNullOrEmpty(path))
                {
                    return false;
                }

                if (IOUtilities.PathHasInvalidChars(path))
                {
                    return false;
                }

                string extension = System.IO.Path.GetExtension(path);
                if (GalreTo.Model.Common.Packaging.Part.IsPartProjectExtension(extension))
                {
                    return true;
                }

                if (GalreTo.Model.Common.Packaging.Part.IsPartModelExtension(extension))
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Tells a bare assembly name from a file path: anything ending in ".dll" or holding a
        /// directory separator is a path. For example "System.Xml" gives true, while "A.dll" and
        /// "Lib/A" give false.
        /// </summary>
        private static bool IsAssemblyName(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return false;
            }

            // The extension check is skipped for strings with invalid path characters; only the
            // separator checks apply to them.
            if (!IOUtilities.PathHasInvalidChars(path))
            {
                string extension = System.IO.Path.GetExtension(path);
                if (String.Compare(extension, ".dll", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return false;
                }
            }

            if (path.IndexOf(System.IO.Path.DirectorySeparatorChar) >= 0)
            {
                return false;
            }

            if (path.IndexOf(System.IO.Path.AltDirectorySeparatorChar) >= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether this reference points to the specified path.
        /// </summary>
        /// <param name="referencePath">The path to compare.</param>
        public bool IsEquivalent(string referencePath)
        {
            // Matching uses the resolved path and ignores case, so "C:\M\a.dll" matches
            // "c:\m\A.DLL"; an empty path on either side never matches.
            if (String.IsNullOrEmpty(referencePath))
            {
                return false;
            }

            string path = ReferencedPath;
            if (String.IsNullOrEmpty(path))
            {
                return false;
            }

            return String.Compare(path, referencePath, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Determines whether the specified node is equivalent to this reference.
        /// </summary>
        /// <param name="node">The node to compare.</param>
        public override bool IsEquivalent(Node node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            // The base comparison is tried first; path matching is only the fallback.
            if (base.IsEquivalent(node))
            {
                return true;
            }

            string path = ReferencedPath;
            if (String.IsNullOrEmpty(path))
            {
                return false;
            }

            Reference reference = node as Reference;
            if (reference == null)
            {
                return false;
            }

            string otherPath = reference.ReferencedPath;
            if (String.IsNullOrEmpty(otherPath))
            {
                return false;
            }

            return String.Compare(path, otherPath, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Loads an assembly by path or name; returns null when it can't be loaded, unless
        /// <paramref name="throwOnError"/> is true.
        /// </summary>
        internal static Assembly TryLoad(Project project, string path, bool throwOnError)
        {
            // Always loads for execution, never reflection-only; any failure becomes null unless
            // throwOnError asks for the exception.
            try
            {
                return LoadAssembly(project, path, false);
            }
            catch
            {
                if (throwOnError)
                    throw;
                return null;
            }
        }

        /// <summary>
        /// Resolves a reference path: an absolute path as is, a relative one against the project
        /// package's directory; with <paramref name="mustExist"/>, a path with no file gives null.
        /// </summary>
        internal static void ResolveReferenceAssemblyPath(Project project, string path, bool mustExist, out string resolvedPath)
        {
            resolvedPath = null;
            // A null or empty path leaves resolvedPath null.
            if (string.IsNullOrEmpty(path))
                return;

            string fullPath = path;
            if (!System.IO.Path.IsPathRooted(path) && project != null && project.Part != null && project.Part.Package != null)
                fullPath = System.IO.Path.Combine(project.Part.Package.DirectoryPath, path);

            // Without mustExist, the combined path is returned even when no file is there.
            if (!mustExist || System.IO.File.Exists(fullPath))
                resolvedPath = fullPath;
        }

        internal static Assembly LoadAssembly(Project project, string path, bool reflectionOnly)
        {
            string location;
            return LoadAssembly(project, path, reflectionOnly, out location);
        }

        internal static Assembly LoadAssembly(Project project, string path, bool reflectionOnly, out string location)
        {
            // A project loaded with DontResolveAssemblies never loads assemblies; both the result
            // and the location are null.
            if (project != null && (project.LoadOptions & ProjectLoadOptions.DontResolveAssemblies) == ProjectLoadOptions.DontResolveAssemblies)
            {
                location = null;
                return null;
            }

            string assemblyPath;
            Assembly assembly;
            if (IsAssemblyName(path))
            {
                assemblyPath = path;
                try
                {
                    // An assembly name is first given to AssemblyUtilities to find a file; if that
                    // finds nothing, the name itself is tried.
                    string resolvedPath = AssemblyUtilities.GetAssemblyPath(assemblyPath, true, false);
                    if (resolvedPath != null)
                    {
                        assemblyPath = resolvedPath;
                    }

                    // Reading the identity of a name that is not a file throws
                    // FileNotFoundException, which sends control to the package-directory
                    // fallback.
                    assembly = LoadAssemblyFile(assemblyPath, reflectionOnly);
                    location = null;
                }
                catch (FileNotFoundException)
                {
                    if (project != null)
                    {
                        // For example "Foo" in package directory "C:\M" becomes "C:\M\Foo.dll"
                        // after EnsureAssemblyExtension; with no project the bare name is used.
                        assemblyPath = System.IO.Path.Combine(project.Part.Package.DirectoryPath, path);
                    }

                    assembly = LoadAssemblyFile(EnsureAssemblyExtension(assemblyPath), reflectionOnly);
                    // Only the fallback and the path branch report a location; a load by name
                    // reports null.
                    location = assembly.Location;
                }
            }
            else
            {
                if (!System.IO.Path.IsPathRooted(path))
                {
                    // A relative path is first resolved by AssemblyUtilities, then against the
                    // package directory.
                    assemblyPath = AssemblyUtilities.GetAssemblyPath(path);
                    if (assemblyPath == null && project != null)
                    {
                        assemblyPath = System.IO.Path.Combine(project.Part.Package.DirectoryPath, path);
                    }
                }
                else
                {
                    assemblyPath = path;
                }

                assembly = LoadAssemblyFile(EnsureAssemblyExtension(assemblyPath), reflectionOnly);
                location = assembly.Location;
            }

            return assembly;
        }

        private static string EnsureAssemblyExtension(string path)
        {
            // The comparison ignores case, so "A.DLL" is kept and "A" becomes "A.dll".
            if (String.Compare(System.IO.Path.GetExtension(path), ".dll", true, CultureInfo.CurrentCulture) != 0)
            {
                path += ".dll";
            }

            return path;
        }

        /// <summary>
        /// The file is read only for its identity: reflection-only loads go by the full display
        /// name, other loads by the AssemblyName read from the file.
        /// </summary>
        private static Assembly LoadAssemblyFile(string path, bool reflectionOnly)
        {
            if (reflectionOnly)
            {
                return Assembly.ReflectionOnlyLoad(AssemblyName.GetAssemblyName(path).FullName);
            }

            return Assembly.Load(AssemblyName.GetAssemblyName(path));
        }

        /// <summary>
        /// <para>Determines if the assembly can be resolved under this process or AppDomain conditions.</para>
        /// </summary>
        [Category
            ("Design")]
        [Description
            ("Determines if the assembly can be resolved under this process or AppDomain conditions.")]
        [ModelLevel
            (ModelLevel.Business)]
        [DisplayName
            ("Resolve Assembly")]
        public bool ResolveAssembly
        {
            get
            {
                if (Project == null)
                {
                    return false;
                }

                // True unless the project was loaded with DontResolveAssemblies; a reference with
                // no project gives false.
                return (Project.LoadOptions & ProjectLoadOptions.DontResolveAssemblies) != ProjectLoadOptions.DontResolveAssemblies;
            }
        }

        /// <summary>
        /// <para>Gets the referenced assembly.</para>
        /// </summary>
        [Browsable(false)]
        public Assembly ReferencedAssembly
        {
            get
            {
                // Loading is attempted only for non-project references with a path, and only while
                // nothing is cached.
                if (_referencedAssembly == null && !IsProjectReference && ReferencedPath != null)
                {
                    try
                    {
                        _referencedAssembly = LoadAssembly(Project, ReferencedPath, false);
                    }
                    catch (Exception ex)
                    {
                        // The failure goes through Project.Throw; if that returns, the cache stays
                        // null and the next read tries again.
                        Project.Throw(Project, new CodeFluentException(this, MessageFormatter.Format(Strings.CannotLoadAssemblyException, ReferencedPath), ex));
                    }
                }

                return _referencedAssembly;
            }
        }

        /// <summary>
        /// <para>Defines the referenced project instance.</para>
        /// </summary>
        [DisplayName
            ("Referenced Project")]
        [Category
            ("Model")]
        [ModelLevel
            (ModelLevel.Absolute)]
        [Description
            ("Defines the referenced project instance.")]
        public Project ReferencedProject
        {
            get
            {
                if (_referencedProject == null && ReferencedPath != null && IsProjectReference)
                {
                    // The stored path is used as a format string: "{0}" is replaced by the
                    // project's default namespace and "{1}" by the part's directory.
                    string path = string.Format(CultureInfo.CurrentCulture, ReferencedPath, new object[] {
                                Project.DefaultNamespace,
                                Part.DirectoryPath });

                    if (Project.Part.Package.IsPart(path))
                    {
                        Project.Throw(Project, new CodeFluentException(this, MessageFormatter.Format(Strings.CircularReferenceException, path)));
                        return null;
                    }

                    // The new project is cached before it loads, so a failed load leaves that
                    // instance in the cache and the load is not retried.
                    _referencedProject = new Project();
                    try
                    {
                        _referencedProject.Load(path, ReferencedProjectLoadOptions);
                    }
                    catch (Exception ex)
                    {
                        Project.Throw(Project, new CodeFluentException(this, MessageFormatter.Format(Strings.CannotLoadProjectException, path), ex));
                    }
                }

                return 
                    _referencedProject;
            }
            set
            {
                if (value == _referencedProject) return;

                _referencedProject = value;
                if (_referencedProject != null && _referencedProject.Part != null && _referencedProject.Part.Package != null)
                {
                    // Writing the referenced package's file path keeps the XML in step with the
                    // assigned project, so it can be found again on reload.
                    EditorReferencedPath = _referencedProject.Part.Package.FilePath;
                }
                else
                {
                    EditorReferencedPath = null;
                }
            }
        }

        /// <summary>
        /// Builds a reference whose project is set directly, without going through the
        /// ReferencedProject setter, so no path attribute is written here.
        /// </summary>
        internal static Reference CreateReference(Project project, int index, Project referencedProject, ReferenceBindingModes bindingModes)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            if (referencedProject == null)
            {
                throw new ArgumentNullException("referencedProject");
            }

            // The element is created in the project's XML document, in the model's namespace and
            // with its prefix.
            XmlElement element = project.Element.OwnerDocument.CreateElement(Constants.CodeFluentNamespacePrefix, ReferenceElementName, Constants.CodeFluentNamespaceUri);
            Reference reference = new Reference(project, index, element);
            reference._referencedProject = referencedProject;
            // Binding modes are the only attribute written at creation.
            XmlUtilities.SetAttribute(element, "bindingModes", bindingModes.ToString());
            return reference;
        }
    }
}
