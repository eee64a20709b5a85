/*
 * Registers with the shell's broadcast messages when constructed and raises each message as a
 * Message event wrapping a Windows Forms Message. The cookie from the registration is what Dispose
 * uses to unregister.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.VisualStudio.Shell.Interop;

namespace GalreTo.Modeler.Package.Utilities
{
	internal class VsBroadcastMessageEvents : IVsBroadcastMessageEvents, IDisposable
	{
		#region Ctor

		private readonly IServiceProvider _sp;

		public VsBroadcastMessageEvents(IServiceProvider sp)
		{
			_sp = sp;
			var vsShell = (IVsShell) sp.GetService(typeof (SVsShell));

			vsShell.AdviseBroadcastMessages(this, out _cookie);
		}

		#endregion

        uint _cookie;

		#region IDisposable Members

		public void Dispose()
		{
			// A zero cookie means the object is already unregistered, so calling Dispose again
			// does nothing.
			if (_cookie != 0)
			{
				var vsShell = (IVsShell)_sp.GetService(typeof(SVsShell));
				vsShell.UnadviseBroadcastMessages(_cookie);
				_cookie = 0;
			}
		}

		#endregion

		#region IVsBroadcastMessageEvents Members

		[DebuggerNonUserCode]
		int IVsBroadcastMessageEvents.OnBroadcastMessage(uint msg, IntPtr wParam, IntPtr lParam)
        {
		    var m = new Message {Msg = (int) msg, WParam = wParam, LParam = lParam};

			// With no subscribers, the message is dropped.
			if (Message != null)
			{
				Message(this, new MessageEventArgs(m));
			}

			// Returns 0 whether or not any handler ran.
			return 0;
        }

		#endregion

		#region Message Event

        public event EventHandler<MessageEventArgs> Message;

		#endregion
	}
}
