/*
 * Runs an ASP.NET site inside the test process so that pages and handlers can be requested without
 * a web server. Create first removes old site folders and builds a fresh one, holding the test
 * output's assemblies, a web.config and any page files. It then asks ApplicationHost for an
 * instance of this class in a new application domain. Because the class is a MarshalByRefObject,
 * Send runs inside that web domain. Send passes a custom SimpleWorkerRequest to the runtime, which
 * records status, headers and body bytes. The result comes back as a serializable Reply copied to
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace GalreTo.Tests.Web
{
    /// <summary>
    /// An in-process ASP.NET site (Mono's System.Web) in a temporary folder; its bin holds the test output's assemblies.
    /// </summary>
    public sealed class AspNetHost : MarshalByRefObject
    {
        public static AspNetHost Create(string webConfig, params string[] files)
        {
            // Sites of earlier runs go; ApplicationHost keeps a site's folder in use while its process lives.
            foreach (string old in Directory.GetDirectories(Path.GetTempPath(), "gt-web-*"))
            {
                // Only folders more than an hour old are removed, so a folder that another run
                // made recently is left alone.
                if (Directory.GetCreationTimeUtc(old) < DateTime.UtcNow.AddHours(-1))
                {
                    // A folder that is still locked or denied stays in place and is tried again by
                    // a later run.
                    try { Directory.Delete(old, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                }
            }
            // The "N" format gives 32 hex digits without dashes, so every site gets its own folder
            // that still matches the gt-web-* pattern above.
            string dir = Path.Combine(Path.GetTempPath(), "gt-web-" + Guid.NewGuid().ToString("N"));
            string bin = Path.Combine(dir, "bin");
            Directory.CreateDirectory(bin);
            // Copies every DLL beside the test assembly into bin, so that type names in web.config
            // such as "GalreTo.Tests.Web.MemoryBlobHandler, GalreTo.Tests" load inside the web
            // domain.
            foreach (string dll in Directory.GetFiles(Path.GetDirectoryName(typeof(AspNetHost).Assembly.Location), "*.dll"))
            {
                File.Copy(dll, Path.Combine(bin, Path.GetFileName(dll)));
            }
            // webConfig becomes the inner XML of the configuration element, so callers pass whole
            // section fragments such as a system.web element.
            File.WriteAllText(Path.Combine(dir, "web.config"), "<?xml version=\"1.0\"?><configuration>" + webConfig + "</configuration>");
            // files holds name and content pairs; with three items only the first pair is written,
            // because at i = 2 the test 3 < 3 fails.
            for (int i = 0; i + 1 < files.Length; i += 2)
            {
                File.WriteAllText(Path.Combine(dir, files[i]), files[i + 1]);
            }
            // Mono reads "/path?query" as an absolute file URI unless told to behave as .NET (the handler parses RawUrl).
            // Uri reads the variable once per domain: touch it here first so only the web domain behaves as .NET.
            GC.KeepAlive(new Uri("/", UriKind.RelativeOrAbsolute));
            Environment.SetEnvironmentVariable("MONO_URI_DOTNETRELATIVEORABSOLUTE", "true");
            // The virtual root is "/" and the physical root is the new folder; the returned object
            // is a proxy into the web domain.
            return (AspNetHost)ApplicationHost.CreateApplicationHost(typeof(AspNetHost), "/", dir);
        }

        /// <summary>
        /// Returning null gives the proxy no lease, so it stays usable however long a test holds it
        /// between calls.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// page is relative to the site root and query comes without its leading '?'; a null
        /// userAgent is handed to the runtime as the User-Agent header value.
        /// </summary>
        public Reply Send(string verb, string page, string query, string userAgent)
        {
            using (StringWriter writer = new StringWriter())
            {
                Request request = new Request(page, query, writer, verb, userAgent);
                try
                {
                    HttpRuntime.ProcessRequest(request);
                    // ProcessRequest can return before the request finishes, so the call waits for
                    // EndOfRequest to set Ended. After 30 seconds it goes on with whatever the
                    // reply holds.
                    request.Ended.WaitOne(30000);
                }
                catch (ThreadAbortException)
                {
                    // Response.End aborts the request's thread, here the caller's.
                    Thread.ResetAbort();
                }
                // Text holds what the runtime wrote through the request's text writer, read only
                // after processing has ended or timed out.
                request.Reply.Text = writer.ToString();
                return request.Reply;
            }
        }

        /// <summary>
        /// Serializable makes the reply cross back to the test's domain as a copy rather than as a
        /// proxy.
        /// </summary>
        [Serializable]
        public sealed class Reply
        {
            public int Status;
            /// <summary>
            /// Case-insensitive keys let tests look up "Content-Type" whatever casing the runtime
            /// uses for the header name.
            /// </summary>
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public string Text;
            /// <summary>
            /// The body stays empty until a send method writes to it, so a reply without a body has
            /// a length of zero.
            /// </summary>
            public byte[] Bytes = new byte[0];
        }

        private sealed class Request : SimpleWorkerRequest
        {
            private readonly string _verb;
            private readonly string _userAgent;
            /// <summary>
            /// Gathers every body chunk in order; after each write Reply.Bytes is replaced with a
            /// copy of everything received so far.
            /// </summary>
            private readonly MemoryStream _bytes = new MemoryStream();
            public readonly Reply Reply = new Reply();
            public readonly ManualResetEvent Ended = new ManualResetEvent(false);

            public Request(string page, string query, TextWriter output, string verb, string userAgent) : base(page, query, output)
            {
                _verb = verb;
                _userAgent = userAgent;
            }

            public override string GetHttpVerbName()
            {
                return _verb;
            }

            public override string GetKnownRequestHeader(int index)
            {
                // Only the User-Agent slot is overridden; every other known header comes from the
                // base request.
                return index == HeaderUserAgent ? _userAgent : base.GetKnownRequestHeader(index);
            }

            public override void SendStatus(int statusCode, string statusDescription)
            {
                Reply.Status = statusCode;
            }

            public override void SendKnownResponseHeader(int index, string value)
            {
                // The header index is turned into its name, such as Content-Type, and a later
                // value for the same header replaces the earlier one.
                Reply.Headers[GetKnownResponseHeaderName(index)] = value;
            }

            public override void SendUnknownResponseHeader(string name, string value)
            {
                Reply.Headers[name] = value;
            }

            public override void EndOfRequest()
            {
                base.EndOfRequest();
                // Ended is set only after the base has finished its own end-of-request work, which
                // releases the wait in Send.
                Ended.Set();
            }

            public override void SendResponseFromFile(string filename, long offset, long length)
            {
                byte[] data = File.ReadAllBytes(filename);
                // A negative length means "to the end of the file": for a 10-byte file with offset
                // 2 and length -1, eight bytes are appended. File bodies are not passed to the
                // base, so they show up in Bytes only.
                _bytes.Write(data, (int)offset, length < 0 ? data.Length - (int)offset : (int)length);
                Reply.Bytes = _bytes.ToArray();
            }

            public override void SendResponseFromMemory(byte[] data, int length)
            {
                _bytes.Write(data, 0, length);
                Reply.Bytes = _bytes.ToArray();
                // The chunk is also handed to the base, which writes to the text writer given in
                // the constructor.
                base.SendResponseFromMemory(data, length);
            }
        }
    }
}
