/*
 * Gives access to the portable modeler's embedded resources through one shared resource manager,
 * with the window icon looked up in the culture set here.
 */
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace GalreTo.Modeler.Portable.Properties
{
    /// <summary>
    /// The portable modeler's embedded resources (the window icon).
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                // Created on first access and reused afterwards.
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager("GalreTo.Modeler.Portable.Properties.Resources", typeof(Resources).Assembly);
                }
                return _resourceManager;
            }
        }

        /// <summary>
        /// When null, ResourceManager uses the current UI culture for lookups.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        internal static Icon CodeFluent64
        {
            // The object stored under this name is cast to Icon.
            get { return (Icon)ResourceManager.GetObject("CodeFluent64", Culture); }
        }
    }
}
