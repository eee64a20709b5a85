/*
 * Lets the project tree accept tables dragged from a data connection and turn them into a database
 * import. It also acts as a drag source and supplies property pages, the configuration provider
 * and idle-time reloads. DragEnter and DragOver only choose Copy or None from the target node's
 * CanDropTable, while Drop passes the OLE data to HandleDropDataFormats. That method reads the
 * dropped data-source reference, resolves the connection, fills a DatabaseImporterDescriptor and
 * calls Import. NeedReload and the periodic idle callback share the _needReload counter: requests
 * are counted, and a later idle pass consumes them with a single Load(true).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GalreTo.Runtime.Database.Design;
using GalreTo.Runtime.Utilities;
using GalreTo.Modeler.Configuration;
using GalreTo.Modeler.Design.Importers;
using GalreTo.Modeler.Diagnostics;
using GalreTo.Modeler.Package.Utilities;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Packaging;
using GalreTo.Model.Packaging;

using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using OleDataObject=Microsoft.VisualStudio.Shell.OleDataObject;
using Microsoft.VisualStudio;
using IDataObject = Microsoft.VisualStudio.OLE.Interop.IDataObject;
using IDropSource = Microsoft.VisualStudio.Shell.Interop.IDropSource;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;
using ExceptionHandler = GalreTo.Runtime.Diagnostics.ExceptionHandler;

namespace GalreTo.Modeler.Package
{
    public partial class CfxProjectNode : CfxNode, IVsGetCfgProvider, IVsProject3, IVsProjectBuildSystem, IVsSccProject2, IVsUIHierarchy, IVsPersistHierarchyItem2, IVsPersistHierarchyItem, IVsHierarchyDeleteHandler, IVsHierarchyDropDataTarget, IVsHierarchyDropDataSource2, IVsHierarchyDropDataSource, IVsProjectSpecialFiles, IOleComponent
    {
        /// <summary>
        /// Type descriptor for the project object that also tells the host which project designer
        /// pages to show; each instance keeps the owning project so the page list can be read from
        /// it.
        /// </summary>
        private class ProjectModelFilteredTypeDescriptor : ModelFilteredTypeDescriptor, IVsSpecifyProjectDesignerPages
        {
            private CfxProjectNode _project;

            public ProjectModelFilteredTypeDescriptor(CfxProjectNode project, Type type)
                : base(type)
            {
                _project = project;
            }

            /// <summary>
            /// Used by CreateComponentDescriptor, so descriptors created for components keep the
            /// same owning project without a type being passed.
            /// </summary>
            private ProjectModelFilteredTypeDescriptor(CfxProjectNode project)
            {
                _project = project;
            }

            protected override ModelFilteredTypeDescriptor CreateComponentDescriptor()
            {
                return new ProjectModelFilteredTypeDescriptor(_project);
            }

            public override ModelFilteredTypeDescriptor FromComponent(object component)
            {
                return base.FromComponent(component);
            }

            #region IVsSpecifyProjectDesignerPages Members

            /// <summary>
            /// Only the first CAUUID slot is filled, with the project's configuration-independent
            /// page GUIDs; a null or empty array is left untouched. An exception is reported but
            /// S_OK is still returned, so the host then reads whatever pPages already held.
            /// </summary>
            int IVsSpecifyProjectDesignerPages.GetProjectDesignerPages(Microsoft.VisualStudio.OLE.Interop.CAUUID[] pPages)
            {
                try
                {
                    if (pPages != null && pPages.Length > 0)
                    {
                        List<Guid> ids = new List<Guid>();
                        ids.AddRange(_project.GetConfigurationIndependentPropertyPages());
                        Tracer.TraceRanges.Trace(TraceLevel.Info, "guids:" + ConvertUtilities.Concatenate(ids, ";"));
                        // The traced cElems that follows shows how many page GUIDs were handed to
                        // the host.
                        pPages[0] = PackageUtilities.CreateCAUUIDFromGuidArray(ids.ToArray());
                        Tracer.TraceRanges.Trace(TraceLevel.Info, " -> cElems:" + pPages[0].cElems);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.Current.Report(ex);
                }
                return VSConstants.S_OK;
            }

            #endregion
        }

        #region IVsHierarchyDropDataTarget Members

        /// <summary>
        /// Offers Copy only when the hovered item resolves to a node whose CanDropTable is true.
        /// Any other item, including one GetNode cannot resolve, gets None, so no drop is shown.
        /// The dragged data is not inspected here; its format is only checked in Drop.
        /// </summary>
        int IVsHierarchyDropDataTarget.DragEnter(IDataObject pDataObject, uint grfKeyState, uint itemid, ref uint pdwEffect)
        {
            try
            {
                DragDropEffects effect = DragDropEffects.None;

                CfxNode node = GetNode(itemid);
                if (node != null && node.CanDropTable)
                {
                    effect = DragDropEffects.Copy;
                }

                pdwEffect = (uint)effect;

                Tracer.TraceRanges.Trace(TraceLevel.DragDrop, "pDataObject:" + pDataObject + " grfKeyState:" + grfKeyState + " itemid:" + itemid + " pdwEffect:" + effect);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                // Failures are reported and turned into a failing HRESULT instead of being thrown
                // back across the COM boundary; the other interface methods here follow the same
                // pattern.
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.Info);
            }
        }

        /// <summary>
        /// Nothing is kept between DragEnter and Drop, so leaving needs only a trace.
        /// </summary>
        int IVsHierarchyDropDataTarget.DragLeave()
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.DragDrop, "");
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.Info);
            }
        }

        /// <summary>
        /// Repeats the DragEnter test on every move, because the item under the pointer can change
        /// during the drag.
        /// </summary>
        int IVsHierarchyDropDataTarget.DragOver(uint grfKeyState, uint itemid, ref uint pdwEffect)
        {
            try
            {
                DragDropEffects effect = DragDropEffects.None;

                CfxNode node = GetNode(itemid);
                if (node != null && node.CanDropTable)
                {
                    effect = DragDropEffects.Copy;
                }

                pdwEffect = (uint)effect;

                Tracer.TraceRanges.Trace(TraceLevel.DragDrop, "grfKeyState:" + grfKeyState + " itemid:" + itemid + " pdwEffect:" + effect);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.Info);
            }
        }

        /// <summary>
        /// Scans the dropped formats for CF_DSREF, acts on the first one found, then returns. The
        /// stream gives the data source, provider and table names. The matching connection is then
        /// fetched from DataConnectionManager, and its decrypted connection string replaces the
        /// navigator's data source value. The provider picks an importer type, the descriptor is
        /// filled from the drop target and the project, and Import runs it.
        /// </summary>
        internal void HandleDropDataFormats(System.Windows.Forms.IDataObject data, CfxNode node)
        {
            foreach (string format in data.GetFormats())
            {
                if (string.CompareOrdinal(format, "CF_DSREF") == 0)
                {
                    Stream ds = data.GetData("CF_DSREF") as Stream;
                    // This is break, not continue: a CF_DSREF entry whose data is not a Stream
                    // ends the whole scan without an import.
                    if (ds == null)
                        break;

                    List<string> tables = new List<string>();
                    string datasource;
                    Guid provider;

                    // The navigator is disposed once its values are copied into locals, so only
                    // those locals are used afterwards.
                    using (DSRefNavigator navigator = new DSRefNavigator(ds))
                    {
                        datasource = navigator.DataSource;
                        tables.AddRange(navigator.Tables);
                        provider = navigator.ProviderId;
                    }

                    DataSourceManager dsm = (DataSourceManager)Site.GetService(typeof(DataSourceManager));
                    DataConnectionManager dcm = (DataConnectionManager)Site.GetService(typeof(DataConnectionManager));

                    // The navigator's data source value serves only as a lookup key here; it is
                    // then overwritten with the decrypted connection string, which the Access
                    // check and the importer both use.
                    DataConnection conn = dcm.GetDataConnection(provider, datasource, false);
                    datasource = DataProtection.DecryptString(conn.EncryptedConnectionString);

                    string type = null;

                    // Name shown in the unsupported-source message: the connection's display
                    // string, or the data source's display name when DataSourceManager knows
                    // conn.Source.
                    string provString = conn.DisplayConnectionString;
                    DataSource provSource = dsm.GetDataSource(conn.Source);
                    if (provSource != null)
                        provString = provSource.DisplayName;

                    // Maps the provider to an importer type name. OLE DB maps to Access only when
                    // the connection string passes the Access check; any other provider leaves
                    // type null, which leads to the unsupported message.
                    if (conn.Provider == DSRefNavigator.SqlServerDataProvider)
                        type = "SqlServer";
                    else if (conn.Provider == DSRefNavigator.SqlCEDataProvider)
                        type = "SqlServerCe";
                    else if (conn.Provider == DSRefNavigator.OracleDataProvider)
                        type = "Oracle";
                    else if (conn.Provider == DSRefNavigator.OleDBDataProvider && GalreTo.Runtime.Database.Management.Access.Database.IsSupportedProviderConnectionString(datasource))
                        type = "Access";

                    ImporterDescriptorElement descriptorElement = null;

                    // Reset runs before any descriptor property is set below, so it cannot undo
                    // the values filled in for this drop.
                    if (type != null)
                    {
                        descriptorElement = ModelerSection.ResolveImporterDescriptorElement(type);
                        descriptorElement.Reset();
                    }

                    // The provider is checked before the input, so a drop from an unknown provider
                    // reports the provider name even when no tables were dragged.
                    if (descriptorElement == null)
                    {
                        VsUtilities.ShowInfoMessageBox(Site, "Importer", "The '" + provString + "' data source type is not supported.");
                        return;
                    }

                    // Also stops when the decrypted connection string is empty or the reference
                    // named no tables.
                    if (string.IsNullOrEmpty(datasource) || tables.Count == 0)
                    {
                        VsUtilities.ShowInfoMessageBox(Site, "Importer", "Unsupported source object(s).");
                        return;
                    }

                    // Precondition: the importer resolved for these type names must carry a
                    // DatabaseImporterDescriptor; otherwise the cast throws and Drop reports the
                    // exception.
                    DatabaseImporterDescriptor dbDescriptor = (DatabaseImporterDescriptor)descriptorElement.Descriptor;

                    descriptorElement.Descriptor.Project = Package.Project;
                    dbDescriptor.ConnectionString = datasource;
                    // Table names travel as one comma-joined string; for example, Orders and
                    // Customers become "Orders,Customers".
                    dbDescriptor.TableNames = ConvertUtilities.Concatenate(tables, ",");
                    // The namespace comes from the drop target node; when that gives nothing, the
                    // project's default namespace is used instead.
                    descriptorElement.Descriptor.DefaultNamespace = CfxNamespaceNode.GetNamespace(node);
            
                    if (string.IsNullOrEmpty(descriptorElement.Descriptor.DefaultNamespace))
                        descriptorElement.Descriptor.DefaultNamespace = Package.Project.DefaultNamespace;

                    dbDescriptor.SchemaIsNamespace = false;

                    // Dropping on a part-based node imports into that node's part; dropping on any
                    // other node imports into the package's root model part.
                    CfxPartBasedNode partBased = node as CfxPartBasedNode;
                    if (partBased != null)
                        descriptorElement.Descriptor.TargetPart = partBased.ModelNode.Part;
                    else
                        descriptorElement.Descriptor.TargetPart = Package.RootModelPart;

                    // InstancesTargetPart is assigned only when the project has a default
                    // instances part; otherwise the descriptor keeps whatever value it already
                    // has.
                    if (Package.Project.DefaultInstancesPart != null)
                        descriptorElement.Descriptor.InstancesTargetPart = Package.Project.DefaultInstancesPart;

                    Import(null, descriptorElement);

                    return;
                }
            }
        }

        /// <summary>
        /// A drop is handled only on nodes that pass the same CanDropTable test as DragEnter. The
        /// OLE data object is wrapped as a Windows Forms data object so its formats can be listed.
        /// pdwEffect is then set to 0, so the source is told that no effect took place.
        /// </summary>
        int IVsHierarchyDropDataTarget.Drop(IDataObject pDataObject, uint grfKeyState, uint itemid, ref uint pdwEffect)
        {
            try
            {
                CfxNode node = GetNode(itemid);
                if (node != null && node.CanDropTable)
                {
                    HandleDropDataFormats(new OleDataObject(pDataObject), node);
                }

                pdwEffect = 0;

                Tracer.TraceRanges.Trace(TraceLevel.DragDrop, "pDataObject:" + pDataObject + " grfKeyState:" + grfKeyState + " itemid:" + itemid + " pdwEffect:" + System.Windows.Forms.DragDropEffects.None);
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.Info);
            }
        }

        #endregion

        #region IVsGetCfgProvider Members

        /// <summary>
        /// Hands out the project's ConfigProvider; on failure the out parameter is set to null
        /// before the error is reported.
        /// </summary>
        int IVsGetCfgProvider.GetCfgProvider(out IVsCfgProvider ppCfgProvider)
        {
            try
            {
                ppCfgProvider = ConfigProvider;
                return VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ppCfgProvider = null;
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.Info);
            }
        }

        #endregion

        #region IVsProjectSpecialFiles Members

        /// <summary>
        /// No special files are supplied. The out values are set to a nil item and an empty name
        /// first, so every return path leaves them defined, and the call answers E_NOTIMPL after
        /// tracing the requested ID.
        /// </summary>
        int IVsProjectSpecialFiles.GetFile(int fileID, uint grfFlags, out uint pitemid, out string pbstrFilename)
        {
            // The same integer is viewed through three enums, so the trace shows its name under
            // whichever enum defines it.
            __PSFFILEID fid = (__PSFFILEID)fileID;
            __PSFFILEID2 fid2 = (__PSFFILEID2)fileID;
            __PSFFILEID3 fid3 = (__PSFFILEID3)fileID;

            pitemid = VSConstants.VSITEMID_NIL;
            pbstrFilename = string.Empty;

            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.DragDrop, "E_NOTIMPL fid:" + fid + " fid2:" + fid2 + " fid3:" + fid3 + " grfFlags:" + grfFlags + " pitemid:" + pitemid + " pbstrFilename:" + pbstrFilename);
                return VsUtilities.ReturnNonImplemented(TraceLevel.Info);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                return VsUtilities.ReturnFail(TraceLevel.Info);
            }
        }

        #endregion

        /// <summary>
        /// Marks the project for reload on a later periodic idle pass; requests made while the
        /// project is loading, saving or closing are ignored. Interlocked keeps the counter
        /// consistent if callers are on other threads.
        /// </summary>
        public void NeedReload()
        {
            if (IsLoading || IsSaving || IsClosing)
                return;

            Interlocked.Increment(ref _needReload);
        }

        /// <summary>
        /// Exchange reads and zeroes the counter in one step. Several NeedReload calls between idle
        /// passes, for example a count of 3, still cause a single Load(true), and a request that
        /// arrives during that load is kept for the next pass.
        /// </summary>
        private void OnIdle()
        {
            if (Interlocked.Exchange(ref _needReload, 0) > 0)
            {
                Tracer.TraceRanges.Trace(TraceLevel.Info, "Project Load Start");
                Load(true);
                Tracer.TraceRanges.Trace(TraceLevel.Info, "Project Load End");
            }
        }

        #region IOleComponent Members

        /// <summary>
        /// Returning 1 lets the modal message loop continue in every case.
        /// </summary>
        int IOleComponent.FContinueMessageLoop(uint uReason, IntPtr pvLoopData, MSG[] pMsgPeeked)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Info, "uReason:" + uReason + " pvLoopData:" + pvLoopData);
            return 1;
        }

        /// <summary>
        /// Only idle calls whose flags include the periodic bit run OnIdle. The flags are tested as
        /// a bit mask because the host may combine several idle flags in one call.
        /// </summary>
        int IOleComponent.FDoIdle(uint grfidlef)
        {
            const _OLEIDLEF oleidlef = _OLEIDLEF.oleidlefPeriodic;

            _OLEIDLEF flags = (_OLEIDLEF)(int)grfidlef;
            if ((flags & oleidlef) == oleidlef)
                OnIdle();

            return VSConstants.S_OK;
        }

        /// <summary>
        /// Returning 0 leaves every message for normal translation.
        /// </summary>
        int IOleComponent.FPreTranslateMessage(MSG[] pMsg)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Info, "pMsg:" + pMsg);
            return 0;
        }

        /// <summary>
        /// Returning 1 means this component never blocks termination.
        /// </summary>
        int IOleComponent.FQueryTerminate(int fPromptUser)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Info, "fPromptUser:" + fPromptUser);
            return 1;
        }

        int IOleComponent.FReserved1(uint dwReserved, uint message, IntPtr wParam, IntPtr lParam)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Info, "dwReserved:" + dwReserved + " message:" + message + " wParam:" + wParam + " lParam:" + lParam);
            return 0;
        }

        /// <summary>
        /// No window is exposed, whichever window is asked for.
        /// </summary>
        IntPtr IOleComponent.HwndGetWindow(uint dwWhich, uint dwReserved)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Info, "dwWhich:" + dwWhich + " dwReserved:" + dwReserved);
            return IntPtr.Zero;
        }

        void IOleComponent.OnActivationChange(IOleComponent pic, int fSameComponent, OLECRINFO[] pcrinfo, int fHostIsActivating, OLECHOSTINFO[] pchostinfo, uint dwReserved)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Info, "pic:" + pic + " fSameComponent:" + fSameComponent);
        }

        [DebuggerNonUserCode]
        void IOleComponent.OnAppActivate(int fActive, uint dwOtherThreadID)
        {
        }

        void IOleComponent.OnEnterState(uint uStateID, int fEnter)
        {
        }

        void IOleComponent.OnLoseActivation()
        {
            Tracer.TraceRanges.Trace(TraceLevel.Info, "");
        }

        void IOleComponent.Terminate()
        {
            Tracer.TraceRanges.Trace(TraceLevel.Info, "");
        }

        #endregion

        #region IVsHierarchyDropDataSource Members

        /// <summary>
        /// The older drop-source interface forwards to IVsHierarchyDropDataSource2, so both share
        /// one implementation.
        /// </summary>
        int IVsHierarchyDropDataSource.GetDropInfo(out uint pdwOKEffects, out IDataObject ppDataObject, out IDropSource ppDropSource)
        {
            return ((IVsHierarchyDropDataSource2)this).GetDropInfo(out pdwOKEffects, out ppDataObject, out ppDropSource);
        }

        int IVsHierarchyDropDataSource.OnDropNotify(int fDropped, uint dwEffects)
        {
            return ((IVsHierarchyDropDataSource2)this).OnDropNotify(fDropped, dwEffects);
        }

        #endregion

        #region IVsHierarchyDropDataSource2 Members

        /// <summary>
        /// Only the first selected node decides what is dragged: its DragDropInfo becomes the data
        /// object and its DragDropEffects the allowed effects. With no selection, or a first node
        /// that allows None, the outs stay null and 0, and E_NOTIMPL tells the host there is
        /// nothing to drag.
        /// </summary>
        int IVsHierarchyDropDataSource2.GetDropInfo(out uint pdwOKEffects, out IDataObject ppDataObject, out IDropSource ppDropSource)
        {
            ppDropSource = null;
            ppDataObject = null;
            pdwOKEffects = 0;

            IList<CfxNode> nodes = GetSelectedNodes();
            if (nodes.Count == 0 || nodes[0].DragDropEffects == System.Windows.Forms.DragDropEffects.None)
                return VSConstants.E_NOTIMPL;

            ppDataObject = nodes[0].DragDropInfo;
            pdwOKEffects = (uint)nodes[0].DragDropEffects;

            Tracer.TraceRanges.Trace(TraceLevel.Info, "pdwOKEffects:" + DragDropEffects + " ppDataObject:" + ppDataObject);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The drop is never cancelled here.
        /// </summary>
        int IVsHierarchyDropDataSource2.OnBeforeDropNotify(IDataObject pDataObject, uint dwEffect, out int pfCancelDrop)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Info, "pDataObject:" + pDataObject + " dwEffect:" + dwEffect);
            pfCancelDrop = 0;
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Nothing is cleaned up after the drop, whatever effect was used.
        /// </summary>
        int IVsHierarchyDropDataSource2.OnDropNotify(int fDropped, uint dwEffects)
        {
            Tracer.TraceRanges.Trace(TraceLevel.Info, "fDropped:" + fDropped + ", dwEffects:" + dwEffects);
            return VSConstants.S_OK;
        }
        #endregion

        private class ConnectionStringContext : IConnectionStringContext
        {
            public string DefaultNamespace { get; set; }
        }

        #region SyncState

        /// <summary>
        /// Snapshot of the project version plus the version of each project part, keyed by file
        /// path. Two snapshots compare equal through Equals when nothing in them differs.
        /// </summary>
        private class SyncState : IEquatable<SyncState>
        {
            /// <summary>
            /// Keyed by the part's absolute file path; parts that are not ProjectPart are not
            /// recorded.
            /// </summary>
            private readonly Dictionary<string, long> PartsVersion = new Dictionary<string, long>();

            private int ProjectVersion;

            #region IEquatable<SyncState> Members

            public override bool Equals(object obj)
            {
                return Equals(obj as SyncState);
            }

            /// <summary>
            /// Text form is the project version followed by ",path:version" for each part; for
            /// example, version 7 with one part at version 2 gives "7,Model.part:2".
            /// </summary>
            public override string ToString()
            {
                StringBuilder s = new StringBuilder(ProjectVersion.ToString());
                if (PartsVersion != null)
                {
                    foreach (KeyValuePair<string, long> kvp in PartsVersion)
                    {
                        s.Append(',');
                        s.Append(kvp.Key);
                        s.Append(':');
                        s.Append(kvp.Value);
                    }
                }
                return s.ToString();
            }

            public override int GetHashCode()
            {
                return base.GetHashCode();
            }

            /// <summary>
            /// If two parts share an absolute path, the version of the later one is kept, because
            /// the indexer overwrites the earlier entry.
            /// </summary>
            public static SyncState FromPackage(ProjectPackage package)
            {
                SyncState state = new SyncState();
                state.ProjectVersion = package.Project.Version;
                foreach (Part part in package.Parts)
                {
                    ProjectPart projectPart = part as ProjectPart;
                    if (projectPart != null)
                    {
                        state.PartsVersion[projectPart.AbsoluteFilePath] = projectPart.Version;
                    }
                }
                return state;
            }

            /// <summary>
            /// Equal only when the project versions match and both dictionaries map the same paths
            /// to the same versions. Matching counts, plus every key of this snapshot being found
            /// in the other, means the key sets are identical. For example, {a:1,b:2} against
            /// {a:1,b:3} fails on b.
            /// </summary>
            public bool Equals(SyncState other)
            {
                if (ReferenceEquals(other, null))
                    return false;
                if (ReferenceEquals(other, this))
                    return true;

                if (ProjectVersion != other.ProjectVersion)
                    return false;

                if (PartsVersion.Count != other.PartsVersion.Count)
                    return false;

                foreach (KeyValuePair<string, long> kvp in PartsVersion)
                {
                    long value;
                    if (!other.PartsVersion.TryGetValue(kvp.Key, out value))
                        return false;
                    if (kvp.Value != value)
                        return false;
                }

                return true;
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Command codes with fixed values; 0 is kept as Invalid.
        /// </summary>
        private enum DesignProducerCommand
        {
            Invalid = 0,
            SetProjectItemProperties = 1
        }
    }
}
