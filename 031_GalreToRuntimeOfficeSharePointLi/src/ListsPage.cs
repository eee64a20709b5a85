using System;
using System.Globalization;
using System.Text;
using System.Web;
using System.Web.UI;

namespace GalreTo.Runtime.Office.SharePoint.Lists
{
    /// <summary>
    /// The page that hands out Excel web query (.iqy) files: each file points Excel at a list and view of the list service.
    /// </summary>
    public class ListsPage : Page
    {
        public const string ListParameterName = "l";
        public const string ViewParameterName = "v";
        public const string FileNameParameterName = "f";
        public const string VersionParameterName = "o";

        /// <summary>
        /// Builds the URL of a query file: the lists page URL with the list, view, file name and Office version in its query.
        /// </summary>
        /// <param name="listsPageUrl">The URL of the lists page.</param>
        /// <param name="listName">The list name.</param>
        /// <param name="viewName">The view name.</param>
        /// <param name="fileName">The name of the query file.</param>
        /// <param name="officeVersion">The Office version the file is written for, for instance "office2003".</param>
        /// <param name="userName">A user name to put in the query, or null.</param>
        /// <param name="password">A password to put in the query, or null.</param>
        /// <param name="secure">Whether the URL uses https.</param>
        /// <param name="parameters">Name and value pairs added to the query.</param>
        public static string GetQueryFileUrl(string listsPageUrl, string listName, string viewName, string fileName, string officeVersion, string userName, string password, bool secure, params object[] parameters)
        {
            if (listsPageUrl == null)
                throw new ArgumentNullException("listsPageUrl");

            StringBuilder sb = new StringBuilder(listsPageUrl);
            if (secure && listsPageUrl.StartsWith("http:", StringComparison.OrdinalIgnoreCase))
            {
                sb.Remove(0, 4).Insert(0, "https:");
            }
            sb.Append(listsPageUrl.IndexOf('?') < 0 ? '?' : '&');
            Append(sb, ListParameterName, listName, false);
            Append(sb, ViewParameterName, viewName, true);
            Append(sb, FileNameParameterName, fileName, true);
            Append(sb, VersionParameterName, officeVersion, true);
            Append(sb, "u", userName, true);
            Append(sb, "p", password, true);
            if (parameters != null)
            {
                for (int i = 0; i + 1 < parameters.Length; i += 2)
                {
                    Append(sb, string.Format(CultureInfo.InvariantCulture, "{0}", parameters[i]), string.Format(CultureInfo.InvariantCulture, "{0}", parameters[i + 1]), true);
                }
            }
            return sb.ToString();
        }

        private static void Append(StringBuilder sb, string name, string value, bool separator)
        {
            if (value == null)
                return;

            if (separator)
            {
                sb.Append('&');
            }
            sb.Append(HttpUtility.UrlEncode(name)).Append('=').Append(HttpUtility.UrlEncode(value));
        }

        /// <summary>
        /// Writes the query file named by the request: Excel reads the list items of the list service next to this page.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            string fileName = Request.QueryString[FileNameParameterName] ?? "query.iqy";
            string serviceUrl = new Uri(Request.Url, "_vti_bin/lists.asmx").ToString();
            Response.Clear();
            Response.ContentType = "text/x-ms-iqy";
            Response.AddHeader("Content-Disposition", "attachment; filename=" + fileName);
            Response.Write("WEB\r\n1\r\n" + serviceUrl + "?List=" + HttpUtility.UrlEncode(Request.QueryString[ListParameterName]) + "&View=" + HttpUtility.UrlEncode(Request.QueryString[ViewParameterName]) + "\r\n");
            Response.End();
        }
    }
}
