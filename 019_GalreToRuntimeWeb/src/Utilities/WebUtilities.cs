/*
 * Gathers static helpers for ASP.NET Web Forms code: download response headers, reading the
 * postback event target and argument, choosing a culture from the Accept-Language header, mailing
 * error reports, resolving app-relative URLs, finding controls up and down the control tree,
 * reading and writing a control's displayed value, inheriting attribute values from ancestor
 * controls, and mapping flags enums to list selections. The helpers that read HttpContext.Current
 * check it for null first, then skip that step or return a first candidate, null or -1, so they
 * can run outside a request. Several methods come in mirrored pairs: SaveSelection and
 * RestoreSelection, SetText and GetText, GetFlagsEnumValue and SetFlagsEnumValue, and the two
 * Select overloads, whose argument order picks the direction of the copy. The culture,
 * control-search and attribute methods layer thin overloads over one worker each.
 */
namespace GalreTo.Runtime.Web.Utilities
{
    using GalreTo.Runtime.Utilities;
    using System;
    using System.Collections;
    using System.CodeDom.Compiler;
    using System.Configuration;
    using System.Web.UI.HtmlControls;
    using System.Web;
    using System.Web.UI.WebControls;
    using System.Web.UI;
    using System.Net.Mail;
    using System.Xml.XPath;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;
    using System.Text;
    using System.Security.Cryptography;
    using GalreTo.Runtime;

    public sealed class WebUtilities
    {
        /// <summary>
        /// The private constructor keeps this holder of static helpers from being instantiated.
        /// </summary>
        private WebUtilities()
        {
        }

        /// <summary>
        /// Adds a Content-Disposition header of the form disposition; filename="name". For
        /// disposition attachment and file name report 1.pdf, a request from a browser reported as
        /// IE gets attachment; filename="report%201.pdf", and any other browser, or no current
        /// HttpContext, gets attachment; filename="report 1.pdf". Only response is checked for
        /// null; the browser test reads HttpContext.Current, not the response.
        /// </summary>
        public static void AddContentDispositionHeader(HttpResponse response, string disposition, string fileName)
        {
            if (response == null)
            {
                throw new ArgumentNullException("response");
            }

            StringBuilder sb = new StringBuilder(disposition + "; filename=\"");

            string fileNameToSend;

            // Without a current request there is no browser to test, so the name goes out
            // unencoded.
            if (HttpContext.Current != null)
            {
                if (String.Compare(HttpContext.Current.Request.Browser.Browser, "IE", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // we encode the filename only if it's IE because with other browser (like Firefox), this would cause the filename to be badly interpreted (with + sign sent instead of space).
                    fileNameToSend = HttpUtility.UrlPathEncode(fileName);
                }
                else
                {
                    fileNameToSend = fileName;
                }
            }
            else
            {
                fileNameToSend = fileName;
            }

            sb.Append(fileNameToSend);
            sb.Append("\"");

            response.AddHeader("Content-Disposition", sb.ToString());
        }

        /// <summary>
        /// Builds the same header as the HttpResponse overload, but the browser check and the
        /// response both come from the given context, so it does not depend on HttpContext.Current.
        /// </summary>
        public static void AddContentDispositionHeader(HttpContext context, string disposition, string fileName)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            StringBuilder sb = new StringBuilder(disposition + "; filename=\"");

            string fileNameToSend;

            if (String.Compare(context.Request.Browser.Browser, "IE", StringComparison.OrdinalIgnoreCase) == 0)
            {
                // we encode the filename only if it's IE because with other browser (like Firefox), this would cause the filename to be badly interpreted (with + sign sent instead of space).
                fileNameToSend = HttpUtility.UrlPathEncode(fileName);
            }
            else
            {
                fileNameToSend = fileName;
            }

            sb.Append(fileNameToSend);
            sb.Append("\"");

            context.Response.AddHeader("Content-Disposition", sb.ToString());
        }

        /// <summary>
        /// Returns the __EVENTTARGET value that ASP.NET postback script posts to name the control
        /// raising the event. It is read through the Request indexer, which searches query string,
        /// form, cookies and server variables. Returns null outside a request or when the value is
        /// absent.
        /// </summary>
        public static string GetCommandTarget()
        {
            if (HttpContext.Current == null)
            {
                return null;
            }

            string target = HttpContext.Current.Request["__EVENTTARGET"];
            if (target == null)
            {
                return null;
            }

            return target;
        }

        /// <summary>
        /// Splits __EVENTARGUMENT at its first '$' and returns the part before it, so Sort$Name$Asc
        /// gives Sort. Without a '$' the whole argument comes back, and GetCommandName and
        /// GetCommandArguments then return the same string.
        /// </summary>
        public static string GetCommandName()
        {
            if (HttpContext.Current == null)
            {
                return null;
            }

            string command = HttpContext.Current.Request["__EVENTARGUMENT"];
            if (command == null)
            {
                return null;
            }

            int index = command.IndexOf('$');
            if (index >= 0)
            {
                return command.Substring(0, index);
            }

            return command;
        }

        /// <summary>
        /// Counterpart of GetCommandName: returns everything after the first '$', so Sort$Name$Asc
        /// gives Name$Asc and Sort$ gives an empty string. With no '$' it returns the whole
        /// argument rather than null or empty.
        /// </summary>
        public static string GetCommandArguments()
        {
            if (HttpContext.Current == null)
            {
                return null;
            }

            string command = HttpContext.Current.Request["__EVENTARGUMENT"];
            if (command == null)
            {
                return null;
            }

            int index = command.IndexOf('$');
            if (index >= 0)
            {
                return command.Substring(index + 1);
            }

            return command;
        }

        /// <summary>
        /// Builds name/value pairs describing the request and host. They are every server variable
        /// except the ALL_ aggregates, prefixed WEB_, then runtime and environment values, then
        /// ASP.NET process-model metrics. The list is sorted by name before it is returned.
        /// </summary>
        public static Pair<string, string>[] GetSystemInformation()
        {
            List<Pair<string, string>> list = new List<Pair<string, string>>();

            if (HttpContext.Current != null)
            {
                foreach (string key in HttpContext.Current.Request.ServerVariables)
                {
                    // Aggregate variables such as ALL_HTTP and ALL_RAW repeat the individual
                    // headers as one block; this prefix check drops them regardless of case.
                    if (!key.StartsWith("ALL_", StringComparison.OrdinalIgnoreCase))
                    {
                        list.Add(new Pair<string, string>("WEB_" + key, HttpContext.Current.Request.ServerVariables[key]));
                    }
                }
            }

            // These entries are added whether or not a request exists, so the returned array is
            // never empty.
            list.Add(new Pair<string, string>("GALRETO_VERSION", GalreToContext.GalreToVersion));
            list.Add(new Pair<string, string>("ENVIRONMENT_OS_VERSION", Environment.OSVersion.ToString()));
            list.Add(new Pair<string, string>("ENVIRONMENT_PROCESSOR_COUNT", Environment.ProcessorCount.ToString()));
            list.Add(new Pair<string, string>("ENVIRONMENT_USER", Environment.UserDomainName + "\\" + Environment.UserName));
            list.Add(new Pair<string, string>("ENVIRONMENT_CLR_VERSION", Environment.Version.ToString()));
            list.Add(new Pair<string, string>("ENVIRONMENT_BITNESS", GalreToContext.BitnessDescription));

            // Any exception from reading the process metrics becomes a single PROCESS_METRICS
            // entry carrying its message, so the rest of the report is still returned.
            try
            {
                ProcessInfo processInfo = ProcessModelInfo.GetCurrentProcessInfo();
                list.Add(new Pair<string, string>("PROCESS_AGE", processInfo.Age.ToString()));
                list.Add(new Pair<string, string>("PROCESS_PEAK_MEMORY_USED", processInfo.PeakMemoryUsed.ToString()));
                list.Add(new Pair<string, string>("PROCESS_PROCESS_ID", processInfo.ProcessID.ToString()));
                list.Add(new Pair<string, string>("PROCESS_REQUEST_COUNT", processInfo.RequestCount.ToString()));
                list.Add(new Pair<string, string>("PROCESS_START_TIME", processInfo.StartTime.ToString()));
                list.Add(new Pair<string, string>("PROCESS_STATUS", processInfo.Status.ToString()));
            }
            catch (Exception ex)
            {
                list.Add(new Pair<string, string>("PROCESS_METRICS", "Cannot get process information. " + ex.Message));
            }

            // SysInfoComparer orders by key with String.CompareTo, a culture-sensitive comparison,
            // so ENVIRONMENT_ entries come ahead of GALRETO_, PROCESS_ and WEB_ ones.
            list.Sort(new SysInfoComparer());
            return list.ToArray();
        }

        /// <summary>
        /// Orders pairs by their First value only and ignores Second. List.Sort is not stable, so
        /// pairs with equal keys keep no defined relative order.
        /// </summary>
        private class SysInfoComparer : IComparer<Pair<string, string>>
        {
            public int Compare(Pair<string, string> x, Pair<string, string> y)
            {
                return x.First.CompareTo(y.First);
            }
        }

        /// <summary>
        /// Resolves a preferred LCID through GetClientBrowserLcid and wraps it in a new
        /// CultureInfo. The -1 that means no match becomes null.
        /// </summary>
        public static CultureInfo GetClientBrowserCulture(params int[] availableLcids)
        {
            int lcid = GetClientBrowserLcid(availableLcids);
            if (lcid < 0)
            {
                return null;
            }

            return new CultureInfo(lcid);
        }

        /// <summary>
        /// Does the same as the int overload, with the candidates taken from each Country's LCID.
        /// </summary>
        public static CultureInfo GetClientBrowserCulture(params Country[] countries)
        {
            int lcid = GetClientBrowserLcid(countries);
            if (lcid < 0)
            {
                return null;
            }

            return new CultureInfo(lcid);
        }

        /// <summary>
        /// Converts the countries to their LCIDs and defers to the int overload. Null or empty
        /// means no restriction and is passed on as a null array, so any browser culture can be
        /// returned.
        /// </summary>
        public static int GetClientBrowserLcid(params Country[] countries)
        {
            if (countries == null || countries.Length == 0)
            {
                return GetClientBrowserLcid((int[])null);
            }

            int[] lcids = new int[countries.Length];
            for (int i = 0; i < countries.Length; i++)
            {
                lcids[i] = countries[i].LCID;
            }

            return GetClientBrowserLcid(lcids);
        }

        /// <summary>
        /// Reads the Accept-Language header of the current request. Without a request it returns
        /// the first candidate, or -1 when there are none, which is the same fallback the header
        /// overload uses for a missing header.
        /// </summary>
        public static int GetClientBrowserLcid(params int[] availableLcids)
        {
            if (HttpContext.Current == null)
            {
                // return first
                if (availableLcids != null && availableLcids.Length > 0)
                {
                    return availableLcids[0];
                }
                return -1;
            }

            return GetClientBrowserLcid(HttpContext.Current.Request.Headers["Accept-Language"], availableLcids);
        }

        /// <summary>
        /// Walks the parsed Accept-Language entries, after ExpandToParents, in collection order and
        /// returns the first candidate LCID that matches. For each entry it tries, in turn, an
        /// exact LCID match, a match on the entry's parent culture, and a candidate whose own
        /// parent is the entry's culture. With no candidates the first entry's LCID wins. If
        /// nothing matches, or the parsed collection is empty, it returns -1.
        /// </summary>
        public static int GetClientBrowserLcid(string acceptLanguageHeader, params int[] availableLcids)
        {
            // A missing header means the client stated no preference, so the first candidate is
            // taken as the default.
            if (acceptLanguageHeader == null)
            {
                // return first
                if (availableLcids != null && availableLcids.Length > 0)
                {
                    return availableLcids[0];
                }
                return -1;
            }

            QualifiedCultureInfoCollection c = QualifiedCultureInfo.ParseAcceptLanguageHeader(acceptLanguageHeader);
            c.ExpandToParents();

            foreach (QualifiedCultureInfo qci in c)
            {
                // if availableLcids provided. we check if lcid is found
                if (availableLcids == null || availableLcids.Length == 0)
                {
                    return qci.Culture.LCID;
                }

                foreach (int lcid in availableLcids)
                {
                    // check culture
                    if (lcid == qci.Culture.LCID)
                    {
                        return lcid;
                    }
                }

                // check also invariant of culture
                if (qci.Culture.Parent.LCID != CultureInfo.InvariantCulture.LCID)
                {
                    foreach (int lcid in availableLcids)
                    {
                        if (lcid == qci.Culture.Parent.LCID)
                        {
                            return lcid;
                        }
                    }
                }

                // check any invariant
                foreach (int lcid in availableLcids)
                {
                    CultureInfo available = new CultureInfo(lcid);
                    if (available.Parent.LCID != CultureInfo.InvariantCulture.LCID && available.Parent.LCID == qci.Culture.LCID)
                    {
                        return lcid;
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// CultureInfo counterpart of the LCID lookup, with the same fallbacks when there is no
        /// request. It returns the caller's own instance from availableCultures rather than a new
        /// one.
        /// </summary>
        public static CultureInfo GetClientBrowserCulture(params CultureInfo[] availableCultures)
        {
            if (HttpContext.Current == null)
            {
                // return first
                if (availableCultures != null && availableCultures.Length > 0)
                {
                    return availableCultures[0];
                }
                return null;
            }

            return GetClientBrowserCulture(HttpContext.Current.Request.Headers["Accept-Language"], availableCultures);
        }

        /// <summary>
        /// Runs the same three-step match as the LCID version for each Accept-Language entry. The
        /// third step reads each candidate's Parent directly instead of constructing a CultureInfo
        /// from an LCID. Returns null when nothing matches.
        /// </summary>
        public static CultureInfo GetClientBrowserCulture(string acceptLanguageHeader, params CultureInfo[] availableCultures)
        {
            if (acceptLanguageHeader == null)
            {
                // return first
                if (availableCultures != null && availableCultures.Length > 0)
                {
                    return availableCultures[0];
                }
                return null;
            }

            QualifiedCultureInfoCollection c = QualifiedCultureInfo.ParseAcceptLanguageHeader(acceptLanguageHeader);
            c.ExpandToParents();

            foreach (QualifiedCultureInfo qci in c)
            {
                // if availableCultures provided. we check if culture is found
                if (availableCultures == null || availableCultures.Length == 0)
                {
                    return qci.Culture;
                }

                foreach (CultureInfo culture in availableCultures)
                {
                    // check culture
                    if (culture.LCID == qci.Culture.LCID)
                    {
                        return culture;
                    }
                }

                // check also invariant of culture
                if (qci.Culture.Parent.LCID != CultureInfo.InvariantCulture.LCID)
                {
                    foreach (CultureInfo culture in availableCultures)
                    {
                        if (culture.LCID == qci.Culture.Parent.LCID)
                        {
                            return culture;
                        }
                    }
                }

                // check any invariant
                foreach (CultureInfo culture in availableCultures)
                {
                    if (culture.Parent.LCID != CultureInfo.InvariantCulture.LCID && culture.Parent.LCID == qci.Culture.LCID)
                    {
                        return culture;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Mails a report of the application's last server error, with no HTTP status codes
        /// filtered.
        /// </summary>
        public static void SendErrorMessage(HttpApplication application, string to, Exception configurationException)
        {
            SendErrorMessage(application, to, configurationException, null);
        }

        /// <summary>
        /// Sends an error by mail.
        /// </summary>
        /// <param name="application">The HTTP application.</param>
        /// <param name="to">Email address where error should be sent.</param>
        /// <param name="configurationException">Optional configuration exception.</param>
        /// <param name="filterCodes">A comma-separated list of HTTP errors which should not be mailed.</param>
        public static void SendErrorMessage(HttpApplication application, string to, Exception configurationException, string filterCodes)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            // An empty recipient turns error mailing off: the method returns before reading the
            // error or building anything.
            if (String.IsNullOrEmpty(to))
            {
                return;
            }

            // Everything that builds and sends the mail is inside this try. A failure is written
            // to the event log and then rethrown, so the caller still sees it.
            try
            {
                StringBuilder body;

                // Body sections are appended in order: the optional configuration exception, the
                // last server error, then a table of server variables.
                if (configurationException != null)
                {
                    body = new StringBuilder("<h1>Server Configuration Error in '" + HttpRuntime.AppDomainAppPath + "' Application." +
                        "<hr width=100% size=1 color=silver></h1>" +
                        "<table width=100% bgcolor=#ffffcc>" +
                        "<tr>" +
                        "<td>" +
                        "<code><pre>");
                    body.Append(configurationException.ToString());
                    body.Append("</pre></code></td></tr></table>");
                }
                else
                {
                    body = new StringBuilder();
                }

                // Server.GetLastError gives the error recorded for the current request, or null
                // when none is recorded; in that case the mail holds only the configuration parts.
                Exception exception = application.Server.GetLastError();

                HttpException httpException = exception as HttpException;
                if (httpException != null)
                {
                    // The status code is compared as text against the split filter list. With
                    // filterCodes 404 and a 404 HttpException the method returns without sending
                    // anything. Exceptions that are not HttpException are never filtered.
                    if (filterCodes != null)
                    {
                        // we check if error is not to be filtered
                        ArrayList l = ConvertUtilities.SplitToList(filterCodes, ',');
                        if (l.Count > 0)
                        {
                            if (l.IndexOf(httpException.GetHttpCode().ToString()) >= 0)
                            {
                                return; // the error is filtered
                            }
                        }
                    }

                    // GetHtmlErrorMessage supplies the ASP.NET HTML error page text for this
                    // exception, which goes in place of the generic Server Error block.
                    body.Append(httpException.GetHtmlErrorMessage());
                }
                else if (exception != null)
                {
                    body.Append("<h1>Server Error.<hr width=100% size=1 color=silver></h1>" +
                        "<table width=100% bgcolor=#ffffcc>" +
                        "<tr>" +
                        "<td>" +
                        "<code><pre>");
                    body.Append(exception.ToString());
                    body.Append("</pre></code></td></tr></table>");
                }

                body.Append("<h1>Configuration" +
                    "<hr width=100% size=1 color=silver>" +
                    "</h1>" +
                    "<table border=1 width=100%>");

                // Reading Request throws HttpException when the application has no current
                // request. The catch then writes rows of HttpRuntime application identity values
                // instead of the variable table.
                try
                {
                    foreach (string var in application.Request.ServerVariables)
                    {
                        // Skips the ALL_ aggregates, with a case-sensitive prefix test here, and
                        // empty values. A variable whose name contains password in any case is
                        // masked, and every other value is HTML-encoded because the body is sent
                        // as HTML.
                        if (!var.StartsWith("ALL_") && !String.IsNullOrEmpty(application.Request.ServerVariables[var]))
                        {
                            body.Append("<tr>" +
                                "<td>");
                            body.Append(var);
                            body.Append("</td>" +
                                "<td>");

                            if (var.IndexOf("password", StringComparison.CurrentCultureIgnoreCase) >= 0)
                            {
                                body.Append("**** removed ****");
                            }
                            else
                            {
                                body.Append(HttpUtility.HtmlEncode(application.Request.ServerVariables[var]));
                            }
                            body.Append("</td>" +
                                "</tr>");
                        }
                    }
                }
                catch (HttpException)
                {
                    body.Append("<tr><td>App Domain App Id</td><td>" + HttpRuntime.AppDomainAppId + "</td></tr>");
                    body.Append("<tr><td>App Domain App Path</td><td>" + HttpRuntime.AppDomainAppPath + "</td></tr>");
                    body.Append("<tr><td>App Domain App Virtual Path</td><td>" + HttpRuntime.AppDomainAppVirtualPath + "</td></tr>");
                    body.Append("<tr><td>Using Integrated Pipeline</td><td>" + HttpRuntime.UsingIntegratedPipeline + "</td></tr>");
                }

                body.Append("</table>");

                // The subject always names the machine. The scheme, host and port are added only
                // when the request can be read.
                MailMessage msg = new MailMessage();
                msg.IsBodyHtml = true;
                msg.To.Add(to);
                msg.Subject = "Web Error. Machine '" + Environment.MachineName + "'";

                try
                {
                    // if this code is used at application startup, accessing the context request will raise an exception
                    msg.Subject += ", '" + application.Request.Url.Scheme + "://" + application.Request.Url.Host + ":" + application.Request.Url.Port + "'";
                }
                catch (HttpException)
                {
                    // nothing
                }

                msg.Body = body.ToString();

                // The parameterless SmtpClient takes host, port and credentials from the
                // application's system.net mailSettings configuration, and Send throws when no
                // host is configured.
                SmtpClient smtp = new SmtpClient();
                smtp.Send(msg);
            }
            catch (Exception ex)
            {
                string str = "An error occurred trying to send a mail to '" + to + "': " + ex.ToString();
                // Logs under the event source Application with a fixed event id, then throw;
                // rethrows the original exception with its stack trace intact.
                EventLog.WriteEntry("Application", str, EventLogEntryType.Error, 1968);
                throw;
            }
        }

        /// <summary>
        /// Mails a report for an exception the caller already holds, with no configuration section.
        /// </summary>
        public static void SendErrorMessage(Page page, string to, Exception exception)
        {
            SendErrorMessage(page, to, exception, null);
        }

        /// <summary>
        /// Unlike the HttpApplication overload, the exception is passed in rather than read from
        /// Server.GetLastError, it is required, and no status-code filtering applies. The
        /// configuration section, recipient handling, server-variable table, subject and failure
        /// logging follow the same steps.
        /// </summary>
        public static void SendErrorMessage(Page page, string to, Exception exception, Exception configurationException)
        {
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }

            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            if (String.IsNullOrEmpty(to))
            {
                return;
            }

            try
            {
                StringBuilder body;

                if (configurationException != null)
                {
                    body = new StringBuilder("<h1>Server Configuration Error in '" + HttpRuntime.AppDomainAppPath + "' Application." +
                        "<hr width=100% size=1 color=silver></h1>" +
                        "<table width=100% bgcolor=#ffffcc>" +
                        "<tr>" +
                        "<td>" +
                        "<code><pre>");
                    body.Append(configurationException.ToString());
                    body.Append("</pre></code></td></tr></table>");
                }
                else
                {
                    body = new StringBuilder();
                }

                body.Append("<h1>Server Error.<hr width=100% size=1 color=silver></h1>" +
                    "<table width=100% bgcolor=#ffffcc>" +
                    "<tr>" +
                    "<td>" +
                    "<code><pre>");
                body.Append(exception.ToString());
                body.Append("</pre></code></td></tr></table>");

                body.Append("<h1>Configuration" +
                    "<hr width=100% size=1 color=silver>" +
                    "</h1>" +
                    "<table border=1 width=100%>");

                // When the page has no readable request this throws HttpException, and the
                // HttpRuntime rows replace the variable table.
                try
                {
                    foreach (string var in page.Request.ServerVariables)
                    {
                        if (!var.StartsWith("ALL_") && !String.IsNullOrEmpty(page.Request.ServerVariables[var]))
                        {
                            body.Append("<tr>" +
                                "<td>");
                            body.Append(var);
                            body.Append("</td>" +
                                "<td>");

                            if (var.IndexOf("password", StringComparison.CurrentCultureIgnoreCase) >= 0)
                            {
                                body.Append("**** removed ****");
                            }
                            else
                            {
                                body.Append(HttpUtility.HtmlEncode(page.Request.ServerVariables[var]));
                            }
                            body.Append("</td>" +
                                "</tr>");
                        }
                    }
                }
                catch (HttpException)
                {
                    body.Append("<tr><td>App Domain App Id</td><td>" + HttpRuntime.AppDomainAppId + "</td></tr>");
                    body.Append("<tr><td>App Domain App Path</td><td>" + HttpRuntime.AppDomainAppPath + "</td></tr>");
                    body.Append("<tr><td>App Domain App Virtual Path</td><td>" + HttpRuntime.AppDomainAppVirtualPath + "</td></tr>");
                    body.Append("<tr><td>Using Integrated Pipeline</td><td>" + HttpRuntime.UsingIntegratedPipeline + "</td></tr>");
                }

                body.Append("</table>");

                MailMessage msg = new MailMessage();
                msg.IsBodyHtml = true;
                msg.To.Add(to);
                msg.Subject = "Web Error. Machine '" + Environment.MachineName + "'";

                try
                {
                    // if this code is used at application startup, accessing the context request will raise an exception
                    msg.Subject += ", '" + page.Request.Url.Scheme + "://" + page.Request.Url.Host + ":" + page.Request.Url.Port + "'";
                }
                catch (HttpException)
                {
                    // nothing
                }

                msg.Body = body.ToString();

                SmtpClient smtp = new SmtpClient();
                smtp.Send(msg);
            }
            catch (Exception ex)
            {
                string str = "An error occurred trying to send a mail to '" + to + "': " + ex.ToString();
                EventLog.WriteEntry("Application", str, EventLogEntryType.Error, 1968);
                throw;
            }
        }

        /// <summary>
        /// Rewrites an app-relative URL, one starting with ~, into one relative to the page, or
        /// relative to the current request's path when no page is given. For page
        /// ~/admin/users.aspx and url ~/images/a.png the result is ../images/a.png. Other URLs, and
        /// ~ URLs with neither a page nor a request, are returned as Nullify left them.
        /// </summary>
        public static string NormalizeUrl(Page page, string url)
        {
            // When ConvertUtilities.Nullify yields null, that null is returned as the result.
            url = ConvertUtilities.Nullify(url, true);
            if (url == null)
            {
                return url;
            }

            if (!url.StartsWith("~"))
            {
                return url;
            }

            if (page != null)
            {
                return VirtualPathUtility.MakeRelative(page.AppRelativeVirtualPath, url);
            }

            if (HttpContext.Current == null)
            {
                return url;
            }

            return VirtualPathUtility.MakeRelative(HttpContext.Current.Request.AppRelativeCurrentExecutionFilePath, url);
        }

        /// <summary>
        /// Captures the Value of each selected item in list order, so the selection can be
        /// reapplied with RestoreSelection, for example after the items are rebound.
        /// </summary>
        public static ArrayList SaveSelection(ListControl control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            ArrayList selection = new ArrayList();

            foreach (ListItem item in control.Items)
            {
                if (item.Selected)
                {
                    selection.Add(item.Value);
                }
            }

            return selection;
        }

        /// <summary>
        /// Marks the items whose Value matches an entry in items, and skips values that are no
        /// longer present. It only adds selections and never clears ones already set. The entries
        /// must be strings, since the foreach casts each one.
        /// </summary>
        public static void RestoreSelection(ListControl control, ArrayList items)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            if (items == null || items.Count == 0)
            {
                return;
            }

            foreach (string item in items)
            {
                ListItem li = control.Items.FindByValue(item);
                if (li != null)
                {
                    li.Selected = true;
                }
            }
        }

        /// <summary>
        /// Shows an error text in the control with the given ID anywhere under the page, and throws
        /// when the control is missing or cannot display text.
        /// </summary>
        public static bool ReportError(Page page, string id, string error)
        {
            return ReportError(page, id, error, true);
        }

        /// <summary>
        /// Searches the page depth-first through FindChildControl, then writes the text with
        /// SetText and makes the control visible. throwIfNotFound governs both failures, a missing
        /// control and a control type SetText cannot handle; without it those cases return false. A
        /// null page returns false or throws in the same way, since FindChildControl returns null
        /// for a null parent.
        /// </summary>
        public static bool ReportError(Page page, string id, string error, bool throwIfNotFound)
        {
            Control control = FindChildControl(page, id);
            if (control == null)
            {
                if (throwIfNotFound)
                {
                    throw new GalreToRuntimeWebException(Resources.SR.GetString("errorControlNotFound", id, error));
                }

                return false;
            }

            bool recorded = SetText(control, error, true);
            if (!recorded)
            {
                if (throwIfNotFound)
                {
                    throw new GalreToRuntimeWebException(Resources.SR.GetString("invalidErrorControl", id, error, control.GetType().FullName));
                }
            }

            return recorded;
        }

        /// <summary>
        /// Writes text into the control's natural value and optionally makes it visible, and
        /// returns false when the control has no place for it. The type checks run in a fixed
        /// order, so a control matching several takes the first branch. Image and HtmlImage get the
        /// text as a URL, HtmlContainerControl gets it as raw InnerHtml, and a control matching
        /// none of the listed types falls back to a public writable Text property found by
        /// reflection. makeVisible only ever sets Visible to true; false leaves visibility alone.
        /// </summary>
        public static bool SetText(Control control, string text, bool makeVisible)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            Literal literal = control as Literal;
            if (literal != null)
            {
                literal.Text = text;
                if (makeVisible)
                {
                    literal.Visible = true;
                }
                return true;
            }

            LiteralControl literalControl = control as LiteralControl;
            if (literalControl != null)
            {
                literalControl.Text = text;
                if (makeVisible)
                {
                    literalControl.Visible = true;
                }
                return true;
            }

            Label label = control as Label;
            if (label != null)
            {
                label.Text = text;
                if (makeVisible)
                {
                    label.Visible = true;
                }
                return true;
            }

            TableCell tableCell = control as TableCell;
            if (tableCell != null)
            {
                tableCell.Text = text;
                if (makeVisible)
                {
                    tableCell.Visible = true;
                }
                return true;
            }

            HyperLink hyperLink = control as HyperLink;
            if (hyperLink != null)
            {
                hyperLink.Text = text;
                if (makeVisible)
                {
                    hyperLink.Visible = true;
                }
                return true;
            }

            Image image = control as Image;
            if (image != null)
            {
                image.ImageUrl = text;
                if (makeVisible)
                {
                    image.Visible = true;
                }
                return true;
            }

            // Checkbox-like controls accept only true or false, compared case-insensitively. Any
            // other text leaves the box unchanged and falls through to the later checks, so a
            // control that also has a writable Text property receives the text there instead.
            ICheckBoxControl checkBox = control as ICheckBoxControl;
            if (checkBox != null)
            {
                bool touched = false;

                if (String.Compare(text, "true", true, CultureInfo.CurrentCulture) == 0)
                {
                    checkBox.Checked = true;
                    touched = true;
                }
                else if (String.Compare(text, "false", true, CultureInfo.CurrentCulture) == 0)
                {
                    checkBox.Checked = false;
                    touched = true;
                }

                if (touched)
                {
                    if (makeVisible)
                    {
                        control.Visible = true;
                    }

                    return true;
                }
            }

            HtmlContainerControl htmlContainerControl = control as HtmlContainerControl;
            if (htmlContainerControl != null)
            {
                htmlContainerControl.InnerHtml = text;
                if (makeVisible)
                {
                    htmlContainerControl.Visible = true;
                }
                return true;
            }

            HtmlImage htmlImage = control as HtmlImage;
            if (htmlImage != null)
            {
                htmlImage.Src = text;
                if (makeVisible)
                {
                    htmlImage.Visible = true;
                }
                return true;
            }

            ITextControl textControl = control as ITextControl;
            if (textControl != null)
            {
                textControl.Text = text;

                if (makeVisible)
                {
                    control.Visible = true;
                }

                return true;
            }

            // The reflected property is set with a string, so a Text property of another type
            // makes SetValue throw ArgumentException.
            PropertyInfo property = control.GetType().GetProperty("Text");
            if (property != null && property.CanWrite)
            {
                property.SetValue(control, text, null);

                if (makeVisible)
                {
                    control.Visible = true;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads the value that SetText writes, checking the types in the same order except that
        /// ITextControl is not tested separately. A checkbox yields True or False from
        /// bool.ToString, which SetText accepts back because its comparison ignores case. Returns
        /// null when the control has no readable value.
        /// </summary>
        public static string GetText(Control control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            Literal literal = control as Literal;
            if (literal != null)
            {
                return literal.Text;
            }

            LiteralControl literalControl = control as LiteralControl;
            if (literalControl != null)
            {
                return literalControl.Text;
            }

            Label label = control as Label;
            if (label != null)
            {
                return label.Text;
            }

            TableCell tableCell = control as TableCell;
            if (tableCell != null)
            {
                return tableCell.Text;
            }

            HyperLink hyperLink = control as HyperLink;
            if (hyperLink != null)
            {
                return hyperLink.Text;
            }

            Image image = control as Image;
            if (image != null)
            {
                return image.ImageUrl;
            }

            ICheckBoxControl checkBox = control as ICheckBoxControl;
            if (checkBox != null)
            {
                return checkBox.Checked.ToString();
            }

            HtmlContainerControl htmlContainerControl = control as HtmlContainerControl;
            if (htmlContainerControl != null)
            {
                return htmlContainerControl.InnerHtml;
            }

            HtmlImage htmlImage = control as HtmlImage;
            if (htmlImage != null)
            {
                return htmlImage.Src;
            }

            PropertyInfo property = control.GetType().GetProperty("Text");
            if (property != null && property.CanRead)
            {
                // ConvertUtilities.ChangeType turns the reflected value into a string, so a
                // non-string Text property can still be read.
                return (string)ConvertUtilities.ChangeType(property.GetValue(control, null), typeof(string), null);
            }

            return null;
        }

        /// <summary>
        /// Returns the nearest ancestor whose type is T or derives from it. The search starts with
        /// the control's parent, so the control itself is never returned, and it returns null when
        /// no ancestor matches.
        /// </summary>
        public static T FindParentControl<T>(Control control) where T : Control
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            Control current = control;

            while (true)
            {
                if (current.Parent == null)
                {
                    return null;
                }

                if (typeof(T).IsAssignableFrom(current.Parent.GetType()))
                {
                    return (T)current.Parent;
                }

                current = current.Parent;
            }
        }

        /// <summary>
        /// Climbs from the control itself through its parents and returns the data item of the
        /// first container that DataBinder reports one for, as when a control inside a repeater
        /// template needs its row's object. Returns null for a null control or when no container
        /// reports a data item. A container can report a data item whose value is null, and that
        /// null is returned without climbing further.
        /// </summary>
        public static object FindDataItem(Control control)
        {
            if (control == null)
            {
                return null;
            }

            Control current = control;

            do
            {
                bool found;
                object dataItem = GetDataItem(current, out found);
                if (found)
                {
                    return dataItem;
                }
                // The loop ends after the topmost control, the one with no parent, has been
                // checked.
                current = current.Parent;
            }
            while (current != null);

            return null;
        }

        /// <summary>
        /// Delegates to DataBinder.GetDataItem, which sets foundDataItem to say whether the
        /// container exposes a data item at all, separately from that item's value.
        /// </summary>
        public static object GetDataItem(object container, out bool foundDataItem)
        {
            return DataBinder.GetDataItem(container, out foundDataItem);
        }

        /// <summary>
        /// Resolves an ID the way a control's own markup would. Starting from the control's naming
        /// container, it tries FindControl there and, if nothing is found, moves out to the next
        /// naming container, stopping once the page has been searched. A control that is not on a
        /// page returns null when it runs out of naming containers.
        /// </summary>
        public static Control FindControl(Control control, string controlId)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            if (controlId == null)
            {
                throw new ArgumentNullException("controlId");
            }

            Control target = control;
            Control found = null;

            // The page is its own topmost naming scope, so a single search covers it.
            if (control == control.Page)
            {
                return control.FindControl(controlId);
            }

            // this is somewhat better than Page.FindControl, as it uses owner/NamingContainer mechanism
            do
            {
                // The first pass already moves to the naming container, so the children of a
                // control that is itself a naming container are outside the searched scopes.
                target = target.NamingContainer;
                if (target == null)
                {
                    return null;
                }
                found = target.FindControl(controlId);
            }
            while (found == null && target != control.Page);

            return found;
        }

        /// <summary>
        /// Depth-first search for a descendant with exactly this ID and of type T.
        /// </summary>
        public static T FindChildControl<T>(Control parent, string controlId) where T : Control
        {
            return FindChildControl<T>(parent, controlId, false);
        }

        /// <summary>
        /// Tries FindControl at each level, which resolves IDs inside that naming scope, and
        /// accepts a hit only when its ID equals controlId exactly; otherwise it recurses into each
        /// child in order. A path such as Grid$Row, which FindControl resolves to a control whose
        /// ID is Row, fails the equality check, so the search continues in the children. When the
        /// control with that ID has the wrong type, that level returns null without looking at its
        /// children, and a caller higher up moves on to the next sibling. With onlyNamingContainers
        /// the search does not enter any control that is not an INamingContainer, including the
        /// starting one.
        /// </summary>
        public static T FindChildControl<T>(Control parent, string controlId, bool onlyNamingContainers) where T : Control
        {
            if (controlId == null)
            {
                throw new ArgumentNullException("controlId");
            }

            if (parent == null)
            {
                return null;
            }

            if (onlyNamingContainers && (!(parent is System.Web.UI.INamingContainer)))
            {
                return null;
            }

            Control c = parent.FindControl(controlId);
            if (c != null && c.ID == controlId)
            {
                if (typeof(T).IsAssignableFrom(c.GetType()))
                {
                    return (T)c;
                }

                return null;
            }

            // Children are searched in collection order, so a match anywhere under an earlier
            // child wins over one in a later sibling.
            foreach (Control cp in parent.Controls)
            {
                T found = FindChildControl<T>(cp, controlId, onlyNamingContainers);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        public static Control FindChildControl(Control parent, string controlId)
        {
            return FindChildControl(parent, controlId, false);
        }

        /// <summary>
        /// Untyped version of the depth-first search above, with the same exact-ID and
        /// naming-container rules.
        /// </summary>
        public static Control FindChildControl(Control parent, string controlId, bool onlyNamingContainers)
        {
            if (controlId == null)
            {
                throw new ArgumentNullException("controlId");
            }

            if (parent == null)
            {
                return null;
            }

            if (onlyNamingContainers && (!(parent is System.Web.UI.INamingContainer)))
            {
                return null;
            }

            Control c = parent.FindControl(controlId);
            if (c != null && c.ID == controlId)
            {
                return c;
            }

            foreach (Control cp in parent.Controls)
            {
                c = FindChildControl(cp, controlId, onlyNamingContainers);
                if (c != null)
                {
                    return c;
                }
            }

            return null;
        }

        /// <summary>
        /// Int32 attribute lookup that checks the URL first.
        /// </summary>
        public static int GetInheritedAttribute(Control control, string name, int defaultValue, IFormatProvider provider)
        {
            return GetInheritedAttribute(control, name, defaultValue, provider, true);
        }

        /// <summary>
        /// Finds an integer setting inherited down the control tree. With useUrl, a value named
        /// name from UrlHelper.Current wins. Otherwise the control and then each ancestor
        /// implementing IAttributeAccessor is asked for the attribute, and the first non-null value
        /// is converted by ConvertUtilities.ToInt32 with defaultValue. For example, a control
        /// inside a panel carrying pageSize="20" gets 20 unless the URL supplies pageSize. The
        /// search ends at that first value, and ancestors above it are not consulted whatever it
        /// converts to.
        /// </summary>
        public static int GetInheritedAttribute(Control control, string name, int defaultValue, IFormatProvider provider, bool useUrl)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // An empty name returns defaultValue without reading the URL or any attribute.
            if (name.Length == 0)
            {
                return defaultValue;
            }

            string value;
            if (useUrl)
            {
                if (UrlHelper.Current != null)
                {
                    value = UrlHelper.Current.GetDataValue(name, null);
                    if (value != null)
                    {
                        return ConvertUtilities.ToInt32(value, defaultValue, provider);
                    }
                }
            }

            IAttributeAccessor accessor;

            Control current = control;
            do
            {
                // WebControl and HtmlControl types expose their markup attributes through
                // IAttributeAccessor. A control without it is passed over and its parent is asked
                // instead.
                accessor = current as IAttributeAccessor;
                if (accessor != null)
                {
                    value = accessor.GetAttribute(name);
                    if (value != null)
                    {
                        return ConvertUtilities.ToInt32(value, defaultValue, provider);
                    }
                }

                if (current != null)
                {
                    current = current.Parent;
                }
            }
            while (current != null);

            return defaultValue;
        }

        public static bool GetInheritedAttribute(Control control, string name, bool defaultValue)
        {
            return GetInheritedAttribute(control, name, defaultValue, true);
        }

        /// <summary>
        /// Boolean version of the same lookup order; each found value goes through
        /// ConvertUtilities.ToBoolean with defaultValue.
        /// </summary>
        public static bool GetInheritedAttribute(Control control, string name, bool defaultValue, bool useUrl)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name.Length == 0)
            {
                return defaultValue;
            }

            string value;
            if (useUrl)
            {
                if (UrlHelper.Current != null)
                {
                    value = UrlHelper.Current.GetDataValue(name, null);
                    if (value != null)
                    {
                        return ConvertUtilities.ToBoolean(value, defaultValue);
                    }
                }
            }

            IAttributeAccessor accessor;

            Control current = control;
            do
            {
                accessor = current as IAttributeAccessor;
                if (accessor != null)
                {
                    value = accessor.GetAttribute(name);
                    if (value != null)
                    {
                        return ConvertUtilities.ToBoolean(value, defaultValue);
                    }
                }

                if (current != null)
                {
                    current = current.Parent;
                }
            }
            while (current != null);

            return defaultValue;
        }

        public static Enum GetInheritedAttribute(Control control, string name, Enum defaultValue)
        {
            return GetInheritedAttribute(control, name, defaultValue, true);
        }

        /// <summary>
        /// Enum version of the lookup. defaultValue is required and is passed to
        /// ConvertUtilities.ToEnum along with the found text.
        /// </summary>
        public static Enum GetInheritedAttribute(Control control, string name, Enum defaultValue, bool useUrl)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (defaultValue == null)
            {
                throw new ArgumentNullException("defaultValue");
            }

            if (name.Length == 0)
            {
                return defaultValue;
            }

            string value;
            if (useUrl)
            {
                if (UrlHelper.Current != null)
                {
                    value = UrlHelper.Current.GetDataValue(name, null);
                    if (value != null)
                    {
                        return ConvertUtilities.ToEnum(value, defaultValue);
                    }
                }
            }

            IAttributeAccessor accessor;

            Control current = control;
            do
            {
                accessor = current as IAttributeAccessor;
                if (accessor != null)
                {
                    value = accessor.GetAttribute(name);
                    if (value != null)
                    {
                        return ConvertUtilities.ToEnum(value, defaultValue);
                    }
                }

                if (current != null)
                {
                    current = current.Parent;
                }
            }
            while (current != null);

            return defaultValue;
        }

        public static string GetInheritedAttribute(Control control, string name, string defaultValue)
        {
            return GetInheritedAttribute(control, name, defaultValue, true);
        }

        /// <summary>
        /// String version: the first non-null value from the URL or the attributes is returned
        /// without conversion, so an empty attribute value still counts as found.
        /// </summary>
        public static string GetInheritedAttribute(Control control, string name, string defaultValue, bool useUrl)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            if (name.Length == 0)
            {
                return defaultValue;
            }

            string value;
            if (useUrl)
            {
                if (UrlHelper.Current != null)
                {
                    value = UrlHelper.Current.GetDataValue(name, null);
                    if (value != null)
                    {
                        return value;
                    }
                }
            }

            IAttributeAccessor accessor;

            Control current = control;
            do
            {
                accessor = current as IAttributeAccessor;
                if (accessor != null)
                {
                    value = accessor.GetAttribute(name);
                    if (value != null)
                    {
                        return value;
                    }
                }

                if (current != null)
                {
                    current = current.Parent;
                }
            }
            while (current != null);

            return defaultValue;
        }

        /// <summary>
        /// Joins the Values of the selected items with a comma and a space, as in Read, Write,
        /// which is the list format Enum.Parse accepts for flags enums. Nothing selected gives an
        /// empty string.
        /// </summary>
        public static string GetFlagsEnumValue(ListControl listControl)
        {
            StringBuilder sb = new StringBuilder();

            foreach (ListItem li in listControl.Items)
            {
                if (li.Selected)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }

                    sb.Append(li.Value);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Parses each selected item's Value with Enum.Parse, ignoring case, and ORs the results in
        /// the enum's underlying integer type. With Read=1 and Write=2 both selected, the result is
        /// 3. The result is that boxed integer rather than an enum value, and it is 0 when nothing
        /// is selected; Enum.ToObject can turn it back into the enum.
        /// </summary>
        public static object GetFlagsEnumValue(ListControl listControl, Type enumType)
        {
            if (listControl == null)
            {
                throw new ArgumentNullException("listControl");
            }

            if (enumType == null)
            {
                throw new ArgumentNullException("enumType");
            }

            object value = null;

            Type t = Enum.GetUnderlyingType(enumType);
            TypeCode tc = Type.GetTypeCode(t);

            switch (tc)
            {
                case TypeCode.Byte:
                    {
                        byte b = 0;

                        foreach (ListItem li in listControl.Items)
                        {
                            if (li.Selected)
                            {
                                // Enum.Parse returns a boxed enum, which unboxes directly to its
                                // underlying type, so the cast matches the case taken.
                                byte v = (byte)Enum.Parse(enumType, li.Value, true);
                                b = Convert.ToByte(b | v);
                            }
                        }

                        value = b;
                    }
                    break;

                case TypeCode.SByte:
                    {
                        sbyte b = 0;

                        foreach (ListItem li in listControl.Items)
                        {
                            if (li.Selected)
                            {
                                sbyte v = (sbyte)Enum.Parse(enumType, li.Value, true);
                                // The signed values are cast to unsigned before the OR so that
                                // their bit patterns are combined.
                                b = Convert.ToSByte((byte)b | (byte)v);
                            }
                        }

                        value = b;
                    }
                    break;

                case TypeCode.Int16:
                    {
                        short b = 0;

                        foreach (ListItem li in listControl.Items)
                        {
                            if (li.Selected)
                            {
                                short v = (short)Enum.Parse(enumType, li.Value, true);
                                b = Convert.ToInt16((ushort)b | (ushort)v);
                            }
                        }

                        value = b;
                    }
                    break;

                case TypeCode.Int32:
                    {
                        int b = 0;

                        foreach (ListItem li in listControl.Items)
                        {
                            if (li.Selected)
                            {
                                int v = (int)Enum.Parse(enumType, li.Value, true);
                                b |= v;
                            }
                        }

                        value = b;
                    }
                    break;

                case TypeCode.Int64:
                    {
                        long b = 0;

                        foreach (ListItem li in listControl.Items)
                        {
                            if (li.Selected)
                            {
                                long v = (long)Enum.Parse(enumType, li.Value, true);
                                b |= v;
                            }
                        }

                        value = b;
                    }
                    break;

                case TypeCode.UInt16:
                    {
                        ushort b = 0;

                        foreach (ListItem li in listControl.Items)
                        {
                            if (li.Selected)
                            {
                                ushort v = (ushort)Enum.Parse(enumType, li.Value, true);
                                b = Convert.ToUInt16(b | v);
                            }
                        }

                        value = b;
                    }
                    break;

                case TypeCode.UInt32:
                    {
                        uint b = 0;

                        foreach (ListItem li in listControl.Items)
                        {
                            if (li.Selected)
                            {
                                uint v = (uint)Enum.Parse(enumType, li.Value, true);
                                b |= v;
                            }
                        }

                        value = b;
                    }
                    break;

                case TypeCode.UInt64:
                    {
                        ulong b = 0;

                        foreach (ListItem li in listControl.Items)
                        {
                            if (li.Selected)
                            {
                                ulong v = (ulong)Enum.Parse(enumType, li.Value, true);
                                b |= v;
                            }
                        }

                        value = b;
                    }
                    break;
            }

            return value;
        }

        /// <summary>
        /// Selects each item whose enum value shares at least one bit with value and clears the
        /// others, so the list ends up mirroring the flags. For value 3 with items Read=1, Write=2
        /// and Delete=4, Read and Write are selected and Delete is cleared. An item whose value is
        /// 0 is never selected, since nothing ANDed with 0 is non-zero. A null value leaves the
        /// list unchanged.
        /// </summary>
        public static void SetFlagsEnumValue(ListControl listControl, Type enumType, object value)
        {
            if (listControl == null)
            {
                throw new ArgumentNullException("listControl");
            }

            if (value == null)
            {
                return;
            }

            // Without an explicit type, value must itself be an enum so that its type can be used.
            if (enumType == null)
            {
                enumType = value.GetType();
                if (!enumType.IsEnum)
                {
                    throw new ArgumentException(enumType.FullName + " is not an enum", "value");
                }
            }

            // A non-enum value is parsed from its string, so names such as Read, Write or a number
            // such as 3 are accepted.
            if (!value.GetType().IsEnum)
            {
                value = Enum.Parse(enumType, value.ToString(), true);
            }

            Type t = Enum.GetUnderlyingType(enumType);
            TypeCode tc = Type.GetTypeCode(t);

            switch (tc)
            {
                case TypeCode.Byte:
                    {
                        // value is a boxed enum at this point and unboxes to its underlying type.
                        byte b = (byte)value;

                        foreach (ListItem li in listControl.Items)
                        {
                            // Each item's Value must parse as a member name or number of the enum.
                            // Otherwise Enum.Parse throws ArgumentException, and the items after
                            // it are not updated.
                            byte v = (byte)Enum.Parse(enumType, li.Value, true);
                            li.Selected = (b & v) != 0;
                        }
                    }
                    break;

                case TypeCode.Int16:
                    {
                        short b = (short)value;

                        foreach (ListItem li in listControl.Items)
                        {
                            short v = (short)Enum.Parse(enumType, li.Value, true);
                            li.Selected = (b & v) != 0;
                        }
                    }
                    break;

                case TypeCode.Int32:
                    {
                        int b = (int)value;

                        foreach (ListItem li in listControl.Items)
                        {
                            int v = (int)Enum.Parse(enumType, li.Value, true);
                            li.Selected = (b & v) != 0;
                        }
                    }
                    break;

                case TypeCode.Int64:
                    {
                        long b = (long)value;

                        foreach (ListItem li in listControl.Items)
                        {
                            long v = (long)Enum.Parse(enumType, li.Value, true);
                            li.Selected = (b & v) != 0;
                        }
                    }
                    break;

                case TypeCode.SByte:
                    {
                        sbyte b = (sbyte)value;

                        foreach (ListItem li in listControl.Items)
                        {
                            sbyte v = (sbyte)Enum.Parse(enumType, li.Value, true);
                            li.Selected = (b & v) != 0;
                        }
                    }
                    break;

                case TypeCode.UInt16:
                    {
                        ushort b = (ushort)value;

                        foreach (ListItem li in listControl.Items)
                        {
                            ushort v = (ushort)Enum.Parse(enumType, li.Value, true);
                            li.Selected = (b & v) != 0;
                        }
                    }
                    break;

                case TypeCode.UInt32:
                    {
                        uint b = (uint)value;

                        foreach (ListItem li in listControl.Items)
                        {
                            uint v = (uint)Enum.Parse(enumType, li.Value, true);
                            li.Selected = (b & v) != 0;
                        }
                    }
                    break;

                case TypeCode.UInt64:
                    {
                        ulong b = (ulong)value;

                        foreach (ListItem li in listControl.Items)
                        {
                            ulong v = (ulong)Enum.Parse(enumType, li.Value, true);
                            li.Selected = (b & v) != 0;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Selects the items whose Value equals an entity key in the set and leaves earlier
        /// selections as they are; keys with no matching item are ignored. The argument order sets
        /// the direction: this overload copies from the set into the list.
        /// </summary>
        public static void Select(ListControl listControl, IGalreToSet set)
        {
            if (listControl == null)
            {
                throw new ArgumentNullException("listControl");
            }

            if (set == null)
            {
                throw new ArgumentNullException("set");
            }

            foreach (IGalreToEntity e in (IEnumerable)set)
            {
                ListItem li = listControl.Items.FindByValue(e.EntityKey);
                if (li != null)
                {
                    li.Selected = true;
                }
            }
        }

        /// <summary>
        /// Copies in the opposite direction: it clears the set and adds the Value of each selected
        /// item, in list order. The set must also implement IList, and what happens to each string
        /// depends on its IList.Add.
        /// </summary>
        public static void Select(IGalreToSet set, ListControl listControl)
        {
            if (set == null)
            {
                throw new ArgumentNullException("set");
            }

            if (listControl == null)
            {
                throw new ArgumentNullException("listControl");
            }

            IList list = (IList)set;

            list.Clear();

            foreach (ListItem li in listControl.Items)
            {
                if (li.Selected)
                {
                    list.Add(li.Value);
                }
            }
        }

        /// <summary>
        /// Maps each selected item's Value to its Text, in list order. Keys compare
        /// case-insensitively in the current culture, so values A and a share one entry, which
        /// keeps the first one's position and the last one's text.
        /// </summary>
        public static IDictionary GetSelectedItems(ListControl listControl)
        {
            if (listControl == null)
            {
                throw new ArgumentNullException("listControl");
            }

            OrderedDictionary list = new OrderedDictionary(StringComparer.CurrentCultureIgnoreCase);

            foreach (ListItem li in listControl.Items)
            {
                if (li.Selected)
                {
                    list[li.Value] = li.Text;
                }
            }

            return list;
        }

        /// <summary>
        /// Builds the WebResource.axd URL for a resource embedded in type's assembly, using a new
        /// Page only to reach its ClientScript.
        /// </summary>
        public static string GetWebResourceUrl(Type type, string resourceName)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            // The public method of a page's script manager outside any page: Mono has no
            // non-public static GetWebResourceUrl(Page, Type, string, bool) to call by reflection.
            return new Page().ClientScript.GetWebResourceUrl(type, resourceName);
        }

        /// <summary>
        /// Extracts the value of a named parameter from a header such as Content-Disposition or
        /// Content-Type. For form-data; name="file" and att name, the match at index 11 is preceded
        /// by a space and followed by =, the quoted text after = is taken, and file is returned.
        /// Returns null for a null header, a missing parameter, a missing = or an empty value.
        /// </summary>
        public static string GetAttributeFromHeader(string header, string att)
        {
            if (header == null)
            {
                return null;
            }

            // The search starts at index 1 so that header[cur - 1] always exists; a parameter at
            // the very start of the header is therefore not found.
            int cur = 1;
            // After each rejected match the search restarts past it.
            for (; cur < header.Length; cur += att.Length)
            {
                cur = CultureInfo.InvariantCulture.CompareInfo.IndexOf(header, att, cur, CompareOptions.IgnoreCase);

                // Make sure we don't find a partial match or if it's not found, bail out			
                if (cur < 0 || (cur + att.Length) >= header.Length)
                {
                    break;
                }

                // A match counts only when the character to its left is a semicolon, a comma or
                // whitespace and the one to its right is = or whitespace, so name does not match
                // inside filename.
                char cLeft = header[cur - 1];
                char cRight = header[cur + att.Length];

                // Make sure the chars around the match are not part of another token
                if ((cLeft == ';' || cLeft == ',' || Char.IsWhiteSpace(cLeft)) &&
                    (cRight == '=' || Char.IsWhiteSpace(cRight)))
                {
                    break;
                }
            }

            // This is reached when the loop ran past the end of the header or broke on a miss, and
            // both cases mean no parameter.
            if (cur < 0 || cur >= header.Length)
            {
                return null;
            }

            // skip the attributes name and lws
            cur += att.Length;
            for (; cur < header.Length && Char.IsWhiteSpace(header[cur]); cur++) { } ;

            // error, it's not a equal sign
            if (cur >= header.Length || header[cur] != '=')
            {
                return null;
            }

            // skip the equals sign and lws
            cur++;
            for (; cur < header.Length && Char.IsWhiteSpace(header[cur]); cur++) { } ;

            // error, no value after the equals
            if (cur >= header.Length)
            {
                return null;
            }

            // A quoted value ends at the next double quote. Empty quotes, or a quote with no
            // closing one, return null.
            if (cur < header.Length && header[cur] == '"')
            {
                // we have a quoted string
                if (cur == header.Length - 1)
                {
                    return null;
                }

                int end = header.IndexOf('"', cur + 1);
                if (end < 0 || end == cur + 1)
                {
                    return null;
                }

                return header.Substring(cur + 1, end - cur - 1).Trim();
            }
            else
            {
                // An unquoted value runs to the next space or comma, or to the end of the header,
                // and is then trimmed.
                int end = cur;
                for (; end < header.Length; end++)
                {
                    if (header[end] == ' ' || header[end] == ',')
                    {
                        break;
                    }
                }

                if (end == cur)
                {
                    return null;
                }

                return header.Substring(cur, end - cur).Trim();
            }
        }
    }
}
