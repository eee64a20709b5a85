/*
 * Defines FormOptions as a flags set where None is the empty set and Default is bit 0x1, so values
 * can be combined with | and tested with &.
 */
using System;
using System.Xml.Schema;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.WebPartPages;
using GalreTo.Runtime.Utilities;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using System.Web.UI;
using System.Diagnostics.CodeAnalysis;
using GalreTo.Runtime.SharePoint.WebControls;
using GalreTo.Runtime;
using System.Security;
using Type = System.Type;

namespace GalreTo.Runtime.SharePoint
{
    [Flags]
    public enum FormOptions
    {
        None = 0,
        Default = 0x1,
    }
}
