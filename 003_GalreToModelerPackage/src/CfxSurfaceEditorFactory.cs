/*
 * Creates editors for surface documents under the GUID set on the class. CreateEditorInstance
 * checks the create flags, then looks up the moniker in a CfxProjectNode hierarchy. When that
 * finds a CfxSurfaceNode, it returns a new pane and the node's shared Data as COM pointers.
 * Otherwise it asks the project to open the file in the XML editor and returns S_OK with both
 * pointers left zero. That fallback uses the raw provider that only SetSite stores, so SetSite
 * must run before it. MapLogicalView accepts only the primary logical view.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Runtime.Diagnostics;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using IServiceProvider = System.IServiceProvider;
using IOleServiceProvider = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package
{
    [ComVisible(true)]
    [Guid("00000005-0013-0000-0000-000000c0def1")]
    public class CfxSurfaceEditorFactory : IVsEditorFactory
    {
        [SuppressMessage("Microsoft.Reliability", "CA2006:UseSafeHandleToEncapsulateNativeResources")]
        private IServiceProvider _site;
        private readonly GalreToPackage _package;
        /// <summary>
        /// Null until SetSite runs; only the XML-editor fallback reads it.
        /// </summary>
        private IOleServiceProvider _serviceProvider;

        public CfxSurfaceEditorFactory(GalreToPackage package)
        {
            this._site = package;
            this._package = package;
        }

        #region IVsEditorFactory Members

        int IVsEditorFactory.Close()
        {
            return VSConstants.S_OK;
        }

        int IVsEditorFactory.CreateEditorInstance(uint createEditorFlags, string moniker, string physicalView, IVsHierarchy hierarchy, uint itemid, IntPtr existingDocData, out IntPtr windowFrame, out IntPtr documentData, out string editorCaption, out Guid commandUiGuid, out int createDocumentWindowFlags)
        {
            Tracer.TraceRanges.Trace(TraceLevel.RunRanges, "itemid=" + itemid + " pvHier=" + hierarchy + " grfCreateDoc=" + createEditorFlags + " pszMkDocument=" + moniker + " pszPhysicalView=" + physicalView + " punkDocDataExisting=" + existingDocData);

            // Every out value is set before any return, so each early exit hands back zero
            // pointers, no caption and no window flags.
            windowFrame = IntPtr.Zero;
            documentData = IntPtr.Zero;
            editorCaption = null;
            // The command UI GUID is the same literal as this factory's Guid attribute.
            commandUiGuid = new Guid("00000005-0013-0000-0000-000000c0def1");
            createDocumentWindowFlags = 0;

            // Fails only when neither CEF_OPENFILE nor CEF_SILENT is set. For example, flags of 0
            // give E_INVALIDARG, while CEF_SILENT alone passes.
            if ((createEditorFlags & (VSConstants.CEF_OPENFILE | VSConstants.CEF_SILENT)) == 0)
            {
                Tracer.TraceRanges.Trace(TraceLevel.RunRanges, "Invalid args");
                return VSConstants.E_INVALIDARG;
            }

            try
            {
                // A hierarchy that is not a CfxProjectNode, or a moniker that does not resolve to
                // a CfxSurfaceNode, falls through to the XML editor.
                CfxProjectNode projectNode = hierarchy as CfxProjectNode;
                if (projectNode != null)
                {
                    CfxSurfaceNode editorNode = projectNode.GetNode(moniker) as CfxSurfaceNode;
                    if (editorNode != null)
                    {
                        // Each call gets a fresh pane, but every pane shares the single Data
                        // object held by the node.
                        CfxSurfaceEditorPane editorPane = editorNode.GetNewPane();

                        // Marshal.GetIUnknownForObject adds a COM reference that the caller
                        // receives along with the pointer.
                        windowFrame = Marshal.GetIUnknownForObject(editorPane);
                        documentData = Marshal.GetIUnknownForObject(editorNode.Data);

                        Tracer.TraceRanges.Trace(TraceLevel.RunRanges, "ppunkDocView=" + windowFrame + " ppunkDocData=" + documentData);

                        return VSConstants.S_OK;
                    }
                }

                // Both out pointers are still zero here, and S_OK is still returned.
                VsUtilities.OpenEditorViaProject(_serviceProvider, moniker, Constants.GuidXmlEditor);

                Tracer.TraceRanges.Trace(TraceLevel.RunRanges, "open as xml ppunkDocView=" + windowFrame + " ppunkDocData=" + documentData);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                // Exceptions are reported and turned into a failure HRESULT so they do not cross
                // the COM boundary.
                ExceptionHandler.Current.Report(ex);

                return VsUtilities.ReturnFail(TraceLevel.RunRanges);
            }
        }

        int IVsEditorFactory.MapLogicalView(ref Guid logicalView, out string physicalView)
        {
            physicalView = null;

            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.RunRanges, "rguidLogicalView=" + logicalView);

                // The primary view returns S_OK with a null physical view; any other view is
                // reported as not implemented.
                if (VSConstants.LOGVIEWID_Primary == logicalView)
                    return VSConstants.S_OK;

                return VsUtilities.ReturnNonImplemented(TraceLevel.RunRanges);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);

                return VsUtilities.ReturnFail(TraceLevel.RunRanges);
            }
        }

        int IVsEditorFactory.SetSite(IOleServiceProvider site)
        {
            Tracer.TraceRanges.Trace(TraceLevel.RunRanges, "serviceProvider=" + site);

            // Keeps the managed wrapper for IServiceProvider callers and the raw OLE provider for
            // the XML-editor fallback.
            this._site = new ServiceProvider(site);
            this._serviceProvider = site;
            return VSConstants.S_OK;
        }

        #endregion
    }
}
