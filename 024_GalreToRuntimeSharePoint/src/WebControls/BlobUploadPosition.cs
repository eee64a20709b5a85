/*
 * Gives each side its own bit so sides can be combined, as in Top | Right; with no zero member,
 * the default value 0 names no side.
 */
using System;
using System.ComponentModel.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.WebControls;
using System.Security.Permissions;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    [Flags]
    public enum BlobUploadPosition
    {
        Top = 0x0001,
        Bottom = 0x0002,
        Right = 0x0004,
        Left = 0x0008,
    }
}
