/*
 * Hosts one configured WCF service type and drives it through the Start, Stop, Pause and Continue
 * status protocol. Start moves the status from Stopped through StartPending to Running while
 * EnsureOpenedHost reuses or rebuilds the host through CreateHost, opens it with the element's
 * OpenTimeout and may start a BITS server. Stop moves Running or Paused through StopPending to
 * Stopped while EnsureClosedHost closes or aborts the host and stops that BITS server. Host events
 * and endpoint details go to the IServiceHost log, so Host must be set before anything logs.
 */
using System;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Xml;
using GalreTo.Runtime.BinaryServices;
using GalreTo.Runtime.ServiceHost.Configuration;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.ServiceHost
{
    /// <summary>
    /// Defines a WCF service.
    /// </summary>
    public class CommunicationService : IService, IConfigurable, IDisposable
    {
		/// <summary>
		/// Supplies the type name, addresses, open timeout and BITS flag; the constructor keeps it
		/// from ever being null.
		/// </summary>
		private ServiceElement _serviceElement;
        private XmlElement _element;
        private IServiceHost _host;
        private string _name;
        /// <summary>
        /// Null before the first Start and again after EnsureClosedHost, which is what lets the
        /// next start build a fresh host.
        /// </summary>
        private System.ServiceModel.ServiceHost _communicationServiceHost;
        /// <summary>
        /// Starts at Stopped, so Start is the only status method that a new instance accepts.
        /// </summary>
        private ServiceControllerStatus _status = ServiceControllerStatus.Stopped;

        /// <summary>
        /// Initializes a new instance of the <see cref="CommunicationService"/> class.
        /// </summary>
        /// <param name="serviceElement">A <see cref="ServiceElement"/>.</param>
        public CommunicationService(ServiceElement serviceElement)
        {
            if (serviceElement == null)
            {
                throw new ArgumentNullException("serviceElement");
            }
            _serviceElement = serviceElement;
        }

        #region Diagnostic

        /// <summary>
        /// Each handler in this region forwards one host lifecycle event to Log as a fixed word;
        /// CreateHost attaches them.
        /// </summary>
        private void OnCommunicationServiceHostUnknownMessageReceived(object sender, UnknownMessageReceivedEventArgs e)
        {
            Log("UnknownMessageReceived");
        }

        private void OnCommunicationServiceHostOpening(object sender, EventArgs e)
        {
            Log("Opening");
        }

        private void OnCommunicationServiceHostOpened(object sender, EventArgs e)
        {
            Log("Opened");
        }

        private void OnCommunicationServiceHostFaulted(object sender, EventArgs e)
        {
            Log("Faulted");
        }

        private void OnCommunicationServiceHostClosing(object sender, EventArgs e)
        {
            Log("Closing");
        }

        private void OnCommunicationServiceHostClosed(object sender, EventArgs e)
        {
            Log("Closed");
        }

        /// <summary>
        /// Prefixes the service name, so a service named Orders logging "Opened" writes
        /// "CommunicationService/Orders: Opened"; a null Host makes this throw
        /// NullReferenceException.
        /// </summary>
        private void Log(object value)
        {
            _host.Log("CommunicationService/" + this.Name + ": " + value);
        }

        private void ChangeStatus(ServiceControllerStatus status)
        {
            _status = status;
        }
        #endregion

        /// <summary>
        /// Ensures this instance closed host.
        /// </summary>
        protected virtual void EnsureClosedHost()
        {
            // Returning here also skips the BITS stop, so that stop only runs when a host existed.
            if (_communicationServiceHost == null)
            {
                return;
            }

            // Each handled state ends with a closed or discarded host: Closing is waited out,
            // Faulted is aborted because Close on a faulted WCF object throws, Opened is closed,
            // and Opening is waited out and then closed.
            switch (_communicationServiceHost.State)
            {
                case CommunicationState.Closed: // do nothings
                    break;    
                case CommunicationState.Closing:
                    // Polls every 10 ms and logs "wait" on each pass, with no limit on how long it
                    // waits.
                    while (_communicationServiceHost.State == CommunicationState.Closing)
                    {
                        Log("wait");
                        Thread.Sleep(10);
                    }
                    break;
                case CommunicationState.Faulted:
                    _communicationServiceHost.Abort();
                    break;
                case CommunicationState.Opened:
                    _communicationServiceHost.Close();
                    break;
                case CommunicationState.Opening:
                    while (_communicationServiceHost.State == CommunicationState.Opening)
                    {
                        Log("wait");
                        Thread.Sleep(10);
                    }
                    _communicationServiceHost.Close();
                    break;
            }

            // Cleared in every case so EnsureOpenedHost creates a new host next time instead of
            // reusing this one.
            _communicationServiceHost = null;

            if (_serviceElement.StartBitsServer)
            {
                // Type.GetType with throwOnError true throws if the configured type name cannot be
                // resolved.
                BitsServerAttribute.StopServer(Type.GetType(_serviceElement.TypeName, true));
            }
        }

        /// <summary>
        /// Ensures this instance opened host.
        /// </summary>
        protected virtual void EnsureOpenedHost()
        {
            // Only a Created host is opened in place and only an Opened one is kept; every other
            // state falls through to CreateHost, which replaces the reference while the old host
            // keeps its event handlers.
            if (_communicationServiceHost != null)
            {
                switch (_communicationServiceHost.State)
                {
                    case CommunicationState.Created:
                        _communicationServiceHost.Open(_serviceElement.OpenTimeout);
                        return;
                    case CommunicationState.Opened: // do nothings
                        return;
                    case CommunicationState.Closing: // wait & create
                        while (_communicationServiceHost.State == CommunicationState.Closing)
                        {
                            Log("wait");
                            Thread.Sleep(10);
                        }
                        break;
                    case CommunicationState.Opening: // wait & create
                        while (_communicationServiceHost.State == CommunicationState.Opening)
                        {
                            Log("wait");
                            Thread.Sleep(10);
                        }
                        break;
                    // A faulted host cannot be reopened, so it is aborted and a new one built
                    // below.
                    case CommunicationState.Faulted: // abort & create
                        _communicationServiceHost.Abort();
                        break;
                }
            }

            // Reached with no host or with one that was Closing, Opening, Faulted or Closed.
            CreateHost();

            // OpenTimeout comes from StartWaitTime: the default -1 gives TimeSpan.MaxValue, and
            // 5000 gives five seconds.
            _communicationServiceHost.Open(_serviceElement.OpenTimeout);

            if (_serviceElement.StartBitsServer)
            {
                // The BITS server starts only when the attribute yields a non-null server type for
                // the service type.
                Type serverType = BitsServerAttribute.GetServerType(Type.GetType(_serviceElement.TypeName, true));

                if ((object)serverType != null)
                {
                    Log("Starting BITS server for type '" + _serviceElement.TypeName + "': " + serverType.FullName);

                    BitsServerAttribute.StartServer(Type.GetType(_serviceElement.TypeName, true));
                }
            }
        }

        /// <summary>
        /// Creates the host.
        /// </summary>
        protected virtual void CreateHost()
        {
            // BaseAddress turns a relative setting into an absolute one using the section's base
            // address, or falls back to the service name, so a section base B and a service named
            // Orders give "B/Orders"; it is null when neither is available, which selects the
            // branch without a base address.
            if (!String.IsNullOrEmpty(_serviceElement.BaseAddress))
            {
                Log("Creating ServiceHost with base address '" + _serviceElement.BaseAddressUri + "'");
                _communicationServiceHost = new System.ServiceModel.ServiceHost(Type.GetType(_serviceElement.TypeName, true), _serviceElement.BaseAddressUri);
            }
            else
            {
                Log("Creating ServiceHost without base address");
                _communicationServiceHost = new System.ServiceModel.ServiceHost(Type.GetType(_serviceElement.TypeName, true));
            }

            // Handlers are attached before Open so the Opening and Opened events reach the log.
            _communicationServiceHost.Closed += OnCommunicationServiceHostClosed;
            _communicationServiceHost.Closing += OnCommunicationServiceHostClosing;
            _communicationServiceHost.Faulted += OnCommunicationServiceHostFaulted;
            _communicationServiceHost.Opened += OnCommunicationServiceHostOpened;
            _communicationServiceHost.Opening += OnCommunicationServiceHostOpening;
            _communicationServiceHost.UnknownMessageReceived += OnCommunicationServiceHostUnknownMessageReceived;

            // Records whether this method configured metadata, so the later check only logs a
            // behavior that was already present.
            bool metadataExists = false;

            // configure or add behavior
            if (_serviceElement.AddMetadataBehavior && !String.IsNullOrEmpty(_serviceElement.MetadataAddress))
            {
                // Find returns a behavior already on the description, for example one declared in
                // configuration, which is then switched to HTTP GET at the element's metadata
                // address; with the default "mex" that address is a relative Uri.
                ServiceMetadataBehavior serviceMetadataBehavior = _communicationServiceHost.Description.Behaviors.Find<ServiceMetadataBehavior>();

                if (serviceMetadataBehavior != null)
                {               
                    Log("Configuring metadata behavior to ServiceHost on address '" + _serviceElement.MetadataAddressUri + "'");

                    serviceMetadataBehavior.HttpGetEnabled = true;
                    serviceMetadataBehavior.HttpGetUrl = _serviceElement.MetadataAddressUri;

					metadataExists = true;
                }
                else
                {
                    Log("Adding metadata behavior to ServiceHost on address '" + _serviceElement.MetadataAddressUri + "'");
                                       
                    // The new behavior is added to the description before Open, when WCF applies
                    // behaviors.
                    serviceMetadataBehavior = new ServiceMetadataBehavior();
                    serviceMetadataBehavior.HttpGetEnabled = true;
                    serviceMetadataBehavior.HttpGetUrl = _serviceElement.MetadataAddressUri;
                    _communicationServiceHost.Description.Behaviors.Add(serviceMetadataBehavior);

					metadataExists = true;
                }
            }

            // check if there is a service metadata behavior
            if (!metadataExists)
            {
                // Only logs; a behavior found here is left as it is.
                ServiceMetadataBehavior serviceMetadataBehavior = _communicationServiceHost.Description.Behaviors.Find<ServiceMetadataBehavior>();
                if (serviceMetadataBehavior != null)
                {
                    Log("Found metadata behavior on ServiceHost");
                }
            }
            
            // Lists the endpoints the description holds at this point, before the host is opened.
            foreach (ServiceEndpoint ep in _communicationServiceHost.Description.Endpoints)
            {
                Log(Trace(ep));
            }
        }
        
        /// <summary>
        /// Traces the specific service endpoint.
        /// </summary>
        /// <param name="ep">A <see cref="ServiceEndpoint"/>.</param>
        /// <returns>A message.</returns>
        protected virtual string Trace(ServiceEndpoint ep)
        {
            // Produces text such as "Endpoint name:'N' address:'A' contract:'T' binding:'B'",
            // reading Contract and Binding without null checks.
            StringBuilder sb = new StringBuilder();
            sb.Append("Endpoint name:'");
            sb.Append(ep.Name);
            sb.Append("' address:'");
            sb.Append(ep.Address);
            sb.Append("' contract:'");
            sb.Append(ep.Contract.ContractType);
            sb.Append("' binding:'");
            sb.Append(ep.Binding.Name);
            sb.Append("'");
            return sb.ToString();
        }

        #region IService Members

        /// <summary>
        /// Starts the service.
        /// </summary>
        public virtual void Start()
        {
            // A second Start while Running, StartPending or StopPending throws
            // InvalidOperationException.
            if (_status != ServiceControllerStatus.Stopped)
            {
                throw new InvalidOperationException();
            }
            
            // An exception from EnsureOpenedHost propagates after the status returns to Stopped,
            // so a later Start can try again.
            _status = ServiceControllerStatus.StartPending;

            try
            {
                EnsureOpenedHost();
            }
            catch
            {
                _status = ServiceControllerStatus.Stopped;
                throw;
            }

            _status = ServiceControllerStatus.Running;
        }

        /// <summary>
        /// Stops the service.
        /// </summary>
        public virtual void Stop()
        {
            // Unlike Start there is no catch, so an exception from EnsureClosedHost leaves the
            // status at StopPending, where neither Start nor Stop is accepted.
            if ((_status != ServiceControllerStatus.Running) && (_status != ServiceControllerStatus.Paused))
            {
                throw new InvalidOperationException();
            }
            
            _status = ServiceControllerStatus.StopPending;
            
            EnsureClosedHost();
            
            _status = ServiceControllerStatus.Stopped;
        }

        /// <summary>
        /// Pauses the service.
        /// </summary>
        public virtual void Pause()
        {
            // Checks for Running and returns without changing the status or the host.
            if (_status != ServiceControllerStatus.Running)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Continues the service.
        /// </summary>
        public virtual void Continue()
        {
            // Accepts only Paused, a status that nothing in this class sets.
            if (_status != ServiceControllerStatus.Paused)
            {
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Gets the status.
        /// </summary>
        /// <value>The status.</value>
        public virtual ServiceControllerStatus Status
        {
            get
            {
                return _status;
            }
        }

        #endregion

        #region IConfigurable Members

        /// <summary>
        /// Gets or sets the Xml element.
        /// </summary>
        /// <value>The Xml element.</value>
        public virtual XmlElement Element
        {
            get
            {
                return _element;
            }
            // Logs the XML as soon as it is set, so Host must already be assigned;
            // ServiceElement.Instance sets Host before Element for this reason.
            set
            {
                _element = value;

                if (_element != null)
                {
                    Log(_element.OuterXml);
                }
            }
        }

        #endregion

        #region IService Members

        /// <summary>
        /// Gets or sets the host.
        /// </summary>
        /// <value>The host.</value>
        public virtual IServiceHost Host
        {
            get
            {
                return _host;
            }
            set
            {
                _host = value;
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public virtual string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        #endregion

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public virtual void Dispose()
        {
            // Disposes the current host without changing the status; after a completed Stop the
            // field is null and nothing is disposed.
            if (_communicationServiceHost != null)
            {
                ((IDisposable)_communicationServiceHost).Dispose();
            }
        }
    }
}
