/*
 * Adds up to two export items to a SharePoint toolbar menu button whose caption comes from the
 * "toolbarActions" resource. When EntityView is set and yields a spreadsheet URL, one item opens
 * that URL in a browser window. When EntityMethod is set and its project has an office list URL,
 * the control registers a client detection script and adds an "open with Access" item. The client
 * hides that item unless the script found the database program. Both properties must be assigned
 * before AddMenuItems runs.
 */
using System.Globalization;
using System.Web.UI;
using GalreTo.Runtime.Utilities;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public class ActionsToolBarMenu : ToolBarMenuButton
    {
        /// <summary>
        /// This client script tries to create the SharePoint.ExportDatabase ActiveX object. It sets
        /// cfOfficeInstalled to true only when the object exists and reports the database program
        /// installed; any exception leaves the flag false.
        /// </summary>
        private static string _script = "<script language=\"javascript\">var cfOfficeDb=null;var cfOfficeInstalled=false;try{cfOfficeDb=new ActiveXObject('SharePoint.ExportDatabase');if(cfOfficeDb && cfOfficeDb.IsDBProgramInstalled()){cfOfficeInstalled=true;}} catch(e){}</script>";

        public ActionsToolBarMenu()
            : base()
        {
        }

        public GalreToMethodDescriptor EntityMethod
        {
            get;
            set;
        }

        public GalreToViewDescriptor EntityView
        {
            get;
            set;
        }

        protected override void AddMenuItems()
        {
            base.AddMenuItems();

            MenuItemTemplate templ;

            if (EntityView != null)
            {
                string url = EntityView.GetExcelUrl(EntityMethod);
                if (url != null)
                {
                    // The spreadsheet URL becomes a window.open call whose second argument is the
                    // project's configured office list window target.
                    url = "window.open('" + url + "','" + EntityView.Entity.Project.Configuration.OfficeListWindowTarget + "');";
                    templ = new MenuItemTemplate(Resources.SR.GetString("exportToSpreadsheet"), "/_layouts/images/ICXLSX.GIF", url);
                    MenuTemplateControl.Controls.Add(templ);
                }
            }

            if (EntityMethod != null)
            {
                string url = EntityMethod.Entity.Project.GetOfficeListUrl(CultureInfo.CurrentUICulture);
                if (url != null)
                {
                    // The script is registered under the Page type and this class's name as its
                    // key, so several menus on one page emit it only once.
                    Page.ClientScript.RegisterClientScriptBlock(typeof(Page), GetType().Name, _script);

                    // The URL is pointed at the lists.asmx service in the directory of the office
                    // list URL.
                    url = IOUtilities.UrlDirectoryFromUrl(url, false) + "/lists.asmx";

                    // The "B" format writes each GUID inside braces. With no EntityView, null is
                    // concatenated as an empty string, so the third argument becomes ''.
                    url = "javaScript:ExportToDatabase('" + url + "','" + EntityMethod.PermanentModelId.ToString("B") + "','" + (EntityView == null ? null : EntityView.PermanentModelId.ToString("B")) + "', false)";
                    templ = new MenuItemTemplate(Resources.SR.GetString("openWithAccess"), "/_layouts/images/ICACCDB.GIF", url);

                    // The client hides this item whenever the detection script left
                    // cfOfficeInstalled false.
                    templ.HiddenScript = "!cfOfficeInstalled";

                    MenuTemplateControl.Controls.Add(templ);
                }
            }
        }

        public override string Text
        {
            get
            {
                return Resources.SR.GetString("toolbarActions");
            }
        }
    }
}
