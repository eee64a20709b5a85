/*
 * VirtualPageOptions is a flags enum whose only member is None = 0. VirtualPageType lists twelve
 * page kinds with implicit values from GridColumnsEdit = 0 to ButtonProperties = 11.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using System.Security.Permissions;
using GalreTo.Runtime.SharePoint.WebControls;
using System.Security.Principal;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Utilities;
using System.Security;

namespace GalreTo.Runtime.SharePoint
{
    [Flags]
    public enum VirtualPageOptions
    {
        None,
    }

    public enum VirtualPageType
    {
        GridColumnsEdit,
        GridEntityChoice,
        EntityShow,
        EntityChoice,
        GridFieldProperties,
        EntityCollectionShow,
        EntityCollectionChoice,
        EntityRights,
        FormFieldsEdit,
        FormFieldProperties,
        ToolbarEdit,
        ButtonProperties,
    }
}
