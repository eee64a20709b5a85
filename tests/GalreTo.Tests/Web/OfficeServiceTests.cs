/*
 * Starts a self-hosted WCF web service for TaskOfficeService on a free loopback port, sends it an
 * HTTP OPTIONS request and checks the status and the Office and DAV headers in the reply.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Web;
using GalreTo.Runtime.Office.ServiceHost;
using Xunit;

namespace GalreTo.Tests.Web
{
    /// <summary>
    /// Adds nothing to OfficeService, so any header the test checks comes from the base class; its
    /// full name is expected inside X-SytaRa.
    /// </summary>
    public class TaskOfficeService : OfficeService
    {
    }

    public class OfficeServiceTests
    {
        [Fact]
        public void OptionsAnswersTheOfficeAndDavHeaders()
        {
            // Binding to port 0 lets the OS pick a free port, and stopping the probe releases that
            // port for the service host.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            Uri address = new Uri("http://localhost:" + port + "/lists/");
            using (WebServiceHost host = new WebServiceHost(typeof(TaskOfficeService), address))
            {
                // The empty relative address places the endpoint at the base address itself, so a
                // request to /lists/ reaches it.
                host.AddServiceEndpoint(typeof(IOfficeContract), new WebHttpBinding(), string.Empty);
                host.Open();

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(address);
                request.Method = "OPTIONS";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                    Assert.Equal("MS-FP/4.0,DAV", response.Headers["MS-Author-Via"]);
                    Assert.Equal("1,2", response.Headers["DAV"]);
                    Assert.Contains("PROPFIND", response.Headers["Allow"]);
                    Assert.Contains(typeof(TaskOfficeService).FullName, response.Headers["X-SytaRa"]);
                }
            }
        }
    }
}
