/*
 * Presents a minimal IVsHierarchy that stands for a named part of a CfxProjectNode. The only
 * member that does real work is GetProperty for the caption, which joins the project's caption and
 * the name. Every other member sets its out parameters to null, zero or Guid.Empty. It then
 * returns whatever VsUtilities.ReturnNonImplemented yields, traced at the External level. No
 * events, site or items are kept.
 */
using System;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using GalreTo.Modeler.Diagnostics;

namespace GalreTo.Modeler.Package.Utilities
{
    internal class BackgroundHierarchy : IVsHierarchy
    {
        /// <summary>
        /// Read on every caption request, so the caption follows later changes to the project's
        /// Caption rather than being fixed at construction.
        /// </summary>
        private CfxProjectNode _project;

        /// <summary>
        /// Neither argument is checked; a null project only surfaces later, when the caption is
        /// requested.
        /// </summary>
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

        #region IVsHierarchy Members

        /// <summary>
        /// Returns cookie 0 because no sink is stored, so hierarchy events from this object never
        /// reach the caller.
        /// </summary>
        public int AdviseHierarchyEvents(IVsHierarchyEvents pEventSink, out uint pdwCookie)
        {
            pdwCookie = 0;
            return VsUtilities.ReturnNonImplemented(TraceLevel.External);
        }

        public int Close()
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.External);
        }

        public int GetCanonicalName(uint itemid, out string pbstrName)
        {
            pbstrName = null;
            return VsUtilities.ReturnNonImplemented(TraceLevel.External);
        }

        public int GetGuidProperty(uint itemid, int propid, out Guid pguid)
        {
            pguid = Guid.Empty;
            return VsUtilities.ReturnNonImplemented(TraceLevel.External);
        }

        public int GetNestedHierarchy(uint itemid, ref Guid iidHierarchyNested, out IntPtr ppHierarchyNested, out uint pitemidNested)
        {
            ppHierarchyNested = IntPtr.Zero;
            pitemidNested = 0;
            return VsUtilities.ReturnNonImplemented(TraceLevel.External);
        }

        /// <summary>
        /// The itemid is ignored, so every item answers with the same caption.
        /// </summary>
        public int GetProperty(uint itemid, int propid, out object pvar)
        {
            pvar = null;
            __VSHPROPID id = (__VSHPROPID)propid;
            switch (id)
            {
                case __VSHPROPID.VSHPROPID_Caption:
                    {
                        // For a project captioned Sales and the name Background, the caption is
                        // "Sales - Background".
                        pvar = _project.Caption + " - " + Name;
                        return VSConstants.S_OK;
                    }
            }
            // Any other property id leaves pvar null and falls through to the not-implemented
            // result.
            return VsUtilities.ReturnNonImplemented(TraceLevel.External);
        }

        public int GetSite(out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP)
        {
            ppSP = null;
            return VsUtilities.ReturnNonImplemented(TraceLevel.External);
        }

        public int ParseCanonicalName(string pszName, out uint pitemid)
        {
            pitemid = 0;
            return VsUtilities.ReturnNonImplemented(TraceLevel.External);
        }

        public int QueryClose(out int pfCanClose)
        {
            pfCanClose = 0;
            return VsUtilities.ReturnNonImplemented(TraceLevel.External);
        }

        public int SetGuidProperty(uint itemid, int propid, ref Guid rguid)
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.External);
        }

        public int SetProperty(uint itemid, int propid, object var)
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.External);
        }

        public int SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp)
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.External);
        }

        public int UnadviseHierarchyEvents(uint dwCookie)
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.External);
        }

        /// <summary>
        /// Unused0 to Unused4 are part of the interface layout and answer like the other
        /// unsupported members.
        /// </summary>
        public int Unused0()
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.External);
        }

        public int Unused1()
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.External);
        }

        public int Unused2()
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.External);
        }

        public int Unused3()
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.External);
        }

        public int Unused4()
        {
            return VsUtilities.ReturnNonImplemented(TraceLevel.External);
        }

        #endregion
    }
}
