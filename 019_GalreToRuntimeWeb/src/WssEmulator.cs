/*
 * HTTP module that answers some Office and WebDAV client probes early and otherwise strips
 * "/_vti_bin" from request URLs. Init hooks BeginRequest, so every request meets the checks in
 * order. Matching OPTIONS, HEAD and PROPFIND requests end the response at once, and other requests
 * go on to the URL rewrite.
 */
namespace GalreTo.Runtime.Web
{
   using System;
   using System.Web;

   public class WssEmulator : IHttpModule
   {
      public void Dispose()
      {
      }

      public void Init(HttpApplication context)
      {
         context.BeginRequest += BeginRequest;
      }

      private void BeginRequest(object sender, EventArgs args)
      {
         HttpApplication httpApplication = (HttpApplication)sender;

         // for office integration:
         if (httpApplication.Request.HttpMethod == @"OPTIONS")
         {
            // The exact match handles a null UserAgent. The prefix tests need the null guard
            // because StartsWith can't be called on null.
            if (httpApplication.Request.UserAgent == @"Microsoft Office Protocol Discovery" ||
               (httpApplication.Request.UserAgent != null && httpApplication.Request.UserAgent.StartsWith(@"Microsoft-WebDAV-MiniRedir")) ||
               (httpApplication.Request.UserAgent != null && httpApplication.Request.UserAgent.StartsWith(@"Microsoft Office Excel")))
            {
               // Capability headers that list WebDAV support and the allowed methods; no body is
               // written before End.
               httpApplication.Response.Headers.Add(@"MicrosoftSharePointTeamServices", @"12.0.0.6219");
               httpApplication.Response.Headers.Add(@"MS-Author-Via", @"MS-FP/4.0,DAV");
               httpApplication.Response.Headers.Add(@"Public-Extension", @"http://schemas.microsoft.com/repl-2");
               httpApplication.Response.Headers.Add(@"DAV", @"1,2");
               httpApplication.Response.Headers.Add(@"Allow", @"GET, POST, OPTIONS, HEAD, MKCOL, PUT, PROPFIND, PROPPATCH, DELETE, MOVE, COPY, GETLIB, LOCK, UNLOCK");
               httpApplication.Response.Headers.Add(@"DocumentManagementServer", @"Properties Schema;Source Control;Version History;");
               httpApplication.Response.Headers.Add(@"X-MSDAVEXT", @"1");
               httpApplication.Response.Headers.Add(@"Accept-Ranges", @"none");
               // Ends the request here; the return keeps the later checks and the rewrite from
               // running.
               httpApplication.Response.End();
               return;
            }
         }

         // Office Discovery

         if (httpApplication.Request.HttpMethod == @"HEAD")
         {
            // Only this exact user agent gets an empty reply; other HEAD requests go on.
            if (httpApplication.Request.UserAgent == @"Microsoft Office Existence Discovery")
            {
               httpApplication.Response.End();
               return;
            }
         }

         // Redirector Filesystem;

         if (httpApplication.Request.HttpMethod == @"PROPFIND")
         {
            if (httpApplication.Request.UserAgent != null && httpApplication.Request.UserAgent.StartsWith(@"Microsoft-WebDAV-MiniRedir"))
            {
               httpApplication.Response.End();
               return;
            }
         }

         string rawUrl = httpApplication.Request.RawUrl;
         if (rawUrl.IndexOf("/_vti_bin") >= 0)
         {
            // Replace removes every occurrence: "/app/_vti_bin/lists.asmx" becomes
            // "/app/lists.asmx", and a bare "/_vti_bin" empties to "" and then becomes "/".
            rawUrl = rawUrl.Replace("/_vti_bin", string.Empty);
            if (rawUrl.Length == 0)
            {
               rawUrl = @"/";
            }

            // Passing false leaves client paths unrebased; any query string in RawUrl stays in the
            // new path.
            httpApplication.Context.RewritePath(rawUrl, false);
         }
      }
   }
}
