/*
 * Lists field type codes. Members without a value count on from the one before, so Error is 5,
 * Counter is 7 and ModStat is 27. XmlNodeSerializer falls back to Invalid when converting a
 * field's type.
 */
using System;

namespace GalreTo.Runtime.Office.SharePoint.Lists
{
    public enum FieldType
    {
        Invalid = 0,
        Integer = 1,
        MaxItems = 2,
        Text = 3,
        Node = 4,
        Error,
        DateTime = 6, 
        Counter,
        Choice,
        Lookup,
        Boolean,
        Number,
        Currency,
        URL,
        Note,
        Computed,
        Threading,
        Guid,
        MultiChoice,
        GridChoice,
        Calculated,
        File,
        Attachments,
        Symbol,
        User,
        Recurrence,
        CrossProjectLink,
        ModStat
    }
}
