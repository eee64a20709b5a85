/*
 * Simulated service that walks through the ServiceControllerStatus transitions, waiting one second
 * in each pending state and logging every change through the host. Each control method throws
 * InvalidOperationException unless called from its expected state, e.g. Continue only from Paused.
 * A service named "test3" throws on Start before changing state.
 */
using System;
using System.ServiceProcess;
using System.Xml;
using System.Threading;

namespace GalreTo.Runtime.ServiceHost {
    public class TestService : IService, IConfigurable {
        ServiceControllerStatus _status = ServiceControllerStatus.Stopped;
        XmlElement _element;
        IServiceHost _host;
        string _name;

        void Log(object value) {
            // Nothing is logged until Host is set; each entry is prefixed with the service name.
            if (this._host != null) this._host.Log("TestService/" + this.Name + ": " + value);
        }

        void ChangeStatus(ServiceControllerStatus status) {
            Log("Changing status to " + status);
            _status = status;
        }

        public void Start() {
            if (_status != ServiceControllerStatus.Stopped) throw new InvalidOperationException();
            if (this.Name == "test3") throw new Exception("z");
            ChangeStatus(ServiceControllerStatus.StartPending);
            // The calling thread is blocked for one second while Status reads StartPending.
            Thread.Sleep(1000);
            ChangeStatus(ServiceControllerStatus.Running);
        }

        public void Stop() {
            // Stop is allowed from either Running or Paused.
            if (_status != ServiceControllerStatus.Running && _status != ServiceControllerStatus.Paused) throw new InvalidOperationException();
            ChangeStatus(ServiceControllerStatus.StopPending);
            Thread.Sleep(1000);
            ChangeStatus(ServiceControllerStatus.Stopped);
        }

        public void Pause() {
            if (_status != ServiceControllerStatus.Running) throw new InvalidOperationException();
            ChangeStatus(ServiceControllerStatus.PausePending);
            Thread.Sleep(1000);
            ChangeStatus(ServiceControllerStatus.Paused);
        }

        public void Continue() {
            if (_status != ServiceControllerStatus.Paused) throw new InvalidOperationException();
            ChangeStatus(ServiceControllerStatus.ContinuePending);
            Thread.Sleep(1000);
            ChangeStatus(ServiceControllerStatus.Running);
        }

        public ServiceControllerStatus Status {
            get {
                return _status;
            }
        }

        public XmlElement Element {
            get {
                return _element;
            }
            set {
                _element = value;
                // Assigning an element logs its full XML, but only if Host was set first.
                if (_element != null) Log(_element.OuterXml);
            }
        }

        public IServiceHost Host {
            get {
                return _host;
            }
            set {
                _host = value;
            }
        }

        public string Name {
            get {
                return _name;
            }
            set {
                _name = value;
            }
        }
    }
}
