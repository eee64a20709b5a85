using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.Hosting;

namespace GalreTo.Runtime.SharePoint
{
    /// <summary>
    /// Serves the project's virtual pages (<see cref="VirtualPagePath"/>) and form controls (<see cref="VirtualControlPath"/>);
    /// other paths go to the previous provider. The generated provider derives from it and names its project.
    /// </summary>
    public abstract class VirtualControlProvider : VirtualPathProvider
    {
        private static readonly object _syncObject = new object();
        private static Type _installedType;

        /// <summary>
        /// Gets the project whose pages and forms are served.
        /// </summary>
        public abstract GalreToProjectDescriptor Project { get; }

        /// <summary>
        /// Registers a provider of the given type with the hosting environment, once per application.
        /// </summary>
        public static void CheckInstalled(Type providerType)
        {
            if (providerType == null)
                throw new ArgumentNullException("providerType");

            lock (_syncObject)
            {
                if (_installedType == providerType)
                    return;

                HostingEnvironment.RegisterVirtualPathProvider((VirtualPathProvider)Activator.CreateInstance(providerType));
                _installedType = providerType;
            }
        }

        private bool IsHandled(string virtualPath)
        {
            return VirtualPagePath.IsVirtualPathHandled(Project, virtualPath) || VirtualControlPath.IsVirtualPathHandled(Project, virtualPath);
        }

        public override bool FileExists(string virtualPath)
        {
            if (IsHandled(virtualPath))
                return true;

            return Previous != null && Previous.FileExists(virtualPath);
        }

        public override VirtualFile GetFile(string virtualPath)
        {
            if (VirtualPagePath.IsVirtualPathHandled(Project, virtualPath))
                return new VirtualPageFile(Project, virtualPath);

            if (VirtualControlPath.IsVirtualPathHandled(Project, virtualPath))
                return new VirtualControlFile(Project, virtualPath);

            return Previous != null ? Previous.GetFile(virtualPath) : null;
        }

        public override CacheDependency GetCacheDependency(string virtualPath, IEnumerable virtualPathDependencies, DateTime utcStart)
        {
            if (IsHandled(virtualPath))
            {
                // Built controls stay cached until the project's cache manager invalidates their path.
                TimeoutCacheDependency dependency = new TimeoutCacheDependency(virtualPath, false);
                Project.TimeoutCacheManager.AddDependency(dependency);
                return dependency;
            }

            return Previous != null ? Previous.GetCacheDependency(virtualPath, virtualPathDependencies, utcStart) : null;
        }

        /// <summary>
        /// A form control: the text of the form named by the path, built for the path's renderer, language and options.
        /// </summary>
        private class VirtualControlFile : VirtualFile
        {
            private readonly string _text;

            public VirtualControlFile(GalreToProjectDescriptor project, string virtualPath) : base(virtualPath)
            {
                VirtualControlPath path = VirtualControlPath.ParseVirtualPath(virtualPath);
                GalreToFormDescriptor form = GalreToFormDescriptor.IsCustomForm(path.FormKey) ? GalreToFormDescriptor.GetCustomForm(path.FormKey) : project.GetForm(path.FormKey);
                if (form == null)
                    throw new HttpException(404, virtualPath);

                _text = form.BuildForm(path);
            }

            public override Stream Open()
            {
                return new MemoryStream(Encoding.UTF8.GetBytes(_text ?? string.Empty));
            }
        }
    }
}
