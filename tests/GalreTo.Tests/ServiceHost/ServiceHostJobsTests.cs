/*
 * Runs the service host executable as a child process and checks what it prints and does, using
 * help, a missing configuration section, console mode, a failed service start and detached mode
 * inside another program. WriteConfig writes a per-run configuration on a free loopback port and
 * hands out the address of the host-info service. RunUntilEnter drives a console or detached run
 * through `script`, queries that address while the services run, then presses Enter and checks the
 * start and stop messages. Each run is killed by a timer if it hangs, so reads that wait for end
 * of stream still return.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using GalreTo.Runtime.ServiceHost;
using GalreTo.Runtime.ServiceHost.Configuration;
using Xunit;

namespace GalreTo.Tests.ServiceHost
{
    /// <summary>
    /// Runs bin/GalreTo.Runtime.ServiceHost.exe as its user does. Console runs go through `script`, so that the host
    /// reads its keys from a terminal (Mono hands out no keys on a redirected input).
    /// </summary>
    public class ServiceHostJobsTests
    {
        /// <summary>
        /// The host assembly's path, which mono runs directly and csharp loads with -r.
        /// </summary>
        static readonly string Exe = typeof(MultiInstanceServiceHost).Assembly.Location;

        static Process Start(string file, string args)
        {
            // Output is redirected so tests can read it, and input so RunUntilEnter can send
            // Enter; UseShellExecute must be false for either redirect.
            return Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
        }

        // TestService twice (test3 throws on start, and the host goes on unless told to stop) and the host-info WCF
        // service with mex off, on a free loopback port.
        static string WriteConfig(out string infoAddress, bool stopOnServiceStartError = false)
        {
            // Binding to port 0 makes the system choose a free port; the listener is stopped at
            // once so the host can bind that port itself.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            infoAddress = "http://127.0.0.1:" + port + "/$sys$info";
            string testService = "typeName='" + typeof(TestService).AssemblyQualifiedName + "'";
            // The port is part of the file name, so runs on different ports write different files.
            string path = Path.Combine(Path.GetTempPath(), "servicehost-" + port + ".config");
            File.WriteAllText(path, "<configuration><" + ServiceSection.SectionName + " baseAddress='http://127.0.0.1:" + port + "/' startsHostInfo='false' stopOnServiceStartError='" + (stopOnServiceStartError ? "true" : "false") + "'><services>" +
                "<service name='$sys$info' typeName='" + typeof(HostInfo).FullName + "' addMetadataBehavior='false' />" +
                "<service name='test1' " + testService + " /><service name='test3' " + testService + " />" +
                "</services></" + ServiceSection.SectionName + "></configuration>");
            return path;
        }

        // Waits for the host to report its services started, asks the host-info service for the names, then presses Enter.
        static string RunUntilEnter(string command, string infoAddress)
        {
            // script -q runs the command under a pseudo-terminal, -f flushes output as it comes,
            // -e returns the child's exit code and -c gives the command; its transcript goes to
            // /dev/null.
            Process p = Start("script", "-qfec \"" + command + "\" /dev/null");
            // After 60 seconds the process is killed, so a host that never reports its start or
            // never exits ends the reads below instead of blocking the test.
            Timer hang = new Timer(_ => p.Kill(), null, 60000, Timeout.Infinite);
            try
            {
                string output = "", line;
                // Stops at the first line containing ") started", or at end of stream if the
                // process dies or is killed first.
                while ((line = p.StandardOutput.ReadLine()) != null && !line.Contains(") started"))
                {
                    output += line + "\n";
                }

                ChannelFactory<IHostInfo> factory = new ChannelFactory<IHostInfo>(new BasicHttpBinding(), infoAddress);
                // The names come back in configuration order, and test3 is listed although its
                // start failed.
                Assert.Equal(new[] { "$sys$info", "test1", "test3" }, factory.CreateChannel().GetServiceNames());
                factory.Close();

                // A carriage return is what a terminal sends for Enter; it reaches the host
                // through script's pseudo-terminal.
                p.StandardInput.Write("\r");
                p.StandardInput.Flush();
                output += p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                string service = "Service '" + MultiInstanceServiceHost.DefaultName + "/";
                Assert.Contains(service + "test1' started successfully", output);
                Assert.Contains("Fatal error starting hosted service 'test3'", output);
                Assert.Contains(service + "test1' stopped successfully", output);
                Assert.Contains(service + "$sys$info' stopped successfully", output);
                return output;
            }
            finally
            {
                hang.Dispose();
                // Makes sure no child outlives the test when an assertion or read throws.
                if (!p.HasExited) p.Kill();
            }
        }

        [Fact]
        public void HelpPrintsUsage()
        {
            Process p = Start("mono", "\"" + Exe + "\" /?");
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Contains("Format is GalreTo.Runtime.ServiceHost.exe [options]", output);
            Assert.Contains("/config:<path>", output);
        }

        [Fact]
        public void ConsoleModeStartsServicesAndEnterStopsThem()
        {
            string info;
            string config = WriteConfig(out info);
            // Quoting the exe and config paths in single quotes keeps them as single words for the
            // shell that script starts.
            Assert.Contains("Console Mode", RunUntilEnter("mono '" + Exe + "' '/config:" + config + "'", info));
        }

        // Told to stop on a start error, the host stops test1 once test3 fails, with no key pressed.
        [Fact]
        public void FailedStartStopsTheHostWhenAsked()
        {
            string info;
            string config = WriteConfig(out info, true);
            // Nothing is written to the input here, so the run can only end by the host stopping
            // itself or by the 30-second timer.
            Process p = Start("script", "-qfec \"mono '" + Exe + "' '/config:" + config + "'\" /dev/null");
            Timer hang = new Timer(_ => p.Kill(), null, 30000, Timeout.Infinite);
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            hang.Dispose();
            Assert.Contains("Fatal error starting hosted service 'test3'", output);
            Assert.Contains("Service '" + MultiInstanceServiceHost.DefaultName + "/test1' stopped successfully", output);
        }

        [Fact]
        public void DetachedMainRunsInsideAnotherProcess()
        {
            string info;
            string config = WriteConfig(out info);
            // The doubled escapes leave a backslash before each quote, so the quotes survive the
            // double-quoted argument built by RunUntilEnter and reach csharp as the quotes of a C#
            // string.
            string call = typeof(MultiInstanceServiceHost).FullName + ".DetachedMain(new string[] { \\\"/config:" + config + "\\\" }, false);";
            Assert.Contains("Detached Mode. StopOnCurrentThreadExit: False", RunUntilEnter("csharp '-r:" + Exe + "' -e '" + call + "'", info));
        }

        // Started with stop from a thread of another program, the host stops its services once that thread ends, and the
        // program goes on to its own end.
        [Fact]
        public void DetachedMainWithStopEndsWhenItsThreadEnds()
        {
            string info;
            string config = WriteConfig(out info);
            string call = "var t = new System.Threading.Thread(() => " + typeof(MultiInstanceServiceHost).FullName + ".DetachedMain(new string[] { \"/config:" + config + "\" }, true)); t.Start(); t.Join(); System.Console.WriteLine(\"caller goes on\");";
            Process p = Start("csharp", "'-r:" + Exe + "' -e '" + call + "'");
            Timer hang = new Timer(_ => p.Kill(), null, 60000, Timeout.Infinite);
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            hang.Dispose();
            // The output is the failure message, so a failing run shows what the host printed.
            Assert.True(p.ExitCode == 0, output);
            Assert.Contains("caller goes on", output);
            Assert.Contains("Service '" + MultiInstanceServiceHost.DefaultName + "/test1' stopped successfully", output);
        }

        [Fact]
        public void MissingSectionIsReportedFromTheResources()
        {
            // Run with no arguments, the host looks for its section in its own configuration,
            // which does not contain it.
            Process p = Start("mono", "\"" + Exe + "\"");
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            Assert.Contains("The configuration section '" + ServiceSection.SectionName + "' is missing", output);
        }
    }
}
