/*
 * Provides the document data for a surface node. Its dirty state comes from the node's model part,
 * and marking it dirty calls ShapesChanged on that model node. Saving writes nothing and reports
 * success.
 */
using System;
using System.Runtime.InteropServices;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Model;
using GalreTo.Runtime.Diagnostics;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package
{
    [ComVisible(true)]
    internal sealed class CfxSurfaceData : DocData
    {
        private CfxSurfaceNode _surfaceNode;
        /// <summary>
        /// Passes the surface node's project node to DocData, which uses that node's Site for
        /// running-document-table and text-buffer services.
        /// </summary>
        public CfxSurfaceData(CfxSurfaceNode surfaceNode)
            : base(surfaceNode.ProjectNode)
        {
            this._surfaceNode = surfaceNode;

            this.IsReloadable = true;
            // Same GUID literal as CfxSurfaceEditorFactory's Guid attribute, so GetGuidEditorType
            // reports that factory as this document's editor.
            this.EditorTypeGuid = new Guid("00000005-0013-0000-0000-000000c0def1");
        }

        public override bool IsDirty
        {
            get
            {
                // With no model node or no part there is nothing to save, so the document reads as
                // clean.
                if (this._surfaceNode.ModelNode == null || _surfaceNode.ModelNode.Part == null)
                {
                    return false;
                }
                return _surfaceNode.ModelNode.Part.IsDirty;
            }
            set
            {
                // Setting false does nothing here, so clearing the dirty state is left to the
                // model part.
                if (value)
                {
                    this._surfaceNode.ModelNode.ShapesChanged();
                }
            }
        }

        /// <summary>
        /// Writes nothing and reports success, with no new moniker and no cancel; the flags are
        /// only traced.
        /// </summary>
        protected override int SaveDocData(VSSAVEFLAGS flags, out string mkDocumentNew, out int saveCanceled)
        {
            saveCanceled = 0;
            mkDocumentNew = null;

            Tracer.TraceRanges.Trace(TraceLevel.RunSurface, "flags=" + flags);

            return VSConstants.S_OK;
        }

    }
}
