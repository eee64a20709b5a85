/*
 * Exposes a project configuration to the shell's build manager. Callers register build status
 * callbacks, each stored under a new cookie. StartBuild hands every registered callback to the
 * project's Build, together with a verbose flag taken from the build options. Readiness and
 * completion are both read from Project.IsBuilding on the configuration's provider, so a build in
 * progress reports not ready and not done. Build is the only operation reported as supported:
 * clean succeeds without doing anything and the up-to-date check is not implemented. The Query and
 * Start methods catch exceptions, report them and return a failure code instead of throwing across
 * the interop boundary.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Runtime.Diagnostics;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package.Utilities
{
    internal class BuildableProject : IVsBuildableProjectCfg
    {
        /// <summary>
        /// Last cookie handed out. It is incremented before use, so the first cookie is 1 and 0
        /// stays free as the failure value.
        /// </summary>
        private uint _currentCookie;
        /// <summary>
        /// Callbacks keyed by cookie; StartBuild passes this dictionary's Values view itself to
        /// Build.
        /// </summary>
        private readonly Dictionary<uint, IVsBuildStatusCallback> _sinks = new Dictionary<uint, IVsBuildStatusCallback>();

        public BuildableProject(ProjectConfiguration configuration)
        {
            Configuration = configuration;
        }

        public ProjectConfiguration Configuration { get; private set; }

        #region IVsBuildableProjectCfg Members

        int IVsBuildableProjectCfg.AdviseBuildStatusCallback(IVsBuildStatusCallback pIVsBuildStatusCallback, out uint pdwCookie)
        {
            try
            {
                _currentCookie++;
                pdwCookie = _currentCookie;
                // Assignment through the indexer replaces an existing entry rather than throwing
                // if a cookie ever repeats.
                _sinks[pdwCookie] = pIVsBuildStatusCallback;
                Tracer.TraceRanges.Trace(TraceLevel.Global, "pIVsBuildStatusCallback: " + pIVsBuildStatusCallback + " pdwCookie:" + pdwCookie);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                // On failure the cookie is reset to 0, so the caller gets no usable registration.
                pdwCookie = 0;
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.Global);
            }
        }

        int IVsBuildableProjectCfg.QueryStartBuild(uint dwOptions, int[] pfSupported, int[] pfReady)
        {
            try
            {
                // Each out flag is written only when the caller supplies a non-empty array, and
                // only element 0 is used.
                if (pfSupported != null && pfSupported.Length > 0)
                {
                    pfSupported[0] = 1;
                }
                if (pfReady != null && pfReady.Length > 0)
                {
                    // With IsBuilding true this writes 0 (not ready); once the build ends it
                    // writes 1.
                    pfReady[0] = Configuration.Provider.Project.IsBuilding ? 0 : 1;
                }
                Tracer.TraceRanges.Trace(TraceLevel.Global, "dwOptions: " + dwOptions + " pfSupported:" + pfSupported + " pfReady:" + pfReady);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.Global);
            }
        }

        int IVsBuildableProjectCfg.QueryStartClean(uint dwOptions, int[] pfSupported, int[] pfReady)
        {
            try
            {
                if (pfSupported != null && pfSupported.Length > 0)
                {
                    // Clean is reported as unsupported, though readiness is still answered the
                    // same way as for a build.
                    pfSupported[0] = 0;
                }
                if (pfReady != null && pfReady.Length > 0)
                {
                    pfReady[0] = Configuration.Provider.Project.IsBuilding ? 0 : 1;
                }
                Tracer.TraceRanges.Trace(TraceLevel.Global, "dwOptions: " + dwOptions + " pfSupported:" + pfSupported + " pfReady:" + pfReady);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.Global);
            }
        }

        int IVsBuildableProjectCfg.QueryStartUpToDateCheck(uint dwOptions, int[] pfSupported, int[] pfReady)
        {
            try
            {
                if (pfSupported != null && pfSupported.Length > 0)
                {
                    // The up-to-date check is also reported as unsupported, in line with
                    // StartUpToDateCheck below.
                    pfSupported[0] = 0;
                }
                if (pfReady != null && pfReady.Length > 0)
                {
                    pfReady[0] = Configuration.Provider.Project.IsBuilding ? 0 : 1;
                }
                Tracer.TraceRanges.Trace(TraceLevel.Global, "dwOptions: " + dwOptions + " pfSupported:" + pfSupported + " pfReady:" + pfReady);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.Global);
            }
        }

        int IVsBuildableProjectCfg.QueryStatus(out int pfBuildDone)
        {
            try
            {
                // pfBuildDone is the inverse of IsBuilding: 1 when no build is running, 0 while
                // one is.
                pfBuildDone = Configuration.Provider.Project.IsBuilding ? 0 : 1;
                Tracer.TraceRanges.Trace(TraceLevel.Global, "pfBuildDone: " + pfBuildDone);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                // On an exception the build is reported as done, so a waiting caller is not left
                // expecting completion.
                pfBuildDone = 1;
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.Global);
            }
        }

        int IVsBuildableProjectCfg.StartBuild(IVsOutputWindowPane pIVsOutputWindowPane, uint dwOptions)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Global, "pIVsOutputWindowPane: " + pIVsOutputWindowPane + " dwOptions: " + dwOptions);
                // Only bit 0 of dwOptions is tested: options 1 or 3 give verbose true, and 0 or 2
                // give false.
                bool verbose = (dwOptions & 1) == 1; // rebuild
                // Every callback registered so far receives status from this build, and S_OK is
                // returned once Build returns.
                Configuration.Provider.Project.Build(_sinks.Values, verbose);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.Global);
            }
        }

        int IVsBuildableProjectCfg.StartClean(IVsOutputWindowPane pIVsOutputWindowPane, uint dwOptions)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Global, "pIVsOutputWindowPane: " + pIVsOutputWindowPane + " dwOptions: " + dwOptions);
                // Clean performs no work and reports success.
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.Global);
            }
        }

        int IVsBuildableProjectCfg.StartUpToDateCheck(IVsOutputWindowPane pIVsOutputWindowPane, uint dwOptions)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Global, "pIVsOutputWindowPane: " + pIVsOutputWindowPane + " dwOptions: " + dwOptions);
                return VsUtilities.ReturnNonImplemented(TraceLevel.Global);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.Global);
            }
        }

        /// <summary>
        /// Stop does not interrupt a running build; it only traces and returns S_OK.
        /// </summary>
        int IVsBuildableProjectCfg.Stop(int fSync)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Global, "Stop fSync:" + fSync);
            return VSConstants.S_OK;
        }

        int IVsBuildableProjectCfg.UnadviseBuildStatusCallback(uint dwCookie)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Global, "UnadviseBuildStatusCallback dwCookie:" + dwCookie);
            // Removing an unknown cookie does nothing, and S_OK is returned either way.
            _sinks.Remove(dwCookie);
            return VSConstants.S_OK;
        }

        int IVsBuildableProjectCfg.Wait(uint dwMilliseconds, int fTickWhenMessageQNotEmpty)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Global, "E_NOTIMPL dwMilliseconds:" + dwMilliseconds + " fTickWhenMessageQNotEmpty:" + fTickWhenMessageQNotEmpty);
            return VsUtilities.ReturnNonImplemented(TraceLevel.Global);
        }

        int IVsBuildableProjectCfg.get_ProjectCfg(out IVsProjectCfg ppIVsProjectCfg)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Global, "get_ProjectCfg");
            // Returns the ProjectConfiguration given to the constructor, as its IVsProjectCfg
            // interface.
            ppIVsProjectCfg = Configuration;
            return VSConstants.S_OK;
        }

        #endregion
    }
}
