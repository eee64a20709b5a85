/*
 * Flag set of display modes, in which All (7) is ReadOnly, Insert and Edit combined.
 */
using System;

namespace GalreTo.Producers.SharePoint
{
    [Flags]
    public enum ShowModes
    {
        None = 0,
        ReadOnly = 1,
        Insert = 2,
        Edit = 4,
        All = 7

    }
}
