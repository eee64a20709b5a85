/*
 * Strongly typed access to the assembly's resources: a ResourceManager created on first use, an
 * optional culture setting, and one named string.
 */
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;
using SytaRa.License;
namespace GalreTo.Model.Resources
{
    [DebuggerNonUserCode, GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    internal class CodeResources
    {
        private static ResourceManager _resourceManager;
        private static CultureInfo _culture;

        internal CodeResources()
        {
        }

        /// <summary>
        /// The manager is built on first access from a base name fetched through Handler and this
        /// class's assembly, then reused. The null check takes no lock, so concurrent first calls
        /// may each build a manager, and the last assignment is kept.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(_resourceManager, null))
                {
                    ResourceManager manager = new ResourceManager(
                        Handler.GetValue<string>(1975, Assembly.GetExecutingAssembly()),
                        typeof(CodeResources).Assembly);
                    _resourceManager = manager;
                }
                return _resourceManager;
            }
        }

        /// <summary>
        /// Gets the default name of a new command (text in the assembly's Strings resources).
        /// </summary>
        internal static string New
        {
            get { return GalreTo.Model.Strings.GetString("NewCommandName"); }
        }

        /// <summary>
        /// Null by default. It is stored as set, and none of this class's members read it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get
            {
                return _culture;
            }
            set
            {
                _culture = value;
            }
        }
    }
}
