/*
 * Serves the object browser a library built from the registered model projects. AddProject and
 * RemoveProject maintain the project list. GetList2 turns that list into a ModelLibraryList of
 * ModelLibraryItem entries for hierarchy and physical-container requests. UpdateCounter reports a
 * change counter that moves whenever the list changes or the summed project versions differ from
 * the last call. Several interface members only trace their arguments and return S_OK or the
 * result of VsUtilities.ReturnNonImplemented. Every catch block reports through
 * ExceptionHandler.Current and rethrows.
 */
#define DEBUGTRACE

using System;
using System.Collections.Generic;

using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

using GalreTo.Modeler.Diagnostics;
using GalreTo.Modeler.Design;
using GalreTo.Runtime.Diagnostics;
using Microsoft.VisualStudio;
using VSObSearchOptions = Microsoft.VisualStudio.Shell.Interop._VSOBSEARCHOPTIONS;

using GalreTo.Model;
using GalreTo.Model.Common.Packaging;
using TraceLevel = GalreTo.Modeler.Diagnostics.TraceLevel;

namespace GalreTo.Modeler.Package.Utilities
{
    /// <summary>
    /// Object browser library exposing the loaded model projects. Adding or removing a project
    /// resets the stored version and bumps the update counter.
    /// </summary>
    class ModelLibrary : IVsSimpleLibrary2
    {
        /// <summary>
        /// Projects in the order added. List.Add accepts duplicates, so a project added twice is
        /// listed twice.
        /// </summary>
        private readonly List<CfxProjectNode> _projects = new List<CfxProjectNode>();
        /// <summary>
        /// Sum of all project versions as last seen by UpdateCounter.
        /// </summary>
        private int _oldVersion;
        /// <summary>
        /// Change counter reported by UpdateCounter; it is only ever incremented.
        /// </summary>
        private uint _counter;
        private GalreToPackage _package;

        public ModelLibrary(GalreToPackage package)
        {
            _package = package;
        }

        public void AddProject(CfxProjectNode projectNode)
        {
            if (projectNode == null)
                return;

            _projects.Add(projectNode);

            // Bumping the counter makes the browser refresh, and resetting the version makes the
            // next UpdateCounter compare against zero.
            _oldVersion = 0;
            _counter++;
        }

        public void RemoveProject(CfxProjectNode projectNode)
        {
            if (projectNode == null)
                return;

            // Removes the first matching entry. The counter is bumped even when the project was
            // not in the list.
            _projects.Remove(projectNode);

            _oldVersion = 0;
            _counter++;
        }

        #region IVsSimpleLibrary2 Members

        int IVsSimpleLibrary2.AddBrowseContainer(VSCOMPONENTSELECTORDATA[] pcdComponent, ref uint pgrfOptions, out string pbstrComponentAdded)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.ModelLibrary, "pcdComponent:" + pcdComponent + " pgrfOptions=" + pgrfOptions);
                pbstrComponentAdded = null;
                return VsUtilities.ReturnNonImplemented(TraceLevel.ModelLibrary);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        int IVsSimpleLibrary2.CreateNavInfo(SYMBOL_DESCRIPTION_NODE[] rgSymbolNodes, uint ulcNodes, out IVsNavInfo ppNavInfo)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.ModelLibrary, "rgSymbolNodes:" + rgSymbolNodes + " ulcNodes=" + ulcNodes);
                // No navigation info is produced; the out parameter is null alongside the
                // not-implemented code.
                ppNavInfo = null;
                return VsUtilities.ReturnNonImplemented(TraceLevel.ModelLibrary);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }
        
        int IVsSimpleLibrary2.GetBrowseContainersForHierarchy(IVsHierarchy pHierarchy, uint celt, VSBROWSECONTAINER[] rgBrowseContainers, uint[] pcActual)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.ModelLibrary, "pHierarchy:" + pHierarchy + " celt=" + celt + " rgBrowseContainers=" + rgBrowseContainers + " pcActual=" + pcActual);
                return VsUtilities.ReturnNonImplemented(TraceLevel.ModelLibrary);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }
        
        int IVsSimpleLibrary2.GetGuid(out Guid pguidLib)
        {
            try
            {
                // Reports the Guid of the runtime type, so every instance returns the same library
                // id.
                pguidLib = this.GetType().GUID;
                return Microsoft.VisualStudio.VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }
        
        int IVsSimpleLibrary2.GetLibFlags2(out uint pgrfFlags)
        {
            try
            {
                // Marks the library as project-scoped and expandable.
                pgrfFlags = (uint) (_LIB_FLAGS.LF_PROJECT | _LIB_FLAGS.LF_EXPANDABLE);
                return Microsoft.VisualStudio.VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        int IVsSimpleLibrary2.GetList2(uint listType, uint Flags, VSOBSEARCHCRITERIA2[] pobSrch, out IVsSimpleObjectList2 ppIVsSimpleObjectList2)
        {
            try
            {
                // The raw uint arguments are cast to the interop enums so the switch and the trace
                // can use names.
                _LIB_LISTTYPE type = (_LIB_LISTTYPE) (int) listType;
                _LIB_LISTFLAGS flags = (_LIB_LISTFLAGS) (int) Flags;

                Tracer.TraceRanges.Trace(TraceLevel.ModelLibrary, "_projects=" + _projects.Count + " ListType="+ type + " flags=" + flags + " pobSrch=" + (pobSrch == null ? "null" : pobSrch.Length.ToString()));

                // A new list is built on every call, holding a back reference to this library.
                ModelLibraryList list = new ModelLibraryList(this);

                switch (type)
                {
                    case _LIB_LISTTYPE.LLT_HIERARCHY:
                        // Without a search filter, one package item per project is added first;
                        // the project items follow in every case. With two projects, an unfiltered
                        // request yields four items (the two packages, then the two projects), and
                        // a filtered one yields two.
                        if ((flags & _LIB_LISTFLAGS.LLF_USESEARCHFILTER) != _LIB_LISTFLAGS.LLF_USESEARCHFILTER)
                        {
                            foreach (CfxProjectNode projectNode in _projects)
                            {
                                list.Items.Add(new ModelLibraryItem(projectNode, projectNode.Package));
                            }
                        }

                        foreach (CfxProjectNode projectNode in _projects)
                        {
                            // Project items wrap projectNode.Package.Project, the loaded model,
                            // while the items above wrap the package itself.
                            list.Items.Add(new ModelLibraryItem(projectNode, projectNode.Package.Project));
                        }
                        break;

                    case _LIB_LISTTYPE.LLT_PHYSICALCONTAINERS:

                        // When criteria are given, even as an empty array, the result holds only
                        // search hits, and the break below skips the plain project list. With a
                        // null array each project is listed once.
                        if (pobSrch != null)
                        {
                            foreach (VSOBSEARCHCRITERIA2 criteria in pobSrch)
                            {
                                // The search options are converted only for tracing.
                                VSObSearchOptions options = (VSObSearchOptions)criteria.grfOptions;
                                
                                Tracer.TraceRanges.Trace(TraceLevel.ModelLibrary, " criteria custom=" + criteria.dwCustom + " type=" 
                                    + criteria.eSrchType + " opt=" + options + " name=" + criteria.szName);

                                // Criteria with no name add nothing.
                                if (string.IsNullOrEmpty(criteria.szName))
                                    continue;
                                
                                foreach (CfxProjectNode projectNode in _projects)
                                {
                                    // Only projects loaded with
                                    // PreserveNodesDocumentationAndLineNumbers are searched; other
                                    // projects contribute no hits.
                                    if ((projectNode.Package.Project.LoadOptions & ProjectLoadOptions.PreserveNodesDocumentationAndLineNumbers) == ProjectLoadOptions.PreserveNodesDocumentationAndLineNumbers)
                                    {
                                        Options options1 = Options.Current;
                                        // Search settings come from Options.Current and are read
                                        // again for each project.
                                        foreach (Node node in projectNode.Package.Project.Search(criteria.szName, options1.ProjectSearchOptions, 2, options1.SearchMaximumResults))
                                        {
                                            ModelLibraryItem item = new ModelLibraryItem(projectNode, node);
                                            list.Items.Add(item);
                                        }
                                    }
                                }
                            }

                            break;
                        }

                        foreach (CfxProjectNode projectNode in _projects)
                        {
                            list.Items.Add(new ModelLibraryItem(projectNode, projectNode.Package.Project));
                        }
                        break;
                }

                // List types other than the two handled return an empty list with S_OK.
                ppIVsSimpleObjectList2 = list;
                return Microsoft.VisualStudio.VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        int IVsSimpleLibrary2.GetSeparatorStringWithOwnership(out string pbstrSeparator)
        {
            // Names are joined with a dot.
            pbstrSeparator = ".";
            return Microsoft.VisualStudio.VSConstants.S_OK;
        }

        int IVsSimpleLibrary2.GetSupportedCategoryFields2(int category, out uint pgrfCatField)
        {
            try
            {
                // The cast to LIB_CATEGORY is used only for the trace. The switch tests the raw
                // int against both category enums.
                LIB_CATEGORY libraryCategory = (LIB_CATEGORY)category;

                switch (category)
                {
                    case (int)_LIB_CATEGORY2.LC_PHYSICALCONTAINERTYPE:
                        pgrfCatField = 1;
                        break;
                    case (int)_LIB_CATEGORY2.LC_SEARCHMATCHTYPE:
                        pgrfCatField = 0;
                        break;

                    case (int)_LIB_CATEGORY2.LC_MEMBERINHERITANCE:
                        pgrfCatField = 4;
                        break;
                    case (int)LIB_CATEGORY.LC_CLASSACCESS:
                        pgrfCatField = 0;
                        break;
                    // Member types, class types and modifiers are reported as combinations of
                    // their interop flags.
                    case (int)LIB_CATEGORY.LC_MEMBERTYPE:
                        pgrfCatField = (uint)(_LIBCAT_MEMBERTYPE.LCMT_METHOD | _LIBCAT_MEMBERTYPE.LCMT_PROPERTY | _LIBCAT_MEMBERTYPE.LCMT_ENUMITEM);
                        break;
                    case (int)LIB_CATEGORY.LC_VISIBILITY:
                        pgrfCatField = (uint)_LIBCAT_VISIBILITY.LCV_VISIBLE;
                        break;
                    case (int)_LIB_CATEGORY2.LC_HIERARCHYTYPE:
                        pgrfCatField = 128;
                        break;

                    case (int)LIB_CATEGORY.LC_MEMBERACCESS:
                        pgrfCatField = (uint)_LIBCAT_MEMBERACCESS.LCMA_PUBLIC;
                        break;
                    case (int)LIB_CATEGORY.LC_LISTTYPE:
                        pgrfCatField = 8222;
                        break;
                    case (int)LIB_CATEGORY.LC_CLASSTYPE:
                        pgrfCatField = (uint)(_LIBCAT_CLASSTYPE.LCCT_CLASS | _LIBCAT_CLASSTYPE.LCCT_INTERFACE | _LIBCAT_CLASSTYPE.LCCT_STRUCT | _LIBCAT_CLASSTYPE.LCCT_ENUM | _LIBCAT_CLASSTYPE.LCCT_MODULE);
                        break;
                    case (int)LIB_CATEGORY.LC_ACTIVEPROJECT:
                        pgrfCatField = (uint)_LIBCAT_ACTIVEPROJECT.LCAP_SHOWALWAYS;
                        break;
                    case (int)LIB_CATEGORY.LC_MODIFIER:
                        pgrfCatField = (uint)(_LIBCAT_MODIFIERTYPE.LCMDT_VIRTUAL | _LIBCAT_MODIFIERTYPE.LCMDT_PUREVIRTUAL | _LIBCAT_MODIFIERTYPE.LCMDT_NONVIRTUAL | _LIBCAT_MODIFIERTYPE.LCMDT_FINAL | _LIBCAT_MODIFIERTYPE.LCMDT_STATIC);
                        break;
                    case (int)LIB_CATEGORY.LC_NODETYPE:
                        pgrfCatField = 15;
                        break;

                    // Categories not listed report no supported fields.
                    default:
                        pgrfCatField = 0;
                        break;
                }
                Tracer.TraceRanges.Trace(TraceLevel.ModelLibrary, "Category=" + libraryCategory + " pgrfCatField=" + pgrfCatField);
                return Microsoft.VisualStudio.VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        int IVsSimpleLibrary2.LoadState(IStream pIStream, LIB_PERSISTTYPE lptType)
        {
            try
            {
                // State is neither read nor written: the stream is only traced and success is
                // returned.
                Tracer.TraceRanges.Trace(TraceLevel.ModelLibrary, "pIStream=" + pIStream + " lptType=" + lptType);
                return Microsoft.VisualStudio.VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        int IVsSimpleLibrary2.RemoveBrowseContainer(uint dwReserved, string pszLibName)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.ModelLibrary, "dwReserved=" + dwReserved + " pszLibName=" + pszLibName);
                return VsUtilities.ReturnNonImplemented(TraceLevel.ModelLibrary);
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        int IVsSimpleLibrary2.SaveState(IStream pIStream, LIB_PERSISTTYPE lptType)
        {
            try
            {
                Tracer.TraceRanges.Trace(TraceLevel.ModelLibrary, "pIStream=" + pIStream + " lptType=" + lptType);
                return Microsoft.VisualStudio.VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }
        
        int IVsSimpleLibrary2.UpdateCounter(out uint pCurUpdate)
        {
            try
            {
                // Sums every project's version. For example, versions 3 and 4 give 7; if the last
                // call also saw 7 the counter stays put, while an edit that brings one version to
                // 5 makes 8 and bumps it. After AddProject or RemoveProject the counter moves
                // twice, once there and once here, unless the new sum is zero.
                int version = 0;
                foreach (CfxProjectNode projectNode in _projects)
                {
                    version += projectNode.Package.Project.Version;
                }

                if (version != _oldVersion)
                    _counter++;

                pCurUpdate = _counter;
                // Storing the sum after reporting means an unchanged model returns the same
                // counter on the next call.
                _oldVersion = version;

                return Microsoft.VisualStudio.VSConstants.S_OK;
            }
            catch (Exception ex)
            {
                ExceptionHandler.Current.Report(ex);
                throw;
            }
        }

        #endregion

    }
}
