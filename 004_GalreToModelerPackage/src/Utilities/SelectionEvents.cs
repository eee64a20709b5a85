/*
 * Registers with the shell's selection-monitoring service for selection events and traces each
 * notification at Debug level. The constructor subscribes and keeps the returned cookie. Disposing
 * uses that cookie to unsubscribe. Every handler only writes a trace line and returns S_OK.
 */
using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Modeler.Diagnostics;

namespace GalreTo.Modeler.Package.Utilities
{
    /// <summary>
    /// Represents an <see cref="IVsSelectionEvents"/>.
    /// </summary>
    internal class SelectionEvents : IVsSelectionEvents, IDisposable
    {
        private IVsMonitorSelection _selection;
        /// <summary>
        /// The cookie returned by AdviseSelectionEvents; it is the only handle needed to
        /// unsubscribe in Dispose.
        /// </summary>
        private readonly uint _cookie;

        public SelectionEvents(IServiceProvider serviceProvider)
        {
            _selection = (IVsMonitorSelection)serviceProvider.GetService(typeof(SVsShellMonitorSelection));
            // A failed HRESULT throws here, so no instance exists whose subscription would need
            // undoing.
            VsUtilities.ThrowOnFailure(_selection.AdviseSelectionEvents(this, out _cookie));
        }

        /// <summary>
        /// Implemented explicitly, so it is reachable only through an IDisposable reference or a
        /// using block.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (_selection != null)
            {
                _selection.UnadviseSelectionEvents(_cookie);
                // Clearing the reference makes a second Dispose a no-op instead of unadvising the
                // same cookie twice.
                _selection = null;
            }
        }

        int IVsSelectionEvents.OnCmdUIContextChanged(uint cmdUiCookie, int active)
        {
            global::GalreTo.Modeler.Diagnostics.Tracer.TraceRanges.Trace(TraceLevel.Debug, "OnCmdUIContextChanged cmdUICookie=" + cmdUiCookie + " active=" + active);
            return VSConstants.S_OK;
        }

        int IVsSelectionEvents.OnElementValueChanged(uint elementid, object valueOld, object valueNew)
        {
            global::GalreTo.Modeler.Diagnostics.Tracer.TraceRanges.Trace(TraceLevel.Debug, "elementid=" + elementid + " valueOld=" + valueOld + " valueNew=" + valueNew);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Old and new selection are traced on two lines; returning S_OK lets the shell continue
        /// notifying other listeners.
        /// </summary>
        int IVsSelectionEvents.OnSelectionChanged(IVsHierarchy hierOld, uint itemidOld, IVsMultiItemSelect multiItemSelectOld, ISelectionContainer selectionContainerOld, IVsHierarchy hierNew, uint itemidNew, IVsMultiItemSelect multiItemSelectNew, ISelectionContainer selectionContainerNew)
        {
            global::GalreTo.Modeler.Diagnostics.Tracer.TraceRanges.Trace(TraceLevel.Debug, "hierOld=" + hierOld + " itemidOld=" + itemidOld + " multiItemSelectOld=" + multiItemSelectOld + " selectionContainerOld=" + selectionContainerOld);
            global::GalreTo.Modeler.Diagnostics.Tracer.TraceRanges.Trace(TraceLevel.Debug, "hierNew=" + hierNew + " itemidNew=" + itemidNew + " multiItemSelectNew=" + multiItemSelectNew + " selectionContainerNew=" + selectionContainerNew);
            return VSConstants.S_OK;
        }
    }
}
