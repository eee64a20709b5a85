/*
 * Flag set of layout switches with single-bit values, so they combine freely. None is zero; for
 * example, Reset | DontSaveLayout equals 0x0006.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using GalreTo.Runtime.Design;

namespace GalreTo.Modeler.Surface
{
    [Flags]
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    public enum ModelerSurfaceLayoutOptions
    {
        None                    = 0,
        NoLayout                = 0x0001,
        Reset                   = 0x0002,
        DontSaveLayout          = 0x0004,
        RestoreFromSurface      = 0x0008
    }
}
