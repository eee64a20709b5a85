/*
 * Answers OLE service queries for a project node by tracing the requested service and interface
 * ids and returning E_NOINTERFACE. If tracing throws, the exception is reported and VsUtilities
 * supplies a failure code. On both paths the output pointer is left zero.
 */
using System;

using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

using GalreTo.Modeler.Diagnostics;
using GalreTo.Runtime.Diagnostics;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package.Utilities
{
    class ItemOleServiceProvider : Microsoft.VisualStudio.OLE.Interop.IServiceProvider
    {
        private CfxNode _node;

        public ItemOleServiceProvider(CfxNode node)
        {
            _node = node;
        }

        #region IServiceProvider Members

        public virtual int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            try
            {
                ppvObject = IntPtr.Zero;
                Tracer.TraceRanges.Trace(TraceLevel.Project, "guidService=" + guidService + " riid=" + riid);
                return Microsoft.VisualStudio.VSConstants.E_NOINTERFACE;
            }
            catch (Exception ex)
            {
                ppvObject = IntPtr.Zero;
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.Project);
            }
        }

        #endregion
    }
}
