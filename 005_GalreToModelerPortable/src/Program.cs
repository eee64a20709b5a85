/*
 * Starts the Windows Forms application with its main window and sends every unhandled exception to
 * one error dialog. Unless a debugger is attached, it first registers handlers on three routes:
 * the WPF dispatcher filter (when WPF can be loaded), AppDomain unhandled exceptions and the
 * WinForms UI thread. Each handler passes the exception to Handle, which calls ShowError.
 * ShowError closes the application when the user cancels the dialog or the error is a license
 * exception.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using GalreTo.Runtime;
using Forms = System.Windows.Forms;

namespace GalreTo.Modeler.Portable
{
    /// <summary>
    /// Class Program
    /// </summary>
    internal static class Program
    {
        #region Fields

        private static Main _main;

        #endregion

        #region Methods

        /// <summary>
        /// Application entry point.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Under a debugger no handlers are installed, so exceptions go straight to the
            // debugger instead of the dialog.
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                // Creating a WPF Application gives a dispatcher whose exception filter catches
                // errors from hosted WPF content. Where WPF cannot load (Mono) the WinForms
                // handlers below still catch everything else.
                try
                {
                    HookWpfDispatcher();
                }
                catch (Exception e) when (e is System.IO.FileNotFoundException || e is TypeLoadException)
                {
                }
                // This catches exceptions from threads other than the UI loop; the runtime still
                // ends the process once this event returns.
                AppDomain.CurrentDomain.UnhandledException += OnCurrentDomainUnhandledException;
                // Must be subscribed before Application.Run to catch exceptions raised on the UI
                // message loop.
                Forms.Application.ThreadException += OnApplicationThreadException;
            }

            // Both calls must come before any window is created; SetCompatibleTextRenderingDefault
            // throws if a window already exists.
            Forms.Application.EnableVisualStyles();
            Forms.Application.SetCompatibleTextRenderingDefault(false);

            _main = new Main();
            // Blocks until the main form closes or Application.Exit is called.
            Forms.Application.Run(_main);
        }

        // Its own method: its body names WPF types, which Mono cannot compile, so Main never has to.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void HookWpfDispatcher()
        {
            // Only one WPF Application can exist per AppDomain, so this may run only once; its
            // Dispatcher belongs to this STA thread.
            var app = new System.Windows.Application();
            app.Dispatcher.UnhandledExceptionFilter += OnDispatcherUnhandledExceptionFilter;
        }

        private static void OnDispatcherUnhandledExceptionFilter(object sender, DispatcherUnhandledExceptionFilterEventArgs e)
        {
            // InvalidOperationExceptions whose message mentions "Dispatcher" return without
            // calling Handle, so the user never sees them.
            if (e.Exception is System.InvalidOperationException
                && e.Exception.Message.IndexOf("Dispatcher", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return;
            }

            Handle(e.Exception);
        }

        private static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            Handle(e.Exception);
        }

        internal static void ShowError(Exception e)
        {
            Error err = new Error();
            err.Text = "An error was detected";
            err.textBoxMessage.Text = e.Message;
            err.textBoxDetails.Text = e.ToString();
            // ShowDialog is evaluated first, so the dialog always appears; license exceptions then
            // exit whatever button was pressed.
            if (err.ShowDialog() == Forms.DialogResult.Cancel || e is GalreToLicenseException || e is System.ComponentModel.LicenseException)
            {
                Forms.Application.Exit();
            }
        }

        private static void Handle(Exception e)
        {
            // Null reaches here when the AppDomain reports an exception object that is not an
            // Exception, because of the "as" cast.
            if (e == null)
                return;

            ShowError(e);
        }

        private static void OnCurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Handle(e.ExceptionObject as Exception);
        }

        private static void OnApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
            Handle(e.Exception);
        }

        #endregion
    }
}
