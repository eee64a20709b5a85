using System;
using System.Net;
using System.Web;

namespace GalreTo.Runtime.Web.Utilities
{
    /// <summary>
    /// Ends a response with an HTTP error status.
    /// </summary>
    public static class HttpErrors
    {
        public static void ResponseWrite(HttpContext context, bool useHttpErrors, HttpStatusCode code)
        {
            ResponseWrite(context, useHttpErrors, code, null);
        }

        /// <summary>
        /// Sets the status; with useHttpErrors, an HttpException carries it to the site's custom error pages instead.
        /// </summary>
        public static void ResponseWrite(HttpContext context, bool useHttpErrors, HttpStatusCode code, string message)
        {
            if (context == null)
                throw new ArgumentNullException("context");

            // 304 has no body and no error page.
            if (useHttpErrors && code != HttpStatusCode.NotModified)
                throw new HttpException((int)code, message ?? code.ToString());

            context.Response.Clear();
            context.Response.StatusCode = (int)code;
            if (message != null)
            {
                context.Response.StatusDescription = message;
            }
            context.Response.End();
        }
    }
}
