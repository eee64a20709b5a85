/*
 * Registers the object with the Visual Studio solution service as a listener for solution and
 * project events, covering four versions of the solution events interface, and removes that
 * registration in Dispose. The constructor looks up the solution service through the given site,
 * hands it this object and keeps the cookie it gets back. Dispose passes that cookie to the same
 * service. The object therefore has to be constructed before any events can reach it, and disposed
 * when it should stop receiving them.
 */
namespace GalreTo.Modeler.Package.Utilities
{
    using System;
    using Microsoft.VisualStudio.Shell.Interop;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// CA1001 is the analysis rule about types that own disposable fields; this attribute turns it
    /// off for this class only.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Special treatment")]
    internal class SolutionEvents : IVsSolutionEvents4, IVsSolutionEvents3, IVsSolutionEvents2, IVsSolutionEvents, IDisposable
    {
        /// <summary>
        /// Identifies this object's registration with the solution service and is filled by the out
        /// argument in the constructor; Dispose treats 0 as meaning there is no registration to
        /// remove.
        /// </summary>
        private readonly uint _cookie;
        /// <summary>
        /// Kept so that Dispose can unregister from the same service object that the constructor
        /// registered with.
        /// </summary>
        private readonly IVsSolution _solution;
        private IServiceProvider _site;

        /// <summary>
        /// The site must not be null, because GetService is called on it directly. Registration
        /// happens before the constructor returns, so the solution can call into this object from
        /// that point on.
        /// </summary>
        public SolutionEvents(IServiceProvider site)
        {
            _site = site;
            // GetService returns object; the cast throws InvalidCastException if the service
            // returned is not an IVsSolution.
            _solution = (IVsSolution)site.GetService(typeof(SVsSolution));
            // A readonly field may be passed as an out argument only inside a constructor, which
            // is why the cookie is stored here and never changed afterwards.
            _solution.AdviseSolutionEvents(this, out _cookie);
        }

        /// <summary>
        /// Undoes the constructor's registration so the solution service stops calling into this
        /// object.
        /// </summary>
        public void Dispose()
        {
            // Both checks must pass: a zero cookie or a missing service means there is nothing to
            // unregister.
            if ((_cookie != 0) && (_solution != null))
            {
                _solution.UnadviseSolutionEvents(_cookie);
            }
        }

        /// <summary>
        /// Each member is implemented explicitly for its interface. A call made through
        /// IVsSolutionEvents4 reaches only these methods, never the same-named members of the other
        /// interfaces.
        /// </summary>
        int IVsSolutionEvents4.OnAfterAsynchOpenProject(IVsHierarchy pHierarchy, int fAdded)
        {
            // String concatenation turns a null hierarchy into an empty string and any other
            // object into its ToString result, so the message can be built even when the arguments
            // are null.
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pHierarchy=" + pHierarchy + " fAdded=" + fAdded);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents4.OnAfterChangeProjectParent(IVsHierarchy pHierarchy)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pHierarchy=" + pHierarchy);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents4.OnAfterRenameProject(IVsHierarchy pHierarchy)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pHierarchy=" + pHierarchy);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents4.OnQueryChangeProjectParent(IVsHierarchy pHierarchy, IVsHierarchy pNewParentHier, ref int pfCancel)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pHierarchy=" + pHierarchy + " pNewParentHier=" + pNewParentHier);
            throw new NotImplementedException();
        }

        /// <summary>
        /// IVsSolutionEvents3 declares its own copy of the open, close, load and unload events and
        /// also adds the four events about opening and closing child hierarchies, so each member
        /// needs a separate implementation here.
        /// </summary>
        int IVsSolutionEvents3.OnAfterCloseSolution(object pUnkReserved)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pUnkReserved=" + pUnkReserved);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents3.OnAfterClosingChildren(IVsHierarchy pHierarchy)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pHierarchy=" + pHierarchy);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents3.OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pStubHierarchy=" + pStubHierarchy + " pRealHierarchy=" + pRealHierarchy);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents3.OnAfterMergeSolution(object pUnkReserved)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pUnkReserved=" + pUnkReserved);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents3.OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pHierarchy=" + pHierarchy + " fAdded=" + fAdded);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents3.OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pUnkReserved=" + pUnkReserved + " fNewSolution=" + fNewSolution);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents3.OnAfterOpeningChildren(IVsHierarchy pHierarchy)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pHierarchy=" + pHierarchy);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents3.OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pHierarchy=" + pHierarchy + " fRemoved=" + fRemoved);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents3.OnBeforeCloseSolution(object pUnkReserved)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pUnkReserved=" + pUnkReserved);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents3.OnBeforeClosingChildren(IVsHierarchy pHierarchy)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pHierarchy=" + pHierarchy);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents3.OnBeforeOpeningChildren(IVsHierarchy pHierarchy)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pHierarchy=" + pHierarchy);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents3.OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy)
        {
            throw new NotImplementedException();
        }

        int IVsSolutionEvents3.OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pHierarchy=" + pHierarchy + " fRemoving=" + fRemoving);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents3.OnQueryCloseSolution(object pUnkReserved, ref int pfCancel)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pUnkReserved=" + pUnkReserved);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents3.OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pHierarchy=" + pRealHierarchy);
            throw new NotImplementedException();
        }

        /// <summary>
        /// Same-named members from IVsSolutionEvents2 are separate interface slots, so they are
        /// implemented separately from the IVsSolutionEvents3 versions above.
        /// </summary>
        int IVsSolutionEvents2.OnAfterCloseSolution(object pUnkReserved)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pUnkReserved=" + pUnkReserved);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents2.OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pHierarchy=" + pStubHierarchy + " pRealHierarchy=" + pRealHierarchy);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents2.OnAfterMergeSolution(object pUnkReserved)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pUnkReserved=" + pUnkReserved);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents2.OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pHierarchy=" + pHierarchy + " fAdded=" + fAdded);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents2.OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pUnkReserved=" + pUnkReserved + " fNewSolution=" + fNewSolution);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents2.OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pHierarchy=" + pHierarchy + " fRemoved=" + fRemoved);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents2.OnBeforeCloseSolution(object pUnkReserved)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pUnkReserved=" + pUnkReserved);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents2.OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pRealHierarchy=" + pRealHierarchy + " pStubHierarchy=" + pStubHierarchy);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents2.OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pHierarchy=" + pHierarchy + " fRemoving=" + fRemoving);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents2.OnQueryCloseSolution(object pUnkReserved, ref int pfCancel)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pUnkReserved=" + pUnkReserved);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents2.OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pRealHierarchy=" + pRealHierarchy);
            throw new NotImplementedException();
        }

        /// <summary>
        /// Members of the base IVsSolutionEvents interface. The solution service chooses which
        /// interface to call through, so each one needs its own implementation.
        /// </summary>
        int IVsSolutionEvents.OnAfterCloseSolution(object pUnkReserved)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pUnkReserved=" + pUnkReserved);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents.OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pStubHierarchy=" + pStubHierarchy + " pRealHierarchy=" + pRealHierarchy);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents.OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pHierarchy=" + pHierarchy + " fAdded=" + fAdded);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents.OnAfterOpenSolution(object pUnkReserved, int fNewSolution)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pUnkReserved=" + pUnkReserved + " fNewSolution=" + fNewSolution);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents.OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pHierarchy=" + pHierarchy + " fRemoved=" + fRemoved);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents.OnBeforeCloseSolution(object pUnkReserved)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pUnkReserved=" + pUnkReserved);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents.OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pRealHierarchy=" + pRealHierarchy + " pStubHierarchy=" + pStubHierarchy);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents.OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pHierarchy=" + pHierarchy + " fRemoving=" + fRemoving);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents.OnQueryCloseSolution(object pUnkReserved, ref int pfCancel)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pUnkReserved=" + pUnkReserved);
            throw new NotImplementedException();
        }

        int IVsSolutionEvents.OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel)
        {
            Diagnostics.Tracer.TraceRanges.Trace(Diagnostics.TraceLevel.E_NOTIMPL, "E_NOTIMPL pRealHierarchy=" + pRealHierarchy);
            throw new NotImplementedException();
        }
    }
}
