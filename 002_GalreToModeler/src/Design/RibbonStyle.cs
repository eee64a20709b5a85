/*
 * Ribbon look choice with explicit values 0 to 2. Metro's Description reads Modern, so its display
 * text differs from the member name.
 */
using System.ComponentModel;
using System.Drawing.Design;
using GalreTo.Runtime.Design;

namespace GalreTo.Modeler.Design
{
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    public enum RibbonStyle
    {
        [Description("Automatic")]
        Automatic = 0,
        [Description("Office 2010")]
        Office2010 = 1,
        [Description("Modern")]            
        Metro = 2,
    }
}
