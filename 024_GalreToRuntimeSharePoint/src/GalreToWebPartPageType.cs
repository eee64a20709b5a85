/*
 * Lists four web part page kinds with implicit values List = 0 to Form = 3; without a Flags
 * attribute, a value names a single kind.
 */
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using System.Web.SessionState;
using System.Web.UI.WebControls;
using System.ComponentModel.Design;
using System.Security.Permissions;
using Microsoft.SharePoint.Administration;
using GalreTo.Runtime.SharePoint.WebControls;
using GalreTo.Runtime.Utilities;
using System.Security;

namespace GalreTo.Runtime.SharePoint
{
    public enum GalreToWebPartPageType
    {
        List,
        Popup,
        Association,
        Form,
    }
}
