/*
 * Represents one build configuration of the modeler project to the Visual Studio shell, identified
 * by a "Name|PlatformName" canonical name. Settings live as strings in a single dictionary that is
 * filled from an MSBuild property group at construction, read through typed getters with defaults,
 * written back by Save and copied by CopyTo. Enable flags for producers, sub-producers and nodes
 * are stored under keys prefixed with PropertyToken, and BuildOptions turns the whole set into
 * ProductionOptions for a production run. Any real change marks the configuration dirty, which
 * also flags the owning project's build configuration as changed. Most COM members return fixed
 * values or forward to the IVsProjectCfg2 implementation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.Win32;
using Microsoft.Build.BuildEngine;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Model;
using GalreTo.Modeler.Diagnostics;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package.Utilities
{
    /// <summary>
    /// Represents a configuration in MSBuild terms. This class stores the condition under
    /// which this configuration item is selected.
    /// </summary>
    internal class ProjectConfiguration : IVsProjectCfg2, IVsProjectFlavorCfg, ISpecifyPropertyPages, IVsSpecifyProjectDesignerPages, IVsCfgBrowseObject
    {
        /// <summary>
        /// Prefix that separates enable flags built by GetKey from ordinary named settings in
        /// _properties; BuildOptions strips it to recover the id.
        /// </summary>
        private const string PropertyToken = "__node_";
        /// <summary>
        /// Created once in the constructor and handed out by get_BuildableProjectCfg and
        /// get_CfgType.
        /// </summary>
        private readonly BuildableProject _buildableProject;
        private string _name;
        private bool _dirty;
        private string _platformName;
        /// <summary>
        /// Every setting as invariant-culture text keyed by property name, using the default
        /// case-sensitive comparer; both the MSBuild load and Save go through this dictionary.
        /// </summary>
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

        #region ctor

        /// <summary>
        /// Constructs a configuration based on MSBuild values.
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="group"></param>
        /// <param name="name"></param>
        /// <param name="platformName"></param>
        public ProjectConfiguration(ConfigProvider provider, BuildPropertyGroup group, string name, string platformName)
        {
            // Provider is assigned first because the Name and PlatformName setters set IsDirty,
            // which dereferences Provider.Project; a new configuration with a non-null name
            // therefore already flags the project's build configuration as changed.
            Provider = provider;
            Name = name;
            PlatformName = platformName;

            _buildableProject = new BuildableProject(this);

            if (group != null)
            {
                foreach (BuildProperty p in group)
                {
                    // Later duplicates of a property name overwrite earlier ones, and loading
                    // writes the dictionary directly, so it does not mark the configuration dirty.
                    _properties[p.Name] = p.Value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Setting true also sets the project's _buildConfigHasChanged; setting false clears only
        /// this configuration's flag and leaves the project's flag as it was.
        /// </summary>
        internal bool IsDirty
        {
            get
            {
                return _dirty;
            }
            set
            {
                _dirty = value;
                if (_dirty)
                {
                    Provider.Project._buildConfigHasChanged = true;
                }
            }
        }

        private void SetProperty(string name, object value)
        {
            // Values are stored as invariant-culture text, so true becomes "True" and 1.5 stays
            // "1.5" whatever the user locale.
            string p = string.Format(CultureInfo.InvariantCulture, "{0}", value);
            string old_value;
            // Writing the same text again returns early without marking the configuration dirty; a
            // first write of any value, even one equal to the default, does mark it.
            if (_properties.TryGetValue(name, out old_value) && old_value == p)
                return;

            _properties[name] = p;
            IsDirty = true;
        }

        private T GetProperty<T>(string name, T defaultValue)
        {
            string p;

            // A missing key is not an error: p stays null and is passed to ChangeType together
            // with defaultValue.
            _properties.TryGetValue(name, out p);
            return ConvertUtilities.ChangeType(p, defaultValue);
        }

        public void SetEnabled(object obj, bool enable)
        {
            // Throws NotSupportedException for any object GetKey does not recognise.
            SetProperty(GetKey(obj), enable);
        }

        /// <summary>
        /// Builds the storage key from the object's identity, checked in this order: a Producer's
        /// UniqueId, a SubProducer's UniqueId, then a Node's PermanentModelId, each prefixed with
        /// PropertyToken; for example a sub-producer with UniqueId "abc" maps to "__node_abc".
        /// </summary>
        private static string GetKey(object obj)
        {
            string id;
            Producer producer = obj as Producer;

            if (producer != null)
                id = producer.UniqueId;
            else
            {
                SubProducer subProducer = obj as SubProducer;
                if (subProducer != null)
                    id = subProducer.UniqueId;
                else
                {
                    Node node = obj as Node;
                    if (node != null)
                        id = node.PermanentModelId.ToString();
                    else
                        throw new NotSupportedException();
                }
            }

            return PropertyToken + id;
        }

        /// <summary>
        /// Reads back a flag stored by SetEnabled, defaulting to the object's own Enabled value
        /// when none is stored; only objects that are a Node or a SubProducer are accepted,
        /// anything else throws NotSupportedException.
        /// </summary>
        public bool GetEnabled(object obj)
        {
            Node node = obj as Node;
            if (node != null)
                return GetProperty(GetKey(node), node.Enabled);

            SubProducer subProducer = obj as SubProducer;
            if (subProducer != null)
                return GetProperty(GetKey(subProducer), subProducer.Enabled);

            throw new NotSupportedException();
        }

        

        /// <summary>
        /// These production switches default to true when absent; BuildOptions maps each false
        /// value to a suppression flag.
        /// </summary>
        public bool ProduceInstances
        {
            get
            {
                return GetProperty("ProduceInstances", true);
            }
            set
            {
                SetProperty("ProduceInstances", value);
            }
        }

        public bool SaveInstances
        {
            get
            {
                return GetProperty("SaveInstances", true);
            }
            set
            {
                SetProperty("SaveInstances", value);
            }
        }

        public bool SaveBlobInstances
        {
            get
            {
                return GetProperty("SaveBlobInstances", true);
            }
            set
            {
                SetProperty("SaveBlobInstances", value);
            }
        }

        /// <summary>
        /// Finds the configuration currently applied to the node through
        /// VsUtilities.FindProjectCfg; when that yields null or something other than a
        /// ProjectConfiguration, fresh default options are returned unchanged.
        /// </summary>
        public static ProductionOptions BuildOptions(CfxProjectNode node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            ProductionOptions options = new ProductionOptions();
            ProjectConfiguration vsProjectConfiguration = VsUtilities.FindProjectCfg(node.Site, node) as ProjectConfiguration;
            if (vsProjectConfiguration != null)
            {
                // Each switch set to false adds its matching flag; for example SaveInstances=false
                // and ProduceInstances=false yield DoNotUpdateInstances | DoNotProduceFiles.
                if (!vsProjectConfiguration.SaveInstances)
                    options.Flags |= ProductionOptionsFlags.DoNotUpdateInstances;
                if (!vsProjectConfiguration.SaveBlobInstances)
                    options.Flags |= ProductionOptionsFlags.DoNotUpdateLargeObjects;
                if (!vsProjectConfiguration.ProduceInstances)
                    options.Flags |= ProductionOptionsFlags.DoNotProduceFiles;

                // Every prefixed entry becomes an EnableById call with the prefix stripped, so
                // "__node_abc" stored as "False" calls EnableById("abc", false).
                foreach (KeyValuePair<string, string> pair in vsProjectConfiguration._properties)
                {
                    if (pair.Key.StartsWith(PropertyToken))
                    {
                        string key = pair.Key.Substring(PropertyToken.Length);
                        options.EnableById(key, vsProjectConfiguration.GetProperty(pair.Key, true));
                    }
                }
            }

            return options;
        }

        #region Save
        /// <summary>
        /// Persists the configuration into an MSBuild configuration tag.
        /// </summary>
        /// <param name="configGroup"></param>
        internal void Save(BuildPropertyGroup configGroup)
        {
            // Writes every stored property, enable flags included, into the given group through
            // AddNewProperty; nothing here clears the group first or resets IsDirty.
            foreach (KeyValuePair<string, string> pair in _properties)
            {
                configGroup.AddNewProperty(pair.Key, pair.Value);
            }
        }
        #endregion

        public override string ToString()
        {
            return base.ToString() + " (" + CanonicalName + ")";
        }

        /// <summary>
        /// Copies settings key by key, overwriting matching keys in target and keeping its other
        /// keys; the target's Name, PlatformName and IsDirty are left untouched.
        /// </summary>
        public void CopyTo(ProjectConfiguration target)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            foreach (KeyValuePair<string, string> pair in _properties)
            {
                target._properties[pair.Key] = pair.Value;
            }
        }

        #region Properties
        public ConfigProvider Provider
        {
            get;
            private set;
        }

        /// <summary>
        /// For example Name "Debug" with PlatformName "Any CPU" gives "Debug|Any CPU"; this string
        /// serves as both the display name and the canonical name reported to the shell.
        /// </summary>
        public string CanonicalName
        {
            get
            {
                return Name + "|" + PlatformName;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Assigning an unchanged value does not mark the configuration dirty.
                if (_name != value)
                {
                    _name = value;
                    IsDirty = true;
                }
            }
        }

        public string PlatformName
        {
            get
            {
                return _platformName;
            }
            set
            {
                if (_platformName != value)
                {
                    _platformName = value;
                    IsDirty = true;
                }
            }
        }
        #endregion

        #region IVsCfg Members

        int IVsCfg.get_DisplayName(out string pbstrDisplayName)
        {
            pbstrDisplayName = CanonicalName;
            return VSConstants.S_OK;
        }

        int IVsCfg.get_IsDebugOnly(out int pfIsDebugOnly)
        {
            pfIsDebugOnly = 0;
            if (Name != null)
            {
                // Only a Name equal to "debug", ignoring case, counts as debug-only; "Debug2"
                // gives 0, and a null Name also gives 0.
                pfIsDebugOnly = (0 == String.Compare(Name, "debug", StringComparison.OrdinalIgnoreCase)) ? 1 : 0;
            }

            return VSConstants.S_OK;
        }

        int IVsCfg.get_IsReleaseOnly(out int pfIsReleaseOnly)
        {
            pfIsReleaseOnly = 0;
            if (Name != null)
            {
                pfIsReleaseOnly = (0 == String.Compare(Name, "release", StringComparison.OrdinalIgnoreCase)) ? 1 : 0;
            }

            return VSConstants.S_OK;
        }
        #endregion

        #region IVsProjectCfg Members

        /// <summary>
        /// Output enumeration and opening are not provided: each of these members nulls or zeroes
        /// its out value and returns the result of ReturnNonImplemented.
        /// </summary>
        int IVsProjectCfg2.EnumOutputs(out IVsEnumOutputs ppIVsEnumOutputs)
        {
            ppIVsEnumOutputs = null;
            return VsUtilities.ReturnNonImplemented(TraceLevel.Verbose);
        }

        int IVsProjectCfg2.OpenOutput(string szOutputCanonicalName, out IVsOutput ppIVsOutput)
        {
            ppIVsOutput = null;
            return VsUtilities.ReturnNonImplemented(TraceLevel.Verbose);
        }

        int IVsProjectCfg2.OpenOutputGroup(string szCanonicalName, out IVsOutputGroup ppIVsOutputGroup)
        {
            ppIVsOutputGroup = null;
            return VsUtilities.ReturnNonImplemented(TraceLevel.Verbose);
        }

        int IVsProjectCfg2.OutputsRequireAppRoot(out int pfRequiresAppRoot)
        {
            pfRequiresAppRoot = 0;
            return VsUtilities.ReturnNonImplemented(TraceLevel.Verbose);
        }

        /// <summary>
        /// The same BuildableProject instance created in the constructor is returned on every call.
        /// </summary>
        int IVsProjectCfg2.get_BuildableProjectCfg(out IVsBuildableProjectCfg ppIVsBuildableProjectCfg)
        {
            ppIVsBuildableProjectCfg = _buildableProject;
            return VSConstants.S_OK;
        }

        int IVsProjectCfg2.get_CanonicalName(out string pbstrCanonicalName)
        {
            pbstrCanonicalName = CanonicalName;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Only IVsBuildableProjectCfg is served: for that IID the buildable object is returned as
        /// a COM interface pointer, which the caller must release; any other IID gives
        /// E_NOINTERFACE with a zero pointer.
        /// </summary>
        int IVsProjectCfg2.get_CfgType(ref Guid iidCfg, out IntPtr ppCfg)
        {
            try
            {
                // Initialize output parameters
                ppCfg = IntPtr.Zero;

                if (iidCfg == typeof(IVsBuildableProjectCfg).GUID)
                {
                    IVsBuildableProjectCfg buildableCfg;
                    ((IVsProjectCfg2)this).get_BuildableProjectCfg(out buildableCfg);
                    if (buildableCfg != null)
                    {
                        ppCfg = Marshal.GetComInterfaceForObject(buildableCfg, typeof(IVsBuildableProjectCfg));
                    }
                }

                return (ppCfg == IntPtr.Zero) ? VSConstants.E_NOINTERFACE : VSConstants.S_OK;
            }
            catch (Exception e)
            {
                // On any exception the pointer is reset to zero before the error is reported, so
                // the caller never receives a pointer together with a failure code.
                ppCfg = IntPtr.Zero;
                ExceptionHandler.Current.Report(e);
                return VsUtilities.ReturnFail(TraceLevel.Verbose);
            }
        }

        int IVsProjectCfg2.get_DisplayName(out string pbstrDisplayName)
        {
            return ((IVsCfg)this).get_DisplayName(out pbstrDisplayName);
        }

        int IVsProjectCfg2.get_IsDebugOnly(out int pfIsDebugOnly)
        {
            return ((IVsCfg)this).get_IsDebugOnly(out pfIsDebugOnly);
        }

        /// <summary>
        /// The configuration reports itself as neither packaged nor private.
        /// </summary>
        int IVsProjectCfg2.get_IsPackaged(out int pfIsPackaged)
        {
            pfIsPackaged = 0;
            return VSConstants.S_OK;
        }

        int IVsProjectCfg2.get_IsPrivate(out int pfPrivate)
        {
            pfPrivate = 0;
            return VSConstants.S_OK;
        }

        int IVsProjectCfg2.get_IsReleaseOnly(out int pfIsReleaseOnly)
        {
            return ((IVsCfg)this).get_IsReleaseOnly(out pfIsReleaseOnly);
        }

        int IVsProjectCfg2.get_IsSpecifyingOutputSupported(out int pfIsSpecifyingOutputSupported)
        {
            pfIsSpecifyingOutputSupported = 1;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Exposes no output groups: a count query (celt 0) answers 0 through pcActual[0] and fails
        /// when pcActual has no slot; a non-zero celt returns S_OK without touching rgpcfg or
        /// pcActual.
        /// </summary>
        int IVsProjectCfg2.get_OutputGroups(uint celt, IVsOutputGroup[] rgpcfg, uint[] pcActual)
        {
            try
            {
                if (celt == 0)
                {
                    if (pcActual != null && pcActual.Length > 0)
                    {
                        pcActual[0] = 0;
                    }
                    else
                    {
                        return VsUtilities.ReturnFail(TraceLevel.Verbose);
                    }
                }

                return VSConstants.S_OK;
            }
            catch (Exception e)
            {
                ExceptionHandler.Current.Report(e);
                return VsUtilities.ReturnFail(TraceLevel.Verbose);
            }
        }

        /// <summary>
        /// Traced and reported as not implemented, with Guid.Empty as the out value.
        /// </summary>
        int IVsProjectCfg2.get_Platform(out Guid pguidPlatform)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Verbose, "E_NOTIMPL");
            pguidPlatform = Guid.Empty;
            return VsUtilities.ReturnNonImplemented(TraceLevel.Verbose);
        }

        int IVsProjectCfg2.get_ProjectCfgProvider(out IVsProjectCfgProvider ppIVsProjectCfgProvider)
        {
            ppIVsProjectCfgProvider = Provider;

            return VSConstants.S_OK;
        }

        /// <summary>
        /// No root URL exists, so S_OK is returned with a null string.
        /// </summary>
        int IVsProjectCfg2.get_RootURL(out string pbstrRootUrl)
        {
            pbstrRootUrl = null;
            
            return VSConstants.S_OK;
        }

        int IVsProjectCfg2.get_TargetCodePage(out uint puiTargetCodePage)
        {
            // Reports the code page of Encoding.Default, the system's default ANSI code page on
            // .NET Framework.
            puiTargetCodePage = (uint)Encoding.Default.CodePage;
            
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Writes sequence number 0 into the first slot when one is provided; a null or empty array
        /// is ignored and S_OK is still returned.
        /// </summary>
        int IVsProjectCfg2.get_UpdateSequenceNumber(ULARGE_INTEGER[] puliUsn)
        {
            if (null != puliUsn && puliUsn.Length > 0)
            {
                puliUsn[0] = new ULARGE_INTEGER();
                puliUsn[0].QuadPart = 0;
            }
            
            return VSConstants.S_OK;
        }

        int IVsProjectCfg2.get_VirtualRoot(out string pbstrVRoot)
        {
            pbstrVRoot = null;

            // We do not support virtual root
            Tracer.TraceRanges.Trace(TraceLevel.Verbose, "E_NOTIMPL");
            return VsUtilities.ReturnNonImplemented(TraceLevel.Verbose);
        }

        // -------------------------------------------------
        // IVsProjectCfg

        int IVsProjectCfg.EnumOutputs(out IVsEnumOutputs ppIVsEnumOutputs)
        {
            // The IVsProjectCfg members below forward to the IVsProjectCfg2 or IVsCfg
            // implementations, so each behaviour is defined in one place.
            return ((IVsProjectCfg2)this).EnumOutputs(out ppIVsEnumOutputs);
        }

        int IVsProjectCfg.OpenOutput(string szOutputCanonicalName, out IVsOutput ppIVsOutput)
        {
            return ((IVsProjectCfg2)this).OpenOutput(szOutputCanonicalName, out ppIVsOutput);
        }

        int IVsProjectCfg.get_BuildableProjectCfg(out IVsBuildableProjectCfg ppIVsBuildableProjectCfg)
        {
            return ((IVsProjectCfg2)this).get_BuildableProjectCfg(out ppIVsBuildableProjectCfg);
        }

        int IVsProjectCfg.get_CanonicalName(out string pbstrCanonicalName)
        {
            return ((IVsProjectCfg2)this).get_CanonicalName(out pbstrCanonicalName);
        }

        int IVsProjectCfg.get_DisplayName(out string pbstrDisplayName)
        {
            return ((IVsCfg)this).get_DisplayName(out pbstrDisplayName);
        }

        int IVsProjectCfg.get_IsDebugOnly(out int pfIsDebugOnly)
        {
            return ((IVsCfg)this).get_IsDebugOnly(out pfIsDebugOnly);
        }

        int IVsProjectCfg.get_IsPackaged(out int pfIsPackaged)
        {
            return ((IVsProjectCfg2)this).get_IsPackaged(out pfIsPackaged);
        }

        int IVsProjectCfg.get_IsReleaseOnly(out int getIsReleaseOnly)
        {
            return ((IVsCfg)this).get_IsReleaseOnly(out getIsReleaseOnly);
        }

        int IVsProjectCfg.get_IsSpecifyingOutputSupported(out int pfIsSpecifyingOutputSupported)
        {
            return ((IVsProjectCfg2)this).get_IsSpecifyingOutputSupported(out pfIsSpecifyingOutputSupported);
        }

        int IVsProjectCfg.get_Platform(out Guid pguidPlatform)
        {
            return ((IVsProjectCfg2)this).get_Platform(out pguidPlatform);
        }

        int IVsProjectCfg.get_ProjectCfgProvider(out IVsProjectCfgProvider ppIVsProjectCfgProvider)
        {
            return ((IVsProjectCfg2)this).get_ProjectCfgProvider(out ppIVsProjectCfgProvider);
        }

        int IVsProjectCfg.get_RootURL(out string pbstrRootUrl)
        {
            return ((IVsProjectCfg2)this).get_RootURL(out pbstrRootUrl);
        }

        int IVsProjectCfg.get_TargetCodePage(out uint puiTargetCodePage)
        {
            return ((IVsProjectCfg2)this).get_TargetCodePage(out puiTargetCodePage);
        }

        int IVsProjectCfg.get_UpdateSequenceNumber(ULARGE_INTEGER[] puliUsn)
        {
            return ((IVsProjectCfg2)this).get_UpdateSequenceNumber(puliUsn);
        }
        #endregion

        #region IVsSpecifyProjectDesignerPages Members

        /// <summary>
        /// Fills only the first slot of pPages with the configuration-dependent pages; a null or
        /// empty array returns S_OK with nothing set, and an exception is reported and turned into
        /// a failure code.
        /// </summary>
        int IVsSpecifyProjectDesignerPages.GetProjectDesignerPages(CAUUID[] pPages)
        {
            try
            {
                if (pPages != null && pPages.Length > 0)
                {
                    List<Guid> list = new List<Guid>();
                    list.AddRange(Provider.Project.GetConfigurationDependentPropertyPages());
                    pPages[0] = PackageUtilities.CreateCAUUIDFromGuidArray(list.ToArray());
                }
                return VSConstants.S_OK;
            }
            catch (Exception e)
            {
                ExceptionHandler.Current.Report(e);
            }

            return VsUtilities.ReturnFail(TraceLevel.Verbose);
        }

        #endregion

        #region ISpecifyPropertyPages Members

        /// <summary>
        /// Supplies the configuration-independent pages, unlike GetProjectDesignerPages; with a
        /// void signature, failures are only reported through ExceptionHandler and never returned.
        /// </summary>
        void ISpecifyPropertyPages.GetPages(CAUUID[] pPages)
        {
            try
            {
                if (pPages != null && pPages.Length > 0)
                {
                    List<Guid> list = new List<Guid>();
                    list.AddRange(Provider.Project.GetConfigurationIndependentPropertyPages());
                    pPages[0] = PackageUtilities.CreateCAUUIDFromGuidArray(list.ToArray());
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
            }
        }

        #endregion

        #region IVsCfgBrowseObject Members
        int IVsCfgBrowseObject.GetCfg(out IVsCfg ppCfg)
        {
            ppCfg = this;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The hierarchy is the project node itself and the item id is that node's Id; on failure
        /// both outputs are cleared before the error is reported.
        /// </summary>
        int IVsCfgBrowseObject.GetProjectItem(out IVsHierarchy pHier, out uint pItemid)
        {
            try
            {
                pHier = Provider.Project;
                // In our implementation, this is always project node
                pItemid = Provider.Project.Id;
                return VSConstants.S_OK;
            }
            catch (Exception e)
            {
                pHier = null;
                pItemid = 0;
                ExceptionHandler.Current.Report(e);
            }
            return VsUtilities.ReturnFail(TraceLevel.Verbose);
        }

        #endregion

        #region IVsBrowseObject Members

        int IVsBrowseObject.GetProjectItem(out IVsHierarchy pHier, out uint pItemid)
        {
            return ((IVsCfgBrowseObject)this).GetProjectItem(out pHier, out pItemid);
        }

        #endregion

        #region IVsProjectFlavorCfg Members

        /// <summary>
        /// Close has nothing to release and returns S_OK.
        /// </summary>
        int IVsProjectFlavorCfg.Close()
        {
            return VSConstants.S_OK;
        }

        int IVsProjectFlavorCfg.get_CfgType(ref Guid iidCfg, out IntPtr ppCfg)
        {
            return ((IVsProjectCfg2)this).get_CfgType(ref iidCfg, out ppCfg);
        }

        #endregion
    }
}
