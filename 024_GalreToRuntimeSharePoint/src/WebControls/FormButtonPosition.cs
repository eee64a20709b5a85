using System.ComponentModel.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.HtmlControls;
using System.Security.Permissions;
using GalreTo.Runtime;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    /// <summary>
    /// Represents the orientation of web controls
    /// </summary>
    public enum FormButtonPosition
    {
        /// <summary>
        /// Web controls will be oriented to the left.
        /// </summary>
        Left,

        /// <summary>
        /// Web controls will be oriented to the right.
        /// </summary>
        Right,

        /// <summary>
        /// Web controls will be oriented to the top.
        /// </summary>
        Top,

        /// <summary>
        /// Web controls will be oriented to the bottom.
        /// </summary>
        Bottom,
    }
}
