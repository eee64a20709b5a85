/*
 * Connects a CfxProjectNode to the shell's project document tracking service in both directions.
 * On the outgoing side, the Can* methods ask the service whether files may be added, removed or
 * renamed and turn its answer into a bool. The On* methods report finished changes back to the
 * service. Single-file variants wrap their arguments in one-element arrays and call the batch
 * variants. On the incoming side, the constructor registers the instance as an event sink, and
 * every tracker event is answered with S_OK, mostly after only tracing its counts. The
 * registration cookie is the state shared with Dispose, which must be called to unregister.
 */
using System;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using GalreTo.Runtime.Utilities;
using CodeFluentModeler = GalreTo.Modeler;

namespace GalreTo.Modeler.Package.Utilities
{
    /// <summary>
    /// Each instance serves one project node and acts both as a caller of the tracking service and
    /// as one of its registered event sinks, handled by the explicit interface members further
    /// down.
    /// </summary>
    internal class DocumentTracker : IVsTrackProjectDocumentsEvents2, IVsTrackProjectDocumentsEvents3, IDisposable
    {
        /// <summary>
        /// Passed as the project argument in every tracker call, and read for its IsClosing and
        /// IsLoading flags, which gate the outgoing notifications.
        /// </summary>
        private readonly CfxProjectNode _projectNode;
        private readonly IVsTrackProjectDocuments2 _tracker;
        /// <summary>
        /// Registration cookie returned by AdviseTrackProjectDocumentsEvents; it is nonzero while
        /// registered and reset to 0 by Dispose.
        /// </summary>
        private uint _cookie;

        #region ctor
        public DocumentTracker(CfxProjectNode projectNode)
        {
            if (projectNode == null)
            {
                throw new ArgumentNullException("projectNode");
            }

            _projectNode = projectNode;
            // The service is looked up through the project node's site; the explicit cast throws
            // if the returned object does not implement IVsTrackProjectDocuments2.
            _tracker = (IVsTrackProjectDocuments2)_projectNode.Site.GetService(typeof(SVsTrackProjectDocuments));

            // Registration happens inside the constructor, so the instance can receive tracker
            // events as soon as this call completes; the cookie is stored for Dispose.
            _tracker.AdviseTrackProjectDocumentsEvents(this, out _cookie);
        }

        private IVsTrackProjectDocuments2 Tracker
        {
            get
            {
                return _tracker;
            }
        }
        #endregion

        #region Add / Can Add
        /// <summary>
        /// Wraps the single file and flag in one-element arrays so that the query goes through the
        /// same batch path as CanAddFiles.
        /// </summary>
        public bool CanAddFile(string mkDocument, VSQUERYADDFILEFLAGS flag)
        {
            return this.CanAddFiles(new string[] { mkDocument }, new VSQUERYADDFILEFLAGS[] { flag });
        }

        /// <summary>
        /// mkDocuments and flags are treated as parallel arrays, and mkDocuments.Length is passed
        /// as the count. Without a tracker service the answer is true, so the add is allowed
        /// without asking.
        /// </summary>
        public bool CanAddFiles(string[] mkDocuments, VSQUERYADDFILEFLAGS[] flags)
        {
            if (this.Tracker == null)
            {
                return true;
            }

            // Only a one-element summary array is supplied and per-file results are passed as
            // null, so the decision rests on the single combined summary value.
            VSQUERYADDFILERESULTS[] queryResult = new VSQUERYADDFILERESULTS[1];

            // A failing HRESULT throws instead of returning false, so a query that fails shows up
            // to callers as an exception, distinct from a refusal.
            ErrorHandler.ThrowOnFailure(this.Tracker.OnQueryAddFiles(_projectNode, mkDocuments.Length, mkDocuments, flags, queryResult, null));
            CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.VeryVerbose, "summary:" + queryResult[0] + " mkDocuments:" + ConvertUtilities.Concatenate(mkDocuments, ","));

            // Any summary other than AddOK counts as a refusal; for example, AddNotOK makes the
            // method return false.
            return queryResult[0] == VSQUERYADDFILERESULTS.VSQUERYADDFILERESULTS_AddOK;
        }

        /// <summary>
        /// Single-file form of OnFilesAdded, built with one-element arrays.
        /// </summary>
        public void OnFileAdded(string mkDocument, VSADDFILEFLAGS flag)
        {
            this.OnFilesAdded(new string[] { mkDocument }, new VSADDFILEFLAGS[] { flag });
        }

        public void OnFilesAdded(string[] mkDocuments, VSADDFILEFLAGS[] flags)
        {
            if (this.Tracker == null)
            {
                return;
            }

            // NOTE: it's unfortunate that we must filter these calls but it is currently
            // the only way to avoid some duplicate calls

            if (_projectNode.IsClosing || _projectNode.IsLoading)
            {
                return;
            }

            // Reports the completed add only after the null and closing/loading checks; if the
            // call fails it throws, so the trace below is written only for successful reports.
            ErrorHandler.ThrowOnFailure(this.Tracker.OnAfterAddFilesEx(_projectNode, mkDocuments.Length,
                    mkDocuments, flags));

            CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.VeryVerbose, "mkDocuments:" + ConvertUtilities.Concatenate(mkDocuments, ","));
        }
        #endregion

        #region Remove / Can Remove
        /// <summary>
        /// Wraps the single file and flag in one-element arrays for CanRemoveFiles.
        /// </summary>
        public bool CanRemoveFile(string mkDocument, VSQUERYREMOVEFILEFLAGS flag)
        {
            return this.CanRemoveFiles(new string[] { mkDocument }, new VSQUERYREMOVEFILEFLAGS[] { flag } );
        }

        /// <summary>
        /// Works like CanAddFiles: no tracker means true, mkDocuments.Length is the count, and the
        /// answer comes from the combined summary alone.
        /// </summary>
        public bool CanRemoveFiles(string[] mkDocuments, VSQUERYREMOVEFILEFLAGS[] flags)
        {
            if (this.Tracker == null)
            {
                return true;
            }

            VSQUERYREMOVEFILERESULTS[] queryResult = new VSQUERYREMOVEFILERESULTS[1];

            // A failed query throws rather than counting as a refusal.
            ErrorHandler.ThrowOnFailure(this.Tracker.OnQueryRemoveFiles(_projectNode, mkDocuments.Length, mkDocuments,
                    flags, queryResult, null));
            CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.VeryVerbose, "summary:" + queryResult[0] + " mkDocuments:" + ConvertUtilities.Concatenate(mkDocuments, ","));

            // VSQUERYREMOVEFILERESULTS_RemoveOK means that user OK to delete files.
            return queryResult[0] == VSQUERYREMOVEFILERESULTS.VSQUERYREMOVEFILERESULTS_RemoveOK;
        }

        /// <summary>
        /// Single-file form of OnFilesRemoved.
        /// </summary>
        public void OnFileRemoved(string mkDocument, VSREMOVEFILEFLAGS flag)
        {
            this.OnFilesRemoved(new string[] { mkDocument }, new VSREMOVEFILEFLAGS[] { flag });
        }

        /// <summary>
        /// Mirrors OnFilesAdded, including the closing/loading filter, but writes no trace after
        /// reporting.
        /// </summary>
        public void OnFilesRemoved(string[] mkDocuments, VSREMOVEFILEFLAGS[] flags)
        {
            if (this.Tracker == null)
            {
                return;
            }
            
            // Skipped while the project is closing or loading, with the same filtering as
            // OnFilesAdded.
            if (_projectNode.IsClosing || _projectNode.IsLoading)
            {
                return;
            }

            ErrorHandler.ThrowOnFailure(this.Tracker.OnAfterRemoveFiles(_projectNode, mkDocuments.Length,
                    mkDocuments, flags));
        }
        #endregion

        #region Rename / Can Rename
        /// <summary>
        /// The tracker offers a single-file rename query, so no array wrapping is needed here.
        /// canContinue is an int flag filled in by the service.
        /// </summary>
        public bool CanRenameFile(string oldFileName, string newFileName, VSRENAMEFILEFLAGS flag)
        {
            if (this.Tracker == null)
            {
                return true;
            }
            
            int canContinue;
            ErrorHandler.ThrowOnFailure(this.Tracker.OnQueryRenameFile(_projectNode, oldFileName, newFileName, flag, out canContinue));
            CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.VeryVerbose, "canContinue:" + canContinue + " oldFileName:" + oldFileName + " newFileName:" + newFileName);

            // Any nonzero value allows the rename: canContinue 1 gives true, and 0 gives false.
            return (canContinue != 0);
        }

        public void OnFileRenamed(string strOldName, string strNewName, VSRENAMEFILEFLAGS flag)
        {
            if (this.Tracker == null)
            {
                return;
            }

            // Uses ordinal, case-sensitive string equality, so identical paths are not reported,
            // but a change in letter case alone still goes to the tracker.
            if (strOldName == strNewName)
            {
                return;
            }

            // NOTE: it's unfortunate that we must filter these calls but it is currently
            // the only way to avoid some duplicate calls
            if (_projectNode.IsClosing || _projectNode.IsLoading)
            {
                return;
            }

            // notify the document tracker object that a file was changed
            ErrorHandler.ThrowOnFailure(this.Tracker.OnAfterRenameFile(_projectNode, strOldName, strNewName, flag));
            CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.VeryVerbose, "strOldName:" + strOldName + " strNewName:" + strNewName);
        }
        #endregion

        #region IVsTrackProjectDocumentsEvents2 Members

        /// <summary>
        /// Handlers for the tracker's events. Each returns S_OK and at most writes a trace line, so
        /// this sink never vetoes or changes an operation.
        /// </summary>
        int IVsTrackProjectDocumentsEvents2.OnAfterAddDirectoriesEx(int cProjects, int cDirectories, IVsProject[] rgpProjects, int[] rgFirstIndices, string[] rgpszMkDocuments, VSADDDIRECTORYFLAGS[] rgFlags)
        {
            CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.VeryVerbose, "cProjects:" + cProjects + " cDirectories:" + cDirectories);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Returns S_OK without tracing, unlike the other after-events.
        /// </summary>
        int IVsTrackProjectDocumentsEvents2.OnAfterAddFilesEx(int cProjects, int cFiles, IVsProject[] rgpProjects, int[] rgFirstIndices, string[] rgpszMkDocuments, VSADDFILEFLAGS[] rgFlags)
        {
            return VSConstants.S_OK;
        }

        int IVsTrackProjectDocumentsEvents2.OnAfterRemoveDirectories(int cProjects, int cDirectories, IVsProject[] rgpProjects, int[] rgFirstIndices, string[] rgpszMkDocuments, VSREMOVEDIRECTORYFLAGS[] rgFlags)
        {
            CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.VeryVerbose, "cProjects:" + cProjects + " cDirectories:" + cDirectories);
            return VSConstants.S_OK;
        }

        int IVsTrackProjectDocumentsEvents2.OnAfterRemoveFiles(int cProjects, int cFiles, IVsProject[] rgpProjects, int[] rgFirstIndices, string[] rgpszMkDocuments, VSREMOVEFILEFLAGS[] rgFlags)
        {
            CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.VeryVerbose, "cProjects:" + cProjects + " cFiles:" + cFiles);
            return VSConstants.S_OK;
        }

        int IVsTrackProjectDocumentsEvents2.OnAfterRenameDirectories(int cProjects, int cDirs, IVsProject[] rgpProjects, int[] rgFirstIndices, string[] rgszMkOldNames, string[] rgszMkNewNames, VSRENAMEDIRECTORYFLAGS[] rgFlags)
        {
            CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.VeryVerbose, "cProjects:" + cProjects + " cDirs:" + cDirs);
            return VSConstants.S_OK;
        }

        int IVsTrackProjectDocumentsEvents2.OnAfterRenameFiles(int cProjects, int cFiles, IVsProject[] rgpProjects, int[] rgFirstIndices, string[] rgszMkOldNames, string[] rgszMkNewNames, VSRENAMEFILEFLAGS[] rgFlags)
        {
            CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.VeryVerbose, "cProjects:" + cProjects + " cFiles:" + cFiles);
            return VSConstants.S_OK;
        }

        int IVsTrackProjectDocumentsEvents2.OnAfterSccStatusChanged(int cProjects, int cFiles, IVsProject[] rgpProjects, int[] rgFirstIndices, string[] rgpszMkDocuments, uint[] rgdwSccStatus)
        {
            CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.VeryVerbose, "cProjects:" + cProjects + " cFiles:" + cFiles);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Nothing is written into pSummaryResult or rgResults; the method only traces and returns
        /// S_OK.
        /// </summary>
        int IVsTrackProjectDocumentsEvents2.OnQueryAddDirectories(IVsProject pProject, int cDirectories, string[] rgpszMkDocuments, VSQUERYADDDIRECTORYFLAGS[] rgFlags, VSQUERYADDDIRECTORYRESULTS[] pSummaryResult, VSQUERYADDDIRECTORYRESULTS[] rgResults)
        {
            CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.VeryVerbose, "pProject:" + pProject + " cDirectories:" + cDirectories);
            return VSConstants.S_OK;
        }

        int IVsTrackProjectDocumentsEvents2.OnQueryAddFiles(IVsProject pProject, int cFiles, string[] rgpszMkDocuments, VSQUERYADDFILEFLAGS[] rgFlags, VSQUERYADDFILERESULTS[] pSummaryResult, VSQUERYADDFILERESULTS[] rgResults)
        {
            CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.VeryVerbose, "pProject:" + pProject + " cFiles:" + cFiles);
            return VSConstants.S_OK;
        }

        int IVsTrackProjectDocumentsEvents2.OnQueryRemoveDirectories(IVsProject pProject, int cDirectories, string[] rgpszMkDocuments, VSQUERYREMOVEDIRECTORYFLAGS[] rgFlags, VSQUERYREMOVEDIRECTORYRESULTS[] pSummaryResult, VSQUERYREMOVEDIRECTORYRESULTS[] rgResults)
        {
            CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.VeryVerbose, "pProject:" + pProject + " cDirectories:" + cDirectories);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Writes neither a trace nor any result values, and only returns S_OK.
        /// </summary>
        int IVsTrackProjectDocumentsEvents2.OnQueryRemoveFiles(IVsProject pProject, int cFiles, string[] rgpszMkDocuments, VSQUERYREMOVEFILEFLAGS[] rgFlags, VSQUERYREMOVEFILERESULTS[] pSummaryResult, VSQUERYREMOVEFILERESULTS[] rgResults)
        {
            return VSConstants.S_OK;
        }

        int IVsTrackProjectDocumentsEvents2.OnQueryRenameDirectories(IVsProject pProject, int cDirs, string[] rgszMkOldNames, string[] rgszMkNewNames, VSQUERYRENAMEDIRECTORYFLAGS[] rgFlags, VSQUERYRENAMEDIRECTORYRESULTS[] pSummaryResult, VSQUERYRENAMEDIRECTORYRESULTS[] rgResults)
        {
            CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.VeryVerbose, "pProject:" + pProject + " cDirs:" + cDirs);
            return VSConstants.S_OK;
        }

        int IVsTrackProjectDocumentsEvents2.OnQueryRenameFiles(IVsProject pProject, int cFiles, string[] rgszMkOldNames, string[] rgszMkNewNames, VSQUERYRENAMEFILEFLAGS[] rgFlags, VSQUERYRENAMEFILERESULTS[] pSummaryResult, VSQUERYRENAMEFILERESULTS[] rgResults)
        {
            CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.VeryVerbose, "pProject:" + pProject + " cFiles:" + cFiles);
            return VSConstants.S_OK;
        }

        #endregion

        #region IVsTrackProjectDocumentsEvents3 Members

        /// <summary>
        /// Takes no action when asked to release the files, and likewise takes none when they are
        /// handed back in HandsOnFiles.
        /// </summary>
        int IVsTrackProjectDocumentsEvents3.HandsOffFiles(uint grfRequiredAccess, int cFiles, string[] rgpszMkDocuments)
        {
            return VSConstants.S_OK;
        }

        int IVsTrackProjectDocumentsEvents3.HandsOnFiles(int cFiles, string[] rgpszMkDocuments)
        {
            return VSConstants.S_OK;
        }

        /// <summary>
        /// The batch bracketing events only write an empty trace message.
        /// </summary>
        int IVsTrackProjectDocumentsEvents3.OnBeginQueryBatch()
        {
            CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.VeryVerbose, "");
            return VSConstants.S_OK;
        }

        int IVsTrackProjectDocumentsEvents3.OnCancelQueryBatch()
        {
            CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.VeryVerbose, "");
            return VSConstants.S_OK;
        }

        int IVsTrackProjectDocumentsEvents3.OnEndQueryBatch(out int pfActionOK)
        {
            // Sets 1 on every call, so this sink always agrees to let the batch go ahead.
            pfActionOK = 1;
            CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.VeryVerbose, "pfActionOK:" + pfActionOK);
            return VSConstants.S_OK;
        }

        /// <summary>
        /// Same as the other query handlers: traces the counts and writes no results.
        /// </summary>
        int IVsTrackProjectDocumentsEvents3.OnQueryAddFilesEx(IVsProject pProject, int cFiles, string[] rgpszNewMkDocuments, string[] rgpszSrcMkDocuments, VSQUERYADDFILEFLAGS[] rgFlags, VSQUERYADDFILERESULTS[] pSummaryResult, VSQUERYADDFILERESULTS[] rgResults)
        {
            CodeFluentModeler.Diagnostics.Tracer.TraceRanges.Trace(CodeFluentModeler.Diagnostics.TraceLevel.VeryVerbose, "pProject:" + pProject + " cFiles:" + cFiles);
            return VSConstants.S_OK;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Unregisters with the cookie obtained in the constructor. Resetting the cookie to 0 makes
        /// repeated calls do nothing. There is no finalizer, so the registration stays in place
        /// until Dispose runs.
        /// </summary>
        public void Dispose()
        {
            if (_cookie != 0)
            {
                _tracker.UnadviseTrackProjectDocumentsEvents(_cookie);
                _cookie = 0;
            }
        }

        #endregion
    }
}
