/*
 * Handle for a document lock holder in the running document table. Code inside the assembly stores
 * the registration cookie in Cookie, and Dispose unregisters that cookie from the table once. The
 * close and show callbacks only trace and return success.
 */
using System;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Modeler.Diagnostics;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;


namespace GalreTo.Modeler.Package.Utilities
{
    internal class DocumentLockHolder : IVsDocumentLockHolder, IDisposable
    {
        private readonly IVsRunningDocumentTable _table;

        /// <summary>
        /// Without a table, Dispose has nothing to unregister and does nothing.
        /// </summary>
        public DocumentLockHolder(): this(null)
        { }

        public uint Cookie
        {
            get;
            internal set;
        }

        internal DocumentLockHolder(IVsRunningDocumentTable table)
        {
            this._table = table;
        }

        int IVsDocumentLockHolder.CloseDocumentHolder(uint dwSaveOptions)
        {
            try
            {
                // The save options are cast to __FRAMECLOSE only so the trace shows them by name.
                __FRAMECLOSE close = (__FRAMECLOSE)dwSaveOptions;
                Tracer.TraceRanges.Trace(TraceLevel.BuildToolbox, "close=" + close);
                return VsUtilities.Ok;
            }
            catch (Exception ex)
            {
                // Unlike the configuration provider's failure-code style, the exception is
                // reported and then rethrown to the caller.
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        int IVsDocumentLockHolder.ShowDocumentHolder()
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.BuildToolbox, "");
                return VsUtilities.Ok;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        #region IDisposable Members

        public void Dispose()
        { 
            // A cookie of zero means not registered; resetting Cookie to 0 turns a second Dispose
            // into a no-op.
            if(this._table != null && this.Cookie != 0 )
            {
                this._table.UnregisterDocumentLockHolder(this.Cookie);
                this.Cookie = 0;
            }
        }


        #endregion
    }
}
