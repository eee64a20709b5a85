/*
 * Subscribes to the Visual Studio selection monitor when constructed and unsubscribes when
 * disposed. Each selection, element-value or command UI context change is only traced at
 * TraceRanges2 level and answered with S_OK.
 */
using System;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Modeler.Diagnostics;

namespace GalreTo.Modeler.Package.Utilities
{
    internal class SelectionEvents : IVsSelectionEvents, IDisposable
    {
        private IVsMonitorSelection _selection;
        /// <summary>
        /// Set through the out argument during subscription, and kept for UnadviseSelectionEvents
        /// in Dispose.
        /// </summary>
        private readonly uint _cookie;

        public SelectionEvents(IServiceProvider serviceProvider)
        {
            _selection = (IVsMonitorSelection)serviceProvider.GetService(typeof(SVsShellMonitorSelection));
            // A failed subscription throws here, so a constructed instance is always subscribed.
            VsUtilities.ThrowOnFailure(_selection.AdviseSelectionEvents(this, out _cookie));
        }

        void IDisposable.Dispose()
        {
            if (_selection != null)
            {
                // Setting _selection to null marks the object disposed, so a repeated Dispose does
                // not unsubscribe twice.
                _selection.UnadviseSelectionEvents(_cookie);
                _selection = null;
            }
        }

        int IVsSelectionEvents.OnCmdUIContextChanged(uint cmdUICookie, int active)
        {
            Tracer.TraceRanges.Trace(TraceLevel.TraceRanges2, "OnCmdUIContextChanged cmdUICookie=" + cmdUICookie + " active=" + active);
            return VSConstants.S_OK;
        }

        int IVsSelectionEvents.OnElementValueChanged(uint elementid, object valueOld, object valueNew)
        {
            Tracer.TraceRanges.Trace(TraceLevel.TraceRanges2, "elementid=" + elementid + " valueOld=" + valueOld + " valueNew=" + valueNew);
            return VSConstants.S_OK;
        }

        int IVsSelectionEvents.OnSelectionChanged(IVsHierarchy hierOld, uint itemidOld, IVsMultiItemSelect multiItemSelectOld, ISelectionContainer selectionContainerOld, IVsHierarchy hierNew, uint itemidNew, IVsMultiItemSelect multiItemSelectNew, ISelectionContainer selectionContainerNew)
        {
            // The old and new selection are written as two separate trace lines.
            Tracer.TraceRanges.Trace(TraceLevel.TraceRanges2, "hierOld=" + hierOld + " itemidOld=" + itemidOld + " multiItemSelectOld=" + multiItemSelectOld + " selectionContainerOld=" + selectionContainerOld);
            Tracer.TraceRanges.Trace(TraceLevel.TraceRanges2, "hierNew=" + hierNew + " itemidNew=" + itemidNew + " multiItemSelectNew=" + multiItemSelectNew + " selectionContainerNew=" + selectionContainerNew);
            return VSConstants.S_OK;
        }
    }
}
