/*
 * Link cardinality notation choice; Default is an alias of Uml, so both equal zero.
 */
using System.ComponentModel;
using System.Drawing.Design;
using GalreTo.Runtime.Design;

namespace GalreTo.Modeler.Design
{
    [Editor(typeof(EnumEditor), typeof(UITypeEditor))]
    public enum LinkCardinalityStyle
    {
        Uml,
        Database,
        Default = Uml
    }
}
