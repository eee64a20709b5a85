/*
 * Defines the WCF contract for querying the host and its services. Also defines a data contract
 * wrapping a configured service element, whose name and status are read from the live element at
 * serialization time. Setters accept and discard values.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;
using System.ServiceProcess;

namespace GalreTo.Runtime.ServiceHost {
    [ServiceContract(Name = "IHostInfo", Namespace = "CodeFluent.Runtime.ServiceHost")]
    public interface IHostInfo {
        [OperationContract]
        HostInfo GetHostInfo();
        [OperationContract]
        string[] GetServiceNames();
        [OperationContract]
        ServiceInfo GetServiceInfo(string name);
        [OperationContract]
        ServiceInfo[] GetServicesInfo();
    }

    [DataContract(Name = "ServiceInfo", Namespace = "CodeFluent.Runtime.ServiceHost")]
    public class ServiceInfo {
        /// <summary>
        /// Stays null when an instance is not made through Get; then Name reads null and Status
        /// reads Stopped.
        /// </summary>
        GalreTo.Runtime.ServiceHost.Configuration.ServiceElement _service;

        [DataMember]
        public string Name {
            get {
                if (_service == null) return null;
                return _service.Name;
            }
            set {
            }
        }

        /// <summary>
        /// Private, yet still serialized because it carries DataMember; each read asks the service
        /// instance for its current status.
        /// </summary>
        [DataMember]
        private ServiceControllerStatus Status {
            get {
                if (_service == null) return ServiceControllerStatus.Stopped;
                return _service.Instance.Status;
            }
            set {
            }
        }

        public static ServiceInfo Get(GalreTo.Runtime.ServiceHost.Configuration.ServiceElement service) {
            if (service == null) throw new ArgumentNullException("service");
            ServiceInfo info = new ServiceInfo();
            info._service = service;
            return info;
        }
    }
}
