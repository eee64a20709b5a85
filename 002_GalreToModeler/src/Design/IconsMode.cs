/*
 * Choice of bitmap or vector icons, with Bitmap as the zero default.
 */
using System.ComponentModel;
using System.Drawing.Design;
using GalreTo.Runtime.Design;

namespace GalreTo.Modeler.Design
{
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    public enum IconsMode
    {
        Bitmap,
        Vector
    }
}
