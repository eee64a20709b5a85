/*
 * Keeps the project's build configurations, each a name and platform pair, and exposes them to
 * Visual Studio through the configuration provider interfaces. The list is empty after
 * construction until Load fills it by parsing the conditions of the MSBuild property groups; if
 * none match, Load adds a single Release/.NET entry. Save writes one new property group per
 * configuration, and only when something is dirty. The interface methods add, clone, delete,
 * rename and look up entries in the shared list, and answer count-then-fill queries from it. Most
 * of them catch any exception, report it and return a failure code instead of letting it escape.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Runtime.Utilities;
using Microsoft.Build.BuildEngine;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Modeler.Diagnostics;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package.Utilities
{
    internal class ConfigProvider : IVsCfgProvider2, IVsProjectCfgProvider, IVsCfgProvider, IVsExtensibleObject
    {
        /// <summary>
        /// Platform name of the fallback configuration and the only name GetSupportedPlatformNames
        /// reports; it is a public static field, so changing it affects every instance.
        /// </summary>
        public static string DotNetPlatformName = ".NET";
        /// <summary>
        /// Configuration name given to the fallback entry that Load adds when no property group
        /// condition matched.
        /// </summary>
        public static string ReleaseConfigurationName = "Release";
        /// <summary>
        /// Left-hand side that a property group condition must equal, ignoring case, before Load
        /// treats the group as a configuration.
        /// </summary>
        private const string ConditionToken = "'$(Configuration)|$(Platform)'";
        /// <summary>
        /// Provider-level dirty flag; IsDirty also reports true when any single configuration is
        /// dirty.
        /// </summary>
        private bool _isDirty;
        /// <summary>
        /// Configurations in load and insertion order; GetCfgs hands them out in this order and
        /// GetConfig returns the first match.
        /// </summary>
        private readonly List<ProjectConfiguration> _configurations = new List<ProjectConfiguration>();

        /// <summary>
        /// Only stores the project; Load must run before the configuration list holds anything.
        /// </summary>
        public ConfigProvider(CfxProjectNode project)
        {
            this.Project = project;

        }

        /// <summary>
        /// Example: the condition "'$(Configuration)|$(Platform)' == 'Debug|.NET'" is split at
        /// "==", and the left side is checked against ConditionToken. The quotes are then removed
        /// from the right side, and "Debug|.NET" is split at its first '|' into the name Debug and
        /// the platform .NET.
        /// </summary>
        public void Load()
        {

            foreach (BuildPropertyGroup group in this.Project.MsBuildProject.PropertyGroups)
            {
                // Groups whose condition Nullify leaves null or empty are unconditional and cannot
                // describe a configuration.
                string condition = ConvertUtilities.Nullify(group.Condition, true);

                if (string.IsNullOrEmpty(condition))
                    continue;

                int position = condition.IndexOf("==");
                // A position of zero also skips a condition that starts with "==", because it has
                // no left-hand side to compare.
                if (position <= 0)
                    continue;

                string tokens = ConvertUtilities.Nullify(condition.Substring(0, position), true);

                if (string.Compare(tokens, ConfigProvider.ConditionToken, StringComparison.OrdinalIgnoreCase) != 0)
                    continue;

                string names = ConvertUtilities.Nullify(condition.Substring(position + 2), true);
                if (names == null)
                    continue;

                // Quotes are stripped only when they are present at both ends; an unbalanced quote
                // stays part of the name.
                if (names.StartsWith("'") && names.EndsWith("'"))
                    names = names.Substring(1, names.Length - 2);

                position = names.IndexOf('|');
                string name;
                string platformName;

                // A value with no '|', such as 'Debug', gives a configuration with an empty
                // platform name.
                if (position < 0)
                {
                    name = names;
                    platformName = String.Empty;
                }
                else
                {
                    name = names.Substring(0, position);
                    // Only the first '|' splits the value, so any further '|' characters end up in
                    // the platform name.
                    platformName = names.Substring(position + 1);
                }

                this._configurations.Add(new ProjectConfiguration(this, group, name, platformName));
            }

            // The fallback has no property group, so it exists only in memory until something
            // marks it dirty and Save writes it.
            if (this._configurations.Count == 0)
                this._configurations.Add(new ProjectConfiguration(this, null, ConfigProvider.ReleaseConfigurationName, ConfigProvider.DotNetPlatformName));

            // no real change, do not save at next save
            this.IsDirty = false;
        }

        /// <summary>
        /// Returns without touching the project when neither the provider nor any configuration is
        /// dirty. Otherwise each configuration gets a fresh property group whose condition follows
        /// the pattern Load parses.
        /// </summary>
        public void Save()
        {
            if (!this.IsDirty)
                return;

            foreach (ProjectConfiguration configuration in this.Project.ConfigProvider.Configurations)
            {
                // add new property group per configuration
                BuildPropertyGroup group = this.Project.MsBuildProject.AddNewPropertyGroup(false);
                // Example: the name Debug and the platform .NET give "
                // '$(Configuration)|$(Platform)' == 'Debug|.NET' "; an empty platform gives
                // 'Debug|', which Load splits back into Debug and an empty platform.
                group.Condition = " '$(Configuration)|$(Platform)' == '" + configuration.Name + "|" + configuration.PlatformName + "' ";
                configuration.Save(group);
            }
        }

        public CfxProjectNode Project
        {
            get;
            private set;
        }


        /// <summary>
        /// Reading combines the provider flag with every configuration's flag. Writing false clears
        /// them all, while writing true sets only the provider flag.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                if (this._isDirty)
                    return true;

                // configurations boolean
                foreach (ProjectConfiguration configuration in this._configurations)
                {
                    if (configuration.IsDirty)
                        return true;
                }

                return false;

            }
            set
            {
                this._isDirty = value;

                // Clearing cascades to each configuration; without it, one dirty configuration
                // would keep IsDirty true right after false was assigned.
                if (!this._isDirty)
                {
                    // configurations boolean
                    foreach (ProjectConfiguration configuration in this._configurations)
                    {
                        configuration.IsDirty = false;
                    }
                }
            }
        }

        public IEnumerable<ProjectConfiguration> Configurations
        {
            get
            {
                return this._configurations;
            }
        }

        /// <summary>
        /// Built afresh on each read with a case-insensitive comparer, so the caller can change
        /// _configurations while enumerating the result.
        /// </summary>
        public DistinctDictionary<string> Platforms
        {
            get
            {
                DistinctDictionary<string> platforms = new DistinctDictionary<string>(StringComparer.OrdinalIgnoreCase);

                foreach (ProjectConfiguration config in this._configurations)
                {
                    platforms.Add(config.PlatformName);
                }

                return platforms;
            }
        }

        /// <summary>
        /// Works like Platforms but over configuration names; AddCfgsOfPlatformName relies on it
        /// being a separate collection while it adds entries.
        /// </summary>
        public DistinctDictionary<string> Names
        {
            get
            {
                DistinctDictionary<string> names = new DistinctDictionary<string>(StringComparer.OrdinalIgnoreCase);

                foreach (ProjectConfiguration config in this._configurations)
                {
                    names.Add(config.Name);
                }

                return names;
            }
        }
        /// <summary>
        /// For a public configuration, adds one entry per existing platform under the new name.
        /// When a clone name is given, each entry copies its settings from the entry with that name
        /// and the same platform. Example: with platforms .NET and x86, adding Debug cloned from
        /// Release creates Debug|.NET and Debug|x86, copied from Release|.NET and Release|x86. A
        /// private request adds nothing and returns not-implemented.
        /// </summary>
        int IVsCfgProvider2.AddCfgsOfCfgName(string pszCfgName, string pszCloneCfgName, int fPrivate)
        {
            try
            {
                if (fPrivate == 0)
                {
                    // Enumerates the snapshot that Platforms returns, so adding to _configurations
                    // inside the loop does not disturb the iteration.
                    foreach (string platform in this.Platforms)
                    {
                        ProjectConfiguration newConfiguration = new ProjectConfiguration(this, null, pszCfgName, platform);
                        this._configurations.Add(newConfiguration);
                        this.IsDirty = true;

                        if (pszCloneCfgName != null)
                        {
                            // clone from source
                            ProjectConfiguration sourceConfiguration = this.GetConfig(pszCloneCfgName, platform);

                            // A missing source leaves the new entry with default settings and does
                            // not count as an error.
                            if (sourceConfiguration != null)
                            {
                                sourceConfiguration.CopyTo(newConfiguration);
                            }
                        }
                    }
                }

                Tracer.TraceRanges.Trace(TraceLevel.ProjectNode, "pszCfgName:" + pszCfgName + " pszCloneCfgName:" + pszCloneCfgName + " fPrivate:" + fPrivate);

                if (fPrivate != 0)
                    return VsUtilities.ReturnNonImplemented(TraceLevel.ProjectNode);

                return VsUtilities.Ok;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.ProjectNode);
            }
        }

        /// <summary>
        /// Does the same as AddCfgsOfCfgName along the other axis: one entry per existing
        /// configuration name on the new platform, each optionally copied from the same name on the
        /// clone platform.
        /// </summary>
        int IVsCfgProvider2.AddCfgsOfPlatformName(string pszPlatformName, string pszClonePlatformName)
        {
            try
            {
                foreach (string name in this.Names)
                {
                    ProjectConfiguration newConfiguration = new ProjectConfiguration(this, null, name, pszPlatformName);
                    this._configurations.Add(newConfiguration);
                    this.IsDirty = true;

                    if (pszClonePlatformName != null)
                    {
                        // clone from source
                        ProjectConfiguration sourceConfiguration = this.GetConfig(name, pszClonePlatformName);

                        if (sourceConfiguration != null)
                        {
                            sourceConfiguration.CopyTo(newConfiguration);
                        }
                    }
                }

                Tracer.TraceRanges.Trace(TraceLevel.ProjectNode, "pszPlatformName:" + pszPlatformName + " pszClonePlatformName:" + pszClonePlatformName);
                return VsUtilities.Ok;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.ProjectNode);
            }
        }

        /// <summary>
        /// Hands back cookie 0; pCPE is only traced and is not kept.
        /// </summary>
        int IVsCfgProvider2.AdviseCfgProviderEvents(IVsCfgProviderEvents pCPE, out uint pdwCookie)
        {
            try
            {
                pdwCookie = 0;
                Tracer.TraceRanges.Trace(TraceLevel.ProjectNode, "pCPE:" + pCPE + " pdwCookie:" + pdwCookie);
                return VsUtilities.Ok;
            }
            catch (Exception ex)
            {
                pdwCookie = 0;
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.ProjectNode);
            }
        }

        /// <summary>
        /// Removes every platform variant of the name, compared ignoring case. It iterates a copy
        /// because removing from a List&lt;T&gt; during its own enumeration would throw.
        /// </summary>
        int IVsCfgProvider2.DeleteCfgsOfCfgName(string pszCfgName)
        {
            try
            {
                foreach (ProjectConfiguration config in new List<ProjectConfiguration>(this._configurations))
                {
                    if (string.Compare(pszCfgName, config.Name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        this._configurations.Remove(config);
                        this.IsDirty = true;
                    }
                }

                Tracer.TraceRanges.Trace(TraceLevel.ProjectNode, "pszCfgName:" + pszCfgName);
                return VsUtilities.Ok;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.ProjectNode);
            }
        }

        /// <summary>
        /// Matches on the platform instead of the name. Deleting the last entries leaves the list
        /// empty, with none of the fallback that Load adds.
        /// </summary>
        int IVsCfgProvider2.DeleteCfgsOfPlatformName(string pszPlatformName)
        {
            try
            {
                foreach (ProjectConfiguration config in new List<ProjectConfiguration>(this._configurations))
                {
                    if (string.Compare(pszPlatformName, config.PlatformName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        this._configurations.Remove(config);
                        this.IsDirty = true;
                    }
                }

                Tracer.TraceRanges.Trace(TraceLevel.ProjectNode, "pszPlatformName:" + pszPlatformName);
                return VsUtilities.Ok;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.ProjectNode);
            }
        }

        /// <summary>
        /// Answers in count-then-fill style: pcActual[0] gets the total number of names, and only
        /// as many names as rgbstr can hold are copied. A call with a null array therefore just
        /// learns the count, and a call without a pcActual slot writes nothing.
        /// </summary>
        int IVsCfgProvider2.GetCfgNames(uint celt, string[] rgbstr, uint[] pcActual)
        {
            try
            {
                if (pcActual != null && pcActual.Length > 0)
                {
                    DistinctDictionary<string> names = this.Names;
                    pcActual[0] = (uint)names.Count;

                    if (rgbstr != null)
                    {
                        for (int i = 0; i < Math.Min(rgbstr.Length, names.Count); i++)
                        {
                            rgbstr[i] = names[i];
                        }
                    }
                }

                return VsUtilities.Ok;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.ProjectNode);
            }
        }

        /// <summary>
        /// Linear search that ignores case on both the name and the platform; it returns the first
        /// matching entry, or null.
        /// </summary>
        private ProjectConfiguration GetConfig(string name, string platform)
        {

            foreach (ProjectConfiguration config in this._configurations)
            {
                if (string.Compare(name, config.Name, StringComparison.OrdinalIgnoreCase) == 0 &&
                    string.Compare(platform, config.PlatformName, StringComparison.OrdinalIgnoreCase) == 0)
                    return config;
            }

            return null;
        }
        /// <summary>
        /// Never reports a miss: an unknown pair is created on the spot, added with no property
        /// group and marked dirty, so the next Save writes it.
        /// </summary>
        int IVsCfgProvider2.GetCfgOfName(string pszCfgName, string pszPlatformName, out IVsCfg ppCfg)
        {
            try
            {
                ppCfg = this.GetConfig(pszCfgName, pszPlatformName);
                Tracer.TraceRanges.Trace(TraceLevel.ProjectNode, "pszCfgName:" + pszCfgName + " pszPlatformName:" + pszPlatformName + " ppCfg:" + ppCfg);

                if (ppCfg == null)
                {
                    ProjectConfiguration newConfiguration = new ProjectConfiguration(this, null, pszCfgName, pszPlatformName);
                    this._configurations.Add(newConfiguration);
                    ppCfg = newConfiguration;
                    this.IsDirty = true;
                }

                return VsUtilities.Ok;
            }
            catch (Exception ex)
            {
                ppCfg = null;
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.ProjectNode);
            }
        }

        /// <summary>
        /// Property ids not listed below leave pvar null and still return success.
        /// </summary>
        int IVsCfgProvider2.GetCfgProviderProperty(int propid, out object pvar)
        {
            try
            {
                __VSCFGPROPID id = (__VSCFGPROPID)propid;

                pvar = null;

                switch (id)
                {
                    case __VSCFGPROPID.VSCFGPROPID_IntrinsicExtenderCATID:
                    case __VSCFGPROPID.VSCFGPROPID_SupportsPrivateCfgs:
                    case __VSCFGPROPID.VSCFGPROPID_SupportsPlatformDelete:
                        pvar = false;
                        break;
                    case __VSCFGPROPID.VSCFGPROPID_SupportsPlatformAdd:
                    case __VSCFGPROPID.VSCFGPROPID_SupportsCfgRename:
                    // boolean. true if project supports the DeleteCfgsOfCfgName() and DeleteCfgsOfPlatformName() methods
                    case __VSCFGPROPID.VSCFGPROPID_SupportsCfgDelete:
                        pvar = true;
                        break;
                }

                Tracer.TraceRanges.Trace(TraceLevel.ProjectNode, "propid:" + id + " propid2:" + (__VSCFGPROPID2)propid + " pVar:" + pvar);
                return VsUtilities.Ok;
            }
            catch (Exception ex)
            {
                pvar = null;
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.ProjectNode);
            }
        }

        /// <summary>
        /// Uses the same count-then-fill pattern as GetCfgNames, returning the configuration
        /// objects in list order; prgfFlags is not written.
        /// </summary>
        int IVsCfgProvider2.GetCfgs(uint celt, IVsCfg[] rgpcfg, uint[] pcActual, uint[] prgfFlags)
        {
            try
            {
                if (pcActual != null && pcActual.Length > 0)
                {
                    pcActual[0] = (uint)this._configurations.Count;

                    if (rgpcfg != null)
                    {
                        for (int i = 0; i < Math.Min(rgpcfg.Length, this._configurations.Count); i++)
                        {
                            rgpcfg[i] = this._configurations[i];
                        }
                    }
                }

                return VsUtilities.Ok;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.ProjectNode);
            }
        }

        /// <summary>
        /// Reports the distinct platforms of the existing configurations, whereas
        /// GetSupportedPlatformNames reports only DotNetPlatformName.
        /// </summary>
        int IVsCfgProvider2.GetPlatformNames(uint celt, string[] rgbstr, uint[] pcActual)
        {
            try
            {
                if (pcActual != null && pcActual.Length > 0)
                {
                    DistinctDictionary<string> platforms = this.Platforms;
                    pcActual[0] = (uint)platforms.Count;

                    if (rgbstr != null)
                    {
                        for (int i = 0; i < Math.Min(rgbstr.Length, platforms.Count); i++)
                        {
                            rgbstr[i] = platforms[i];
                        }
                    }
                }

                return VsUtilities.Ok;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.ProjectNode);
            }
        }

        int IVsCfgProvider2.GetSupportedPlatformNames(uint celt, string[] rgbstr, uint[] pcActual)
        {
            try
            {
                if (pcActual != null && pcActual.Length > 0)
                {
                    // Built with the default comparer and holding one entry, so the reported count
                    // is one.
                    DistinctDictionary<string> platforms = new DistinctDictionary<string>();
                    platforms.Add(DotNetPlatformName);
                    pcActual[0] = (uint)platforms.Count;

                    if (rgbstr != null)
                    {
                        for (int i = 0; i < Math.Min(rgbstr.Length, platforms.Count); i++)
                        {
                            rgbstr[i] = platforms[i];
                        }
                    }
                }

                Tracer.TraceRanges.Trace(TraceLevel.ProjectNode, "celt:" + celt + " rgbstr:" + rgbstr + " pcActual:" + pcActual);

                return VsUtilities.Ok;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.ProjectNode);
            }
        }

        /// <summary>
        /// Renames every platform variant of the old name in place, so a later Save writes the new
        /// name into each condition.
        /// </summary>
        int IVsCfgProvider2.RenameCfgsOfCfgName(string pszOldName, string pszNewName)
        {
            try
            {
                foreach (ProjectConfiguration config in this._configurations)
                {
                    if (string.Compare(pszOldName, config.Name, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        config.Name = pszNewName;
                    }
                }
                Tracer.TraceRanges.Trace(TraceLevel.ProjectNode, "pszOldName:" + pszOldName + " pszNewName:" + pszNewName);
                return VsUtilities.Ok;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.ProjectNode);
            }
        }

        int IVsCfgProvider2.UnadviseCfgProviderEvents(uint dwCookie)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.ProjectNode, "dwCookie:" + dwCookie);
                return VsUtilities.Ok;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.ProjectNode);
            }
        }

        #region IVsCfgProvider Members

        /// <summary>
        /// Forwards to the IVsCfgProvider2 implementation, so this interface shares the same
        /// listing and its null and short-array handling.
        /// </summary>
        int IVsCfgProvider.GetCfgs(uint celt, IVsCfg[] rgpcfg, uint[] pcActual, uint[] prgfFlags)
        {
            return ((IVsCfgProvider2)this).GetCfgs(celt, rgpcfg, pcActual, prgfFlags);
        }

        #endregion

        #region IVsProjectCfgProvider Members

        /// <summary>
        /// Forwards to the same IVsCfgProvider2 listing as IVsCfgProvider.GetCfgs.
        /// </summary>
        int IVsProjectCfgProvider.GetCfgs(uint celt, IVsCfg[] rgpcfg, uint[] pcActual, uint[] prgfFlags)
        {
            return ((IVsCfgProvider2)this).GetCfgs(celt, rgpcfg, pcActual, prgfFlags);
        }

        /// <summary>
        /// Matches CanonicalName ignoring case; an unknown name returns success with a null
        /// configuration.
        /// </summary>
        int IVsProjectCfgProvider.OpenProjectCfg(string szProjectCfgCanonicalName, out IVsProjectCfg ppIVsProjectCfg)
        {

            try
            {
                ppIVsProjectCfg = null;
                foreach (ProjectConfiguration config in this._configurations)
                {
                    if (string.Compare(config.CanonicalName, szProjectCfgCanonicalName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        ppIVsProjectCfg = config;
                        break;
                    }
                }

                Tracer.TraceRanges.Trace(TraceLevel.ProjectNode, "szProjectCfgCanonicalName:" + szProjectCfgCanonicalName + " ppIVsProjectCfg:" + ppIVsProjectCfg);
                return VsUtilities.Ok;
            }
            catch (Exception ex)
            {
                ppIVsProjectCfg = null;
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.ProjectNode);
            }
        }

        /// <summary>
        /// Sets the flag to 1 (true) unconditionally and has no exception handling.
        /// </summary>
        int IVsProjectCfgProvider.get_UsesIndependentConfigurations(out int pfUsesIndependentConfigurations)
        {
            pfUsesIndependentConfigurations = 1;
            Tracer.TraceRanges.Trace(TraceLevel.ProjectNode, "pfUsesIndependentConfigurations:" + pfUsesIndependentConfigurations);
            return VsUtilities.Ok;
        }

        #endregion

        #region IVsExtensibleObject Members

        /// <summary>
        /// No automation object is offered; the result is null with a not-implemented code.
        /// </summary>
        int IVsExtensibleObject.GetAutomationObject(string pszPropName, out object ppDisp)
        {
            try
            {
                ppDisp = null;
                Tracer.TraceRanges.Trace(TraceLevel.ProjectNode, "E_NOTIMPL pszPropName:" + pszPropName + " ppDisp:" + ppDisp);
                return VsUtilities.ReturnNonImplemented(TraceLevel.ProjectNode);
            }
            catch (Exception ex)
            {
                ppDisp = null;
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.ProjectNode);
            }
        }

        #endregion

    }
}
