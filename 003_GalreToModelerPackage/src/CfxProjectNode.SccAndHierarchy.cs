/*
 * Implements the project node's side of several Visual Studio COM contracts: source-control
 * queries and registration, file persistence, and the core hierarchy calls for commands, names,
 * properties and the site. Most entry points take an item id and resolve it to a node through
 * GetNode. They hand the real work to that node, then turn null results and exceptions into
 * HRESULTs for the shell. Each IVsHierarchy member here forwards to its IVsUIHierarchy twin, so
 * behaviour changes belong in the IVsUIHierarchy version. Source-control settings live in the
 * shared _msBuildProjectProperties object: SetSccLocation writes them, and RegisterSccProject and
 * UnregisterSccProject read them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using OleInterop = Microsoft.VisualStudio.OLE.Interop;
using VSConstants = Microsoft.VisualStudio.VSConstants;
using GalreTo.Modeler.Package.Utilities;
using Microsoft.VisualStudio.OLE.Interop;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package
{
    public partial class CfxProjectNode : CfxNode, IVsGetCfgProvider, IVsProject3, IVsProject2, IVsProject, IPersistFileFormat, OleInterop.IPersist, IVsProjectBuildSystem, IVsSccProject2, IVsUIHierarchy, IVsHierarchy, IVsPersistHierarchyItem2, IVsPersistHierarchyItem, IVsHierarchyDeleteHandler, IVsHierarchyDropDataTarget, IVsHierarchyDropDataSource2, IVsHierarchyDropDataSource, IVsProjectSpecialFiles, OleInterop.IOleComponent, IDisposable
    {
        /// <summary>
        /// A command id in the standard 97 set that ExecCommand refuses when the item id is nil, so
        /// it is never run across a multi-selection.
        /// </summary>
        private const uint SelectionUnsupportedCommandId = 229;
        /// <summary>
        /// A command id in the standard 97 set that ExecCommand only traces for a single item
        /// before passing it to the node like any other command.
        /// </summary>
        private const uint HelpCommandId = 377;

        /// <summary>
        /// Unsaved-change state comes from IsProjectDirty; IPersistFileFormat.IsDirty converts this
        /// boolean to the integer the shell expects.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                return IsProjectDirty();
            }
        }

        #region IVsSccProject2

        /// <summary>
        /// Lists the files behind an item, with one parallel flag per file, so the source-control
        /// provider knows what to work on for that item. When no node passes the filter, both
        /// counted arrays come back with zero elements, and the call still returns S_OK.
        /// </summary>
        int IVsSccProject2.GetSccFiles(uint itemid, CALPOLESTR[] pCaStringsOut, CADWORD[] pCaFlagsOut)
        {
            if (itemid == VSConstants.VSITEMID_NIL)
            {
                // The nil id names no single item, so there is nothing to list.
                return VsUtilities.ReturnNonImplemented(TraceLevel.Project);
            }
            try
            {
                // Outputs are cleared first so a failed lookup below leaves empty counted arrays
                // rather than stale pointers.
                if (pCaStringsOut != null && pCaStringsOut.Length > 0)
                {
                    pCaStringsOut[0].cElems = 0;
                    pCaStringsOut[0].pElems = IntPtr.Zero;
                }
                if (pCaFlagsOut != null && pCaFlagsOut.Length > 0)
                {
                    pCaFlagsOut[0].cElems = 0;
                    pCaFlagsOut[0].pElems = IntPtr.Zero;
                }

                // GetNode maps the shell's item id to a node; a missing node fails before the
                // outputs are filled, leaving the zeroed arrays set above.
                var node = GetNode(itemid);
                if (node == null)
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Project, "node " + itemid + " not found");
                    return VsUtilities.ReturnFail(TraceLevel.Project);
                }

                var files = new List<string>();
                var options = new List<tagVsSccFilesFlags>();

                // GetSccNodes supplies the nodes to consider for this item; a node that cannot be
                // source controlled adds neither a file nor a flag.
                foreach (CfxNode n in node.GetSccNodes())
                {
                    // Files and flags are added together so both arrays stay the same length and
                    // index-aligned, one flag per file.
                    if (n.CanBeSourceControlled)
                    {
                        // The node's Url is the file name handed to the provider, the same string
                        // GetCanonicalName returns.
                        files.Add(n.Url);
                        if (n.CanBeSourceControlledSpecial)
                        {
                            options.Add(tagVsSccFilesFlags.SFF_HasSpecialFiles);
                        }
                        else
                        {
                            // Zero means the file has no special companion files.
                            options.Add(0);
                        }
                    }
                }

                // Only the first element of each caller array is filled, from the lists built
                // above; a null or empty caller array is simply left alone.
                if (pCaStringsOut != null && pCaStringsOut.Length > 0)
                {
                    pCaStringsOut[0] = VsUtilities.CreateCALPOLESTR(files);
                }
                if (pCaFlagsOut != null && pCaFlagsOut.Length > 0)
                {
                    pCaFlagsOut[0] = VsUtilities.CreateCADWORD(options);
                }
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                // Any exception is reported and converted to a failure code instead of escaping
                // into the shell.
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.Project);
            }
        }

        /// <summary>
        /// Returns the companion files for an item whose nodes carry the special-files mark. Unlike
        /// GetSccFiles, the outputs are not cleared first, so a missing node leaves them as the
        /// caller passed them. The pszSccFile argument is only traced and does not narrow which
        /// nodes are listed.
        /// </summary>
        int IVsSccProject2.GetSccSpecialFiles(uint itemid, string pszSccFile, CALPOLESTR[] pCaStringsOut, CADWORD[] pCaFlagsOut)
        {
            if (itemid == VSConstants.VSITEMID_NIL)
            {
                return VsUtilities.ReturnNonImplemented(TraceLevel.Project);
            }
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Project, "itemid:" + itemid + " pszSccFile:" + pszSccFile + " pCaStringsOut:" + pCaStringsOut + " pCaFlagsOut:" + pCaFlagsOut);

                var node = GetNode(itemid);
                if (node == null)
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Project, "not not found");
                    return VsUtilities.ReturnFail(TraceLevel.Project);
                }

                // The options list is never added to, so it exists only to produce the empty flags
                // array.
                var files = new List<string>();
                var options = new List<tagVsSccFilesFlags>();

                // Only files marked special are listed; no flags are added, so the flags array
                // returned is always empty.
                foreach (CfxNode n in node.GetSccNodes())
                {
                    if (n.CanBeSourceControlledSpecial)
                    {
                        files.Add(n.Url);
                    }
                }

                if (pCaStringsOut != null && pCaStringsOut.Length > 0)
                {
                    // The lists are copied to arrays before conversion, and the same arrays are
                    // then joined with commas for the trace.
                    pCaStringsOut[0] = VsUtilities.CreateCALPOLESTR(files.ToArray());
                    Tracer.TraceRanges.Trace(TraceLevel.Project, "files:" + ConvertUtilities.Concatenate(files.ToArray(), "," ));
                }
                if (pCaFlagsOut != null && pCaFlagsOut.Length > 0)
                {
                    pCaFlagsOut[0] = VsUtilities.CreateCADWORD(options.ToArray());
                    Tracer.TraceRanges.Trace(TraceLevel.Project, "flags:" + ConvertUtilities.Concatenate(options.ToArray(), ","));
                }
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.Project);
            }
        }

        /// <summary>
        /// Redraws source-control glyphs after the provider reports a status change. The new glyphs
        /// and status values passed in are not applied directly; each affected node is asked to
        /// redraw its source-control state and picks its own icon. A call that matches neither the
        /// all-null refresh form nor the fully populated form changes nothing and still returns
        /// S_OK.
        /// </summary>
        int IVsSccProject2.SccGlyphChanged(int cAffectedNodes, uint[] rgitemidAffectedNodes, VsStateIcon[] rgsiNewGlyphs, uint[] rgdwNewSccStatus)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Project,
                    "cAffectedNodes:" + cAffectedNodes + 
                    " rgitemidAffectedNodes:" + rgitemidAffectedNodes +
                    " rgsiNewGlyphs:" + rgsiNewGlyphs + 
                    " rgdwNewSccStatus:" + rgdwNewSccStatus);

                // Zero count with all arrays null asks for every glyph to be refreshed, so each
                // source-controlled node is redrawn.
                if (cAffectedNodes == 0 && rgitemidAffectedNodes == null && rgsiNewGlyphs == null && rgdwNewSccStatus == null)
                {
                    // Nodes from AllNodes that cannot be source controlled are left untouched
                    // during a full refresh.
                    foreach (CfxNode node in this.AllNodes)
                    {
                        if (node.CanBeSourceControlled)
                        {
                            node.ReDraw(RedrawOptions.SccState);
                        }
                    }
                }
                else if (cAffectedNodes > 0 && rgitemidAffectedNodes != null && rgsiNewGlyphs != null && rgdwNewSccStatus != null)
                {
                    // cAffectedNodes is used as the length of the item id array; for example, a
                    // count of 3 reads ids at indexes 0 to 2.
                    for (int i = 0; i < cAffectedNodes; i++)
                    {
                        var node = GetNode(rgitemidAffectedNodes[i]);
                        // Item ids that no longer resolve to a node are skipped silently.
                        if (node != null)
                        {
                            Tracer.TraceRanges.Trace(TraceLevel.Project, "redraw node url:" + node.Url);
                            node.ReDraw(RedrawOptions.SccState);
                        }
                    }
                }
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.Project);
            }
        }

        /// <summary>
        /// Stores the source-control binding the provider hands over, so RegisterSccProject can
        /// later pass the same four values back to the source-control manager.
        /// </summary>
        int IVsSccProject2.SetSccLocation(string pszSccProjectName, string pszSccAuxPath, string pszSccLocalPath, string pszSccProvider)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Project, "pszSccProjectName:" + pszSccProjectName + " pszSccAuxPath:" + pszSccAuxPath + " pszSccLocalPath:" + pszSccLocalPath + " pszSccProvider:" + pszSccProvider);
         
                // Empty strings are stored as null so the properties stay unset in the project
                // file.
                _msBuildProjectProperties.SccProjectName = ConvertUtilities.Nullify(pszSccProjectName, true);
                _msBuildProjectProperties.SccAuxPath = ConvertUtilities.Nullify(pszSccAuxPath, true);
                _msBuildProjectProperties.SccLocalPath = ConvertUtilities.Nullify(pszSccLocalPath, true);
                _msBuildProjectProperties.SccProvider = ConvertUtilities.Nullify(pszSccProvider, true);

                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.Project);
            }
        }

        /// <summary>
        /// Detaches this project from the source-control manager, using the project name stored by
        /// SetSccLocation as the test for whether there is anything to detach.
        /// </summary>
        private void UnregisterSccProject()
        {
            // A project with no source-control project name was never registered, so there is
            // nothing to undo.
            if (_msBuildProjectProperties == null || string.IsNullOrEmpty(_msBuildProjectProperties.SccProjectName))
            {
                return;
            }

            // If the manager service is unavailable, nothing is unregistered and no error is
            // raised.
            var sccManager = Site.GetService(typeof(SVsSccManager)) as IVsSccManager2;
            if (sccManager != null)
            {
                int returnValue = sccManager.UnregisterSccProject(this);
                // The HRESULT is printed as eight hex digits, so for example 0 appears as
                // 00000000.
                Tracer.TraceRanges.Trace(TraceLevel.Project, " UnregisterSccProject:" + _msBuildProjectProperties.SccProjectName + " ->" + returnValue.ToString("X8"));
            }
        }

        /// <summary>
        /// Binds this project to the source-control manager with the four stored values; it does
        /// nothing without a project name or a manager service.
        /// </summary>
        private void RegisterSccProject()
        {
            if (_msBuildProjectProperties == null || string.IsNullOrEmpty(_msBuildProjectProperties.SccProjectName))
            {
                return;
            }

            Tracer.TraceRanges.Trace(TraceLevel.Project, "RegisterSccProject project:" + _msBuildProjectProperties.SccProjectName);

            // As in unregistration, a missing manager service makes this a silent no-op.
            var sccManager = Site.GetService(typeof(SVsSccManager)) as IVsSccManager2;
            if (sccManager != null)
            {
                // Registration failures throw, unlike unregistration which only traces its
                // HRESULT.
                VsUtilities.ThrowOnFailure(sccManager.RegisterSccProject(this, _msBuildProjectProperties.SccProjectName, _msBuildProjectProperties.SccAuxPath, _msBuildProjectProperties.SccLocalPath, _msBuildProjectProperties.SccProvider));
            }
        }

        #endregion

        #region IPersistFileFormat

        /// <summary>
        /// The class id for the persisted format is ItemTypeGuid, which differs from
        /// IPersist.GetClassID below, where the GUID of the runtime type is used.
        /// </summary>
        int IPersistFileFormat.GetClassID(out Guid pClassId)
        {
            pClassId = ItemTypeGuid;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The current file is the project's Url, and format index 0 is the only format reported.
        /// </summary>
        int IPersistFileFormat.GetCurFile(out string filename, out uint formatIndex)
        {
            filename = Url;
            formatIndex = 0;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// An empty format list is returned with a literal 0, the same value as S_OK.
        /// </summary>
        int IPersistFileFormat.GetFormatList(out string formatList)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Project, null);
            formatList = string.Empty;
            return 0;
        }

        /// <summary>
        /// Initialising a new file only traces the format index and reports success.
        /// </summary>
        int IPersistFileFormat.InitNew(uint formatIndex)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Project, "formatIndex:" + formatIndex);
            return VSConstants.S_OK;
        }
        
        int IPersistFileFormat.IsDirty(out int dirty)
        {
            // The shell expects 1 for dirty and 0 for clean.
            dirty = IsDirty ? 1 : 0;
            return VSConstants.S_OK;
        }
        
        /// <summary>
        /// Load only traces its arguments; no content is read through this interface, whatever mode
        /// or read-only flag is passed.
        /// </summary>
        int IPersistFileFormat.Load(string filename, uint mode, int readOnly)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Project, "filename:" + filename + " mode:" + mode + " readOnly:" + readOnly);
            return VSConstants.S_OK;
        }

        int IPersistFileFormat.Save(string filename, int remember, uint formatIndex)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Project, "filename:" + filename + " remember:" + remember + " formatIndex:" + formatIndex);
            // The filename and format arguments are ignored; the project always saves to its own
            // location as a copy.
            CfxNode.SaveNode(this, VSSAVEFLAGS.VSSAVE_SaveCopyAs, null, IntPtr.Zero);
            // Success is reported once SaveNode returns; an exception from it is not caught in
            // this method.
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Nothing is tracked after a save, so completion is only traced.
        /// </summary>
        int IPersistFileFormat.SaveCompleted(string filename)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Project, "filename:" + filename);
            return VSConstants.S_OK;
        }

        #endregion

        #region IPersist

        /// <summary>
        /// The GUID of the concrete runtime type is used, so a subclass reports its own class id.
        /// </summary>
        int OleInterop.IPersist.GetClassID(out Guid classId)
        {
            classId = this.GetType().GUID;
            Tracer.TraceRanges.Trace(TraceLevel.Project, "classID:" + classId);
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsHierarchy

        int IVsHierarchy.AdviseHierarchyEvents(IVsHierarchyEvents pEventSink, out uint pdwCookie)
        {
            // The IVsHierarchy members forward to the IVsUIHierarchy ones so both interfaces share
            // one implementation.
            return ((IVsUIHierarchy)this).AdviseHierarchyEvents(pEventSink, out pdwCookie);
        }

        /// <summary>
        /// Registers a sink for hierarchy events and stores it in _eventSinks under the returned
        /// cookie, which the caller later uses to identify that sink.
        /// </summary>
        int IVsUIHierarchy.AdviseHierarchyEvents(IVsHierarchyEvents eventSink, out uint cookie)
        {
            // Cookies come from a running counter so each sink gets a distinct key; a duplicate
            // key would make Add throw.
            cookie = _sinkCookie++;
            Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "Sink:" + Tracer.GetTypeName(eventSink) + " SinkId:" + cookie);
            _eventSinks.Add(cookie, eventSink);
            return VSConstants.S_OK;
        }

        int IVsHierarchy.Close()
        {
            return ((IVsUIHierarchy)this).Close();
        }

        /// <summary>
        /// Closes the project through the class's own Close method; any exception is reported and
        /// returned as a failure.
        /// </summary>
        int IVsUIHierarchy.Close()
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, null);
                // This call resolves to the class's parameterless Close, not back to the interface
                // member.
                Close();
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.Project);
            }
        }

        /// <summary>
        /// Runs a command for one item or, when the item id is nil, for the current selection. A
        /// right-click opens a node's context menu at coordinates taken from pvaIn, and Show All
        /// Files toggles a project setting. Everything else goes to ExecuteNodeCommand on the node
        /// or nodes. On an exception, the messages are shown to the user and S_OK is still
        /// returned.
        /// </summary>
        int IVsUIHierarchy.ExecCommand(uint itemid, ref Guid pguidCmdGroup, uint nCmdId, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
        {
            try
            {
                // Commands are logged only when MustTraceCommand selects them.
                if (CfxNode.MustTraceCommand(pguidCmdGroup, nCmdId, 0))
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "itemid:" + itemid + " " + CfxNode.TraceCommand(pguidCmdGroup, nCmdId) + " nCmdexecopt:" + nCmdexecopt + " pvaIn:" + pvaIn + " pvaOut:" + pvaOut);
                }

                // The nil item id means the command targets the current selection rather than a
                // single item.
                if (itemid == VSConstants.VSITEMID_NIL)
                {
                    // A null or empty selection refuses the command with OLECMDERR_E_NOTSUPPORTED.
                    IList<CfxNode> nodes = GetSelectedNodes();
                    if (nodes == null || nodes.Count == 0)
                    {
                        return (int)OleInterop.Constants.OLECMDERR_E_NOTSUPPORTED;
                    }

                    // For a selection, only the right-click command of the hierarchy window set is
                    // intercepted; other commands in that set fall through to the per-node loop.
                    if (pguidCmdGroup == Microsoft.VisualStudio.Shell.VsMenus.guidVsUIHierarchyWindowCmds)
                    {
                        if (nCmdId == (int)VSConstants.VsUIHierarchyWindowCmdIds.UIHWCMDID_RightClick)
                        {
                            // The native VARIANT is converted to a boxed managed value; for
                            // example, 0xFFF60032 unpacks through the short casts to x 50 and y
                            // -10.
                            object obj = Marshal.GetObjectForNativeVariant(pvaIn);
                            Microsoft.VisualStudio.Shell.Interop.POINTS p = new Microsoft.VisualStudio.Shell.Interop.POINTS();
                            if (obj != null && obj is uint)
                            {
                                // The lParam packs screen coordinates as low word x and high word
                                // y; unchecked casts keep negative coordinates on multi-monitor
                                // setups from throwing.
                                unchecked { p.x = (short)((uint)obj & 0xFFFF); p.y = (short)((uint)obj >> 16); }
                            }
                            else
                            {
                                // Without a packed point in the variant, the menu opens at the
                                // current cursor position instead.
                                Point pt = System.Windows.Forms.Cursor.Position;
                                // Cursor coordinates are narrowed to short to fit the POINTS
                                // structure.
                                p.x = (short)pt.X;
                                p.y = (short)pt.Y;
                            }
                            // Without the menu command service no menu is shown, but the
                            // right-click is still reported as handled.
                            var mcs = (IMenuCommandService)Site.GetService(typeof(IMenuCommandService));
                            if (mcs != null)
                            {
                                // With several nodes selected, the context menu of the first
                                // selected node is shown for the whole selection.
                                mcs.ShowContextMenu(new CommandID(nodes[0].MenuCommandSet, nodes[0].MenuCommandId), p.x, p.y);
                            }
                            return VSConstants.S_OK;
                        }
                    }
                    else if (pguidCmdGroup == Microsoft.VisualStudio.Shell.VsMenus.guidStandardCommandSet97)
                    {
                        // This standard command id is refused for a multi-selection so it is not
                        // run on each selected node in turn.
                        if (nCmdId == SelectionUnsupportedCommandId)
                        {
                            return (int)OleInterop.Constants.OLECMDERR_E_NOTSUPPORTED;
                        }
                    }
                    
                    // Any other command is run on every selected node and S_OK is returned
                    // whatever each node returns.
                    foreach (var node in nodes)
                    {
                        node.ExecuteNodeCommand(pguidCmdGroup, nCmdId, nCmdexecopt);
                    }
                    return VSConstants.S_OK;
                }
                // For a single item, an unknown id fails before any command runs.
                var n = GetNode(itemid);
                if (n == null)
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "Node " + itemid + " is not found");
                    return VsUtilities.ReturnFail(TraceLevel.Project);
                }

                if (pguidCmdGroup == Microsoft.VisualStudio.Shell.VsMenus.guidVsUIHierarchyWindowCmds)
                {
                    if (nCmdId == (int)VSConstants.VsUIHierarchyWindowCmdIds.UIHWCMDID_RightClick)
                    {
                        // This branch assumes the variant always holds a uint; any other content
                        // throws and is reported by the catch below, which still returns S_OK
                        // after showing a message box.
                        uint lParam = (uint)Marshal.GetObjectForNativeVariant(pvaIn);
                        int x = (int)(lParam & 0xffff);
                        // Dividing the high word by 0x10000 yields 0 to 65535, so unlike the
                        // selection branch a negative y is not recovered; for example lParam
                        // 0x00C80064 gives x 100 and y 200.
                        int y = (int)((lParam & 0xffff0000) / 0x10000);
                        var mcs = (IMenuCommandService)Site.GetService(typeof(IMenuCommandService));
                        if (mcs != null)
                        {
                            // The trace shows the menu id both in decimal and as four hex digits,
                            // alongside the command set and position.
                            Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "idmxStoredMenu:" + n.MenuCommandId  + "/x" + n.MenuCommandId.ToString("X4") + " set:" + n.MenuCommandSet + " x:" + x + " y:" + y);
                            mcs.ShowContextMenu(new CommandID(n.MenuCommandSet, n.MenuCommandId), x, y);
                        }
                        return VSConstants.S_OK;
                    }
                }
                else if (pguidCmdGroup == VSConstants.VSStd2K)
                {
                    // Other VSStd2K commands fall through to the node.
                    if (nCmdId == (uint)VSConstants.VSStd2KCmdID.SHOWALLFILES)
                    {
                        // Show All Files is handled here by toggling the project flag and never
                        // reaches the node.
                        ShowAllFiles = !ShowAllFiles;
                        return VSConstants.S_OK;
                    }
                }
                else if (pguidCmdGroup == Microsoft.VisualStudio.Shell.VsMenus.guidStandardCommandSet97)
                {
                    // Help is only traced here and then still passes to the node like any other
                    // command.
                    if (nCmdId == HelpCommandId)
                    {
                        Tracer.TraceRanges.Trace(TraceLevel.HierarchyHelp, "ExecHelp on node url:" + n.Url);
                    }
                }

                // The node's HRESULT is returned unchanged, unlike the selection path, which
                // returns S_OK whatever the nodes return.
                int ret = n.ExecuteNodeCommand(pguidCmdGroup, nCmdId, nCmdexecopt);
                if (CfxNode.MustTraceCommand(pguidCmdGroup, nCmdId, 0))
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, " ret:" + ret + " pvaIn:" + pvaIn + " pvaOut:" + pvaOut);
                }
                return ret;

            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                // GetAllMessages gathers the exception's messages for the error box shown on this
                // project's site.
                VsUtilities.ShowErrorMessageBox(this.Site, null, GalreToRuntimeException.GetAllMessages(ex));
                return VSConstants.S_OK;
            }            
        }

        int IVsHierarchy.GetCanonicalName(uint itemid, out string pbstrName)
        {
            return ((IVsUIHierarchy)this).GetCanonicalName(itemid, out pbstrName);
        }

        /// <summary>
        /// The canonical name is the node's Url, the same string GetSccFiles hands to source
        /// control.
        /// </summary>
        int IVsUIHierarchy.GetCanonicalName(uint itemid, out string pbstrName)
        {
            if (itemid == VSConstants.VSITEMID_NIL)
            {
                pbstrName = null;
                return VsUtilities.ReturnNonImplemented(TraceLevel.Project);
            }
            CfxNode n = GetNode(itemid);
            if (n != null)
            {
                pbstrName = n.Url;
                return VSConstants.S_OK;
            }
            // An unknown item returns S_OK with a null name rather than a failure code.
            pbstrName = null;
            Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "Node " + itemid + " is not found");
            return VSConstants.S_OK;
        }
        
        int IVsHierarchy.GetGuidProperty(uint itemid, int propid, out Guid pguid)
        {
            return ((IVsUIHierarchy)this).GetGuidProperty(itemid, propid, out pguid);
        }

        /// <summary>
        /// Reads a GUID-typed property from the node by casting propid to __VSHPROPID, with
        /// Guid.Empty as the default value.
        /// </summary>
        int IVsUIHierarchy.GetGuidProperty(uint itemid, int propid, out Guid pguid)
        {
            if (itemid == VSConstants.VSITEMID_NIL)
            {
                pguid = Guid.Empty;
                return VsUtilities.ReturnNonImplemented(TraceLevel.Project);
            }

            try
            {
                CfxNode n = GetNode(itemid);
                if (n == null)
                {
                    pguid = Guid.Empty;
                    Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "propertyId:" + VsUtilities.TracePropertyId(propid) + ". Node " + itemid + " is not found->" + pguid);
                    // A missing node and an unset GUID both return DISP_E_MEMBERNOTFOUND, so
                    // callers cannot tell them apart from the return code.
                    return VSConstants.DISP_E_MEMBERNOTFOUND;
                }

                pguid = n.GetPropertyValue<Guid>((__VSHPROPID)propid, Guid.Empty);

                // TraceProperty decides for each property id whether the lookup is logged.
                if (this.TraceProperty(propid))
                {
                    Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "propertyId:" + VsUtilities.TracePropertyId(propid) + ". Node " + itemid + " -> " + pguid);
                }
                // An empty GUID is treated as the property not being set.
                if (pguid == Guid.Empty)
                {
                    return VSConstants.DISP_E_MEMBERNOTFOUND;
                }
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                pguid = Guid.Empty;
                return VsUtilities.ReturnFail(TraceLevel.Project);
            }

        }

        int IVsHierarchy.GetNestedHierarchy(uint itemid, ref Guid iidHierarchyNested, out IntPtr ppHierarchyNested, out uint pitemidNested)
        {
            return ((IVsUIHierarchy)this).GetNestedHierarchy(itemid, ref iidHierarchyNested, out ppHierarchyNested, out pitemidNested);
        }

        /// <summary>
        /// The outputs are zeroed on every call, whatever item id or interface id is asked for.
        /// </summary>
        int IVsUIHierarchy.GetNestedHierarchy(uint itemid, ref Guid iidHierarchyNested, out IntPtr ppHierarchyNested, out uint pitemidNested)
        {
            ppHierarchyNested = IntPtr.Zero;
            pitemidNested = 0;
            // No item in this hierarchy is a nested hierarchy, so a failure HRESULT is always
            // returned with null outputs.
            return -2140782587;
        }
        
        int IVsHierarchy.GetProperty(uint itemid, int propid, out object pvar)
        {
            return ((IVsUIHierarchy)this).GetProperty(itemid, propid, out pvar);
        }

        /// <summary>
        /// Reads any hierarchy property from the node, with null as the default; a nil item id is
        /// rejected as not implemented instead of being resolved.
        /// </summary>
        int IVsUIHierarchy.GetProperty(uint itemid, int propid, out object pvar)
        {
            if (itemid == VSConstants.VSITEMID_NIL)
            {
                pvar = null;
                return VsUtilities.ReturnNonImplemented(TraceLevel.Project);
            }
            try
            {
                CfxNode n = GetNode(itemid);
                if (n != null)
                {
                    pvar = n.GetPropertyValue((__VSHPROPID)propid, null);

                    if (this.TraceProperty(propid))
                    {
                        // CfxNode.TraceProperty formats the returned value for the log line.
                        Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "propertyId:" + VsUtilities.TracePropertyId(propid) + " for node " + itemid + " '" + n.Url + "' -> " + CfxNode.TraceProperty(pvar));
                    }

                    // A null value from the node is reported as the member not being found so
                    // callers fall back to defaults.
                    if (pvar == null)
                    {
                        return VSConstants.DISP_E_MEMBERNOTFOUND;
                    }
                    return VSConstants.S_OK;
                }
                // An unknown item gives DISP_E_MEMBERNOTFOUND instead of a failure code, the same
                // as the GUID property path.
                pvar = null;
                Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, "propertyId:" + VsUtilities.TracePropertyId(propid) + ". Node " + itemid + " is not found -> " + pvar);
                return VSConstants.DISP_E_MEMBERNOTFOUND;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                pvar = null;
                return VsUtilities.ReturnFail(TraceLevel.Project);
            }
        }

        int IVsHierarchy.GetSite(out OleInterop.IServiceProvider ppSp)
        {
            return ((IVsUIHierarchy)this).GetSite(out ppSp);
        }

        /// <summary>
        /// Returns the object that the owning project node's Site supplies for the OLE
        /// IServiceProvider service type.
        /// </summary>
        int IVsUIHierarchy.GetSite(out OleInterop.IServiceProvider ppSp)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Hierarchy, null);
            // The site comes from the owning project node, not from this node's own site.
            ppSp = (OleInterop.IServiceProvider)ProjectNode.Site.GetService(typeof(Microsoft.VisualStudio.OLE.Interop.IServiceProvider));
            return VSConstants.S_OK;
        }

        #endregion
    }
}
