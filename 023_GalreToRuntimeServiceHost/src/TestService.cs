using System;
using System.ServiceProcess;
using System.Threading;
using System.Xml;

namespace GalreTo.Runtime.ServiceHost
{
	/// <summary>
	/// Represents the testing service.
	/// </summary>
	public class TestService : IService, IConfigurable
	{
		private void Log(object value)
		{
			// Copied to a local so the null check and the call use the same reference; messages
			// are dropped while no host is set.
			IServiceHost host = _host;
			if (host != null)
			{
				host.Log("TestService/" + Name + ": " + value);
			}
		}

		/// <summary>
		/// A new instance starts Stopped, so Start is the only valid first call.
		/// </summary>
		private ServiceControllerStatus _status = ServiceControllerStatus.Stopped;

		private void ChangeStatus(ServiceControllerStatus status)
		{
			Log("Changing status to " + status);
			_status = status;
		}

		/// <summary>
		/// Starts the service.
		/// </summary>
		public void Start()
		{
			// Invalid transitions throw without changing the status.
			if (_status != ServiceControllerStatus.Stopped)
			{
				throw new InvalidOperationException();
			}

			// An instance named "test3" always fails to start; it stays Stopped because this check
			// runs before any status change.
			if (Name == "test3")
			{
				throw new Exception("z");
			}

			ChangeStatus(ServiceControllerStatus.StartPending);

			// The pending status is held for one second and blocks the calling thread.
			Thread.Sleep(1000);

			ChangeStatus(ServiceControllerStatus.Running);
		}

		/// <summary>
		/// Stops the service.
		/// </summary>
		public void Stop()
		{
			// Stop is accepted from both Running and Paused.
			if (_status != ServiceControllerStatus.Running && _status != ServiceControllerStatus.Paused)
			{
				throw new InvalidOperationException();
			}

			ChangeStatus(ServiceControllerStatus.StopPending);

			Thread.Sleep(1000);

			ChangeStatus(ServiceControllerStatus.Stopped);
		}

		/// <summary>
		/// Pauses the service.
		/// </summary>
		public void Pause()
		{
			if (_status != ServiceControllerStatus.Running)
			{
				throw new InvalidOperationException();
			}

			ChangeStatus(ServiceControllerStatus.PausePending);

			Thread.Sleep(1000);

			ChangeStatus(ServiceControllerStatus.Paused);
		}

		/// <summary>
		/// Continues the service.
		/// </summary>
		public void Continue()
		{
			if (_status != ServiceControllerStatus.Paused)
			{
				throw new InvalidOperationException();
			}

			ChangeStatus(ServiceControllerStatus.ContinuePending);

			Thread.Sleep(1000);

			ChangeStatus(ServiceControllerStatus.Running);
		}

		/// <summary>
		/// Gets the status.
		/// </summary>
		/// <value>The status.</value>
		public ServiceControllerStatus Status
		{
			get { return _status; }
		}

		private XmlElement _element;

		/// <summary>
		/// Gets or sets the element.
		/// </summary>
		/// <value>The element.</value>
		public XmlElement Element
		{
			get => _element;
			set
			{
				_element = value;

				// Nothing is logged if Element is set before Host.
				if (_element != null)
				{
					Log(_element.OuterXml);
				}
			}
		}

		private IServiceHost _host;

		/// <summary>
		/// Gets or sets the host.
		/// </summary>
		/// <value>The host.</value>
		public IServiceHost Host
		{
			get => _host;
			set => _host = value;
		}

		private string _name;

		/// <summary>
		/// Gets or sets the name of the instance.
		/// </summary>
		/// <value></value>
		public string Name
		{
			get => _name;
			set => _name = value;
		}
	}
}
