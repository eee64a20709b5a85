using System.ServiceModel;
using System.ServiceModel.Channels;

namespace GalreTo.Runtime.ServiceModel {
    /// <summary>
    /// This class helps to manage the <see cref="ClientBase{TChannel}"/> state.
    /// </summary>
    /// <typeparam name="TChannel"></typeparam>
    [System.Diagnostics.DebuggerStepThrough()]
    public abstract class GalreToClient<TChannel> : ClientBase<TChannel> where TChannel : class {
        /// <summary>Initializes a new instance of the GalreToClient class using the specified <paramref name="callbackInstance" /> object to receive duplex operation callbacks.</summary>
        /// <param name="callbackInstance">An <see cref="T:System.ServiceModel.InstanceContext" /> object used as the context for the callback object that receives messages sent from the service.</param>
        protected GalreToClient(InstanceContext callbackInstance)
            : base(callbackInstance) {
        }

        /// <summary>Initializes a new instance of the GalreToClient class using the specified callback object and endpoint configuration.</summary>
        /// <param name="callbackInstance">An <see cref="T:System.ServiceModel.InstanceContext" /> object used as the context for the callback object that receives messages sent from the service.</param>
        /// <param name="endpointConfigurationName">The name of the endpoint configuration in the application configuration file to use when initializing the channel.</param>
        protected GalreToClient(InstanceContext callbackInstance, string endpointConfigurationName)
            : base(callbackInstance, endpointConfigurationName) {
        }

        /// <summary>Initializes a new instance of the GalreToClient class using the specified callback object and binding name.</summary>
        /// <param name="callbackInstance">An <see cref="T:System.ServiceModel.InstanceContext" /> object used as the context for the callback object that receives messages sent from the service.</param>
        /// <param name="binding">The binding to use for the channel.</param>
        /// <param name="remoteAddress">The remote address of the endpoint.</param>
        protected GalreToClient(InstanceContext callbackInstance, Binding binding, EndpointAddress remoteAddress)
            : base(callbackInstance, binding, remoteAddress) {
        }

        /// <summary>Initializes a new instance of the GalreToClient class using the specified callback object, endpoint configuration and remote address.</summary>
        /// <param name="callbackInstance">An <see cref="T:System.ServiceModel.InstanceContext" /> object used as the context for the callback object that receives messages sent from the service.</param>
        /// <param name="endpointConfigurationName">The name of the endpoint configuration in the application configuration file to use when initializing the channel.</param>
        /// <param name="remoteAddress">The remote address of the endpoint.</param>
        protected GalreToClient(InstanceContext callbackInstance, string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }

        /// <summary>Initializes a new instance of the GalreToClient class using the specified callback object, endpoint configuration and remote address.</summary>
        /// <param name="callbackInstance">An <see cref="T:System.ServiceModel.InstanceContext" /> object used as the context for the callback object that receives messages sent from the service.</param>
        /// <param name="endpointConfigurationName">The name of the endpoint configuration in the application configuration file to use when initializing the channel.</param>
        /// <param name="remoteAddress">The remote address of the endpoint.</param>
        protected GalreToClient(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress)
            : base(callbackInstance, endpointConfigurationName, remoteAddress) {
        }

        /// <summary>Initializes a new instance of the <see cref="T:System.ServiceModel.ClientBase`1"></see> class.</summary>
        protected GalreToClient() {
        }

        /// <summary>Initializes a new instance of the <see cref="T:System.ServiceModel.ClientBase`1"></see> class using the specified endpoint configuration.</summary>
        /// <param name="endpointConfigurationName">The name of the endpoint configuration in the application configuration file to use when initializing the channel.</param>
        protected GalreToClient(string endpointConfigurationName)
            : base(endpointConfigurationName) {
        }

        /// <summary>Initializes a new instance of the <see cref="T:System.ServiceModel.ClientBase`1"></see> class using the specified binding name and remote address.</summary>
        /// <param name="binding">The binding to use for the channel.</param>
        /// <param name="remoteAddress">The remote address of the endpoint.</param>
        protected GalreToClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress) {
        }

        /// <summary>Initializes a new instance of the <see cref="T:System.ServiceModel.ClientBase`1"></see> class using the specified endpoint configuration name and remote address.</summary>
        /// <param name="endpointConfigurationName">The name of the endpoint configuration in the application configuration file to use when initializing the channel.</param>
        /// <param name="remoteAddress">The remote address of the endpoint.</param>
        protected GalreToClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress) {
        }

        /// <summary>Initializes a new instance of the <see cref="T:System.ServiceModel.ClientBase`1"></see> class using the specified endpoint configuration name and remote address.</summary>
        /// <param name="endpointConfigurationName">The name of the endpoint configuration in the application configuration file to use when initializing the channel.</param>
        /// <param name="remoteAddress">The remote address of the endpoint.</param>
        protected GalreToClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress) {
        }
    }
}
