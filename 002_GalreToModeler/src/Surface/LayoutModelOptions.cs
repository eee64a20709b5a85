/*
 * Flag set hiding relations, derivations or enumerations in a model layout. None is zero and the
 * flags combine; for example, 0x0003 hides both relations and derivations.
 */
namespace GalreTo.Modeler.Surface
{
    using System;
    using System.ComponentModel;
    using GalreTo.Runtime.Design;

    [Flags]
    [Editor(typeof(EnumEditor), typeof(System.Drawing.Design.UITypeEditor))]
    public enum LayoutModelOptions
    {
        None                = 0,
        HideRelations       = 0x0001,
        HideDerivations     = 0x0002,
        HideEnumerations    = 0x0004,
    }
}
