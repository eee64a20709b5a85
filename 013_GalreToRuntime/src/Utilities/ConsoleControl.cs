using System;
using System.Runtime.InteropServices;

namespace GalreTo.Runtime.Utilities
{
    /// <summary>
    /// Raises an event when the console receives Ctrl+C, Ctrl+Break, close, logoff or shutdown.
    /// On Windows the console control handler is used; elsewhere Ctrl+C is read from <see cref="Console.CancelKeyPress"/>.
    /// </summary>
    public class ConsoleControl
    {
        private delegate bool ConsoleCtrlHandler(ConsoleEventType eventType);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetConsoleCtrlHandler(ConsoleCtrlHandler handler, bool add);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetConsoleIcon(IntPtr icon);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr LoadIcon(IntPtr instance, IntPtr iconName);

        // kept in a field so the collector does not free the delegate the system calls
        private readonly ConsoleCtrlHandler _handler;

        /// <summary>Occurs when the console receives a control signal.</summary>
        public event EventHandler<ConsoleControlEventArgs> Event;

        /// <summary>Initializes a new instance and starts listening to console control signals.</summary>
        public ConsoleControl()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                _handler = OnControl;
                SetConsoleCtrlHandler(_handler, true);
            }
            else
            {
                Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
                {
                    OnEvent(e.SpecialKey == ConsoleSpecialKey.ControlBreak ? ConsoleEventType.CtrlBreak : ConsoleEventType.CtrlC);
                };
            }
        }

        private bool OnControl(ConsoleEventType eventType)
        {
            OnEvent(eventType);
            return false;
        }

        /// <summary>Raises the <see cref="Event"/> event.</summary>
        protected virtual void OnEvent(ConsoleEventType eventType)
        {
            EventHandler<ConsoleControlEventArgs> handler = Event;
            if (handler != null)
            {
                handler(this, new ConsoleControlEventArgs(eventType));
            }
        }

        /// <summary>Sets the console window icon to a system icon (32512 is the application icon); does nothing outside Windows.</summary>
        public static void SetConsoleIcon(int iconId)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;

            SetConsoleIcon(iconId == 0 ? IntPtr.Zero : LoadIcon(IntPtr.Zero, new IntPtr(iconId)));
        }
    }
}
