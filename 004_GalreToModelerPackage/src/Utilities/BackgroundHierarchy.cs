/*
 * Minimal IVsHierarchy that stands for a named background task of a project. It implements one
 * query: the caption, built from the project's caption and this object's name. Every other member
 * assigns defaults (zero, null, Guid.Empty or IntPtr.Zero) to its out parameters and returns
 * whatever VsUtilities.ReturnNonImplemented gives for the OptionalInternals trace level. It holds
 * no site and raises no events.
 */
using System;
using System.Runtime.InteropServices;
using GalreTo.Modeler.Diagnostics;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;

namespace GalreTo.Modeler.Package.Utilities
{
    internal class BackgroundHierarchy : IVsHierarchy
    {
        private CfxProjectNode _project;

        public BackgroundHierarchy(CfxProjectNode project, string name)
        {
            _project = project;

            Name = name;
        }

        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// The cookie is always 0, since no sink is stored and no events are raised.
        /// </summary>
        public int AdviseHierarchyEvents(IVsHierarchyEvents pEventSink, out uint pdwCookie)
        {
            pdwCookie = 0;
            return VsUtilities.ReturnNonImplemented(TraceLevel.OptionalInternals);
        }

        public int Close()
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.OptionalInternals);
        }

        public int GetCanonicalName(uint itemid, out string pbstrName)
        {
            pbstrName = null;

            return VsUtilities.ReturnNonImplemented(TraceLevel.OptionalInternals);
        }

        public int GetGuidProperty(uint itemid, int propid, out Guid pguid)
        {
            pguid = Guid.Empty;
            return VsUtilities.ReturnNonImplemented(TraceLevel.OptionalInternals);
        }

        public int GetNestedHierarchy(uint itemid, ref Guid iidHierarchyNested, out IntPtr ppHierarchyNested, out uint pitemidNested)
        {
            ppHierarchyNested = IntPtr.Zero;
            pitemidNested = 0;
            return VsUtilities.ReturnNonImplemented(TraceLevel.OptionalInternals);
        }

        /// <summary>
        /// The item id is ignored, so every item reports the same caption. A project caption "Shop"
        /// with the name "Indexing" gives "Shop - Indexing".
        /// </summary>
        public int GetProperty(uint itemid, int propid, out object pvar)
        {
            pvar = null;
            __VSHPROPID id = (__VSHPROPID)propid;

            switch (id)
            {
                case __VSHPROPID.VSHPROPID_Caption:
                    pvar = _project.Caption + " - " + Name;
                    return Microsoft.VisualStudio.VSConstants.S_OK;

            }

            // Any property other than the caption falls through to the not-implemented result,
            // with pvar left null.
            return VsUtilities.ReturnNonImplemented(TraceLevel.OptionalInternals);
        }

        public int GetSite(out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP)
        {
            ppSP = null;
            return VsUtilities.ReturnNonImplemented(TraceLevel.OptionalInternals);
        }

        public int ParseCanonicalName(string pszName, out uint pitemid)
        {
            pitemid = 0;
            return VsUtilities.ReturnNonImplemented(TraceLevel.OptionalInternals);
        }

        public int QueryClose(out int pfCanClose)
        {
            // pfCanClose is set to 0 before the not-implemented result is returned.
            pfCanClose = 0;
            return VsUtilities.ReturnNonImplemented(TraceLevel.OptionalInternals);
        }

        public int SetGuidProperty(uint itemid, int propid, ref Guid rguid)
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.OptionalInternals);
        }

        public int SetProperty(uint itemid, int propid, object var)
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.OptionalInternals);
        }

        public int SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp)
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.OptionalInternals);
        }

        public int UnadviseHierarchyEvents(uint dwCookie)
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.OptionalInternals);
        }

        public int Unused0()
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.OptionalInternals);
        }

        public int Unused1()
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.OptionalInternals);
        }

        public int Unused2()
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.OptionalInternals);
        }

        public int Unused3()
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.OptionalInternals);
        }

        public int Unused4()
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.OptionalInternals);
        }
    }
}
