/*
 * Static helpers for SharePoint pages and web parts. They add alert menu items to a web part's
 * chrome menu and list the property elements of an exported web part XML document. They read
 * encodings from the ASP.NET globalization section and report the SharePoint assembly version and
 * the current web's language. They also build client-side confirm and quote-escaped script text,
 * and resolve a file's library root folder URL. Trace helpers are compiled only with TRACE, and
 * one EditableUri of the raw request URL is cached per request in HttpContext.Items.
 */
using System;
using Microsoft.SharePoint;
using System.Text;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using System.Xml;
using System.Web.Configuration;
using System.Diagnostics;
using System.Web;
using System.Globalization;
using System.Configuration;
using System.Web.UI.WebControls;
using GalreTo.Runtime.Diagnostics;
using GalreTo.Runtime.SharePoint.Resources;
using System.Xml.Serialization;
using System.Web.UI;
using GalreTo.Runtime.Web.Utilities;
using GalreTo.Runtime.Web;
using MenuItem = Microsoft.SharePoint.WebPartPages.MenuItem;
using WebPart = System.Web.UI.WebControls.WebParts.WebPart;

namespace GalreTo.Runtime.SharePoint.Utilities
{
    public sealed class SharePointUtilities
    {
        /// <summary>
        /// The private constructor and sealed class mean instances are never created; every member
        /// is used statically.
        /// </summary>
        private SharePointUtilities()
        {

        }

        /// <summary>
        /// Returns null without touching the menu when the part has no zone, the zone chrome is not
        /// an SPChrome, or no chrome settings exist for the part; otherwise the new item is
        /// appended to the part's menu and returned.
        /// </summary>
        public static MenuItem AddWebPartMenuItem(WebPart wp, string caption, string text)
        {
            if (wp == null)
                throw new ArgumentNullException("wp");

            if (wp.Zone == null)
                return null;

            SPChrome chrome = wp.Zone.WebPartChrome as SPChrome;

            if (chrome == null)
                return null;

            SPChromeSettings settings = chrome.GetSPChromeSettings(wp);

            if (settings == null)
                return null;

            // Backslashes are doubled first so the backslashes added by the later replacements are
            // not doubled again; for example "it's" becomes alert('it\'s');. A null text throws
            // NullReferenceException here.
            MenuItem item = new MenuItem(caption, "alert('" + text.Replace("\\", "\\\\").Replace("'", "\\'").Replace(Environment.NewLine, "\\r\\n") + "');");

            settings.Menu.MenuItems.Add(item);
            return item;
        }

        public const string WebPartsNamespaceUri = "http://schemas.microsoft.com/WebPart/v3";

        /// <summary>
        /// Being an iterator, this method runs nothing until enumeration starts, so the null check
        /// only throws on the first MoveNext and not at the call.
        /// </summary>
        public static IEnumerable<XmlElement> EnumerateWebPartProperties(XmlDocument webPartDocument)
        {
            if (webPartDocument == null)
                throw new ArgumentNullException("webPartDocument");

            XmlNamespaceManager nsmgr = new XmlNamespaceManager(new NameTable());

            nsmgr.AddNamespace("wp", WebPartsNamespaceUri);

            // The root webParts element is matched with no prefix, so it must carry no namespace,
            // while every deeper step must be in the web part namespace and only properties with a
            // name attribute are returned.
            foreach (XmlNode xn in webPartDocument.SelectNodes("/webParts/wp:webPart/wp:data/wp:properties/wp:property[@name]", nsmgr))
            {
                if (xn is XmlElement)
                    yield return (XmlElement) xn;
            }

        }

        /// <summary>
        /// Each call reads the system.web/globalization section again; the three encoding getters
        /// below cast and dereference it directly, so a missing or differently typed section
        /// surfaces as an exception.
        /// </summary>
        public static GlobalizationSection GetGlobalizationSection()
        {
            return (GlobalizationSection)ConfigurationManager.GetSection("system.web/globalization");
        }

        public static Encoding GetGlobalizationFileEncoding()
        {
            return ((GlobalizationSection)ConfigurationManager.GetSection("system.web/globalization")).FileEncoding;
        }

        public static Encoding GetGlobalizationRequestEncoding()
        {
            return ((GlobalizationSection)ConfigurationManager.GetSection("system.web/globalization")).RequestEncoding;
        }

        public static Encoding GetGlobalizationResponseEncoding()
        {
            return ((GlobalizationSection)ConfigurationManager.GetSection("system.web/globalization")).ResponseEncoding;
        }


        /// <summary>
        /// Reports the file version of the assembly that defines SPSite; any failure, such as an
        /// empty assembly location, yields the literal "Undetermined".
        /// </summary>
        public static string GetSharePointVersion()
        {
            try
            {
                return FileVersionInfo.GetVersionInfo(typeof(SPSite).Assembly.Location).FileVersion;
            }
            catch
            {
                return "Undetermined";
            }
        }

        /// <summary>
        /// Returns the current web's language identifier, or 0 when there is no SharePoint context
        /// or web or when reading it throws.
        /// </summary>
        public static int GetSharePointLanguage()
        {
            try
            {
                if (SPContext.Current == null || SPContext.Current.Web == null)
                    return 0;

                return (int)SPContext.Current.Web.Language;
            }
            catch
            {
                return 0;
            }
        }

        public const string SharePointPageId = "__page";

        /// <summary>
        /// Overwrites any existing onclick; when the user declines the localized delete prompt the
        /// handler returns false and cancels the click.
        /// </summary>
        public static void AddConfirm(WebControl control)
        {
            if (control == null)
                throw new ArgumentNullException("control");

            control.Attributes["onclick"] = string.Format(CultureInfo.InvariantCulture, "if (!confirm('{0}')) return false;", EscapeSingleQuotes(SR.GetString("deleteConfirm")));
        }

        /// <summary>
        /// Input without a single quote is returned as is without allocating; otherwise each quote
        /// gains a backslash, so O'Neil becomes O\'Neil. Backslashes already present are left
        /// unchanged.
        /// </summary>
        public static string EscapeSingleQuotes(string text)
        {
            if (text == null)
                return null;

            if (text.IndexOf('\'') < 0)
                return text;

            StringBuilder builder = new StringBuilder();

            foreach (char c in text)
            {
                if (c == '\'')
                {
                    builder.Append("\\'");
                    continue;
                }

                builder.Append(c);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Trace level that both DebugTrace overloads pass to TraceRangeCollection.MustTrace.
        /// </summary>
        private static int _level = 37000;

        /// <summary>
        /// Looks up the file's containing library in the parent web's list collection; an
        /// ArgumentException from that lookup yields null instead of a URL.
        /// </summary>
        public static string GetRootFolderUrl(SPFile file)
        {
            if (file == null)
                throw new ArgumentNullException("file");

            try
            {
                SPList list = file.ParentFolder.ParentWeb.Lists[file.ParentFolder.ContainingDocumentLibrary];
                return list.RootFolder.ServerRelativeUrl;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method and the evaluation of their
        /// arguments are removed from builds without the TRACE symbol.
        /// </summary>
        [Conditional("TRACE")]
        internal static void DebugTraceLevel(long level, object value)
        {
            TraceRangeCollection ranges = TraceRangeCollection.Current;

            if (!ranges.MustTrace(level))
                return;

            string name;
            // Skipping two frames passes over GetCurrentMethodName and this method, so the name is
            // that of the method that called the trace helper.
            GetCurrentMethodName(2, out name);
        }

        [Conditional("TRACE")]
        internal static void DebugTrace(object value)
        {
            TraceRangeCollection ranges = TraceRangeCollection.Current;

            if (!ranges.MustTrace(_level))
                return;

            string name;
            GetCurrentMethodName(2, out name);
        }

        /// <summary>
        /// The caller's method name is prefixed with the control's UniqueID when it has one;
        /// nothing is written when the control or its page is null.
        /// </summary>
        [Conditional("TRACE")]
        internal static void DebugTrace(Control control, object value)
        {
            TraceRangeCollection ranges = TraceRangeCollection.Current;

            if (!ranges.MustTrace(_level))
                return;

            string name;
            GetCurrentMethodName(2, out name);

            if (control != null && !string.IsNullOrEmpty(control.UniqueID))
                name = control.UniqueID + ":" + name;

            if (control != null && control.Page != null)
                control.Page.Trace.Write(name, value == null ? null : value.ToString());
        }

        private static void GetCurrentMethodName(int skipFrames, out string name)
        {
            name = null;
            StackFrame sf = new StackFrame(skipFrames, true);
            if (name != null)
                name += ".";
            name += sf.GetMethod().Name;
        }

        /// <summary>
        /// Returns null outside a request; otherwise the first read creates the EditableUri from
        /// RawUrl and stores it in Items, so every later caller in the same request gets that same
        /// instance and sees its edits.
        /// </summary>
        public static EditableUri CurrentUri
        {
            get
            {
                if (HttpContext.Current == null)
                    return null;

                EditableUri uri = HttpContext.Current.Items["_cfwss_uri"] as EditableUri;

                if (uri == null)
                {
                    uri = new EditableUri(HttpContext.Current.Request.RawUrl, UriKind.RelativeOrAbsolute);
                    HttpContext.Current.Items["_cfwss_uri"] = uri;
                }

                return uri;
            }
        }
    }
}
