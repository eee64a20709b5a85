/*
 * Keeps task list items in step with the projects in the solution. On construction it subscribes
 * to solution events. When a project is about to close, it removes every error-style task tied to
 * that project's hierarchy, plus those tied to the two secondary hierarchies of a CfxProjectNode.
 * Dispose needs the subscription cookie obtained in the constructor to unsubscribe. All other
 * solution events are acknowledged with 0 (S_OK) and otherwise ignored.
 */
using System;
using System.Collections.Generic;
using GalreTo.Runtime.Diagnostics;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Modeler.Diagnostics;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package.Utilities
{
    public class AutoTaskProvider : TaskProvider, IVsSolutionEvents
    {
        /// <summary>
        /// Cookie returned by AdviseSolutionEvents; Dispose treats a value of 0 as no subscription.
        /// </summary>
        uint _solutionEventsCookie;
        IServiceProvider _provider;

        public AutoTaskProvider(IServiceProvider provider) : base(provider)
        {
            if (provider == null)
                throw new ArgumentNullException("provider");
            _provider = provider;
            IVsSolution solution = (IVsSolution)provider.GetService(typeof(SVsSolution));
            // Passing this registers the IVsSolutionEvents implementation below, and the cookie
            // written here is needed later to unadvise.
            VsUtilities.ThrowOnFailure(solution.AdviseSolutionEvents(this, out _solutionEventsCookie));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Unsubscribes only when a cookie was obtained; the solution service is looked up
            // again rather than kept from the constructor.
            if (_solutionEventsCookie > 0 && _provider != null)
            {
                IVsSolution solution = (IVsSolution)_provider.GetService(typeof(SVsSolution));
                solution.UnadviseSolutionEvents(_solutionEventsCookie);
            }
        }

        /// <summary>
        /// Matches tasks by hierarchy using Equals. Tasks that do not implement IVsErrorItem are
        /// never removed, and a null hierarchy removes nothing.
        /// </summary>
        public void ClearTasks(IVsHierarchy hierarchy)
        {
            if (hierarchy == null)
                return;
            List<TaskListItem> tasks = new List<TaskListItem>();
            foreach (TaskListItem task in Tasks)
            {
                IVsErrorItem errorItem = task as IVsErrorItem;
                if (errorItem != null)
                {
                    IVsHierarchy taskHierarchy;
                    errorItem.GetHierarchy(out taskHierarchy);
                    if (hierarchy.Equals(taskHierarchy))
                    {
                        tasks.Add(task);
                    }
                }
            }
            // Removal happens in a second pass so Tasks is not modified while the loop above
            // enumerates it. A task whose removal throws is skipped, and the rest are still
            // removed.
            foreach (TaskListItem task in tasks)
            {
                try
                {
                    Tasks.Remove(task);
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

        /// <summary>
        /// Errors go to the exception handler and 0 is still returned, so the close notification
        /// reports success even when clearing fails.
        /// </summary>
        int IVsSolutionEvents.OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.External, "OnBeforeCloseProject pHierarchy:" + pHierarchy + " fRemoved:" + fRemoved);
                ClearTasks(pHierarchy);
                CfxProjectNode project = pHierarchy as CfxProjectNode;
                if (project != null)
                {
                    ClearTasks(project._backgroundHierarchy);
                    ClearTasks(project._synchronizerHierarchy);
                }
            }
            catch (Exception ex)
            {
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
