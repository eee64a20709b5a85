/*
 * Loads the WssEmulator module and a path-echo handler into an AspNetHost built from a
 * configuration snippet, then checks two behaviours through the handler's output. Office discovery
 * OPTIONS requests get the DAV headers and never reach the handler, and _vti_bin requests reach
 * the handler with that prefix removed.
 */
using System.Web;
using Xunit;

namespace GalreTo.Tests.Web
{
    /// <summary>Echoes the path it is reached under.</summary>
    public class PathEchoHandler : IHttpHandler
    {
        public bool IsReusable { get { return false; } }

        public void ProcessRequest(HttpContext context)
        {
            // FilePath is the path after any rewriting by the module, so the echoed text shows
            // what the handler was actually reached under.
            context.Response.Write("path=" + context.Request.FilePath);
        }
    }

    public class WssEmulatorTests
    {
        /// <summary>
        /// Runs the module on every request and maps echo.ashx, for any verb, to PathEchoHandler.
        /// </summary>
        private const string Config = "<system.web><httpModules><add name=\"wss\" type=\"GalreTo.Runtime.Web.WssEmulator, GalreTo.Runtime.Web\"/></httpModules>"
            + "<httpHandlers><add verb=\"*\" path=\"echo.ashx\" type=\"GalreTo.Tests.Web.PathEchoHandler, GalreTo.Tests\"/></httpHandlers></system.web>";

        [Fact]
        public void OfficeProbesGetDavHeadersAndVtiBinPathsAreRewritten()
        {
            AspNetHost host = AspNetHost.Create(Config);

            AspNetHost.Reply options = host.Send("OPTIONS", "echo.ashx", "", "Microsoft Office Protocol Discovery");
            Assert.Equal("MS-FP/4.0,DAV", options.Headers["MS-Author-Via"]);
            Assert.Equal("1,2", options.Headers["DAV"]);
            // No "path=" in the body means the module answered the probe itself and the handler
            // never ran.
            Assert.DoesNotContain("path=", options.Text);

            // Another client's OPTIONS is not answered by the module.
            Assert.False(host.Send("OPTIONS", "echo.ashx", "", "curl").Headers.ContainsKey("MS-Author-Via"));

            // The request path starts with _vti_bin, but the handler reports /echo.ashx, so the
            // module dropped that prefix.
            Assert.Equal("path=/echo.ashx", host.Send("GET", "_vti_bin/echo.ashx", "", "curl").Text);
        }
    }
}
