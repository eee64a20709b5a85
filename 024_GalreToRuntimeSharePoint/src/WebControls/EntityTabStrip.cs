/*
 * Supplies the tab strip's stylesheet URL. An explicitly set CssUrl takes priority; otherwise the
 * TabStrip.css resource embedded in this assembly is served as a web resource.
 */
using System.Web.UI;
using GalreTo.Runtime.Web.Utilities;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class EntityTabStrip : GalreTo.Runtime.Web.UI.WebControls.TabStrip
    {
        internal const string css = "GalreTo.Runtime.SharePoint.Resources.TabStrip.css";

        protected override string GetCssResourceUrl()
        {
            if (!string.IsNullOrEmpty(CssUrl))
            {
                return CssUrl;
            }
            return Page.ClientScript.GetWebResourceUrl(typeof(EntityTabStrip), css);
        }
    }
}
