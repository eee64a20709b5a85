/*
 * Exposes the modeler's project hierarchy to the Visual Studio automation model (EnvDTE) by
 * wrapping the project node and its child nodes in COM-visible adapter objects. A project wrapper
 * owns one globals object and, on each request, builds an item collection or a property
 * collection. An item collection reads the children of one parent node live and hands back each
 * child's own automation object, so browsing goes from project to items and back down the tree. A
 * property collection is built by reflection over the wrapped node's public properties, and each
 * property reads or writes the node through its PropertyInfo. Many members that touch the
 * underlying node report any exception to the runtime exception handler and then rethrow it, so
 * callers still see the failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio;

namespace GalreTo.Modeler.Package.Automation
{
    /// <summary>
    /// Globals object for one automation project. DTE and Parent both come from the owning project,
    /// while variable lookups report no variables and writes are discarded, so automation clients
    /// see an empty, non-persistent variable store.
    /// </summary>
    [ComVisible(true), CLSCompliant(false)]
    public class CfxAutomationGlobals : Globals
    {
        internal CfxAutomationGlobals(CfxAutomationProject project)
        {
            Project = project;
        }

        public CfxAutomationProject Project { get; private set; }

        public DTE DTE
        {
            get
            {
                return Project.DTE;
            }
        }

        public object Parent
        {
            get
            {
                return Project;
            }
        }

        public object VariableNames
        {
            get
            {
                return null;
            }
        }

        public bool get_VariableExists(string name)
        {
            return false;
        }

        public bool get_VariablePersists(string name)
        {
            return false;
        }

        public void set_VariablePersists(string variableName, bool pVal)
        {
        }

        public object this[string variableName]
        {
            get
            {
                return null;
            }
            set
            {
            }
        }

        /// <summary>
        /// The explicit interface members route through the indexer, so both access paths always
        /// behave the same way.
        /// </summary>
        object Globals.get_VariableValue(string e)
        {
            return this[e];
        }

        void Globals.set_VariableValue(string e, object f)
        {
            this[e] = f;
        }
    }

    /// <summary>
    /// Wraps one CfxNode as an EnvDTE ProjectItem. Its containing project, configuration manager
    /// and DTE are all reached through the node's project node's automation object, which is
    /// fetched again on every access rather than cached here.
    /// </summary>
    [ComVisible(true), CLSCompliant(false)]
    public class CfxAutomationItem : ProjectItem
    {
        internal CfxAutomationItem(CfxNode node)
        {
            Node = node;
        }

        public CfxNode Node { get; private set; }

        public ProjectItems Collection
        {
            get
            {
                return null;
            }
        }

        public ConfigurationManager ConfigurationManager
        {
            get
            {
                // Delegates to the containing project, which creates the configuration manager
                // lazily and caches it.
                return ContainingProject.ConfigurationManager;
            }
        }

        public Project ContainingProject
        {
            get
            {
                // The cast relies on the project node's automation object implementing EnvDTE
                // Project, as CfxAutomationProject does; any other object makes this throw
                // InvalidCastException.
                return (Project)Node.ProjectNode.GetAutomationObject();
            }
        }

        public DTE DTE
        {
            get
            {
                return ContainingProject.DTE;
            }
        }

        public virtual void Delete()
        {
            try
            {
                Node.Delete(true);
            }
            catch (Exception e)
            {
                // Failures are reported to the runtime handler, and the bare throw keeps the
                // original stack trace for the automation caller.
                GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        public virtual Document Document
        {
            get
            {
                return null;
            }
        }

        public virtual void ExpandView()
        {
        }

        public virtual string ExtenderCATID
        {
            get
            {
                return string.Empty;
            }
        }

        public virtual object ExtenderNames
        {
            get
            {
                return null;
            }
        }

        public virtual FileCodeModel FileCodeModel
        {
            get
            {
                return null;
            }
        }

        public virtual short FileCount
        {
            get
            {
                // Only file-based nodes count as having a file, which matches get_FileNames
                // returning an empty string for every other node.
                return (short)(Node is CfxFileBasedNode ? 1 : 0);
            }
        }

        public virtual bool IsDirty
        {
            get
            {
                try
                {
                    return Node.IsDirty;
                }
                catch (Exception e)
                {
                    GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                    throw;
                }
            }
            set
            {
            }
        }

        public virtual string Kind
        {
            get
            {
                // Reads the node's hierarchy type GUID, with Guid.Empty passed as the fallback,
                // and formats it in the braced "B" form that automation Kind values use.
                return Node.GetPropertyValue<Guid>(__VSHPROPID.VSHPROPID_TypeGuid, Guid.Empty).ToString("B");
            }
        }

        public virtual string Name
        {
            get
            {
                // The caption shown in the hierarchy doubles as the item name; renaming goes
                // through InternalRename so the node handles the change itself.
                return Node.Caption;
            }
            set
            {
                Node.InternalRename(value);
            }
        }

        public object Object
        {
            get
            {
                // Hands out the raw node so automation clients can reach CfxNode members that the
                // ProjectItem interface does not expose.
                return Node;
            }
        }

        public virtual Window Open(string viewKind)
        {
            return null;
        }

        public virtual ProjectItems ProjectItems
        {
            get
            {
                // A new collection is built on every access; it reads Node.ChildNodes live, so it
                // always reflects the node's current children.
                return new CfxAutomationProjectItems(Node.ProjectNode, Node);
            }
        }

        public virtual Properties Properties
        {
            get
            {
                // Each access builds a new property collection, which runs the reflection scan
                // over the node's type again.
                return new CfxAutomationProperties(this);
            }
        }

        public virtual void Remove()
        {
            Node.Remove();
        }

        public virtual void Save(string fileName)
        {
        }

        public virtual bool SaveAs(string newFileName)
        {
            return false;
        }

        public virtual bool Saved
        {
            get
            {
                // Derived from the node's dirty flag; assigning Saved has no effect.
                return !IsDirty;
            }
            set
            {
            }
        }

        public virtual Project SubProject
        {
            get
            {
                return null;
            }
        }

        public virtual object get_Extender(string extenderName)
        {
            return null;
        }

        /// <summary>
        /// The index is ignored, so every index returns the same Url for a file-based node and an
        /// empty string for any other node.
        /// </summary>
        public virtual string get_FileNames(short index)
        {
            CfxFileBasedNode file = Node as CfxFileBasedNode;
            return (file != null ? file.Url : string.Empty);
        }

        public virtual bool get_IsOpen(string viewKind)
        {
            // The view kind string is converted to a GUID with LOGVIEWID_Primary passed as the
            // default, then the shell is asked whether the node's Url is open in that view; the
            // hierarchy, item id and frame outputs are discarded.
            Guid viewGuid = GalreTo.Runtime.Utilities.ConvertUtilities.ToGuid(viewKind, VSConstants.LOGVIEWID_Primary);
            IVsUIHierarchy hierarchy;
            uint itemId;
            IVsWindowFrame windowFrame;
            return VsShellUtilities.IsDocumentOpen(Node.ProjectNode.Site, Node.Url, viewGuid, out hierarchy, out itemId, out windowFrame);
        }
    }

    /// <summary>
    /// Wraps the CfxProjectNode as an EnvDTE Project. It creates its globals once, caches the
    /// configuration manager after the first successful lookup, and resolves everything else from
    /// the node or its site on each call.
    /// </summary>
    [ComVisible(true), CLSCompliant(false)]
    public class CfxAutomationProject : Project
    {
        /// <summary>
        /// Created once in the constructor, so Globals returns the same instance for the whole life
        /// of the wrapper.
        /// </summary>
        private readonly CfxAutomationGlobals _globals;
        /// <summary>
        /// Stays null until the first ConfigurationManager read; if the extensibility service is
        /// unavailable it stays null and the lookup is retried on the next read.
        /// </summary>
        private ConfigurationManager _configurationManager;

        internal CfxAutomationProject(CfxProjectNode node)
        {
            Node = node;
            _globals = new CfxAutomationGlobals(this);
        }

        public CfxProjectNode Node { get; private set; }

        public CodeModel CodeModel
        {
            get
            {
                return null;
            }
        }

        public Projects Collection
        {
            get
            {
                return null;
            }
        }

        public ConfigurationManager ConfigurationManager
        {
            get
            {
                try
                {
                    if (_configurationManager == null)
                    {
                        // The configuration manager is obtained from the IVsExtensibility service
                        // cast to IVsExtensibility3, passing the project node as hierarchy and
                        // VSITEMID.Nil so the request targets the project itself rather than an
                        // item.
                        IVsExtensibility3 extensibility = Node.Site.GetService(typeof(EnvDTE.IVsExtensibility)) as IVsExtensibility3;
                        if (extensibility != null)
                        {
                            object configMgr;
                            extensibility.GetConfigMgr(Node, (uint)VSConstants.VSITEMID.Nil, out configMgr);
                            _configurationManager = (ConfigurationManager)configMgr;
                        }
                    }
                    return _configurationManager;
                }
                catch (Exception e)
                {
                    GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                    throw;
                }
            }
        }

        public DTE DTE
        {
            get
            {
                // DTE is fetched from the node's site on every access.
                return (DTE)Node.Site.GetService(typeof(DTE));
            }
        }

        public void Delete()
        {
            try
            {
                // Deleting the project removes the node through Remove rather than Delete, the
                // same call that item Remove uses.
                Node.Remove();
            }
            catch (Exception e)
            {
                GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        public string ExtenderCATID
        {
            get
            {
                return string.Empty;
            }
        }

        public object ExtenderNames
        {
            get
            {
                return null;
            }
        }

        public string FileName
        {
            get
            {
                // Normalizes a null Url to an empty string so automation callers never receive
                // null.
                return string.IsNullOrEmpty(Node.Url) ? string.Empty : Node.Url;
            }
        }

        public string FullName
        {
            get
            {
                string file;
                uint format;
                ((IPersistFileFormat)Node).GetCurFile(out file, out format);
                return string.IsNullOrEmpty(file) ? string.Empty : file;
            }
        }

        public Globals Globals
        {
            get
            {
                return _globals;
            }
        }

        public bool IsDirty
        {
            get
            {
                try
                {
                    return Node.IsDirty;
                }
                catch (Exception e)
                {
                    GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                    throw;
                }
            }
            set
            {
            }
        }

        public string Kind
        {
            get
            {
                // Kind is the project GUID in the braced "B" form.
                return Node.ProjectGuid.ToString("B");
            }
        }

        public string Name
        {
            get
            {
                try
                {
                    return string.IsNullOrEmpty(Node.Caption) ? string.Empty : Node.Caption;
                }
                catch (Exception e)
                {
                    GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                    throw;
                }
            }
            set
            {
                try
                {
                    Node.InternalRename(value);
                }
                catch (Exception e)
                {
                    GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                    throw;
                }
            }
        }

        public object Object
        {
            get
            {
                return Node;
            }
        }

        public ProjectItem ParentProjectItem
        {
            get
            {
                return null;
            }
        }

        public ProjectItems ProjectItems
        {
            get
            {
                // The project node acts as both owning project and parent, so the top-level items
                // are the project node's direct children.
                return new CfxAutomationProjectItems(Node, Node);
            }
        }

        public Properties Properties
        {
            get
            {
                return new CfxAutomationProperties(this);
            }
        }

        public void Save(string fileName)
        {
        }

        public void SaveAs(string newFileName)
        {
        }

        public bool Saved
        {
            get
            {
                return !IsDirty;
            }
            set
            {
            }
        }

        public string UniqueName
        {
            get
            {
                try
                {
                    string uniqueName = null;
                    IVsSolution solution = Node.Site.GetService(typeof(IVsSolution)) as IVsSolution;
                    // The solution's return code is passed to ThrowOnFailure so a failing call
                    // surfaces as an exception; when the solution service is missing, uniqueName
                    // stays null and an empty string is returned.
                    if (solution != null)
                        GalreTo.Modeler.Package.Utilities.VsUtilities.ThrowOnFailure(solution.GetUniqueNameOfProject(Node, out uniqueName));
                    if (string.IsNullOrEmpty(uniqueName))
                        return string.Empty;

                    return uniqueName;
                }
                catch (Exception e)
                {
                    GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                    throw;
                }
            }
        }

        public object get_Extender(string extenderName)
        {
            return null;
        }
    }

    /// <summary>
    /// A live view over the children of one parent node. Count, enumeration and Item all read
    /// Parent.ChildNodes on every call, so nothing here goes stale when children are added or
    /// removed.
    /// </summary>
    [ComVisible(true), CLSCompliant(false)]
    public class CfxAutomationProjectItems : ProjectItems, IEnumerable
    {
        internal CfxAutomationProjectItems(CfxProjectNode project, CfxNode parent)
        {
            Parent = parent;
            Project = project;
        }

        public CfxProjectNode Project { get; private set; }

        public CfxNode Parent { get; private set; }

        public virtual ProjectItem AddFolder(string name, string kind)
        {
            try
            {
                throw new NotImplementedException();
            }
            catch (Exception e)
            {
                GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        public virtual ProjectItem AddFromDirectory(string directory)
        {
            try
            {
                throw new NotImplementedException();
            }
            catch (Exception e)
            {
                GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        public virtual ProjectItem AddFromFile(string fileName)
        {
            try
            {
                throw new NotImplementedException();
            }
            catch (Exception e)
            {
                GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        public virtual ProjectItem AddFromFileCopy(string filePath)
        {
            try
            {
                throw new NotImplementedException();
            }
            catch (Exception e)
            {
                GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        public virtual ProjectItem AddFromTemplate(string fileName, string name)
        {
            try
            {
                throw new NotImplementedException();
            }
            catch (Exception e)
            {
                GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        public Project ContainingProject
        {
            get
            {
                // The cast requires the project node's automation object to be a
                // CfxAutomationProject.
                return (CfxAutomationProject)Project.GetAutomationObject();
            }
        }

        public virtual int Count
        {
            get
            {
                return Parent.ChildNodes.Count;
            }
        }

        public DTE DTE
        {
            get
            {
                return ((CfxAutomationProject)Project.GetAutomationObject()).DTE;
            }
        }

        public virtual IEnumerator GetEnumerator()
        {
            // Yields each child's automation object in ChildNodes order, so the project items are
            // the same wrappers that Item returns.
            foreach (CfxNode node in Parent.ChildNodes)
            {
                yield return node.GetAutomationObject();
            }
            yield break;
        }

        /// <summary>
        /// Integer indexes are 1-based, following the automation convention: index 1 maps to
        /// ChildNodes[0], and 0 or Count+1 throws. Strings match the child Name case-insensitively
        /// and return the first match. Any other input, including null, an empty string or a
        /// non-int number, throws ArgumentException.
        /// </summary>
        public virtual ProjectItem Item(object index)
        {
            try
            {
                if (index is int)
                {
                    int rawIndex = (int)index - 1;
                    if (rawIndex >= 0 && rawIndex < Parent.ChildNodes.Count)
                    {
                        return (ProjectItem)Parent.ChildNodes[rawIndex].GetAutomationObject();
                    }
                    else
                    {
                        throw new ArgumentException(null, "index");
                    }
                }
                var strIndex = index as string;
                if (!string.IsNullOrEmpty(strIndex))
                {
                    foreach (CfxNode child in Parent.ChildNodes)
                    {
                        if (string.Compare(child.Name, strIndex, StringComparison.OrdinalIgnoreCase) == 0)
                            return (ProjectItem)child.GetAutomationObject();
                    }
                    throw new ArgumentException(null, "index");
                }
                throw new ArgumentException(null, "index");
            }
            catch (Exception e)
            {
                // An ArgumentException naming "index" is an expected lookup miss and is not
                // reported; every other exception is reported. Both kinds are rethrown.
                ArgumentException argException = e as ArgumentException;
                if (argException == null || argException.ParamName != "index")
                    GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);

                throw;
            }
        }

        public virtual string Kind
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// The explicit EnvDTE Parent returns the parent node's automation object, while the public
        /// Parent property returns the raw CfxNode.
        /// </summary>
        object EnvDTE.ProjectItems.Parent
        {
            get
            {
                return Parent.GetAutomationObject();
            }
        }

    }

    /// <summary>
    /// Property collection for either an item or a project. It is filled once at construction from
    /// the node type's public properties, so later reads enumerate that fixed snapshot while each
    /// property's value is still read live from the node.
    /// </summary>
    [ComVisible(true), CLSCompliant(false)]
    public class CfxAutomationProperties : Properties, IEnumerable
    {
        /// <summary>
        /// Exactly one of _parent and _project is set, chosen by the constructor used; Node and
        /// Parent branch on _parent being non-null.
        /// </summary>
        private readonly CfxAutomationItem _parent;
        private readonly CfxAutomationProject _project;

        private readonly List<CfxAutomationProperty> _properties = new List<CfxAutomationProperty>();

        internal CfxAutomationProperties(CfxAutomationItem parent)
        {
            if (parent == null)
                throw new ArgumentNullException("parent");

            _parent = parent;
            // Node reads _parent, so the field must be assigned before the reflection scan runs.
            AddPropertiesFromType(Node.GetType());
        }

        internal CfxAutomationProperties(CfxAutomationProject project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            _project = project;
            AddPropertiesFromType(Node.GetType());
        }

        public CfxNode Node
        {
            get
            {
                return (_parent != null ? _parent.Node : _project.Node);
            }
        }

        private void AddPropertiesFromType(Type targetType)
        {
            // If the node's type, counting inherited attributes, is marked ComVisible(false), the
            // collection stays empty.
            if (!IsComVisible(targetType))
                return;

            // GetProperties returns the public instance and static properties, including indexers,
            // which NumIndices later reports.
            PropertyInfo[] propertyInfos = targetType.GetProperties();
            foreach (PropertyInfo propertyInfo in propertyInfos)
            {
                if (IsComVisible(propertyInfo))
                    _properties.Add(new CfxAutomationProperty(this, propertyInfo));
            }
        }

        /// <summary>
        /// A missing attribute counts as visible; any attribute whose value is false hides the
        /// member.
        /// </summary>
        private static bool IsComVisible(Type targetType)
        {
            foreach (ComVisibleAttribute cva in targetType.GetCustomAttributes(typeof(ComVisibleAttribute), true))
            {
                if (!cva.Value)
                    return false;
            }
            return true;
        }

        private static bool IsComVisible(PropertyInfo propertyInfo)
        {
            foreach (ComVisibleAttribute cva in propertyInfo.GetCustomAttributes(typeof(ComVisibleAttribute), true))
            {
                if (!cva.Value)
                    return false;
            }
            return true;
        }

        public object Application
        {
            get
            {
                return null;
            }
        }

        public int Count
        {
            get
            {
                return _properties.Count;
            }
        }

        public DTE DTE
        {
            get
            {
                // DTE is reached through the project node's automation object, whichever of item
                // or project owns this collection.
                return ((Project)Node.ProjectNode.GetAutomationObject()).DTE;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return _properties.GetEnumerator();
        }

        public Property Item(object index)
        {
            try
            {
                // Integer indexes are 1-based; unlike the item collection, an out-of-range index
                // returns null instead of throwing.
                if (index is int)
                {
                    int rawIndex = (int)index - 1;
                    if (rawIndex >= 0 && rawIndex < _properties.Count)
                        return _properties[rawIndex];

                    return null;
                }
                string strIndex = index as string;
                if (!string.IsNullOrEmpty(strIndex))
                {
                    foreach (Property property in _properties)
                    {
                        if (string.Compare(property.Name, strIndex, StringComparison.OrdinalIgnoreCase) == 0)
                            return property;
                    }

                    // When the node has no property named exactly "BuildAction" (case-sensitive
                    // here), a value-only property holding 0 is made. A new instance is made on
                    // each call, so a value written to it is not kept for later lookups.
                    if (strIndex == "BuildAction")
                        return new CfxAutomationProperty(this, "BuildAction", 0);

                    return null;
                }

                return null;
            }
            catch (Exception e)
            {
                GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                throw;
            }
        }

        public object Parent
        {
            get
            {
                // Returns whichever wrapper created this collection, the item or the project.
                return (_parent != null ? (object)_parent : _project);
            }
        }
    }

    /// <summary>
    /// One automation property in one of two modes. With _name set, it holds a stored value in
    /// memory only; otherwise it reads and writes the node's property through _pi.
    /// </summary>
    [ComVisible(true), CLSCompliant(false)]
    public class CfxAutomationProperty : Property
    {
        private readonly CfxAutomationProperties _parent;
        private readonly PropertyInfo _pi;
        private readonly string _name;
        /// <summary>
        /// Used only in stored-value mode, where it holds the value directly.
        /// </summary>
        private object _value;

        internal CfxAutomationProperty(CfxAutomationProperties parent, PropertyInfo pi)
        {
            _parent = parent;
            _pi = pi;
        }

        internal CfxAutomationProperty(CfxAutomationProperties parent, string name, object value)
        {
            _parent = parent;
            _name = name;
            _value = value;
        }

        public object Application
        {
            get
            {
                return null;
            }
        }

        public Properties Collection
        {
            get
            {
                return _parent;
            }
        }

        public DTE DTE
        {
            get
            {
                return _parent.DTE;
            }
        }

        public string Name
        {
            get
            {
                // Stored-value properties report their given name; reflection-backed ones report
                // the CLR property name.
                return _name ?? _pi.Name;
            }
        }

        public short NumIndices
        {
            get
            {
                // Stored-value properties have no indexes; a reflected property reports its
                // indexer parameter count.
                return (short)(_name != null ? 0 : _pi.GetIndexParameters().Length);
            }
        }

        public object Object
        {
            get
            {
                // The node is the target object for every reflective get and set.
                return _parent.Node;
            }
            set
            {
                try
                {
                    throw new NotImplementedException();
                }
                catch (Exception e)
                {
                    GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                    throw;
                }
            }
        }

        public Properties Parent
        {
            get
            {
                return _parent;
            }
        }

        public object Value
        {
            get
            {
                // Stored-value mode returns the held value without touching the node.
                if (_name != null)
                    return _value;

                try
                {
                    return _pi.GetValue(Object, null);
                }
                catch (Exception e)
                {
                    GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                    throw;
                }
            }
            set
            {
                if (_name != null)
                {
                    _value = value;
                    return;
                }

                try
                {
                    // The incoming value is converted to the property's declared type with
                    // ChangeType before being set, so automation callers can pass loosely typed
                    // values.
                    _pi.SetValue(Object, GalreTo.Runtime.Utilities.ConvertUtilities.ChangeType(value, _pi.PropertyType), null);
                }
                catch (Exception e)
                {
                    GalreTo.Runtime.Diagnostics.ExceptionHandler.Current.Report(e);
                    throw;
                }
            }
        }

        public object get_IndexedValue(object index1, object index2, object index3, object index4)
        {
            return null;
        }

        public void let_Value(object lppvReturn)
        {
            // Routes through the Value setter so both assignment paths share the type conversion
            // and the stored-value handling.
            Value = lppvReturn;
        }

        public void set_IndexedValue(object index1, object index2, object index3, object index4, object val)
        {
        }
    }
}
