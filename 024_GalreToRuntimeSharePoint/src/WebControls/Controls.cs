/*
 * Lists five ways to render a boolean and three tab display modes, all with implicit values from
 * 0, so CheckBox and System are the defaults of their fields.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using GalreTo.Runtime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using GalreTo.Runtime.Utilities;
using GalreTo.Runtime.SharePoint.WebControls;
using System.Web.UI.Adapters;
using System.Web;
using System.Web.Compilation;
using System.Security.Permissions;
using System.CodeDom;
using Microsoft.CSharp;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    public enum BoolControlType
    {
        CheckBox,
        VerticalRadioButtonList,
        HorizontalButtonList,
        ListBox,
        DropDownList,
    }

    public enum TabDisplayMode
    {
        System,
        Tab,
        Group,
    }
}
