/*
 * VirtualControlOptions combines tab display bits 0x1 and 0x2 with button side bits 0x4 to 0x20.
 * VirtualControlType starts at 1, so its default value 0 names no member.
 */
using System;
using System.Security;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;

namespace GalreTo.Runtime.SharePoint
{
    //
    // Mark Option enums as System.FlagsAttribute when multiple flags can be combined.
    //

    [Flags]
    public enum VirtualControlOptions
    {
        None = 0,
        FormDisplayTabsAsGroups = 0x1,
        FormAlwaysShowTabs = 0x2,

        FormButtonTop = 0x4,
        FormButtonBottom = 0x8,
        FormButtonLeft = 0x10,
        FormButtonRight = 0x20,
    }

    public enum VirtualControlType
    {
        EntityForm = 1,
        MethodForm = 2,
    }
}
