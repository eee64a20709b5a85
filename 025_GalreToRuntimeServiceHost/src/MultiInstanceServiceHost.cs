/*
 * Hosts a configured set of services in one process, in one of three ways: as a Windows service
 * (/s), in an interactive console, or on a background thread of another program (DetachedMain).
 * Main and SafeMain read command-line options into static fields and load the ServiceSection
 * configuration. SafeMain then does exactly one of these: install, uninstall, run the console
 * loop, or pass the host to ServiceBase.Run. In the service case, OnStart and OnStop call
 * InternalStart and InternalStop. Both of those walk Configuration.AllServices, either one service
 * at a time or through BeginInvoke in parallel. They share _stopping and the _closed event, which
 * tell other paths when a stop has begun and when it has finished.
 */
using System;
using System.IO;
using System.Collections;
using System.Configuration.Install;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Configuration;
using System.Diagnostics;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Collections.Generic;
using System.ServiceModel;

using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.ServiceHost.Configuration;
using GalreTo.Runtime.Diagnostics;
using System.Data.SqlClient;

namespace GalreTo.Runtime.ServiceHost
{
    /// <summary>
    /// Acts as the ServiceBase object given to ServiceBase.Run and as the IServiceHost returned by
    /// Host. Nearly all state is static and refers to the single _host that Main creates, so every
    /// static method works on that instance.
    /// </summary>
    public class MultiInstanceServiceHost : ServiceBase, IServiceHost
    {
        /// <summary>
        /// Marshal.SizeOf of this struct is passed as cbSize to SendInput. The field order, the
        /// Pack = 2 layout and the two trailing pad fields therefore decide the size the call
        /// receives, and must stay as they are.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 2)]
        private struct KBINPUT
        {
            public Int32 type;
            public Int16 wVk;
            public Int16 wScan;
            public Int32 dwFlags;
            public Int32 time;
            public IntPtr dwExtraInfo;
            public Int32 pad0;
            public Int32 pad1;
        }

        /// <summary>
        /// DefaultName is the /name default and is also assigned to ServiceName in
        /// InitializeComponent. DefaultDisplayName is the default for both /displayName and
        /// /description. InternalStart compares against it to decide whether to replace the console
        /// title.
        /// </summary>
        public const string DefaultName = "CFSVCHOST";
        public const string DefaultDisplayName = "CodeFluent ServiceHost";

        // The console and error-reporting functions exist only on Windows; elsewhere they are skipped.
        private static readonly bool IsWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// Main ORs these two flags into SetErrorMode, so the process does not show system dialogs
        /// for critical errors or general-protection faults.
        /// </summary>
        private const int SEM_FAILCRITICALERRORS = 0x0001;
        private const int SEM_NOGPFAULTERRORBOX = 0x0002;

        private const int INPUT_KEYBOARD = 1;

        /// <summary>
        /// MonitorStartThread sends only VK_ESCAPE, which the key loop in InternalStart treats as a
        /// request to end.
        /// </summary>
        private const int VK_CONTROL = 0x11;
        private const int VK_ESCAPE = 0x1B;

        /// <summary>
        /// FixServicePath uses these values. SERVICE_NO_CHANGE is passed for service type, start
        /// type and error control, so ChangeServiceConfig changes only the binary path.
        /// </summary>
        private const int SC_MANAGER_ALL_ACCESS = 0xf003f;
        private const int SERVICE_NO_CHANGE = -1;
        private const int SERVICE_CHANGE_CONFIG = 0x0002;

        /// <summary>
        /// SafeMain and DetachedMain set these options. Log, the event-log writers and the
        /// start/stop paths read them. OptionService selects Windows-service mode and also turns
        /// console logging off.
        /// </summary>
        public static bool OptionService;
        public static bool OptionTrace;
        public static bool OptionNoHost;
        public static bool OptionDetached;
        public static bool OptionStopOnCurrentThreadExit;
        public static bool OptionKillOnException;
        public static bool OptionLogToConsole = true;
        public static string OptionConfigPath;
        public static string OptionName;
        public static string OptionEncoding;
        public static string OptionDisplayName;
        public static Guid OptionEtwProvider;
        public static string[] OptionDependsOn;
        public static bool OptionInstall;
        public static bool OptionUninstall;
        public static bool OptionHelp;
        public static ServiceStartMode OptionStartType;
        public static string OptionDescription;
        public static ServiceAccount OptionAccount;
        public static string OptionUser;
        public static string OptionPassword;
        public static int OptionLCID;

        /// <summary>
        /// SafeMain loads _configuration before it reaches any install, console or service path.
        /// InternalStart, InternalStop and the handlers read it through Configuration, so they
        /// depend on SafeMain having run first.
        /// </summary>
        private static ServiceSection _configuration;
        /// <summary>
        /// Main creates _closed in the signaled state. InternalStart resets it after a successful
        /// start, and InternalStop sets it at its end. Console-close handling waits on it so the
        /// process does not exit while services are still stopping.
        /// </summary>
        private static AutoResetEvent _closed;
        /// <summary>
        /// InternalStop sets _stopping and nothing clears it. Start loops check it to stop starting
        /// further services, and SafeMain checks it to decide whether it must call InternalStop
        /// itself.
        /// </summary>
        private static bool _stopping;
        private static Thread _startThread;
        private static Thread _startThreadMonitor;
        /// <summary>
        /// _startThreadExited is written by the monitor thread and read by the key loop on another
        /// thread, which is why it is volatile.
        /// </summary>
        private static volatile bool _startThreadExited;
        /// <summary>
        /// Holds the console output encoding from before an /encoding switch. Main, the
        /// unhandled-exception handler and the console-close handler each restore it.
        /// </summary>
        private static Encoding _oldEncoding;
        private static MultiInstanceServiceHost _host;
        private System.ComponentModel.Container components = null;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int SendInput(int nInputs, KBINPUT[] pInputs, int cbSize);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeConsole();

        [DllImport("kernel32.dll")]
        private static extern int SetErrorMode(int mode);

        [DllImport("faultrep.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool AddERExcludedApplication(string applicationName);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenSCManager(string machineName, string databaseName, int desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CloseServiceHandle(IntPtr handle);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenService(IntPtr scm, string serviceName, int desiredAccess);

        /// <summary>
        /// The dependencies parameter is a char array so that a double-null-terminated list could
        /// be passed. FixServicePath passes null for it and for the other strings, which leaves
        /// those settings unchanged.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool ChangeServiceConfig(
               IntPtr serviceHandle,
               int serviceType,
               int startType,
               int errorControl,
               string binaryPath,
               string loadOrderGroup,
               IntPtr pTagId,
               char[] dependencies,
               string userName,
               string password,
               string displayName);

        /// <summary>
        /// Same as the three-argument overload with a wait of 0, so the call returns right after
        /// the hosting thread is started.
        /// </summary>
        public static void DetachedMain(string[] args, bool stopOnCurrentThreadExit)
        {
            DetachedMain(args, stopOnCurrentThreadExit, 0);
        }

        /// <summary>
        /// Runs Main on a new thread so another program can host the services. Join returns when
        /// that thread ends, which happens when Main returns, or when the timeout elapses. A value
        /// above 0 waits up to that many milliseconds and -1 waits without limit. Any other value,
        /// such as 0 or -5, skips the Join, because Join would reject -5.
        /// </summary>
        public static void DetachedMain(string[] args, bool stopOnCurrentThreadExit, int waitForStartMilliseconds)
        {
            // Reads the process's own command line, not args, so a /nocfrthost switch given to the
            // hosting program turns hosting off before any thread is started.
            OptionNoHost = ServiceCommandLine.GetOption(Environment.GetCommandLineArgs(), "nocfrthost", false);

            if (OptionNoHost)
            {
                return;
            }

            // A second way to turn hosting off, through the nocfrthost appSettings key. A missing
            // or unparsable value falls back to false.
            OptionNoHost = ConvertUtilities.ToBoolean(ConfigurationManager.AppSettings["nocfrthost"], false);

            if (OptionNoHost)
            {
                return;
            }

            OptionDetached = true;
            OptionStopOnCurrentThreadExit = stopOnCurrentThreadExit;

            // Records the caller's thread so the monitor can end the key loop once that thread
            // finishes. Without this option the services keep running after the caller's thread
            // exits.
            if (OptionStopOnCurrentThreadExit)
            {
                _startThread = Thread.CurrentThread;

                _startThreadMonitor = new Thread(MonitorStartThread);
                _startThreadMonitor.Start(args);
            }

            // Binds to the private object-taking DetachedMain overload, which forwards to Main.
            // OptionDetached is already true here, so SafeMain reports detached mode.
            Thread thread = new Thread(DetachedMain);
            thread.Start(args);

            if (waitForStartMilliseconds > 0 || waitForStartMilliseconds == -1)
            {
                thread.Join(waitForStartMilliseconds);
            }
        }

        /// <summary>
        /// Polls the recorded start thread every monitorWaitTime milliseconds (500 by default)
        /// until it is null or no longer alive. On Windows it then injects one Escape key press. If
        /// SendInput reports no events inserted, a Win32Exception carrying the last error is thrown
        /// on this monitor thread, where nothing here catches it.
        /// </summary>
        private static void MonitorStartThread(object o)
        {
            string[] args = (string[])o;

            int wait = ServiceCommandLine.GetOption(args, "monitorWaitTime", 500);

            while (true)
            {
                if (_startThread == null || !_startThread.IsAlive)
                {
                    break;
                }

                Thread.Sleep(wait);
            }

            // SendInput exists only on Windows; elsewhere the key loop in InternalStart reads this flag as the Escape key.
            if (!IsWindows)
            {
                _startThreadExited = true;
                return;
            }

            // Only type and wVk are set. dwFlags stays 0, which makes this a key-down event, and
            // every other field is zero.
            KBINPUT input = new KBINPUT();
            input.type = INPUT_KEYBOARD;
            input.wVk = VK_ESCAPE;

            int inputs = 1;

            if (SendInput(inputs, new KBINPUT[] { input }, Marshal.SizeOf(input)) <= 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        private static void DetachedMain(object o)
        {
            Main((string[])o);
        }

        /// <summary>
        /// The Conditional attribute removes calls to this method unless TRACE is defined. The
        /// level value is passed through unchanged.
        /// </summary>
        [Conditional("TRACE")]
        internal static void DebugTrace(object value)
        {
            TraceRangeCollection.Current.Trace((GalreTo.Runtime.Diagnostics.TraceLevel)35000, value);
        }

        /// <summary>
        /// hasConsole is true only when AllocConsole created a new console here. AllocConsole fails
        /// if the process already has one, so FreeConsole at the end releases only a console this
        /// method allocated.
        /// </summary>
        public static void Main(string[] args)
        {
            bool hasConsole = IsWindows && AllocConsole();
            ConsoleControl.SetConsoleIcon(32512);

            OptionName = ServiceCommandLine.GetOption(args, "name", DefaultName);
            
            // A numeric value is treated as a code page and anything else as an encoding name. For
            // example, /encoding:65001 selects UTF-8. Any failure, such as an unknown name, is
            // swallowed and the encoding stays as it was. _oldEncoding is recorded only after the
            // new encoding is found.
            OptionEncoding = ServiceCommandLine.GetOption(args, "encoding", (string)null);

            if (OptionEncoding != null)
            {
                try
                {
                    Encoding encoding;
                    int cp;

                    if (int.TryParse(OptionEncoding, out cp))
                    {
                        encoding = Encoding.GetEncoding(cp);
                    }
                    else
                    {
                        encoding = Encoding.GetEncoding(OptionEncoding);
                    }

                    _oldEncoding = Console.OutputEncoding;

                    Console.WriteLine("Switching output encoding from '" + _oldEncoding.WebName + "' to '" + encoding.WebName + "'");

                    Console.OutputEncoding = encoding;
                }
                catch
                {
                }
            }

            // _closed starts signaled, so a wait that happens before any successful start returns
            // immediately.
            _closed = new AutoResetEvent(true);
            _host = new MultiInstanceServiceHost();

            if (IsWindows)
            {
                SetErrorMode(SEM_FAILCRITICALERRORS | SEM_NOGPFAULTERRORBOX);
            }

            // Registered before SafeMain runs, so exceptions from that point on, on any thread,
            // reach the handler.
            AppDomain.CurrentDomain.UnhandledException += OnCurrentDomainUnhandledException;

            try
            {
                // An exception escaping SafeMain is first written through the host's own EventLog.
                // If that write throws, the fallback uses the static EventLog.WriteEntry with
                // OptionName as the event source. The exception is then logged to the console as
                // well.
                SafeMain(args);
            }
            catch (Exception ex)
            {
                bool f = false;

                if (_host != null)
                {
                    try
                    {
                        _host.EventLog.WriteEntry("Service Host '" + OptionName + "' was stopped due to an error: " + ex, EventLogEntryType.Error);
                        f = true;
                    }
                    catch
                    {
                    }
                }

                if (!f)
                {
                    EventLog.WriteEntry(OptionName, "Service Host '" + OptionName + "' was stopped due to an error: " + ex, EventLogEntryType.Error);
                }

                Log("Fatal error. Details:");
                Log(ex);
            }

            // Cleanup runs after SafeMain returns or fails: restore the encoding, then release the
            // console if Main allocated it.
            if (_oldEncoding != null)
            {
                Console.OutputEncoding = _oldEncoding;
            }

            if (hasConsole)
            {
                FreeConsole();
            }

            ConsoleControl.SetConsoleIcon(0);
        }

        /// <summary>
        /// Logs the fatal error, writes an event-log entry with OptionName as the source, and
        /// restores the console encoding. ExceptionObject may not be an Exception, which is why a
        /// message without details is also provided. The process is killed here only when /k set
        /// OptionKillOnException.
        /// </summary>
        private static void OnCurrentDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ConsoleControl.SetConsoleIcon(0);

            Exception ex = (e.ExceptionObject as Exception);

            if (ex != null)
            {
                Log("Fatal error. Details:");
                Log(ex);
            
                EventLog.WriteEntry(OptionName, "Service Host '" + OptionName + "' was stopped due to a fatal error: " + ex, EventLogEntryType.Error);
            }
            else
            {
                Log("Fatal error.");

                EventLog.WriteEntry(OptionName, "Service Host '" + OptionName + "' was stopped due to a fatal error.", EventLogEntryType.Error);
            }

            if (_oldEncoding != null)
            {
                Console.OutputEncoding = _oldEncoding;
            }

            if (OptionKillOnException)
            {
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// The steps run in a fixed order: the help check, then option parsing, then the
        /// configuration load, then exactly one action. Because the configuration loads before
        /// install and uninstall, a configuration that fails to load also stops those modes with an
        /// error.
        /// </summary>
        private static void SafeMain(string[] args)
        {
            // With AutoLog off, ServiceBase writes no start/stop entries of its own. The entries
            // come from InternalStart, InternalStop and the handlers instead.
            _host.AutoLog = false;

            if (IsWindows)
            {
                // Adds the executable's module name to the Windows Error Reporting exclusion list,
                // so crashes of this process are not reported there.
                AddERExcludedApplication(Process.GetCurrentProcess().MainModule.ModuleName);
            }

            Console.WriteLine("CodeFluent Entities ServiceHost - CLR2/32-bit - Build Number " + AssemblyUtilities.GetInformationalVersion(Assembly.GetExecutingAssembly()));
            Console.WriteLine("Copyright (C) SytaRa S.A.S 2005-" + DateTime.Now.Year + ". All rights reserved.");
           
            try
            {
                // A Limited elevation token only triggers a warning. Any failure while checking
                // the token is ignored.
                if (SystemUtilities.GetTokenElevationType() == TokenElevationType.Limited)
                {
                    Log("It looks like you are running with User Account Control (UAC) activated, and this program was not ran as Administrator. Errors due to insufficient rights may happen." + Environment.NewLine);
                }
            }
            catch
            {
            }

            // Any of /?, /h or /help asks for help. Help is shown only when /s is absent, so a
            // service launch that includes a help switch still runs.
            OptionHelp = ServiceCommandLine.GetOption(args, "?", false);

            if (!OptionHelp)
            {
                OptionHelp = ServiceCommandLine.GetOption(args, "h", false);

                if (!OptionHelp)
                {
                    OptionHelp = ServiceCommandLine.GetOption(args, "help", false);
                }
            }

            // The command line registered at install contains /s, so the service control manager
            // starts the process in service mode.
            OptionService = ServiceCommandLine.GetOption(args, "s", false);

            if (!OptionService && OptionHelp)
            {
                Console.WriteLine("Format is " + _host.GetType().Assembly.GetName().Name + ".exe [options]");

                Console.WriteLine("[options] can be a combination of the following:");
                Console.WriteLine("    /?                     Displays this help");
                Console.WriteLine("    /i                     Installs the <name> service");
                Console.WriteLine("    /k                     Kills this process on any exception");
                Console.WriteLine("    /u                     Uninstalls the <name> service");
                Console.WriteLine("    /t                     Displays traces on the console");
                Console.WriteLine("    /l:<name>              Locale used");
                Console.WriteLine("                           default is " + CultureInfo.InvariantCulture.Name);
                
                Console.WriteLine("    /name:<name>           (Un)Installation uses <name> for the service name");
                Console.WriteLine("                           default is \"" + DefaultName + "\"");
                Console.WriteLine("    /displayName:<dname>   (Un)Installation uses <dname> for the display name");
                Console.WriteLine("                           default is \"" + DefaultDisplayName + "\"");
                Console.WriteLine("    /description:<desc.>   Installation ses <desc.> for the service description");
                Console.WriteLine("                           default is \"" + DefaultDisplayName + "\"");
                Console.WriteLine("    /startType:<type>      Installation uses <type> for the service start mode");
                Console.WriteLine("                           default is \"" + ServiceStartMode.Manual + "\"");
                Console.WriteLine("                           Values are " + ServiceStartMode.Automatic + ", " + ServiceStartMode.Disabled + " or " +  ServiceStartMode.Manual);
                Console.WriteLine("    /user:<name>           Name of the account under which the service should run");
                Console.WriteLine("                           default is Local System");
                Console.WriteLine("    /password:<text>       Password to the account name");
                Console.WriteLine("    /config:<path>         Path to the configuration file");
                Console.WriteLine("    /dependson:<list>      A comma separated list of service to depend on");
                Console.WriteLine("");
                Console.WriteLine("Examples:");
                Console.WriteLine(_host.GetType().Assembly.GetName().Name + " /i /name:MyService /displayName:\"My Service\" /startType:Automatic");
                Console.WriteLine(_host.GetType().Assembly.GetName().Name + " /u /name:MyOtherService");

                return;
            }

            OptionTrace = ServiceCommandLine.GetOption(args, "t", false);
            OptionKillOnException = ServiceCommandLine.GetOption(args, "k", false);
            OptionInstall = ServiceCommandLine.GetOption(args, "i", false);
            OptionStartType = (ServiceStartMode)ServiceCommandLine.GetOption(args, "starttype", ServiceStartMode.Manual);
            OptionLCID = ServiceCommandLine.GetOption(args, "l", CultureInfo.InvariantCulture.LCID);
            OptionUninstall = ServiceCommandLine.GetOption(args, "u", false);
            OptionAccount = (ServiceAccount)ServiceCommandLine.GetOption(args, "user", ServiceAccount.User);
            OptionPassword = ServiceCommandLine.GetOption(args, "password", (string)null);
            OptionUser = ServiceCommandLine.GetOption(args, "user", (string)null);
            // The list is split on commas with empty entries removed. For example, /dependson:A,,B
            // gives {"A","B"}. An absent or empty value gives null, so the installer sets no
            // dependencies.
            string dependsOn = ServiceCommandLine.GetOption(args, "dependson", (string)null);

            if (!string.IsNullOrEmpty(dependsOn))
            {
                OptionDependsOn = dependsOn.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            }
            else
            {
                OptionDependsOn = null;
            }

            OptionConfigPath = ServiceCommandLine.GetOption(args, "config", (string)null);

            // A relative /config path is resolved against the current directory. The absolute path
            // is then written into the service command line, where it stays valid when the service
            // starts with a different working directory.
            if (!string.IsNullOrEmpty(OptionConfigPath))
            {
                if (!Path.IsPathRooted(OptionConfigPath))
                {
                    OptionConfigPath = Path.GetFullPath(OptionConfigPath);
                }
            }

            _configuration = ServiceSection.Get(OptionConfigPath);

            OptionDisplayName = ServiceCommandLine.GetOption(args, "displayname", DefaultDisplayName);
            // The description falls back to the display name, which itself defaults to
            // DefaultDisplayName.
            OptionDescription = ServiceCommandLine.GetOption(args, "description", OptionDisplayName);

            if (OptionInstall)
            {
                ServiceInstaller serviceInstaller = new ServiceInstaller();
                ServiceProcessInstaller serviceProcessInstaller = new ServiceProcessInstaller();

                serviceInstaller.ServicesDependedOn = OptionDependsOn;

                Console.WriteLine("OptionAccount=" + OptionAccount);
                Console.WriteLine("OptionUser=" + OptionUser);

                // When the account is User, a missing user name installs the service as
                // LocalService. A user name with a null or whitespace-only password prints a
                // message and returns without installing anything.
                if (OptionAccount == ServiceAccount.User)
                {
                    if (string.IsNullOrEmpty(OptionUser))
                    {
                        serviceProcessInstaller.Account = ServiceAccount.LocalService;
                    }
                    else
                    {
                        serviceProcessInstaller.Account = ServiceAccount.User;

                        if (OptionPassword == null || OptionPassword.Trim().Length == 0)
                        {
                            Console.WriteLine();
                            Console.WriteLine("Password cannot be empty if Account is set to User.");
                            return;
                        }

                        serviceProcessInstaller.Username = OptionUser;
                        serviceProcessInstaller.Password = OptionPassword;
                    }
                }
                else
                {
                    serviceProcessInstaller.Account = OptionAccount;
                }

                serviceInstaller.Parent = serviceProcessInstaller;
                serviceInstaller.DisplayName = OptionDisplayName;
                serviceInstaller.Description = OptionDescription;
                serviceInstaller.ServiceName = OptionName;
                serviceInstaller.StartType = OptionStartType;
                // The installer writes its log to a file named after the assembly, for example
                // <assembly>.install.log.
                serviceInstaller.Context = new InstallContext(_host.GetType().Assembly.GetName().Name + ".install.log", null);

                string path = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, AppDomain.CurrentDomain.FriendlyName);
                // Builds the command line the service will run with. For example, name Foo and
                // config app.config give "<exe>" /s /name:Foo /config:"<full path of app.config>".
                // Each installed instance gets its own /name and optional /config, which lets
                // several instances share one executable.
                string servicePath = "\"" + path + "\" /s /name:" + OptionName;

                if (!string.IsNullOrEmpty(OptionConfigPath))
                {
                    servicePath += " /config:\"" + OptionConfigPath + "\"";
                }

                // The assemblypath parameter tells ServiceInstaller which image to register. After
                // Install, FixServicePath writes servicePath again through the service control
                // manager, so the registered binary path is exactly this string.
                serviceInstaller.Context.Parameters["assemblypath"] = servicePath;
                IDictionary state = new System.Collections.Hashtable();
                serviceInstaller.Install(state);
                FixServicePath(serviceInstaller.ServiceName, servicePath);
                return;
            }

            // Uninstalling needs only the service name. No account, display name or path is set.
            if (OptionUninstall)
            {
                ServiceInstaller serviceInstaller = new ServiceInstaller();
                ServiceProcessInstaller serviceProcessInstaller = new ServiceProcessInstaller();

                serviceInstaller.Parent = serviceProcessInstaller;
                serviceInstaller.ServiceName = OptionName;
                serviceInstaller.Context = new InstallContext(_host.GetType().Assembly.GetName().Name + ".uninstall.log", null);

                serviceInstaller.Uninstall(null);

                return;
            }

            // Console or detached mode runs here. InternalStart blocks in its key loop. When it
            // returns and no stop has begun, this method stops the services itself. If a stop
            // began elsewhere, such as the console-close handler or a failed start, it waits on
            // _closed instead. A ConsoleCloseMaxWaitTime of 0 or less means waiting without limit.
            if (!OptionService)
            {
                if (OptionTrace)
                {
                    Trace.Listeners.Add(new ConsoleListener());
                }

                Thread.CurrentThread.CurrentCulture = new CultureInfo(OptionLCID);
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(OptionLCID);

                if (OptionDetached)
                {
                    Console.WriteLine("Detached Mode. StopOnCurrentThreadExit: " + OptionStopOnCurrentThreadExit);
                }
                else
                {
                    Console.WriteLine("Console Mode");
                }

                Console.WriteLine("Service Host trace enabled: " + OptionTrace);
                Console.WriteLine("Service Host name: " + OptionName);
                Console.WriteLine("Service Host display name: '" + OptionDisplayName + "'");
                Console.WriteLine("Service Host config file path: " + OptionConfigPath);
                Console.WriteLine("Service Host LCID: " + Thread.CurrentThread.CurrentCulture.LCID);
                Console.Title = OptionDisplayName;

                // OnConsoleControlEvent handles this object's Event, which stops the services and
                // ends the process.
                ConsoleControl consoleControl = new ConsoleControl();
                consoleControl.Event += OnConsoleControlEvent;

                _host.InternalStart(args);

                if (!_stopping)
                {
                    _host.InternalStop();
                }
                else
                {
                    int max = Configuration.ConsoleCloseMaxWaitTime;

                    if (max <= 0)
                    {
                        max = -1;
                    }

                    _closed.WaitOne(max, Configuration.WaitExitContext);
                }
            }
            else
            {
                // ServiceBase.Run blocks while the service runs. From here, OnStart and OnStop
                // drive InternalStart and InternalStop.
                ServiceBase.Run(new ServiceBase[] { _host });
            }
        }

        /// <summary>
        /// Opens the service control manager, opens the service with change-config rights, and
        /// replaces only its binary path. Each failed call throws a Win32Exception carrying the
        /// last Win32 error. The finally block closes whichever handles were opened, including when
        /// an exception is thrown.
        /// </summary>
        private static void FixServicePath(string serviceName, string binaryPath)
        {
            IntPtr scm = OpenSCManager(null, null, SC_MANAGER_ALL_ACCESS);

            if (scm == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            IntPtr service = IntPtr.Zero;

            try
            {
                service = OpenService(scm, serviceName, SERVICE_CHANGE_CONFIG);

                if (service == IntPtr.Zero)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                if (!ChangeServiceConfig(service, SERVICE_NO_CHANGE, SERVICE_NO_CHANGE, SERVICE_NO_CHANGE, binaryPath, null, IntPtr.Zero, null, null, null, null))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                if (service != IntPtr.Zero)
                {
                    CloseServiceHandle(service);
                }

                if (scm != IntPtr.Zero)
                {
                    CloseServiceHandle(scm);
                }
            }
        }

        /// <summary>
        /// Stops the services, waits for _closed (which InternalStop signals at its end), restores
        /// console state and then kills the process, so this handler never returns normally. For
        /// example, a ConsoleCloseMaxWaitTime of 5000 waits up to 5 seconds, while 0 or less waits
        /// without limit. If _host is null, the stop and wait are skipped but the process is still
        /// killed.
        /// </summary>
        private static void OnConsoleControlEvent(object sender, ConsoleControlEventArgs e)
        {
            if (_host != null)
            {
                Log("Service Host console closing.");

                _host.InternalStop();

                int max = Configuration.ConsoleCloseMaxWaitTime;

                if (max <= 0)
                {
                    max = -1;
                }

                Log("Service Host console closing. Max wait time: " + (max == -1 ? "infinite" : max + " ms"));

                _closed.WaitOne(max, Configuration.WaitExitContext);
            }

            ConsoleControl.SetConsoleIcon(0);

            if (_oldEncoding != null)
            {
                Console.OutputEncoding = _oldEncoding;
            }

            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Returns the host created by the most recent Main call, or null before Main runs.
        /// </summary>
        public static IServiceHost Host
        {
            get
            {
                return _host;
            }
        }

        public static ServiceSection Configuration
        {
            get
            {
                return _configuration;
            }
        }

        /// <summary>
        /// Forwards to the static Log, so hosted code that only holds the IServiceHost writes to
        /// the same console output.
        /// </summary>
        void IServiceHost.Log(object value)
        {
            Log(value);
        }

        /// <summary>
        /// Writes only outside service mode and only when OptionLogToConsole is true. Each line is
        /// prefixed with the managed thread id, for example "[7]:Service Host console closing.". If
        /// the write throws, a console is allocated and the write is tried once more. A second
        /// failure is ignored.
        /// </summary>
        public static void Log(object value)
        {
            if (!OptionService && OptionLogToConsole)
            {
                try
                {
                    Console.WriteLine("[" + Thread.CurrentThread.ManagedThreadId + "]:" + value);
                }
                catch
                {
                    AllocConsole();

                    try
                    {
                        Console.WriteLine("[" + Thread.CurrentThread.ManagedThreadId + "]:" + value);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// ServiceName is set to DefaultName. The /name option is used for installation, messages
        /// and event sources, and is not assigned to ServiceName here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = DefaultName;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        public MultiInstanceServiceHost()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Queues InternalStart on the thread pool, so OnStart returns to the service control
        /// manager without waiting for the hosted services to start. In service mode InternalStart
        /// skips the key loop, so the pool thread is released afterwards.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            ThreadPool.QueueUserWorkItem(InternalStart, args);
        }

        protected override void OnStop()
        {
            InternalStop();
        }

        /// <summary>
        /// Used with BeginInvoke to start or stop one service asynchronously. The service is passed
        /// as the AsyncState, so callers can recover it from the IAsyncResult.
        /// </summary>
        private delegate void ServiceCallDelegate(ServiceElement service);

        /// <summary>
        /// Stores any exception in StartException rather than letting it escape. The asynchronous
        /// callers never call EndInvoke and read the outcome from the element instead.
        /// </summary>
        private static void ServiceStart(ServiceElement service)
        {
            try
            {
                service.Instance.Start();
            }
            catch (Exception ex)
            {
                service.StartException = ex;
            }
        }

        private static void ServiceStop(ServiceElement service)
        {
            try
            {
                service.Instance.Stop();
            }
            catch (Exception ex)
            {
                service.StopException = ex;
            }
        }

        /// <summary>
        /// Reports one service's start outcome to the console and, on failure, to the event log
        /// with OptionName as the source.
        /// </summary>
        private static void HandleServiceStarted(ServiceElement service)
        {
            if (service.StartException != null)
            {
                Log("Fatal error starting hosted service '" + service.Name + "'. Details:");
                Log(service.StartException);
                EventLog.WriteEntry(OptionName, "Service '" + service.GetFullName(OptionName) + "' was not started due to an error: " + service.StartException, EventLogEntryType.Error);

                if (Configuration.StopOnServiceStartError && !_stopping)
                {
                    try
                    {
                        // With StopOnServiceStartError, the first failed start stops the host,
                        // which stops the services already running; InternalStart then returns.
                        // The retry on AccessViolationException performs the same Stop a second
                        // time.
                        _host.Stop();
                    }
                    catch (AccessViolationException)
                    {
                        _host.Stop();
                    }
                }
            }
            else
            {
                Log("Service '" + service.GetFullName(OptionName) + "' started successfully");
            }
        }

        /// <summary>
        /// Reports one service's stop outcome the same way HandleServiceStarted reports starts. A
        /// stop failure is only logged and triggers no further action.
        /// </summary>
        private static void HandleServiceStopped(ServiceElement service)
        {
            if (service.StopException != null)
            {
                Log("Fatal error stopping hosted service '" + service.Name + "'. Details:");
                Log(service.StopException);
                EventLog.WriteEntry(OptionName, "Service '" + service.GetFullName(OptionName) + "' was stopped with an error: " + service.StopException, EventLogEntryType.Error);
            }
            else
            {
                Log("Service '" + service.GetFullName(OptionName) + "' stopped successfully");
            }
        }

        /// <summary>
        /// Both modes skip services whose status is already StartPending or Running. In console and
        /// detached modes, the key loop at the end keeps this method from returning until the user
        /// or the start-thread monitor ends it.
        /// </summary>
        private void InternalStart(object args)
        {
            // With no services configured, the method returns at once. In console mode SafeMain
            // then calls InternalStop, which finds nothing to stop.
            if (Configuration.AllServices.Length == 0)
            {
                Log("Service Host '" + OptionName + "' has no hosted services configured. Stopping.");
                return;
            }

            // The asynchronous branch starts every eligible service in parallel and waits for all
            // of them without a timeout, passing the configured exitContext. It then reports each
            // result. Only services started here are counted. If every configured service was
            // already running, for example, results is empty, startedCount is 0, and the method
            // returns without reporting the host as started.
            if (Configuration.StartServicesAsync)
            {
                Log("Service Host '" + OptionName + "' starting asynchronously.");

                List<IAsyncResult> results = new List<IAsyncResult>(Configuration.AllServices.Length);
                List<WaitHandle> handles = new List<WaitHandle>(Configuration.AllServices.Length);

                foreach (ServiceElement service in Configuration.AllServices)
                {
                    if (service.Instance.Status != ServiceControllerStatus.StartPending && service.Instance.Status != ServiceControllerStatus.Running)
                    {
                        Log("Service '" + service.GetFullName(OptionName) + "' starting");
                        ServiceCallDelegate del = new ServiceCallDelegate(ServiceStart);
                        IAsyncResult asyncResult = del.BeginInvoke(service, null, service);
                        results.Add(asyncResult);
                        handles.Add(asyncResult.AsyncWaitHandle);
                    }
                }

                if (handles.Count > 0)
                {
                    WaitHandle.WaitAll(handles.ToArray(), -1, Configuration.WaitExitContext);
                }

                int startedCount = 0;

                foreach (IAsyncResult asyncResult in results)
                {
                    ServiceElement service = (ServiceElement)asyncResult.AsyncState;

                    if (service.StartException == null)
                    {
                        startedCount++;
                    }

                    HandleServiceStarted(service);
                }

                // A stop that began while services were starting, such as one triggered through
                // StopOnServiceStartError, ends this method before the success report and before
                // _closed is reset.
                if (_stopping)
                {
                    return;
                }

                if (startedCount == 0)
                {
                    Log("Service Host '" + OptionName + "' has no hosted services successfully started. Stopping.");
                    return;
                }
            }
            else
            {
                Log("Service Host '" + OptionName + "' starting");

                // The synchronous branch starts services one by one in configuration order.
                // Checking _stopping after each one means a stop caused by a failed start also
                // skips the remaining services.
                foreach (ServiceElement service in Configuration.AllServices)
                {
                    try
                    {
                        if (service.Instance.Status != ServiceControllerStatus.StartPending && service.Instance.Status != ServiceControllerStatus.Running)
                        {
                            Log("Service '" + service.GetFullName(OptionName) + "' starting");
                            service.Instance.Start();
                            Log("Service '" + service.GetFullName(OptionName) + "' started");
                        }
                    }
                    catch (Exception ex)
                    {
                        service.StartException = ex;
                    }

                    HandleServiceStarted(service);

                    if (_stopping)
                    {
                        return;
                    }
                }
            }

            Log("Service Host '" + OptionName + "' (hosting " + Configuration.ServicesList + ") started");

            // This two-argument call resolves to the instance WriteEntry of the inherited
            // ServiceBase EventLog. The per-service entries elsewhere use the static overload with
            // OptionName as the source.
            EventLog.WriteEntry("Service Host '" + OptionName + "' (hosting " + Configuration.ServicesList + ") was started successfully.", EventLogEntryType.Information);

            // From here until InternalStop ends, waiters on _closed block.
            _closed.Reset();

            if (!OptionService)
            {
                // Replaces the console title only when /displayName was not given. Names are
                // joined with " + " and " ..." is appended once the text exceeds the window width.
                // For example, services Orders and Billing give "Orders + Billing".
                if (OptionDisplayName == DefaultDisplayName && Configuration.AllServices.Length > 0)
                {
                    StringBuilder sb = new StringBuilder();

                    foreach (ServiceElement service in Configuration.AllServices)
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(" + ");
                        }

                        sb.Append(service.Name);

                        if (sb.Length > Console.WindowWidth)
                        {
                            sb.Append(" ...");
                            break;
                        }
                    }

                    Console.Title = sb.ToString();
                }

                // Enter, Escape, q, Ctrl+c, Ctrl+Pause, Q and Ctrl+C all end this method, which
                // lets SafeMain stop the services. An InvalidOperationException from ReadKey,
                // which occurs when console input is redirected, also ends it. c or C without
                // those combinations clears the screen, and s or S empties the connection pools.
                while (true)
                {
                    ConsoleKeyInfo k;

                    try
                    {
                        // Off Windows the monitor's Escape comes as _startThreadExited, so a key is read only once one waits.
                        while (!IsWindows && OptionStopOnCurrentThreadExit && !_startThreadExited && !Console.KeyAvailable)
                        {
                            Thread.Sleep(100);
                        }

                        if (_startThreadExited)
                        {
                            break;
                        }

                        k = Console.ReadKey(true);
                    }
                    catch (InvalidOperationException)
                    {
                        break;
                    }

                    if (k.Key == ConsoleKey.Enter || k.Key == ConsoleKey.Escape || k.KeyChar == 'q')
                    {
                        break;
                    }

                    if (k.KeyChar == 'Q')
                    {
                        return;
                    }

                    if ((k.Modifiers & ConsoleModifiers.Control) != 0)
                    {
                        if (k.Key == ConsoleKey.Pause || k.KeyChar == 'c')
                        {
                            break;
                        }
                        else if (k.KeyChar == 'C')
                        {
                            return;
                        }
                    }
                    
                    if (k.KeyChar == 'c' || k.KeyChar == 'C')
                    {
                        Console.Clear();
                    }

                    if (k.KeyChar == 's' || k.KeyChar == 'S')
                    {
                        // Empties every SqlClient connection pool in this process. New connections
                        // are then opened fresh.
                        SqlConnection.ClearAllPools();
                        Log("All SQL Server connection pools cleared.");
                    }
                }
            }
        }

        /// <summary>
        /// Sets _stopping first, so a start loop running on another thread stops starting more
        /// services. The list is built in reverse, so configured A, B, C stop in the order C, B, A.
        /// Only services that are Running or Paused are stopped. At the end, _closed is set, which
        /// releases one waiter in SafeMain or the console-close handler.
        /// </summary>
        private void InternalStop()
        {
            _stopping = true;

            List<ServiceElement> list = new List<ServiceElement>(Configuration.AllServices.Length);

            foreach (ServiceElement service in Configuration.AllServices)
            {
                list.Insert(0, service);
            }

            // StopServicesMaxWaitTime bounds the parallel stop, and 0 or less means waiting
            // without limit.
            if (Configuration.StopServicesAsync)
            {
                int max = Configuration.StopServicesMaxWaitTime;

                if (max <= 0)
                {
                    max = -1;
                }

                Log("Service Host '" + OptionName + "' stopping asynchronously. Max wait time: " + (max == -1 ? "infinite" : max + " ms"));

                List<IAsyncResult> results = new List<IAsyncResult>(Configuration.AllServices.Length);
                List<WaitHandle> handles = new List<WaitHandle>(list.Count);

                foreach (ServiceElement service in list)
                {
                    ServiceControllerStatus s = service.Instance.Status;

                    if (s == ServiceControllerStatus.Running || s == ServiceControllerStatus.Paused)
                    {
                        Log("Service '" + service.GetFullName(OptionName) + "' stopping");
                        ServiceCallDelegate del = new ServiceCallDelegate(ServiceStop);
                        IAsyncResult asyncResult = del.BeginInvoke(service, null, service);
                        results.Add(asyncResult);
                        handles.Add(asyncResult.AsyncWaitHandle);
                    }
                }

                if (handles.Count > 0)
                {
                    // The WaitAll result is not checked. HandleServiceStopped runs next for every
                    // service whose stop was begun here, whether or not that stop has finished.
                    WaitHandle.WaitAll(handles.ToArray(), max, Configuration.WaitExitContext);
                }

                foreach (IAsyncResult asyncResult in results)
                {
                    ServiceElement service = (ServiceElement)asyncResult.AsyncState;

                    HandleServiceStopped(service);
                }
            }
            else
            {
                Log("Service Host '" + OptionName + "' stopping synchronously");

                // The synchronous branch stops one service at a time in the reversed order,
                // recording any exception in StopException before reporting.
                foreach (ServiceElement service in list)
                {
                    ServiceControllerStatus s = service.Instance.Status;

                    if (s == ServiceControllerStatus.Running || s == ServiceControllerStatus.Paused)
                    {
                        try
                        {
                            Log("Service '" + service.GetFullName(OptionName) + "' stopping");
                            service.Instance.Stop();
                            Log("Service '" + service.GetFullName(OptionName) + "' stopped");
                        }
                        catch (Exception ex)
                        {
                            service.StopException = ex;
                        }

                        HandleServiceStopped(service);
                    }
                }
            }

            Log("Service Host '" + OptionName + "' (hosting " + Configuration.ServicesList + ") stopped.");

            EventLog.WriteEntry("Service Host '" + OptionName + "' (hosting " + Configuration.ServicesList + ") was stopped successfully.", EventLogEntryType.Information);

            // As an AutoResetEvent, _closed releases a single waiting thread and then returns to
            // non-signaled.
            _closed.Set();
        }
    }
}
