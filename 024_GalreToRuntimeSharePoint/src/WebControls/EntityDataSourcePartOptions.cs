/*
 * Selects value sources as combinable bits 0x1, 0x2 and 0x4, where None is the empty set and
 * several sources can be set at once.
 */
using System;
using Microsoft.SharePoint;
using System.Web.UI;
using System.Security.Permissions;
using Microsoft.SharePoint.Administration;
using Type = System.Type;
using GalreTo.Runtime;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.WebControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Utilities;
using GalreTo.Runtime.Utilities;

namespace GalreTo.Runtime.SharePoint.WebControls
{
    [Flags]
    public enum EntityDataSourcePartOptions
    {
        None = 0,
        UseQueryString = 0x1,
        UseForm = 0x2,
        UseSpecifiedValues = 0x4,
    }
}
