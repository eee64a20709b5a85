/*
 * Wraps one item of a Visual Studio project hierarchy and exposes its shell properties, DTE
 * project settings and physical folder tree. The item is either a project root, built from an
 * EnvDTE project, an IVsHierarchy or a project reference string, or a child item found by walking
 * the hierarchy. Only root nodes hold the IVsHierarchy; child nodes are created by ChildNodes with
 * a parent link and reach the hierarchy, DTE project and build property storage by forwarding up
 * that chain. Most properties are read on first access and cached in fields, so later changes in
 * the shell are not seen. Every constructor ends with Dump, whose tracing reads several properties
 * and so fills those caches at once.
 */
using System;
using System.Collections.Generic;

using EnvDTE;
using EnvDTE80;

using VSLangProj;

using System.IO;
using GalreTo.Modeler.Diagnostics;


using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

using GalreTo.Model.Code;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using TextSpan = Microsoft.VisualStudio.TextManager.Interop.TextSpan;
using System.Drawing;
using Microsoft;

namespace GalreTo.Modeler.Package.Utilities
{
    /// <summary>
    /// Nodes sort by Name, which ChildNodes relies on. Dispose only frees the cached icon; the
    /// hierarchy and DTE objects are not released here.
    /// </summary>
    internal class VsHierarchyNode : IComparable, IComparable<VsHierarchyNode>, IDisposable
    {
        /// <summary>
        /// Item id inside the hierarchy; VSITEMID_ROOT marks a project root, and IsRoot tests
        /// exactly that value.
        /// </summary>
        private uint _id;
        /// <summary>
        /// Built once by ChildNodes and then reused, so items added to the project afterwards do
        /// not appear in this list.
        /// </summary>
        private List<VsHierarchyNode> _childNodes;
        /// <summary>
        /// Set only on root nodes; child nodes leave it null and use _parent instead, and
        /// Hierarchy, Project, PropertyStorage and Parent all branch on whether it is null.
        /// </summary>
        private IVsHierarchy _hierarchy;
        private VsHierarchyNode _parent;
        private IVsBuildPropertyStorage _propertyStorage;
        private Guid[] _aggregateProjectTypeGuids;
        private string _name;
        private string _caption;
        private Guid _typeGuid;
        private Guid _projectGuid;
        private Icon _icon;
        private string _url;
        private string _projectDir;
        private Project _project;
        /// <summary>
        /// -1 means the target framework has not been loaded yet; LoadTargetFramework sets it to
        /// zero or more.
        /// </summary>
        private int _targetFrameworkMajor = -1;
        private int _targetFrameworkMinor;
        /// <summary>
        /// None means not computed yet; Language replaces it on first read.
        /// </summary>
        private LanguageCode _language = LanguageCode.None;

        /// <summary>
        /// Null means not computed yet, so a computed result of SilverlightVersion.None can still
        /// be cached.
        /// </summary>
        private SilverlightVersion? _silverlightProjectType;

        /// <summary>
        /// Project type GUIDs for callers to compare with TypeGuid or HasFlavor; within this class
        /// only Language compares against VBProjectGuid.
        /// </summary>
        public static readonly Guid VBProjectGuid = new Guid("{F184B08F-C81C-45F6-A57F-5ABD9991F28F}"), CSProjectGuid = new Guid("{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}"), CProjectGuid = new Guid("{8BC9CEB8-8B4A-11D0-8D11-00A0C91BC942}"), WwaProjectGuid = new Guid("{262852C6-CD72-467D-83FE-5EEB1973A190}"), FSProjectGuid = new Guid("{F2A71F9B-5D33-465A-A702-920D77279786}"), DbProjectGuid = new Guid("{00D1A9C2-B5F0-4AF3-8072-F6C62B433612}"), LSProjectGuid = new Guid("{ECD6D718-D1CF-4119-97F3-97C25A0DFBF9}");
        public static readonly Guid WPFFlavorGuid = new Guid("{60dc8134-eba5-43b8-bcc9-bb4bc16c2548}");
        public static readonly Guid MiscellaneousFilesProjectGuid = new Guid("{A2FE74E1-B743-11D0-AE1A-00A0C90FFFC3}");

        /// <summary>
        /// Root node for a DTE project. It throws ArgumentException when the project's DTE cannot
        /// act as an OLE service provider or when no hierarchy is found by either lookup.
        /// </summary>
        public VsHierarchyNode(EnvDTE.Project project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            // The DTE object is used as an OLE service provider and wrapped in the managed
            // Shell.ServiceProvider, so the shell services below can be requested through it.
            Microsoft.VisualStudio.OLE.Interop.IServiceProvider p = project.DTE as Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
            if (p == null)
                throw new ArgumentException(null, "project");

            IServiceProvider serviceProvider = new Microsoft.VisualStudio.Shell.ServiceProvider(p);
            // First lookup: VsShellUtilities.GetHierarchy, with project.Kind converted to a Guid
            // through ChangeType.
            _hierarchy = VsShellUtilities.GetHierarchy(serviceProvider, project.Kind.ChangeType<Guid>());

            // Second lookup, used when the first finds nothing: the solution service resolves the
            // project by its unique name.
            if (_hierarchy == null)
            {
                IVsSolution solution = (IVsSolution)serviceProvider.GetService(typeof(SVsSolution));
                if (solution != null)
                    solution.GetProjectOfUniqueName(project.UniqueName, out _hierarchy);
            }

            if (_hierarchy == null)
                throw new ArgumentException(null, "project");

            // The node is the project root itself, so properties read with this Id describe the
            // whole project.
            _id = VSConstants.VSITEMID_ROOT;
            Dump("root-proj");
        }

        /// <summary>
        /// Root node for an existing hierarchy; only a null argument is rejected, and the hierarchy
        /// is taken as is.
        /// </summary>
        public VsHierarchyNode(IVsHierarchy hierarchy)
        {
            if (hierarchy == null)
                throw new ArgumentNullException("hierarchy");
            _hierarchy = hierarchy;
            _id = VSConstants.VSITEMID_ROOT;
            Dump("root-hier");
        }

        /// <summary>
        /// Root node from a project reference string, resolved through the global IVsSolution
        /// service. It throws ArgumentException when no hierarchy comes back.
        /// </summary>
        public VsHierarchyNode(string projectReference)
        {
            IVsSolution solution = (IVsSolution)Microsoft.VisualStudio.Shell.Package.GetGlobalService(typeof(IVsSolution));
            IVsHierarchy hier;
            // The resolved reference string is discarded, and an empty update-reason array is
            // passed.
            solution.GetProjectOfProjref(projectReference, out hier, out string _, new VSUPDATEPROJREFREASON[] { });
            if (hier == null)
                throw new ArgumentException(null, "projectReference");
            _hierarchy = hier;
            _id = VSConstants.VSITEMID_ROOT;
            Dump("root-ref");
        }

        /// <summary>
        /// Only ChildNodes creates child nodes. _parent and _id must be assigned before Dump runs,
        /// because Dump reads Name and Url, which reach the hierarchy through Parent.
        /// </summary>
        private VsHierarchyNode(VsHierarchyNode parent, uint id)
        {
            _parent = parent;
            _id = id;
            Dump("child");
        }

        /// <summary>
        /// Traces the node at the IDE level. Reading Name, Caption, TypeGuid, ProjectGuid and Url
        /// here also fills their cached fields as a side effect.
        /// </summary>
        internal void Dump(string text)
        {
            Tracer.TraceRanges.Trace(TraceLevel.IDE, " '" + text + "' Name=" + Name + " Id=" + Id);
            Tracer.TraceRanges.Trace(TraceLevel.IDE, "  Caption=" + Caption);
            Tracer.TraceRanges.Trace(TraceLevel.IDE, "  TypeGuid=" + TypeGuid);
            Tracer.TraceRanges.Trace(TraceLevel.IDE, "  IsFolder=" + IsFolder);
            Tracer.TraceRanges.Trace(TraceLevel.IDE, "  ProjectGuid=" + ProjectGuid);
            Tracer.TraceRanges.Trace(TraceLevel.IDE, "  Url=" + Url);
        }

        /// <summary>
        /// Resolves the file path to an item id of this node's hierarchy and sends it the standard
        /// Include In Project command. A hierarchy that is not an IVsUIHierarchy, or a path that
        /// does not parse, makes it return at once.
        /// </summary>
        internal ProjectItem IncludeFileInProject(ProjectItems items, string file)
        {
            IVsUIHierarchy hier = Hierarchy as IVsUIHierarchy;

            if (hier == null)
                return null;

            // ExecCommand takes the command group by reference, so the VSStd2K group must be held
            // in a local variable.
            Guid guid = VSConstants.VSStd2K;
            uint itemid;

            // ParseCanonicalName returns an HRESULT, and any negative value is a failure; it is
            // traced and nothing is executed.
            if (hier.ParseCanonicalName(file, out itemid) < 0)
            {
                Tracer.TraceRanges.Trace(TraceLevel.IDE, "ERROR: ParseCanonicalName('" + file + "') failed");

                return null;
            }

            hier.ExecCommand(itemid, ref guid, (uint)VSConstants.VSStd2KCmdID.INCLUDEINPROJECT, 0, IntPtr.Zero, IntPtr.Zero);

            return null;
        }

        public System.Windows.Forms.TreeNode AddPhysicalFoldersToTreeView(System.Windows.Forms.TreeView treeView)
        {
            return AddPhysicalFoldersToTreeView(treeView, null);
        }

        public System.Windows.Forms.TreeNode AddPhysicalFoldersToTreeView(System.Windows.Forms.TreeView treeView, System.Windows.Forms.TreeNode parent)
        {
            return AddPhysicalFoldersToTreeView(treeView, parent, false);
        }

        /// <summary>
        /// Adds this node and, unless projectsOnly is set, its folder descendants as tree nodes
        /// under parent, or at the tree's top when parent is null. The recursive calls go through
        /// the two-argument overload, so projectsOnly only affects the node it is passed to.
        /// </summary>
        public System.Windows.Forms.TreeNode AddPhysicalFoldersToTreeView(System.Windows.Forms.TreeView treeView, System.Windows.Forms.TreeNode parent, bool projectsOnly)
        {
            if (treeView == null)
                throw new ArgumentNullException("treeView");

            // Only roots and physical folders become tree nodes. Files and other items return null
            // and add nothing, which is how the recursion filters children.
            if (!IsRoot && !IsFolder)
                return null;

            // Items without a document path, including those whose path failed to normalize in
            // Url, are left out of the tree together with their subtree.
            if (string.IsNullOrEmpty(Url))
                return null;

            List<VsHierarchyNode> childNodes = ChildNodes;

            string caption = Caption;

            // In a project of this type, the displayed folders are the children of the first
            // folder child, not of the project root itself. The caption says so, and says when
            // that folder is empty. A project of this type without a folder child is skipped.
            if (IsRoot && IsCodeFluent)
            {
                caption += " Files";

                VsHierarchyNode filesNode = childNodes.Find(delegate (VsHierarchyNode n) { return n.IsFolder; });
                if (filesNode == null)
                    return null;

                childNodes = filesNode.ChildNodes;

                if (childNodes.Count == 0)
                    caption += " (no sub folders)";
            }

            System.Windows.Forms.TreeNode current;

            if (parent == null)
                current = treeView.Nodes.Add(caption);
            else
                current = parent.Nodes.Add(caption);

            // The tree node carries its hierarchy node as Tag, so a selection can be mapped back
            // to the project item.
            current.Tag = this;

            // With projectsOnly, the tree node is added but none of its children are visited.
            if (!projectsOnly)
            {
                foreach (VsHierarchyNode childNode in childNodes)
                    childNode.AddPhysicalFoldersToTreeView(treeView, current);
            }

            return current;
        }

        public uint Id
        {
            get { return _id; }
            private set { _id = value; }
        }

        /// <summary>
        /// A null name is not cached, so the hierarchy is queried again on the next read.
        /// </summary>
        public string Name
        {
            get
            {
                if (_name == null)
                    _name = VsUtilities.GetProperty(Hierarchy, Id, __VSHPROPID.VSHPROPID_Name, (string)null);
                return _name;
            }
        }

        public string ProjectDir
        {
            get
            {
                if (_projectDir == null)
                    _projectDir = VsUtilities.GetProperty(Hierarchy, Id, __VSHPROPID.VSHPROPID_ProjectDir, (string)null);
                return _projectDir;
            }
        }

        /// <summary>
        /// Asks the hierarchy for the item's document path through the richest project interface it
        /// supports, from IVsProject3 down to IVsProject. The path is then normalized to an
        /// absolute path.
        /// </summary>
        public string Url
        {
            get
            {
                if (_url == null)
                {
                    IVsProject3 project3 = Hierarchy as IVsProject3;
                    if (project3 != null)
                        project3.GetMkDocument(Id, out _url);
                    else
                    {
                        IVsProject2 project2 = Hierarchy as IVsProject2;
                        if (project2 != null)
                            project2.GetMkDocument(Id, out _url);
                        else
                        {
                            IVsProject project1 = Hierarchy as IVsProject;
                            if (project1 != null)
                                project1.GetMkDocument(Id, out _url);
                        }
                    }

                    // If GetFullPath throws on a malformed path, Url becomes null, and the lookup
                    // is repeated on the next read because null is not cached.
                    if (!string.IsNullOrEmpty(_url))
                    {
                        try
                        {
                            _url = System.IO.Path.GetFullPath(_url);
                        }
                        catch
                        {
                            _url = null;
                        }
                    }
                }

                return _url;
            }
        }

        /// <summary>
        /// Linear search of the aggregate type GUIDs; returns false when that array is empty.
        /// </summary>
        public bool HasFlavor(Guid flavorGuid)
        {
            foreach (Guid guid in AggregateProjectTypeGuids)
            {
                if (guid == flavorGuid)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The GUIDs come from the semicolon-separated string of IVsAggregatableProject. The
        /// property reads the _hierarchy field directly, so child nodes and non-aggregatable
        /// projects get an empty array, which is cached.
        /// </summary>
        public Guid[] AggregateProjectTypeGuids
        {
            get
            {
                if (_aggregateProjectTypeGuids == null)
                {
                    // Uses _hierarchy rather than Hierarchy, so this cast never reaches the
                    // parent's hierarchy.
                    IVsAggregatableProject project = _hierarchy as IVsAggregatableProject;
                    if (project != null)
                    {
                        project.GetAggregateProjectTypeGuids(out string semicolonDelimitedStringOfGuids);
                        _aggregateProjectTypeGuids = VsUtilities.GuidsArrayFromSemicolonDelimitedStringOfGuids(semicolonDelimitedStringOfGuids);
                    }
                    else
                        _aggregateProjectTypeGuids = new Guid[] { };
                }
                return _aggregateProjectTypeGuids;
            }
        }

        /// <summary>
        /// Guid.Empty doubles as the not-loaded marker, so an item whose type GUID is empty is
        /// queried again on every read.
        /// </summary>
        public Guid TypeGuid
        {
            get
            {
                if (_typeGuid == Guid.Empty)
                    _typeGuid = VsUtilities.GetProperty(Hierarchy, Id, __VSHPROPID.VSHPROPID_TypeGuid, Guid.Empty);
                return _typeGuid;
            }
        }

        public Guid ProjectGuid
        {
            get
            {
                if (_projectGuid == Guid.Empty)
                    _projectGuid = VsUtilities.GetProperty(Hierarchy, Id, __VSHPROPID.VSHPROPID_ProjectIDGuid, Guid.Empty);
                return _projectGuid;
            }
        }

        /// <summary>
        /// Any type GUID other than VBProjectGuid, including an empty one, yields CSharp, and that
        /// choice is cached.
        /// </summary>
        public LanguageCode Language
        {
            get
            {
                if (_language == LanguageCode.None)
                {
                    if (TypeGuid == VBProjectGuid)
                        _language = LanguageCode.VisualBasic;
                    else
                        _language = LanguageCode.CSharp;
                }
                return _language;
            }
        }

        /// <summary>
        /// Reads the root item's type GUID of an arbitrary hierarchy and compares it with the same
        /// fixed GUID that IsCodeFluent uses; returns false for null.
        /// </summary>
        public static bool IsCodeFluentHierarchy(IVsHierarchy hierarchy)
        {
            if (hierarchy == null)
                return false;

            Guid testProjectGuid = VsUtilities.GetProperty(hierarchy, VSConstants.VSITEMID_ROOT, __VSHPROPID.VSHPROPID_TypeGuid, Guid.Empty);
            return testProjectGuid == new Guid("00000005-0004-0000-0000-000000c0def1");
        }

        /// <summary>
        /// Formats each property as "Name=Value". When reading a value throws, the exception
        /// message is stored as the value, so one bad property does not stop the listing.
        /// </summary>
        private List<object> GetProps(Properties properties)
        {
            List<object> list = new List<object>();
            foreach (EnvDTE.Property property in properties)
            {
                object val;
                try
                {
                    val = property.Value;
                }
                catch (Exception ex)
                {
                    val = ex.Message;
                }
                list.Add(property.Name + "=" + val);
            }

            return list;
        }

        public string OutputFileName
        {
            get { return GetProjectProperty<string>("OutputFileName", null); }
        }

        public string FullPath
        {
            get { return GetProjectProperty<string>("FullPath", null); }
        }

        public string OutputPath
        {
            get { return GetConfigurationProperty<string>("OutputPath", null); }
        }

        /// <summary>
        /// Returns null as soon as any of the three parts is missing. Otherwise, for example,
        /// FullPath "C:\p\", OutputPath "bin\Debug\" and OutputFileName "a.dll" give
        /// "C:\p\bin\Debug\a.dll".
        /// </summary>
        public string OutputFullPath
        {
            get
            {
                string fullPath = FullPath;
                if (fullPath == null)
                    return null;

                string outputPath = OutputPath;
                if (outputPath == null)
                    return null;

                string outputFileName = OutputFileName;
                if (outputFileName == null)
                    return null;

                // Path.Combine drops the earlier parts when a later part is rooted, so an absolute
                // OutputPath wins over FullPath.
                return System.IO.Path.Combine(FullPath, System.IO.Path.Combine(OutputPath, outputFileName));
            }
        }

        /// <summary>
        /// Reads a setting of the DTE project's active configuration. It returns defaultValue when
        /// there is no project, configuration manager or active configuration, or when the lookup
        /// or conversion throws; only a null name throws.
        /// </summary>
        public T GetConfigurationProperty<T>(string name, T defaultValue)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (Project == null || Project.ConfigurationManager == null || Project.ConfigurationManager.ActiveConfiguration == null)
                return defaultValue;

            try
            {
                EnvDTE.Property property = Project.ConfigurationManager.ActiveConfiguration.Properties.Item(name);
                return property.Value.ChangeType<T>(defaultValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Project-level counterpart of GetConfigurationProperty. Any exception from
        /// Properties.Item or from the ChangeType conversion yields defaultValue.
        /// </summary>
        public T GetProjectProperty<T>(string name, T defaultValue)
        {
            if (name == null)
                throw new ArgumentNullException("name");

            if (Project == null)
                return defaultValue;

            try
            {
                EnvDTE.Property property = Project.Properties.Item(name);
                return property.Value.ChangeType<T>(defaultValue);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// Classifies the project by the prefixes of its DTE property names, then refines the
        /// result from the TargetFrameworkMoniker, or from reference SDK paths when there is no
        /// moniker. The result is cached after the first read, including None.
        /// </summary>
        public SilverlightVersion SilverlightProjectType
        {
            get
            {
                // The None is stored first so that every early exit still leaves a cached value.
                if (_silverlightProjectType == null)
                {
                    _silverlightProjectType = SilverlightVersion.None;

                    bool isWindowsPhoneProject = false;
                    // The scan stops at the first property whose name has either prefix, so only
                    // the earlier of the two kinds is recorded.
                    if (Project != null && Project.Properties != null)  // "SilverlightProject"
                    {
                        
                        foreach (EnvDTE.Property item in Project.Properties)
                        {
                            if (item.Name != null)
                            {
                                if (item.Name.StartsWith("SilverlightProject.", StringComparison.OrdinalIgnoreCase))
                                {
                                    _silverlightProjectType = SilverlightVersion.SL;
                                    break;
                                }
                                else if (item.Name.StartsWith("WindowsPhoneProject.", StringComparison.OrdinalIgnoreCase))
                                {
                                    isWindowsPhoneProject = true;
                                    break;
                                }
                            }
                        }
                    }

                    // A WindowsPhoneProject match sets no flag in the loop; it only allows the
                    // version flags below to be added on top of None.
                    if (_silverlightProjectType == SilverlightVersion.SL || isWindowsPhoneProject)
                    {
                        string id = GetProjectProperty<string>("TargetFrameworkMoniker", null);
                        if (id != null)
                        {
                            // Spaces are removed so that a moniker such as "X, Version=v4.0" still
                            // matches ",Version=v".
                            id = id.Replace(" ", "").Trim();
                            int i = id.IndexOf(",Version=v");
                            if (i >= 0)
                            {
                                // Only the first digit after "v" is checked: "4" adds Version4,
                                // and any other digit, such as the 3 in "v3.0", adds Version3.
                                char c = id[i + ",Version=v".Length];
                                if (c == '4')
                                    _silverlightProjectType |= SilverlightVersion.Version4;
                                else
                                    _silverlightProjectType |= SilverlightVersion.Version3;
                            }

                            // "windowsphone71" is tested before "windowsphone" because the shorter
                            // text is contained in the longer one and would match first.
                            if (id.IndexOf("windowsphone71", StringComparison.OrdinalIgnoreCase) >= 0)
                                _silverlightProjectType |= SilverlightVersion.VersionWindowsPhone71;
                            else if (id.IndexOf("windowsphone", StringComparison.OrdinalIgnoreCase) >= 0)
                                _silverlightProjectType |= SilverlightVersion.VersionWindowsPhone;
                        }
                        else
                        {
                            // Without a moniker, the first reference whose path maps to a known
                            // SDK decides the result, and it replaces the value instead of adding
                            // flags to it.
                            if (Project != null)
                            {
                                VSLangProj.VSProject p = Project.Object as VSLangProj.VSProject;
                                if (p != null)
                                {
                                    SilverlightUtilities.SilverlightSdk sdk = null;
                                    foreach (VSLangProj.Reference reference in p.References)
                                    {
                                        if (reference.Path != null)
                                        {
                                            sdk = SilverlightUtilities.GetSdkForReferencePath(reference.Path);
                                            if (sdk != null)
                                                break;
                                        }
                                    }

                                    if (sdk != null)
                                        _silverlightProjectType = sdk.SilverlightVersion;
                                }
                            }
                        }
                    }
                }
                return _silverlightProjectType.Value;
            }
        }

        /// <summary>
        /// True when this item's own TypeGuid equals a fixed GUID. For child items this compares
        /// the item's type, not the project's; IsInCodeFluentProject checks the root instead.
        /// </summary>
        public bool IsCodeFluent
        {
            get
            {
                return new Guid("00000005-0004-0000-0000-000000c0def1") == TypeGuid;
            }
        }

        /// <summary>
        /// Walks up to the root and tests its type; false when no root is reachable through
        /// parents.
        /// </summary>
        public bool IsInCodeFluentProject
        {
            get
            {
                VsHierarchyNode root = Root;
                if (root == null)
                    return false;
                else
                    return root.IsCodeFluent;
            }
        }

        public Icon Icon
        {
            get
            {
                if (_icon == null)
                    _icon = VsUtilities.GetIcon(Hierarchy, Id);
                return _icon;
            }
        }

        /// <summary>
        /// Traces every property with its value and the value's runtime type at the WCF level. A
        /// property whose read throws is traced as "error" and the loop continues.
        /// </summary>
        public static void TraceProperties(EnvDTE.Properties properties)
        {
            if (properties == null)
                return;

            foreach (EnvDTE.Property prop in properties)
            {
                try
                {
                    Tracer.TraceRanges.Trace(TraceLevel.WCF, "prop " + prop.Name + "=" + prop.Value + " (" + ((prop.Value != null) ? prop.Value.GetType().FullName : null) + ")");
                }
                catch
                {
                    Tracer.TraceRanges.Trace(TraceLevel.WCF, "prop " + prop.Name + " error");
                }
            }
        }

        /// <summary>
        /// Loads the target framework once and splits the packed version number. The high 16 bits
        /// give the major part and the low 16 bits the minor part, so 0x00040005 gives 4 and 5.
        /// </summary>
        private void LoadTargetFramework()
        {
            // Major starts at -1, so any completed load, even one ending at 0.0, stops further
            // queries.
            if (_targetFrameworkMajor >= 0)
                return;

            object value;
            int hresult = Hierarchy.GetProperty(Id, (int)__VSHPROPID3.VSHPROPID_TargetFrameworkVersion, out value);
            if (hresult == VSConstants.S_OK)
            {
                int fx = value.ChangeType<int>();
                _targetFrameworkMajor = fx >> 16;
                _targetFrameworkMinor = fx & 0x0000FFFF;
            }
            else if (Project != null)
            {
                // Fallback when the hierarchy property is not S_OK: the DTE "TargetFramework"
                // property, packed the same way, with 0 when it is absent.
                int fx = VsUtilities.GetProperty(Project.Properties, "TargetFramework", 0);
                _targetFrameworkMajor = fx >> 16;
                _targetFrameworkMinor = fx & 0x0000FFFF;
            }
            else
            {
                // With neither source available the version is 0.0, which also marks it as loaded.
                _targetFrameworkMajor = 0;
                _targetFrameworkMinor = 0;
            }
        }

        public int TargetFrameworkVersionMajor
        {
            get
            {
                LoadTargetFramework();
                return _targetFrameworkMajor;
            }
        }

        public int TargetFrameworkVersionMinor
        {
            get
            {
                LoadTargetFramework();
                return _targetFrameworkMinor;
            }
        }

        /// <summary>
        /// The caption is cached even when empty. An empty or null caption falls back to Name on
        /// each read.
        /// </summary>
        public string Caption
        {
            get
            {
                if (_caption == null)
                    _caption = VsUtilities.GetProperty(Hierarchy, Id, __VSHPROPID.VSHPROPID_Caption, (string)null);
                if (string.IsNullOrEmpty(_caption))
                    return Name;
                return _caption;
            }
        }

        public bool IsRoot
        {
            get { return Id == VSConstants.VSITEMID_ROOT; }
        }

        public bool IsFolder
        {
            get { return TypeGuid == VSConstants.GUID_ItemType_PhysicalFolder; }
        }

        public bool IsFile
        {
            get { return TypeGuid == VSConstants.GUID_ItemType_PhysicalFile; }
        }

        /// <summary>
        /// Child nodes forward to their parent, so every node of a tree shares the root's DTE
        /// project. The root fetches it lazily from the hierarchy.
        /// </summary>
        public EnvDTE.Project Project
        {
            get
            {
                if (_hierarchy == null)
                    return Parent.Project;

                if (_project == null)
                    _project = VsUtilities.GetDTEProject(Hierarchy);

                return _project;
            }
        }

        public bool CanEdit(IServiceProvider site, bool allowUi)
        {
            return CfxNode.CanEdit(site, Url, allowUi);
        }

        /// <summary>
        /// Child nodes forward to the root. A root caches the cast only when it succeeds, so a
        /// hierarchy without build property storage is cast again on each read.
        /// </summary>
        public IVsBuildPropertyStorage PropertyStorage
        {
            get
            {
                if (_hierarchy == null)
                    return Parent.PropertyStorage;

                if (_propertyStorage == null)
                    _propertyStorage = _hierarchy as IVsBuildPropertyStorage;

                return _propertyStorage;
            }
        }

        /// <summary>
        /// Child nodes have no hierarchy of their own; they reach the root's hierarchy recursively
        /// through Parent.
        /// </summary>
        public IVsHierarchy Hierarchy
        {
            get
            {
                if (_hierarchy == null)
                    return Parent.Hierarchy;
                return _hierarchy;
            }
        }

        /// <summary>
        /// Climbs Parent until a node whose Id is VSITEMID_ROOT; null if the chain ends without
        /// one.
        /// </summary>
        public VsHierarchyNode Root
        {
            get
            {
                if (IsRoot)
                    return this;

                if (Parent != null)
                    return Parent.Root;

                return null;
            }
        }

        /// <summary>
        /// Nodes that own a hierarchy, meaning roots, always report no parent, even if _parent were
        /// set.
        /// </summary>
        public VsHierarchyNode Parent
        {
            get
            {
                if (_hierarchy != null)
                    return null;
                return _parent;
            }
        }

        /// <summary>
        /// Enumerates direct children by reading FirstChild and then NextSibling from each item
        /// until VSITEMID_NIL. Each child is wrapped as a child node of this one, and the list is
        /// sorted by Name.
        /// </summary>
        public List<VsHierarchyNode> ChildNodes
        {
            get
            {
                if (_childNodes == null)
                {
                    _childNodes = new List<VsHierarchyNode>();

                    // VSITEMID_NIL is also the default when the property cannot be read, so an
                    // unreadable item is treated as having no children.
                    uint childId = VsUtilities.GetProperty<uint>(Hierarchy, Id, __VSHPROPID.VSHPROPID_FirstChild, VSConstants.VSITEMID_NIL);
                    if (childId != VSConstants.VSITEMID_NIL)
                    {
                        _childNodes.Add(new VsHierarchyNode(this, childId));

                        // Siblings are read by item id from the same hierarchy; the loop ends only
                        // when the hierarchy reports VSITEMID_NIL.
                        uint itemId = childId;
                        while (true)
                        {
                            itemId = VsUtilities.GetProperty<uint>(Hierarchy, itemId, __VSHPROPID.VSHPROPID_NextSibling, VSConstants.VSITEMID_NIL);
                            if (itemId == VSConstants.VSITEMID_NIL)
                                break;

                            VsHierarchyNode hierarchyNode = new VsHierarchyNode(this, itemId);

                            _childNodes.Add(hierarchyNode);
                        }
                    }

                    // Sorting calls CompareTo, which reads each child's Name and so queries the
                    // hierarchy for each of them.
                    _childNodes.Sort();
                }

                return _childNodes;
            }
        }

        /// <summary>
        /// An object that is not a VsHierarchyNode is passed on as null, so CompareTo throws
        /// ArgumentNullException for it.
        /// </summary>
        int IComparable.CompareTo(object obj)
        {
            return CompareTo(obj as VsHierarchyNode);
        }

        /// <summary>
        /// Orders by Name with the default string comparison. A node whose Name is null compares
        /// equal to another unnamed node and greater than a named one.
        /// </summary>
        public int CompareTo(VsHierarchyNode other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            if (Name == null)
                return other.Name == null ? 0 : 1;

            return Name.CompareTo(other.Name);
        }

        /// <summary>
        /// Frees only the cached icon and clears the field, so reading Icon afterwards fetches a
        /// new one.
        /// </summary>
        public void Dispose()
        {
            if (_icon != null)
            {
                _icon.Dispose();
                _icon = null;
            }
        }
    }
}
