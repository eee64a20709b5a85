using System;
using System.Reflection;

namespace GalreTo.Model.Common.Templating
{
    /// <summary>
    /// Provides data for the <see cref="Template.AssemblyLoad">AssemblyLoad</see> event.
    /// Occurs when an assembly is loaded.
    /// </summary>
    public class AssemblyLoadEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblyLoadEventArgs" /> class.
        /// </summary>
        /// <param name="outputPath">Assembly output path.</param>
        public AssemblyLoadEventArgs(string outputPath)
        {
            // OutputPath must be non-null; Assembly stays null until a handler sets it.
            if (outputPath == null)
                throw new ArgumentNullException("outputPath");

            OutputPath = outputPath;
        }

        /// <summary>
        /// Gets the assembly output path.
        /// </summary>
        /// <value>The assembly output path.</value>
        public string OutputPath
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the loaded assembly.
        /// </summary>
        /// <value>The loaded assembly.</value>
        public Assembly Assembly
        {
            get;
            set;
        }
    }
}
