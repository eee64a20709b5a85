/*
 * Passes every service request through to the wrapped provider and returns its result unchanged,
 * null included. It traces the requested type and the returned object's type name at TraceRanges3
 * level.
 */
using System;
using GalreTo.Modeler.Diagnostics;

namespace GalreTo.Modeler.Package.Utilities
{
    internal class ServiceProviderWrapper : IServiceProvider
    {
        private readonly IServiceProvider _provider;

        public ServiceProviderWrapper(IServiceProvider provider)
        {
            _provider = provider;
        }

        public object GetService(Type serviceType)
        {
            Tracer.TraceRanges.Trace(TraceLevel.TraceRanges3, "Type=" + serviceType);

            var r = _provider.GetService(serviceType);

            Tracer.TraceRanges.Trace(TraceLevel.TraceRanges3, "Type=" + serviceType + " -> " + Tracer.GetComObjectTypeName(r));

            return r;
        }
    }
}
