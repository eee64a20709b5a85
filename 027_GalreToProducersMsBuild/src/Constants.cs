using System.CodeDom.Compiler;
using GalreTo.Model;
using GalreTo.Model.Common;
using GalreTo.Model.Common.Design;
using GalreTo.Model.Common.Templating;
using GalreTo.Model.Design;
using GalreTo.Runtime;
using GalreTo.Runtime.Utilities;
using GalreTo.Producers.CodeDom;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom;
using GalreTo.Producers.MsBuild.Resources;
using Microsoft.Build.BuildEngine;
using MsProject = Microsoft.Build.BuildEngine.Project;
using Microsoft.Build.Framework;
using System.Drawing.Design;

namespace GalreTo.Producers.MsBuild
{
/// <summary>
/// Defines constants for the MsBuild and Silverlight producers.
/// </summary>
	public sealed class Constants
	{
        /// <summary>
        /// MsBuild producer namespace URI.
        /// </summary>
        public const string MsBuildProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.msbuild/2009/1";

        /// <summary>
        /// MsBuild producer namespace normalized prefix.
        /// </summary>
        public const string MsBuildProducerNamespacePrefix = "cfmb";

        /// <summary>
        /// Silverlight producer namespace URI.
        /// </summary>
        public const string SilverlightProducerNamespaceUri = "http://www.sytara.com/codefluent/producers.silverlight/2009/1";

        /// <summary>
        /// Silverlight producer namespace normalized prefix.
        /// </summary>
        public const string SilverlightProducerNamespacePrefix = "cfsl";

		/// <summary>
		/// The private constructor keeps this class from being instantiated; it only groups
		/// constants. The URIs and prefixes feed the Producer attributes, so changing one changes
		/// the XML namespace under which each producer's settings are read from the model.
		/// </summary>
		private Constants()
        {
		}
	}
}
