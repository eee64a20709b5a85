/*
 * Task list provider that also listens to solution events. It registers for those events in the
 * constructor and keeps the cookie so Dispose can unregister. When a project is about to close, it
 * removes the error tasks whose hierarchy is that project, and for a CfxProjectNode also those of
 * its background and synchronizer hierarchies. Every other solution event only returns 0.
 */
using System;
using System.Windows.Forms;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using GalreTo.Model;
using GalreTo.Runtime;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.Utilities;
using GalreTo.Model.Common;
using GalreTo.Modeler.Package.Resources;
using GalreTo.Modeler.Diagnostics;

namespace GalreTo.Modeler.Package.Utilities
{
    /// <summary>
    /// Add technical support to minimize code for TaskList utilities
    /// </summary>
    public class AutoTaskProvider : TaskProvider, IVsSolutionEvents
    {
        /// <summary>
        /// Cookie from AdviseSolutionEvents; zero is treated as not registered when disposing.
        /// </summary>
        uint _solutionEventsCookie;
        IServiceProvider _provider;

        public AutoTaskProvider(IServiceProvider provider)
            : base(provider)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");

            this._provider = provider;

            IVsSolution svcSol = (IVsSolution)provider.GetService(typeof(SVsSolution));
            // A failing HRESULT throws here, so construction fails if solution events cannot be
            // registered.
            VsUtilities.ThrowOnFailure(svcSol.AdviseSolutionEvents(this, out this._solutionEventsCookie));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Unregisters only when registration produced a cookie and a provider is available.
            if (this._solutionEventsCookie > 0 && this._provider != null)
            {
                IVsSolution svcSol = (IVsSolution)this._provider.GetService(typeof(SVsSolution));
                svcSol.UnadviseSolutionEvents(this._solutionEventsCookie);
            }
        }

        public void ClearTasks(IVsHierarchy hierarchy)
        {
            // A null hierarchy matches nothing, so the method returns without touching the list.
            if (hierarchy == null)
                return;

            // Matching tasks are collected first and removed in a second pass, so Tasks is not
            // changed while it is being enumerated.
            System.Collections.Generic.List<Task> remainings = new System.Collections.Generic.List<Task>();

            foreach (Task parentTask in Tasks)
            {
                // Only tasks that implement IVsErrorItem can report a hierarchy; all other tasks
                // are kept.
                if (parentTask is IVsErrorItem)
                {
                    IVsHierarchy itemHierarchy;
                    (parentTask as IVsErrorItem).GetHierarchy(out itemHierarchy);
                    if (hierarchy.Equals(itemHierarchy))
                        remainings.Add(parentTask);
                }
            }

            foreach (Task taskToRemove in remainings)
            {
                try
                {
                    // A failed removal is ignored so the remaining matches are still removed.
                    Tasks.Remove(taskToRemove);
                }
                catch
                {
                }
            }
        }
        #region IVsSolutionEvents Members

        int IVsSolutionEvents.OnAfterCloseSolution(object pUnkReserved)
        {
            return 0;
        }

        int IVsSolutionEvents.OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy)
        {
            return 0;
        }

        int IVsSolutionEvents.OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded)
        {
            return 0;
        }

        int IVsSolutionEvents.OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
        {
            return 0;
        }

        int IVsSolutionEvents.OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Status, "OnBeforeCloseProject pHierarchy:" + pHierarchy + " fRemoved:" + fRemoved);

                // Clears tasks for the closing project itself, then for its two helper hierarchies
                // when it is a CfxProjectNode.
                this.ClearTasks(pHierarchy);

                CfxProjectNode cfxPHierarchy = pHierarchy as CfxProjectNode;
                if (cfxPHierarchy != null)
                {
                    this.ClearTasks(cfxPHierarchy._backgroundHierarchy);
                    this.ClearTasks(cfxPHierarchy._synchronizerHierarchy);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are handled here and not propagated, so the event still returns 0 and
                // the close goes ahead.
                ExceptionHandler.HandleException(ex);
            }

            return 0;
        }

        int IVsSolutionEvents.OnBeforeCloseSolution(object pUnkReserved)
        {
            return 0;
        }

        int IVsSolutionEvents.OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy)
        {
            return 0;
        }

        int IVsSolutionEvents.OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel)
        {
            return 0;
        }

        int IVsSolutionEvents.OnQueryCloseSolution(object pUnkReserved, ref int pfCancel)
        {
            return 0;
        }

        int IVsSolutionEvents.OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel)
        {
            return 0;
        }

        #endregion
    }
}
