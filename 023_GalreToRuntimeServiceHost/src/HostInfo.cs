#region

using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using GalreTo.Runtime.ServiceHost.Configuration;

#endregion

namespace GalreTo.Runtime.ServiceHost
{
	/// <summary>
	/// Represents the WCF service of the service host.
	/// </summary>
	[DataContract(Name = "HostInfo", Namespace = "GalreTo.Runtime.ServiceHost")]
	public class HostInfo : IHostInfo
	{
		/// <summary>
		/// Reserved name that selects the host's own info element instead of a configured service;
		/// a null or empty name is mapped to it below.
		/// </summary>
		internal const string ServiceElementName = "$sys$info";
		/// <summary>
		/// Serialized through the private Infos property, which is marked as a data member even
		/// though it isn't public.
		/// </summary>
		private Dictionary<string, object> _infos;

		/// <summary>
		/// Initializes a new instance of the <see cref="HostInfo"/> class.
		/// </summary>
		public HostInfo()
		{
			_infos = new Dictionary<string, object>();
		}

		/// <summary>
		/// Gets the info list.
		/// </summary>
		/// <value>The info list.</value>
		[DataMember]
		private Dictionary<string, object> Infos
		{
			get => _infos;
			set => _infos = value;
		}

		#region IHostInfo Members

		/// <summary>
		/// Gets the host info.
		/// </summary>
		/// <returns></returns>
		public HostInfo GetHostInfo()
		{
			// Returns a new instance with an empty Infos dictionary, not this one.
			return new HostInfo();
		}

		/// <summary>
		/// Gets the name of the services.
		/// </summary>
		/// <returns></returns>
		public string[] GetServiceNames()
		{
			List<string> list = new List<string>();
			foreach (ServiceElement service in MultiInstanceServiceHost.Configuration.AllServices)
			{
				list.Add(service.Name);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Gets the service info.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns></returns>
		public ServiceInfo GetServiceInfo(string name)
		{
			// Null or empty falls back to the host's own entry rather than failing the lookup.
			if (string.IsNullOrEmpty(name))
			{
				name = ServiceElementName;
			}

			if (name == ServiceElementName)
			{
				return ServiceInfo.Get(MultiInstanceServiceHost.Configuration.HostInfoElement);
			}

			return ServiceInfo.Get(MultiInstanceServiceHost.Configuration.Services[name]);
		}

		/// <summary>
		/// Gets the services info.
		/// </summary>
		/// <returns></returns>
		public ServiceInfo[] GetServicesInfo()
		{
			List<ServiceInfo> list = new List<ServiceInfo>();
			foreach (ServiceElement service in MultiInstanceServiceHost.Configuration.AllServices)
			{
				list.Add(ServiceInfo.Get(service));
			}
			return list.ToArray();
		}

		#endregion
	}
}
