/*
 * Implements the Visual Studio hierarchy, per-item persistence and delete-handler callbacks of the
 * project node. Each call maps the COM item id (or canonical name) to a CfxNode through GetNode
 * and hands the real work to that node. The IVsHierarchy members forward to their IVsUIHierarchy
 * counterparts, and the IVsPersistHierarchyItem members to IVsPersistHierarchyItem2, so each
 * behaviour is written once. Results are HRESULT-style ints: 0 for success, with failures and
 * not-implemented answers produced by VsUtilities helpers tagged with a trace level, and most
 * methods catch exceptions so they become failure codes instead of crossing the COM boundary.
 * State shared across calls includes the site stored by SetSite, the event sink table keyed by
 * cookie, and the IsSaving flag raised around a save.
 */
namespace GalreTo.Modeler.Package {
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.OLE.Interop;
    using Microsoft.VisualStudio.Package;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using GalreTo.Modeler;
    using GalreTo.Modeler.Package.Utilities;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Web;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using SytaRa;
    using System.Linq;
    using GalreTo.Model;
    using GalreTo.Runtime;
    using GalreTo.Runtime.Utilities;
    using GalreTo.Model.Common;
    using GalreTo.Producers;
    using GalreTo.Runtime.Diagnostics;
    using GalreTo.Runtime.Database;
    using GalreTo.Modeler.Diagnostics;
    using OLECMDTEXT = GalreTo.Modeler.Package.Utilities.OLECMDTEXT;
    using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;
    
    public partial class CfxProjectNode : CfxNode, IVsGetCfgProvider, IVsProject3, IVsProject2, IVsProject, IPersistFileFormat, IPersist, IVsProjectBuildSystem, IVsSccProject2, IVsUIHierarchy, IVsHierarchy, IVsPersistHierarchyItem2, IVsPersistHierarchyItem, IVsHierarchyDeleteHandler, IVsHierarchyDropDataTarget, IVsHierarchyDropDataSource2, IVsHierarchyDropDataSource, IVsProjectSpecialFiles, IOleComponent, IDisposable {
        
        /// <summary>
        /// Explicit interface members can only be reached through the interface type, so the cast
        /// to IVsUIHierarchy is what lets both interfaces share one implementation; the same
        /// pattern is used by every IVsHierarchy member below.
        /// </summary>
        int IVsHierarchy.ParseCanonicalName(string pszName, out uint pitemid) {
            return ((IVsUIHierarchy)(this)).ParseCanonicalName(pszName, out pitemid);
        }
        /// <summary>
        /// Resolves the name with the string overload of GetNode; pitemid is zeroed first so the
        /// out parameter has a defined value when the lookup fails and the failure code is
        /// returned.
        /// </summary>
        int IVsUIHierarchy.ParseCanonicalName(string pszName, out uint pitemid) {
            pitemid = 0;
            Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "pszName:" + pszName);
            CfxNode node = GetNode(pszName);
            if ((node != null)) {
                pitemid = node.Id;
                return 0;
            }
            return VsUtilities.ReturnFail(TraceLevel.HierarchyError);
        }
        int IVsHierarchy.QueryClose(out int pfCanClose) {
            return ((IVsUIHierarchy)(this)).QueryClose(out pfCanClose);
        }
        /// <summary>
        /// Reports that the project can close without consulting any node, dirty state or save in
        /// progress.
        /// </summary>
        int IVsUIHierarchy.QueryClose(out int pfCanClose) {
            pfCanClose = 1;
            Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "pfCanClose:" + pfCanClose);
            return 0;
        }
        /// <summary>
        /// Fills the cmdf field of each OLECMD entry in place and can set the command text; the
        /// caller reads the array back, so every path writes only into prgCmds and pCmdText.
        /// </summary>
        int IVsUIHierarchy.QueryStatusCommand(uint itemid, ref Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText) {
            try {
                // can be called for us or parent project
                string outText = null;
                // VSITEMID_SELECTION means the call is about the current selection, so the status
                // comes from the selected nodes rather than from one node looked up by id.
                if (itemid == VSConstants.VSITEMID_SELECTION) {
                    // we are called for our project (like close for example)
                    if (((prgCmds != null) 
                                && (prgCmds.Length > 0))) {
                        // For each command the selected nodes are polled in turn: the first answer
                        // becomes the baseline, and the first node that answers differently
                        // collapses the result to NotSupported and stops the loop. Example: three
                        // selected nodes answering A, A, B give NotSupported after the third; A,
                        // A, A give A.
                        for (int i = 0; (i < prgCmds.Length); i = (i + 1)) {
                            // Stays null when nothing is selected, in which case the entry's cmdf
                            // is left exactly as the caller supplied it.
                            CfxNode.CommandStatus? commandStatus = null;
                            foreach (CfxNode node in GetSelectedNodes()) {
                                // is the status different of others, then it is mixed state
                                if ((commandStatus != null)) {
                                    // already have result
                                    CfxNode.CommandStatus qr = node.QueryMultipleNodeCommandStatus(pguidCmdGroup, prgCmds[i].cmdID, ref outText);
                                    // GetValueOrDefault is only reached after the null check, so
                                    // it always returns the baseline status here.
                                    if ((qr != commandStatus.GetValueOrDefault())) {
                                        commandStatus = CfxNode.CommandStatus.NotSupported;
                                        break;
                                    }
                                }
                                else {
                                    // first result
                                    commandStatus = node.QueryMultipleNodeCommandStatus(pguidCmdGroup, prgCmds[i].cmdID, ref outText);
                                }
                            }
                            if ((commandStatus != null)) {
                                prgCmds[i].cmdf = ((uint)(commandStatus.Value));
                            }
                        }
                    }
                    // outText is passed by ref through every node query, so the text written here
                    // is whatever the last query that changed it left behind; it is copied out
                    // only when the caller asked for the command name.
                    if ((outText != null)) {
                        OLECMDTEXT.OLECMDTEXTF cmd = OLECMDTEXT.GetFlags(pCmdText);
                        if ((cmd == OLECMDTEXT.OLECMDTEXTF.OLECMDTEXTF_NAME)) {
                            OLECMDTEXT.SetText(pCmdText, outText);
                        }
                    }
                    return 0;
                }
                // From here the call concerns one item; an unknown id fails the whole call before
                // any cmdf entry is written.
                CfxNode node1 = GetNode(itemid);
                if ((node1 == null)) {
                    Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "itemid:" + itemid + ". Node " + itemid + " is not found");
                    return (VsUtilities.ReturnFail(TraceLevel.HierarchyError));
                }
                if (((prgCmds != null) 
                            && (prgCmds.Length > 0))) {
                    for (int i = 0; (i < prgCmds.Length); i = (i + 1)) {
                        // is it the Show All Files command?
                        if (((pguidCmdGroup == VSConstants.VSStd2K) 
                                    && (prgCmds[i].cmdID == (uint)VSConstants.VSStd2KCmdID.SHOWALLFILES))) {
                            // Show All Files is answered by the project itself rather than by the
                            // node: always enabled and supported, and additionally latched (shown
                            // as checked) while ShowAllFiles is on.
                            if (this.ShowAllFiles) {
                                prgCmds[i].cmdf = ((uint)((OLECMDF.OLECMDF_ENABLED | OLECMDF.OLECMDF_SUPPORTED) 
                                            | OLECMDF.OLECMDF_LATCHED));
                            }
                            else {
                                prgCmds[i].cmdf = ((uint)((OLECMDF.OLECMDF_ENABLED | OLECMDF.OLECMDF_SUPPORTED)));
                            }
                        }
                        else {
                            // The node's CommandStatus is cast straight to uint, so its numeric
                            // value is used unchanged as the OLECMDF flag word.
                            prgCmds[i].cmdf = ((uint)(node1.QueryNodeCommandStatus(pguidCmdGroup, prgCmds[i].cmdID, ref outText)));
                        }
                    }
                }
                if ((outText != null)) {
                    OLECMDTEXT.OLECMDTEXTF cmd = OLECMDTEXT.GetFlags(pCmdText);
                    if ((cmd == OLECMDTEXT.OLECMDTEXTF.OLECMDTEXTF_NAME)) {
                        OLECMDTEXT.SetText(pCmdText, outText);
                    }
                }
                // Tracing looks only at the first command of the array and only when
                // MustTraceCommand selects it, which keeps frequent status polls out of the trace.
                if (((prgCmds != null) 
                            && CfxNode.MustTraceCommand(pguidCmdGroup, prgCmds[0].cmdID, prgCmds[0].cmdf))) {
                    Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "IVUH id:" + itemid + " " + CfxNode.TraceCommands(this, pguidCmdGroup, prgCmds));
                }
                return 0;
            }
            catch (Exception e) {
                // Any exception turns into a failure code; cmdf entries already written before the
                // exception stay in the caller's array.
                Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "Exception e:" + e);
                return (VsUtilities.ReturnFail(TraceLevel.HierarchyError));
            }
        }
        int IVsHierarchy.SetGuidProperty(uint itemid, int propid, ref Guid rguid) {
            return ((IVsUIHierarchy)(this)).SetGuidProperty(itemid, propid, ref rguid);
        }
        /// <summary>
        /// GUID-valued properties take no separate route: the Guid is boxed and set through the
        /// general SetProperty, so the node receives it as an object.
        /// </summary>
        int IVsUIHierarchy.SetGuidProperty(uint itemid, int propid, ref Guid rguid) {
            Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "itemid:" + itemid + " propid:" + VsUtilities.TracePropertyId(propid) + " rguid:" + rguid);
            return ((IVsUIHierarchy)(this)).SetProperty(itemid, propid, rguid);
        }
        int IVsHierarchy.SetProperty(uint itemid, int propid, object @var) {
            return ((IVsUIHierarchy)(this)).SetProperty(itemid, propid, @var);
        }
        int IVsUIHierarchy.SetProperty(uint itemid, int propid, object @var) {
            // Properties of the selection cannot be set through this path. The caller gets
            // not-implemented, not a failure.
            if (itemid == VSConstants.VSITEMID_SELECTION) {
                return VsUtilities.ReturnNonImplemented(TraceLevel.HierarchyError);
            }
            try {
                CfxNode node = this.GetNode(itemid);
                if ((node == null)) {
                    Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "propertyId:" + VsUtilities.TracePropertyId(propid) + ". Node " + itemid + " is not found, var:" + @var);
                    // An unknown node answers DISP_E_MEMBERNOTFOUND, not the general failure code
                    // the other lookups in this class return.
                    return VSConstants.DISP_E_MEMBERNOTFOUND;
                }
                // The raw propid is cast to __VSHPROPID before the node sees it, so the node's
                // SetPropertyValue decides which ids it accepts; exceptions it throws are reported
                // and become a failure code.
                Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "propertyId:" + VsUtilities.TracePropertyId(propid) + " <- " + @var + " (" + Tracer.GetTypeName(@var) + ")");
                // __VSHPROPID
                node.SetPropertyValue(((__VSHPROPID)(propid)), @var);
                return 0;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                return (VsUtilities.ReturnFail(TraceLevel.HierarchyError));
            }
        }
        int IVsHierarchy.SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp) {
            return ((IVsUIHierarchy)(this)).SetSite(psp);
        }
        int IVsUIHierarchy.SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp) {
            try {
                Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "psp:" + psp);
                // The OLE service provider is wrapped in the managed ServiceProvider and then in
                // ServiceProviderWrapper, and the result replaces whatever _site held before.
                this._site = new ServiceProviderWrapper(new ServiceProvider(psp));
                return 0;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                return (VsUtilities.ReturnFail(TraceLevel.HierarchyError));
            }
        }
        int IVsHierarchy.UnadviseHierarchyEvents(uint cookie) {
            return ((IVsUIHierarchy)(this)).UnadviseHierarchyEvents(cookie);
        }
        int IVsUIHierarchy.UnadviseHierarchyEvents(uint cookie) {
            Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "SinkId:" + cookie);
            IVsHierarchyEvents sink;
            // An unknown cookie is ignored and the call still succeeds, so unadvising the same
            // cookie twice does no harm.
            if (this._eventSinks.TryGetValue(cookie, out sink)) {
                Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "Sink:" + Tracer.GetComObjectTypeName(sink));
                this._eventSinks.Remove(cookie);
            }
            return 0;
        }
        int IVsHierarchy.Unused0() {
            return ((IVsUIHierarchy)(this)).Unused0();
        }
        int IVsHierarchy.Unused1() {
            return ((IVsUIHierarchy)(this)).Unused1();
        }
        int IVsHierarchy.Unused2() {
            return ((IVsUIHierarchy)(this)).Unused2();
        }
        int IVsHierarchy.Unused3() {
            return ((IVsUIHierarchy)(this)).Unused3();
        }
        int IVsHierarchy.Unused4() {
            return ((IVsUIHierarchy)(this)).Unused4();
        }
        /// <summary>
        /// The trace call passes null as its message, so only the fact that the member was called
        /// is recorded.
        /// </summary>
        int IVsUIHierarchy.Unused0() {
            Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, null);
            // The reserved slots of the interface answer only E_NOTIMPL.
            return VSConstants.E_NOTIMPL;
        }
        int IVsUIHierarchy.Unused1() {
            Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, null);
            return VSConstants.E_NOTIMPL;
        }
        int IVsUIHierarchy.Unused2() {
            Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, null);
            return VSConstants.E_NOTIMPL;
        }
        int IVsUIHierarchy.Unused3() {
            Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, null);
            return VSConstants.E_NOTIMPL;
        }
        int IVsUIHierarchy.Unused4() {
            Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, null);
            return VSConstants.E_NOTIMPL;
        }
        /// <summary>
        /// Prefers the dirty flag of the document data when the caller passes a pointer to an
        /// IVsPersistDocData; only when that is absent or answers with a negative HRESULT does the
        /// node's own IsDirty decide.
        /// </summary>
        int IVsPersistHierarchyItem2.IsItemDirty(uint itemId, IntPtr docData, out int isDirty) {
            isDirty = 0;
            try {
                // The node is looked up first but checked only after the document data path, so an
                // unknown item id can still succeed when its document data answers.
                CfxNode node = GetNode(itemId);
                if ((docData != IntPtr.Zero)) {
                    IVsPersistDocData docd = (Marshal.GetObjectForIUnknown(docData) as IVsPersistDocData);
                    if ((docd != null)) {
                        int hr = 0;
                        // Exceptions from IsDocDataDirty are swallowed here; hr then keeps its
                        // initial 0 and the method returns success.
                        try {
                            hr = docd.IsDocDataDirty(out isDirty);
                        }
                        catch {
                        }
                        if ((hr >= 0)) {
                            return 0;
                        }
                    }
                }
                if ((node == null)) {
                    Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "itemId:" + itemId + ". Node is not found");
                    return (VsUtilities.ReturnFail(TraceLevel.HierarchyError));
                }
                isDirty = (node.IsDirty ? 1 : 0);
                Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "itemId:" + itemId + " from node -> isDirty:" + isDirty + " url:" + node.Url);
                return 0;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                return (VsUtilities.ReturnFail(TraceLevel.HierarchyError));
            }
        }
        /// <summary>
        /// A non-zero fIgnore calls AddIgnoreFileChanges and zero calls RemoveIgnoreFileChanges, so
        /// callers are expected to pair the two for the same item.
        /// </summary>
        int IVsPersistHierarchyItem2.IgnoreItemFileChanges(uint itemid, int fIgnore) {
            Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "itemid:" + itemid + " fIgnore:" + fIgnore);
            // The selection does not take part in file change suppression.
            if (itemid == VSConstants.VSITEMID_SELECTION) {
                return VsUtilities.ReturnNonImplemented(TraceLevel.HierarchyError);
            }
            try {
                CfxNode node = GetNode(itemid);
                if ((node == null)) {
                    Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "itemid:" + itemid + ". Node is not found");
                    // Unlike the other lookups, an unknown node here is treated as success, so
                    // suppressing file changes for an item that no longer exists is not an error.
                    return 0;
                }
                if ((fIgnore != 0)) {
                    node.AddIgnoreFileChanges();
                }
                else {
                    node.RemoveIgnoreFileChanges();
                }
                Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "node:" + node.Url);
                return 0;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                return (VsUtilities.ReturnFail(TraceLevel.HierarchyError));
            }
        }
        int IVsPersistHierarchyItem2.IsItemReloadable(uint itemid, out int pfReloadable) {
            Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "itemid:" + itemid);
            // pfReloadable is already 1 when returning for the selection or on failure, so callers see
            // "reloadable" even then.
            pfReloadable = 1;
            if (itemid == VSConstants.VSITEMID_SELECTION) {
                return VsUtilities.ReturnNonImplemented(TraceLevel.HierarchyError);
            }
            try {
                CfxNode node = GetNode(itemid);
                if ((node == null)) {
                    return (VsUtilities.ReturnFail(TraceLevel.HierarchyError));
                }
                // For a known node the answer comes from IsReloadable, replacing the default 1 set
                // above.
                pfReloadable = (node.IsReloadable ? 1 : 0);
                Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "itemid reloadable:" + pfReloadable);
                return 0;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                return (VsUtilities.ReturnFail(TraceLevel.HierarchyError));
            }
        }
        /// <summary>
        /// No item is ever reloaded: a known node answers not-implemented and an unknown one fails.
        /// </summary>
        int IVsPersistHierarchyItem2.ReloadItem(uint itemid, uint dwReserved) {
            Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "NOTIMPL itemid:" + itemid + " dwReserved:" + dwReserved);
            if (itemid == VSConstants.VSITEMID_SELECTION) {
                return VsUtilities.ReturnNonImplemented(TraceLevel.HierarchyError);
            }
            try {
                CfxNode node = GetNode(itemid);
                if ((node == null)) {
                    return (VsUtilities.ReturnFail(TraceLevel.HierarchyError));
                }
                return VsUtilities.ReturnNonImplemented(TraceLevel.HierarchyError);
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                return (VsUtilities.ReturnFail(TraceLevel.HierarchyError));
            }
        }
        /// <summary>
        /// pfCanceled starts at 0 and is set from SaveNode: true (saved) gives 0, false gives 1.
        /// IsSaving is raised only for the duration of SaveNode and is cleared in the finally block
        /// even when an exception leaves the inner try.
        /// </summary>
        int IVsPersistHierarchyItem2.SaveItem(VSSAVEFLAGS dwSave, string pszSilentSaveAsName, uint itemid, IntPtr punkDocData, out int pfCanceled) {
            pfCanceled = 0;
            try {
                Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "START itemid:" + itemid + " dwSave:" + dwSave + " punkDocData:" + punkDocData + " pszSilentSaveAsName:" + pszSilentSaveAsName);
                CfxNode node = GetNode(itemid);
                if ((node == null)) {
                    Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "itemid:" + itemid + ". Node is not found");
                    return (VsUtilities.ReturnFail(TraceLevel.HierarchyError));
                }
                try {
                    this.IsSaving = true;
                    pfCanceled = (CfxNode.SaveNode(node, dwSave, pszSilentSaveAsName, punkDocData) ? 0 : 1);
                    Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "END pfCanceled:" + pfCanceled + " itemid:" + itemid + " Url:" + node.Url);
                }
                catch (CodeFluentException ce) {
                    // A generic CodeFluentException ends the save silently with success;
                    // pfCanceled keeps its initial 0 because the assignment never completed.
                    if (CodeFluentException.IsGeneric(ce)) {
                        return 0;
                    }
                    // Other CodeFluentExceptions are reported and shown to the user in a message
                    // box with all nested messages, after which the method still returns success;
                    // any other exception reaches the outer catch and becomes a failure code.
                    ExceptionHandler.Current.Report(ce);
                    VsUtilities.ShowErrorMessageBox(Site, null, GalreToRuntimeException.GetAllMessages(ce));
                }
                finally {
                    this.IsSaving = false;
                }
                return 0;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                return (VsUtilities.ReturnFail(TraceLevel.HierarchyError));
            }
        }
        int IVsPersistHierarchyItem.IsItemDirty(uint itemid, IntPtr punkDocData, out int pfDirty) {
            return ((IVsPersistHierarchyItem2)(this)).IsItemDirty(itemid, punkDocData, out pfDirty);
        }
        /// <summary>
        /// The version 1 interface forwards to the version 2 implementation above, so both share
        /// one save path.
        /// </summary>
        int IVsPersistHierarchyItem.SaveItem(VSSAVEFLAGS dwSave, string pszSilentSaveAsName, uint itemid, IntPtr punkDocData, out int pfCanceled) {
            return ((IVsPersistHierarchyItem2)(this)).SaveItem(dwSave, pszSilentSaveAsName, itemid, punkDocData, out pfCanceled);
        }
        /// <summary>
        /// While the solution is building the call returns success without deleting or removing
        /// anything.
        /// </summary>
        int IVsHierarchyDeleteHandler.DeleteItem(uint dwDelItemOp, uint itemid) {
            // The selection cannot be deleted or removed through this handler.
            if (itemid == VSConstants.VSITEMID_SELECTION) {
                return VsUtilities.ReturnNonImplemented(TraceLevel.HierarchyError);
            }
            try {
                __VSDELETEITEMOPERATION del = ((__VSDELETEITEMOPERATION)(dwDelItemOp));
                Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "itemid:" + itemid + " dwDelItemOp:" + del);
                CfxNode node = GetNode(itemid);
                if ((node == null)) {
                    Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "itemid:" + itemid + ". Node is not found");
                    return (VsUtilities.ReturnFail(TraceLevel.HierarchyError));
                }
                if (VsShellUtilities.IsSolutionBuilding(Site)) {
                    return 0;
                }
                if ((del == __VSDELETEITEMOPERATION.DELITEMOP_DeleteFromStorage)) {
                    // For deletion from storage the children are iterated over a copied list, so
                    // the loop does not depend on ChildNodes staying unchanged while children
                    // delete themselves; each child is deleted before the node itself.
                    foreach (CfxNode child in new List<CfxNode>(node.ChildNodes)) {
                        child.Delete(true);
                    }
                    node.Delete(true);
                }
                else if ((del == __VSDELETEITEMOPERATION.DELITEMOP_RemoveFromProject)) {
                    // Removal from the project removes each child from the hierarchy before the
                    // node itself; any other operation value falls through and returns success
                    // without action.
                    foreach (CfxNode child in node.ChildNodes) {
                        // remove nodes from hierarchy (not from project) else ProjectReallyClosing exception
                        child.Remove();
                    }
                    node.Remove();
                }
                return 0;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                return (VsUtilities.ReturnFail(TraceLevel.HierarchyError));
            }
        }
        /// <summary>
        /// pfCanDelete starts at 0, so an unknown node, a solution build in progress, or an
        /// operation other than delete or remove all leave the answer as "cannot delete".
        /// </summary>
        int IVsHierarchyDeleteHandler.QueryDeleteItem(uint dwDelItemOp, uint itemid, out int pfCanDelete) {
            pfCanDelete = 0;
            try {
                __VSDELETEITEMOPERATION del = ((__VSDELETEITEMOPERATION)(dwDelItemOp));
                CfxNode node = GetNode(itemid);
                if ((node == null)) {
                    Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "itemid:" + itemid + ". Node is not found");
                    return (VsUtilities.ReturnFail(TraceLevel.HierarchyError));
                }
                if (VsShellUtilities.IsSolutionBuilding(Site)) {
                    Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "itemid:" + itemid + " dwDelItemOp:" + del + " solbuilding -> " + pfCanDelete);
                    return 0;
                }
                if ((del == __VSDELETEITEMOPERATION.DELITEMOP_DeleteFromStorage)) {
                    // Deletion from storage is decided by CanDelete and removal from the project
                    // by CanRemove, each called with false.
                    pfCanDelete = (node.CanDelete(false) ? 1 : 0);
                }
                else if ((del == __VSDELETEITEMOPERATION.DELITEMOP_RemoveFromProject)) {
                    pfCanDelete = (node.CanRemove(false) ? 1 : 0);
                }
                Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "itemid:" + itemid + " dwDelItemOp:" + del + " -> " + pfCanDelete);
                return 0;
            }
            catch (Exception e) {
                ExceptionHandler.Current.Report(e);
                return (VsUtilities.ReturnFail(TraceLevel.HierarchyError));
            }
        }
        
        /// <summary>
        /// Converts the managed Site into the OLE IServiceProvider by asking it for that service;
        /// with no site the property returns null instead of throwing.
        /// </summary>
        public Microsoft.VisualStudio.OLE.Interop.IServiceProvider OleSite {
            get {
                System.IServiceProvider s = this.Site;
                if ((s == null)) {
                    return null;
                }
                return ((Microsoft.VisualStudio.OLE.Interop.IServiceProvider)(s.GetService(typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider))));
            }
        }
    }
}
