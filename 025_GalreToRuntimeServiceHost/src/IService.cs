using System;
using System.ServiceProcess;

namespace GalreTo.Runtime.ServiceHost
{
    /// <summary>
    /// Defines a service hosted by <see cref="MultiInstanceServiceHost"/>.
    /// </summary>
    public interface IService
    {
        /// <summary>
        /// Starts the service.
        /// </summary>
        void Start();

        /// <summary>
        /// Stops the service.
        /// </summary>
        void Stop();

        /// <summary>
        /// Pauses the service.
        /// </summary>
        void Pause();

        /// <summary>
        /// Continues the service.
        /// </summary>
        void Continue();

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>The status.</value>
        ServiceControllerStatus Status { get; }

        /// <summary>
        /// Gets or sets the host.
        /// </summary>
        /// <value>The host.</value>
        IServiceHost Host { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; set; }
    }
}
