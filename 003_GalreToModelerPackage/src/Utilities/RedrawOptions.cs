/*
 * Redraw flags; Caption combines Icon and SccState into the value 3.
 */
using System;

namespace GalreTo.Modeler.Package.Utilities
{
    [Flags]
    enum RedrawOptions
    {
        None = 0,
        Icon = 1 << 0,
        SccState = 1 << 1,

        Caption = Icon | SccState,
    }
}
