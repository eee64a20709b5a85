using System.ServiceModel;

namespace GalreTo.Runtime.ServiceHost
{
	/// <summary>
	/// Represents the host info.
	/// </summary>
	[ServiceContract(Name = "IHostInfo", Namespace = "GalreTo.Runtime.ServiceHost")]
	public interface IHostInfo
	{
		/// <summary>
		/// Gets the host info.
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		HostInfo GetHostInfo();

		/// <summary>
		/// Gets the name of the services.
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		string[] GetServiceNames();

		/// <summary>
		/// Gets the service info.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns></returns>
		[OperationContract]
		ServiceInfo GetServiceInfo(string name);

		/// <summary>
		/// Gets the services info.
		/// </summary>
		/// <returns></returns>
		[OperationContract]
		ServiceInfo[] GetServicesInfo();
	}
}
