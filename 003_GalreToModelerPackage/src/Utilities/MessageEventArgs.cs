/*
 * Carries a Windows Forms message, set once at construction, as event data.
 */
using System;
using System.Windows.Forms;

namespace GalreTo.Modeler.Package.Utilities
{
    class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(Message message)
        {
            Message = message;
        }

        public Message Message { get; private set; }
    }
}
