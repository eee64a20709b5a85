/*
 * Exported through MEF as an INavigateToItemProviderFactory so the host can obtain navigate-to
 * items; every call traces the service provider, creates a fresh NavigateToItemProvider over it
 * and reports success.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Language.NavigateTo.Interfaces;
using GalreTo.Modeler.Diagnostics;

namespace GalreTo.Modeler.Package.Utilities
{
    // This class inserts our navigate items in the VS navigate to tool window
    [Export(typeof(INavigateToItemProviderFactory))]
    public class NavigateToItemProviderFactory : INavigateToItemProviderFactory
    {
        public bool TryCreateNavigateToItemProvider(IServiceProvider serviceProvider, out INavigateToItemProvider provider)
        {
            Tracer.TraceRanges.Trace(TraceLevel.General, "INavigateToItemProviderFactory sp:" + serviceProvider);

            provider = new NavigateToItemProvider(serviceProvider);

            return true;
        }
    }
}
