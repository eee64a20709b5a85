/*
 * Holds bit flags for list settings that combine with bitwise OR. Each member except InvalidFlags
 * is a single power-of-two bit. InvalidFlags, at -1, has every bit set, and EnableAttachments
 * (0x1000000) sits far above the others.
 */
using System;

namespace GalreTo.Runtime.Office.SharePoint.Lists
{
    [Flags]
    public enum ListFlags
    {
        OrderedList = 1,
        PublicList = 2,
        UndeletableList = 0x4,
        DisableAttachments = 0x8,
        IsCatalog = 0x10,
        MultipleMeetingDataList = 32,
        EnableAssignToEmail = 64,
        VersioningEnabled = 128,
        HiddenList = 256,
        RequestAccessDenied = 512,
        ModeratedList = 1024,
        AllowMultiVote = 2048,
        ShowUser = 4096,
        ExcludeFromTemplate = 8192,
        RootWebOnly = 0x4000,
        MustSaveRootFiles = 32768,
        EmailInsertsEnabled = 65536,
        EnableAttachments = 16777216,
        InvalidFlags = -1,
    }
}
