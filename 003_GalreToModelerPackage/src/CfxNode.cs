/*
 * Builds the shared base for every item in a Visual Studio project hierarchy: identity (Id, Url,
 * Name), parent/child links, property storage, icons, renaming, saving and command routing. The
 * constructor links each node into its project: the root becomes the project node itself and every
 * other node takes its project, a new Id and a Url from its parent. State changes reach the shell
 * through the project's EventSinks, and any sink that throws is handed to SinkIsDead. Shell
 * commands arrive through IOleCommandTarget: QueryStatus merges the status of every selected node,
 * while Exec handles only the context-free F1 help. Static tables, filled once in the type
 * initializer, decide which commands and property ids are traced and how command groups are named
 * in trace output.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using Microsoft.Win32;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using VSLangProj;

using GalreTo.Modeler;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Modeler.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Design;

using GalreTo.Modeler.Package.Automation;
using GalreTo.Modeler.Package.Design;
using GalreTo.Modeler.Package.Utilities;
using Microsoft.VisualStudio.OLE.Interop;

using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package
{
    /// <summary>
    /// This is the main project node, implementing all the behavior that should be global for all nodes.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    [Guid("00000005-000A-0000-0000-000000c0def1")]
    [DebuggerDisplay("Name={Name} Id={Id} Url={Url}")]
    [TypeConverter(typeof(DisplayTypeConverter))]
    public abstract class CfxNode : IDisposable, IOleCommandTarget, IComparable, IComparable<CfxNode>
    {
        #region Debug stuff

        private const int _commandSetsTraceLevel = 0;
        private const bool _traceNotSupported = true;

        /// <Summary>
        /// Trace the configured command set groups.
        /// </Summary>
        private static readonly Dictionary<Guid, string> _commandSets = new Dictionary<Guid, string>();

        /// <Summary>
        /// If the command is listed in this dictionary, it is automaticaly traced (if the value is true) or ignored (if the value is false).
        /// </Summary>
        private static readonly Dictionary<uint, bool> _tracedCommands = new Dictionary<uint, bool>();

        /// <Summary>
        /// If the properties is listed in this dictionary, it is automaticaly traced (if the value is true) or ignored (if the value is false).
        /// </Summary>
        private static readonly Dictionary<int, bool> _tracedProperties = new Dictionary<int, bool>();

        /// <summary>
        /// Fetched on the first TraceCommandText call that has a project node, then cached in this
        /// static field and shared by every node of every project.
        /// </summary>
        private static IVsCmdNameMapping _traceCommandTextService;

        /// <Summary>
        /// The command group <see cref="_commandSets"/>.
        /// </Summary>
        private static readonly Guid guidHtmlEditor = new Guid("D7E8C5E1-BDB8-11d0-9C88-0000F8040A53");
        private static readonly Guid guidSccPkg = new Guid("aa8eb8cd-7a51-11d0-92c3-00a0c9138c45");
        private static readonly Guid guidReportDesigner = new Guid("cb3675b8-701e-4f56-9167-2714e167ff3f");
        private static readonly Guid guidDaVinciDataTools = new Guid("732abe75-cd80-11d0-a2db-00aa00a3efff");
        private static readonly Guid guidData = new Guid("501822E1-B5AF-11d0-B4DC-00A0C91506EF");
        private static readonly Guid guidVenus = new Guid("C7547851-4E3A-4e5b-9173-FA6E9C8BD82C");
        private static readonly Guid guidExportTemplate = new Guid("f1e4cfca-4573-4345-8718-7bde2b1f0be8");
        private static readonly Guid guidCommunityAndHelp = new Guid("4a79114a-19e4-11d3-b86b-00c04f79f802");
        private static readonly Guid guidDataSource = new Guid("746910da-3a87-4255-a4ae-d1083b0572a0");
        private static readonly Guid guidXMLEditor = new Guid("fb87333b-16c8-400e-bc8f-f6b890410582");
        private static readonly Guid guidTableDesigner = new Guid("748813a7-657c-499d-81a0-2ffdf790711a");
        private static readonly Guid guidVsDeployment = new Guid("66D6F801-B1EC-40A4-BB15-318617E96DAD");

        internal static Guid GuidMetrics = new Guid("79989dd6-4c13-4d10-9872-73538668d037");

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so each guid and each id can appear only once
        /// here; adding a duplicate would make the type initializer fail and leave CfxNode
        /// unusable. The _commandSets names feed the trace text and decide, through
        /// GetCommandSetLevel, whether a group counts as known. In _tracedProperties every entry is
        /// false, which turns tracing off for those property ids; any id not listed is traced.
        /// </summary>
        static CfxNode()
        {
            _commandSets.Add(Constants.GuidPackageCmdSet, "CodeFluent");
            _commandSets.Add(guidTableDesigner, "TableDesigner");
            _commandSets.Add(guidXMLEditor, "XmlEditor");
            _commandSets.Add(guidHtmlEditor, "HtmlEditor");
            _commandSets.Add(guidSccPkg, "Scc");
            _commandSets.Add(guidReportDesigner, "ReportDesigner");
            _commandSets.Add(guidDaVinciDataTools, "DaVinciDataTool");
            _commandSets.Add(guidData, "Data");
            _commandSets.Add(guidVenus, "Venus");
            _commandSets.Add(guidExportTemplate, "ExportTemplate");
            _commandSets.Add(guidCommunityAndHelp, "Community&Help");
            _commandSets.Add(guidDataSource, "DataSource");
            _commandSets.Add(guidVsDeployment, "VSDeployment");

            // Standard shell groups are named too, but GetCommandSetLevel tests these four guids
            // directly before it looks in the dictionary, so their level of 1 does not depend on
            // this table.
            _commandSets.Add(VsMenus.guidStandardCommandSet97, "Std97");
            _commandSets.Add(VsMenus.guidStandardCommandSet2K, "Std2K");
            _commandSets.Add(VsMenus.guidSHLMainMenu, "ShlMainMenu");
            _commandSets.Add(VsMenus.guidVsUIHierarchyWindowCmds, "VsUIHierarchyWindow");
            _commandSets.Add(VsMenus.guidVsVbaPkg, "VsVba");

            _tracedProperties.Add(-2029, false);
            _tracedProperties.Add(-2048, false);
            _tracedProperties.Add(-1004, false);
            _tracedProperties.Add(-1000, false);
            _tracedProperties.Add(-2032, false);
            _tracedProperties.Add(-2042, false);
            _tracedProperties.Add(-2006, false);
            _tracedProperties.Add(-1002, false);
            _tracedProperties.Add(-1001, false);
            _tracedProperties.Add(-2041, false);
            _tracedProperties.Add(-2018, false);
            _tracedProperties.Add(-2033, false);
            _tracedProperties.Add(-2035, false);
            _tracedProperties.Add(-2021, false);
            _tracedProperties.Add(-2023, false);
            _tracedProperties.Add(-2027, false);
            _tracedProperties.Add(-2028, false);
            _tracedProperties.Add(-2017, false);
            _tracedProperties.Add(-2003, false);
            _tracedProperties.Add(-2051, false);
            _tracedProperties.Add(-2016, false);
            _tracedProperties.Add(-2011, false);
            _tracedProperties.Add(-2036, false);
            _tracedProperties.Add(-2044, false);
            _tracedProperties.Add(-2081, false);
            _tracedProperties.Add(-2071, false);
            _tracedProperties.Add(-2083, false);
            _tracedProperties.Add(-2099, false);
            _tracedProperties.Add(-2093, false);

            // These flags are looked up by command id alone, whatever the group, and
            // MustTraceCommand checks them before anything else: false mutes the id and true
            // forces it to be traced.
            _tracedCommands.Add(337U, false);
            _tracedCommands.Add(600U, false);

            // F1HELP
            _tracedCommands.Add(377U, true);
        }

        /// <summary>
        /// The root case is chosen by a null parentNode, and a root must itself be a
        /// CfxProjectNode. Otherwise ArgumentNullException is thrown, reported by the catch below
        /// and rethrown.
        /// </summary>
        protected CfxNode(CfxNode parentNode, string name, string physicalPath)
        {
            // Created before the try block, so the OLE service provider exists even while the rest
            // of the node's state is still being set up.
            _itemOleServiceProvider = new ItemOleServiceProvider(this);
            this.Properties = new CfxPropertyCollection();
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Ranges, "parentNode:" + parentNode + " childname:" + name);
                // ChildNodes must exist before any other setup, because IsExpandable, the
                // hierarchy property lookups and the SortOrder of later siblings all read it.
                this.ChildNodes = new CfxNodeCollection(this);
                if (parentNode == null)
                {
                    // For the root, _projectNode points at the node itself. The project's Url and
                    // AllNodes must be set before Name and the icon trace, since both read from
                    // the project.
                    _projectNode = this as CfxProjectNode;
                    if (_projectNode == null)
                    {
                        throw new ArgumentNullException("parentNode");
                    }
                    // The root always takes the fixed shell root id. Child ids come from the
                    // project's AllNodes counter, so that collection must exist before any child
                    // is built.
                    this.Id = VSConstants.VSITEMID_ROOT;
                    _projectNode.Url = physicalPath;
                    _projectNode.AllNodes = new CfxAllNodeCollection(_projectNode);
                    this.Name = Path.GetFileNameWithoutExtension(_projectNode.Url);
                    _projectNode.ImageList = GalreTo.Model.Design.ImageLibrary.Images;
                    Tracer.TraceRanges.Trace(TraceLevel.Ranges, "images:" + _projectNode.ImageList.Images.Count + ", index:" + this.ImageIndex + " handle:" + ProjectNode.GetIconHandle(this.ImageIndex));
                    this.SetPropertyValue(__VSHPROPID.VSHPROPID_ProjectIDGuid, Guid.Empty);
                    this.SetPropertyValue(__VSHPROPID.VSHPROPID_ShowProjInSolutionPage, true);
                }
                else
                {
                    _projectNode = parentNode.ProjectNode;
                    // ProjectNode here resolves to the parent's project set on the line above, so
                    // each node draws from one Id sequence per project.
                    this.Id = ProjectNode.AllNodes.GetNextId();
                    if (physicalPath != null)
                    {
                        this.Url = physicalPath;
                    }
                    else
                    {
                        // Nodes without a physical file get a synthetic Url from GetUrl, for
                        // example a node "Entities" under a parent whose Url is P becomes P, a
                        // U+00A0 character, then "Entities". AllNodes.Rename and GetAllNodes both
                        // key by Url, so these strings need to stay distinct between siblings.
                        this.Url = GetUrl(parentNode, name);
                    }
                    this.Name = name;
                }
                this.ParentNode = parentNode;
                if (parentNode != null)
                {
                    // SortOrder is the parent's child count at the moment of construction: a node
                    // built while its parent holds 3 children gets 3. CompareTo orders siblings by
                    // this value.
                    this.SortOrder = parentNode.ChildNodes.Count;
                }
                Tracer.TraceRanges.Trace(TraceLevel.Ranges, "parent:" + (parentNode != null ? parentNode.Url : null) + " childs:" + (parentNode != null ? parentNode.ChildNodes.Count : 0));
                Tracer.TraceRanges.Trace(TraceLevel.Ranges, "physicalPath:" + physicalPath + " type():" + GetType().FullName);
                Tracer.TraceRanges.Trace(TraceLevel.Ranges, "Url:" + this.Url);
            }
            catch (Exception e)
            {
                // Any failure during construction is reported and then rethrown, so callers never
                // receive a half-built node.
                GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        protected bool TraceProperty(__VSHPROPID id)
        {
            return this.TraceProperty((int)id);
        }

        /// <summary>
        /// Listed ids return their stored flag and unlisted ids return true, so -2029 gives false
        /// while an id not in the table, such as -2000, gives true.
        /// </summary>
        internal static bool InternalTraceProperty(int id)
        {
            bool trace;
            if (CfxNode._tracedProperties.TryGetValue(id, out trace))
            {
                return trace;
            }
            return true;
        }

        protected virtual bool TraceProperty(int id)
        {
            return InternalTraceProperty(id);
        }

        /// <summary>
        /// Nodes are shown by type name, Id and Url so that trace lines can be matched to hierarchy
        /// items. Other objects are shown with their ToString and full type name, and null stays
        /// null.
        /// </summary>
        protected static string TraceProperty(object o)
        {
            if (o == null)
            {
                return null;
            }
            CfxNode node = o as CfxNode;
            if (node != null)
            {
                return node.GetType().Name + " Id:" + node.Id + " Url:" + node.Url;
            }
            return o + " (" + o.GetType().FullName + ")";
        }

        #endregion

        #region Menu commands

        public virtual bool CanBeSourceControlledSpecial
        {
            get { return false; }
        }

        #endregion

        #region Ole services

        internal virtual Microsoft.VisualStudio.OLE.Interop.IServiceProvider ItemContext
        {
            get
            {
                return _itemOleServiceProvider;
            }
        }

        public virtual bool CanBeSourceControlled
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Hierarchy


        /// <summary>
        /// Invoke a function on every child node.
        /// </summary>
        public IEnumerable<T> EnumerateChildren<T>() where T : CfxNode
        {
            // The loop walks a copy of ChildNodes, so a caller may add or remove children while
            // enumerating without breaking the iteration. Only children of type T are yielded and
            // the rest are skipped.
            foreach (var child in new List<CfxNode>(ChildNodes))
            {
                var node = child as T;
                if (node != null)
                {
                    yield return node;
                }
            }
        }
        
        /// <summary>
        /// Get a list of the child nodes for this node.
        /// With recursion to the child nodes of the child nodes.
        /// </summary>
        public IEnumerable<CfxNode> AllChildNodes
        {
            get
            {
                // Walks the tree depth first and yields each node after all of its descendants.
                // For a child A with a grandchild B, the order is B, then A. Each level is copied
                // before it is walked, so the tree can change during enumeration.
                foreach (CfxNode node in new List<CfxNode>(ChildNodes))
                {
                    foreach (CfxNode childNode in new List<CfxNode>(node.AllChildNodes))
                    {
                        yield return childNode;
                    }
                    yield return node;
                }
            }
        }

        /// <summary>
        /// Get the collection of nodes for this node.
        /// </summary>
        public CfxNodeCollection ChildNodes
        {
            get;
            private set;
        }

        /// <summary>
        /// Get the next sibling node of this node in the parent nodes list. Null if no next node.
        /// </summary>
        public CfxNode NextSiblingNode
        {
            get
            {
                if (ParentNode == null)
                {
                    return null;
                }
                // The root has no parent and returns null. Any other node asks its parent's
                // collection, which returns null when this node is the last child.
                return ParentNode.ChildNodes.GetNextSibling(this);
            }
        }
        #endregion

        #region State

        public virtual bool IsReloadable
        {
            get { return true; }
        }

        /// <summary>
        /// Check is someone of the children is Dirty.
        /// </summary>
        public virtual bool IsDirty
        {
            get { return false; }
        }

        #endregion
        
        #region Basic selectors

        public virtual int SortOrder
        {
            get;
            internal set;
        }

        public CfxNode ParentNode
        {
            get;
            private set;
        }

        #endregion

        #region Properties

        public CfxPropertyCollection Properties
        {
            get;
            private set;
        }

        #endregion

        public virtual Guid EditorTypeGuid
        {
            get
            {
                return Guid.Empty;
            }
        }

        public virtual Guid LogicalViewGuid
        {
            get
            {
                return Guid.Empty;
            }
        }

        public virtual Guid ItemTypeGuid
        {
            get
            {
                return Guid.Empty;
            }
        }

        public virtual Guid MenuCommandSet
        {
            get
            {
                return VsMenus.guidSHLMainMenu;
            }
        }

        public virtual int MenuCommandId
        {
            get
            {
                return 0x41A;
            }
        }

        public virtual VSOVERLAYICON OverlayIcon
        {
            get
            {
                return VSOVERLAYICON.OVERLAYICON_NONE;
            }
        }

        public virtual VsStateIcon StateIconIndex
        {
            get
            {
                VsStateIcon stateIcon = VsStateIcon.STATEICON_NOSTATEICON;
                // CanBeSourceControlled is false in the base class, so source-control glyphs
                // appear only for subclasses that override it. If the manager service is missing
                // or GetSccGlyph fails, the result stays STATEICON_NOSTATEICON.
                if (CanBeSourceControlled)
                {
                    // Microsoft.VisualStudio.Shell.Interop.IVsSccManager2
                    IVsSccManager2 sccManager = this.ProjectNode.Site.GetService(typeof(SVsSccManager)) as IVsSccManager2;
                    if (sccManager != null)
                    {
                        // GetSccGlyph fills one-element output arrays because only one file, this
                        // node's Url, is passed in.
                        VsStateIcon[] piGlyph = new VsStateIcon[1];
                        uint[] piState = new uint[1];
                        if (VsUtilities.Succeeded(sccManager.GetSccGlyph(1, new string[] { Url }, piGlyph, piState)))
                        {
                            stateIcon = piGlyph[0];
                            SccStatus sccStatus = (SccStatus)piState[0];
                            Tracer.TraceRanges.Trace(TraceLevel.Ranges, "stateIcon(" + Url + "):" + stateIcon + " sccStatus:" + sccStatus);
                        }
                    }
                }
                return stateIcon;
            }
        }

        public virtual bool IsNotifySpecialFile
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsSearchable
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsExpandable
        {
            get
            {
                // A node counts as expandable exactly when it has at least one child.
                // DoDefaultAction uses the same test before toggling the node.
                return this.ChildNodes.Count > 0;
            }
        }

        /// <summary>
        /// Type of image in the CodeFluentModeler image list.
        /// </summary>
        public virtual int OpenImageIndex
        {
            get
            {
                return ImageIndex;
            }
        }

        /// <summary>
        /// For an item in the CodeFluentModeler image list.
        /// </summary>
        public virtual int ImageIndex
        {
            get
            {
                return 48;
            }
        }

        internal virtual void NotifyItemAdded(CfxNode siblingPrev, CfxNode newNode, VSADDFILEFLAGS flags)
        {
            // While the project is closing, item-added events are dropped without being sent to
            // any sink.
            if (this.ProjectNode.IsClosing)
            {
                return;
            }
            foreach (var pair in this.ProjectNode.EventSinks)
            {
                try
                {
                    // Without a previous sibling, uint.MaxValue, the shell's nil item id, is sent
                    // so the sink places the new item without a predecessor.
                    if (siblingPrev != null)
                    {
                        pair.Value.OnItemAdded(this.Id, siblingPrev.Id, newNode.Id);
                    }
                    else
                    {
                        pair.Value.OnItemAdded(this.Id, uint.MaxValue, newNode.Id);
                    }
                }
                catch (Exception e)
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Exceptions, "Error trying to notify item " + newNode.Id + " added (" + this.Id + ") e:" + e.Message);
                    ProjectNode.SinkIsDead(pair.Key);
                }
            }
        }

        internal virtual void NotifyItemDeleted(VSREMOVEFILEFLAGS flags)
        {
            if (this.ProjectNode.IsClosing)
            {
                return;
            }
            foreach (var pair in this.ProjectNode.EventSinks)
            {
                try
                {
                    pair.Value.OnItemDeleted(this.Id);
                }
                catch (Exception e)
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Exceptions, "Error trying to notify '" + Tracer.GetComObjectTypeName(pair.Value) + "' with item " + this.Id + " deleted e:" + e.Message);
                    ProjectNode.SinkIsDead(pair.Key);
                }
            }
        }

        internal virtual void NotifyItemsAppended()
        {
            // Unlike the added, deleted and invalidate notifications, this one and
            // NotifyPropertyChanged send their events even while the project is closing.
            foreach (var pair in this.ProjectNode.EventSinks)
            {
                try
                {
                    pair.Value.OnItemsAppended(this.Id);
                }
                catch (Exception e)
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Exceptions, "Error trying to notify items appended (" + this.Id + ") e:" + e.Message);
                    ProjectNode.SinkIsDead(pair.Key);
                }
            }
        }

        /// <summary>
        /// The three typed overloads only cast their enum to int and pass zero flags to the general
        /// overload below.
        /// </summary>
        internal void NotifyPropertyChanged(__VSHPROPID3 propertyId)
        {
            this.NotifyPropertyChanged((int)propertyId, 0);
        }

        internal void NotifyPropertyChanged(__VSHPROPID2 propertyId)
        {
            this.NotifyPropertyChanged((int)propertyId, 0);
        }

        internal void NotifyPropertyChanged(__VSHPROPID propertyId)
        {
            this.NotifyPropertyChanged((int)propertyId, 0);
        }

        internal virtual void NotifyPropertyChanged(int propertyId, uint flags)
        {
            foreach (var pair in this.ProjectNode.EventSinks)
            {
                try
                {
                    pair.Value.OnPropertyChanged(this.Id, propertyId, flags);
                }
                catch (Exception e)
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Exceptions, "Error trying to notify node changed (" + this.Id + ") propertyId:" + propertyId + " e:" + e.Message);
                    ProjectNode.SinkIsDead(pair.Key);
                }
            }
        }

        internal virtual void NotifyInvalidateItems()
        {
            if (this.ProjectNode.IsClosing)
            {
                return;
            }
            foreach (var pair in this.ProjectNode.EventSinks)
            {
                try
                {
                    pair.Value.OnInvalidateItems(this.Id);
                }
                catch (Exception e)
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Exceptions, "Error trying to notify items invalidate (" + this.Id + ") e:" + e.Message);
                    ProjectNode.SinkIsDead(pair.Key);
                }
            }
        }

        #region Expand/collapse

        /// <summary>
        /// Expand or collapse with the IsExpanded property.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Can have a version number and be a long operation")]
        public void ExpandOrCollapse()
        {
            // The choice rests on the shell's VSHPROPID_Expanded value as read by IsExpanded, not
            // on any state kept inside this node.
            if (this.IsExpanded)
            {
                this.Collapse();
            }
            else
            {
                this.Expand();
            }
        }

        /// <summary>
        /// Collapse this node.
        /// </summary>
        public void Collapse()
        {
            VsUtilities.CollapseItem(this.ProjectNode.Site, this.ProjectNode, this.Id);
        }

        /// <summary>
        /// Expands this node.
        /// </summary>
        public void Expand()
        {
            VsUtilities.ExpandItem(this.ProjectNode.Site, this.ProjectNode, this.Id);
        }

        /// <summary>
        /// True if node is expanded. Not expandable node are always expanded.
        /// </summary>
        public bool IsExpanded
        {
            get
            {
                // Reads the expanded flag from the Properties store; false is returned when
                // nothing has been stored for it.
                return this.GetPropertyValue(__VSHPROPID.VSHPROPID_Expanded, false);
            }
        }

        #endregion

        internal virtual IntPtr GetNotifyIcon()
        {
            return ProjectNode.GetIconHandle(this.ImageIndex);
        }

        internal virtual IntPtr GetOpenNotifyIcon()
        {
            return ProjectNode.GetIconHandle(this.OpenImageIndex);
        }

        /// <summary>
        /// Each sink gets the open icon handle when the node is expanded and the closed one
        /// otherwise. The four property-changed events after the loop go out even if some sinks
        /// failed.
        /// </summary>
        internal virtual void NotifyInvalidateIcon()
        {
            foreach (var pair in this.ProjectNode.EventSinks)
            {
                try
                {
                    if (this.IsExpanded)
                    {
                        pair.Value.OnInvalidateIcon(this.GetOpenNotifyIcon());
                    }
                    else
                    {
                        pair.Value.OnInvalidateIcon(this.GetNotifyIcon());
                    }
                }
                catch (Exception e)
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Exceptions, "Error trying to notify icon invalidate (" + this.Id + ") e:" + e.Message);
                    ProjectNode.SinkIsDead(pair.Key);
                }
            }
            this.NotifyPropertyChanged(__VSHPROPID.VSHPROPID_IconIndex);
            this.NotifyPropertyChanged(__VSHPROPID.VSHPROPID_OpenFolderIconIndex);
            this.NotifyPropertyChanged(__VSHPROPID.VSHPROPID_OpenFolderIconHandle);
            this.NotifyPropertyChanged(__VSHPROPID.VSHPROPID_IconHandle);
        }

        internal virtual void ReDraw(RedrawOptions element)
        {
            // None returns before touching any sink.
            if (element == RedrawOptions.None)
            {
                return;
            }
            foreach (var pair in this.ProjectNode.EventSinks)
            {
                try
                {
                    // Each flag is tested on its own, so a combined value such as Icon | Caption
                    // sends the four icon property ids and then the caption one, five events per
                    // sink in a single pass.
                    if ((element & RedrawOptions.Icon) == RedrawOptions.Icon)
                    {
                        pair.Value.OnPropertyChanged(this.Id, -2005, 0);
                        pair.Value.OnPropertyChanged(this.Id, -2013, 0);
                        pair.Value.OnPropertyChanged(this.Id, -2014, 0);
                        pair.Value.OnPropertyChanged(this.Id, -2015, 0);
                    }
                    if ((element & RedrawOptions.Caption) == RedrawOptions.Caption)
                    {
                        pair.Value.OnPropertyChanged(this.Id, -2003, 0);
                    }
                    if ((element & RedrawOptions.SccState) == RedrawOptions.SccState)
                    {
                        pair.Value.OnPropertyChanged(this.Id, -2029, 0);
                    }
                }
                catch (Exception e)
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Exceptions, "Error trying to notify node redraw(" + this.Id + ") e:" + e.Message);
                    ProjectNode.SinkIsDead(pair.Key);
                }
            }
        }

        /// <summary>
        /// Tooltip.
        /// </summary>
        public virtual string Caption
        {
            get
            {
                return this.Name;
            }
        }

        /// <summary>
        /// The id of the item in the hierarchy window.
        /// </summary>
        public uint Id
        {
            get;
            private set;
        }

        public virtual uint DocCookie
        {
            get;
            internal set;
        }

        public virtual string Name
        {
            get;
            private set;
        }

        public string Url
        {
            get;
            private set;
        }

        #region Ignore file changes

        /// <summary>
        /// The action do only apply on this 'Url'.
        /// </summary>
        internal void RunWithoutFileChanges(ThreadStart action)
        {
            RunWithoutFileChanges(action, (string[])null);
        }

        /// <summary>
        /// The action do only apply on this 'Url'.
        /// </summary>
        internal void RunWithoutFileChanges(ThreadStart action, params string[] extraIgnoreUrls)
        {
            // A null action returns before the ignore counter changes, so IgnoreFileChanges is not
            // affected.
            if (action == null)
            {
                return;
            }
            // The counter goes up before any work and down in the finally block, so nested calls
            // stack: after two nested entries IgnoreFileChanges stays true until both have left.
            AddIgnoreFileChanges();
            try
            {
                // URLs are deduplicated without regard to case, so "C:\m.xml" for this node and an
                // extra "c:\M.XML" give one entry in the suspend list.
                DistinctDictionary<string> urls = new DistinctDictionary<string>(StringComparer.OrdinalIgnoreCase);
                urls.Add(this.Url);
                if (extraIgnoreUrls != null && extraIgnoreUrls.Length > 0)
                {
                    urls.AddRange(extraIgnoreUrls);
                }
                using (SuspendFileChanges sfc = new SuspendFileChanges(ProjectNode.Site, urls.ToArray()))
                {
                    action();
                    // Sync runs inside the using block after the action, so changes that the
                    // action wrote are synced before SuspendFileChanges is disposed.
                    sfc.Sync();
                }
            }
            finally
            {
                RemoveIgnoreFileChanges();
            }
        }

        internal void AddIgnoreFileChanges()
        {
            Interlocked.Increment(ref this._ignoreFileChanges);
        }

        internal void RemoveIgnoreFileChanges()
        {
            Interlocked.Decrement(ref this._ignoreFileChanges);
        }

        public virtual bool IgnoreFileChanges
        {
            // CompareExchange with equal values and comparand only reads the counter atomically;
            // any nonzero count means changes are being ignored.
            get { return Interlocked.CompareExchange(ref this._ignoreFileChanges, 0, 0) != 0; }
        }

        #endregion

        public virtual string DebugName
        {
            get
            {
                // For example a node with Id 5 and Url "C:\m.xml" reads "5-C:\m.xml".
                return this.Id + "-" + Url;
            }
        }

        /// <summary>
        /// Set a property value.
        /// </summary>
        public virtual void SetPropertyValue(__VSHPROPID propertyId, object value)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Ranges, "node(" + this.Url + ") " + propertyId + " <-" + value + ")");
            // Two property ids are handled by the node itself and every other id goes to the
            // Properties store. A DocCookie value that cannot be converted falls back to 0.
            switch (propertyId)
            {
            case __VSHPROPID.VSHPROPID_ItemDocCookie:
                this.DocCookie = ConvertUtilities.ChangeType<uint>(value, 0u);
                break;
            case __VSHPROPID.VSHPROPID_EditLabel:
                {
                    // A label edit with a null value, or on a node whose CanRename(false) is
                    // false, is ignored without an error. Otherwise InternalRename validates the
                    // name and can show a message box.
                    if (value == null || !this.CanRename(false))
                    {
                        return;
                    }
                    this.InternalRename(value.ToString());
                    break;
                }
            default:
                this.Properties.SetValue(propertyId, value);
                break;
            }
        }

        /// <summary>
        /// Get the property value.
        /// </summary>
        public T GetPropertyValue<T>(__VSHPROPID propertyId, T defaultValue)
        {
            // The untyped overload is asked with the default boxed, and ConvertUtilities then
            // converts its result to T with defaultValue as the fallback.
            object value = this.GetPropertyValue(propertyId, (object)defaultValue);
            T convertedValue = ConvertUtilities.ChangeType(value, defaultValue);
            Tracer.TraceRanges.Trace(TraceLevel.Ranges, "node(" + this.Url + ") " + propertyId + " ->" + convertedValue + ")");
            return convertedValue;
        }

        protected virtual ModelFilteredTypeDescriptor GetBrowserFilteredTypeDescriptor(object browser)
        {
            if (browser == null)
            {
                return null;
            }
            // The descriptor is built from the browser's runtime type and is used to wrap the
            // object that is returned as VSHPROPID_BrowseObject.
            ModelFilteredTypeDescriptor descriptor = new ModelFilteredTypeDescriptor(browser.GetType());
            return descriptor;
        }

        /// <summary>
        /// Get a node property value.
        /// </summary>
        /// <returns>A value or <c>defaultValue</c>.</returns>
        public virtual object GetPropertyValue(__VSHPROPID propertyId, object defaultValue)
        {
            // Computed ids return at once. Cases that break (a zero DocCookie, a root node's
            // Parent, a node without children asked for FirstChild) and any id not listed fall
            // through to the Properties store with defaultValue.
            switch (propertyId)
            {
            case __VSHPROPID.VSHPROPID_StateIconIndex:
                return (int)StateIconIndex;
            case __VSHPROPID.VSHPROPID_BrowseObject:
            {
                object browser = this.Browser;
                if (browser != null)
                {
                    ModelFilteredTypeDescriptor descriptor = GetBrowserFilteredTypeDescriptor(browser);
                    // GetBrowserFilteredTypeDescriptor returns null only for a null browser, and
                    // that case is excluded by the check above, so descriptor is set here.
                    browser = descriptor.FromComponent(browser);
                }
                return browser;
            }
            case __VSHPROPID.VSHPROPID_OverlayIconIndex:
                return this.OverlayIcon;
            case __VSHPROPID.VSHPROPID_OpenFolderIconHandle:
                return this.GetOpenNotifyIcon();
            case __VSHPROPID.VSHPROPID_IconHandle:
                return this.GetNotifyIcon();
            case __VSHPROPID.VSHPROPID_Name:
                return this.Name;
            case __VSHPROPID.VSHPROPID_Caption:
                return this.Caption;
            case __VSHPROPID.VSHPROPID_Expandable:
                return this.IsExpandable;
            case __VSHPROPID.VSHPROPID_SaveName:
                {
                    CfxFileBasedNode fileBasedNode = this as CfxFileBasedNode;
                    if (fileBasedNode != null)
                    {
                        return fileBasedNode.Url;
                    }
                    return null;
                }
            case __VSHPROPID.VSHPROPID_EditLabel:
                {
                    if (this.CanRename(false))
                    {
                        return this.Name;
                    }
                    return null;
                }
            case __VSHPROPID.VSHPROPID_ItemDocCookie:
                {
                    if (this.DocCookie != 0)
                    {
                        // A nonzero cookie is returned as an IntPtr.
                        return new IntPtr((long)this.DocCookie);
                    }
                    break;
                }
            case __VSHPROPID.VSHPROPID_ExtObject:
                return this.GetAutomationObject();
            case __VSHPROPID.VSHPROPID_IsNonSearchable:
                return !this.IsSearchable;
            case (__VSHPROPID)__VSHPROPID3.VSHPROPID_ProductBrandName:
                return GalreTo.Modeler.Package.Resources.Strings.ProductName;
            case __VSHPROPID.VSHPROPID_TypeGuid:
                return this.ItemTypeGuid;
            case __VSHPROPID.VSHPROPID_NextSibling:
            case __VSHPROPID.VSHPROPID_NextVisibleSibling:
            {
                CfxNode nextNode = this.NextSiblingNode;
                if (nextNode != null)
                {
                    // A node that names itself as its own sibling, parent or first child would
                    // make a walk of the hierarchy loop on the same item, so these cases throw an
                    // internal exception carrying the Id and Url.
                    if (nextNode.Id == this.Id)
                    {
                        throw new CodeFluentInternalException("Id:" + this.Id + " url:" + this.Url);
                    }
                    return this.NextSiblingNode.Id;
                }
                // uint.MaxValue is the shell's nil item id and tells the caller that no further
                // sibling exists.
                return uint.MaxValue;
            }
            case __VSHPROPID.VSHPROPID_Parent:
            {
                if (this.ParentNode != null)
                {
                    if (this.ParentNode.Id == this.Id)
                    {
                        throw new CodeFluentInternalException("Id:" + this.Id + " url:" + this.Url);
                    }
                    return this.ParentNode.Id;
                }
                break;
            }
            case __VSHPROPID.VSHPROPID_FirstChild:
            case __VSHPROPID.VSHPROPID_FirstVisibleChild:
            {
                if (this.ChildNodes.Count > 0)
                {
                    if (this.ChildNodes[0].Id == this.Id)
                    {
                        throw new CodeFluentInternalException("Id:" + this.Id + " url:" + this.Url);
                    }
                    return this.ChildNodes[0].Id;
                }
                break;
            }
            }
            return this.Properties.GetValue(propertyId, defaultValue);
        }

        #region Automation

        public virtual object GetAutomationObject()
        {
            // The automation item is created on first request and then the same instance is
            // returned every time.
            if (this._automationProject == null)
            {
                this._automationProject = new CfxAutomationItem(this);
            }
            return this._automationProject;
        }

        #endregion

        /// <summary>
        /// Property pages to show in the property window for a specific node.
        /// </summary>
        public virtual Guid[] PropertyPages
        {
            get { return null; }
        }

        /// <summary>
        /// The object to show with a special editor for a specific node.
        /// </summary>
        public virtual object Browser
        {
            get { return null; }
        }

        public CfxProjectNode ProjectNode
        {
            get
            {
                // _projectNode is set in the constructor, to this node for the root; the cast
                // covers reads made before that assignment and throws InvalidCastException on a
                // node that is not a project node.
                if (_projectNode == null)
                {
                    return (CfxProjectNode)this;
                }
                return _projectNode;
            }
        }

        public virtual void Close()
        {
            this.Dispose(true);
        }

        internal Dictionary<string, CfxNode> GetAllNodes()
        {
            Dictionary<string, CfxNode> dict = new Dictionary<string, CfxNode>();
            // Keys are Urls and Dictionary.Add throws ArgumentException on a repeated key, so two
            // nodes with the same Url anywhere in the subtree make this call fail. This node
            // itself is left out.
            foreach (CfxNode node in this.ChildNodes)
            {
                dict.Add(node.Url, node);
                foreach (KeyValuePair<string, CfxNode> pair in node.GetAllNodes())
                {
                    dict.Add(pair.Key, pair.Value);
                }
            }
            return dict;
        }

        /// <summary>
        /// Get the SCC nodes.
        /// </summary>
        public virtual IEnumerable<CfxNode> GetSccNodes()
        {
            yield break;
        }

        #region Command IOleCommandTarget

        int IOleCommandTarget.Exec(ref Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            try
            {
                // Only F1 help in the Std97 group is handled here; every other command returns
                // OLECMDERR_E_NOTSUPPORTED, and an exception becomes a failure code instead of
                // crossing the COM boundary.
                return ExecuteCommand(pguidCmdGroup, nCmdID, nCmdexecopt);
            }
            catch (Exception e)
            {
                Tracer.TraceRanges.Trace(TraceLevel.Ranges, "Exception e:" + e);
                return VsUtilities.ReturnFail(TraceLevel.Ranges);
            }
        }

        int IOleCommandTarget.QueryStatus(ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
        {
            try
            {
                // One text slot is shared by every command and every selected node: whichever
                // QueryNodeCommandStatus call sets it last wins.
                string newText = null;

                if (prgCmds != null && prgCmds.Length > 0)
                {
                    for (int  cmd = 0; cmd < prgCmds.Length; cmd++)
                    {
                        // The CommandStatus bits match the OLECMDF values, so the cast to uint can
                        // be stored as cmdf directly.
                        prgCmds[cmd].cmdf = (uint)QueryCommandStatus(pguidCmdGroup, prgCmds[cmd].cmdID, ref newText);
                    }
                }
                if (newText != null)
                {
                    Utilities.OLECMDTEXT.OLECMDTEXTF textFlags = Utilities.OLECMDTEXT.GetFlags(pCmdText);
                    // The text is written only when the caller asked for the command name.
                    if (textFlags == Utilities.OLECMDTEXT.OLECMDTEXTF.OLECMDTEXTF_NAME)
                    {
                        Utilities.OLECMDTEXT.SetText(pCmdText, newText);
                    }
                }

                if (prgCmds != null && MustTraceCommand(pguidCmdGroup, prgCmds[0].cmdID, prgCmds[0].cmdf))
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Ranges, "IOCT:" + CfxNode.TraceCommands(this.ProjectNode, pguidCmdGroup, prgCmds));
                }

                return VSConstants.S_OK;
            }
            catch (Exception e)
            {
                Tracer.TraceRanges.Trace(TraceLevel.Ranges, "Exception e:" + e);
                return VsUtilities.ReturnFail(TraceLevel.Ranges);
            }
        }

        #endregion

        #region F1 Help Command Handling

        protected static bool MustTraceCommand(Guid cmdGroup, uint cmdId, uint cmdf)
        {
            bool trace;
            // A per-id flag from _tracedCommands wins over the group. After that the package group
            // is traced and, since GetCommandSetLevel returns 1 to 3, every other group is not.
            // For example id 377 is traced in any group, while an unlisted Std97 command is not.
            if (_tracedCommands.TryGetValue(cmdId, out trace))
            {
                return trace;
            }
            if (cmdGroup == Constants.GuidPackageCmdSet)
            {
                return true;
            }
            if (CfxNode.GetCommandSetLevel(cmdGroup) > 0)
            {
                return false;
            }
            return true;
        }

        public virtual void F1Help()
        {
        }

        public void F1HelpWithoutContext()
        {
            Tracer.TraceRanges.Trace(TraceLevel.Design, "");
            IVsMonitorSelection monitorSelection = (IVsMonitorSelection)this.ProjectNode.Site.GetService(typeof(SVsShellMonitorSelection));
            IVsMultiItemSelect multiItemSelect;
            IntPtr hierPtr, containerPtr;
            uint itemid;
            // Of the returned pointers, only the selection container is used here, and it is
            // released in the finally block below.
            monitorSelection.GetCurrentSelection(out hierPtr, out itemid, out multiItemSelect, out containerPtr);
            if (containerPtr != IntPtr.Zero)
            {
                try
                {
                    ISelectionContainer selectionContainer = Marshal.GetObjectForIUnknown(containerPtr) as ISelectionContainer;
                    if (selectionContainer != null)
                    {
                        uint itemsCount;
                        selectionContainer.CountObjects(/*GETOBJS_SELECTED*/0x00000002, out itemsCount);
                        // Help is shown only when exactly one object is selected; zero or several
                        // selected objects produce no help.
                        if (itemsCount == 1)
                        {
                            object[] objects = new object[1];
                            selectionContainer.GetObjects(/*GETOBJS_SELECTED*/0x00000002, 1, objects);
                            // A wrapped component is unwrapped so that ShowHelp receives the
                            // underlying component rather than its wrapper.
                            IComponentWrapper componentWrapper = objects[0] as IComponentWrapper;
                            if (componentWrapper != null)
                            {
                                objects[0] = componentWrapper.Component;
                            }
                            Tracer.TraceRanges.Trace(TraceLevel.Design, "obj:" + objects[0]);
                            ProjectNode.ShowHelp(objects[0]);
                        }
                    }
                }
                finally
                {
                    Marshal.Release(containerPtr);
                }
            }
        }

        private int ExecuteCommand(Guid commandSet, uint cmdId, uint options)
        {
            if (commandSet == VsMenus.guidStandardCommandSet97 && cmdId == (uint)VSConstants.VSStd97CmdID.F1Help)
            {
                this.F1HelpWithoutContext();
                // S_FALSE is returned after help is shown.
                return VSConstants.S_FALSE;
            }
            return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
        }

        public virtual int ExecuteNodeCommand(Guid commandSet, uint cmdId, uint options)
        {
            // Like the hierarchy property lookups, a node whose parent has its own Id is refused
            // with an internal exception before any command runs.
            if (this.ParentNode != null && this.ParentNode.Id == this.Id)
            {
                throw new CodeFluentInternalException("Id:" + this.Id + " url:" + this.Url);
            }
            if (commandSet == VsMenus.guidStandardCommandSet97)
            {
                VSConstants.VSStd97CmdID cmd = (VSConstants.VSStd97CmdID)cmdId;
                switch (cmd)
                {
                case VSConstants.VSStd97CmdID.F1Help:
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Design, "Help on node url:" + this.Url);
                    this.F1Help();
                    return VSConstants.S_OK;
                }
                }
            }
            if (commandSet == VsMenus.guidVsUIHierarchyWindowCmds)
            {
                VSConstants.VsUIHierarchyWindowCmdIds id = (VSConstants.VsUIHierarchyWindowCmdIds)cmdId;
                switch (id)
                {
                case VSConstants.VsUIHierarchyWindowCmdIds.UIHWCMDID_DoubleClick:
                case VSConstants.VsUIHierarchyWindowCmdIds.UIHWCMDID_EnterKey:
                    // Double-click and Enter both run DoDefaultAction, which in the base class
                    // toggles expansion for nodes that have children.
                    this.DoDefaultAction();
                    return VSConstants.S_FALSE;
                }
            }
            if (commandSet == Constants.GuidPackageCmdSet)
            {
                switch (cmdId)
                {
                case 0x201Eu:
                    // Opens the model grid with only this node in it.
                    this.ProjectNode.ShowModelGridToolWindow(new [] { this });
                    break;
                }
            }
            return (int)Microsoft.VisualStudio.OLE.Interop.Constants.OLECMDERR_E_NOTSUPPORTED;
        }

        /// <summary>
        /// Activate the node.
        /// </summary>
        /// <remarks>
        /// By defaut expand or collapse the node if it can be expanded.
        /// </remarks>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Can have a version number and be a long operation")]
        public virtual void DoDefaultAction()
        {
            // A node without children does nothing on its default action.
            if (this.ChildNodes.Count > 0)
            {
                this.ExpandOrCollapse();
            }
        }

        /// <summary>
        /// Open the editor for this node.
        /// </summary>
        public virtual void OpenEditor()
        {
            // With the base EditorTypeGuid and LogicalViewGuid, both Guid.Empty, the editor is
            // opened with empty guids unless a subclass overrides them.
            this.OpenEditor(this.EditorTypeGuid);
        }

        /// <summary>
        /// Open the editor for this node.
        /// </summary>
        public void OpenEditor(Guid editorType)
        {
            this.OpenEditor(editorType, this.LogicalViewGuid);
        }

        /// <summary>
        /// Before the frame are visible a last message is pass to initialize it.
        /// </summary>
        /// <param name="editorType">The guid of the editor type.</param>
        /// <param name="logicalViewType">The guid of the logical view type.</param>
        /// <param name="frame">The initialized frame.</param>
        protected virtual void OnOpenEditor(Guid editorType, Guid logicalViewType, IVsWindowFrame frame)
        {
        }

        /// <summary>
        /// Open the editor for the specified node.
        /// </summary>
        public virtual void OpenEditor(Guid editorType, Guid logicalViewType)
        {
            // The editor is opened inside RunWithoutModelPartChanges, and OnOpenEditor is passed
            // along so a subclass can set up the frame before it becomes visible.
            this.ProjectNode.RunWithoutModelPartChanges(delegate
            {
                VsUtilities.OpenEditor(this.ProjectNode.OleSite, this.ProjectNode, this.Id, Url, editorType, logicalViewType, OnOpenEditor);
            });
        }

        #region CommandStatus

        internal static string TraceCommand(Guid cmdGroup, uint cmdId)
        {
            string name;
            // Groups not in _commandSets are shown by their guid string.
            if (!_commandSets.TryGetValue(cmdGroup, out name))
            {
                name = cmdGroup.ToString();
            }
            return "G:" + name + " C:" + CfxNode.TraceCommandName(cmdGroup, cmdId);
        }

        /// <summary>
        /// Get the level to trace the command set group.
        /// </summary>
        /// <returns>
        /// 1: standard Visual Studio command groups.
        /// 2: unknown command groups.
        /// 3: other known command groups.
        /// </returns>
        internal static int GetCommandSetLevel(Guid cmdGroup)
        {
            // The four standard shell groups are tested first and give 1. Any other guid gives 2
            // when it is missing from _commandSets and 3 when it is listed there.
            if (cmdGroup == VsMenus.guidStandardCommandSet2K)
            {
                return 1;
            }
            if (cmdGroup == VsMenus.guidStandardCommandSet97)
            {
                return 1;
            }
            if (cmdGroup == VsMenus.guidVsUIHierarchyWindowCmds)
            {
                return 1;
            }
            if (cmdGroup == VsMenus.guidSHLMainMenu)
            {
                return 1;
            }
            string name;
            if (!_commandSets.TryGetValue(cmdGroup, out name))
            {
                return 2;
            }
            return 3;
        }

        internal static string TraceCommandName(Guid cmdGroup, uint cmdId)
        {
            if (cmdGroup == VsMenus.guidStandardCommandSet2K)
            {
                return ((VSConstants.VSStd2KCmdID)cmdId).ToString();
            }
            if (cmdGroup == VsMenus.guidStandardCommandSet97)
            {
                return ((VSConstants.VSStd97CmdID)cmdId).ToString();
            }
            if (cmdGroup == VsMenus.guidVsUIHierarchyWindowCmds)
            {
                return ((VSConstants.VsUIHierarchyWindowCmdIds)cmdId).ToString();
            }
            // Ids of other groups are shown as decimal, then hex padded to four digits: 8222
            // becomes "8222/x201e".
            return cmdId + "/x" + cmdId.ToString("x4");
        }

        internal static string TraceCommandText(CfxProjectNode projectNode, Guid cmdGroup, uint cmdId)
        {
            string traceCmdName = "";
            if (CfxNode._traceCommandTextService == null && projectNode != null)
            {
                CfxNode._traceCommandTextService = projectNode.Site.GetService(typeof(SVsCmdNameMapping)) as IVsCmdNameMapping;
            }
            // If the name-mapping service cannot be found, the empty string above is returned.
            if (CfxNode._traceCommandTextService != null)
            {
                CfxNode._traceCommandTextService.MapGUIDIDToName(ref cmdGroup, cmdId, 0, out traceCmdName);
            }
            return traceCmdName;
        }

        internal static string TraceCommands(CfxProjectNode projectNode, Guid cmdGroup, OLECMD[] prgCmds)
        {
            string setName;
            if (!_commandSets.TryGetValue(cmdGroup, out setName))
            {
                setName = cmdGroup.ToString();
            }
            string traceCmd = "G:" + setName;
            if (prgCmds != null && prgCmds.Length > 0)
            {
                // Each command adds its name, its text from the shell and its status flags, so a
                // cmdf of 3 is shown as "Supported, Enabled".
                foreach (OLECMD prgCmd in prgCmds)
                {
                    traceCmd += " C:" + CfxNode.TraceCommandName(cmdGroup, prgCmd.cmdID);
                    traceCmd += " (" + CfxNode.TraceCommandText(projectNode, cmdGroup, prgCmd.cmdID) + ") ";
                    traceCmd += " > " + (CommandStatus)prgCmd.cmdf;
                }
            }
            return traceCmd;
        }

        #endregion

        #region Commands Query

        /// <summary>
        /// Status for the commands.
        /// </summary>
        [Flags]
        public enum CommandStatus
        {
            /// <summary>
            /// Command not supported.
            /// </summary>
            NotSupported = 0,
            /// <summary>
            /// Command is supported.
            /// </summary>
            Supported = 1,
            /// <summary>
            /// Command can be executed.
            /// </summary>
            Enabled = 2,
            /// <summary>
            /// The remaining members keep the OLECMDF bit values (4, 8, 16, 32) so the enum can be
            /// cast to and from cmdf without conversion.
            /// </summary>
            Latched = 4,
            Ninched = 8,
            Invisible = 16,
            DefHideOnContextMenu = 32
        }

        public virtual CommandStatus QueryMultipleNodeCommandStatus(Guid commandSet, uint id, ref string newText)
        {
            return CommandStatus.NotSupported;
        }

        /// <summary>
        /// Override this method to implement an other command behavior.
        /// </summary>
        public virtual CommandStatus QueryNodeCommandStatus(Guid commandSet, uint id, ref string newText)
        {
            return CommandStatus.NotSupported;
        }

        /// <summary>
        /// Aggregates status across every selected node, not just this one. Supported is set if any
        /// node supports the command, and Invisible if any node hides it. Enabled is kept only when
        /// every selected node enables the command and at least one supports it. Latched is
        /// cleared whenever any node reports it.
        /// </summary>
        private CommandStatus QueryCommandStatus(Guid commandSet, uint id, ref string newText)
        {
            // Starting from Enabled lets each node only take Enabled away. Example: A reports
            // Supported | Enabled and B reports Supported, which gives Supported. With no selected
            // nodes Supported is never set, so the final line clears Enabled and NotSupported (0)
            // is returned.
            CommandStatus returnState = CommandStatus.Enabled;
            foreach (CfxNode node in this.ProjectNode.GetSelectedNodes())
            {
                CommandStatus selectedState = node.QueryNodeCommandStatus(commandSet, id, ref newText);
                if ((selectedState & CommandStatus.Supported) == CommandStatus.Supported)
                {
                    returnState |= CommandStatus.Supported;
                }
                if ((selectedState & CommandStatus.Enabled) != CommandStatus.Enabled)
                {
                    returnState &= ~CommandStatus.Enabled;
                }
                if ((selectedState & CommandStatus.Invisible) == CommandStatus.Invisible)
                {
                    returnState |= CommandStatus.Invisible;
                }
                if ((selectedState & CommandStatus.Latched) == CommandStatus.Latched)
                {
                    returnState &= ~CommandStatus.Latched;
                }
            }
            // Enabled is only returned together with Supported.
            return (returnState & CommandStatus.Supported) == CommandStatus.Supported ? returnState : returnState & ~CommandStatus.Enabled;
        }

        #endregion
        #region Commands Action

        public void Select()
        {
            VsUtilities.SelectItem(this.ProjectNode.Site, this.ProjectNode, this.Id);
        }

        public __VSHIERARCHYITEMSTATE State
        {
            get
            {
                return VsUtilities.GetItemState(this.ProjectNode.Site, this.ProjectNode, this.Id);
            }
        }
        #endregion
        #endregion
        #region -- Add/Rename/Restore --

        /// <summary>
        /// Add item to the project node (base is on the templateFilePath).
        /// </summary>
        public virtual VSADDRESULT AddNewItem(string templateFilePath, string name)
        {
            // The base class checks its arguments and then reports failure; subclasses that
            // support adding items override this.
            if (templateFilePath == null)
            {
                throw new ArgumentNullException("templateFilePath");
            }
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            return VSADDRESULT.ADDRESULT_Failure;
        }

        public virtual VSADDRESULT AddExistingItem(string filePath)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }
            return VSADDRESULT.ADDRESULT_Failure;
        }

        protected virtual string ProcessReplacement(string templateFilePath, string filePath, string text, string name, string defaultNamespace)
        {
            // Only the $Name$ token is replaced; the template path, file path and default
            // namespace are not used by the base version.
            return GalreTo.Modeler.Utilities.StringUtilities.Replace(text, "$Name$", name, true);
        }

        #region Load

        public virtual void Load(bool refresh)
        {
        }

        public void Reload()
        {
            // Reload is Load with refresh set; in the base class Load does nothing.
            Load(true);
        }

        #endregion
        #region Delete

        public virtual void Delete(bool allowUi)
        {
            // The base version ignores allowUi and removes the node without asking.
            Remove();
        }

        public virtual bool ShowStandardDeleteMessages
        {
            get { return true; }
        }

        #endregion
        #region Rename

        public virtual void RenameChildNode(string oldUrl, CfxNode node)
        {
            // Unchanged Urls return at once, so no rename events are sent.
            if (oldUrl == node.Url)
            {
                return;
            }
            // Only a CfxResourceNode parent tells the document tracker. Every parent renames the
            // open document and then sends Name and Caption changes for the child, reading
            // node.Url, which the caller must already have updated.
            if (this is CfxResourceNode)
            {
                ProjectNode.DocumentTracker.OnFileRenamed(oldUrl, node.Url, 0);
            }
            VsUtilities.RenameDocument(this.ProjectNode.Site, oldUrl, node.Url, node.Id);
            node.NotifyPropertyChanged(__VSHPROPID.VSHPROPID_Name);
            node.NotifyPropertyChanged(__VSHPROPID.VSHPROPID_Caption);
        }

        protected virtual string ValidateNewName(string name)
        {
            // A null return means the name is accepted; any string is the error text that
            // InternalRename shows.
            name = ConvertUtilities.Nullify(name, /*trim*/true);
            if (String.IsNullOrEmpty(name))
            {
                return "Name cannot be empty or void.";
            }
            return null;
        }

        internal void InternalRename(string name)
        {
            this.InternalRename(name, /*validate*/ true);
        }

        internal void InternalRename(string name, bool validate)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            // The comparison is case-sensitive, so renaming "Order" to "order" still goes through
            // the steps below.
            if (this.Name == name)
            {
                return;
            }
            string error;
            if (validate)
            {
                error = ValidateNewName(name);
                if (error != null)
                {
                    VsUtilities.ShowErrorMessageBox(this.ProjectNode.Site, "Error", "Invalid name '" + name + "': " + error );
                    return;
                }
            }
            string oldUrl = Url;
            string newUrlRef = oldUrl;
            // Rename may change the Name and may set a new Url through the ref argument. A false
            // return stops the rename with Url and AllNodes untouched.
            if (!this.Rename(name, ref newUrlRef))
            {
                return;
            }
            // When Rename supplies a new Url, that Url is adopted. Otherwise a child recomputes
            // its synthetic Url: renaming "Old" to "New" under parent P turns P plus U+00A0 plus
            // "Old" into P plus U+00A0 plus "New". A root keeps its Url.
            if (newUrlRef != null && (newUrlRef != oldUrl))
            {
                // Url must be updated before RenameChildNode, because that method compares the old
                // Url with node.Url and renames the document to it.
                this.Url = newUrlRef;
                if (this.ParentNode != null)
                {
                    this.ParentNode.RenameChildNode(oldUrl, this);
                }
            }
            else if (this.ParentNode != null)
            {
                this.Url = GetUrl(this.ParentNode, this.Name);
                this.ParentNode.RenameChildNode(oldUrl, this);
            }
            // AllNodes is re-keyed from the old Url even when the Url did not change; then only
            // the caption is redrawn.
            this.ProjectNode.AllNodes.Rename(oldUrl, this);
            ReDraw(RedrawOptions.Caption);
        }

        private static string GetUrl(CfxNode parentNode, string name)
        {
            // The U+00A0 separator joins the parent's Url and the child name into one key for
            // nodes without a physical file.
            return parentNode.Url + '\xA0' + name;
        }

        public virtual bool Rename(string name, ref string url)
        {
            // The base class renames in memory only: it leaves the Url argument as it is and
            // always succeeds, so InternalRename takes the synthetic-Url branch.
            this.Name = name;
            return true;
        }

        public virtual bool CanRename(bool allowUi)
        {
            return true;
        }

        #endregion
        #region Remove

        public virtual bool CanDelete(bool allowUi)
        {
            return true;
        }

        public virtual void Remove()
        {
            // Children are removed first, then this node is taken out of its parent's collection,
            // then it is disposed.
            this.ChildNodes.RemoveAll();
            if (this.ParentNode != null)
            {
                this.ParentNode.ChildNodes.Remove(this);
            }
            this.Dispose(true);
        }

        public virtual bool CanRemove(bool allowUi)
        {
            return false;
        }

        #endregion
        #endregion
        #region -- Save --

        public static bool SaveNode(CfxNode node, VSSAVEFLAGS flags, string filePath, IntPtr docData)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
            // Nodes that implement ISaveIgnoreUrls add their extra Urls, so file-change events for
            // those files are suspended along with the node's own Url while Save runs.
            List<string> ignoreUrls = new List<string>();
            ISaveIgnoreUrls ignore = node as ISaveIgnoreUrls;
            if (ignore != null)
            {
                ignoreUrls.AddRange(ignore.Urls);
            }
            bool ret = false;
            // The result is captured through the closure; if the action throws, the exception
            // passes through RunWithoutFileChanges after its counter is restored.
            node.RunWithoutFileChanges(delegate
            {
                ret = node.Save(flags, filePath, docData);
            }, ignoreUrls.ToArray());
            return ret;
        }

        protected virtual bool Save(VSSAVEFLAGS flags, string filePath, IntPtr docData)
        {
            return true;
        }

        #endregion

        #region Query services

        /// <summary>
        /// Ask the IVsQueryEditQuerySave if this url can be edited.
        /// </summary>
        /// <remarks>
        /// If allowUi is true and the url cannot be edited, an error message is showed to the user.
        /// </remarks>
        public static bool CanEdit(System.IServiceProvider site, string url, bool allowUi)
        {
            return CanEdit(site, url, allowUi, tagVSQueryEditFlags.QEF_AllowInMemoryEdits);
        }

        /// <summary>
        /// Ask the IVsQueryEditQuerySave if this url can be edited.
        /// </summary>
        /// <remarks>
        /// If allowUi is true and the url cannot be edited, an error message is showed to the user.
        /// </remarks>
        public static bool CanEdit(System.IServiceProvider site, string url, bool allowUi, tagVSQueryEditFlags flags)
        {
            if (site == null)
            {
                throw new ArgumentNullException("site");
            }
            if (url == null)
            {
                throw new ArgumentNullException("url");
            }

            // When the query-edit service cannot be found, editing is allowed.
            bool ret = true;

            IVsQueryEditQuerySave2 queryEditQuerySave = site.GetService(typeof(SVsQueryEditQuerySave)) as IVsQueryEditQuerySave2;
            if (queryEditQuerySave != null)
            {
                tagVSQueryEditFlags localFlags = flags;
                // Without UI the query runs silently. Outside design mode it only reports, so
                // files are not checked out there.
                if (!allowUi)
                {
                    localFlags |= tagVSQueryEditFlags.QEF_SilentMode;
                }
                if (!VsUtilities.IsVisualStudioInDesignMode(site))
                {
                    localFlags |= tagVSQueryEditFlags.QEF_ReportOnly;
                }

                uint qerEditVerdict, qerMoreInfo;
                int hr = queryEditQuerySave.QueryEditFiles((uint) localFlags, 1, new string[] { url }, new uint[1], new VSQEQS_FILE_ATTRIBUTE_DATA[1], out qerEditVerdict, out qerMoreInfo);

                tagVSQueryEditResult qer = (tagVSQueryEditResult)qerEditVerdict;

                Tracer.TraceRanges.Trace(TraceLevel.TraceRunResolution, "qer:" + qer + " hr:0x" + hr.ToString("X8"));

                // A failed HRESULT or any verdict other than QER_EditOK refuses the edit; the
                // message box appears only when UI is allowed and no automation call is running.
                if (VsUtilities.Failed(hr) || (qer != tagVSQueryEditResult.QER_EditOK))
                {
                    if (allowUi && !VsUtilities.IsInAutomationFunction(site))
                    {
                        VsUtilities.ShowErrorMessageBox(site, null, GalreTo.Modeler.Package.Resources.Strings.CancelQueryEdit);                    
                    }
                    ret = false;
                }
            }
            Tracer.TraceRanges.Trace(TraceLevel.TraceRunResolution, "ret:" + ret + " allowUI:" + allowUi + " url:'" + url + "' qef:" + queryEditQuerySave);
            return ret;
        }

        /// <summary>
        /// Ask the IVsQueryEditQuerySave if this url can be edited.
        /// </summary>
        /// <remarks>
        /// If allowUi is true and the url cannot be edited, an error message is showed to the user.
        /// </remarks>
        public virtual bool CanEdit(bool allowUi)
        {
            return CanEdit(ProjectNode.Site, this.Url, allowUi);
        }

        public static bool CanSave(System.IServiceProvider site, string url, bool allowUi)
        {
            // Unlike CanEdit, site and url are not checked for null, and a missing service allows
            // the save.
            bool ret = true;

            IVsQueryEditQuerySave2 queryEditQuerySave = site.GetService(typeof(SVsQueryEditQuerySave)) as IVsQueryEditQuerySave2;
            if (queryEditQuerySave != null)
            {
                uint pdwQSResult;
                int hr = queryEditQuerySave.QuerySaveFile(
                                            url,
                                            0,
                                            null,
                                            out pdwQSResult);

                tagVSQuerySaveResult qsResult = (tagVSQuerySaveResult) pdwQSResult;

                // Only a failed HRESULT or a result other than QSR_SaveOK or
                // QSR_NoSave_UserCanceled gives false, so a cancel by the user still returns true.
                if (VsUtilities.Failed(hr) || ((qsResult != tagVSQuerySaveResult.QSR_NoSave_UserCanceled) && (qsResult != tagVSQuerySaveResult.QSR_SaveOK)))
                {
                    // inform the user if we are in UI mode
                    if (allowUi && !VsUtilities.IsInAutomationFunction(site))
                    {
                        VsUtilities.ShowErrorMessageBox(site, null, GalreTo.Modeler.Package.Resources.Strings.CancelQueryEdit);
                    }
                    ret = false;
                }
            }
            Tracer.TraceRanges.Trace(TraceLevel.TraceRunResolution, "ret:" + ret + " allowUI:" + allowUi + " url:" + url);
            return ret;
        }

        public virtual bool CanSave(bool allowUi)
        {
            return CanSave(ProjectNode.Site, this.Url, allowUi);
        }

        #endregion

        public virtual int CompareTo(CfxNode other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }
            // Siblings are ordered by SortOrder alone, so two nodes with equal SortOrder compare
            // as 0 whatever their names.
            return SortOrder.CompareTo(other.SortOrder);
        }

        #region IComparable Members

        int IComparable.CompareTo(object obj)
        {
            CfxNode node = obj as CfxNode;
            if (node == null)
            {
                // Null or any object that is not a CfxNode throws here instead of being ordered.
                throw new ArgumentException();
            }
            return CompareTo(node);
        }

        #endregion

        /// <summary>
        /// Tag the node as dirty.
        /// </summary>
        internal void NotifyDocumentIsDirty()
        {
            // Marks the document for this node's DocCookie as dirty in the shell. A failing
            // HRESULT becomes an exception through ThrowOnFailure and is traced and swallowed like
            // any other, so callers never see an error.
            try
            {
                IVsUIShell uiShell = (IVsUIShell)this.ProjectNode.Site.GetService(typeof(SVsUIShell));
                int hr = uiShell.UpdateDocDataIsDirtyFeedback(this.DocCookie, 1 /*fDirty*/);
                Tracer.TraceRanges.Trace(TraceLevel.TraceRunResolution, "NotifyDocumentChanged cookie:" + this.DocCookie + " NotifyDocumentChanged hr:" + hr.ToString("X8"));
                VsUtilities.ThrowOnFailure(hr);
            }
            catch (Exception e)
            {
                Tracer.TraceRanges.Trace(TraceLevel.TraceRunResolution, "NotifyDocumentChanged e:" + e);
            }
        }

        /// <summary>
        /// Give a chance to the node to accept dropping a table.
        /// </summary>
        public virtual bool CanDropTable
        {
            get
            {
                return false;
            }
        }

        #region IDisposable
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated calls, from Close, Remove or Dispose, do nothing after the
            // first.
            if (_disposed)
            {
                return;
            }
            _disposed = true;
        }

        public void Dispose()
        {
            // Close calls Dispose(true) directly as well, so the node can be reached through
            // either path with the same result.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        private readonly CfxProjectNode _projectNode;
        private bool _disposed;
        private readonly ItemOleServiceProvider _itemOleServiceProvider;
        private CfxAutomationItem _automationProject;

        #region Source control

        public virtual Microsoft.VisualStudio.OLE.Interop.IDataObject DragDropInfo
        {
            get
            {
                return null;
            }
        }

        public virtual DragDropEffects DragDropEffects
        {
            get
            {
                return DragDropEffects.None;
            }
        }

        #endregion

        #region Icons

        #endregion
        /// <summary>
        /// Counter read by IgnoreFileChanges and changed only through Interlocked calls, so nested
        /// or concurrent RunWithoutFileChanges calls keep an exact count.
        /// </summary>
        private int _ignoreFileChanges;
    }
}
