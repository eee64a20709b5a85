using System;
using System.Runtime.Serialization;
using System.Security.Authentication;
using System.ServiceModel;
using System.Collections.Generic;
using GalreTo.Runtime.ServiceHost.Configuration;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.ServiceHost
{ 
	/// <summary>
	/// Defines the host information.
	/// </summary>
	[DataContract(Name = "HostInfo", Namespace = "CodeFluent.Runtime.ServiceHost")]
    public class HostInfo : IHostInfo
    {
        /// <summary>
        /// Name of the built-in element. GetServiceInfo maps a null or empty name to it.
        /// </summary>
        internal const string ServiceElementName = "$sys$info";
        private Dictionary<string, object> _infos;

        /// <summary>
        /// Initializes a new instance of the <see cref="HostInfo"/> class.
        /// </summary>
        public HostInfo()
        {
            _infos = new Dictionary<string, object>();
        }

        /// <summary>
        /// A private data member, so the dictionary is serialized without being public.
        /// </summary>
        [DataMember]
        private Dictionary<string, object> Infos
        {
            get
            {
                return _infos;
            }
            set
            {
                _infos = value;
            }
        }

        #region IHostInfo Members

        /// <summary>
        /// Gets the host info.
        /// </summary>
        /// <returns>A host info.</returns>
        public HostInfo GetHostInfo()
        {
            // Returns a new instance whose Infos dictionary is empty.
            HostInfo hi = new HostInfo();
            return hi;
        }

        /// <summary>
        /// Gets the service names.
        /// </summary>
        /// <returns>A string array.</returns>
        public string[] GetServiceNames()
        {
            List<string> l = new List<string>();
            // Uses AllServices, so the built-in service is listed first when enabled.
            foreach (ServiceElement element in MultiInstanceServiceHost.Configuration.AllServices)
            {
                l.Add(element.Name);
            }

            return l.ToArray();
        }

        /// <summary>
        /// Gets the service info.
        /// </summary>
        /// <param name="name">A name.</param>
        /// <returns>A service info.</returns>
        public ServiceInfo GetServiceInfo(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                name = ServiceElementName;
            }

            // Handled apart because the built-in element is created in code and is not in the
            // Services collection.
            if (name == ServiceElementName)
            {
                return ServiceInfo.Get(MultiInstanceServiceHost.Configuration.HostInfoElement);
            }
            
            // For a name that is not configured, the indexer yields null, and that null is what
            // ServiceInfo.Get receives.
            return ServiceInfo.Get(MultiInstanceServiceHost.Configuration.Services[name]);
        }

        /// <summary>
        /// Gets the services info.
        /// </summary>
        /// <returns>An array of services infos.</returns>
        public ServiceInfo[] GetServicesInfo()
        {
            List<ServiceInfo> l = new List<ServiceInfo>();
            foreach (ServiceElement element in MultiInstanceServiceHost.Configuration.AllServices)
            {
                l.Add(ServiceInfo.Get(element));
            }

            return l.ToArray();
        }

        #endregion
    }
}
