using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Threading;
using GalreTo.Model.Common;
using GalreTo.Runtime;
using GalreTo.Runtime.Diagnostics;

namespace GalreTo.Model.Production
{
    public sealed class IpcServer
    {
        #region Constants

        public const string ChannelName = "CodeFluent$";
        public const string ObjectUri = "cmd";

        // When console is checking for exiting console loop, it may seems the application is frozen.
        // But the value must be as low as possible to handle the known process exit and relase semaphore as fast as possible.
        public static int ConsoleCheckTimeout = 500;

        // When semaphore is checking it may seems the application is frozen at exit. 
        // But the value must be as higher as posssible, to prevent other threads check for semaphore.
        // When semaphore is closed, Release raises exception 'WaitHandle cannot be signaled because it would exceed its maximum count'
        public static int SemaphoreCheckTimeout = 500;

        // When creating the semaphore or starting the process there may be issue when connection to the processes so let some delay.
        public static int ServerShutdownTimeout = 500;
        public static int ServerStartTimeout = 500;
        public static int ServerStartRetryCount = 5;

        #endregion

        private IpcServer()
        {
        }

        #region Properties
        /// <summary>
        /// CLR version 4.0 is requested only when the Clr4 flag is set; otherwise null is passed.
        /// </summary>
        public static string GetBuilderPath(OptionsBuildPlatform buildPlatform)
        {
            string error;
            Version clrVersion = null;
            if ((buildPlatform & OptionsBuildPlatform.CodeFluentEntitiesClr4) == OptionsBuildPlatform.CodeFluentEntitiesClr4)
            {
                clrVersion = new Version(4, 0);
            }

            return Project.GetBuilderPath(buildPlatform, clrVersion, out error);
        }
        #endregion

        #region Server
        internal static void RegisterClientChannel()
        {
            Console.WriteLine("Starting client ...");

            IpcChannel clientChannel = new IpcChannel();
            IChannel[] registeredChannels = ChannelServices.RegisteredChannels;
            // If there is already such a channel registered do not register another.
            if (registeredChannels != null && registeredChannels.Length > 0)
            {
                if (registeredChannels[0] is IpcChannel)
                {
                    return;
                }
            }

            // After this registration, "new IpcCommand()" in this process creates a proxy to the
            // server object instead of a local instance.
            ChannelServices.RegisterChannel(clientChannel, false);

            // register well known type.
            string uri = "ipc://" + ChannelName + "/" + ObjectUri;
            WellKnownClientTypeEntry wellKnownClientTypeEntry = new WellKnownClientTypeEntry(typeof(IpcCommand), uri);
            RemotingConfiguration.RegisterWellKnownClientType(wellKnownClientTypeEntry);

            string objectUri;
            clientChannel.CreateMessageSink(uri, null, out objectUri);
        }
        #endregion

        #region Shutdown
        public static void ShutdownServer()
        {
            ShutdownServer(OptionsBuildPlatform.CodeFluentEntities32Bits | OptionsBuildPlatform.CodeFluentEntities64Bits);
        }

        /// <summary>
        /// If the semaphore already exists, a server of that family holds it. Taking its single
        /// count without releasing it makes that server's watcher fail its next poll and stop. If
        /// createdNew is true, no server was running, so nothing is requested.
        /// </summary>
        public static void ShutdownServer(OptionsBuildPlatform buildPlatform)
        {
            bool createdNew;

            if ((buildPlatform & OptionsBuildPlatform.CodeFluentEntities64Bits) == OptionsBuildPlatform.CodeFluentEntities64Bits)
            {
                Semaphore sem = new Semaphore(1, 1, ChannelName + GetFamilyName(true), out createdNew);
                if (!createdNew)
                {
                    Console.WriteLine("Requesting 64 bits server to shutdown ...");
                    sem.WaitOne(ServerShutdownTimeout); // Let some time for the other process to properly shut down (or let it being killed by OS)
                }
            }

            if ((buildPlatform & OptionsBuildPlatform.CodeFluentEntities32Bits) == OptionsBuildPlatform.CodeFluentEntities32Bits)
            {
                Semaphore sem = new Semaphore(1, 1, ChannelName + GetFamilyName(false), out createdNew);
                if (!createdNew)
                {
                    Console.WriteLine("Requesting 32 bits server to shutdown ...");
                    sem.WaitOne(ServerShutdownTimeout); // Let some time for the other process to properly shut down (or let it being killed by OS)
                }
            }
        }

        /// <summary>
        /// Each platform family gets its own semaphore, so a 32-bit and a 64-bit server can run
        /// side by side.
        /// </summary>
        private static string GetFamilyName(bool is64Bits)
        {
            return is64Bits ? "64" : "32";
        }
        #endregion

        private static Semaphore _serverSemaphore;
        private static bool _semaphoreExited = false;

        /// <summary>
        /// Every SemaphoreCheckTimeout ms this takes the single count and gives it straight back.
        /// If the count cannot be taken at once, another process holds it, and that is read as a
        /// shutdown request.
        /// </summary>
        private static void WatchSemaphore()
        {
            while (_serverSemaphore != null)
            {
                // Stop thread if the socket is being force closed by parent, e.g. in Visual Studio case. To avoid this thread to stay alive after the parent exited by Process.Kill.
                // Mind that the thread is running unmanaged code and thus will be alive anyway until process is alive.
                if (_semaphoreExited)
                {
                    return;
                }
                if (!_serverSemaphore.WaitOne(0))
                {
                    Console.WriteLine("Semaphore exited.");
                    _semaphoreExited = true;
                    return;
                }
                // The count must go back after each successful wait. Otherwise the next poll would
                // fail on this thread's own hold and stop the server.
                _serverSemaphore.Release();
                Thread.Sleep(SemaphoreCheckTimeout);
            }
        }

        // Build server
        public static bool InprocessStart()
        {
            try
            {
                // Returns false when a server of the same family already runs. Exceptions are
                // reported, then rethrown.
                return RunServer();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
                throw;
            }
        }

        private static bool RunServer()
        {
            bool createdNew;

            // SOCPLAZ-792 : start one seperate server per platform family
            string family = GetFamilyName(GalreToContext.Is64BitsProcess);

            // createdNew is false when another server of this family owns the name. In that case
            // no channel is registered.
            Semaphore newSem = new Semaphore(1, 1, ChannelName + family, out createdNew);
            if (!createdNew)
            {
                return false;
            }

            // This is assigned before the watcher starts, because the watcher loop ends at once
            // while the field is null.
            _serverSemaphore = newSem;

            // Listeninig max runtime execution
            Thread td = new Thread(new System.Threading.ThreadStart(WatchSemaphore));
            // Threads are foreground by default, so the process stays alive until this loop
            // returns.
            td.Start();

            Console.WriteLine("Starting server [injected,family=" + family + "].");

            BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
            BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
            serverProvider.TypeFilterLevel = TypeFilterLevel.Low;
            Hashtable props = new Hashtable();
            // Must match the host part of the URI built in RegisterClientChannel.
            props["portName"] = ChannelName;
            using (WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent())
            {
                // Access to the port is granted to the account running the server.
                props["authorizedGroup"] = currentIdentity.User.Translate(typeof(NTAccount)).Value;
            }
            IpcChannel serverChannel = new IpcChannel(props, clientProvider, serverProvider);
            ChannelServices.RegisterChannel(serverChannel, false);

            Console.WriteLine("The channel name is " + serverChannel.ChannelName);
            Console.WriteLine("The priority is: " + serverChannel.ChannelPriority);

            // Show the URIs associated with the channel.
            ChannelDataStore channelData = (ChannelDataStore)serverChannel.ChannelData;
            foreach (string uri in channelData.ChannelUris)
            {
                Console.WriteLine("The channel URI is " + uri);
            }

            // SingleCall: no state survives between Parse calls.
            RemotingConfiguration.RegisterWellKnownServiceType(typeof(IpcCommand), ObjectUri, WellKnownObjectMode.SingleCall);

            Console.WriteLine();
            Console.WriteLine("The host e-mail is 'support@vendor.example'");
            Console.WriteLine("Please press 'escape' to stop the host.");

            // Ends on Escape or when the watcher sees a shutdown request; other keys are read and
            // ignored. A request is noticed within about two check intervals, roughly 1 s with the
            // defaults.
            do
            {
                while (!Console.KeyAvailable && !_semaphoreExited)
                {
                    Thread.Sleep(ConsoleCheckTimeout);
                } // Loop until a key is pressed.
                if (_semaphoreExited)
                {
                    break;
                }
                ConsoleKeyInfo key = Console.ReadKey(true);
                if (key.Key == ConsoleKey.Escape)
                {
                    break;
                }
            } while (true);

            // Setting the field to null also ends the watcher loop condition.
            if(_serverSemaphore != null)
            {
                _serverSemaphore.Close();
                _serverSemaphore = null;
            }
            return true;
        }
        #region Server

        /// <summary>
        /// Builds arguments such as "-start /server:ipc /serverpriority:&lt;options&gt; /serverkill
        /// /host:1234". /host is 0 when the current process id cannot be read.
        /// </summary>
        public static Process StartServer(OptionsBuildPlatform buildPlatform, BackgroundOptions options)
        {
            string argument = "-start /server:ipc /serverpriority:" + options;
            if ((options & BackgroundOptions.KillPreviousServer) == BackgroundOptions.KillPreviousServer)
            {
                argument += " /serverkill";
            }

            int currentPid;
            try
            {
                currentPid = Process.GetCurrentProcess().Id;
            }
            catch
            {
                currentPid = 0;
            }

            argument += " /host:" + currentPid;

            ProcessPriorityClass priority = ProcessPriorityClass.Normal;
            if ((options & BackgroundOptions.Hight) == BackgroundOptions.Hight)
            {
                priority = ProcessPriorityClass.AboveNormal;
            }
            // This is checked after Hight, so High wins when both flags are set.
            if ((options & BackgroundOptions.InnerHight) == BackgroundOptions.InnerHight)
            {
                priority = ProcessPriorityClass.High;
            }

            Process process = new Process();
            process.StartInfo.FileName = GetBuilderPath(buildPlatform);
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.Arguments = argument;
            if ((options & BackgroundOptions.ShowServerWindow) != BackgroundOptions.ShowServerWindow)
            {
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.CreateNoWindow = true;
            }
            if ((buildPlatform & OptionsBuildPlatform.CodeFluentEntities64Bits) == OptionsBuildPlatform.CodeFluentEntities64Bits &&
                Environment.OSVersion.Version.Major >= 6)
            {
                process.StartInfo.Verb = "runas"; // This require UAC to start.
            }

            process.Start();

            // Priority can only be set on a started process, so the child runs at normal priority
            // for a short time.
            process.Refresh();
            process.PriorityClass = priority;
            return process;
        }

        [DebuggerNonUserCode]
        internal static ErrorCollection ParseInServer(string packageFilePath, ProjectLoadOptions loadOptions, OptionsBuildPlatform buildPlatform, BackgroundOptions options)
        {
            try
            {
                RegisterClientChannel();

                // No connection is made until the first call, so a missing server shows up as a
                // RemotingException from Parse.
                IpcCommand cmd = new IpcCommand();
                int retry = 0;

                // Loosing reference and creating new one may allow to get response.
                // After exiting server by parent the channel may be broken because the PID used to create channel and server object uri is different. 
                while (true)
                {
                    try
                    {
                        // ORing the flags again on each retry leaves loadOptions unchanged.
                        if ((options & BackgroundOptions.DisableInference) == BackgroundOptions.DisableInference)
                        {
                            loadOptions |= ProjectLoadOptions.DisableInference;
                        }
                        if ((options & BackgroundOptions.DisableReflection) == BackgroundOptions.DisableReflection)
                        {
                            loadOptions |= ProjectLoadOptions.DisableReflection;
                        }
                        ErrorCollection errors = new ErrorCollection(cmd.Parse(packageFilePath, loadOptions));
                        return errors;
                    }
                    catch (RemotingException ex)
                    {
                        // The server is restarted at most ServerStartRetryCount times, waiting
                        // ServerStartTimeout ms after each restart. With the defaults that is 6
                        // attempts and about 2.5 s of waiting before giving up.
                        if (retry >= ServerStartRetryCount)
                        {
                            throw new CodeFluentException(Strings.GetString("CodeFluentServerDoNotRespond"), ex);
                        }
                        StartServer(buildPlatform, options);
                        Thread.Sleep(ServerStartTimeout);
                        retry++;
                    }
                }

            }
            catch (Exception ex)
            {
                // Every failure, including the final "do not respond" exception, is returned as a
                // single error instead of being thrown.
                return new ErrorCollection( new []{ ex});
            }
        }
        #endregion
    }
}
